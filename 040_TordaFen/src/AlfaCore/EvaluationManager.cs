using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using QuanoLix;
using System.Drawing;
using System.Linq;
using System.Collections.Specialized;
using AlfaCore.IndicatorsManagement;
using System.Threading.Tasks;
using AlfaCore.UIThemes.Models;
using AlfaCore.NativeSql;
using AlfaCore.NativeSql.Parser;
using AlfaCore.ModelSource;
using AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore.Events;
using Microsoft.Extensions.DependencyInjection;

namespace AlfaCore
{

    /// <summary>
    /// Nearly every query here filters indicator rows by the aspect field, where an empty aspect
    /// means Aspect IS NULL, and reads or writes instances of the class named by indClassName.
    /// Callers therefore set Aspect and ManagerCompliance before use. The bCompute flag and
    /// calculatorHash are per-instance state shared by all methods during a computation run.
    /// </summary>
    public class EvaluationManager

    {

        /// <summary>
        /// Raised with the object's reference string once that object's indicators have been
        /// computed. ComputeAutoIndicator and ComputeAutoIndicatorDirect raise it in their finally
        /// blocks, so it also fires after a failed run. ComputeAutoIndicatorFlexBulk raises it only
        /// when it writes directly instead of queueing bulk updates.
        /// </summary>
        public event OnComputeEventHandler  OnCompute;

        /// <summary>
        /// Class whose instance carries global indicators. When a view entry has no base object,
        /// lookups switch to this class and to its first instance. Type lists for it keep only
        /// indicator types that are global themselves or belong to a global evaluation type.
        /// </summary>
        public const string GlobalIndicatorHostClass = "GlobalIndicatorHost";

        /// <summary>
        /// Name of the import scheme that ExecuteRescanIndicatorsFlexAsync reads and registers as
        /// an event.
        /// </summary>
        public const string RescanIndicatorsFlex_ADIF = "RescanIndicatorsFlex";

        public const string IndicatorsFlexHashKeySep = "_._";
        /// <summary>
        /// Class and table that keep one LAST_SCAN row per indicator instance; its OBJECT column
        /// holds the indicator's reference, not the evaluated object's.
        /// GetContentAreaAutoIndicatorsMinLastUpdate joins it to report the minutes since the last
        /// scan.
        /// </summary>
        public const string AlfaIndicatorScanClassName = "ALFA_INDICATOR_SCAN";
        /// <summary>
        /// Column name for the indicator-type caption in the grid built by CreateIndicatorDataSet
        /// and read back by UpdateEvaluation; ClearAllIndicators also deletes from this class name
        /// directly.
        /// </summary>
        public const string IndicatorClassName = "Indicator";

        /// <summary>
        /// Inserted between the source class name and a new GUID by CreateTmpClass, so each
        /// temporary copy gets a unique table name.
        /// </summary>
        public const string FlexIndicatorScanTmpClassNameSufix = "_TMPF_";

        // For flex computation and indicators
        public class IndicatorDataBulkUpdate
        {
            /// <summary>
            /// One computed result queued by ComputeAutoIndicatorFlexBulk when bulk saving is on.
            /// ConsolidateComputationInDB keys it by SemRef, EvTypeRef and IndTypeRef to compare it
            /// with the stored indicator; IndTypeName becomes the Name of any new instance.
            /// </summary>
            public AlfaReference IndTypeRef;
            public string IndTypeName;
            public AlfaReference EvTypeRef;
            public AlfaReference SemRef;
            /// <summary>
            /// Semantic text for DVal from IndicatorType.GetSemanticValue; written to the
            /// SemanticValue column on insert or update.
            /// </summary>
            public string SemVal;
            /// <summary>
            /// Computed number. double.MinValue means the rule produced nothing, so
            /// ConsolidateComputationInDB deletes an existing stored indicator instead of writing
            /// one.
            /// </summary>
            public double DVal;
        }

        protected AlfaContext cntx;

        /// <summary>
        /// Gates all rule evaluation: both GetIndicatorComputedValue overloads return
        /// double.MinValue at once while it is false. The ComputeAutoIndicator methods set it true
        /// for their run and always reset it to false in finally, whatever it was before.
        /// FillObjectIndicatorsDataSet also reads it to choose sequential over parallel filling.
        /// </summary>
        protected bool bCompute;
        protected bool bHideNumbers;


        protected AlfaDataSet dsForCalculate;

        /// <summary>
        /// Shared store of per-culture EvaluationDataHash entries, resolved from the service
        /// provider. GetHash reads and fills it and Reset clears it, so all managers using that
        /// provider see the same cached evaluation and indicator types.
        /// </summary>
        private EvaluationManagerInternalData _evHash;

        /// <summary>
        /// Name of the class whose instances hold indicator values; every indicator query and every
        /// new indicator instance uses it. ManagerCompliance switches it between stdClassName and
        /// complianceClassName.
        /// </summary>
        protected string indClassName = "Indicator";
        protected string stdClassName = "Indicator";
        protected string aspectClassName = "AspectIndicator";
        protected string complianceClassName = "ComplianceIndicator";

        /// <summary>
        /// Settings key passed to EvaluationDataHash when it resolves which evaluation types apply
        /// to a class.
        /// </summary>
        protected string evClassSettingsKey = "EvaluationTypes";

        protected static DateTime lastUpdate = DateTime.MinValue;

        /// <summary>
        /// Handed to the shared store together with each new per-culture entry in GetHash.
        /// </summary>
        protected static TimeSpan refreshTime = TimeSpan.FromHours(1);

        protected static int curCultureID = -1;

        /// <summary>
        /// Aspect that scopes indicator rows. When empty, queries require Aspect IS NULL; otherwise
        /// they require this aspect, and new instances get it written. Changing it between calls
        /// makes the same object show a different set of indicators.
        /// </summary>
        protected AlfaReference aspect = AlfaReference.Empty;

        /// <summary>
        /// Memo of computed values for the current run, keyed by object reference, underscore and
        /// indicator type reference, holding boxed doubles. Each ComputeAutoIndicator method clears
        /// it at start and end, so values do not carry over between runs; within a run the first
        /// value stored for a key wins.
        /// </summary>
        protected Hashtable calculatorHash = new Hashtable();

        /// <summary>
        /// Accumulates milliseconds spent on locking, query parsing, SQL, indicator reads and
        /// writes across calls; nothing here resets it.
        /// </summary>
        protected EvaluationStatistic statistic = new EvaluationStatistic();

        /// <summary>
        /// Caches the global host instance found by GetGlobalIndicatorsHostInstanceReference, so
        /// that lookup query runs once per manager.
        /// </summary>
        private AlfaReference GlobalIndicatorHostInstanceRef = AlfaReference.Empty;

        /// <summary>
        /// Optional database used instead of ModelSource.DB to create and drop the temporary tables
        /// of the flex computation; set through SetInternalDbForADIFExecution.
        /// </summary>
        protected AlfaDatabase instCountDB = null;


        /// <summary>
        /// Prefix for transaction lock names; LockInstance and ClearAllIndicators append the object
        /// reference before calling SetTrLock.
        /// </summary>
        public static string LockString = "EvaluationManager";


        #region Initialization

        /// <summary>
        /// Takes the context as AlfaContext and the shared per-culture cache from the model
        /// source's service provider; GetRequiredService throws when that cache is not registered.
        /// </summary>
        public EvaluationManager(IAlfaContext aCntx)
        {
            this.cntx = aCntx as AlfaContext;
            this._evHash = cntx.ModelSource.ServiceProvider.GetRequiredService<EvaluationManagerInternalData>();
        }

        /// <summary>
        /// Constructor for dependency injection: the context comes from the user's model source and
        /// the cache is supplied directly.
        /// </summary>
        public EvaluationManager(IUserSessionModelSourceAccessor msAccessor, 
            EvaluationManagerInternalData evManData)
        {
            this.cntx = msAccessor.UserModelSource.Context;
            this._evHash = evManData;
        }

        /// <summary>
        /// Makes later temp-table creation in ExecuteStoredProcedureToValidateComputationRules,
        /// CreateTmpClass and ConsolidateComputationInDB run on db; passing null reverts to
        /// ModelSource.DB.
        /// </summary>
        public void SetInternalDbForADIFExecution (AlfaDatabase db)
        {
            instCountDB = db;
        }

        public AlfaContext Cntx
        {
            get { return cntx; }
        }

        public EvaluationStatistic Statistic
        {
            get { return statistic; }
        }

        public string EvaluationClassSettingsKey
        {
            get { return evClassSettingsKey; }
            set { evClassSettingsKey = value; }
        }

        public AlfaDataSet DataSetForCalculate
        {
            get { return dsForCalculate; }
            set { dsForCalculate = value; }
        }

        /// <summary>
        /// Empties the memo read by GetIndicatorComputedValue, so later calls recompute instead of
        /// returning stored results.
        /// </summary>
        public void ClearCalculatorHash()
        {
            calculatorHash.Clear();
        }

        public bool HideNumbers
        {
            get { return bHideNumbers; }
            set { bHideNumbers = value; }
        }

        public bool ComputeIndicators
        {
            get { return bCompute; }
            set { bCompute = value; }
        }

        /// <summary>
        /// True exactly when indClassName equals complianceClassName. Setting false restores
        /// stdClassName, so all later queries and writes switch indicator class.
        /// </summary>
        public bool ManagerCompliance
        {
            get { return indClassName == complianceClassName; }
            set
            {
                if (value == true)
                    indClassName = complianceClassName;
                else
                    indClassName = stdClassName;
            }
        }

        public AlfaReference Aspect
        {
            get { return aspect; }
            set { aspect = value; }
        }

        #endregion Initialization

        #region Evaluation Management

        /// <summary>
        /// Returns the EvaluationDataHash for the current thread's culture name, so each culture
        /// keeps separately built type data. The factory builds and initialises a hash with this
        /// manager's context only when the store has no entry for the culture, and refreshTime goes
        /// along with the entry. Because the key is only the culture name, managers with different
        /// contexts receive the entry built by whichever created it first.
        /// </summary>
        protected EvaluationDataHash GetHash()
        {
            var cultureName = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            return this._evHash.GetOrAdd(cultureName, k => new(() =>
            {
                EvaluationDataHash edh = new EvaluationDataHash();
                edh.Initialize(cntx);
                return edh;
            }), refreshTime).Value;
        }

        /// <summary>
        /// Calls Clear on the shared cache resolved from the context's service provider;
        /// ResetEvaluationType and ResetIndicatorType both route here.
        /// </summary>
        public static void Reset(IAlfaContext cntx)
        {
            cntx.ModelSource.ServiceProvider.GetRequiredService<EvaluationManagerInternalData>().Clear();
        }

        /// <summary>
        /// Same as the context overload. GetRequiredService throws rather than returning null when
        /// the cache is missing, so the null-conditional call only matters for a provider that
        /// returns null itself.
        /// </summary>
        public static void Reset(IServiceProvider sp)
        {
            sp.GetRequiredService<EvaluationManagerInternalData>()?.Clear();
        }

        // key = EvaluationTypeName:IndicatorTypeName, value = EvaluationTypeRefstr:IndicatorTypeRefstr
        public static Hashtable GetIndicatorTypeHash(IAlfaContext aCntx)
        {
            // Runs one joined query of all indicator types with their evaluation type. Example:
            // evaluation Risk and indicator Impact give the key Risk:Impact. A row whose key was
            // already seen is skipped, so the first row wins; an empty table comes back when the
            // query returns nothing.
            AlfaSql anSql = new AlfaSql("IndicatorType", "EvaluationType.Name,EvaluationType.REFSTR,IndicatorType.Name,IndicatorType.REFSTR");
            // The inner join leaves out indicator types without an evaluation type, so they never
            // appear in the table.
            anSql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
            AlfaDataSet ds = aCntx.GetDataSet(anSql);

            Hashtable hash = new Hashtable();
            if (AlfaDataSet.IsNullOrEmpty(ds)) return hash;
            for (int i = 0; i < ds.Count; i++)
            {
                string key = ds.GetString(i, "EvaluationType.Name") + ":" + ds.GetString(i, "IndicatorType.Name");
                string val = ds.GetString(i, "EvaluationType.REFSTR") + ":" + ds.GetString(i, "IndicatorType.REFSTR");
                if (!hash.ContainsKey(key)) hash.Add(key, val);
            }
            return hash;
        }

