/*
 * Shared string constants for page element ids, style ids, request event names and a date format.
 */
using TalleRia.Models;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.StaticFiles;


namespace TalleRia.RenderingHelpers {
	public static class BriritorHtmlPageConstants {
		public const string PageRootDivId = "page_root";
		public const string BodyId = "mainbody";
		public const string RuntimeStyleId = "runtime_styles";
		public const string MastheadDivId = "main_toolbar_div";
		public const string BreadcrumbDivId = "breadcrumb_div";
		public const string LeftNavMenuDivId = "LeftNavMenuDiv";
		public const string ContentDivId = "ContentDiv";
		public const string AppMainPageStyleId = "AppMainPageStyle";
		public const string ShieldId = "_shield";
		/// <summary>
		/// Must equal the Type that AlfaContentAreaClientModel sets in its constructor.
		/// </summary>
		public const string ContentArea = "content-area";

		public const string ServerRequestStartEvent = "briritorRequestStart";
		public const string ServerRequestEndEvent = "briritorRequestEnd";

		/// <summary>
		/// Carries no time zone offset and no fractional seconds, so formatted values keep only
		/// whole seconds.
		/// </summary>
		public const string DefaultDateSerializationFormat = "yyyy-MM-ddTHH:mm:ss";
	}
}
