/*
 * Serves an integration-configuration class in the presentation layer and loads the repository
 * connection settings that the integration works from. The handler fills the list's data set and
 * its Create button, and on a "CreateAsCopy" action it clones a source instance into a new one.
 * APIRepositoryConfig reads the main XML object and substitutes server variables before
 * deserializing it. It then resolves each connection's proxy and, in GetConfig, links each
 * connection to its database connection record by name. The other types are plain carriers for XML
 * and JSON shapes, analytics metrics and dimensions, and the settings passed between integration
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using ITPlanSolution.API;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System.Data;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// Methods here are bound to presentation-object events by their attributes, not called
    /// directly, so a method's name and parameter list must match what the attribute declares.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PO_CONF_APIGEE_INTEGRATION : AlfaExecutable
    {
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // If the reference's class id resolves to no class, the handler returns before
                // touching the button or the data set, so the view keeps whatever data it already
                // had.
                var xClass = Cntx.FindClassById(anObject.BaseReference.ClassId);
                if (xClass is null) 
                    return;
            
                AlfaButton button = anObject.FindButtonByName("Create");
                if (button != null)
                {
                    // The button is pointed at the concrete class of this view, so Create builds
                    // instances of that class. The caption is the translated word, the class's
                    // translated caption and an ellipsis; a class captioned "Connection" gives
                    // "Create Connection...".
                    button.ClassName = xClass.Name;
                    button.Caption = ExtensionsTr.Translate("Create", true) + " " + CommonUtil.GetClassTrCaption(xClass) + "...";
                }

                // The rows come from the helper keyed by the class name, and the whole data set of
                // the presentation object is replaced by the result.
                AlfaDataSet ds = Briritor.Extensions.Helpers.AlfaUtils.GetIntegrationConfigDisplaySet(xClass.Name, Cntx, false);
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the helper, is recorded on the presentation
                // object's error state instead of propagating to the caller.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only the "CreateAsCopy" action does anything. Any other action name returns
                // without changes or errors.
                if (anInfo.Name == "CreateAsCopy")
                {
                    AlfaInstance srcInstance = Cntx.GetInstance(aSrcRef);
                    // A source reference that no longer resolves raises a translated error, which
                    // the catch below turns into the object's error state.
                    if (srcInstance == null)
                        throw new AlfaSolutionException(SolTr.Translate("Selected connection no longer exists."));

                    // An instance already on the action info is reused; otherwise a new one of the
                    // source's class is created. Either way it is written back to anInfo.Instance
                    // so the caller gets the copy.
                    AlfaInstance targetInst = anInfo.Instance;
                    if(targetInst == null)
                        targetInst = Cntx.CreateInstance(srcInstance.Class.Name);

                    anInfo.Instance = targetInst;
                    //copy the attribut value (key attribut values should not be copied)
                    Cntx.ModelSource.CopyInstance(srcInstance, targetInst, "Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Connection,Organization,DeployedEnvironments,ConsiderRevision,ProxyNameTemplate");

                    // Name is not in the copy list above, so it is set here from the source name
                    // with an untranslated prefix; a source named "Orders" gives "Copy of Orders".
                    targetInst.PutValue("Name", "Copy of " + Cntx.GetStrValue(srcInstance, "Name"));

                    // This runs after the attribute copy, so the release status set here is not
                    // overwritten by copied values.
                    ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, targetInst);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }

    
    /// <summary>
    /// JSON shape of the properties object attached to each dimension and metric in an analytics
    /// schema.
    /// </summary>
    public class SchemaProperties
    {
        [JsonProperty("createTime")]
        public DateTime createTime { get; set; }

        [JsonProperty("custom")]
        public string custom { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }

    }

    public class SchemaDimension
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("properties")]
        public SchemaProperties Properties { get; set; }
    }

    public class SchemaMetric
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("properties")]
        public SchemaProperties Properties { get; set; }
    }

    /// <summary>
    /// Top level of an analytics schema in JSON, holding dimensions and metrics with their
    /// properties. Entries under "meta" are kept untyped.
    /// </summary>
    public class Analytics
    {
        [JsonProperty("dimensions")]
        public IList<SchemaDimension> dimensions { get; set; }

        [JsonProperty("meta")]
        public IList<object> meta { get; set; }

        [JsonProperty("metrics")]
        public IList<SchemaMetric> metrics { get; set; }

    }

    public class MetricsAndDimensions
    {
        /// <summary>
        /// Both lists start empty, not null, so callers can add to them without checking first.
        /// </summary>
        public MetricsAndDimensions()
        {
            Metrics = new List<ApigeeMetric>();
            Dimensions = new List<ApigeeDimension>();
        }
        public List<ApigeeMetric> Metrics { get; set; }
        public List<ApigeeDimension> Dimensions { get; set; }
    }

    public class EnvMetricAndDimnetion
    {
        public EnvMetricAndDimnetion()
        {
            // The dictionary starts empty, not null. Each string key maps to its own
            // MetricsAndDimensions, so lists under different keys never share entries.
            EnvDimensionMetric = new Dictionary<string, MetricsAndDimensions>();
        }

        public Dictionary<string, MetricsAndDimensions> EnvDimensionMetric { get; set; }
    }

    [XmlRoot(ElementName = "AdditionalProxy")]
    public class AdditionalProxy
    {

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "url")]
        public string Url { get; set; }

        [XmlAttribute(AttributeName = "user")]
        public string User { get; set; }

        [XmlAttribute(AttributeName = "password")]
        public string Password { get; set; }

        [XmlAttribute(AttributeName = "domain")]
        public string Domain { get; set; }
    }

    [XmlRoot(ElementName = "AdditionalProxies")]
    public class AdditionalProxies
    {

        [XmlElement(ElementName = "AdditionalProxy")]
        public List<AdditionalProxy> AdditionalProxy { get; set; }
    }

    /// <summary>
    /// XML shape of a proxy element with its connection attributes and an optional nested list of
    /// named additional proxies.
    /// </summary>
    [XmlRoot(ElementName = "Proxy")]
    public class Proxy
    {

        [XmlElement(ElementName = "AdditionalProxies")]
        public AdditionalProxies AdditionalProxies { get; set; }

        [XmlAttribute(AttributeName = "url")]
        public string Url { get; set; }

        [XmlAttribute(AttributeName = "user")]
        public string User { get; set; }

        [XmlAttribute(AttributeName = "password")]
        public string Password { get; set; }

        [XmlAttribute(AttributeName = "domain")]
        public string Domain { get; set; }
    }

    /// <summary>
    /// One XML mapping row that pairs a repository asset type with a stereotype and a handover
    /// status.
    /// </summary>
    [XmlRoot(ElementName = "AssetTypeMapping")]
    public class AssetTypeMapping
    {

        [XmlAttribute(AttributeName = "RepositoryAssetType")]
        public string RepositoryAssetType { get; set; }

        [XmlAttribute(AttributeName = "HandoverStatus")]
        public string HandoverStatus { get; set; }

        [XmlAttribute(AttributeName = "BriritorStereotype")]
        public string BriritorStereotype { get; set; }
    }

    [XmlRoot(ElementName = "AssetTypeMappings")]
    public class AssetTypeMappings
    {

        [XmlElement(ElementName = "AssetTypeMapping")]
        public List<AssetTypeMapping> AssetTypeMapping { get; set; }

        /// <summary>
        /// Returns the stereotype of the first row whose RepositoryAssetType equals the argument
        /// exactly, case included. It returns null when no list was loaded or no row matches. Each
        /// row searched must have a non-null RepositoryAssetType, because Equals is called on it.
        /// </summary>
        public string GetBriritorStereotype(string APIRepositoryAssetType)
        {
            if (this.AssetTypeMapping != null)
            {
                return AssetTypeMapping.Where(s => s.RepositoryAssetType.Equals(APIRepositoryAssetType)).Select(s => s.BriritorStereotype).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// This is the reverse lookup of GetBriritorStereotype, with the same first-match and null
        /// rules.
        /// </summary>
        public string GetRepositoryStereotype(string BriritorStereotype)
        {
            if (this.AssetTypeMapping != null)
            {
                return AssetTypeMapping.Where(s => s.BriritorStereotype.Equals(BriritorStereotype)).Select(s => s.RepositoryAssetType).FirstOrDefault();
            }
            return null;
        }
    }

    /// <summary>
    /// One repository connection from the XML. The public fields below carry no XML attributes and
    /// are filled at load time by GetConfig or GetConnection.
    /// </summary>
    [XmlRoot(ElementName = "RepositoryConnection")]
    public class RepositoryConnection
    {
        /// <summary>
        /// Set from the Proxy attribute after deserializing. It stays null when that attribute is
        /// "None".
        /// </summary>
        public Briritor.Extensions.Helpers.ProxyDetail ActiveProxyInfo;
        /// <summary>
        /// This field and the two after the next one are copied from the matching database
        /// connection record in GetConfig. They stay null when no record matches, and GetConfig
        /// then drops the connection.
        /// </summary>
        public string databaseConnection;
        public string databaseConnectionName;
        public ApigeeDataConnection apigeeDataConnection;
        public ApigeeDBConnection IntegrationConnection;
        [XmlElement(ElementName = "AssetTypeMappings")]
        public AssetTypeMappings AssetTypeMappings { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Repository")]
        public string Repository { get; set; }

        [XmlAttribute(AttributeName = "ServerUrl")]
        public string ServerUrl { get; set; }

        [XmlAttribute(AttributeName = "ServiceViewURL")]
        public string ServiceViewURL { get; set; }

        [XmlAttribute(AttributeName = "UserName")]
        public string UserName { get; set; }

        [XmlAttribute(AttributeName = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// The three integer attributes take the value 0 when the XML omits them.
        /// </summary>
        [XmlAttribute(AttributeName = "Timeout")]
        public int Timeout { get; set; }

        [XmlAttribute(AttributeName = "PageSize")]
        public int PageSize { get; set; }

        [XmlAttribute(AttributeName = "MaxThreadCount")]
        public int MaxThreadCount { get; set; }

        /// <summary>
        /// A blank value selects the config-wide proxy, "None" selects no proxy, and any other
        /// value names an additional proxy to look up.
        /// </summary>
        [XmlAttribute(AttributeName = "Proxy")]
        public string Proxy { get; set; }
    }

    [XmlRoot(ElementName = "RepositoryConnections")]
    public class RepositoryConnections
    {
        public RepositoryConnections()
        {
            // The list starts non-null, so a RepositoryConnections element with no children yields
            // an empty list rather than null.
            RepositoryConnection = new List<RepositoryConnection>();
        }
        [XmlElement(ElementName = "RepositoryConnection")]
        public List<RepositoryConnection> RepositoryConnection { get; set; }
    }

    
    [XmlRoot(ElementName = "APIRepositoryConfig")]
    public class APIRepositoryConfig
    {
        [XmlElement(ElementName = "RepositoryConnections")]
        public RepositoryConnections RepositoryConnections { get; set; }

        [XmlElement(ElementName = "Proxy")]
        public ProxyInfo Proxy { get; set; }
        
        /// <summary>
        /// Has no XML binding attribute of its own. GetConfig fills it from a separate XML object
        /// after the main config is deserialized.
        /// </summary>
        public ServiceResourceMapping ServiceResourceMapping { get; set; }

        /// <summary>
        /// Builds the full working config in a fixed order: load and substitute variables, check
        /// connections, load the resource mapping, resolve proxies, fetch all database records in
        /// one query, link them, then filter. The final filters depend on the linking step, because
        /// connections left without a database record name are removed.
        /// </summary>
        public static APIRepositoryConfig GetConfig(IAlfaContext aCntx, bool validate = false)
        {
            List<string> missingVarNames = new List<string>();
            APIRepositoryConfig config;

            AlfaXmlObject configXML = CommonUtils.GetXmlObject(aCntx, ApigeeConstant.ConfigName);
            if (configXML == null)
                throw new AlfaSolutionException(String.Format("The XML object '{0}' cannot be found.".Translate(true), ApigeeConstant.ConfigName));

            try
            {
                // Unresolved server variables are collected in missingVarNames rather than thrown.
                // The throw below is raised inside the try, so its message reaches the caller
                // wrapped with the parsing-error prefix.
                config = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, configXML, missingVarNames).XmlDeserialize<APIRepositoryConfig>();
                if (missingVarNames.Count > 0)
                    throw new Exception(String.Format("Invalid server variable(s) found in the configuration: {0}.".Translate(true), string.Join(", ", missingVarNames)));
            }
            catch (Exception ex)
            {
                // Every failure from substitution, deserialization or variable checking becomes
                // one AlfaDataGetterException whose message combines those of all inner
                // exceptions.
                throw new AlfaDataGetterException(("Error while parsing the XML object APIRepositoryConfig: " + ex.GetCombinedMessageFromAllExceptions()).Translate(true));
            }

            if (config.RepositoryConnections == null)
                throw new AlfaDataGetterException("Please specify a valid definition for the XML attribute RepositoryConnection in the XML object.".Translate(true)) ;

            //Get Resource mapping
            AlfaXmlObject ResourceXML = CommonUtils.GetXmlObject(aCntx, "ServiceResourceMapping");

            // Like the main config, this object must exist. If ServiceResourceMapping
            // is absent, the load fails with a clear error.
            if (ResourceXML == null)
                throw new AlfaSolutionException(String.Format("The XML object '{0}' cannot be found.".Translate(true), "ServiceResourceMapping"));
            config.ServiceResourceMapping = ResourceXML.XmlDef.XmlDeserialize<ServiceResourceMapping>();

            foreach (var connection in config.RepositoryConnections.RepositoryConnection)
            {
                // A connection with a blank Proxy takes config.Proxy, which is null when the XML
                // has no Proxy element. "None" leaves ActiveProxyInfo null, and other values are
                // looked up among the additional proxies.
                if (string.IsNullOrWhiteSpace(connection.Proxy))
                    connection.ActiveProxyInfo = config.Proxy;
                else if(!connection.Proxy.Equals("None"))
                    connection.ActiveProxyInfo = config.Proxy.GetAdditionalProxy(connection.Proxy);
            }
            // The query runs for every connection name, blank ones included. Blank names are
            // rejected only in the loop below, after the query.
            var list = DBQuery.GetDBConnectionByConfigName(config.RepositoryConnections.RepositoryConnection.Select(s => s.Name).ToList(), aCntx);

            foreach (var con in config.RepositoryConnections.RepositoryConnection)
            {
                // A connection with a blank name aborts the whole load instead of being skipped.
                if (string.IsNullOrWhiteSpace(con.Name))
                    throw new AlfaDataGetterException("Provide a valid connection name in the XML object ApigeeConfig.".Translate(true));

                // Records are matched by exact, case-sensitive equality of their Connection field
                // with the configured name, and the first match wins.
                var dbConnection = list.FirstOrDefault(s => s.Connection.Equals(con.Name));
                if (dbConnection != null)
                {
                    con.databaseConnection = dbConnection.REFSTR;
                    con.databaseConnectionName = dbConnection.Name;
                    con.IntegrationConnection = dbConnection;
                }
            }

            // With validate set, the load fails only when the query found no records at all. A
            // list that later filters down to zero connections still passes.
            if (validate && list.Count == 0)
                throw new AlfaDataGetterException("Define at least one integration connection.".Translate(true));
            

            // Keeps only connections whose Repository is exactly "Apigee", case included, and then
            // drops those left unlinked. For three connections where one names another repository
            // and one has no record, one connection remains.
            config.RepositoryConnections.RepositoryConnection.RemoveAll(s => !s.Repository.Equals("Apigee"));
            // remove deleted connections
            config.RepositoryConnections.RepositoryConnection.RemoveAll(s => string.IsNullOrWhiteSpace(s.databaseConnectionName));

            return config;
        }

        /// <summary>
        /// Runs the same load, variable check and repository filter as GetConfig. It does not load
        /// the resource mapping, resolve proxies or link database records, so those fields stay
        /// null on every returned connection.
        /// </summary>
        public static APIRepositoryConfig GetSimpleConfig(IAlfaContext aCntx)
        {
            List<string> missingVarNames = new List<string>();

            AlfaXmlObject configXML = CommonUtils.GetXmlObject(aCntx, ApigeeConstant.ConfigName);
            if(configXML == null)
                throw new AlfaSolutionException(String.Format("The XML object '{0}' cannot be found.".Translate(true), ApigeeConstant.ConfigName));

            APIRepositoryConfig config;
            try
            {
                config = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, configXML, missingVarNames).XmlDeserialize<APIRepositoryConfig>();
                if (missingVarNames.Count > 0)
                    throw new Exception(String.Format("Invalid server variable(s) found in the configuration: {0}.".Translate(true), string.Join(", ", missingVarNames)));
            }
            catch (Exception ex)
            {
                throw new AlfaDataGetterException(("Error while parsing the XML object APIRepositoryConfig: " + ex.GetCombinedMessageFromAllExceptions()).Translate(true));
            }

            if (config.RepositoryConnections == null)
                throw new AlfaDataGetterException("Please specify a valid definition for the XML attribute RepositoryConnection in the XML object.".Translate(true));

            config.RepositoryConnections.RepositoryConnection.RemoveAll(s => !s.Repository.Equals("Apigee"));

            return config;
        }

        /// <summary>
        /// Unlike GetConfig, unresolved server variables do not fail here, and there is no
        /// repository filter or database linking. Proxies are resolved the same way. The first
        /// connection whose Name equals connectionName exactly is returned, or null if none does.
        /// </summary>
        public static RepositoryConnection GetConnection(IAlfaContext aCntx, string connectionName)
        {
            List<string> missingVarNames = new List<string>();

            AlfaXmlObject configXML = CommonUtils.GetXmlObject(aCntx, ApigeeConstant.ConfigName);
            if (configXML == null)
                throw new AlfaSolutionException(String.Format("The XML object '{0}' can not be found.".Translate(true), ApigeeConstant.ConfigName));

            APIRepositoryConfig config;
            try
            {
                config = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, configXML, missingVarNames).XmlDeserialize<APIRepositoryConfig>();
            }
            catch (Exception ex)
            {
                throw new AlfaDataGetterException(String.Format("Error while parsing the XML object {0}: {1}".Translate(true), ApigeeConstant.ConfigName, ex.GetCombinedMessageFromAllExceptions()));
            }

            if (config.RepositoryConnections == null)
                throw new AlfaDataGetterException("Please specify a valid definition for the XML attribute RepositoryConnection in the XML object.".Translate(true));

            foreach (var connection in config.RepositoryConnections.RepositoryConnection)
            {
                if (string.IsNullOrWhiteSpace(connection.Proxy))
                    connection.ActiveProxyInfo = config.Proxy;
                else if (!connection.Proxy.Equals("None"))
                    connection.ActiveProxyInfo = config.Proxy.GetAdditionalProxy(connection.Proxy);
            }
            return config.RepositoryConnections.RepositoryConnection.FirstOrDefault(con => con.Name.Equals(connectionName));

        }


        /// <summary>
        /// Returns true only when splitting on '.' gives exactly two parts. "a.b" and ".b" pass,
        /// while "ab" (one part) and "a.b.c" (three parts) fail. The config argument plays no part
        /// in the result.
        /// </summary>
        public static bool IsValidExecutionInstruction(APIRepositoryConfig config, string executionInstructions)
        {
            bool isValidaInstruction = false;

            //check if execution instructions formatted correctlry 
            if (executionInstructions.Split('.').ToList().Count != 2)
                return isValidaInstruction;

            isValidaInstruction = true;

            return isValidaInstruction;
        }
    }
    public static class ApigeeConstant
    {
        /// <summary>
        /// These hints are static readonly fields, so each is translated once when the class is
        /// first used and is not translated again on later reads.
        /// </summary>
        public static readonly string ICON_REMOVED_HINT = "Object removed from Apigee.".Translate(true);
        public static readonly string ICON_ADD_HINT = "Object added to Apigee.".Translate(true);
        public static readonly string ICON_CHANGED_BY_EXTERNAL_HINT = "Object changed in Apigee.".Translate(true);

        /// <summary>
        /// Name of the XML object that all three loaders in APIRepositoryConfig read.
        /// </summary>
        public const string ConfigName = "APIRepositoryConfig";
        public const string Import_XML = "ApigeeImportScheme";

        public const string MESSAGECONTROL = "htmProcessingMessage";
        public const string MESSAGECONTROL2 = "htmProcessingMessage2";
        public const string DateFormat = "yyyy-MM-dd";
        public const string SeiviceClassName = "Service";
        public const string OperationClassName = "ServiceOperation";
        public const string MethodClassName = "ServiceOperationMethod";
        public const string MethodParamClassName = "ServiceOperationMethodParameter";
        public const string ApigeeDimetionClassName = "ApigeeDimensions";
        public const string ApigeeMetricClassName = "ApigeeMetrics";
        public const string DBConnection = "Apigee_DBConnection";
        public const string DefaultWSDL = "DefaultWSDL";
        public const int DefaulPageSize = 1000;
        public const string BusinessObjectClassName = "BusinessObject";
        public const string ResourceMappingConfigName = "ServiceResourceMapping";
    }

    /// <summary>
    /// Settings passed together between integration steps: the platform context, the loaded config,
    /// the chosen connection and its data connections. CustomApiId starts at 1 unless a caller sets
    /// it.
    /// </summary>
    public class ApigeeContext
    {
        public IAlfaContext aCntx;
        public APIRepositoryConfig config;
        public string organization;
        public RepositoryConnection apigeeCon;
        public ApigeeDataConnectionWrraper apigeeDataConnections;
        public bool getAPIDeployment;
        public int CustomApiId = 1;
    }

    /// <summary>
    /// Settings for one data connection. Newtonsoft serialization skips EditDataConnection in both
    /// directions because of its JsonIgnore attribute.
    /// </summary>
    public class ApigeeDataConnection
    {
        public string Connection;
        public List<string> Environment;
        public List<string> Dimension;
        public List<string> Function;
        public List<string> Metric;
        public string Filter;
        public List<string> ImportType;
        public string DataConnection;

        [JsonIgnore]
        public string EditDataConnection;

        public int TransactionHistoryPeriod;  // Number of periods in the transaction history
        public string TimeUnit;  // Kind of period (days, months, years) in the transaction history
    }


    public class ApigeeDataConnectionWrraper
    {
        /// <summary>
        /// The list starts empty, not null, so callers can add data connections directly.
        /// </summary>
        public ApigeeDataConnectionWrraper()
        {
            DataConnections = new List<ApigeeDataConnection>();
        }
        public List<ApigeeDataConnection> DataConnections;
    }
    /// <summary>
    /// A database connection record as returned by DBQuery. GetConfig matches records to configured
    /// connections through the Connection field and links them into a RepositoryConnection.
    /// </summary>
    public class ApigeeDBConnection
    {
        public string ID;
        public string REFSTR;
        public string Name;
        public string Connection;
        public string Staus;
        public string Description;
        public string Organization;
        public bool AutoServiceUpdate;
        public List<string> DeployedEnvironments;
        public string ProxyNameTemplate;
        /// <summary>
        /// Starts as true, so a record that never sets this field still counts revisions.
        /// </summary>
        public bool ConsiderRevision = true;
    }
    public class ApigeeDimension
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }
    public class ImportData
    {
        /// <summary>
        /// Data is created up front, so a new ImportData always has a non-null Data object to fill.
        /// </summary>
        public ImportData()
        {
            Data = new Data();
        }
        [JsonProperty(PropertyName = "Data")]

        public Data Data { get; set; }
    }

}
