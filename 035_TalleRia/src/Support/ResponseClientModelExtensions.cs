/*
 * Provides fluent helpers that append items to the list fields of AlfaResponseClientModel. Each
 * one creates its list on the first add and returns the same model, so calls can be chained. Items
 * keep their call order, and the helpers neither reject duplicates nor check for null items.
 */
using TalleRia.Models.ClientContentModels;
using System.Collections.Generic;

namespace TalleRia.Support
{
    public static class ResponseClientModelExtensions
    {
        public static AlfaResponseClientModel AddNavigation(this AlfaResponseClientModel model, AlfaNavigateUrlClientModel aNav)
        {
            // The list is created only when needed, so a field that is never used stays null. A
            // null model throws NullReferenceException when its field is read.
            if (model.navigation == null)
            {
                model.navigation = new List<AlfaNavigateUrlClientModel>();
            }
            model.navigation.Add(aNav);
            return model;
        }

        public static AlfaResponseClientModel AddScript(this AlfaResponseClientModel model, AlfaScriptBlockClientModel aScripModel)
        {
            if (model.script == null)
            {
                model.script = new List<AlfaScriptBlockClientModel>();
            }
            model.script.Add(aScripModel);
            return model;
        }

        /// <summary>
        /// Helpful for common case when there is no dependency script.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="scriptType"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static AlfaResponseClientModel AddScript(this AlfaResponseClientModel model, string scriptType, object content)
        {
            // This overload builds the block from a type and content only; every other field of
            // the block keeps its default value.
            if (model.script == null)
            {
                model.script = new List<AlfaScriptBlockClientModel>();
            }
            model.script.Add(new AlfaScriptBlockClientModel()
            {
                scriptType = scriptType,
                content = content
            });
            return model;
        }

        /// <summary>
        /// HTML blocks are appended after any already added, so their order follows the order of
        /// the calls.
        /// </summary>
        public static AlfaResponseClientModel AddHtml(this AlfaResponseClientModel model, AlfaHtmlBlockClientModel aHtmlBlock)
        {
            if (model.html == null)
            {
                model.html = new List<AlfaHtmlBlockClientModel>();
            }
            model.html.Add(aHtmlBlock);
            return model;
        }

        public static AlfaResponseClientModel AddCss(this AlfaResponseClientModel model, AlfaCssBlockClientModel aCssBlock)
        {
            if (model.css == null)
            {
                model.css = new List<AlfaCssBlockClientModel>();
            }
            model.css.Add(aCssBlock);
            return model;
        }

        /// <summary>
        /// Entries are typed as ControlDataBaseClientModel, so the list can hold any derived
        /// control data model.
        /// </summary>
        public static AlfaResponseClientModel AddControlData(this AlfaResponseClientModel model, ControlDataBaseClientModel controlDataEl)
        {
            if (model.controlData == null)
            {
                model.controlData = new List<ControlDataBaseClientModel>();
            }
            model.controlData.Add(controlDataEl);
            return model;
        }
    }
}
