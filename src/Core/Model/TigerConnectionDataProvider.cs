/*
 * Gives XPO a data layer over the connection supplied at construction, mapped through the XPO
 * dictionary of XAF's type info. SchemaOnly lets missing tables be created in an existing database
 * but not the database itself.
 */
using System.Data;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace QuabeRa.Builder.Core.Model
{
    public class TigerConnectionDataProvider : IXpoDataStoreProvider
    {
        IDbConnection connection;

        public TigerConnectionDataProvider(IDbConnection connection)
        {
            this.connection = connection;
        }

        public IDataLayer CreateDataLayer()
        {
            return XpoDefault.GetDataLayer(connection, XafTypesInfo.XpoTypeInfoSource.XPDictionary, AutoCreateOption.SchemaOnly);
        }
    }
}
