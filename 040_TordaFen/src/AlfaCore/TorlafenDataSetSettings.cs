/*
 * Holds the saved view state of a data set: a name, the shown columns, sort columns and order, the
 * selection both as references and as indexes, tree entries, a count, the focused cell, scroll
 * offsets, zoom and an XML string. The collection properties have no setter and return the objects
 * created with the instance, so callers change their contents in place. The scalar properties
 * store whatever value they are given, with no checks.
 */
using System.Drawing;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaDataSetSettings
    {
        private string name = "";
        private AlfaStrArray columns = new AlfaStrArray();
        private AlfaStrArray sortColumns = new AlfaStrArray();
        /// <summary>
        /// This single column and the SortColumns list are separate values; this class does not
        /// keep them in step.
        /// </summary>
        private string sortColumn = "";
        private AlfaRefArray selection = new AlfaRefArray();
        private AlfaIntArray selIndexes = new AlfaIntArray();
        private AlfaDataSetTreeInfoArray treeInfo = new AlfaDataSetTreeInfoArray();
        private SqlSortOrder sortOrder;
        private int count = 0;
        /// <summary>
        /// Starts at (-1, -1) until a cell is assigned.
        /// </summary>
        private Point focusCell = new Point(-1, -1);
        private int xScroll, yScroll;
        /// <summary>
        /// Starts at 1; nothing here bounds it, so zero or negative values are stored as given.
        /// </summary>
        private float zoomFactor = 1f;
        private string xml = "";

        public AlfaDataSetSettings()
        {
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public AlfaStrArray Columns => columns;

        public AlfaStrArray SortColumns => sortColumns;

        public string SortColumn
        {
            get => sortColumn;
            set => sortColumn = value;
        }

        public AlfaRefArray Selection => selection;

        public AlfaIntArray SelIndexes => selIndexes;

        public AlfaDataSetTreeInfoArray TreeInfo => treeInfo;

        public int Count
        {
            get => count;
            set => count = value;
        }

        public SqlSortOrder SortOrder
        {
            get => sortOrder;
            set => sortOrder = value;
        }

        public Point FocusCell
        {
            get => focusCell;
            set => focusCell = value;
        }

        public int XScroll
        {
            get => xScroll;
            set => xScroll = value;
        }

        public int YScroll
        {
            get => yScroll;
            set => yScroll = value;
        }

        public float ZoomFactor
        {
            get => zoomFactor;
            set => zoomFactor = value;
        }

        public string Xml
        {
            get => xml;
            set => xml = value;
        }
    }
}
