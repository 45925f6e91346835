/*
 * Adapts the current ASP.NET HttpContext to IAlfaRequestContext, so callers read request data and
 * write response settings without touching System.Web types. Most members pass straight through to
 * HttpContext.Request or HttpContext.Response, so each read reflects the live request. The posted
 * files are the exception: they are converted once, on first use, into AlfaRequestFile objects.
 * Response helpers replace headers, switch off caching, set the status code and end the response.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using QuanoLix;
using AlfaCore;

namespace SolnoLor
{
	public class AlfaWebRequestContext : IAlfaRequestContext
	{
		private readonly HttpContext _context;
		private readonly System.Lazy<IList<AlfaRequestFile>> _requestFiles;

		public AlfaWebRequestContext(HttpContext anHttpContext)
		{
			_context = anHttpContext;
			// Files is built lazily on first read and then reused, as a read-only list, or null if
			// Request.Files is null; each AlfaRequestFile carries the posted file's own
			// InputStream, not a copy.
			_requestFiles = new System.Lazy<IList<AlfaRequestFile>>(() => _context.Request.Files != null ? ToAlfaRequestFile(_context.Request.Files).ToList().AsReadOnly() : null);
		}

		private static IEnumerable<AlfaRequestFile> ToAlfaRequestFile(HttpFileCollection aFilesCollection)
		{
			for (int i = 0, count = aFilesCollection.Count; i < count; i++)
			{
				HttpPostedFile httpFile = aFilesCollection[i];
				yield return new AlfaRequestFile(httpFile.FileName, httpFile.ContentType, httpFile.ContentLength, httpFile.InputStream);
			}
		}

		

		public IList<AlfaRequestFile> Files => _requestFiles.Value;

		public NameValueCollection Headers => _context.Request.Headers;

		public NameValueCollection ServerVariables => _context.Request.ServerVariables;

		public NameValueCollection Form => _context.Request.Form;

		public NameValueCollection QueryParameters => _context.Request.QueryString;
		
		public string UserHostAddress => _context.Request.UserHostAddress;

		public string UserHostName => _context.Request.UserHostName;

		public string BrowserName => _context.Request.Browser.Browser;

		public int BrowserMajorVersion => _context.Request.Browser.MajorVersion;

		public string UserAgent => _context.Request.UserAgent;

		public Stream InputStream => _context.Request.InputStream;

		public Stream ResponseOutputStream => _context.Response.OutputStream;

		public System.Uri UrlReferrer => _context.Request.UrlReferrer;

		public bool ClientCertificatePresent => _context.Request.ClientCertificate.IsPresent;

		public string ClientCertificateSubject => _context.Request.ClientCertificate.Subject;

		public string RequestApplicationPath => _context.Request.ApplicationPath;

		public System.Uri Url => _context.Request.Url;

		public void AddResponseHeader(string name, string value)
		{
			// A header that already exists is removed before appending, so the response carries
			// just the new value instead of two values under one name.
			if (_context.Response.Headers.ContainsKey(name))
			{
				_context.Response.Headers.Remove(name);
				_context.Response.AppendHeader(name, value);
			}
			else
			{
				_context.Response.AppendHeader(name, value);
			}
		}

		public string MapPath(string anUrl) => _context.Request.MapPath(anUrl);

	    public void SetResponseNonCahceable()
	    {
	        _context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			// Adds these directives to the Cache-Control header on top of no-cache, so browsers
			// and proxies neither store nor reuse the page.
			_context.Response.Cache.AppendCacheExtension("no-store, must-revalidate, private, max-stale=0, post-check=0, pre-check=0, no-cache=Set-Cookie,Set-Cookie2");
	    }

		public int ResponseStatusCode
		{
			get { return _context.Response.StatusCode; }
			set { _context.Response.StatusCode = value; }
		}

	    public void ResponseEnd() => _context.Response.End();
	}
}
