// Stand-in for VistaDB, handing on to Mono.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    public class VistaDBConnection : DbConnection
    {
        SqliteConnection connection = new SqliteConnection();

        public VistaDBConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public static void ClearAllPools()
        {
            SqliteConnection.ClearAllPools();
        }

        public override string ConnectionString { get; set; }

        public override string Database
        {
            get { return connection.Database; }
        }

        public override string DataSource
        {
            get { return connection.DataSource; }
        }

        public override string ServerVersion
        {
            get { return connection.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return connection.State; }
        }

        public override void Open()
        {
            // Only the text before the first semicolon is passed on, so the password is dropped in
            // this stub, whereas VistaDB needs it to open a protected database.
            connection.ConnectionString = ConnectionString.Split(';')[0] + ";FailIfMissing=True";
            connection.Open();
        }

        public override void Close()
        {
            connection.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            connection.ChangeDatabase(databaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return connection.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return connection.CreateCommand();
        }
    }
}

namespace VistaDB.DDA
{
    public class VistaDBEngine
    {
        public static readonly VistaDBEngine Connections = new VistaDBEngine();

        public VistaDBEngine OpenDDA()
        {
            return this;
        }

        public void PackDatabase(string fileName, string password, bool backup, Action<int> callback)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + fileName + ";FailIfMissing=True"))
            {
                connection.Open();
                new SqliteCommand("VACUUM", connection).ExecuteNonQuery();
            }
        }
    }
}
