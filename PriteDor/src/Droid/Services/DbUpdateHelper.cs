/*
 * Builds the list of SQL statements that bring the database up from a given version. They are read
 * line by line from the files in the sql assets folder that come after that version's file, in
 * DbQueryFileSorter order.
 */
using System.Collections.Generic;
using PriteDor.Service;
using PriteDor.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(PriteDor.Droid.Services.DbUpdateHelper))]

namespace PriteDor.Droid.Services
{
    public class DbUpdateHelper : IDbUpdateHelper
    {
        private static readonly string DIR_SQL = "sql";

        public DbUpdateHelper()
        {
        }

        public List<string> GetUpdateQueries(int version)
        {
            List<string> updateQueries = new List<string>();
            var assets = Android.App.Application.Context.Assets;
            List<string> fileList = new List<string>(assets.List(DIR_SQL));
            fileList.Sort(new DbQueryFileSorter());
            // A version of -1, or a version with no matching file (IndexOf gives -1, plus 1 is 0),
            // starts at the first file, so every file runs. With files sorted as 1.sql, 2.sql,
            // 3.sql, version 2 starts at 3.sql.
            var current = version == -1 ? 0 : fileList.IndexOf($"{version}.sql") + 1;
            while (current < fileList.Count) {
                var file = fileList[current];
                using (System.IO.StreamReader sr = new System.IO.StreamReader(assets.Open(DIR_SQL + "/" + file))) {
                    string line;
                    while ((line = sr.ReadLine()) != null) {
                        // Each line is added as its own statement, so a statement must fit on one
                        // line.
                        updateQueries.Add(line);
                    }
                }
                current++;
            }
            return updateQueries;
        }
    }
}
