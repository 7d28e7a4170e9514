/*
 * Single-method hook that takes a DNS query request and returns a secured one.
 */
using DnDns.Query;

namespace DnDns.Security
{
    public interface IMessageSecurityProvider
    {
        DnsQueryRequest SecureMessage(DnsQueryRequest dnsQueryRequest);
    }
}
