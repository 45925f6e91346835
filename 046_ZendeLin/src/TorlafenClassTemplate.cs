using System;
using QuanoLix;
using AlfaCore;

namespace ZendeLin;

/// <summary>
/// Design template for a class. The XML block lists the stored properties with their type,
/// nullability, persistence and edit mode (eic). The TorlafenDMember attributes map each field to
/// one of those techname values and set how it is edited in the grid and in Expand. When adding a
/// member, both must be kept in step.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class AlfaClassTemplate
{
    /////////////////////////////////////////////////////////////////////////////
    // properties
    ///<Briritor type="Class">
    ///  <Properties>
    ///<TorlafenProperty name="Name" techname="Name" type="Str" charcase="default" length="64" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="TechName" techname="TechName" type="Str" charcase="upper" length="64" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Capabilities" techname="Capabilities" type="AStr" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Audit" techname="Audit" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Caption" techname="CaptionRealValue" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Modifiable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Caption Plural" techname="CaptionPlural" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Modifiable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Alias" techname="Alias" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Modifiable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="GUID" techname="Guid" type="Guid" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Comments" techname="Comment" type="Txt" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Hint" techname="Hint" type="Txt" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Modifiable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Parents" techname="ParentNames" type="Str" charcase="default" length="0" nullable="true" kind="Calc" persistent="false" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="System Info" techname="SystemInfo" type="Txt" charcase="default" length="0" nullable="true" kind="Calc" persistent="false" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Integrity Info" techname="IntegrityInfoXml" type="Txt" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Apply Base Integrity" techname="AutoRefIntegrity" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="ID" techname="Id" type="Sht" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="ID Prefix" techname="IDPrefix" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Visibility" techname="Visibility" type="Vis" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Accessibility" techname="Accessibility" type="Acc" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Assembly" techname="AssemblyName" type="Str" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Assembly Class" techname="AssemblyClass" type="Str" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Automatically Managed" techname="AutomaticallyManaged" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Has Table" techname="HasTable" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Rights Path" techname="RightsPath" type="Nvl" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Modifiable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Enable Data Translation" techname="EnableInstanceTranslation" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Enable Statutory Language" techname="StatutoryLanguage" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Enable for Data Capture Templates" techname="EnableForDataCaptureTemplates" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Analysis Intent Mode" techname="AnalysisIntentMode" type="AIM" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Enable Automated Data Translation" techname="IsInstanceAutoTranslatable" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Automated Translation Rules for Class Properties" techname="PropertyAutomatedTranslation" type="PATrIA" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Modifiable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Can Have Mandates" techname="HasMandates" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Can Change Mandates" techname="CanChangeMandates" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Can Change Data Capture Behavior" techname="CanChangeDataCaptureBehavior" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Can Change Stereotypes" techname="CanChangeStereotypes" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Anonymize" techname="ShouldBeAnonymized" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Property Anonymization" techname="PropertyAnonymization" type="PAnIA" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Editable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Has Design Information" techname="HasDesignInfo" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Essential For Use Cases" techname="EssentialForUseCases" type="AStr" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Allow Delete Class Table Content" techname="AllowDeleteClassTableContent" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Allow Delete Audit Table Content" techname="AllowDeleteAuditTableContent" type="Bool" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Stereotypes" techname="StereotypesXml" type="Txt" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Modifiable" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Help File" techname="HelpFile" type="Str" charcase="default" length="0" nullable="true" kind="Calc" persistent="false" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Documentation Relevance" techname="DocumentationRelevance" type="DocRelT" charcase="default" length="0" nullable="false" kind="Attribute" persistent="true" eic="Invisible" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///<TorlafenProperty name="Tech Info" techname="TechInfo" type="Int" charcase="default" length="0" nullable="true" kind="Attribute" persistent="true" eic="Readonly" collectionType="NONE" systemDefined="false" notmassupdatable="false" masterdetail="false" analysisIntentRelevant="false" dependonclass="false" />
    ///  </Properties>
    ///  <Methods>
    ///<TorlafenMethod name="OnAfterCreateInstance" techname="OnAfterCreateInstance" returntype="NONE" eic="AutoGenerated">
    ///</TorlafenMethod>
    ///<TorlafenMethod name="OnGetMandateMask" techname="OnGetMandateMask" returntype="NONE" eic="AutoGenerated">
    ///</TorlafenMethod>
    ///<TorlafenMethod name="OnGetInstanceRights" techname="OnGetInstanceRights" returntype="NONE" eic="AutoGenerated">
    ///</TorlafenMethod>
    ///<TorlafenMethod name="OnGetNavigationButton" techname="OnGetNavigationButton" returntype="NONE" eic="AutoGenerated">
    ///</TorlafenMethod>
    ///<TorlafenMethod name="OnUpdateFromExternalRefData" techname="OnUpdateFromExternalRefData" returntype="NONE" eic="AutoGenerated">
    ///</TorlafenMethod>
    ///  </Methods>
    ///</Briritor>
    [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.All,
        Description = "Specifies a unique name for the class key. The name may " +
                      "not have more than 64 characters, begin with an empty space, or include the following " +
                      "characters: < > / \\ ? = * |")]
    public string name;

    /// <summary>
    /// Upper casing here matches charcase="upper" in the XML, because the tech name is used as the
    /// database table name.
    /// </summary>
    [AlfaDMember("Tech Name", "TechName", EditInExpand = ExpandEditModes.All,
        CharCasing = AlfaCharacterCasing.Upper,
        Description =
            "Specifies the technical name for the class that is used as the name of the database table.")]
    public string techName;

    /// <summary>
    /// Never editable in Expand. The XML marks it Readonly.
    /// </summary>
    [AlfaDMember("Capabilities", "Capabilities", EditInExpand = ExpandEditModes.ReadOnly,
        DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
        Description = "For Briritor only. This attribute should not be edited.")]
    public AlfaStrArray capabilities;

    /// <summary>
    /// Editable in Expand only while the value is still empty (WhenEmpty). Once set, it stays fixed
    /// there.
    /// </summary>
    [AlfaDMember("Audit", "Audit", IsReadOnly = false,
        EditInExpand = ExpandEditModes.ReadOnly, Description =
            "Specifies whether the auditing functionality including audit index creation is activated.")]
    public bool bAudit;

    /// <summary>
    /// Stored under CaptionRealValue, not Caption. The display name and techname differ on purpose
    /// in the XML.
    /// </summary>
    [AlfaDMember("Caption", "CaptionRealValue", EditInExpand = ExpandEditModes.ReadOnly,
        Description = "Enter a caption for the selected class. This is the default caption that is displayed " +
                      "in the solution interface. If no caption is defined, the value defined for the Name " +
                      "attribute is used. This attribute can only be edited for a custom class.")]
    public string caption;

    [AlfaDMember("Caption Plural", "CaptionPlural", EditInExpand = ExpandEditModes.ReadOnly,
        Description = "Enter the plural form of a caption for the selected class. This attribute can only be edited " +
                      "for a custom class.")]
    public string captionPlural;

    [AlfaDMember("Alias", "Alias", EditInExpand = ExpandEditModes.ReadOnly)]
    public string alias;

    /// <summary>
    /// Read-only and hidden in Expand. The XML marks it Invisible.
    /// </summary>
    [AlfaDMember("GUID", "Guid", IsReadOnly = true, ShowInExpand = false,
        Description = "For Briritor only. This attribute should not be edited.")]
    public string guid;

    [AlfaDMember("Comments", "Comment",
        EditInExpand = ExpandEditModes.All, Description = "Provides information about the class.", 
                    DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
    public string comment;

    [AlfaDMember("Hint", "Hint", EditInExpand = ExpandEditModes.All,
        DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
        Description = "Specifies a description of the object class. This is not displayed in the solution " +
                      "interface. A maximum of 600 characters is allowed.")]
    public string hint;

    /// <summary>
    /// Calculated, not persistent (kind="Calc", persistent="false" in the XML). It is filled from
    /// the class hierarchy, so it is read-only.
    /// </summary>
    [AlfaDMember("Parents", "ParentNames", IsReadOnly = true, ShowInExpand = false,
        Description = "Specifies the parent class.")]
    public string parentNames;

    /// <summary>
    /// Also Calc and non-persistent, and Invisible in the XML. The description repeats the Parents
    /// text.
    /// </summary>
    [AlfaDMember("System Info", "SystemInfo", ShowInExpand = false,
        DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specifies the parent class.")]
    public string sysInfo;

    /// <summary>
    /// Multi-line XML text. Deleting a base object cascades to the dependent classes listed here.
    /// </summary>
    [AlfaDMember("Integrity Info", "IntegrityInfoXml", EditInExpand = ExpandEditModes.All,
        DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description =
            "Specifies which classes are dependent on the base class. If an object in the base class is " +
            "deleted, all dependent objects in the dependent classes will also be deleted.")]
    public string integrityInfo;

    [AlfaDMember("Apply Base Integrity", "AutoRefIntegrity", EditInExpand = ExpandEditModes.All,
        Description = "Specifies whether integrity rules are inherited from parent classes.")]
    public bool bAutoRefIntegrity;

    /// <summary>
    /// XML type Sht maps to short. The ID is generated, so it is read-only.
    /// </summary>
    [AlfaDMember("ID", "Id", IsReadOnly = true,
        Description = "Specifies the automatically-generated identification number of the class.")]
    public short id;

    [AlfaDMember("ID Prefix", "IDPrefix", EditInExpand = ExpandEditModes.All,
        Description = "The class prefix precedes the object's identification number.")]
    public string idPrefix;

    /// <summary>
    /// Expert group, not editable, hidden in Expand. The XML marks it Invisible.
    /// </summary>
    [AlfaDMember("Assembly", "AssemblyName", Group = "Expert", IsEditable = false, ShowInExpand = false)]
    public string assembly;

    /// <summary>
    /// CodeClassType "ClassHandler" matches the first argument of the TorlafenDMethod events below.
    /// </summary>
    [AlfaDMember("Assembly Class", "AssemblyClass", Group = "Expert", IsEditable = false,
        CodeClassType = "ClassHandler", ShowInExpand = false)]
    public string assemblyClass;

    [AlfaDMember("Accessibility", "Accessibility", Group = "Expert",
        Description = "Specifies to what extent the class can be modified")]
    public AlfaAccessibility accessibility;

    [AlfaDMember("Visibility", "Visibility", Group = "Expert",
        Description = "Specifies whether the class is visible in Briritor Expand.")]
    public Visibility visibility;

    /// <summary>
    /// Shown in Expand but never editable there.
    /// </summary>
    [AlfaDMember("Automatically Managed", "AutomaticallyManaged",
        ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bAutoManaged;

    [AlfaDMember("Has Table", "HasTable",
        ShowInExpand = false, Description = "Specifies whether the class has a database table.")]
    public bool bHasTable;

    /// <summary>
    /// HasConverter means the grid converts this value through the descriptor rather than editing
    /// the raw string. The XML type is Nvl.
    /// </summary>
    [AlfaDMember("Rights Path", "RightsPath", HasConverter = true, EditInExpand = ExpandEditModes.All,
        Description = "Specifies whether access permissions are inherited from another object class.")]
    public string rightsPath;

    [AlfaDMember("Enable Data Translation", "EnableInstanceTranslation",
        ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Group = "Data Translation",
        Description = "Specify whether data translation is permissible for the object class.")]
    public bool bEnableInstanceTranslation;

    [AlfaDMember("Enable Statutory Language", "StatutoryLanguage",
        ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Group = "Data Translation",
        Description = "")]
    public bool bStatutoryLanguage;

    [AlfaDMember("Enable for Data Capture Templates", "EnableForDataCaptureTemplates",
        ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
    public bool bEnableForDataCaptureTemplate;

    /// <summary>
    /// Always editable in Expand, unlike the other WhenEmpty feature switches.
    /// </summary>
    [AlfaDMember("Analysis Intent Mode", "AnalysisIntentMode",
        ShowInExpand = true, EditInExpand = ExpandEditModes.All, Group = "AlfaBot Support", Description = "")]
    public AnalysisIntentMode analysisIntentMode;

    [AlfaDMember("Enable Automated Data Translation", "IsInstanceAutoTranslatable",
        ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Group = "Data Translation",
        Description = "Specify whether automated data translation is permissible for the object class.")]
    public bool bIsInstanceAutoTranslatable;

    /// <summary>
    /// Uses a dedicated editor. The XML type PATrIA is nullable.
    /// </summary>
    [AlfaDMember("Automated Translation Rules for Class Properties",
        "PropertyAutomatedTranslation",
        ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Group = "Data Translation",
        DesignEditorType = AlfaPropGridEditorTypes.PropAutoTrInfoEditor, Description = "")]
    public PropertyAutoTrInfoArray propertyAutoTr;

    [AlfaDMember("Can Have Mandates", "HasMandates",
        ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly,
        Description = "Contributes to the activation of the mandate capability.")]
    public bool bMandate;

    /// <summary>
    /// Hidden in Expand. The Can Change flags control whether the related settings may be altered.
    /// </summary>
    [AlfaDMember("Can Change Mandates", "CanChangeMandates",
        ShowInExpand = false, Description = "Specifies whether the mandate for the class can be modified.")]
    public bool bChangeMandates;

    [AlfaDMember("Can Change Data Capture Behavior", "CanChangeDataCaptureBehavior",
        ShowInExpand = false, Description = "Specifies whether data capture can be enabled for the class.")]
    public bool bChangeDataCaptureBehaviour;

    [AlfaDMember("Can Change Stereotypes", "CanChangeStereotypes",
        ShowInExpand = false, Description = "Specifies whether the stereotype for the class can be modified.")]
    public bool bCanChangeStereotypes;

    [AlfaDMember("Anonymize", "ShouldBeAnonymized", ShowInExpand = true,
        EditInExpand = ExpandEditModes.ReadOnly, Group = "Anonymization",
        Description = "Specifies whether class data should be anonymized.")]
    public bool bShouldBeAnonymized;

    [AlfaDMember("Property Anonymization", "PropertyAnonymization", ShowInExpand = true,
        EditInExpand = ExpandEditModes.ReadOnly, Group = "Anonymization",
        DesignEditorType = AlfaPropGridEditorTypes.PropAnonymInfoEditor, Description = "")]
    public PropertyAnonymizationInfoArray propertyAnonymization;

    /// <summary>
    /// IsReadOnly is false here although the XML marks it Readonly.
    /// </summary>
    [AlfaDMember("Has Design Information", "HasDesignInfo",
        IsReadOnly = false, ShowInExpand = false, Group = "Expert", Description = "")]
    public bool bHasDesignInfo;

    /// <summary>
    /// Reuses the capabilities string-array editor. The XML marks it Readonly.
    /// </summary>
    [AlfaDMember("Essential For Use Cases", "EssentialForUseCases",
        IsReadOnly = false, ShowInExpand = false, Group = "Expert",
        DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "")]
    public AlfaStrArray EssentialForUseCases;

    /// <summary>
    /// Shown in Expand but never editable there. It is changed in the designer only.
    /// </summary>
    [AlfaDMember("Allow Delete Class Table Content", "AllowDeleteClassTableContent",
        IsReadOnly = false, ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly,
        Group = "Expert", Description = "")]
    public bool bAllowDeleteClassTableContent;

    [AlfaDMember("Allow Delete Audit Table Content", "AllowDeleteAuditTableContent",
        IsReadOnly = false, ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly,
        Group = "Expert", Description = "")]
    public bool bAllowDeleteAuditTableContent;

    /// <summary>
    /// Multi-line XML text. The same name length and character rules apply as for class names.
    /// </summary>
    [AlfaDMember("Stereotypes", "StereotypesXml", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
        Description =
            "Specifies the XML definition of the stereotype. The XML definition must be compliant with the XSD " +
            "specified by Briritor BD GmbH. The XML attribute Name should have no more than 64 characters and may " +
            "not begin with an empty space nor include the characters: < > /\\ ? = * |")]
    public string stereotypes;

    /// <summary>
    /// Calculated and non-persistent in the XML. It is hidden in Expand.
    /// </summary>
    [AlfaDMember("Help File", "HelpFile", ShowInExpand = false,
        DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
        Description = "Specifies the HTML file for the context-sensitive help.")]
    public string helpFile;

    [AlfaDMember("Documentation Relevance", "DocumentationRelevance", ShowInExpand = false,
        Description = "Specifies whether the object class must be documented in the meta-model documentation.")]
    public DocumentationRelevanceTypes docRelevance;

    /// <summary>
    /// The DesignTemplate string names the type and assembly used to edit this integer in detail.
    /// Renaming IxviDexInfoTemplate breaks that lookup.
    /// </summary>
    [AlfaDMember("Tech Info", "TechInfo", Group = "Expert",
        DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly,
        Description = "Contains technical information about the implementation.")]
    public int techInfo;

    /// <summary>
    /// The empty methods only declare handler events. The first argument ties each event to the
    /// ClassHandler code class, and the second must match the techname in the Methods block.
    /// </summary>
    [AlfaDMethod("ClassHandler", "OnAfterCreateInstance", "Methods", Description = "Event fired after instance is created.")]
    public void AfterCreateInstance()
    {
    }

    [AlfaDMethod("ClassHandler", "OnGetMandateMask", "Methods",
        Description = "Event fired before instance is saved into databse (server side).")]
    public void OnGetMandateMask()
    {
    }

    [AlfaDMethod("ClassHandler", "OnGetInstanceRights", "Methods", Description = "Event fired to calculate instance rights of the class.")]
    public void OnGetInstanceRights()
    {
    }

    [AlfaDMethod("ClassHandler", "OnGetNavigationButton", "Methods", Description = "Event fired to calculate navigation button for instance of the class.")]
    public void OnGetNavigationButton()
    {
    }

    [AlfaDMethod("ClassHandler", "OnUpdateFromExternalRefData", "Methods", Description = "Event fired to create or update instance from External Reference Data Source.")]
    public void OnUpdateFromExternalRefData()
    {
    }
}
