// Issue 6, going online: account, news and the match list, through the lobby against the server
// stand-in run in-process; the other player is a bare client of the Photon stand-in. OnlineWorld
// and Bare are shared with ChatTests.
extern alias server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Battlemass.Common;
using ExitGames.Client.Photon;
using server::Server;
using UnityEngine;
using Xunit;

/// <summary>A second player: a bare Photon peer that records what reaches it.</summary>
public class Bare : IPhotonPeerListener
{
	/// <summary>
	/// Created in the constructor with this object as its listener. The callbacks below run only
	/// while Service is called, which Wait does for every client in bares.
	/// </summary>
	public readonly PhotonPeer Peer;
	/// <summary>
	/// Kept in arrival order and never cleared. Ask relies on this: it takes the count before
	/// sending and returns the reply at that index.
	/// </summary>
	public readonly List<OperationResponse> Replies = new();
	/// <summary>
	/// Every event the client receives, never cleared. Got returns the latest one of a code, so
	/// repeated events of that code overwrite nothing and stay countable.
	/// </summary>
	public readonly List<EventData> Events = new();
	/// <summary>
	/// Null until the first status change. Player waits on it twice: first for Connect, then for
	/// EncryptionEstablished.
	/// </summary>
	public StatusCode? Status;

	public Bare() { Peer = new PhotonPeer(this); }
	/// <summary>
	/// Debug output from the peer is dropped.
	/// </summary>
	void IPhotonPeerListener.DebugReturn(string message) { }
	void IPhotonPeerListener.OnOperationResponse(OperationResponse r) { Replies.Add(r); }
	void IPhotonPeerListener.OnEvent(EventData e) { Events.Add(e); }
	void IPhotonPeerListener.OnStatusChanged(StatusCode s) { Status = s; }

	/// <summary>The last event of that code, or null.</summary>
	public Dictionary<byte, object> Got(EventCode code) { return Events.FindLast(e => e.Code == (byte)code)?.Parameters; }
}

/// <summary>A fresh game and a fresh server on a free loopback port, the game pointed at it.</summary>
public class OnlineWorld : World, IDisposable
{
	/// <summary>
	/// Port 0 lets the server pick a port when it starts. The constructor reads server.Port only
	/// after Start, so the chosen port is known.
	/// </summary>
	protected readonly GameServer server = new GameServer(0);
	/// <summary>
	/// Everything the server logs lands here. Tests search it, for example to read the mailed new
	/// password or to check that no login was logged.
	/// </summary>
	protected readonly StringWriter serverLog = new StringWriter();
	/// <summary>
	/// Every client made by Player. Each one is serviced on every Wait round and disconnected in
	/// Dispose.
	/// </summary>
	readonly List<Bare> bares = new();

	public OnlineWorld()
	{
		server.Log = serverLog;
		server.Start();
		// The address is static, so every PhotonClient and bare client made afterwards connects to
		// this world's server.
		PhotonClient.ServerAddress = "127.0.0.1:" + server.Port;
	}

	/// <summary>No script error may have gone by unseen.</summary>
	public new void Dispose()
	{
		// The errors are copied before teardown, so errors logged while peers disconnect and the
		// world is disposed are not counted.
		string[] errors = new string[Engine.Errors.Count];
		Engine.Errors.CopyTo(errors, 0);
		foreach (Bare b in bares) b.Peer.Disconnect();
		base.Dispose();
		server.Stop();
		// Asserting last means a failing check still lets the clients disconnect, the world
		// dispose and the server stop first.
		Assert.Empty(errors);
	}

	/// <summary>
	/// Items alternate key, value. Each key is unboxed to byte, so it must be a byte or a
	/// byte-based enum value. An odd count makes kv[i + 1] throw, and a repeated key keeps its last
	/// value. For example, P(ParameterCode.Nm, "a", ParameterCode.Pw, "b") holds two entries.
	/// </summary>
	protected static Dictionary<byte, object> P(params object[] kv)
	{
		Dictionary<byte, object> d = new();
		for (int i = 0; i < kv.Length; i += 2) d[(byte)kv[i]] = kv[i + 1];
		return d;
	}

