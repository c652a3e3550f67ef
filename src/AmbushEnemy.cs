/*
 * After Init, the enemy waits the delay, runs away, and is destroyed half a delay later; a 15 s
 * delay gives fleeing at 15 s and removal at 22.5 s.
 */
using UnityEngine;

public class AmbushEnemy : MonoBehaviour {

	private float delay = 0f;

	void OnDestroy() {
		CancelInvoke();
	}

	public void Init(float delay) {
		this.delay = delay;

		Invoke("GoBack", delay);
	}

	void GoBack() {
		// Without an Enemy component nothing happens, and the object is not removed.
		if (GetComponent<Enemy>()) {
			Enemy enemy = GetComponent<Enemy>();
			enemy.RunAway();

			Invoke("RemoveEnemy", delay/2);
		}
	}

	void RemoveEnemy() {
		Destroy(gameObject);
	}
}
