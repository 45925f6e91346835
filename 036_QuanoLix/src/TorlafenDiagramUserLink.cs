/*
 * Implements a diagram link whose look and descriptor depend on a group/item name pair. Two
 * built-in groups, Generic Link and Relation, are handled locally. Any other pair is resolved
 * through owner.FindToolboxItem to a toolbox diagram flagged UserLink, and that diagram's user
 * link supplies shape attributes and possibly a rescan method that is invoked via reflection. The
 * pair is set from a source string, XML attributes or a buffer, and FindToolboxDiagram is re-run
 * on every query that needs the template, so changing the names immediately changes display name,
 * creation and shape calculation.
 */
using System;
using QuanoLix;
using System.Collections;
using System.Xml;

using System.Reflection;

namespace QuanoLix
{
    public class AlfaDiagramUserLink : AlfaDiagramGenericLink
    {
        /// <summary>
        /// These two shared instances are what IsStandard(image) compares against by reference, so
        /// images meant to count as standard must be these exact objects.
        /// </summary>
        public static readonly AlfaDiagramObjectImage GenericLinkImage = new AlfaDiagramObjectImage("Generic Link", "");
        public static readonly AlfaDiagramObjectImage RelationImage = new AlfaDiagramObjectImage("Relation", "");

        public static AlfaDiagramObjectCreateAction CreateAction
        {
            get
            {
                return new AlfaDiagramObjectCreateAction("Resources.UserLink.bmp", "Resources.UserLink.cur", "User Link");
            }
        }
        public static string Name
        {
            get
            {
                return "User Link";
            }
        }
        public static string ShortName
        {
            get
            {
                return "UL";
            }
        }

