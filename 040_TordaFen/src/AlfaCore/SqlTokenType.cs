/*
 * Token kinds for query text: literals, keywords, join keywords, aggregates, delimiters,
 * comparison signs, parameters and end markers. Only Junk has an explicit value, so every other
 * member's number is its position. Inserting a member in the middle shifts every later number.
 */
namespace AlfaCore
{
    public enum SqlTokenType
    {
        Junk = 0,
        Number,
        FPNumber,
        SQString,
        DQString,
        Id,
        SysDate,
        Current_User,
        Locale,
        Find,
        Where,
        Show,
        Sort,
        Instructions,
        EndOfInstructions,
        XML,
        Subclasses,
        And,
        Or,
        Is,
        Not,
        Null,
        Like,
        Contains,
        ContainsOR,
        TypeOf,
        In,
        Between,
        Upper,
        Lower,
        Desc,
        Repeat,
        AutoDSInfo,
        EscapeChar,
        Mandates,
        MaxRecCount,
        ExecuteInstructions,
        All,
        Distinct,
        AuditTime,
        On,
        As,

        // OUTER JOIN KEYWORDS
        InnerJoin,
        LeftJoin,
        RightJoin,
        FullJoin,

        // ARITHMETIC OPERATOR
        Min,
        Max,
        Sum,
        Avg,
        Count,

        // DELIMITERS
        LeftPar,
        RightPar,
        Comma,
        SemiColumn,
        Dot,

        // ARITHMETIC OPERATOR SIGNS
        EqualSign,
        NotEqualSign,
        MoreSign,
        MoreEqualSign,
        LessSign,
        LessEqualSign,

        //Parameters
        Param,

        /// <summary>
        /// Counting up from Junk at zero, Eof is 63 and ListEnd is 64; ListEnd is the last member.
        /// </summary>
        Eof,
        ListEnd
    }
}
