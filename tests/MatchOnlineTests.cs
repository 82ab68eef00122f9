// Issue 7, a match online: the game (ann) plays against a bare second client (bob) through the
// server stand-in, which keeps each match from the commands it relays.
extern alias server;
using System.Collections.Generic;
using System.Linq;
using Battlemass.Common;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

public class MatchOnlineTests : OnlineWorld
{
	const string YourBuild = "[#0080ff]Your[#FFFFFF] Build Phase.";
	const string Lost = "The game lost sync with the server. Please reload the match.";
	Bare bob;
	GameController game { get { return lobby.game; } }

	/// <summary>bob challenges ann on map 1 and has the match open; ann accepts it, so she is player 2 and moves first.</summary>
	void Accepted(bool specialTiles = false)
	{
		Player("ann", false);
		bob = Player("bob");
		LogIn("ann");
		Bob(OperationCode.CreateChallenge, ParameterCode.PlayerName, "ann", ParameterCode.MapNumber, (byte)1, ParameterCode.AllowSpecialTiles, specialTiles);
		Load();
		Assert.Equal(YourBuild, Text("turnText")); // her empty combat and harvest phases ended through the server
	}

	/// <summary>ann loads the first match of her list.</summary>
	void Load()
	{
		Gui("GUIShowContinuePanel");
		Wait(() => matchList.Count > 0);
		Gui("set matchList 0", "GUILoadMatch");
		Settle();
	}

	/// <summary>Until ann is back in the lobby, the match closed.</summary>
	bool InLobby() { return game == null && Popup == null && lobby.lobby_container.transform.localPosition.y == 0; }

	/// <summary>Until ann's game waits for her input, and its camera has come to rest.</summary>
	void Settle()
	{
		Wait(() => game != null && game.GameState == GameController.State.running && game.allowInput);
		Do("wait 1");
	}

	/// <summary>A bare player sends an operation, which the server must accept.</summary>
	Dictionary<byte, object> Send(Bare who, OperationCode op, params object[] kv)
	{
		OperationResponse r = Ask(who, op, P(kv));
		Assert.True(r.ReturnCode == 0, r.DebugMessage);
		return r.Parameters;
	}

	Dictionary<byte, object> Bob(OperationCode op, params object[] kv) { return Send(bob, op, kv); }

	/// <summary>A unit built by the unit builder names (0, the main base), as the game sends it.</summary>
	void Build(Bare who, string tile, byte id, int builder = 0)
	{
		Send(who, OperationCode.GameBuildCommand, ParameterCode.TileIdent, tile, ParameterCode.UnitId, id, ParameterCode.UnitIdent, builder, ParameterCode.CommandHelper, builder > 0);
	}

	void BobBuilds(string tile, byte id, int builder = 0) { Build(bob, tile, id, builder); }

	/// <summary>A bare player ends his phases and his turn.</summary>
	void EndTurn(Bare who)
	{
		while (Ask(who, OperationCode.GameNextPhase, P()).ReturnCode == 0) { }
		Send(who, OperationCode.GameEndTurn);
	}

	/// <summary>bob ends his turn; ann's board, if open, takes it.</summary>
	void BobEnds(bool settle = true)
	{
		EndTurn(bob);
		if (!settle || game == null) return;
		Wait(() => game.turnNumber % 2 == 1); // ann moves at odd turns
		Settle();
	}

	/// <summary>ann presses the phase button until her turn is over.</summary>
	void AnnEnds()
	{
		int turn = game.turnNumber;
		while (game.turnNumber == turn)
		{
			Gui("OnPhaseButton");
			Settle();
		}
	}

	Unit U(int ident) { return game.player[0].FindUnit(ident) ?? game.player[1].FindUnit(ident); }
	NavNode Tile(string ident) { return game.mapData.navMesh.FindNode(ident); }
	int Count(EventCode code) { return bob.Events.Count(e => e.Code == (byte)code); }

	/// <summary>bob's nth event of that code, its values in key order.</summary>
	string E(EventCode code, int n = 1)
	{
		Wait(() => Count(code) >= n);
		return string.Join(",", bob.Events.Where(e => e.Code == (byte)code).ElementAt(n - 1).Parameters.OrderBy(kv => kv.Key).Select(kv => kv.Value));
	}

