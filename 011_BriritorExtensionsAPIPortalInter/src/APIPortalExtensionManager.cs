/*
 * Synchronizes technical services between the local model and a remote API portal reached over
 * REST with basic authentication. Import starts in GetServicesFromSR: it fetches APIs from the
 * configured connections, either one list call per connection or in parallel per API, and links
 * them to local services through integration-connection usages. It then fills the caller's dataset
 * and keeps the fetched data in the temp field, so CreateServiceInBriritor and GetServicePreview
 * work only after that call. Export runs from SynchronizeServices to CreateServiceInAPIPortal,
 * which posts a WSDL or OpenAPI document and records the returned external ID. Update runs from
 * UpdateAllServiceDetailsFromSR to UpdateServiceInBriritor, which rewrites services, operations,
 * methods and parameters in one transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ITPlanSolution;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution.API;
using ITPlanSolution.OpenAPI;

namespace Briritor.Extensions.APIPortalInterface
{
    /// <summary>
    /// Overrides the GenericServiceRegistryManager hooks for this extension. It holds per-instance
    /// state (Config, temp, MaxThreadCount, ComponentReference) that one call sets and later calls
    /// read, so the order in which hooks run on the same instance matters.
    /// </summary>
    [AlfaClass("SolutionManagerHandler", "ServiceRegistryManager")]
    public class APIPortalExtensionManager : GenericServiceRegistryManager
    {
        /// <summary>
        /// Degree of parallelism for GetAllAPIsAsync. It is copied from the config only when the
        /// configured value is positive, so a positive value from an earlier call stays on this
        /// instance. While it is 0, the sequential GetAllAPIs path is used.
        /// </summary>
        private int MaxThreadCount;
        /// <summary>
        /// Set by GetServicesFromSR, CreateServiceInBriritor and UpdateAllServiceDetailsFromSR. It
        /// is read by GetServicePreview, UpdateServiceInBriritor and GetBusinessDataRef, which
        /// dereference Config.ServiceResourceMapping and so need one of those setters to have run
        /// first.
        /// </summary>
        APIPortalConfig Config;
        /// <summary>
        /// Only GetServicesFromSR assigns this, and only when at least one API was fetched. An
        /// empty fetch leaves the previous value in place.
        /// </summary>
        Data temp;
        /// <summary>
        /// Log target for UpdateAllServiceDetailsFromSR and GetMasterDeviationDetails. The import
        /// and export paths write to Cntx.LogWriter instead.
        /// </summary>
        public ADIF_LogWriter extLogWriter;

		#region UTIL

		void Initialize()
		{
			
		}

		#endregion

		#region  Dependent Implementation Assets

		/// <summary>
		/// Entry point for exporting services. The input references are turned into strings and
		/// DBQuery returns the unsynchronized usages for those objects. Only references that appear
		/// among the usage objects are kept, in input order. For example, with refs A, B, C and
		/// usages for B and C, B and C are exported. If nothing qualifies, the row references of a
		/// fresh, empty dataset are returned.
		/// </summary>
		public override AlfaRefArray SynchronizeServices(AlfaRefArray refs, AlfaActionInfo anInfo)
		{
			AlfaDataSet ds = new AlfaDataSet();
			AlfaRefArray tempSynchRefs = new AlfaRefArray();
			List<string> lstRefs = new List<string>();
			List<string> existingRefs = new List<string>();
			AlfaRefArray alresynchronizedServices = new AlfaRefArray();

			// References are compared by their string form everywhere in this method, both against
			// the query result and against each other.
			foreach (AlfaReference currentRef in (ArrayList)refs)
			{
				lstRefs.Add(currentRef.ToString());
			}
			
			IntegrationConnectionUsageArray existingUsage = DBQuery.GetUnSyncAPIsByObject(Cntx, lstRefs);
			
			if (existingUsage.Count > 0)
			{
				// A service with several unsynchronized usages appears here several times.
				// Contains only tests membership, so each input reference is still added once per
				// occurrence in refs.
				existingRefs = existingUsage.Select(s => s.Object.ToString()).ToList(); ;

				foreach (AlfaReference selectedRef in (ArrayList)refs)
				{
					if (existingRefs.Contains(selectedRef.ToString()))
					{
						tempSynchRefs.Add(selectedRef);
					}
				}
			}
			
			if (tempSynchRefs.Count == 0)
			{
				return ds.GetRowsReferences();
			}

			// The whole usage array is passed on, so CreateServiceInAPIPortal can handle every
			// usage of a service, one post per usage.
			return CreateServiceInAPIPortal(tempSynchRefs, existingUsage);
		}
		#endregion
		/// <summary>
		/// Marks an existing service dataset with portal state. Each top row and its sub-rows are
		/// matched to a usage by service reference and DBConnRef. A matched usage without an
		/// ExternalID adds ReadyToSync to the top row's Category. A matched usage with an
		/// ExternalID colors the row with the connection's colors. Returns null on every path,
		/// including when no usages exist, in which case the dataset is not marked at all.
		/// </summary>
		public override ErrorState RescanServices(AlfaDataSet ds)
		{
			ErrorState errorState = null;

			if (ds.GetColIndex("DBConnection") < 0)
				// This should be executed only when Add/Remove Column is called after the Get Available Connection
				ServiceDataSet.AddColumns(ds);

			List<string> lsObjects = new List<string>();

			// Only top-level rows are collected. Sub-rows are matched below using their parent's
			// reference.
			for (int i = 0; i < ds.Count; i++)
				lsObjects.Add(ds[i].Reference.ToString());

			List<IntegrationConnectionUsageInfo> connectionInfo = APIExManager.GetExistingUsageInfo(Cntx, "APIPortal_DBConnection", lsObjects);

			if (connectionInfo.Count == 0)
				return null;


			// Regroups the dataset by connection before the marking loop. The loop then walks each
			// top row together with whatever sub-rows this produced.
			APIExManager.CreateServicesGroupedByServiceDataSet(ds, connectionInfo);

			for (int i = 0; i < ds.Count; i++)
			{
				string serRef = ds[i].Reference.ToString();
				AlfaDataSetRowArray dsRows = new AlfaDataSetRowArray();
				dsRows.Add(ds[i]);

				// The parent row and its sub-rows are checked together. A service used by two
				// connections therefore gets each row matched to its own usage.
				if (ds[i].Rows != null) dsRows.AddRange(ds[i].Rows);

				foreach (AlfaDataSetRow row in dsRows)
				{
					string conRef = row.GetReference(ds.GetColIndex("DBConnRef")).ToString();
					// Matching needs both the service and the connection to agree. A usage for the
					// same service on another connection leaves this row untouched.
					IntegrationConnectionUsageInfo iConn = connectionInfo.FirstOrDefault(s => s.Object.ToString().Equals(serRef) &&
																									  s.Connection.ToString().Equals(conRef));

					if (iConn != null)
					{
						row.Tag = AlfaExtensions.APIP;
						if (string.IsNullOrWhiteSpace(iConn.ExternalID))
						{
							// Examples: Category null becomes "ReadyToSync"; "A" becomes
							// "A,ReadyToSync"; "A,No" and "A,ReadyToSync" stay unchanged. The
							// category is written on the top row ds[i], even when the match came
							// from a sub-row.
							string[] categories = ds[i].Category?.Split(',') ?? new string[0];
							if (!categories.Contains("No") && !categories.Contains("ReadyToSync"))
							{
								ds[i].Category = ds[i].Category == null ? "ReadyToSync" : (ds[i].Category + ",ReadyToSync");
							}
						}
						else
						{
							AlfaInstance dbConn = Cntx.GetInstance(iConn.Connection);

							// ColorTranslator.FromHtml parses the HTML-style color strings stored
							// on the connection instance's ForeColor and Color attributes.
							row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.ColorTranslator.FromHtml(dbConn.GetStrValue("ForeColor").ToString()),
																 System.Drawing.ColorTranslator.FromHtml(dbConn.GetStrValue("Color").ToString()));
							row.RowInfo.FgColor = System.Drawing.ColorTranslator.FromHtml(dbConn.GetStrValue("ForeColor").ToString());
						}
					}
				}
			}

			// Runs after the synchronization marks, so a service can carry both ReadyToSync and
			// OpenInSR.
			EnableOpenServiceRegistry(ds, lsObjects);
			return errorState;
        }

        /// <summary>
        /// Appends OpenInSR to the Category of every row, parent and sub-rows, whose top-level
        /// service has an entry among the URL usages returned for lsObjects. When there are no such
        /// usages, the dataset is left unchanged.
        /// </summary>
        private void EnableOpenServiceRegistry(AlfaDataSet ds, List<string> lsObjects)
        {
	        List<IntegrationConnectionUsageInfo> urlConnectionInfo = DBQuery.GetExistingUsageInfoUrl(Cntx, lsObjects);

	        if (urlConnectionInfo.Count == 0)
		        return;
        	
	        for (int i = 0; i < ds.Count; i++)
	        {
		        // A row with a null reference yields a null serRef. Equals(null) then never
		        // matches, so such rows are never marked.
		        string serRef = ds[i].Reference?.ToString();
		        AlfaDataSetRowArray dsRows = new AlfaDataSetRowArray();
		        dsRows.Add(ds[i]);

		        if (ds[i].Rows != null) dsRows.AddRange(ds[i].Rows);

		        foreach (AlfaDataSetRow row in dsRows)
		        {
			        // The test depends only on the parent's serRef, so either all rows of a
			        // service get the mark or none do.
			        if (urlConnectionInfo.Where(s => s.Object.ToString().Equals(serRef)).FirstOrDefault() != null)
			        {
				        row.Category = row.Category == null ? "OpenInSR" : (row.Category + ",OpenInSR");
			        }
		        }
	        }
        }
		/// <summary>
		/// Import listing for the UI. It loads the config, fetches the APIs, links them to local
		/// services, and adds rows to anObject.DataSet. Any exception is turned into an ErrorState
		/// with AppError.Error and logged instead of being rethrown. Success and an empty fetch
		/// both return null.
		/// </summary>
		public override ErrorState GetServicesFromSR(AlfaPresentationDataSet anObject, AlfaRefArray conns, List<string> orgaIDs, List<string> userIDs)
		{
			ErrorState errorState = null;
			try
			{
				AlfaDataSet ds = anObject.DataSet;
				Data apis = new Data();

				APIPortalConfig config = APIPortalConfig.GetConfig(this.Cntx, true);
				if (config.MaxThreadCount > 0)
				{
					MaxThreadCount = config.MaxThreadCount;
				}
				// Tests the instance field rather than the config value, so a thread count kept
				// from an earlier call still selects the parallel path.
				if (MaxThreadCount > 0)
				{
					GetAllAPIsAsync(conns, config, apis);
				}
				else
				{
					GetAllAPIs(conns, config, apis);
				}

				// With nothing fetched, the method returns before ds, temp and Config are touched.
				if (apis == null || apis.APIs == null || apis.APIs.Count == 0)
					return errorState;

				// Must run before ReadResponse, because ReadResponse places rows according to
				// AlfaRef and IsMasterRepository set here.
				GetAlfaRef(apis);
				// The fetched APIs are kept on the instance because CreateServiceInBriritor and
				// GetServicePreview look APIs up here by SR_ServiceKey. When this is null, they
				// report "Session expired".
				temp = apis;
				Config = config;
				// The dataset is changed in place; the returned reference is not needed.
				ReadResponse(apis, ds);
			}
			catch (Exception e)
			{
				errorState = new ErrorState();
				errorState.Message = APIExManager.GetExceptionMessage(e, AlfaExtensions.APIP);
				errorState.Error = AppError.Error;
				FileHelper.WriteLogs(errorState.Message, Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
			}

			return errorState;
		}

		/// <summary>
		/// Appends one reference per APIPortal_DBConnection instance. refs is not cleared first,
		/// and a null or empty result adds nothing.
		/// </summary>
		public override void GetAvailableConnections(AlfaRefArray refs)
		{
			IList<APIPortalDBConnection> dbConnections = APIPortalDBConnection.GetAllDBConnections(Cntx);

			if (dbConnections != null && dbConnections.Count > 0)
			{
				foreach (APIPortalDBConnection dbConnection in dbConnections)
				{
					refs.Add(new AlfaReference(dbConnection.REFSTR));
				}
			}
		}

		/// <summary>
		/// Finds usages whose ExternalID is one of the fetched API Ids. Each match copies the local
		/// service reference, master flag and usage reference onto the API. Because FirstOrDefault
		/// is used, when two fetched APIs share an Id only the first one found gets the link.
		/// Several usages with the same ExternalID overwrite each other, and the last one wins.
		/// </summary>
		void GetAlfaRef(Data _apis)
		{
			List<IntegrationConnectionUsageInfo> iConnectionInfo = DBQuery.GetExistingAPIs(Cntx, _apis.APIs.Select(s => s.Id).ToList());

			for (int i = 0; i < iConnectionInfo.Count; i++)
			{
				IntegrationConnectionUsageInfo iConnection = iConnectionInfo[i];
				API api = _apis.APIs.FirstOrDefault(s => s.Id.Equals(iConnection.ExternalID));

				if (api != null)
				{
					api.AlfaRef = iConnection.Object;
					api.IsMasterRepository = iConnection.IsMaster;
					api.usageRef = iConnection.Reference;
				}
			}
		}

		/// <summary>
		/// Lighter variant used by the update path. It only sets AlfaRef from the given usage array
		/// and leaves IsMasterRepository and usageRef as fetched. The same first-match and
		/// last-wins rules apply as in GetAlfaRef.
		/// </summary>
		void GetAlfaMasterRef(Data _apis, IntegrationConnectionUsageArray _integrationConnections)
		{
			for (int i = 0; i < _integrationConnections.Count; i++)
			{
				IntegrationConnectionUsage iConnection = _integrationConnections[i];
				API api = _apis.APIs.FirstOrDefault(s => s.Id.Equals(iConnection.ExternalID));

				if (api != null)
				{
					api.AlfaRef = iConnection.Object;
				}
			}
		}


		/// <summary>
		/// Builds rows in two passes, and the order matters. Pass one creates top rows for master
		/// or unlinked APIs. A master API whose service row already exists gets a new top row, and
		/// the existing row is nested under it. Pass two attaches linked non-master APIs as
		/// sub-rows of their service row, which may have come from pass one. When no such row
		/// exists, pass two creates a top row instead.
		/// </summary>
		private AlfaDataSet ReadResponse(Data lsApis, AlfaDataSet ds)
		{
			// DataRow ref for the Service dataset
			int srRow = 9999;

			// Columns are built only on first use, so a dataset that already has columns is
			// appended to.
			if (ds.Columns.Count == 0)
				ServiceDataSet.ConstructDataSet(Cntx, ds);


			foreach (API api in lsApis.APIs)
			{
				if (api.IsMasterRepository ||
					AlfaReference.IsNullOrEmpty(api.AlfaRef))
				{
					if (api.IsMasterRepository && !AlfaReference.IsNullOrEmpty(api.AlfaRef))
					{
						AlfaDataSetRow exDsRow = ds.Rows.FindRowByReference(api.AlfaRef);
						if (exDsRow != null)
						{
							AlfaDataSetRow dsRow = ds.AddEmptyRow();
							// ds.Count already includes the row just added, so each new top row
							// gets a distinct negative id as long as rows are only added.
							dsRow.Reference = new AlfaReference(srRow, -ds.Count);
							FillDataSet(ds, dsRow, api);
							// The existing local row becomes a child of the master row.
							// FillDataSet has already given the master row the same reference.
							dsRow.AddRow(exDsRow, true);
							continue;
						}
					}

					AlfaDataSetRow dsRawRow = ds.AddEmptyRow();
					dsRawRow.Reference = new AlfaReference(srRow, -ds.Count);
					FillDataSet(ds, dsRawRow, api);
				}
			}


			foreach (API api in lsApis.APIs)
			{
				if (!api.IsMasterRepository &&
					!AlfaReference.IsNullOrEmpty(api.AlfaRef))
				{
					// FindRowByReference can also find a master row created in pass one, because
					// FillDataSet gave that row the service reference.
					AlfaDataSetRow row = ds.Rows.FindRowByReference(api.AlfaRef);

					if (row != null)
					{
						AlfaDataSetRow subRow = row.CreateSubRow();
						FillDataSet(ds, subRow, api);
					}
					else
					{
						AlfaDataSetRow exDsRow = ds.AddEmptyRow();
						exDsRow.Reference = new AlfaReference(srRow, -ds.Count);
						FillDataSet(ds, exDsRow, api);
					}
				}
			}


			// Only linked services can carry a URL usage, so only their references are passed on
			// for the OpenInSR marking.
			if (lsApis.APIs.Any(s => !AlfaReference.IsNullOrEmpty(s.AlfaRef)))
			{
				List<string> serRef = lsApis.APIs.Where(s => !AlfaReference.IsNullOrEmpty(s.AlfaRef)).Select(s => s.AlfaRef.ToString()).ToList();
				EnableOpenServiceRegistry(ds, serRef);
			}
			return ds;
		}

		/// <summary>
		/// Writes the API's fields into the named columns and tags the row with the extension. A
		/// linked API also gets the service reference, usage reference, master flag and the
		/// connection's colors. An unlinked row keeps its synthetic reference and default colors.
		/// </summary>
		private void FillDataSet(AlfaDataSet ds, AlfaDataSetRow row, API api)
		{
			row.Values[ds.GetColIndex("SR_ServiceKey")].Set(api.Id);
			row.Values[ds.GetColIndex("Name")].Set(api.ApiName);
			row.Values[ds.GetColIndex("Stereotype")].Set(api.Type);
			row.Values[ds.GetColIndex("Version")].Set(api.ApiVersion);
			row.Values[ds.GetColIndex("Description")].Set(api.ApiDescription);
			row.Values[ds.GetColIndex("DBConnection")].Set(api.databaseConnectionName);
			// DBConnRef is the column that RescanServices reads to match a row to its usage.
			row.Values[ds.GetColIndex("DBConnRef")].Set(new AlfaReference(api.databaseConnection));

			row.Tag = AlfaExtensions.APIP;

			if (!AlfaReference.IsNullOrEmpty(api.AlfaRef))
			{
				row.Reference = api.AlfaRef;
				row.Values[ds.GetColIndex("ICURef")].Set(new AlfaReference(api.usageRef));
				row.Values[ds.GetColIndex("IsMasterRepositoryRecord")].Set(api.IsMasterRepository);
				AlfaInstance inst = Cntx.GetInstance(new AlfaReference(api.databaseConnection));
				row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.ColorTranslator.FromHtml(inst.GetStrValue("ForeColor").ToString()),
														  System.Drawing.ColorTranslator.FromHtml(inst.GetStrValue("Color").ToString()));
				row.RowInfo.FgColor = System.Drawing.ColorTranslator.FromHtml(inst.GetStrValue("ForeColor").ToString());
			}

		}


		#region HTTP METHODS

		/// <summary>
		/// For each reference and each usage whose Object equals it, the method resolves the portal
		/// connection and sends a WSDL (SOAP type) or OpenAPI document. It then checks both the
		/// HTTP status and the response's status, stores the returned id as the usage's ExternalID,
		/// and exports the icon and documents. A reference is added to the result once per usage
		/// processed. The first failure throws and stops the remaining references.
		/// </summary>
		public AlfaRefArray CreateServiceInAPIPortal(AlfaRefArray refs, IntegrationConnectionUsageArray assignedDBConnection)
		{
			APIPortalConfig config = APIPortalConfig.GetConfig(Cntx, false);
			AlfaRefArray arr = new AlfaRefArray();
			AlfaReference connection = AlfaReference.Empty;

			for (int i = 0; i < refs.Count; i++)
			{
				var targetINst = assignedDBConnection.Where(s => s.Object.ToString().Equals(refs[i].ToString()));
				if (targetINst != null)
				{
					foreach (IntegrationConnectionUsage inst in targetINst)
					{
						if (AlfaReference.IsNullOrEmpty(inst.Connection))
						{
							// One usage without a connection aborts the whole call, including
							// references not yet processed.
							throw new AlfaDataGetterException(ExtensionsTr.Translate("Assign a valid database connection to the service."));
						}

						connection = inst.Connection;

						arr.Add(refs[i]);

						IList<APIPortalDBConnection> _dbConnections = APIPortalDBConnection.GetDBConnectionByRef(new AlfaRefArray() { connection }, Cntx);
						// The config connection is found by comparing its Name with the DB
						// connection's Connection value. The DB connection is attached to it so
						// that ExportAPIDocuments can read the shared document settings.
						APIPortalConnection cdConnection = config.APIPortalConnections.APIPortalConnection.FirstOrDefault(con => con.Name.Equals(_dbConnections[0].Connection));
						cdConnection.aPIPortalDBConnection = _dbConnections[0];
						// Only Timeout is copied for this post. The icon and document calls pass
						// connection.Attributes directly.
						ConnectionAttributes connectionAttribute = new ConnectionAttributes() { Timeout = cdConnection.Attributes.Timeout };
						API api = GetAPIPortalInstance(cdConnection, refs[i]);
						string hasAuth = RESTClient.GetBasicAuth(cdConnection.UserName, cdConnection.Password);
						Dictionary<string, string> headers = new Dictionary<string, string>()
						{
							{"Authorization", hasAuth},
							{"Accept", "text/plain"},
						};

						HttpResponseMessage response = null;

						// api.Type holds the portal stereotype from AssetTypeMappings. It is
						// compared case-insensitively with the name of APITypes.soapObject.
						if (api.Type.Equals(APITypes.soapObject.ToString(), StringComparison.OrdinalIgnoreCase))
						{
							string text = new ITPlanSolution.ServiceManager(Cntx).GenerateWSDLXML(Cntx, refs[i]);
							string resource = "v1/apis?async=false&type=wsdl";
							if (!string.IsNullOrWhiteSpace(cdConnection.Tenant))
							{
								// Tenant is added with "&" because the resource already has a
								// query string. For tenant t1 the resource becomes
								// "v1/apis?async=false&type=wsdl&tenant=t1".
								resource += "&tenant=" + cdConnection.Tenant;
							}

							response = this.MakeSyncPostRequest(cdConnection.FullBasePath, resource, headers, text, "text/plain", connectionAttribute, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
						}
						else
						{
							string openApi = new OpenAPIManager().GenerateOpenApi(Cntx, refs[i]);
							string resource = "v1/apis?async=false&type=swagger";
							if (!string.IsNullOrWhiteSpace(cdConnection.Tenant))
							{
								resource += "&tenant=" + cdConnection.Tenant;
							}

							response = this.MakeSyncPostRequest(cdConnection.FullBasePath, resource, headers, openApi, "text/plain", connectionAttribute, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
						}

						if (!response.IsSuccessStatusCode)
						{
							FileHelper.WriteLogs(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true), Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
							throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP));
						}

						// .Result blocks until the body has been read; the whole method is
						// synchronous.
						var content = response.Content.ReadAsStringAsync().Result;
						// The body is a JSON array and only its first element is read. An empty
						// array throws here.
						var apiPostResponse = JsonUtils.DeserializeObject<List<APIPostResponse>>(content.RemoveInvalidXmlChars(), false)[0];
						if (!apiPostResponse.status.Equals("SUCCEEDED"))
						{
							throw new AlfaDataGetterException(apiPostResponse.message);
						}

						// The last path segment of link becomes the ExternalID. For example, a
						// link ending in "/apis/42" stores "42".
						List<string> lstLink = apiPostResponse.link.Split('/').ToList();
						string value = lstLink[lstLink.Count - 1];
						UpdateIntegrationConnectionUsage(inst.Reference, value);


						// itemLink is split on '.'. Only when it has exactly five segments is the
						// fourth one stored as the ExternalID of an extra usage with UseCase URL.
						// For example, "a.b.c.d.e" gives "d".
						List<string> lstItemLink = apiPostResponse.itemLink.Split('.').ToList();
						if (lstItemLink.Count == 5)
						{
							var usageInst = IntegrationConnectionManager.CreateUsageInstance(Cntx, refs[i], connection, lstItemLink[3]);
							usageInst.PutValue("UseCase", "URL");
						}


						// The icon and documents are sent after the ExternalID is recorded,
						// because both calls address the API by that id.
						ExportAPIIcon(cdConnection, refs[i], value);

						ExportAPIDocuments(cdConnection, refs[i], value);
					}
				}

			}
			return arr;
		}

		/// <summary>
		/// Sends the service icon as a one-element JSON Patch-style array,
		/// [{"op":"replace","path":"icon","value":&lt;base64 image&gt;}]. A service without an Icon
		/// id sends nothing. A non-success response is logged and thrown.
		/// </summary>
		private void ExportAPIIcon(APIPortalConnection connection, AlfaReference svcRef, string externalId)
		{
			string iconID = Cntx.GetStrValue(svcRef, "Icon", false);
			if (string.IsNullOrWhiteSpace(iconID))
			{
				return;
			}
			string iconStream = CommonUtils.ByteToBase64(Cntx.ModelSource.IconManager.GetIcon(iconID).ImageBuffer);

			List<APIIcon> body = new List<APIIcon>();
			APIIcon icon = new APIIcon();
			icon.op = "replace";
			icon.path = "icon";
			icon.value = iconStream;
			body.Add(icon);
			string content = JsonUtils.SerializeObject(body, false, false);
			
			string hasAuth = RESTClient.GetBasicAuth(connection.UserName, connection.Password);
			Dictionary<string, string> headers = new Dictionary<string, string>()
			{
				{"Authorization", hasAuth},
			};

			string resource = "apis/" + externalId;
			if (!string.IsNullOrWhiteSpace(connection.Tenant))
			{
				// Here the tenant opens the query string with "?", giving "apis/42?tenant=t1".
				resource += "?tenant=" + connection.Tenant;
			}

			HttpResponseMessage response = this.MakeSyncPatchRequest(connection.FullBasePath, resource, headers,
				content, "application/json", connection.Attributes, connection.ActiveProxyInfo,
				connection.ServiceCertificatePath);
			if (!response.IsSuccessStatusCode)
			{
				FileHelper.WriteLogs(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true),
					Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
				throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response,
					AlfaExtensions.APIP));
			}
		}

		/// <summary>
		/// Uploads the service's documents whose extension is in the connection's
		/// SharedDocumentTypes. When SharedDocumentCategories is set, a document must also be in
		/// one of those categories; when it is null, every category passes. No configured types
		/// means nothing is uploaded. Each matching document is a separate multipart post, and the
		/// first failure throws.
		/// </summary>
		private void ExportAPIDocuments(APIPortalConnection connection, AlfaReference svcRef, string externalId)
		{
			AlfaInstance svc = Cntx.GetInstance(svcRef);
			APIPortalDBConnection con = connection.aPIPortalDBConnection;
			AlfaStrArray categories = con.SharedDocumentCategories;
			AlfaStrArray extensions = con.SharedDocumentTypes;

			if (extensions == null || extensions.Count == 0)
			{
				return;
			}

			AlfaRefArray docs = Cntx.GetRefArrayValue(svcRef, "Documents");
			foreach (AlfaReference docRef in docs)
			{
				DocNodeInfo docInfo = Cntx.ModelSource.DocManager.FindDocumentByReference(docRef);
				if (extensions.Contains(docInfo.Extension))
				{
					if (categories != null && !categories.Contains(docInfo.Category))
					{
						continue;
					}

					// Each document is buffered fully in memory, then sent as the multipart field
					// "file" under the document's name.
					Stream fileStream = new MemoryStream();

					Cntx.ModelSource.DocManager.DownloadDocument(docInfo, fileStream);

					MultipartFormDataContent formContent = new MultipartFormDataContent()
					{
						{ new StreamContent(fileStream), "file", docInfo.Name }
					};

					string hasAuth = RESTClient.GetBasicAuth(connection.UserName, connection.Password);
					Dictionary<string, string> headers = new Dictionary<string, string>()
					{
						{"Authorization", hasAuth},
					};

					string resource = "apis/" + externalId + "/files?fileType=documents";
					if (!string.IsNullOrWhiteSpace(connection.Tenant))
					{
						resource += "&tenant=" + connection.Tenant;
					}

					HttpResponseMessage response = this.MakeSyncPostRequest(connection.FullBasePath, resource, headers,
						formContent, connection.Attributes, connection.ActiveProxyInfo, connection.ServiceCertificatePath);
					if (!response.IsSuccessStatusCode)
					{
						FileHelper.WriteLogs(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true),
							Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
						throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response,
							AlfaExtensions.APIP));
					}
				}
			}
		}

		JsonSerializerSettings settings = new JsonSerializerSettings();

		/// <summary>
		/// Owner of the service being updated. UpdateServiceInBriritor sets it for each API before
		/// UpdateOperations, and GetBusinessDataRef uses it as the scope when looking up business
		/// data.
		/// </summary>
		private AlfaReference ComponentReference = AlfaReference.Empty;

		/// <summary>
		/// A non-empty ExternalID is what RescanServices treats as synchronized, so it stops adding
		/// ReadyToSync for that usage.
		/// </summary>
		private void UpdateIntegrationConnectionUsage(AlfaReference usageRef, string externalID)
		{
			AlfaInstance usInnst = Cntx.GetInstanceForUpdate(usageRef);
			usInnst.PutValue("ExternalID", externalID);
		}

		/// <summary>
		/// Builds the export description from the service instance: name, version, description and
		/// the portal type mapped from the local Stereotype. A missing stereotype and a stereotype
		/// with no mapping both throw, each with its own message.
		/// </summary>
		private API GetAPIPortalInstance(APIPortalConnection cdConnection, AlfaReference serRef)
		{
			AlfaInstance inst = Cntx.GetInstance(serRef);
			API api = new API();

			api.AlfaRef = serRef;
			string typeStereotype = null;

			api.ApiName = (inst.GetStrValue("Name")).ToString();
			api.ApiVersion = inst.GetStrValue("Version")?.ToString();
			api.ApiDescription = inst.GetValue("Description")?.ToString();
			string aStereotype = inst.GetStrValue("Stereotype")?.ToString();

			if (!string.IsNullOrWhiteSpace(aStereotype))
			{
				typeStereotype = cdConnection.AssetTypeMappings.GetAPIPortalStereotype(aStereotype);
				if (string.IsNullOrWhiteSpace(typeStereotype))
				{
					throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid asset mapping in the XML object APIPortalConfig."));
				}
			}
			else
			{
				throw new AlfaDataGetterException(ExtensionsTr.Translate("Invalid asset type in the XML object APIPortalConfig."));
			}
			api.Type = typeStereotype;
			return api;
		}


		/// <summary>
		/// Sequential fetch. Only references of class APIPortal_DBConnection are kept from conns.
		/// If conns is given but none qualifies, nothing is fetched. If conns is null or empty,
		/// every configured connection is used. Each configured connection whose Name matches a
		/// resolved DB connection's Connection value gets one full listing request, and the results
		/// are appended to apis.
		/// </summary>
		public void GetAllAPIs(AlfaRefArray conns, APIPortalConfig config, Data apis)
		{
			var tempConns = new AlfaRefArray();
			int typeId = Cntx.GetClassId("APIPortal_DBConnection");

			if (conns != null && conns.Count > 0)
			{
				for (int i = 0; i < conns.Count; i++)
				{
					if (conns[i].ClassId == typeId)
					{
						tempConns.Add(conns[i]);
					}
				}

				// Example: conns [service ref, db ref] keeps only the db ref. conns [service ref]
				// alone returns here without fetching anything.
				if (tempConns.Count == 0)
				{
					return;
				}
			}

			if (tempConns.Count == 0)
			{
				tempConns.AddRange(config.APIPortalConnections.APIPortalConnection.Select(s => new AlfaReference(s.databaseConnection)).ToArray());
			}

			var dbConnection = APIPortalDBConnection.GetDBConnectionByRef(tempConns, Cntx).Select(s => s.Connection);
			foreach (APIPortalConnection cdConnection in config.APIPortalConnections.APIPortalConnection)
			{
				if (dbConnection.Contains(cdConnection.Name))
				{
					string hasAuth = RESTClient.GetBasicAuth(cdConnection.UserName, cdConnection.Password);
					Dictionary<string, string> headers = new Dictionary<string, string>();
					headers.Add("Authorization", hasAuth);

					// result=Complete asks for full details in one call. GetAllAPIsAsync instead
					// lists ids and then fetches each API.
					string resource = "apis?result=Complete";
					if (!string.IsNullOrWhiteSpace(cdConnection.Tenant))
					{
						resource += "&tenant=" + cdConnection.Tenant;
					}

					HttpResponseMessage response = this.MakeSyncGetRequest(cdConnection.FullBasePath, resource, headers,
						cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
					if (!response.IsSuccessStatusCode)
					{
						FileHelper.WriteLogs(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true), 
							Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
						throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP));
					}

					var content = response.Content.ReadAsStringAsync().Result;

					List<APIResponse> _apiResponses = JsonUtils.DeserializeObject<List<APIResponse>>(content.RemoveInvalidXmlChars(), false);

					if (_apiResponses != null)
					{
						List<API> _apis = Utility.GetAPIs(_apiResponses);

						List<APIOperationMethod> _operationMethods = new List<APIOperationMethod>();
						List<APIOperationMethodParameter> _methodsParameters = new List<APIOperationMethodParameter>();

						List<APIOperation> _operations = Utility.GetAPIOperations(_apiResponses, _operationMethods, _methodsParameters);

						// Stamps every record with the connection's identity. Later steps use
						// connectionName and databaseConnection from it to find the config entry
						// and to create usages.
						Utility.AddDBConnectionInfo<API>(_apis, cdConnection.databaseConnection, cdConnection.databaseConnectionName
							, cdConnection.Name);
						Utility.AddDBConnectionInfo<APIOperation>(_operations, cdConnection.databaseConnection, cdConnection.databaseConnectionName
							, cdConnection.Name);
						Utility.AddDBConnectionInfo<APIOperationMethod>(_operationMethods, cdConnection.databaseConnection, cdConnection.databaseConnectionName
							, cdConnection.Name);
						Utility.AddDBConnectionInfo<APIOperationMethodParameter>(_methodsParameters, cdConnection.databaseConnection, cdConnection.databaseConnectionName
							, cdConnection.Name);

						apis.APIs.AddRange(_apis);
						apis.APIOperations.AddRange(_operations);
						apis.APIOperationMethods.AddRange(_operationMethods);
						apis.APIOperationMethodParameters.AddRange(_methodsParameters);
					}
				}
			}
		}

		/// <summary>
		/// Despite the name it is synchronous. For each selected connection it lists API ids, then
		/// fetches each API with Parallel.ForEach limited to MaxThreadCount. Unlike GetAllAPIs,
		/// conns is not filtered by class. Callers use this path only when MaxThreadCount &gt; 0,
		/// since ParallelOptions rejects 0. An exception thrown in an item request reaches the
		/// caller wrapped in an AggregateException.
		/// </summary>
		public void GetAllAPIsAsync(AlfaRefArray conns, APIPortalConfig config, Data apis)
		{
			var tempConns = new AlfaRefArray();

			if (conns != null)
			{
				for (int i = 0; i < conns.Count; i++)
				{
					tempConns.Add(conns[i].ToString());
				}
			}

			if (tempConns.Count == 0)
			{
				tempConns.AddRange(config.APIPortalConnections.APIPortalConnection.Select(s => new AlfaReference(s.databaseConnection)).ToArray());
			}

			var dbConnection = APIPortalDBConnection.GetDBConnectionByRef(tempConns, Cntx)
													.Select(s => s.Connection);

			foreach (APIPortalConnection _connection in config.APIPortalConnections.APIPortalConnection)
			{
				if (dbConnection.Contains(_connection.Name))
				{
					string hasAuth = RESTClient.GetBasicAuth(_connection.UserName, _connection.Password);
					var _headers = new Dictionary<string, string>();
					_headers.Add("Authorization", hasAuth);

					string resource = "apis";
					bool isTenantAvailable = false;
					// The flag makes each per-item request carry the same tenant, for example
					// "apis/42?tenant=t1".
					if (!string.IsNullOrWhiteSpace(_connection.Tenant))
					{
						resource += "?tenant=" + _connection.Tenant;
						isTenantAvailable = true;
					}

					HttpResponseMessage response = this.MakeSyncGetRequest(_connection.FullBasePath, resource, _headers,
						_connection.Attributes, _connection.ActiveProxyInfo, _connection.ServiceCertificatePath);
					if (!response.IsSuccessStatusCode)
					{
						FileHelper.WriteLogs(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true),
							Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
						throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response,
							AlfaExtensions.APIP));
					}
					var content = response.Content.ReadAsStringAsync().Result;

					List<APIRefResponse> _apiResponses = JsonUtils.DeserializeObject<List<APIRefResponse>>(content.RemoveInvalidXmlChars(), false);
					// A missing list skips only the current connection.
					if (_apiResponses == null)
					{
						continue;
					}

					List<string> items = new List<string>();
					foreach (APIRefResponse s in _apiResponses)
					{
						if (isTenantAvailable)
						{
							items.Add($"apis/{s.id}?tenant={_connection.Tenant}");
						}
						else
						{
							items.Add("apis/" + s.id);
						}
					}

					// Items complete in any order, so the order of the merged APIs can differ
					// between runs.
					Parallel.ForEach(items, new ParallelOptions { MaxDegreeOfParallelism = MaxThreadCount }, item =>
					{
						HttpResponseMessage response1 = this.MakeSyncGetRequest(_connection.FullBasePath, item, _headers,
							_connection.Attributes, _connection.ActiveProxyInfo, _connection.ServiceCertificatePath);
						if (!response1.IsSuccessStatusCode)
						{
							FileHelper.WriteLogs(APIExManager.GetExceptionMessage(response1, AlfaExtensions.APIP, true),
								Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
							throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response1,
								AlfaExtensions.APIP));
						}
						var content1 = response1.Content.ReadAsStringAsync().Result;

						APIResponse _apiResponse = JsonUtils.DeserializeObject<APIResponse>(content1.RemoveInvalidXmlChars(), false);
						if (_apiResponse != null)
						{
							List<API> _apis = Utility.GetAPIs(new List<APIResponse>() { _apiResponse });

							List<APIOperationMethod> _operationMethods = new List<APIOperationMethod>();
							List<APIOperationMethodParameter> _methodsParameters = new List<APIOperationMethodParameter>();

							List<APIOperation> _operations = Utility.GetAPIOperations(new List<APIResponse>() { _apiResponse },
								_operationMethods, _methodsParameters);

							Utility.AddDBConnectionInfo<API>(_apis, _connection.databaseConnection, _connection.databaseConnectionName
								, _connection.Name);
							Utility.AddDBConnectionInfo<APIOperation>(_operations, _connection.databaseConnection, _connection.databaseConnectionName
								, _connection.Name);
							Utility.AddDBConnectionInfo<APIOperationMethod>(_operationMethods, _connection.databaseConnection, _connection.databaseConnectionName
								, _connection.Name);
							Utility.AddDBConnectionInfo<APIOperationMethodParameter>(_methodsParameters, _connection.databaseConnection, _connection.databaseConnectionName
								, _connection.Name);

							// List<T> is not thread-safe, so all four lists are appended under one
							// lock.
							lock (apis)
							{
								apis.APIs.AddRange(_apis);
								apis.APIOperations.AddRange(_operations);
								apis.APIOperationMethods.AddRange(_operationMethods);
								apis.APIOperationMethodParameters.AddRange(_methodsParameters);
							}
						}

					});
				}
			}
		}

		#endregion

		#region Create in Briritor

		/// <summary>
		/// Creates a local Service for one fetched row, found by SR_ServiceKey in temp. The service
		/// is created, linked to compRef and given a usage to its connection with the API Id. Its
		/// operations are then inserted: grouped by path for REST, so each path gets one
		/// business-data lookup, or all at once otherwise. A row id not found in temp returns
		/// AlfaReference.Empty.
		/// </summary>
		public override AlfaReference CreateServiceInBriritor(AlfaReference compRef, AlfaDataSet ds, int iRow)
		{
			int classBOId = this.Cntx.GetClassId("BusinessObject");
			// Reloads the config, replacing the one stored by GetServicesFromSR.
			Config = APIPortalConfig.GetConfig(Cntx, false);
			Dictionary<string, AlfaReference> createdBusinessData = new Dictionary<string, AlfaReference>();

			var id = ds.GetString(iRow, "SR_ServiceKey");
			if (temp == null)
			{
				throw new AlfaSolutionException(ExtensionsTr.Translate("Session expired"));
			}

			API targetAPI = temp.APIs.FirstOrDefault(s => s.Id.Equals(id));
			if (targetAPI == null)
			{
				return AlfaReference.Empty;
			}

			APIPortalConnection apiConnection = Config?.APIPortalConnections?.APIPortalConnection.FirstOrDefault(s => s.Name.Equals(targetAPI.connectionName));
			if (apiConnection == null)
			{
				throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid connection in the XML object APIPortalConfig."));
			}
			AlfaInstance serInstance = this.Cntx.CreateInstance("Service");
			serInstance.PutValue("Version", targetAPI.ApiVersion);
			serInstance.PutValue("Name", targetAPI.ApiName);
			serInstance.PutValue("Description", targetAPI.ApiDescription);
			string _alfaStereotype = apiConnection.AssetTypeMappings.GetBriritorStereotype(targetAPI.Type);
			if (string.IsNullOrWhiteSpace(_alfaStereotype))
			{
				throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid asset mapping in the XML object APIPortalConfig."));
			}

            if (targetAPI.Schemes != null && targetAPI.Schemes.Count > 0)
            {
                serInstance.PutValue("Protocols", new AlfaStrArray(targetAPI.Schemes.ToArray()));
            }

			serInstance.PutValue("Stereotype", _alfaStereotype);
			Cntx.AddRelation(compRef, "Services", serInstance.Reference);
			var usageInst = IntegrationConnectionManager.CreateUsageInstance(Cntx, serInstance.Reference, new AlfaReference(targetAPI.databaseConnection), targetAPI.Id, true);

			List<APIOperation> lsOperations = temp.APIOperations.Where(s => s.API_Id.Equals(id)).ToList();
			List<APIOperationMethod> methods = temp.APIOperationMethods.Where(s => s.API_Id.Equals(id)).ToList();

			TechServiceManagerXML tcMngXml = XmlHelper.XmlDeserialize<TechServiceManagerXML>(Cntx.ModelSource.ViewManager.GetXmlObjectDef("TechServiceManager").XmlDef);

			// The operation stereotype is the first child stereotype of the matching service
			// stereotype in the TechServiceManager XML object. When the service stereotype is not
			// found, it stays null.
			TechServiceStereotype targetServSt = tcMngXml.Stereotypes?.FirstOrDefault(s => s.Name.Equals(_alfaStereotype));
			DataTypeMapping dataTypeMapping = Config.ServiceResourceMapping?.DataTypeMappings?.DataTypeMapping?.FirstOrDefault(s => s.BriritorStereotype.Equals(_alfaStereotype));
			APIContext exCntx = new APIContext();
			exCntx.DataTypeMapping = dataTypeMapping;
			exCntx.ServiceInst = serInstance;
			exCntx.aCntx = Cntx;
			string operationStereotype = null;

			if (targetServSt != null &&
				targetServSt.Stereotypes != null)
			{
				operationStereotype = targetServSt.Stereotypes[0].Name;
			}

			APIExManager.MapServiceOperationMethodStereotype(tcMngXml, _alfaStereotype, methods);

			if (targetAPI.Type.Equals(APITypes.restObject.ToString(), StringComparison.OrdinalIgnoreCase))
			{
				foreach (var groupedItem in lsOperations.GroupBy(p => p.Path).Select(p => p))
				{
					string resourcePath = APIManager.RemoveResourcePrefixesAndPathParams(Config.ServiceResourceMapping?.PrefixesToIgnoreOnResouceMapping, groupedItem.Key);
					resourcePath = APIManager.GetValidResourceName(resourcePath);

					AlfaReference bdRef = APIManager.FindBusinessData(Cntx, Config.ServiceResourceMapping, resourcePath, compRef);

					// Only when the found business data is of class BusinessObject is a derived
					// item named "<resource> <api name>" reused or created. For example, resource
					// "orders" and API name "Shop" give "orders Shop". Repeated paths in this call
					// then reuse the cached reference. Any other result, including empty, is
					// passed on unchanged.
					if (!AlfaReference.IsNullOrEmpty(bdRef) &&
						classBOId == bdRef.ClassId)
					{
						string dataName = resourcePath + " " + targetAPI.ApiName;
						if (createdBusinessData.Keys.Contains(dataName))
							bdRef = createdBusinessData[dataName];
						else
						{
							AlfaReference existDataRef = APIExManager.FindBusinessData(Cntx, dataName);
							if (AlfaReference.IsNullOrEmpty(existDataRef))
								bdRef = APIExManager.CreateBusinessData(Cntx, bdRef, dataName);
							else
								bdRef = existDataRef;
							createdBusinessData.Add(dataName, bdRef);
						}
					}
					APIExManager.InsertOperations(exCntx, groupedItem.Select(s => s), methods, operationStereotype, bdRef);
				}
			}
			else
			{
				APIExManager.InsertOperations(exCntx, lsOperations, methods, operationStereotype, null);
			}

			return serInstance.Reference;
		}
		#endregion

		/// <summary>
		/// Builds the portal view URL for a dataset row. It returns null for rows without a real
		/// local reference, such as the synthetic negative ids from ReadResponse. It also returns
		/// null when no usage exists for the service and DBConnection name, or when the connection
		/// or stereotype mapping is missing. Otherwise, with ServiceViewURL V, portal stereotype
		/// rest and ExternalID 42, the result is V + "/c.rest.API-Portal.42".
		/// </summary>
		public override string GetExternalUrlFromSR(AlfaDataSet ds, int index)
        {
	        string externalID = null;
	        string serviceStereotype = null;
	        string externalUrl = null;
	        APIPortalConfig config = APIPortalConfig.GetConfig(Cntx, false);
	        APIPortalConnection dbConnection = null;

	        AlfaReference serRef = ds[index].Reference;

	        if (serRef == null || serRef.IsEmpty || serRef.InstanceId < 0)
		        return null;

	        List<IntegrationConnectionUsageInfo> connectionInfo = DBQuery.GetICUByObject(Cntx, serRef.ToString(),
		        ds.GetString(index, "DBConnection"));

	        if (connectionInfo.Count > 0)
	        {
		        var info = connectionInfo[0];
		        externalID = info.ExternalID;
		        var unitInst = Cntx.GetInstance(info.Object);
		        AlfaInstance dbInst = Cntx.GetInstance(info.Connection);
		        // The config connection is found through the DB connection instance's Connection
		        // attribute, and the stereotype through the linked service instance.
		        string connectionName = dbInst.GetStrValue("Connection").ToString();
		        string aStereotype = unitInst.GetStrValue("Stereotype").ToString();

		        dbConnection = config.APIPortalConnections.APIPortalConnection.FirstOrDefault(s => s.Name.Equals(connectionName));

		        if (dbConnection != null)
		        {
			        serviceStereotype = dbConnection.AssetTypeMappings.GetAPIPortalStereotype(aStereotype);
		        }

	        }
	        else
		        return null;

	        if (externalID != null && serviceStereotype != null && dbConnection != null)
	        {
		        externalUrl = $"{dbConnection.ServiceViewURL}/c.{serviceStereotype}.API-Portal.{externalID}";
	        }

	        return externalUrl;
        }
        
        /// <summary>
        /// Returns how many instances created in the active transaction have Type
        /// APIPortal_DBConnection. Returns 0 when there is no active transaction.
        /// </summary>
        public override int UpdateServicesInSR(AlfaRefArray refs)
        {
	        AlfaRefArray apiPortalRefs = new AlfaRefArray();
	        AlfaInstArray createdInstances = Cntx.ModelSource.GetActiveTransaction()?.CreatedInstances;

	        if (createdInstances == null)
		        return 0;

	        foreach (AlfaInstance inst in createdInstances)
	        {
		        AlfaStrValue type = inst.GetStrValue("Type");

		        if (type != null && type.ToString().Equals("APIPortal_DBConnection"))
		        {
			        apiPortalRefs.Add(inst.Reference);
		        }

	        }


	        return apiPortalRefs.Count;
        }

        /// <summary>
        /// Adds one AlfaExtensionConnection per DB connection instance, carrying its name and
        /// reference and tagged with this extension.
        /// </summary>
        public override void GetSynchConnections(List<AlfaExtensionConnection> conns)
        {
	        APIPortalConfig config = APIPortalConfig.GetConfig(Cntx, false);

	        IList<APIPortalDBConnection> dbConnections = APIPortalDBConnection.GetAllDBConnections(Cntx);

	        foreach (APIPortalDBConnection dbConnection in dbConnections)
	        {
		        AlfaExtensionConnection conn = new AlfaExtensionConnection()
		        {
			        Extension = AlfaExtensions.APIP,
			        Name = dbConnection.Name,
			        Reference = new AlfaReference(dbConnection.REFSTR),
		        };

		        conns.Add(conn);
	        }
        }
        
        #region UPDATE SYNCHRONIZED SERVICES

        /// <summary>
        /// Refreshes local services from the portal. When BaseReference is a Service, only that API
        /// is fetched through GetAPI, which returns data only for master usages. Otherwise every
        /// synchronized connection is considered. Linked APIs are rewritten by
        /// UpdateServiceInBriritor. Unlike GetServicesFromSR, errors are logged and rethrown. A
        /// successful single-service update returns a message with AppError.Warning.
        /// </summary>
        public override ErrorState UpdateAllServiceDetailsFromSR(AlfaPresentationDataSet anObject)
        {
	        ErrorState state = new ErrorState();
	        try
	        {
		        AlfaReference contextRef = anObject?.BaseReference;
		        bool isRelatedToService = false;
		        int serviceClassId = Cntx.GetClassId("Service");
		        if (!AlfaReference.IsNullOrEmpty(contextRef) &&
			        serviceClassId == contextRef.ClassId)
		        {
			        isRelatedToService = true;
		        }

		        int udpatedService = 0;
		        AlfaRefArray connections = new AlfaRefArray();
		        // The legend is created only when the call is not about a single service.
		        if (!isRelatedToService)
		        {
			        CommonUtils.CreateLegend(Cntx, ref anObject);
		        }

		        Data apis = new Data();
		        APIPortalConfig config = APIPortalConfig.GetConfig(Cntx, true);
		        Config = config;

		        IntegrationConnectionUsageArray integrationConnections = DBQuery.GetAllSyncICU(Cntx, "APIPortal_DBConnection");

		        if (isRelatedToService)
		        {
			        apis = GetAPI(contextRef, config);
		        }
		        else
		        {
			        var connectionGroups = integrationConnections.GroupBy(p => p.Connection).Select(p => p);
			        AlfaRefArray conns = new AlfaRefArray();
			        foreach (var connectionInfo in connectionGroups)
			        {
				        if (!AlfaReference.IsNullOrEmpty(connectionInfo.Key))
				        {
					        conns.Add(connectionInfo.Key);
				        }
			        }

			        if (conns.Count == 0)
			        {
				        return state;
			        }

			        IList<APIPortalDBConnection> _dbConnections = APIPortalDBConnection.GetDBConnectionByRef(conns, Cntx);

			        // The grouping is enumerated a second time here, after the connections have
			        // been resolved.
			        foreach (var connectionInfo in connectionGroups)
			        {
				        APIPortalDBConnection dbConn =
					        _dbConnections.FirstOrDefault(s => s.REFSTR.Equals(connectionInfo.Key.ToString()));

				        if (dbConn != null)
				        {
					        // Example: C1 has AutoServiceUpdate true and C2 has it false. A call
					        // with a presentation object updates only C1; a call with anObject
					        // null updates both.
					        if (dbConn.AutoServiceUpdate || anObject == null)
						        connections.Add(connectionInfo.Key);
				        }
			        }

			        if (connections.Count == 0)
			        {
				        return state;
			        }

			        if (config.MaxThreadCount > 0)
			        {
				        MaxThreadCount = config.MaxThreadCount;
			        }
			        if (MaxThreadCount > 0)
			        {
				        GetAllAPIsAsync(connections, config, apis);
			        }
			        else
			        {
				        GetAllAPIs(connections, config, apis);
			        }
		        }

		        if (apis.APIs != null && apis.APIs.Count > 0)
		        {
			        // AlfaRef is set from the full synchronized usage list, matched by ExternalID.
			        // Fetched APIs without a match keep an empty AlfaRef and are skipped by
			        // UpdateServiceInBriritor.
			        GetAlfaMasterRef(apis, integrationConnections);
			        udpatedService = UpdateServiceInBriritor(apis);
		        }

		        // The total is logged only when the call comes without a presentation object.
		        if (anObject == null)
		        {
			        FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("*** Total number of technical services synchronized: {0}"), udpatedService)
				        , extLogWriter, AlfaLogEntryType.INFO);
		        }

		        if (udpatedService > 0 & isRelatedToService)
		        {
			        state = new ErrorState();
			        state.Message = ExtensionsTr.Tr(ExtensionsTr.Translate("Synchronized successfully."));
			        state.Error = AppError.Warning;
		        }
	        }
	        catch (Exception e)
	        {
		        state = new ErrorState();
		        state.Message = APIExManager.GetExceptionMessage(e, AlfaExtensions.APIP);
		        state.Error = AppError.Error;
		        FileHelper.WriteLogs(state.Message, extLogWriter, AlfaLogEntryType.ERROR, null);
		        throw new AlfaSolutionException(state.Message);
	        }

	        return state;
        }


        /// <summary>
        /// For each linked API, the method overwrites Version, Name, Description and Stereotype on
        /// the local service, then merges its operations. It returns the number of linked APIs
        /// processed. The connection is looked up by name through APIPortalConfig.GetConnection,
        /// while Config.ServiceResourceMapping comes from the instance field.
        /// </summary>
        public int UpdateServiceInBriritor(Data _apis)
        {
	        int counter = 0;

	        // All service updates share one transaction. It is ended with true only when every API has been
	        // processed without an exception.
	        Cntx.StartTransaction();
	        try
	        {
	        foreach (API api in _apis.APIs)
	        {
		        if (!AlfaReference.IsNullOrEmpty(api.AlfaRef))
		        {
			        AlfaInstance serInstance = Cntx.GetInstanceForUpdate(api.AlfaRef);
			        // Must be set before UpdateOperations runs, because GetBusinessDataRef uses it
			        // as the lookup scope.
			        this.ComponentReference = Cntx.GetRefValue(serInstance, "Owner");
			        APIPortalConnection cdConnection = APIPortalConfig.GetConnection(Cntx, api.connectionName);

			        if (cdConnection == null)
			        {
				        throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid connection in the XML object APIPortalConfig."));
			        }

			        serInstance.PutValue("Version", api.ApiVersion);
			        serInstance.PutValue("Name", api.ApiName);
			        serInstance.PutValue("Description", api.ApiDescription);
			        string _alfaStereotype = cdConnection.AssetTypeMappings.GetBriritorStereotype(api.Type);
			        if (string.IsNullOrWhiteSpace(_alfaStereotype))
			        {
				        throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid asset mapping in the XML object APIPortalConfig."));
			        }


			        serInstance.PutValue("Stereotype", _alfaStereotype);

			        TechServiceManagerXML tcMngXml = XmlHelper.XmlDeserialize<TechServiceManagerXML>(Cntx.ModelSource.ViewManager.GetXmlObjectDef("TechServiceManager").XmlDef);

			        TechServiceStereotype targetServSt = tcMngXml.Stereotypes?.FirstOrDefault(s => s.Name.Equals(_alfaStereotype));
			        DataTypeMapping dataTypeMapping = Config.ServiceResourceMapping?.DataTypeMappings?.DataTypeMapping?.FirstOrDefault(s => s.BriritorStereotype.Equals(_alfaStereotype));
			        APIContext exCntx = new APIContext();
			        exCntx.DataTypeMapping = dataTypeMapping;
			        exCntx.ServiceInst = serInstance;
			        exCntx.aCntx = Cntx;
			        string operationStereotype = null;

			        if (targetServSt != null &&
				        targetServSt.Stereotypes != null)
			        {
				        operationStereotype = targetServSt.Stereotypes[0].Name;
			        }

			        if (_apis.APIOperations != null && _apis.APIOperations.Count > 0)
			        {
				        // Stereotypes are mapped on the whole method list, not only on this API's
				        // methods.
				        APIExManager.MapServiceOperationMethodStereotype(tcMngXml, _alfaStereotype, _apis.APIOperationMethods);

				        List<APIOperation> lsOperations = _apis.APIOperations.Where(s => s.API_Id.Equals(api.Id)).ToList();
				        List<APIOperationMethod> apiOperationMethods = _apis.APIOperationMethods.Where(s => s.API_Id.Equals(api.Id))?.ToList();
				        
				        UpdateOperations(exCntx, api, lsOperations, apiOperationMethods, operationStereotype);
			        }
			        // An API is counted even when it has no operations to merge.
			        counter++;
		        }
	        }

	        }
	        catch
	        {
		        Cntx.EndTransaction(false);
		        throw;
	        }

	        Cntx.EndTransaction(true);
	        return counter;
        }

        /// <summary>
        /// Merges fetched operations into the service's current structure. For REST, an operation
        /// is matched by name, and by ResourcePath when several share the name. A match gets its
        /// description, path, business-data usage and methods updated. For other types, matching is
        /// by name only and the existing methods are loaded from the store. Unmatched operations
        /// are inserted. Local operations missing from the fetch are not removed.
        /// </summary>
        void UpdateOperations(APIContext exCntx, API api,
	        List<APIOperation> lsOperations, List<APIOperationMethod> methods, string operationStereotype)
        {
	        Dictionary<string, AlfaReference> createdBusinessData = new Dictionary<string, AlfaReference>();
	        int classBOId = this.Cntx.GetClassId("BusinessObject");
	        if (lsOperations == null || lsOperations.Any() == false)
	        {
		        return;
	        }

	        AlfaService service = APIManager.GetServiceInfo(Cntx, exCntx.ServiceInst.Reference);
	        Data data = new Data();
	        data.APIOperationMethods = methods;
	        data.APIOperations = lsOperations;
	        Utility.MapOperationByMethod(service, data);
	        List<string> syncOperations = lsOperations.Select(s => s.Name)?.ToList();
	        var existOperations = service.Operation;
	        if (api.Type.Equals(APITypes.restObject.ToString(), StringComparison.OrdinalIgnoreCase))
	        {
		        foreach (APIOperation apiOperation in lsOperations)
		        {
			        AlfaOperation opBody = null;
			        if (existOperations != null)
			        {
				        List<AlfaOperation> matchingOps = existOperations?.Where(s => s.Name.Equals(apiOperation.Name))?.ToList();

				        // Example: local "get" operations exist at /a and /b. A fetched "get" at
				        // /b updates the /b one. A fetched "get" at /c matches nothing and is
				        // inserted as new.
				        if (matchingOps != null && matchingOps.Count > 1)
				        {
					        opBody = existOperations.FirstOrDefault(s => s.Name.Equals(apiOperation.Name)
										  && s.ResourcePath.Equals(apiOperation.Path));
				        }
				        else if (matchingOps != null && matchingOps.Count > 0)
				        {
					        opBody = matchingOps[0];
				        }
			        }

			        if (opBody != null)
			        {
				        AlfaInstance opInst = Cntx.GetInstanceForUpdate(opBody.REFSTR);
				        opInst.PutValue("Description", apiOperation.Description);
				        opInst.PutValue("ResourcePath", apiOperation.Path);

				        AlfaReference alfaResourceRef = this.GetBusinessDataRef(apiOperation, api.ApiName, createdBusinessData);

				        if (!AlfaReference.IsNullOrEmpty(alfaResourceRef))
				        {
					        var businessDatRef = APIExManager.FindBusinessDataUsageByObject(Cntx, new AlfaRefArray(opInst.Reference));

					        // Creating new Business Data Usage, if it already doesn't exist.
					        if (businessDatRef == null ||
						        businessDatRef.Any(s => s.DataRef.Equals(alfaResourceRef.ToString())) == false)
					        {
						        APIExManager.CreateBusinessDataUsage(Cntx, opInst.Reference, alfaResourceRef);
					        }
				        }

				        List<AlfaOperationMethod> existMethods = opBody.OperationMethod;
				        List<APIOperationMethod> apiOperationMethods = methods.Where(m => m.Opeartion_Id == apiOperation.Opeartion_Id)?.ToList();

				        UpdateExistingItems(exCntx, opInst, apiOperationMethods, existMethods);
			        }
			        else
			        {
				        AlfaReference alfaResourceRef = this.GetBusinessDataRef(apiOperation, api.ApiName, createdBusinessData);
				        APIExManager.InsertOperations(exCntx, new List<APIOperation>() { apiOperation }, methods, operationStereotype, alfaResourceRef);
			        }
		        }
	        }
	        else
	        {
		        foreach (APIOperation apiOperation in lsOperations)
		        {
			        if (existOperations != null)
			        {
				        AlfaOperation opBody = existOperations?.FirstOrDefault(s => s.Name.Equals(apiOperation.Name));

				        if (opBody != null)
				        {
					        AlfaInstance opInst = Cntx.GetInstanceForUpdate(opBody.REFSTR);
					        opInst.PutValue("Description", apiOperation.Description);

					        List<AlfaOperationMethod> existMethods = APIExManager.GetAlfaOpeartionMethods(Cntx, opInst.Reference);
					        List<APIOperationMethod> apiOperationMethods = methods.Where(m => m.Opeartion_Id == apiOperation.Opeartion_Id)?.ToList();

					        UpdateExistingItems(exCntx, opInst, apiOperationMethods, existMethods);
				        }
				        else
				        {
					        APIExManager.InsertOperations(exCntx, new List<APIOperation>() { apiOperation }, methods, operationStereotype, null);
				        }
			        }
			        else
			        {
				        APIExManager.InsertOperations(exCntx, new List<APIOperation>() { apiOperation }, methods, operationStereotype, null);
			        }
		        }
	        }
        }

        /// <summary>
        /// Resolves the business data for an operation path within ComponentReference. When the
        /// result is a BusinessObject, a derived item named "&lt;resource&gt; &lt;api name&gt;" is
        /// reused from newBusinessData, found by name, or created, then cached. Otherwise the
        /// lookup result, possibly empty, is returned.
        /// </summary>
        public AlfaReference GetBusinessDataRef(APIOperation apiOperation, string apiName,
	        Dictionary<string, AlfaReference> newBusinessData)
        {
	        int classBOId = this.Cntx.GetClassId("BusinessObject");

	        string resourcePath = APIManager.RemoveResourcePrefixesAndPathParams(Config.ServiceResourceMapping?.PrefixesToIgnoreOnResouceMapping, apiOperation.Path);
	        resourcePath = APIManager.GetValidResourceName(resourcePath);

	        AlfaReference bdRef = APIManager.FindBusinessData(Cntx, Config.ServiceResourceMapping, resourcePath, ComponentReference);

	        if (!AlfaReference.IsNullOrEmpty(bdRef) &&
		        classBOId == bdRef.ClassId)
	        {
		        string dataName = resourcePath + " " + apiName;
		        if (newBusinessData.Keys.Contains(dataName))
			        bdRef = newBusinessData[dataName];
		        else
		        {
			        AlfaReference existDataRef = APIExManager.FindBusinessData(Cntx, dataName);
			        if (AlfaReference.IsNullOrEmpty(existDataRef))
				        bdRef = APIExManager.CreateBusinessData(Cntx, bdRef, dataName);
			        else
				        bdRef = existDataRef;
			        newBusinessData.Add(dataName, bdRef);
		        }
	        }

	        return bdRef;
        }

        /// <summary>
        /// Methods are matched by Name and Stereotype, and parameters by Name and Type. A matched
        /// method gets its Description updated, and its Binding only when the new one is not blank.
        /// Matched parameters are updated in place and unmatched ones inserted. Unmatched methods
        /// are inserted together with their parameters. Nothing is deleted.
        /// </summary>
        public void UpdateExistingItems(APIContext exCntx, AlfaInstance opInst,
	        List<APIOperationMethod> apiOperationMethods, List<AlfaOperationMethod> existMethods)
        {
	        if (apiOperationMethods == null)
	        {
		        return;
	        }
	        
	        foreach (APIOperationMethod apiOperationMethod in apiOperationMethods)
	        {
		        AlfaOperationMethod method = existMethods != null ? existMethods.FirstOrDefault(s => s.Name.Equals(apiOperationMethod.Name)
			        && s.Stereotype.Equals(apiOperationMethod.Stereotype)) : null;

		        if (method != null)
		        {
			        AlfaInstance methodInst = Cntx.GetInstanceForUpdate(method.REFSTR);
			        methodInst.PutValue("Description", apiOperationMethod.Description);
			        if (!string.IsNullOrWhiteSpace(apiOperationMethod.BindingName))
			        {
				        methodInst.PutValue("Binding", apiOperationMethod.BindingName);
			        }

			        List<AlfaOperationMethodParam> existMtdParms = method.OperationMethodParam;
			        List<APIOperationMethodParameter> apiMethodParameters = apiOperationMethod.APIOperationMethodPrameters;

			        if (apiMethodParameters != null)
			        {
				        foreach (APIOperationMethodParameter apiOperationMethodParameter in apiMethodParameters)
				        {
					        AlfaOperationMethodParam existParam = existMtdParms != null ? existMtdParms.FirstOrDefault(s => s.Name.Equals(apiOperationMethodParameter.Name)
						        && s.Type.Equals(apiOperationMethodParameter.Type)) : null;

					        if (existParam != null)
					        {
						        AlfaInstance mtdParamInst = Cntx.GetInstanceForUpdate(existParam.REFSTR);
						        mtdParamInst.PutValue("Description", apiOperationMethodParameter.Description);
						        // Here only BusinessDataRef is taken from the mapping call. The
						        // DataType written is the value the parameter held before that
						        // call. An unresolved business data leaves the existing link
						        // unchanged.
						        mtdParamInst.PutValue("Mandatory", apiOperationMethodParameter.Mandatory);
						        mtdParamInst.PutValue("DataType", apiOperationMethodParameter.BriritorDataType);

						        APIExManager.MapAlfaDataTypeAndBusinessData(exCntx, new List<APIOperationMethodParameter>() { apiOperationMethodParameter });
						        if (!AlfaReference.IsNullOrEmpty(apiOperationMethodParameter.BusinessDataRef))
						        {
							        mtdParamInst.PutValue("BusinessData", apiOperationMethodParameter.BusinessDataRef);
						        }

					        }
					        else if (apiOperationMethodParameter != null)
					        {
						        APIExManager.MapAlfaDataTypeAndBusinessData(exCntx, new List<APIOperationMethodParameter>() { apiOperationMethodParameter });
						        APIExManager.InsertOperationMethodParams(exCntx, methodInst, new List<APIOperationMethodParameter>() { apiOperationMethodParameter });
					        }
				        }
			        }

		        }
		        else
		        {
			        APIExManager.InsertOperationMethods(exCntx, opInst, new List<APIOperationMethod>() { apiOperationMethod });
		        }
	        }
        }

        #endregion

        /// <summary>
        /// Fills a deviation report comparing a master service with its portal version. Returns
        /// null when the service has no usage or its usage is not master. Returns an empty state
        /// when the portal returns nothing. Errors are logged and rethrown.
        /// </summary>
        public override ErrorState GetMasterDeviationDetails(AlfaPresentationDataSet anObject, AlfaReference serRef)
        {
	        ErrorState state = new ErrorState();
	        try
	        {
		        var integrationConnectionInfo = APIExManager.GetICUByObject(Cntx, "APIPortal_DBConnection", serRef.ToString());
		        if (integrationConnectionInfo == null || !integrationConnectionInfo.IsMaster)
		        {
			        return null;
		        }

		        APIPortalConfig config = APIPortalConfig.GetConfig(Cntx, false);

		        AlfaDataSet dataSet = anObject.DataSet;
		        ServiceDataSet.ConstructServiceDeviationDataSet(dataSet);

		        AlfaService service = APIManager.GetServiceInfo(Cntx, serRef);

		        Data apis = GetAPI(serRef, config);

		        if (apis.APIs.Count == 0)
		        {
			        return state;
		        }

		        Utility.MapOperationByMethod(service, apis);

		        APIExManager.GetMasterDeviationReport(Cntx, dataSet, service, apis.APIOperations, apis.APIOperationMethods, apis.APIOperationMethodParameters);

	        }
	        catch (Exception e)
	        {
		        state = new ErrorState();
		        state.Message = APIExManager.GetExceptionMessage(e, AlfaExtensions.APIP);
		        state.Error = AppError.Error;
		        FileHelper.WriteLogs(state.Message, extLogWriter, AlfaLogEntryType.ERROR);
		        throw new AlfaSolutionException(state.Message);
	        }

	        return state;
        }


        /// <summary>
        /// Fetches one API by the ExternalID of the service's usage and returns its records stamped
        /// with the connection identity. Non-master or unlinked services return an empty Data. A
        /// non-success response throws.
        /// </summary>
        public Data GetAPI(AlfaReference serRef, APIPortalConfig config)
		{
			Data apis = new Data();
			var integrationConnectionInfo = APIExManager.GetICUByObject(Cntx, "APIPortal_DBConnection", serRef.ToString());

			if (integrationConnectionInfo == null || !integrationConnectionInfo.IsMaster)
			{
				return apis;
			}

			List<IntegrationConnectionUsageInfo> _integrationConnections = APIExManager.GetExistingUsageInfo(Cntx, "APIPortal_DBConnection", new List<string>() { serRef.ToString() });
			if (_integrationConnections.Count == 0)
			{
				return apis;
			}

			// Unlike other lookups, this matches the config connection by databaseConnectionName
			// against the usage's Name.
			APIPortalConnection connection = config.APIPortalConnections.APIPortalConnection.FirstOrDefault(s => s.databaseConnectionName.Equals(_integrationConnections[0].Name));

			string resource = "apis/" + _integrationConnections[0].ExternalID;

			if (!string.IsNullOrWhiteSpace(connection.Tenant))
			{
				resource += "?tenant=" + connection.Tenant;
			}

			string hasAuth = RESTClient.GetBasicAuth(connection.UserName, connection.Password);
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Authorization", hasAuth);
			HttpResponseMessage response = this.MakeSyncGetRequest(connection.FullBasePath, resource, headers,
				connection.Attributes, connection.ActiveProxyInfo, connection.ServiceCertificatePath);
			if (!response.IsSuccessStatusCode)
			{
				FileHelper.WriteLogs(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true), 
					Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
				throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP));
			}
			string content = response.Content.ReadAsStringAsync().Result;
			APIResponse apiResponse = JsonUtils.DeserializeObject<APIResponse>(content.RemoveInvalidXmlChars(), false);
			if (apiResponse != null)
			{
				List<API> lstapis = Utility.GetAPIs(new List<APIResponse>() { apiResponse });

				List<APIOperationMethod> _operationMethods = new List<APIOperationMethod>();
				List<APIOperationMethodParameter> _methodsParameters = new List<APIOperationMethodParameter>();

				List<APIOperation> lstOperations = Utility.GetAPIOperations(new List<APIResponse>() { apiResponse },
					_operationMethods, _methodsParameters);

				Utility.AddDBConnectionInfo<API>(lstapis, connection.databaseConnection, connection.databaseConnectionName
					, connection.Name);
				Utility.AddDBConnectionInfo<APIOperation>(lstOperations, connection.databaseConnection, connection.databaseConnectionName
					, connection.Name);
				Utility.AddDBConnectionInfo<APIOperationMethod>(_operationMethods, connection.databaseConnection, connection.databaseConnectionName
					, connection.Name);
				Utility.AddDBConnectionInfo<APIOperationMethodParameter>(_methodsParameters, connection.databaseConnection, connection.databaseConnectionName
					, connection.Name);

				apis.APIs.AddRange(lstapis);
				apis.APIOperations.AddRange(lstOperations);
				apis.APIOperationMethods.AddRange(_operationMethods);
				apis.APIOperationMethodParameters.AddRange(_methodsParameters);
			}

			return apis;
		}



        #region SERVICE PREVIEW

        /// <summary>
        /// Builds a one-row preview of a fetched API, filling only the columns that the current
        /// preview properties created. It needs temp from GetServicesFromSR and returns null for an
        /// unknown id. The Stereotype shown is the local mapping and is not checked for blank.
        /// </summary>
        public override AlfaDataSet GetServicePreview(AlfaDataSet ds, int iRow)
        {
	        AlfaDataSet serviceDs = Cntx.CreateDataSet("", "");

	        AlfaStrArray properties = CommonUtils.GetCurrentScalarPreviewProperties(Cntx, "Service");
	        ServiceDataSet.ConstructPreviewDataSet(Cntx, serviceDs, properties);
	        var id = ds.GetString(iRow, "SR_ServiceKey");

	        if (temp == null)
	        {
		        throw new AlfaSolutionException(ExtensionsTr.Translate("Session expired"));
	        }

	        API targetAPI = temp.APIs.FirstOrDefault(s => s.Id.Equals(id));

	        if (targetAPI == null)
	        {
		        return null;
	        }

	        APIPortalConnection apiConnection = Config?.APIPortalConnections?.APIPortalConnection.FirstOrDefault(s => s.Name.Equals(targetAPI.connectionName));
	        if (apiConnection == null)
	        {
		        throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid connection in the XML object APIPortalConfig."));
	        }

	        string alfaStereotype = apiConnection.AssetTypeMappings.GetBriritorStereotype(targetAPI.Type);

	        AlfaDataSetRow dsrow = serviceDs.AddEmptyRow();
	        if (serviceDs.GetColIndex("SR_ServiceKey") > -1)
		        dsrow.Values[serviceDs.GetColIndex("SR_ServiceKey")].Set(targetAPI.Id);

	        if (serviceDs.GetColIndex("Version") > -1)
		        dsrow.Values[serviceDs.GetColIndex("Version")].Set(targetAPI.ApiVersion);

	        if (serviceDs.GetColIndex("Name") > -1)
		        dsrow.Values[serviceDs.GetColIndex("Name")].Set(targetAPI.ApiName);

	        if (serviceDs.GetColIndex("CREATION_DATE") > -1)
		        dsrow.Values[serviceDs.GetColIndex("CREATION_DATE")].Set(targetAPI.CreationDate);

	        if (serviceDs.GetColIndex("LAST_UPDATE") > -1)
		        dsrow.Values[serviceDs.GetColIndex("LAST_UPDATE")].Set(targetAPI.LastModified);

	        if (serviceDs.GetColIndex("Description") > -1)
		        dsrow.Values[serviceDs.GetColIndex("Description")].Set(targetAPI.ApiDescription);

	        if (serviceDs.GetColIndex("Stereotype") > -1)
		        dsrow.Values[serviceDs.GetColIndex("Stereotype")].Set(alfaStereotype);

	        if (serviceDs.GetColIndex("Protocols") > -1)
		        dsrow.Values[serviceDs.GetColIndex("Protocols")].Set(new AlfaStrArray(targetAPI.Schemes?.ToList()));
            return serviceDs;
        }
        #endregion

        #region HTTP METHODS
        /// <summary>
        /// The HTTP helpers create a new RESTClient per call and return the response without
        /// checking it; every caller tests IsSuccessStatusCode itself. Only attribute.Timeout is
        /// taken from the attributes. This overload sends a string body without an explicit content
        /// type.
        /// </summary>
        public HttpResponseMessage MakeSyncPostRequest(string basePath,
			string resource,
			Dictionary<string, string> headers,
			string content,
			ConnectionAttributes attribute,
			ProxyDetail proxy = null,
			string servicecertificatepath = "")
		{
			RESTClient restClient = new RESTClient(basePath, resource, headers,
				content, attribute.Timeout, proxy, servicecertificatepath);
			HttpResponseMessage response = restClient.PostSync();
			return response;
		}

		/// <summary>
		/// Same as above, with an explicit content type, for example "text/plain" for WSDL and
		/// OpenAPI bodies.
		/// </summary>
		public HttpResponseMessage MakeSyncPostRequest(string basePath,
			string resource,
			Dictionary<string, string> headers,
			string content,
			string contentType,
			ConnectionAttributes attribute,
			ProxyDetail proxy = null,
			string servicecertificatepath = "")
		{
			RESTClient restClient = new RESTClient(basePath, resource, headers,
				content, contentType, attribute.Timeout, proxy, servicecertificatepath);
			HttpResponseMessage response = restClient.PostSync();
			return response;
		}

		/// <summary>
		/// Multipart overload used for document uploads.
		/// </summary>
		public HttpResponseMessage MakeSyncPostRequest(string basePath,
			string resource,
			Dictionary<string, string> headers,
			MultipartFormDataContent content,
			ConnectionAttributes attribute,
			ProxyDetail proxy = null,
			string servicecertificatepath = "")
		{
			RESTClient restClient = new RESTClient(basePath, resource, headers,
				content, attribute.Timeout, proxy, servicecertificatepath);
			HttpResponseMessage response = restClient.PostSync();
			return response;
		}

		/// <summary>
		/// Passes "PATCH" as the method name and sends through PatchSync.
		/// </summary>
		public HttpResponseMessage MakeSyncPatchRequest(string basePath,
			string resource,
			Dictionary<string, string> headers,
			string content,
			string contentType,
			ConnectionAttributes attribute,
			ProxyDetail proxy = null,
			string servicecertificatepath = "")
		{
			RESTClient restClient = new RESTClient("PATCH", basePath, resource, headers,
				content, contentType, attribute.Timeout, proxy, servicecertificatepath);
			HttpResponseMessage response = restClient.PatchSync();
			return response;
		}

		/// <summary>
		/// GET helper used for listing APIs, fetching single APIs and fetching each API in the
		/// parallel path.
		/// </summary>
		public HttpResponseMessage MakeSyncGetRequest(string basePath,
			string resource,
			Dictionary<string, string> headers,
			ConnectionAttributes attribute,
			ProxyDetail proxy = null,
			string servicecertificatepath = "")
		{
			RESTClient restClient = new RESTClient(basePath, resource, headers,
				attribute.Timeout, proxy, servicecertificatepath);
			HttpResponseMessage response = restClient.GetSync();
			return response;
		}
		#endregion
	}
}
