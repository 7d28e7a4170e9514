// Stand-in for the rest of Mono.Android the app calls: Android.Net (Uri, ConnectivityManager with
// the network's DNS servers from PRITEDOR_DNS, or no network), Java.Net.InetAddress, Android.Widget.Toast and
// Android.Runtime (GeneratedEnumAttribute, ResourceIdManager).
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) => this.text = text;
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => text.IndexOf(':') is int i && i > 0 ? text.Substring(0, i) : null;
        public override string ToString() => text;
    }

    public class Network
    {
    }

    public class ConnectivityManager
    {
        /// <summary>Null when PRITEDOR_NETWORK=0 (no active network), as is then its link properties.</summary>
        public Network ActiveNetwork => Environment.GetEnvironmentVariable("PRITEDOR_NETWORK") == "0" ? null : new Network();

        public LinkProperties GetLinkProperties(Network network)
        {
            if (network == null) return null;
            var dns = Environment.GetEnvironmentVariable("PRITEDOR_DNS");
            if (string.IsNullOrWhiteSpace(dns)) dns = "127.0.0.1";
            return new LinkProperties(dns.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)
                .Select(s => new Java.Net.InetAddress(s)).ToList());
        }
    }

    public class LinkProperties
    {
        internal LinkProperties(IList<Java.Net.InetAddress> dns) => DnsServers = dns;
        public IList<Java.Net.InetAddress> DnsServers { get; }
    }
}

namespace Java.Net
{
    public class InetAddress
    {
        internal InetAddress(string address) => HostAddress = address;
        public string HostAddress { get; }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string text;
        Toast(string text) => this.text = text;
        /// <summary>
        /// The context and duration are ignored, and Show records the text with Handset instead of
        /// drawing a toast as Android does.
        /// </summary>
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Handset.Record("toast " + text);
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