        /// <summary>
        /// Locks or unlocks the Value and Comments columns of an indicator grid. A column is
        /// skipped when absent or without column info. Per row, cells of rows whose reference is
        /// not an IndicatorType instance are always made read-only; only indicator-type rows follow
        /// bReadOnly, and rows without cell info are left untouched.
        /// </summary>
        public static void MakeDataSetReadOnly(IAlfaContext aCntx, AlfaDataSet ds, bool bReadOnly)
        {
            if (ds == null) return;

            int indClId = aCntx.GetClassId("IndicatorType");

            int colId = ds.GetColIndex("Value");
            if (colId != -1)
            {
                AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(colId);
                if (colInfo != null)
                {
                    colInfo.ReadOnly = bReadOnly;

                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaDataSetCellInfo ci = ds.GetCellInfo(i, colInfo.ColIndex);
                        if (ci != null)
                        {
                            if (ds[i].Reference.ClassId != indClId)
                                ci.ReadOnly = true;
                            else
                                ci.ReadOnly = bReadOnly;
                        }
                    }
                }
            }
            colId = ds.GetColIndex("Comments");
            if (colId != -1)
            {
                AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(colId);
                if (colInfo != null)
                {
                    colInfo.ReadOnly = bReadOnly;

                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaDataSetCellInfo ci = ds.GetCellInfo(i, colInfo.ColIndex);
                        if (ci != null)
                        {
                            if (ds[i].Reference.ClassId != indClId)
                                ci.ReadOnly = true;
                            else
                                ci.ReadOnly = bReadOnly;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether a computation rule could come back to its own base indicator type. It
        /// reads the rule's BaseClass and BaseIndicatorType, returns false when the class is
        /// unknown, and tests each indicator type the rule aggregates through the recursive
        /// overload; the first hit returns true.
        /// </summary>
        public static bool CheckForLoop(IAlfaContext aCntx, AlfaReference aRuleRef)
        {
            string baseClassName = aCntx.GetStrValue(aRuleRef, "BaseClass");
            AlfaReference baseIndTypeRef = aCntx.GetRefValue(aRuleRef, "BaseIndicatorType");
            AlfaClass baseClass = aCntx.ModelSource.FindClassByName(baseClassName);
            if (baseClass == null) return false;
            AlfaRefArray indRefs = aCntx.GetRefArrayValue(aRuleRef, "IndicatorTypes");
            for (int i = 0; i < indRefs.Count; i++)
            {
                AlfaReference indRef = indRefs[i];
                if (CheckForLoop(aCntx, baseClass, baseIndTypeRef, indRef))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same check for one given indicator type instead of every type the rule aggregates.
        /// </summary>
        public static bool CheckForLoop(IAlfaContext aCntx, AlfaReference aRuleRef, AlfaReference anIndTypeRef)
        {
            string baseClassName = aCntx.GetStrValue(aRuleRef, "BaseClass");
            AlfaReference baseIndTypeRef = aCntx.GetRefValue(aRuleRef, "BaseIndicatorType");
            AlfaClass baseClass = aCntx.ModelSource.FindClassByName(baseClassName);
            if (baseClass == null) return false;
            return CheckForLoop(aCntx, baseClass, baseIndTypeRef, anIndTypeRef);
        }

        /// <summary>
        /// Recursive core. Among anIndTypeRef's computation rules it takes the first whose
        /// BaseClass equals aBaseClass. A rule with an empty BaseProperty works on the object
        /// itself, and one whose BaseProperty is a reference naming the class in its TypeInfo
        /// reaches objects of the same class; in those cases meeting the base indicator type means
        /// a loop, otherwise the search descends into that rule's indicator types. No matching rule
        /// or no such property ends the branch with false.
        /// </summary>
        public static bool CheckForLoop(IAlfaContext aCntx, AlfaClass aBaseClass, AlfaReference aBaseIndTypeRef,
                                                            AlfaReference anIndTypeRef)
        {
            AlfaRefArray ruleRefs = aCntx.GetRefArrayValue(anIndTypeRef, "ComputationRules");
            if (ruleRefs.Count == 0) return false;
            AlfaDataSet ds = aCntx.GetDataSet(ruleRefs, "BaseClass,BaseProperty", "");
            // GetColumnStrArray lists BaseClass per rule row, and IndexOf yields the first row for
            // this class, or -1.
            int rowA = ds.GetColumnStrArray("BaseClass", false).IndexOf(aBaseClass.Name);

            if (rowA == -1) return false;
            bool bCheckDeep = false;
            string propName = ds.GetString(rowA, "BaseProperty");
            if (propName == "")
            {
                if (aBaseIndTypeRef.Equals(anIndTypeRef)) return true;
                bCheckDeep = true;
            }

            AlfaProperty baseProp = aBaseClass.GlobalProperties.Find(propName);
            if (baseProp == null) return false;
            // A reference property whose TypeInfo contains the class name points back into
            // aBaseClass.
            if (baseProp.IsReference() && baseProp.TypeInfo.IndexOf(aBaseClass.Name) != -1)
            {
                if (aBaseIndTypeRef.Equals(anIndTypeRef)) return true;
                bCheckDeep = true;
            }
            // Only rules that stay within the base class can close a loop, so every other rule
            // ends the check here.
            if (!bCheckDeep) return false;

            // Descends through ruleRefs[rowA], the rule matched above, keeping the same base class
            // and base indicator type.
            AlfaRefArray indRefs = aCntx.GetRefArrayValue(ruleRefs[rowA], "IndicatorTypes");
            for (int i = 0; i < indRefs.Count; i++)
            {
                AlfaReference indRef = indRefs[i];
                if (CheckForLoop(aCntx, aBaseClass, aBaseIndTypeRef, indRef))
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Delegates to the per-culture cache.
        /// </summary>
        public EvaluationType GetEvaluationType(AlfaReference aRef)
        {
            return (GetHash().GetEvaluationType(aRef));
        }

        /// <summary>
        /// Resolves an Indicator view entry: Name is the indicator type name and Parameter the
        /// evaluation type name, both matched on invariant names. Without a base object it searches
        /// the global host class and returns the host instance as the new base reference; otherwise
        /// it uses the object's class-and-stereotype name. Success needs the type to be found and
        /// computable, and callers must continue with the returned baseRef.
        /// </summary>
        private (bool success, string classAndStereotypeName, IndicatorType indicatorType, AlfaReference baseRef)
            GetIndicatorTypeViewEntryData(AlfaViewEntry anEntry, AlfaReference baseRef)
        {
            IndicatorType indType = null;
            string className = "";

            string entryName = anEntry.Name;
            string entryClassOrEvaluationTypeName = anEntry.Parameter;

            // Both names are required; an empty one fails early with the base reference unchanged.
            if (string.IsNullOrEmpty(entryName) || string.IsNullOrEmpty(entryClassOrEvaluationTypeName))
                    return (false, className, indType, baseRef);

            if (AlfaReference.IsNullOrEmpty(baseRef))
            {
                indType = GetGlobalIndicatorTypeByNameInvariant(entryClassOrEvaluationTypeName, entryName); 
                baseRef = GetGlobalIndicatorsHostInstanceReference();
                className = GlobalIndicatorHostClass;
            }
            else
            {
                className = Cntx.GetClassAndStereotypeName(baseRef);
                if (string.IsNullOrEmpty(className))
                    return (false, className, indType, baseRef);

                indType = GetIndicatorTypeByNameInvariant(className, entryClassOrEvaluationTypeName, entryName);
            }
            return (indType != null && indType.IsComputable, className, indType, baseRef);
        }

        /// <summary>
        /// Resolves an Evaluation view entry by its Name, from the global host class when no base
        /// object is given, swapping baseRef for the host instance, or from the object's class
        /// otherwise. Unlike the indicator variant it needs nothing computable; success only
        /// requires the evaluation type to exist.
        /// </summary>
        private (bool success, string classAndStereotypeName, EvaluationType evType, AlfaReference baseRef)
            GetEvaluationTypeViewEntryData(AlfaViewEntry anEntry, AlfaReference baseRef)
        {
            string className = "";
            EvaluationType evType = null;

            string entryName = anEntry.Name;
            if (string.IsNullOrEmpty(entryName))
                return (false, className, evType, baseRef);

            if (AlfaReference.IsNullOrEmpty(baseRef))
            {
                evType = FindGlobalEvaluationTypeByNameInvariant(entryName);

                baseRef = GetGlobalIndicatorsHostInstanceReference();
                className = GlobalIndicatorHostClass;
            }
            else 
            {
                className = Cntx.GetClassAndStereotypeName(baseRef);
                if (string.IsNullOrEmpty(className))
                    return (false, className, evType, baseRef);

                evType = FindEvaluationTypeByNameInvariant(className, entryName);
            }

            if (evType == null)
                return (false, className, evType, baseRef);

            return (true, className, evType, baseRef);
        }

        /// <summary>
        /// Recomputes auto indicators of one object from a view entry through the flex path. An
        /// Indicator entry limits the run to that indicator type, an Evaluation entry to all
        /// computable types of that evaluation type. Results are bulk-saved and the returned
        /// temporary tables dropped. Entries of other types, or entries that fail to resolve, do
        /// nothing.
        /// </summary>
        public void ComputeAutoIndicatorsForViewEntry(AlfaViewEntry anEntry, AlfaReference baseRef)
        {
            // Caches are created per call, so rule SQL text and evaluation-type lookups are not
            // reused across calls.
            Hashtable computationRuleText = new Hashtable();
            Hashtable hashEvTypes = new Hashtable();
            if (anEntry.Type == AlfaViewEntry.Types.Indicator)
            {
                var indicatorData = GetIndicatorTypeViewEntryData(anEntry, baseRef);
                if (!indicatorData.success)
                    return;

                baseRef = indicatorData.baseRef;
                string className = indicatorData.classAndStereotypeName;
                IndicatorType indType = indicatorData.indicatorType;

                AlfaStrArray errList = new AlfaStrArray();
                AlfaRefArray objListRefs = new AlfaRefArray();
                objListRefs.Add(baseRef);
                // Argument pattern for a single-object flex run: objectListArray holds only
                // baseRef, while bLoadRuleQueries, bBulkSave and bComputeRulesWithoutBaseClass are
                // all true and the class lists are null.
                AlfaStrArray flexTmpClassesList = ComputeAutoIndicatorsForClass(className, indType.EvaluationType.Name, errList, ref computationRuleText, ref hashEvTypes,
                                                                                indType.EvaluationType.Reference, indType.Reference, objListRefs, true, true, true, null, null);
                if (flexTmpClassesList != null)
                {
                    for (int i = 0; i < flexTmpClassesList.Count; i++)
                    {
                        // Temporary tables from rule validation and consolidation remain until
                        // dropped here; ComputeAutoIndicatorsForClass only returns their names.
                        Cntx.ModelSource.DB.DeleteTableIfExists(flexTmpClassesList[i]);
                    }
                }
                return;
            }

            if (anEntry.Type == AlfaViewEntry.Types.Evaluation)
            {
                var evalData = GetEvaluationTypeViewEntryData(anEntry, baseRef);
                if (!evalData.success)
                    return;

                baseRef = evalData.baseRef;

                EvaluationType evType = evalData.evType;
                string className = evalData.classAndStereotypeName;

                AlfaStrArray errList = new AlfaStrArray();
                AlfaRefArray objListRefs = new AlfaRefArray();
                objListRefs.Add(baseRef);

                AlfaStrArray flexTmpClassesList = ComputeAutoIndicatorsForClass(className, evType.Name, errList, ref computationRuleText, ref hashEvTypes,
                                                                                evType.Reference, null, objListRefs, true, true, true, null, null);
                if (flexTmpClassesList != null)
                {
                    for (int i = 0; i < flexTmpClassesList.Count; i++)
                    {
                        Cntx.ModelSource.DB.DeleteTableIfExists(flexTmpClassesList[i]);
                    }
                }

            }
        }


        public static string ExecuteRescanIndicatorsFlexAsync(AlfaRefArray objectList, AlfaModelSource ms, 
            string aClassName = "")
        {
            string ret = "";
            try
            {
                var args = new ADIF_Arguments();
                args.Guid = AlfaGuid.New();
                args.Scheme = RescanIndicatorsFlex_ADIF;
                args.Verbose = true;
                args.WithoutCommit = false;
                args.Synchron = false;

                try
                {
                    ADIF_ImportScheme scheme = ADIF_SchemeManager.ReadScheme(ms.Context, args.Scheme) as ADIF_ImportScheme;
                    if (scheme != null)
                    {
                        // The object list travels as its ToString text in a single user argument.
                        args.UserArgs.Add("@objectList", objectList.ToString());
                        if (!string.IsNullOrEmpty(aClassName))
                        {
                            args.UserArgs.Add("@class", aClassName);
                        }

                        var eventTemplate = ADIF_SchemeManager.CreateAdifImportEventTemplate(scheme, args);
                        eventTemplate.ParseUserArgs = true;
                        ms.EventManager.RegisterEvent(eventTemplate, null, null, null, args.GetUserArgs(), "",
                            default(DateTime)); // run async

                        ret = Tr.Translate(AlfaLog.IndicatorsEvalRequestCreated);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return ret;
        }


        // key = ObjRef + "_" + IndEvalType + "_" + IndType
        // returns min lastUpdate
        public Hashtable GetContentAreaAutoIndicatorsMinLastUpdate(AlfaViewEntryArray viewEntries, AlfaReference baseRef)
        {
            // Builds a table of how long ago each auto indicator shown by the view entries was
            // scanned. Indicator types from all entries are pooled, and firstRef ends up as the
            // base reference resolved by the last entry, so the entries are taken to concern one
            // object. Values are whole minutes. Any error is logged at debug level and whatever
            // was built is returned, which is null when nothing was read.
            Hashtable ret = null;
            try
            {

                AlfaRefArray indTypeRefs = new AlfaRefArray();
                AlfaReference firstRef = null;
                for (int i = 0; i < viewEntries.Count; i++)
                {
                    AlfaViewEntry anEntry = viewEntries[i];
                     // An entry may swap an empty baseRef for the global host instance; that
                     // resolved reference, not the argument, keys the result.
                     var result = GetViewEntryAutoIndicators(anEntry, baseRef);
                    var indTypes = result.entryIndicatorTypes;
                    firstRef = result.baseRef;

                    indTypeRefs.AddRange(indTypes);
                }

                if (indTypeRefs.Count > 0 && !AlfaReference.IsNullOrEmpty(firstRef))
                {
                    // For each indicator of those types on the object, takes the scan time from
                    // ALFA_INDICATOR_SCAN, else the indicator's UPDATETIME, else a fixed fallback
                    // date, and returns the minutes between it and the database's current time.
                    // Example: a scan 95 minutes ago gives TOTAL_MINUTES 95.
                    string sqlText = @"SELECT T.REFSTR, datediff(MINUTE, T.LAST_SCAN, getdate()) TOTAL_MINUTES, T.EVALUATIONTYPE, T.INDICATORTYPE 
 FROM (
 SELECT I.REFSTR, I.EVALUATIONTYPE, I.INDICATORTYPE , CASE WHEN S.LAST_SCAN IS NULL THEN ISNULL(I.UPDATETIME, convert(date, '2023-01-01', 121) ) ELSE S.LAST_SCAN END AS LAST_SCAN
 FROM INDICATOR I
 LEFT JOIN " + AlfaIndicatorScanClassName + @" S ON S.OBJECT = I.REFSTR
" +
 $@" WHERE I.INDICATORTYPE IN {indTypeRefs.ToString_AQL()} AND I.OBJECT = '{firstRef}'
" +
") T";
                    var tmp = Cntx.ModelSource.GetDataSetSql(sqlText);
                    for (int i = 0; i < tmp.Count; i++)
                    {
                        AlfaReference indRef = tmp.GetReference(i, "REFSTR");
                        int totalMin = tmp.GetInt(i, "TOTAL_MINUTES");
                        AlfaReference indTypeRef = tmp.GetReference(i, "INDICATORTYPE");
                        AlfaReference indEvTypeRef = tmp.GetReference(i, "EVALUATIONTYPE");
                        if (ret == null)
                        {
                            ret = new Hashtable();
                        }

                        // Key is object, evaluation type and indicator type joined with
                        // underscores, the same form EntryContainsIndicator rebuilds; a later row
                        // with the same key overwrites.
                        string key = firstRef + "_" + indEvTypeRef + "_" + indTypeRef;
                        ret[key] = totalMin;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message);
            }

            return ret;
        }


        /// <summary>
        /// Lists the indicator type references an entry covers: the single type for an Indicator
        /// entry, or every computable type of the class whose evaluation type name equals the
        /// entry's for an Evaluation entry. The resolved base reference comes back alongside; other
        /// entry types give an empty list and a null reference.
        /// </summary>
        private (AlfaRefArray entryIndicatorTypes, AlfaReference baseRef)
            GetViewEntryAutoIndicators(AlfaViewEntry anEntry, AlfaReference baseRef)
        {
            AlfaRefArray indTypeRefs = new AlfaRefArray();

            if (anEntry.Type == AlfaViewEntry.Types.Indicator)
            {
                var indicatorData = GetIndicatorTypeViewEntryData(anEntry, baseRef);
                baseRef = indicatorData.baseRef;
                if (!indicatorData.success)
                    return (indTypeRefs, baseRef);

                IndicatorType indType = indicatorData.indicatorType;               

                if (indType == null)
                    return (indTypeRefs, baseRef);

                indTypeRefs.Add(indType.Reference);
                return (indTypeRefs, baseRef);
            }

            if (anEntry.Type == AlfaViewEntry.Types.Evaluation)
            {
                var evalData = GetEvaluationTypeViewEntryData(anEntry, baseRef);
                baseRef = evalData.baseRef;
                if (!evalData.success)
                    return (indTypeRefs, baseRef);

                EvaluationType evType = evalData.evType;
                string className = evalData.classAndStereotypeName;

                if (evType == null)
                    return (indTypeRefs, baseRef);

                IndicatorTypeArray indTypes = GetComputableIndicatorTypes(className);

                // An empty evaluation type name keeps every computable type of the class.
                if (!string.IsNullOrEmpty(evType.Name))
                {
                    // Walks backwards so RemoveAt does not shift items not yet visited.
                    for (int j = indTypes.Count - 1; j >= 0; j--)
                    {
                        if (!indTypes[j].EvaluationType.Name.Equals(evType.Name))
                            indTypes.RemoveAt(j);
                    }
                }
                if (indTypes.Count == 0)
                {
                    return (indTypeRefs, baseRef);
                }

                AlfaRefArray references = indTypes.GetReferences();
                indTypeRefs.AddRange(references);
                return (indTypeRefs, baseRef);
            }
            return (indTypeRefs, null);
        }

        // returns 
        // - (bool success, string config, string errOrInfo)
        public (bool success, string config, string errOrInfo)
                    EntryContainsIndicator(Hashtable indicatorUpdatedTime, AlfaViewEntry anEntry, AlfaReference baseRef)
        {
            // Decides whether a view entry resolves to computable indicators and builds its
            // last-updated text; the config slot returns the class-and-stereotype name. An
            // Indicator entry uses that indicator's minutes, an Evaluation entry the largest
            // minutes among its computable types, that is the oldest scan. Without timing data the
            // text is only the LastUpdated label.
            if (anEntry.Type == AlfaViewEntry.Types.Indicator)
            {
                string info = "";
                #region Indicator

                var indicatorData = this.GetIndicatorTypeViewEntryData(anEntry, baseRef);
                if (!indicatorData.success)
                    return (false, indicatorData.classAndStereotypeName, info);

                baseRef = indicatorData.baseRef;
                var className = indicatorData.classAndStereotypeName;
                IndicatorType indType = indicatorData.indicatorType;

                if (indType == null)
                    return (false, className, info);

                info = Tr.Translate(AlfaUIControlTexts.LastUpdated);

                string key = baseRef + "_" + indType.EvaluationType.Reference + "_" + indType.Reference;
                // The table comes from GetContentAreaAutoIndicatorsMinLastUpdate, which stores
                // ints, hence the unboxing cast.
                if (indicatorUpdatedTime != null && indicatorUpdatedTime.ContainsKey(key))
                {
                    // Example: 135 minutes make a TimeSpan of 2:15, so TotalHours truncates to 2
                    // and the hours part is added, then Minutes supplies 15. Below 60 minutes only
                    // the minutes part appears.
                    TimeSpan time = TimeSpan.FromMinutes((int)indicatorUpdatedTime[key]);
                    string updatedTime = "";
                    if (((int)time.TotalHours) > 0)
                    {
                        updatedTime += string.Format(Tr.Translate(AlfaUIControlTexts.hours), (int)time.TotalHours) + " ";
                    }
                    
                    updatedTime += string.Format(Tr.Translate(AlfaUIControlTexts.minutesSingular), time.Minutes);
                    info = Tr.Translate(AlfaUIControlTexts.LastUpdated) + " " + string.Format(Tr.Translate(AlfaUIControlTexts.sCalculatedMetrics), updatedTime);
                }

                return (true, className, info);
                #endregion
            }
            else if (anEntry.Type == AlfaViewEntry.Types.Evaluation)
            {
                #region evaluation type
                string info = "";

                var evalData = this.GetEvaluationTypeViewEntryData(anEntry, baseRef);
                if (!evalData.success)
                    return (false, evalData.classAndStereotypeName, info);

                baseRef = evalData.baseRef;

                EvaluationType evType = evalData.evType;
                string className = evalData.classAndStereotypeName;

                if (evType == null)
                    return (false, className, info);

                IndicatorTypeArray indTypeRefs = GetComputableIndicatorTypes(className);                

                if (!string.IsNullOrEmpty(evType.Name))
                {
                    for (int i = indTypeRefs.Count - 1; i >= 0; i--)
                    {
                        if (!indTypeRefs[i].EvaluationType.Name.Equals(evType.Name))
                            indTypeRefs.RemoveAt(i);
                    }
                }
                if (indTypeRefs.Count == 0)
                {
                    return (false, className, info);
                }
                AlfaRefArray references = indTypeRefs.GetReferences();

                info = Tr.Translate(AlfaUIControlTexts.LastUpdated);
                // Starts below any stored value so the first entry found always sets the text;
                // later entries replace it only when strictly larger. Example: 40, 125 and 90
                // minutes leave the text for 125.
                int maxMinutes = -1;
                for (int innerLoop = 0; innerLoop < indTypeRefs.Count; innerLoop++)
                {
                   
                    string key = baseRef + "_" + evType.Reference + "_" + indTypeRefs[innerLoop].Reference;
                    if (indicatorUpdatedTime != null && indicatorUpdatedTime.ContainsKey(key))
                    {
                        int minutes = (int)indicatorUpdatedTime[key];
                        if (minutes > maxMinutes)
                        {
                            maxMinutes = minutes;
                            TimeSpan time = TimeSpan.FromMinutes(maxMinutes);
                            string updatedTime = "";
                            if (((int)time.TotalHours) > 0)
                            {
                                updatedTime += string.Format(Tr.Translate(AlfaUIControlTexts.hours), (int)time.TotalHours) + " ";
                            }

                            updatedTime += string.Format(Tr.Translate(AlfaUIControlTexts.minutesSingular), time.Minutes);
                            info = Tr.Translate(AlfaUIControlTexts.LastUpdated) + " " + string.Format(Tr.Translate(AlfaUIControlTexts.sCalculatedMetrics), updatedTime);
                        }
                    }
                }
                return (true, className, info);
                #endregion
            }
            return (false, "", "");
        }

        /// <summary>
        /// Scans the available-indicator grid for a row whose Category and Name invariant texts,
        /// read with bGetTranslated false, equal the given names ignoring case, and returns the
        /// IndicatorType kept in the row's Tag. The first match wins; null when the class has no
        /// evaluation types or nothing matches.
        /// </summary>
        public IndicatorType GetIndicatorTypeByNameInvariant(string aClassName, string evalTypeName, string indTypeName)
        {
            var indTypes = GetAvaliableIndicatorTypes(aClassName);
            if (indTypes != null)
            {
                int evalTypeNameColIdx = indTypes.GetColIndex("Category");
                int indTypeNameColIdx = indTypes.GetColIndex("Name");

                foreach (var row in indTypes.Rows)
                {
                    string evTypeName = row.GetString(evalTypeNameColIdx, bGetTranslated: false);
                    string aIndTypeName = row.GetString(indTypeNameColIdx, bGetTranslated: false);
                    if (string.Equals(evTypeName, evalTypeName, StringComparison.InvariantCultureIgnoreCase)
                        && string.Equals(aIndTypeName, indTypeName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return (IndicatorType)row.Tag;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup restricted to the global host class, where only global indicator types or
        /// types of global evaluation types are listed.
        /// </summary>
        public IndicatorType GetGlobalIndicatorTypeByNameInvariant(string evalTypeName, string indTypeName)
        {
            return GetIndicatorTypeByNameInvariant(GlobalIndicatorHostClass, evalTypeName, indTypeName);
        }

        /// <summary>
        /// Returns the cached global host instance, or queries the first instance of that class and
        /// caches it. Throws when no instance exists; GetOrCreateGlobalIndicatorHostObject is the
        /// variant that creates one.
        /// </summary>
        public AlfaReference GetGlobalIndicatorsHostInstanceReference()
        {
            if (!AlfaReference.IsNullOrEmpty(this.GlobalIndicatorHostInstanceRef))
                return this.GlobalIndicatorHostInstanceRef;

            var sql = new AlfaSql(GlobalIndicatorHostClass, string.Empty) { MaxRecCount = 1 };
            var ds = Cntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds)) 
                throw new AlfaSolutionException(Tr.Translate(AlfaError.GlobalIndicatorHostClassNotFound.GetDescription()));

            GlobalIndicatorHostInstanceRef = ds[0].Reference;

            return ds[0].Reference;
        }

        /// <summary>
        /// Delegates to the per-culture cache.
        /// </summary>
        public IndicatorType GetIndicatorType(AlfaReference aRef)
        {
            return (GetHash().GetIndicatorType(aRef));
        }

        // DataSetColumns: Name - evaluation type, TechnicalName - indicator type, Shortname, Generation
        public virtual AlfaDataSet GetAvaliableEvaluationTypes(AlfaReference aSemRef)
        {
            // Resolves the object's class-and-stereotype name, then uses the string overload.
            string className = Cntx.ModelSource.GetClassAndStereotypeName(aSemRef);

            return GetAvaliableEvaluationTypes(className);
        }

        /// <summary>
        /// Evaluation types available to the global host class.
        /// </summary>
        public AlfaDataSet GetAvailableGlobalEvaluationTypes()
        {
            return GetAvaliableEvaluationTypes(GlobalIndicatorHostClass);
        }

        /// <summary>
        /// Returns the first available evaluation type whose NameInvariant equals the given name
        /// exactly, case included, unlike GetIndicatorTypeByNameInvariant, which ignores case. Rows
        /// the cache cannot resolve are skipped; null when nothing matches or the class has no
        /// evaluation types.
        /// </summary>
        public EvaluationType FindEvaluationTypeByNameInvariant(string aClassName, string anEvaluationTypeName)
        {
            var evTypes = GetAvaliableEvaluationTypes(aClassName);
            if (AlfaDataSet.IsNullOrEmpty(evTypes))
                return null;            

            return evTypes.Rows.Enumerate().Select(row => GetEvaluationType(row.Reference))
                               .Where(evt => evt != null)
                               .Where(evt => string.Equals(anEvaluationTypeName, evt.NameInvariant, 
                               StringComparison.InvariantCulture))
                               .FirstOrDefault();
        }


        /// <summary>
        /// Same lookup among evaluation types of the global host class.
        /// </summary>
        public EvaluationType FindGlobalEvaluationTypeByNameInvariant(string anEvaluationTypeName)
        {
            return FindEvaluationTypeByNameInvariant(GlobalIndicatorHostClass, anEvaluationTypeName);
        }

        /// <summary>
        /// Asks the cache with the settings key, the current indicator class and the column list,
        /// so ManagerCompliance and EvaluationClassSettingsKey both change the result.
        /// </summary>
        public virtual AlfaDataSet GetAvaliableEvaluationTypes(string aClassName)
        {
            return GetHash().GetAvaliableEvaluationTypes(aClassName, evClassSettingsKey, indClassName, cntx, "Name,TechnicalName");
        }

        /// <summary>
        /// Variant whose lookup can fill and reuse hashEvTypes_Flex and can be limited to given
        /// class names and configuration references during a flex run.
        /// </summary>
        public virtual AlfaDataSet GetAvaliableEvaluationTypes(string aClassName, ref Hashtable hashEvTypes_Flex, AlfaStrArray allClassNames, AlfaRefArray allCCRefs)
        {
            return GetHash().GetAvaliableEvaluationTypes(aClassName, evClassSettingsKey, indClassName, cntx, "Name,TechnicalName", ref hashEvTypes_Flex, allClassNames, allCCRefs);
        }

        // DataSetColumns: Name - indicator type, TechnicalName - indicator type, Shortname, Generation
        public virtual AlfaDataSet GetAvaliableIndicatorTypes(AlfaReference aSemRef, Func<IndicatorType, bool> filterFunc = null)
        {
            string className = Cntx.ModelSource.GetClassAndStereotypeName(aSemRef);

            return GetAvaliableIndicatorTypes(className, filterFunc);
        }

        /// <summary>
        /// Despite the name, yields EvaluationType objects for the class, optionally filtered by
        /// filterFunc, straight from the cache.
        /// </summary>
        public virtual IEnumerable<EvaluationType> GetAvailableIndicatorTypeObjects(string classAndStereotypeName, Func<EvaluationType, bool> filterFunc = null)
        {
            return GetHash().GetAvailableEvaluationTypes(classAndStereotypeName, this.evClassSettingsKey,
                cntx, filterFunc);
        }

        public virtual AlfaDataSet GetAvaliableIndicatorTypes(string aClassName, Func<IndicatorType, bool> filterFunc = null)
        {
            Hashtable hashEvTypes_Flex = new Hashtable();
            return GetAvaliableIndicatorTypes(aClassName, ref hashEvTypes_Flex, filterFunc);
        }

        /// <summary>
        /// Builds the indicator grid used for name lookups: one row per indicator type of each
        /// available evaluation type, referenced by the indicator type, with the IndicatorType
        /// object in Tag. Category and Name hold invariant plus display text, followed by ShortName
        /// and Generation. Types failing filterFunc are dropped; for the global host class or an
        /// empty class name only global indicator types or types of global evaluation types stay.
        /// Returns null when no evaluation types are available.
        /// </summary>
        public virtual AlfaDataSet GetAvaliableIndicatorTypes(string aClassName, 
                                                              ref Hashtable hashEvTypes_Flex,
                                                              Func<IndicatorType, bool> filterFunc = null, 
                                                              AlfaStrArray allClassNames = null, 
                                                              AlfaRefArray ccRefs = null)
        {
            AlfaDataSet evTypes = GetAvaliableEvaluationTypes(aClassName, ref hashEvTypes_Flex, allClassNames, ccRefs);

            if (AlfaDataSet.IsNullOrEmpty(evTypes)) return null;

            Func<IndicatorType, bool> filter = filterFunc ?? ((it) => true);

            bool checkGlobal = aClassName == GlobalIndicatorHostClass || string.IsNullOrEmpty(aClassName);

            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("Category", AlfaValueType.String);
            ds.AddColumn("Name", AlfaValueType.String);
            ds.AddColumn("ShortName", AlfaValueType.String);
            ds.AddColumn("Generation", AlfaValueType.Integer);

            for (int i = 0; i < evTypes.Count; i++)
            {
                EvaluationType evType = GetEvaluationType(evTypes[i].Reference);
                if (evType == null) continue;
                foreach (IndicatorType ind in evType.IndicatorTypes.Cast<IndicatorType>().Where(filter)
                                                .Where(indt => checkGlobal ? (indt.IsGlobal || evType.IsGlobal) : true))
                {
                    AlfaDataSetRow row = ds.AddEmptyRow(ind.Reference);
                    row.Tag = ind;
                    // AlfaStrValue keeps both the invariant and the display name, so readers can
                    // pick either; GetIndicatorTypeByNameInvariant asks for the invariant one.
                    row[0].Set(new AlfaStrValue(evType.NameInvariant, evType.Name));
                    row[1].Set(new AlfaStrValue(ind.NameInvariant, ind.Name));
                    row[2].Set(ind.ShortName);
                    row[3].Set(ind.Generation);
                }
            }

            return ds;
        }

        /// <summary>
        /// Builds a throwaway manager only to reach the cache for this context, then copies all its
        /// evaluation types into an array.
        /// </summary>
        public static EvaluationTypeArray GetAllEvaluationtypes(IAlfaContext aCntx)
        {
            return new EvaluationTypeArray(new EvaluationManager(aCntx).GetHash().GetAllEvaluationTypes().ToArray());
        }

        /// <summary>
        /// Returns the indicator class's public property names, each preceded by a comma, ready to
        /// append to a column list. Example: properties Owner and Weight give ,Owner,Weight. Empty
        /// when the class is unknown or has no public properties.
        /// </summary>
        protected string GetIndicatorCustomProperties()
        {
            AlfaClass indClass = Cntx.ModelSource.FindClassByName(indClassName);
            if (indClass == null) return "";
            AlfaPropertyArray props = indClass.PublicProperties;
            if (props.Count == 0) return "";

            string ret = "";
            for (int i = 0; i < props.Count; i++)
            {
                ret += "," + props[i].Name;
            }
            return ret;
        }

        /// <summary>
        /// Convenience overload with a fresh flex cache that is discarded afterwards.
        /// </summary>
        public IndicatorTypeArray GetComputableIndicatorTypes(string aClassName)
        {
            var emptyHash = new Hashtable();
            return GetComputableIndicatorTypes(aClassName, ref emptyHash);
        }

        /// <summary>
        /// Returns the computable indicator types of the class sorted by Generation ascending, so
        /// types that aggregate others come after lower generations. Never null: an empty array
        /// comes back when the class offers none.
        /// </summary>
        public IndicatorTypeArray GetComputableIndicatorTypes(string aClassName, ref Hashtable hashEvTypes_Flex, 
                            AlfaStrArray allClassNames = null, AlfaRefArray allCCRefs = null)
        {
            IndicatorTypeArray ret = new IndicatorTypeArray();
            AlfaDataSet indTypes = GetAvaliableIndicatorTypes(aClassName, ref hashEvTypes_Flex, null, allClassNames, allCCRefs);

            if (AlfaDataSet.IsNullOrEmpty(indTypes)) return ret;

            // Sorting is set explicitly because the grid is built in evaluation-type order, not
            // generation order.
            indTypes.SortColumns.Clear();
            indTypes.SortColumns.Add("Generation");
            indTypes.Sort();
           
            for (int i = 0; i < indTypes.Count; i++)
            {
                IndicatorType anIndType = this.GetIndicatorType(indTypes[i].Reference);
                if (anIndType != null)
                {
                    if (anIndType.IsComputable)
                    {
                        ret.Add(anIndType);
                    }
                }
            }

            return ret;
        }

        // returns row.Reference - evaluation type, column "Value" - sum of indicators
        public AlfaDataSet GetEvaluationsSumDataSet(AlfaReference aSemRef, AlfaRefArray evTypeRefs)
        {
            // Sums stored indicator values per requested evaluation type for one object in the
            // current aspect. The output has one row per entry of evTypeRefs in input order,
            // referenced by the evaluation type, and double.MinValue values are skipped. Example:
            // values 2, MinValue and 3 give 5; a type without indicators gets 0, and a repeated
            // reference gets one row per occurrence. Returns null for an empty list.
            if (evTypeRefs.Count == 0) return null;

            AlfaSql anSql = new AlfaSql(indClassName, "Value,EvaluationType");
            anSql.Where = "(AND Object Contains '" + aSemRef + "' ";
            if (!aspect.IsEmpty)
                anSql.Where += "Aspect Contains '" + aspect + "' ";
            else
                anSql.Where += "Aspect IS NULL ";
            anSql.Where += "EvaluationType ContainsOR '" + evTypeRefs.ToCommaString() + "' ";
            anSql.Where += ")";

            AlfaDataSet ds = Cntx.GetDataSet(anSql);
            
            AlfaDataSet ret = Cntx.CreateDataSet("", "");
            ret.AddColumn("Value", AlfaValueType.Real);

            for (int i = 0; i < evTypeRefs.Count; i++)
            {
                double sum = 0;
                for (int j = 0; j < ds.Count; j++)
                {
                    if (ds.GetReference(j, "EvaluationType").Equals(evTypeRefs[i]))
                    {
                        double val = ds.GetReal(j, "Value");
                        if(val != double.MinValue)
                            sum += val;
                    }
                }
                ret.AddEmptyRow(evTypeRefs[i]);
                ret.SetValue(ret.Count - 1, "Value", sum);
            }
            return ret;
        }

        /// <summary>
        /// Copies every stored indicator of aFromRef in the current aspect onto aToRef as new
        /// instances. Rows with an empty or unknown indicator type are skipped. All selected
        /// columns, custom properties included, are copied before Object and Aspect are
        /// overwritten; computed and externally computed types receive a fresh UpdateTime.
        /// </summary>
        public virtual void CopyIndicators(AlfaReference aFromRef, AlfaReference aToRef)
        {
            AlfaSql anSql = new AlfaSql(indClassName, "Name,EvaluationType,IndicatorType,Value,SemanticValue,Comments,UpdateTime" + GetIndicatorCustomProperties());
            anSql.Where = "(AND Object Contains '" + aFromRef + "' ";
            if (!aspect.IsEmpty)
                anSql.Where += "Aspect Contains '" + aspect + "' ";
            else
                anSql.Where += "Aspect IS NULL ";

            anSql.Where += ")";

            AlfaDataSet ds = Cntx.GetDataSet(anSql);
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;

            // One timestamp shared by every copied computed indicator.
            DateTime methodStartTime = DateTime.Now;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference indRef = ds.GetReference(i, "IndicatorType");
                if (indRef.IsEmpty) continue;
                IndicatorType indType = this.GetIndicatorType(indRef);
                if (indType == null) continue;

                AlfaInstance anInst = Cntx.CreateInstance(indClassName);
                for (int column = 0; column < ds.Columns.Count; column++)
                {
                    string columnName = ds.Columns[column];
                    anInst.PutValue(columnName, ds.GetValue(i, columnName));
                }
                anInst.PutValue("Object", aToRef);
                if (!aspect.IsEmpty)
                    anInst.PutValue("Aspect", aspect);

                if (indType.IsComputation || indType.ExternComputed)
                    anInst.PutValue("UpdateTime", methodStartTime);
            }
        }

        #endregion Evaluation Management

        /// <summary>
        /// Reads the object's stored indicators in the current aspect together with the custom
        /// property columns; the input for CreateIndicatorDataSet and UpdateEvaluation.
        /// </summary>
        public virtual AlfaDataSet GetObjectIndicatorsDataSet(AlfaReference aSemRef)
        {
            AlfaSql anSql = new AlfaSql(indClassName, "EvaluationType,IndicatorType,Object,Value,Comments,UpdateTime" + GetIndicatorCustomProperties());
            anSql.Where = "(AND Object Contains '" + aSemRef + "' ";
            if (!aspect.IsEmpty)
                anSql.Where += "Aspect Contains '" + aspect + "' ";
            else
                anSql.Where += "Aspect IS NULL ";
            anSql.Where += ")";

            return Cntx.GetDataSet(anSql);
        }

        /// <summary>
        /// Same read, limited to one indicator type.
        /// </summary>
        public virtual AlfaDataSet GetObjectIndicatorsDataSet(AlfaReference aSemRef, AlfaReference anIndType)
        {
            AlfaSql anSql = new AlfaSql(indClassName, "EvaluationType,IndicatorType,Object,Value,Comments,UpdateTime" + GetIndicatorCustomProperties());
            anSql.Where = "(AND Object Contains '" + aSemRef + "' ";
            if (!aspect.IsEmpty)
                anSql.Where += "Aspect Contains '" + aspect + "' ";
            else
                anSql.Where += "Aspect IS NULL ";
            anSql.Where += "IndicatorType Contains '" + anIndType + "' ";
            anSql.Where += ")";

            return Cntx.GetDataSet(anSql);
        }

        /// <summary>
        /// Picks the display style for an indicator value. When the indicator type names a
        /// ColorValueUIItem, the style comes from the user's current UI theme and val plays no
        /// part; otherwise the indicator type maps the value to a style.
        /// </summary>
        public IList<EffectiveUIStyleAttribute> GetUIStyleFromIndicatorTypeByValue(AlfaReference indTypeRef, double val)
        {
            IndicatorType indType = GetIndicatorType(indTypeRef);
            UIItemQualifiedName colorItem = indType.ColorValueUIItem;
            if (colorItem != null)
            {
                return Cntx.ModelSource.ThemeManager.GetCurrentStyle(Cntx.ModelSource.User.GetCurrentUIThemeReference(Cntx.ModelSource), 
                                                                     colorItem.GroupName, 
                                                                     colorItem.ItemName);
            }
            else
            {
                return indType.GetIndicatorUIStyle(Cntx.ModelSource, val);
            }
        }

        /// <summary>
        /// Loads the stored indicators first, then builds the grid from them; indicatorsFilter is
        /// applied per indicator type.
        /// </summary>
        public virtual AlfaDataSet CreateIndicatorDataSet(AlfaReference aSemRef, bool bReadOnly, Func<IndicatorType, bool> indicatorsFilter = null)
        {
            AlfaDataSet dsIndicators = GetObjectIndicatorsDataSet(aSemRef);
            return CreateIndicatorDataSet(aSemRef, dsIndicators, bReadOnly, indicatorsFilter);
        }

        /// <summary>
        /// Builds the editable indicator grid of one object: one row per indicator type of each
        /// available evaluation type, referenced by the indicator type. Value holds semantic text
        /// and RealValue the number. When bCompute is on and the type is computable, the value is
        /// computed live and IndicatorRef, Comments and UpdateTime stay empty; otherwise the first
        /// stored row of that type supplies them. Returns null when no evaluation types apply.
        /// </summary>
        public virtual AlfaDataSet CreateIndicatorDataSet(AlfaReference aSemRef, AlfaDataSet dsIndicators,
                    bool bReadOnly, Func<IndicatorType, bool> indicatorsFilter)
        {
            AlfaClass aClass = Cntx.ModelSource.FindClassByName(indClassName);
            AlfaPropertyArray indProps = aClass.PublicProperties;

            AlfaDataSet dsEvTypes = GetAvaliableEvaluationTypes(aSemRef);
            if (dsEvTypes == null || dsEvTypes.Count == 0) return null;

            // For the global host object only global evaluation types or global indicator types
            // are listed.
            bool bCheckGlobal = (Cntx.GetClassName(aSemRef) == EvaluationManager.GlobalIndicatorHostClass);

            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("Evaluation", AlfaValueType.String);
            ds.AddColumn(EvaluationManager.IndicatorClassName, AlfaValueType.String);
            ds.AddColumn("Value", AlfaValueType.String);
            ds.AddColumn("EvaluationType", AlfaValueType.Reference);
            ds.AddColumn("Comments", AlfaValueType.Memo);
            ds.AddColumn("RealValue", AlfaValueType.Real);
            ds.AddColumn("IndicatorRef", AlfaValueType.Reference);
            ds.AddColumn("UpdateTime", AlfaValueType.DateTime);
            ds.AddColumn("Computable", AlfaValueType.Boolean);

            // Custom properties of the indicator class become extra columns named like the
            // properties, so values can be copied from stored rows by name.
            for (int i = 0; i < indProps.Count; i++)
            {
                AlfaProperty prop = indProps[i];
                ds.AddColumn(prop.Name, prop.Type);
            }

            // A fresh info object, so column and cell settings below start from nothing.
            ds.Info = new AlfaDataSetInfo();

            for (int i = 0; i < dsEvTypes.Count; i++)
            {
                EvaluationType evType = GetEvaluationType(dsEvTypes[i].Reference);

                if (evType == null) continue;
                // Evaluation types without indicator types produce neither rows nor a group
                // caption.
                if(evType.IndicatorTypes.Count == 0) continue;
             
                // Marks the first indicator row of each evaluation type; only that row gets the
                // evaluation name and its hint.
                bool bFirst = true;
                int colIndex1 = ds.Columns.IndexOf("Evaluation");
                int colIndex2 = ds.Columns.IndexOf("Value");  
                for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                {
                    IndicatorType indType = evType.IndicatorTypes[j];
                    if (bCheckGlobal && !evType.IsGlobal && !indType.IsGlobal)
                        continue;

                    if (indicatorsFilter != null)
                    {
                        if (!indicatorsFilter(indType)) continue;
                    }

                    DateTime lastUpdate = DateTime.MinValue;
                    // double.MinValue stands for no value and flows unchanged into RealValue and
                    // GetSemanticValueTr.
                    double val = double.MinValue;                   
                    string comment = "";
                    AlfaReference indRef = AlfaReference.Empty;
                    int rowIndex = -1;

                    if (indType.IsComputable && bCompute)
                    {
                        val = GetIndicatorComputedValue(aSemRef, indType);
                    }
                    else
                    {
                        // Linear search over stored rows; the first row with this indicator type
                        // wins.
                        for (int k = 0; k < dsIndicators.Count; k++)
                        {
                            AlfaReference indTypeRef = dsIndicators.GetReference(k, "IndicatorType");
                            if (indTypeRef.Equals(indType.Reference))
                            {
                                indRef = dsIndicators[k].Reference;
                                comment = dsIndicators.GetString(k, "Comments");
                                val = dsIndicators.GetReal(k, "Value");
                                rowIndex = k;
                                lastUpdate = dsIndicators.GetDate(k, "UpdateTime");
                                break;
                            }
                        }
                    }

                    // fill ROW WITH DATA
                    AlfaDataSetRow dsRow = ds.AddEmptyRow(indType.Reference);

                    #region Custom EvaluationType
                    // Non-editable types get a Bisque row and read-only cells, with the Evaluation
                    // cell white; Computable is set only for computation types, and
                    // MarkEditableIndicators reads that flag.
                    if(!indType.IsEditable)
                    {
                        dsRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Bisque);
                        if (indType.IsComputation)
                        {
                            ds.SetValue(ds.Count - 1, "Computable", true);
                        } 
                        
                        for (int colIdx = 0; colIdx < dsRow.Values.Count; colIdx++)
                        {
                            var cellInfo = dsRow.CreateCellInfo(colIdx, true);

                            if (colIdx == colIndex1)
                                cellInfo.BgColor = System.Drawing.Color.White;
                        }
                    }
                    #endregion
                    ds.SetValue(ds.Count - 1, "EvaluationType", evType.Reference);
                    ds.SetValue(ds.Count - 1, "RealValue", val);

                    if (!indRef.IsEmpty)
                        ds.SetValue(ds.Count - 1, "IndicatorRef", indRef);

                    // Custom property values are copied only when a stored row was found.
                    if(rowIndex != -1 && indProps.Count > 0)
                    {
                        for(int k = 0; k < indProps.Count; k++)
                        {
                            string propName = indProps[k].Name;
                            ds.SetValue(ds.Count - 1, propName, dsIndicators.GetValue(rowIndex, propName));
                        }
                    }


                    // Semantic text is derived from the final number, whether computed or stored.
                    AlfaStrValue semVal = indType.GetSemanticValueTr(val);

                    // Value stays read-only for non-editable types even when bReadOnly is false.
                    if (!indType.IsEditable)
                    {
                        AlfaDataSetCellInfo cellInfo = ds.Rows[ds.Count - 1].GetCellInfo(colIndex2);
                        if (cellInfo == null)
                            ds.CreateCellInfo(ds.Count - 1, colIndex2, true);
                        else
                            cellInfo.ReadOnly = true;
                    }
                    else
                    {
                        AlfaDataSet dsRange = indType.RangeDataSet;
                        if (dsRange != null)
                        {
                            // Each row gets its own copy of the range, so selections do not touch
                            // the shared RangeDataSet. All items are deselected, then the one
                            // matching the current semantic text is selected; a change submits the
                            // whole data set.
                            if (!bReadOnly)
                            {
                                AlfaDataSet newDsRange = new AlfaDataSet();
                                newDsRange.CopyFrom(dsRange);
                                AlfaDataSetCellInfo ci = ds.CreateCellInfo(ds.Count - 1, ds.Columns.IndexOf("Value"), newDsRange);
                                ci.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
                                ci.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                                newDsRange.SelectAll(false);
                                if (semVal.Defined())
                                    newDsRange.Select(semVal.ToTranslatedString(), true);
                            }
                        }
                        else
                        {
                            // Editable types without a range get a free-entry Value cell unless
                            // the grid is read-only.
                            if (!bReadOnly && indType.IsEditable)
                                ds.CreateCellInfo(ds.Count - 1, ds.Columns.IndexOf("Value"), false);
                        }
                    }
                    if (bFirst)
                    {
                        // FILL EVALUATION TYPE NAME
                        dsRow.Values[colIndex1].Set(evType.Name);
                    }
                    // FILL INDICATOR TYPE NAME
                    dsRow.Values[ds.Columns.IndexOf(EvaluationManager.IndicatorClassName)].Set(indType.Name + 
                                                                                                indType.MeasurementUnitSuffix);

                    // FILL INDICATOR VALUE
                    dsRow.Values[colIndex2] = semVal;
                    
                    if (comment != "")
                        dsRow.Values[ds.Columns.IndexOf("Comments")].Set(comment);

                    // DateTime.MinValue is written when no stored row was found or the value was
                    // computed.
                    dsRow.Values[ds.Columns.IndexOf("UpdateTime")].Set(lastUpdate);

                    AlfaDataSetCellInfo ci1 = ds.GetCellInfo(ds.Count - 1, ds.Columns.IndexOf(EvaluationManager.IndicatorClassName));
                    if (ci1 == null)
                        ci1 = ds.CreateCellInfo(ds.Count - 1, ds.Columns.IndexOf(EvaluationManager.IndicatorClassName), true);

                    ci1.Hint = indType.Comments;

                    if (bFirst)
                    {
                        bFirst = false;
                        ci1 = ds.GetCellInfo(ds.Count - 1, ds.Columns.IndexOf("Evaluation"));
                        if (ci1 == null)
                            ci1 = ds.CreateCellInfo(ds.Count - 1, ds.Columns.IndexOf("Evaluation"), true);

                        ci1.Hint = evType.Comments;
                    }
                }
            }

            // Only Value and Comments follow bReadOnly; Evaluation, Indicator, Last Update and
            // custom columns are always read-only. RealValue, EvaluationType, IndicatorRef and
            // Computable receive no column info here.
            ds.Info.CreateColInfo(Tr.Translate("Evaluation"), ds.Columns.IndexOf("Evaluation"), 20, true);
            ds.Info.CreateColInfo(Tr.Translate(EvaluationManager.IndicatorClassName), ds.Columns.IndexOf(EvaluationManager.IndicatorClassName), 20, true);
            ds.Info.CreateColInfo(Tr.Translate("Value"), ds.Columns.IndexOf("Value"), 20, bReadOnly);
            ds.Info.CreateColInfo(Tr.Translate("Comments"), ds.Columns.IndexOf("Comments"), 30, bReadOnly);
            ds.Info.CreateColInfo(Tr.Translate("Last Update"), ds.Columns.IndexOf("UpdateTime"), 10, true);

            for (int i = 0; i < indProps.Count; i++)
            {
                string propName = indProps[i].Name;
                string propCaption = Tr.TranslateMM(aClass.GetPropertyCaption(indProps[i], true));
                ds.Info.CreateColInfo(propCaption, ds.Columns.IndexOf(propName), 10, true);
            }

            return ds;
        }

        /// <summary>
        /// Denies access when there is no current profile. Otherwise an evaluation type with no
        /// allowed profiles is open to everyone, and one with a list only to the profiles on it.
        /// </summary>
        public bool HasAccessToEvaluationType(AlfaReference evTypeRef)
        {
            AlfaReference curProfileRef = Cntx.ModelSource.User?.CurrentProfile?.Reference;
            if (AlfaReference.IsNullOrEmpty(curProfileRef)) return false;
            AlfaRefArray allowedProfiles = GetHash().GetAllowedProfilesForEvaluationType(evTypeRef, cntx);
            return allowedProfiles.Count == 0 || allowedProfiles.Contains(curProfileRef);
        }

        /// <summary>
        /// Removes grid rows the current user profile may not see, driven by each row's
        /// EvaluationType. Rows with an empty evaluation type are always removed, and so are rows
        /// whose evaluation type lists profiles without the current one. Rows whose type lists no
        /// profiles, or was not returned by the lookup, stay. A grid without the column is left
        /// alone.
        /// </summary>
        public void FilterIndicatorDataSetByUserProfiles(AlfaDataSet ds)
        {
            if (ds.GetColIndex("EvaluationType") == -1) return;
            AlfaRefArray evTypeRefs = ds.GetColumnRefArray("EvaluationType");
            // One lookup row per distinct evaluation type; the Hashtable maps each to its
            // UserProfiles list.
            evTypeRefs.RemoveDuplications();
            if (evTypeRefs.Count == 0) return;
            AlfaDataSet dsEvTypes = cntx.GetDataSet(evTypeRefs, "UserProfiles", "");
            Hashtable hash = new Hashtable();

            for (int i = 0; i < dsEvTypes.Count; i++)
            {
                if (!hash.Contains(dsEvTypes[i].Reference))
                {
                    AlfaRefArray profileRefs = dsEvTypes.GetRefArray(i, "UserProfiles");
                    hash.Add(dsEvTypes[i].Reference, profileRefs);
                }
            }
            AlfaReference curProfileRef = Cntx.GetCurrentUserProfile();
            // Iterates backwards so removing rows keeps the remaining indexes valid.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                AlfaReference evTypeRef = ds.GetReference(i, "EvaluationType");
                if (evTypeRef.IsEmpty)
                {
                    ds.Rows.RemoveAt(i);
                    continue;
                }
                evTypeRefs = (AlfaRefArray)hash[evTypeRef];
                if (evTypeRefs != null && evTypeRefs.Count > 0 && !evTypeRefs.Contains(curProfileRef))
                {
                    ds.Rows.RemoveAt(i);
                    continue;
                }
            }
        }

        /// <summary>
        /// Same filter for grids whose own row reference is the evaluation type, such as
        /// evaluation-type lists.
        /// </summary>
        public void FilterEvaluationTypesByUserProfiles(AlfaDataSet ds)
        {
            AlfaRefArray evTypeRefs = ds.GetRowsReferences();
            evTypeRefs.RemoveDuplications();
            if (evTypeRefs.Count == 0)
                return;

            var dsEvTypes = cntx.GetDataSet(evTypeRefs, "UserProfiles", "");
            Hashtable hash = new Hashtable();

            for (int i = 0; i < dsEvTypes.Count; i++)
            {
                if (!hash.Contains(dsEvTypes[i].Reference))
                {
                    AlfaRefArray profileRefs = dsEvTypes.GetRefArray(i, "UserProfiles");
                    hash.Add(dsEvTypes[i].Reference, profileRefs);
                }
            }

            AlfaReference curProfileRef = Cntx.GetCurrentUserProfile();
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                AlfaReference evTypeRef = ds[i].Reference;
                if (evTypeRef.IsEmpty)
                {
                    ds.Rows.RemoveAt(i);
                    continue;
                }
                evTypeRefs = (AlfaRefArray)hash[evTypeRef];
                if (evTypeRefs != null && evTypeRefs.Count > 0 && !evTypeRefs.Contains(curProfileRef))
                {
                    ds.Rows.RemoveAt(i);
                    continue;
                }
            }
        }


        /// <summary>
        /// Same filter applied in place to an array of evaluation type references; the caller's
        /// array also loses empty and duplicate entries beforehand.
        /// </summary>
        public void FilterEvaluationTypesByUserProfiles(AlfaRefArray typeRefs)
        {
            if (typeRefs.Count == 0) return;
            typeRefs.RemoveEmpty();
            typeRefs.RemoveDuplications();

            var dsEvTypes = cntx.GetDataSet(typeRefs, "UserProfiles", "");

            Hashtable hash = new Hashtable();

            for (int i = 0; i < dsEvTypes.Count; i++)
            {
                if (!hash.Contains(dsEvTypes[i].Reference))
                {
                    AlfaRefArray profileRefs = dsEvTypes.GetRefArray(i, "UserProfiles");
                    hash.Add(dsEvTypes[i].Reference, profileRefs);
                }
            }
            
            AlfaReference curProfileRef = Cntx.GetCurrentUserProfile();
            for (int i = typeRefs.Count-1; i >= 0; i--)
            {
                AlfaReference evTypeRef = typeRefs[i];
                if (evTypeRef.IsEmpty)
                {
                    typeRefs.RemoveAt(i);
                    continue;
                }
                AlfaRefArray evTypeRefsTmp = (AlfaRefArray)hash[evTypeRef];
                if (evTypeRefsTmp != null && evTypeRefsTmp.Count > 0 && !evTypeRefsTmp.Contains(curProfileRef))
                {
                    typeRefs.RemoveAt(i);
                    continue;
                }
            }
        }

        /// <summary>
        /// Runs a rule implemented in code. The type is loaded by assembly and class name, the
        /// method must be public, an instance is made through the parameterless constructor, and an
        /// instance SetContext method must exist and receives the context. The method gets this
        /// manager, the object, the indicator type and the rule, and its result must unbox to
        /// double. Any missing piece gives double.MinValue; exceptions are logged and give
        /// double.MinValue too, unscaled.
        /// </summary>
        protected double ExecuteRuleCodeHandler(AlfaReference aSemRef, IndicatorType anIndType, IndicatorTypeComputationRule aRule)
        {
            try
            {
                string assemblyName = aRule.Assembly;
                string className = aRule.AssemblyClass;
                string methodName = aRule.AssemblyMethod;
                System.Type aType = Cntx.ModelSource.AssemblyManager.GetClass(assemblyName, className);
                if (aType == null) return double.MinValue;
                MethodInfo mi = aType.GetMethod(methodName);
                if (mi == null) return double.MinValue;

                object obj = aType.InvokeMember("",
                BindingFlags.CreateInstance
                | BindingFlags.Instance
                | BindingFlags.Public
                | BindingFlags.NonPublic,
                null,
                null,
                null);

                MethodInfo socm = obj.GetType().GetMethod("SetContext",
                BindingFlags.Instance
                | BindingFlags.Public
                | BindingFlags.NonPublic);

                if (socm == null) return double.MinValue;

                socm.Invoke(obj, new object[] { Cntx });
                return (double)mi.Invoke(obj, new object[] { this, aSemRef, anIndType, aRule });
            }
            catch (Exception e)
            {
                if (Cntx.LogWriter != null)
                {
                    Cntx.LogWriter.WriteError(e);
                }
            }
            return double.MinValue;
        }

        /// <summary>
        /// Public entry: each call starts a new calculation chain for loop detection, while
        /// memoised values in calculatorHash persist until cleared.
        /// </summary>
        public double GetIndicatorComputedValue(AlfaReference aSemRef, IndicatorType anIndType, Hashtable tmpComputation = null,
                                                bool bComputeRulesWithoutBaseClass = false)
        {
            if (!bCompute) return double.MinValue;

            CalculationSteps steps = new CalculationSteps();

            return GetIndicatorComputedValue(aSemRef, anIndType, steps, tmpComputation, bComputeRulesWithoutBaseClass);    
        }

        /// <summary>
        /// Computes one indicator value for one object. Order: memo lookup, rule selection, code
        /// rule, ValueByQuery, loop check, Count, PropertyValue, then aggregation of other
        /// indicators over related objects. double.MinValue means no value, and most paths pass the
        /// result through GetScaledValue. The finally block memoises whatever retVal holds when
        /// leaving, double.MinValue after an exception included, so the same object and type are
        /// not retried within the run.
        /// </summary>
        protected double GetIndicatorComputedValue(AlfaReference aSemRef, IndicatorType anIndType, CalculationSteps aCalculationSteps, 
                                                   Hashtable tmpComputation = null, bool bGetRulesWithoutBaseClass = false)
        {
            if (!bCompute) return double.MinValue;

            // Use calculatorHash for trying to get value ... 
            object val = calculatorHash[aSemRef.ToString() + "_" + anIndType.Reference.ToRefString()];
            // The memo is checked before anything else, so a value computed earlier in the same
            // run is reused without rule or query work.
            if (val != null)
            {
                return (double)val;
            }

            // The indicator type picks the rule matching the object; bGetRulesWithoutBaseClass
            // also admits rules without a base class. No rule means double.MinValue, unscaled and
            // not memoised, since this return happens before the try block.
            IndicatorTypeComputationRule rule = anIndType.GetComputationRule(Cntx, aSemRef, bGetRulesWithoutBaseClass);
            if (rule == null) return double.MinValue;

            // Calculate a value and save it in calculatorHash...
            double retVal = double.MinValue;
            try
            {
                // Code rules return unscaled and skip loop detection; finally still memoises the
                // result.
                if (rule.Assembly != "" && rule.AssemblyClass != "" && rule.AssemblyMethod != "")
                {
                    retVal = ExecuteRuleCodeHandler(aSemRef, anIndType, rule);
                    return retVal;
                }

                // ValueByQuery uses only the first parsed query and returns from this region in
                // every case.
                if (rule.IndicatorsComputation == "ValueByQuery")
                {
                    #region ValueByQuery
                    try
                    {
                        if (rule.ParsedQueries.Count > 0)
                        {
                            string parsedQuery = rule.ParsedQueries[0];
                            // In flex runs, the value precomputed for all objects arrives in
                            // tmpComputation under object, evaluation type, indicator type and
                            // rule joined by IndicatorsFlexHashKeySep. A Real or Integer hit is
                            // scaled and returned, an undefined number returns the scaled
                            // double.MinValue, and any other value type or a missing key falls
                            // through to running the query for this object alone.
                            if(tmpComputation != null)
                            {
                                string tmpKeySep = IndicatorsFlexHashKeySep;
                                string s1 = aSemRef.ToString() + tmpKeySep + anIndType.EvaluationType.Reference.ToString() + tmpKeySep + 
                                    anIndType.Reference.ToString() + tmpKeySep + 
                                    rule.Refstr.ToString();
                                AlfaValue result = (AlfaValue)tmpComputation[s1];

                                if (result != null)
                                {
                                    if (result.Type == AlfaValueType.Real || result.Type == AlfaValueType.Integer)
                                    {
                                        if(!result.Defined())
                                        {
                                            retVal = double.MinValue;
                                            retVal = rule.GetScaledValue(retVal);
                                            return retVal;
                                        } 
                                        else
                                        {
                                            if (result.Type == AlfaValueType.Real)
                                            {
                                                retVal = ((AlfaRealValue)result).Datum;
                                                retVal = rule.GetScaledValue(retVal);
                                                return retVal;
                                            }
                                            if (result.Type == AlfaValueType.Integer)
                                            {
                                                retVal = ((AlfaIntValue)result).Datum;
                                                retVal = rule.GetScaledValue(retVal);
                                                return retVal;
                                            }
                                        }                                       
                                    }                                    
                                } 
                            }

                            AlfaDataSet ds = null;
                            // AQL is parametrized with the object as base and then run; parse time
                            // and run time are added to statistic.
                            if (AlfaSqlParser.IsAQL(parsedQuery))
                            {
                                DateTime dtstart = DateTime.Now;
                                parsedQuery = AlfaSql.GetParametrizedSql(Cntx.ModelSource, parsedQuery, aSemRef, AlfaReference.Empty, null);

                                statistic.TextParsing += DateTime.Now.Subtract(dtstart).TotalMilliseconds;
                                dtstart = DateTime.Now;
                                ds = Cntx.ModelSource.GetDataSet(parsedQuery);
                                statistic.SqlExecution += DateTime.Now.Subtract(dtstart).TotalMilliseconds;
                            }
                            else
                            {
                                var dtstart = DateTime.Now;
                                // Native SQL loses the marker text, and only SELECT statements or
                                // stored procedure calls are accepted; anything else throws an
                                // AlfaSolutionException that ends in the outer catch and yields
                                // the scaled double.MinValue.
                                parsedQuery = parsedQuery.Replace("BRIRITOR_QUERY_NATIVESQL", "");


                                // check for query parameters
                                // at least == @BASE are required
                                var (isStoredProcedure, _) = NativeSqlParser.IsStoredProcedure(parsedQuery);
                                if (!NativeSqlParser.IsSelectStatement(parsedQuery, Cntx.ModelSource) && 
                                    !isStoredProcedure)
                                {
                                    throw new AlfaSolutionException(Tr.Translate("Only SELECT statements in native SQL are allowed."));
                                }

                                // Both :BASE and @BASE spellings end up as the @BASE parameter;
                                // stored procedures receive the plain reference string, SELECT
                                // statements its SQL-string form.
                                parsedQuery = parsedQuery.Replace(@":BASE", @"@BASE");
                                var paramToQueryHash = new NameValueCollection();
                                if(NativeSqlParser.IsStoredProcedure(parsedQuery).isStoredProcedure)
                                    paramToQueryHash.Add(@"@BASE", aSemRef.ToString());
                                else
                                    paramToQueryHash.Add(@"@BASE", aSemRef.ToSqlString());

                                var ce = new GeneralQueryExecutor(Cntx.ModelSource);
                                ce.SetRowReference = false;

                                // A failing native query is logged with rule, indicator type,
                                // object and query text; ds stays null and the scaled
                                // double.MinValue follows.
                                try
                                {
                                    ds = ce.GetDataSetByNativeQuery(parsedQuery, paramToQueryHash);
                                }
                                catch(Exception e)
                                {
                                    if (Cntx.LogWriter != null)
                                    {
                                        Cntx.LogWriter.WriteError(string.Format(Tr.Translate("Error executing computational rule {0} for indicator type {1} and object {2}: ") +
                                        Environment.NewLine +
                                        Tr.Translate("Exception: {3},") + Environment.NewLine +
                                        Tr.Translate("Query: {4}."), rule.Name, anIndType.Name, aSemRef, e.Message, parsedQuery));
                                    }
                                    LogHelper.WriteError(LogSubjects.Database, e.Message, e);
                                }
                                                                
                                statistic.TextParsing += DateTime.Now.Subtract(dtstart).TotalMilliseconds;
                                dtstart = DateTime.Now;
                                var ts = DateTime.Now.Subtract(dtstart);
                                var sqlExecTime = ts.TotalMilliseconds;
                                statistic.SqlExecution += sqlExecTime;
                                statistic.AddSqlTime(parsedQuery, sqlExecTime);
                            }

                            // Only the first cell of the first row counts, and only when it is a
                            // defined Real or Integer; anything else falls through.
                            if (!AlfaDataSet.IsNullOrEmpty(ds))
                            {
                                AlfaValue resVal = ds[0][0];
                                if (resVal.Defined() && resVal.Type == AlfaValueType.Real)
                                {
                                    retVal = ((AlfaRealValue)resVal).Datum;                                  
                                    retVal = rule.GetScaledValue(retVal);
                                    return retVal;
                                }
                                if (resVal.Defined() && resVal.Type == AlfaValueType.Integer)
                                {
                                    retVal = ((AlfaIntValue)resVal).Datum;
                                    retVal = rule.GetScaledValue(retVal);
                                    return retVal;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (Cntx.LogWriter != null)
                        {
                            Cntx.LogWriter.WriteError(e);
                        }
                    }
                    // Common exit for failures and for empty or non-numeric results.
                    retVal = double.MinValue;
                    retVal = rule.GetScaledValue(retVal);
                    return retVal;
                    #endregion ValueByQuery
                }

                // Loop detection: the chain records every indicator type and object entered
                // through aggregation during this top-level call. Meeting the same indicator type
                // again for the same object throws an AlfaSolutionException naming the base
                // indicator type, the repeated type, the step before its first occurrence and the
                // last step. Only the first chain entry of that type is compared with the object.
                int indexOfStep = aCalculationSteps.GetIndexByIndicatorType(anIndType);
                if (indexOfStep != -1)
                {
                    CalculationStep step2 = aCalculationSteps[indexOfStep];
                    if (step2.Reference == aSemRef)
                    {
                        string exceptionMsg = "A loop has been detected while calculating the aggregating evaluations for the object.";
                        if (aCalculationSteps.Count > 0)
                            exceptionMsg += "\r\n Affected Base Indicator Type: '" + aCalculationSteps[0].IndicatorType.Name + "'";
                        exceptionMsg += " \r\n Multi-occurring indicator type: '" + anIndType.Name + "'";

                        if (aCalculationSteps.Count > 0)
                        {
                            string calcStepStr = "";
                            CalculationStep step3;
                            if (indexOfStep > 0)
                            {
                                step3 = aCalculationSteps[indexOfStep - 1];
                                calcStepStr = " <" + step3.IndicatorType.Name + "> ";
                                calcStepStr += " <" + step3.Rule.Name + "> <" + step2.IndicatorType.Name + ">";
                                exceptionMsg += " \r\n " + calcStepStr;
                            }
                            step3 = aCalculationSteps[aCalculationSteps.Count - 1];
                            calcStepStr = "<" + step3.IndicatorType.Name + ">";
                            calcStepStr += " <" + step3.Rule.Name + "> <" + anIndType.Name + ">";
                            exceptionMsg += " \r\n " + calcStepStr;
                        }
                        throw new AlfaSolutionException(exceptionMsg);
                    }
                }
                // Steps are appended and never removed, so the chain keeps growing for the rest of
                // the top-level call.
                CalculationStep aCalcStep = new CalculationStep(anIndType, aSemRef, rule);
                aCalculationSteps.Add(aCalcStep);

                // A rule whose base class is unknown gives double.MinValue without scaling.
                AlfaClass aClass = Cntx.ModelSource.FindClassByName(rule.BaseClass);
                if (aClass == null) 
                    return retVal;

                AlfaProperty aProp = aClass.GlobalProperties.Find(rule.BaseProperty);
                // Count: the number of non-empty references returned by the rule's queries, or
                // held by the base reference property. Example: a property with three references,
                // one of them empty, gives 2. With neither queries nor a reference property,
                // retVal stays double.MinValue before scaling.
                if (rule.ObjectComputation == "Count")
                {
                    #region Count indicator computation

                    if (rule.ParsedQueries.Count > 0)
                    {
                        // 0. base case: rule based on queries
                        AlfaRefArray objRefs = GetQueriesReferences(rule, aSemRef);
                        objRefs.RemoveEmpty();
                        retVal = objRefs.Count;
                    }
                    else if (aProp != null && aProp.IsReference())
                    {
                        AlfaRefArray refs = Cntx.GetRefArrayValue(aSemRef, rule.BaseProperty);
                        refs.RemoveEmpty();
                        retVal = refs.Count;
                    }
                    retVal = rule.GetScaledValue(retVal);
                    return retVal;
                    #endregion
                }

                // PropertyValue reads the base property of the object itself. An Integer
                // int.MinValue maps to double.MinValue. A string is cut at its first hyphen and
                // parsed with invariant culture allowing sign and decimal point, so 4.5 - high
                // gives 4.5, returned unscaled; unparsable text, or text starting with a hyphen,
                // gives double.MinValue. An empty string and other property types end as the
                // scaled double.MinValue.
                if (rule.ObjectComputation == "PropertyValue")
                {
                    #region pass
                    if (aProp == null)
                    {
                        return retVal;
                    }
                    switch (aProp.Type)
                    {
                        case AlfaValueType.Integer:
                            {
                                int intVal = Cntx.GetIntValue(aSemRef, rule.BaseProperty);
                                if (intVal == int.MinValue)
                                {
                                    retVal = double.MinValue;
                                }
                                else
                                {
                                    retVal = intVal;
                                }
                            }
                            break;

                        case AlfaValueType.Real:
                            retVal = Cntx.GetRealValue(aSemRef, rule.BaseProperty);
                            break;

                        case AlfaValueType.String:
                            string strVal = Cntx.GetStrValue(aSemRef, rule.BaseProperty);
                            if (strVal != "")
                            {
                                int index = strVal.IndexOf("-");
                                if (index != -1)
                                    strVal = strVal.Substring(0, index).Trim();
                                double numV;
                                if (double.TryParse(strVal, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out numV))
                                    return numV;
                                else
                                    return double.MinValue;
                            }
                            break;

                    }
                    retVal = rule.GetScaledValue(retVal);
                    return retVal;
                    #endregion
                }

                // Aggregation rules list the indicator types to combine; an empty list means no
                // value.
                AlfaRefArray anIndTypeRefs = rule.GetIndicatorTypeRefs();
                if (anIndTypeRefs.Count == 0) 
                    return retVal;

                AlfaRefArray objectsRefs = new AlfaRefArray();
                // Objects to aggregate over come from the rule's queries, else from the base
                // reference property, else, when the rule has no base property, the object itself.
                // A non-reference base property leaves the list empty and gives no value.
                if (rule.ParsedQueries.Count > 0)
                {
                    objectsRefs = GetQueriesReferences(rule, aSemRef);
                    objectsRefs.RemoveEmpty();
                }
                else if (aProp != null)
                {
                    if (aProp.IsReference())
                    {
                        objectsRefs = Cntx.GetRefArrayValue(aSemRef, rule.BaseProperty);
                        objectsRefs.RemoveEmpty();
                    }
                }
                else
                {
                    objectsRefs.Add(aSemRef);
                }

                if (objectsRefs.Count == 0)
                    return retVal;

                AlfaRealArray vals = new AlfaRealArray();
                EvaluationDataHash mainHash = GetHash();

                // Per object, collects one value per listed indicator type: memoised values first,
                // then one query for stored indicator rows of the remaining types in the current
                // aspect. Objects with no values at all are skipped and contribute nothing.
                for (int i = 0; i < objectsRefs.Count; i++)
                {
                    AlfaDataSet firstEvTypeDs = Cntx.CreateDataSet();
                    firstEvTypeDs.AddColumn("IndicatorType", AlfaValueType.Reference);
                    firstEvTypeDs.AddColumn("Value", AlfaValueType.Real);

                    AlfaRefArray indTypeRefsForSql = new AlfaRefArray(anIndTypeRefs.Count);

                    for (int j = 0; j < anIndTypeRefs.Count; j++)
                    {
                        // Memo hits become rows so the switch below treats them like stored
                        // values.
                        object computedVal = calculatorHash[objectsRefs[i] + "_" + anIndTypeRefs[j]];
                        if(computedVal != null)
                        {
                            firstEvTypeDs.AddEmptyRow();
                            firstEvTypeDs[firstEvTypeDs.Count - 1][0].Set(anIndTypeRefs[j]);
                            firstEvTypeDs[firstEvTypeDs.Count - 1][1].Set((double)computedVal);
                        } 
                        else
                        {
                            indTypeRefsForSql.Add(anIndTypeRefs[j]);
                        }
                    }
                    
                    if (indTypeRefsForSql.Count > 0)
                    {
                        string sqlToIndType = indClassName + ".IndicatorType," + indClassName + ".Value";
                        AlfaSql anSql = new AlfaSql("IndicatorType", sqlToIndType);
                        anSql.Join = "LEFTJOIN " + indClassName + " ON " + indClassName + ".IndicatorType = IndicatorType.REFSTR";
                        anSql.Where = "(AND " + indClassName + ".Object Contains '" + objectsRefs[i] + "' ";
                        if (!aspect.IsEmpty)
                            anSql.Where += indClassName + ".Aspect Contains '" + aspect + "' ";
                        else
                            anSql.Where += indClassName + ".Aspect IS NULL ";

                        anSql.Where += "IndicatorType.REFSTR CONTAINSOR '" + indTypeRefsForSql.ToCommaString() + "'";
                      
                        anSql.Where += ")";

                        DateTime d1 = DateTime.Now;
                        AlfaDataSet ds = Cntx.GetDataSet(anSql);
                        statistic.SqlExecution += DateTime.Now.Subtract(d1).TotalMilliseconds;

                        if (ds.Count > 0)
                            firstEvTypeDs.AddDataSet(ds, false);
                    }
                    if (firstEvTypeDs.Count == 0)
                        continue;

                    #region switch pass
                    switch (rule.IndicatorsComputation)
                    {
                        // Average across indicator types for this object. Each computable type is
                        // recomputed recursively, memo first, and the stored value is used when
                        // that gives double.MinValue; undefined values are left out. Example: 2, 4
                        // and undefined give 3; all undefined adds nothing for this object.
                        case "Average":
                            #region Average
                            int cnt = 0;
                            double sum = 0;
                            for (int j = 0; j < firstEvTypeDs.Count; j++)
                            {
                                
                                AlfaReference indRef = firstEvTypeDs.GetReference(j, "IndicatorType");
                                IndicatorType indTypeToComp = mainHash.GetIndicatorType(indRef);
                                double indValue = double.MinValue;
                                if (indTypeToComp != null && indTypeToComp.IsComputable && bCompute)
                                {
                                    indValue = GetIndicatorComputedValue(objectsRefs[i], indTypeToComp, aCalculationSteps, null, bGetRulesWithoutBaseClass);
                                }
                                if (indValue == double.MinValue)
                                {
                                    indValue = firstEvTypeDs.GetReal(j, "Value");
                                }
                                if (indValue != double.MinValue)
                                {
                                    sum += indValue;
                                    cnt++;
                                }
                            }
                            if (cnt > 0)
                                vals.Add(sum / (cnt * 1.0));
                            #endregion
                            break;

                        // Sum: undefined values are left out, and all undefined still adds 0 for
                        // this object.
                        case "Sum":
                            #region Sum
                            double sumVal = 0;
                            for (int j = 0; j < firstEvTypeDs.Count; j++)
                            {
                                AlfaReference indRef = firstEvTypeDs.GetReference(j, "IndicatorType");
                                IndicatorType indTypeToComp = mainHash.GetIndicatorType(indRef);
                                double indValue = double.MinValue;
                                if (indTypeToComp != null && indTypeToComp.IsComputable)
                                {
                                    indValue = GetIndicatorComputedValue(objectsRefs[i], indTypeToComp, aCalculationSteps, null, bGetRulesWithoutBaseClass);
                                }
                                if (indValue == double.MinValue)
                                {
                                    indValue = firstEvTypeDs.GetReal(j, "Value");
                                }
                                if (indValue != double.MinValue)
                                {
                                    sumVal += indValue;
                                }
                            }
                            vals.Add(sumVal);
                            #endregion
                            break;

                        // Min starts at double.MaxValue and maps back to double.MinValue when no
                        // value was defined, which the object-level step then ignores.
                        case "Min":
                            #region Min
                            double minVal = double.MaxValue;
                            for (int j = 0; j < firstEvTypeDs.Count; j++)
                            {
                                AlfaReference indRef = firstEvTypeDs.GetReference(j, "IndicatorType");
                                IndicatorType indTypeToComp = mainHash.GetIndicatorType(indRef);
                                double indValue = double.MinValue;
                                if (indTypeToComp != null && indTypeToComp.IsComputable)
                                {
                                    indValue = GetIndicatorComputedValue(objectsRefs[i], indTypeToComp, aCalculationSteps, null, bGetRulesWithoutBaseClass);
                                }
                                if (indValue == double.MinValue)
                                {
                                    indValue = firstEvTypeDs.GetReal(j, "Value");
                                }
                                if (indValue != double.MinValue && indValue < minVal)
                                {
                                    minVal = indValue;
                                }
                            }
                            if (minVal == double.MaxValue) minVal = double.MinValue;
                            vals.Add(minVal);
                            #endregion
                            break;

                        // Max starts at double.MinValue, so all undefined leaves double.MinValue,
                        // ignored later.
                        case "Max":
                            #region Max
                            double maxVal = double.MinValue;
                            for (int j = 0; j < firstEvTypeDs.Count; j++)
                            {
                                AlfaReference indRef = firstEvTypeDs.GetReference(j, "IndicatorType");
                                IndicatorType indTypeToComp = mainHash.GetIndicatorType(indRef);
                                double indValue = double.MinValue;
                                if (indTypeToComp != null && indTypeToComp.IsComputable)
                                {
                                    indValue = GetIndicatorComputedValue(objectsRefs[i], indTypeToComp, aCalculationSteps, null, bGetRulesWithoutBaseClass);
                                }
                                if (indValue == double.MinValue)
                                {
                                    indValue = firstEvTypeDs.GetReal(j, "Value");
                                }
                                if (indValue != double.MinValue && indValue > maxVal)
                                {
                                    maxVal = indValue;
                                }
                            }
                            vals.Add(maxVal);
                            #endregion
                            break;
                    }
                    #endregion switch pass
                }
                // No object contributed a value, so the result is double.MinValue, unscaled.
                if (vals.Count == 0) return retVal;

                retVal = 0;
                // Combines per-object results by ObjectComputation, skipping double.MinValue
                // entries. Example for Average: 3, undefined and 5 give 4. A Sum of only undefined
                // values is 0, while Min and Max of only undefined values are double.MinValue. An
                // unknown ObjectComputation leaves 0.
                switch (rule.ObjectComputation)
                {
                    case "Average":
                        #region Average
                        int cnt = 0;
                        for (int i = 0; i < vals.Count; i++)
                        {
                            if (vals[i] != double.MinValue)
                            {
                                retVal += vals[i];
                                cnt++;
                            }
                        }
                        if (cnt > 0)
                            retVal = retVal / (cnt * 1.0);
                        #endregion
                        break;

                    case "Sum":
                        #region Sum
                        for (int i = 0; i < vals.Count; i++)
                        {
                            if (vals[i] != double.MinValue)
                            {
                                retVal += vals[i];
                            }
                        }
                        #endregion
                        break;

                    case "Min":
                        #region Min
                        retVal = double.MaxValue;
                        for (int i = 0; i < vals.Count; i++)
                        {
                            if (vals[i] != double.MinValue)
                            {
                                if (vals[i] < retVal)
                                    retVal = vals[i];
                            }
                        }
                        if (retVal == double.MaxValue) retVal = double.MinValue;
                        #endregion
                        break;

                    case "Max":
                        #region Max
                        retVal = double.MinValue;
                        for (int i = 0; i < vals.Count; i++)
                        {
                            if (vals[i] != double.MinValue)
                            {
                                if (vals[i] > retVal)
                                    retVal = vals[i];
                            }
                        }
                        #endregion
                        break;
                }
                // Scaling is applied once, to the final aggregate.
                retVal = rule.GetScaledValue(retVal);
            }
            finally
            {
                AddValueToCalculatorHash(aSemRef, anIndType.Reference, retVal);
            }

            return retVal;
        }

        /// <summary>
        /// The first value for a key wins; later calls for the same object and indicator type are
        /// ignored.
        /// </summary>
        protected void AddValueToCalculatorHash(AlfaReference aSemRef, AlfaReference anIndRef, double aVal)
        {
            string key = aSemRef + "_" + anIndRef;
            if (!calculatorHash.Contains(key))
            {
                calculatorHash.Add(key, aVal);
            }
        }

        // aRule must have ParsedQueries initialized
        protected AlfaRefArray GetQueriesReferences(IndicatorTypeComputationRule aRule, AlfaReference aSemRef)
        {
            // Runs each parsed query with the object as base and appends the row references of
            // every non-empty result, duplicates included. Query errors propagate to the caller.
            AlfaRefArray ret = new AlfaRefArray();
            for (int i = 0; i < aRule.ParsedQueries.Count; i++)
            {
                string parsedQuery = aRule.ParsedQueries[i];
                parsedQuery = AlfaSql.GetParametrizedSql(this.Cntx.ModelSource, parsedQuery, aSemRef, AlfaReference.Empty, null);

                AlfaDataSet ds = this.Cntx.ModelSource.GetDataSet(parsedQuery);
                if (ds != null && ds.Count > 0)
                    ret.Add(ds.GetRowsReferences());
            }
            return ret;
        }

        /// <summary>
        /// Writes an edited indicator grid back. Each row's reference is an indicator type; unknown
        /// types are skipped, and unchanged rows are only collected for UpdateIndicatorScan. For
        /// changed rows, an empty Value deletes the stored indicator; otherwise the text becomes a
        /// number and is regenerated as semantic text, then a new instance is created or the
        /// existing one updated. No transaction is opened here.
        /// </summary>
        public virtual void UpdateEvaluation(AlfaReference aSemRef, AlfaDataSet ds, bool bSetDate)
        {
            AlfaDataSet dsIndicators = GetObjectIndicatorsDataSet(aSemRef);
            // One timestamp for all rows written in this call.
            DateTime methodStartTime = DateTime.Now;
            AlfaRefArray updatedIndRefs = new AlfaRefArray();

            for (int i = 0; i < ds.Count; i++)
            {
                // search for a row with the same Obj, EvType, Ind
                IndicatorType indType = GetIndicatorType(ds[i].Reference);
                if (indType == null) continue;

                AlfaReference indRef = AlfaReference.Empty;
                for (int k = 0; k < dsIndicators.Count; k++)
                {
                    if (dsIndicators.GetReference(k, "IndicatorType").Equals(ds[i].Reference))
                    {
                        indRef = dsIndicators[k].Reference;
                        break;
                    }
                }

                if (!ds[i].Changed)
                {
                    updatedIndRefs.Add(ds[i].Reference);
                    continue;
                }

                string valStr = ds.GetString(i, "Value", false);
                valStr = valStr.Trim();
                string name = ds.GetString(i, EvaluationManager.IndicatorClassName);
                string comment = ds.GetString(i, "Comments");
                if (valStr == "")
                {
                    if (!indRef.IsEmpty)
                        cntx.DeleteInstance(indRef);
                    continue;
                }

                // Grid text is parsed into a number by the indicator type, and the stored semantic
                // text is regenerated from that number, so entered text is normalised.
                double numVal = indType.GetNumericValue(valStr);

                valStr = indType.GetSemanticValue(numVal);
                AlfaInstance anInst = null;
                if (indRef.IsEmpty)
                {
                    anInst = cntx.CreateInstance(indClassName);
                    anInst.PutValue("Name", name);
                    anInst.PutValue("Object", aSemRef);
                    anInst.PutValue("IndicatorType", indType.Reference);
                    anInst.PutValue("EvaluationType", indType.EvaluationType.Reference);
                    if (!Aspect.IsEmpty)
                        anInst.PutValue("Aspect", Aspect);
                }
                else
                {
                    anInst = cntx.GetInstanceForUpdate(indRef);
                    if (anInst == null) continue;
                    // An existing indicator is rewritten only when the value differs or
                    // IsIndicatorChanged reports a change; BeforeUpdateIndicator runs only for
                    // existing instances about to change.
                    if (cntx.GetRealValue(anInst, "Value") == numVal && !IsIndicatorChanged(anInst, ds, i)) continue;
                    BeforeUpdateIndicator(anInst, ds, i);
                }

                anInst.PutValue("Comments", comment);
                anInst.PutValue("Value", numVal);
                anInst.PutValue("SemanticValue", valStr);

                // UpdateTime is stamped always for computation types and for other types only with
                // bSetDate; the grid receives the same value.
                if (indType.IsComputation | bSetDate)
                {
                    anInst.PutValue("UpdateTime", methodStartTime);
                    ds.PutValue(i, "UpdateTime", methodStartTime);
                }
                // Subclass hook after writing, called for both new and updated instances.
                UpdateIndicator(anInst, ds, i);
            }

            UpdateIndicatorScan(updatedIndRefs);
        }

        /// <summary>
        /// Sets LAST_SCAN to the database's current time for scan rows whose OBJECT is among the
        /// given references, one UPDATE per IN-expression chunk from GetSizeAwareInExpressions.
        /// </summary>
        private void UpdateIndicatorScan(IEnumerable<AlfaReference> indRefs)
        {
            var ms = Cntx.ModelSource;
            foreach (var inExpression in ms.DB.GetSizeAwareInExpressions(indRefs))
            {
                var sql = "UPDATE " + EvaluationManager.AlfaIndicatorScanClassName + " SET " + 
                    "LAST_SCAN = GETDATE() " +
                    "WHERE OBJECT IN (" + inExpression + ")";
                ms.ExecuteNativeSqlDirect(sql);
            }
        }

        /// <summary>
        /// Writes one computed value for an object, indicator type and aspect. bOnlyRefreshScan
        /// only touches the scan time of the first match. double.MinValue deletes every matching
        /// indicator. Otherwise a new instance plus its scan row is created when none exists, or
        /// the first existing match has its scan time refreshed and is then left as is when Value
        /// is unchanged; Comments and SemanticValue are not compared.
        /// </summary>
        public void UpdateIndicator(IndicatorType anIndType, AlfaReference aSemRef, AlfaReference anAspect, string aSemVal, double aRealVal, string aComment, bool bOnlyRefreshScan = false)
        {
            string where = "(AND IndicatorType CONTAINS '" + anIndType.Reference + "' Object CONTAINS '" + aSemRef + "' ";
            if (anAspect.IsEmpty)
                where += "Aspect IS NULL ";
            else
                where += "Aspect CONTAINS '" + anAspect + "'";
            where += ")";

            if(bOnlyRefreshScan)
            {
                AlfaSql sql = new AlfaSql(indClassName, "");
                sql.Where = where;
                DateTime t1 = DateTime.Now;
                AlfaDataSet ds1 = Cntx.GetDataSet(sql);

                if (ds1.Count > 0)
                {
                    // When GetInstanceForUpdate returns null the scan time is left as is.
                    AlfaInstance inst = Cntx.GetInstanceForUpdate(ds1[0].Reference);
                    if (inst == null)
                        return;

                    UpdateIndicatorScanInstance(Cntx.ModelSource, inst.Reference);
                }
                return;
            }
            // A missing value removes stored indicators rather than writing double.MinValue.
            if (aRealVal == double.MinValue)
            {
                AlfaDeleteSql dsql = new AlfaDeleteSql(indClassName);
                dsql.Where = where;
                Cntx.ModelSource.ExecuteCommandSql(dsql);
                return;
            }

            AlfaSql anSql = new AlfaSql(indClassName, "");
            anSql.Where = where;
            DateTime d1 = DateTime.Now;
            AlfaDataSet ds = Cntx.GetDataSet(anSql);
            this.statistic.IndicatorRead += DateTime.Now.Subtract(d1).TotalMilliseconds;

            AlfaInstance anInst = null;
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                anInst = Cntx.CreateInstance(indClassName);
                anInst.PutValue("Name", anIndType.Name);
                anInst.PutValue("Object", aSemRef);
                anInst.PutValue("IndicatorType", anIndType.Reference);
                anInst.PutValue("EvaluationType", anIndType.EvaluationType.Reference);
                if (!anAspect.IsEmpty)
                    anInst.PutValue("Aspect", anAspect);

                EvaluationManager.CreateIndicatorScanInstance(Cntx, anInst.Reference);
            }
            else
            {
                anInst = Cntx.GetInstanceForUpdate(ds[0].Reference);
                if (anInst == null) 
                    return;

                UpdateIndicatorScanInstance(Cntx.ModelSource, anInst.Reference);

                // The scan time is refreshed before this check, so an unchanged value still counts
                // as scanned.
                if (Cntx.GetRealValue(anInst, "Value") == aRealVal) return;
            }
            anInst.PutValue("Comments", aComment);
            anInst.PutValue("Value", aRealVal);
            anInst.PutValue("SemanticValue", aSemVal);
            anInst.PutValue("UpdateTime", DateTime.Now);

        }

        /// <summary>
        /// Empty in this class; subclasses can act on an existing instance before UpdateEvaluation
        /// writes Comments, Value and SemanticValue.
        /// </summary>
        protected virtual void BeforeUpdateIndicator(AlfaInstance anInst, AlfaDataSet ds, int dsIndex)
        {

        }

        /// <summary>
        /// Empty in this class; UpdateEvaluation calls it after writing an instance's values.
        /// </summary>
        protected virtual void UpdateIndicator(AlfaInstance anInst, AlfaDataSet ds, int dsIndex)
        {

        }

        /// <summary>
        /// Reports a change when the grid's Comments differ from the stored ones; UpdateEvaluation
        /// asks it only when the value is unchanged.
        /// </summary>
        protected virtual bool IsIndicatorChanged(AlfaInstance anInst, AlfaDataSet ds, int dsIndex)
        {
            string comments = ds.GetString(dsIndex, "Comments");
            string instComments = cntx.GetStrValue(anInst, "Comments");

            return comments != instComments;
        }

        /// <summary>
        /// Creates stored indicators with default values for grid rows referencing indicator types.
        /// Skipped are unknown types, types whose DefaultValue is double.MinValue, and types that
        /// already have an indicator on the object in this aspect. Relations set IndicatorType,
        /// EvaluationType, Object and Aspect, and a scan row is added when the scan class exists.
        /// No transaction is opened here.
        /// </summary>
        public void CreateDefaultIndicators(AlfaReference aSemRef, AlfaDataSet ds)
        {
            AlfaSql anSql = new AlfaSql(indClassName, "EvaluationType,IndicatorType,Object,Value,Comments");
            anSql.Where = "(AND Object Contains '" + aSemRef + "' ";
            if (!aspect.IsEmpty)
                anSql.Where += "Aspect Contains '" + aspect + "' ";
            else
                anSql.Where += "Aspect IS NULL ";
            anSql.Where += ")";

            AlfaDataSet dsIndicators = Cntx.GetDataSet(anSql);
            for (int i = 0; i < ds.Count; i++)
            {
                // search for a row with the same Obj, EvType, Ind
                IndicatorType indType = GetIndicatorType(ds[i].Reference);
                if (indType == null) continue;

                double val = indType.DefaultValue;
                if (val == double.MinValue) continue;

                AlfaReference indRef = AlfaReference.Empty;
                for (int k = 0; k < dsIndicators.Count; k++)
                {
                    if (dsIndicators.GetReference(k, "IndicatorType").Equals(indType.Reference))
                    {
                        indRef = dsIndicators[k].Reference;
                        break;
                    }
                }
                if (!indRef.IsEmpty) continue;

                AlfaInstance anInst = cntx.CreateInstance(indClassName);
                indRef = anInst.Reference;
                // Name
                anInst.PutValue("Name", indType.Name);

                // IndicatorType - Relation
                cntx.AddRelation(indRef, "IndicatorType", indType.Reference);

                // EvaluationType - Relation
                cntx.AddRelation(indRef, "EvaluationType", indType.EvaluationType.Reference);

                // Object - Relation
                cntx.AddRelation(indRef, "Object", aSemRef);

                // Comments
                cntx.PutValue(indRef, "Comments", "");

                // Value
                cntx.PutValue(indRef, "Value", val);

                // SemanticValue
                string semVal = indType.GetSemanticValue(val);

                // SemanticValue is derived from the default number, so stored text matches what
                // GetSemanticValue gives elsewhere.
                cntx.PutValue(indRef, "SemanticValue", semVal);

                // Aspect
                if (!Aspect.IsEmpty)
                    cntx.AddRelation(indRef, "Aspect", Aspect);

                if (cntx.ModelSource.FindClassByName(AlfaIndicatorScanClassName) != null)
                {
                    AlfaInstance ainst = cntx.CreateInstance(AlfaIndicatorScanClassName);
                    ainst.PutValue("OBJECT", anInst.Reference);
                    ainst.PutValue("LAST_SCAN", DateTime.Now);
                }
            }
        }

        /// <summary>
        /// aRef is not used; the whole cache is reset.
        /// </summary>
        public static void ResetEvaluationType(IAlfaContext aCntx, AlfaReference aRef)
        {
            EvaluationManager.Reset(aCntx);
        }

        /// <summary>
        /// Like ResetEvaluationType, resets the whole cache whatever aRef is.
        /// </summary>
        public static void ResetIndicatorType(IAlfaContext aCntx, AlfaReference aRef)
        {
            EvaluationManager.Reset(aCntx);
        }

         //dsObjects - RefstrObject;DenumireObject
        // evTypeRefs - all needed evaluation types
        // returns DataSet
        //  - Name - evaluation type
        //  - group Name - object name; columns IndicatorType, Value
        public AlfaDataSet CreateObjectsIndicatorDataSet(AlfaDataSet dsObjects, AlfaRefArray evTypeRefs, bool bReturnComputedDataSet = false)
        {
            // Builds the multi-object indicator table. Stored indicators of all objects in the
            // current aspect are read in IN-expression chunks and grouped per object; each group
            // gets empty Bisque rows for non-editable indicator types of the requested evaluation
            // types it lacks, so FillObjectIndicatorsDataSet can compute them. Objects without any
            // stored indicator form no group, and with no stored indicators at all the result is
            // null.
            AlfaRefArray objsArray = dsObjects.GetRowsReferences();
            AlfaDataSet dsAllUnsortedInds = null;
            AlfaDataSet dsIndValues = new AlfaDataSet("EvaluationType,IndicatorType,Object,Value");

            string whereParams = "Aspect " + (!aspect.IsEmpty ? "Contains " + aspect.ToSqlString() : "IS NULL") +" ";
            foreach(var objRefsChunk in cntx.ModelSource.DB.GetSizeAwareInExpressions(objsArray))
            {
                string columnWithoutAlias = "Object";
                AlfaSql anSql = new AlfaSql(indClassName, "EvaluationType,IndicatorType,Object,Value", columnWithoutAlias);
                // The chunk of object references is bound as a parameter through
                // ExtendedDataSetHelper rather than written into the query text.
                anSql.Where = "(AND " + columnWithoutAlias + " IN (" + ExtendedDataSetHelper.NonConvertableInExpressionVariableName + ") " +
                              whereParams + ")";

                anSql.ShouldSplitInOperatorExpression = ExtendedDataSetHelper.ShouldConvertInExpression;
                ExtendedDataSetHelper.SetNonConvertableInExpressionParameter(anSql.Parameters, objRefsChunk);
                var dsStd = cntx.GetDataSet(anSql);
                dsIndValues.AddDataSet(dsStd, false);
            }

            foreach (var (objIndicators, objRef) in SplitIndicatorsByObject(dsIndValues))
            {
                for (int i = 0; i < evTypeRefs.Count; i++)
                {
                    EvaluationType evType = GetEvaluationType(evTypeRefs[i]);
                    if (evType == null) continue;
                    for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                    {
                        IndicatorType indType = evType.IndicatorTypes[j];
                        if (!indType.IsEditable)
                        {
                            #region Custom evaluation type

                            // FindRowByValue keeps a stored indicator from being duplicated by an
                            // empty row.
                            if (objIndicators.FindRowByValue("IndicatorType", indType.Reference) == null)
                            {
                                var newRow = objIndicators.AddEmptyRow();
                                newRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Bisque);
                                newRow[objIndicators.Columns.IndexOf("EvaluationType")].Set(evType.Reference);
                                newRow[objIndicators.Columns.IndexOf("IndicatorType")].Set(indType.Reference);
                                newRow[objIndicators.Columns.IndexOf("Object")].Set(objRef);
                            }

                            #endregion
                        }
                    }
                }

                // The first group becomes the accumulator and later groups are appended to it.
                if(dsAllUnsortedInds == null)
                {
                    dsAllUnsortedInds = objIndicators;
                } else
                {
                    dsAllUnsortedInds.AddDataSet(objIndicators, false);
                }
            }

            // Clear current rows in existing DS
            dsIndValues.Clear();

            return FillObjectIndicatorsDataSet(dsObjects, dsAllUnsortedInds, evTypeRefs, bReturnComputedDataSet);
        }

        // splits consecutive rows of the same object into separate data sets
        private static IEnumerable<(AlfaDataSet objectIndicators, AlfaReference objRef)> SplitIndicatorsByObject(AlfaDataSet rawDs)
        {
            // Lazily yields runs of consecutive rows that share an Object; it does not sort.
            // Example: objects A, A, B, A give groups [A, A], [B], [A]. An empty input yields
            // nothing, and each group is a new data set with the same four columns.
            bool bWatchingStarted = false;
            AlfaReference currentObjRef = AlfaReference.Empty;
            AlfaDataSet objectIndicators = new AlfaDataSet("EvaluationType,IndicatorType,Object,Value");
            int objColIndex = rawDs.GetColIndex("Object");

            foreach (var row in rawDs.Rows.Enumerate())
            {
                AlfaReference objRef = row.GetReference(objColIndex);
                if (!bWatchingStarted)
                {
                    bWatchingStarted = true;
                    currentObjRef = objRef;
                }
                else if (currentObjRef != objRef)
                {
                    yield return (objectIndicators, currentObjRef);
                    objectIndicators = new AlfaDataSet("EvaluationType,IndicatorType,Object,Value");
                    currentObjRef = objRef;
                }
                objectIndicators.AddRow(row, false);
            }

            // Yields the last run; the count check keeps an empty input from producing an empty
            // group.
            if (objectIndicators.Count > 0)
                yield return (objectIndicators, currentObjRef);
        }

        /// <summary>
        /// Work item for one object: the output row to fill, that object's indicator rows and its
        /// row from dsObjects.
        /// </summary>
        private record FillIndicatorsRecord(AlfaDataSetRow RowToFill, AlfaDataSetRow[] IndicatorRows, AlfaDataSetRow ObjectsRow);

        //dsObjects - RefstrObject;DenumireObject, already filtered by user restrstrictions
        // dsIndicators, sorted by Object, Evaluation
        // evTypeRefs - all eva types which were read at once to not try to read from evaluation types ranges again
        // returns DataSet
        //  - Name - evaluation type
        //  - group Name - object name; columns IndicatorType, Value
        private AlfaDataSet FillObjectIndicatorsDataSet(AlfaDataSet dsObjects, AlfaDataSet dsIndicators, AlfaRefArray evTypeRefs,
            bool bReturnComputedDataSet)
        {
            // Lays out the wide multi-object table: an Object caption column, two columns per
            // indicator type of each evaluation type, and one row per object that has indicators,
            // referenced by the object. With bReturnComputedDataSet, a data set of computed values
            // (IndicatorType, Value, SemValue, rows referenced by object) is attached in Tag.
            // Returns null when dsIndicators is null.
            if (dsIndicators == null) return null;

            // With evaluation types requested, indicator rows of other evaluation types are
            // dropped; with none, the list is taken from the indicators themselves.
            if (evTypeRefs.Count > 0)
            {
                for (int i = dsIndicators.Count - 1; i >= 0; i--)
                {
                    AlfaReference evTypeRef = dsIndicators.GetReference(i, "EvaluationType");

                    if (!evTypeRefs.Contains(evTypeRef))
                        dsIndicators.Rows.RemoveAt(i);
                }
            }
            else
            {
                evTypeRefs = dsIndicators.GetColumnRefArray("EvaluationType");
            }

            // When the caller passed a non-empty array, this also removes duplicates from the
            // caller's array.
            evTypeRefs.RemoveDuplications();

            // creates DataSet containing IndicatorType, Value and SemValue
            AlfaDataSet ret = new AlfaDataSet("IndicatorType,Value,SemValue");

            EvaluationDataHash hash = GetHash();

            AlfaDataSet dsTmp = Cntx.CreateDataSet("", "");
            dsTmp.AddColumn("Object", AlfaValueType.String, false);
            // Per indicator type, Str_ plus the reference holds semantic text and the bare
            // reference the number. Example: types a and b under E1 and c under E2 give columns 1
            // to 6: Str_a, a, Str_b, b, Str_c, c. FillPartialSet depends on this order, starting
            // at 1 and stepping by 2.
            for (int i = 0; i < evTypeRefs.Count; i++)
            {
                EvaluationType evType = hash.GetEvaluationType(evTypeRefs[i]);
                if (evType == null) continue;

                for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                {
                    IndicatorType indType = evType.IndicatorTypes[j];
                    dsTmp.AddColumn("Str_" + indType.Reference.ToString(), AlfaValueType.String, false);
                    dsTmp.AddColumn(indType.Reference.ToString(), AlfaValueType.Real, false);
                }
            }

            // Header layout: a top-level group holds the Object column, and each evaluation type
            // gets a group with one caption per indicator type.
            dsTmp.Info = new AlfaDataSetInfo();
            AlfaDataSetColInfo ci = dsTmp.Info.CreateColInfo("", -1);
            ci.Height = 3;
            ci = ci.CreateColInfo(Tr.Translate("Object"), 0, 40, true);
            ci.Height = 3;
            int newIndex = 1;
            for (int i = 0; i < evTypeRefs.Count; i++)
            {
                EvaluationType evType = hash.GetEvaluationType(evTypeRefs[i]);
                if (evType == null) continue;
                if (evType.IndicatorTypes.Count == 0) continue;
                ci = dsTmp.Info.CreateColInfo(evType.Name, -1);
                for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                {
                    IndicatorType indType = evType.IndicatorTypes[j];
                    // Only the text column gets a caption; the extra increment skips the numeric
                    // column. Example: captioned indexes go 1, 3, 5.
                    ci.CreateColInfo(indType.Name, newIndex++);
                    newIndex++;
                }
            }

            int indexOfObjectColInTmp = dsTmp.Columns.IndexOf("Object");
            int indexOfValueColInInd = dsIndicators.Columns.IndexOf("Value");

            // prepare data sets
            var indexOfObjectColInInd = dsIndicators.GetColIndex("Object");
            // GroupBy regroups rows by object whatever their order.
            var objGroups = dsIndicators.Rows.GroupBy(r => r.GetReference(indexOfObjectColInInd));
            // Every object with indicators must appear exactly once in dsObjects: ToDictionary
            // throws on a duplicate reference and the lookup below throws for a missing one.
            var objectsRows = dsObjects.Rows.ToDictionary(r => r.Reference, r => r);
            var accumulatedResults = new ConcurrentBag<AlfaDataSet>();

            // Lazily adds one output row per object to dsTmp, captioned with the object's
            // reference image, and yields its work item.
            IEnumerable<FillIndicatorsRecord>  SplitRows()
            {
                foreach (var objGroup in objGroups)
                {
                    AlfaReference objRef = objGroup.Key;
                    AlfaDataSetRow objRow = objectsRows[objRef];
                    AlfaDataSetRow tmpDSRow = dsTmp.AddEmptyRow(objRef);
                    tmpDSRow.Reference = objRef;

                    tmpDSRow[indexOfObjectColInTmp].Set(objRow.GetRefImage(" ").Image);

                    yield return new FillIndicatorsRecord(tmpDSRow, objGroup.ToArray(), objRow);
                }
            }

            void _fillPartial(FillIndicatorsRecord rec)
            {
                accumulatedResults.Add(
                        FillPartialSet(evTypeRefs, hash, rec.IndicatorRows, bReturnComputedDataSet,
                                       rec.RowToFill, rec.ObjectsRow, indexOfValueColInInd)
                    );
            }

            // Computation goes through the shared calculatorHash Hashtable and the context, so
            // objects are filled one after another; without computation FillPartialSet only reads
            // stored values and objects are filled in parallel, collected through the
            // ConcurrentBag.
            if (bCompute)
            {
                foreach (var task in SplitRows())
                {
                    accumulatedResults.Add(
                        FillPartialSet(evTypeRefs, hash, task.IndicatorRows, bReturnComputedDataSet,
                                       task.RowToFill, task.ObjectsRow, indexOfValueColInInd)
                    );
                }
            }
            else
            {
                Parallel.ForEach(SplitRows(), _fillPartial);
            }


            // Partial results are merged into ret and each partial set is then cleared.
            if (bReturnComputedDataSet)
            {
                foreach (var partialDS in accumulatedResults)
                {
                    ret.AddDataSet(partialDS, false);
                    partialDS.Clear();
                }
            }

            if (bReturnComputedDataSet)
            {
                dsTmp.Tag = ret;
            }

            return dsTmp;
        }

        /// <summary>
        /// Fills one object's row. For every indicator type, in the order the columns were created,
        /// matching rows are found by column 1, IndicatorType, and the semantic text goes to
        /// indexToFill with the number right after. Non-editable computable types are recomputed
        /// when bCompute is on, falling back to the stored value on double.MinValue, and
        /// non-editable types colour the row Bisque. indexToFill advances by 2 for every type,
        /// matched or not, keeping columns aligned.
        /// </summary>
        private AlfaDataSet FillPartialSet(AlfaRefArray evTypeRefs, EvaluationDataHash hash, 
            AlfaDataSetRow[] rows, bool bReturnComputedDataSet, AlfaDataSetRow aRow, AlfaDataSetRow dsObjectsRow, int indicValueColIndex)
        {
            AlfaReference objRef = dsObjectsRow.Reference;

            AlfaDataSet partialRet = new AlfaDataSet("IndicatorType,Value,SemValue");

            int indexToFill = 1;
            for (int j = 0; j < evTypeRefs.Count; j++)
            {
                EvaluationType evType = hash.GetEvaluationType(evTypeRefs[j]);
                if (evType == null) continue;

                for (int k = 0; k < evType.IndicatorTypes.Count; k++)
                {
                    IndicatorType indType = evType.IndicatorTypes[k];

                    for (int h = 0; h < rows.Length; h++)
                    {
                        if (rows[h].GetReference(1).Equals(indType.Reference))
                        {
                            double val = double.MinValue;
                            AlfaDataSetRow computedRow = null;
                            if (!indType.IsEditable)
                            {
                                if (indType.IsComputable && bCompute)
                                {
                                    // No flex cache and default rule selection here.
                                    val = GetIndicatorComputedValue(objRef, indType, null, false);
                                    if (bReturnComputedDataSet)
                                    {
                                        // The computed-row entry is created before the value is
                                        // known; when the value stays undefined it keeps only the
                                        // object reference and indicator type.
                                        computedRow = partialRet.AddEmptyRow();
                                        computedRow.Reference = dsObjectsRow.Reference;
                                        computedRow.Values[partialRet.GetColIndex("IndicatorType")] =
                                            new AlfaRefValue(indType.Reference);
                                    }
                                }

                                aRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Bisque);
                            }
                            if (val == double.MinValue)
                            {
                                val = rows[h].GetReal(indicValueColIndex);
                            }

                            if (val != double.MinValue)
                            {
                                AlfaStrValue semVal = indType.GetSemanticValueTr(val);
                                aRow[indexToFill].Set(semVal);
                                aRow[indexToFill+1].Set(val);

                                // computedRow is not null only when indicator is computed, read only and bReturnComputedDataSet
                                if (computedRow != null)
                                {
                                    computedRow.Values[partialRet.GetColIndex("Value")] = new AlfaRealValue(val);
                                    computedRow.Values[partialRet.GetColIndex("SemValue")] = new AlfaStrValue(indType.GetSemanticValue(val));                                    
                                }
                            }
                        }
                    }
                    indexToFill += 2;
                }
            }
            return partialRet;
        }

        /// <summary>
        /// Builds a one-column choice list: an empty first row followed by one row per item parsed
        /// from the indicator type's Range text by AlfaStrArray.Set.
        /// </summary>
        public AlfaDataSet CreateIndicatorTypeRangeDataSet(IndicatorType indType)
        {
            AlfaDataSet ret = Cntx.CreateDataSet("", "");
            ret.AddColumn("Value", AlfaValueType.String, false);
            ret.AddEmptyRow();

            AlfaStrArray aList = new AlfaStrArray();
            aList.Set(indType.Range);
            for (int i = 0; i < aList.Count; i++)
            {
                ret.AddEmptyRow()[0].Set(aList[i]);
            }
            return ret;
        }

        /// <summary>
        /// Deletes all stored indicators of the object in the current aspect, using the Indicator
        /// class name constant whatever ManagerCompliance says. It runs in its own transaction
        /// under a lock named LockString plus the reference, with DeleteRelations false, and
        /// commits only when the delete succeeded.
        /// </summary>
        public void ClearAllIndicators(AlfaReference aSemRef)
        {
            AlfaDeleteSql anSql = new AlfaDeleteSql(IndicatorClassName);
            anSql.DeleteRelations = false;
            if (aspect.IsEmpty)
                anSql.Where = "(AND Object Contains '" + aSemRef + "' Aspect IS NULL)";
            else
                anSql.Where = "(AND Object Contains '" + aSemRef + "' Aspect Contains '" + aspect + "')";

            Cntx.StartTransaction();
            bool success = false;
            try
            {
                this.Cntx.SetTrLock(EvaluationManager.LockString +  aSemRef);
                Cntx.ModelSource.ExecuteCommandSql(anSql);
                success = true;
            }
            finally
            {
                Cntx.EndTransaction(success);
            }

        }
                
        /// <summary>
        /// Lists class names, with :stereotype when present, whose class configuration has
        /// EvaluationTypes relations. With objects given, only their classes count, each split at
        /// the colon into class and stereotype; without, every configured class does. Classes
        /// unknown to the model are dropped, and apart from the global host class a class also
        /// needs a configuration object and, with a stereotype, that stereotype in the model.
        /// </summary>
        public AlfaStrArray GetClassNamesForIndicatorComputation(AlfaRefArray objectListArray)
        {
            AlfaStrArray objectClassNames = null;
            
            if(objectListArray != null && objectListArray.Count > 0)
            {
                if (objectClassNames == null)
                    objectClassNames = new AlfaStrArray();

                for (int i = 0; i < objectListArray.Count; i++)
                {
                    if (AlfaReference.IsNullOrEmpty(objectListArray[i]))
                        continue;

                    string cName = Cntx.ModelSource.GetClassAndStereotypeName(objectListArray[i]);
                    if (!objectClassNames.Contains(cName))
                        objectClassNames.Add(cName);
                }
            }

            if (objectClassNames != null)
                objectClassNames.RemoveDuplications();

            var sql = "";

            // a. objectListArray has classes
            if (objectClassNames != null && objectClassNames.Count > 0)
            {
                // One SELECT per class, joined by UNION; class and stereotype texts get their
                // single quotes doubled.
                for (int i = 0; i < objectClassNames.Count; i++)
                {
                    if (!string.IsNullOrEmpty(sql))
                        sql += "UNION \r\n";

                    sql += "SELECT CLASSNAME, STEREOTYPE FROM CLASSCONFIGURATION C, RELATIONS R \r\n";
                    sql += " WHERE C.REFSTR = R.FROMREF AND R.PROPERTY = 'EvaluationTypes' \r\n";

                    string val = objectClassNames[i];

                    AlfaStrArray dataArray = new AlfaStrArray(val, ":");

                    string cnArr = val;
                    string stereotypeArr = "";
                    if (dataArray.Count > 1)
                    {
                        cnArr = dataArray[0];
                        stereotypeArr = dataArray[1];
                    }

                    sql += " AND C.CLASSNAME = '" + cnArr.Replace("'","''") + "'";
                    if (!string.IsNullOrEmpty(stereotypeArr))
                    {
                        // When the stereotype equals the class name, the CASE compares with that
                        // name if the row itself carries it and with a hyphen otherwise, so rows
                        // with that stereotype or with none both match.
                        if (stereotypeArr != cnArr)
				        {
                            sql += " AND C.STEREOTYPE = '" + stereotypeArr.Replace("'", "''") + "' \r\n";
                        }
                        else 
                        {
                            sql += $" AND ISNULL(C.STEREOTYPE,'-') = CASE WHEN EXISTS (SELECT 1 FROM CLASSCONFIGURATION WHERE CLASSNAME = C.CLASSNAME AND C.STEREOTYPE = '{stereotypeArr.Replace("'", "''")}') THEN  '{stereotypeArr.Replace("'", "''")}' ELSE '-' END \r\n";
                        }
                    }
                    else
                        sql += " AND C.STEREOTYPE IS NULL \r\n";
                }
                
                // Grouping the union by class and stereotype removes duplicate rows.
                sql = "SELECT T.* FROM (" + sql + ") T GROUP BY T.CLASSNAME, T.STEREOTYPE\r\n";
            }
            else
            {
                sql += "SELECT C.CLASSNAME, C.STEREOTYPE FROM CLASSCONFIGURATION C, RELATIONS R \r\n";
                sql += " WHERE C.REFSTR = R.FROMREF AND R.PROPERTY = 'EvaluationTypes' \r\n";
                sql += " GROUP BY C.CLASSNAME, C.STEREOTYPE ";
            }

            AlfaStrArray retVal = new AlfaStrArray();
            var tmpDS = Cntx.ModelSource.GetDataSetSql(sql);
            for (int i = 0; i < tmpDS.Count; i++)
            {
                var cNameInDb = tmpDS.GetString(i, "CLASSNAME");
                var stereotypeInDb = tmpDS.GetString(i, "STEREOTYPE");

                var cName = cNameInDb;
                if (!string.IsNullOrEmpty(stereotypeInDb))
                    cName += ":" + stereotypeInDb;
                
                // When names were requested, the name rebuilt from the database must be one of
                // them.
                if (objectClassNames == null || objectClassNames.Count <= 0 || objectClassNames.Contains(cName))
                {
                    var aClass = Cntx.ModelSource.FindClassByName(cNameInDb);
                    if (aClass == null)
                        continue;

                    if (cNameInDb != GlobalIndicatorHostClass)
                    {
                        var cl = new ClassConfigurationManager(this.cntx).GetConfigurationObject(cName);
                        if (cl.IsEmpty || (!string.IsNullOrEmpty(stereotypeInDb) && aClass.Stereotypes.Find(stereotypeInDb) == null))
                            continue;
                    }

                    if (!string.IsNullOrEmpty(stereotypeInDb))
                    {
                        retVal.Add(cNameInDb + ":" + stereotypeInDb);
                    }
                    else
                    {
                        retVal.Add(cNameInDb);
                    }
                }
            }

            return retVal;
            
        }

        /// <summary>
        /// Finds the computation rule of ind with the given reference; null when none matches or
        /// enumeration throws.
        /// </summary>
        IndicatorTypeComputationRule GetIndicatorComputationRule(IndicatorType ind, AlfaReference ruleRef)
        {
            IndicatorTypeComputationRule indRule = null;
            try
            {
                foreach (object rule in ind.ComputationRules)
                {
                    var ind2 = rule as IndicatorTypeComputationRule;
                    if (ind2 != null && ind2.Refstr == ruleRef)
                    {
                        indRule = ind2;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return indRule;
        }

        // Returns main tmp table name
        string ExecuteStoredProcedureToValidateComputationRules(AlfaDataSet ds, ref List<AlfaReference> validRules, 
                                                            ref List<AlfaReference> rulesNotSupported, ref Hashtable computationRuleText, AlfaReference dummyBaseRef)
        {
            // Validates ValueByQuery rules in the database. It creates an empty table named TMP
            // plus a GUID, inserts each rule's final SQL text built with dummyBaseRef, runs
            // RunSP_CheckComputationRules on it, and reads ISVALID back: T adds the rule to
            // validRules, anything else is logged as unsupported. Rule texts are cached in
            // computationRuleText. Errors per rule are logged and skipped, and the table name is
            // returned even after failure so the caller can drop it.
            string mainTmpTableName = "TMP" + AlfaGuid.New();

            try
            {
                AlfaStrArray tmpAlfaScript = new AlfaStrArray();
                AlfaDatabase dbTmpObj = null;
                if (this.instCountDB != null)
                {
                    dbTmpObj = this.instCountDB;
                }
                else
                {
                    dbTmpObj = Cntx.ModelSource.DB;
                }
                dbTmpObj.DeleteTableIfExists(mainTmpTableName);

                // SELECT INTO with WHERE 1 = 0 copies the column layout of INDTYP_COMP_RULE
                // without rows, and the T literal adds the ISVALID column.
                string script = "SELECT REFSTR, QUERIES, BASEINDICATORTYPE AS INDICATORTYPE, 'T' ISVALID INTO " +
                                         mainTmpTableName + " FROM INDTYP_COMP_RULE WHERE 1 = 0";
                dbTmpObj.ExecuteSql(script);

                script = $"CREATE INDEX {mainTmpTableName}I1 ON {mainTmpTableName}(REFSTR)";
                dbTmpObj.ExecuteSql(script);

                script = $"CREATE INDEX {mainTmpTableName}I2 ON {mainTmpTableName}(ISVALID)";
                dbTmpObj.ExecuteSql(script);

                for (int j = 0; j < ds.Count; j++)
                {
                    try
                    {
                        var queryText = ds.GetString(j, "QUERIES");
                        AlfaReference indTypeRef = ds.GetReference(j, "IT_REFSTR");
                        AlfaReference indRuleRef = ds.GetReference(j, "ITCR_REFSTR");
                        string indicatorTypeName = "";
                        string currentRule = "";
                        IndicatorType anIndType = this.GetIndicatorType(indTypeRef);

                        if (anIndType != null)
                        {
                            indicatorTypeName = anIndType.Name;

                            IndicatorTypeComputationRule indRule = GetIndicatorComputationRule(anIndType, indRuleRef);
                            if (indRule != null)
                            {
                                currentRule = indRule.Name;
                            }
                        }

                        foreach (object rule in anIndType.ComputationRules)
                        {
                            var it2 = rule as IndicatorTypeComputationRule;
                            if (it2 != null && it2.Refstr == indRuleRef)
                            {
                                currentRule = it2.Name;
                                break;
                            }
                        }

                        // Rules already marked unsupported during this run are not inserted again.
                        if (rulesNotSupported.Contains(indRuleRef))
                            continue;

                        IndicatorTypeComputationRule aRule = new IndicatorTypeComputationRule();
                        aRule.ReadSearchQueriesFromXml(Cntx, queryText);
                        aRule.Refstr = indRuleRef;
                        // Rules without parsed queries are not inserted.
                        if (aRule.ParsedQueries.Count == 0)
                            continue;

                        // The final SQL text is built once per rule and then reused from
                        // computationRuleText, across generations and by TempComputationInHash.
                        string computationRuleTextVal = (string)computationRuleText[indRuleRef];
                        if (string.IsNullOrEmpty(computationRuleTextVal))
                        {
                            queryText = aRule.ParsedQueries[0];

                            var (success, finalQuery) = GetFinalComputationRuleQueryText(queryText, dummyBaseRef);
                            // A rule whose text is not a SELECT is marked unsupported and reported
                            // through the catch below as a warning.
                            if (!success)
                            {
                                rulesNotSupported.Add(indRuleRef);
                                throw new AlfaSolutionException(string.Format(Tr.Translate(AlfaLog.ExecuteRuleFailed), 
                                    indicatorTypeName, indTypeRef.ToString(), currentRule, indRuleRef.ToString()) + ": " + 
                                    Tr.Translate(AlfaError.GenericError));

                            }
                            computationRuleTextVal = finalQuery;
                            computationRuleText[indRuleRef] = computationRuleTextVal;
                        }

                        // Inserts are batched: the list is sent once it holds more than 500
                        // statements, and the rest after the loop. Example: 1200 rules go out as
                        // 501, 501 and 198.
                        var numRowsPerInsert = 500;
                        // Each row starts as valid with T; single quotes inside the SQL text are
                        // doubled.
                        string insertScript = $"INSERT INTO {mainTmpTableName} VALUES ('{indRuleRef.ToString()}', '{computationRuleTextVal.Replace("'", "''")}', '{indTypeRef.ToString()}','T')";
                        tmpAlfaScript.Add(insertScript);
                        if (tmpAlfaScript.Count > numRowsPerInsert)
                        {
                            ExecuteCommands(ref tmpAlfaScript);
                        }
                    } 
                    catch (Exception e)
                    {
                        if (Cntx.LogWriter != null)
                        {
                            if (e is AlfaSolutionException)
                                Cntx.LogWriter.WriteWarning(e.Message);
                            else
                                Cntx.LogWriter.WriteError(e.Message);
                        }
                        if (e is AlfaSolutionException)
                            LogHelper.WriteWarning(LogSubjects.Database, e.Message);
                        else
                            LogHelper.WriteError(LogSubjects.Database, e.Message, e);
                    } 
                }

                if (tmpAlfaScript.Count > 0)
                {
                    ExecuteCommands(ref tmpAlfaScript);
                }

                try
                {
                    // A failing check procedure is only logged; the rows are still read afterwards
                    // with whatever ISVALID they hold.
                    Cntx.ModelSource.DB.RunSP_CheckComputationRules(mainTmpTableName);
                }
                catch (Exception e2)
                {
                    if (Cntx.LogWriter != null)
                    {
                        Cntx.LogWriter.WriteError("RunSP_CheckComputationRules: " + e2.Message);
                    }
                    LogHelper.WriteError(LogSubjects.Database, "RunSP_CheckComputationRules: " + e2.Message, e2);
                }


                AlfaDataSet resultDs = Cntx.ModelSource.GetDataSetSql("SELECT REFSTR, INDICATORTYPE, ISVALID FROM " + mainTmpTableName + " ");

                List<AlfaReference> rulesToNotSupportTemp = new List<AlfaReference>();

                for (int j = 0; j < resultDs.Count; j++)
                {
                    var indRuleIsValid = resultDs.GetString(j, "ISVALID");
                    AlfaReference indRuleRef = resultDs.GetReference(j, "REFSTR");
                    AlfaReference indTypeRef = resultDs.GetReference(j, "INDICATORTYPE");

                    string indicatorTypeName = "";
                    string currentRule = "";
                    IndicatorType anIndType = this.GetIndicatorType(indTypeRef);
                    if (anIndType != null)
                    {
                        indicatorTypeName = anIndType.Name;

                        IndicatorTypeComputationRule indRule = GetIndicatorComputationRule(anIndType, indRuleRef);
                        if (indRule != null)
                        {
                            currentRule = indRule.Name;
                        }
                    }

                    if (indRuleIsValid == "T")
                    {
                        validRules.Add(indRuleRef);
                        continue;
                    }
                    else
                    {
                        rulesToNotSupportTemp.Add(indRuleRef);
                        var errorMessage2 = "";
                        // The RuleComputationErrors header is logged once, before the first
                        // unsupported rule.
                        if(rulesToNotSupportTemp.Count == 1)
                        {
                            errorMessage2 = Tr.Translate(AlfaLog.RuleComputationErrors);
                            LogHelper.WriteWarning(LogSubjects.Database, errorMessage2);
                            if (Cntx.LogWriter != null)
                            {
                                Cntx.LogWriter.WriteWarning(errorMessage2);
                            }
                        }
                        errorMessage2 = string.Format(Tr.Translate(AlfaLog.RuleCmpMethodNotSupport), 
                                                                    indicatorTypeName, indTypeRef.ToString(), currentRule, indRuleRef.ToString());
                        if (Cntx.LogWriter != null)
                        {
                            Cntx.LogWriter.WriteWarning(errorMessage2);
                        }
                        LogHelper.WriteWarning(LogSubjects.Database, errorMessage2);
                    }
                }
            }
            catch (Exception ester)
            {
                if (Cntx.LogWriter != null)
                {
                    Cntx.LogWriter.WriteError(ester.Message);
                }
                LogHelper.WriteError(LogSubjects.Database, ester.Message, ester);
            }
            return mainTmpTableName;
        }

        /// <summary>
        /// Sends the batched statements as one BEGIN ... END script and always clears the list,
        /// even when execution throws, so the next batch starts empty.
        /// </summary>
        void ExecuteCommands(ref AlfaStrArray commands)
        {
            try
            {
                string script = "BEGIN \r\n" + commands.ToString("\r\n") + " END\r\n";
                Cntx.ModelSource.ExecuteNativeSqlDirect(script);
            }
            finally
            {
                commands.Clear();
            }
        }

        /// <summary>
        /// Selects ValueByQuery rules of indicator types that are not externally computed, belong
        /// to the given evaluation types, and whose rule base class is this class or unset. PRIO is
        /// 1 for rules naming the class explicitly. Ordering by evaluation type, indicator type,
        /// generation and PRIO descending puts the explicit rule first for each indicator type, and
        /// TempComputationInHash keeps only that first one.
        /// </summary>
        AlfaDataSet GenerateRulesDataSetCurrentClass(AlfaRefArray evTypesArray, AlfaReference indTypeRef, 
            string aClassName, AlfaClass aClass)
        {
            var query = @" SELECT ITCR.REFSTR ITCR_REFSTR, IT.REFSTR IT_REFSTR, ET.REFSTR ET_REFSTR, ITCR.QUERIES, 
  IT.GENERATION, ITCR.BASECLASS, ISNULL(IT.ISGLOBAL,0) IT_ISGLOBAL, ISNULL(ET.ISGLOBAL,0) ET_ISGLOBAL 
, CASE WHEN ITCR.BASECLASS = '" + aClass.Name.Replace("'", "''") + @"' THEN 1 ELSE 0 END PRIO 
 FROM INDTYP_COMP_RULE ITCR, INDICATORTYPE IT, EVALUATIONTYPE ET
  WHERE IT.EVALUATIONTYPE = ET.REFSTR
  AND ITCR.BASEINDICATORTYPE = IT.REFSTR
  AND ISNULL(IT.EXTERNCOMPUTED,0) = 0
  AND ITCR.INDICATORTYPECOMPUTATIONMETHOD = 'ValueByQuery'
";
            if (aClass.Name == GlobalIndicatorHostClass)
            {
                // Global host: rules with no base class or the global host base class, on global
                // indicator types only.
                query += @" AND ISNULL(ITCR.BASECLASS,'GlobalIndicatorHost') = 'GlobalIndicatorHost' AND ISNULL(IT.ISGLOBAL,0) = 1 
";
            }
            else
            {
                // An unset BASECLASS counts as this class through ISNULL.
                query += $@" AND ISNULL(ITCR.BASECLASS,'{aClass.Name.Replace("'", "''")}') = '{aClass.Name.Replace("'", "''")}' 
";
            }

            query += @" AND ( 
";
            // Evaluation type references are OR-ed inside one parenthesised condition.
            for (int ebe = 0; ebe < evTypesArray.Count; ebe++)
            {
                if (ebe > 0)
                {
                    query += " OR ";
                }
                query += " ET.REFSTR = '" + evTypesArray[ebe].ToString() + @"' 
";
            }

            query += @" ) 
";
            // For the global host class name the evaluation type must be global too.
            if (aClassName == GlobalIndicatorHostClass)
            {
                query += @" AND IT.ISGLOBAL = 1
 AND ET.ISGLOBAL = 1 
";
            }

            if (!AlfaReference.IsNullOrEmpty(indTypeRef))
            {
                query += " AND IT.REFSTR = '" + indTypeRef.ToString() + @"' 
";
            }
            query += @" ORDER BY ET.REFSTR, IT.REFSTR, IT.GENERATION ASC, PRIO DESC";

            return Cntx.ModelSource.GetDataSetSql(query);
        }

        /// <summary>
        /// Precomputes, in the database, rule values for all objects of a class for one generation.
        /// Evaluation types come from evTypeRef, or from computable indicator types of this
        /// generation, optionally only indTypeRef. Rules are validated, then per evaluation type
        /// one SELECT with a correlated subquery column per indicator type runs over the class
        /// table. Returns a Hashtable keyed by object and column alias plus the validation table
        /// name to drop; errors are logged and leave whatever was collected.
        /// </summary>
        public (Hashtable resultCache, string extratmptableName) TempComputationInHash(string aClassName,
            AlfaReference evTypeRef, ref Hashtable computationRuleText,
            AlfaReference indTypeRef = null, AlfaRefArray objectListArray = null, int generationVal = 0)
        {
            Hashtable toRet = new Hashtable();
            string extratmptableName = string.Empty;

            try
            {
                string hashKeySep = IndicatorsFlexHashKeySep;

                // aClassName may be Class:Stereotype; an unknown class or stereotype returns an
                // empty table and no table name.
                AlfaStrArray dataArray = new AlfaStrArray(aClassName, ":");

                string cnArr = dataArray[0];
                string stereotypeArr = "";
                if (dataArray.Count > 1)
                {
                    stereotypeArr = dataArray[1];
                }

                AlfaClass aClass = Cntx.ModelSource.FindClassByName(cnArr);
                if (aClass == null)
                    return (toRet, string.Empty);

                if(!string.IsNullOrEmpty(stereotypeArr))
                {
                    if (aClass.Stereotypes.Find(stereotypeArr) == null)
                        return (toRet, string.Empty);
                }

                AlfaRefArray evTypesArray = new AlfaRefArray();
                if (!AlfaReference.IsNullOrEmpty(evTypeRef))
                {
                    evTypesArray.Add(evTypeRef);
                }
                else
                {
                    IndicatorTypeArray indTypesArray = this.GetComputableIndicatorTypes(aClassName);
                    for (int i = 0; i < indTypesArray.Count; i++)
                    {
                        IndicatorType it = indTypesArray[i];
                        var evTypeRef2 = it.EvaluationType.Reference;

                        if (!AlfaReference.IsNullOrEmpty(indTypeRef) && it.Reference != indTypeRef)
                            continue;

                        if (it.Generation == generationVal)
                        {
                            if (!evTypesArray.Contains(evTypeRef2))
                                evTypesArray.Add(evTypeRef2);
                        }
                    }
                }

                List<AlfaReference> validRules = new List<AlfaReference>();
                List<AlfaReference> rulesNotSupported = new List<AlfaReference>();
                bool extractRules = false;
                string mainQueryCols = "";
                if (evTypesArray.Count > 0)
                {
                    #region Generate programmatically dataset containing the rules for the Class

                    try
                    {
                        AlfaDataSet validRulesDs = null;
                        var tmpRules = GenerateRulesDataSetCurrentClass(evTypesArray, indTypeRef, aClassName, aClass);
                    
                        // Keeps only rules of the requested generation in query order, so rules of
                        // one evaluation type stay contiguous.
                        validRulesDs = new AlfaDataSet();
                        validRulesDs.AddColumn("ITCR_REFSTR", AlfaValueType.Reference, false);
                        validRulesDs.AddColumn("IT_REFSTR", AlfaValueType.Reference, false);
                        validRulesDs.AddColumn("ET_REFSTR", AlfaValueType.Reference, false);
                        validRulesDs.AddColumn("QUERIES", AlfaValueType.Memo, false);

                        AlfaDataSet dsSep = new AlfaDataSet();
                        dsSep.CopyFrom(validRulesDs);

                        for (int i = 0; i < tmpRules.Count; i++)
                        {
                            if (tmpRules.GetInt(i, "GENERATION") == generationVal)
                            {
                                AlfaReference indRuleRef2 = tmpRules.GetReference(i, "ITCR_REFSTR");
                                AlfaReference indTypeRef2 = tmpRules.GetReference(i, "IT_REFSTR");
                                AlfaReference evTypeRef2 = tmpRules.GetReference(i, "ET_REFSTR");

                                validRulesDs.AddEmptyRow();
                                validRulesDs.PutValue(validRulesDs.Count - 1, "ITCR_REFSTR", indRuleRef2);
                                validRulesDs.PutValue(validRulesDs.Count - 1, "IT_REFSTR", indTypeRef2);
                                validRulesDs.PutValue(validRulesDs.Count - 1, "ET_REFSTR", evTypeRef2); 
                                validRulesDs.PutValue(validRulesDs.Count - 1, "QUERIES", tmpRules.GetString(i, "QUERIES"));
                                
                            }
                        }

                        // The quoted text of dummyBaseRef marks where the object reference belongs
                        // in the generated SQL; it is swapped for TMP_ALF.REFSTR below.
                        AlfaReference dummyBaseRef = new AlfaReference(-1, -1, -1);
                        
                        extratmptableName = ExecuteStoredProcedureToValidateComputationRules(validRulesDs, ref validRules, 
                                                            ref rulesNotSupported, ref computationRuleText, dummyBaseRef);
                        // Starting from dummyBaseRef makes the first row count as an
                        // evaluation-type change, which loads nothing because no columns are
                        // collected yet.
                        AlfaReference lastEvalTypeRef = dummyBaseRef;
                        string mainQueryColsForRule = "";
                        string previousColumnName = "";

                        for (int i = 0; i < validRulesDs.Count; i++)
                        {
                            try
                            {
                                AlfaReference evalTypeRef = validRulesDs.GetReference(i, "ET_REFSTR");
                                // On each change of evaluation type the columns collected for the
                                // previous one run as one query and the collections reset.
                                if (evalTypeRef != lastEvalTypeRef)
                                {
                                    if (!string.IsNullOrEmpty(mainQueryColsForRule))
                                    {
                                        extractRules = true;
                                        LoadQueryFromRuleDefinition(mainQueryColsForRule, aClass, stereotypeArr, objectListArray, ref toRet);
                                        extractRules = false;
                                    }

                                    lastEvalTypeRef = evalTypeRef;
                                    mainQueryColsForRule = "";
                                    mainQueryCols = "";
                                }

                                string queryText = validRulesDs.GetString(i, "QUERIES");
                                AlfaReference indTypeRef2 = validRulesDs.GetReference(i, "IT_REFSTR");

                                string addExceptionsColumnName = evalTypeRef + "_" + indTypeRef2;
                                // Only the first rule row per evaluation and indicator type pair
                                // is considered, the highest-PRIO one; later rules of the pair are
                                // skipped even when the first is then rejected as unsupported or
                                // invalid.
                                if(previousColumnName == addExceptionsColumnName)
                                {
                                    continue;
                                } else
                                {
                                    previousColumnName = addExceptionsColumnName;
                                }

                                AlfaReference indRuleRef2 = validRulesDs.GetReference(i, "ITCR_REFSTR");

                                if (rulesNotSupported.Contains(indRuleRef2))
                                    continue;

                                if (!validRules.Contains(indRuleRef2))
                                    continue;

                                IndicatorTypeComputationRule aRule = new IndicatorTypeComputationRule();
                                aRule.ReadSearchQueriesFromXml(this.Cntx, queryText);
                                aRule.Refstr = indRuleRef2;
                                if (aRule.ParsedQueries.Count == 0)
                                    continue;

                                string indicatorTypeName = "";
                                string currentRule = "";
                                IndicatorType anIndType = this.GetIndicatorType(indTypeRef2);
                                if (anIndType != null)
                                {
                                    indicatorTypeName = anIndType.Name;

                                    IndicatorTypeComputationRule indRule = GetIndicatorComputationRule(anIndType, indRuleRef2);
                                    if (indRule != null)
                                    {
                                        currentRule = indRule.Name;
                                    }
                                }

                                string computationRuleTextVal = (string)computationRuleText[indRuleRef2];
                                if (string.IsNullOrEmpty(computationRuleTextVal))
                                {
                                    queryText = aRule.ParsedQueries[0];
 
                                    var (success, finalQuery) = GetFinalComputationRuleQueryText(queryText, 
                                        dummyBaseRef);
                                    if (!success)
                                    {
                                        rulesNotSupported.Add(indRuleRef2);
                                        throw new AlfaSolutionException(string.Format(Tr.Translate(AlfaLog.ExecuteRuleFailed),
                                            indicatorTypeName, indTypeRef2.ToString(), currentRule, indRuleRef2.ToString()) + ": " +
                                            Tr.Translate(AlfaError.GenericError));
                                    }
                                    computationRuleTextVal = finalQuery;
                                    computationRuleText[indRuleRef2] = computationRuleTextVal;
                                }

                                if (!string.IsNullOrEmpty(mainQueryCols))
                                    mainQueryCols += ", ";

                                // mainQueryCols only gathers rule descriptions for warning
                                // messages about a failing batch; it is not SQL.
                                mainQueryCols += string.Format(Tr.Translate(AlfaLog.RuleCmpMethodNotSupportForColumnName),
                                                                indicatorTypeName, indTypeRef2.ToString(), currentRule, indRuleRef2.ToString());

                                // Correlates the subquery with each object row: a comparison with
                                // the quoted dummy reference becomes a comparison with
                                // TMP_ALF.REFSTR.
                                computationRuleTextVal = computationRuleTextVal.Replace("'" + dummyBaseRef.ToString() + "'", "TMP_ALF.REFSTR");
                                // The column alias is evaluation type, indicator type and rule
                                // joined by IndicatorsFlexHashKeySep; LoadQueryFromRuleDefinition
                                // prefixes the object reference, giving the key
                                // GetIndicatorComputedValue looks up.
                                mainQueryColsForRule += ",\r\n(" + computationRuleTextVal + ") AS \"" + evalTypeRef.ToString() + hashKeySep + 
                                                        indTypeRef2.ToString() + hashKeySep + indRuleRef2.ToString() + "\"";
                            }
                            catch (Exception e)
                            {
                                // Failures for one rule are logged and the loop moves on;
                                // AlfaSolutionException counts as a warning, other exceptions as
                                // errors.
                                if (Cntx.LogWriter != null)
                                {
                                    if (e is AlfaSolutionException)
                                    {
                                        if (extractRules)
                                        {
                                            Cntx.LogWriter.WriteWarning(string.Format(Tr.Translate(AlfaLog.FlexRuleComputationErrors), mainQueryCols) + ": " + e.Message);
                                        }
                                        else
                                        {
                                            Cntx.LogWriter.WriteWarning(e.Message);
                                        }
                                    }
                                    else
                                    {
                                        Cntx.LogWriter.WriteError(e.Message);
                                    }
                                }
                                if (e is AlfaSolutionException)
                                    LogHelper.WriteWarning(LogSubjects.Database, e.Message);
                                else
                                    LogHelper.WriteError(LogSubjects.Database, e.Message, e);
                            }                            
                        }
                        #region final load of rule queries
                        // Runs the columns gathered for the last evaluation type.
                        if (!string.IsNullOrEmpty(mainQueryColsForRule))
                        {
                            extractRules = true;
                            LoadQueryFromRuleDefinition(mainQueryColsForRule, aClass, stereotypeArr, objectListArray, ref toRet);
                            extractRules = false;
                        }
                        #endregion final load of rule queries
                    } 
                    catch (Exception e)
                    {
                        if (Cntx.LogWriter != null)
                        {
                            if (extractRules && (e is AlfaSolutionException))
                            {
                                Cntx.LogWriter.WriteWarning(string.Format(Tr.Translate(AlfaLog.FlexRuleComputationErrors),
                                    mainQueryCols) + ": " + e.Message);
                            }
                            else
                            {
                                Cntx.LogWriter.WriteError(e.Message);
                            }
                        }
                        if (extractRules && (e is AlfaSolutionException))
                            LogHelper.WriteWarning(LogSubjects.Database, string.Format(Tr.Translate(AlfaLog.FlexRuleComputationErrors),
                                    mainQueryCols) + ": " + e.Message);
                        else
                            LogHelper.WriteError(LogSubjects.Database, e.Message, e);
                    }
                    #endregion Generate programmatically dataset containing the rules for the Class
                }
            }
            catch (Exception e33)
            {
                if (Cntx.LogWriter != null)
                {
                    Cntx.LogWriter.WriteError(e33.Message);
                }
                LogHelper.WriteError(LogSubjects.Database, e33.Message, e33);
            }
            return (toRet, extratmptableName);
        }

        public (bool success, string query) GetFinalComputationRuleQueryText(string aQuery, AlfaReference dummyBaseRef)
        {
            string query = "";
            bool success = true;
            try
            {
                if (AlfaSqlParser.IsAQL(aQuery))
                {
                    aQuery = AlfaSql.GetParametrizedSql(Cntx.ModelSource, aQuery, dummyBaseRef, AlfaReference.Empty, null);
                    var parser = AlfaSqlParser.GetParser(aQuery, Cntx.ModelSource);
                    query = parser.CreateQuery(aQuery).GetSqlText();

                    if (!NativeSqlParser.IsSelectStatement(query, Cntx.ModelSource))
                    {
                        success = false;
                    }
                }
                else
                {
                    
                    aQuery = aQuery.Replace("BRIRITOR_QUERY_NATIVESQL", "");
                    
                    NativeSqlParser.IsStoredProcedure(aQuery);
                    
                    if (!NativeSqlParser.IsSelectStatement(aQuery, Cntx.ModelSource))
                    {
                        success = false;
                    }                    

                    aQuery = aQuery.Replace(":BASE", "@BASE");
                    var paramToQueryHash = new NameValueCollection();

                    if (NativeSqlParser.IsStoredProcedure(aQuery).isStoredProcedure)
                        paramToQueryHash.Add(@"@BASE", dummyBaseRef.ToString());
                    else
                        paramToQueryHash.Add(@"@BASE", dummyBaseRef.ToSqlString());

                    var ce = new GeneralQueryExecutor(Cntx.ModelSource);
                    ce.SetRowReference = false;
                    query = ce.GetQueryTextByNativeQuery(aQuery, paramToQueryHash);
                }
            } 
            catch(Exception)
            {
                throw;
            }

            return (success, query);
        }

        /// <summary>
        /// Runs SELECT TMP_ALF.REFSTR plus the given subquery columns over the class table, limited
        /// by stereotype and optionally to the listed objects, and stores each non-REFSTR cell in
        /// toRet under object reference, separator and column name; existing keys are overwritten.
        /// SQL failures are rethrown as AlfaSolutionException.
        /// </summary>
        private void LoadQueryFromRuleDefinition(string mainQueryCols, AlfaClass aClass, string stereotype, AlfaRefArray objectListArray, 
                                                 ref Hashtable toRet)
        {
            string hashKeySep = IndicatorsFlexHashKeySep;
            string mainSql = " SELECT TMP_ALF.REFSTR ";
            
            mainSql += mainQueryCols;

            mainSql += "\r\nFROM " + aClass.DBTableName + " TMP_ALF";
            mainSql += "\r\nWHERE ";

            // For classes with a Stereotype property: without a requested stereotype, rows with no
            // stereotype or the class name as stereotype match; with one, only that stereotype
            // matches.
            if (aClass.GlobalProperties.Contains("Stereotype"))
            {
                if(string.IsNullOrEmpty(stereotype))
                {
                    mainSql += $" ISNULL(TMP_ALF.STEREOTYPE,'{aClass.Name}') = '{aClass.Name}' \r\n";
                } 
                else
                {
                    mainSql += " TMP_ALF.STEREOTYPE = '" + stereotype.Replace("'", "''") + "' \r\n";
                }
            }
            else
            {
                mainSql += " 1 = 1 \r\n";
            }

            // Objects are OR-ed by REFSTR equality; no list means all objects of the class.
            if (objectListArray != null && objectListArray.Count > 0)
            {
                mainSql += " AND ( \r\n";
                for (int i = 0; i < objectListArray.Count; i++)
                {
                    if (i > 0)
                        mainSql += " OR ";
                    mainSql += " TMP_ALF.REFSTR = '" + objectListArray[i].ToString() + "'  \r\n";
                }
                mainSql += " ) \r\n";
            }

            AlfaDataSet mainDS = null;
            try
            {
                mainDS = Cntx.ModelSource.GetDataSetSql(mainSql);               
            }
            catch (Exception e)
            {
                throw new AlfaSolutionException(e);
            }
  
            for (int i = 0; i < mainDS.Rows.Count; i++)
            {
                AlfaReference objRef = (AlfaReference)mainDS.GetReference(i, "REFSTR");

                for (int j = 0; j < mainDS.Columns.Count; j++)
                {
                    string columnName = mainDS.Columns[j];
                    if(!string.Equals(columnName, "REFSTR", StringComparison.InvariantCulture))
                    {
                        string key = objRef + hashKeySep + columnName;
                        AlfaValue valToStore = mainDS.GetValue(i, columnName);

                        toRet[key] = valToStore;
                    }
                }
            }
        }

        /// <summary>
        /// Non-flex run over all objects of a class: bLoadRuleQueries false makes
        /// ComputeAutoIndicatorsForClass call ComputeAutoIndicator per object, each in its own
        /// transaction, optionally limited to one evaluation type name; any returned tables are
        /// dropped.
        /// </summary>
        public void ComputeAutoIndicatorsForClass(string aClassName, string anEvalType, AlfaStrArray anErrorList, bool bComputeRulesWithoutBaseClass = false)
        {
            var per1 = new Hashtable();
            var per2 = new Hashtable();
            // Arguments: no evaluation type, indicator type or object filter, bLoadRuleQueries
            // false and bBulkSave true.
            AlfaStrArray flexTmpClassesList = ComputeAutoIndicatorsForClass(aClassName, anEvalType, anErrorList, ref per1, ref per2, null, null, null, 
                false, true, bComputeRulesWithoutBaseClass, null, null);

            if (flexTmpClassesList != null)
            {
                for (int i = 0; i < flexTmpClassesList.Count; i++)
                {
                    Cntx.ModelSource.DB.DeleteTableIfExists(flexTmpClassesList[i]);
                }
            }            
        }

        // tries to compute numeric auto values of indicators. anErrorList ignored now
        public AlfaStrArray ComputeAutoIndicatorsForClass(string aClassName, string anEvalType, AlfaStrArray anErrorList, 
                                                        ref Hashtable finalQueryTextHash, ref Hashtable hashEvTypes,
                                                           AlfaReference evTypeRef = null, AlfaReference indTypeRef = null, 
                                                           AlfaRefArray objectListArray = null, bool bLoadRuleQueries = true, bool bBulkSave = true, 
                                                           bool bComputeRulesWithoutBaseClass = false, 
                                                           AlfaStrArray allClassNames = null, AlfaRefArray allCCRefs = null,
                                                           bool bCreateDBConnForTmp = false)
        {
            // Main entry for computing a class's auto indicators. Computable types are filtered by
            // evaluation type name and indTypeRef, and the class's objects are loaded once. Each
            // generation then runs in turn: in flex mode TempComputationInHash precomputes rule
            // values, ComputeAutoIndicatorFlexBulk computes each object and
            // ConsolidateComputationInDB writes the queue; otherwise ComputeAutoIndicator runs per
            // object. Returns temporary table names the caller must drop.
            AlfaStrArray flexTmpClassesList = new AlfaStrArray();
            IndicatorTypeArray indTypes = GetComputableIndicatorTypes(aClassName, ref hashEvTypes, allClassNames, allCCRefs);

            if (!string.IsNullOrEmpty(anEvalType))
            {
                for (int i = indTypes.Count - 1; i >= 0; i--)
                {
                    if (!indTypes[i].EvaluationType.Name.Equals(anEvalType))
                        indTypes.RemoveAt(i);
                }
            }
            if (!AlfaReference.IsNullOrEmpty(indTypeRef))
            {
                for (int i = indTypes.Count - 1; i >= 0; i--)
                {
                    if (!indTypes[i].Reference.Equals(indTypeRef))
                        indTypes.RemoveAt(i);
                }
            }

            if (indTypes.Count == 0)
                return flexTmpClassesList;

            // When no type declares a generation, types with a rule that aggregates other
            // indicator types get Generation 1 and the list is resorted, so in non-flex runs they
            // are computed after the others.
            int maxGeneration = 0;
            for (int i = 0; i < indTypes.Count; i++)
            {
                maxGeneration = Math.Max(maxGeneration, indTypes[i].Generation);
            }
            if (maxGeneration == 0)
            {
                for (int i = 0; i < indTypes.Count; i++)
                {
                    IndicatorType indType = indTypes[i];
                    for (int j = 0; j < indType.ComputationRules.Count; j++)
                    {
                        if (indType.ComputationRules[j].IndicatorTypes.Count != 0)
                        {
                            indType.Generation = 1;
                            break;
                        }
                    }
                }
                indTypes.Sort();
            }

            // Flex runs process generations 0 to maxGeneration in order, for example 0, 1, 2 when
            // maxGeneration is 2; non-flex runs make a single pass over types already in
            // generation order.
            AlfaIntArray generations = new AlfaIntArray();
            generations.Add(0);
            if(maxGeneration > 0 && bLoadRuleQueries)
            {
                for (int ius = 1; ius <= maxGeneration; ius++)
                    generations.Add(ius);
            }
            AlfaDataSet curDSMemory = null;
            string aBaseClass = "";
            for (int yuc = 0; yuc < generations.Count; yuc++)
            {
                int generationVal = generations[yuc];

                Hashtable dsValuesByRules = null;
                string tmpTableNameRules = string.Empty ;
                if (bLoadRuleQueries)
                {
                    if(maxGeneration > 0)
                    {
                        LogHelper.WriteDebug(LogSubjects.Database, "ComputeAutoIndicator (Flex) execution for generation value =" + generationVal.ToString());
                    }

                    LogHelper.WriteDebug(LogSubjects.Database, "TempComputationInHash start");
                    (dsValuesByRules, tmpTableNameRules) = this.TempComputationInHash(aClassName, evTypeRef, 
                        ref finalQueryTextHash, indTypeRef, objectListArray, generationVal);
                    
                    if(!string.IsNullOrEmpty(tmpTableNameRules))
                        flexTmpClassesList.Add(tmpTableNameRules);

                    LogHelper.WriteDebug(LogSubjects.Database, "TempComputationInHash end");
                }

                // Objects are loaded once, in the first generation. The class name is split into
                // base class and stereotype condition; with an object list REFSTR must be in it,
                // and an empty list first receives an empty reference, which changes the caller's
                // array.
                if (curDSMemory == null)
                {
                    string whereClause = "";
                    aBaseClass = AlfaClass.ParseClassName(aClassName, ref whereClause);

                    AlfaSql anSql = new AlfaSql(aBaseClass, "");
                    if (whereClause != "")
                    {
                        whereClause = whereClause.Replace("'", "''");
                        anSql.Where = " ( AND ";
                        anSql.Where += " Stereotype = '" + whereClause + "' ";
                    }

                    if (objectListArray != null)
                    {
                        if (objectListArray.Count == 0)
                            objectListArray.Add(AlfaReference.Empty);

                        if(string.IsNullOrEmpty(anSql.Where))
                            anSql.Where = " ( AND ";

                        anSql.Where += " REFSTR CONTAINSOR '" + objectListArray.ToCommaString() + "' ";
                    }

                    if (!string.IsNullOrEmpty(anSql.Where))
                        anSql.Where += " )";
                    
                    curDSMemory = Cntx.GetDataSet(anSql);
                }

                List<IndicatorDataBulkUpdate> listBulkUpdate = new List<IndicatorDataBulkUpdate>();

                #region Loop through classes with computation rules
                if (bLoadRuleQueries)
                {

                    LogHelper.WriteDebug(LogSubjects.Database, "ComputeAutoIndicator (Flex) start");
                    LogHelper.WriteDebug(LogSubjects.Database, "Total indicators loaded in hash for flex computation = " + dsValuesByRules.Count.ToString());
                }
                else
                {
                    LogHelper.WriteDebug(LogSubjects.Database, "ComputeAutoIndicator start");
                }

                AlfaDataSet dsSemRefsData = null;
                
                // dsSemRefsData starts null in each generation; the first object fills it with
                // stored indicator rows of all objects, and later objects share it by ref.
                AlfaRefArray currentRefs = curDSMemory.GetRowsReferences();
                IndicatorTypeArray indTypesForThisGeneration = new IndicatorTypeArray();

                if (bLoadRuleQueries)
                {
                    for (int kop = 0; kop < indTypes.Count; kop++)
                    {
                        if (indTypes[kop].Generation == generationVal)
                        {
                            indTypesForThisGeneration.Add(indTypes[kop]);
                        }
                    }
                    // Flex generations without indicator types are skipped entirely, consolidation
                    // included.
                    if (indTypesForThisGeneration.Count == 0)
                        continue;
                }

                for (int i = 0; i < curDSMemory.Count; i++)
                {
                    try
                    {
                        if (!bLoadRuleQueries)
                        {
                            ComputeAutoIndicator(curDSMemory[i].Reference, indTypes);
                        }
                        else
                        {
                            ComputeAutoIndicatorFlexBulk(curDSMemory[i].Reference, currentRefs,
                                                            ref dsSemRefsData, indTypesForThisGeneration,
                                                            dsValuesByRules, listBulkUpdate, bBulkSave, generationVal, 
                                                            bComputeRulesWithoutBaseClass);
                        }
                    }
                    catch (AlfaDBException e)
                    {
                        // A bulk modification cancelled with a transaction aborts the whole run;
                        // other AlfaDBExceptions are swallowed, and other exceptions are logged
                        // while the loop continues.
                        if((AlfaError)e.Error == AlfaError.BulkModifyCanceledWithTran)
                            throw;
                    }
                    catch (Exception e)
                    {
                        if (Cntx.LogWriter != null)
                        {
                            Cntx.LogWriter.WriteError(e);
                        }
                    }
                }
                LogHelper.WriteDebug(LogSubjects.Database, "ComputeAutoIndicator end");
                #endregion

                #region Persist computed indicator from list to database
                // Queued results are written at the end of each generation, so stored values read
                // by later generations already include it.
                if (bLoadRuleQueries & bBulkSave && listBulkUpdate != null && listBulkUpdate.Count > 0)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, "ConsolidateComputationInDB start");
                    LogHelper.WriteDebug(LogSubjects.Database, "Total computed indicators to check = " + listBulkUpdate.Count.ToString());
                    if (Cntx.LogWriter != null)
                    {
                        Cntx.LogWriter.WriteInfo(Tr.Translate(AlfaLog.CheckAndRefreshIndicators));
                    }
                    AlfaStrArray tempResult = ConsolidateComputationInDB(listBulkUpdate, aBaseClass, evTypeRef, indTypeRef, objectListArray);
                    flexTmpClassesList.Add(tempResult);
                    LogHelper.WriteDebug(LogSubjects.Database, "ConsolidateComputationInDB end");
                }
                #endregion
            }
            return flexTmpClassesList;
        }

        /// <summary>
        /// Inserts instances through a batch writer: rows are applied every 5000 and after the last
        /// one, each apply optionally inside a ReadUncommitted transaction. Example: 12000 rows
        /// apply at 5000, 10000 and 12000. The writer is always closed, and an empty array applies
        /// nothing.
        /// </summary>
        private void AddInstancesBulk(AlfaInstArray insts, AlfaClass aClass, bool bStartTransaction = false)
        {
            int num = insts.Count;
            var assocClCursor = new AlfaDbClassCursor(Cntx.ModelSource.DB, aClass);
            AlfaDbWriter assocWriterT = assocClCursor.OpenWriter(DbWriteOperation.InsertBatch, num);
            int maxBatchSize = 5000;
            try
            {
                int batchCnt = 0;
                for (int i = 0; i < insts.Count; i++)
                {
                    var inst = insts[i];
                    assocClCursor.InsertInstance(assocWriterT, inst);
                    batchCnt++;
                    if (batchCnt >= maxBatchSize || i == num - 1)
                    {
                        batchCnt = 0;
                        if (bStartTransaction)
                            Cntx.ModelSource.DB.StartTransactionInternal(IsolationLevel.ReadUncommitted);

                        bool success = false;
                        try
                        {
                            assocWriterT.ApplyBulk();
                            success = true;
                        }
                        finally
                        {
                            if (bStartTransaction)
                                Cntx.ModelSource.DB.EndTransactionInternal(success);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                assocWriterT.Close();
            }
        }

        /// <summary>
        /// Creates an in-memory copy of a class under a unique name with the same global
        /// properties, plus an empty table with the source table's layout through SELECT INTO with
        /// WHERE 1 = 0 on the temp database. The table stays until the caller drops it.
        /// </summary>
        private AlfaClass CreateTmpClass(AlfaClass aMainClass)
        {
            AlfaDatabase dbTmpObj = null;
            if (this.instCountDB != null)
            {
                dbTmpObj = this.instCountDB;
            }
            else
            {
                dbTmpObj = Cntx.ModelSource.DB;
            }

            // class with temp instances
            AlfaClass aTmpClass = new AlfaClass();
            aTmpClass.Name = aMainClass.Name + FlexIndicatorScanTmpClassNameSufix + AlfaGuid.New();

            foreach (var p in aMainClass.GlobalProperties)
            {
                aTmpClass.AddProperty(p);
            }
            aTmpClass.CreateGlobalProperties();
            aTmpClass.TechName = aTmpClass.Name;
            aTmpClass.EnableInstanceTranslation = aMainClass.EnableInstanceTranslation;

            // If exists, delete (should be empty)
            dbTmpObj.DeleteTableIfExists(aTmpClass.DBTableName);

            // create table
            string sql2 = $"SELECT * INTO {aTmpClass.DBTableName} FROM {aMainClass.DBTableName} WHERE 1 = 0";
            dbTmpObj.ExecuteSql(sql2);

            aTmpClass.RescanProperties(false);
            return aTmpClass;
        }

        /// <summary>
        /// Writes queued flex results with the fewest changes. Stored indicators of the class's
        /// objects are loaded into memory by object, evaluation type and indicator type; each entry
        /// is then sorted into insert, update, delete or scan-only refresh, and each group is
        /// written in bulk, updates and deletes through temporary tables joined on ALFA_INSTID.
        /// Returns the temporary table names, also after failure; returns none when a needed class
        /// is missing.
        /// </summary>
        private AlfaStrArray ConsolidateComputationInDB(List<IndicatorDataBulkUpdate> listBulkUpdate, string aBaseClassName, 
            AlfaReference evTypeRef, AlfaReference indTypeRef, AlfaRefArray objectListArray)
        {
            AlfaStrArray flexTmpClassesList = new AlfaStrArray();
            AlfaClass indTmpClassForBulk = null;
            AlfaClass indTmpClassForBulkForUpdates = null;
            AlfaClass indTmpClassForLastCompTmpTableRows = null;

            if (listBulkUpdate == null || listBulkUpdate.Count == 0)
                return flexTmpClassesList;

            AlfaClass indClass = Cntx.FindClassByName(indClassName);
            AlfaClass indScanClass = Cntx.FindClassByName(EvaluationManager.AlfaIndicatorScanClassName);
            AlfaClass mainClass = Cntx.FindClassByName(aBaseClassName);

            if (mainClass == null || indClass == null || indScanClass == null)
                return flexTmpClassesList;

            try
            {
                AlfaDatabase dbTmpObj = null;
                if (this.instCountDB != null)
                {
                    dbTmpObj = this.instCountDB;
                }
                else
                {
                    dbTmpObj = Cntx.ModelSource.DB;
                }

                LogHelper.WriteDebug(LogSubjects.Database, "Consolidate computation started");

                // class with temp instances for deletes
                indTmpClassForBulk = CreateTmpClass(indClass);              

                // class with temp instances for updates
                indTmpClassForBulkForUpdates = CreateTmpClass(indClass);
             
                // class with temp instances for last computed values
                indTmpClassForLastCompTmpTableRows = CreateTmpClass(indScanClass);
                // Instances created from the update copy carry the indicator class id.
                indTmpClassForBulkForUpdates.Id = indClass.Id;

                // Index supporting the OBJECT join when scan times are refreshed from this table.
                string sql3 = $"CREATE INDEX {indTmpClassForLastCompTmpTableRows.DBTableName}I1 ON {indTmpClassForLastCompTmpTableRows.DBTableName}(OBJECT)";
                dbTmpObj.ExecuteSql(sql3);

                LogHelper.WriteDebug(LogSubjects.Database, "Loading existing DB indicators in memory");

                Hashtable valuesInTempClass = new Hashtable();
                // Candidates are indicators whose type has computation rules and is not computed
                // externally, and whose OBJECT text starts with the main class id and a hyphen;
                // indicator type, evaluation type, aspect and object list narrow further.
                string sqlFill2 = $"SELECT I.REFSTR, I.OBJECT, I.INDICATORTYPE, I.EVALUATIONTYPE, I.VALUE \r\n" +
                                  $" FROM {indClass.DBTableName} I, INDICATORTYPE IT \r\n" +
                                  $" WHERE IT.REFSTR = I.INDICATORTYPE \r\n" +
                                  $" AND ISNULL(IT.EXTERNCOMPUTED,0) = 0 \r\n" +
                                  $" AND EXISTS (SELECT 1 FROM INDTYP_COMP_RULE WHERE BASEINDICATORTYPE = I.INDICATORTYPE " +
                                  $") \r\n" +
                                  $" AND I.OBJECT LIKE '{mainClass.Id}-%' \r\n";

                if (!AlfaReference.IsNullOrEmpty(indTypeRef))
                {
                    sqlFill2 += " AND I.INDICATORTYPE = '" + indTypeRef.ToString() + "' \r\n";
                }

                if (!AlfaReference.IsNullOrEmpty(evTypeRef))
                {
                    sqlFill2 += " AND I.EVALUATIONTYPE = '" + evTypeRef.ToString() + "' \r\n";
                }

                if (AlfaReference.IsNullOrEmpty(this.aspect))
                {
                    sqlFill2 += " AND I.ASPECT IS NULL \r\n";
                }
                else
                {
                    sqlFill2 += " AND I.ASPECT LIKE '%" + this.aspect.ToString() + "%'\r\n";
                }

                if (objectListArray != null && objectListArray.Count > 0)
                {
                    sqlFill2 += " AND ( \r\n";
                    for (int i = 0; i < objectListArray.Count; i++)
                    {
                        if (i > 0)
                            sqlFill2 += " OR ";
                        sqlFill2 += " I.OBJECT = '" + objectListArray[i].ToString() + "'  \r\n";
                    }

                    sqlFill2 += " ) \r\n";
                }

                var indicatorValues = Cntx.ModelSource.GetDataSetSql(sqlFill2);
                var keySep = EvaluationManager.IndicatorsFlexHashKeySep;

                for (int i = 0; i < indicatorValues.Count; i++)
                {
                    var indRef = indicatorValues.GetReference(i, "REFSTR");
                    var objRef = indicatorValues.GetReference(i, "OBJECT");
                    var indTypeRef3 = indicatorValues.GetReference(i, "INDICATORTYPE");
                    var evTypeRef3 = indicatorValues.GetReference(i, "EVALUATIONTYPE");
                    var value = indicatorValues.GetValue(i, "VALUE");


                    // Same key shape as the queued entries; a later stored row with the same key
                    // replaces the earlier one.
                    string key = objRef + keySep + evTypeRef3 + keySep + indTypeRef3;
                    
                    var kp = new KeyValuePair<AlfaReference, AlfaValue>(indRef, value);
                    
                    valuesInTempClass[key] = kp;
                }

                AlfaInstArray instsForBulk = new AlfaInstArray();
                AlfaInstArray updatedInstsForBulk = new AlfaInstArray();
                AlfaInstArray instsForLastRefreshForBulk = new AlfaInstArray();
                AlfaInstArray instsTmpLastRefreshForBulk = new AlfaInstArray();
                AlfaInstArray instsToDelete = new AlfaInstArray();

                AlfaInstance anInst = null;
                LogHelper.WriteDebug(LogSubjects.Database, "Checking indicators to refresh (compare DB data and new computed data)");

                long counterIdForTmpInstance = 1;
                for (int i = 0; i < listBulkUpdate.Count; i++)
                {
                    IndicatorDataBulkUpdate entry = listBulkUpdate[i];
                    var key = entry.SemRef.ToString() + keySep + entry.EvTypeRef.ToString() + keySep + entry.IndTypeRef.ToString();

                    KeyValuePair<AlfaReference, AlfaValue>? instInfoInDB = null;
                    if (valuesInTempClass.ContainsKey(key))
                    {
                        instInfoInDB = (KeyValuePair<AlfaReference, AlfaValue>)valuesInTempClass[key];
                    }

                    // Decision per entry: undefined with a stored row deletes it; undefined
                    // without one does nothing; defined without a stored row inserts; defined with
                    // a stored real value updates when different and only refreshes the scan time
                    // when equal. Example: stored 4.0 and computed 4.0 refresh the scan; computed
                    // 5.0 updates. A stored value that is not a real leads to no action.
                    if (entry.DVal == double.MinValue)
                    {
                        if (instInfoInDB != null)
                        {
                            // The delete copy reuses the stored instance id and reference, so the
                            // DELETE can match on ALFA_INSTID.
                            anInst = Cntx.ModelSource.CreateInstance(indTmpClassForBulk, instInfoInDB.Value.Key.InstanceId);
                            anInst.Reference.Set(instInfoInDB.Value.Key);
                            anInst.Guid = AlfaGuid.New();
                            anInst.PutValue("Name", entry.IndTypeName);
                            anInst.PutValue("Object", entry.SemRef);
                            anInst.PutValue("IndicatorType", entry.IndTypeRef);
                            anInst.PutValue("EvaluationType", entry.EvTypeRef);
                            if (!Aspect.IsEmpty)
                                anInst.PutValue("Aspect", Aspect);
                            instsToDelete.Add(anInst);
                        }
                    }
                    else if (instInfoInDB == null)
                    {
                        // New instances get provisional ids 1, 2, 3 and so on until real ids are
                        // reserved below.
                        anInst = indClass.CreateInstance(counterIdForTmpInstance);
                        anInst.PutValue("Name", entry.IndTypeName);
                        anInst.PutValue("Object", entry.SemRef);
                        anInst.PutValue("IndicatorType", entry.IndTypeRef);
                        anInst.PutValue("EvaluationType", entry.EvTypeRef);
                        if (!Aspect.IsEmpty)
                            anInst.PutValue("Aspect", Aspect);
                        anInst.PutValue("SemanticValue", entry.SemVal);
                        anInst.PutValue("Value", entry.DVal);
                        anInst.ClearValue("Comments");
                        anInst.PutValue("UpdateTime", DateTime.Now);
                        instsForBulk.Add(anInst);
                        counterIdForTmpInstance++;
                    }
                    else
                    {
                        var dbVal = instInfoInDB.Value.Value as AlfaRealValue;
                        if (dbVal != null)
                        {
                            if (entry.DVal != dbVal.Datum)
                            {
                                anInst = Cntx.ModelSource.CreateInstance(indTmpClassForBulkForUpdates, instInfoInDB.Value.Key.InstanceId);
                                anInst.Reference.Set(instInfoInDB.Value.Key);
                                anInst.Guid = AlfaGuid.New();
                                anInst.PutValue("Name", entry.IndTypeName);
                                anInst.PutValue("Object", entry.SemRef);
                                anInst.PutValue("IndicatorType", entry.IndTypeRef);
                                anInst.PutValue("EvaluationType", entry.EvTypeRef);
                                if (!Aspect.IsEmpty)
                                    anInst.PutValue("Aspect", Aspect);
                                anInst.PutValue("SemanticValue", entry.SemVal);
                                anInst.PutValue("Value", entry.DVal);
                                anInst.ClearValue("Comments");
                                anInst.PutValue("UpdateTime", DateTime.Now);
                                updatedInstsForBulk.Add(anInst);
                            }
                            else
                            {
                                var ainst = Cntx.ModelSource.CreateInstance(indTmpClassForLastCompTmpTableRows,
                                                            instInfoInDB.Value.Key.InstanceId);
                                ainst.PutValue("OBJECT", instInfoInDB.Value.Key);
                                ainst.PutValue("LAST_SCAN", DateTime.Now);
                                instsTmpLastRefreshForBulk.Add(ainst);
                            }
                        }
                    }
                }

                if (Cntx.LogWriter != null)
                {
                    Cntx.LogWriter.WriteInfo(string.Format(Tr.Translate(AlfaLog.IndicatorsToAdd), instsForBulk.Count));
                    Cntx.LogWriter.WriteInfo(string.Format(Tr.Translate(AlfaLog.IndicatorsToDelete), instsToDelete.Count));
                    Cntx.LogWriter.WriteInfo(string.Format(Tr.Translate(AlfaLog.IndicatorsToUpdate), updatedInstsForBulk.Count));
                }

                if (instsForBulk.Count > 0)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, string.Format("Creating {0} instances", instsForBulk.Count));
                    // ReserveInstanceId returns the first id of a block. Example: a start of 1000
                    // with three new indicators gives ids 1000, 1001 and 1002. Each reference is
                    // updated before the scan instance receives it as OBJECT, so scan rows point
                    // at the final references.
                    int num2 = (int)Cntx.ModelSource.ReserveInstanceId(indClass.Id, instsForBulk.Count);
                    for (int zxa = 0; zxa < instsForBulk.Count; zxa++)
                    {
                        instsForBulk[zxa].Id = zxa + num2;
                        instsForBulk[zxa].Reference.InstanceId = instsForBulk[zxa].Id;
                        var inst = indScanClass.CreateInstance(zxa + 1);
                        inst.PutValue("OBJECT", instsForBulk[zxa].Reference);
                        inst.PutValue("LAST_SCAN", DateTime.Now);
                        instsForLastRefreshForBulk.Add(inst);
                    }

                    // Inserted without a transaction of its own.
                    AddInstancesBulk(instsForBulk, indClass, false);

                }

                // Scan instances receive real ids from a separate block reserved for the scan
                // class.
                if (instsForLastRefreshForBulk.Count > 0)
                {
                    // 1. add instances for scan dates for all scanned instances
                    int startId = (int)Cntx.ModelSource.ReserveInstanceId(indScanClass.Id, instsForLastRefreshForBulk.Count);
                    for (int zxa = 0; zxa < instsForLastRefreshForBulk.Count; zxa++)
                    {
                        instsForLastRefreshForBulk[zxa].Id = zxa + startId;
                        instsForLastRefreshForBulk[zxa].Reference.InstanceId = instsForLastRefreshForBulk[zxa].Id;
                    }

                    AddInstancesBulk(instsForLastRefreshForBulk, indScanClass, false);
                }

                if (updatedInstsForBulk.Count > 0)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, string.Format("Updating {0} instances",
                        updatedInstsForBulk.Count));
                    // Changed values go to the update table, then one UPDATE joins it to the
                    // indicator table on ALFA_INSTID; a second statement refreshes scan times by
                    // matching REFSTR, which the temporary rows share with the stored indicators.
                    AddInstancesBulk(updatedInstsForBulk, indTmpClassForBulkForUpdates, false);

                    // 1. update main table for all cases of update
                    var tmpTableName = indTmpClassForBulkForUpdates.DBTableName;
                    string sql4 = " UPDATE " + indClass.DBTableName + " ";
                    sql4 += " SET VALUE = B.VALUE ";
                    sql4 += " , SEMANTICVALUE = B.SEMANTICVALUE ";
                    sql4 += " , UPDATETIME = B.UPDATETIME ";
                    sql4 += " FROM " + indClass.DBTableName + " A ";
                    sql4 += " JOIN " + tmpTableName + " B ";
                    sql4 += "     ON A.ALFA_INSTID = B.ALFA_INSTID";

                    Cntx.ModelSource.ExecuteNativeSqlDirect(sql4);

                    // 2. Update last scan dates after successfull update of the value
                    sql4 = " UPDATE " + indScanClass.DBTableName + " ";
                    sql4 += " SET LAST_SCAN = GETDATE() ";
                    sql4 += " WHERE EXISTS ( ";
                    sql4 += " SELECT 1 FROM " + indClass.DBTableName + " A ";
                    sql4 += " JOIN " + tmpTableName + " B ";
                    sql4 += "     ON A.REFSTR = B.REFSTR AND A.REFSTR = " + indScanClass.DBTableName + ".OBJECT )";
                    Cntx.ModelSource.ExecuteNativeSqlDirect(sql4);
                }

                // For unchanged values the scan copy is filled, and scan rows whose OBJECT appears
                // there get the database's current time.
                if (instsTmpLastRefreshForBulk.Count > 0)
                {
                    AddInstancesBulk(instsTmpLastRefreshForBulk, indTmpClassForLastCompTmpTableRows, false);

                    var tmpTableName = indTmpClassForLastCompTmpTableRows.DBTableName;
                    string sql4 = " UPDATE " + indScanClass.DBTableName + " ";
                    sql4 += " SET LAST_SCAN = GETDATE() ";
                    sql4 += " WHERE EXISTS ( ";
                    sql4 += " SELECT 1 FROM " + indClass.DBTableName + " A ";
                    sql4 += " JOIN " + tmpTableName + " B ";
                    sql4 += "     ON A.REFSTR = B.OBJECT AND A.REFSTR = " + indScanClass.DBTableName + ".OBJECT )";
                    Cntx.ModelSource.ExecuteNativeSqlDirect(sql4);
                }
                
                // Indicators to remove are copied into the delete table and then deleted from the
                // indicator table by ALFA_INSTID.
                if (instsToDelete.Count > 0)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, string.Format("Deleting {0} instances",
                        instsToDelete.Count));
                    AddInstancesBulk(instsToDelete, indTmpClassForBulk, false);
                    // Delete all rows that are not required
                    string sqlDelete = "DELETE FROM " + indClass.DBTableName + " \r\n";
                    sqlDelete += " WHERE EXISTS ( \r\n";
                    sqlDelete += $" SELECT 1 FROM {indTmpClassForBulk.DBTableName} S WHERE S.ALFA_INSTID = {indClass.DBTableName}.ALFA_INSTID ";
                    sqlDelete += " ) ";
                    Cntx.ModelSource.ExecuteNativeSqlDirect(sqlDelete);
                }

                LogHelper.WriteDebug(LogSubjects.Database, "Consolidate computation finished");

            }
            catch (AlfaDBException e)
            {
                // Cancellation of a bulk modification is rethrown; other AlfaDBExceptions are
                // swallowed and other exceptions logged.
                if((AlfaError)e.Error == AlfaError.BulkModifyCanceledWithTran)
                    throw;
            }
            catch (Exception e)
            {
                if (Cntx.LogWriter != null)
                {
                    Cntx.LogWriter.WriteError(e);
                }
            } 
            finally
            {
                // Table names are collected in finally so they reach the caller even after a
                // failure.
                try
                {
                    if (indTmpClassForBulk != null)
                        flexTmpClassesList.Add(indTmpClassForBulk.DBTableName);

                    if (indTmpClassForBulkForUpdates != null)
                        flexTmpClassesList.Add(indTmpClassForBulkForUpdates.DBTableName);
                    if (indTmpClassForLastCompTmpTableRows != null)
                        flexTmpClassesList.Add(indTmpClassForLastCompTmpTableRows.DBTableName);
                }
                catch (Exception)
                {

                }
            }
            return flexTmpClassesList;
        }

        /// <summary>
        /// Computes auto indicators for objects returned by a query. AQL is parametrized with empty
        /// base references; native SQL must be a SELECT or a stored procedure call and runs without
        /// parameters, failures logged at debug level. Indicator types come from the class of the
        /// first row's object, filtered by evaluation type name and ordered by generation, and each
        /// object goes through ComputeAutoIndicator with errors logged per object.
        /// </summary>
        public void ComputeAutoIndicatorsForSql(string anSql, string anEvalType)
        {
            AlfaDataSet ds = null;
            if (AlfaSqlParser.IsAQL(anSql))
            {
                anSql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, anSql, AlfaReference.Empty, AlfaReference.Empty, null);
                ds = Cntx.ModelSource.GetDataSet(anSql);
            }
            else
            {
                // check for query parameters
                // at least == '@BASE' are required
                var (isStoredProcedure, _) = NativeSqlParser.IsStoredProcedure(anSql);
                if (!NativeSqlParser.IsSelectStatement(anSql, Cntx.ModelSource) && !isStoredProcedure)
                {
                    throw new AlfaSolutionException(Tr.Translate("Only SELECT statements in native SQL are allowed."));
                }

                var paramToQueryHash = new NameValueCollection();

                var ce = new GeneralQueryExecutor(Cntx.ModelSource);
                try
                {
                    ds = ce.GetDataSetByNativeQuery(anSql, paramToQueryHash);
                }
                catch(Exception e1)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e1.Message, e1);
                }
            }
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            if (Cntx.LogWriter != null)
            {
                Cntx.LogWriter.WriteInfo(string.Format(Tr.Translate("Query {0} returns {1} objects."), anSql, ds.Count));
            }
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }

            // GetClassName gives the class without stereotype, and that class's indicator types
            // are applied to every row.
            string className = Cntx.GetClassName(ds[0].Reference);
            IndicatorTypeArray indTypes = GetComputableIndicatorTypes(className);

            #region Compute indicators for specific evaluation type
            if (!string.IsNullOrEmpty(anEvalType))
            {
                for (int i = indTypes.Count - 1; i >= 0; i--)
                {
                    if (!indTypes[i].EvaluationType.Name.Equals(anEvalType))
                        indTypes.RemoveAt(i);
                }
            }
            #endregion

            if (indTypes.Count == 0) return;

            int maxGeneration = 0;
            for (int i = 0; i < indTypes.Count; i++)
            {
                maxGeneration = Math.Max(maxGeneration, indTypes[i].Generation);
            }
            if (maxGeneration == 0)
            {
                #region Compute generations for indicator types
                for (int i = 0; i < indTypes.Count; i++)
                {
                    IndicatorType indType = indTypes[i];
                    for (int j = 0; j < indType.ComputationRules.Count; j++)
                    {
                        if (indType.ComputationRules[j].IndicatorTypes.Count != 0)
                        {
                            indType.Generation = 1;
                            break;
                        }
                    }
                }
                indTypes.Sort();
                #endregion
            }

            for (int i = 0; i < ds.Count; i++)
            {
                try
                {
                    ComputeAutoIndicator(ds[i].Reference, indTypes);
                }
                catch (Exception e)
                {
                    if (Cntx.LogWriter != null)
                    {
                        Cntx.LogWriter.WriteError(e);
                    }
                }

                if (OnCompute != null)
                    OnCompute(ds[i].Reference.ToString());
            }
        }

        /// <summary>
        /// Computes all computable types of one object through its class-and-stereotype name; no
        /// class name or no types means nothing happens.
        /// </summary>
        public virtual void ComputeAutoIndicator(AlfaReference aSemRef)
        {
            string className = Cntx.ModelSource.GetClassAndStereotypeName(aSemRef);

            if (className == "") return;

            IndicatorTypeArray indTypes = GetComputableIndicatorTypes(className);
            if (indTypes.Count == 0) return;

            ComputeAutoIndicator(aSemRef, indTypes);
        }

        /// <summary>
        /// Single-object flex recompute over all evaluation types with bulk save; drops the
        /// returned temporary tables and throws AlfaCoreException when errList has entries.
        /// </summary>
        public virtual void ComputeAutoIndicatorFlex(AlfaReference aSemRef)
        {
            string className = Cntx.ModelSource.GetClassAndStereotypeName(aSemRef);

            if (className == "") return;

            AlfaStrArray errList = new AlfaStrArray();
            Hashtable finalQueryTextHash = new Hashtable();

            Hashtable hashEvTypes = new Hashtable();

            var objList = new AlfaRefArray() { aSemRef };
            var flexTmpClassesList = ComputeAutoIndicatorsForClass(className, "", errList, ref finalQueryTextHash, ref hashEvTypes, null, null, objList,
                true, true, true);

            if (flexTmpClassesList != null)
            {
                for (int i = 0; i < flexTmpClassesList.Count; i++)
                {
                    Cntx.ModelSource.DB.DeleteTableIfExists(flexTmpClassesList[i]);
                }
            }
            if (errList.Count > 0)
            {
                throw new AlfaCoreException(errList.ToString());
            }
        }

        /// <summary>
        /// The lock name is LockString, a space and the reference.
        /// </summary>
        public void LockInstance(AlfaReference aSemRef)
        {
            this.Cntx.SetTrLock($"{LockString} {aSemRef}");
        }

        /// <summary>
        /// Computes and stores the given indicator types of one object in its own transaction. The
        /// memo is cleared, bCompute set and the object locked; each type is then computed in list
        /// order, so in a generation-sorted list later types reuse memoised values of earlier ones,
        /// and written by UpdateIndicator, where double.MinValue deletes. finally resets bCompute
        /// to false, commits only on success, clears the memo and raises OnCompute, also after
        /// failure.
        /// </summary>
        public virtual void ComputeAutoIndicator(AlfaReference aSemRef, IndicatorTypeArray anIndTypes)
        {
            calculatorHash.Clear();
            this.Cntx.StartTransaction();
            this.bCompute = true;
            bool bSuccess = false;

            try
            {
                DateTime d1 = DateTime.Now;
                LockInstance(aSemRef);
                statistic.SetLock += DateTime.Now.Subtract(d1).TotalMilliseconds;

                d1 = DateTime.Now;

                AlfaSql anSql = new AlfaSql(indClassName, "IndicatorType");
                anSql.Where = "(AND Object CONTAINS '" + aSemRef + "' ";
                if (!aspect.IsEmpty)
                    anSql.Where += "Aspect CONTAINS '" + aspect + "' ";
                else
                    anSql.Where += "Aspect IS NULL ";
                anSql.Where += "IndicatorType CONTAINSOR '" + anIndTypes.GetReferences().ToCommaString() + "' ";
                anSql.Where += ")";

                AlfaDataSet ds = Cntx.GetDataSet(anSql);
                statistic.IndicatorRead += DateTime.Now.Subtract(d1).TotalMilliseconds;
                Hashtable hashIndTypes = new Hashtable();

                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference indTypeRef = ds.GetReference(i, "IndicatorType");
                    if (!hashIndTypes.ContainsKey(indTypeRef))
                    {
                        hashIndTypes.Add(indTypeRef, ds[i].Reference);
                    }
                }

                for (int i = 0; i < anIndTypes.Count; i++)
                {
                    IndicatorType anIndType = anIndTypes[i];
                    AlfaReference indRef = (AlfaReference)hashIndTypes[anIndType.Reference];

                    double indPondere = GetIndicatorComputedValue(aSemRef, anIndType);
                    
                    string valStr = anIndType.GetSemanticValue(indPondere);
                    // The comment argument is empty, and UpdateIndicator writes it only when the
                    // value changes or an instance is created.
                    UpdateIndicator(anIndType, aSemRef, aspect, valStr, indPondere, "");
                }
                bSuccess = true;
            }
            finally
            {
                bCompute = false;
                DateTime d2 = DateTime.Now;
                Cntx.EndTransaction(bSuccess);
                statistic.IndicatorWrite += DateTime.Now.Subtract(d2).TotalMilliseconds;
                calculatorHash.Clear();
                if (OnCompute != null)
                    OnCompute(aSemRef.ToString());
            }
        }

        /// <summary>
        /// Loads IndicatorType and Object of stored indicators of the given types for all objects
        /// in the current aspect, chunk by chunk, merging the chunks. Returns null when there are
        /// no types or no chunks.
        /// </summary>
        private AlfaDataSet LoadIndicatorDataSetForFlexComputation(AlfaRefArray semRefs, int generation, IndicatorTypeArray anIndTypes)
        {
            AlfaDataSet ds = null;
            AlfaRefArray references2 = anIndTypes.GetReferences();
            if (references2.Count == 0) return ds;

            string text = references2.ToCommaString();

            foreach (var objectReferencesChunk in cntx.ModelSource.DB.GetSizeAwareSequenceChunksForInExpression(semRefs))
            {
                AlfaRefArray objectReferencesChunkConvertedToArray = new AlfaRefArray(objectReferencesChunk);

                AlfaSql anSql = new AlfaSql(indClassName, indClassName + ".IndicatorType," + indClassName + ".Object");
                anSql.Join = "INNERJOIN IndicatorType ON IndicatorType.REFSTR = " + indClassName + ".IndicatorType ";
                anSql.Where = $"(AND {indClassName}.Object IN " + objectReferencesChunkConvertedToArray.ToString_NativeSql() + " ";
                if (!aspect.IsEmpty)
                {
                    anSql.Where = anSql.Where + indClassName + ".Aspect CONTAINS '" + aspect.ToString() + "' ";
                }
                else
                {
                    anSql.Where = anSql.Where + indClassName + ".Aspect IS NULL ";
                }

                anSql.Where = anSql.Where + indClassName + ".IndicatorType CONTAINSOR '" + anIndTypes.GetReferences().ToCommaString() + "' ";
                anSql.Where += ")";

                AlfaDataSet ds0 = Cntx.GetDataSet(anSql);
                if (ds == null)
                {
                    ds = ds0;
                }
                else
                {
                    ds.MergeDataSet(ds0, true);
                }
            }

            return ds;
        }

        /// <summary>
        /// Computes one object's indicators in a flex run. The first object loads stored indicator
        /// rows of all objects once, shared through dsSemRefsData. Each type of this generation is
        /// computed with tmpComputation, so precomputed query values are reused. With bUpdateBulk
        /// the results are queued for ConsolidateComputationInDB; otherwise each is written by
        /// UpdateIndicator in the object's own locked transaction and OnCompute is raised.
        /// </summary>
        public virtual void ComputeAutoIndicatorFlexBulk(AlfaReference aSemRef, AlfaRefArray semRefs,
            ref AlfaDataSet dsSemRefsData, IndicatorTypeArray anIndTypesGen, Hashtable tmpComputation,
            List<IndicatorDataBulkUpdate> listBulkUpdate, bool bUpdateBulk = true, int generation = 0,
            bool bComputeRulesWithoutBaseClass = false)
        {
            calculatorHash.Clear();
            if (!bUpdateBulk)
            {
                Cntx.StartTransaction();
            }
            bCompute = true;
            bool bSuccess = false;
            try
            {
                DateTime d1 = DateTime.Now;
                if (!bUpdateBulk)
                {
                    LockInstance(aSemRef);
                    statistic.SetLock += DateTime.Now.Subtract(d1).TotalMilliseconds;
                }
                if (!bUpdateBulk)
                {
                    d1 = DateTime.Now;
                }
                if (dsSemRefsData == null)
                {
                    dsSemRefsData = LoadIndicatorDataSetForFlexComputation(semRefs, generation, anIndTypesGen);
                }
                if (dsSemRefsData != null && anIndTypesGen != null)
                {
                    AlfaDataSet ds = new AlfaDataSet();
                    ds.AddColumn(dsSemRefsData.Columns[0], AlfaValueType.Reference, false);

                    for (int i = 0; i < dsSemRefsData.Count; i++)
                    {
                        // Picks this object's rows out of the shared data set by linear scan.
                        if (dsSemRefsData.GetReference(i, indClassName + ".Object") != aSemRef) continue;
                        ds.AddEmptyRow();
                        ds.PutValue(ds.Count - 1, ds.Columns[0], dsSemRefsData.GetReference(i, ds.Columns[0]));
                        ds[ds.Count - 1].Reference = dsSemRefsData[i].Reference;
                    }

                    if (!bUpdateBulk)
                    {
                        statistic.IndicatorRead += DateTime.Now.Subtract(d1).TotalMilliseconds;
                    }

                    Hashtable hashIndTypes = new Hashtable();

                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference indTypeRef = ds.GetReference(i, indClassName + ".IndicatorType");
                        if (!hashIndTypes.ContainsKey(indTypeRef))
                        {
                            hashIndTypes.Add(indTypeRef, ds[i].Reference);
                        }
                    }

                    for (int i = 0; i < anIndTypesGen.Count; i++)
                    {
                        IndicatorType anIndType = anIndTypesGen[i];

                        AlfaReference indRef = (AlfaReference)hashIndTypes[anIndType.Reference];

                        double indPondere = GetIndicatorComputedValue(aSemRef, anIndType, tmpComputation, bComputeRulesWithoutBaseClass);
                      
                        string valStr = anIndType.GetSemanticValue(indPondere);

                        if (!bUpdateBulk)
                        {
                            UpdateIndicator(anIndType, aSemRef, aspect, valStr, indPondere, "");
                        }
                        else
                        {
                            // The invariant name is queued, so instances created later get a
                            // culture-independent Name.
                            IndicatorDataBulkUpdate bulkInd = new IndicatorDataBulkUpdate();
                            bulkInd.IndTypeRef = anIndType.Reference;
                            bulkInd.IndTypeName = anIndType.NameInvariant;
                            bulkInd.EvTypeRef = anIndType.EvaluationType.Reference;
                            bulkInd.SemRef = aSemRef;
                            bulkInd.DVal = indPondere;
                            bulkInd.SemVal = valStr;

                            if (listBulkUpdate == null)
                                listBulkUpdate = new List<IndicatorDataBulkUpdate>();

                            listBulkUpdate.Add(bulkInd);
                        }
                    }                        
                }
                bSuccess = true;
            }
            finally
            {
                bCompute = false;
                if (!bUpdateBulk)
                {
                    DateTime d2 = DateTime.Now;
                    Cntx.EndTransaction(bSuccess);
                    statistic.IndicatorWrite += DateTime.Now.Subtract(d2).TotalMilliseconds;
                }

                calculatorHash.Clear();
                if (!bUpdateBulk && OnCompute != null)
                    OnCompute(aSemRef.ToString());
            }
        }

