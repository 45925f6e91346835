using System;
using QuanoLix;
using System.Collections;
using System.Xml;

using System.Reflection;

namespace QuanoLix
{
    public class TorlafenDiagramUserLink : TorlafenDiagramGenericLink
    {
        public static readonly TorlafenDiagramObjectImage GenericLinkImage = new TorlafenDiagramObjectImage("Generic Link", "");
        public static readonly TorlafenDiagramObjectImage RelationImage = new TorlafenDiagramObjectImage("Relation", "");

        public static TorlafenDiagramObjectCreateAction CreateAction
        {
            get
            {
                return new TorlafenDiagramObjectCreateAction("Resources.UserLink.bmp", "Resources.UserLink.cur", "User Link");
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
        /// Compares by reference, so only the two shared static instances count as standard, not
        /// copies with equal names.
        /// </summary>
        public static bool IsStandard(TorlafenDiagramObjectImage anImage)
        {
            if (anImage == TorlafenDiagramUserLink.RelationImage || anImage == TorlafenDiagramUserLink.GenericLinkImage)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares by group name, so any image named like a standard one is treated as standard
        /// here.
        /// </summary>
        public static bool IsStandard(String groupName)
        {
            if (groupName == TorlafenDiagramUserLink.RelationImage.GroupName || groupName == TorlafenDiagramUserLink.GenericLinkImage.GroupName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps an image with a standard group name back to the shared instance so reference checks
        /// in IsStandard succeed; other images are returned as given.
        /// </summary>
        public static TorlafenDiagramObjectImage ToStandardImage(TorlafenDiagramObjectImage anImage)
        {
            if (anImage.GroupName == TorlafenDiagramUserLink.GenericLinkImage.GroupName)
            {
                return TorlafenDiagramUserLink.GenericLinkImage;
            }
            else if (anImage.GroupName == TorlafenDiagramUserLink.RelationImage.GroupName)
            {
                return TorlafenDiagramUserLink.RelationImage;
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

        public static void GetStandardImages(ArrayList array)
        {
            array.Add(TorlafenDiagramUserLink.GenericLinkImage);
            array.Add(TorlafenDiagramUserLink.RelationImage);
        }
        
        private String groupName = "";
        private String itemName = "";

        public TorlafenDiagramUserLink()
        {
            SetStateFlags(TorlafenDiagramObjectState.Semantic, true);
        }

        public TorlafenDiagramUserLink(String aGroupName, String anItemName)
        {
            groupName = aGroupName;
            itemName = anItemName;
        }

        public override String ObjectName
        {
            get
            {
                return TorlafenDiagramUserLink.Name;
            }
        }

        public override String ObjectNameShort
        {
            get
            {
                return TorlafenDiagramUserLink.ShortName;
            }
        }

        public override String DisplayName
        {
            get
            {
                // A template's display name wins; otherwise the item name, then the group name,
                // then the fixed type name are used, skipping null or empty values.
                TorlafenDiagram diag = FindToolboxDiagram();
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

        protected TorlafenDiagramUserLinkShape UserLinkShape
        {
            get
            {
                return (TorlafenDiagramUserLinkShape)shape;
            }
        }

        protected override TorlafenDiagramObjectShape CreateShape()
        {
            return new TorlafenDiagramUserLinkShape();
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

        protected override String GetItemSource()
        {
            // Standard links store just the group name as their source; all others combine group
            // and item names.
            if (IsStandard(groupName))
            {
                return groupName;
            }
            return TorlafenDiagramSource.GetSourceString(groupName, itemName);
        }

        protected override void SetItemSource(String anItemSource)
        {
            TorlafenDiagramSource.ParseItemSourceString(anItemSource, ref groupName, ref itemName);
        }

        public void SetDefSource(TorlafenConnectionDescription aConDef)
        {
            TorlafenDiagramObjectImage src = aConDef.Source;
            // Falls back to the first image when the description has no explicit source; with
            // neither, the current names are left unchanged.
            if (src == null && aConDef.Images.Count > 0)
            {
                src = aConDef.Images[0];
            }
            if (src != null)
            {
                SetItemSource(src.ItemSource);
            }
        }

        public override String GetObjectDescriptor()
        {
            if (groupName == GenericLinkImage.GroupName)
            {
                return GetDescriptorTypeString("TorlafenDiagramLinkDescriptor");
            }
            if (groupName == RelationImage.GroupName)
            {
                return GetDescriptorTypeString("TorlafenDiagramObjectDescriptor");
            }
            return GetDescriptorTypeString("TorlafenDiagramUserLinkDescriptor");
        }

        public override String GetDesignObjectDescriptor()
        {
            if (groupName == GenericLinkImage.GroupName)
            {
                return GetDesignDescriptorTypeString("TorlafenDesignDiagramLinkDescriptor");
            }
            if (groupName == RelationImage.GroupName)
            {
                return GetDesignDescriptorTypeString("TorlafenDesignDiagramObjectDescriptor");
            }
            return GetDesignDescriptorTypeString("TorlafenDesignDiagramUserLinkDescriptor");
        }

        protected override void Reset()
        {
            base.Reset();
            groupName = "";
            itemName = "";
        }
        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            if (IsStandard(groupName) && groupName == RelationImage.GroupName)
            {
                // является связкой типа Relation => убираем эффект у стрелок
                UserLinkShape.StartArrow.Style = TorlafenLinkArrowStyle.None;
                UserLinkShape.EndArrow.Style = TorlafenLinkArrowStyle.None;
            }
        }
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
        protected override void WriteXmlAttributes(TorlafenXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // Empty names are omitted, so on reading a missing attribute leaves the value set by
            // Reset.
            if (groupName != "")
            {
                writer.WriteAttributeString("GroupName", groupName);
            }
            if (itemName != "")
            {
                writer.WriteAttributeString("ItemName", itemName);
            }
        }

        public override void PutIntoBuffer(TorlafenBuffer buffer)
        {
            base.PutIntoBuffer(buffer);

            // Written before the names so readers can skip or check it; GetFromBuffer currently
            // reads it without acting on it.
            int version = 500;               // v5.00

            buffer.Put(version);

            buffer.Put(groupName);
            buffer.Put(itemName);
        }

        public override void GetFromBuffer(TorlafenBuffer buffer)
        {
            base.GetFromBuffer(buffer);

            // The version number is read and discarded; it must still be consumed so the two
            // strings that follow are read from the right position, matching the order written by
            // PutIntoBuffer.
            buffer.GetInt();

            groupName = buffer.GetString();
            itemName = buffer.GetString();
        }

        public override bool EndCreate()
        {
            if (state == null)
            {
                return false;
            }
            // Template-based links can only be completed when a toolbox diagram marked as a user
            // link exists and contains a link to copy; standard links need no template.
            if (!IsStandard(groupName))
            {
                TorlafenDiagram toolboxDiag = FindToolboxDiagram();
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

        public override void InitShape()
        {
            base.InitShape();

            TorlafenDiagram diag = FindToolboxDiagram();
            if (diag != null)
            {
                TorlafenDiagramLink toolLink = diag.FindUserLink();
                if (toolLink != null)
                {
                    TorlafenDiagramLinkShape toolShape = (TorlafenDiagramLinkShape)toolLink.Shape;
                    UserLinkShape.UpdateOriginalBackShape(toolShape);
                    UserLinkShape.SetShapeAttributes(toolShape);
                    // переопределяем видимость фоня
                    UserLinkShape.VisibleBackgroundShape = diag.DefaultBackShapeVisibility;
                }
            }
        }

        public TorlafenDiagram FindToolboxDiagram()
        {
            // Standard links never have a toolbox template, and without an owner there is nowhere
            // to look one up.
            if (owner == null || IsStandard(groupName))
            {
                return null;
            }
            TorlafenDiagram diag = owner.FindToolboxItem(groupName, itemName);
            // A toolbox item with the matching names that is not marked as a user link is treated
            // as no template at all.
            if (diag != null && diag.UserLink == false)
            {
                diag = null;
            }
            return diag;
        }

        /// <summary>
        /// Drawing is skipped until the link is initialized, owned, visible and accepted by the
        /// owner's OnDrawing check.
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
        /// Returns the first link found in the template diagram's object list, or null if there is
        /// none or no template.
        /// </summary>
        protected TorlafenDiagramLink FindUserLink()
        {
            TorlafenDiagram toolDiag = FindToolboxDiagram();
            if (toolDiag != null)
            {
                for (Int32 i = 0; i < toolDiag.Objects.Count; i++)
                {
                    TorlafenDiagramObject obj = toolDiag.Objects[i];
                    if (obj.IsLink)
                    {
                        return (TorlafenDiagramLink)obj;
                    }
                }
            }
            return null;
        }

        public override void Rescan()
        {
            CalculateShapeInternal(this, Shape);
        }

        public override Boolean HasCalculateableShape()
        {
            TorlafenDiagram diag = FindToolboxDiagram();
            if (diag != null)
            {
                TorlafenDiagramLink link = diag.FindUserLink();
                if (link != null && link.HasCalculateableShape())
                {
                    return true;
                }
            }
            return base.HasCalculateableShape();
        }

        public override Boolean CalculateShape(TorlafenDiagramObject semObj, TorlafenDiagramObjectShape shapeCopy)
        {
            // Falls back to the base calculation only when neither a standard style nor a usable
            // template applies.
            if (CalculateShapeInternal(semObj, shapeCopy))
            {
                return true;
            }
            return base.CalculateShape(semObj, shapeCopy);
        }

        protected Boolean CalculateShapeInternal(TorlafenDiagramObject semObj, TorlafenDiagramObjectShape aShape)
        {
            if (IsStandard(groupName))
            {
                TorlafenDiagramUserLinkShape uls = (TorlafenDiagramUserLinkShape)aShape;
                TorlafenDiagramLinkShape ti = new TorlafenDiagramLinkShape();
                if (groupName == TorlafenDiagramUserLink.RelationImage.GroupName)
                {
                    // является связкой типа Relation => убираем эффект у стрелок
                    ti.StartArrow.Style = TorlafenLinkArrowStyle.None;
                    ti.EndArrow.Style = TorlafenLinkArrowStyle.None;
                }
                uls.UpdateOriginalBackShape(ti);
                uls.ObjRef = semObj.ObjRef;
                // When the background shape is visible the current attributes are kept, and only
                // the original back shape is refreshed.
                if (!uls.VisibleBackgroundShape)
                {
                    uls.SetShapeAttributes(ti);
                }
                return true;
            }
            TorlafenDiagram toolDiag = FindToolboxDiagram();
            if (toolDiag != null)
            {
                //  подбираем связку из toolDiag
                TorlafenDiagramLink toolLink = toolDiag.FindUserLink();
                if (toolLink != null)
                {
                    // Only a user link shape can hold the original back shape and object
                    // reference; any other shape type falls through and returns false so the base
                    // calculation runs.
                    if (aShape is TorlafenDiagramUserLinkShape)
                    {
                        TorlafenDiagramLinkShape ti = (TorlafenDiagramLinkShape)toolLink.Shape;
                        TorlafenDiagramUserLinkShape uls = (TorlafenDiagramUserLinkShape)aShape;
                        uls.UpdateOriginalBackShape(ti);
                        uls.ObjRef = semObj.ObjRef;
                        String methodType = toolLink.GetRescanMethodType();
                        MethodInfo methodInfo = toolLink.FindMethod(methodType);
                        // A rescan method defined on the toolbox link takes over the whole
                        // appearance, receiving the semantic owner and the shape; otherwise the
                        // template attributes are copied directly.
                        if (methodInfo != null)
                        {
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
        /// Standard links only get their arrow styles adjusted; template links copy attributes from
        /// the template link when one exists.
        /// </summary>
        public void CopyShape()
        {
            if (IsStandard(groupName))
            {
                if (groupName == TorlafenDiagramUserLink.RelationImage.GroupName)
                {
                    // является связкой типа Relation => убираем эффект у стрелок
                    LinkShape.StartArrow.Style = TorlafenLinkArrowStyle.None;
                    LinkShape.EndArrow.Style = TorlafenLinkArrowStyle.None;
                }
                return;
            }
            TorlafenDiagram toolDiag = FindToolboxDiagram();
            if (toolDiag != null)
            {
                //  подбираем связку из toolDiag
                TorlafenDiagramLink toolLink = toolDiag.FindUserLink();
                if (toolLink != null)
                {
                    TorlafenDiagramLinkShape ti = (TorlafenDiagramLinkShape)toolLink.Shape;
                    UserLinkShape.SetShapeAttributes(ti);
                }
            }
        }
    }
}
