namespace BellaTra
{
    using System.Windows.Forms;
    using QuanoLix;


    /// <summary>
    /// Reports the text that was selected.
    /// </summary>
    public delegate void TorlafenCharacterControlSelectionHandler(object sender, string selection);
}
