/*
 * Builds the page-title part of a response from the app's current view. Create(app) resolves a
 * title through GetTitleFromView and passes it to Create(string), which wraps it in a
 * PageTitleModel. The title is searched in order: the translated content-area caption, the view
 * caption, a stored view-configuration caption, the solution caption, and finally a fixed string.
 */
using System.Linq;
using QuanoLix;
using MibeNor.Model.Response;

namespace PrideRen.NextGen.PresentationModelFactories
{
    internal class PageTitleModelFactory
    {
        public static ResponseModelPart Create(AlfaPresentationApp app)
        {
            // A null app gives a null view, so the fixed string is returned.
            string pageTitle = GetTitleFromView(app?.CurrentView);

            return Create(pageTitle);
        }

        public static ResponseModelPart Create(string title)
        {
            // A null title becomes empty, so Title is never null.
            return new PageTitleModel { Title = title ?? string.Empty };
        }

        public static string GetTitleFromView(AlfaView view)
        {
            if (view == null)
            {
                return "BRIRITOR";
            }

            string pageTitle = null;

            if (view.ViewType == AlfaViewType.Explorer)
            {
                // If no explorer child is found, pageTitle stays null and the fallback chain below
                // runs.
                var presentationExplorer = view.TraverseChildObjects().OfType<AlfaPresentationExplorer>().FirstOrDefault();

                if (presentationExplorer?.RightView != null)
                {
                    var contentView = presentationExplorer.RightView;

                    var contentObjectViewCaption = contentView.ObjectViewForContenArea != null ?   AlfaCore.Tr.TranslateMM(contentView.ObjectViewForContenArea.Caption) : string.Empty;
                    // The right view's translated content caption wins, and its own view caption
                    // is used when that is empty.
                    pageTitle = !string.IsNullOrEmpty(contentObjectViewCaption) ? contentObjectViewCaption : contentView.GetViewCaption();
                }
            }
            else if (view.ObjectViewForContenArea != null)
            {
                pageTitle = AlfaCore.Tr.TranslateMM(view.ObjectViewForContenArea.Caption);
            }

            if (string.IsNullOrEmpty(pageTitle))
            {
                pageTitle = view.GetViewCaption();

                // A named view config can replace the view caption with the current user's stored
                // caption, but only when that caption is not empty.
                if (!string.IsNullOrEmpty(view.ConfigName))
                {
                    var viewConfigEntry = new AlfaCore.ContentAreaRepository.ViewConfigurationTable(view.ModelSource).GetViewConfiguration(view.ModelSource.User.Reference, view.ConfigName);

                    if (viewConfigEntry != null && !string.IsNullOrEmpty(viewConfigEntry.Caption))
                    {
                        pageTitle = viewConfigEntry.Caption;
                    }
                }

                if (string.IsNullOrEmpty(pageTitle))
                {
                    // A null ModelSource gives null here, which leads to the fixed string.
                    pageTitle = view.ModelSource?.GetSolutionCaption();

                    if (string.IsNullOrEmpty(pageTitle))
                    {
                        pageTitle = "BRIRITOR";
                    }
                }
            }

            return pageTitle;
        }
    }
}
