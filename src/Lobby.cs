/*
 * Runs the front-end menu and keeps itself alive across scene loads, so it can hand off to a
 * loaded map and take control back when the lobby scene returns. LateUpdate drives a small state
 * machine: Init does one-time setup and opens the login or demo popup, and LoadMap counts down
 * before loading "map_main". PhotonClient responses and events are routed through OnNetResponse
 * and OnNetEvent to NetHandle_ methods. Login runs as a chain: net.Connect, then a version check,
 * then EstablishEncryption, then a Login or Register send. Credentials, scores and options live on
 * the Game.Instance singleton, and options are stored in PlayerPrefs under single-letter keys.
 * Popups hold one pending callback per kind (input, confirm), so opening a new popup of a kind
 * replaces the earlier callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Battlemass.Common;
using System.Text.RegularExpressions;

public class Lobby : MonoBehaviour {

	/// <summary>
	/// The popup button handlers pass true for the right/OK/yes button and false for the
	/// left/cancel/no one, so callbacks only act when rightButton is true.
	/// </summary>
	public delegate void OnConfirm(bool rightButton);

	/// <summary>
	/// Built by _AddmatchToList from one comma-separated server record and stored in the list
	/// item's data. UpdateMatchList then changes status, turn_number and my_turn in place. A status
	/// of "0" is handled as a pending challenge and "1" as a running match.
	/// </summary>
	public class GameSessionInfo {
		public string id;
		public string match_name;
		public int map;
		public int turn_number;
		public string status;
		public string player1_nm;
		public string player2_nm;
		public bool my_turn;
	}

	/// <summary>
	/// The wait states pick the next network step. RegisterWait makes encryption success send
	/// Register instead of Login. PwRecoverWait makes connect success send RecoverPw.
	/// WaitDeleteMatch and Disconnect make their responses dismiss the wait popup. LateUpdate only
	/// acts on Init, LoadMap, LoginWindow and RegWindow.
	/// </summary>
	private enum State {
		None,
		Init,
		VersionCheck,
		Disconnect,
		LoginWindow,
		LoginWait,
		RegWindow,
		RegisterWait,

		WaitDeleteMatch,
		PwRecoverWait,

		LoadMap,
		Loading,
		InGame
	}

	/// <summary>
	/// While state is Init, the resolution, quality and volume handlers return early, so building
	/// the settings controls during setup does not write values back to PlayerPrefs.
	/// </summary>
	State state = State.Init;

	public GameObject icoTxtItemFab;
	public GameObject playerItemFab;
	public GameObject matchItemFab;
	public GameObject mapIconFab;
	public GameObject factionIconFab;
	public GameObject rankIconFab;
	public GameObject statusIconFab;
	public GameObject rankStatusIconFab;
	public GameObject matchStatusIconFab;
	public GameObject simpleListItemFab;
	public GameObject cantUseIconFab;
	public GameObject newsItemFab;
	public Camera guiCam;

	public GameObject lobby_container;

	public GameController game {
		get;
		private set;
	}

	public Tutorial tutorial {
		get;
		private set;
	}

	public ChatGui chat;
	public HUD hud;
	public AudioSource alertSound;
	public Transform audioListener;

	public UIPanelManager mainPanelManager;
	public UIPanelManager popupManager;
	public Transform tooltip;
	public SpriteText waitMessage;
	public SpriteText errMessage;

	public SpriteText confirmLabel;

	public SpriteText[] inputLabel;
	public UITextField[] inputEdit;
	/// <summary>
	/// Indexes 0 and 1 map to the left and right buttons; ShowConfirmWindow uses all three entries
	/// of confirmButtons.
	/// </summary>
	public UIButton[] errorButtons = new UIButton[2];
	public UIButton[] inputButtons = new UIButton[2];
	public UIButton[] confirmButtons = new UIButton[3];
	public GameObject[] webPlayerDisabledControls;
	public GameObject[] mobileDisabledControls;

	private Lobby.OnConfirm errorCallback;
	/// <summary>
	/// ShowInput sets this field and ShowConfirmWindow sets the next one. Each holds a single
	/// delegate, so a popup opened before the previous one is answered takes over its callback.
	/// </summary>
	private Lobby.OnConfirm inputCallback;
	private Lobby.OnConfirm confirmCallback;

	//new game window
	public UIScrollList newGameMapList;
	public UIScrollList newGameFactionList;
	/// <summary>
	/// GUICreateGame reads index 0 as single player, 1 as hot seat and 2 as an online challenge
	/// that needs selectedPlayer and a connection.
	/// </summary>
	public UIRadioBtn[] newGameRadio = new UIRadioBtn[3];
	public UIStateToggleBtn[] newGameOptions; //0: special terrain, 1:random factions
	public UIButton newGamePlayerButton;

	//player select window
	public UIScrollList factionWindowList;
	public UITextField plrsNameEdit;
	public UIScrollList plrsList;
	/// <summary>
	/// When plrsRadio1[1] is set, plrsNameEdit is shown and focused (GUIOnPlrsRadio).
	/// </summary>
	public UIRadioBtn[] plrsRadio1 = new UIRadioBtn[2];
	public UIRadioBtn[] plrsRadio2 = new UIRadioBtn[3];

	//play matches panel
	public UIScrollList matchList;
	public PackedSprite matchesWaitAni;
	public SpriteText matchesHelpText;
	public PackedSprite matchesIndicator;
	/// <summary>
	/// Index 1 becomes delete, decline or give-up and index 2 becomes load or accept, depending on
	/// the selected match (GUIOnSelectMatch). Index 0 is hidden only while a refresh is running.
	/// </summary>
	public UIButton[] matchButtons = new UIButton[3];

	//login
	public UITextField edLoginName;
	public UITextField edLoginPass;
	public UIStateToggleBtn cRememberName;
	public UIStateToggleBtn cRememberPass;
	/// <summary>
	/// IsConnected shows entry 0 while offline and entry 1 while connected, never both.
	/// </summary>
	public UIButton[] connectionButtons;

	//register
	public UITextField edRegEmail;
	public UITextField edRegPass;
	public UITextField edRegPubName;

	//endgame
	public SpriteText endMessage;
	public PackedSprite endIcon;

	//my profile
	public SpriteText[] profileFields;
	public UIButton changePwButton;
	public SpriteText[] ownedFeatures;

	//settings
	public UIStateToggleBtn fastWeaponsOption;
	public UIStateToggleBtn[] gfxOptions; //0 antialiasing, 1shadows, 2 fullscreen
	public UIScrollList gfxResolutions;
	public UIScrollList gfxQuality;
	public UISlider soundVolume;
	public UISlider soundVolumeIG;
	public UIStateToggleBtn mobileShowPlants;
	public UIStateToggleBtn mobileShadows;

	//news
	public PackedSprite[] inputImages;
	public PackedSprite[] newsStatusIco;
	public SpriteText[] newsStatusMsg;
	public PackedSprite advertLoadAni;
	public GameObject advert;
	public SpriteText[] top5Names;
	public SpriteText[] top5Scores;
	public SpriteText newHelpMsg;
	public UIScrollList newsList;

	//two-player-game variables
	public PhotonClient net {
		get;
		private set;
	}

	/// <summary>
	/// Starts far in the past so the first GUIRefreshMatches passes the timeout check, as long as
	/// Game.LOBBY_REFRESH_TIMEOUTS is under 1000 seconds.
	/// </summary>
	float matchListRefresh = -1000f;

	/// <summary>
	/// Map ids start at 1 because the map list is filled from Data.MAP_NAMES index 1. List item 0
	/// therefore carries id 1, which GUIShowNewGamePanel relies on when it selects item 0.
	/// </summary>
	byte selectedMap = 1;
	/// <summary>
	/// Null means no opponent was ever chosen and hits the "must select" check. The error paths set
	/// it to string.Empty instead, which then fails the length check.
	/// </summary>
	string selectedPlayer;

	//first turn delay hack
	float timer;

	//keep track of the active menu panel
	int activePanel;

	/// <summary>
	/// Holds the old password between the two input popups of the change-password flow. It is
	/// cleared once both values are sent.
	/// </summary>
	string pwChange;

	//tooltip
	SpriteText tooltipText;
	IUIObject lastHoverTip;

	//for showing something after an error is shown
	string panelAfterErrMsg;

	//show this window after an error is closed
	string windowsAfterMsg;

	/// <summary>
	/// Set after a challenge is sent and consumed by GUIShowContinuePanel, which then refreshes the
	/// list once.
	/// </summary>
	bool matchesNeedRefresh;

	//tutorial
	public UIPanelManager tuturialPanel;
	public SpriteText tutorialMessage;
	public UIButton[] tutorialButtons;
	public Transform tutorialArrow;

	//bug report
	public UIButton bugButton;

	void Awake() {
		// Keeps the player updating while unfocused, so network callbacks are still handled in the
		// background.
		Application.runInBackground = true;
		// The object survives Application.LoadLevel, so OnLevelWasLoaded and OnMatchLoaded still
		// reach this instance after a map loads.
		DontDestroyOnLoad(this.gameObject);
	}

	void Start() {
		state = State.Init;
		advert.SetActiveRecursively(false);
		bugButton.Hide(true);
		bugButton.gameObject.SetActiveRecursively(false);
		// Registers with the Game singleton here. The rest of the setup waits for the first
		// LateUpdate through State.Init.
		Game.Instance.lobby = this;
	}

	void LateUpdate() {
		// The 0.2 second timer set by _LoadGameRoom, GUI_StartTutorial or GUICreateGame runs down
		// here. The level then loads after the wait message has been brought in. ShowLobby(false)
		// leaves state at InGame.
		if (state == State.LoadMap) {
			timer -= Time.deltaTime;
			if (timer <= 0) {
				timer = 0;
				state = State.Loading;
				ShowLobby(false);
				chat.HideChat(true);
				Application.LoadLevel("map_main");
			}
		}
		else if (state == State.Init) {
			// The order matters. The net subscription exists before anything is sent, and
			// LoadPrefs runs before InitGUI, because InitGUI copies the decrypted Game.Instance.nm
			// and pw into the login fields.
			Game.Instance.CheckGame();
			net = PhotonClient.Instance;
			net.Subscribe(OnNetResponse, OnNetEvent);
			LoadPrefs();
			InitGUI();
			StartMusic();
			chat.Init();
			// Both branches set LoginWindow. In demo mode the demo popup appears first, and
			// GUIConfirmDemo then opens the login window because of this state.
			if (Game.Instance.IS_DEMO) {
				state = State.LoginWindow;
				ShowDemo();
			}
			else {
				state = State.LoginWindow;
				popupManager.BringIn("login_window");
				UIManager.instance.FocusObject = edLoginName;
			}
		}
		else if (state == State.LoginWindow) {
			// Tab toggles focus between the name and password fields. If focus is on anything that
			// is not a text field, it moves to the name field.
			if (Input.GetKeyUp(KeyCode.Tab)) {
				if (UIManager.instance.FocusObject is UITextField) {
					UIManager.instance.FocusObject = ((UITextField)UIManager.instance.FocusObject == edLoginName ? edLoginPass : edLoginName);
				}
				else {
					UIManager.instance.FocusObject = edLoginName;
				}
			}
		}
		else if (state == State.RegWindow) {
			// Tab cycles e-mail, password, public name, then back to e-mail. If focus is on a text
			// field outside this set, it stays where it is.
			if (Input.GetKeyUp(KeyCode.Tab)) {
				if (UIManager.instance.FocusObject is UITextField) {
					if ((UITextField)UIManager.instance.FocusObject == edRegEmail) {
						UIManager.instance.FocusObject = edRegPass;
					}
					else if ((UITextField)UIManager.instance.FocusObject == edRegPass) {
						UIManager.instance.FocusObject = edRegPubName;
					}
					else if ((UITextField)UIManager.instance.FocusObject == edRegPubName) {
						UIManager.instance.FocusObject = edRegEmail;
					}
				}
				else {
					UIManager.instance.FocusObject = edRegEmail;
				}
			}
		}
	}

	void InitGUI() {
		if (Application.isWebPlayer) {
			foreach (GameObject obj in webPlayerDisabledControls) obj.SetActiveRecursively(false);
		}

		mobileShowPlants.gameObject.SetActiveRecursively(false);
		mobileShadows.gameObject.SetActiveRecursively(false);

		inputImages[1].Hide(true);
		inputImages[1].gameObject.SetActiveRecursively(false);

		advertLoadAni.StopAnim();
		advertLoadAni.Hide(true);

		// The tooltip's first child must carry the SpriteText that ShowTooltip writes into.
		tooltipText = tooltip.GetChild(0).GetComponent<SpriteText>();


		ShowHUD(false);
		HideTooltip();

		// Puts the connection buttons and the match panel into their offline state before any
		// login.
		IsConnected(false);

		newGameMapList.AddValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnNGMapValueChange));
		newGameRadio[0].SetValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnNGRadio));
		newGameRadio[1].SetValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnNGRadio));
		newGameRadio[2].SetValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnNGRadio));
		plrsRadio1[0].SetValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnPlrsRadio));
		plrsRadio1[1].SetValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnPlrsRadio));

		edRegEmail.Text = string.Empty;
		edRegPass.Text = string.Empty;
		edRegPubName.Text = string.Empty;
		errMessage.Text = string.Empty;

		edLoginName.Text = Game.Instance.nm;
		edLoginPass.Text = Game.Instance.pw;

		// In demo mode only map 1 counts as owned, so every other map gets the cannot-use overlay.
		// GUICreateGame also refuses maps above 1 in demo mode.
		if (Game.Instance.IS_DEMO) {
			// Index 0 of Data.MAP_NAMES is skipped. Each item's data is the byte map id that
			// GUIOnNGMapValueChange later unboxes into selectedMap.
			for (byte i = 1; i < Data.MAP_NAMES.Length; i++) {
				CreateIconTextListItem(newGameMapList, mapIconFab, i, i == 1, Data.MAP_NAMES[i]);
			}
		}
		else {
			for (byte i = 1; i < Data.MAP_NAMES.Length; i++) {
				CreateIconTextListItem(newGameMapList, mapIconFab, i, true, Data.MAP_NAMES[i]);
			}
		}

		newGameMapList.RepositionItems();
		matchList.AddValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnSelectMatch));

		matchesWaitAni.Hide(true);
		matchesWaitAni.gameObject.SetActiveRecursively(false);

		matchButtons[0].Hide(false);
		matchButtons[1].Hide(true);
		matchButtons[2].Hide(true);

		soundVolume.AddValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnSoundVolume));
		soundVolumeIG.AddValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnSoundVolumeIG));
	}

	/// <summary>
	/// Besides swapping the connect and disconnect buttons, this resets the match panel to empty,
	/// with the wait animation off, the help text shown and only matchButtons[0] visible.
	/// </summary>
	void IsConnected(bool yes) {
		connectionButtons[0].Hide(yes);
		connectionButtons[1].Hide(!yes);

		matchesWaitAni.Hide(true);
		matchesWaitAni.gameObject.SetActiveRecursively(false);
		matchesHelpText.Hide(false);
		matchList.ClearList(true);
		matchButtons[0].Hide(false);
		matchButtons[1].Hide(true);
		matchButtons[2].Hide(true);
	}

	void CreateIconTextListItem(UIScrollList list, GameObject iconFab, byte i, bool owned, string name) {
		// Pads the id to two digits to form the icon animation name: 3 becomes "03" and 12 stays
		// "12".
		string ico = (i < 10 ? "0" : string.Empty) + i;
		GameObject item = (GameObject)Instantiate(icoTxtItemFab);
		SDListItem sds = item.GetComponent<SDListItem>();
		sds.Text = name;
		sds.data = i;
		GameObject obj = (GameObject)Instantiate(iconFab);
		obj.name = "icon";
		obj.transform.parent = sds.transform;
		obj.transform.localPosition = new Vector3(-130f, 0, -1f);
		obj.GetComponent<PackedSprite>().PlayAnim(ico);
		sds.AddChild(obj);

		// Unowned entries get an extra overlay icon at x -103 and z -2, next to the map icon at x
		// -130 and z -1.
		if (!owned) {
			obj = (GameObject)Instantiate(cantUseIconFab);
			obj.transform.parent = sds.transform;
			obj.transform.localPosition = new Vector3(-103f, 0, -2f);
			sds.AddChild(obj);
		}

		list.AddItem(sds);
	}

	#region LEVEL

	public void OnLevelWasLoaded(int level)
	{
		// Level index 1 is treated as the lobby scene coming back. It restores the lobby (state
		// becomes None), drops the game and tutorial references and sets the GUI camera back to
		// solid colour.
		if (level == 1)
		{
			HideLastPopup();
			ShowLobby(true);
			chat.SetInlobby();
			guiCam.clearFlags = CameraClearFlags.SolidColor;
			this.game = null;
			this.tutorial = null;
		}
	}

	/// <summary>
	/// Clearing only depth lets the map that other cameras render show through behind the GUI
	/// camera. HUD and in-game chat are turned on at the same time.
	/// </summary>
	public void OnMatchLoaded(GameController game) {
		state = State.InGame;
		this.game = game;
		ShowHUD(true);
		chat.SetIngame(game);
		guiCam.clearFlags = CameraClearFlags.Depth;
	}

	/// <summary>
	/// Clears the game and tutorial references while a new scene loads, so tutorial and exit calls
	/// cannot reach the old controller.
	/// </summary>
	public void OnLoadGameFront() {
		ShowHUD(false);
		chat.HideChat(true);
		ShowWaitMessage("Loading ... ");
		this.game = null;
		this.tutorial = null;
	}

	/// <summary>
	/// The lobby is hidden by moving its container 5000 units up, not by deactivating it. Showing
	/// or hiding it also sets state to None or InGame.
	/// </summary>
	void ShowLobby(bool show) {
		if (show) {
			state = State.None;
			lobby_container.transform.localPosition = Vector3.zero;
		}
		else {
			state = State.InGame;
			lobby_container.transform.localPosition = new Vector3(0f, 5000f, 0f);
		}
	}

	/// <summary>
	/// The HUD is hidden by the same 5000 unit offset, so its components stay active.
	/// </summary>
	void ShowHUD(bool show) {
		if (show) {
			hud.transform.localPosition = Vector3.zero;
		}
		else {
			hud.transform.localPosition = new Vector3(0f, 5000f, 0f);
		}
	}

	#endregion

	#region NETWORK

	/// <summary>
	/// Operation codes without a case are ignored.
	/// </summary>
	public void OnNetResponse(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		switch (op) {
			case OperationCode.JoinGameRoom: NetHandle_JoinGameRoom(op, code, res); break;
			case OperationCode.GetMatchList: NetHandle_GetMatchList(op, code, res); break;
			case OperationCode.CreateChallenge: NetHandle_CreateChallenge(op, code, res); break;
			case OperationCode.Login: NetHandle_Login(op, code, res); break;
			case OperationCode.EstablishEncryption: NetHandle_EstablishEncryption(op, code, res); break;
			case OperationCode.CheckVersion: NetHandle_CheckVersion(op, code, res); break;
			case OperationCode.Connect: NetHandle_Connect(op, code, res); break;
			case OperationCode.Disconnected: NetHandle_Disconnected(op, code, res); break;
			case OperationCode.Register: NetHandle_Register(op, code, res); break;
			case OperationCode.RemoveMatch: NetHandle_RemoveMatch(op, code, res); break;
			case OperationCode.ConfirmDraw: NetHandle_ConfirmDraw(op, code, res); break;
			case OperationCode.News: NetHandle_News(op, code, res); break;
			case OperationCode.ChangePw: NetHandle_ChangePw(op, code, res); break;
			case OperationCode.RecoverPw: NetHandle_RecoverPw(op, code, res); break;
		}
	}

	public void OnNetEvent(EventCode ev, Dictionary<byte, object> res) {
		switch (ev) {
			case EventCode.ChallengeAccepted: NetHandle_ChallengeAccepted(ev, res); break;
			case EventCode.Challenge: NetHandle_NewChallenge(ev, res); break;
			case EventCode.NotifyTurnChange: NetHandle_NotifyTurnChange(ev, res); break;
			case EventCode.NotifyMatchRemoved: NetHandle_NotifyMatchRemoved(ev, res); break;
			case EventCode.ConfirmDraw: NetHandle_ConfirmDraw(ev, res); break;
			case EventCode.UpdateStatusScore: NetHandle_UpdateStatusScore(ev, res); break;
		}
	}

	/// <summary>
	/// The removal payload may also carry a status line or score, so it goes through
	/// UpdateScoreAndStatus.
	/// </summary>
	void NetHandle_NotifyMatchRemoved(EventCode ev, Dictionary<byte, object> res) {
		string matchId = (string)res[ParameterCode.MatchId];
		RemoveMatchFromList(matchId);

		UpdateScoreAndStatus(res);
	}

	void NetHandle_NotifyTurnChange(EventCode ev, Dictionary<byte, object> res) {
		string matchId = (string)res[ParameterCode.MatchId];
		int turn = (int)res[ParameterCode.TurnNumber];
		bool yourTurn = (bool)res[ParameterCode.YourTurn];
		// Passes status "1" so the entry shows the turn text and icon, not the pending text.
		UpdateMatchList(matchId, yourTurn, turn, "1");
	}

	void NetHandle_NewChallenge(EventCode ev, Dictionary<byte, object> res) {
		string data = (string)res[ParameterCode.GameSessionInfo];
		// Returns true when the new entry is waiting on this player. The alert plays only if the
		// match panel (activePanel 2) is not already open; an entry that is not keeps the alert
		// of the others.
		bool attention = _AddmatchToList(data);
		// The help text is shown only while the list is empty.
		if (matchList.Count > 0) {
			matchesHelpText.Hide(true);
		}

		if (attention && activePanel != 2) {
			matchesIndicator.PlayAnim(0);
			alertSound.Play();
		}
		else if (activePanel == 2) {
			matchesIndicator.StopAnim();
		}
	}

	void NetHandle_ChallengeAccepted(EventCode ev, Dictionary<byte, object> res) {
		string matchId = (string)res[ParameterCode.MatchId];
		// An accepted challenge becomes a running match on turn 1 with the opponent to move.
		UpdateMatchList(matchId, false, 1, "1");
	}

	void _LoadGameRoom(Dictionary<byte, object> res) {
		Game.Instance.gameType = Game.GameType.MultiPlayer;
		Game.Instance.matchId = (string)res[ParameterCode.MatchId];
		byte map = (byte)res[ParameterCode.MapId];
		// The map id is padded into a three-character scene name: map 7 gives "0" + "0" + "7" =
		// "007", and map 12 gives "012".
		Game.Instance.mapName = "0" + (map < 10 ? "0" : string.Empty) + map;

		ShowWaitMessage("Loading ...");
		// Input stays blocked from here until the level load, so no other button can start a
		// second action.
		UIManager.instance.blockInput = true;
		timer = 0.2f;
		state = State.LoadMap;
	}

	void NetHandle_JoinGameRoom(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		// HideLastPopup dismisses the "Downloading match data" wait popup before the load begins.
		if (code == ReturnCode.SUCCESS) {
			HideLastPopup();
			_LoadGameRoom(res);
		}
		else {
			// A server-supplied message wins over the generic text.
			if (res.ContainsKey(ParameterCode.Message)) {
				ShowMessage((string)res[ParameterCode.Message]);
			}
			else {
				ShowMessage("The match could not be loaded.");
			}
		}
	}

	void NetHandle_RemoveMatch(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		// Only a delete started by _GUIDeleteMatch dismisses the wait popup here.
		if (state == State.WaitDeleteMatch) {
			state = State.None;
			HideLastPopup();
		}

		if (code == ReturnCode.SUCCESS) {
			// The deleted row is taken to be the one still selected. RemoveMatchFromList clears
			// the selection when an event removes a row first.
			if (matchList.SelectedItem != null) {
				matchButtons[1].Hide(true);
				matchButtons[2].Hide(true);
				matchList.RemoveItem(matchList.SelectedItem.Index, true);
				if (matchList.Count == 0) {
					matchesHelpText.Hide(false);
				}
			}

			UpdateScoreAndStatus(res);
		}
	}

	void NetHandle_ConfirmDraw(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		if (code == ReturnCode.SUCCESS) {
			UpdateScoreAndStatus(res);

			if (res.ContainsKey(ParameterCode.Score)) {
				string playerRanking = (string)res[ParameterCode.Score];
				// Score has the form rating,wins,losses,draws,quits, so "1200,5,3,1,0" sets rating
				// 1200, wins 5, losses 3, draws 1 and quits 0. Fewer than five fields throws.
				string[] split = playerRanking.Split(',');

				Game.Instance.my_rating = Util.ParseInt(split[0]);
				Game.Instance.my_wins = Util.ParseInt(split[1]);
				Game.Instance.my_losses = Util.ParseInt(split[2]);
				Game.Instance.my_draws = Util.ParseInt(split[3]);
				Game.Instance.my_quits = Util.ParseInt(split[4]);
				UpdateProfileScoreGUI();
			}
		}
	}

	void NetHandle_ConfirmDraw(EventCode ev, Dictionary<byte, object> res) {
		// The event may come without a match id, in which case only score and status are updated.
		if (res.ContainsKey(ParameterCode.MatchId)) {
			string matchId = (string)res[ParameterCode.MatchId];
			RemoveMatchFromList(matchId);
		}

		UpdateScoreAndStatus(res);
	}

	bool _AddmatchToList(string encodedMatchData) {
		bool yourTurn = false;

		// The record needs eight fields in the order id, name, map, status, player1, player2,
		// turn, player index. For example, "m1,duel,3,1,alpha,beta,4,1" for local name "Beta"
		// gives my_turn true, "Your turn\nTurn 4", the player_turn icon and a place at the top.
		string[] split = encodedMatchData.Split(',');
		GameSessionInfo info = new GameSessionInfo();
		info.id = split[0];
		info.match_name = split[1];
		info.map = Util.ParseInt(split[2]);
		info.status = split[3];
		info.player1_nm = split[4];
		info.player2_nm = split[5];
		info.turn_number = Util.ParseInt(split[6]);
		int player_idx = Util.ParseInt(split[7]);
		// The local player's side is found by comparing player 1's name with Game.Instance.name,
		// ignoring case.
		bool iamplayer_one = info.player1_nm.ToLower().Equals(Game.Instance.name.ToLower());
		// A player index of 0 means player one is to move and 1 means player two.
		info.my_turn = (iamplayer_one && player_idx == 0) || (!iamplayer_one && player_idx == 1);

		GameObject go = (GameObject)Instantiate(matchItemFab);
		Transform tr = go.transform;
		SDListItem item = go.GetComponent<SDListItem>();
		item.data = info;

		// info.map indexes Data.MAP_NAMES directly, so the server's map id has to be within that
		// array.
		tr.FindChild("text_map").GetComponent<SpriteText>().Text = Data.MAP_NAMES[info.map] + ": " + info.match_name;
		// An empty second name shows "?" in the versus line.
		tr.FindChild("text_vs").GetComponent<SpriteText>().Text = info.player1_nm + " vs " + (info.player2_nm.Length == 0 ? "?" : info.player2_nm);
		SpriteText txtstatus = tr.FindChild("text_status").GetComponent<SpriteText>();

		string ico = (info.map < 10 ? "0" : string.Empty) + info.map;
		GameObject obj = (GameObject)Instantiate(mapIconFab);
		obj.name = "map_icon";
		obj.transform.parent = item.transform;
		obj.transform.localPosition = new Vector3(-400f, 0, -1f);
		obj.GetComponent<PackedSprite>().PlayAnim(ico);
		item.AddChild(obj);

		string matchico = "wait_start";
		// A pending challenge counts as needing attention only when my_turn is set, which the
		// status text reports as waiting for you to accept.
		if (info.status == "0") { //pending
			if (info.my_turn) yourTurn = true;
			txtstatus.Text = "Waiting for " + (info.my_turn ? "you" : "opponent") + " to accept";
		}
		else {
			if (info.my_turn) {
				yourTurn = true;
				matchico = "player_turn";
				txtstatus.Text = "Your turn\n";
			}
			else {
				matchico = "opp_turn";
				txtstatus.Text = "Opponent's turn\n";
			}
			txtstatus.Text += "Turn " + info.turn_number;
		}

		obj = (GameObject)Instantiate(matchStatusIconFab);
		obj.name = "status_icon";
		obj.transform.parent = item.transform;
		obj.transform.localPosition = new Vector3(240f, 0, -1f);
		obj.GetComponent<PackedSprite>().PlayAnim(matchico);
		item.AddChild(obj);

		// Entries waiting on this player are inserted at the top, and the others are appended in
		// arrival order.
		if (info.my_turn) matchList.InsertItem(item, 0); else matchList.AddItem(item);

		return yourTurn;
	}

	void NetHandle_GetMatchList(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		// The panel is reset before the result is checked, so a failed request also ends with an
		// empty list and the wait animation off.
		matchesWaitAni.Hide(true);
		matchesWaitAni.gameObject.SetActiveRecursively(false);
		matchesHelpText.Hide(false);
		matchList.ClearList(true);
		matchButtons[0].Hide(false);
		matchButtons[1].Hide(true);
		matchButtons[2].Hide(true);

		if (code == ReturnCode.SUCCESS) {
			if (res.ContainsKey(ParameterCode.MatchList)) {
				string[] split = (string[])res[ParameterCode.MatchList];

				bool yourTurn = false;

				// Every record is added. The flag is set if any of them waits on this player.
				foreach (string data in split) {
					if (_AddmatchToList(data)) {
						yourTurn = true;
					}
				}

				if (matchList.Count > 0) {
					matchesHelpText.Hide(true);
				}

				// The alert fires only when some match needs attention and the match panel is
				// closed; in every other case the indicator stops.
				if (yourTurn && activePanel != 2) {
					matchesIndicator.PlayAnim(0);
					alertSound.Play();
				}
				else {
					matchesIndicator.StopAnim();
				}
			}
		}
	}

	void NetHandle_CreateChallenge(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		if (code == ReturnCode.SUCCESS) {
			// A created challenge opens its match right away through the same path as joining one.
			HideLastPopup();
			_LoadGameRoom(res);
		}
		else {
			if (res.ContainsKey(ParameterCode.Message)) {
				ShowMessage((string)res[ParameterCode.Message]);
			}
			else {
				ShowMessage("The match could not be created.");
			}
		}
	}

	void NetHandle_Login(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		// Success needs both a SUCCESS code and a UserName. The Score field is then read without a
		// check, so it has to be present too.
		if (code == ReturnCode.SUCCESS && res.ContainsKey(ParameterCode.UserName)) {
			state = State.None;

			HideLastPopup();
			IsConnected(true);

			Game.Instance.name = (string)res[ParameterCode.UserName];

			string data = (string)res[ParameterCode.Score];
			string[] split = data.Split(',');

			Game.Instance.my_rating = Util.ParseInt(split[0]);
			Game.Instance.my_wins = Util.ParseInt(split[1]);
			Game.Instance.my_losses = Util.ParseInt(split[2]);
			Game.Instance.my_draws = Util.ParseInt(split[3]);
			Game.Instance.my_quits = Util.ParseInt(split[4]);
			UpdateProfileScoreGUI();

			// After login, chat connects and the match list and news are requested. Their replies
			// come back through NetHandle_GetMatchList and NetHandle_News.
			chat.Connect();
			RefreshMatchList();
			RefreshNews();
		}
		else {
			state = State.LoginWindow;
			// Without a server message, a generic credential error is shown, and the login window
			// reopens when it is closed.
			string err = res.ContainsKey(ParameterCode.Message) ? (string)res[ParameterCode.Message] : "Invalid E-Mail or Password."; 
			ShowMessage(
				"login_window",
				"close",
				err);
		}
	}

	void NetHandle_EstablishEncryption(OperationCode op,  ReturnCode code, Dictionary<byte, object> res) {
		if (code == ReturnCode.SUCCESS) {
			// The same encryption step serves registration and login, chosen by state.
			// Registration sends the trimmed field values; login sends the credentials GUILogin
			// stored on Game.Instance.
			if (state == State.RegisterWait) {
				net.Send(OperationCode.Register, ChannelCode.Default, new Dictionary<byte, object>() {
					{ParameterCode.Email, edRegEmail.Text},
					{ParameterCode.Password, edRegPass.Text},
					{ParameterCode.PublicUserName, edRegPubName.Text},
				}, true);
			}
			else {
				net.Send(OperationCode.Login, ChannelCode.Default, new Dictionary<byte, object>() {
					{ParameterCode.Email, Game.Instance.nm},
					{ParameterCode.Password, Game.Instance.pw},
				}, true);
			}
		}
		else {
			state = State.LoginWindow;
			ShowMessage(
				"login_window",
				"close",
				"Security error: Cannot continue.");
		}
	}

	void NetHandle_CheckVersion(OperationCode op,  ReturnCode code, Dictionary<byte, object> res) {
		if (code == ReturnCode.SUCCESS && res.ContainsKey(ParameterCode.Version)) {
			// The client continues only when the server version string equals Data.GAME_VERSION
			// exactly.
			if (((string)res[ParameterCode.Version]).Equals(Data.GAME_VERSION)) {
				ShowWaitMessage("Please wait ...");
				net.EstablishEncryption();
			}
			else {
				// A mismatch passes an empty follow-up window, so closing the message only
				// dismisses it and the login window does not come back.
				state = State.None;
				ShowMessage(
					string.Empty,
					"close",
					"Error: You need to the latest game client to use online features. Please visit the game's website for more information.");
			}
		}
		else {
			state = State.LoginWindow;
			ShowMessage(
				"login_window",
				"close",
				"Error: Version check failed. Please try to reconnect.");
		}
	}

	void NetHandle_Connect(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		if (code == ReturnCode.SUCCESS) {
			// Connect success starts one of two flows. PwRecoverWait sends RecoverPw with
			// inputEdit[0].Text, the e-mail from the recovery input. Any other state starts the
			// version check. A failed connect code is not handled here.
			if (state == State.PwRecoverWait) {
				net.Send(OperationCode.RecoverPw, ChannelCode.Default, new Dictionary<byte, object>() {
					{ParameterCode.Email, inputEdit[0].Text}
				});
			}
			else {
				ShowWaitMessage("Checking version ...");
				net.Send(OperationCode.CheckVersion);
			}
		}
	}

	void NetHandle_Disconnected(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		IsConnected(false);
		// An ERROR code moves state to LoginWindow, so the Disconnect branch below does not also
		// run for it.
		if (code == ReturnCode.ERROR) {
			state = State.LoginWindow;
			ShowMessage(
				"login_window",
				"close",
				"Error: Disconnected from server.");
		}

		// A disconnect the user asked for through _GUI_Disconnect dismisses the "Please wait"
		// popup here.
		if (state == State.Disconnect) {
			state = State.None;
			HideLastPopup();
		}
	}

	void NetHandle_Register(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		if (code == ReturnCode.SUCCESS) {
			state = State.LoginWindow;
			ShowMessage(
				"login_window",
				"close",
				"Registration Completed. You may now login.");
		}
		else {
			// On failure the state returns to RegWindow, so the Tab cycling applies again when the
			// reg window is shown after the message.
			state = State.RegWindow;

			if (res.ContainsKey(ParameterCode.Message)) {
				ShowMessage(
					"reg_window",
					"close",
					"Registration failed: " + (string)res[ParameterCode.Message]);
			}
			else {
				ShowMessage(
					"reg_window",
					"close",
					"Registration failed: unknown error. Please try again.");
			}
		}
	}

	void NetHandle_ChangePw(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		if (code == ReturnCode.SUCCESS) {
			ShowMessage("Your password has been changed.");
		}
		else {
			ShowMessage("Error. Failed to change your password.");
		}
	}

	void NetHandle_RecoverPw(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		// The connection that _GUIRecoverPw opened is closed whatever the outcome.
		net.Disconnect();
		state = State.LoginWindow;
		if (code == ReturnCode.SUCCESS) {
			ShowMessage(
				"login_window",
				"ok",
				"You should receive an e-mail with your new password in a few minutes. Please check your spam box too.");
		}
		else {
			ShowMessage(
				"login_window",
				"ok",
				"An error occured. Please make sure you entered a valid e-mail address or try again later.");
		}
	}

	void NetHandle_News(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		if (res.ContainsKey(ParameterCode.News)) {
			string[] arrnews = (string[])res[ParameterCode.News];
			// AddStatusMessage ignores positions above 3, so only the first four news strings are
			// shown.
			if (arrnews.Length > 0) {
				for (int i = 0; i < arrnews.Length; i++) AddStatusMessage(i, arrnews[i]);
			}
		}

		if (res.ContainsKey(ParameterCode.ScoreList)) {
			string top5 = (string)res[ParameterCode.ScoreList];
			// ScoreList has the form name,score;name,score;. For example, "alpha,10;beta,8;" fills
			// two rows. The empty piece after the last ';' is skipped, and so is any piece without
			// exactly two fields.
			string[] mytop5 = top5.Split(';');
			char[] div = new char[] { ',' };
			string[] mydiv;
			int j = 0;
			foreach (string s in mytop5) {
				if (string.IsNullOrEmpty(s)) continue;
				mydiv = s.Split(div);
				if (mydiv.Length == 2) {
					top5Names[j].Text = mydiv[0];
					top5Scores[j].Text = mydiv[1];
					top5Names[j].Hide(false);
					top5Scores[j].Hide(false);
					j++;
					// j counts filled rows, so the loop stops after the fifth one and the five
					// top5 label slots are never overrun.
					if (j > 4) break;
				}
			}
		}

		if (res.ContainsKey(ParameterCode.MatchData)) {
			string[] newsData = (string[])res[ParameterCode.MatchData];
			// An empty array keeps the old news items and only changes the help text.
			if (newsData.Length > 0) {
				newsList.ClearList(true);
				newHelpMsg.Hide(true);
				newHelpMsg.gameObject.SetActiveRecursively(false);
				foreach (string s in newsData) {
					newsList.CreateItem(newsItemFab, s);
				}
			}
			else {
				newHelpMsg.Text = "no new news topics.";
			}
		}
		else {
			newHelpMsg.Text = "no new news topics.";
		}

	}

	void NetHandle_UpdateStatusScore(EventCode ev,  Dictionary<byte, object> res) {
		UpdateScoreAndStatus(res);
	}

	public void GUIEnterKey(){
		// Opens a single plain-text field. password_fields 0 leaves it unmasked.
		ShowInput(_GUIEnterKey, new string[] { string.Empty, null }, new string[] { "Enter unlock key", null }, 0);
	}

	/// <summary>
	/// The bool overload matches OnConfirm, so a validation message can reopen the key input when
	/// closed.
	/// </summary>
	public void GUIEnterKey(bool rightButton) {
		GUIEnterKey();
	}

	public void _GUIEnterKey(bool rightButton) {
		if (rightButton) {
			if (string.IsNullOrEmpty(inputEdit[0].Text)) {
				ShowMessage(GUIEnterKey, "ok", "Please enter a gamekey.");
				return;
			}

			// A key has to be exactly 12 characters after the empty check.
			if (inputEdit[0].Text.Length != 12) {
				ShowMessage(GUIEnterKey, "ok", "Please enter a valid gamekey.");
				return;
			}

			ShowWaitMessage("Please wait ...");
		}
	}

	public void GUIExit() {
		Application.Quit();
	}

	public void GUIErrorButton1() {
		popupManager.Dismiss();

		// Each error button dismisses first, then calls errorCallback or, without one, brings in
		// panelAfterErrMsg.
		if (this.errorCallback != null) {
			errorCallback(false);
		}
		else if(panelAfterErrMsg != null) {
			popupManager.BringIn(panelAfterErrMsg);
		}
	}

	public void GUIErrorButton2() {
		popupManager.Dismiss();

		if (this.errorCallback != null) {
			errorCallback(true);
		}
		else if(panelAfterErrMsg != null) {
			popupManager.BringIn(panelAfterErrMsg);
		}
	}

	public void GUIInputOk() {
		// Dismissing before the callback lets the callback open the next popup, as
		// _GUIChangePassword_1 does with its second input.
		popupManager.Dismiss();

		if (inputCallback != null) {
			inputCallback(true);
		}
	}

	public void GUIInputCancel() {
		popupManager.Dismiss();

		if (inputCallback != null) {
			inputCallback(false);
		}
	}

	public void GUIConfirmYes() {
		// Both yes buttons pass true. A null confirmCallback, as in GUIResetTips, just closes the
		// window.
		popupManager.Dismiss();

		if (confirmCallback != null) {
			confirmCallback(true);
		}
	}

	public void GUIConfirmYes2() {
		popupManager.Dismiss();

		if (confirmCallback != null) {
			confirmCallback(true);
		}
	}

	public void GUIConfirmNo() {
		popupManager.Dismiss();

		if (confirmCallback != null) {
			confirmCallback(false);
		}
	}

	public void ShowDemo() {
		popupManager.BringIn("demo_window");
	}

	public void GUIConfirmDemo() {
		popupManager.Dismiss();

		// The login window opens only if nothing has moved state away from LoginWindow since Init.
		if (state == State.LoginWindow) {
			state = State.LoginWindow;
			popupManager.BringIn("login_window");
			UIManager.instance.FocusObject = edLoginName;
		}
	}

	public void GUIDoDisconnect() {
		// "yes" is the right button, so rightButton true in _GUI_Disconnect means disconnect.
		ShowConfirmWindow(_GUI_Disconnect, "Do you want to disconnect from the game server?", "no", "yes");
	}

	public void _GUI_Disconnect(bool rightButton) {
		if (rightButton) {
			// State Disconnect tells NetHandle_Disconnected to dismiss the wait popup when the
			// disconnect arrives.
			state = State.Disconnect;
			ShowWaitMessage("Please wait ...");
			IsConnected(false);
			net.Disconnect();
		}
		else {
			HideLastPopup();
		}
	}

	public void GUIDoConnect() {
		state = State.LoginWindow;
		popupManager.BringIn("login_window");
		UIManager.instance.FocusObject = edLoginName;
	}

	public void GUICancelLogin() {
		// Closes the login popup and resets to offline even when no connection was made.
		HideLastPopup();
		IsConnected(false);
		net.Disconnect();
	}

	/// <summary>
	/// Trimmed values go to Game.Instance, and the emptiness check reads them.
	/// The stored credentials are what NetHandle_EstablishEncryption sends later.
	/// </summary>
	public void GUILogin() {
		Game.Instance.nm = edLoginName.Text.Trim();
		Game.Instance.pw = edLoginPass.Text.Trim();

		// Both trimmed values have to be non-empty. SavePrefs runs before connecting, so the
		// remember toggles and credentials are stored even if the login then fails.
		if (!string.IsNullOrEmpty(Game.Instance.nm) && !string.IsNullOrEmpty(Game.Instance.pw)) {
			SavePrefs();
			state = State.LoginWait;
			ShowWaitMessage("Connecting ...");
			net.Connect();
		}
		else {
			ShowMessage(
				"login_window",
				"ok",
				"Login failed. Please make sure you've entered the correct login name and password.");
		}
	}

	public void GUIRegisterStart() {
		state = State.RegWindow;
		popupManager.BringIn("reg_window");
	}

	public void GUICancelReg() {
		state = State.LoginWindow;
		popupManager.BringIn("login_window");
	}

	public void GUIDoRegister() {
		// The trimmed text is written back into the fields, because NetHandle_EstablishEncryption
		// reads them again later to build the Register request.
		edRegEmail.Text = edRegEmail.Text.Trim();
		edRegPass.Text = edRegPass.Text.Trim();
		edRegPubName.Text = edRegPubName.Text.Trim();

		if (string.IsNullOrEmpty(edRegEmail.Text)) {
			ShowMessage(
				"reg_window",
				"ok",
				"Please enter a valid e-mail address. This is important to retrieve your password if you forget it.");
			return;
		}

		if (edRegEmail.Text.Length < 5) {
			ShowMessage(
				 "reg_window",
				"ok",
				"Please enter a valid e-mail address. This is important to retrieve your password if you forget it.");
			return;
		}

		if (!Regex.IsMatch(edRegEmail.Text, @"^.+@[^.].*\.[a-z]{2,10}$", RegexOptions.IgnoreCase)) {
			ShowMessage(
				"reg_window",
				"ok",
				"Please enter a valid e-mail address. This is important to retrieve your password if you forget it.");
			return;
		}

		if (string.IsNullOrEmpty(edRegPass.Text)) {
			ShowMessage(
				"reg_window",
				"ok",
				"Please enter a password of 4 or more characters.");
			return;
		}

		// The password has to be 4 to 32 characters. The empty check above only changes which
		// branch reports the same message.
		if (edRegPass.Text.Length < 4 || edRegPass.Text.Length > 32) {
			ShowMessage(
				"reg_window",
				"ok",
				 "Please enter a password of 4 or more characters.");
			return;
		}


		if (string.IsNullOrEmpty(edRegPubName.Text)) {
			ShowMessage(
				"reg_window",
				"ok",
					"Please enter a public name of 3 or more characters. Only letters and numbers allowed.");
			return;
		}

		// The public name has to be 3 to 32 characters.
		if (edRegPubName.Text.Length < 3 || edRegPubName.Text.Length > 32) {
			ShowMessage(
				"reg_window",
				"ok",
					"Please enter a public name of 3 or more characters. Only letters and numbers allowed.");
			return;
		}

		// \w accepts letters, digits and underscore, and '.' and '-' are also allowed. Spaces or
		// other symbols fail.
		if (!Regex.IsMatch(edRegPubName.Text, @"^[\w.-]+$", RegexOptions.IgnoreCase)) {
			ShowMessage(
				"reg_window",
				"ok",
				"Please enter a public name of 3 or more characters. Only letters and numbers allowed.");
			return;
		}

		// The [#FF0000] and [#FFFFFF] colour tags show the entered values in red inside white
		// text.
		ShowConfirmWindow(
			_GUIDoRegister,
			"Are the following registration details correct?\n\nPublic name: [#FF0000]" + edRegPubName.Text +
			"[#FFFFFF]\nE-Mail: [#FF0000]" + edRegEmail.Text + "[#FFFFFF]\n",
			"no",
			"yes");
	}

	public void _GUIDoRegister(bool rightButton) {
		// Yes sets RegisterWait and connects. The request is then sent through NetHandle_Connect,
		// NetHandle_CheckVersion and NetHandle_EstablishEncryption. No reopens the reg window with
		// the fields kept.
		if (rightButton) {
			state = State.RegisterWait;
			ShowWaitMessage("Please wait ...");
			net.Connect();
		}
		else {
			GUIRegisterStart();
		}
	}

	public void GUIRecoverPw() {
		ShowInput(_GUIRecoverPw, new string[] { string.Empty, null }, new string[] { "Enter e-mail address", null }, 0);
	}

	/// <summary>
	/// The bool overload lets a validation message reopen the recovery input when closed.
	/// </summary>
	public void GUIRecoverPw(bool rightButton) {
		GUIRecoverPw();
	}

	void _GUIRecoverPw(bool rightButton) {
		if (rightButton) {
			// The same e-mail checks as registration, except the value is not trimmed first.
			if (string.IsNullOrEmpty(inputEdit[0].Text)) {
				ShowMessage(GUIRecoverPw, "ok", "Please enter a valid e-mail address.");
				return;
			}
			if (inputEdit[0].Text.Length < 5) {
				ShowMessage(GUIRecoverPw, "ok", "Please enter a valid e-mail address.");
				return;
			}
			if (!Regex.IsMatch(inputEdit[0].Text, @"^.+@[^.].*\.[a-z]{2,10}$", RegexOptions.IgnoreCase)) {
				ShowMessage(GUIRecoverPw, "ok", "Please enter a valid e-mail address.");
				return;
			}
			// PwRecoverWait makes NetHandle_Connect send RecoverPw instead of starting the version
			// check.
			state = State.PwRecoverWait;
			ShowWaitMessage("Please wait ...");
			net.Connect();
			
		}
		else {
			state = State.LoginWindow;
			popupManager.BringIn("login_window");
		}
	}

	public void RefreshNews() {
		net.Send(OperationCode.News);
	}

	public void GUIShowNewsPanel() {
		// activePanel records the open main panel: 0 news, 1 new game, 2 matches, 3 profile, 4
		// settings. Only 2 changes behaviour, by silencing the match alert.
		activePanel = 0;
		mainPanelManager.BringIn("panel_news");
	}

	public void GUI_StartTutorial(){
		// The tutorial uses the fixed scene name "tutorial" and the same delayed LoadMap path as
		// other games.
		Game.Instance.mapName = "tutorial";
		Game.Instance.gameType = Game.GameType.Tutorial;

		ShowWaitMessage("Loading ...");
		UIManager.instance.blockInput = true;
		timer = 0.2f;
		state = State.LoadMap;
	}

	public void GUICreateGame() {
		// In demo mode any map above 1 shows the demo window.
		if (Game.Instance.IS_DEMO && selectedMap > 1) {
			ShowDemo();
			return;
		}
		state = Lobby.State.None;

		// selectedMap 4 gives "0" + "0" + "4" = "004", the same naming as _LoadGameRoom.
		string map = "0" + (selectedMap < 10 ? "0" : string.Empty) + selectedMap;
		Game.Instance.mapName = map;
		// Special tiles are allowed when the first option toggle is in state 0.
		Game.Instance.allowSpecialTiles = newGameOptions[0].StateNum == 0;

		if (newGameRadio[0].Value) {
			Game.Instance.gameType = Game.GameType.SinglePlayer;
			ShowWaitMessage("Loading ...");
			UIManager.instance.blockInput = true;
			timer = 0.2f;
			state = State.LoadMap;
		}
		else if (newGameRadio[1].Value) {
			Game.Instance.gameType = Game.GameType.HotSeat;
			ShowWaitMessage("Loading ...");
			UIManager.instance.blockInput = true;
			timer = 0.2f;
			state = State.LoadMap;
		}
		else if (newGameRadio[2].Value) {
			// Null and empty selections fail at different checks: null here, and empty at the
			// length check below.
			if (selectedPlayer == null) {
				ShowMessage("You must select an online player to challenge.");
				return;
			}

			// The name comparison ignores case, so "Alpha" matches a local name "alpha".
			if (selectedPlayer.ToLower().Equals(Game.Instance.name.ToLower())) {
				selectedPlayer = string.Empty;
				newGamePlayerButton.Text = "select opponent";
				ShowMessage("You cannot challenge yourself.");
				return;
			}

			if (selectedPlayer.Length < 3 || selectedPlayer.ToLower().Equals(Game.Instance.name.ToLower())) {
				selectedPlayer = string.Empty;
				newGamePlayerButton.Text = "select opponent";
				ShowMessage(
					"Invalid name. "+
					"The name must be 3 or more character in length. " +
					"The search is not case sensitive but you must provide the correct and the complete name of the player to find.");
				return;
			}

			// Without a connection the player is offered the login window, and nothing is sent.
			if (!net.Connected) {
				AskToLogin("multiplayer");
				return;
			}

			Game.Instance.gameType = Game.GameType.MultiPlayer;

			matchesNeedRefresh = true;//do a refresh before we enter the match panel
			ShowWaitMessage("Please wait. Creating challenge.");
			// The reply goes to NetHandle_CreateChallenge, which loads the new match on success.
			net.Send(OperationCode.CreateChallenge, ChannelCode.Default, new Dictionary<byte, object>() {
				{ParameterCode.UserName, selectedPlayer},
				{ParameterCode.MapId, selectedMap},
				{ParameterCode.EnableSpecialTiles, Game.Instance.allowSpecialTiles},
			});
		}
	}

	public void GUIShowNewGamePanel(string playerToChallenge) {
		// Sets the opponent and switches to challenge mode before the panel is shown, so the
		// player button appears with the name already on it.
		selectedPlayer = playerToChallenge;
		newGameRadio[2].Value = true;
		HideLastPopup();
		GUIShowNewGamePanel();
	}

	public void GUIShowNewGamePanel() {
		activePanel = 1;
		newGamePlayerButton.Text = string.IsNullOrEmpty(selectedPlayer) ? "select opponent" : selectedPlayer;
		// The opponent button is visible only while challenge mode is selected.
		newGamePlayerButton.Hide(!newGameRadio[2].Value);
		// Without a selection the first map is selected and selectedMap is set to 1 to match it.
		if (newGameMapList.SelectedItem == null) {
			newGameMapList.SetSelectedItem(0);
			selectedMap = 1;
		}
		mainPanelManager.BringIn("panel_new_game");
	}

	public void GUIOnNGMapValueChange(IUIObject obj) {
		UIScrollList list = (UIScrollList)obj;
		// The (byte) unboxing works because CreateIconTextListItem stores a boxed byte in data.
		selectedMap = (byte)((SDListItem)list.SelectedItem).data;
	}

	public void GUIOnNGRadio(IUIObject obj) {
		newGamePlayerButton.Hide(!newGameRadio[2].Value);
		// Selecting challenge mode opens the player name input immediately.
		if (newGameRadio[2].Value) GUIOnNGPlayerButton();
	}

	public void GUIOnNGPlayerButton() {
		plrsNameEdit.Hide(!plrsRadio1[1].Value);
		ShowInput(_GUIOnNGPlayerButton, new string[] { string.Empty, null }, new string[] { "Enter name of player to find", null }, 0);
	}

	public void _GUIOnNGPlayerButton(bool ok) {
		if (ok) {
			if (!net.Connected) {
				AskToLogin("multiplayer");
				return;
			}
			// The trimmed name has to be at least 3 characters and differ from the local public
			// name, ignoring case. Otherwise the selection is cleared.
			string plrname = inputEdit[0].Text.Trim();
			if (plrname.Length < 3 || plrname.ToLower().Equals(Game.Instance.name.ToLower())) {
				selectedPlayer = string.Empty;
				newGamePlayerButton.Text = "select opponent";
				ShowMessage(
					"Invalid name. " +
					"The name must be 3 or more character in length. " +
					"The search is not case sensitive but you must provide the correct and the complete name of the player to find.");
			} else {
				selectedPlayer = plrname;
				newGamePlayerButton.Text = selectedPlayer;
			}
		}
	}



	public void GUIOnPlrsRadio(IUIObject obj) {
		if (plrsRadio1[1].Value) {
			plrsNameEdit.Hide(false);
			UIManager.instance.FocusObject = plrsNameEdit;
		} else {
			plrsNameEdit.Hide(true);
		}
	}

	public void GUIPlrsCancel() {
		mainPanelManager.BringIn("panel_new_game");
	}

	public void GUIPlrsSelect() {
		if (plrsList.SelectedItem == null) {
			ShowMessage("You did not select an opponent from the list. Use the Find button to fetch a list of players after you changed the options.");
		}
		else {
			// The selected row's text is used as the opponent name.
			selectedPlayer = plrsList.SelectedItem.Text;
			newGamePlayerButton.Text = plrsList.SelectedItem.Text;
			mainPanelManager.BringIn("panel_new_game");
		}
	}

	void RefreshMatchList() {
		// Offline, this offers login and leaves the list as it is.
		if (!net.Connected) {
			AskToLogin("multiplayer");
			return;
		}
		matchesHelpText.Hide(true);
		matchList.ClearList(true);
		matchButtons[0].Hide(true);
		matchButtons[1].Hide(true);
		matchButtons[2].Hide(true);
		matchesWaitAni.Hide(false);
		matchesWaitAni.gameObject.SetActiveRecursively(true);
		matchesWaitAni.PlayAnim(0);
		// Stores the send time so GUIRefreshMatches can rate-limit manual refreshes.
		matchListRefresh = Time.time;
		net.Send(OperationCode.GetMatchList);
	}

	public void GUIShowContinuePanel() {
		activePanel = 2;
		// Opening the match panel stops the attention indicator.
		matchesIndicator.StopAnim();
		mainPanelManager.BringIn("panel_continue");

		// Runs the refresh requested by GUICreateGame once, then clears the flag.
		if (matchesNeedRefresh) {
			matchesNeedRefresh = false;
			RefreshMatchList();
		}
	}

	public void GUIOnSelectMatch(IUIObject obj) {
		// Defaults to load only, then adds the second button depending on the selected match's
		// status.
		matchButtons[1].Hide(true);
		matchButtons[2].Hide(false);
		matchButtons[2].Text = "load";

		if (matchList.SelectedItem == null) return;

		GameSessionInfo data = (GameSessionInfo)((SDListItem)matchList.SelectedItem).data;
		// A running match offers give-up alongside load.
		if (data.status == "1") {
			matchButtons[1].Text = "give-up";
			matchButtons[1].Hide(false);
			matchButtons[2].Hide(false);
		}
		else if (data.status == "0") {
			// For a pending challenge, the creator (an exact, case-sensitive name match) gets
			// delete with load. The opponent gets decline, and the second button is relabelled
			// accept.
			if (data.player1_nm.Equals(Game.Instance.name)) {
				matchButtons[1].Text = "delete";
				matchButtons[1].Hide(false);
			}
			else {
				matchButtons[1].Text = "decline";
				matchButtons[1].Hide(false);
				matchButtons[2].Text = "accept";
			}
		}
	}

	public void GUILoadMatch() {
		if (matchList.SelectedItem != null) {
			GameSessionInfo data = (GameSessionInfo)((SDListItem)matchList.SelectedItem).data;

			ShowWaitMessage("Please wait. Downloading match data.");
			// The reply goes to NetHandle_JoinGameRoom.
			net.Send(OperationCode.JoinGameRoom, ChannelCode.Default, new Dictionary<byte, object>() {
				{ParameterCode.MatchId, data.id}
			});

			// Clearing the selection and hiding the action buttons keeps the same match from being
			// sent twice while the wait popup is up.
			matchButtons[1].Hide(true);
			matchButtons[2].Hide(true);
			matchList.SelectedItem = null;
		}
	}

	public void GUIDeleteMatch() {
		if (matchList.SelectedItem != null) {
			GameSessionInfo data = (GameSessionInfo)((SDListItem)matchList.SelectedItem).data;
			// Every status leads to the same _GUIDeleteMatch action; only the wording changes.
			if (data.status == "1") { //player or CPU opponent
				ShowConfirmWindow(
					_GUIDeleteMatch,
					"Are you sure you want to give-up and end this match? Your opponent will automatically win this match.",
					"no",
					"yes");
			}
			else if (data.status == "0") { //pending match
				if (data.player1_nm.Equals(Game.Instance.name)) {
					ShowConfirmWindow(
						_GUIDeleteMatch,
						"Are you sure you want to cancel and remove this challenge?",
						"no",
						"yes");
				}
				else {
					ShowConfirmWindow(
						_GUIDeleteMatch,
						"Are you sure you want to decline and remove this challenge?",
						"no",
						"yes");
				}
			}
		}
	}

	public void _GUIDeleteMatch(bool rightButton) {
		// The selection is checked again, because a removal event may have cleared it while the
		// confirm window was open.
		if (matchList.SelectedItem != null && rightButton) {
			GameSessionInfo data = (GameSessionInfo)((SDListItem)matchList.SelectedItem).data;

			// WaitDeleteMatch tells NetHandle_RemoveMatch to dismiss this wait popup.
			state = State.WaitDeleteMatch;
			ShowWaitMessage("Please wait ...");
			net.Send(OperationCode.RemoveMatch, ChannelCode.Default, new Dictionary<byte, object>() {
					{ParameterCode.MatchId, data.id},
				});
		}
	}

	public void GUIRefreshMatches() {
		// A refresh runs only after the timeout has passed since the last one. With a last refresh
		// at 100 s and a timeout of 30, clicks are ignored until Time.time passes 130.
		if (matchListRefresh + Game.LOBBY_REFRESH_TIMEOUTS < Time.time) {
			RefreshMatchList();
		}
	}

	public void UpdateProfileScoreGUI() {
		if (!net.Connected) {
			// Each profile field shows its value in its first child. The fields are ordered public
			// name, login name, rating, wins, losses, draws, quits, and offline placeholders use
			// the same order.
			profileFields[0].transform.GetChild(0).GetComponent<SpriteText>().Text = "not connected to game server";
			profileFields[1].transform.GetChild(0).GetComponent<SpriteText>().Text = "...";
			profileFields[2].transform.GetChild(0).GetComponent<SpriteText>().Text = "0";
			profileFields[3].transform.GetChild(0).GetComponent<SpriteText>().Text = "0";
			profileFields[4].transform.GetChild(0).GetComponent<SpriteText>().Text = "0";
			profileFields[5].transform.GetChild(0).GetComponent<SpriteText>().Text = "0";
			profileFields[6].transform.GetChild(0).GetComponent<SpriteText>().Text = "0";
		}
		else {
			profileFields[0].transform.GetChild(0).GetComponent<SpriteText>().Text = Game.Instance.name;
			profileFields[1].transform.GetChild(0).GetComponent<SpriteText>().Text = Game.Instance.nm;
			profileFields[2].transform.GetChild(0).GetComponent<SpriteText>().Text = Game.Instance.my_rating.ToString();
			profileFields[3].transform.GetChild(0).GetComponent<SpriteText>().Text = Game.Instance.my_wins.ToString();
			profileFields[4].transform.GetChild(0).GetComponent<SpriteText>().Text = Game.Instance.my_losses.ToString();
			profileFields[5].transform.GetChild(0).GetComponent<SpriteText>().Text = Game.Instance.my_draws.ToString();
			profileFields[6].transform.GetChild(0).GetComponent<SpriteText>().Text = Game.Instance.my_quits.ToString();
		}
	}

	public void GUIShowMyProfile() {
		activePanel = 3;
		UpdateProfileScoreGUI();
		mainPanelManager.BringIn("panel_profile");
	}

	public void GUIChangePassword() {
		if (!net.Connected) {
			AskToLogin("account");
			return;
		}
		// password_fields 1 masks the first field.
		ShowInput(_GUIChangePassword_1, new string[] { string.Empty, null }, new string[] { "Enter your old password", null }, 1);
	}

	void _GUIChangePassword_1(bool rightbutton) {
		if (rightbutton) {
			// The old password is kept while the second input replaces the field text.
			pwChange = string.IsNullOrEmpty(inputEdit[0].Text) ? string.Empty : inputEdit[0].Text;
			ShowInput(_GUIChangePassword_2, new string[] { string.Empty, null }, new string[] { "Enter a new password", null }, 1);
		}
	}

	void _GUIChangePassword_2(bool rightbutton) {
		if (rightbutton) {
			string pwNewChange = string.IsNullOrEmpty(inputEdit[0].Text) ? string.Empty : inputEdit[0].Text;
			ShowWaitMessage("Please wait ...");
			net.Send(OperationCode.ChangePw, ChannelCode.Default, new Dictionary<byte, object>() {
				{ParameterCode.Password, pwChange},
				{ParameterCode.NewPassword, pwNewChange},
			});
			// The old password is cleared after the request is queued. The reply goes to
			// NetHandle_ChangePw.
			pwChange = null;
		}
	}

	#endregion

	#region TUTORIAL

	public void SetTutorialController(Tutorial tut) {
		tutorial = tut;
	}

	public void Tutorial_Next() {
		// tutorial must have been set through SetTutorialController before the tutorial buttons
		// are used.
		tutorial.NextStep();
	}

	public void Tutorial_Exit() {
		tutorial.Closing();
		// Closes the tutorial before the game controller starts its exit.
		game.StartExit(false);
	}

	#endregion

	#region SETTINGS

	public void GUIShowSettingsPanel() {
		activePanel = 4;
		mainPanelManager.BringIn("panel_settings");
	}

	public void GUIOnGFX_PLANTS() {
		// Each toggle maps StateNum 1 to option value 1 and any other state to 0. The value is
		// stored under the same key LoadPrefs reads, and a PlayerPrefs failure is ignored.
		Game.Instance.opt_plants = (gfxOptions[3].StateNum == 1 ? 1 : 0);
		try {
			PlayerPrefs.SetInt("n", Game.Instance.opt_plants);
		}
		catch {}
	}

	public void GUIOnGFX_AA() {
		Game.Instance.opt_enable_aa = (gfxOptions[0].StateNum == 1 ? 1 : 0);
		// Antialiasing is set to 2 samples when enabled and 0 when disabled.
		QualitySettings.antiAliasing = (Game.Instance.opt_enable_aa == 1 ? 2 : 0);
		try {
			PlayerPrefs.SetInt("f", Game.Instance.opt_enable_aa);
		}
		catch {}
	}

	public void GUIOnGFX_SHADOW() {
		Game.Instance.opt_enable_shadow = (gfxOptions[1].StateNum == 1 ? 1 : 0);
		try {
			PlayerPrefs.SetInt("g", Game.Instance.opt_enable_shadow);
		}
		catch {}
	}

	public void GUIOn_FastWeapons() {
		Game.Instance.opt_fast_weaponfx = (fastWeaponsOption.StateNum == 1 ? 1 : 0);
		try {
			PlayerPrefs.SetInt("o", Game.Instance.opt_fast_weaponfx);
		}
		catch {}
	}

	public void GUIOnGFX_FULLSCREEN() {
		Game.Instance.opt_fullscreen = (gfxOptions[2].StateNum == 1 ? 1 : 0);
		// Fullscreen is applied at once with the stored width and height.
		Screen.SetResolution(Game.Instance.opt_screen_w, Game.Instance.opt_screen_h, Game.Instance.opt_fullscreen == 1);
		try {
			PlayerPrefs.SetInt("h", Game.Instance.opt_fullscreen);
		}
		catch {}
	}

	public void GUIOnGFX_ChangeRes(IUIObject obj) {
		if (state == State.Init) return;
		if (gfxResolutions.SelectedItem == null) return;
		string res = gfxResolutions.SelectedItem.Text;
		if (string.IsNullOrEmpty(res)) return;
		// The resolution text is parsed around the 'x': "1280x720" gives i = 4, w = "1280" and h =
		// "720". No 'x', or an 'x' at the start, ends parsing.
		int i = res.IndexOf('x');
		if (i <= 0) return;
		string w = res.Substring(0, i);
		string h = res.Substring(i + 1);
		Game.Instance.opt_screen_w = Util.ParseInt(w);
		Game.Instance.opt_screen_h = Util.ParseInt(h);
		// If either dimension parses to 0, the size falls back to 1024x768 before it is applied
		// and stored.
		if (Game.Instance.opt_screen_w == 0 || Game.Instance.opt_screen_h == 0) {
			Game.Instance.opt_screen_w = 1024;
			Game.Instance.opt_screen_h = 768;
		}
		Screen.SetResolution(Game.Instance.opt_screen_w, Game.Instance.opt_screen_h, Game.Instance.opt_fullscreen == 1);
		try {
			PlayerPrefs.SetInt("i", Game.Instance.opt_screen_w);
			PlayerPrefs.SetInt("j", Game.Instance.opt_screen_h);
		}
		catch {}
	}

	public void GUIOnGFX_ChangeQuality(IUIObject obj) {
		if (state == State.Init) return;
		if (gfxQuality.SelectedItem == null) return;
		// The item's data holds the quality level index set by LoadPrefs. Levels outside 0 to 4
		// are ignored.
		int q = (int)(((UIListItem)gfxQuality.SelectedItem).data);
		if (q < 0 || q > 4) return;
		Game.Instance.opt_quality = q;
		QualitySettings.SetQualityLevel(q);
		try {
			PlayerPrefs.SetInt("k", Game.Instance.opt_quality);
		}
		catch {}

		// Changing quality also resets the dependent toggles: antialiasing on from level 3 up and
		// shadows on from level 1 up. Level 2, for example, gives AA 0 and shadows 1.
		Game.Instance.opt_enable_aa = (Game.Instance.opt_quality >= 3 ? 1 : 0);
		gfxOptions[0].SetToggleState(Game.Instance.opt_enable_aa);
		try {
			PlayerPrefs.SetInt("f", Game.Instance.opt_enable_aa);
		}
		catch {}

		Game.Instance.opt_enable_shadow = (Game.Instance.opt_quality >= 1 ? 1 : 0);
		gfxOptions[1].SetToggleState(Game.Instance.opt_enable_shadow);
		try {
			PlayerPrefs.SetInt("g", Game.Instance.opt_enable_shadow);
		}
		catch {}
	}

	public void GUIOnSoundVolume(IUIObject obj) {
		if (state == State.Init) return;
		soundVolumeIG.Value = soundVolume.Value;
		// The slider's 0 to 1 value is stored as a whole percent: 0.756 becomes 75, then volume
		// 0.75. The lobby slider also sets the in-game slider and saves the value.
		Game.Instance.opt_vol_sound = (int)(soundVolume.Value * 100f);
		AudioListener.volume = Game.Instance.opt_vol_sound / 100f;
		PlayerPrefs.SetInt("l", Game.Instance.opt_vol_sound);
	}

	public void GUIOnSoundVolumeIG(IUIObject obj) {
		if (state == State.Init) return;
		// The in-game slider changes the volume without saving it or updating the lobby slider.
		Game.Instance.opt_vol_sound = (int)(soundVolumeIG.Value * 100f);
		AudioListener.volume = Game.Instance.opt_vol_sound / 100f;
	}

	#endregion

	#region MISC GUI

	public void GUIResetTips() {
		hud.ResetHelpPrefs();
		// A null callback and only the right button turn this into a plain notice closed by
		// GUIConfirmYes.
		ShowConfirmWindow(null, "Any in-game help tips you disabled have been reset and will show up again.", null, "ok");
	}

	public void UpdateScoreAndStatus(Dictionary<byte, object> res) {
		// Here News is a single string pushed to the top status row, unlike the array in
		// NetHandle_News.
		if (res.ContainsKey(ParameterCode.News)) {
			string msg = (string)res[ParameterCode.News];
			InsertStatusMessage(0, msg);
		}

		if (res.ContainsKey(ParameterCode.Score)) {
			string data = (string)res[ParameterCode.Score];
			// Same rating,wins,losses,draws,quits format as at login, so it needs five fields.
			string[] split = data.Split(',');

			Game.Instance.my_rating = Util.ParseInt(split[0]);
			Game.Instance.my_wins = Util.ParseInt(split[1]);
			Game.Instance.my_losses = Util.ParseInt(split[2]);
			Game.Instance.my_draws = Util.ParseInt(split[3]);
			Game.Instance.my_quits = Util.ParseInt(split[4]);
			UpdateProfileScoreGUI();
		}
	}

	private void AddStatusMessage(int pos, string msg) {
		// Slots 0 to 3 exist. Higher positions and empty strings are ignored.
		if (pos > 3 || string.IsNullOrEmpty(msg)) return;

		// The first character is a colour code, and the text follows it. "1Server up" shows
		// "Server up" with the green icon. Codes other than 0, 1 and 2 show grey.
		char color = msg[0];
		msg = msg.Substring(1);

		string anim = "grey";
		if (color == '0') anim = "red";
		else if (color == '1') anim = "green";
		else if (color == '2') anim = "yellow";

		newsStatusIco[pos].PlayAnim(anim);
		newsStatusMsg[pos].Text = msg;

		newsStatusIco[pos].Hide(false);
		newsStatusMsg[pos].Hide(false);
	}

	private void InsertStatusMessage(int pos, string msg) {
		if (pos > 3 || string.IsNullOrEmpty(msg)) return;

		// Rows shift down from the bottom up, so each row is copied before it is overwritten: 2 to
		// 3, then 1 to 2, then 0 to 1. Row 3's old text is dropped, and hidden or empty rows are
		// not copied.
		for (int i = 3; i > pos; i--) {
			if (!newsStatusIco[i - 1].IsHidden() && !string.IsNullOrEmpty(newsStatusMsg[i - 1].Text)) {
				newsStatusIco[i].PlayAnim(newsStatusIco[i - 1].CurAnimIndex);
				newsStatusMsg[i].Text = newsStatusMsg[i - 1].Text;
				newsStatusIco[i].Hide(false);
				newsStatusMsg[i].Hide(false);
			}
		}

		char color = msg[0];
		msg = msg.Substring(1);

		string anim = "grey";
		if (color == '0') anim = "red";
		else if (color == '1') anim = "green";
		else if (color == '2') anim = "yellow";

		newsStatusIco[pos].PlayAnim(anim);
		newsStatusMsg[pos].Text = msg;

		newsStatusIco[pos].Hide(false);
		newsStatusMsg[pos].Hide(false);
	}

	public void RemoveMatchFromList(string matchId) {
		if (matchList.Count > 0) {
			// Only the first row with a matching id is removed.
			int idx = -1;
			for (int i = 0; i < matchList.Count; i++) {
				SDListItem item = (SDListItem)matchList.GetItem(i);
				GameSessionInfo data = (GameSessionInfo)item.data;
				if (data.id.Equals(matchId)) {
					idx = i;
					break;
				}
			}

			if (idx >= 0) {
				// The selection is cleared because removing a row shifts the list indices.
				matchList.SelectedItem = null;
				matchButtons[1].Hide(true);
				matchButtons[2].Hide(true);
				matchList.RemoveItem(idx, true);
			}

			if (matchList.Count == 0) {
				matchesHelpText.Hide(false);
			}
		}
	}

	public void UpdateMatchList(string matchId, bool my_turn, int turn_number, string status) {
		if (matchList.Count > 0) {
			// Every row with the id is updated in place. Rows are not moved, so a match that
			// becomes your turn keeps its position.
			for (int i = 0; i < matchList.Count; i++) {
				SDListItem item = (SDListItem)matchList.GetItem(i);
				GameSessionInfo data = (GameSessionInfo)item.data;
				if (!data.id.Equals(matchId)) continue;

				data.status = status;
				data.turn_number = turn_number;
				data.my_turn = my_turn;

				string matchico = "wait_start";
				string txt = string.Empty;
				if (status == "0") { //pending
					txt = "Waiting for " + (data.my_turn ? "you" : "opponent") + " to accept";
				}
				else {
					if (data.my_turn) {
						matchico = "player_turn";
						txt = "Your turn\n";
					}
					else {
						matchico = "opp_turn";
						txt = "Opponent's turn\n";
					}
					txt += "Turn " + data.turn_number;
				}

				item.transform.FindChild("status_icon").GetComponent<PackedSprite>().PlayAnim(matchico);
				item.transform.FindChild("text_status").GetComponent<SpriteText>().Text = txt;


				// Every update that gives this player the turn raises the alert unless the match
				// panel is open.
				if (my_turn && activePanel != 2) {
					matchesIndicator.PlayAnim(0);
					alertSound.Play();
				}
			}
		}
	}


	#endregion

	public void StartMusic() {
	}

	public void StopMusic() {
	}

	#region PANELS POPUPS

	public void ShowWaitMessage(string msg) {
		this.waitMessage.Text = msg;
		// The wait popup has no buttons, so it stays until a handler calls HideLastPopup or brings
		// in another popup.
		popupManager.BringIn("wait_window");
	}

	public void ShowMessage(string msg) {
		// An empty follow-up window means closing the message only dismisses it.
		ShowMessage(string.Empty, "ok", msg);
	}

	public void ShowMessage(string window_after, string button_close, string msg) {
		// The follow-up window name waits in windowsAfterMsg until _OnShowWindowAfterClosedMessage
		// reads it when the message closes.
		windowsAfterMsg = window_after;
		ShowConfirmWindow(_OnShowWindowAfterClosedMessage, msg, null, button_close);
	}

	public void ShowMessage(OnConfirm callback, string button_close, string msg) {
		// With a callback supplied, any pending follow-up window is cancelled so the callback
		// alone decides what comes next.
		windowsAfterMsg = null;
		ShowConfirmWindow(callback, msg, null, button_close);
	}

	public void _OnShowWindowAfterClosedMessage(bool right) {
		// Brings in the stored window or, when none is stored, dismisses, then clears the name so
		// it is not reused.
		if (!string.IsNullOrEmpty(windowsAfterMsg)) {
			popupManager.BringIn(windowsAfterMsg);
		}
		else {
			HideLastPopup();
		}
		windowsAfterMsg = null;
	}

	public void ShowInput(OnConfirm callback, string[] init_values, string[] labels, int password_fields) {
		//password fields: 0 = no passwords, 1 = first field pw, 2 = second field pw, 3 = ofcourse both
		if (callback == null) {
			// Without a callback, either button just dismisses the input window.
			inputCallback = _OnGenericAfterClosedMessage;
		}
		else {
			inputCallback = callback;
		}

		// A null label hides that field and clears its text. A non-null label needs a matching
		// init_values entry.
		if (labels[0] != null) {
			inputEdit[0].Text = init_values[0];
			inputLabel[0].Text = labels[0];
			inputEdit[0].Hide(false);
			inputLabel[0].Hide(false);
			// Password masking is set on both the text field and its SpriteText, so the hidden
			// state applies to both.
			inputEdit[0].password = (password_fields == 1 || password_fields == 3);
			inputEdit[0].spriteText.password = inputEdit[0].password;
		}
		else {
			inputEdit[0].Text = string.Empty;
			inputLabel[0].Text = string.Empty;
			inputEdit[0].Hide(true);
			inputLabel[0].Hide(true);
		}

		if (labels[1] != null) {
			inputEdit[1].Text = init_values[1];
			inputLabel[1].Text = labels[1];
			inputEdit[1].Hide(false);
			inputLabel[1].Hide(false);
			inputEdit[1].password = (password_fields == 2 || password_fields == 3);
			inputEdit[1].spriteText.password = inputEdit[1].password;
		}
		else {
			inputEdit[1].Text = string.Empty;
			inputLabel[1].Text = string.Empty;
			inputEdit[1].Hide(true);
			inputLabel[1].Hide(true);
		}

		popupManager.BringIn("input_window");
	}

	public void _OnGenericAfterClosedMessage(bool right) {
		HideLastPopup();
	}

	public void ShowConfirmWindow(OnConfirm callback, string label, string btn1, string btn2) {
		ShowConfirmWindow(callback, label, btn1, btn2, null);
	}

	public void ShowConfirmWindow(OnConfirm callback, string label, string btn1, string btn2, string btn3) {
		// A null callback is allowed; the button handlers check for it.
		confirmCallback = callback;
		confirmLabel.Text = label;

		// A null btn1 hides the left button. btn2 always sets the right button's text but does not
		// change whether it is shown, and btn3 is optional.
		if (btn1 != null) {
			confirmButtons[0].Hide(false);
			confirmButtons[0].Text = btn1;
		}
		else {
			confirmButtons[0].Hide(true);
		}

		confirmButtons[1].Text = btn2;

		if (btn3 != null) {
			confirmButtons[2].Hide(false);
			confirmButtons[2].Text = btn3;
		}
		else {
			confirmButtons[2].Hide(true);
		}

		popupManager.BringIn("confirm_window");
	}

	public void ShowMenu() {
		popupManager.BringIn("menu_window");
	}

	public void ShowEndGameWindow(int whoWon) {
		// Defaults to a win with icon 0. whoWon 0 is a draw (icon 2), 2 is a loss (icon 1) and 3
		// is an invalid state (icon 1).
		int icon = 0;
		string msg = "You've won the match.";

		if (whoWon == 3) {
			msg = "An error caused the game state to become invalid.\nYou cannot continue this match.";
			icon = 1;
		}
		else if (whoWon == 0) {
			msg = "The match was a draw.";
			icon = 2;
		}
		else if (whoWon == 2) {
			msg = "You've lost the match.";
			icon = 1;
		}

		// In AI versus AI games, whoWon 1 names the blue AI and any other value the red one,
		// always with icon 0.
		if (Game.Instance.gameType == Game.GameType.AI_VS_AI) {
			icon = 0;
			if (whoWon == 1) {
				msg = "Blue AI Player won";
			}
			else {
				msg = "Red AI Player won";
			}
		}

		endMessage.Text = msg;
		endIcon.PlayAnim(icon);

		popupManager.BringIn("endgame_window");
	}

	public void HideLastPopup() {
		popupManager.Dismiss();
	}


	#endregion

	#region Tooltip

	public void HideTooltip() {
		// Resetting lastHoverTip lets the same control show its tooltip again on the next hover.
		lastHoverTip = null;
		tooltip.gameObject.SetActiveRecursively(false);
	}

	public void ShowTooltip(IUIObject obj) {
		// The tooltip is rebuilt only when the hovered object changes. A control without Data
		// hides it.
		if (lastHoverTip != obj) {
			if (obj.Data == null) {
				HideTooltip();
				return;
			}

			lastHoverTip = obj;
			tooltip.gameObject.SetActiveRecursively(true);
			tooltipText.Text = obj.Data as string;
			// The tooltip is placed 33 units above the control and 5 units nearer on z.
			tooltip.position = obj.transform.position + new Vector3(0f, 33f, -5f);
		}
	}

	#endregion

	#region Utility

	public void _OnAskToLogin(bool right) {
		// Yes opens the login window in LoginWindow state, so Tab switching works. No only
		// dismisses the prompt.
		if (right) {
			state = State.LoginWindow;
			popupManager.BringIn("login_window");
		}
		else {
			popupManager.Dismiss();
		}
	}

	public void AskToLogin(string keyword) {
		ShowConfirmWindow(
			_OnAskToLogin,
			"The " + keyword +" feature is not available while you are offline. Login now?",
			"no",
			"yes");
	}

	//0 lower,100 same, 200 higher1, 400 higher2
	public static string RatingComparison(int r1, int r2) {
		// r1 more than 100 above r2 gives "lower". r1 more than 200 below gives "higher1", and
		// more than 400 below gives "higher2". Example: 1500 vs 1300 gives lower, 1000 vs 1300
		// gives higher1, 1000 vs 1500 gives higher2, and 1000 vs 1150 gives same.
		string icon = "same";
		if (r1 > r2 + 100) {
			icon = "lower";
		}
		else if (r1 + 200 < r2) {
			icon = "higher1";
			if (r1 + 400 < r2) {
				icon = "higher2";
			}
		}
		return icon;
	}

	#endregion

	#region Preferences

	void SavePrefs() {
		try {
			// Credentials are encrypted with Game.CRYPT_PHRASE only when their remember toggle is
			// on. Otherwise an empty string overwrites what was stored before.
			string c_nm = (cRememberName.StateNum == 1 ? Util.EncryptString(Game.Instance.nm, Game.CRYPT_PHRASE) : string.Empty);
			string c_pw = (cRememberPass.StateNum == 1 ? Util.EncryptString(Game.Instance.pw, Game.CRYPT_PHRASE) : string.Empty);

			PlayerPrefs.SetInt("a", cRememberName.StateNum);//remember name
			PlayerPrefs.SetInt("b", cRememberPass.StateNum);//remember pass
			PlayerPrefs.SetString("c", c_nm);//name
			PlayerPrefs.SetString("d", c_pw);//pass

			PlayerPrefs.SetInt("f", Game.Instance.opt_enable_aa);
			PlayerPrefs.SetInt("g", Game.Instance.opt_enable_shadow);
			PlayerPrefs.SetInt("h", Game.Instance.opt_fullscreen);
			PlayerPrefs.SetInt("i", Game.Instance.opt_screen_w);
			PlayerPrefs.SetInt("j", Game.Instance.opt_screen_h);
			PlayerPrefs.SetInt("k", Game.Instance.opt_quality);
			PlayerPrefs.SetInt("l", Game.Instance.opt_vol_sound);
			PlayerPrefs.SetInt("n", Game.Instance.opt_plants);
			PlayerPrefs.SetInt("o", Game.Instance.opt_fast_weaponfx);
			// Save flushes every key at once. Any exception in this block is swallowed, so a
			// failed save does not stop the login.
			PlayerPrefs.Save();
		}
		catch { }
	}

	void LoadPrefs() {
		try {
			// Credentials and options are read in separate try blocks, so a failed decrypt still
			// lets the options load.
			int c_r_name = PlayerPrefs.GetInt("a", 0);
			int c_r_pass = PlayerPrefs.GetInt("b", 0);

			cRememberName.SetToggleState(c_r_name);
			cRememberPass.SetToggleState(c_r_pass);

			Game.Instance.nm = PlayerPrefs.GetString("c", string.Empty);
			Game.Instance.pw = PlayerPrefs.GetString("d", string.Empty);

			// An empty stored value skips decryption, so Game.Instance.nm and pw stay empty.
			if (!string.IsNullOrEmpty(Game.Instance.nm)) Game.Instance.nm = Util.DecryptString(Game.Instance.nm, Game.CRYPT_PHRASE);
			if (!string.IsNullOrEmpty(Game.Instance.pw)) Game.Instance.pw = Util.DecryptString(Game.Instance.pw, Game.CRYPT_PHRASE);
		}
		catch { }

		try {
			// Defaults when a key is missing: AA off, shadows on, windowed 1024x768, the current
			// quality level, full volume, plants on and fast weapon effects off.
			Game.Instance.opt_enable_aa = PlayerPrefs.GetInt("f", 0);
			Game.Instance.opt_enable_shadow = PlayerPrefs.GetInt("g", 1);
			Game.Instance.opt_fullscreen = PlayerPrefs.GetInt("h", 0);
			Game.Instance.opt_screen_w = PlayerPrefs.GetInt("i", 1024);
			Game.Instance.opt_screen_h = PlayerPrefs.GetInt("j", 768);
			Game.Instance.opt_quality = PlayerPrefs.GetInt("k", QualitySettings.GetQualityLevel());
			Game.Instance.opt_vol_sound = PlayerPrefs.GetInt("l", 100);
			Game.Instance.opt_plants = PlayerPrefs.GetInt("n", 1);
			Game.Instance.opt_fast_weaponfx = PlayerPrefs.GetInt("o", 0);
		}
		catch { }

		fastWeaponsOption.SetToggleState(Game.Instance.opt_fast_weaponfx);
		soundVolume.Value = Game.Instance.opt_vol_sound / 100f;
		soundVolumeIG.Value = soundVolume.Value;
		AudioListener.volume = Game.Instance.opt_vol_sound / 100f;
		
		// The web player always runs windowed at 1024x768, whatever was stored.
		if (Application.isWebPlayer) {
			Game.Instance.opt_screen_w = 1024;
			Game.Instance.opt_screen_h = 768;
			Game.Instance.opt_fullscreen = 0;
		}

		QualitySettings.SetQualityLevel(Game.Instance.opt_quality);
		QualitySettings.antiAliasing = (Game.Instance.opt_enable_aa == 1 ? 2 : 0);
		Screen.SetResolution(Game.Instance.opt_screen_w, Game.Instance.opt_screen_h, Game.Instance.opt_fullscreen == 1);

		gfxOptions[0].SetToggleState(Game.Instance.opt_enable_aa);
		gfxOptions[1].SetToggleState(Game.Instance.opt_enable_shadow);
		gfxOptions[2].SetToggleState(Game.Instance.opt_fullscreen);
		gfxOptions[3].SetToggleState(Game.Instance.opt_plants);

		UIListItem li;
		foreach (Resolution r in Screen.resolutions) {
			// Only landscape resolutions of at least 1024x768 are listed, and the current screen
			// size becomes the selected row.
			if (r.width < 1024 || r.height < 768 || r.width < r.height) continue;
			li = (UIListItem)gfxResolutions.CreateItem(simpleListItemFab, r.width + "x" + r.height);
			if (Screen.width == r.width && Screen.height == r.height) {
				gfxResolutions.SelectedItem = li;
			}
		}
		// The handler is attached after the initial selection is set. During Init it would return
		// early anyway.
		gfxResolutions.AddValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnGFX_ChangeRes));

		// Quality names are listed from highest to lowest. Each item's data stores its level index
		// for GUIOnGFX_ChangeQuality.
		for (int i = QualitySettings.names.Length - 1 ; i >= 0; i--) {
			li = (UIListItem)gfxQuality.CreateItem(simpleListItemFab, QualitySettings.names[i]);
			li.data = i;
			if (Game.Instance.opt_quality == i) {
				gfxQuality.SelectedItem = li;
			}
		}
		gfxQuality.AddValueChangedDelegate(new EZValueChangedDelegate(this.GUIOnGFX_ChangeQuality));
	}

	#endregion
}