        /// <summary>
        /// Direct variant for one object, through its class-and-stereotype name.
        /// </summary>
        public virtual void ComputeAutoIndicatorDirect(AlfaReference aSemRef)
        {
            string className = Cntx.ModelSource.GetClassAndStereotypeName(aSemRef);

            if (className == "") return;

            IndicatorTypeArray indTypes = GetComputableIndicatorTypes(className);
            if (indTypes.Count == 0) return;

            ComputeAutoIndicatorDirect(aSemRef, indTypes);
        }

        /// <summary>
        /// Computes and writes without a transaction or lock, through ModelSource.DeleteIndicator
        /// and ModelSource.UpdateIndicator. An undefined result deletes the stored indicator only
        /// when one exists for the type; a defined result is written with the current time. Scan
        /// rows are not touched here.
        /// </summary>
        public virtual void ComputeAutoIndicatorDirect(AlfaReference aSemRef, IndicatorTypeArray anIndTypes)
        {
            calculatorHash.Clear();
            this.bCompute = true;

            try
            {
                DateTime d1 = DateTime.Now;                
                d1 = DateTime.Now;

                AlfaSql anSql = new AlfaSql(indClassName, "IndicatorType");
                anSql.Where = "(AND Object CONTAINS '" + aSemRef + "' ";
                if (!aspect.IsEmpty)
                    anSql.Where += "Aspect CONTAINS '" + aspect + "' ";
                else
                    anSql.Where += "Aspect IS NULL ";
                anSql.Where += "IndicatorType CONTAINSOR '" + anIndTypes.GetReferences().ToCommaString() + "' ";
                anSql.Where += ")";

                AlfaDataSet ds = Cntx.GetDataSet(anSql);
                statistic.IndicatorRead += DateTime.Now.Subtract(d1).TotalMilliseconds;
                Hashtable hashIndTypes = new Hashtable();

                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference indTypeRef = ds.GetReference(i, "IndicatorType");
                    if (!hashIndTypes.ContainsKey(indTypeRef))
                    {
                        hashIndTypes.Add(indTypeRef, ds[i].Reference);
                    }
                }

                for (int i = 0; i < anIndTypes.Count; i++)
                {
                    IndicatorType anIndType = anIndTypes[i];
                    AlfaReference indRef = (AlfaReference)hashIndTypes[anIndType.Reference];

                    double indPondere = GetIndicatorComputedValue(aSemRef, anIndType);

                    if(indPondere == double.MinValue)
                    {
                        // Hashtable returns null for a missing key, so null means the object has
                        // no stored indicator of this type.
                        if (indRef != null)
                        {
                            Cntx.ModelSource.DeleteIndicator(indClassName, anIndType.Reference, aspect, aSemRef);
                        }
                    }
                    else
                    {
                        string valStr = anIndType.GetSemanticValue(indPondere);
                        Cntx.ModelSource.UpdateIndicator(indClassName, anIndType.EvTypeReference,
                                                         anIndType.Reference, aspect, aSemRef, indPondere, valStr, "",
                                                         DateTime.Now);
                    }                    
                }
            }
            finally
            {
                this.bCompute = false;
                DateTime d2 = DateTime.Now;
                statistic.IndicatorWrite += DateTime.Now.Subtract(d2).TotalMilliseconds;
                calculatorHash.Clear();
                if (OnCompute != null)
                    OnCompute(aSemRef.ToString());
            }
        }

