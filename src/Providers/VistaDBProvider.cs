/*
 * Data layer that only carries a VistaDB connection and the dictionary assigned to it. Register
 * stores a factory for it in XpoDefault.Providers, keyed by the VistaDBConnection type, and must
 * run before a data layer is requested for such a connection.
 */
using System.Data;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using VistaDB.Provider;

namespace QuabeRa.Providers
{
    public class VistaDBProvider : IDataLayer
    {
        public VistaDBProvider(IDbConnection connection)
        {
            Connection = connection;
        }

        public IDbConnection Connection { get; private set; }
        public XPDictionary Dictionary { get; set; }

        public static void Register()
        {
            XpoDefault.Providers[typeof(VistaDBConnection)] = connection => new VistaDBProvider(connection);
        }
    }
}
