/*
 * Converts autocomplete response parts into DevExtreme LoadResult objects. The factory chooses the
 * grouped converter for "GroupBy" and the plain converter for anything else. Both converters first
 * rewrite item icons that contain "/" into application-relative URLs. The plain converter wraps
 * the items directly. The grouped converter clears the filter and then runs the items through
 * DataSourceLoader, so the remaining load options shape the result.
 */
using System.Dynamic;
using System.Linq;

using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.ResponseModel;

using ZalvaLix.Models;

using MibeNor.Model.Response;
using MibeNor.Model.Request;

using Microsoft.AspNetCore.Mvc;


namespace ZalvaLix.PresentationResponseConverters
{
    public class AutoCompleteFactory
    {
        /// <summary>
        /// "SimpleArray" and any unrecognised or null type fall to the default branch and get
        /// EditSearchData.
        /// </summary>
        public static IAutoCompleteResponseConverter GetAutoCompleteResponseConverter(string responseDataType, IUrlHelper urlHelper)
        {
            switch (responseDataType)
            {
                case "GroupBy":
                    return new EditSearchGroupedData(urlHelper);
                case "SimpleArray":
                    return new EditSearchData(urlHelper);
                default:
                    return new EditSearchData(urlHelper);

            }
        }
    }

    public abstract class AutoCompleteResponseData : IAutoCompleteResponseConverter
    {
        public abstract LoadResult Convert(AutocompleteResponseModelPart aResponse, BriritorDataLoadSourceOptions loadOptions);

        /// <summary>
        /// Changes the items in place and returns the same array, or null when given null. An icon
        /// such as "img/a.png" becomes urlHelper.Content("~/img/a.png"), resolved against the app
        /// base path; an icon without "/" is kept unchanged.
        /// </summary>
        public AutocompleteItem[] UpdateItems(AutocompleteItem[] items, IUrlHelper urlHelper)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (!string.IsNullOrEmpty(item.Icon))
                    {
                        item.Icon = item.Icon.Contains("/") ? urlHelper.Content("~/" + item.Icon) : item.Icon;
                    }
                }
            }

            return items;
        }
    }

    public class EditSearchData : AutoCompleteResponseData
    {
        public EditSearchData(IUrlHelper urlHelper)
        {
            _urlHelper = urlHelper;
        }

        public override LoadResult Convert(AutocompleteResponseModelPart respPart, BriritorDataLoadSourceOptions loadOptions)
        {
            // A missing response part gives an empty data array instead of null.
            AutocompleteItem[] aData = (respPart != null) ? UpdateItems(respPart.Items, _urlHelper) : new AutocompleteItem[0];

            var converted = new LoadResult { data = aData };

            return converted;
        }

        private readonly IUrlHelper _urlHelper;
    }

    public class EditSearchGroupedData : AutoCompleteResponseData
    {
        public EditSearchGroupedData(IUrlHelper urlHelper)
        {
            _urlHelper = urlHelper;
        }

        public override LoadResult Convert(AutocompleteResponseModelPart respPart, BriritorDataLoadSourceOptions loadOptions)
        {
            AutocompleteItem[] aData = (respPart != null) ? UpdateItems(respPart.Items, _urlHelper) : new AutocompleteItem[0];

            if (loadOptions != null)
            {
                // Clearing Filter on the caller's options object means the backend's items are
                // grouped, sorted and paged but never filtered again here.
                loadOptions.Filter = null;
            }

            var converted = DataSourceLoader.Load(aData, loadOptions);

            return converted;
        }

        private readonly IUrlHelper _urlHelper;
    }
}
