using System;
using Xamarin.Forms;

namespace PriteDor.Model
{
    /// <summary>
    /// A token as listed on the Tokens page and shown on TokenDetails.
    /// </summary>
    public class TokenLI
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public string Name { get; set; }
        public DateTime ValidTo { get; set; }
        public Color ValidityColor { get; set; }
    }
}
