/*
 * Drives the chat panel. Once Init has been called, the next Update subscribes to network
 * responses and events, builds the Public channel and wires input and tooltip handlers. Channels
 * sit in a dictionary keyed by lowercase name, and each owns a tab, a message panel and a player
 * list. Joins arrive as a response or a forced-join event and go through JoinChatChannel. Players
 * are cached once by name in a sorted list, and its inChannels sets drive every player-list
 * rebuild. SetIngame, SetInlobby and HideChat swap buttons and move the panel between three
 * heights.
 */
using UnityEngine;
using System.Collections.Generic;

using Battlemass.Common;

public class ChatGui : MonoBehaviour {
    /// <summary>
    /// DontRun keeps Update idle until Init; JoiningChannel marks a pending join request, and any
    /// join response sets Running again.
    /// </summary>
    private enum State : byte {
		DontRun	= 0,
        Running,
		Init,
		JoiningChannel,
	}

	/// <summary>
	/// One cached player: nr is the server id, and inChannels holds the lowercase names of the
	/// channels whose list shows this player.
	/// </summary>
	public class PlayerInfo {
		public int nr;
		public string name;
		public PlayerStatusCode status;
		public List<string> inChannels = new List<string>();
	}

	/// <summary>
	/// UI objects of one channel; name keeps the casing it was created with and is what SendChat
	/// sends, while the dictionary key is lowercase.
	/// </summary>
	public class ChatChannelInfo {
		public string name;
		public SDUIListTabButton tab;
        public Transform container;
        public UIScrollList messages;
        public UIScrollList playerList;
	}
	
	public GameObject ChannelTabFab;
	public GameObject ChannelFab;

	public GameObject ChannelMessageFab;

	public GameObject PlayerListFab;
	public GameObject PlayerListItemFab;

	public UIScrollList channelTabList;
	public UIPanelManager channelManager;
	public UITextField edChatInput;
	public UIPanelManager playerListManager;

	public UIButton btnShowMenu;
	public UIButton btnMinMax;
	public UIButton btnChallengePlayer;
	public UIButton btnJoinChannel;
	public UIButton btnPM;

	/// <summary>
	/// Keyed by lowercase channel name; "public" exists after Init and survives disconnects, while
	/// other channels are removed.
	/// </summary>
	Dictionary<string, ChatChannelInfo> channels;
    ChatChannelInfo activeChannel = null;
	
    Lobby lobby;
	PhotonClient net;
	GameController inGame = null;
	
	List<PlayerInfo> playerList = new List<PlayerInfo>();

	State state;
	/// <summary>
	/// Panel y positions indexed by current_height: 0 small lobby chat, 1 large in-game chat, 2
	/// hidden.
	/// </summary>
	static float[] chatHeights = { -260, -296, -475 };
	int current_height;

	/// <summary>
	/// Needs a GameObject named "GUI" carrying a Lobby component.
	/// </summary>
	void Start() {
		state = State.DontRun;
		channels = new Dictionary<string, ChatChannelInfo>();
        lobby = GameObject.Find("GUI").GetComponent<Lobby>();
		net = PhotonClient.Instance;
	}

	public void Init() {
		state = State.Init;
	}

	/// <summary>
	/// The response only reaches OnNetResponse after the Init branch of Update has subscribed, so
	/// Init must have run first.
	/// </summary>
	public void Connect() {
		lobby.ShowWaitMessage("Please wait ...");
		state = State.JoiningChannel;
		net.Send(OperationCode.JoinChatRoom, ChannelCode.Server, new Dictionary<byte, object>() {
			{ ParameterCode.RoomName, "Public" },
			{ ParameterCode.Password, "" }
		});
	}

