// Stand-in for the Photon client library's PhotonPeer: one TCP link to the server. A background
// thread reads what arrives; Service() hands it to the listener on the caller's thread.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

namespace ExitGames.Client.Photon
{
	public class PhotonPeer
	{
		readonly IPhotonPeerListener listener;
		readonly object sync = new object();
		readonly Queue<Action> arrived = new Queue<Action>();
		Link link;

		/// <summary>
		/// One connection. Once it is Ended, nothing more from it reaches the listener.
		/// </summary>
		class Link
		{
			public TcpClient Tcp;
			public NetworkStream Stream;
			public bool Ended;
			public ECDiffieHellman Exchange;    // while a key exchange is under way
			public byte[] Key;                  // once one is done
			public readonly object WriteLock = new object();
		}

		public PhotonPeer(IPhotonPeerListener listener)
		{
			this.listener = listener;
			PeerState = PeerStateValue.Disconnected;
		}

		public PeerStateValue PeerState { get; private set; }

		/// <summary>
		/// Starts connecting to address ("host:port") in the background; Service() later reports
		/// Connect, or ExceptionOnConnect. False while a link is up or on its way.
		/// </summary>
		public bool Connect(string address, string appName)
		{
			Link l = new Link();
			lock (sync) {
				if (PeerState != PeerStateValue.Disconnected) return false;
				link = l;
				PeerState = PeerStateValue.Connecting;
			}
			Thread thread = new Thread(() => Run(l, address, appName));
			thread.IsBackground = true;
			thread.Name = "PhotonPeer " + address;
			thread.Start();
			return true;
		}

		/// <summary>
		/// Closes the link; Service() then reports Disconnect.
		/// </summary>
		public void Disconnect()
		{
			Link l;
			lock (sync) {
				l = link;
				if (l == null || l.Ended) return;
				End(l, StatusCode.Disconnect);
			}
			if (l.Tcp != null) l.Tcp.Close();
		}

		/// <summary>
		/// Hands everything that arrived since the last call to the listener, in order.
		/// </summary>
		public void Service()
		{
			while (true) {
				Action next;
				lock (sync) {
					if (arrived.Count == 0) return;
					next = arrived.Dequeue();
				}
				next();
			}
		}

		/// <summary>
		/// Sends an operation. TCP keeps every message reliable and in order, so sendReliable and
		/// channelId change nothing here. False when not connected, or when encrypt is asked before
		/// EstablishEncryption has been reported done.
		/// </summary>
		public bool OpCustom(byte opCode, Dictionary<byte, object> parameters, bool sendReliable, byte channelId, bool encrypt)
		{
			Link l;
			byte[] key;
			lock (sync) {
				l = link;
				if (PeerState != PeerStateValue.Connected) return false;
				key = l.Exchange == null ? l.Key : null;
			}
			if (encrypt && key == null) {
				listener.DebugReturn("operation " + opCode + " refused: encryption is not established");
				return false;
			}
			WireCodec.Message m = new WireCodec.Message();
			m.Kind = WireCodec.Request;
			m.Code = opCode;
			m.Parameters = parameters;
			byte[] payload = WireCodec.Encode(m);
			return Write(l, encrypt ? WireCodec.Seal(key, payload) : payload);
		}

		/// <summary>
		/// Starts an ECDH key exchange with the server; Service() then reports
		/// EncryptionEstablished or EncryptionFailedToEstablish. Until then encrypted operations are
		/// refused.
		/// </summary>
		public bool EstablishEncryption()
		{
			Link l;
			ECDiffieHellman own;
			lock (sync) {
				l = link;
				if (PeerState != PeerStateValue.Connected || l.Exchange != null) return false;
				own = WireCodec.NewKeyPair();
				l.Exchange = own;
			}
			WireCodec.Message m = new WireCodec.Message();
			m.Kind = WireCodec.KeyExchange;
			m.Key = WireCodec.PublicKey(own);
			return Write(l, WireCodec.Encode(m));
		}

