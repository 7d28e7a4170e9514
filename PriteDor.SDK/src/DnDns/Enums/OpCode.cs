/*
 * DNS opcodes stored already shifted into bits 11 to 14 of the flags word.
 */
using System;

namespace DnDns.Enums
{
    [Flags]
    public enum OpCode : ushort
    {
        QUERY = 0x000,

        IQUERY = 0x800,

        STATUS = 0x1000
    }
}
