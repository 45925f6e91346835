/*
 * A plain Label subclass that adds no members or behavior.
 */
using System.Windows.Forms;

using QuanoLix;
using PrideRen;

namespace AlfaDesign
{
    internal class AlfaDesignAttachedLabel : Label
    {
        internal AlfaDesignAttachedLabel() : base() { }
    }
}
