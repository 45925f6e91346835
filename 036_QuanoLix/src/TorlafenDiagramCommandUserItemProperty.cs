using System.Xml.Serialization;

namespace QuanoLix
{
	/// <summary>
	/// Records a user edit of a named item property. Undo and redo only run the base finishing
	/// steps, so no property value is changed here.
	/// </summary>
	public class TorlafenDiagramCommandUserItemProperty : TorlafenDiagramCommand
	{
		//--------------------------------------------------------------------
		private TorlafenDiagramObject commandObject;
		private string itemProperty = ""; 
		//--------------------------------------------------------------------
		public TorlafenDiagramCommandUserItemProperty (TorlafenDiagram aDiagram, TorlafenDiagramObject anObject, string aProperty) : base (aDiagram, TorlafenDiagramCommandType.ItemProperty)
		{
			commandObject = anObject;
			itemProperty  = aProperty;
		}
		//--------------------------------------------------------------------
		public override bool Undo ()
		{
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
			DCommand command          = new DCommand();
			command.pObj              = commandObject;
			// ov and nv stay empty. The record names only the object and a "set" change.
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
