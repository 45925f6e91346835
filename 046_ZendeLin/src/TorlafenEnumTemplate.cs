/*
 * Declares the members shown when a whole enumeration is edited. AlfaEnumDescriptor refers to this
 * class through the assembly-qualified type string it passes to its base constructor, and it adds
 * the Name check and the Items editor. The attributes set, member by member, whether it is
 * editable, read-only or hidden in Expand, which editor it uses, and the description text shown
 * with it.
 */
using AlfaCore;
using QuanoLix;
using AlfaCore.ClassModelDefs;
using System;
using System.Drawing.Design;

namespace ZendeLin
{
  [AlfaClass ("AlfaDesignTemplate")]
  public class AlfaEnumTemplate
  {
    public AlfaEnumTemplate()
    {
    }

    /// <summary>
    /// The name rules in this description are text shown to the user. They are enforced by
    /// CheckEnumName in TorlafenEnumDescriptor, not here.
    /// </summary>
    [AlfaDMember ("Name", "Name", EditInExpand = ExpandEditModes.All,
      Description = "Specifies a name for the enumeration. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
    public string name;

    [AlfaDMember ("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly,
      Description = "Specifies a caption for the enumeration.")]
    public string caption;

    [AlfaDMember ("Comments", "Comment", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
      Description = "Provides information about the enumeration.")]
    public string comment;

    [AlfaDMember ("Hint", "Hint", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
      Description = "Specifies the editor tooltip for the enumeration item. A maximum of 600 characters is allowed.")]
    public string hint;

    /// <summary>
    /// Guid is read-only and hidden in Expand; its description tells users not to edit it.
    /// </summary>
    [AlfaDMember ("GUID", "Guid", ShowInExpand = false, IsReadOnly = true,
      Description = "For Briritor only. This attribute should not be edited.")]
    public string guid;

    /// <summary>
    /// TechInfo is declared as an int but is described through IxviDexInfoTemplate, named in the
    /// same type-and-assembly string form used for the other templates.
    /// </summary>
    [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
      Description = "Contains technical information about the implementation.")]
    public int techInfo;

    /// <summary>
    /// Accessibility and Visibility set no EditInExpand mode, unlike most members here, so they
    /// take whatever the attribute defaults to.
    /// </summary>
    [AlfaDMember ("Accessibility", "Accessibility",
      Description = "Specifies to what extent the enumeration can be modified.")]
    public AlfaAccessibility accessibility;

    [AlfaDMember ("Visibility", "Visibility",
      Description = "Specifies whether the enumeration is visible in Briritor Expand.")]
    public Visibility visibility;

    /// <summary>
    /// HelpFile is hidden in Expand and uses the text editor.
    /// </summary>
    [AlfaDMember ("Help File", "HelpFile", ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
      Description = "Specifies an HTML file for the context-sensitive help.")]
    public string helpFile;

    /// <summary>
    /// The items cannot be typed in directly. They are reordered through the enum-array collection
    /// editor, which TorlafenEnumDescriptor serves under the member name "Items".
    /// </summary>
    [AlfaDMember ("Sort Enumeration Items", "Items", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.EnumEdit,
      Description = "Specifies the sequence of the enumeration items.")]
    public AlfaObjectArray items;

    [AlfaDMember ("Enabled for Generic Attribute", "EnabledForGenericAttribute", EditInExpand = ExpandEditModes.ReadOnly,
      Description = "Specifies whether the enumeration may be defined for a generic attribute.")]
    public bool EnabledForGenericAttribute;

    /// <summary>
    /// Per its description, setting this to False keeps both the enumeration and its items out of
    /// the vocabulary extraction.
    /// </summary>
    [AlfaDMember ("Extract for Translation", "ExtractForTranslation", EditInExpand = ExpandEditModes.ReadOnly,
      Description = "Set to False if the enumeration and associated enumeration items should not be extracted to the Meta-Model vocabulary.")]
    public bool extractForTranslation;

    /// <summary>
    /// Read-only. TorlafenEnumItemDescriptor reads this type to decide whether item values must
    /// parse as integers.
    /// </summary>
    [AlfaDMember ("Enumeration Value Property Type", "EnumerationValuePropertyType", IsReadOnly = true,
    Description = "Specifies the property type of Enumeration")]
    public EnumerationValuePropertyType PropertyType;
  }
}
