/*
 * Builds a VistaDB connection for the database file at the given path, not yet opened, with the
 * password fixed in the connection string.
 */
using System.Data;
using VistaDB.Provider;

namespace QuabeRa.Builder.Core.Factory
{
    public static class Connection
    {
        public static IDbConnection GetVistaDBConnection(string path)
        {
            return new VistaDBConnection(string.Format("Data Source={0};Password=DATABASE_PASSWORD_PLACEHOLDER", path));
        }
    }
}
