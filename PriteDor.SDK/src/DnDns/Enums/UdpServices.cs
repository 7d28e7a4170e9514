/*
 * Well-known DNS port, typed for UDP datagrams.
 */
namespace DnDns.Enums
{
    public enum UdpServices : short
    {
        Domain = 53
    }
}
