/*
 * The button methods (jump, attack, magic, fly, port) only raise the matching event when the
 * player is alive and a listener is attached; subscribers do the actual moving and animating.
 * Trigger and collision callbacks remember nearby food or mushrooms and water or fire, and the eat
 * button follows what is remembered. Eat finishes a mushroom at once, but picks up food and uses a
 * coroutine that waits one animation length before healing a quarter of the health slider's
 * maximum. Health lives in GameController's health slider, while the private state only tracks
 * idle, running or dead, and every write through State updates the looping running sound. Die
 * clears eating, drinking and burning first, then raises onDeath, then marks the player dead.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The player's creature: raises the events the controllers turn into PlayerActions, takes
/// damage through the health slider and handles what it touches (fire, water, food, bonfires).
/// </summary>
public class KTPlayer : MonoBehaviour {

	#region Variables
	/// <summary>
	/// Receives the attacker id passed to Die.
	/// </summary>
	public Action<int> onDeath;
	public Action onJump;
	public Action onAttack;
	public Action onMagicInvincible;
	public Action onMagicLightening;
	public Action onMagicFireball;
	public Action onMagicFrostBall;
	public Action<bool> onStartDrink;
	public Action onEndDrink;
	public Action onStartFeetBurn;
	public Action onEndFeetBurn;
	public Action onStartHighFly;
	public Action onEndHighFly;
	/// <summary>
	/// Carries the target position; listeners do the move.
	/// </summary>
	public Action<Vector3> onPorted;

	public GameObject model;
	public PlayerSpawnPoint[] spawnPoints;
	public float minYPos = -10f;
	public LayerMask terrainLayer;
	public int damageValue = 20;
	/// <summary>
	/// While false, touches, stay checks, eat prompts and turning toward enemies are ignored;
	/// JumpAndPlay clears it and StopJumpAndPlay sets it again.
	/// </summary>
	public bool isControllable = true;
	[HideInInspector]
	public float targetModelYPos;

	public AudioClip runningClip;
	// Placeholder skins picked by UpdateMaterial / UpdateTatoo.
	public Material[] materials;
	/// <summary>
	/// UpdateTatoo indexes this array directly, as UpdateMaterial does with materials, so the index
	/// must be in range.
	/// </summary>
	public Material[] tatooMaterials;

	/// <summary>
	/// Write through State rather than this field so that the running sound follows the change.
	/// </summary>
	private Constants.PlayerState state = Constants.PlayerState.kPlayerIdle;
	private bool isFeetBurning;
	private bool isAtWater;
	private bool isDrinking;
	private Mushroom mushroomToEat;
	/// <summary>
	/// Kept so that the trigger of a mushroom already eaten cannot offer it again before it is
	/// destroyed.
	/// </summary>
	private Mushroom eatenMushroom;
	private Food foodToEat;
	/// <summary>
	/// While set, Eat and Drink do nothing; FinishEating, EatComplete with isEaten or DropFood
	/// clears it.
	/// </summary>
	private Food foodBeingEaten;
	private Enemy lookAtEnemy;
	private AudioSource runningSource;
	/// <summary>
	/// A slider maximum of 200 heals 50 per meal.
	/// </summary>
	private const float kEatHealFraction = 0.25f;
	#endregion Variables

	#region Init Methods
	void Awake () {
		targetModelYPos = model.transform.localPosition.y;
	}
	#endregion Init Methods

	#region Update Handling
	void Update () {
		Vector3 modelPos = model.transform.localPosition;
		// Each frame closes about 2·deltaTime of the remaining gap, roughly 3.3% at 60 fps, so the
		// model eases to its height rather than jumping.
		model.transform.localPosition = Vector3.Lerp (modelPos, new Vector3 (modelPos.x, targetModelYPos, modelPos.z), Time.deltaTime * 2);

		// Faces the attacker while standing; running turns are left to the joystick.
		if (lookAtEnemy != null && isControllable && state == Constants.PlayerState.kPlayerIdle) {
			Vector3 dir = lookAtEnemy.transform.position - transform.position;
			dir.y = 0;
			// Skips the turn when the enemy is within 0.1 units horizontally, where LookRotation
			// would get a near-zero direction.
			if (dir.sqrMagnitude > 0.01f) {
				transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation (dir), Time.deltaTime * 5f);
			}
		}
	}
	#endregion Update Handling

	#region Buttons
	public void Jump () {
		// Checks alive first, then for a listener, so a dead player's buttons do nothing.
		if (IsAlive && onJump != null) {
			onJump ();
		}
	}

	public void Attack () {
		if (IsAlive && onAttack != null) {
			onAttack ();
		}
	}

	public void MagicInvincible () {
		if (IsAlive && onMagicInvincible != null) {
			onMagicInvincible ();
		}
	}

	public void MagicLightening () {
		if (IsAlive && onMagicLightening != null) {
			onMagicLightening ();
		}
	}

	public void MagicFireball () {
		if (IsAlive && onMagicFireball != null) {
			onMagicFireball ();
		}
	}

	public void MagicFrostBall () {
		if (IsAlive && onMagicFrostBall != null) {
			onMagicFrostBall ();
		}
	}

	public void StartHighFly () {
		if (IsAlive && onStartHighFly != null) {
			onStartHighFly ();
		}
	}

	public void EndHighFly () {
		if (IsAlive && onEndHighFly != null) {
			onEndHighFly ();
		}
	}

	public void Port (Vector3 targetPos) {
		if (IsAlive && onPorted != null) {
			onPorted (targetPos);
		}
	}

	/// <summary>
	/// Eats what is remembered: a mushroom at once, food through the eat animation.
	/// </summary>
	public void Eat () {
		// One food at a time, and no mushroom either while food is being eaten.
		if (!IsAlive || foodBeingEaten != null) {
			return;
		}
		if (mushroomToEat != null) {
			// A remembered mushroom takes priority over remembered food.
			Mushroom mushroom = mushroomToEat;
			// It is destroyed at the end of the frame; until then its trigger must not bring it back.
			eatenMushroom = mushroom;
			mushroom.Eat ();
			// Passes no food, so only the mushroom is forgotten.
			EatComplete (true, null, mushroom);
		} else if (foodToEat != null) {
			Food food = foodToEat;
			EnemyEatTransform eatTransform = food.GetComponent<EnemyEatTransform> ();
			// Food without an EnemyEatTransform can always be eaten; food with one is refused when
			// it reports that it cannot be.
			if (eatTransform != null && !eatTransform.CanBeEaten ()) {
				return;
			}
			foodBeingEaten = food;
			if (eatTransform != null) {
				// Marked as taken before the pick-up, so it reports that it cannot be eaten while
				// this player eats it.
				eatTransform.SetCanBeEaten (false);
			}
			food.RequestOwnership ();
			food.Pick ();
			if (eatTransform != null) {
				eatTransform.SetPickUpPosition (MouthTransform);
			}
			if (onStartDrink != null) {
				// true means eating; Drink passes false.
				onStartDrink (true);
			}
			StartCoroutine (FinishEating (food));
		}
	}

	public void Drink () {
		// Drinking needs water contact, no drink already under way and no food being eaten.
		if (IsAlive && isAtWater && !isDrinking && foodBeingEaten == null) {
			isDrinking = true;
			if (onStartDrink != null) {
				onStartDrink (false);
			}
			// The refill happens once, when drinking starts; StopDrinking does not undo it.
			GameController.SharedController ().RefillWater ();
		}
	}

	public void StopDrinking () {
		if (isDrinking) {
			isDrinking = false;
			if (onEndDrink != null) {
				onEndDrink ();
			}
		}
	}
	#endregion Buttons

	#region Eating
	IEnumerator FinishEating (Food food) {
		// Waits the length of whatever state is playing on layer 0 when the coroutine reaches this
		// line, read once.
		yield return new WaitForSeconds (ModelAnimator.GetCurrentAnimatorStateInfo (0).length);

		// Dying meanwhile dropped the food (see Die).
		if (foodBeingEaten != food || food == null) {
			// Also stops if the food object was destroyed while waiting.
			yield break;
		}
		GameController controller = GameController.SharedController ();
		controller.HealPlayer (controller.uiController.healthSlider.MaxValue * kEatHealFraction);
		food.EatFood ();
		Enemy enemy = food.GetComponent<Enemy> ();
		if (enemy != null) {
			// When the food is an enemy body, that enemy is removed as well.
			enemy.Remove (true);
		}
		EatComplete (true, food, null);
		if (onEndDrink != null) {
			onEndDrink ();
		}
	}

	public void PrepareToEat (Mushroom mushroom) {
		// Plain reference identity, independent of Unity's destroyed-object equality, so the
		// mushroom just eaten is refused.
		if (isControllable && IsAlive && !ReferenceEquals (mushroom, eatenMushroom)) {
			mushroomToEat = mushroom;
			GameController.SharedController ().uiController.ShowEatButton (true);
		}
	}

	/// <summary>
	/// Called on every stay frame; refuses the food that is already being eaten.
	/// </summary>
	void PrepareToEat (Food food) {
		if (isControllable && IsAlive && food != foodBeingEaten) {
			foodToEat = food;
			GameController.SharedController ().uiController.ShowEatButton (true);
		}
	}

	/// <summary>
	/// Forgets the given food or mushroom (all of it once something is eaten); the eat button
	/// stays while something is still remembered.
	/// </summary>
	public void EatComplete (bool isEaten, Food food, Mushroom mushroom) {
		// Forgets an item only if it is the one remembered, so leaving one item keeps another.
		if (mushroom != null && mushroomToEat == mushroom) {
			mushroomToEat = null;
		}
		if (food != null && foodToEat == food) {
			foodToEat = null;
		}
		// Leaving passes false, so moving away from food in the mouth does not cancel eating it.
		if (isEaten) {
			foodBeingEaten = null;
		}
		if (isControllable) {
			// Only a controllable player updates the eat button.
			GameController.SharedController ().uiController.ShowEatButton (mushroomToEat != null || foodToEat != null);
		}
	}

	void DropFood () {
		if (foodBeingEaten != null) {
			// Unparented before Drop so the food stays in the world instead of following the
			// player.
			foodBeingEaten.transform.SetParent (null);
			foodBeingEaten.Drop ();
			foodBeingEaten = null;
		}
	}
	#endregion Eating

	#region Health
	public void Die (int attackerId) {
		// A second Die call does nothing.
		if (state == Constants.PlayerState.kPlayerDead) {
			return;
		}
		DropFood ();
		StopDrinking ();
		if (isFeetBurning) {
			isFeetBurning = false;
			if (onEndFeetBurn != null) {
				onEndFeetBurn ();
			}
		}
		// Raised before the state changes: the network controller plays the death only for a
		// player that is not dead yet.
		if (onDeath != null) {
			onDeath (attackerId);
		}
		// Set through State, so the running sound stops.
		State = Constants.PlayerState.kPlayerDead;
	}

	public bool CanTakeDamage () {
		// IsInvincible is set by PlayerActions during the invincibility magic.
		return IsAlive && !IsInvincible;
	}

	public void ApplyDamage (int damage, bool isNetworkDamage, bool showHurt) {
		if (!CanTakeDamage ()) {
			return;
		}
		// Damage comes off the shared slider, so a value of 100 with 20 damage leaves 80; this
		// does not change state, and IsAlive reads state only.
		GameController.SharedController ().uiController.healthSlider.CurrentValue -= damage;
		if (showHurt && IsAlive) {
			TakeDamage ();
		}
	}

	/// <summary>
	/// Hurt animation only (remote copies show hits this way).
	/// </summary>
	public void TakeDamage () {
		ModelAnimator.SetTrigger ("Hurt");
	}
	#endregion Health

	#region Family and Enemies
	public Constants.HelpState CallFamilyMembers () {
		// Checked first, so with no enemies and no family the result is kHelpNoEnemy.
		if (GameController.SharedController ().enemyGenerator.GetProvokedEnemies ().Length == 0) {
			return Constants.HelpState.kHelpNoEnemy;
		}
		// Only members that have joined count: Parent moves them to the Family layer.
		if (!Array.Exists (FindObjectsOfType<FamilyMember> (), member => member.gameObject.layer == LayerMask.NameToLayer ("Family"))) {
			return Constants.HelpState.kHelpNoFamily;
		}
		return Constants.HelpState.kHelpOn;
	}

	public void Howl (bool isCalling) {
		if (IsAlive) {
			// false plays Idle to end the howl.
			ModelAnimator.SetTrigger (isCalling ? "Howl" : "Idle");
		}
	}

	public void CheckForEnablingCallButton () {
		GameController controller = GameController.SharedController ();
		controller.uiController.EnableCallButton (controller.enemyGenerator.GetProvokedEnemies ().Length > 0);
	}

	public void CheckForNearbyEnemies () {
		CheckForEnablingCallButton ();
	}

	public void MakeLookAt (Enemy enemy) {
		lookAtEnemy = enemy;
	}

	public void StopLookAt (Enemy enemy) {
		// Cleared only for the same enemy, so one enemy letting go does not stop the player facing
		// another.
		if (lookAtEnemy == enemy) {
			lookAtEnemy = null;
		}
	}

	/// <summary>
	/// Family scene: the player plays and takes no input until StopJumpAndPlay.
	/// </summary>
	public void JumpAndPlay () {
		if (IsAlive) {
			// Stops movement without the Idle trigger, so the JumpAndPlay trigger plays.
			BecomeIdle (false);
			isControllable = false;
			ModelAnimator.SetTrigger ("JumpAndPlay");
		}
	}

	public void StopJumpAndPlay () {
		// Control comes back even for a dead player; only the idle reset needs the player alive.
		isControllable = true;
		if (IsAlive) {
			BecomeIdle (true);
		}
	}
	#endregion Family and Enemies

	#region Look and Sound
	public void BecomeIdle (bool playIdleAnimation) {
		if (!IsAlive) {
			return;
		}
		// Needs a PlayerActions on the same object; zero input stops movement.
		GetComponent<PlayerActions> ().Move (Vector2.zero);
		if (playIdleAnimation) {
			ModelAnimator.SetTrigger ("Idle");
		}
	}

	public void UpdateMaterial (int index) {
		// Replaces the renderer's first material.
		ModelRenderer.material = materials [index];
	}

	/// <summary>
	/// The tattoo is the model renderer's second material, when it has one.
	/// </summary>
	public void UpdateTatoo (int index) {
		Renderer modelRenderer = ModelRenderer;
		if (modelRenderer.materials.Length > 1) {
			Material[] modelMaterials = modelRenderer.materials;
			modelMaterials [1] = tatooMaterials [index];
			// Renderer.materials hands back a copy of the array, so the changed array must be
			// assigned back to take effect.
			modelRenderer.materials = modelMaterials;
		}
	}

	/// <summary>
	/// Sets up the looping running sound; it plays while the player runs.
	/// </summary>
	public IEnumerator SetupStartingSound () {
		// Waits one frame, then matches the sound to the current state.
		yield return null;
		UpdateRunningSound ();
	}

	public void StopRunningSound () {
		if (runningSource != null) {
			runningSource.Stop ();
		}
	}

	void UpdateRunningSound () {
		if (runningSource == null && runningClip != null) {
			// The AudioSource is created on first need; without a clip there is no source and no
			// sound.
			runningSource = gameObject.AddComponent<AudioSource> ();
			runningSource.clip = runningClip;
			runningSource.loop = true;
			runningSource.playOnAwake = false;
		}
		if (runningSource == null) {
			return;
		}
		if (state == Constants.PlayerState.kPlayerRunning) {
			if (!runningSource.isPlaying) {
				// The volume is read from the SFX setting each time running starts, so changes
				// apply from the next start.
				runningSource.volume = Controller.GetSFXValue ();
				runningSource.Play ();
			}
		} else {
			runningSource.Stop ();
		}
	}
	#endregion Look and Sound

	#region Touching
	void OnTriggerEnter (Collider other) {
		Touch (other.gameObject);
		// Entering also runs the stay checks, so first contact acts at once.
		CheckStaying (other.gameObject);
	}

	void OnTriggerStay (Collider other) {
		CheckStaying (other.gameObject);
	}

	void OnTriggerExit (Collider other) {
		Leave (other.gameObject);
	}

	void OnCollisionEnter (Collision collision) {
		Touch (collision.gameObject);
		CheckStaying (collision.gameObject);
	}

	void OnCollisionExit (Collision collision) {
		Leave (collision.gameObject);
	}

	void Touch (GameObject other) {
		if (!isControllable || !IsAlive) {
			return;
		}
		Bonfire bonfire = other.GetComponent<Bonfire> ();
		if (bonfire != null) {
			// Online, a bonfire without a NetworkBonFire is ignored; offline, the local bonfire is
			// used.
			if (Controller.gameModeType == GameModeType.kOnlineMultiplayer) {
				if (other.GetComponent<NetworkBonFire> ()) {
					other.GetComponent<NetworkBonFire> ().TouchBonFire ();
				}
			} else {
				bonfire.TouchBoneFire ();
			}
		}
		if (other.GetComponent<BonusWizard> ()) {
			other.GetComponent<BonusWizard> ().TouchWizard ();
		}
	}

	void CheckStaying (GameObject other) {
		if (!isControllable || !IsAlive) {
			return;
		}
		// Runs on every stay frame, so food stays remembered while the player stays in contact.
		if (other.GetComponent<Food> ()) {
			PrepareToEat (other.GetComponent<Food> ());
		}
		if (other.CompareTag ("Water")) {
			isAtWater = true;
		}
		// The burn event fires once until the player leaves the fire.
		if (other.CompareTag ("Fire") && !isFeetBurning) {
			isFeetBurning = true;
			if (onStartFeetBurn != null) {
				onStartFeetBurn ();
			}
		}
	}

	void Leave (GameObject other) {
		// Leave has no alive or control check, so exits always clear what was remembered.
		if (other.GetComponent<Food> ()) {
			EatComplete (false, other.GetComponent<Food> (), null);
		}
		if (other.CompareTag ("Water")) {
			isAtWater = false;
			// Leaving water also ends any drink.
			StopDrinking ();
		}
		if (other.CompareTag ("Fire") && isFeetBurning) {
			isFeetBurning = false;
			if (onEndFeetBurn != null) {
				onEndFeetBurn ();
			}
		}
	}
	#endregion Touching

	#region Get/Set
	public Constants.PlayerState State {
		get {
			return state;
		}
		set {
			state = value;
			// Every write refreshes the running sound, even when the value is unchanged.
			UpdateRunningSound ();
		}
	}

	public bool IsCameraRotationComplete { get; set; }

	/// <summary>
	/// Set by PlayerActions.MagicInvincible for its duration.
	/// </summary>
	public bool IsInvincible { get; set; }

	public bool IsAlive {
		get {
			return state != Constants.PlayerState.kPlayerDead;
		}
	}

	public Animator ModelAnimator {
		get {
			// Looked up on each access; nothing is cached.
			return model.GetComponent<Animator> ();
		}
	}

	Renderer ModelRenderer {
		get {
			// The first Renderer on the model or its children.
			return model.GetComponentInChildren<Renderer> ();
		}
	}

	Transform MouthTransform {
		get {
			// Transform.Find with a plain name searches only the player's direct children.
			return transform.Find ("TargetHead");
		}
	}
	#endregion Get/Set
}
