/*
 * Models a diagram node whose appearance is built from a toolbox diagram, found through the owner
 * by the pair groupName/itemName. When the group name equals RectangleNodeImage's group, the item
 * counts as a plain rectangle and falls back to base drawing, descriptors and rescanning. The two
 * names are the central state: the constructors, the source setters, XML reading and buffer
 * reading set them, and FindToolboxDiagram reads them, which most members call. Rescan rebuilds
 * the container shape from that diagram, using bSourceChanged to decide whether old shapes are
 * discarded. The Set* methods change one named sub-object of the container shape, record an undo
 * command when the owner tracks user-item properties, and return whether anything changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using QuanoLix.Utilities;

namespace QuanoLix;

/// <summary>
/// The shape is an AlfaDiagramContainerShape because CreateShape returns one, and the
/// ContainerShape property relies on that cast.
/// </summary>
public class AlfaDiagramUserItem : AlfaDiagramRectObj
{
    /// <summary>
    /// Each read builds a new action object.
    /// </summary>
    public static AlfaDiagramObjectCreateAction CreateAction =>
        new("Resources.UserItem.bmp", "Resources.UserItem.cur", "User Item");

    public static string Name => "User Item";
    public static string ShortName => "UI";

    /// <summary>
    /// Single shared instance. Its GroupName marks the standard rectangle case that IsStandard,
    /// ObjectSupported and the descriptor methods test for.
    /// </summary>
    public static readonly AlfaDiagramObjectImage RectangleNodeImage = new("Rectangle", "");

    /// <summary>
    /// Set only by the ItemSource setter when the source string really changes. Rescan reads it to
    /// discard old shapes and record undo, then clears it. Reset also clears it. DesignItemSource,
    /// SetDefSource and the GroupName/ItemName setters leave it untouched.
    /// </summary>
    private bool bSourceChanged;
    /// <summary>
    /// Empty by default. WriteXmlAttributes skips both names while they are empty.
    /// </summary>
    private string groupName = "";
    private string itemName = "";

    /// <summary>
    /// Compares with AlfaDiagramObjectImage's == operator against the shared instance.
    /// ToStandardImage can map other images with the same group onto that instance first.
    /// </summary>
    public static bool IsStandard(AlfaDiagramObjectImage anImage)
    {
        if (anImage == RectangleNodeImage)
            return true;
        return false;
    }

    public static bool IsStandard(string groupName)
    {
        if (groupName == RectangleNodeImage.GroupName)
            return true;
        return false;
    }

    /// <summary>
    /// Maps any image whose group matches the rectangle group to the shared RectangleNodeImage, so
    /// later IsStandard(image) checks see the same object. Other images are returned unchanged.
    /// </summary>
    public static AlfaDiagramObjectImage ToStandardImage(AlfaDiagramObjectImage anImage)
    {
        if (anImage.GroupName == RectangleNodeImage.GroupName)
            return RectangleNodeImage;
        return anImage;
    }

    public static bool ObjectSupported(string objName)
    {
        return objName == RectangleNodeImage.GroupName;
    }

    /// <summary>
    /// Adds exactly one entry, the rectangle image.
    /// </summary>
    public static void GetStandardImages(ArrayList array)
    {
        array.Add(RectangleNodeImage);
    }

    /// <summary>
    /// Starts with empty names. EditableContent is off here; Rescan may turn it on later when the
    /// built shape has a content placeholder.
    /// </summary>
    public AlfaDiagramUserItem()
    {
        SetStateFlags(AlfaDiagramObjectState.EditableContent, false);
        SetStateFlags(AlfaDiagramObjectState.Semantic, true);
    }

    public AlfaDiagramUserItem(string aGroupName, string anItemName)
    {
        groupName = aGroupName;
        itemName = anItemName;
        SetStateFlags(AlfaDiagramObjectState.EditableContent, false);
        SetStateFlags(AlfaDiagramObjectState.Semantic, true);
    }

    public override string ObjectName => Name;
    public override string ObjectNameShort => ShortName;
    public override string Source
    {
        get => ItemSource;
        set => ItemSource = value;
    }

    /// <summary>
    /// The getter rebuilds the string from the two names on every read. The setter parses and
    /// raises bSourceChanged only when the new string differs, so assigning the current value does
    /// not force a shape rebuild.
    /// </summary>
    public string ItemSource
    {
        get => GetItemSource();
        set
        {
            if (GetItemSource() != value)
            {
                SetItemSource(value);
                bSourceChanged = true;
            }
        }
    }

    /// <summary>
    /// Pairs the raw source string with display text. The display uses the toolbox diagram's
    /// DisplayName only when a diagram is found and that name is non-empty. The setter casts
    /// value.Object to string and does not raise bSourceChanged.
    /// </summary>
    public AlfaToString DesignItemSource
    {
        get
        {
            var srcStr = GetItemSource();
            var dispStr = srcStr;
            var diagram = FindToolboxDiagram();
            if (diagram != null && diagram.DisplayName != "") dispStr = diagram.DisplayName;

            return new AlfaToString(srcStr, dispStr);
        }
        set => SetItemSource((string)value.Object);
    }

    /// <summary>
    /// Stays null until the first AddItemData call. SetText and the icon setters fill it, keyed by
    /// sub-object name.
    /// </summary>
    public Dictionary<string, object> ItemData { get; set; }

    public override string GetDesignNamePrefix()
    {
        return "UserItem";
    }

    /// <summary>
    /// For the standard rectangle group, the source is just the group name. Otherwise
    /// AlfaDiagramSource combines both names.
    /// </summary>
    protected override string GetItemSource()
    {
        if (IsStandard(groupName))
            return groupName;
        return AlfaDiagramSource.GetSourceString(groupName, itemName);
    }

    /// <summary>
    /// Writes both fields through ref parameters, so parsing may overwrite groupName and itemName
    /// together.
    /// </summary>
    protected override void SetItemSource(string anItemSource)
    {
        AlfaDiagramSource.ParseItemSourceString(anItemSource, ref groupName, ref itemName);
    }

    /// <summary>
    /// Prefers the description's Source and falls back to its first image. If neither exists, the
    /// names stay as they are.
    /// </summary>
    public void SetDefSource(AlfaNodeDescription aNodeDef)
    {
        var Source = aNodeDef.Source;
        if (Source == null && aNodeDef.Images.Count > 0)
            Source = aNodeDef.Images[0];
        if (Source != null)
            SetItemSource(Source.ItemSource);
    }

    /// <summary>
    /// A found toolbox diagram wins even when its DisplayName is empty, unlike DesignItemSource.
    /// Otherwise the order is item name, then group name, then ObjectName. Example: group "G" with
    /// an empty item name gives "G".
    /// </summary>
    public override string DisplayName
    {
        get
        {
            var diagram = FindToolboxDiagram();
            if (diagram != null) return diagram.DisplayName;
            var displayName = itemName;
            if (string.IsNullOrEmpty(displayName)) displayName = groupName;
            if (string.IsNullOrEmpty(displayName)) displayName = ObjectName;
            return displayName;
        }
    }

    /// <summary>
    /// Direct field access, with no parsing and no change flag.
    /// </summary>
    public string GroupName
    {
        get => groupName;
        set => groupName = value;
    }

    public string ItemName
    {
        get => itemName;
        set => itemName = value;
    }
    
    public AlfaDSize OriginalSize => ContainerShape.OriginalSize;

    public bool VisibleBackgroundShape
    {
        get => ContainerShape.VisibleBackgroundShape;
        set => ContainerShape.VisibleBackgroundShape = value;
    }

    /// <summary>
    /// A subclass whose CreateShape returns another shape type would make this cast throw.
    /// </summary>
    protected AlfaDiagramContainerShape ContainerShape => (AlfaDiagramContainerShape)shape;

    /// <summary>
    /// Set by ResolveCrossReferences. RemoveCascade uses it to find items nested inside this one.
    /// </summary>
    public AlfaDiagramUserItem NodeInNodeContainingUserItem { get; set; }
    public List<AlfaDiagramObjectShape> DynObjects => ContainerShape.DynObjects;

    public bool HasCustomContent => ContainerShape.CustomContent;
    /// <summary>
    /// Both defaults count as "unset": WriteXmlAttributes skips them and ReadXmlAttributes leaves
    /// them when the attribute is absent.
    /// </summary>
    public string NodeInNodeChildItemsAreaName { get; set; } = string.Empty;
    public AlfaDSize NodeInNodeMaximalContainerNodeSize { get; set; } = AlfaDSize.Empty;

    protected override AlfaDiagramObjectShape CreateShape()
    {
        return new AlfaDiagramContainerShape();
    }

    /// <summary>
    /// Three outcomes. The rectangle group gets the rectangle descriptor. A found diagram with a
    /// hidden background shape gets the empty string. Every other case, including no diagram found,
    /// gets the user-item descriptor.
    /// </summary>
    public override string GetObjectDescriptor()
    {
        if (groupName == RectangleNodeImage.GroupName)
            return GetDescriptorTypeString("AlfaDiagramRectangleDescriptor");
        var diagram = FindToolboxDiagram();
        if (diagram != null && !diagram.VisibleBackgroundShape) return "";
        return GetDescriptorTypeString("AlfaDiagramUserItemDescriptor");
    }

    /// <summary>
    /// Same three-way choice as GetObjectDescriptor, but with design descriptor names.
    /// </summary>
    public override string GetDesignObjectDescriptor()
    {
        if (groupName == RectangleNodeImage.GroupName)
            return GetDesignDescriptorTypeString("AlfaDesignDiagramRectangleDescriptor");
        var diagram = FindToolboxDiagram();
        if (diagram != null && !diagram.VisibleBackgroundShape) return "";
        return GetDesignDescriptorTypeString("AlfaDesignDiagramUserItemDescriptor");
    }

    /// <summary>
    /// Uses the toolbox diagram's FormatSize when a diagram is found, otherwise the base default.
    /// </summary>
    public override AlfaDSize GetDefaultSize()
    {
        var diagram = FindToolboxDiagram();
        if (diagram != null) return new AlfaDSize(diagram.FormatSize);
        return base.GetDefaultSize();
    }

    /// <summary>
    /// Runs base.Reset first, then empties shapes, the change flag and both names.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        ContainerShape.Shapes.Clear();
        bSourceChanged = false;
        groupName = "";
        itemName = "";
    }

    /// <summary>
    /// Every attribute is optional, and an absent one leaves the current value. Enum.Parse throws
    /// on an unknown name and XmlConvert throws on malformed numbers. The maximal size is stored as
    /// "width$height": "120$80" becomes 120 by 80, and a value without '$' makes split[1] throw.
    /// </summary>
    protected override void ReadXmlAttributes(XmlReader reader)
    {
        base.ReadXmlAttributes(reader);
        var attrVal = reader.GetAttribute("GroupName");
        if (attrVal != null)
            groupName = attrVal;
        attrVal = reader.GetAttribute("ItemName");
        if (attrVal != null)
            itemName = attrVal;
        attrVal = reader.GetAttribute("NodeInNodeResizing");
        if (attrVal != null)
            NodeInNodeResizing =
                (AlfaDiagramNodeInNodeResizeModel)Enum.Parse(typeof(AlfaDiagramNodeInNodeResizeModel), attrVal);
        attrVal = reader.GetAttribute("NodeInNodeMinimalChildNodeSize");
        if (attrVal != null)
            NodeInNodeMinimalChildNodeSize = XmlConvert.ToInt32(attrVal);
        attrVal = reader.GetAttribute("NodeInNodeMaximalNumberOfChildNodes");
        if (attrVal != null)
            NodeInNodeMaximalNumberOfChildNodes = XmlConvert.ToInt32(attrVal);
        attrVal = reader.GetAttribute("NodeInNodeChildNodePadding");
        if (attrVal != null)
            NodeInNodeChildNodePadding = XmlConvert.ToInt32(attrVal);
        attrVal = reader.GetAttribute("NodeInNodeChildItemsAreaName");
        if (attrVal != null)
            NodeInNodeChildItemsAreaName = attrVal;
        attrVal = reader.GetAttribute("NodeInNodeMaximalContainerNodeSize");
        if (attrVal != null)
        {
            var split = attrVal.Split('$');
            NodeInNodeMaximalContainerNodeSize = new AlfaDSize(
                XmlConvert.ToDouble(split[0]),
                XmlConvert.ToDouble(split[1])
            );
        }
    }

    /// <summary>
    /// Writes only non-default values (non-empty names, non-zero numbers and enum, non-Empty size),
    /// so the reader keeps its defaults for omitted ones. The size is written with XmlConvert and
    /// joined by '$', matching the format ReadXmlAttributes splits.
    /// </summary>
    protected override void WriteXmlAttributes(AlfaXmlWriter writer)
    {
        base.WriteXmlAttributes(writer);
        if (groupName != "") writer.WriteAttributeString("GroupName", groupName);
        if (itemName != "") writer.WriteAttributeString("ItemName", itemName);
        if (NodeInNodeResizing != 0)
            writer.WriteAttributeString("NodeInNodeResizing", NodeInNodeResizing.ToString());
        if (NodeInNodeMinimalChildNodeSize != 0)
            writer.WriteAttributeString("NodeInNodeMinimalChildNodeSize",
                XmlConvert.ToString(NodeInNodeMinimalChildNodeSize));
        if (NodeInNodeMaximalNumberOfChildNodes != 0)
            writer.WriteAttributeString("NodeInNodeMaximalNumberOfChildNodes",
                XmlConvert.ToString(NodeInNodeMaximalNumberOfChildNodes));
        if (NodeInNodeChildNodePadding != 0)
            writer.WriteAttributeString("NodeInNodeChildNodePadding",
                XmlConvert.ToString(NodeInNodeChildNodePadding));
        if (NodeInNodeChildItemsAreaName.HasContent())
            writer.WriteAttributeString("NodeInNodeChildItemsAreaName", NodeInNodeChildItemsAreaName);
        if (NodeInNodeMaximalContainerNodeSize != AlfaDSize.Empty)
            writer.WriteAttributeString("NodeInNodeMaximalContainerNodeSize",
                XmlConvert.ToString(NodeInNodeMaximalContainerNodeSize.Width) + "$" +
                XmlConvert.ToString(NodeInNodeMaximalContainerNodeSize.Height));
    }

    /// <summary>
    /// After the base data this writes the int 500, then the group name, then the item name.
    /// GetFromBuffer must read them in that order. The node-in-node settings are not part of the
    /// buffer.
    /// </summary>
    public override void PutIntoBuffer(AlfaBuffer buffer)
    {
        base.PutIntoBuffer(buffer);
        const int aVersion = 500;
        buffer.Put(aVersion);
        buffer.Put(groupName);
        buffer.Put(itemName);
    }

    /// <summary>
    /// Reads and discards the leading int, then restores both names in write order.
    /// </summary>
    public override void GetFromBuffer(AlfaBuffer buffer)
    {
        base.GetFromBuffer(buffer);
        buffer.GetInt();
        groupName = buffer.GetString();
        itemName = buffer.GetString();
    }

    /// <summary>
    /// Does nothing without crossRefInfo or an owner. The owner lookup result becomes null through
    /// the `as` cast when it is not a user item.
    /// </summary>
    public override void ResolveCrossReferences()
    {
        base.ResolveCrossReferences();
        if (crossRefInfo == null) return;
        if (owner == null) return;
        NodeInNodeContainingUserItem =
            owner.FindClipboardObject(crossRefInfo.InNodeModeContainer) as AlfaDiagramUserItem;
    }

    /// <summary>
    /// Returns null with no owner and for the rectangle group. Otherwise the owner looks the item
    /// up again on each call, and many members call this repeatedly.
    /// </summary>
    public AlfaDiagram FindToolboxDiagram()
    {
        if (owner == null) return null;
        if (IsStandard(groupName)) return null;
        return owner.FindToolboxItem(groupName, itemName);
    }

    /// <summary>
    /// False only when a diagram is found and it is not resizable. Standard items and unresolved
    /// items count as resizable.
    /// </summary>
    public bool IsResizableItem()
    {
        var diag = FindToolboxDiagram();
        if (diag != null)
            if (!diag.ResizableItem)
                return false;
        return true;
    }

    /// <summary>
    /// Each guard returns silently. Non-standard items copy the current state onto the shape before
    /// drawing it, then draw the navigation element only when that flag is set.
    /// </summary>
    public override void Draw()
    {
        if (!Initialized) return;
        if (owner == null) return;
        if (!Visible) return;
        if (!owner.OnDrawing(this)) return;

        if (IsStandard(groupName))
        {
            base.Draw();
        }
        else
        {
            shape.State = state;
            shape.Draw();
            if (CheckStateFlags(AlfaDiagramObjectState.HasNavigationElement))
                NodeShape.DrawNavigationElement();
        }
    }

    /// <summary>
    /// For a non-standard item, creation fails before base.EndCreate if no toolbox diagram is
    /// found. A box under 2 in both dimensions, such as 0 by 0 from a click, takes the diagram's
    /// FormatSize. If only one dimension is small, it is raised to 2: 100 by 1 becomes 100 by 2.
    /// The result is assigned back to NodeShape.Box.
    /// </summary>
    public override bool EndCreate()
    {
        if (!IsStandard(groupName))
        {
            var diag = FindToolboxDiagram();
            if (diag == null)
                return false;
            var box = NodeShape.Box;
            if (box.Width < 2.0 && box.Height < 2.0)
            {
                box.Width = diag.FormatSize.Width;
                box.Height = diag.FormatSize.Height;
            }
            else
            {
                if (box.Width < 2.0)
                    box.Width = 2.0;
                if (box.Height < 2.0)
                    box.Height = 2.0;
            }

            NodeShape.Box = box;
        }

        if (!base.EndCreate()) return false;
        return true;
    }

    /// <summary>
    /// Clears slots 0 to 9, then fills markers in order and stores the count. The four border
    /// midpoints always appear. The four corners appear only when the box is normal or the
    /// background is hidden. The round-point marker appears only for a rounded box with a visible
    /// background. A rounded, visible, non-normal box therefore gets 5 markers.
    /// </summary>
    public override void CreateMarkers()
    {
        Array.Clear(markers, 0, 10);
        var mi = 0;
        var dp = AlfaDPoint.Empty;
        var bx = NodeShape.Box;
        if (NodeShape.BoxRounded && VisibleBackgroundShape)
        {
            // Half the round size, capped at half the width and half the height, then truncated to
            // int. Example: RoundSize 20 on a 100 by 30 box gives min(10, 50, 15) = 10. A 12-wide
            // box gives 6.
            var dr = Math.Min(NodeShape.RoundSize / 2.0, Math.Min(bx.Width / 2.0, bx.Height / 2.0));
            dp = new AlfaDPoint(bx.Left + (int)dr, bx.Top);
            markers[mi++] = new AlfaDiagramObjectMarker(dp, StandardDiagramObjectActions.MoveRoundPoint);
        }

        if (NodeShape.BoxNormal || !VisibleBackgroundShape)
            markers[mi++] = new AlfaDiagramObjectMarker(bx.TopLeft, StandardDiagramObjectActions.MoveItemTopLeftCorner);
        dp = new AlfaDPoint(bx.CenterX, bx.Top);
        markers[mi++] = new AlfaDiagramObjectMarker(dp, StandardDiagramObjectActions.MoveItemTopBorder);
        if (NodeShape.BoxNormal || !VisibleBackgroundShape)
            markers[mi++] = new AlfaDiagramObjectMarker(bx.TopRight, StandardDiagramObjectActions.MoveItemTopRightCorner);
        dp = new AlfaDPoint(bx.Left, bx.CenterY);
        markers[mi++] = new AlfaDiagramObjectMarker(dp, StandardDiagramObjectActions.MoveItemLeftBorder);
        dp = new AlfaDPoint(bx.Right, bx.CenterY);
        markers[mi++] = new AlfaDiagramObjectMarker(dp, StandardDiagramObjectActions.MoveItemRightBorder);
        if (NodeShape.BoxNormal || !VisibleBackgroundShape)
            markers[mi++] =
                new AlfaDiagramObjectMarker(bx.BottomLeft, StandardDiagramObjectActions.MoveItemBottomLeftCorner);
        dp = new AlfaDPoint(bx.CenterX, bx.Bottom);
        markers[mi++] = new AlfaDiagramObjectMarker(dp, StandardDiagramObjectActions.MoveItemBottomBorder);
        if (NodeShape.BoxNormal || !VisibleBackgroundShape)
            markers[mi++] =
                new AlfaDiagramObjectMarker(bx.BottomRight, StandardDiagramObjectActions.MoveItemBottomRightCorner);
        markersNumber = mi;
    }

    /// <summary>
    /// These node-in-node settings default to zero and round-trip only through the XML attributes.
    /// </summary>
    public AlfaDiagramNodeInNodeResizeModel NodeInNodeResizing { get; set; }
    public int NodeInNodeMinimalChildNodeSize { get; set; }
    public int NodeInNodeMaximalNumberOfChildNodes { get; set; }
    public int NodeInNodeChildNodePadding { get; set; }

    /// <summary>
    /// Snapshots the nested items with ToArray before base.RemoveCascade runs, so the list is fixed
    /// before this item is removed. Each nested item then cascades its own removal. With no owner
    /// the list is empty.
    /// </summary>
    public override void RemoveCascade()
    {
        var items = owner?.Objects.OfType<AlfaDiagramUserItem>()
                        .Where(dui => dui.NodeInNodeContainingUserItem == this)
                        .ToArray()
                    ?? Array.Empty<AlfaDiagramUserItem>();
        base.RemoveCascade();
        foreach (var dui in items) dui.RemoveCascade();
    }

    /// <summary>
    /// Finds the area named by NodeInNodeChildItemsAreaName. It returns left, top, right-gap and
    /// bottom-gap insets, measuring the area box against the item's own Width and Height. Example:
    /// a 200 by 100 item with an area spanning 10,20 to 190,90 gives 10, 20, 10, 10. It returns
    /// null when the name is empty or not found.
    /// </summary>
    public AlfaDRect? GetChildNodesContainerInsets()
    {
        var childNodesArea = NodeInNodeChildItemsAreaName.HasContent()
            ? ContainerShape.FindByName(NodeInNodeChildItemsAreaName) as IAlfaDiagramNodeBase
            : null;
        if (childNodesArea == null)
            return null;

        var box = childNodesArea.Box;
        var ownerRect = Box;
        return AlfaDRect.FromLTRB(box.Left, box.Top, ownerRect.Width - box.Right, ownerRect.Height - box.Bottom);
    }

    /// <summary>
    /// Returns the area's box itself, or null when the name is empty or no such object exists.
    /// </summary>
    public AlfaDRect? GetChildNodesContainerRect()
    {
        var childNodesArea = NodeInNodeChildItemsAreaName.HasContent()
            ? ContainerShape.FindByName(NodeInNodeChildItemsAreaName) as IAlfaDiagramNodeBase
            : null;
        if (childNodesArea != null)
            return childNodesArea.Box;
        return null;
    }

    /// <summary>
    /// With a diagram, old shapes are cleared when the source changed or property tracking is off.
    /// With tracking on and an unchanged source, the existing shapes are kept and recalculated. The
    /// undo command is recorded before recalculation, and only when the source changed under
    /// tracking. EditableContent then follows whether a content placeholder exists. Without a
    /// diagram, the item falls back to the base shape with a visible background. Both paths clear
    /// bSourceChanged.
    /// </summary>
    public override void Rescan()
    {
        var diag = FindToolboxDiagram();
        if (diag != null)
        {
            if (bSourceChanged || owner == null || !owner.TrackUserItemProperties) ContainerShape.Shapes.Clear();
            if (bSourceChanged && owner != null && owner.TrackUserItemProperties)
            {
                var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "ContainerShape");
                owner.UndoManager.AddCommand(cmd);
            }

            diag.CalculateShape(this, ContainerShape);
            ContainerShape.State = state;
            ContainerShape.Enabled = bEnabled;
            ContainerShape.RecalculateLayoutContainer();
            SetStateFlags(AlfaDiagramObjectState.EditableContent, ContainerShape.HasContentPlaceholder());
        }
        else
        {
            ContainerShape.Shapes.Clear();
            ContainerShape.VisibleBackgroundShape = true;
            base.Rescan();
        }

        bSourceChanged = false;
    }

    /// <summary>
    /// True when the diagram says so; otherwise the base decides.
    /// </summary>
    public override bool HasCalculateableShape()
    {
        var diag = FindToolboxDiagram();
        if (diag != null)
            if (diag.HasCalculateableShape())
                return true;

        return base.HasCalculateableShape();
    }

    /// <summary>
    /// Always returns true, even when no diagram is found. shapeCopy must be an
    /// AlfaDiagramContainerShape, or the cast throws.
    /// </summary>
    public override bool CalculateShape(AlfaDiagramObject semObj, AlfaDiagramObjectShape shapeCopy)
    {
        var diag = FindToolboxDiagram();
        if (diag != null)
            diag.CalculateShape(semObj, (AlfaDiagramContainerShape)shapeCopy);
        return true;
    }

    /// <summary>
    /// The owner must be set, since its UndoManager is used directly. The command is added to the
    /// undo manager first, then executed.
    /// </summary>
    public override void SetShapeProportionalPosition(AlfaDRect rc, bool bMaximize)
    {
        var Pos = ContainerShape.GetProportionalPosition(rc, bMaximize);
        var posCmd = new AlfaDiagramCommandNodePosition(owner, this, Pos);
        owner.UndoManager.AddCommand(posCmd);
        posCmd.Execute();
    }

    /// <summary>
    /// Clears the shapes unconditionally, so without a diagram the container is left empty.
    /// </summary>
    public void CopyShape()
    {
        ContainerShape.Shapes.Clear();
        var diag = FindToolboxDiagram();
        if (diag != null)
        {
            diag.CopyShape(this, ContainerShape);
            ContainerShape.State = state;
            ContainerShape.Enabled = bEnabled;
            ContainerShape.RecalculateLayoutContainer();
        }
    }

    public void SetShapeAttributes(AlfaDiagramNodeShape aShape)
    {
        ContainerShape.SetShapeAttributes(aShape);
    }

    /// <summary>
    /// aVal must not be null because ToString is called on it. When the text is unchanged, the
    /// method returns false and MaxTextLines is not updated. After a change, it records undo under
    /// the "Text" key and stores the string in ItemData.
    /// </summary>
    public bool SetText(string aName, object aVal, int aMaxTextLines)
    {
        var node = ContainerShape.FindNodeBase(aName);
        if (node != null)
        {
            var s = aVal.ToString();
            if (s != node.Text)
            {
                node.Text = s;
                node.MaxTextLines = aMaxTextLines;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "Text");
                    owner.UndoManager.AddCommand(cmd);
                }

                AddItemData(aName, s);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Passes -1 as the line limit to the three-argument overload.
    /// </summary>
    public bool SetText(string aName, object aVal)
    {
        return SetText(aName, aVal, -1);
    }

    public IAlfaDiagramObject GetItem(string aName)
    {
        return ContainerShape.FindByName(aName);
    }

    /// <summary>
    /// Returns null both when the name is missing and when the object is not a node base.
    /// </summary>
    public IAlfaDiagramNodeBase GetNode(string aName)
    {
        var obj = ContainerShape.FindByName(aName);
        if (obj != null && obj is IAlfaDiagramNodeBase)
            return (IAlfaDiagramNodeBase)obj;
        return null;
    }

    /// <summary>
    /// Creates the dictionary on first use. A later value for the same name replaces the earlier
    /// one.
    /// </summary>
    public override void AddItemData(string aName, object anObj)
    {
        if (ItemData == null)
            ItemData = new Dictionary<string, object>();
        ItemData[aName] = anObj;
    }

    /// <summary>
    /// Needs an owner to resolve the image. An unchanged icon name returns false without reloading
    /// the image. ItemData receives the node itself for node shapes and only the image for other
    /// nodes.
    /// </summary>
    public bool SetIcon(string aName, string aIconName, bool bLarge)
    {
        var node = ContainerShape.FindNodeBase(aName);
        if (node != null && owner != null)
            if (node.ImageName != aIconName)
            {
                node.ImageName = aIconName;
                node.Image = owner.GetIconImage(aIconName, bLarge);
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "ImageName");
                    owner.UndoManager.AddCommand(cmd);
                }

                if (node is AlfaDiagramNodeShape)
                    AddItemData(aName, node);
                else
                    AddItemData(aName, node.Image);
                return true;
            }

        return false;
    }

    /// <summary>
    /// Same as SetIcon, except the image is resolved for this particular item through
    /// GetObjectIconImage.
    /// </summary>
    public bool SetObjectIcon(string aName, string aIconName, bool bLarge)
    {
        var node = ContainerShape.FindNodeBase(aName);
        if (node != null && owner != null)
            if (node.ImageName != aIconName)
            {
                node.ImageName = aIconName;
                node.Image = owner.GetObjectIconImage(this, aIconName, bLarge);
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "ImageName");
                    owner.UndoManager.AddCommand(cmd);
                }

                if (node is AlfaDiagramNodeShape)
                    AddItemData(aName, node);
                else
                    AddItemData(aName, node.Image);

                return true;
            }

        return false;
    }

    /// <summary>
    /// Always replaces the image with a static image built from anImage. It records no undo, adds
    /// no ItemData and needs no owner.
    /// </summary>
    public bool SetIcon(string aName, AlfaImage anImage)
    {
        var node = ContainerShape.FindNodeBase(aName);
        if (node == null)
            return false;
        node.ImageName = anImage.Name;
        node.Image = new NodeImage(NodeImage.ImageType.StaticImage, string.Empty);
        node.Image.SetFromAlfaImage(anImage);
        return true;
    }

    /// <summary>
    /// Looks up any named object, not only node bases. It changes the object, then records undo
    /// under the "Enabled" key.
    /// </summary>
    public bool SetEnabled(string aName, bool bEnabled)
    {
        var obj = ContainerShape.FindByName(aName);
        if (obj != null)
            if (obj.Enabled != bEnabled)
            {
                obj.Enabled = bEnabled;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "Enabled");
                    owner.UndoManager.AddCommand(cmd);
                }

                return true;
            }

        return false;
    }

    /// <summary>
    /// Compares with Equals, so an equal reference value counts as unchanged and returns false.
    /// </summary>
    public bool SetActiveRef(string aName, AlfaReference aRef)
    {
        var obj = ContainerShape.FindByName(aName);
        if (obj != null)
            if (!obj.ActiveRef.Equals(aRef))
            {
                obj.ActiveRef = aRef;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "ActiveRef");
                    owner.UndoManager.AddCommand(cmd);
                }

                return true;
            }

        return false;
    }

    /// <summary>
    /// Same pattern as SetEnabled, recording undo under the "Visible" key.
    /// </summary>
    public bool SetVisible(string aName, bool bVisible)
    {
        var obj = ContainerShape.FindByName(aName);
        if (obj != null)
            if (obj.Visible != bVisible)
            {
                obj.Visible = bVisible;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "Visible");
                    owner.UndoManager.AddCommand(cmd);
                }

                return true;
            }

        return false;
    }

    /// <summary>
    /// Same pattern, recording undo under the "Submit" key.
    /// </summary>
    public bool SetSubmit(string aName, bool bSubmit)
    {
        var obj = ContainerShape.FindByName(aName);
        if (obj != null)
            if (obj.Submit != bSubmit)
            {
                obj.Submit = bSubmit;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "Submit");
                    owner.UndoManager.AddCommand(cmd);
                }

                return true;
            }

        return false;
    }

    /// <summary>
    /// Works only on node bases. It records undo under the "Tooltip" key after a change.
    /// </summary>
    public bool SetToolTip(string aName, string aToolTip)
    {
        var node = ContainerShape.FindNodeBase(aName);
        if (node != null)
            if (node.ToolTip != aToolTip)
            {
                node.ToolTip = aToolTip;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "Tooltip");
                    owner.UndoManager.AddCommand(cmd);
                }

                return true;
            }

        return false;
    }

    /// <summary>
    /// Compares with the object != operator, which is reference inequality. An equal but separately
    /// boxed value therefore still counts as a change.
    /// </summary>
    public bool SetGenInfo(string aName, object aGenInfo)
    {
        var node = ContainerShape.FindNodeBase(aName);
        if (node != null)
            if (node.GenInfo != aGenInfo)
            {
                node.GenInfo = aGenInfo;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "GenInfo");
                    owner.UndoManager.AddCommand(cmd);
                }

                return true;
            }

        return false;
    }

    /// <summary>
    /// Changes the CssClass of the object's background brush definition and records undo under the
    /// "BackCSS" key.
    /// </summary>
    public bool SetBackgroundCssClass(string aName, string aCssClass)
    {
        var obj = ContainerShape.FindByName(aName);
        if (obj != null)
            if (obj.BackBrushDef.CssClass != aCssClass)
            {
                obj.BackBrushDef.CssClass = aCssClass;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "BackCSS");
                    owner.UndoManager.AddCommand(cmd);
                }

                return true;
            }

        return false;
    }

    /// <summary>
    /// Changes the pen attribute's CssClass and records undo under the "PenCSS" key.
    /// </summary>
    public bool SetPenCssClass(string aName, string aCssClass)
    {
        var obj = ContainerShape.FindByName(aName);
        if (obj != null)
            if (obj.PenAttr.CssClass != aCssClass)
            {
                obj.PenAttr.CssClass = aCssClass;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "PenCSS");
                    owner.UndoManager.AddCommand(cmd);
                }

                return true;
            }

        return false;
    }

    /// <summary>
    /// Changes the text attribute's CssClass and records undo under the "FontCSS" key.
    /// </summary>
    public bool SetFontCssClass(string aName, string aCssClass)
    {
        var obj = ContainerShape.FindByName(aName);
        if (obj != null)
            if (obj.TextAttr.CssClass != aCssClass)
            {
                obj.TextAttr.CssClass = aCssClass;
                if (owner != null && owner.TrackUserItemProperties)
                {
                    var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "FontCSS");
                    owner.UndoManager.AddCommand(cmd);
                }

                return true;
            }

        return false;
    }

    /// <summary>
    /// Copies the inherited originalContent into the content placeholder. It returns false when
    /// there is no placeholder or the text already matches.
    /// </summary>
    public bool SetContentPlaceholderText()
    {
        var cph = ContainerShape.FindContentPlaceholder();
        if (cph != null && cph.Text != originalContent)
        {
            cph.Text = originalContent;
            if (owner != null && owner.TrackUserItemProperties)
            {
                var cmd = new AlfaDiagramCommandUserItemProperty(owner, this, "ContentPlaceholder");
                owner.UndoManager.AddCommand(cmd);
            }

            return true;
        }

        return false;
    }
}
