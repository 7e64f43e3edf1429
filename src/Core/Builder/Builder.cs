/*
 * Generates C# source with one class per custom BO of the loaded Software, compiles it in memory
 * and registers the resulting types with XafTypesInfo. It also copies or removes objects between
 * two XPO sessions, matching them by Oid. ClassBuilder reads SoftwareSingleton.Software, so
 * LoadSoftware must have run first. SyncBOObjects sends each BO through Update before its
 * properties, so that their BO references resolve against objects already in the target.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text;
using DevExpress.ExpressApp;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using Microsoft.CSharp;
using QuabeRa.Builder.Core.BusinessObjects;

namespace QuabeRa.Builder.Core.Builder
{
    public static class ClassCompile
    {
        public static Assembly ClassBuilder()
        {
            StringBuilder code = new StringBuilder("using System;\n");
            foreach (BO bo in SoftwareSingleton.Software.CustomObjects)
            {
                // Spaces are stripped, so a BO named "Sales Order" yields the class SalesOrder.
                code.AppendFormat("public class {0} : DevExpress.Persistent.BaseImpl.BaseObject\n{{\n", bo.BOName.Replace(" ", ""));
                foreach (BOProperty property in bo.Properties)
                    code.AppendFormat("    public {0} {1} {{ get; set; }}\n", property.PropertyType, property.PropertyName.Replace(" ", ""));
                code.Append("}\n");
            }
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(new string[] { typeof(XafTypesInfo).Assembly.Location }) { GenerateInMemory = true }, code.ToString());
            XafTypesInfo.Instance.AddRange(results.CompiledAssembly.GetTypes());
            return results.CompiledAssembly;
        }
    }

    public static class SoftwareUpdateHelper
    {
        public static void SyncDeletedObjects(Session source, Type type, Session target)
        {
            // A null criteria selects every object of the type; each one whose Oid the source
            // lacks is deleted.
            foreach (BaseObject obj in target.GetObjects(type, null))
                if (source.GetObjectByKey(type, obj.Oid) == null)
                    target.Delete(obj);
        }

        public static BaseObject Update(Session source, BaseObject obj, Session target)
        {
            // Reuses the target object with the same Oid when there is one, otherwise creates a
            // new instance of the source object's type.
            BaseObject copy = (BaseObject)(target.GetObjectByKey(obj.GetType(), obj.Oid) ?? Activator.CreateInstance(obj.GetType()));
            foreach (PropertyInfo property in target.Dictionary.GetProperties(obj.GetType()))
            {
                object value = property.GetValue(obj, null);
                // A reference is replaced by the target's object with the same Oid, so the copy
                // never points into the source session; a referenced object missing from the
                // target becomes null.
                if (value is BaseObject)
                    value = target.GetObjectByKey(property.PropertyType, ((BaseObject)value).Oid);
                property.SetValue(copy, value, null);
            }
            target.Save(copy);
            return copy;
        }

        public static void SyncBOObjects(Software sw, Software oldSoftware)
        {
            foreach (BO bo in sw.CustomObjects)
            {
                Update(sw.Session, bo, oldSoftware.Session);
                foreach (BOProperty property in bo.Properties)
                    Update(sw.Session, property, oldSoftware.Session);
            }
        }
    }
}
