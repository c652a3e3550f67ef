using UnityEngine;

/// <summary>
/// A task shown to the player when it starts, e.g. after a boss is killed.
/// </summary>
public class Task : MonoBehaviour {

	public string taskText;

	public void Activate () {
		GameController.SharedController ().ShowTaskText (taskText);
		GameController.SharedController ().soundManager.PlayNewQuestSound ();
	}
}