	[Fact]
	public void AcceptAChallenge()
	{
		Player("ann", false);
		bob = Player("bob");
		LogIn("ann");
		Challenge("bob");
		HUD hud = game.hud;
		Wait(() => Text("turnText") == "Waiting for match to start.");
		Assert.True(hud.menuButtons[2].IsHidden() && hud.menuButtons[3].IsHidden());

		Bob(OperationCode.JoinGameRoom, ParameterCode.MatchId, "1");
		Assert.Equal("1,1,1,0,1,2,ann,bob,5,5,10,10", Bob(OperationCode.DownloadMatch)[ParameterCode.MatchBasic]);
		Wait(() => !hud.menuButtons[2].IsHidden() && !hud.menuButtons[3].IsHidden());
		Assert.Equal("[#ff4c00]Opponent's[#FFFFFF] Combat Phase.", Text("turnText"));
		Bob(OperationCode.GameNextPhase); // bob, player 2, moves first
		Wait(() => Text("turnText") == "[#ff4c00]Opponent's[#FFFFFF] Harvest Phase.");
		Assert.Equal("1", E(EventCode.GameNextPhase));
	}

	[Fact]
	public void TheGamesTurnGoesThroughTheServer()
	{
		Accepted();
		Wait(() => Count(EventCode.GameNextPhase) == 2);
		int from = Engine.Transcript.Count;
		Do("click navpoint106", "set buildButtons0 true"); // an engineer waits for its ident
		Settle();
		Assert.Equal(1, U(3).id);
		Assert.Equal("106,3,0,1,1", E(EventCode.GameBuildCommand)); // tile, ident, builder, id, owner
		Assert.Contains(Engine.Transcript.Skip(from), l => l.EndsWith("turnText: Please wait ..."));
		Assert.Equal(YourBuild, Text("turnText"));
		AnnEnds();
		Assert.Equal("2,0,6,0,;3:106", E(EventCode.GameEndTurn)); // turn, to move, both edon, sync
		Assert.Equal("[#ff4c00]Opponent's[#FFFFFF] Combat Phase.", Text("turnText"));

		BobEnds();
		Do("click navpoint105");
		Assert.Equal("105,3", E(EventCode.GameMoveCommand));
		Settle();
		Gui("OnPhaseButton");
		Wait(() => game.phase == Phase.Build && game.allowInput);
		Do("key Space", "click navpoint124", "send GUI GUIEngyBuildHarvester"); // so does a harvester
		Settle();
		Assert.Equal("124,4,3,3,1", E(EventCode.GameBuildCommand, 2));
		Assert.Null(U(3));
		AnnEnds();
		BobEnds();

		Wait(() => game.phase == Phase.Harvest && game.selectedUnit == U(4));
		Do("click navpoint125");
		Assert.Equal("125,4", E(EventCode.GameHarvestCommand));
		Wait(() => game.phase == Phase.Build && game.allowInput);
		Assert.Equal(3, game.localPlayer.edon);
		AnnEnds();
		Assert.Equal("6,0,8,3,;4:124", E(EventCode.GameEndTurn, 5));
	}

	[Fact]
	public void TheOtherPlayersTurnShowsOnTheBoard()
	{
		Accepted();
		Do("click navpoint106", "set buildButtons1 true"); // ann's ant, 3
		AnnEnds();
		BobBuilds("87", 4); // an ant, 4, beside ann's
		BobBuilds("83", 1); // an engineer, 5, that builds a harvester, 6
		BobBuilds("84", 3, 5);
		BobEnds();
		Assert.Equal(new[] { "87", "84" }, new[] { U(4).node.Ident, U(6).node.Ident });
		Assert.True(U(4).owner == game.player[0] && U(5) == null && game.player[0].edon == 0);
		AnnEnds();

		Bob(OperationCode.GameAttackCommand, ParameterCode.UnitIdent, 4, ParameterCode.Unit2Ident, 3, ParameterCode.CommandHelper, (byte)1);
		Bob(OperationCode.GameMoveCommand, ParameterCode.TileIdent, "68", ParameterCode.UnitIdent, 4, ParameterCode.CommandHelper, (byte)1);
		Bob(OperationCode.GameHarvestCommand, ParameterCode.TileIdent, "65", ParameterCode.UnitIdent, 6);
		Wait(() => U(3).currHp == 3 && U(4).node.Ident == "68" && Tile("65").HP == 3);
		Exit();
		Assert.Equal("Opponent's turn\nTurn 4", Status(0));
		BobEnds();
		Wait(() => Status(0) == "Your turn\nTurn 5");
	}

