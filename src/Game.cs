using UnityEngine;
using Battlemass.Common;

/// <summary>
/// The game's session and settings, shared by the lobby, the match and the tutorial. One instance
/// lives for the whole run.
/// </summary>
public class Game
{
	public enum GameType
	{
		SinglePlayer,
		HotSeat,
		MultiPlayer,
		Tutorial,
		AI_VS_AI
	}

	public enum UnitType
	{
		Mech,
		Flyer,
		Building
	}

	public enum UnitKind
	{
		Combat,
		Engineer,
		Building_Base,
		Building_Harvest
	}

	public const string GAME_NAME = "Battlemass";
	public const string GAME_URL = "http://www.game.invalid";
	public const string CRYPT_PHRASE = "d8Kq2vX7pL0m";
	public const float LOBBY_REFRESH_TIMEOUTS = 10f;
	public static readonly Color C_BLUE = new Color(0f, 0.5f, 1f);

	/// <summary>
	/// In-game help tips by number: 0 combat, 1 build, 2 moving, 3 attacking, 4 harvest.
	/// </summary>
	public static readonly string[] HELP = new string[] {
		"Combat Phase: select a unit, then a blue tile to move to or an enemy unit to attack.",
		"Build Phase: select your Base City or a Harvester, then a white tile to build on.",
		"A unit moves as many tiles as its moves allow, and only over tiles shown in blue.",
		"Select an enemy unit once to target it, and a second time to attack it.",
		"Harvest Phase: select a Harvester, then a tile in its range to harvest Edon."
	};

	static Game instance;

	public static Game Instance
	{
		get
		{
			if (instance == null) {
				instance = new Game();
			}
			return instance;
		}
	}

	/// <summary>
	/// This is the demo, with only map 1 and without units 6 and 8.
	/// </summary>
	public bool IS_DEMO { get { return true; } }

	public Lobby lobby;

	// session
	public string nm = string.Empty;
	public string pw = string.Empty;
	public string name = string.Empty;
	public int nr;
	public PlayerStatusCode player_status = PlayerStatusCode.Online;
	public int my_rating, my_wins, my_losses, my_draws, my_quits;

	// match
	public GameType gameType = GameType.SinglePlayer;
	public string mapName = "001";
	public string matchId = string.Empty;
	public bool allowSpecialTiles = true;
	public string matchBasicData, matchTileData, matchUnitData, specialTileData;

	// settings
	public int opt_enable_aa, opt_enable_shadow = 1, opt_fullscreen;
	public int opt_screen_w = 1024, opt_screen_h = 768;
	public int opt_quality, opt_vol_sound = 100, opt_plants = 1, opt_fast_weaponfx;

	string problems = string.Empty;

	/// <summary>
	/// Checks that the game's tables agree before the lobby starts; what is wrong is logged and
	/// kept for GameDebugInfo.
	/// </summary>
	public void CheckGame()
	{
		problems = string.Empty;
		if (Data.MAP_NAMES.Length != Data.MAP_SIZES.Length) {
			problems += "Map tables differ in length.\n";
		}
		if (Data.EdonCost.Length != Data.StartHP.Length || Data.EdonCost.Length != Data.LandUnit.Length) {
			problems += "Unit tables differ in length.\n";
		}
		if (!string.IsNullOrEmpty(problems)) {
			Debug.LogError(problems);
		}
	}

	/// <summary>
	/// What CheckGame found wrong, or an empty string.
	/// </summary>
	public string GameDebugInfo()
	{
		return problems;
	}
}
