// Issue 3: a match at one desk (hot seat) on map 1, each job through the console, then the rules
// those jobs rest on: paths, shown tiles, building, attacks, carrying and harvesting.
using System.Linq;
using Battlemass.Common;
using UnityEngine;
using Xunit;

/// <summary>A hot-seat game on map 1 without special tiles; blue base navpoint82, red 107.</summary>
public static class HotSeat
{
	/// <summary>Ends the turn from the build phase and lets the next player continue.</summary>
	public static readonly string[] End = { "send GUI OnPhaseButton", "send GUI GUIConfirmYes", "wait 1" };

	/// <summary>From the lobby's new game panel; with redDone, red's first turn is ended too.</summary>
	public static GameController Start(World w, bool redDone = true)
	{
		// Opens the new game panel, sets the second mode radio and the first option to 1, creates
		// the game and waits two seconds for the match to load.
		w.Do("send GUI GUIShowNewGamePanel", "set newGameRadio1 true", "set newGameOptions0 1", "send GUI GUICreateGame", "wait 2");
		// Ends red's first build phase unless redDone is false, so callers start either in blue's
		// turn or still in red's.
		if (redDone) w.Do(End);
		// The controller is read from the lobby only after the waits, once the match has loaded.
		return w.lobby.game;
	}

	/// <summary>
	/// Finds the scene object "navpoint" plus i and returns its NavNode.
	/// </summary>
	public static NavNode N(int i) { return Engine.Find("navpoint" + i).GetComponent<NavNode>(); }

	/// <summary>A unit of player 0 (blue) or 1 (red) put on the tile, as a loaded match does.</summary>
	public static Unit Put(GameController g, int player, int id, int tile, int hp = -1)
	{
		// The id is cast to byte, so ids above 255 would wrap. hp is passed through unchanged,
		// with a default of -1.
		return g.SpawnUnit(g.player[player], (byte)id, null, 0, hp, -1, 0, null, N(tile), false);
	}
}

/// <summary>
/// Each test builds its own World through Desk inside a using block, so the world is disposed even
/// when an assertion fails.
/// </summary>
public class HotSeatTests
{
	static NavNode N(int i) { return HotSeat.N(i); }
	static Unit Put(GameController g, int player, int id, int tile, int hp = -1) { return HotSeat.Put(g, player, id, tile, hp); }

	/// <summary>
	/// Confirms the demo popup first, because the new game panel is reached from the lobby behind
	/// it.
	/// </summary>
	static World Desk(out GameController g, bool redDone = true)
	{
		World w = new World();
		w.Do("send GUI GUIConfirmDemo");
		g = HotSeat.Start(w, redDone);
		return w;
	}

	/// <summary>Blue's combat phase with the camera settled on the first unit that can act.</summary>
	static void Combat(World w, GameController g)
	{
		// Jumps straight to combat with no phase button. The wait lets the selection and camera
		// settle before the test clicks.
		g.SetPhase(Phase.Combat);
		w.Do("wait 1");
	}

	/// <summary>
	/// A build button counts as greyed when the sprite of its "no_build" child is shown.
	/// </summary>
	static bool Grey(HUD hud, int i) { return !hud.buildButtons[i].transform.FindChild("no_build").GetComponent<PackedSprite>().IsHidden(); }

