using System;
using System.Collections.Specialized;
using System.Web;
using SolnoLor.Common;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// Removing one parameter from a built address keeps the others as they were and leaves one
	/// "nc" stamp.
	/// </summary>
	public class UrlManagerTests
	{
		[Fact]
		public void RemoveParamKeepsEncodedValuesAndOneStamp()
		{
			string url = UrlManager.RemoveParam("http://localhost/app/Inventory.aspx?" + UrlManager.ParamKeys.InventoryRef + "=a%26b%3Dc&"
				+ UrlManager.ParamKeys.PageId + "=1&" + UrlManager.ParamKeys.NoCache + "=AB", UrlManager.ParamKeys.PageId);

			NameValueCollection q = HttpUtility.ParseQueryString(new Uri(url).Query);
			Assert.Equal("a&b=c", q[UrlManager.ParamKeys.InventoryRef]);
			Assert.Null(q[UrlManager.ParamKeys.PageId]);
			Assert.Single(q.GetValues(UrlManager.ParamKeys.NoCache));
		}
	}
}
