/*
 * Maps URLs requested by an internal browser to a local file and a content type.
 * GetPhysicalFileDownloadProps accepts only URLs under the application's virtual root and returns
 * the set publication page for PubSource.aspx, a downloaded file looked up by id in the
 * DownloadedFilesData given to the constructor, or a path under one of the js, css, Runtime or img
 * folders of the physical root; otherwise it returns (null, null). SetPublicationPageSourceFile
 * and RemovePublicationPageSource manage a single publication page file, deleting the previous
 * file whenever it is replaced or removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;

using QuanoLix;
using QuanoLix.Browser;
using QuanoLix.Utilities;

namespace SolnoLor.Common
{
  public class PublicationProviderUrlResolver : ObveVo.IInternalBrowserUrlResolver
  {
    private const LogSubjects resolverSubject = LogSubjects.Presentation;

    private static int _instanceIdGenerator = 0;
    /// <summary>
    /// Static, so whether debug logging is on is read once and shared by all instances.
    /// </summary>
    private static bool IsDebugLogEnabled = LogHelper.IsDebugLoggingEnabled(resolverSubject);

    private static readonly string PathSeparatorString = Path.DirectorySeparatorChar.ToString();
    /// <summary>
    /// Only requests whose first segment matches one of these, ignoring case, map to files under
    /// the physical root.
    /// </summary>
    private static readonly string[] _appSegments = new string[]
                                                      {
                                                        "js",
                                                        "css",
                                                        "Runtime",
                                                        "img",
                                                      };

    private readonly string _rootPhysPath;
    private readonly string _rootVirtPath;
    private readonly FileExportHandler.DownloadedFilesData _fileData;
    private readonly int _prefixLength;

    private string _instanceId = string.Empty;
    private string _publicationPageFilePath = null;

    public PublicationProviderUrlResolver(FileExportHandler.DownloadedFilesData aFileData)
    {
      _rootPhysPath = HttpRuntime.AppDomainAppPath;
      _rootVirtPath = HttpRuntime.AppDomainAppVirtualPath;
      // With the application at "/" nothing is cut; with root "/app" the first 4 characters of the
      // request path are cut.
      _prefixLength = _rootVirtPath == "/" ? 0 : _rootVirtPath.Length;
      // Null file data becomes an empty set, so downloaded-file lookups just miss.
      _fileData = aFileData ?? new FileExportHandler.DownloadedFilesData();

      if(IsDebugLogEnabled)
      {
        // Interlocked gives each instance a distinct number even when created at the same time;
        // without debug logging the id stays empty.
        _instanceId = "instance #" + Interlocked.Increment(ref _instanceIdGenerator) + " ";
        LogHelper.WriteDebug(resolverSubject, "Publication Url resolver " + _instanceId + " created for virtual root '" + _rootVirtPath + "'");
      }
    }

    public (string physicalFilePath, string aliasFileName) GetPhysicalFileDownloadProps(string anUrl)
    {
      var uri = new Uri(anUrl);
      var relPath = uri.AbsolutePath;
      // The second test rejects a root that only prefixes a longer segment, e.g. root "/app" and
      // path "/application/x", where the character at index 4 is 'l', not '/'.
      if(!relPath.StartsWith(_rootVirtPath, StringComparison.InvariantCultureIgnoreCase)
         || (relPath.Length > _prefixLength && relPath[_prefixLength] != '/'))
      {
        // physical path is not requested
        if(IsDebugLogEnabled) LogHelper.WriteDebug(resolverSubject, "Publication Url resolver " + _instanceId + " for URL " + anUrl + " returns null because the virtual root does not match.");
        return (null, null);
      }

      // E.g. "/app/js/a.js" with root "/app" becomes "/js/a.js", splits to "", "js", "a.js", and
      // Skip(1) leaves js and a.js.
      var segments = relPath.Substring(_prefixLength).Split('/').Skip(1).ToArray();
      // no path provided. Exit.
      if(segments.Length <= 1)
      {
        // A single segment is a file directly in the root; only PubSource.aspx is served, as
        // text/html, and only after a publication page file has been set.
        if("PubSource.aspx".Equals(segments.FirstOrDefault(), StringComparison.InvariantCultureIgnoreCase))
        {
          if(_publicationPageFilePath.HasContent())
          {
            var contentType = "text/html";
            if(IsDebugLogEnabled) LogHelper.WriteDebug(resolverSubject, "Publication Url resolver " + _instanceId + " for URL " + anUrl + " returns (" + _publicationPageFilePath + ", " + contentType + ").");
            return (_publicationPageFilePath, contentType);
          }
        }

        if(IsDebugLogEnabled) LogHelper.WriteDebug(resolverSubject, "Publication Url resolver " + _instanceId + " for URL " + anUrl + " returns null because the relative path starts with file name.");
        return (null, null);
      }

      string physFile = null;
      string contentType1 = null;
      if(FileExportHandler.IsDownloadedFileRequested(segments))
      {
        // A downloaded file resolves only if its id is in the file data and the file exists on
        // disk; otherwise both values stay null.
        var fileId = FileExportHandler.GetFileId(uri);
        if(fileId.HasContent() && _fileData.TryGetValue(fileId, out var fileData))
        {
          var (fileName, originalFileName, isPrint) = fileData;
          var potentialPhysFile = FileExportHandler.GetPhysicalFilePathForDownloadedFile(fileName);
          if(File.Exists(potentialPhysFile))
          {
            physFile = potentialPhysFile;
            // The content type comes from the stored file name, not from the URL.
            contentType1 = MimeMapping.GetMimeMapping(fileName);
          }
          else
          {
            if(IsDebugLogEnabled) LogHelper.WriteDebug(resolverSubject, "Publication Url resolver " + _instanceId + "for URL " + anUrl + " found that downloaded file " + potentialPhysFile + " does not exist.");
          }
        }
        else
        {
          if(IsDebugLogEnabled) LogHelper.WriteDebug(resolverSubject, "Publication Url resolver " + _instanceId + "for URL " + anUrl + " was not able to find downloaded file match for key " + fileId + ".");
        }
      }
      else
      {
        var firstSegment = segments.FirstOrDefault();
        if(_appSegments.Contains(firstSegment, StringComparer.InvariantCultureIgnoreCase))
        {
          // The path is built but not checked for existence; e.g. segments css and site.css give
          // the root plus "css\site.css" on Windows and "text/css".
          var physFileRel = string.Join(PathSeparatorString, segments);
          physFile = Path.Combine(_rootPhysPath, physFileRel);
          contentType1 = MimeMapping.GetMimeMapping(segments.Last());
        }
      }

      if(IsDebugLogEnabled) LogHelper.WriteDebug(resolverSubject, "Publication Url resolver " + _instanceId + "for URL " + anUrl + " returns (" + physFile + ", " + contentType1 + ")");
      // The second tuple element always carries a MIME content type or null.
      return (physFile, contentType1);
    }

    public void SetPublicationPageSourceFile(string aFilePath)
    {
      // Replacing the page deletes the previous file first.
      RemovePublicationPageSource();

      _publicationPageFilePath = aFilePath;
    }

    public void RemovePublicationPageSource()
    {
      // Exchange takes the path and clears it in one step, so when removals race only one caller
      // gets the path and deletes the file.
      var prevFilePath = Interlocked.Exchange(ref _publicationPageFilePath, null);

      if(prevFilePath.HasContent())
      {
        var fi = new FileInfo(prevFilePath);
        if(fi.Exists)
        {
          // Delete failures are logged as errors and not thrown; a file already gone is logged as
          // a warning.
          try
          {
            fi.Delete();
          }
          catch(Exception ex)
          {
            LogHelper.WriteError(resolverSubject, String.Format("Publication url resolver failed to remove publication souce file '{0}'", prevFilePath), ex);
          }
        }
        else
        {
          LogHelper.WriteWarning(resolverSubject, String.Format("Publication url resolver failed to remove publication souce file '{0}': file does not exist.", prevFilePath));
        }
      }
    }
  }
}
