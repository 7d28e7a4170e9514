/*
 * Well-known DNS port, typed for TCP connections.
 */
namespace DnDns.Enums
{
    public enum TcpServices : short
    {
        Domain = 53
    }
}
