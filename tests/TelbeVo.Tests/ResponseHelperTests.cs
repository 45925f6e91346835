/*
 * Checks that SetDefaultBrowserCulture sets the thread culture from a later, lower-weighted
 * Accept-Language entry that matches the culture added to the model. The model source goes into a
 * private static field, and both that field and the thread culture are reset in finally because
 * they outlast the test.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Threading;
using AlfaCore;
using Moq;
using QuanoLix;
using SolnoLor;
using SolnoLor.Common;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// The browser's culture is taken from any entry of its Accept-Language header, weighted and
	/// spaced as browsers send them.
	/// </summary>
	public class ResponseHelperTests
	{
		[Fact]
		public void LaterWeightedEntryPicksTheModelCulture()
		{
			AlfaModelSource ms = new AlfaModelSource(true);
			ms.MultiCultureManager.MMCultures.Add(new AlfaMMCulture(1031));
			FieldInfo mainMS = typeof(AlfaWebApplication).GetField("_mainMS", BindingFlags.NonPublic | BindingFlags.Static);
			mainMS.SetValue(null, ms);
			CultureInfo previous = Thread.CurrentThread.CurrentCulture;
			// Starting from en-US means the assertion can pass only if the call changed the
			// culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			try
			{
				Mock<IAlfaRequestContext> context = new Mock<IAlfaRequestContext>();
				// fr-FR and fr come first, so de-DE can only come from the third entry, which has
				// a space after its comma and q=0.8.
				context.SetupGet(c => c.ServerVariables).Returns(new NameValueCollection { { "HTTP_ACCEPT_LANGUAGE", "fr-FR,fr;q=0.9, de;q=0.8" } });

				ResponseHelper.SetDefaultBrowserCulture(context.Object);

				Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = previous;
				mainMS.SetValue(null, null);
			}
		}
	}
}
