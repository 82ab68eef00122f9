// Issue 2: the game starts into the lobby and its offline panels work.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own World in a using block. Restart reloads the game within the same world,
/// so saved values can be checked.
/// </summary>
public class LobbyTests
{
	[Fact]
	public void StartsIntoLobbyWithSavedLoginAndChatWelcome()
	{
		using (World w = new World())
		{
			// Login runs with both remember boxes checked. The name and password come back after
			// Restart, but "secret" does not appear in the prefs file.
			w.Do("send GUI GUIConfirmDemo", "set cRememberName 1", "set cRememberPass 1",
				"set edLoginName bob@mail.test", "set edLoginPass secret", "send GUI GUILogin");
			Assert.DoesNotContain("secret", System.IO.File.ReadAllText(w.prefs));
			w.Restart();
			Assert.Equal("demo_window", w.Popup);
			w.Do("send GUI GUIConfirmDemo");
			Assert.Equal("login_window", w.Popup);
			Assert.Equal("bob@mail.test", w.lobby.edLoginName.Text);
			Assert.Equal("secret", w.lobby.edLoginPass.Text);
			Assert.Equal("channel_Public", w.lobby.chat.channelManager.CurrentPanel.name);
			Assert.True(w.Printed("Battlemass. Build 203 * DEMO *"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void LoginWithEmptyFieldsFailsBackToLoginWindow()
	{
		using (World w = new World())
		{
			// A login with an empty password fails without connecting, and confirming returns to
			// the login window.
			w.Do("send GUI GUIConfirmDemo", "set edLoginName bob", "send GUI GUILogin");
			Assert.StartsWith("Login failed. Please make sure", w.lobby.confirmLabel.Text);
			w.Do("send GUI GUIConfirmYes");
			Assert.Equal("login_window", w.Popup);
			Assert.False(w.lobby.net.Connected);
		}
	}

	[Fact]
	public void SettingsAreAppliedSavedAndLoadedAgain()
	{
		using (World w = new World())
		{
			w.Do("send GUI GUIConfirmDemo", "send GUI GUIShowSettingsPanel", "set gfxOptions0 1", "set gfxOptions1 0",
				"set gfxOptions2 1", "set gfxResolutions 2", "set gfxQuality 1", "set soundVolume 0.5",
				"set fastWeaponsOption 1", "set gfxOptions3 0");
			Assert.Equal("panel_settings", w.lobby.mainPanelManager.CurrentPanel.name);
			// quality 4 turns antialiasing and shadows on
			Assert.Equal(new[] { 2, 4, 1600, 900 }, new[] { QualitySettings.antiAliasing, QualitySettings.GetQualityLevel(), Screen.width, Screen.height });
			Assert.True(Screen.fullScreen);
			Assert.Equal(0.5f, AudioListener.volume);
			// The in-game volume slider changes the volume at once, but after Restart the saved
			// volume is still 50, shown on the slider as 0.5.
			w.Do("set soundVolumeIG 0.25");
			Assert.Equal(0.25f, AudioListener.volume);
			w.Restart();
			Game g = Game.Instance;
			Assert.Equal(new[] { 1, 1, 1, 1600, 900, 4, 50, 0, 1 }, new[] { g.opt_enable_aa, g.opt_enable_shadow, g.opt_fullscreen,
				g.opt_screen_w, g.opt_screen_h, g.opt_quality, g.opt_vol_sound, g.opt_plants, g.opt_fast_weaponfx });
			Assert.Equal(new[] { 1, 1, 1, 0 }, w.lobby.gfxOptions.Select(t => t.StateNum));
			Assert.Equal("Beautiful", w.lobby.gfxQuality.SelectedItem.Text);
			Assert.Equal("1600x900", w.lobby.gfxResolutions.SelectedItem.Text);
			Assert.Equal(0.5f, w.lobby.soundVolume.Value);
		}
	}

	[Fact]
	public void NewGamePanelListsMapsAndLocksAllButTheFirstInTheDemo()
	{
		using (World w = new World())
		{
			w.Do("send GUI GUIConfirmDemo", "send GUI GUIShowNewGamePanel");
			UIScrollList maps = w.lobby.newGameMapList;
			// The map list shows every name in MAP_NAMES except the first.
			Assert.Equal(Battlemass.Common.Data.MAP_NAMES.Skip(1), Enumerable.Range(0, maps.Count).Select(i => maps.GetItem(i).Text));
			// each map has its icon; every map but the first also the can't-use mark
			Assert.Equal(new[] { 1, 2, 2, 2, 2, 2, 2, 2, 2, 2 }, Enumerable.Range(0, maps.Count).Select(i => ((SDListItem)maps.GetItem(i)).children.Count));
			w.Do("set newGameRadio1 true");
			Assert.Equal(new[] { false, true, false }, w.lobby.newGameRadio.Select(r => r.Value));
			// Creating a game on locked map 2 brings up the demo window, and the map stays "001".
			w.Do("set newGameMapList 2", "send GUI GUICreateGame");
			Assert.Equal("demo_window", w.Popup);
			Assert.Equal("001", Game.Instance.mapName);
		}
	}

	[Fact]
	public void ProfileOfflineAndResetHelpTips()
	{
		using (World w = new World())
		{
			// "hlp1" is set to 0 before the test, so the reset can be seen turning it back to 1.
			PlayerPrefs.SetInt("hlp1", 0);
			w.Do("send GUI GUIConfirmDemo", "send GUI GUIShowMyProfile");
			Assert.Equal("not connected to game server", w.Text("profileFields0_value"));
			w.Do("send GUI GUIResetTips");
			Assert.StartsWith("Any in-game help tips you disabled have been reset", w.lobby.confirmLabel.Text);
			Assert.Equal(1, PlayerPrefs.GetInt("hlp1", 0));
		}
	}

	[Fact]
	public void UnlockKeyIsCheckedAndNothingUnlocks()
	{
		using (World w = new World())
		{
			// An empty key and "ABC" each get their own message. The twelve-letter key goes on to
			// the wait window, yet the game stays in demo mode.
			w.Do("send GUI GUIConfirmDemo", "send GUI GUIEnterKey", "send GUI GUIInputOk");
			Assert.Equal("Please enter a gamekey.", w.lobby.confirmLabel.Text);
			w.Do("send GUI GUIConfirmYes", "set inputEdit0 ABC", "send GUI GUIInputOk");
			Assert.Equal("Please enter a valid gamekey.", w.lobby.confirmLabel.Text);
			w.Do("send GUI GUIConfirmYes", "set inputEdit0 ABCDEFGHIJKL", "send GUI GUIInputOk", "wait 1");
			Assert.Equal("wait_window", w.Popup);
			Assert.Equal("Please wait ...", w.lobby.waitMessage.Text);
			Assert.True(Game.Instance.IS_DEMO);
		}
	}

	[Fact]
	public void ExitEndsTheProgram()
	{
		using (World w = new World())
		{
			// GUIExit only sets Engine.QuitRequested.
			w.Do("send GUI GUIExit");
			Assert.True(Engine.QuitRequested);
		}
	}
}
