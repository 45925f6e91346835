namespace AlfaCore
{
    /// <summary>
    /// Condition an AlfaFilter tests a data set cell value against its argument. None is zero, so
    /// a filter with no operation set never matches. The values are stored as numbers, so new
    /// ones go at the end; they match the first values of AlfaDsFilterOperation.
    /// </summary>
    public enum AlfaFilterOperation
    {
        None,
        Contains,
        DoesNotContain,
        StartsWith,
        EndsWith,
        EqualTo,
        NotEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo,
        LessThan,
        LessThanOrEqualTo,
        Between,
        IsNull,
        IsNotNull,
        In,
        NotIn
    }
}