        /// <summary>
        /// Reference comparison: an image with a matching GroupName but a different instance gives
        /// false; pass it through ToStandardImage first to map it onto the shared instance.
        /// </summary>
        public static bool IsStandard(AlfaDiagramObjectImage anImage)
        {
            if (anImage == AlfaDiagramUserLink.RelationImage || anImage == AlfaDiagramUserLink.GenericLinkImage)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// String == compares by value, so this matches any group name equal to either built-in
        /// GroupName and gives the same answer as ObjectSupported.
        /// </summary>
        public static bool IsStandard(String groupName)
        {
            if (groupName == AlfaDiagramUserLink.RelationImage.GroupName || groupName == AlfaDiagramUserLink.GenericLinkImage.GroupName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Generic Link is tested before Relation; an image matching neither is returned unchanged,
        /// not null.
        /// </summary>
        public static AlfaDiagramObjectImage ToStandardImage(AlfaDiagramObjectImage anImage)
        {
            if (anImage.GroupName == AlfaDiagramUserLink.GenericLinkImage.GroupName)
            {
                return AlfaDiagramUserLink.GenericLinkImage;
            }
            else if (anImage.GroupName == AlfaDiagramUserLink.RelationImage.GroupName)
            {
                return AlfaDiagramUserLink.RelationImage;
            }
            return anImage;
        }

        public static bool ObjectSupported(String objName)
        {
            if (objName == GenericLinkImage.GroupName)
            {
                return true;
            }
            else if (objName == RelationImage.GroupName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends without clearing, so calling twice on the same list yields duplicates.
        /// </summary>
        public static void GetStandardImages(ArrayList array)
        {
            array.Add(AlfaDiagramUserLink.GenericLinkImage);
            array.Add(AlfaDiagramUserLink.RelationImage);
        }
        
        /// <summary>
        /// Empty string is the "unset" value: WriteXmlAttributes omits empty names and Reset
        /// restores both to empty.
        /// </summary>
        private String groupName = "";
        private String itemName = "";

        public AlfaDiagramUserLink()
        {
            SetStateFlags(AlfaDiagramObjectState.Semantic, true);
        }

        /// <summary>
        /// Names are stored as given; no check is made that they resolve to a toolbox item until
        /// EndCreate or a shape query.
        /// </summary>
        public AlfaDiagramUserLink(String aGroupName, String anItemName)
        {
            groupName = aGroupName;
            itemName = anItemName;
            SetStateFlags(AlfaDiagramObjectState.Semantic, true);
        }

        public override String ObjectName
        {
            get
            {
                return AlfaDiagramUserLink.Name;
            }
        }

        public override String ObjectNameShort
        {
            get
            {
                return AlfaDiagramUserLink.ShortName;
            }
        }

        /// <summary>
        /// Precedence is the toolbox diagram's name, then itemName, then groupName, then
        /// ObjectName. Example: group "G", item "" and no toolbox diagram found gives "G"; both
        /// empty gives "User Link".
        /// </summary>
        public override String DisplayName
        {
            get
            {
                AlfaDiagram diag = FindToolboxDiagram();
                if (diag != null)
                {
                    return diag.DisplayName;
                }
                String result = itemName;
                if (String.IsNullOrEmpty(result))
                {
                    result = groupName;
                }
                if (String.IsNullOrEmpty(result))
                {
                    result = ObjectName;
                }
                return result;
            }
        }

        public String GroupName
        {
            get
            {
                return groupName;
            }
            set
            {
                groupName = value;
            }
        }

        public String ItemName
        {
            get
            {
                return itemName;
            }
            set
            {
                itemName = value;
            }
        }

        /// <summary>
        /// Routes through LinkSource to the overridden GetItemSource/SetItemSource, so reading or
        /// assigning Source rebuilds or parses the group/item pair.
        /// </summary>
        public override String Source
        {
            get
            {
                return LinkSource;
            }
            set
            {
                LinkSource = value;
            }
        }

        public String LinkSource
        {
            get
            {
                return GetItemSource();
            }
            set
            {
                SetItemSource(value);
            }
        }

        /// <summary>
        /// Valid because CreateShape builds an AlfaDiagramUserLinkShape; if shape held any other
        /// type the cast would throw InvalidCastException.
        /// </summary>
        protected AlfaDiagramUserLinkShape UserLinkShape
        {
            get
            {
                return (AlfaDiagramUserLinkShape)shape;
            }
        }

        protected override AlfaDiagramObjectShape CreateShape()
        {
            return new AlfaDiagramUserLinkShape();
        }

        public Boolean VisibleBackgroundShape
        {
            get
            {
                return UserLinkShape.VisibleBackgroundShape;
            }

            set 
            {
                UserLinkShape.VisibleBackgroundShape = value;
            }
        }

        public override String GetDesignNamePrefix()
        {
            return "UserLink";
        }

        /// <summary>
        /// A standard group is returned as the bare group name; any other pair is combined by
        /// AlfaDiagramSource.GetSourceString.
        /// </summary>
        protected override String GetItemSource()
        {
            if (IsStandard(groupName))
            {
                return groupName;
            }
            return AlfaDiagramSource.GetSourceString(groupName, itemName);
        }

        /// <summary>
        /// Both fields are passed by ref, so parsing overwrites groupName and itemName directly.
        /// </summary>
        protected override void SetItemSource(String anItemSource)
        {
            AlfaDiagramSource.ParseItemSourceString(anItemSource, ref groupName, ref itemName);
        }

        /// <summary>
        /// Prefers the description's Source and falls back to its first image; with neither, the
        /// current names stay as they are.
        /// </summary>
        public void SetDefSource(AlfaConnectionDescription aConDef)
        {
            AlfaDiagramObjectImage src = aConDef.Source;
            if (src == null && aConDef.Images.Count > 0)
            {
                src = aConDef.Images[0];
            }
            if (src != null)
            {
                SetItemSource(src.ItemSource);
            }
        }

        /// <summary>
        /// Generic Link maps to the link descriptor, Relation to the plain object descriptor, and
        /// every other group to the user-link descriptor; GetDesignObjectDescriptor follows the
        /// same three-way split.
        /// </summary>
        public override String GetObjectDescriptor()
        {
            if (groupName == GenericLinkImage.GroupName)
            {
                return GetDescriptorTypeString("AlfaDiagramLinkDescriptor");
            }
            if (groupName == RelationImage.GroupName)
            {
                return GetDescriptorTypeString("AlfaDiagramObjectDescriptor");
            }
            return GetDescriptorTypeString("AlfaDiagramUserLinkDescriptor");
        }

        public override String GetDesignObjectDescriptor()
        {
            if (groupName == GenericLinkImage.GroupName)
            {
                return GetDesignDescriptorTypeString("AlfaDesignDiagramLinkDescriptor");
            }
            if (groupName == RelationImage.GroupName)
            {
                return GetDesignDescriptorTypeString("AlfaDesignDiagramObjectDescriptor");
            }
            return GetDesignDescriptorTypeString("AlfaDesignDiagramUserLinkDescriptor");
        }

        protected override void Reset()
        {
            base.Reset();
            groupName = "";
            itemName = "";
        }
        /// <summary>
        /// Arrow styles are cleared after the base read so any arrows loaded for a Relation link
        /// are overridden.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            if (IsStandard(groupName) && groupName == RelationImage.GroupName)
            {
                // является связкой типа Relation => убираем эффект у стрелок
                UserLinkShape.StartArrow.Style = AlfaLinkArrowStyle.None;
                UserLinkShape.EndArrow.Style = AlfaLinkArrowStyle.None;
            }
        }
        /// <summary>
        /// A missing attribute leaves the current value, so only a prior Reset guarantees absent
        /// names read back as empty.
        /// </summary>
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            base.ReadXmlAttributes(reader);
            String attr = reader.GetAttribute("GroupName");
            if (attr != null)
            {
                groupName = attr;
            }
            attr = reader.GetAttribute("ItemName");
            if (attr != null)
            {
                itemName = attr;
            }
        }
        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // Empty names are not written, which pairs with ReadXmlAttributes leaving the field
            // untouched when the attribute is absent.
            if (groupName != "")
            {
                writer.WriteAttributeString("GroupName", groupName);
            }
            if (itemName != "")
            {
                writer.WriteAttributeString("ItemName", itemName);
            }
        }

        public override void PutIntoBuffer(AlfaBuffer buffer)
        {
            base.PutIntoBuffer(buffer);

            // Written ahead of the names; GetFromBuffer reads and discards it, so the order int,
            // groupName, itemName must match on both sides.
            int version = 500;               // v5.00

            buffer.Put(version);

            buffer.Put(groupName);
            buffer.Put(itemName);
        }

        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            base.GetFromBuffer(buffer);

            buffer.GetInt();

            groupName = buffer.GetString();
            itemName = buffer.GetString();
        }

        /// <summary>
        /// Fails when state is null; a non-standard link also fails unless its toolbox diagram
        /// exists and has a user link. The base EndCreate runs only after these checks pass.
        /// </summary>
        public override bool EndCreate()
        {
            if (state == null)
            {
                return false;
            }
            if (!IsStandard(groupName))
            {
                AlfaDiagram toolboxDiag = FindToolboxDiagram();
                if (toolboxDiag == null)
                {
                    return false;
                }
                if (toolboxDiag.FindUserLink() == null)
                {
                    return false;
                }
            }
            if (!base.EndCreate())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the toolbox link's background shape and attributes; visibility is set last so the
        /// diagram's DefaultBackShapeVisibility is the final value, whatever SetShapeAttributes
        /// copied.
        /// </summary>
        public override void InitShape()
        {
            base.InitShape();

            AlfaDiagram diag = FindToolboxDiagram();
            if (diag != null)
            {
                AlfaDiagramLink toolLink = diag.FindUserLink();
                if (toolLink != null)
                {
                    AlfaDiagramLinkShape toolShape = (AlfaDiagramLinkShape)toolLink.Shape;
                    UserLinkShape.UpdateOriginalBackShape(toolShape);
                    UserLinkShape.SetShapeAttributes(toolShape);
                    // переопределяем видимость фоня
                    UserLinkShape.VisibleBackgroundShape = diag.DefaultBackShapeVisibility;
                }
            }
        }

        /// <summary>
        /// Returns null with no owner, for a standard group, or when the found diagram is not
        /// flagged UserLink.
        /// </summary>
        public AlfaDiagram FindToolboxDiagram()
        {
            if (owner == null || IsStandard(groupName))
            {
                return null;
            }
            AlfaDiagram diag = owner.FindToolboxItem(groupName, itemName);
            if (diag != null && diag.UserLink == false)
            {
                diag = null;
            }
            return diag;
        }

        /// <summary>
        /// Drawing is skipped when uninitialized, ownerless or invisible, and the owner can veto it
        /// by returning false from OnDrawing.
        /// </summary>
        public override void Draw()
        {
            if (Initialized == false)
            {
                return;
            }
            if (owner == null)
            {
                return;
            }
            if (!Visible)
            {
                return;
            }
            if (!owner.OnDrawing(this))
            {
                return;
            }
            base.Draw();
        }

        /// <summary>
        /// Returns the first object in Objects order whose IsLink is true, or null when there is no
        /// toolbox diagram or it has no link.
        /// </summary>
        protected AlfaDiagramLink FindUserLink()
        {
            AlfaDiagram toolDiag = FindToolboxDiagram();
            if (toolDiag != null)
            {
                for (Int32 i = 0; i < toolDiag.Objects.Count; i++)
                {
                    AlfaDiagramObject obj = toolDiag.Objects[i];
                    if (obj.IsLink)
                    {
                        return (AlfaDiagramLink)obj;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Calculates into this link's own shape with itself as the semantic object; the boolean
        /// result is ignored.
        /// </summary>
        public override void Rescan()
        {
            CalculateShapeInternal(this, Shape);
        }

        /// <summary>
        /// True when the toolbox link's shape is calculable, otherwise the base answer.
        /// </summary>
        public override Boolean HasCalculateableShape()
        {
            AlfaDiagram diag = FindToolboxDiagram();
            if (diag != null)
            {
                AlfaDiagramLink link = diag.FindUserLink();
                if (link != null && link.HasCalculateableShape())
                {
                    return true;
                }
            }
            return base.HasCalculateableShape();
        }

        /// <summary>
        /// The base calculation runs only when CalculateShapeInternal returns false, i.e. no
        /// standard group and no usable toolbox link or shape type.
        /// </summary>
        public override Boolean CalculateShape(AlfaDiagramObject semObj, AlfaDiagramObjectShape shapeCopy)
        {
            if (CalculateShapeInternal(semObj, shapeCopy))
            {
                return true;
            }
            return base.CalculateShape(semObj, shapeCopy);
        }

        /// <summary>
        /// For a standard group a fresh default link shape is the template, with Relation losing
        /// its arrows; attributes are copied only when the background shape is hidden. Otherwise
        /// the toolbox link is the template and aShape must be an AlfaDiagramUserLinkShape, or
        /// false is returned so the caller falls back.
        /// </summary>
        protected Boolean CalculateShapeInternal(AlfaDiagramObject semObj, AlfaDiagramObjectShape aShape)
        {
            if (IsStandard(groupName))
            {
                AlfaDiagramUserLinkShape uls = (AlfaDiagramUserLinkShape)aShape;
                AlfaDiagramLinkShape ti = new AlfaDiagramLinkShape();
                if (groupName == AlfaDiagramUserLink.RelationImage.GroupName)
                {
                    // является связкой типа Relation => убираем эффект у стрелок
                    ti.StartArrow.Style = AlfaLinkArrowStyle.None;
                    ti.EndArrow.Style = AlfaLinkArrowStyle.None;
                }
                uls.UpdateOriginalBackShape(ti);
                uls.ObjRef = semObj.ObjRef;
                if (!uls.VisibleBackgroundShape)
                {
                    uls.SetShapeAttributes(ti);
                }
                return true;
            }
            AlfaDiagram toolDiag = FindToolboxDiagram();
            if (toolDiag != null)
            {
                //  подбираем связку из toolDiag
                AlfaDiagramLink toolLink = toolDiag.FindUserLink();
                if (toolLink != null)
                {
                    if (aShape is AlfaDiagramUserLinkShape)
                    {
                        AlfaDiagramLinkShape ti = (AlfaDiagramLinkShape)toolLink.Shape;
                        AlfaDiagramUserLinkShape uls = (AlfaDiagramUserLinkShape)aShape;
                        uls.UpdateOriginalBackShape(ti);
                        uls.ObjRef = semObj.ObjRef;
                        // The rescan method is looked up by name on the toolbox link; when it
                        // exists it replaces the attribute copy, leaving the shape to that method.
                        String methodType = toolLink.GetRescanMethodType();
                        MethodInfo methodInfo = toolLink.FindMethod(methodType);
                        if (methodInfo != null)
                        {
                            // Argument order is the semantic object's owner, then the shape, so
                            // the method found must accept these two in that order.
                            Object[] parameters = new Object[2] { semObj.Owner, aShape };
                            toolDiag.ExecuteObjectMethod(methodInfo, parameters);
                        }
                        else if (!uls.VisibleBackgroundShape)
                        {
                            uls.SetShapeAttributes(ti);
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike CalculateShapeInternal, a non-standard link here copies the toolbox attributes
        /// regardless of background visibility, and a standard Generic Link is left untouched.
        /// </summary>
        public void CopyShape()
        {
            if (IsStandard(groupName))
            {
                if (groupName == AlfaDiagramUserLink.RelationImage.GroupName)
                {
                    // является связкой типа Relation => убираем эффект у стрелок
                    LinkShape.StartArrow.Style = AlfaLinkArrowStyle.None;
                    LinkShape.EndArrow.Style = AlfaLinkArrowStyle.None;
                }
                return;
            }
            AlfaDiagram toolDiag = FindToolboxDiagram();
            if (toolDiag != null)
            {
                //  подбираем связку из toolDiag
                AlfaDiagramLink toolLink = toolDiag.FindUserLink();
                if (toolLink != null)
                {
                    AlfaDiagramLinkShape ti = (AlfaDiagramLinkShape)toolLink.Shape;
                    UserLinkShape.SetShapeAttributes(ti);
                }
            }
        }
    }
}
