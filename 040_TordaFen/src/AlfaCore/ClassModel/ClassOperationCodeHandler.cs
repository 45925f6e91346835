/*
 * Selects the code that runs a class's operations and loads it. The handler names the class's
 * assembly and handler class, or fixed defaults, and CreateClassHandler loads that code through
 * the model source's assembly manager and gives it the model source context.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.ClassModelDefs;

namespace AlfaCore.ClassModel
{
    public class ClassOperationCodeHandler : AlfaCodeHandler
    {
        public const string DEFAULT_HANDLER_ASSEMBLY = "ITPlan";
        public const string DEFAULT_HANDLER_CLASS = "ITPlanSolution.ClassHandler_Standard";

        ClassOperationCodeHandler(AlfaModelSource ms, AlfaClass aClass)
        {
            this.AssemblyName = aClass.AssemblyName;
            // Without a handler class, both assembly and class take the defaults, replacing the
            // class's own assembly name.
            if (aClass.AssemblyClass.IsDefined())
            {
                this.AssemblyClass = aClass.AssemblyClass;
            }
            else
            {
                this.AssemblyName = DEFAULT_HANDLER_ASSEMBLY;
                this.AssemblyClass = DEFAULT_HANDLER_CLASS;
            }
        }

        public static IClassHandler CreateClassHandler(AlfaModelSource ms, AlfaClass aClass)
        {
            ClassOperationCodeHandler handler = new ClassOperationCodeHandler(ms, aClass);
            handler.InitCodeExecutor(ms.AssemblyManager);
            // The as cast yields null when the loaded code does not implement IClassHandler, and
            // that null is returned without a context.
            IClassHandler result = handler.CodeExecutor.Executable as IClassHandler;
            if (result != null)
            {
                result.SetContext(ms.Context);
            }
            return result;
        }


    }
}