	/// <summary>Runs frames, serving the bare clients too, until the condition holds (10 s of real time at most).</summary>
	protected void Wait(Func<bool> condition)
	{
		// Measures real time rather than game frames, so the limit holds however many frames run.
		Stopwatch clock = Stopwatch.StartNew();
		while (true)
		{
			// Servicing before each check delivers replies and events that arrived during the last
			// frame. A condition that is already true returns without stepping a single frame.
			foreach (Bare b in bares) b.Peer.Service();
			if (condition()) return;
			// Checked only after the condition fails, so a condition that turns true right at the
			// limit still passes.
			Assert.True(clock.ElapsedMilliseconds < 10000, "timed out");
			// One game frame per round. The short sleep leaves time for network traffic between
			// frames.
			Engine.Step();
			Thread.Sleep(1);
		}
	}

	/// <summary>The bare client sends an operation and gets its reply.</summary>
	protected OperationResponse Ask(Bare b, OperationCode op, Dictionary<byte, object> p, bool encrypt = false)
	{
		// The reply for this operation is taken to be the next one. That holds only while this
		// client has no other operation waiting for an answer.
		int n = b.Replies.Count;
		// Sent reliably on channel 0. A false return fails the test at once instead of running
		// into the ten-second timeout.
		Assert.True(b.Peer.OpCustom((byte)op, p, true, 0, encrypt));
		Wait(() => b.Replies.Count > n);
		return b.Replies[n];
	}

	/// <summary>A registered account "name@x.org" / "secret"; logged in on a bare client unless login is false.</summary>
	protected Bare Player(string name, bool login = true)
	{
		Bare b = new Bare();
		// Added before connecting, so the Waits below service this peer and its status can change.
		bares.Add(b);
		b.Peer.Connect(PhotonClient.ServerAddress, "GameServer");
		Wait(() => b.Status == StatusCode.Connect);
		// Register and Login below are sent encrypted, so encryption must be in place first.
		b.Peer.EstablishEncryption();
		Wait(() => b.Status == StatusCode.EncryptionEstablished);
		// A refused registration, for example an e-mail or public name already in use, fails the
		// test here.
		Assert.Equal(0, Ask(b, OperationCode.Register, P(ParameterCode.Nm, name + "@x.org", ParameterCode.Pw, "secret", ParameterCode.PlayerName, name), true).ReturnCode);
		// The account now exists for the game to log into. The client is dropped and null is
		// returned, but it stays in bares.
		if (!login) { b.Peer.Disconnect(); return null; }
		// The login reply is not checked.
		Ask(b, OperationCode.Login, P(ParameterCode.Nm, name + "@x.org", ParameterCode.Pw, "secret"), true);
		return b;
	}

	/// <summary>Console lines; a lone word is a button that sends that method to the GUI object.</summary>
	protected void Gui(params string[] lines) { foreach (string l in lines) Do(l.Contains(' ') ? l : "send GUI " + l); }

	/// <summary>The message the player gets next.</summary>
	protected string Answer()
	{
		// Waits only for the confirm window, since Message is null for any other popup.
		Wait(() => Message != null);
		return Message;
	}

	/// <summary>
	/// The reply code is not checked, so a refused challenge goes unnoticed here.
	/// </summary>
	protected void Dare(Bare b, string name) { Ask(b, OperationCode.CreateChallenge, P(ParameterCode.PlayerName, name, ParameterCode.MapNumber, (byte)1)); }

	/// <summary>The game logs in (from the demo window or the login window) and its lobby fills.</summary>
	protected void LogIn(string name, string password = "secret")
	{
		if (Popup == "demo_window") Gui("GUIConfirmDemo");
		// Only lines written after this point count, so a second login in the same test does not
		// match an earlier welcome.
		int from = Engine.Transcript.Count;
		Gui("set edLoginName " + name + "@x.org", "set edLoginPass " + password, "GUILogin");
		Wait(() => Engine.Transcript.FindIndex(from, l => l.StartsWith("[text] newsStatusMsg0: Welcome, " + name)) >= 0);
	}

