// Issue 4: the computer plays red against the player, or both sides.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AITests
{
	static World Start(bool aiVsAi)
	{
		World w = new World();
		w.Do("send GUI GUIConfirmDemo", "send GUI GUIShowNewGamePanel", "send GUI GUICreateGame");
		// the lobby has no button for it; the load that GUICreateGame started reads the type later
		if (aiVsAi) Game.Instance.gameType = Game.GameType.AI_VS_AI;
		w.Do("wait 2");
		return w;
	}

	static GameController G(World w) { return w.Get<GameController>("GameController"); }
	static NavNode Node(World w, int n) { return w.Get<NavNode>("navpoint" + n); }
	static Unit Put(World w, int side, int id, int node) { return G(w).SpawnUnit(G(w).player[side], (byte)id, null, 0, -1, -1, 0, null, Node(w, node), false); }

	/// <summary>Ends the player's turn and lets the computer play its own.</summary>
	static void Pass(World w)
	{
		while (G(w).playerTurn == 0) w.Do("send GUI OnPhaseButton");
		w.Until(() => G(w).playerTurn == 0, 60);
	}

	[Fact]
	public void ComputerPlaysItsTurnsOneActionAtATime()
	{
		using (World w = Start(false))
		{
			GameController g = G(w);
			Player red = g.player[1];
			// it begins: an engineer, which builds a harvester at once
			w.Until(() => g.playerTurn == 0);
			Assert.Equal(new[] { 2, 3 }, red.units.Select(u => u.id));
			Assert.Equal(0, red.edon);
			int busiest = 0;
			for (int i = 0; i < 5; i++)
			{
				w.Do("send GUI OnPhaseButton");
				w.Until(() =>
				{
					busiest = Mathf.Max(busiest, red.units.Count(u => u.GetComponent<iTween>() != null || u.weaponFX != null && u.weaponFX.gameObject.active));
					return g.playerTurn == 0;
				}, 60);
			}
			Assert.Equal(1, busiest);
			// the base stands out of reach of red's own tiles: its units walked up to hit it
			Assert.True(g.player[0].mainBase.currHp < 10);
			Assert.Contains(w.Get<NavMesh>("NavMesh").Nodes, n => n.tileArt != null && n.HP < 4);
			Assert.True(red.units.Count(u => u.kind == Game.UnitKind.Combat) > 2);
			foreach (string p in new[] { "Combat", "Harvest", "Build" }) Assert.True(w.Printed("[#ff4c00]Opponent's[#FFFFFF] " + p + " Phase."));
			Assert.Equal("[#0080ff]Your[#FFFFFF] Build Phase.", w.Text("turnText"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void ComputerAgainstComputerPlaysToTheEnd()
	{
		using (World w = Start(true))
		{
			GameController g = G(w);
			// a short match: the first hit on a base ends it
			g.player[0].mainBase.currHp = g.player[1].mainBase.currHp = 1;
			w.Until(() => w.Popup == "endgame_window", 300);
			Assert.True(g.turnNumber > 4);
			Assert.Equal(g.player[1].mainBase == null ? "Blue AI Player won" : "Red AI Player won", w.Text("endMessage"));
			Assert.False(w.Printed("turnButtons: end_"));
		}
	}

	[Fact]
	public void HitsTheBaseBeforeAWeakerUnitAndWins()
	{
		using (World w = Start(false))
		{
			GameController g = G(w);
			w.Until(() => g.playerTurn == 0);
			g.player[0].mainBase.currHp = 2;
			Unit ant = Put(w, 0, 4, 83);
			ant.currHp = 1;
			Put(w, 1, 5, 84);
			while (g.playerTurn == 0) w.Do("send GUI OnPhaseButton");
			w.Until(() => w.Popup == "endgame_window", 30);
			Assert.Null(g.player[0].mainBase);
			Assert.Equal(1, ant.currHp);
			Assert.Equal("You've lost the match.", w.Text("endMessage"));
		}
	}

	[Fact]
	public void WalksToTheNearestEnemyUntilInRangeAndAvoidsHarvestedTiles()
	{
		using (World w = Start(false))
		{
			GameController g = G(w);
			w.Until(() => g.playerTurn == 0);
			// a rocket launcher (2 moves, range 3) four tiles from an ant, five from a tank
			Unit ant = Put(w, 0, 4, 171);
			Put(w, 0, 5, 180);
			Unit rocket = Put(w, 1, 7, 175);
			Pass(w);
			Assert.Equal("174", rocket.node.Ident);
			Assert.Equal(2, ant.currHp);
			// the tile in range sinks when harvested: it goes one further
			Unit rocket2 = Put(w, 1, 7, 36);
			Node(w, 35).HarvestTheTile();
			Put(w, 0, 4, 32);
			Pass(w);
			Assert.Equal("34", rocket2.node.Ident);
		}
	}

	[Fact]
	public void HarvestsTheSpecialTileFirst()
	{
		using (World w = Start(false))
		{
			GameController g = G(w);
			Player red = g.player[1];
			w.Until(() => g.playerTurn == 0);
			Unit h = red.units.First(u => u.kind == Game.UnitKind.Building_Harvest);
			NavNode[] tiles = g.mapData.navMesh.Nodes.Where(n => n.CanHarvest() && h.node.IsInRange(n, h.range)).ToArray();
			foreach (NavNode n in tiles) n.edon_value = 1;
			// the last tile next to the harvester, which is otherwise kept to build on
			NavNode special = tiles.Last(n => h.node.IsNeighbour(n));
			special.edon_value = 2;
			w.Do("send GUI OnPhaseButton");
			w.Until(() => g.playerTurn == 1 && g.phase == Battlemass.Common.Phase.Build, 30);
			Assert.Equal(3, special.HP);
			Assert.Equal(3, red.edon);
		}
	}

	[Fact]
	public void EngineerBuildsWhereTilesAreFullThenTheDearestUnitButNoDemoLockedOne()
	{
		using (World w = Start(false))
		{
			GameController g = G(w);
			Player red = g.player[1];
			w.Until(() => g.playerTurn == 0);
			Unit engy = Put(w, 1, 1, 32);
			float x = engy.transform.position.x;
			foreach (NavNode n in g.mapData.navMesh.Nodes) if (n.transform.position.x < x && engy.node.IsInRange(n, 4)) n.HarvestTheTile();
			w.Do("send GUI OnPhaseButton");
			w.Until(() => g.playerTurn == 1 && g.phase == Battlemass.Common.Phase.Build, 30);
			// a Plasma Silo costs 4 too and comes first in the list
			red.edon = 4;
			w.Until(() => g.playerTurn == 0, 30);
			Assert.Equal(new[] { 2, 3, 3, 9 }, red.units.Select(u => u.id));
			Assert.True(red.units[2].transform.position.x > x);
			Assert.Equal(0, red.edon);
			Assert.Contains(red.units, b => b.type == Game.UnitType.Building && b.node.IsNeighbour(red.units[3].node));
		}
	}

	[Fact]
	public void FullTilesInReachCountOnceFromAnyBranch()
	{
		using (World w = Start(false))
		{
			NavNode from = Node(w, 63);
			HashSet<NavNode> reach = new HashSet<NavNode> { from };
			IEnumerable<NavNode> ring = reach.ToList();
			for (int d = 0; d < 3; d++) ring = ring.SelectMany(n => n.nodeLinks).Where(n => n != null && reach.Add(n)).ToList();
			from.ResetDepthTouched(3);
			Assert.Equal(reach.Count(n => n.tileType == NavNode.TileType.normal && n.HP == 4), from.CountHarvestNeighbours(3));
		}
	}
}
