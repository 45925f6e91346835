/*
 * Supplies explorer subnodes for business process models and solution processes through three
 * handlers bound to the same OnGetSubNodes event. GetExplorerSubNodes walks a chain keyed by the
 * class of the expanded object. The chain runs from BusinessProcessModel records at the root, to
 * the SolutionBusinessProcessModel records based on a model, then to top-level
 * SolutionBusinessProcess records, then to their subprocesses at any depth.
 * GetProcessGroupSubNodes and GetProcessSubNodes instead follow reference arrays stored on the
 * expanded object, Processes and ConsistsOf. The latter can also list the business services a
 * process provides when the explorer's parameters ask for them. Each handler records exceptions on
 * the explorer's ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class SLNPRMD_ExplorerHandler : AlfaExecutable
    {
        #region Public Methods

        /// <summary>
        /// At level 0 it lists models; below that, the class name of the node's reference selects
        /// the query, and a node of any other class gets nothing.
        /// </summary>
        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    AlfaSql sql = new AlfaSql("BusinessProcessModel", "Name", "Name");
                    // Only this root query sets the user's mandate mask; the class-based queries
                    // below leave Mandates unset.
                    sql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet dSet = Cntx.ExecuteQuery(sql);

                    for (int i = 0; i < dSet.Count; i++)
                    {
                        // The caption is built from the row's image with a space separator.
                        AlfaRefImage refI = dSet.GetRefImage(i, " ");
                        aNode.CreateNode(refI, dSet[i].Stereotype).CanHaveNodes = true;
                    }
                }
                else
                {
                    string className = Cntx.GetClassName(aNode.Reference);
                    switch (className)
                    {
                        case "BusinessProcessModel": // Раздел в котором лежат модели для бизнес процессов
                        {
                            AlfaSql sql = new AlfaSql("SolutionBusinessProcessModel", "Name,Status", "Name");
                            // Solution models are those whose Base contains the expanded model's
                            // reference.
                            sql.Where = "Base CONTAINS " + aNode.Reference.ToSqlString();
                            AlfaDataSet dSet = Cntx.GetDataSet(sql);
                            for (int i = 0; i < dSet.Count; i++)
                            {
                                var refI = dSet.GetRefImage(i, " ");
                                // The node text is overwritten with the row's image, and the
                                // picture is fixed to the SolutionBusinessProcessModel icon
                                // regardless of stereotype.
                                string image = dSet[i].GetImage(" ");
                                IAlfaExplNode expNode = aNode.CreateNode(refI, dSet[i].Stereotype);
                                expNode.Text = image;
                                expNode.CanHaveNodes = true;
                                expNode.Picture = "SolutionBusinessProcessModel";
                            }
                            return;
                        }
                        case "SolutionBusinessProcessModel": // Корневой раздел с бизнес процессами
                        {
                            // Выбрать все бизнес процессы, не являющиеся подпроцессами
                            AlfaSql sql = new AlfaSql("SolutionBusinessProcess", "LevelIDNum,LevelID,Name",
                                "LevelIDNum");
                            // Top-level processes: Solution contains the model, BelongsTo is
                            // empty, and Deleted is 0 or null.
                            sql.Where = "(AND " + "Solution CONTAINS " + aNode.Reference.ToSqlString() + " " +
                                        "BelongsTo IS NULL" + " " + "(OR " + "Deleted = 0" + " " + "Deleted IS NULL" +
                                        "))";
                            AlfaDataSet dSet = Cntx.GetDataSet(sql);
                            for (int i = 0; i < dSet.Count; i++)
                            {
                                IAlfaExplNode node = aNode.CreateNode(dSet.GetRefImage(i, "LevelID,Name", " "),
                                    dSet[i].Stereotype);
                                // Reference is set from the row, so expanding this node resolves
                                // to the SolutionBusinessProcess case below.
                                node.Reference = dSet[i].Reference;
                                node.CanHaveNodes = true;
                            }
                            return;
                        }
                        case "SolutionBusinessProcess": // Бизнес процесс
                        {
                            // Выбрать все подпроцессы данного бизнес процесса
                            AlfaSql sql = new AlfaSql("SolutionBusinessProcess", "LevelIDNum,LevelID,Name",
                                "LevelIDNum");
                            // Same shape as the top-level query but keyed on BelongsTo, so each
                            // expansion goes one level down the process hierarchy.
                            sql.Where = "(AND " + "BelongsTo CONTAINS " + aNode.Reference.ToSqlString() + " " + "(OR " +
                                        "Deleted = 0" + " " + "Deleted IS NULL" + "))";
                            var dSet = Cntx.GetDataSet(sql);
                            for (int i = 0; i < dSet.Count; i++)
                            {
                                IAlfaExplNode node = aNode.CreateNode(dSet.GetRefImage(i, "LevelID,Name", " "),
                                    dSet[i].Stereotype);
                                node.Reference = dSet[i].Reference;
                                // Every subprocess is marked expandable, even one that has no
                                // subprocesses of its own.
                                node.CanHaveNodes = true;
                            }
                            return;
                        }
                        // Nodes of any other class get no children from this handler.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Lists the processes referenced by the node's Processes array as expandable nodes
        /// captioned by LevelID and Name.
        /// </summary>
        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetProcessGroupSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                AlfaRefArray refs = Cntx.GetRefArrayValue(aNode.Reference, "Processes");
                // With an empty array no query is made and the node is left without children.
                if (refs.Count > 0)
                {
                    // LevelIDNum is requested with the captioned columns but does not appear in
                    // the caption.
                    AlfaDataSet dSet = Cntx.GetDataSet(refs, "LevelIDNum,LevelID,Name,", "LevelIDNum");
                    for (int i = 0; i < dSet.Count; i++)
                    {
                        aNode.CreateNode(dSet.GetRefImage(i, "LevelID,Name", " "),
                            dSet[i].Stereotype).CanHaveNodes = true;
                    }
                }
            }
            catch (Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Lists a process's parts from its ConsistsOf array, then optionally the business services
        /// it provides.
        /// </summary>
        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetProcessSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                AlfaRefArray refs = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
                if (refs.Count > 0)
                {
                    AlfaDataSet dSet = Cntx.GetDataSet(refs, "LevelIDNum,LevelID,Name,", "LevelIDNum");
                    for (int i = 0; i < dSet.Count; i++)
                    {
                        aNode.CreateNode(dSet.GetRefImage(i, "LevelID,Name", " "),
                            dSet[i].Stereotype).CanHaveNodes = true;
                    }
                }

                // The parameter must equal ShowBusinessServices exactly; any other value,
                // including null, skips the services.
                if (anExplorer.Parameters == "ShowBusinessServices")
                {
                    // Выгрузить список сервисов выполняемых данной бизнес-процессом
                    AlfaDataSet dSet = BusinessServiceManager.GetObjectProvidedServices(Cntx, aNode.Reference);
                    for (int i = 0; i < dSet.Count; i++)
                    {
                        // Service nodes are leaves captioned by Name alone and come after the
                        // subprocess nodes.
                        aNode.CreateNode(dSet.GetRefImage(i, "Name", " "), dSet[i].Stereotype).CanHaveNodes =
                            false;
                    }
                }
            }
            catch (Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion //Public Methods
    }
}
