/*
 * Collects the fixed names, formats and limits shared by the gateway interface, plus translated
 * hint texts for object state icons.
 */
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIGatewayInterface.Common
{
    public static class Constants
    {
        /// <summary>
        /// Name of the XML object that the APIGatewayConfig loaders read and deserialize.
        /// </summary>
        public const string ConfigName = "APIGatewayConfig";

        public const string Import_XML = "APIGatewayImportScheme";

        public const string MESSAGECONTROL = "htmProcessingMessage";

        public const string DateFormat = "yyyy-MM-dd";

        public const string SeiviceClassName = "Service";

        public const string OperationClassName = "ServiceOperation";

        public const string MethodClassName = "ServiceOperationMethod";

        public const string MethodParamClassName = "ServiceOperationMethodParameter";

        /// <summary>
        /// Type value that every DBQuery lookup requires, so only usages of the gateway's database
        /// connection type are returned.
        /// </summary>
        public const string DBConnection = "APIGateway_DBConnection";

        public const string DefaultWSDL = "DefaultWSDL";

        public const int DefaulPageSize = 1000;

        public const string BusinessObjectClassName = "BusinessObject";

        /// <summary>
        /// Name of the separate XML object that both GetConfig overloads deserialize into
        /// ServiceResourceMapping.
        /// </summary>
        public const string ResourceMappingConfigName = "ServiceResourceMapping";

        /// <summary>
        /// Static readonly fields are set when the type is initialized, so each hint is translated
        /// once.
        /// </summary>
        public static readonly string ICON_REMOVED_HINT = ExtensionsTr.Translate("Object removed from API Gateway.");

        public static readonly string ICON_ADD_HINT = ExtensionsTr.Translate("Object added to API Gateway.");

        public static readonly string ICON_CHANGED_BY_EXTERNAL_HINT = ExtensionsTr.Translate("Object changed in API Gateway");

    }
}
