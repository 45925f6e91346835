/*
 * Holds the shared state of ADIF objects (name, accessibility, visibility, UI behaviour, execution
 * instructions and assistant text) and a pair of virtual hooks that write it as XML attributes and
 * read it back. Both hooks use the same six attribute names, so whatever WriteXmlAttributes emits
 * is restored by ReadXmlAttributes, and derived classes that override them can add attributes
 * alongside these.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
  public abstract class ADIF_BaseObject : ADIF_IBase, IAlfaDesignLightInfo
  {
    public const int MAX_CHUNK = 1000;

    /// <summary>
    /// String view of the same field as TorlafenUIBehaviour, so setting either changes both.
    /// </summary>
    public string AlfaUIBehaviourDesc
    {
      get
      { return AlfaUIBehaviourTypesUtils.ToString(this.alfaUIBehaviour); }
      set
      { this.alfaUIBehaviour = AlfaUIBehaviourTypesUtils.ParseDesc(value); }
    }

    public AlfaUIBehaviourTypes AlfaUIBehaviour
    {
      get { return this.alfaUIBehaviour ; }
      set { this.alfaUIBehaviour = value; }
    }


    /// <summary>
    /// Fixed for every derived object: the assistant uses the simple editor, and the next property
    /// reports that a transaction is required.
    /// </summary>
    public DefaultEditorType AssistantEditorType
    {
      get { return DefaultEditorType.SimpleEditor; }
        
    }

    public bool AssistantTransactionRequired
    {
      get { return true; }
    }
    public string ExecutionInstructions { get; set; } = "";
    public string Assistant { get; set; } = "";

    protected string name = "";
    public string Name { get { return this.name; } set { this.name = value; } }
    protected AlfaAccessibility accessibility;
    public AlfaAccessibility Accessibility { get { return this.accessibility; } set { this.accessibility = value; } }
    protected Visibility visibility;

    public Visibility Visibility { get { return this.visibility; } set { this.visibility = value; } }
    protected AlfaUIBehaviourTypes alfaUIBehaviour;


    /// <summary>
    /// Enums are written by name through ToString, which is the form the case-insensitive
    /// Enum.TryParse in ReadXmlAttributes accepts.
    /// </summary>
    protected virtual void WriteXmlAttributes(AlfaXmlWriter aWriter)
    {
      aWriter.WriteAttributeString("Name", this.name);
      aWriter.WriteAttributeString("Accessibility", this.accessibility.ToString());
      aWriter.WriteAttributeString("Visibility", this.visibility.ToString());
      aWriter.WriteAttributeString("ExecutionInstructions", this.ExecutionInstructions);
      aWriter.WriteAttributeString("AlfaUIBehaviour", this.alfaUIBehaviour.ToString());
      aWriter.WriteAttributeString("Assistant", this.Assistant);
    }

    /// <summary>
    /// Every attribute is optional: a missing string becomes empty, and a missing or unparsable
    /// enum name falls back to ReadOnly, Visible or Default, so an element with no attributes still
    /// yields a usable object.
    /// </summary>
    protected virtual void ReadXmlAttributes(XmlReader aReader)
    {
      string s = aReader.GetAttribute("Name");
      this.name = s ==null ? "": s;
      if (!Enum.TryParse<AlfaAccessibility>(aReader.GetAttribute("Accessibility"), true, out this.accessibility))
        this.accessibility = AlfaAccessibility.ReadOnly;
      if (!Enum.TryParse<Visibility>(aReader.GetAttribute("Visibility"), true, out this.visibility))
        this.visibility = Visibility.Visible;
      s = aReader.GetAttribute("ExecutionInstructions");
      this.ExecutionInstructions = s == null ? "" : s;
      if (!Enum.TryParse<AlfaUIBehaviourTypes>(aReader.GetAttribute("AlfaUIBehaviour"), true, out this.alfaUIBehaviour))
        this.alfaUIBehaviour = AlfaUIBehaviourTypes.Default;
      s = aReader.GetAttribute("Assistant");
      this.Assistant = s == null ? "" : s;
    }

    public override string ToString()
    {
      return this.name.ToString();
    }
  }
}
