/*
 * Walks a tree of AlfaSqlItem nodes and reports each class property the query uses through the
 * callback given to the constructor. VisitAllProperties first reports the implicit REFSTR property
 * of the root class, then recurses through the tree. In plain mode a property node is reported by
 * class and property name, and so is the right-hand property of a comparison. Under a WHERE node
 * the _watchSpecialProperties flag switches to AnalyzeSpecialProperties, which reports only
 * filters on stereotype, name, boolean or enumeration properties, together with the literal values
 * they are compared to. Each WHERE child is walked twice, once in each mode, so its properties are
 * reported both ways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore.QuerySemanticAnalysis
{
    internal class AqlSemanticAnalyzerVisitor
    {
        /// <summary>
        /// Only these operators lead to a special-property report. The lookup is an exact,
        /// case-sensitive string match, so a lowercase "in" is ignored.
        /// </summary>
        private static readonly string[]
            _eligibleSpecialFieldOperations = ["=", "<>", "IN", "NOT IN"];

        private readonly Action<QueryPropertyUsedActionArgs> _onProperty;
        /// <summary>
        /// Set while recursing under a WHERE node and restored afterwards, so nested WHERE nodes do
        /// not leave it switched on.
        /// </summary>
        private bool _watchSpecialProperties;

        internal AqlSemanticAnalyzerVisitor(Action<QueryPropertyUsedActionArgs> anActionOnProperty)
        {
            _onProperty = anActionOnProperty;
            _watchSpecialProperties = false;
        }

        /// <summary>
        /// Trims the string, then strips one pair of enclosing single quotes if both ends have one.
        /// For example, "  'abc' " becomes "abc", while a lone "'" is returned unchanged because it
        /// is shorter than two characters.
        /// </summary>
        private static string RemoveSurroundingQuotes(string aStr)
        {
            if (string.IsNullOrEmpty(aStr))
            {
                return aStr;
            }

            aStr = aStr.Trim();
            int len = aStr.Length;

            if (len >= 2 && aStr.StartsWith("'") && aStr.EndsWith("'"))
            {
                return aStr.Substring(1, len - 2);
            }

            return aStr;
        }

        /// <summary>
        /// Flattens every value in the array into the pieces that GetQuotedStringsContents extracts
        /// using a single quote as the delimiter.
        /// </summary>
        private IEnumerable<string> SqlItemValueToEnum(AlfaSqlItemValueArray arr)
        {
            return arr.Cast<AlfaSqlItemValue>()
                .SelectMany(v => v.Val.GetQuotedStringsContents('\''));
        }

        /// <summary>
        /// Builds a special-usage report for one property comparison. The operator must be eligible
        /// and the property must fall into one of the special kinds. At least one literal value
        /// must also be recovered, otherwise the method returns without calling the callback.
        /// </summary>
        private void AnalyzeSpecialProperties(AlfaSqlItem anItem)
        {
            if (!_eligibleSpecialFieldOperations.Contains(anItem.Operator))
            {
                return;
            }

            string propName = anItem.Property.Name;
            string className = anItem.Class.Name;

            // The checks run in priority order. A property named STEREOTYPE or NAME is classified
            // by its name even when its type is boolean or it has enumeration info.
            var usageType = SpecialUsagePropertyType.None;
            if ("STEREOTYPE".Equals(propName, StringComparison.OrdinalIgnoreCase))
            {
                usageType = SpecialUsagePropertyType.Stereotype;
            }
            else if ("NAME".Equals(propName, StringComparison.OrdinalIgnoreCase))
            {
                usageType = SpecialUsagePropertyType.ObjectName;
            }
            else if (anItem.Property.Type == AlfaValueType.Boolean)
            {
                usageType = SpecialUsagePropertyType.Boolean;
            }
            else if (anItem.Property.EnumInfo.HasContent())
            {
                usageType = SpecialUsagePropertyType.Enumeration;
            }

            if (usageType == SpecialUsagePropertyType.None)
            {
                return;
            }

            // Among the eligible operators, only "<>" and "NOT IN" mark the values as excluded
            // rather than selected.
            bool usedAsExceptOf = anItem.Operator == "<>" || anItem.Operator.StartsWith("NOT ");

            var enums = new List<string>();
            if (usageType != SpecialUsagePropertyType.Boolean)
            {
                enums = SqlItemValueToEnum(anItem.Value).ToList();
            }
            else
            {
                // Boolean literals are normalised to "True"/"False". A quoted value goes through
                // bool.TryParse and then int.TryParse, so "'true'" gives True and "'0'" gives
                // False. A quoted value that parses as neither is dropped.
                foreach (string value in anItem.Value.Cast<AlfaSqlItemValue>().Select(v => v.Val))
                {
                    if (value.HasContent() && value.Trim().StartsWith("'"))
                    {
                        foreach (string unquotedVal in value.GetQuotedStringsContents('\'').ToList())
                        {
                            if (bool.TryParse(unquotedVal, out bool parsedBool))
                            {
                                enums.Add(parsedBool ? "True" : "False");
                            }
                            else if (int.TryParse(unquotedVal, out int parsedInt))
                            {
                                enums.Add(parsedInt == 0 ? "False" : "True");
                            }
                        }
                    }
                    else
                    {
                        // An unquoted list is split on commas and only integers are kept, with
                        // zero meaning False. For example, "1,0,2" yields True, False, True, which
                        // is reduced to True, False below.
                        string[] vals = value.Split(',');
                        foreach (string val in vals)
                        {
                            if (int.TryParse(val, out int parsedInt))
                            {
                                enums.Add(parsedInt == 0 ? "False" : "True");
                            }
                        }
                    }
                }

                enums = enums.Distinct().ToList();
            }

            // A comparison with no recognisable literals, such as one against another column,
            // produces no report.
            if (enums.Count == 0)
            {
                return;
            }

            _onProperty(new QueryPropertyUsedActionArgs
            {
                ClassName = className,
                PropertyName = propName,
                UsageType = usageType,
                UsedAsExceptOf = usedAsExceptOf,
                UsedValues = enums
            });
        }

        /// <summary>
        /// The REFSTR report always comes before any property found in the tree.
        /// </summary>
        internal void VisitAllProperties(AlfaSqlItem aSearchRoot)
        {
            VisitSearchRootDefaultProperties(aSearchRoot);
            VisitSqlItemClassProperties(aSearchRoot);
        }

        private void VisitSqlItemClassProperties(AlfaSqlItem anItem)
        {
            // Only property nodes with both a resolved class and a resolved property are reported.
            // Their children are still visited either way.
            if (anItem.Type == SqlNodeType.Property && anItem.Class != null && anItem.Property != null)
            {
                if (_watchSpecialProperties)
                {
                    AnalyzeSpecialProperties(anItem);
                }
                else
                {
                    _onProperty(new QueryPropertyUsedActionArgs
                    {
                        ClassName = anItem.Class.Name,
                        PropertyName = anItem.Property.Name
                    });
                    // A comparison between two properties also reports the right-hand side.
                    // Special mode skips this step.
                    if (anItem.RightClass != null && anItem.RightProperty != null)
                    {
                        _onProperty(new QueryPropertyUsedActionArgs
                        {
                            ClassName = anItem.RightClass.Name,
                            PropertyName = anItem.RightProperty.Name
                        });
                    }
                }
            }

            // A WHERE child is visited twice: first with the flag forced on, then by the
            // unconditional call below with the restored value. Other children are visited once.
            foreach (AlfaSqlItem child in anItem.Children)
            {
                if (child.Type == SqlNodeType.Where)
                {
                    bool oldValue = _watchSpecialProperties;
                    _watchSpecialProperties = true;
                    VisitSqlItemClassProperties(child);
                    _watchSpecialProperties = oldValue;
                }

                VisitSqlItemClassProperties(child);
            }
        }

        internal void VisitSearchRootDefaultProperties(AlfaSqlItem aSearchRoot)
        {
            // 1. Неявка выборка REFSTR из главного класса, если таковой есть
            string mainClassName = aSearchRoot?.Class?.Name;
            // A null root, or a root without a class, produces no REFSTR report. The
            // null-conditional accesses make this safe.
            if (mainClassName.HasContent())
            {
                _onProperty(new QueryPropertyUsedActionArgs
                {
                    ClassName = mainClassName,
                    PropertyName = "REFSTR"
                });
            }
        }
    }
}
