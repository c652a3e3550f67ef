/*
 * Exercises the chat panel three ways: in a live room between the test's game and the host
 * process, through the panel's own input handler, and by feeding ChatController.OnGetMessages
 * directly while offline. Rows reads the panel's visible lines back as text, so each check
 * compares what is rendered rather than what is stored. The online test waits for the chat
 * connection before joining. The offline test registers the panel for messages before feeding it
 * lines.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Chat in online rooms and the rules it rests on.
/// </summary>
public class ChatTests {

	/// <summary>
	/// Walks contentRect's children in sibling order and returns each row's main text, so index 0
	/// is the oldest row shown.
	/// </summary>
	static string[] Rows (ChatUIPanel panel) {
		return panel.contentRect.Cast<Transform> ().Select (r => r.GetComponent<ChatMessageRow> ().mainText.text).ToArray ();
	}

	[Fact]
	public void ALineSaidAppearsCensoredOnBothCountsAsUnreadWhileClosedAndLeavingLeavesTheChannel () {
		using (Online online = new Online ()) {
			// A room joined before the chat is connected has no channel (ChatController.JoinChatRoom).
			online.Expect ("Photon Chat Connected!");
			online.Until (() => online.Play.Printed.ToString ().Contains ("Photon Chat Connected!"));
			online.Join ();
			ChatUIPanel panel = online.Play.Game.uiController.chatPanel;
			online.Play.Do ("chat");
			// Send starts disabled right after opening; in the censor test, entered text makes it
			// interactable.
			Assert.False (panel.sendButton.interactable);
			online.Play.Do ("say hello shit");
			online.Until (() => Rows (panel).Length == 1);
			string mine = Assert.Single (Rows (panel));
			// The row is a space, the generated user name, a colon, then the text in a grey colour
			// tag, with the listed word as four stars.
			Assert.Matches (@"^ user\d+: <color=#c0c0c0ff>hello \*\*\*\*</color>$", mine);
			Assert.Contains ("UnreadCount: \"1\"", online.Expect ("UnreadCount"));
			string host = online.Send ("chat");
			// The host prints the same row without the colour tag, so the tag is stripped from the
			// local row before comparing.
			Assert.Contains ("MainText: \"" + mine.Replace ("<color=#c0c0c0ff>", "").Replace ("</color>", "") + "\"", host);
			Assert.Contains ("panel UnreadBadge: hidden", host);
			online.Send ("say hi", "closechat");
			online.Until (() => Rows (panel).Length == 2);
			Assert.Matches (@"^ user\d+: <color=#c0c0c0ff>hi</color>$", Rows (panel)[1]);
			online.Play.Do ("home", "wait 0.1");
			Assert.False (ChatController.SharedController ().IsChatAvailable ());
			Assert.Null (ChatController.SharedController ().OnReceivedMessages);
		}
	}

	[Fact]
	public void ListedWordsAndTheirPluralsAreCensoredAsWholeWordsOnly () {
		using (Play play = new Play ()) {
			ChatUIPanel panel = play.Game.uiController.chatPanel;
			play.Do ("chat");
			// Matching is whole-word and case-blind, and any match becomes exactly four stars:
			// craps (five letters) gives ****, while crappy, scrap and hello only contain listed
			// words and stay.
			panel.OnInputFieldEditingEnd ("Crap, craps! crappy scrap HELL hello");
			Assert.Equal ("****, ****! crappy scrap **** hello", panel.inputField.text);
			Assert.True (panel.sendButton.interactable);
		}
	}

	[Fact]
	public void LinesSplitIntoSenderAndTextAtTheFirstTildeAndCountAsUnreadOnlyWhileThePanelIsClosed () {
		using (Play play = new Play ()) {
			ChatUIPanel panel = play.Game.uiController.chatPanel;
			play.Do ("offline");
			panel.RegisterForMessages ();
			ChatController chat = ChatController.SharedController ();
			// The sender array holds placeholders. The row's sender is the text before the first
			// tilde, so "Ann~a ~ b~c" gives Ann and "a ~ b~c".
			chat.OnGetMessages ("room1", new[] { "x", "x" }, new object[] { "Ann~a ~ b~c", "Ann~b" });
			Assert.Equal (" Ann: <color=#c0c0c0ff>a ~ b~c</color>", Rows (panel)[0]);
			play.Do ("wait 0.6");
			chat.OnGetMessages ("room1", new[] { "x" }, new object[] { "Bob~c" });
			play.Do ("wait 0.6");
			Assert.True (panel.counterParentObj.activeSelf);
			// Two lines from the first call plus one from the second, all while closed, give 3.
			Assert.Equal ("3", panel.counterText.text);
			play.Do ("chat");
			chat.OnGetMessages ("room1", new[] { "x" }, new object[] { "Bob~d" });
			// A line that arrives while the panel is open is not counted, and closing hides the
			// badge. The next closed line starts the count again at 1.
			play.Do ("wait 0.6", "closechat");
			Assert.False (panel.counterParentObj.activeSelf);
			chat.OnGetMessages ("room1", new[] { "x" }, new object[] { "Bob~e" });
			play.Do ("wait 0.6");
			Assert.Equal ("1", panel.counterText.text);
		}
	}
}