	void Update() {
		if(state == State.DontRun) {
			return;
		}

		if(state == State.Init) {
			// Set first, so this setup branch runs exactly once.
			state = State.Running;

			btnShowMenu.Hide(true);
			btnMinMax.Hide(true);
			btnShowMenu.gameObject.SetActiveRecursively(false);
			btnMinMax.gameObject.SetActiveRecursively(false);
			btnChallengePlayer.gameObject.SetActiveRecursively(true);
			btnChallengePlayer.Hide(false);
			
			net.Subscribe(OnNetResponse, OnNetEvent);

			// Must come before the messages below, which look up channels["public"] by its
			// lowercase key.
			CreateChatChannel("Public", "Online Players", true);
			AddSystemMessage(channels["public"], Game.GAME_NAME + ". Build " + 
			                 Battlemass.Common.Data.GAME_VERSION + (Game.Instance.IS_DEMO ? " * DEMO *" : string.Empty) + 
			                 "\n[#00FF00]" + Game.GAME_URL + "\n");
			
			string info = Game.Instance.GameDebugInfo();
			if(!string.IsNullOrEmpty(info)) {
				AddSystemMessage(channels["public"], Game.Instance.GameDebugInfo());
			}
			

			edChatInput.AddCommitDelegate(GUI_SendChatMessage);
			edChatInput.AddFocusDelegate(GUI_ChatInputFocus);

			btnShowMenu.Data = "Menu";
			btnMinMax.Data = "Show/Hide";
			btnChallengePlayer.Data = "Challenge Player";
			btnJoinChannel.Data = "Join Channel";
			btnPM.Data = "Contact Player";

			btnShowMenu.AddInputDelegate(OnHoverShowTooltip);
			btnMinMax.AddInputDelegate(OnHoverShowTooltip);
			btnChallengePlayer.AddInputDelegate(OnHoverShowTooltip);
			btnJoinChannel.AddInputDelegate(OnHoverShowTooltip);
			btnPM.AddInputDelegate(OnHoverShowTooltip);

		} else if(state == State.Running) {
			// Return moves focus into the chat field and turns off lobby.game.cm input while
			// typing; Escape drops focus and turns it back on.
			if(Input.GetKeyUp(KeyCode.Return) && UIManager.instance.FocusObject != edChatInput) {
				UIManager.instance.FocusObject = edChatInput;
				if(lobby.game != null) {
					lobby.game.cm.allowInput = false;
				}
			}
			
			if(Input.GetKeyUp(KeyCode.Escape) && UIManager.instance.FocusObject == edChatInput) {
				UIManager.instance.FocusObject = null;
				if(lobby.game != null) {
					lobby.game.cm.allowInput = true;
				}
			}
		}
	}

	/// <summary>
	/// Subscribed in the Init branch of Update; handles join results and the disconnect reset.
	/// </summary>
	public void OnNetResponse(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		switch(op) {
			case OperationCode.JoinChatRoom:
			case OperationCode.JoinPrivateChatRoom:
				// Any join result, success or failure, ends the JoiningChannel state.
				state = State.Running;
				if(code == ReturnCode.OK && res.ContainsKey(ParameterCode.RoomName)) {
					lobby.HideLastPopup();
					
					// The channel is named from the server's room name, not the typed one; a
					// missing PlayerList leaves plist null.
					string room_name = (string)res[ParameterCode.RoomName];
					string[] plist = res.ContainsKey(ParameterCode.PlayerList) ? (string[])res[ParameterCode.PlayerList] : null;
					JoinChatChannel(room_name, plist);
                    
				} else if(res.ContainsKey(ParameterCode.Error)) {	
					lobby.ShowMessage((string)res[ParameterCode.Error]);
				} else {
					lobby.ShowMessage("Failed to join/create the chat channel.");
				}
				break;
			
		
			case OperationCode.Disconnected: 
				// Resets to Public only: every channel's player list is emptied, and every other
				// channel's list, panel and tab is destroyed.
				activeChannel = channels["public"];
				channelManager.BringIn(channels["public"].tab.panel);
				channelTabList.SelectedItem = channels["public"].tab;
				
				playerListManager.BringIn("list_Public");

				// Drops all cached players, the local player included, so later joins rebuild
				// membership from scratch.
				playerList.Clear();

				List<string> remove = new List<string>();
				foreach(var kv in channels) {
					
					kv.Value.playerList.ClearList(true);
					
					if(kv.Key.Equals("public")) {
						continue;
					}
					
					playerListManager.RemoveChild(kv.Value.playerList.gameObject);
					Destroy(kv.Value.playerList.gameObject);

					channelManager.RemoveChild(kv.Value.container.gameObject);
                    Destroy(kv.Value.container.gameObject);

					channelTabList.RemoveItem(kv.Value.tab, true);
					
					remove.Add(kv.Key);					
				}
				
				// Keys are removed after the loop because changing a Dictionary while enumerating
				// it throws.
				foreach(string key in remove) {
					channels.Remove(key);
				}
			break;
		}
	}
	
