/*
 * Supplies the objects drawn by an SVG portfolio. These are the applications that provide a
 * business service linked to the base function, taken from the Provider column of matching
 * BusinessService rows.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_ApplicationAssesmentPortfolio : GroupObjectsPortfolioSvg
    {

        public BFN_ApplicationAssesmentPortfolio()
        {
        }

        protected override AlfaRefArray GetPortfolioObjects(AlfaPresentationObject anObject)
        {
			int appClassID = Cntx.GetClassId( "Application" );
			AlfaSql sql = new AlfaSql("BusinessService","Name,Provider");
			sql.Where = "(AND Function Contains '" +anObject.BaseReference.ToString() +"' Provider TypeOf '" + appClassID.ToString() + "')";
			AlfaDataSet ds = Cntx.GetDataSet( sql );
			AlfaRefArray arr = ds.GetColumnRefArray("Provider");
			// An application that provides several services for the function appears once per
			// service, so duplicates are dropped here.
			arr.RemoveDuplications();
			return arr;
        }
    }
}
