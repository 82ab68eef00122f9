// Part of the stand-in for the game's own server application: the server's end of one client's
// TCP link. It reads frames on its own thread, does the key exchange itself and hands each
// operation to the GameServer.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography;
using ExitGames.Client.Photon;

namespace Server
{
	public class ClientPeer
	{
		readonly GameServer server;
		readonly TcpClient tcp;
		readonly NetworkStream stream;
		readonly object writeLock = new object();
		byte[] key;

		public readonly int Number;
		public string AppName;

		// Kept by the GameServer, under its lock.
		public Account Account;
		/// <summary>The match this player has open (created, joined), or null in the lobby.</summary>
		public Match Room;
		public readonly List<ChatRoom> ChatRooms = new List<ChatRoom>();

		public ClientPeer(GameServer server, TcpClient tcp, int number)
		{
			this.server = server;
			this.tcp = tcp;
			this.Number = number;
			tcp.NoDelay = true;
			stream = tcp.GetStream();
			// A client that stops reading must not hold the whole server up.
			stream.WriteTimeout = 5000;
		}

		public void Run()
		{
			try {
				byte[] frame;
				while ((frame = WireCodec.ReadFrame(stream)) != null) {
					WireCodec.Message m = WireCodec.Decode(frame, key);
					if (m.Kind == WireCodec.Request) {
						server.Handle(this, m);
					}
					else if (m.Kind == WireCodec.KeyExchange) {
						ExchangeKeys(m.Key);
					}
					else if (m.Kind == WireCodec.Hello) {
						AppName = m.Text;
						server.Log.WriteLine("peer " + Number + ": application " + AppName);
					}
					else {
						throw new InvalidOperationException("unexpected message kind " + m.Kind);
					}
				}
			}
			catch (Exception e) {
				server.Log.WriteLine("peer " + Number + ": " + e.Message);
			}
			Close();
			server.Left(this);
		}

		/// <summary>
		/// Answers the client's public key with its own; both sides then hold the same AES key. A key
		/// that cannot be used is answered with an empty one.
		/// </summary>
		void ExchangeKeys(byte[] clientKey)
		{
			WireCodec.Message answer = new WireCodec.Message();
			answer.Kind = WireCodec.KeyExchange;
			byte[] newKey = null;
			using (ECDiffieHellman own = WireCodec.NewKeyPair()) {
				try {
					newKey = WireCodec.DeriveKey(own, clientKey);
					answer.Key = WireCodec.PublicKey(own);
				}
				catch (Exception e) when (e is CryptographicException || e is ArgumentException) {
					answer.Key = new byte[0];
				}
			}
			Write(WireCodec.Encode(answer));
			if (newKey != null) key = newKey;
		}

		public void SendResponse(byte opCode, short returnCode, string debugMessage, Dictionary<byte, object> parameters, bool encrypt)
		{
			WireCodec.Message m = new WireCodec.Message();
			m.Kind = WireCodec.Response;
			m.Code = opCode;
			m.ReturnCode = returnCode;
			m.Text = debugMessage;
			m.Parameters = parameters;
			byte[] payload = WireCodec.Encode(m);
			Write(encrypt && key != null ? WireCodec.Seal(key, payload) : payload);
		}

		public void SendEvent(byte code, Dictionary<byte, object> parameters)
		{
			WireCodec.Message m = new WireCodec.Message();
			m.Kind = WireCodec.Event;
			m.Code = code;
			m.Parameters = parameters;
			Write(WireCodec.Encode(m));
		}

		void Write(byte[] payload)
		{
			try {
				lock (writeLock) {
					WireCodec.WriteFrame(stream, payload);
				}
			}
			catch (Exception e) {
				// Closing ends Run, which lets the server forget this peer.
				server.Log.WriteLine("peer " + Number + ": send failed: " + e.Message);
				Close();
			}
		}

		public void Close()
		{
			tcp.Close();
		}
	}
}
