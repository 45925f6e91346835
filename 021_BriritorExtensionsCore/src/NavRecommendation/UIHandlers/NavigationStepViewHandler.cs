/*
 * Draws the steps of one guided navigation flow as a vertical tree diagram. OnGetData sets the
 * diagram's colours and spacing and queries the detail rows whose PARENT matches the diagram's
 * base reference. CreateTree then nests each top-level row under the previous one, so the flow
 * reads as one descending path labelled "Step 1", "Step 2" and so on. FillNode recurses into a
 * row's nested rows to add numbered sub-steps.
 */
namespace Briritor.Extensions.Core.NavRecommendation.UIHandlers
{
    using QuanoLix;
    using AlfaCore;
    using ZendeLin;
    using PrideRen;
    using System.Drawing;

    [AlfaClass("PresentationObjectHandler")]
    public class NavigationStepViewHandler : AlfaExecutable
    {
        private readonly string GuidedNavClass = "ALFA_GUIDEDNAV_MODELDETAILS";
        /// <summary>
        /// Datum is the column that is selected first in the query, so FillNode reads it as column
        /// 0 for each node's text.
        /// </summary>
        private readonly AlfaStrValue GuidedNavClassCol_Name = new AlfaStrValue("PRESENTATION_NAME", Tr.Translate("Available Guided Flows"));
        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationObject anObject)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void GetNavigationStepsDetails(AlfaPresentationTreeDiagram anObject)
        {
            anObject.BackColor = Color.White;
            anObject.Margin = 50f;
            anObject.NodeRadius = 12f;
            anObject.NodeSpaceHorz = 200f;
            anObject.NodeSpaceVert = 75f;
            anObject.DrawVertical = true;
            anObject.CaptionsVertical = false;

            // May return null when no model source is available; nothing is drawn then.
            AlfaDataSet dsRows = GetNavHappyRows(anObject.BaseReference);
            if (dsRows == null)
                return;

            CreateTree(anObject, dsRows);
        }
        private void CreateTree(AlfaPresentationTreeDiagram anObject, AlfaDataSet ds)
        {
            ds.CollapseAllRows();

            POTreeNode anNode = null;
            for (int i = 0; i < ds.Count; i++)
            {
                // Only level-0 rows start a step node. The first row becomes the single root, and
                // each later one is created as a sub-node of the node before it, which makes the
                // steps a chain rather than siblings. If row 0 were not level 0, anNode would stay
                // null, and the null-conditional would keep it null.
                if (ds[i].Level == 0)
                {
                    if (i == 0)
                    {
                        anNode = new POTreeNode();
                        anObject.RootNodes.Add(anNode);
                    }
                    else
                    {
                        anNode = anNode?.CreateSubNode();
                    }
                    // The step label uses the row's position in the data set; for example, the
                    // third row is labelled "Step 3".
                    FillNode(anNode, ds[i], (i + 1).ToString());
                }
            }
        }
        private void FillNode(POTreeNode aNode, AlfaDataSetRow aRow, string iStep)
        {
            aNode.Reference = aRow.Reference;
            aNode.Text = aRow.GetString(0, true);

            string Text = "Step " + iStep;
            string Tip = "Tool tip text has to come here !";
            aNode.BackColor = Color.White;
            aNode.TextColor = Color.Black;
            aNode.BorderColor = Color.Red;
            aNode.LinkText = Tr.TranslateMM(Text);
            aNode.Tooltip = Tr.TranslateMM(Tip);
            aNode.LinkColor = Color.Black;

            aNode.Picture = "Goal";

            if (aRow.Rows != null)
            {
                for (int i = 0; i < aRow.Rows.Count; i++)
                {
                    // Sub-step labels extend the parent's label; for example, the second child of
                    // step 3 is "3.2", and that child's first child is "3.2.1".
                    string iStep_s = $"{iStep}.{i + 1}";

                    var anSubNode = aNode.CreateSubNode();
                    FillNode(anSubNode, aRow.Rows[i], iStep_s);
                }
            }
        }

        private AlfaDataSet GetNavHappyRows(AlfaReference anBaseObject)
        {
            AlfaDataSet ds = null;
            if (Cntx.ModelSource == null)
                return ds;

            // Details are matched by PARENT against the base reference's SQL string and returned
            // in ascending ALFA_INSTID order, which sets the step order in the diagram.
            string sql = $"Select {GuidedNavClassCol_Name}, BASEOBJECT_ID " +
                         $"from {GuidedNavClass} where PARENT like {anBaseObject.ToSqlString()} order by ALFA_INSTID asc";

            ds = Cntx.ModelSource.GetDataSetSql(sql);

            return ds;
        }
    }
}
