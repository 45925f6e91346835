using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using MibeNor.Model.Response;

namespace PrideRen.PresentationEventHandlers
{
    internal partial class NavigationEventHandler
    {
        /// <summary>
        /// Adds a "Link Selector" dialog to the response with one button per row of
        /// e.ActionInfo.DataSet (caption from NAME, target from the row's reference opened in its
        /// VIEW), plus Cancel. Inferred from the classic NavigationSelectorForm (051_TelbeVo) and
        /// MessageDialogFactory: each button's result is the view navigation link of its row, which
        /// the client follows as a normal navigation; a "-" row is a separator and gets no button.
        /// </summary>
        private void CreateNavigationSelectorForm(PresentationEvent e)
        {
            AlfaDataSet ds = e.ActionInfo.DataSet;
            string globals = manager.App.SaveGlobals();
            var buttons = new List<DialogButtonElementModel>();
            for (int i = 0; i < ds.Count; i++)
            {
                string caption = ds.GetString(i, "NAME");
                if (string.IsNullOrEmpty(caption) || caption == "-")
                {
                    continue;
                }
                AlfaActionInfo linkAi = new AlfaActionInfo();
                linkAi.Reference = ds[i].Reference;
                linkAi.View = ds.GetString(i, "VIEW");
                string link = Model.ApplicationLinkFactory.CreateViewNavigationLink(ModelSource, linkAi, globals);
                if (string.IsNullOrEmpty(link))
                {
                    continue;
                }
                buttons.Add(new DialogButtonElementModel
                {
                    Result = link,
                    Text = caption.CleanInvalidXmlChars(),
                    IsDefault = buttons.Count == 0,
                });
            }
            buttons.Add(new DialogButtonElementModel
            {
                Result = string.Empty,
                Text = Tr.Translate("Cancel"),
                IsCloseButton = true,
            });

            var dialog = new DialogModel
            {
                Title = Tr.Translate("Link Selector"),
                Messages = new List<DialogMessageElementModel>(),
                Buttons = buttons,
                // The dialog closes on the client; a chosen link comes back as its own navigation.
                CloseEventTypeName = null,
                Width = 700,
                Height = 500,
            };
            e.ResponseParts.Add(dialog);
        }
    }
}
