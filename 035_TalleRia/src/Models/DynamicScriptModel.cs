namespace TalleRia.Models
{
    /// <summary>
    /// Model of a view that renders a script: the view writes TopDelimiter before and
    /// BottomDelimiter after the script, so the renderer can cut the script out of the markup.
    /// ModelObject is the model the script is made from.
    /// </summary>
    public class DynamicScriptModel
    {
        public string TopDelimiter { get; set; }

        public string BottomDelimiter { get; set; }

        public object ModelObject { get; set; }
    }
}
