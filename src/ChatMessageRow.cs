/*
 * Shows one chat line as the sender plus grey message text, kept transparent until a delayed pass
 * sizes its LayoutElement from the laid-out text height and the grandparent's width.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessageRow : MonoBehaviour {

	public Text mainText;

	void OnEnable () {
		// The delay lets Init, which runs after instantiation, set the text and lets layout
		// compute its height first.
		Invoke ("AdjustSize", 0.1f);
	}

	public void Init (string senderName, string message) {
		mainText.color = new Color (mainText.color.r, mainText.color.g, mainText.color.b, 0);
		mainText.text = " " + senderName + ": <color=#c0c0c0ff>" + message + "</color>";
	}

	void AdjustSize () {
		float height = mainText.GetComponent<RectTransform> ().rect.height;

		GetComponent<LayoutElement> ().preferredHeight = height;
		GetComponent<LayoutElement> ().preferredWidth = transform.parent.parent.GetComponent<RectTransform> ().rect.width;
		mainText.color = new Color (mainText.color.r, mainText.color.g, mainText.color.b, 1);
	}
}
