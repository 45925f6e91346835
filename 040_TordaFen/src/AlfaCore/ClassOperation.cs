/*
 * Holds the settings of a class operation and stores them as an XML element whose only payload is
 * a "Content" attribute holding the object as JSON. Reading fills the object from that JSON, then
 * turns the obsolete Source value into ObjectBasedMode and SelectionBasedMode. GetSource maps the
 * selection mode back to a source value. A static constructor builds the shared list of operation
 * descriptions. AreEqual and the nested Comparer decide when two operations count as the same.
 */
using QuanoLix;
using QuanoLix.Utilities;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;

namespace AlfaCore
{
  public class ClassOperation : IAlfaXmlSerializable, IAlfaDesignLightInfo, IDefAttributes
  {
    public const string XMLTAG = "ClassOperation";
    public enum Types
    {
      Create
    }

    /// <summary>
    /// Explicit interface implementation, so XmlElementTag is reachable only through an
    /// IAlfaXmlSerializable reference.
    /// </summary>
    string IAlfaXmlSerializable.XmlElementTag => XMLTAG;

    /// <summary>
    /// JsonIgnore keeps Reference, Changed and CachedDef out of the JSON content, so WriteXml does
    /// not save them and ReadXml does not restore them.
    /// </summary>
    [JsonIgnore]
    public AlfaReference Reference { get; set; } = AlfaReference.Empty;
    public string Name { get; set; } = "";
    [JsonIgnore]
    public bool Changed { get; set; }
    /// <summary>
    /// Showing whether the DEF of this object is cached or not.
    /// </summary>
    [JsonIgnore]
    public bool CachedDef { get; set; }
    public ButtonOperation Type { get; set; }
    /// <summary>
    /// Shows Type as its description text. The setter parses the text as an enum name or number and
    /// leaves Type unchanged when parsing fails.
    /// </summary>
    public string Type_Design
    {
      get { return Type.GetDescription(); }
      set
      {
        if (Enum.TryParse(value, out ButtonOperation bo))
          Type = bo;
      }
    }
    public ButtonAccessRight Access { get; set; } = ButtonAccessRight.Access;

