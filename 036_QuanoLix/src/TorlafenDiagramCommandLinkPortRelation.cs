/*
 * Undoable command that connects a link end to a port, or disconnects it. bOutput selects the
 * link's FromPort over its ToPort, and bAddRelation selects connecting over disconnecting. Redo
 * applies the change and Undo applies the opposite one, so the two form a four-way table.
 * CreateDCommand encodes the same two flags as one of four type strings.
 */
using System;
using System.Xml.Serialization;

namespace QuanoLix
{
	public class AlfaDiagramCommandLinkPortRelation : AlfaDiagramCommandObjectModify
	{
		#region Data members
		/// <summary>
		/// Port that is set on, or cleared from, the link end.
		/// </summary>
		private AlfaDiagramPort port;
		/// <summary>
		/// True addresses the link's FromPort; false addresses its ToPort.
		/// </summary>
		private bool bOutput;
		/// <summary>
		/// True means Redo connects the port; false means Redo disconnects it.
		/// </summary>
		private bool bAddRelation = true;
		#endregion
		
		//--------------------------------------------------------------------
		public AlfaDiagramCommandLinkPortRelation (AlfaDiagram aDiagram, AlfaDiagramLink aLink, AlfaDiagramPort aPort, bool aOutput, bool anAddRelation) : base (aDiagram, aLink, AlfaDiagramCommandType.Relation)
		{
			port = aPort;
			bOutput = aOutput;
			bAddRelation = anAddRelation;
		}
		//--------------------------------------------------------------------
		public override bool Undo ()
		{
			// The command object must be a link; anything else throws before any port is changed.
			if (!(commandObject is AlfaDiagramLink))
			{
				throw new Exception ("Invalid command object for link-port relation");
			}
			
			AlfaDiagramLink link = (AlfaDiagramLink)commandObject;
			// Undo of an add clears the end. Undo of a removal puts the port back, so the removed
			// port must be the one stored here.
			if (bOutput)
			{
				if (bAddRelation)
				{
					link.FromPort = null;
				}
				else
				{
					link.FromPort = port;
				}
			}
			else if (bAddRelation)
			{
				link.ToPort = null;
			}
			else
			{
				link.ToPort = port;
			}
			
			return FinishUndo ();
		}
		//--------------------------------------------------------------------		
		public override bool Redo ()
		{
			// Same type check as in Undo, so a bad object fails in both directions.
			if (!(commandObject is AlfaDiagramLink))
			{
				throw new Exception ("Invalid command object for link-port relation");
			}
			
			AlfaDiagramLink link = (AlfaDiagramLink)commandObject;
			// Redo with bOutput true and bAddRelation false sets FromPort to null; with bOutput
			// false and bAddRelation true it sets ToPort to port.
			if (bOutput)
			{
				if (bAddRelation)
				{
					link.FromPort = port;
				}
				else
				{
					link.FromPort = null;
				}
			}
			else if (bAddRelation)
			{
				link.ToPort = port;
			}
			else
			{
				link.ToPort = null;
			}
			
			return FinishRedo ();
		}
//------------------------------------------------------------------------
		public override DCommand CreateDCommand()
		{
			DCommand command = new DCommand();
			command.pObj = commandObject;
			command.obj = commandObject.UniqueIdStr;
			command.nv = port.UniqueIdStr;

			// Every branch overwrites the initial value. Output and add give "outpadd", output and
			// remove give "outprem", input and add give "inpadd", input and remove give "inprem".
			// ov stays empty.
			string commandType = "outpadd";
			if (bOutput)
			{
				if(bAddRelation)
				{
					commandType = "outpadd";
				}
				else
				{
					commandType = "outprem";
				}	
			}
			else 
			{
				if(bAddRelation)
				{
					commandType = "inpadd";
				}
				else
				{
					commandType = "inprem";
				}	
			}
			command.type = commandType;

			return command;
		}
//------------------------------------------------------------------------
	}
}
