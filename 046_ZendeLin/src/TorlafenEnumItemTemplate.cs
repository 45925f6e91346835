/*
 * Declares the members shown when an enumeration item is edited. Each AlfaDMember names its member
 * in the second argument, and AlfaEnumItemDescriptor tests those names, such as NativeValue,
 * StyleGroup and Style, to add lists and checks.
 */
using AlfaCore;
using QuanoLix;
using AlfaCore.ClassModelDefs;
using System;
using System.Drawing.Design;

namespace ZendeLin
{
  [AlfaClass ("AlfaDesignTemplate")]
  public class AlfaEnumItemTemplate
  {
    public AlfaEnumItemTemplate()
    {
    }

    /// <summary>
    /// AlfaEnumItemDescriptor checks NativeValue: for an enumeration whose value type is Integer,
    /// text that does not parse as an int is refused.
    /// </summary>
    [AlfaDMember ("Value", "NativeValue", EditInExpand = ExpandEditModes.ReadOnly,
      Description = "Specifies the name of the enumeration item. Only ASCII characters may be used in the enumeration item name.")]
    public string name;

    [AlfaDMember ("Comments", "Comment", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
      Description = "Provides information about the enumeration item.")]
    public string comment;

    [AlfaDMember ("Hint", "Hint", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
      Description = "Specifies the editor tooltip for the enumeration item. A maximum of 600 characters is allowed.")]
    public string hint;

    [AlfaDMember ("Icon", "Icon", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
      Description = "")]
    public string icon;

    [AlfaDMember ("Background Color", "BackgroundColor", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true,
      Description = "")]
    public System.Drawing.Color backgroundColor;

    [AlfaDMember ("Chart Color", "ChartColor", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true,
      Description = "")]
    public System.Drawing.Color chartColor;

    [AlfaDMember ("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true,
      Description = "")]
    public string caption;

    /// <summary>
    /// HasConverter is set only on StyleGroup and Style, the two members for which
    /// AlfaEnumItemDescriptor supplies values.
    /// </summary>
    [AlfaDMember ("Style Group", "StyleGroup", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, HasConverter = true,
      Description = "")]
    public string StyleGroup;

    /// <summary>
    /// Choosing a StyleGroup clears Style, and the Style list is drawn from the selected group, so
    /// StyleGroup must be set first.
    /// </summary>
    [AlfaDMember ("Style", "Style", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, HasConverter = true,
      Description = "")]
    public string Style;
  }
}
