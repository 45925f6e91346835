using PrideRen;

namespace TelbeVo
{
    /// <summary>
    /// Renders the page's icon as a link element with rel "icon" (ShortcutIconControl renders the
    /// same path as "shortcut icon" for browsers that read only that one).
    /// </summary>
    public class IconControl : GenericControl
    {
        public IconControl(string path)
            : base("link")
        {
            Attributes["type"] = "image/x-icon";
            Attributes["rel"] = "icon";
            Attributes["href"] = path;
        }
    }
}
