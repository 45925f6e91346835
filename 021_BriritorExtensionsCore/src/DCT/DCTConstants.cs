/*
 * Gathers the keys, captions, translated messages and small lookups that the DCT import and export
 * code shares: property, enum and control names, Excel sheet names, operation names and error
 * texts. Most members are compile-time constants, which are copied into the code that uses them.
 * The translated fields are static readonly and hold whatever ExtensionsTr.Translate returns when
 * their class is first initialized. A few helpers build data. BudgetValue and CashoutValue list
 * their template properties and the classes each stereotype allows. TypeInfo maps
 * SupportedPropertyType to AlfaValueType. DCTValidations and ProjectCostDefType fill single-column
 * AlfaDataSets for choice lists.
 */
namespace Briritor.Extensions.Core.DCT
{
    using System;
    using System.Collections.Generic;
    using QuanoLix;
    using AlfaCore;
    using Briritor.Extensions.Helpers;

    /// <summary>
    /// Represents the DCT Constants
    /// </summary>
    public class DCTConstants
    {
        /// <summary>
        /// These identifiers are matched by their exact string value, so editing a value changes
        /// what is matched while renaming a constant does not. Some names differ from their values:
        /// pGenericAttribute holds "pGenericAttr" and DCTEditorPageLifeCycle holds "PageLifeCycle".
        /// </summary>
        public const string RoleType = "RoleType";
        public const string Role = "Role";
        /// <summary>
        /// The p-prefixed and PO_-prefixed keys are separate strings with separate values; each
        /// must be used as it stands.
        /// </summary>
        public const string pClassProperties = "pClassProperties";
        public const string pRoleType = "pRoleType";
        public const string pIndicatorType = "pIndicatorType";
        public const string PO_ClassProperties = "PO_ClassProperties";
        public const string POCost_ClassProperties = "POCost_ClassProperties";
        public const string PO_RoleType = "PO_RoleType";
        public const string PO_IndicatorType = "PO_IndicatorType";
        public const string pLifeCycle = "pLifeCycle";
        public const string pGenericAttribute = "pGenericAttr";
        public const string DCTEditorPageLifeCycle = "PageLifeCycle";
        public const string pCostClassProperties = "pCostClassProperties";
        
        /// <summary>
        /// Enumeration names looked up by text. EnumOperations holds "DCTOperations", which is the
        /// same text as the name of the DCTOperations class further down.
        /// </summary>
        public const string EnumOperations = "DCTOperations";
        public const string EnumFilterType = "DCTReferenceFilterType";
        public const string EnumDCT_StatusReportScope = "DCT_StatusReportScope"; 

        /// <summary>
        /// Property names compared against class properties. PropertyState holds "ObjectState", not
        /// "State", and PropertyEndDate has the same value as
        /// DCTLifeCycleColumn.EndDateColProperty.
        /// </summary>
        public const string PropertyStereotype = "Stereotype";
        public const string PropertyStatus = "Status";
        public const string PropertyState = "ObjectState";
        public const string PropertyStartDate = "StartDate";
        public const string PropertyEndDate = "EndDate";
        public const string PropertyResponsibleUser = "ResponsibleUser";

        /// <summary>
        /// Header text for the reference column; a header in a sheet is matched only if it carries
        /// exactly this value.
        /// </summary>
        public const string ColHeaderReference = "Reference";
      
        /// <summary>
        /// LevelID has the same value as DCTValidations.LevelId, and GetDCTValidations uses that
        /// value as a property name.
        /// </summary>
        public const string LevelID = "LevelID";
        public const string BelongsTo = "BelongsTo";
        /// <summary>
        /// The pParent, pHead and pTail constants carry a p prefix in the name but not in the
        /// value: pParent holds just "Parent".
        /// </summary>
        public const string pParent = "Parent";
        public const string pRedefinedDemands = "RedefinedDemands";
        public const string pRedefiningPolicies = "RedefiningPolicies";
        public const string pHead = "Head";
        public const string pTail = "Tail";
        
        /// <summary>
        /// A .NET custom date format: four-digit year, then two-digit month and day, joined by
        /// hyphens. The uppercase MM is the month; a lowercase mm would mean minutes.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Menu command identifiers. MenuDownloadStatus holds "MenuDownload", unlike the others,
        /// whose values match their names without the Menu prefix.
        /// </summary>
        public const string MenuCreateExcel = "CreateExcel";
        public const string MenuImportStatus = "ImportStatus";
        public const string MenuCreateDCTCopy = "CreateDCTCopy";
        public const string MenuAsyncImport = "AsyncImport";
        public const string MenuAsyncExport = "AsyncExport";
        public const string MenuDownloadExcel = "DownloadExcel";
        public const string MenuValidateExcel = "ValidateExcel";
        public const string MenuDownloadStatus = "MenuDownload";
        public const string ArtifactClass = "Artifact";
        /// <summary>
        /// Static readonly instances built once when the class is first used and shared by every
        /// caller. The arguments are used exactly as given here.
        /// </summary>
        public static readonly AlfaReference ResUserRef = new AlfaReference(1, -100, 0);
        public static readonly AlfaReference StereotypeRef = new AlfaReference(1, -10, 0);
        public static readonly AlfaReference tempRef = new AlfaReference(1, -1, 0);
    }