	public void OnNetEvent(EventCode op, Dictionary<byte, object> res) {
		switch(op) {
			case EventCode.ChatMessage: {
					string room_name = (string)res[ParameterCode.RoomName];
					// Lowercased to match the keys; messages for rooms not open here are dropped.
					room_name = room_name.ToLower();
					string msg = (string)res[ParameterCode.Message];
					
					if(channels.ContainsKey(room_name)) {
						// Colors the sender prefix: "bob: hi" becomes "[#00ff00]bob[#FFFFFF]: hi",
						// with the colon in the white part.
						int idx = msg.IndexOf(':');
						if(idx >= 0) {
							msg = "[#00ff00]" + msg.Substring(0, idx) + "[#FFFFFF]" + msg.Substring(idx);
						}
						AddChatMessage(channels[room_name], msg);
					}
					break;
				}
				
			// The join notice is shown even when the player is already listed; the list is
			// rebuilt, in playerList's name order, only when this room is new to the player's
			// record.
			case EventCode.JoinedChatRoom: { // new player joined channel
					string room_name = (string)res[ParameterCode.RoomName];
					
					int player_nr = (int)res[ParameterCode.PlayerID];
					string player_name = (string)res[ParameterCode.PlayerName];
					// Unboxed as byte, then converted to the enum.
					PlayerStatusCode player_state = (PlayerStatusCode)(byte)res[ParameterCode.PlayerStatus];
				
					room_name = room_name.ToLower();
					if(channels.ContainsKey(room_name)) {
						ChatChannelInfo cci = channels[room_name];
						
						AddSystemMessage(cci, player_name + " joined.");
						
						PlayerInfo pi = CachePlayer(player_nr, player_name, player_state);
						if(pi.inChannels.Contains(room_name)) {
							break;
						}
						pi.inChannels.Add(room_name);
						
						cci.playerList.ClearList(true);
						foreach(var p in playerList) {
						   if(p.inChannels.Contains(room_name)) {
							   CreatePlayerItem(cci.playerList, p.nr, p.name, p.status);
						   }		
						}
					}
				}
				break;

			case EventCode.ForceJoinPrivateChatRoom: {
					string room_name = (string)res[ParameterCode.RoomName];
					string[] plist = res.ContainsKey(ParameterCode.PlayerList) ? (string[])res[ParameterCode.PlayerList] : null;
					// Handled like a successful join response, but state and popups are left
					// alone.
					JoinChatChannel(room_name, plist);
				}
				break;
			
			case EventCode.LeftChatRoom: {
					string room_name = (string)res[ParameterCode.RoomName];
					room_name = room_name.ToLower();
		
					int player_nr = (int)res[ParameterCode.PlayerID];
					
					// Only the first list row whose Data equals the id is removed; the notice and
					// the inChannels update happen only if such a row exists. The cached
					// PlayerInfo stays in playerList.
					PlayerInfo pi = playerList.Find(player => player.nr == player_nr);			
					if(pi != null && channels.ContainsKey(room_name)) {
						for(int i = 0; i < channels[room_name].playerList.Count; i++) {
							IUIListObject item = channels[room_name].playerList.GetItem(i);
							// Data holds the player id set by CreatePlayerItem.
							if((int)item.Data == player_nr) {
								AddSystemMessage(channels[room_name], pi.name + " left.");
								channels[room_name].playerList.RemoveItem(i, true);
								pi.inChannels.Remove(room_name);
								break;
							}
						}
					}
				}
				break;
		}
	}

	/// <summary>
	/// targetObj is the hovered button, whose Data text was set during Init.
	/// </summary>
	public void OnHoverShowTooltip(ref POINTER_INFO ptr) {
		switch( ptr.evt ) {
			case POINTER_INFO.INPUT_EVENT.MOVE:
				lobby.ShowTooltip(ptr.targetObj);
				break;
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
				lobby.HideTooltip();
				break;
		}
	}

