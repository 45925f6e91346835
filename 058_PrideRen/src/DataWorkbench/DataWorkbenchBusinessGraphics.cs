/*
 * Exposes inherited presentation business graphics as a data workbench perspective, adding no
 * behavior.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.DataWorkbench
{
    internal class DataWorkbenchBusinessGraphics : AlfaPresentationBusinessGraphics, IDataWorkbenchPerspective
    {
        /// <summary>
        /// Passes both arguments unchanged to the base constructor.
        /// </summary>
        public DataWorkbenchBusinessGraphics(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
        }

    }
}
