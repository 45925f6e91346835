/*
 * Works out which access rights the current user has on model instances, and caches the answers.
 * Init loads the rights manager definition from a view XML object, resolves master users and
 * groups, loads the local rules, and has ReadBasicInformation evaluate the global rules for the
 * current person. GetInstanceRights and its bulk overload follow a fixed precedence chain, and
 * release status can then strip Edit and Delete. An async-local InvocationData holds preloaded
 * instances and edit-lock flags for one outer call. Each resolved answer goes into the short-term
 * cache.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using QuanoLix;
using static QuanoLix.Utilities.StringExtensions;
using AlfaCore.LocalRightsRulesConverter;
using AlfaCore.ModelSource;
using AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore.RightsManagement;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace AlfaCore
{
    /// <summary>
    /// Holds per-user rights state built from one model source. Nothing is usable until Init has
    /// run, because the definition, the person reference, the groups and the rule tables are all
    /// filled there or in methods that Init calls.
    /// </summary>
    public class AlfaRightsManager : AlfaCodeHandler, IDisposable, IRightsValidatorService
    {
        /// <summary>
        /// Model class whose rows store one prepared local rule each, as serialized
        /// AlfaLocalRightsRuleExecutionInfo. When this class is absent, the converted-rules batch
        /// mode stays off.
        /// </summary>
        private const string LOCAL_RULES_INFO_CLASS_NAME = "ALFA_MM_RIGHTSLOCALRULES_INFO";
        /// <summary>
        /// Property of the rules info class that holds the JSON of one
        /// AlfaLocalRightsRuleExecutionInfo.
        /// </summary>
        private const string LOCAL_RULE_CONTENT_PROPERTY_NAME = "Content";
        /// <summary>
        /// Property of the rules info class that holds the 1-based position of the rule, counted in
        /// the order GetLocalRulesFromRulesManagerDef yields the rules.
        /// </summary>
        private const string LOCAL_RULE_ORDINAL_NUMBER_PROPERTY_NAME = "OrdinalNumber";
        /// <summary>
        /// Prefix for the names of the generated database functions. Rule number 3 gets the name
        /// RIGHTSRULEUDF_3.
        /// </summary>
        private const string UDF_PREFIX = "RIGHTSRULEUDF_";

        /// <summary>
        /// Name of the view XML object that stores the rights manager definition. Both reading and
        /// writing use it.
        /// </summary>
        private const string RIGHTS_MANAGER_DEF_NAME = "RightsManager";
        /// <summary>
        /// Method type of an optional handler that returns a Hashtable of reference to AccessRights
        /// for a whole array of instances at once.
        /// </summary>
        private const string GET_MULTIOBJ_RIGHTS_METHOD_TYPE_NAME = "OnGetMultipleObjectsRights";
        /// <summary>
        /// Method type of the per-instance handler used when local rules give no answer.
        /// </summary>
        private const string GET_SIGNLEOBJ_RIGHTS_METHOD_TYPE_NAME = "OnGetObjectRights";

        /// <summary>
        /// Model source that every query, instance lookup and manager call goes through. Dispose
        /// sets it to null.
        /// </summary>
        private AlfaModelSource ms;
        /// <summary>
        /// Current rights manager definition. ReadManagerDefinitionXml replaces it whenever it
        /// finds an AlfaRightsManager element.
        /// </summary>
        private AlfaRightsManagerDef managerDef = new AlfaRightsManagerDef();
        /// <summary>
        /// Reference of the current user's person, set by ReadBasicInformation. It stays empty
        /// until then, and Clear resets it.
        /// </summary>
        private AlfaReference personRef = AlfaReference.Empty;

        /// <summary>
        /// Time of the last complete ReadBasicInformation. MinValue means never, which forces a
        /// reload on the next call.
        /// </summary>
        private DateTime lastUpdate = DateTime.MinValue;

        // объекты, для которых доступ уже определен в рамках текущей транзакции
        private Hashtable shortTermHash = new Hashtable();
        // объекты, для которых доступ уже определен в рамках текущего пользователя
        private Hashtable longTermHash = new Hashtable();
        /// <summary>
        /// Maps an instance reference to the rights granted by global rules. When several rules hit
        /// the same instance, their rights are ORed together.
        /// </summary>
        private Hashtable globalRulesHash = new Hashtable();
        /// <summary>
        /// Maps a rule's full class name to the last global rule that was executed for it.
        /// </summary>
        private Hashtable globalRuleClasses = new Hashtable();
        /// <summary>
        /// Local rules keyed by class name or by class-and-stereotype name. Each key holds the list
        /// of execution infos for that key.
        /// </summary>
        private LocalRightsRuleDictionary localRulesHash = new LocalRightsRuleDictionary();

        /// <summary>
        /// Person's direct user groups, read from the person's UserGroups property. Both master
        /// checks and default object rights compare against this list.
        /// </summary>
        private AlfaRefArray userGroups = new AlfaRefArray();
        /// <summary>
        /// Instances that get Master rights (release status still applies). This class only clears
        /// it; the list is exposed through AllowedObjects.
        /// </summary>
        private AlfaRefArray allowedObjects = new AlfaRefArray();

        /// <summary>
        /// Rule errors collected while rules are evaluated. They are exposed through Errros and
        /// cleared on each basic-information reload.
        /// </summary>
        private AlfaStrArray errors = new AlfaStrArray();
        private AlfaPersonProxyManager personProxyManager;
        /// <summary>
        /// Deputy proxies of the current person. ReadBasicInformation replaces the whole array on
        /// every reload.
        /// </summary>
        private AlfaPersonProxyArray proxies = new AlfaPersonProxyArray();
        /// <summary>
        /// Person references whose USER_NAME is listed in the definition's MasterUsers. Each of
        /// them gets Master rights on every instance.
        /// </summary>
        private AlfaRefArray masterUsers = new AlfaRefArray();
        /// <summary>
        /// User group references whose Name is listed in MasterUserGroups.
        /// </summary>
        private AlfaRefArray masterUserGroups = new AlfaRefArray();
        /// <summary>
        /// Lets only one thread at a time reload basic information. Combined with the second
        /// upToDate check, concurrent callers do not reload twice.
        /// </summary>
        private readonly SemaphoreSlim _basicDataUpdateSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only stores the model source and creates the proxy manager. Init must be called before
        /// any rights query.
        /// </summary>
        public AlfaRightsManager(AlfaModelSource aMS)
        {
            this.ms = aMS;
            this.personProxyManager = new AlfaPersonProxyManager(ms);
        }

        public AlfaRightsManagerDef ManagerDef
        {
            get { return managerDef; }
        }

        public AlfaReference PersonRef
        {
            get { return personRef; }
        }

        public AlfaRefArray AllowedObjects
        {
            get { return allowedObjects; }
        }

        public AlfaPersonProxyManager PersonProxyManager
        {
            get { return personProxyManager; }
        }

        /// <summary>
        /// Mirrors the definition flag. When it is set, instance mandates are checked against the
        /// user's mandate mask during rights resolution.
        /// </summary>
        public bool MandateMode
        {
            get { return managerDef.MandateMode; }
        }

        public AlfaPersonProxyArray Proxies
        {
            get { return proxies; }
        }

        /// <summary>
        /// Full (re)initialisation. The order of steps matters: Clear wipes every cache,
        /// ReadManagerDef loads the definition plus master references and local rules, and only
        /// then are the person data and global rules read. Because ReadManagerDef runs before the
        /// batch flags are assigned below, the local rules loaded in it use the flag values already
        /// held by this object; on a new object those flags are false.
        /// </summary>
        public void Init()
        {
            Clear();
            ReadManagerDef();
            // Master users and server mode never use LDAP, whatever the definition says.
            if ((ms.User != null && ms.User.IsMaster) || AlfaRunTimeEnv.AlfaMode == AlfaMode.Server)
                managerDef.LDAP = false;
            ReadBasicInformation();
            if (ms.ServiceProvider != null)
            {
                // Both batch modes depend on whether the rules info class exists in the model.
                this._isConvertedRulesInfoClassDefined = (ms.FindClassByName(LOCAL_RULES_INFO_CLASS_NAME) != null);

                // GetRequiredService throws when the options are not registered. A null anywhere
                // further down the chain leaves the batch flags untouched.
                var localRightsRulesBatchExecutionMode = ms.ServiceProvider?.GetRequiredService<IOptions<BriritorRuntimeOptions>>()?.Value?.ExperimentalFeatures?.LocalRightsRulesBatchExecution;

                if (localRightsRulesBatchExecutionMode.HasValue)
                {
                    // Full mode needs the rules info class as well, because it reads the prepared
                    // rules from there. Simple mode only needs the setting itself.
                    this._isBatchExecutionOfConvertedLocalRulesEnabled = (localRightsRulesBatchExecutionMode == BriritorRuntimeOptionsExperimentalFeatures.LocalRightsRulesBatchExecutionMode.Full) && this._isConvertedRulesInfoClassDefined;
                    this._isBatchExecutionOfSimpleLocalRulesEnabled = (localRightsRulesBatchExecutionMode == BriritorRuntimeOptionsExperimentalFeatures.LocalRightsRulesBatchExecutionMode.Simple);
                }
                
                if (_isConvertedRulesInfoClassDefined)
                {
                    // Saving view definitions regenerates the prepared batch rules. Dispose
                    // removes this subscription again.
                    if (ms.ExpandManager != null && ms.ViewManager != null)
                    {
                        ms.ViewManager.OnSavedIntoDatabase += new EventHandler<EventArgs>(this.OnSavedIntoDatabaseViewDefinitions);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the stored XML and replaces managerDef from the first-level AlfaRightsManager
        /// element. If there are several such elements, the last one wins. When the view object is
        /// missing or its XML is empty, managerDef is left as it was. Parse errors are only logged
        /// at debug level, so a partly read definition can remain in place.
        /// </summary>
        private void ReadManagerDefinitionXml()
        {
            AlfaXmlObject viewDef = ms.ViewManager.GetXmlObjectDef(RIGHTS_MANAGER_DEF_NAME);
            if (viewDef == null)
                return;
            string xmlObject = viewDef.XmlDef;
            if (xmlObject.IsEmptyOrNull())
                return;
            MemoryStream memstr = null;
            try
            {
                memstr = new MemoryStream();
                // The string is written into a memory stream, and the stream is rewound, because
                // XmlTextReader is built here over a Stream.
                StreamWriter writer = new StreamWriter(memstr);
                writer.Write(xmlObject);
                writer.Flush();
                memstr.Position = 0;
                System.Xml.XmlTextReader rdr = new System.Xml.XmlTextReader(memstr);
                // Without a resolver, the reader resolves no external DTDs or entities.
                rdr.XmlResolver = null;
                while (rdr.Read())
                {
                    switch (rdr.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            // managerDef.ReadXml consumes the element's content itself. Every
                            // other node type is ignored.
                            if (rdr.Name == "AlfaRightsManager")
                            {
                                managerDef = new AlfaRightsManagerDef();
                                managerDef.ReadXml(rdr);
                            }
                            break;
                        case System.Xml.XmlNodeType.Text:
                            break;
                        case System.Xml.XmlNodeType.CDATA:
                            break;
                        case System.Xml.XmlNodeType.EntityReference:
                            break;
                        case System.Xml.XmlNodeType.Entity:
                            break;
                        case System.Xml.XmlNodeType.ProcessingInstruction:
                            break;
                        case System.Xml.XmlNodeType.Comment:
                            break;
                        case System.Xml.XmlNodeType.Document:
                            break;
                        case System.Xml.XmlNodeType.DocumentType:
                            break;
                        case System.Xml.XmlNodeType.DocumentFragment:
                            break;
                        case System.Xml.XmlNodeType.Notation:
                            break;
                        case System.Xml.XmlNodeType.Whitespace:
                            break;
                        case System.Xml.XmlNodeType.SignificantWhitespace:
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            break;
                        case System.Xml.XmlNodeType.EndEntity:
                            break;
                        case System.Xml.XmlNodeType.XmlDeclaration:
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception anExc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, anExc.Message, anExc);
            }
            finally
            {
                if (memstr != null)
                    memstr.Close();
            }
        }

        /// <summary>
        /// Loads the definition, binds the code executor to the assembly and class the definition
        /// names, and then rebuilds the data derived from the definition. Master references and
        /// local rules depend on managerDef, so they must come after it.
        /// </summary>
        public void ReadManagerDef()
        {
            ReadManagerDefinitionXml();
            if (managerDef == null)
                managerDef = new AlfaRightsManagerDef();
            this.assemblyName = managerDef.AssemblyName;
            this.assemblyClass = managerDef.AssemblyClass;
            // Sets up CodeExecutor from the assembly name and class assigned just above. The
            // handler calls CreatePerson, GetRightsByCode and GetRightsBySolutionHandler check
            // CodeExecutor for null before they use it.
            InitCodeExecutor(ms.AssemblyManager);

            ReadMasterReferences();
            GetLocalRules();
        }

        /// <summary>
        /// Serializes managerDef as UTF-8 and saves it into the existing RightsManager view object.
        /// If that object does not exist, nothing is written or created. Errors are only logged.
        /// </summary>
        public void WriteManagerDef()
        {
            MemoryStream memstr = new MemoryStream();
            try
            {
                AlfaXmlWriter writer = new AlfaXmlWriter(memstr, System.Text.Encoding.UTF8);
                managerDef.WriteXml(writer);
                writer.Flush();
                AlfaXmlObject viewDef = ms.ViewManager.GetXmlObjectDef("RightsManager");
                if (viewDef == null)
                    return;
                memstr.Position = 0;
                string xmlStr = new StreamReader(memstr).ReadToEnd();
                // Writes line breaks that the writer emitted as character references back as
                // literal CRLF.
                xmlStr = xmlStr.Replace("&#xD;&#xA;", "\r\n");
                viewDef.XmlDef = xmlStr;
                ms.ViewManager.ChangeObject(viewDef);
            }
            catch (Exception anExc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, anExc.Message, anExc);
            }
            finally
            {
                if (memstr != null)
                    memstr.Close();
            }
        }
        
        /// <summary>
        /// Rebuilds the stored batch forms of all local rules. It first rereads the definition XML,
        /// then deletes the old info rows together with their database functions, and then writes
        /// one row per local rule. The row carries the rule's ordinal number and its serialized
        /// execution info. Nothing is written when the rules info class is missing.
        /// </summary>
        public void PrepareLocalRulesForBatchExecution()
        {
            this.ReadManagerDefinitionXml();

            this.ClearLocalRulesBatchExecutionInfo();

            AlfaClass rulesInfoClass = this.ms.FindClassByName(LOCAL_RULES_INFO_CLASS_NAME);
            if (rulesInfoClass == null)
            {
                return;
            }

            var converter = new LocalRuleToBatchModeConverter(this.ms);

            AlfaDatabase.UsageModes orgUsageMode = this.ms.DB.UsageMode;
            // Rule records and functions are written with admin usage mode; the finally block
            // switches back to user mode when the original mode was user.
            ms.DB.UseAsAdmin();

            try
            {
                int ordinalNumber = 0;
                foreach (AlfaRightsRule localRule in this.GetLocalRulesFromRulesManagerDef())
                {
                    // The numbers start at 1 and count only the rules that pass the local-rule
                    // filter, so each row's number matches its function name suffix.
                    ordinalNumber += 1;
                    
                    string udfName = $"{UDF_PREFIX}{ordinalNumber.ToString(CultureInfo.InvariantCulture)}";

                    AlfaLocalRightsRuleExecutionInfo rightsRuleExecutionInfo;
                    try
                    {
                        rightsRuleExecutionInfo = converter.CreateLocalRightsRuleBatchExecutionEnvironment(localRule, udfName);
                    }
                    catch (Exception exc)
                    {
                        LogHelper.WriteWarning(LogSubjects.RightsRules,
                            string.Format(Tr.Translate("Error occurred while preparing rights rule '{0}' for batch execution: {1}"), localRule.Name, exc.Message));
                        // If conversion fails, the rule is kept as a JSON round-trip copy with
                        // batch use disabled. GetLocalRules still loads it, and it is then run
                        // instance by instance.
                        rightsRuleExecutionInfo = JsonUtils.DeserializeObject<AlfaLocalRightsRuleExecutionInfo>(JsonUtils.SerializeObject(localRule), false);
                        rightsRuleExecutionInfo.CanBeUsedForBatchExecution = false;
                    }

                    // Each rule row gets its own in-memory transaction. It is committed only when
                    // both values were set; otherwise the finally block ends it with commit false.
                    this.ms.StartInMemoryTransaction(true);
                    var commit = false;

                    try
                    {
                        var ruleInstance = this.ms.CreateInstance(rulesInfoClass);
                        ruleInstance.PutValue(LOCAL_RULE_ORDINAL_NUMBER_PROPERTY_NAME, ordinalNumber);
                        ruleInstance.PutValue(LOCAL_RULE_CONTENT_PROPERTY_NAME, AlfaJsonUtility.Serialize(rightsRuleExecutionInfo));

                        commit = true;
                    }
                    finally 
                    {
                        this.ms.EndInMemoryTransaction(commit, false);
                    }
                }
            }
            finally
            {
                // The user mode is restored only when it was User before. Other original modes
                // stay in admin mode.
                if (orgUsageMode == AlfaDatabase.UsageModes.User)
                {
                    this.ms.DB.UseAsUser();
                }
            }
        }

        private static AlfaSql CreateLocalRulesInfoFetchSql()
        {
            return new AlfaSql(LOCAL_RULES_INFO_CLASS_NAME, LOCAL_RULE_CONTENT_PROPERTY_NAME, LOCAL_RULE_ORDINAL_NUMBER_PROPERTY_NAME);
        }

        /// <summary>
        /// Refills localRulesHash. With converted batch execution off, the rules come straight from
        /// the definition. With it on, they are read from the stored info rows, and if no rows
        /// exist the hash stays empty: there is no fallback to the definition.
        /// </summary>
        private void GetLocalRules()
        {
            localRulesHash.Clear();

            if (_isBatchExecutionOfConvertedLocalRulesEnabled == false)
            {
                this.BuildLocalRulesHashFromRulesManagerDef();
                return;
            }

            var sqlBuilder = CreateLocalRulesInfoFetchSql();

            AlfaDataSet localRulesDataSet = ms.GetDataSet(sqlBuilder);
            if (AlfaDataSet.IsNullOrEmpty(localRulesDataSet))
                return;
            
            int contentColumnIndex = localRulesDataSet.GetColIndex(LOCAL_RULE_CONTENT_PROPERTY_NAME);
            foreach (var dataSetRow in localRulesDataSet.TraverseAllRows())
            {
                string content = dataSetRow.GetString(contentColumnIndex, false);
                var rule = AlfaJsonUtility.Deserialize<AlfaLocalRightsRuleExecutionInfo>(content);
                // Keeps the row reference so SetRuleNotSupportingBatches can later rewrite this
                // stored rule.
                rule.Reference = dataSetRow.Reference;
                localRulesHash.Add(rule);
            }
        }

        /// <summary>
        /// Removes every stored rule row and drops each database function listed in the row's
        /// UdfsInfo. Functions are dropped row by row, and the rows themselves are deleted in one
        /// call at the end.
        /// </summary>
        private void ClearLocalRulesBatchExecutionInfo()
        {
            var selectSql = new AlfaSql(LOCAL_RULES_INFO_CLASS_NAME, LOCAL_RULE_CONTENT_PROPERTY_NAME);
            AlfaDataSet dataSet = ms.GetDataSet(selectSql);
            if (AlfaDataSet.IsNullOrEmpty(dataSet))
                return;

            int contentColumnIndex = dataSet.GetColIndex(LOCAL_RULE_CONTENT_PROPERTY_NAME);

            AlfaRefArray refsToDelete = new AlfaRefArray();
            var converter = new LocalRuleToBatchModeConverter(this.ms);
            foreach (var dataSetRow in dataSet.TraverseAllRows())
            {
                var content = dataSetRow.GetString(contentColumnIndex, false);
                refsToDelete.Add(dataSetRow.Reference);
                var rightsRuleExecutionInfo = AlfaJsonUtility.Deserialize<AlfaLocalRightsRuleExecutionInfo>(content);
                converter.RemoveUserDefinedFunctions(rightsRuleExecutionInfo.UdfsInfo.Select(el => el.FunctionName));
            }

            ms.DeleteInstances(refsToDelete);
        }

        /// <summary>
        /// Builds runtime copies of the definition's local rules. A JSON round trip turns each
        /// AlfaRightsRule into an AlfaLocalRightsRuleExecutionInfo. The empty Reference marks a
        /// rule with no stored row.
        /// </summary>
        private void BuildLocalRulesHashFromRulesManagerDef()
        {
            foreach (AlfaRightsRule localRule in this.GetLocalRulesFromRulesManagerDef())
            {
                var runtimeSafeModeRuleCopy = AlfaJsonUtility.Deserialize<AlfaLocalRightsRuleExecutionInfo>(AlfaJsonUtility.Serialize(localRule));
                runtimeSafeModeRuleCopy.Reference = AlfaReference.Empty;
                localRulesHash.Add(runtimeSafeModeRuleCopy);
            }
        }

        private IEnumerable<AlfaRightsRule> GetLocalRulesFromRulesManagerDef()
        {
            // Keeps only Local rules with a non-blank query whose class exists in the model. A
            // rule with a stereotype must also name one the class knows. The inner from over a
            // one-element array binds the looked-up class so the later where clauses can test it.
            // The query is lazy, so it is evaluated again on each enumeration.
            foreach (var rightsRule in from rl in managerDef.Rules.Cast<AlfaRightsRule>() where rl.RuleType == RightsRuleType.Local && string.IsNullOrEmpty(rl.Query.Trim()) == false from cls in new AlfaClass[] { this.ms.FindClassByName(rl.ClassName) } where cls != null where string.IsNullOrEmpty(rl.Stereotype) || cls.GetStereotypeIndex(rl.Stereotype) != -1 select rl)
            {
                yield return rightsRule;
            }
        }

        /// <summary>
        /// Turns configured master user names and group names into references. Each name becomes
        /// one equality condition. When there is more than one, the conditions are wrapped in a
        /// prefix "(OR ...)" group; with one name the single condition is used as is. Rows whose
        /// name is not in the configured list exactly are ignored.
        /// </summary>
        private void ReadMasterReferences()
        {
            masterUsers.Clear();
            masterUserGroups.Clear();
            if (managerDef.MasterUsers.Count > 0)
            {
                if (ms.FindClassByName("Person") != null)
                {
                    AlfaSql sql = new AlfaSql("Person", "USER_NAME", "");
                    string whereSql = "";
                    for (int i = 0; i < managerDef.MasterUsers.Count; i++)
                    {
                        // GetSqlString is applied to each configured name before it is placed in
                        // the quoted literal.
                        whereSql += " USER_NAME = '" + AlfaSql.GetSqlString(managerDef.MasterUsers[i]) + "'";
                    }
                    if (managerDef.MasterUsers.Count > 1)
                        whereSql = "(OR " + whereSql + ")";
                    sql.Where = whereSql;
                    AlfaDataSet ds = ms.GetDataSet(sql);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        string s = ds.GetString(i, "USER_NAME", false);
                        if (managerDef.MasterUsers.Contains(s))
                            masterUsers.Add(ds[i].Reference);
                    }
                }
            }
            if (managerDef.MasterUserGroups.Count > 0)
            {
                if (ms.FindClassByName("UserGroup") != null)
                {
                    AlfaSql sql = new AlfaSql("UserGroup", "Name", "");
                    string whereSql = "";
                    for (int i = 0; i < managerDef.MasterUserGroups.Count; i++)
                    {
                        whereSql += " Name = '" + AlfaSql.GetSqlString(managerDef.MasterUserGroups[i]) + "'";
                    }
                    if (managerDef.MasterUserGroups.Count > 1)
                        whereSql = "(OR " + whereSql + ")";
                    sql.Where = whereSql;
                    AlfaDataSet ds = ms.GetDataSet(sql);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        string s = ds.GetString(i, "Name", false);
                        if (managerDef.MasterUserGroups.Contains(s))
                        {
                            masterUserGroups.Add(ds[i].Reference);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grants master status when the person is a master user or any direct user group is a
        /// master group. Groups reached through inheritance or propagation are not considered here.
        /// </summary>
        public bool HasMasterDefRights()
        {
            if (masterUsers.Contains(personRef))
                return true;
            for (int i = 0; i < userGroups.Count; i++)
            {
                AlfaReference r = userGroups[i];
                if (masterUserGroups.Contains(r))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// NamedUser and Anonymous users are never admins, even with an admin profile. Otherwise an
        /// admin profile flag, or a profile literally named "Admin", makes the user an admin.
        /// </summary>
        public bool IsAdminUser()
        {
            if (ms.User != null)
            {
                if (ms.User.Type == UserType.NamedUser || ms.User.Type == UserType.Anonymous)
                    return false;
                if (ms.User.CurrentProfile != null && ms.User.CurrentProfile.IsAdmin)
                    return true;
                if (ms.User.CurrentProfile != null && ms.User.CurrentProfile.Name == "Admin")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds virtual groups to the given array and returns that same array. With Inheritance the
        /// groups reached through BelongsTo are added, with Propagation those reached through
        /// ConsistsOf. With both flags off, the array comes back unchanged.
        /// </summary>
        public AlfaRefArray GetUserVirtualUserGroups(AlfaRefArray aUserGroups)
        {
            AlfaRefArray result = new AlfaRefArray();
            if (managerDef.Inheritance)
            {
                result = GetAllObjectsRecursive(aUserGroups, "BelongsTo");
            }
            if (managerDef.Propagation)
            {
                result.Adjoin(GetAllObjectsRecursive(aUserGroups, "ConsistsOf"));
            }
            aUserGroups.Adjoin(result);
            return aUserGroups;
        }

        /// <summary>
        /// Loads a data tree that follows aPropName from the given references and returns the
        /// references of the nodes it found. Every reference is treated as belonging to the class
        /// of the first one. An empty array, or an unknown class, gives an empty result.
        /// </summary>
        public AlfaRefArray GetAllObjectsRecursive(AlfaRefArray refs, string aPropName)
        {
            if (refs.Count == 0)
                return new AlfaRefArray();
            AlfaClass cls = ms.FindClassById(refs[0].ClassId);
            if (cls == null)
                return new AlfaRefArray();
            AlfaDataTree tree = new AlfaDataTree();
            tree.AddClassEntry(cls.Name, aPropName, "");
            ms.GetDataTree(refs, tree);
            return tree.GetNodeReferences();
        }

        /// <summary>
        /// Single-reference form of the tree walk above, using the reference's own class.
        /// </summary>
        private AlfaRefArray GetAllObjectsRecursive(AlfaReference aRef, string aPropName)
        {
            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (cls == null)
                return new AlfaRefArray();
            AlfaDataTree tree = new AlfaDataTree();
            tree.AddClassEntry(cls.Name, aPropName, "");
            ms.GetDataTree(new AlfaRefArray(aRef), tree);
            return tree.GetNodeReferences();
        }

        public bool IsLDAP()
        {
            return managerDef.LDAP;
        }

        /// <summary>
        /// Resets all per-user and per-definition caches. It does not touch managerDef, proxies or
        /// the batch flags, so ReadManagerDef and ReadBasicInformation must run again before
        /// results are meaningful.
        /// </summary>
        public void Clear()
        {
            userGroups.Clear();
            lastUpdate = DateTime.MinValue;
            personRef = AlfaReference.Empty;
            shortTermHash.Clear();
            longTermHash.Clear();
            globalRuleClasses.Clear();
            globalRulesHash.Clear();
            localRulesHash.Clear();
            allowedObjects.Clear();
            errors.Clear();
            masterUsers.Clear();
            masterUserGroups.Clear();
        }

        public AlfaStrArray Errros
        {
            get { return errors; }
        }

        public void ClearShortTermHash()
        {
            this.shortTermHash.Clear();
        }

        public void ClearLongTermHash()
        {
            this.longTermHash.Clear();
        }

        public bool IsInstanceInLongtermMemory(AlfaReference aRef)
        {
            return longTermHash.Contains(aRef);
        }

        /// <summary>
        /// Empty references are never cached. A second call for the same reference overwrites the
        /// stored rights.
        /// </summary>
        public void RememberLongTermRights(AlfaReference aRef, AccessRights aRights)
        {
            if (aRef.IsEmpty)
                return;
            this.longTermHash[aRef] = aRights;
        }

        public void ForgetLongTermRights(AlfaReference aRef)
        {
            if (longTermHash.Contains(aRef))
                this.longTermHash.Remove(aRef);
        }

        /// <summary>
        /// Short-term entries are checked before long-term ones in GetRightsFromHash, so a
        /// short-term entry hides a long-term one for the same reference.
        /// </summary>
        public void RememberShortTermRights(AlfaReference aRef, AccessRights aRights)
        {
            if (aRef.IsEmpty)
                return;
            this.shortTermHash[aRef] = aRights;
        }

        public void ForgetShortTermRights(AlfaReference aRef)
        {
            if (shortTermHash.Contains(aRef))
                this.shortTermHash.Remove(aRef);
        }

        /// <summary>
        /// Resets the caches through Clear and reloads the person, the groups and the global rules.
        /// Local rules and master references are reloaded only by ReadManagerDef.
        /// </summary>
        public void Refresh()
        {
            Clear();
            ReadBasicInformation();
        }

        public AlfaRefArray UserGroups
        {
            get { return userGroups; }
            set { userGroups = value; }
        }

        /// <summary>
        /// Returns a new array holding the definition's methods, so callers can change the array
        /// without changing the definition.
        /// </summary>
        public override AlfaMethodArray GetExecutableMethods()
        {
            AlfaMethodArray methods = new AlfaMethodArray();
            for (int i = 0; i < managerDef.Methods.Count; i++)
            {
                methods.Add(managerDef.Methods[i]);
            }
            return methods;
        }

        /// <summary>
        /// A definition method of type OnCreatePerson, when present, creates the person, and its
        /// return value is used as is. Otherwise a Person instance is created with the user name in
        /// both Name and USER_NAME. A missing Person class, or a failed creation, throws
        /// AlfaCoreException.
        /// </summary>
        public AlfaInstance CreatePerson(string aUserName)
        {
            if (CodeExecutor != null)
            {
                AlfaMethod meth = managerDef.Methods.FindByType("OnCreatePerson");
                if (meth != null && meth.MethodInfo != null)
                {
                    object[] args = new object[1];
                    args[0] = aUserName;
                    return (AlfaInstance)CodeExecutor.Execute(ms.Context, meth.MethodInfo, args, null);
                }
            }
            AlfaClass cls = ms.FindClassByName("Person");
            if (cls == null)
                throw new AlfaCoreException(Tr.Translate("The class Person has not been found."));
            AlfaInstance inst = ms.CreateInstance(cls);
            if (inst == null)
                throw new AlfaCoreException(Tr.Translate("Cannot create an instance for the class Person."));
            inst.PutValue("Name", aUserName);
            inst.PutValue("USER_NAME", aUserName);
            return inst;
        }

        public IEnumerable<KeyValuePair<string, List<AlfaLocalRightsRuleExecutionInfo>>> LocalRules
        {
            get
            {
                // Sorting by key makes the listing independent of the dictionary's internal order.
                return this.localRulesHash.OrderBy(kvp => kvp.Key);
            }
        }

        /// <summary>
        /// Loads the current person, proxies and groups, then evaluates every global rule into
        /// globalRulesHash. Server mode, or a model without a Person class, skips all of it.
        /// Results count as fresh for UpdatePeriod seconds: with a period of 60 and a last update
        /// 30 seconds ago, the call returns at once.
        /// </summary>
        private void ReadBasicInformation()
        {
            bool upToDate()
            {
                if (lastUpdate != DateTime.MinValue)
                    return DateTime.Now.Subtract(lastUpdate).TotalSeconds < managerDef.UpdatePeriod;
                return false;
            }
            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Server)
                return;
            if (ms.FindClassByName("Person") == null)
                return;
            if (upToDate())
                return;

            _basicDataUpdateSemaphore.Wait();
            try
            {
                // The freshness check is repeated under the semaphore. A thread that waited while
                // another one reloaded then returns without loading again.
                if (upToDate())
                    return;

                errors.Clear();
                personRef = ms.User.Reference;
                userGroups.Clear();

                this.globalRulesHash.Clear();
                this.globalRuleClasses.Clear();
                // lastUpdate is not set on this path or on the master-user path below. The next
                // call therefore reloads again.
                if (personRef.IsEmpty)
                    return;

                this.proxies = this.personProxyManager.ReadCurrentDeputyProxies(personRef);

                AlfaRefCValue cval = ms.GetRefCValue(personRef, "UserGroups");
                if (cval != null && cval.Defined())
                {
                    userGroups.Set(cval.Datum);
                }

                // Master users skip global rule evaluation, because GetInstanceRights gives them
                // Master before global rules are consulted.
                if (this.HasMasterDefRights())
                    return;

                foreach (var item in from rl in managerDef.Rules.Cast<AlfaRightsRule>() where rl.RuleType == RightsRuleType.Global select rl)
                {
                    ExecuteRightsRule(item);
                }

                this.lastUpdate = DateTime.Now;
            }
            finally
            {
                _basicDataUpdateSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs one global rule and ORs its rights into globalRulesHash for each reference it
        /// returns. A blank query, a missing class name or an unknown class skips the rule; the
        /// last two also record an error. If rule A grants Read and rule B grants Edit on the same
        /// instance, the entry becomes Read|Edit.
        /// </summary>
        private void ExecuteRightsRule(AlfaRightsRule aRule)
        {
            if (aRule.Query.Trim() == "")
                return;
            if (string.IsNullOrEmpty(aRule.ClassName))
            {
                errors.Add(string.Format(Tr.Translate("The class name is not defined. The rights rule {0} is ignored."), aRule.Name));
                return;
            }
            if (ms.FindClassByName(aRule.ClassName) == null)
            {
                errors.Add(string.Format(Tr.Translate("Class with the name {0} does not exist. Rights rule {1} is ignored."), aRule.ClassName, aRule.Name));
                return;
            }

            this.globalRuleClasses[aRule.FullClassName] = aRule;

            // For native SQL, the first column of each row is parsed as a reference string. For
            // AQL, the row reference itself is used.
            if (AlfaSqlParser.IsAQL(aRule.Query) == false)
            {
                string sql = AlfaSql.GetParametrizedSql(ms, aRule.Query, AlfaReference.Empty, AlfaReference.Empty);
                try
                {
                    AlfaDataSet ds = ms.GetDataSetSql(sql);
                    if (ds.Columns.Count > 0)
                    {
                        for (int i = 0; i < ds.Count; i++)
                        {
                            AlfaReference r = new AlfaReference(ds[i].GetString(0));
                            AccessRights aRights = aRule.Rights;
                            object o = globalRulesHash[r];
                            if (o is AccessRights)
                            {
                                AccessRights aRights2 = (AccessRights)o;
                                aRights = aRights2 | aRights;
                            }
                            globalRulesHash[r] = aRights;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the innermost exception message is recorded. The rule is then skipped,
                    // and the references already merged stay in the hash.
                    while (ex.InnerException != null)
                        ex = ex.InnerException;
                    errors.Add(string.Format(Tr.Translate("Invalid rights rule {0}:"), aRule.Name) + "\r\n" + ex.Message);
                }
            }
            else
            {
                try
                {
                    string sql = AlfaSql.GetParametrizedSql(ms, aRule.Query, AlfaReference.Empty, AlfaReference.Empty);
                    AlfaDataSet ds = ms.GetDataSet(sql);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AccessRights aRights = aRule.Rights;
                        object o = globalRulesHash[ds[i].Reference];
                        if (o is AccessRights)
                        {
                            AccessRights aRights2 = (AccessRights)o;
                            aRights = aRights2 | aRights;
                        }
                        globalRulesHash[ds[i].Reference] = aRights;
                    }
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null)
                        ex = ex.InnerException;
                    errors.Add(string.Format(Tr.Translate("Invalid rights rule {0}:"), aRule.Name) + "\r\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Checks the short-term cache first, then the long-term one. Unknown means neither cache
        /// has an entry.
        /// </summary>
        private AccessRights GetRightsFromHash(AlfaReference aSemRef)
        {
            if (shortTermHash.ContainsKey(aSemRef))
            {
                return (AccessRights)shortTermHash[aSemRef];
            }
            if (longTermHash.ContainsKey(aSemRef))
            {
                return (AccessRights)longTermHash[aSemRef];
            }
            return AccessRights.Unknown;
        }

        /// <summary>
        /// Static and async-local, so it is shared by every manager on the same async flow. It
        /// lives only from the outermost rights call until that call's finally clears it. Nested
        /// calls, such as the recursion for rights-path redirects, reuse the data of the outer
        /// call.
        /// </summary>
        private static AsyncLocal<InvocationData> _invocationData = new AsyncLocal<InvocationData>();

        /// <summary>
        /// Preloads actual instances for all references, with null where the load flag is non-zero.
        /// It also marks which references the workflow manager reports as denied for exclusive edit
        /// by the current user. ToDictionary throws if the same reference appears twice in the
        /// array.
        /// </summary>
        private void InitializeInvocationData(AlfaRefArray refs)
        {
            AlfaInstRefArray refArray = new AlfaInstRefArray(refs);
            ms.GetActualInstances(refArray);

            var instances = refArray.Cast<AlfaInstRef>().ToDictionary(rinst => (AlfaReference)rinst, rinst => rinst.Flag == 0 ? rinst.Instance : null);

            var refsWithDeniedEditRights = AlfaWorkflowManager.CheckExclusiveEditRights(ms, refs, ms.User.Reference).ToHashSet();
            var mapOfRefsWithDeniedEditRights = refs.ToDictionary(r => r, r => refsWithDeniedEditRights.Contains(r));

            _invocationData.Value = new InvocationData(mapOfRefsWithDeniedEditRights, instances);
        }

        /// <summary>
        /// Uses a preloaded instance when the reference was part of the outer call. Otherwise, for
        /// example for a redirect target, it loads the instance from the model source.
        /// </summary>
        private AlfaInstance? GetInstance(AlfaReference alfaRef)
        {
            if (_invocationData.Value?.Instances.TryGetValue(alfaRef, out var alfaInstance) == true)
                return alfaInstance;

            return ms.GetActualInstance(alfaRef);
        }
        
        /// <summary>
        /// Resolves one instance's rights. The checks are, in order: expert or admin, the caches,
        /// empty or negative references, class code handlers, read-only users, instances new in the
        /// transaction, master rights, allowed objects, mandates, exclusive edit locks, rights-path
        /// redirect, global rules, default rights by class-and-stereotype then by class, local
        /// rules and handler, and responsible-user defaults. The first check that yields an answer
        /// decides.
        /// </summary>
        public AccessRights GetInstanceRights(AlfaReference aSemRef)
        {
            if (ms.User.IsExpert)
                return AccessRights.Master;

            if (IsAdminUser())
                return AccessRights.Master;

            AccessRights retVal = AccessRights.Unknown;

            retVal = GetRightsFromHash(aSemRef);
            if (retVal != AccessRights.Unknown)
                return retVal;

            bool userIsReadOnly = ms.User.IsReadOnlyUser;

            // References that are empty or have a negative instance id are not looked up.
            // Read-only users get Read on them, except for the CntxSplashScreen class, which gets
            // Master; every other user gets Master.
            if (aSemRef.IsEmpty || aSemRef.InstanceId < 0)
            {
                if (userIsReadOnly)
                {
                    AccessRights readRights = AccessRights.Read;
                    if (ms.FindClassById(aSemRef.ClassId)?.Name == "CntxSplashScreen")
                    {
                        readRights = AccessRights.Master;
                    };
                    return readRights;
                }
                return AccessRights.Master;
            }

            // May reload basic information when the update period has run out, so personRef and
            // the groups are current before they are used.
            ReadBasicInformation();

            var isRootCall = false;

            if (_invocationData.Value == null)
            {
                isRootCall = true;

                InitializeInvocationData(new AlfaRefArray(aSemRef));
            }

            var inst = GetInstance(aSemRef);
            try
            {
                if (inst == null)
                {
                    // When the instance cannot be loaded, the answer is Master. retVal still holds
                    // Unknown at this point, so the entry the finally block caches counts as a
                    // miss on the next lookup.
                    return AccessRights.Master;
                }

                // A class or manager code handler answer other than None overrides everything
                // below, including read-only and mandate handling.
                retVal = GetRightsByCode(inst, personRef);
                if (retVal != AccessRights.None)
                    return retVal;

                AccessRights mandateRignts = AccessRights.Master;
                if (MandateMode)
                {
                    // When the mandate check does not return Master, it decides rights for
                    // read-only users and, further down, for all non-master users.
                    mandateRignts = ms.MandateManager.CheckInstanceMandates(inst.Mandates, ms.User.MandateMask);
                }

                // Read-only users get at most Read, or the more restrictive mandate result.
                // Release status is not applied on this path.
                if (userIsReadOnly)
                {
                    if (mandateRignts != AccessRights.Master)
                        retVal = mandateRignts;
                    else
                        retVal = AccessRights.Read;
                    
                    return retVal;
                }

                // Instances created in the active in-memory transaction are fully accessible to
                // the user who created them.
                var memTran = ms.GetActiveTransaction();
                if (memTran != null && memTran.IsInstanceNew(aSemRef))
                {
                    retVal = AccessRights.Master;
                    return retVal;
                }

                if (HasMasterDefRights())
                {
                    retVal = AccessRights.Master;
                    retVal = CheckReleaseStatus(inst, retVal);
                    return retVal;
                }

                if (allowedObjects.Contains(aSemRef))
                {
                    retVal = AccessRights.Master;
                    retVal = CheckReleaseStatus(inst, retVal);
                    return retVal;
                }

                //Not Master
                if (mandateRignts != AccessRights.Master)
                {
                    retVal = mandateRignts;
                    return mandateRignts;
                }
                else
                {
                    // An exclusive edit lock held for someone else lowers everything to Read, and
                    // this is checked before redirects and rules.
                    if (this.HasDeniedExclusiveEditRights(aSemRef))
                    {
                        retVal = AccessRights.Read;
                        return retVal;
                    }

                    // Follows the class RightsPath chain to the instance that carries the rights.
                    // If the chain ends at another instance, that instance's rights are used. They
                    // are computed recursively, and the recursion runs inside the current
                    // invocation data.
                    AlfaReference redirectRef = GetReferenceByClassRightsPath(aSemRef);
                    if (redirectRef.Equals(aSemRef) == false)
                    {
                        retVal = GetInstanceRights(redirectRef);
                        // NoAccess and Read from the target are returned unchanged, without this
                        // instance's release status check.
                        if (retVal == AccessRights.NoAccess || retVal == AccessRights.Read)
                            return retVal;

                        retVal = CheckReleaseStatus(inst, retVal);

                        /* если права на объект - редирект и безусловные права на объект отнесения пользователю "объект недоступен для редактирования",
                         * то выставляем у редирект объекта права на чтение
                        */
                        if ((retVal & AccessRights.Edit) == 0)
                        {
                            retVal = retVal & ~AccessRights.Delete;
                        }
                        else if (ms.ReleaseStatusManager.HasDeleteRights(inst))
                        {
                            retVal = retVal | AccessRights.Delete;
                        }
                        else
                        {
                            retVal = retVal & ~AccessRights.Delete;
                        }
                        return retVal;
                    }

                    // Global rule results come before configured default rights.
                    object o = globalRulesHash[aSemRef];
                    if (o != null)
                    {
                        retVal = (AccessRights)o;
                        retVal = CheckReleaseStatus(inst, retVal);
                        return retVal;
                    }

                    // A default entry for the exact class-and-stereotype name wins over one for
                    // the bare class name.
                    o = managerDef.DefaultRights[inst.ClassAndStereotypeName];
                    if (o != null)
                    {
                        retVal = (AccessRights)o;
                        retVal = CheckReleaseStatus(inst, retVal);
                        return retVal;
                    }

                    o = managerDef.DefaultRights[inst.Class.Name];
                    if (o != null)
                    {
                        retVal = (AccessRights)o;
                        retVal = CheckReleaseStatus(inst, retVal);
                        return retVal;
                    }

                    // Local rules, then the OnGetObjectRights handler. None means neither gave an
                    // answer.
                    retVal = GetRightsBySolutionHandler(inst, personRef);
                    if (retVal != AccessRights.None)
                    {
                        retVal = CheckReleaseStatus(inst, retVal);
                        return retVal;
                    }

                    // Last resort: responsible-user and responsible-group checks on the instance
                    // itself.
                    retVal = GetDefaultObjectRights(inst, personRef);
                    retVal = CheckReleaseStatus(inst, retVal);
                    return retVal;
                }
            }
            finally
            {
                // Each exit stores its retVal for the transaction, so later calls for this
                // reference hit the cache.
                shortTermHash[aSemRef] = retVal;

                // Only the outermost call clears the invocation data. A nested redirect call
                // leaves it in place for its caller.
                if (isRootCall)
                    _invocationData.Value = null;
            }
        }

        /// <summary>
        /// Bulk form of GetInstanceRights with the same precedence. Instances that reach the
        /// local-rules step are collected in masterRecheck and evaluated together at the end, so
        /// batch rule execution can be used. Experts and admins get Master on every reference
        /// without any lookup.
        /// </summary>
        public Dictionary<AlfaReference, AccessRights> GetInstanceRights(AlfaRefArray aSemRefs)
        {
            AlfaUser curUser = ms.User;
            var userIsReadOnly = curUser.IsReadOnlyUser;
            var isAdmin = IsAdminUser();
            if (curUser.IsExpert || isAdmin)
            {
                return aSemRefs.ToDictionary(rf => rf, rf => AccessRights.Master);
            }
            var result = new InstanceRightsAccumulatingDictionary();

            ReadBasicInformation();

            AlfaRefArray toResolve = new AlfaRefArray();
            AlfaRefArray masterRecheck = new AlfaRefArray();

            // First pass: answers from the caches and for empty or negative references are taken
            // at once. Only the rest need instances loaded.
            foreach (AlfaReference r in aSemRefs)
            {
                AccessRights retVal = AccessRights.Unknown;

                retVal = GetRightsFromHash(r);

                if (retVal != AccessRights.Unknown)
                {
                    result[r] = retVal;
                    continue;
                }

                if (r.IsEmpty || r.InstanceId < 0)
                {
                    if (userIsReadOnly)
                    {
                        AccessRights readRights = AccessRights.Read;
                        if (ms.FindClassById(r.ClassId)?.Name == "CntxSplashScreen")
                        {
                            readRights = AccessRights.Master;
                        };
                        result[r] = readRights;
                    }
                    else
                        result[r] = AccessRights.Master;
                    continue;
                }

                toResolve.Add(r);
            }
            if (toResolve.Count > 0)
            {
                var isRootCall = false;

                if (_invocationData.Value == null)
                {
                    isRootCall = true;

                    // The invocation data is created only for references that still need
                    // resolving. An outer call that already set it is reused.
                    InitializeInvocationData(toResolve);
                }

                try
                {
                    foreach (AlfaReference r in toResolve)
                    {
                        var inst = GetInstance(r);
                        AccessRights retVal = AccessRights.Unknown;
                        try
                        {
                            if (inst == null)
                            {
                                result[r] = AccessRights.Master;
                                continue;
                            }

                            retVal = GetRightsByCode(inst, personRef);
                            if (retVal != AccessRights.None)
                            {
                                result[r] = retVal;
                                continue;
                            }

                            AccessRights mandateRignts = AccessRights.Master;
                            if (MandateMode)
                            {
                                mandateRignts = ms.MandateManager.CheckInstanceMandates(inst.Mandates, ms.User.MandateMask);
                            }

                            if (userIsReadOnly)
                            {
                                if (mandateRignts != AccessRights.Master)
                                    retVal = mandateRignts;
                                else
                                    retVal = AccessRights.Read;
                                result[r] = retVal;
                                continue;
                            }

                            var memTran = ms.GetActiveTransaction();
                            if (memTran != null && memTran.IsInstanceNew(r))
                            {
                                retVal = AccessRights.Master;
                                result[r] = retVal;
                                continue;
                            }

                            if (HasMasterDefRights())
                            {
                                retVal = AccessRights.Master;
                                retVal = CheckReleaseStatus(inst, retVal);
                                result[r] = retVal;
                                continue;
                            }

                            if (allowedObjects.Contains(r))
                            {
                                retVal = AccessRights.Master;
                                retVal = CheckReleaseStatus(inst, retVal);
                                result[r] = retVal;
                                continue;
                            }

                            //Not Master
                            if (mandateRignts != AccessRights.Master)
                            {
                                retVal = mandateRignts;
                                result[r] = retVal;
                                continue;
                            }
                            else
                            {
                                if (this.HasDeniedExclusiveEditRights(r))
                                {
                                    retVal = AccessRights.Read;
                                    result[r] = retVal;
                                    continue;
                                }

                                AlfaReference redirectRef = GetReferenceByClassRightsPath(r);
                                if (redirectRef.Equals(r) == false)
                                {
                                    // Redirect targets are resolved one by one through the
                                    // single-reference overload.
                                    retVal = GetInstanceRights(redirectRef);
                                    if (retVal == AccessRights.NoAccess || retVal == AccessRights.Read)
                                    {
                                        result[r] = retVal;
                                        continue;
                                    }
                                    retVal = CheckReleaseStatus(inst, retVal);

                                    /* если права на объект - редирект и безусловные права на объект отнесения пользователю "объект недоступен для редактирования",
                                     * то выставляем у редирект объекта права на чтение
                                    */
                                    if ((retVal & AccessRights.Edit) == 0)
                                    {
                                        retVal = retVal & ~AccessRights.Delete;
                                    }
                                    else if (ms.ReleaseStatusManager.HasDeleteRights(inst))
                                    {
                                        retVal = retVal | AccessRights.Delete;
                                    }
                                    else
                                    {
                                        retVal = retVal & ~AccessRights.Delete;
                                    }
                                    result[r] = retVal;
                                    continue;
                                }

                                object o = globalRulesHash[r];
                                if (o != null)
                                {
                                    retVal = (AccessRights)o;
                                    retVal = CheckReleaseStatus(inst, retVal);
                                    result[r] = retVal;
                                    continue;
                                }

                                o = managerDef.DefaultRights[inst.ClassAndStereotypeName];
                                if (o != null)
                                {
                                    retVal = (AccessRights)o;
                                    retVal = CheckReleaseStatus(inst, retVal);
                                    result[r] = retVal;
                                    continue;
                                }

                                o = managerDef.DefaultRights[inst.Class.Name];
                                if (o != null)
                                {
                                    retVal = (AccessRights)o;
                                    retVal = CheckReleaseStatus(inst, retVal);
                                    result[r] = retVal;
                                    continue;
                                }
                                else
                                {
                                    // Instances with no global rule and no default entry are
                                    // deferred to the batch recheck after the loop.
                                    masterRecheck.Add(r);
                                    continue;
                                }

                            }
                        }
                        finally
                        {
                            // Deferred instances have no result yet, so nothing is cached for them
                            // here; the recheck below caches them.
                            if (result.TryGetValue(r, out var value))
                                shortTermHash[r] = value;
                        }
                    }

                    if (masterRecheck.Count > 0)
                    {
                        var recheckInstances = new AlfaInstArray(masterRecheck.Count);
                        foreach (AlfaReference itm in masterRecheck)
                        {
                            recheckInstances.Add(this.GetInstance(itm));
                        }

                        // With converted rules enabled, the full batch pipeline runs: batch rules,
                        // then single rules, then code handlers. Otherwise the simple
                        // solution-handler path is used.
                        var masterRightsByRuleResult = _isBatchExecutionOfConvertedLocalRulesEnabled
                            ? GetAccessRightsByLocalRulesAndSolutionHandlerInFullBatchMode(recheckInstances, personRef)
                            : GetRightsBySolutionHandler(recheckInstances, personRef);

                        var recheckedWithMasterRights = new AlfaRefArray();
                        foreach (var kvp in masterRightsByRuleResult)
                        {
                            var instance = kvp.Key;
                            var masterRightsByRule = kvp.Value;
                            // A None result means no rule or handler decided. Such instances fall
                            // through to the responsible-user defaults below.
                            if (masterRightsByRule != AccessRights.None)
                            {
                                var tempRecheckInst = recheckInstances.Find(instance);

                                masterRightsByRule = CheckReleaseStatus(tempRecheckInst, masterRightsByRule);

                                result[instance] = masterRightsByRule;

                                shortTermHash[instance] = result[instance];
                                recheckedWithMasterRights.Add(instance);
                            }
                        }

                        // Instances the rules left undecided get GetDefaultObjectRights with the
                        // release status check, the same as the single-reference path.
                        var recheckedByDefaultRights = masterRecheck.Except(recheckedWithMasterRights);
                        foreach (var instance in recheckedByDefaultRights)
                        {

                            var tempInst = GetInstance(instance);
                            AccessRights retVal = AccessRights.Unknown;

                            retVal = GetDefaultObjectRights(tempInst, personRef);
                            retVal = CheckReleaseStatus(tempInst, retVal);
                            result[instance] = retVal;

                            shortTermHash[instance] = result[instance];
                        }
                    }
                }
                finally
                {
                    if (isRootCall)
                        _invocationData.Value = null;
                }
            }
            return result;
        }

        /// <summary>
        /// True when any Edit bit is present in the resolved rights.
        /// </summary>
        public bool IsInstanceEditable(AlfaReference aSemRef)
        {
            return ((GetInstanceRights(aSemRef) & AccessRights.Edit) > 0);
        }

        /// <summary>
        /// Applies release status to rights that were already granted. Edit is removed when the
        /// status forbids editing. Delete, if present, is kept or removed by the status's delete
        /// check; Delete is never added when it was absent. Example: Read|Edit|Delete on an
        /// instance whose status forbids edit but allows delete becomes Read|Delete.
        /// </summary>
        public AccessRights CheckReleaseStatus(AlfaInstance aSemInst, AccessRights aRights)
        {
            if (((aRights & AccessRights.Edit) == AccessRights.Edit) &&
                 !ms.ReleaseStatusManager.HasEditRights(aSemInst))
            {
                aRights = aRights & ~AccessRights.Edit;
            }
            if ((aRights & AccessRights.Delete) == AccessRights.Delete)
            {
                if (ms.ReleaseStatusManager.HasDeleteRights(aSemInst))
                    aRights = aRights | AccessRights.Delete;
                else
                    aRights = aRights & ~AccessRights.Delete;
            }
            return aRights;
        }

        /// <summary>
        /// Asks the code handlers of the instance's class hierarchy, in GetAllParents order. The
        /// first OnGetInstanceRights result other than None wins, and exceptions from these class
        /// handlers are ignored. After that, the manager's OnGetRights handler is asked, and its
        /// result is returned even when it is None.
        /// </summary>
        private AccessRights GetRightsByCode(AlfaInstance anInst, AlfaReference aPersonRef)
        {
            AlfaClassArray clsArray = new AlfaClassArray();
            anInst.Class.GetAllParents(clsArray);
            for (int i = 0; i < clsArray.Count; i++)
            {
                AlfaCodeExecutor exec = clsArray[i].CodeExecutor;
                if (exec != null)
                {
                    AlfaMethod meth = clsArray[i].FindMethodByType("OnGetInstanceRights");
                    if (meth != null)
                    {
                        object[] args = new object[2];
                        args[0] = anInst;
                        args[1] = aPersonRef;
                        try
                        {
                            AccessRights val = (AccessRights)exec.Execute(ms.Context, meth.MethodInfo, args, null);
                            if (val != AccessRights.None)
                            {
                                return val;
                            }
                        }
                        catch
                        { }
                    }
                }
            }

            if (CodeExecutor != null)
            {
                try
                {
                    AlfaMethod meth = managerDef.Methods.FindByType("OnGetRights");
                    if (meth != null && meth.MethodInfo != null)
                    {
                        object[] args = new object[2];
                        args[0] = anInst;
                        args[1] = aPersonRef;
                        return (AccessRights)CodeExecutor.Execute(ms.Context, meth.MethodInfo, args, null);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                    return AccessRights.None;
                }
            }
            return AccessRights.None;
        }

        /// <summary>
        /// Evaluates local rules for one instance. The rule list for the exact class-and-stereotype
        /// name is used when it exists; otherwise the list for the first class in GetAllParents
        /// that has rules is used. Only that one list applies, so rules of other classes in the
        /// hierarchy are not merged. If no rule decides, the OnGetObjectRights handler is asked.
        /// </summary>
        private AccessRights GetRightsBySolutionHandler(AlfaInstance anInst, AlfaReference aPersonRef)
        {
            string instanceClassAndStereotypeName = anInst.ClassAndStereotypeName;

            if (!localRulesHash.TryGetValue(instanceClassAndStereotypeName, out var rules))
            {
                AlfaClassArray clsArray = new AlfaClassArray();
                anInst.Class.GetAllParents(clsArray);
                foreach (var clsName in from AlfaClass cls in clsArray select cls.Name)
                {
                    if (localRulesHash.TryGetValue(clsName, out rules))
                        break;
                }
            }
            if (rules != null)
            {
                AccessRights? retVal = null;

                for (int i = 0; i < rules.Count; i++)
                {
                    var rl = rules[i];

                    // The query is parameterized with the instance's reference as the base object.
                    string ruleQuery = AlfaSql.GetParametrizedSql(ms, rl.Query, anInst.Reference, AlfaReference.Empty);

                    bool assignRights = false;

                    AlfaDataSet ds = null;
                    try
                    {
                        if (AlfaSqlParser.IsAQL(rl.Query) == false)
                        {
                            ds = ms.GetDataSetSql(ruleQuery);
                        }
                        else
                        {
                            ds = ms.GetDataSet(ruleQuery);
                        }

                        // A null dataset skips the rule as if it had produced no decision.
                        if (ds == null)
                            continue;

                    }
                    catch (Exception ex)
                    {
                        while (ex.InnerException != null)
                            ex = ex.InnerException;
                        this.errors.Add(string.Format(Tr.Translate("Invalid rights rule {0}:"), rl.Name) + "\r\n" + ex.Message);

                        continue;
                    }

                    // Positive rules grant their rights when the query returns rows, Negative rules
                    // when it returns none; otherwise a View rule still grants Read.
                    if (ds.Count > 0 && rl.ResultType == QuanoLix.AlfaRuleResultType.Positive)
                        assignRights = true;
                    if (ds.Count == 0 && rl.ResultType == QuanoLix.AlfaRuleResultType.Negative)
                        assignRights = true;
                    
                    if (assignRights)
                    {
                        // Rights from every deciding rule are ORed. Example: a positive rule
                        // granting Read that matches, plus a negative rule granting Edit whose
                        // query is empty, gives Read|Edit.
                        retVal = retVal == null
                            ? rl.Rights
                            : retVal | rl.Rights;
                    }
                    else if (rl.ExecutionType == RightsRuleExecutionType.View)
                    {
                        retVal = retVal == null
                            ? AccessRights.Read
                            : retVal | AccessRights.Read;
                    }
                }

                // A null here means no rule decided and none was a View rule, so control passes on
                // to the code handler.
                if (retVal != null)
                {
                    return retVal.GetValueOrDefault(AccessRights.Unknown);
                }
            }

            if (CodeExecutor != null)
            {
                try
                {
                    AlfaMethod meth = managerDef.Methods.FindByType(GET_SIGNLEOBJ_RIGHTS_METHOD_TYPE_NAME);
                    if (meth != null && meth.MethodInfo != null)
                    {
                        object[] args = new object[2];
                        args[0] = anInst;
                        args[1] = aPersonRef;
                        var accessRights = (AccessRights)CodeExecutor.Execute(ms.Context, meth.MethodInfo, args, null);
                        return accessRights;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                    return AccessRights.None;
                }
            }
            return AccessRights.None;
        }

        /// <summary>
        /// Rewrites one rule query into a query that returns the references of all matching
        /// instances at once. The rule's base parameter is bound to the REFSTR column of an outer
        /// scan over the rule class, and that scan is limited to the given references. It returns
        /// an empty string and false when the class is unknown or the query is not a SELECT (a
        /// leading WITH is accepted).
        /// </summary>
        private (string AndPart, bool Success) AdaptRuleQuery(string anSql, string ruleClassName, AlfaRefArray refs)
        {
            string batchRuleQuery = "";
            
            var ruleExecutedSuccessfully = false;

            var ruleClass = ms.FindClassByName(ruleClassName);
            if (ruleClass == null)
            {
                return (batchRuleQuery, ruleExecutedSuccessfully);
            }

            NameValueCollection baseSqlParams = new NameValueCollection();
            var idxParamNameBase = AlfaDatabase.GetDbParameterName("BASE");
            // A fresh GUID-based alias lets the rule's own table aliases not collide with the
            // outer scan.
            var ruleSelectFromTableAlias = $"TMP_{AlfaGuid.New()}";
            var baseSqlParamValue = $"{ruleSelectFromTableAlias}.REFSTR";
            baseSqlParams.Add(idxParamNameBase, baseSqlParamValue);

            anSql = anSql.Trim(new [] { '\r', '\n' }).Trim();

            string adaptedAnSql = anSql;
            // AQL is first compiled into SQL text, with default sorting turned off, so the rest
            // can treat it as native SQL.
            if (AlfaSqlParser.IsAQL(anSql))
            {
                var aql_parser = AlfaSqlParser.GetParser(anSql, this.ms);

                var aqlQuery = aql_parser.CreateQuery(anSql);
                aqlQuery.SortByDefault = false;

                adaptedAnSql = aqlQuery.GetSqlText();
            }


            if (NativeSqlParser.IsSelectStatement(adaptedAnSql, this.ms, new List<string> { "WITH" }))
            {
                var nativeSql = new AlfaNativeSql(adaptedAnSql);

                NativeSqlParser parser = new NativeSqlParser(ms);
                parser.Parse(nativeSql.Statement, false);
                var nativeSqlParameters = parser.GetParams();

                for (int i = 0; i < nativeSqlParameters.Count; i++)
                {
                    string paramName = nativeSqlParameters[i].Name;

                    // Parameter names are compared without their prefix character. The bare name
                    // is then rebuilt in both the MS SQL and the Oracle form, so whichever form
                    // matches the base key receives the column reference.
                    if (paramName.StartsWith("@") || paramName.StartsWith(":"))
                    {
                        paramName = paramName.Substring(1);
                    }

                    var ms_param_name = AlfaDatabase.GetMsSqlDbParameterName(paramName);
                    var oracle_param_name = AlfaDatabase.GetOracleDbParameterName(paramName);

                    var ms_value_to_set = baseSqlParams[ms_param_name];
                    var oracle_value_to_set = baseSqlParams[oracle_param_name];

                    if (!string.IsNullOrEmpty(ms_value_to_set))
                    {
                        nativeSqlParameters[i].Value = ms_value_to_set;
                    }
                    if (!string.IsNullOrEmpty(oracle_value_to_set))
                    {
                        nativeSqlParameters[i].Value = oracle_value_to_set;
                    }
                }

                parser.SetVars(nativeSql, nativeSqlParameters);

                // Turns off instruction execution on the native SQL object before its text is
                // taken.
                nativeSql.ExecuteInstructions = false;

                var adaptedNativeSql = nativeSql.GetSqlText();

                // The result has the shape SELECT REFSTR FROM <class table> TMP_x WHERE EXISTS
                // (rule using TMP_x.REFSTR) AND TMP_x.REFSTR IN (refs). Each returned row is
                // therefore an instance for which the rule query found rows.
                batchRuleQuery =
                    $" SELECT REFSTR\r\n" +
                    $" FROM {ruleClass.TechName} {ruleSelectFromTableAlias}\r\n" +
                    $" WHERE EXISTS (\r\n" +
                    $" {adaptedNativeSql}\r\n" +
                    $" )\r\n" +
                    $" AND {ruleSelectFromTableAlias}.REFSTR IN {refs.ToString_AQL()}";
                ruleExecutedSuccessfully = true;
            }

            return (batchRuleQuery, ruleExecutedSuccessfully);
        }

        /// <summary>
        /// Splits each key's rule list into rules whose stored info allows batch execution and the
        /// rest. A key appears in a result only when its list there is non-empty. The rule objects
        /// are shared with localRulesHash, not copied.
        /// </summary>
        private (LocalRightsRuleDictionary RulesSupportingBatches, LocalRightsRuleDictionary RulesNotSupportingBatches) SplitLocalRightsRulesByBatchSupport()
        {
            var rulesSupportingBatches = new LocalRightsRuleDictionary();
            var rulesNotSupportingBatches = new LocalRightsRuleDictionary();

            foreach (var kvp in this.localRulesHash)
            {
                var withSupport = new List<AlfaLocalRightsRuleExecutionInfo>();
                var withoutSupport = new List<AlfaLocalRightsRuleExecutionInfo>();
                foreach (var rule in kvp.Value)
                {
                    if (rule.CanBeUsedForBatchExecution == true)
                    {
                        withSupport.Add(rule);
                    }
                    else
                    {
                        withoutSupport.Add(rule);
                    }
                }

                if (withSupport.Count > 0)
                {
                    rulesSupportingBatches.Add(kvp.Key, withSupport);
                }

                if (withoutSupport.Count > 0)
                {
                    rulesNotSupportingBatches.Add(kvp.Key, withoutSupport);
                }
            }

            return (rulesSupportingBatches, rulesNotSupportingBatches);
        }

        /// <summary>
        /// Groups instances under the rule key that applies to them: the exact class-and-stereotype
        /// name first, then the first parent class name that has rules. Instances with no
        /// applicable key are left out of the map entirely.
        /// </summary>
        private Dictionary<string, List<AlfaInstance>> GetInstancesGroupedByApplicableRuleSets(AlfaInstArray instances, LocalRightsRuleDictionary rulesToGroupBy)
        {
            // instances without a class that specify any supported batched rule will be moved to one by one processing
            var ruleClassNameToInstancesMap = new Dictionary<string, List<AlfaInstance>>();
            foreach (AlfaInstance singleInstance in instances)
            {
                string? ruleClassNameKey = null;

                // has own rules defined
                var thisClass = singleInstance.ClassAndStereotypeName;
                if (rulesToGroupBy.ContainsKey(thisClass))
                {
                    ruleClassNameKey = thisClass;
                }
                else
                {
                    // has inherited rules to check
                    AlfaClassArray parentClasses = new AlfaClassArray();
                    singleInstance.Class.GetAllParents(parentClasses);

                    ruleClassNameKey = parentClasses
                        .Select(cls => cls.Name)
                        .FirstOrDefault(className => rulesToGroupBy.ContainsKey(className));
                }

                if (ruleClassNameKey != null)
                {
                    if (!ruleClassNameToInstancesMap.TryGetValue(ruleClassNameKey, out var list))
                    {
                        list = new List<AlfaInstance>();
                        ruleClassNameToInstancesMap.Add(ruleClassNameKey, list);
                    }
                    list.Add(singleInstance);
                }
            }

            return ruleClassNameToInstancesMap;
        }

        /// <summary>
        /// Runs the prepared batch query of each rule over the instances of its rule key, in chunks
        /// sized by the database. It returns the rights collected so far and the instances still to
        /// be decided: those without any batch rule, those whose rule group hit an error, and those
        /// no rule decided.
        /// </summary>
        private (AlfaInstArray instancesUnprocessedDueToErrors, InstanceRightsAccumulatingDictionary result) 
            ProcessRulesSupportingBatches(LocalRightsRuleDictionary rulesSupportingBatches, AlfaInstArray instances, LocalRightsRuleDictionary rulesNotSupportingBatches)
        {
            var accumulator = new InstanceRightsAccumulatingDictionary();

            var mapRuleClassNameToInstances = GetInstancesGroupedByApplicableRuleSets(instances, rulesSupportingBatches);

            var instancesUnprocessedDueToErrors = new AlfaInstArray();
            foreach (var imedInstanceNotProcessed in instances.Cast<AlfaInstance>().Except(mapRuleClassNameToInstances.Values.SelectMany(v => v)))
            {
                instancesUnprocessedDueToErrors.Add(imedInstanceNotProcessed);
            }

            foreach (var keyValuePairInstancesNameToRules in mapRuleClassNameToInstances)
            {
                string ruleClassName = keyValuePairInstancesNameToRules.Key;
                List<AlfaInstance> instanceOfCurrentRuleClass = keyValuePairInstancesNameToRules.Value;
                
                // apply rights per single rule
                foreach (var executableRule in rulesSupportingBatches[ruleClassName])
                {
                    AlfaDataSet successfulRuleExecutionResultDataSet = null;

                    bool isRuleBatchExecutionSuccessful = true;
                    // execute rule in batches
                    foreach (var valuesList in this.ms.DB.GetSizeAwareInExpressions(instanceOfCurrentRuleClass.Select(inst => inst.Reference)))
                    {
                        NameValueCollection ruleParms = new NameValueCollection();
                        // The placeholder in the stored batch query is replaced by the current
                        // chunk's list of references.
                        ruleParms.Add(LocalRuleToBatchModeConverter.ObjectsReferencesListPlaceholder, valuesList);
                        var ruleSql = AlfaSql.GetParametrizedSql(ms, executableRule.BatchQuery, AlfaReference.Empty, AlfaReference.Empty, ruleParms);

                        try
                        {
                            AlfaDataSet partialRuleDataSet = this.ms.GetDataSetSql(ruleSql);
                            if (successfulRuleExecutionResultDataSet == null)
                            {
                                successfulRuleExecutionResultDataSet = partialRuleDataSet;
                            }
                            else
                            {
                                // Partial results from later chunks are merged into the first
                                // chunk's dataset.
                                successfulRuleExecutionResultDataSet.MergeDataSet(partialRuleDataSet, true);
                            }
                        }
                        catch (Exception exc)
                        {
                            LogHelper.WriteWarning(LogSubjects.RightsRules,
                                $"Local rights rule batch execution failed. for rule '{executableRule.Name}'. " +
                                $"Marking rule as not suitable for batches.{Environment.NewLine}{exc.Message}");

                            // One failed chunk demotes the rule for good. The whole instance group
                            // is sent back for later processing, and the remaining chunks of this
                            // rule are skipped.
                            this.SetRuleNotSupportingBatches(executableRule, rulesNotSupportingBatches);
                            instancesUnprocessedDueToErrors.AddRange(keyValuePairInstancesNameToRules.Value);

                            isRuleBatchExecutionSuccessful = false;
                            break;
                        }
                    }
                    
                    if (isRuleBatchExecutionSuccessful)
                    {
                        AccessRights rightsFromCurrentRule = executableRule.Rights;
                        // Each returned row's first column is a reference that receives the rule's
                        // rights.
                        foreach (var ref2apply in successfulRuleExecutionResultDataSet.Rows.Select(row => row.GetReference(0)))
                        {
                            accumulator.ApplyRights(ref2apply, rightsFromCurrentRule);
                        }

                        // apply read rights when 'view'
                        if (executableRule.ExecutionType == RightsRuleExecutionType.View)
                        {
                            // For a View rule, instances of the group that no rule has given
                            // rights to so far get Read.
                            foreach (var ref2apply in instanceOfCurrentRuleClass.Where(el => !accumulator.ContainsKey(el.Reference)).Select(el => el.Reference))
                            {
                                accumulator.ApplyRights(ref2apply, AccessRights.Read);
                            }
                        }
                    }
                }


                // add instances to gather rights by code (solution handlers, etc.) execution
                foreach (var instance in instanceOfCurrentRuleClass.Where(el => !accumulator.ContainsKey(el.Reference)))
                {
                    instancesUnprocessedDueToErrors.Add(instance);
                }
            }

            return (instancesUnprocessedDueToErrors, accumulator);
        }

        /// <summary>
        /// Marks the rule as not usable for batches and moves it into the one-by-one set. When the
        /// rule has a stored row, the row's JSON is rewritten as well, so later loads also skip
        /// batching. The rule object is the one held in localRulesHash, so later splits see the
        /// change at once.
        /// </summary>
        private void SetRuleNotSupportingBatches(AlfaLocalRightsRuleExecutionInfo rule, LocalRightsRuleDictionary rulesNotSupportingBatches)
        {
            rule.CanBeUsedForBatchExecution = false;

            rulesNotSupportingBatches.Add(rule);

            if (AlfaReference.IsNullOrEmpty(rule.Reference))
            {
                return;
            }

            var ruleInstance = this.ms.GetInstance(rule.Reference);
            ruleInstance.PutValue(LOCAL_RULE_CONTENT_PROPERTY_NAME, AlfaJsonUtility.Serialize(rule));

            var instancesToUpdate = new AlfaInstArray();
            instancesToUpdate.Add(ruleInstance);
            this.ms.UpdateInstancesDirect(instancesToUpdate, false, false);
        }

        /// <summary>
        /// Decides one instance against a rule list using batch queries that cover all given
        /// instances. The three Hashtables are owned by the caller and shared across calls for
        /// different instances. rulesDs caches each rule's dataset, dsRefsHash caches its
        /// first-column reference list, and a null entry in both rulesDs and
        /// rulesNotSupportedInBatchesDs marks a rule that could not be run in batch form.
        /// </summary>
        private InstanceRightsAccumulatingDictionary ProcessRulesInBatches(AlfaInstArray insts, IList<AlfaLocalRightsRuleExecutionInfo> aRules, AlfaInstance anInst,
            Hashtable rulesNotSupportedInBatchesDs, Hashtable rulesDs, Hashtable dsRefsHash)
        {
            var accumulator = new InstanceRightsAccumulatingDictionary();

            for (int i = 0; i < aRules.Count; i++)
            {
                AlfaLocalRightsRuleExecutionInfo rule = aRules[i];

                bool assignRights = false;

                // Rules are identified by class name and rule name, for example "Order_OwnRule",
                // across all instances of one call.
                string hashKey = rule.ClassName + "_" + rule.Name;

                if (!rulesDs.ContainsKey(hashKey))
                {
                    AlfaRefArray refs = new AlfaRefArray();
                    for (int j = 0; j < insts.Count; j++)
                    {
                        refs.Add(insts[j].Reference);
                    }

                    var (ruleSql, ruleExecutedSuccessfully) = this.AdaptRuleQuery(rule.Query, rule.ClassName, refs);
                    if (ruleExecutedSuccessfully == false)
                    {
                        var message = string.Format(Tr.Translate(AlfaLog.AccessRightsRuleNotExecuted), rule.Name, rule.Query, ruleSql);
                        LogHelper.WriteWarning(LogSubjects.Core, message);
                        LogHelper.WriteDebug(LogSubjects.Query, "GetRightsBySolutionHandler -> ProcessRulesInBatches: " + message);
                        // The key is stored with a null value, so ContainsKey is true and the
                        // failing rule is not adapted again for the next instance.
                        rulesDs[hashKey] = null;
                        rulesNotSupportedInBatchesDs[hashKey] = null;
                        continue;
                    }

                    try
                    {
                        AlfaDataSet ds = ms.GetDataSetSql(ruleSql);

                        if (ds == null || ds.Columns.Count == 0)
                        {
                            var message = string.Format(Tr.Translate(AlfaLog.AccessRightsRuleNotExecuted), rule.Name, rule.Query, ruleSql);
                            LogHelper.WriteWarning(LogSubjects.Core, message);
                            LogHelper.WriteDebug(LogSubjects.Query, "GetRightsBySolutionHandler -> ProcessRulesInBatches: " + message);
                            rulesDs[hashKey] = null;
                            rulesNotSupportedInBatchesDs[hashKey] = null;
                            continue;
                        }

                        rulesDs[hashKey] = ds;
                    }
                    catch (Exception ex)
                    {
                        while (ex.InnerException != null)
                            ex = ex.InnerException;
                        errors.Add(string.Format(Tr.Translate(AlfaError.InvalidRightsRule), rule.Name) + "\r\n" + ex.Message);

                        // это условие добавлено для подстраховки - т.к. у нас правила могут со временем меняться
                        QuanoLix.LogHelper.WriteWarning(QuanoLix.LogSubjects.Core,
                              String.Format(AlfaCore.Tr.Translate(AlfaLog.AccessRightsRuleNotExecuted), rule.Name, rule.Query, ruleSql) +
                                          "\r\n" + String.Format(AlfaCore.Tr.Translate(AlfaLog.AccessRightsRuleNotExecutedBecauseOfException), ex.Message));

                        rulesDs[hashKey] = null;
                        rulesNotSupportedInBatchesDs[hashKey] = null;

                        continue;
                    }
                }

                AlfaDataSet ds1 = (AlfaDataSet)rulesDs[hashKey];

                if (ds1 != null)
                {
                    int idx = 0;
                    List<AlfaReference> l = dsRefsHash[hashKey] as List<AlfaReference>;

                    if (l == null)
                    {
                        // The first column's references are extracted once per rule and reused for
                        // every following instance.
                        l = ds1.GetColumnRefArray(idx).ToList();
                        dsRefsHash[hashKey] = l;
                    }

                    var contains = l.Contains(anInst.Reference);

                    // Membership decides just like the row count in the single-instance form:
                    // positive rules need the instance in the result, negative rules need it
                    // absent.
                    if (contains && rule.ResultType == QuanoLix.AlfaRuleResultType.Positive)
                        assignRights = true;
                    if (!contains && rule.ResultType == QuanoLix.AlfaRuleResultType.Negative)
                        assignRights = true;
                    if (assignRights)
                    {
                        accumulator.ApplyRights(anInst.Reference, rule.Rights);
                    }
                    else if (rule.ExecutionType == RightsRuleExecutionType.View)
                    {
                        accumulator.ApplyRights(anInst.Reference, AccessRights.Read);
                    }
                }
            }

            return accumulator;
        }

        /// <summary>
        /// Asks the manager's code handlers for rights. The multi-object handler is preferred, and
        /// if it throws, every instance is returned as unprocessed. Otherwise the single-object
        /// handler is called per instance, and instances whose call throws are skipped. Instances
        /// without an entry in the result are returned as unprocessed. Without a code executor or a
        /// handler, every instance comes back unprocessed.
        /// </summary>
        private (AlfaInstArray InstancesUnprocessedDueToErrors, InstanceRightsAccumulatingDictionary Result) GetRightsByCodeExecution(AlfaInstArray instances, AlfaReference aPersonRef)
        {
            var result = new InstanceRightsAccumulatingDictionary();


            if (this.CodeExecutor == null)
            {
                return (instances, result);
            }

            var batchExecutionMethodInfo = managerDef.Methods.FindByType(GET_MULTIOBJ_RIGHTS_METHOD_TYPE_NAME)?.MethodInfo;
            
            if (batchExecutionMethodInfo != null)
            {
                var args = new object[] { instances, aPersonRef };
                Hashtable batchExecutionResult;
                try
                {
                    batchExecutionResult = (Hashtable)this.CodeExecutor.Execute(ms.Context, batchExecutionMethodInfo, args, null);
                }
                catch (Exception exc)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc);

                    return (instances, result);
                }

                foreach (DictionaryEntry item in batchExecutionResult)
                {
                    result.Add((AlfaReference)item.Key, (AccessRights)item.Value);
                }
            }
            else
            {
                var singleObjExecutionMethodInfo = managerDef.Methods.FindByType(GET_SIGNLEOBJ_RIGHTS_METHOD_TYPE_NAME)?.MethodInfo;
                if (singleObjExecutionMethodInfo == null)
                {
                    return (instances, result);
                }

                foreach (AlfaInstance instance in instances)
                {
                    var args = new object[] { instance, aPersonRef };
                    try
                    {
                        var executionResult = (AccessRights)this.CodeExecutor.Execute(ms.Context, singleObjExecutionMethodInfo, args, null);
                        result.Add(instance.Reference, executionResult);
                    }
                    catch (Exception exc)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc);
                    }
                }
            }

            var instancesUnprocessedDueToErrors = new AlfaInstArray();
            foreach (var instance in instances.Cast<AlfaInstance>().Where(el => !result.ContainsKey(el.Reference)))
            {
                instancesUnprocessedDueToErrors.Add(instance);
            }

            return (instancesUnprocessedDueToErrors, result);
        }

        private Dictionary<AlfaReference, AccessRights> AssignDefaultAccessRightsToAllInstances(AlfaInstArray instances, AccessRights accessRights)
        {
            return instances.Cast<AlfaInstance>().ToDictionary(inst => inst.Reference, inst => accessRights);
        }

        /// <summary>
        /// Full batch pipeline: converted rules that support batches, then the remaining local
        /// rules instance by instance, then the code handlers. Each stage only receives the
        /// instances the stage before it left undecided. Instances that remain after all stages get
        /// None, which the caller treats as "use default object rights".
        /// </summary>
        private InstanceRightsAccumulatingDictionary GetAccessRightsByLocalRulesAndSolutionHandlerInFullBatchMode(AlfaInstArray insts, AlfaReference aPersonRef)
        {
            var result = new InstanceRightsAccumulatingDictionary();

            void addToResult(InstanceRightsAccumulatingDictionary partialResult)
            {
                foreach (var kvp in partialResult)
                {
                    result.Add(kvp.Key, kvp.Value);
                }
            }

            var rulesToProcessByTheSolutionHandler = new LocalRightsRuleDictionary();
            if (_isBatchExecutionOfConvertedLocalRulesEnabled == false)
            {
                // rules preparation for batch processing were not executed
                rulesToProcessByTheSolutionHandler = this.localRulesHash;
            }
            else
            {
                var (rulesSupportingBatches, rulesNotSupportingBatches) = this.SplitLocalRightsRulesByBatchSupport();

                rulesToProcessByTheSolutionHandler = rulesNotSupportingBatches;

                var (instancesLeft, rulesSupportingBatchesResult) = this.ProcessRulesSupportingBatches(rulesSupportingBatches, insts, rulesToProcessByTheSolutionHandler);

                insts = instancesLeft;
                result = rulesSupportingBatchesResult;

                if (insts.Count == 0)
                {
                    return result;
                }
            }


            // if there are any simple rules - execute them instance by instance
            if (insts.Count > 0 && rulesToProcessByTheSolutionHandler.Count > 0)
            {
                var (instacesNotProcessedByRule, singleExecResult) = this.GetRightsFromLocalRulesOneByOneInstance(insts, rulesToProcessByTheSolutionHandler);
                insts = instacesNotProcessedByRule;
                
                addToResult(singleExecResult);

                if (insts.Count == 0)
                {
                    return result;
                }
            }

            // execute custom solution handler there
            var (instancesNotProcessedByCode, codeExecutionRightsResult) = this.GetRightsByCodeExecution(insts, personRef);
            insts = instancesNotProcessedByCode;
            addToResult(codeExecutionRightsResult);

            if (insts.Count == 0)
            {
                return result;
            }

            foreach (var instance in insts.Cast<AlfaInstance>().Select(ins => ins.Reference))
            {
                result.ApplyRights(instance, AccessRights.None);
            }

            return result;
        }

        /// <summary>
        /// Runs rules that cannot be batched against each instance separately, using the instance
        /// as the base parameter. Rule errors are recorded and the rule is skipped for that
        /// instance. Instances that no rule decided are returned for the next stage.
        /// </summary>
        private (AlfaInstArray InstancesNotProcessedDueToErrors, InstanceRightsAccumulatingDictionary Result) GetRightsFromLocalRulesOneByOneInstance(AlfaInstArray insts, LocalRightsRuleDictionary rulesNotSupportingBatches)
        {
            var result = new InstanceRightsAccumulatingDictionary();

            var ruleClassNameToInstancesMap = GetInstancesGroupedByApplicableRuleSets(insts, rulesNotSupportingBatches);
            var instancesNotProcessed = new AlfaInstArray();

            // Apply local rules
            foreach (var keyValuePairInstancesNameToRules in ruleClassNameToInstancesMap)
            {
                string ruleClassName = keyValuePairInstancesNameToRules.Key;
                foreach (var executableRule in rulesNotSupportingBatches[ruleClassName])
                {
                    foreach (var instance in keyValuePairInstancesNameToRules.Value)
                    {
                        string parametrizedRuleSql = AlfaSql.GetParametrizedSql(ms, executableRule.Query, instance.Reference, AlfaReference.Empty);
                        AlfaDataSet ds;
                        try
                        {
                            ds = this.ms.GetDataSetSql(parametrizedRuleSql);
                        }
                        catch (Exception ex)
                        {
                            while (ex.InnerException != null)
                                ex = ex.InnerException;
                            errors.Add(string.Format(Tr.Translate("Invalid rights rule {0}:"), executableRule.Name) + "\r\n" + ex.Message);
                            continue;
                        }

                        var registerRights = false;

                        if (ds.Count > 0 && executableRule.ResultType == QuanoLix.AlfaRuleResultType.Positive)
                            registerRights = true;
                        if (ds.Count == 0 && executableRule.ResultType == QuanoLix.AlfaRuleResultType.Negative)
                            registerRights = true;

                        if (registerRights)
                        {
                            result.ApplyRights(instance.Reference, executableRule.Rights);
                        }
                        else if (executableRule.ExecutionType == RightsRuleExecutionType.View)
                        {
                            result.ApplyRights(instance.Reference, AccessRights.Read);
                        }
                    }
                }
            }

            foreach (var instance in insts.Cast<AlfaInstance>().Where(insta => !result.ContainsKey(insta.Reference)))
            {
                instancesNotProcessed.Add(instance);
            }
            return (instancesNotProcessed, result);
        }

        /// <summary>
        /// Simple solution-handler path for many instances. When simple batch mode is on, each
        /// instance is checked through ProcessRulesInBatches with the shared caches, and rules
        /// marked unsupported there are then run one by one. With batch mode off, every rule is run
        /// one by one. Every instance is then passed on to the code handler, and instances the
        /// handler does not return get None.
        /// </summary>
        private InstanceRightsAccumulatingDictionary GetRightsBySolutionHandler(AlfaInstArray insts, AlfaReference aPersonRef)
        {
            var result = new InstanceRightsAccumulatingDictionary();

            AlfaInstArray batchNotProcessedInsts = new AlfaInstArray();
            Hashtable rulesNotSupportedInBatchesDs = new Hashtable();
            Hashtable rulesDs = new Hashtable();
            Hashtable dsRefsHash = new Hashtable();

            LogHelper.WriteDebug(LogSubjects.Query, "GetRightsBySolutionHandler -> Process Local Rules (bProcessRulesInBatches = "
                + this._isBatchExecutionOfSimpleLocalRulesEnabled + ") - START ");
            DateTime start = DateTime.Now;

            // обрабатываем правила в пакетном режиме
            foreach (AlfaInstance inst in insts)
            {
                string instanceClassAndStereotypeName = inst.ClassAndStereotypeName;

                if (!localRulesHash.TryGetValue(instanceClassAndStereotypeName, out var rules))
                {
                    AlfaClassArray clsArray = new AlfaClassArray();
                    inst.Class.GetAllParents(clsArray);
                    foreach (var clsName in from AlfaClass cls in clsArray select cls.Name)
                    {
                        if (localRulesHash.TryGetValue(clsName, out rules))
                            break;
                    }
                }

                if (rules != null)
                {
                    if (this._isBatchExecutionOfSimpleLocalRulesEnabled)
                    {
                        result = this.ProcessRulesInBatches(insts, rules, inst, rulesNotSupportedInBatchesDs, rulesDs, dsRefsHash);
                    }

                    // если либо не во всех PPR для данного класса нашлись пакетные правила, либо совсем нет пакетных правил
                    if (rulesNotSupportedInBatchesDs.Count > 0 || !this._isBatchExecutionOfSimpleLocalRulesEnabled)
                    {
                        // проходим по непакетным правилам
                        for (int i = 0; i < rules.Count; i++)
                        {
                            AlfaLocalRightsRuleExecutionInfo rl = rules[i];

                            if (this._isBatchExecutionOfSimpleLocalRulesEnabled)
                            {
                                // если правило является пакетным, но не нашлось правила в пакетном ds, выполняем данное правило по одному
                                string hashKey = rl.ClassName + "_" + rl.Name;

                                // In batch mode only rules that failed to run in batch form are
                                // evaluated here. Rules whose batch dataset exists were already
                                // applied.
                                if (!rulesNotSupportedInBatchesDs.ContainsKey(hashKey))
                                    continue;
                            }

                            bool assignRights = false;

                            var unparametrized_query = rl.Query;
                            string query = AlfaSql.GetParametrizedSql(ms, unparametrized_query, inst.Reference, AlfaReference.Empty);

                            AlfaDataSet ds = null;
                            try
                            {
                                if (AlfaSqlParser.IsAQL(rl.Query) == false)
                                {
                                    ds = ms.GetDataSetSql(query);
                                }
                                else
                                {
                                    ds = ms.GetDataSet(query);
                                }

                                if (ds == null)
                                    continue;
                            }
                            catch (Exception ex)
                            {
                                while (ex.InnerException != null)
                                    ex = ex.InnerException;
                                errors.Add(string.Format(Tr.Translate("Invalid rights rule {0}:"), rl.Name) + "\r\n" + ex.Message);
                                continue;
                            }
                            if (ds.Count > 0 && rl.ResultType == QuanoLix.AlfaRuleResultType.Positive)
                                assignRights = true;
                            if (ds.Count == 0 && rl.ResultType == QuanoLix.AlfaRuleResultType.Negative)
                                assignRights = true;
                            if (assignRights)
                            {
                                result.ApplyRights(inst.Reference, rl.Rights);
                            }
                            else if (rl.ExecutionType == RightsRuleExecutionType.View)
                            {
                                result.ApplyRights(inst.Reference, AccessRights.Read);
                            }
                        }
                    }
                }

                // Each instance is queued for the code handler, whether or not a rule gave it
                // rights.
                batchNotProcessedInsts.Add(inst);
            }

            DateTime end = DateTime.Now;
            long s = (long)LogSubjects.Query;
            LogHelper.WriteDebug((LogSubjects)s, $"GetRightsBySolutionHandler -> Process Local Rules (ProcessRulesInBatches = {this._isBatchExecutionOfSimpleLocalRulesEnabled}) - END: {(end - start).TotalSeconds} seconds");

            if (batchNotProcessedInsts.Count > 0)
            {
                List<AlfaReference> refArray = new List<AlfaReference>();
                if (CodeExecutor != null)
                {
                    try
                    {
                        AlfaMethod meth = managerDef.Methods.FindByType(GET_SIGNLEOBJ_RIGHTS_METHOD_TYPE_NAME);
                        if (meth != null && meth.MethodInfo != null)
                        {
                            // The multi-object method is looked up by a fixed type name in the
                            // assembly that holds the single-object handler. It is invoked once
                            // for all queued instances.
                            var batchMethod = meth.MethodInfo.Module.Assembly.GetType("ITPlanSolution.SolutionRightsManager").GetMethod("OnGetMultipleObjectsRights");
                            object[] args = new object[2];
                            args[0] = batchNotProcessedInsts;
                            args[1] = aPersonRef;
                            Hashtable multipleInstancesRights = (Hashtable)CodeExecutor.Execute(ms.Context, batchMethod, args, null);
                            foreach (DictionaryEntry dei in multipleInstancesRights)
                            {
                                AlfaReference aRef = (AlfaReference)dei.Key;
                                AccessRights access = (AccessRights)dei.Value;

                                refArray.Add(aRef);
                                result.ApplyRights(aRef, access);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                    }
                }

                foreach (AlfaInstance inst in batchNotProcessedInsts)
                {
                    if (!refArray.Contains(inst.Reference))
                    {
                        // Instances the handler returned no entry for are set to None.
                        result[inst.Reference] = AccessRights.None;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fallback rights from responsibility. Master applies when the class has neither
        /// responsibility property, when neither property holds a value, when the person is the
        /// responsible user, or when one of the person's groups is responsible. Otherwise Read.
        /// Example: the responsible groups are {G1} and the user is in {G2}, with G1 ConsistsOf G2.
        /// With Inheritance on, the expanded set contains G2, so the result is Master.
        /// </summary>
        private AccessRights GetDefaultObjectRights(AlfaInstance anInst, AlfaReference aPersonRef)
        {
            AlfaReference responsibleUser = AlfaReference.Empty;
            AlfaRefArray responsibleUserGroups = new AlfaRefArray();

            AlfaProperty pr1 = anInst.Class.GetProperty("ResponsibleUser");
            AlfaProperty pr2 = anInst.Class.GetProperty("ResponsibleUserGroups");
            if (pr1 == null && pr2 == null)
                return AccessRights.Master;

            if (pr1 != null)
            {
                AlfaRefValue rval = anInst.GetRefValue(pr1.Name);
                if (rval != null && rval.Defined())
                {
                    responsibleUser = rval.Datum;
                }
            }

            if (pr2 != null)
            {
                AlfaRefCValue cval = anInst.GetRefCValue(pr2.Name);
                if (cval != null && cval.Defined())
                {
                    responsibleUserGroups.Set(cval.Datum);
                }
            }

            if (responsibleUser.IsEmpty && responsibleUserGroups.Count == 0)
                return AccessRights.Master;

            if (!responsibleUser.IsEmpty && responsibleUser.Equals(aPersonRef))
                return AccessRights.Master;

            // A user with no groups skips the group checks and gets Read unless the checks above
            // gave Master.
            if (responsibleUserGroups.Count != 0 && userGroups.Count != 0)
            {
                // если объект отнесен к группе пользователя, то возвращаем Master
                if (responsibleUserGroups.Intersection(userGroups).Count != 0)
                    return AccessRights.Master;
                // проверяется наследование
                if (managerDef.Inheritance)
                {
                    // Expands the responsible groups downwards through ConsistsOf. This is the
                    // opposite direction to GetUserVirtualUserGroups, which expands the user's
                    // groups upwards through BelongsTo.
                    responsibleUserGroups = GetAllObjectsRecursive(responsibleUserGroups, "ConsistsOf");
                    if (responsibleUserGroups.Intersection(userGroups).Count != 0)
                        return AccessRights.Master;
                }
                // проверяется распространение
                if (managerDef.Propagation)
                {
                    // When Inheritance is also on, this expansion starts from the already expanded
                    // set.
                    responsibleUserGroups = GetAllObjectsRecursive(responsibleUserGroups, "BelongsTo");
                    if (responsibleUserGroups.Intersection(userGroups).Count != 0)
                        return AccessRights.Master;
                }
            }
            return AccessRights.Read;
        }

        /// <summary>
        /// Follows each class's RightsPath reference property until it reaches a class without one,
        /// an unknown class, or an undefined or non-reference value, and returns the last reference
        /// reached. Instances in the active in-memory transaction are read from memory, so unsaved
        /// path changes count. Example: class A with RightsPath pointing to B, where B has none,
        /// returns the referenced B.
        /// </summary>
        public AlfaReference GetReferenceByClassRightsPath(AlfaReference aSemRef)
        {
            while (true)
            {
                AlfaClass cls = ms.FindClassById(aSemRef.ClassId);
                if (cls == null)
                    return aSemRef;
                if (cls.RightsPath == "")
                    return aSemRef;

                AlfaMemTransaction mt = ms.GetActiveTransaction();
                if (mt != null)
                {
                    AlfaInstRefArray refs = new AlfaInstRefArray();
                    mt.GetTransactionInstances(refs);
                    AlfaInstRef r = refs.Find(aSemRef);
                    if (r != null && r.Instance != null)
                    {
                        AlfaValue aVal3 = r.Instance.GetValue(cls.RightsPath);
                        if (aVal3 == null || !aVal3.Defined() || !aVal3.IsReference())
                            return aSemRef;
                        aSemRef = ((AlfaRefValue)aVal3).Datum;
                        continue;
                    }
                }

                AlfaSql sql = new AlfaSql(cls.Name, cls.RightsPath);
                // The reference is embedded as a quoted RefStr literal for the database lookup.
                sql.Where = "RefStr = '" + aSemRef + "'";
                AlfaDataSet ds = ms.GetDataSet(sql);
                if (ds.Count == 0)
                    return aSemRef;
                AlfaValue aVal = ds.GetValue(0, cls.RightsPath);
                if (aVal == null || !aVal.Defined() || !aVal.IsReference())
                    return aSemRef;
                aSemRef = ((AlfaRefValue)aVal).Datum;
            }
        }

        /// <summary>
        /// False when no in-memory transaction is active.
        /// </summary>
        public bool IsInstanceNew(AlfaReference aRef)
        {
            AlfaMemTransaction mt = ms.GetActiveTransaction();
            if (mt == null)
                return false;
            return mt.IsInstanceNew(aRef);
        }

        /// <summary>
        /// New instances always pass. Otherwise the result is true unless every NoAccess bit is set
        /// in the resolved rights.
        /// </summary>
        public bool HasAccessRights(AlfaReference aRef)
        {
            if (IsInstanceNew(aRef))
                return true;
            if ((GetInstanceRights(aRef) & AccessRights.NoAccess) != AccessRights.NoAccess)
                return true;
            return false;
        }

        public bool HasEditRights(AlfaReference aRef)
        {
            if (IsInstanceNew(aRef))
                return true;
            if ((GetInstanceRights(aRef) & AccessRights.Edit) == AccessRights.Edit)
                return true;
            return false;
        }

        /// <summary>
        /// Instances new in the transaction get Read|Edit|Delete. The others go through the bulk
        /// overload inside one invocation data that covers all given references. TryAdd keeps the
        /// value added first when a reference appears twice.
        /// </summary>
        public Dictionary<AlfaReference, AccessRights> GetInstanceAccessRights(AlfaRefArray aSemRefs)
        {
            var result = new InstanceRightsAccumulatingDictionary();
            AlfaRefArray freshRefs = new AlfaRefArray();
            foreach (AlfaReference r in aSemRefs)
            {
                if (IsInstanceNew(r))
                    result.Add(r, AccessRights.Read | AccessRights.Edit | AccessRights.Delete);
                else
                    freshRefs.Add(r);
            }

            var isRootCall = false;

            if (_invocationData.Value == null)
            {
                isRootCall = true;

                InitializeInvocationData(aSemRefs);
            }

            try
            {
                var rightsByRefs = GetInstanceRights(freshRefs);
                foreach (KeyValuePair<AlfaReference, AccessRights> kvp in rightsByRefs)
                {
                    result.TryAdd(kvp.Key, kvp.Value);
                }
            }
            finally
            {
                if (isRootCall)
                    _invocationData.Value = null;
            }

            return result;
        }


        /// <summary>
        /// Resolves each non-new reference separately, with all of them sharing one invocation
        /// data. Dictionary.Add throws if the array holds the same reference twice.
        /// </summary>
        public Dictionary<AlfaReference, bool> HasEditRights(AlfaRefArray aSemRefs)
        {
            Dictionary<AlfaReference, bool> result = new Dictionary<AlfaReference, bool>();
            AlfaRefArray freshRefs = new AlfaRefArray();
            foreach (AlfaReference r in aSemRefs)
            {
                if (IsInstanceNew(r))
                    result.Add(r, true);
                else
                    freshRefs.Add(r);
            }

            var isRootCall = false;

            if (_invocationData.Value == null)
            {
                isRootCall = true;

                InitializeInvocationData(aSemRefs);
            }

            try
            {
                foreach (AlfaReference r in freshRefs)
                {
                    bool hasRights = (GetInstanceRights(r) & AccessRights.Edit) == AccessRights.Edit;
                    result.Add(r, hasRights);
                }
            }
            finally
            {
                if (isRootCall)
                    _invocationData.Value = null;
            }

            return result;
        }

        /// <summary>
        /// Same pattern as the bulk HasEditRights, but tests the Read bit.
        /// </summary>
        public Dictionary<AlfaReference, bool> HasReadAccessRights(AlfaRefArray aSemRefs)
        {
            Dictionary<AlfaReference, bool> result = new Dictionary<AlfaReference, bool>();
            AlfaRefArray freshRefs = new AlfaRefArray();
            foreach (AlfaReference r in aSemRefs)
            {
                if (IsInstanceNew(r))
                    result.Add(r, true);
                else
                    freshRefs.Add(r);
            }

            var isRootCall = false;

            if (_invocationData.Value == null)
            {
                isRootCall = true;

                InitializeInvocationData(aSemRefs);
            }

            try
            {
                foreach (AlfaReference r in freshRefs)
                {
                    bool hasRights = (GetInstanceRights(r) & AccessRights.Read) == AccessRights.Read;
                    result.Add(r, hasRights);
                }
            }
            finally
            {
                if (isRootCall)
                    _invocationData.Value = null;
            }

            return result;
        }

        /// <summary>
        /// Uses the edit-lock flag preloaded for the outer call and falls back to the workflow
        /// manager for references outside it. It must run while invocation data is set, because
        /// Value is dereferenced without a null check.
        /// </summary>
        private bool HasDeniedExclusiveEditRights(AlfaReference anRef)
        {
            if (_invocationData.Value.InstancesWithExplicitlyDeniedEditRights.TryGetValue(anRef, out var value))
                return value;

            return AlfaWorkflowManager.HasDeniedExclusiveEditRights(ms, anRef, personRef);
        }

        /// <summary>
        /// True for new instances or when the resolved rights contain Delete. errMsg is not
        /// assigned.
        /// </summary>
        public bool HasDeleteRights(AlfaReference aRef, ref string errMsg)
        {
            if (IsInstanceNew(aRef))
                return true;
            if ((GetInstanceRights(aRef) & AccessRights.Delete) == AccessRights.Delete)
                return true;
            return false;
        }

        /// <summary>
        /// Only the ResponsibleUser property counts. ResponsibleUserGroups alone does not give a
        /// class rights support.
        /// </summary>
        public bool ClassHasRightsSupport(int aClassId)
        {
            AlfaClass cls = ms.FindClassById(aClassId);
            if (cls == null)
                return false;
            if (cls.GetProperty("ResponsibleUser") != null)
                return true;
            return false;
        }

        /// <summary>
        /// Can be called more than once. It disposes the semaphore, removes the view-save
        /// subscription and drops the model source; after that, any method that touches ms fails.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _basicDataUpdateSemaphore.Dispose();

            if (ms.ViewManager != null)
            {
                ms.ViewManager.OnSavedIntoDatabase -= this.OnSavedIntoDatabaseViewDefinitions;
            }

            ms = null;

            _disposed = true;
        }

        private bool _disposed = false;

        /// <summary>
        /// Regenerates the prepared batch rules only when the rights manager definition itself is
        /// among the changed saved views.
        /// </summary>
        private void OnSavedIntoDatabaseViewDefinitions(object sender, EventArgs e)
        {
            var viewDef = ms.ViewManager?.GetXmlObjectDef(RIGHTS_MANAGER_DEF_NAME);
            if (viewDef == null || viewDef.Changed == false)
            {
                return;
            }

            this.PrepareLocalRulesForBatchExecution();
        }

        /// <summary>
        /// Per-call data: the edit-lock denial flag and the preloaded instance (null when it could
        /// not be loaded) for each reference of the outer call.
        /// </summary>
        private record InvocationData(Dictionary<AlfaReference, bool> InstancesWithExplicitlyDeniedEditRights,
            Dictionary<AlfaReference, AlfaInstance?> Instances);

        /// <summary>
        /// True when the model defines the rules info class. It gates the Full batch mode and the
        /// view-save subscription.
        /// </summary>
        private bool _isConvertedRulesInfoClassDefined;
        /// <summary>
        /// Full mode: local rules are loaded from stored info rows, and bulk rechecks use the
        /// converted batch pipeline.
        /// </summary>
        private bool _isBatchExecutionOfConvertedLocalRulesEnabled;
        /// <summary>
        /// Simple mode: GetRightsBySolutionHandler for many instances adapts each rule query into a
        /// batch query at runtime.
        /// </summary>
        private bool _isBatchExecutionOfSimpleLocalRulesEnabled;
    }
}
