/*
 * Drives the property-grid view of a percentage distribution report definition. The constructor
 * hides the Name row and sets the first visibility. Each accepted edit of ReportPresentationMode
 * re-runs SetMembersVisibility, so only the size setting for the chosen shape is shown.
 */
using System.Drawing;
using System.ComponentModel;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    public class PercentageDistributionListReportDescriptor : ReportQueryBaseDescriptor
    {
        #region constructors
        public PercentageDistributionListReportDescriptor(IAlfaPropertyGrid aGrid, PercentageDistributionReportDef anObject)
            : base(aGrid, anObject, "Report Description", typeof(PercentageDistributionReportTemplate).FullName + "," 
                + typeof(PercentageDistributionReportTemplate).Assembly.GetName().Name)
        {
            base.NameVisible = false;
            this.SetMembersVisibility();
        }
        #endregion

        #region overrides

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool res = base.ChangeMember(md, aVal);
            // A rejected change returns false before visibility is touched, so the visible rows
            // stay as they were.
            if (!res)
                return false;
            if (md.Name == "ReportPresentationMode")
                SetMembersVisibility();
            return res;
        }
        #endregion
        #region private methods
        private void SetMembersVisibility()
        {
            // Rectangle mode shows only BarHeight and Circle mode shows only
            // CircleDiameterInWidthPct; any other mode hides both. The cast throws if the wrapped
            // object is not a PercentageDistributionReportDef.
            PercentageDistributionReportDef aDefObj = (PercentageDistributionReportDef)this.baseObject;
            this.SetMemberVisible("BarHeight", 
                aDefObj.ReportPresentationMode == PercentageDistributionGraphics.DistributionPresentationMode.Rectangle);
            this.SetMemberVisible("CircleDiameterInWidthPct", 
                aDefObj.ReportPresentationMode == PercentageDistributionGraphics.DistributionPresentationMode.Circle);
        }

        #endregion
    }
}
