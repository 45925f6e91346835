using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest.v2;

namespace ITPlanSolution
{
    /// <summary>
    /// Client of the ARIS REST interface for one ARIS database connection (an ARISCONN instance):
    /// the named connection of the ARIS configuration (ArisApiConfig) with the database, tenant,
    /// method filter, versioning state and change list the instance sets, signed in at the
    /// connection's user-management token address (Service + Auth_Path) with its tenant, user,
    /// password and key. The token stands in Connection.Authorization until ReleaseConnection.
    /// The data calls read resources of the connection's REST interface (Service + Api, e.g.
    /// "/abs/api/"), always with the token (umcsession), method language and method filter:
    /// models/{db} (search), models/{db}/{guid}, groups/{db} (the main group),
    /// groups/{db}/{guid}/children and groups/{db}/{guid}/models; an answer lists its items under
    /// "items" (guid, apiname, typename, attributes with apiname and value) and the number of
    /// all matches as "item_count".
    /// </summary>
    public class ArisApiManager
    {
        readonly IAlfaContext cntx;
        readonly ArisApiConfig config;
        ArisApiConnection connection;

        /// <summary>A manager on the ARIS configuration stored in the repository.</summary>
        public ArisApiManager(IAlfaContext aCntx) : this(aCntx, ArisApiConfig.GetConfig(aCntx))
        {
        }

        public ArisApiManager(IAlfaContext aCntx, ArisApiConfig aConfig)
        {
            cntx = aCntx;
            config = aConfig;
        }

        /// <summary>The ARIS configuration the connections are taken from.</summary>
        public ArisApiConfig Config
        {
            get { return config; }
        }

        /// <summary>The connection of the last InitConnection or SetConnection; null before.</summary>
        public ArisApiConnection Connection
        {
            get { return connection; }
        }

        /// <summary>
        /// Takes the connection the ARISCONN instance names, with the instance's database settings,
        /// and signs in to ARIS. Throws when the instance names no configured connection or ARIS
        /// refuses the sign-in.
        /// </summary>
        public void InitConnection(AlfaReference aConnectionRef)
        {
            SetConnection(aConnectionRef);

            Dictionary<string, string> form = new Dictionary<string, string>
            {
                { "tenant", connection.Auth_Tenant },
                { "name", connection.Auth_Name },
                { "password", connection.Auth_Password },
                { "key", connection.Auth_Key }
            };
            RestClientMethodInfo login = new RestClientMethodInfo { MethodType = RestMethodTypes.POST, FormData = form };
            string answer = CreateClient().MakeRequest(TokenAddress(), login, "", false, "", "", true);
            JObject token = JObject.Parse(answer);
            connection.Authorization = (string)token["token"] ?? "";
            if (connection.Authorization == "")
                throw new AlfaSolutionException(SolTr.Translate("ARIS has given no token."));
        }

        /// <summary>
        /// Takes the connection the ARISCONN instance names, with the instance's database settings,
        /// without signing in (what needs no ARIS call, such as the links into the ARIS client).
        /// Throws when the instance names no configured connection.
        /// </summary>
        public void SetConnection(AlfaReference aConnectionRef)
        {
            string name = cntx.GetStrValue(aConnectionRef, "Connection");
            ArisApiConnection configured = config != null ? config.FindConnection(name) : null;
            if (configured == null)
                throw new AlfaSolutionException(String.Format(SolTr.Translate("The ARIS connection '{0}' is not configured."), name));

            connection = new ArisApiConnection(configured);
            ArisApiDBInfo dbInfo = new ArisApiDBInfo
            {
                Database = cntx.GetStrValue(aConnectionRef, "Database"),
                Tenant = cntx.GetStrValue(aConnectionRef, "Tenant"),
                MethodFilter = cntx.GetStrValue(aConnectionRef, "MethodFilter"),
                VersioningState = ArisApiConnection.VState.ToValidState(cntx.GetStrValue(aConnectionRef, "VersioningState")),
                ChangeListNumber = cntx.GetIntValue(aConnectionRef, "ChangeListNumber")
            };
            connection.UpdateByDBINfo(dbInfo);
        }

        /// <summary>
        /// Signs out of ARIS (the token is deleted at the token address); nothing happens without a
        /// token, and a failing sign-out is only logged.
        /// </summary>
        public void ReleaseConnection()
        {
            if (connection == null || string.IsNullOrEmpty(connection.Authorization))
                return;
            try
            {
                RestClientMethodInfo logout = new RestClientMethodInfo { MethodType = RestMethodTypes.DELETE };
                CreateClient().MakeRequest(TokenAddress() + "/" + Uri.EscapeDataString(connection.Authorization), logout, "", false, "", "", false);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Exception, ex.Message, ex);
            }
            finally
            {
                connection.Authorization = "";
            }
        }

