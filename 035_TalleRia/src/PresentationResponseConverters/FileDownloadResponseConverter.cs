/*
 * Turns presentation responses about files into either an HTTP file download or a client
 * instruction carrying a file token. The first overload streams a stored file, answering 404 when
 * storage can't find it. The second overload only wraps the token with the "download-file" action.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;
using MibeNor.ResourceProviders;
using DevExtreme.AspNet.Mvc;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;

namespace TalleRia.PresentationResponseConverters;

public class FileDownloadResponseConverter
{
    private const string DefaultMIMEContentType = "application/octet-stream";

    private readonly IUploadDownloadFileStorageProvider _storageProvider;
    private readonly IContentTypeProvider _contentTypeProvider;

    public FileDownloadResponseConverter(
          IUploadDownloadFileStorageProvider storageProvider,
          IContentTypeProvider contentTypeProvider)
    {
        _storageProvider = storageProvider;
        _contentTypeProvider = contentTypeProvider;
    }

    public IActionResult Convert(FileDownloadResponseModel? model)
    {
        // A null model or a null path is treated as a malformed presentation response and throws.
        string filePath = model?.PhysicalFilePath ?? throw new InvalidOperationException("Incorrect response from presentation service.");
        var fileInfo = _storageProvider.GetFileInfo(filePath);
        if (fileInfo is NotFoundFileInfo)
            return new NotFoundResult();

        // The content type is looked up from the file name's extension, with
        // application/octet-stream as the fallback.
        if (!_contentTypeProvider.TryGetContentType(fileInfo.Name, out string? contentType))
            contentType = DefaultMIMEContentType;
        // Setting FileDownloadName makes the response an attachment under the stored file's name;
        // FileStreamResult disposes the opened stream after writing it.
        return new FileStreamResult(_storageProvider.CreateReadStream(filePath), contentType)
        {
            FileDownloadName = fileInfo.Name,
        };
    }

    /// <summary>
    /// A null model still produces the client action, with a null token.
    /// </summary>
    public AlfaFileDownloadInfoClientModel Convert(FileDownloadInfoResponseModel? model)
        => new AlfaFileDownloadInfoClientModel { 
            FileToken = model?.FileToken, 
            ClientAction = "download-file" 
        };
}
