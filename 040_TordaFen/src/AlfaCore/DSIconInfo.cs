/*
 * Holds one icon's settings: a type, name, two paths, alternate text, and a width and height that
 * default to 22.
 */
using QuanoLix;

namespace AlfaCore
{
    public partial class DSIconInfo
    {
        public AlfaIconType picType;
        public string picName = "";
        public string picPath = "";
        public string picPhysPath = string.Empty;
        public int width = 22;
        public int height = 22;
        public string altText = "";

        public DSIconInfo()
        {
        }
    }
}
