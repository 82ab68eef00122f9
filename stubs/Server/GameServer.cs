// Stand-in for the game's own server application: accounts, chat rooms and matches in memory,
// served over the Photon stand-in's wire format on loopback. This file holds the link handling
// and the dispatch of operations; the operations themselves are in the other GameServer files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Battlemass.Common;
using ExitGames.Client.Photon;

namespace Server
{
	public partial class GameServer
	{
		/// <summary>
		/// Guards all state below and every operation; each request is handled as a whole under it.
		/// </summary>
		readonly object sync = new object();
		readonly List<ClientPeer> peers = new List<ClientPeer>();
		readonly int requestedPort;
		TcpListener listener;
		Thread acceptThread;
		int peerCount;

		/// <summary>
		/// Where the server writes what it does (connections, logins, the password mails it would
		/// send). The console by default.
		/// </summary>
		public TextWriter Log {
			get { return log; }
			set { log = TextWriter.Synchronized(value); }
		}
		TextWriter log = Console.Out;

		/// <summary>
		/// port 0 picks a free one; Port tells which once Start() has run.
		/// </summary>
		public GameServer(int port)
		{
			requestedPort = port;
		}

		public int Port { get; private set; }

		/// <summary>
		/// Listens on 127.0.0.1 and serves each client on a thread of its own.
		/// </summary>
		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, requestedPort);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			acceptThread = new Thread(Accept);
			acceptThread.IsBackground = true;
			acceptThread.Name = "GameServer accept";
			acceptThread.Start();
		}

		/// <summary>
		/// Stops listening and closes every client's link.
		/// </summary>
		public void Stop()
		{
			listener.Stop();
			ClientPeer[] open;
			lock (sync) {
				open = peers.ToArray();
			}
			foreach (ClientPeer p in open) p.Close();
			acceptThread.Join();
		}

		void Accept()
		{
			while (true) {
				TcpClient tcp;
				try {
					tcp = listener.AcceptTcpClient();
				}
				catch (SocketException) {
					return; // stopped
				}
				catch (Exception e) when (e is ObjectDisposedException || e is InvalidOperationException) {
					return; // stopped before or while it was accepting
				}
				ClientPeer peer;
				lock (sync) {
					peer = new ClientPeer(this, tcp, ++peerCount);
					peers.Add(peer);
				}
				Log.WriteLine("peer " + peer.Number + ": connected from " + tcp.Client.RemoteEndPoint);
				Thread t = new Thread(peer.Run);
				t.IsBackground = true;
				t.Name = "GameServer peer " + peer.Number;
				t.Start();
			}
		}

		/// <summary>
		/// Called from the peer's thread once its link is gone: the player leaves his rooms and goes
		/// offline.
		/// </summary>
		public void Left(ClientPeer peer)
		{
			lock (sync) {
				peers.Remove(peer);
				LogOut(peer);
			}
			Log.WriteLine("peer " + peer.Number + ": gone");
		}

		void LogOut(ClientPeer peer)
		{
			foreach (ChatRoom room in peer.ChatRooms.ToArray()) {
				LeaveChatRoom(peer, room);
			}
			peer.Room = null;
			if (peer.Account != null) {
				peer.Account.Peer = null;
				peer.Account = null;
			}
		}

		/// <summary>
		/// Called from the peer's thread for each operation request.
		/// </summary>
		public void Handle(ClientPeer peer, WireCodec.Message req)
		{
			lock (sync) {
				Request r = new Request(peer, req);
				switch ((OperationCode)req.Code) {
					case OperationCode.CheckVersion: CheckVersion(r); break;
					case OperationCode.Register: Register(r); break;
					case OperationCode.Login: Login(r); break;
					case OperationCode.News: News(r); break;
					case OperationCode.ChangePw: ChangePw(r); break;
					case OperationCode.RecoverPw: RecoverPw(r); break;
					case OperationCode.JoinChatRoom: JoinChatRoom(r); break;
					case OperationCode.JoinPrivateChatRoom: JoinPrivateChatRoom(r); break;
					case OperationCode.ChatMessage: ChatMessage(r); break;
					case OperationCode.GetMatchList: GetMatchList(r); break;
					case OperationCode.CreateChallenge: CreateChallenge(r); break;
					case OperationCode.JoinGameRoom: JoinGameRoom(r); break;
					case OperationCode.LeaveGameRoom: LeaveGameRoom(r); break;
					case OperationCode.DownloadMatch: DownloadMatch(r); break;
					case OperationCode.RemoveMatch: RemoveMatch(r); break;
					case OperationCode.RequestDraw: RequestDraw(r); break;
					case OperationCode.ConfirmDraw: ConfirmDraw(r); break;
					case OperationCode.GameEndTurn: GameEndTurn(r); break;
					case OperationCode.GameNextPhase: GameNextPhase(r); break;
					case OperationCode.GameBuildCommand: GameBuildCommand(r); break;
					case OperationCode.GameHarvestCommand: GameHarvestCommand(r); break;
					case OperationCode.GameMoveCommand: GameMoveCommand(r); break;
					case OperationCode.GameAttackCommand: GameAttackCommand(r); break;
					case OperationCode.GameCarrierCommand: GameCarrierCommand(r); break;
					default:
						r.Reply(ReturnCode.ERROR, null, "operation " + req.Code + " is not served");
						break;
				}
			}
		}

		/// <summary>
		/// One operation request with its parameters, answered through Reply or Refuse.
		/// </summary>
		class Request
		{
			public readonly ClientPeer Peer;
			readonly WireCodec.Message message;

			public Request(ClientPeer peer, WireCodec.Message message)
			{
				Peer = peer;
				this.message = message;
			}

			public Account Account { get { return Peer.Account; } }
			public bool Encrypted { get { return message.WasEncrypted; } }

			/// <summary>
			/// A parameter of type T, or fallback when it is missing or of another type.
			/// </summary>
			public T Get<T>(byte key, T fallback)
			{
				object v;
				if (message.Parameters.TryGetValue(key, out v) && v is T) return (T)v;
				return fallback;
			}

			/// <summary>
			/// A reply to an encrypted request travels encrypted too.
			/// </summary>
			public void Reply(ReturnCode code, Dictionary<byte, object> parameters, string debugMessage)
			{
				Peer.SendResponse(message.Code, (short)code, debugMessage, parameters ?? new Dictionary<byte, object>(), message.WasEncrypted);
			}

			public void Reply(Dictionary<byte, object> parameters)
			{
				Reply(ReturnCode.OK, parameters, null);
			}

			/// <summary>
			/// ERROR with the reason in Message, as the game shows it.
			/// </summary>
			public void Refuse(string reason)
			{
				Reply(ReturnCode.ERROR, new Dictionary<byte, object>() { { ParameterCode.Message, reason } }, reason);
			}

			/// <summary>
			/// True when a player is logged in on this link; otherwise refuses the request.
			/// </summary>
			public bool LoggedIn()
			{
				if (Peer.Account != null) return true;
				Refuse("Please log in first.");
				return false;
			}
		}

		static void SendEvent(Account to, EventCode code, Dictionary<byte, object> parameters)
		{
			if (to != null && to.Peer != null) to.Peer.SendEvent((byte)code, parameters);
		}
	}
}
