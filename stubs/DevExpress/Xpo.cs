// Stand-in for DevExpress XPO: a small object store over an ADO.NET connection, a table per class.
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Data.Filtering
{
    public class CriteriaOperator
    {
        public CriteriaOperator(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        public string PropertyName { get; private set; }
        public object Value { get; private set; }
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
            return Array.FindAll(type.GetProperties(), p => p.GetSetMethod() != null);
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
        public BaseObject()
        {
            Oid = Guid.NewGuid();
        }

        public DevExpress.Xpo.Session Session { get; internal set; }
        public Guid Oid { get; set; }

        public void Save()
        {
            Session.Save(this);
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
        static Dictionary<Type, Func<IDbConnection, IDataLayer>> providers = new Dictionary<Type, Func<IDbConnection, IDataLayer>>();

        public static void RegisterProvider(Type connectionType, Func<IDbConnection, IDataLayer> create)
        {
            providers[connectionType] = create;
        }

        public static IDataLayer GetDataLayer(IDbConnection connection, XPDictionary dictionary, AutoCreateOption autoCreateOption)
        {
            if (!providers.ContainsKey(connection.GetType()))
                throw new InvalidOperationException(string.Format("No XPO provider is registered for {0}.", connection.GetType().Name));
            IDataLayer layer = providers[connection.GetType()](connection);
            layer.Dictionary = dictionary;
            return layer;
        }
    }

    public class Session : IDisposable
    {
        Dictionary<Guid, BaseObject> objects = new Dictionary<Guid, BaseObject>();
        List<BaseObject> saved = new List<BaseObject>();
        List<BaseObject> deleted = new List<BaseObject>();
        HashSet<Type> updated = new HashSet<Type>();

        public Session(XPDictionary dictionary)
        {
            Dictionary = dictionary;
        }

        public Session(IDataLayer dataLayer)
        {
            DataLayer = dataLayer;
            Dictionary = dataLayer.Dictionary;
        }

        public XPDictionary Dictionary { get; private set; }
        public IDataLayer DataLayer { get; private set; }

        public IDbConnection Connection
        {
            get { return DataLayer.Connection; }
            set { DataLayer = XpoDefault.GetDataLayer(value, Dictionary, AutoCreateOption.SchemaOnly); }
        }

        IDbCommand Command(string sql, params object[] values)
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            IDbCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] is BaseObject ? ((BaseObject)values[i]).Oid.ToString() : values[i] is Guid ? values[i].ToString() : values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        void UpdateSchema(Type type)
        {
            if (!updated.Add(type))
                return;
            List<string> columns = new List<string>();
            try
            {
                using (IDataReader reader = Command(string.Format("SELECT * FROM [{0}] WHERE 1 = 0", type.Name)).ExecuteReader())
                    for (int i = 0; i < reader.FieldCount; i++)
                        columns.Add(reader.GetName(i));
            }
            catch (Exception)
            {
                Command(string.Format("CREATE TABLE [{0}] ([Oid] PRIMARY KEY)", type.Name)).ExecuteNonQuery();
                columns.Add("Oid");
            }
            foreach (PropertyInfo property in Dictionary.GetProperties(type))
                if (!columns.Contains(property.Name))
                    Command(string.Format("ALTER TABLE [{0}] ADD COLUMN [{1}]", type.Name, property.Name)).ExecuteNonQuery();
        }

        public List<object> GetObjects(Type type, CriteriaOperator criteria)
        {
            UpdateSchema(type);
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            string sql = string.Format("SELECT * FROM [{0}]", type.Name);
            if (criteria != null)
                sql += string.Format(" WHERE [{0}] = @p0", criteria.PropertyName);
            using (IDataReader reader = Command(sql, criteria == null ? new object[0] : new object[] { criteria.Value }).ExecuteReader())
                while (reader.Read())
                {
                    rows.Add(new Dictionary<string, object>());
                    for (int i = 0; i < reader.FieldCount; i++)
                        rows[rows.Count - 1][reader.GetName(i)] = reader.GetValue(i);
                }
            List<object> result = new List<object>();
            foreach (Dictionary<string, object> row in rows)
            {
                Guid oid = new Guid(row["Oid"].ToString());
                if (!objects.ContainsKey(oid))
                {
                    BaseObject obj = (BaseObject)Activator.CreateInstance(type);
                    obj.Session = this;
                    obj.Oid = oid;
                    objects[oid] = obj;
                    foreach (PropertyInfo property in Dictionary.GetProperties(type))
                        if (row[property.Name] != DBNull.Value)
                            property.SetValue(obj, FromStore(row[property.Name], property.PropertyType), null);
                }
                result.Add(objects[oid]);
            }
            return result;
        }

        object FromStore(object value, Type type)
        {
            if (type == typeof(Guid))
                return new Guid(value.ToString());
            if (typeof(BaseObject).IsAssignableFrom(type))
                return GetObjectByKey(type, new Guid(value.ToString()));
            return Convert.ChangeType(value, type);
        }

        public object GetObjectByKey(Type type, Guid oid)
        {
            List<object> found = GetObjects(type, new CriteriaOperator("Oid", oid));
            return found.Count > 0 ? found[0] : null;
        }

        public T FindObject<T>(CriteriaOperator criteria)
        {
            List<object> found = GetObjects(typeof(T), criteria);
            return found.Count > 0 ? (T)found[0] : default(T);
        }

        public void Save(BaseObject obj)
        {
            obj.Session = this;
            objects[obj.Oid] = obj;
            saved.Add(obj);
            Flush();
        }

        public void Delete(BaseObject obj)
        {
            objects.Remove(obj.Oid);
            deleted.Add(obj);
            Flush();
        }

        protected virtual void Flush()
        {
            foreach (BaseObject obj in deleted)
                Command(string.Format("DELETE FROM [{0}] WHERE [Oid] = @p0", obj.GetType().Name), obj.Oid).ExecuteNonQuery();
            foreach (BaseObject obj in saved)
            {
                UpdateSchema(obj.GetType());
                List<string> columns = new List<string>();
                List<object> values = new List<object>();
                foreach (PropertyInfo property in Dictionary.GetProperties(obj.GetType()))
                {
                    columns.Add(string.Format("[{0}] = @p{1}", property.Name, values.Count));
                    values.Add(property.GetValue(obj, null));
                }
                values.Add(obj.Oid);
                string update = string.Format("UPDATE [{0}] SET {1} WHERE [Oid] = @p{2}", obj.GetType().Name, string.Join(", ", columns), columns.Count);
                if (Command(update, values.ToArray()).ExecuteNonQuery() == 0)
                {
                    Command(string.Format("INSERT INTO [{0}] ([Oid]) VALUES (@p0)", obj.GetType().Name), obj.Oid).ExecuteNonQuery();
                    Command(update, values.ToArray()).ExecuteNonQuery();
                }
            }
            saved.Clear();
            deleted.Clear();
        }

        public void Dispose()
        {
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
