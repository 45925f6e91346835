/*
 * Internal enum of view designer operations: None, eight compass-direction resize handles, then
 * move, select, create, creating, tab order and paste.
 */
using System.Windows.Forms;

namespace AlfaDesign
{
    #region ViewDesignOperation

    internal enum ViewDesignOperation
    {
        None,
        SizeNW,
        SizeN,
        SizeNE,
        SizeE,
        SizeSE,
        SizeS,
        SizeSW,
        SizeW,
        Move,
        Select,
        Create,
        Creating,
        TabOrder,
        Paste
    }

    #endregion
}
