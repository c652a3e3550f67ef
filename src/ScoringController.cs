using UnityEngine;

/// <summary>
/// Keeps the online victories and the best score in saved data; there is no leaderboard service.
/// </summary>
public class ScoringController : MonoBehaviour {

	const string victoriesKey = "Victories";
	const string bestScoreKey = "BestScore";

	public void IncreaseVictories () {
		KTPlayerPrefs.SetInt (victoriesKey, KTPlayerPrefs.GetInt (victoriesKey) + 1);
	}

	public void SubmitScore (int score) {
		if (score > KTPlayerPrefs.GetInt (bestScoreKey)) {
			KTPlayerPrefs.SetInt (bestScoreKey, score);
		}
	}
}
