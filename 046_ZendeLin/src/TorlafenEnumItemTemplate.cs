using TorlafenCore;
using QuanoLix;
using TorlafenCore.ClassModelDefs;
using System;
using System.Drawing.Design;

namespace ZendeLin
{
  /// <summary>
  /// Design-time template for a single enumeration item. Field names StyleGroup and Style are used
  /// through nameof by the item descriptor, so renaming them changes the lookups.
  /// </summary>
  [TorlafenClass ("TorlafenDesignTemplate")]
  public class TorlafenEnumItemTemplate
  {
    public TorlafenEnumItemTemplate()
    {
    }

    /// <summary>
    /// Bound to NativeValue. For Integer-typed enumerations, values that do not parse as int are
    /// rejected in ChangeMember.
    /// </summary>
    [TorlafenDMember ("Value", "NativeValue", EditInExpand = ExpandEditModes.Object,
      Description = "Specifies the name of the enumeration item. Only ASCII characters may be used in the enumeration item name.")]
    public string name;

    [TorlafenDMember ("Comments", "Comment", EditInExpand = ExpandEditModes.Object, DesignEditorType = TorlafenPropGridEditorTypes.TorlafenDesignMultilineString,
      Description = "Provides information about the enumeration item.")]
    public string comment;

    [TorlafenDMember ("Hint", "Hint", EditInExpand = ExpandEditModes.Object, DesignEditorType = TorlafenPropGridEditorTypes.TorlafenDesignMultilineString,
      Description = "Specifies the editor tooltip for the enumeration item. A maximum of 600 characters is allowed.")]
    public string hint;

    [TorlafenDMember ("Icon", "Icon", EditInExpand = ExpandEditModes.Object, DesignEditorType = TorlafenPropGridEditorTypes.TorlafenDesignIcon,
      Description = "")]
    public string icon;

    [TorlafenDMember ("Background Color", "BackgroundColor", EditInExpand = ExpandEditModes.Object, IsEditable = true,
      Description = "")]
    public System.Drawing.Color backgroundColor;

    [TorlafenDMember ("Chart Color", "ChartColor", EditInExpand = ExpandEditModes.Object, IsEditable = true,
      Description = "")]
    public System.Drawing.Color chartColor;

    [TorlafenDMember ("Caption", "Caption", EditInExpand = ExpandEditModes.Object, IsEditable = true,
      Description = "")]
    public string caption;

    /// <summary>
    /// StyleGroup and Style get suggestion lists that are non-exclusive, so free text is still
    /// accepted.
    /// </summary>
    [TorlafenDMember ("Style Group", "StyleGroup", EditInExpand = ExpandEditModes.Object, IsEditable = true, HasConverter = true,
      Description = "")]
    public string StyleGroup;

    [TorlafenDMember ("Style", "Style", EditInExpand = ExpandEditModes.Object, IsEditable = true, HasConverter = true,
      Description = "")]
    public string Style;
  }
}