	[Fact]
	public void StartPlacesBothBasesShowsTurnAndTheMenuResumesOrExitsToTheLobby()
	{
		GameController g;
		using (World w = Desk(out g, false))
		{
			Assert.Equal(new[] { "navpoint82", "navpoint107" }, g.player.Select(p => p.mainBase.node.name));
			// red moves first; with only its base, combat and harvest are skipped
			Assert.Equal("[#ff4c00]Red Player's[#FFFFFF] Build Phase.", w.Text("turnText"));
			// With nothing but a base, red's first phase already offers the end-turn button.
			Assert.Equal("end_turn_button", g.hud.turnButtons.CurrentPanel.name);
			Assert.Equal("[#FFFFFF]5", w.Text("edonInfo"));
			w.Do("send GUI GUIOpenMenu");
			Assert.Equal("menu_window", w.Popup);
			// The first menu button resumes play and closes the popup. The second leaves the
			// match, destroying the controller and loading the front page.
			w.Do("set menuButtons0 true");
			Assert.Null(w.Popup);
			w.Do("send GUI GUIOpenMenu", "set menuButtons1 true", "wait 1");
			Assert.Null(w.lobby.game);
			Assert.Null(Engine.Find("GameController"));
			Assert.True(w.Printed("[scene] loading game_front_page"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void PhaseButtonSkipsEmptyPhasesAsksTheNextPlayerAndGivesOneEdon()
	{
		GameController g;
		using (World w = Desk(out g, false))
		{
			// Pressing the phase button in red's build phase ends red's turn and asks blue to take
			// over. The edon display reads a red "0" until blue confirms.
			w.Do("send GUI OnPhaseButton");
			Assert.Equal("It is [#0080ff]Blue Player's[#FFFFFF] turn.", w.lobby.confirmLabel.Text);
			Assert.Equal("[#FF0000]0", w.Text("edonInfo"));
			w.Do("send GUI GUIConfirmYes");
			// Confirming starts blue's turn with one more edon, 5 + 1 = 6, while red keeps 5.
			Assert.Equal(new[] { 6, 5 }, g.player.Select(p => p.edon));
			Assert.Equal("[#FFFFFF]6", w.Text("edonInfo"));
			// Blue gets units so that its next turn has combat and harvest phases to show.
			Put(g, 0, 4, 83);
			Put(g, 0, 3, 80);
			// Blue ends, then red ends, so blue is back in its combat phase with 6 + 1 = 7 edon.
			w.Do(HotSeat.End);
			w.Do(HotSeat.End);
			Assert.Equal("[#0080ff]Blue Player's[#FFFFFF] Combat Phase.", w.Text("turnText"));
			Assert.Equal(7, g.player[0].edon);
			// Each end-phase press moves one phase on, from Combat to Harvest to Build, where the
			// end-turn button returns.
			w.Do("set turnButtons/end_phase_button/button true");
			Assert.Equal(Phase.Harvest, g.phase);
			w.Do("set turnButtons/end_phase_button/button true");
			Assert.Equal(Phase.Build, g.phase);
			Assert.Equal("end_turn_button", g.hud.turnButtons.CurrentPanel.name);
		}
	}

	[Fact]
	public void ClickSelectsAndShowsInfoSpaceAndNextButtonCycleActableUnitsEscapeClears()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			// Prefab index is the id minus one, so the engineer (id 1) appears as
			// "unitFabs0(Clone)" and the ant (id 4) as "unitFabs3(Clone)". Entering combat selects
			// the ant first.
			Unit ant = Put(g, 0, 4, 83), engy = Put(g, 0, 1, 81);
			Put(g, 0, 3, 80);
			Combat(w, g);
			Assert.Same(ant, g.selectedUnit);
			w.Do("click unitFabs0(Clone)");
			Assert.Same(engy, g.selectedUnit);
			// Reads the engineer's info fields at indices 0 and 3 to 6.
			Assert.Equal(new[] { "3", "2/2", "0/0", "1", "1" }, new[] { 0, 3, 4, 5, 6 }.Select(i => w.Text("unitInfoTxt" + i)));
			// Space and the next-unit button both step to the next unit that can act, here
			// alternating between the ant and the engineer.
			w.Do("key Space");
			Assert.Same(ant, g.selectedUnit);
			w.Do("set nextUnitButtons/next_unit_button/button true");
			Assert.Same(engy, g.selectedUnit);
			// Escape clears the selection and hides the info panel.
			w.Do("key Escape");
			Assert.Null(g.selectedUnit);
			Assert.Null(g.hud.unitInfo[0].CurrentPanel);
			// a unit that has moved and attacked is passed over
			ant.currMoves = 0;
			ant.didAttack = true;
			w.Do("set nextUnitButtons/next_unit_button/button true", "key Space");
			Assert.Same(engy, g.selectedUnit);
			// its spent overlay goes with the info
			w.Do("click unitFabs3(Clone)");
			Assert.NotNull(g.hud.unitInfo[2].CurrentPanel);
			w.Do("key Escape");
			Assert.Null(g.hud.unitInfo[2].CurrentPanel);
		}
	}

	[Fact]
	public void MoveShowsReachableTilesWalksThePathAndRefusesUnshownTiles()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			Unit ant = Put(g, 0, 4, 83);
			Put(g, 1, 4, 64);
			Combat(w, g);
			// From the ant on 83, tile 65 is shown as reachable, but not the enemy's 64, 85 or the
			// base's 82.
			Assert.Equal(new[] { true, false, false, false }, new[] { 65, 64, 85, 82 }.Select(i => N(i).IsVisible));
			// Clicking an unshown tile with nothing selected does nothing.
			w.Do("click navpoint85");
			Assert.Null(g.selectedUnit);
			// The move updates the tiles and the remaining moves at once, while input stays locked
			// until the walk animation ends.
			w.Do("click unitFabs3(Clone)", "click navpoint65");
			Assert.False(g.allowInput);
			Assert.Same(ant, N(65).landUnit);
			Assert.Null(N(83).landUnit);
			Assert.Equal(2, ant.currMoves);
			// around the enemy on 64, through 84
			w.Do("wait 0.4");
			// At 0.4 seconds the ant is near 84, which shows the path bends round the enemy.
			Assert.True(Vector3.Distance(N(84).transform.position, ant.transform.position) < 0.35f);
			w.Until(() => g.allowInput);
			Assert.True(Vector3.Distance(N(65).transform.position, ant.transform.position) < 0.01f);
			Assert.Equal("2/4", w.Text("unitInfoTxt3"));
		}
	}

