/*
 * Supplies the portfolio view with the objects linked to the base reference through
 * BusinessSupport records. A BusinessProcess is matched against XObject and any other class
 * against YObject. The Object column is then deduplicated and filtered with RemoveIfClass on the
 * Application class id.
 */
using System;
using ZendeLin; 
using AlfaCore;  
using QuanoLix;  
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
	[AlfaClass ("PresentationObjectHandler")]
	public class BSP_ApplicationPortfolio : GroupObjectsPortfolioSvg
	{
		public BSP_ApplicationPortfolio () : base () { }
		
		protected override AlfaRefArray GetPortfolioObjects (AlfaPresentationObject anObject)
		{
			AlfaSql sql = new AlfaSql ("BusinessSupport", "Object", "");
			if( Cntx.GetClassName(anObject.BaseReference) == "BusinessProcess") {
				sql.Where = "XObject Contains '" + anObject.BaseReference?.ToString() + "'";
			}
			else {
				sql.Where = "YObject Contains '" + anObject.BaseReference?.ToString() + "'";
			}	
			// Several support records can name the same object, hence the deduplication that
			// follows.
			AlfaRefArray objectRefs = Cntx.GetDataSet(sql).GetColumnRefArray("Object");
			objectRefs.RemoveDuplications();
			objectRefs.RemoveIfClass(Cntx.GetClassId("Application"), false);
			return objectRefs;
		}

	}
}
