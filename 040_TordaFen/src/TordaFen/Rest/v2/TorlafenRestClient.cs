using System;
using System.Xml;
using QuanoLix;

namespace TordaFen.Rest.v2
{
	//
	// TorlafenRestClient
	//
	public class TorlafenRestClient : RestClient
    {
        public TorlafenRestClient()
        {
        }

        public TorlafenRestClient(TorlafenModelSource ms)
            : base(ms)
        {
        }

		#region Common attributes

        public new static readonly string PARAM_INTERNALUSAGE = string.Format("&{0}={1}",
                                                            "access_type",
                                                            RestEndPoints.Internal);

		public const string CONN_CLASS = "Briritor_DBConnection";

		public const string XML_OBJECT	= "BriritorIntegrationConfig";
		public const string XMLTAG = "BriritorIntegrationConfig";

		public override string XmlObject
		{
			get { return XML_OBJECT; }
		}

		public override string XmlElementTag
		{
			get { return XMLTAG; }
		}
		#endregion

		public TorlafenRestConnectionInfo FindTorlafenRestConnection(string aConnName)
		{
			return FindConnectionByName(aConnName) as TorlafenRestConnectionInfo;
		}

		public TorlafenRestConnectionInfo FindTorlafenRestConnection(TorlafenReference aRef)
		{
			return FindConnectionByReference(aRef) as TorlafenRestConnectionInfo;
		}
		
		/// <summary>
		/// Reads the children of the configuration element and stops at its end tag, so the
		/// caller's reader is left on that end tag. An empty element has no end tag, so it returns
		/// at once without reading.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					// Only "Connection" elements become connections. Other child elements are
					// passed over, and nested content is left to the reader's next steps.
					case XmlNodeType.Element:
						if (reader.Name == "Connection")
						{
							// Each "Connection" element is read by the connection object itself,
							// which parses its own attributes.
							TorlafenRestConnectionInfo info = new TorlafenRestConnectionInfo();
							info.ReadXml(reader);
							Connections.Add(info);
						}
						break;

					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		public override void WriteXml(TorlafenXmlWriter xmlWriter)
		{
		}

		/// <summary>
		/// Resolves the connection, checks that it names a server, and then signs in once. It
		/// throws when a step fails, and returns normally only when a bearer token comes back.
		/// </summary>
		public override void  TestConnection(TorlafenReference aConnRef)
		{
			TorlafenRestConnectionInfo aConn = FindConnectionByReference(aConnRef) as TorlafenRestConnectionInfo;

			if (aConn == null)
				throw new TorlafenSystemException(Tr.Translate("The connection definition has not been found."));

			if (string.IsNullOrEmpty(aConn.Service))
				throw new TorlafenSystemException(Tr.Translate("There is no server to connect to."));

			TorlafenRestClientMethodInfo_GetToken mi = new TorlafenRestClientMethodInfo_GetToken(aConn);
			
			// No access-type parameter is sent, so the test always signs in as an ordinary
			// external caller.
			RestClientToken aToken = GetToken(mi, "", aConn.Proxy);

            // The match is case-sensitive and needs the trailing space. An authorization value
            // that lacks the exact text "bearer " counts as a failed connection.
            if (string.IsNullOrWhiteSpace(aToken.Authorization) || !aToken.Authorization.Contains("bearer "))
                throw new TorlafenSystemException(Tr.Translate("An error has occurred with the connection."));
        }

		/// <summary>
		/// Builds a connection that calls this same server on behalf of the user marked to execute
		/// self-reflective events. It throws when no such user exists.
		/// </summary>
		public TorlafenRestConnectionInfo CreateSelfReflectiveConnection()
		{
			TorlafenUser aUser = MS.UserManager.ReadUserForSelfReflectiveEvents();
			if (aUser == null)
				throw new TorlafenException(Tr.Translate("The user for which the Executes Self-Reflective Events attribute is set to True has not been found."));

			// The user's API hash is used as the password, and the user's current profile becomes
			// the profile. The connection is built fresh on each call and is not added to
			// Connections.
			return new TorlafenRestConnectionInfo {
				Service = MS.GetRestServer(),
				UserName = aUser.Name,
				UserPassword = aUser.ApiHash,
				Profile = aUser.CurrentProfile.Name,
				Name = "SelfReflective Connection",
				IsActive = true
			};
		}

		/// <summary>
		/// A null or empty reference means the caller wants the self-reflective connection. A
		/// reference that matches no connection returns null.
		/// </summary>
		public TorlafenRestConnectionInfo GetConnection(TorlafenReference connRef)
		{
			TorlafenRestConnectionInfo aConn = null;
			if (TorlafenReference.IsNullOrEmpty(connRef)) {
                return this.CreateSelfReflectiveConnection();
            } else {
                aConn = FindConnectionByReference(connRef) as TorlafenRestConnectionInfo;
            }

            return aConn;
		}

