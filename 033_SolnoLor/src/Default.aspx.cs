/*
 * Defines the default page, which adds Common.js to the base script list and registers an on-load
 * script that calls CreateContent on TestContentProvider. That provider's CreateContent is empty,
 * so the page itself supplies no dynamic content.
 */
using System;
using SolnoLor.Common;
using PrideRen;
using PrideRen.Html;
using TelbeVo;
using AlfaCore;
using QuanoLix;
namespace SolnoLor
{
	/// <summary>
	/// Default page
	/// </summary>
	public class Default : HtmlPage
	{
		protected void Page_Load(object sender, EventArgs e)
		{			
			string sbase = this.Context.Request.ApplicationPath;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
		}		

		public override void AddJsFiles()
		{
			// The base list is added first, so Common.js follows the scripts the base page
			// registers.
			base.AddJsFiles();
			AddJsFile("Common.js");
		}
		protected override void AddHeaderScripts()
		{
			AddOnLoadScript(typeof(TestContentProvider), "CreateContent", true);
		}		
	}
	
	public class TestContentProvider : ContentProvider
	{
		public TestContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState):
			base(aContext, aSessionState)
		{}
		public override void CreateContent()
		{
		}
	}
}
