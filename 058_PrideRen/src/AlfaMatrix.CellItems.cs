using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public partial class AlfaMatrix
    {
        /// <summary>The margins (left, top, right, bottom) around an item's right icon and its indicator bar; none by default.</summary>
        public static readonly Rectangle DefaultRightIconMargins = Rectangle.Empty;
        public static readonly Rectangle DefaultIndicatorBarMargins = Rectangle.Empty;

        /// <summary>
        /// The cell (aRow, aCol); null outside the grid.
        /// </summary>
        public AlfaMatrixCell this[int aRow, int aCol]
        {
            get { return GetCell(aRow, aCol); }
        }

        /// <summary>
        /// The selected cell, or the cell in which the selected item starts; null without a
        /// selection.
        /// </summary>
        public AlfaMatrixCell CurrentCell
        {
            get { return selectedItem != null ? GetCell(selectedItem.StartRow, selectedItem.StartCol) : selectedCell; }
        }

        /// <summary>
        /// The item at anIndex in the cell (aRow, aCol); null when there is none.
        /// </summary>
        public AlfaMatrixItem GetItem(int aRow, int aCol, int anIndex)
        {
            AlfaMatrixCell cell = GetCell(aRow, aCol);
            return cell == null ? null : cell.GetItemByIndex(anIndex);
        }

        /// <summary>
        /// Creates an item showing the reference and image in the cell (aRow, aCol) and returns
        /// it; null when the cell lies outside the grid.
        /// </summary>
        public AlfaMatrixItem CreateItem(int aRow, int aCol, AlfaRefImage aRefImage)
        {
            AlfaMatrixCell cell = GetCell(aRow, aCol);
            if (cell == null)
            {   return null;
            }
            AlfaMatrixItem item = new AlfaMatrixItem(ModelSource.GuiScheme, cell, aRefImage);
            return AddItem(cell, item);
        }

        /// <summary>
        /// Creates an item with the given caption (no reference) in the cell (aRow, aCol).
        /// </summary>
        public AlfaMatrixItem CreateItem(int aRow, int aCol, string aName)
        {
            AlfaMatrixCell cell = GetCell(aRow, aCol);
            if (cell == null)
            {   return null;
            }
            AlfaMatrixItem item = new AlfaMatrixItem(ModelSource.GuiScheme, cell, aName ?? "");
            return AddItem(cell, item);
        }

        /// <summary>
        /// Creates an item for the object in the cell (aRow, aCol), captioned with its image.
        /// </summary>
        public AlfaMatrixItem CreateItem(int aRow, int aCol, AlfaReference aRef)
        {
            string image = aRef == null || aRef.IsEmpty ? "" : ModelSource.Context.GetInstanceImage(aRef);
            return CreateItem(aRow, aCol, new AlfaRefImage(aRef ?? AlfaReference.Empty, image));
        }

        private AlfaMatrixItem AddItem(AlfaMatrixCell aCell, AlfaMatrixItem anItem)
        {
            aCell.AddItem(anItem);
            bLayoutCreated = false;
            return anItem;
        }
    }
}
