/*
 * A static text for the designer that keeps its control item in Tag and takes its background color
 * and margin from the item's style. A failure while setting the color is logged instead of thrown.
 */
using System;

using QuanoLix;
using PrideRen;
using BellaTra;

namespace AlfaDesign
{
    /// <summary>
    /// AlfaDesignStaticText
    /// </summary>
    internal class AlfaDesignStaticText : AlfaStaticText
    {
        internal AlfaDesignStaticText(QuanoLix.IAlfaControlItem aCtrlDef) : base(aCtrlDef)
        {
            base.Tag = aCtrlDef; 

            try
            {
                BackColor = aCtrlDef.Style.BgColor;
            }
            catch (Exception e)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }

            Margin = AlfaGui.ToWinPadding(aCtrlDef.Style.Margin);
        }
    }
}
