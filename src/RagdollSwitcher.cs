using UnityEngine;

/// <summary>
/// Turns the ragdoll on (child bodies move freely) or off (child bodies kinematic).
/// </summary>
public class RagdollSwitcher : MonoBehaviour {

	public void EnableRagdoll (bool enable) {
		SetKinematic (transform, !enable);
	}

	void SetKinematic (Transform parent, bool isKinematic) {
		for (int i = 0; i < parent.childCount; i++) {
			Transform child = parent.GetChild (i);
			Rigidbody body = child.GetComponent<Rigidbody> ();
			if (body) {
				body.isKinematic = isKinematic;
			}
			SetKinematic (child, isKinematic);
		}
	}
}
