/*
 * Keeps one player character in sync across a Photon room: the owning client turns local KTPlayer
 * events into RPCs, and every client plays them out through PlayerActions. Start reads the spawn
 * data and sets the object up as either the local player (screen health UI, score, game-end hook)
 * or a remote copy (overhead health bar, no camera or audio, not controllable).
 * OnPhotonSerializeView streams transform, animation speeds, health and model height from the
 * owner, and Update smooths remote copies toward them. Damage goes one way to enemies and another
 * to players, and each client scores only for its own local player.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkCharacter : Photon.MonoBehaviour {

	public Text nameText;
	private KTPlayer player;
	private PlayerActions playerActions;
	private Transform myTransform;
	/// <summary>
	/// Latest owner-sent position and rotation; remote copies ease toward these in Update.
	/// </summary>
	private Vector3 realPosition = Vector3.zero;
	private Quaternion realRotation = Quaternion.identity;
	private Animator modelAnimator;
	private NetworkHealth networkHealth;
	/// <summary>
	/// Stays false until the EnableTransformUpdate RPC arrives, so remote copies do not move before
	/// the owner's camera intro has finished.
	/// </summary>
	private bool canUpdateTransform;
	/// <summary>
	/// Only grows on the owning client, through UpdateScore, and is submitted when the game ends.
	/// </summary>
	private int myScore;
	/// <summary>
	/// Set once in Start from the spawn data; PlayerDeath uses it for the kill reward.
	/// </summary>
	private int myHealth;
	/// <summary>
	/// Damage for each feet-burn tick, worked out when burning starts.
	/// </summary>
	private int feetBurningDamageValue;

	// Use this for initialization
	void Start () {
		playerActions = GetComponent<PlayerActions> ();
		player = GetComponent<KTPlayer> ();
		// Every KTPlayer event gets a handler here; OnDestroy must remove the same list.
		player.onDeath += PlayerDeath;
		player.onJump += Jump;
		player.onAttack += Attack;
		player.onMagicInvincible += MagicInvincible;
		player.onMagicLightening += MagicLightening;
		player.onMagicFireball += MagicFireBall;
		player.onMagicFrostBall += MagicFrostBall;
		player.onStartDrink += StartDrink;
		player.onEndDrink += EndDrink;
		player.onStartFeetBurn += OnStartFeetBurn;
		player.onEndFeetBurn += OnEndFeetBurn;
		player.onStartHighFly += OnStartHighFly;
		player.onEndHighFly += OnEndHighFly;
		player.onPorted += OnPorted;
		Camera.main.GetComponent<KTCamera> ().onCameraRotationComplete += CameraRotationComplete;
		myTransform = transform;
		modelAnimator = player.model.GetComponent<Animator> ();
		// The spawn data must hold, in this order, material index, tattoo index, starting health
		// and display name; the casts throw if the types differ.
		object[] currentPlayerData = photonView.instantiationData;
		int materialIndex = (int)currentPlayerData [0];
		int tatooIndex = (int)currentPlayerData [1];
		int health = (int)currentPlayerData [2];
		string name = (string)currentPlayerData [3];
		myHealth = health;
		player.UpdateMaterial (materialIndex);
		player.UpdateTatoo (tatooIndex);
		// Networked play replaces offline control, so that controller is removed on all copies.
		if (GetComponent<OfflinePlayerController> ()) {
			Destroy(GetComponent<OfflinePlayerController>());
		}
		// Remote copy: only the local player's camera and audio listener should stay on, and the
		// overhead bar shows this player's health.
		if (!photonView.isMine) {
			if (GetComponentInChildren<Camera> ()) {
				GetComponentInChildren<Camera> ().enabled = false;
			}
			if (GetComponent<AudioListener> ()) {
				GetComponent<AudioListener> ().enabled = false;
			}
			if (GetComponent<MiniMapItemPlacer>()) {
				GetComponent<MiniMapItemPlacer>().CreateMiniMapItem();
			}
			// The "Home" marker is left on the minimap only for the local player's own character.
			if (transform.FindChild("Home")) {
				Transform home = transform.FindChild("Home");
				if (home.GetComponent<bl_MiniMapItem>()) {
					home.GetComponent<bl_MiniMapItem>().DestroyItem(true);
					Destroy(home.GetComponent<bl_MiniMapItem>());
				}
			}
			if (GetComponent<NetworkHealth>()) {
				networkHealth = GetComponent<NetworkHealth>();
				networkHealth.Init(health);
			}
			player.isControllable = false;
		} else {
			if (GetComponent<NetworkHealth>()) {
				Destroy(GetComponent<NetworkHealth>().energyBar.transform.gameObject);
				Destroy(GetComponent<NetworkHealth>());
			}
			nameText.gameObject.SetActive(false);
			GameController.SharedController().uiController.InitializeHealth(health);
			if (PhotonNetwork.player.IsLocal && photonView.isMine) {
				PhotonMatchMaker.SharedInstance().onGameEnd += OnGameEnd;
			}
		}
		nameText.text = name;
		// GameController raises onMove for every character, so Move itself has to filter by
		// ownership.
		GameController.SharedController().onMove += Move;
	}

	/// <summary>
	/// GameController and PhotonMatchMaker outlive this object, so their handlers are removed here
	/// to stop them calling into a destroyed component.
	/// </summary>
	void OnDestroy() {
		if (player) {
			player.onDeath -= PlayerDeath;
			player.onJump -= Jump;
			player.onAttack -= Attack;
			player.onMagicInvincible -= MagicInvincible;
			player.onMagicLightening -= MagicLightening;
			player.onMagicFireball -= MagicFireBall;
			player.onMagicFrostBall -= MagicFrostBall;
			player.onStartDrink -= StartDrink;
			player.onEndDrink -= EndDrink;
			player.onStartFeetBurn -= OnStartFeetBurn;
			player.onEndFeetBurn -= OnEndFeetBurn;
			player.onStartHighFly -= OnStartHighFly;
			player.onEndHighFly -= OnEndHighFly;
			player.onPorted -= OnPorted;
		}
		if (nameText) {
			nameText.gameObject.SetActive(false);
		}
		if (Camera.main) {
			Camera.main.GetComponent<KTCamera> ().onCameraRotationComplete -= CameraRotationComplete;
		}
		GameController.SharedController().onMove -= Move;
		PhotonMatchMaker.SharedInstance().onGameEnd -= OnGameEnd;
		if (GetComponent<MiniMapItemPlacer>()) {
			GetComponent<MiniMapItemPlacer>().DestroyMiniMapItem();
		}
	}
	
	// Update is called once per frame
	void Update () {
		// The lerp factor of Time.deltaTime * 5 closes a share of the remaining gap each frame,
		// for example about 8% at 60 fps, so motion eases in rather than snapping.
		if (!photonView.isMine && canUpdateTransform && player.State != Constants.PlayerState.kPlayerDead) {
			myTransform.position = Vector3.Lerp (myTransform.position, this.realPosition, Time.deltaTime * 5.0f);
			myTransform.rotation = Quaternion.Lerp (myTransform.rotation, this.realRotation, Time.deltaTime * 5.0f);
			if (nameText) {
				nameText.transform.LookAt (Camera.main.transform);
			}
		}
	}

	/// <summary>
	/// Unsubscribes first so the score is submitted only once.
	/// </summary>
	void OnGameEnd() {
		PhotonMatchMaker.SharedInstance().onGameEnd -= OnGameEnd;
		GameController.SharedController().scoringController.SubmitScore(myScore);
	}

	void Move(Vector2 moveVector) {
		if (photonView.isMine) {
			playerActions.Move (moveVector);
		}
	}

	void LeaveRoom() {
		PhotonMatchMaker.SharedInstance ().LeaveRoom ();
	}

	/// <summary>
	/// Only the first camera rotation counts; the owner then tells every client to start moving
	/// this character.
	/// </summary>
	void CameraRotationComplete() {
		Camera.main.GetComponent<KTCamera> ().onCameraRotationComplete -= CameraRotationComplete;
		if (photonView.isMine) {
			photonView.RPC ("EnableTransformUpdate", PhotonTargets.AllViaServer);
		}
	}

	[PunRPC]
	void EnableTransformUpdate() {
		canUpdateTransform = true;
		playerActions.CameraRotationComplete ();
	}

	/// <summary>
	/// Unsubscribes so a kill is reported only once. The reward is half again the starting health:
	/// 100 health gives (int)(100 * 1.5) = 150.
	/// </summary>
	void PlayerDeath(int killingId) {
		player.onDeath -= PlayerDeath;
		if (photonView.isMine) {
			int scoreToAdd = (int) (myHealth * 1.5f);
			photonView.RPC ("MakePlayerDie", PhotonTargets.All, scoreToAdd, killingId);
		}
	}

	[PunRPC]
	void MakePlayerDie(int scoreToAdd, int killingId) {
		// Each client plays the death once, then checks whether the killer's view ID is its own
		// local player; only that client adds the score.
		if (player.State != Constants.PlayerState.kPlayerDead) {
			playerActions.PlayerDeath ();
			if (networkHealth) {
				networkHealth.energyBar.gameObject.SetActive(false);
			}
			if (PhotonNetwork.player.IsLocal && killingId == GameController.SharedController().player.GetComponent<NetworkCharacter>().photonView.viewID) {
				GameController.SharedController().player.GetComponent<NetworkCharacter> ().UpdateScore (scoreToAdd);
			}
		}
	}

	void Jump() {
		if (photonView.isMine) {
			photonView.RPC ("StartJump", PhotonTargets.All);
		}
	}

	[PunRPC]
	void StartJump() {
		if (player.State != Constants.PlayerState.kPlayerDead) {
			playerActions.Jump ();
		}
	}

	void Attack() {
		if (photonView.isMine) {
			photonView.RPC ("StartAttack", PhotonTargets.All);
		}
	}

	[PunRPC]
	void StartAttack() {
		if (player.State != Constants.PlayerState.kPlayerDead) {
			Collider[] hitColliders = playerActions.Attack ();
			ApplyDamageToColliders(hitColliders, player.damageValue / 4);
		}
	}

	/// <summary>
	/// Skips the RPC when the target already reports it cannot take damage; DoDamage checks again
	/// on arrival.
	/// </summary>
	public void AttackPlayer(PhotonView toBeAttackedPhotonView, int damageValue) {
		if (toBeAttackedPhotonView.GetComponent<KTPlayer>() && !toBeAttackedPhotonView.GetComponent<KTPlayer>().CanTakeDamage()) {
			return;
		}
		toBeAttackedPhotonView.RPC ("DoDamage", PhotonTargets.AllViaServer, damageValue, photonView.viewID);
	}

	[PunRPC]
	private void DoDamage(int damageValue, int attackerId) {
		if (player.State != Constants.PlayerState.kPlayerDead && player.CanTakeDamage()) {
			if (GetComponent<NetworkHealth>()) {
				player.TakeDamage();
			} else {
				if (photonView.isMine) {
					player.ApplyDamage(damageValue, true, true);
					PhotonMatchMaker.localPlayerAttackerId = attackerId;
				}
			}
		}
	}

	void MagicInvincible() {
		if (photonView.isMine) {
			// Invincibility lasts 4 seconds plus half the stamina points, cut to a whole number:
			// stamina 3 gives (int)5.5 = 5.
			int invincibleTime = (int)(4 + (Controller.GetStaminaPoints() * 0.5f));
			photonView.RPC ("ApplyInvincibility", PhotonTargets.All, invincibleTime);
		}
	}

	[PunRPC]
	private void ApplyInvincibility(int invincibleTime) {
		if (player.State != Constants.PlayerState.kPlayerDead) {
			playerActions.MagicInvincible(invincibleTime);
		}
	}

	void MagicLightening() {
		if (photonView.isMine) {
			// Lightning damage scales with stamina: damageValue 20 and stamina 4 give 20 * 4 *
			// 0.25 = 20.
			int damageValue = (int)(player.damageValue * Controller.GetStaminaPoints () * 0.25f);
			photonView.RPC ("ApplyLightening", PhotonTargets.All, damageValue);
		}
	}

	[PunRPC]
	private void ApplyLightening(int damageValue) {
		if (player.State != Constants.PlayerState.kPlayerDead) {
			playerActions.MagicLightening(damageValue);
			// Assigned with "=", so each cast replaces the earlier handler rather than adding a
			// second.
			playerActions.onApplyThunderEffect = (Collider[] hitColliders, int damage) => {
				ApplyDamageToColliders(hitColliders, damage);
			};
		}
	}

	void MagicFireBall() {
		if (photonView.isMine) {
			int damageValue = player.damageValue;
			photonView.RPC("ApplyFireBall", PhotonTargets.All, damageValue);
		}
	}

	[PunRPC]
	private void ApplyFireBall(int damageValue) {
		if (player.State != Constants.PlayerState.kPlayerDead) {
			playerActions.MagicFireBall(damageValue);
			playerActions.onApplyFireBallEffect = (Collider[] hitColliders, int damage) => {
				ApplyDamageToColliders(hitColliders, damage);
			};
		}
	}

	void MagicFrostBall() {
		if (photonView.isMine) {
			int damageValue = player.damageValue;
			photonView.RPC("ApplyFrostBall", PhotonTargets.All, damageValue);
		}
	}

	[PunRPC]
	void ApplyFrostBall(int damageValue) {
		if (player.State != Constants.PlayerState.kPlayerDead) {
			playerActions.MagicFrostBall(damageValue);
			playerActions.onApplyFrostBallEffect = (Collider[] hitColliders, int damage) => {
				ApplyDamageToColliders(hitColliders, damage);
			};
		}
	}

	void StartDrink(bool canPlayEatSound) {
		if (photonView.isMine) {
			photonView.RPC("StartPlayerDrink", PhotonTargets.All, canPlayEatSound);
		}
	}

	[PunRPC]
	void StartPlayerDrink(bool canPlayEatSound) {
		playerActions.StartDrink(canPlayEatSound);
	}

	void EndDrink() {
		if (photonView.isMine) {
			photonView.RPC("EndPlayerDrink", PhotonTargets.All);
		}
	}

	[PunRPC]
	void EndPlayerDrink() {
		playerActions.EndDrink();
	}

	void OnStartFeetBurn() {
		if (photonView.isMine) {
			// Each tick deals a quarter of damageValue, so 20 gives 5. The first tick comes 2
			// seconds after burning starts, then one every 2 seconds until OnEndFeetBurn cancels
			// it.
			feetBurningDamageValue = (int)(player.damageValue * 0.25f);
			InvokeRepeating("ApplyDamageToSelf", 2, 2);
			photonView.RPC("StartBurning", PhotonTargets.AllViaServer);
		}
	}

	[PunRPC]
	void StartBurning() {
		playerActions.StartFeetSmoke();
	}

	void OnEndFeetBurn() {
		if (photonView.isMine) {
			CancelInvoke ("ApplyDamageToSelf");
			photonView.RPC("EndBurning", PhotonTargets.AllViaServer);
		}
	}

	[PunRPC]
	void EndBurning() {
		playerActions.EndFeetSmoke();
	}

	void OnStartHighFly() {
		if (photonView.isMine) {
			photonView.RPC("StartHighFlying", PhotonTargets.All);
		}
	}

	[PunRPC]
	void StartHighFlying() {
		playerActions.StartHighFly(true);
	}

	void OnEndHighFly() {
		if (photonView.isMine) {
			photonView.RPC("EndHighFlying", PhotonTargets.All);
		}
	}

	[PunRPC]
	void EndHighFlying() {
		playerActions.EndHighFly();
	}

	/// <summary>
	/// Runs only on the owner; the attacker ID of -1 means the damage has no attacking player.
	/// </summary>
	void ApplyDamageToSelf() {
		player.ApplyDamage (feetBurningDamageValue, true, false);
		PhotonMatchMaker.localPlayerAttackerId = -1;
	}

	/// <summary>
	/// Enemies are damaged on every client that runs this. Players are attacked only from the
	/// owning client, so a single DoDamage RPC goes out, and the caster's own view ID is skipped so
	/// it never hits itself.
	/// </summary>
	void ApplyDamageToColliders(Collider[] hitColliders, int damage) {
		if (hitColliders.Length > 0) {
			for (int i = 0; i< hitColliders.Length; i++) {
				if (hitColliders[i].gameObject.GetComponent<Enemy>()) {
					Enemy enemyScript = hitColliders[i].gameObject.GetComponent<Enemy>();
					if (enemyScript.State != Constants.EnemyState.kEnemyDead) {
						enemyScript.ApplyDamage(damage, photonView.viewID);
					}
				} else if (photonView.isMine && hitColliders[i].gameObject.GetComponent<NetworkCharacter>() && photonView.viewID != hitColliders[i].gameObject.GetComponent<NetworkCharacter>().photonView.viewID) {
					AttackPlayer(hitColliders[i].gameObject.GetComponent<NetworkCharacter>().photonView, damage);
				}
			}
		}
	}

	void OnPorted(Vector3 targetPos) {
		if (photonView.isMine) {
			photonView.RPC("Port", PhotonTargets.All, targetPos);
		}
	}

	[PunRPC]
	void Port(Vector3 targetPos) {
		playerActions.Port (targetPos);
	}

	/// <summary>
	/// The owner writes six values and receivers read them in the same order; adding, removing or
	/// reordering one on one side breaks every value after it. Health comes from the owner's screen
	/// UI slider.
	/// </summary>
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			stream.SendNext(myTransform.position);
			stream.SendNext(myTransform.rotation);
			stream.SendNext (modelAnimator.GetFloat ("SpeedX"));
			stream.SendNext (modelAnimator.GetFloat ("SpeedY"));
			stream.SendNext (GameController.SharedController().uiController.healthSlider.CurrentValue);
			stream.SendNext (player.model.transform.localPosition.y);
		} else {
			this.realPosition = (Vector3)stream.ReceiveNext();
			this.realRotation = (Quaternion)stream.ReceiveNext();
			float animatePlayerSpeedX = (float)stream.ReceiveNext ();
			float animatePlayerSpeedY = (float)stream.ReceiveNext ();

			// Speeds are still read when the player is dead so the stream stays aligned; they are
			// just not applied.
			if (modelAnimator != null && player.State != Constants.PlayerState.kPlayerDead) {
				modelAnimator.SetFloat ("SpeedX", animatePlayerSpeedX);
				modelAnimator.SetFloat ("SpeedY", animatePlayerSpeedY);
			}

			float updatedHealth = (float) stream.ReceiveNext ();
			if (networkHealth != null) {
				networkHealth.SetCurrentValue ((int)updatedHealth);
			}

			float currentYPos = (float) stream.ReceiveNext ();
			// A stream update can come before Start has looked up the player, so it is fetched
			// here if still missing.
			if (player == null) {
				player = GetComponent<KTPlayer> ();
			}
			player.targetModelYPos = currentYPos;
		}
	}

	public void UpdateScore(int scoreToAdd) {
		// Score exists only on the local player's own character; on other clients the call does
		// nothing.
		if (PhotonNetwork.player.IsLocal && photonView.isMine) {
			myScore += scoreToAdd;
			GameController.SharedController().uiController.UpdateScore(myScore);
		}
	}
}
