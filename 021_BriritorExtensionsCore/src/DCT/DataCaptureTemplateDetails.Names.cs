using AlfaCore;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The generated column names and captions of template details: one column per supported
    /// language, and one column per target class (and stereotype) of a reference array.
    /// </summary>
    public partial class DataCaptureTemplateDetails
    {
        /// <summary>Separates the property from its target class in a reference-array column name.</summary>
        public const char ReferenceArraySeparator = '.';

        /// <summary>
        /// True for a column that is not filled from the object's value during an export (its
        /// values are filled separately).
        /// </summary>
        public bool DontFill { get; set; }

        /// <summary>The column name of a detail's values in a supported language, e.g. "Name_de-DE".</summary>
        public static string GenerateSupportedLanguageColumnName(string name, string language)
        {
            return name + "_" + language;
        }

        /// <summary>The column caption of a detail's values in a supported language, e.g. "Name (de-DE)".</summary>
        public static string GenerateSupportedLanguageColumnCaption(string caption, string language)
        {
            return caption + " (" + language + ")";
        }

        /// <summary>
        /// The column name (or caption) of a reference array's values of one target class and
        /// stereotype: "Property.Class" or "Property.Class:Stereotype".
        /// </summary>
        public static string GenerateReferenceArrayPropertyName(string propertyName, string className, string stereotypeName)
        {
            return propertyName + ReferenceArraySeparator + AlfaClass.ToFullClassName(className, stereotypeName);
        }

        /// <summary>
        /// The property, class and stereotype of a column name made by
        /// GenerateReferenceArrayPropertyName; a name without the separator is the property
        /// itself, with empty class and stereotype.
        /// </summary>
        public static (string PropertyName, string ClassName, string StereotypeName) ParseReferenceArrayFromName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return (name, string.Empty, string.Empty);
            int pos = name.IndexOf(ReferenceArraySeparator);
            if (pos < 0)
                return (name, string.Empty, string.Empty);
            (string className, string stereotypeName) = AlfaClass.ParseClassName(name.Substring(pos + 1));
            return (name.Substring(0, pos), className, stereotypeName);
        }
    }
}