        /// <summary>
        /// The models whose name contains aSearch (at most the connection's search limit), of the
        /// diagram types the class mapping links when it names any. more tells whether ARIS holds
        /// more matches than were given.
        /// </summary>
        public List<ArisModel> FindModelsByName(string aSearch, ArisClassMapping aMapping, out bool more)
        {
            Dictionary<string, string> query = new Dictionary<string, string>
            {
                { "attrfilter", "AT_NAME=*" + aSearch + "*" },
                { "pagesize", connection.SearchLimit.ToString() }
            };
            if (aMapping != null && aMapping.ModelLinks.Count > 0)
            {
                List<string> types = new List<string>();
                foreach (ArisModelLink link in aMapping.ModelLinks)
                    types.Add(link.DiagramType);
                query.Add("typefilter", string.Join(",", types));
            }
            JObject answer = Get("models/" + Db(), query);
            List<ArisModel> models = new List<ArisModel>();
            foreach (JObject item in Items(answer))
                models.Add(ReadModel(item));
            JToken total = answer["item_count"];
            more = total != null && total.Type == JTokenType.Integer && (int)total > models.Count;
            return models;
        }

        /// <summary>The GUID of the database's main group.</summary>
        public string GetMainGroupGuid()
        {
            foreach (JObject item in Items(Get("groups/" + Db(), null)))
                return (string)item["guid"] ?? "";
            return "";
        }

        /// <summary>
        /// Adds the child groups and the models of the group aGuid to the lists.
        /// </summary>
        public void GetSubGroupsAndModels(string aGuid, List<ArisGroup> aGroups, List<ArisModel> aModels)
        {
            string group = "groups/" + Db() + "/" + Uri.EscapeDataString(aGuid);
            foreach (JObject item in Items(Get(group + "/children", null)))
            {
                ArisGroup grp = new ArisGroup();
                ReadItem(grp, item);
                aGroups.Add(grp);
            }
            foreach (JObject item in Items(Get(group + "/models", null)))
                aModels.Add(ReadModel(item));
        }

        /// <summary>
        /// The model of that GUID with its attributes; null when ARIS has none.
        /// </summary>
        public ArisModel GetModel(string aGuid)
        {
            foreach (JObject item in Items(Get("models/" + Db() + "/" + Uri.EscapeDataString(aGuid), null)))
                return ReadModel(item);
            return null;
        }

