/*
 * Builds one client accordion model from an accordion presentation model. Filter settings are
 * copied into the options, and the user-filter data-source info is serialized to indented JSON.
 * For each item, in order, the content and title templates are rendered from two Razor views into
 * HTML strings. Each item's child controls are converted with the accordion's id as their
 * container and collected into one flat list on the client model. Shared properties are applied
 * last, and the finished model is the only element of the async stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using MibeNor.Model.Response;
using TalleRia.Models.ClientContentModels;
using Newtonsoft.Json;

namespace TalleRia.PresentationResponseConverters
{
    public class AccordionControlConverter : IPresentationModelToClientModelConverter<AccordionControlModel>
    {
        private readonly ViewToStringRenderer _viewRenderer;
        private readonly ControlModelConverter _controlConverter;
        public AccordionControlConverter(IPresentationModelToClientModelConverter<AlfaViewModel> viewConverter, ViewToStringRenderer viewRenderer, ControlModelConverter controlConverter)
        {
            _viewRenderer = viewRenderer;
            _controlConverter = controlConverter;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(AccordionControlModel aModel)
        {
            // The accordion's id serves both as the client container id and as the container
            // passed to every nested control conversion.
            string contID = aModel.Id;

            var cm = new AlfaAccordionControlClientModel { ContainerId = contID };

            //заполнение контрола
            cm.Options = new DxAccordionControlClientModel();
            cm.Options.Items = new List<DxAccordionItemClientModel>();
            cm.controls = new List<AlfaControlClientModelBase>();

            cm.Options.PoControlId = aModel.POControlId;
            cm.Options.SaveFilterId = aModel.POSaveFilterId;
            // Fields carries the filter data-source description as a JSON string, not as an
            // object.
            cm.Options.Fields = JsonConvert.SerializeObject(aModel.userFiltersDSInfo, Newtonsoft.Json.Formatting.Indented);
            cm.Options.FilterBtnCaption = aModel.CreateFilterButtonCaption;
            cm.Options.SaveClientEventName = aModel.GetClientSideServerEventName;

            // Each render and conversion is awaited before the next item starts, so Options.Items
            // keeps the model's item order.
            foreach (var item in aModel.Items)
            {
                // рендеринг содержимого
                string host1 = await _viewRenderer.RenderAsync("~/ControlViews/AccordionControlItemTemplateView.cshtml", item);
                string hostTemplate = host1;

                //рендеринг шаблона заголовка
                var host2 = await _viewRenderer.RenderAsync("~/ControlViews/AccordionControlItemTitleTemplateView.cshtml", item);
                string hostTitleTemplate = host2;

                var aci = new DxAccordionItemClientModel
                {
                    Text = item.Hint,
                    Title = item.Caption,
                    Template = hostTemplate,
                    TitleTemplate = hostTitleTemplate,
                    Expand = item.bExpand,
                    Visible = item.Visible,
                };

                // Дополнительное наполнение элементов
                var items = await _controlConverter.ConvertControlsCollection(item.Controls, contID).ToListAsync();
                if (items != null && items.Any())
                {
                    cm.controls.AddRange(items);
                }
                cm.Options.Items.Add(aci);
            }

            // Common view-control properties from aModel are set on the fully built model just
            // before it is yielded.
            AlfaViewControlResponseCommonConverter.SetCommonProps(cm, aModel);

            yield return cm;
        }
    }
}
