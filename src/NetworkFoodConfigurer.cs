/*
 * Prepares the scene's food items: ConfigureFoodItems adds NetworkFood to each child that has a
 * PhotonView, and RemovePhotonViewsFromFood strips those views instead.
 */
using UnityEngine;

public class NetworkFoodConfigurer : Photon.MonoBehaviour {

	public Transform foodItemsParent;

	public void ConfigureFoodItems() {
		for (int i = 0; i < foodItemsParent.childCount; i++) {
			Transform foodTransform = foodItemsParent.GetChild(i);
			if (foodTransform.GetComponent<PhotonView>()) {
				foodTransform.gameObject.AddComponent<NetworkFood>();
			}
		}
	}

	public void RemovePhotonViewsFromFood() {
		for (int i = 0; i < foodItemsParent.childCount; i++) {
			Transform foodTransform = foodItemsParent.GetChild(i);
			if (foodTransform.GetComponent<PhotonView>()) {
				Destroy(foodTransform.GetComponent<PhotonView>());
			}
		}
	}
}
