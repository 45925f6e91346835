/*
 * Names the comparisons a data-set filter offers: text matching, equality, ordering, a range, null
 * tests and set membership. None is 0 and so is the default.
 */
namespace AlfaCore
{
    using QuanoLix;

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
    }
}
