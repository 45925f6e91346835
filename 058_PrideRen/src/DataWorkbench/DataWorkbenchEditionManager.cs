/*
 * Turns an edited cell of a data workbench grid into changes in the model. SaveCellNewValue
 * resolves the row's class from the row tag through a per-instance cache, maps the column to a
 * visible query property and dispatches on its type to a generic attribute, property, indicator or
 * role saver. Each saver wraps its writes in a transaction that it opens and ends itself, unless
 * bulk-editor mode hands transaction control to the caller. Wizard-step mode sends property edits
 * straight to the model source instead of through a transaction. After a non-bulk save, the row's
 * data quality information is recomputed when a rule could be affected.
 */
using QuanoLix;
using QuanoLix.Logging;
using AlfaCore;
using AlfaCore.ClassModel;
using AlfaCore.DataActionRules;
using AlfaCore.DataQualityRules;
using AlfaCore.DataWorkbench;
using PrideRen.InplaceEditing;
using PrideRen.Model;
using MibeNor.Factories;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MibeNor.Model.Configuration.DataSetConfiguration;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.DataWorkbench
{
  public partial class DataWorkbenchEditionManager
    {

        /// <summary>
        /// Class taken from the workbench at construction; it may be null, in which case PropPrefix
        /// falls back to an empty prefix.
        /// </summary>
        private readonly AlfaClass aClass;
        /// <summary>
        /// Cache of parsed class name, stereotype name and resolved class, keyed by the full class
        /// name string that rows and columns carry; filled only by GetClassFromFullClassName.
        /// </summary>
        private readonly ConcurrentDictionary<string, ClassStereotypeParts> dwbClasses = new();
        private RoleTypeMap _roleTypeMap = null;
        private IAlfaContext Cntx;
        private AlfaDataWorkbench _dataWorkbench;
        /// <summary>
        /// When true, every saver starts and ends its own transaction. The IsBulkEditor setter
        /// keeps it as the inverse of bIsBulkEditor, so in bulk mode writes join whatever
        /// transaction the caller has open.
        /// </summary>
        private bool bOpenTransaction = true;
        private bool bIsBulkEditor = false;

        public AlfaReleaseStatusManager mngr;

        private ConcurrentDictionary<string, System.Drawing.Color> stateColorsHash = new();
        private ConcurrentDictionary<string, AlfaReleaseStatusDef> statusDefHash = new();
        private ConcurrentDictionary<string, string[]> stereotypesHash = new();
        private ConcurrentDictionary<AlfaIconType, AlfaDataSet> iconsHash = new();

        private ConcurrentDictionary<string, Lazy<AlfaDataSet>> enumsHash = new();
        private ConcurrentDictionary<string, Lazy<RangeQueryDefinitionForClassProperty>> rangeQueryDefinitionsHash = new();
        private ConcurrentDictionary<string, Lazy<string[]>> selectableClassNamesHash = new();
        private ConcurrentDictionary<string, AlfaClassSettings> csHash = new();
        private Lazy<EvaluationManager> _evaluationManager;
        private ConcurrentDictionary<string, Lazy<DeferredRangeHashRecord>> deferredRangesHash = new();
        private Lazy<AlfaDataSet> _objectStateNamesDsLazy;
        private ConcurrentDictionary<AlfaReference, string> _classStereoTypeHash = new();
        private ConcurrentDictionary<AlfaReference, string> _imagePropertiesHash = new();
        private readonly Dictionary<string, AlfaDataSet> _rangeQueriesByProperty = new();
        private readonly Dictionary<string, Dictionary<AlfaReference, AlfaDataSet>> _instanceDependentRangeQueriesByProperty = new();
        private readonly ConcurrentDictionary<int, Lazy<List<string>>> _columnHeadersRanges = new();
        private GenericInlineEditHelper genericInlineEditHelper;
        /// <summary>
        /// Per-instance access rights; while it is null, GetInstanceRightsFromHash reports no
        /// answer at all instead of None.
        /// </summary>
        private Dictionary<AlfaReference, AccessRights> dtInstanceRightsValue;
        private ValueFieldFactoryHelper _valueFieldHelper;

        private const string IndicatorClassName = "Indicator";
        private const string RoleClassName      = "Role";

        public bool IsBulkEditor 
        {
            // Setting bulk mode also switches off per-save transactions. In SaveCellNewValue it
            // suppresses the data quality refresh, and the flag is passed down to the inline edit
            // helper.
            set 
            {
                bIsBulkEditor = value;
                bOpenTransaction = !bIsBulkEditor;
            }
            get => bIsBulkEditor;
        }

        private readonly PropertyRangeHelper _propertyRangeHelper;
        private readonly ILogger _performanceLogger;
        private const LogLevel DEBUG_LOG_LEVEL = LogLevel.Debug;
        private bool _debugLogEnabled;

        /// <summary>
        /// When set, SaveCellNewPropertValue neither starts nor ends a transaction; it collects the
        /// changed instance and writes it with UpdateInstancesDirect instead.
        /// </summary>
        public bool IsWizardStep { get; set; }

        /// <summary>
        /// The evaluation manager is built on first access, not in the constructor.
        /// </summary>
        public EvaluationManager EvManager => _evaluationManager.Value;

        public AlfaClass Class => aClass;

        // do not use parallel processing in some scenarios
        private bool _disableParallel;
        public bool DisableParallel
        {
            get => _disableParallel;
            set => _disableParallel = value;
        }

        /// <summary>
        /// Records the stereotype names of the workbench class under its name and initialises the
        /// release status manager from the model source. It also resolves the helpers from the
        /// model source's service provider. The object-states dataset and the evaluation manager
        /// stay lazy until first use. The parallel-processing switch starts from the configured
        /// default dataset options.
        /// </summary>
        public DataWorkbenchEditionManager(IAlfaContext cntx, AlfaDataWorkbench dataWorkbench)
        {
            Cntx = cntx;
            _dataWorkbench = dataWorkbench;
            aClass = _dataWorkbench.GetClass();
            string[] vsStereotypes = aClass != null && aClass.HasStereotypes
                    ? aClass.Stereotypes.Cast<AlfaStereotype>().Select(st => st.Name).ToArray() : Array.Empty<string>();
            if (aClass != null)
            {
                stereotypesHash[aClass.Name] = vsStereotypes;
            }
            mngr = new();
            mngr.Init(Cntx.ModelSource);

            var modelSource = Cntx.ModelSource;
            var sp = Cntx.ModelSource.ServiceProvider;

            this.genericInlineEditHelper = sp.GetRequiredService<GenericInlineEditHelper>();
            _valueFieldHelper = sp.GetRequiredService<ValueFieldFactoryHelper>();
            _objectStateNamesDsLazy = new(() =>
                _valueFieldHelper.CreateObjectStatesDataSet());
            _propertyRangeHelper = sp.GetRequiredService<PropertyRangeHelper>();
            _performanceLogger = sp.GetRequiredService<IBriritorLoggerFactory>().CreateLogger<DataWorkbenchEditionManager>(LogSubjects.Performance);
            _debugLogEnabled = _performanceLogger.IsEnabled(DEBUG_LOG_LEVEL);
            _evaluationManager = new(() =>
                new EvaluationManager(this.Cntx));
            var tableOptions =
                sp.GetRequiredService<IOptions<MibeNor.Model.Configuration.BriritorRuntimeOptions>>().Value.DefaultDataSetConfiguration;
            _disableParallel = tableOptions.DisableParallelProcessingRows;
        }

        /// <summary>
        /// Three outcomes: null when no rights table is loaded or the reference is empty (unknown);
        /// the stored rights when present; AccessRights.None when a table exists but has no entry
        /// for the reference.
        /// </summary>
        private AccessRights? GetInstanceRightsFromHash(AlfaReference rf)
        {
            if (dtInstanceRightsValue == null || AlfaReference.IsNullOrEmpty(rf))
            {
                return null;
            }
            if (dtInstanceRightsValue.TryGetValue(rf, out var instRights))
            {
                return instRights;
            }
            return AccessRights.None;
        }

        /// <summary>
        /// Builds the "ClassName." prefix used to spot alias-qualified column names. With no
        /// argument it uses the workbench class, or "" when there is none. With an argument, only
        /// the class part returned by ParseClassName is kept, so the stereotype never appears in
        /// the prefix.
        /// </summary>
        private string PropPrefix(string fullClassName = "")
        {
            if (string.IsNullOrEmpty(fullClassName))
            {
                if (aClass != null)
                {
                    return aClass.Name + ".";
                }
            }
            else
            {
                var classNameandStereotype = AlfaClass.ParseClassName(fullClassName);
                return classNameandStereotype.ClassName + ".";
            }
            return ""; ;
        } 
        /// <summary>
        /// Returns (class, full name, class name, stereotype name). An empty argument falls back to
        /// the workbench definition's class name. The class is null when the model has no class of
        /// that name.
        /// </summary>
        public (AlfaClass, string, string, string) GetClassFromFullClassName(string fullClassName)
        {
            AlfaClass aClass = null;
            string sClassName = "";
            string sStereotypeName = "";

            var fullClassNameOriginal = _dataWorkbench.Def.ClassName;

            if (string.IsNullOrEmpty(fullClassName))
            {
                fullClassName = _dataWorkbench.Def.ClassName;
            }

            // A cache hit returns the stored parts without parsing again or searching the model.
            if (dwbClasses.TryGetValue(fullClassName, out ClassStereotypeParts cst))
            {
                return (cst.Class, cst.FullClassName, cst.ClassName, cst.StereotypeName);
            }

            if (string.IsNullOrEmpty(fullClassName))
            {
                return (null, "", "", "");
            }

            var classNameandStereotype = AlfaClass.ParseClassName(fullClassName);
            sClassName = classNameandStereotype.ClassName;
            sStereotypeName = classNameandStereotype.StereotypeName;

            aClass = Cntx.ModelSource.FindClassByName(sClassName);

            // The entry is stored even when the class lookup returned null, so a repeated miss
            // does not repeat FindClassByName.
            dwbClasses[fullClassName] = new()
            {
                ClassName = sClassName,
                StereotypeName = sStereotypeName,
                FullClassName = fullClassName,
                Class = aClass,
            };
            return (aClass, fullClassName, sClassName, sStereotypeName);
        }

        /// <summary>
        /// A string row tag names the class of that particular row, which lets rows of different
        /// classes share one grid. Any other tag becomes "", and GetClassFromFullClassName then
        /// uses the workbench's own class.
        /// </summary>
        private (AlfaClass, string, string, string) GetCurrentClassFromRowTag(AlfaDataSetRow aRow)
        {
            string rowTag = "";
            if (aRow.Tag is string str)
            {
                rowTag = str;
            }
            var c_p_s = GetClassFromFullClassName(rowTag);
            return (c_p_s.Item1, c_p_s.Item2, c_p_s.Item3, c_p_s.Item4);
        }

        /// <summary>
        /// Returns the class name, property name and row reference needed to trigger data actions
        /// for a cell. It uses the same guards as SaveCellNewValue, and the row's tag class must
        /// have exactly the same id as the class in the row reference. Any failed guard yields an
        /// empty triple.
        /// </summary>
        public (string, string, AlfaReference) GetTriggerDataActionsData(AlfaDataSet ds, AlfaDataSetRow aRow, int iCol)            
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return (string.Empty, string.Empty, AlfaReference.Empty);
            }
            AlfaReference rowRef = aRow.Reference;
            var currentRow_class_param_ster = GetCurrentClassFromRowTag(aRow);

            var qp = GetQueryProperty(ds, iCol, currentRow_class_param_ster.Item2);
            if (qp == null || AlfaReference.IsNullOrEmpty(rowRef) || currentRow_class_param_ster.Item1 == null ||
                currentRow_class_param_ster.Item1.Id != rowRef.ClassId)
                return (string.Empty, string.Empty, AlfaReference.Empty);

            // Only plain property columns yield data; any other column type, or a property name
            // that the class does not know, returns the empty triple.
            switch (qp.Type)
            {
                case "Property":
                    AlfaProperty aProp = currentRow_class_param_ster.Item1.GlobalProperties.Find(qp.Name);
                    if (aProp != null)
                    {
                        string propName = aProp.Name;
                        string classNameOrParameterName = currentRow_class_param_ster.Item1.Name;
                        AlfaReference instId = aRow.Reference;
                        return (classNameOrParameterName, propName, instId);
                    }
                    break;
            }
            return (string.Empty, string.Empty, AlfaReference.Empty);

        }//GetTriggerDataActionsData

        /// <summary>
        /// Returns the updated instance only on the "Property" path; the generic attribute,
        /// indicator and role paths, as well as every early exit, return null.
        /// </summary>
        public AlfaInstance SaveCellNewValue(AlfaDataSet ds, AlfaValue newValue, AlfaDataSetRow aRow, int iCol)
        {
            AlfaInstance inst = null;
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return inst;
            }
            AlfaReference rowRef = aRow.Reference;
            var currentRow_class_param_ster = GetCurrentClassFromRowTag(aRow);

            var qp = GetQueryProperty(ds, iCol, currentRow_class_param_ster.Item2);
            if (qp == null || AlfaReference.IsNullOrEmpty(rowRef) || currentRow_class_param_ster.Item1 == null ||
                currentRow_class_param_ster.Item1.Id != rowRef.ClassId)
                return inst;

            string changedPropertyName = "";
            // True means the quality refresh is filtered by the changed property name. Generic
            // attribute, indicator and role edits set it to false, so they always trigger a
            // recheck.
            bool bOnlyProperties = true;
            switch (qp.Type)
            {
                case "GenericAttribute":
                    SaveCellNewGenericAttributeValue(ds, qp, newValue, aRow, iCol, currentRow_class_param_ster.Item2);
                    bOnlyProperties = false;
                    break;

                case "Property":
                    AlfaProperty aProp = currentRow_class_param_ster.Item1.GlobalProperties.Find(qp.Name);
                    if (aProp != null)
                    {
                        inst = SaveCellNewPropertValue(currentRow_class_param_ster.Item1, aProp, newValue, aRow.Reference);
                        changedPropertyName = aProp.Name;
                    }
                    break;

                case IndicatorClassName:
                    SaveCellNewIndicatorValue(currentRow_class_param_ster.Item1, ds, qp, newValue, aRow, iCol);
                    bOnlyProperties = false;
                    break;

                case "RoleType":
                    // Role columns get the row's full class name as well as its resolved class.
                    SaveCellNewRoleValue(currentRow_class_param_ster.Item2, currentRow_class_param_ster.Item1, ds, qp, newValue, aRow, iCol);
                    bOnlyProperties = false;
                    break;
            }

            // Bulk editing skips the per-cell quality recheck.
            if (!bIsBulkEditor)
            {
                var changedProp = new List<string>();
                changedProp.Add(changedPropertyName);
                RefreshDataQualityInfo(aRow, bOnlyProperties, changedProp);
            }

            return inst;

        }//SaveCellNewValue

        /// <summary>
        /// Recomputes violated data quality rules for the row's instance. This happens only when
        /// the instance's class has a database table, derives from "Artifact" and has applicable
        /// rules. Any exception is logged at debug level and swallowed, so a failed refresh never
        /// fails the save that called it.
        /// </summary>
        private void RefreshDataQualityInfo(AlfaDataSetRow aRow, bool bOnlyProperties, List<string> changedProperties)
        {
            try
            {
                if (AlfaReference.IsNullOrEmpty(aRow.Reference))
                {
                    return;
                }

                var aClass = Cntx.ModelSource.FindClassById(aRow.Reference.ClassId);
                if(aClass == null)
                {
                    return;
                }
                if(string.IsNullOrEmpty(aClass.DBTableName))
                {
                    return;
                }
                if(!aClass.HasParent("Artifact"))
                {
                    return;
                }
                List<DataQualityRule> rules = DataQualityRulesConfiguration.GetApplicableRules(Cntx.ModelSource, aClass.Name);
                if (rules == null || rules.Count == 0)
                {
                    return;
                }

                // In property-only mode the recheck runs only when at least one rule lists a
                // changed property among its target properties; otherwise the row keeps its
                // previous quality info.
                if (bOnlyProperties)
                {
                    bool bFounded = false;
                    for (int i = 0; i < rules.Count; i++)
                    {
                        for (int j = 0; j < changedProperties.Count; j++)
                        {
                            // TargetProperties is a CRLF-separated list; for example
                            // "Name\r\nStatus" with a changed property "Status" sets bFounded and
                            // ends both loops.
                            var arr = new AlfaStrArray(rules[i].TargetProperties, "\r\n");
                            if (arr != null && arr.Contains(changedProperties[j]))
                            {
                                bFounded = true;
                                break;
                            }
                        }
                        if (bFounded)
                        {
                            break;
                        }
                    }
                    if (bFounded == false)
                    {
                        return;
                    }
                }

                var violatedRules = Cntx.ModelSource.DataQualityManager.GetViolatedDataQualityRules(aRow.Reference);
                aRow.DataQualityInfo = violatedRules;
            }
            catch(Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
            }

        }//RefreshDataQualityInfo

        /// <summary>
        /// Looks up the column in the visible columns of the current perspective for the given
        /// class. When the column name carries an alias, the lookup matches alias and name
        /// together, so same-named properties of different aliases are not confused.
        /// </summary>
        public AlfaQueryProperty GetQueryProperty(AlfaDataSet ds, int iCol, string fullClassName = "")
        {
            AlfaQueryProperty qp = null;
            var  queryPropNamePair = GetQueryPropertyName(ds, iCol, fullClassName);
            string sClassAlias = queryPropNamePair.Item1;
            string sName = queryPropNamePair.Item2;
            var vqp = _dataWorkbench.GetVisibleColumnsByCurrentPerspective(fullClassName);
            if (!string.IsNullOrEmpty(sClassAlias))
            {
                qp = vqp.FindByClassAliasAndName(sClassAlias, sName);
            }
            else
            {
                qp = vqp.FindByName(sName);
            }
            return qp;
        }

        /// <summary>
        /// Splits a column name into alias and property name. With prefix "Person.", "Person.Name"
        /// gives ("Person", "Name"). "TmpGA1.Color" gives ("TmpGA1", "Color"). A name that matches
        /// neither rule is returned whole with an empty alias.
        /// </summary>
        private (string, string) GetQueryPropertyName(AlfaDataSet ds, int iCol, string fullClassName = "")
        {
            var sColName = ds.Columns[iCol];
            string sClassAlias = "";
            if (sColName.StartsWith(PropPrefix(fullClassName)) ||
                (sColName.StartsWith("TmpGA") && sColName.Contains('.')))
            {
                // Only the first dot separates: "Person.Address.City" becomes alias "Person" and
                // name "Address.City", because Substring skips the alias plus one character.
                sClassAlias = sColName.Split('.')[0];
                sColName = sColName.Substring(sClassAlias.Length + 1);
            }
            return (sClassAlias, sColName);
        }

        /// <summary>
        /// Handles columns bound to a named generic attribute. Only workbench config properties
        /// with cell info are processed. The cell info reference points at the row's existing
        /// generic attribute instance, or is empty when none exists yet.
        /// </summary>
        private void SaveCellNewGenericAttributeValue(AlfaDataSet ds, AlfaQueryProperty qp, AlfaValue aNewVal, AlfaDataSetRow aRow, int iCol, string fullClassStereotypeName)
        {
            var instRef = aRow.Reference;
            var cellInfo = aRow.GetCellInfo(iCol);

            if (qp is not AlfaDataWorkbencConfigProperty co)
            {
                return;
            }

            if (cellInfo != null)
            {
                var gaClass = Cntx.ModelSource.FindClassByName("GenericAttribute");
                if (gaClass == null)
                {
                    return;
                }

                var gaBaseRef = cellInfo.Reference;
                var stereotypeName = _dataWorkbench.GetInstanceStereotypeName(aRow.Stereotype);
                // The definition chosen depends on the column's attribute name, the row's
                // stereotype and the row's class. _ga then serves to turn the new value into the
                // string that is stored.
                var (_ga, _) = _dataWorkbench.GetFirstGenericAttributeFromAvailable(co.GenericAttributeName, stereotypeName, fullClassStereotypeName);
                if (_ga == null)
                {
                    return;
                }

                bool bCommit = false;
                if (bOpenTransaction)
                {
                    Cntx.StartTransaction();
                }
                AlfaInstance gaInst = null;
                try
                {
                    bool IsEmptyValue = false;
                    // A null value, an undefined value or a whitespace-only value all count as
                    // clearing the attribute.
                    if (aNewVal == null || aNewVal.Defined() == false || aNewVal.ToString().Trim() == "")
                    {
                        IsEmptyValue = true;
                    }

                    // With no instance yet, a new one is created with the row instance as Owner.
                    // Value is written only when non-empty, so clearing an absent attribute still
                    // creates an owner-only instance. Base is set only when _ga's reference itself
                    // points to a GenericAttribute instance.
                    if (AlfaReference.IsNullOrEmpty(gaBaseRef))
                    {
                        if (IsEmptyValue)
                        {
                            _ga.Value = "";
                        }
                        else
                        {
                            _ga.SetAlfaValue(aNewVal);
                        }
                        gaInst = _dataWorkbench.GenericAttributeManager.CreateInstance(_ga);
                        gaInst.PutValue("Owner", instRef);
                        if (!string.IsNullOrEmpty(_ga.Value))
                        {
                            gaInst.PutValue("Value", _ga.Value);
                        }
                        if (!AlfaReference.IsNullOrEmpty(_ga.Reference) && _ga.Reference.ClassId == gaClass.Id)
                        {
                            gaInst.PutValue("Base", _ga.Reference);
                        }
                        // Storing the new reference in the cell info makes the next edit of this
                        // cell take the update branch instead of creating a second instance.
                        cellInfo.Reference = gaInst.Reference;
                    }
                    else
                    {
                        // An existing instance is fetched for update, then Value is either
                        // overwritten or cleared.
                        var oldInst = Cntx.GetInstanceForUpdate(gaBaseRef);
                        if (IsEmptyValue)
                        {
                            _ga.Value = "";
                        }
                        else
                        {
                            _ga.SetAlfaValue(aNewVal);
                        }

                        if (!string.IsNullOrEmpty(_ga.Value))
                        {
                            oldInst.PutValue("Value", _ga.Value);

                        }
                        else                        
                        {
                            oldInst.ClearValue("Value", false);
                        }
                    }
                    // bCommit becomes true only after every write succeeded; the finally block
                    // commits or rolls back accordingly, and only when this method opened the
                    // transaction.
                    bCommit = true;
                }
                catch(Exception exc)
                {
                    LogHelper.WriteDebug(LogSubjects.General, exc.Message);
                    throw;
                }
                finally
                {
                    if (bOpenTransaction)
                    {
                        Cntx.EndTransaction(bCommit);
                    }
                }
            }

        }//SaveCellNewGenericAttributeValue
    
        /// <summary>
        /// Handles indicator columns, whose cell tag must be an IndicatorType. An empty value
        /// deletes the existing indicator instance, if any. Otherwise the indicator is created if
        /// missing, then UpdateTime, SemanticValue (the raw value) and the numeric Value are set.
        /// </summary>
        private void SaveCellNewIndicatorValue(AlfaClass aSelectedRowClass, AlfaDataSet ds, AlfaQueryProperty qp, AlfaValue aNewVal, AlfaDataSetRow aRow, int iCol)            
        {
            var instRef = aRow.Reference;
            var cellInfo = aRow.GetCellInfo(iCol);
            var IndicatorClass = Cntx.ModelSource.FindClassByName(IndicatorClassName);
            if (cellInfo != null && IndicatorClass != null)
            {
                var ivis = cellInfo.Tag as IndicatorType;
                var indRef = cellInfo.Reference;
                if (ivis == null)
                {
                    return;
                }

                bool bCommit = false;
                if (bOpenTransaction)
                {
                    Cntx.StartTransaction();
                }
                AlfaInstance indInst = null;
                try
                {
                    if (aNewVal == null || aNewVal.Defined() == false || aNewVal.ToString().Trim() == "")
                    {
                        if (!AlfaReference.IsNullOrEmpty(cellInfo.Reference))
                        {
                            Cntx.DeleteInstance(cellInfo.Reference);
                        }
                    }
                    else
                    {
                        if (AlfaReference.IsNullOrEmpty(indRef))
                        {
                            indInst = CreateNewIndicator(IndicatorClass, cellInfo, instRef);
                            cellInfo.Reference = indInst.Reference;
                        }
                        var propUpdateTime = IndicatorClass.GlobalProperties.Find("UpdateTime");
                        SetCellNewPropertValue(aSelectedRowClass, propUpdateTime, new AlfaDateTimeValue(DateTime.Now), cellInfo.Reference);
                        var propSemVal = IndicatorClass.GlobalProperties.Find("SemanticValue");
                        SetCellNewPropertValue(aSelectedRowClass, propSemVal, aNewVal, cellInfo.Reference);

                        // double.MinValue is the starting value and is overwritten on both
                        // successful paths.
                        double dVal = double.MinValue;
                        if (cellInfo.Range != null)
                        {
                            // When the cell has a range, the indicator type maps the entered text
                            // to a number. Without one, the text must parse as a double under the
                            // current culture; "3.5" gives 3.5.
                            dVal = ivis.GetNumericValue(aNewVal.ToString());
                        }
                        else
                        {
                            if (double.TryParse(aNewVal.ToString(), out var _value))
                            {
                                dVal = _value;
                            }
                            else
                            {
                                // The error message includes the indicator's name only when it was
                                // created in this call; for an existing indicator the name part is
                                // empty. The throw leaves bCommit false, so an owned transaction
                                // rolls back.
                                var sInstName = "";
                                if (indInst != null)
                                {
                                    sInstName = indInst.ToString();
                                }
                                throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("Invalid indicator value {0}"), sInstName));
                            }
                        }
                        var propVal = IndicatorClass.GlobalProperties.Find("Value");
                        SetCellNewPropertValue(aSelectedRowClass, propVal, new AlfaRealValue(dVal), cellInfo.Reference);
                    }
                    bCommit = true;
                }
                catch (Exception exc)
                {
                    LogHelper.WriteDebug(LogSubjects.General, exc.Message);
                    throw;
                }
                finally
                {
                    if (bOpenTransaction)
                    {
                        Cntx.EndTransaction(bCommit);
                    }
                }
            }

        }//SaveCellNewIndicatorValue

        /// <summary>
        /// Creates an Indicator linked to the row object and fills it from the IndicatorType stored
        /// in the cell tag: type reference, name, current time and evaluation type. The caller must
        /// already have checked that the tag is an IndicatorType.
        /// </summary>
        private AlfaInstance CreateNewIndicator(AlfaClass indClass, AlfaDataSetCellInfo aCellInfo, AlfaReference objRef)
        {
            AlfaInstance newInst = Cntx.ModelSource.CreateInstance(indClass);
            newInst.PutValue("Object", objRef);

            IndicatorType ivis = aCellInfo.Tag as IndicatorType;
            newInst.PutValue("Object", objRef);
            newInst.PutValue("IndicatorType", ivis.Reference);
            newInst.PutValue("Name", ivis.Name);
            newInst.PutValue("UpdateTime", DateTime.Now);
            newInst.PutValue("EvaluationType", ivis.EvaluationType.Reference);

            return newInst;
        }

        /// <summary>
        /// Delegates the write to the inline edit helper and passes the bulk flag; it never starts
        /// or ends a transaction, so the callers own that.
        /// </summary>
        private AlfaInstance SetCellNewPropertValue(AlfaClass aSelectedRowClass, AlfaProperty aProp, AlfaValue aNewVal, AlfaReference aRef)
        {
            return genericInlineEditHelper.SetNewPropertyValue(aSelectedRowClass, aProp, aNewVal, aRef, IsBulkEditor);
        }

        /// <summary>
        /// Writes one property and runs the inline-editing data actions for it. With an owned
        /// transaction, an exception is logged and swallowed, and the transaction ends with
        /// rollback. In bulk mode the exception is rethrown. In both cases the method may return
        /// null.
        /// </summary>
        private AlfaInstance SaveCellNewPropertValue(AlfaClass aSelectedRowClass, AlfaProperty aProp, AlfaValue aNewVal, AlfaReference aRef)
        {
            AlfaInstance inst = null;
            bool bCommit = false;
            if (bOpenTransaction && !IsWizardStep)
            {
                Cntx.StartTransaction();
            }
            AlfaInstArray updated = new();
            try
            {
                inst = SetCellNewPropertValue(aSelectedRowClass, aProp, aNewVal, aRef);

                // In a wizard step there is no transaction, so the changed instance is kept for
                // the direct update in the finally block.
                if (IsWizardStep)
                {
                    updated.Add(inst);
                }
                bCommit = true;
            }
            catch (Exception exc)
            {
                if (bOpenTransaction)
                {
                    LogHelper.WriteDebug(LogSubjects.General, exc.Message);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Data actions are gathered only when this manager owns transactions; bulk mode
                // leaves them to the caller. The actions configured for inline editing of this
                // class and property are packed with the row reference as their base object.
                if (bOpenTransaction)
                {
                    var actions = Cntx.ModelSource.DataActionManager.GetDataActionsForInlineEditing(aSelectedRowClass.Name,
                        aProp.Name);
                    var dataActionRulesExecInfos = new List<DataActionRulesExecutionInfo>();
                    if (actions.Count > 0)
                    {
                        var info = new DataActionRulesExecutionInfo()
                        {
                            DataActions = actions,
                            BaseObject = aRef,
                        };
                        dataActionRulesExecInfos.Add(info);
                    }

                    // Outside a wizard the actions are attached to the active transaction before
                    // it ends, so they run as part of ending it. A result that did not execute, or
                    // that reports an error message, becomes a DataActionRulesException, carrying
                    // the message when there is one.
                    if (!IsWizardStep)
                    {
                        if (dataActionRulesExecInfos.Count > 0)
                        {
                            var activeTransaction =
                                Cntx.ModelSource.GetActiveTransaction();
                            activeTransaction.DataActionRulesExecInfos = dataActionRulesExecInfos;
                        }

                        AlfaTransactionResult tr = Cntx.EndTransaction(bCommit, true);
                        if (tr != null && (!tr.Executed || !string.IsNullOrEmpty(tr.LastErrorMessage)))
                        {
                            if (!string.IsNullOrEmpty(tr.LastErrorMessage))
                            {
                                throw new DataActionRulesException(AlfaErrors.ErrorDataActionRulesWithMessage, tr.LastErrorMessage);
                            }
                            else
                            {
                                throw new DataActionRulesException(AlfaErrors.ErrorDataActionRules);
                            }
                        }
                    }
                    else
                    {
                        // In a wizard step the instance is written only if the edit succeeded, and
                        // it goes straight to the model source together with the gathered data
                        // action infos.
                        if (bCommit && updated.Count > 0)
                        {
                                Cntx.ModelSource.UpdateInstancesDirect(updated, true, true, dataActionRulesExecInfos);
                        }
                    }
                }
            }
            return inst;
        }//SaveCellNewPropertyValue
    }//class
}
