/*
 * Gives Redis-backed, dictionary-shaped access to meta-model collections. AlfaRedisMMService adds
 * a prefix to every key and stores values as JSON strings made by JsonUtils. Each member blocks on
 * its asynchronous IRedisDatabase call inside a per-instance lock, so every member is synchronous.
 * AlfaRedisMMStorage builds one such service per meta-model collection, all on the same database
 * with the same prefix, so every collection lives in one shared key space. Callers pick a
 * collection by field and an entry by key, and the indexer works through TryGetValue, Remove and
 * Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.Events;
using AlfaCore.ReferenceData;
using StackExchange.Redis.Extensions.Core.Abstractions;

namespace FenriDor.Providers.Redis
{
    /// <summary>
    /// Derives from Dictionary but declares its own members with the same names. These hide the
    /// inherited members rather than override them, so only calls made through a reference of this
    /// type reach Redis. Calls made through Dictionary or IDictionary use the inherited in-memory
    /// storage, which nothing here fills.
    /// </summary>
    public class AlfaRedisMMService<TValue> : Dictionary<string, TValue>
    {
        /// <summary>
        /// Supplied by the caller and used for every read and write; nothing here opens or disposes
        /// it.
        /// </summary>
        private readonly IRedisDatabase redisDatabase;
        /// <summary>
        /// One lock per instance, so it orders calls on one service only, not across the services
        /// of AlfaRedisMMStorage or other clients using the same Redis keys. Monitor locks are
        /// re-entrant, which lets the indexer call TryGetValue, Remove and Add while it already
        /// holds this lock.
        /// </summary>
        private readonly object lockObject = new();
        /// <summary>
        /// Put in front of each caller key to form the Redis key: prefix MetaModel_ and key Cls1
        /// give the Redis key MetaModel_Cls1.
        /// </summary>
        private readonly string prefixInRedis = "redis";

        /// <summary>
        /// Stores the connection and prefix without checking them; a null prefix concatenates as an
        /// empty string in the per-key members.
        /// </summary>
        public AlfaRedisMMService(
            IRedisDatabase redisDatabaseConnection,
            string redisPrefix)
        {
            this.redisDatabase = redisDatabaseConnection;
            prefixInRedis = redisPrefix;
        }

        public AlfaRedisMMService(
            IRedisDatabase redisDatabaseConnection,
            string redisPrefix,
            int capacity)
        {
            this.redisDatabase = redisDatabaseConnection;
            prefixInRedis = redisPrefix;
        }

        /// <summary>
        /// Counts the stored keys that start with the prefix. Blocks on the async call while
        /// holding the lock.
        /// </summary>
        public int Count
        {
            get
            {
                // SearchKeysAsync returns every matching key, so the cost grows with the number of
                // keys under the prefix. Keys written by other services that share the prefix are
                // counted too.
                lock (lockObject)
                {                    
                    // A null prefix becomes an empty string, which matches every key, so all keys
                    // would be counted.
                    return redisDatabase.SearchKeysAsync((prefixInRedis ?? string.Empty) + "*")
                           .GetAwaiter().GetResult().Count();
                }
            }
        }

        /// <summary>
        /// Fixed at false; every write member goes straight to Redis.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Serializes the value with JsonUtils, then stores that text under prefix plus key, where
        /// the library's own serializer encodes the string again; TryGetValue undoes the two steps
        /// in reverse order. The bool returned by AddAsync is dropped, and a null key throws from
        /// key.ToString() before Redis is reached.
        /// </summary>
        public void Add(string key, TValue value)
        {
            lock (lockObject)
            {
                var s = JsonUtils.SerializeObject(value, false, true);
                redisDatabase.AddAsync<string>(prefixInRedis + key.ToString(), s).GetAwaiter().GetResult();
            }
        }

        public bool ContainsKey(string key)
        {
            lock (lockObject)
            {
                // ExistsAsync checks only that the Redis key exists, so an entry whose JSON
                // deserializes to null counts as present here while TryGetValue reports false.
                var task = redisDatabase.ExistsAsync(prefixInRedis + key.ToString()).GetAwaiter();
                return task.GetResult();
            }
        }

        public bool Remove(string key)
        {
            lock (lockObject)
            {
                // Returns the library's result for the delete, which is false when no key existed
                // under prefix plus key.
                var task = redisDatabase.RemoveAsync(prefixInRedis + key.ToString()).GetAwaiter();
                return task.GetResult();
            }
        }

        public bool TryGetValue(string key, out TValue value)
        {
            lock (lockObject)
            {
                // A missing key comes back as null, which skips deserialization and yields
                // default.
                var s = redisDatabase.GetAsync<string>(prefixInRedis + key.ToString()).GetAwaiter().GetResult();

                value = s == null ? default : JsonUtils.DeserializeObject<TValue>(s, true);

                // Success means a non-null value, so for a reference-type TValue both a missing
                // key and stored JSON that deserializes to null give false.
                return value != null;
            }
        }

        public TValue this[string key]
        {
            get
            {
                // Checked before the lock, so a null key fails with ArgumentNullException rather
                // than a NullReferenceException from key.ToString() inside TryGetValue.
                if (key == null)
                {
                    throw new ArgumentNullException(nameof(key));
                }

                lock (lockObject)
                {
                    if (TryGetValue(key, out var v)) return v;

                    throw new KeyNotFoundException(key.ToString());
                }
            }
            set
            {
                lock (lockObject)
                {
                    // Remove and Add are two separate Redis calls, so another client can briefly
                    // see the key missing; the lock only keeps other callers of this instance from
                    // interleaving.
                    if (TryGetValue(key, out var _))
                    {
                        Remove(key);
                    }
                    Add(key, value);
                }
                            
            }
        }
        
        /// <summary>
        /// Returns the stored entry keys, stripped of the prefix.
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                lock (lockObject)
                {
                    // Substring drops exactly the prefix length from each key found, so
                    // MetaModel_Cls1 becomes Cls1. Every service in AlfaRedisMMStorage shares one
                    // prefix, so this list also holds keys written through the other services.
                    return redisDatabase.SearchKeysAsync((prefixInRedis ?? string.Empty) + "*")
                        .GetAwaiter().GetResult()
                        .Select(k => k.Substring((prefixInRedis ?? string.Empty).Length)).ToList();
                }
            }
        }

        /// <summary>
        /// Deserialises the stored values under the prefix as TValue.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                lock (lockObject)
                {                    
                    // After the search, fetches each key found with its own GetAsync round trip.
                    // Keys deleted in between return null and are filtered out. Each remaining
                    // string is deserialized as this instance's TValue, including strings written
                    // by services for other types.
                    return redisDatabase.SearchKeysAsync((prefixInRedis ?? string.Empty) + "*")
                        .GetAwaiter().GetResult()
                        .Select(k => redisDatabase.GetAsync<string>(k).GetAwaiter().GetResult())
                        .Where(s => s != null).Select(s =>
                            JsonUtils.DeserializeObject<TValue>(s, true)).ToList();
                }
            }
        }
    }

    /// <summary>
    /// Holds one Redis-backed service per meta-model collection, all sharing the connection and
    /// META_MODEL_PREFIX. Their entries sit side by side in a single key space, and only the keys
    /// callers choose keep them apart.
    /// </summary>
    public class AlfaRedisMMStorage
    {
        /// <summary>
        /// The prefix given to every service below, so Count, Keys and Values of any one service
        /// search MetaModel_* and see entries from all of them.
        /// </summary>
        public const string META_MODEL_PREFIX = "MetaModel_";
        public readonly AlfaRedisMMService<AlfaEnvOptions> EnvOptions;
        public readonly AlfaRedisMMService<AlfaMultiCultureManager> MultiCultureManager;
        public readonly AlfaRedisMMService<AlfaClassArray> ClassArray;
        public readonly AlfaRedisMMService<AlfaEnumArray> EnumArray;
        public readonly AlfaRedisMMService<AlfaPropertyGroupArray> PropertyGroupArray;
        public readonly AlfaRedisMMService<AlfaAppDefArray> ApplicationArray;
        public readonly AlfaRedisMMService<AlfaExplorerDefArray> ExplorerArray;
        public readonly AlfaRedisMMService<AlfaWorkSpaceDefArray> WorkSpaceArray;
        public readonly AlfaRedisMMService<AlfaViewDefArray> ViewArray;
        /// <summary>
        /// ViewArray, EditViewArray and CustomEditorArray share the element type AlfaViewDefArray
        /// as well as the prefix. A given key therefore reads and writes the same Redis entry
        /// through any of the three.
        /// </summary>
        public readonly AlfaRedisMMService<AlfaViewDefArray> EditViewArray;
        public readonly AlfaRedisMMService<AlfaViewDefArray> CustomEditorArray;
        public readonly AlfaRedisMMService<AlfaClassSettingsArray> ClassSettingsArray;
        public readonly AlfaRedisMMService<AlfaPresentationDefArray> PresentationArray;
        public readonly AlfaRedisMMService<AlfaStateMonitorDefArray> MonitorArray;
        public readonly AlfaRedisMMService<AlfaXmlObjectArray> XmlObjectArray;
        public readonly AlfaRedisMMService<AlfaBFunctionArray> BusinessFunctionArray;
        public readonly AlfaRedisMMService<AlfaObjectViewDefArray> ObjectViewArray;
        public readonly AlfaRedisMMService<AlfaTextTemplateArray> TextTemplateArray;
        public readonly AlfaRedisMMService<AlfaIconGroupDefArray> IconGroupArray;
        public readonly AlfaRedisMMService<AlfaWizardDefArray> WizardArray;
        public readonly AlfaRedisMMService<AlfaViewSchemeArray> ViewSchemeArray;
        public readonly AlfaRedisMMService<AlfaSolutionManagerDefArray> SolutionManagerArray;
        public readonly AlfaRedisMMService<AlfaSelectorDefArray> SelectorArray;
        public readonly AlfaRedisMMService<DecisionTreeDefArray> DecisionTreeArray;
        public readonly AlfaRedisMMService<VisualizationItemArray> VisualizationItemArray;
        public readonly AlfaRedisMMService<AlfaGuiSchemeArray> GuiSchemeArray;
        public readonly AlfaRedisMMService<AlfaWidgetArray> WidgetArray;
        public readonly AlfaRedisMMService<AlfaConditionDefArray> ConditionArray;
        public readonly AlfaRedisMMService<AlfaActionDefArray> ActionArray;
        public readonly AlfaRedisMMService<AlfaDiagramArray> DiagramArray;
        public readonly AlfaRedisMMService<AlfaDiagramDescriptionArray> DiagramDefinitionArray;
        public readonly AlfaRedisMMService<AlfaIconArray> IconArray;
        public readonly AlfaRedisMMService<AlfaReportArray> ReportArray;
        public readonly AlfaRedisMMService<AlfaReportFolderArray> ReportFolderArray;
        public readonly AlfaRedisMMService<AlfaPublicationDefArray> PublicationArray;
        public readonly AlfaRedisMMService<AlfaWorkflowTemplateArray> WorkflowArray;
        public readonly AlfaRedisMMService<AEMF_EventTemplateArray> EventTemplateArray;
        public readonly AlfaRedisMMService<AlfaDbViewArray> DbViewArray;
        public readonly AlfaRedisMMService<ADIF_SchemeArray> ADIF_SchemeArray;
        public readonly AlfaRedisMMService<ReferenceDataObjectArray> ReferenceDataObjectArray;
        public readonly AlfaRedisMMService<AlfaVocabularyArray> VocabularyArray;
        public readonly AlfaRedisMMService<AlfaVocUpdateHistoryInfoArray> VocUpdateHistoryInfoArray;
        public readonly AlfaRedisMMService<AlfaDesignTemplateOriginals> DesignTemplateOriginals;
        public readonly AlfaRedisMMService<DataWorkbenchDefArray> DataWorkbenchArray;
        
        /// <summary>
        /// Kept for callers that need direct access to the same database the services use.
        /// </summary>
        public readonly IRedisDatabase RedisDatabase;

        /// <summary>
        /// Builds each field once with the same database and prefix. A service field added above
        /// also needs its own line here, because a readonly field can only be assigned in an
        /// initializer or constructor; without one it stays null.
        /// </summary>
        public AlfaRedisMMStorage(IRedisDatabase redisDatabase)
        {
            RedisDatabase = redisDatabase;
            EnvOptions = new AlfaRedisMMService<AlfaEnvOptions>(redisDatabase, META_MODEL_PREFIX);
            MultiCultureManager = new AlfaRedisMMService<AlfaMultiCultureManager>(redisDatabase, META_MODEL_PREFIX);
            ClassArray = new AlfaRedisMMService<AlfaClassArray>(redisDatabase, META_MODEL_PREFIX);
            EnumArray = new AlfaRedisMMService<AlfaEnumArray>(redisDatabase, META_MODEL_PREFIX);
            PropertyGroupArray = new AlfaRedisMMService<AlfaPropertyGroupArray>(redisDatabase, META_MODEL_PREFIX);
            ApplicationArray = new AlfaRedisMMService<AlfaAppDefArray>(redisDatabase, META_MODEL_PREFIX);
            ExplorerArray = new AlfaRedisMMService<AlfaExplorerDefArray>(redisDatabase, META_MODEL_PREFIX);
            WorkSpaceArray = new AlfaRedisMMService<AlfaWorkSpaceDefArray>(redisDatabase, META_MODEL_PREFIX);
            ViewArray = new AlfaRedisMMService<AlfaViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            EditViewArray = new AlfaRedisMMService<AlfaViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            CustomEditorArray = new AlfaRedisMMService<AlfaViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            WidgetArray = new AlfaRedisMMService<AlfaWidgetArray>(redisDatabase, META_MODEL_PREFIX);
            ClassSettingsArray = new AlfaRedisMMService<AlfaClassSettingsArray>(redisDatabase, META_MODEL_PREFIX);
            PresentationArray = new AlfaRedisMMService<AlfaPresentationDefArray>(redisDatabase, META_MODEL_PREFIX);
            MonitorArray = new AlfaRedisMMService<AlfaStateMonitorDefArray>(redisDatabase, META_MODEL_PREFIX);
            XmlObjectArray = new AlfaRedisMMService<AlfaXmlObjectArray>(redisDatabase, META_MODEL_PREFIX);
            BusinessFunctionArray = new AlfaRedisMMService<AlfaBFunctionArray>(redisDatabase, META_MODEL_PREFIX);
            ObjectViewArray = new AlfaRedisMMService<AlfaObjectViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            TextTemplateArray = new AlfaRedisMMService<AlfaTextTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            IconGroupArray = new AlfaRedisMMService<AlfaIconGroupDefArray>(redisDatabase, META_MODEL_PREFIX);
            WizardArray = new AlfaRedisMMService<AlfaWizardDefArray>(redisDatabase, META_MODEL_PREFIX);
            ViewSchemeArray = new AlfaRedisMMService<AlfaViewSchemeArray>(redisDatabase, META_MODEL_PREFIX);
            SolutionManagerArray = new AlfaRedisMMService<AlfaSolutionManagerDefArray>(redisDatabase, META_MODEL_PREFIX);
            SelectorArray = new AlfaRedisMMService<AlfaSelectorDefArray>(redisDatabase, META_MODEL_PREFIX);
            DecisionTreeArray = new AlfaRedisMMService<DecisionTreeDefArray>(redisDatabase, META_MODEL_PREFIX);
            VisualizationItemArray = new AlfaRedisMMService<VisualizationItemArray>(redisDatabase, META_MODEL_PREFIX);
            GuiSchemeArray = new AlfaRedisMMService<AlfaGuiSchemeArray>(redisDatabase, META_MODEL_PREFIX);
            ConditionArray = new AlfaRedisMMService<AlfaConditionDefArray>(redisDatabase, META_MODEL_PREFIX);
            ActionArray = new AlfaRedisMMService<AlfaActionDefArray>(redisDatabase, META_MODEL_PREFIX);
            DiagramArray = new AlfaRedisMMService<AlfaDiagramArray>(redisDatabase, META_MODEL_PREFIX);
            DiagramDefinitionArray = new AlfaRedisMMService<AlfaDiagramDescriptionArray>(redisDatabase, META_MODEL_PREFIX);
            IconArray = new AlfaRedisMMService<AlfaIconArray>(redisDatabase, META_MODEL_PREFIX);
            ReportArray = new AlfaRedisMMService<AlfaReportArray>(redisDatabase, META_MODEL_PREFIX);
            ReportFolderArray = new AlfaRedisMMService<AlfaReportFolderArray>(redisDatabase, META_MODEL_PREFIX);
            PublicationArray = new AlfaRedisMMService<AlfaPublicationDefArray>(redisDatabase, META_MODEL_PREFIX);
            WorkflowArray = new AlfaRedisMMService<AlfaWorkflowTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            EventTemplateArray = new AlfaRedisMMService<AEMF_EventTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            DbViewArray = new AlfaRedisMMService<AlfaDbViewArray>(redisDatabase, META_MODEL_PREFIX);
            ADIF_SchemeArray = new AlfaRedisMMService<ADIF_SchemeArray>(redisDatabase, META_MODEL_PREFIX);
            ReferenceDataObjectArray = new AlfaRedisMMService<ReferenceDataObjectArray>(redisDatabase, META_MODEL_PREFIX);
            VocabularyArray = new AlfaRedisMMService<AlfaVocabularyArray>(redisDatabase, META_MODEL_PREFIX);
            VocUpdateHistoryInfoArray = new AlfaRedisMMService<AlfaVocUpdateHistoryInfoArray>(redisDatabase, META_MODEL_PREFIX);
            DesignTemplateOriginals = new AlfaRedisMMService<AlfaDesignTemplateOriginals>(redisDatabase, META_MODEL_PREFIX);
            DataWorkbenchArray = new AlfaRedisMMService<DataWorkbenchDefArray>(redisDatabase, META_MODEL_PREFIX);
        }
    }
}
