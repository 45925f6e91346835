/*
 * Builds the client masthead logo model from a ProductLogoModel. Both logo paths are resolved to
 * URLs through the icon source provider, and a text-styled DevExtreme button is set up with a CSS
 * class, tooltip, command and optional external link. The work is synchronous; the result is only
 * wrapped in a task to fit the Task-returning signature.
 */
using MibeNor.Model.Response;
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using DevExtreme.AspNet.Mvc;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;

namespace TalleRia.PresentationResponseConverters
{
    public class MastheadLogoModelResponseConverter : IModelElementConverter<ProductLogoModel, AlfaProductLogoClientModel>
    {
        private readonly IUrlHelper _urlHelper;
        private readonly IIconSourceUrlProvider _iconUrlProvider;

        public MastheadLogoModelResponseConverter(IActionContextAccessor actionContextAccessor, IUrlHelperFactory urlHelperFactory, IIconSourceUrlProvider iconUrlProvider)
        {
            _urlHelper = urlHelperFactory.GetUrlHelper(actionContextAccessor.ActionContext);
            _iconUrlProvider = iconUrlProvider;
        }

        public async Task<AlfaProductLogoClientModel> ConvertAsync(ProductLogoModel mhLogoModel)
        {
            // A null IsSystemLogo counts as false, so only an explicit true gives the sys_logo
            // class, and null or false gives cstm_logo.
            string elementAttrsClass = (mhLogoModel.IsSystemLogo ?? false) ? "sys_logo" : "cstm_logo";

            // The button icon reuses the big logo URL. Command always carries AnchorHref, while
            // ExternalUrl repeats it only when NavigateHomeOnClick is false or null; an explicit
            // true leaves ExternalUrl null.
            var model = new AlfaProductLogoClientModel
            {
                BigLogoPath = _iconUrlProvider.GetIconSourceUrl(mhLogoModel.BigLogoRelativePath),
                SmallLogoPath = _iconUrlProvider.GetIconSourceUrl(mhLogoModel.SmallLogoRelativePath),
                ButtonOptions = new DxButtonClientModel()
                {
                    ElementAttr = new Dictionary<string, string>
                    {
                        { "class", elementAttrsClass }
                    },
                    Icon = _iconUrlProvider.GetIconSourceUrl(mhLogoModel.BigLogoRelativePath),
                    Hint = mhLogoModel.ToolTipText,
                    StylingMode = ButtonStylingMode.Text,
                    Command = mhLogoModel.AnchorHref,
                    ExternalUrl = (mhLogoModel.NavigateHomeOnClick ?? false) ? null : mhLogoModel.AnchorHref,
                },
                IsPartner = mhLogoModel.IsPartner,
            };

            return await Task.FromResult(model);
        }
    }
}
