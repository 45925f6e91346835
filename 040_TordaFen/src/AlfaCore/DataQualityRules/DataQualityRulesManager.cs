/*
 * Drives data quality rule rescans and reads their findings. Save and delete paths build a
 * Hashtable keyed by object reference, whose values are a tuple of changed property names and an
 * insert flag; MergeRelations and both MergeReferences overloads fill it, and all of them go
 * through MergeRescanTuple, only in WebService mode. The instance
 * GenerateRescanDataQualityRulesEvent(Hashtable) then walks that table, filters each class by
 * table, supported-class check and applicable rules, and calls a lazily created executor that is
 * resolved by reflection. The static GenerateRescan... overloads instead register a rescan event
 * for a class, an object list or a rule list, while the readers join OBJECTDATAQUALITYFINDING to
 * DATAQUALITYRULE in SQL, with a short-lived per-reference cache guarded by a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.Text;
using System.ComponentModel;
using QuanoLix;
using ObdaLix;
using AlfaCore.Events;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.DataQuality;
using System.Collections.Concurrent;
using System.Threading;

#pragma warning disable CS8602

namespace AlfaCore.DataQualityRules
{
    /// <summary>
    /// Instances hold the model source, the reflective executor and a per-reference cache of read
    /// results. The static members work against whatever model source is passed to them.
    /// </summary>
    public class DataQualityRulesManager
    {
        /// <summary>
        /// Class names whose subclasses qualify for rules in IsClassSupportedInDQRConfiguration,
        /// provided they have a table. GetClassesSupportedInDQRConfiguration also collects the
        /// subclass names of each of these.
        /// </summary>
        public static AlfaStrArray DQR_PARENT_CLASSES = new AlfaStrArray(new List<string>() { "Artifact", "ITClass", "ALFA_QUESTIONARY" });
        public const bool bRescanRulesSyncExecution = true; //Ticket 51091 By default execution is synchronous
        public const string CLASS_OPERATION_SCANDATAQUALITYRULE = "RescanDataQualityRuleClassOperation"; //!!!There are place in scripts and code that uses this name - make sure if name change

        // Ticket 58084 : Using same templates for rescan data quality, if you change here you may need changes at other places
        public const string EVENT_RESCAN_DATA_QUALITY_RULES = "RescanDataQualityRules"; // It is used when we fill event definition
        public const string EVENTTEMPLATE_RESCAN_DATA_QUALITY_RULES = "RescanDataQualityRules"; // These names gets used during unique event check
        /// <summary>
        /// Name of the model enumeration whose items are matched by native values such as "2 -
        /// Warning"; those items supply display captions and background colours for severities.
        /// </summary>
        private const string DATA_QUALITY_RULE_SEVERITY_ENUM_NAME = "DataQualityRuleSeverity";
        /// <summary>
        /// Marker placed in a changed-property list to force every applicable rule to run
        /// regardless of its target properties. RescanDataQualityRulesSync treats this marker and
        /// InternalInstanceDeletion as a match for any rule.
        /// </summary>
        public static string InternalBaseObjectScan = "__InternalBaseObjectScan__"; //Ticket 48425 DQR Notifications for User
        /// <summary>
        /// Added by the deletion overload of MergeReferences to the property list of each deleted
        /// reference, so all of that object's rules are rescanned.
        /// </summary>
        public static string InternalInstanceDeletion = "__InternalInstanceDeletion__";
        /// <summary>
        /// Appended by RescanDataQualityRulesSync on insert; the Contains check there keeps it from
        /// being listed twice when the same list is passed again.
        /// </summary>
        public static string InternalObjectCreation = "__InternalObjectCreation__";
        
        /// <summary>
        /// Time of the last sweep of expired entries in GetViolatedDataQualityRules. It is null
        /// until the first call sets it, so the first sweep comes no sooner than 900 seconds after
        /// that call.
        /// </summary>
        private DateTime? bLastClearDate = null;

        /// <summary>
        /// PublicationOnly lets concurrent first callers each run the factory and keeps the first
        /// result. Exceptions are not cached, so a failed lookup is tried again on the next access
        /// to Value.
        /// </summary>
        private readonly Lazy<IRescanDataQualityRules> _solutionExecutor;
        /// <summary>
        /// Exposes the same Lazy object, so reading Value through this property triggers the
        /// reflective resolution as well.
        /// </summary>
        public Lazy<IRescanDataQualityRules> SolutionExecutor { get { return _solutionExecutor; } }
        private readonly AlfaModelSource _ms;
        /// <summary>
        /// Numeric values 0 to 2 are set explicitly; the Description attributes carry the display
        /// text.
        /// </summary>
        public enum NoticationTargetEnum
        {
           [Description("Direct Object Roles")]
           DirectObjectRoles=0,
           [Description("Assigned Owning Organization")]
           AssignedOwningOrganization = 1,
           [Description("Assigned Capabilities")]
           AssignedCapabilities = 2
        }

        /// <summary>
        /// Cache of ReadDataQualityFromDB results. Each key is an AlfaReference and each value is a
        /// Tuple of read time and result, where the result may be null. It is only touched inside
        /// the lock on violatedDataQualityRulesHash_lock.
        /// </summary>
        private Hashtable violatedDataQualityRulesHash = new Hashtable();
        private System.Object violatedDataQualityRulesHash_lock = new System.Object();

        /// <summary>
        /// Declaration order gives None=0, Hint=1, Warning=2 and Error=3, the same digits that lead
        /// the native strings built by GetEnumName.
        /// </summary>
        public enum DataQualityRuleSeverity
        {
            None,
            Hint,
            Warning,
            Error,
        }

        /// <summary>
        /// Static, so the Lazy built from the first enum manager passed to
        /// GetSeverityEnumerationCollection serves every later caller, whatever manager they pass.
        /// </summary>
        static Lazy<AlfaEnum>? _severityEnumCollection;

        /// <summary>
        /// Only stores the model source and builds the lazy executor; no assembly or type is loaded
        /// until the executor's Value is first read.
        /// </summary>
        public DataQualityRulesManager(AlfaModelSource ms)
        {
            _ms = ms;
            // The executor is resolved by reflection on first use. It must be the type
            // ITPlanSolution.RescanDataQualityRulesBulk in the "ITPlan" assembly, with a
            // constructor taking ITorlafenContext, and it must implement IRescanDataQualityRules.
            // Any failure throws TorlafenSolutionException.
            _solutionExecutor = new Lazy<IRescanDataQualityRules>(() => {
                // The null-conditional call means a missing assembly yields a null type and ends
                // in the same exception as a missing class.
                Type? solutionExecutionType = ms.AssemblyManager.GetAssembly("ITPlan")
                                                                ?.GetType("ITPlanSolution.RescanDataQualityRulesBulk");
                if (solutionExecutionType == null)
                    throw new AlfaSolutionException(Tr.Translate("Solution DLL or Data Quality implementation class has not been found."));

                var ctor = solutionExecutionType.GetConstructor(new Type[] { typeof(IAlfaContext) });
                if (ctor == null)
                    throw new AlfaSolutionException(Tr.Translate("Data Quality implementation class does not have a required constructor."));

                // ms.Context is read when the factory runs, not when the manager is constructed.
                // The as-cast turns a wrong type into null, which is handled by the check below.
                var ret = ctor.Invoke(new object[] { ms.Context }) as IRescanDataQualityRules;
                if (ret == null)
                    throw new AlfaSolutionException(Tr.Translate("Data Quality implementation class does not implement a required interface."));

                return ret;
            }, LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Maps a severity to its native string "N - Name", so Warning gives "2 - Warning". With
        /// bTranslation, that string is looked up in the severity enumeration, replaced by a
        /// non-empty item caption when one exists, and then passed through TranslateMM. Without
        /// bTranslation, the native string is returned untranslated.
        /// </summary>
        public static string GetEnumName(AlfaModelSource ms, DataQualityRuleSeverity e, bool bTranslation = false)
        {
            // Fallback for values outside the four members: a cast integer 7 yields "7", which
            // none of the branches below replaces.
            var ret = e.ToString();
            if (e == DataQualityRuleSeverity.None)
                ret = "0 - None";
            else if (e == DataQualityRuleSeverity.Hint)
                ret = "1 - Hint";
            else if (e == DataQualityRuleSeverity.Warning)
                ret = "2 - Warning";
            else if (e == DataQualityRuleSeverity.Error)
                ret = "3 - Error";

            if (bTranslation)
            {
                // When the enumeration or the item is missing, the native string itself is what
                // gets translated.
                var srcDataQualityRuleSeverityEnum = ms.EnumManager.FindEnum(DATA_QUALITY_RULE_SEVERITY_ENUM_NAME);
                if (srcDataQualityRuleSeverityEnum != null)
                {
                    var srcSeverityEnumeratorItem = srcDataQualityRuleSeverityEnum.Items.FindByNative(ret);
                    if (srcSeverityEnumeratorItem != null
                        && !string.IsNullOrEmpty(srcSeverityEnumeratorItem.Caption))
                        ret = srcSeverityEnumeratorItem.Caption;
                }
                return Tr.TranslateMM(ret);
            }

            return ret;
        }

        /// <summary>
        /// Inverse of the native form from GetEnumName, using exact case-sensitive comparison. Any
        /// other text maps to None, including a translated caption, null, an empty string and "0 -
        /// None".
        /// </summary>
        public static DataQualityRuleSeverity GetSeverityEnum(string severity)
        {

            if (severity == "1 - Hint")
                return DataQualityRuleSeverity.Hint;
            if (severity == "2 - Warning")
                return DataQualityRuleSeverity.Warning;
            if (severity == "3 - Error")
                return DataQualityRuleSeverity.Error;

            return DataQualityRuleSeverity.None;
        }

        /// <summary>
        /// The Lazy is created once per process. FindEnum runs on the first access to Value, and
        /// its result, null included, is then reused.
        /// </summary>
        public static AlfaEnum GetSeverityEnumerationCollection(AlfaEnumManager enumManager)
        {
            if (_severityEnumCollection == null)
                _severityEnumCollection = new Lazy<AlfaEnum>(() => enumManager.FindEnum(DATA_QUALITY_RULE_SEVERITY_ENUM_NAME));
            return _severityEnumCollection.Value;
            
        }

        /// <summary>
        /// Decides whether any applicable rule is affected and, if so, makes one executor call for
        /// the object with the full changed-property list; no rule list is passed. Updates without
        /// changed properties and empty rule lists return early. Inserts proceed even without
        /// changed properties.
        /// </summary>
        private void RescanDataQualityRulesSync(AlfaReference aRef, AlfaStrArray? changedProperties, List<DataQualityRule> rules, bool bInsert)
        {
            // An update with a null or empty list returns here, while an insert with a null list
            // continues and gets a fresh list below.
            if (!(bInsert) && (changedProperties == null || changedProperties.Count == 0))
                return;
            if (rules == null || rules.Count == 0)
                return;

            //CHG: SUPPORTHDCHAT-93645:DataManagement: implement DQR Code leveraging ChangedProperties: 21.09.2020
            /// FIX: 13.08.2021. DQR: when you try to create an instance with no required fields, changedProperties is empty,
            //and when the error is fixed - instance is created, but the DQR(Missing required property) doesn't disappear from DB, since this piece of code basically skips the rescan of DQRs.
            //If bInsert == true, after the last return statement, we would know it's a creation, and there is no change.IsEmpty, we want to start rescaning .
            if (bInsert)
            {
                // Ticket 53031 : We need also indicate that this operation is insert it could happen that on insert only properties is changed
                // so here we merged InternalObjectCreation string with changedProperties
                if (changedProperties == null)
                    changedProperties = new AlfaStrArray();
                // This adds to the caller's array; on the Hashtable path that is the same array
                // held in the rescan tuple.
                if (!(changedProperties.Contains(DataQualityRulesManager.InternalObjectCreation)))
                    changedProperties.Add(DataQualityRulesManager.InternalObjectCreation);
            }
            // Only the count of this list is read afterwards; the same rule can be added more than
            // once.
            var rulesToExec = new List<DataQualityRule>();

            foreach (var rule in rules)
            {
                if (bInsert)
                {
                    // Inserts take every applicable rule without checking target properties.
                    rulesToExec.Add(rule);
                    continue;
                }
                //filter out changed properties by targetProperties
                foreach (string changedProp in changedProperties)
                    if (changedProp == InternalBaseObjectScan || changedProp == InternalInstanceDeletion) //internal change only indicator
                    {
                        rulesToExec.Add(rule);
                        continue;
                    }
                    else
                    {
                        // TargetProperties is a CRLF-separated list, and a rule matches when any
                        // changed name equals one of its entries. For example, "Name\r\nOwner"
                        // matches a change to "Owner" but not to "OwnerName".
                        var ruleTargetProps = new AlfaStrArray(rule.TargetProperties, "\r\n");
                        if (ruleTargetProps.Contains(changedProp))
                        {
                            rulesToExec.Add(rule);
                        }
                    }
            }
            if (rulesToExec.Count == 0)
                return;
            // The first call here resolves the executor; resolution errors propagate to the
            // caller's catch, which logs them.
            _solutionExecutor.Value.RescanDataQualityRules(aRef, changedProperties);
        }

        /// <summary>
        /// Rescans data quality rules synchronously according to a parameterized aRef and changedProperties
        /// </summary>
        /// <param name="aRef">TorlafenReference of the changed object</param>
        /// <param name="changedProperties">List of changed properties</param>
        private void GenerateRescanDataQualityRulesEvent(AlfaReference aRef, AlfaStrArray? changedProperties, bool bInsert)
        {
            // Stops silently for an empty reference, an unknown class, a class without a database
            // table, an unsupported class, or a class with no applicable rules. Any exception,
            // including a failure to resolve the executor, is logged at debug level and not
            // rethrown.
            try
            {
                if (AlfaReference.IsNullOrEmpty(aRef))
                    return;
                var aClass = _ms.FindClassById(aRef.ClassId);
                if (aClass == null)
                    return;
                if (string.IsNullOrEmpty(aClass.DBTableName))
                    return;
                if (!IsClassSupportedInDQRConfiguration(aClass))
                    return;
                // Rules are looked up by class name; RescanDataQualityRulesSync then decides from
                // the changed properties whether any of them triggers a rescan.
                var rules = DataQualityRulesConfiguration.GetApplicableRules(_ms, aClass.Name);
                if (rules == null || rules.Count == 0)
                    return;
                RescanDataQualityRulesSync(aRef, changedProperties, rules, bInsert);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
            }
        }

        /// <summary>
        /// For each relation, records the relation's property name as changed on the source object
        /// and the matching back-reference name on the target, then merges both into toRescan. The
        /// target name is srcProp.BackReference when set. Otherwise it is a shadow reference
        /// property on the target class whose BackReference names the source property. Runs only in
        /// WebService mode, and an exception is logged and skips the relations that remain.
        /// </summary>
        public static void MergeRelations(AlfaRelationArray rels, ref Hashtable toRescan, AlfaModelSource ms)
        {
            try
            {
                if (AlfaRunTimeEnv.AlfaMode != AlfaMode.WebService)
                    return;
                // With rels null, rels?.Count is a null int?, the comparison is false, and the
                // loop does not run.
                for (int i = 0; i < rels?.Count; i++)
                {
                    // The Hashtable indexer returns null for a missing key, so an absent entry
                    // gives a null tuple and an insert flag of false.
                    var fromTuple = (Tuple<AlfaStrArray?, bool>?)toRescan[rels[i].FromRef];
                    var fromChangedProps = fromTuple?.Item1;
                    var fromChangedInsert = false;
                    if(fromTuple != null)
                    {
                        fromChangedInsert = fromTuple.Item2;
                    }

                    var toTuple = (Tuple<AlfaStrArray?, bool>?)toRescan[rels[i].ToRef];
                    var toChangedProps = toTuple?.Item1;
                    var toChangedInsert = false; 
                    if (toTuple != null)
                    {
                        toChangedInsert = toTuple.Item2;
                    }

                    if (fromChangedProps == null)
                        fromChangedProps = new AlfaStrArray();
                    if (toChangedProps == null)
                        toChangedProps = new AlfaStrArray();

                    var fromClass = ms.FindClassById(rels[i].FromRef.ClassId);
                    if (fromClass != null)
                    {
                        // If a relation on Owner has Owner.BackReference set to OwnedItems, Owner
                        // is added to the source's list and OwnedItems to the target's list.
                        var srcProp = fromClass.GlobalProperties[rels[i].PropId];
                        fromChangedProps.Add(srcProp.Name);
                        if (!string.IsNullOrEmpty(srcProp.BackReference))
                        {
                            toChangedProps.Add(srcProp.BackReference);
                        }
                        else
                        {
                            var toClass = ms.FindClassById(rels[i].ToRef.ClassId);
                            if (toClass != null)
                            {
                                // Only shadow properties of reference or reference-array type that
                                // point back at the source property count; the first match is
                                // used.
                                var shadowProp = toClass.GlobalProperties.Find((p) => p.IsShadow && p.BackReference == srcProp.Name
                                   && (p.Type == AlfaValueType.Reference || p.Type == AlfaValueType.ReferenceArray));
                                if (shadowProp != null)
                                    toChangedProps.Add(shadowProp.Name);
                            }
                        }
                    }
                    // Both ends are merged even when fromClass is null; in that case their lists
                    // stay as read or empty.
                    MergeRescanTuple(toRescan, rels[i].FromRef, fromChangedProps, fromChangedInsert);
                    MergeRescanTuple(toRescan, rels[i].ToRef, toChangedProps, toChangedInsert);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
            }
        }

        /// <summary>
        /// Combines a new list and insert flag with an existing entry. The lists are joined and
        /// deduplicated, and the flags are ORed, so an object once marked as inserted stays marked.
        /// For example, an entry (["A"], true) merged with (["B","A"], false) holds A and B with
        /// true. A missing key or null entry stores the given array as is.
        /// </summary>
        private static void MergeRescanTuple(Hashtable toRescan, AlfaReference aRef, AlfaStrArray? array, bool bInsert)
        {
            if (toRescan == null)
                return;
            if (toRescan.ContainsKey(aRef))
            {
                var orig = (Tuple<AlfaStrArray?, bool>?)toRescan[aRef];
                if (orig != null)
                {
                    bool IsInsert = bInsert;
                    var target = new AlfaStrArray();
                    if (array != null)
                        target.Add(array);
                    if (orig.Item1 != null)
                        target.AddRange(orig.Item1);
                    target.RemoveDuplications();
                    if (orig.Item2) //keep insert if was on before and add changed properties
                        IsInsert = true;
                    // A new array is stored, so later changes to either input list do not change
                    // this entry.
                    toRescan[aRef] = new Tuple<AlfaStrArray, bool>(target, IsInsert);
                }
                else
                    toRescan[aRef] = new Tuple<AlfaStrArray?, bool>(array, bInsert);
            }
            else
                toRescan[aRef] = new Tuple<AlfaStrArray?, bool>(array, bInsert);
        }

        /// <summary>
        /// Ticket 33880 : This method responisble for picking and adding shadow properties to be checked,
        /// it is used by Save instances method to force changes in all linked object to notification manager
        /// </summary>
        /// <param name="ms">Torlafen model manager</param>
        /// <param name="anInst"> Inctance to check dataqualitychanged server</param>
        /// <param name="toRescan"> List of items to be rescaned</param>
        private static void CheckShadowPropertiesLinkedToReferenceProperty(AlfaModelSource ms, AlfaInstance? anInst, ref Hashtable toRescan, ref AlfaInstArray insts )
        {
            // For each changed reference property of the instance that has type info, collects its
            // old and new target references. For every shadow property on a target's class whose
            // BackReference is that property name, it adds the shadow name to the target's entry
            // in toRescan. Targets not yet in toRescan are loaded with GetInstance and appended to
            // insts.
            try
            {
                if (anInst == null)
                    return;

                for (int i = 0; i < anInst.DataQualityChangedProperties.Count; i++)
                {
                    // DataQualityChangedProperties holds property names; names the class does not
                    // know are skipped.
                    var aProp = anInst.Class.GlobalProperties.Find(anInst.DataQualityChangedProperties[i]);
                    if (aProp == null)
                        continue;

                    if (aProp.Type != AlfaValueType.Reference)
                        continue;

                    if (aProp.TypeInfo.Count > 0)
                    {
                        AlfaRefArray? checkRefs = new AlfaRefArray();
                        // Both the former and the current target are rescanned, because the link
                        // left one and reached the other. The Contains check keeps an unchanged
                        // value from being listed twice.
                        var oldVal = anInst.DataQualityOldRefValues(aProp.Name);
                        if (oldVal != null && oldVal.Defined())
                            checkRefs.Add(oldVal.Datum);

                        var newVal = anInst.GetValue(aProp.Name);
                        if (((newVal is AlfaRefValue) && newVal.Defined() && !checkRefs.Contains(((AlfaRefValue)newVal).Datum)))
                            checkRefs.Add(((AlfaRefValue)newVal).Datum);

                        for (int j = 0; j < checkRefs.Count; j++)
                        {

                            var checkRef = checkRefs[j];

                            if (AlfaReference.IsNullOrEmpty(checkRef))
                                continue;

                            var classRef1 = ms.FindClassById(checkRef.ClassId);

                            if (classRef1 == null)
                                continue;

                            var shadowProps = classRef1.GlobalProperties.FindAll(p => p.BackReference == aProp.Name && p.IsShadow && aProp.Type == AlfaValueType.Reference);

                            if (shadowProps == null)
                                continue;

                            for (int h = 0; h < shadowProps.Count; h++)
                            {
                                var shadowProp = shadowProps[h];
                                // An existing entry is removed and merged back with the shadow
                                // name added, keeping its insert flag and earlier properties.
                                var rescTuple = (Tuple<AlfaStrArray?, bool>?)toRescan[checkRef];
                                AlfaStrArray? array = null;
                                bool IsInsert = false;
                                if (rescTuple != null)
                                {
                                    array = rescTuple.Item1;
                                    IsInsert = rescTuple.Item2;
                                    toRescan.Remove(checkRef);
                                }
                                else
                                {
                                    // The appended instance is later handled by the caller's loop,
                                    // because MergeReferences re-reads insts.Count on every
                                    // iteration.
                                    AlfaInstance aaa = ms.GetInstance(checkRef);
                                    insts.Add(aaa);
                                }

                                if (array == null)
                                    array = new AlfaStrArray();
                                array.Add(shadowProp.Name);
                                MergeRescanTuple(toRescan,checkRef, array, IsInsert);
                            }
                        }
                    }
                }
            } catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
            }
        }


        /// <summary>
        /// Ticket 33880 : This method responisble for filling toRescan tupple hash tables from given instances
        /// This method is used from Save instances method to force notification manager to check on change object
        /// </summary>
        /// <param name="insts">Instance to check</param>
        /// <param name="toRescan">List of items to be rescaned</param>
        /// <param name="bInsert">Is there was an updates in instance or was inserted</param>
        public static void MergeReferences(AlfaInstArray insts, ref Hashtable toRescan, AlfaModelSource ms, bool bInsert = false)
        {
            // For each saved instance, adds its DataQualityChangedProperties to any list already
            // held in toRescan for its reference. It then adds shadow-property entries for the
            // objects it references and merges the instance's own entry. Runs only in WebService
            // mode; an exception is logged and ends the loop.
            try
            {
            if (AlfaRunTimeEnv.AlfaMode != AlfaMode.WebService)
                return;
            for (int i = 0; i < insts?.Count; i++)
            {
                // A missing reference gives a null tuple; its list is then created empty.
                var rescTuple = (Tuple<AlfaStrArray?, bool>?)toRescan[insts[i].Reference];
                var array = rescTuple?.Item1;

                // CHG : Fix for exception smth is null :)
                    if (array == null)
                        array = new AlfaStrArray();

                if (rescTuple != null)
                    bInsert = bInsert || rescTuple.Item2;

                // The array may be the object held in the existing tuple, so this addition shows
                // in toRescan even before the merge.
                array.Add(insts[i].DataQualityChangedProperties);

                //Ticket 33880 : Updating shadow properties just as is in Fill operation
                CheckShadowPropertiesLinkedToReferenceProperty(ms, insts[i],ref toRescan, ref insts);

                // Merging after the shadow pass replaces the instance's entry with the union of
                // its previous and new lists.
                MergeRescanTuple(toRescan, insts[i].Reference, array, bInsert);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
            }
        }

        /// <summary>
        /// Marks every deleted reference with InternalInstanceDeletion so that all its applicable
        /// rules run, and keeps any earlier insert flag. It then merges shadowProps, a Hashtable
        /// from reference to property-name list, into toRescan. Runs only in WebService mode.
        /// </summary>
        public static void MergeReferences(AlfaRefArray insts, ref Hashtable toRescan, Hashtable shadowProps, AlfaModelSource ms)
        {
            try
            {
            if (AlfaRunTimeEnv.AlfaMode != AlfaMode.WebService)
                return;
            for (int i = 0; i < insts?.Count; i++)
            {
                var rescTuple = (Tuple<AlfaStrArray?, bool>?)toRescan[insts[i]];
                var array = rescTuple != null ? rescTuple.Item1 : null;
                if (array == null)
                    array = new AlfaStrArray();
                bool bInsert = false;
                if (rescTuple != null)
                    bInsert = rescTuple.Item2;

                array.Add(InternalInstanceDeletion);
                MergeRescanTuple(toRescan, insts[i], array, bInsert);
            }
            //manage shadow properties also for the deleted objects
            if (shadowProps != null)
            {
                // Entries whose list is null or empty are skipped.
                var idict = shadowProps.GetEnumerator();
                while(idict.MoveNext())
                {
                    var refKey = (AlfaReference)idict.Key;
                    var properties = (AlfaStrArray?)idict.Value;
                    if(properties != null && properties.Count > 0)
                    {
                        var rescTuple = (Tuple<AlfaStrArray?, bool>?)toRescan[refKey];
                        var array = rescTuple != null ? rescTuple.Item1 : null;
                        if (array == null)
                            array = new AlfaStrArray();
                        bool bInsert = false;
                        if (rescTuple != null)
                            bInsert = rescTuple.Item2;
                        array.Add(properties);
                        // The assignment stores the list, and the merge then joins that list with
                        // itself. The stored result is that list deduplicated, with the insert
                        // flag unchanged.
                        toRescan[refKey] = new Tuple<AlfaStrArray, bool>(array, bInsert);
                        MergeRescanTuple(toRescan, refKey, array, bInsert);
                    }
                }

            }
        }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
            }
        }
        

        /// <summary>
        /// Rescans data quality rules for a parameterized hashtable of 'aRef - (changed properties, insert flag)' pairs
        /// Afterwards it clears the DataQualityChangedProperties of the instances held in memory
        /// </summary>
        /// <param name="insts">Hashtable of instances</param>
        public void GenerateRescanDataQualityRulesEvent(Hashtable insts)
        {
            // Each entry goes through the per-reference overload, which catches its own
            // exceptions, so one failing object does not stop the others. The finally block also
            // runs after the non-WebService and empty-table returns.
            try
            {
                if (AlfaRunTimeEnv.AlfaMode != AlfaMode.WebService)
                    return;
                if (insts == null || insts.Count == 0)
                    return;

                IDictionaryEnumerator dict = insts.GetEnumerator();
                while (dict.MoveNext())
                {
                    AlfaReference aRef = (AlfaReference)dict.Key;
                    var rescTuple = (Tuple<AlfaStrArray?, bool>?)dict.Value;
                    // A null tuple gives an empty list, which makes an update entry do nothing in
                    // RescanDataQualityRulesSync.
                    AlfaStrArray changedProps = rescTuple == null ? new AlfaStrArray() : rescTuple.Item1;
                    bool bInsert = false;
                    if (rescTuple != null)
                        bInsert = rescTuple.Item2;

                    GenerateRescanDataQualityRulesEvent(aRef, changedProps, bInsert);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
            }
            finally
            {
                /// After calling this method DataQualityChangedProperties list in instances become useless
                /// so we clear this list to minimize memory usage
                if (insts != null)
                {
                    try
                    {
                        foreach (DictionaryEntry dictEnt in insts)
                        {
                            AlfaReference aRef = (AlfaReference)dictEnt.Key;
                            // Only instances already in memory are cleared; nothing is loaded
                            // here.
                            AlfaInstance aInst = _ms.FindInstanceInMemory(aRef);

                            if (aInst != null)
                                aInst.ClearDataQualityChangedProperties();
                        }
                    } catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
                    }
                }
            }
        }

        public static bool GenerateRescanDataQualityRulesEvent(AlfaModelSource ms, AlfaClass aClass, bool bRegisterInstanceIntoDB = false, string templateName = "")
        {
            try
            {
                if (aClass == null)
                    return false;
                if (string.IsNullOrEmpty(aClass.DBTableName))
                    return false;
                if (!IsClassSupportedInDQRConfiguration(aClass))
                    return false;
                var rules = DataQualityRulesConfiguration.GetApplicableRules(ms, aClass.Name);
                if (rules == null || rules.Count == 0)
                    return false;

                var parameters = new Dictionary<string, string>();
                parameters.Add("@class", aClass.Name);
                DatabaseTablesUsage databaseTablesUsage = new DatabaseTablesUsage();
                // Only the table name is given; the other two arguments are empty strings.
                databaseTablesUsage.Add("", aClass.DBTableName, "");

                string eventTemplate = EVENT_RESCAN_DATA_QUALITY_RULES;
                if (!string.IsNullOrEmpty(templateName))
                    eventTemplate = templateName;

                // The references, date, numeric and remaining string arguments are empty or
                // default values; the parameters, DB-registration flag and table usage carry the
                // request.
                ms.EventManager.RegisterEvent(eventTemplate, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty,
                        parameters, "", DateTime.MinValue, 0, bRegisterInstanceIntoDB,
                        EventTriggerTypes.BRIRITOR, "", "", databaseTablesUsage);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Registers one event for all qualifying references instead of one per object.
        /// havingRuleLinks caches a verdict per ClassId, so a class with rules adds its table once
        /// and every later reference of that class goes straight into objectGroup. For example,
        /// references [A1, B1, A2], where class A has rules and B has none, give objectGroup [A1,
        /// A2] and one table entry.
        /// </summary>
        public static bool GenerateRescanDataQualityRulesEvent(AlfaModelSource ms, AlfaRefArray objects,
            bool bRegisterInstanceIntoDB = false, AlfaRefArray? objectList = null)
        {
            try
            {
                if (objects == null || objects.Count == 0)
                    return false;

                DatabaseTablesUsage databaseTablesUsage = new DatabaseTablesUsage(); //db depndencies
                Hashtable havingRuleLinks = new Hashtable();
                AlfaRefArray objectGroup = new AlfaRefArray(); //instances of classes having corespondent DQR

                //In this block we iterate through the given object reference list and if object class is valid for DQR
                //it is being added to db dependecy list
                for (int i = 0; i < objects.Count; i++)
                {
                    var aRef = objects[i];
                    if (AlfaReference.IsNullOrEmpty(aRef))
                        continue;

                    if (havingRuleLinks[aRef.ClassId] != null)
                    {
                        //if we're already checked this class for DQR properties - don't do anything
                        if ((bool?)havingRuleLinks[aRef.ClassId] == true)
                            objectGroup.Add(aRef);
                    }
                    else
                    {
                        var aClass = ms.FindClassById(aRef.ClassId);
                        // Stored as false before the checks, so any continue below leaves the
                        // class marked as without rules. Its later references are then skipped
                        // without repeating the lookups.
                        havingRuleLinks[aRef.ClassId] = false;

                        if (aClass == null)
                            continue;
                        if (string.IsNullOrEmpty(aClass.DBTableName)) //doesn't have table in db :/ skipping
                            continue;
                        if (!IsClassSupportedInDQRConfiguration(aClass)) //class can not be used in DQR - skip it
                            continue;
                        var rules = DataQualityRulesConfiguration.GetApplicableRules(ms, aClass.Name);
                        if (rules == null || rules.Count == 0) //class doesn't have specific rules - skip it
                            continue;

                        /// from this class we can expect DQR, so we add this class to db dependency list and object to objectgroup list
                        databaseTablesUsage.Add("", aClass.DBTableName, "");
                        objectGroup.Add(aRef);

                        /// memorize that this class is having corespondent DQR-s
                        havingRuleLinks[aRef.ClassId] = true;
                    }
                }

                //Nothing in this invocation can be used for DQR properties check. Skip.
                if (objectGroup.Count == 0)
                    return false;

                var parameters = new Dictionary<string, string>();
                // The filtered reference list travels as its string form in the single @objectList
                // parameter.
                parameters.Add("@objectList", objectGroup.ToString());

                //DQR MAIN EVENT!! RescanDataQualityRules
                ms.EventManager.RegisterEvent(EVENT_RESCAN_DATA_QUALITY_RULES, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty,
                    parameters, "", DateTime.MinValue, 0, bRegisterInstanceIntoDB,
                    EventTriggerTypes.BRIRITOR, "", "", databaseTablesUsage);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
            }

            return false;
        }

        public static bool GenerateRescanDataQualityRulesForRulesEvent(AlfaModelSource ms, AlfaRefArray ruleList,
            bool bRegisterInstanceIntoDB = false)
        {
            try
            {
                if (ruleList == null || ruleList.Count == 0)
                    return false;

                DatabaseTablesUsage databaseTablesUsage = new DatabaseTablesUsage(); //db depndencies
                AlfaRefArray rulesGroup = new AlfaRefArray(); //instances of DataQualityRule class

                // Looked up once before the loop; the comparison is by exact class id, so
                // references of other classes, subclasses included, are dropped.
                var aClass = ms.FindClassByName("DataQualityRule");

                //In this block we iterate through the given reference list and keep only references of the DataQualityRule class
                for (int i = 0; i < ruleList.Count; i++)
                {
                    var aRef = ruleList[i];
                    if (AlfaReference.IsNullOrEmpty(aRef))
                        continue;
                    if (aClass.Id == aRef.ClassId)
                        rulesGroup.Add(aRef);
                }

                //Nothing in this invocation can be used for DQR properties check. Skip.
                if (rulesGroup.Count == 0)
                    return false;

                var parameters = new Dictionary<string, string>();
                parameters.Add("@ruleList", rulesGroup.ToString());

                //DQR MAIN EVENT!! RescanDataQualityRules
                ms.EventManager.RegisterEvent(EVENT_RESCAN_DATA_QUALITY_RULES, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty,
                    parameters, "", DateTime.MinValue, 0, bRegisterInstanceIntoDB,
                    EventTriggerTypes.BRIRITOR, "", "", databaseTablesUsage);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Reads finding, Reads DQ rule metadata, Fill DataQuality objects
        /// Ticket 48425 DQR Notifications for User
        /// </summary>
        /// <param name="refs">Reference list of finding</param>
        /// <param name="aViewName">TorlafenView name for object rule finding</param>
        /// <returns> Finding as hastable of DataQuality objects by object Reference</returns>
        public Hashtable FillDataQualityFindings(List<AlfaReference> refs, string aViewName = "")
        {
            // Builds one SELECT joining findings to rules and runs it once per IN-list chunk from
            // GetSizeAwareInExpressions. It merges the chunk results and groups the rows into one
            // DataQuality per object reference. It does not read score, maximum severity or
            // ResolutionView. A null or empty list returns an empty table without querying.
            Hashtable ret = new Hashtable();
            if (refs == null || refs.Count == 0)
                return ret;

            // Translated columns are used only when the data culture is a non-default culture with
            // instance translation enabled.
            AlfaMMCulture aMMCulture = _ms.MultiCultureManager.MMCultures.Find(_ms.DataCulture);
            bool bDataTr = false;
            if (aMMCulture != null && !aMMCulture.IsDefault && aMMCulture.IsInstTrans)
                bDataTr = true;

            AlfaClass aDQRuleClass = _ms.FindClassByName("DataQualityRule");
            AlfaProperty? aResolutionProp = aDQRuleClass.GlobalProperties.Find("Resolution"); //solution tr 
            string sResolutionSQL = "R.RESOLUTION ";
            if (bDataTr)
            {
                // For a base culture DE the expression becomes
                // ISNULL(R.RESOLUTION_DE,R.RESOLUTION), falling back to the untranslated column
                // when no translation is stored.
                if (aResolutionProp != null && aResolutionProp.IsTranslatable && aDQRuleClass.EnableInstanceTranslation)
                    sResolutionSQL = $" ISNULL(R.RESOLUTION_{aMMCulture?.BaseCulture},R.RESOLUTION) AS RESOLUTION ";//data tr
            }

            AlfaProperty? aNameProp = aDQRuleClass.GlobalProperties.Find("Name"); //solution tr 
            // NAME is selected twice, raw and as NAME_TR, so the rule gets both the stored name
            // and the display name.
            string sNameSQL = "R.NAME AS NAME_TR";
            if (bDataTr)
            {
                if (aNameProp != null && aNameProp.IsTranslatable && aDQRuleClass.EnableInstanceTranslation)
                    sNameSQL = $" ISNULL(R.NAME_{aMMCulture?.BaseCulture},R.NAME) AS NAME_TR ";//data tr
            }

            AlfaDataSet? ds = null;

            var srcQuery = new StringBuilder()
                            .AppendLine("SELECT F.OBJECT, F.REFSTR FINDING_REF, F.LASTSCANDATE, F.FIRSTOCCURRENCE,")
                            .AppendLine($" R.REFSTR RULE_REF, R.NAME, {sNameSQL}, R.ID, R.SEVERITY, R.RULETYPE, R.TARGETCLASSES, R.TARGETPROPERTIES, {sResolutionSQL}")
                            .AppendLine(" FROM OBJECTDATAQUALITYFINDING F,DATAQUALITYRULE R")
                            .Append(" WHERE F.DATAQUALITYRULE = R.REFSTR AND F.OBJECT IN (").ToString();
            var templSelect = new StringBuilder().AppendLine(")");
            // With a view name, only rules for that resolution view and findings without a granted
            // waiver are returned; single quotes are doubled for the SQL literal.
            if (!string.IsNullOrEmpty(aViewName))
                templSelect.Append(" AND R.RESOLUTIONVIEW = '").Append(aViewName.Replace("'","''")).AppendLine("'")
                            .AppendLine(" AND ISNULL(F.WAIVERGRANTED,0) = 0 ");
            string sTempSelect = templSelect.ToString();
            // Each string is the IN-list body for one chunk of refs, placed between the opening
            // parenthesis and the closing part.
            foreach (string s in _ms.DB.GetSizeAwareInExpressions(refs))
            {
                string sql = srcQuery + s + sTempSelect;
                AlfaDataSet ds1 = _ms.GetDataSetSql(sql);
                if (ds == null)
                    ds = ds1;
                else
                    ds.MergeDataSet(ds1, true); // not interested in order Translation Ticket 48425
            }

            if (ds != null)
            {
                for (int line = 0; line < ds.Count; line++)
                {
                    /// FindingsByObjectRef
                    AlfaReference objectRef = ds.GetReference(line, "OBJECT");

                    // Rows for the same object accumulate into one DataQuality, found again in ret
                    // by its object reference.
                    DataQuality.DataQuality dategualityfindings = (DataQuality.DataQuality)ret[objectRef];
                    if (dategualityfindings == null)
                        dategualityfindings = new DataQuality.DataQuality();

                    List<DataQuality.DataQualityFinding> findings = dategualityfindings.DataQualityFindings;
                    if (findings == null)
                        findings = new List<DataQuality.DataQualityFinding>();

                    DataQuality.DataQualityFinding finding = new DataQuality.DataQualityFinding();
                    finding.Reference = ds.GetReference(line, "FINDING_REF");
                    finding.ObjectRef = objectRef;
                    finding.LastScanDate = ds.GetDate(line, "LASTSCANDATE");
                    finding.FirstOccurrence = ds.GetDate(line, "FIRSTOCCURRENCE");

                    DataQualityRule rule = new DataQualityRule();
                    rule.Reference = ds.GetReference(line, "RULE_REF");
                    rule.Severity = ds.GetString(line, "SEVERITY");
                    rule.RuleType = ds.GetString(line, "RULETYPE");
                    rule.Name = ds.GetString(line, "NAME");
                    rule.NameTr = ds.GetString(line, "NAME_TR");
                    // The resolution text is prefixed with the rule ID, so ID R12 and resolution
                    // "Fill owner" give "R12: Fill owner".
                    string resolution = ds.GetString(line, "ID") + ": " + ds.GetString(line, "RESOLUTION");
                    rule.Resolution = resolution;
                    rule.TargetProperties = ds.GetString(line, "TARGETPROPERTIES");
                    rule.TargetClasses = ds.GetString(line, "TARGETCLASSES");
                    finding.DataQualityRule = rule;
                    findings.Add(finding);
                    dategualityfindings.DataQualityFindings = findings;
                    ret[objectRef] = dategualityfindings;
                }
            }
            return ret;
        }

        /// <summary>
        /// Read from tables function to form DataQuality
        /// Ticket 48425 DQR Notifications for User API call
        /// </summary>
        /// <param name="objectRef">clicked object to form DataQuality</param>
        /// <param name="ms">Model Source</param>
        /// <returns>DataQuality object</returns>
        public static DataQuality.DataQuality? ReadDataQualityFromDB(AlfaReference objectRef, AlfaModelSource ms)
        {
            // Reads one object's findings together with its stored score and maximum severity in a
            // single query. Returns null for an empty reference, an unsupported class or any
            // error. Returns an empty DataQuality when the class lacks DataQualityScore or
            // DataQualityMaxSeverity.
            DataQuality.DataQuality? ret = null;

            try
            {
                //get dataquality field from class table
                // there is some optimization by displayproperties of layout, so only selected fields need to be taken into account
                if (AlfaReference.IsNullOrEmpty(objectRef))
                    return ret;

                AlfaClass? aClass = ms.FindClassById(objectRef.ClassId);

                if (!IsClassSupportedInDQRConfiguration(aClass))
                    return ret;

                ret = new DataQuality.DataQuality();

                AlfaMMCulture? aMMCulture = ms.MultiCultureManager.MMCultures.Find(ms.DataCulture);
                bool bDataTr = false;
                if (aMMCulture != null && !aMMCulture.IsDefault && aMMCulture.IsInstTrans)
                    bDataTr = true;

                AlfaClass aDQRuleClass = ms.FindClassByName("DataQualityRule");
                AlfaProperty? aResolutionProp = aDQRuleClass.GlobalProperties.Find("Resolution"); //solution tr 
                string sResolutionSQL = "R.RESOLUTION";
                if (bDataTr)
                {
                    if (aResolutionProp != null && aResolutionProp.IsTranslatable && aDQRuleClass.EnableInstanceTranslation)
                        sResolutionSQL = $" ISNULL(R.RESOLUTION_{aMMCulture?.BaseCulture},R.RESOLUTION) AS RESOLUTION ";//data tr
                }

                AlfaProperty? aNameProp = aDQRuleClass.GlobalProperties.Find("Name"); //solution tr 
                string sNameSQL = "R.NAME AS NAME_TR";
                if (bDataTr)
                {
                    if (aNameProp != null && aNameProp.IsTranslatable && aDQRuleClass.EnableInstanceTranslation)
                        sNameSQL = $" ISNULL(R.NAME_{aMMCulture?.BaseCulture},R.NAME) AS NAME_TR ";//data tr
                }

                string sql = "";

                //more readable solution
                if (aClass.GlobalProperties.Contains("DataQualityScore") && aClass.GlobalProperties.Contains("DataQualityMaxSeverity"))
                {
                    sql += "SELECT A.DATAQUALITYMAXSEVERITY, A.DATAQUALITYSCORE, \r\n";
                    sql += "F.REFSTR FINDING_REF, F.LASTSCANDATE, F.FIRSTOCCURRENCE, \r\n";
                    sql += $"R.REFSTR RULE_REF, R.NAME, {sNameSQL}, R.ID, R.SEVERITY, R.RULETYPE, R.TARGETCLASSES, R.TARGETPROPERTIES, {sResolutionSQL}, R.RESOLUTIONVIEW \r\n";
                    sql += "FROM " + aClass.DBTableName + " A\r\n";
                    sql += "FULL OUTER JOIN OBJECTDATAQUALITYFINDING F ON A.REFSTR = F.OBJECT\r\n";
                    sql += "FULL OUTER JOIN DATAQUALITYRULE R ON F.DATAQUALITYRULE = R.REFSTR\r\n";
                    // The reference string is quoted, with single quotes doubled.
                    sql += "WHERE A.REFSTR = '" + ((object)objectRef).ToString().Replace("'", "''") + "'";
                }
                else
                {
                    return ret;
                }

                AlfaDataSet ds = ms.GetDataSetSql(sql);
                List<DataQuality.DataQualityFinding> findingList = new List<DataQuality.DataQualityFinding>();
                for (int ix = 0; ix < ds.Count; ix++)
                {
                    if (ix == 0)
                    {
                        // Stored severity text is mapped back with GetSeverityEnum, so it must use
                        // the native "N - Name" form to count as anything but None.
                        ret.DataQualityMaxSeverity = DataQualityRulesManager.GetSeverityEnum(ds.GetString(ix, "DATAQUALITYMAXSEVERITY"));
                        ret.DataQualityScore = ds.GetInt(ix, "DATAQUALITYSCORE");
                    }

                    DataQuality.DataQualityFinding finding = new DataQuality.DataQualityFinding();
                    finding.Reference = ds.GetReference(ix, "FINDING_REF");
                    if (!AlfaReference.IsNullOrEmpty(finding.Reference))
                    {
                        finding.ObjectRef = objectRef;
                        finding.LastScanDate = ds.GetDate(ix, "LASTSCANDATE");
                        finding.FirstOccurrence = ds.GetDate(ix, "FIRSTOCCURRENCE");
                        DataQualityRule rule = new DataQualityRule();
                        rule.Reference = ds.GetReference(ix, "RULE_REF");
                        // A finding whose rule row is missing is dropped and not added to the
                        // list.
                        if (!AlfaReference.IsNullOrEmpty(rule.Reference))
                        {
                            rule.Severity = ds.GetString(ix, "SEVERITY");
                            rule.RuleType = ds.GetString(ix, "RULETYPE");
                            rule.Name = ds.GetString(ix, "NAME");
                            rule.NameTr = ds.GetString(ix, "NAME_TR");
                            string resolution = ds.GetString(ix, "ID") + ": " + ds.GetString(ix, "RESOLUTION");

                            rule.Resolution = resolution;
                            rule.TargetProperties = ds.GetString(ix, "TARGETPROPERTIES");
                            rule.TargetClasses = ds.GetString(ix, "TARGETCLASSES");
                            // FillDataQualityFindings does not fill ResolutionView; this path
                            // does.
                            rule.ResolutionView = ds.GetString(ix, "RESOLUTIONVIEW");
                            finding.DataQualityRule = rule;
                            findingList.Add(finding);
                        }
                    }
                }
                    ret.DataQualityFindings = findingList;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
                // we do not want to show any error here
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Returns the findings grid: findings joined to their rules, optionally limited to one
        /// object and one resolution view. It adds columns for background colour, image text and a
        /// numeric severity order, and sorts by that order. Each row's severity text is replaced by
        /// its translated caption after the order has been taken from the native value.
        /// </summary>
        public AlfaDataSet FetchFindings(DataQualityFindingsParameters findingsParams)
        {
            AlfaReference? baseObjectRef = null;
            string viewName = "";
            if(findingsParams != null)
            {
                baseObjectRef = findingsParams.BaseObjectRef;
                viewName = findingsParams.ViewName;
            }

            // DataQualityRule columns passed to AlfaSql as its property list; configured image
            // properties are appended below.
            var excludedProperties = new AlfaStrArray("DataQualityRule.Name,DataQualityRule.ID,DataQualityRule.Description,DataQualityRule.Resolution,DataQualityRule.Severity,DataQualityRule.ResolutionView", ",");
            var imageProps = new AlfaStrArray();

            var dqClass = _ms.FindClassByName("DataQualityRule");
            var dqSettings = _ms.Context.GetClassSettings(dqClass.Name);

            // ImageProperties names DataQualityRule properties. Only names that exist on the class
            // are used, prefixed with the class name to match the joined column names.
            if (dqSettings != null && !string.IsNullOrEmpty(dqSettings.ImageProperties))
            {
                var imageArr = new AlfaStrArray(dqSettings.ImageProperties, ",");
                for (int i = 0; i < imageArr.Count; i++)
                    // CHG: 12.01.2021 - AC - 74529: Graphical representation not correct for Operation Center
                    // the image props are fields from other classes, not ObjectDataQualityFinding, therefore we need to re-map the
                    // name.
                    if (dqClass.GlobalProperties.Find(imageArr[i]) != null)
                    {
                        imageProps.Add(dqSettings.ClassName + "." + imageArr[i]);
                        // add the property only if it is not in the list yet
                        if (!excludedProperties.Contains(dqSettings.ClassName + "." + imageArr[i]))
                            excludedProperties.Add(dqSettings.ClassName + "." + imageArr[i]);
                    }
            }
            AlfaSql aSql = new AlfaSql("ObjectDataQualityFinding", excludedProperties.ToCommaString());
            aSql.Join = " INNERJOIN DataQualityRule ON ObjectDataQualityFinding.DataQualityRule = DataQualityRule.REFSTR ";
            if (!AlfaReference.IsNullOrEmpty(baseObjectRef))
                aSql.Where = " ( AND ObjectDataQualityFinding.Object = '" + ((object)baseObjectRef).ToString().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(viewName))
                aSql.Where += " DataQualityRule.ResolutionView = '" + (viewName.Replace("'", "''")) + "'";
            if (!string.IsNullOrEmpty(aSql.Where))
                aSql.Where += " )";

            AlfaDataSet ds = _ms.GetDataSet(aSql);
            // Filled row by row below from the severity enumeration and the image properties.
            ds.AddColumn("BgColor", AlfaValueType.String, false);
            ds.AddColumn("DataQualityRule_Image", AlfaValueType.String, false);


            // Ticket 65960: DQR Findings: sorting regression Significance Score
            // Use the enum to select the correct score
            ds.AddColumn("SeverityOrder", AlfaValueType.Integer, true);
            var severityEnum = GetSeverityEnumerationCollection(_ms.EnumManager);

            for (int i = 0; i < ds.Count; i++)
            {
                // The default display text is the translated native severity; a non-empty
                // enumeration caption overrides it below.
                var strReference = Tr.TranslateMM(ds.GetString(i, "DataQualityRule.Severity"));
                var severity = ds.GetString(i, "DataQualityRule.Severity");

                // Ticket 65960: Retrieved value expectation 1 - Hint or so, first part is number, use number
                int iSeverityCodeInt = -1;
                // "2 - Warning" gives 2. Text without a hyphen keeps -1, while a non-numeric
                // prefix gives 0, because TryParse sets its out value to 0 when parsing fails.
                var iIndex = severity.IndexOf("-");
                if (iIndex >= 0)
                {
                    var upperstr = severity.Substring(0, iIndex).Trim();
                    int.TryParse(upperstr, out iSeverityCodeInt);
                }
                ds.PutValue(i, "SeverityOrder", iSeverityCodeInt);

                // The empty colour is written first, so rows without a matching enumeration item
                // still have a value.
                ds.PutValue(i, "BgColor", (AlfaColorTranslator.ToHtml(System.Drawing.Color.Empty)));

                if (severityEnum != null)
                {
                    var aEnume = ds.GetString(i, "DataQualityRule.Severity");
                    var aEnumItem = severityEnum.Items.FindByNative(aEnume);
                    if (aEnumItem != null)
                    {
                        ds.PutValue(i, "BgColor", AlfaColorTranslator.ToHtml(_ms.EnumManager.GetBackgroundColor(aEnumItem)));
                        if (!string.IsNullOrEmpty(aEnumItem.Caption))
                            strReference = Tr.TranslateMM(aEnumItem.Caption);
                    }
                }
                // Overwrites the native value; SeverityOrder has already been derived from it.
                ds.PutValue(i, "DataQualityRule.Severity", strReference);

                // Defined image values are joined with single spaces, using their translated
                // strings; rows with none keep the column empty.
                string sImages = "";
                for (int j = 0; j < imageProps.Count; j++)
                {
                    AlfaValue aValue = ds.GetValue(i, imageProps[j]);
                    if (aValue != null && aValue.Defined())
                    {
                        if (!string.IsNullOrEmpty(sImages))
                            sImages += " ";
                        sImages += aValue.ToTranslatedString();
                    }
                }
                if (!string.IsNullOrEmpty(sImages))
                    ds.PutValue(i, "DataQualityRule_Image", sImages);
            }

            ds.SortByColumn("SeverityOrder",true); // Do not translate now , translatin order will be probematic, '3 - Halt' etc.
            return ds;
        }

        /// <summary>
        /// Returns ReadDataQualityFromDB results through a two-second cache keyed by reference, and
        /// null results are cached too. The check, the database read and the sweep all run inside
        /// one lock, so concurrent callers wait for each other, including during the read. Any
        /// exception yields null.
        /// </summary>
        public DataQuality.DataQuality? GetViolatedDataQualityRules(AlfaReference aRef)
        {
            DataQuality.DataQuality? ret = null;
            int cacheExpireSeconds = 2;

            //we will try caching to optimize loading of this page
            try
            {
                if (AlfaReference.IsNullOrEmpty(aRef))
                    return ret;

                bool bDataQualityAlreadyCached = false;
                lock (violatedDataQualityRulesHash_lock)
                {
                    if (violatedDataQualityRulesHash.ContainsKey(aRef))
                    {
                        Tuple<DateTime, DataQuality.DataQuality?>? vDataQualities = violatedDataQualityRulesHash[aRef] as Tuple<DateTime, DataQuality.DataQuality?>;
                        if (vDataQualities != null)
                        {
                            // An entry stored at t=0 is reused through t=2s; a call at t=2.5s
                            // reads from the database again and replaces the entry.
                            if ((DateTime.Now - vDataQualities.Item1).TotalSeconds <= cacheExpireSeconds)
                            {
                                ret = vDataQualities.Item2;
                                bDataQualityAlreadyCached = true;
                            }
                        }
                    }

                    if (!bDataQualityAlreadyCached)
                    {
                        DataQuality.DataQuality? dataQuality = ReadDataQualityFromDB(aRef, this._ms);
                        var dataQualityHashInfo = new Tuple<DateTime, DataQuality.DataQuality?>(DateTime.Now, dataQuality);
                        violatedDataQualityRulesHash[aRef] = dataQualityHashInfo;
                        ret = dataQuality;
                    }

                    // Every 900 seconds a sweep removes entries older than cacheExpireSeconds, so
                    // the table holds little beyond recent reads.
                    bool bNow = false;
                    if (bLastClearDate != null)
                        bNow = (DateTime.Now - (DateTime)bLastClearDate).TotalSeconds > 900; // Use Now for < .Net 5.0
                    else
                        bLastClearDate = DateTime.Now;
                    if (bNow)
                    {
                        //every X minutes let's clear cache in order to do not grown in memory
                        AlfaRefArray arrToDelete = new AlfaRefArray();
                        IDictionaryEnumerator dict = violatedDataQualityRulesHash.GetEnumerator();
                        while (dict.MoveNext())
                        {
                            AlfaReference? key = dict.Key as AlfaReference;
                            if (key == null)
                                continue;

                            var tuple = violatedDataQualityRulesHash[key] as Tuple<DateTime, DataQuality.DataQuality?>;

                            if (tuple != null)
                            {

                                if ((DateTime.Now - tuple.Item1).TotalSeconds > cacheExpireSeconds)
                                {
                                    arrToDelete.Add(key);
                                }
                            }
                        }

                        // Removal happens after enumeration, because a Hashtable enumerator throws
                        // when the table changes during iteration.
                        for (int i = 0; i < arrToDelete.Count; i++)
                        {
                            violatedDataQualityRulesHash.Remove(arrToDelete[i]);
                        }
                        bLastClearDate = DateTime.Now;
                    }
                }

            }
            catch (Exception)
            {
                //we do not want to show any error here
            }
            return ret;
        }

        /// <summary>
        /// Ticket 21820: Return true data quality rule can be applicable to this class
        /// This is mainly applicable for object, processes
        /// </summary>
        /// <param name="aClass"></param>
        /// <returns></returns>
        public static bool IsClassSupportedInDQRConfiguration(AlfaClass aClass)
        {
            // A class qualifies when it has a table and either descends from one of
            // DQR_PARENT_CLASSES or is public and visible. Null or tableless classes never
            // qualify.
            if (aClass == null || !aClass.HasTable)
                return false;

            //first we will check if the class is linked to Artifact or ITClass
            foreach (string parent in DQR_PARENT_CLASSES)
            {
                if (aClass.HasParent(parent))
                    return true;
            }

            //if it is not linked for sure, we will check if the class is public and its visibility is public
            //if yes return yes it can have data quality rules
            if (aClass.IsPublic() && aClass.Visibility == Visibility.Visible)
            {
                // Reached only after the HasTable check above, so this returns true.
                return aClass.HasTable;
            }

            return false;
        }

        /// <summary>
        /// Collects the subclass names of each parent class, then appends the result of
        /// GetAllClassNames with every filter flag passed as false. Duplicates from the two sources
        /// are not removed here, and bSort sorts the combined list.
        /// </summary>
        public static AlfaStrArray GetClassesSupportedInDQRConfiguration(AlfaModelSource ms, bool bSort = false)
        {
            AlfaStrArray aRet = new AlfaStrArray();

            //we will add all classes linked to Artifact or ITClass, there could be custom classes
            AlfaStrArray subClassesOfArtifact = new AlfaStrArray();
            foreach (string parent in DQR_PARENT_CLASSES)
            {
                // Reassigned on each pass; only its contents are copied into aRet.
                subClassesOfArtifact = ms.GetAllSubClassesNames(parent);
                aRet.AddRange(subClassesOfArtifact);
            }

            //then add all classes that are public and have public visibility
            //not sub object classes because they should be not visible on their own
            AlfaStrArray publicClasses = ms.GetAllClassNames(bStereotypes: false, bOnlyVisible: false,
                bOnlyPublic: false, bOnlyHasTable: false);
            aRet.AddRange(publicClasses);

            if(bSort)
                aRet.Sort();
            return aRet;
        }
    }
}
