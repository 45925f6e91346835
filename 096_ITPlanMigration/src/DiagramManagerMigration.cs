/*
 * Brings stored diagram definitions handled by ITPlanSolution.ReportDiagramHandler in the ITPlan
 * assembly into line with the method list of a freshly created report diagram definition. The
 * DiagramManager is saved only if something changed.
 */
using AlfaCore;
using ZendeLin;
using QuanoLix;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class DiagramManagerMigration : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateCustomDiagramDefinitions(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = aHelper.MS;
            // The new definition serves only as a template of expected methods and is never added
            // to the manager.
            AlfaDiagramDescription reportDiagramDef = AlfaDiagramDescription.CreateReportDiagramDef(null);
            bool bChanges = false;
            foreach (AlfaDiagramDescription diag in ms.DiagramManager.DiagramDefs)
            {
                if (diag.AssemblyName != @"ITPlan" || diag.AssemblyClass != @"ITPlanSolution.ReportDiagramHandler")
                    continue;

                foreach (AlfaMethod meth in reportDiagramDef.Methods)
                {
                    // Methods are matched by type. A missing type is added under the template's
                    // name, and an existing one with a different name is renamed; extra methods on
                    // the diagram are kept.
                    AlfaMethod diagMeth = diag.Methods.FindByType(meth.Type);
                    if (null == diagMeth)
                    {
                        diag.Methods.Add(new AlfaMethod(meth.Name, meth.Type));
                        bChanges = true;
                        diag.Changed = true;
                    }
                    else if (diagMeth.Name != meth.Name)
                    {
                        diagMeth.Name = meth.Name;
                        bChanges = true;
                        diag.Changed = true;
                    }
                }

            }

            if (bChanges)
            {
                ms.DiagramManager.SaveIntoDatabase();
            }


        }
    }
}
