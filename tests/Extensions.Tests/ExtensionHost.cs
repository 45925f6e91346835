using System;
using System.Linq;
using System.Reflection;
using AlfaCore;
using QuanoLix;

namespace Extensions.Tests
{
    /// <summary>
    /// A model source without a repository, with the extension definitions and configuration XML
    /// objects a test gives, and the engine's lookup of an extension's handlers.
    /// </summary>
    internal class ExtensionHost
    {
        public readonly AlfaModelSource MS;
        public readonly AlfaExtensionManager Extensions;

        public ExtensionHost()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            MS = new AlfaModelSource(true);
            Extensions = new AlfaExtensionManager(MS);
        }

        /// <summary>
        /// Defines the extension as the ExtensionManager XML object does (its name and assembly)
        /// and makes the assembly known to the assembly manager as the server loads it.
        /// </summary>
        public void DefineExtension(AlfaExtensions aName, Assembly anAssembly)
        {
            MS.AssemblyManager.AddAssembly(anAssembly);
            Extensions.Extensions.Add(new AlfaExtension { Name = aName, Assembly = anAssembly.GetName().Name });
        }

        public void AddXmlObject(string aName, string anXmlDef, string anXsd = "")
        {
            MS.ViewManager.XmlObjects.Add(new AlfaXmlObject { Name = aName, XmlDef = anXmlDef, XmlXsd = anXsd });
        }

        /// <summary>
        /// Calls the handler's method that carries [AlfaMethod(classType, methodType)] (the first
        /// one, as the engine's code handler does); an exception of the job is thrown as it is.
        /// </summary>
        public static object CallJob(object aHandler, string aClassType, string aMethodType, params object[] args)
        {
            MethodInfo method = aHandler.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(m => m.GetCustomAttributes(typeof(AlfaMethodAttribute), true).Cast<AlfaMethodAttribute>()
                    .Any(a => a.ClassType == aClassType && a.MethodType == aMethodType));
            try
            {
                return method.Invoke(aHandler, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
