/*
 * Command tied to one diagram object and a property string that changes nothing itself. Undo and
 * Redo only run the base finishing steps. It is recorded as a "set" on the object's id.
 */
using System.Xml.Serialization;

namespace QuanoLix
{
	public class AlfaDiagramCommandUserItemProperty : AlfaDiagramCommand
	{
		//--------------------------------------------------------------------
		private AlfaDiagramObject commandObject;
		/// <summary>
		/// Starts as an empty string and is replaced by the constructor argument.
		/// </summary>
		private string itemProperty = ""; 
		//--------------------------------------------------------------------
		public AlfaDiagramCommandUserItemProperty (AlfaDiagram aDiagram, AlfaDiagramObject anObject, string aProperty) : base (aDiagram, AlfaDiagramCommandType.ItemProperty)
		{
			commandObject = anObject;
			itemProperty  = aProperty;
		}
		//--------------------------------------------------------------------
		public override bool Undo ()
		{
			// No state is restored here; the base finishing step is the whole effect.
			return FinishUndo ();
		}
		//--------------------------------------------------------------------		
		public override bool Redo ()
		{
			return FinishRedo ();
		}
		//--------------------------------------------------------------------		
		public override DCommand CreateDCommand()
		{
			// Both the old and new values are empty, so the record carries only the object id and
			// the "set" type.
			DCommand command          = new DCommand();
			command.pObj              = commandObject;
			command.obj = commandObject.UniqueIdStr;
			command.ov              = "";
			command.nv              = "";
			command.type            = "set";

			return command;
		}
		//--------------------------------------------------------------------
	}
	//------------------------------------------------------------------------
}
