/*
 * Chooses the model factory for an edit-type control and resolves it from the service provider.
 * The control is first reduced to a type key (look-ahead edit, calendar for date values, or its
 * own SubType), and that key is then mapped to a factory type, with rich-text memo controls
 * getting HTML input and everything else plain text input.
 */
using System;
using QuanoLix;
using PrideRen.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.Model
{
    public class EditTypeControlModeFactoryCreator
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly AlfaPresentationManager _pm;

        public EditTypeControlModeFactoryCreator(
            IServiceProvider serviceProvider,
            IAlfaPresentationManagerAccessor pmAccessor)
        {
            _serviceProvider = serviceProvider;
            _pm = pmAccessor.PresentationManager;
        }

        internal AlfaControlModelFactoryBase CreateFactory(AlfaControl aControl)
        {
            var cntrlDef = aControl.ControlDef;
            string cntrlType;
            // Look-ahead needs all six conditions; for example, the same "Edit" control in show
            // mode falls through to the date check and then to its SubType.
            if (aControl.SubType == "Edit"
                && cntrlDef.EnableLookAheadTyping
                && aControl.Suggestor != null
                && aControl.Enabled
                && !aControl.View.IsShowMode
                && !_pm.ModelSource.UseAria)
            {
                cntrlType = "EditLookahead";
            }
            else if (cntrlDef.ValueType == AlfaValueType.Date)
            {
                cntrlType = "Calendar";
            }
            else
            {
                cntrlType = aControl.SubType;
            }


            // The memo guard is reached only when the key is not one of the three named keys, so a
            // rich-text memo whose key became "Calendar" still gets the date picker.
            Type factoryType = cntrlType switch
            {
                "Color" => typeof(ColorPickerModelFactory),
                "Calendar" => typeof(DatePickerControlModelFactory),
                "EditLookahead" => typeof(TextInputLookAheadModelFactory),
                _ when aControl.Type == "Memo" && aControl.UseRichTextData => typeof(HtmlInputModelFactory),
                _ => typeof(TextInputModelFactory)
            };

            // GetRequiredService throws if the chosen factory type is not registered with the
            // provider.
            return (AlfaControlModelFactoryBase) _serviceProvider.GetRequiredService(factoryType);
        }
    }
}
