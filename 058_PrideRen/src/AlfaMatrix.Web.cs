using System.Linq;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public partial class AlfaMatrix
    {
        private AlfaItemActiveArea selectedArea;

        /// <summary>The links drawn between items (kept apart from the report's connection items).</summary>
        public AlfaMatrixLinkArray Links { get; } = new AlfaMatrixLinkArray();

        /// <summary>
        /// The selected indicator area of an item (its id is handed out with the item's); null when
        /// an item, a cell or nothing is selected.
        /// </summary>
        public AlfaItemActiveArea SelectedArea
        {
            get { return selectedArea; }
        }

        /// <summary>All cells of the grid, row by row, headers included.</summary>
        public AlfaMatrixCellArray Cells
        {
            get
            {
                AlfaMatrixCellArray all = new AlfaMatrixCellArray(RowCount * ColCount);
                for (int row = 0; row < RowCount; row++)
                {
                    for (int col = 0; col < ColCount; col++)
                    {   all.Add(cells[row, col]);
                    }
                }
                return all;
            }
        }

        /// <summary>
        /// Whether the web client gets clickable end points for a connection: it joins two items and
        /// one of them shows an object of the selection (so only the connections of the selected
        /// item take clicks away from the items under their ends).
        /// </summary>
        public bool ShouldHandleConnectionItem(AlfaConnectionItem aConnection, AlfaRefArray aSelection)
        {
            if (aConnection.FromItem == null || aConnection.ToItem == null || AlfaRefArray.IsNullOrEmpty(aSelection))
            {   return false;
            }
            return aSelection.Any(r => r.Equals(aConnection.FromItem.Reference) || r.Equals(aConnection.ToItem.Reference));
        }

        /// <summary>
        /// Puts the laid-out cells and items (see CreateLayout) into the coordinates of the web
        /// client's panes: the scrollable columns start at the left edge of their pane (less
        /// FixedWidth), the scrollable rows at its top (less FixedHeight); the header corner stays.
        /// The next CreateLayout gives the whole-matrix coordinates back.
        /// </summary>
        public void CreateWebLayout()
        {
            for (int row = 0; row < RowCount; row++)
            {
                int offY = row >= fixedRowCount ? -fixedHeight : 0;
                for (int col = 0; col < ColCount; col++)
                {
                    int offX = col >= fixedColCount ? -fixedWidth : 0;
                    if (offX == 0 && offY == 0)
                    {   continue;
                    }
                    AlfaMatrixCell cell = cells[row, col];
                    cell.Offset(offX, offY);
                    cell.Items.Offset(offX, offY);
                }
            }
        }

        private AlfaConnectionItem currentConnection;

        /// <summary>
        /// The selected connection (the web client selects one by the id of its end points); null
        /// when anything else or nothing is selected.
        /// </summary>
        public AlfaConnectionItem CurrentConnection
        {
            get { return currentConnection; }
        }

        /// <summary>The connections get their ids after the cells and items.</summary>
        private void SetConnectionIDs(ref int anId)
        {
            foreach (AlfaConnectionItem connection in ConnectionItems)
            {
                connection.ID = anId++;
                objDict[connection.ID] = connection;
            }
        }

        /// <summary>Selects the indicator area or connection of anId; -1 selects neither.</summary>
        private void SelectAreaOrConnection(int anId)
        {
            object obj = null;
            if (anId >= 0)
            {   objDict.TryGetValue(anId, out obj);
            }
            selectedArea = obj as AlfaItemActiveArea;
            currentConnection = obj as AlfaConnectionItem;
        }
    }
}
