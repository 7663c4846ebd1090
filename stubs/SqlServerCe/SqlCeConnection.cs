// Stand-in for SQL Server Compact's SqlCeConnection, which can't be had here: the members that
// SqlCeRepository calls, handing on to SQLite through Mono's Mono.Data.Sqlite.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        private readonly SqliteConnection _connection;

        /// <param name="connectionString">"Data Source=" and the database file's path.</param>
        public SqlCeConnection(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            _connection.Open();
        }

        public IDbCommand CreateCommand()
        {
            return _connection.CreateCommand();
        }

        public IDbTransaction BeginTransaction()
        {
            return _connection.BeginTransaction();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
