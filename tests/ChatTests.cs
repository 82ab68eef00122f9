// Issue 8, the chat: ChatGui's channels, messages and player lists against the server stand-in;
// the other players are bare clients (see OnlineWorld in OnlineTests.cs).
using System;
using Battlemass.Common;
using UnityEngine;
using Xunit;

public class ChatTests : OnlineWorld
{
	/// <summary>
	/// Makes a bare client with the given name and has it join the "Public" chat room with an empty
	/// password, returning the client so a test can later read the events it got, ask on its behalf
	/// or disconnect it.
	/// </summary>
	Bare InPublic(string name)
	{
		Bare b = Player(name);
		Ask(b, OperationCode.JoinChatRoom, P(ParameterCode.RoomName, "Public", ParameterCode.Pw, ""));
		return b;
	}

	/// <summary>
	/// Joins the item texts of the channel's player list with commas, in list order. Items ann and
	/// bob give "ann,bob", and an empty list gives "". The tests compare the whole string, so both
	/// who is listed and the order matter.
	/// </summary>
	string Names(string channel)
	{
		UIScrollList list = Get<UIScrollList>("list_" + channel + "/players_scrolllist");
		string r = "";
		for (int i = 0; i < list.Count; i++) r += (i > 0 ? "," : "") + list.GetItem(i).Text;
		return r;
	}

	/// <summary>
	/// Returns the text of the newest line in the channel's chat scroller, so the channel must
	/// already show at least one line.
	/// </summary>
	string LastLine(string channel)
	{
		UIScrollList list = Get<UIScrollList>("channel_" + channel + "/chat_text_scroller");
		return list.GetItem(list.Count - 1).Text;
	}

	/// <summary>
	/// Fills the join-channel dialog's two inputs, the channel name and then the password, and
	/// confirms with GUIInputOk in one Gui call.
	/// </summary>
	void JoinChannel(string name, string password)
	{
		Gui("GUI_JoinChannel", "set inputEdit0 " + name, "set inputEdit1 " + password, "GUIInputOk");
	}

	/// <summary>
	/// Opens the send-PM dialog, types the player name into its only input and confirms.
	/// </summary>
	void Contact(string name) { Gui("GUI_SendPM", "set inputEdit0 " + name, "GUIInputOk"); }

	/// <summary>
	/// Feeds one pointer event straight to the button's OnInput, so the tooltip reacts without a
	/// real mouse: MOVE shows it and MOVE_OFF hides it.
	/// </summary>
	void Hover(UIButton b, POINTER_INFO.INPUT_EVENT e)
	{
		POINTER_INFO p = new() { evt = e };
		b.OnInput(ref p);
	}

	/// <summary>
	/// Blocks until a tab object named "channeltab_" plus the channel exists, which is how the
	/// tests know the GUI has opened that channel.
	/// </summary>
	void Opened(string channel) { Wait(() => Engine.Find("channeltab_" + channel) != null); }

	[Fact]
	public void PublicListsTheOnlinePlayers()
	{
		Player("ann", false);
		InPublic("bob");
		// ann logs in through the GUI after bob is already in Public, so the first list she sees
		// holds both names.
		LogIn("ann");
		Assert.Equal("ann,bob", Names("Public"));
		Bare cyd = InPublic("cyd");
		// Joins reach the GUI later than the bare client's request, so the list is polled rather
		// than asserted.
		Wait(() => Names("Public") == "ann,bob,cyd");
		Assert.Equal("[#0081ff]cyd joined.", LastLine("Public"));
		// Dropping cyd's connection, without leaving the room, is enough for the others to see
		// "cyd left." and the name removed.
		cyd.Peer.Disconnect();
		Wait(() => Names("Public") == "ann,bob");
		Assert.Equal("[#0081ff]cyd left.", LastLine("Public"));
	}