	/// <summary>
	/// id indexes chatHeights and must be 0 to 2; after the move, the active channel's messages
	/// scroll to the bottom (1) and its players to the top (0).
	/// </summary>
	void SetHeight(int id) {
		current_height = id;
		Vector3 pos = transform.localPosition;
		pos.y = chatHeights[id];
		transform.localPosition = pos;

		if(activeChannel != null) {
			activeChannel.messages.ScrollListTo(1);
			activeChannel.playerList.ScrollListTo(0);
		}
	}

	public void HideChat(bool hide) {
		if(hide) {
			SetHeight(2); // hide chat
		} else {
			if(inGame != null) {
				SetHeight(1); // show chat large
			} else {
				SetHeight(0); // show small chat
			}
		}
	}

	/// <summary>
	/// Switches to Public, swaps the Challenge button for Menu and Show/Hide, and enlarges the chat
	/// only if it was small, so a hidden chat stays hidden.
	/// </summary>
	public void SetIngame(GameController ingame) {
		
		activeChannel = channels["public"];
		channelManager.BringIn(channels["public"].tab.panel);
		channelTabList.SelectedItem = channels["public"].tab;
	
		playerListManager.BringIn("list_Public");
		
		channelTabList.ScrollListTo(0f);
		activeChannel.messages.ScrollListTo(1f);
		activeChannel.playerList.ScrollListTo(0f);
		
		btnChallengePlayer.Hide(true);

		btnShowMenu.gameObject.SetActiveRecursively(true);
		btnMinMax.gameObject.SetActiveRecursively(true);
		btnChallengePlayer.gameObject.SetActiveRecursively(false);
		btnShowMenu.Hide(false);
		btnMinMax.Hide(false);
		
		inGame = ingame;

		if(current_height == 0) {
			SetHeight(1); // show chat large
		}
	}

	/// <summary>
	/// The reverse of SetIngame; chat at any other height, hidden included, goes back to small.
	/// </summary>
	public void SetInlobby() {
		
		activeChannel = channels["public"];
		channelManager.BringIn(channels["public"].tab.panel);
		channelTabList.SelectedItem = channels["public"].tab;
		
		playerListManager.BringIn("list_Public");
		
		channelTabList.ScrollListTo(0f);
		activeChannel.messages.ScrollListTo(1f);
		activeChannel.playerList.ScrollListTo(0f);

		btnShowMenu.Hide(true);
		btnMinMax.Hide(true);
		btnShowMenu.gameObject.SetActiveRecursively(false);
		btnMinMax.gameObject.SetActiveRecursively(false);
		btnChallengePlayer.gameObject.SetActiveRecursively(true);
		btnChallengePlayer.Hide(false);

		inGame = null;
		if(current_height != 0) {
			SetHeight(0);
		}
	}
	
	/* GUI Callbacks */
	
	public void GUIMinMaxChat() {
		// Height 2 means hidden, so this shows a hidden chat and hides any other.
		HideChat(!(current_height == 2));
	}

	/// <summary>
	/// ident is the tab's name from CreateChatChannel; the list object keeps that casing, but the
	/// dictionary lookup is lowercase, and an unknown ident leaves activeChannel null.
	/// </summary>
	public void GUI_ChatTab(string ident) {
		playerListManager.BringIn("list_" + ident);

		if(channels.ContainsKey(ident.ToLower())) {
			activeChannel = channels[ident.ToLower()];
		} else {
			activeChannel = null;
		}
		
		// Picking a tab while hidden shows the chat again.
		if(current_height == 2) {
			HideChat(false);
			if(activeChannel != null) {
				activeChannel.messages.ScrollListTo(1f);
			}
		}
	}

	/// <summary>
	/// Popup callback: true sends a request for a private room with the typed player; false closes
	/// the popup.
	/// </summary>
	public void _GUI_SendPM(bool right) {
		if(right) {
			string player = lobby.inputEdit[0].Text.Trim().ToLower();
			
			// Rejects names under 3 characters, such as "al", and the local player's own name,
			// ignoring case.
			if(player.Length < 3 || player.Equals(Game.Instance.name.ToLower())) {
				lobby.ShowMessage("Invalid player name.");
			} else {
				lobby.ShowWaitMessage("Please wait ...");
				state = State.JoiningChannel;
				// The JoinPrivateChatRoom response is handled in OnNetResponse like a normal join.
				net.Send(OperationCode.JoinPrivateChatRoom, ChannelCode.Server, new Dictionary<byte, object>() {
			        { ParameterCode.PlayerName, player }
				});
			}
		} else {
			lobby.HideLastPopup();
		}
	}

