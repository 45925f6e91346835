/*
 * Emits a link element declaring the page's shortcut icon as image/x-icon; HRef reads and writes
 * the same href attribute the constructor sets.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    public class ShortcutIconControl : GenericControl
    {
        public ShortcutIconControl() : this(string.Empty)
		{ }

        public ShortcutIconControl(string path) 
            : base("link")
        {
            Attributes["type"] = "image/x-icon";
            Attributes["rel"] = "shortcut icon";
            Attributes["href"] = path;
        }

        public string HRef
        {
            get { return Attributes["href"]; }
            set { Attributes["href"] = value; }
        }
    }
}
