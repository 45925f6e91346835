/*
 * Implements a rectangular diagram node whose geometry and look live in a node shape object, while
 * the node keeps the content type, control info and original text that decide what the shape
 * shows. Most appearance properties only forward to that shape. Content persists three ways: a
 * binary buffer, XML attributes, and JSON, which skips the JsonIgnore properties. Creating,
 * resizing and moving first edit the working rectangle opBox, and the matching End step normalizes
 * and checks it before writing it to the shape; resizes and position changes go through undoable
 * commands. CalculateShape and Rescan fill the shape text from the original content, from owner
 * values chosen by contentControlInfo, or from a rescan method.
 */
using MibeNor;
using QuanoLix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using Newtonsoft.Json;


namespace QuanoLix
{
	public partial class AlfaDiagramNodeBase : AlfaDiagramObject, IAlfaDiagramNodeBase
	{
		/// <summary>
		/// Working rectangle for create, resize and move gestures. It holds the rectangle being
		/// edited until EndCreateStep or EndResize writes it to NodeShape.Box, and GetActionMessage
		/// reports it while dragging.
		/// </summary>
		protected AlfaDRect opBox = AlfaDRect.Empty;
		protected AlfaDPoint mp = AlfaDPoint.Empty;
		/// <summary>
		/// Count of leading valid entries in markers, set by CreateMarkers. Markers() yields only
		/// these.
		/// </summary>
		protected int markersNumber;
		/// <summary>
		/// Capacity ten covers the most CreateMarkers can add: one double-border handle, one round
		/// handle, four corners and four border midpoints.
		/// </summary>
		protected AlfaDiagramObjectMarker[] markers = new AlfaDiagramObjectMarker[10];
		/// <summary>
		/// Snapshot taken in StartResize and used as the before state of the undo command built in
		/// EndResize.
		/// </summary>
		protected AlfaDiagramNodeResizeInfo svResizeInfo;

		/// <summary>
		/// EndCreate and AdjustShapeBox enforce this 2-unit minimum using the literal 2.0.
		/// </summary>
		protected const int MinBoxWidth = 2;

		protected const int MinBoxHeight = 2;

		/// <summary>
		/// The 20 by 10 default matches GetDefaultSize and the fallback EndCreate uses for a click
		/// without a drag.
		/// </summary>
		protected const int DefaultBoxWidth = 20;

		protected const int DefaultBoxHeight = 10;
		/// <summary>
		/// Stays null until SetDecoration first creates it. HasDecorations treats null as having
		/// none.
		/// </summary>
		protected DiagramObjectDecorationArray decorations;

		public const int DecorationOffset = 1;

		public static string Name
		{
			get
			{
				return "Object";
			}
		}

		public static string ShortName
		{
			get
			{
				return "NB";
			}
		}

		[JsonIgnore]
		public override string ObjectNameShort
		{
			get
			{
				return ShortName;
			}
		}
		/// <summary>
		/// This and the other JsonIgnore properties down to DoubleBorderSize only forward to
		/// NodeShape, so their values live in the shape and are not part of this node's JSON.
		/// </summary>
		[JsonIgnore]
		public string ImageName
		{
			get
			{
				return NodeShape.ImageName;
			}
			set
			{
				NodeShape.ImageName = value;
			}
		}
		[JsonIgnore]
		public AlfaDRect Box
		{
			get
			{
				return NodeShape.Box;
			}
			set
			{
				NodeShape.Box = value;
			}
		}
		[JsonIgnore]
		public bool BoxRounded
		{
			get
			{
				return NodeShape.BoxRounded;
			}
			set
			{
				NodeShape.BoxRounded = value;
			}
		}
		[JsonIgnore]
		public bool BoxDoubleBorder
		{
			get
			{
				return NodeShape.BoxDoubleBorder;
			}
			set
			{
				NodeShape.BoxDoubleBorder = value;
			}
		}
		[JsonIgnore]
		public bool BoxContentPlaceholder
		{
			get
			{
				return NodeShape.BoxContentPlaceholder;
			}
			set
			{
				NodeShape.BoxContentPlaceholder = value;
			}
		}
		[JsonIgnore]
		public double RoundSize
		{
			get
			{
				return NodeShape.RoundSize;
			}
			set
			{
				NodeShape.RoundSize = value;
			}
		}
		[JsonIgnore]
		public int DoubleBorderSize
		{
			get
			{
				return NodeShape.DoubleBorderSize;
			}
			set
			{
				NodeShape.DoubleBorderSize = value;
			}
		}
        /// <summary>
        /// Selects where the shape text comes from. PlainText shows originalContent; other types
        /// have their text cleared by GetConsistentShape and filled by CalculateShape. This field
        /// has no JsonIgnore, so it is serialized.
        /// </summary>
        protected AlfaDiagramObjectContentType contentType = AlfaDiagramObjectContentType.PlainText;
        public AlfaDiagramObjectContentType ContentType
		{
			get
			{
				return contentType;
			}
			set
			{
				contentType = value;
			}
		}
		/// <summary>
		/// The setter parses the name with Enum.Parse. If parsing throws, for example on null or an
		/// unknown name, it logs at debug level and keeps the previous content type.
		/// </summary>
		[JsonIgnore]
        public string ContentTypeDesign
		{
			get
			{
				return contentType.ToString();
			}
			set
			{
				try
				{
					contentType = (AlfaDiagramObjectContentType)Enum.Parse(typeof(AlfaDiagramObjectContentType), value);
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
				}
			}
		}
        /// <summary>
        /// Key passed to the owner's IsValueDefined, GetValueString and GetValueReference when
        /// CalculateShape resolves non-plain content.
        /// </summary>
        protected string contentControlInfo = "";
        public string ContentControlInfo
		{
			get
			{
				return contentControlInfo;
			}
			set
			{
				contentControlInfo = value;
			}
		}
        /// <summary>
        /// The OriginalContentDesign and Text setters also copy the value into NodeShape.Text. The
        /// OriginalContent setter only stores it, and the shape catches up on the next
        /// GetConsistentShape, Draw or Rescan.
        /// </summary>
        protected string originalContent = "";
        [JsonIgnore]
        public string OriginalContentDesign
		{
			get
			{
				return originalContent;
			}
			set
			{
				originalContent = value;
				NodeShape.Text = value;
			}
		}

