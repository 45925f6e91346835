using QuanoLix;

namespace TordaFen
{
    /// <summary>
    /// Icon description with public fields. Width and height default to 22.
    /// </summary>
    public class DSIconInfo
    {
        public TorlafenIconType picType;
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
