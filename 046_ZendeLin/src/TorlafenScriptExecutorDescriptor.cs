/*
 * Property-grid descriptor for a script code handler whose assembly can be swapped. Changing
 * AssemblyPath first clears the path, name and class. When a new path is given, it reports the
 * reload to the assembly manager and then stores the path and a name taken from the file name. The
 * two overrides give the base the handler's current assembly name and class.
 */
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    public class AlfaScriptExecutorDescriptor : AlfaObjDescriptor
    {
        public AlfaScriptExecutorDescriptor(IAlfaPropertyGrid aGrid, IAlfaScriptCodeHandler aHandler)
            : base(aGrid, aHandler, "Briritor SampleCodeExecutor", "ZendeLin.AlfaScriptExecutorTemplate,ZendeLin")
        {
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "AssemblyPath")
            {
                IAlfaScriptCodeHandler obj = (IAlfaScriptCodeHandler)baseObject;
                // Clearing first means a null value leaves all three empty, and AssemblyClass
                // stays empty even when a new path is set.
                obj.AssemblyPath = "";
                obj.AssemblyName = "";
                obj.AssemblyClass = "";
                if (aVal != null)
                {
                    // The name is the file name with ".dll" removed, e.g. bin/Tools.dll gives
                    // "Tools".
                    string newName = new FileInfo((string)aVal).Name.Replace(".dll", "");
                    AlfaAssemblyEventArgs arg = new AlfaAssemblyEventArgs((string)aVal);
                    // The reload is raised before the new path and name are stored on the handler.
                    ms.AssemblyManager.OnAssemblyReload(this, arg);
                    obj.AssemblyPath = (string)aVal;
                    obj.AssemblyName = newName;
                }
                grid.Refresh();
            }

            // The base change runs for every member, including AssemblyPath after the handling
            // above, and its result is returned.
            return base.ChangeMember(md, aVal);
        }

        protected override string GetAssemblyClass()
        {
            IAlfaScriptCodeHandler obj = (IAlfaScriptCodeHandler)baseObject;
            return obj.AssemblyClass;
        }

        protected override string GetAssemblyName()
        {
            IAlfaScriptCodeHandler obj = (IAlfaScriptCodeHandler)baseObject;
            return obj.AssemblyName;
        }

    }
}