	public void GUI_SendPM() {
		if(!net.Connected) {
			lobby.AskToLogin("chat");
			return;
		}
		
		string name = string.Empty;
		// Prefills the popup with the selected player in the active channel's list.
		if(activeChannel != null && activeChannel.playerList.SelectedItem != null) {
			name = activeChannel.playerList.SelectedItem.Text;
		}
		
		lobby.ShowInput(_GUI_SendPM,
		                new string[] { name, "" },
		                new string[] { "Name of player to contact",	null }, 2);
	}

	public void GUIChallengePlayer() {
		if(!net.Connected) {
			lobby.AskToLogin("multiplayer");
			return;
		}
		
		string name = string.Empty;
		if(activeChannel != null && activeChannel.playerList.SelectedItem != null) {
			name = activeChannel.playerList.SelectedItem.Text;
		}
		
		// A selected player is required; with none, only the message is shown.
		if(string.IsNullOrEmpty(name)) {
			lobby.ShowMessage("Please select a player before using the challenge button.");
		} else {
			lobby.GUIShowNewGamePanel(name);
		}
	}
	
	/// <summary>
	/// Matches the popup callback signature and ignores its argument; closing the invalid-name
	/// message reopens the join dialog through it.
	/// </summary>
	public void _GUI_JoinChannel(bool right) {
		GUI_JoinChannel();
	}
	
	public void GUI_JoinChannel() {
		if(!net.Connected) {
			lobby.AskToLogin("chat");
			return;
		}
		
		lobby.ShowInput(_GUI_JoinChannel_OnInput,
		                new string[] { string.Empty, string.Empty },
		                new string[] { 
			"Channel to Create/Join", 
			"Password (optional)" }, 2);
	}

	public void _GUI_JoinChannel_OnInput(bool right) {
		if(right) {
			string cname = lobby.inputEdit[0].Text.Trim();
			// "+" is stripped, and names starting with "public" or "game" in any casing, such as
			// "GameNight", are rejected; cname keeps its casing when sent.
			cname = cname.Replace("+", string.Empty);
			string room_name = cname.ToLower();
			if(string.IsNullOrEmpty(room_name) || room_name.StartsWith("public") || room_name.StartsWith("game")) {
				lobby.ShowMessage(_GUI_JoinChannel, "close", "Invalid channel name.");
			} else {
				lobby.ShowWaitMessage("Please wait ...");
				state = State.JoiningChannel;
				net.Send(OperationCode.JoinChatRoom, ChannelCode.Server, new Dictionary<byte, object>() {
			        { ParameterCode.RoomName, cname },
			        { ParameterCode.Password, lobby.inputEdit[1].Text }
				});
			}
		} else {
			lobby.HideLastPopup();
		}
	}

	/// <summary>
	/// Chat goes to the selected tab's channel, read from the tab's Data, not to activeChannel.
	/// </summary>
	public void GUIChatSubmit() {
		if(!net.Connected) {
			lobby.AskToLogin("chat");
			return;
		}
		
		// Game input comes back even when nothing is sent.
		if(lobby.game != null) {
			lobby.game.cm.allowInput = true;
		}

		if(!string.IsNullOrEmpty(edChatInput.Text)) {
			string txt = edChatInput.Text;
			// The field is cleared before sending.
			edChatInput.Text = string.Empty;
			IUIListObject li = channelTabList.SelectedItem;
			if(li != null && txt.Length > 0) {
				ChatChannelInfo cci = (ChatChannelInfo)li.Data;
				
				string msg = "[#4eb44e]" + Game.Instance.name + ": [#888888]" + txt;
				// Echoed locally in the sender's colors, then sent with the channel's stored name.
				AddChatMessage(cci, msg);
				net.SendChat(cci.name, txt);
			} else {
				Debug.LogError("This should not happen, there is no selected chat channel.");
			}
		}
	}

