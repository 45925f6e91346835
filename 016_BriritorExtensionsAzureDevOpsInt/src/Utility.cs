/*
 * Loads the Azure DevOps integration's XML configuration and joins it with stored database
 * connection records into a context object. It also manages OAuth2 tokens for those connections
 * and builds the data sets that map reports and responses onto REST resources. GetADOCntx calls
 * GetConfig, which resolves proxies and loads each connection's OpenAPI document, and then
 * GetDBConnectionInfo, which lays stored token values over each connection's authentication. A
 * token refresh requests a new token, stores it with UpdateOAuthToken and reads it back with
 * UpdateToken, in that order. Export filter rows are split into POST and PATCH batches of at most
 * 100 rows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.APIIntegration;
using RestParameter = Briritor.Extensions.APIIntegration.RestParameter;

using Microsoft.OpenApi.Models;
using Microsoft.OpenApi;


namespace Briritor.Extensions.AzureDevOpsInterface
{
    public partial class Utility
    {
        #region Util functions

        /// <summary>
        /// Reads the AzureDevOpsConfig XML object, substitutes server variables, deserializes it,
        /// and then completes every connection with its active proxy, OpenAPI document and
        /// response-processing XML. A missing XML object throws AlfaSolutionException. Any other
        /// load failure throws a plain Exception. Each call deserializes a new config, so callers
        /// that change connection objects only change their own copy.
        /// </summary>
        public static AzureDevOpsConfig GetConfig(IAlfaContext aCntx)
        {
            // The substitution call fills this list; any name left in it is reported as an invalid
            // server variable and stops loading.
            List<string> lstServerVarNames = new List<string>();
            AlfaXmlObject xmlConfig = CommonUtils.GetXmlObject(aCntx, "AzureDevOpsConfig");
            if (xmlConfig == null) throw new AlfaSolutionException(String.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found.", true), "AzureDevOpsConfig"));
            AzureDevOpsConfig adoConfig;
            try
            {
                adoConfig = AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, xmlConfig, lstServerVarNames, false).XmlDeserialize<AzureDevOpsConfig>();
                if (lstServerVarNames.Count > 0) throw new Exception(String.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}.", true), String.Join(", ", lstServerVarNames)));
            }
            catch (Exception e)
            {
                // Every failure in the try block is rewrapped here as an XML parse error for
                // AzureDevOpsConfig, with all inner messages joined. This includes the
                // invalid-variable exception thrown just above.
                throw new Exception(string.Format(ExtensionsTr.Tr(ExtErrorMsg.XmlParse), "AzureDevOpsConfig") + ": " + e.GetCombinedMessageFromAllExceptions());
            }


            // Proxy rule per connection: a blank Proxy uses the global proxy, the literal "None"
            // leaves ActiveProxyInfo unset, and any other value is looked up as a named additional
            // proxy of the global proxy.
            foreach (AzureDevOpsConnection con in adoConfig.AzureDevOpsConnections.AzureDevOpsConnection)
            {
                if (String.IsNullOrWhiteSpace(con.Proxy))
                {
                    con.ActiveProxyInfo = adoConfig.Proxy;
                }
                else if (!con.Proxy.Equals("None"))
                {
                    con.ActiveProxyInfo = adoConfig.Proxy.GetAdditionalProxy(con.Proxy);
                }

                // The OpenAPI document is read as a text template object, and its name is set
                // below according to the integration type.
                APIFileInfo fileInfo = new APIFileInfo();
                fileInfo.FileType = APIFileType.AlfaTextTemplate;
                //Get OAS info
                if (con.IntegrationType == IntegrationType.AzureDevOpsServices)
                {
                    // Services and Server use separate OAS and response-processing XML objects.
                    // The connection keeps both the object names and the loaded documents.
                    fileInfo.OASFileName = "AzureDevOpsServicesOAS";
                    con.FileOAS = "AzureDevOpsServicesOAS";
                    con.FileResponseProcessXML = "AzureDevOpsServicesRPConfig";
                    con.OAS = RestApiUtilityManager.GetOpenApiDocument(aCntx, fileInfo);
                    con.RPXml = RestApiUtilityManager.GetResponseProcessXML(aCntx, "AzureDevOpsServicesRPConfig");
                }
                else if (con.IntegrationType == IntegrationType.AzureDevOpsServer)
                {
                    fileInfo.OASFileName = "AzureDevOpsServerOAS";
                    con.FileOAS = "AzureDevOpsServerOAS";
                    con.FileResponseProcessXML = "AzureDevOpsServerRPConfig";
                    con.OAS = RestApiUtilityManager.GetOpenApiDocument(aCntx, fileInfo);
                    con.RPXml = RestApiUtilityManager.GetResponseProcessXML(aCntx, "AzureDevOpsServerRPConfig");
                }
            }
            // A connection of any other integration type keeps OAS and RPXml unset, so GetADOCntx
            // skips the OAS-based token request lookup for it.
            return adoConfig;
        }

        public static AlfaXmlObject GetAuthenticationXML(IAlfaContext aCntx)
        {
            // Returns the OAuthAuthenticationInfo XML object as stored, or throws
            // AlfaSolutionException when it does not exist.
            AlfaXmlObject authXml = CommonUtils.GetXmlObject(aCntx, "OAuthAuthenticationInfo");
            if (authXml == null) throw new AlfaSolutionException(String.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found.", true), "OAuthAuthenticationInfo"));
            return authXml;
        }

        /// <summary>
        /// Initialize APIcontext object. 
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="execInf"></param>
        /// <returns></returns>
        public static ADOCntx GetADOCntx(IAlfaContext aCntx, ADOExecutionInfo execInf)
        {
            // The execution info may name one database connection; when it does, that connection
            // becomes the active one.
            string dbConName = execInf.DatabaseConnection;
            ADOCntx adoCntx = new ADOCntx();

            adoCntx.ExecInfo = execInf;
            adoCntx.aCntx = aCntx;
            // All database connections are loaded before a name is matched, so DBConnections is
            // filled even when no connection becomes active.
            adoCntx.ADOConfig = GetConfig(aCntx);
            adoCntx.DBConnections = GetDBConnectionInfo(aCntx, adoCntx.ADOConfig);
            adoCntx.ReportCategory = MMUseCaseManager.UseCases.ADOIntegration;
            // A blank connection name returns a usable context with no active connection, and
            // callers must check ActiveDBConn.
            if (String.IsNullOrWhiteSpace(dbConName))
            {
                return adoCntx;
            }

            // The name must match exactly (ordinal, case-sensitive). With no match, ActiveDBConn
            // stays null and the context is returned unchanged.
            ADODBConnection dbCon = adoCntx.DBConnections.FirstOrDefault(con => con.Name.Equals(dbConName));
            adoCntx.ActiveDBConn = dbCon;
            if (adoCntx.ActiveDBConn == null)
            {
                return adoCntx;
            }

            // Appends the organization to the instance URL, for example base "X" with organization
            // "Org" becomes "X/Org". The config was freshly loaded for this context, so the append
            // happens once per context.
            adoCntx.ActiveDBConn.XMLConnection.InstanceURL = adoCntx.ActiveDBConn.XMLConnection.InstanceURL + "/" + adoCntx.ActiveDBConn.Organization;


            Authentication authInfo = adoCntx.ActiveDBConn.XMLConnection.Auth;
            // When OAuth2 has no refresh token request URL configured and the connection has an
            // OpenAPI document, the token request is derived from that document instead.
            if (authInfo.Type == AlfaSecuritySchemeType.OAuth2 && String.IsNullOrWhiteSpace(authInfo.RefreshTokenRequest.Url) &&
                adoCntx.ActiveDBConn.XMLConnection.OAS != null)
            {
                authInfo.TokenRequest = RestApiManager.GetOAuth2RefreshTokenRequestFromOAS(adoCntx.ActiveDBConn.XMLConnection.OAS);
            }
            return adoCntx;
        }

        /// <summary>
        /// Initialize APIcontext object. 
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="dbConRef"></param>
        /// <returns></returns>
        public static ADOCntx GetADOCntx(IAlfaContext aCntx, AlfaReference dbConRef)
        {
            // Variant that loads only the connection given by reference instead of all connections
            // and matching by name.
            ADOCntx adoCntx = new ADOCntx();

            adoCntx.aCntx = aCntx;
            adoCntx.ADOConfig = GetConfig(aCntx);
            // An empty reference returns early with DBConnections and ReportCategory still unset,
            // unlike the name-based overload, which always fills them.
            if (AlfaReference.IsNullOrEmpty(dbConRef))
            {
                return adoCntx;
            }

            adoCntx.DBConnections = GetDBConnectionInfo(aCntx, dbConRef, adoCntx.ADOConfig);
            adoCntx.ReportCategory = MMUseCaseManager.UseCases.ADOIntegration;
            if (adoCntx.DBConnections.Count == 0)
            {
                return adoCntx;
            }

            // GetDBConnectionInfo with a reference returns at most one connection, so the first
            // element is the requested one.
            ADODBConnection dbCon = adoCntx.DBConnections[0];
            adoCntx.ActiveDBConn = dbCon;
            if (adoCntx.ActiveDBConn == null)
            {
                return adoCntx;
            }

            // Same organization suffix as in the other overload, for example "X" and "Org" give
            // "X/Org".
            adoCntx.ActiveDBConn.XMLConnection.InstanceURL = adoCntx.ActiveDBConn.XMLConnection.InstanceURL + "/" + adoCntx.ActiveDBConn.Organization;

            

            Authentication authInfo = adoCntx.ActiveDBConn.XMLConnection.Auth;
            if (authInfo.Type == AlfaSecuritySchemeType.OAuth2 && String.IsNullOrWhiteSpace(authInfo.RefreshTokenRequest.Url) &&                
                    adoCntx.ActiveDBConn.XMLConnection.OAS != null)
            {
                authInfo.TokenRequest = RestApiManager.GetOAuth2RefreshTokenRequestFromOAS(adoCntx.ActiveDBConn.XMLConnection.OAS);
            }

            return adoCntx;
        }


        public static ADOExecutionInfo GetExecIns(ADIF_Scheme scheme)
        {
            // Execution instructions are stored as JSON on the scheme. A blank value gives null,
            // which callers must handle.
            string execInstruction = scheme.ExecutionInstructions;
            if (String.IsNullOrWhiteSpace(execInstruction))
            {
                return null;
            }
            ADOExecutionInfo execInfo = JsonConvert.DeserializeObject<ADOExecutionInfo>(execInstruction);
            return execInfo;
        }

        public static RestParameter GetAuthParams(Authentication authInfo)
        {
            // Stays null for any scheme type or OAuth2 flow not handled below, so callers get no
            // authentication parameter in those cases.
            RestParameter authParam = null;
            switch (authInfo.Type)
            {
                case AlfaSecuritySchemeType.Http:
                    // HTTP schemes use basic authentication built from the configured user name
                    // and password.
                    authParam = RestApiClient.GetBasicAuthParam(authInfo.UserName, authInfo.Password);
                    break;
                case AlfaSecuritySchemeType.OAuth2:
                    // Only the authorization code flow sends the stored access token; other OAuth2
                    // flows add no parameter.
                    if (authInfo.Flow == OAuth2Flow.AuthorizationCode)
                    {
                        authParam = RestApiClient.GetOAuth2Param(authInfo.AccessToken);
                    }
                    break;
            }
            return authParam;
        }

        public static APIResponseInfo GetOAuth2AccessToken(IAlfaContext aCntx, ADODBConnection dbCon)
        {
            // A non-OAuth2 connection returns an empty response with no error, so callers can call
            // this for any connection.
            APIResponseInfo responseInfo = new APIResponseInfo();
            Authentication authInfo = dbCon.XMLConnection.Auth;
            if (authInfo.Type != AlfaSecuritySchemeType.OAuth2)
            {
                return responseInfo;
            }
            // Client id, secret and callback URL must all be present before any request is made.
            responseInfo = ValidateOAuth2TokenRequest(authInfo);
            if (responseInfo.HasError)
            {
                return responseInfo;
            }

            RestApiManager restMgr = new RestApiManager(aCntx, dbCon.XMLConnection.ActiveProxyInfo);
            // Only the authorization code flow requests a token. Other flows return the passing
            // validation result unchanged, with no token.
            if (authInfo.Type == AlfaSecuritySchemeType.OAuth2 && authInfo.Flow == OAuth2Flow.AuthorizationCode)
            {
                responseInfo = restMgr.GetOAuth2Token(aCntx, authInfo);
            }

            return responseInfo;
        }

        public static APIResponseInfo ValidateOAuth2TokenRequest(Authentication auth)
        {
            // All three checks always run. Each failure sets both error flags and overwrites the
            // message, so the last failure wins: a missing client id and callback URL report
            // "Invalid call back URL.".
            APIResponseInfo responseInfo = new APIResponseInfo();
            if (String.IsNullOrWhiteSpace(auth.ClientId))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid client id.";
            }
            if (String.IsNullOrWhiteSpace(auth.ClientSecret))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid client secret.";
            }
            if (String.IsNullOrWhiteSpace(auth.CallBackURL))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid call back URL.";
            }

            return responseInfo;
        }

        public static APIResponseInfo ValidateOAuth2RefreshTokenRequest(Authentication auth)
        {
            // Applies the same three checks as ValidateOAuth2TokenRequest, with the same
            // last-failure-wins message, before a refresh.
            APIResponseInfo responseInfo = new APIResponseInfo();
            if (String.IsNullOrWhiteSpace(auth.ClientId))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid client id.";
            }
            if (String.IsNullOrWhiteSpace(auth.ClientSecret))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid client secret.";
            }
            if (String.IsNullOrWhiteSpace(auth.CallBackURL))
            {
                responseInfo.HasInternalError = responseInfo.HasError = true;
                responseInfo.ErrorMessage = "Invalid call back URL.";
            }
            return responseInfo;
        }

        public static APIResponseInfo RefreshOAuth2AccessToken(IAlfaContext aCntx, ADODBConnection dbCon)
        {
            // Mirrors GetOAuth2AccessToken but asks for a refreshed token. Non-OAuth2 connections
            // and flows other than authorization code return without a request.
            APIResponseInfo responseInfo = new APIResponseInfo();
            Authentication authInfo = dbCon.XMLConnection.Auth;
            if (authInfo.Type != AlfaSecuritySchemeType.OAuth2)
            {
                return responseInfo;
            }
            responseInfo = ValidateOAuth2RefreshTokenRequest(authInfo);
            if (responseInfo.HasError)
            {
                return responseInfo;
            }

            RestApiManager restMgr = new RestApiManager(aCntx, dbCon.XMLConnection.ActiveProxyInfo);
            if (authInfo.Type == AlfaSecuritySchemeType.OAuth2 && authInfo.Flow == OAuth2Flow.AuthorizationCode)
            {
                responseInfo = restMgr.RefreshOAuth2Token(aCntx, authInfo);
            }

            return responseInfo;
        }

        public static bool IsOAuthTokenExpired(Authentication authInfo)
        {
            // A token never stored (default LastUpdate) counts as expired. Otherwise it expires
            // ExpiresIn seconds after LastUpdate: updated at 10:00:00 with ExpiresIn 3600, it is
            // expired from just after 11:00:00. Both sides use local time, as UpdateOAuthToken
            // stores DateTime.Now.
            DateTime lastUpdate = authInfo.LastUpdate;

            if (lastUpdate == default)
                return true;
            lastUpdate = authInfo.LastUpdate;
            if (lastUpdate.AddSeconds(authInfo.ExpiresIn) < DateTime.Now)
                return true;
            return false;
        }

        public static void UpdateToken(IAlfaContext aCntx, ADODBConnection dbCon)
        {
            // Copies the token fields stored on the connection instance back into the in-memory
            // authentication. Values written by UpdateOAuthToken only reach later requests after
            // this runs.
            Authentication authInfo = dbCon.XMLConnection.Auth;
            authInfo.AccessToken = aCntx.GetStrValue(dbCon.Reference, "OAuth2Token");
            authInfo.RefreshToken = aCntx.GetStrValue(dbCon.Reference, "OAuth2RefreshToken");
            authInfo.ExpiresIn = aCntx.GetIntValue(dbCon.Reference, "Expires_In");
            authInfo.LastUpdate = aCntx.GetDateTimeValue(dbCon.Reference, "LastTokenUpdate");
        }

        public static void UpdateOAuthToken(IAlfaContext aCntx, AlfaReference dbConRef, OAuth2Token token, bool commit = false)
        {
            // With commit, the writes are wrapped between the two UpdateInMemoryTransaction calls;
            // without it, the caller must already have a suitable transaction.
            if (commit)
            {
                CommonUtils.UpdateInMemoryTransaction(aCntx, true);
            }

            // A new instance is read directly, while an existing one is fetched for update before
            // values are put.
            AlfaInstance obj = aCntx.IsInstanceNew(dbConRef) ? aCntx.GetInstance(dbConRef) : aCntx.GetInstanceForUpdate(dbConRef);
            obj.PutValue("OAuth2RefreshToken", token.RefreshToken);
            obj.PutValue("OAuth2Token", token.AccessToken);
            obj.PutValue("Expires_In", token.ExpiresIn);
            // The local time of the write becomes the start of the expiry window checked by
            // IsOAuthTokenExpired.
            obj.PutValue("LastTokenUpdate", DateTime.Now);

            if (commit)
            {
                CommonUtils.UpdateInMemoryTransaction(aCntx, false);
            }
        }

        public static void RefreshOAuth(IAlfaContext aCntx, ADODBConnection dbCon)
        {
            // A failed refresh only logs a warning with the calling method's name; stored and
            // in-memory tokens are left as they were.
            APIResponseInfo responseInfo = RefreshOAuth2AccessToken(aCntx, dbCon);
            if (responseInfo.HasError)
            {
                string message = responseInfo.GetFirstErrorMessage();
                message = CommonUtils.GetCurrentMethodName() + message.GetExceptionMessage(AlfaExtensions.ADO);
                FileHelper.WriteLogs(message, aCntx.LogWriter, AlfaLogEntryType.WARNING);
                return;
            }
            // The order matters: the token is stored and committed first, and UpdateToken then
            // reads those stored values into the connection's authentication.
            UpdateOAuthToken(aCntx, dbCon.Reference, responseInfo.OAuth2Token, true);
            UpdateToken(aCntx, dbCon);
            FileHelper.WriteLogs(ExtensionsTr.Tr(ADOErrorMsg.TokenRefresh), aCntx.LogWriter, AlfaLogEntryType.INFO);
        }

        #endregion

        #region Configuration


        /// <summary>
        /// Get all DBConnections, update token information from database
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static List<ADODBConnection> GetDBConnectionInfo(IAlfaContext aCntx, AzureDevOpsConfig config)
        {
            // Loads every stored connection and attaches its named config connection. Stored token
            // values replace configured ones only when present: a blank token or an Expires_In of
            // 0 keeps the config value.
            List<ADODBConnection> dbConns = new List<ADODBConnection>();
            dbConns = DBQuery.GetDBConnections(aCntx);
            foreach (ADODBConnection dbCon in dbConns)
            {
                AzureDevOpsConnection adoCon = config.GetConnectionByName(dbCon.Connection);
                Authentication auth = config.GetAuthentication(dbCon.Connection);
                auth.AccessToken = String.IsNullOrWhiteSpace(dbCon.OAuth2Token) ? auth.AccessToken : dbCon.OAuth2Token;
                auth.RefreshToken = String.IsNullOrWhiteSpace(dbCon.OAuth2RefreshToken) ? auth.RefreshToken : dbCon.OAuth2RefreshToken;
                auth.ExpiresIn = dbCon.Expires_In == 0 ? auth.ExpiresIn : dbCon.Expires_In;
                // LastUpdate is always taken from the database, even when it is the default value,
                // which IsOAuthTokenExpired treats as expired.
                auth.LastUpdate = dbCon.LastTokenUpdate;
                adoCon.Auth = auth;
                dbCon.XMLConnection = adoCon;
            }
            return dbConns;
        }

        /// <summary>
        /// Only get given dbconnection, update token information from database
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="dbConRef"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static List<ADODBConnection> GetDBConnectionInfo(IAlfaContext aCntx, AlfaReference dbConRef, AzureDevOpsConfig config)
        {
            List<ADODBConnection> dbCons = new List<ADODBConnection>();
            // Single-connection variant. Unlike the overload above, stored token values are copied
            // as they are, so a blank stored token or 0 expiry replaces the configured value.
            ADODBConnection dbCon = DBQuery.GetDBConnection(aCntx, dbConRef);
            AzureDevOpsConnection adoCon = config.GetConnectionByName(dbCon.Connection);
            Authentication auth = config.GetAuthentication(dbCon.Connection);
            auth.AccessToken = dbCon.OAuth2Token;
            auth.RefreshToken = dbCon.OAuth2RefreshToken;
            auth.ExpiresIn = dbCon.Expires_In;
            auth.LastUpdate = dbCon.LastTokenUpdate;
            adoCon.Auth = auth;
            dbCon.XMLConnection = adoCon;
            dbCons.Add(dbCon);
            return dbCons;
        }
        #endregion

        #region Export & Report specific 

        public static void FillResource(IAlfaContext aCntx, APICntx APICntx, AlfaDataSet dsResource)
        {
            // Adds or updates one row per resource, keyed by ResourceName, so repeated calls do
            // not duplicate rows. A null context leaves the data set untouched.
            if (APICntx == null) return;
            foreach (APIResource resource in APICntx.APIExecInfo.ResourceList)
            {
                // Column 0 holds the name and column 1 the input type, matching the column order
                // built in CreateResourceFilterDataSet.
                AlfaDataSetRow dsRow = dsResource.FindRowByValue("ResourceName", resource.Name) ?? dsResource.AddEmptyRow();
                dsRow.Values[0].Set(resource.Name);
                dsRow.Values[1].Set(resource.APIInputType.ToString());
            }

            // A placeholder instance row reference is attached to the data set under the given
            // name after the rows are filled.
            AlfaDataSetExtensions.CreateDummyInstanceRowReference(aCntx, dsResource, "AzureDevOps_Assistant");

        }


        public static AlfaDataSet CreateResourceFilterDataSet()
        {
            // Builds two string columns, ResourceName at index 0 and InputType at index 1.
            // FillResource and FillExportResource write by these indexes, so the order must stay.
            AlfaDataSet dsFilter = new AlfaDataSet();
            dsFilter.AddColumn("ResourceName", AlfaValueType.String, true);
            dsFilter.AddColumn("InputType", AlfaValueType.String, true);

            dsFilter.Info = new AlfaDataSetInfo();
            dsFilter.Info.CreateColInfo(ExtensionsTr.Tr(ResourceFilterDataSetColumn.ResourceName.Header), 0);
            dsFilter.Info.CreateColInfo(ExtensionsTr.Tr(ResourceFilterDataSetColumn.InputType.Header), 1);
            return dsFilter;
        }


        /// <summary>
        /// Remove deleted resources from APIExecInfo
        /// </summary>
        /// <param name="importSet"></param>
        /// <param name="APIExecInfo"></param>
        public static void RemoveResource(ADIF_XmlImportSet importSet, APIExecInfo APIExecInfo)
        {
            // Names are collected first and removed in a second pass, which avoids changing
            // ResourceList while it is being enumerated.
            List<string> removeList = new List<string>();
            foreach (APIResource resource in APIExecInfo.ResourceList)
            {
                if (importSet.Entries.FindByName(resource.Name) == null)
                {
                    removeList.Add(resource.Name);
                }
            }
            // Keeps only resources whose names still exist among the import set's entries.
            APIExecInfo.ResourceList.RemoveAll(r => removeList.Contains(r.Name));
        }

        /// <summary>
        /// Integrate current schemeset with existed one.
        /// </summary>
        /// <param name="importScheme"></param>
        /// <param name="adif_XmlImportSet"></param>
        public static void GetImportScheme(ADIF_ImportScheme importScheme, ADIF_XmlImportSet adif_XmlImportSet)
        {
            // Merges the given import set into the scheme by set name. A new name is appended
            // whole; an existing set gets each entry replaced by name or added.
            ADIF_XmlImportSet schemeSet = null;
            // Cast requires every item of the scheme to be an ADIF_XmlImportSet, otherwise
            // enumeration throws.
            foreach (ADIF_XmlImportSet item in importScheme.Items.Cast<ADIF_XmlImportSet>())
            {
                if (item.Name.Equals(adif_XmlImportSet.Name))
                {
                    schemeSet = item;
                    break;
                }
            }
            if (schemeSet == null)
            {
                importScheme.Items.Add(adif_XmlImportSet);                
            }
            else
            {
                // ToArray takes a snapshot of the incoming entries before the target set is
                // changed.
                foreach(ADIF_Entry entry in ((ADIF_ImportSet)adif_XmlImportSet).Entries.ToArray())
                {
                    ADIF_ImportEntry old = ((ADIF_ImportSet)schemeSet).Entries.FindByName(entry.Name);
                    if (old != null)
                    {
                        ((ADIF_ImportSet)schemeSet).Entries.Remove(old);
                        ((ADIF_ImportSet)schemeSet).Entries.Add(entry);
                    }
                    else
                    {
                        ((ADIF_ImportSet)schemeSet).Entries.Add(entry);
                    }
                }                
            }            
            
            // Whatever was merged, the scheme is pointed at this assembly's import handler class
            // and marked as not requiring import data.
            importScheme.AssemblyName = "Briritor.Extensions.AzureDevOpsInterface";
            importScheme.AssemblyClass = "AzureDevOpsInterface.ADO_ADIF_ImportHandler";
            importScheme.ImportDataRequired = false;
        }

        /// <summary>
        /// External report mapping data set
        /// </summary>
        /// <param name="APICntx"></param>
        /// <param name="schemaInfo"></param>
        /// <param name="refReport"></param>
        /// <param name="dsReports"></param>
        /// <returns></returns>
        public static AlfaDataSet CreateExportReportMappingDataSet(APICntx APICntx, SchemaInfo schemaInfo, AlfaReference refReport, AlfaDataSet dsReports)
        {
            // Builds the mapping tree for a request body. A root "Content" row carries the schema
            // type and the selected report, and the schema's properties become its nested rows.
            AlfaDataSet dsMapping = DataSetManager.CreateReportMappingPresentationDataSet();
            AlfaReport selReport = APICntx.Cntx.ModelSource.ReportManager.GetReport(refReport);
            // The selected report's columns become the dropdown list offered by the report-column
            // cells of the tree.
            AlfaDataSet dsReportColumn = AlfaReportExtensions.GetReportValueDataSet(APICntx.Cntx, selReport.Reference, 60000);

            // An inline schema is used as is; otherwise the schema is resolved by reference id
            // from the document's component schemas.
            OpenApiSchema schema = schemaInfo.Schema ?? APICntx.OAS.Components.Schemas[schemaInfo.SchemaRef.Id];

            AlfaStrArray reportColumns = dsReportColumn.Columns;
            AlfaDataSet dsRange = APICntx.Cntx.CreateStringDataSet(reportColumns, false, true, false);

            AlfaDataSetRow row = dsMapping.AddEmptyRow();
            row.Values[ADOExportReportMappingDSColumn.ParameterName.Index].Set("Content");
            row.Values[ADOExportReportMappingDSColumn.ParameterCaption.Index].Set("Content");
            row.Values[ADOExportReportMappingDSColumn.ParameterType.Index].Set(schemaInfo.Type);
            row.Values[ADOExportReportMappingDSColumn.PrimaryReport.Index].Set(selReport.Reference.ToString());
            // Column 12 holds the row type; the Content row is a property row.
            row.Values[12].Set(RowType.Property);

            // AddReportMappingNode only creates rows and types. FillReportColumns then assigns
            // paths and dropdowns, so the tree must exist before it runs.
            AddReportMappingNode(schema, dsMapping, row);
            int depth = 0;
            FillReportColumns(dsMapping.Rows, dsRange, dsReports, ref depth);

            return dsMapping;
        }

        /// <summary>
        /// External report dataset for parameter value.
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="parameters"></param>
        /// <param name="refReport"></param>
        /// <returns></returns>
        public static AlfaDataSet CreateParameterReportDataSet(IAlfaContext aCntx, List<APIParameter> parameters, AlfaReference refReport)
        {
            // One mapping row per API parameter, each with an editable report-column dropdown
            // listing the report's columns.
            AlfaReport report = aCntx.ModelSource.ReportManager.GetReport(refReport);
            AlfaDataSet dsReport = AlfaReportExtensions.GetReportValueDataSet(aCntx, report.Reference, 60000);
            AlfaDataSet dsMapping = DataSetManager.CreateReportMappingPresentationDataSet();

            AlfaStrArray reportColumns = dsReport.Columns;
            AlfaDataSet dsRange = aCntx.CreateStringDataSet(reportColumns, false, true, false);

            foreach (APIParameter parameter in parameters)
            {
                AlfaDataSetRow row = dsMapping.AddEmptyRow();
                row.Values[ADOExportReportMappingDSColumn.ParameterName.Index].Set(parameter.Name);
                AlfaStrValue caption = RestApiUtilityManager.GetParameterCaption(parameter);
                row.Values[ADOExportReportMappingDSColumn.ParameterCaption.Index].Set(caption);
                row.Values[ADOExportReportMappingDSColumn.ParameterType.Index].Set(parameter.Type.ToString());
                // Column 3 receives the mandatory flag and column 4 the default value; the same
                // columns are used for leaf rows in AddReportMappingNode.
                row.Values[3].Set(parameter.Mandatory);
                row.Values[4].Set(parameter.StrDefaultValue);
                AlfaDataSetCellInfo cInfo = row.CreateCellInfo(ADOExportReportMappingDSColumn.ReportColumn.Index, dsRange);
                cInfo.ReadOnly = false;
                row.Values[12].Set(RowType.Parameter);
            }

            CommonUtils.CreateDummyRowReference(aCntx, dsMapping);
            return dsMapping;
        }

        public static AlfaDataSet CreateParameterReportDataSet(IAlfaContext aCntx, List<OpenApiParameter> parameters, AlfaReference refReport)
        {
            // OpenAPI-parameter variant. It writes the caption into the parameter name column and
            // sets neither the caption column nor the row type in column 12.
            AlfaReport report = aCntx.ModelSource.ReportManager.GetReport(refReport);
            AlfaDataSet dsReport = AlfaReportExtensions.GetReportValueDataSet(aCntx, report.Reference, 60000);
            AlfaDataSet dsMapping = DataSetManager.CreateReportMappingPresentationDataSet();

            AlfaStrArray reportColumns = dsReport.Columns;
            AlfaDataSet dsRange = aCntx.CreateStringDataSet(reportColumns, false, true, false);

            foreach (OpenApiParameter parameter in parameters)
            {
                AlfaDataSetRow row = dsMapping.AddEmptyRow();
                AlfaStrValue caption = RestApiUtilityManager.GetAlfaParameterCaption(parameter);
                row.Values[ADOExportReportMappingDSColumn.ParameterName.Index].Set(caption);
                row.Values[ADOExportReportMappingDSColumn.ParameterType.Index].Set(parameter.Schema.Type);
               
                row.Values[3].Set(parameter.Required);
                string strDefault = parameter.GetDefaultValue();
                row.Values[4].Set(strDefault);
                AlfaDataSetCellInfo cInfo = row.CreateCellInfo(ADOExportReportMappingDSColumn.ReportColumn.Index, dsRange);
                cInfo.ReadOnly = false;
            }

            CommonUtils.CreateDummyRowReference(aCntx, dsMapping);
            return dsMapping;
        }

        public static AlfaDataSet GetADOImportSchemes(IAlfaContext aCntx, string exeInst)
        {
            // Lists import scheme names from ALFA_ADIF_SCHEME that have stored schemes with
            // exactly the given execution instructions.
            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(aCntx);
            AlfaSql sql = new AlfaSql("ALFA_ADIF_SCHEME", "NAME", "");
            sql.Where = "TYPE='IMPORT'";
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                ADIF_Scheme scheme = schemes.FindByName(ds.GetString(i, "NAME"));
                // A row with no scheme of that name, or with different instructions, is removed.
                // The index is then stepped back, because RemoveAt shifts the next row into
                // position i.
                if (scheme == null || !scheme.ExecutionInstructions.Equals(exeInst))
                {
                    ds.Rows.RemoveAt(i);
                    i--;
                }
            }

            return ds;
        }

        public static AlfaDataSet GetResponseMappingClasses(IAlfaContext aCntx, ICollection<string> classes)
        {
            // Wraps the class names in a string data set for use as a dropdown range.
            return aCntx.CreateStringDataSet(classes, true, true, false);
        }

        /// <summary>
        /// Create external report without dependence on row(extend branch).
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="rows"></param>
        /// <param name="dsReportColumns"></param>
        public static void ReFillReportColumns(IAlfaContext aCntx, AlfaDataSetRowArray rows, AlfaDataSet dsReportColumns)
        {
            // Rebuilds the dropdown cells of a mapping tree after a report choice changes,
            // recursing through child rows with the column list in force at each level.
            if (rows == null)
            {
                dsReportColumns = null;
                return;
            }

            foreach (AlfaDataSetRow row in rows)
            {
                string paramType = row.GetString(ADOExportReportMappingDSColumn.ParameterType.Index, true);
                // An array row's primary-column dropdown is rebuilt as read-only from the current
                // column list.
                if (paramType.Equals("array"))
                {
                    row.RemoveCellInfo(ADOExportReportMappingDSColumn.PrimaryReportColumn.Index);
                    AlfaDataSetCellInfo primColumnCInfo = row.CreateCellInfo(ADOExportReportMappingDSColumn.PrimaryReportColumn.Index, dsReportColumns);
                    primColumnCInfo.ReadOnly = true;

                    string secrepRef = row.GetString(ADOExportReportMappingDSColumn.SecondaryReport.Index, true);
                    AlfaReport secRep = null;
                    // Once a secondary report is chosen, its columns become the list for its
                    // secondary-column cell and for the whole subtree below, and the
                    // primary-column cell becomes editable.
                    if (!String.IsNullOrWhiteSpace(secrepRef))
                    {
                        secRep = aCntx.ModelSource.ReportManager.GetReport(secrepRef);
                        AlfaDataSet secReportColumnDS = AlfaReportExtensions.GetReportValueDataSet(aCntx, secRep.Reference, 60000);
                        AlfaStrArray reportColumns = secReportColumnDS.Columns;
                        dsReportColumns = aCntx.CreateStringDataSet(reportColumns, false, true, false);
                        row.CreateCellInfo(ADOExportReportMappingDSColumn.SecondaryReportColumn.Index, dsReportColumns);
                        AlfaDataSetCellInfo cInfo = row.GetCellInfo(ADOExportReportMappingDSColumn.PrimaryReportColumn.Index);
                        cInfo.ReadOnly = false;
                    }

                    // Children inherit the row's primary report. Nested array children get the
                    // secondary report reference instead, or null when none was chosen.
                    if (row.Rows != null && row.Rows.Count > 0)
                    {
                        secrepRef = row.GetString(ADOExportReportMappingDSColumn.PrimaryReport.Index, true);
                        foreach (AlfaDataSetRow child in row.Rows)
                        {
                            child.Values[ADOExportReportMappingDSColumn.PrimaryReport.Index].Set(secrepRef);

                            paramType = child.GetString(ADOExportReportMappingDSColumn.ParameterType.Index, true);
                            if (paramType.Equals("array"))
                            {
                                child.Values[ADOExportReportMappingDSColumn.PrimaryReport.Index].Set(secRep?.Reference?.ToString());
                            }
                        }
                        ReFillReportColumns(aCntx, row.Rows, dsReportColumns);
                    }
                }
                // When paramType reads object, only the subtree is revisited; otherwise the row's
                // report-column dropdown is replaced with the current column list.
                if (paramType.Equals("object"))
                {
                    if (row.Rows != null && row.Rows.Count > 0)
                    {
                        ReFillReportColumns(aCntx, row.Rows, dsReportColumns);
                    }
                }
                else
                {
                    row.RemoveCellInfo(ADOExportReportMappingDSColumn.ReportColumn.Index);
                    row.CreateCellInfo(ADOExportReportMappingDSColumn.ReportColumn.Index, dsReportColumns);
                }
            }
        }

        /// <summary>
        /// Fill report with given rowref info. It uses the first report of external report
        /// </summary>
        /// <param name="rowRef"></param>
        /// <param name="exResource"></param>
        /// <param name="output"></param>
        /// <param name="dsFilters"></param>
        /// <param name="schema"></param>
        public static void FillReportData(AlfaReference rowRef, APIExportResource exResource, ref JToken output, List<AlfaDataSet> dsFilters, OpenApiSchema schema)
        {
            // WorkItemList bodies are built as a separate array of patch operations that replaces
            // output. Every other resource is filled into output by the shared report-filling
            // routine.
            List<ContentMapping> contentMappings = exResource.ReportMappingInputData.ContentMapping;
            if (exResource.Name == "WorkItemList")
            {
                output = ConstructWorkitems(contentMappings, dsFilters,schema);
                return;
            }
            //Fill report data            
            RestApiUtilityManager.FillReportData(rowRef, contentMappings, output, dsFilters);
        }

        public static List<SchemaInfo> GetRequestBodySchemaInfo(OpenApiDocument docOAS, string resourceName, OpenApiOperation operation)
        {
            // WorkItemList ignores the given operation and uses the POST on WorkItemTracking and
            // the PATCH on WorkItem. ProjectList uses the given operation plus the PATCH on
            // Project. Any other resource uses only the given operation.
            List<SchemaInfo> schemaInfos = new List<SchemaInfo>();
            switch (resourceName)
            {
                case "WorkItemList":
                    //POST
                    SchemaInfo schemaInfoPost = RestApiUtilityManager.GetRequestBodySchemaInfo(RestApiUtilityManager.GetOperationByMethod(docOAS, "WorkItemTracking", RestMethod.POST));
                    schemaInfos.Add(schemaInfoPost);
                    //PATCH "Work Items - Update"
                    SchemaInfo schemaInfoPatch = RestApiUtilityManager.GetRequestBodySchemaInfo(RestApiUtilityManager.GetOperationByMethod(docOAS, "WorkItem", RestMethod.PATCH));
                    schemaInfos.Add(schemaInfoPatch);
                    break;
                case "ProjectList":
                    SchemaInfo schemaInfoPut = RestApiUtilityManager.GetRequestBodySchemaInfo(operation);
                    schemaInfos.Add(schemaInfoPut);
                    SchemaInfo schemaInfoRenamePatch = RestApiUtilityManager.GetRequestBodySchemaInfo(RestApiUtilityManager.GetOperationByMethod(docOAS, "Project", RestMethod.PATCH));
                    schemaInfos.Add(schemaInfoRenamePatch);
                    break;
                default:
                    SchemaInfo schemaInfo = RestApiUtilityManager.GetRequestBodySchemaInfo(operation);
                    schemaInfos.Add(schemaInfo);
                    break;
            }

            return schemaInfos;
        }

        public static List<OperationInfo> GetOperationInfo(OpenApiDocument docOAS, string resourceName, OpenApiOperation operation, RestMethod method)
        {
            // Gives the same resource-to-operation choice as GetRequestBodySchemaInfo, in the same
            // order, so entries at matching positions of the two lists describe the same
            // operation.
            List<OperationInfo> operationInfos = new List<OperationInfo>();
            switch (resourceName)
            {
                case "WorkItemList":
                    //POST
                    OperationInfo opPost = new OperationInfo();
                    OpenApiOperation postOp = RestApiUtilityManager.GetOperationByMethod(docOAS, "WorkItemTracking", RestMethod.POST);
                    opPost.Operation = postOp;
                    opPost.Reource = "WorkItemTracking";
                    opPost.Method = RestMethod.POST;
                    operationInfos.Add(opPost);

                    //PATCH "Work Items - Update"
                    OperationInfo opUpdate = new OperationInfo();
                    OpenApiOperation statusOp = RestApiUtilityManager.GetOperationByMethod(docOAS, "WorkItem", RestMethod.PATCH);
                    opUpdate.Operation = statusOp;
                    opUpdate.Reource = "WorkItemTracking";
                    opUpdate.Method = RestMethod.PATCH;
                    operationInfos.Add(opUpdate);

                    break;
                case "ProjectList":
                    OperationInfo opPut = new OperationInfo();
                    opPut.Operation = operation;
                    opPut.Reource = resourceName;
                    // For ProjectList, the given operation is recorded as POST whatever method was
                    // passed in.
                    opPut.Method = RestMethod.POST;
                    operationInfos.Add(opPut);

                    //PATCH "rename project"
                    OperationInfo opPatch = new OperationInfo();
                    OpenApiOperation renameOp = RestApiUtilityManager.GetOperationByMethod(docOAS, "Project", RestMethod.PATCH);
                    opPatch.Operation = renameOp;
                    opPatch.Reource = "Project";
                    opPatch.Method = RestMethod.PATCH;
                    operationInfos.Add(opPatch);
                    break;
                default:
                    OperationInfo opInfo = new OperationInfo();
                    opInfo.Operation = operation;
                    opInfo.Reource = resourceName;
                    opInfo.Method = method;
                    operationInfos.Add(opInfo);
                    break;
            }

            return operationInfos;
        }

        public static List<ResourceFilter> BuildResourceFilters(AlfaDataSet dsFilter, APIExportResource exResource)
        {
            // Splits filter rows by their Method column into POST and PATCH groups; any other
            // method is put with POST. Each group becomes batches of at most 100 rows, and all
            // POST filters come before all PATCH filters.
            List<ResourceFilter> lstFilter = new List<ResourceFilter>();
            AlfaDataSet dsPost = dsFilter.CreateEmptyCopy(true);
            AlfaDataSet dsPatch = dsFilter.CreateEmptyCopy(true);
            int idxMethod = dsFilter.GetColIndex("Method");

            foreach (AlfaDataSetRow row in dsFilter.Rows)
            {

                // The Method column text is converted to RestMethod, so values must name members
                // of that enum.
                RestMethod method = row.GetString(idxMethod, true).ToEnum<RestMethod>();
                if (method == RestMethod.POST)
                {
                    dsPost.Rows.Add(row);
                }
                else if (method == RestMethod.PATCH)
                {
                    dsPatch.Rows.Add(row);
                }
                else
                {
                    dsPost.Rows.Add(row);
                }

            }
            
            string resource = exResource.Name;
            if (dsPost.Count > 0)
            {
                // For example, 230 POST rows and 40 PATCH rows give POST filters of 100, 100 and
                // 30 rows, then one PATCH filter of 40.
                List<AlfaDataSet> dsPosts = SplitDataSet(dsPost);
                
                foreach (AlfaDataSet ds in dsPosts)
                {
                    ResourceFilter filter = new ResourceFilter();
                    filter.ParamFilter = ds;
                    filter.RestMethod = RestMethod.POST;
                    filter.OperationId = exResource.OperationId;
                    // WorkItemList creation goes to WorkItemTracking with CreateWorkItem; other
                    // resources keep their own name and operation id.
                    if (resource == "WorkItemList")
                    {
                        filter.Resource = "WorkItemTracking";
                        filter.OperationId = "CreateWorkItem";
                    }
                    else
                    {
                        filter.Resource = exResource.Name;
                    }
                    lstFilter.Add(filter);
                }
            }

            if (dsPatch.Count > 0)
            {
                List<AlfaDataSet> dsPatchs = SplitDataSet(dsPatch);
                foreach (AlfaDataSet ds in dsPatchs)
                {
                    ResourceFilter filter = new ResourceFilter();
                    filter.ParamFilter = ds;
                    filter.RestMethod = RestMethod.PATCH;
                    filter.OperationId = exResource.OperationId;
                    // Updates are redirected: WorkItemList to WorkItem with UpdateWorkItem, and
                    // ProjectList to Project with UpdateProject.
                    switch (resource)
                    {
                        case "WorkItemList":
                            filter.Resource = "WorkItem";
                            filter.OperationId = "UpdateWorkItem";
                            break;
                        case "ProjectList":
                            filter.Resource = "Project";
                            filter.OperationId = "UpdateProject";
                            break;
                        default:
                            filter.Resource = exResource.Name;
                            break;
                    }
                    lstFilter.Add(filter);
                }
            }

            return lstFilter;
        }

       

        public static ADOError CheckError(APIResponseInfo responseInfo)
        {
            // A null response counts as an error with the no-response message. Otherwise only the
            // first non-success response is examined.
            ADOError engError = new ADOError();
            if (responseInfo == null)
            {
                engError.HasError = true;
                engError.HttpError = new ADOHttpError();
                engError.HttpError.Message = ADOErrorMsg.NoResponse;
                return engError;
            }
            List<ResponseInfo> responses = responseInfo.Responses;
            // No responses, or all successful, gives a result with no error.
            ResponseInfo failedResponse = responses?.FirstOrDefault(res => !res.Response.IsSuccessStatusCode);
            if (failedResponse == null)
            {
                return engError;
            }
            // A failed response is an error whether or not its body reads as an HTTP error.
            engError.HasError = true;
            // The body is read synchronously by blocking on the task result.
            string strResult = failedResponse.Response.Content.ReadAsStringAsync().Result;
            try
            {
                // An undeserializable body is swallowed by the empty catch, so the result keeps
                // HasError but has no HttpError detail.
                ADOHttpError httpError = JsonUtils.DeserializeObject<ADOHttpError>(strResult, false);
                if (httpError == null)
                {
                    return engError;
                }
                engError.HasError = true;
                engError.HttpError = httpError;
            }
            catch
            {
            }
            return engError;
        }

        public static AlfaDataSet GetResponseMappingDataSet(APICntx APICntx, string resourceName, string className)
        {
            // Offers one mapping row per mappable response property, each with a dropdown of the
            // class's primitive property names.
            AlfaPropertyArray className_PrimProps = APICntx.Cntx.GetAlfaPrimitiveProperties(className);
            AlfaDataSet dsResponseMap = DataSetManager.CreateResponseMapPresentationDataSet();
            string operationId = null;
            // ProjectList responses are taken from the GET on Project; other resources from the
            // POST on the resource itself.
            if (resourceName.Equals("ProjectList"))
            {
                resourceName = "Project";
                OpenApiOperation putOp = RestApiUtilityManager.GetOperationByMethod(APICntx.OAS, resourceName, RestMethod.GET);
                operationId = putOp.OperationId;
            }
            else
            {
                OpenApiOperation op = RestApiUtilityManager.GetOperationByMethod(APICntx.OAS, resourceName, RestMethod.POST);
                operationId = op.OperationId;
            }
            // Expects the response-processing XML to hold a resource with this name and operation
            // id; the first import entry defines the properties.
            ImportEntry entryElement = APICntx.RPXml.Resources.Resource.FirstOrDefault(r => r.Name.Equals(resourceName) && r.OperationId.Equals(operationId)).ImportEntry.FirstOrDefault();

            AlfaDataSet dsRange = APICntx.Cntx.CreateStringDataSet(className_PrimProps.GetPrintNames(), true, true, false);
            foreach (Property prop in entryElement.Property)
            {
                if (prop.AllowMapping)
                {
                    AlfaDataSetRow dsRow = dsResponseMap.AddEmptyRow();
                    dsRow.Values[dsResponseMap.GetColIndex("ParameterName")].Set(prop.Name);
                    dsRow.CreateCellInfo(dsResponseMap.GetColIndex("ClassProperty"), dsRange);
                }
            }

            CommonUtils.CreateDummyRowReference(APICntx.Cntx, dsResponseMap);
            return dsResponseMap;
        }

        public static void FillExportResource(IAlfaContext aCntx, APICntx apiCntx, AlfaDataSet dsResource)
        {
            // Merges plain, export and GAI resources into the same rows keyed by name. A name in
            // several lists ends with the input type of the last list that holds it.
            if (apiCntx == null || apiCntx.APIExecInfo == null) return;
            foreach (APIResource resource in apiCntx.APIExecInfo.ResourceList)
            {
                AlfaDataSetRow dsRow = dsResource.FindRowByValue("ResourceName", resource.Name) ?? dsResource.AddEmptyRow();
                dsRow.Values[0].Set(resource.Name);
                dsRow.Values[1].Set(resource.APIInputType.ToString());
            }

            foreach (APIExportResource resource in apiCntx.APIExecInfo.ExportResourceList)
            {
                AlfaDataSetRow dsRow = dsResource.FindRowByValue("ResourceName", resource.Name) ?? dsResource.AddEmptyRow();
                dsRow.Values[0].Set(resource.Name);
                dsRow.Values[1].Set(resource.APIInputMapType.ToString());
            }

            foreach (GAIResource resource in apiCntx.APIExecInfo.GAIResourceList)
            {
                AlfaDataSetRow dsRow = dsResource.FindRowByValue("ResourceName", resource.Name) ?? dsResource.AddEmptyRow();
                dsRow.Values[0].Set(resource.Name);
                dsRow.Values[1].Set(resource.APIInputMapType.ToString());
            }
        }
        #endregion

        #region Private functions

        private static void AddReportMappingNode(OpenApiSchema schema, AlfaDataSet dsParam, AlfaDataSetRow row)
        {
            // Collects a schema's properties from its allOf parts, its own properties, its items'
            // properties and its items' anyOf members. It then adds one row per property and
            // recurses into nested schemas.
            var props = new Dictionary<string, OpenApiSchema>();
            List<string> required = new List<string>();
            // Dictionary.Add throws if the same property name comes from two of these sources.
            if (schema.AllOf != null)
            {
                foreach (OpenApiSchema subSchema in schema.AllOf)
                {
                    foreach (var item in subSchema.Properties.Keys)
                    {
                        props.Add(item, subSchema.Properties[item]);
                        if (subSchema.Required.Contains(item))
                        {
                            required.Add(item);
                        }
                    }
                    if (subSchema.Items != null && subSchema.Items.Properties != null)
                    {
                        foreach (var item in subSchema.Items.Properties.Keys)
                        {
                            props.Add(item, subSchema.Items.Properties[item]);
                            if (subSchema.Items.Required.Contains(item))
                            {
                                required.Add(item);
                            }
                        }
                    }
                }
            }

            if (schema.Properties != null)
            {
                foreach (var item in schema.Properties.Keys)
                {
                    props.Add(item, schema.Properties[item]);
                    if (schema.Required.Contains(item))
                    {
                        required.Add(item);
                    }
                }
            }
            // Array item properties sit at the same level as direct properties, so an array row's
            // children are its items' fields.
            if (schema.Items != null)
            {
                foreach (var item in schema.Items.Properties.Keys)
                {
                    props.Add(item, schema.Items.Properties[item]);
                    if (schema.Items.Required.Contains(item))
                    {
                        required.Add(item);
                    }
                }

                // Column 11 marks the row as anyOf; each member is keyed by its reference id, and
                // FillReportColumns later gives those members indexed paths.
                if (schema.Items.AnyOf != null)
                {
                    row.Values[11].Set("AnyOf");
                    foreach (OpenApiSchema subSchema in schema.Items.AnyOf)
                    {
                        props.Add(subSchema.Reference.Id, subSchema);
                        if (subSchema.Required.Contains(subSchema.Reference.Id))
                        {
                            required.Add(subSchema.Reference.Id);
                        }
                    }
                }
            }

            foreach (string key in props.Keys)
            {
                OpenApiSchema prop = props[key];
                APIParameter param = RestApiUtilityManager.ConvertToAlfaParameter(key, prop, required);
                // A null parent row adds top-level rows; otherwise rows are nested under the given
                // row.
                AlfaDataSetRow child = row == null ? dsParam.AddEmptyRow() : row.CreateSubRow();
                AlfaStrValue caption = RestApiUtilityManager.GetAlfaPropertyCaption(param.Name, param.Caption);
                child.Values[ADOExportReportMappingDSColumn.ParameterName.Index].Set(key);
                child.Values[ADOExportReportMappingDSColumn.ParameterCaption.Index].Set(caption);
                child.Values[12].Set(RowType.Property);
                child.Values[dsParam.GetColIndex("Extension")].Set(param.Extentions);
                // allOf and anyOf parts of a property add their own rows beneath that property's
                // row.
                if (prop.AllOf != null)
                {
                    foreach (OpenApiSchema subProp in prop.AllOf)
                    {
                        AddReportMappingNode(subProp, dsParam, child);
                    }
                }

                if (prop.AnyOf != null)
                {
                    foreach (OpenApiSchema subProp in prop.AnyOf)
                    {
                        AddReportMappingNode(subProp, dsParam, child);
                    }
                }

                // Object and array properties recurse with the property schema itself, so its
                // properties or items form the next level.
                switch (prop.Type)
                {
                    case "object":
                        child.Values[ADOExportReportMappingDSColumn.ParameterType.Index].Set(prop.Type);
                        AddReportMappingNode(prop, dsParam, child);
                        break;
                    case "array":
                        child.Values[ADOExportReportMappingDSColumn.ParameterType.Index].Set(prop.Type);
                        AddReportMappingNode(prop, dsParam, child);
                        break;
                    // Only leaf rows get a type, default value and mandatory flag; object and
                    // array rows keep just their type.
                    default:
                        child.Values[ADOExportReportMappingDSColumn.ParameterType.Index].Set(param.Type);
                        child.Values[4].Set(param.StrDefaultValue);
                        child.Values[3].Set(param.Mandatory);
                        break;
                }
            }
        }

        private static JArray ConstructWorkitems(List<ContentMapping> contentMappings, List<AlfaDataSet> dsFilters, OpenApiSchema schema)
        {
            // Builds one patch operation per direct mapping, in mapping order.
            JArray parentObj = new JArray();            
            foreach (ContentMapping cMap in contentMappings)
            {
                // Only mappings that name a report column and have no secondary report produce an
                // operation.
                if (!String.IsNullOrWhiteSpace(cMap.ReportColumn) && AlfaReference.IsNullOrEmpty(cMap.SecondaryReport))
                {
                    // The filter data set is found by name equal to the mapping's primary report
                    // reference.
                    JObject properties = GetWorkItemProperties(dsFilters.FirstOrDefault(f => f.Name.Equals(cMap.PrimaryReport.ToString())), cMap,schema);
                    parentObj.Add(properties);
                }                
            }
            
            return parentObj;
        }

        private static JObject GetWorkItemProperties(AlfaDataSet dsFilter, ContentMapping cMap, OpenApiSchema schema)
        {
            // Only the first row of the filter data set supplies the value.
            string value = dsFilter.GetString(0, cMap.ReportColumn);
            OpenApiSchema prop = schema.Properties.FirstOrDefault(p=>p.Key.Equals(cMap.ParameterName)).Value;
            // A parameter name absent from the schema's properties gives null instead of an
            // operation.
            if (prop == null)
            {
                return null;
            }
            //Add Value to JSON
            JObject workItem = new JObject();            
            // Each operation is an object with value, op set to "add", and a path built from the
            // parameter name and its schema.
            JValue val = new JValue(value);
            workItem.Add(new JProperty("value", val));

            workItem.Add(new JProperty("op", "add"));

            string path = GetPath(cMap.ParameterName, prop);
            workItem.Add(new JProperty("path", path));
            return workItem;
        }



        /// <summary>
        /// seperate data set filter to smaller
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        private static List<AlfaDataSet> SplitDataSet(AlfaDataSet ds)
        {
            // Copies rows into batches of at most 100. For 250 rows: idx 0 takes 100, idx 100
            // takes 100, idx 200 takes 250-200=50, then idx 300 ends the loop, giving 100, 100 and
            // 50.
            List<AlfaDataSet> lstDs = new List<AlfaDataSet>();
            int idx = 0;
            int count = 100;
            do
            {
                // When fewer than 100 rows remain, count becomes the remainder. An empty input
                // still runs once and gives a single empty batch.
                count = idx + count > ds.Count ? ds.Count - idx : 100;
                AlfaDataSet dsTemp = ds.CreateEmptyCopy(true);
                dsTemp.Rows.AddRange(ds.Rows.GetRange(idx, count));
                lstDs.Add(dsTemp);
                idx = idx + 100;
            }
            while (idx < ds.Count);            

            return lstDs;
        }

        private static void FillReportColumns(AlfaDataSetRowArray rows, AlfaDataSet dsRange, AlfaDataSet dsReports, ref int depth)
        {
            // Walks the mapping tree top-down, giving each row a JSON path and dropdown cells.
            // Parent paths are set before children are visited, so each child can build on them.
            if (rows == null)
            {
                return;
            }
            // Incremented once per visited row set, including recursive calls.
            depth = depth + 1;
            foreach (AlfaDataSetRow row in rows)
            {
                string path = "$";
                string paramType = row.GetString(ADOExportReportMappingDSColumn.ParameterType.Index, true);
                string paramSimpleName = row.GetString(ADOExportReportMappingDSColumn.ParameterName.Index, true);
                // The root Content row adds no name segment to the path.
                if (paramSimpleName.Equals("Content"))
                {
                    paramSimpleName = null;
                }
                else if (paramSimpleName.Contains('.'))
                {
                    // Dotted names are bracket-quoted: name "a.b" under a parent with path "$.x"
                    // gives "$.x.['a.b']".
                    paramSimpleName = "['" + paramSimpleName + "']";
                }
                // An object row's path is its parent's path plus its name; a parentless row starts
                // from "$".
                if (paramType.Equals("object"))
                {
                    if (row.Parent == null)
                    {
                        path = path + "." + paramSimpleName;
                    }
                    else
                    {
                        path = row.Parent.GetString(ADOExportReportMappingDSColumn.Path.Index, true) + "." + paramSimpleName;
                    }
                }
                else if (paramType.Equals("array"))
                {
                    // Arrays add "[*]": a parentless array named items gets "$.items[*]", and a
                    // leaf id under it gets "$.items[*].id".
                    if (row.Parent == null)
                    {
                        path = path + "." + paramSimpleName + "[*]";
                    }
                    else
                    {
                        path = row.Parent.GetString(ADOExportReportMappingDSColumn.Path.Index, true) + "." + paramSimpleName + "[*]";
                    }
                    
                    // Array rows get a read-only primary-column dropdown and a secondary-report
                    // dropdown. Changing the report submits the data set so ReFillReportColumns
                    // can rebuild the subtree.
                    AlfaDataSetCellInfo primColumnCInfo = row.CreateCellInfo(ADOExportReportMappingDSColumn.PrimaryReportColumn.Index, dsRange);
                    primColumnCInfo.ReadOnly = true;

                    AlfaDataSetCellInfo primRepCInfo = row.CreateCellInfo(ADOExportReportMappingDSColumn.SecondaryReport.Index, dsReports);
                    primRepCInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                }
                else
                {
                    // Leaf rows get an editable report-column dropdown that submits the data set
                    // when changed.
                    AlfaDataSetCellInfo cInfo = row.CreateCellInfo(ADOExportReportMappingDSColumn.ReportColumn.Index, dsRange);
                    cInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                    if (row.Parent == null)
                    {
                        path = path + "." + paramSimpleName;
                    }
                    else
                    {
                        path = row.Parent.GetString(ADOExportReportMappingDSColumn.Path.Index, true) + "." + paramSimpleName;
                    }
                }
                // An existing path is never overwritten, which keeps the indexed anyOf paths set
                // below when recursion reaches those rows.
                if (String.IsNullOrWhiteSpace(row.GetString(ADOExportReportMappingDSColumn.Path.Index, true)))
                {
                    row.Values[ADOExportReportMappingDSColumn.Path.Index].Set(path);
                }
                if (row.Rows != null && row.Rows.Count > 0)
                {
                    // Children inherit this row's primary report before they are visited.
                    string secrepRef = row.GetString(ADOExportReportMappingDSColumn.PrimaryReport.Index, true);
                    foreach (AlfaDataSetRow child in row.Rows)
                    {
                        child.Values[ADOExportReportMappingDSColumn.PrimaryReport.Index].Set(secrepRef);
                    }

                    // For anyOf rows, grandchildren get paths with the last "[*]" replaced by the
                    // child's position: with row path "$.x[*]", a field id under the second child
                    // gets "$.x[1].id".
                    if (!String.IsNullOrWhiteSpace(row.GetString(11, true)) )
                    {
                        int index = 0;
                        if (row.Rows != null)
                        {                            
                            foreach (AlfaDataSetRow child in row.Rows)
                            {
                                if (child.Rows != null)
                                {
                                    foreach (AlfaDataSetRow childchild in child.Rows)
                                    {
                                        paramSimpleName = childchild.GetString(ADOExportReportMappingDSColumn.ParameterName.Index, true);
                                        path = row.GetString(ADOExportReportMappingDSColumn.Path.Index, true);
                                        path = path.ReplaceLastOccurrence("[*]", $"[{index}]");
                                        path = path + "." + paramSimpleName;
                                        childchild.Values[ADOExportReportMappingDSColumn.Path.Index].Set(path);
                                    }
                                }
                                index++;
                            }
                        }
                    }
                    FillReportColumns(row.Rows, dsRange, dsReports, ref depth);
                }
            }
        }
        
        #endregion
    }
}
