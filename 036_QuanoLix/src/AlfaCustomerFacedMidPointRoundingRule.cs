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
        ToZero = 2,
        ROUND_AWAY_FROM_ZERO = AwayFromZero,
        ROUND_TO_EVEN = ToEven,
        ROUND_TO_ZERO = ToZero,
        // the names of the .NET Framework platform service and its tests
        CZ = AwayFromZero,
        USA = ToEven,
        RoundingDecimalPoint05ToOdd = ToZero,
    }
}
