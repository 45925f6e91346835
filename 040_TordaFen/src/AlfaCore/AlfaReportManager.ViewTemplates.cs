using System;
using System.Reflection;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaReportManager
    {
        /// <summary>
        /// Builds the report's view with the create-view method of its template: the template's
        /// CreateViewMethod names it as "assembly.namespace.class.method", a static method taking
        /// (model source, report). An empty template name or a template without that method leaves
        /// the report as it is; an assembly, class or method that cannot be found throws.
        /// </summary>
        public void CreateReportViewFromTemplate(AlfaReport aReport)
        {
            string templateName = aReport.Template.Trim();
            if (string.IsNullOrEmpty(templateName))
                return;
            string method = Templates.FindByName(templateName)?.CreateViewMethod;
            if (string.IsNullOrEmpty(method))
                return;
            int lastDot = method.LastIndexOf('.');
            int firstDot = method.IndexOf('.');
            if (firstDot <= 0 || lastDot <= firstDot)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the method {0}"), method));
            string assemblyName = method.Substring(0, firstDot);
            string className = method.Substring(firstDot + 1, lastDot - firstDot - 1);
            string methodName = method.Substring(lastDot + 1);
            Assembly assembly = ms.AssemblyManager.GetAssembly(assemblyName);
            if (assembly == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the assembly {0}"), assemblyName));
            Type classType = assembly.GetType(className);
            if (classType == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the class {0} in assembly {1}"), className, assemblyName));
            MethodInfo methodInfo = classType.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (methodInfo == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the method {0} in class {1}"), methodName, className));
            methodInfo.Invoke(null, new object[] { ms, aReport });
        }
    }
}