		/// <summary>
		/// An empty name follows the same rule: it selects the self-reflective connection, while an
		/// unknown name returns null.
		/// </summary>
		public TorlafenRestConnectionInfo GetConnection(string connName)
		{
            TorlafenRestConnectionInfo aConn = null;
            if (string.IsNullOrEmpty(connName))
            {
                return this.CreateSelfReflectiveConnection();
            }
            else
            {
                aConn = FindConnectionByName(connName) as TorlafenRestConnectionInfo;
            }
			
			return aConn;
		}

		/// <summary>
		/// Signs in fresh for this call and sends the class names as the query text
		/// "names=&lt;classNames&gt;". For example, "A,B" is sent as "names=A,B".
		/// </summary>
		public string CallClasses(TorlafenReference connRef, string classNames)
		{
			TorlafenRestConnectionInfo aConn = GetConnection(connRef);

			TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(aConn);
			
			TorlafenRestClientMethodInfo_GetClasses mi = 
				new TorlafenRestClientMethodInfo_GetClasses(GetToken(miToken, "", aConn.Proxy));

			return MakeRequest(mi, "", "names=" + classNames, aConn.Proxy);
		}

		/// <summary>
		/// Each Call method below follows the same order: resolve the connection, sign in, build
		/// the method info from the token, then send the request. The method info is built from the
		/// token, so the sign-in must come first.
		/// </summary>
		public RestWorkflowResponse CallWorkflow(TorlafenReference connRef, RestWorkflowRequest req, bool bInternalUse)
		{
			string aPostData = JsonUtils.SerializeObject(req);

			TorlafenRestConnectionInfo aConn	= GetConnection(connRef);
			// When bInternalUse is set, the same access-type suffix goes to both the token request
			// and the main request.
			string sAccessType				= bInternalUse ? PARAM_INTERNALUSAGE : "";
            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(aConn);

            TorlafenRestClientMethodInfo_Workflow mi 
				= new TorlafenRestClientMethodInfo_Workflow(GetToken(miToken, sAccessType, aConn.Proxy));
			
			string sResponse = MakeRequest(mi, aPostData, sAccessType, aConn.Proxy);
			RestWorkflowResponse res	= JsonUtils.DeserializeObject<RestWorkflowResponse>(sResponse);
			return res;
		}

		public RestAdifResponse CallAdifImport(TorlafenReference connRef, RestAdifImportRequest req, bool bInternalUse)
		{
			TorlafenRestConnectionInfo conn = GetConnection(connRef);
			return CallAdifImport(conn, req, bInternalUse);
		}

		/// <summary>
		/// This overload takes a connection that has already been resolved, so it skips the
		/// reference lookup.
		/// </summary>
		public RestAdifResponse CallAdifImport(TorlafenRestConnectionInfo conn, RestAdifImportRequest req, bool bInternalUse)
		{
			string aPostData	= JsonUtils.SerializeObject(req);
			string sAccessType	= bInternalUse? PARAM_INTERNALUSAGE: "";

            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);

            TorlafenRestClientMethodInfo_AdifImport mi 
				= new TorlafenRestClientMethodInfo_AdifImport(GetToken(miToken, sAccessType, conn.Proxy), req.UploadFiles);


			return JsonUtils.DeserializeObject<RestAdifResponse>(MakeRequest(mi, aPostData, sAccessType, conn.Proxy));
		}

		public RestAdifExportResponse CallAdifExport(TorlafenReference connRef, RestAdifExportRequest req, bool bInternalUse)
		{
			string aPostData		= JsonUtils.SerializeObject(req);
			TorlafenRestConnectionInfo conn	= GetConnection(connRef);

			return CallAdifExport(conn, aPostData, bInternalUse);
		}

		/// <summary>
		/// args must be JSON that is already serialized. The reference overload passes the
		/// serialized request here.
		/// </summary>
		public RestAdifExportResponse CallAdifExport(TorlafenRestConnectionInfo conn, string args, bool bInternalUse)
		{
			string sAccessType = bInternalUse ? PARAM_INTERNALUSAGE : "";

			TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);

			TorlafenRestClientMethodInfo_AdifExport mi 
				= new TorlafenRestClientMethodInfo_AdifExport(GetToken(miToken, sAccessType, conn.Proxy));

			// The response may come back as text or as raw bytes. Text is read as a JSON response,
			// bytes are wrapped as ResultData, and any other result gives null.
			object oRes = MakeRequestForData(mi, args, sAccessType);
			if (oRes is string)
				return JsonUtils.DeserializeObject<RestAdifExportResponse>(oRes as string);
			if (oRes is byte[])
				return new RestAdifExportResponse { ResultData = (oRes as byte[]) };