	[Fact]
	public void SendAMessage()
	{
		Player("ann", false);
		Bare bob = InPublic("bob"), cyd = InPublic("cyd");
		LogIn("ann");
		Gui("GUIChatSubmit", "set edChatInput hello all", "key Return"); // nothing, then a line
		// Own lines are drawn locally with the sender name in one colour and the text in grey, and
		// the input field is emptied after sending.
		Assert.Equal("[#4eb44e]ann: [#888888]hello all", LastLine("Public"));
		Assert.Equal("", lobby.chat.edChatInput.Text);
		// Others receive the text prefixed with the sender's name and ": ".
		Wait(() => "ann: hello all".Equals(bob.Got(EventCode.ChatMessage)?[ParameterCode.Message]));
		// The message itself contains ": ", so the check on the next line shows that only the
		// sender name gets the bob colouring and the whole text is kept.
		Ask(bob, OperationCode.ChatMessage, P(ParameterCode.RoomName, "Public", ParameterCode.Message, "hi: ann"));
		Wait(() => LastLine("Public") == "[#00ff00]bob[#FFFFFF]: hi: ann");

		// to the selected tab's channel only
		Contact("bob");
		// Contact selects the new private tab, so the Return below sends to ann+bob.
		Opened("ann+bob");
		Do("set edChatInput psst", "key Return");
		Wait(() => "ann+bob".Equals(bob.Got(EventCode.ChatMessage)?[ParameterCode.RoomName]));
		Assert.Equal("ann: psst", bob.Got(EventCode.ChatMessage)[ParameterCode.Message]);
		// Collects every ChatMessage text cyd received, in arrival order. After two messages
		// arrive, "psst" must not be among them.
		Func<object[]> heard = () => cyd.Events.FindAll(e => e.Code == (byte)EventCode.ChatMessage).ConvertAll(e => e.Parameters[ParameterCode.Message]).ToArray();
		Wait(() => heard().Length == 2);
		Assert.Equal(new object[] { "ann: hello all", "bob: hi: ann" }, heard());
	}

	[Fact]
	public void JoinOrCreateAChannel()
	{
		Player("ann", false);
		Bare bob = Player("bob");
		Ask(bob, OperationCode.JoinChatRoom, P(ParameterCode.RoomName, "Club", ParameterCode.Pw, "pw1"));
		LogIn("ann");
		// Both names are rejected by the client. After the message is confirmed the input window
		// comes back, and it is cancelled before the next try.
		foreach (string bad in new[] { "publicity", "GameNight" })
		{
			JoinChannel(bad, "");
			Assert.Equal("Invalid channel name.", Message);
			Gui("GUIConfirmYes");
			Assert.Equal("input_window", Popup);
			Gui("GUIInputCancel");
		}
		// A lowercase name still reaches bob's room: the error names it "Club".
		JoinChannel("club", "bad");
		Assert.Equal("Wrong password for channel Club.", Answer());
		Gui("GUIConfirmYes");
		// "+" is dropped, and the tab takes the server's name of the room
		JoinChannel("cl+ub", "pw1");
		Opened("Club");
		// bob, who made the room, is already listed next to ann.
		Assert.Equal("ann,bob", Names("Club"));
		Wait(() => "ann".Equals(bob.Got(EventCode.JoinedChatRoom)?[ParameterCode.PlayerName]));
		// Only two tabs exist, Public and Club, so the wrong-password attempt opened none.
		Assert.Equal(2, lobby.chat.channelTabList.Count);
	}

	[Fact]
	public void ContactAPlayer()
	{
		Player("ann", false);
		Bare bob = Player("bob");
		Bare cyd = Player("cyd");
		LogIn("ann");
		// Each bad name brings the same message, which is confirmed before the next try.
		foreach (string bad in new[] { "al", "ANN" })
		{
			Contact(bad);
			Assert.Equal("Invalid player name.", Message);
			Gui("GUIConfirmYes");
		}
		// "Bob" is accepted, and the tab name is the lowercase "ann+bob".
		Contact("Bob");
		Opened("ann+bob");
		Assert.Equal("ann,bob", Names("ann+bob"));
		Assert.Equal("ann+bob", lobby.chat.channelTabList.SelectedItem.Text);
		Wait(() => "ann+bob".Equals(bob.Got(EventCode.ForceJoinPrivateChatRoom)?[ParameterCode.RoomName]));
		// A private room started by the other side also opens a tab in ann's GUI.
		Ask(cyd, OperationCode.JoinPrivateChatRoom, P(ParameterCode.PlayerName, "ann"));
		Opened("ann+cyd");
		Assert.Equal("ann,cyd", Names("ann+cyd"));
	}

	[Fact]
	public void ChallengeTheSelectedPlayer()
	{
		Player("ann", false);
		InPublic("bob");
		LogIn("ann");
		Gui("GUIChallengePlayer");
		Assert.Equal("Please select a player before using the challenge button.", Message);
		// Item 1 of the Public list is bob, the second entry after ann. The challenge then opens
		// the new game panel with bob filled in and the third radio set.
		Gui("GUIConfirmYes", "set list_Public/players_scrolllist 1", "GUIChallengePlayer");
		Assert.Equal("panel_new_game", lobby.mainPanelManager.CurrentPanel.name);
		Assert.Equal("bob", lobby.newGamePlayerButton.Text);
		Assert.True(lobby.newGameRadio[2].Value);
	}

