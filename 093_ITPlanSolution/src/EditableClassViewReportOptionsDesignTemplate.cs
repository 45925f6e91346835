/*
 * Declares, through AlfaDMember attributes, the captions and descriptions of the options shown for
 * an editable class view report. The class is marked as an AlfaDesignTemplate, and
 * EditableClassViewReportOptionsDescriptor names it as its template. Every option sits in the
 * Common group and is typed int, and in each attribute the second argument repeats the field name.
 */
#nullable enable
namespace ITPlanSolution;

[AlfaCore.AlfaClass("AlfaDesignTemplate")]
public class EditableClassViewReportOptionsDesignTemplate
{
  [QuanoLix.AlfaDMember("Validate Edit Permissions","ShouldValidateEditPermissions",  Group="Common",
    Description = "Validate edit permissions")]
  public int ShouldValidateEditPermissions;
  /// <summary>
  /// The three Automatically Add options below pair with the three Enable 'Set All' options.
  /// Together they cover class properties, role types and indicators, the same three kinds listed
  /// in EditableClassView_EditData.SetAllModeType.
  /// </summary>
  [QuanoLix.AlfaDMember("Automatically Add New Class Properties", "AreNewPropertiesEditable",  Group="Common",
    Description = "Automatically Add New Class Properties")]
  public int AreNewPropertiesEditable;
  [QuanoLix.AlfaDMember("Automatically Add New Role Types", "AreNewRoleTypesEditable",  Group="Common",
    Description = "Automatically Add New Role Types (assigned to the base class)")]
  public int AreNewRoleTypesEditable;
  [QuanoLix.AlfaDMember("Automatically Add New Indicator Types","AreNewIndicatorsEditable",  Group="Common",
    Description = "Automatically Add New Indicator Types (assigned to the base class)")]
  public int AreNewIndicatorsEditable;
  [QuanoLix.AlfaDMember("Enable 'Set All' for Class Properties", "EnableSetAllProperties",  Group="Common",
    Description = "Enable Set All... interaction for included class properties")]
  public int EnableSetAllProperties;
  [QuanoLix.AlfaDMember("Enable 'Set All' for Roles", "EnableSetAllRoleTypes",  Group="Common",
    Description = "Enable Set All... interaction for included roles")]
  public int EnableSetAllRoleTypes;
  [QuanoLix.AlfaDMember("Enable 'Set All' for Indicators", "EnableSetAllIndicators",  Group="Common",
    Description = "Enable Set All... interaction for included indicators")]
  public int EnableSetAllIndicators;
  /// <summary>
  /// As its description states, this rule is not applied in the Set All interaction that the three
  /// options above enable.
  /// </summary>
  [QuanoLix.AlfaDMember("Enforce Property Editability Rules","EnforceClassEditingRules",  Group="Common",
    Description = "Enforce class property editability rules as defined in the class editor or wizard. Please note " +
                  "that the editability rules cannot be enforced in 'Set All...' interaction.")]
  public int EnforceClassEditingRules;
  /// <summary>
  /// This restriction has the same limit as the rule above: its description says it cannot be
  /// applied in Set All.
  /// </summary>
  [QuanoLix.AlfaDMember("Restrict Properties to Editor/Wizard Definition", "RestrictPropertiesEditabilityByEditorDefinition",  Group="Common",
    Description = "Disable editing for class properties that do not appear in Editor/Wizard. Please note " +
                  "that the restrictions cannot be applied in 'Set All...' interaction.")]
  public int RestrictPropertiesEditabilityByEditorDefinition;
  /// <summary>
  /// Limit on how many records may be opened for editing, kept as a plain int count rather than an
  /// on/off value.
  /// </summary>
  [QuanoLix.AlfaDMember("Max. Number of Records","MaximumNumberRecordsInEditor",  Group="Common",
    Description = "Maximum number of records allowed for editing.")]
  public int MaximumNumberRecordsInEditor;
}
