using System;
using PriteDor.Model;
using PriteDor.Utils;

namespace PriteDor.Data.Model
{
    /// <summary>
    /// A stored token row. The fields shown by TokenInfo are properties so bindings can read them.
    /// </summary>
    public class TToken
    {
        public int id;
        public string tokenId;
        public string uid;
        public int renewalPeriod = Config.RENEW_PERIOD;
        public bool canRevoke;
        public long validFrom;
        public long validTo;

        public string certUid { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string country { get; set; }
        public string org { get; set; }
        public string iCountry { get; set; }
        public string iOrg { get; set; }
        public string iOrgUnit { get; set; }
        public string iName { get; set; }

        public DateTime ValidFrom => validFrom.ToDateTime();
        public DateTime ValidTo => validTo.ToDateTime();

        /// <summary>
        /// Resource key of the validity colour: expired, due for renewal within renewalPeriod days,
        /// or valid.
        /// </summary>
        public string validity;

        public void CalculateValidity()
        {
            var now = DateTime.Now;
            if (ValidTo <= now)
                validity = "TokenExpired";
            else if (ValidTo <= now.AddDays(renewalPeriod))
                validity = "TokenRenew";
            else
                validity = "TokenValid";
        }

        public TokenLI ToTokenLI()
        {
            return new TokenLI
            {
                Id = id,
                Uid = uid,
                Name = name,
                ValidTo = ValidTo,
                ValidityColor = validity.ToColor()
            };
        }
    }
}
