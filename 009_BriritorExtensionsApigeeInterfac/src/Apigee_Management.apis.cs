/*
 * Holds the management API path templates and the PascalCase models of the replies they return.
 * The templates are built by concatenating one another and carry $-prefixed tokens that must be
 * replaced before a request is made. The wrapper classes start their lists empty, so a reply
 * without the list key still yields an empty list. ServiceRevision has no JSON attributes and is
 * filled in code.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A name and value pair with PascalCase members, used by the management models in place of
    /// Attribute.
    /// </summary>
    public class MAAttribute
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
    /// <summary>
    /// Without JsonProperty attributes, Newtonsoft uses the property names as written. SubRevisions
    /// starts empty so numbers can be added at once.
    /// </summary>
    public class ServiceRevision
    {
        public ServiceRevision()
        {
            SubRevisions = new List<int>();
        }
        public string ServiceName { get; set; }
        public string ApiId { get; set; }
        public string ExternalId { get; set; }
        public int Revision { get; set; }
        public List<int> SubRevisions { get; set; }
    }
    public class ManagementAPIInfo
    {
        /// <summary>
        /// Static initializers run in declaration order, so each template reads the ones above it
        /// already set. Moving a line above its source would concatenate null as empty text and
        /// give a wrong path. These fields can also be reassigned, but a later change to orgs does
        /// not rebuild apis or any other derived template.
        /// </summary>
        public static string orgs = "/v1/organizations/$org_name";
        public static string apis = orgs + "/apis";
        public static string api = apis + "/$api_name";
        public static string revisions = api + "/revisions";
        /// <summary>
        /// For example, revision expands to
        /// /v1/organizations/$org_name/apis/$api_name/revisions/$revision, with three tokens still
        /// to be replaced.
        /// </summary>
        public static string revision = revisions + "/$revision";
        public static string proxies = revision + "/proxies";
        /// <summary>
        /// This template carries four tokens: $org_name, $api_name, $revision and $proxy_name.
        /// </summary>
        public static string proxy = proxies + "/$proxy_name";
        public static string environments = orgs + "/environments";
        /// <summary>
        /// The environment comes from $env_name, and the query asks for the fact type of the
        /// schema.
        /// </summary>
        public static string analyticsSchema = environments + "/$env_name/analytics/admin/schemav2?type=fact";
        /// <summary>
        /// The two query flags are fixed in the string, so callers cannot turn them on without a
        /// new template.
        /// </summary>
        public static string deploymentForOrg = orgs + "/deployments?includeServerStatus=false&includeApiConfig=false";
        public static string stats = environments + "/$env_name/stats";
        public static string apps = orgs + "/apps";
        public static string product = orgs + "/apiproducts";
        public static string company = orgs + "/companies";
        /// <summary>
        /// Both company templates need $company_name replaced as well as $org_name.
        /// </summary>
        public static string companyApp = orgs + "/companies/$company_name/apps";
        public static string companyDev = orgs + "/companies/$company_name/developers";
        public static string developer = orgs + "/developers";
        /// <summary>
        /// Not a URL but a condition expression with the quotes escaped. Replacing $path with
        /// /orders and $method with GET gives (proxy.pathsuffix MatchesPath "/orders") and
        /// (request.verb = "GET").
        /// </summary>
        public static string flowCondition = "(proxy.pathsuffix MatchesPath \"$path\") and (request.verb = \"$method\")";
        /// <summary>
        /// Unlike the other templates it has no leading slash and no /v1 prefix, so it is a
        /// relative path with three tokens to replace.
        /// </summary>
        public static string ServiceViewURL = "$org_name/proxies/$proxy_name/overview/$revision";

    }
    /// <summary>
    /// In a credential, each product appears only as a name and status pair, not as a full product
    /// record.
    /// </summary>
    public class MAAApiProduct
    {
        [JsonProperty("apiproduct")]
        public string Apiproduct { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class MAACredential
    {
        [JsonProperty("apiProducts")]
        public IList<MAAApiProduct> ApiProducts { get; set; }

        [JsonProperty("attributes")]
        public IList<object> Attributes { get; set; }

        [JsonProperty("consumerKey")]
        public string ConsumerKey { get; set; }

        [JsonProperty("consumerSecret")]
        public string ConsumerSecret { get; set; }

        /// <summary>
        /// ExpiresAt is typed as object here, while Credential.expiresAt is long, so the two models
        /// accept different JSON types.
        /// </summary>
        [JsonProperty("expiresAt")]
        public object ExpiresAt { get; set; }

        [JsonProperty("issuedAt")]
        public object IssuedAt { get; set; }

        [JsonProperty("scopes")]
        public IList<object> Scopes { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class MAAApp
    {
        [JsonProperty("apiProducts")]
        public IList<object> ApiProducts { get; set; }

        [JsonProperty("appFamily")]
        public string AppFamily { get; set; }

        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        [JsonProperty("appId")]
        public string AppId { get; set; }

        [JsonProperty("attributes")]
        public IList<MAAttribute> Attributes { get; set; }

        [JsonProperty("callbackUrl")]
        public string CallbackUrl { get; set; }

        /// <summary>
        /// The timestamps are long here, unlike the object-typed ones in App, so a missing key
        /// leaves 0.
        /// </summary>
        [JsonProperty("createdAt")]
        public long CreatedAt { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("credentials")]
        public IList<MAACredential> Credentials { get; set; }

        [JsonProperty("developerId")]
        public string DeveloperId { get; set; }

        [JsonProperty("lastModifiedAt")]
        public long LastModifiedAt { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string LastModifiedBy { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("scopes")]
        public IList<object> Scopes { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    /// <summary>
    /// The constructor makes App an empty list. By default Newtonsoft adds the items to that
    /// existing list, so a reply without the app key still gives an empty list.
    /// </summary>
    public class ManagementAPIApps
    {
        public ManagementAPIApps()
        {
            App = new List<MAAApp>();
        }
        [JsonProperty("app")]
        public List<MAAApp> App { get; set; }
    }

    public class MACCompany
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("organization")]
        public string Organization { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("attributes")]
        public IList<MAAttribute> Attributes { get; set; }

        [JsonProperty("createdAt")]
        public long CreatedAt { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("lastModifiedAt")]
        public long LastModifiedAt { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string LastModifiedBy { get; set; }
    }

    /// <summary>
    /// Same pattern: the Company list starts empty and is filled from the company key.
    /// </summary>
    public class ManagementAPIsCompany
    {
        public ManagementAPIsCompany()
        {
            Company = new List<MACCompany>();
        }

        [JsonProperty("company")]
        public List<MACCompany> Company { get; set; }
    }

    public class ManagementAPIsCompanyApp
    {
        public ManagementAPIsCompanyApp()
        {
            App = new List<MAAApp>();
        }
        [JsonProperty("app")]
        public List<MAAApp> App { get; set; }
    }

    /// <summary>
    /// The company property has no JsonProperty, so it is written and read under the key company.
    /// </summary>
    public class ManagementAPIsCompanyDeveloper
    {
        public ManagementAPIsCompanyDeveloper()
        {
            Developer = new List<MACDeveloper>();
        }
        [JsonProperty("developer")]
        public List<MACDeveloper> Developer { get; set; }
        public string company { get; set; }
    }

    /// <summary>
    /// Only the email is read for a developer listed under a company.
    /// </summary>
    public class MACDeveloper
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }

    /// <summary>
    /// The full developer record, with attributes typed as MAAttribute pairs and long timestamps.
    /// </summary>
    public class MADDeveloper
    {
        [JsonProperty("apps")]
        public IList<string> Apps { get; set; }

        [JsonProperty("companies")]
        public IList<object> Companies { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("developerId")]
        public string DeveloperId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("organizationName")]
        public string OrganizationName { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("attributes")]
        public IList<MAAttribute> Attributes { get; set; }

        [JsonProperty("createdAt")]
        public long CreatedAt { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("lastModifiedAt")]
        public long LastModifiedAt { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string LastModifiedBy { get; set; }
    }

    public class ManagementAPIsDeveloper
    {
        public ManagementAPIsDeveloper()
        {
            Developer = new List<MADDeveloper>();
        }
        [JsonProperty("developer")]
        public List<MADDeveloper> Developer { get; set; }
    }
    /// <summary>
    /// The bool flags default to false when their keys are absent from the JSON.
    /// </summary>
    public class ManagementAPIsPolicy
    {
        [JsonProperty("policyType")]
        public string PolicyType { get; set; }

        [JsonProperty("async")]
        public bool Async { get; set; }

        [JsonProperty("continueOnError")]
        public bool ContinueOnError { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// The fault rules are kept as untyped values.
        /// </summary>
        [JsonProperty("faultRules")]
        public IList<object> FaultRules { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
