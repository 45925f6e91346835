/*
 * Declares the design-time metadata for an ADIF import scheme. Each attributed field or method
 * supplies a caption and the member name it stands for, plus grid settings such as group, editor
 * type and how the member behaves in the expand view. The descriptor refers to this type by its
 * assembly-qualified string. The member names here are the ones its ChangeMember,
 * collection-editor and dropdown overrides test, so renaming one on either side breaks the match.
 */
using QuanoLix;
using AlfaCore;

namespace ZendeLin;

[AlfaClass("AlfaDesignTemplate")]
public class ADIF_ImportSchemeTemplate
{
    /// <summary>
    /// The descriptor passes each new Name through CheckName and refuses a name that another scheme
    /// in the same array already has.
    /// </summary>
    [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool Name;

    [AlfaDMember("Caption", "Caption", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly, Group = "Formatting")]
    public string caption;

    [AlfaDMember("Description", "Description", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor)]
    public string description;

    [AlfaDMember("Commit After Run", "CommitAfterRun", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bCommitAfterRun;

    [AlfaDMember("Drop Temporary Tables", "DropTempTables", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bDropTempTables;

    /// <summary>
    /// The descriptor keeps this and AutoRun from both becoming true through the grid: whichever is
    /// set second is refused.
    /// </summary>
    [AlfaDMember("Import File Required", "ImportDataRequired", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bImportDataRequired;

    [AlfaDMember("Debug Heart Beat", "DebugHeartBeat", EditInExpand = ExpandEditModes.ReadOnly)]
    public int bDebugHeartBeat;

    [AlfaDMember("Sender Email", "SenderMail", EditInExpand = ExpandEditModes.ReadOnly)]
    public string senderMail;

    [AlfaDMember("Recipient Email", "RecipientMail", EditInExpand = ExpandEditModes.ReadOnly)]
    public string recipientMail;

    /// <summary>
    /// Shown only while ParamBackwardCompatibilityMode is on; the descriptor applies this at
    /// construction and on each change of that mode.
    /// </summary>
    [AlfaDMember("Arguments Table Name", "ArgTableName", EditInExpand = ExpandEditModes.ReadOnly)]
    public string argTableName;

    [AlfaDMember("Debug Arguments", "DebugArguments", EditInExpand = ExpandEditModes.ReadOnly)]
    public string debugArgs;

    /// <summary>
    /// Changing this also shows or hides Auto-Run Dependencies, and turning it on fails while
    /// Import File Required is set.
    /// </summary>
    [AlfaDMember("Auto-Run", "AutoRun", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bAutoRun;

    /// <summary>
    /// Edited as a list of scheme names; the offered candidates are other auto-run import schemes
    /// that do not already depend on this one.
    /// </summary>
    [AlfaDMember("Auto-Run Dependencies", "AutoRunDependencies", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, EditInExpand = ExpandEditModes.ReadOnly)]
    public AlfaStrArray bAutoRunDependencies;

    [AlfaDMember("Block Processing", "BlockProcessing", Group = "Advanced Settings", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bBlockProcessing;

    [AlfaDMember("Execute Data Quality Rules", "ExecuteDataQuality", Group = "Advanced Settings", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bExecuteDataQuality;

    [AlfaDMember("Applicable for REST API", "ApplicableForApi", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bApplyApi;

    [AlfaDMember("Estimated Execution Time", "EstimatedExecutionTime", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]
    public int iEstimatedExecutionTime;

    /// <summary>
    /// Hidden unless the expand manager's IsDeveloper flag is set when the descriptor is built.
    /// </summary>
    [AlfaDMember("Drop Log Table", "DropLogTable", Description = "For internal use only.", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bDropLogTable;

    [AlfaDMember("File Post-Action", "FilePostAction", EditInExpand = ExpandEditModes.ReadOnly)]
    public ADIF_FilePostAction filePostAction;

    /// <summary>
    /// HasConverter pairs with the descriptor's value list, built from the groups in use across all
    /// schemes.
    /// </summary>
    [AlfaDMember("Group", "Group", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
    public string group;

    /// <summary>
    /// Not directly editable; the descriptor copies the entries into a list for the collection
    /// editor and back into an ADIF_IBaseArray, keeping their order.
    /// </summary>
    [AlfaDMember("Items", "Items", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Defines an ordered list of items.")]
    public ADIF_IBaseArray items;

    /// <summary>
    /// Handled like Items, but the result is rebuilt as an ADIF_WorkflowEntryArray.
    /// </summary>
    [AlfaDMember("Workflows", "Workflows", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Defines an ordered list of workflows.")]
    public ADIF_WorkflowEntryArray workflows;

    [AlfaDMember("Open Database Transaction", "Transactional", ShowInExpand = false, Description = "")]
    public bool bOpenDbTA;

    [AlfaDMember("Visibility", "Visibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
    public Visibility visibility;

    [AlfaDMember("Accessibility", "Accessibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
    public AlfaAccessibility accessibility;

    [AlfaDMember("Execution Instructions", "ExecutionInstructions", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, ShowInExpand = false, Description = "Updated based on creating entries from data connection.")]
    public string executionInstructions;

    /// <summary>
    /// The dropdown lists assistants of the AdifImport category; once assistant entries exist, the
    /// descriptor refuses any change.
    /// </summary>
    [AlfaDMember("Assistant", "Assistant", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "For internal use only.")]
    public string Assistant;

    /// <summary>
    /// The descriptor's GetAssemblyName and GetAssemblyClass read these two values back from the
    /// scheme.
    /// </summary>
    [AlfaDMember("Assembly", "AssemblyName", IsEditable = true, ShowInExpand = false)]
    public string assembly;

    /// <summary>
    /// CodeClassType names ADIF_ImportHandler, the same class the method attributes below refer to.
    /// </summary>
    [AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = true, ShowInExpand = false, CodeClassType = "ADIF_ImportHandler")]
    public string assemblyClass;

    /// <summary>
    /// Changing this shows or hides Arguments Table Name.
    /// </summary>
    [AlfaDMember("Parameters Backward Compatibility Mode", "ParamBackwardCompatibilityMode", EditInExpand = ExpandEditModes.ReadOnly, Description = "", Group = "Advanced Settings")]
    public bool bParamBackwardCompatibilityMode;

    /// <summary>
    /// Dropdown of use-case categories, sorted, with a blank first entry.
    /// </summary>
    [AlfaDMember("Category", "Category", Group = "Common", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "For internal use only.")]
    public string category;

    [AlfaDMember("XSL Transformation", "Xslt", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor)]
    public string xslt;

    [AlfaDMember("Priority", "Priority", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, Group = "Execution Policy", Description = "")]
    public int pripority;

    [AlfaDMember("Exclusive Database Access", "ExclusiveDbAccess", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, Group = "Execution Policy", Description = "")]
    public bool exclusiveDbAccess;

    /// <summary>
    /// Its DesignTemplate is another assembly-qualified template name, in the same form the
    /// descriptor passes for this class.
    /// </summary>
    [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen", Description = "For Briritor only. This information should not be edited.")]
    public int techInfo;

    [AlfaDMethod("ADIF_ImportHandler", "OnInit", "Methods")]
    [AlfaDMember("Briritor User Interface Behavior", "AlfaUIBehaviour", EditInExpand = ExpandEditModes.ReadOnly)]
    public string alfaUIBehaviour;

    /// <summary>
    /// The retry settings share one group; neither the delay nor the count is range-checked in the
    /// shown code.
    /// </summary>
    [AlfaDMember("Enable Retry", "EnableRetry", EditInExpand = ExpandEditModes.ReadOnly, Group = "Retry Configuration")]
    public bool bEnableRetry;

    [AlfaDMember("Retry Delay", "RetryDelay", EditInExpand = ExpandEditModes.ReadOnly, Group = "Retry Configuration")]
    public int iRetryDelay;

    [AlfaDMember("Number of Retries", "NumRetries", EditInExpand = ExpandEditModes.ReadOnly, Group = "Retry Configuration", Description = "Number of times to retry the ADIF import execution appart from the initial intent.")]
    public int numRetries;

    /// <summary>
    /// Only the attributes, naming ADIF_ImportHandler and the Methods group, carry information; the
    /// bodies are empty.
    /// </summary>
    [AlfaDMethod("ADIF_ImportHandler", "OnInit", "Methods")]
    public void OnInit()
    { }

    [AlfaDMethod("ADIF_ImportHandler", "OnInterceptProcess", "Methods")]
    public void OnInterceptProcess()
    { }
}
