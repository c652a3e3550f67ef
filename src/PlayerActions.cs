using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the player's body does, the same offline and for every network copy: moving, attacks,
/// magic, drinking, flying and porting.
/// </summary>
public class PlayerActions : MonoBehaviour {

	#region Variables
	public Action<Collider[], int> onApplyThunderEffect;
	public Action<Collider[], int> onApplyFireBallEffect;
	public Action<Collider[], int> onApplyFrostBallEffect;

	// The joystick arrives scaled by GameController.joystickMultiplier (x up to 40, y up to 12).
	public float turnSpeed = 3f;
	public float runSpeed = 1f;
	public float attackReach = 2f;
	public float attackRadius = 2f;
	public float lighteningRadius = 15f;
	public float magicBallRange = 20f;
	public float magicDelay = 0.5f;
	public float highFlyHeight = 10f;
	public GameObject feetSmoke;

	private KTPlayer player;
	private Rigidbody myRigidbody;
	private Vector2 moveInput;
	private float normalModelYPos;
	private Collider[] thunderHits, fireBallHits, frostBallHits;
	private int thunderDamage, fireBallDamage, frostBallDamage;
	#endregion Variables

	void Awake () {
		player = GetComponent<KTPlayer> ();
		myRigidbody = GetComponent<Rigidbody> ();
		if (player.model != null) {
			normalModelYPos = player.model.transform.localPosition.y;
		}
	}

	void OnDestroy () {
		CancelInvoke ();
	}

	#region Movement
	/// <summary>
	/// x turns, y runs forward. Ignored until the camera intro is over, while dead or while the
	/// player takes no input; a zero vector always stops.
	/// </summary>
	public void Move (Vector2 moveVector) {
		bool isStop = moveVector.x == 0 && moveVector.y == 0;
		if (!isStop && (!player.IsCameraRotationComplete || IsDead || !player.isControllable)) {
			return;
		}
		moveInput = moveVector;
		Animator animator = ModelAnimator;
		if (animator != null) {
			animator.SetFloat ("SpeedX", moveInput.x);
			animator.SetFloat ("SpeedY", moveInput.y);
		}
		if (IsDead) {
			return;
		}
		if (isStop) {
			StopBody ();
			if (player.State != Constants.PlayerState.kPlayerIdle) {
				player.State = Constants.PlayerState.kPlayerIdle;
			}
		} else {
			player.State = Constants.PlayerState.kPlayerRunning;
		}
	}

	void FixedUpdate () {
		if (player.State != Constants.PlayerState.kPlayerRunning) {
			return;
		}
		float deltaTime = Time.deltaTime;
		Vector3 euler = transform.eulerAngles;
		transform.eulerAngles = new Vector3 (euler.x, euler.y + moveInput.x * turnSpeed * deltaTime, euler.z);
		Vector3 velocity = FlatForward * moveInput.y * runSpeed;
		if (myRigidbody != null && !myRigidbody.isKinematic) {
			velocity.y = myRigidbody.velocity.y;
			myRigidbody.velocity = velocity;
		} else {
			transform.position += velocity * deltaTime;
		}
	}

	public void CameraRotationComplete () {
		player.IsCameraRotationComplete = true;
	}

	public void PlayerDeath () {
		moveInput = Vector2.zero;
		StopBody ();
		player.State = Constants.PlayerState.kPlayerDead;
		Animator animator = ModelAnimator;
		if (animator != null) {
			animator.SetFloat ("SpeedX", 0);
			animator.SetFloat ("SpeedY", 0);
			animator.SetTrigger ("Dead");
		}
	}

	public void Jump () {
		SetTrigger ("Jump");
	}

	public void Port (Vector3 targetPos) {
		transform.position = targetPos;
		StopBody ();
		if (Sound != null) {
			Sound.PlayPortalSound ();
		}
	}

	public void StartHighFly (bool isNetworked) {
		// Remote network copies get their height from the owner's stream.
		if (!isNetworked || player.isControllable) {
			player.targetModelYPos = normalModelYPos + highFlyHeight;
		}
	}

	public void EndHighFly () {
		player.targetModelYPos = normalModelYPos;
	}
	#endregion Movement

	#region Attack and Magic
	/// <summary>
	/// The colliders within reach in front of the player, never its own.
	/// </summary>
	public Collider[] Attack () {
		SetTrigger ("Attack");
		return FindHits (transform.position + FlatForward * attackReach, attackRadius);
	}

