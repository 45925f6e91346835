using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// What a budget or project cost template works on: its stereotype, the project report, the
    /// project cost definition type, monetary type and fiscal year, and the budget read for it.
    /// </summary>
    public class BudgetCntx
    {
        public string DCTStereotype { get; set; }

        public AlfaReference ProjectReport { get; set; } = new AlfaReference();

        public string ProjectCostDefType { get; set; }

        public string MonetaryType { get; set; }

        public int FiscalYear { get; set; }

        public Budget BudgetInfo { get; set; }
    }
}
