// Stand-in for DevExpress XAF, its audit trail and its WinForms controls: plain windows over the object store.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.AuditTrail;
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
    public interface ISplashScreen
    {
        void Start();
        void Stop();
    }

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
        IXpoDataStoreProvider dataStoreProvider;

        public ObjectSpaceProviderSimple(IXpoDataStoreProvider dataStoreProvider)
        {
            this.dataStoreProvider = dataStoreProvider;
        }

        public ObjectSpace CreateObjectSpace()
        {
            return new ObjectSpace(new UnitOfWork(dataStoreProvider.CreateDataLayer()), XafTypesInfo.Instance);
        }
    }

    public class CreateCustomObjectSpaceProviderEventArgs : EventArgs
    {
        public ObjectSpaceProviderSimple ObjectSpaceProvider { get; set; }
    }

    public class XafApplication
    {
        public event EventHandler SetupComplete;
        public ModelNode Model { get; private set; }
        public SecuritySimple Security { get; set; }
        public ISplashScreen SplashScreen { get; set; }
        public ObjectSpaceProviderSimple ObjectSpaceProvider { get; private set; }

        public void Setup(string applicationName, ObjectSpaceProviderSimple objectSpaceProvider)
        {
            if (SplashScreen != null)
                SplashScreen.Start();
            ObjectSpaceProvider = objectSpaceProvider;
            Model = new ModelNode();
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
                SplashScreen.Stop();
            if (Security != null && !Security.Logon(ObjectSpaceProvider.CreateObjectSpace().Session))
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
        public AuditTrailSettings Settings { get; private set; }

        public void Customize(IEnumerable<Type> types)
        {
            CustomizeAuditTrailSettingsEventArgs e = new CustomizeAuditTrailSettingsEventArgs();
            e.AuditTrailSettings = Settings = new AuditTrailSettings();
            Settings.AddRange(types);
            if (CustomizeAuditTrailSettings != null)
                CustomizeAuditTrailSettings(this, e);
        }
    }
}

namespace DevExpress.Persistent.BaseImpl
{
    public class Address
    {
        public static string FullAddressFormat { get; private set; }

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
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }
    }
}
