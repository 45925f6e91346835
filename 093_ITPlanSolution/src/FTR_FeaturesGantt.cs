/*
 * Builds a Gantt diagram of a feature tree, with one row per feature and a release row on top.
 * OnInitObject creates the FeatureManager that OnGetData later uses, so it has to run first.
 * OnGetData clears and rebuilds the diagram. It adds a row for each root node, and CreateSubRows
 * recurses into the children. FillRow adds up to two milestones per row. The release row is
 * inserted last at index 0, and the diagram is then finalised. The shared colour fields are used
 * both by FillRow and by the legend, so the legend matches the drawn milestones.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class FTR_FeaturesGantt : ObjectsTimeSchedule
    {
        /// <summary>
        /// Set only by OnInitObject. If that call failed, this stays null, and the call to it in
        /// OnGetData throws inside that method's try block, so the error is recorded on the object.
        /// </summary>
        protected FeatureManager mngr;
        /// <summary>
        /// Colour of the target-date triangles and of their legend entry; changing it changes both.
        /// </summary>
        protected Color targetColor = Color.Red;
        protected Color estimatedColor = Color.Gray;

        public FTR_FeaturesGantt() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationObject anObject)
        {
            try
            {
                mngr = new FeatureManager(Cntx);
                mngr.Init();
            }
            catch (Exception anException)
            {
                // Failures are stored on the presentation object's ErrorState and are not rethrown
                // to the caller.
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                string timeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);
                // The old diagram is dropped first. The rows below are added to the diagram that
                // CreateDefaultGanttDiagram assigns to GanttDiagram.
                anObject.GanttDiagram = null;
                string strClass = Cntx.GetClassName(anObject.BaseReference);
                // The feature tree for the base object is loaded before the diagram is created;
                // each node may carry nested Children.
                FeatureNodeArray aNodesArr = mngr.LoadFeatureStructure(anObject.BaseReference);
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, "", timeStep, AlfaGanttStyle.DetailedGantt);

                foreach (FeatureNode aNode in aNodesArr)
                {
                    AlfaRefImage reference = new AlfaRefImage(aNode.Reference, aNode.Name);
                    AlfaGanttDiagramRow aRow = anObject.GanttDiagram.CreateRow(reference);
                    FillRow(aNode, aRow);
                    if (aNode.Children.Count > 0)
                    {
                        CreateSubRows(aNode, aRow);
                    }
                }

                // create release row
                AlfaReference releaseRef = anObject.BaseReference;
                // When the base object is a Feature, its release is read from its "Object"
                // reference. For any other class, the base object itself is treated as the
                // release.
                if (strClass == "Feature")
                {
                    releaseRef = Cntx.GetRefValue(anObject.BaseReference, "Object");
                }
                if (!releaseRef.IsEmpty)
                {
                    // Only the first row of this data set is used. It gives the release caption
                    // and the start and end of its lifecycle bar.
                    AlfaDataSet aDataSet = Cntx.GetDataSet(releaseRef, "Name,Version,StartDate,EndDate", "Name,Version");
                    if (!AlfaDataSet.IsNullOrEmpty(aDataSet))
                    {
                        Hashtable hLifeCycle = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, new AlfaRefArray(releaseRef));
                        // The row caption joins Name and Version with " v.".
                        AlfaRefImage releaseReference = aDataSet.GetRefImage(0, "Name,Version", " v.");
                        DateTime release = aDataSet.GetDate(0, "StartDate");
                        DateTime endOfLife = aDataSet.GetDate(0, "EndDate");

                        AlfaGanttDiagramRow releaseRow = new AlfaGanttDiagramRow(Cntx.ModelSource.GuiScheme, null);
                        // The release row is inserted at position 0 after the feature rows already
                        // exist, so it appears above them.
                        anObject.GanttDiagram.Rows.Insert(0, releaseRow);
                        releaseRow.RefImage = releaseReference;
                        objectColors.SetGanttRowStyle(releaseRow, releaseReference.Reference);
                        // The lifecycle bar spans StartDate to EndDate, using the lifecycle states
                        // gathered in hLifeCycle for this single release.
                        ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, releaseRow, releaseReference.Reference, release, endOfLife, hLifeCycle, true);
                        GetLifeCycleDef(releaseReference.ClassId);
                    }
                }

                // Runs after every row, including the inserted release row, has been added, so the
                // row tree covers all of them.
                anObject.GanttDiagram.RescanRowsTree();
                if (this.bShowEnterpriseMilestones)
                {
                    this.CreateEnterpriseMilestones(anObject);
                }
                // Runs after all items and milestones exist, so the diagram's begin and end can
                // cover them.
                AdjustDiagramBeginEnd(anObject);
                CreateGanttLegend(anObject);
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        /// <summary>
        /// Extends the base legend, or creates a new one when the base returns null. It adds a
        /// Feature group whose diamond and triangle entries use the same shapes and colours that
        /// FillRow gives the estimated and target milestones.
        /// </summary>
        protected override AlfaPOLegend CreateGanttLegend(AlfaPresentationObject anObject)
        {
            AlfaPOLegend aLegend = base.CreateGanttLegend(anObject);
            if (aLegend == null)
                aLegend = anObject.CreateLegend();
            AlfaPOLegendGroup aGroup = aLegend.CreateGroup(CommonUtil.GetClassTrCaption(Cntx, "Feature"));
            AlfaPOLegendItem rect = aGroup.CreateRectangleWithCaption(CommonUtil.GetPropTrCaption(Cntx, "Feature", "EstimatedCompletionDate"),
                "", estimatedColor, estimatedColor, AlfaMilestoneShape.Diamond);
            rect.RectangleSize = new Size(16, 16);
            rect = aGroup.CreateRectangleWithCaption(CommonUtil.GetPropTrCaption(Cntx, "Feature", "TargetCompletionDate"),
                "", targetColor, targetColor, AlfaMilestoneShape.Triangle);
            rect.RectangleSize = new Size(16, 16);

            return aLegend;
        }

        /// <summary>
        /// Adds each child node as a sub-row of its parent's row and recurses, so the row nesting
        /// mirrors the feature tree at any depth.
        /// </summary>
        private void CreateSubRows(FeatureNode aParentNode, AlfaGanttDiagramRow aParentRow)
        {
            foreach (FeatureNode aNode in aParentNode.Children)
            {
                AlfaRefImage reference = new AlfaRefImage(aNode.Reference, aNode.Name);
                AlfaGanttDiagramRow aRow = aParentRow.CreateRow(reference);
                FillRow(aNode, aRow);
                if (aNode.Children.Count > 0)
                {
                    CreateSubRows(aNode, aRow);
                }
            }
        }

        /// <summary>
        /// Styles the row by reference and stereotype, then adds one milestone per date that is
        /// set. DateTime.MinValue means the date is absent. For example, a node with an Estimated
        /// date and a Target of MinValue gets one grey diamond and no triangle.
        /// </summary>
        private void FillRow(FeatureNode aNode, AlfaGanttDiagramRow aRow)
        {
            objectColors.SetGanttRowStyle(aRow, aNode.Reference, aNode.Stereotype);

            if (aNode.Estimated != DateTime.MinValue)
            {
                AlfaGanttItem aItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, null);
                aRow.Items.Add(aItem);
                aItem.ItemType = AlfaGanttItemType.Milestone;
                aItem.Begin = aNode.Estimated;
                // The hint pairs the translated property caption with the short date string.
                aItem.Hint = CommonUtil.GetPropTrCaption(Cntx, "Feature", "EstimatedCompletionDate")
                    + " : " + aNode.Estimated.ToShortDateString();
                aItem.Shape = AlfaMilestoneShape.Diamond;
                aItem.Color = estimatedColor;
            }
            // Checked independently of Estimated, so a row can carry both milestones at once.
            if (aNode.Target != DateTime.MinValue)
            {
                AlfaGanttItem aItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, null);
                aRow.Items.Add(aItem);
                aItem.ItemType = AlfaGanttItemType.Milestone;
                aItem.Begin = aNode.Target;
                aItem.Hint = CommonUtil.GetPropTrCaption(Cntx, "Feature", "TargetCompletionDate")
                    + " : " + aNode.Target.ToShortDateString();
                aItem.Shape = AlfaMilestoneShape.Triangle;
                aItem.Color = targetColor;
            }
        }
    }
}
