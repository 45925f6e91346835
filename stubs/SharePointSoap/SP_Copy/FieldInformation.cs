// Stand-in for the generated FieldInformation of SharePoint's Copy web service: one field value
// set on the copied item.
namespace SP_Copy
{
    public class FieldInformation
    {
        public string DisplayName { get; set; }
        public string InternalName { get; set; }
        public string Value { get; set; }

        internal string ToXml()
        {
            return "<FieldInformation" + Attribute("DisplayName", DisplayName) + Attribute("InternalName", InternalName) +
                Attribute("Value", Value) + " />";
        }

        private static string Attribute(string name, string value)
        {
            if (value == null)
                return "";
            return " " + name + "=\"" + value.Replace("&", "&amp;").Replace("<", "&lt;").Replace("\"", "&quot;") + "\"";
        }
    }
}
