/*
 * Serves prepared files through one-time tokenized URLs. CreateStreamFilePath records the file
 * name, download name and delete flag in a per-session dictionary under a new token and returns a
 * relative URL carrying that token. When the browser requests that URL, ProcessRequest runs
 * UploadFileToCustomer. It recovers the token with GetFileId, finds the file in one of two
 * temporary folders and streams it in chunks. Afterwards it can schedule deletion through a
 * one-minute cache entry whose removal callback deletes the file. Lookup failures redirect to an
 * error page, and exceptions thrown from the upload become a 404 response carrying the message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using QuanoLix;
using AlfaCore;
using System.IO;
using System.Runtime.Serialization;
using System.Linq;

namespace SolnoLor.Common
{
    public class FileExportHandler : IHttpAsyncHandler, IRequiresSessionState , IReadOnlySessionState
    {
        /// <summary>
        /// This key will be used to retrieve downloadable file information from session 
        /// </summary>
        private const string FilesKey = "FEH_DownloadedFiles";

        /// <summary>
        /// This name is both the prefix of generated download URLs and the first path segment that
        /// IsDownloadedFileRequested matches.
        /// </summary>
        private const string FileExportVirtualPath = "FileExport";

        /// <summary>
        /// Maps token to a tuple of source file name, name sent in Content-Disposition (empty means
        /// no header) and whether to delete the file after streaming. The protected constructor is
        /// what deserialization of the Dictionary base requires.
        /// </summary>
        [Serializable]
        public class DownloadedFilesData : Dictionary<string, Tuple<string, string, bool>>
        {
            internal DownloadedFilesData() { }

            protected DownloadedFilesData(SerializationInfo serializationInfo, StreamingContext streamingContext)
                : base(serializationInfo, streamingContext)
            {

            }
        }

        /// <summary>
        /// Creates the dictionary on first use with a double check under a lock on the session
        /// object, so concurrent callers share one instance; a value of another type under the key
        /// yields null.
        /// </summary>
        public static DownloadedFilesData GetDownloadedFiles(IAlfaSessionState aSession)
        {
            var filesObj = aSession[FilesKey];
            if (filesObj == null)
            {
                lock (aSession)
                {
                    filesObj = aSession[FilesKey];
                    if (filesObj == null)
                    {
                        filesObj = new DownloadedFilesData();
                        aSession[FilesKey] = filesObj;
                    }
                }
            }
            var files = filesObj as DownloadedFilesData;
            return files;
        }

        /// <summary>
        /// Registers aFileName for download in the current session and returns
        /// "FileExport/token/name", or "FileExport?token/name" on the embedded web server. The
        /// result is an empty string when there is no session.
        /// </summary>
        public static string CreateStreamFilePath(ContentProvider anOwner, string aFileName, string aTargetFileName, bool bDeleteFileAfterStreaming = true)
        {
            // Set up target file name 
            if (aTargetFileName != "FEH_SuupresDispositionParam")
            {
                // If no target file name is specified, Firefox and IE
                // use only the part before the last '_' of the file name
                if (string.IsNullOrEmpty(aTargetFileName))
                {
                    // For Firefox and IE with no target name, the suffix after the last underscore
                    // is dropped, e.g. "report_1234.xlsx" becomes "report.xlsx". A name whose only
                    // underscore is at position 0 is left as is.
                    if (anOwner.IsFirefox || anOwner.IsIE)
                    {
                        var tfn = Path.GetFileNameWithoutExtension(aFileName);
                        if (tfn != null)
                        {
                            var index = tfn.LastIndexOf("_", StringComparison.Ordinal);
                            if (index > 0)
                            {
                                aTargetFileName = tfn.Substring(0, index) + Path.GetExtension(aFileName);
                            }
                        }
                    }
                }

                //
                // Make file name valid for web
                aTargetFileName = DownloadManager.VetFileNameForWeb(Path.GetFileNameWithoutExtension(aTargetFileName) +
                                                                    Path.GetExtension(aTargetFileName));
            }
            else
                aTargetFileName = "";

            // Stays empty when HttpContext.Current has no session, and then nothing is recorded.
            string physicalFilePath = "";
            var httpContext = HttpContext.Current;
            if (httpContext.Session != null)
            {
                string fileToken = AlfaGuid.New();
                var files = GetDownloadedFiles(new AlfaWebSessionState(httpContext.Session));
                var d = new Tuple<string, string, bool>(aFileName, aTargetFileName, bDeleteFileAfterStreaming);
                // The tuple is stored before truncation, so the Content-Disposition header keeps
                // the full name and only the URL gets the shortened one.
                files[fileToken] = d;

                // Now URL may exceed allowed length limit
                if (aTargetFileName.Length > 260)
                {
                    var extension = Path.GetExtension(aTargetFileName);
                    // The base name is cut so that name plus extension is 260 characters, e.g. a
                    // 300-character name ending ".pdf" keeps its first 256 base characters plus
                    // ".pdf".
                    var newFileName = Path.GetFileNameWithoutExtension(aTargetFileName).Substring(0, 260 - extension.Length);
                    aTargetFileName = newFileName + extension;
                }

                // The embedded server carries token and name in the query string, and GetFileId
                // parses the URL the same way.
                if (AlfaWebApplication.IsEmbeddedWebServer)
                {
                    physicalFilePath = FileExportVirtualPath + "?" + fileToken + "/" + (!string.IsNullOrEmpty(aTargetFileName) ? aTargetFileName : aFileName);
                }
                else
                {
                    // By default use FileExportVirtualPath of our app
                   physicalFilePath = FileExportVirtualPath + "/" + fileToken + "/" + (!string.IsNullOrEmpty(aTargetFileName) ? aTargetFileName : aFileName);
                }
            }

            return physicalFilePath;
        }

        public static string GetPhysicalFilePathForDownloadedFile(string aFileName)
        {
            var physicalFilePath = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPathFileDownload, aFileName);
            return physicalFilePath;
        }

        /// <summary>
        /// Find downloaded file in default location
        /// </summary>
        /// <param name="aFileName"></param>
        /// <returns></returns>
        public static string GetPhysicalFilePathForDownloadedFileDefault(string aFileName)
        {
            var physicalFilePath = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, aFileName);
            return physicalFilePath;
        }

        /// <summary>
        /// The first non-empty segment is compared case-insensitively with "FileExport"; with no
        /// non-empty segment the comparison is against null and fails.
        /// </summary>
        public static bool IsDownloadedFileRequested(IEnumerable<string> aRoorRelatedSegments)
        {
            // Defining here how request for downloading file should look like
            // and returning true or false if current request is for download file exporting
            string firstSegment = aRoorRelatedSegments.FirstOrDefault(s => s != string.Empty);
            return string.Equals(firstSegment, FileExportVirtualPath, StringComparison.InvariantCultureIgnoreCase);
        }

        #region web handler stuff
        protected delegate void AsyncProcessorDelegate(HttpContext context);

        private void UploadFileToCustomer(HttpContext context)
        {
            // An empty token throws, and ProcessRequest turns that into a 404 response with the
            // translated message.
            string uploadToken = GetFileId(context.Request.Url);
            if (uploadToken == "")
            {
                throw new Exception(Tr.Translate("Wrong request"));
            }
            
            if (context.Session != null)
            {
                var files = GetDownloadedFiles(new AlfaWebSessionState(context.Session));
                // No null checks here because session genuinenes verified at this context.Session != null
                if (files.ContainsKey(uploadToken))
                {
                    Tuple<string, string, bool> value = files[uploadToken];
                    var (fileName, targetFileName, bDeleteFileAfterStreaming) = value;
                   
                    // Set mime type for browser receiving ct-result
                    string mimeType = MimeMapping.GetMimeMapping(fileName);

                    // TmpPhysicalPath is checked first, and TmpPhysicalPathFileDownload is used
                    // only if the file is absent there.
                    string physicalFilePath = GetPhysicalFilePathForDownloadedFileDefault(fileName);
                    
                    FileInfo fi = new FileInfo(physicalFilePath);

                    if (fi == null || !fi.Exists)
                    {
                        // Also look in the TmpPhysicalPathFileDownload
                        physicalFilePath = GetPhysicalFilePathForDownloadedFile(fileName);

                        fi = new FileInfo(physicalFilePath);

                    }

                    if (fi.Exists)
                    {
                        // Chunked copy: each pass reads up to 10000 bytes, writes and flushes them
                        // and subtracts the count, e.g. a 25000-byte file goes out as 10000, 10000
                        // and 5000. A client disconnect sets dataToRead to -1 to leave the loop.
                        const int arrayLength = 10000;
                        var bytes = new byte[arrayLength];
                        try
                        {

                            using (Stream fileStream = new FileStream(physicalFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                long dataToRead = fileStream.Length;

                                context.Response.ContentType = mimeType;
                                // Content-Length is set from the file size before any bytes are
                                // written, so the browser knows the full length up front.
                                context.Response.AppendHeader("Content-Length", dataToRead.ToString());
                                context.Response.AppendHeader("Connection", "close");
                                if (!string.IsNullOrEmpty(targetFileName))
                                    context.Response.AppendHeader("Content-Disposition", "attachment; filename=" + targetFileName);

                                while (dataToRead > 0)
                                {
                                    if (context.Response.IsClientConnected)
                                    {
                                        int bytesRead = fileStream.Read(bytes, 0, arrayLength);

                                        // here we flush file bytes
                                        context.Response.OutputStream.Write(bytes,0,bytesRead);
                                        context.Response.Flush();
                                        // we don't clean bytes clear continues flush if file 
                                        // auto-refresh set (for debugging and opening graphic)
                                            bytes = new byte[arrayLength];

                                        dataToRead -= bytesRead;
                                    }
                                    else
                                    {
                                        dataToRead = -1;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteError(LogSubjects.Import, ex.Message);
                        }
                        finally
                        {
                            // The response is closed in every case, including after an error,
                            // before deletion is scheduled.
                            context.Response.Close();
                            if (bDeleteFileAfterStreaming)
                            {
                                // We have to delete file with some delay. 
                                // Otherwise browser can not process file 
                                try
                                {
                                    // Workaround - Add To Cache
                                    CacheItemRemovedCallback onRemove = RemovedCallback;

                                    // Deletion is delayed by a cache entry keyed by file name that
                                    // expires after one minute and whose removal triggers
                                    // RemovedCallback. If an entry for that name already exists,
                                    // no second one is added, and any failure here is swallowed.
                                    if (context.Cache[fileName] == null)// just for case as it should be only once
                                    {
                                       context.Cache.Add(fileName, physicalFilePath, null, DateTime.Now.AddMinutes(1),
                                            System.Web.Caching.Cache.NoSlidingExpiration,
                                            System.Web.Caching.CacheItemPriority.Normal, onRemove);
                                    }
                                } 
                                catch
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        // Need to show something for a file not found
                        string errorComment = Tr.Translate("Requested file does not exist.");
                        LogHelper.WriteError(LogSubjects.Import, errorComment);
                        RedirectToErrorPage(context, errorComment);
                    }
                }
                else
                {
                    string errorComment = Tr.Translate("Download of requested file not possible");
                    LogHelper.WriteError(LogSubjects.Import, errorComment);
                    RedirectToErrorPage(context, errorComment);
                }
            }
            else
            {
                LogHelper.WriteWarning(LogSubjects.Import, Tr.Translate("Export file handler called without session state."));
                string errorComment = Tr.Translate("Download of requested file not possible");
                LogHelper.WriteError(LogSubjects.Import, errorComment);
                RedirectToErrorPage(context, errorComment);
            }
        }

        /// <summary>
        /// Wraps the message in an AlfaException with RequestedNotExist and hands it to the system
        /// error page redirect.
        /// </summary>
        private static void RedirectToErrorPage(HttpContext context, string msg)
        {
            var exception = new AlfaException(AlfaError.RequestedNotExist, msg);

            SystemError.RedirectToErrorPage(context.Response, exception,true);
        }
        
        /// <summary>
        /// For "/app/FileExport/abc/report.pdf" the segments end with "abc/" and "report.pdf", so
        /// "abc" is returned. On the embedded server "?abc/report.pdf" splits into two parts,
        /// giving "abc", but any other part count gives an empty string.
        /// </summary>
        public static string GetFileId(Uri anUri)
        {
            // Assuming here that request always passed in the format
            // /FileExport/fileid/filename

            string fileID = "";

            if (AlfaWebApplication.IsEmbeddedWebServer)
            {
                string query = anUri.Query.Replace("?", "");

                string[] keys = query.Split(new char[] { '/' });
                if (keys.Length == 2)
                {
                    fileID = keys[0];
                }
            }
            else
            {
                if (anUri.Segments.Length > 2)
                {
                    fileID = anUri.Segments[anUri.Segments.Length - 2].Replace("/", "");
                }
            }
            return fileID;
        }

        /// <summary>
        /// Cache removed callback to delete file
        /// </summary>
        /// <param name="k"></param>
        /// <param name="v"></param>
        /// <param name="r"></param>
        public void RemovedCallback(string k, object v, CacheItemRemovedReason r)
        {
            string filePath = v as string;
            
            if (!String.IsNullOrWhiteSpace(filePath))
            {
                FileInfo fi = new FileInfo(filePath);
                if (fi.Exists)
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion web handler stuff

        #region implementation of IHttpHandler

        /// <summary>
        /// Writes the message as the body, sets 404 and ends the response.
        /// </summary>
        private static void CloseConnectionWithComment(HttpContext context, string errorComment)
        {
            context.Response.Write(errorComment);
            context.Response.StatusCode = (int)HttpStatusCode.NotFound;
            context.Response.End();
        }

        /// <summary>
        /// Every exception from the upload path, including an invalid token, becomes a 404 response
        /// carrying the exception message.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                LogHelper.WriteDebug(LogSubjects.Import, Tr.Translate("FileExportHandler received request " + context.Request.Url.ToString()));
                UploadFileToCustomer(context);
            }
            catch (Exception e)
            {
                CloseConnectionWithComment(context, e.Message);
            }
        }

        #endregion

        #region implementation of IHttpAsyncHandler

        /// <summary>
        /// ProcessRequest is run through asynchronous delegate invocation, and the delegate is
        /// recovered from the AsyncResult in EndProcessRequest to complete the call.
        /// </summary>
        public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
        {
            AsyncProcessorDelegate processor = ProcessRequest;
            return processor.BeginInvoke(context, cb, extraData);
        }

        public void EndProcessRequest(IAsyncResult result)
        {
            var processor = (AsyncProcessorDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)result).AsyncDelegate;
            processor.EndInvoke(result);
        }

        #endregion

        /// <summary>
        /// Returns true if the HTTP handler is reusable; otherwise, false.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.</returns>
        public bool IsReusable => true;
    }
}
