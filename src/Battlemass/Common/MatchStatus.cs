/*
 * Byte match states; Offered is only another name for Challenge (0).
 */
namespace Battlemass.Common
{
    public enum MatchStatus : byte
    {
        Challenge = 0,
        Accepted = 1,
        Draw = 2,
        WinnerPlayer1 = 3,
        WinnerPlayer2 = 4,
        Corrupt = 5,
        BeingDeleted = 6,
        Offered = Challenge
    }
}
