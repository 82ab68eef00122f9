// Issue 5: the tutorial on its placeholder map, started from the lobby, stepped through with the
// panel's Next to its end, and left with Exit.
using System.Linq;
using Battlemass.Common;
using UnityEngine;
using Xunit;

public class TutorialTests
{
	/// <summary>
	/// Delegates to HotSeat.N, so both test classes look up board nodes by the same indices.
	/// </summary>
	static NavNode N(int i) { return HotSeat.N(i); }

	/// <summary>
	/// Each call builds a fresh World, confirms the demo and starts the tutorial from the lobby;
	/// callers dispose it with using.
	/// </summary>
	static World Begin()
	{
		World w = new World();
		w.Do("send GUI GUIConfirmDemo", "send GUI GUI_StartTutorial", "wait 2");
		return w;
	}

	/// <summary>
	/// Button 0 of the tutorial panel is Next, pressed with "set tutorialButtons0 true"; button 1
	/// is Exit.
	/// </summary>
	static UIButton Next(World w) { return w.lobby.tutorialButtons[0]; }

	[Fact]
	public void StartBringsThePanelWithItsWelcomeInTheTutorialState()
	{
		using (World w = Begin())
		{
			Assert.Equal("tutorial", w.lobby.tuturialPanel.CurrentPanel.name);
			Assert.StartsWith("Welcome to Battlemass.", w.Text("tutorialMessage"));
			Assert.Equal(Game.GameType.Tutorial, Game.Instance.gameType);
			Assert.Equal(GameController.State.tutorial, w.lobby.game.GameState);
			Assert.False(Next(w).IsHidden());
			Assert.Null(w.Popup);
		}
	}

	[Fact]
	public void NextGoesThroughEveryStepDoingItsActionAndWaitingStepsHideNext()
	{
		using (World w = Begin())
		{
			GameController g = w.lobby.game;
			Player blue = g.player[0];
			Unit ant = null, carrier = null, enemy = null;
			// the steps where a unit acts, and the last, which has no Next at all
			int[] hidden = { 28, 30, 31, 32, 36, 40, 41 };
			// Begin leaves the tutorial on its first step, so each pass presses Next once and step
			// is the step just reached.
			for (int step = 2; step <= 41; step++)
			{
				w.Do("set tutorialButtons0 true");
				// Next must be hidden exactly on the steps listed in hidden and visible on every
				// other step.
				Assert.True(hidden.Contains(step) == Next(w).IsHidden(), "step " + step);
				// Pressing Exit while a unit acts must do nothing, so the game object is still
				// there afterwards.
				if (step == 28)
				{
					// Exit is hidden as well while a unit acts
					w.Do("set tutorialButtons1 true");
					Assert.NotNull(w.lobby.game);
				}
				// Waits up to 5 game seconds for a unit's action to finish and Next to come back;
				// step 41 is the end and never shows Next again.
				if (step < 41) w.Until(() => !Next(w).IsHidden(), 5);
				// Only some steps are checked; ant, carrier and enemy are captured at one step and
				// compared by reference later, to prove the same unit objects moved.
				switch (step)
				{
					// Comparing object arrays checks several values in one assertion, element by
					// element.
					case 3: Assert.Equal(new object[] { blue, 6, Phase.Combat }, new object[] { g.activePlayer, blue.edon, g.phase }); break;
					case 10: Assert.True(g.hud.buildPanelOpen); break;
					case 11: Assert.Equal(new[] { 1, 1 }, new[] { N(83).landUnit.id, blue.edon }); break;
					case 14:
						Assert.Equal(Game.UnitKind.Building_Harvest, N(64).landUnit.kind);
						Assert.DoesNotContain(blue.units, u => u.kind == Game.UnitKind.Engineer);
						break;
					case 16: ant = N(63).landUnit; Assert.Equal(new[] { 4, 4 }, new[] { ant.id, blue.edon }); break;
					case 18: carrier = N(83).airUnit; Assert.Equal(new[] { 9, 0 }, new[] { carrier.id, blue.edon }); break;
					case 20: Assert.Equal(new object[] { blue, 1 }, new object[] { g.activePlayer, blue.edon }); break;
					case 28: Assert.Same(carrier, N(63).airUnit); break;
					case 29: Assert.Same(ant, g.loadUnit); break;
					case 30: Assert.Same(ant, carrier.carryUnit); break;
					case 31: Assert.Same(carrier, N(46).airUnit); Assert.StartsWith("Unload the Ant", w.Text("tutorialMessage")); break;
					case 32: Assert.Equal(new object[] { ant, null }, new object[] { N(46).landUnit, ant.carrier }); break;
					case 34: enemy = N(47).landUnit; Assert.Equal(new object[] { g.player[1], 1 }, new object[] { enemy.owner, enemy.currHp }); break;
					case 36: Assert.DoesNotContain(enemy, g.player[1].units); Assert.Null(N(47).landUnit); break;
					case 40: Assert.Equal(new[] { 3, 3 }, new[] { blue.edon, N(26).HP }); break;
				}
			}
			Assert.StartsWith("You have reached the end of the tutorial.", w.Text("tutorialMessage"));
			// No engine error may be logged during the whole walk.
			Assert.Empty(Engine.Errors);
		}
	}

