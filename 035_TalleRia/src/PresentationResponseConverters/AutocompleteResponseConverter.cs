/*
 * Wraps autocomplete items from a response in a DevExtreme LoadResult and returns it as JSON.
 */
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc;
using DevExtreme.AspNet.Data.ResponseModel;

namespace TalleRia.PresentationResponseConverters
{
	public class AutocompleteResponseConverter
	{
		public static IActionResult Convert(BaseResponseModel aResponse)
		{
			var oPart = aResponse.Parts.OfType<AutocompleteResponseModelPart>().FirstOrDefault();
			// Without an autocomplete part, an empty array is sent, so data is never null.
			var oItems = oPart != null ? oPart.Items : Array.Empty<AutocompleteItem>();
			return new JsonResult(new LoadResult { data = oItems });
		}
	}
}
