using UnityEngine;

/// <summary>
/// Question mark: the local player touching it gets a few points and it hides.
/// </summary>
public class SurpriseObject : MonoBehaviour {

	public int points = 50;

	void OnTriggerEnter (Collider other) {
		if (other.CompareTag ("Player") && other.transform.root == GameController.SharedController ().player.transform) {
			GameController.SharedController ().soundManager.PlayTouchQuestionMarkSound ();
			Controller.UpdateCurrency (points);
			GameController.SharedController ().UpdateData (points);
			gameObject.SetActive (false);
		}
	}
}
