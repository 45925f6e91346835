/*
 * A base code handler that finds methods in a user assembly class through AlfaMethodAttribute.
 * InitCodeExecutor scans the public and non-public instance methods of the class it gets from the
 * assembly manager. For each method with an attribute whose ClassType equals the category, it
 * records the name and method type, then calls the base. The two Execute overloads look up a
 * recorded method by type. The generic one returns default when nothing is found, while the void
 * one throws AlfaSystemException.
 */
using QuanoLix;
using AlfaCore;
using System.Reflection;

namespace PrideRen;

public class AlfaCodeHandler_AutoMethods : AlfaCodeHandler
{
    protected string classCategory = "";

    protected AlfaStrArray methodTypes = new AlfaStrArray();

    protected AlfaMethodArray methods = new AlfaMethodArray();

    public AlfaCodeHandler_AutoMethods(string aClassCategory, string aMethodTypes)
    {
        classCategory = aClassCategory;
        // The comma-separated list is split into separate method type names.
        methodTypes.Set(aMethodTypes, ',');
    }

    public override void InitCodeExecutor(AlfaAssemblyManager anAsmManager)
    {
        MethodInfo[] methodInfo = anAsmManager.GetClass(this.assemblyName, this.assemblyClass).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (MethodInfo methodInfo1 in methodInfo)
        {
            // Inherited attributes count too.
            foreach (AlfaMethodAttribute customAttribute in methodInfo1.GetCustomAttributes(typeof (AlfaMethodAttribute), true))
            {
                if (customAttribute.ClassType == classCategory)
                {
                    AlfaMethod alfaMethod = new AlfaMethod()
                    {
                        Name = methodInfo1.Name,
                        Type = customAttribute.MethodType
                    };
                    methods.Add(alfaMethod);
                    // Stops at the first matching attribute, so a method is recorded at most once.
                    break;
                }
            }
        }

        base.InitCodeExecutor(anAsmManager);
    }

    public override AlfaMethodArray GetExecutableMethods()
    {
        return methods;
    }

    public T Execute<T>(IAlfaContext aCntx, string aMethodType, object[] args)
    {
        ErrorState errorState = new ErrorState();
        AlfaMethod methodByType = methods.FindByType(aMethodType);
        // A missing method is not an error here; the caller simply gets default(T).
        if (methodByType == null || methodByType.MethodInfo == (MethodInfo) null)
            return default (T);
        object obj = codeExecutor.Execute(aCntx, methodByType.MethodInfo, args, typeof (T));
        // A null result or one of another type also yields default(T).
        return obj is T ? (T) obj : default (T);
    }

    public void Execute(IAlfaContext aCntx, string aMethodType, object[] args)
    {
        ErrorState errorState = new ErrorState();
        AlfaMethod methodByType = methods.FindByType(aMethodType);
        if (methodByType == null || methodByType.MethodInfo == (MethodInfo) null)
            throw new AlfaSystemException(string.Format(Tr.Translate("Method {0} not found"), (object) aMethodType));
        codeExecutor.Execute(aCntx, methodByType.MethodInfo, args);
    }
}
