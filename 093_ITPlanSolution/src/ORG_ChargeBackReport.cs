/*
 * Narrows the inherited charge-back report to ICTObjects whose Owner contains the organization
 * reference, plus the objects ICTObjectManager returns for them.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_ChargeBackReport : ObjectChargeBackReport
    {
        public ORG_ChargeBackReport()
            : base()
        {
        }
        
        public override AlfaRefArray GetObjects(AlfaReference aBaseReference)
		{
			AlfaRefArray allRefs = new AlfaRefArray();
			
			AlfaSql sql = new AlfaSql("ICTObject", "Owner");
			sql.Where = "Owner CONTAINS " + aBaseReference.ToSqlString();
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			// With no owned objects an empty array is returned, so the base report keeps its empty
			// captioned grid.
			if(ds.Count == 0)
				return allRefs;
			
			AlfaRefArray objRefs = ds.GetRowsReferences();
			allRefs = ICTObjectManager.GetObjects(Cntx, objRefs);
			
			// The owned objects are appended after their related objects; the organization itself
			// is not included.
			allRefs.Add(objRefs);
			return allRefs;
		}    }
}