	[Fact]
	public void OfflineTooltipsTabsAndALostLink()
	{
		// Offline, both the chat and the challenge buttons ask to log in. "No" just closes the
		// first question, and "Yes" on the second opens the login window.
		Gui("GUIConfirmDemo", "GUI_JoinChannel");
		Assert.Equal("The chat feature is not available while you are offline. Login now?", Message);
		Gui("GUIConfirmNo", "GUIChallengePlayer");
		Assert.Equal("The multiplayer feature is not available while you are offline. Login now?", Message);
		Gui("GUIConfirmYes");
		Assert.Equal("login_window", Popup);
		Hover(lobby.chat.btnPM, POINTER_INFO.INPUT_EVENT.MOVE);
		Assert.True(lobby.tooltip.gameObject.active);
		Assert.Equal("Contact Player", Text("tooltip_text"));
		Hover(lobby.chat.btnPM, POINTER_INFO.INPUT_EVENT.MOVE_OFF);
		Assert.False(lobby.tooltip.gameObject.active);

		// After going online a second channel, Den, is opened so that switching tabs can be
		// checked.
		Player("ann", false);
		LogIn("ann");
		JoinChannel("Den", "");
		Opened("Den");
		Assert.Equal("channel_Den", lobby.chat.channelManager.CurrentPanel.name);
		// Selecting a tab switches both the chat panel and the player list panel to that channel.
		Do("set channeltab_Public true");
		Assert.Equal("channel_Public", lobby.chat.channelManager.CurrentPanel.name);
		Assert.Equal("list_Public", lobby.chat.playerListManager.CurrentPanel.name);

		// When the connection is lost every tab but Public is removed and Public's list is
		// emptied.
		server.Stop();
		Assert.Equal("Error: Disconnected from server.", Answer());
		Assert.Equal(1, lobby.chat.channelTabList.Count);
		Assert.Null(Engine.Find("channeltab_Den"));
		Assert.Equal("", Names("Public"));
	}

	[Fact]
	public void TheChatInAMatch()
	{
		Player("ann", false);
		Player("bob", false);
		LogIn("ann");
		// Challenge starts an online match against bob. The checks run while the match waits to
		// start.
		Challenge("bob");
		Wait(() => Text("turnText") == "Waiting for match to start.");
		ChatGui chat = lobby.chat;
		// The chat panel's vertical position tells whether it is hidden, large or back in its
		// lobby place, as the three values below show.
		Func<float> height = () => chat.transform.localPosition.y;
		Assert.True(chat.btnShowMenu.gameObject.active && !chat.btnShowMenu.IsHidden() && !chat.btnMinMax.IsHidden());
		Assert.False(chat.btnChallengePlayer.gameObject.active);
		Hover(chat.btnMinMax, POINTER_INFO.INPUT_EVENT.MOVE);
		Assert.Equal("Show/Hide", Text("tooltip_text"));

		// hidden while the match loads, shown large, hidden again
		Gui("GUIMinMaxChat");
		Assert.Equal(-296f, height());
		Gui("GUIMinMaxChat");
		Assert.Equal(-475f, height());

		// Return moves focus to the chat input and stops game input. Escape gives both back.
		Do("key Return");
		Assert.Same(chat.edChatInput, UIManager.instance.FocusObject);
		Assert.False(lobby.game.cm.allowInput);
		Do("key Escape");
		Assert.Null(UIManager.instance.FocusObject);
		Assert.True(lobby.game.cm.allowInput);
		// Leaving the match puts the chat back at its lobby height and swaps the match buttons for
		// the challenge button.
		Exit();
		Assert.Equal(-260f, height());
		Assert.True(chat.btnChallengePlayer.gameObject.active && !chat.btnShowMenu.gameObject.active);
	}

	[Fact]
	public void ReconnectRebuildsTheLists()
	{
		Player("ann", false);
		Bare bob = InPublic("bob");
		LogIn("ann");
		Contact("bob");
		Opened("ann+bob");
		// Disconnecting from the GUI drops the private tab and empties the Public list.
		Gui("GUIDoDisconnect", "GUIConfirmYes");
		Wait(() => lobby.chat.channelTabList.Count == 1);
		Assert.Equal("", Names("Public"));
		// While ann is offline bob leaves and cyd joins, so the list after reconnecting must come
		// freshly from the server.
		bob.Peer.Disconnect();
		InPublic("cyd");
		Gui("GUIDoConnect");
		LogIn("ann");
		Assert.Equal("ann,cyd", Names("Public"));
		// The private tab with bob is not restored.
		Assert.Null(Engine.Find("channeltab_ann+bob"));
	}
}
