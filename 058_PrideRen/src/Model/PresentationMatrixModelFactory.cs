using System.Collections.Generic;
using QuanoLix;
using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.Matrix;

namespace PrideRen.Model
{
    /// <summary>
    /// Builds the client model of an affinity matrix: its sizes and, for each of the four panes
    /// (fixed corner cells, fixed rows, fixed columns, scrollable content), the areas of its
    /// cells and items that the client uses for hints, selection and dragging. The pictures of
    /// the panes are loaded page by page later (see MatrixConverter.GetWebImage), so area
    /// coordinates are unscrolled and relative to the top left corner of their pane.
    /// </summary>
    internal class PresentationMatrixModelFactory : AlfaPresObjectModelFactory
    {
        public PresentationMatrixModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory) : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            // Only matrix controls are mapped to this factory.
            var matrix = (AlfaMatrix)aControl.PresentationObject;

            var rm = new PresentationMatrixModel();
            SetCommonPresentationObjectProperties(rm, aControl);

            matrix.CreateLayout();
            var size = matrix.RealSize;
            rm.IsRightToLeftCulture = matrix.ModelSource.IsRightToLeftCulture;
            rm.Width = size.Width;
            rm.Height = size.Height;
            rm.FixedWidth = matrix.FixedWidth;
            rm.FixedHeight = matrix.FixedHeight;
            rm.SelectedItem = matrix.SelectedItem != null ? matrix.SelectedItem.ID.ToString() : "";

            for (int row = 0; row < matrix.RowCount; row++)
            {
                bool bFixedRow = row < matrix.FixedRowCount;
                for (int col = 0; col < matrix.ColCount; col++)
                {
                    bool bFixedCol = col < matrix.FixedColCount;
                    List<MatrixAreaModel> areas = bFixedRow
                        ? (bFixedCol ? rm.FixedCellsAreas : rm.FixedRowsAreas)
                        : (bFixedCol ? rm.FixedColumnsAreas : rm.ContentAreas);
                    // Scrollable cells are laid out at the matrix's scroll position; adding it
                    // back and taking off the fixed part gives the position within the pane.
                    int dx = bFixedCol ? 0 : matrix.XScroll - matrix.FixedWidth;
                    int dy = bFixedRow ? 0 : matrix.YScroll - matrix.FixedHeight;

                    AlfaMatrixCell cell = matrix.GetCell(row, col);
                    var cellRect = cell.CellRect;
                    areas.Add(new MatrixAreaModel
                    {
                        Hint = cell.Hint ?? "",
                        X = cellRect.X + dx,
                        Y = cellRect.Y + dy,
                        Width = cellRect.Width,
                        Height = cellRect.Height,
                        ItemId = cell.ID,
                        IsCell = true
                    });

                    for (int i = 0; i < cell.Items.Count; i++)
                    {
                        AlfaMatrixItem item = cell.Items[i];
                        var itemRect = item.ItemRect;
                        areas.Add(new MatrixAreaModel
                        {
                            Reference = item.Reference == null || item.Reference.IsEmpty ? "" : item.Reference.ToString(),
                            Hint = item.Hint ?? "",
                            X = itemRect.X + dx,
                            Y = itemRect.Y + dy,
                            Width = itemRect.Width,
                            Height = itemRect.Height,
                            ItemId = item.ID,
                            CanDrag = item.CanDrag,
                            IsCell = false
                        });
                    }
                }
            }
            return rm;
        }
    }
}
