/*
 * Matchmaking status popup with optional leave and close buttons and a 15 second countdown. The
 * timer text's active state doubles as the running flag: StartTimer arms it, Update counts down in
 * unscaled time, and at zero StopTimer runs before onTimerEnd fires. Show replaces the status and
 * hides the timer and leave button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MatchMakerPopup: MonoBehaviour {
	
	public Text statusText;
	public Text timerText;
	public Button leaveButton;
	public Button closeButton;

    public Action onTimerEnd;
    public Action onCloseButtonPressed;

	const int timerMaxCount = 15;
	float time = 0;

	void Start () {
		
	}

	void Update () {
		if (timerText.gameObject.activeSelf) {
			time -= Time.unscaledDeltaTime;

            // The float is truncated before dividing, so 14.7 gives 0 minutes and 14 seconds,
            // shown as '0:14'.
            int min = (int)time / 60;
			int sec = (int)time % 60;

            timerText.text = "Starting Game in " + min + ":" + sec.ToString ("00");

            if (time <= 0) {
                StopTimer ();
                if (onTimerEnd != null) {
                    onTimerEnd ();
                }
            }
		}
	}

    void OnDestroy () {
        CancelInvoke ();
    }

	public void Show (string msg) {
		statusText.text = msg;
		gameObject.SetActive (true);
		ShowLeaveButton (false);
		timerText.gameObject.SetActive (false);
	}

	public void Hide () {
		gameObject.SetActive (false);
    }

    public bool IsVisible () {
        return gameObject.activeSelf;
    }

	public void ShowLeaveButton (bool show) {
		leaveButton.gameObject.SetActive (show);
	}

	public void ShowCloseButton (bool show) {
		closeButton.gameObject.SetActive (show);
	}

	public void StartTimer () {
		// Calling again while running is ignored, so the countdown keeps its remaining time.
		if (!timerText.gameObject.activeSelf) {
			time = timerMaxCount;
			timerText.gameObject.SetActive (true);
		}
	}

	public void StopTimer () {
		timerText.gameObject.SetActive (false);
		time = 0;
	}

	public void OnLeavePressed () {
		PhotonMatchMaker.SharedInstance ().LeaveRoom ();
        Hide ();
	}

    public void OnClosePressed () {
        if (onCloseButtonPressed != null) {
            onCloseButtonPressed ();
        }

        Hide ();
    }
}
