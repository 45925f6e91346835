using System;
using System.Drawing;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaDataSetRow
    {
        /// <summary>
        /// The colour in column iCol: an integer value as ARGB, any other value as an HTML colour
        /// text; Color.Empty when the cell is undefined or holds no colour.
        /// </summary>
        public Color GetColorValueSafe(int iCol)
        {
            AlfaValue val = this[iCol];
            if (val == null || !val.Defined())
                return Color.Empty;
            if (val is AlfaIntValue)
                return Color.FromArgb(((AlfaIntValue)val).Datum);
            string text = val.ToString().Trim();
            if (text.Length == 0)
                return Color.Empty;
            try
            {
                return AlfaColorTranslator.FromHtml(text);
            }
            catch (Exception)
            {
                return Color.Empty;
            }
        }
    }
}
