/*
 * Keeps a process-wide cache of generic attribute definitions per class. Each entry is keyed by
 * the class name alone or by "ClassName:Stereotype", and a parallel dictionary records when each
 * key was loaded. Reads go through the three-argument ReadClassConfiguration: it takes the static
 * mutex, decides whether the entry has aged past refreshTime minutes, and hands off to
 * GetGenericAttributesClassConfiguration, which drops and reloads the entry or returns it from the
 * cache. The other overloads merge the plain class entry with its stereotype entries, or merge
 * several classes. Reset clears entries, and RescanConfigForDeletedAttributes marks one entry
 * stale so the next read reloads it.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore.DataWorkbench
{
    public class GenericAttributeClassConfigurationManager
    {
        /// <summary>
        /// Shared lock for both static dictionaries and curCultureID; every method that touches
        /// them, apart from the AllClassConfigGenericAttributes getter, takes it or runs inside a
        /// caller holding it.
        /// </summary>
        private static AlfaReference mutex = AlfaReference.Empty;
        /// <summary>
        /// Cache lifetime in minutes: ReadClassConfiguration compares elapsed seconds with
        /// refreshTime * 60, so 60 means an entry older than 3600 seconds is reloaded.
        /// </summary>
        protected static int refreshTime = 60;

        /// <summary>
        /// LCID of the thread culture seen by the last ReadClassConfiguration call, or -1 before
        /// any read; the age check runs only while the current culture matches it.
        /// </summary>
        protected static int curCultureID = -1;
        /// <summary>
        /// Returns the static cache itself, not a copy, without taking the mutex; it is null before
        /// the first read and after Reset().
        /// </summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>>> AllClassConfigGenericAttributes
        {
            get
            {
                return _allClassConfigGenericAttributes;
            }
        }
        #region static
        /// <summary>
        /// Marks the cached entry of a ClassConfiguration instance stale when any reference in
        /// gaRefs belongs to the GenericAttribute class. The key is ClassName, or
        /// ClassName:Stereotype when a stereotype is defined; for example "Order" with "Sales"
        /// gives "Order:Sales". Empty inputs, a missing instance, another class or an undefined
        /// ClassName end the call quietly, and exceptions are only logged.
        /// </summary>
        public static void RescanConfigForDeletedAttributes(AlfaModelSource ms, AlfaReference baseRef, AlfaRefArray gaRefs)
        {
            try
            {
                if (AlfaReference.IsNullOrEmpty(baseRef) || gaRefs == null || gaRefs.Count == 0)
                    return;
                AlfaInstance alfaInstance = ms.GetInstance(baseRef);
                if (alfaInstance == null)
                    return;
                if (alfaInstance.Class.Name != "ClassConfiguration")
                    return;
                AlfaStrValue className = alfaInstance.GetStrValue("ClassName");
                AlfaStrValue classStereotype = alfaInstance.GetStrValue("Stereotype");
                string classStereotypeName = "";
                if (className == null || !className.Defined())
                    return;
                classStereotypeName = className.Datum;
                if (classStereotype != null && classStereotype.Defined())
                    classStereotypeName += ":" + classStereotype.Datum;
                AlfaClass genericAttributeClass = ms.FindClassByName("GenericAttribute");
                foreach (AlfaReference aRef in gaRefs)
                {
                    if (aRef.ClassId == genericAttributeClass.Id)
                    {
                        ForceReadConfigForClassStereotype(classStereotypeName);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
            }
        }

        /// <summary>
        /// Sets the load time to one second after DateTime.MinValue rather than removing it.
        /// ReadClassConfiguration skips its age check only for exactly MinValue, so this value
        /// passes that test, counts as far older than the limit, and makes the next read reset and
        /// reload the entry. Keys that are not cached are left alone.
        /// </summary>
        private static void ForceReadConfigForClassStereotype(string fullClassStereotypeName)
        {
            lock (mutex)
            {
                if (_allClassConfigLastUpdate == null) return;
                if (String.IsNullOrEmpty(fullClassStereotypeName))
                    return;
                if (_allClassConfigLastUpdate != null && _allClassConfigLastUpdate.ContainsKey(fullClassStereotypeName))
                    _allClassConfigLastUpdate[fullClassStereotypeName] = DateTime.MinValue.AddSeconds(1);
            }
        }
        /// <summary>
        /// Drops all cached data and load times; the next read rebuilds both dictionaries.
        /// </summary>
        public static void Reset() {
            lock (mutex) {
                _allClassConfigGenericAttributes = null;
                _allClassConfigLastUpdate = null;
            }
        }
        public static void Reset(AlfaClass aClass, string stereotypeName)
        {
            if (aClass == null)
                return;
            lock (mutex) {
                ResetNoLock(aClass, stereotypeName);
            }
        }

        /// <summary>
        /// Caller must already hold mutex, as GetGenericAttributesClassConfiguration does inside
        /// ReadClassConfiguration's lock. The data and the load time are both removed, so the key
        /// counts as never loaded.
        /// </summary>
        private static void ResetNoLock(AlfaClass aClass, string stereotypeName) {
            if (aClass == null)
                return;
            string fullClassStereotypeName = AlfaClass.ToFullClassName(aClass.Name, stereotypeName);
            if (_allClassConfigLastUpdate != null && _allClassConfigLastUpdate.ContainsKey(fullClassStereotypeName))
                _allClassConfigLastUpdate.Remove(fullClassStereotypeName);
            if (_allClassConfigGenericAttributes != null && _allClassConfigGenericAttributes.ContainsKey(fullClassStereotypeName))
                _allClassConfigGenericAttributes.Remove(fullClassStereotypeName);
        }

        /// <summary>
        /// Outer key is the class name or ClassName:Stereotype; each value has the two-level shape
        /// that ReadClassConfiguration returns.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>>> _allClassConfigGenericAttributes = null;
        private static Dictionary<string, DateTime> _allClassConfigLastUpdate = null;


        /// <summary>
        /// Starts from the plain class entry and folds in each stereotype's entry. Where both share
        /// an outer key, the inner entries are combined with TryAdd, so an inner key that is
        /// already present wins. For example, plain {G: {a: x}} with stereotype {G: {a: y, b: z}}
        /// gives {G: {a: x, b: z}}. Outer keys that only a stereotype has are added as they are.
        /// </summary>
        public static Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> ReadClassConfiguration(AlfaModelSource ms, AlfaClass aClass)
        {
            if (aClass == null)
                return new Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>>();
            Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> retval = ReadClassConfiguration(ms, aClass, string.Empty);
            foreach (string stereotypeName in aClass.Stereotypes.Select(st => st.Name))
            {
                var dd = ReadClassConfiguration(ms, aClass, stereotypeName);

                foreach(KeyValuePair<string, Dictionary<string, GenericAttributeDataWorkbench>> gaClassConfigKeyVal in dd)
                {
                    string key = gaClassConfigKeyVal.Key;
                    if(retval.TryGetValue(key, out Dictionary<string, GenericAttributeDataWorkbench> gaValues))
                    {
                        retval.Remove(key);
                        if (gaValues == null)
                            gaValues = new Dictionary<string, GenericAttributeDataWorkbench>();
                        Dictionary<string, GenericAttributeDataWorkbench> newValues = gaClassConfigKeyVal.Value;
                        if (newValues != null)
                        {
                            foreach (KeyValuePair<string, GenericAttributeDataWorkbench> gaKeyValue in newValues)
                            {
                                gaValues.TryAdd(gaKeyValue.Key, gaKeyValue.Value);
                            }
                        }
                        retval.Add(key, gaValues);
                    }
                    else
                        retval.Add(key, gaClassConfigKeyVal.Value);
                }
                
            }
            return retval;
        }

        /// <summary>
        /// Names with no matching class are skipped; when several classes share an outer key, the
        /// first class in the list wins.
        /// </summary>
        public static Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> ReadClassConfiguration(AlfaModelSource ms, AlfaStrArray classNames)
        {
            Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> retval = new Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>>();
            if (classNames == null || classNames.Count == 0)
                return retval;
            foreach (string className in classNames)
            {
                AlfaClass aClass = ms.FindClassByName(className);
                if (aClass == null)
                    continue;
                Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> tmp = ReadClassConfiguration(ms, aClass);
                if (tmp == null)
                    continue;
                foreach (KeyValuePair<string, Dictionary<string, GenericAttributeDataWorkbench>> kvPair in tmp)
                {
                    if (!retval.ContainsKey(kvPair.Key))
                        retval.Add(kvPair.Key, kvPair.Value);
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns an empty result for a null class or for a stereotype the class lacks; an empty
        /// stereotype selects the plain class entry.
        /// </summary>
        public static Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> ReadClassConfiguration(AlfaModelSource ms, AlfaClass aClass, string stereotypeName)
        {
            Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> retval = new Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>>();
            if (aClass == null) return retval;
            if (!String.IsNullOrEmpty(stereotypeName) && aClass.Stereotypes.Find(stereotypeName) == null)
                return retval;
            lock (mutex)
            {
                DateTime lastUpdate = DateTime.MinValue;
                string fullClassStereotypeName = AlfaClass.ToFullClassName(aClass.Name, stereotypeName);
                bool bReset = false;
                // TryGetValue leaves lastUpdate at DateTime.MinValue for a missing key, so the
                // last test keeps such keys out of the age check.
                if (curCultureID == System.Threading.Thread.CurrentThread.CurrentCulture.LCID
                        && _allClassConfigLastUpdate != null
                        && _allClassConfigLastUpdate.TryGetValue(fullClassStereotypeName, out lastUpdate)
                    && lastUpdate != DateTime.MinValue)
                {
                        TimeSpan difference = DateTime.Now.Subtract(lastUpdate);
                        // Example: an entry loaded 61 minutes ago gives 3660 seconds, which is at
                        // least 3600, so bReset is set.
                        if (difference.TotalSeconds >= refreshTime * 60)
                            bReset = true;
                }
                    curCultureID = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
                    return GetGenericAttributesClassConfiguration(ms, aClass, stereotypeName, bReset);

            }
        }

        /// <summary>
        /// Expects the caller to hold mutex. When bReset is set, the key is removed first, so the
        /// missing-key branch loads fresh data through GenericAttributeManager and stamps it with
        /// DateTime.Now; otherwise the cached dictionary is returned.
        /// </summary>
        private static Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> GetGenericAttributesClassConfiguration(AlfaModelSource ms, AlfaClass aClass, string stereotypeName, bool bReset)
        {
            Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> aGenericAttributes = new Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>>();
            if (bReset)
                ResetNoLock(aClass, stereotypeName);
            string fullClassStereotypeName = aClass.Name;
            if (!String.IsNullOrEmpty(stereotypeName))
                fullClassStereotypeName += ":" + stereotypeName;
            if (_allClassConfigGenericAttributes == null || !_allClassConfigGenericAttributes.ContainsKey(fullClassStereotypeName))
            {
                GenericAttributeManager gaManager = new GenericAttributeManager(ms);
                aGenericAttributes = gaManager.GetGenericAttributes(aClass, stereotypeName);
                if (_allClassConfigGenericAttributes == null)
                    _allClassConfigGenericAttributes = new Dictionary<string, Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>>>();
                _allClassConfigGenericAttributes.Add(fullClassStereotypeName, aGenericAttributes);
                if (_allClassConfigLastUpdate == null)
                    _allClassConfigLastUpdate = new Dictionary<string, DateTime>();
                // Both dictionaries gain the key together here, just as ResetNoLock removes it
                // from both.
                _allClassConfigLastUpdate.Add(fullClassStereotypeName, DateTime.Now);
            }
            else
            {
                _allClassConfigGenericAttributes.TryGetValue(fullClassStereotypeName, out aGenericAttributes);
            }
            return aGenericAttributes;
        }

        #endregion
    }
    public class GenericAttributeDataWorkbench : GenericAttribute	{
          public string Stereotype { get; set; } = "";
        /// <summary>
        /// Copies each listed property from the source attribute; Stereotype is not taken from it
        /// and stays empty.
        /// </summary>
        public GenericAttributeDataWorkbench(GenericAttribute ga) : base() {
            this.Name = ga.Name;
            this.BaseAttrRef = ga.BaseAttrRef;
            this.ControlInfo = ga.ControlInfo;
            this.Group = ga.Group;
            this.IsMandatory = ga.IsMandatory;
            this.isReadOnly = ga.isReadOnly;
            this.NameTranslations = ga.NameTranslations;
            this.TechName = ga.TechName;
            this.Type = ga.Type;
            this.Value = ga.Value;
        }
        public GenericAttributeDataWorkbench() : base() { }
        public GenericAttributeDataWorkbench(string aName) : base(aName) { }
        public GenericAttributeDataWorkbench(string aName, AttributeType aType) : base(aName, aType) { }
    }
}
