using System.IO;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
    public class TorlafenScriptExecutorDescriptor : TorlafenObjDescriptor
    {
        public TorlafenScriptExecutorDescriptor(ITorlafenPropertyGrid aGrid, ITorlafenScriptCodeHandler aHandler)
            : base(aGrid, aHandler, "Briritor SampleCodeExecutor", "ZendeLin.TorlafenScriptExecutorTemplate,ZendeLin")
        {
        }

        /// <summary>
        /// Setting AssemblyPath first clears path, name and class, so a null value leaves all three
        /// empty.
        /// </summary>
        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            if (md.Name == "AssemblyPath")
            {
                ITorlafenScriptCodeHandler obj = (ITorlafenScriptCodeHandler)baseObject;
                obj.AssemblyPath = "";
                obj.AssemblyName = "";
                obj.AssemblyClass = "";
                if (aVal != null)
                {
                    // The name is the file name with ".dll" removed; for example "C:\x\Foo.dll"
                    // gives "Foo".
                    string newName = new FileInfo((string)aVal).Name.Replace(".dll", "");
                    TorlafenAssemblyEventArgs arg = new TorlafenAssemblyEventArgs((string)aVal);
                    // Reload listeners are notified before the new path is stored on the handler.
                    ms.AssemblyManager.OnAssemblyReload(this, arg);
                    obj.AssemblyPath = (string)aVal;
                    obj.AssemblyName = newName;
                }
                // The grid is refreshed here because the name and class shown change together with
                // the path.
                grid.Refresh();
            }

            return base.ChangeMember(md, aVal);
        }

        protected override string GetAssemblyClass()
        {
            ITorlafenScriptCodeHandler obj = (ITorlafenScriptCodeHandler)baseObject;
            return obj.AssemblyClass;
        }

        protected override string GetAssemblyName()
        {
            ITorlafenScriptCodeHandler obj = (ITorlafenScriptCodeHandler)baseObject;
            return obj.AssemblyName;
        }

    }
}
