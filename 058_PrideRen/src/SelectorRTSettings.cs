using QuanoLix;
using TorlafenCore;

namespace PrideRen
{
    /// <summary>
    /// SelectorRTSettings
    /// </summary>
    internal class SelectorRTSettings
    {
        internal string ClassName = "";
        /// <summary>
        /// -1 means no page has been recorded yet.
        /// </summary>
        internal int Page = -1;
        internal TorlafenObjectArray ChildSettings = new TorlafenObjectArray();

        internal SelectorRTSettings()
        {
        }
    }
}
