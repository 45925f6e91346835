/*
 * Describes diagram configuration: toolbox groups, node presentations, node groups, diagram
 * sources, object images, connection decorations, and queries with parameters. Each XML type
 * follows one pattern. ReadXml calls Reset, reads attributes from the current element, and then
 * reads forward to that element's own end tag. WriteXml emits one element whose attributes mirror
 * those fields. Images and decorations store their picture as a "group:item" source string, which
 * they build and split through the static helpers on AlfaDiagramSource. AlfaDiagramSource also
 * writes itself to a binary buffer, so its Put and Get sequences must stay in the same order.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using System.Xml;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using Newtonsoft.Json;

namespace QuanoLix
{
  /// <summary>
  /// A toolbox group: a group name plus an ordered list of item names. Equality and hashing use
  /// only the group name.
  /// </summary>
  public class AlfaToolboxItemDescription: IAlfaXmlSerializable
  {
    public AlfaToolboxItemDescription()
    {}
    
    #region XML
    
    protected string groupName = "";
    /// <summary>
    /// Filled by ReadXml. Items has no setter, so callers change the contents through the list
    /// object itself.
    /// </summary>
    protected AlfaStrArray items = new AlfaStrArray();
    
    public string    XmlElementTag {get {return "ToolboxItemDescription";}}
    
    public string    GroupName {get {return groupName; } set {groupName = value;}}
    
    public AlfaStrArray       Items {get {return items; }}
    
    public string    ShowName {get {return groupName; } }
    
    /// <summary>
    /// Only the group name is required; a group with no items still counts as defined.
    /// </summary>
    public bool      IsDefined {get {return groupName != ""; } }

    /// <summary>
    /// Item lists are ignored, so two descriptions with the same group name but different items
    /// compare equal. This matches GetHashCode.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
          
      if (! (obj is AlfaToolboxItemDescription))
        return false;
          
      if (obj == this)
        return true;
          
      AlfaToolboxItemDescription tmp = (AlfaToolboxItemDescription) obj;
      return (this.groupName == tmp.groupName);
    }

    public override int GetHashCode()
    {
      // Throws NullReferenceException if GroupName was set to null.
      return groupName.GetHashCode();
    }

    protected void Reset()
    {
      groupName = "";
      items.Clear();
   }

   public   void ReadXml(XmlReader reader)
   {
      // Clearing first means a missing attribute leaves the default rather than a value from an
      // earlier read.
      Reset();
      string tmp;

		  tmp = reader.GetAttribute("GroupName");
		  if (tmp != null)
  	    groupName = tmp;
    
      // MoveToElement brings the reader back from any attribute to the element, so IsEmptyElement
      // describes the element itself. An empty element has no end tag, and looping here would
      // consume sibling nodes.
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;
		  // Every Item element found before the closing ToolboxItemDescription tag contributes its
		  // Name, even if nested deeper. Items without a Name attribute are skipped. The loop also
		  // stops if the stream runs out.
		  for (; reader.Read();) 
      {
        switch (reader.NodeType) 
        {
          case XmlNodeType.Element:
            if (reader.Name == "Item")
            {
              tmp = reader.GetAttribute("Name");
		          if (tmp != null)
  	            items.Adjoin(tmp);
            }
            break;
          case XmlNodeType.EndElement:
            if (reader.Name == "ToolboxItemDescription")
              return;
            break;
        }
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XmlElementTag);  	
      
      writer.WriteAttributeString("GroupName", groupName);
      
      // Writes one Item child per entry in list order, which is the order ReadXml adds them back.
      for(int i=0; i<items.Count; i++)
      {
        writer.WriteStartElement("Item");  	
        writer.WriteAttributeString("Name", items[i]);
        writer.WriteEndElement();
      }

      writer.WriteEndElement();
    }
    #endregion
  }
  

  /// <summary>
  /// Links a node name to a diagram class and a property. The element has no child content.
  /// </summary>
  public class AlfaNodePresentation: IAlfaXmlSerializable
  {
    
    public AlfaNodePresentation()
    {}
    
    #region XML

    protected string name = "";
    protected string diagramClass = "";
    protected string property = "";
    
    [JsonIgnore]
    public string    XmlElementTag {get {return "NodePresentation";}}
    
    public string    Name {get {return name; } set {name = value;}}
    
    public string    DiagramClass {get {return diagramClass; } set {diagramClass = value;}}
    
    public string    Property {get {return property; } set {property = value;}}
    
    public override string ToString()
    {
      // Missing parts show as "???" in the order name, property, class, with a trailing space. For
      // example, name "Order", property "", class "Chart" gives "Order ??? Chart ".
      return ""+ (name==""? "???" : name) + " " +
          (property==""? "???" : property)  + " " +
          (diagramClass==""? "???" : diagramClass)  + " ";
    }
    
    [JsonIgnore]
    public bool      IsDefined {get {return name != "" && property != "" && diagramClass != ""; } }

    protected void Reset()
    {
      name = "";
      diagramClass = "";
      property = "";
   }

   public   void ReadXml(XmlReader reader)
   {
      Reset();
      string tmp;

		  tmp = reader.GetAttribute("Name");
		  if (tmp != null)
  	    name = tmp;
    
		  tmp = reader.GetAttribute("DiagramClass");
		  if (tmp != null)
  	    diagramClass = tmp;

		  tmp = reader.GetAttribute("Property");
		  if (tmp != null)
  	    property = tmp;
    
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;
        
		  // Skips any child content until the matching end tag, leaving the reader on it.
		  for (; reader.Read();) 
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "NodePresentation")
          return;
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XmlElementTag);  	
      
      writer.WriteAttributeString("Name", name);
      writer.WriteAttributeString("DiagramClass", diagramClass);
      writer.WriteAttributeString("Property", property);
      
      writer.WriteEndElement();
    }
    #endregion
  }
  
  /// <summary>
  /// Describes a group of nodes of one class inside a group class. Membership comes from a
  /// property, a back property, or a query, chosen by groupType, plus arrangement and display
  /// settings.
  /// </summary>
  public class AlfaNodeGroup: IAlfaXmlSerializable
  {
    public AlfaNodeGroup(string aGroupClassName)
    {
      groupClassName = aGroupClassName;
    }
    /// <summary>
    /// Copies every field, including groupClassName, which XML reading never sets.
    /// </summary>
    public AlfaNodeGroup(AlfaNodeGroup aGroup)
    {
      groupClassName = aGroup.groupClassName;
      className      = aGroup.className;
      property       = aGroup.property;
      backProperty   = aGroup.backProperty;
      arrangeItemName = aGroup.arrangeItemName;
      arrangeType    = aGroup.arrangeType;
      arrangeCount   = aGroup.arrangeCount;
      groupType      = aGroup.groupType;
      caption        = aGroup.caption;
      query          = aGroup.query;
      infoMessage    = aGroup.infoMessage;
    }
    /// <summary>
    /// Used by Newtonsoft.Json. GroupClassName is marked JsonIgnore, so a group built from JSON
    /// keeps an empty groupClassName unless it is set afterwards.
    /// </summary>
    [JsonConstructor]
    public AlfaNodeGroup()
    {}
    
    #region XML

    protected string infoMessage = "";
    
    public string    InfoMessage {get {return infoMessage; } set {infoMessage = value;}}
    
    protected NodeGroupType groupType = NodeGroupType.PropertyBased;
    public NodeGroupType GroupType      {get {return groupType;}  set {groupType = value; }}
    
    protected string caption = "";
    public string    Caption     {get {return caption;}    set {caption     = value; }}
    
    protected string query = "";
    public string    Query       {get {return query;}      set {query       = value; }}

    /// <summary>
    /// Not read or written by the XML methods and not cleared by Reset. It comes only from a
    /// constructor or the setter, so it survives reloading.
    /// </summary>
    protected string groupClassName = "";
    [JsonIgnore]
    public string    XmlElementTag {get {return "NodeGroup";}}
    [JsonIgnore]
    public string    GroupClassName {get {return groupClassName; } set {groupClassName = value;}}
    
    protected string className = "";
    public string    ClassName {get {return className; } set {className = value;}}
    
    protected string property = "";
    public string    Property {get {return property; } set {property = value;}}
    
    protected string backProperty = "";
    public string    BackProperty {get {return backProperty; } set {backProperty = value;}}
    
    protected string arrangeItemName = "";
    public string    ArrangeItemName {get {return arrangeItemName; } set {arrangeItemName = value;}}
    
    /// <summary>
    /// Holds the enum's default value until Reset assigns None.
    /// </summary>
    protected AlfaArrangeType arrangeType;
    public  AlfaArrangeType  ArrangeType {get {return arrangeType; } set {arrangeType = value;}}
    
    /// <summary>
    /// ReadXml falls back to 1, and WriteXml omits the attribute when the count is 1.
    /// </summary>
    protected int arrangeCount = 1;
    public  int    ArrangeCount {get {return arrangeCount; } set {arrangeCount = value;}}

    
    /// <summary>
    /// Accepts either another node group or a comma string in one of the forms ToCommaString
    /// produces.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (obj == this)
        return true;
          
      if (obj is AlfaNodeGroup)
      {
        AlfaNodeGroup tmpGrp = (AlfaNodeGroup)obj;

        // Group class, class and type must match before the type-specific field is compared.
        if (groupClassName != tmpGrp.groupClassName ||
            className != tmpGrp.className ||
            groupType != tmpGrp.groupType)
          return false;

        // Two node groups are equal when the field that matches their type is equal: property,
        // back property or query.
        if (groupType == NodeGroupType.PropertyBased && property == tmpGrp.property)
          return true;

        if (groupType == NodeGroupType.BackPropertyBased && backProperty == tmpGrp.backProperty)
          return true;

        if (groupType == NodeGroupType.QueryBased && query == tmpGrp.query)
          return true;
     
        return false;
      }
          
      if (obj is string)
      {
        // The string is split on commas, so a name containing a comma changes the part count and
        // fails the count checks below.
        AlfaStrArray tmpArr = new AlfaStrArray((string)obj, ',');
        if (tmpArr.Count < 1)
          return false;

        string tmpHeader = tmpArr[0];

        // Check header of node group - two versions supported: NodeGroup or NodeGroupV2
        if (tmpHeader != "NodeGroup" && tmpHeader != "NodeGroupV2")
          return false;

        // Matches strings such as "NodeGroup,Folder,Doc,Items" against groupClassName "Folder",
        // className "Doc" and property "Items". groupType is not compared in this branch.
        if (tmpHeader == "NodeGroup")    // ------------------------------- Version 1
        {
          if (tmpArr.Count != 4)
            return false;

          return ( 
                    groupClassName == tmpArr[1] &&
                    className       == tmpArr[2] &&
                    property       == tmpArr[3]);
        }
        else              // ---------------------------------------------- Version 2
        {
          // Matches strings such as "NodeGroupV2,Folder,Doc,BackPropertyBased,Owner"; the fourth
          // part must be the enum name.
          if (tmpArr.Count != 5)
            return false;

          // Enum ToString yields the member name, the same text ToCommaString writes.
          string tmpType = groupType.ToString();
        
          if (groupClassName == tmpArr[1] && 
              className       == tmpArr[2] &&
              tmpType      == tmpArr[3])
          {
            // Unlike the instance comparison, a V2 string matches only a BackPropertyBased group;
            // any other group type makes this return false.
            if (groupType == NodeGroupType.BackPropertyBased && backProperty == tmpArr[4])
              return true;
          }

          return false;
        }
      }

      return false;
    }

    public override int GetHashCode()
    {
      // Uses only fields that Equals compares, so equal groups share a hash. A group and the
      // string from its ToCommaString also hash alike, which fits the string branch of Equals.
      return ToCommaString().GetHashCode();
    }

    /// <summary>
    /// Builds "type key class", where the key is the field for the group type. For example,
    /// BackPropertyBased with back property "Owner" and an empty class gives "BackPropertyBased
    /// Owner ???". For query groups the text is "Query defined", not the query itself.
    /// </summary>
    public override string ToString()
    {
      string tmp = "";
      tmp += groupType +" ";
      
      if (groupType == NodeGroupType.PropertyBased)
        tmp += property==""? "???" : property;

      if (groupType == NodeGroupType.BackPropertyBased)
        tmp += backProperty==""? "???" : backProperty;
                    
      if (groupType == NodeGroupType.QueryBased)
        tmp += query==""? "???" : "Query defined";

      tmp += " ";
      tmp += className==""? "???" : className;
   
      return tmp;
    }

    /// <summary>
    /// PropertyBased groups give the four-part "NodeGroup,G,C,P" form. Other types give
    /// "NodeGroupV2,G,C,Type," followed by the back property. Query groups end with the trailing
    /// comma and carry no query text.
    /// </summary>
    public string ToCommaString()
    {
      if (groupType == NodeGroupType.PropertyBased)
        return "NodeGroup,"+ groupClassName + "," + className + "," + property;
      else
      {
        string tmp = "NodeGroupV2,"+ groupClassName + "," + className + "," + groupType + ",";
        if (groupType == NodeGroupType.BackPropertyBased)
          tmp +=  backProperty;

        return tmp;
      }
    }

    /// <summary>
    /// Type name, a space, then the property or back property. Query groups yield only the type and
    /// the space; neither class name is included.
    /// </summary>
    public string ToIdString()
    {
      string tmp = "";
      tmp += groupType +" ";
      
      if (groupType == NodeGroupType.PropertyBased)
        tmp += property;

      if (groupType == NodeGroupType.BackPropertyBased)
        tmp += backProperty;

      return tmp;
    }

    [JsonIgnore]
    public string    ShowName {get 
    {
      string tmp = caption;
      if (string.IsNullOrEmpty(tmp))
      {
        tmp = className;
        tmp = tmp + " in " + groupClassName;
      }
      
      return tmp; 
    } }
    
    [JsonIgnore]
    public bool      IsDefined 
    {get {
      // A class name is always required, then the field belonging to the group type.
      // groupClassName is not checked.
      if (className == "")
        return false;

      if (groupType == NodeGroupType.PropertyBased)     
        return property != "";

      if (groupType == NodeGroupType.BackPropertyBased) 
        return backProperty != "";

      if (groupType == NodeGroupType.QueryBased)        
        return query != "";

      return false;
    } }

    /// <summary>
    /// groupClassName is deliberately left alone; every other field returns to the default that
    /// WriteXml omits or ReadXml expects.
    /// </summary>
    protected void Reset()
    {
      className = "";
      property = "";
      backProperty = "";
      arrangeItemName = "";
      
      arrangeType = AlfaArrangeType.None;
      arrangeCount = 1;
      groupType = NodeGroupType.PropertyBased;
      caption = "";
      query = "";
      infoMessage = "";
   }

   public   void ReadXml(XmlReader reader)
   {
      Reset();
      string tmp;

		  tmp = reader.GetAttribute("ClassName");
		  if (tmp != null)
  	    className = tmp;
    
		  tmp = reader.GetAttribute("Property");
		  if (tmp != null)
  	    property = tmp;
    
		  tmp = reader.GetAttribute("BackProperty");
		  if (tmp != null)
  	    backProperty = tmp;
    
		  tmp = reader.GetAttribute("ArrangeItemName");
		  if (tmp != null)
  	    arrangeItemName = tmp;
    
		  tmp = reader.GetAttribute("ArrangeType");
		  // Enum.Parse throws on a name that is not a member of TorlafenArrangeType, and the name
		  // is case-sensitive.
		  if (tmp != null)
  	    arrangeType = (AlfaArrangeType) Enum.Parse(typeof(AlfaArrangeType), tmp);
    
		  // XmlConvert.ToInt32 throws on non-numeric text or a value outside the Int32 range.
		  tmp = reader.GetAttribute("ArrangeCount");
		  if (tmp != null)
  	    arrangeCount = XmlConvert.ToInt32(tmp);
    
		  // A missing GroupType means PropertyBased, matching WriteXml, which omits the attribute
		  // for that type.
		  tmp = reader.GetAttribute("GroupType");
		  if (tmp != null)
  	    groupType = (NodeGroupType) Enum.Parse(typeof(NodeGroupType), tmp);
    
      tmp = reader.GetAttribute("Caption");
		  if (tmp != null)
  	    caption = tmp;
    
      tmp = reader.GetAttribute("Query");
		  if (tmp != null)
  	    query = tmp;
    
      tmp = reader.GetAttribute("InfoMessage");
		  if (tmp != null)
  	    infoMessage = tmp;
        
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;
        
		  for (; reader.Read();) 
      {
        // Skips any child content and stops on this group's end tag.
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "NodeGroup")
          return;
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      // ClassName, Property and ArrangeType are always written. The other attributes appear only
      // when they differ from the Reset defaults, so a write followed by ReadXml restores the same
      // values.
      writer.WriteStartElement(XmlElementTag);  	
      
      writer.WriteAttributeString("ClassName", className);
      writer.WriteAttributeString("Property",  property);
      if (backProperty != "")
        writer.WriteAttributeString("BackProperty",  backProperty);
      if (arrangeItemName != "")
        writer.WriteAttributeString("ArrangeItemName",  arrangeItemName);

      writer.WriteAttributeString("ArrangeType", arrangeType.ToString());
      if (arrangeCount != 1)
        writer.WriteAttributeString("ArrangeCount", XmlConvert.ToString(arrangeCount));
      
      if (groupType != NodeGroupType.PropertyBased)
        writer.WriteAttributeString("GroupType",   groupType.ToString());
      
      if (caption != "")
        writer.WriteAttributeString("Caption",    caption);
      if (query != "")
        writer.WriteAttributeString("Query",      query);
      if (infoMessage != "")
        writer.WriteAttributeString("InfoMessage",  infoMessage);
      
      writer.WriteEndElement();
    }
    #endregion

    /// <summary>
    /// Alternate accessor for Query that trims on assignment. Assigning null throws because Trim is
    /// called on it.
    /// </summary>
    [JsonIgnore]
    public string NativeSqlEditor
    {
      get    {return Query;}
      set    {Query = value.Trim();}
    }

    /// <summary>
    /// Same behaviour as NativeSqlEditor; both read and write the same Query value.
    /// </summary>
    [JsonIgnore]
    public string AQLEditor
    {
      get    {return Query;}
      set    {Query = value.Trim(); }
    }
  }

  /// <summary>
  /// Identifies a diagram either by group and diagram name or by an object reference. It also holds
  /// the static helpers that build and split ':'-separated source strings.
  /// </summary>
  public class AlfaDiagramSource
  {
    #region Static

    public static string StaticPrefix = "Static";
    public static string ReferencePrefix = "Reference";

    /// <summary>
    /// Splits on ':'. For example, "Shapes:Box" sets group "Shapes" and item "Box", while "Shapes"
    /// sets only the group. Missing parts leave the ref arguments as they were, and parts past the
    /// second are ignored.
    /// </summary>
    public static void ParseItemSourceString(string anItemSource, ref string aGroupName, ref string anItemName)
    {
      AlfaStrArray tmpArr = new AlfaStrArray(anItemSource, ':');
      if (tmpArr.Count > 0)
        aGroupName = tmpArr[0];
      if (tmpArr.Count > 1)
        anItemName = tmpArr[1];
    }
    /// <summary>
    /// Same split as the ref overload, but missing parts come back as empty strings.
    /// </summary>
    public static (string groupName, string itemName) ParseItemSourceString(string anItemSource)
    {
      string groupName = "";
      string itemName = "";

      AlfaStrArray tmpArr = new AlfaStrArray(anItemSource, ':');
      if (tmpArr.Count > 0)
        groupName = tmpArr[0];
      if (tmpArr.Count > 1)
        itemName = tmpArr[1];

      return (groupName, itemName);
    }

    /// <summary>
    /// True when the text contains any colon, which is the separator the parse methods split on.
    /// </summary>
    public static bool IsQualified(string anItemSource)
    {
      return anItemSource.IndexOf(':') >= 0;
    }

    /// <summary>
    /// Inverse of the parse methods: ("Shapes","Box") gives "Shapes:Box", and ("Shapes","") gives
    /// just "Shapes".
    /// </summary>
    public static string GetSourceString(string aGroupName, string anItemName)
    {
      string tmpStr = aGroupName;
      if (anItemName != "")
      {
        tmpStr += ":";
        tmpStr += anItemName;
      }
      return tmpStr;
    }

    /// <summary>
    /// For example, ("Doc","Main") gives "Static:Doc:Main", the three-part form Set treats as
    /// static.
    /// </summary>
    public static string GetStaticSourceString(string aClassName, string anItemName)
    {
      return StaticPrefix + ":" + aClassName + ":" + anItemName;
    }
    /// <summary>
    /// Places the reference's string form after the Reference prefix. Set recognizes this form only
    /// when the colon split yields exactly two parts.
    /// </summary>
    public static string GetStaticSourceString(AlfaReference aRef)
    {
      return ReferencePrefix + ":" + aRef;
    }

    /// <summary>
    /// Throws a plain Exception when the name contains any listed character. The colon is listed
    /// because it separates the parts of source strings.
    /// </summary>
    public static void CheckName(string aName)
    {
      char[] wrongChars = { '\\', '/', '*', '?', '\"', '<', '>', '|', '(', ')', '\'', ':' };
      // This list exists only to format the error message.
      AlfaStrArray chars = new AlfaStrArray();
      for (int ndx = 0; ndx < wrongChars.Length; ndx++)
        chars.Add(wrongChars[ndx].ToString());

      if (aName.IndexOfAny(wrongChars) > -1)
      {
        throw new Exception(String.Format("Name can not contain one of {0} characters", chars.ToCommaString()));
      }
    }

    #endregion


    protected   string groupName = "";          // Group view name
    protected   string diagramName = "";        // Diagram View name
    protected bool bStaticDiagram;                // Defines whether the diagram relates to certain object (dc, cl, mt)
    protected AlfaReference diagramRef = new AlfaReference();   // Reference to the diagram (cl, dc or mt).

    /// <summary>
    /// Leaves a non-static source with empty names and a new reference.
    /// </summary>
    public AlfaDiagramSource()                                     // Programmer should use carefully
    {
    }
    public AlfaDiagramSource(string aDiagramSource)
    {
      Set(aDiagramSource);
    }
    public AlfaDiagramSource(AlfaReference aDiagramRef)
    {
      diagramRef = aDiagramRef;
      bStaticDiagram = true;
    }
    public AlfaDiagramSource(string aGroupName, string aDiagramName)
    {
      groupName = aGroupName;
      diagramName = aDiagramName;
      bStaticDiagram = false;
    }

    public string GroupName { get { return groupName; } set { groupName = value; } }
    public string DiagramName { get { return diagramName; } set { diagramName = value; } }
    public AlfaReference DiagramRef { get { return diagramRef; } set { diagramRef = value; } }
    public bool StaticDiagram { get { return bStaticDiagram; } set { bStaticDiagram = value; } }


    /// <summary>
    /// Writes a leading tag value of 100, then the fields. GetFromBuffer must read them in exactly
    /// this order.
    /// </summary>
    public virtual void PutIntoBuffer(AlfaBuffer buffer)
    {
      int tmpType = 100;

      buffer.Put(tmpType);
      buffer.Put(groupName);
      buffer.Put(diagramName);
      diagramRef.PutIntoBuffer(buffer);
      buffer.Put(bStaticDiagram);
    }

    public virtual void GetFromBuffer(AlfaBuffer buffer)
    {
      // Reads and discards the tag written by PutIntoBuffer.
      buffer.GetInt();

      groupName = buffer.GetString();
      diagramName = buffer.GetString();
      diagramRef.GetFromBuffer(buffer);
      bStaticDiagram = buffer.GetBoolean();
    }

    /// <summary>
    /// "Reference:x" sets a static source with a reference; "Flows:Main" sets group and diagram and
    /// makes it non-static; "Static:Flows:Main" sets the names and makes it static. Any other shape
    /// leaves the object unchanged. Each branch touches only its own fields, so earlier names or
    /// references remain.
    /// </summary>
    public void Set(string aDiagramSource)
    {
      AlfaStrArray tmpArr = new AlfaStrArray(aDiagramSource, ':');
      if (tmpArr.Count == 2)
      {
        if (tmpArr[0] == ReferencePrefix)
        {
          this.diagramRef = new AlfaReference(tmpArr[1]);
          this.bStaticDiagram = true;
        }
        else
        {
          this.groupName = tmpArr[0];
          this.diagramName = tmpArr[1];
          this.bStaticDiagram = false;
        }
      }
      else if (tmpArr.Count == 3 && tmpArr[0] == StaticPrefix)
      {
        this.groupName = tmpArr[1];
        this.diagramName = tmpArr[2];
        this.bStaticDiagram = true;
      }
    }

  }

  /// <summary>
  /// Names a diagram image by group and item name. Standard images are identified by the group name
  /// alone, as decided by the static checks on the user item and link types.
  /// </summary>
  public class AlfaDiagramObjectImage: IAlfaXmlSerializable, IComparable
  {
    public static AlfaDiagramObjectImage FromItemSource(string itemSource)
    {
      // Null input gives null rather than an empty image.
      if (itemSource == null)
        return null;
      AlfaDiagramObjectImage image = new AlfaDiagramObjectImage();
      image.ItemSource = itemSource;

      return image;
    }

    public AlfaDiagramObjectImage()
    {}
    public AlfaDiagramObjectImage(AlfaDiagramObjectImage anImage)
    {
      groupName = anImage.groupName;
      name      = anImage.name;
    }
    public AlfaDiagramObjectImage(string aGroupName)
    {
      groupName = aGroupName;
    }
    public AlfaDiagramObjectImage(string aGroupName, string aName)
    {
      groupName = aGroupName;
      name = aName;
    }
    
    #region XML
    
    protected string groupName = "";
    protected string name = "";
    
    [JsonIgnore]
    public string    XmlElementTag {get {return "Image";}}
    
    public string    GroupName {get {return groupName; } set {groupName = value;}}
    
    public string    Name {get {return name; } set {name = value;}}
    
    [JsonIgnore]
    public bool      IsStandard {get {return AlfaDiagramUserItem.IsStandard(this) || AlfaDiagramUserLink.IsStandard(this); } }
    
    [JsonIgnore]
    public bool      IsDefined {get {return (IsStandard || (groupName != "" && name != "")); } }


    [JsonIgnore]
    public string ItemSource
    {
      get
      {
        if (IsStandard)
          return groupName;
        
        return AlfaDiagramSource.GetSourceString(groupName, name);
      }
      set
      {
        // Text without a colon sets only the group and keeps the previous name. For example, an
        // image named "Box" stays "Box" after ItemSource = "Shapes".
        AlfaDiagramSource.ParseItemSourceString(value, ref groupName, ref name);
      }
    }

    /// <summary>
    /// A non-standard image with group "Shapes" and no name prints "Shapes:???".
    /// </summary>
    public override string ToString()
    {
      string tmp = "";
      if (IsStandard)
        tmp = groupName;
      else
      {
        tmp += groupName==""? "???" : groupName;
        tmp += ":";
        tmp += name==""? "???" : name;
      }
      return tmp;
    }

    protected void Reset()
    {
      groupName = "";
      name = "";
   }

   public   void ReadXml(XmlReader reader)
   {
      Reset();
      string tmp;

		  tmp = reader.GetAttribute("GroupName");
		  if (tmp != null)
  	    groupName = tmp;
    
		  tmp = reader.GetAttribute("Name");
		  if (tmp != null)
  	    name = tmp;
    
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;
        
		  for (; reader.Read();) 
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Image")
          return;
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XmlElementTag);  	
      writer.WriteAttributeString("GroupName", groupName);
      writer.WriteAttributeString("Name", name);
      
      writer.WriteEndElement();
    }
    #endregion
    
    #region IComparable implementation
    /// <summary>
    /// Orders by group name, then by name, using culture-sensitive string comparison. Null sorts
    /// before this image, and a non-image object compares as equal.
    /// </summary>
    public int CompareTo(Object anObj)
    {
      if (anObj == null)
        return 1;

      if (! (anObj is AlfaDiagramObjectImage))
        return 0;

      AlfaDiagramObjectImage tmpImage = anObj as AlfaDiagramObjectImage;
                
      int sortRes = groupName.CompareTo(tmpImage.groupName);
      if (sortRes == 0)
        sortRes = name.CompareTo(tmpImage.name);
            
      return sortRes;
    }
    #endregion
  }
  
  /// <summary>
  /// Decorates one end of a connection with an image chosen by group and item name, bound to a
  /// property and a position.
  /// </summary>
  public class AlfaConnectionDecoration: IAlfaXmlSerializable
  {
    public AlfaConnectionDecoration()
    {}
    public AlfaConnectionDecoration(AlfaConnectionDecoration aDecor)
    {
      groupName = aDecor.groupName;
      itemName  = aDecor.itemName;
      property  = aDecor.property;
      position  = aDecor.position;
    }

    #region XML

    protected string groupName = "";
    protected string itemName = "";
    protected string property = "";
    protected AlfaDecorationPosition position = AlfaDecorationPosition.Start;
    
    public string    XmlElementTag {get {return "Decoration";}}
    
    /// <summary>
    /// Assigns the raw value to groupName first, so HasStandardLinkImage tests the whole text. A
    /// standard image clears the item name. Otherwise the value is split, and text without a colon
    /// keeps the previous itemName.
    /// </summary>
    public string Image
    {
      get
      {
        if (HasStandardLinkImage)
          return groupName;
        
        return AlfaDiagramSource.GetSourceString(groupName, itemName);
      }
      set
      {
        groupName = value;
        if (HasStandardLinkImage)
        {
          itemName = "";
          return;
        }
        AlfaDiagramSource.ParseItemSourceString(value, ref groupName, ref itemName);
      }
    }

    public string    Property {get {return property; } set {property = value;}}
    
    public AlfaDecorationPosition Position {get {return position; } set {position = value;}}
    
    /// <summary>
    /// Throws if TorlafenDiagramUserLink.GenericLinkImage is null.
    /// </summary>
    public bool      HasStandardLinkImage {get {return (groupName == AlfaDiagramUserLink.GenericLinkImage.GroupName); } }
    
    /// <summary>
    /// A property is required, plus either the standard link image or both a group and an item
    /// name.
    /// </summary>
    public bool      IsDefined 
    {get 
    {
      if (property != "")
      {
        if (HasStandardLinkImage || (groupName != "" && itemName != ""))
          return true;
      }

      return false;
    } }
    
    /// <summary>
    /// Formats "group:item property position". For example, "Arrows:Open Target Start"; empty parts
    /// show as "???".
    /// </summary>
    public override string ToString()
    {
      string tmp = "";
      if (HasStandardLinkImage)
        tmp = groupName;
      else
        tmp = groupName==""? "???" : groupName;

      tmp += ":";
      tmp += itemName==""? "???" : itemName;
      tmp +=  " ";
      tmp += property==""? "???" : property;
      tmp +=  " ";
      tmp += position.ToString();

      return tmp;
    }

    protected void Reset()
    {
      groupName = "";
      itemName  = "";
      property  = "";
      position  = AlfaDecorationPosition.Start;
   }

   public   void ReadXml(XmlReader reader)
   {
      Reset();
      string tmp;

		  tmp = reader.GetAttribute("GroupName");
		  if (tmp != null)
  	    groupName = tmp;
    
		  tmp = reader.GetAttribute("ItemName");
		  if (tmp != null)
  	    itemName = tmp;
    
		  tmp = reader.GetAttribute("Property");
		  if (tmp != null)
  	    property = tmp;
    
		  tmp = reader.GetAttribute("Position");
		  if (tmp != null)
  	    position = (AlfaDecorationPosition)(TypeDescriptor.GetConverter(position).ConvertFrom(tmp));
    
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;
        
		  for (; reader.Read();) 
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Decoration")
          return;
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XmlElementTag);  	
      
      writer.WriteAttributeString("GroupName", groupName);
      writer.WriteAttributeString("ItemName",  itemName);
      writer.WriteAttributeString("Property",  property);
      writer.WriteAttributeString("Position",  (string)TypeDescriptor.GetConverter(position).ConvertTo(position, typeof(string)));
      
      writer.WriteEndElement();
    }
    #endregion
  }

  /// <summary>
  /// A named query and its ordered list of parameter descriptions.
  /// </summary>
  public class AlfaDiagramQueryDescription: IAlfaXmlSerializable
  {
    public AlfaDiagramQueryDescription()
    {}
    #region XML

    protected string name = "";
    /// <summary>
    /// Holds AlfaParameterDescription entries added by ReadXml or by callers through Parameters.
    /// </summary>
    protected System.Collections.ArrayList parameters = new System.Collections.ArrayList();
    
    public string    XmlElementTag {get {return "Query";}}
    
    public string    Name {get {return name; } set {name = value;}}
    
    public System.Collections.ArrayList       Parameters {get {return parameters; }}
    
    public bool      IsDefined {get {return name != ""; } }

    public string ShowName
    {
      get
      {
        if (!string.IsNullOrEmpty(name))
          return name;
        return "???";
      }
    }

    public override string ToString()
    {
      return name;
    }
    
    /// <summary>
    /// Parameters are ignored, so queries with the same name compare equal. This matches
    /// GetHashCode.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
          
      if (! (obj is AlfaDiagramQueryDescription))
        return false;
          
      if (obj == this)
        return true;
          
      AlfaDiagramQueryDescription tmp = (AlfaDiagramQueryDescription) obj;
      return (name == tmp.name);
    }

    public override int GetHashCode()
    {
      return name.GetHashCode();
    }

    protected void Reset()
    {
      name = "";
      parameters.Clear();
   }

   public   void ReadXml(XmlReader reader)
   {
      Reset();
      string tmp;

		  tmp = reader.GetAttribute("Name");
		  if (tmp != null)
  	    name = tmp;
    
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;
        
		  for (; reader.Read();) 
      {
        switch (reader.NodeType) 
        {
  	      case XmlNodeType.Element:
  	      {
  		      // The parameter's ReadXml consumes through its own end tag, so this loop resumes
  		      // after it.
  		      if (reader.Name == "Parameter")
            {
              AlfaParameterDescription tmpDescr = new AlfaParameterDescription();
              tmpDescr.ReadXml(reader);
              parameters.Add(tmpDescr);
            }
            break;
          }
          case XmlNodeType.EndElement:
          {
            // Stops on the Query end tag, leaving the reader positioned on it.
            if (reader.Name == "Query")
              return;
            break;
          }
        }
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XmlElementTag);  	
      
      writer.WriteAttributeString("Name", name);
      // Every entry must be a TorlafenParameterDescription, or the cast throws.
      for(int i=0; i<parameters.Count; i++)
        ((AlfaParameterDescription)parameters[i]).WriteXml(writer);

      writer.WriteEndElement();
    }
    #endregion

    /// <summary>
    /// Builds name/value pairs for the parameters that have both a name and a value; the others are
    /// skipped. NameValueCollection.Add keeps duplicate names, and the indexer returns their values
    /// joined with commas.
    /// </summary>
    public NameValueCollection GetParamValues()
    {
      NameValueCollection tmpArr = new NameValueCollection();
      for (int ndx = 0; ndx < parameters.Count; ndx++)
      {
        // The cast throws if something other than a TorlafenParameterDescription was added to
        // Parameters.
        AlfaParameterDescription tmpDescr = (AlfaParameterDescription)parameters[ndx];
        if (tmpDescr.Name != "" && tmpDescr.Value != "")
          tmpArr.Add(tmpDescr.Name, tmpDescr.Value);
      }
      return tmpArr;          
    }
  }
  
  /// <summary>
  /// A single query parameter as a name/value pair. Only the name is required for IsDefined.
  /// </summary>
  public class AlfaParameterDescription: IAlfaXmlSerializable
  {
    public AlfaParameterDescription()
    {}
    public AlfaParameterDescription(AlfaParameterDescription aDescr)
    {
      name = aDescr.name;
      pValue = aDescr.pValue;
    }
    
    #region XML
    
    protected string name = "";
    protected string pValue = "";
        
    public string    XmlElementTag {get {return "Parameter";}}
        
    public string   Name {get {return name; } set {name = value;}}
        
    public string   Value {get {return pValue; } set {pValue = value;}}

    public override string ToString()
    {
      // Shows only the name, or "???" when it is empty; the value is not included.
      return ""+ (name==""? "???" : name);
    }
    
    public bool     IsDefined {get {return name != ""; } }
    
    protected void Reset()
    {
      name = "";
      pValue = "";
   }

   public   void ReadXml(XmlReader reader)
   {
      Reset();
      string tmp;

		  tmp = reader.GetAttribute("Name");
		  if (tmp != null)
  	    name = tmp;
    
		  tmp = reader.GetAttribute("Value");
		  if (tmp != null)
  	    pValue = tmp;
    
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;
        
		  for (; reader.Read();) 
      {
        // Skips any child content and stops on this parameter's end tag.
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Parameter")
          return;
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XmlElementTag);  	
      
      writer.WriteAttributeString("Name", name);
      writer.WriteAttributeString("Value", pValue);
      
      writer.WriteEndElement();
    }
    #endregion
  }
}
