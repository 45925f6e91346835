/*
 * Talks to the Apptio REST services for a database connection stored in the model. It logs in to
 * get an open token, reads environment, branch and project-setting details, prepares read requests
 * for tables and reports, and uploads a file to a table through a multipart upload sequence. The
 * constructors load the named data transfer configuration into _objConfigHandler and create one
 * RestApiManager. Every request then follows the same path: named SimpleInput parameters are
 * packed into an APIExecInfo, passed to BuildResourceFilter, optionally aimed at a base URL with
 * UpdateBasePath, and sent with ImportData, ExportData or ExportDataAsFile. The token is cached in
 * _anApptioToken and fetched whenever it is empty, and the public readers clear it and call
 * themselves again on a 401 or 403 while a shared retry budget lasts. Responses arrive as DataSet
 * tables that the Process helpers copy into result objects, putting HTTP failure text into
 * ErrorResponse instead of throwing.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;
using RestParameter = Briritor.Extensions.APIIntegration.RestParameter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Briritor.Extensions.Apptio
{
    /// <summary>
    /// Abstract, so it is only used through a subclass, which gets the protected helpers for
    /// preparing element reads and reading their responses. One instance holds one configuration,
    /// one REST manager, one cached token and one retry counter, and all calls on that instance
    /// read and change this shared state.
    /// </summary>
    public abstract class ApptioConnector
    {
        /// <summary>
        /// Shared by every request. BuildResourceFilter and UpdateBasePath change its state, and a
        /// base path set by one call stays in place for the next call that does not set its own. It
        /// is null when the constructor got an empty data transfer name.
        /// </summary>
        protected RestApiManager _anRestApiManager;
        /// <summary>
        /// Separate client used only for the login POST in GetApptioToken; it is created anew on
        /// each login.
        /// </summary>
        protected RestApiClient _anRestApiAuthClient;
        /// <summary>
        /// Model context used to read and write properties of the database connection instance
        /// passed to the methods.
        /// </summary>
        IAlfaContext _anCntx;
        /// <summary>
        /// Configuration loaded from the named data transfer map: URLs, API paths, customer and
        /// environment names, credentials and proxy info. It stays null if the constructor got an
        /// empty name.
        /// </summary>
        protected ApptioConfigHandler _objConfigHandler;
        /// <summary>
        /// Cached login result. Each request method logs in first when ApptioToken is empty, and
        /// CheckForTokenError empties it to force a fresh login on the next request.
        /// </summary>
        private ApptioTokenDetail _anApptioToken = new ApptioTokenDetail();
        /// <summary>
        /// With the counter starting at -1 and only ever incremented, CheckForTokenError allows
        /// four token retries in total for the lifetime of the instance, across all methods.
        /// </summary>
        int _iMaxTokenRetry = 3;
        int _iCurrentTokentry = -1;

        /// <summary>
        /// Apptioopentoken is used both as the request parameter that carries the token and as the
        /// cookie key searched for in the login response.
        /// </summary>
        const string Body = "body";
        const string ContentType = "Content-Type";
        const string Accept = "Accept";
        const string Apptioopentoken = "apptio-opentoken";
        const string StrRequestBody = "RequestBody";

        public ApptioConnector(IAlfaContext anCntx, string sDbConName)
        {
            // The context has to be stored before InitializeConnections, which uses it to build
            // the configuration handler and the REST manager.
            _anCntx = anCntx;
            InitializeConnections(sDbConName);
        }

        /// <summary>
        /// Resolves the data transfer map name from the DataTransferName property of the given
        /// connection instance, then initializes exactly as the string constructor does.
        /// </summary>
        public ApptioConnector(IAlfaContext anCntx, AlfaReference anDbConnectionRef)
        {
            _anCntx = anCntx;
            InitializeConnections(anDbConnectionRef);
        }

        /// <summary>
        /// fetch the project details for selected environment.
        /// </summary>
        public ApptioEnvironmentDetails GetEnvDetails()
        {
            // Builds one EnvironmentDetails request from the configured customer and environment
            // names plus the token, sends it with ImportData and turns the rows into an
            // ApptioEnvironmentDetails. No base path is set here, so the request goes to the base
            // path the manager currently holds: the one given at construction, or the one left by
            // the last call that changed it. Exceptions are logged and returned in ErrorResponse
            // rather than thrown.
            var objApptioEnvDetails = new ApptioEnvironmentDetails();
            try
            {
                // The login has to happen before the inputs are built, because the token value is
                // copied into the apptio-opentoken input below.
                if (string.IsNullOrWhiteSpace(_anApptioToken.ApptioToken))
                {
                    GetApptioToken();
                }

                // The request shape used throughout this class: one APIResource of Simple input
                // type without paging, holding one Simple whose Inputs are the named parameters
                // that BuildResourceFilter applies to the resource named in Name.
                var compDef = new APIExecInfo { ResourceList = new List<APIResource>() };
                var resDef = new APIResource()
                {
                    APIInputType = APIInputType.Simple,
                    Name = "EnvironmentDetails",
                    Paging = false,
                    SimpleInputData = new List<Simple>()
                };
                var resourceData = new Simple { Inputs = new List<SimpleInput>() };
                var filterParam = new SimpleInput
                {
                    ParameterName = "EnvCustomerName",
                    ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvCustomerName
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "EnvName",
                    ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvName
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = Apptioopentoken,
                    ParameterValue = _anApptioToken.ApptioToken
                };
                resourceData.Inputs.Add(filterParam);

                resDef.SimpleInputData.Add(resourceData);
                compDef.ResourceList.Add(resDef);
                _anRestApiManager.BuildResourceFilter(compDef);
                var objApiResponseInfo = _anRestApiManager.ImportData();
                // On a 401 or 403, CheckForTokenError clears the token and, while retries remain,
                // the method calls itself; that call sees the empty token, logs in again and
                // rebuilds the whole request. Once the retry budget is used up, the failing
                // response is processed like any other.
                if (CheckForTokenError(objApiResponseInfo))
                {
                    return GetEnvDetails();
                }
                objApptioEnvDetails = ProcessEnvResponse(objApiResponseInfo);

            }
            catch (Exception ex)
            {
                // The combined message of the exception and its inner exceptions is both returned
                // to the caller and written to the error log.
                var sResponse = ex.GetCombinedMessageFromAllExceptions();
                objApptioEnvDetails.ErrorResponse = sResponse;
                sResponse.WriteToLogHelper(LogSubjects.General, LogHelperType.Error);
            }
            return objApptioEnvDetails;
        }

        /// <summary>
        /// Get all application branchecs of application.
        /// </summary>
        /// <param name="sApptioEnvID">Id of the environment which is to be again</param>
        /// <param name="sSelApp">Applcation Name whose branches to be queried</param>
        public ApptioApplicationBranches GetApplicationBranches(string sApptioEnvID, string sSelApp)
        {
            // Asks FindBranchesUnderProject for the branches of project sSelApp in environment
            // sApptioEnvID. Unlike GetEnvDetails it also sends the API path and the environment
            // id, and points the manager at the service URL before importing; the same token retry
            // by recursion applies.
            var anApptioAppBranches = new ApptioApplicationBranches();
            try
            {
                if (string.IsNullOrWhiteSpace(_anApptioToken.ApptioToken))
                {
                    GetApptioToken();
                }

                var compDef = new APIExecInfo { ResourceList = new List<APIResource>() };
                var resDef = new APIResource()
                {
                    APIInputType = APIInputType.Simple,
                    Name = "FindBranchesUnderProject",
                    Paging = false,
                    SimpleInputData = new List<Simple>()
                };
                var resourceData = new Simple { Inputs = new List<SimpleInput>() };
                var filterParam = new SimpleInput
                {
                    ParameterName = "EnvCustomerName",
                    ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvCustomerName
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "EnvName",
                    ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvName
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "apipath",
                    ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.Apipath
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "projectname",
                    ParameterValue = sSelApp
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = Apptioopentoken,
                    ParameterValue = _anApptioToken.ApptioToken
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "apptio-current-environment",
                    ParameterValue = sApptioEnvID
                };
                resourceData.Inputs.Add(filterParam);
                resDef.SimpleInputData.Add(resourceData);
                compDef.ResourceList.Add(resDef);
                _anRestApiManager.BuildResourceFilter(compDef);
                // Set after BuildResourceFilter and before ImportData; this base path then stays
                // on the manager for later calls that do not set one.
                _anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Serviceurl);
                var objApiResponseInfo = _anRestApiManager.ImportData();
                if (CheckForTokenError(objApiResponseInfo))
                {
                    return GetApplicationBranches(sApptioEnvID, sSelApp);
                }
                anApptioAppBranches = ProcessAppBranchResponse(objApiResponseInfo);
            }
            catch (Exception ex)
            {
                var sResponse = ex.GetCombinedMessageFromAllExceptions();
                anApptioAppBranches.ErrorResponse = sResponse;
                sResponse.WriteToLogHelper(LogSubjects.General, LogHelperType.Error);
            }
            return anApptioAppBranches;
        }

        /// <summary>
        /// Reads the default date and all available period for readig data from Apptio.
        /// </summary>
        public ApptioProjectSettings GetProjectSettings(string sEnvId, string sApplication)
        {
            // Reads project settings for one environment id and project name. The resource name is
            // the ProjectSettings property constant of the connection, and ProcessProjSettings
            // parses the first returned row. On an exception the caller gets GetExceptionMessage
            // in ErrorResponse, while the log gets the combined message of all nested exceptions.
            var objProjectSettings = new ApptioProjectSettings();
            try
            {
                if (string.IsNullOrWhiteSpace(_anApptioToken.ApptioToken))
                {
                    GetApptioToken();
                }

                var compDef = new APIExecInfo { ResourceList = new List<APIResource>() };
                var resDef = new APIResource()
                {
                    APIInputType = APIInputType.Simple,
                    Name = ApptioConstants.ApptioDBCon_Property_ProjectSettings.Datum,
                    Paging = false,
                    SimpleInputData = new List<Simple>()
                };
                var resourceData = new Simple { Inputs = new List<SimpleInput>() };
                var filterParam = new SimpleInput
                {
                    ParameterName = "EnvCustomerName",
                    ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvCustomerName
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "apptio-current-environment",
                    ParameterValue = sEnvId
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = Apptioopentoken,
                    ParameterValue = _anApptioToken.ApptioToken
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "apipath",
                    ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.Apipath
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "projectname",
                    ParameterValue = sApplication
                };
                resourceData.Inputs.Add(filterParam);
                resDef.SimpleInputData.Add(resourceData);
                compDef.ResourceList.Add(resDef);
                _anRestApiManager.BuildResourceFilter(compDef);
                _anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Serviceurl);
                var objApiResponseInfo = _anRestApiManager.ImportData();
                if (CheckForTokenError(objApiResponseInfo))
                {
                    return GetProjectSettings(sEnvId, sApplication);
                }
                objProjectSettings = ProcessProjSettings(objApiResponseInfo);
            }
            catch (Exception ex)
            {
                var sResponse = ex.GetExceptionMessage();
                objProjectSettings.ErrorResponse = sResponse;
                ex.GetCombinedMessageFromAllExceptions().WriteToLogHelper(LogSubjects.General, LogHelperType.Error);
            }
            return objProjectSettings;
        }

        /// <summary>
        /// Reads the default date and all available period for readig data from Apptio.
        /// </summary>
        public ApptioProjectSettings GetProjectSettings(AlfaReference anRefSelectedDbCon, out string sMsg)
        {
            // Refreshes the settings stored on the connection when their last update was a day or
            // more ago (see ReadProjectSettingsFromApptio), so the value read below is either
            // freshly fetched or the stored copy.
            ReadProjectSettingsFromApptio(anRefSelectedDbCon);
            sMsg = string.Empty;
            var sProjSettingForModel = _anCntx.ModelSource.GetValue(anRefSelectedDbCon, ApptioConstants.ApptioDBCon_Property_ProjectSettings.Datum).Datum.ToString() ?? null;
            // An empty stored value sets the connection-not-available message; deserialization
            // still runs, and the time-period check below can replace that message.
            if (string.IsNullOrWhiteSpace(sProjSettingForModel))
            {
                sMsg = ExtensionsTr.Tr(ApptioCommon.msgSelectedDBConnectionNA);
            }
            ApptioProjectSettings objApptioProjectSettings = XmlSerializableUtils.DeserializeFromXml<ApptioProjectSettings>(sProjSettingForModel);
            // The settings count as usable when they exist and hold either a default period or a
            // start period. Otherwise sMsg gets the time-period-not-found message with an empty
            // period name, replacing any earlier message. The settings object is returned either
            // way, and may be null.
            if (objApptioProjectSettings == null || (string.IsNullOrWhiteSpace(objApptioProjectSettings.DefaultTimePeriod) && string.IsNullOrWhiteSpace(objApptioProjectSettings?.AvailableStartTimePeriod)))
            {
                sMsg = string.Format(ExtensionsTr.Tr(ApptioCommon.msgTimePeriodNotFound), string.Empty);
            }
            return objApptioProjectSettings;
        }

        /// <summary>
        /// Uploads one file to an Apptio table with four requests built on one reused APIExecInfo,
        /// then asks once for the processing status. dtFileUploads.Key is the period written into
        /// the upload target mapping, and dtFileUploads.Value is the local file path that is
        /// hashed, sent as the Binary input and named in the mapping. Each step replaces
        /// anExportRes with the parsed response and stops at the first non-empty ErrorResponse, so
        /// later steps are not sent. Exceptions are caught, returned and logged; there is no token
        /// retry on this path.
        /// </summary>
        public ApptioExportDetails ExportToApptio(KeyValuePair<string, string> dtFileUploads, ApptioElement anApptioElement)
        {
            AlfaReference anAlfaReference = anApptioElement.dbConRef;
            string sApptioTableName = anApptioElement.Name;
            var anExportRes = new ApptioExportDetails();
            string sUploadGroupIds = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(_anApptioToken.ApptioToken))
                {
                    GetApptioToken();
                }
                // Despite its name this holds the connection's EnvironmentID property, which
                // PrepareFilterParameters sends as apptio-current-environment; an empty id ends
                // the export before any request is made.
                var serviceURL = _anCntx.ModelSource.GetStrValue(anAlfaReference, ApptioConstants.ApptioDBCon_Property_EnvironmentID.Datum).Datum;
                var sAppName = GetAppNameWithBranch(anAlfaReference);
                if (string.IsNullOrWhiteSpace(serviceURL))
                {
                    anExportRes.ErrorResponse = ExtensionsTr.Tr(ApptioCommon.msgSelectedDBConnectionNA);
                    return anExportRes;
                }
                // All four upload steps go to the data link URL; it is set once here and not
                // changed again in this method.
                _anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Datalinkurl);
                //Starting Multipart processing.
                var compDef = PrepareFilterParameters(serviceURL, dtFileUploads.Value, sApptioTableName);
                // Step one, StartMultipartUpload, sends the file size, the MD5 hash and a body
                // naming the table; its response carries the MultipartUploadId that the later
                // steps need.
                _anRestApiManager.BuildResourceFilter(compDef);
                var objApiResponseInfo = _anRestApiManager.ExportData();
                anExportRes = ProcessExportDetail(objApiResponseInfo);
                if (!string.IsNullOrWhiteSpace(anExportRes.ErrorResponse))
                {
                    return anExportRes;
                }
                // Kept in a local because anExportRes is replaced by each later
                // ProcessExportDetail result, and those responses need not carry this id again.
                sUploadGroupIds = anExportRes.MultipartUploadId;

                //Upload Bytes
                compDef.ResourceList.ForEach(item =>
                {
                    // Step two renames the same resource to UploadMultipartFile, fills the empty
                    // uploadMultipartID placeholder and turns the RequestBody input into a Binary
                    // input holding the file path. This rename matters later, because step four
                    // finds the body input by the name Binary.
                    item.Name = "UploadMultipartFile";
                    item.SimpleInputData.ForEach(iSimpleData =>
                    {
                        iSimpleData.Inputs.ForEach(iSimpleIp =>
                        {
                            if (string.Equals(iSimpleIp.ParameterName, "uploadMultipartID", StringComparison.OrdinalIgnoreCase))
                            {
                                iSimpleIp.ParameterValue = anExportRes.MultipartUploadId;
                            }
                            if (string.Equals(iSimpleIp.ParameterName, StrRequestBody, StringComparison.OrdinalIgnoreCase))
                            {
                                iSimpleIp.ParameterName = "Binary";
                                iSimpleIp.ParameterValue = dtFileUploads.Value;
                            }
                        });
                    });
                });
                _anRestApiManager.BuildResourceFilter(compDef);
                // The only step sent with ExportDataAsFile, the call used for the request that has
                // the Binary file input.
                objApiResponseInfo=_anRestApiManager.ExportDataAsFile();
                anExportRes = ProcessExportDetail(objApiResponseInfo);
                if (!string.IsNullOrWhiteSpace(anExportRes.ErrorResponse))
                {
                    return anExportRes;
                }

                // Call Multipart Finish                
                compDef.ResourceList.ForEach(item =>
                {
                    // Step three changes only the resource name; the inputs left by step two,
                    // including the upload id and the Binary file input, are sent again unchanged.
                    item.Name = "UploadMultipartFinish";
                });
                _anRestApiManager.BuildResourceFilter(compDef);
                objApiResponseInfo = _anRestApiManager.ExportData();
                anExportRes = ProcessExportDetail(objApiResponseInfo);
                if (!string.IsNullOrWhiteSpace(anExportRes.ErrorResponse))
                {
                    return anExportRes;
                }

                // Call Modelling Session and Providing Upload Targes Mapping.
                var objMultiPartUploadRequest = ConstructProcessingBody(sApptioTableName, sAppName, sUploadGroupIds, dtFileUploads);
                compDef.ResourceList.ForEach(item =>
                {
                    // Step four renames the resource to StartMultipartFileProcessing and swaps the
                    // Binary input back to RequestBody, now holding the JSON processing body; its
                    // response supplies the MultipartUploadProcessId used for the status request.
                    item.Name = "StartMultipartFileProcessing";
                    item.SimpleInputData.ForEach(iSimpleData =>
                    {
                        iSimpleData.Inputs.ForEach(iSimpleIp =>
                        {
                            if (string.Equals(iSimpleIp.ParameterName, "Binary", StringComparison.OrdinalIgnoreCase))
                            {
                                iSimpleIp.ParameterName = StrRequestBody;
                                iSimpleIp.ParameterValue = objMultiPartUploadRequest;
                            }
                        });
                    });
                });
                _anRestApiManager.BuildResourceFilter(compDef);
                objApiResponseInfo = _anRestApiManager.ExportData();
                anExportRes = ProcessExportDetail(objApiResponseInfo);
                if (!string.IsNullOrWhiteSpace(anExportRes.ErrorResponse))
                {
                    return anExportRes;
                }
                anExportRes.MultipartUploadId = sUploadGroupIds;
                // CheckMultiPartUploadStatus returns a new result object built from the status
                // response, so the saved upload id is written into it again below before
                // returning.
                anExportRes = CheckMultiPartUploadStatus(anAlfaReference, anExportRes.MultipartUploadProcessId);
                if (!string.IsNullOrWhiteSpace(anExportRes.ErrorResponse))
                {
                    return anExportRes;
                }
                anExportRes.MultipartUploadId = sUploadGroupIds;

            }
            catch (Exception ex)
            {
                anExportRes.ErrorResponse = ex.GetExceptionMessage();
                ex.GetCombinedMessageFromAllExceptions().WriteToLogHelper(LogSubjects.General, LogHelperType.Error);
            }
            return anExportRes;
        }

        /// <summary>
        /// Makes a single status request for a processing id; it does not wait or repeat. A blank
        /// id or an empty connection reference returns the table-metadata read error without
        /// sending anything.
        /// </summary>
        public ApptioExportDetails CheckMultiPartUploadStatus(AlfaReference anRefSelectedDBCon, string sMultipartUploadProcessID)
        {
            if (string.IsNullOrWhiteSpace(sMultipartUploadProcessID) || anRefSelectedDBCon.IsEmpty)
            {
                return new ApptioExportDetails
                {
                    ErrorResponse = ExtensionsTr.Tr(ApptioCommon.msgErrTableMetaInfoRead)
                };
            }

            if (string.IsNullOrWhiteSpace(_anApptioToken.ApptioToken))
            {
                GetApptioToken();
            }

            var serviceURL = _anCntx.ModelSource.GetStrValue(anRefSelectedDBCon, ApptioConstants.ApptioDBCon_Property_EnvironmentID.Datum).Datum;
            // Reuses the start-upload input set with an empty file path, so partSize and md5 are
            // left out and the body names an empty table; afterwards only the resource name and
            // the processid placeholder are changed.
            var compDef = PrepareFilterParameters(serviceURL, string.Empty, string.Empty);
            _anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Datalinkurl);
            compDef.ResourceList.ForEach(item =>
            {
                item.Name = "FindMultipartFileProcessStatus";
                item.SimpleInputData.ForEach(iSimpleData =>
                {
                    iSimpleData.Inputs.ForEach(iSimpleIp =>
                    {
                        if (string.Equals(iSimpleIp.ParameterName, "processid", StringComparison.OrdinalIgnoreCase))
                        {
                            iSimpleIp.ParameterValue = sMultipartUploadProcessID;
                        }
                    });
                });
            });
            _anRestApiManager.BuildResourceFilter(compDef);
            // Sent with ImportData, whereas GetULSBuildStatus sends its request with ExportData.
            var objApiResponseInfo = _anRestApiManager.ImportData();
            return ProcessExportDetail(objApiResponseInfo);
        }

        /// <summary>
        /// Queries SessionBuildStatus on the service URL, sending the given id as sessionID. The
        /// same blank-id and empty-reference guard as CheckMultiPartUploadStatus applies, and the
        /// application name includes the branch suffix when one is set.
        /// </summary>
        public ApptioExportDetails GetULSBuildStatus(AlfaReference anRefSelectedDBCon, string sMultipartUploadProcessID)
        {
            if (string.IsNullOrWhiteSpace(sMultipartUploadProcessID) || anRefSelectedDBCon.IsEmpty)
            {
                return new ApptioExportDetails
                {
                    ErrorResponse = ExtensionsTr.Tr(ApptioCommon.msgErrTableMetaInfoRead)
                };
            }

            if (string.IsNullOrWhiteSpace(_anApptioToken.ApptioToken))
            {
                GetApptioToken();
            }

            var serviceURL = _anCntx.ModelSource.GetStrValue(anRefSelectedDBCon, ApptioConstants.ApptioDBCon_Property_EnvironmentID.Datum).Datum;
            var sApplication = GetAppNameWithBranch(anRefSelectedDBCon);
            var compDef = PrepareFilterParameters(serviceURL, string.Empty, string.Empty);
            _anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Serviceurl);
            compDef.ResourceList.ForEach(item =>
            {
                item.Name = "SessionBuildStatus";
                item.SimpleInputData.ForEach(iSimpleData =>
                {
                    iSimpleData.Inputs.ForEach(iSimpleIp =>
                    {
                        if (string.Equals(iSimpleIp.ParameterName, "processid", StringComparison.OrdinalIgnoreCase))
                        {
                            // The processid placeholder is renamed in place, so the request
                            // carries the id only as sessionID and has no processid input.
                            iSimpleIp.ParameterName = "sessionID";
                            iSimpleIp.ParameterValue = sMultipartUploadProcessID;
                        }
                    });
                    // Adds the inputs this request needs: the customer name as both domain and
                    // EnvCustomerName, the application name with branch as both project and
                    // projectname, and the API path. They are added inside the loop over Simple
                    // entries, and PrepareFilterParameters creates exactly one such entry.
                    var supplier = new SimpleInput() { ParameterName = "domain", ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvCustomerName };
                    iSimpleData.Inputs.Add(supplier);
                    supplier = new SimpleInput() { ParameterName = "project", ParameterValue = sApplication };
                    iSimpleData.Inputs.Add(supplier);
                    supplier = new SimpleInput() { ParameterName = "apipath", ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.Apipath };
                    iSimpleData.Inputs.Add(supplier);
                    supplier = new SimpleInput() { ParameterName = "EnvCustomerName", ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvCustomerName };
                    iSimpleData.Inputs.Add(supplier);
                    supplier = new SimpleInput() { ParameterName = "projectname", ParameterValue = sApplication };
                    iSimpleData.Inputs.Add(supplier);
                });
            });
            _anRestApiManager.BuildResourceFilter(compDef);
            var objApiResponseInfo = _anRestApiManager.ExportData();
            return ProcessExportDetail(objApiResponseInfo);
        }

        /// <summary>
        /// Get Interval between Re-Poll if there is errror retry.
        /// </summary>
        public int GetRePollTimeInMinutes()
        {
            // These pass-throughs, like the request methods, require that construction loaded a
            // configuration, since _objConfigHandler is null otherwise.
            return _objConfigHandler.GetRePollTiming();
        }

        public string ConfigPrefix()
        {
            return _objConfigHandler.DataTransferMap.Prefix;
        }

        public int GetImportThreadCount()
        {
            return _objConfigHandler.GetImportThreadCount();
        }

        public int GetImportPageSize()
        {
            return _objConfigHandler.GetImportPageSize();
        }

        #region Private Methods

        /// <summary>
        /// Prepares, but does not send, a TableData or ReportData request for one element; the
        /// request is only registered with BuildResourceFilter. It validates the connection
        /// properties, resolves the read period and logs in if needed. It returns an empty string
        /// on success or a user message on failure, and on success it also writes the chosen period
        /// into oTableProcessParam.SReadPeriod and the environment and application names into
        /// InternalParams.
        /// </summary>
        protected string InitializeForElementCall(ApptioElementProcessingParams oTableProcessParam)
        {
            string sMsg = string.Empty;
            if (AlfaReference.IsNullOrEmpty(oTableProcessParam.SelDbConRef))
            {
                sMsg = ExtensionsTr.Tr(ApptioCommon.msgSelectedDBConnectionNA);
                return sMsg;
            }

            var sDataTransferMapName = _anCntx.ModelSource.GetStrValue(oTableProcessParam.SelDbConRef, ApptioConstants.ApptioDBCon_Property_DataTransferName.Datum).Datum;
            string sApplicationName = GetAppNameWithBranch(oTableProcessParam.SelDbConRef);
            var sEnvId = _anCntx.ModelSource.GetStrValue(oTableProcessParam.SelDbConRef, ApptioConstants.ApptioDBCon_Property_EnvironmentID.Datum).Datum;
            var sEnvironment = _anCntx.ModelSource.GetStrValue(oTableProcessParam.SelDbConRef, ApptioConstants.ApptioDBCon_Property_Environment.Datum).Datum;
            // All four connection properties must be non-blank; the application name already
            // includes the branch suffix when one is set.
            if (string.IsNullOrWhiteSpace(sDataTransferMapName) || string.IsNullOrWhiteSpace(sApplicationName)
                || string.IsNullOrWhiteSpace(sEnvId) || string.IsNullOrWhiteSpace(sEnvironment))
            {
                sMsg = ExtensionsTr.Tr(ApptioCommon.msgSelectedDBConnectionNA);
                return sMsg;
            }

            //Get Date Field.
            var sSelReadPeriod = GetDefaultTimePeriod(oTableProcessParam.SelDbConRef, oTableProcessParam.SReadPeriod, out var sReadErrMsg);
            // An empty period means GetDefaultTimePeriod could not choose one, and its message is
            // returned unchanged.
            if (string.IsNullOrWhiteSpace(sSelReadPeriod))
            {
                return sReadErrMsg;
            }

            // Written back so that the data path and the date inputs below use the resolved period
            // rather than the one requested.
            oTableProcessParam.SReadPeriod = sSelReadPeriod;
            if (string.IsNullOrWhiteSpace(_anApptioToken.ApptioToken))
            {
                GetApptioToken();
            }

            var compDef = new APIExecInfo { ResourceList = new List<APIResource>() };
            var resDef = new APIResource()
            {
                APIInputType = APIInputType.Simple,
                Name = oTableProcessParam.bIsTable ? "TableData" : "ReportData",
                Paging = false,
                SimpleInputData = new List<Simple>()
            };
            var resourceData = new Simple { Inputs = new List<SimpleInput>() };
            var filterParam = new SimpleInput
            {
                ParameterName = "apipath",
                ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.Apipath
            };
            resourceData.Inputs.Add(filterParam);
            // The parameter name is the lower-cased text of the Environment property constant, the
            // same name MakeElementImportCall uses.
            filterParam = new SimpleInput
            {
                ParameterName = ApptioConstants.ApptioDBCon_Property_Environment.Datum.ToString().ToLower(),
                ParameterValue = sEnvironment
            };
            resourceData.Inputs.Add(filterParam);

            // InternalParams must exist and carry SEnvName and SAppName before
            // ConstructDataPathQueryParam runs below, because the path is built from them.
            if (oTableProcessParam.InternalParams == null)
                oTableProcessParam.InternalParams = new ElementProcessingParamsInternal();

            oTableProcessParam.InternalParams.SEnvName = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvCustomerName;
            oTableProcessParam.InternalParams.SAppName = sApplicationName;
            filterParam = new SimpleInput
            {
                ParameterName = oTableProcessParam.bIsTable ? "dataPath" : "reportPath",
                ParameterValue = ConstructDataPathQueryParam(oTableProcessParam)
            };
            resourceData.Inputs.Add(filterParam);
            // Only the metadata, version and report-component reads get a separate date input;
            // plain data reads carry the period inside the data path instead.
            if (oTableProcessParam.ReadSection == ApptioElementReadSet.MetaInfo || oTableProcessParam.ReadSection == ApptioElementReadSet.VersionInfo || oTableProcessParam.ReadSection == ApptioElementReadSet.ReportComponents)
            {
                filterParam = new SimpleInput()
                {
                    ParameterName = "date",
                    ParameterValue = oTableProcessParam.SReadPeriod
                };
                resourceData.Inputs.Add(filterParam);
            }
            if (oTableProcessParam.ReadSection == ApptioElementReadSet.ReportComponents)
            {
                filterParam = new SimpleInput()
                {
                    ParameterName = "componentId",
                    ParameterValue = oTableProcessParam.ComponentID
                };
                resourceData.Inputs.Add(filterParam);
            }
            filterParam = new SimpleInput
            {
                ParameterName = Apptioopentoken,
                ParameterValue = _anApptioToken.ApptioToken
            };
            resourceData.Inputs.Add(filterParam);
            filterParam = new SimpleInput
            {
                ParameterName = "apptio-current-environment",
                ParameterValue = sEnvId
            };
            resourceData.Inputs.Add(filterParam);

            // Import reads add the period range as xDataDate_From and xDataDate_To inputs, the
            // same names as the synthetic columns that ProcessTableColumNameResponse appends for
            // imports; exports leave them out.
            if (!oTableProcessParam.IsExport)
            {
                //Append Date field value custom match criteria.
                filterParam = new SimpleInput
                {
                    ParameterName = "xDataDate_From",
                    ParameterValue = oTableProcessParam.SReadPeriod
                };
                resourceData.Inputs.Add(filterParam);

                filterParam = new SimpleInput
                {
                    ParameterName = "xDataDate_To",
                    ParameterValue = oTableProcessParam.SReadPeriod_To
                };
                resourceData.Inputs.Add(filterParam);
            }



            // Report reads are paged by row: StartCount becomes startingRow and PageSize becomes
            // rowCount.
            if (!oTableProcessParam.bIsTable && oTableProcessParam.InternalParams != null)
            {
                filterParam = new SimpleInput
                {
                    ParameterName = "startingRow",
                    ParameterValue = oTableProcessParam.InternalParams.StartCount.ToString()
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "rowCount",
                    ParameterValue = oTableProcessParam.InternalParams.PageSize.ToString()
                };
                resourceData.Inputs.Add(filterParam);
            }

            resDef.SimpleInputData.Add(resourceData);
            compDef.ResourceList.Add(resDef);
            _anRestApiManager.BuildResourceFilter(compDef);
            return sMsg;
        }

        /// <summary>
        /// Resolves the period to read: an explicit sTimePeriod if the project lists it as
        /// available, otherwise the project's default period, otherwise its first available period.
        /// An empty return means no period could be chosen, and the reason is in sMsg. Example:
        /// with sTimePeriod empty, DefaultTimePeriod empty and AvailableStartTimePeriod "P1", the
        /// result is "P1".
        /// </summary>
        protected string GetDefaultTimePeriod(AlfaReference anRefSelectedDbCon, string sTimePeriod, out string sMsg)
        {
            sMsg = string.Empty;
            // Fixed English text that only goes to the info log; users get the translated message
            // in sMsg.
            var sReadErrMsg = "Time period details cannot be read from Project settings.";
            var oProjectSettings = GetProjectSettings(anRefSelectedDbCon, out sMsg);
            // Without settings no period is returned; the reason is passed back in sMsg.
            if (oProjectSettings == null)
            {
                sMsg = string.Format(ExtensionsTr.Tr(ApptioCommon.msgTimePeriodNotFound), string.Empty);
                sReadErrMsg.WriteToLogHelper(LogSubjects.General, LogHelperType.Info);
                return string.Empty;
            }

            // An explicitly requested period must be in the project's available list. If it is
            // not, no period is returned and the error message is passed back in sMsg.
            var sSelReadPeriod = sTimePeriod;
            if (!string.IsNullOrWhiteSpace(sSelReadPeriod))
            {
                if (!oProjectSettings.AvailableTimePeriods.Contains(sSelReadPeriod))
                {
                    sMsg = string.Format(ExtensionsTr.Tr(ApptioCommon.msgTimePeriodNotFound), sSelReadPeriod);
                    sReadErrMsg.WriteToLogHelper(LogSubjects.General, LogHelperType.Info);
                    return string.Empty;
                }
                else
                {
                    return sSelReadPeriod;
                }
            }

            //Get Date Field.
            if (!string.IsNullOrWhiteSpace(oProjectSettings?.DefaultTimePeriod))
            {
                sSelReadPeriod = oProjectSettings?.DefaultTimePeriod;
            }
            else if (!string.IsNullOrWhiteSpace(oProjectSettings?.AvailableStartTimePeriod))
            {
                sSelReadPeriod = oProjectSettings?.AvailableStartTimePeriod;
            }

            // Reached only without an explicit period. A found default or start period is returned
            // with sMsg left as GetProjectSettings set it; when neither exists, the not-found
            // message is set and the empty value is returned.
            if (string.IsNullOrWhiteSpace(sSelReadPeriod))
            {
                sMsg = string.Format(ExtensionsTr.Tr(ApptioCommon.msgTimePeriodNotFound), sSelReadPeriod);
                sReadErrMsg.WriteToLogHelper(LogSubjects.General, LogHelperType.Info);
            }
            return sSelReadPeriod;
        }

        /// <summary>
        /// Turns a column-name response into an ApptioElementDetails with a single element.
        /// sTableRow names the DataSet table whose row count becomes iRowCount, and sTableColumn
        /// the table whose TableColumnNames rows give the columns in order. Synthetic columns are
        /// appended, for the date range on import or the export period on export, and default
        /// column types are then inferred from the raw JSON body of the first response.
        /// </summary>
        protected ApptioElementDetails ProcessTableColumNameResponse(APIResponseInfo? anResponse, string sTableRow, string sTableColumn, bool Export)
        {
            var objTableDetails = new ApptioElementDetails();
            var sErrMsg = ReadErrorMessage(anResponse);
            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                objTableDetails.ErrorResponse = sErrMsg;
                return objTableDetails;
            }
            string sColumn = "TableColumnNames";
            objTableDetails.ApptioTables = new List<ApptioElement>();
            var objItemTable = new ApptioElement
            {
                TableColumns = new List<ApptioColumnInfo>()
            };
            int iCnt = anResponse.Data.Tables[sTableRow].Rows.Count;
            objItemTable.iRowCount = iCnt;
            foreach (DataRow objRow in anResponse.Data?.Tables[sTableColumn].Rows)
            {
                string sColName = objRow[sColumn].ToString();
                var objTableColInfo = new ApptioColumnInfo { sColName = sColName };
                objItemTable.TableColumns.Add(objTableColInfo);
            }

            //Append Date field value custom match criteria.
            ApptioColumnInfo appendCol = null;
            // Each synthetic column is added only when the response has no column of that name in
            // any letter case, so a real column of the same name is not duplicated. They go after
            // the real columns, which keeps the real columns at the list positions that
            // IdentifyColumnTypes matches against the JSON row arrays.
            if (!Export)
            {
                //Add Data Colums for xDAta Date From
                if (objItemTable.TableColumns.Find(item => string.Equals(item.sColName, "xDataDate_From", StringComparison.OrdinalIgnoreCase)) == null)
                {
                    appendCol = new ApptioColumnInfo
                    {
                        sColName = "xDataDate_From",
                        eColType = ADIF_DataType.String,
                        eDefaultColType = ADIF_DataType.String,
                        bColInclude = true
                    };
                    objItemTable.TableColumns.Add(appendCol);
                }
            }
            if (!Export)
            {
                //Add Data Colums for xDAta Date To
                if (objItemTable.TableColumns.Find(item => string.Equals(item.sColName, "xDataDate_To", StringComparison.OrdinalIgnoreCase)) == null)
                {
                    appendCol = new ApptioColumnInfo
                    {
                        sColName = "xDataDate_To",
                        eColType = ADIF_DataType.String,
                        eDefaultColType = ADIF_DataType.String,
                        bColInclude = true
                    };
                    objItemTable.TableColumns.Add(appendCol);
                }
            }

            if (Export)
            {
                if (objItemTable.TableColumns.Find(item => string.Equals(item.sColName, "xExportTimePeriod", StringComparison.OrdinalIgnoreCase)) == null)
                {
                    appendCol = new ApptioColumnInfo
                    {
                        sColName = "xExportTimePeriod",
                        eColType = ADIF_DataType.String,
                        eDefaultColType = ADIF_DataType.String,
                        bColInclude = true
                    };
                    objItemTable.TableColumns.Add(appendCol);
                }
            }

            // Blocks on the async read. The raw body is used because type inference walks
            // table.data in the JSON rather than the DataSet.
            string sJsonResp = anResponse.Responses[0].Response.Content.ReadAsStringAsync().Result;
            ReadDefaultColumnType(sJsonResp, ref objItemTable);
            objTableDetails.ApptioTables.Add(objItemTable);
            return objTableDetails;
        }

        /// <summary>
        /// Builds one ApptioElement per TableMetaInfo row. Name and row count are always read; last
        /// update, the current-month flag and the trend flag only when their columns exist. A
        /// response without a TableMetaInfo table returns the table-not-found message.
        /// </summary>
        protected ApptioElementDetails ProcessTableMetaInfoResponse(APIResponseInfo anResponse)
        {
            var objTableDetails = new ApptioElementDetails();
            var sErrMsg = ReadErrorMessage(anResponse);
            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                objTableDetails.ErrorResponse = sErrMsg;
                return objTableDetails;
            }

            //Verify it contains the table name to read.
            if (!anResponse.Data.Tables.Contains("TableMetaInfo"))
            {
                objTableDetails.ErrorResponse = string.Format(ExtensionsTr.Tr(ApptioCommon.msgTableNotFound), "TableMetaInfo");
                return objTableDetails;
            }

            string sTableHeader = "TableName";
            string sLastUpdate = "LastUpdateDate";
            string sUpdateMonth = "UpdatedInCurrentMonth";
            string sCount = "TotalRows";
            string sDataPath = "MetaDataPath";
            objTableDetails.ApptioTables = new List<ApptioElement>();
            DataRowCollection objApptioTables = anResponse.Data?.Tables["TableMetaInfo"].Rows;

            // Optional columns are checked once before the loop; TableName and TotalRows are read
            // from every row without a check, so they must be present.
            bool bLastUpdated = (anResponse.Data.Tables["TableMetaInfo"].Columns.Contains(sLastUpdate));
            bool bUpdateMonth = (anResponse.Data.Tables["TableMetaInfo"].Columns.Contains(sUpdateMonth));
            bool bDataPath = (anResponse.Data.Tables["TableMetaInfo"].Columns.Contains(sDataPath));
            foreach (DataRow objItemRow in objApptioTables)
            {
                var objItemTable = new ApptioElement { Name = objItemRow[sTableHeader].ToString() };
                if (bLastUpdated)
                {
                    objItemTable.LastUpdated = objItemRow[sLastUpdate].ToString();
                }
                // A row count that does not parse as an int leaves iRowCount at its default.
                if (int.TryParse(objItemRow[sCount].ToString(), out int iRowCount))
                {
                    objItemTable.iRowCount = iRowCount;
                }
                if (bUpdateMonth && bool.TryParse(objItemRow[sUpdateMonth].ToString(), out bool bUpdateMnth))
                {
                    objItemTable.UpdatedInCurrentMonth = bUpdateMnth;
                }
                if (bDataPath)
                {
                    string sMetaDataInfo = objItemRow[sDataPath].ToString();
                    // A metadata path containing TREND_APPEND, in any letter case, marks the table
                    // as date bucketised; ReadingTrendDetails then only logs the bracketed values.
                    if (!string.IsNullOrWhiteSpace(sMetaDataInfo) && sMetaDataInfo.IndexOf("TREND_APPEND", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        objItemTable.DateBucketised = true;
                        ReadingTrendDetails(sMetaDataInfo);
                    }
                }
                objTableDetails.ApptioTables.Add(objItemTable);
            }
            return objTableDetails;
        }

        /// <summary>
        /// Returns text only when the response is flagged HasExternalError: the ReasonPhrase of
        /// every response, joined with no separator, while each response body goes to the debug
        /// log. Example: two responses with phrases Not Found and Bad Request give "Not FoundBad
        /// Request". Otherwise it returns an empty string, which every caller here treats as
        /// success.
        /// </summary>
        protected string ReadErrorMessage(APIResponseInfo? anResponse)
        {
            string sErrorMsg = string.Empty;

            if (anResponse.HasExternalError)
            {
                anResponse.Responses.ForEach(item =>
                {
                    sErrorMsg += item.Response.ReasonPhrase;
                    item.Response.Content.ReadAsStringAsync().Result.WriteToLogHelper(LogSubjects.General, LogHelperType.Debug, false);
                });
                return sErrorMsg;
            }
            return sErrorMsg;
        }

        /// <summary>
        /// Treats a 401 or 403 on the first response as an expired token. It logs, clears the
        /// cached token so the next request logs in again, and counts the attempt, returning true
        /// only while the counter stays within _iMaxTokenRetry. Trace: from -1, successive token
        /// errors raise the counter to 0, 1, 2 and 3 and return true; the fifth raises it to 4 and
        /// returns false. The token is cleared even then, and the counter is not reset anywhere in
        /// this class.
        /// </summary>
        protected bool CheckForTokenError(APIResponseInfo? anResponse)
        {
            if (anResponse != null && anResponse.Responses != null && anResponse.Responses.Count > 0)
            {
                if (anResponse.Responses.FirstOrDefault()?.Response.StatusCode == HttpStatusCode.Unauthorized || anResponse.Responses.FirstOrDefault()?.Response.StatusCode == HttpStatusCode.Forbidden)
                {
                    "Retry to get apptiotoken".WriteToLogHelper(LogSubjects.General, LogHelperType.Info);
                    _anApptioToken.ApptioToken = string.Empty;
                    _iCurrentTokentry = ++_iCurrentTokentry;
                    if (_iCurrentTokentry <= _iMaxTokenRetry)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends a single import request named by NameOfCall against the service URL, with API
        /// path, customer, project, token and environment inputs. Any exception is logged and the
        /// method returns null, so callers must handle a null response; there is no token retry
        /// here.
        /// </summary>
        protected APIResponseInfo? MakeElementImportCall(AlfaReference anRefSelectedDBCon, string NameOfCall)
        {
            APIResponseInfo? objApiResponseDetail = null;
            try
            {
                var sApplicationName = GetAppNameWithBranch(anRefSelectedDBCon);
                var sEnvId = _anCntx.ModelSource.GetStrValue(anRefSelectedDBCon, ApptioConstants.ApptioDBCon_Property_EnvironmentID.Datum).Datum;
                var sEnvironment = _anCntx.ModelSource.GetStrValue(anRefSelectedDBCon, ApptioConstants.ApptioDBCon_Property_Environment.Datum).Datum;

                if (string.IsNullOrWhiteSpace(_anApptioToken.ApptioToken))
                {
                    GetApptioToken();
                }

                var compDef = new APIExecInfo { ResourceList = new List<APIResource>() };
                var resDef = new APIResource()
                {
                    APIInputType = APIInputType.Simple,
                    Name = NameOfCall,
                    Paging = false,
                    SimpleInputData = new List<Simple>()
                };
                var resourceData = new Simple { Inputs = new List<SimpleInput>() };
                var simpleInput = new SimpleInput
                {
                    ParameterName = "apipath",
                    ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.Apipath
                };
                resourceData.Inputs.Add(simpleInput);
                simpleInput = new SimpleInput
                {
                    ParameterName = "EnvCustomerName",
                    ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvCustomerName
                };
                resourceData.Inputs.Add(simpleInput);
                simpleInput = new SimpleInput
                {
                    ParameterName = "projectname",
                    ParameterValue = sApplicationName
                };
                resourceData.Inputs.Add(simpleInput);
                simpleInput = new SimpleInput
                {
                    ParameterName = Apptioopentoken,
                    ParameterValue = _anApptioToken.ApptioToken
                };
                resourceData.Inputs.Add(simpleInput);
                simpleInput = new SimpleInput
                {
                    ParameterName = "apptio-current-environment",
                    ParameterValue = sEnvId
                };
                resourceData.Inputs.Add(simpleInput);
                simpleInput = new SimpleInput
                {
                    ParameterName = ApptioConstants.ApptioDBCon_Property_Environment.Datum.ToString().ToLower(),
                    ParameterValue = sEnvironment
                };
                resourceData.Inputs.Add(simpleInput);

                resDef.SimpleInputData.Add(resourceData);
                compDef.ResourceList.Add(resDef);

                _anRestApiManager.BuildResourceFilter(compDef);
                _anRestApiManager.UpdateBasePath(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Serviceurl);
                objApiResponseDetail = _anRestApiManager.ImportData();
            }
            catch (Exception exImpCall)
            {
                exImpCall.GetAllExceptionAsString().WriteToLogHelper(LogSubjects.General, LogHelperType.Error, false);
            }
            return objApiResponseDetail;
        }

        private string ConstructDataPathQueryParam(ApptioElementProcessingParams oTableProcessParam)
        {
            string sFinalQueryPath;
            var eReadSet = oTableProcessParam.ReadSection;
            var sSelEnv = oTableProcessParam.InternalParams.SEnvName;
            var sSelApp = oTableProcessParam.InternalParams.SAppName;
            var sTblName = oTableProcessParam.ElementName;
            var iStartRow = oTableProcessParam.InternalParams.StartCount;
            var iEndRow = oTableProcessParam.InternalParams.EndCount;
            var sSelPeriod = oTableProcessParam.SReadPeriod;
            var sViewPath = oTableProcessParam.sViewPath;
            switch (eReadSet)
            {
                case ApptioElementReadSet.MetaInfo:
                    // 2147483647 is int.MaxValue, used as the LIMIT upper bound; the doubled
                    // braces are C# escapes that produce single braces around each column name.
                    sFinalQueryPath = $"-@C{sSelEnv}:{sSelApp}/Reports/.DateGoesHere/CostModels/Default/.Datasets:/.Summary/!FILTER[Name=\"{sTblName}\"]" +
                                      $"/!LIMIT[0,2147483647,add_other]/!LIMIT_COLUMNS[{{Name}},{{Updated In Current Month}},{{Row Count}},{{Last Updated}},{{Uses Raw Data From}},{{Transform Copied From}}]";
                    break;
                case ApptioElementReadSet.VersionInfo:
                    // The TREND range comes from the StartCount and EndCount in InternalParams.
                    sFinalQueryPath = $"-@C{sSelEnv}:{sSelApp}/Reports/.DateGoesHere/CostModels/Default/.Datasets:/.Summary/!FILTER[Name=\"{sTblName}\"]" +
                                      $"/!TREND[{iStartRow},{iEndRow},Name,Transform+Copied+From]/!SORT[{{Group}}|asc,{{Cells}}|desc]/!LIMIT[0,2147483647,add_other]/!LIMIT_COLUMNS[][{{Group}}]";
                    break;
                case ApptioElementReadSet.ReportComponents:
                    sFinalQueryPath = $"-@C{sSelEnv}:{sSelApp}/Reports/{sSelPeriod}/CostModels/Default{sViewPath}";
                    break;
                default:
                    sFinalQueryPath = $"-@C{sSelEnv}:{sSelApp}/Data/{sSelPeriod}/{sTblName}";
                    break;
            }
            return sFinalQueryPath;
        }

        private void InitializeConnections(AlfaReference anRefSelectedDBCon)
        {
            var sSelectedDataTransMapName = _anCntx.ModelSource.GetStrValue(anRefSelectedDBCon, ApptioConstants.ApptioDBCon_Property_DataTransferName.Datum).Datum;
            InitializeConnections(sSelectedDataTransMapName);
        }

        /// <summary>
        /// A blank name returns without creating the configuration handler or the REST manager,
        /// leaving both null; the request methods dereference both, so the instance only works when
        /// a name was found.
        /// </summary>
        private void InitializeConnections(string sSelectedDataTransMapName)
        {
            if (string.IsNullOrWhiteSpace(sSelectedDataTransMapName))
            {
                return;
            }
            _objConfigHandler = new ApptioConfigHandler(_anCntx, sSelectedDataTransMapName);
            // The REST manager is built from the two named text templates, the front door URL (or
            // an empty string when none is configured) and the proxy settings.
            var apiFileInfo = new APIFileInfo
            {
                FileType = APIFileType.AlfaTextTemplate,
                OASFileName = "ApptioOAS",
                RPFileName = "ApptioResConfig"
            };

            string sFrontDoorUrl = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.Frontdoorurl ?? "";
            _anRestApiManager = new RestApiManager(_anCntx, apiFileInfo, sFrontDoorUrl, _objConfigHandler.GetProxInfo());
        }

        /// <summary>
        /// Scans every row of the first table. The environment id and name keep the last non-blank
        /// value seen, and a row's name is added as an available application only when its appUrl
        /// contains "#:"; other rows contribute only the id and name.
        /// </summary>
        private ApptioEnvironmentDetails ProcessEnvResponse(APIResponseInfo anResponse)
        {
            var objApptioEnvDetail = new ApptioEnvironmentDetails();
            var sErrMsg = ReadErrorMessage(anResponse);
            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                objApptioEnvDetail.ErrorResponse = sErrMsg;
                return objApptioEnvDetail;
            }
            string sEnvID = "id";
            string sEnvNameHeader = "EnvName";
            string sUrl = "appUrl";
            string sApplicationHeader = "name";

            objApptioEnvDetail.AvailableApplications = new AlfaStrArray();

            foreach (DataRow objItemRow in anResponse.Data?.Tables[0].Rows)
            {
                var sEnvId = objItemRow[sEnvID].ToString();
                var sEnvironment = objItemRow[sEnvNameHeader].ToString();
                if (!string.IsNullOrWhiteSpace(sEnvId))
                {
                    objApptioEnvDetail.EnvID = sEnvId;
                }

                if (!string.IsNullOrWhiteSpace(sEnvironment))
                {
                    objApptioEnvDetail.EnvName = sEnvironment;
                }

                var sEnvUrl = objItemRow[sUrl].ToString();
                if (!string.IsNullOrWhiteSpace(sEnvUrl) && sEnvUrl.Contains("#:"))
                {
                    var sProjName = objItemRow[sApplicationHeader].ToString();
                    objApptioEnvDetail.AvailableApplications.Add(sProjName);

                }

            }

            return objApptioEnvDetail;
        }

        /// <summary>
        /// Reads all settings from the first row of the first table. A response without rows throws
        /// on Rows[0], and the exception is caught by the calling GetProjectSettings.
        /// </summary>
        private ApptioProjectSettings ProcessProjSettings(APIResponseInfo anResponse)
        {
            var objProjSettings = new ApptioProjectSettings();
            var sErrMsg = ReadErrorMessage(anResponse);
            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                objProjSettings.ErrorResponse = sErrMsg;
                return objProjSettings;
            }
            objProjSettings.IsoLocale = anResponse.Data?.Tables[0].Rows[0]["IsoLocale"].ToString();
            if (int.TryParse(anResponse.Data?.Tables[0].Rows[0]["WinLocale"].ToString(), out int iLocale))
            {
                objProjSettings.WinLocale = iLocale;
            }
            objProjSettings.DefaultTimePeriod = anResponse.Data?.Tables[0].Rows[0]["DefaultTimePeriod"].ToString();
            objProjSettings.AvailableStartTimePeriod = anResponse.Data?.Tables[0].Rows[0]["EffectiveFirstDate"].ToString();
            objProjSettings.AvailableEndTimePeriod = anResponse.Data?.Tables[0].Rows[0]["EffectiveLastDate"].ToString();
            objProjSettings.DefiningCalendarMonth = anResponse.Data?.Tables[0].Rows[0]["DefiningCalendarMonth"].ToString();
            // AvailableDates is a comma list that is split without trimming, so "P1,P2" gives P1
            // and P2; the list is only assigned when the value is non-blank.
            var sAvailableDates = anResponse.Data?.Tables[0].Rows[0]["AvailableDates"].ToString();
            if (!string.IsNullOrWhiteSpace(sAvailableDates))
            {
                objProjSettings.AvailableTimePeriods = new List<string>();
                objProjSettings.AvailableTimePeriods.AddRange(sAvailableDates.Split(',').ToList());
            }
            return objProjSettings;
        }

        /// <summary>
        /// Used by every upload and status step. After the HTTP error check it copies each known
        /// column present in the first table from that table's first row, so a response can fill
        /// any subset of the fields. A missing table or row, or any other read failure, becomes the
        /// generic export error message.
        /// </summary>
        private ApptioExportDetails ProcessExportDetail(APIResponseInfo anResponse)
        {
            var objEnvironmentDetails = new ApptioExportDetails();
            var sErrMsg = ReadErrorMessage(anResponse);
            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                objEnvironmentDetails.ErrorResponse = sErrMsg;
                return objEnvironmentDetails;
            }
            try
            {
                //Read Properties if available
                var anFetchCols = anResponse.Data.Tables[0].Columns;
                if (anFetchCols.Contains("MultipartUploadId"))
                {
                    objEnvironmentDetails.MultipartUploadId = anResponse.Data.Tables[0].Rows[0]["MultipartUploadId"].ToString();
                }
                if (anFetchCols.Contains("MultipartUploadProcessId"))
                {
                    objEnvironmentDetails.MultipartUploadProcessId = anResponse.Data.Tables[0].Rows[0]["MultipartUploadProcessId"].ToString();
                }
                if (anFetchCols.Contains("MultipartUploadGroupSessionId"))
                {
                    objEnvironmentDetails.MultipartCalcStatusSessionId = anResponse.Data.Tables[0].Rows[0]["MultipartUploadGroupSessionId"].ToString();
                }
                // MultipartUploadGroupSessionId takes precedence; MultipartUploadSessionId is read
                // only when the group id is absent or blank.
                if (string.IsNullOrWhiteSpace(objEnvironmentDetails.MultipartCalcStatusSessionId))
                {
                    if (anFetchCols.Contains("MultipartUploadSessionId"))
                    {
                        objEnvironmentDetails.MultipartCalcStatusSessionId = anResponse.Data.Tables[0].Rows[0]["MultipartUploadSessionId"].ToString();
                    }
                }
                if (anFetchCols.Contains("Statuscode"))
                {
                    objEnvironmentDetails.Statuscode = anResponse.Data.Tables[0].Rows[0]["Statuscode"].ToString();
                }
                if (anFetchCols.Contains("ErrorCode"))
                {
                    objEnvironmentDetails.ErrorCode = anResponse.Data.Tables[0].Rows[0]["ErrorCode"].ToString();
                }
                if (anFetchCols.Contains("Detail"))
                {
                    objEnvironmentDetails.Detail = anResponse.Data.Tables[0].Rows[0]["Detail"].ToString();
                }
                if (anFetchCols.Contains("SessionId"))
                {
                    objEnvironmentDetails.SessionId = anResponse.Data.Tables[0].Rows[0]["SessionId"].ToString();
                }
                if (anFetchCols.Contains("devEnvStatus"))
                {
                    objEnvironmentDetails.devEnvStatus = anResponse.Data.Tables[0].Rows[0]["devEnvStatus"].ToString();
                }
                if (anFetchCols.Contains("stgEnvStatus"))
                {
                    objEnvironmentDetails.stgEnvStatus = anResponse.Data.Tables[0].Rows[0]["stgEnvStatus"].ToString();
                }
                if (anFetchCols.Contains("prdEnvStatus"))
                {
                    objEnvironmentDetails.prdEnvStatus = anResponse.Data.Tables[0].Rows[0]["prdEnvStatus"].ToString();
                }
                if (anFetchCols.Contains("Message"))
                {
                    objEnvironmentDetails.Message = anResponse.Data.Tables[0].Rows[0]["Message"].ToString();
                }
            }
            catch (Exception exp)
            {
                objEnvironmentDetails.ErrorResponse = ExtensionsTr.Tr(ApptioCommon.msgErrExport);
                exp.GetCombinedMessageFromAllExceptions().WriteToLogHelper(LogSubjects.General, LogHelperType.Error);
            }
            return objEnvironmentDetails;
        }

        /// <summary>
        /// Collects the non-blank AvailableBranches value of every row in the first table, keeping
        /// their order and any duplicates.
        /// </summary>
        private ApptioApplicationBranches ProcessAppBranchResponse(APIResponseInfo anResponse)
        {
            var anApptioAppBranches = new ApptioApplicationBranches();
            var sErrMsg = ReadErrorMessage(anResponse);
            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                anApptioAppBranches.ErrorResponse = sErrMsg;
                return anApptioAppBranches;
            }
            string sAppBran = "AvailableBranches";

            anApptioAppBranches.AvailableBranches = new AlfaStrArray();

            foreach (DataRow objItemRow in anResponse.Data?.Tables[0].Rows)
            {
                var sBranchName = objItemRow[sAppBran].ToString();
                if (!string.IsNullOrWhiteSpace(sBranchName))
                {
                    anApptioAppBranches.AvailableBranches.Add(sBranchName);
                }

            }

            return anApptioAppBranches;
        }

        /// <summary>
        /// Infers a default type for each column by sampling up to ten rows of the raw JSON, and
        /// writes the result into eDefaultColType while leaving eColType unchanged. The ref
        /// parameter's column objects are changed in place. It does nothing when the table has no
        /// rows or the body is blank.
        /// </summary>
        private void ReadDefaultColumnType(string sJsonResponse, ref ApptioElement anApptioTable)
        {
            var dExecutionStart = DateTime.UtcNow;
            if (anApptioTable?.iRowCount <= 0 || string.IsNullOrWhiteSpace(sJsonResponse))
            {
                "No records available to read column type".WriteToLogHelper(LogSubjects.General, LogHelperType.Info);
                return;
            }
            JToken anJtokens = JToken.Parse(sJsonResponse);
            // Caps the sample at ten rows. Identifiers are collected from the highest sampled
            // index down to row 0, so the last one in the list belongs to row 0.
            int numberOfRows = anApptioTable.iRowCount < 10 ? anApptioTable.iRowCount : 10;
            var dataTypeIdentifiers = new List<ApptioDataTypeIdentifier>();

            for (int idx = numberOfRows; idx >= 0; idx--)
            {
                var anIdentifier = IdentifyColumnTypes(anApptioTable.TableColumns, anJtokens, idx);
                dataTypeIdentifiers.Add(anIdentifier);
            }

            // The elapsed time of the sampling loop goes to the debug log only.
            var dExectutionTime = DateTime.UtcNow.Subtract(dExecutionStart);
            $"Time taken to digest column type {dExectutionTime.TotalSeconds}".WriteToLogHelper(LogSubjects.General, LogHelperType.Debug);

            if (dataTypeIdentifiers.Count > 0)
            {
                // Only the identifiers for the highest sampled index and for row 0 are checked; an
                // incomplete result is logged, and inference continues anyway.
                if (!dataTypeIdentifiers.FirstOrDefault().IsAllIdentified(anApptioTable.TableColumns.Count)
                    || !dataTypeIdentifiers.LastOrDefault().IsAllIdentified(anApptioTable.TableColumns.Count))
                {
                    "Automatic column type identification could not be completed.".WriteToLogHelper(LogSubjects.General, LogHelperType.Info);
                }
            }

            // Row 0's identifier is used by default. The branch below can instead pick the
            // identifier that recognised the most columns, keeping the first one on ties.
            var anReadTypeFromHere = dataTypeIdentifiers.LastOrDefault();
            if (numberOfRows == dataTypeIdentifiers.Count)
            {
                int iMax = 0;
                dataTypeIdentifiers.ForEach(item =>
                {
                    if (item.ColumnsIdentified() > iMax)
                    {
                        anReadTypeFromHere = item;
                        iMax = item.ColumnsIdentified();
                    }
                });

            }

            if (anReadTypeFromHere == null)
                return;

            //Re Match the column type.
            anApptioTable.TableColumns.ForEach(item =>
            {
                // The checks are not exclusive: if a name appears in several lists, the later
                // assignment wins, in the order DateTime, Real, Text, String.
                if (anReadTypeFromHere.DateTimeColumns.Contains(item.sColName))
                {
                    item.eDefaultColType = ADIF_DataType.DateTime;
                }
                if (anReadTypeFromHere.RealValueColumns.Contains(item.sColName))
                {
                    item.eDefaultColType = ADIF_DataType.Real;
                }
                if (anReadTypeFromHere.TextColumns.Contains(item.sColName))
                {
                    item.eDefaultColType = ADIF_DataType.Text;
                }
                if (anReadTypeFromHere.StringColumns.Contains(item.sColName))
                {
                    item.eDefaultColType = ADIF_DataType.String;
                }
            });
        }

        /// <summary>
        /// Classifies the values of one JSON row, table.data[iRowIdx], by position: the k-th entry
        /// of lstTableCols is matched with the k-th value of that row. Each non-blank scalar goes
        /// into the first list whose test it passes: the date check, then a non-empty numeric real,
        /// then Text for 256 characters or more, else String. Missing, nested or blank values leave
        /// the column unclassified.
        /// </summary>
        private ApptioDataTypeIdentifier IdentifyColumnTypes(List<ApptioColumnInfo> lstTableCols, JToken anJtokens, int iRowIdx)
        {
            var anIdentifier = new ApptioDataTypeIdentifier();
            int iColIdx = -1;
            lstTableCols.ForEach(item =>
            {
                var sValue = string.Empty;
                // The index is advanced inside this call, before any early return, so a skipped
                // column still uses up its position and the later columns stay aligned.
                var jToken = anJtokens.SelectToken(string.Format("table.data[{0}][{1}]", iRowIdx, ++iColIdx));
                if (jToken == null || jToken.GetType() != typeof(JValue))
                {
                    return;
                }
                sValue = jToken.Value<string>();
                if (string.IsNullOrWhiteSpace(sValue))
                {
                    return;
                }

                var alfaDateValue = new AlfaDateTimeValue();
                alfaDateValue.Set(sValue);
                if (!AlfaValue.IsNullOrEmpty(alfaDateValue) && !AlfaDateTimeValue.IsYearOk(alfaDateValue.Datum))
                {
                    anIdentifier.DateTimeColumns.Add(item.sColName);
                    return;
                }

                var alfaRealValue = new AlfaRealValue();
                alfaRealValue.Set(sValue);
                if (!AlfaValue.IsNullOrEmpty(alfaRealValue) && alfaRealValue.IsNumeric())
                {
                    anIdentifier.RealValueColumns.Add(item.sColName);
                    return;
                }
                var alfaStrValue = new AlfaStrValue();
                alfaStrValue.Set(sValue);
                // At 256 characters or more the value counts as Text; at 255 or fewer it falls
                // through to String.
                if (alfaStrValue.Datum.Length >= 256)
                {
                    anIdentifier.TextColumns.Add(item.sColName);
                    return;
                }
                anIdentifier.StringColumns.Add(item.sColName);
            });

            return anIdentifier;
        }

        /// <summary>
        /// Logs in by POSTing the configured credentials as JSON to the front door URL plus
        /// /service/apikeylogin, and takes the token from the Set-Cookie headers of a 200 response.
        /// The cached token is replaced with an empty one first, so a failed login leaves the token
        /// empty. Failures are only logged or stored in the token's ErrorResponse, and callers
        /// continue with the empty token.
        /// </summary>
        private void GetApptioToken()
        {
            _anApptioToken = new ApptioTokenDetail();
            if (_objConfigHandler.DataTransferMap == null || _objConfigHandler.DataTransferMap?.ServiceConnectionDetails == null)
            {
                _anApptioToken.ErrorResponse = ExtensionsTr.Tr(ApptioCommon.msgError_ReadDataConfig);
                return;
            }

            _anRestApiAuthClient = new RestApiClient();
            _anRestApiAuthClient.ProxyInfo = _objConfigHandler.GetProxInfo();
            // The login client uses the same proxy settings as the REST manager.
            _anRestApiAuthClient.BaseUri = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.Frontdoorurl + "/service/apikeylogin";
            _anRestApiAuthClient.Parameters = new List<RestParameter>();
            var restParameter = new RestParameter
            {
                ContentType = "application/json",
                Name = Body,
                Type = RestParameterType.RequestBody,
                Value = GetAuthenticationBodyContent(_objConfigHandler.DataTransferMap.ServiceConnectionDetails)
            };
            _anRestApiAuthClient.AddParameter(restParameter);
            restParameter = new RestParameter
            {
                Name = Accept,
                Type = RestParameterType.HttpHeader,
                Value = "application/json"
            };
            _anRestApiAuthClient.AddParameter(restParameter);
            var anResponse = _anRestApiAuthClient.PostSync();
            string HeaderCookie = "Set-Cookie";
            // Only a 200 is accepted. Any other status, including other 2xx codes, goes to the
            // info log with its reason phrase and body.
            if (anResponse.IsSuccessStatusCode && anResponse.StatusCode == HttpStatusCode.OK)
            {
                if (anResponse.Headers.Contains(HeaderCookie))
                {
                    // Looks at every Set-Cookie value, but once a token has been found the rest
                    // are skipped, so the first cookie that yields a non-blank token wins.
                    anResponse.Headers.GetValues(HeaderCookie).ToList().ForEach(cookieVals =>
                    {
                        if (!string.IsNullOrWhiteSpace(_anApptioToken.ApptioToken))
                        {
                            return;
                        }
                        var sApptiotoken = ReadApptioToken(cookieVals);
                        if (!string.IsNullOrWhiteSpace(sApptiotoken))
                        {
                            _anApptioToken.ApptioToken = sApptiotoken;
                        }
                    });
                }
            }
            else
            {
                (anResponse.ReasonPhrase + " : " + anResponse.Content.ReadAsStringAsync().Result).WriteToLogHelper(LogSubjects.General, LogHelperType.Info);
            }
        }

        /// <summary>
        /// Splits a cookie on ';' and, for each part whose lower-cased text contains
        /// apptio-opentoken, takes the text after the last '='. A later matching part overrides an
        /// earlier one, and no match gives an empty string. Example: "apptio-opentoken=abc; Path=/"
        /// yields "abc".
        /// </summary>
        private string ReadApptioToken(string sValue)
        {
            string sApptioToken = string.Empty;
            sValue.Split(';').ToList().ForEach(item =>
            {
                if (item.ToLower().Contains(Apptioopentoken))
                {
                    sApptioToken = item.Split('=').ToList().LastOrDefault();
                }
            });

            return sApptioToken;
        }

        /// <summary>
        /// API key login sends keyAccess and keySecret, and the non-URL login sends ping_uname and
        /// ping_pwd, each trimmed; the fields for the chosen type must be set, since Trim is called
        /// on them. Any other login type serializes an empty dictionary, so the POST body is {}.
        /// </summary>
        private string GetAuthenticationBodyContent(ServiceConnectionInfo objSrvConInfo)
        {
            var objParameter = new Dictionary<string, string>();
            switch (objSrvConInfo.LoginType)
            {
                case ApptioLoginType.apikeylogin:
                    objParameter.Add("keyAccess", objSrvConInfo.PublicKey.Trim());
                    objParameter.Add("keySecret", objSrvConInfo.SecreteKey.Trim());
                    break;
                case ApptioLoginType.nonurllogin:
                    objParameter.Add("ping_uname", objSrvConInfo.UserName.Trim());
                    objParameter.Add("ping_pwd", objSrvConInfo.Password.Trim());
                    break;
                default:
                    break;
            }
            return JsonConvert.SerializeObject(objParameter, Formatting.Indented);
        }

        /// <summary>
        /// Builds the StartMultipartUpload request that the upload and status methods start from
        /// and then change in place. The cached token is read at build time, so the caller must log
        /// in first. When sFilePath is set, partSize and md5 are added; uploadMultipartID and
        /// processid are added empty for later steps to fill, and RequestBody carries a JSON body
        /// naming the table.
        /// </summary>
        private APIExecInfo PrepareFilterParameters(string sSelEnvId, string sFilePath, string sApptioTableName)
        {
            var compDef = new APIExecInfo { ResourceList = new List<APIResource>() };
            var resDef = new APIResource()
            {
                APIInputType = APIInputType.Simple,
                Name = "StartMultipartUpload",
                Paging = false,
                SimpleInputData = new List<Simple>()
            };
            var resourceData = new Simple { Inputs = new List<SimpleInput>() };
            var filterParam = new SimpleInput
            {
                ParameterName = "ulsapipath",
                ParameterValue = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.UlsApiPath
            };
            resourceData.Inputs.Add(filterParam);
            filterParam = new SimpleInput
            {
                ParameterName = Apptioopentoken,
                ParameterValue = _anApptioToken.ApptioToken
            };
            resourceData.Inputs.Add(filterParam);
            filterParam = new SimpleInput
            {
                ParameterName = "apptio-current-environment",
                ParameterValue = sSelEnvId
            };
            resourceData.Inputs.Add(filterParam);
            if (!string.IsNullOrWhiteSpace(sFilePath))
            {
                // GetFileHashDetail gives the total byte count and the hash value for the path,
                // which are sent as partSize and md5.
                sFilePath.GetFileHashDetail(out var iTotalByte, out var sHashedValue);
                filterParam = new SimpleInput
                {
                    ParameterName = "partSize",
                    ParameterValue = iTotalByte.ToString()
                };
                resourceData.Inputs.Add(filterParam);
                filterParam = new SimpleInput
                {
                    ParameterName = "md5",
                    ParameterValue = sHashedValue
                };
                resourceData.Inputs.Add(filterParam);
            }
            filterParam = new SimpleInput
            {
                ParameterName = "uploadMultipartID",
                ParameterValue = string.Empty
            };
            resourceData.Inputs.Add(filterParam);
            filterParam = new SimpleInput
            {
                ParameterName = "processid",
                ParameterValue = string.Empty
            };
            resourceData.Inputs.Add(filterParam);

            // appId is set to null explicitly. The same ApptioExportStruct type is filled
            // differently in ConstructProcessingBody for the processing step.
            var sMultipartUploadReq = new ApptioExportStruct
            {
                name = sApptioTableName,
                appId = null
            };
            string sRequestStr = sMultipartUploadReq.SerializeObject();
            filterParam = new SimpleInput()
            {
                ParameterName = StrRequestBody,
                ParameterValue = sRequestStr
            };
            resourceData.Inputs.Add(filterParam);
            resDef.SimpleInputData.Add(resourceData);
            compDef.ResourceList.Add(resDef);
            return compDef;
        }

        /// <summary>
        /// Builds the JSON body for StartMultipartFileProcessing. It holds metadata with the
        /// service URL's host, the customer name as domain and the project name; a list with the
        /// single upload id; and one upload target mapping with the table, the period from
        /// dtFileUploads.Key and the file name taken from the path in dtFileUploads.Value.
        /// </summary>
        private string ConstructProcessingBody(string sApptioTableName, string sSelAppName, string uploadIds, KeyValuePair<string, string> dtFileUploads)
        {
            var objMultipartUploadRequest = new ApptioExportStruct();
            // new Uri throws if Serviceurl is not an absolute URI; the exception reaches the catch
            // in ExportToApptio.
            var objServiceUrl = new Uri(_objConfigHandler.DataTransferMap.ServiceConnectionDetails.Serviceurl);
            objMultipartUploadRequest.metadata = new Metadata()
            {
                host = objServiceUrl.Host,
                domain = _objConfigHandler.DataTransferMap.ServiceConnectionDetails.EnvCustomerName,
                project = sSelAppName
            };
            objMultipartUploadRequest.uploadIds = new List<string>
            {
                uploadIds
            };

            dtFileUploads.Value.GetFileNameDetails(out string sFileNameWithExt, out string sExtention, out string sFileNameOnly);
            UploadTargetMapping anData = new UploadTargetMapping()
            {
                host = objServiceUrl.Host,
                domain = objMultipartUploadRequest.metadata.domain,
                project = objMultipartUploadRequest.metadata.project,
                name = sApptioTableName,
                table = sApptioTableName,
                period = dtFileUploads.Key,
                fileName= sFileNameWithExt,
                uploadId = uploadIds
            };
            var upload_id_multi = new UploadTargetMappings()
            {
                upload_id_multi = anData
            };
            objMultipartUploadRequest.uploadTargetMapping = upload_id_multi;
            // The mapping is serialized under the property upload_id_multi, and that text is then
            // replaced by the actual upload id, so the mapping's key in the JSON is the id itself;
            // for example id u1 gives the key "u1". The replace acts on every occurrence of that
            // text in the serialized body.
            return objMultipartUploadRequest.SerializeObject().Replace("upload_id_multi", uploadIds);
        }

        /// <summary>
        /// Returns the plain application name, or with a branch set the form -name_(branch); for
        /// example App with branch dev gives -App_(dev). The request builders send this combined
        /// name as projectname or project.
        /// </summary>
        private string GetAppNameWithBranch(AlfaReference anDBRef)
        {
            string sAppName = _anCntx.ModelSource.GetStrValue(anDBRef, ApptioConstants.ApptioDBCon_Property_ApplicationName.Datum).Datum;
            string sAppBranch = _anCntx.ModelSource.GetStrValue(anDBRef, ApptioConstants.ApptioDBCon_Property_AppBranches.Datum).Datum;
            if (!string.IsNullOrWhiteSpace(sAppBranch))
            {
                sAppName = string.Format("-{0}_({1})", sAppName, sAppBranch);
            }
            return sAppName;
        }

        /// <summary>
        /// Refetches the project settings and stores them on the connection as XML only when the
        /// stored update time falls on an earlier calendar day. Trace: stored yesterday at 23:00
        /// becomes midnight yesterday; at 08:00 today the difference is 1 day 8 hours, Days is 1,
        /// and a refresh runs. Anything stored today gives Days 0 and returns at once.
        /// </summary>
        private void ReadProjectSettingsFromApptio(AlfaReference anRefSelectedDbCon)
        {
            AlfaDateTimeValue dtLastUpdatedDate = _anCntx.ModelSource.GetDateTimeValue(anRefSelectedDbCon, ApptioConstants.ApptioDBCon_Property_LastUpdate.Datum);
            var timeDiff = DateTime.Now.Subtract(dtLastUpdatedDate.Datum.Date);
            if (timeDiff.Days <= 0)
            {
                return;
            }
            var sAppName = _anCntx.ModelSource.GetValue(anRefSelectedDbCon, ApptioConstants.ApptioDBCon_Property_ApplicationName.Datum).Datum.ToString();
            var sEnvId = _anCntx.ModelSource.GetValue(anRefSelectedDbCon, ApptioConstants.ApptioDBCon_Property_EnvironmentID.Datum).Datum.ToString();
            // A failed fetch comes back as a settings object with ErrorResponse set, and that
            // object is stored and the update time moved forward in the same way as a successful
            // one.
            var sProjectSettings = XmlSerializableUtils.SerializeToXml(GetProjectSettings(sEnvId, sAppName), Encoding.UTF8);
            // The property writes run inside an in-memory transaction that the finally block ends
            // even when an update throws.
            _anCntx.ModelSource.StartInMemoryTransaction(true);
            try
            {
                AlfaInstance anCntnInst = _anCntx.GetInstanceForUpdate(anRefSelectedDbCon);
                _anCntx.ModelSource.PutValue(anCntnInst, ApptioConstants.ApptioDBCon_Property_ProjectSettings.Datum, sProjectSettings);
                _anCntx.ModelSource.PutValue(anCntnInst, ApptioConstants.ApptioDBCon_Property_LastUpdate.Datum, DateTime.Now);
            }
            finally
            {
                _anCntx.ModelSource.EndInMemoryTransaction(true, false);
            }

        }

        /// <summary>
        /// Finds the first '/'-separated segment of the metadata path in which TREND_APPEND appears
        /// after the first character, takes the text inside its first pair of square brackets,
        /// splits it on commas and logs the values; nothing is returned or stored. Example: the
        /// segment !TREND_APPEND[a,b] logs "a,b".
        /// </summary>
        private void ReadingTrendDetails(string sMetaDataInfo)
        {
            var lstTrendValues = new List<string>();
            if (string.IsNullOrWhiteSpace(sMetaDataInfo))
            {
                return;
            }
            string? sTrendItem = sMetaDataInfo.Split('/').ToList().Find(item => item.IndexOf("TREND_APPEND", StringComparison.OrdinalIgnoreCase) > 0);
            if (string.IsNullOrWhiteSpace(sTrendItem))
            {
                return;
            }
            string pattern = @"\[(.*?)\]";
            // The non-greedy pattern stops at the first closing bracket, and Substring then drops
            // the two brackets before the split.
            Match anMatch = Regex.Matches(sTrendItem, pattern)[0]; //[108,28742]
            lstTrendValues = anMatch.Value.Substring(1, anMatch.Value.Length - 2).Split(',').ToList();
            ("Found TREND_APPEND " + string.Join(",", lstTrendValues)).WriteToLogHelper(LogSubjects.General, LogHelperType.Info);
        }


        #endregion Private Methods
    }
}
