// Placeholder scenes "lobby" and "game_front_page", built in code: the object "GUI" with Lobby,
// ChatGui and HUD, and every control, panel and prefab their fields name, with just the
// components and children the code reads. No art. Objects are named after the fields that hold
// them (arrays as name0, name1, ...).
using System;
using UnityEngine;

/// <summary>
/// Builds the placeholder lobby scene objects; Build wires the lobby, chat and HUD controls to the
/// scripts on GUI, and BuildFrontPage makes only a camera.
/// </summary>
public static class LobbyScene
{
	/// <summary>
	/// Creates a bare GameObject; with a null parent it stays at the scene root, which is how GUI,
	/// UIManager and FrontPageCamera are made.
	/// </summary>
	internal static GameObject Make(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	/// <summary>
	/// Returns the added component, not the object, so callers reach the object through .gameObject
	/// or .transform.
	/// </summary>
	internal static T Make<T>(string name, Transform parent) where T : Component
	{
		return Make(name, parent).AddComponent<T>();
	}

	/// <summary>
	/// Names the objects name0 to name(count-1), so Many&lt;SpriteText&gt;("top5Names", 5, news)
	/// gives top5Names0 to top5Names4; a count of 0 returns an empty array and creates nothing.
	/// </summary>
	static T[] Many<T>(string name, int count, Transform parent) where T : Component
	{
		T[] r = new T[count];
		for (int i = 0; i < count; i++) r[i] = Make<T>(name + i, parent);
		return r;
	}

	/// <summary>A control whose player action calls method on the GUI object, as EZ GUI wires it.</summary>
	static T Wired<T>(string name, Transform parent, MonoBehaviour script, string method) where T : AutoSpriteControlBase
	{
		// The target is stored as a script plus a method name string, so renaming a method such as
		// GUIConfirmYes on Lobby, ChatGui or HUD breaks the wiring without any compile error.
		T c = Make<T>(name, parent);
		c.scriptWithMethodToInvoke = script;
		c.methodToInvoke = method;
		return c;
	}

	/// <summary>
	/// Adds a UIPanel child under the manager and returns its transform as the parent for that
	/// panel's controls; panels appear under the manager in the order these calls run.
	/// </summary>
	static Transform Panel(UIPanelManager manager, string name)
	{
		GameObject go = Make(name, manager.transform);
		go.AddComponent<UIPanel>();
		return go.transform;
	}

	/// <summary>
	/// Builds the object inside Engine.MakeAssets and returns the component the lambda returns; the
	/// optional callback adds named children, such as text_map under matchItemFab.
	/// </summary>
	static T Fab<T>(string name, Action<GameObject> more) where T : Component
	{
		return Engine.MakeAssets(() =>
		{
			GameObject go = new GameObject(name);
			T c = go.AddComponent<T>();
			if (more != null) more(go);
			return c;
		});
	}

	/// <summary>
	/// The front page needs only a camera named FrontPageCamera at the scene root.
	/// </summary>
	public static void BuildFrontPage()
	{
		Make<Camera>("FrontPageCamera", null);
	}

	/// <summary>
	/// Lobby, ChatGui and HUD share the one GUI object, so every Wired target is a script on it;
	/// order matters where later steps look up objects made earlier, as BuildHud does with popup
	/// panels.
	/// </summary>
	public static void Build()
	{
		GameObject gui = Make("GUI", null);
		Lobby lobby = gui.AddComponent<Lobby>();
		ChatGui chat = gui.AddComponent<ChatGui>();
		HUD hud = gui.AddComponent<HUD>();
		Transform g = gui.transform;

		// An orthographic size of 384 makes the view 768 world units tall; the camera sits at z
		// -500 under GUI and is handed both to UIManager for its rays and to Lobby.
		Camera guiCam = Make<Camera>("guiCam", g);
		guiCam.orthographic = true;
		guiCam.orthographicSize = 384;
		guiCam.transform.position = new Vector3(0, 0, -500);
		// UIManager stays at the scene root, outside GUI.
		UIManager ui = Make<UIManager>("UIManager", null);
		ui.rayCamera = guiCam;

		lobby.guiCam = guiCam;
		lobby.chat = chat;
		lobby.hud = hud;
		// lobby_container is the parent of the main panel manager, matchesIndicator, the two
		// connection buttons and bugButton; the popups, tooltip and tutorial sit directly under
		// GUI instead.
		lobby.lobby_container = Make("lobby_container", g);
		Transform lc = lobby.lobby_container.transform;
		lobby.alertSound = Make<AudioSource>("alertSound", g);
		lobby.audioListener = Make<AudioListener>("audioListener", g).transform;

		// prefabs
		lobby.icoTxtItemFab = Fab<SDListItem>("icoTxtItemFab", null).gameObject;
		lobby.playerItemFab = Fab<SDListItem>("playerItemFab", null).gameObject;
		// matchItemFab is the only lobby prefab given children: three SpriteTexts named text_map,
		// text_vs and text_status.
		lobby.matchItemFab = Fab<SDListItem>("matchItemFab", go =>
		{
			foreach (string n in new[] { "text_map", "text_vs", "text_status" }) Make<SpriteText>(n, go.transform);
		}).gameObject;
		lobby.mapIconFab = Fab<PackedSprite>("mapIconFab", null).gameObject;
		lobby.factionIconFab = Fab<PackedSprite>("factionIconFab", null).gameObject;
		lobby.rankIconFab = Fab<PackedSprite>("rankIconFab", null).gameObject;
		lobby.statusIconFab = Fab<PackedSprite>("statusIconFab", null).gameObject;
		lobby.rankStatusIconFab = Fab<PackedSprite>("rankStatusIconFab", null).gameObject;
		lobby.matchStatusIconFab = Fab<PackedSprite>("matchStatusIconFab", null).gameObject;
		lobby.simpleListItemFab = Fab<UIListItem>("simpleListItemFab", null).gameObject;
		lobby.cantUseIconFab = Fab<PackedSprite>("cantUseIconFab", null).gameObject;
		lobby.newsItemFab = Fab<UIListItem>("newsItemFab", null).gameObject;

		// main panels
		lobby.mainPanelManager = Make<UIPanelManager>("mainPanelManager", lc);
		// Six main panels under mainPanelManager, made in this order: news, new game, continue,
		// profile, settings, players; the later sections fill them.
		Transform news = Panel(lobby.mainPanelManager, "panel_news");
		Transform newGame = Panel(lobby.mainPanelManager, "panel_new_game");
		Transform cont = Panel(lobby.mainPanelManager, "panel_continue");
		Transform profile = Panel(lobby.mainPanelManager, "panel_profile");
		Transform settings = Panel(lobby.mainPanelManager, "panel_settings");
		Transform players = Panel(lobby.mainPanelManager, "panel_players");

		// popups
		lobby.popupManager = Make<UIPanelManager>("popupManager", g);
		UIPanelManager pm = lobby.popupManager;
		// Ten popup windows share popupManager; build_window and menu_window are left empty here
		// and filled by BuildHud, which finds them by these exact names.
		Transform login = Panel(pm, "login_window");
		Transform reg = Panel(pm, "reg_window");
		Transform wait = Panel(pm, "wait_window");
		Transform confirm = Panel(pm, "confirm_window");
		Transform input = Panel(pm, "input_window");
		Transform error = Panel(pm, "error_window");
		Transform menu = Panel(pm, "menu_window");
		Transform endgame = Panel(pm, "endgame_window");
		Transform demo = Panel(pm, "demo_window");
		Transform build = Panel(pm, "build_window");

		// The tooltip is a plain transform with one SpriteText child, tooltip_text.
		lobby.tooltip = Make("tooltip", g).transform;
		Make<SpriteText>("tooltip_text", lobby.tooltip);
		lobby.waitMessage = Make<SpriteText>("waitMessage", wait);
		lobby.errMessage = Make<SpriteText>("errMessage", error);
		// The index of each button fixes which Lobby method it calls: errorButtons0 calls
		// GUIErrorButton1 and errorButtons1 calls GUIErrorButton2.
		lobby.errorButtons = new UIButton[] { Wired<UIButton>("errorButtons0", error, lobby, "GUIErrorButton1"), Wired<UIButton>("errorButtons1", error, lobby, "GUIErrorButton2") };
		lobby.confirmLabel = Make<SpriteText>("confirmLabel", confirm);
		// Likewise confirmButtons0 calls GUIConfirmNo, confirmButtons1 GUIConfirmYes and
		// confirmButtons2 GUIConfirmYes2.
		lobby.confirmButtons = new UIButton[] { Wired<UIButton>("confirmButtons0", confirm, lobby, "GUIConfirmNo"), Wired<UIButton>("confirmButtons1", confirm, lobby, "GUIConfirmYes"), Wired<UIButton>("confirmButtons2", confirm, lobby, "GUIConfirmYes2") };
		lobby.inputLabel = Many<SpriteText>("inputLabel", 2, input);
		lobby.inputEdit = Many<UITextField>("inputEdit", 2, input);
		// Each input field gets a child SpriteText named text as its spriteText; the other text
		// fields built below get no such child.
		foreach (UITextField t in lobby.inputEdit) t.spriteText = Make<SpriteText>("text", t.transform);
		lobby.inputButtons = new UIButton[] { Wired<UIButton>("inputButtons0", input, lobby, "GUIInputCancel"), Wired<UIButton>("inputButtons1", input, lobby, "GUIInputOk") };
		// Both lists are empty arrays rather than null, so they hold no controls.
		lobby.webPlayerDisabledControls = new GameObject[0];
		lobby.mobileDisabledControls = new GameObject[0];
		// demo_ok is wired to GUIConfirmDemo but kept in no Lobby field.
		Wired<UIButton>("demo_ok", demo, lobby, "GUIConfirmDemo");

		// new game panel
		lobby.newGameMapList = Make<UIScrollList>("newGameMapList", newGame);
		lobby.newGameFactionList = Make<UIScrollList>("newGameFactionList", newGame);
		// The three radio buttons share a parent of their own, newGameRadios, and the first starts
		// set so one choice is made from the start.
		Transform radios = Make("newGameRadios", newGame).transform;
		lobby.newGameRadio = Many<UIRadioBtn>("newGameRadio", 3, radios);
		lobby.newGameRadio[0].Value = true;
		// The set command in ConsoleInput taps these toggles until StateNum equals the wanted
		// state, stopping after stateCount taps at most.
		lobby.newGameOptions = Many<UIStateToggleBtn>("newGameOptions", 2, newGame);
		lobby.newGamePlayerButton = Wired<UIButton>("newGamePlayerButton", newGame, lobby, "GUIOnNGPlayerButton");
		Wired<UIButton>("createGameButton", newGame, lobby, "GUICreateGame");

		// player select window
		lobby.factionWindowList = Make<UIScrollList>("factionWindowList", players);
		lobby.plrsNameEdit = Make<UITextField>("plrsNameEdit", players);
		lobby.plrsList = Make<UIScrollList>("plrsList", players);
		// The two radio groups under panel_players each get their own parent: plrsRadios1 with two
		// buttons and plrsRadios2 with three.
		lobby.plrsRadio1 = Many<UIRadioBtn>("plrsRadio1", 2, Make("plrsRadios1", players).transform);
		lobby.plrsRadio2 = Many<UIRadioBtn>("plrsRadio2", 3, Make("plrsRadios2", players).transform);

		// play matches panel
		lobby.matchList = Make<UIScrollList>("matchList", cont);
		lobby.matchesWaitAni = Make<PackedSprite>("matchesWaitAni", cont);
		lobby.matchesHelpText = Make<SpriteText>("matchesHelpText", cont);
		// matchesIndicator goes under lobby_container, not panel_continue like the rest of this
		// group.
		lobby.matchesIndicator = Make<PackedSprite>("matchesIndicator", lc);
		lobby.matchButtons = new UIButton[] { Wired<UIButton>("matchButtons0", cont, lobby, "GUIRefreshMatches"), Wired<UIButton>("matchButtons1", cont, lobby, "GUIDeleteMatch"), Wired<UIButton>("matchButtons2", cont, lobby, "GUILoadMatch") };

		// login and register
		lobby.edLoginName = Make<UITextField>("edLoginName", login);
		lobby.edLoginPass = Make<UITextField>("edLoginPass", login);
		lobby.cRememberName = Make<UIStateToggleBtn>("cRememberName", login);
		lobby.cRememberPass = Make<UIStateToggleBtn>("cRememberPass", login);
		// The connect and disconnect buttons live under lobby_container rather than login_window.
		lobby.connectionButtons = new UIButton[] { Wired<UIButton>("connectionButtons0", lc, lobby, "GUIDoConnect"), Wired<UIButton>("connectionButtons1", lc, lobby, "GUIDoDisconnect") };
		lobby.edRegEmail = Make<UITextField>("edRegEmail", reg);
		lobby.edRegPass = Make<UITextField>("edRegPass", reg);
		lobby.edRegPubName = Make<UITextField>("edRegPubName", reg);
		// The chained assignment marks both password fields as password entry.
		lobby.edLoginPass.password = lobby.edRegPass.password = true;

		// end game
		lobby.endMessage = Make<SpriteText>("endMessage", endgame);
		lobby.endIcon = Make<PackedSprite>("endIcon", endgame);
		// The end-game OK button calls HUD's GUIEndGameConfirm, although its window belongs to the
		// lobby's popup manager.
		Wired<UIButton>("endgame_ok", endgame, hud, "GUIEndGameConfirm");

		// profile
		lobby.profileFields = Many<SpriteText>("profileFields", 7, profile);
		// Each profile field gets a value child named after it, e.g. profileFields0_value, so the
		// count of seven also fixes seven value labels.
		foreach (SpriteText f in lobby.profileFields) Make<SpriteText>(f.name + "_value", f.transform);
		lobby.changePwButton = Wired<UIButton>("changePwButton", profile, lobby, "GUIChangePassword");
		lobby.ownedFeatures = Many<SpriteText>("ownedFeatures", 2, profile);

		// settings
		lobby.fastWeaponsOption = Wired<UIStateToggleBtn>("fastWeaponsOption", settings, lobby, "GUIOn_FastWeapons");
		// Index order ties gfxOptions0 to GUIOnGFX_AA through gfxOptions3 to GUIOnGFX_PLANTS.
		lobby.gfxOptions = new UIStateToggleBtn[] {
			Wired<UIStateToggleBtn>("gfxOptions0", settings, lobby, "GUIOnGFX_AA"),
			Wired<UIStateToggleBtn>("gfxOptions1", settings, lobby, "GUIOnGFX_SHADOW"),
			Wired<UIStateToggleBtn>("gfxOptions2", settings, lobby, "GUIOnGFX_FULLSCREEN"),
			Wired<UIStateToggleBtn>("gfxOptions3", settings, lobby, "GUIOnGFX_PLANTS") };
		lobby.gfxResolutions = Make<UIScrollList>("gfxResolutions", settings);
		lobby.gfxQuality = Make<UIScrollList>("gfxQuality", settings);
		// The set command drives these sliders through UISlider.SetAsPlayer with an
		// invariant-culture float; soundVolumeIG sits in menu_window, not panel_settings.
		lobby.soundVolume = Make<UISlider>("soundVolume", settings);
		lobby.soundVolumeIG = Make<UISlider>("soundVolumeIG", menu);
		lobby.mobileShowPlants = Make<UIStateToggleBtn>("mobileShowPlants", settings);
		lobby.mobileShadows = Make<UIStateToggleBtn>("mobileShadows", settings);

		// news
		lobby.inputImages = Many<PackedSprite>("inputImages", 2, input);
		lobby.newsStatusIco = Many<PackedSprite>("newsStatusIco", 4, news);
		lobby.newsStatusMsg = Many<SpriteText>("newsStatusMsg", 4, news);
		lobby.advertLoadAni = Make<PackedSprite>("advertLoadAni", news);
		lobby.advert = Make("advert", news);
		lobby.top5Names = Many<SpriteText>("top5Names", 5, news);
		lobby.top5Scores = Many<SpriteText>("top5Scores", 5, news);
		lobby.newHelpMsg = Make<SpriteText>("newHelpMsg", news);
		lobby.newsList = Make<UIScrollList>("newsList", news);

		// tutorial
		lobby.tuturialPanel = Make<UIPanelManager>("tuturialPanel", g);
		// tuturialPanel has one panel, tutorial, holding the message and the Next and Exit
		// buttons; the arrow with its Animation child sits directly under GUI.
		Transform tut = Panel(lobby.tuturialPanel, "tutorial");
		lobby.tutorialMessage = Make<SpriteText>("tutorialMessage", tut);
		lobby.tutorialButtons = new UIButton[] { Wired<UIButton>("tutorialButtons0", tut, lobby, "Tutorial_Next"), Wired<UIButton>("tutorialButtons1", tut, lobby, "Tutorial_Exit") };
		lobby.tutorialArrow = Make("tutorialArrow", g).transform;
		Make<Animation>("tutorialArrow_ani", lobby.tutorialArrow);
		lobby.bugButton = Make<UIButton>("bugButton", lc);

		// BuildHud must run after the popup section above, since it finds build_window and
		// menu_window under popupManager by name.
		BuildChat(chat, hud, g);
		BuildHud(hud, lobby, g);
	}

	static void BuildChat(ChatGui chat, HUD hud, Transform g)
	{
		Transform c = Make("chat", g).transform;
		// Each chat prefab callback adds the one child it needs: a status sprite on tab buttons
		// and player list items, and a scroll list on channel and player list panels.
		chat.ChannelTabFab = Fab<SDUIListTabButton>("ChannelTabFab", go => Make<PackedSprite>("status", go.transform)).gameObject;
		chat.ChannelFab = Fab<UIPanel>("ChannelFab", go => Make<UIScrollList>("chat_text_scroller", go.transform)).gameObject;
		chat.ChannelMessageFab = Fab<UIListItemContainer>("ChannelMessageFab", null).gameObject;
		chat.PlayerListFab = Fab<UIPanel>("PlayerListFab", go => Make<UIScrollList>("players_scrolllist", go.transform)).gameObject;
		chat.PlayerListItemFab = Fab<UIListItem>("PlayerListItemFab", go => Make<PackedSprite>("status", go.transform)).gameObject;
		chat.channelTabList = Make<UIScrollList>("channelTabList", c);
		chat.channelManager = Make<UIPanelManager>("channelManager", c);
		chat.edChatInput = Make<UITextField>("edChatInput", c);
		chat.playerListManager = Make<UIPanelManager>("playerListManager", c);
		// btnShowMenu is wired to HUD's GUIOpenMenu, the same method as the HUD's own menuButton;
		// the other chat buttons call ChatGui.
		chat.btnShowMenu = Wired<UIButton>("btnShowMenu", c, hud, "GUIOpenMenu");
		chat.btnMinMax = Wired<UIButton>("btnMinMax", c, chat, "GUIMinMaxChat");
		chat.btnChallengePlayer = Wired<UIButton>("btnChallengePlayer", c, chat, "GUIChallengePlayer");
		chat.btnJoinChannel = Wired<UIButton>("btnJoinChannel", c, chat, "GUI_JoinChannel");
		chat.btnPM = Wired<UIButton>("btnPM", c, chat, "GUI_SendPM");
	}

	static void BuildHud(HUD hud, Lobby lobby, Transform g)
	{
		Transform h = Make("hud", g).transform;
		// This links HUD back to the Lobby on the same GUI object.
		hud.lobby = lobby;
		hud.helpPanel = Make<UIPanelManager>("helpPanel", h);
		Transform help = Panel(hud.helpPanel, "help");
		hud.helpText = Make<SpriteText>("helpText", help);
		hud.helpTextDisableButton = Wired<UIButton>("helpTextDisableButton", help, hud, "OnHelpDisable");
		hud.turnButtons = Make<UIPanelManager>("turnButtons", h);
		// Both phase panels hold a child named button that calls OnPhaseButton; only the panel
		// names end_turn_button and end_phase_button tell them apart.
		Wired<UIButton>("button", Panel(hud.turnButtons, "end_turn_button"), hud, "OnPhaseButton");
		Wired<UIButton>("button", Panel(hud.turnButtons, "end_phase_button"), hud, "OnPhaseButton");
		hud.nextUnitButtons = Make<UIPanelManager>("nextUnitButtons", h);
		Wired<UIButton>("button", Panel(hud.nextUnitButtons, "next_unit_button"), hud, "GUISelectNextUnit");
		hud.turnText = Make<SpriteText>("turnText", h);
		hud.turnIcon = Make<PackedSprite>("turnIcon", h);
		hud.unitInfoIcon = Many<PackedSprite>("unitInfoIcon", 2, h);
		hud.edonInfo = Make<SpriteText>("edonInfo", h);
		hud.carriedUnits = Wired<UIButton>("carriedUnits", h, hud, "OnCarriedUnit1_Button");
		// carriedUnitIcos is a child of the carriedUnits button.
		hud.carriedUnitIcos = Make<PackedSprite>("carriedUnitIcos", hud.carriedUnits.transform);

		hud.buildMenu = Make<UIPanelManager>("buildMenu", h);
		Transform bm = Panel(hud.buildMenu, "build_menu");
		hud.buildPopup = Make("buildPopup", bm).transform;
		hud.buildButtons = new UIButton[7];
		// Seven build buttons all call GUIBuild; x steps by 100 from -300 for buildButtons0 to 300
		// for buildButtons6, at y -300, and each gets unit_ico and no_build sprites as children.
		for (int i = 0; i < 7; i++)
		{
			hud.buildButtons[i] = Wired<UIButton>("buildButtons" + i, bm, hud, "GUIBuild");
			hud.buildButtons[i].transform.localPosition = new Vector3(-300 + 100 * i, -300, 0);
			Make<PackedSprite>("unit_ico", hud.buildButtons[i].transform);
			Make<PackedSprite>("no_build", hud.buildButtons[i].transform);
		}
		hud.buildInfos = Many<SpriteText>("buildInfos", 7, hud.buildPopup);
		Wired<UIButton>("cancelBuild", bm, hud, "GUICancelBuild");
		// If build_window did not exist yet, Find would return null and Make would put these
		// controls at the scene root, so the popup section in Build must come first.
		Transform engy = lobby.popupManager.transform.Find("build_window");
		hud.engyBuildButton = Wired<UIButton>("engyBuildButton", engy, hud, "GUIEngyBuildHarvester");
		Wired<UIButton>("engyBuildCancel", engy, hud, "GUIEngyBuildCancel");
		hud.engyBuildIcons = Many<PackedSprite>("engyBuildIcons", 2, engy);

		hud.unitHelpScreen = Make<UIPanelManager>("unitHelpScreen", h);
		Transform uh = Panel(hud.unitHelpScreen, "unit_help");
		hud.unitHelpIcon = Make<PackedSprite>("unitHelpIcon", uh);
		hud.unitHelpNumber = Make<SpriteText>("unitHelpNumber", uh);
		hud.unitHelpName = Make<SpriteText>("unitHelpName", uh);
		hud.unitHelpInfos = Many<SpriteText>("unitHelpInfos", 7, uh);
		Wired<UIButton>("unitHelpPrev", uh, hud, "GUIHlpPrevUnit");
		Wired<UIButton>("unitHelpNext", uh, hud, "GUIHlpNextUnit");
		Wired<UIButton>("unitHelpClose", uh, hud, "GUICloseHelp");

		hud.cursor = Make<PackedSprite>("cursor", h);
		// Three unitInfo managers each get one panel, unit_info0 to unit_info2.
		hud.unitInfo = new UIPanelManager[3];
		for (int i = 0; i < 3; i++)
		{
			hud.unitInfo[i] = Make<UIPanelManager>("unitInfo" + i, h);
			Panel(hud.unitInfo[i], "unit_info" + i);
		}
		// GetChild(0) is the unit_info0 panel, the only child made under unitInfo[0], so the seven
		// text lines land in it.
		hud.unitInfoTxt = Many<SpriteText>("unitInfoTxt", 7, hud.unitInfo[0].transform.GetChild(0));

		Transform menu = lobby.popupManager.transform.Find("menu_window");
		// Array order ties index 0 to resume, 1 to exit, 2 to draw and 3 to give up.
		hud.menuButtons = new UIButton[] {
			Wired<UIButton>("menuButtons0", menu, hud, "GUIMenuResume"),
			Wired<UIButton>("menuButtons1", menu, hud, "GUIMenuExit"),
			Wired<UIButton>("menuButtons2", menu, hud, "GUIMenuDraw"),
			Wired<UIButton>("menuButtons3", menu, hud, "GUIMenuGiveUp") };
		Wired<UIButton>("menuButton", h, hud, "GUIOpenMenu");
		Wired<UIButton>("unitHelpButton", h, hud, "ShowUnitHelpScreen");
	}
}
