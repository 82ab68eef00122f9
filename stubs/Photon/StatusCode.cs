// Stand-in for the Photon client library's StatusCode: the changes of a peer's link that it
// hands to its listener from Service().
namespace ExitGames.Client.Photon
{
	public enum StatusCode
	{
		/// <summary>The link is up.</summary>
		Connect,
		/// <summary>The link was closed because Disconnect() asked for it.</summary>
		Disconnect,
		/// <summary>The link was lost: the server closed it or it broke.</summary>
		DisconnectByServer,
		/// <summary>Connect() could not reach the server; the peer is disconnected again.</summary>
		ExceptionOnConnect,
		EncryptionEstablished,
		EncryptionFailedToEstablish
	}
}
