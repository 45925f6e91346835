/*
 * Represents a stylesheet link element: the constructor fixes its type and rel, and HRef reads and
 * writes the href attribute directly.
 */
using AlfaCore;

namespace TelbeVo
{
    public class StyleLinkControl : GenericControl
    {
        public StyleLinkControl()
            : base("link")
        {
            this.Attributes["type"] = "text/css";
            this.Attributes["rel"] = "stylesheet";
        }
        public string HRef
        {
            get
            {
                return this.Attributes["href"];
            }
            set
            {
                this.Attributes["href"] = value;
            }
        }

    }
}
