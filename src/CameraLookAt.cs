/*
 * Once the player is initialised, finds the player's TargetHead child. After 1.5 s it reparents
 * the spline path onto the player at a fixed local pose and starts the spline mover. Meanwhile
 * LateUpdate keeps the camera aimed at the head, and SetSpeed only has an effect if called before
 * StartMove.
 */
using UnityEngine;

public class CameraLookAt : MonoBehaviour {

	Transform target;
	Transform myTransform;
	float speed = 5f;

	void Start() {
        // With no GameController at Start, the callback is never added, so the camera neither
        // moves nor aims.
        if (GameController.SharedController()) {
            GameController.SharedController().onInitPlayer += OnInitPlayer;
        }
	}

	void OnInitPlayer() {
        GameController.SharedController().onInitPlayer -= OnInitPlayer;

		target = GameController.SharedController().player.transform.FindChild("TargetHead");
		myTransform = transform;

		Invoke("StartMove", 1.5f);
	}

	public void SetSpeed(float speed) {
		this.speed = speed;
	}

	void StartMove() {
		Transform pathContainerTransform = GetComponent<SWS.splineMove>().pathContainer.transform;
		pathContainerTransform.SetParent(GameController.SharedController().player.transform);
		
		pathContainerTransform.localScale = Vector3.one;
		pathContainerTransform.localPosition = new Vector3(-0.06399586f, 2.068001f, 1.22649f);
		pathContainerTransform.localEulerAngles = new Vector3(0, -92.76189f, 0);

		GetComponent<SWS.splineMove>().speed = speed;
		GetComponent<SWS.splineMove>().StartMove();
	}
	
	void LateUpdate() {
		// The target stays null until OnInitPlayer runs, or if the player has no TargetHead child.
		if (target) {
			myTransform.LookAt(target);
		}
	}

	public void RevertToNormalCamera() {
		gameObject.GetComponent<KTCamera>().enabled = true;
	}

}
