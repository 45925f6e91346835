/*
 * A drop-down button whose menu is a ToolStripDropDownEx, which closes on Escape, Left or Right.
 */
namespace BellaTra
{
    using System.Windows.Forms;

    public class ToolStripDropDownButtonEx:ToolStripDropDownButton
   {
      public ToolStripDropDownButtonEx()
      {
         DropDown = new ToolStripDropDownEx();
      }
   }
}
