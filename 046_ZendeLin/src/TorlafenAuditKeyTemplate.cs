using QuanoLix;
using AlfaCore;

namespace ZendeLin;

/// <summary>
/// Design template for an audit key. The fields map by techname to the XML list above.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class AlfaAuditKeyTemplate
{
    /////////////////////////////////////////////////////////////////////////////
    // properties
    ///<Briritor type="AuditKey">
    ///  <Properties>
    ///<TorlafenProperty name="Name" techname="Name" type="Str" charcase="default" length="64" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Tech Name" techname="TechName" type="Str" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Accessibility" techname="Accessibility" type="Acc" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Visibility" techname="Visibility" type="Vis" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Columns" techname="Properties" type="AStr" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Activated" techname="IsActivated" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Tech Info" techname="TechInfo" type="Int" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///  </Properties>
    ///  <Methods>
    ///  </Methods>
    ///</Briritor>
    [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.All,
        Description = "Specifies a unique name for the audit key. The name may " +
                      "not have more than 64 characters, begin with an empty space, or include the following " +
                      "characters: < > / \\ ? = * |")]
    public string name;

    /// <summary>
    /// Generated, so it is read-only.
    /// </summary>
    [AlfaDMember("Tech Name", "TechName", IsReadOnly = true,
        Description = "Name for the class key. Generated automatically.")]
    public string techName;

    [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
    public AlfaAccessibility accessibility;

    [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
    public Visibility visibility;

    /// <summary>
    /// Shown as Columns but stored under techname Properties, as in the XML.
    /// </summary>
    [AlfaDMember("Columns", "Properties", EditInExpand = ExpandEditModes.All,
        DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
        Description = "Select columns for the class key.")]
    public string props;

    /// <summary>
    /// Set by the system and never editable in Expand.
    /// </summary>
    [AlfaDMember("Activated", "IsActivated", IsReadOnly = true, EditInExpand = ExpandEditModes.ReadOnly,
        Description = "Displays True if the audit key is activated and False if the audit key is not activated.")]
    public bool bActivated;

    /// <summary>
    /// Uses the shared TechInfo detail template.
    /// </summary>
    [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly,
        DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains information" +
                                                             " about the implementation.")]
    public int techInfo;
}