	/// <summary>5: no panel open; 10: the base's build panel; 13: the engineer's build popup.</summary>
	[Theory]
	[InlineData(5)]
	[InlineData(10)]
	[InlineData(13)]
	public void ExitReturnsToTheLobbyWithThePanelsClosedAndTheNextMatchTakesClicks(int step)
	{
		using (World w = Begin())
		{
			HUD hud = w.lobby.hud;
			// Presses Next step minus one times to stand on the given step.
			for (int i = 1; i < step; i++) w.Do("set tutorialButtons0 true");
			// Only steps 10 and 13 have the build panel open.
			Assert.Equal(step > 5, hud.buildPanelOpen);
			w.Do("set tutorialButtons1 true", "wait 1");
			Assert.Null(w.lobby.game);
			Assert.True(w.Printed("[scene] loading game_front_page"));
			// The popup, tutorial and build menus must all be closed after Exit.
			Assert.Equal(new UIPanel[] { null, null, null }, new[] { w.lobby.popupManager.CurrentPanel, w.lobby.tuturialPanel.CurrentPanel, hud.buildMenu.CurrentPanel });
			Assert.False(hud.buildPanelOpen);
			// The tutorial arrow must be parented back under the lobby.
			Assert.Same(w.lobby.transform, w.lobby.tutorialArrow.parent);
			// A hot-seat match started afterwards must open the build menu on a node click, so the
			// tutorial has left no input block behind.
			GameController g = HotSeat.Start(w);
			w.Do("click navpoint83");
			Assert.Equal("build_menu", hud.buildMenu.CurrentPanel.name);
			Assert.Equal(Game.GameType.HotSeat, Game.Instance.gameType);
		}
	}

	[Fact]
	public void WhileTheTutorialDrivesBoardClicksAndHelpTipsAreOff()
	{
		using (World w = Begin())
		{
			GameController g = w.lobby.game;
			// Two Next presses reach the combat phase.
			w.Do("set tutorialButtons0 true", "set tutorialButtons0 true", "wait 1");
			Assert.Equal(Phase.Combat, g.phase);
			// Clicks on a unit and on a node must be ignored while the tutorial drives, so nothing
			// gets selected.
			w.Do("click unitFabs1(Clone)", "click navpoint83");
			Assert.Null(g.selectedUnit);
			Assert.Null(g.selectedNode);
			// ShowHelpMessage returns false and opens no help panel during the tutorial.
			Assert.False(g.hud.ShowHelpMessage(0, true, Game.HELP[0]));
			Assert.Null(g.hud.helpPanel.CurrentPanel);
			// the tutorial's special tile is worth 2 Edon
			Assert.Equal(2, N(26).edon_value);
		}
	}
}
