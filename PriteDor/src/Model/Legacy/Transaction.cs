/*
 * Holds a transaction notification's text fields and a JSON payload in value, which ParseExtra
 * turns into an Extra with payee, amount and time.
 */
using System;
using Newtonsoft.Json;

namespace PriteDor.Model.Legacy
{
    public class Transaction
    {
        // notification section
        public string title;
        public string body;
        public string date;
        public string time;
        
        public string badge;	// approved or rejected

        // extra section
        public string value;
        public string extraValue;

        public bool IsApproved()
        {
            // Case-insensitive substring test: "allowed" and "Not allowed" both give true, and a
            // null badge gives false.
            return badge?.ToUpper().Contains("ALLOWED") ?? false;
        }
        
        public Extra ParseExtra()
        {
            return JsonConvert.DeserializeObject<Extra>(value);
        }
    }

    public class Extra
    {
        public string payee;
        public string amount;
        public string time;
        
        public DateTime GetTime()
        {
            // Parses with the current culture.
            return DateTime.Parse(time);
        }
    }
}
