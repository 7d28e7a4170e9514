/*
 * Comparers that sort certificate names newest first by an embedded date, and table data files
 * numerically.
 */
using System;
using System.Collections.Generic;

namespace PriteDor.Utils
{
    public class Pkcs12NameComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // The date is the segment after the first '|'; a name without a '|' throws.
            var xDate = DateTime.ParseExact(x.Split('|')?[1], Config.CERT_DATE_FORMAT, provider: null);
            var yDate = DateTime.ParseExact(y.Split('|')?[1], Config.CERT_DATE_FORMAT, provider: null);

            return yDate.CompareTo(xDate);
        }
    }

    public class DbQueryFileSorter : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // tabledata file name format: {index}.json
            // eg: 1.json

            int.TryParse(x.Split(".")[0], out int i);
            // A prefix that does not parse counts as 0, and "2.json" sorts before "10.json".
            int.TryParse(y.Split(".")[0], out int j);
            return i.CompareTo(j);
        }
    }
}
