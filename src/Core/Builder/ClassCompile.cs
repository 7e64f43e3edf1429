using System.CodeDom.Compiler;
using System.Reflection;
using System.Text;
using DevExpress.ExpressApp;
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
}