	/// <summary>
	/// Adapter from the commit delegate signature.
	/// </summary>
	public void GUI_SendChatMessage(IKeyFocusable k) {
		GUIChatSubmit();
	}

	public void GUI_ChatInputFocus(UITextField field) {
		if(lobby.game != null) {
			lobby.game.cm.allowInput = false;
		}
	}

	/* Private methods */
	void CreatePlayerItem(UIScrollList playerList, int player_nr, string name, PlayerStatusCode status) {
		// Row data holds the player id that LeftChatRoom matches on; any status other than Online,
		// InGame or Error shows the grey animation.
		GameObject go_player = (GameObject)Instantiate(PlayerListItemFab);
		UIListItem item = go_player.GetComponent<UIListItem>();
		
		item.Text = name;
		item.data = player_nr;
		
		string color = "grey";
		if(status == PlayerStatusCode.Online) {
			color = "green";
		} else if(status == PlayerStatusCode.InGame) {
			color = "yellow";
		} else if(status == PlayerStatusCode.Error) {
			color = "red";
		}
		go_player.transform.FindChild("status").GetComponent<PackedSprite>().PlayAnim(color);
		
		playerList.AddItem(item);
	}

	/// <summary>
	/// No lowercasing here, so callers must pass the dictionary key; unknown names are only logged.
	/// </summary>
	void AddSystemMessage(string name, string msg) {
		if(channels.ContainsKey(name)) {
			AddSystemMessage(channels[name], msg);
		} else {
			Debug.LogError("Channel [" + name + "] not found.");
		}
	}
	
	/// <summary>
	/// Prefixes the blue system color tag.
	/// </summary>
	void AddSystemMessage(ChatChannelInfo cci, string msg) {
		string message = "[#0081ff]" + msg;
		AddChatMessage(cci, message);
	}
	
	/// <summary>
	/// Like the system variant, the name must already be the lowercase key.
	/// </summary>
	void AddChatMessage(string name, string msg) {
		if(channels.ContainsKey(name)) {
			ChatChannelInfo cci = channels[name];
			AddChatMessage(cci, msg);
		} else {
			Debug.LogError("Channel [" + name + "] not found.");
		}
	}
	
	void AddChatMessage(ChatChannelInfo channel, string msg) {
		// Read before adding: at 0.5 or further down, the list follows to the bottom; otherwise it
		// stays where the reader scrolled.
		float fScroll = channel.messages.ScrollPosition;

		GameObject go = (GameObject)Instantiate(ChannelMessageFab);
		go.transform.parent = channel.container;
		go.transform.localPosition = Vector3.zero;
		UIListItemContainer item = go.GetComponent<UIListItemContainer>();

		item.Text = msg;
		channel.messages.AddItem(go);
		
		if(fScroll >= 0.5f) { // If we're more than halfway down, scroll to the bottom
			channel.messages.ScrollListTo(1f);
		}
	}
	
