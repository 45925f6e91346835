using System;
using System.Collections.Generic;

namespace QuanoLix
{
    /// <summary>
    /// Actions for executing on empty diagram positions.
    /// </summary>
    public class StandardDiagramPositionActions
    {
        /// <summary>
        /// Get all standard actions.
        /// </summary>
        /// <returns>List of all standard actions.</returns>
        public static AlfaDiagramObjectActionArray GetActions()
        {
            // Entries are returned in this order, with Select first. Each call builds a new array,
            // but the actions in it are the shared static instances, so changing one changes it
            // for every caller.
            return new AlfaDiagramObjectActionArray {
        StandardDiagramPositionActions.Select,
        StandardDiagramPositionActions.SelectArea,
        StandardDiagramPositionActions.PasteItems,
        StandardDiagramPositionActions.Magnify,
      };
        }

        /// <summary>
        /// Object selection.
        /// </summary>
        public static readonly AlfaDiagramObjectPositionAction Select =
          new AlfaDiagramObjectPositionAction("Resources.Select.bmp", "Resources.Select.cur", "Select");

        /// <summary>
        /// Area selection.
        /// </summary>
        public static readonly AlfaDiagramObjectPositionAction SelectArea =
          new AlfaDiagramObjectPositionAction("", "Resources.Select.cur");

        /// <summary>
        /// Paste the items to the diagram.
        /// </summary>
        public static readonly AlfaDiagramObjectPositionAction PasteItems =
          new AlfaDiagramObjectPositionAction("", "Resources.PasteItems.cur");

        /// <summary>
        /// Magnify the diagram.
        /// </summary>
        public static readonly AlfaDiagramObjectPositionAction Magnify =
          new AlfaDiagramObjectPositionAction("Resources.Magnify.bmp", "Resources.Magnify.cur");

    }

    /// <summary>
    /// Actions for modifying objects in the diagram.
    /// </summary>
    public class StandardDiagramObjectActions
    {
        /// <summary>
        /// No modification.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction NoAction =
          new AlfaDiagramObjectModifyAction("Resources.NoAction.cur");

        /// <summary>
        /// Move selection.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveSelectedItems =
          new AlfaDiagramObjectModifyAction("Resources.MoveSelectedItems.cur");

        /// <summary>
        /// Move one item.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveOneItem =
          new AlfaDiagramObjectModifyAction("Resources.MoveOneItem.cur");

        /// <summary>
        /// Move item left border.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveItemLeftBorder =
          new AlfaDiagramObjectModifyAction("Resources.MoveItemLeftRightBorder.cur");

        /// <summary>
        /// Move item right border.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveItemRightBorder =
          new AlfaDiagramObjectModifyAction("Resources.MoveItemLeftRightBorder.cur");

        /// <summary>
        /// Move item top border.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveItemTopBorder =
          new AlfaDiagramObjectModifyAction("Resources.MoveItemTopBottomBorder.cur");

        /// <summary>
        /// Move item bottom border.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveItemBottomBorder =
          new AlfaDiagramObjectModifyAction("Resources.MoveItemTopBottomBorder.cur");

        /// <summary>
        /// Move item top left corner.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveItemTopLeftCorner =
          new AlfaDiagramObjectModifyAction("Resources.MoveItemTopLeftBottomRightCorner.cur");

        /// <summary>
        /// Move item bottom right corner.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveItemBottomRightCorner =
          new AlfaDiagramObjectModifyAction("Resources.MoveItemTopLeftBottomRightCorner.cur");

        /// <summary>
        /// Move item bottom left corner.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveItemBottomLeftCorner =
          new AlfaDiagramObjectModifyAction("Resources.MoveItemBottomLeftTopRightCorner.cur");

        /// <summary>
        /// Move item top right corner.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveItemTopRightCorner =
          new AlfaDiagramObjectModifyAction("Resources.MoveItemBottomLeftTopRightCorner.cur");

        /// <summary>
        /// Move item point.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveItemPoint =
          new AlfaDiagramObjectModifyAction("Resources.MoveItemPoint.cur");

        /// <summary>
        /// Move round point.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveRoundPoint =
          new AlfaDiagramObjectModifyAction("Resources.MoveRoundPoint.cur");

        /// <summary>
        /// Move double border point.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveDoubleBorderPoint =
          new AlfaDiagramObjectModifyAction("Resources.MoveDoubleBorderPoint.cur");

        /// <summary>
        /// Move border line of pool or lane.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveRow =
          new AlfaDiagramObjectModifyAction("Resources.MoveRow.cur");

        /// <summary>
        /// Move border line of pool or lane.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction MoveColumn =
          new AlfaDiagramObjectModifyAction("Resources.MoveColumn.cur");
        /// <summary>
        /// Insert break point before current point.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction InsertBreakPoint =
          new AlfaDiagramObjectModifyAction("Resources.InsertBreakPoint.cur");

        /// <summary>
        /// Delete current break point.
        /// </summary>
        public static readonly AlfaDiagramObjectModifyAction DeleteBreakPoint =
          new AlfaDiagramObjectModifyAction("Resources.DeleteBreakPoint.cur");
    }

}