        /// <summary>
        /// Puts the model's attributes into the diagram link: those the class mapping of the
        /// link's class maps, and the name (AT_NAME) and description (AT_DESC) where the mapping
        /// does not name NAME or DESCRIPTION. An empty name is taken only when the connection
        /// allows importing empty names.
        /// </summary>
        public void FillDiagramLinkProperties(AlfaInstance aLink, ArisModel aModel)
        {
            ArisClassMapping mapping = connection.FindClassMappingByName(aLink.ClassAndStereotypeName);
            Dictionary<string, string> props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "NAME", "AT_NAME" },
                { "DESCRIPTION", "AT_DESC" }
            };
            if (mapping != null)
            {
                foreach (ArisAttributeMapping attr in mapping.Attributes)
                    props[attr.AlfaAttr] = attr.ArisAttr;
            }
            foreach (KeyValuePair<string, string> prop in props)
            {
                if (aLink.Class.GetProperty(prop.Key) == null)
                    continue;
                string value = aModel.Attrs[prop.Value] as string ?? "";
                if (value == "" && string.Equals(prop.Key, "NAME", StringComparison.OrdinalIgnoreCase) && !connection.AllowImportEmptyName)
                    continue;
                aLink.PutValue(prop.Key, value);
            }
            if (!string.IsNullOrEmpty(aModel.TypeName) && aLink.Class.GetProperty("ARIS_TYPE_NAME") != null)
                aLink.PutValue("ARIS_TYPE_NAME", aModel.TypeName);
        }

        /// <summary>
        /// Reads the models of the diagram links (their ARIS_GUID) again from ARIS and updates the
        /// links' properties, in one transaction; links whose model ARIS no longer has are left
        /// as they are.
        /// </summary>
        public void RefreshArisDiagramLinkObjects(AlfaRefArray aLinks)
        {
            bool success = false;
            cntx.StartTransaction();
            try
            {
                for (int i = 0; i < aLinks.Count; i++)
                {
                    string guid = cntx.GetStrValue(aLinks[i], "ARIS_GUID");
                    if (string.IsNullOrEmpty(guid))
                        continue;
                    ArisModel model = GetModel(guid);
                    if (model == null)
                        continue;
                    AlfaInstance link = cntx.GetInstanceForUpdate(aLinks[i]);
                    if (link == null)
                        continue;
                    FillDiagramLinkProperties(link, model);
                    if (!string.IsNullOrEmpty(model.TypeNum))
                        link.PutValue("ARIS_TYPE", model.TypeNum);
                }
                success = true;
            }
            finally
            {
                cntx.EndTransaction(success);
            }
        }

        /// <summary>
        /// The address of the diagram link's model in the ARIS client: the connection's service,
        /// tenant and link view, then the item "c.&lt;link type&gt;.&lt;database&gt;.&lt;compressed
        /// GUID&gt;.&lt;version&gt;" (the link type of the model type, or the connection's link
        /// item type for types without one; version -1 is the workspace, else the change list).
        /// "" when the link holds no GUID.
        /// </summary>
        public string CreateArisDiagramLink(AlfaReference aLinkRef)
        {
            string guid = cntx.GetStrValue(aLinkRef, "ARIS_GUID");
            if (string.IsNullOrEmpty(guid))
                return "";
            string linkType = ArisHelper.GetDiagramLinkType(cntx.GetStrValue(aLinkRef, "ARIS_TYPE"));
            string itemType = linkType == "default" && !string.IsNullOrEmpty(connection.LinkItemType)
                ? connection.LinkItemType
                : "c." + linkType;
            int version = connection.VersioningState == ArisApiConnection.VState.ChangeList && connection.ChangeListNumber != int.MinValue
                ? connection.ChangeListNumber
                : -1;
            return connection.Service.TrimEnd('/') + "/#" + connection.Auth_Tenant + "/" + connection.LinkView + "/"
                + itemType + "." + Uri.EscapeDataString(connection.ArisDB) + "." + ArisHelper.CompressGuid(guid) + "." + version;
        }

        string Db()
        {
            return Uri.EscapeDataString(connection.ArisDB);
        }

        /// <summary>
        /// GET of a resource of the ARIS REST interface (Service + Api + resource) with the
        /// session token, the method language and the method filter of the connection.
        /// </summary>
        JObject Get(string aResource, Dictionary<string, string> aQuery)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            query["umcsession"] = connection.Authorization;
            string language = !string.IsNullOrEmpty(connection.Methodlanguage) ? connection.Methodlanguage
                : connection.Languages.Count > 0 ? connection.Languages[0] : "";
            if (language != "")
                query["language"] = language;
            string filter = !string.IsNullOrEmpty(connection.MethodFilterGuid) ? connection.MethodFilterGuid : connection.MethodFilter;
            if (!string.IsNullOrEmpty(filter))
                query["methodfilter"] = filter;
            if (aQuery != null)
            {
                foreach (KeyValuePair<string, string> p in aQuery)
                    query[p.Key] = p.Value;
            }
            List<string> args = new List<string>();
            foreach (KeyValuePair<string, string> p in query)
                args.Add(p.Key + "=" + Uri.EscapeDataString(p.Value ?? ""));
            string url = connection.Service.TrimEnd('/') + "/" + connection.Api.Trim('/') + "/" + aResource + "?" + string.Join("&", args);
            return JObject.Parse(CreateClient().MakeRequest(url));
        }

        static IEnumerable<JObject> Items(JObject anAnswer)
        {
            JArray items = anAnswer["items"] as JArray;
            if (items == null)
                yield break;
            foreach (JToken item in items)
            {
                if (item is JObject)
                    yield return (JObject)item;
            }
        }

        static ArisModel ReadModel(JObject anItem)
        {
            ArisModel model = new ArisModel();
            ReadItem(model, anItem);
            model.TypeName = (string)anItem["typename"] ?? "";
            return model;
        }

        /// <summary>
        /// GUID, type (its API name) and attributes (by API name) of an item of an answer.
        /// </summary>
        static void ReadItem(ArisObjectBase anObj, JObject anItem)
        {
            anObj.ArisGuid = (string)anItem["guid"] ?? "";
            anObj.TypeNum = (string)anItem["apiname"] ?? "";
            JArray attrs = anItem["attributes"] as JArray;
            if (attrs == null)
                return;
            foreach (JToken attr in attrs)
            {
                string name = (string)attr["apiname"];
                if (!string.IsNullOrEmpty(name))
                    anObj.Attrs[name] = (string)attr["value"] ?? "";
            }
        }

        AlfaHttpClient CreateClient()
        {
            return new AlfaHttpClient(connection.Proxy, connection.CertificatePath);
        }

        string TokenAddress()
        {
            return connection.Service.TrimEnd('/') + connection.Auth_Path;
        }
    }
}
