/*
 * Byte channel ids: System and Game both equal 0, and Chat is 1.
 */
namespace Battlemass.Common
{
    public enum ChannelCode : byte
    {
        System = 0,
        Game = 0,
        Chat = 1,
        Default = System, Server = System, Match = Game, Reliable = Game
    }
}