    /// <summary>
    /// Represents the DCT Event Constants
    /// </summary>
    public class DCTEventConstants
    {
        /// <summary>
        /// Event names for the import and export paths.
        /// </summary>
        public const string DCTImport = "DCTImport";
        public const string DCTExport = "DCTExport";
       
        /// <summary>
        /// The leading @ is part of each value, so code comparing against these strings must
        /// include it.
        /// </summary>
        public const string DCTReference = "@DCTReference";
        public const string RDCTReference = "@RDCTReference";
    }

    /// <summary>
    /// Represents Lifecycle Column Constants
    /// </summary>
    public class DCTLifeCycleColumn
    {
        /// <summary>
        /// The three values play different roles: the name identifies the column, the caption is
        /// the display text, and the property names the property it reads, which is "EndDate".
        /// </summary>
        public const string EndDateColName = "LifeCycle_EndDate";
        public const string EndDateColCap = "Lifecycle End Date";
        public const string EndDateColProperty = "EndDate";
    }

    /// <summary>
    /// Represents the DCT Constants Translation
    /// </summary>
    public class DCTConstantsTr
    {
        /// <summary>
        /// Each field calls ExtensionsTr.Translate once, at type initialization, and keeps that
        /// result. The format fields hold composite-format placeholders for string.Format. For
        /// example, if the text is returned unchanged, DCTHelpColumnIndicator formatted with "Risk"
        /// and "1-5" yields "Risk (range: 1-5)".
        /// </summary>
        public static readonly string ColHeaderOperation = ExtensionsTr.Translate("Operations");
        /// <summary>
        /// A plain hint text with no placeholders, so it can be shown without formatting.
        /// </summary>
        public static readonly string DCTLifeCycleColumnEndDateHint =
            ExtensionsTr.Translate("The end date of the final lifecycle phase defined for the record.");
        /// <summary>{0} is the column of a property shown with the owner icon (owner, owners).</summary>
        public static readonly string DCTHelpColumnOwnerFormat =
            ExtensionsTr.Translate("'{0}': the owner of the record.");
        /// <summary>{0} is the column of a property shown with the own-access icon (me, owned).</summary>
        public static readonly string DCTHelpColumnOwnAccessFormat =
            ExtensionsTr.Translate("'{0}': the objects with own access to the record.");
        /// <summary>{0} is the indicator's description and {1} its range.</summary>
        public static readonly string DCTHelpColumnIndicator =
            ExtensionsTr.Translate("{0} (range: {1})");
    }

    /// <summary>
    /// Represents the Error Messages
    /// </summary>
    public class DCTErrorMsg
    {
        /// <summary>
        /// The messages with {0} placeholders expect string.Format with one argument. For instance,
        /// if the text is returned unchanged, DataSize formatted with "Name" reads "The data size
        /// has exceeded the limit for the property 'Name'." The escaped \' produces the same
        /// character as a plain '.
        /// </summary>
        public static readonly string DataSize =
          ExtensionsTr.Translate("The data size has exceeded the limit for the property \'{0}\'.");
        public static readonly string InvalidEnum =
          ExtensionsTr.Translate("Invalid enum value '{0}'.");
        public static readonly string InvalidDate =
          ExtensionsTr.Translate("Invalid date.");
        public static readonly string StartAndEndDate =
          ExtensionsTr.Translate("The end date is earlier than the start date.");
        /// <summary>
        /// Messages without placeholders can be shown directly; passing them through string.Format
        /// is harmless only while they contain no braces.
        /// </summary>
        public static readonly string AlfaRefMissing =
          ExtensionsTr.Translate("Briritor reference missing."); 
        public static readonly string Mandatory =
          ExtensionsTr.Translate("The property '{0}' is mandatory.");   
        /// <summary>
        /// Takes two arguments in this order: the indicator name as {0} and the offending range
        /// value as {1}.
        /// </summary>
        public static readonly string InvalidIndicator =
          ExtensionsTr.Translate("The indicator '{0}' has an invalid range value '{1}'.");
        public static readonly string InvalidStereotype =
         ExtensionsTr.Translate("Invalid stereotype.");
        public static readonly string InvalidStereotypeHierarchical =
           ExtensionsTr.Translate("Invalid stereotype hierarchical class structure.");
        /// <summary>
        /// InvalidReference has no placeholder, while InvalidRefValue below names the column
        /// through {0}.
        /// </summary>
        public static readonly string InvalidReference =
            ExtensionsTr.Translate("Invalid reference value.");
        public static readonly string InvalidColumn =
            ExtensionsTr.Translate("Invalid column name '{0}'.");
        public static readonly string InvalidClass =
            ExtensionsTr.Translate("The class '{0}' does not exist.");
        public static readonly string InvalidProperty =
            ExtensionsTr.Translate("Invalid property '{0}'.");