		[JsonIgnore]
		public bool Shadow
		{
			get
			{
				return NodeShape.Shadow;
			}
			set
			{
				NodeShape.Shadow = value;
			}
		}
		[JsonIgnore]
		public DiagramShapeBackBrushType BackBrushType
		{
			get
			{
				return NodeShape.BackBrushType;
			}
			set
			{
				NodeShape.BackBrushType = value;
			}
		}
		[JsonIgnore]
		public DiagramShapeBackBrushDef BackBrushDef
		{
			get
			{
				return NodeShape.BackBrushDef;
			}
			set
			{
				NodeShape.BackBrushDef = value;
			}
		}
		/// <summary>
		/// Casts the base shape, which CreateShape supplies as an AlfaDiagramNodeShape. Every
		/// forwarding property depends on this cast succeeding.
		/// </summary>
		[JsonIgnore]
		protected AlfaDiagramNodeShape NodeShape
		{
			get
			{
				return (AlfaDiagramNodeShape)shape;
			}
		}
		[JsonIgnore]
		public DiagramObjectDecorationArray Decorations
		{
			get
			{
				return decorations;
			}
			set
			{
				decorations = value;
			}
		}

		public AlfaDiagramNodeBase()
		{
			SetStateFlags(AlfaDiagramObjectState.EditableContent, true);
		}

		protected override AlfaDiagramObjectShape CreateShape()
		{
			return new AlfaDiagramNodeShape();
		}

		public override string GetRescanMethodType()
		{
			return "OnRescanNodeBase";
		}

		/// <summary>
		/// Returns true for every content type except PlainText, HandlerValue and QueryValue, or
		/// when the box is a content placeholder. For example, ConditionalText returns true without
		/// consulting the base class.
		/// </summary>
		public override bool HasCalculateableShape()
		{
			if (contentType != AlfaDiagramObjectContentType.PlainText && contentType != AlfaDiagramObjectContentType.HandlerValue && contentType != AlfaDiagramObjectContentType.QueryValue)
			{
				return true;
			}
			if (NodeShape.BoxContentPlaceholder)
			{
				return true;
			}
			return base.HasCalculateableShape();
		}

		public override string GetObjectDescriptor()
		{
			return GetDescriptorTypeString("AlfaDiagramNodeBaseDescriptor");
		}

		public override string GetDesignObjectDescriptor()
		{
			return GetDesignDescriptorTypeString("AlfaDesignDiagramObjectDescriptor");
		}
		/// <summary>
		/// Text reads the stored original content. ShapeText reads whatever the shape currently
		/// shows, which may be translated, computed or cleared.
		/// </summary>
		[JsonIgnore]
		public string Text
		{
			get
			{
				return originalContent;
			}
			set
			{
				originalContent = value;
				NodeShape.Text = value;
			}
		}
		[JsonIgnore]
		public string ShapeText
		{
			get
			{
				return NodeShape.Text;
			}
			set
			{
				NodeShape.Text = value;
			}
		}
		public string OriginalContent
		{
			get
			{
				return originalContent;
			}
			set
			{
				originalContent = value;
			}
		}
		[JsonIgnore]
		public NodeImage Image
		{
			get
			{
				return NodeShape.Image;
			}
			set
			{
				NodeShape.Image = value;
			}
		}

		public AlfaDRect GetItemRectangle(string itemName)
		{
			return NodeShape.GetItemRectangle(itemName);
		}

		public override AlfaDSize GetDefaultSize()
		{
			return new AlfaDSize(20.0, 10.0);
		}

		/// <summary>
		/// Writes after the base data a fixed int 500, then the content type as an int, then the
		/// two strings. GetFromBuffer must read them in exactly this order.
		/// </summary>
		public override void PutIntoBuffer(AlfaBuffer buffer)
		{
			base.PutIntoBuffer(buffer);
			int i = 500 + 0;
			buffer.Put(i);
			buffer.Put((int)contentType);
			buffer.Put(contentControlInfo);
			buffer.Put(originalContent);
		}

		public override void GetFromBuffer(AlfaBuffer buffer)
		{
			base.GetFromBuffer(buffer);
			// Reads the 500 written by PutIntoBuffer and discards it without checking it.
			buffer.GetInt();
			contentType = (AlfaDiagramObjectContentType)buffer.GetInt();
			contentControlInfo = buffer.GetString();
			originalContent = buffer.GetString();
		}

		/// <summary>
		/// Restores the same defaults the field initializers give.
		/// </summary>
		protected override void Reset()
		{
			base.Reset();
			contentType = AlfaDiagramObjectContentType.PlainText;
			originalContent = "";
			contentControlInfo = "";
		}

