/*
 * Tweens the object over one second to a local position and rotation, then enables SmoothFollow
 * and reports completion through IsAnimDone.
 */
using UnityEngine;

public class CameraMove : MonoBehaviour {

	public Vector3 targetPos;
	public Vector3 targetAngles;

	bool isAnimDone = false;

	void Start() {
		isAnimDone = false;

		iTween.MoveTo(gameObject, iTween.Hash("time", 1f, "islocal", true, "x", targetPos.x, "y", targetPos.y, "z", targetPos.z, "easetype", iTween.EaseType.linear, "onCompleteTarget", gameObject, "onComplete", "MovementComplete"));
		iTween.RotateTo(gameObject, iTween.Hash("time", 1f, "islocal", true, "x", targetAngles.x, "y", targetAngles.y, "z", targetAngles.z, "easetype", iTween.EaseType.linear, "onCompleteTarget", gameObject, "onComplete", "MovementComplete"));
	}

	/// <summary>
	/// Both tweens name this callback, and both run 1 s with linear easing, so it runs twice with
	/// the same effect.
	/// </summary>
	void MovementComplete() {
		isAnimDone = true;

		gameObject.GetComponent<SmoothFollow>().enabled = true;
	}

	public bool IsAnimDone {
		get {
			return isAnimDone;
		}
	}
}
