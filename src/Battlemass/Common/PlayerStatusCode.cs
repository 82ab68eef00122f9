/*
 * Byte player states; Connected is 0, so an unset status reads Connected.
 */
namespace Battlemass.Common
{
    public enum PlayerStatusCode : byte
    {
        Connected = 0,
        Online = 1,
        InGame = 2,
        Error = 3,
    }
}
