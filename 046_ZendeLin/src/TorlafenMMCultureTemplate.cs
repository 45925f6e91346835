using QuanoLix;
using AlfaCore;

namespace ZendeLin;

/// <summary>
/// Design template for a meta-model culture. Most members are Invisible in the XML and are edited
/// only in the designer.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class AlfaMMCultureTemplate
{
    /////////////////////////////////////////////////////////////////////////////
    // properties
    ///<Briritor type="Culture">
    ///  <Properties>
    ///<TorlafenProperty name="Base Culture" techname="DisplayName" type="Str" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Culture Code" techname="BaseCulture" type="Int" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Language Culture Name" techname="DataCulture" type="Int" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Date Format" techname="DesignDateFormatCulture" type="Str" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Date Pattern" techname="DatePattern" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Time Pattern" techname="TimePattern" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Automated Assistant Parameter" techname="AutomatedAssistantParameter" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Date Separator" techname="DateSeparator" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Current Machine Date Separator" techname="DefaultDateSeparator" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Current Machine Date Pattern" techname="DefaultDatePattern" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Current Machine Time Pattern" techname="DefaultTimePattern" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Number Format" techname="DesignNumberFormatCulture" type="Str" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Decimal Symbol" techname="NumberDecimalSeparator" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Digit Grouping Symbol" techname="NumberGroupSeparator" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Measurement Units" techname="MeasurmentUnit" type="MeU" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Help Culture" techname="DesignHelpCulture" type="Str" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Is Primary Culture" techname="IsDefault" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Configuration Culture" techname="ConfigCultureDisplayName" type="Str" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Support Data Translation" techname="IsInstTrans" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Icon" techname="Picture" type="Str" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///  </Properties>
    ///  <Methods>
    ///  </Methods>
    ///</Briritor>
    [AlfaDMember("Base Culture", "DisplayName", HasConverter = true,
        Description = "Specifies the locale of the base culture. If the selected locale is not currently " +
                      "supported, the default locale English (United States) will be displayed in the Briritor user interface.")]
    public string name;

    /// <summary>
    /// Held as an int. It is set from the chosen base culture, so it is read-only.
    /// </summary>
    [AlfaDMember("Culture Code", "BaseCulture", IsReadOnly = true)]
    public int lcid;

    /// <summary>
    /// Held as an int and read-only, although the display name says Name.
    /// </summary>
    [AlfaDMember("Language Culture Name", "DataCulture", IsReadOnly = true)]
    public int dataCulture;

    /// <summary>
    /// HasConverter means the value is a locale picked through the descriptor's converter.
    /// </summary>
    [AlfaDMember("Date Format", "DesignDateFormatCulture", HasConverter = true,
        Description = "Specifies the locale of the date format to display in the solution interface.")]
    public string dateFormat;

    /// <summary>
    /// Overrides the pattern taken from the Date Format locale. It is nullable, and an empty value
    /// keeps the locale default.
    /// </summary>
    [AlfaDMember("Date Pattern", "DatePattern",
        Description = "Specifies the date pattern if it deviates from the date pattern of the locale of the " +
                      "Date Format attribute. The date pattern must be compliant with the permissible date formats provided " +
                      "by Briritor BD GmbH.")]
    public string datePattern;

    /// <summary>
    /// Overrides the time pattern of the Date Format locale. It is nullable.
    /// </summary>
    [AlfaDMember("Time Pattern", "TimePattern",
        Description = "Specifies the time pattern if it deviates from the time pattern of the locale of the " +
                      "Date Format attribute. The time pattern must be compliant with the permissible time formats provided " +
                      "by Briritor BD GmbH.")]
    public string timePattern;

    /// <summary>
    /// Replaces the culture parameter in the automated assistant URL. When it is empty, the
    /// four-digit ISO culture code is used.
    /// </summary>
    [AlfaDMember("Automated Assistant Parameter", "AutomatedAssistantParameter",
        Description = "Replacement value for the culture parameter defined in the URL for the " +
                      "automated assistant. For example, this value could be DE or Deutsch or 1031 or de-DE. If nothing is specified, the four-digit ISO culture code will be used.")]
    public string automatedAssistantParameter;

    [AlfaDMember("Date Separator", "DateSeparator", Description = "")]
    public string dateSeparator;

    /// <summary>
    /// Read-only and taken from the server machine locale. It is shown for comparison with the Date
    /// Separator value above.
    /// </summary>
    [AlfaDMember("Current Machine Date Separator", "DefaultDateSeparator", IsReadOnly = true,
        Description = "Specifies the date separator of the locale settings of the server machine.")]
    public string defDateSeparator;

    [AlfaDMember("Current Machine Date Pattern", "DefaultDatePattern", IsReadOnly = true,
        Description = "Specifies the date format of the locale settings of the server machine.")]
    public string defDatePattern;

    [AlfaDMember("Current Machine Time Pattern", "DefaultTimePattern", IsReadOnly = true,
        Description = "Specifies the time format of the locale settings of the server machine.")]
    public string defTimePattern;

    /// <summary>
    /// Locale for numbers. It is used only when it differs from the Base Culture locale.
    /// </summary>
    [AlfaDMember("Number Format", "DesignNumberFormatCulture", HasConverter = true,
        Description = "Specifies a locale for the number format if it deviates from the number " +
                      "format of the locale of the Base Culture attribute.")]
    public string numberFormat;

    [AlfaDMember("Decimal Symbol", "NumberDecimalSeparator",
        Description = "Specifies the decimal symbol (period or comma) for integers and real numbers if it deviates from the decimal symbol of the locale of the Base Culture attribute.")]
    public string numbDecSep;

    [AlfaDMember("Digit Grouping Symbol", "NumberGroupSeparator",
        Description = "Specifies the digit grouping symbol (period or comma) for integers and real " +
                      "numbers if it deviates from the digit grouping symbol of the locale of the Number Format attribute.")]
    public string numbGrSep;

    /// <summary>
    /// The techname keeps the MeasurmentUnit spelling. Correcting it would break the mapping to the
    /// XML and the stored data.
    /// </summary>
    [AlfaDMember("Measurement Units", "MeasurmentUnit",
        Description = "Specifies the measurement units relevant for the printer settings.")]
    public AlfaMMCulture.MeasurmentUnits measurmentUnit;

    /// <summary>
    /// Picked through the converter like the other locale fields.
    /// </summary>
    [AlfaDMember("Help Culture", "DesignHelpCulture", HasConverter = true,
        Description = "Specifies the locale to display for the online help.")]
    public string helpCulture;

    [AlfaDMember("Is Primary Culture", "IsDefault",
        Description = "Specifies whether the base culture is the default culture to display in the " +
                      "solution interface.")]
    public bool bDefault;

    /// <summary>
    /// Read-only, but it still goes through the converter to be displayed.
    /// </summary>
    [AlfaDMember("Configuration Culture", "ConfigCultureDisplayName", HasConverter = true, IsReadOnly = true,
        Description = "Specifies the locale of the configuration culture.")]
    public string configCultureDisplayName;

    [AlfaDMember("Support Data Translation", "IsInstTrans", IsReadOnly = true,
        Description = "Specifies whether values for object properties like Name and Description may " +
                      "be translated by authorized users in the solution interface.")]
    public bool bInstTrans;

    /// <summary>
    /// Not editable as text. A picture editor in a drop-down is used instead.
    /// </summary>
    [AlfaDMember("Icon", "Picture", IsEditable = false,
        HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
        Description = "Specifies a custom icon to display for the locale in the solution interface.")]
    public string picture;
}
