/*
 * Keeps a process-wide cache that maps each class name to the active, currently valid data quality
 * rules targeting it. GetApplicableRules first calls ReadBasicInformation, which rebuilds the
 * cache from the DataQualityRule table if it has never loaded, its last load is over refreshTime
 * minutes old, or the thread culture has changed. Refresh patches one rule into the loaded cache
 * through ProcessRule, and Reset drops the cache. Every access to the static fields happens under
 * one lock, which is reentrant, so the nested lock in ReadBasicInformation does not block.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Collections.Generic;

namespace AlfaCore.DataQualityRules
{
    public class DataQualityRulesConfiguration
    {
        protected static DateTime lastUpdate = DateTime.MinValue;
        /// <summary>
        /// Cache lifetime in minutes; elapsed seconds are compared against refreshTime * 60, so 60
        /// gives 3600 seconds.
        /// </summary>
        protected static int refreshTime = 60;   // 60 min
        /// <summary>
        /// LCID of the culture the cache was built under; -1 forces the next ReadBasicInformation
        /// call to reload.
        /// </summary>
        protected static int curCultureID = -1;
        /// <summary>
        /// Maps class name to List&lt;DataQualityRule&gt;. Null means the cache is not loaded or
        /// the last load failed, and ProcessRule then does nothing.
        /// </summary>
        protected static Hashtable _classApplicableDataQualityRulesHash = null;
        private static AlfaReference mutex = AlfaReference.Empty;

        public static void Reset()
        {
            // Only the cache is dropped; lastUpdate and curCultureID stay. Until the refresh
            // window passes or the culture changes, ReadBasicInformation does not reload and
            // GetApplicableRules returns null.
            lock(mutex) { _classApplicableDataQualityRulesHash = null; }
        }

        /// <summary>
        /// Removes one changed rule from every class and re-adds it only if it is still valid. Does
        /// nothing while the cache is not loaded.
        /// </summary>
        public static void Refresh(AlfaModelSource ms, AlfaInstance instance)
        {
            // instance should be some instance of DataQualityRule class
            if (instance == null) return;

            lock (mutex)
            {
                var config = new DataQualityRule();
                config.SetAttributes(instance);
                ProcessRule(config);
            }
        }

        /// <summary>
        /// Returns null when the cache is not loaded. Given a class name, it returns a copy of that
        /// class's list, or null when no rule targets the class, and the rule objects in the copy
        /// are the cached ones. Given a null or empty name, it returns every cached rule once.
        /// </summary>
        public static List<DataQualityRule> GetApplicableRules(AlfaModelSource ms, string className)
        {
            List<DataQualityRule> result;
            
            lock (mutex)
            {
                ReadBasicInformation(ms);
                if (_classApplicableDataQualityRulesHash == null)
                {
                    result = null;
                }
                else
                {
                    if (!string.IsNullOrEmpty(className))
                    {
                        // The returned list is a copy of the cached instance.
                        var cached = (List<DataQualityRule>)_classApplicableDataQualityRulesHash[className];
                        result = cached == null ? null : new List<DataQualityRule>(cached);
                    }
                    else
                    {
                        List<DataQualityRule> appRules = new List<DataQualityRule>();

                        foreach (DictionaryEntry kvp in _classApplicableDataQualityRulesHash)
                        {
                            var rules = (List<DataQualityRule>)kvp.Value;

                            for (int i = 0; i < rules.Count; i++)
                            {
                                // Removes duplicates by Reference, so a rule targeting both
                                // Customer and Order appears once in the combined list.
                                var r = appRules.Find(l => l.Reference == rules[i].Reference);
                                if (r == null)
                                {
                                    appRules.Add(rules[i]);
                                }
                            }
                        }

                        result = appRules;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Entries with the rule's Reference are first removed from every class. Valid rules are
        /// then added under each of their target classes; rules that are inactive or outside their
        /// validity window are not. A default date means that side has no limit.
        /// </summary>
        private static void ProcessRule(DataQualityRule rule)
        {
            if (_classApplicableDataQualityRulesHash == null) return;

            // process only active rules not before valid date and not after valid date

            bool isRuleInvalid = false;

            // For example, a ValidTo one minute in the past excludes the rule, while a ValidFrom
            // one minute in the past lets it in.
            if (!rule.IsActive)
            {
                isRuleInvalid = true;
            }
            else if (rule.ValidTo != default && rule.ValidTo < DateTime.Now)
            {
                isRuleInvalid = true;
            }
            else if (rule.ValidFrom != default && rule.ValidFrom > DateTime.Now)
            {
                isRuleInvalid = true;
            }

            {
                //enum all rules and remove if there is such rule

                foreach (DictionaryEntry kvp in _classApplicableDataQualityRulesHash)
                {
                    // A rule is removed even when it is still valid, so it drops out of classes
                    // its TargetClasses no longer list; the adds below restore its current
                    // targets.
                    var rules = (List<DataQualityRule>)kvp.Value;

                    DataQualityRule rr = rules.Find(
                        r => (r.Reference == rule.Reference));
                    
                    if (rr != null )
                    {
                        rules.Remove(rr);
                    }
                }
                
                if (isRuleInvalid) return;
            }

            // prepare list of relevant classess

            AlfaStrArray classArray = new AlfaStrArray(rule.TargetClasses, "\r\n");

            foreach (var className in classArray)
            {
                // The Hashtable indexer returns null for a class not seen yet, so a new list is
                // made and stored below.
                var rules = (List<DataQualityRule>)_classApplicableDataQualityRulesHash[className];
                if (rules == null)
                {
                    rules = new List<DataQualityRule>();
                }

                // Keeps a class listed twice in TargetClasses from holding the same rule twice.
                var r = rules.Find(r => (r.Reference == rule.Reference) );
                if (r != null)
                {
                    rules.Remove(r);
                }
                rules.Add(rule);

                _classApplicableDataQualityRulesHash[className] = rules;
            }
        }

        /// <summary>
        /// Reuses the cache when it was loaded under the current culture less than refreshTime
        /// minutes ago. For example, a load 59 minutes old is reused and one 61 minutes old is
        /// rebuilt.
        /// </summary>
        protected static void ReadBasicInformation(AlfaModelSource ms)
        {
            lock (mutex)
            {
                if ( (curCultureID == System.Threading.Thread.CurrentThread.CurrentCulture.LCID) &&
                    (lastUpdate != DateTime.MinValue))
                {
                    TimeSpan elapsed = DateTime.Now.Subtract(lastUpdate);
                    if (elapsed.TotalSeconds < refreshTime * 60)
                    {
                        return;
                    }
                }
                curCultureID = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;

                try
                {
                    // On failure the cache is cleared and the culture is reset,
                    // so the next call tries again.
                    _classApplicableDataQualityRulesHash = new System.Collections.Hashtable();

                    var aClass = ms.FindClassByName("DataQualityRule");
                    if (aClass != null)
                    {
                        ms.FlushClassInstances(aClass);
                    }

                    AlfaSql alfaSql = new AlfaSql("DataQualityRule", DataQualityRule.SqlAttributes, "Name");
                    AlfaDataSet ds = ms.GetDataSet(alfaSql);

                    // ProcessRule needs the fresh table assigned above to be non-null, and it
                    // drops inactive or out-of-window rows.
                    for (int i = 0; i < ds.Count; i++)
                    {
                        var config = new DataQualityRule(); ;

                        config.SetAttributes(ds, i);

                        ProcessRule(config);
                    }

                    // Set only after every row is processed, so the refresh window starts from a
                    // completed load.
                    lastUpdate = DateTime.Now;
                    
                }
                catch (Exception x)
                {
                    _classApplicableDataQualityRulesHash = null;
                    curCultureID = -1;
                    LogHelper.WriteDebug(LogSubjects.General, x.Message, x);
                }
            }
        }
    }
}