	[Fact]
	public void TheSyncCheckAtTheEndOfATurn()
	{
		Accepted();
		AnnEnds();
		BobBuilds("87", 4);
		BobEnds(); // "3:87;" is true
		Assert.Null(Message);
		AnnEnds();
		Bob(OperationCode.GameMoveCommand, ParameterCode.TileIdent, "20", ParameterCode.UnitIdent, 3, ParameterCode.CommandHelper, (byte)4);
		Wait(() => Engine.Errors.Count == 1); // out of the ant's reach on ann's board
		BobEnds(false);
		Assert.Equal(Lost, Answer());
		Engine.Errors.Clear();
		Gui("GUIConfirmYes");
		Wait(InLobby);
		Load();
		Assert.Equal("20", U(3).node.Ident);
	}

	/// <summary>What ann's board holds: units, tiles, special tiles, edon, turn and phase.</summary>
	string Board()
	{
		List<string> s = new();
		foreach (Player p in game.player)
		{
			s.Add(p.name + " " + p.edon);
			foreach (Unit u in p.units) s.Add(string.Join(",", u.ident, u.id, u.node?.Ident, u.currHp, u.currMoves, u.didAttack, u.carrier?.ident));
		}
		foreach (NavNode n in game.mapData.navMesh.Nodes)
		{
			if (n.tileType != NavNode.TileType.normal) continue;
			if (n.HP < 4) s.Add(n.Ident + ":" + n.HP);
			else if (n.edon_value > 1) s.Add(n.Ident + "*");
		}
		s.Add(game.turnNumber + "," + game.playerTurn + "," + game.phase);
		return string.Join(";", s);
	}

	[Fact]
	public void LeaveAMatchAndLoadItAgain()
	{
		Accepted(true);
		Do("click navpoint106", "set buildButtons0 true"); // engineer 3
		Settle();
		AnnEnds();
		BobBuilds("87", 9); // a carrier, 4, and an ant, 5, under it
		BobBuilds("87", 4);
		BobEnds();
		Gui("OnPhaseButton"); // her engineer stays
		Wait(() => game.phase == Phase.Build && game.allowInput);
		Do("key Space", "click navpoint105", "send GUI GUIEngyBuildHarvester"); // harvester 6
		Settle();
		AnnEnds();
		Bob(OperationCode.GameCarrierCommand, ParameterCode.UnitIdent, 5, ParameterCode.Unit2Ident, 4);
		Bob(OperationCode.GameAttackCommand, ParameterCode.UnitIdent, 4, ParameterCode.Unit2Ident, 6, ParameterCode.CommandHelper, (byte)1);
		BobEnds();
		Wait(() => U(6).currHp == 4 && U(5).carrier == U(4));
		Do("click navpoint86");
		Wait(() => game.phase == Phase.Build && game.allowInput);

		string board = Board();
		Assert.Contains("5,4,,4,4,False,4", board); // carried
		Assert.Contains("86:3", board);
		Assert.Contains("*", board); // special tiles
		Exit();
		Load();
		Assert.Equal(board, Board());
	}

	[Fact]
	public void ADrawEitherWay()
	{
		Accepted();
		Gui("GUIMenuDraw", "GUIConfirmYes");
		Assert.Equal("1", E(EventCode.RequestDraw));
		Wait(InLobby);
		Bob(OperationCode.ConfirmDraw, ParameterCode.MatchId, "1");
		Wait(() => matchList.Count == 0 && Text("profileFields5_value") == "1");
		Assert.Equal("The match against bob on Close Encounters ended in a draw.", Text("newsStatusMsg0"));
		Assert.Equal("1500,0,0,1,0,2The match against ann on Close Encounters ended in a draw.,1", E(EventCode.ConfirmDraw));

		Bob(OperationCode.CreateChallenge, ParameterCode.PlayerName, "ann", ParameterCode.MapNumber, (byte)1);
		Load();
		Bob(OperationCode.RequestDraw, ParameterCode.MatchId, "2");
		Assert.Equal("Your opponent requested a draw. Do you accept?", Answer());
		Gui("GUIConfirmYes");
		Wait(() => Count(EventCode.ConfirmDraw) == 2 && Text("profileFields5_value") == "2");
		Assert.Equal(0, matchList.Count);
	}

