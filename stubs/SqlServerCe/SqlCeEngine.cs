// Stand-in for SQL Server Compact's SqlCeEngine, which can't be had here: it creates the database
// as a SQLite file through Mono's Mono.Data.Sqlite.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Creates the database file; SQLite makes a missing file when it first opens it.
        /// </summary>
        public void CreateDatabase()
        {
            using (SqliteConnection connection = new SqliteConnection(_connectionString))
            {
                connection.Open();
            }
        }

        public void Dispose()
        {
        }
    }
}
