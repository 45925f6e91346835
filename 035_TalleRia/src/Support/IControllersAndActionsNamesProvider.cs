/*
 * Supplies controller and action names as strings, so callers can build routes for data,
 * autocomplete, uploads, downloads, file viewing, on-demand data sets and startup scripts without
 * hardcoding them.
 */
namespace TalleRia.Support {
	public interface IControllersAndActionsNamesProvider {
		string DataServiceControllerName { get; }
		string GetAutocompleteDataMethodName { get; }
		string UploadFileMethodName { get; }
		string ChunkFileUploadMethodName { get; }
		string DownloadFileMethodName { get; }
		string ViewFileMethodName { get; }
		string GetOnDemandDataSetDataMethodName { get; }
		string DefaultGetMethodName { get; }
		string DefaultControllerName { get; }
		string UpdateOnDemandDataSetDataMethodName { get; }
		string StartupScriptActionName { get; }
	}
}
