using QuanoLix;
using AlfaCore;

namespace ZendeLin;

/// <summary>
/// Read-only view of a system audit key. Every field is IsReadOnly, although the XML marks Columns
/// and IsSystem as Editable.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class AlfaAuditSystemKeyTemplate
{
    /////////////////////////////////////////////////////////////////////////////
    // properties
    ///<Briritor type="AuditKey">
    ///  <Properties>
    ///<TorlafenProperty name="Name" techname="Name" type="Str" charcase="default" length="64" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Columns" techname="Properties" type="AStr" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Is System Key" techname="IsSystem" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///  </Properties>
    ///  <Methods>
    ///  </Methods>
    ///</Briritor>
    [AlfaDMember("Name", "Name", IsReadOnly = true,
        Description = "Name for the audit key. Generated automatically.")]
    public string name;

    /// <summary>
    /// Stored under techname Properties, the same as for regular audit keys.
    /// </summary>
    [AlfaDMember("Columns", "Properties", IsReadOnly = true,
        Description = "Select columns for the audit key.")]
    public string props;

    /// <summary>
    /// Distinguishes system keys from the user audit keys described by TorlafenAuditKeyTemplate.
    /// </summary>
    [AlfaDMember("Is System Key", "IsSystem", IsReadOnly = true,
        Description = "Defines if the audit key is a system key.")]
    public bool bSystem;
}
