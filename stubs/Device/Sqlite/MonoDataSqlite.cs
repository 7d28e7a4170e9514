// Stand-in for Mono.Data.Sqlite: the connection, command and reader members the app's data layer
// calls, handed on to Microsoft.Data.Sqlite (without pooling, as Mono's did not pool).
using System;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public sealed class SqliteConnection : IDisposable
    {
        internal readonly Ms.SqliteConnection Inner;

        /// <summary>
        /// Microsoft.Data.Sqlite's builder throws ArgumentException for any keyword it does not
        /// know, such as Uri or Version, whereas Mono.Data.Sqlite accepts those in a connection
        /// string.
        /// </summary>
        public SqliteConnection(string connectionString) =>
            Inner = new Ms.SqliteConnection(new Ms.SqliteConnectionStringBuilder(connectionString) { Pooling = false }.ToString());

        public void Open() => Inner.Open();
        public void Close() => Inner.Close();
        public void Dispose() => Inner.Dispose();
        public SqliteCommand CreateCommand() => new SqliteCommand(Inner.CreateCommand());
    }

    public sealed class SqliteCommand : IDisposable
    {
        readonly Ms.SqliteCommand inner;

        internal SqliteCommand(Ms.SqliteCommand inner)
        {
            this.inner = inner;
            Parameters = new SqliteParameterCollection(inner.Parameters);
        }

        public string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public SqliteParameterCollection Parameters { get; }
        public int ExecuteNonQuery() => inner.ExecuteNonQuery();
        public object ExecuteScalar() => inner.ExecuteScalar();
        public SqliteDataReader ExecuteReader() => new SqliteDataReader(inner.ExecuteReader());
        public void Dispose() => inner.Dispose();
    }

    public sealed class SqliteParameterCollection
    {
        readonly Ms.SqliteParameterCollection inner;
        internal SqliteParameterCollection(Ms.SqliteParameterCollection inner) => this.inner = inner;

        /// <summary>A null value is stored as NULL.</summary>
        public Ms.SqliteParameter AddWithValue(string parameterName, object value) => inner.AddWithValue(parameterName, value ?? DBNull.Value);
    }

    public sealed class SqliteDataReader : IDisposable
    {
        readonly Ms.SqliteDataReader inner;
        internal SqliteDataReader(Ms.SqliteDataReader inner) => this.inner = inner;

        public bool Read() => inner.Read();
        public bool IsDBNull(int i) => inner.IsDBNull(i);
        public string GetString(int i) => inner.GetString(i);
        public bool GetBoolean(int i) => inner.GetBoolean(i);
        public int GetInt32(int i) => inner.GetInt32(i);
        public long GetInt64(int i) => inner.GetInt64(i);
        public void Dispose() => inner.Dispose();
    }
}
