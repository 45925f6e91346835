/*
 * Declares shared v2 request types: a language enum with explicit numeric values, and an interface
 * for paging, language and empty-value options.
 */
using System.Text.Json.Serialization;

namespace AlfaRest.v2
{
    public enum SupportedLanguage
    {
        DE = 0x0407,
        EN = 0x0406,
        RU = 0x0419,
        INV = 0x007F
    }

    public interface IApiRequestBase
    {
        bool EmptyValues
        {
            get;
            set;
        }
        /// <summary>
        /// Typed as int, not SupportedLanguage, so any number can be stored.
        /// </summary>
        int Language
        {
            get;
            set;
        }
        int Limit
        {
            get;
            set;
        }
        int Offset
        {
            get;
            set;
        }
    }
}
