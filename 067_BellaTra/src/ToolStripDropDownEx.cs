namespace BellaTra
{
   using System.Windows.Forms;

   public class ToolStripDropDownEx:ToolStripDropDownMenu
   {
      protected override bool ProcessDialogKey(Keys keyData)
      {
         // Versione overridden specifica per dipendenti ToolStri-
         // pDropDownButtonEx. E' intercettato anche il tasto ESC
         // (pericoloso), e le freccette di posizionamento (perch.
         // permettono di spostarsi sui bottoni della striscia del-
         // la toolbar quando le freccette di spostamento spostano
         // il fuoco sui bottoni del menu.
         if (keyData == Keys.Escape)
         {
            Close();
            // Returning true marks the key as handled, so the base handling never sees it.
            return true;
         }
         if ((keyData == Keys.Left) || (keyData == Keys.Right))
         {
            Close();
            return true;
         }

			// Other keys, such as Up, Down and Enter, keep the standard menu behaviour.
			return base.ProcessDialogKey(keyData);
      }
   }
}
