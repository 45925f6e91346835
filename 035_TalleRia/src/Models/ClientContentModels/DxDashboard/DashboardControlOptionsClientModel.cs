/*
 * Options for the dashboard control sent to the client. They cover the endpoint, the dashboard ids
 * and initial state, header settings for the AJAX and fetch remote services, data request options,
 * a nonce and display flags. Every property is nullable, so anything left unset stays null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalleRia.Models.ClientContentModels.DxDashboard
{
	public class DashboardControlOptionsClientModel
	{
		public bool? AllowMaximizeItems { get; set; }
		public DashboardAjaxRemoteServiceOptions? AjaxRemoteService { get; set; }
		public string? DashboardId { get; set; }
		public DashboardDataRequestOptionsClientModel? DataRequestOptions { get; set; }
		public bool? EncodeHtml { get; set; }
		public string? Endpoint { get; set; }

		public DashboardFetchRemoteServiceOptions? FetchRemoteService { get; set; }
		public string? InitialDashboardId { get; set; }
		public string? InitialDashboardState { get; set; }
		public string? LimitVisibleDataMode { get; set; }
		public bool? LoadDefaultDashboard { get; set; }
		public string? Nonce { get; set; }
		public bool? ResizeByTimer { get; set; }
		public bool? ShowConfirmationOnBrowserClosing { get; set; }
		public bool? UseCardLegacyLayout { get; set; }
		public bool? UseNeutralFilterMode { get; set; }
        
        /// <summary>
        /// StringEnumConverter makes Newtonsoft.Json write the enum member's name instead of its
        /// integer value, so a member named X goes out as "X".
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
		public DashboardWorkingMode? WorkingMode { get; set; }
	}
}
