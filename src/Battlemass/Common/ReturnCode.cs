/*
 * Result codes stored as a short; SUCCESS and Ok are aliases of OK (0).
 */
namespace Battlemass.Common
{
    public enum ReturnCode : short
    {
        OK = 0,
        ERROR = 1,
        UNKNOWN = 2,
        SUCCESS = OK, Ok = OK
    }
}
