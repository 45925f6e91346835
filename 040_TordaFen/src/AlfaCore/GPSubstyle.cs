using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A named part of a guide pages style (written as the CSS class "style_substyle"). It has
    /// its own list of used rules; the values come from the style it belongs to.
    /// </summary>
    public class GPSubstyle
    {
        private readonly string name;
        private readonly AlfaStrArray usedRules = new AlfaStrArray();

        public GPSubstyle(string aName)
        {
            name = aName ?? "";
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The rules written for this substyle.
        /// </summary>
        public AlfaStrArray UsedRules
        {
            get { return usedRules; }
        }
    }
}
