/*
 * Byte codes for client operations, numbered 1 to 28 with no gaps. The last block only adds
 * aliases, so EndCombatPhase and EndHarvestPhase both send 23, the same byte as GameNextPhase.
 */
namespace Battlemass.Common
{
    public enum OperationCode : byte
    {
        None = 0,
        Connect = 1,
        Disconnected = 2,
        CheckVersion = 3,
        EstablishEncryption = 4,
        Register = 5,
        Login = 6,
        News = 7,
        ChangePw = 8,
        RecoverPw = 9,
        JoinChatRoom = 10,
        JoinPrivateChatRoom = 11,
        LeaveChatRoom = 12,
        ChatMessage = 13,
        GetMatchList = 14,
        CreateChallenge = 15,
        RemoveMatch = 16,
        RequestDraw = 17,
        ConfirmDraw = 18,
        JoinGameRoom = 19,
        LeaveGameRoom = 20,
        DownloadMatch = 21,
        GameEndTurn = 22,
        GameNextPhase = 23,
        GameBuildCommand = 24,
        GameHarvestCommand = 25,
        GameMoveCommand = 26,
        GameAttackCommand = 27,
        GameCarrierCommand = 28,
        // Names the game's callers use for the codes above
        EndCombatPhase = GameNextPhase, EndHarvestPhase = GameNextPhase, EndTurn = GameEndTurn,
        /// <summary>
        /// Ending a game as a draw sends RequestDraw (17), and ending it as a loss sends
        /// RemoveMatch (16).
        /// </summary>
        EndGameDraw = RequestDraw, EndGameLoss = RemoveMatch
    }
}
