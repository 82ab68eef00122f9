// Stand-in for the Photon client library's IPhotonPeerListener: what a PhotonPeer hands the
// game from Service(), on the game's thread.
namespace ExitGames.Client.Photon
{
	public interface IPhotonPeerListener
	{
		void DebugReturn(string message);
		void OnOperationResponse(OperationResponse operationResponse);
		void OnStatusChanged(StatusCode statusCode);
		void OnEvent(EventData eventData);
	}
}