	[Fact]
	public void GiveUpFromTheMenu()
	{
		Accepted();
		Gui("GUIMenuGiveUp", "GUIConfirmYes");
		Assert.Equal("1,1", E(EventCode.NotifyMatchRemoved)); // the other side wins
		Assert.Equal("1516,1,0,0,0,1ann gave up. You won the match on Close Encounters.", E(EventCode.UpdateStatusScore));
		Wait(() => InLobby() && Text("profileFields6_value") == "1");

		Bob(OperationCode.CreateChallenge, ParameterCode.PlayerName, "ann", ParameterCode.MapNumber, (byte)1);
		Load();
		Bob(OperationCode.RemoveMatch, ParameterCode.MatchId, "2");
		Wait(() => Popup == "endgame_window");
		Assert.Equal("You've won the match.", Text("endMessage"));
		Assert.Equal("bob gave up. You won the match on Close Encounters.", Text("newsStatusMsg0"));
	}

	[Fact]
	public void DestroyingTheBaseEndsTheMatch()
	{
		BasesOf(1, () => Accepted()); // that fall at the first hit
		Do("click navpoint88", "set buildButtons1 true"); // an ant
		AnnEnds();
		BobEnds();
		Do("click navpoint47"); // round the wall
		Settle();
		AnnEnds();
		BobEnds();
		Do("click navpoint83");
		Settle();
		Do("click navpoint82", "click navpoint82");
		Assert.Equal("1484,0,1,0,0,0ann destroyed your base. You lost the match on Close Encounters.,3,-1,2", E(EventCode.GameAttackCommand));
		Wait(() => Popup == "endgame_window");
		Assert.Equal("You've won the match.", Text("endMessage"));
		Assert.Equal(new[] { "1516", "1" }, new[] { Text("profileFields2_value"), Text("profileFields3_value") });
		Gui("GUIEndGameConfirm");
		Wait(InLobby);
		Assert.Equal(0, matchList.Count);
	}

	[Fact]
	public void ADeletedMatchOrALostLink()
	{
		Player("ann", false);
		bob = Player("bob");
		LogIn("ann");
		Challenge("bob");
		Bob(OperationCode.RemoveMatch, ParameterCode.MatchId, "1"); // bob declines
		Assert.Equal("The match was deleted or declined.", Answer());
		Gui("GUIConfirmYes");
		Wait(InLobby);

		Challenge("bob");
		server.Stop();
		Wait(() => Message == "Disconnected from server.");
		Gui("GUIConfirmYes");
		Wait(InLobby);
	}

	/// <summary>Matches the server makes while this runs have main bases of that HP.</summary>
	static void BasesOf(byte hp, System.Action run)
	{
		byte[] startHP = server::Battlemass.Common.Data.StartHP;
		byte full = startHP[2];
		startHP[2] = hp;
		try { run(); }
		finally { startHP[2] = full; }
	}

	[Fact]
	public void TheLoserLearnsItInTheMatchOrInTheLobby()
	{
		Player("ann", false);
		bob = Player("bob");
		LogIn("ann");
		BasesOf(1, () =>
		{
			foreach (string match in new[] { "1", "2" })
			{
				Challenge("bob"); // ann is player 1, her base on navpoint82
				if (match == "2") Exit();
				Bob(OperationCode.JoinGameRoom, ParameterCode.MatchId, match);
				BobBuilds("83", 4);
				Bob(OperationCode.GameAttackCommand, ParameterCode.UnitIdent, 3, ParameterCode.Unit2Ident, -1, ParameterCode.CommandHelper, (byte)1);
				if (match == "2") break;
				Wait(() => Popup == "endgame_window");
				Assert.Equal("You've lost the match.", Text("endMessage"));
				Gui("GUIEndGameConfirm");
				Wait(InLobby);
			}
		});
		Wait(() => matchList.Count == 0 && Text("profileFields4_value") == "2");
		Assert.Equal("bob destroyed your base. You lost the match on Close Encounters.", Text("newsStatusMsg0"));
		Assert.Equal("1531,2,0,0,0,1You destroyed the base of ann and won the match on Close Encounters.", E(EventCode.UpdateStatusScore, 2));
	}

