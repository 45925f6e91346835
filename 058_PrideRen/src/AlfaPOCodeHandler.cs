using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// The script handler of a presentation object (view, application, diagram editor...): binds
    /// the methods of the object's definition to the configured assembly class, finds them by
    /// method type and runs the view's enter method.
    /// </summary>
    public class AlfaPOCodeHandler : AlfaCodeHandler
    {
        protected AlfaPresentationObject presObject;
        protected AlfaMethodArray methods = new AlfaMethodArray();

        public AlfaPOCodeHandler(AlfaPresentationObject anObj)
        {
            presObject = anObj;
        }

        /// <summary>The presentation object this handler runs scripts for.</summary>
        public AlfaPresentationObject PresentationObject
        {
            get { return presObject; }
        }

        /// <summary>
        /// Takes the assembly and class from the object's presentation definition when none were
        /// set, and the object's executable methods (a view's: its definition's and its controls'),
        /// the definitions' own, so that the executor binds the methods the object runs; then
        /// builds the executor.
        /// </summary>
        public override void InitCodeExecutor(AlfaAssemblyManager anAsmManager)
        {
            AlfaPresentationDef def = presObject != null ? presObject.ObjectDef : null;
            if (def != null && assemblyName == "" && assemblyClass == "")
            {
                assemblyName = def.AssemblyName ?? "";
                assemblyClass = def.AssemblyClass ?? "";
                methods = presObject.GetExecutableMethods();
            }
            base.InitCodeExecutor(anAsmManager);
            if (codeExecutor != null && presObject != null)
                presObject.OnCodeExecutorInitialized(codeExecutor);
        }

        public override AlfaMethodArray GetExecutableMethods()
        {
            return methods;
        }

        /// <summary>
        /// The first method of the given type, or null when the handler has none.
        /// </summary>
        public AlfaMethod FindMethodByType(string aMethodType)
        {
            AlfaMethodArray executable = GetExecutableMethods();
            return executable != null ? executable.FindByType(aMethodType) : null;
        }

        /// <summary>
        /// Runs the "OnEnterView" script method with the presentation object as its argument.
        /// Script errors are logged and do not stop the object from entering.
        /// </summary>
        public void OnEnterMethod()
        {
            AlfaMethod method = FindMethodByType("OnEnterView");
            if (codeExecutor == null || method == null || method.MethodInfo == null || presObject == null)
                return;

            try
            {
                codeExecutor.Execute(presObject.ModelSource.Context, method.MethodInfo, new object[] { presObject }, null);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
            }
        }
    }
}
