/*
 * Constants for the database file name, its two table names and the current schema version number.
 */
using PriteDor.Model;
using ZXing;

namespace PriteDor.Data {
    public static class DbConfig {
        public const string DB_NAME = "pritedor.db";
        public const string TABLE_TOKEN = "token";
        public const string TABLE_ACTIVITY = "activity";
        public const int CURRENT_VERSION = 3;
    }
}
