/*
 * User control that lays out its tabs and toolbar from the designer half, then creates a grid
 * docked to fill.
 */
using System.Windows.Forms;
using BellaTra;

namespace AlfaDesign
{
    public partial class MMObjectsCapabilityDlg : UserControl
    {
        private AlfaGrid prodCutGrid;

        public MMObjectsCapabilityDlg()
        {
            InitializeComponent();
            prodCutGrid = new AlfaGrid();
            prodCutGrid.Dock = DockStyle.Fill;
        }
    }
}
