/*
 * Supplies the portfolio objects for a demand graphic: the architecture elements DemandManager
 * returns for the base demand, passed through RemoveIfClass with the Application class id.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;



namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_ApplicationPortfolio : GroupObjectsPortfolioSvg
    {
        protected override AlfaRefArray GetPortfolioObjects(AlfaPresentationObject anObject)
        {
            AlfaReference demandRef = anObject.BaseReference;
            AlfaRefArray archElems = DemandManager.GetArchitectureElements(Cntx, demandRef);
            archElems.RemoveIfClass(Cntx.GetClassId("Application"));
            return archElems;
        }
    }
}