		/// <summary>
		/// Each attribute that is absent leaves the current field value unchanged.
		/// </summary>
		protected override void ReadXmlAttributes(XmlReader reader)
		{
			base.ReadXmlAttributes(reader);
			string attribute = reader.GetAttribute("ContentType");
			if (attribute != null)
			{
				contentType = (AlfaDiagramObjectContentType)TypeDescriptor.GetConverter(contentType).ConvertFrom(attribute);
			}
			attribute = reader.GetAttribute("ContentControlInfo");
			if (attribute != null)
			{
				contentControlInfo = attribute;
			}
			attribute = reader.GetAttribute("OriginalContent");
			if (attribute != null)
			{
				originalContent = attribute;
			}
		}

		/// <summary>
		/// ContentType is always written. The two strings are written only when non-empty, which
		/// matches the reader keeping the current value when an attribute is missing.
		/// </summary>
		protected override void WriteXmlAttributes(AlfaXmlWriter writer)
		{
			base.WriteXmlAttributes(writer);
			writer.WriteAttributeString("ContentType", (string)TypeDescriptor.GetConverter(contentType).ConvertTo(contentType, typeof(string)));
			if (contentControlInfo != "")
			{
				writer.WriteAttributeString("ContentControlInfo", contentControlInfo);
			}
			if (originalContent != "")
			{
				writer.WriteAttributeString("OriginalContent", originalContent);
			}
		}

		/// <summary>
		/// Starts the node as a zero-size box at the click point. Create steps then stretch it, and
		/// EndCreate applies a default or minimum size.
		/// </summary>
		public override bool Initialize(AlfaDPoint point)
		{
			NodeShape.Box = new AlfaDRect(point, new AlfaDSize(0.0, 0.0));
			Initialized = true;
			return true;
		}

		/// <summary>
		/// Adds a clickable navigation area only when the navigation flag is set, owner and state
		/// exist, the rectangle is non-empty both before and after clipping, navigation points are
		/// available, and the owner maps this node's uniqueId to a target.
		/// </summary>
		protected override void GetAdditionalAreas(ref Rectangle devClipRect, AlfaItemActiveAreaArray areas)
		{
			if (!CheckStateFlags(AlfaDiagramObjectState.HasNavigationElement) || base.Owner == null || base.State == null)
			{
				return;
			}
			Rectangle navigationElementRectangle = base.State.GetNavigationElementRectangle((AlfaDRect)NodeShape.Box, aCircle: true);
			if (navigationElementRectangle.Width <= 0 || navigationElementRectangle.Height <= 0)
			{
				return;
			}
			// The area recorded is only the part of the navigation element inside the device clip
			// rectangle.
			navigationElementRectangle.Intersect(devClipRect);
			AlfaReference refValue;
			if (navigationElementRectangle.Width > 0 && navigationElementRectangle.Height > 0 && base.State.GetNavigationElementPoints(navigationElementRectangle) != null && base.Owner.NavigationDiagrams.TryGetValue(uniqueId, out refValue))
			{
				string description = "Navigate to Diagram";
				AlfaItemActiveArea alfaItemActiveArea = new AlfaItemActiveArea(navigationElementRectangle, refValue, description);
				alfaItemActiveArea.SystemTag = "ND";
				areas.Add(alfaItemActiveArea);
			}
		}

		/// <summary>
		/// Brings the shape text in line with the content type before the base call: plain text
		/// shows originalContent, and other types start empty.
		/// </summary>
		public override AlfaDiagramObjectShape GetConsistentShape()
		{
			if (contentType == AlfaDiagramObjectContentType.PlainText)
			{
				NodeShape.Text = originalContent;
			}
			else
			{
				NodeShape.Text = "";
			}
			return base.GetConsistentShape();
		}

		/// <summary>
		/// Draws nothing without a state, before initialization, or when hidden.
		/// </summary>
		public override void Draw()
		{
			if (base.State == null)
			{
				return;
			}
			if (!Initialized)
			{
				return;
			}
			if (!Visible)
			{
				return;
			}
			// In design mode, non-plain content displays the shape's DesignName instead of a
			// computed value, so drawing also rewrites NodeShape.Text.
			if (base.Owner != null && base.Owner.DesignMode)
			{
				if (contentType == AlfaDiagramObjectContentType.PlainText)
				{
					NodeShape.Text = originalContent;
				}
				else
				{
					NodeShape.Text = shape.DesignName;
				}
			}
			NodeShape.State = base.State;
			NodeShape.Draw();
			if (CheckStateFlags(AlfaDiagramObjectState.HasNavigationElement))
			{
				NodeShape.DrawNavigationElement();
			}
		}

