/*
 * Undoable removal of a port, the reverse of port creation. Redo takes the port out of the
 * diagram's port list and, for a node owner, out of the node's port list. Undo puts it back in
 * both. Disposal frees the port only while it is detached, so an undone removal never disposes a
 * port the diagram still uses.
 */
using System;
using System.Xml.Serialization;

namespace QuanoLix
{
	public class AlfaDiagramCommandRemovePort : AlfaDiagramCommandObjectModify
	{
		#region Data memebers
		private AlfaDiagramPort port;
		#endregion
		
		//--------------------------------------------------------------------
		public AlfaDiagramCommandRemovePort (AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramPort aPort) : base (aDiagram, anObject, AlfaDiagramCommandType.Delete)
		{
			
			port = aPort;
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
			// Re-adds the port to the diagram first, then to the node when the owner is one.
			diagram.Ports.Add (port);
			if (commandObject is AlfaDiagramNode)
			{
				((AlfaDiagramNode)commandObject).Ports.Add (port);
			}
			
			return FinishUndo ();
		}
		//--------------------------------------------------------------------		
		public override bool Redo ()
		{
			// Removes from the diagram, then from the node. A non-node owner only loses the
			// diagram entry.
			diagram.Ports.Remove (port);
			if (commandObject is AlfaDiagramNode)
			{
				((AlfaDiagramNode)commandObject).Ports.Remove (port);
			}
			
			return FinishRedo ();
		}
		//--------------------------------------------------------------------
		public override void Dispose ()
		{
			// A port still in the diagram's list means the removal was undone, and the port is
			// kept.
			if (diagram.Ports.IndexOf (port) == -1)
			{
				port.Dispose ();
			}
		}
        //-----------------------------------------------------------------------------
        public override bool ReverseModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects)
        {
            // Defers entirely to the base command's modification tracking.
            return base.ReverseModification(aDiagramModified, aModifiedObjects);
        }
        //-----------------------------------------------------------------------------
        public override bool RecalculateModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects)
        {
            return base.RecalculateModification(aDiagramModified, aModifiedObjects);
        }
        //--------------------------------------------------------------------
        public override DCommand CreateDCommand()
		{
			 // Record mirrors "create_port": obj is the owner's id, nv the removed port's id, ov
			 // empty, type "rem_port".
			 DCommand command = new DCommand();
			 command.pObj = commandObject;
             command.obj = commandObject.UniqueIdStr;
             command.ov = "";
             command.nv = port.UniqueIdStr;
             command.type = "rem_port";

			return command;
		}
        //------------------------------------------------------------------------
	}
}
