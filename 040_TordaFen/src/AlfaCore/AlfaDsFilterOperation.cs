namespace AlfaCore
{
    using QuanoLix;

    /// <summary>
    /// None is zero, so a filter with no operation set applies no condition.
    /// </summary>
    public enum AlfaDsFilterOperation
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
        NotIn,
        NotEvaluated = 16,
        NotEquals = 17,
        NotDefinedValue = 18,
        NotContains = 19,
        IsNotEmpty = 20,
        IsEmpty = 21,
        Include = 22,
        DefinedValue = 24,
        LesserOrEqualThan = 25,
        LessEquals = 26,
        IncludeSet = 28,
        GreaterOrEqualThan = 29,
        GreaterEquals = 30,
        Exclude = 31,
    }
}
