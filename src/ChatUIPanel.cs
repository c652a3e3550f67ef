/*
 * Drives the chat window: it takes ChatController batches, adds one row per message under the
 * scroll content and, while the window is hidden, shakes the chat button and counts unread
 * messages. Typed text is censored through FilterMessage when editing ends and again on send, and
 * the send button is enabled only for non-blank input. Showing the window clears the input and the
 * unread counter.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ChatUIPanel : MonoBehaviour {

	public ChatMessageRow rowPrefab;

	public Button sendButton;
	public InputField inputField;
	public Text counterText;
	public GameObject counterParentObj;
	public RectTransform contentRect;

	int newMessageCounter = 0;

	void Start () {
	}

    string FilterText (string text) {
        return ChatController.SharedController ().FilterMessage (text);
    }

	void CheckForValidValue (string val, bool filterText) {
		if (filterText) {
            inputField.text = FilterText (val);
        }

        // Enablement follows the raw value passed in, not the filtered text.
        sendButton.interactable = !string.IsNullOrEmpty (val.Trim ());
	}

	void ResetSendMessage () {
		inputField.text = string.Empty;
		sendButton.interactable = false;
	}

	void ResetMessageCounter () {
		newMessageCounter = 0;
		counterParentObj.SetActive (false);
	}

	void OnReceivedMessages (ChatMessageGroup [] groups) {
		for (int i = 0; i < groups.Length; i ++) {
			ChatMessageGroup group = groups [i];
			ChatMessageRow row = Instantiate (rowPrefab);
			row.Init (group.sender, group.message);
			row.transform.SetParent (contentRect);
			row.transform.localScale = Vector3.one;
			// Scale and depth are reset after reparenting so rows keep their prefab size and stay
			// flat in the canvas.
			row.transform.localPosition = new Vector3 (row.transform.localPosition.x, row.transform.localPosition.y, 0);
		}

        counterParentObj.SetActive (false);
        if (GameController.SharedController ().uiController.chatButton && !gameObject.activeSelf) { // only indicate chat messages if the chat window is not open
			// The badge stays hidden during the shake; the count grows and the badge reappears
			// only when the shake completes.
			GameController.SharedController ().uiController.chatButton.GetComponent<RectTransform>().DOShakeScale (0.5f, 1, 10, 90).OnComplete(() => {
				newMessageCounter += groups.Length;
				counterText.text = newMessageCounter.ToString ();

				counterParentObj.SetActive (true);
			});
        }
    }

	public void RegisterForMessages () {
		ChatController.SharedController ().OnReceivedMessages += OnReceivedMessages;
	}

	public void UnRegisterForMessages () {
		ChatController.SharedController ().OnReceivedMessages -= OnReceivedMessages;
	}

	public void CloseButtonPressed () {
		Show (false);
	}

	public void Show (bool show) {
		gameObject.SetActive (show);

		if (show) {
			ResetSendMessage ();
			ResetMessageCounter ();
		}
	}

    public void SendButtonPressed () {
        string username = Controller.GetUserName ();

		// Filtering again covers text sent without an editing-end event.
		inputField.text = FilterText (inputField.text);

		ChatController.SharedController ().SendChatMessage (username, inputField.text);
		ResetSendMessage ();
	}

	public void OnInputFieldEditingEnd (string val) {
		CheckForValidValue (val, true);
	}

	public void OnInputFieldValueChanged (string val) {
		CheckForValidValue (val, false);
	}
}
