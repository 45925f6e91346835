/*
 * Expands nodes of a configurable group-and-object tree whose classes, relations, queries, display
 * properties and pictures come from an XML definition. Each expansion first makes sure the
 * definition is loaded through Init, then picks the branch from the expanded node: the root lists
 * top-level groups, a group node lists its subgroups and then its member objects, and an object
 * node lists objects related to it. Show and sort properties are merged by GetShowProperties
 * before querying, and any failure is stored in the explorer's error state instead of being
 * thrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ObdaLix;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class GenericGroupExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Parsed explorer definition kept for the lifetime of this handler instance; Init fills it
        /// on first use and later expansions read the same settings.
        /// </summary>
        protected GroupExplorerDef explDef = new GroupExplorerDef();

        public GenericGroupExplorerHandler()
        {
        }

        /// <summary>
        /// Loads the XML definition into explDef unless it already reports Initialized. The
        /// explorer's own XmlDef takes precedence; when it is empty the explorer's Parameters
        /// string is used, and when both are empty a translated AlfaSolutionException is thrown,
        /// which GetExplorerSubNodes records in the error state.
        /// </summary>
        protected void Init(IAlfaExplorer anExplorer)
        {
            if ( ! explDef.Initialized )
            {
                string explXml = ((AlfaExplorer)anExplorer).ExplorerDef.XmlDef;
                if (explXml == "") explXml = anExplorer.Parameters;
                if (explXml == "") throw new AlfaSolutionException(SolTr.Translate("XML explorer definition does not exist."));
                explDef.ReadXml(explXml);
            }
        }

        /// <summary>
        /// This is a generic handler to expand node of Group explorer
        /// It can be used for expanding any kind of project element structure.
        /// Data set definition is created based on the XML parameters which are passed.
        /// </summary>
        /// <param name="anExplorer">Generic explorer in which the method is called</param>
        /// <param name="aNode">Selected node for expanding</param>
        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public virtual void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                Init(anExplorer);
                if (aNode.Level == 0)
                {
                    // At the root, a configured GroupDataSetSql replaces the default rule of
                    // listing groups that have no parent through the back relation.
                    if(explDef.GroupDataSetSql != "")
                    {
                        // Sort properties are merged into the shown ones so the query returns
                        // every column needed for ordering, and the icon property is added on top
                        // for the query only.
                        string showProps = GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps);

                        string showPropsWithIcon = ExplorerManager.AdjoinIconProperty(Cntx, explDef.GroupClassName, showProps);

                        AlfaSql sql = new AlfaSql(explDef.GroupClassName, showPropsWithIcon, explDef.GroupSortProps);
                        // The root node's reference is passed as the parameter for the configured
                        // filter; the second reference is empty.
                        sql.Where = AlfaSql.GetParametrizedSql(Cntx, explDef.GroupDataSetSql, aNode.Reference, AlfaReference.Empty);
                        sql.Mandates = Cntx.UserMandateMask;

                        var classList = Cntx.ExecuteQuery(sql);

                        // Nodes are labelled from GroupShowProps alone, GroupSubNodes decides
                        // whether they can be expanded, and GroupPicture is passed for their
                        // picture.
                        ExplorerManager.CreateNodes(aNode, classList, explDef.GroupShowProps, explDef.GroupSubNodes, " ", explDef.GroupPicture);
                    }
                    else
                    {
                        string showProps = GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps);

                        string showPropsWithIcon = ExplorerManager.AdjoinIconProperty(Cntx, explDef.GroupClassName, showProps);

                        AlfaSql sql = new AlfaSql(explDef.GroupClassName, showPropsWithIcon, explDef.GroupSortProps);
                        sql.Where = AlfaSql.GetParametrizedSql(Cntx, explDef.GroupGroupBackRelation, AlfaReference.Empty, AlfaReference.Empty);
                        // Appending IS NULL to the back-relation expression keeps only groups
                        // without a parent group at the root.
                        sql.Where += " IS NULL";
                        sql.Mandates = Cntx.UserMandateMask;

                        var classList = Cntx.ExecuteQuery(sql);
                        // Rights are applied to the result only when GroupUseRoles is set.
                        if (explDef.GroupUseRoles) classList.ApplyRights();

                        ExplorerManager.CreateNodes(aNode, classList, explDef.GroupShowProps, explDef.GroupSubNodes, " ", explDef.GroupPicture);
                    }

                    return;
                }

                // The class of the expanded node selects the section of the definition; since the
                // group and object checks below are separate ifs, a node whose class equals both
                // GroupClassName and ObjectClassName runs both.
                string nodeClassName = Cntx.GetClassName(aNode.Reference.ClassId);

                if (nodeClassName == explDef.GroupClassName)
                {
                    // For nodes created with GroupGroupRelation, GroupGroupBackRelation, GroupGroupSql
                    if (explDef.GroupGroupRelation != "" || explDef.GroupGroupBackRelation != "" || explDef.GroupGroupSql != "")
                    {
                        // Only one subgroup source is used, in the order GroupGroupSql, then
                        // GroupGroupRelation, then GroupGroupBackRelation.
                        if (explDef.GroupGroupSql != "")
                        {
                            string where = AlfaSql.GetParametrizedSql(Cntx, explDef.GroupGroupSql, aNode.Reference, AlfaReference.Empty);

                            string showProps = GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps);

                            string showPropsWithIcon = ExplorerManager.AdjoinIconProperty(Cntx, explDef.GroupClassName, showProps);

                            AlfaSql sql = new AlfaSql(explDef.GroupClassName, showPropsWithIcon, explDef.GroupSortProps);
                            sql.Where = where;
                            sql.Mandates = Cntx.UserMandateMask;

                            var classList = Cntx.ExecuteQuery(sql);
                            if (explDef.GroupUseRoles) classList.ApplyRights();

                            ExplorerManager.CreateNodes(aNode, classList, explDef.GroupShowProps, explDef.GroupSubNodes, " ", explDef.GroupPicture);
                        }
                        else if (explDef.GroupGroupRelation != "")
                        {
                            // The relation is read as a reference array on the group itself; an
                            // empty array creates no nodes and skips building a dataset.
                            var classList = Cntx.GetRefArrayValue(aNode.Reference, explDef.GroupGroupRelation);

                            if (classList.Count > 0)
                            {
                                string showProps = GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps);

                                // The referenced instances are turned into a dataset with the
                                // merged show and sort properties.
                                var classDS = ExplorerManager.GetDataSetWithIcon(Cntx, classList, showProps, explDef.GroupSortProps);

                                if (explDef.GroupUseRoles) classDS.ApplyRights();

                                ExplorerManager.CreateNodes(aNode, classDS, explDef.GroupShowProps, explDef.GroupSubNodes, " ", explDef.GroupPicture);
                            }
                        }
                        else if(explDef.GroupGroupBackRelation != "")
                        {
                            string showProps = GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps);

                            string showPropsWithIcon = ExplorerManager.AdjoinIconProperty(Cntx, explDef.GroupClassName, showProps);

                            AlfaSql sql = new AlfaSql(explDef.GroupClassName, showPropsWithIcon, explDef.GroupSortProps);
                            // Subgroups are those whose back-relation property equals the expanded
                            // group's reference, written directly into the filter.
                            sql.Where = $"{explDef.GroupGroupBackRelation} = '{aNode.Reference}'";
                            sql.Mandates = Cntx.UserMandateMask;

                            var classList = Cntx.ExecuteQuery(sql);
                            if (explDef.GroupUseRoles) classList.ApplyRights();

                            ExplorerManager.CreateNodes(aNode, classList, explDef.GroupShowProps, explDef.GroupSubNodes, " ", explDef.GroupPicture);
                        }
                    }

                    // For creating nodes for objects through GroupObjectRelation or GroupObjectSql
                    if(explDef.GroupObjectRelation != "" || explDef.GroupObjectSql != "")
                    {
                        if (explDef.GroupObjectSql != "")
                        {
                            string where = AlfaSql.GetParametrizedSql(Cntx, explDef.GroupObjectSql, aNode.Reference, AlfaReference.Empty);

                            // Object queries use the Object show, sort, rights, subnode and
                            // picture settings rather than the Group ones.
                            string showProps = GetShowProperties(explDef.ObjectShowProps, explDef.ObjectSortProps);

                            string showPropsWithIcon = ExplorerManager.AdjoinIconProperty(Cntx, explDef.GroupClassName, showProps);

                            AlfaSql sql = new AlfaSql(explDef.ObjectClassName, showPropsWithIcon, explDef.ObjectSortProps);
                            sql.Where = where;
                            sql.Mandates = Cntx.UserMandateMask;

                            var classList = Cntx.ExecuteQuery(sql);
                            if (explDef.ObjectUseRoles) classList.ApplyRights();

                            ExplorerManager.CreateNodes(aNode, classList, explDef.ObjectShowProps, explDef.ObjectSubNodes, " ", explDef.ObjectPicture);
                        }
                        else
                        {
                            var objectList = Cntx.GetRefArrayValue(aNode.Reference, explDef.GroupObjectRelation);

                            if (objectList.Count > 0)
                            {
                                string showProps = GetShowProperties(explDef.ObjectShowProps, explDef.ObjectSortProps);

                                var objectDS = ExplorerManager.GetDataSetWithIcon(Cntx, objectList, showProps, explDef.ObjectSortProps);

                                if (explDef.ObjectUseRoles) objectDS.ApplyRights();

                                ExplorerManager.CreateNodes(aNode, objectDS, explDef.ObjectShowProps, explDef.ObjectSubNodes, " ", explDef.ObjectPicture);
                            }
                        }
                    }
                }

                // For nodes for previously created objects (child nodes)
                if(nodeClassName == explDef.ObjectClassName && explDef.ObjectObjectRelation != "")
                {
                    var objectList = Cntx.GetRefArrayValue(aNode.Reference, explDef.ObjectObjectRelation);

                    if (objectList.Count > 0)
                    {
                        string showProps = GetShowProperties(explDef.ObjectShowProps, explDef.ObjectSortProps);

                        var objectDS = ExplorerManager.GetDataSetWithIcon(Cntx, objectList, showProps, explDef.ObjectSortProps);

                        if (explDef.ObjectUseRoles) objectDS.ApplyRights();

                        ExplorerManager.CreateNodes(aNode, objectDS, explDef.ObjectShowProps, true, " ", explDef.ObjectPicture);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including a missing XML definition, are recorded on the explorer instead
                // of propagating to the caller.
                anExplorer.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Returns the show properties followed by the sort properties as one comma-separated
        /// string, so that every column used for ordering is also selected. For example, show
        /// "Name" and sort "Version" give a list holding Name and then Version, with each sort
        /// property added through Adjoin.
        /// </summary>
        protected string GetShowProperties(string aShowProps, string aSortProps)
        {
            var showProps = new AlfaStrArray(aShowProps, ',');
            var sortProps = new AlfaStrArray(aSortProps, ',');

            for (int i = 0; i < sortProps.Count; i++)
            {
                showProps.Adjoin(sortProps[i]);
            }

            return showProps.ToCommaString();
        }
    }
}
