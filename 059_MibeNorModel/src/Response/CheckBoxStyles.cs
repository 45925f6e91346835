/*
 * String names of the two checkbox styles, CheckBox and Switch.
 */
namespace MibeNor.Model.Response
{
    public static class CheckBoxStyles
    {
        public const string CheckBox = "CheckBox";
        public const string Switch = "Switch";
    }
}
