/*
 * Backs the editor views that customise a DevExpress pivot chart and a pivot table.
 * DevExpressPivotChartEditorHandler gets the PivotTableManager from the view's globals on entry
 * and fills the chart-type list and option controls from its current layout. While the view is
 * open it keeps a per-series type grid in step with the two type selectors, and on a normal exit
 * it writes the choices back to the layout and calls SetDevExpressChartData. Chart types are
 * stored as positions in the DevExpressChartType enum but shown as names, so fields keep the maps
 * between the two, and OnEnterView must run first because the other handlers rely on what it
 * stores. DevExpressPivotTableEditorHandler fills a one-row grid and expands an explorer tree from
 * a static set of TestNode objects.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ITPlan.CustomReportHandlers.DevExpress;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// Holds per-view state across handler calls: the manager, the sorted type list, the last seen
    /// group and common type names, and a series grid that is built on first use.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class DevExpressPivotChartEditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Names of types that may be mixed across series. They filter the group selector and each
        /// grid cell's dropdown, and only a common type from this set lets the SeriesDetails panel
        /// show.
        /// </summary>
        private static readonly string[] _mixableChartTypes = new[]{
                            "Bar","Bar Stacked","Point","Bubble","Line",
                            "Step Line","Spline","Area","Step Area","Spline Area",
                            "Range Bar","Range Area","Stock"
                        };


        /// <summary>
        /// Set in OnEnterView from the view's PTM global; later handlers use it directly, so they
        /// depend on OnEnterView having run.
        /// </summary>
        private PivotTableManager ptm;


        /// <summary>
        /// Name of the chart type last seen in ChartTypeList; it stays null if the layout's index
        /// matched no row on entry.
        /// </summary>
        private string _commonChartTypeValue;
        /// <summary>
        /// Editor grid of series, built on the first data request and reused on later calls.
        /// </summary>
        private AlfaDataSet _individualTypesDs;
        /// <summary>
        /// Enum rows sorted by name, each tagged with its original enum position.
        /// </summary>
        AlfaDataSet _chartTypesDataSet;

        List<string> _seriesTypesList = new List<string>();  // List of localized series type names in chart type names list order

        /// <summary>
        /// Last group selector value. It starts empty, so a call with nothing selected in
        /// GroupChartType counts as unchanged.
        /// </summary>
        private string _groupChartTypeValue = string.Empty;


        /// <summary>
        /// Chart type names arranged under group labels.
        /// </summary>
        KeyValuePair<string, string[]>[] ChartTypesGroups = new[]
        {
            new KeyValuePair<string, string[]>("Bars", new []
            {
                "Bar", "Bar Stacked", "Bar Stacked 100%",
                 "Side By Side  Bar 100%",
                "Side By Side Bar 3D", "Bar 3D Stacked", "Bar 3D Stacked 100%", "Manhattan Bar", "Side By Side Bar 3D Stacked", "Side By Side Bar 3D Stacked 100%"}),

            new KeyValuePair<string, string[]>("Points", new []
            {
                "Point", "Bubble"}),

            new KeyValuePair<string, string[]>("Lines", new []
            {
                "Line", "Line Stacked", "Line Stacked 100%",
                "Step Line", "Spline", "Scatter Line", "Swift Plot",
                "Line 3D", "Line 3D Stacked", "Line 3D Stacked 100%",
                "Step Line 3D", "Spline 3D"}),

            new KeyValuePair<string, string[]>("Areas", new []
            {
                "Area", "Area Stacked", "Area Stacked 100%", "Area Step Stacked", "Area Step Stacked 100%",
                "Step Area", "Spline Area", "Spline Area Stacked", "Spline Area Stacked 100%",
                "Area 3D", "Area 3D Stacked", "Area 3D Stacked 100%",
                "Step Area 3D", "Spline Area 3D", "Spline Area 3D Stacked", "Spline Area 3D Stacked 100%"}),

            new KeyValuePair<string, string[]>("Ranges", new []
            {
                "Range Bar", "Side By Side Range Bar",
                "Range Area", "Range Area 3D"}),

            new KeyValuePair<string, string[]>("Pies", new []
            {
                "Pie", "Doughnut", "Nested Doughnut", "Pie 3D", "Doughnut 3D"}),

            new KeyValuePair<string, string[]>("Funnels", new []
            {
                "Funnel", "Funnel 3D"}),

            new KeyValuePair<string, string[]>("Radars", new []
            {
                "Radar Point",
                "Radar Line", "Scatter Radar Line",
                "Radar Area", "Radar Range Area"}),

            new KeyValuePair<string, string[]>("Other", new []
            {
                "Stock", "Candle Stick",
                "Gantt", "Side By Side Gantt"})

        };




        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Without a PTM global, entry fails with a translated error.
            ptm = (PivotTableManager)aView.Globals["PTM"];
            if (ptm == null)
                throw new AlfaSolutionException(SolTr.Translate("Invalid context for Customize Chart action"));

            DevExpressLayoutData layout = ptm.CurrentLayoutData;

            CreateChartTypesDataSet();

            IAlfaControl chartListTypeCtrl = aView.FindControl("ChartTypeList");
            if (chartListTypeCtrl != null)
            {
                // ChartTypeIndex is an enum position. It is range-checked against the row count
                // and then found by Tag rather than by row position, because the rows were
                // re-sorted by name. Example: an index of 3 selects whichever sorted row carries
                // Tag 3.
                if (layout.ChartTypeIndex < _chartTypesDataSet.Count && layout.ChartTypeIndex >= 0)
                {
                    AlfaDataSetRow foundRow = _chartTypesDataSet.FindByTag(layout.ChartTypeIndex);
                    if (foundRow != null)
                    {
                        foundRow.IsSelected = true;
                        _commonChartTypeValue = foundRow.GetString(0);
                    }
                }
                chartListTypeCtrl.DataSet = _chartTypesDataSet;
            }

            IAlfaControl updatableCtrl = aView.FindControl("ShowDataLabelsCheckBox");
            if (updatableCtrl != null)
                updatableCtrl.Data = layout.ShowChartDataLabels.ToString();

            updatableCtrl = aView.FindControl("ShowToolTips");
            if (updatableCtrl != null)
                updatableCtrl.Data = layout.ShowChartToolTips.ToString();

            updatableCtrl = aView.FindControl("ShowCrossHair");
            if (updatableCtrl != null)
                updatableCtrl.Data = layout.ShowChartCrossHair.ToString();

            updatableCtrl = aView.FindControl("HeightValue");
            // Height is written with no decimals, so the integer parse in OnExitView can read it
            // back.
            if (updatableCtrl != null)
                updatableCtrl.Data = layout.ChartHeight.ToString("0");


            // Series details show only when there are at least two customised series and the
            // starting common type can be mixed.
            updatableCtrl = aView.FindControl("SeriesDetails");
            if (updatableCtrl != null)
                updatableCtrl.Visible = (ptm.CurrentLayoutData.CustomisedSeries.Count > 1 
                                                && _mixableChartTypes.Contains(_commonChartTypeValue));
        }



        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetGroupChartType(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Each request gets a freshly filtered copy of the sorted type list.
            aCtrl.DataSet = GetMixableChartTypesDataSet();
        }

        private string GetNativeSelectionValue(AlfaPresentationDataSet anObject, string aControlName)
        {
            AlfaDataSet chartTypesDsCtrl = anObject.View.FindControl(aControlName).DataSet;
            return GetNativeSelectionValue(chartTypesDsCtrl);
        }

        /// <summary>
        /// Returns the first column of the first selected row, or an empty string when nothing is
        /// selected.
        /// </summary>
        private string GetNativeSelectionValue(AlfaDataSet aDs)
        {
            AlfaIntArray selectedIndexes = aDs.SelectedIndexes;
            if (selectedIndexes.Count <= 0)
                return String.Empty;

            return aDs.Rows[selectedIndexes[0]].GetString(0);
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        virtual public void OnGetChartCustomisationData(AlfaPresentationDataSet anObject)
        {
            // Only one change is applied per call. The group selector is checked first, and
            // ChartTypeList is read only when the group value is unchanged.
            string selChartTypeName = GetNativeSelectionValue(anObject, "GroupChartType");

            bool groupTypeChanged = false;
            bool individualTypeChanged = false;

            // A null selection counts as empty, so a first call with no group choice matches the
            // field's initial empty value.
            if ((selChartTypeName??String.Empty) != _groupChartTypeValue)       // selected an individual property type
            {
                groupTypeChanged = true;
                _groupChartTypeValue = selChartTypeName;
            }
            else                                                                // selected a group type
            {
                selChartTypeName = GetNativeSelectionValue(anObject, "ChartTypeList");
                // _commonChartTypeValue may be null, so it is compared as an empty string.
                if (selChartTypeName != (_commonChartTypeValue ?? String.Empty))
                {
                    individualTypeChanged = true;
                    _commonChartTypeValue = selChartTypeName;
                }
            }

            // The grid is built from the layout's customised series on the first call only; later
            // calls assign the same cached grid again.
            anObject.DataSet = _individualTypesDs
                     ?? (_individualTypesDs = CreateSeriesCustomizationDataSet(ptm.CurrentLayoutData.CustomisedSeries));

            int selColIndex = _individualTypesDs.GetColIndex("Select");
            int typColIndex = _individualTypesDs.GetColIndex("Chart Type");

            if (individualTypeChanged)
            {
                // A new common type overwrites every series' type and clears all Select marks.
                foreach (AlfaDataSetRow serieRow in _individualTypesDs.Rows.Enumerate())
                {
                    serieRow.Values[typColIndex].Set(selChartTypeName);
                    serieRow.Values[selColIndex].Set(false);
                }
            }
            else if (groupTypeChanged)
            {
                // A new group type is applied only to series whose Select box is checked.
                foreach (AlfaDataSetRow serieRow  in _individualTypesDs.Rows.Enumerate().Where(r => r.GetBool(selColIndex)))
                {
                    serieRow.Values[typColIndex].Set(selChartTypeName);
                }
            }
        }

        private void CreateChartTypesDataSet()
        {
            // Rows arrive in enum order. Each row gets its position as Tag, and its name is
            // appended to _seriesTypesList before the sort, so list positions equal enum
            // positions. Example: names Line then Area get Tags 0 and 1 and the list reads Line,
            // Area; after the sort, Area (Tag 1) comes first.
            AlfaDataSet ds = ptm.Cntx.CreateEnumDataSet("DevExpressChartType",false,false);

            _seriesTypesList.Clear();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow chartTypeRow = ds.Rows[i];
                chartTypeRow.Tag = i;
                _seriesTypesList.Add(chartTypeRow.GetString(0));
            }

            ds.SortColumns.Add("Name");
            ds.Sort();
            _chartTypesDataSet = ds;
        }

        private AlfaDataSet GetMixableChartTypesDataSet()
        {
            AlfaDataSet sourceDs = _chartTypesDataSet;
            // An empty copy of the source's layout receives copies of the rows whose first column
            // is in _mixableChartTypes, kept in the source's sorted order.
            AlfaDataSet dataSet = sourceDs.CreateEmptyCopy(true);

            var rowsCopies = sourceDs.Rows.Enumerate()
                .Where(sourceRow => _mixableChartTypes.Contains(sourceRow.GetString(0)))
                .Select(sourceRow => sourceRow.CreateCopy(true));

            foreach (AlfaDataSetRow rowCopy in rowsCopies)
            {
                dataSet.Rows.Add(rowCopy);
            }

            return dataSet;
        }

        private  AlfaDataSet CreateSeriesCustomizationDataSet(AlfaDataSet customisationDataSet)
        {
            // Builds the editor grid from three columns: a Select checkbox, the series name, and a
            // chart type cell. Each row's type cell gets its own separate mixable-type list as its
            // dropdown.
            AlfaDataSet dsEditor = Cntx.CreateDataSet(string.Empty, string.Empty);
            dsEditor.AddColumn("Select", AlfaValueType.Boolean);
            dsEditor.AddColumn("Series Name", AlfaValueType.String);
            dsEditor.AddColumn("Chart Type", AlfaValueType.String);

            int editorNameIndex = dsEditor.GetColIndex("Series Name");
            int editorTypeIndex = dsEditor.GetColIndex("Chart Type");

            int sourceNameIndex = customisationDataSet.GetColIndex("Name");
            int sourceTypeIndex = customisationDataSet.GetColIndex("ChartTypeIndex");

            foreach (AlfaDataSetRow sourceRow in customisationDataSet.Rows.Enumerate())
            {
                AlfaDataSetRow destRow = dsEditor.AddEmptyRow();

                AlfaValue seriesName = sourceRow[sourceNameIndex];
                destRow[editorNameIndex].Set(seriesName);

                AlfaDataSet chartTypeDs = GetMixableChartTypesDataSet();
                destRow.CreateCellInfo(editorTypeIndex, chartTypeDs);

                // The stored type is an enum position, mapped to a name through _seriesTypesList;
                // an index outside the list leaves the cell empty.
                int seriesTypeIndex = sourceRow.GetInt(sourceTypeIndex);
                if (seriesTypeIndex >= 0 && seriesTypeIndex < _seriesTypesList.Count)
                {
                    destRow[editorTypeIndex].Set(_seriesTypesList[seriesTypeIndex]);
                }
            }

            AlfaDataSetInfo typesInfo = new AlfaDataSetInfo();
            typesInfo.CreateColInfo(SolTr.Translate("Select"), dsEditor.GetColIndex("Select"), 10, false);
            typesInfo.CreateColInfo(SolTr.Translate("Series Name"), editorNameIndex, 40, true);
            typesInfo.CreateColInfo(SolTr.Translate("Chart Type"), editorTypeIndex, 20, true);
            dsEditor.Info = typesInfo;
            return dsEditor;
        }

        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public void OnChartTypeSelected(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Shows SeriesDetails whenever the chosen type is mixable; unlike OnEnterView, the
            // number of series is not checked here.
            IAlfaControl updatableCtrl = aView.FindControl("SeriesDetails");
            if (updatableCtrl != null)
            {
                string selectedTypeName = GetNativeSelectionValue(aCtrl.DataSet);
                updatableCtrl.Visible = _mixableChartTypes.Contains(selectedTypeName);
            }
        }




        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // After an abnormal exit the layout is left unchanged.
            if (!bRes) return;


            DevExpressLayoutData layoutData = ptm.CurrentLayoutData;


            bool chartTypeChanged = false;

            AlfaDataSet chartTypeCtrlDs = aView.FindControl("ChartTypeList")?.DataSet;
            AlfaIntArray chartTypeSelectedArray = chartTypeCtrlDs?.SelectedIndexes;
            if (chartTypeSelectedArray?.Count > 0)
            {
                int selTypeIndex = chartTypeSelectedArray[0];
                // The row's Tag holds the int enum position set in CreateChartTypesDataSet, and
                // that position becomes the layout's type.
                layoutData.ChartTypeIndex = (int)chartTypeCtrlDs.Rows[selTypeIndex].Tag;
                // Compared with the last common type seen. If OnGetChartCustomisationData already
                // took the new type into the grid, this is false and the grid path below applies.
                chartTypeChanged = _commonChartTypeValue != chartTypeCtrlDs.Rows[selTypeIndex].GetString(0);
            }
                

            string sCtrlData;
            bool bCtrlData;

            IAlfaControl chartCtrl = aView.FindControl("ShowDataLabelsCheckBox");
            // Each option is written only when its control exists and holds parsable text;
            // otherwise the layout keeps its value.
            if (!String.IsNullOrEmpty(sCtrlData = chartCtrl?.Data)
                && Boolean.TryParse(sCtrlData, out bCtrlData))
                layoutData.ShowChartDataLabels = bCtrlData;

            chartCtrl = aView.FindControl("ShowToolTips");
            if (!String.IsNullOrEmpty(sCtrlData = chartCtrl?.Data)
                && Boolean.TryParse(sCtrlData, out bCtrlData))
                layoutData.ShowChartToolTips = bCtrlData;

            chartCtrl = aView.FindControl("ShowCrossHair");
            if (!String.IsNullOrEmpty(sCtrlData = chartCtrl?.Data)
                && Boolean.TryParse(sCtrlData, out bCtrlData))
                layoutData.ShowChartCrossHair = bCtrlData;

            IAlfaControl heightCtrl = aView.FindControl("HeightValue");
            int iCtrlData;
            // Example: text 250 sets the height to 250, while 250.5 or empty text leaves it as it
            // was.
            if (!String.IsNullOrEmpty(sCtrlData = heightCtrl?.Data)
                && Int32.TryParse(sCtrlData, out iCtrlData))
                layoutData.ChartHeight = iCtrlData;


            if (chartTypeChanged)               // change type for all series - by group selector
            {
                // Every series gets the new common type index.
                layoutData.CustomisedSeries.SetColumnValue("ChartTypeIndex", layoutData.ChartTypeIndex);
            }
            else                                 // re-read and parse the serie updates
            {
                // Otherwise the series list is rebuilt from the rows of the SeriesCustomiser grid.
                AlfaControl chartCustomiserCtrl = (AlfaControl)aView.FindControl("SeriesCustomiser");
                if (chartCustomiserCtrl != null)
                {
                    AlfaDataSet chartCustomiserDs = ((PageableDataSetBasedPO)chartCustomiserCtrl.PresentationObject).DataSet;
                    if (chartCustomiserDs != null)
                    {
                        layoutData.CustomisedSeries = ConvertPresentationDataSetToSeriesDataSet(chartCustomiserDs, layoutData.ChartTypeIndex);
                    }
                }
            }
            // The manager is updated on every normal exit, whichever path ran above.
            ptm.SetDevExpressChartData(aView);
        }

        private AlfaDataSet ConvertPresentationDataSetToSeriesDataSet(AlfaDataSet presentationDs, int defaultSeriesTypeIndex)
        {
            AlfaDataSet ds = DevExpressLayoutData.CreateEmptyChartCustomisationDataSet();

            int editorNameIndex = ds.GetColIndex("Name");
            int editorTypeIndex = ds.GetColIndex("ChartTypeIndex");


            int sourceNameIndex = presentationDs.GetColIndex("Series Name");
            int sourceTypeIndex = presentationDs.GetColIndex("Chart Type");

            foreach (AlfaDataSetRow sourceRow in presentationDs.Rows.Enumerate())
            {
                AlfaDataSetRow destRow = ds.AddEmptyRow();

                destRow[editorNameIndex].Set(sourceRow[sourceNameIndex]);


                // Grid cells hold names, and the position in _seriesTypesList turns a name back
                // into the enum index. Example: a name at position 6 stores 6, while an empty or
                // unknown name stores the layout's common type index.
                int serieTypeIndex = _seriesTypesList.IndexOf(sourceRow.GetString(sourceTypeIndex));
                if (serieTypeIndex < 0)
                {
                    serieTypeIndex = defaultSeriesTypeIndex;
                }
                destRow[editorTypeIndex].Set(serieTypeIndex);
            }

            return ds;
        }
    }



    /// <summary>
    /// Text and child nodes for the dimensions explorer tree.
    /// </summary>
    internal class TestNode
    {
        public string Text { get; set; }
        public IList<TestNode> Nodes { get; set; }

        public TestNode()
        {

        }

        /// <summary>
        /// Children are copied into a new list, which is empty when no children are passed; the
        /// parameterless constructor leaves Nodes null.
        /// </summary>
        public TestNode(string t, params TestNode[] children)
        {
            Text = t;
            Nodes = new List<TestNode>(children);
        }
    }





    [AlfaClass("EditorHandler")]
    public class DevExpressPivotTableEditorHandler: AlfaExecutable
    {
        /// <summary>
        /// Static tree shown in the explorer: two top nodes, the first with nested children.
        /// </summary>
        static TestNode[] _tn = new[]
        {
            new TestNode("t0.1", new  TestNode("t1", new TestNode("t1.1"), new TestNode("t1.2", new TestNode("t.1.2.1"))), new TestNode("t1.0")),
            new TestNode("t0.2")
        };



        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        virtual public void OnGetRows(AlfaPresentationDataSet anObject)
        {
            // Grid with Name and SortOrder columns and one empty row.
            AlfaDataSet ds = new AlfaDataSet(string.Empty, string.Empty);
            ds.AddColumn("Name", AlfaValueType.String);
            ds.AddColumn("SortOrder", AlfaValueType.Integer);
            ds.AddEmptyRow();
            anObject.DataSet = ds;
            anObject.RenderMode = AlfaDataSetRenderMode.Grid;
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        virtual public void OnGetColumns(AlfaPresentationDataSet anObject)
        {
            anObject.DataSet = null;
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        virtual public void OnGetData(AlfaPresentationDataSet anObject)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetExplorerNodes")]
        public void GetDimentions(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            ((AlfaExplorer)anExplorer).rootNode.Text = "Dimensions";

            // Level 0 lists the top nodes of _tn. Deeper levels list the children of the TestNode
            // stored in the node's Tag, so Tag links each explorer node to its tree node.
            if (aNode.Level == 0)
            {
                foreach (TestNode tn in _tn)
                {
                    IAlfaExplNode enode = aNode.CreateNode(tn.Text);
                    // True only for a node with a non-null, non-empty child list, since
                    // null?.Count > 0 evaluates to false.
                    enode.CanHaveNodes = tn.Nodes?.Count > 0;
                    enode.Tag = tn;
                }
            }
            else if (aNode.Tag is TestNode tn)
            {
                if (tn.Nodes != null)
                    foreach (TestNode tn2 in tn.Nodes)
                    {
                        IAlfaExplNode enode = aNode.CreateNode(tn2.Text);
                        enode.CanHaveNodes = tn2.Nodes?.Count > 0;
                        enode.Tag = tn2;
                    }
            }
        }
    }
}
