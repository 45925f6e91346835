// Stand-in for General SQL Parser's small enums (gudusoft, not served by NuGet): ESetOperatorType,
// EComparisonType, EDbObjectType, ETableSource, ELiteralType, EInsertSource, EFunctionType; only
// the members this product calls and the values the parse gives.
namespace gudusoft.gsqlparser
{
    public enum ESetOperatorType
    {
        none,
        union,
        unionall,
        intersect,
        except,
    }

    public enum EComparisonType
    {
        unknown,
        equals,
        /// <summary>&lt;&gt;</summary>
        less_gt_t,
        /// <summary>!=</summary>
        excl_gt_t,
        /// <summary>&gt;&lt;</summary>
        greater_less_t,
        /// <summary>&lt;&lt;</summary>
        lesser_less_t,
        greaterThan,
        lessThan,
        greaterThanOrEqualTo,
        lessThanOrEqualTo,
        notGreaterThan,
        notLessThan,
    }

    public enum EDbObjectType
    {
        unknown,
        column,
        table,
        function,
    }

    public enum ETableSource
    {
        objectname,
        subquery,
        function,
        tableExpr,
    }

    public enum ELiteralType
    {
        literal_unknown,
        literal_string,
        literal_number,
        literal_null,
        literal_binary,
    }

    public enum EInsertSource
    {
        istValues,
        istQuery,
        istDefaultValues,
        istExecute,
    }

    /// <summary>
    /// Functions with a syntax of their own; a plain call is unknown_t.
    /// </summary>
    public enum EFunctionType
    {
        unknown_t,
        trim_t,
        extract_t,
        overlay_t,
        in_t,
        not_in_t,
        xmlpi_t,
        bit_or_agg_t,
        cast_t,
        convert_t,
    }
}
