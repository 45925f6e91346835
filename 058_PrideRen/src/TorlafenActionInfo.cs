/*
 * Defines the data passed along when a UI action runs: an exception that carries only a message, a
 * drop descriptor for drag-and-drop targets, and the main action info. The action info carries the
 * operation, target object, view, parameters, results and rescan options between the caller and
 * the code that executes the action. It can be filled from a button, copied from another action
 * info, or built from a name and an operation. Its Reference, RefBlock and Instance setters keep
 * the target reference and the instance consistent, so assigning one clears or updates the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix ;
using AlfaCore ;

namespace PrideRen
{
  //=====================================================================================
  public class ActionEnableException: System.Exception
  {
    /// <summary>
    /// Passes the message straight to System.Exception and adds no state.
    /// </summary>
    public ActionEnableException ( string aMsg): base( aMsg){}
  }

  #region TorlafenActionDropInfo class
  //====================================================================
  public class AlfaActionDropInfo
  {
    /// <summary>
    /// Row, column and item index start at -1 until the position constructor or a setter supplies a
    /// value.
    /// </summary>
    private int iRow = -1;
    private int iCol = -1;
    private int itemIndex = -1;
    private bool bCopy;
    private AlfaReference reference = AlfaReference.Empty;

    /// <summary>
    /// Holds the id of a row that should be moved into another row.
    /// </summary>
    public int RowIDToMove { get; set; } = -1;
    /// <summary>
    /// Holds the row id to insert after / before into after / before
    /// if dropped somewhere within a Control Diagram.
    /// </summary>
    public int RowIDToInsertAfter { get; set; } = -1;

    public bool IsDroppedInside { get; set; } = false;

    /// <summary>
    /// Copies every field of the given drop info, including the row ids and the inside flag, so the
    /// copy starts in the same state.
    /// </summary>
    public AlfaActionDropInfo ( AlfaActionDropInfo anInfo)
    {
      iRow = anInfo.iRow;
      iCol = anInfo.iCol;
      itemIndex = anInfo.itemIndex;
      bCopy = anInfo.bCopy;
      reference = anInfo.reference;
      this.RowIDToMove = anInfo.RowIDToMove;
      this.RowIDToInsertAfter = anInfo.RowIDToInsertAfter;
      this.IsDroppedInside = anInfo.IsDroppedInside;
    }

    /// <summary>
    /// Leaves Reference empty, RowIDToMove and RowIDToInsertAfter at -1, and IsDroppedInside false.
    /// </summary>
    public AlfaActionDropInfo ( int aRow, int aCol, int anIndex, bool aCopy)
    {
      iRow = aRow;
      iCol = aCol;
      itemIndex = anIndex;
      bCopy = aCopy;
    }

    public int Row
    {
      get { return iRow; }
      set { iRow = value; }
    }
    public int Column
    {
      get { return iCol; }
      set { iCol = value; }
    }
    public int ItemIndex
    {
      get { return itemIndex; }
      set { itemIndex = value; }
    }
    public bool Copy
    {
      get { return bCopy; }
      set { bCopy = value; }
    }
    public AlfaReference Reference
    {
      get { return reference; }
      set { reference = value; }
    }
  }
  #endregion

  //====================================================================
  public class AlfaActionInfo
  {
    /// <summary>
    /// A combination of AreaToRescanType flags; the default asks for the whole content area.
    /// </summary>
    public AreaToRescanType AreaToRescan { get; set; } = AreaToRescanType.WholeContentArea;
    public AlfaRefArray RescanIndicatorsForObjects { get; set; } = new AlfaRefArray();
    private string name = "";
    private string className = "";
    private ButtonOperation operation;
    private ButtonOperation nextOperation;
    private string view = "";
    private string viewCaption = "";
    private string parameters = "";
    private AlfaReference reference = AlfaReference.Empty;
    private AlfaButton button;
    private int iRow = -1;
    private int iCol = -1;
    private int itemIndex = -1;
    private string itemImage = "";
    private object tag;
    private string message = "";
    private object argument;
    private AlfaInstance instance;
    private AppViewMode viewMode;
    private bool bShowSelector;
    private bool bAfterEdit;
    private bool bShowConfirmation;
    private bool bPostNavigation;
    private AlfaSelectorInfo selectorInfo = new AlfaSelectorInfo();
    private string resultFile = "";
    /// <summary>
    /// The copy constructor fills this with Set, element by element, while the single ResultFile
    /// string is assigned directly.
    /// </summary>
    public AlfaStrArray ResultFiles { get; set; } = new AlfaStrArray();
    private bool bSaveSettings;
    private AlfaRefArray refBlock = new AlfaRefArray();
    private AlfaRefImageArray refImageBlock = new AlfaRefImageArray();
    private string javaScript = "";
    private string jsResult = "";
    private string exportString = "";
    private AlfaWorkflowInfo wfInfo;
    private AlfaLocalVars localVars = new AlfaLocalVars();
    /// <summary>
    /// Rescanning after execution is on by default; the button constructor and SetButton overwrite
    /// it from the button.
    /// </summary>
    private bool bRescanAfterExecution = true;
    public bool DisableInteraction { get; set; }
    private bool bRescanGUIAfterExecution;
    private AlfaNameValueCollection values;
    private AlfaDataSet dataSet;
    /// <summary>
    /// Int32.MinValue is the initial value until a caller sets a lead language.
    /// </summary>
    private int leadLanguage = Int32.MinValue;
    internal AlfaViewDef ViewDef;

    public bool ExecuteOnAfterEdit { get; set; } = true;

    /// <summary>
    /// Holds forced result that should be returned instead of directly executinn instance-method.
    /// This is a use-case for UML-Wizards.
    /// </summary>
    public object ForcedResult { get; set; } = null;

    /// <summary>
    /// Holds additional row ids in a DataSource that get to be changed to a change to 'Changed' in a 'ValuesChanged'
    /// Event after having executed an instance-Method and this actioninfo as a called parameter.
    /// </summary>
    public System.Collections.Generic.ICollection<int> AdditionalRowIdsToApplyTo { get; set; }
    public bool RescanIndicators { get; set; }
    /// <summary>
    /// The before-edit step runs by default; it is exposed through ExecuteOnBeforeEdit.
    /// </summary>
    private bool bOnBeforeEdit = true;
    public AlfaReference SelectedBookmark { get; set; } = null;

    public AlfaActionInfo ()
    {
    }

    public AlfaActionInfo ( string aName, ButtonOperation anOperation)
    {
      operation = anOperation;
      name = aName;
    }

    /// <summary>
    /// Takes name, class, operation, parameters, view mode, view, script and rescan setting from
    /// the button.
    /// </summary>
    public AlfaActionInfo ( AlfaButton aBtn)
    {
      button = aBtn;
      name = aBtn.Name;
      className = aBtn.ClassName;
      operation = aBtn.Operation;
      parameters = aBtn.Parameters;
      viewMode = aBtn.ViewMode;
      view = aBtn.View;
      javaScript = aBtn.JavaScript;
      bAfterEdit = aBtn.EditAfterCreate;
      // Editing after create is switched off whenever the button names no view, whatever the
      // button's own setting says.
      if (view == "")
        bAfterEdit = false;

      bRescanAfterExecution = aBtn.RescanAfterExecution;
    }

    /// <summary>
    /// Loads the same button settings as the button constructor but keeps EditAfterCreate even when
    /// View is empty, and leaves the reference, row and all other state untouched.
    /// </summary>
    public void SetButton ( AlfaButton aBtn)
    {
      button = aBtn;
      name = aBtn.Name;
      className = aBtn.ClassName;
      operation = aBtn.Operation;
      parameters = aBtn.Parameters;
      viewMode = aBtn.ViewMode;
      view = aBtn.View;
      javaScript = aBtn.JavaScript;
      bAfterEdit = aBtn.EditAfterCreate;

      bRescanAfterExecution = aBtn.RescanAfterExecution;
    }

    /// <summary>
    /// ResultFiles, RefBlock, RefImageBlock and LocalVars are filled into this object's own
    /// containers with Set, while the button, instance, selector info, values and data set are
    /// assigned directly. Fields not assigned here, such as NextOperation, AfterEdit, ShowSelector,
    /// ShowConfirmation, EnableAction and AreaToRescan, keep this object's defaults.
    /// </summary>
    public AlfaActionInfo ( AlfaActionInfo anInfo)
    {
      name = anInfo.Name;
      className = anInfo.className;
      operation = anInfo.operation;
      view = anInfo.view;
      viewCaption = anInfo.viewCaption;
      parameters = anInfo.parameters;
      reference = anInfo.reference;
      button = anInfo.button;
      iRow = anInfo.iRow;
      iCol = anInfo.iCol;
      itemIndex = anInfo.itemIndex;
      itemImage = anInfo.itemImage;
      tag = anInfo.tag;
      message = anInfo.message;
      argument = anInfo.argument;
      instance = anInfo.instance;
      viewMode = anInfo.viewMode;
      selectorInfo = anInfo.selectorInfo;
      resultFile = anInfo.resultFile;
      ResultFiles.Set( anInfo.ResultFiles);
      bSaveSettings = anInfo.bSaveSettings;
      refBlock.Set( anInfo.refBlock);
      refImageBlock.Set( anInfo.refImageBlock);
      javaScript = anInfo.javaScript;
      jsResult = anInfo.jsResult;
      exportString = anInfo.exportString;
      bPostNavigation = anInfo.bPostNavigation;
      if ( anInfo.wfInfo != null)
      {
        // The workflow info is rebuilt with its copy constructor when present and otherwise stays
        // null.
        this.wfInfo = new AlfaWorkflowInfo( anInfo.wfInfo);
      }
      this.localVars.Set( anInfo.localVars);
      this.bRescanAfterExecution = anInfo.bRescanAfterExecution;
      this.bRescanGUIAfterExecution = anInfo.RescanGUIAfterExecution;
      this.values = anInfo.values;
      this.dataSet = anInfo.dataSet;
      this.leadLanguage = anInfo.leadLanguage;
      this.bOnBeforeEdit = anInfo.bOnBeforeEdit;
      this.ExecuteOnAfterEdit = anInfo.ExecuteOnAfterEdit;
      this.ForcedResult = anInfo.ForcedResult;
    }

    /// <summary>
    /// Holds additional ModuleFileExt from M-Models, this is needed to ackonwlede a correct instance-creation of an instance-method that calls an instance method of another instance of the same class
    /// respecting M-Models
    /// </summary>
    public string ModuleFileExt { get; set; }

    public AlfaNameValueCollection Values {
      get { return values; }
      set { values = value; }
    }

    public int LeadLanguage {
      get { return leadLanguage; }
      set { leadLanguage = value; }
    }

    public AlfaDataSet DataSet {
      get { return dataSet; }
      set { dataSet = value; }
    }

    public AlfaWorkflowInfo WorkflowInfo
    {
      get { return wfInfo; }
      set { wfInfo= value; }
    }

    public string ClassName {
      get { return className; }
      set { className= value; }
    }

    public AlfaButton Button
    {
      get{ return button;}
      set{ button = value;}
    }

    public string JavaScript
    {
      get{ return javaScript;}
      set{ javaScript = value;}
    }

    public string ExportString
    {
      get{ return exportString;}
      set{ exportString = value;}
    }

    public string JavaScriptResult
    {
      get{ return jsResult;}
      set{ jsResult = value;}
    }

    bool bEnableAction;
    public bool EnableAction
    {
      get{ return bEnableAction;}
      set{ bEnableAction = value;}
    }

    public bool RescanAfterExecution
    {
      get{ return bRescanAfterExecution;}
      set{ bRescanAfterExecution = value;}
    }

    public bool RescanGUIAfterExecution
    {
      get { return bRescanGUIAfterExecution; }
      set { bRescanGUIAfterExecution = value; }
    }

    public bool ShowConfirmation
    {
      get{ return bShowConfirmation;}
      set{ bShowConfirmation = value;}
    }

    public bool ShowSelector
    {
      get{ return bShowSelector;}
      set{ bShowSelector = value;}
    }

    public bool AfterEdit
    {
      get{ return bAfterEdit;}
      set{ bAfterEdit = value;}
    }

    public AppViewMode ViewMode
    {
      get{ return viewMode;}
      set{ viewMode = value;}
    }

    public AlfaSelectorInfo SelectorInfo
    {
      get{ return selectorInfo;}
      set{ selectorInfo = value;}
    }

    public bool PostNavigation
    {
      get{ return bPostNavigation;}
      set{ bPostNavigation = value;}
    }

    public string Name 
    {
      get{ return name;}
      set{ name = value;}
    }

    /// <summary>
    /// bInFileSystem defaults to true when a caller gives only the target name and the path.
    /// </summary>
    public record ResultFileInformation(string TargetName, string PhysicalFilePath, bool bInFileSystem = true);

    public ResultFileInformation ResultFileInfo { get; set; } = null;

    public string ResultFile 
    {
      get{ return resultFile;}
      set{ resultFile = value;}
    }

    public object Argument 
    {
      get{ return argument;}
      set{ argument = value;}
    }

    /// <summary>
    /// Read-only here; after construction only SetOperation and SetButton change the operation.
    /// </summary>
    public ButtonOperation Operation 
    {
      get{ return operation;}
    }

    public void SetOperation( ButtonOperation anOper)
    {
      operation = anOper;
    }

    public ButtonOperation NextOperation
    {
      get { return nextOperation; }
      set { nextOperation = value; }
    }

    public string View 
    {
      get{ return view;}
      set{ view = value;}
    }

    public string ViewCaption
    {
      get { return viewCaption; }
      set { viewCaption = value; }
    }

    public string Parameters 
    {
      get{ return parameters;}
      set{ parameters = value;}
    }

    public AlfaReference Reference 
    {
      get{ return reference;}
      set
      {
        reference = value;
        // Drops the cached instance so it cannot disagree with the new reference.
        instance = null;
      }
    }

    public AlfaRefArray RefBlock
    {
      get { return refBlock; }
      set
      {
        // Copies the values into the existing array rather than keeping the caller's array, then
        // clears the single reference and the instance. The getter returns that same array, so
        // edits made through it change this action info directly.
        refBlock.Set( value);
        this.reference = AlfaReference.Empty;
        instance = null;
      }
    }

    public AlfaRefImageArray RefImageBlock
    {
      get { return refImageBlock; }
      set { refImageBlock = value; }
    }

    public object Tag
    {
      get{ return tag;}
      set{ tag = value;}
    }

    /// <summary>Override to use the edit after create of the button</summary>
    /// <remarks>You will use this only for mass methods, and only called from a button</remarks>
    public bool EditAfterCreate => this.button == null || this.button.EditAfterCreate;

    public int Row 
    {
      get{ return iRow;}
      set{ iRow = value;}
    }

    public int Column 
    {
      get{ return iCol;}
      set{ iCol = value;}
    }

    public int ItemIndex
    {
      get{ return itemIndex;}
      set{ itemIndex = value;}
    }

    public string ItemImage
    {
      get { return itemImage; }
      set { itemImage = value; }
    }

    public string Message
    {
      get{ return message;}
      set{ message = value;}
    }

    /// <summary>
    /// Keeps Reference in step with the instance: null gives TorlafenReference.Empty, otherwise the
    /// instance's own reference.
    /// </summary>
    public AlfaInstance Instance
    {
      get { return instance; }
      set
      {
        // Setting the instance also updates Reference, while setting Reference clears the
        // instance, so the later of the two setters decides the state.
        instance = value;
        if (instance == null)
          reference = AlfaReference.Empty;
        else
          reference = instance.Reference;
      }
    }

    public bool SaveSettings
    {
      get{ return bSaveSettings;}
      set{ bSaveSettings = value;}
    }

    /// <summary>
    /// Only a getter is exposed; callers change the variables through the returned object.
    /// </summary>
    public AlfaLocalVars LocalVars
    {
      get { return localVars; }
    }

    public bool IsWizardOperation
    {
      // Only the three wizard operations count here; Edit does not.
      get { return operation == ButtonOperation.WizardCreate
        || operation == ButtonOperation.WizardEdit || operation == ButtonOperation.WizardCreateAsCopy;
      }
    }

    /// <summary>
    /// Both Edit and WizardEdit count as an edit step.
    /// </summary>
    public bool IsNextOperationEdit()
    {
      if(nextOperation == ButtonOperation.Edit ||
          nextOperation == ButtonOperation.WizardEdit)
        return true;

      return false;
    }

    public bool ExecuteOnBeforeEdit { get => this.bOnBeforeEdit; set => this.bOnBeforeEdit = value; }

    /// <summary>
    /// Example: "Order" with stereotype "Draft" gives "Order:Draft"; with a null or empty
    /// stereotype it gives "Order".
    /// </summary>
    public static string  CreateClassNameString(string aClassName, string aStereotypeName)
    {
      return aClassName + (!string.IsNullOrEmpty(aStereotypeName) ? ":" + aStereotypeName : "");
    }

    public ClassOperation ClassOperation
    {
      // The as cast yields null when the button's Tag is not a ClassOperation, and null is also
      // returned when there is no button.
      get { return (button != null) ? button.Tag as ClassOperation : null; }
    }

    public AlfaClass ClassOperationOwner
    {
      // Null when there is no button or its Tag1 is not a TorlafenClass.
      get { return (button != null) ? button.Tag1 as AlfaClass : null; }
    }


    /// <summary>
    /// The values are distinct powers of two, so areas combine with bitwise OR; for example
    /// CurrentContentItem | NavigationMenu is 6.
    /// </summary>
    [Flags]
    public enum AreaToRescanType
    {
      WholeContentArea = 1,

      CurrentContentItem = 2,

      NavigationMenu = 4,

      GlobalInformationArea = 8,
    }

    public ClassOperationEndInfo ClassOperationEndInfo { get; set; }

    /// <summary>
    /// Only code inside this assembly can set it, but any caller can read it.
    /// </summary>
    public string MessageCaption { get; internal set; }
  }

}
