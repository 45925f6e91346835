/*
 * Undoable move of a port. The starting location is captured from the port when the command is
 * built, and the target is taken from the caller. Undo and Redo assign one or the other and then
 * defer to the base finishing steps.
 */
using System.Xml.Serialization;

namespace QuanoLix
{
	public class AlfaDiagramCommandPortLocation : AlfaDiagramCommandObjectModify
	{
		#region Data memebers
		private AlfaDiagramPort port;
		protected AlfaDPoint sourcePoint;
		protected AlfaDPoint targetPoint;
		#endregion
		
		/// <summary>
		/// Reads port.Location, so aPort must be non-null and must not have moved yet.
		/// </summary>
		public AlfaDiagramCommandPortLocation (AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramPort aPort, ref AlfaDPoint aTargetPoint) : base (aDiagram, anObject)
		{
			port = aPort;
			sourcePoint = port.Location;
			targetPoint = aTargetPoint;
		}
		//--------------------------------------------------------------------
		public AlfaDiagramPort Port
		{
			set	
			{
				port = value;
			}
			get
			{
				return port;
			}
		}
		//--------------------------------------------------------------------
		public override bool Undo ()
		{
			// Restores the location captured at construction, regardless of any moves made since.
			port.Location = sourcePoint;

			return FinishUndo ();
		}
		//--------------------------------------------------------------------		
		public override bool Redo ()
		{
			port.Location = targetPoint;
			
			return FinishRedo ();
		}
		//--------------------------------------------------------------------		
		public override DCommand CreateDCommand()
		{
			DCommand command = new DCommand();
			command.pObj = commandObject;
			// Unlike the port create and remove commands, obj holds the port's id rather than the
			// owner's, and ov and nv stay empty.
			command.obj = port.UniqueIdStr;
			command.type = "set";

			return command;
		}
//------------------------------------------------------------------------
	}
}
