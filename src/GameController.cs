/*
 * Runs one match inside the Unity scene. Start wires up the scene objects, and Update then steps a
 * state machine that loads the map additively and, while running, hands each frame to the seat
 * whose turn it is. Offline modes create both seats and spawn a unit of id 2 for each locally.
 * Multiplayer subscribes to the net client, downloads the match and rebuilds seats, units and
 * tiles from delimited strings before StartGame. Each turn passes through Combat, Harvest and
 * Build via SetPhase, and local clicks in ClickOnTile and ClickOnUnit act and, online, send
 * commands that OnNetEvent replays on the other client. Selection fields shared by these methods
 * are reset by ClearUnitSelection, and allowInput, refreshed through AllowInput, gates the turn
 * button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Battlemass.Common;

/// <summary>
/// One instance per game scene. Game.Instance supplies the game type, the options and the
/// downloaded match strings, and lobby supplies the HUD, the audio listener and the popups.
/// </summary>
public class GameController : MonoBehaviour
{

		/// <summary>
		/// Update only acts in init, loading, running, exit and startmatchover. In every other
		/// state, including almostready and the two wait states, it does nothing, so no player
		/// Update runs.
		/// </summary>
		public enum State
		{
				dontrun = -1,
				init = 0,
				loading,
				almostready,
				running,
				waitplayerconfirm,
				waitserverconfirm,
				startmatchover,
				exit,
				tutorial,
		}

		//
		// public
		//

		public GameObject[] unitFabs;
		/// <summary>
		/// Red counterpart of unitFabs; FindUnitFab and FindUnitFabByKind choose between the two
		/// lists by the owner's isBlue.
		/// </summary>
		public GameObject[] unitFabsRed;
		public GameObject explosionFab;
		/// <summary>
		/// Passed to mapData.UpdateTilesDecay at each turn end: in EndTurn offline, in
		/// NetHandle_GameEndTurn online.
		/// </summary>
		public GameObject decayFxFab;    
		/// <summary>
		/// Handed to mapData when special tiles are created, either randomly offline or from
		/// specialTileData online.
		/// </summary>
		public GameObject[] specialTileFx;

		public Camera mainCamera;

		/// <summary>
		/// Selector rings that ShowSelector reparents under a unit; the one chosen depends on the
		/// unit owner's isBlue.
		/// </summary>
		public GameObject blue_selector;
		public GameObject red_selector;
		public IndicatorMoveArrow moveArrow;
		/// <summary>
		/// Drawn from loadUnit to the carrier in ClickOnUnit while a load is pending, and hidden
		/// once it resolves.
		/// </summary>
		public IndicatorLoadArrow loadArrow;

		/// <summary>
		/// Combined with layerUnits into rayMask in Start.
		/// </summary>
		public LayerMask layerTiles;
		public LayerMask layerUnits;

		/// <summary>
		/// Range indicator root; ShowRange reparents it under a unit and enables one of the
		/// ranges[] entries.
		/// </summary>
		public Transform range;
		/// <summary>
		/// ClickOnUnit uses tileMats[0] for move highlights and tileMats[1] for harvest highlights,
		/// and passes the whole array for build highlights.
		/// </summary>
		public Material[] tileMats;

		/// <summary>
		/// Played each time SetPhase enters Combat.
		/// </summary>
		public AudioSource sndBeep;

		//
		// private
		//

		private Lobby lobby;
		/// <summary>
		/// Exposed read-only through GameState; only this class writes it.
		/// </summary>
		private State state;
		/// <summary>
		/// Assigned in Start; every use of net in this class sits behind a MultiPlayer check.
		/// </summary>
		private PhotonClient net;

		/// <summary>
		/// Borrowed from lobby.hud in Start.
		/// </summary>
		public HUD hud { get; private set; }
		public State GameState { get { return state; } }

		/// <summary>
		/// Countdown in seconds for the exit and startmatchover states. StartExit sets 0.5, and
		/// GameOwer sets 3.0 or 0.1.
		/// </summary>
		private float timer;

		/// <summary>
		/// Offline it is set to Accepted. Online it comes from the first match field and can move
		/// from Offered to Accepted in NetHandleChallengeAccepted. Only Accepted gets per-phase
		/// turn text.
		/// </summary>
		public Battlemass.Common.MatchStatus status { get; private set; }

		/// <summary>
		/// Current phase. SetPhase writes it, and NetHandleGameNextPhase overwrites it with the
		/// server's value.
		/// </summary>
		public Battlemass.Common.Phase phase { get; private set; }

		/// <summary>
		/// EndTurn increments it; on GameEndTurn the server's MatchCurrentRound overwrites it.
		/// </summary>
		public int turnNumber { get; private set; }

		/// <summary>
		/// Index into player; activePlayer reads that slot, and notActivePlayer treats 0 and
		/// anything else as the two sides. Offline matches start at 1, so player[1] acts first.
		/// </summary>
		public int playerTurn { get; private set; }

		/// <summary>
		/// Writing the field directly skips UpdateTurnButtons; AllowInput sets it and refreshes the
		/// turn button together.
		/// </summary>
		public bool allowInput = false;

		/// <summary>
		/// ClickOnUnit sets this only for units owned by activePlayer.
		/// </summary>
		public Unit selectedUnit { get; set; }

		/// <summary>
		/// Enemy unit clicked once in Combat; a second click on the same unit attacks it.
		/// </summary>
		public Unit targetUnit { get; set; }

		/// <summary>
		/// Cargo leaving a carrier through OnCarriedUnit_Button. It is kept until the unloaded
		/// event so OnUnitEvent can select it, then cleared.
		/// </summary>
		public Unit unloadUnit { get; set; }
		/// <summary>
		/// Unit waiting to board. It is set when an own unit is selected and then an empty carrier
		/// that CanCarry it is clicked, and consumed by a second click on that carrier.
		/// </summary>
		public Unit loadUnit { get; set; }

		/// <summary>
		/// The single tile currently highlighted by HoverOverTile.
		/// </summary>
		public NavNode hoverNode { get; set; }

		/// <summary>
		/// Build target chosen by ClickOnTile in the Build phase. CanBuildOnSelectedTile,
		/// OnBuildMenuClose and OnConfirmBuildHarvester read it.
		/// </summary>
		public NavNode selectedNode { get; set; }

		public CameraMove cm { get; private set; }

		public CameraOrbit cr { get; private set; }

		/// <summary>
		/// Found by the name GameCamera in Start. The audio listener is parented to it once the
		/// match data loads.
		/// </summary>
		public GameObject gameCam { get; private set; }

		/// <summary>
		/// Union of the unit and tile layers, set in Start.
		/// </summary>
		public LayerMask rayMask { get; private set; }

		/// <summary>
		/// MapData on the additively loaded SCENE object. It is null until OnGameDataLoaded, so
		/// spawning and tile lookups must come after that call.
		/// </summary>
		public MapData mapData { get; private set; }

		//

		private Vector3 selectorOffs = new Vector3 (0, 0.03f, 0);

		/// <summary>
		/// Visuals for ranges 1 to 4; ShowRange falls back to ranges[0] for any other range.
		/// </summary>
		public GameObject[] ranges = new GameObject[4];

		/// <summary>
		/// Filled in OnGameDataLoaded for offline modes or in LoadMatchData online. Online, index 0
		/// takes the first id, name, edon and start-unit fields of the match data.
		/// </summary>
		public Player[] player = new Player[2];

		/// <summary>
		/// Seat whose turn it is, chosen by playerTurn.
		/// </summary>
		public Player activePlayer {
				get { return player [playerTurn]; }
		}

		/// <summary>
		/// The other seat; any playerTurn other than 0 maps to seat 0.
		/// </summary>
		public Player notActivePlayer {
				get { return player [playerTurn == 0 ? 1 : 0]; }
		}

		/// <summary>
		/// True when this device drives the active seat: always in hot-seat and AI-versus-AI, and
		/// otherwise only when the active seat has isBlue set.
		/// </summary>
		public bool localPlayerIsActive {
				get { return activePlayer.isBlue || Game.Instance.gameType == Game.GameType.HotSeat || Game.Instance.gameType == Game.GameType.AI_VS_AI; }
		}

		/// <summary>
		/// Whichever seat has isBlue set. If neither does it is player[1], and if both do it is
		/// player[0].
		/// </summary>
		public Player localPlayer {
				get { return player [0].isBlue ? player [0] : player [1]; }
		}

		/// <summary>
		/// Complement of localPlayer. Remote move, attack, harvest and carrier commands look up
		/// their units here.
		/// </summary>
		public Player remotePlayer {
				get { return player [0].isBlue ? player [1] : player [0]; }
		}

		/// <summary>
		/// Stays -1 until GameOwer. Afterwards it holds 1 for a win or 2 for a defeat, or the raw
		/// winner in AI-versus-AI, and StartExit treats any value of 0 or more as a finished match.
		/// </summary>
		private int match_over_result = -1;
		/// <summary>
		/// Set when the server removes the match or a draw is accepted. It shortens the GameOwer
		/// delay and makes StartExit drop the match from the lobby list.
		/// </summary>
		public bool match_was_deleted { get; set; } 

		//
		//
		//

		void Start ()
		{
				// In the editor the scene can be opened without a lobby. With no Lobby present,
				// the lobby scene is loaded instead and state is parked in dontrun, so Update does
				// nothing.
				if (UnityEngine.Application.isEditor) {
						if (FindObjectOfType (typeof(Lobby)) == null) {
								state = State.dontrun;
								Application.LoadLevel ("lobby");
								return;
						} 
				}
		
				net = PhotonClient.Instance;
				match_was_deleted = false;
				
				rayMask = layerUnits | layerTiles;
		
				lobby = Game.Instance.lobby;
				hud = lobby.hud;		
		
				gameCam = GameObject.Find ("GameCamera");
				// CameraMove sits on the GameCamera's parent and CameraOrbit on the camera itself,
				// so the camera object must exist and have a parent.
				cm = gameCam.transform.parent.GetComponent<CameraMove> ();
				cr = gameCam.GetComponent<CameraOrbit> ();
		
				// Selectors start hidden until ShowSelector reveals one.
				blue_selector.active = false;
				red_selector.active = false;
		
				range.gameObject.SetActiveRecursively (false);
				moveArrow.Hide ();
				loadArrow.Hide ();
		
				selectedUnit = null;
				targetUnit = null;
		
				hoverNode = null;
			
				unloadUnit = null;
				loadUnit = null;
				
				// On the next Update, init moves to loading and starts the additive map load.
				state = State.init;
		}

		/// <summary>
		/// Leaves the match. Online it optionally tells the server, stops listening and updates the
		/// lobby list. It then resets selection, hands the audio listener back to the lobby and
		/// lets Update switch to game_front_page after 0.5 s. sendLeaveRoom is false for
		/// disconnects, removals and accepted draws.
		/// </summary>
		public void StartExit (bool sendLeaveRoom)
		{
				if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
						
						if (sendLeaveRoom) {
								net.Send (OperationCode.LeaveGameRoom, ChannelCode.Reliable, null);
						}
						// After this no further responses or events are routed to this controller.
						net.Unsubscribe (OnNetResponse, OnNetEvent);
			
						// A finished or deleted match leaves the lobby list. An accepted match
						// still in play keeps its entry, updated with the turn number and whether
						// the active seat is isBlue.
						if (match_over_result >= 0 || match_was_deleted) {
								lobby.RemoveMatchFromList (Game.Instance.matchId);
						} else if (status == Battlemass.Common.MatchStatus.Accepted) {
								lobby.UpdateMatchList (Game.Instance.matchId, activePlayer.isBlue, turnNumber, "1");
						}
				}

				ClearUnitSelection ();
		
				// set main audioListener parent to lobby
				lobby.audioListener.parent = lobby.transform;
				lobby.audioListener.localPosition = Vector3.zero;
				
				lobby.StartMusic ();
		
				// Update counts timer down in the exit state before loading game_front_page, while
				// OnLoadGameFront runs right away.
				state = State.exit;
				timer = 0.5f;			
				lobby.OnLoadGameFront ();
		}

		/// <summary>
		/// Runs once from Update after the additive load finishes. It moves the listener to the
		/// game camera, applies the sound and shadow options, and finds MapData on SCENE. It then
		/// either requests the match from the server, finished later in NetHandle_DownloadMatch, or
		/// builds a fresh local match and starts it.
		/// </summary>
		private void OnGameDataLoaded ()
		{
				// grab main audioListener and add it to camera
				lobby.audioListener.parent = gameCam.transform;
				lobby.audioListener.localPosition = Vector3.zero;
		
				// move a bit closer to the game
				float dist = Vector3.Distance (lobby.audioListener.position, cm.transform.position);
				// Moves a third of the way toward cm's position; for example, a listener 30 units
				// away ends up 20 units away.
				lobby.audioListener.position = Vector3.MoveTowards (lobby.audioListener.position, cm.transform.position, dist / 3.0f);
		
				// The option is divided by 100, so 75 gives a volume of 0.75.
				AudioListener.volume = Game.Instance.opt_vol_sound / 100.0f;
		
				lobby.StartMusic ();
				
				// shadows
				if (Game.Instance.opt_enable_shadow == 0) {
						// With shadows off, the object named LIGHT and every Light under SCENE
						// lose their shadows. Both blocks test the same option.
						GameObject g = GameObject.Find ("LIGHT");
						if (g != null)
								g.GetComponent<Light> ().shadows = LightShadows.None;
				} 
				if (Game.Instance.opt_enable_shadow == 0) {
						GameObject scn = GameObject.Find ("SCENE");
						if (scn != null) {
								Light[] lights = scn.transform.GetComponentsInChildren<Light> ();
								foreach (Light light in lights) { 
										light.shadows = LightShadows.None;
								}
						}
				}		
		
				// SCENE must exist and carry MapData; every later tile lookup and spawn goes
				// through mapData.
				mapData = GameObject.Find ("SCENE").GetComponent<MapData> ();
		
				if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
						// Subscribing before the send lets the DownloadMatch response reach
						// OnNetResponse.
						net.Subscribe (OnNetResponse, OnNetEvent);

						net.Send (OperationCode.DownloadMatch, ChannelCode.Reliable, null);
				} else {
			
						// Offline there is no server match to sync or cancel.
						hud.menuButtons [2].Hide (true);  // sync button
						hud.menuButtons [3].Hide (true);  // cancel button
		
						// A fresh offline match is accepted at round 1, with player[1] to act,
						// starting in Combat.
						status = Battlemass.Common.MatchStatus.Accepted;
						turnNumber = 1;
						playerTurn = 1;
						phase = Battlemass.Common.Phase.Combat;
				
						// The game type picks the seat classes. Tutorial uses the base Player
						// class for both seats.
						if (Game.Instance.gameType == Game.GameType.HotSeat) {
								player [0] = new PlayerLocal (true, true, "0", "Blue Player", this);
								player [1] = new PlayerLocal (false, false, "1", "Red Player", this);
						} else if (Game.Instance.gameType == Game.GameType.SinglePlayer) {
								player [0] = new PlayerLocal (true, true, "0", "You", this);
								player [1] = new PlayerAI (false, false, "1", "Opponent", this);
						} else if (Game.Instance.gameType == Game.GameType.Tutorial) {
								player [0] = new Player (true, true, "0", "Blue Player", this);
								player [1] = new Player (false, false, "1", "Red Player", this);
						} else if (Game.Instance.gameType == Game.GameType.AI_VS_AI) {
								player [0] = new PlayerAI (true, true, "0", "Blue AI Player", this);
								player [1] = new PlayerAI (false, false, "1", "Red AI Player", this);
						}
				
						// Spawns a unit of id 2 for each seat on start nodes 0 and 1, with ident
						// 0, hp and moves -1, and no placement sound.
						NavNode[] nodes = mapData.PlayerStartNodes ();
						SpawnUnit (player [0], 2, null, 0, -1, -1, 0, null, nodes [0], false);
						SpawnUnit (player [1], 2, null, 0, -1, -1, 0, null, nodes [1], false);
		
						// Tutorial always gets random special tiles; the other offline modes get
						// them only when allowSpecialTiles is on.
						if (Game.Instance.allowSpecialTiles || Game.Instance.gameType == Game.GameType.Tutorial)
								mapData.CreateRandomSpecialTiles (specialTileFx);
		
						StartGame ();
				}
		}

		/// <summary>
		/// Common end of loading for the offline and online paths. It sets running or tutorial,
		/// loads the HUD prefs and build list, hides the loading popup and enables input. It then
		/// re-enters the current phase so SetPhase can set the turn text and pick a unit.
		/// </summary>
		private void StartGame ()
		{			
				if (Game.Instance.gameType == Game.GameType.Tutorial) {
						state = State.tutorial;
				} else {
						state = State.running;
				}
		
				hud.LoadPrefs ();
				hud.UpdateEdonText ();
				hud.CreateBuildList ();
				
				lobby.HideLastPopup ();
				AllowInput (true);
				SetPhase (phase);
		}

		/// <summary>
		/// Rebuilds an online match from the comma list in matchBasicData. Field 0 is status, 1 the
		/// round, 2 playerTurn, 3 the phase, 4 and 5 the ids, 6 and 7 the names, 8 and 9 the edon,
		/// and 10 and 11 the idents of each seat's start unit. At least twelve fields must be
		/// present for the indexing to succeed.
		/// </summary>
		private void LoadMatchData ()
		{
				char[] delim = new char[]{','}; 
				string[] pp = Game.Instance.matchBasicData.Split (delim);
				
				// Cleared once read, so the data is consumed only once.
				Game.Instance.matchBasicData = null;
		
				status = (Battlemass.Common.MatchStatus)Util.ParseInt (pp [0], 0);
				turnNumber = Util.ParseInt (pp [1], 1);
				playerTurn = Util.ParseInt (pp [2], 2);
				phase = (Battlemass.Common.Phase)Util.ParseInt (pp [3], 0);
				
				string[] ids = {pp [4], pp [5]};
				string[] names = {pp [6], pp [7]};

				// Both sides are lowered, so the comparison ignores case. Only names[0] is
				// checked, so any other name puts this client in seat 1 as PlayerLocal.
				if (names [0].ToLower ().Equals (Game.Instance.name.ToLower ())) {
						player [0] = new PlayerLocal (true, true, ids [0], names [0], this);
						player [1] = new PlayerRemote (false, false, ids [1], names [1], this);
				} else {
						player [0] = new PlayerRemote (true, false, ids [0], names [0], this);
						player [1] = new PlayerLocal (false, true, ids [1], names [1], this);
				}
		
				player [0].edon = Util.ParseInt (pp [8], 0);
				player [1].edon = Util.ParseInt (pp [9], 0);
		
				// Unlike offline, the start units take their idents from the match data.
				int id_main_blue = Util.ParseByte (pp [10], 0);
				int id_main_red = Util.ParseByte (pp [11], 0);
				NavNode[] nodes = mapData.PlayerStartNodes ();
				SpawnUnit (player [0], 2, null, 0, id_main_blue, -1, 0, null, nodes [0], false);
				SpawnUnit (player [1], 2, null, 0, id_main_red, -1, 0, null, nodes [1], false);
		
				// Units come first and then tiles, both from strings that NetHandle_DownloadMatch
				// stored on Game.Instance.
				DecodeAndLoadUnits ();
				DecodeAndLoadTiles ();
		
				// Sync and cancel are only offered once the match is accepted;
				// NetHandleChallengeAccepted reveals them if acceptance arrives later.
				if (status != Battlemass.Common.MatchStatus.Accepted) {
						hud.menuButtons [2].Hide (true);  // sync button
						hud.menuButtons [3].Hide (true);  // cancel button
				} else {
						hud.menuButtons [2].Hide (false);  // sync button
						hud.menuButtons [3].Hide (false);  // cancel button
				}
		
				StartGame ();
		}

		/// <summary>
		/// matchTileData is a comma list of ident:hp pairs; for example, "t1:3,t2:0" sets tile t1
		/// to 3 HP and t2 to 0. Empty entries, such as one after a trailing comma, are skipped, and
		/// unknown tiles are only logged. specialTileData is split on commas and passed whole to
		/// mapData.
		/// </summary>
		private void DecodeAndLoadTiles ()
		{
				// decode tile HP
				if (!string.IsNullOrEmpty (Game.Instance.matchTileData)) {
						char[] delim = new char[]{','}; 
						string[] tiles = Game.Instance.matchTileData.Split (delim);
			
						Game.Instance.matchTileData = null;
			
						// Reuses the delimiter array for the inner split once the outer split is
						// done.
						delim [0] = ':';
			
						foreach (string tile in tiles) {
								if (string.IsNullOrEmpty (tile))
										continue;
				
								string[] pp = tile.Split (delim);
				
								string ident = pp [0];
								// The cast keeps only the low 8 bits, so 300 becomes 44.
								byte hp = (byte)Util.ParseInt (pp [1], 0);
				
								NavNode node = mapData.navMesh.FindNode (ident);
								// NavNode is a Unity object, so this tests its bool conversion,
								// which is also false for a destroyed node.
								if (node) {
										node.InitHP (hp);
								} else {
										Debug.LogError (string.Format ("Could not find tile:{0} to init to {1}HP", ident, hp));
								}
						} 
				}
		
				if (!string.IsNullOrEmpty (Game.Instance.specialTileData)) {
						string[] SPL = Game.Instance.specialTileData.Split (new char[]{ ',' });
						
						Game.Instance.specialTileData = null;
						
						mapData.CreateSpecialTiles (specialTileFx, SPL);
				}
		}

		/// <summary>
		/// matchUnitData is a semicolon list of units, each a comma list of ident, id, owner seat,
		/// tile, hp, moves, attacked and carried. Carried units are spawned on "*" and linked to
		/// their carrier in a second pass. For example, "12,5,1,t3,4,0,1,0" spawns unit id 5 with
		/// ident 12 for player[1] on t3 with 4 HP.
		/// </summary>
		private void DecodeAndLoadUnits ()
		{
				if (string.IsNullOrEmpty (Game.Instance.matchUnitData)) {
						return;
				}
		
				char[] delim2 = new char[]{';'}; 
				string[] units = Game.Instance.matchUnitData.Split (delim2);
		
				Game.Instance.matchUnitData = null;
				
				delim2 [0] = ',';
				
				List<Unit> potentialCarried = new List<Unit> ();
				foreach (string unit in units) {
						if (string.IsNullOrEmpty (unit)) {
								continue;
						}

						string[] pp = unit.Split (delim2);
						
						int ident = Util.ParseInt (pp [0], 0);
						int id = Util.ParseInt (pp [1], 0);
						int owner_id = Util.ParseInt (pp [2], -1);
						string tile = pp [3];
						int hp = Util.ParseInt (pp [4], 0);
						int moves = Util.ParseInt (pp [5], -1);
						int attacked = Util.ParseInt (pp [6], -1);
						int carried = Util.ParseInt (pp [7], -1);  // is this unit being carried ?
						
						// A record is used only with positive ident, id and hp, an owner of 0 or
						// more, and moves, attacked and carried all 0 or more; anything else is
						// logged and skipped.
						if (ident > 0 && id > 0 && owner_id >= 0 && hp > 0 && moves > -1 && attacked > -1 && carried > -1) {
								// A carried unit gets the tile "*" in place of its own tile.
								Unit spawned_unit = SpawnUnit (player [owner_id], (byte)id, null, ident, hp, moves, attacked, carried > 0 ? "*" : tile, null, false);
				
								if (spawned_unit != null && carried > 0) {
										// carried holds the carrier's ident, which stays on the
										// unit until the second loop resolves it.
										spawned_unit.carrier_helper = carried;
										potentialCarried.Add (spawned_unit);
								}

						} else {
								Debug.LogError (string.Format ("Error while decoding unit data: ident={0}, id={1}, owner={2}, hp={3}, moved={4}, attacked={5}, carried={6}",
								                               ident, id, owner_id, hp, moves, attacked, carried));
						}
				}
		
				// Only after every record has been spawned can a carrier listed later in the
				// string be found. Carriers are looked up among the same owner's units.
				foreach (Unit spawned_unit in potentialCarried) {
						Unit carrier = spawned_unit.owner.FindUnit (spawned_unit.carrier_helper);
						if (carrier != null) {
								spawned_unit.StartAsCarried (carrier);
						} else {
								Debug.LogError (string.Format ("Could not find carrier: ident={0}", spawned_unit.carrier_helper));
						}
				}
				
		}

		/// <summary>
		/// The turn button shows only while input is allowed and the active seat is isBlue or the
		/// game is hot-seat, and never in AI-versus-AI. Its second argument flags the Build phase.
		/// </summary>
		private void UpdateTurnButtons ()
		{
				if (allowInput && (activePlayer.isBlue || Game.Instance.gameType == Game.GameType.HotSeat) && Game.Instance.gameType != Game.GameType.AI_VS_AI) {
						// show next phase button
						hud.ShowTurnButton (true, phase == Battlemass.Common.Phase.Build);
				} else {    
						hud.ShowTurnButton (false, false);
				}
		}

		/// <summary>
		/// Sets allowInput and refreshes the turn button together.
		/// </summary>
		private void AllowInput (bool allow)
		{
				allowInput = allow;
				UpdateTurnButtons ();
		}

		/// <summary>
		/// Per-frame state machine. init shows a wait message and starts the additive map load.
		/// loading waits for the load to finish, then calls lobby.OnMatchLoaded and
		/// OnGameDataLoaded once. running hands the frame to the players. exit and startmatchover
		/// count timer down before acting.
		/// </summary>
		private void Update ()
		{
				if (state == State.running) {
						// Camera input is switched on again once no UI element has focus; it is
						// never switched off here.
						if (!cm.allowInput && UIManager.instance.FocusObject == null)
								cm.allowInput = true;
			
						// give control to based on player turn
						player [playerTurn].Update ();
			
						// When the active seat is not isBlue, outside hot-seat and AI-versus-AI,
						// the other seat is also updated each frame, so it keeps running during
						// the opponent's turn.
						if (!activePlayer.isBlue && Game.Instance.gameType != Game.GameType.HotSeat 
								&& Game.Instance.gameType != Game.GameType.AI_VS_AI) {
								player [playerTurn == 0 ? 1 : 0].Update ();
						} 
						
				} else if (state == State.dontrun || state == State.tutorial) {
						
				} else if (state == State.exit) {
						timer -= Time.deltaTime;
						// Zeroed and parked in dontrun so the level load happens only once.
						if (timer <= 0) {
								timer = 0;
								state = State.dontrun;
								Application.LoadLevel ("game_front_page");
						}
				} else if (state == State.init) {
						// loading is set before the load call, so the next frame polls
						// isLoadingLevel.
						state = State.loading;
						lobby.ShowWaitMessage ("Loading ...");
						Application.LoadLevelAdditive (Game.Instance.mapName);
				} else if (state == State.loading) {
						if (!Application.isLoadingLevel) {
								// almostready has no branch of its own, so these two calls run
								// once.
								state = State.almostready;
								lobby.OnMatchLoaded (this);
								OnGameDataLoaded ();
						} 
				} else if (state == State.startmatchover) {
						timer -= Time.deltaTime;
						if (timer <= 0) {
								state = State.dontrun;
								// Shows the value GameOwer prepared.
								lobby.ShowEndGameWindow (match_over_result);
						}
				}
		}

		//
		// Network Stuff
		//

		public void OnNetResponse (OperationCode op, ReturnCode code, Dictionary<byte, object> res)
		{
				// Responses to this client's own operations; only DownloadMatch and Disconnected
				// are handled, and other codes are ignored.
				switch (op) {
				case OperationCode.DownloadMatch:
						NetHandle_DownloadMatch (op, code, res);
						break;     
				
				case OperationCode.Disconnected:
						NetHandle_Disconnected (op, code, res);
						break;     
			}
		}

		public void OnNetEvent (EventCode ev, Dictionary<byte, object> res)
		{
				// Routes server-pushed events to their handlers and ignores unlisted codes. The
				// handlers read parameters with direct casts, so each expects its keys to be
				// present with those types.
				switch (ev) {
				case EventCode.GameMoveCommand:
						NetHandleGameMoveCommand (ev, res);
						break;
				case EventCode.GameAttackCommand:
						NetHandleGameAttackCommand (ev, res);
						break;   
				case EventCode.GameHarvestCommand:
						NetHandleGameHarvestCommand (ev, res);
						break;
				case EventCode.GameBuildCommand:
						NetHandleGameBuildCommand (ev, res);
						break;
				case EventCode.GameNextPhase:
						NetHandleGameNextPhase (ev, res);
						break;  
				case EventCode.GameEndTurn:
						NetHandle_GameEndTurn (ev, res);
						break; 
				case EventCode.GameCarrierCommand:
						NetHandleGameCarrierCommand (ev, res); 
						break;
				case EventCode.JoinedGameRoom:
						NetHandlePlayerJoinedGame (ev, res);
						break;
				case EventCode.ChallengeAccepted:
						NetHandleChallengeAccepted (ev, res);
						break;
				case EventCode.NotifyMatchRemoved:
						NetHandle_NotifyMatchRemoved (ev, res);
						break;
				case EventCode.RequestDraw:
						NetHandle_RequestDraw (ev, res);
						break;
				}
		}  

		/// <summary>
		/// Only multiplayer reacts: a popup whose confirm calls _DisconnectedConfirm, with dontrun
		/// stopping Update until then.
		/// </summary>
		private void NetHandle_Disconnected (OperationCode op, ReturnCode code, Dictionary<byte, object> res)
		{
				if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
						lobby.ShowMessage (_DisconnectedConfirm, "ok", "Disconnected from server.");
						state = State.dontrun;
				}
		}

		public void _DisconnectedConfirm (bool ok)
		{
				// No leave-room message is sent, since the connection is gone.
				StartExit (false);
		}

		/// <summary>
		/// Replays a remote load or unload. With Normal true it unloads: the loader must carry
		/// exactly unit_ident, and the cargo exits onto the loader's node. Otherwise unit_ident
		/// boards theLoader, which must be empty. Both units are looked up on remotePlayer, and the
		/// null callbacks mean no OnUnitEvent fires.
		/// </summary>
		private void NetHandleGameCarrierCommand (EventCode ev, Dictionary<byte, object> res)
		{
				int unit_ident = (int)res [ParameterCode.UnitIdent];
				int theLoader_Ident = (int)res [ParameterCode.TheLoaderUnitIdent];
				// A missing Normal key counts as a load.
				bool unloadCommand = res.ContainsKey (ParameterCode.Normal) ? (bool)res [ParameterCode.Normal] : false;
			
				if (unloadCommand) {
						// I want to unload a unit from my selected unit
						Unit theLoader = remotePlayer.FindUnit (theLoader_Ident);
						if (theLoader != null && theLoader.carryUnit != null && theLoader.carryUnit.ident == unit_ident) {
								theLoader.carryUnit.ExitCarrier (theLoader.node, null);
								cm.Follow (theLoader.transform);
						} else {
								Debug.LogError ("Error in unloading unit " + unit_ident + " from carrier " + theLoader_Ident);
						}
				} else {
						// I want to put other unit into this unit
						Unit otherUnit = remotePlayer.FindUnit (unit_ident);
						Unit theLoader = remotePlayer.FindUnit (theLoader_Ident);
						if (theLoader != null && otherUnit != null && theLoader.carryUnit == null) {
								otherUnit.EnterCarrier (theLoader, null);
								cm.Follow (theLoader.transform);
						} else {
								Debug.LogError ("Error in loading unit " + unit_ident + " into carrier " + theLoader_Ident);
						}
				}
		}

		/// <summary>
		/// On Ok it stores the four match strings on Game.Instance for LoadMatchData and its
		/// decoders, which clear them after reading. Any other code exits and tells the server to
		/// leave the room.
		/// </summary>
		private void NetHandle_DownloadMatch (OperationCode op, ReturnCode code, Dictionary<byte, object> res)
		{      
				if (code == ReturnCode.Ok) {
						Game.Instance.matchBasicData = (string)res [ParameterCode.MatchBasicData];
						Game.Instance.matchTileData = (string)res [ParameterCode.MatchTileData];
						Game.Instance.matchUnitData = (string)res [ParameterCode.MatchPlayerUnitData];
						Game.Instance.specialTileData = (string)res [ParameterCode.SpecialTileData];
				
						LoadMatchData ();
				} else {
						// game match was not found.. go back
						StartExit (true);
				}
		}

		/// <summary>
		/// Replays a remote move with no callback, then follows the moved unit. An unknown tile or
		/// unit, or a zero result from MoveTo, is only logged.
		/// </summary>
		private void NetHandleGameMoveCommand (EventCode ev, Dictionary<byte, object> res)
		{
				// Tile id of the move and unit id I want to move in the end there
				string tileIdent = (string)res [ParameterCode.TileIdent];
				int unit_ident = (int)res [ParameterCode.UnitIdent];
				
				NavNode node = mapData.navMesh.FindNode (tileIdent);
				Unit unit = remotePlayer.FindUnit (unit_ident);
				if (node != null && unit != null) {
						// A zero result means no move took place; ClickOnTile sends this same byte
						// as Normal.
						byte success = unit.MoveTo (mapData.navMesh, node, null);
						if (success > 0) {
								// follow the unit that was moved
								cm.Follow (unit.transform);
						} else {
								Debug.LogError ("Could not move unit " + unit_ident + " to tile " + tileIdent);
						}
				} else {
						Debug.LogError ("Could not find unit " + unit_ident + " or tile " + tileIdent);
				}
		}  

		/// <summary>
		/// Applies a remote attack on a local unit. A target ident of -1 stands for
		/// localPlayer.mainBase, matching how ClickOnUnit sends Building_Base targets.
		/// </summary>
		private void NetHandleGameAttackCommand (EventCode ev, Dictionary<byte, object> res)
		{
				// Attack with the unit I selected targetting unit over the network
				int attacking_unit_ident = (int)res [ParameterCode.UnitIdent];
				int target_unit_ident = (int)res [ParameterCode.TargetUnitIdent];   
				
				Unit source = remotePlayer.FindUnit (attacking_unit_ident);
				Unit target = target_unit_ident == -1 ? localPlayer.mainBase : localPlayer.FindUnit (target_unit_ident);
				if (source != null && target != null) {
						// Predicts the kill before Attack runs, so a selection pointing at the
						// target is dropped first; for example, 3 HP against 5 damage gives -2 and
						// clears the selection.
						int dmg_result = target.currHp - source.damage;
						if (dmg_result <= 0) {
								// stop displaying health bar
								if (selectedUnit == target || targetUnit == target) {
										ClearUnitSelection ();
								}
						}
			
						if (!source.Attack (target, null)) {
								Debug.LogError ("Attack failed: Attacking unit " + attacking_unit_ident + ", target unit " + target_unit_ident);
						}	 	
				} else {
						Debug.LogError ("Attacking unit " + attacking_unit_ident + " or target unit " + target_unit_ident + " could not be found.");
				}
				
				// A Normal entry carries the winner here: the lobby score is updated and GameOwer
				// starts the end sequence.
				if (res.ContainsKey (ParameterCode.Normal)) {
						lobby.UpdateScoreAndStatus (res);

						byte gameower_winner = (byte)res [ParameterCode.Normal];						
						GameOwer (gameower_winner);
				}
		}  

		/// <summary>
		/// Replays a remote harvest. The remote seat gains exactly one edon here, whether or not
		/// the tile and unit are found.
		/// </summary>
		private void NetHandleGameHarvestCommand (EventCode ev, Dictionary<byte, object> res)
		{
				string tileIdent = (string)res [ParameterCode.TileIdent];
				int unit_ident = (int)res [ParameterCode.UnitIdent];   
				
				NavNode node = mapData.navMesh.FindNode (tileIdent);
				Unit attacker = remotePlayer.FindUnit (unit_ident);

				remotePlayer.edon++;
				if (node != null && attacker != null) {
						if (node.HarvestTheTile ())	 {
								// The effect appears 0.3 above the tile, as on the local harvest
								// path.
								attacker.Harvest (null, node.transform.position + new Vector3 (0, 0.3f, 0));
						} else	 {
								Debug.LogError ("Could not harvest node " + tileIdent);
						}
				} else {
						Debug.LogError ("Could not find node " + tileIdent + " or unit " + unit_ident + " for harvesting.");
				}   
		}  

		/// <summary>
		/// Handles both echoes of this client's own builds and builds by the other seat. Each
		/// arriving build event lowers a positive specialwaitcase, and reaching zero restores Build
		/// phase input. A node already holding a unit with ident 0 and the same id is a local build
		/// awaiting its server ident. Otherwise the unit is spawned for its owner seat.
		/// </summary>
		private void NetHandleGameBuildCommand (EventCode ev, Dictionary<byte, object> res)
		{
				if (specialwaitcase > 0) {
						specialwaitcase--;
						if (specialwaitcase == 0) {
								AllowInput (true);
								// Restores the Build prompt that the wait text replaced.
								hud.SetTurnText ("build", "[#0080ff]Your[#FFFFFF] Build Phase.");
								hud.ShowTurnButton (true, true);
								hud.ShowHelpMessage (1, true, Game.HELP [1]);      
						}           
				}
    
				string ident = (string)res [ParameterCode.TileIdent];
				byte unit_id = (byte)res [ParameterCode.UnitId];
				int unit_ident = (int)res [ParameterCode.UnitIdent];
				int unit_using_ident = (int)res [ParameterCode.UnitUsingIdent]; 
				byte unit_owner_id = (byte)res [ParameterCode.UnitOwnerId]; 
				
				// unit_owner_id indexes player directly, so it must be 0 or 1.
				Player player_owner = player [unit_owner_id];
				if (player_owner == null) {
						return;
				}
		
				NavNode node = mapData.navMesh.FindNode (ident);
				if (node == null) {
						Debug.LogError ("NetHandleGameBuildCommand: Node not found => " + ident);
						return;
				}
				
				// Local builds spawn with ident 0, so ident 0 plus a matching id marks the unit
				// whose server ident has just arrived.
				if (node.landUnit != null && node.landUnit.ident == 0 && node.landUnit.id == unit_id) {
						// build command was received back from server, update the unit ident
						node.landUnit.ident = unit_ident;
						return;

				} else if (node.airUnit != null && node.airUnit.ident == 0 && node.airUnit.id == unit_id) {
						// build command was received back from server, update the unit ident
						node.airUnit.ident = unit_ident;
						return;
				}
				
				// A build by the other seat is spawned with the server ident and the placement
				// sound.
				Unit spawned_unit = SpawnUnit (player_owner, unit_id, null, unit_ident, -1, -1, 0, null, node, true);
		
				cm.Follow (spawned_unit.transform);

				// Only an Engineer used for the build is consumed; a base or harvester that built
				// the unit stays.
				Unit engyUnitBeingUsed = player_owner.FindUnit (unit_using_ident);
				if (engyUnitBeingUsed != null && engyUnitBeingUsed.kind == Game.UnitKind.Engineer) { 
						player_owner.DestroyUnit (engyUnitBeingUsed, false);
				}
		}

		private void NetHandlePlayerJoinedGame (EventCode ev, Dictionary<byte, object> res)
		{
		}

		/// <summary>
		/// Takes the phase chosen by the server. It releases the wait started by OnPhaseButton, by
		/// an automatic skip in SetPhase or by FindOpenHarvester. SetPhase may then send another
		/// phase end if the new phase has nothing to do.
		/// </summary>
		private void NetHandleGameNextPhase (EventCode ev, Dictionary<byte, object> res)
		{
				if (state == State.waitserverconfirm) {
						AllowInput (true);
						state = State.running;
				}
				
				phase = (Battlemass.Common.Phase)res [ParameterCode.Phase];
				SetPhase (phase);
		}

		/// <summary>
		/// Acts only for this match while it is Offered. It shows sync and cancel and re-runs
		/// SetPhase, so the turn text switches from waiting to the phase.
		/// </summary>
		private void NetHandleChallengeAccepted (EventCode ev, Dictionary<byte, object> res)
		{
				string matchId = (string)res [ParameterCode.MatchIdent];
		
				if (matchId.Equals (Game.Instance.matchId) && status == Battlemass.Common.MatchStatus.Offered) {
						hud.menuButtons [2].Hide (false);  // sync button
						hud.menuButtons [3].Hide (false);  // cancel button
			
						status = Battlemass.Common.MatchStatus.Accepted;
						SetPhase (phase);
				}
		}

		/// <summary>
		/// Applies the server's turn change: round, active seat and both edon counts. It resets the
		/// new active seat's units, decays tiles and starts Combat. If sync data is attached,
		/// CheckSync compares each side, and a mismatch shows a popup whose exit leaves through
		/// StartExit while Update halts.
		/// </summary>
		private void NetHandle_GameEndTurn (EventCode ev, Dictionary<byte, object> res)
		{
				if (state == State.waitserverconfirm) {
						state = State.running;
						lobby.HideLastPopup ();
				}
				
				// The player index arrives as a byte.
				turnNumber = (int)res [ParameterCode.MatchCurrentRound];  
				playerTurn = (byte)res [ParameterCode.MatchCurrentPlayer]; 
		
				// Must follow the playerTurn update, so that the new active seat is the one reset.
				activePlayer.ResetUnits ();   
		
				mapData.UpdateTilesDecay (decayFxFab);    
		
				// Edon arrives as bytes, so on this path each count is limited to 0 through 255.
				player [0].edon = (byte)res [ParameterCode.MatchPlayer1Edon];
				player [1].edon = (byte)res [ParameterCode.MatchPlayer2Edon];
				hud.UpdateEdonText ();
		
				SetPhase (Battlemass.Common.Phase.Combat);
		
				// Sync data is "blue;red", where each side is a ',' list of "ident:tile" entries.
				// A missing ';' makes splitted[1] throw. An empty side (a player with only a main
				// base, which the list leaves out) is an empty list.
				if (res.ContainsKey (ParameterCode.MatchSyncData)) {
						char[] delim = new char[]{';'}; 
						string allUnits = (string)res [ParameterCode.MatchSyncData];
						string[] splitted = allUnits.Split (delim);
						delim [0] = ',';
				
						string[] splitBlue = new string[0];
						string[] splitRed = new string[0];
						// For example, "5:t1,6:t2;" gives two blue entries and an empty red side.
						if (!string.IsNullOrEmpty (splitted [0]))
								splitBlue = splitted [0].Split (delim);
						if (!string.IsNullOrEmpty (splitted [1]))
								splitRed = splitted [1].Split (delim);
				
						if (!CheckSync (0, splitBlue)) {
								lobby.ShowMessage (_NetHandle_GameEndTurn, "exit", "The game lost sync with the server. Please reload the match.");      
								state = State.dontrun;
								return;
						}
				
						if (!CheckSync (1, splitRed)) {
								lobby.ShowMessage (_NetHandle_GameEndTurn, "exit", "The game lost sync with the server. Please reload the match.");      
								state = State.dontrun;
								return;
						}
				}
		}

		/// <summary>
		/// Compares one seat's units with a server list of ident:tile entries. Every unit starts
		/// untouched, and each entry must name an existing unit whose node Ident equals the tile.
		/// Any unit left untouched must be inside a carrier or be a Building_Base. The first
		/// failure is logged and returns false; for example, "7:t4" fails if unit 7 stands on t5 or
		/// has no node.
		/// </summary>
		private bool CheckSync (int pidx, string[] units_s)
		{
				char[] delim = new char[]{':'}; 
				foreach (Unit unit in player[pidx].units) {
						unit.Touched = false;
				}
				
				foreach (string s in units_s) {
						if (string.IsNullOrEmpty (s)) {
								continue;
						}
			
						string[] split = s.Split (delim);
				
						int ident = Util.ParseInt (split [0], 0);
						Unit syncedUnit = player [pidx].FindUnit (ident);
						if (syncedUnit != null) {
								syncedUnit.Touched = true;
								if (syncedUnit.node == null) {
										Debug.Log (string.Format ("{0} is on a NULL tile", syncedUnit.unitName + "-" + syncedUnit.ident));
										return false;
								}
								// An exact, case-sensitive comparison of tile idents.
								if (!syncedUnit.node.Ident.Equals (split [1])) {
										Debug.Log (string.Format ("{0} is on {1} but expected on {2}", syncedUnit.unitName + "-" + syncedUnit.ident, syncedUnit.node.Ident, split [1]));
										return false;
								}
						} else {
								Debug.Log (string.Format ("Unit of ident {0} not found", ident));
								return false;
						}
				}
				
				// look for other units which were not touched (basically, they do not exist on the 
				// server)
				foreach (Unit unit in player[pidx].units) {
						// A unit missing from the server list is allowed only inside a carrier or
						// as a Building_Base.
						if (!unit.Touched) { 
								if (unit.carrier == null && unit.kind != Game.UnitKind.Building_Base) {
										Debug.Log (string.Format ("Unit {0} was not touched and is not in carrier", unit.unitName + "-" + unit.ident));
										return false;
								} 
						}
				}
				return true;
		}

		public void _NetHandle_GameEndTurn (bool ok)
		{
				StartExit (true);
		}

		/// <summary>
		/// Only removal of this match matters. Without a game-over field the match counts as
		/// deleted or declined, and the player is offered an exit. Otherwise a first character of
		/// '1' makes localPlayer's side the winner and anything else the other side; for example,
		/// '1' with localPlayer.isPlayerOne false calls GameOwer(2), which GameOwer then shows as a
		/// win.
		/// </summary>
		private void NetHandle_NotifyMatchRemoved (EventCode ev, Dictionary<byte, object> res)
		{
				string matchId = (string)res [ParameterCode.MatchIdent];
				string gameOwer = res.ContainsKey (ParameterCode.MatchGameOwer) ? (string)res [ParameterCode.MatchGameOwer] : null;
			
				// Only a removal notice for this match flags it as deleted.
				if (Game.Instance.matchId.Equals (matchId)) {
						// Set before GameOwer runs, so its timer uses the short 0.1 s delay.
						this.match_was_deleted = true;
						if (string.IsNullOrEmpty (gameOwer)) {
								lobby.ShowMessage (_NotifyMatchRemoved, "exit", "The match was deleted or declined.");
						} else {
								if (gameOwer[0] == '1') {
										GameOwer (localPlayer.isPlayerOne ? 1 : 2);
								} else {
										GameOwer (localPlayer.isPlayerOne ? 2 : 1);
								}
						}
				}     
		}

		private void _NotifyMatchRemoved (bool ok)
		{
				StartExit (false);
		}

		/// <summary>
		/// Asks the local player; answering no does nothing and sends nothing back.
		/// </summary>
		private void NetHandle_RequestDraw (EventCode ev, Dictionary<byte, object> res)
		{
				string matchId = (string)res [ParameterCode.MatchIdent];
		
				if (Game.Instance.matchId.Equals (matchId)) {
						lobby.ShowConfirmWindow (_RequestDraw, "Your opponent requested a draw. Do you accept?", "no", "yes");
				}
		}

		private void _RequestDraw (bool yes)
		{
				// Accepting confirms the draw, drops the match from the list and leaves without a
				// separate leave-room message.
				if (yes) {
						// Sent on the match channel through the lobby's net reference.
						lobby.net.Send (OperationCode.ConfirmDraw, ChannelCode.Match, new Dictionary<byte, object> () {{ParameterCode.MatchIdent, Game.Instance.matchId}});
						this.match_was_deleted = true;
						lobby.RemoveMatchFromList (Game.Instance.matchId);
						StartExit (false);
				}
		}

		//
        //
        //
		//

		// end game button pressed
		public void OnPhaseButton ()
		{
				// Online, ending Combat or Harvest only asks the server and waits in
				// waitserverconfirm for GameNextPhase, while Build ends the turn. Offline the
				// phase advances at once: Combat to Harvest to Build to EndTurn.
				if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
						
						if (phase == Battlemass.Common.Phase.Combat) {
								AllowInput (false);
								ClearUnitSelection ();
								hud.ShowHelpMessage (0, false, null);
								hud.SetTurnText ("wait", "Ending Combat Phase ...");
								state = State.waitserverconfirm;
								net.Send (OperationCode.EndCombatPhase, ChannelCode.Match, null);
						} else if (phase == Battlemass.Common.Phase.Harvest) {
								AllowInput (false);
								ClearUnitSelection ();
								hud.ShowHelpMessage (0, false, null);
								hud.SetTurnText ("wait", "Ending Harvest Phase ...");
								state = State.waitserverconfirm;
								net.Send (OperationCode.EndHarvestPhase, ChannelCode.Match, null);
						} else {
								EndTurn ();
						}
				} else {
						if (phase == Battlemass.Common.Phase.Combat) {
								SetPhase (Battlemass.Common.Phase.Harvest);
						} else if (phase == Battlemass.Common.Phase.Harvest) {
								SetPhase (Battlemass.Common.Phase.Build);
						} else {
								EndTurn ();
						}
				}
		}

		/// <summary>
		/// Count of this client's engineer or harvester builds whose server echo has not yet
		/// arrived; input stays off while it is above zero.
		/// </summary>
		private int specialwaitcase = 0;

		/// <summary>
		/// Rules for selectedNode. A Flyer needs no air unit, a non-wall tile, and either no land
		/// unit or a Mech beneath it. Any other type needs no land unit on a normal or no_harvest
		/// tile, and also no air unit unless it is a Mech. With no selected node it returns false.
		/// </summary>
		public bool CanBuildOnSelectedTile (Unit unit)
		{
				NavNode node = selectedNode; 
				if (node == null) {
						return false;
				}

				if (unit.type == Game.UnitType.Flyer) {
						if (node.airUnit == null && node.tileType != NavNode.TileType.wall) {
								if (node.landUnit != null) {
										if (node.landUnit.type == Game.UnitType.Mech) {
												return true;
										}
								} else {
										return true;
								}
						}
				} else {
						if (node.landUnit == null) {
								if (node.tileType == NavNode.TileType.normal || node.tileType == NavNode.TileType.no_harvest) {
										if (unit.type == Game.UnitType.Mech) {
												return true;
										} else if (node.airUnit == null) {
												return true;
										}
								}
						}
				}
		
				return false;
		}

		// a unit was selected (0 is cancel)
		public void OnBuildMenuClose (byte uid)
		{
		    // A cancelled menu skips the build but still refreshes the selection below.
		    if (uid > 0) {
				// Looks up the prefab by uid in the active seat's colour list.
				GameObject build_fab = FindUnitFab (activePlayer.isBlue, uid);
				Unit build_unit = build_fab.GetComponent<Unit>();
				
		        // Needs a selected builder, a chosen tile, enough edon and CanBuildUnitOn; for
		        // example, 5 edon and a cost of 4 leaves 1.
		        if (build_unit != null && selectedUnit != null && selectedNode != null && activePlayer.edon >= build_unit.cost && selectedNode.CanBuildUnitOn(build_unit)) {
		      
		
					activePlayer.edon -= build_unit.cost;
		        hud.UpdateEdonText();

		        // Built with ident 0; the real ident arrives later through
		        // NetHandleGameBuildCommand.
		        Unit spawned_unit = SpawnUnit(activePlayer, 0, build_unit.gameObject, 0, -1, -1, 0, null, selectedNode, true);
		        if (spawned_unit != null && Game.Instance.gameType == Game.GameType.MultiPlayer) {
		          // UnitIdent here is the builder, not the new unit. Normal is false for this
		          // build, while the harvester path sends true.
		          net.Send(OperationCode.GameBuildCommand, ChannelCode.Game, new Dictionary<byte, object> () { 
		           	{ ParameterCode.TileIdent, spawned_unit.node.Ident },
		           	{ ParameterCode.UnitId, (byte)spawned_unit.id },
		           	{ ParameterCode.UnitIdent, selectedUnit.ident },
		          	{ ParameterCode.Normal, false },
		          });
		          
		          // Only an Engineer build waits for the server echo here, holding input off until
		          // specialwaitcase returns to zero.
		          if (spawned_unit.kind == Game.UnitKind.Engineer) {
		            specialwaitcase++;
					AllowInput (false);
					hud.SetTurnText ("wait", "Please wait ...");
					hud.turnIcon.PlayAnim ("wait");
		            hud.ShowTurnButton (false, false);
		            hud.ShowHelpMessage (0, false, null);
		          }
		        }
		      }
		    }

			// The builder is re-selected, so the highlights redraw after the menu closes.
			selectedNode = null;
			if (selectedUnit != null) {
				ClickOnUnit (selectedUnit.gameObject, true);
			}
		}

		/// <summary>
		/// Turns the selected builder into a Building_Harvest on selectedNode. Online the command
		/// is sent and input waits, as for an Engineer build. In SinglePlayer the new node's
		/// harvester influence is recomputed, both calls taking 5. The builder is then removed.
		/// </summary>
		public void OnConfirmBuildHarvester (bool doBuild)
		{
				if (!doBuild || selectedUnit == null) {
						return;
				}
		
        		Game.UnitKind kind = Game.UnitKind.Building_Harvest;
        		GameObject build_fab = FindUnitFabByKind (activePlayer.isBlue, kind);
		
				Unit spawned_unit = SpawnUnit (activePlayer, 0, build_fab, 0, -1, -1, 0, null, selectedNode, true);
		
				if (spawned_unit != null) {
		
						if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
				
								net.Send (OperationCode.GameBuildCommand, ChannelCode.Game, new Dictionary<byte, object> () {    
						{ParameterCode.TileIdent, spawned_unit.node.Ident},
						{ParameterCode.UnitId, (byte)spawned_unit.id},  
						{ParameterCode.UnitIdent, selectedUnit.ident},
						{ ParameterCode.Normal, true },
								});

								specialwaitcase++;
								AllowInput (false);
								hud.SetTurnText ("wait", "Please wait ...");
								hud.turnIcon.PlayAnim ("wait");
								hud.ShowTurnButton (false, false);
								hud.ShowHelpMessage (0, false, null); 
						} else if (Game.Instance.gameType == Game.GameType.SinglePlayer) {
								spawned_unit.node.ResetDepthTouched (5);
								spawned_unit.node.UpdateHarvesterInfluence (5);
						}
				
						// now destroy the Engineer/BaseBuilder unit
						Unit engyUnitBeingUsed = selectedUnit;
						// selectedUnit was copied just above because this call nulls it.
						ClearUnitSelection ();
						activePlayer.DestroyUnit (engyUnitBeingUsed, false);
				}	
		}

		/// <summary>
		/// Callback given to MoveTo, Attack, Harvest, EnterCarrier and ExitCarrier for local
		/// actions. It re-enables input and refreshes the selection. The checks run in order:
		/// harvested first, then any event for selectedUnit, so loaded and unloaded reach their
		/// branches only when another unit raises them.
		/// </summary>
		public void OnUnitEvent (Unit theUnit, Unit.UnitEvent e)
		{
				if (Game.Instance.gameType == Game.GameType.Tutorial && lobby.tutorial != null) {
						lobby.tutorial.OnUnitEvent ();        
				}

				if (e == Unit.UnitEvent.harvested) {
						AllowInput (true);
						FindOpenHarvester ();
				} else if (theUnit == selectedUnit) {
						AllowInput (true);
			
						ClickOnUnit (selectedUnit.gameObject, true);     // to refresh tile selections
						ShowRange (true, selectedUnit); // to refresh like walls destroyed etc
			
						// The match ends as soon as the opponent's main base is gone after the
						// selected unit acted in combat.
						// GameOwer takes player one or two; online, isBlue only means this client.
						if (phase == Battlemass.Common.Phase.Combat && notActivePlayer.mainBase == null) {
								GameOwer (selectedUnit.owner.isPlayerOne ? 1 : 2);
						}
				} else if (e == Unit.UnitEvent.loaded) {
						AllowInput (true);
			
						// show next unit with available moves
						ClickOnUnit (theUnit.gameObject, true);     
				} else if (e == Unit.UnitEvent.unloaded) {
						// Cleared first, so ClickOnUnit sees no previous_selection and does not
						// start a load.
						selectedUnit = null;
			
						AllowInput (true);
						ClickOnUnit (unloadUnit.gameObject, true);     
						unloadUnit = null;
				}
		}

		/// <summary>
		/// Unloads the selected unit's cargo onto its own tile, only in Combat and only if that
		/// tile has no land unit and is normal or no_harvest. On success input waits for the
		/// unloaded event and, online, the carrier command is sent. On any failure unloadUnit is
		/// reset.
		/// </summary>
		public void OnCarriedUnit_Button ()
		{
				if (phase != Battlemass.Common.Phase.Combat) {
						return;
				}

				if (selectedUnit == null) {
						return;
				}
		
				if (selectedUnit.carryUnit == null) {
						return;
				}
		
				unloadUnit = selectedUnit.carryUnit;
		
				if (selectedUnit.node.landUnit == null) {
						if (selectedUnit.node.tileType == NavNode.TileType.normal || selectedUnit.node.tileType == NavNode.TileType.no_harvest) {
								if (unloadUnit.ExitCarrier (selectedUnit.node, OnUnitEvent)) {
										AllowInput (false);
										ClearSelectorsAndIndicators ();
					
										// online server
										if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
												net.Send (OperationCode.GameCarrierCommand, ChannelCode.Game, new Dictionary<byte, object> () {
							{ ParameterCode.UnitIdent, unloadUnit.ident },
							{ ParameterCode.TheLoaderUnitIdent, selectedUnit.ident },
							{ ParameterCode.TileIdent, selectedUnit.node.Ident },
														});
										}
					
										return;
								}
						}
				}
		
				unloadUnit = null;
		}

		/// <summary>
		/// Takes the winner as 1 for player one or 2 and turns it into what the end window shows.
		/// Hot-seat shows a win for either, AI-versus-AI keeps the raw winner, and other modes show
		/// 1 when localPlayer's side won and 2 otherwise. For example, winner 2 with
		/// localPlayer.isPlayerOne true gives 2. Update opens the window after 3 s, or after 0.1 s
		/// for a deleted match.
		/// </summary>
		public void GameOwer (int winner)
		{
				AllowInput (false);
				state = State.startmatchover;
				if (!match_was_deleted) {
						timer = 3.0f;
				} else {
						timer = 0.1f;
				}
		
				match_over_result = winner;
		
				if (Game.Instance.gameType == Game.GameType.HotSeat) {
						if (winner == 1 || winner == 2) {
								match_over_result = 1; // shows win message
						}
				} else if (Game.Instance.gameType == Game.GameType.AI_VS_AI) {
						match_over_result = winner; // shows blue or red won message      
				} else {
						if (winner == 1 && localPlayer.isPlayerOne) {
								match_over_result = 1; // shows win message
						} else if (winner == 2 && !localPlayer.isPlayerOne) {
								match_over_result = 1; // shows win message
						} else {
								match_over_result = 2; // shows defeated message
						}
				}
		}

		/// <summary>
		/// Advances the round, flips playerTurn and resets the new active seat. Offline it also
		/// grants one edon and decays tiles here; online, GameEndTurn does both. Hot-seat pauses in
		/// waitplayerconfirm, online waits in waitserverconfirm, and the other modes start Combat
		/// at once.
		/// </summary>
		public void EndTurn ()
		{
				turnNumber++;
				playerTurn = (playerTurn == 0 ? 1 : 0);
		
				activePlayer.ResetUnits ();
				if (Game.Instance.gameType != Game.GameType.MultiPlayer) {
						activePlayer.edon++; 
						hud.UpdateEdonText ();
			
						mapData.UpdateTilesDecay (decayFxFab);
				}
		
				if (Game.Instance.gameType == Game.GameType.HotSeat) {
						// wait for player to press continue
						ClearUnitSelection ();
			
						hud.UpdateEdonText (0);    // hides the previous player edon
						hud.SetTurnText ("wait", "Ending Turn ...");
						state = State.waitplayerconfirm;
						lobby.ShowMessage (_EndTurnConfirm, "continue", "It is " + (activePlayer.isBlue ? "[#0080ff]Blue" : "[#ff4c00]Red") + " Player's[#FFFFFF] turn.");
				} else if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
						// online server
				
						ClearUnitSelection ();
				
						hud.SetTurnText ("wait", "Ending Turn ...");
						lobby.ShowWaitMessage ("Ending turn ...");
				
						state = State.waitserverconfirm;
						net.Send (OperationCode.EndTurn, ChannelCode.Match, null);
				} else {
						SetPhase (Battlemass.Common.Phase.Combat);
				}
		}

		/// <summary>
		/// Hot-seat confirm: resumes, starts Combat for the new seat and shows its edon again.
		/// </summary>
		public void _EndTurnConfirm (bool ok)
		{
				state = State.running;
				lobby.HideLastPopup ();
		
				SetPhase (Battlemass.Common.Phase.Combat);
		
				hud.UpdateEdonText ();
		}

		/// <summary>
		/// Same order as the offline phase button, without the online branch.
		/// </summary>
		public void NextPhase ()
		{
				if (phase == Battlemass.Common.Phase.Combat) {
						SetPhase (Battlemass.Common.Phase.Harvest);
				} else if (phase == Battlemass.Common.Phase.Harvest) {
						SetPhase (Battlemass.Common.Phase.Build);
				} else if (phase == Battlemass.Common.Phase.Build) {
						EndTurn ();
				}
		}

		/// <summary>
		/// Central phase switch. It clears the selection, refreshes the turn button and, outside
		/// Tutorial, picks a unit when this device drives the turn. Online, an isBlue active seat
		/// with no combat units or no harvesters ends that phase on the server at once. Offline the
		/// empty phase is skipped by recursing, so a seat with neither goes from Combat to Harvest
		/// to Build in one call. Last, the turn text is set.
		/// </summary>
		public void SetPhase (Battlemass.Common.Phase p)
		{
				phase = p;
		
				if (p == Battlemass.Common.Phase.Combat) {
						sndBeep.Play ();
				}
				
				ClearUnitSelection ();
				UpdateTurnButtons ();
		
				if (Game.Instance.gameType != Game.GameType.Tutorial) {
						// if it is my turn
						if ((activePlayer.isBlue || Game.Instance.gameType == Game.GameType.HotSeat)
						    && Game.Instance.gameType != Game.GameType.AI_VS_AI)
								SelectNextUnit ();
			
						if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
								if (activePlayer.isBlue) {
										if (phase == Battlemass.Common.Phase.Combat) {
												if (!activePlayer.HasCombatUnits) {
														AllowInput (false);
														ClearUnitSelection ();
														hud.ShowHelpMessage (0, false, null);
														hud.SetTurnText ("wait", "Ending Combat Phase ...");
														state = State.waitserverconfirm;
														net.Send (OperationCode.EndCombatPhase, ChannelCode.Match, null);
														return;
												}
										} else if (phase == Battlemass.Common.Phase.Harvest) {
												if (!activePlayer.HasHarvesters) {
														AllowInput (false);
														ClearUnitSelection ();
														hud.ShowHelpMessage (0, false, null);
														hud.SetTurnText ("wait", "Ending Harvest Phase ...");
														state = State.waitserverconfirm;
														net.Send (OperationCode.EndHarvestPhase, ChannelCode.Match, null);
														return;
												}
										}
								}
						} else {
								// skip phases quickly
								if (phase == Battlemass.Common.Phase.Combat) {
										if (!activePlayer.HasCombatUnits) {
												SetPhase (Battlemass.Common.Phase.Harvest);
												return;
										}
								} else if (phase == Battlemass.Common.Phase.Harvest) {
										if (!activePlayer.HasHarvesters) {
												SetPhase (Battlemass.Common.Phase.Build);
												return;
										}
								}
						}
				}
		
				// Only an accepted match shows whose phase it is. Hot-seat and AI-versus-AI name
				// the colour, and the other modes say Your or Opponent's based on isBlue.
				if (status == Battlemass.Common.MatchStatus.Accepted) {
						// determine who's turn it is, for progress bar indicator
						if (phase == Battlemass.Common.Phase.Combat) {
								if (Game.Instance.gameType == Game.GameType.HotSeat || Game.Instance.gameType == Game.GameType.AI_VS_AI) {
										if (player [playerTurn].isBlue) {
												hud.SetTurnText ("combat", "[#0080ff]Blue Player's[#FFFFFF] Combat Phase.");
										} else {
												hud.SetTurnText ("combat", "[#ff4c00]Red Player's[#FFFFFF] Combat Phase.");
										}
								} else {
										if (player [playerTurn].isBlue) {
												hud.SetTurnText ("combat", "[#0080ff]Your[#FFFFFF] Combat Phase.");
										} else {
												hud.SetTurnText ("opp", "[#ff4c00]Opponent's[#FFFFFF] Combat Phase.");
										}
								}
						} else if (phase == Battlemass.Common.Phase.Harvest) {
								if (Game.Instance.gameType == Game.GameType.HotSeat || Game.Instance.gameType == Game.GameType.AI_VS_AI) {
										if (player [playerTurn].isBlue) {
												hud.SetTurnText ("harvest", "[#0080ff]Blue Player's[#FFFFFF] Harvest Phase.");
										} else {
												hud.SetTurnText ("harvest", "[#ff4c00]Red Player's[#FFFFFF] Harvest Phase.");
										}
								} else {
										if (player [playerTurn].isBlue) {
												hud.SetTurnText ("harvest", "[#0080ff]Your[#FFFFFF] Harvest Phase.");
										} else {
												hud.SetTurnText ("opp", "[#ff4c00]Opponent's[#FFFFFF] Harvest Phase.");
										}
								}
						} else if (phase == Battlemass.Common.Phase.Build) {
								if (Game.Instance.gameType == Game.GameType.HotSeat || Game.Instance.gameType == Game.GameType.AI_VS_AI) {
										if (player [playerTurn].isBlue) {
												hud.SetTurnText ("build", "[#0080ff]Blue Player's[#FFFFFF] Build Phase.");
										} else {
												hud.SetTurnText ("build", "[#ff4c00]Red Player's[#FFFFFF] Build Phase.");
										}
								} else {
										if (player [playerTurn].isBlue) {
												hud.SetTurnText ("build", "[#0080ff]Your[#FFFFFF] Build Phase.");
										} else {
												hud.SetTurnText ("opp", "[#ff4c00]Opponent's[#FFFFFF] Build Phase.");
										}
								}
						}
				} else if (status == Battlemass.Common.MatchStatus.Offered) {
						hud.SetTurnText ("unknown", "Waiting for match to start.");
				} else {
						hud.SetTurnText ("unknown", "...");
				}
		}

		// tile clicked
		public bool ClickOnTile (GameObject go)
		{
				// Returns false only for an invisible tile, and true for any visible click whether
				// or not an action happened. Combat moves the selected unit, Harvest harvests with
				// an unused harvester, and Build records selectedNode and opens the build panel or
				// the engineer popup.
				hud.ShowHelpMessage (0, false, null);
		
				NavNode node = go.GetComponent<NavNode> ();
				if (!node.IsVisible) {
						return false;
				}
		
				if (phase == Battlemass.Common.Phase.Combat) {
						if (selectedUnit != null) {
								// A non-zero result both starts the move and is sent as Normal.
								byte success = selectedUnit.MoveTo (mapData.navMesh, node, OnUnitEvent);
								if (success > 0) {
										AllowInput (false);
				
										mapData.navMesh.HideAll ();
										ClearSelectorsAndIndicators ();
				
										// online server
										if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
												net.Send (OperationCode.GameMoveCommand, ChannelCode.Game, new Dictionary<byte, object> () {
							{ ParameterCode.TileIdent, node.Ident },
							{ ParameterCode.UnitIdent, selectedUnit.ident },
							{ ParameterCode.Normal, success },
														});
										}
								}
						}
				} else if (phase == Battlemass.Common.Phase.Harvest) {
						if (selectedUnit != null && selectedUnit.kind == Game.UnitKind.Building_Harvest
						    && !selectedUnit.didAttack) {
				
								mapData.navMesh.HideAll ();
				
								if (node.HarvestTheTile ()) {
										selectedUnit.Harvest (OnUnitEvent, node.transform.position + new Vector3 (0, 0.3f, 0));
										// Locally the seat gains the tile's edon_value.
										activePlayer.edon += node.edon_value;
										hud.UpdateEdonText ();
				
										AllowInput (false); 

										if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
												net.Send (OperationCode.GameHarvestCommand, ChannelCode.Game, new Dictionary<byte, object> () {
							{ ParameterCode.TileIdent, node.Ident },
							{ ParameterCode.UnitIdent, selectedUnit.ident },
														});
										}
								}
								// The selection is cleared even when HarvestTheTile fails.
								ClearUnitSelection ();
						}
				} else if (phase == Battlemass.Common.Phase.Build) {
						if (selectedUnit != null) {
								selectedNode = node;
					
								// Bases and harvesters open the build panel on tiles passing
								// CanBuildOn(false); an Engineer uses CanBuildOn(true) and its own
								// popup.
								if (selectedUnit.kind == Game.UnitKind.Building_Base || selectedUnit.kind == Game.UnitKind.Building_Harvest) {
										if (selectedNode.CanBuildOn (false)) {
												hud.ShowBuildPanel ();
										}
								}
					
								if (selectedUnit.kind == Game.UnitKind.Engineer && selectedNode.CanBuildOn (true)) {
										hud.ShowEngyBuildPopup (selectedUnit, selectedNode);
								}
						}
				}
		
				return true;
		}

		/// <summary>
		/// Keeps at most one hovered tile. It highlights only while a unit is selected and the tile
		/// is visible; otherwise any previous hover is dropped.
		/// </summary>
		public void HoverOverTile (GameObject go)
		{
				NavNode node = go.GetComponent<NavNode> ();
		
				if (selectedUnit != null && node.IsVisible) {
						if (hoverNode != node) {
								if (hoverNode != null) {
										hoverNode.OnHover (false);
								}
			
								hoverNode = node;
								node.OnHover (true);
						}
				} else	if (hoverNode != null) {
						hoverNode.OnHover (false);
						hoverNode = null;
				}
		}

		/// <summary>
		/// Parents the range indicator under a unit and enables the ranges[] entry for its range.
		/// It stays hidden for a null unit, for range 0, and for units lacking damage or range
		/// unless they have capacity 1 and are not Flyers. For example, range 3 enables ranges[2],
		/// and range 7 falls back to ranges[0].
		/// </summary>
		private void ShowRange (bool show, Unit unit)
		{
				if (unit == null || !show) {
						range.parent = null;
						range.gameObject.SetActiveRecursively (false);
						return;
				}
		
				if (unit.damage < 1 || unit.range < 1) {
						if (unit.capacity != 1 || unit.type == Game.UnitType.Flyer) {
								range.parent = null;
								range.gameObject.SetActiveRecursively (false);
								return;
						}
				}

				int r = unit.range;
				if (r == 0) {
						range.parent = null;
						range.gameObject.SetActiveRecursively (false);
						return;
				}
		
				range.parent = null;
				range.gameObject.SetActiveRecursively (false);        
				switch (r) {
				case 1:
						ranges [0].SetActiveRecursively (true);
						break;
				case 2:
						ranges [1].SetActiveRecursively (true);
						break;
				case 3:
						ranges [2].SetActiveRecursively (true);
						break;
				case 4:
						ranges [3].SetActiveRecursively (true);
						break;
				default:
						ranges [0].SetActiveRecursively (true);
						break;
				}
		
				range.parent = unit.transform;
				range.localPosition = selectorOffs;
				range.rotation = Quaternion.identity; // zero out rotation
		}

		/// <summary>
		/// Shows the HUD cursor on targetUnit only while the selected unit can still attack it.
		/// Hiding with show false also forgets targetUnit, while a failed CanAttack keeps it.
		/// </summary>
		private void UpdateTargeting (bool show)
		{
				if (!show || targetUnit == null || selectedUnit == null) {
						targetUnit = null;
						hud.HideCursor ();
						return;
				}
		
				if (selectedUnit.didAttack || !selectedUnit.CanAttack (targetUnit)) {
						hud.HideCursor ();
						return;
				}
		
				hud.ShowCursor (targetUnit.HitPosition);
		}

		/// <summary>
		/// Resets visuals without touching the selection fields: phase help when this device drives
		/// the turn, unit info, cursor, both selectors, range, hover and path highlights, and both
		/// arrows. hoverNode is unhighlighted but not nulled; ClearUnitSelection does that.
		/// </summary>
		private void ClearSelectorsAndIndicators ()
		{
				if (localPlayerIsActive && Game.Instance.gameType != Game.GameType.AI_VS_AI) {
						if (phase == Battlemass.Common.Phase.Combat) {
								hud.ShowHelpMessage (0, true, Game.HELP [0]);
						} else if (phase == Battlemass.Common.Phase.Harvest) {
								hud.ShowHelpMessage (4, true, Game.HELP [4]);
						} else if (phase == Battlemass.Common.Phase.Build) {
								hud.ShowHelpMessage (1, true, Game.HELP [1]);
						}
				} else {
						hud.ShowHelpMessage (0, false, null);
				}
		
				// clear unit_info
				hud.HideUnitInfo ();
				UpdateTargeting (false);
		
				// remove selector
				blue_selector.transform.parent = null;
				blue_selector.active = false;
				red_selector.transform.parent = null;
				red_selector.active = false;
		
				ShowRange (false, null);
		
				// reset the tiles
				if (hoverNode != null) {
						hoverNode.OnHover (false);
				}
		
				mapData.navMesh.HideAll ();
		
				// remove move arrow
				moveArrow.Hide ();
				loadArrow.Hide ();
		}

		/// <summary>
		/// Visuals first, then the fields; loadUnit and unloadUnit are left as they are.
		/// </summary>
		public void ClearUnitSelection ()
		{
				ClearSelectorsAndIndicators ();
				selectedUnit = null;
				targetUnit = null;
				selectedNode = null;
				hoverNode = null;
		}

		/// <summary>
		/// Selects the first active-seat harvester with didAttack false. With none left, an online
		/// isBlue seat asks the server to end Harvest; otherwise Build begins.
		/// </summary>
		public void FindOpenHarvester ()
		{
				if (selectedUnit != null) {
						ClearUnitSelection ();
				}
		
				Unit harvester = null;
				foreach (Unit unit in activePlayer.units) {
						if (unit.kind == Game.UnitKind.Building_Harvest && !unit.didAttack) {
								harvester = unit;
								break;
						}
				}
		
				if (harvester != null) {
						ClickOnUnit (harvester.gameObject, true);
				} else if (Game.Instance.gameType == Game.GameType.MultiPlayer && activePlayer.isBlue) {
						// online server
						AllowInput (false);
						ClearUnitSelection ();
						hud.ShowHelpMessage (0, false, null);
						hud.SetTurnText ("wait", "Ending Harvest Phase ...");
						state = State.waitserverconfirm;
						net.Send (OperationCode.EndHarvestPhase, ChannelCode.Match, null);
				} else {
						SetPhase (Battlemass.Common.Phase.Build);
				}
		}

		/// <summary>
		/// Finds the first eligible unit after the current selection in activePlayer.units,
		/// wrapping to the start if none follows. In Combat a unit needs an attack left (didAttack
		/// false and damage above 0) or moves left; in Harvest, an unused harvester; in Build, a
		/// base, harvester or Engineer. Every pick needs a node and no carrier. For example, with
		/// units A, B and C and B selected, C is checked and then A.
		/// </summary>
		public void SelectNextUnit ()
		{
				if (localPlayerIsActive) {
				
						Unit foundUnit = null;
						int curr_selected_index = -1;
						if (selectedUnit != null) {
								// IndexOf gives -1 if the selection is not in this list, so the
								// first pass then starts from index 0.
								curr_selected_index = activePlayer.units.IndexOf (selectedUnit);
						}
			
						foreach (Unit unit in activePlayer.units) {
								if (phase == Battlemass.Common.Phase.Combat) {
										if (unit.kind == Game.UnitKind.Combat || unit.kind == Game.UnitKind.Engineer) {
												if (activePlayer.units.IndexOf (unit) > curr_selected_index) {
														if (!unit.didAttack && unit.damage > 0 || unit.currMoves > 0) {
																if (unit.carrier == null && unit.node != null) {
																		foundUnit = unit;
																		break;
																}
														}
												}
										}
								} else if (phase == Battlemass.Common.Phase.Harvest) {
										if (unit.kind == Game.UnitKind.Building_Harvest) {
												if (activePlayer.units.IndexOf (unit) > curr_selected_index) {
														if (!unit.didAttack && unit.carrier == null && unit.node != null) {
																foundUnit = unit;
																break;
														}
												}
										}
								} else if (phase == Battlemass.Common.Phase.Build) {
										// we can build with these units
										if (unit.kind == Game.UnitKind.Building_Base || unit.kind == Game.UnitKind.Building_Harvest || unit.kind == Game.UnitKind.Engineer) {
												if (activePlayer.units.IndexOf (unit) > curr_selected_index) {
														if (unit.carrier == null && unit.node != null) {
																foundUnit = unit;
																break;
														}
												}
										}
								}
						}
			
						// list didn't find it, try from zero
						if (foundUnit == null) {
								// This pass can land on the current selection again when it is the
								// only eligible unit.
								foreach (Unit unit in activePlayer.units) {
										if (phase == Battlemass.Common.Phase.Combat) {
												if (unit.kind == Game.UnitKind.Combat || unit.kind == Game.UnitKind.Engineer) {
														if (!unit.didAttack && unit.damage > 0 || unit.currMoves > 0) {
																if (unit.carrier == null && unit.node != null) {
																		foundUnit = unit;
																		break;
																}
														}
												}
										} else if (phase == Battlemass.Common.Phase.Harvest) {
												if (unit.kind == Game.UnitKind.Building_Harvest) {
														if (!unit.didAttack && unit.carrier == null && unit.node != null) {
																foundUnit = unit;
																break;
														}
												}
										} else if (phase == Battlemass.Common.Phase.Build) {
												if (unit.kind == Game.UnitKind.Building_Base || unit.kind == Game.UnitKind.Building_Harvest || unit.kind == Game.UnitKind.Engineer) {
														if (unit.carrier == null && unit.node != null) {
																foundUnit = unit;
																break;
														}
												}
										}
								}
						}
			
						if (foundUnit != null) {
								// Clearing first removes the old highlights before ClickOnUnit
								// selects.
								ClearUnitSelection ();
								ClickOnUnit (foundUnit.gameObject, true);
						}
				}
		}

		/// <summary>
		/// The colour follows the owner's isBlue; the ring stays parented to the unit and moves
		/// with it.
		/// </summary>
		private void ShowSelector (Unit underUnit)
		{
				if (underUnit.owner.isBlue) {
						blue_selector.transform.parent = underUnit.transform;
						blue_selector.transform.localPosition = selectorOffs;
						blue_selector.active = true;
				} else {
						red_selector.transform.parent = underUnit.transform;
						red_selector.transform.localPosition = selectorOffs;
						red_selector.active = true;
				}
		}

		/// <summary>
		/// Main unit click. For an own unit it selects it, shows the selector and range, and shows
		/// move, harvest or build highlights by phase. In Combat, clicking an empty carrier after
		/// another own unit marks that unit as loadUnit, and clicking the carrier again loads it.
		/// For an enemy in Combat, the first click targets and a second click on the same unit
		/// attacks.
		/// </summary>
		public void ClickOnUnit (GameObject go, bool focusCam)
		{
				Unit clickedUnit = go.GetComponent<Unit> ();
				Unit previous_selection = selectedUnit;
		
				// Enemy clicks keep the current selection so that it can still attack.
				if (clickedUnit.owner == activePlayer) {
						ClearUnitSelection ();
				}
				
				if (focusCam) {
						cm.Follow (go.transform);
				}
		
				hud.ShowUnitInfo (clickedUnit);
		
				// When this device does not drive the active seat, clicks only inspect.
				if (!activePlayer.isBlue && Game.Instance.gameType != Game.GameType.HotSeat && Game.Instance.gameType != Game.GameType.AI_VS_AI) {
						ShowRange (true, clickedUnit);
						return;
				}   
		
				if (clickedUnit.owner == activePlayer) {
						// select unit
						selectedUnit = clickedUnit;
						ShowSelector (selectedUnit);
						ShowRange (true, clickedUnit);
			
						if (phase == Battlemass.Common.Phase.Combat) {
								if (selectedUnit.capacity > 0 && selectedUnit.carryUnit == null) {
										// previous_selection equals the clicked carrier on its
										// second click, and loadUnit must have been set by the
										// earlier click.
										if (previous_selection == selectedUnit) {
												// select it the loader unit
												if (loadUnit != null) {
														if (selectedUnit.CanCarry (loadUnit)) {
																AllowInput (false);
									
																loadUnit.EnterCarrier (selectedUnit, OnUnitEvent);
									
																// online server
																if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
																		net.Send (OperationCode.GameCarrierCommand, ChannelCode.Game, new Dictionary<byte, object> () {
										{ ParameterCode.UnitIdent, loadUnit.ident },
										{ ParameterCode.TheLoaderUnitIdent, selectedUnit.ident },
																				});
																}
														}
								
														// loadUnit is dropped even if CanCarry now fails.
														loadUnit = null;
														loadArrow.Hide ();
												}
										} else if (previous_selection != null) {
												if (selectedUnit.CanCarry (previous_selection)) {
														loadUnit = previous_selection;
							
														// show arrow from loaded to loader
														loadArrow.Show (loadUnit.transform.position + new Vector3 (0, 0.3f, 0), selectedUnit.transform.position + selectedUnit.loadOffset);
												}
										}
								}
					
					
								// Highlights reachable tiles with tileMats[0] from the unit's
								// remaining moves, with Flyers flagged.
								clickedUnit.node.ShowValidNeighbours (tileMats [0], clickedUnit.currMoves, clickedUnit.type == Game.UnitType.Flyer);
						} else if (phase == Battlemass.Common.Phase.Harvest) {
								if (clickedUnit.kind == Game.UnitKind.Building_Harvest && !clickedUnit.didAttack) {
										clickedUnit.node.ShowHarvestNeighbours (tileMats [1], clickedUnit.range);
								}
						} else if (phase == Battlemass.Common.Phase.Build) {
								// selectedUnit equals clickedUnit here, so the Engineer test reads
								// the clicked unit.
								if (clickedUnit.kind == Game.UnitKind.Building_Base || clickedUnit.kind == Game.UnitKind.Building_Harvest || selectedUnit.kind == Game.UnitKind.Engineer) {
										clickedUnit.node.ShowBuildNeighbours (tileMats, selectedUnit.kind == Game.UnitKind.Engineer);
								}  
						}
				} else { 
						// enemy unit
			
						if (phase == Battlemass.Common.Phase.Combat) {
								if (targetUnit == clickedUnit && selectedUnit != null) {
										if (selectedUnit.Attack (targetUnit, OnUnitEvent)) {
												if (Game.Instance.gameType == Game.GameType.MultiPlayer) {
														int target_ident = targetUnit.ident;
														// Main base targets are sent as -1, which
														// NetHandleGameAttackCommand maps to the receiver's
														// mainBase.
														if (targetUnit.kind == Game.UnitKind.Building_Base) {
																target_ident = -1;
														}
									
														net.Send (OperationCode.GameAttackCommand, ChannelCode.Game, new Dictionary<byte, object> () {
									{ ParameterCode.UnitIdent, selectedUnit.ident },
									{ ParameterCode.TargetUnitIdent, target_ident },
									{ ParameterCode.Normal, (byte)selectedUnit.damage },
															});
												}
									
												// stop the player from attacking anything else until the combat ends
												mapData.navMesh.HideAll ();
												targetUnit = null;
												UpdateTargeting (false);
												ShowRange (false, null);
												AllowInput (false);
										}
								} else {
										// First click: mark the target, then show its range if
										// nothing is selected, or the attack cursor if something
										// is.
										targetUnit = clickedUnit;
										ShowSelector (targetUnit);
					
										if (selectedUnit == null) {
												ShowRange (true, clickedUnit);
										} else {
												UpdateTargeting (true);
										}
								}
						} else if (phase == Battlemass.Common.Phase.Harvest || phase == Battlemass.Common.Phase.Build) {
								ShowRange (true, clickedUnit);
						}
				}
		}

		//
		// Managers
		//

		public GameObject FindUnitFabByKind (bool blue, Game.UnitKind kind)
		{ 
				// Returns the first prefab of that kind in the seat's colour list, or null.
				if (blue) {
						foreach (GameObject unitFab in unitFabs) {
								if (unitFab.GetComponent<Unit> ().kind == kind) {
										return unitFab;
								}
						}
				} else {
						foreach (GameObject unitFab in unitFabsRed) {
								if (unitFab.GetComponent<Unit> ().kind == kind)
										return unitFab;
						}
				}
		
				return null;
		}
	
		public GameObject FindUnitFab (bool blue, byte id)
		{ 
		    // Returns the first prefab whose Unit id matches, or null; each prefab in the list
		    // must carry a Unit.
		    if (blue) {
					foreach (GameObject unitFab in unitFabs) {
							if (unitFab.GetComponent<Unit> ().id == id) {
									return unitFab;
							}
					}
		    } else {
					foreach (GameObject unitFab in unitFabsRed) {
							if (unitFab.GetComponent<Unit> ().id == id)
									return unitFab;
					}
		    }
		
		    return null;
		}

		/// <summary>
		/// Resolves a prefab by id from the owner's colour list when fab is null, and returns null
		/// if none matches; otherwise it delegates to the owner's SpawnUnit. Callers pass id 0
		/// together with a fab, or a null fab together with an id.
		/// </summary>
		public Unit SpawnUnit (Player owner, byte id, GameObject fab, int ident, int hp, int moves, int attacked, string tile, NavNode node, bool playPlacementSound)
		{
				if (fab == null) {
						fab = FindUnitFab (owner.isBlue, id);
				}

				if (fab == null) {
						return null;
				}
		
				return owner.SpawnUnit (fab, ident, hp, moves, attacked, tile, node, playPlacementSound);
		}
}
