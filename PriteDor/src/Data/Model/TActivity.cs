/*
 * Keeps each activity's time as a long Unix timestamp, converting from DateTime in the full
 * constructor and back to DateTime when the row is turned into an ActivityLI for display.
 */
using System;
using PriteDor.Model;
using PriteDor.Utils;

namespace PriteDor.Data.Model
{
    /// <summary>
    /// A stored approval or denial of a request made to a token.
    /// </summary>
    public class TActivity
    {
        public int id;
        public int tokenId;
        public string title;
        public string msg;
        public long time;
        public ACTIVITY_TYPE type;
        public bool approved;
        public string extra;

        public TActivity()
        {
        }

        public TActivity(int tokenId, string title, string msg, DateTime time, ACTIVITY_TYPE type, bool approved, string extra)
        {
            // Neither constructor sets id, so a new record keeps id 0 until something assigns it.
            this.tokenId = tokenId;
            this.title = title;
            this.msg = msg;
            this.time = time.ToUnixTimestamp();
            this.type = type;
            this.approved = approved;
            this.extra = extra;
        }

        public ActivityLI ToActivityLI()
        {
            // The stored msg becomes the list item's SubTitle, and time is converted back to a
            // DateTime.
            return new ActivityLI
            {
                Id = id,
                Title = title,
                SubTitle = msg,
                ShowExtra = extra.IsNotNullNorEmpty(),
                Extra = extra,
                Approved = approved,
                ActDateTime = time.ToDateTime()
            };
        }
    }
}
