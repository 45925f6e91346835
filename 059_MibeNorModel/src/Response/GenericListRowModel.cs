/*
 * One generic list row: ID, search string, disabled and draggable flags, and its cells.
 * AddEmptyCell creates the cell list on first use, builds the control for the requested cell type,
 * appends it and returns it.
 */
using MibeNor.Model.Response.AlfaControlModels.LegendControl;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class GenericListRowModel
    {
        public string Id { get; set; } = string.Empty;

        public string SearchString { get; set; } = string.Empty;

        public bool Disabled { get; set; }

        public List<AlfaControlModelBase> Cells { get; private set; }

        public bool Draggable { get; set; }

        public AlfaControlModelBase AddEmptyCell(GenericListModel.CellTypes aType)
        {
            if (Cells == null)
                Cells = new List<AlfaControlModelBase>();

            // Stays null for a value outside the four cases, e.g. (CellTypes)9; then nothing is
            // added and null is returned, though Cells is still created.
            AlfaControlModelBase controlModel = null;
            switch (aType)
            {
                case GenericListModel.CellTypes.Boolean:
                    controlModel = new CheckBoxModel();
                    break;
                case GenericListModel.CellTypes.Image:
                    controlModel = new IconModel();
                    break;
                // Text cells get a CompositeTextModel, so they hold styled items rather than one
                // plain string.
                case GenericListModel.CellTypes.Text:
                    controlModel = new CompositeTextModel();
                    break;
                case GenericListModel.CellTypes.Shape:
                    controlModel = new LegendShapeControlModel();
                    break;
            }
            if (controlModel != null)
            {
                Cells.Add(controlModel);
            }
            return controlModel;
        }
    }
}
