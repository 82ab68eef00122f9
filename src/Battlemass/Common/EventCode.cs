/*
 * Byte codes for server events, split into chat events (1–6) and game events (7–20). Every member
 * has its own value, so a received byte maps back to exactly one name.
 */
namespace Battlemass.Common
{
    public enum EventCode : byte
    {
        /// <summary>
        /// None is 0, which is also the value of an unset EventCode.
        /// </summary>
        None = 0,
        // Chat events
        JoinedChatRoom = 1,
        ForceJoinPrivateChatRoom = 2,
        LeftChatRoom = 3,
        ChatMessage = 4,
        Challenge = 5,
        ChallengeAccepted = 6,
        // Game events 
        NotifyTurnChange = 7,
        NotifyMatchRemoved = 8,
        RequestDraw = 9,
        ConfirmDraw = 10,
        UpdateStatusScore = 11,
        JoinedGameRoom = 12,
        LeftGameRoom = 13,
        GameEndTurn = 14,
        GameNextPhase = 15,
        GameBuildCommand = 16,
        GameHarvestCommand = 17,
        GameMoveCommand = 18,
        GameAttackCommand = 19,
        GameCarrierCommand = 20,
    }
}
