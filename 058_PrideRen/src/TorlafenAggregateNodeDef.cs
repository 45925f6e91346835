/*
 * Describes how objects of one model class appear as aggregate nodes: which dotted property paths
 * feed in and out, which groups apply, which properties are shown and what child node threshold is
 * used, plus a list that resolves the definition for a class name. Callers fill in the
 * definitions. CreateShowProps then merges the input and output paths, and GetValueTypes resolves
 * each path to a value type against the model source. SetChildNodeThreshold combines a
 * diagram-wide limit, read by GetGeneralChildNodeThreshold, with the node description's own limit.
 * List lookups try the exact class name first and then fall back to parent classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ObdaLix;

using QuanoLix;

using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// class TorlafenAggregateNodeDef
	/// </summary>

	
	public class AlfaAggregateNodeDef
	{
		/// <summary>
		/// Name of the model class this definition covers; the list below matches it exactly or
		/// through HasParent, and GetValueTypes resolves it against the model source.
		/// </summary>
		private string className = "";
		private AlfaStrArray inputProps = new AlfaStrArray();
		private AlfaStrArray outputProps = new AlfaStrArray();
		private ArrayList groups = new ArrayList();
		private AlfaStrArray showProps = new AlfaStrArray();
        private AlfaClass nodeClass = null;
        private AlfaNodeDescription nodeDef = null;
        /// <summary>
        /// -1 means no threshold is set, and SetChildNodeThreshold treats -1 the same way when it
        /// combines limits.
        /// </summary>
        private int childNodeThreshold = -1;
        
        /// <summary>
        /// Filled by GetValueTypes with one entry per path of the combined input-then-output list,
        /// in that order; it stays null until then, and also when that list is empty.
        /// </summary>
        internal AlfaValueType[] valueTypes = null;
                        
        #region Methods

        public AlfaAggregateNodeDef()
        {
        }
	
        /// <summary>
        /// Copies the source's settings; the three string arrays are filled into this instance's
        /// own arrays, and Groups gets a new list holding the source's group entries, so adding or
        /// removing groups later does not change the source's list.
        /// </summary>
        public AlfaAggregateNodeDef(AlfaAggregateNodeDef aDef)
        {
            className = aDef.className;
            inputProps.Add(aDef.inputProps);
            outputProps.Add(aDef.outputProps);
            showProps.Add(aDef.showProps);
            nodeClass = aDef.nodeClass;
            nodeDef = aDef.nodeDef;
            childNodeThreshold = aDef.childNodeThreshold;
            
            for(int i = 0; i < aDef.Groups.Count; i++)
            {
                groups.Add(aDef.Groups[i]);
            }
            
        }
        
        public int ChildNodeThreshold
        {
            set
            {
                childNodeThreshold = value;
            }
            
            get
            {
                return childNodeThreshold;
            }
        }
        
        public string ClassName
        {
            set
            {
                className = value;
            }
            
            get
            {
                return className;
            }
        }
        
        public AlfaStrArray InputProps
        {
            get
            {
                return inputProps;
            }
        }
        
        public AlfaStrArray OutputProps
        {
            get
            {
                return outputProps;
            }
        }
        
        public AlfaClass NodeClass
        {
            set
            {
                nodeClass = value;
            }
            
            get
            {
                return nodeClass;
            }
        }
        
        public AlfaNodeDescription NodeDef
        {
            set
            {
                nodeDef = value;
            }
            
            get
            {
                return nodeDef;
            }
        }

        public ArrayList Groups
        {
            get
            {
                return groups;
            }
        }
        
        public AlfaStrArray ShowProps
        {
            get
            {
                return showProps;
            }
        }
        
        /// <summary>
        /// Picks the smaller of the general limit and the node description's own limit, treating -1
        /// as unset on either side. Examples: general 10 and node 5 gives 5; general 10 and node 20
        /// gives 10; general -1 and node 20 gives 20; node -1, or no NodeDef, keeps the general
        /// value.
        /// </summary>
        public void SetChildNodeThreshold(int aGeneralChildNodeThreshold)
        {
            childNodeThreshold = aGeneralChildNodeThreshold;
            
            if(nodeDef != null)
            {
                if(nodeDef.ChildNodeThreshold != -1)
                {
                    if(aGeneralChildNodeThreshold == -1 || nodeDef.ChildNodeThreshold < aGeneralChildNodeThreshold)
                    {
                        childNodeThreshold = nodeDef.ChildNodeThreshold;
                    }
                }
            }
        }
        
        /// <summary>
        /// Replaces showProps with a new array rather than clearing it, so a ShowProps reference
        /// fetched earlier still holds the old contents; input paths come before output paths.
        /// </summary>
        public void CreateShowProps()
        {
            showProps = new AlfaStrArray();
            showProps.Adjoin(inputProps);
            showProps.Adjoin(outputProps);
        }

        /// <summary>
        /// Returns the first group, in list order, whose class aClass.HasParent accepts and whose
        /// id string equals anIdString; it returns null when nothing matches or Groups is empty.
        /// </summary>
        public AlfaNodeGroup FindNodeGroup(AlfaClass aClass, string anIdString)
        {
            for(int i = 0; i < groups.Count; i++)
            {
                AlfaNodeGroup group = (AlfaNodeGroup)groups[i];
                
                if(aClass.HasParent(group.ClassName))
                {
                    if(group.ToIdString() == anIdString)
                    {
                        return group;
                    }
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Appends the matching groups to the caller's list and then sorts the whole list,
        /// including any entries it held before the call.
        /// </summary>
        public void GetClassNodeGroups(AlfaClass aClass, List<AlfaNodeGroup> classGroups)
        {
            for(int i = 0; i < groups.Count; i++)
            {
                AlfaNodeGroup group = (AlfaNodeGroup)groups[i];
                
                if(aClass.HasParent(group.ClassName))
                {
                    classGroups.Add(group);
                }
            }
            
            // Puts List groups ahead of all other group types; two groups that are both List, or
            // both not List, compare equal, and because List<T>.Sort is not stable their relative
            // order is not guaranteed.
            classGroups.Sort((g1, g2) =>
            {
                if (g2.GroupType != g1.GroupType)
                {
                    if (g1.GroupType == NodeGroupType.List)
                    {
                        return -1;
                    }
                    else if (g2.GroupType == NodeGroupType.List)
                    {
                        return 1;
                    }
                }
                return 0;
            });

        }
        
        /// <summary>
        /// Resolves each path in the combined input-then-output list to a value type, indexing
        /// valueTypes the same way as that list. Throws when the class is unknown, when a path
        /// segment names no property, or when a non-final segment has no type information.
        /// </summary>
        internal void GetValueTypes(AlfaModelSource ms)
        {
            AlfaClass nodeClass = ms.FindClassByName(className);
            
            if(nodeClass == null)
            {
                throw new PrideRenException(String.Format(Tr.Translate("AlfaDataTree: GetValueTypes Class {0} does not exist."), className));
            }

            AlfaStrArray props = new AlfaStrArray();
            props.Adjoin(inputProps);
            props.Adjoin(outputProps);
            
            // Returns without touching valueTypes, so any earlier result is kept.
            if(props.Count == 0)
            {
                return;
            }
            
            valueTypes = new AlfaValueType[props.Count];
            
            AlfaStrArray temp = new AlfaStrArray();
            
            for(int i = 0; i < props.Count; i++)
            {
                // These two tokens stand for the node's class name and class caption rather than
                // for a property, and are typed as strings.
                if(props[i] == "<ClassName>")
                {
                    valueTypes[i] = AlfaValueType.String;
                    continue;
                }
                if (props[i] == "<ClassCaption>")
                {
                    valueTypes[i] = AlfaValueType.String;
                    continue;
                }
                // Splits a dotted path into segments, e.g. "Owner.Name" into "Owner" and "Name".
                temp.Set(props[i], '.');
                
                // Walks the path: each non-final segment's first TypeInfo entry names the class in
                // which the next segment is looked up, and the final segment's Type becomes the
                // result. For "Owner.Name", Owner is looked up on the node class, the class named
                // by its TypeInfo[0] supplies Name, and Name's Type is stored.
                AlfaClass cls = nodeClass;
                
                for(int j = 0; j < temp.Count; j++)
                {
                    AlfaProperty prop = cls.GetProperty(temp[j]);
                    
                    if(prop == null)
                    {
                        throw new PrideRenException(Tr.Translate("Invalid property name") + " " + props[i] + ":" + temp[j]);
                    }
                    
                    if(j == temp.Count - 1)
                    {
                        valueTypes[i] = prop.Type;
                        break;
                    }
                    if(prop.TypeInfo.Count == 0)
                    {
                        throw new PrideRenException(Tr.Translate("Invalid property type") + " " + props[i] + ":" + temp[j]);
                    }
                    
                    cls = ms.FindClassByName(prop.TypeInfo[0]);
                } 
            }
        }
        
        
        /// <summary>
        /// Reads the diagram-wide child node threshold from the first ChildNodeThreshold attribute
        /// in the DiagramInformationFlowDef XML object definition. Returns -1 when there is no
        /// model source, no definition, empty XML, no such attribute, or a value that XmlConvert
        /// cannot read as an Int32.
        /// </summary>
        public static int GetGeneralChildNodeThreshold(AlfaModelSource ms)
        {
            int childNodeThreshold = -1;

            if(ms != null)
            {
                AlfaXmlObject def = ms.ViewManager.GetXmlObjectDef("DiagramInformationFlowDef");

                if(def != null && def.XmlDef != "")
                {
                    System.Xml.XPath.XPathNavigator xPath = AlfaXMLUtils.GetNavigator(def.XmlDef);
                    
                    XmlNodeArray nodes = new XmlNodeArray();
                    AlfaXMLUtils.FindAttributeNodes(xPath, "ChildNodeThreshold", nodes);
                    
                    if(nodes.Count > 0)
                    {
                        try
                        {
                            childNodeThreshold = System.Xml.XmlConvert.ToInt32(nodes[0].Value);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            
            
            return childNodeThreshold;
        }
        
        #endregion Methods
    }
    
    /// <summary>
    /// List of TorlafenAggregateNodeDef objects that can look up the definition for a class name.
    /// </summary>
	public class AlfaAggregateNodeDefArray : ArrayList
	{
        #region Fields
        
        /// <summary>
        /// Used only for the parent-class fallback in Find and FindNodeDef; when it is null,
        /// lookups match exact class names only.
        /// </summary>
        AlfaModelSource ms = null;
        
        #endregion Fields
        
        #region Constructors


        public AlfaAggregateNodeDefArray(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
        }
		
        #endregion Constructors

        #region Properties
        
        public new AlfaAggregateNodeDef this[int index]
        {
            get
            {
                return (AlfaAggregateNodeDef)base[index];
            }
            
            set
            {
                base[index] = value;
            }
        }

        #endregion Properties

        #region Methods
	
        /// <summary>
        /// First looks for an exact class name match. Only if there is none does it resolve the
        /// class and return the first definition, in list order, whose class that class has as a
        /// parent, so earlier entries win when several ancestors are defined.
        /// </summary>
        public AlfaAggregateNodeDef Find(string aClassName)
        {
            for(int i = 0; i < Count; i++)
            {
                AlfaAggregateNodeDef def = this[i];
                    
                if(def.ClassName == aClassName)
                {
                    return def;
                }
            }
            
            // try parent classes
            if(ms != null)
            {
                AlfaClass cls = ms.FindClassByName(aClassName);
                
                if(cls != null)
                {
                    for(int i = 0; i < Count; i++)
                    {
                        AlfaAggregateNodeDef def = this[i];
                        
                        if(cls.HasParent(def.ClassName))
                        {
                            return def;
                        }
                    }
                }
            }
                
            return null;
        }
        
        /// <summary>
        /// Uses the same two-step lookup as Find but returns the matched definition's NodeDef,
        /// which can itself be null.
        /// </summary>
        public AlfaNodeDescription FindNodeDef(string aClassName)
        {
            for(int i = 0; i < Count; i++)
            {
                AlfaAggregateNodeDef def = this[i];
                    
                if(def.ClassName == aClassName)
                {
                    return def.NodeDef;
                }
            }
            
            // try parent classes
            if(ms != null)
            {
                AlfaClass cls = ms.FindClassByName(aClassName);
                
                if(cls != null)
                {
                    for(int i = 0; i < Count; i++)
                    {
                        AlfaAggregateNodeDef def = this[i];
                        
                        if(cls.HasParent(def.ClassName))
                        {
                            return def.NodeDef;
                        }
                    }
                }
            }
                
            return null;
        }
        
        /// <summary>
        /// Rebuilds the shown properties of every definition in the list.
        /// </summary>
        public void CreateShowProps()
        {
            for(int i = 0; i < Count; i++)
            {
                AlfaAggregateNodeDef def = this[i];
                
                def.CreateShowProps();
            }
        }
        #endregion Methods
	}
}
