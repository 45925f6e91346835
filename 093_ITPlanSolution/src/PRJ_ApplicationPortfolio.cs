/*
 * Supplies the objects for a project's portfolio view. It takes the presentation object's base
 * reference as the project and queries the Application objects linked to that project through
 * ProjectArch rows, returning their references.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_ApplicationPortfolio : GroupObjectsPortfolioSvg
    {
        public PRJ_ApplicationPortfolio() : base()
        {
        }

        protected override AlfaRefArray GetPortfolioObjects(AlfaPresentationObject anObject)
        {
            AlfaReference ProjectRef = anObject.BaseReference;

            AlfaSql sql = new AlfaSql("Application", "");
            sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Object = Application.REFSTR\r\nINNERJOIN Project ON ProjectArch.Project = Project.REFSTR";
            sql.Where = "Project.REFSTR = '" + ProjectRef + "'";

            return Cntx.GetDataSet(sql).GetRowsReferences();
        }
    }
}
