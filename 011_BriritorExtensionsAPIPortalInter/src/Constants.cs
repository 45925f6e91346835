/*
 * Holds the configuration names, model class names and type markers the interface looks up by
 * text, plus user-facing hint and error messages. The translated strings are static readonly
 * rather than const, so each ExtensionsTr.Translate call runs once, when the class is first used,
 * and its result is kept from then on.
 */
using System;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIPortalInterface
{
    public static class Constants
    {
        public const String ConfigName = "APIPortalConfig";
        public const string Import_XML = "APIPortalImportScheme";
        public const String MESSAGECONTROL = "htmProcessingMessage";
        /// <summary>
        /// Custom .NET format pattern with a four-digit year and two-digit month and day separated
        /// by dashes, so formatted values sort correctly as text.
        /// </summary>
        public const String DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// DBQuery writes this same text literally as the Type condition of its usage queries, so
        /// changing it here alone does not change those filters.
        /// </summary>
        public const String DBConnection = "APIPortal_DBConnection";
        public const string OperationClassName = "ServiceOperation";
        public const string MethodClassName = "ServiceOperationMethod";
        public const string MethodParamClassName = "ServiceOperationMethodParameter";
        public const string SeiviceClassName = "Service";
        public const string DefaultWSDL = "DefaultWSDL";
        public const string BusinessObjectClassName = "BusinessObject";
        public const string ResourceMappingConfigName = "ServiceResourceMapping";


        public static readonly String exTimeOut = ExtensionsTr.Translate("Request Timeout", true);
        public static readonly String ICON_REMOVED_HINT = ExtensionsTr.Translate("Object removed form API Portal.", true);
        public static readonly String ICON_ADD_HINT = ExtensionsTr.Translate("Object added to API Portal.", true);
        public static readonly String ICON_CHANGED_BY_EXTERNAL_HINT = ExtensionsTr.Translate("Object changed in API Portal", true);


    }
    public class APIPErrorMsg
    {
        /// <summary>
        /// Has one {0} placeholder for string.Format to fill.
        /// </summary>
        public static readonly String XmlParse = ExtensionsTr.Translate("Error while parsing the XML object '{0}'", false);
    }
}