        /// <summary>
        /// Messages for the row and file checks of an upload; each one with {0} needs its argument
        /// supplied.
        /// </summary>
        public static readonly string RoleExist =
            ExtensionsTr.Translate("Specified role(s) already exist(s).");
        public static readonly string InvalidValue =
            ExtensionsTr.Translate("Invalid value in column '{0}'.");
        public static readonly string InvalidRefValue =
            ExtensionsTr.Translate("Invalid reference value in column '{0}'.");
        public static readonly string InvalidFile =
           ExtensionsTr.Translate("The uploaded file does not have a valid reference.");
        /// <summary>
        /// NoValidRecords, InvalidDCT and MaxRowsExceeded carry no placeholders, so a caller cannot
        /// insert counts or names into them.
        /// </summary>
        public static readonly string NoValidRecords =
          ExtensionsTr.Translate("The provided file is not suitable for data capture processing.");
        public static readonly string InvalidDCT =
          ExtensionsTr.Translate("The data capture template this data upload Excel file has been created for is not available in the database. Data from the submitted Excel file cannot be loaded.");
        public static readonly string MaxRowsExceeded =
          ExtensionsTr.Translate("The number of rows in the uploaded file has exceeded the limit.");
        public static readonly string NoOperation =
          ExtensionsTr.Translate("Define a valid operation.");
        public static readonly string NoOperationDefined =
          ExtensionsTr.Translate("The uploaded file does not have any changes to process because no operation was defined for a row.");
        public static readonly string DuplicateRecords =
         ExtensionsTr.Translate("Duplicate record cannot be loaded.");
        /// <summary>
        /// The class name fills {0}.
        /// </summary>
        public static readonly string EnableDCT =
         ExtensionsTr.Translate("Data capture templates are not enabled for the class \'{0}\'. Please talk to your solution administrator.");
        public static readonly string NoFile =
         ExtensionsTr.Translate("No file to process.");
        public static readonly string NoREFSTR =
         ExtensionsTr.Translate("The report '{0}' has no/invalid reference value.");        
        /// <summary>
        /// A single {0} receives the removed items, already combined into one string by the caller.
        /// </summary>
        public static readonly string PropertyDCTFalse =
         ExtensionsTr.Translate("The following properties are not available for data capture and have been removed : {0}.");
        public static readonly string EnumDCTFalse =
          ExtensionsTr.Translate("The following properties are not available for data capture and have been removed as the associated enumeration does not exist: {0}.");
        /// <summary>
        /// RoleDCTFalse and IndicatorDCTFalse each take three arguments: {0} and {1} describe the
        /// owner, and {2} holds the removed items.
        /// </summary>
        public static readonly string RoleDCTFalse =
         ExtensionsTr.Translate("The following role types are not available for data capture and  have been removed as they are no longer defined for the {0} {1}: {2}");
        public static readonly string IndicatorDCTFalse =
         ExtensionsTr.Translate("The following indicator types are not available for data capture and have been removed as they are no longer defined for the {0} {1}: {2}");
        public static readonly string LifeCycleDCTFalse =
         ExtensionsTr.Translate("The following lifecycle statuses are not available for data capture and have been removed : {0}.");
        /// <summary>
        /// The text ends with a CR LF line break, so any text appended after it starts on a new
        /// line. It has only two placeholders.
        /// </summary>
        public static readonly string CommonDCTFalse =
         ExtensionsTr.Translate("The following columns are not available for data capture and have been removed as they are no longer defined for the {0} {1}.\r\n");
        /// <summary>
        /// A complete sentence with no placeholders.
        /// </summary>
        public static readonly string LifeCycleEndDate =
         ExtensionsTr.Translate("Incorrect lifecycle definition. At least one lifecycle phase's start date and the lifecycle end date must be defined.");

        public static readonly string NoPrimaryLangData =
         ExtensionsTr.Translate("Please provide data for primary language.");
        /// <summary>
        /// Takes the property name as {0} and the class name as {1}; InvalidTypeInfoTable uses the
        /// same order.
        /// </summary>
        public static readonly string InvalidTypeInfo =
         ExtensionsTr.Translate("Property '{0}' has an invalid TypeInfo attribute for the class '{1}'.");
        public static readonly string InvalidTypeInfoTable =
        ExtensionsTr.Translate("The data capture template cannot be created because the TypeInfo attribute contains classes without a table. Property '{0}' has an invalid TypeInfo class '{1}'.");
        /// <summary>
        /// Takes two arguments, joined by a dot into a Class.Property form as {0}.{1}.
        /// </summary>
        public static readonly string InvalidTypeInfoProperty =
        ExtensionsTr.Translate("Selected class property '{0}.{1}' cannot be used for data capture templates as its type does not correspond to a table that can be queried. Please talk to your solution designer.");

        public static readonly string InvalidReportParams =
        ExtensionsTr.Translate("The selected report parameters are not defined.");

