/*
 * Values of the top flags bit: clear for a query, set for a response.
 */
using System;

namespace DnDns.Enums
{
    [Flags]
    public enum QueryResponse : ushort
    {
        Query = 0x000,

        Response = 0x8000
    }
}
