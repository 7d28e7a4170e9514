/*
 * A single shared instance reads and writes token rows. Each call opens its own connection through
 * DBSupport.Open and disposes it before returning. All reads go through Query. Query adds a fixed
 * clause after the SELECT of COLUMNS, binds at most one named value, turns each row into a TToken
 * by column position and calls CalculateValidity on it. The single-token lookups return the first
 * row found, or null when there is none.
 */
using System.Collections.Generic;
using Mono.Data.Sqlite;
using PriteDor.Data.Model;
using PriteDor.Utils;

namespace PriteDor.Data.Manager
{
    /// <summary>
    /// Reads and writes the token table.
    /// </summary>
    public class TokenManager
    {
        public static readonly TokenManager Instance = new TokenManager();

        /// <summary>
        /// Query reads columns by position in this order, so adding or moving a name here means
        /// changing its indices too. id is listed here but never inserted.
        /// </summary>
        private const string COLUMNS = "id, tokenId, uid, certUid, name, email, country, org, iCountry, iOrg, iOrgUnit, iName, validFrom, validTo, renewalPeriod, canRevoke";

        private TokenManager()
        {
        }

        /// <summary>
        /// With replace set, a row with the same tokenId is overwritten instead of failing.
        /// </summary>
        public void AddToken(TToken t, bool replace)
        {
            using (var conn = DBSupport.INSTANCE.Open())
            using (var cmd = conn.CreateCommand())
            {
                // id is left out of the INSERT, so the database assigns it. GetTokenByRowId and
                // RemoveToken use that id.
                cmd.CommandText = (replace ? "INSERT OR REPLACE" : "INSERT") + " INTO " + DbConfig.TABLE_TOKEN +
                    " (tokenId, uid, certUid, name, email, country, org, iCountry, iOrg, iOrgUnit, iName, validFrom, validTo, renewalPeriod, canRevoke)" +
                    " VALUES (@tokenId, @uid, @certUid, @name, @email, @country, @org, @iCountry, @iOrg, @iOrgUnit, @iName, @validFrom, @validTo, @renewalPeriod, @canRevoke)";
                cmd.Parameters.AddWithValue("@tokenId", t.tokenId);
                cmd.Parameters.AddWithValue("@uid", t.uid);
                cmd.Parameters.AddWithValue("@certUid", t.certUid);
                cmd.Parameters.AddWithValue("@name", t.name);
                cmd.Parameters.AddWithValue("@email", t.email);
                cmd.Parameters.AddWithValue("@country", t.country);
                cmd.Parameters.AddWithValue("@org", t.org);
                cmd.Parameters.AddWithValue("@iCountry", t.iCountry);
                cmd.Parameters.AddWithValue("@iOrg", t.iOrg);
                cmd.Parameters.AddWithValue("@iOrgUnit", t.iOrgUnit);
                cmd.Parameters.AddWithValue("@iName", t.iName);
                // validFrom and validTo are read back with GetInt64 and renewalPeriod with
                // GetInt32, so they must stay integers.
                cmd.Parameters.AddWithValue("@validFrom", t.validFrom);
                cmd.Parameters.AddWithValue("@validTo", t.validTo);
                cmd.Parameters.AddWithValue("@renewalPeriod", t.renewalPeriod);
                // canRevoke is read back through GetBoolVal at index 15.
                cmd.Parameters.AddWithValue("@canRevoke", t.canRevoke);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Matches the int row id, not the string tokenId. The activity table is not touched here.
        /// </summary>
        public void RemoveToken(int id)
        {
            using (var conn = DBSupport.INSTANCE.Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + DbConfig.TABLE_TOKEN + " WHERE id = @id";
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// All tokens in the order they were added.
        /// </summary>
        public List<TToken> GetAllByOrder()
        {
            // With no name, Query binds no parameter and the clause is only the ordering.
            return Query("ORDER BY id", null, null);
        }

        public TToken GetTokenByTokenId(string tokenId)
        {
            // The query has no ORDER BY, so if several rows share the tokenId, only the first row
            // SQLite returns is used.
            var list = Query("WHERE tokenId = @value", "@value", tokenId);
            return list.IsNullOrEmpty() ? null : list[0];
        }

        public TToken GetTokenByRowId(int id)
        {
            var list = Query("WHERE id = @value", "@value", id);
            return list.IsNullOrEmpty() ? null : list[0];
        }

        private List<TToken> Query(string clause, string name, object value)
        {
            var tokens = new List<TToken>();
            using (var conn = DBSupport.INSTANCE.Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT " + COLUMNS + " FROM " + DbConfig.TABLE_TOKEN + " " + clause;
                // A null name means the clause refers to no parameter.
                if (name != null)
                    cmd.Parameters.AddWithValue(name, value);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        var t = new TToken
                        {
                            id = r.GetInt32(0),
                            tokenId = r.GetStringVal(1),
                            uid = r.GetStringVal(2),
                            certUid = r.GetStringVal(3),
                            name = r.GetStringVal(4),
                            email = r.GetStringVal(5),
                            country = r.GetStringVal(6),
                            org = r.GetStringVal(7),
                            iCountry = r.GetStringVal(8),
                            iOrg = r.GetStringVal(9),
                            iOrgUnit = r.GetStringVal(10),
                            iName = r.GetStringVal(11),
                            validFrom = r.GetInt64(12),
                            validTo = r.GetInt64(13),
                            renewalPeriod = r.GetInt32(14),
                            canRevoke = r.GetBoolVal(15)
                        };
                        // This runs after every column has been read, so it sees the whole token
                        // before the token is added to the result.
                        t.CalculateValidity();
                        tokens.Add(t);
                    }
                }
            }
            // When no row matches, the result is an empty list; the two lookup methods turn that
            // into null.
            return tokens;
        }
    }
}
