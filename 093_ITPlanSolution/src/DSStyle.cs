/*
 * Holds shared fonts, background colours and row styles for AlfaDataSet rows, so grids across the
 * solution colour their rows the same way. The fixed row styles are built once from the colour
 * fields, with black text. The three Get methods take a data set because the bold font has to be
 * resolved through that data set's GetFont, so each call returns a new style.
 */
using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class DSStyle
    {
        public static readonly TextAttributes TextFont = new TextAttributes("Tahoma", 8);
        public static readonly TextAttributes BoldFont = new TextAttributes("Tahoma", 8, FontStyle.Bold);

        public static readonly Color RedColor = Color.Bisque;
        public static readonly Color BlueColor = Color.LightBlue;
        public static readonly Color YellowColor = Color.LemonChiffon;
        /// <summary>
        /// GreenColor and NormalColor share the same RGB value, so GreenInfo and NormalInfo paint
        /// identical backgrounds.
        /// </summary>
        public static readonly Color GreenColor = Color.FromArgb(230, 242, 215);
        /// <summary>
        /// Read once from the current GUI scheme when the class is first initialised; a later
        /// change of scheme does not update this field.
        /// </summary>
        public static readonly Color CategoryColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
        public static readonly Color ObjectGroupColor = Color.Gainsboro;
        public static readonly Color NormalColor = Color.FromArgb(230, 242, 215);

        /// <summary>
        /// These initialisers read the colour fields above, and static fields initialise in textual
        /// order, so moving them above the colours would build them from empty colours.
        /// </summary>
        public static readonly AlfaDataSetRowInfo GreenInfo = new AlfaDataSetRowInfo(Color.Black, GreenColor);
        public static readonly AlfaDataSetRowInfo RedInfo = new AlfaDataSetRowInfo(Color.Black, RedColor);
        public static readonly AlfaDataSetRowInfo BlueInfo = new AlfaDataSetRowInfo(Color.Black, BlueColor);
        public static readonly AlfaDataSetRowInfo YellowInfo = new AlfaDataSetRowInfo(Color.Black, YellowColor);
        public static readonly AlfaDataSetRowInfo NormalInfo = new AlfaDataSetRowInfo(Color.Black, NormalColor);

        public static AlfaDataSetRowInfo GetBoldInfo(AlfaDataSet ds)
        {
            return new AlfaDataSetRowInfo(Color.Black, Color.White, ds.GetFont(BoldFont));
        }
        public static AlfaDataSetRowInfo GetCategoryInfo(AlfaDataSet ds)
        {
            // Category rows use the scheme's foreground colour for bold text on a fixed RGB
            // background, unlike the other styles, which all use black text.
            return new AlfaDataSetRowInfo(CategoryColor, Color.FromArgb(198, 205, 211), ds.GetFont(BoldFont));
        }
        public static AlfaDataSetRowInfo GetObjectGroupInfo(AlfaDataSet ds)
        {
            return new AlfaDataSetRowInfo(Color.Black, ObjectGroupColor, ds.GetFont(BoldFont));
        }
    }
}