	/// <summary>The game challenges the player by name on map 1; the match loads, unless refused.</summary>
	protected void Challenge(string name, bool loads = true)
	{
		// The name is entered into the input field, confirmed with GUIInputOk, and then the game
		// is created.
		Gui("GUIShowNewGamePanel", "set newGameRadio2 true", "set inputEdit0 " + name);
		Gui("GUIInputOk", "GUICreateGame");
		// Pass loads as false when the server is expected to refuse, because then no match with a
		// second player ever appears.
		if (loads) Wait(() => lobby.game != null && lobby.game.player[1] != null);
	}

	/// <summary>Leaves the match from its menu, back to the lobby.</summary>
	protected void Exit()
	{
		Gui("GUIMenuExit");
		// Back in the lobby means the match is gone and the lobby container has slid back to
		// height 0.
		Wait(() => lobby.game == null && lobby.lobby_container.transform.localPosition.y == 0);
	}

	/// <summary>
	/// Null unless the popup is the confirm window, whose label then holds the message.
	/// </summary>
	protected string Message { get { return Popup == "confirm_window" ? Text("confirmLabel") : null; } }
	protected UIScrollList matchList { get { return lobby.matchList; } }
	protected string Status(int row) { return matchList.GetItem(row).transform.Find("text_status").GetComponent<SpriteText>().Text; }
}

public class OnlineTests : OnlineWorld
{
	[Fact]
	public void Register()
	{
		// Registers ann so that the form's public name ANN below is refused as already taken.
		Player("ann", false);
		Gui("GUIConfirmDemo", "GUIRegisterStart", "set edRegEmail bob@x", "GUIDoRegister");
		Assert.StartsWith("Please enter a valid e-mail", Message);
		// Each refusal opens a confirm window that GUIConfirmYes closes before the next field is
		// changed.
		Gui("GUIConfirmYes", "set edRegEmail bob@x.org", "set edRegPass abc", "GUIDoRegister");
		Assert.StartsWith("Please enter a password", Message);
		Gui("GUIConfirmYes", "set edRegPass secret", "set edRegPubName b b", "GUIDoRegister");
		Assert.StartsWith("Please enter a public name", Message);
		Gui("GUIConfirmYes", "set edRegPubName ANN", "GUIDoRegister");
		// The form shows a summary for confirmation. Only the GUIConfirmYes that follows sends the
		// registration.
		Assert.Contains("Public name: [#FF0000]ANN[#FFFFFF]\nE-Mail: [#FF0000]bob@x.org", Message);
		Gui("GUIConfirmYes");
		Assert.Equal("Registration failed: The public name ANN is already taken.", Answer());
		Gui("GUIConfirmYes", "set edRegPubName bob", "GUIDoRegister", "GUIConfirmYes");
		Assert.Equal("Registration Completed. You may now login.", Answer());
		Gui("GUIConfirmYes");
		Assert.Equal("login_window", Popup);
		LogIn("bob");
	}

