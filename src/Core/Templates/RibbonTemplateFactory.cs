using System;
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
            ListBox navigation = new ListBox { Dock = DockStyle.Fill };
            foreach (Type type in XafTypesInfo.Instance)
                navigation.Items.Add(type.Name);
            XtraForm form = new XtraForm { Text = application.Model["Title"] };
            form.Controls.Add(navigation);
            return form;
        }
    }
}
