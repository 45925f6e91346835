using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Display texts of the standard diagram objects, as the toolbox buttons show them. The names
    /// are those of StandardDiagramObjects ("Line", "Ellipse", "Generic Link" ...), optionally
    /// qualified by a toolbox group ("SystemItems:Line").
    /// </summary>
    public static class AlfaDiagramObjectProvider
    {
        /// <summary>
        /// The object name without its toolbox group qualifier: "SystemItems:Line" gives "Line".
        /// </summary>
        private static string GetUnqualifiedName(string aName)
        {
            if (string.IsNullOrEmpty(aName)) return string.Empty;
            int pos = aName.LastIndexOf(':');
            return pos >= 0 ? aName.Substring(pos + 1) : aName;
        }

        /// <summary>
        /// The standard objects whose shape a custom item can be designed from (the basic shapes;
        /// polygon goes with line and circle with ellipse), each under its own name as key and
        /// value. A new dictionary on each call: the callers add the empty custom shape and the
        /// generic link to it.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> GetDesignableStandardItems()
        {
            string[] names =
            {
                StandardDiagramObjects.Rectangle, StandardDiagramObjects.Rhomb, StandardDiagramObjects.Triangle,
                StandardDiagramObjects.ArrowRectangle, StandardDiagramObjects.DoubleArrowRectangle,
                StandardDiagramObjects.Ellipse, StandardDiagramObjects.Line
            };
            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
            foreach (string name in names)
                result.Add(name, name);
            return result;
        }

        /// <summary>
        /// The translated caption of a standard object: its translated name ("" for no name).
        /// </summary>
        public static string GetTranslatedCaption(string aName)
        {
            string name = GetUnqualifiedName(aName);
            return name.Length == 0 ? string.Empty : Tr.Translate(name);
        }

        /// <summary>
        /// The translated hint of a standard object. The standard objects carry no hint text of
        /// their own, so this is "" and callers show the caption as the hint.
        /// </summary>
        public static string GetTranslatedHint(string aName)
        {
            return string.Empty;
        }
    }
}
