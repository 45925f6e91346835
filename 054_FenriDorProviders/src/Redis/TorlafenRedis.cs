using QuanoLix;
using QuanoLix.Widgets;
using TorlafenCore;
using TorlafenCore.DataWorkbench;
using TorlafenCore.Events;
using TorlafenCore.ReferenceData;
using StackExchange.Redis.Extensions.Core.Abstractions;

namespace FenriDor.Providers.Redis
{
    /// <summary>
    /// Dictionary-shaped view over Redis: every entry lives in Redis under prefix + key as a JSON
    /// string. The inherited Dictionary storage is hidden by these members rather than overridden,
    /// so calls through a Dictionary or IDictionary reference reach the empty base dictionary
    /// instead of Redis.
    /// </summary>
    public class TorlafenRedisMMService<TValue> : Dictionary<string, TValue>
    {
        private readonly IRedisDatabase redisDatabase;
        private readonly object lockObject = new();
        /// <summary>
        /// Replaced by every constructor; this initial value only applies if a constructor stops
        /// assigning it.
        /// </summary>
        private readonly string prefixInRedis = "redis";

        public TorlafenRedisMMService(
            IRedisDatabase redisDatabaseConnection,
            string redisPrefix)
        {
            this.redisDatabase = redisDatabaseConnection;
            prefixInRedis = redisPrefix;
        }

        /// <summary>
        /// capacity is accepted but not used; it is not passed to the base dictionary either.
        /// </summary>
        public TorlafenRedisMMService(
            IRedisDatabase redisDatabaseConnection,
            string redisPrefix,
            int capacity)
        {
            this.redisDatabase = redisDatabaseConnection;
            prefixInRedis = redisPrefix;
        }

