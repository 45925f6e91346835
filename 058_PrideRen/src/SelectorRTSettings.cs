/*
 * Holds per-selector run-time state: a class name, a page number starting at -1, and a list of
 * child settings.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// SelectorRTSettings
    /// </summary>
    internal class SelectorRTSettings
    {
        internal string ClassName = "";
        internal int Page = -1;
        internal AlfaObjectArray ChildSettings = new AlfaObjectArray();

        internal SelectorRTSettings()
        {
        }
    }
}