        /// <summary>
        /// Takes one argument placed inside quotes.
        /// </summary>
        public static readonly string ReportTimeOut =
       ExtensionsTr.Translate("Report execution time out \'{0}\'.");

        public static readonly string InvalidLevelId =
       ExtensionsTr.Translate("Level ID value does not conform to the parent-child relationship.");

        /// <summary>
        /// Shown when building the Excel workbook fails; it carries no detail about the failure.
        /// </summary>
        public static readonly string ExcelCreationFailed =
        ExtensionsTr.Translate("Failed to create MS Excel for the selected data capture template.");

        //InfomationFlow
        public static readonly string BusinessSupportStartDate =
        ExtensionsTr.Translate("The start date is earlier than the object's start date.");
        /// <summary>
        /// The date-consistency messages have no placeholders; each names which bound was crossed
        /// (earlier start or later end) and against which owner.
        /// </summary>
        public static readonly string BusinessSupportEndDate =
        ExtensionsTr.Translate("The end date is later than the object's end date.");
        public static readonly string InformationFlowFromStartDate =
        ExtensionsTr.Translate("The start date is earlier than the start date of the object defined as the 'From(Source) Owner'.");
        public static readonly string InformationFlowFromEndDate =
        ExtensionsTr.Translate("The end date is later than the end date of the object defined as the 'From(Source) Owner'.");
        public static readonly string InformationFlowToStartDate =
        ExtensionsTr.Translate("The start date is earlier than the start date of the object defined as the 'To(Target) Owner'.");
        public static readonly string InformationFlowToEndDate =
        ExtensionsTr.Translate("The end date is later than the end date of the object defined as the 'To(Target) Owner'.");
        /// <summary>
        /// The two owner-compatibility messages for the From and To sides.
        /// </summary>
        public static readonly string InformationFlowFromOwner =
        ExtensionsTr.Translate("The 'FromOwner' and 'From' attributes are not compatible.");
        public static readonly string InformationFlowToOwner =
        ExtensionsTr.Translate("The definition of the 'ToOwner' and 'To' attributes are not compatible.");
        /// <summary>
        /// A configuration message with no placeholders.
        /// </summary>
        public static readonly string EnableAsync =
        ExtensionsTr.Translate("Define the server alias and enable ADIF execution to run asynchronously.");

        /// <summary>
        /// From here on, most calls pass false as a second argument, unlike the one-argument calls
        /// above; what that flag changes is decided inside ExtensionsTr.Translate.
        /// NF_Import_DownloadCaption and NF_Import_Caption hold the same text.
        /// </summary>
        public static readonly string NF_Import_DownloadCaption =
        ExtensionsTr.Translate("Download Staus Report", false);
        /// <summary>
        /// The template name fills {0} in both the success and the failure message.
        /// </summary>
        public static readonly string NF_Import_Message =
        ExtensionsTr.Translate("Data Capture file for \'{0}\' imported successfully.", false);
        public static readonly string NF_ImportFailed_Message =
        ExtensionsTr.Translate("Data capture template '{0}' import execution failed.", false);
        public static readonly string NF_Import_Caption =
        ExtensionsTr.Translate("Download Staus Report", false);

        /// <summary>
        /// NF_Export_DownloadCaption and NF_Export_Caption hold the same text.
        /// </summary>
        public static readonly string NF_Export_DownloadCaption =
        ExtensionsTr.Translate("Download Excel File", false);
        /// <summary>
        /// The template name fills {0}.
        /// </summary>
        public static readonly string NF_Export_Message =
        ExtensionsTr.Translate("Data Capture file for \'{0}\'  successfully generated.", false);
        public static readonly string NF_ExportFailed_Message =
        ExtensionsTr.Translate("Data capture template '{0}' export execution failed.", false);
        public static readonly string NF_Export_Caption =
        ExtensionsTr.Translate("Download Excel File", false);

        /// <summary>
        /// Names BudgetOwner and CostType as references the report must include; the text itself
        /// does no checking.
        /// </summary>
        public static readonly string InvalidReport =
        ExtensionsTr.Translate("Select a valid report in the Export Record Provider field. The report must include references to BudgetOwner and CostType.", false);
        /// <summary>
        /// Takes the class as {0} and the property list as {1}.
        /// </summary>
        public static readonly string EnableDCTForClassAndProp =
        ExtensionsTr.Translate("Set the Enable Data Capture Templates attribute to True for the following properties of the class {0}: '{1}'", false);
        public static readonly string ProvideBucket =
        ExtensionsTr.Translate("Define the buckets to capture cost value.", false);

        public static readonly string ProvideProject =
        ExtensionsTr.Translate("Provide a valid report to capture Project cost.", false);
        
        /// <summary>
        /// {0} receives one object that is part of a cycle, not the whole cycle.
        /// </summary>
        public static readonly string CyclicRefValue =
        ExtensionsTr.Translate("The data in the Excel file provided comprises cyclic references. {0} is an object that is part of such a cycle.", false);