    public string Caption { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public bool Generic { get; set; }

    [Obsolete("Consider using SelectionBasedMode instead. ")]
    public ClassOperSources? Source { get; set; }
    public ClassOperObjectBasedModes ObjectBasedMode { get; set; }
    public ClassOperSelectionModes SelectionBasedMode { get; set; }
    public string SourceClass { get; set; } = "";
    public string TargetClass { get; set; } = "";
    public string ContextClass { get; set; } = "";
    public bool Transaction { get; set; } = true;
    public string View { get; set; } = "";
    public string Arguments { get; set; } = "";
    public string Picture { get; set; } = string.Empty;
    public string RelationClass { get; set; } = "";
    public string RelationProp { get; set; } = "";
    /// <summary>
    /// Maps the selection mode back to a source: Multiple gives Selection, Optional gives
    /// SourceOptional, Required gives SourceRequired, and any other mode gives None. ReadXml turns
    /// a stored None source into an Optional selection, so such an operation reports SourceOptional
    /// here.
    /// </summary>
    public ClassOperSources GetSource()
    {
      switch(SelectionBasedMode)
      {
        case ClassOperSelectionModes.Multiple:   return ClassOperSources.Selection; 
        case ClassOperSelectionModes.Optional:          return ClassOperSources.SourceOptional;
        case ClassOperSelectionModes.Required:          return ClassOperSources.SourceRequired;
        default:                                        return ClassOperSources.None;
      }
    }
    public string ConfirmMessage { get; set; } = "";
    public AlfaAccessibility Accessibility { get; set; }
    public Visibility Visibility { get; set; }
    public ButtonLocation Location { get; set; }

    public ClassOperation() { }

    public override string ToString() =>
      $"{Name}:{Type}";

    public void ReadXml(XmlReader xmlReader)
    {
      // Any exception while parsing is swallowed, so a malformed Content leaves the object with
      // whatever values were set before the failure.
      try
      {
        // A missing or blank Content attribute skips the JSON step entirely.
        var content = xmlReader.GetAttribute("Content");
        if (!String.IsNullOrWhiteSpace(content))
        {
          JsonUtils.DeserializeObject(content, this);
        }

        // Converts the obsolete Source value into the two mode properties. None and SourceRequired
        // both choose Disabled when SourceClass is empty and Enabled otherwise, and both set an
        // Optional selection. CreateEmpty sets only the object mode, while Selection and
        // SourceOptional set only the selection mode. Source itself is left as it was read.
        if (Source != null)
        {
          // Runs after the JSON is applied, so for a stored Source it overrides whatever mode
          // values the same JSON carried.
          switch (Source)
          {
            case ClassOperSources.None:
              ObjectBasedMode = SourceClass.IsEmptyOrNull() ?
                ClassOperObjectBasedModes.Disabled : ClassOperObjectBasedModes.Enabled;
              SelectionBasedMode = ClassOperSelectionModes.Optional;
              break;
            case ClassOperSources.SourceRequired:
              ObjectBasedMode = SourceClass.IsEmptyOrNull() ?
                ClassOperObjectBasedModes.Disabled : ClassOperObjectBasedModes.Enabled;
              SelectionBasedMode = ClassOperSelectionModes.Optional;
              break;
            case ClassOperSources.CreateEmpty:
              ObjectBasedMode = ClassOperObjectBasedModes.Enabled; 
              break;
            case ClassOperSources.Selection:
              SelectionBasedMode = ClassOperSelectionModes.Multiple;
              break;
            case ClassOperSources.SourceOptional:
              SelectionBasedMode = ClassOperSelectionModes.Optional;
              break;
          }
        }
      }
      catch { }
    }
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement(XMLTAG);
      // The whole object, less its JsonIgnore members, becomes one JSON string stored in a single
      // attribute.
      string content = JsonUtils.SerializeObject(this, false, false);
      XmlSerializableUtils.WriteString(xmlWriter, "Content", content, false);
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Runs once before the class is first used. It fills AvaiableOperations with the descriptions
    /// of 22 ButtonOperation values in a fixed order, Unknown first.
    /// </summary>
    static ClassOperation()
    {
      AlfaStrArray avaiableOperations = new AlfaStrArray();
      avaiableOperations.Add(ButtonOperation.Unknown.GetDescription());
      avaiableOperations.Add(ButtonOperation.ActivateRelationsEditor.GetDescription());
      avaiableOperations.Add(ButtonOperation.AddAlias.GetDescription());
      avaiableOperations.Add(ButtonOperation.AddBackReference.GetDescription());
      avaiableOperations.Add(ButtonOperation.Assign.GetDescription());
      avaiableOperations.Add(ButtonOperation.Connect.GetDescription());
      avaiableOperations.Add(ButtonOperation.CreateBatch.GetDescription());
      avaiableOperations.Add(ButtonOperation.DismantleBatch.GetDescription());
      avaiableOperations.Add(ButtonOperation.HideList.GetDescription());
      avaiableOperations.Add(ButtonOperation.ManageConnection.GetDescription());
      avaiableOperations.Add(ButtonOperation.RemoveBackReference.GetDescription());
      avaiableOperations.Add(ButtonOperation.Copy.GetDescription());
      avaiableOperations.Add(ButtonOperation.Create.GetDescription());
      avaiableOperations.Add(ButtonOperation.Delete.GetDescription());
      avaiableOperations.Add(ButtonOperation.Demolish.GetDescription());
      avaiableOperations.Add(ButtonOperation.Edit.GetDescription());
      avaiableOperations.Add(ButtonOperation.Clone.GetDescription());
      avaiableOperations.Add(ButtonOperation.Move.GetDescription());
      avaiableOperations.Add(ButtonOperation.Refresh.GetDescription());
      avaiableOperations.Add(ButtonOperation.View.GetDescription());
      avaiableOperations.Add(ButtonOperation.Print.GetDescription());
      avaiableOperations.Add(ButtonOperation.Export.GetDescription());
      AvaiableOperations = avaiableOperations;
    }

    /// <summary>
    /// Two operations match only when both have TorlafenDesigner accessibility and every field
    /// checked by AreEqual agrees. A null argument never matches, not even another null.
    /// </summary>
    public class Comparer : IEqualityComparer<ClassOperation>
    {
      /// <summary>
      /// Both operations must have AlfaDesigner accessibility before any field is compared. Two
      /// otherwise identical operations with any other accessibility are never equal.
      /// </summary>
      public bool Equals(ClassOperation x, ClassOperation y)
      {
        if (x == null || y == null) return false;

        return
          x.Accessibility == AlfaAccessibility.AlfaDesigner &&
          y.Accessibility == AlfaAccessibility.AlfaDesigner &&
          AreEqual(x, y);
      }

      /// <summary>
      /// Uses only Name and Type, both of which AreEqual compares, so operations that Equals
      /// accepts share a hash. A null name and an Unknown type each contribute 0 to the XOR.
      /// </summary>
      public int GetHashCode(ClassOperation obj)
      {
        if (obj == null) return 0;

        return (obj.Name == null ? 0 : obj.Name.GetHashCode()) ^
          (obj.Type == ButtonOperation.Unknown ? 0 : obj.Type.GetHashCode());
      }
    }

    /// <summary>
    /// Compares field by field and returns false at the first difference. Both arguments, and the
    /// Name and Caption of oper1, must be non-null because CompareTo is called on them. Reference,
    /// Changed, CachedDef, Source, Arguments and ConfirmMessage are not compared.
    /// </summary>
    public static bool AreEqual(ClassOperation oper1, ClassOperation oper2)
    {
      // string.CompareTo compares by the current culture, while the fields below use the ordinal
      // == operator.
      if (oper1.Name.CompareTo(oper2.Name) != 0) return false;
      if (oper1.Caption.CompareTo(oper2.Caption) != 0) return false;

      if (oper1.Type != oper2.Type) return false;
      if (oper1.Access != oper2.Access) return false;
      if (oper1.ObjectBasedMode != oper2.ObjectBasedMode) return false;
      if (oper1.SelectionBasedMode != oper2.SelectionBasedMode) return false;
      if (oper1.RelationClass != oper2.RelationClass) return false;
      if (oper1.RelationProp != oper2.RelationProp) return false;
      if (oper1.SourceClass != oper2.SourceClass) return false;
      if (oper1.TargetClass != oper2.TargetClass) return false;
      if (oper1.ContextClass != oper2.ContextClass) return false;
      if (oper1.Accessibility != oper2.Accessibility) return false;
      if (oper1.Visibility != oper2.Visibility) return false;
      if (oper1.Generic != oper2.Generic) return false;
      if (oper1.Transaction != oper2.Transaction) return false;
      if (oper1.View != oper2.View) return false;
      if (oper1.Caption != oper2.Caption) return false;
      if (oper1.Comment != oper2.Comment) return false;
      if (oper1.Picture != oper2.Picture) return false;
      if (oper1.Location != oper2.Location) return false;
      return true;
    }

    #region Falooting meta data
    /// <summary>
    /// Public and static, and filled by the static constructor, so every ClassOperation shares this
    /// one list.
    /// </summary>
    public static AlfaStrArray AvaiableOperations;
    #endregion
  }
}
