/*
 * Provides an editor assistant that builds an indicator import scheme, and an editor for a single
 * import entry. The assistant copies the scheme, keeps its entries in a dictionary keyed by
 * synthetic negative references, and lists, creates and deletes entries there. It passes the entry
 * being edited to the entry editor through the view Globals under CurrentEntryKey. On a confirmed
 * exit it rebuilds the copied scheme into one database import set and saves it. GetAttributes
 * defines the attribute mappings for each indicator class. The entry editor uses it to refresh the
 * attribute grid when the class changes and writes the edited values back on exit.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System.Linq;
using QuanoLix.Utilities;


namespace ITPlanSolution
{
    /// <summary>
    /// Edits the list of import entries of a scheme copy. Nothing reaches the real scheme until
    /// OnExitView runs with a positive result.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class ADIF_IndicatorsAssistant : ADIF_AssistantHandlerBase
    {
        public ADIF_IndicatorsAssistant() : base() { }

        /// <summary>
        /// The Globals key that hands the current entry from this assistant to
        /// ADIF_IndicatorsEntryEditor.OnEnterView.
        /// </summary>
        public const string CurrentEntryKey = "CurrentEntry";
        
        /// <summary>
        /// Holds the working entries. Each key is also the reference of the grid row, so actions
        /// arriving with anInfo.Reference can find their entry here.
        /// </summary>
        private Dictionary<AlfaReference, ADIF_ImportEntry> entryDict = new Dictionary<AlfaReference, ADIF_ImportEntry>();

        /// <summary>
        /// Counter behind GetNextReference. Clear resets it, so references start again at -1.
        /// </summary>
        private int instId = 0;
        /// <summary>
        /// Class id of "CntxDummy", used as the class part of every synthetic reference.
        /// </summary>
        private int classId = 0;

        /// <summary>
        /// Returns a fresh error state, so nothing is checked before the assistant starts.
        /// </summary>
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            ErrorState retState = new ErrorState();
            return retState;
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            Init(aView);
            // classId is read before CreateDictionary so that the references it creates carry the
            // dummy class id. CreateSchemeCopy must come first because the dictionary is filled
            // from copyScheme.
            classId = Cntx.GetClassId("CntxDummy");
            CreateSchemeCopy();
            CreateDictionary();
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")] 
        public virtual void OnGetEntries(AlfaPresentationDataSet anObject) 
        {
            try
            {
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Name");
                ds.AddColumn("ClassName");
                ds.AddColumn("Comments");

                // Adds one row per dictionary entry. The row reference is the dictionary key,
                // which lets delete and edit map back to the entry.
                foreach (AlfaReference aRef in entryDict.Keys) {
                    ADIF_ImportEntry anEntry = entryDict[aRef];

                    var row = ds.AddEmptyRow();
                    row.Reference = aRef;

                    ds.SetValue(row, "Name", anEntry.Name);
                    ds.SetValue(row, "Comments", anEntry.Comments);
                    ds.SetValue(row, "ClassName", anEntry.ClassName);
                }

                // Rows are sorted by Name, and by ClassName among rows with equal names.
                ds.SortColumns.Add("Name");
                ds.SortColumns.Add("ClassName");
                ds.Sort();

                anObject.DataSet = ds;
            }
            catch (Exception exc) 
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The entry is removed only from the dictionary. Because OnExitView rebuilds the
                // scheme's entries from this dictionary, the removal takes effect on a confirmed
                // exit.
                if (entryDict.TryGetValue(anInfo.Reference, out ADIF_ImportEntry anEntry))
                {
                    entryDict.Remove(anInfo.Reference);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For CreateEntry, OnExecuteAction supplies the entry instead. For any other
                // action the existing entry is handed to the editor. An unknown reference leaves
                // Globals as it was.
                if (anInfo.Name != "CreateEntry")
                {
                    if (entryDict.TryGetValue(anInfo.Reference, out ADIF_ImportEntry anEntry))
                    {
                        anObject.Globals[CurrentEntryKey] = anEntry;
                    }
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new entry gets a fresh negative reference and a temporary CntxDummy instance
                // so the framework has something to edit. It enters the dictionary only in
                // OnAfterEdit.
                if (anInfo.Name == "CreateEntry")
                {
                    ADIF_ImportEntry anEntry = CreateDefaultEntry();

                    AlfaReference aRef = GetNextReference();
                    anInfo.Instance = GetInstance(aRef);
                    anInfo.ClassName = anInfo.Instance.Class.Name;

                    anObject.Globals[CurrentEntryKey] = anEntry;
                    anInfo.NextOperation = ButtonOperation.Refresh;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                if (anInfo.Name == "CreateEntry")
                {
                    // A cancelled editor (bRes false) discards the new entry. A duplicate key
                    // makes Add throw, and the error is reported through ErrorState.
                    if (bRes)
                    {
                        ADIF_ImportEntry anEntry = (anObject.Globals[CurrentEntryKey] as ADIF_ImportEntry);
                        entryDict.Add(anInfo.Reference, anEntry);
                    }
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Cancelling leaves copyScheme unapplied and unsaved.
            if (bRes == false)
            {
                return;
            }

            copyScheme.AssemblyName = "ITPlan";
            copyScheme.AssemblyClass = "ITPlanSolution.ADIF_Indicators";

            // After this step OnInterceptProcess is the only method on the scheme.
            copyScheme.Methods.Clear();
            AlfaMethod method = new AlfaMethod();
            method.Name = "OnInterceptProcess";
            method.Type = "OnInterceptProcess";
            copyScheme.Methods.Add(method);

            if (copyScheme is ADIF_ImportScheme)
            {
                (copyScheme as ADIF_ImportScheme).DropTempTables = true;
            }

            // Every previous import set is replaced by a single database set holding all current
            // entries.
            copyScheme.Items.Clear();
            ADIF_ImportSet importSet = new ADIF_DatabaseImportSet(copyScheme as ADIF_ImportScheme);
            importSet.Name = "Database Indicators";
            copyScheme.Items.Add(importSet);

            // Entries are added in name order. An entry without a temp table name gets a new one,
            // so each entry added here has one.
            foreach (var tuple in GetSortedList())
            {
                ADIF_ImportEntry anEntry = tuple.Item2;
                if (anEntry.TempDBTable.IsEmptyOrNull())
                {
                    anEntry.TempDBTable = GetTempTableName();
                }
                importSet.Entries.Add(anEntry);
            }

            // The copy is applied to the scheme first and then saved.
            ApplyChangesFromCopy();
            SaveChanges();
        }

        private void CreateDictionary()        
        {
            // When the copy is not an import scheme, the dictionary is neither cleared nor filled.
            if (copyScheme is ADIF_ImportScheme) 
            {
                ADIF_ImportScheme importScheme = copyScheme as ADIF_ImportScheme;

                Clear();
                foreach (ADIF_ImportEntry importEntry in importScheme.GetAllEntries())
                {
                    AlfaReference aRef = GetNextReference();
                    entryDict.Add(aRef, importEntry);
                }
            }
        }

        private void Clear()
        {
            instId = 0;
            entryDict.Clear();
        }

        private AlfaReference GetNextReference()
        {
            // The counter is decremented before use, so the first reference after Clear is
            // (classId, -1), then (classId, -2), and so on.
            instId--;
            AlfaReference aRef = new AlfaReference(classId, instId);
            return aRef;
        }

        private AlfaInstance GetInstance(AlfaReference aRef)
        {
            // An existing instance is reused. Otherwise a temporary CntxDummy instance is created
            // with the same instance id.
            AlfaInstance instance = Cntx.GetInstance(aRef);
            if (instance == null)
            {
                instance = Cntx.CreateTmpInstance("CntxDummy", aRef.InstanceId);
            }
            return instance;
        }

        private List<Tuple<AlfaReference, ADIF_ImportEntry>> GetSortedList()
        {
            List<Tuple<AlfaReference, ADIF_ImportEntry>> sortedList = new List<Tuple<AlfaReference, ADIF_ImportEntry>>();
            foreach (AlfaReference aRef in entryDict.Keys)
            {
                ADIF_ImportEntry anEntry = entryDict[aRef];
                sortedList.Add(new Tuple<AlfaReference, ADIF_ImportEntry>(aRef, anEntry));
            }

            // The order depends on Name alone. The references are kept only to stay paired with
            // their entries.
            sortedList.Sort((Tuple<AlfaReference, ADIF_ImportEntry> s1, Tuple<AlfaReference, ADIF_ImportEntry> s2) =>
            {
                return s1.Item2.Name.CompareTo(s2.Item2.Name);
            });

            return sortedList;
        }

        private ADIF_ImportEntry CreateDefaultEntry()
        {
            // New entries start as the base "Indicator" class, with its attribute set and their
            // own temp table.
            ADIF_ImportEntry anEntry = new ADIF_ImportEntry(copyScheme as ADIF_ImportScheme);
            anEntry.Name = "Indicator";
            anEntry.ClassName = "Indicator";
            anEntry.TempDBTable = GetTempTableName();

            anEntry.Attributes.AddRange(GetAttributes(anEntry.ClassName));
            return anEntry;
        }

        private string GetTempTableName()
        {
            string guid = AlfaGuid.New(30);
            // The name is TMP_ followed by the string returned by AlfaGuid.New(30).
            string guidName = $"TMP_{guid}";
            return guidName;
        }

        /// <summary>
        /// By default an attribute is not a key, is mandatory and has size 32.
        /// </summary>
        private static ADIF_Attribute CreateAttribute(string anImportColumn, string aDBColumn, string aPropertyName,
            ADIF_DataType aType, bool bKey = false, bool bMandatory = true, int aSize = 32)
        {
            return new ADIF_Attribute
            {
                PropertyName = aPropertyName,
                DBColumn = aDBColumn,
                Column = anImportColumn,
                DataType = aType,
                IsKey = bKey,
                Size = aSize,
                Mandatory = bMandatory
            };
        }

        /// <summary>
        /// Returns a new attribute array for the class name. Each variant starts from a fresh call
        /// for "Indicator" and adds to it. An unknown class name yields an empty array.
        /// </summary>
        public static ADIF_AttributeArray GetAttributes(string aClassName)
        {
            ADIF_AttributeArray attrs = new ADIF_AttributeArray();
            switch(aClassName) 
            {
                case "Indicator":
                    attrs.Add(CreateAttribute("INDREF", "INDREF", "IndicatorType", ADIF_DataType.Reference, true));
                    attrs.Add(CreateAttribute("EVREF", "EVREF", "EvaluationType", ADIF_DataType.Reference, true));
                    attrs.Add(CreateAttribute("OBJREF", "OBJREF", "Object", ADIF_DataType.Reference, true));
                    attrs.Add(CreateAttribute("INDVAL", "INDVAL", "Value", ADIF_DataType.Integer, false));
                    attrs.Add(CreateAttribute("COMMENTS", "COMMENTS", "Comments", ADIF_DataType.String, false));
                    // Mandatory attributes with an empty import column are hidden from the editor
                    // grid, so the user never maps SEMVAL, UPDATETIME or NAME.
                    attrs.Add(CreateAttribute("", "SEMVAL", "SemanticValue", ADIF_DataType.Text, false, true, 128));
                    attrs.Add(CreateAttribute("", "UPDATETIME", "UpdateTime", ADIF_DataType.DateTime, false));
                    attrs.Add(CreateAttribute("", "NAME", "Name", ADIF_DataType.Text, false, true, 64));

                    // For the base class, Aspect has no import column and is not mandatory, so it
                    // stays visible in the grid and can be mapped by hand.
                    attrs.Add(CreateAttribute("", "ASPECTREF", "Aspect", ADIF_DataType.Reference, true, false));
                    break;

                case "CapabilityIndicator":
                    // The nested call returns its own array, so changing Aspect here (column
                    // ASPECTREF, mandatory) does not affect other results.
                    attrs = GetAttributes("Indicator");
                    ADIF_Attribute anAttr = attrs.FindByProperty("Aspect");
                    anAttr.Column = anAttr.DBColumn;
                    anAttr.Mandatory = true;

                    attrs.Add(CreateAttribute("MAPREF", "MAPREF", "Map", ADIF_DataType.Reference, true));
                    attrs.Add(CreateAttribute("EVALUATORREF", "EVALUATORREF", "Evaluator", ADIF_DataType.Reference, true));
                    attrs.Add(CreateAttribute("INDFLAG", "INDFLAG", "Flag", ADIF_DataType.Color, true));
                    attrs.Add(CreateAttribute("MAIN", "MAIN", "Main", ADIF_DataType.Boolean, false));
                    break;

                case "AspectIndicator":
                    attrs = GetAttributes("Indicator");
                    ADIF_Attribute ind = attrs.FindByProperty("Aspect");
                    ind.Column = ind.DBColumn;
                    ind.Mandatory = true;
                    break;

                case "ComplianceIndicator":
                    attrs = GetAttributes("Indicator");
                    ADIF_Attribute anAspAttr = attrs.FindByProperty("Aspect");
                    anAspAttr.Column = anAspAttr.DBColumn;
                    anAspAttr.Mandatory = true;

                    attrs.Add(CreateAttribute("VALIDITYDATE", "VALIDITYDATE", "ValidityDate", ADIF_DataType.Date, false));
                    attrs.Add(CreateAttribute("DOMAINREF", "DOMAINREF", "Domain", ADIF_DataType.Reference, true));
                    attrs.Add(CreateAttribute("WEAKNESS", "WEAKNESS", "Weakness", ADIF_DataType.String, false));
                    attrs.Add(CreateAttribute("PROBABILITY", "PROBABILITY", "Probability", ADIF_DataType.Color, false));
                    attrs.Add(CreateAttribute("DAMAGEPOTENTIAL", "DAMAGEPOTENTIAL", "DamagePotential", ADIF_DataType.Color, false));
                    attrs.Add(CreateAttribute("TARGETCOMPLETIONDATE", "TARGETCOMPLETIONDATE", "TargetCompletionDate", ADIF_DataType.Date, false));
                    attrs.Add(CreateAttribute("RESPONSIBILITY", "RESPONSIBILITY", "Responsibility", ADIF_DataType.Reference, false));
                    break;

                // The project and service-level variants keep Aspect optional and unmapped, as in
                // the base class.
                case "ProjectIndicator":
                    attrs = GetAttributes("Indicator");
                    attrs.Add(CreateAttribute("TARGETVALUE", "TARGETVALUE", "TargetValue", ADIF_DataType.Integer, false));
                    attrs.Add(CreateAttribute("CURRENTVALUE", "CURRENTVALUE", "CurrentValue", ADIF_DataType.Integer, false));
		            attrs.Add(CreateAttribute("LAST_UPDATE_USER", "LAST_UPDATE_USER", "LAST_UPDATE_USER", ADIF_DataType.Text, false));
                    break;

                case "ServiceLevelIndicator":
                    attrs = GetAttributes("Indicator");
                    break;
            }
                       
            return attrs;
        }
    }

    [AlfaClass("EditorHandler")]
    public class ADIF_IndicatorsEntryEditor : AlfaExecutable
    {
        /// <summary>
        /// Editor state: the entry from Globals, a working attribute list, and the grid dataset
        /// whose row tags point into that list.
        /// </summary>
        private ADIF_ImportEntry entry = null;
        private ADIF_AttributeArray currAttrs = null;
        private AlfaDataSet dsAttrs = null;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Without an entry in Globals, every field stays null, the grid stays empty and
            // OnExitView changes nothing.
            entry = aView.Globals[ADIF_IndicatorsAssistant.CurrentEntryKey] as ADIF_ImportEntry;
            if (entry != null)
            {
                aView.PutCntxValue("edtName", new AlfaStrValue(entry.Name));
                aView.PutCntxValue("cmbClassName", new AlfaStrValue(entry.ClassName));
                aView.PutCntxValue("txtComments", new AlfaTextValue(entry.Comments));

                // Only the first DataUpload command is shown and edited.
                ADIF_SqlCommandArray importCommands = entry.SqlCommands.GetByType("DataUpload");
                if (importCommands.Count > 0)
                {
                    aView.PutCntxValue("txtQuery", new AlfaTextValue(importCommands[0].Text));
                }

                // Attributes are collected in a separate array, so changing the class adds and
                // removes items here without touching entry.Attributes before OnExitView.
                currAttrs = new ADIF_AttributeArray();
                currAttrs.AddRange(entry.Attributes);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetClassNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The current combo value is preselected in the class list.
                AlfaStrArray ar = AlfaStrArray.FromCommaString("Indicator,CapabilityIndicator,AspectIndicator,ComplianceIndicator,ProjectIndicator");
                AlfaDataSet ds = Cntx.CreateStringDataSet(ar, false, false, false);

                string className = aView.GetCntxStrValue("cmbClassName");
                ds.Select(className, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception exc) {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetAttributsDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (currAttrs == null)
                {
                    return;
                }

                string aClassName = anObject.View.GetCntxStrValue("cmbClassName");
                // The attribute list is merged with the set for the class now chosen each time the
                // grid is rebuilt.
                UpdateAttributeList(aClassName);
                
                dsAttrs = Cntx.CreateDataSet();
                dsAttrs.AddColumn("Property");
                dsAttrs.AddColumn("ImportColumn");
                int colIndex = dsAttrs.GetColIndex("ImportColumn");

                foreach (ADIF_Attribute anAttr in currAttrs)
                {
                    // Hides mandatory attributes that have no import column. For "Indicator",
                    // Aspect is shown empty because it is optional. For "AspectIndicator", it is
                    // shown with ASPECTREF.
                    if (anAttr.Column.IsEmptyOrNull() && anAttr.Mandatory)
                    {
                        continue;
                    }

                    var row = dsAttrs.AddEmptyRow();
                    // The tag links each row back to its attribute, so OnExitView can write the
                    // edited column into it.
                    row.Tag = anAttr;

                    dsAttrs.SetValue(row, "Property", anAttr.PropertyName);
                    dsAttrs.SetValue(row, "ImportColumn", anAttr.Column);
                    row.CreateCellInfo(colIndex, false);
                    row.IsSelectable = false;
                }

                dsAttrs.Info = new AlfaDataSetInfo();
                dsAttrs.Info.CreateColInfo("Class Property", 0);
                dsAttrs.Info.CreateColInfo("Import Column", 1);
                
                anObject.DataSet = dsAttrs;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
            {
                return;
            }

            // All four values are read even when no entry exists. They are applied only if one
            // does.
            string entryName = aView.GetCntxStrValue("edtName");
            string entryClassName = aView.GetCntxStrValue("cmbClassName");
            string entryComments = aView.GetCntxStrValue("txtComments");
            string entryQuery = aView.GetCntxStrValue("txtQuery");

            if (entry != null)
            {
                entry.Name = entryName;
                entry.ClassName = entryClassName;
                entry.Comments = entryComments;
                ADIF_SqlCommandArray importCommands = entry.SqlCommands.GetByType("DataUpload");
                ADIF_SqlCommand aCommand = null;
                // The first DataUpload command is updated in place. If there is none, a DML
                // command of that type is created and added to the entry.
                if (importCommands.Count > 0)
                {
                    aCommand = importCommands[0];
                }
                else
                {
                    aCommand = new ADIF_SqlCommand();
                    aCommand.CommandType = ADIF_SqlCommandType.DMLStatement;
                    aCommand.Type = "DataUpload";
                    aCommand.Name = "Upload Data Query";
                    entry.SqlCommands.Add(aCommand);
                }
                
                aCommand.Text = entryQuery;

                // dsAttrs is null if the grid was never loaded, and then the entry's attributes
                // stay as they were.
                if (dsAttrs != null)
                {
                    // Only visible rows are written back. Hidden attributes keep the column they
                    // already had.
                    for (int i = 0; i < dsAttrs.Count; i++)
                    {
                        string column = dsAttrs.GetString(i, "ImportColumn");
                        (dsAttrs[i].Tag as ADIF_Attribute).Column = column;
                    }

                    // The entry's attributes are replaced by the whole working list, hidden
                    // attributes included.
                    entry.Attributes.Clear();
                    entry.Attributes.AddRange(currAttrs);
                }
            }
        }

        /// <summary>
        /// Brings currAttrs in line with the class's attribute set while keeping the user's
        /// mappings where possible. Example: switching from Indicator to AspectIndicator, the new
        /// Aspect is mandatory with column ASPECTREF while the old one had no column, so it is
        /// replaced. Switching back, the new Aspect is optional, so the existing ASPECTREF mapping
        /// stays.
        /// </summary>
        private void UpdateAttributeList(string aClassName)
        {
            if (entry == null)
            {
                return;
            }

            // A fresh set is fetched on every call, so attributes added from it are never shared
            // with another call.
            ADIF_AttributeArray newAttrs = ADIF_IndicatorsAssistant.GetAttributes(aClassName);

            // Remove attributes that are not included in a new attributes set
            for(int i = currAttrs.Count - 1; i >= 0; i--)
            {
                if(newAttrs.FindByProperty(currAttrs[i].PropertyName) == null)
                {
                    currAttrs.RemoveAt(i);
                }
            }
            
            // Replace attributes in current attributes set
            foreach(ADIF_Attribute anAttr in newAttrs)
            {
                ADIF_Attribute existingAttr = currAttrs.FindByProperty(anAttr.PropertyName);
                if (existingAttr == null)
                {
                    currAttrs.Add(anAttr);
                }
                else
                {
                    // Existing optional attributes are always kept, which preserves columns the
                    // user entered.
                    if (anAttr.Mandatory) 
                    {
                        if((existingAttr.Column.IsEmptyOrNull() && !anAttr.Column.IsEmptyOrNull()) || 
                            (!existingAttr.Column.IsEmptyOrNull() && anAttr.Column.IsEmptyOrNull()))
                        {
                            // A mandatory attribute is replaced only when exactly one of the two
                            // versions has an import column. When both have one or neither does,
                            // the existing attribute stays.
                            currAttrs[currAttrs.IndexOf(existingAttr)] = anAttr;
                        }
                    }
                }
            }
        }
    }         

}
