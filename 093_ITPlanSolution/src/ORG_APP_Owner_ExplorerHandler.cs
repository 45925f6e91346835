/*
 * Builds the Organisation to Application Owner explorer tree, one level per call. The root lists
 * top-level organisation units. An organisation unit expands into its sub-units and then into the
 * applications whose ICT object names that unit as owner. An application expands into its variants
 * and then into its visible local components. Each call looks only at the node it is given,
 * choosing a branch by its level and the class of its reference. Exceptions are recorded on the
 * explorer's error state instead of being thrown.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Drawing;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
    /// <summary>
    /// Представляет обработчик внутреннего обозревателя (Organisation -> Application Owner)
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class ORG_APP_Owner_ExplorerHandler: AlfaExecutable
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ORG_APP_Owner_ExplorerHandler()
        {
        }

        /// <summary>
        /// Предоставляет подчиннные узлы во внутреннем обозревателе для данного родительского узла. 
        /// </summary>
        [AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                // Level 0 is the root. Only units with no BelongsTo parent are listed, filtered by
                // the user's mandates, so the tree starts at the top of the unit hierarchy.
                if (aNode.Level == 0)
                {
                    string colNames = "Name";
                    // The query fetches the caption columns plus the property added by
                    // AdjoinIconProperty, while only colNames is passed on as the caption.
                    string propNames = ExplorerManager.AdjoinIconProperty(colNames);

                    AlfaSql asql = new AlfaSql("OrgaUnit", propNames, colNames);
                    asql.Where = "BelongsTo IS NULL";
                    asql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet ds = Cntx.ExecuteQuery(asql);
                    ExplorerManager.CreateNodes(aNode, ds, colNames, true);

                    return;
                }

                // Below the root the handler branches on the class of the node's reference;
                // references of any other class get no children.
                string strClassName = Cntx.GetClassName(aNode.Reference.ClassId);
                switch(strClassName)
                {
                    case "OrgaUnit":
                        IAlfaInstance orgUnit = Cntx.GetInstance(aNode.Reference);
                        // A reference whose instance can no longer be loaded yields no children
                        // rather than an error.
                        if (orgUnit == null)
                        {
                            return;
                        }

                        // Sub-units are read from the unit's own ConsistsOf reference array rather
                        // than queried, and they are added before the owned applications.
                        AlfaRefArray arr = Cntx.GetRefArrayValue(orgUnit, "ConsistsOf");
                        string colNames = "Name";
                        string propNames = ExplorerManager.AdjoinIconProperty(colNames);
                        AlfaDataSet ds = ExplorerManager.GetDataSetWithIcon(Cntx, arr, propNames, colNames);
                        ExplorerManager.CreateNodes(aNode, ds, colNames, true);

                        // Owned applications are reached through the join to ICTObject, matching
                        // rows whose Owner contains this unit's reference. The caption uses both
                        // name and version.
                        colNames = "Application.Name,Application.Version";
                        AlfaSql asqlAppInst = new AlfaSql("Application", colNames+",Application.Icon", colNames);
                        asqlAppInst.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR";
                        asqlAppInst.Where = "ICTObject.Owner CONTAINS '" + aNode.Reference + "'";
                        ds = Cntx.GetDataSet(asqlAppInst);
                        // The join qualifies the icon column with the class name; the rename gives
                        // it the unqualified name Icon before node creation.
                        ds.RenameColumn("Application.Icon", "Icon");
                        ExplorerManager.CreateNodes(aNode, ds, colNames, true);
                        break;

                    case "Application":
                        IAlfaInstance appIns = Cntx.GetInstance(aNode.Reference);
                        if (appIns == null)
                        {
                            return;
                        }

                        // Variants are added first, captioned by name and version.
                        AlfaRefArray arrAppVars = ApplicationManager.GetVariants(Cntx, appIns.Reference);
                        colNames = "Name,Version";
                        propNames = ExplorerManager.AdjoinIconProperty(colNames);
                        ds = ExplorerManager.GetDataSetWithIcon(Cntx, arrAppVars, propNames, colNames);
                        ExplorerManager.CreateNodes(aNode, ds, colNames, true);

                        AlfaRefArray arrAppLocals = ApplicationManager.GetLocalComponents(Cntx, aNode.Reference);
                        colNames = "Name,Version";
                        propNames = ExplorerManager.AdjoinIconProperty(colNames);
                        // Visible is fetched in addition to the icon and caption columns so that
                        // hidden local components can be skipped; it is not part of the caption.
                        ds = ExplorerManager.GetDataSetWithIcon(Cntx, arrAppLocals, propNames+",Visible", colNames);

                        // Column indexes are resolved once before the loop. iconCol is -1 when the
                        // data set has no icon column, and those nodes keep their default picture.
                        AlfaIntArray colInds = ds.GetColIndexes(colNames);
                        int iconCol = ExplorerManager.GetIconColIndex(ds);

                        for (int i = 0; i < ds.Count; i++)
                        {
                            // Only rows with Visible set become nodes, and each is marked as a
                            // leaf.
                            if (ds.GetBool(i, "Visible"))
                            {
                                AlfaRefImage refImage = ds[i].GetRefImage(colInds, " ", true);
                                IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
                                node.CanHaveNodes = false;
                                if (iconCol != -1)
                                {
                                    node.Picture = ds[i].GetString(iconCol, false);
                                }
                            }
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // Because the error is recorded rather than thrown, nodes created before the
                // failure stay in the tree.
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
