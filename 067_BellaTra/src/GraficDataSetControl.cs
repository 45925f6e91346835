/*
 * Declares the callback signatures a data set grid raises: button clicks on a row, mouse wheel on
 * a panel, hot spots, cell selection and master clicks by row and column, navigation to an object
 * image or a link, drag starts, row toggles, tree levels, column selection and search input.
 */
using System.Windows.Forms;
using System.Timers;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace BellaTra
{
    public delegate void OnButtonClickHandler(AlfaButton aBtn, int iRow);

    public delegate void MouseWheelEventHandler(Panel aSender, MouseEventArgs e);

    public delegate void DataSetHotSpotEventHandler(int iRow, int iCol, AlfaDataSetColSubType aHotspotType);

    public delegate void DataSetNavigateToObjectEventHandler(AlfaRefImage aRefImage);

    public delegate void DataSetSelectEventHandler(int iRow, int iCol);

    /// <summary>
    /// Besides the cell, passes a reference and the three modifier flags bAlt, bCtrl and bShift.
    /// </summary>
    public delegate void MasterClickEventHandler(AlfaReference aRef, int iRow, int iCol, bool bAlt, bool bCtrl, bool bShift);

    public delegate void MasterDblClickEventHandler();

    public delegate void DataSetStartDragEventHandler(int iRow);

    public delegate void ToggleDataSetRowEventHandler(int aRow);

    public delegate void SetDataSetTreeLevelEventHandler(int aLevel);

    /// <summary>
    /// Обработчик щелчка по строке массива сообщений, содержащей ссылку
    /// </summary>
    public delegate void DataSetNavigateToUrlEventHandler(string aLink);

    public delegate void DataColSelectEventHandler(int iCol, bool isSelected);


    public delegate void InputSearchHandler(object sender, string aStr);
}
