/*
 * Imports a snapshot of Apigee management data into a JSON file during an ADIF import run.
 * ImportData reads the JSON execution instructions of the matching scheme item and builds one
 * ApigeeContext around the repository configuration. It then calls the seven Get methods in a
 * fixed order and copies each result's lists into one ImportData object before saving it. Each Get
 * method first pairs configured repository connections with the data connections that name them
 * and whose ImportType includes its category, then loads data for each pair. The ApigeeContext and
 * the configuration's RepositoryConnection objects are shared and changed by every call, so
 * apigeeCon, organization and apigeeDataConnection hold whatever the latest call set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using AlfaCore.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// Registered through the AlfaClass attribute under the ADIF_ImportHandler name; every method
    /// reads connection instances through Cntx, which is not declared here and so comes from the
    /// AlfaExecutable base.
    /// </summary>
    [AlfaClass("ADIF_ImportHandler")]
    public class ApigeeManager : AlfaExecutable
    {
        /// <summary>
        /// Bound by attribute to OnGetImportData. It throws AlfaDataGetterException before any
        /// network request when no scheme item matches or the matched item's instructions are
        /// blank.
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
        public void ImportData(ADIF_Import anImport, ADIF_XmlImportSet anImportEntry, String aDir)
        {
            string li = null;
            // Takes the first scheme item whose Assistant equals the scheme's own Assistant; later
            // matches are ignored.
            foreach (ADIF_XmlImportSet ldItem in anImportEntry.Scheme.Items)
            {
                if (ldItem.Assistant.Equals(anImportEntry.Scheme.Assistant))
                {
                    li = ldItem.ExecutionInstructions;
                    break;
                }
            }
            if (string.IsNullOrWhiteSpace(li))
            {
                throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid execution instructions.", true));
            }
            // Plain concatenation, so aDir must already end with a path separator; for example
            // "out/" plus "a.json" gives "out/a.json".
            string lp = aDir + anImportEntry.ImportFile;
            ImportData lq = new ImportData();
            ApigeeContext lr = new ApigeeContext();
            // Loads the repository configuration whose RepositoryConnection entries every Get
            // method matches against the requested data connections.
            APIRepositoryConfig ls = APIRepositoryConfig.GetConfig(Cntx, true);
            lr.config = ls;
            lr.aCntx = Cntx;
            // The instructions are JSON holding the DataConnections list; each entry names a
            // repository connection and the import categories wanted from it.
            lr.apigeeDataConnections = JsonConvert.DeserializeObject<ApigeeDataConnectionWrraper>(li);

            // Proxies are loaded first, so getAPIDeployment is already true on the shared context
            // for every later call.
            Data ldAPIProxy = GetAPIProxies(lr);
            lq.Data.APIProxies = ldAPIProxy.APIProxies;
            lq.Data.APIProxyOperations = ldAPIProxy.APIProxyOperations;
            lq.Data.APIProxyOperationMethods = ldAPIProxy.APIProxyOperationMethods;
            lq.Data.ApigeeDeployments = ldAPIProxy.ApigeeDeployments;

            Data ldAnalytics = GetAnalytics(lr);
            lq.Data.ApigeeStats = ldAnalytics.ApigeeStats;

            Data ldApps = GetApps(lr);
            lq.Data.ApigeeApps = ldApps.ApigeeApps;
            lq.Data.ApigeeAppAPIProducts = ldApps.ApigeeAppAPIProducts;
            lq.Data.AppAttributes = ldApps.AppAttributes;

            Data ldPolicy = GetPolicies(lr);
            lq.Data.Policies = ldPolicy.Policies;

            Data ldProduct = GetProduct(lr);
            lq.Data.Products = ldProduct.Products;
            lq.Data.ProductAPIProxies = ldProduct.ProductAPIProxies;
            lq.Data.ProductAttributes = ldProduct.ProductAttributes;

            Data ldCompanydetails = GetCompany(lr);
            lq.Data.Companies = ldCompanydetails.Companies;
            lq.Data.CompanyApps = ldCompanydetails.CompanyApps;
            lq.Data.CompanyAttributes = ldCompanydetails.CompanyAttributes;
            lq.Data.CompanyDevelopers = ldCompanydetails.CompanyDevelopers;

            Data lddeveloperdetails = GetDeveloper(lr);
            lq.Data.DeveloperAttributes = lddeveloperdetails.DeveloperAttributes;
            lq.Data.Developers = lddeveloperdetails.Developers;
            lq.Data.DevelopersApp = lddeveloperdetails.DevelopersApp;

            // Writes all collected lists as one JSON document to the computed path.
            JsonHelper.SerializeObjectToJSONAndSave(lq, lp);
        }
        /// <summary>
        /// Queries the stats resource once for each environment of each matched data connection. It
        /// pages with offset and limit until a request fails or a page comes back empty, and
        /// flattens every returned value into an ApigeeStat row tagged with its connection.
        /// </summary>
        public Data GetAnalytics(ApigeeContext apigeeContext)
        {
            Data ldAnalytics = new Data();
            // A fresh collection, so only the matched connections are walked in the second loop.
            RepositoryConnections lsrepositoryConnections = new RepositoryConnections();
            List<ApigeeDataConnection> lsDataConnections = new List<ApigeeDataConnection>();
            int lsDataIdx = 0;
            // A repository connection is added once for each matching data connection, and the
            // matching data connection is kept alongside it in the same order.
            foreach (RepositoryConnection lsConnection in apigeeContext.config.RepositoryConnections.RepositoryConnection)
            {
                foreach (ApigeeDataConnection lda in apigeeContext.apigeeDataConnections?.DataConnections) 
                { 
                    if (lda.Connection.Equals(lsConnection.Name) && lda.ImportType.Contains("Statistics")) 
                    {
                        lsConnection.apigeeDataConnection = lda;
                        lsDataConnections.Add(lda);
                        lsrepositoryConnections.RepositoryConnection.Add(lsConnection);  
                    } 
                }
            }

            // The same repository connection object can be matched by several data connections, so
            // its apigeeDataConnection field ends up holding only the last match; the parallel
            // list read through lsDataIdx supplies the right one for each pass.
            foreach (RepositoryConnection lsCon in lsrepositoryConnections.RepositoryConnection)
            {
                Data ld = new Data();
                ApigeeDataConnection lda = lsDataConnections[lsDataIdx++];
                // The organization comes from the Organization field of the instance referenced by
                // databaseConnection, and is substituted into the resource path below.
                string lsOrgname = Cntx.GetInstance(new AlfaReference(lsCon.databaseConnection)).GetStrValue("Organization").ToString();
                // Set on the shared context so that code reading apigeeCon and organization sees
                // the connection of this pass.
                apigeeContext.apigeeCon = lsCon;
                apigeeContext.organization = lsOrgname;
                // Connections without a database connection name add no statistics at all.
                if(!string.IsNullOrWhiteSpace(lsCon.databaseConnectionName))
                {
                    foreach (string lsenvironment in lda.Environment)
                    {

                        // A new client for each environment keeps the query parameters of one
                        // environment out of the next.
                        AlfaRestClient lsHttpClient = new AlfaRestClient();
                        lsHttpClient.Timeout = lsCon.Timeout;
                        lsHttpClient.ProxyInfo = lsCon.ActiveProxyInfo;
                        RestParameter lsBasAuthPar = AlfaRestClient.GetBasicAuthParam(lsCon.UserName, lsCon.Password);
                        lsHttpClient.Parameters.Add(lsBasAuthPar);
                        lsHttpClient.BaseUri = lsCon.ServerUrl;
                        // Fills the $org_name and $env_name placeholders of the stats path
                        // template.
                        string lsResourceUri = ManagementAPIInfo.stats.Replace("$org_name", lsOrgname).Replace("$env_name", lsenvironment);
                        string lsDim = "";
                        // Dimensions are joined into one path segment, e.g. [a, b] gives
                        // "<path>/a,b"; with no dimensions the path only gets a trailing slash.
                        if ( lda.Dimension!=null && lda.Dimension.Count > 0)
                        {
                            lsDim = string.Join(",",lda.Dimension);
                            lsHttpClient.ResourceUri = lsResourceUri+"/"+lsDim;
                        }
                        else
                        {
                            lsHttpClient.ResourceUri = lsResourceUri+"/";
                        }

                        //// select query parameters
                        RestParameter lsSelectPar = new RestParameter();
                        lsSelectPar.Name = "select";
                        lsSelectPar.Type = RestParameterType.QueryString;

                        // Builds every function(metric) pair, e.g. functions [sum, avg] with
                        // metric [m] give "sum(m),avg(m)"; when either list is empty the select
                        // parameter is left out.
                        List<string> lssel = new List<string>();
                        foreach (string lsfun in lda.Function)
                        {
                            foreach (string lsmtr in lda.Metric)
                            {
                                lssel.Add(lsfun+"("+lsmtr+")");
                            }
                        }
                        if (lssel.Count > 0)
                        {
                            lsSelectPar.Value = string.Join(",", lssel);
                            lsHttpClient.Parameters.Add(lsSelectPar);
                        }

                        //// timeUnit query parameters
                        if (!string.IsNullOrWhiteSpace(lda.TimeUnit))
                        {
                            RestParameter lsTu = new RestParameter();
                            lsTu.Name = "timeUnit";
                            lsTu.Type = RestParameterType.QueryString;
                            lsTu.Value =lda.TimeUnit;
                            lsHttpClient.Parameters.Add(lsTu);

                        }

                        //// timeRange query parameters
                        RestParameter lsTr = new RestParameter();
                        lsTr.Name = "timeRange";
                        lsTr.Type = RestParameterType.QueryString;
                        // The range starts TransactionHistoryPeriod days before now and ends one
                        // day after now, both in the invariant short date-and-time form; a period
                        // of 30 spans 31 days.
                        lsTr.Value = DateTime.Now.AddDays(lda.TransactionHistoryPeriod * (-1)).ToString("g", System.Globalization.CultureInfo.InvariantCulture) + "~" + DateTime.Now.AddDays(0 + 1).ToString("g", System.Globalization.CultureInfo.InvariantCulture);
                        lsHttpClient.Parameters.Add(lsTr);

                        bool getnext = true;
                        // Pages default to 1000 rows unless the connection sets a positive
                        // PageSize; offset then steps through 0, 1000, 2000 and so on.
                        int pagesize = 1000; int offset = 0;
                        if(lsCon.PageSize > 0) { pagesize = lsCon.PageSize; }
                        while(getnext)
                        {

                            // The client is reused across pages, so the previous offset and limit
                            // are removed first; otherwise each request would carry every earlier
                            // pair as well.
                            lsHttpClient.RemoveParameter("offset");
                            lsHttpClient.RemoveParameter("limit");
                            //// offset query parameters
                            RestParameter lsosp = new RestParameter();
                            lsosp.Name = "offset";
                            lsosp.Type = RestParameterType.QueryString;
                            lsosp.Value = offset;
                            lsHttpClient.Parameters.Add(lsosp);

                            RestParameter lslp = new RestParameter();
                            lslp.Name = "limit";
                            lslp.Type = RestParameterType.QueryString;
                            lslp.Value = pagesize;
                            lsHttpClient.Parameters.Add(lslp);


                            HttpResponseMessage lsRespMsg = lsHttpClient.GetSync();
                            // A failed request ends paging for this environment without raising an
                            // error, and rows already read are kept.
                            if (!lsRespMsg.IsSuccessStatusCode)
                            {
                                getnext = false;
                            }
                            else
                            {
                                Stats lsstats = JsonConvert.DeserializeObject<Stats>(lsRespMsg.Content.ReadAsStringAsync().Result);
                                // Paging stops when the first environment has no dimensions, when
                                // its top-level metrics list is present but empty, or when its
                                // first dimension has no metrics; a null top-level metrics list
                                // does not stop it.
                                if (lsstats.environments == null || lsstats.environments.Count == 0 || lsstats.environments[0].dimensions == null || lsstats.environments[0].dimensions.Count == 0 ||(lsstats.environments[0].metrics !=null && lsstats.environments[0].metrics.Count==0) || (lsstats.environments[0].dimensions[0].metrics ==null || lsstats.environments[0].dimensions[0].metrics.Count==0))
                                {
                                    getnext=false;
                                }
                                else
                                {
                                    foreach (StatsEnvironment lsenv in lsstats.environments)
                                    {
                                        foreach (StatsDimension lsdim in lsenv.dimensions)
                                        {
                                            foreach (StatsMetric lsmet in lsdim.metrics)
                                            {
                                                // Each value is either an object with timestamp and
                                                // value fields or a bare string value; tokens of any
                                                // other type still add a row with only default
                                                // fields.
                                                foreach (var lsobj in lsmet.values.Children())
                                                {
                                                    ApigeeStat lstemp = new ApigeeStat();
                                                    switch (lsobj.Type)
                                                    {
                                                        case Newtonsoft.Json.Linq.JTokenType.Object:
                                                        lstemp.Name = lsdim.name;
                                                        // Dimension holds the joined requested dimensions,
                                                        // while Name holds this dimension's name from the
                                                        // response.
                                                        lstemp.Dimension = lsDim;
                                                        lstemp.Environment = lsenv.name;
                                                        lstemp.Metric = lsmet.name;
                                                        if (lsobj != null && lsobj["timestamp"] != null)
                                                        {
                                                            // The timestamp is copied as a string, without
                                                            // parsing.
                                                            lstemp.Timestamp = lsobj["timestamp"].Value<string>();
                                                        }
                                                        if (lsobj != null && lsobj["value"] != null)
                                                        {
                                                            lstemp.Value = lsobj["value"].Value<string>();
                                                        }

                                                        break;

                                                        case Newtonsoft.Json.Linq.JTokenType.String:
                                                        {
                                                            lstemp.Name = lsdim.name;
                                                            lstemp.Dimension = lsDim;
                                                            lstemp.Environment = lsenv.name;
                                                            lstemp.Metric = lsmet.name;
                                                            if (lsobj != null )
                                                            {
                                                                lstemp.Value =lsobj.Value<string>();
                                                            }
                                                            break;
                                                        }
                                                    }
                                                    ld.ApigeeStats.Add(lstemp);
                                                }
                                            }

                                        }
                                    }
                                    // Only a page that yielded data advances the offset, so the
                                    // loop ends on the first empty or failed page.
                                    offset = offset + pagesize;       //// Next page
                                }
                            }
                        }  /////// While loop 
               
                    }

                    // Tags every row of this connection with its database connection, its names
                    // and the data connection chosen for this pass, then merges the rows into the
                    // result.
                    APIExManager.AddConnectionInfo<ApigeeStat>(ld.ApigeeStats, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                    ldAnalytics.ApigeeStats.AddRange(ld.ApigeeStats);
                }
            }
            return ldAnalytics;
        }

          /// <summary>
          /// Loads apps for each connection whose data connection asks for Applications: it fetches
          /// app ids, then details for those ids, and maps them into app, app-product and attribute
          /// rows. Unlike GetProduct and GetDeveloper, it runs even when databaseConnectionName is
          /// blank.
          /// </summary>
          public Data GetApps(ApigeeContext apigeeContext)
          {
              Data ldApp = new Data();
              RepositoryConnections lsrepositoryConnections = new RepositoryConnections();
              List<ApigeeDataConnection> lsDataConnections = new List<ApigeeDataConnection>();
              int lsDataIdx = 0;
              foreach (RepositoryConnection lsConnection in apigeeContext.config.RepositoryConnections.RepositoryConnection)
              {
                  foreach (ApigeeDataConnection lda in apigeeContext.apigeeDataConnections?.DataConnections)
                  {
                      if (lda.Connection.Equals(lsConnection.Name) && lda.ImportType.Contains("Applications"))
                      {
                          lsConnection.apigeeDataConnection = lda;
                          lsDataConnections.Add(lda);
                          lsrepositoryConnections.RepositoryConnection.Add(lsConnection);
                      }
                  }
              }

              foreach (RepositoryConnection lsCon in lsrepositoryConnections.RepositoryConnection)
              {
                  Data ld = new Data();
                  // Uses the same parallel-list pairing as GetAnalytics, so each pass gets its own
                  // matching data connection.
                  ApigeeDataConnection lda = lsDataConnections[lsDataIdx++];
                  string lsOrgname = Cntx.GetInstance(new AlfaReference(lsCon.databaseConnection)).GetStrValue("Organization").ToString();
                  apigeeContext.apigeeCon = lsCon;
                  apigeeContext.organization = lsOrgname;

                  // ManagementAPI receives the context just updated with this connection and
                  // organization, so those assignments must come first.
                  HashSet<string> lsAppIds = ManagementAPI.GetAppIds(apigeeContext);
                  Utility.MapAppInfo(ManagementAPI.GetAppInfo(apigeeContext, lsAppIds), ref ld);

                  APIExManager.AddConnectionInfo<ApigeeApp>(ld.ApigeeApps, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  APIExManager.AddConnectionInfo<ApigeeAppAPIProduct>(ld.ApigeeAppAPIProducts, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  APIExManager.AddConnectionInfo<ApigeeAppAttribute>(ld.AppAttributes, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  
                  ldApp.ApigeeApps.AddRange(ld.ApigeeApps);
                  ldApp.ApigeeAppAPIProducts.AddRange(ld.ApigeeAppAPIProducts);
                  ldApp.AppAttributes.AddRange(ld.AppAttributes);
              }
              return ldApp;
          }

          /// <summary>
          /// Loads API products with their proxies and attributes, using the same pairing as
          /// GetApps. A connection with a blank databaseConnectionName is not fetched, yet its
          /// empty lists are still merged.
          /// </summary>
          public Data GetProduct(ApigeeContext apigeeContext)
          {
              Data ldProduct = new Data();
              RepositoryConnections lsrepositoryConnections = new RepositoryConnections();
              List<ApigeeDataConnection> lsDataConnections = new List<ApigeeDataConnection>();
              int lsDataIdx = 0;
              foreach (RepositoryConnection lsConnection in apigeeContext.config.RepositoryConnections.RepositoryConnection)
              {
                  foreach (ApigeeDataConnection lda in apigeeContext.apigeeDataConnections?.DataConnections)
                  {
                      if (lda.Connection.Equals(lsConnection.Name) && lda.ImportType.Contains("API Products"))
                      {
                          lsConnection.apigeeDataConnection = lda;
                          lsDataConnections.Add(lda);
                          lsrepositoryConnections.RepositoryConnection.Add(lsConnection);
                      }
                  }
              }

              foreach (RepositoryConnection lsCon in lsrepositoryConnections.RepositoryConnection)
              {
                  Data ld = new Data();
                  ApigeeDataConnection lda = lsDataConnections[lsDataIdx++];
                  string lsOrgname = Cntx.GetInstance(new AlfaReference(lsCon.databaseConnection)).GetStrValue("Organization").ToString();
                  apigeeContext.apigeeCon = lsCon;
                  apigeeContext.organization = lsOrgname;


                  if(!string.IsNullOrWhiteSpace(lsCon.databaseConnectionName))
                  {
                  // Product names are fetched first, then details are fetched for exactly those
                  // names.
                  HashSet<string> lsProductNames = ManagementAPI.GetProductNames(apigeeContext);
                  Utility.MapProductInfo(ManagementAPI.GetProductInfo(apigeeContext, lsProductNames), ref ld);

                  APIExManager.AddConnectionInfo<ApigeeProduct>(ld.Products, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  APIExManager.AddConnectionInfo<ApigeeProductAPIProxy>(ld.ProductAPIProxies, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  APIExManager.AddConnectionInfo<ApigeeProductAttribute>(ld.ProductAttributes, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  }
                  ldProduct.Products.AddRange(ld.Products);
                  ldProduct.ProductAPIProxies.AddRange(ld.ProductAPIProxies);
                  ldProduct.ProductAttributes.AddRange(ld.ProductAttributes);
              }
              return ldProduct;
          }

        /// <summary>
        /// Only selects the connections that ask for API Proxies and leaves fetching and merging to
        /// ManagementAPI.GetAPIProxies. No parallel list is kept, so a connection matched twice is
        /// passed twice while its apigeeDataConnection field holds only the last match.
        /// </summary>
        public Data GetAPIProxies(ApigeeContext apigeeContext)
        {
            // Set before the call and never reset, so it stays true on the shared context.
            apigeeContext.getAPIDeployment = true; 
            Data ldProxy = new Data();
            RepositoryConnections lsrepositoryConnections = new RepositoryConnections();
            foreach (RepositoryConnection lsConnection in apigeeContext.config.RepositoryConnections.RepositoryConnection)
            {
                foreach (ApigeeDataConnection lda in apigeeContext.apigeeDataConnections?.DataConnections) 
                { 
                    if (lda.Connection.Equals(lsConnection.Name) && lda.ImportType.Contains("API Proxies")) 
                    {
                        lsConnection.apigeeDataConnection = lda;
                        lsrepositoryConnections.RepositoryConnection.Add(lsConnection);  
                    } 
                }
            }
            return ManagementAPI.GetAPIProxies(apigeeContext, lsrepositoryConnections);
        }

          /// <summary>
          /// Selects the connections that ask for Policies and returns whatever
          /// ManagementAPI.GetPolicyInfo builds for them.
          /// </summary>
          public Data GetPolicies(ApigeeContext apigeeContext)
          {
              Data ldPolicy = new Data();
              RepositoryConnections lsrepositoryConnections = new RepositoryConnections();
              foreach (RepositoryConnection lsConnection in apigeeContext.config.RepositoryConnections.RepositoryConnection)
              {
                  foreach (ApigeeDataConnection lda in apigeeContext.apigeeDataConnections?.DataConnections)
                  {
                      if (lda.Connection.Equals(lsConnection.Name) && lda.ImportType.Contains("Policies"))
                      {
                          lsConnection.apigeeDataConnection = lda;
                          lsrepositoryConnections.RepositoryConnection.Add(lsConnection);
                      }
                  }
              }
              return ManagementAPI.GetPolicyInfo(apigeeContext, lsrepositoryConnections);
          }

          /// <summary>
          /// Companies are loaded for connections whose import type includes "Companies".
          /// </summary>
          public Data GetCompany(ApigeeContext apigeeContext)
          {

              Data ldCompany = new Data();
              RepositoryConnections lsrepositoryConnections = new RepositoryConnections();
              List<ApigeeDataConnection> lsDataConnections = new List<ApigeeDataConnection>();
              int lsDataIdx = 0;
              foreach (RepositoryConnection lsConnection in apigeeContext.config.RepositoryConnections.RepositoryConnection)
              {
                  foreach (ApigeeDataConnection lda in apigeeContext.apigeeDataConnections?.DataConnections)
                  {
                      if (lda.Connection.Equals(lsConnection.Name) && lda.ImportType.Contains("Companies"))
                      {
                          lsConnection.apigeeDataConnection = lda;
                          lsDataConnections.Add(lda);
                          lsrepositoryConnections.RepositoryConnection.Add(lsConnection);
                      }
                  }
              }

              foreach (RepositoryConnection lsCon in lsrepositoryConnections.RepositoryConnection)
              {
                  Data ld = new Data();
                  ApigeeDataConnection lda = lsDataConnections[lsDataIdx++];
                  string lsOrgname = Cntx.GetInstance(new AlfaReference(lsCon.databaseConnection)).GetStrValue("Organization").ToString();
                  apigeeContext.apigeeCon = lsCon;
                  apigeeContext.organization = lsOrgname;
                  // Company names from this result drive the app and developer requests below, so
                  // only companies returned for this organization are followed up.
                  ManagementAPIsCompany macompanies = ManagementAPI.GetCompanyInfo(apigeeContext);
                  Utility.MapCompany(macompanies, ref ld);
                  List<string> lscmpname = macompanies.Company.Select(s => s.Name).ToList();
                  Utility.MapCompanyApp(ManagementAPI.GetCompanyAppInfo(apigeeContext, lscmpname), ref ld);
                  Utility.MapCompanyDeveloper(ManagementAPI.GetCompanyDeveloperInfo(apigeeContext, lscmpname), ref ld);

                  APIExManager.AddConnectionInfo<ApigeeCompany>(ld.Companies, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  APIExManager.AddConnectionInfo<ApigeeCompanyApp>(ld.CompanyApps, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  APIExManager.AddConnectionInfo<ApigeeCompanyAttribute>(ld.CompanyAttributes, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  APIExManager.AddConnectionInfo<ApigeeCompanyDeveloper>(ld.CompanyDevelopers, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);

                  // Rows are appended per connection, so two connections that return the same
                  // company produce two rows.
                  ldCompany.Companies.AddRange(ld.Companies);
                  ldCompany.CompanyApps.AddRange(ld.CompanyApps);
                  ldCompany.CompanyAttributes.AddRange(ld.CompanyAttributes);
                  ldCompany.CompanyDevelopers.AddRange(ld.CompanyDevelopers);
              }
              return ldCompany;
          }

          /// <summary>
          /// Developers are loaded for connections whose import type includes "Developers".
          /// </summary>
          public Data GetDeveloper(ApigeeContext apigeeContext)
          {
              Data ldDeveloper = new Data();
              RepositoryConnections lsrepositoryConnections = new RepositoryConnections();
              List<ApigeeDataConnection> lsDataConnections = new List<ApigeeDataConnection>();
              int lsDataIdx = 0;
              foreach (RepositoryConnection lsConnection in apigeeContext.config.RepositoryConnections.RepositoryConnection)
              {
                  foreach (ApigeeDataConnection lda in apigeeContext.apigeeDataConnections?.DataConnections)
                  {
                      if (lda.Connection.Equals(lsConnection.Name) && lda.ImportType.Contains("Developers"))
                      {
                          lsConnection.apigeeDataConnection = lda;
                          lsDataConnections.Add(lda);
                          lsrepositoryConnections.RepositoryConnection.Add(lsConnection);
                      }
                  }
              }

              foreach (RepositoryConnection lsCon in lsrepositoryConnections.RepositoryConnection)
              {
                  Data ld = new Data();
                  ApigeeDataConnection lda = lsDataConnections[lsDataIdx++];
                  string lsOrgname = Cntx.GetInstance(new AlfaReference(lsCon.databaseConnection)).GetStrValue("Organization").ToString();
                  apigeeContext.apigeeCon = lsCon;
                  apigeeContext.organization = lsOrgname;

                  // Developers are fetched only when a database connection name is set; otherwise
                  // this pass merges empty lists.
                  if(!string.IsNullOrWhiteSpace(lsCon.databaseConnectionName))
                  {
                  Utility.MapDevelopers(ManagementAPI.GetDeveloperInfo(apigeeContext), ref ld);
                 
                  APIExManager.AddConnectionInfo<ApigeeDeveloperAttribute>(ld.DeveloperAttributes, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  APIExManager.AddConnectionInfo<ApigeeDeveloper>(ld.Developers, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  APIExManager.AddConnectionInfo<ApigeeDevelopersApp>(ld.DevelopersApp, lsCon.databaseConnection, lsCon.databaseConnectionName, lsCon.Name, lda!=null?lda.DataConnection:null);
                  }
                     
                  ldDeveloper.DeveloperAttributes.AddRange(ld.DeveloperAttributes);
                  ldDeveloper.Developers.AddRange(ld.Developers);
                  ldDeveloper.DevelopersApp.AddRange(ld.DevelopersApp);
              }
              return ldDeveloper;
          }



    }
}
