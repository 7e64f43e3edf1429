/*
 * Supplies the main window: a form titled with the model's Title entry, filled by a list box bound
 * to XafTypesInfo.Instance that shows the Name of each registered type.
 */
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win;
using DevExpress.XtraEditors;

namespace QuabeRa.Builder.Core.Templates
{
    public class RibbonTemplateFactory : IFrameTemplateFactory
    {
        XafApplication application;

        public RibbonTemplateFactory(XafApplication application)
        {
            this.application = application;
        }

        public Form CreateMainForm()
        {
            return new XtraForm { Text = application.Model["Title"], Controls = { new ListBox { Dock = DockStyle.Fill, DataSource = XafTypesInfo.Instance, DisplayMember = "Name" } } };
        }
    }
}
