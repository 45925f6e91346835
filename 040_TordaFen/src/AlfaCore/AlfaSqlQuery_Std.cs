using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The standard dialect of the ALFA Query Language (BRIRITOR_QUERY_400, built by
    /// AlfaSqlParser_Std): one class (FIND), a search tree under a class root whose
    /// conditions AlfaSqlItem.GetSearchText40 renders, and show properties of that class.
    /// <para>
    /// Composed from the files beside it: the WHERE text is the GetSearchText40 text of the
    /// search tree (classes set by AlfaSqlItem.SetClass), joined by AND with the references
    /// (WhereRefs), the subclasses, the run time mandate mask and the audit time
    /// (AlfaSqlQuery.AddRootConditions). The select of GetSqlText is the layout
    /// AlfaModelSource.GetDataSetDirect reads: REFSTR, MANDATEMASK, then the columns of each
    /// show property; GetSqlTextReferenceOnly gives REFSTR first (GetDataSetIndirect).
    /// </para>
    /// <para>
    /// Choices the files leave open: subclasses restrict the root table by their class id
    /// (the prefix of REFSTR) rather than reading their own tables; the columns of the sort
    /// properties are added to the reference-only select so that DISTINCT and ORDER BY agree;
    /// without sort properties no ORDER BY is written.
    /// </para>
    /// </summary>
    public class AlfaSqlQuery_Std : AlfaSqlQuery
    {
        public AlfaSqlQuery_Std(AlfaModelSource aSource)
        {
            ms = aSource;
        }

        /// <summary>
        /// The search root is the class node of the FIND class (the builders show it as the class
        /// node); the WHERE block adds its conditions below it.
        /// </summary>
        public override AlfaSqlItem CreateSearchRoot()
        {
            SearchRoot = new AlfaSqlItem(ms, null, SqlNodeType.Class);
            return SearchRoot;
        }

        /// <summary>
        /// The select root is a class node named after the search root; the SHOW block adds
        /// its property paths below it.
        /// </summary>
        public override AlfaSqlItem CreateSelectRoot()
        {
            SelectRoot = new AlfaSqlItem(ms, null, SqlNodeType.Class);
            if (SearchRoot != null)
            {
                SelectRoot.Name = SearchRoot.Name;
            }
            return SelectRoot;
        }

        /// <summary>
        /// Builds the select tree of a version 4 query from its show properties: one property
        /// node per step of each dotted path, shared by paths with the same beginning.
        /// </summary>
        public override void CreateSelectTree()
        {
            AlfaSqlItem root = CreateSelectRoot();
            foreach (AlfaQueryProperty qp in showProps)
            {
                if (!qp.IsProperty)
                {
                    continue;
                }
                AlfaStrArray path = new AlfaStrArray(qp.Name, '.');
                AlfaSqlItem current = root;
                foreach (string step in path)
                {
                    AlfaSqlItem next = null;
                    foreach (AlfaSqlItem child in current.Children)
                    {
                        if (child.Type == SqlNodeType.Property && child.PropName == step)
                        {
                            next = child;
                            break;
                        }
                    }
                    if (next == null)
                    {
                        next = current.AddChild(SqlNodeType.Property);
                        next.Name = step;
                        next.PropName = step;
                    }
                    current = next;
                }
            }
        }

        public override void PrepareSearchRoot(AlfaClass aClass)
        {
            if (SearchRoot == null)
            {
                RescanError("Invalid root item.");
            }
            SearchRoot.SetClass(aClass);
        }

        internal override void PrepareQuery(AlfaClass aClass)
        {
            PrepareSearchRoot(aClass);
            if (SelectRoot != null)
            {
                SelectRoot.SetClass(aClass);
            }
        }

        /// <summary>
        /// The properties at the ends of the select tree (the shown paths).
        /// </summary>
        public override AlfaPropertyArray GetSelectProperties()
        {
            AlfaPropertyArray props = new AlfaPropertyArray();
            if (SelectRoot == null)
            {
                return props;
            }
            if (SelectRoot.Class == null)
            {
                PrepareQuery(GetRootClass());
            }
            AddLeafProperties(props);
            return props;
        }

        public override void ReplaceClassAlias(string oldAlias, string newAlias)
        {
            SearchRoot?.ReplaceAlias(oldAlias, newAlias);
            SelectRoot?.ReplaceAlias(oldAlias, newAlias);
            ReplaceClassAliasInProperties(oldAlias, newAlias);
        }

        public override AlfaValue Aggregate(string aFun, AlfaValue val)
        {
            return AggregateContainer(aFun, val);
        }

        /// <summary>
        /// True when every show property is a column of the root table that
        /// AlfaModelSource can read straight from the select (no path, no function, no
        /// indicator, no calculated property) and every sort property is such a column.
        /// </summary>
        public override bool IsSqlScalar()
        {
            AlfaClass rootClass = GetRootClass();
            foreach (AlfaQueryProperty qp in showProps)
            {
                if (!qp.IsProperty || qp.IsSubSelectField || qp.Function != "" || qp.Name.Contains("."))
                {
                    return false;
                }
                AlfaClass aClass = ms.FindClassByName(qp.ClassName);
                AlfaProperty p = aClass?.GetProperty(qp.Name);
                if (p == null || p.IsCalculated || !IsDirectReadType(p.Type))
                {
                    return false;
                }
            }
            foreach (AlfaQueryProperty qp in sortProps)
            {
                if (qp.Name.Contains(".") || rootClass.GetProperty(qp.Name) == null)
                {
                    return false;
                }
            }
            return true;
        }

        public override string GetWhereText()
        {
            AlfaClass rootClass = SearchRoot?.Class;
            if (rootClass == null)
            {
                rootClass = GetRootClass();
                PrepareQuery(rootClass);
            }
            return GetWhereText(rootClass, GetTableName(rootClass));
        }

        private string GetWhereText(AlfaClass aClass, string aTableName)
        {
            List<string> conditions = new List<string>();
            foreach (AlfaSqlItem child in SearchRoot.Children)
            {
                string text = "";
                child.GetSearchText40(ref text, this);
                conditions.Add(text);
            }
            AddRootConditions(conditions, aTableName, aClass);
            return JoinWhereConditions(conditions);
        }

        private string GetSortColumn(AlfaClass aClass, string aTableName, AlfaQueryProperty qp)
        {
            AlfaProperty p = aClass.GetProperty(qp.Name);
            if (p == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("The property {0}.{1} does not exist."), aClass.Name, qp.Name));
            }
            return aTableName + "." + aClass.DBFieldName(p);
        }

        private string GetSelectStart()
        {
            return Distinct ? "SELECT DISTINCT " : "SELECT ";
        }

        /// <summary>
        /// SELECT REFSTR, MANDATEMASK and the columns of the show properties of the root class.
        /// </summary>
        public override string GetSqlText()
        {
            AlfaClass rootClass = GetRootClass();
            PrepareQuery(rootClass);
            string table = GetTableName(rootClass);
            string columns = table + ".REFSTR, " + table + ".MANDATEMASK";
            foreach (AlfaQueryProperty qp in showProps)
            {
                if (!qp.IsProperty || qp.Name.Contains("."))
                {
                    continue;
                }
                AlfaProperty p = rootClass.GetProperty(qp.Name);
                if (p == null)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("The property {0}.{1} does not exist."), rootClass.Name, qp.Name));
                }
                columns += GetPropertyColumns(table, rootClass, p);
            }
            columns = AddSortColumnsForDistinct(columns, qp => GetSortColumn(rootClass, table, qp));
            string sql = GetSelectStart() + columns + " FROM " + table;
            string where = GetWhereText(rootClass, table);
            if (where != "")
            {
                sql += " " + where;
            }
            return sql + GetOrderByText(qp => GetSortColumn(rootClass, table, qp));
        }

        /// <summary>
        /// SELECT REFSTR (and the sort columns) of the queried instances.
        /// </summary>
        public override string GetSqlTextReferenceOnly()
        {
            AlfaClass rootClass = GetRootClass();
            PrepareQuery(rootClass);
            string table = GetTableName(rootClass);
            string columns = table + ".REFSTR";
            foreach (AlfaQueryProperty qp in sortProps)
            {
                columns += ", " + GetSortColumn(rootClass, table, qp);
            }
            string sql = GetSelectStart() + columns + " FROM " + table;
            string where = GetWhereText(rootClass, table);
            if (where != "")
            {
                sql += " " + where;
            }
            return sql + GetOrderByText(qp => GetSortColumn(rootClass, table, qp));
        }

        /// <summary>
        /// The select list of the database viewer (SelectListBuilderForDbView) over the root
        /// table, with the same conditions and ordering.
        /// </summary>
        public override string GetSqlTextForDbView(bool filterShowProperties, bool excludeReferenceProperties, bool excludeBooleanProperties, bool excludeColorProperties, bool excludeIcons, bool excludeLastUpdate)
        {
            AlfaClass rootClass = GetRootClass();
            PrepareQuery(rootClass);
            string table = GetRootItemTableName();
            SelectListBuilderForDbView builder = new SelectListBuilderForDbView(this, table, filterShowProperties, excludeReferenceProperties,
                                                                                excludeBooleanProperties, excludeColorProperties, excludeIcons, excludeLastUpdate);
            string sql = GetSelectStart() + builder.GetSelectListString() + " FROM " + table;
            string where = GetWhereText(rootClass, table);
            if (where != "")
            {
                sql += " " + where;
            }
            return sql + GetOrderByText(qp => GetSortColumn(rootClass, table, qp));
        }

        protected override IEnumerable<Tuple<AlfaClass, string>> GetQueryClassesWithTableNamesForDbView()
        {
            AlfaClass rootClass = GetRootClass();
            yield return Tuple.Create(rootClass, GetTableName(rootClass));
        }

        protected override string GetRootItemTableName()
        {
            return GetTableName(GetRootClass());
        }

        /// <summary>
        /// The query text (BRIRITOR_QUERY_400) that AlfaSqlParser_Std reads back: the search
        /// tree through AlfaSqlItem.GetPlainTextWhere, the plain show properties as a version 4
        /// SHOW list, the other blocks, and QUERY_XML when show properties need more than a name.
        /// </summary>
        public override string GetBriritorText()
        {
            string text = "BRIRITOR_QUERY_400\r\n";
            if (Locale != -1)
            {
                text += "LOCALE_ID " + Locale.ToString() + "\r\n";
            }
            text += "FIND " + (Distinct ? "DISTINCT " : "") + SearchRoot.Name + "\r\n";

            string where = "";
            foreach (AlfaSqlItem child in SearchRoot.Children)
            {
                child.GetPlainTextWhere(ref where, 1);
            }
            if (where.Trim() != "")
            {
                text += "WHERE\r\n" + where;
                if (!where.EndsWith("\r\n"))
                {
                    text += "\r\n";
                }
            }

            bool bExtended = HasExtendedShowProperties();
            string show = "";
            foreach (AlfaQueryProperty qp in showProps)
            {
                if (!qp.IsProperty || qp.Function != "")
                {
                    continue;
                }
                string name = IsKeyWord(qp.Name) ? "\"" + qp.Name + "\"" : qp.Name;
                show += "      " + name;
                if (!string.IsNullOrEmpty(qp.ShowName))
                {
                    show += " \"" + qp.ShowName + "\"";
                }
                show += "\r\n";
            }
            if (show != "")
            {
                text += "SHOW\r\n" + show;
            }

            text += GetTrailingBlocksText(qp => qp.Name, bExtended);
            return text;
        }

        public override void ReadXml(string anXmlStr)
        {
            ReadQueryDefXml(anXmlStr);
        }
    }
}
