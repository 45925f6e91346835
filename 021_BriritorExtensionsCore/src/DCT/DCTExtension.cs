/*
 * Extension helpers for DCT. They check whether a property's values can be translated, read an
 * instance's or value's text for a given culture and fall back to the untranslated datum, and
 * build 'EvaluationTypeName:Name' keys for indicator types and indicators.
 */
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.DCT
{
    public static class DCTExtension
    {
        public static bool IsSupportDataTranslation(this AlfaProperty property, AlfaClass aClass)
        {
            // Translation is supported only when the class is non-null, the class allows instance
            // translation, and the property's translation option is not None.
            if (aClass == null || !aClass.EnableInstanceTranslation)
            {
                return false;
            }

            if (property.DataTranslation == AlfaProperty.DataTranslatableOption.None)
            {
                return false;
            }

            return true;
        }

        public static string GetValueByCulture(this AlfaInstance aInst, IAlfaContext aCntx, string property, int culture)
        {
            if (aInst.GetValue(property) == null)
            {
                return null;
            }

            // When there is no translation for the culture, the base Datum is returned as text, or
            // null if the value has no datum.
            if (aInst.GetValue(property).GetTranslation(culture) == null)
            {
                return aInst.GetValue(property).Datum?.ToString();
            }

            return aInst.GetValue(property).GetTranslation(culture).Datum;
        }

        public static string GetValueByCulture(this AlfaValue value, int culture)
        {
            if (value.GetTranslation(culture) == null)
            {
                return value.Datum?.ToString();
            }

            return value.GetTranslation(culture).Datum;
        }

        public static string GetUniqueKey(this DCTIndicatorType indicatorType)
        {
            // For example, evaluation type Cost and name Budget give 'Cost:Budget'. This is the
            // same format as the AlfaIndicator overload, so keys from both can be compared
            // directly.
            return indicatorType.EvaluationTypeName + ":" + indicatorType.Name;
        }

        public static string GetUniqueKey(this AlfaIndicator indicator)
        {
            return indicator.EvaluationTypeName + ":" + indicator.Name;
        }

    }
}
