// Part of the stand-in for the game's own server application: one chat room (Public, a named room
// with an optional password, or a private room between two players).
using System.Collections.Generic;

namespace Server
{
	public class ChatRoom
	{
		public string Name;
		public string Password;
		public bool Private;
		public readonly List<ClientPeer> Members = new List<ClientPeer>();
	}
}
