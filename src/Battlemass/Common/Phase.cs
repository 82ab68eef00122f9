/*
 * Turn phases as bytes; Combat is 0, so an unset Phase reads Combat.
 */
namespace Battlemass.Common
{
    public enum Phase : byte
    {
        Combat = 0,
        Harvest = 1,
        Build = 2
    }
}
