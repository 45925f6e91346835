/*
 * Implements a diagram link whose kind (IO, Output, Input or None) follows from which of its two
 * ends are attached to nodes, and which limits where each end may be placed. The kind is stored
 * after the base link data, both as an XML attribute and in the binary buffer. During placement,
 * CheckStartPosition or CheckEndPosition first decides whether a point is acceptable.
 * SetStartObject or SetEndObject then attaches the end to the node under that point, registers the
 * link in that node's Outputs or Inputs, and marks the node Modified.
 * UpdateLinkKindAndShapeConnections recomputes the kind from the current ends before refreshing
 * shape connections.
 */
using System;

namespace QuanoLix
{
	public class AlfaDiagramGenericLink : AlfaDiagramLink
	{
		/// <summary>
		/// New links start as Free, which lets both ends be placed anywhere until a kind is derived
		/// from attached ends.
		/// </summary>
		private AlfaDiagramLinkKind linkKind = AlfaDiagramLinkKind.Free;

		public static AlfaDiagramObjectCreateAction CreateAction
		{
			get { return new AlfaDiagramObjectCreateAction("Resources.GenericLink.bmp", "Resources.GenericLink.cur", AlfaDiagramObjectCreationSteps.Multiple, "Generic Link"); }
		}

		public static string Name
		{
			get { return "Generic Link"; }
		}

		public static string ShortName
		{
			get { return "GL"; }
		}

		public AlfaDiagramGenericLink():base()
		{
		}

		public AlfaDiagramLinkKind LinkKind
		{
			get { return linkKind; }
			set { linkKind = value; }
		}

		public override string ObjectName
		{
			get { return Name; }
		}

		public override string ObjectNameShort
		{
			get { return ShortName; }
		}

		public override string GetDesignNamePrefix()
		{
			return "GenericLink";
		}

		protected override void ReadXmlAttributes(System.Xml.XmlReader reader)
		{
			base.ReadXmlAttributes(reader);
			// If the attribute is absent, the kind already held is kept; the value is parsed
			// through the enum's type converter, matching how WriteXmlAttributes formats it.
			string val = reader.GetAttribute("LinkKind");
			if (val != null)
			{
				linkKind = (AlfaDiagramLinkKind)System.ComponentModel.TypeDescriptor.GetConverter(linkKind).ConvertFrom(val);
			}
		}

		protected override void WriteXmlAttributes(AlfaXmlWriter writer)
		{
			base.WriteXmlAttributes(writer);
			writer.WriteAttributeString("LinkKind", System.ComponentModel.TypeDescriptor.GetConverter(linkKind).ConvertTo(linkKind, typeof(string)) as string);
		}

		public override void PutIntoBuffer(AlfaBuffer buffer)
		{
			base.PutIntoBuffer(buffer);
			// The marker is written after the base data and before the kind, and GetFromBuffer
			// must read the same values in the same order.
			const int code = 500;
			buffer.Put(code);
			buffer.Put((int)linkKind);			
		}

		public override void GetFromBuffer(AlfaBuffer buffer)
		{
			base.GetFromBuffer(buffer);
			// The marker is read only to move the buffer position past it, so the following read
			// lands on the kind.
			int code = buffer.GetInt();
			linkKind = (AlfaDiagramLinkKind)buffer.GetInt();
		}

		public override void UpdateLinkKindAndShapeConnections()
		{
			// Example: from set and to null gives Output; both set gives IO; only to set gives
			// Input; neither gives None. The shape connections are then refreshed for the new
			// kind.
			if (from != null)
			{
				if (to != null)
				{
					linkKind = AlfaDiagramLinkKind.IO;
				}
				else
				{
					linkKind = AlfaDiagramLinkKind.Output;
				}
			}
			else if(to != null)
			{
				linkKind = AlfaDiagramLinkKind.Input;
			}
			else
			{
				linkKind = AlfaDiagramLinkKind.None;
			}
			SetShapeConnections();
		}

