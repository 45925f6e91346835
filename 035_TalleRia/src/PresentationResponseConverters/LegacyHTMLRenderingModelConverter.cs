/*
 * Turns a legacy HTML rendering model into its client model and rewrites marked relative paths
 * into application URLs along the way. Convert copies each HTML block and then each script entry
 * field by field. Block content and every string script parameter pass through MakeUrls, using the
 * one marker read from the model. MakeUrls gives the text and marker to the injected pattern
 * replacer, and its callback resolves each matched path through the URL helper.
 */
using System.Linq;
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using TalleRia.Support.Legacy;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters
{
    public class LegacyHTMLRenderingModelConverter
    {
        private readonly IUrlHelper _urlHelper;
        private readonly ContentPatternReplacer _contentPatternReplacer;

        public LegacyHTMLRenderingModelConverter(IUrlHelper urlHelper, ContentPatternReplacer contentPatternReplacer)
        {
            _urlHelper = urlHelper;
            _contentPatternReplacer = contentPatternReplacer;
        }

        public LegacyHTMLRenderingClientModel Convert(LegacyHTMLRenderingModel aModel)
        {
            // The marker is read once and shared by both loops, so blocks and scripts are matched
            // against the same pattern.
            var relativePathMarker = aModel.RelativeUrlMarker;
            var retVAl = new LegacyHTMLRenderingClientModel();

            foreach (var alfaHtmlBlockModel in aModel.HtmlBlocks)
            {
                var retElement = new AlfaHtmlBlockClientModel();
                retElement.sourceid = alfaHtmlBlockModel.SourceId;
                // The model's insert type is mapped to its client form by the shared support
                // helper, not copied directly.
                retElement.inserttype =
                    LegacyHTMLRenderingSupport.GetInsertType(alfaHtmlBlockModel.InsertType);
                retElement.content = MakeUrls(alfaHtmlBlockModel.Content, relativePathMarker);
                retVAl.HtmlBlocks.Add(retElement);
            }

            foreach (var legacyScriptModel in aModel.Scripts)
            {
                var newParameters = new LegacyScriptClientModel
                {
                    VarName = legacyScriptModel.VarName,
                    IsConstructor = legacyScriptModel.IsConstructor,
                    MethodName = legacyScriptModel.MethodName,
                    Params = legacyScriptModel.Params.ToDictionary(kvp => kvp.Key,
                        kvp => kvp.Value is string ? MakeUrls((string)kvp.Value, relativePathMarker) : kvp.Value)
                };

                retVAl.Scripts.Add(newParameters);
            }

            return retVAl;
        }

        public string MakeUrls(string relativeUrl, string relativePathMarker)
        {
            // Each match is prefixed with "~/" before resolution, so a match "img/a.png" becomes
            // Content("~/img/a.png"), which gives "/app/img/a.png" when the site runs under
            // "/app".
            return _contentPatternReplacer.ReplaceContentByPattern(relativeUrl, relativePathMarker,
                e => _urlHelper.Content("~/" + e));
        }
    }
}
