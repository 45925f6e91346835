using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using Microsoft.Win32;

namespace BellaTra
{
    public delegate void CellchangedEventHandler(int iCol, int iRow, CellChangedEventArgs e);

    public delegate void OnEndEditHandler(bool bRes, KeyEventArgs e);

    /// <summary>
    /// Control placed over a grid cell for in-place editing.
    /// </summary>
    public interface IGridControl
    {
        GridHit Hit { get; set; }

        void PutIntoCell(Rectangle aCellRect);
    }

    /// <summary>
    /// ТИП ДВУСТОРОННЕГО ЗАДЕЛА НАД ПЕРВОЙ СТРОКОЙ ТАБЛИЦЫ ДЛЯ СЛИЯНИЯ ЯЧЕЕК В НЕЙ.
    /// </summary>
    public enum GridHeaderType
    {
        None = 0, // Не отображается.
        Button,   // Кнопочный.
        Flat      // Плоский.
    }

    public enum GridAction
    {
        None = 0,
        Resize,
        HorResize,
        VertResize
    }

    public enum GridLinesStyle
    {
        Solid = 0,
        Dotted = 1
    }

    public enum GridSelectionType
    {
        None = 0,
        Single,
        Multi
    }

    public enum GridSelectionMode
    {
        None = 0,
        Vertical,
        Horizontal
    }

    public enum GridPosition
    {
        None = 0,
        VerGrid,
        HorGrid,
        DataCell,
        ColHeader,
        HeaderRowCell,
        RowButton,
        HeaderRowButton,
    }

    /// <summary>
    /// EditButton equals Edit plus Button (1 + 4), so these values are meant to be tested as bits.
    /// </summary>
    public enum GridICType
    {
        None = 0,
        Edit = 1,
        ComboBox = 2,
        Button = 4,
        EditButton = 5
    }

    // Режим подсветки.
    public enum GridHighlighting
    {
        None = 0,  // Не проводить.
        Even,      // Нечетных и четных строк.
        Odd        // Нечетных или четных столбцов.
    }

    // Как будет прокручиваться таблица вверх-вниз.
    public enum GridScrollMode
    {
        Element = 0, // На целый элемент.
        Pixel,   // На пиксел или точку.
        /// <summary>
        /// Short items scroll by a whole element, and long ones scroll in smaller steps.
        /// </summary>
        Smart    // Если короткий - то грубо, если длинный - то за шаг по элементу.
    }

    public enum GridHitType
    {
        Nowhere = 0,
        Cell
    }
}
