using System;
using System.Xml.Serialization;

namespace QuanoLix
{
	/// <summary>
	/// Creates a port. The port always joins the diagram's list, and joins the owner's list only
	/// when the owner is a node.
	/// </summary>
	public class TorlafenDiagramCommandCreatePort : TorlafenDiagramCommandObjectModify
	{
		#region Data memebers
		private TorlafenDiagramPort port;
		#endregion
		
		//--------------------------------------------------------------------
		public TorlafenDiagramCommandCreatePort (TorlafenDiagram aDiagram, TorlafenDiagramObject anObject, TorlafenDiagramPort aPort) : base (aDiagram, anObject, TorlafenDiagramCommandType.Create)
		{
			port = aPort;
		}
		//--------------------------------------------------------------------
		public TorlafenDiagramPort Port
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
			// The diagram list is always updated. Node list and PortOwner change only for a node
			// owner, and Redo follows the same rule.
			diagram.Ports.Remove (port);
			if (commandObject is TorlafenDiagramNode)
			{
				((TorlafenDiagramNode)commandObject).Ports.Remove (port);
				port.PortOwner = null;
			}
			
			return FinishUndo ();
		}
		//--------------------------------------------------------------------		
		public override bool Redo ()
		{
			diagram.Ports.Add (port);
			if (commandObject is TorlafenDiagramNode)
			{
				((TorlafenDiagramNode)commandObject).Ports.Add (port);
				port.PortOwner = commandObject;
			}
			
			return FinishRedo ();
		}
		//--------------------------------------------------------------------
		public override void Dispose ()
		{
			// The port is freed only when the diagram no longer holds it, that is while its
			// creation is undone. A live port stays intact.
			if (diagram.Ports.IndexOf (port) == -1)
			{
				port.Dispose ();
			}
		}
        //-----------------------------------------------------------------------------
        public override bool ReverseModification(bool aDiagramModified, TorlafenDiagramObjectArray aModifiedObjects)
        {
            // Defers to the base; kept as an override point.
            return base.ReverseModification(aDiagramModified, aModifiedObjects);
        }
        //-----------------------------------------------------------------------------
        public override bool RecalculateModification(bool aDiagramModified, TorlafenDiagramObjectArray aModifiedObjects)
        {
            return base.RecalculateModification(aDiagramModified, aModifiedObjects);
        }
        //--------------------------------------------------------------------
        public override DCommand CreateDCommand()
		{
			DCommand command = new DCommand();
			command.pObj = commandObject;
			command.obj = commandObject.UniqueIdStr;
			// ov is empty because nothing existed before creation. The new port id goes in nv.
			command.ov = "";
			command.nv = port.UniqueIdStr;
			command.type = "create_port";
			// Carries the port object itself, not only its id.
			command.tagObj = port;

			return command;
		}
//------------------------------------------------------------------------
	}
}
