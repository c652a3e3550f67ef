/*
 * Trigger pickup for a Player-tagged collider. Entering or staying calls PrepareToEat on the
 * player's KTPlayer, leaving cancels through EatComplete and hides the eat button, and Eat awards
 * 1000 currency, plays a sound and removes the minimap marker and the mushroom.
 */
using UnityEngine;

public class Mushroom : MonoBehaviour {

	void OnTriggerEnter(Collider other){
		if(other.CompareTag("Player")){
			other.GetComponent<KTPlayer>().PrepareToEat(this);
		}
	}

	void OnTriggerStay(Collider other){
		if(other.CompareTag("Player")){
			other.GetComponent<KTPlayer>().PrepareToEat(this);
		}
	}

	void OnTriggerExit(Collider other){
		if(other.CompareTag("Player")){
			other.GetComponent<KTPlayer>().EatComplete(false,null, this);
			GameController.SharedController().uiController.ShowEatButton(false);
		}
	}

	public void Eat () {
        // give credits
		Controller.UpdateCurrency (1000);
        GameController.SharedController ().UpdateData (1000, Constants.EnemyType.kEnemyNone, Constants.ExtraType.kExtraNone);
		GameController.SharedController().soundManager.PlayMushroomSound();

		if (GetComponent<bl_MiniMapItem> ()) {
			GetComponent<bl_MiniMapItem> ().DestroyItem (true);
			Destroy (GetComponent<bl_MiniMapItem> ());
		}

        CheckForEatQuestCompletion ();
		Destroy(gameObject);
	}

    void CheckForEatQuestCompletion () {
    }
}
