using System;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin
{
    /// <summary>
    /// The class nodes of the class designer as other designers (the survey designer) build them
    /// into their own tree: a class node holds a Properties folder (the class's own properties)
    /// and a Keys folder (its keys and audit keys); enums stand as nodes of their own. The
    /// commands create properties, copy, cut and paste properties and enums through the Expand
    /// clipboard, and delete classes, properties, keys and enums.
    /// </summary>
    public partial class AlfaClassDesigner
    {
        private const string PropertiesFolder = "Properties";
        private const string KeysFolder = "Keys";
        private const string ClipboardRoot = "AlfaClassDesigner";

        /// <summary>
        /// Whether the class designer may generate custom editors for its classes; the survey
        /// designer turns it off when it designs remotely. This designer generates no editors.
        /// </summary>
        public bool EnableGenerateCustomEditor { get; set; } = true;

        /// <summary>
        /// True for the nodes this designer handles: classes, their properties and keys, the
        /// folders under a class, and enums.
        /// </summary>
        public bool IsManagerObject(AlfaExplNode aNode)
        {
            if (aNode == null)
                return false;
            object tag = aNode.Tag;
            if (tag is AlfaClass || tag is AlfaProperty || tag is AlfaClassKey || tag is AlfaEnum)
                return true;
            return (PropertiesFolder.Equals(tag) || KeysFolder.Equals(tag)) && aNode.Parent != null && aNode.Parent.Tag is AlfaClass;
        }

        /// <summary>Creates the node of a class under aParentNode, with its folders.</summary>
        public AlfaExplNode CreateClassNode(AlfaExplNode aParentNode, AlfaClass aClass, object aSelObj)
        {
            if (aClass == null)
                return null;
            AlfaExplNode node = aParentNode.CreateNode(aClass.Name) as AlfaExplNode;
            node.Tag = aClass;
            node.Picture = "Class";
            node.HasMenu = true;
            if (aClass == aSelObj)
                SelectedNode = node;
            BuildClassNode(node, aSelObj);
            return node;
        }

        /// <summary>
        /// Rebuilds the children of a class node: the Properties folder with the class's own
        /// properties and the Keys folder with its keys and audit keys.
        /// </summary>
        public void BuildClassNode(AlfaExplNode aClassNode, object aSelObj)
        {
            aClassNode.ClearNodes();
            AlfaClass aClass = aClassNode.Tag as AlfaClass;
            if (aClass == null)
                return;

            AlfaExplNode propsNode = CreateFolderNode(aClassNode, PropertiesFolder);
            for (int i = 0; i < aClass.Properties.Count; i++)
                CreateObjectNode(propsNode, aClass.Properties[i].Name, aClass.Properties[i], "Property", aSelObj);

            AlfaExplNode keysNode = CreateFolderNode(aClassNode, KeysFolder);
            for (int i = 0; i < aClass.Keys.Count; i++)
                CreateObjectNode(keysNode, aClass.Keys[i].Name, aClass.Keys[i], "Key", aSelObj);
            for (int i = 0; i < aClass.AuditKeys.Count; i++)
                CreateObjectNode(keysNode, aClass.AuditKeys[i].Name, aClass.AuditKeys[i], "Key", aSelObj);
        }

        /// <summary>Creates the node of an enum under aParentNode.</summary>
        public AlfaExplNode CreateEnumNode(AlfaExplNode aParentNode, AlfaEnum anEnum, object aSelObj)
        {
            return CreateObjectNode(aParentNode, anEnum.Name, anEnum, "Enum", aSelObj);
        }

        private AlfaExplNode CreateFolderNode(AlfaExplNode aParentNode, string aTag)
        {
            AlfaExplNode node = aParentNode.CreateNode(Tr.Translate(aTag)) as AlfaExplNode;
            node.Tag = aTag;
            node.Picture = "Group";
            node.HasMenu = true;
            return node;
        }

        private AlfaExplNode CreateObjectNode(AlfaExplNode aParentNode, string aText, object anObj, string aPicture, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aText) as AlfaExplNode;
            node.Tag = anObj;
            node.Picture = aPicture;
            node.HasMenu = true;
            if (anObj == aSelObj)
                SelectedNode = node;
            return node;
        }

        /// <summary>The class of a class node or of a node under it; null for other nodes.</summary>
        private static AlfaClass GetNodeClass(AlfaExplNode aNode)
        {
            for (AlfaExplNode node = aNode; node != null; node = node.Parent as AlfaExplNode)
            {
                if (node.Tag is AlfaClass)
                    return (AlfaClass)node.Tag;
            }
            return null;
        }

        /// <summary>The class node of a class node or of a node under it.</summary>
        private static AlfaExplNode GetClassNode(AlfaExplNode aNode)
        {
            for (AlfaExplNode node = aNode; node != null; node = node.Parent as AlfaExplNode)
            {
                if (node.Tag is AlfaClass)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// A change made in the property grid: the changed object gets new technical info and is
        /// marked for saving (a property or key through its class), and its node shows its name.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            state.Clear();
            state.GridChanged = true;
            AlfaExplNode aNode = SelectedNode;
            if (aNode == null || aNode.Tag is string)
                return;
            state.Node = aNode;
            if (aNode.Tag is IIxviDexInfo)
                ((IIxviDexInfo)aNode.Tag).TechInfo.ChangeTechInfo();

            AlfaClass aClass = GetNodeClass(aNode);
            if (aNode.Tag is AlfaEnum)
            {
                aNode.Text = ((AlfaEnum)aNode.Tag).Name;
                SetChanges(aNode.Tag);
            }
            else if (aClass != null)
            {
                if (aNode.Tag is AlfaProperty)
                    aNode.Text = ((AlfaProperty)aNode.Tag).Name;
                else if (aNode.Tag is AlfaClassKey)
                    aNode.Text = ((AlfaClassKey)aNode.Tag).Name;
                else if (aNode.Tag is AlfaClass)
                    aNode.Text = aClass.Name;
                MMManager.SetClassChanged(aClass);
                SetChanges(aClass);
            }
        }

        public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            if (aNode == null)
                return;

            FillObjectContextMenu(aMenu, aNode);

            if (CanCreateCutEntry(aNode))
                aMenu.CreateCutItem();
            if (CanCreateCopyEntry(aNode))
                aMenu.CreateCopyItem();
            if (CanCreatePasteEntry(aNode))
                aMenu.CreatePasteItem();
            if (CanCreateDeleteEntry(aNode))
                aMenu.CreateDeleteItem();

            aMenu.CreateNavigationMenu();
        }

        /// <summary>
        /// The creation entries of a class node and its folders: a new property, a new key and a
        /// new audit key.
        /// </summary>
        public void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaClass || PropertiesFolder.Equals(aNode.Tag))
                aMenu.AddItem(Tr.Translate("New Property"), "CmCreateProperty");
            if (aNode.Tag is AlfaClass || KeysFolder.Equals(aNode.Tag))
            {
                aMenu.AddItem(Tr.Translate("New Key"), "CmCreateKey");
                aMenu.AddItem(Tr.Translate("New Audit Key"), "CmCreateAuditKey");
            }
        }

        /// <summary>
        /// Classes, properties, keys and enums can be deleted; in design-light mode only the
        /// public ones.
        /// </summary>
        public bool CanCreateDeleteEntry(AlfaExplNode aNode)
        {
            if (aNode == null)
                return false;
            object tag = aNode.Tag;
            if (!(tag is AlfaClass || tag is AlfaProperty || tag is AlfaClassKey || tag is AlfaEnum))
                return false;
            if (IsDesignLightMode)
            {
                if (tag is AlfaClass)
                    return ((AlfaClass)tag).IsPublic();
                if (tag is AlfaProperty)
                    return ((AlfaProperty)tag).Accessibility == AlfaAccessibility.Public;
                if (tag is AlfaClassKey)
                    return ((AlfaClassKey)tag).IsPublic;
                return ((AlfaEnum)tag).Accessibility == AlfaAccessibility.Public;
            }
            return true;
        }

        /// <summary>Properties and enums are copied through the clipboard.</summary>
        public bool CanCreateCopyEntry(AlfaExplNode aNode)
        {
            return aNode != null && (aNode.Tag is AlfaProperty || aNode.Tag is AlfaEnum);
        }

        /// <summary>Cutting is copying and deleting.</summary>
        public bool CanCreateCutEntry(AlfaExplNode aNode)
        {
            return CanCreateCopyEntry(aNode) && CanCreateDeleteEntry(aNode);
        }

        /// <summary>Properties are pasted into a class (its node or its Properties folder), enums anywhere.</summary>
        public bool CanCreatePasteEntry(AlfaExplNode aNode)
        {
            if (aNode == null || string.IsNullOrWhiteSpace(ms.ExpandManager.Clipboard))
                return false;
            return IsManagerObject(aNode);
        }

        public void CeCut(WebDesignerMenuItem anItem)
        {
            if (anItem != null)
                anItem.Enabled = CanCreateCutEntry(SelectedNode);
        }

        public void CeCopy(WebDesignerMenuItem anItem)
        {
            if (anItem != null)
                anItem.Enabled = CanCreateCopyEntry(SelectedNode);
        }

        public void CePaste(WebDesignerMenuItem anItem)
        {
            if (anItem != null)
                anItem.Enabled = CanCreatePasteEntry(SelectedNode);
        }

        public void CeDelete(WebDesignerMenuItem anItem)
        {
            if (anItem != null)
                anItem.Enabled = CanCreateDeleteEntry(SelectedNode);
        }

        /// <summary>
        /// Creates a property of the selected class named by the event's "semantic_name" (its
        /// technical name "tech_name" when given) and selects its node.
        /// </summary>
        public void CmCreateProperty(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode classNode = GetClassNode(SelectedNode);
                AlfaClass aClass = GetNodeClass(SelectedNode);
                string name = ev.XmlAttributes["semantic_name"];
                if (aClass == null || string.IsNullOrEmpty(name))
                    return;
                MMManager.CheckPropertyName(aClass, name);
                AlfaProperty prop = MMManager.CreateProperties(aClass, name);
                string techName = ev.XmlAttributes["tech_name"];
                if (prop != null && !string.IsNullOrEmpty(techName))
                {
                    MMManager.CheckPropertyTechName(aClass, name, techName);
                    prop.TechName = techName;
                }
                MMManager.SetClassChanged(aClass);
                SetChanges(aClass);
                BuildClassNode(classNode, prop);
                state.Node = classNode;
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>Puts the selected property or enum on the Expand clipboard as XML.</summary>
        public void CmCopy(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode aNode = SelectedNode;
                if (!CanCreateCopyEntry(aNode))
                    return;
                using (MemoryStream output = new MemoryStream())
                {
                    AlfaXmlWriter writer = new AlfaXmlWriter(output, Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteStartElement(ClipboardRoot);
                    ((IAlfaXmlSerializable)aNode.Tag).WriteXml(writer);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    // Read back through a reader, which takes the byte order mark off.
                    output.Position = 0;
                    using (StreamReader reader = new StreamReader(output, Encoding.UTF8))
                        ms.ExpandManager.Clipboard = reader.ReadToEnd();
                }
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>Copies the selected property or enum to the clipboard and deletes it.</summary>
        public void CmCut(PresentationEvent ev)
        {
            CmCopy(ev);
            if (string.IsNullOrEmpty(state.Error))
                CmDelete(ev);
        }

        /// <summary>
        /// Pastes the properties and enums of the clipboard: the properties into the selected class
        /// and the enums into the model, each under a name of its own.
        /// </summary>
        public void CmPaste(PresentationEvent ev)
        {
            state.Clear();
            string buffer = ms.ExpandManager.Clipboard;
            if (string.IsNullOrWhiteSpace(buffer))
            {
                state.InfoMessage = Tr.Translate("Clipboard is empty");
                return;
            }
            try
            {
                AlfaExplNode classNode = GetClassNode(SelectedNode);
                AlfaClass aClass = GetNodeClass(SelectedNode);
                AlfaPropertyArray props = new AlfaPropertyArray();
                object lastObj = null;
                XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit };
                using (XmlReader reader = XmlReader.Create(new StringReader(buffer), settings))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                            continue;
                        if (reader.Name == AlfaProperty.XMLTAG && aClass != null)
                        {
                            AlfaProperty prop = new AlfaProperty();
                            prop.ReadXml(reader);
                            prop.Name = GetPropertyUniqueName(aClass, prop.Name);
                            props.Add(prop);
                            lastObj = prop;
                        }
                        else if (reader.Name == AlfaEnum.XMLTAG)
                        {
                            AlfaEnum anEnum = new AlfaEnum();
                            anEnum.ReadXml(reader);
                            anEnum.Name = ms.EnumManager.GetEnumUniqueName(anEnum.Name);
                            MMManager.AddEnum(anEnum);
                            SetChanges(anEnum);
                            lastObj = anEnum;
                        }
                    }
                }
                if (props.Count > 0)
                {
                    MMManager.AddClassProperties(aClass, props);
                    MMManager.SetClassChanged(aClass);
                    SetChanges(aClass);
                    BuildClassNode(classNode, lastObj);
                    state.Node = classNode;
                }
                else if (lastObj == null)
                {
                    state.InfoMessage = Tr.Translate("Clipboard does not contain content that can be pasted here.");
                }
                ms.ExpandManager.Changed = true;
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Deletes the selected class (with the view definitions of the class), property, key or
        /// enum and selects the parent node.
        /// </summary>
        public void CmDelete(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode aNode = SelectedNode;
                if (!CanCreateDeleteEntry(aNode))
                    return;
                AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
                AlfaClass aClass = GetNodeClass(aNode);
                object tag = aNode.Tag;
                if (tag is AlfaClass)
                {
                    MMManager.DeleteClass(aClass.Name);
                    ms.ViewManager.DeleteClass(aClass.Name);
                }
                else if (tag is AlfaProperty)
                {
                    MMManager.DeleteClassProperties(aClass, ((AlfaProperty)tag).Name);
                    MMManager.SetClassChanged(aClass);
                }
                else if (tag is AlfaAuditKey)
                {
                    MMManager.DeleteAuditKey(aClass, (AlfaAuditKey)tag);
                    MMManager.SetClassChanged(aClass);
                }
                else if (tag is AlfaClassKey)
                {
                    MMManager.DeleteClassKey(aClass, (AlfaClassKey)tag);
                    MMManager.SetClassChanged(aClass);
                }
                else if (tag is AlfaEnum)
                {
                    MMManager.DeleteEnum(((AlfaEnum)tag).Name);
                }
                ms.ExpandManager.Changed = true;
                if (parentNode != null)
                {
                    parentNode.Nodes.Remove(aNode);
                    SelectedNode = parentNode;
                    state.Node = parentNode;
                }
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>aName when the class has no property of that name, else aName_1, aName_2 ...</summary>
        private static string GetPropertyUniqueName(AlfaClass aClass, string aName)
        {
            if (!aClass.HasProperty(aName))
                return aName;
            int n = 1;
            while (aClass.HasProperty(aName + "_" + n.ToString(System.Globalization.CultureInfo.InvariantCulture)))
                n++;
            return aName + "_" + n.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
