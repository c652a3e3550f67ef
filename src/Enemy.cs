/*
 * Drives one enemy through a state machine kept in the private state field, which nearly every
 * method reads before acting. Reset and then Init prepare it: they bind the target, snap it onto
 * the ground with a raycast, add the minimap item and audio sources, and schedule the repeating
 * distance check. Collisions and triggers notice water, the map boundary, attack range and the
 * player's proximity trigger, then forward the decisions through the public System.Action
 * callbacks to whatever subscribes. FixedUpdate steers the Rigidbody while Update eases the visual
 * model's height and aligns the enemy with slopes. Die moves the enemy to the dead layer, freezes
 * its body, and plays a death animation, ragdoll or effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EnergyBarToolkit;

public class Enemy : MonoBehaviour {
	/// <summary>
	/// Provoked, CheckForAttack, EndAttack, BecomeSafe, ApplyDamage and Remove only forward to
	/// these callbacks, each behind a null check, so with no subscriber they do nothing beyond
	/// their own state checks.
	/// </summary>
	public System.Action<KTPlayer, bool> onProvoked;
	public System.Action onAttack;
	public System.Action onEndAttack;
	public System.Action onBecomeSafe;
	public System.Action<int, int> onApplyDamage;
	public System.Action<bool> onRemove;
	public System.Action<Enemy> onRemoveFromScene;
	public System.Action<Enemy> onDeath;
	
	public GameObject model;
	public Transform lineCastEnd;
	public Constants.EnemyType type;
	public Constants.ExtraType extra;
	
	/// <summary>
	/// Reset copies this into health, and Init uses it as the energy bar's maximum.
	/// </summary>
	public int maxHealth = 80;
	public int rewardValue = 60;
	/// <summary>
	/// Used only for small enemies, where Reset scales lineCastEnd's upward offset by it.
	/// </summary>
	public int smallColliderMultiplier = 1;
	/// <summary>
	/// Flying enemies ease their model toward this local height; SetFlyingModelPos(true) halves it.
	/// </summary>
	public float flyingModelYPos = 1f;
	/// <summary>
	/// Both names go through LayerMask.NameToLayer: Die switches to the dead layer, and Reset and
	/// Init switch back.
	/// </summary>
	public string deadEnemyLayerName = "EnemyDead";
	public string originalEnemyLayerName = "Enemy";
	/// <summary>
	/// Scales the current animator state's length to get the delay before EnableRagdoll when the
	/// model has no PlayerModel.
	/// </summary>
	public float ragdollEnableDelayMultiplier = 1;
	public EnergyBar energyBar;	
	public GameObject bloodEffect;
	public GameObject dieEffect;
	public LayerMask linecastTargetLayer;
	[HideInInspector]
	public bool isControllable = true;
	public bool canAttack;
	public bool isSmall;
	/// <summary>
	/// These enemies set themselves up in Start, only stop the player looking when they leave the
	/// proximity trigger, and are never removed by CheckForRemoval's distance test.
	/// </summary>
	public bool isColliderTriggerEnemy;
	public bool canColliderTriggerEnemyBeAttacked;
	public bool canFly;
	public bool canFlyAndWalk;
	public bool canDrown;
	public bool onWaterOnly;
	public bool attackInAir;
	/// <summary>
	/// Start kills these right after setup; Die then skips the death sound and the energy refill
	/// for them.
	/// </summary>
	public bool isDeadAtStart;
	public bool canChangeModelPosOnDeath;	
	public bool canChangeModelPosOnAttack;	
	[HideInInspector]
	public bool isAmbushEnemy;	
	public int damageValue;
	public int speed;
	public int instructionNumber;
	public float normalModelYPos;
	public float deathModelYPos;
	public float attackModelYPos;
	
	public GameObject graphicPrefab;
	public Sprite icon;
	
	public AudioClip attackClip;
	public AudioClip deathClip;
	public AudioClip attackBeginClip;
	public AudioClip[] extraAttackClips;
	public AudioClip[] extraDeathClips;
	public AudioClip[] extraAttackBeginClips;
	public RagdollSwitcher ragdollSwitcher;
	public bool enableRagdoll;

	/// <summary>
	/// Holds the Constants.EnemyState value that decides what Update, DoPhysics, the triggers and
	/// the public queries do.
	/// </summary>
	private Constants.EnemyState state;
	
	[HideInInspector]
	public int health;
	private bool isSafe;
	/// <summary>
	/// Set by Stop and cleared by Reset; while set, DoPhysics brakes instead of steering and
	/// Provoked is no longer re-fired from DecreasePlayerHealth.
	/// </summary>
	private bool shouldStop;
	[HideInInspector]
	public bool isOnWater = false;
	private bool hasShownBossNotification = false;
	[HideInInspector]
	public bool isEaten = false;
	[HideInInspector]
	public bool isBeginAttackSoundPlayed;
	
	private Rigidbody myRigidbody;
	private Transform myTransform;
	[HideInInspector]
	public Transform playerTransform;
	/// <summary>
	/// Defaults to AllArea, so CoversEntireArea is true until AreaTypes is assigned.
	/// </summary>
	private EnemyAreaType[]  enemyAreas = new EnemyAreaType[] {
		EnemyAreaType.AllArea};
	/// <summary>
	/// Holds one element with the enum's zero value until ExculdedAreaTypes is assigned.
	/// </summary>
	private EnemyAreaType[] enemyExcludedAreas = new EnemyAreaType[1];
	[HideInInspector]
	public Vector3 targetDir;
	private Vector3 targetForcedDir = Vector3.one * -1;
	private float targetModelYPos;
	private Renderer enemyRenderer;
	[HideInInspector]
	public FamilyMember playerMate = null;
	[HideInInspector]
	public Animator myAnimator;
	private bl_MiniMapItem mapItem;
	private AudioSource deathSource;
	private AudioSource attackSource;
	/// <summary>
	/// Serves as the delay in seconds before Init's deferred RegisterForVolumeEvents call.
	/// </summary>
	private const float maxStuckTime = 0.2f;
	private float stuckTime = 0;
	/// <summary>
	/// CheckForStucking samples position only on every maxDistanceCheckCounter-th call, using this
	/// counter and lastPos.
	/// </summary>
	private int distanceCheckCounter;
	private const int maxDistanceCheckCounter = 5;
	private Vector3 lastPos = Vector3.zero;
	
	/// <summary>
	/// Reset must run before Init because Init relies on myTransform and myRigidbody, which only
	/// Reset assigns.
	/// </summary>
	private void Start () {
		if(isColliderTriggerEnemy){
			Reset ();
			Init();
			GameController.SharedController().enemyGenerator.AddEnemy(this);
			if(isDeadAtStart){
				print("die 4");
				Die(true);
			}
		}
	}
	
	/// <summary>
	/// Without this, a disabled trigger enemy would leave its icon on the minimap.
	/// </summary>
	void OnDisable(){
		if(isColliderTriggerEnemy){
			HideMiniMapItem();
		}
	}
	
	private void OnDestroy(){
		// Stops every pending Invoke and InvokeRepeating on this component, such as
		// CheckForRemoval, RegisterForVolumeEvents, EnableRagdoll and RemoveSelf.
		CancelInvoke();
	}
	
	private void OnCollisionEnter(Collision other){
		// Touching the boundary removes the enemy silently: no sound and no death rewards, and
		// Remove is passed true.
		if(other.gameObject.CompareTag("BoundaryCollider")){
			print("die 5");
			Die(false);
			Remove(true);
		} else if (other.gameObject.CompareTag("Water")) {
			isOnWater = true;
			// Swim is triggered only while running, and only when the Swim state is not already
			// playing, so the trigger is not stacked.
			if (myAnimator.ContainsParam("Swim") && state == Constants.EnemyState.kEnemyRunning) {
				if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Swim")) {
					myAnimator.SetTrigger("Swim");
				}
			}

			// A dead flyer's body is frozen completely as soon as it lands on water, terrain, a
			// nest or a building.
			if (canFly && state == Constants.EnemyState.kEnemyDead) {
				FreezeAllConstraints();
			}
		} else if (canFly) {
			if (other.gameObject.CompareTag("Terrain") || other.gameObject.CompareTag("Nest") || 
				other.gameObject.CompareTag("Buildings")) {
				if (state == Constants.EnemyState.kEnemyDead) {
					FreezeAllConstraints();
				}
			}
		}
	}
	
	void OnCollisionExit(Collision other){
		if (other.gameObject.CompareTag("Water")) {
			// Live water-only enemies that leave water turn round to face back. The state check keeps
			// a turn already under way from being retargeted.
			if (onWaterOnly && state != Constants.EnemyState.kEnemeyChangingForcedDirection && state != Constants.EnemyState.kEnemyDead) {
				targetForcedDir = myTransform.forward * -1f;
				state = Constants.EnemyState.kEnemeyChangingForcedDirection;
			}
			
			isOnWater = false;
			// Leaving water while running switches back to the Run animation. The check looks for
			// the Swim parameter because only swimming animators need this switch.
			if (myAnimator.ContainsParam("Swim") && state == Constants.EnemyState.kEnemyRunning) {
				if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Run")) {
					myAnimator.SetTrigger("Run");
				}
			}
		}
	}
	
	private void OnTriggerExit(Collider other){
		// The proximity trigger has left the enemy: normal enemies report that they are safe,
		// while trigger enemies only release the player's look-at.
		if(other.gameObject.CompareTag("EnemyGeneratorTrigger")){
			if(!isColliderTriggerEnemy){
				BecomeSafe();
			} else {
				StopLooking();
			}
		} else if(other.CompareTag("AttackCheckCollider")) {
			// The AttackCheckCollider's parent is matched by exact position to the tracked player,
			// so leaving a different character's check collider does not end the attack. With no
			// tracked player, any exit ends it.
			if (playerTransform != null) {
				if (other.transform.parent.position == playerTransform.position) {
					EndAttack();
				}
			} else {
				EndAttack();
			}
		}
	}
	
	private void OnTriggerStay(Collider other){
		// The attack callback fires on every physics step that the tracked player's check collider
		// overlaps this enemy while it runs or attacks.
		if (state == Constants.EnemyState.kEnemyAttacking || state == Constants.EnemyState.kEnemyRunning) {
			if (canAttack && other.CompareTag("AttackCheckCollider")) {
				if (playerTransform != null) {
					if (other.transform.parent.position == playerTransform.position) {
						CheckForAttack();
					}
				}
			}
		}
		
		// Runs for every overlapping collider whatever the state; CheckForNearbyPlayers filters by
		// tag itself.
		CheckForNearbyPlayers(other);
	}
	
	
	private void Update () {
		if (state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyChangingDirection || 
			state == Constants.EnemyState.kEnemyAttacking || state == Constants.EnemyState.kEnemyRunAway) {
			if (isControllable) {
				if (canFly && model != null) {
					// Each frame closes 2·deltaTime of the remaining height gap to
					// targetModelYPos; at 60 fps that is about 3.3%, so the model glides rather
					// than jumps.
					model.transform.localPosition = Vector3.Lerp(model.transform.localPosition, new Vector3(model.transform.localPosition.x, 
						targetModelYPos, model.transform.localPosition.z), Time.deltaTime * 2);
				}

				// Slope alignment and the stuck check pause during attacks and whenever
				// GameController reports CanInteract as false.
				if (state != Constants.EnemyState.kEnemyAttacking && GameController.SharedController().CanInteract) {
					RotateOnSlope();
					if (canFly) {
						CheckForStucking();
					}
				}
			}
		} else if (state == Constants.EnemyState.kEnemyDead) {
			if (canFly || canChangeModelPosOnDeath) {
				if (model != null) {
					model.transform.localPosition = Vector3.Lerp(model.transform.localPosition, new Vector3(model.transform.localPosition.x, 
						targetModelYPos, model.transform.localPosition.z), Time.deltaTime * 2);
				}
			}
		}

		// Keeps the enemy from sinking below the local player's minYPos by clamping only its y.
		if(GameController.SharedController().player){
			if(myTransform.position.y < GameController.SharedController().player.minYPos){
				myTransform.position = new Vector3(myTransform.position.x, GameController.SharedController().player.minYPos, myTransform.position.z);
			}
		}
	}
	
	private void FixedUpdate() {
		DoPhysics();
	}
	
	private void CheckForStucking(){
		// Samples every fifth call. Example: counter 5 triggers a check; if the enemy moved less
		// than 0.1 units since lastPos, an upward impulse of 100 is applied and the counter
		// restarts, so the next check comes at 5 again. Otherwise the next check comes at 10.
		if (distanceCheckCounter % maxDistanceCheckCounter == 0 && distanceCheckCounter > 0) {
			float distance = Vector3.Distance(myTransform.position, lastPos);
			if (distance < 0.1f) {
				myRigidbody.AddForce(Vector3.up * 100, ForceMode.Impulse);
				distanceCheckCounter = 0;
			}

			lastPos = myTransform.position;
		}

		distanceCheckCounter++;
	}
	
	private void CheckForNearbyPlayers(Collider other){
		if(other.gameObject.CompareTag("EnemyGeneratorTrigger")){
			// The proximity trigger's SmoothFollow target carries the KTPlayer. Mate-extra enemies
			// and dead players are ignored.
			KTPlayer player = other.gameObject.GetComponent<SmoothFollow>().target.GetComponent<KTPlayer>();
			if(player.State != Constants.PlayerState.kPlayerDead && extra != Constants.ExtraType.kExtraMate) {
				// Only idle enemies can be provoked, and only once the player's camera has
				// finished rotating. IsSafe is cleared on any contact, even when no provocation
				// happens.
				if(CanProvoke() && player.IsCameraRotationComplete){
					Provoked(player);
					GameController.SharedController().player.CheckForEnablingCallButton();
				}
				IsSafe = false;
			}
		}
	}
	
	/// <summary>
	/// Only sets the target height; Update performs the easing. Example: flyingModelYPos 1 gives 1,
	/// or 0.5 for half flying.
	/// </summary>
	public void SetFlyingModelPos(bool halfFlying = false){
		if (canFly && model != null) {
			if (halfFlying) {
				targetModelYPos = flyingModelYPos / 2;
			} else {
				targetModelYPos = flyingModelYPos;
			}
		}
	}

	/// <summary>
	/// Precedence is canFly, then canChangeModelPosOnDeath, then canChangeModelPosOnAttack.
	/// isAttacking matters only in the last branch, and with none of these flags the target stays
	/// as it was.
	/// </summary>
	public void SetGroundedModelPos(bool isDeath = false, bool isAttacking = false){
		if (model != null) {
			if (canFly) {
				if (isDeath) {
					targetModelYPos = deathModelYPos;
				} else {
					targetModelYPos = normalModelYPos;
				}
			} else if (canChangeModelPosOnDeath) {
				if (isDeath) {
					targetModelYPos = deathModelYPos;
				} else {
					targetModelYPos = normalModelYPos;
				}
			} else if (canChangeModelPosOnAttack) {
				if (isAttacking) {
					targetModelYPos = attackModelYPos;
				} else {
					targetModelYPos = normalModelYPos;
				}
			}
		}
	}
	
	private void CheckForAttack(){
		if (onAttack != null) {
			onAttack();
		}
	}

	private void EndAttack() {
		if (onEndAttack != null) {
			onEndAttack();
		}
	}
	
	/// <summary>
	/// The boss sound plays on every call. The achievement text shows once per instance, because
	/// hasShownBossNotification is never cleared, not even by Reset.
	/// </summary>
	public void ShowBossNotification(){
		if (transform.parent && transform.parent.GetComponent<EnemyAttackNotification>()) {
			transform.parent.GetComponent<EnemyAttackNotification>().ShowNotification();
		}

		if (GetComponent<EnemyBoss>()) {
			GetComponent<EnemyBoss>().PlayBossSound();
			if (!hasShownBossNotification) {
				GameController.SharedController().ShowAchNotification("The Boss is After You!", 16);
				hasShownBossNotification = true;
			}
		} else if (GetComponent<EnemyClanBoss>()) {
			GetComponent<EnemyClanBoss>().PlayBossSound();
		}
	}
	
	/// <summary>
	/// The player's look-at is handled only when the target is the player; a mate target skips it.
	/// </summary>
	public void StopLooking(){
		if (playerMate == null && playerTransform != null) {
			playerTransform.GetComponent<KTPlayer>().StopLookAt(gameObject.GetComponent<Enemy>());
		}
	}
	
	public void CheckForPlayerRotation(){
		if (playerMate == null && playerTransform != null) {
			KTPlayer player = playerTransform.GetComponent<KTPlayer>();
			player.MakeLookAt(gameObject.GetComponent<Enemy>());
		}
	}
	
	/// <summary>
	/// Die and RunAway cancel pending calls to this by name. While attacking and able to hurt the
	/// target, it deals damageValue/2 with integer division (25 gives 12), through NetworkCharacter
	/// when the player has one. A target that cannot be hurt makes the enemy safe, and otherwise
	/// the enemy is provoked again with isForced true unless it has been stopped.
	/// </summary>
	public void DecreasePlayerHealth(){
		if (playerMate == null && playerTransform != null && state != Constants.EnemyState.kEnemyDead) {
			KTPlayer player = playerTransform.GetComponent<KTPlayer>();
			if(state == Constants.EnemyState.kEnemyAttacking && player.CanTakeDamage()){
				if (player.GetComponent<NetworkCharacter>()) {
					player.GetComponent<NetworkCharacter>().AttackPlayer(player.GetComponent<NetworkCharacter>().photonView, damageValue/2);
				} else {
					player.ApplyDamage(damageValue/2, false, true);
				}
				CheckForPlayerRotation();
			} else if(!player.CanTakeDamage()){
				BecomeSafe();
			} else if(!shouldStop){
				Provoked(playerTransform.GetComponent<KTPlayer>(), true);
			}
		} else if (playerMate != null && state != Constants.EnemyState.kEnemyDead) {
			if(state == Constants.EnemyState.kEnemyAttacking && playerMate.CanBeAttacked()){
				playerMate.ApplyDamage();
				CheckForPlayerRotation();
			} else if (!playerMate.CanBeAttacked()){
				BecomeSafe();
			} else if (!shouldStop && playerTransform != null) {
				Provoked(playerTransform.GetComponent<KTPlayer>(), true);
			}
		}
	}
	
	/// <summary>
	/// Init repeats this check offline every 5 s, or every 2 s for attackers. A non-trigger enemy
	/// more than 300 units from the player dies silently and is removed, while mate-targeting
	/// enemies are never tested.
	/// </summary>
	private void CheckForRemoval(){
		float tempRemovalDistance = 0;
		if (playerMate == null && playerTransform != null) {
			tempRemovalDistance = Vector3.Distance(myTransform.position, playerTransform.position);
			if(!isColliderTriggerEnemy && tempRemovalDistance > 300){
				Die(false);
				Remove(true);
			}
		}
	}
	
	
	
	/// <summary>
	/// A negative x of the target in local space means it lies to the left. With no target the
	/// vector stays zero and the answer is false.
	/// </summary>
	private bool isPlayerOnLeft () {
		Vector3 dirToPlayer = Vector3.zero;

		if (playerMate == null && playerTransform != null) {
			dirToPlayer = myTransform.InverseTransformPoint(playerTransform.position);
		}else if (playerMate != null) {
			dirToPlayer = myTransform.InverseTransformPoint(playerMate.transform.position);
		}
		
		if (dirToPlayer.x < 0) {
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Attackers keep their own facing; other enemies start out moving the way the given transform
	/// faces.
	/// </summary>
	public void CalculateInitialDirection(Transform targetTransform){
		if(canAttack){
			targetDir = myTransform.forward;
		} else {
			targetDir = targetTransform.forward;
		}
	}
	
	/// <summary>
	/// dirToPlayer points from the target to the enemy. targetDir changes only when its normalized
	/// y leaves ±0.02; otherwise the previous heading stays.
	/// </summary>
	private void CalculateMoveDirection(){
		Vector3 dirToPlayer = Vector3.zero;

		if (playerMate == null && playerTransform != null) {
			dirToPlayer = myTransform.position - playerTransform.position;
		}else if (playerMate != null) {
			dirToPlayer = myTransform.position - playerMate.transform.position;
		}

		dirToPlayer.Normalize();
		// Converting the enemy's own forward into local space gives roughly (0,0,1), so only the
		// sideways 0.4 bends the heading.
		Vector3 currentDir = myTransform.InverseTransformDirection(myTransform.forward);
		if(dirToPlayer.y > 0.02f || dirToPlayer.y < -0.02f) {
			// The enemy veers to the side away from the target: with the player on the left, local
			// (0.4,0,1) turns it about 22° to the right.
			if (isPlayerOnLeft()) {
				targetDir  = myTransform.TransformDirection(new Vector3(0.4f,currentDir.y,currentDir.z));
			} else {
				targetDir = myTransform.TransformDirection(new Vector3(-0.4f,currentDir.y,currentDir.z));
			}
		}
	}
	
	private void DoPhysics(){
		if (state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyIdle || 
			state == Constants.EnemyState.kEnemyRunAway) {
			if(isControllable){
				if(state == Constants.EnemyState.kEnemyRunning) {
					if (canAttack) {
						if (playerMate == null && playerTransform != null) {
							// Attackers head straight at the target. y is zeroed so they do not
							// pitch up or down, and the vector is not renormalized afterwards.
							targetDir = Vector3.Normalize(playerTransform.position - myTransform.position);
						}else if (playerMate != null) {
							targetDir = Vector3.Normalize(playerMate.transform.position - myTransform.position);
						}
						targetDir.y = 0;
					} else {
						CalculateMoveDirection();
					}

					if (!shouldStop) {
						// Turns 2·fixedDeltaTime of the way per step (4% with a 0.02 s step).
						// Inside FixedUpdate Time.deltaTime equals the fixed step, so speed 300
						// gives 6 units/s, and the current vertical velocity is kept so gravity
						// still acts.
						myTransform.forward = Vector3.Slerp(myTransform.forward, targetDir, Time.fixedDeltaTime * 2f);
						Vector3 tempNewVelocity = myTransform.forward * speed * Time.deltaTime;
						tempNewVelocity.y = myRigidbody.velocity.y;
						myRigidbody.velocity = tempNewVelocity;
					} else {
						// A stopped enemy brakes its horizontal velocity toward zero and starts
						// its Attack or Idle animation once, if that state is not already playing.
						myRigidbody.velocity = Vector3.Lerp(myRigidbody.velocity, new Vector3(0f, myRigidbody.velocity.y, 
							0f), Time.fixedDeltaTime * 10);
						if (canAttack) {
							if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Attack")) {
								myAnimator.SetTrigger("Attack");
							}
						} else {
							if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
								myAnimator.SetTrigger("Idle");
							}
						}
					}
				} else if(state == Constants.EnemyState.kEnemyRunAway) {
					// Flees along the targetDir that RunAway set, with the same turning and speed
					// as running.
					myTransform.forward = Vector3.Slerp(myTransform.forward, targetDir, Time.fixedDeltaTime * 2f);
					Vector3 tempNewVelocity = myTransform.forward * speed * Time.deltaTime;
					tempNewVelocity.y = myRigidbody.velocity.y;
					myRigidbody.velocity = tempNewVelocity;
				}
			}
		} else if(state == Constants.EnemyState.kEnemeyChangingForcedDirection){
			// The forced turn runs five times faster and ignores isControllable. Once the facing
			// is within 0.1 of the target, the enemy goes back to Running.
			myTransform.forward = Vector3.Slerp(myTransform.forward, targetForcedDir, Time.fixedDeltaTime * 10f);
			float distance = Vector3.Distance(myTransform.forward, targetForcedDir);

			if (distance < 0.1f) {
				state = Constants.EnemyState.kEnemyRunning;
			}
		}
	}

	private void RotateOnSlope(){
		AdjustRotation();
	}
	
	/// <summary>
	/// Casts down from the collider centre for 5 half-heights, or 10 for small enemies. Walkable
	/// tags tilt the enemy toward the surface normal by 10·deltaTime per frame. Any other hit
	/// flattens pitch and roll, and no hit leaves the rotation unchanged.
	/// </summary>
	private void AdjustRotation(){
		RaycastHit hitToRotateTo;
		Ray rayRotationDetection = new Ray(GetComponent<Collider>().bounds.center, Vector3.down);
		float detectionDistanceMultiplier = 5f;

		if (isSmall) {
			detectionDistanceMultiplier = 10f;
		}

		if(Physics.Raycast(rayRotationDetection, out hitToRotateTo, GetComponent<Collider>().bounds.extents.y * 
			detectionDistanceMultiplier)){
			if(hitToRotateTo.transform.tag.Equals("Terrain") || hitToRotateTo.transform.tag.Equals("Water") || 
				hitToRotateTo.transform.tag.Equals("Nest") || hitToRotateTo.transform.CompareTag("Buildings")) {
				Quaternion rotAmount = Quaternion.FromToRotation(transform.up, hitToRotateTo.normal) * myTransform.rotation;
				rotAmount.eulerAngles = new Vector3(rotAmount.eulerAngles.x, rotAmount.eulerAngles.y, rotAmount.eulerAngles.z);
				myTransform.rotation = Quaternion.Lerp(myTransform.rotation, rotAmount, Time.deltaTime * 10f);
			} else {
				myTransform.localEulerAngles = new Vector3(0, myTransform.localEulerAngles.y, 0);
			}
		}
	}
	
	private void FreezeAllConstraints(){
		myRigidbody.constraints = RigidbodyConstraints.FreezeAll;
	}

	private void CheckForSubMiniQuestCompletion(){
		
	}

	/// <summary>
	/// The state turns Dead first, so that later checks in Provoked, RegisterForVolumeEvents,
	/// DecreasePlayerHealth and EnableComponents treat the enemy as dead.
	/// </summary>
	public void Die(bool shouldPlaySound){
		energyBar.gameObject.SetActive(false);
		state = Constants.EnemyState.kEnemyDead;
		if (myRigidbody) {
			myRigidbody.velocity = new Vector3(0, myRigidbody.velocity.y, 0);
		}

		if (myRigidbody) {
			// An enemy that drowns keeps Y free so it can sink; every other enemy is frozen in
			// place.
			if (canDrown && isOnWater) {
				myRigidbody.constraints = (RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | 
					RigidbodyConstraints.FreezeRotation);
			} else {
				myRigidbody.constraints = RigidbodyConstraints.FreezeAll;
			}
		}
		gameObject.layer = LayerMask.NameToLayer(deadEnemyLayerName);
		gameObject.tag = "Untagged";

		CancelInvoke("DecreasePlayerHealth");

		// shouldPlaySound marks a real kill. Silent removals skip the sound, the rewards, the boss
		// and clan handling, the edible tag and onDeath.
		if (shouldPlaySound) {
			if (deathSource && !isDeadAtStart) {
				deathSource.clip = GetRandomAudioClip(deathClip, extraDeathClips);
				deathSource.Play();
			}
			
			if (GetComponent<InvadingEnemy>()) {
				GetComponent<InvadingEnemy>().Died();				
			}

			gameObject.AddComponent<Food>();
			CheckForBossKill();
			CheckForEnemyClanBossKill();

			if (!isDeadAtStart) {
				GameController.SharedController().RefillEnergy();
			}

			if (playerMate != null) {
				GameController.SharedController().StopSaveTimer();
				GameController.SharedController().ShowMessage("Mate Saved!", 3f);
			}
			
			// Only real kills turn the collider into a trigger and retag the enemy EatEnemy;
			// silent deaths stay Untagged.
			GetComponent<BoxCollider>().isTrigger = true;
			gameObject.tag = "EatEnemy";
			CheckForKillQuestCompletion();

			CheckForSubMiniQuestCompletion();

			if (onDeath != null) {
				onDeath(this);
			}
		}

		// With a Dead parameter, the ragdoll starts either when PlayerModel reports the death
		// complete or after a delay. The delay is read from the state playing before the Dead
		// trigger takes effect.
		if (myAnimator.ContainsParam("Dead")) {
			if (enableRagdoll && ragdollSwitcher != null) {
				if (model.GetComponent<PlayerModel>()) {
					model.GetComponent<PlayerModel>().onDeathComplete += EnableRagdoll;
				}else {
					float animLength = myAnimator.GetCurrentAnimatorStateInfo(0).length;
					Invoke("EnableRagdoll", animLength * ragdollEnableDelayMultiplier);
				}
			}

			myAnimator.SetTrigger("Dead");
			SetGroundedModelPos(true, false);
		} else if(dieEffect) {
			GetComponent<Collider>().isTrigger = true;
			// The effect is turned off before it is turned on, so it restarts if it was still
			// active, and the renderer is hidden 0.25 s later.
			if(dieEffect.activeSelf){
				dieEffect.SetActive(false);
			}
			dieEffect.SetActive(true);
			StartCoroutine(TurnOffRenderer());
		}

		UnRegisterForVolumeEvents();

		if (canDrown && isOnWater) {
			GetComponent<BoxCollider>().isTrigger = true;
		}

		StopLooking();
		HideMiniMapItem();
		// Offline, the player rescans for nearby enemies now that this one is dead.
		if (GameController.SharedController().player && Controller.gameModeType == GameModeType.kOffline) {
			GameController.SharedController().player.CheckForNearbyEnemies();
		}
	}
	
	public void HideMiniMapItem(){
		if (mapItem != null) {
			mapItem.DestroyItem(true);
			Destroy (mapItem);
		}
	}
	
	/// <summary>
	/// Each Init adds a fresh minimap component; HideMiniMapItem is its counterpart on death and
	/// disable.
	/// </summary>
	private void CreateMiniMapItem() {
		mapItem = gameObject.AddComponent<bl_MiniMapItem>();
		mapItem.GraphicPrefab = graphicPrefab;
		mapItem.Icon = icon;
		mapItem.Size = 10f;
		mapItem.OffScreen = false;
		mapItem.isInteractable = false; 
		mapItem.BorderOffScreen = 0.01f;
		mapItem.OffScreenSize = 10f;
		mapItem.m_Effect = ItemEffect.None;
	}

	private void CheckForBossKill(){
		if (GetComponent<EnemyBoss>()) {
			GetComponent<EnemyBoss>().Killed();
		}
	}
	
	private void CheckForEnemyClanBossKill(){
		if (GetComponent<EnemyClanBoss>()) {
			GetComponent<EnemyClanBoss>().Killed();
			// The clan boss also marks its clan as killed through KillEnemyClan.
			KillEnemyClan(GetComponent<EnemyClanBoss>().enemyClanNumber);
		}
	}
	
	/// <summary>
	/// It unsubscribes itself so the PlayerModel event fires it once. The Rigidbody is destroyed so
	/// the ragdoll bones take over, and the enemy is removed 20 s later.
	/// </summary>
	private void EnableRagdoll(){
		if (ragdollSwitcher != null && enableRagdoll) {
			if (model.GetComponent<PlayerModel>()) {
				model.GetComponent<PlayerModel>().onDeathComplete -= EnableRagdoll;
			}
			myAnimator.Stop();
			Destroy(GetComponent<Rigidbody>());
			GetComponent<BoxCollider>().isTrigger = true;
			ragdollSwitcher.EnableRagdoll(true);
			Invoke ("RemoveSelf", 20f);
		}
	}
	
	private void RemoveSelf(){
		Remove(true);
	}
	
	private void KillEnemyClan(int clanNumber){
		// Controller.KillEnemyClan's result picks the message: true means every clan is beaten.
		bool clansFinished = Controller.KillEnemyClan(clanNumber);
		
		if (clansFinished) {
			GameController.SharedController().ShowTipText("All Clans have been Defeated!!", 3f);
			GameController.SharedController().soundManager.PlayAllClanBossesDefeatSound();
		}else{
			GameController.SharedController().ShowTipText("Clan Boss Defeated!", 3f);
			GameController.SharedController().soundManager.PlayClanBossDefeatSound();
		}
	}
	
	private IEnumerator TurnOffRenderer(){
		yield return new WaitForSeconds(0.25f);
		// Only the first renderer found in the children is hidden; Reset enables it again.
		if(gameObject.GetComponentInChildren<Renderer>()){
			gameObject.GetComponentInChildren<Renderer>().enabled = false;
		}
	}

	public void UpdateStats(){
		// The same rewardValue goes both to the currency and to GameController's data.
		Controller.UpdateCurrency(rewardValue);
		GameController.SharedController().UpdateData(rewardValue, type, extra);
	}

	public void PlayIdleAnimation() {
		// The animation is ignored in any state except Free or Idle.
		if (state == Constants.EnemyState.kEnemyFree || state == Constants.EnemyState.kEnemyIdle) {
			myAnimator.SetTrigger("Idle");
			SetGroundedModelPos(false, false);
		}
	}

	private void RepeatIdleAnimation() {
		PlayIdleAnimation();
	}
	
	private IEnumerator StopBlood(){
		yield return new WaitForSeconds(1);
		bloodEffect.SetActive(false);
	}
	
	/// <summary>
	/// The flying height is snapped here instead of eased, and movement starts at the enemy's own
	/// speed.
	/// </summary>
	private void SetupIdleMovement(){
		if (gameObject.GetComponent<PhysicalIdleMovement>()) {
			myAnimator.SetTrigger("Run");
			if(canFly){
				model.transform.localPosition = new Vector3(model.transform.localPosition.x, flyingModelYPos, model.transform.localPosition.z);
			}
			gameObject.GetComponent<PhysicalIdleMovement>().InitMovement(speed);
		}
	}

	/// <summary>
	/// canResume is passed straight to PhysicalIdleMovement.StopMovement; the Idle animation plays
	/// only if the state permits.
	/// </summary>
	public void StopIdleMovement(bool canResume){
		if (gameObject.GetComponent<PhysicalIdleMovement>()) {
			if(canFly){
				model.transform.localPosition = new Vector3(model.transform.localPosition.x, normalModelYPos, 
					model.transform.localPosition.z);
			}
			PlayIdleAnimation();
			gameObject.GetComponent<PhysicalIdleMovement>().StopMovement(canResume);
		}
	}
	
	private void ContinueIdleMovement(){
		if (gameObject.GetComponent<PhysicalIdleMovement>()) {
			if(canFly){
				model.transform.localPosition = new Vector3(model.transform.localPosition.x, flyingModelYPos, model.transform.localPosition.z);
			}
			myAnimator.SetTrigger("Run");
			gameObject.GetComponent<PhysicalIdleMovement>().ResumeMovement();
		}
	}

	public void StopSpecialEffects(){
		if (gameObject.GetComponent<SpecialEffectEnemy>()) {
			gameObject.GetComponent<SpecialEffectEnemy>().Stop();
		}
	}

	/// <summary>
	/// Each call adds a new AudioSource. The attack and death sources are kept in fields so they
	/// are made once, while begin-attack sources are destroyed after their clip ends.
	/// </summary>
	private AudioSource GetAudioSource(AudioClip clip, float volume, bool loop = false){
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.playOnAwake = false;
		source.loop = loop;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.volume = volume;
		return source;
	}
	
	public void Provoked(KTPlayer player, bool isForced = false) {
		// Dead enemies ignore provocation. lastPos is reset so the stuck check measures from where
		// the chase began.
		if (onProvoked != null && state != Constants.EnemyState.kEnemyDead) {
			lastPos = myTransform.position;
			onProvoked(player, isForced);
		}
	}
	
	/// <summary>
	/// Returns the enemy to the Free state at full health, on its normal layer, with a solid
	/// collider and only rotation frozen. Offline, it binds the local player if no target is set.
	/// </summary>
	public void Reset(){
		if (model == null) {
			model = gameObject;
		}

		if (myAnimator == null) {
			myAnimator = model.GetComponent<Animator>();
		}

		// Removes any removal check, ragdoll timer or delayed registration left over from an
		// earlier life.
		CancelInvoke();

		if (GameController.SharedController().player != null && Controller.gameModeType == GameModeType.kOffline && 
			playerTransform == null) {
			playerTransform = GameController.SharedController().player.transform;
		}
		isBeginAttackSoundPlayed = false;
		gameObject.layer = LayerMask.NameToLayer(originalEnemyLayerName);
		playerMate = null;
		state = Constants.EnemyState.kEnemyFree;
		PlayIdleAnimation();
		health = maxHealth;
		shouldStop = false;
		
		GetComponent<Collider>().isTrigger = false;
		myTransform = transform;
		myRigidbody = GetComponent<Rigidbody>();
		SetupAudioSources();
		SetupRenderers();
		myRigidbody.constraints = RigidbodyConstraints.FreezeRotation;
		float lineCastEndOffset = 0;
		// Small enemies move lineCastEnd above the collider centre, others below it. Example:
		// extents.y 1 gives +0.5·smallColliderMultiplier for small enemies and −0.5 otherwise.
		if (isSmall) {
			lineCastEndOffset = (GetComponent<Collider>().bounds.extents.y/2) * smallColliderMultiplier;
		}
		else {
			lineCastEndOffset = -(GetComponent<Collider>().bounds.extents.y/2);
		}
		
		// Re-enables the renderer that TurnOffRenderer may have hidden.
		if(gameObject.GetComponentInChildren<Renderer>() && !gameObject.GetComponentInChildren<Renderer>().enabled){
			gameObject.GetComponentInChildren<Renderer>().enabled = true;
		}
		
		lineCastEnd.position = new Vector3(lineCastEnd.position.x, GetComponent<Collider>().bounds.center.y + lineCastEndOffset, 
			lineCastEnd.position.z);

		// A non-trigger enemy already marked as eaten is deactivated instead of coming back.
		if(!isColliderTriggerEnemy && isEaten){
			gameObject.SetActive(false);
		}
	}

	private void SetupAudioSources(){
		// A source is created only if a main or extra clip exists, and only once.
		if (attackClip != null || extraAttackClips.Length > 0) {
			if (attackSource == null) {
				attackSource = GetAudioSource(attackClip, Controller.GetSFXValue());
			}
		}

		if (deathClip != null || extraDeathClips.Length > 0) {
			if (deathSource == null) {
				deathSource = GetAudioSource(deathClip, Controller.GetSFXValue());
			}
		}
	}
	
	private void SetupRenderers() {
		// Runs offline only, and once, since the field is cached. The local variable shadows the
		// field, which is why the assignment uses this.
		if (enemyRenderer == null && Controller.gameModeType == GameModeType.kOffline) {
			Renderer enemyRenderer = GetComponentInChildren<Renderer>();
			if (enemyRenderer) {
				EnemyRenderer tempEnemyRenderer = enemyRenderer.gameObject.AddComponent<EnemyRenderer>();
				tempEnemyRenderer.parentEnemy = this;
				this.enemyRenderer = enemyRenderer;
			}
		}
	}
	
	public void Init(FamilyMember mate = null){
		SetGameModeTypeScripts();
		gameObject.tag = "Untagged";
		GetComponent<BoxCollider>().isTrigger = false;
		CreateMiniMapItem();
		
		if (model == null) {
			model = gameObject;
		}
		
		if (myAnimator == null) {
			myAnimator = model.GetComponent<Animator>();
		}

		// With Constants.canAttack false the enemy deals no damage.
		if(!Constants.canAttack){
			damageValue = 0;
		}else{
			float damageMultiplier = damageValue * 0;
			damageValue -= (int) damageMultiplier;
		}

		if (ragdollSwitcher != null) {
			ragdollSwitcher.EnableRagdoll(false);	
		}
		
		SetupAudioSources();
		SetupRenderers();
		
		playerMate = mate;
		
		isBeginAttackSoundPlayed = false;
		// A new life starts Idle and safe, with a full green energy bar.
		isSafe = true;
		state = Constants.EnemyState.kEnemyIdle;
		energyBar.gameObject.SetActive(true);
		energyBar.SetValueMax(maxHealth);
		energyBar.SetValueCurrent(health);
		EnergyBarToolkit.FilledRendererUGUI renderer = energyBar.gameObject.GetComponent<EnergyBarToolkit.FilledRendererUGUI>();
		renderer.spriteBarColor = Color.green;
		gameObject.layer = LayerMask.NameToLayer(originalEnemyLayerName);
		myRigidbody.drag = 0;
		if (attackSource) {
			attackSource.volume = Controller.GetSFXValue();
		}
		
		if (deathSource) {
			deathSource.volume = Controller.GetSFXValue();
		}

		if (canDrown) {
			GetComponent<BoxCollider>().isTrigger = false;
		}

		bool canIdleMove = false;
		
		// Unless it is an ambush enemy, the rotation is reset and a ray is cast down from 30 units
		// above onto the generator's placement layer. Terrain is always accepted, nests and
		// buildings only for flyers, and water only if it carries a Water component.
		if (!isAmbushEnemy) {
			myTransform.eulerAngles = Vector3.zero;
			
			RaycastHit hit;
			if(Physics.Raycast(myTransform.position + new Vector3(0f, 30, 0f), Vector3.down, out hit, Mathf.Infinity, 
				GameController.SharedController().enemyGenerator.enemyPlacementLayer.value)) {
				if(hit.transform.tag.Equals("Terrain") || (canFly && (hit.transform.tag.Equals("Nest") || 
					hit.transform.tag.Equals("Buildings")) || (hit.transform.tag.Equals("Water") && 
					hit.transform.GetComponent<UnityStandardAssets.Water.Water>()))) {
					// Water-only enemies landing on solid ground are removed, as is any enemy
					// hitting another tag or nothing at all. Init carries on afterwards, but
					// EnableComponents ignores a dead enemy.
					if (onWaterOnly && (hit.transform.tag.Equals("Terrain") || hit.transform.tag.Equals("Nest") || 
						hit.transform.tag.Equals("Buildings"))) {
						print("die 1");
						Die(false);
						Remove(true);
					} else {
						myTransform.position = hit.point;

						Quaternion rotAmount = Quaternion.FromToRotation(transform.up, hit.normal) * myTransform.rotation;
						rotAmount.eulerAngles = new Vector3(rotAmount.eulerAngles.x, rotAmount.eulerAngles.y, rotAmount.eulerAngles.z);
						// Only a fraction of the tilt is applied here (about 16% at deltaTime
						// 0.016); RotateOnSlope finishes it while the enemy moves.
						myTransform.rotation = Quaternion.Lerp(myTransform.rotation, rotAmount, Time.deltaTime * 10f);
						
						canIdleMove = true;
					}
				} else {
					print("die 2 hit.tag= " + hit.transform.tag + " name= " + hit.transform.name);
					Die(false);
					Remove(true);
				}
			} else {
				print("die 3");
				Die(false);
				Remove(true);
			}
		}
		
		// Trigger enemies may idle-move wherever they stand.
		if (isColliderTriggerEnemy) {
			canIdleMove = true;
		}
		
		SetGroundedModelPos(false, false);

		int removalInterval = 5;
		if (canAttack) {
			removalInterval = 2;
		}

		CheckForBossDisabling();
		if (Controller.gameModeType == GameModeType.kOffline) {
			InvokeRepeating("CheckForRemoval", removalInterval, removalInterval);
		}
		// If the enemy dies before this delayed call, it never registers for volume changes.
		Invoke ("RegisterForVolumeEvents", maxStuckTime);

		// Components follow current visibility, so an enemy spawned off-screen starts kinematic
		// and frozen.
		if (enemyRenderer) {
			EnableComponents(enemyRenderer.isVisible);
		}

		if (canIdleMove) {
			SetupIdleMovement();
		}
	}

	private void SetGameModeTypeScripts() {
		// EnemyActions is always ensured. Offline adds EnemyOfflineController once and drops
		// NetworkEnemy.
		if (!GetComponent<EnemyActions>()) {
			gameObject.AddComponent<EnemyActions>();
		}

		if (Controller.gameModeType == GameModeType.kOffline && !GetComponent<EnemyOfflineController>()) {
			gameObject.AddComponent<EnemyOfflineController>();
			if (GetComponent<NetworkEnemy>()) {
				Destroy(GetComponent<NetworkEnemy>());
			}
		}
	}
	
	private void CheckForKillQuestCompletion() {
		
	}
	
	private void CheckForBossDisabling() {
		if (GetComponent<EnemyBoss>()) {
			GetComponent<EnemyBoss>().CheckIfKilled();
		}
		else if (GetComponent<EnemyClanBoss>()) {
			GetComponent<EnemyClanBoss>().CheckIfKilled();
		}
	}
	
	private void RegisterForVolumeEvents(){
		// An enemy that died before this delayed call stays unregistered, as Die left it.
		if (state != Constants.EnemyState.kEnemyDead && state != Constants.EnemyState.kEnemyEaten) {
			GameController.SharedController().soundManager.AdjustVolume += HandleAdjustVolume;
		}
	}

	private void UnRegisterForVolumeEvents(){
		// Removing a handler that was never added is a no-op for a C# event or delegate.
		GameController.SharedController().soundManager.AdjustVolume -= HandleAdjustVolume;
	}
	
	private void HandleAdjustVolume(float volume){
		if (deathSource) {
			deathSource.volume = volume;
		}

		if (attackSource) {
			attackSource.volume = volume;
		}
	}

	private AudioClip GetRandomAudioClip(AudioClip mainClip, AudioClip[] extraClips) {
		AudioClip defaultClip = mainClip;

		if (extraClips.Length > 0) {
			// Random.Range with ints excludes the maximum, giving 0–9: values 0–6 pick a random
			// extra clip (70%), and 7–9 keep the main clip. With no extras, the main clip is
			// returned, even if it is null.
			int randomChance = Random.Range(0, 10);

			if (randomChance < 7) {
				defaultClip = extraClips[Random.Range(0, extraClips.Length)];
			}
		}

		return defaultClip;
	}

	public void BecomeSafe(){
		if (onBecomeSafe != null) {
			onBecomeSafe();
		}
	}
	
	public void CheckForEatQuestCompletion() {
		
	}

	/// <summary>
	/// Health is not changed here; only the subscriber handles damage.
	/// </summary>
	public void ApplyDamage(int playerDamage, int playerId) {
		if (onApplyDamage != null) {
			onApplyDamage(playerDamage, playerId);
		}
	}
	
	/// <summary>
	/// The return value reflects the state after the handlers ran, so a handler that kills the
	/// enemy makes it true.
	/// </summary>
	public bool Remove(bool isEaten = false){
		if (onRemove != null) {
			onRemove(isEaten);
		}
		if(state == Constants.EnemyState.kEnemyDead){
			return true;
		}
		return false;
	}
	
	public Constants.EnemyType Type{
		get{return type;}
	}
	
	public Constants.EnemyState State{
		get{return state;}
		set{state = value;}
	}
	
	/// <summary>
	/// enemyRenderer is assigned only by SetupRenderers, and only in offline mode.
	/// </summary>
	public bool IsVisible{
		get{return enemyRenderer.isVisible;}
	}
	
	public bool CanProvoke(){
		if (state == Constants.EnemyState.kEnemyIdle){
			// Only idle enemies qualify; trigger enemies also need
			// canColliderTriggerEnemyBeAttacked.
			if(!isColliderTriggerEnemy || (isColliderTriggerEnemy && canColliderTriggerEnemyBeAttacked)){
				return true;
			}
		}
		return false;
	}
	
	public bool IsIdle(){
		if(state == Constants.EnemyState.kEnemyIdle){
			return true;
		} 
		return false;
	}
	
	public bool IsFree(){
		if(state == Constants.EnemyState.kEnemyFree){
			return true;
		} 
		return false;
	}
	
	public bool IsProvoked(){
		// Running away and forced turning do not count as provoked.
		if(state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyAttacking || 
			state == Constants.EnemyState.kEnemyChangingDirection){
			return true;
		} 
		return false;
	}
	
	/// <summary>
	/// Idempotent. It locks all position and rotation, which RunAway undoes only when the
	/// constraints still equal exactly this mask.
	/// </summary>
	public void Stop(){
		if (!shouldStop) {
			shouldStop = true;	
			myRigidbody.constraints = (RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionX | 
				RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation);
		}
	}
	
	public void RunAway(){
		if (state != Constants.EnemyState.kEnemyDead && state != Constants.EnemyState.kEnemyRunAway && 
			state != Constants.EnemyState.kEnemyEaten) {
			state = Constants.EnemyState.kEnemyRunAway;
			CancelInvoke("DecreasePlayerHealth");

			if (myRigidbody.constraints == (RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionX | 
				RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation)) {
				myRigidbody.constraints = RigidbodyConstraints.FreezeRotation;
			}
			
			// With no tracked player, the previous targetDir is kept as the flight direction.
			if(playerTransform!=null){
				targetDir = Vector3.Normalize(playerTransform.position - myTransform.position);
				targetDir *= -1;
			}

			if (isOnWater && myAnimator.ContainsParam("Swim")) {
				myAnimator.SetTrigger("Swim");
			} else {
				myAnimator.SetTrigger("Run");
			}

			SetFlyingModelPos(false);
		}
	}

	public void EnableComponents(bool enable, bool isExternal = false) {
		// Acts only on idle, free or turning enemies. The collider is toggled only for enemies
		// that are neither trigger enemies nor attackable ones, and disabling makes the body
		// kinematic and fully frozen. Enabling does not loosen the constraints again.
		if (state == Constants.EnemyState.kEnemyIdle || state == Constants.EnemyState.kEnemyFree || state == Constants.EnemyState.kEnemeyChangingForcedDirection) {
			if (!isColliderTriggerEnemy && !canColliderTriggerEnemyBeAttacked) {
				GetComponent<BoxCollider>().enabled = enable;
			}

			if (myRigidbody == null) {
				myRigidbody = GetComponent<Rigidbody>();
			}
			
			myRigidbody.isKinematic = !enable;
			energyBar.gameObject.SetActive(enable);

			if (!enable) {
				myRigidbody.constraints = RigidbodyConstraints.FreezeAll;
			}

			// Idle movement pauses or resumes only on external calls while the enemy is idle.
			if (state == Constants.EnemyState.kEnemyIdle && isExternal) {
				if (enable) {
					ContinueIdleMovement();
				} else {
					StopIdleMovement(true);
				}
			}
		}
	}

	public float PlayAttackAnim() {
		myAnimator.SetTrigger("Attack");
		return GetAttackAnimLength();
	}

	/// <summary>
	/// Returns the length of layer 0's current state as the animator reports it at call time.
	/// </summary>
	public float GetAttackAnimLength() {
		return myAnimator.GetCurrentAnimatorStateInfo(0).length;
	}

	public void PlayIdleAnim() {
		PlayIdleAnimation();
	}

	public void CheckAndPlayAttackSound() {
		if (attackBeginClip != null || extraAttackBeginClips.Length > 0) {
			// Plays once until Reset or Init clears the flag. The temporary source is destroyed
			// after the clip's length, or at once when the clip is null.
			if (!isBeginAttackSoundPlayed) {
				isBeginAttackSoundPlayed = true;
				AudioClip tempAttackBeginClip = GetRandomAudioClip(attackBeginClip, extraAttackBeginClips);
				AudioSource attackBeginSource = GetAudioSource(tempAttackBeginClip, Controller.GetSFXValue());
				attackBeginSource.Play();
				Destroy(attackBeginSource, tempAttackBeginClip != null ? tempAttackBeginClip.length : 0f);
			}
		}
	}

	public void PlayAttackSource() {
		if(attackSource){
			attackSource.clip = GetRandomAudioClip(attackClip, extraAttackClips);
			attackSource.Play();
		}
	}
	
	public bool IsSafe{
		get{return isSafe;}
		set{isSafe = value;}
	}

	public bool IsHealthZero{
		// Negative health from overkill also counts as zero.
		get { if(health <= 0){ return true; } return false; }
	}

	public EnemyAreaType[] AreaTypes{
		set{ enemyAreas = value; }
	}

	public EnemyAreaType[] ExculdedAreaTypes{
		set{ enemyExcludedAreas = value; }
	}
	
	public bool ContainsArea(EnemyAreaType area){
		bool hasArea = false;
		
		for (int i = 0; i < enemyAreas.Length; i++) {
			if (enemyAreas[i] == area) {
				hasArea = true;
				break;
			}
		}
		
		return hasArea;
	}

	/// <summary>
	/// Looks for the AllArea entry specifically, the same result as ContainsArea(AllArea).
	/// </summary>
	public bool CoversEntireArea(){
		bool hasArea = false;
		
		for (int i = 0; i < enemyAreas.Length; i++) {
			if (enemyAreas[i] == EnemyAreaType.AllArea) {
				hasArea = true;
				break;
			}
		}
		
		return hasArea;
	}

	public bool IsAreaExcluded(EnemyAreaType area){
		bool hasExcludedArea = false;
		
		for(int i = 0; i < enemyExcludedAreas.Length; i++){
			if (enemyExcludedAreas[i] == area) {
				hasExcludedArea = true;
				break;
			}
		}
		
		return hasExcludedArea;
	}
}
