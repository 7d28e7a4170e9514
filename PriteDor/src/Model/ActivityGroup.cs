/*
 * A list of activity items that share one date header string.
 */
using System.Collections.Generic;

namespace PriteDor.Model
{
    public class ActivityGroup : List<ActivityLI>
    {
        public string HeaderDate { get; set; }
    }
}
