#region Using directives

using System;

#endregion Using directives

namespace MibeNor.Model.Common
{
    /// <summary>
    /// Defines options which can be used to control the behavior of Briritor Presentation Session Infrastructure.
    /// This class implements behaviors shared between both locally and remotely executed Presentation Session Manager features.
    /// </summary>
    public class SharedPresentationServiceOptions
    {
        /// <summary>
        /// Default attribute and property names, used by the property initializers below.
        /// </summary>
        private const string DefaultIsNavigationFromMainMenuEventAttributeName = "main_menu";
        private const string DefaultSupplementalStateAttributeName = "state";
        private const string DefaultLevelTargetPropertyName = "levelTarget";
        private const string DefaultAuxiliaryDataPropertyName = "auxiliaryData";

        /// <summary>
        /// Default of int.MaxValue, which is 2147483647 seconds.
        /// </summary>
        private const int DefaultKeepAliveTimeout = int.MaxValue;

        /// <summary>
        /// This is the default name of the property carrying the name of the sender control in Request Event models
        /// </summary>
        public const string DefaultBrowserRequestEventSenderPropertyName = "sender";

        /// <summary>
        /// Event and property names below have no default and stay null until they are set.
        /// </summary>
        public string ValidateFileViewerRequestEventName { get; set; }

        public string DataSetUpdateEventName { get; set; }

        public string DataSetLoadEventName { get; set; }

        public string SavingDataRequestObjectPropertyName { get; set; }

        public string DevExpressDashboardRequestEventName { get; set; }
        //THIS PROPERTY IS DEFINED TO ALLOW POSSIBLE OVERLOADING DEFINITION OF THIS PROPERTY NAME IN THE FUTURE 
        public string BrowserRequestEventSenderPropertyName { get { return DefaultBrowserRequestEventSenderPropertyName; } }
        /// <summary>
        /// Event name used by the client to poll the server for events.
        /// </summary>
        public string ServerPollForEventsEventName { get; set; }

        public string NavigateAppLinkEventName { get; set; }

        /// <summary>
        /// Gets or sets a name for the event to send immediate web request to keep Presentation Session alive
        /// </summary>
        public string KeepAlivePresentationEventName { get; set; }

        /// <summary>
        /// When Briritor page URLs carry this parameter, instead od sending query parameter encoded to the request model, the value is extracted from the alfaQuery parameter
        /// </summary>
        public string AlfaQueryParam { get; set; }

        /// <summary>
        /// Gets or sets a value how long to preserve the keep alive interval in seconds. When this value is set to UInt32.MaxValue
        /// client JS code sets the interval of 49.71 days. When set to zero, no timeout is set.
        /// </summary>
        public int KeepAliveTimeout { get; set; } = DefaultKeepAliveTimeout;

        /// <summary>
        /// Gets or sets a name of the App Link attribute, carring a distinction whether the event URL is specified directly in model or is included into an event attribute
        /// Default value should correspond to the one used in MibeNor Package
        /// </summary>
        public string AppLinkHandler_IsNavigationFromMainMenuEventAttributeName { get; set; } = DefaultIsNavigationFromMainMenuEventAttributeName;

        /// <summary>
        /// Gets or sets a name of the App Link attribute, carring the state value of a destination application
        /// Default value should correspond to the one used in MibeNor Package
        /// </summary>
        public string AppLinkHandler_SupplementalStateAttributeName { get; set; } = DefaultSupplementalStateAttributeName;

        /// <summary>
        /// Gets or sets a name of the property carrying the navigation target of a multilevel dataset
        /// </summary>
        public string LevelTargetPropertyName { get; set; } = DefaultLevelTargetPropertyName;

        /// <summary>
        /// This could be a dictionary with a page of any valique custom key values to support passing auxiliary "indicative" data from external source to the dataset.
        /// </summary>
        public string AuxiliaryDataPropertyName { get; set; } = DefaultAuxiliaryDataPropertyName;
    }
}
