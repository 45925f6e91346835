/*
 * Models a diagram node that tracks its incoming and outgoing links and a lazily created list of
 * ports, and passes removal, visibility, redraw and reordering on from the node to those links.
 * Setting the node description recomputes capability and persistent state flags from its item
 * operations and groups. Moving the node calls CheckLinks, so completed links re-adjust to the new
 * box. Ports are points owned by a diagram and optionally attached to a node; they serialize to
 * XML or a binary buffer and record their owner as a clip number, which ResolveCrossReferences
 * later maps back to an object. A small class snapshots a node's box, corner rounding and border
 * size.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuanoLix;
using QuanoLix.ExtensionMethods;
using QuanoLix.Utilities;

namespace QuanoLix
{
	public partial class AlfaDiagramNode : AlfaDiagramNodeBase, IAlfaDiagramNode
	{
		/// <summary>
		/// Links ending at this node; Dispose clears their To end before disposing them.
		/// </summary>
		protected AlfaDiagramLinkArray inputs = new AlfaDiagramLinkArray();
		/// <summary>
		/// Links starting at this node; Dispose clears their From end before disposing them.
		/// </summary>
		protected AlfaDiagramLinkArray outputs = new AlfaDiagramLinkArray();
		/// <summary>
		/// Created on first access through Ports, so read it through that property rather than the
		/// field.
		/// </summary>
		protected List<AlfaDiagramPort> ports;
		protected AlfaNodeDescription nodeDef = null;
		protected AlfaNodeGroup nodeGroup;
		public static string Name { get { return "Node"; } }
		public override string ObjectNameShort { get { return DiagramObjectShortName.Node; } }
		public AlfaDiagramLinkArray Inputs { get { return this.inputs; } }
		public AlfaDiagramLinkArray Outputs { get { return this.outputs; } }
		public AlfaNodeDescription NodeDef
		{
			get	{ return this.nodeDef; }
			set
			{
				this.nodeDef = value;
				
				// Both initialization flags are cleared on every assignment, including null, which
				// marks the state derived from the description as not built yet.
				this.stateFlags &= ~AlfaDiagramObjectState.ItemOperationsInitialized;
				this.stateFlags &= ~AlfaDiagramObjectState.ObjectDescriptionInitialized;

				// A null description leaves itemOperations and all other flags as they were; only
				// the two initialization flags above change.
				if(this.nodeDef != null)
				{
					this.itemOperations = nodeDef.ItemOperations;
					if(this.CanDelete)
						this.stateFlags |= AlfaDiagramObjectState.CanSemanticDelete;
					if(this.nodeDef.Groups.Count > 0)
						this.stateFlags |= AlfaDiagramObjectState.CanAddSubordinates;
					// Group-membership restrictions are stored in the persistent flags rather than
					// in stateFlags.
					if(itemOperations.Check(DiagramItemOperations.CannotComeInGroup))
						this.SetPersistentFlags(AlfaDiagramObjectPersistentState.CannotComeInGroup, true);
					if(itemOperations.Check(DiagramItemOperations.CannotLeaveGroup))
						this.SetPersistentFlags(AlfaDiagramObjectPersistentState.CannotLeaveGroup, true);
				}
			}
		}
		
		public AlfaNodeGroup NodeGroup
		{
			get { return this.nodeGroup; }	
			set { this.nodeGroup = value; }
		}


		
		/// <summary>
		/// The explicit interface members cast the link array's enumerator to
		/// IAlfaDiagramLinkEnumerator; the cast succeeds only if GetEnumerator returns that type.
		/// </summary>
		IAlfaDiagramLinkEnumerator IAlfaDiagramNode.Inputs { get { return (IAlfaDiagramLinkEnumerator)this.inputs.GetEnumerator(); } }
		IAlfaDiagramLinkEnumerator IAlfaDiagramNode.Outputs { get { return (IAlfaDiagramLinkEnumerator)this.outputs.GetEnumerator(); } }
		public List<AlfaDiagramPort> Ports
		{
			get
			{
				if(this.ports == null)
					this.ports = new List<AlfaDiagramPort>();
				return this.ports;
			}
		}

		public AlfaDiagramNode() { }

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Each input's To is cleared before the link is disposed, so the link no longer
				// refers to this node; counting down keeps indexes valid if disposing a link
				// removes it from this list.
				for(int i = inputs.Count - 1; i >= 0; i--)
				{
					AlfaDiagramLink link = inputs[i];
					link.To = null;
					link.Dispose();
				}
				this.inputs.Clear();
				for(int i = outputs.Count - 1; i >= 0; i--)
				{
					AlfaDiagramLink link = outputs[i];
					link.From = null;
					link.Dispose();
				}
				this.outputs.Clear();
			}
			base.Dispose(disposing);
		}
		public override void RemoveCascade()
		{
			// Every link and port is removed through its own RemoveCascade, which for a port
			// records an undo command; each list is then cleared, and the base removal runs last.
			for(int i = inputs.Count - 1; i >= 0; i--)
				inputs[i].RemoveCascade();
			inputs.Clear();
			for(int i = outputs.Count - 1; i >= 0; i--)
				outputs[i].RemoveCascade();
			outputs.Clear();
			for(int i = Ports.Count - 1; i >= 0; i--)
				Ports[i].RemoveCascade();
			Ports.Clear();
			base.RemoveCascade();
		}

		public AlfaDiagramPort CreatePort()
		{
			// Returns null when the node has no owning diagram. Otherwise the diagram creates the
			// port with -1, and the port is attached to this node and added to Ports. It is moved
			// to the box centre only when the box has positive width and height; otherwise it
			// keeps the location the diagram gave it.
			if(this.owner == null)
				return null;
			AlfaDiagramPort port = owner.CreatePort(-1);
			port.PortOwner = this;
			this.Ports.Add(port);
			AlfaDRect rect = this.Box;
			if(rect.Width > 0 && rect.Height > 0)
				port.Location = rect.Center;
			return port;
		}

		public override string GetRescanMethodType()
		{
			return "OnRescanNode";
		}

		//this << buff
		public override void PutIntoBuffer(AlfaBuffer buffer)
		{
			// Writes the base data followed by a version marker of 500. GetFromBuffer reads that
			// int back and discards it, so the two must stay in the same order.
			base.PutIntoBuffer(buffer);

			int currentVersion = 500;
			buffer.Put(currentVersion);
		}

		//this >> buff
		public override void GetFromBuffer(AlfaBuffer buffer)
		{
			base.GetFromBuffer(buffer);

			// Consumes the version int written by PutIntoBuffer without checking it.
			buffer.GetInt();
		}

		public override void ResolveCrossReferences()
		{
			base.ResolveCrossReferences();
		}

		public override void ShowInternalCascade()
		{
			// The base object is handled first, then every input link and then every output link;
			// the other three visibility cascades use the same order.
			base.ShowInternalCascade();
			for(int i = 0; i < inputs.Count; i++)
				inputs[i].ShowInternalCascade();
			for(int i = 0; i < outputs.Count; i++)
				outputs[i].ShowInternalCascade();
		}

		public override void HideInternalCascade()
		{
			base.HideInternalCascade();
			for(int i = 0; i < inputs.Count; i++)
				inputs[i].HideInternalCascade();
			for(int i = 0; i < outputs.Count; i++)
				outputs[i].HideInternalCascade();
		}

		public override void ShowByUserCascade()
		{
			base.ShowByUserCascade();
			for(int i = 0; i < inputs.Count; i++)
				inputs[i].ShowByUserCascade();
			for(int i = 0; i < outputs.Count; i++)
				outputs[i].ShowByUserCascade();
		}

		public override void HideByUserCascade()
		{
			base.HideByUserCascade();
			for(int i = 0; i < inputs.Count; i++)
				inputs[i].HideByUserCascade();
			for(int i = 0; i < outputs.Count; i++)
				outputs[i].HideByUserCascade();
		}

		protected override void PostResize()
		{
			base.PostResize();
			// After a resize, the owning diagram is asked to arrange group items for this node.
			if(this.owner != null)
				this.owner.ArrangeGroupItems(this, true);
		}

		public override void CheckLinks()
		{
			// Only links whose action is complete are adjusted. Inputs pass false and outputs pass
			// true to AdjustToObjectPosition, and an output whose To is this node is skipped in
			// the second loop.
			for (int i = 0; i < inputs.Count; i++)
			{
				AlfaDiagramLink link = inputs[i];
				if (link.ActionComplete)
					link.AdjustToObjectPosition(false);
			}
			for (int i = 0; i < outputs.Count; i++)
			{
				AlfaDiagramLink link = outputs[i];
				if (link.ActionComplete && !System.Object.ReferenceEquals(link.To, this))
					link.AdjustToObjectPosition(true);
			}
		}

		public override void UpdateRectangles(AlfaDRectArray rects)
		{
			// Nothing is collected before the node is initialized.
			if (Initialized == false) return;

			base.UpdateRectangles(rects);
			this.GetLinkedRectangles(rects);
		}

		public void GetLinkedRectangles(AlfaDRectArray rects)
		{
			// Input links contribute through EndUpdateRectangles and output links through
			// StartUpdateRectangles.
			for (int i = 0; i < inputs.Count; i++)
			{
				AlfaDiagramLink link = inputs[i];
				link.EndUpdateRectangles(rects);
			}
			for (int i = 0; i < outputs.Count; i++)
			{
				AlfaDiagramLink link = outputs[i];
				link.StartUpdateRectangles(rects);
			}
		}

		public override void GetGroupLinks(AlfaDiagramObject groupObj, AlfaDiagramLinkArray links)
		{
			base.GetGroupLinks(groupObj, links);
			// A link is added through Adjoin only when the diagram reports groupObj as the group
			// owner of that link.
			for (int i = 0; i < inputs.Count; i++)
			{
				AlfaDiagramLink link = inputs[i];
				if (System.Object.ReferenceEquals(owner.FindLinkGroupOwner(link), groupObj))
					links.Adjoin(link);
			}
			for (int i = 0; i < outputs.Count; i++)
			{
				AlfaDiagramLink link = outputs[i];
				if (System.Object.ReferenceEquals(owner.FindLinkGroupOwner(link), groupObj))
					links.Adjoin(link);
			}
		}

		public override void MoveToIndex(int index, bool bCreateCommand)
		{
			base.MoveToIndex(index, bCreateCommand);
			// For a group item, each output and then each input link is moved to just after the
			// group owner's index in the diagram's object list; for example, an owner at index 4
			// sends them to index 5. Nothing moves if the owner is not in the list.
			if (IsGroupItem)
			{
				int groupIndex = this.owner.Objects.IndexOf(this.groupOwner);
				if (groupIndex != -1)
				{
					for (int i = 0; i < outputs.Count; i++)
					{
						outputs[i].MoveToIndex(groupIndex + 1, bCreateCommand);
					}
					for (int i = 0; i < inputs.Count; i++)
					{
						inputs[i].MoveToIndex(groupIndex + 1, bCreateCommand);
					}
				}
			}
		}

		//Override
		public override void SetPosition(AlfaDRect rect, bool bMoveAttachment)
		{
			base.SetPosition(rect, bMoveAttachment);
			// Links are re-adjusted after the base class moves the box, so they follow the new
			// position.
			CheckLinks();
		}

		public AlfaDPoint GetPortPoint(AlfaRectanglePort aPort)
		{
			// Returns the rounded box centre with one coordinate moved 1 unit inside the chosen
			// edge and clamped to the box. For a box from Left 10 to Right 50, Left gives X 11 and
			// Right gives X 49; for a zero-width box at 10, both give 10. Any other port value
			// returns the centre.
			double d = 1;
			AlfaDRect rect = this.Box;
			AlfaDPoint pt = rect.Center;
			pt.Round();
			switch (aPort)
			{
				case AlfaRectanglePort.Left:
					pt.X = Math.Max(rect.Left, Math.Min(rect.Right, (rect.Left + d)));
					break;
				case AlfaRectanglePort.Right:
					pt.X = Math.Max(rect.Left, Math.Min(rect.Right, (rect.Right - d)));
					break;
				case AlfaRectanglePort.Top:
					pt.Y = Math.Max(rect.Top, Math.Min(rect.Bottom, (rect.Top + d)));
					break;
				case AlfaRectanglePort.Bottom:
					pt.Y = Math.Max(rect.Top, Math.Min(rect.Bottom, (rect.Bottom - d)));
					break;
			}
			return pt;
		}
	}

	/// <summary>
	/// Snapshot of a node's box, its RoundSize rounded to an int with halves going away from zero
	/// (2.5 becomes 3), and its DoubleBorderSize.
	/// </summary>
	public class AlfaDiagramNodeResizeInfo
	{
		private int roundSize = 0;
		private int doubleBorderSize = 0;
		private AlfaDRect box = AlfaDRect.Empty;

		public AlfaDiagramNodeResizeInfo(AlfaDiagramNodeBase aNode)
		{
			this.box = aNode.Box;
			this.roundSize = (int)Math.Round(aNode.RoundSize, MidpointRounding.AwayFromZero);
			this.doubleBorderSize = aNode.DoubleBorderSize;
		}

		public AlfaDRect Box
		{
			get { return this.box; }
			set { this.box = value; }
		}

		public int RoundSize
		{
			get { return this.roundSize; }
			set { this.roundSize = value; }
		}
		public int DoubleBorderSize
		{
			get { return this.doubleBorderSize; }
			set { this.doubleBorderSize = value; }
		}
	}

	/// <summary>
	/// A located connection point; Owner is the diagram and PortOwner the object it belongs to,
	/// both left out of JSON, while the private crossRefInfo is included.
	/// </summary>
	public class AlfaDiagramPort : IAlfaDiagramGraphObject
	{
		public int UniqueId {get; set;}
		/// <summary>
		/// Stays -1 until ClipboardEnumerate or a read assigns it.
		/// </summary>
		public int ClipNumber {get; set;} = -1;
		public string LocParam { get; set; } = "";
		[JsonIgnore]
		public AlfaDiagram Owner {get; set;}
		[JsonIgnore]
		public AlfaDiagramObject PortOwner {get; set;}
		public AlfaDPoint Location {get; set;}
		[JsonProperty]
		private AlfaDiagramObjectCrossRefInfo crossRefInfo;
		[JsonIgnore]
		public bool Modified { get; set; }
		public AlfaDiagramPort(AlfaDiagram anOwner)
		{
			this.Owner = anOwner;
		}
		
		//Implementation of IDisposable
		public void Dispose()
		{
			Dispose(true);
		}

		//Dispose
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Detaches from the diagram's port list and, when the owner is a node, from that
				// node's list; a PortOwner of any other type is kept.
				if (Owner != null)
					Owner.Ports.Remove(this);
				if (PortOwner != null && PortOwner is AlfaDiagramNode)
				{
					((AlfaDiagramNode)PortOwner).Ports.Remove(this);
					PortOwner = null;
				}
				Owner = null;
			}
		}

		public void RemoveCascade()
		{
			// Without a diagram there is no undo manager, so nothing happens. The remove command
			// is registered with the undo manager before it is executed.
			if (Owner == null) return;
			AlfaDiagramCommandRemovePort cmd = new AlfaDiagramCommandRemovePort(Owner, PortOwner, this);
			Owner.UndoManager.AddCommand(cmd);
			cmd.Execute();
		}
		#region -- ITorlafenXmlSerializable Implementation --
		[JsonIgnore]
		public string UniqueIdStr
		{
			get { return UniqueId.ToString(System.Globalization.CultureInfo.InvariantCulture); }
			set 
			{ 
				// A string that cannot be parsed is logged at debug level and leaves UniqueId
				// unchanged.
				try
				{
					UniqueId = Int32.Parse(value);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
				} 
			}
		}
		
		[JsonIgnore]
		public string XmlElementTag { get { return this.GetType().Name; } }
		public void ClipboardEnumerate(ref int aClipNumber)
		{
			// Takes the current counter value and advances it; three ports enumerated from 0 get
			// 0, 1 and 2, and the counter ends at 3.
			this.ClipNumber = aClipNumber;
			aClipNumber++;
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			string elementTag = XmlElementTag;
			writer.WriteStartElement(elementTag);

			writer.WriteAttributeString("ClipNumber", XmlConvert.ToString(ClipNumber));
			writer.WriteAttributeString("UniqueId", XmlConvert.ToString(UniqueId));
			writer.WriteAttributeString("LocX", XmlConvert.ToString(Location.X));
			writer.WriteAttributeString("LocY", XmlConvert.ToString(Location.Y));
			// LocParam is written only when it is not empty. crossRefInfo is refilled from the
			// current PortOwner before every write, so it records that owner's clip number.
			if (!this.LocParam.IsEmptyOrNull())
				writer.WriteAttributeString("LocParam", this.LocParam);
			if (crossRefInfo == null)
				crossRefInfo = new AlfaDiagramObjectCrossRefInfo();
			crossRefInfo.FillPort(this);
			crossRefInfo.WriteXml(writer);
			writer.WriteEndElement();
		}

		public virtual void ReadXml(XmlReader reader)
		{
			string tmp = reader.GetAttribute("UniqueId");
			if(tmp != null)
				this.UniqueId = XmlConvert.ToInt32(tmp);

			tmp = reader.GetAttribute("ClipNumber");
			if(tmp != null)
				this.ClipNumber = XmlConvert.ToInt32(tmp);

			// An absent LocX or LocY leaves that coordinate as it is in a freshly created point.
			AlfaDPoint pt = new AlfaDPoint();
			tmp = reader.GetAttribute("LocX");
			if(tmp != null)
				pt.X = XmlConvert.ToDouble(tmp);
			tmp = reader.GetAttribute("LocY");
			if(tmp != null)
				pt.Y = XmlConvert.ToDouble(tmp);
			this.Location = pt;

			tmp = reader.GetAttribute("LocParam");
			if(tmp != null)
				this.LocParam = tmp;

			// A self-closing element has no children, so reading stops after the attributes.
			if(reader.IsEmptyElement)
				return;

			string elmName = XmlElementTag;

			// Reads until the end tag named after this type; only a CrossRefInfo child is read,
			// and other elements are ignored.
			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
					{
						if(reader.Name == "CrossRefInfo")
						{
							if(crossRefInfo == null)
								crossRefInfo = new AlfaDiagramObjectCrossRefInfo();
							crossRefInfo.ReadXml(reader);
						}
						break;
					}
					case XmlNodeType.EndElement:
					{
						if(reader.Name == elmName)
							return;
						break;
					}
				}
			}
		}

		public void ResolveCrossReferences()
		{
			if(this.Owner == null)
				return;
			// Maps the stored GroupOwner clip number back to an object in the diagram; if nothing
			// matches, PortOwner keeps its current value.
			if(crossRefInfo != null)
			{
				AlfaDiagramObject obj = Owner.FindClipboardObject(crossRefInfo.GroupOwner);
				if(obj != null)
				{
					this.PortOwner = obj;
				}
			}
		}
		#endregion
		#region -- TorlafenBuffer Implementation --
		public void PutIntoBuffer(AlfaBuffer buffer)
		{
			{
				// Layout is version 600, ClipNumber, UniqueId, Location, LocParam and then the
				// cross-reference block; GetFromBuffer reads the same sequence and ignores the
				// version.
				int currentBufVersion = 600;
				buffer.Put(currentBufVersion);
			}
			buffer.Put(ClipNumber);
			buffer.Put(UniqueId);
			Location.PutIntoBuffer(buffer);
			buffer.Put(LocParam);
			if(crossRefInfo == null)
				crossRefInfo = new AlfaDiagramObjectCrossRefInfo();
			crossRefInfo.FillPort(this);
			crossRefInfo.PutIntoBuffer(buffer);
		}

		public virtual void GetFromBuffer(AlfaBuffer buffer)
		{
			buffer.GetInt();
			this.ClipNumber = buffer.GetInt();
			this.UniqueId = buffer.GetInt();
			Location = new AlfaDPoint(0, 0);
			Location.GetFromBuffer(buffer);
			LocParam = buffer.GetString();
			if(crossRefInfo == null)
				crossRefInfo = new AlfaDiagramObjectCrossRefInfo();
			crossRefInfo.GetFromBuffer(buffer);
		}
		#endregion

		public void Shift(ref AlfaDSize offset)
		{
			Location += offset;
		}
	}
}
