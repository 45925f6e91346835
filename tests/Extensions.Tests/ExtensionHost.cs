using System;
using System.Linq;
using System.Reflection;
using AlfaCore;
using PrideRen;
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
        /// Starts the ADIF assistant whose editor view the handler type serves, as the engine's
        /// assistant manager starts it: the AssistantManager XML object names the assistant and its
        /// view, the view names the handler; the answer is the handler's PreprocessStartAssistant.
        /// </summary>
        public ErrorState StartAssistant(string anAssistant, Type aHandlerType, ADIF_Scheme aScheme)
        {
            MS.AssemblyManager.AddAssembly(aHandlerType.Assembly);
            AddXmlObject(AlfaAssistantManager.XMLOBJECT, "<AssistantManager><Assistant Name=\"" + anAssistant + "\" View=\"" + anAssistant
                + "_View\" ViewType=\"Editor\" Category=\"AdifImport\"/></AssistantManager>");
            MS.ViewManager.EditViews.Add(new AlfaViewDef { Name = anAssistant + "_View", AssemblyName = aHandlerType.Assembly.GetName().Name, AssemblyClass = aHandlerType.FullName });
            var assistants = new AlfaAssistantManager(MS);
            assistants.ReadFromDatabase();
            aScheme.Assistant = anAssistant;
            return assistants.PreprocessStartAssistant(aScheme);
        }

        /// <summary>
        /// The editor handler that a view naming the handler type gets, as the view's code handler
        /// finds it (the view's assembly and class, methods by their EditorHandler types).
        /// </summary>
        public AlfaCodeHandler_AutoMethods EditorHandler(Type aHandlerType)
        {
            MS.AssemblyManager.AddAssembly(aHandlerType.Assembly);
            var handler = new AlfaCodeHandler_AutoMethods("EditorHandler", "OnEnterView,OnGetControlData,OnGetPresentationData,OnButtonClick,OnExitView")
            {
                AssemblyName = aHandlerType.Assembly.GetName().Name,
                AssemblyClass = aHandlerType.FullName
            };
            handler.InitCodeExecutor(MS.AssemblyManager);
            return handler;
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
