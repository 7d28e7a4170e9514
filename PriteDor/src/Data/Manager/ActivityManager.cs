/*
 * A single shared instance reads and writes activity rows. Each method opens its own connection
 * through DBSupport.Open, so the schema is updated before any SQL runs, and disposes it before
 * returning. Only the table name is joined into the SQL text; every value is bound as a parameter.
 * Rows are linked to a token by an int tokenId.
 */
using System.Collections.Generic;
using Mono.Data.Sqlite;
using PriteDor.Data.Model;
using PriteDor.Utils;

namespace PriteDor.Data.Manager
{
    /// <summary>
    /// Reads and writes the activity table.
    /// </summary>
    public class ActivityManager
    {
        public static readonly ActivityManager Instance = new ActivityManager();

        private ActivityManager()
        {
        }

        /// <summary>
        /// With replace set, a conflicting row is overwritten instead of failing.
        /// </summary>
        public void AddAct(TActivity a, bool replace)
        {
            using (var conn = DBSupport.INSTANCE.Open())
            using (var cmd = conn.CreateCommand())
            {
                // The id column is not written, so the database supplies it. Without replace, a
                // row that breaks a constraint of the table makes ExecuteNonQuery throw.
                cmd.CommandText = (replace ? "INSERT OR REPLACE" : "INSERT") + " INTO " + DbConfig.TABLE_ACTIVITY +
                    " (tokenId, title, msg, time, type, approved, extra) VALUES (@tokenId, @title, @msg, @time, @type, @approved, @extra)";
                cmd.Parameters.AddWithValue("@tokenId", a.tokenId);
                cmd.Parameters.AddWithValue("@title", a.title);
                cmd.Parameters.AddWithValue("@msg", a.msg);
                cmd.Parameters.AddWithValue("@time", a.time);
                // The enum is stored as its integer and cast back when read, so renumbering
                // ACTIVITY_TYPE would change the meaning of rows already saved.
                cmd.Parameters.AddWithValue("@type", (int)a.type);
                cmd.Parameters.AddWithValue("@approved", a.approved);
                cmd.Parameters.AddWithValue("@extra", a.extra);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes every activity row whose tokenId equals the argument. Deleting none is not an
        /// error.
        /// </summary>
        public void RemoveActivitiesForToken(int tokenId)
        {
            using (var conn = DBSupport.INSTANCE.Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + DbConfig.TABLE_ACTIVITY + " WHERE tokenId = @tokenId";
                cmd.Parameters.AddWithValue("@tokenId", tokenId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Newest first, the order GroupActivities needs.
        /// </summary>
        public List<TActivity> GetActivitiesForToken(int tokenId)
        {
            var acts = new List<TActivity>();
            using (var conn = DBSupport.INSTANCE.Open())
            using (var cmd = conn.CreateCommand())
            {
                // id DESC breaks ties between rows with the same time, so the order of equal times
                // is fixed rather than left to SQLite.
                cmd.CommandText = "SELECT id, tokenId, title, msg, time, type, approved, extra FROM " + DbConfig.TABLE_ACTIVITY +
                    " WHERE tokenId = @tokenId ORDER BY time DESC, id DESC";
                cmd.Parameters.AddWithValue("@tokenId", tokenId);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // The reader indices follow the SELECT list: 0 is id and 7 is extra.
                        // Changing that list means changing these indices too.
                        acts.Add(new TActivity
                        {
                            id = r.GetInt32(0),
                            tokenId = r.GetInt32(1),
                            title = r.GetStringVal(2),
                            msg = r.GetStringVal(3),
                            time = r.GetInt64(4),
                            type = (Model.ACTIVITY_TYPE)r.GetInt32(5),
                            approved = r.GetBoolVal(6),
                            extra = r.GetStringVal(7)
                        });
                    }
                }
            }
            // When the token has no activities, the result is an empty list, not null.
            return acts;
        }
    }
}
