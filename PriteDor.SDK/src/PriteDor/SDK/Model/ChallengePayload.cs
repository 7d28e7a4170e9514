/*
 * JSON model of a challenge whose ack template becomes the URL that reports approval.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PriteDor.SDK.Model
{
    /// <summary>
    /// OptIn means only members marked JsonProperty take part in JSON serialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ChallengePayload
    {
        [JsonProperty("transid")]
        public string transid { get; set; }

        [JsonProperty("userid")]
        public string userid { get; set; }

        [JsonProperty("secret")]
        public string secret { get; set; }

        [JsonProperty("digest")]
        public string digest { get; set; }

        [JsonProperty("ack")]
        public string ack { get; set; }

        public string GetSuccessCallbackUrl() {
            // Fills both placeholders, e.g. ack "cb/{secret}/{status}" with secret "k" gives
            // "cb/k/allow"; a null ack throws, and a null secret just removes its placeholder.
            return ack.Replace("{secret}", secret).Replace("{status}", "allow");
        }
    }
}
