/*
 * Carries a push notification's fields and converts them for the presentation layer;
 * ChallengeInformation is a separate plain holder for challenge details.
 */
using Newtonsoft.Json;
using PriteDor.Presentation.Model;
using PriteDor.SDK.Util;

namespace PriteDor.SDK.Model
{
    public class NotificationItem
    {
        public string Title;
        public string Body;
        public string Uid;
        public string Challenge;
        public string EncryptedDenyUrl;
        public string Value;
        public string ResponseHost;

        /// <summary>
        /// Copies every field, with Body becoming Description, and parses Value as an ExtraPayload
        /// JSON object only when it is non-empty, else ExtraInfo is null; malformed JSON throws,
        /// and then no item is returned.
        /// </summary>
        internal AuthRequestItem ToAuthItem() {
            var info = Value.IsNotNullNorEmpty() ? JsonConvert.DeserializeObject<ExtraPayload>(Value) : null;
            return new AuthRequestItem()
            {
                Title = this.Title,
                Description = this.Body,
                Uid = this.Uid,
                EncryptedDenyUrl = this.EncryptedDenyUrl,
                Value = this.Value,
                ResponseHost = this.ResponseHost,
                Challenge = this.Challenge,
                ExtraInfo = info
            };
        }
    }

    public class ChallengeInformation {
        public string Title;
        public string Description;
        public string Uid;
        public string TokenId;
        public string ExtraTitle;
        public string ExtraValue;
        /// <summary>
        /// Defaults to DateTime.MinValue when never assigned.
        /// </summary>
        public System.DateTime RequestedDate;
    }
}