        /// <summary>
        /// Counts entries from the server info result whose key contains the prefix, not the stored
        /// keys themselves. Blocks on the async call while holding the lock.
        /// </summary>
        public int Count
        {
            get
            {
                lock (lockObject)
                {                    
                    // A null prefix becomes an empty string, which every key contains, so all info
                    // entries would be counted.
                    return redisDatabase.GetInfoAsync().GetAwaiter().GetResult()
                           .Where(f => f.Key.Contains(prefixInRedis ?? string.Empty,
                               StringComparison.InvariantCulture)).Select(v => v.Value).Count();
                }
            }
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// Writes the JSON form of value under prefix + key. Unlike Dictionary.Add, it does not
        /// throw on an existing key; the write result is discarded.
        /// </summary>
        public void Add(string key, TValue value)
        {
            lock (lockObject)
            {
                var s = JsonUtils.SerializeObject(value, false, true);
                // Blocking on the async call inside the lock serialises all Redis access through
                // this instance.
                redisDatabase.AddAsync<string>(prefixInRedis + key.ToString(), s).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// True when prefix + key exists in Redis. With the shared prefix in the storage class, a
        /// key stored by one service is also seen by every other.
        /// </summary>
        public bool ContainsKey(string key)
        {
            lock (lockObject)
            {
                var task = redisDatabase.ExistsAsync(prefixInRedis + key.ToString()).GetAwaiter();
                return task.GetResult();
            }
        }

        /// <summary>
        /// Returns the Redis result for deleting prefix + key; false when nothing was removed.
        /// </summary>
        public bool Remove(string key)
        {
            lock (lockObject)
            {
                var task = redisDatabase.RemoveAsync(prefixInRedis + key.ToString()).GetAwaiter();
                return task.GetResult();
            }
        }

        /// <summary>
        /// A missing key yields default. A stored value that deserialises to null also returns
        /// false, so it cannot be told apart from a missing one.
        /// </summary>
        public bool TryGetValue(string key, out TValue value)
        {
            lock (lockObject)
            {
                var s = redisDatabase.GetAsync<string>(prefixInRedis + key.ToString()).GetAwaiter().GetResult();

                value = s == null ? default : JsonUtils.DeserializeObject<TValue>(s, true);

                // For a value-type TValue, default is not null, so this returns true even for a
                // missing key.
                return value != null;
            }
        }

        /// <summary>
        /// Getter throws KeyNotFoundException when TryGetValue reports false. Setter replaces any
        /// existing entry.
        /// </summary>
        public TValue this[string key]
        {
            get
            {
                if (key == null)
                {
                    throw new ArgumentNullException(nameof(key));
                }

                // The lock is re-entrant, so the nested lock in TryGetValue does not deadlock.
                lock (lockObject)
                {
                    if (TryGetValue(key, out var v)) return v;

                    throw new KeyNotFoundException(key.ToString());
                }
            }
            set
            {
                // Remove and Add are two separate Redis calls; the lock only covers callers using
                // this same instance, so other clients can see the key missing in between.
                lock (lockObject)
                {
                    if (TryGetValue(key, out var _))
                    {
                        Remove(key);
                    }
                    // The old value is not removed first when it deserialised to null, but Add
                    // overwrites it anyway.
                    Add(key, value);
                }
                            
            }
        }
        
        /// <summary>
        /// Returns the matching info entry names, not the stored entry keys, and not stripped of
        /// the prefix.
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                lock (lockObject)
                {
                    return redisDatabase.GetInfoAsync().GetAwaiter().GetResult()
                        .Where(f => f.Key.Contains(prefixInRedis ?? string.Empty,
                            StringComparison.InvariantCulture)).Select(k => k.Key).ToList();
                }
            }
        }

        /// <summary>
        /// Deserialises the matching info values as TValue; these are server info values, not
        /// stored entries, so the conversion can fail or give unrelated objects.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                lock (lockObject)
                {                    
                    return redisDatabase.GetInfoAsync().GetAwaiter().GetResult()
                        .Where(f => f.Key.Contains(prefixInRedis ?? string.Empty,
                            StringComparison.InvariantCulture)).Select(v =>
                            JsonUtils.DeserializeObject<TValue>(v.Value, true)).ToList();
                }
            }
        }
    }

    /// <summary>
    /// One service per meta-model kind, all sharing the one Redis database. Every service gets the
    /// same META_MODEL_PREFIX, so the same key in two kinds addresses the same Redis entry, and
    /// Count, Keys and Values return the same set for every kind.
    /// </summary>
    public class TorlafenRedisMMStorage
    {
        /// <summary>
        /// Prefix put before each key; for example key "Customer" is stored as
        /// "MetaModel_Customer".
        /// </summary>
        public const string META_MODEL_PREFIX = "MetaModel_";
        public readonly TorlafenRedisMMService<TorlafenEnvOptions> EnvOptions;
        public readonly TorlafenRedisMMService<TorlafenMultiCultureManager> MultiCultureManager;
        public readonly TorlafenRedisMMService<TorlafenClassArray> ClassArray;
        public readonly TorlafenRedisMMService<TorlafenEnumArray> EnumArray;
        public readonly TorlafenRedisMMService<TorlafenPropertyGroupArray> PropertyGroupArray;
        public readonly TorlafenRedisMMService<TorlafenAppDefArray> ApplicationArray;
        public readonly TorlafenRedisMMService<TorlafenExplorerDefArray> ExplorerArray;
        public readonly TorlafenRedisMMService<TorlafenWorkSpaceDefArray> WorkSpaceArray;
        public readonly TorlafenRedisMMService<TorlafenViewDefArray> ViewArray;
        /// <summary>
        /// EditViewArray and CustomEditorArray share ViewArray's type and prefix, so all three read
        /// and write the same entries.
        /// </summary>
        public readonly TorlafenRedisMMService<TorlafenViewDefArray> EditViewArray;
        public readonly TorlafenRedisMMService<TorlafenViewDefArray> CustomEditorArray;
        public readonly TorlafenRedisMMService<TorlafenClassSettingsArray> ClassSettingsArray;
        public readonly TorlafenRedisMMService<TorlafenPresentationDefArray> PresentationArray;
        public readonly TorlafenRedisMMService<TorlafenStateMonitorDefArray> MonitorArray;
        public readonly TorlafenRedisMMService<TorlafenXmlObjectArray> XmlObjectArray;
        public readonly TorlafenRedisMMService<TorlafenBFunctionArray> BusinessFunctionArray;
        public readonly TorlafenRedisMMService<TorlafenObjectViewDefArray> ObjectViewArray;
        public readonly TorlafenRedisMMService<TorlafenTextTemplateArray> TextTemplateArray;
        public readonly TorlafenRedisMMService<TorlafenIconGroupDefArray> IconGroupArray;
        public readonly TorlafenRedisMMService<TorlafenWizardDefArray> WizardArray;
        public readonly TorlafenRedisMMService<TorlafenViewSchemeArray> ViewSchemeArray;
        public readonly TorlafenRedisMMService<TorlafenSolutionManagerDefArray> SolutionManagerArray;
        public readonly TorlafenRedisMMService<TorlafenSelectorDefArray> SelectorArray;
        public readonly TorlafenRedisMMService<DecisionTreeDefArray> DecisionTreeArray;
        public readonly TorlafenRedisMMService<VisualizationItemArray> VisualizationItemArray;
        public readonly TorlafenRedisMMService<TorlafenGuiSchemeArray> GuiSchemeArray;
        public readonly TorlafenRedisMMService<TorlafenWidgetArray> WidgetArray;
        public readonly TorlafenRedisMMService<TorlafenConditionDefArray> ConditionArray;
        public readonly TorlafenRedisMMService<TorlafenActionDefArray> ActionArray;
        public readonly TorlafenRedisMMService<TorlafenDiagramArray> DiagramArray;
        public readonly TorlafenRedisMMService<TorlafenDiagramDescriptionArray> DiagramDefinitionArray;
        public readonly TorlafenRedisMMService<TorlafenIconArray> IconArray;
        public readonly TorlafenRedisMMService<TorlafenReportArray> ReportArray;
        public readonly TorlafenRedisMMService<TorlafenReportFolderArray> ReportFolderArray;
        public readonly TorlafenRedisMMService<TorlafenPublicationDefArray> PublicationArray;
        public readonly TorlafenRedisMMService<TorlafenWorkflowTemplateArray> WorkflowArray;
        public readonly TorlafenRedisMMService<AEMF_EventTemplateArray> EventTemplateArray;
        public readonly TorlafenRedisMMService<TorlafenDbViewArray> DbViewArray;
        public readonly TorlafenRedisMMService<ADIF_SchemeArray> ADIF_SchemeArray;
        public readonly TorlafenRedisMMService<ReferenceDataObjectArray> ReferenceDataObjectArray;
        public readonly TorlafenRedisMMService<TorlafenVocabularyArray> VocabularyArray;
        public readonly TorlafenRedisMMService<TorlafenVocUpdateHistoryInfoArray> VocUpdateHistoryInfoArray;
        public readonly TorlafenRedisMMService<TorlafenDesignTemplateOriginals> DesignTemplateOriginals;
        public readonly TorlafenRedisMMService<DataWorkbenchDefArray> DataWorkbenchArray;
        
        /// <summary>
        /// Exposed so callers can reach Redis directly, outside the per-kind services.
        /// </summary>
        public readonly IRedisDatabase RedisDatabase;

        public TorlafenRedisMMStorage(IRedisDatabase redisDatabase)
        {
            RedisDatabase = redisDatabase;
            EnvOptions = new TorlafenRedisMMService<TorlafenEnvOptions>(redisDatabase, META_MODEL_PREFIX);
            MultiCultureManager = new TorlafenRedisMMService<TorlafenMultiCultureManager>(redisDatabase, META_MODEL_PREFIX);
            ClassArray = new TorlafenRedisMMService<TorlafenClassArray>(redisDatabase, META_MODEL_PREFIX);
            EnumArray = new TorlafenRedisMMService<TorlafenEnumArray>(redisDatabase, META_MODEL_PREFIX);
            PropertyGroupArray = new TorlafenRedisMMService<TorlafenPropertyGroupArray>(redisDatabase, META_MODEL_PREFIX);
            ApplicationArray = new TorlafenRedisMMService<TorlafenAppDefArray>(redisDatabase, META_MODEL_PREFIX);
            ExplorerArray = new TorlafenRedisMMService<TorlafenExplorerDefArray>(redisDatabase, META_MODEL_PREFIX);
            WorkSpaceArray = new TorlafenRedisMMService<TorlafenWorkSpaceDefArray>(redisDatabase, META_MODEL_PREFIX);
            ViewArray = new TorlafenRedisMMService<TorlafenViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            EditViewArray = new TorlafenRedisMMService<TorlafenViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            CustomEditorArray = new TorlafenRedisMMService<TorlafenViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            // Built in a different order from the field list; the order does not matter, since the
            // constructors only store their arguments.
            WidgetArray = new TorlafenRedisMMService<TorlafenWidgetArray>(redisDatabase, META_MODEL_PREFIX);
            ClassSettingsArray = new TorlafenRedisMMService<TorlafenClassSettingsArray>(redisDatabase, META_MODEL_PREFIX);
            PresentationArray = new TorlafenRedisMMService<TorlafenPresentationDefArray>(redisDatabase, META_MODEL_PREFIX);
            MonitorArray = new TorlafenRedisMMService<TorlafenStateMonitorDefArray>(redisDatabase, META_MODEL_PREFIX);
            XmlObjectArray = new TorlafenRedisMMService<TorlafenXmlObjectArray>(redisDatabase, META_MODEL_PREFIX);
            BusinessFunctionArray = new TorlafenRedisMMService<TorlafenBFunctionArray>(redisDatabase, META_MODEL_PREFIX);
            ObjectViewArray = new TorlafenRedisMMService<TorlafenObjectViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            TextTemplateArray = new TorlafenRedisMMService<TorlafenTextTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            IconGroupArray = new TorlafenRedisMMService<TorlafenIconGroupDefArray>(redisDatabase, META_MODEL_PREFIX);
            WizardArray = new TorlafenRedisMMService<TorlafenWizardDefArray>(redisDatabase, META_MODEL_PREFIX);
            ViewSchemeArray = new TorlafenRedisMMService<TorlafenViewSchemeArray>(redisDatabase, META_MODEL_PREFIX);
            SolutionManagerArray = new TorlafenRedisMMService<TorlafenSolutionManagerDefArray>(redisDatabase, META_MODEL_PREFIX);
            SelectorArray = new TorlafenRedisMMService<TorlafenSelectorDefArray>(redisDatabase, META_MODEL_PREFIX);
            DecisionTreeArray = new TorlafenRedisMMService<DecisionTreeDefArray>(redisDatabase, META_MODEL_PREFIX);
            VisualizationItemArray = new TorlafenRedisMMService<VisualizationItemArray>(redisDatabase, META_MODEL_PREFIX);
            GuiSchemeArray = new TorlafenRedisMMService<TorlafenGuiSchemeArray>(redisDatabase, META_MODEL_PREFIX);
            ConditionArray = new TorlafenRedisMMService<TorlafenConditionDefArray>(redisDatabase, META_MODEL_PREFIX);
            ActionArray = new TorlafenRedisMMService<TorlafenActionDefArray>(redisDatabase, META_MODEL_PREFIX);
            DiagramArray = new TorlafenRedisMMService<TorlafenDiagramArray>(redisDatabase, META_MODEL_PREFIX);
            DiagramDefinitionArray = new TorlafenRedisMMService<TorlafenDiagramDescriptionArray>(redisDatabase, META_MODEL_PREFIX);
            IconArray = new TorlafenRedisMMService<TorlafenIconArray>(redisDatabase, META_MODEL_PREFIX);
            ReportArray = new TorlafenRedisMMService<TorlafenReportArray>(redisDatabase, META_MODEL_PREFIX);
            ReportFolderArray = new TorlafenRedisMMService<TorlafenReportFolderArray>(redisDatabase, META_MODEL_PREFIX);
            PublicationArray = new TorlafenRedisMMService<TorlafenPublicationDefArray>(redisDatabase, META_MODEL_PREFIX);
            WorkflowArray = new TorlafenRedisMMService<TorlafenWorkflowTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            EventTemplateArray = new TorlafenRedisMMService<AEMF_EventTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            DbViewArray = new TorlafenRedisMMService<TorlafenDbViewArray>(redisDatabase, META_MODEL_PREFIX);
            ADIF_SchemeArray = new TorlafenRedisMMService<ADIF_SchemeArray>(redisDatabase, META_MODEL_PREFIX);
            ReferenceDataObjectArray = new TorlafenRedisMMService<ReferenceDataObjectArray>(redisDatabase, META_MODEL_PREFIX);
            VocabularyArray = new TorlafenRedisMMService<TorlafenVocabularyArray>(redisDatabase, META_MODEL_PREFIX);
            VocUpdateHistoryInfoArray = new TorlafenRedisMMService<TorlafenVocUpdateHistoryInfoArray>(redisDatabase, META_MODEL_PREFIX);
            DesignTemplateOriginals = new TorlafenRedisMMService<TorlafenDesignTemplateOriginals>(redisDatabase, META_MODEL_PREFIX);
            DataWorkbenchArray = new TorlafenRedisMMService<DataWorkbenchDefArray>(redisDatabase, META_MODEL_PREFIX);
        }
    }
}
