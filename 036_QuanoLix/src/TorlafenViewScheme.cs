/*
 * Holds one named view scheme. It keeps class customizations keyed by name, a collection of view,
 * object-view, presentation-object, report and workspace customizations, a view map, technical
 * info and optional per-object configuration strings. ReadXml clears the collections and takes the
 * scheme's attributes. It then hands each child element, by its name, to the matching item type
 * until the scheme's own closing tag. WriteXml emits classes, items, technical info, the view map
 * and the configuration pairs in that order. Inexact name lookups fall back from
 * "lot:class:stereotype" to "lot:class" to the lot alone. Rename methods remove an item, change
 * its name and add it back.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Newtonsoft.Json;

#endregion

namespace QuanoLix
{
    #region class TorlafenViewScheme
    [Serializable]
    public partial class AlfaViewScheme : AlfaObjectDef, IAlfaXmlSerializable, System.IComparable, IIxviDexInfo
    {
        #region Constants
        /// <summary>
        /// Also the closing-tag name that ends ReadXml's loop, and the element name handed to
        /// XmlSerializableUtils for copy and read.
        /// </summary>
        public const string XMLTAG = "AlfaViewScheme";
        #endregion

        [JsonIgnore]
        public override string XmlElementTag
        {
            get{return XMLTAG;}
        }

        /// <summary>
        /// When false, every Get*Customization lookup below returns null. That also makes
        /// IsViewExcluded false.
        /// </summary>
        public bool BackwardCompatibiltyMode { get; set; } = false;

        #region Fields
        /// <summary>
        /// Opaque value for the caller; it is neither written by WriteXml nor reset by Clear.
        /// </summary>
        private object ownerTag = null;
        /// <summary>
        /// Keyed by class name: ReadXml, RenameClass and MergeContent store entries through the
        /// name indexer.
        /// </summary>
        private AlfaClassCstmCollection classes = new AlfaClassCstmCollection();
        /// <summary>
        /// Holds every customization except class customizations, including excluded graphic views.
        /// </summary>
        private AlfaViewSchemeItemCollection items = new AlfaViewSchemeItemCollection();
        /// <summary>
        /// Left null until the first valid TorlafenPOConfig element is read. Callers must check for
        /// null before using it.
        /// </summary>
        public AlfaNameValueCollection POConfigurations;
        /// <summary>
        /// Clear and an AlfaViewMap child element replace this map instead of clearing it.
        /// ViewMap's setter can make it null, and WriteXml then skips it.
        /// </summary>
        private AlfaViewMap viewMap = new AlfaViewMap();
        /// <summary>
        /// ReadXml fills this instance in place, and Clear does not reset it, so technical info
        /// survives a Clear.
        /// </summary>
        private IxviDexInfo techInfo = new IxviDexInfo(true, true);
        #endregion

        #region Constructor
        public AlfaViewScheme()
        {}
        /// <summary>
        /// Builds the new scheme through Set, using the same path as a later copy.
        /// </summary>
        public AlfaViewScheme(AlfaViewScheme srcScheme)
        {
            Set(srcScheme);
        }
        #endregion

        #region Properties
        [JsonIgnore]
        public object OwnerTag
        {
            set{ownerTag = value;}
            get{return ownerTag;}
        }

        /// <summary>
        /// Rebuilt on each get, so adding to the returned array does not change the scheme.
        /// </summary>
        [JsonIgnore]
        public AlfaViewSchemeItemArray Content
        {
            get
            {
                AlfaViewSchemeItemArray content = items.GetAsArray();
                // Classes are appended after the items, so callers see non-class items first.
                AlfaClassCstmArray classesList = classes.GetAsArray();
                for(int i = 0; i < classesList.Count; i++)
                    content.Add(classesList[i]);
                return content;
            }
            // Clears both groups and then sorts each element by its runtime type.
            // TorlafenClassCstm goes to classes and everything else goes to items.
            set
            {
                classes.Clear();
                items.Clear();
                for(int i = 0; i < value.Count; i++)
                {
                    AlfaViewSchemeItem newItem = value[i];
                    if(newItem is AlfaClassCstm)
                        classes.Add(newItem as AlfaClassCstm);
                    else
                        items.Add(newItem);
                }
            }
        }

        /// <summary>
        /// Classes and Items return the live collections, so callers' changes alter this scheme
        /// directly.
        /// </summary>
        public AlfaClassCstmCollection Classes{ get{return classes;}}
        public AlfaViewSchemeItemCollection Items{ get{return items;}}
        public AlfaViewMap ViewMap { get => viewMap; set => viewMap = value; }

        /// <summary>
        /// XMLTAG is passed as the element name for the copy.
        /// </summary>
        public void Set(AlfaViewScheme srcScheme)
        {
            XmlSerializableUtils.Copy(srcScheme, XMLTAG, this);
        }

        [JsonIgnore]
        public string XmlDesignDef
        {
            // Calls Clear before the XML is read, unlike the Xml setter below.
            get{return XmlSerializableUtils.WriteXml(this);}
            set
            {
                Clear();
                XmlSerializableUtils.ReadXml(this, XMLTAG, value);
            }
        }

        [JsonIgnore]
        public AlfaStrArray ExcludedViews
        {
            // Lists only GraphicView customizations whose flag is set. Excluded views of other
            // types are not reported.
            get
            {
                AlfaStrArray excludedViews = new AlfaStrArray();
                AlfaViewCstmArray allViews = items.GetAllViews();
                for(int i = 0; i < allViews.Count; i++)
                {
                    if((allViews[i].Type == AlfaViewDef.Types.GraphicView) && (allViews[i].IsExcluded))
                        excludedViews.Add(allViews[i].Name);
                }
                return excludedViews;
            }
            // Updates flags and never removes entries. Example: with A and B excluded, setting {B,
            // C} keeps A as an item with IsExcluded false, leaves B excluded and adds C as a new
            // excluded GraphicView.
            set
            {
                AlfaViewCstmArray allViews = items.GetAllViews();
                for(int i = 0; i < allViews.Count; i++)
                {
                    if((allViews[i].Type == AlfaViewDef.Types.GraphicView) && (allViews[i].IsExcluded))
                        if(!value.Contains(allViews[i].Name))
                            allViews[i].IsExcluded = false;
                }

                for(int i = 0; i < value.Count; i++)
                {
                    // An existing GraphicView customization with the name is flagged rather than
                    // duplicated.
                    AlfaViewCstm existingViewCstm = items.GetViewCstm(value[i], AlfaViewDef.Types.GraphicView);
                    if(existingViewCstm == null)
                    {
                        AlfaViewCstm newViewCstm = new AlfaViewCstm(value[i], AlfaViewDef.Types.GraphicView, true);
                        items.Add(newViewCstm);
                    }
                    else
                        existingViewCstm.IsExcluded = true;
                }
            }
        }

        #region Implementation of IIxviDexInfo
        /// <summary>
        /// The setter swaps the whole object. ReadXml, by contrast, writes into whichever instance
        /// is current.
        /// </summary>
        public IxviDexInfo TechInfo
        {
            set{techInfo = value;}
            get{return techInfo;}
        }
        #endregion Implementation of IIxviDexInfo
        #endregion

        #region Override Methods
        /// <summary>
        /// Accepts a name string, a TorlafenReference or another scheme. Any other type fails the
        /// final cast with an InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            // A string is compared against the scheme name with ordinary string ordering.
            if(obj is string)
                return name.CompareTo(obj);
            if(obj is AlfaReference)
                return Reference.CompareTo(obj);
            // A null obj passes both type checks and reaches this cast, where reading .name throws
            // NullReferenceException.
            return name.CompareTo(((AlfaViewScheme)obj).name);
        }

        public override string ToString()
        {
            // Returns the bare name, the same key CompareTo and AlfaViewSchemeArray.FindByName
            // use.
            return name;
        }
        #endregion

        #region Implementation of ITorlafenXmlSerializable
        [JsonIgnore]
        public string Xml
        {
            get{return XmlSerializableUtils.WriteXml(this);}
            set{XmlSerializableUtils.ReadXml(this, XMLTAG, value);}
        }

        public override void ReadXml(XmlReader reader)
        {
            // Resets only classes, items and viewMap. Name, accessibility, visibility, techInfo
            // and POConfigurations keep earlier values unless the XML overwrites them, so
            // configuration pairs from an earlier read stay.
            Clear();

            for(int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if(reader.Name == "Name")
                    name = reader.Value;
                else
                    if(reader.Name == "ExcludedViews")
                    {
                        // Comma-separated names each become an excluded GraphicView customization,
                        // the same form the ExcludedViews setter creates. WriteXml never writes
                        // this attribute, so such views come back out as item elements.
                        AlfaStrArray excludedViews = new AlfaStrArray(reader.Value, ',');
                        for(int j = 0; j < excludedViews.Count; j++)
                        {
                            AlfaViewCstm vwCstm = new AlfaViewCstm(excludedViews[j], AlfaViewDef.Types.GraphicView, true);
                            items.Add(vwCstm);
                        }
                    }
                    else
                        if(reader.Name == "Accessibility")
                            accessibility = AccessibilityUtils.Parse(reader.Value);
                        else
                            if(reader.Name == "Visibility")
                                visibility = VisibilityUtils.Parse(reader.Value);
            }

            // Set after the attributes so the default map carries the scheme name. A later
            // TorlafenViewMap element replaces the map with its own name.
            viewMap.Name = name+"_ViewMap";

            // Returns from the last attribute to the element, so IsEmptyElement describes the
            // scheme element itself. A self-closing element has no end tag, and the loop would
            // otherwise read past it.
            reader.MoveToElement();
            if(reader.IsEmptyElement)
                return;
            // Child readers consume their own subtrees. The loop ends only at an end tag named
            // XMLTAG, or when the reader runs out of input.
            while(reader.Read())
                switch(reader.NodeType)
                {
                    case XmlNodeType.Element:
                        #region ViewSettings
                        if(reader.Name == "ViewSettings")
                        {
                            // ViewSettings elements are converted into current customization
                            // objects. WriteXml never writes ViewSettings, so a read-then-write
                            // stores them in the new form.
                            AlfaViewSettings vsttg = new AlfaViewSettings();
                            vsttg.ReadXml(reader);
                            switch(vsttg.Type)
                            {
                                case AlfaViewSettings.ViewType.None:
                                    break;
                                // Example: an OV entry named N with ExItems "V1,V2" becomes an
                                // object view N holding one WORKSPACE entry, whose two child
                                // GraphicView entries V1 and V2 are marked excluded.
                                case AlfaViewSettings.ViewType.OV:
                                    AlfaObjectViewCstm ovCstm = new AlfaObjectViewCstm();
                                    ovCstm.Name = vsttg.Name;
                                    AlfaViewEntryCstm wrkspcVECstm = new AlfaViewEntryCstm();
                                    wrkspcVECstm.EntryType = AlfaViewEntry.Types.Workspace;
                                    wrkspcVECstm.Name = "WORKSPACE";
                                    ovCstm.Entries.Add(wrkspcVECstm);
                                    for(int i = 0; i < vsttg.ExcludedItems.Count; i++)
                                    {
                                        AlfaViewEntryCstm vecCstm = new AlfaViewEntryCstm();
                                        vecCstm.EntryType = AlfaViewEntry.Types.GraphicView;
                                        vecCstm.Name = vsttg.ExcludedItems[i];
                                        vecCstm.IsExcluded = true;
                                        wrkspcVECstm.Entries.Add(vecCstm);
                                    }
                                    items.Add(ovCstm);
                                    break;
                                // Editor settings become a non-excluded InstanceEditor view whose
                                // excluded controls are the ExItems list.
                                case AlfaViewSettings.ViewType.Editor:
                                    AlfaViewCstm eViewCstm = new AlfaViewCstm(vsttg.Name, AlfaViewDef.Types.InstanceEditor, false);
                                    eViewCstm.ExcludedControls.Add(vsttg.ExcludedItems);
                                    items.Add(eViewCstm);
                                    break;
                                case AlfaViewSettings.ViewType.PO:
                                    AlfaPresObjectCstm poCstm = new AlfaPresObjectCstm();
                                    poCstm.Name = vsttg.Name;
                                    poCstm.ExcludedControls.Add(vsttg.ExcludedItems);
                                    items.Add(poCstm);
                                    break;
                                // A Type value outside the declared members, as well as None, adds
                                // nothing.
                                default:
                                    break;
                            }
                        }
                        else
                            #endregion

                            #region IxviDexInfo
                            if(reader.Name == "IxviDexInfo")
                        {
                            techInfo.ReadXml(reader);
                        }
                        else
                            #endregion

                            #region TorlafenClassCustomization
                            if(reader.Name == "AlfaClassCustomization")
                        {
                            AlfaClassCstm clCstm = new AlfaClassCstm();
                            clCstm.ReadXml(reader);
                            // Stored under the customization's own Name through the indexer, not
                            // through Add.
                            classes[clCstm.Name] = clCstm;
                        }
                        else
                            #endregion

                            #region TorlafenObjectViewCustomization
                            if(reader.Name == "AlfaObjectViewCustomization")
                        {
                            AlfaObjectViewCstm ovCstm = new AlfaObjectViewCstm();
                            ovCstm.ReadXml(reader);
                            items.Add(ovCstm);
                        }
                        else
                            #endregion

                            #region TorlafenViewCustomization
                            if(reader.Name == "AlfaViewCustomization")
                        {
                            AlfaViewCstm vCstm = new AlfaViewCstm();
                            vCstm.ReadXml(reader);
                            items.Add(vCstm);
                        }
                        else
                            #endregion

                            #region TorlafenPresentationObjectCustomization
                            if(reader.Name == "AlfaPresentationObjectCustomization")
                        {
                            AlfaPresObjectCstm poCstm = new AlfaPresObjectCstm();
                            poCstm.ReadXml(reader);
                            items.Add(poCstm);
                        }
                        else
                            #endregion

                            #region TorlafenReportCustomization
                            if(reader.Name == "AlfaReportCustomization")
                        {
                            AlfaReportCstm rCstm = new AlfaReportCstm();
                            rCstm.ReadXml(reader);
                            items.Add(rCstm);
                        }
                        else
                            #endregion

                            #region TorlafenWorkspaceCustomization
                            if(reader.Name == "AlfaWorkspaceCustomization")
                        {
                            AlfaWorkspaceCstm wspCstm = new AlfaWorkspaceCstm();
                            wspCstm.ReadXml(reader);
                            items.Add(wspCstm);
                        }
                        else 
                            #endregion
                            if(reader.Name == "AlfaViewMap")
                        {
                            // Replaces the default map that was named after the scheme just above.
                            viewMap = new AlfaViewMap();
                            viewMap.ReadXml(reader);
                        }
                            else
                        {
                            // Element names not matched above are ignored here, but the loop still
                            // reads into their children on later passes.
                            if (reader.Name == "AlfaPOConfig")
                            {
                                try
                                {
                                    string poName = reader.GetAttribute("ObjectName");
                                    string poConfig = reader.GetAttribute("Configuration");

                                    // Both attributes must be non-empty, or the pair is skipped
                                    // without a log entry. The collection is only created when the
                                    // first complete pair arrives.
                                    if(!string.IsNullOrEmpty(poName) && !string.IsNullOrEmpty(poConfig))
                                    {
                                        if (POConfigurations == null)
                                            POConfigurations = new AlfaNameValueCollection();
                                        POConfigurations.Add(poName, poConfig);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception while reading a pair is logged at debug level,
                                    // and reading continues with the next node.
                                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                                }
                                
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // End tags of nested elements with other names are passed over.
                        if(reader.Name == XMLTAG)
                            return;
                        break;
                    default:
                        break;
                }
        }

        /// <summary>
        /// Children are written as classes, items, technical info, view map and configuration
        /// pairs. ReadXml accepts them in any order.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", visibility.ToString());

            // Classes
            AlfaClassCstmArray clCstmsArray = classes.GetAsArray();
            for(int i = 0; i < clCstmsArray.Count; i ++)
                clCstmsArray[i].WriteXml(xmlWriter);

            // Items
            AlfaViewSchemeItemArray itemsArray = items.GetAsArray();
            for(int i = 0; i < itemsArray.Count; i ++)
                itemsArray[i].WriteXml(xmlWriter);

            techInfo.WriteXml(xmlWriter);

            // Null only when a caller has set ViewMap to null. Clear and ReadXml always leave a
            // map.
            if (viewMap != null)
                viewMap.WriteXml(xmlWriter);

            if (POConfigurations != null)
            {
                try
                {
                    // Walks the pairs by index and reads each value back by its key.
                    for (int i = 0; i < POConfigurations.Count; i++)
                    {
                        string poName = POConfigurations.GetKey(i);
                        string poConfig = POConfigurations[poName];

                        // Applies the same non-empty rule as ReadXml, so only complete pairs
                        // survive a write and a read.
                        if (!string.IsNullOrEmpty(poName) && !string.IsNullOrEmpty(poConfig))
                        {
                            xmlWriter.WriteStartElement("AlfaPOConfig");
                            xmlWriter.WriteAttributeString("ObjectName", poName);
                            xmlWriter.WriteAttributeString("Configuration", poConfig);
                            xmlWriter.WriteEndElement();
                        }
                    }
                   
                }
                catch (Exception ex)
                {
                    // A failure is logged at debug level, and the scheme's closing element is
                    // still written below.
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
                
            }    


            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Returning true makes name, accessibility and visibility take part in serialization for
        /// every scheme, whatever the base class default.
        /// </summary>
        public override bool ShouldSerializeName()
        {
            return true;
        }
        public override bool ShouldSerializeAccessibility()
        {
            return true;
        }
        public override bool ShouldSerializeVisibility()
        {
            return true;
        }
        /// <summary>
        /// Likewise always accepted when reading, matching the three attributes ReadXml parses.
        /// </summary>
        public override bool ShouldDeserializeName()
        {
            return true;
        }
        public override bool ShouldDeserializeAccessibility()
        {
            return true;
        }
        public override bool ShouldDeserializeVisibility()
        {
            return true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Without an exact match, the class and stereotype are split from aName. Lookups then
        /// narrow to broader keys. Example: lot "L", class "C", stereotype "S" tries "L:C:S", then
        /// "L:C", then "L". An empty class skips the first two tries, and an empty stereotype skips
        /// only the first.
        /// </summary>
        public AlfaObjectViewCstm GetObjectViewCustomization(string aName, bool bExactMatch)
        {
            if (!BackwardCompatibiltyMode)
                return null;

            if(bExactMatch)
                return items.GetObjectViewCstm(aName);

            string className = "";
            string stereotypeName = "";
            string lotName = AlfaViewSchemeItem.GetClassAndStereotypeName(aName, ref className, ref stereotypeName);
            AlfaObjectViewCstm curObjectViewCstm = null;

            if(className != "" && stereotypeName != "")
                curObjectViewCstm = items.GetObjectViewCstm(lotName + ":" + className + ":" + stereotypeName);
            
            if(curObjectViewCstm == null && className != "")
                curObjectViewCstm = items.GetObjectViewCstm(lotName + ":" + className);
            
            if(curObjectViewCstm == null)
                curObjectViewCstm = items.GetObjectViewCstm(lotName);

            return curObjectViewCstm;
        }
        /// <summary>
        /// Same fallback chain as the object-view lookup, but each try must also match aType.
        /// </summary>
        public AlfaViewCstm GetViewCustomization(string aName, AlfaViewDef.Types aType, bool bExactMatch)
        {
            if (!BackwardCompatibiltyMode)
                return null;

            if(bExactMatch)
                return items.GetViewCstm(aName, aType);

            string className = "";
            string stereotypeName = "";
            string lotName = AlfaViewSchemeItem.GetClassAndStereotypeName(aName, ref className, ref stereotypeName);
            AlfaViewCstm curViewCstm = null;

            if(className != "" && stereotypeName != "")
                curViewCstm = items.GetViewCstm(lotName + ":" + className + ":" + stereotypeName, aType);
            
            if(curViewCstm == null && className != "")
                curViewCstm = items.GetViewCstm(lotName + ":" + className, aType);
            
            if(curViewCstm == null)
                curViewCstm = items.GetViewCstm(lotName, aType);

            return curViewCstm;
        }
        /// <summary>
        /// Same three-step fallback, applied to presentation-object customizations.
        /// </summary>
        public AlfaPresObjectCstm GetPresentationObjectCustomization(string aName, bool bExactMatch)
        {
            if (!BackwardCompatibiltyMode)
                return null;

            if(bExactMatch)
                return items.GetPresentationObjectCstm(aName);

            string className = "";
            string stereotypeName = "";
            string lotName = AlfaViewSchemeItem.GetClassAndStereotypeName(aName, ref className, ref stereotypeName);
            AlfaPresObjectCstm curPresentationObjectCstm = null;

            if(className != "" && stereotypeName != "")
                curPresentationObjectCstm = items.GetPresentationObjectCstm(lotName + ":" + className + ":" + stereotypeName);
            
            if(curPresentationObjectCstm == null && className != "")
                curPresentationObjectCstm = items.GetPresentationObjectCstm(lotName + ":" + className);
            
            if(curPresentationObjectCstm == null)
                curPresentationObjectCstm = items.GetPresentationObjectCstm(lotName);

            return curPresentationObjectCstm;
        }
        /// <summary>
        /// Same three-step fallback, applied to report customizations.
        /// </summary>
        public AlfaReportCstm GetReportCustomization(string aName, bool bExactMatch)
        {
            if (!BackwardCompatibiltyMode)
                return null;

            if(bExactMatch)
                return items.GetReportCstm(aName);

            string className = "";
            string stereotypeName = "";
            string lotName = AlfaViewSchemeItem.GetClassAndStereotypeName(aName, ref className, ref stereotypeName);
            AlfaReportCstm curReportCstm = null;

            if(className != "" && stereotypeName != "")
                curReportCstm = items.GetReportCstm(lotName + ":" + className + ":" + stereotypeName);
            
            if(curReportCstm == null && className != "")
                curReportCstm = items.GetReportCstm(lotName + ":" + className);
            
            if(curReportCstm == null)
                curReportCstm = items.GetReportCstm(lotName);

            return curReportCstm;
        }
        /// <summary>
        /// Same three-step fallback, applied to workspace customizations.
        /// </summary>
        public AlfaWorkspaceCstm GetWorkspaceCustomization(string aName, bool bExactMatch)
        {
            if (!BackwardCompatibiltyMode)
                return null;

            if(bExactMatch)
                return items.GetWorkspaceCustomization(aName);

            string className = "";
            string stereotypeName = "";
            string lotName = AlfaViewSchemeItem.GetClassAndStereotypeName(aName, ref className, ref stereotypeName);
            AlfaWorkspaceCstm curWorkspaceCstm = null;

            if(className != "" && stereotypeName != "")
                curWorkspaceCstm = items.GetWorkspaceCustomization(lotName + ":" + className + ":" + stereotypeName);
            
            if(curWorkspaceCstm == null && className != "")
                curWorkspaceCstm = items.GetWorkspaceCustomization(lotName + ":" + className);
            
            if(curWorkspaceCstm == null)
                curWorkspaceCstm = items.GetWorkspaceCustomization(lotName);

            return curWorkspaceCstm;
        }
        /// <summary>
        /// Exact name only, and not gated by BackwardCompatibiltyMode, unlike the other Get
        /// methods.
        /// </summary>
        public AlfaClassCstm GetClassCustomization(string aName)
        {
            return classes[aName];
        }

        /// <summary>
        /// Leaves name, accessibility, visibility, techInfo, POConfigurations, OwnerTag and the
        /// mode flag untouched. Only the two collections and the view map are reset.
        /// </summary>
        public void Clear()
        {
            classes.Clear();
            items.Clear();
            viewMap = new AlfaViewMap();
        }

        public bool IsViewExcluded(string aView)
        {
            // Exact-name GraphicView lookup only. A view with no customization counts as not
            // excluded.
            AlfaViewCstm curViewCstm = GetViewCustomization(aView, AlfaViewDef.Types.GraphicView, true);
            return ((curViewCstm != null) && (curViewCstm.IsExcluded));
        }

        public bool RescanObjectViewName(string anOldName, string aNewName)
        {
            // Returns false and changes nothing when no object view has the old name.
            AlfaObjectViewCstm srchItem = items.GetObjectViewCstm(anOldName);
            if(srchItem != null)
            {
                items.Remove(srchItem);
                srchItem.Name = aNewName;
                items.Add(srchItem);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Changes the name on the stored object and re-keys it in classes under the new name.
        /// </summary>
        public bool RenameClass(string anOldName, string aNewName)
        {
            bool rslt = false;
            // Every class customization whose Name equals anOldName is moved, not only the first.
            AlfaClassCstmArray clCstmsArray = classes.GetAsArray();
            for(int i = 0; i < clCstmsArray.Count; i ++)
            {
                AlfaClassCstm currClassCstm = clCstmsArray[i];
                if(currClassCstm.Name == anOldName)
                {
                    // The entry is removed under the old key before the name changes, then stored
                    // again under the new one.
                    classes.Remove(anOldName);
                    currClassCstm.Name = aNewName;
                    classes[aNewName] = currClassCstm;
                    rslt = true;
                }
            }
            return rslt;
        }
        /// <summary>
        /// Sets ClassSettings on the first class customization with the name. If none exists, it
        /// creates and adds one, yet still returns false. So false means "created", not "nothing
        /// happened".
        /// </summary>
        public bool UpdateClassSettings(string aClassName, string aNewName)
        {
            bool rslt = false;
            AlfaClassCstmArray clCstmsArray = classes.GetAsArray();
            for(int i = 0; i < clCstmsArray.Count; i ++)
            {
                AlfaClassCstm currClassCstm = clCstmsArray[i];
                if(currClassCstm.Name == aClassName)
                {
                    currClassCstm.ClassSettings = aNewName;
                    rslt = true;
                    break;
                }
            }

            if (!rslt)
            {
                // can be added in case if it do not exists!
                AlfaClassCstm currClassCstm = new AlfaClassCstm(aClassName);
                currClassCstm.ClassSettings = aNewName;
                classes.Add(currClassCstm);
            }
            return rslt;
        }
        /// <summary>
        /// Renames only when both the class name and its current ClassSettings match. It returns
        /// false otherwise.
        /// </summary>
        public bool RenameClassSettings(string aClassName, string anOldName, string aNewName)
        {
            bool rslt = false;
            AlfaClassCstmArray clCstmsArray = classes.GetAsArray();
            for(int i = 0; i < clCstmsArray.Count; i ++)
            {
                AlfaClassCstm currClassCstm = clCstmsArray[i];
                if(currClassCstm.Name == aClassName && currClassCstm.ClassSettings == anOldName)
                {
                    currClassCstm.ClassSettings = aNewName;
                    rslt = true;
                }
            }
            return rslt;
        }
        /// <summary>
        /// Removes the whole class customization, not just its settings, and only if its
        /// ClassSettings equals aName.
        /// </summary>
        public bool DeleteClassSettings(string aClassName, string aName)
        {
            bool rslt = false;
            AlfaClassCstmArray clCstmsArray = classes.GetAsArray();
            for(int i = 0; i < clCstmsArray.Count; i ++)
            {
                AlfaClassCstm currClassCstm = clCstmsArray[i];
                if(currClassCstm.Name == aClassName && currClassCstm.ClassSettings == aName)
                {
                    classes.Remove(aClassName);
                    rslt = true;
                }
            }
            return rslt;
        }

        public bool RenameWorkSpace(string anOldName, string aNewName)
        {
            return false;
        }
        /// <summary>
        /// The match is by both name and view type. Views of the same name but another type are
        /// left alone.
        /// </summary>
        public bool RenameView(string anOldName, string aNewName, AlfaViewDef.Types aType)
        {
            bool rslt = false;
            AlfaViewCstm srchItem = items.GetViewCstm(anOldName, aType);
            if(srchItem != null)
            {
                items.Remove(srchItem);
                srchItem.Name = aNewName;
                items.Add(srchItem);
                rslt = true;
            }
            return rslt;
        }
        /// <summary>
        /// Returns false and changes nothing when no presentation object has the old name.
        /// </summary>
        public bool RenamePresentationObject(string anOldName, string aNewName)
        {
            AlfaPresObjectCstm srchItem = items.GetPresentationObjectCstm(anOldName);
            if(srchItem != null)
            {
                items.Remove(srchItem);
                srchItem.Name = aNewName;
                items.Add(srchItem);
                return true;
            }
            else
                return false;
        }
        #endregion Methods

        #region Methods Merging

        /// <summary>
        /// For each class, object view, view, presentation object and report in the source, an
        /// entry is found here by name (views also by type). If none is found, an empty one is
        /// created, and Set then loads the source's content into it. Entries only present here
        /// stay. Workspace customizations, view map, technical info and configuration pairs are not
        /// merged.
        /// </summary>
        public void MergeContent(AlfaViewScheme srcViewScheme)
        {
            AlfaClassCstmArray classCstmsArray = srcViewScheme.classes.GetAsArray();
            for(int i = 0; i < classCstmsArray.Count; i ++)
            {
                AlfaClassCstm curClassCstm = classCstmsArray[i];
                AlfaClassCstm existedClassCstm = GetClassCustomization(curClassCstm.Name);
                if(existedClassCstm == null)
                {
                    existedClassCstm = new AlfaClassCstm(curClassCstm.Name);
                    classes[curClassCstm.Name] = existedClassCstm;
                }
                existedClassCstm.Set(curClassCstm);
            }

            AlfaObjectViewCstmArray objectViewCstmsArray = srcViewScheme.items.GetAllObjectViews();
            for(int i = 0; i < objectViewCstmsArray.Count; i ++)
            {
                AlfaObjectViewCstm currObjectViewCstm = objectViewCstmsArray[i];
                AlfaObjectViewCstm existedObjectViewCstm = items.GetObjectViewCstm(currObjectViewCstm.Name);
                if(existedObjectViewCstm == null)
                {
                    existedObjectViewCstm = new AlfaObjectViewCstm(currObjectViewCstm.Name);
                    items.Add(existedObjectViewCstm);
                }
                existedObjectViewCstm.Set(currObjectViewCstm);
            }

            AlfaViewCstmArray viewCstmsArray = srcViewScheme.items.GetAllViews();
            for(int i = 0; i < viewCstmsArray.Count; i ++)
            {
                AlfaViewCstm currViewCstm = viewCstmsArray[i];
                AlfaViewCstm existedViewCstm = items.GetViewCstm(currViewCstm.Name, currViewCstm.Type);
                if(existedViewCstm == null)
                {
                    // A new view starts with the source's IsExcluded flag, because the constructor
                    // requires one before Set runs.
                    existedViewCstm = new AlfaViewCstm(currViewCstm.Name, currViewCstm.Type, currViewCstm.IsExcluded);
                    items.Add(existedViewCstm);
                }
                existedViewCstm.Set(currViewCstm);
            }

            AlfaPresObjectCstmArray presentationObjectCstmsArray = srcViewScheme.items.GetAllPresentationObjects();
            for(int i = 0; i < presentationObjectCstmsArray.Count; i ++)
            {
                AlfaPresObjectCstm currPresentationObjectCstm = presentationObjectCstmsArray[i];
                AlfaPresObjectCstm existedPresentationObjectCstm = items.GetPresentationObjectCstm(currPresentationObjectCstm.Name);
                if(existedPresentationObjectCstm == null)
                {
                    existedPresentationObjectCstm = new AlfaPresObjectCstm(currPresentationObjectCstm.Name);
                    items.Add(existedPresentationObjectCstm);
                }
                existedPresentationObjectCstm.Set(currPresentationObjectCstm);
            }

            AlfaReportCstmArray reportCstmsArray = srcViewScheme.items.GetAllReports();
            for(int i = 0; i < reportCstmsArray.Count; i ++)
            {
                AlfaReportCstm currReportCstm = reportCstmsArray[i];
                AlfaReportCstm existedReportCstm = items.GetReportCstm(currReportCstm.Name);
                if(existedReportCstm == null)
                {
                    existedReportCstm = new AlfaReportCstm(currReportCstm.Name);
                    items.Add(existedReportCstm);
                }
                existedReportCstm.Set(currReportCstm);
            }
        }
        #endregion

        #region Methods Rescan

        /// <summary>
        /// Takes the items out and puts each back through Add, so every item is filed again from
        /// its current name and type.
        /// </summary>
        public void RescanItems()
        {
            AlfaViewSchemeItemArray itemsArray = items.GetAsArray();
            items.Clear();
            for(int i = 0; i < itemsArray.Count; i ++)
                items.Add(itemsArray[i]);
        }
        #endregion
    }
    #endregion
}
