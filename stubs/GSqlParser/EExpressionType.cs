// Stand-in for General SQL Parser's EExpressionType (gudusoft, not served by NuGet): the members
// this product calls and the kinds the parse gives.
namespace gudusoft.gsqlparser
{
    public enum EExpressionType
    {
        unknown_t,
        simple_object_name_t,
        simple_constant_t,
        function_t,
        subquery_t,
        case_t,
        list_t,
        parenthesis_t,
        /// <summary>A comparison; ComparisonType says which.</summary>
        simple_comparison_t,
        /// <summary>Not given by this parse: an "=" comparison is simple_comparison_t.</summary>
        equal_t,
        /// <summary>DECLARE @v = ... or SET @v = ...</summary>
        assignment_t,
        between_t,
        in_t,
        pattern_matching_t,
        exists_t,
        null_t,
        logical_and_t,
        logical_or_t,
        logical_not_t,
        plus_t,
        minus_t,
        times_t,
        divide_t,
        modulo_t,
        bitwise_and_t,
        bitwise_or_t,
        bitwise_xor_t,
        unary_minus_t,
        unary_plus_t,
        unary_bitwise_not_t,
        concatenate_t,
    }
}