        /// <summary>
        /// Takes three arguments in order: user, template and error text. SimpleSqlError is the
        /// variant with no placeholders.
        /// </summary>
        public static readonly string SqlError =
        ExtensionsTr.Translate("An unexpected database error has occurred during your data upload. Please contact your system administrator. USER='{0}', DCT='{1}',Error='{2}'", false);
        public static readonly string SimpleSqlError =
        ExtensionsTr.Translate("An unexpected database error has occurred during your data upload. Please contact your system administrator", false);
        /// <summary>
        /// A shorter duplicate text than DuplicateRecords above; the two are separate fields with
        /// different wording.
        /// </summary>
        public static readonly string DuplicateExcelRecords =
         ExtensionsTr.Translate("Duplicate record.");
        public static readonly string ProvideRCL =
        ExtensionsTr.Translate("Provide Reference Class Column Label.", false);
        /// <summary>
        /// The file extension fills {0}; the rest of the text describes the allow-list and
        /// block-list rule.
        /// </summary>
        public static readonly string InvalidFileFormat =
        ExtensionsTr.Translate("File type not allowed: {0}. The file extension must be specified in the XML attribute WhiteList/ModuleWhiteList in the XML object FileExtensionLists.  If the WhiteList is not enabled, the file extension must not be specified in the XML attribute BlackList.");
    }

    /// <summary>
    /// Represents the Constants used in the Excel Sheet
    /// </summary>
    public class DCTExcelSheetConstants
    {
        /// <summary>
        /// Worksheet names in the generated workbook; a sheet is located only if its name matches
        /// exactly.
        /// </summary>
        public const string DCTSheetName = "Export";
        public const string HelpSheetName = "Help";
        /// <summary>
        /// Fixed identifiers stored with the workbook; changing one means files created before the
        /// change no longer carry the expected value.
        /// </summary>
        public const string RuntimeTemplateReference = "ALFA_RUNTIME_DCT";
        public const string DCTDRefSheetName = "DCTDReference";
        public const string BaseClassReference = "BaseClassReference";
        public const string DCTOriginalFileName = "DCTUploadFile";
    }

    /// <summary>
    /// Represents the Controll Names
    /// </summary>
    public class DCTControlNames
    {
        /// <summary>
        /// Control names; each value must equal the name of the control it finds, or the lookup
        /// misses.
        /// </summary>
        public const string cbPrimaryLanguage = "cbPrimaryLanguage";
        public const string ccbSuportedLanguage = "ccbSuportedLanguage";
        public const string cbProperty = "cbProperty";
        public const string cbRefClass = "cbRefClass";
        public const string cbClass = "cbClass";
        public const string efRefClassColLab = "efRefClassColLab";
        public const string efRefClassEditHint = "efRefClassEditHint";
        public const string cbFilterType = "cbFilterType";
        public const string ccbRefClassStereotype = "ccbRefClassStereotype";
        public const string cbRefClassFilter = "cbRefClassFilter";
        public const string clbOPeration = "clbOPeration";
        public const string cbAllowAdhocCreation = "cbAllowAdhocCreation";
        public const string cbClassFilter = "cbClassFilter";
        public const string cbSampleRecord = "cbSampleRecord";
        public const string htmlError = "htmlError";
        public const string ccbValidation = "ccbValidation";

        /// <summary>
        /// Customer indicator and role controls.
        /// </summary>
        public const string cbCustomerIndicator = "cbCustomerIndicator";
        public const string cbCustomerRole = "cbCustomerRole";

        /// <summary>
        /// Currency and monetary-code controls.
        /// </summary>
        public const string ccbCurrency = "ccbCurrency";
        public const string cbMonetaryCodeId = "cbMonetaryCodeId";

        /// <summary>
        /// Bucket report and range controls. The two PO/p cost keys here repeat the values of the
        /// same-named fields in DCTConstants.
        /// </summary>
        public const string bbBucketReport = "bbBucketReport";
        public const string eBucketStart = "eBucketStart";
        public const string eBucketEnd = "eBucketEnd";
        public const string pCostClassProperties = "pCostClassProperties";
        public const string POCost_ClassProperties = "POCost_ClassProperties";
        
        /// <summary>
        /// Export-side cost controls; cbExportMonetaryCodeId is a separate control from
        /// cbMonetaryCodeId above.
        /// </summary>
        public const string cbExportMonetaryCodeId = "cbExportMonetaryCodeId";
        public const string cbCostType = "cbCostType";
        public const string cbFiscalYear = "cbFiscalYear";
        public const string PresentationIdoc = "PresentationIdoc";
    }

    /// <summary>
    /// Represents Stereotype 
    /// </summary>
    public class DCTStereotype
    {
        /// <summary>
        /// Stereotype values. Cost and ProjectCost are the cases that GetSupportedTypeInfo in
        /// BudgetValue and CashoutValue recognise; Class and Reference fall to their default
        /// branch.
        /// </summary>
        public const string Class = "Class";
        public const string Reference = "Reference";
        public const string Cost = "Cost";
        public const string ProjectCost = "ProjectCost";
    }