		/// <summary>
		/// Builds the device rectangle and rounded-corner size for drawing the outline during a
		/// gesture. While the double-border handle is dragged, it uses the inner border of the
		/// current box, excluding the shadow; otherwise it uses normalized opBox with the shape's
		/// round size.
		/// </summary>
		public Rectangle GetNodeRectangleForGdiOp(out Size rDevSize)
		{
			AlfaDRect ost2 = AlfaDRect.Empty;
			double rRoundSize = 0.0;
			if ((object)action == StandardDiagramObjectActions.MoveDoubleBorderPoint)
			{
				AlfaDRect box = new AlfaDRect(NodeShape.Box);
				if (NodeShape.Shadow)
				{
					box.Width -= state.ShadowSize;
					box.Height -= state.ShadowSize;
				}
				NodeShape.GetDoubleBorderRectangleAndRoundSize(ref box, ref ost2, ref rRoundSize);
			}
			else
			{
				ost2 = opBox.Normalized();
				rRoundSize = NodeShape.RoundSize;
			}
			Rectangle result = state.ToDevRect(ost2);
			// Grows the rectangle by one device unit each way. The round size is then clamped to
			// Width-1 and Height-1, so it never exceeds the original device extent.
			result.Width++;
			result.Height++;
			if (NodeShape.BoxRounded)
			{
				// Keeps the rounding within the shorter side. For example, a 10 by 4 rectangle
				// with RoundSize 6 is drawn with rounding 4.
				rRoundSize = Math.Min(rRoundSize, Math.Min(ost2.Width, ost2.Height));
				int val = state.ToDevXSize(rRoundSize);
				val = Math.Min(val, result.Width - 1);
				int val2 = state.ToDevYSize(rRoundSize);
				val2 = Math.Min(val2, result.Height - 1);
				rDevSize = new Size(val, val2);
			}
			else
			{
				rDevSize = Size.Empty;
			}
			return result;
		}

		/// <summary>
		/// Clearing actionComplete lets the following EndCreateStep commit exactly once.
		/// </summary>
		public override void StartCreateStep(AlfaDPoint point)
		{
			opBox = NodeShape.Box;
			actionComplete = false;
		}

		public override void ContinueCreateStep(AlfaDPoint point, bool bShiftKey)
		{
			opBox.BottomRight = point;
		}

		/// <summary>
		/// A repeated call does nothing. Normalizing makes a drag toward the top-left yield
		/// positive width and height, and the box is committed only if CanEndResize accepts it.
		/// </summary>
		public override void EndCreateStep()
		{
			if (actionComplete)
			{
				return;
			}
			actionComplete = true;
			opBox.Normalize();
			if (CanEndResize(opBox))
			{
				NodeShape.Box = opBox;
				Modified = true;
			}
		}

		/// <summary>
		/// If both sides are under 2, as after a plain click, the box becomes 20 by 10. Otherwise
		/// only the short side is raised, so a 30 by 1 drag becomes 30 by 2. The result is then
		/// snapped by AdjustShapeBox.
		/// </summary>
		public override bool EndCreate()
		{
			AlfaDRect box = NodeShape.Box;
			if (box.Width < 2.0 && box.Height < 2.0)
			{
				box.Width = 20.0;
				box.Height = 10.0;
			}
			else
			{
				if (box.Width < 2.0)
				{
					box.Width = 2.0;
				}
				if (box.Height < 2.0)
				{
					box.Height = 2.0;
				}
			}
			AdjustShapeBox(ref box);
			NodeShape.Box = box;
			return base.EndCreate();
		}

		/// <summary>
		/// Records which handle is being dragged and saves the current node state for undo.
		/// </summary>
		public override void StartResize(AlfaDiagramObjectAction anAction, AlfaDPoint point)
		{
			action = anAction;
			opBox = NodeShape.Box;
			actionComplete = false;
			svResizeInfo = new AlfaDiagramNodeResizeInfo(this);
		}

