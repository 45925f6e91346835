using QuanoLix;
using AlfaCore;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    /// <summary>
    /// The translated entry hints shown in empty input fields of the client control models.
    /// </summary>
    public static class PlaceholderFactory
    {
        /// <summary>
        /// The hint for a client control model type. Text inputs get the hint of the value type
        /// of their control definition; pickers and search fields a hint of their own; controls
        /// that take no typed entry get none ("").
        /// </summary>
        public static string GetPlaceholderForModelType(string aModelType, AlfaControl aControl)
        {
            switch (aModelType)
            {
                case ClientControlModelTypes.TextInput:
                case ClientControlModelTypes.TextInputMultiline:
                case ClientControlModelTypes.TextInputHtml:
                    if (aControl != null && aControl.ControlDef != null)
                    {
                        return GetPlaceholderForValueType(aControl.View != null ? aControl.View.ModelSource : null, aControl.ControlDef.ValueType);
                    }
                    return Tr.Translate("Type text");
                case ClientControlModelTypes.DatePicker:
                    return Tr.Translate("Enter date.");
                case ClientControlModelTypes.TimePicker:
                    return Tr.Translate("Enter time.");
                case ClientControlModelTypes.ColorPicker:
                    return Tr.Translate("Enter color.");
                case ClientControlModelTypes.EditSearch:
                    return Tr.Translate("Enter search criteria");
                case ClientControlModelTypes.TextInputLookAhead:
                    return Tr.Translate("Type to search.");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The hint for a value type (the same texts as the legacy HTML controls): date, time,
        /// integer, number and email have their own; every other type gets "Type text". The model
        /// source is the one of the edited object; the hints do not depend on it.
        /// </summary>
        public static string GetPlaceholderForValueType(AlfaModelSource aModelSource, AlfaValueType aValueType)
        {
            switch (aValueType)
            {
                case AlfaValueType.Date:
                    return Tr.Translate("Enter date.");
                case AlfaValueType.Time:
                    return Tr.Translate("Enter time.");
                case AlfaValueType.Integer:
                    return Tr.Translate("Enter integer.");
                case AlfaValueType.Real:
                    return Tr.Translate("Enter number.");
                case AlfaValueType.Email:
                    return Tr.Translate("Enter email.");
                default:
                    return Tr.Translate("Type text");
            }
        }
    }
}
