using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Helpers shared by the two dialects (AlfaSqlQuery_Std and AlfaSqlQuery_Ext). They compose
    /// SQL pieces from the schema the rest of the core names: one table per class
    /// (GetTableName), the columns REFSTR and MANDATEMASK, DBFieldName of a property, the
    /// translated column "_" + data culture and the rich text columns of
    /// AlfaTranslationManager.GetDBColNameRTSufix, in the order in which AlfaModelSource reads a
    /// record (AlfaTrValue.ReadTranslationsFromRecord / ReadRichTextTranslationsFromRecord).
    /// </summary>
    public abstract partial class AlfaSqlQuery
    {
        /// <summary>
        /// The character that opens a parameter name in an AQL text (the scanner reads '@' and
        /// ':' as parameter starts; '@' is the AQL one, as in @TODAY or @CURRENT_MANDATE).
        /// </summary>
        public const string PrefixIAQLParam = "@";

        /// <summary>
        /// The value types AlfaModelSource reads straight from a select column; a query whose
        /// show properties have other types is read indirectly (references first).
        /// </summary>
        protected static bool IsDirectReadType(AlfaValueType aType)
        {
            switch (aType)
            {
                case AlfaValueType.String:
                case AlfaValueType.Memo:
                case AlfaValueType.Text:
                case AlfaValueType.Boolean:
                case AlfaValueType.Reference:
                case AlfaValueType.Date:
                case AlfaValueType.Time:
                case AlfaValueType.DateTime:
                case AlfaValueType.Real:
                case AlfaValueType.Integer:
                case AlfaValueType.Enum:
                case AlfaValueType.Url:
                case AlfaValueType.Email:
                case AlfaValueType.ByteArray:
                case AlfaValueType.Picture:
                    return true;
            }
            return false;
        }

        /// <summary>Adds the properties of the leaves of the select tree (those that have one).</summary>
        protected void AddLeafProperties(AlfaPropertyArray props)
        {
            AlfaSqlItemArray leaves = new AlfaSqlItemArray();
            SelectRoot.GetLeafItems(leaves);
            foreach (AlfaSqlItem leaf in leaves)
            {
                AlfaProperty p = leaf.GetProperty();
                if (p != null)
                {
                    props.Add(p);
                }
            }
        }

        /// <summary>
        /// The root class of the query: the first type of the search root (the FIND class),
        /// else the class its name or alias stands for.
        /// </summary>
        protected AlfaClass GetRootClass()
        {
            if (SearchRoot == null)
            {
                throw new AlfaCoreException(Tr.Translate("Invalid root item."));
            }
            string className = SearchRoot.TypeInfo.Count > 0 ? SearchRoot.TypeInfo[0] : GetClassByAlias(SearchRoot.Name);
            AlfaClass aClass = ms.FindClassByName(className);
            if (aClass == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find the class: {0}"), className));
            }
            return aClass;
        }

        /// <summary>
        /// The select columns of one property, each preceded by ", ": the column itself and, for
        /// Memo and LongString properties (the only ones AlfaModelSource reads more columns for),
        /// the column of the current data culture when translated and the rich text columns, in
        /// the order AlfaModelSource reads them from a record.
        /// </summary>
        protected string GetPropertyColumns(string aPrefix, AlfaClass aClass, AlfaProperty aProp)
        {
            string column = aPrefix + "." + aClass.DBFieldName(aProp);
            string columns = ", " + column;
            if (aProp.Type != AlfaValueType.Memo && aProp.Type != AlfaValueType.Text)
            {
                return columns;
            }
            bool translated = aClass.EnableInstanceTranslation && aProp.IsTranslatable;
            int current = ms.DataCulture;
            if (translated && current != AlfaMultiCultureManager.Invariant && current != -1
                && ms.SourceManager.cultureManager.DataCultures.Contains(current))
            {
                columns += ", " + column + "_" + current.ToString();
            }

            if (aClass.GetEffectiveHasRichText(aProp) && current != -1)
            {
                int baseCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                if (current == AlfaMultiCultureManager.Invariant)
                {
                    current = baseCulture;
                }
                columns += ", " + column + AlfaTranslationManager.GetDBColNameRTSufix(baseCulture, baseCulture);
                foreach (int culture in DBSchemeManager.GetRichTextCultureIds(ms.SourceManager.cultureManager.DataCultures, translated, baseCulture))
                {
                    if (culture != baseCulture && culture == current)
                    {
                        columns += ", " + column + AlfaTranslationManager.GetDBColNameRTSufix(baseCulture, culture);
                    }
                }
            }
            return columns;
        }

        /// <summary>
        /// Conditions that do not come from the search tree: the queried references
        /// (WhereRefs), the concrete subclasses (their class id prefixes the reference, as in
        /// the "FROMREF LIKE 'id-%'" tests of AlfaSqlItem), the run time mandate mask and the
        /// audit time of the class table.
        /// </summary>
        protected void AddRootConditions(List<string> conditions, string aPrefix, AlfaClass aClass)
        {
            if (whereRefs.Count > 0)
            {
                conditions.Add(aPrefix + ".REFSTR IN " + whereRefs.ToString_AQL());
            }

            if (subClasses.Count > 0)
            {
                List<string> likes = new List<string>();
                foreach (string subClassName in subClasses)
                {
                    AlfaClass subClass = ms.FindClassByName(subClassName);
                    if (subClass == null)
                    {
                        throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find the class: {0}"), subClassName));
                    }
                    likes.Add(aPrefix + ".REFSTR LIKE '" + subClass.Id.ToString() + "-%'");
                }
                conditions.Add("(" + string.Join(" OR ", likes) + ")");
            }

            if (mandates != 0 && aClass.HasMandates)
            {
                string mandatemaskColumn = aPrefix + ".MANDATEMASK";
                conditions.Add("((bitand(" + mandatemaskColumn + "," + mandates.ToString() + ") <> 0) OR " + mandatemaskColumn + " IS NULL)");
            }

            string audit = GetAuditStatement("", aClass, aPrefix);
            if (audit.Trim() != "")
            {
                conditions.Add(audit.Trim());
            }
        }

        /// <summary>
        /// With DISTINCT the ordering columns must be selected: appends the sort columns that
        /// the select list does not hold yet (after the read columns, so the layout stays).
        /// </summary>
        protected string AddSortColumnsForDistinct(string aColumns, Func<AlfaQueryProperty, string> aColumnOf)
        {
            if (!bDistinct || sortOrder == SqlSortOrder.None)
            {
                return aColumns;
            }
            List<string> present = new List<string>(aColumns.Split(new string[] { ", " }, StringSplitOptions.None));
            foreach (AlfaQueryProperty qp in sortProps)
            {
                string column = aColumnOf(qp);
                if (!present.Contains(column))
                {
                    present.Add(column);
                    aColumns += ", " + column;
                }
            }
            return aColumns;
        }

        /// <summary>
        /// "WHERE c1 AND c2 ..." or an empty string without conditions.
        /// </summary>
        protected static string JoinWhereConditions(List<string> conditions)
        {
            List<string> parts = new List<string>();
            foreach (string condition in conditions)
            {
                if (condition != null && condition.Trim() != "")
                {
                    parts.Add("(" + condition.Trim() + ")");
                }
            }
            if (parts.Count == 0)
            {
                return "";
            }
            return "WHERE " + string.Join(" AND ", parts);
        }

        /// <summary>
        /// "ORDER BY c1, c2 [DESC]" from the sort properties; aColumnOf gives the column of one
        /// sort property. SortOrder None gives no ordering.
        /// </summary>
        protected string GetOrderByText(Func<AlfaQueryProperty, string> aColumnOf)
        {
            if (sortProps.Count == 0 || sortOrder == SqlSortOrder.None)
            {
                return "";
            }
            List<string> columns = new List<string>();
            foreach (AlfaQueryProperty qp in sortProps)
            {
                columns.Add(aColumnOf(qp));
            }
            string orderBy = " ORDER BY " + string.Join(", ", columns);
            if (sortOrder == SqlSortOrder.Descending)
            {
                orderBy += " DESC";
            }
            return orderBy;
        }

        /// <summary>
        /// The blocks of the query text that follow SHOW, with the keywords of the scanner
        /// (SORT ... DESC, SUBCLASSES, REPEAT, AUTODSINFO, ESCAPECHAR, RTMANDATEMASK,
        /// MAXRECCOUNT, AUDITTIME, INSTRUCTIONS, and QUERY_XML last, as it is read to the end).
        /// </summary>
        protected string GetTrailingBlocksText(Func<AlfaQueryProperty, string> aSortNameOf, bool bWithXml)
        {
            string text = "";
            if (sortProps.Count > 0)
            {
                List<string> names = new List<string>();
                foreach (AlfaQueryProperty qp in sortProps)
                {
                    names.Add(aSortNameOf(qp));
                }
                text += "SORT " + string.Join(" ", names);
                if (sortOrder == SqlSortOrder.Descending)
                {
                    text += " DESC";
                }
                text += "\r\n";
            }
            if (subClasses.Count > 0)
            {
                text += "SUBCLASSES " + string.Join(" ", subClasses) + "\r\n";
            }
            if (bRepeatValues)
            {
                text += "REPEAT\r\n";
            }
            if (bAutoDSInfo)
            {
                text += "AUTODSINFO\r\n";
            }
            if (EscapeCharDefined)
            {
                text += "ESCAPECHAR '" + escapeChar + "'\r\n";
            }
            if (mandates != 0)
            {
                text += "RTMANDATEMASK " + mandates.ToString() + "\r\n";
            }
            if (maxRecCount != -1)
            {
                text += "MAXRECCOUNT " + maxRecCount.ToString() + "\r\n";
            }
            if (auditTime != DateTime.MinValue)
            {
                text += "AUDITTIME '" + auditTime.ToString(GetAuditTimeInfo()) + "'\r\n";
            }
            if (instructions != "")
            {
                text += GetInstructionsTextBlock();
            }
            if (bWithXml)
            {
                string xml = GetXmlText();
                if (xml != "")
                {
                    text += "QUERY_XML\r\n" + xml + "\r\n";
                }
            }
            return text;
        }

        /// <summary>
        /// Reads the QueryDef element written by WriteXml: its ShowProperty elements replace the
        /// show properties, its SortProperty elements (if any) the sort properties.
        /// </summary>
        protected void ReadQueryDefXml(string anXmlStr)
        {
            AlfaQueryPropArray newShowProps = new AlfaQueryPropArray();
            AlfaQueryPropArray newSortProps = new AlfaQueryPropArray();
            using (XmlReader reader = XmlReader.Create(new StringReader(anXmlStr)))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (reader.Name == "ShowProperty" || reader.Name == "SortProperty")
                    {
                        bool isShow = reader.Name == "ShowProperty";
                        AlfaQueryProperty qp = new AlfaQueryProperty();
                        qp.ReadXml(reader);
                        if (isShow)
                        {
                            newShowProps.Add(qp);
                        }
                        else
                        {
                            newSortProps.Add(qp);
                        }
                    }
                }
            }
            showProps.Clear();
            foreach (AlfaQueryProperty qp in newShowProps)
            {
                showProps.Add(qp);
            }
            if (newSortProps.Count > 0)
            {
                sortProps.Clear();
                foreach (AlfaQueryProperty qp in newSortProps)
                {
                    sortProps.Add(qp);
                }
            }
        }

        /// <summary>
        /// Aggregates the elements of a container value (a path through references or arrays
        /// gives one). Only COUNT (to an Int) and AVG (to a Real) change the value, as they are
        /// the functions for which AlfaModelSource gives a container column a scalar type; any
        /// other function, or a value that is no container, is returned unchanged.
        /// </summary>
        protected static AlfaValue AggregateContainer(string aFun, AlfaValue val)
        {
            if (val == null || !val.IsContainer() || string.IsNullOrEmpty(aFun))
            {
                return val;
            }
            string fun = aFun.ToUpperInvariant();
            if (fun.StartsWith("AQL_"))
            {
                fun = fun.Substring(4);
            }

            List<double> numbers = new List<double>();
            int count = 0;
            if (val.Defined())
            {
                if (val is AlfaIntCValue)
                {
                    foreach (int i in ((AlfaIntCValue)val).Datum)
                    {
                        if (i != int.MinValue)
                        {
                            numbers.Add(i);
                        }
                        count++;
                    }
                }
                else if (val is AlfaRealCValue)
                {
                    foreach (double d in ((AlfaRealCValue)val).Datum)
                    {
                        if (!double.IsNaN(d) && d != double.MinValue)
                        {
                            numbers.Add(d);
                        }
                        count++;
                    }
                }
                else if (val is AlfaStrCValue)
                {
                    count = ((AlfaStrCValue)val).Datum.Count;
                }
                else if (val is AlfaRefCValue)
                {
                    count = ((AlfaRefCValue)val).Datum.Count;
                }
                else if (val is AlfaDateTimeCValue)
                {
                    count = ((AlfaDateTimeCValue)val).Datum.Count;
                }
            }

            switch (fun)
            {
                case "COUNT":
                    return new AlfaIntValue(count);
                case "AVG":
                    if (numbers.Count == 0)
                    {
                        return new AlfaRealValue();
                    }
                    double sum = 0;
                    foreach (double d in numbers)
                    {
                        sum += d;
                    }
                    return new AlfaRealValue(sum / numbers.Count);
            }
            return val;
        }

        /// <summary>
        /// Replaces an alias in the show and sort properties.
        /// </summary>
        protected void ReplaceClassAliasInProperties(string oldAlias, string newAlias)
        {
            foreach (AlfaQueryProperty qp in showProps)
            {
                if (qp.ClassAlias == oldAlias)
                {
                    qp.ClassAlias = newAlias;
                }
            }
            foreach (AlfaQueryProperty qp in sortProps)
            {
                if (qp.ClassAlias == oldAlias)
                {
                    qp.ClassAlias = newAlias;
                }
            }
        }
    }
}
