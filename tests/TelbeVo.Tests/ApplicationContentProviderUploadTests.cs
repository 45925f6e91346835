using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using AlfaCore;
using Moq;
using PrideRen;
using QuanoLix;
using QuanoLix.Zip;
using SolnoLor;
using SolnoLor.Common;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// 033's upload checks every posted file before the completion event: a file whose extension
	/// the FileExtensionLists definition blocks is refused, and a file with a .zip extension in any
	/// case gets the archive check. The caller's sub-session stands on a model source without a
	/// repository; the exception the upload hands to HandleException is what the user is shown.
	/// </summary>
	public class ApplicationContentProviderUploadTests
	{
		private class UploadProvider : ApplicationContentProvider
		{
			public Exception Handled;

			public UploadProvider(IAlfaRequestContext aContext, IAlfaSessionState aSession) : base(aContext, aSession)
			{
			}

			protected override void HandleException(Exception ex)
			{
				Handled = ex;
			}
		}

		private static Exception Upload(string aFileName, string aContent)
		{
			AlfaModelSource ms = new AlfaModelSource(true);
			ms.ViewManager.XmlObjects.Add(new AlfaXmlObject { Name = "FileExtensionLists", XmlDef = "<FileExtensionLists BlackList=\".exe\" />" });
			byte[] data = Encoding.UTF8.GetBytes(aContent);
			Mock<IAlfaRequestContext> context = new Mock<IAlfaRequestContext>();
			context.SetupGet(c => c.UserAgent).Returns("Mozilla/5.0 (X11; Linux x86_64; rv:120.0) Gecko/20100101 Firefox/120.0");
			context.SetupGet(c => c.Files).Returns(new List<AlfaRequestFile> { new AlfaRequestFile(aFileName, "application/octet-stream", data.Length, new MemoryStream(data)) });
			Mock<IAlfaSessionState> session = new Mock<IAlfaSessionState>();
			SubSession subSession = new SubSession(session.Object, "s1");
			typeof(SubSession).GetField("ms", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(subSession, ms);
			typeof(SubSession).GetField("app", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(subSession, new AlfaPresentationApp(ms));

			UploadProvider provider = new UploadProvider(context.Object, session.Object) { SubSession = subSession };
			provider.UploadFiles();
			return provider.Handled;
		}

		[Fact]
		public void BlockedExtensionIsRefused()
		{
			Exception ex = Upload("setup.exe", "plain text");

			Assert.IsType<AlfaSolutionException>(ex);
			Assert.Contains("setup.exe", ex.Message);
		}

		[Fact]
		public void UpperCaseZipExtensionGetsTheArchiveCheck()
		{
			Exception ex = Upload("notes.ZIP", "plain text");

			Assert.IsType<AlfaZipException>(ex);
		}
	}
}
