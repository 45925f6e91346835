/*
 * When the SQL editor closes with OK, rebuilds the edited text as a value of the same kind as the
 * original, either a string or an AlfaStrArray. It passes that value to the object descriptor's
 * ValidateMember for the edited member. If validation throws, the close is cancelled and the
 * message shown, so the user stays in the editor.
 */
namespace BellaTra
{
   using System;
   using System.Windows.Forms;

   using QuanoLix;
   using AlfaCore;
   using PrideRen;

   public class SqlTextEditorWithSqlValidation:SqlTextEditor
	{
      public SqlTextEditorWithSqlValidation(AlfaModelSource aMS):
         base(aMS)
      {
      }

		protected override void ExecuteOnClosingActions(FormClosingEventArgs e)
		{
         // Cancel or any other result closes without validation.
         if (DialogResult != System.Windows.Forms.DialogResult.OK)
         {
            return;
         }

         // The as-cast yields null when Property is not a member descriptor, and that null is
         // passed on to ValidateMember.
         AlfaMemberDescriptor aMD= Property as AlfaMemberDescriptor;
         AlfaObjDescriptor aOD= Descriptor;
         if (aOD == null)
         {
            return;
         }

         object aValue= EditValue;
         object aResultValue;
			string aSqlText= GetSqlText();
         if (aValue is string)
         {
            aResultValue = aSqlText;
         }
         else
         {
            if (aValue is AlfaStrArray)
            {
               aResultValue= new AlfaStrArray();
               ((AlfaStrArray) aResultValue).SetFromText(aSqlText);
            }
            else
            {
               // Edit values of any other type close without validation.
               return;
            }
         }

			try
         {
				// Hai richiesta verifica SQL. Verifica se OK.
				aOD.ValidateMember(aMD, aResultValue);
         }
         catch (Exception exc)
         {
            e.Cancel = true;
            AlfaGui.ShowError(exc.Message);
         }
      }

   }

}
