// Stand-in for DevExpress.Web.ASPxPivotGrid.ASPxPivotGrid (not served by NuGet): keeps the data source,
// the fields and their layout; the DevExpress pivot engine is not part of this build, so it computes
// no cells (RowCount and ColumnCount are 0) and renders a note instead of a grid.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.XtraPivotGrid;

namespace DevExpress.Web.ASPxPivotGrid
{
    public class ASPxPivotGrid : WebControl
    {
        private string _collapsedState = string.Empty;

        public ASPxPivotGrid() : base(HtmlTextWriterTag.Div)
        {
        }

        public bool EnableCallBacks { get; set; }

        public string ClientInstanceName { get; set; }

        public object DataSource { get; set; }

        public OLAPDataProvider OLAPDataProvider { get; set; }

        public string OLAPConnectionString { get; set; }

        public ITemplate CellTemplate { get; set; }

        public List<PivotGridField> Fields { get; } = new List<PivotGridField>();

        public PivotGridClientSideEvents ClientSideEvents { get; } = new PivotGridClientSideEvents();

        public PivotGridWebOptionsView OptionsView { get; } = new PivotGridWebOptionsView();

        public PivotGridWebOptionsPager OptionsPager { get; } = new PivotGridWebOptionsPager();

        public PivotGridWebOptionsChartDataSource OptionsChartDataSource { get; } = new PivotGridWebOptionsChartDataSource();

        public PivotGridStyles Styles { get; } = new PivotGridStyles();

        public int RowCount => 0;

        public int ColumnCount => 0;

        public event EventHandler<PivotHtmlFieldValuePreparedEventArgs> HtmlFieldValuePrepared;

        public event EventHandler<PivotFieldPropertyChangedEventArgs> FieldPropertyChanged;

        public event EventHandler<PivotFieldEventArgs> FieldAreaChanged;

        public event EventHandler<PivotQueryExceptionEventArgs> QueryException;

        /// <summary>Makes one field per column of the bound table, in the given area.</summary>
        public void RetrieveFields(PivotArea area, bool visible)
        {
            Fields.Clear();
            DataTable table = (DataSource as DataSet)?.Tables.Cast<DataTable>().FirstOrDefault() ?? DataSource as DataTable;
            if (table == null)
            {
                return;
            }
            foreach (DataColumn column in table.Columns)
            {
                Fields.Add(new PivotGridField { FieldName = column.ColumnName, Area = area, Visible = visible });
            }
        }

        /// <summary>The layout as one "name|area|visible" line per field.</summary>
        public string SaveLayoutToString()
        {
            return string.Join("\n", Fields.Select(f => f.FieldName + "|" + f.Area + "|" + f.Visible));
        }

        public void LoadLayoutFromString(string layout)
        {
            if (string.IsNullOrEmpty(layout))
            {
                return;
            }
            foreach (string line in layout.Split('\n'))
            {
                string[] parts = line.Split('|');
                if (parts.Length != 3)
                {
                    continue;
                }
                PivotGridField field = Fields.FirstOrDefault(f => f.FieldName == parts[0]);
                if (field == null)
                {
                    field = new PivotGridField { FieldName = parts[0] };
                    Fields.Add(field);
                }
                if (Enum.TryParse(parts[1], out PivotArea area))
                {
                    field.Area = area;
                }
                field.Visible = bool.TryParse(parts[2], out bool shown) && shown;
            }
        }

        public string SaveCollapsedStateToString()
        {
            return _collapsedState;
        }

        public void LoadCollapsedStateFromString(string state)
        {
            _collapsedState = state ?? string.Empty;
        }

        public PivotDrillDownDataSource CreateDrillDownDataSource(int columnIndex, int rowIndex, List<string> customColumns)
        {
            if (columnIndex < 0 || columnIndex >= ColumnCount || rowIndex < 0 || rowIndex >= RowCount)
            {
                throw new ArgumentOutOfRangeException(nameof(rowIndex), "There is no pivot cell at this position.");
            }
            return new PivotDrillDownDataSource(new DataTable(), new List<int>());
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode("The DevExpress pivot grid is not available in this build."));
        }
    }
}
