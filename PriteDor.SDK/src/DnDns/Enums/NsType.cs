// Replaces the missing part of the DnDns library: the record type codes.
namespace DnDns.Enums
{
    /// <summary>
    /// Record types as carried in the 16-bit TYPE field of questions and records. Codes not named
    /// here still fit the ushort backing.
    /// </summary>
    public enum NsType : ushort
    {
        INVALID = 0,
        A = 1,
        NS = 2,
        CNAME = 5,
        SOA = 6,
        PTR = 12,
        MX = 15,
        TXT = 16,
        AAAA = 28,
        SRV = 33,
        OPT = 41,
        TSIG = 250,
        AXFR = 252,
        ANY = 255
    }
}
