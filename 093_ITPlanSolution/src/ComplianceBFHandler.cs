/*
 * Expands one view definition into one copy per ComplianceControlSet for a business function. Each
 * copy takes the set's name as a suffix on its name and translated caption. Its Parameters hold
 * the set's reference as text, so the set is known once the view is opened. When no sets exist,
 * the returned array is empty.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{

    [AlfaClass("BusinessFunctionHandler")]
    public class ComplianceBFHandler : AlfaExecutable

    {
        public ComplianceBFHandler()
        {
        }

        [AlfaMethod("BusinessFunctionHandler", "OnGetBusinessFunction")]
        public virtual AlfaViewDefArray OnGetComplianceSets(AlfaBFunction aFun, AlfaViewDef aViewDef)
        {
            AlfaSql sql = new AlfaSql("ComplianceControlSet", "Name", "Name");
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            AlfaStrArray arr = ds.GetColumnStrArray("Name");

            AlfaViewDefArray viewDefs = new();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaViewDef viewDef = new AlfaViewDef();
                viewDef.Set(aViewDef);
                string name = ds.GetString(i, "Name");
                // For example, a view named "Compliance" and a set named "ISO" give
                // "Compliance-ISO".
                viewDef.Name = aViewDef.Name + "-" + name;
                viewDef.Caption = Tr.TranslateMM(aViewDef.Caption) + " - " + name;
                viewDef.Parameters = ds[i].Reference.ToString();
                viewDefs.Add(viewDef);
            }
            return viewDefs;
        }
    }
}
