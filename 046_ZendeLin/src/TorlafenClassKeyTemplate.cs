using QuanoLix;
using AlfaCore;

namespace ZendeLin;

/// <summary>
/// Design template for a class key. The fields map by techname to the XML property list above.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class AlfaClassKeyTemplate
{
    /////////////////////////////////////////////////////////////////////////////
    // properties
    ///<Briritor type="ClassKey">
    ///  <Properties>
    ///<TorlafenProperty name="Accessibility" techname="Accessibility" type="Acc" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Visibility" techname="Visibility" type="Vis" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Name" techname="Name" type="Str" charcase="default" length="64" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Tech Name" techname="TechName" type="Str" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Properties" techname="Properties" type="AStr" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Unique" techname="Unique" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Activated" techname="IsActivated" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Strict Null Handling" techname="AllowNulls" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Tech Info" techname="TechInfo" type="Int" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///  </Properties>
    ///  <Methods>
    ///  </Methods>
    ///</Briritor>
    [AlfaDMember("Accessibility", "Accessibility", Description = "Specifies to what extent the class key can be modified.")]
    public AlfaAccessibility accessibility;

    /// <summary>
    /// Visibility controls whether the key appears in Expand.
    /// </summary>
    [AlfaDMember("Visibility", "Visibility", Description = "Specifies whether the class key is visible in Briritor Expand.")]
    public Visibility visibility;

    [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.All,
        Description = "Specifies a unique name for the class key. The name may " +
                      "not have more than 64 characters, begin with an empty space, or include the following " +
                      "characters: < > / \\ ? = * |")]
    public string name;

    /// <summary>
    /// Generated, so it is read-only in the grid. The XML marks it Readonly.
    /// </summary>
    [AlfaDMember("Tech Name", "TechName", IsReadOnly = true,
        Description = "Name for the class key. Generated automatically.")]
    public string techName;

    /// <summary>
    /// Held as a string here, though the XML type is AStr. It uses the string-array editor.
    /// </summary>
    [AlfaDMember("Properties", "Properties", EditInExpand = ExpandEditModes.ReadOnly,
        DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
        Description = "Select the properties whose values must be unique when an object is defined.")]
    public string props;

    /// <summary>
    /// Only editable in Expand while empty.
    /// </summary>
    [AlfaDMember("Unique", "Unique", EditInExpand = ExpandEditModes.ReadOnly,
        Description = "Specifies if the class key should ensure uniqueness of values for the specified " +
                      "combination of properties.")]
    public bool bUnique;

    /// <summary>
    /// Set by the system. The key is deactivated if existing data violates it, and saving the key
    /// again after correcting the data reactivates it.
    /// </summary>
    [AlfaDMember("Activated", "IsActivated", IsReadOnly = true, EditInExpand = ExpandEditModes.ReadOnly,
        Description =
            "Specifies whether the class key is activated. The class key will be deactivated during class key " +
            "creation if the class key is violated by existing data in the database. To activate the class key, " +
            "correct the conflicting data and save the class key again.")]
    public bool bActivated;
    
    /// <summary>
    /// The display name is Strict Null Handling, but the stored techname is AllowNulls. The XML
    /// keeps the same mapping.
    /// </summary>
    [AlfaDMember("Strict Null Handling", "AllowNulls", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
    public bool bAllowNulls;
    
    /// <summary>
    /// The same TechInfo detail template as the class template uses.
    /// </summary>
    [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly,
        DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains technical information" +
                                                             " about the implementation.")]
    public int techInfo;
}
