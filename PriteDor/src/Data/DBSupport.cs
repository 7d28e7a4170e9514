/*
 * A single shared instance opens SQLite connections to the database file in the app data
 * directory. Open runs Init before connecting, and Init brings an older schema up to date under a
 * lock, so two threads calling it together run the update queries only once. The schema version is
 * kept in Preferences rather than in the database.
 */
using System.IO;
using Mono.Data.Sqlite;
using PriteDor.Service;
using PriteDor.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriteDor.Data {
    /// <summary>
    /// Opens the app's database and brings its schema up to DbConfig.CURRENT_VERSION. Every
    /// connection goes through Init, so a reader started before App.OnStart still finds the tables.
    /// </summary>
    public class DBSupport {
        public static readonly DBSupport INSTANCE = new DBSupport();

        private readonly object sync = new object();

        private DBSupport() {
        }

        public void Init() {
            lock (sync) {
                // -1 means no version has been stored yet, as on a first run; GetUpdateQueries
                // receives it and chooses which queries to return.
                int version = Preferences.Get(Config.KEY_DB_VERSION, -1);
                if (version < DbConfig.CURRENT_VERSION) {
                    using (var conn = Connect()) {
                        foreach (var query in DependencyService.Get<IDbUpdateHelper>().GetUpdateQueries(version)) {
                            // Null or empty entries in the query list are skipped rather than sent
                            // to SQLite.
                            if (query.IsNullOrEmpty()) continue;
                            using (var cmd = conn.CreateCommand()) {
                                cmd.CommandText = query;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    // The version is stored only after every query has run; if one throws, the
                    // exception leaves Init and the next call runs the whole list again.
                    Preferences.Set(Config.KEY_DB_VERSION, DbConfig.CURRENT_VERSION);
                }
            }
        }

        public SqliteConnection Open() {
            Init();
            return Connect();
        }

        /// <summary>
        /// Init uses this rather than Open, because Open would call Init again before the version
        /// is stored and recurse.
        /// </summary>
        private SqliteConnection Connect() {
            var conn = new SqliteConnection("Data Source=" + Path.Combine(FileSystem.AppDataDirectory, DbConfig.DB_NAME));
            conn.Open();
            return conn;
        }
    }
}
