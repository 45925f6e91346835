/*
 * Holds the two string keys that distinguish income from cost monetary types.
 */
namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// TypeName: BudgetMonetaryType
    /// </summary>
    public static class BudgetMonetaryType
    {
        public const string IncomeType = "IncomeType";
        public const string CostType = "CostType";
    }
}
