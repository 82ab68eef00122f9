// Part of the stand-in for the game's own server application: the chat rooms. Public is always
// there; named rooms live while someone is in them; a private room is named "a+b" after its two
// players.
using System;
using System.Collections.Generic;
using Battlemass.Common;

namespace Server
{
	public partial class GameServer
	{
		/// <summary>Keyed by the lowercase room name.</summary>
		readonly Dictionary<string, ChatRoom> chatRooms = new Dictionary<string, ChatRoom>() {
			{ "public", new ChatRoom() { Name = "Public", Password = string.Empty } }
		};

		static PlayerStatusCode StatusOf(ClientPeer peer)
		{
			return peer.Room != null ? PlayerStatusCode.InGame : PlayerStatusCode.Online;
		}

		/// <summary>
		/// "status digit" + id + "," + name for each player in the room.
		/// </summary>
		static string[] PlayerList(ChatRoom room)
		{
			string[] list = new string[room.Members.Count];
			for (int i = 0; i < list.Length; i++) {
				ClientPeer p = room.Members[i];
				list[i] = (byte)StatusOf(p) + p.Account.Id.ToString() + "," + p.Account.Name;
			}
			return list;
		}

		void JoinChatRoom(Request r)
		{
			if (!r.LoggedIn()) return;
			string name = r.Get(ParameterCode.RoomName, string.Empty).Trim();
			string password = r.Get(ParameterCode.Pw, string.Empty);
			string key = name.ToLowerInvariant();

			// "+" marks private rooms; "public..." and "game..." are the server's.
			if (key != "public" && (key.Length == 0 || key.StartsWith("public") || key.StartsWith("game") || key.Contains('+'))) {
				r.Refuse("Invalid channel name.");
				return;
			}

			ChatRoom room;
			if (!chatRooms.TryGetValue(key, out room)) {
				room = new ChatRoom() { Name = name, Password = password };
				chatRooms.Add(key, room);
			}
			else if (key != "public" && room.Password.Length > 0 && room.Password != password && !room.Members.Contains(r.Peer)) {
				r.Refuse("Wrong password for channel " + room.Name + ".");
				return;
			}

			if (!room.Members.Contains(r.Peer)) {
				foreach (ClientPeer other in room.Members) {
					SendEvent(other.Account, EventCode.JoinedChatRoom, new Dictionary<byte, object>() {
						{ ParameterCode.RoomName, room.Name },
						{ ParameterCode.PlayerNumber, r.Account.Id },
						{ ParameterCode.PlayerName, r.Account.Name },
						{ ParameterCode.PlayerStatus, (byte)StatusOf(r.Peer) },
					});
				}
				Enter(r.Peer, room);
			}
			r.Reply(new Dictionary<byte, object>() {
				{ ParameterCode.RoomName, room.Name },
				{ ParameterCode.PlayerList, PlayerList(room) },
			});
		}

		/// <summary>
		/// Opens the private room of this player and the named one on both sides: a reply here, the
		/// event ForceJoinPrivateChatRoom there.
		/// </summary>
		void JoinPrivateChatRoom(Request r)
		{
			if (!r.LoggedIn()) return;
			string name = r.Get(ParameterCode.PlayerName, string.Empty).Trim();
			Account other = FindByName(name);
			if (other == r.Account) {
				r.Refuse("You cannot contact yourself.");
				return;
			}
			if (other == null || other.Peer == null) {
				r.Refuse("Player " + name + " is not online.");
				return;
			}

			string first = r.Account.Name, second = other.Name;
			if (string.Compare(first, second, StringComparison.OrdinalIgnoreCase) > 0) {
				first = other.Name;
				second = r.Account.Name;
			}
			string roomName = first + "+" + second;
			ChatRoom room;
			if (!chatRooms.TryGetValue(roomName.ToLowerInvariant(), out room)) {
				room = new ChatRoom() { Name = roomName, Password = string.Empty, Private = true };
				chatRooms.Add(roomName.ToLowerInvariant(), room);
			}
			Enter(r.Peer, room);
			Enter(other.Peer, room);

			Dictionary<byte, object> joined = new Dictionary<byte, object>() {
				{ ParameterCode.RoomName, room.Name },
				{ ParameterCode.PlayerList, PlayerList(room) },
			};
			r.Reply(joined);
			SendEvent(other, EventCode.ForceJoinPrivateChatRoom, joined);
		}

		/// <summary>
		/// Relays the text to the others in the room as "name: text".
		/// </summary>
		void ChatMessage(Request r)
		{
			if (!r.LoggedIn()) return;
			string name = r.Get(ParameterCode.RoomName, string.Empty);
			ChatRoom room = r.Peer.ChatRooms.Find(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
			if (room == null) {
				r.Refuse("You are not in channel " + name + ".");
				return;
			}
			string text = r.Account.Name + ": " + r.Get(ParameterCode.Message, string.Empty);
			foreach (ClientPeer other in room.Members) {
				if (other == r.Peer) continue;
				SendEvent(other.Account, EventCode.ChatMessage, new Dictionary<byte, object>() {
					{ ParameterCode.RoomName, room.Name },
					{ ParameterCode.Message, text },
				});
			}
			r.Reply(null);
		}

		static void Enter(ClientPeer peer, ChatRoom room)
		{
			if (room.Members.Contains(peer)) return;
			room.Members.Add(peer);
			peer.ChatRooms.Add(room);
		}

		/// <summary>
		/// The others in the room get LeftChatRoom; a room left empty goes, except Public.
		/// </summary>
		void LeaveChatRoom(ClientPeer peer, ChatRoom room)
		{
			room.Members.Remove(peer);
			peer.ChatRooms.Remove(room);
			foreach (ClientPeer other in room.Members) {
				SendEvent(other.Account, EventCode.LeftChatRoom, new Dictionary<byte, object>() {
					{ ParameterCode.RoomName, room.Name },
					{ ParameterCode.PlayerNumber, peer.Account.Id },
				});
			}
			if (room.Members.Count == 0 && room.Name != "Public") {
				chatRooms.Remove(room.Name.ToLowerInvariant());
			}
		}
	}
}
