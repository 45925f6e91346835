/*
 * Undoable command that attaches a port to a diagram and, when the owner is a node, to that node.
 * Redo adds the port to the diagram's port list and the node's port list and sets the port's
 * owner, and Undo reverses those steps. Disposal uses the diagram's port list to decide whether
 * the command still holds the only claim on the port. CreateDCommand turns the command into a
 * "create_port" record keyed by the owner's id.
 */
using System;
using System.Xml.Serialization;

namespace QuanoLix
{
	public class AlfaDiagramCommandCreatePort : AlfaDiagramCommandObjectModify
	{
		#region Data memebers
		private AlfaDiagramPort port;
		#endregion
		
		//--------------------------------------------------------------------
		public AlfaDiagramCommandCreatePort (AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramPort aPort) : base (aDiagram, anObject, AlfaDiagramCommandType.Create)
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
			// Undo removes the port from the diagram first, then detaches it from the node and
			// clears its owner. A non-node owner only loses the diagram entry.
			diagram.Ports.Remove (port);
			if (commandObject is AlfaDiagramNode)
			{
				((AlfaDiagramNode)commandObject).Ports.Remove (port);
				port.PortOwner = null;
			}
			
			return FinishUndo ();
		}
		//--------------------------------------------------------------------		
		public override bool Redo ()
		{
			// Mirrors Undo in the opposite direction: the diagram entry comes first, then the node
			// entry and owner link are set.
			diagram.Ports.Add (port);
			if (commandObject is AlfaDiagramNode)
			{
				((AlfaDiagramNode)commandObject).Ports.Add (port);
				port.PortOwner = commandObject;
			}
			
			return FinishRedo ();
		}
		//--------------------------------------------------------------------
		public override void Dispose ()
		{
			// A port still listed in the diagram is live and is left alone. Only a port detached
			// by Undo is disposed here.
			if (diagram.Ports.IndexOf (port) == -1)
			{
				port.Dispose ();
			}
		}
        //-----------------------------------------------------------------------------
        public override bool ReverseModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects)
        {
            // Adds no behaviour of its own; modification tracking is handled entirely by the base
            // command.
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
			// For a port added to node 7 as port 12, the result is obj = 7's id string, nv = 12's
			// id string and ov empty. tagObj and pObj carry the live objects and have no
			// DataMember mark.
			DCommand command = new DCommand();
			command.pObj = commandObject;
			command.obj = commandObject.UniqueIdStr;
			command.ov = "";
			command.nv = port.UniqueIdStr;
			command.type = "create_port";
			command.tagObj = port;

			return command;
		}
//------------------------------------------------------------------------
	}
}
