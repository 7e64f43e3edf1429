using System.Data;
using DevExpress.ExpressApp.Win;

namespace QuabeRa.Builder.Client
{
    public class QuabeRaBuilderClient : WinApplication
    {
        public IDbConnection Connection { get; set; }
    }
}