        /// <summary>
        /// Adds the EDIT category to rows not flagged Computable; CreateIndicatorDataSet sets the
        /// flag only for non-editable computation types.
        /// </summary>
        public void MarkEditableIndicators(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;
            int colId = ds.GetColIndex("Computable");
            if (colId == -1) return;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                if (row.GetBool(colId)) continue;
                row.AddCategory("EDIT");
            }
        }

        /// <summary>
        /// Returns the first global host instance, creating one in its own transaction when none
        /// exists; on failure the transaction ends unsuccessfully and the exception propagates.
        /// </summary>
        public static AlfaReference GetOrCreateGlobalIndicatorHostObject(IAlfaContext aCntx)
        {
            AlfaSql sql = new AlfaSql(EvaluationManager.GlobalIndicatorHostClass, "", "");
            AlfaDataSet tmpDs = aCntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(tmpDs))
                return tmpDs[0].Reference;

            bool success = false;
            AlfaReference retRef = AlfaReference.Empty;
            try
            {
                aCntx.StartTransaction();

                AlfaInstance anInst = aCntx.CreateInstance(EvaluationManager.GlobalIndicatorHostClass);
                retRef = anInst.Reference;

                success = true;
            }
            finally
            {
                aCntx.EndTransaction(success);
            }
            return retRef;
        }

        #region Events to refresh Indicators

        public void GenerateRescanIndicatorsFlexEvent(Hashtable insts)
        {
            // Recomputes indicators of changed objects right away, only in WebService mode. insts
            // maps object references to a tuple of an AlfaStrArray and a full-filter flag. An
            // entry with a missing or empty array and no full filter ends the method; otherwise
            // the object goes through GenerateRescanIndicatorsFlexForObject. Exceptions are logged
            // at debug level.
            try
            {
                // For the moment this only works in WebService mode
                if (AlfaRunTimeEnv.AlfaMode != AlfaMode.WebService)
                    return;

                if (insts == null || insts.Count == 0) return;

                foreach (DictionaryEntry o in insts)
                {
                    #region loop + emit events
                    var tmplContainer = (Tuple<AlfaStrArray, bool>)o.Value;
                    AlfaStrArray anArray = tmplContainer == null ? new AlfaStrArray() : tmplContainer.Item1;
                    bool fullFilter = false;
                    if (tmplContainer != null)
                    {
                        fullFilter = tmplContainer.Item2;
                    }
                    if (!fullFilter && anArray.Count == 0) return;

                    GenerateRescanIndicatorsFlexForObject((AlfaReference)o.Key);
                    #endregion
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }

        /// <summary>
        /// Recomputes each distinct object with one new manager; duplicates are removed from the
        /// caller's array, and null or empty input does nothing.
        /// </summary>
        public static void GenerateRescanIndicatorsFlexForObjects(AlfaContext cntx, AlfaRefArray refs)
        {
            if (refs == null || refs.Count == 0)
                return;

            refs.RemoveDuplications();

            var evManager = new EvaluationManager(cntx);

            foreach (AlfaReference referenceObject in refs)
            {
                evManager.GenerateRescanIndicatorsFlexForObject(referenceObject);
            }
        }


        /// <summary>
        /// Full flex recompute of one object across all evaluation types, only for objects whose
        /// class exists, has a table and derives from Artifact. Returned temporary tables are
        /// dropped, and exceptions are logged at debug level.
        /// </summary>
        private void GenerateRescanIndicatorsFlexForObject(AlfaReference aRef)
        {
            try
            {
                if (AlfaReference.IsNullOrEmpty(aRef))
                    return;

                AlfaClass aClass = this.Cntx.ModelSource.FindClassById(aRef.ClassId);
                if (aClass == null)
                    return;

                if (string.IsNullOrEmpty(aClass.DBTableName))
                    return;

                if (aClass.HasParent("Artifact") == false)
                    return;

                // need to call a real recompute for that case, no filtering
                AlfaRefArray objectList = new AlfaRefArray();
                objectList.Add(aRef);

                var errList = new AlfaStrArray();
                Hashtable dsInstProps_Flex = new Hashtable();
                Hashtable hashEvTypes_Flex = new Hashtable();

                var className = Cntx.GetClassAndStereotypeName(aRef);
                AlfaStrArray flexTmpClassesList = ComputeAutoIndicatorsForClass(className, null, errList, ref dsInstProps_Flex,
                                                                    ref hashEvTypes_Flex, null, null, objectList, true, true, true);

                if (flexTmpClassesList != null)
                {
                    for (int i = 0; i < flexTmpClassesList.Count; i++)
                    {
                        Cntx.ModelSource.DB.DeleteTableIfExists(flexTmpClassesList[i]);
                    }
                }

            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }

        #endregion

        /// <summary>
        /// Loads the indicator type instance and resolves its measurement unit.
        /// </summary>
        public AlfaValue GetMeasurementUnit(AlfaReference indTypeRef)
        {
            AlfaInstance indTypeInst = Cntx.GetInstance(indTypeRef);
            return GetMeasurementUnit(indTypeInst);
        }

        /// <summary>
        /// When UseDefaultCurrencyAsMeasurementUnit is defined and true, returns a reference value
        /// to the first Currency with IsDefault = 1, or an empty reference value when there is
        /// none; in every other case returns the MeasurementUnit value.
        /// </summary>
        public AlfaValue GetMeasurementUnit(AlfaInstance indTypeInst)
        {
            AlfaValue ret = new AlfaRefValue();

            AlfaValue useDefaultCurrency = Cntx.GetValue(indTypeInst, "UseDefaultCurrencyAsMeasurementUnit");
            if (useDefaultCurrency != null && useDefaultCurrency.Defined())
            {
                if ((useDefaultCurrency as AlfaBoolValue).Datum == true)
                {
                    AlfaSql anSql = new AlfaSql("Currency", String.Empty);
                    anSql.Where = "(AND IsDefault = 1)";
                    AlfaDataSet tmpDs = Cntx.GetDataSet(anSql);

                    if (tmpDs.Rows.Count > 0)
                        ret = AlfaValue.MakeValue(tmpDs.Rows[0].Reference);
                }
                else
                {
                    ret = Cntx.GetValue(indTypeInst, "MeasurementUnit");
                }
            }
            else
            {
                ret = Cntx.GetValue(indTypeInst, "MeasurementUnit");
            }

            return ret;
        }

        /// <summary>
        /// Adds a scan row for a new indicator with LAST_SCAN set to local time, only when the scan
        /// class exists.
        /// </summary>
        public static void CreateIndicatorScanInstance(IAlfaContext cntx, AlfaReference indicatorRef)
        {
            if (cntx.ModelSource.FindClassByName(EvaluationManager.AlfaIndicatorScanClassName) != null)
            {
                AlfaInstance ainst = cntx.CreateInstance(EvaluationManager.AlfaIndicatorScanClassName);
                ainst.PutValue("OBJECT", indicatorRef);
                ainst.PutValue("LAST_SCAN", DateTime.Now);
            }
        }

        /// <summary>
        /// Sets LAST_SCAN to the database's current time for the indicator's scan rows, only when
        /// the scan class exists.
        /// </summary>
        public static void UpdateIndicatorScanInstance(AlfaModelSource ms, AlfaReference indicatorRef)
        {
            var aClass = ms.FindClassByName(EvaluationManager.AlfaIndicatorScanClassName);
            if (aClass != null)
            {
                var sql = $"UPDATE {aClass.DBTableName} SET LAST_SCAN = GETDATE() WHERE OBJECT = '{indicatorRef.ToString()}'";
                ms.ExecuteNativeSqlDirect(sql);
            }
        }

        /// <summary>
        ///     Represents a single state in indicator calculation chain.
        /// </summary>
        ///<remarks>
        ///   Used to evaluate potential indicator calculation loop.
        /// </remarks>            
        protected class CalculationStep
        {
            private IndicatorType anIndType;

            private AlfaReference aRef;

            private IndicatorTypeComputationRule aRule;

            /// <summary>
            ///     Evaluates the rule.
            /// </summary>
            /// <param name="anIndType">indicator type of calculation chain step</param>
            /// <param name="aRef">unique owner object reference</param>
            /// <param name="aRule">computation rule applied for the given indicator type</param>
            public CalculationStep(IndicatorType anIndType, AlfaReference aRef, IndicatorTypeComputationRule aRule)
            {
                this.anIndType = anIndType;
                this.aRef = aRef;
                this.aRule = aRule;
            }

            /// <summary>
            ///     Gets or sets indicator type of a step.
            /// </summary>
            /// <value> indicator type </value>
            public IndicatorType IndicatorType
            {
                get { return anIndType; }
                set { anIndType = value; }
            }

            /// <summary>
            ///     Gets or sets unique owner reference of a step.
            /// </summary>
            /// <value> unique owner reference </value>
            public AlfaReference Reference
            {
                get { return aRef; }
                set { aRef = value; }
            }

            /// <summary>
            ///     Gets or sets computation rule of a step.
            /// </summary>
            /// <value> rule </value>
            public IndicatorTypeComputationRule Rule
            {
                get { return aRule; }
                set { aRule = value; }
            }
        }

        /// <summary>
        ///     Represents indicator calculation chain.
        /// </summary>
        ///<remarks>
        ///   Used to evaluate potential indicator calculation loop.
        /// </remarks>
        protected class CalculationSteps : AlfaObjectArray
        {
            public CalculationSteps()
                : base(2)
            {
            }

            public CalculationSteps(int aSize)
                : base(aSize)
            {
            }

            /// <summary>
            /// Typed indexer hiding the base one; the cast throws for items that are not
            /// CalculationStep.
            /// </summary>
            public new CalculationStep this[int index]
            {
                get { return (CalculationStep)((ArrayList)this)[index]; }
                set { ((ArrayList)this)[index] = value; }
            }

            /// <summary>
            ///     Returns first step with the given indicator type.
            /// </summary>
            /// <param name="anIndType">indicator type owner</param>
            /// <returns>
            ///     calculation step
            /// </returns>
            public CalculationStep FindByIndicatorType(IndicatorType anIndType)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].IndicatorType == anIndType)
                        return this[i];
                }
                return null;
            }

            /// <summary>
            ///     Returns index of the first step with the given indicator type.
            /// </summary>
            /// <param name="anIndType">indicator type owner</param>
            /// <returns>
            ///     calculation step's index
            /// </returns>
            public int GetIndexByIndicatorType(IndicatorType anIndType)
            {
                // Matches with == on IndicatorType objects and returns only the first index;
                // GetIndicatorComputedValue uses it for loop detection.
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].IndicatorType == anIndType)
                        return i;
                }
                return -1;
            }
        }
    }

    /// <summary>
    /// Receives the computed object's reference string.
    /// </summary>
    public delegate void OnComputeEventHandler(string objectId);
}
