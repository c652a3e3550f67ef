using System;
using System.Collections;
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
	#endregion Variables

	void Awake () {
		player = GetComponent<KTPlayer> ();
		myRigidbody = GetComponent<Rigidbody> ();
		normalModelYPos = player.model.transform.localPosition.y;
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
		Animator animator = player.ModelAnimator;
		animator.SetFloat ("SpeedX", moveInput.x);
		animator.SetFloat ("SpeedY", moveInput.y);
		if (IsDead) {
			return;
		}
		if (isStop) {
			StopBody ();
			player.State = Constants.PlayerState.kPlayerIdle;
		} else {
			player.State = Constants.PlayerState.kPlayerRunning;
		}
	}

	void FixedUpdate () {
		if (player.State != Constants.PlayerState.kPlayerRunning) {
			return;
		}
		Vector3 euler = transform.eulerAngles;
		transform.eulerAngles = new Vector3 (euler.x, euler.y + moveInput.x * turnSpeed * Time.deltaTime, euler.z);
		Vector3 velocity = FlatForward * moveInput.y * runSpeed;
		velocity.y = myRigidbody.velocity.y;
		myRigidbody.velocity = velocity;
	}

	public void CameraRotationComplete () {
		player.IsCameraRotationComplete = true;
	}

	public void PlayerDeath () {
		moveInput = Vector2.zero;
		StopBody ();
		player.State = Constants.PlayerState.kPlayerDead;
		Animator animator = player.ModelAnimator;
		animator.SetFloat ("SpeedX", 0);
		animator.SetFloat ("SpeedY", 0);
		animator.SetTrigger ("Dead");
	}

	public void Jump () {
		SetTrigger ("Jump");
	}

	public void Port (Vector3 targetPos) {
		transform.position = targetPos;
		StopBody ();
		Sound.PlayPortalSound ();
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
		Sound.PlayInvincibilitySound ();
	}

	void EndInvincible () {
		player.IsInvincible = false;
	}

	public void MagicLightening (int damage) {
		StartCoroutine (ApplyMagic (FindHits (transform.position, lighteningRadius), damage, () => onApplyThunderEffect));
	}

	public void MagicFireBall (int damage) {
		StartCoroutine (ApplyMagic (FindBallHits (), damage, () => onApplyFireBallEffect));
	}

	public void MagicFrostBall (int damage) {
		StartCoroutine (ApplyMagic (FindBallHits (), damage, () => onApplyFrostBallEffect));
	}

	/// <summary>
	/// The controllers assign the callback right after the cast, so it is read once the delay has
	/// passed; what was destroyed meanwhile is left out.
	/// </summary>
	IEnumerator ApplyMagic (Collider[] hits, int damage, Func<Action<Collider[], int>> effect) {
		yield return new WaitForSeconds (magicDelay);
		Action<Collider[], int> applyEffect = effect ();
		if (applyEffect != null) {
			applyEffect (Array.FindAll (hits, hit => hit != null), damage);
		}
	}

	Collider[] FindBallHits () {
		return FindHits (transform.position + FlatForward * magicBallRange * 0.5f, magicBallRange * 0.5f);
	}

	Collider[] FindHits (Vector3 centre, float radius) {
		List<Collider> hits = new List<Collider> ();
		List<GameObject> hitObjects = new List<GameObject> ();
		foreach (Collider hit in Physics.OverlapSphere (centre, radius)) {
			if (IsOwn (hit.transform) || hitObjects.Contains (hit.gameObject)) {
				continue;
			}
			hits.Add (hit);
			hitObjects.Add (hit.gameObject);
		}
		return hits.ToArray ();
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
			Sound.PlayEatSound ();
		} else {
			SetTrigger ("Drink");
			Sound.PlayDrinkSound ();
		}
	}

	public void EndDrink () {
		Sound.StopDrinkSound ();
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
		myRigidbody.velocity = new Vector3 (0, myRigidbody.velocity.y, 0);
	}

	void SetTrigger (string trigger) {
		player.ModelAnimator.SetTrigger (trigger);
	}

	bool IsDead {
		get {
			return !player.IsAlive;
		}
	}

	Vector3 FlatForward {
		get {
			Vector3 forward = transform.forward;
			forward.y = 0;
			return forward.normalized;
		}
	}

	SoundManager Sound {
		get {
			return GameController.SharedController ().soundManager;
		}
	}
	#endregion Helpers
}