	[Fact]
	public void LogInFillsTheLobby()
	{
		Player("ann", false);
		// bob challenges ann before she logs in, so her lobby opens with one match waiting for
		// her.
		Dare(Player("bob"), "ann");
		Gui("GUIConfirmDemo", "set edLoginName ann@x.org", "set edLoginPass wrong", "GUILogin");
		Assert.Equal("Wrong e-mail address or password.", Answer());
		Gui("GUIConfirmYes");
		Assert.Equal("login_window", Popup);

		// These flags make the next start fill in the saved login fields, which the new World at
		// the end checks.
		Do("set cRememberName 1", "set cRememberPass 1");
		LogIn("ann");
		Assert.Equal(new[] { "ann", "1500", "0" }, new[] { Text("profileFields0_value"), Text("profileFields2_value"), Text("profileFields3_value") });
		Assert.Equal("Welcome, ann. 2 players are online.", Text("newsStatusMsg0"));
		Assert.Equal("1 match waits for your move.", Text("newsStatusMsg1"));
		Assert.Equal(new[] { "ann", "1500", "bob", "1500" }, new[] { Text("top5Names0"), Text("top5Scores0"), Text("top5Names1"), Text("top5Scores1") });
		Assert.Equal("bob joined the game.", lobby.newsList.GetItem(0).Text);
		Assert.Equal("Waiting for you to accept", Status(0));
		Assert.True(lobby.connectionButtons[0].IsHidden() && !lobby.connectionButtons[1].IsHidden());

		// A second world built from the same prefs, as on a restart.
		new World(prefs); // the next start
		Assert.Equal(new[] { "ann@x.org", "secret" }, new[] { lobby.edLoginName.Text, lobby.edLoginPass.Text });
	}

	[Fact]
	public void RecoverAndChangePasswordThenReconnect()
	{
		Player("ann", false);
		Gui("GUIConfirmDemo", "GUIRecoverPw", "set inputEdit0 ann@x.org", "GUIInputOk");
		Assert.StartsWith("You should receive an e-mail", Answer());
		// The new password is taken from the server's log of the mail it would send.
		string mailed = Regex.Match(serverLog.ToString(), "mail to ann@x.org: your new password is (\\w+)").Groups[1].Value;
		Gui("GUIConfirmYes");
		LogIn("ann", mailed);

		Gui("GUIChangePassword", "set inputEdit0 " + mailed, "GUIInputOk", "set inputEdit0 fresh1", "GUIInputOk");
		Assert.Equal("Your password has been changed.", Answer());
		// The disconnect asks for confirmation, hence the second GUIConfirmYes.
		Gui("GUIConfirmYes", "GUIDoDisconnect", "GUIConfirmYes");
		Wait(() => !lobby.net.Connected && Popup == null);
		Assert.False(lobby.connectionButtons[0].IsHidden());
		Gui("GUIDoConnect");
		LogIn("ann", "fresh1");
	}

	[Fact]
	public void ChallengeAPlayer()
	{
		Player("ann", false);
		Bare bob = Player("bob");
		LogIn("ann");
		Dare(bob, "ann");
		Wait(() => matchList.Count == 1);
		Assert.Equal("Waiting for you to accept", Status(0));
		// With the match panel closed, a new challenge animates the indicator and plays the alert.
		Assert.True(lobby.matchesIndicator.IsAnimating() && lobby.alertSound.isPlaying);

		foreach (string bad in new[] { "ann", "bo" })
		{
			Gui("GUIShowNewGamePanel", "set newGameRadio2 true", "set inputEdit0 " + bad, "GUIInputOk");
			Assert.StartsWith("Invalid name.", Message);
			Gui("GUIConfirmYes");
		}
		Challenge("bob");
		GameController game = lobby.game;
		Wait(() => Text("turnText") == "Waiting for match to start.");
		Assert.Equal(new[] { 10, 10 }, new[] { game.player[0].mainBase.currHp, game.player[1].mainBase.currHp });
		// bob learns of the new match through a Challenge event carrying its match-list entry.
		Wait(() => "2,Match 2,1,0,ann,bob,1,1".Equals(bob.Got(EventCode.Challenge)?[ParameterCode.MatchList]));
	}

