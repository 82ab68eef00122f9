using UnityEngine;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Battlemass.Common;

/// <summary>
/// The game's one link to the game server. It lives on its own object that survives scene loads
/// and services the peer every frame. Replies and events go to every subscriber; connecting, the
/// encryption and the end of the link arrive as the replies Connect, EstablishEncryption and
/// Disconnected, with ReturnCode OK or ERROR.
/// </summary>
public class PhotonClient : MonoBehaviour, IPhotonPeerListener {

	public delegate void OnResponse(OperationCode op, ReturnCode code, Dictionary<byte, object> res);
	public delegate void OnEvent(EventCode ev, Dictionary<byte, object> res);

	/// <summary>
	/// "host:port" of the game server.
	/// </summary>
	public static string ServerAddress = "127.0.0.1:5055";

	const string APPLICATION = "GameServer";

	class Subscriber {
		public OnResponse response;
		public OnEvent evt;
	}

	static PhotonClient instance;

	PhotonPeer peer;
	List<Subscriber> subscribers = new List<Subscriber>();
	// Connect was asked while the link was already up: answered on the next Update.
	bool connectedAgain;

	public static PhotonClient Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("PhotonClient");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<PhotonClient>();
			}
			return instance;
		}
	}

	public bool Connected {
		get { return peer != null && peer.PeerState == PeerStateValue.Connected; }
	}

	void Awake() {
		peer = new PhotonPeer(this);
	}

	void Update() {
		peer.Service();
		if (connectedAgain) {
			connectedAgain = false;
			HandResponse(OperationCode.Connect, ReturnCode.OK, new Dictionary<byte, object>());
		}
	}

	void OnDestroy() {
		if (peer != null) {
			peer.Disconnect();
		}
		if (instance == this) {
			instance = null;
		}
	}

	#region CALLS

	/// <summary>
	/// Connects to ServerAddress. A link that is already up is answered with Connect OK at once.
	/// </summary>
	public void Connect() {
		if (peer.PeerState == PeerStateValue.Connected) {
			connectedAgain = true;
		}
		else if (peer.PeerState == PeerStateValue.Disconnected) {
			peer.Connect(ServerAddress, APPLICATION);
		}
	}

	public void Disconnect() {
		peer.Disconnect();
	}

	public void EstablishEncryption() {
		if (!peer.EstablishEncryption()) {
			HandResponse(OperationCode.EstablishEncryption, ReturnCode.ERROR, new Dictionary<byte, object>());
		}
	}

	public bool Send(OperationCode op) {
		return Send(op, ChannelCode.System, null, false);
	}

	public bool Send(OperationCode op, ChannelCode channel, Dictionary<byte, object> parameters) {
		return Send(op, channel, parameters, false);
	}

	/// <summary>
	/// False when it could not be sent: no link, or encrypt before EstablishEncryption is done.
	/// </summary>
	public bool Send(OperationCode op, ChannelCode channel, Dictionary<byte, object> parameters, bool encrypt) {
		if (!peer.OpCustom((byte)op, parameters, true, (byte)channel, encrypt)) {
			Debug.LogError("PhotonClient: " + op + " was not sent.");
			return false;
		}
		return true;
	}

	public bool SendChat(string room, string text) {
		return Send(OperationCode.ChatMessage, ChannelCode.Chat, new Dictionary<byte, object>() {
			{ ParameterCode.RoomName, room },
			{ ParameterCode.Message, text }
		});
	}

	public void Subscribe(OnResponse response, OnEvent evt) {
		if (Find(response, evt) != null) return;
		Subscriber s = new Subscriber();
		s.response = response;
		s.evt = evt;
		subscribers.Add(s);
	}

	public void Unsubscribe(OnResponse response, OnEvent evt) {
		Subscriber s = Find(response, evt);
		if (s != null) {
			subscribers.Remove(s);
		}
	}

	Subscriber Find(OnResponse response, OnEvent evt) {
		foreach (Subscriber s in subscribers) {
			if (s.response == response && s.evt == evt) return s;
		}
		return null;
	}

	#endregion

	#region HANDING ON

	// The listener's methods are implemented explicitly: the name OnEvent is the delegate's.

	/// <summary>
	/// Each subscriber at the time of the call gets the reply, unless it left meanwhile; one that
	/// throws is logged and the others still get it.
	/// </summary>
	void HandOn(Action<Subscriber> call, string what) {
		foreach (Subscriber s in subscribers.ToArray()) {
			if (!subscribers.Contains(s)) continue;
			try {
				call(s);
			}
			catch (Exception e) {
				Debug.LogError("PhotonClient: handler of " + what + " failed: " + e);
			}
		}
	}

	void HandResponse(OperationCode op, ReturnCode code, Dictionary<byte, object> res) {
		HandOn(s => { if (s.response != null) s.response(op, code, res); }, op.ToString());
	}

	void HandEvent(EventCode ev, Dictionary<byte, object> res) {
		HandOn(s => { if (s.evt != null) s.evt(ev, res); }, "event " + ev);
	}

	void IPhotonPeerListener.DebugReturn(string message) {
		Debug.Log("PhotonClient: " + message);
	}

	void IPhotonPeerListener.OnOperationResponse(OperationResponse response) {
		HandResponse((OperationCode)response.OperationCode, (ReturnCode)response.ReturnCode, response.Parameters);
	}

	void IPhotonPeerListener.OnEvent(EventData eventData) {
		HandEvent((EventCode)eventData.Code, eventData.Parameters);
	}

	void IPhotonPeerListener.OnStatusChanged(StatusCode statusCode) {
		switch (statusCode) {
			case StatusCode.Connect:
				HandResponse(OperationCode.Connect, ReturnCode.OK, new Dictionary<byte, object>());
				break;
			case StatusCode.ExceptionOnConnect:
				HandResponse(OperationCode.Connect, ReturnCode.ERROR, new Dictionary<byte, object>());
				HandResponse(OperationCode.Disconnected, ReturnCode.ERROR, new Dictionary<byte, object>());
				break;
			case StatusCode.Disconnect:
				// asked for by Disconnect()
				HandResponse(OperationCode.Disconnected, ReturnCode.OK, new Dictionary<byte, object>());
				break;
			case StatusCode.DisconnectByServer:
				HandResponse(OperationCode.Disconnected, ReturnCode.ERROR, new Dictionary<byte, object>());
				break;
			case StatusCode.EncryptionEstablished:
				HandResponse(OperationCode.EstablishEncryption, ReturnCode.OK, new Dictionary<byte, object>());
				break;
			case StatusCode.EncryptionFailedToEstablish:
				HandResponse(OperationCode.EstablishEncryption, ReturnCode.ERROR, new Dictionary<byte, object>());
				break;
		}
	}

	#endregion
}
