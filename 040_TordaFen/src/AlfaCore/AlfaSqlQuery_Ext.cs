using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The extended dialect of the ALFA Query Language (BRIRITOR_QUERY_500, built by
    /// AlfaSqlParser_Ext): a root class with an optional alias (FIND X AS a), joined classes
    /// (a From node below the search root with InnerJoin/LeftJoin/RightJoin/FullJoin children,
    /// each holding its ON expression), a Where node, and show and sort properties named
    /// alias.property.
    /// <para>
    /// Composed from the files beside it: classes are set by AlfaSqlItem.SetAllClasses through
    /// ClassAliasList; the WHERE text is the AlfaSqlItem.GetSearchText text of the where tree
    /// plus the root conditions of AlfaSqlQuery.AddRootConditions; the ON text of a join is
    /// AlfaSqlItem.GetCompareText, whose relation alias AAR_n (n = position of the join) is
    /// joined to the relations table (FROMREF/TOREF/PROPERTY) just before the class when the
    /// join compares a Reference2 property; a class is named by its alias when the alias
    /// differs from the class name, else by its table, as GetSearchText does. GetSqlText gives
    /// the layout AlfaModelSource.GetDataSetDirectForExtendedQuery reads (root REFSTR,
    /// MANDATEMASK, then the columns of the show properties), GetSqlTextReferenceOnly the one
    /// of GetDataSetIndirectForExtendedQuery (root REFSTR, MANDATEMASK, then REFSTR of each
    /// joined class).
    /// </para>
    /// <para>
    /// Choices the files leave open: the audit filter of a joined class goes into its ON
    /// condition (so outer joins keep their rows); aggregate functions of show properties are
    /// applied by Aggregate on the values read, not in SQL (such queries are not scalar);
    /// subclasses restrict the root by class id; one relation alias serves one join.
    /// </para>
    /// </summary>
    public class AlfaSqlQuery_Ext : AlfaSqlQuery
    {
        public AlfaSqlQuery_Ext(AlfaModelSource aSource)
        {
            ms = aSource;
        }

        public override bool IsStandardQuery => false;

        /// <summary>
        /// The From node below the search root (the parser and the web query builder write From).
        /// </summary>
        public override AlfaSqlItem FromRoot => FindRootChild(SqlNodeType.From);

        /// <summary>
        /// The Where node below the search root (the parser and the web query builder write Where).
        /// </summary>
        public override AlfaSqlItem WhereRoot => FindRootChild(SqlNodeType.Where);

        private AlfaSqlItem FindRootChild(SqlNodeType aType)
        {
            if (SearchRoot == null)
            {
                return null;
            }
            foreach (AlfaSqlItem child in SearchRoot.Children)
            {
                if (child.Type == aType)
                {
                    return child;
                }
            }
            return null;
        }

        public override string GetClassByAlias(string aClassName)
        {
            string className = classAliasList[aClassName] as string;
            return className ?? aClassName;
        }

        public override AlfaSqlItem CreateSearchRoot()
        {
            SearchRoot = new AlfaSqlItem(ms, null, SqlNodeType.Class);
            return SearchRoot;
        }

        public override AlfaSqlItem CreateSelectRoot()
        {
            SelectRoot = new AlfaSqlItem(ms, null, SqlNodeType.Select);
            return SelectRoot;
        }

        /// <summary>
        /// Builds the select tree from the show properties: one class node per class or alias,
        /// with a property node per step of the property path (found again with
        /// AlfaSqlItem.FindItemByPath_Ext).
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
                path.Insert(0, qp.GetClassName());
                if (root.FindItemByPath_Ext(path, 0) != null)
                {
                    continue;
                }

                AlfaSqlItem current = null;
                foreach (AlfaSqlItem child in root.Children)
                {
                    if (child.Type == SqlNodeType.Class && child.Name == path[0])
                    {
                        current = child;
                        break;
                    }
                }
                if (current == null)
                {
                    current = root.AddChild(SqlNodeType.Class);
                    current.Name = path[0];
                }
                for (int i = 1; i < path.Count; i++)
                {
                    AlfaSqlItem next = null;
                    foreach (AlfaSqlItem child in current.Children)
                    {
                        if (child.Type == SqlNodeType.Property && child.PropName == path[i])
                        {
                            next = child;
                            break;
                        }
                    }
                    if (next == null)
                    {
                        next = current.AddChild(SqlNodeType.Property);
                        next.PropName = path[i];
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
            // The root alias stands for the root class (the parser registers it; a tree built
            // in code may not have).
            if (SearchRoot.Name != "" && !classAliasList.ContainsKey(SearchRoot.Name))
            {
                classAliasList.Add(SearchRoot.Name, aClass.Name);
            }
            SearchRoot.SetAllClasses(aClass, classAliasList);
        }

        internal override void PrepareQuery(AlfaClass aClass)
        {
            PrepareSearchRoot(aClass);
            if (SelectRoot != null)
            {
                SelectRoot.SetAllClasses(aClass, classAliasList);
            }
        }

        public override AlfaPropertyArray GetSelectProperties()
        {
            AlfaPropertyArray props = new AlfaPropertyArray();
            if (SelectRoot == null)
            {
                return props;
            }
            PrepareQuery(GetRootClass());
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
        /// True when every show property is a plain column of one of the queried classes that
        /// AlfaModelSource reads straight from the select (no path, function, indicator or
        /// sub-select) and every sort property is such a column.
        /// </summary>
        public override bool IsSqlScalar()
        {
            foreach (AlfaQueryProperty qp in showProps)
            {
                if (!qp.IsProperty || qp.IsSubSelectField || qp.Function != "" || qp.Name.Contains("."))
                {
                    return false;
                }
                AlfaClass aClass = ms.FindClassByName(qp.ClassName);
                AlfaProperty p = aClass?.GetProperty(qp.Name);
                if (p == null || !IsDirectReadType(p.Type))
                {
                    return false;
                }
            }
            foreach (AlfaQueryProperty qp in sortProps)
            {
                AlfaClass aClass = ms.FindClassByName(qp.ClassName);
                if (qp.Name.Contains(".") || aClass?.GetProperty(qp.Name) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The class an alias (or class name) stands for.
        /// </summary>
        private AlfaClass GetClassOfAlias(string anAlias)
        {
            string className = GetClassByAlias(anAlias);
            AlfaClass aClass = ms.FindClassByName(className);
            if (aClass == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find the class: {0}"), className));
            }
            return aClass;
        }

        /// <summary>
        /// The name that qualifies the columns of a class in the SQL: the alias when it differs
        /// from the class name, else the (audit) table name.
        /// </summary>
        private string GetPrefix(string anAlias)
        {
            AlfaClass aClass = GetClassOfAlias(anAlias);
            return anAlias != aClass.Name ? anAlias : GetTableName(aClass);
        }

        private string GetFromItem(string anAlias)
        {
            AlfaClass aClass = GetClassOfAlias(anAlias);
            string table = GetTableName(aClass);
            return anAlias != aClass.Name ? table + " " + anAlias : table;
        }

        private string GetRootAlias()
        {
            return SearchRoot.Name != "" ? SearchRoot.Name : GetRootClass().Name;
        }

        private List<AlfaSqlItem> GetJoins()
        {
            List<AlfaSqlItem> joins = new List<AlfaSqlItem>();
            AlfaSqlItem from = FromRoot;
            if (from != null)
            {
                foreach (AlfaSqlItem join in from.Children)
                {
                    joins.Add(join);
                }
            }
            return joins;
        }

        private static string GetJoinKeyword(SqlNodeType aType)
        {
            switch (aType)
            {
                case SqlNodeType.LeftJoin:
                    return "LEFT OUTER JOIN";
                case SqlNodeType.RightJoin:
                    return "RIGHT OUTER JOIN";
                case SqlNodeType.FullJoin:
                    return "FULL OUTER JOIN";
            }
            return "INNER JOIN";
        }

        /// <summary>
        /// The condition on the relations table that GetCompareText leaves out: the property
        /// and the side of the comparison that is already in the FROM clause.
        /// </summary>
        private string GetRelationCondition(AlfaSqlItem aJoin, AlfaSqlItem anItem, string aRelAlias)
        {
            bool leftIsNew = anItem.Name == aJoin.Name;
            bool leftIsRef2 = anItem.Property != null && anItem.Property.Type == AlfaValueType.Reference2;
            string relProp = leftIsRef2 ? anItem.PropName : anItem.RightPropName;
            string cond = aRelAlias + ".PROPERTY = '" + relProp + "' AND ";
            if (leftIsNew)
            {
                string otherPrefix = GetPrefix(anItem.RightClassName);
                cond += leftIsRef2
                    ? aRelAlias + ".TOREF = " + otherPrefix + "." + anItem.RightProperty.TechName
                    : aRelAlias + ".FROMREF = " + otherPrefix + ".REFSTR";
            }
            else
            {
                string otherPrefix = GetPrefix(anItem.Name);
                cond += leftIsRef2
                    ? aRelAlias + ".FROMREF = " + otherPrefix + ".REFSTR"
                    : aRelAlias + ".TOREF = " + otherPrefix + "." + anItem.Property.TechName;
            }
            return cond;
        }

        /// <summary>
        /// FROM root and the joined classes with their ON conditions.
        /// </summary>
        private string GetFromText()
        {
            string from = " FROM " + GetFromItem(GetRootAlias());
            List<AlfaSqlItem> joins = GetJoins();
            for (int n = 0; n < joins.Count; n++)
            {
                AlfaSqlItem join = joins[n];
                AlfaClass joinClass = GetClassOfAlias(join.Name);
                string joinKeyword = GetJoinKeyword(join.Type);

                AlfaSqlItemArray ref2Items = join.GetReferenceArrayPropertyList();
                if (ref2Items.Count > 0)
                {
                    string relAlias = "AAR_" + n.ToString();
                    from += " " + joinKeyword + " " + GetRelationsTableName() + " " + relAlias + " ON (" +
                            GetRelationCondition(join, ref2Items[0], relAlias) + GetAuditStatement(" AND", relAlias) + ")";
                }

                string compare = "";
                if (join.Children.Count > 0)
                {
                    join.Children[0].GetCompareText(ref compare, this, n);
                }
                string on = compare.Trim();
                string audit = GetAuditStatement(" AND", joinClass, GetPrefix(join.Name));
                if (audit != "")
                {
                    on = on == "" ? audit.Substring(" AND".Length).Trim() : on + audit;
                }
                if (on == "")
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("SQL Error: The join of {0} has no condition."), join.Name));
                }
                from += " " + joinKeyword + " " + GetFromItem(join.Name) + " ON " + on;
            }
            return from;
        }

        /// <summary>
        /// The WHERE text for the class the query was prepared for (PrepareQuery), else for the
        /// root class.
        /// </summary>
        public override string GetWhereText()
        {
            AlfaClass rootClass = SearchRoot?.Class;
            if (rootClass == null)
            {
                rootClass = GetRootClass();
                PrepareQuery(rootClass);
            }
            return GetWhereText(rootClass);
        }

        private string GetWhereText(AlfaClass aRootClass)
        {
            List<string> conditions = new List<string>();
            AlfaSqlItem where = WhereRoot;
            if (where != null)
            {
                foreach (AlfaSqlItem child in where.Children)
                {
                    string text = "";
                    child.GetSearchText(ref text, this);
                    conditions.Add(text);
                }
            }
            AddRootConditions(conditions, GetPrefix(GetRootAlias()), aRootClass);
            return JoinWhereConditions(conditions);
        }

        private string GetColumn(AlfaQueryProperty qp)
        {
            string alias = qp.GetClassName();
            AlfaClass aClass = GetClassOfAlias(alias);
            AlfaProperty p = aClass.GetProperty(qp.Name);
            if (p == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("The property {0}.{1} does not exist."), aClass.Name, qp.Name));
            }
            return GetPrefix(alias) + "." + aClass.DBFieldName(p);
        }

        private string GetSelectStart()
        {
            return Distinct ? "SELECT DISTINCT " : "SELECT ";
        }

        private string Compose(string aColumns, AlfaClass aRootClass)
        {
            string sql = GetSelectStart() + aColumns + GetFromText();
            string where = GetWhereText(aRootClass);
            if (where != "")
            {
                sql += " " + where;
            }
            return sql + GetOrderByText(GetColumn);
        }

        /// <summary>
        /// SELECT root REFSTR, MANDATEMASK and the columns of the show properties that are
        /// read from the database (calculated properties are not).
        /// </summary>
        public override string GetSqlText()
        {
            AlfaClass rootClass = GetRootClass();
            PrepareQuery(rootClass);
            string rootPrefix = GetPrefix(GetRootAlias());
            string columns = rootPrefix + ".REFSTR, " + rootPrefix + ".MANDATEMASK";
            foreach (AlfaQueryProperty qp in showProps)
            {
                if (!qp.IsProperty || qp.Name.Contains("."))
                {
                    continue;
                }
                string alias = qp.GetClassName();
                AlfaClass aClass = GetClassOfAlias(alias);
                AlfaProperty p = aClass.GetProperty(qp.Name);
                if (p == null)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("The property {0}.{1} does not exist."), aClass.Name, qp.Name));
                }
                if (p.IsCalculated)
                {
                    continue;
                }
                columns += GetPropertyColumns(GetPrefix(alias), aClass, p);
            }
            return Compose(AddSortColumnsForDistinct(columns, GetColumn), rootClass);
        }

        /// <summary>
        /// SELECT root REFSTR, root MANDATEMASK, then REFSTR of each joined class in join
        /// order (and the sort columns).
        /// </summary>
        public override string GetSqlTextReferenceOnly()
        {
            AlfaClass rootClass = GetRootClass();
            PrepareQuery(rootClass);
            string rootPrefix = GetPrefix(GetRootAlias());
            string columns = rootPrefix + ".REFSTR, " + rootPrefix + ".MANDATEMASK";
            foreach (AlfaSqlItem join in GetJoins())
            {
                columns += ", " + GetPrefix(join.Name) + ".REFSTR";
            }
            foreach (AlfaQueryProperty qp in sortProps)
            {
                columns += ", " + GetColumn(qp);
            }
            return Compose(columns, rootClass);
        }

        public override string GetSqlTextForDbView(bool filterShowProperties, bool excludeReferenceProperties, bool excludeBooleanProperties, bool excludeColorProperties, bool excludeIcons, bool excludeLastUpdate)
        {
            AlfaClass rootClass = GetRootClass();
            PrepareQuery(rootClass);
            SelectListBuilderForDbView builder = new SelectListBuilderForDbView(this, GetRootItemTableName(), filterShowProperties, excludeReferenceProperties,
                                                                                excludeBooleanProperties, excludeColorProperties, excludeIcons, excludeLastUpdate);
            return Compose(builder.GetSelectListString(), rootClass);
        }

        protected override IEnumerable<Tuple<AlfaClass, string>> GetQueryClassesWithTableNamesForDbView()
        {
            string rootAlias = GetRootAlias();
            yield return Tuple.Create(GetClassOfAlias(rootAlias), GetPrefix(rootAlias));
            foreach (AlfaSqlItem join in GetJoins())
            {
                yield return Tuple.Create(GetClassOfAlias(join.Name), GetPrefix(join.Name));
            }
        }

        protected override string GetRootItemTableName()
        {
            return GetPrefix(GetRootAlias());
        }

        /// <summary>
        /// The query text (BRIRITOR_QUERY_500): FIND with its alias, the joins through
        /// AlfaSqlItem.GetPlainTextFrom, the where tree through GetPlainTextWhere, the show
        /// properties as alias.property (AQL_ functions, captions), the other blocks, and
        /// QUERY_XML when there are show properties that are no schema properties.
        /// </summary>
        public override string GetBriritorText()
        {
            string text = "BRIRITOR_QUERY_500\r\n";
            if (Locale != -1)
            {
                text += "LOCALE_ID " + Locale.ToString() + "\r\n";
            }
            string rootAlias = SearchRoot.Name;
            string rootClassName = GetClassByAlias(rootAlias);
            text += "FIND " + (Distinct ? "DISTINCT " : "") + rootClassName;
            if (rootClassName != rootAlias)
            {
                text += " AS " + rootAlias;
            }
            text += "\r\n";

            foreach (AlfaSqlItem join in GetJoins())
            {
                text += join.GetPlainTextFrom(classAliasList).TrimStart();
                if (!text.EndsWith("\r\n"))
                {
                    text += "\r\n";
                }
            }

            AlfaSqlItem whereRoot = WhereRoot;
            if (whereRoot != null)
            {
                string where = "";
                foreach (AlfaSqlItem child in whereRoot.Children)
                {
                    where += child.GetPlainTextWhere(classAliasList, 1);
                }
                if (where.Trim() != "")
                {
                    text += "WHERE\r\n" + where;
                    if (!where.EndsWith("\r\n"))
                    {
                        text += "\r\n";
                    }
                }
            }

            bool bNonSchemaProps = false;
            string show = "";
            foreach (AlfaQueryProperty qp in showProps)
            {
                if (!qp.IsProperty)
                {
                    bNonSchemaProps = true;
                    continue;
                }
                string name = qp.GetClassName() + "." + qp.Name;
                if (qp.Function != "")
                {
                    string function = qp.Function.ToUpperInvariant().StartsWith("AQL_") ? qp.Function : "AQL_" + qp.Function;
                    name = function + "(" + name + ")";
                }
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

            text += GetTrailingBlocksText(qp => qp.GetClassName() + "." + qp.Name, bNonSchemaProps);
            return text;
        }

        public override void ReadXml(string anXmlStr)
        {
            ReadQueryDefXml(anXmlStr);
        }
    }
}