	[Fact]
	public void MatchListActions()
	{
		Player("ann", false);
		Bare bob = Player("bob");
		LogIn("ann");
		Challenge("bob");
		Exit();
		Dare(bob, "ann");
		Dare(bob, "ann");
		Gui("GUIShowContinuePanel"); // refreshes after a new challenge
		Wait(() => matchList.Count == 3);
		// Selects a row and joins the texts of match buttons 1 and 2, with a hidden button shown
		// as "-". For example, a challenge waiting on ann yields "decline,accept".
		Func<int, string> buttons = row =>
		{
			Do("set matchList " + row);
			return string.Join(",", Array.ConvertAll(lobby.matchButtons, b => b.IsHidden() ? "-" : b.Text), 1, 2);
		};
		Assert.Equal("decline,accept", buttons(0)); // what waits on ann comes first
		Assert.Equal("delete,load", buttons(2));

		Gui("set matchList 0", "GUIDeleteMatch", "GUIConfirmYes");
		Wait(() => matchList.Count == 2 && bob.Got(EventCode.NotifyMatchRemoved) != null);
		Assert.Equal("You declined the challenge of bob on Close Encounters.", Text("newsStatusMsg0"));
		// The icon of the decline line, taken while it is the newest line, so its colour can be
		// followed as newer lines push it down.
		int yellow = lobby.newsStatusIco[0].CurAnimIndex;
		Assert.Equal("2ann declined your challenge on Close Encounters.", bob.Got(EventCode.NotifyMatchRemoved)[ParameterCode.StatusMessages]);

		// ann accepts the other: the match loads, and back in the lobby it is her turn
		Gui("set matchList 0", "GUILoadMatch");
		Wait(() => lobby.game != null && lobby.game.player[1] != null);
		Exit();
		Assert.Equal("Your turn\nTurn 1", Status(0));
		Assert.Equal("give-up,load", buttons(0));

		Gui("set matchList 1", "GUIDeleteMatch", "GUIConfirmYes");
		// Match 1 was ann's own challenge to bob, so removing it reaches bob as a withdrawal.
		Wait(() => matchList.Count == 1 && "1".Equals(bob.Got(EventCode.NotifyMatchRemoved)[ParameterCode.MatchId]));
		Gui("set matchList 0", "GUIDeleteMatch", "GUIConfirmYes");
		Wait(() => matchList.Count == 0 && bob.Got(EventCode.UpdateStatusScore) != null);
		// Giving up moves ann from 1500 to 1484, while bob's score becomes 1516.
		Assert.Equal(new[] { "1484", "1" }, new[] { Text("profileFields2_value"), Text("profileFields6_value") });
		Assert.Equal("You gave up the match against bob on Close Encounters.", Text("newsStatusMsg0"));
		Assert.Equal("You withdrew your challenge to bob on Close Encounters.", Text("newsStatusMsg1"));
		// each line keeps its colour as it moves down
		Assert.Equal(new[] { false, true, true }, Array.ConvertAll(new[] { 0, 1, 2 }, i => lobby.newsStatusIco[i].CurAnimIndex == yellow));
		Assert.Equal("1516,1,0,0,0", bob.Got(EventCode.UpdateStatusScore)[ParameterCode.PlayerScore]);
	}