	public void MagicInvincible (int seconds) {
		player.IsInvincible = true;
		CancelInvoke ("EndInvincible");
		Invoke ("EndInvincible", seconds);
		if (Sound != null) {
			Sound.PlayInvincibilitySound ();
		}
	}

	void EndInvincible () {
		player.IsInvincible = false;
	}

	public void MagicLightening (int damage) {
		thunderHits = FindHits (transform.position, lighteningRadius);
		thunderDamage = damage;
		Invoke ("ApplyThunderEffect", magicDelay);
	}

	public void MagicFireBall (int damage) {
		fireBallHits = FindHits (transform.position + FlatForward * magicBallRange * 0.5f, magicBallRange * 0.5f);
		fireBallDamage = damage;
		Invoke ("ApplyFireBallEffect", magicDelay);
	}

	public void MagicFrostBall (int damage) {
		frostBallHits = FindHits (transform.position + FlatForward * magicBallRange * 0.5f, magicBallRange * 0.5f);
		frostBallDamage = damage;
		Invoke ("ApplyFrostBallEffect", magicDelay);
	}

	// The controllers assign the callbacks right after the casts, so these run after a delay.
	void ApplyThunderEffect () {
		if (onApplyThunderEffect != null) {
			onApplyThunderEffect (StillThere (thunderHits), thunderDamage);
		}
	}

	void ApplyFireBallEffect () {
		if (onApplyFireBallEffect != null) {
			onApplyFireBallEffect (StillThere (fireBallHits), fireBallDamage);
		}
	}

	void ApplyFrostBallEffect () {
		if (onApplyFrostBallEffect != null) {
			onApplyFrostBallEffect (StillThere (frostBallHits), frostBallDamage);
		}
	}

	Collider[] FindHits (Vector3 centre, float radius) {
		List<Collider> hits = new List<Collider> ();
		List<GameObject> hitObjects = new List<GameObject> ();
		foreach (Collider hit in Physics.OverlapSphere (centre, radius)) {
			if (hit == null || IsOwn (hit.transform) || hitObjects.Contains (hit.gameObject)) {
				continue;
			}
			hits.Add (hit);
			hitObjects.Add (hit.gameObject);
		}
		return hits.ToArray ();
	}

	Collider[] StillThere (Collider[] hits) {
		List<Collider> remaining = new List<Collider> ();
		if (hits != null) {
			foreach (Collider hit in hits) {
				if (hit != null) {
					remaining.Add (hit);
				}
			}
		}
		return remaining.ToArray ();
	}

	bool IsOwn (Transform other) {
		for (Transform t = other; t != null; t = t.parent) {
			if (t == transform) {
				return true;
			}
		}
		return false;
	}
	#endregion Attack and Magic

	#region Drink and Effects
	/// <summary>
	/// Eating plays the eat sound once; drinking loops the drink sound until EndDrink.
	/// </summary>
	public void StartDrink (bool canPlayEatSound) {
		if (canPlayEatSound) {
			SetTrigger ("Eat");
			if (Sound != null) {
				Sound.PlayEatSound ();
			}
		} else {
			SetTrigger ("Drink");
			if (Sound != null) {
				Sound.PlayDrinkSound ();
			}
		}
	}

	public void EndDrink () {
		if (Sound != null) {
			Sound.StopDrinkSound ();
		}
		if (!IsDead) {
			SetTrigger ("Idle");
		}
	}

	public void StartFeetSmoke () {
		if (feetSmoke != null) {
			feetSmoke.SetActive (true);
		}
	}

	public void EndFeetSmoke () {
		if (feetSmoke != null) {
			feetSmoke.SetActive (false);
		}
	}
	#endregion Drink and Effects

	#region Helpers
	void StopBody () {
		if (myRigidbody != null) {
			myRigidbody.velocity = new Vector3 (0, myRigidbody.velocity.y, 0);
		}
	}

	void SetTrigger (string trigger) {
		Animator animator = ModelAnimator;
		if (animator != null) {
			animator.SetTrigger (trigger);
		}
	}

	bool IsDead {
		get {
			return player.State == Constants.PlayerState.kPlayerDead;
		}
	}

	Vector3 FlatForward {
		get {
			Vector3 forward = transform.forward;
			forward.y = 0;
			return forward.normalized;
		}
	}

	Animator ModelAnimator {
		get {
			if (player.model != null && player.model.GetComponent<Animator> ()) {
				return player.model.GetComponent<Animator> ();
			}
			return GetComponentInChildren<Animator> ();
		}
	}

	SoundManager Sound {
		get {
			return GameController.SharedController () ? GameController.SharedController ().soundManager : null;
		}
	}
	#endregion Helpers
}
