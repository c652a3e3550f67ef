// Stand-in for Unity Standard Assets: the SmoothFollow camera script and the Water marker component.
using UnityEngine;

public class SmoothFollow : MonoBehaviour {
	public Transform target;
	public Transform lookAtTransform;
	public float distance = 10f;
	public float height = 5f;
	public float damping = 3f;

	void LateUpdate () {
		if (!target) return;
		Vector3 wanted = target.position - target.forward * distance + Vector3.up * height;
		transform.position = Vector3.Lerp (transform.position, wanted, Mathf.Clamp01 (damping * Time.deltaTime));
		transform.LookAt (lookAtTransform ? lookAtTransform : target);
	}
}

namespace UnityStandardAssets.Water {
	public class Water : MonoBehaviour { }
}