	[Fact]
	public void PhotonClientHandsOnRepliesAndLinkChanges()
	{
		Player("ann", false);
		// A client of its own, separate from the lobby's connection.
		PhotonClient net = new GameObject("net").AddComponent<PhotonClient>();
		List<string> seen = new();
		PhotonClient.OnResponse once = null;
		// This handler unsubscribes itself on its first call, so "once" appears a single time.
		once = (op, code, res) => { seen.Add("once"); net.Unsubscribe(once, null); };
		net.Subscribe(once, null);
		// The throwing handler is logged as an error ("handler of Connect failed") while the later
		// handlers still receive the same status.
		net.Subscribe((op, code, res) => throw new InvalidOperationException(), null);
		net.Subscribe((op, code, res) => seen.Add(op + " " + code), (ev, res) => seen.Add(ev.ToString()));
		// Waits until the newest entry in seen equals the given text.
		Action<string> until = what => Wait(() => seen.Count > 0 && seen[seen.Count - 1] == what);
		// Sending before any connection returns false.
		Assert.False(net.Send(OperationCode.News));

		string live = PhotonClient.ServerAddress;
		// Nothing listens on port 1, so the connect fails and the link reports a disconnect.
		PhotonClient.ServerAddress = "127.0.0.1:1"; // nothing listens there
		net.Connect();
		until("Disconnected ERROR");
		Assert.Equal(new[] { "once", "Connect ERROR", "Disconnected ERROR" }, seen);
		Assert.Contains(Engine.Errors, e => e.Contains("handler of Connect failed"));

		PhotonClient.ServerAddress = live;
		net.Connect();
		until("Connect OK");
		// An encrypted send before EstablishEncryption returns false.
		Assert.False(net.Send(OperationCode.Login, ChannelCode.System, P(ParameterCode.Nm, "ann@x.org"), true));
		net.EstablishEncryption();
		until("EstablishEncryption OK");
		net.Send(OperationCode.Login, ChannelCode.System, P(ParameterCode.Nm, "ann@x.org", ParameterCode.Pw, "secret"), true);
		until("Login OK");
		net.Disconnect();
		until("Disconnected OK");
		net.Connect();
		until("Connect OK");
		server.Stop();
		until("Disconnected ERROR");
		// Dispose fails on any recorded error, and this test caused some on purpose.
		Engine.Errors.Clear();
	}

	[Fact]
	public void AnOutdatedClientStopsAtTheVersionCheck()
	{
		Player("ann", false);
		string version = Data.GAME_VERSION;
		// A static value, restored in finally so later tests see the real version.
		Data.GAME_VERSION = "202";
		try
		{
			Gui("GUIConfirmDemo", "set edLoginName ann@x.org", "set edLoginPass secret", "GUILogin");
			Assert.StartsWith("Error: You need to the latest game client to use", Answer());
			Gui("GUIConfirmYes");
			Assert.Null(Popup);
			// The version check stops the client before any login reaches the server.
			Assert.DoesNotContain("logged in", serverLog.ToString());
		}
		finally { Data.GAME_VERSION = version; }
	}

	[Fact]
	public void RefusalsReachThePlayer()
	{
		Player("ann", false);
		// Recovery for an unregistered e-mail is refused.
		Gui("GUIConfirmDemo", "GUIRecoverPw", "set inputEdit0 zed@x.org", "GUIInputOk");
		Assert.StartsWith("An error occured.", Answer());
		Gui("GUIConfirmYes");
		Assert.Equal("login_window", Popup);
		LogIn("ann");
		Gui("GUIChangePassword", "set inputEdit0 nope", "GUIInputOk", "set inputEdit0 fresh1", "GUIInputOk");
		Assert.Equal("Error. Failed to change your password.", Answer());
		Gui("GUIConfirmYes");
		// With loads false, the wait for a loaded match is skipped, since the server refuses this
		// challenge.
		Challenge("zed", false);
		Assert.Equal("Player zed not found.", Answer());
		// One more second confirms that no match opens after the refusal.
		Do("wait 1");
		Assert.Null(lobby.game);
	}

	[Fact]
	public void TheAlertAndTheRefreshWaitTheirTurn()
	{
		Player("ann", false);
		Bare bob = Player("bob");
		LogIn("ann");
		Gui("GUIShowContinuePanel");
		Dare(bob, "ann");
		Wait(() => matchList.Count == 1);
		// With the panel open, the new challenge raises neither the indicator nor the alert.
		Assert.False(lobby.matchesIndicator.IsAnimating() || lobby.alertSound.isPlaying); // the panel is open
		IUIListObject row = matchList.GetItem(0);
		// After waiting 11, the refresh is accepted and rebuilds the list, so row 0 becomes a new
		// object.
		Gui("wait 11", "GUIRefreshMatches");
		Wait(() => matchList.Count == 1 && matchList.GetItem(0) != row);
		row = matchList.GetItem(0);
		// A refresh right after the last one is ignored, so row 0 stays the same object.
		Gui("GUIRefreshMatches", "wait 1"); // too soon after the last
		Assert.Same(row, matchList.GetItem(0));
	}
}
