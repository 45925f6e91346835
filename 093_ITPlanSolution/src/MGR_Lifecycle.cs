/*
 * Draws a Gantt diagram of the migration nodes joined by the MigrationLink records of the base
 * Migration. Each node becomes a row filled with lifecycle phases, and each link with a completion
 * date becomes a connection at that date. OnGetData first calls ReadGanttContext, which sets the
 * shared sortType field; SetGanttButtonState and SortDiagram later read that field, so that call
 * must come first. The sort actions only write SortType into the context instance, where the next
 * ReadGanttContext picks it up. Rule sorting reorders rows using a tree built from the links.
 */
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
    [AlfaCore.AlfaClassAttribute("PresentationObjectHandler")]
    public class MGR_Lifecycle : ObjectsTimeSchedule
    {
        /// <summary>
        /// Shared state for one OnGetData pass: ReadGanttContext writes it, and SetGanttButtonState
        /// and SortDiagram read it.
        /// </summary>
        private MigrationSortType sortType = MigrationSortType.Rule;

        public MGR_Lifecycle()
        {
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(PrideRen.AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                String TimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

                // Has to run before SetGanttButtonState and SortDiagram, because both depend on
                // the sortType it parses.
                ReadGanttContext(anObject);

                SetGanttButtonState(anObject);

                // The diagram is only recreated inside the non-empty branch below, so it stays
                // null when no migration nodes are found.
                anObject.GanttDiagram = null;

                AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("MigrationLink", "From,To,CompletionDate", "CompletionDate");

                sql.Where = "Migration Contains " + anObject.BaseReference.ToSqlString();

                AlfaCore.AlfaDataSet migrationLinks = Cntx.GetDataSet(sql);

                AlfaCore.AlfaDataSet migrations = null;
                AlfaCore.AlfaRefArray refs = migrationLinks.GetColumnRefArray("From");

                // Duplicates are removed from the From references before the To references are
                // merged in, so a node that starts several links is listed once.
                refs.RemoveDuplications();

                // add the target objects of the links
                refs = refs.Union(migrationLinks.GetColumnRefArray("To"));

                // With no references the service call is skipped and migrations stays null;
                // IsNullOrEmpty below handles both null and empty.
                if (refs.Count > 0)
                {
                    migrations = MigrationManager.GetMigrationNodeDataSetWithDates(Cntx, refs);
                }

                if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(migrations))
                {
                    SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, "", TimeStep, AlfaGanttStyle.DetailedGantt);

                    var lifeCycles = AlfaCore.ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, migrations.GetRowsReferences());

                    var diagramRows = new Hashtable();

                    for (int i = 0; i < migrations.Count; i++)
                    {
                        QuanoLix.AlfaReference migRef = migrations[i].Reference;                       
                        String name = migrations.GetString(i, "Name");
                        DateTime startDate = migrations.GetDate(i, "StartDate");
                        DateTime endDate = migrations.GetDate(i, "EndDate");                      

                        PrideRen.AlfaGanttDiagramRow ganttRow = anObject.GanttDiagram.CreateRow(new AlfaRefImage(migRef, name));                        

                        // Row style is looked up per object reference through the inherited
                        // objectColors.
                        objectColors.SetGanttRowStyle(ganttRow, ganttRow.RefImage.Reference);

                        ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, ganttRow, migRef, startDate, endDate, lifeCycles, true);

                        GetLifeCycleDef(migRef.ClassId);

                        // Maps each node reference to its row so the link loop can find both ends;
                        // Hashtable.Add throws on a repeated key, and that exception would end in
                        // the catch block.
                        diagramRows.Add(migRef, ganttRow);
                    }

                    AlfaDataTree tree = new AlfaDataTree();
                    Hashtable treeNodes = new Hashtable();

                    // Links use the MigrationLink class background colour, with DarkGray as the
                    // fallback when the class colour is transparent.
                    var color = CommonUtil.GetClassBgColor(Cntx, "MigrationLink");

                    if (color == Color.Transparent)
                        color = Color.DarkGray;

                    objectColors.SetClassColors("MigrationLink", color, Color.Black);

                    for (int i = 0; i < migrationLinks.Count; i++)
                    {
                        QuanoLix.AlfaReference linkRef = migrationLinks[i].Reference;
                        QuanoLix.AlfaReference fromRef = migrationLinks.GetReference(i, "From");
                        QuanoLix.AlfaReference toRef = migrationLinks.GetReference(i, "To");
                        DateTime time = migrationLinks.GetDate(i, "CompletionDate");

                        // The Hashtable indexer returns null for an unknown key, so a link is
                        // skipped when either end has no row or when its CompletionDate is unset
                        // (MinValue).
                        var fromRow = (AlfaGanttDiagramRow)diagramRows[fromRef];
                        var toRow = (AlfaGanttDiagramRow)diagramRows[toRef];

                        if (fromRow != null && toRow != null && time != DateTime.MinValue)
                        {
                            // The tree is built in CompletionDate order, as returned by the query.
                            // A From node seen for the first time becomes a root, and a To node
                            // seen for the first time becomes a child of that From node. For
                            // example, with links A->B, B->C, A->C, the tree is A, then B under A,
                            // then C under B; the later A->C link changes nothing in the tree but
                            // still draws a connection. A node first seen as a From stays a root
                            // even if a later link points to it.
                            var fromNode = (AlfaDataTreeNode)treeNodes[fromRef];

                            if (fromNode == null)
                            {
                                fromNode = tree.CreateEmptyNode(fromRef);
                                fromNode.Tag = fromRow;
                                treeNodes.Add(fromRef, fromNode);
                            }

                            var toNode = (AlfaDataTreeNode)treeNodes[toRef];

                            if (toNode == null)
                            {
                                toNode = fromNode.CreateEmptyNode(toRef);
                                toNode.Tag = toRow;
                                treeNodes.Add(toRef, toNode);
                            }

                            // Both ends are anchored at the end of their rows and at the same
                            // completion date, so the connection is drawn as a vertical line at
                            // that moment.
                            var connection = new PrideRen.AlfaGanttConnection(Cntx.ModelSource.GuiScheme, fromRow, toRow);

                            var conImg = $"{fromRow.RefImage.Image} -> {toRow.RefImage.Image}";
                            connection.RefImage = new AlfaCore.AlfaRefImage(linkRef, conImg);
                            connection.Color = color;
                            connection.FromDate = time;
                            connection.ToDate = time;
                            connection.FromPosition = PrideRen.GanttConnectionPosition.End;
                            connection.ToPosition = PrideRen.GanttConnectionPosition.End;

                            anObject.GanttDiagram.Connections.Add(connection);
                        }
                    }

                    SortDiagram(anObject, tree);
                }

                // Range adjustment, milestones and the legend run even when no migrations were
                // found.
                AdjustDiagramBeginEnd(anObject);

                if (bShowEnterpriseMilestones)
                {
                    CreateEnterpriseMilestones(anObject);
                }

                CreateGanttLegend(anObject);
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // The sort actions only store the choice in the context and refresh it; the
                // diagram is rebuilt with the new order in a later OnGetData.
                switch (anInfo.Name)
                {
                    case "SortByDate":
                        Cntx.PutValue(anObject.ContextReference, "SortType", MigrationSortType.Date.ToString());
                        anObject.View.UpdateContextInstance();
                        break;

                    case "SortByName":
                        Cntx.PutValue(anObject.ContextReference, "SortType", MigrationSortType.Name.ToString());
                        anObject.View.UpdateContextInstance();
                        break;

                    case "SortByRule":
                        Cntx.PutValue(anObject.ContextReference, "SortType", MigrationSortType.Rule.ToString());
                        anObject.View.UpdateContextInstance();
                        break;
                    // Any other action is handled by the ObjectsTimeSchedule base.
                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        protected override void ReadGanttContext(PrideRen.AlfaPresentationObject anObject)
        {
            base.ReadGanttContext(anObject);

            // Reset to Rule before parsing, so that an empty or unknown SortType (which makes
            // Enum.Parse throw) leaves Rule in place; the exception is swallowed on purpose.
            this.sortType = MigrationSortType.Rule;

            try
            {
                this.sortType = (MigrationSortType)Enum.Parse(typeof(MigrationSortType), Cntx.GetStrValue(anObject.ContextReference, "SortType"));
            }
            catch
            {
                //Empty
            }
        }

        protected override void SetGanttButtonState(PrideRen.AlfaPresentationObject anObject)
        {
            base.SetGanttButtonState(anObject);

            // Exactly one of the three sort buttons ends up checked, because sortType holds a
            // single value.
            anObject.SetButtonCheckState("SortByDate", this.sortType == MigrationSortType.Date);
            anObject.SetButtonCheckState("SortByName", this.sortType == MigrationSortType.Name);
            anObject.SetButtonCheckState("SortByRule", this.sortType == MigrationSortType.Rule);
        }

        private void SortDiagram(PrideRen.AlfaPresentationGanttDiagram anObject, AlfaDataTree aTree)
        {
            switch (this.sortType)
            {
                case MigrationSortType.Date:
                    // The boolean selects the sort key: true sorts by date and false by name.
                    GanttDiagramManager.SortSchedule(anObject.GanttDiagram, true);
                    break;

                case MigrationSortType.Name:
                    GanttDiagramManager.SortSchedule(anObject.GanttDiagram, false);
                    break;

                case MigrationSortType.Rule:
                    // Rule order replaces all rows with a pre-order walk of the link tree. Rows of
                    // migrations that take part in no link with a completion date are not in the
                    // tree, so they are dropped under this sort.
                    anObject.GanttDiagram.Rows.Clear();
                    AddGanttRows(anObject.GanttDiagram.Rows, aTree.Roots);
                    break;
            }
        }

        private void AddGanttRows(PrideRen.AlfaGanttDiagramRowArray ganttRows, AlfaCore.AlfaDataTreeNodeArray treeNodes)
        {
            // Depth-first pre-order: each node's row is added before its children's rows. Each Tag
            // holds the row stored when the node was created in OnGetData.
            for (int i = 0; i < treeNodes.Count; i++)
            {
                AlfaCore.AlfaDataTreeNode treeNode = treeNodes[i];

                ganttRows.Add((PrideRen.AlfaGanttDiagramRow)treeNode.Tag);
                AddGanttRows(ganttRows, treeNode.Nodes);
            }
        }        
    }

}
