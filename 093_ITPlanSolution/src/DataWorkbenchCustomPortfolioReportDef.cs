/*
 * Ties a portfolio report definition to one data workbench: the constructor stores the workbench,
 * and six public constants give fixed column names for the X, Y, P, transparency, image and
 * tooltip values.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.DataWorkbench;

namespace ITPlanSolution
{
    public class DataWorkbenchCustomPortfolioReportDef : PortfolioReportDef // Portfolio DW Define
    {
        public const string DefXValColumnDW = "ALFA_XVALUE_COL";
        public const string DefYValColumnDW = "ALFA_YVALUE_COL";
        public const string DefPValColumnDW = "ALFA_PVALUE_COL";
        public const string DefTransparencyColumnDW = "ALFA_TRANSPARENCY_COL";
        public const string DefImageColumnDW = "ALFA_IMAGE_COL";
        public const string DefTooltipColumnDW = "ALFA_TOOLTIP_COL";

        /// <summary>
        /// Stored by the constructor exactly as passed, including null.
        /// </summary>
        private PrideRen.DataWorkbench.AlfaDataWorkbench _dw;

        public DataWorkbenchCustomPortfolioReportDef(PrideRen.DataWorkbench.AlfaDataWorkbench dw) 
        {
            _dw = dw;
        }
    }
}
