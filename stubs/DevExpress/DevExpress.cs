// Stand-in for DevExpress XPO (an object store over ADO.NET) and XAF with its controls (plain windows).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.AuditTrail;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.XtraEditors;

namespace DevExpress.Data.Filtering
{
    public class CriteriaOperator
    {
        public readonly string PropertyName;
        public readonly object Value;

        public CriteriaOperator(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }
    }
}

namespace DevExpress.Xpo.DB
{
    public enum AutoCreateOption { SchemaOnly }
}

namespace DevExpress.Xpo.Metadata
{
    public class XPDictionary
    {
        public PropertyInfo[] GetProperties(Type type)
        {
            return Array.FindAll(type.GetProperties(), p => p.CanWrite);
        }
    }

    public class ReflectionDictionary : XPDictionary
    {
    }
}

namespace DevExpress.Persistent.BaseImpl
{
    public class BaseObject
    {
        public Session Session;

        public BaseObject()
        {
            Oid = Guid.NewGuid();
        }

        public Guid Oid { get; set; }

        public void Save()
        {
            Session.Save(this);
        }
    }

    public class Address
    {
        public static string FullAddressFormat;

        public static void SetFullAddressFormat(string format, string sortFormat)
        {
            FullAddressFormat = format;
        }
    }
}

namespace DevExpress.Xpo
{
    public interface IDataLayer
    {
        IDbConnection Connection { get; }
        XPDictionary Dictionary { get; set; }
    }

    public static class XpoDefault
    {
        public static readonly Dictionary<Type, Func<IDbConnection, IDataLayer>> Providers = new Dictionary<Type, Func<IDbConnection, IDataLayer>>();

        /// <summary>
        /// The auto-create option is ignored in this stub, unlike XPO, which honours it; here
        /// tables and columns are created lazily by Session on the first query of each type.
        /// </summary>
        public static IDataLayer GetDataLayer(IDbConnection connection, XPDictionary dictionary, AutoCreateOption autoCreateOption)
        {
            IDataLayer layer = Providers[connection.GetType()](connection);
            layer.Dictionary = dictionary;
            return layer;
        }
    }

    public class Session : IDisposable
    {
        Dictionary<BaseObject, bool> changes = new Dictionary<BaseObject, bool>();
        HashSet<Type> updated = new HashSet<Type>();
        IDataLayer dataLayer;

        public Session(XPDictionary dictionary)
        {
            Dictionary = dictionary;
        }

        public Session(IDataLayer dataLayer) : this(dataLayer.Dictionary)
        {
            this.dataLayer = dataLayer;
        }

        public XPDictionary Dictionary { get; private set; }

        public IDbConnection Connection
        {
            get { return dataLayer.Connection; }
            set { dataLayer = XpoDefault.GetDataLayer(value, Dictionary, AutoCreateOption.SchemaOnly); }
        }

        DataTable Execute(Type type, string sql, params object[] values)
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            if (updated.Add(type))
            {
                Execute(type, "CREATE TABLE IF NOT EXISTS [{0}] ([Oid] PRIMARY KEY)");
                DataColumnCollection columns = Execute(type, "SELECT * FROM [{0}] WHERE 0 = 1").Columns;
                foreach (PropertyInfo property in Dictionary.GetProperties(type))
                    if (!columns.Contains(property.Name))
                        Execute(type, "ALTER TABLE [{0}] ADD COLUMN [" + property.Name + "]");
            }
            IDbCommand command = Connection.CreateCommand();
            command.CommandText = string.Format(sql, type.Name);
            foreach (object value in values)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.Value = value is BaseObject ? ((BaseObject)value).Oid.ToString() : value is Guid ? value.ToString() : value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            DataTable table = new DataTable();
            using (command) using (IDataReader reader = command.ExecuteReader())
                table.Load(reader);
            return table;
        }

        public List<object> GetObjects(Type type, CriteriaOperator criteria)
        {
            List<object> result = new List<object>();
            DataTable table = criteria == null ? Execute(type, "SELECT * FROM [{0}]") : Execute(type, "SELECT * FROM [{0}] WHERE [" + criteria.PropertyName + "] = ?", criteria.Value);
            foreach (DataRow row in table.Rows)
            {
                BaseObject obj = (BaseObject)Activator.CreateInstance(type);
                obj.Session = this;
                foreach (PropertyInfo property in Dictionary.GetProperties(type))
                    if (row[property.Name] != DBNull.Value)
                        property.SetValue(obj, FromStore(row[property.Name], property.PropertyType), null);
                result.Add(obj);
            }
            return result;
        }

