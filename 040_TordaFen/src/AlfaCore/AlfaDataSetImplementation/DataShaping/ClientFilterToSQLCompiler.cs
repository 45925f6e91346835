/*
 * Translates a DevExtreme-style client filter, given as nested lists, into an SQL WHERE fragment.
 * Column names are mapped through a supplied dictionary of query properties and value types.
 * CompileImpl recursively classifies each list as a group, a negation or a comparison and builds a
 * small tree of FilterElement nodes. ToSQLString then renders that tree into a fully parenthesised
 * SQL string. Values are escaped per type and inlined as literals, and LIKE patterns escape
 * wildcards with a backslash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using QuanoLix.Exceptions;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping
{
    public class ClientFilterToSQLCompiler
    {
        /// <summary>
        /// Maps a client column name to the query property that provides its SQL name and to the
        /// value type that controls literal formatting. Duplicate keys make the constructor throw.
        /// </summary>
        readonly Dictionary<string, (AlfaQueryProperty, AlfaValueType)> _columnNamesToQueryProperties;
        const string CONTAINS = "contains";
        const string NOT_CONTAINS = "notcontains";
        const string STARTS_WITH = "startswith";
        const string ENDS_WITH = "endswith";
        readonly BooleanRangeHelper _boolRangeHelper=new();

        public ClientFilterToSQLCompiler(IEnumerable<KeyValuePair<string, (AlfaQueryProperty, AlfaValueType)>> props)
        {
            _columnNamesToQueryProperties = props.ToDictionary();
        }

        public string Compile(IList filter)
        {
            return CompileImpl(filter).ToSQLString();
        }

        FilterElement CompileImpl(IList filter)
        {
            // Shapes: [child, "and", child, …] is a group, ["!", child] is a negation, and [col,
            // op, val] or [col, val] is a comparison. An empty list throws at filter[0].
            if (IsComplex(filter[0]))
                return CompileComplex(filter);
            return IsUnary(filter[0]) ? CompileUnary(filter) : CompileBinary(filter);
        }

        bool IsComplex(object el)
        {
            return el is IList && !(el is string);
        }

        bool IsUnary(object el)
        {
            return el.ToString() == "!";
        }

        FilterElement CompileUnary(IList filter)
        {
            return new UnaryFilterElement{Child=CompileImpl((IList)filter[1])};
        }

        FilterElement CompileBinary(IList filter)
        {
            var columnName = Convert.ToString(filter[0]);
            // The two-element form [col, val] means equality.
            var oper = filter.Count == 2 ? "=" : Convert.ToString(filter[1]);
            // The value is unwrapped from a JSON wrapper and stringified before type-specific
            // formatting; a null value becomes "".
            var val = Convert.ToString(DataLoadingUtilities.UnwrapJValue(filter[filter.Count == 2 ? 1 : 2]));
            if (!_columnNamesToQueryProperties.TryGetValue(columnName, out var colVals))
            {
                throw new AlfaDataShapingException(string.Format(Tr.Translate("Column name {0} does not have corresponding property descriptor"), columnName));
            }
            var (queryProp, valueType) = colVals;
            // Qualifies the column with its class alias when there is one, for example alias "t"
            // and name "Code" give "t.Code".
            var leftRowVarName = string.IsNullOrEmpty(queryProp.ClassAlias) ? queryProp.Name : queryProp.ClassAlias + "." + queryProp.Name;
            var retVal = new BinaryFilterElement{Left=new StopFilterElement{Value= leftRowVarName}};
            CompileBinaryOperation(retVal, oper, val, valueType);

            return retVal;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside an N'…' literal, for example "it's"
        /// becomes "it''s".
        /// </summary>
        string dupQuotes(string src)
        {
            return src.Replace("'", "''");

        }
        /// <summary>
        /// Backslash is escaped first so the escapes added for _ and % are not doubled. For
        /// example, "5%_a" becomes "5\%\_a", matching the ESCAPE '\' clause.
        /// </summary>
        string ToLikeExpression(string src)
        {
            return src.Replace("\\", "\\\\").Replace("_", "\\_").Replace("%", "\\%");
        }

        void CompileBinaryOperation(BinaryFilterElement el, string rawOper, string rightRowVal, AlfaValueType vt)
        {
            string rightVal;
            switch (vt)
            {
                case AlfaValueType.AE:
                case AlfaValueType.Enum:
                case AlfaValueType.Reference:
                case AlfaValueType.StringArray:
                    rightVal = dupQuotes(rightRowVal);
                    break;
                // The value is parsed as a decimal with invariant culture and Float style, so
                // "1e3" becomes "1000". An empty value is kept empty and later rendered as NULL.
                case AlfaValueType.Integer:
                    if (string.IsNullOrEmpty(rightRowVal))
                        rightVal = string.Empty;
                    else if (decimal.TryParse(rightRowVal, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                        rightVal = number.ToString(CultureInfo.InvariantCulture);
                    else
                        throw new AlfaDataShapingException(string.Format(Tr.Translate("Could not recognize numeric value '{0}'"), rightRowVal));
                    break;
                case AlfaValueType.DateTime:
                    // Invariant ISO-style input is reformatted as day/month/year with a 24-hour
                    // time and then quoted like a string.
                    var date = DateTime.Parse(rightRowVal, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    rightVal = date.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    break;
                case AlfaValueType.Boolean:
                    // Only the helper's exact true or false strings are accepted; they become "1"
                    // or "0", and those are then quoted like any other non-integer value.
                    if(_boolRangeHelper.DoGetBoolString(true) == rightRowVal)
                        rightVal = "1";
                    else if (_boolRangeHelper.DoGetBoolString(false)==rightRowVal)
                        rightVal = "0";
                    else
                        throw new AlfaDataShapingException(string.Format(Tr.Translate("Could not recognize boolean value '{0}'"), rightRowVal));
                    break;
                default:
                    throw new AlfaDataShapingException(string.Format(Tr.Translate("Cannot convert {0} type to SQL"), vt));
            }

            switch (rawOper)
            {
                case "<=":
                case ">=":
                case "<":
                case "=":
                case ">":
                    el.Oper = rawOper;
                    // Only Integer values stay unquoted. For example, Integer 5 gives "5", and any
                    // other type gives "N'…'".
                    rightVal = (vt == AlfaValueType.Integer) ? (string.IsNullOrEmpty(rightVal) ? "NULL" : rightVal) : "N'" + rightVal + "'";
                    el.Right = new StopFilterElement { Value = rightVal };
                    break;
                case CONTAINS:
                    el.Oper = "LIKE";
                    // Renders as N'%value%' ESCAPE '\', so a literal % or _ in the value matches
                    // itself.
                    el.Right = new StopFilterElement { Value = "N'%" + ToLikeExpression(rightVal) + "%' ESCAPE '\\'" };
                    break;
                case STARTS_WITH:
                    el.Oper = "LIKE";
                    el.Right = new StopFilterElement { Value = "N'" + ToLikeExpression(rightVal) + "%' ESCAPE '\\'"  };
                    break;
                case ENDS_WITH:
                    el.Oper = "LIKE";
                    el.Right = new StopFilterElement { Value = "N'%" + ToLikeExpression(rightVal) + "' ESCAPE '\\'" };
                    break;
                case NOT_CONTAINS:
                    el.Oper = "NOT LIKE";
                    el.Right = new StopFilterElement { Value = "N'%" + ToLikeExpression(rightVal) + "%' ESCAPE '\\'" };
                    break;
                default:
                    throw new AlfaDataShapingException(string.Format(Tr.Translate("Unknown binary operation: {0}"), rawOper));
            }
        }

        /// <summary>
        /// Children are combined left to right with one operator per group. For [a, "or", b], the
        /// result is ( a OR b ). Adjacent children with no connector between them count as AND.
        /// </summary>
        FilterElement CompileComplex(IList filter)
        {
            var ebs = new List<FilterElement>();
            var and = true;
            var lastWasAnd = true;
            foreach (var el in filter)
            {
                if (el is IList list)
                {
                    var child = list;
                    if (IsComplex(child))
                    {
                        // The group operator is taken from the connector before each child. Once
                        // two children exist, a connector that differs from the established one is
                        // rejected, so [a, "or", b, "and", c] throws.
                        if (ebs.Count > 1 && and != lastWasAnd)
                            throw new AlfaDataShapingException(Tr.Translate("Cannot mix 'and' and 'or' inside single filter group."));
                        and = lastWasAnd;
                        ebs.Add(CompileImpl(child));
                        // Resets the default to AND for the next child, so a missing connector
                        // never carries an earlier "or" forward.
                        lastWasAnd = true;
                    }
                }
                else
                {
                    var token = Convert.ToString(el).ToLower();
                    lastWasAnd= token == "&" || token == "and";
                }
            }

            var oper = and ? "AND" : "OR";
            FilterElement result = null;
            foreach (var el in ebs)
            {
                // Folds left, so three children give ( ( a AND b ) AND c ). A group with no list
                // children returns null.
                result = result == null
                    ? el
                    : new BinaryFilterElement
                    {
                        Left = result,
                        Oper = oper,
                        Right = el
                    };
            }
            return result;
        }

        enum FilterElementType
        {
            Unary,
            Binary,
            Stop
        }

        /// <summary>
        /// The tree node rendered by Compile; ToSQLString recurses from the root.
        /// </summary>
        abstract class FilterElement
        {
            protected FilterElement()
            {
            } 
            internal FilterElementType ElementType{ get; set; }
            internal abstract string ToSQLString();

        }

        class UnaryFilterElement: FilterElement
        {
            internal UnaryFilterElement()
            {
                ElementType = FilterElementType.Unary;
            }

            internal FilterElement Child { get; set; }
            internal override string ToSQLString()
            {
                return "NOT (" + Child.ToSQLString() + ")";
            }
        }
        class BinaryFilterElement: FilterElement
        {
            internal BinaryFilterElement()
            {
                ElementType = FilterElementType.Binary;
            }

            internal string Oper { get; set; }
            internal FilterElement Left { get; set; }
            internal FilterElement Right { get; set; }

            /// <summary>
            /// Joining with spaces yields output such as "( t.Code = N'x' )", so every comparison
            /// and combination is parenthesised.
            /// </summary>
            internal override string ToSQLString()
            {
                return string.Join(" ", "(", Left.ToSQLString(), Oper, Right.ToSQLString(), ")");
            }
        }
        class StopFilterElement: FilterElement
        {
            internal StopFilterElement()
            {
                ElementType = FilterElementType.Stop;
            }

            internal string Value { get; set; }

            internal override string ToSQLString()
            {
                return Value;
            }
        }
    }
}