	/// <summary>
	/// Returns an existing channel unchanged when its lowercase name is present, so the flags and
	/// title are ignored for it.
	/// </summary>
	ChatChannelInfo CreateChatChannel(string name, string player_list_title, bool active) {

		if(channels.ContainsKey(name.ToLower())) {
			return channels[name.ToLower()];
		}
		
		GameObject go_channel = (GameObject)Instantiate(ChannelFab);
		go_channel.name = "channel_" + name;
		channelManager.MakeChild(go_channel);
		go_channel.transform.localPosition = new Vector3(0, 0, -1);
		
		GameObject go_channeltab = (GameObject)Instantiate(ChannelTabFab);
		go_channeltab.name = "channeltab_" + name;
		go_channeltab.transform.parent = channelTabList.transform;
		SDUIListTabButton channeltab = go_channeltab.GetComponent<SDUIListTabButton>();
		
		// The tab reports name to GUI_ChatTab, which looks it up lowercased.
		channeltab.SetupTab(name, GUI_ChatTab);
		channeltab.SetGroup(channeltab.transform.parent);
		channeltab.panelManager = channelManager;
		channeltab.panel = go_channel.GetComponent<UIPanel>();
		channeltab.Text = name;
		channeltab.panelShowingAtStart = active;
		channeltab.Value = active;
		channelTabList.AddItem(channeltab);
		
		GameObject go_players = (GameObject)Instantiate(PlayerListFab);
		go_players.name = "list_" + name;
		playerListManager.MakeChild(go_players);
		go_players.transform.localPosition = new Vector3(0, 5000, 0);
		
		if(active) {
			// An active channel gets its tab selected and its panel and list brought in.
			channelTabList.SelectedItem = channeltab;
			channelManager.BringIn(channeltab.panel);
			playerListManager.BringIn("list_" + name);
		}
		
		ChatChannelInfo cci = new ChatChannelInfo();
		cci.name = name;
		cci.container = go_channel.transform;
		cci.messages = go_channel.transform.FindChild("chat_text_scroller").GetComponent<UIScrollList>();
		cci.playerList = go_players.transform.FindChild("players_scrolllist").GetComponent<UIScrollList>();
		cci.messages.ScrollListTo(1f);
		cci.tab = channeltab;
		// Back-reference read by GUIChatSubmit from the selected tab.
		cci.tab.data = cci;
		
		// Initialize Chat Channel
		channels.Add(name.ToLower(), cci);

		if(!active) {
			// Inactive channels start with their panel deactivated.
			go_channel.SetActiveRecursively(false);
		} else {
			activeChannel = cci;
		}

		return cci;
	}
	
	/// <summary>
	/// Opens or reuses the room as active, then records the room in the local player's and each
	/// listed player's inChannels; the list is rebuilt only if any of these was new.
	/// </summary>
	void JoinChatChannel(string room_name, string[] plist) {
		
		ChatChannelInfo cci = CreateChatChannel(room_name, room_name, true);
		
		// Lowercased after creation, so the channel and tab keep the server's casing while
		// membership uses the key.
		room_name = room_name.ToLower();
		
		bool update = false;
		
		PlayerInfo pi = CachePlayer(Game.Instance.nr, Game.Instance.name, Game.Instance.player_status);		
		if(!pi.inChannels.Contains(room_name)) {
			update = true;
			pi.inChannels.Add(room_name);
		}
		
		if(plist != null) {
			foreach(string p in plist) {
				// Entry format is one status digit, the id, a comma and the name: "1123,Bob" gives
				// status 1, id 123, name "Bob". An id that parses to 0 or less is logged and
				// skipped.
				int idx = p.IndexOf(',');
				byte s = Util.ParseByte(p.Substring(0, 1), 0);
				int i = Util.ParseInt(p.Substring(1, idx - 1), 0);
				string n = p.Substring(idx + 1);
				if(i <= 0) {
					Debug.LogError(string.Format("Error while decoding player info [{0}] => [{1}] [{2}] [{3}]", p, s, i, n));
					continue;
				}
                
                pi = CachePlayer(i, n, (PlayerStatusCode)s);
				if(!pi.inChannels.Contains(room_name)) {
					update = true;
					pi.inChannels.Add(room_name);
				}
			}
		}
		
		if(update) { // Build player list for channel
			cci.playerList.ClearList(true);
			foreach(var p in playerList) {
			   if(p.inChannels.Contains(room_name)) {
				   CreatePlayerItem(cci.playerList, p.nr, p.name, p.status);
			   }		
			}
		}
	}
		
	/// <summary>
	/// Looks up by exact name, so an existing record keeps its first nr and status; new records
	/// re-sort playerList by name, which makes rebuilt lists alphabetical.
	/// </summary>
	PlayerInfo CachePlayer(int nr, string name, PlayerStatusCode status) {
		PlayerInfo pi = FindPlayer(name);
		if(pi == null) {
			pi = new PlayerInfo();
			pi.nr = nr;
			pi.name = name;
			pi.status = status;
			playerList.Add(pi);
			playerList.Sort((f1, f2) => f1.name.CompareTo(f2.name));
		}
        return pi;
	}
	
	/// <summary>
	/// Case-sensitive linear search; returns null if no record has that name.
	/// </summary>
	PlayerInfo FindPlayer(string name) {
		foreach(PlayerInfo p in playerList) {
			if(p.name.Equals(name)) {
				return p;
			}
		}
        return null;
	}
}
