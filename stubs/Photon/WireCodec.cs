// Stand-in for the Photon client library's wire protocol, shared by PhotonPeer and the server
// stand-in: length-prefixed frames over TCP, each carrying one message of typed values, and the
// key exchange and AES encryption of messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// A frame is a 4-byte little-endian length and that many bytes. Its first byte is the kind of
	/// message; an Encrypted frame holds nonce, tag and the AES-GCM cipher text of another frame's
	/// bytes.
	/// </summary>
	public static class WireCodec
	{
		public const byte Hello = 1;           // client to server: application name
		public const byte Request = 2;         // client to server: operation code, parameters
		public const byte Response = 3;        // server to client: operation code, return code, debug message, parameters
		public const byte Event = 4;           // server to client: event code, parameters
		public const byte KeyExchange = 5;     // both ways: an ECDH public key
		public const byte Encrypted = 6;       // both ways: another message, encrypted

		public const int MaxFrame = 1 << 20;

		const int NonceSize = 12;
		const int TagSize = 16;

		public class Message
		{
			public byte Kind;
			public byte Code;
			public short ReturnCode;
			public string Text;                 // the application name of a Hello, the debug message of a Response
			public byte[] Key;                  // the public key of a KeyExchange
			public Dictionary<byte, object> Parameters;
			public bool WasEncrypted;           // set by Decode
		}

		// value type tags
		const byte TNull = 0, TByte = 1, TBool = 2, TShort = 3, TInt = 4, TLong = 5, TFloat = 6,
			TDouble = 7, TString = 8, TStringArray = 9, TIntArray = 10, TByteArray = 11, TDictionary = 12;

		#region frames

		public static void WriteFrame(Stream stream, byte[] payload)
		{
			byte[] frame = new byte[4 + payload.Length];
			BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), payload.Length);
			if (!BitConverter.IsLittleEndian) Array.Reverse(frame, 0, 4);
			Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
			stream.Write(frame, 0, frame.Length);
			stream.Flush();
		}

		/// <summary>
		/// Returns the next frame's bytes, or null when the stream ended cleanly between frames.
		/// </summary>
		public static byte[] ReadFrame(Stream stream)
		{
			byte[] head = new byte[4];
			if (!ReadFully(stream, head, true)) return null;
			if (!BitConverter.IsLittleEndian) Array.Reverse(head);
			int length = BitConverter.ToInt32(head, 0);
			if (length < 1 || length > MaxFrame) throw new InvalidDataException("bad frame length " + length);
			byte[] payload = new byte[length];
			ReadFully(stream, payload, false);
			return payload;
		}

		static bool ReadFully(Stream stream, byte[] buffer, bool endAllowed)
		{
			int read = 0;
			while (read < buffer.Length) {
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0) {
					if (read == 0 && endAllowed) return false;
					throw new EndOfStreamException("the link ended inside a frame");
				}
				read += n;
			}
			return true;
		}

		#endregion

		#region messages

		public static byte[] Encode(Message m)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
			w.Write(m.Kind);
			switch (m.Kind) {
				case Hello:
					WriteValue(w, m.Text);
					break;
				case Request:
				case Event:
					w.Write(m.Code);
					WriteValue(w, m.Parameters);
					break;
				case Response:
					w.Write(m.Code);
					w.Write(m.ReturnCode);
					WriteValue(w, m.Text);
					WriteValue(w, m.Parameters);
					break;
				case KeyExchange:
					WriteValue(w, m.Key);
					break;
				default:
					throw new ArgumentException("unknown message kind " + m.Kind);
			}
			w.Flush();
			return ms.ToArray();
		}

		/// <summary>
		/// Decodes a frame. An Encrypted frame is opened with key first; without a key it is refused.
		/// </summary>
		public static Message Decode(byte[] payload, byte[] key)
		{
			bool encrypted = payload.Length > 0 && payload[0] == Encrypted;
			if (encrypted) {
				if (key == null) throw new InvalidDataException("an encrypted message came before the key exchange");
				payload = Open(key, payload);
			}

			BinaryReader r = new BinaryReader(new MemoryStream(payload), Encoding.UTF8);
			Message m = new Message();
			m.WasEncrypted = encrypted;
			m.Kind = r.ReadByte();
			switch (m.Kind) {
				case Hello:
					m.Text = (string)ReadValue(r);
					break;
				case Request:
				case Event:
					m.Code = r.ReadByte();
					m.Parameters = (Dictionary<byte, object>)ReadValue(r);
					break;
				case Response:
					m.Code = r.ReadByte();
					m.ReturnCode = r.ReadInt16();
					m.Text = (string)ReadValue(r);
					m.Parameters = (Dictionary<byte, object>)ReadValue(r);
					break;
				case KeyExchange:
					m.Key = (byte[])ReadValue(r);
					break;
				default:
					throw new InvalidDataException("unknown message kind " + m.Kind);
			}
			if (m.Parameters == null) m.Parameters = new Dictionary<byte, object>();
			return m;
		}

		#endregion

		#region values

		public static void WriteValue(BinaryWriter w, object value)
		{
			if (value == null) { w.Write(TNull); return; }
			switch (value) {
				case byte v: w.Write(TByte); w.Write(v); break;
				case bool v: w.Write(TBool); w.Write(v); break;
				case short v: w.Write(TShort); w.Write(v); break;
				case int v: w.Write(TInt); w.Write(v); break;
				case long v: w.Write(TLong); w.Write(v); break;
				case float v: w.Write(TFloat); w.Write(v); break;
				case double v: w.Write(TDouble); w.Write(v); break;
				case string v: w.Write(TString); WriteString(w, v); break;
				case string[] v:
					w.Write(TStringArray);
					w.Write(v.Length);
					foreach (string s in v) WriteString(w, s);
					break;
				case int[] v:
					w.Write(TIntArray);
					w.Write(v.Length);
					foreach (int i in v) w.Write(i);
					break;
				case byte[] v:
					w.Write(TByteArray);
					w.Write(v.Length);
					w.Write(v);
					break;
				case Dictionary<byte, object> v:
					w.Write(TDictionary);
					w.Write(v.Count);
					foreach (KeyValuePair<byte, object> kv in v) {
						w.Write(kv.Key);
						WriteValue(w, kv.Value);
					}
					break;
				default:
					throw new ArgumentException("cannot send a value of type " + value.GetType());
			}
		}

		public static object ReadValue(BinaryReader r)
		{
			byte type = r.ReadByte();
			switch (type) {
				case TNull: return null;
				case TByte: return r.ReadByte();
				case TBool: return r.ReadBoolean();
				case TShort: return r.ReadInt16();
				case TInt: return r.ReadInt32();
				case TLong: return r.ReadInt64();
				case TFloat: return r.ReadSingle();
				case TDouble: return r.ReadDouble();
				case TString: return ReadString(r);
				case TStringArray: {
					string[] a = new string[ReadCount(r)];
					for (int i = 0; i < a.Length; i++) a[i] = ReadString(r);
					return a;
				}
				case TIntArray: {
					int[] a = new int[ReadCount(r)];
					for (int i = 0; i < a.Length; i++) a[i] = r.ReadInt32();
					return a;
				}
				case TByteArray:
					return r.ReadBytes(ReadCount(r));
				case TDictionary: {
					int n = ReadCount(r);
					Dictionary<byte, object> d = new Dictionary<byte, object>();
					for (int i = 0; i < n; i++) {
						byte k = r.ReadByte();
						d[k] = ReadValue(r);
					}
					return d;
				}
				default:
					throw new InvalidDataException("unknown value type " + type);
			}
		}

		static void WriteString(BinaryWriter w, string s)
		{
			if (s == null) { w.Write(-1); return; }
			byte[] b = Encoding.UTF8.GetBytes(s);
			w.Write(b.Length);
			w.Write(b);
		}

		static string ReadString(BinaryReader r)
		{
			int n = r.ReadInt32();
			if (n == -1) return null;
			if (n < 0 || n > MaxFrame) throw new InvalidDataException("bad string length " + n);
			return Encoding.UTF8.GetString(r.ReadBytes(n));
		}

		static int ReadCount(BinaryReader r)
		{
			int n = r.ReadInt32();
			if (n < 0 || n > MaxFrame) throw new InvalidDataException("bad count " + n);
			return n;
		}

		#endregion

		#region encryption

		/// <summary>
		/// A new ECDH key pair on P-256; its public key travels in a KeyExchange message.
		/// </summary>
		public static ECDiffieHellman NewKeyPair()
		{
			return ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
		}

		public static byte[] PublicKey(ECDiffieHellman own)
		{
			return own.PublicKey.ExportSubjectPublicKeyInfo();
		}

		/// <summary>
		/// The 256-bit AES key both sides derive from their own key pair and the other's public key.
		/// </summary>
		public static byte[] DeriveKey(ECDiffieHellman own, byte[] otherPublicKey)
		{
			using (ECDiffieHellman other = ECDiffieHellman.Create()) {
				other.ImportSubjectPublicKeyInfo(otherPublicKey, out _);
				return own.DeriveKeyFromHash(other.PublicKey, HashAlgorithmName.SHA256);
			}
		}

		/// <summary>
		/// Wraps a message's bytes into an Encrypted frame: kind, nonce, tag, cipher text.
		/// </summary>
		public static byte[] Seal(byte[] key, byte[] plain)
		{
			byte[] sealedFrame = new byte[1 + NonceSize + TagSize + plain.Length];
			sealedFrame[0] = Encrypted;
			Span<byte> nonce = new Span<byte>(sealedFrame, 1, NonceSize);
			RandomNumberGenerator.Fill(nonce);
			using (AesGcm aes = new AesGcm(key, TagSize)) {
				aes.Encrypt(nonce, plain,
					new Span<byte>(sealedFrame, 1 + NonceSize + TagSize, plain.Length),
					new Span<byte>(sealedFrame, 1 + NonceSize, TagSize));
			}
			return sealedFrame;
		}

		static byte[] Open(byte[] key, byte[] sealedFrame)
		{
			int length = sealedFrame.Length - 1 - NonceSize - TagSize;
			if (length < 1) throw new InvalidDataException("encrypted message too short");
			byte[] plain = new byte[length];
			using (AesGcm aes = new AesGcm(key, TagSize)) {
				// Throws when the key is wrong or the bytes were changed.
				aes.Decrypt(new ReadOnlySpan<byte>(sealedFrame, 1, NonceSize),
					new ReadOnlySpan<byte>(sealedFrame, 1 + NonceSize + TagSize, length),
					new ReadOnlySpan<byte>(sealedFrame, 1 + NonceSize, TagSize),
					plain);
			}
			return plain;
		}

		#endregion
	}
}
