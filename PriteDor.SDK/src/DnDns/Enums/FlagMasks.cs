/*
 * Masks that pick each field out of the 16-bit DNS header flags word.
 */
namespace DnDns.Enums
{
    internal enum FlagMasks : ushort
    {
        QueryResponseMask = 0x8000,

        OpCodeMask = 0x7800,

        NsFlagMask = 0x7F0,

        RCodeMask = 0xF
    }
}
