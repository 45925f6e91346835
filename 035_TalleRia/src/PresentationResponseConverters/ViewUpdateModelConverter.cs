/*
 * Applies an update to an existing view in two passes over the same controls. The first pass marks
 * each control as an update, renders it to HTML and adds a block that replaces the element with
 * the control's Id. The second pass converts all controls to client models and keeps one per
 * container. It sends them as a single "control-update" script tagged with the view ID.
 */
using TalleRia.Factories;
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using MibeNor.Model.Response;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters
{
    public class ViewUpdateModelConverter
    {
        readonly ViewToStringRenderer _viewRender;
        readonly ControlViewNameFactory _viewNameFactory;
        readonly ControlModelConverter _controlConverter;

        public ViewUpdateModelConverter(ViewToStringRenderer viewRender, ControlViewNameFactory viewNameFactory, ControlModelConverter controlConverter)
        {
            _viewRender = viewRender;
            _viewNameFactory = viewNameFactory;
            _controlConverter = controlConverter;
        }

        public async Task Convert(AlfaResponseClientModel respClientModel, MibeNor.Model.AlfaViewUpdateModel updateModel)
        {
            // The view ID is mandatory, because it tags both the control conversion and the final
            // script.
            string viewID = updateModel.Id;
            if (string.IsNullOrEmpty(viewID))
                throw new System.InvalidOperationException("View ID is empty or null for in AlfaViewUpdateModel");

            // A null control list behaves as empty: no HTML blocks are added, but a
            // "control-update" script with no controls is still sent.
            var controls = updateModel.Controls ?? System.Linq.Enumerable.Empty<AlfaControlModelBase>();
            foreach (AlfaControlModelBase ctrl in controls)
            {
                // направляем информацию о данных контрола
                ctrl.IsUpdate = true;
                string viewPath = _viewNameFactory.GetControlUpdateViewName(ctrl);
                string html = await _viewRender.RenderAsync(viewPath, ctrl, true);
                AlfaHtmlBlockClientModel contentModel = new AlfaHtmlBlockClientModel
                {
                    inserttype = "outer-keep-style",
                    sourceid = ctrl.Id,
                    content = html,
                };
                respClientModel.AddHtml(contentModel);
            }

            // Uses the same controls whose IsUpdate flag was just set, converted together under
            // the view ID.
            AlfaControlClientModelBase[] clientModel = await _controlConverter.ConvertControlsCollection(controls, viewID).ToArrayAsync();

            // Deduplicates by container key: the first client model per key is kept and later ones
            // are dropped. The key is ContainerId, or ContainerCssSelector only when ContainerId
            // is null. With ContainerIds "a", "a", "", "b", the result keeps the first "a", the ""
            // one and "b".
            var containerIds = new HashSet<string>();
            var filtered = new List<AlfaControlClientModelBase>();
            foreach (var model in clientModel)
            {
                // Один контейнер - один апдейт
                string key = model.ContainerId ?? model.ContainerCssSelector;
                // Models without a usable key are never deduplicated; an empty ContainerId also
                // lands here, without falling back to the selector.
                if (string.IsNullOrEmpty(key))
                {
                    filtered.Add(model);
                    continue;
                }

                if (!containerIds.Contains(key))
                {
                    containerIds.Add(key);
                    filtered.Add(model);
                }
            }
            ViewUpdateClientModel updateClientModel = new ViewUpdateClientModel
            {
                ViewID = viewID,
                Controls = filtered
            };
            respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = "control-update", content = updateClientModel });
        }
    }
}
