/*
 * Builds the caption bar of a presentation object, both as a full model with its items and as a
 * smaller state model. Create turns each caption bar info entry into a text, link or exception
 * item, and CreateCaptionBarState reports the current message and type; both form the caption bar
 * Id by appending _cpb to the object Id, so the two models refer to the same element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;

using PrideRen.Infrastructure;

using MibeNor.Model.Response.AlfaControlModels;

using PrideRen.Model;
using QuanoLix;

namespace PrideRen.NextGen.PresentationModelFactories
{
    public class PresentationObjectCaptionbarModelFactory : BasePresentationFactory
    {
        public PresentationObjectCaptionbarModelFactory(IAlfaPresentationManagerAccessor aPmAccessor)
            : base(aPmAccessor)
        {
        }

        public PresentationObjectCaptionbarModel Create(AlfaPresentationObject presentationObject)
        {
            // ToArray runs the lazy item iterator once, so the model holds a fixed snapshot of the
            // caption bar info.
            return new PresentationObjectCaptionbarModel()
            {
                Id = $"{presentationObject.Id}_cpb",
                Items = CreateItemModels(presentationObject).ToArray(),
                ParentViewId = presentationObject.View.Id,
                PresentationObjectId = presentationObject.Id,
            };
        }

        // Создание массива моделей элементов captionbar для элемента управления.
        // Элементом captionbar может быть текст, кнопка или исключение.
        private IEnumerable<PresentationObjectCaptionbarItemBaseModel> CreateItemModels(AlfaPresentationObject presentationObject)
        {
            // Entries are tested as string, then AlfaButton, then Exception, keeping list order; a
            // null entry or any other type yields no item.
            foreach (object infoItem in presentationObject.CaptionBarInfo.Infos)
            {
                string text = infoItem as string;
                if (text != null)
                {
                    yield return new PresentationObjectCaptionbarItemTextModel()
                    {
                        Text = text
                    };
                    continue;
                }

                if (infoItem is QuanoLix.AlfaButton button)
                {
                    yield return new PresentationObjectCaptionbarItemLinkModel()
                    {
                        Id = button.Id,
                        Text = button.Caption,
                        Title = StringExtensions.HasContent(button.Hint) ? button.Hint : button.Caption,
                    };
                    continue;
                }

                // StackTrace is null for an exception that was never thrown.
                if (infoItem is Exception exception)
                {
                    yield return new PresentationObjectCaptionbarItemExceptionModel()
                    {
                        Text = exception.Message,
                        StackTrace = exception.StackTrace
                    };
                }
            };
        }


        public PresentationObjectCaptionBarStateModel CreateCaptionBarState(AlfaPresentationObject presentationObject)
        {
            // Without a caption bar the state names only the view and object, leaving the caption
            // bar Id, message and type unset.
            if (!presentationObject.HasCaptionBar)
            {
                return new PresentationObjectCaptionBarStateModel()
                {
                    ParentViewId = presentationObject.View.Id,
                    PresentationObjectId = presentationObject.Id,
                };
            }

            // With a caption bar the state adds the same _cpb Id that Create uses, the current
            // message, and the type as its ToString text.
            return new PresentationObjectCaptionBarStateModel()
            {
                ParentViewId = presentationObject.View.Id,
                PresentationObjectId = presentationObject.Id,
                PresentationCaptionBarId = $"{presentationObject.Id}_cpb",
                CaptionBarMessage = presentationObject.CaptionBarString,
                CaptionBarType = presentationObject.CaptionBarType.ToString()
            };
        }
    }
}
