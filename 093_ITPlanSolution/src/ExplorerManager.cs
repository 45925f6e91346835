/*
 * Fills explorer tree nodes with child nodes drawn from model queries, driven either by an
 * ExplorerDef or by a GroupExplorerDef. For an ExplorerDef, the start-level node gets children
 * from the root queries, and any deeper node gets children from the relations and queries
 * configured for its class. Icons and right-view flags are then applied to those children in one
 * pass. For a GroupExplorerDef, groups nest under groups and objects hang under groups or under
 * other objects. The remaining methods are helpers that add an Icon property or column, build
 * nodes from a dataset and choose the properties used for a node's caption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    public partial class ExplorerManager
    {
        /// <summary>
        /// Returns -1 both for a null dataset and for one without an Icon column, so callers test a
        /// single value for both cases.
        /// </summary>
        public static int GetIconColIndex(AlfaDataSet ds)
        {
            if (ds == null)
                return -1;

            return ds.GetColIndex("Icon");
        }

        /// <summary>
        /// Splits the comma list, adds Icon to it and rejoins it, so a caller's show list also
        /// fetches the icon; e.g. "Name,Code" comes back holding Name, Code and Icon.
        /// </summary>
        public static string AdjoinIconProperty(string aPropStr)
        {
            AlfaStrArray props = new AlfaStrArray(aPropStr, ',');
            props.Adjoin("Icon");
            return props.ToCommaString();
        }

        /// <summary>
        /// Adds a string Icon column only when the dataset has none, so datasets whose query did
        /// not include Icon still carry the column that CreateNodes reads.
        /// </summary>
        public static void AdjoinIconColumn(AlfaDataSet ds)
        {
            if (GetIconColIndex(ds) == -1)
                ds.AddColumn("Icon", AlfaValueType.String, false);
        }

        /// <summary>
        /// Unlike the one-argument overload, Icon is added only for a class found in the model that
        /// has Artifact among its parents and defines an Icon property. For any other class, or an
        /// unknown name, the list is only split and rejoined.
        /// </summary>
        public static string AdjoinIconProperty(IAlfaContext aCntx, string aClassName, string aPropStr)
        {
            AlfaStrArray props = new AlfaStrArray(aPropStr, ',');
            AlfaClass cls = aCntx.ModelSource.FindClassByName(aClassName);
            if (cls != null && cls.HasParent("Artifact") && cls.HasProperty("Icon"))
            {
                props.Adjoin("Icon");
            }

            return props.ToCommaString();
        }

        /// <summary>
        /// Uses a single space between caption properties and no default picture.
        /// </summary>
        public static void CreateNodes(IAlfaExplNode aNode, AlfaDataSet ds, string props, bool bCanHaveNodes)
        {
            CreateNodes(aNode, ds, props, bCanHaveNodes, " ", "");
        }

        /// <summary>
        /// Creates one child node per row. The caption image comes from the listed properties
        /// joined by anImageSep, and every child gets the same CanHaveNodes flag. The picture is
        /// the row's Icon value when that column exists, falling back to aDefaultPicture when the
        /// result is empty. A null or empty dataset adds nothing.
        /// </summary>
        public static void CreateNodes(IAlfaExplNode aNode, AlfaDataSet ds, string props, bool bCanHaveNodes, string anImageSep, string aDefaultPicture)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            AlfaIntArray propCols = ds.GetColIndexes(props);
            int iIcolIndex = GetIconColIndex(ds);

            for (int j = 0; j < ds.Count; j++)
            {
                AlfaDataSetRow row = ds[j];
                AlfaRefImage img = ds.GetRefImage(j, props, anImageSep, true);

                IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                childNode.CanHaveNodes = bCanHaveNodes;

                if (iIcolIndex != -1)
                {
                    childNode.Picture = row.GetString(iIcolIndex, false);
                }

                // Covers both a dataset without an Icon column and a row whose Icon value is
                // empty.
                if (childNode.Picture == "")
                {
                    childNode.Picture = aDefaultPicture;
                }
            }
        }

        /// <summary>
        /// Builds one dataset for a mixed set of references by fetching them class by class, so
        /// each class requests Icon only where it has one. Returns null when refs is empty or the
        /// first class id is 0. Otherwise the first per-class dataset receives the others and is
        /// sorted once at the end.
        /// </summary>
        public static AlfaDataSet GetDataSetWithIcon(IAlfaContext aCntx, AlfaRefArray refs, string showProps, string sortProps)
        {
            AlfaDataSet resultDataSet = null;
            // The loop ends only when refs is empty or a class id of 0 comes back, so it relies on
            // each SortReferencesByClass call shrinking refs.
            while (refs.Count > 0)
            {
                AlfaRefArray refsByClass = new AlfaRefArray();
                int iClassId = aCntx.ModelSource.SortReferencesByClass(refs, refsByClass);
                // A class id of 0 ends the loop even if references remain.
                if (iClassId == 0)
                    break;

                AlfaClass aClass = aCntx.ModelSource.FindClassById(iClassId);
                // An unknown class skips its group, and the loop moves on to the next pass.
                if (aClass == null)
                    continue;

                string showPropsExtended = AdjoinIconProperty(aCntx, aClass.Name, showProps);

                AlfaDataSet ds = aCntx.GetDataSet(refsByClass, showPropsExtended, sortProps);
                // Every part carries an Icon column before it is appended to the first dataset,
                // even for classes without the property.
                AdjoinIconColumn(ds);

                if (resultDataSet == null)
                    resultDataSet = ds;
                else
                    resultDataSet.AddDataSet(ds, false);
            }

            if (resultDataSet != null)
                resultDataSet.Sort();

            return resultDataSet;
        }

        /// <summary>
        /// Picks the properties that make up a node caption for a class. The first parent whose
        /// node definition in this explorer has non-empty ImageProperties wins, in the order
        /// GetAllParents fills the array. Otherwise it returns Name if the class has it, then the
        /// first string-typed global property, and finally an empty string. An unknown class name
        /// yields Name; e.g. a class with no matching node definition and no Name property, whose
        /// first string property is Title, gives Title.
        /// </summary>
        public static string GetImageProperties(IAlfaContext aCntx, IAlfaExplorer anExplorer, string aClassName)
        {
            // The hard cast requires an AlfaExplorer, whose ExplorerDef holds the node
            // definitions; any other implementation throws InvalidCastException.
            AlfaExplorer explorer = (AlfaExplorer)anExplorer;

            AlfaClass cls = aCntx.ModelSource.FindClassByName(aClassName);
            if (cls == null)
                return "Name";

            AlfaClassArray parents = new AlfaClassArray();
            cls.GetAllParents(parents);

            for (int i = 0; i < parents.Count; i++)
            {
                AlfaExplNodeDef nodeDef = explorer.ExplorerDef.Nodes.FindByClass(parents[i].Name);
                if (nodeDef != null && nodeDef.ImageProperties != "")
                    return nodeDef.ImageProperties;
            }

            if (cls.GetProperty("Name") != null)
                return "Name";

            for (int i = 0; i < cls.GlobalProperties.Count; i++)
            {
                AlfaProperty prop = cls.GlobalProperties[i];
                if (prop.Type == AlfaValueType.String)
                    return prop.Name;
            }

            return "";
        }

        /// <summary>
        /// Adds child nodes under aNode. At aStartLevel the node is treated as the root: its
        /// children come from explDef.RootQueries, with aCntxRef used as the base reference. At any
        /// other level, children come from the relations and queries of the search entry for the
        /// node's class. Every child created here is collected so that icons can be looked up in
        /// one call at the end.
        /// </summary>
        public static void GetExplorerNodes(IAlfaContext aCntx, IAlfaExplorer anExplorer, IAlfaExplNode aNode, AlfaReference aCntxRef, ExplorerDef explDef, NameValueCollection sqlParams, int aStartLevel)
        {
            List<IAlfaExplNode> childNodes = new List<IAlfaExplNode>();

            if (aNode.Level == aStartLevel)  // the root node
            {
                AlfaReference baseRef = aCntxRef;
                for (int i = 0; i < explDef.RootQueries.Count; i++)
                {
                    AlfaSearchEntry seEntry = (AlfaSearchEntry)explDef.RootQueries[i];

                    // The class entry of the query's class supplies fallback show and sort
                    // properties and decides whether result nodes can expand; it may be null.
                    AlfaClassEntry clEntry = explDef.GetSearchEntry(seEntry.ClassName);

                    string query = seEntry.Query.Trim();
                    AlfaDataSet ds = null;
                    bool bNormalSql = true;
                    // Query text is handled in one of three ways. AQL is parameterised and parsed
                    // into a query, and a native SELECT runs through CustomReportExecutor.
                    // Anything else becomes the WHERE clause of a query built from the show and
                    // sort properties.
                    if (AlfaSqlParser.IsAQL(query))
                    {
                        bNormalSql = false;
                        query = AlfaSql.GetParametrizedSql(aCntx.ModelSource, query, new AlfaRefArray() { baseRef }, aCntxRef, sqlParams, false);
                        AlfaSqlQuery sql = AlfaSqlParser.GetParser(query, aCntx.ModelSource).CreateQuery(query);
                        sql.Mandates = aCntx.UserMandateMask;
                        CommonUtil.UpdateSolutionQuery(aCntx, sql);
                        ds = aCntx.ModelSource.GetDataSet(sql);
                    }
                    if (NativeSqlParser.IsSelectStatement(query, aCntx.ModelSource, null))
                    {
                        bNormalSql = false;
                        CustomReportExecutor executor = new CustomReportExecutor(aCntx.ModelSource);
                        // The executor receives its own copy of the SQL parameters rather than the
                        // caller's collection.
                        NameValueCollection parameters = new NameValueCollection();
                        for (int j = 0; j < sqlParams.Count; j++)
                            parameters[sqlParams.GetKey(j)] = sqlParams[j];
                        ds = executor.ExecuteQuery(query, "", baseRef, aCntxRef, parameters);
                    }
                    if (bNormalSql)
                    {
                        query = AlfaSql.GetParametrizedSql(aCntx.ModelSource, query, new AlfaRefArray() { baseRef }, aCntxRef, sqlParams, false);

                        AlfaStrArray showProps = new AlfaStrArray(seEntry.ShowProps, ',');
                        AlfaStrArray sortProps = new AlfaStrArray(seEntry.SortProps, ',');

                        if (clEntry != null)
                        {
                            // Class defaults apply only when the query entry leaves its own list
                            // empty.
                            if (showProps.Count == 0 && clEntry.ShowProps != "")
                                showProps = new AlfaStrArray(clEntry.ShowProps, ',');
                            if (sortProps.Count == 0 && clEntry.SortProps != "")
                                sortProps = new AlfaStrArray(clEntry.SortProps, ',');
                        }

                        // Sort properties are fetched along with show properties so the query can
                        // order by them; e.g. show Name and sort Code query Name and Code, and
                        // Code is dropped again below.
                        AlfaStrArray qryProps = new AlfaStrArray(showProps);
                        qryProps.Adjoin(sortProps);

                        string stereotype = "";
                        // ParseClassName returns the class part of the entry's class name and
                        // writes any stereotype into the local, which is not used further.
                        AlfaSql sql = new AlfaSql(AlfaClass.ParseClassName(seEntry.ClassName, ref stereotype), qryProps.ToCommaString(), sortProps.ToCommaString());
                        sql.Where = query;
                        sql.Mandates = aCntx.UserMandateMask;
                        CommonUtil.UpdateSolutionQuery(aCntx, sql);
                        ds = aCntx.GetDataSet(sql);

                        // Walking the columns from the end keeps the indexes of columns still to
                        // visit valid while others are removed. Only show properties remain, so
                        // they alone form the caption.
                        for (int j = ds.Columns.Count - 1; j >= 0; j--)
                        {
                            if (!showProps.Contains(ds.Columns[j]))
                                ds.RemoveColumn(ds.Columns[j]);
                        }

                    }
                    // Captions come from all remaining columns joined by a space. A child can
                    // expand only when its class entry defines sub-queries or relations.
                    for (int j = 0; j < ds.Count; j++)
                    {
                        AlfaDataSetRow row = ds[j];
                        AlfaRefImage img = ds.GetRefImage(j, " ");

                        IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                        childNode.CanHaveNodes = false;
                        if (clEntry != null)
                        {
                            if (clEntry.Queries.Count > 0 || clEntry.Relations != "")
                                childNode.CanHaveNodes = true;
                        }

                        childNodes.Add(childNode);
                    }
                }
            }
            else
            {
                AlfaReference aRef = aNode.Reference;

                // The entry is looked up by class plus stereotype first, then by plain class name,
                // so a stereotype-specific entry takes precedence. With neither, the node gets no
                // children.
                string className = aCntx.GetClassAndStereotypeName(aRef);
                AlfaClassEntry searchEntry = explDef.GetSearchEntry(className);
                if (searchEntry == null)
                {
                    className = aCntx.GetClassName(aRef);
                    searchEntry = explDef.GetSearchEntry(className);
                }
                if (searchEntry == null)
                    return;

                if (searchEntry.Relations != "")
                {
                    // The relation values of the node's reference come back as columns of
                    // references. All of them are pooled and then fetched per class, skipping
                    // classes without a name or without a search entry.
                    AlfaDataSet ds = aCntx.GetDataSet(aRef, searchEntry.Relations, "");

                    AlfaRefArray refs = new AlfaRefArray();
                    for (int j = 0; j < ds.Columns.Count; j++)
                    {
                        refs.Adjoin(ds.GetColumnRefArray(j));
                    }

                    AlfaIntArray classIds = refs.GetClassIds();
                    for (int j = 0; j < classIds.Count; j++)
                    {
                        className = aCntx.GetClassName(classIds[j]);
                        if (className == "")
                            continue;
                        AlfaClassEntry clEntry = explDef.GetSearchEntry(className);
                        if (clEntry == null)
                            continue;
                        string showProps = ObjectSelectorDef.GetShowProperties(clEntry.ShowProps, clEntry.SortProps);
                        // GetArrayIfClass picks the pooled references of the current class id.
                        // Each class is fetched with its own show and sort properties, and its
                        // nodes get that entry's picture.
                        AlfaRefArray arefs = refs.GetArrayIfClass(classIds[j], true);
                        ds = aCntx.GetDataSet(arefs, showProps, clEntry.SortProps);
                        for (int k = 0; k < ds.Count; k++)
                        {
                            AlfaDataSetRow row = ds[k];
                            AlfaRefImage img = ds.GetRefImage(k, clEntry.ShowProps, " ");

                            IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                            childNode.CanHaveNodes = false;
                            if (clEntry.Queries.Count > 0 || clEntry.Relations != "")
                                childNode.CanHaveNodes = true;
                            childNode.Picture = clEntry.Picture;

                            childNodes.Add(childNode);
                        }
                    }
                }

                // Configured queries then add more children after the relation ones. They are
                // bound to the node's own reference instead of the context reference, and blank
                // queries are skipped.
                for (int j = 0; j < searchEntry.Queries.Count; j++)
                {
                    AlfaSearchEntry seEntry = (AlfaSearchEntry)searchEntry.Queries[j];
                    string query = seEntry.Query.Trim();
                    if (string.IsNullOrEmpty(query))
                        continue;

                    AlfaClassEntry clEntry = explDef.GetSearchEntry(seEntry.ClassName);

                    AlfaDataSet ds = null;
                    bool bNormalSql = true;
                    if (AlfaSqlParser.IsAQL(query))
                    {
                        bNormalSql = false;
                        query = AlfaSql.GetParametrizedSql(aCntx.ModelSource, query, new AlfaRefArray() { aRef }, aCntxRef, sqlParams, false);
                        AlfaSqlQuery sql = AlfaSqlParser.GetParser(query, aCntx.ModelSource).CreateQuery(query);
                        sql.Mandates = aCntx.UserMandateMask;
                        CommonUtil.UpdateSolutionQuery(aCntx, sql);
                        ds = aCntx.ModelSource.GetDataSet(sql);
                    }
                    if (NativeSqlParser.IsSelectStatement(query, aCntx.ModelSource, null))
                    {
                        bNormalSql = false;
                        NameValueCollection parameters = new NameValueCollection();
                        for (int k = 0; k < sqlParams.Count; k++)
                            parameters[sqlParams.GetKey(k)] = sqlParams[k];
                        ds = new CustomReportExecutor(aCntx.ModelSource).ExecuteQuery(query, "", aRef, aCntxRef, parameters);
                    }

                    if (bNormalSql)
                    {
                        query = AlfaSql.GetParametrizedSql(aCntx.ModelSource, query, new AlfaRefArray() { aRef }, aCntxRef, sqlParams, false);

                        AlfaStrArray showProps = new AlfaStrArray(seEntry.ShowProps, ',');
                        AlfaStrArray sortProps = new AlfaStrArray(seEntry.SortProps, ',');

                        if (clEntry != null)
                        {
                            if (showProps.Count == 0 && clEntry.ShowProps != "")
                                showProps = new AlfaStrArray(clEntry.ShowProps, ',');
                            if (sortProps.Count == 0 && clEntry.SortProps != "")
                                sortProps = new AlfaStrArray(clEntry.SortProps, ',');
                        }

                        AlfaStrArray qryProps = new AlfaStrArray(showProps);
                        qryProps.Adjoin(sortProps);

                        // Unlike the root branch, the class name is passed as written, without
                        // splitting off a stereotype.
                        AlfaSql sql = new AlfaSql(seEntry.ClassName, qryProps.ToCommaString(), sortProps.ToCommaString());
                        sql.Where = query;
                        sql.Mandates = aCntx.UserMandateMask;
                        CommonUtil.UpdateSolutionQuery(aCntx, sql);
                        ds = aCntx.GetDataSet(sql);

                        for (int k = ds.Columns.Count - 1; k >= 0; k--)
                        {
                            if (!showProps.Contains(ds.Columns[k]))
                                ds.RemoveColumn(ds.Columns[k]);
                        }

                    }
                    for (int k = 0; k < ds.Count; k++)
                    {
                        AlfaDataSetRow row = ds[k];
                        AlfaRefImage img = ds.GetRefImage(k, " ");

                        IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                        childNode.CanHaveNodes = false;
                        if (clEntry != null)
                        {
                            if (clEntry.Queries.Count > 0 || clEntry.Relations != "")
                                childNode.CanHaveNodes = true;
                        }

                        childNodes.Add(childNode);
                    }
                }

            }

            // With no children nothing below runs, so aNode.HasRightView keeps whatever value it
            // had.
            if (childNodes.Count > 0)
            {
                AlfaRefArray iconRefs = new AlfaRefArray(childNodes.Count);
                foreach (IAlfaExplNode child in childNodes)
                {
                    iconRefs.Add(child.Reference);
                }
                // Duplicates are removed so each reference is queried once. The icon table is
                // keyed by reference, and a child whose icon is missing or empty keeps the picture
                // it already had.
                iconRefs.RemoveDuplications();

                Hashtable iconList = aCntx.ModelSource.GetInstanceIcons(iconRefs);

                // The parent's right-view flag is refreshed only here, alongside the flags of its
                // children.
                aNode.HasRightView = IsNodeHasRightView(anExplorer, aNode.Reference);

                foreach (IAlfaExplNode child in childNodes)
                {
                    string iconStr = (string)iconList[child.Reference];
                    if (!string.IsNullOrEmpty(iconStr))
                        child.Picture = iconStr;
                    
                    child.HasRightView = IsNodeHasRightView(anExplorer, child.Reference);
                }
            }
        }

        /// <summary>
        /// Returns true only when the explorer's presentation object is an AlfaPresentationExplorer
        /// whose right view builds a non-blank view link for the reference. A missing right view
        /// makes the link null and so gives false.
        /// </summary>
        public static bool IsNodeHasRightView(IAlfaExplorer anExplorer, AlfaReference aRef)
        {
            AlfaExplorer explorer = (AlfaExplorer)anExplorer;
            AlfaPresentationExplorer ex = explorer.PresentationObject as AlfaPresentationExplorer;

            if (ex != null)
            {
                if (string.IsNullOrWhiteSpace(ex.RightView?.CreateViewLinkFromExplorerNode(ex.ExplorerDef, aRef)))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Group explorer variant. The root shows groups, a group node shows its sub-groups and
        /// then its objects, and an object node shows the objects reached over the object-to-object
        /// relation. Each level takes its caption, picture, sub-node flag and rights filtering from
        /// the group or object settings of explDef. Nodes are not collected, and no icon or
        /// right-view pass follows.
        /// </summary>
        public static void GetExplorerNodes(IAlfaContext aCntx, IAlfaExplorer anExplorer, IAlfaExplNode aNode, AlfaReference aCntxRef, GroupExplorerDef explDef, NameValueCollection sqlParams, int aStartLevel)
        {
            if (aNode.Level == aStartLevel)  // the root node
            {
                // With a group SQL, the root groups come from that query, bound to the BASE
                // reference read from the context reference. Without one, the root lists groups
                // whose back relation is empty, or every group when no back relation is set.
                if (explDef.GroupDataSetSql != "")
                {
                    new ObjectDataSetDef(aCntx);
                    AlfaReference baseRef = aCntx.GetRefValue(aCntxRef, "BASE");

                    string query = AlfaSql.GetParametrizedSql(aCntx.ModelSource, explDef.GroupDataSetSql, new AlfaRefArray() { baseRef }, aCntxRef, sqlParams, false);

                    string showProps = ObjectSelectorDef.GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps);
                    AlfaSql sql = new AlfaSql(explDef.GroupClassName, showProps, explDef.GroupSortProps);
                    sql.Where = query;
                    sql.Mandates = aCntx.UserMandateMask;
                    CommonUtil.UpdateSolutionQuery(aCntx, sql);
                    AlfaDataSet ds = aCntx.GetDataSet(sql);
                    // Rights are applied to the fetched dataset only when GroupUseRoles is set.
                    if (explDef.GroupUseRoles)
                        ds.ApplyRights();
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaDataSetRow row = ds[i];
                        AlfaRefImage img = ds.GetRefImage(i, " ");

                        IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                        childNode.CanHaveNodes = explDef.GroupSubNodes;
                        childNode.Picture = explDef.GroupPicture;
                    }
                }
                else
                {
                    string showProps2 = explDef.GroupShowProps;
                    AlfaSql sql = new AlfaSql(explDef.GroupClassName, showProps2, explDef.GroupSortProps);
                    if (explDef.GroupGroupBackRelation != "")
                        sql.Where = explDef.GroupGroupBackRelation + " IS NULL";
                    CommonUtil.UpdateSolutionQuery(aCntx, sql);
                    AlfaDataSet ds = aCntx.GetDataSet(sql);
                    if (explDef.GroupUseRoles)
                        ds.ApplyRights();
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaDataSetRow row = ds[i];
                        AlfaRefImage img = ds.GetRefImage(i, explDef.GroupShowProps, " ");
                        IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                        childNode.CanHaveNodes = explDef.GroupSubNodes;
                        childNode.Picture = explDef.GroupPicture;
                    }
                }
            }
            else
            {
                string className = aCntx.GetClassName(aNode.Reference.ClassId);
                // The group and object branches are separate ifs, so when both class names are
                // equal a node gets children from both.
                if (className == explDef.GroupClassName)
                {
                    if (explDef.GroupGroupRelation != "" || explDef.GroupGroupSql != "")
                    {
                        // Group SQL takes precedence over the group relation when both are set. It
                        // is bound to the node's reference with an empty context reference.
                        if (explDef.GroupGroupSql != "")
                        {
                            string query = AlfaSql.GetParametrizedSql(aCntx.ModelSource, explDef.GroupGroupSql, new AlfaRefArray() { aNode.Reference }, AlfaReference.Empty, sqlParams, false);
                            string showProps = ObjectSelectorDef.GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps);
                            AlfaSql sql = new AlfaSql(explDef.GroupClassName, showProps, explDef.GroupSortProps);
                            sql.Where = query;
                            CommonUtil.UpdateSolutionQuery(aCntx, sql);
                            AlfaDataSet ds = aCntx.GetDataSet(sql);
                            if (explDef.GroupUseRoles)
                                ds.ApplyRights();
                            for (int i = 0; i < ds.Count; i++)
                            {
                                AlfaDataSetRow row = ds[i];
                                AlfaRefImage img = ds.GetRefImage(i, " ");

                                IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                                childNode.CanHaveNodes = explDef.GroupSubNodes;
                                childNode.Picture = explDef.GroupPicture;

                            }
                        }
                        else
                        {
                            AlfaRefArray refs = aCntx.GetRefArrayValue(aNode.Reference, explDef.GroupGroupRelation);
                            // An empty relation result skips the dataset query.
                            if (refs.Count > 0)
                            {
                                string showProps = ObjectSelectorDef.GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps);
                                AlfaDataSet ds = aCntx.GetDataSet(refs, showProps, explDef.GroupSortProps);
                                if (explDef.GroupUseRoles)
                                    ds.ApplyRights();
                                for (int i = 0; i < ds.Count; i++)
                                {
                                    AlfaDataSetRow row = ds[i];
                                    AlfaRefImage img = ds.GetRefImage(i, explDef.GroupShowProps, " ");

                                    IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                                    childNode.CanHaveNodes = explDef.GroupSubNodes;
                                    childNode.Picture = explDef.GroupPicture;
                                }
                            }
                        }
                    }
                    // Objects are added after sub-groups, using the object settings. They come
                    // from the object SQL when it is set, or else from the group-to-object
                    // relation.
                    if (explDef.GroupObjectRelation != "" || explDef.GroupObjectSql != "")
                    {
                        if (explDef.GroupObjectSql != "")
                        {
                            string query = AlfaSql.GetParametrizedSql(aCntx.ModelSource, explDef.GroupObjectSql, new AlfaRefArray() { aNode.Reference }, AlfaReference.Empty, sqlParams, false);
                            string showProps = ObjectSelectorDef.GetShowProperties(explDef.ObjectShowProps, explDef.ObjectSortProps);
                            AlfaSql sql = new AlfaSql(explDef.ObjectClassName, showProps, explDef.ObjectSortProps);
                            sql.Where = query;
                            CommonUtil.UpdateSolutionQuery(aCntx, sql);
                            AlfaDataSet ds = aCntx.GetDataSet(sql);
                            if (explDef.ObjectUseRoles)
                                ds.ApplyRights();
                            for (int i = 0; i < ds.Count; i++)
                            {
                                AlfaDataSetRow row = ds[i];
                                AlfaRefImage img = ds.GetRefImage(i, " ");

                                IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                                childNode.CanHaveNodes = explDef.ObjectSubNodes;
                                childNode.Picture = explDef.ObjectPicture;
                            }
                        }
                        else
                        {
                            AlfaRefArray refs = aCntx.GetRefArrayValue(aNode.Reference, explDef.GroupObjectRelation);
                            if (refs.Count > 0)
                            {
                                string showProps = ObjectSelectorDef.GetShowProperties(explDef.ObjectShowProps, explDef.ObjectSortProps);
                                AlfaDataSet ds = aCntx.GetDataSet(refs, showProps, explDef.ObjectSortProps);
                                if (explDef.ObjectUseRoles)
                                    ds.ApplyRights();
                                for (int i = 0; i < ds.Count; i++)
                                {
                                    AlfaDataSetRow row = ds[i];
                                    AlfaRefImage img = ds.GetRefImage(i, explDef.ObjectShowProps, " ");

                                    IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                                    childNode.CanHaveNodes = explDef.ObjectSubNodes;
                                    childNode.Picture = explDef.ObjectPicture;
                                }
                            }
                        }
                    }
                }
                if (className == explDef.ObjectClassName && explDef.ObjectObjectRelation != "")
                {
                    AlfaRefArray refs = aCntx.GetRefArrayValue(aNode.Reference, explDef.ObjectObjectRelation);
                    if (refs.Count > 0)
                    {
                        string showProps = ObjectSelectorDef.GetShowProperties(explDef.ObjectShowProps, explDef.ObjectSortProps);
                        AlfaDataSet ds = aCntx.GetDataSet(refs, showProps, explDef.ObjectSortProps);
                        if (explDef.ObjectUseRoles)
                            ds.ApplyRights();
                        for (int i = 0; i < ds.Count; i++)
                        {
                            AlfaDataSetRow row = ds[i];
                            AlfaRefImage img = ds.GetRefImage(i, explDef.ObjectShowProps, " ");

                            IAlfaExplNode childNode = aNode.CreateNode(img, row.Stereotype);
                            // Objects reached this way can always expand, unlike objects under a
                            // group, which use the ObjectSubNodes flag.
                            childNode.CanHaveNodes = true;
                            childNode.Picture = explDef.ObjectPicture;
                        }
                    }
                }
            }
        }
    }
}