		bool Write(Link l, byte[] payload)
		{
			try {
				lock (l.WriteLock) {
					WireCodec.WriteFrame(l.Stream, payload);
				}
				return true;
			}
			catch (Exception e) {
				// The read thread sees the broken link too and reports it.
				Post(l, () => listener.DebugReturn("send failed: " + e.Message));
				return false;
			}
		}

		void Run(Link l, string address, string appName)
		{
			try {
				int colon = address.LastIndexOf(':');
				if (colon < 1) throw new FormatException("the address must be host:port: " + address);
				string host = address.Substring(0, colon);
				int port = int.Parse(address.Substring(colon + 1));
				TcpClient tcp = new TcpClient();
				tcp.NoDelay = true;
				tcp.Connect(host, port);
				lock (sync) {
					if (l.Ended) {
						tcp.Close();
						return;
					}
					l.Tcp = tcp;
					l.Stream = tcp.GetStream();
				}
				WireCodec.Message hello = new WireCodec.Message();
				hello.Kind = WireCodec.Hello;
				hello.Text = appName;
				lock (l.WriteLock) {
					WireCodec.WriteFrame(l.Stream, WireCodec.Encode(hello));
				}
			}
			catch (Exception e) {
				lock (sync) {
					if (l.Ended) return;
					Post(l, () => listener.DebugReturn("connect to " + address + " failed: " + e.Message));
					End(l, StatusCode.ExceptionOnConnect);
				}
				return;
			}

			lock (sync) {
				if (l.Ended) return;
				PeerState = PeerStateValue.Connected;
				Post(l, () => listener.OnStatusChanged(StatusCode.Connect));
			}

			try {
				byte[] frame;
				while ((frame = WireCodec.ReadFrame(l.Stream)) != null) {
					WireCodec.Message m = WireCodec.Decode(frame, l.Key);
					if (m.Kind == WireCodec.Response) {
						OperationResponse res = new OperationResponse();
						res.OperationCode = m.Code;
						res.ReturnCode = m.ReturnCode;
						res.DebugMessage = m.Text;
						res.Parameters = m.Parameters;
						Post(l, () => listener.OnOperationResponse(res));
					}
					else if (m.Kind == WireCodec.Event) {
						EventData ev = new EventData();
						ev.Code = m.Code;
						ev.Parameters = m.Parameters;
						Post(l, () => listener.OnEvent(ev));
					}
					else if (m.Kind == WireCodec.KeyExchange) {
						FinishKeyExchange(l, m.Key);
					}
					else {
						throw new InvalidOperationException("unexpected message kind " + m.Kind);
					}
				}
			}
			catch (Exception e) {
				Post(l, () => listener.DebugReturn("link lost: " + e.Message));
			}

			lock (sync) {
				if (!l.Ended) End(l, StatusCode.DisconnectByServer);
			}
			l.Tcp.Close();
		}

		void FinishKeyExchange(Link l, byte[] serverKey)
		{
			ECDiffieHellman own;
			lock (sync) {
				own = l.Exchange;
			}
			byte[] key = null;
			try {
				if (own != null && serverKey != null && serverKey.Length > 0) {
					key = WireCodec.DeriveKey(own, serverKey);
				}
			}
			catch (CryptographicException) {
				key = null;
			}
			lock (sync) {
				l.Exchange = null;
				if (key != null) l.Key = key;
				StatusCode status = key != null ? StatusCode.EncryptionEstablished : StatusCode.EncryptionFailedToEstablish;
				Post(l, () => listener.OnStatusChanged(status));
			}
			if (own != null) own.Dispose();
		}

		/// <summary>
		/// Queues a call to the listener, unless the link has ended.
		/// </summary>
		void Post(Link l, Action call)
		{
			lock (sync) {
				if (!l.Ended) arrived.Enqueue(call);
			}
		}

		/// <summary>
		/// Called under sync: the link's last report, then nothing more from it.
		/// </summary>
		void End(Link l, StatusCode status)
		{
			arrived.Enqueue(() => listener.OnStatusChanged(status));
			l.Ended = true;
			if (link == l) PeerState = PeerStateValue.Disconnected;
		}
	}
}