	[Fact]
	public void AttackTargetsOnFirstClickFiresOnSecondAndAUnitAtZeroExplodes()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			// The foe starts with 1 hp, so a single hit destroys it.
			Unit ant = Put(g, 0, 4, 83), foe = Put(g, 1, 4, 84, 1);
			Combat(w, g);
			// The first click on an enemy only targets it and shows the cursor. The second click
			// on the same unit fires.
			w.Do("click unitFabsRed3(Clone)");
			Assert.Same(foe, g.targetUnit);
			Assert.True(g.hud.cursorVisible);
			w.Do("click unitFabsRed3(Clone)");
			Assert.True(ant.didAttack);
			Assert.True(ant.weaponFX.gameObject.active);
			// the damage lands when the effect is done
			Assert.Equal(1, foe.currHp);
			w.Until(() => g.allowInput);
			Assert.Equal(0, foe.currHp);
			Assert.DoesNotContain(foe, g.player[1].units);
			Assert.Null(N(84).landUnit);
			Assert.NotNull(Engine.Find("explosionFab(Clone)"));
			Assert.Same(ant, g.selectedUnit);
		}
	}

	[Fact]
	public void DestroyingTheEnemyBaseEndsTheMatchWithTheEndWindowThenTheLobby()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			// The ant stands on 106, next to red's base on 107. "unitFabsRed1(Clone)" is red's
			// base, id 2, and with 1 hp one hit destroys it.
			Put(g, 0, 4, 106);
			g.player[1].mainBase.currHp = 1;
			Combat(w, g);
			w.Do("click unitFabsRed1(Clone)", "click unitFabsRed1(Clone)");
			w.Until(() => w.Popup == "endgame_window", 6);
			Assert.Equal("You've won the match.", w.lobby.endMessage.Text);
			Assert.Null(g.player[1].mainBase);
			w.Do("send GUI GUIEndGameConfirm", "wait 1");
			Assert.Null(w.lobby.game);
			Assert.True(w.Printed("[scene] loading game_front_page"));
		}
	}

	[Fact]
	public void HarvestersHarvestATileInRangeForItsValueThenTheBuildPhaseFollows()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			// h1 harvests on 80 and h2 on 120. Tile 121 is made special before the harvest phase
			// starts.
			Unit h1 = Put(g, 0, 3, 80), h2 = Put(g, 0, 3, 120);
			g.mapData.CreateSpecialTiles(g.specialTileFx, new[] { "121" });
			g.SetPhase(Phase.Harvest);
			w.Do("wait 1");
			Assert.Same(h1, g.selectedUnit);
			// range 2, full normal tiles only: not its own tile
			Assert.Equal(new[] { true, true, false, false }, new[] { 79, 42, 80, 121 }.Select(i => N(i).IsVisible));
			// Harvesting a normal tile adds 1 edon (6 to 7) and takes 1 hp off the tile.
			w.Do("click navpoint79");
			Assert.Equal(7, g.player[0].edon);
			Assert.Equal(3, N(79).HP);
			// After h1 acts, the next harvester is selected automatically.
			w.Until(() => g.selectedUnit == h2);
			// Harvesting the special tile 121 adds 2 edon (7 to 9). When every harvester has acted
			// the phase moves on to Build.
			w.Do("wait 1", "click navpoint121");
			Assert.Equal(9, g.player[0].edon);
			w.Until(() => g.phase == Phase.Build);
			Assert.True(h1.didAttack && h2.didAttack);
		}
	}

	[Fact]
	public void HarvestedTilesDecayEachEndOfTurnAndBecomeAirDestroyingTheLandUnit()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			// A harvested tile is then put under a red unit so its fall can be seen.
			NavNode t = N(79);
			Assert.True(t.HarvestTheTile());
			Unit foe = Put(g, 1, 4, 79);
			int[] hp = new int[3];
			// Each pass ends a turn and confirms the next player, then records the tile's hp. It
			// drops 2, 1, 0, and at 0 the tile becomes air and its land unit is destroyed.
			for (int i = 0; i < 3; i++)
			{
				g.EndTurn();
				w.Do("send GUI GUIConfirmYes");
				hp[i] = t.HP;
			}
			Assert.Equal(new[] { 2, 1, 0 }, hp);
			Assert.Equal(NavNode.TileType.air, t.tileType);
			Assert.True(t.transform.GetChild(0).gameObject.active);
			Assert.DoesNotContain(foe, g.player[1].units);
			Assert.Null(t.landUnit);
			// The untouched neighbour 78 keeps its 4 hp.
			Assert.Equal(4, N(78).HP);
		}
	}

	[Fact]
	public void BuildPanelsGreyTooDearAndDemoLockedUnitsAndBuildingSpendsEdon()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			HUD hud = g.hud;
			// With 2 edon only the Ant (1) and the Tank (2) can be afforded.
			g.player[0].edon = 2;
			w.Do("click navpoint83");
			Assert.Equal("build_menu", hud.buildMenu.CurrentPanel.name);
			// Engineer 5, Ant 1, Tank 2, Silo (demo), Launcher 3, Anti-Air (demo), Carrier 4
			Assert.Equal(new[] { true, false, false, true, true, true, true }, Enumerable.Range(0, 7).Select(i => Grey(hud, i)));
			// Pressing the greyed Silo and Engineer buttons builds nothing and leaves the panel
			// open.
			w.Do("set buildButtons3 true", "set buildButtons0 true");
			Assert.True(hud.buildPanelOpen);
			Assert.Null(N(83).landUnit);
			// The Tank costs 2: it is built on 83 as id 5, edon falls from 2 to 0 and the panel
			// closes.
			w.Do("set buildButtons2 true");
			Assert.Equal(5, N(83).landUnit.id);
			Assert.Equal(0, g.player[0].edon);
			Assert.False(hud.buildPanelOpen);
			// a harvester builds around itself too
			Put(g, 0, 3, 80);
			// "unitFabs2(Clone)" is the harvester, id 3. With 0 edon every button in its build
			// menu is greyed.
			w.Do("wait 1", "click unitFabs2(Clone)", "wait 1", "click navpoint79");
			Assert.Equal("build_menu", hud.buildMenu.CurrentPanel.name);
			Assert.True(Enumerable.Range(0, 7).All(i => Grey(hud, i)));
		}
	}

	[Fact]
	public void EngineerBuildsAHarvesterOnAFreeNeighbourAndIsUsedUp()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			Unit engy = Put(g, 0, 1, 81);
			// Clicking the free neighbour 80 opens the engineer's build window.
			w.Do("click unitFabs0(Clone)", "wait 1", "click navpoint80");
			Assert.Equal("build_window", w.Popup);
			// Building turns 80 into a harvest building on a no-harvest tile, removes the engineer
			// and leaves edon at 6.
			w.Do("set engyBuildButton true");
			Assert.Equal(Game.UnitKind.Building_Harvest, N(80).landUnit.kind);
			Assert.Equal(NavNode.TileType.no_harvest, N(80).tileType);
			Assert.DoesNotContain(engy, g.player[0].units);
			Assert.Null(N(81).landUnit);
			Assert.Equal(6, g.player[0].edon);
			Assert.False(g.hud.buildPanelOpen);
		}
	}

	[Fact]
	public void CarrierLoadsTheUnitOnItsTileFliesAndUnloadsIt()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			Unit ant = Put(g, 0, 4, 84), carrier = Put(g, 0, 9, 83);
			Combat(w, g);
			// the edge of the ant's tile, not the ant, takes the carrier over it
			w.Do("click unitFabs8(Clone)", "wait 1", "click navpoint84 edge");
			w.Until(() => g.allowInput);
			Assert.Same(carrier, N(84).airUnit);
			// Clicking the ant and then its carrier shows the load arrow. Clicking the carrier
			// again loads the ant.
			w.Do("click unitFabs3(Clone)", "click unitFabs8(Clone)");
			Assert.True(g.loadArrow.gameObject.active);
			w.Do("click unitFabs8(Clone)");
			w.Until(() => g.allowInput);
			Assert.Same(ant, carrier.carryUnit);
			Assert.Null(N(84).landUnit);
			Assert.Same(carrier, g.selectedUnit);
			Assert.Equal("1/1", w.Text("unitInfoTxt4"));
			// The carried ant travels with the carrier, held at loadOffset above tile 46.
			w.Do("wait 1", "click navpoint46");
			w.Until(() => g.allowInput);
			Assert.True(Vector3.Distance(N(46).transform.position + carrier.loadOffset, ant.transform.position) < 0.01f);
			// Unloading puts the ant on 46 as its land unit and selects it.
			w.Do("set carriedUnits true");
			w.Until(() => g.allowInput);
			Assert.Same(ant, N(46).landUnit);
			Assert.Null(ant.carrier);
			Assert.Same(ant, g.selectedUnit);
		}
	}

	[Fact]
	public void HelpTipsCanBeSwitchedOffAndTheUnitHelpScreenPagesThrough()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			// Escape shows the first help tip. Disabling it writes 0 under "hlp1", and the tip
			// does not come back on later Escapes.
			w.Do("key Escape");
			Assert.Equal(Game.HELP[1], w.Text("helpText"));
			w.Do("set helpTextDisableButton true");
			Assert.Null(g.hud.helpPanel.CurrentPanel);
			Assert.Equal(0, PlayerPrefs.GetInt("hlp1", 1));
			w.Do("send GUI GUISelectNextUnit", "key Escape");
			Assert.Null(g.hud.helpPanel.CurrentPanel);
			w.Do("set unitHelpButton true");
			// The unit help pages wrap around: back from 1 goes to 9, and forward twice from 9
			// goes to 2.
			Assert.Equal("1 / 9 Engineer", w.Text("unitHelpNumber") + " " + w.Text("unitHelpName"));
			w.Do("set unitHelpPrev true");
			Assert.Equal("9 / 9 Carrier", w.Text("unitHelpNumber") + " " + w.Text("unitHelpName"));
			w.Do("set unitHelpNext true", "set unitHelpNext true");
			Assert.Equal("2 / 9 Base City", w.Text("unitHelpNumber") + " " + w.Text("unitHelpName"));
			w.Do("set unitHelpClose true");
			Assert.Null(g.hud.unitHelpScreen.CurrentPanel);
		}
	}

	[Fact]
	public void CameraTurnsOnARightDragZoomsOnTheWheelAndFollowsTheSelectedUnit()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			Transform cam = g.gameCam.transform, rig = g.cm.transform;
			Assert.Equal(new[] { 70f, 0f }, new[] { Mathf.Round(cam.eulerAngles.x), Mathf.Round(cam.eulerAngles.y) }); // as the scene set it
			float yaw = cam.eulerAngles.y, dist = Vector3.Distance(cam.position, rig.position);
			// A 200-pixel right drag turns the camera's yaw by between 60 and 140 degrees.
			w.Do("drag 200 0", "wait 1");
			Assert.InRange(Mathf.DeltaAngle(yaw, cam.eulerAngles.y), 60f, 140f);
			// the drag is not a click: the base stays selected
			Assert.Same(g.player[0].mainBase, g.selectedUnit);
			// One wheel step brings the camera 3.5 to 4.5 units closer to the rig.
			w.Do("wheel 1", "wait 2");
			Assert.InRange(Vector3.Distance(cam.position, rig.position), dist - 4.5f, dist - 3.5f);
			Unit ant = Put(g, 0, 4, 84);
			// Selecting a unit moves the rig onto it.
			w.Do("click unitFabs3(Clone)", "wait 2");
			Assert.Same(ant, g.selectedUnit);
			Assert.True(Vector3.Distance(rig.position, ant.transform.position) < 0.1f);
		}
	}

	// The rules under the jobs

	[Fact]
	public void CalcPathGoesAroundWallsAirAndOccupiedTilesWhileFlyersCrossLandUnitsAndAir()
	{
		GameController g;
		using (World w = Desk(out g, false))
		{
			NavMesh m = g.mapData.navMesh;
			// The returned path leaves out the start tile: its first node neighbours the start and
			// its last node is the goal. It is null when there is no path or when start and goal
			// are the same tile.
			NavNode[] p = m.CalcPath(N(84), N(86), false);
			Assert.Same(N(86), p.Last());
			Assert.True(p.Length > 2);
			Assert.True(p.Zip(p.Skip(1), (a, b) => a.IsNeighbour(b)).All(x => x) && N(84).IsNeighbour(p[0]));
			Assert.DoesNotContain(p, n => n.tileType == NavNode.TileType.wall);
			// air: around for land units, straight over for flyers
			Assert.Equal(5, m.CalcPath(N(7), N(5), false).Length);
			Assert.Equal(2, m.CalcPath(N(7), N(5), true).Length);
			Assert.Null(m.CalcPath(N(7), N(6), false));
			// a land unit on the goal stops land units, not flyers; a building stops both
			Put(g, 1, 4, 84);
			Assert.Null(m.CalcPath(N(83), N(84), false));
			// With the fourth argument true, the occupied goal is allowed, so the path is just
			// that one node.
			Assert.Single(m.CalcPath(N(83), N(84), false, true));
			Assert.Single(m.CalcPath(N(83), N(84), true));
			// Even a flyer must go round the base on 82, taking three steps to reach 83.
			Assert.Equal(3, m.CalcPath(N(81), N(83), true).Length);
			Assert.Null(m.CalcPath(N(83), N(83), false));
		}
	}

	[Fact]
	public void ShownMoveTilesStopAtBlockedTilesAndFlyersMayShareOnlyWithMechs()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			Material mat = g.tileMats[0];
			// Clearing all tiles before each call makes every check start with nothing shown.
			g.mapData.navMesh.HideAll();
			Put(g, 1, 4, 84);
			// 81 is two steps away, but only through the base on 82
			Assert.True(N(83).IsInRange(N(81), 2));
			N(83).ShowValidNeighbours(mat, 2, false);
			// A land unit on 83 with range 2 sees 64, but not 81, behind the base, nor 84, under
			// the enemy, nor the wall on 85.
			Assert.Equal(new[] { false, false, true, false }, new[] { 81, 84, 64, 85 }.Select(i => N(i).IsVisible));
			g.mapData.navMesh.HideAll();
			// A flyer can reach 84 over the enemy land unit, but still not 82 or 81.
			N(83).ShowValidNeighbours(mat, 2, true);
			Assert.Equal(new[] { false, true, false }, new[] { 81, 84, 82 }.Select(i => N(i).IsVisible));
			g.mapData.navMesh.HideAll();
			// A flyer on 25 reaches air tile 6. A land unit on 44 cannot reach air tile 25.
			N(25).ShowValidNeighbours(mat, 1, true);
			Assert.True(N(6).IsVisible);
			N(44).ShowValidNeighbours(mat, 1, false);
			Assert.False(N(25).IsVisible);
		}
	}

	[Fact]
	public void BuildRulesFollowTheTileTypeAndWhoIsAlreadyThere()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			// Reads the prefab's Unit for an id through index id minus one.
			System.Func<int, Unit> fab = id => g.unitFabs[id - 1].GetComponent<Unit>();
			Unit tank = fab(5), flyer = fab(9), harvester = fab(3);
			NavNode t = N(83), air = N(6), wall = N(85), nh = N(100);
			Put(g, 0, 4, 83);
			// With an own ant on 83, a flyer can still be built there but a tank cannot.
			// CanBuildOn answers false for true and true for false.
			Assert.Equal(new[] { false, true, false, true }, new[] { t.CanBuildUnitOn(tank), t.CanBuildUnitOn(flyer), t.CanBuildOn(true), t.CanBuildOn(false) });
			// A flyer added to 83 fills the tile for flyers as well.
			Put(g, 0, 9, 83);
			Assert.False(t.CanBuildUnitOn(flyer) || t.CanBuildOn(false));
			Assert.Equal(new[] { false, true, false, true }, new[] { air.CanBuildUnitOn(tank), air.CanBuildUnitOn(flyer), air.CanBuildOn(true), air.CanBuildOn(false) });
			Put(g, 0, 9, 6);
			Assert.False(air.CanBuildOn(false));
			Assert.False(wall.CanBuildUnitOn(tank) || wall.CanBuildUnitOn(flyer) || wall.CanBuildOn(false));
			// a flyer never shares with a building, and the base's tile takes nothing
			Assert.False(N(82).CanBuildUnitOn(flyer) || N(82).CanBuildOn(false));
			// After SetNoHarvest a tank may still be built on the tile, but a harvester may not.
			nh.SetNoHarvest(true, false);
			Assert.Equal(new[] { true, false, false }, new[] { nh.CanBuildUnitOn(tank), nh.CanBuildUnitOn(harvester), nh.CanBuildOn(true) });
			// a land unit may go under a flyer, a building may not
			Put(g, 0, 9, 101);
			Assert.Equal(new[] { true, false }, new[] { N(101).CanBuildUnitOn(tank), N(101).CanBuildUnitOn(harvester) });
		}
	}

	[Fact]
	public void MovesAndAttacksAreRefusedOutOfReachBehindWallsAndTwiceATurn()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			NavMesh m = g.mapData.navMesh;
			Unit ant = Put(g, 0, 4, 83), tank = Put(g, 0, 5, 84), walled = Put(g, 1, 4, 86), foe = Put(g, 1, 4, 47);
			w.Do("wait 0.1");
			// A move to the far tile 28 returns 0 and changes nothing: the tank stays on 84 with 2
			// moves.
			Assert.Equal(0, tank.MoveTo(m, N(28), null));
			Assert.Same(tank, N(84).landUnit);
			Assert.Equal(2, tank.currMoves);
			// both in range 2, but the wall on 85 stands between the tank and 86
			Assert.True(N(84).IsInRange(N(86), 2));
			// Of the three targets only foe on 47 can be hit by the tank. The ant cannot reach
			// foe, and no unit may attack its own side.
			Assert.Equal(new[] { false, true, false, false }, new[] { tank.CanAttack(walled), tank.CanAttack(foe), tank.CanAttack(ant), ant.CanAttack(foe) });
			Assert.False(N(85).wallArt.FindChild("collision").collider.enabled);
			// A second attack in the same turn is refused.
			Assert.True(tank.Attack(foe, null));
			Assert.False(tank.Attack(foe, null));
			// The hit brings foe to 2 hp, and two hp counters stay shown.
			w.Until(() => foe.currHp == 2);
			Assert.Equal(2, foe.hpCounters.transform.Cast<Transform>().Count(c => c.gameObject.active));
			tank.currMoves = 0;
			// Reset gives the unit back its moves and its attack for the new turn.
			tank.Reset();
			Assert.Equal(new object[] { false, 2 }, new object[] { tank.didAttack, tank.currMoves });
		}
	}

	[Fact]
	public void CarryingTakesOneOwnLandUnitOnTheTileUnloadsOnlyOntoFreeGroundAndSinksWithTheCarrier()
	{
		GameController g;
		using (World w = Desk(out g))
		{
			Unit ant = Put(g, 0, 4, 44), tank = Put(g, 0, 5, 45), carrier = Put(g, 0, 9, 44);
			// A carrier takes only an own land unit on its own tile: the ant on 44 yes, the tank
			// on 45 no, and neither itself nor an ant as carrier.
			Assert.Equal(new[] { true, false, false, false }, new[] { carrier.CanCarry(ant), carrier.CanCarry(tank), carrier.CanCarry(carrier), ant.CanCarry(ant) });
			// A red carrier cannot take a blue tank, and a carrier on the base's tile cannot take
			// the base.
			Assert.False(Put(g, 1, 9, 45).CanCarry(tank) || Put(g, 0, 9, 82).CanCarry(g.player[0].mainBase));
			// Boarding is animated, so the test waits for the ant to become a child of the
			// carrier. Once loaded, the carrier cannot take the tank.
			ant.EnterCarrier(carrier, null);
			w.Until(() => ant.transform.parent == carrier.transform);
			Assert.False(carrier.CanCarry(tank));
			// blue, to move, sees its own load and not red's
			Unit cargo = Put(g, 1, 4, 47), ship = Put(g, 1, 9, 47);
			cargo.EnterCarrier(ship, null);
			w.Until(() => cargo.carrier == ship);
			g.ClickOnUnit(carrier.gameObject, false);
			Assert.True(g.hud.carriedUnits.gameObject.active);
			g.ClickOnUnit(ship.gameObject, false);
			Assert.False(g.hud.carriedUnits.gameObject.active);
			// over air (25) the carried-unit button leaves the load aboard
			Assert.Equal(1, carrier.MoveTo(g.mapData.navMesh, N(25), null));
			w.Until(() => carrier.transform.position == N(25).transform.position);
			g.SetPhase(Phase.Combat);
			g.selectedUnit = carrier;
			g.OnCarriedUnit_Button();
			Assert.Same(carrier, ant.carrier);
			Assert.Null(g.unloadUnit);
			Assert.False(ant.ExitCarrier(N(45), null));
			// a carrier shot down takes its load with it
			carrier.currHp = 1;
			Unit foe = Put(g, 1, 9, 6);
			w.Do("wait 0.1");
			Assert.True(foe.Attack(carrier, null));
			w.Until(() => !g.player[0].units.Contains(carrier));
			Assert.DoesNotContain(ant, g.player[0].units);
			Assert.Null(N(25).airUnit);
		}
	}
}
