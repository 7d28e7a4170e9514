/*
 * Central constants: socket timeout, fallback resolvers, CSR parameters, capability and protocol
 * strings, and the data keys NotificationHelper reads.
 */
namespace PriteDor.SDK.Util
{
    internal static class Config
    {
        internal const int SOC_TIMEOUT = 10;
        /// <summary>
        /// Public resolver addresses, tried after the network's own; the setting
        /// PRITEDOR_DNS_FALLBACK puts another resolver in their place.
        /// </summary>
        internal static readonly string DNS_GOOGLE = System.Environment.GetEnvironmentVariable("PRITEDOR_DNS_FALLBACK") ?? "8.8.8.8";
        /// <summary>
        /// Reads the same variable as DNS_GOOGLE, so once it is set both fields hold that one
        /// value; each is read once, when the class is first initialized.
        /// </summary>
        internal static readonly string DNS_CLOUDFLARE = System.Environment.GetEnvironmentVariable("PRITEDOR_DNS_FALLBACK") ?? "1.1.1.1";
        internal const string CSR_PK_SIZE = "2048";
        internal const string SERVICE_IRP = "irp";
        internal const string PROTOCOL_TCP = "tcp";
        internal const string CAPABILITY_TLS = "TLS";
        internal const string CAPABILITY_SCA = "SCA";
        internal const string CAPABILITY_UPA = "UPA";
        internal const string CAPABILITY_KEYESCROW = "KEYESCROW";
        internal const string CAPABILITY_KEYRECOVERY = "KEYRECOVERY";
        internal const string TAG_OFFLINE_AUTH = "OAuth";
        internal const string IRP_LEGACY_VERSION = "1.0";
        internal const string CSR_CERT_TYPE = "End-Entity Client";
        internal const string CSR_ALGORITHM = "RSA/SHA256";
        /// <summary>
        /// Has no zone designator; T is not a .NET format specifier and is copied literally.
        /// </summary>
        internal const string CERT_DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";
        /// <summary>
        /// Data keys that NotificationHelper.ParseNotification looks up; peace supplies
        /// EncryptedDenyUrl.
        /// </summary>
        internal const string NOTIF_USERID = "userid";
        internal const string NOTIF_VALUE = "value";
        internal const string NOTIF_CHALLENGE = "challenge";
        internal const string NOTIF_PEACE = "peace";
        internal const string NOTIF_HOST = "host";
    }
}
