/*
 * Reads REST connection definitions from XML and uses them to call a set of v2 endpoints on a
 * remote service. Most Call methods resolve a connection through GetConnection, build a GetToken
 * method info from its credentials, obtain a token with GetToken, wrap that token in an
 * endpoint-specific method info, and send the JSON-serialized request with MakeRequest or
 * MakeRequestForData. A null or empty reference or name switches to a connection built on the fly
 * from the user flagged for self-reflective events. When the internal flag is set, the same
 * access-type fragment goes to both the token request and the endpoint request.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
	//
	// TorlafenRestClient
	//
	public class AlfaRestClient : RestClient
    {
        public AlfaRestClient()
        {
        }

        public AlfaRestClient(AlfaModelSource ms)
            : base(ms)
        {
        }

		#region Common attributes

        /// <summary>
        /// Appended to both the token request and the endpoint request when a caller asks for
        /// internal use. It is built once, at type initialisation, as "&amp;access_type=" followed
        /// by RestEndPoints.Internal.
        /// </summary>
        public new static readonly string PARAM_INTERNALUSAGE = string.Format("&{0}={1}",
                                                            "access_type",
                                                            RestEndPoints.Internal);

		public const string CONN_CLASS = "Briritor_DBConnection";

		/// <summary>
		/// The object name and the element tag are the same string, exposed through the XmlObject
		/// and XmlElementTag overrides below.
		/// </summary>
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

		/// <summary>
		/// Returns null when no connection has this name, and also when the match is not an
		/// AlfaRestConnectionInfo, because of the as cast.
		/// </summary>
		public AlfaRestConnectionInfo FindAlfaRestConnection(string aConnName)
		{
			return FindConnectionByName(aConnName) as AlfaRestConnectionInfo;
		}

		/// <summary>
		/// Same null rule as the name lookup, keyed by reference.
		/// </summary>
		public AlfaRestConnectionInfo FindAlfaRestConnection(AlfaReference aRef)
		{
			return FindConnectionByReference(aRef) as AlfaRestConnectionInfo;
		}
		
		/// <summary>
		/// Expects the reader to be on the container element; an empty element has no children, so
		/// it returns at once. Otherwise it reads forward, parses each Connection element with
		/// AlfaRestConnectionInfo.ReadXml and appends it to Connections, and skips other elements.
		/// It stops at the first end-element node it reads, so each Connection's ReadXml must
		/// consume that Connection's own end tag, or the loop stops early.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Connection")
						{
							AlfaRestConnectionInfo info = new AlfaRestConnectionInfo();
							info.ReadXml(reader);
							Connections.Add(info);
						}
						break;

					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
		}

		/// <summary>
		/// Reports failure only by throwing. A missing definition, a blank Service, or a token
		/// whose Authorization is blank or lacks "bearer " each raise AlfaSystemException with a
		/// translated message. The Contains check is case-sensitive, so only the lowercase form
		/// passes; returning normally means the sign-in worked.
		/// </summary>
		public override void  TestConnection(AlfaReference aConnRef)
		{
			AlfaRestConnectionInfo aConn = FindConnectionByReference(aConnRef) as AlfaRestConnectionInfo;

			if (aConn == null)
				throw new AlfaSystemException(Tr.Translate("The connection definition has not been found."));

			if (string.IsNullOrEmpty(aConn.Service))
				throw new AlfaSystemException(Tr.Translate("There is no server to connect to."));

			AlfaRestClientMethodInfo_GetToken mi = new AlfaRestClientMethodInfo_GetToken(aConn);
			
			// No access-type fragment is sent, so the test signs in the same way whatever internal
			// use later calls request.
			RestClientToken aToken = GetToken(mi, "", aConn.Proxy);

            if (string.IsNullOrWhiteSpace(aToken.Authorization) || !aToken.Authorization.Contains("bearer "))
                throw new AlfaSystemException(Tr.Translate("An error has occurred with the connection."));
        }

		/// <summary>
		/// Builds a connection in memory, not added to Connections, that signs in against the
		/// server MS reports. It uses the user flagged to run self-reflective events, with that
		/// user's ApiHash as the password and the user's current profile name. Throws AlfaException
		/// when no such user is found.
		/// </summary>
		public AlfaRestConnectionInfo CreateSelfReflectiveConnection()
		{
			AlfaUser aUser = MS.UserManager.ReadUserForSelfReflectiveEvents();
			if (aUser == null)
				throw new AlfaException(Tr.Translate("The user for which the Executes Self-Reflective Events attribute is set to True has not been found."));

			return new AlfaRestConnectionInfo {
				Service = MS.GetRestServer(),
				UserName = aUser.Name,
				UserPassword = aUser.ApiHash,
				Profile = aUser.CurrentProfile.Name,
				Name = "SelfReflective Connection",
				IsActive = true
			};
		}

		/// <summary>
		/// A null or empty reference selects the self-reflective connection, which can throw when
		/// no flagged user exists. Otherwise the stored connection is looked up, and null comes
		/// back when none of this type matches.
		/// </summary>
		public AlfaRestConnectionInfo GetConnection(AlfaReference connRef)
		{
			AlfaRestConnectionInfo aConn = null;
			if (AlfaReference.IsNullOrEmpty(connRef)) {
                return this.CreateSelfReflectiveConnection();
            } else {
                aConn = FindConnectionByReference(connRef) as AlfaRestConnectionInfo;
            }

            return aConn;
		}

		/// <summary>
		/// Same rule as the reference overload, keyed by name: a null or empty name gives the
		/// self-reflective connection.
		/// </summary>
		public AlfaRestConnectionInfo GetConnection(string connName)
		{
            AlfaRestConnectionInfo aConn = null;
            if (string.IsNullOrEmpty(connName))
            {
                return this.CreateSelfReflectiveConnection();
            }
            else
            {
                aConn = FindConnectionByName(connName) as AlfaRestConnectionInfo;
            }
			
			return aConn;
		}

		/// <summary>
		/// Sends a GET to the classes endpoint with an empty body. "names=" plus classNames goes in
		/// the slot that other calls use for the access-type fragment; for "A,B" that text is
		/// "names=A,B". classNames is appended as given, and the raw response string is returned
		/// unparsed.
		/// </summary>
		public string CallClasses(AlfaReference connRef, string classNames)
		{
			AlfaRestConnectionInfo aConn = GetConnection(connRef);

			AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(aConn);
			
			AlfaRestClientMethodInfo_GetClasses mi = 
				new AlfaRestClientMethodInfo_GetClasses(GetToken(miToken, "", aConn.Proxy));

			return MakeRequest(mi, "", "names=" + classNames, aConn.Proxy);
		}

		/// <summary>
		/// Serializes the request before resolving the connection, then signs in, posts to the
		/// workflow endpoint and deserializes the reply. One sAccessType string feeds both the
		/// token call and the endpoint call, so either both are internal or neither is.
		/// </summary>
		public RestWorkflowResponse CallWorkflow(AlfaReference connRef, RestWorkflowRequest req, bool bInternalUse)
		{
			string aPostData = JsonUtils.SerializeObject(req);

			AlfaRestConnectionInfo aConn	= GetConnection(connRef);
			string sAccessType				= bInternalUse ? PARAM_INTERNALUSAGE : "";
            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(aConn);

            AlfaRestClientMethodInfo_Workflow mi 
				= new AlfaRestClientMethodInfo_Workflow(GetToken(miToken, sAccessType, aConn.Proxy));
			
			string sResponse = MakeRequest(mi, aPostData, sAccessType, aConn.Proxy);
			RestWorkflowResponse res	= JsonUtils.DeserializeObject<RestWorkflowResponse>(sResponse);
			return res;
		}

		/// <summary>
		/// Resolves the reference, then delegates to the overload that takes a connection; callers
		/// that already hold a connection can call that overload and skip the lookup.
		/// </summary>
		public RestAdifResponse CallAdifImport(AlfaReference connRef, RestAdifImportRequest req, bool bInternalUse)
		{
			AlfaRestConnectionInfo conn = GetConnection(connRef);
			return CallAdifImport(conn, req, bInternalUse);
		}

		/// <summary>
		/// req.UploadFiles is copied into the method info's upload list, while the JSON body still
		/// carries the whole request.
		/// </summary>
		public RestAdifResponse CallAdifImport(AlfaRestConnectionInfo conn, RestAdifImportRequest req, bool bInternalUse)
		{
			string aPostData	= JsonUtils.SerializeObject(req);
			string sAccessType	= bInternalUse? PARAM_INTERNALUSAGE: "";

            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);

            AlfaRestClientMethodInfo_AdifImport mi 
				= new AlfaRestClientMethodInfo_AdifImport(GetToken(miToken, sAccessType, conn.Proxy), req.UploadFiles);


			return JsonUtils.DeserializeObject<RestAdifResponse>(MakeRequest(mi, aPostData, sAccessType, conn.Proxy));
		}

		/// <summary>
		/// Serializes here and passes the JSON text on as args, because the connection overload
		/// takes a ready-made string rather than a request object.
		/// </summary>
		public RestAdifExportResponse CallAdifExport(AlfaReference connRef, RestAdifExportRequest req, bool bInternalUse)
		{
			string aPostData		= JsonUtils.SerializeObject(req);
			AlfaRestConnectionInfo conn	= GetConnection(connRef);

			return CallAdifExport(conn, aPostData, bInternalUse);
		}

		public RestAdifExportResponse CallAdifExport(AlfaRestConnectionInfo conn, string args, bool bInternalUse)
		{
			string sAccessType = bInternalUse ? PARAM_INTERNALUSAGE : "";

			AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);

			AlfaRestClientMethodInfo_AdifExport mi 
				= new AlfaRestClientMethodInfo_AdifExport(GetToken(miToken, sAccessType, conn.Proxy));

			// MakeRequestForData returns text or bytes. A string is parsed as a JSON response, a
			// byte array becomes the ResultData of an otherwise empty response, and any other
			// result, null included, yields null.
			object oRes = MakeRequestForData(mi, args, sAccessType);
			if (oRes is string)
				return JsonUtils.DeserializeObject<RestAdifExportResponse>(oRes as string);
			if (oRes is byte[])
				return new RestAdifExportResponse { ResultData = (oRes as byte[]) };

			return null;
		}

		/// <summary>
		/// Session status and log have no internal-use parameter; both send an empty access-type
		/// string to the token call and the endpoint call.
		/// </summary>
		public RestAdifSessionStatusResponse CallAdifSessionStatus(AlfaReference connRef, RestAdifSessionStatusRequest req)
		{
			AlfaRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			
            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);

            AlfaRestClientMethodInfo_AdifSessionStatus mi 
				= new AlfaRestClientMethodInfo_AdifSessionStatus(GetToken(miToken, "", conn.Proxy));
			return JsonUtils.DeserializeObject<RestAdifSessionStatusResponse>(
							MakeRequest(mi, aPostData, "", conn.Proxy));
		}

		/// <summary>
		/// Follows the same steps as CallAdifSessionStatus, against the log endpoint.
		/// </summary>
		public RestAdifLogResponse	CallAdifLog(AlfaReference connRef, RestAdifLogRequest req)
		{
			AlfaRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);

            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);
			AlfaRestClientMethodInfo_AdifLog mi 
				= new AlfaRestClientMethodInfo_AdifLog(GetToken(miToken, "", conn.Proxy));
			return JsonUtils.DeserializeObject<RestAdifLogResponse>(
							MakeRequest(mi, aPostData, "", conn.Proxy));
		}

		public RestIDocFileListResponse	CallIDocFileList(AlfaReference connRef, RestIDocFileListRequest req, bool bInternalUse)
		{
			AlfaRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);

            AlfaRestClientMethodInfo_IDocFileList mi 
				= new AlfaRestClientMethodInfo_IDocFileList(GetToken(miToken, sAccessType, conn.Proxy));
			return JsonUtils.DeserializeObject<RestIDocFileListResponse>(
							MakeRequest(mi, aPostData, sAccessType, conn.Proxy));
		}

		/// <summary>
		/// req.UploadFile becomes the method info's single upload entry when it is not blank; the
		/// whole request is still serialized into the body.
		/// </summary>
		public RestIDocUploadResponse CallIDocUpload(AlfaReference connRef, RestIDocUploadRequest req, bool bInternalUse)
		{
			AlfaRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);

            AlfaRestClientMethodInfo_IDocUpload mi 
				= new AlfaRestClientMethodInfo_IDocUpload(GetToken(miToken, sAccessType, conn.Proxy), req.UploadFile);
			return JsonUtils.DeserializeObject<RestIDocUploadResponse>(
							MakeRequest(mi, aPostData, sAccessType, conn.Proxy));
		}

		public RestIDocDownloadResponse CallIDocDownload(AlfaReference connRef, RestIDocDownloadRequest req, bool bInternalUse)
		{
			AlfaRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);

            AlfaRestClientMethodInfo_IDocDownload mi 
				= new AlfaRestClientMethodInfo_IDocDownload(GetToken(miToken, sAccessType, conn.Proxy));

			// Text and binary replies are handled as in CallAdifExport, and any other result
			// returns null.
			object oRes = MakeRequestForData(mi, aPostData, sAccessType);
			if (oRes is string)
				return JsonUtils.DeserializeObject<RestIDocDownloadResponse>(oRes as string);
			if (oRes is byte[])
				return new RestIDocDownloadResponse { ResultData = (oRes as byte[]) };

			return null;
		}

		/// <summary>
		/// Takes a connection directly, so GetConnection and its self-reflective fallback are never
		/// used here. The reply from MakeRequest is discarded and nothing is returned.
		/// </summary>
		public void	CallEventCallback(
			AlfaRestConnectionInfo conn, 
			RestEventCallbackRequest req, 
			bool bInternalUse)
		{
			string aPostData	= JsonUtils.SerializeObject(req);
			string sAccessType	= bInternalUse ? PARAM_INTERNALUSAGE : "";

            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);

            AlfaRestClientMethodInfo_EventCallback mi 
				= new AlfaRestClientMethodInfo_EventCallback(GetToken(miToken, sAccessType, conn.Proxy));
			
			MakeRequest(mi, aPostData, sAccessType, conn.Proxy);
		}
		
		/// <summary>
		/// conn supplies only the credentials here; the token call and the request call use
		/// overloads with no proxy argument.
		/// </summary>
		public RestTaskEventResponse CallTaskEvent(AlfaReference connRef, RestTaskEventRequest req, bool bInternalUse)
		{
			AlfaRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);

            AlfaRestClientMethodInfo_TaskEvent mi 
				= new AlfaRestClientMethodInfo_TaskEvent(GetToken(miToken, sAccessType));
			
			string sRes = MakeRequest(mi, aPostData, sAccessType);
			return JsonUtils.DeserializeObject<RestTaskEventResponse>(sRes);
		}

		/// <summary>
		/// req.ConfigFile is queued as an upload when it is not blank, and the whole request is
		/// still serialized as the JSON body.
		/// </summary>
		public RestUpdateMMResponse CallUpdateMM(AlfaReference connRef, RestUpdateMMRequest req, bool bInternalUse)
		{
			AlfaRestConnectionInfo conn	= GetConnection(connRef);
			string aPostData			= JsonUtils.SerializeObject(req);
			string sAccessType			= bInternalUse ? PARAM_INTERNALUSAGE : "";

            AlfaRestClientMethodInfo_GetToken miToken = new AlfaRestClientMethodInfo_GetToken(conn);

            AlfaRestClientMethodInfo_UpdateMM mi 
				= new AlfaRestClientMethodInfo_UpdateMM(GetToken(miToken, sAccessType, conn.Proxy), req.ConfigFile);
			return JsonUtils.DeserializeObject<RestUpdateMMResponse>(
							MakeRequest(mi, aPostData, sAccessType, conn.Proxy));
		}
    }
}