    /// <summary>
    /// Represents the Class Filter Type
    /// </summary>
    public static class ClassFilterType
    {
        /// <summary>
        /// Filter keys, each paired with a translated caption below; code should compare against
        /// the key, not the caption.
        /// </summary>
        public const string Stereotype = "Stereotype";
        public const string Report = "Report";
        public const string All = "All";
        public const string LeafCostType = "LeafCostType";
        /// <summary>
        /// Captions translated once at type initialization, with false as the second argument.
        /// </summary>
        public static readonly string StereotypeCAP = ExtensionsTr.Translate("Stereotype", false);
        public static readonly string ReportCAP = ExtensionsTr.Translate("Report", false);
        public static readonly string AllCAP = ExtensionsTr.Translate("All", false);
        public static readonly string LeafCostTypeCAP = ExtensionsTr.Translate("Leaf-Level Cost Type", false);
    }

    /// <summary>
    /// Represents Type Information
    /// </summary>
    public class ClassFilterTypeInfo
    {
        /// <summary>
        /// Three of these values equal the keys in ClassFilterType, but LeafCostType here holds
        /// "Leaf-Level Cost Type", not "LeafCostType", so the two classes cannot be swapped for
        /// that filter.
        /// </summary>
        public const string Stereotype = "Stereotype";
        public const string Report = "Report";
        public const string All = "All";
        public const string LeafCostType = "Leaf-Level Cost Type";
    }

    /// <summary>
    /// Represents the Class BudgetValue
    /// </summary>
    public static class BudgetValue
    {
        /// <summary>
        /// The name of the class.
        /// </summary>
        public const string Name = "BudgetValue";

        /// <summary>
        /// The values the template's monetary type takes for the class: the cost type class its
        /// MonetaryType references.
        /// </summary>
        public static class Enums
        {
            /// <summary>
            /// The same value as CashoutValue.Enums.CostType.
            /// </summary>
            public const string CostType = "CostType";
        }

        /// <summary>
        /// Represents the value constant
        /// </summary>
        public const string Value = "Value";

        /// <summary>
        /// Represents owner constant
        /// </summary>
        public const string Owner = "Owner";

        /// <summary>
        /// Represents the MonetaryCodeId constant
        /// </summary>
        public const string MonetaryCodeId = "MonetaryCodeId";

        /// <summary>
        /// Represents current year
        /// </summary>
        public const string Year = "Year";
        
        /// <summary>
        /// Represents the Currency constant
        /// </summary>
        public const string Currency = "Currency";

        /// <summary>
        /// Represents the MonetaryType constant.
        /// </summary>
        public const string MonetaryType = "MonetaryType";

        /// <summary>
        /// Gets BudgetValue DCT properties.
        /// </summary>
        /// <returns>returns the properties</returns>
        public static List<string> GetDCTProperties()
        {
            // Builds a new list on each call, so a caller can change it without affecting other
            // callers. It holds six names in a fixed order; BudgetValue has Year where
            // CashoutValue has Date.
            return new List<string> { Value, Owner, MonetaryCodeId, Year, Currency, MonetaryType };
        }

