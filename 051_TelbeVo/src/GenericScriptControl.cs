/*
 * A script element that sets its type and language attributes to JavaScript when constructed and
 * exposes its src attribute as a property.
 */
namespace TelbeVo
{
    public class GenericScriptControl : GenericControl
    {
        public GenericScriptControl() : base("script")
        {
            Attributes["type"] = "text/javascript";
            Attributes["language"] = "javascript";
        }

        public string Src
        {
            get
            {
                return Attributes["src"];
            }
            set
            {
                Attributes["src"] = value;
            }
        }
    }
}
