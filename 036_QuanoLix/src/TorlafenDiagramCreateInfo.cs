/*
 * Carries the parameters for creating a diagram: class, name, target group given by name or by
 * reference, the base object and property it belongs to, a back property, a definition and a flag
 * for user-supplied input. The same nine values travel in two forms: a comma-separated string made
 * by ToString and parsed by Set, and a DiagramCreateInfo XML element made by WriteXml and read by
 * ReadXml. References become text through AlfaReference.ToString and are rebuilt with the
 * AlfaReference string constructor, so both forms rely on those two agreeing.
 */
using System;
using System.Xml;

namespace QuanoLix
{
  // Information for diagram create operaion
  public class AlfaDiagramCreateInfo
  {
    private string diagramClass = "";               // Diagram class
    private string diagramName = "";                // Diagram name
    private string groupName = "";                  // New diagram group name in pckg package (user input)
    /// <summary>
    /// Starts as AlfaReference.Empty, as does baseReference, so an instance that was never parsed
    /// holds empty references rather than null.
    /// </summary>
    private AlfaReference groupRef = AlfaReference.Empty;     // New diagram group ref in pckg package (no user input)
    private AlfaReference baseReference = AlfaReference.Empty;// Base object the diagram is created for
    private string baseProperty = "";               // Base object property the diagram is created for
    private bool userInputAvailable;                // Parameters input by user available
    private string backProperty = "";               // Reference back property from base object
    private string diagramDef = "";                 // Diagram definition

    // Construction, destruction
    // -------------------------
    public AlfaDiagramCreateInfo() { }
    /// <summary>
    /// Parses infoSource through Set, so input that does not yield exactly nine items leaves every
    /// field at its default.
    /// </summary>
    public AlfaDiagramCreateInfo(string infoSource) { Set(infoSource); }
    /// <summary>
    /// Fills only class, name and group name; the references stay Empty, the flag stays false and
    /// the other strings stay empty.
    /// </summary>
    public AlfaDiagramCreateInfo(string aDiagramClass, string aDiagramName, string aGroupName)
    {
      diagramClass = aDiagramClass;
      diagramName = aDiagramName;
      groupName = aGroupName;
    }

    // Access methods
    // --------------
    public string DiagramClass
    {
      get { return diagramClass; }
      set { diagramClass = value; }
    }

    public string DiagramName
    {
      get { return diagramName; }
      set { diagramName = value; }
    }

    public string GroupName
    {
      get { return groupName; }
      set { groupName = value; }
    }

    public AlfaReference GroupRef
    {
      get { return groupRef; }
      set { groupRef = value; }
    }

    public AlfaReference BaseReference
    {
      get { return baseReference; }
      set { baseReference = value; }
    }

    public string BaseProperty
    {
      get { return baseProperty; }
      set { baseProperty = value; }
    }

    public bool UserInputAvailable
    {
      get { return userInputAvailable; }
      set { userInputAvailable = value; }
    }

    public string BackProperty
    {
      get { return backProperty; }
      set { backProperty = value; }
    }

    public string DiagramDef
    {
      get { return diagramDef; }
      set { diagramDef = value; }
    }

    /// <summary>
    /// The field order here is the order Set reads back: class, name, group ref, group name, base
    /// ref, base property, flag, back property, definition. The flag is written as True or False,
    /// which Convert.ToBoolean accepts. A comma inside any value adds items and breaks the round
    /// trip.
    /// </summary>
    public override string ToString()
    {
      return "" + diagramClass + "," + diagramName + ","
        + groupRef.ToString() + "," + groupName + ","
        + baseReference.ToString() + "," + baseProperty + ","
        + Convert.ToString(userInputAvailable) + "," + backProperty + "," + diagramDef;
    }

    public void Set(string infoSource)
    {
      AlfaStrArray lst = new AlfaStrArray(infoSource, ',');
      // Any count other than nine skips all assignments and leaves the object unchanged. For
      // example, a diagram name containing a comma gives ten items.
      if (lst.Count == 9)
      {
        diagramClass = lst[0];
        diagramName = lst[1];
        groupRef = new AlfaReference(lst[2]);
        groupName = lst[3];
        baseReference = new AlfaReference(lst[4]);
        baseProperty = lst[5];
        // Convert.ToBoolean throws FormatException for text other than true or false (case
        // ignored), and by then the earlier fields have already been overwritten.
        userInputAvailable = System.Convert.ToBoolean(lst[6]);
        backProperty = lst[7];
        diagramDef = lst[8];
      }
    }

    // Read xml. Reader must be just on first element  <DiagramCreateInfo ...>
    public void ReadXml(XmlReader reader)
    {
      // Each attribute is optional. A missing one keeps the field's current value, so a fresh
      // instance keeps its defaults for absent attributes.
      string s = reader.GetAttribute("DiagramClass");
      if (s != null) diagramClass = s;

      s = reader.GetAttribute("DiagramName");
      if (s != null) diagramName = s;

      s = reader.GetAttribute("GroupRef");
      if (s != null) groupRef = new AlfaReference(s);

      s = reader.GetAttribute("GroupName");
      if (s != null) groupName = s;

      s = reader.GetAttribute("BaseReference");
      if (s != null) baseReference = new AlfaReference(s);

      s = reader.GetAttribute("BaseProperty");
      if (s != null) baseProperty = s;

      s = reader.GetAttribute("UserInputAvailable");
      // XmlConvert.ToBoolean accepts true, false, 1 or 0 and throws on anything else, leaving the
      // fields before it already set.
      if (s != null) userInputAvailable = XmlConvert.ToBoolean(s);

      s = reader.GetAttribute("BackProperty");
      if (s != null) backProperty = s;

      s = reader.GetAttribute("DiagramDef");
      if (s != null) diagramDef = s;
    }

    // Write xml.
    // Method write elements <DiagramCreateInfo ...>...<\DiagramCreateInfo>
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement("DiagramCreateInfo");

      writer.WriteAttributeString("DiagramClass", diagramClass);
      writer.WriteAttributeString("DiagramName", diagramName);
      writer.WriteAttributeString("GroupRef", groupRef.ToString());
      writer.WriteAttributeString("GroupName", groupName);
      writer.WriteAttributeString("BaseReference", baseReference.ToString());
      writer.WriteAttributeString("BaseProperty", baseProperty);
      writer.WriteAttributeString("UserInputAvailable", XmlConvert.ToString(userInputAvailable));
      // The back property and definition are left out when empty. ReadXml then keeps whatever
      // those fields held, which is empty for a new instance.
      if (backProperty != "")
        writer.WriteAttributeString("BackProperty", backProperty);
      if (diagramDef != "")
        writer.WriteAttributeString("DiagramDef", diagramDef);

      writer.WriteEndElement();                         // DiagramCreateInfo
    }

  }// class TorlafenDiagramCreateInfo

} // namespace QuanoLix