        object FromStore(object value, Type type)
        {
            if (typeof(BaseObject).IsAssignableFrom(type))
                return GetObjectByKey(type, new Guid(value.ToString()));
            return type == typeof(Guid) ? new Guid(value.ToString()) : Convert.ChangeType(value, type);
        }

        public object GetObjectByKey(Type type, Guid oid)
        {
            return GetObjects(type, new CriteriaOperator("Oid", oid)).FirstOrDefault();
        }

        public T FindObject<T>(CriteriaOperator criteria)
        {
            return (T)GetObjects(typeof(T), criteria).FirstOrDefault();
        }

        public void Save(BaseObject obj)
        {
            obj.Session = this;
            changes[obj] = true;
            Flush();
        }

        /// <summary>
        /// In this stub the row is removed outright, unlike XPO, where BaseObject uses deferred
        /// deletion and only marks the row with a GCRecord value.
        /// </summary>
        public void Delete(BaseObject obj)
        {
            changes[obj] = false;
            Flush();
        }

        /// <summary>
        /// In this stub every save deletes and reinserts the whole row, whereas XPO writes an
        /// existing object with an UPDATE.
        /// </summary>
        protected virtual void Flush()
        {
            foreach (KeyValuePair<BaseObject, bool> change in changes)
            {
                Type type = change.Key.GetType();
                PropertyInfo[] properties = Dictionary.GetProperties(type);
                Execute(type, "DELETE FROM [{0}] WHERE [Oid] = ?", change.Key.Oid);
                if (change.Value)
                    Execute(type, string.Format("INSERT INTO [{{0}}] ([{0}]) VALUES ({1})", string.Join("], [", Array.ConvertAll(properties, p => p.Name)), string.Join(", ", Array.ConvertAll(properties, p => "?"))),
                        Array.ConvertAll(properties, p => p.GetValue(change.Key, null)));
            }
            changes.Clear();
        }

        public void Dispose()
        {
            Connection.Close();
        }
    }

    public class UnitOfWork : Session
    {
        public UnitOfWork(IDataLayer dataLayer) : base(dataLayer)
        {
        }

        protected override void Flush()
        {
        }

        public void CommitChanges()
        {
            base.Flush();
        }
    }
}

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
        public ObjectSpaceProviderSimple ObjectSpaceProvider;
    }

    public class XafApplication
    {
        protected ObjectSpaceProviderSimple objectSpaceProvider;
        public event EventHandler SetupComplete;
        public readonly ModelNode Model = new ModelNode();
        public SecuritySimple Security;
        public Form SplashScreen;

        public void Setup(string applicationName, ObjectSpaceProviderSimple objectSpaceProvider)
        {
            if (SplashScreen != null)
            {
                SplashScreen.Show();
                Application.DoEvents();
            }
            this.objectSpaceProvider = objectSpaceProvider;
            Model.SetAttribute("Title", applicationName);
            AuditTrailService.Instance.Customize();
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

        public IFrameTemplateFactory FrameTemplateFactory;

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
        public static bool AlwaysGranted;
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
            XtraForm form = new XtraForm { Text = "Log On" };
            TextBox userName = new TextBox();
            TextBox password = new TextBox { PasswordChar = '*' };
            form.Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Fill, Controls = { new Label { Text = "User Name:" }, userName, new Label { Text = "Password:" }, password,
                new Button { Text = "Log On", DialogResult = DialogResult.OK }, new Button { Text = "Cancel", DialogResult = DialogResult.Cancel } } });
            while (form.ShowDialog() == DialogResult.OK)
            {
                SecuritySystemUser user = session.FindObject<SecuritySystemUser>(new CriteriaOperator("UserName", userName.Text));
                if (user != null && user.Password == password.Text)
                    return true;
                XtraMessageBox.Show("The user name or password is wrong.", "Log On");
            }
            return false;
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
        public AuditTrailSettings AuditTrailSettings;
    }

    public class AuditTrailService
    {
        public static readonly AuditTrailService Instance = new AuditTrailService();
        public event CustomizeAuditSettingsEventHandler CustomizeAuditTrailSettings;
        public readonly AuditTrailSettings Settings = new AuditTrailSettings();

        public void Customize()
        {
            Settings.Clear();
            Settings.AddRange(XafTypesInfo.Instance);
            if (CustomizeAuditTrailSettings != null)
                CustomizeAuditTrailSettings(this, new CustomizeAuditTrailSettingsEventArgs { AuditTrailSettings = Settings });
        }
    }
}

namespace DevExpress.Skins
{
    public static class SkinManager
    {
        /// <summary>
        /// In this stub this only turns on Windows visual styles, whereas DevExpress makes forms
        /// draw skinned title bars and borders.
        /// </summary>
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
