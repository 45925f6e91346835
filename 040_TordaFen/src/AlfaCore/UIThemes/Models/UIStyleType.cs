/*
 * Kinds of style setting a theme can hold, each labelled for display through its Description. The
 * numbers are explicit and run without gaps from 0 to 23, so reordering members keeps each value,
 * and a new kind takes 24.
 */
using System.ComponentModel;

namespace AlfaCore.UIThemes.Models
{
    public enum UIStyleType
    {
        /// <summary>
        /// None is zero, the value when no kind is set.
        /// </summary>
        [Description("None")]
        None = 0,
        [Description("Color")]
        Color = 1,
        [Description("Background Color")]
        BackgroundColor = 2,
        [Description("Height")]
        Height =3,
        [Description("Width")]
        Width =4,
        [Description("Logo")]
        Logo =5,
        [Description("Font Size")]
        FontSize =6,
        [Description("Font Weight")]
        FontWeight =7,
        [Description("Font Style")]
        FontStyle = 8,
        [Description("Border Color")]
        BorderColor =9,
        [Description("Chart Color")]
        ChartColor= 10,
        [Description("Big Logo")]
        BigLogo = 11,
        [Description("Small Logo")]
        SmallLogo = 12,
        /// <summary>
        /// Members 1 to 12 name general properties such as colours, sizes, fonts and logos; from 13
        /// on, members name a property of one element, such as the masthead, the new button, the
        /// big logo or the left navigation.
        /// </summary>
        [Description("Masthead Background Color")]
        MastheadBackgroundColor = 13,
        [Description("New Button Background Color")]
        NewButtonBackgroundColor = 14,
        [Description("Masthead Text Color")]
        MastheadTextColor = 15,
        [Description("New Button Text Color")]
        NewButtonTextColor = 16,
        [Description("Masthead Border Color")]
        MastheadBorderColor = 17,
        [Description("Primary Color")]
        PrimaryColor = 18,
        [Description("Primary Background Hover State Color")]
        PrimaryBackgroundHoverStateColor = 19,
        [Description("Primary Selected Text Color")]
        PrimarySelectedTextColor = 20,
        [Description("Big Logo Tooltip")]
        BigLogoTooltip = 21,
        [Description("Big Logo URL")]
        BigLogoUrl = 22,
        [Description("LeftNav Text color on Hover")]
        LeftNavHoverTextColor = 23
    }
}
