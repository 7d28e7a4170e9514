/*
 * Turns a push notification's title, body and string data map into a NotificationItem, reading
 * five data fields under key names fixed in Config.
 */
using System.Collections.Generic;
using PriteDor.SDK.Model;
using PriteDor.SDK.Util;

namespace PriteDor.SDK.Helper
{
    public static class NotificationHelper
    {
        /// <summary>
        /// Each field is read under its Config constant; the key named peace fills
        /// EncryptedDenyUrl.
        /// </summary>
        public static NotificationItem ParseNotification(string title, string body, IDictionary<string, string> dict) {
            return new NotificationItem()
            {
                Title = title,
                Body = body,
                Uid = dict.GetValue(Config.NOTIF_USERID),
                EncryptedDenyUrl = dict.GetValue(Config.NOTIF_PEACE),
                Value = dict.GetValue(Config.NOTIF_VALUE),
                ResponseHost = dict.GetValue(Config.NOTIF_HOST),
                Challenge = dict.GetValue(Config.NOTIF_CHALLENGE)
            };
        }
    }
}
