using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Web designer of the class model: the explorer lists the model's classes, the property grid
    /// shows the selected one. The expand desktop creates it in its "ClassDesigner" view.
    /// </summary>
    public partial class AlfaClassDesigner : WebDesignerBase
    {
        public const string ModuleName = "ClassDesigner";

        public AlfaClassDesigner(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            settingsKey = ModuleName;
        }

        public override string GetExpandModuleName()
        {
            return ModuleName;
        }

        public override string GetExpandCaption()
        {
            return Tr.Translate("Class Designer");
        }

        public override void Init()
        {
            base.Init();
            explorer = new AlfaExplorer(ms);
            grid = new AlfaPresentationPropertyGrid(ms, this) { Id = id + "_grid" };
            RescanTree(null);
        }

        public override void RescanTree(object aSelObj)
        {
            explorer.rootNode = new AlfaExplNode();
            if (explorer.rootNode.CreateNode(Tr.Translate("Classes")) is AlfaExplNode classRoot)
            {
                classRoot.Tag = "Classes";
                ms.Classes.SortByName();
                for (int i = 0; i < ms.Classes.Count; i++)
                {
                    AlfaClass aClass = ms.Classes[i];
                    // The design-light mode shows the public classes only.
                    if (!IsDesignMode && aClass.Visibility != Visibility.Visible) continue;
                    if (classRoot.CreateNode(aClass.Name) is AlfaExplNode node)
                    {
                        node.Tag = aClass;
                        if (aClass == aSelObj) explorer.SelectedNode = node;
                    }
                }
            }
        }
    

        /// <summary>
        /// Turns the audit of the public and protected classes of the array on or off; the changed
        /// classes are marked for the next save.
        /// </summary>
        public static void ChangeClassAudit(AlfaModelSource ms, AlfaClassArray aClasses, bool bOn)
        {
            for (int i = 0; i < aClasses.Count; i++)
            {
                AlfaClass aClass = aClasses[i];
                if (aClass.IsPrivate || aClass.Audit == bOn) continue;
                aClass.Audit = bOn;
                ms.ExpandManager.SetChanges(aClass);
            }
        }

        /// <summary>
        /// Turns the instance data translation (bAutomated: the automated translation) of the public
        /// and protected classes of the array on or off and returns how many classes changed.
        /// </summary>
        public static int ChangeClassDataTranslation(AlfaModelSource ms, AlfaClassArray aClasses, bool bOn, bool bAutomated)
        {
            int count = 0;
            for (int i = 0; i < aClasses.Count; i++)
            {
                AlfaClass aClass = aClasses[i];
                if (aClass.IsPrivate) continue;
                if (bAutomated)
                {
                    if (aClass.IsInstanceAutoTranslatable == bOn) continue;
                    aClass.IsInstanceAutoTranslatable = bOn;
                }
                else
                {
                    if (aClass.EnableInstanceTranslation == bOn) continue;
                    aClass.EnableInstanceTranslation = bOn;
                }
                ms.ExpandManager.SetChanges(aClass);
                count++;
            }
            return count;
        }
    }
}
