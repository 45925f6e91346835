using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Holds the diagram definitions and the diagram item templates (grouped, with the custom
    /// items derived from base items) of a model source: reads them from the database or from
    /// memory, saves them back, and serves the diagrams with model values, texts and images.
    /// </summary>
    public partial class AlfaDiagramManager : IAlfaDiagramManager
    {
        /// <summary>Meta-model class that stores diagram groups, item templates and definitions.</summary>
        public const string DIAGRAM_CLASS = "ALFA_DIAGRAMDEF";
        public const string PROP_NAME = "NAME";
        public const string PROP_TYPE = "TYPE";
        public const string PROP_CONTENT = "CONTENT";
        /// <summary>Row types (the kinds of DefTypes).</summary>
        public const string TYPE_GROUP = "DiagramGroup";
        public const string TYPE_DIAGRAM = "Diagram";
        public const string TYPE_DEFINITION = "DiagramDefinition";
        /// <summary>Xml object that holds the model-wide diagram options.</summary>
        public const string XMLOBJECT_OPTIONS = "DiagramOptions";

        private const string XMLTAG_GROUP = "AlfaDiagramGroup";

        private readonly AlfaModelSource ms;
        private readonly AlfaDiagramGroupArray groups = new AlfaDiagramGroupArray();
        private AlfaDiagramDescriptionArray diagramDefs = new AlfaDiagramDescriptionArray();
        private readonly Dictionary<string, NodeImage> images = new Dictionary<string, NodeImage>();
        private readonly Dictionary<string, int> imageUsage = new Dictionary<string, int>();
        private readonly object imagesLock = new object();

        #region construction
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aModelSource">Model source whose diagrams are managed.</param>
        public AlfaDiagramManager(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
        }

        /// <summary>
        /// A separate (e.g. temporary) manager for the same model source as aManager, with no
        /// diagrams of its own.
        /// </summary>
        public AlfaDiagramManager(AlfaDiagramManager aManager)
            : this(aManager.ms)
        {
            ObjectProvider = aManager.ObjectProvider;
        }

        public void Dispose()
        {
            DisposeContent();
            lock (imagesLock)
            {
                foreach (NodeImage image in images.Values)
                {
                    if (image.Image != null)
                        image.Image.Dispose();
                }
                images.Clear();
                imageUsage.Clear();
            }
        }
        #endregion

        #region properties
        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }

        object IAlfaDiagramManager.ModelSource
        {
            get { return ms; }
        }

        /// <summary>Creates the diagram objects by name: the standard types of the diagram engine, unless the host sets another provider.</summary>
        public IAlfaDiagramObjectProvider ObjectProvider { get; set; } = new PrideRen.AlfaDiagramObjectProvider();

        public AlfaDiagramGroupArray Groups
        {
            get { return groups; }
        }

        public AlfaDiagramDescriptionArray DiagramDefs
        {
            get { return diagramDefs; }
        }

        /// <summary>
        /// The custom item templates (the diagrams of the group "CustomItems"); empty when the group
        /// does not exist.
        /// </summary>
        public AlfaDiagramArray CustomItems
        {
            get
            {
                AlfaDiagramGroup group = groups.FindByName(AlfaDiagramGroup.CustomItems);
                return group != null ? group.Diagrams : new AlfaDiagramArray();
            }
        }
        #endregion

        #region static helpers
        /// <summary>
        /// The diagram options of the model (the xml object "DiagramOptions"); the defaults when the
        /// model has none.
        /// </summary>
        public static AlfaDiagramOptions GetUserDiagramOptions(AlfaModelSource aMS)
        {
            AlfaDiagramOptions options = new AlfaDiagramOptions();
            if (aMS == null || aMS.ViewManager == null)
                return options;
            AlfaXmlObject xmlObj = aMS.ViewManager.GetXmlObjectDef(XMLOBJECT_OPTIONS);
            if (xmlObj != null && !string.IsNullOrEmpty(xmlObj.XmlDef))
            {
                try
                {
                    options.ReadXml(xmlObj.XmlDef);
                }
                catch (Exception e)
                {
                    // Broken options fall back to the defaults.
                    LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                }
            }
            return options;
        }

        /// <summary>
        /// The name of the object aRef (its NAME, else its image); empty for an empty reference.
        /// </summary>
        public static string GetObjectName(AlfaModelSource aMS, AlfaReference aRef)
        {
            if (aMS == null || AlfaReference.IsNullOrEmpty(aRef))
                return "";
            AlfaClass cls = aMS.FindClassById(aRef.ClassId);
            if (cls == null)
                return "";
            if (cls.HasProperty("NAME"))
            {
                AlfaValue val = aMS.GetValue(aRef, "NAME");
                if (val != null && val.Defined())
                    return val.ToString();
            }
            AlfaRefImage image = aMS.GetRefImage(aRef);
            return image != null ? image.Image ?? "" : "";
        }
        #endregion

        #region reading and saving
        /// <summary>Disposes the groups (with their diagrams) and forgets them and the definitions.</summary>
        public void DisposeContent()
        {
            groups.Dispose();
            groups.Clear();
            diagramDefs.Clear();
        }

        public void Clear()
        {
            DisposeContent();
        }

        /// <summary>
        /// Reads groups, item templates and definitions from xml: each diagram goes into the group
        /// named by its Name, else into the group read last.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            AlfaDiagramGroup current = null;
            AlfaDiagramArray diagrams = new AlfaDiagramArray();
            string diagramTag = XmlConstants.Diagram;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                if (reader.Name == XMLTAG_GROUP)
                {
                    string name = reader.GetAttribute("Name") ?? "";
                    current = groups.FindByName(name);
                    if (current == null)
                    {
                        current = new AlfaDiagramGroup(this);
                        current.ReadXml(reader);
                        groups.Add(current);
                    }
                    else
                    {
                        current.ReadXml(reader);
                    }
                }
                else if (reader.Name == diagramTag)
                {
                    AlfaDiagram diagram = new AlfaDiagram();
                    diagram.ReadXml(reader);
                    if (string.IsNullOrEmpty(diagram.Name) && current != null)
                        diagram.Name = current.Name;
                    diagrams.Add(diagram);
                }
                else if (reader.Name == AlfaDiagramDescription.XMLTAG)
                {
                    AlfaDiagramDescription def = new AlfaDiagramDescription();
                    def.ReadXml(reader);
                    diagramDefs.Add(def);
                }
            }
            AddDiagramsToGroups(diagrams);
        }

        /// <summary>Reads all diagram groups, item templates and definitions of the model source.</summary>
        public void ReadFromDatabase()
        {
            Clear();
            if (ms.DB == null || ms.FindClassByName(DIAGRAM_CLASS) == null)
                return;

            AlfaDataSet ds = ms.GetDataSet(new AlfaSql(DIAGRAM_CLASS, PROP_NAME + "," + PROP_TYPE + "," + PROP_CONTENT, PROP_NAME));
            AlfaDiagramArray diagrams = new AlfaDiagramArray();
            for (int i = 0; i < ds.Count; i++)
            {
                string type = ds.GetString(i, PROP_TYPE);
                string content = ds.GetString(i, PROP_CONTENT);
                try
                {
                    if (type == TYPE_GROUP)
                    {
                        AlfaDiagramGroup group = new AlfaDiagramGroup(this);
                        if (ReadGroupXml(group, content))
                        {
                            group.Reference = ds[i].Reference;
                            group.Modified = false;
                            groups.Add(group);
                        }
                    }
                    else if (type == TYPE_DIAGRAM)
                    {
                        AlfaDiagram diagram = new AlfaDiagram();
                        if (XmlSerializableUtils.ReadXml(diagram, diagram.XmlElementTag, content))
                        {
                            diagram.Reference = ds[i].Reference;
                            diagrams.Add(diagram);
                        }
                    }
                    else if (type == TYPE_DEFINITION)
                    {
                        AlfaDiagramDescription def = new AlfaDiagramDescription();
                        if (XmlSerializableUtils.ReadXml(def, def.XmlElementTag, content))
                        {
                            def.Reference = ds[i].Reference;
                            def.Changed = false;
                            diagramDefs.Add(def);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A row that cannot be read is logged and left out.
                    LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                }
            }
            AddDiagramsToGroups(diagrams);
        }

        /// <summary>
        /// Takes over the diagrams read from a memory store. A null set leaves the current content of
        /// that kind as it is; a given set replaces it.
        /// </summary>
        public void ReadFromMemoryDataBase(AlfaDiagramArray diagramItems, AlfaDiagramDescriptionArray diagrams)
        {
            if (diagrams != null)
            {
                diagramDefs = diagrams;
            }
            if (diagramItems != null)
            {
                for (int i = 0; i < groups.Count; i++)
                {
                    groups[i].Diagrams.Clear();
                }
                AddDiagramsToGroups(diagramItems);
            }
        }

        /// <summary>
        /// Files the diagrams into their groups (a diagram's Name is its group), creating the groups
        /// that do not exist yet.
        /// </summary>
        private void AddDiagramsToGroups(AlfaDiagramArray diagrams)
        {
            for (int i = 0; i < diagrams.Count; i++)
            {
                AlfaDiagram diagram = diagrams[i];
                AlfaDiagramGroup group = groups.FindByName(diagram.Name);
                if (group == null)
                {
                    group = new AlfaDiagramGroup(diagram.Name, this);
                    groups.Add(group);
                }
                diagram.DiagramManager = this;
                diagram.ModelSource = ms;
                diagram.Modified = false;
                group.Diagrams.Add(diagram);
            }
            groups.Sort();
        }

        /// <summary>Marks a diagram, diagram group or diagram definition as changed for the next save.</summary>
        public void ChangeObject(object anObj)
        {
            if (anObj is AlfaDiagram)
                ((AlfaDiagram)anObj).Modified = true;
            else if (anObj is AlfaDiagramGroup)
                ((AlfaDiagramGroup)anObj).Modified = true;
            else if (anObj is AlfaDiagramDescription)
                ((AlfaDiagramDescription)anObj).Changed = true;
        }

        /// <summary>
        /// Writes the new and changed groups, item templates and definitions, in one transaction.
        /// </summary>
        public void SaveIntoDatabase()
        {
            if (ms.DB == null)
                return;
            if (ms.FindClassByName(DIAGRAM_CLASS) == null)
                throw new AlfaCoreException(Tr.Translate("The class <" + DIAGRAM_CLASS + "> has not been found"));

            ms.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                DeleteRemovedRows();
                for (int g = 0; g < groups.Count; g++)
                {
                    AlfaDiagramGroup group = groups[g];
                    if (group.Modified || AlfaReference.IsNullOrEmpty(group.Reference))
                    {
                        group.Reference = SaveRow(group.Reference, group.Name, TYPE_GROUP, WriteGroupXml(group));
                    }
                    for (int i = 0; i < group.Diagrams.Count; i++)
                    {
                        AlfaDiagram diagram = group.Diagrams[i];
                        if (!diagram.Modified && !AlfaReference.IsNullOrEmpty(diagram.Reference))
                            continue;
                        diagram.Name = group.Name;
                        diagram.Reference = SaveRow(diagram.Reference, AlfaDiagramSource.GetSourceString(group.Name, diagram.ItemName),
                            TYPE_DIAGRAM, XmlSerializableUtils.WriteXml(diagram));
                    }
                }
                for (int i = 0; i < diagramDefs.Count; i++)
                {
                    AlfaDiagramDescription def = diagramDefs[i];
                    if (!def.Changed && !AlfaReference.IsNullOrEmpty(def.Reference))
                        continue;
                    def.Reference = SaveRow(def.Reference, def.Name, TYPE_DEFINITION, XmlSerializableUtils.WriteXml(def));
                }
                bCommit = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(bCommit, false);
            }

            if (bCommit)
            {
                for (int g = 0; g < groups.Count; g++)
                {
                    groups[g].Modified = false;
                    groups[g].ResetModified();
                }
                for (int i = 0; i < diagramDefs.Count; i++)
                {
                    diagramDefs[i].Changed = false;
                }
            }
        }

        /// <summary>Creates (empty aRef) or updates the row and returns its reference.</summary>
        private AlfaReference SaveRow(AlfaReference aRef, string aName, string aType, string aContent)
        {
            AlfaInstance inst;
            if (AlfaReference.IsNullOrEmpty(aRef))
                inst = ms.CreateInstance(DIAGRAM_CLASS);
            else
                inst = ms.GetInstanceForUpdate(aRef);
            inst.PutValue(PROP_NAME, aName);
            inst.PutValue(PROP_TYPE, aType);
            inst.PutValue(PROP_CONTENT, aContent);
            return inst.Reference;
        }

        private static string WriteGroupXml(AlfaDiagramGroup aGroup)
        {
            using (MemoryStream stream = new MemoryStream())
            using (AlfaXmlWriter xmlWriter = new AlfaXmlWriter(stream, Encoding.UTF8))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                aGroup.WriteXml(xmlWriter);
                xmlWriter.Flush();
                stream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        private static bool ReadGroupXml(AlfaDiagramGroup aGroup, string aContent)
        {
            if (string.IsNullOrWhiteSpace(aContent))
                return false;
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(aContent)))
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == XMLTAG_GROUP)
                    {
                        aGroup.ReadXml(reader);
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region definitions and item templates
        public AlfaDiagramDescription GetDiagramDef(string aName)
        {
            if (string.IsNullOrEmpty(aName))
                return null;
            return diagramDefs.FindByName(aName);
        }

        public AlfaDiagram GetDiagram(string groupName, string itemName)
        {
            AlfaDiagramGroup group = groups.FindByName(groupName);
            return group != null ? group.Diagrams.FindByItemName(itemName) : null;
        }

        public AlfaDiagram GetToolboxItem(string groupName, string itemName)
        {
            return GetDiagram(groupName, itemName);
        }

        /// <summary>The item template of a qualified source ("Group:Item").</summary>
        public AlfaDiagram GetToolboxItem(string aSource)
        {
            if (string.IsNullOrEmpty(aSource))
                return null;
            var (groupName, itemName) = AlfaDiagramSource.ParseItemSourceString(aSource);
            return GetToolboxItem(groupName, itemName);
        }

        /// <summary>The custom items made directly from the base item aSource.</summary>
        public AlfaDiagramArray GetCustomItems(string aSource)
        {
            AlfaDiagramArray result = new AlfaDiagramArray();
            AlfaDiagramArray customItems = CustomItems;
            for (int i = 0; i < customItems.Count; i++)
            {
                if (customItems[i].BaseItem == aSource)
                    result.Add(customItems[i]);
            }
            return result;
        }

        /// <summary>
        /// The custom items derived from aSource, also through other custom items (derivatives of
        /// derivatives), each once.
        /// </summary>
        public AlfaDiagramArray GetDerivativeItems(string aSource)
        {
            AlfaDiagramArray result = new AlfaDiagramArray();
            Queue<string> sources = new Queue<string>();
            sources.Enqueue(aSource);
            while (sources.Count > 0)
            {
                AlfaDiagramArray items = GetCustomItems(sources.Dequeue());
                for (int i = 0; i < items.Count; i++)
                {
                    if (result.Contains(items[i]))
                        continue;
                    result.Add(items[i]);
                    sources.Enqueue(AlfaDiagramSource.GetSourceString(items[i].Name, items[i].ItemName));
                }
            }
            return result;
        }

        /// <summary>
        /// The item that aSource derives from at the root: the BaseItem chain of the custom items is
        /// followed to the first item that has none (aSource itself when it has no base item).
        /// </summary>
        public string GetBaseItem(string aSource)
        {
            string source = aSource;
            HashSet<string> seen = new HashSet<string>();
            while (!string.IsNullOrEmpty(source) && seen.Add(source))
            {
                AlfaDiagram item = GetToolboxItem(source);
                if (item == null || string.IsNullOrEmpty(item.BaseItem))
                    break;
                source = item.BaseItem;
            }
            return source;
        }

        /// <summary>The item template aSource (when it exists) followed by its derivatives.</summary>
        public AlfaDiagramArray GetAvailableItems(string aSource)
        {
            AlfaDiagramArray result = new AlfaDiagramArray();
            AlfaDiagram item = GetToolboxItem(aSource);
            if (item != null)
                result.Add(item);
            result.AddRange(GetDerivativeItems(aSource));
            return result;
        }

        /// <summary>
        /// Whether the user item aSource may stand for nodes of aNodeDef: it is one of the def's
        /// images (or derived from one) and, unless standard, its template exists.
        /// </summary>
        public bool HasUserItem(AlfaNodeDescription aNodeDef, string aSource)
        {
            if (aNodeDef == null || string.IsNullOrEmpty(aSource))
                return false;
            var (groupName, itemName) = AlfaDiagramSource.ParseItemSourceString(aSource);
            if (!AlfaDiagramUserItem.IsStandard(groupName) && GetToolboxItem(groupName, itemName) == null)
                return false;
            return IsAllowedSource(aNodeDef.Source, aNodeDef.Images, aSource);
        }

        /// <summary>Like HasUserItem, for the links of aConDef.</summary>
        public bool HasUserLink(AlfaConnectionDescription aConDef, string aSource)
        {
            if (aConDef == null || string.IsNullOrEmpty(aSource))
                return false;
            var (groupName, itemName) = AlfaDiagramSource.ParseItemSourceString(aSource);
            if (!AlfaDiagramUserLink.IsStandard(groupName) && GetToolboxItem(groupName, itemName) == null)
                return false;
            return IsAllowedSource(aConDef.Source, aConDef.Images, aSource);
        }

        private bool IsAllowedSource(AlfaDiagramObjectImage aSourceImage, List<AlfaDiagramObjectImage> anImages, string aSource)
        {
            List<string> allowed = new List<string>();
            if (aSourceImage != null)
                allowed.Add(aSourceImage.ItemSource);
            if (anImages != null)
            {
                foreach (AlfaDiagramObjectImage image in anImages)
                    allowed.Add(image.ItemSource);
            }
            if (allowed.Contains(aSource))
                return true;
            foreach (string source in allowed)
            {
                if (GetDerivativeItems(source).FindByItemName(AlfaDiagramSource.ParseItemSourceString(aSource).itemName) != null)
                    return true;
            }
            return false;
        }
        #endregion

        #region images
        private NodeImage AcquireImage(string aKey, Func<NodeImage> aCreate)
        {
            lock (imagesLock)
            {
                NodeImage image;
                if (!images.TryGetValue(aKey, out image))
                {
                    image = aCreate();
                    if (image == null)
                        return null;
                    images[aKey] = image;
                    imageUsage[aKey] = 0;
                }
                imageUsage[aKey] = imageUsage[aKey] + 1;
                return image;
            }
        }

        /// <summary>Drops one use of the image; the last release frees it.</summary>
        private void ReleaseImage(string aKey)
        {
            lock (imagesLock)
            {
                int count;
                if (!imageUsage.TryGetValue(aKey, out count))
                    return;
                if (count > 1)
                {
                    imageUsage[aKey] = count - 1;
                    return;
                }
                NodeImage image = images[aKey];
                if (image.Image != null)
                    image.Image.Dispose();
                images.Remove(aKey);
                imageUsage.Remove(aKey);
            }
        }

        private static string RefImageKey(AlfaReference aRef)
        {
            return "ref:" + aRef.ToString();
        }

        private static string PathImageKey(string aPath)
        {
            return "file:" + aPath;
        }

        public void ReleaseImage(AlfaReference refImage, AlfaDiagram aDiagram)
        {
            if (!AlfaReference.IsNullOrEmpty(refImage))
                ReleaseImage(RefImageKey(refImage));
        }

        public void ReleaseImage(string imagePath, AlfaDiagram aDiagram)
        {
            if (!string.IsNullOrEmpty(imagePath))
                ReleaseImage(PathImageKey(imagePath));
        }

        /// <summary>The image of the document object refImage (named by the object's reference).</summary>
        public NodeImage ReadImage(AlfaReference refImage, AlfaDiagram aDiagram)
        {
            if (AlfaReference.IsNullOrEmpty(refImage))
                return null;
            return AcquireImage(RefImageKey(refImage), () => new NodeImage(NodeImage.ImageType.DocImage, refImage.ToString()));
        }

        /// <summary>The static image of the file imagePath (its bitmap loaded when the file exists).</summary>
        public NodeImage ReadImage(string imagePath, AlfaDiagram aDiagram)
        {
            if (string.IsNullOrEmpty(imagePath))
                return null;
            return AcquireImage(PathImageKey(imagePath), () =>
            {
                NodeImage image = new NodeImage(NodeImage.ImageType.StaticImage, imagePath);
                if (File.Exists(imagePath))
                {
                    using (FileStream stream = File.OpenRead(imagePath))
                    using (System.Drawing.Image loaded = System.Drawing.Image.FromStream(stream))
                    {
                        // A copy, so the file is not kept open.
                        image.Image = new System.Drawing.Bitmap(loaded);
                    }
                }
                return image;
            });
        }

        public NodeImage GetIconImage(string imagePath, AlfaDiagram aDiagram)
        {
            return GetIconImage(imagePath, AlfaIconType.Small, aDiagram);
        }

        public NodeImage GetIconImage(string imagePath, bool bLarge, AlfaDiagram aDiagram)
        {
            return GetIconImage(imagePath, bLarge ? AlfaIconType.Large : AlfaIconType.Small, aDiagram);
        }

        /// <summary>The icon imagePath of the model's icons in the given type; null for no name.</summary>
        public NodeImage GetIconImage(string imagePath, AlfaIconType alfaIconType, AlfaDiagram aDiagram)
        {
            if (string.IsNullOrEmpty(imagePath))
                return null;
            NodeImage.ImageType type;
            switch (alfaIconType)
            {
                case AlfaIconType.Large: type = NodeImage.ImageType.LargeIcon; break;
                case AlfaIconType.Free: type = NodeImage.ImageType.FreeIcon; break;
                case AlfaIconType.SVG: type = NodeImage.ImageType.SVGIcon; break;
                default: type = NodeImage.ImageType.SmallIcon; break;
            }
            NodeImage image = new NodeImage(type, imagePath);
            AlfaIcon icon = ms.IconManager != null ? ms.IconManager.GetIcon(imagePath, alfaIconType) : null;
            if (icon != null)
                image.Image = icon.Image;
            return image;
        }

        /// <summary>
        /// The icon of the object anObjRef: the icon named by its property anIconProp when given,
        /// else the object's (or its class') icon.
        /// </summary>
        public NodeImage GetObjectIconImage(AlfaReference anObjRef, AlfaDiagram aDiagram, string anIconProp = "")
        {
            string iconName = GetObjectIconName(anObjRef, anIconProp);
            return iconName != "" ? GetIconImage(iconName, AlfaIconType.Small, aDiagram) : null;
        }

        /// <summary>The icon anIcon, or without one the icon of the node's object.</summary>
        public NodeImage GetObjectIconImage(AlfaDiagramUserItem aNode, string anIcon, bool bLarge)
        {
            if (aNode == null)
                return null;
            string iconName = !string.IsNullOrEmpty(anIcon) ? anIcon : GetObjectIconName(aNode.ObjRef, "");
            return iconName != "" ? GetIconImage(iconName, bLarge, aNode.Owner) : null;
        }

        private string GetObjectIconName(AlfaReference anObjRef, string anIconProp)
        {
            if (AlfaReference.IsNullOrEmpty(anObjRef))
                return "";
            if (!string.IsNullOrEmpty(anIconProp))
                return GetValueString(anObjRef, anIconProp, null);
            AlfaRefArray refs = new AlfaRefArray();
            refs.Add(anObjRef);
            Hashtable icons = ms.GetInstanceIcons(refs, true);
            return icons[anObjRef] as string ?? "";
        }
        #endregion

        #region model values and texts
        private AlfaValue GetValue(AlfaReference aRef, string propertyName)
        {
            if (AlfaReference.IsNullOrEmpty(aRef) || string.IsNullOrEmpty(propertyName))
                return null;
            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (cls == null || !cls.HasProperty(propertyName))
                return null;
            return ms.GetValue(aRef, propertyName);
        }

        public string GetValueString(AlfaReference aRef, string propertyName, AlfaDiagram aDiagram)
        {
            AlfaValue val = GetValue(aRef, propertyName);
            return val != null && val.Defined() ? val.ToString() : "";
        }

        public AlfaReference GetValueReference(AlfaReference aRef, string propertyName, AlfaDiagram aDiagram)
        {
            AlfaRefValue val = GetValue(aRef, propertyName) as AlfaRefValue;
            return val != null && val.Datum != null ? val.Datum : AlfaReference.Empty;
        }

        public bool IsValueDefined(AlfaReference aRef, string propertyName, AlfaDiagram aDiagram)
        {
            AlfaValue val = GetValue(aRef, propertyName);
            return val != null && val.Defined();
        }

        /// <summary>The display text (image) of the object aRef.</summary>
        public string GetObjectImage(AlfaReference aRef, AlfaDiagram aDiagram)
        {
            if (AlfaReference.IsNullOrEmpty(aRef) || ms.FindClassById(aRef.ClassId) == null)
                return "";
            AlfaRefImage image = ms.GetRefImage(aRef);
            return image != null ? image.Image ?? "" : "";
        }

        /// <summary>Sets the display text of every reference key of refHash as its value.</summary>
        public void GetObjectImages(Hashtable refHash, AlfaDiagram aDiagram)
        {
            if (refHash == null)
                return;
            List<AlfaReference> refs = new List<AlfaReference>();
            foreach (object key in refHash.Keys)
            {
                if (key is AlfaReference)
                    refs.Add((AlfaReference)key);
            }
            foreach (AlfaReference aRef in refs)
            {
                refHash[aRef] = GetObjectImage(aRef, aDiagram);
            }
        }

        /// <summary>Fills the user items of the diagram from their objects.</summary>
        public void FillDiagramShapeProperties(AlfaDiagram aDiagram, bool bSetObjectStereotypes = true)
        {
            if (aDiagram == null)
                return;
            AlfaDiagramUserItemArray items = new AlfaDiagramUserItemArray();
            for (int i = 0; i < aDiagram.Objects.Count; i++)
            {
                if (aDiagram.Objects[i] is AlfaDiagramUserItem)
                    items.Add(aDiagram.Objects[i]);
            }
            FillDiagramShapeProperties(items, aDiagram, bSetObjectStereotypes);
        }

        /// <summary>
        /// Sets the texts of the named shapes of each user item (those it keeps item data for) to
        /// the values of the same-named properties of its object; with bSetObjectStereotypes a
        /// shape named STEREOTYPE gets the object's stereotype too.
        /// </summary>
        public void FillDiagramShapeProperties(AlfaDiagramUserItemArray uiObjects, AlfaDiagram aDiagram, bool bSetObjectStereotypes = true)
        {
            if (uiObjects == null)
                return;
            for (int i = 0; i < uiObjects.Count; i++)
            {
                AlfaDiagramUserItem item = uiObjects[i];
                if (item == null || AlfaReference.IsNullOrEmpty(item.ObjRef) || item.ItemData == null)
                    continue;
                List<string> names = new List<string>(item.ItemData.Keys);
                foreach (string name in names)
                {
                    if (!bSetObjectStereotypes && name == "STEREOTYPE")
                        continue;
                    if (IsValueDefined(item.ObjRef, name, aDiagram))
                        item.SetText(name, GetValueString(item.ObjRef, name, aDiagram));
                }
            }
        }

        /// <summary>
        /// Sets the decorations of the diagram's links from their objects: each decoration of the
        /// connection definition of the link's class shows the value of its property.
        /// </summary>
        public void FillConnectionDecorations(AlfaDiagram aDiagram)
        {
            if (aDiagram == null || aDiagram.DiagramDef == null)
                return;
            for (int i = 0; i < aDiagram.Objects.Count; i++)
            {
                IAlfaDiagramLink link = aDiagram.Objects[i] as IAlfaDiagramLink;
                if (link == null || AlfaReference.IsNullOrEmpty(link.ObjRef))
                    continue;
                AlfaClass cls = ms.FindClassById(link.ObjRef.ClassId);
                if (cls == null)
                    continue;
                foreach (AlfaConnectionDescription conDef in aDiagram.DiagramDef.Connections)
                {
                    if (conDef.ClassName != cls.Name && conDef.LinkClass != cls.Name)
                        continue;
                    foreach (DecorationDescription decoration in conDef.Decorations)
                    {
                        if (!string.IsNullOrEmpty(decoration.Property))
                            link.SetDecoration(decoration.Position, GetValueString(link.ObjRef, decoration.Property, aDiagram));
                    }
                    break;
                }
            }
        }

        public string TranslateMM(string anOriginal)
        {
            return Tr.TranslateMM(anOriginal);
        }

        public object GetContext(AlfaDiagram aDiagram)
        {
            return ms.Context;
        }

        /// <summary>When the stored diagram was last updated; DateTime.MinValue when it is not stored.</summary>
        public DateTime GetDiagramLastTimestamp(AlfaDiagram aDiagram)
        {
            if (aDiagram == null || AlfaReference.IsNullOrEmpty(aDiagram.Reference))
                return DateTime.MinValue;
            AlfaInstance inst = ms.GetInstance(aDiagram.Reference);
            return inst != null ? inst.LastUpdate : DateTime.MinValue;
        }

        /// <summary>Sets the comment saved with the diagram's next change.</summary>
        public void UpdateChangeComment(AlfaDiagram aDiagram, string aComment)
        {
            if (aDiagram == null)
                return;
            aDiagram.ChangeComment = aComment ?? "";
            aDiagram.Modified = true;
        }
        #endregion
    

        #region runtime diagrams
        /// <summary>Property of a diagram instance that holds the diagram's XML (ToXmlString).</summary>
        public const string PROP_RUNTIME_CONTENT = "CONTENT";
        /// <summary>Property naming the definition of a generic diagram (e.g. ReportDiagram).</summary>
        public const string PROP_DIAGRAMDEF = "DIAGRAMDEF";

        /// <summary>
        /// Reads the diagram stored in the instance aDiagramRef of aMS. Errors are not thrown: they
        /// stand in the returned diagram's ErrorState, which every caller checks.
        /// Inferred from the callers (check ErrorState, then Dispose) and from ReadFromDatabase, which
        /// keeps diagrams as the XML of ToXmlString in a CONTENT property.
        /// </summary>
        public AlfaDiagram LoadRuntimeDiagram(AlfaReference aDiagramRef, AlfaModelSource aMS)
        {
            AlfaModelSource src = aMS ?? ms;
            AlfaDiagram diagram = new AlfaDiagram(this, src);
            diagram.ErrorState = new ErrorState();
            try
            {
                AlfaInstance inst = AlfaReference.IsNullOrEmpty(aDiagramRef) ? null : src.GetInstance(aDiagramRef);
                if (inst == null)
                {
                    diagram.ErrorState.SetError(Tr.Translate("The diagram has not been found: ") + aDiagramRef);
                    return diagram;
                }
                AlfaClass diagramClass = src.FindClassById(aDiagramRef.ClassId);
                string className = diagramClass != null ? diagramClass.Name : "";
                if (src.Context.HasProperty(className, PROP_RUNTIME_CONTENT))
                    diagram.ReadXml(src.Context.GetStrValue(aDiagramRef, PROP_RUNTIME_CONTENT));

                diagram.DiagramManager = this;
                diagram.ModelSource = src;
                diagram.Reference = aDiagramRef;
                diagram.ClassName = className;
                if (string.IsNullOrEmpty(diagram.Name) && src.Context.HasProperty(className, PROP_NAME))
                    diagram.Name = src.Context.GetStrValue(aDiagramRef, PROP_NAME);
                if (string.IsNullOrEmpty(diagram.DiagramDefName))
                {
                    // A generic diagram names its definition; other diagram classes are their definition.
                    string defName = src.Context.HasProperty(className, PROP_DIAGRAMDEF)
                        ? src.Context.GetStrValue(aDiagramRef, PROP_DIAGRAMDEF) : "";
                    diagram.DiagramDefName = string.IsNullOrEmpty(defName) ? className : defName;
                }
                diagram.InitDiagramDefinition(src.AssemblyManager);
                diagram.Modified = false;
            }
            catch (Exception exc)
            {
                diagram.ErrorState = new ErrorState(exc);
            }
            return diagram;
        }

        /// <summary>
        /// Reads the static diagram that aSource names: by its reference, or ("Static:Class:Item") the
        /// instance of that class with that name. Errors stand in the returned diagram's ErrorState.
        /// Inferred from AlfaDiagramSource (Set/GetStaticSourceString) and the reference overload.
        /// </summary>
        public AlfaDiagram LoadRuntimeDiagram(AlfaDiagramSource aSource, AlfaModelSource aMS)
        {
            AlfaModelSource src = aMS ?? ms;
            AlfaReference diagramRef = aSource != null ? aSource.DiagramRef : null;
            if (aSource != null && AlfaReference.IsNullOrEmpty(diagramRef)
                && !string.IsNullOrEmpty(aSource.GroupName) && src.FindClassByName(aSource.GroupName) != null)
            {
                AlfaDataSet ds = src.GetDataSet(new AlfaSql(aSource.GroupName, PROP_NAME, PROP_NAME));
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetString(i, PROP_NAME) == aSource.DiagramName)
                    {
                        diagramRef = ds[i].Reference;
                        break;
                    }
                }
            }
            return LoadRuntimeDiagram(diagramRef ?? AlfaReference.Empty, src);
        }

        /// <summary>
        /// Writes aDiagram (ToXmlString) into its instance aDiagram.Reference, in a transaction of its
        /// own (nested in the caller's when one is open), and marks it unmodified. Throws on failure.
        /// Inferred from the callers (they set Reference before saving) and SaveIntoDatabase/SaveRow.
        /// </summary>
        public void SaveRuntimeDiagram(AlfaDiagram aDiagram, AlfaModelSource aMS)
        {
            if (aDiagram == null)
                throw new ArgumentNullException(nameof(aDiagram));
            AlfaModelSource src = aMS ?? ms;
            if (AlfaReference.IsNullOrEmpty(aDiagram.Reference))
                throw new AlfaCoreException(Tr.Translate("The diagram has no object to be saved into"));

            src.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                AlfaInstance inst = src.GetInstanceForUpdate(aDiagram.Reference);
                if (inst == null)
                    throw new AlfaCoreException(Tr.Translate("The diagram has not been found: ") + aDiagram.Reference);
                inst.PutValue(PROP_RUNTIME_CONTENT, aDiagram.ToXmlString());
                // The original is saved: its work-in-progress version (if any) is obsolete.
                AlfaReference wipRef = GetNewerVersion(aDiagram.Reference, src);
                if (!wipRef.IsEmpty)
                    src.DeleteInstance(wipRef);
                bCommit = true;
            }
            finally
            {
                src.EndInMemoryTransaction(bCommit, false);
            }
            aDiagram.Modified = false;
        }
        #endregion

        #region work in progress and new diagrams
        /// <summary>Row type of a work-in-progress version of a runtime diagram.</summary>
        public const string TYPE_WORKINPROGRESS = "WorkInProgress";

        /// <summary>
        /// The ALFA_DIAGRAMDEF row holding the work-in-progress version of the diagram aDiagramRef;
        /// AlfaReference.Empty when there is none. Lead's decision (plainest form): such a row has
        /// TYPE "WorkInProgress" and NAME = the original diagram's reference string.
        /// </summary>
        public AlfaReference GetNewerVersion(AlfaReference diagramRef, AlfaModelSource aMS)
        {
            AlfaModelSource src = aMS ?? ms;
            if (AlfaReference.IsNullOrEmpty(diagramRef) || src.DB == null || src.FindClassByName(DIAGRAM_CLASS) == null)
                return AlfaReference.Empty;
            string name = diagramRef.ToString();
            AlfaDataSet ds = src.GetDataSet(new AlfaSql(DIAGRAM_CLASS, PROP_NAME + "," + PROP_TYPE, PROP_NAME));
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds.GetString(i, PROP_TYPE) == TYPE_WORKINPROGRESS && ds.GetString(i, PROP_NAME) == name)
                    return ds[i].Reference;
            }
            return AlfaReference.Empty;
        }

        /// <summary>
        /// Reads the work-in-progress row aWipRef (its CONTENT is the diagram XML) into a diagram that
        /// keeps the original's Reference (the row's NAME), so a later SaveRuntimeDiagram writes the
        /// original. Errors stand in the diagram's ErrorState, as with LoadRuntimeDiagram.
        /// </summary>
        public AlfaDiagram LoadWorkInProgressDiagram(AlfaReference aWipRef, AlfaModelSource aMS)
        {
            AlfaModelSource src = aMS ?? ms;
            AlfaDiagram diagram = new AlfaDiagram(this, src);
            diagram.ErrorState = new ErrorState();
            try
            {
                AlfaInstance inst = AlfaReference.IsNullOrEmpty(aWipRef) ? null : src.GetInstance(aWipRef);
                if (inst == null)
                {
                    diagram.ErrorState.SetError(Tr.Translate("The diagram has not been found: ") + aWipRef);
                    return diagram;
                }
                AlfaReference origRef;
                if (src.Context.GetStrValue(aWipRef, PROP_TYPE) != TYPE_WORKINPROGRESS
                    || !AlfaReference.TryParse(src.Context.GetStrValue(aWipRef, PROP_NAME), out origRef)
                    || AlfaReference.IsNullOrEmpty(origRef))
                {
                    diagram.ErrorState.SetError(Tr.Translate("The object is not a work in progress diagram: ") + aWipRef);
                    return diagram;
                }
                // The original supplies name, class and definition; the row supplies the content.
                AlfaDiagram original = LoadRuntimeDiagram(origRef, src);
                try
                {
                    if (original.ErrorState.IsError)
                    {
                        diagram.ErrorState = original.ErrorState;
                        return diagram;
                    }
                    diagram.ReadXml(src.Context.GetStrValue(aWipRef, PROP_CONTENT));
                    diagram.DiagramManager = this;
                    diagram.ModelSource = src;
                    diagram.Reference = origRef;
                    diagram.ClassName = original.ClassName;
                    if (string.IsNullOrEmpty(diagram.Name))
                        diagram.Name = original.Name;
                    if (string.IsNullOrEmpty(diagram.DiagramDefName))
                        diagram.DiagramDefName = original.DiagramDefName;
                    diagram.InitDiagramDefinition(src.AssemblyManager);
                    diagram.Modified = false;
                }
                finally
                {
                    original.Dispose();
                }
            }
            catch (Exception exc)
            {
                diagram.ErrorState = new ErrorState(exc);
            }
            return diagram;
        }

        /// <summary>
        /// Stores aDiagram (ToXmlString) as the work-in-progress version of its instance
        /// aDiagram.Reference: inserts or updates the ALFA_DIAGRAMDEF row of TYPE "WorkInProgress"
        /// whose NAME is that reference (lead's decision); the original stays unchanged. Throws on failure.
        /// </summary>
        public void SaveWorkInProgressDiagram(AlfaDiagram aDiagram, AlfaModelSource aMS)
        {
            if (aDiagram == null)
                throw new ArgumentNullException(nameof(aDiagram));
            AlfaModelSource src = aMS ?? ms;
            if (AlfaReference.IsNullOrEmpty(aDiagram.Reference))
                throw new AlfaCoreException(Tr.Translate("The diagram has no object to be saved into"));
            if (src.FindClassByName(DIAGRAM_CLASS) == null)
                throw new AlfaCoreException(Tr.Translate("The class <" + DIAGRAM_CLASS + "> has not been found"));

            src.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                AlfaReference wipRef = GetNewerVersion(aDiagram.Reference, src);
                AlfaInstance inst = wipRef.IsEmpty ? src.CreateInstance(DIAGRAM_CLASS) : src.GetInstanceForUpdate(wipRef);
                inst.PutValue(PROP_NAME, aDiagram.Reference.ToString());
                inst.PutValue(PROP_TYPE, TYPE_WORKINPROGRESS);
                inst.PutValue(PROP_CONTENT, aDiagram.ToXmlString());
                bCommit = true;
            }
            finally
            {
                src.EndInMemoryTransaction(bCommit, false);
            }
        }

        /// <summary>
        /// Creates an instance of createInfo.DiagramClass (NAME = DiagramName, DIAGRAMDEF = DiagramDef
        /// when the class has them; linked to BaseReference through its BackProperty and the base
        /// object's BaseProperty when given) in a transaction and returns its reference.
        /// Inferred from the create info's members and the callers (DiagramViewReport, VST_Diagram).
        /// </summary>
        public AlfaReference CreateNewDiagramReference(AlfaDiagramCreateInfo createInfo, AlfaModelSource aMS)
        {
            return CreateNewDiagramReference(createInfo, null, aMS);
        }

        /// <summary>
        /// As CreateNewDiagramReference(createInfo, aMS); a given aDiagram's XML (ToXmlString) is
        /// written into the new instance's CONTENT as well, and aDiagram gets the new Reference.
        /// </summary>
        public AlfaReference CreateNewDiagramReference(AlfaDiagramCreateInfo createInfo, AlfaDiagram aDiagram, AlfaModelSource aMS)
        {
            if (createInfo == null)
                throw new ArgumentNullException(nameof(createInfo));
            AlfaModelSource src = aMS ?? ms;
            AlfaClass diagramClass = src.FindClassByName(createInfo.DiagramClass);
            if (diagramClass == null)
                throw new AlfaCoreException(Tr.Translate("The class <" + createInfo.DiagramClass + "> has not been found"));

            AlfaReference newRef;
            src.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                AlfaInstance inst = src.CreateInstance(createInfo.DiagramClass);
                if (!string.IsNullOrEmpty(createInfo.DiagramName) && diagramClass.HasProperty(PROP_NAME))
                    inst.PutValue(PROP_NAME, createInfo.DiagramName);
                if (!string.IsNullOrEmpty(createInfo.DiagramDef) && diagramClass.HasProperty(PROP_DIAGRAMDEF))
                    inst.PutValue(PROP_DIAGRAMDEF, createInfo.DiagramDef);
                if (aDiagram != null && diagramClass.HasProperty(PROP_RUNTIME_CONTENT))
                    inst.PutValue(PROP_RUNTIME_CONTENT, aDiagram.ToXmlString());
                newRef = inst.Reference;

                AlfaReference baseRef = createInfo.BaseReference;
                if (!AlfaReference.IsNullOrEmpty(baseRef))
                {
                    if (!string.IsNullOrEmpty(createInfo.BackProperty) && diagramClass.HasProperty(createInfo.BackProperty))
                        inst.PutValue(createInfo.BackProperty, baseRef);
                    if (!string.IsNullOrEmpty(createInfo.BaseProperty))
                    {
                        AlfaClass baseClass = src.FindClassById(baseRef.ClassId);
                        if (baseClass != null && baseClass.HasProperty(createInfo.BaseProperty))
                        {
                            AlfaInstance baseInst = src.GetInstanceForUpdate(baseRef);
                            if (baseInst != null)
                                baseInst.AdjoinRefValue(createInfo.BaseProperty, newRef);
                        }
                    }
                }
                bCommit = true;
            }
            finally
            {
                src.EndInMemoryTransaction(bCommit, false);
            }
            if (aDiagram != null)
            {
                aDiagram.Reference = newRef;
                aDiagram.Modified = false;
            }
            return newRef;
        }
        #endregion
    }
}
