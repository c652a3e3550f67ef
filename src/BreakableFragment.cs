/*
 * Destroys the fragment as soon as no camera renders it any more.
 */
using UnityEngine;

public class BreakableFragment : MonoBehaviour {
	void OnBecameInvisible() {
		Destroy(gameObject);
	}
}
