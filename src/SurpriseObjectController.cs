using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Parent of the question marks (its children): shows a random half of them at the start of a game.
/// </summary>
public class SurpriseObjectController : MonoBehaviour {

	public float startingItemDistance = 5f;

	public void Init () {
		int count = transform.childCount;
		for (int i = 0; i < count; i++) {
			transform.GetChild (i).gameObject.SetActive (false);
		}
		int[] shown = GetRandomUniqueIndexes (count, count / 2);
		for (int i = 0; i < shown.Length; i++) {
			transform.GetChild (shown [i]).gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// howMany distinct indexes out of 0..count-1, in random order.
	/// </summary>
	public int[] GetRandomUniqueIndexes (int count, int howMany) {
		List<int> indexes = new List<int> ();
		for (int i = 0; i < count; i++) {
			indexes.Add (i);
		}
		int[] picked = new int[howMany];
		for (int i = 0; i < picked.Length; i++) {
			int pick = Random.Range (0, indexes.Count);
			picked [i] = indexes [pick];
			indexes.RemoveAt (pick);
		}
		return picked;
	}

	/// <summary>
	/// Moves one hidden question mark beside the player and shows it.
	/// </summary>
	public void SetupStartingMagicItem (KTPlayer player) {
		for (int i = 0; i < transform.childCount; i++) {
			Transform item = transform.GetChild (i);
			if (!item.gameObject.activeSelf) {
				item.position = player.transform.TransformPoint (new Vector3 (startingItemDistance, 0, 0));
				item.gameObject.SetActive (true);
				return;
			}
		}
	}
}
