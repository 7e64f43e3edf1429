// Stand-in for DevExpress XAF, its security, its audit trail and its WinForms controls: plain windows over the object store.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.AuditTrail;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.XtraEditors;

namespace DevExpress.ExpressApp.Model
{
    public class ModelNode : Dictionary<string, string>
    {
        public ModelNode RootNode
        {
            get { return this; }
        }

        public void SetAttribute(string name, string value)
        {
            this[name] = value;
        }
    }
}

namespace DevExpress.ExpressApp.Xpo
{
    public interface IXpoDataStoreProvider
    {
        IDataLayer CreateDataLayer();
    }
}

namespace DevExpress.ExpressApp
{
    public class XafTypesInfo : List<Type>
    {
        public static readonly XafTypesInfo Instance = new XafTypesInfo();
        public static readonly XpoTypeInfoSource XpoTypeInfoSource = new XpoTypeInfoSource();
    }

    public class XpoTypeInfoSource
    {
        public readonly XPDictionary XPDictionary = new ReflectionDictionary();
    }

    public class ObjectSpace
    {
        public readonly UnitOfWork Session;

        public ObjectSpace(UnitOfWork unitOfWork, XafTypesInfo typesInfo)
        {
            Session = unitOfWork;
        }
    }

    public class ObjectSpaceProviderSimple
    {
        public readonly IXpoDataStoreProvider DataStoreProvider;

        public ObjectSpaceProviderSimple(IXpoDataStoreProvider dataStoreProvider)
        {
            DataStoreProvider = dataStoreProvider;
        }
    }

    public class CreateCustomObjectSpaceProviderEventArgs : EventArgs
    {
        public ObjectSpaceProviderSimple ObjectSpaceProvider { get; set; }
    }

    public class XafApplication
    {
        protected ObjectSpaceProviderSimple objectSpaceProvider;
        public event EventHandler SetupComplete;
        public readonly ModelNode Model = new ModelNode();
        public SecuritySimple Security { get; set; }
        public Form SplashScreen { get; set; }

        public void Setup(string applicationName, ObjectSpaceProviderSimple objectSpaceProvider)
        {
            if (SplashScreen != null)
            {
                SplashScreen.Show();
                SplashScreen.Refresh();
            }
            this.objectSpaceProvider = objectSpaceProvider;
            Model.SetAttribute("Title", applicationName);
            AuditTrailService.Instance.Customize(XafTypesInfo.Instance);
            if (SetupComplete != null)
                SetupComplete(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.ExpressApp.Win
{
    public interface IFrameTemplateFactory
    {
        Form CreateMainForm();
    }

    public class WinApplication : XafApplication
    {
        Form mainForm;

        public IFrameTemplateFactory FrameTemplateFactory { get; set; }

        public void Start()
        {
            if (SplashScreen != null)
                SplashScreen.Close();
            if (Security != null && !Security.Logon(new Session(objectSpaceProvider.DataStoreProvider.CreateDataLayer())))
                return;
            mainForm = FrameTemplateFactory.CreateMainForm();
            Application.Run(mainForm);
        }

        public void Exit()
        {
            if (mainForm != null)
                mainForm.Close();
        }

        public void HandleException(Exception e)
        {
            XtraMessageBox.Show(e.Message, "Error");
        }
    }
}

namespace DevExpress.ExpressApp.Security
{
    public static class EditModelPermission
    {
        public static bool AlwaysGranted { get; set; }
    }

    public class SecuritySystemRole : BaseObject
    {
        public string Name { get; set; }
    }

    public class SecuritySystemUser : BaseObject
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public SecuritySystemRole Role { get; set; }
    }

    public class SecuritySimple
    {
        public virtual bool Logon(Session session)
        {
            while (true)
            {
                XtraForm form = new XtraForm { Text = "Log On" };
                TextBox userName = new TextBox();
                TextBox password = new TextBox { PasswordChar = '*' };
                FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
                panel.Controls.AddRange(new Control[] { new Label { Text = "User Name:" }, userName, new Label { Text = "Password:" }, password,
                    new Button { Text = "Log On", DialogResult = DialogResult.OK }, new Button { Text = "Cancel", DialogResult = DialogResult.Cancel } });
                form.Controls.Add(panel);
                if (form.ShowDialog() != DialogResult.OK)
                    return false;
                SecuritySystemUser user = session.FindObject<SecuritySystemUser>(new CriteriaOperator("UserName", userName.Text));
                if (user != null && user.Password == password.Text)
                    return true;
                XtraMessageBox.Show("The user name or password is wrong.", "Log On");
            }
        }
    }
}

namespace DevExpress.Persistent.AuditTrail
{
    public delegate void CustomizeAuditSettingsEventHandler(object sender, CustomizeAuditTrailSettingsEventArgs e);

    public class AuditTrailSettings : List<Type>
    {
        public void AddType(Type type)
        {
            Add(type);
        }
    }

    public class CustomizeAuditTrailSettingsEventArgs : EventArgs
    {
        public AuditTrailSettings AuditTrailSettings { get; set; }
    }

    public class AuditTrailService
    {
        public static readonly AuditTrailService Instance = new AuditTrailService();
        public event CustomizeAuditSettingsEventHandler CustomizeAuditTrailSettings;
        public readonly AuditTrailSettings Settings = new AuditTrailSettings();

        public void Customize(IEnumerable<Type> types)
        {
            Settings.Clear();
            Settings.AddRange(types);
            if (CustomizeAuditTrailSettings != null)
                CustomizeAuditTrailSettings(this, new CustomizeAuditTrailSettingsEventArgs { AuditTrailSettings = Settings });
        }
    }
}

namespace DevExpress.Persistent.BaseImpl
{
    public class Address
    {
        public static string FullAddressFormat;

        public static void SetFullAddressFormat(string format, string sortFormat)
        {
            FullAddressFormat = format;
        }
    }
}

namespace DevExpress.Skins
{
    public static class SkinManager
    {
        public static void EnableFormSkins()
        {
            Application.EnableVisualStyles();
        }
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption = "")
        {
            return MessageBox.Show(text, caption);
        }
    }
}
