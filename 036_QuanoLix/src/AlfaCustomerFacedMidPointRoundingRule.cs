namespace QuanoLix
{
    /// <summary>
    /// Orta noktadaki değerlerin yuvarlanma kuralı.
    /// </summary>
    public enum AlfaCustomerFacedMidPointRoundingRule
    {
        /// <summary>
        /// AwayFromZero = 0 is the default rule.
        /// </summary>
        AwayFromZero = 0,
        ToEven = 1,
        ToZero = 2
    }
}
