using System;
using UnityEngine;

/// <summary>
/// On the main camera. When the player is set up it turns once round the player (the intro),
/// then stays at its normal place behind the player and raises onCameraRotationComplete.
/// </summary>
public class KTCamera : MonoBehaviour {

	#region Variables
	public Action onCameraRotationComplete;
	// True while the camera holds its starting (normal) rotation; false during the intro turn.
	public bool startingRotation = true;
	public Vector3 normalOffset = new Vector3 (0f, 4f, -8f);
	public float lookAtHeight = 1.5f;
	public float rotationTime = 2f;

	private Transform target;
	private float rotationElapsed;
	#endregion Variables

	public void RegisterForPlayerInitEvent () {
		GameController.SharedController ().onInitPlayer += OnInitPlayer;
	}

	void OnInitPlayer () {
		GameController.SharedController ().onInitPlayer -= OnInitPlayer;
		target = GameController.SharedController ().player.transform;
		rotationElapsed = 0;
		startingRotation = false;
		PlaceCamera (0);
	}

	void LateUpdate () {
		if (target == null) {
			return;
		}
		if (!startingRotation) {
			rotationElapsed += Time.deltaTime;
			if (rotationElapsed >= rotationTime) {
				startingRotation = true;
				PlaceCamera (0);
				if (onCameraRotationComplete != null) {
					onCameraRotationComplete ();
				}
				return;
			}
			PlaceCamera (360f * rotationElapsed / rotationTime);
		} else {
			PlaceCamera (0);
		}
	}

	/// <summary>
	/// Back to the normal place behind the player; snap places it now rather than next frame.
	/// </summary>
	public void SetNormalValues (bool snap) {
		if (snap) {
			PlaceCamera (0);
		}
	}

	void PlaceCamera (float angle) {
		Vector3 offset = Quaternion.Euler (0, angle, 0) * normalOffset;
		transform.position = target.position + target.rotation * offset;
		Vector3 lookPoint = target.position + Vector3.up * lookAtHeight;
		transform.rotation = Quaternion.LookRotation (lookPoint - transform.position);
	}
}
