/*
 * Groups of UI style settings: UI areas numbered 1 to 3, visualization colour groups from 100, and
 * custom, undefined and presentation-object groups from 200. No member is zero, so a default value
 * matches no named group, and the explicit numbers stay fixed if members are reordered.
 */
using System.ComponentModel;

namespace AlfaCore.UIThemes.Models
{
    public enum UIStyleGroupType
    {
        [Description("Briritor UI Masthead")]
        Masthead =1,
        [Description("Briritor UI Navigation")]
        Navigation =2,
        [Description("Briritor UI Global")]
        Global =3,
        [Description("Indicator Graphic Visualization Colors")]
        Indicator = 100,
        [Description("Enumeration  Graphic Visualization Colors")]
        Enum = 101,
        [Description("Generic Graphical Visualization Colors")]
        Graphic = 102,
        Custom = 200,
        Undefined = 201,
        RelatedToPresentationObjects = 202,
    }
}
