/*
 * Constants shared across the app: link schemes and store, legal and registration addresses,
 * certificate name prefixes, theme names, preference keys, network and capability names, date
 * formats and a renewal period.
 */
using PriteDor.Model;
using Xamarin.Forms;

namespace PriteDor.Utils
{
    internal static class Config
    {
        internal const string DATASCHEME_PRITEDOR = "pritedor";
        /// <summary>
        /// Scheme prefix of registration QR codes; it must match DATASCHEME_PRITEDOR.
        /// </summary>
        internal const string URI_PRITEDOR_QR_REG = "pritedor://";
        internal const string URI_APPSTORE = "itms-apps://itunes.apple.com/app/idAPP_STORE_ID?action=write-review";
        /// <summary>
        /// The market URI needs an installed store app. RatingHelper falls back to URL_PLAYSTORE
        /// when no app handles it, so both must name the same package.
        /// </summary>
        internal const string URI_PLAYSTORE = "market://details?id=com.lormetia.pritedor";
        internal const string URI_PASSCODE_SETTINGS = "App-Prefs:root=Settings";
        internal const string URL_PLAYSTORE = "https://play.google.com/store/apps/details?id=com.lormetia.pritedor";
        internal const string URL_MOBILE_REGISTRATION = "https://live.lormetia.example/dash";
        internal const string URL_TOS = "https://lormetia.example/terms-of-service/";
        internal const string URL_PRIVACY_POLICY = "https://lormetia.example/privacy-policy/";

        /// <summary>
        /// Attribute prefixes of a certificate's distinguished name, for example the O= in
        /// "O=Example, C=GB".
        /// </summary>
        public const string CERT_UID = "UID=";
        public const string CERT_ORG = "O=";
        public const string CERT_ORG_UNIT = "OU=";
        public const string CERT_COUNTRY = "C=";

        internal const string THEME_LIGHT = "Light";
        internal const string THEME_DARK = "Dark";

        /// <summary>
        /// Keys for values kept in preferences. The messaging service writes the refreshed push
        /// token under KEY_FIREBASE_TOKEN. Renaming a key leaves earlier stored values unread.
        /// </summary>
        internal const string KEY_THEME = "AppTheme";
        internal const string KEY_DB_VERSION = "DB_VERSION";
        internal const string KEY_FIREBASE_TOKEN = "FIREBASE_DEVICE_TOKEN";
        internal const string KEY_TOKENS_MIGRATED = "KEY_TOKENS_MIGRATED";

        internal const string TAG_OFFLINE_AUTH = "OAuth";

        /// <summary>
        /// Addresses of two public DNS resolvers.
        /// </summary>
        internal const string DNS_GOOGLE = "8.8.8.8";
        internal const string DNS_CLOUDFLARE = "1.1.1.1";
        internal const string IRP_SERVICE_NAME = "irp";
        internal const string CAPABILITY_TLS = "TLS";
        internal const string CAPABILITY_SCA = "SCA";
        internal const string CAPABILITY_UPA = "UPA";
        internal const string CAPABILITY_KEYESCROW = "KEYESCROW";
        internal const string CAPABILITY_KEYRECOVERY = "KEYRECOVERY";
        internal const string IRP_LEGACY_VERSION = "1.0";

        /// <summary>
        /// Custom .NET date format strings. "MMM" is the abbreviated month name for the current
        /// culture. CERT_DATE_FORMAT carries milliseconds but no time zone.
        /// </summary>
        internal const string VALIDITY_DISPLAY_FORMAT = "dd MMM yyyy";
        internal const string CERT_DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";
        internal const string DATE_FORMAT_WITHTIME = "dd MMM yyyy HH:mm:ss";

        internal const int RENEW_PERIOD = 30;
    }
}
