// Stand-in for the Photon client library's PeerStateValue: where a peer's link stands.
namespace ExitGames.Client.Photon
{
	public enum PeerStateValue : byte
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2
	}
}