        /// <summary>
        /// Gets BudgetValue DCT supported type information.
        /// </summary>
        /// <param name="dctStereotype">The selected stereotype</param>
        /// <returns>returns the supported type informations</returns>
        public static List<string> GetSupportedTypeInfo(string dctStereotype)
        {
            // The switch compares by ordinal, case-sensitive equality. For example, "Cost" returns
            // four class names, while "cost", "Class" or null all reach default and return null,
            // not an empty list, so callers must check for null.
            switch (dctStereotype)
            {
                case DCTStereotype.ProjectCost:
                    return new List<string> { "Project" };
                case DCTStereotype.Cost:
                    // Includes ServiceProduct, which the CashoutValue list for the same stereotype
                    // does not.
                    return new List<string> { "Application", "Deployment", "ICTObject", "ServiceProduct"};
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Represents the Class Cashout Value
    /// </summary>
    public static class CashoutValue
    {
        /// <summary>
        /// The name of the class.
        /// </summary>
        public const string Name = "CashoutValue";

        /// <summary>
        /// The values the template's monetary type takes for the class: the cost type class its
        /// MonetaryType references.
        /// </summary>
        public static class Enums
        {
            public const string CostType = "CostType";
        }

        /// <summary>
        /// Represents the value constant.
        /// </summary>
        public const string Value = "Value";

        /// <summary>
        /// Represents the owner constant.
        /// </summary>
        public const string Owner = "Owner";

        /// <summary>
        /// Represents the MonetaryCodeId constant.
        /// </summary>
        public const string MonetaryCodeId = "MonetaryCodeId";

        /// <summary>
        /// Represents the Date constant
        /// </summary>
        public const string Date = "Date";

        /// <summary>
        /// Represents the currency constant.
        /// </summary>
        public const string Currency = "Currency";

        /// <summary>
        /// Represents the MonetaryType constant
        /// </summary>
        public const string MonetaryType = "MonetaryType";

        /// <summary>
        /// Gets the CashoutValues DCT properties.
        /// </summary>
        /// <returns>returns the DCT properties</returns>
        public static List<string> GetDCTProperties()
        {
            // Returns a fresh six-element list each call; Date takes the place BudgetValue gives
            // to Year.
            return new List<string> { Value, Owner, MonetaryCodeId, Date, Currency, MonetaryType };
        }

        /// <summary>
        /// Gets CashoutValue DCT supported type informations.
        /// </summary>
        /// <param name="dctStereotype">The selected stereotype.</param>
        /// <returns>returns the supported type infromations</returns>
        public static List<string> GetSupportedTypeInfo(string dctStereotype)
        {
            // Uses the same matching rules as BudgetValue.GetSupportedTypeInfo: exact stereotype
            // text, with null returned for any other value, including null.
            switch (dctStereotype)
            {
                case DCTStereotype.ProjectCost:
                    return new List<string> { "Project" };
                case DCTStereotype.Cost:
                    // Three class names; unlike BudgetValue, ServiceProduct is absent.
                    return new List<string> { "Application", "Deployment", "ICTObject" };
                default:
                    return null;
            }
        }
    }
    
    /// <summary>
    /// Represents Report filter
    /// </summary>
    public static class CustomReport
    {
        /// <summary>
        /// Report filter captions, translated once when the class is first used.
        /// </summary>
        public static readonly string All =
          ExtensionsTr.Translate("All Records", false);
        public static readonly string None =
          ExtensionsTr.Translate("No Records", false);
    }

    /// <summary>
    /// Represents Type Information
    /// </summary>
    public class TypeInfo
    {
        /// <summary>
        /// Represents the constructor
        /// </summary>
        public TypeInfo()
        {
            // Each instance gets its own dictionary, filled with nineteen pairs. Dictionary.Add
            // throws ArgumentException on a repeated key, so adding an existing entry again makes
            // the constructor fail. Looking up a type with no entry through the indexer throws
            // KeyNotFoundException, while TryGetValue returns false.
            this.Map = new Dictionary<SupportedPropertyType, AlfaValueType>();
            // Each entry maps a SupportedPropertyType to the AlfaValueType member of the same
            // name.
            this.Map.Add(SupportedPropertyType.Boolean, AlfaValueType.Boolean);
            this.Map.Add(SupportedPropertyType.Date, AlfaValueType.Date);
            this.Map.Add(SupportedPropertyType.DateArray, AlfaValueType.DateArray);
            this.Map.Add(SupportedPropertyType.DateTime, AlfaValueType.DateTime);
            this.Map.Add(SupportedPropertyType.DateTimeArray, AlfaValueType.DateTimeArray);
            this.Map.Add(SupportedPropertyType.Integer, AlfaValueType.Integer);
            this.Map.Add(SupportedPropertyType.IntegerArray, AlfaValueType.IntegerArray);
            this.Map.Add(SupportedPropertyType.PropertySet, AlfaValueType.PropertySet);
            this.Map.Add(SupportedPropertyType.Real, AlfaValueType.Real);
            this.Map.Add(SupportedPropertyType.RealArray, AlfaValueType.RealArray);
            this.Map.Add(SupportedPropertyType.Reference, AlfaValueType.Reference);
            this.Map.Add(SupportedPropertyType.ReferenceArray, AlfaValueType.ReferenceArray);
            this.Map.Add(SupportedPropertyType.String, AlfaValueType.String);
            this.Map.Add(SupportedPropertyType.StringArray, AlfaValueType.StringArray);
            this.Map.Add(SupportedPropertyType.Text, AlfaValueType.Text);
            this.Map.Add(SupportedPropertyType.TimeArray, AlfaValueType.TimeArray);
            this.Map.Add(SupportedPropertyType.Url, AlfaValueType.Url);
            this.Map.Add(SupportedPropertyType.UrlArray, AlfaValueType.UrlArray);
            this.Map.Add(SupportedPropertyType.Email, AlfaValueType.Email);
        }

        /// <summary>
        /// Gets the map members
        /// </summary>
        public Dictionary<SupportedPropertyType, AlfaValueType> Map { get; set; }
    }

    /// <summary>
    /// Represents the DCT 
    /// </summary>
    public class DCTOperations
    {
        /// <summary>
        /// Represents the Create record operation
        /// </summary>
        public const string Create = "Create";

        /// <summary>
        /// Represents the Update record operation
        /// </summary>
        public const string Update = "Update";

        /// <summary>
        /// Represents the Delete record operation
        /// </summary>
        public const string Delete = "Delete";

        /// <summary>
        /// Represents the No change operation
        /// </summary>
        public const string NoChange = "No Change";
    }

    /// <summary>
    /// Represents the status report Scopes
    /// </summary>
    public class StatusReportScopes
    {
        /// <summary>
        /// Values contain spaces, so comparisons must use the exact text, including case and
        /// spacing.
        /// </summary>
        public const string DiscardedRecords = "Discarded Records";
        public const string TotalRecords = "Total Records";
        public const string ProcessedRecords = "Processed Records";
    }
     
    /// <summary>
    /// Represents the DCT Validations
    /// </summary>
    public class DCTValidations
    {
        /// <summary>
        /// The LevelId value is also used as a property name in GetDCTValidations, where the class
        /// is tested for a property called LevelID.
        /// </summary>
        public const string LevelId = "LevelID";
        public const string BSDate = "BSDate";
        public const string IFDate = "IFDate";

        /// <summary>
        /// Gets the DCT Validations
        /// </summary>
        /// <returns>retuns DCT validations</returns>
        public static List<string> GetDCTValidations()
        {
            // Returns a new list of the three validation keys in a fixed order, with no regard for
            // any class; the overload below filters them by class.
            return new List<string> { LevelId, BSDate, IFDate };
        }

        /// <summary>
        /// Gets the dctvalidations
        /// </summary>
        /// <param name="aCntx">The parameter aCntx</param>
        /// <param name="selectedClass">The selected class</param>
        /// <returns>returns the dctvalidations</returns>
        public static AlfaDataSet GetDCTValidations(IAlfaContext aCntx, string selectedClass)
        {
            // The class is looked up by name; three independent tests then decide which rows the
            // set gets.
            AlfaClass cls = aCntx.FindClassByName(selectedClass);
            // Whether a class counts as business-supported is decided by DCTUtility from the class
            // name alone.
            bool isBSClass = DCTUtility.IsBusinessSupportedClass(selectedClass);
            // A class is treated as leveled only if it has a property named exactly LevelID.
            bool isLeveledClass = cls.HasProperty(LevelId);
            // An exact, case-sensitive comparison; selectedClass must not be null here, or Equals
            // throws NullReferenceException.
            bool isIFclass = selectedClass.Equals("InformationFlow");

            // One string column named Name. If no test passes, the set keeps the column and has no
            // rows.
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);
            // Rows are added in a fixed order: LevelID, then BSDate, then IFDate. For example,
            // "InformationFlow" with no LevelID property, and rejected by
            // IsBusinessSupportedClass, yields the single row IFDate.
            if (isLeveledClass)
            {
                // The first cell pairs the validation key with caption text; ExtensionsTr
                // translates the caption, and its result then passes through Tr.TranslateMM.
                ds.AddEmptyRow()[0].Set(new AlfaStrValue(DCTValidations.LevelId, Tr.TranslateMM(ExtensionsTr.Translate("Level ID", true))));
            }
            if (isBSClass)
            {
                // The caption is the class caption, then a space, then the translated "Dates". The
                // IFDate row below builds the same caption, so a class that passes both tests
                // shows two rows with identical text that differ only in their keys.
                ds.AddEmptyRow()[0].Set(new AlfaStrValue(DCTValidations.BSDate, Tr.TranslateMM(cls.Caption) + " " + ExtensionsTr.Translate("Dates", true)));
            }
            if (isIFclass)
            {
                ds.AddEmptyRow()[0].Set(new AlfaStrValue(DCTValidations.IFDate, Tr.TranslateMM(cls.Caption) + " " + ExtensionsTr.Translate("Dates", true)));
            }
            // The caller receives between zero and three rows.
            return ds;
        }
    }

    /// <summary>
    /// Represents the Project Cost definition type
    /// </summary>
    public class ProjectCostDefType
    {
        /// <summary>
        /// Captions translated once at type initialization; GetDataSet passes them through
        /// ExtensionsTr.Tr again on each call.
        /// </summary>
        public static readonly string BusinessCaseCAP = ExtensionsTr.Translate("Business Case", false);
        public static readonly string CostAccrualCAP = ExtensionsTr.Translate("Cost Accrual", false);
        public static readonly string CashoutPlanningCAP = ExtensionsTr.Translate("Cashout Planning", false);

        /// <summary>
        /// The stored keys, which hold no spaces, while the captions above do.
        /// </summary>
        public const string BusinessCase = "BusinessCase";
        public const string CostAccrual = "CostAccrual";
        public const string CashoutPlanning = "CashoutPlanning";

        /// <summary>
        /// Builds a new single-column set on each call with exactly three rows: BusinessCase,
        /// CostAccrual, CashoutPlanning.
        /// </summary>
        public static AlfaDataSet GetDataSet()
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);
            // Set stores the key as the cell value, and the object it returns gets the caption as
            // its TranslatedDatum, so code compares on the key while the caption is what is shown.
            ds.AddEmptyRow()[0].Set(BusinessCase).TranslatedDatum = ExtensionsTr.Tr(BusinessCaseCAP);
            ds.AddEmptyRow()[0].Set(CostAccrual).TranslatedDatum = ExtensionsTr.Tr(CostAccrualCAP);
            ds.AddEmptyRow()[0].Set(CashoutPlanning).TranslatedDatum = ExtensionsTr.Tr(CashoutPlanningCAP);
            return ds;
        }

    }
}