		/// <summary>
		/// Each border or corner action moves only its own edges of opBox. The round and
		/// double-border actions write straight to NodeShape during the drag. Any other action
		/// moves the bottom-right corner.
		/// </summary>
		public override void Resize(AlfaDPoint point, bool bShiftKey)
		{
			AlfaDiagramObjectAction alfaDiagramObjectAction = action;

			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveItemLeftBorder)
			{
				opBox.Left = point.X;
				return;
			}
			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveItemRightBorder)
			{
				opBox.Right = point.X;
				return;
			}
			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveItemTopLeftCorner)
			{
				opBox.TopLeft = point;
				return;
			}
			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveItemBottomLeftCorner)
			{
				opBox.BottomLeft = point;
				return;
			}
			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveItemTopBorder)
			{
				opBox.Top = point.Y;
				return;
			}
			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveItemBottomBorder)
			{
				opBox.Bottom = point.Y;
				return;
			}
			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveItemTopRightCorner)
			{
				opBox.TopRight = point;
				return;
			}
			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveItemBottomRightCorner)
			{
				opBox.BottomRight = point;
				return;
			}
			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveRoundPoint)
			{
				if (point.X < opBox.Left)
				{
					NodeShape.RoundSize = 0.0;
				}
				else
				{
					// The size is twice the handle's distance from the left edge, capped by the
					// shorter side and truncated to an integer. For example, with Left 10 and a 40
					// by 20 box, X 17 gives 14 and X 30 gives 20.
					NodeShape.RoundSize = (int)Math.Min((point.X - opBox.Left) * 2.0, Math.Min(opBox.Width, opBox.Height));
				}
				return;
			}
			if (alfaDiagramObjectAction == StandardDiagramObjectActions.MoveDoubleBorderPoint)
			{
				if (point.X < opBox.Left)
				{
					NodeShape.DoubleBorderSize = 0;
				}
				else
				{
					// The size is capped at half the shorter side minus 1. For a 40 by 20 box the
					// cap is 9, so a distance of 5 gives 5 and a distance of 12 gives 9.
					NodeShape.DoubleBorderSize = (int)Math.Min(point.X - opBox.Left, Math.Min(opBox.Width, opBox.Height) / 2.0 - 1.0);
				}
				return;
			}
			opBox.BottomRight = point;
		}

		/// <summary>
		/// Commits once per gesture. The normalized and accepted box is snapped by AdjustShapeBox,
		/// then combined with the current state into an after snapshot. The command pairing it with
		/// svResizeInfo is registered for undo before it executes, and PostResize runs last.
		/// </summary>
		public override void EndResize()
		{
			if (!actionComplete)
			{
				actionComplete = true;
				opBox.Normalize();
				if (CanEndResize(opBox))
				{
					AdjustShapeBox(ref opBox);
					AlfaDiagramNodeResizeInfo alfaDiagramNodeResizeInfo = new AlfaDiagramNodeResizeInfo(this);
					alfaDiagramNodeResizeInfo.Box = opBox;
					AlfaDiagramCommandNodeResize command = new AlfaDiagramCommandNodeResize(base.Owner, this, svResizeInfo, alfaDiagramNodeResizeInfo);
					base.Owner.UndoManager.AddCommand(command);
					command.Execute();
					PostResize();
				}
			}
		}

		/// <summary>
		/// After a resize this notifies the owner about group members, moves the attached text
		/// boxes and rechecks the links.
		/// </summary>
		protected virtual void PostResize()
		{
			if (IsGroupItem)
			{
				base.Owner.OnGroupItemChanged(this);
			}
			MoveTextBoxes(-1);
			CheckLinks();
		}

		public override void StartMove(AlfaDiagramObjectAction anAction)
		{
			base.StartMove(anAction);
			opBox = NodeShape.Box;
		}

		/// <summary>
		/// The offset is applied to the committed shape box, not added to the previous opBox, so
		/// each call gives the total displacement since the move started.
		/// </summary>
		public override void Move(ref AlfaDSize offset)
		{
			opBox = NodeShape.Box + offset;
		}

		public override bool ValidateMove(ref AlfaDSize offset)
		{
			return base.ValidateMove(ref offset);
		}

		/// <summary>
		/// Lazily yields the first markersNumber entries, using the count as it stands when the
		/// loop runs.
		/// </summary>
		public IEnumerable<AlfaDiagramObjectMarker> Markers()
		{
			for (int i = 0; i < markersNumber; i++)
			{
				yield return markers[i];
			}
		}

		/// <summary>
		/// Reports the working rectangle cast to integer device units, with each number
		/// left-aligned in five characters, whichever action is given.
		/// </summary>
		public override string GetActionMessage(AlfaDiagramObjectAction anAction)
		{
			Rectangle rectangle = (Rectangle)opBox;
			string arg = $"X: {rectangle.Left,-5} Y: {rectangle.Top,-5}";
			string arg2 = $" W: {rectangle.Width,-5} H: {rectangle.Height,-5}";
			return arg + arg2;
		}

		/// <summary>
		/// Fills markers in this order: double border, round, then corners and border midpoints
		/// from top-left to bottom-right. Corners appear only for BoxNormal shapes. Clearing first
		/// leaves unused slots null.
		/// </summary>
		public override void CreateMarkers()
		{
			Array.Clear(markers, 0, 10);
			int num = 0;
			AlfaDPoint point = AlfaDPoint.Empty;
			AlfaDRect box = NodeShape.Box;
			if (NodeShape.BoxDoubleBorder)
			{
				// The handle sits DoubleBorderSize in from the left edge, capped as in Resize. For
				// example, size 5 on a 40 by 20 box gives Left+5.
				double num2 = Math.Min(NodeShape.DoubleBorderSize, Math.Min(box.Width, box.Height) / 2.0 - 1.0);
				point = new AlfaDPoint(box.Left + num2, box.CenterY);
				markers[num++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveDoubleBorderPoint);
			}
			if (NodeShape.BoxRounded)
			{
				// The handle sits at half the round size along the top edge, the inverse of Resize
				// doubling the drag distance. For example, RoundSize 14 on a 40 by 20 box gives
				// Left+7.
				double num2 = Math.Min(NodeShape.RoundSize / 2.0, Math.Min(box.Width / 2.0, box.Height / 2.0));
				point = new AlfaDPoint(box.Left + (int)num2, box.Top);
				markers[num++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveRoundPoint);
			}
			if (NodeShape.BoxNormal)
			{
				markers[num++] = new AlfaDiagramObjectMarker(box.TopLeft, StandardDiagramObjectActions.MoveItemTopLeftCorner);
			}
			point = new AlfaDPoint(box.CenterX, box.Top);
			markers[num++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveItemTopBorder);
			if (NodeShape.BoxNormal)
			{
				markers[num++] = new AlfaDiagramObjectMarker(box.TopRight, StandardDiagramObjectActions.MoveItemTopRightCorner);
			}
			point = new AlfaDPoint(box.Left, box.CenterY);
			markers[num++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveItemLeftBorder);
			point = new AlfaDPoint(box.Right, box.CenterY);
			markers[num++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveItemRightBorder);
			if (NodeShape.BoxNormal)
			{
				markers[num++] = new AlfaDiagramObjectMarker(box.BottomLeft, StandardDiagramObjectActions.MoveItemBottomLeftCorner);
			}
			point = new AlfaDPoint(box.CenterX, box.Bottom);
			markers[num++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveItemBottomBorder);
			if (NodeShape.BoxNormal)
			{
				markers[num++] = new AlfaDiagramObjectMarker(box.BottomRight, StandardDiagramObjectActions.MoveItemBottomRightCorner);
			}
			markersNumber = num;
		}

		/// <summary>
		/// Returns the whole ten-slot array. Entries from markersNumber onward are null.
		/// </summary>
		public AlfaDiagramObjectMarker[] GetNodeMarkersForGdiOp()
		{
			CreateMarkers();
			return markers;
		}

		public override void UpdateRectangles(AlfaDRectArray rects)
		{
			if (Initialized)
			{
				base.UpdateRectangles(rects);
			}
		}

		/// <summary>
		/// Every path returns true. If the base call does not handle it, the order is: a
		/// placeholder copies semObj's OriginalContent; PlainText shows owner-translated text,
		/// leaving the shape unchanged when the content is empty; other types are evaluated only
		/// when the owner allows property rescans. Each actual change adds an undo command when the
		/// owner tracks user item properties.
		/// </summary>
		public override bool CalculateShape(AlfaDiagramObject semObj, AlfaDiagramObjectShape shapeCopy)
		{
			if (base.CalculateShape(semObj, shapeCopy))
			{
				return true;
			}
			AlfaDiagramNodeShape obj = (AlfaDiagramNodeShape)shapeCopy;
			if (NodeShape.BoxContentPlaceholder && (object)semObj is AlfaDiagramNodeBase alfaDiagramNodeBase)
			{
				if (obj.Text != alfaDiagramNodeBase.OriginalContent)
				{
					obj.Text = alfaDiagramNodeBase.OriginalContent;
					if (semObj.Owner != null && semObj.Owner.TrackUserItemProperties)
					{
						AlfaDiagramCommandUserItemProperty command = new AlfaDiagramCommandUserItemProperty(semObj.Owner, semObj, "Placeholder");
						semObj.Owner.UndoManager.AddCommand(command);
					}
				}
				return true;
			}
			if (contentType == AlfaDiagramObjectContentType.PlainText)
			{
				if (originalContent != "")
				{
					// Translation goes through this node's owner, while change tracking goes
					// through semObj's owner.
					string text = owner.TranslateMM(originalContent);
					if (obj.Text != text)
					{
						obj.Text = text;
						if (semObj.Owner != null && semObj.Owner.TrackUserItemProperties)
						{
							AlfaDiagramCommandUserItemProperty command2 = new AlfaDiagramCommandUserItemProperty(semObj.Owner, semObj, "Text");
							semObj.Owner.UndoManager.AddCommand(command2);
						}
					}
				}
				return true;
			}
			if (semObj.Owner.ObjectRescanProperties)
			{
				switch (contentType)
				{
				case AlfaDiagramObjectContentType.ConditionalText:
					// Shows originalContent when the owner reports that the value named by
					// contentControlInfo is defined for semObj's reference, and otherwise empties
					// the text.
					if (semObj.Owner.IsValueDefined(semObj.ObjRef, contentControlInfo))
					{
						if (obj.Text != originalContent)
						{
							obj.Text = originalContent;
							// When the shape has a design name, the new text is also stored as
							// item data on semObj under that name.
							if (!Utilities.StringExtensions.IsEmptyOrNull(obj.DesignName))
							{
								semObj.AddItemData(obj.DesignName, obj.Text);
							}
							if (semObj.Owner != null && semObj.Owner.TrackUserItemProperties)
							{
								AlfaDiagramCommandUserItemProperty command3 = new AlfaDiagramCommandUserItemProperty(semObj.Owner, semObj, "Text");
								semObj.Owner.UndoManager.AddCommand(command3);
							}
						}
					}
					else if (obj.Text != "")
					{
						obj.Text = "";
						if (!Utilities.StringExtensions.IsEmptyOrNull(obj.DesignName))
						{
							semObj.AddItemData(obj.DesignName, obj.Text);
						}
						if (semObj.Owner != null && semObj.Owner.TrackUserItemProperties)
						{
							AlfaDiagramCommandUserItemProperty command4 = new AlfaDiagramCommandUserItemProperty(semObj.Owner, semObj, "Text");
							semObj.Owner.UndoManager.AddCommand(command4);
						}
					}
					break;
				case AlfaDiagramObjectContentType.PropertyValue:
					if (semObj.Owner.ObjectRescanProperties)
					{
						string valueString = semObj.Owner.GetValueString(semObj.ObjRef, contentControlInfo);
						if (obj.Text != valueString)
						{
							obj.Text = valueString;
							if (!Utilities.StringExtensions.IsEmptyOrNull(obj.DesignName))
							{
								semObj.AddItemData(obj.DesignName, obj.Text);
							}
							if (semObj.Owner != null && semObj.Owner.TrackUserItemProperties)
							{
								AlfaDiagramCommandUserItemProperty command5 = new AlfaDiagramCommandUserItemProperty(semObj.Owner, semObj, "Text");
								semObj.Owner.UndoManager.AddCommand(command5);
							}
						}
					}
					break;
				}
				// For computed content types on an active item, the shape's active reference is
				// replaced only by a non-empty reference that differs from the current one.
				if (bActiveItem && contentType != AlfaDiagramObjectContentType.PlainText && contentType != AlfaDiagramObjectContentType.HandlerValue && contentType != AlfaDiagramObjectContentType.QueryValue)
				{
					AlfaReference valueReference = semObj.Owner.GetValueReference(semObj.ObjRef, contentControlInfo);
					if (valueReference != null && !valueReference.IsEmpty && !valueReference.Equals(obj.ActiveRef))
					{
						obj.ActiveRef = valueReference;
						if (semObj.Owner != null && semObj.Owner.TrackUserItemProperties)
						{
							AlfaDiagramCommandUserItemProperty command6 = new AlfaDiagramCommandUserItemProperty(semObj.Owner, semObj, "Activeref");
							semObj.Owner.UndoManager.AddCommand(command6);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Clears the shape text, then restores it only for plain content.
		/// </summary>
		public override void ResetTextContent()
		{
			NodeShape.Text = "";
			if (contentType == AlfaDiagramObjectContentType.PlainText)
			{
				NodeShape.Text = originalContent;
			}
		}

		/// <summary>
		/// At run time with a Source, a source diagram computes the shape and decides the
		/// NonEmptySource flag. Otherwise the text is cleared and, outside design mode, filled in
		/// this order: by the rescan method if the node has one, by the object image for a nonzero
		/// class id, or by converting plain original content.
		/// </summary>
		public override void Rescan()
		{
			if (owner != null && !owner.DesignMode && !string.IsNullOrEmpty(Source))
			{
				AlfaDiagram alfaDiagram = owner.FindSourceItem(Source);
				// The flag is cleared before the result is checked, so a source that cannot be
				// found leaves it false.
				SetStateFlags(AlfaDiagramObjectState.NonEmptySource, aValue: false);
				if (alfaDiagram != null)
				{
					SetStateFlags(AlfaDiagramObjectState.NonEmptySource, alfaDiagram.NonEmptySingleShapeContent());
					alfaDiagram.CalculateSingleShape(this, Shape);
				}
			}
			else
			{
				NodeShape.Text = "";
				if (owner != null && owner.DesignMode)
				{
					return;
				}
				if (HasMethodType(GetRescanMethodType()))
				{
					owner.ExecuteObjectMethod(this, GetRescanMethodType());
					return;
				}
				else if (objRef.ClassId != 0)
				{
					NodeShape.Text = GetObjectImage();
					return;
				}
				if (contentType == AlfaDiagramObjectContentType.PlainText)
				{
					NodeShape.Text = owner.ConvertNodeText(originalContent);
				}
			}
		}

		/// <summary>
		/// Writes the box back only when the minimum-size or grid adjustment changed it.
		/// </summary>
		public override void UpdateShapeBox()
		{
			AlfaDRect box = NodeShape.Box;
			AdjustShapeBox(ref box);
			if (NodeShape.Box != box)
			{
				NodeShape.Box = box;
			}
		}

		/// <summary>
		/// Pads the measured text size by 2 in width and 1 in height. For example, text measuring
		/// 30 by 8 gives a 32 by 9 box.
		/// </summary>
		public void SetBoxSize(string aContent)
		{
			AlfaDSize textSize = NodeShape.GetTextSize(NodeShape.TextAttr, aContent);
			textSize.Width++;
			textSize.Width++;
			textSize.Height++;
			NodeShape.SetBoxSize(textSize);
		}

		/// <summary>
		/// The wrap limit is the box width minus 2 for horizontal text, or the height minus 1 for
		/// vertical text. Any other orientation passes 0. The measured result is then padded back
		/// like SetBoxSize.
		/// </summary>
		public void UpdateBoxSizeForGivenWidth(string aContent)
		{
			double num = 0.0;
			TextOrientation orientation = NodeShape.TextAttr.Orientation;
			switch (orientation)
			{
			case TextOrientation.LeftToRight:
			case TextOrientation.RightToLeft:
				num = NodeShape.Box.Width;
				num -= 1.0;
				num -= 1.0;
				break;
			case TextOrientation.TopToBottom:
			case TextOrientation.BottomToTop:
				num = NodeShape.Box.Height;
				num -= 1.0;
				break;
			}
			AlfaDSize textSize = NodeShape.GetTextSize(NodeShape.TextAttr, aContent, num);
			textSize.Width++;
			textSize.Width++;
			textSize.Height++;
			NodeShape.SetBoxSize(textSize);
		}

		/// <summary>
		/// Enforces the 2 by 2 minimum before snapping, so the grid step works on a valid size.
		/// </summary>
		public void AdjustShapeBox(ref AlfaDRect box)
		{
			if (box.Width < 2.0)
			{
				box.Width = 2.0;
			}
			if (box.Height < 2.0)
			{
				box.Height = 2.0;
			}
			AdjustToGrid(ref box);
		}

		/// <summary>
		/// Keeps the size and moves the center to the middle of the grid cell that contains it,
		/// then rounds the corners. For example, with a 10 by 10 grid, a box at 3,4 sized 12 by 6
		/// has center 9,7 and becomes -1,2 to 11,8.
		/// </summary>
		public void AdjustToGrid(ref AlfaDRect aRect)
		{
			if (owner == null || !owner.Attributes.GridMode)
			{
				return;
			}
			double width = aRect.Width;
			double height = aRect.Height;
			int num = (int)Math.Floor((aRect.Left + width / 2.0) / owner.Attributes.GridX);
			int num2 = (int)Math.Floor((aRect.Top + height / 2.0) / owner.Attributes.GridY);
			AlfaDPoint center = new AlfaDPoint((double)num * owner.Attributes.GridX + owner.Attributes.GridX / 2.0, (double)num2 * owner.Attributes.GridY + owner.Attributes.GridY / 2.0);
			AlfaDPoint topLeft = new AlfaDPoint(center.X - width / 2.0, center.Y - height / 2.0);
			topLeft.Round();
			AlfaDPoint bottomRight = new AlfaDPoint(center.X + width / 2.0, center.Y + height / 2.0);
			bottomRight.Round();
			aRect.Left = topLeft.X;
			aRect.Right = bottomRight.X;
			aRect.Top = topLeft.Y;
			aRect.Bottom = bottomRight.Y;
		}

		/// <summary>
		/// Always goes through an undoable position command, even when the rectangle equals the
		/// current box.
		/// </summary>
		public override void SetShapeProportionalPosition(AlfaDRect rc, bool bMaximize)
		{
			AlfaDiagramCommandNodePosition command = new AlfaDiagramCommandNodePosition(owner, this, rc);
			owner.UndoManager.AddCommand(command);
			command.Execute();
		}

		/// <summary>
		/// Does nothing when the box is unchanged. Otherwise it either moves attached text boxes
		/// with the node, or recomputes their tie positions so they keep their places.
		/// </summary>
		public override void SetPosition(AlfaDRect rect, bool bMoveAttachment)
		{
			if (NodeShape.Box != rect)
			{
				AlfaDiagramCommandNodePosition command = new AlfaDiagramCommandNodePosition(owner, this, rect);
				owner.UndoManager.AddCommand(command);
				command.Execute();
				if (bMoveAttachment)
				{
					MoveTextBoxes(-1);
				}
				else
				{
					SetTextBoxTiePositions(-1, aNegative: true);
				}
			}
		}

		/// <summary>
		/// Text boxes with tie position -1 are not tied and stay put. Others move by the distance
		/// from their rounded center to the tie point, with update rectangles added before and
		/// after the move. bAddCommand selects MoveAll instead of Shift.
		/// </summary>
		public override void MoveAttachedTextBox(AlfaDiagramTextBox tb, int tiePosRange, bool bAddCommand = true)
		{
			if (tb.TieInfo.Position == -1)
			{
				return;
			}
			AlfaDPoint tiePoint = NodeShape.GetTiePoint(tb.TieInfo);
			AlfaDPoint center = tb.Box.Center;
			center.Round();
			AlfaDSize offset = tiePoint - center;
			if (offset.Width != 0.0 || offset.Height != 0.0)
			{
				AddBackUpdateRectangles(tb);
				if (bAddCommand)
				{
					tb.MoveAll(ref offset);
				}
				else
				{
					tb.Shift(ref offset);
				}
				tb.Modified = true;
				AddBackUpdateRectangles(tb);
			}
		}

		/// <summary>
		/// Derives a new tie position from the text box's current rounded center. The command
		/// always executes and is registered for undo only when bAddCommand is set.
		/// </summary>
		public override void SetTextBoxTiePosition(AlfaDiagramTextBox tb, int tiePosRange, bool bAddCommand)
		{
			if (tb.TieInfo.Position != -1)
			{
				AlfaDPoint center = tb.Box.Center;
				center.Round();
				AlfaDiagramTiePosition tiePosition = new AlfaDiagramTiePosition();
				NodeShape.SetTiePosition(tiePosition, center);
				AlfaDiagramCommandTextBoxTieInfo alfaDiagramCommandTextBoxTieInfo = new AlfaDiagramCommandTextBoxTieInfo(Owner, tb, tiePosition);
				alfaDiagramCommandTextBoxTieInfo.Execute();
				if (bAddCommand)
				{
					owner.UndoManager.AddCommand(alfaDiagramCommandTextBoxTieInfo);
				}
			}
		}

		/// <summary>
		/// Left, Top, Right and Bottom map to angles 0, π/2, π and 3π/2 radians. The distance is
		/// half the text box extent along that axis plus 1, so a Left box 25 wide gets 13. Any
		/// other position keeps angle 0 and the default distance.
		/// </summary>
		public AlfaDiagramTiePosition GetTiePositionInfo(DiagramObjectDecoration aDecor, AlfaDSize tbSize)
		{
			AlfaDiagramTiePosition alfaDiagramTiePosition = new AlfaDiagramTiePosition();
			alfaDiagramTiePosition.Angle = 0.0;
			alfaDiagramTiePosition.OrtoDistance = 5.0;
			switch (aDecor.Position)
			{
			case AlfaDecorationPosition.Left:
				alfaDiagramTiePosition.Angle = 0.0;
				alfaDiagramTiePosition.Distance = (int)(tbSize.Width / 2.0) + 1;
				break;
			case AlfaDecorationPosition.Top:
				alfaDiagramTiePosition.Angle = 1.5707963267948966;
				alfaDiagramTiePosition.Distance = (int)(tbSize.Height / 2.0) + 1;
				break;
			case AlfaDecorationPosition.Right:
				alfaDiagramTiePosition.Angle = 3.141592653589793;
				alfaDiagramTiePosition.Distance = (int)(tbSize.Width / 2.0) + 1;
				break;
			case AlfaDecorationPosition.Bottom:
				alfaDiagramTiePosition.Angle = 4.71238898038469;
				alfaDiagramTiePosition.Distance = (int)(tbSize.Height / 2.0) + 1;
				break;
			}
			return alfaDiagramTiePosition;
		}

		/// <summary>
		/// Creates the decoration array on first use.
		/// </summary>
		public void SetDecoration(DiagramObjectDecoration aDec)
		{
			decorations ??= new DiagramObjectDecorationArray();
			decorations.SetDecoration(aDec);
		}

		public bool HasDecorations()
		{
			if (decorations != null)
			{
				return decorations.Count > 0;
			}
			return false;
		}
	}
}
