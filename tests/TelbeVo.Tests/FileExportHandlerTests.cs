using System;
using System.IO;
using System.Web;
using SolnoLor.Common;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// The reusable download handler serves two requests at once: each one ends with its own call.
	/// </summary>
	public class FileExportHandlerTests
	{
		[Fact]
		public void FirstRequestEndsAfterASecondHasBegun()
		{
			FileExportHandler handler = new FileExportHandler();
			HttpContext first = new HttpContext(new HttpRequest("", "http://localhost/FileExport", ""), new HttpResponse(new StringWriter()));
			HttpContext second = new HttpContext(new HttpRequest("", "http://localhost/FileExport", ""), new HttpResponse(new StringWriter()));

			IAsyncResult firstResult = handler.BeginProcessRequest(first, null, null);
			IAsyncResult secondResult = handler.BeginProcessRequest(second, null, null);

			handler.EndProcessRequest(firstResult);
			handler.EndProcessRequest(secondResult);
		}
	}
}
