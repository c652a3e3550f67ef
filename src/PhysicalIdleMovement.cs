/*
 * Moves a Rigidbody in a slow wander around the point recorded by InitMovement: a repeating timer
 * picks a new flat heading, and FixedUpdate turns toward it and sets the horizontal velocity.
 * StopMovement cancels the timer and halts horizontal motion, and ResumeMovement restarts only if
 * that stop allowed it and the speed is positive. Nothing moves while the body is kinematic or
 * Enemy.IsIdle is false.
 */
using UnityEngine;

/// <summary>
/// Lets an idle enemy wander slowly near where it started, changing heading every few seconds.
/// </summary>
public class PhysicalIdleMovement : MonoBehaviour {

	#region Variables
	public float speedMultiplier = 0.3f;
	public float changeHeadingTime = 4f;
	public float wanderRadius = 20f;

	private float speed;
	private bool isMoving;
	private bool canResume;
	private Vector3 heading;
	private Vector3 startPos;
	private Rigidbody myRigidbody;
	private Enemy enemy;
	#endregion Variables

	void Awake () {
		myRigidbody = GetComponent<Rigidbody> ();
		enemy = GetComponent<Enemy> ();
	}

	public void InitMovement (float speed) {
		this.speed = speed;
		startPos = transform.position;
		canResume = true;
		StartMoving ();
	}

	public void StopMovement (bool canResume) {
		this.canResume = canResume;
		isMoving = false;
		CancelInvoke ("ChangeHeading");
		if (!myRigidbody.isKinematic) {
			myRigidbody.velocity = new Vector3 (0, myRigidbody.velocity.y, 0);
		}
	}

	public void ResumeMovement () {
		if (canResume && speed > 0) {
			StartMoving ();
		}
	}

	void StartMoving () {
		isMoving = true;
		ChangeHeading ();
		// Cancelling first keeps a repeated StartMoving from stacking timers.
		CancelInvoke ("ChangeHeading");
		InvokeRepeating ("ChangeHeading", changeHeadingTime, changeHeadingTime);
	}

	void ChangeHeading () {
		if (Vector3.Distance (transform.position, startPos) > wanderRadius) {
			heading = startPos - transform.position;
		} else {
			heading = Quaternion.Euler (0, Random.Range (0f, 360f), 0) * Vector3.forward;
		}
		// Zeroing y before normalising keeps the heading flat: an offset back to the start of (6,
		// 2, 8) becomes (0.6, 0, 0.8).
		heading.y = 0;
		heading.Normalize ();
	}

	void FixedUpdate () {
		if (!isMoving || myRigidbody.isKinematic || !enemy.IsIdle ()) {
			return;
		}
		if (heading.sqrMagnitude > 0) {
			transform.forward = Vector3.Slerp (transform.forward, heading, Time.fixedDeltaTime * 2f);
		}
		// Same speed scale as Enemy's chase (speed * deltaTime), slowed down.
		Vector3 velocity = transform.forward * speed * Time.deltaTime * speedMultiplier;
		velocity.y = myRigidbody.velocity.y;
		myRigidbody.velocity = velocity;
	}
}
