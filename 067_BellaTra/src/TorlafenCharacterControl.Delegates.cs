/*
 * Declares the handler signature that reports a selection string with its sender.
 */
namespace BellaTra
{
    using System.Windows.Forms;
    using QuanoLix;


    public delegate void AlfaCharacterControlSelectionHandler(object sender, string selection);
}