			return null;
		}

		public RestAdifSessionStatusResponse CallAdifSessionStatus(TorlafenReference connRef, RestAdifSessionStatusRequest req)
		{
			TorlafenRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			
            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);

            TorlafenRestClientMethodInfo_AdifSessionStatus mi 
				= new TorlafenRestClientMethodInfo_AdifSessionStatus(GetToken(miToken, "", conn.Proxy));
			// Session status and log requests never send the internal access type, whatever the
			// caller's context.
			return JsonUtils.DeserializeObject<RestAdifSessionStatusResponse>(
							MakeRequest(mi, aPostData, "", conn.Proxy));
		}

		public RestAdifLogResponse	CallAdifLog(TorlafenReference connRef, RestAdifLogRequest req)
		{
			TorlafenRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);

            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);
			TorlafenRestClientMethodInfo_AdifLog mi 
				= new TorlafenRestClientMethodInfo_AdifLog(GetToken(miToken, "", conn.Proxy));
			return JsonUtils.DeserializeObject<RestAdifLogResponse>(
							MakeRequest(mi, aPostData, "", conn.Proxy));
		}

		public RestIDocFileListResponse	CallIDocFileList(TorlafenReference connRef, RestIDocFileListRequest req, bool bInternalUse)
		{
			TorlafenRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);

            TorlafenRestClientMethodInfo_IDocFileList mi 
				= new TorlafenRestClientMethodInfo_IDocFileList(GetToken(miToken, sAccessType, conn.Proxy));
			return JsonUtils.DeserializeObject<RestIDocFileListResponse>(
							MakeRequest(mi, aPostData, sAccessType, conn.Proxy));
		}

		public RestIDocUploadResponse CallIDocUpload(TorlafenReference connRef, RestIDocUploadRequest req, bool bInternalUse)
		{
			TorlafenRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);

            TorlafenRestClientMethodInfo_IDocUpload mi 
				= new TorlafenRestClientMethodInfo_IDocUpload(GetToken(miToken, sAccessType, conn.Proxy), req.UploadFile);
			return JsonUtils.DeserializeObject<RestIDocUploadResponse>(
							MakeRequest(mi, aPostData, sAccessType, conn.Proxy));
		}

		public RestIDocDownloadResponse CallIDocDownload(TorlafenReference connRef, RestIDocDownloadRequest req, bool bInternalUse)
		{
			TorlafenRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);

            TorlafenRestClientMethodInfo_IDocDownload mi 
				= new TorlafenRestClientMethodInfo_IDocDownload(GetToken(miToken, sAccessType, conn.Proxy));

			// As with export, a text response is read as JSON and a byte response becomes
			// ResultData. Anything else returns null.
			object oRes = MakeRequestForData(mi, aPostData, sAccessType);
			if (oRes is string)
				return JsonUtils.DeserializeObject<RestIDocDownloadResponse>(oRes as string);
			if (oRes is byte[])
				return new RestIDocDownloadResponse { ResultData = (oRes as byte[]) };

			return null;
		}

		/// <summary>
		/// Takes a connection that has already been resolved and discards the response body.
		/// Failures surface only through what MakeRequest throws.
		/// </summary>
		public void	CallEventCallback(
			TorlafenRestConnectionInfo conn, 
			RestEventCallbackRequest req, 
			bool bInternalUse)
		{
			string aPostData	= JsonUtils.SerializeObject(req);
			string sAccessType	= bInternalUse ? PARAM_INTERNALUSAGE : "";

            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);

            TorlafenRestClientMethodInfo_EventCallback mi 
				= new TorlafenRestClientMethodInfo_EventCallback(GetToken(miToken, sAccessType, conn.Proxy));
			
			MakeRequest(mi, aPostData, sAccessType, conn.Proxy);
		}
		
		public RestTaskEventResponse CallTaskEvent(TorlafenReference connRef, RestTaskEventRequest req, bool bInternalUse)
		{
			TorlafenRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);

            TorlafenRestClientMethodInfo_TaskEvent mi 
				= new TorlafenRestClientMethodInfo_TaskEvent(GetToken(miToken, sAccessType));
			
			string sRes = MakeRequest(mi, aPostData, sAccessType);
			return JsonUtils.DeserializeObject<RestTaskEventResponse>(sRes);
		}

		public RestUpdateMMResponse CallUpdateMM(TorlafenReference connRef, RestUpdateMMRequest req, bool bInternalUse)
		{
			TorlafenRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            TorlafenRestClientMethodInfo_GetToken miToken = new TorlafenRestClientMethodInfo_GetToken(conn);

            TorlafenRestClientMethodInfo_UpdateMM mi 
				= new TorlafenRestClientMethodInfo_UpdateMM(GetToken(miToken, sAccessType, conn.Proxy), req.ConfigFile);
			return JsonUtils.DeserializeObject<RestUpdateMMResponse>(
							MakeRequest(mi, aPostData, sAccessType, conn.Proxy));
		}
    }
}
