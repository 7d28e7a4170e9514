/*
 * Finds server endpoints for a domain through its DNS SRV record. GetEndPointsForDomain asks each
 * DNS server in turn for the SRV name that BuildTarget forms. It turns the answers into IP
 * endpoints, resolving host names with the system resolver, and stops at the first record that
 * yields any endpoint.
 */
using DnDns.Enums;
using DnDns.Query;
using DnDns.Records;
using PriteDor.SDK.Util;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace PriteDor.SDK.Irp.Core
{
    internal class DnsManager
    {
        static readonly string TAG = "DnsManager";

        public List<IPEndPoint> GetEndPointsForDomain(String domain, List<String> dnsServers)
        {
            // The caller's list is extended in place: the two default servers go after any the
            // caller supplied, so they are asked last.
            if (dnsServers == null)
                dnsServers = new List<string>();
            //include defaults
            dnsServers.AddIfNotPresent(Config.DNS_GOOGLE);
            dnsServers.AddIfNotPresent(Config.DNS_CLOUDFLARE);

            string target = BuildTarget(domain, Config.SERVICE_IRP, Config.PROTOCOL_TCP);
            List<IPEndPoint> domainIpList = new List<IPEndPoint>();


            var dnsRequest = new DnsQueryRequest();
            foreach (var dnsServer in dnsServers)
            {
                try
                {
                    Log.D(TAG, "dns: " + dnsServer);

                    // Each server is queried over UDP; an error is logged by the catch below and
                    // the next server is tried.
                    DnsQueryResponse response = dnsRequest.Resolve(dnsServer, target, NsType.SRV, NsClass.INET, ProtocolType.Udp, null);

                    foreach (SrvRecord record in response.Answers)
                    {
                        record.ExIfNotNull((rec) =>
                        {
                            Log.D(TAG, "identified host: " + rec.HostName);
                            IPAddress ip;
                            // A record's host may already be an address; otherwise every address
                            // the system resolver returns for it is added with the record's port.
                            if (IPAddress.TryParse(rec.HostName, out ip))
                            {
                                Log.D(TAG, "valid ip");
                                domainIpList.AddIfNotPresent(new IPEndPoint(ip, rec.Port));
                            }
                            else
                            {
                                Log.D(TAG, "host is not an ip. getting ip address form dns");
                                IPAddress[] hostAddresses = System.Net.Dns.GetHostAddresses(rec.HostName);
                                foreach (IPAddress ipAddress in hostAddresses)
                                {
                                    domainIpList.AddIfNotPresent(new IPEndPoint(ipAddress, rec.Port));
                                }
                            }
                        });
                        // The check runs after each record, so the search ends at the first record
                        // that produced an endpoint and later records and servers are skipped; if
                        // nothing resolves, the empty list is returned.
                        if (domainIpList.IsNotNullNorEmpty())
                            return domainIpList;
                    }

                }
                catch (Exception e)
                {
                    Log.E(e);
                }
            }
            return domainIpList;
        }

        /// <summary>
        /// Service ABC, protocol TCP and domain example.com give _abc._tcp.example.com; only the
        /// service and protocol are lowercased.
        /// </summary>
        public string BuildTarget(String domain, String service, String protocol)
        {
            var sb = new System.Text.StringBuilder()
                .Append('_').Append(service.ToLower())
                .Append("._").Append(protocol.ToLower())
                .Append('.').Append(domain);
            return sb.ToString();
        }
    }
}