		protected override bool CheckLinkKind()
		{
			if (base.CheckLinkKind())
			{
				if (from != null)
				{
					if (to != null)
					{
						linkKind = AlfaDiagramLinkKind.IO;
					}
					else
					{
						linkKind = AlfaDiagramLinkKind.Output;
					}
				}
				else if(to != null)
				{
					linkKind = AlfaDiagramLinkKind.Input;
				}
				else
				{
					linkKind = AlfaDiagramLinkKind.None;
				}
				// A Free kind is accepted only when the owner is a toolbox.
				if ((linkKind == AlfaDiagramLinkKind.Free) && !owner.IsToolbox)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		protected override bool CheckStartPosition(AlfaDPoint point)
		{
			// A Free link accepts any start point.
			if (linkKind == AlfaDiagramLinkKind.Free)
			{
				return true;
			}

			if (linkKind == AlfaDiagramLinkKind.IO ||
				linkKind == AlfaDiagramLinkKind.Output)
			{
				// With the start already attached, the point must fall inside that same node, so
				// an attached start cannot be moved to another node.
				if (from != null)
				{
					return from.Contains(point);
				}
			}

			AlfaDiagramNode node = owner.FindNode(point);

			if (linkKind == AlfaDiagramLinkKind.Free)
			{
				if (node != null && node.IsAttached)
				{
					return false;
				}
			}
			else if (linkKind == AlfaDiagramLinkKind.IO ||
					 linkKind == AlfaDiagramLinkKind.Output)
			{
				// An unattached IO or Output start needs a node under the point that is not
				// already attached.
				if (node == null)
				{
					return false;
				}
				if (node.IsAttached)
				{
					return false;
				}
			}
			else if (linkKind == AlfaDiagramLinkKind.Input)
			{
				// An Input link's start must stay off nodes, because only its end connects.
				if (node != null)
				{
					return false;
				}
			}

			return true;
		}

		protected override void SetStartObject(AlfaDPoint point)
		{
			if (linkKind == AlfaDiagramLinkKind.Free)
			{
				return;
			}

			if (linkKind == AlfaDiagramLinkKind.IO ||
				linkKind == AlfaDiagramLinkKind.Output)
			{
				// An existing start attachment is kept; re-attaching it would add this link to
				// Outputs a second time.
				if (from != null)
				{
					return;
				}
			}

			AlfaDiagramNode node = owner.FindNode(point);
			if (linkKind == AlfaDiagramLinkKind.Free)
			{
				if (node == null)
				{
					if (from != null)
					{
						from.Outputs.Remove(this);
						from.Modified = true;
					}
					from = null;
				}
				else
				{
					if (node.IsAttached)
					{
						return;
					}
					if (node != from)
					{
						if (from != null)
						{
							from.Outputs.Remove(this);
							from.Modified = true;
						}
						from = node;
						from.Outputs.Add(this);
						from.Modified = true;
					}
				}
			}
			else if (linkKind == AlfaDiagramLinkKind.IO ||
					 linkKind == AlfaDiagramLinkKind.Output)
			{
				if (node == null)
				{
					return;
				}
				if (node.IsAttached)
				{
					return;
				}
				// The link is added to the node's Outputs and the node is marked Modified, so both
				// sides record the connection.
				from = node;
				from.Outputs.Add(this);
				from.Modified = true;
			}
			else if (linkKind == AlfaDiagramLinkKind.Input)
			{
				// Input links never attach their start, which matches CheckStartPosition rejecting
				// points on nodes.
				return;
			}
		}

		protected override bool CheckEndPosition(AlfaDPoint point)
		{
			// Mirrors CheckStartPosition with the roles reversed: IO and Input need the end on a
			// free node, and Output needs it off every node.
			if (linkKind == AlfaDiagramLinkKind.Free)
			{
				return true;
			}

			if (linkKind == AlfaDiagramLinkKind.IO ||
				linkKind == AlfaDiagramLinkKind.Input)
			{
				if (to != null)
				{
					// Once attached, the end point must stay inside the same node.
					return to.Contains(point);
				}
			}

			AlfaDiagramNode node = owner.FindNode(point);

			if (linkKind == AlfaDiagramLinkKind.Free)
			{
				if (node != null && node.IsAttached)
				{
					return false;
				}
			}
			else if (linkKind == AlfaDiagramLinkKind.IO ||
					 linkKind == AlfaDiagramLinkKind.Input)
			{
				if (node == null)
				{
					return false;
				}
				if (node.IsAttached)
				{
					return false;
				}
			}
			else if (linkKind == AlfaDiagramLinkKind.Output)
			{
				if (node != null)
				{
					return false;
				}
			}

			return true;
		}

		protected override void SetEndObject(AlfaDPoint point)
		{
			if (linkKind == AlfaDiagramLinkKind.Free)
			{
				return;
			}

			if (linkKind == AlfaDiagramLinkKind.IO ||
				linkKind == AlfaDiagramLinkKind.Input)
			{
				// As with the start, an attached end is not re-attached, which keeps Inputs free
				// of duplicate entries.
				if (to != null)
				{
					return;
				}
			}

			AlfaDiagramNode node = owner.FindNode(point);
			if (linkKind == AlfaDiagramLinkKind.Free)
			{
				if (node == null)
				{
					if (to != null)
					{
						to.Inputs.Remove(this);
						to.Modified = true;
					}
					to = null;
				}
				else
				{
					if (node.IsAttached)
					{
						return;
					}
					if (node != to)
					{
						if (to != null)
						{
							to.Inputs.Remove(this);
							to.Modified = true;
						}
						to = node;
						to.Inputs.Add(this);
						to.Modified = true;
					}
				}
			}
			else if (linkKind == AlfaDiagramLinkKind.IO ||
					 linkKind == AlfaDiagramLinkKind.Input)
			{
				if (node == null)
				{
					return;
				}
				if (node.IsAttached)
				{
					return;
				}
				// Registers the link in the node's Inputs and marks the node Modified.
				to = node;
				to.Inputs.Add(this);
				to.Modified = true;
			}
			else if (linkKind == AlfaDiagramLinkKind.Output)
			{
				return;
			}
		}
	}
}
