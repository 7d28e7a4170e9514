/*
 * DNS resource record classes; members without a value follow on from the one before, so INET is
 * 1, HS 4 and ANY 255.
 */
namespace DnDns.Enums
{
    public enum NsClass : byte
    {
        INVALID = 0,
        INET,
        CHAOS = 3,
        HS,
        NONE = 254,
        ANY
    }
}