	[Fact]
	public void EveryMissileOfASalvoFliesBeforeTheHitLands()
	{
		Player("ann", false);
		bob = Player("bob");
		LogIn("ann");
		Gui("GUIShowSettingsPanel", "set fastWeaponsOption 1");
		Challenge("bob"); // ann is player 1, her base on navpoint82
		Bob(OperationCode.JoinGameRoom, ParameterCode.MatchId, "1");
		BobBuilds("83", 8); // bob's game is no demo
		Wait(() => game.player[1].FindUnit(3) != null);
		Bob(OperationCode.GameAttackCommand, ParameterCode.UnitIdent, 3, ParameterCode.Unit2Ident, -1, ParameterCode.CommandHelper, (byte)2);
		HashSet<GameObject> missiles = new HashSet<GameObject>();
		Wait(() => { missiles.Add(Engine.Find("missileFab(Clone)")); return game.player[0].mainBase.currHp < 10; });
		Assert.Equal(2, missiles.Count(m => (object)m != null));
	}

	[Fact]
	public void TheServerKeepsEdonAndTiles()
	{
		bob = Player("bob");
		Bare carl = Player("carl");
		Bob(OperationCode.CreateChallenge, ParameterCode.PlayerName, "carl", ParameterCode.MapNumber, (byte)1, ParameterCode.AllowSpecialTiles, true);
		Send(carl, OperationCode.JoinGameRoom, ParameterCode.MatchId, "1"); // carl, player 2, moves first
		string s = ((string)Bob(OperationCode.DownloadMatch)[ParameterCode.SpecialTiles]).Split(',')[0];
		Build(carl, "106", 1); // engineer 3, all 5 edon
		Assert.Equal(1, Ask(carl, OperationCode.GameBuildCommand, P(ParameterCode.TileIdent, "108", ParameterCode.UnitId, (byte)4)).ReturnCode);
		Build(carl, "105", 3, 3); // harvester 4: the engineer is used up
		EndTurn(carl);
		Assert.Equal("It is not your turn.", Ask(carl, OperationCode.GameEndTurn, P()).DebugMessage);
		EndTurn(bob);
		Send(carl, OperationCode.GameHarvestCommand, ParameterCode.TileIdent, s, ParameterCode.UnitIdent, 4); // a special tile: 2 edon
		Assert.Equal(1, Ask(carl, OperationCode.GameHarvestCommand, P(ParameterCode.TileIdent, "1", ParameterCode.UnitIdent, 4)).ReturnCode);
		Build(carl, s, 4); // an ant, 5, on the harvested tile
		Dictionary<byte, object> m = Bob(OperationCode.DownloadMatch);
		Assert.Equal("1,3,1,0,1,2,bob,carl,6,2,10,10", m[ParameterCode.MatchBasic]);
		Assert.Equal("4,3,1,105,5,0,1,0;5,4,1," + s + ",4,4,0,0", m[ParameterCode.MatchUnits]);
		for (int hp = 3; hp > 0; hp--)
		{
			Assert.Equal(s + ":" + hp, Bob(OperationCode.DownloadMatch)[ParameterCode.MatchTiles]);
			EndTurn(hp == 2 ? bob : carl);
		}
		Assert.Equal(s + ":0", Bob(OperationCode.DownloadMatch)[ParameterCode.MatchTiles]);
		Assert.Equal("6,0,8,3,;4:105", E(EventCode.GameEndTurn, 5)); // the ant fell with its tile
	}

	[Fact]
	public void ARemovalOfAnotherMatchLeavesTheOpenOneAlone()
	{
		Accepted();
		Bare carl = Player("carl");
		Send(carl, OperationCode.CreateChallenge, ParameterCode.PlayerName, "ann", ParameterCode.MapNumber, (byte)1);
		Wait(() => matchList.Count == 2);
		Send(carl, OperationCode.RemoveMatch, ParameterCode.MatchId, "2"); // withdrawn
		Wait(() => matchList.Count == 1);
		Assert.True(Message == null && !game.match_was_deleted);

		Bob(OperationCode.CreateChallenge, ParameterCode.PlayerName, "carl", ParameterCode.MapNumber, (byte)1); // bob's open match is now 3
		AnnEnds();
		Assert.Equal(0, Count(EventCode.GameEndTurn)); // match 1's events only reach who has it open
		Assert.Equal("It is not your turn.", Ask(bob, OperationCode.GameEndTurn, P()).DebugMessage);
		Bob(OperationCode.JoinGameRoom, ParameterCode.MatchId, "1");
		BobEnds();
		Assert.Equal(3, game.turnNumber);
	}
}
