/*
 * Exposes the HTTP endpoints through which the browser looks up autocomplete data, loads and saves
 * on-demand datasets, uploads files whole or in chunks, downloads files and views stored files.
 * Most actions follow one path. They build a BrowserRequestEvent from the posted body, form or
 * headers and set its event type. They pass it to the presentation session manager through
 * HandlePresentationCallAsync, so the session on the authentication feature is refreshed. Then a
 * converter turns the response into the client result. Uploaded bytes are written to the file
 * storage provider before any event is raised, and only the stored file id travels in the event.
 * ViewFile calls the session manager directly and streams a file only after the presentation layer
 * confirms its token.
 */
using MibeNor;
using MibeNor.Factories;
using MibeNor.Model.Common;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.Dataset;
using MibeNor.ResourceProviders;
using ZalvaLix.Models;
using ZalvaLix.PresentationResponseConverters;
using ZalvaLix.Support;
using TalleRia.Models;
using TalleRia.Models.ClientContentModels;
using TalleRia.PresentationResponseConverters;
using TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters;
using TalleRia.Support;
using DevExtreme.AspNet.Data.ResponseModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalvaLix.Controllers
{
    public class DataServiceController : BaseController
    {
        private readonly ClientServerExchangeCommonModel _clientServerCommonModel;
        private readonly IUploadDownloadFileStorageProvider _uploadDownloadFileStorageProvider;
        private readonly ContentResponseConverter _responseConverter;
        private readonly FileDownloadResponseConverter _downloadConverter;
        private readonly EditSearchFilterParser _editSearchFilterParser;
        private readonly IOptions<SharedPresentationServiceOptions> _sharedPresentationServicesOptions;
        private readonly IUrlHelper _urlHelper;
        private readonly HierarchyDataSetModelConverter _datasetConverter;

        public DataServiceController(
            IUploadDownloadFileStorageProvider uploadDownloadFileStorageProvider,
            ClientServerExchangeCommonModel clientServerCommonModel,
            IBriritorLoggerFactory loggerFactory,
            IPresentationSessionManager presentationSessionManager,
            ViewCompositionState compositionState,
            ContentResponseConverter responseConverter,
            FileDownloadResponseConverter downloadConverter,
            EditSearchFilterParser editSearchFilterParser,
            IOptions<SharedPresentationServiceOptions> sharedPresentationServicesOptions,
            IUrlHelper urlHelper,
            HierarchyDataSetModelConverter datasetConverter,
            BrowserRequestEventFactory browserRequestEventFactory)
            : base(((ILoggerFactory)loggerFactory).CreateLogger<DataServiceController>(), presentationSessionManager, compositionState, browserRequestEventFactory)
        {
            _uploadDownloadFileStorageProvider = uploadDownloadFileStorageProvider;
            _clientServerCommonModel = clientServerCommonModel;
            _responseConverter = responseConverter;
            _downloadConverter = downloadConverter;
            _editSearchFilterParser = editSearchFilterParser;
            _sharedPresentationServicesOptions = sharedPresentationServicesOptions;
            _urlHelper = urlHelper;
            _datasetConverter = datasetConverter;
        }

        // This method is for built-in selection and filter edits.
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> GetAutocompleteData([FromBody] BriritorDataLoadSourceOptions loadOptions)
        {
            // A null body, for example when the JSON cannot be bound, skips all work and returns
            // 204 No Content.
            if (loadOptions != null)
            {
                var sender = loadOptions.SenderID;
                // The sender id goes into the event body first. Auxiliary properties are merged
                // after it, so an auxiliary property named sender would replace it.
                var auxParams = new JObject { { "sender", sender } };

                if (loadOptions.AuxiliaryData != null)
                {
                    foreach (var jProp in loadOptions.AuxiliaryData.Properties())
                    {
                        auxParams[jProp.Name] = jProp.Value;
                    }
                }

                var filterList = loadOptions.Filter;

                var searchFilterModel = _editSearchFilterParser.Parse(filterList);
                // The parser's "none" operation means there is nothing to search. No presentation
                // event is raised and 204 is returned.
                if (searchFilterModel.Operation == "none")
                {
                    return NoContent();
                }

                // These client values ride along on the parsed filter model, which becomes the
                // event's request-specific data.
                searchFilterModel.SelectedValues = loadOptions.SelectedValues;
                searchFilterModel.Params = loadOptions.Params;
                searchFilterModel.DataSourceType = loadOptions.DataSourceType;

                var bre = CreateRequestEvent(auxParams);
                bre.SetEventType(loadOptions.EventType);
                bre.RequestSpecificData = searchFilterModel;

                var result = await HandlePresentationCallAsync(async () =>
                {
                    var res = await _presentationSessionManager.HandleEventAsync(bre);
                    return res;
                });

                // Only the first autocomplete part is used. It is null when the response has none,
                // and it is passed to the converter as it is.
                var data = result.Parts.OfType<AutocompleteResponseModelPart>().FirstOrDefault();

                // The converter is picked by DataSourceType, so the same response part can be
                // packaged differently for each kind of client data source.
                IAutoCompleteResponseConverter converter = AutoCompleteFactory.GetAutoCompleteResponseConverter(loadOptions.DataSourceType, _urlHelper);
                var dataPacket = converter.Convert(data, loadOptions);

                // A null sender becomes an empty string in the client model.
                var clientModel = new AutocompleteResultClientModel { Sender = sender ?? string.Empty, Content = dataPacket };

                // The response converter invokes this local callback to attach the autocomplete
                // result to the client model it builds. The callback does no asynchronous work of
                // its own.
                async Task addData(AlfaResponseClientModel res)
                {
                    res.AddControlData(clientModel);
                    await Task.CompletedTask;
                }

                var altRes = await _responseConverter.FromHandleEventResponseAsync(result, addData);

                return altRes;
            }

            return NoContent();
        }

        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> DownloadFile([FromBody] JObject requestData)
        {
            // A null body yields an empty result rather than an error status.
            if (requestData == null)
            {
                _logger.LogWarning("Incorrect file download request");
                return new EmptyResult();
            }

            var bre = CreateRequestEvent(requestData);

            // The event type is fixed here. The request body supplies whatever identifies the
            // file.
            var evName = "Download_File";
            bre.SetEventType(evName);

            var result = await HandlePresentationCallAsync(async () =>
            {
                var res = await _presentationSessionManager.HandleEventAsync(bre);
                return res;
            });

            // The first file-download part, possibly null, is handed to the download converter.
            var data = result.Parts.OfType<FileDownloadResponseModel>().FirstOrDefault();
            var altRes = _downloadConverter.Convert(data);
            return altRes;

        }

        [HttpPost]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> UploadFile()
        {
            // A missing or empty file collection ends the request with an empty result and no
            // event.
            var files = Request.Form?.Files;
            if (files == null || files.Count == 0)
            {
                _logger.LogWarning("UploadFile method has been called with empty form content.");
                return await Task.FromResult(new EmptyResult());
            }

            // The optional content header must hold a JSON object, or JObject.Parse throws. That
            // object becomes the event body. The two optional URL headers then set url and
            // urlQuery, overwriting any properties of the same name from the header JSON.
            var headerContent = Request.Headers[_clientServerCommonModel.FileUploadRequestContentHeaderName];
            var reqBody = headerContent != StringValues.Empty
                ? JObject.Parse(headerContent.First())
                : new JObject();
            var urlHeader = Request.Headers[_clientServerCommonModel.FileUploadRequestClientUrlHeaderName];
            if (urlHeader != StringValues.Empty)
            {
                reqBody["url"] = urlHeader.First();
            }
            var urlQueryHeader = Request.Headers[_clientServerCommonModel.FileUploadRequestClientUrlQueryHeaderName];
            if (urlQueryHeader != StringValues.Empty)
            {
                reqBody["urlQuery"] = urlQueryHeader.First();
            }

            // Only the first file is stored. Any further files in the form are not read.
            var formFile = files.First();
            // Storage is created, filled and its stream disposed before the event is raised, so
            // the presentation layer receives the id of a fully written file.
            var fileId = await _uploadDownloadFileStorageProvider.CreateFileStorage(formFile.FileName);
            using (var wrStr = _uploadDownloadFileStorageProvider.CreateWriteStream(fileId))
            {
                await formFile.CopyToAsync(wrStr);
            }

            var bre = CreateRequestEvent(reqBody);
            // The event carries only the stored file id, not the file content.
            bre.UploadedFileIDs = new[] { fileId };

            var result = await HandlePresentationCallAsync(async () =>
            {
                var res = await _presentationSessionManager.HandleEventAsync(bre);
                return res;
            });

            // The content-response converter, not the handle-event one, builds the client result
            // for uploads.
            var altRes = await _responseConverter.FromContentResponseAsync(result);
            return altRes;
        }

        [HttpPost]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> ChunkFileUpload(string chunkMetadata)
        {
            var files = Request.Form?.Files;
            if (files == null || files.Count == 0)
            {
                _logger.LogWarning("UploadFile method has been called with empty form content.");
                return await Task.FromResult(new EmptyResult());
            }

            var formFile = files.First();

            // chunkMetadata must be a JSON object with FileName, FileGuid, Index and TotalCount. A
            // missing property, or an Index or TotalCount that is not an integer, throws.
            var chunkMetadataJSON = JObject.Parse(chunkMetadata);
            var fileName = chunkMetadataJSON["FileName"].ToString();
            var fileId = chunkMetadataJSON["FileGuid"].ToString();
            var index = int.Parse(chunkMetadataJSON["Index"].ToString());
            var totalCount = int.Parse(chunkMetadataJSON["TotalCount"].ToString());

            // Example: with TotalCount 3, Index 0 creates the storage and writes, Index 1 only
            // writes, and Index 2 writes and then raises the event. A single-chunk upload
            // (TotalCount 1, Index 0) is both first and last. Later chunks rely on the chunk with
            // Index 0 having already created storage for that FileGuid.
            var isFirstPart = index == 0;
            var isLastPart = index == totalCount - 1;

            if (isFirstPart)
            {
                await _uploadDownloadFileStorageProvider.CreateFileStorageForChunkUpload(fileName, fileId);
            }

            using (var wrStr = _uploadDownloadFileStorageProvider.CreateWriteStreamForChunkUpload(fileId))
            {
                await formFile.CopyToAsync(wrStr);
            }

            if (isLastPart)
            {
                // Header handling matches UploadFile. The headers are read only from the request
                // carrying the last chunk.
                var headerContent = Request.Headers[_clientServerCommonModel.FileUploadRequestContentHeaderName];
                var reqBody = headerContent != StringValues.Empty
                    ? JObject.Parse(headerContent.First())
                    : new JObject();
                var urlHeader = Request.Headers[_clientServerCommonModel.FileUploadRequestClientUrlHeaderName];
                if (urlHeader != StringValues.Empty)
                {
                    reqBody["url"] = urlHeader.First();
                }
                var urlQueryHeader = Request.Headers[_clientServerCommonModel.FileUploadRequestClientUrlQueryHeaderName];
                if (urlQueryHeader != StringValues.Empty)
                {
                    reqBody["urlQuery"] = urlQueryHeader.First();
                }

                var bre = CreateRequestEvent(reqBody);

                // The client-supplied FileGuid serves directly as the stored file id passed to the
                // presentation layer.
                bre.UploadedFileIDs = [fileId];

                var result = await HandlePresentationCallAsync(async () =>
                {
                    var res = await _presentationSessionManager.HandleEventAsync(bre);
                    return res;
                });

                var altRes = await _responseConverter.FromContentResponseAsync(result);
                return altRes;
            }

            // Intermediate chunks return an empty result and raise no event.
            return new EmptyResult();
        }

        // Not [AutoValidateAntiforgeryToken], because we don't pass antiforgery token as header to the URL used with GET method of anchor tag.
        public async Task<IActionResult> ViewFile(
            string sessionId,
            string fileToken,
            string targetFileName)
        {
            // The event is built by hand for this GET request: an empty body and the session id
            // taken from the query parameters.
            var bre = new BrowserRequestEvent
            {
                RequestBody = [],
                SessionId = sessionId,
                IsDuplicatedSessionId = false,
                IsCreatedFromURL = false,
                TraceIdentifier = HttpContext.TraceIdentifier ?? string.Empty,
            };
            FillBrowserSpecificID(bre);

            var evName = _sharedPresentationServicesOptions.Value.ValidateFileViewerRequestEventName;
            // Without a configured validation event name the token cannot be checked, so the
            // request ends with an empty result.
            if (string.IsNullOrEmpty(evName))
            {
                _logger.LogError("Presentation services configured incorectly: ValidateFileViewerRequestEventName is missing.");
                return await Task.FromResult(new EmptyResult());
            }

            bre.SetEventType(evName);
            var reqVerify = new VerifyViewFileRequestModel(fileToken!);
            bre.RequestSpecificData = reqVerify;
            // Called directly, not through HandlePresentationCallAsync, so this request does not
            // update the session on the authentication feature.
            var resp = await _presentationSessionManager.HandleEventAsync(bre);

            // Exactly one validation result is required. Zero or several are logged as errors and
            // answered with 404, the same status as a rejected token.
            var fileVerificationResult = resp.Parts.OfType<FileViewValidationResultModel>().ToArray();

            if (fileVerificationResult.Length == 0)
            {
                _logger.LogError("Invalid presentation response on ViewFile request: no FileViewValidationResultModel was returned.");
                return NotFound();
            }

            if (fileVerificationResult.Length > 1)
            {
                _logger.LogError("Invalid presentation response on ViewFile request: multiple FileViewValidationResultModels were returned.");
                return NotFound();
            }

            var fVRes = fileVerificationResult.First();
            if (!fVRes.IsValid)
            {
                return NotFound();
            }

            // The file is located with the token returned by the presentation layer. The fileToken
            // from the query string is used only in the validation request.
            var verifiedFileToken = fVRes.VerifiedFileToken;
            if (string.IsNullOrEmpty(verifiedFileToken))
            {
                _logger.LogError("Invalid presentation response on ViewFile request: VerifiedFileToken is null or empty.");
                return NotFound();
            }

            var fileInfo = _uploadDownloadFileStorageProvider.GetFileInfo(verifiedFileToken);
            if (fileInfo is NotFoundFileInfo)
            {
                return NotFound();
            }

            // The content type comes from the stored file's extension, for example a name ending
            // in .pdf maps to application/pdf. An unknown extension falls back to text/plain.
            var fileName = fileInfo.Name;

            const string DefaultContentType = "text/plain";

            var provider = new FileExtensionContentTypeProvider();
            if (!provider.TryGetContentType(fileName, out var contentType))
            {
                contentType = DefaultContentType;
            }

            // FileStreamResult disposes the read stream after writing it to the response.
            return new FileStreamResult(_uploadDownloadFileStorageProvider.CreateReadStream(verifiedFileToken), contentType);
        }

        [HttpPost]
        [AutoValidateAntiforgeryToken]
        [RequestSizeLimit(1_000_000_000)] // limit must be bigger than RequestFormLimits due to the fact
                                          // that RequestSizeLimit includes file upload sizes
        [RequestFormLimits(ValueLengthLimit = int.MaxValue)] //value must be equal to the maximum size of a chunk request
        public async Task<IActionResult> GetOnDemandDataSetData()
        {
            // Each form field becomes a string property holding the field's first value.
            var requestBody = ConvertFormToJson(Request.Form);

            var targetLevelProp = _sharedPresentationServicesOptions.Value.LevelTargetPropertyName;
            var auxRequestData = _sharedPresentationServicesOptions.Value.AuxiliaryDataPropertyName;

            // The auxiliary field holds a JSON string. When non-empty it is parsed into an object
            // under the level target property, for example {"id":5} becomes a nested object. The
            // raw field is removed either way, so it never reaches the event body as text.
            if (requestBody.ContainsKey(auxRequestData))
            {
                var level = (string)requestBody[auxRequestData];
                if (!string.IsNullOrEmpty(level))
                {
                    requestBody[targetLevelProp] = JsonConvert.DeserializeObject<JObject>(level);
                }

                requestBody.Remove(auxRequestData);   
            }

            var bre = CreateRequestEvent(requestBody);
            // The load event name comes from configuration, so this action raises whatever event
            // the options name.
            bre.SetEventType(_sharedPresentationServicesOptions.Value.DataSetLoadEventName);

            var response = await HandlePresentationCallAsync(async () => await _presentationSessionManager.HandleEventAsync(bre));
            var altRes = await _responseConverter.FromHandleEventResponseAsync(response);
            return altRes;
        }

        private JObject ConvertFormToJson(IFormCollection form)
        {
            var result = new JObject();
            foreach (var key in form)
            {
                // Keys with several values keep only their first value.
                result[key.Key] = key.Value.FirstOrDefault();
            }
            return result;
        }

        [HttpPost]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> UpdateOnDemandDataSetData()
        {
            // The values field must be a JSON object string. An empty field, or the JSON null
            // literal, yields 204 without raising an event.
            var formJSONString = Request.Form["values"].FirstOrDefault();
            if(string.IsNullOrEmpty(formJSONString))
            {
                return NoContent();
            }
            var reqBodyValues = JsonConvert.DeserializeObject<JObject>(formJSONString!);
            if(reqBodyValues == null)
            {
                return NoContent();
            }

            // sender is set after deserialising, so it overrides any sender inside values.
            reqBodyValues["sender"] = Request.Form["sender"].FirstOrDefault();
            var prop = _sharedPresentationServicesOptions.Value.AuxiliaryDataPropertyName;
            // Only values, sender and this auxiliary field are taken from the form. A non-empty
            // auxiliary value is parsed into an object under the level target property.
            var level = Request.Form[_sharedPresentationServicesOptions.Value.AuxiliaryDataPropertyName].FirstOrDefault();
            if (!string.IsNullOrEmpty(level))
            {
                reqBodyValues[_sharedPresentationServicesOptions.Value.LevelTargetPropertyName] = JsonConvert.DeserializeObject<JObject>(level!);
            }

            var bre = CreateRequestEvent(reqBodyValues);
            bre.SetEventType(_sharedPresentationServicesOptions.Value.DataSetUpdateEventName);

            var response = await HandlePresentationCallAsync(() => _presentationSessionManager.HandleEventAsync(bre));

            var dataResultModel = response.Parts.OfType<DatasetDataSavingResultModel>().FirstOrDefault();

            // The saving result is removed from the parts before conversion, so the generic
            // converter does not process it. The dataset converter then writes that result into
            // the client response through the callback.
            if (dataResultModel != null)
            {
                response.Parts.Remove(dataResultModel);
                var altResData = await _responseConverter.FromHandleEventResponseAsync(response, async (resp) =>
                {
                    await _datasetConverter.ConvertDataUpdateResult(dataResultModel, resp);
                });
                return altResData;
            }

            // Without a saving result the response is converted like any other event.
            var altRes = await _responseConverter.FromHandleEventResponseAsync(response);
            return altRes;

        }
    }
}   
