using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// The tokens that the subviews and views built in code write into their definitions: the
    /// control types, the dock value and the handler method names.
    /// </summary>
    public static class AlfaUiTokens
    {
        public const string I_BUTTON = ControlTypeNames.Button;
        public const string I_PANEL = ControlTypeNames.Panel;
        public const string I_FILTERBUILDER = ControlTypeNames.FilterBuilder;
        public const string I_DATAQUALITYFINDINGSCONTROL = ControlTypeNames.DataQualityFindingsControl;
        public const string I_EVENTNOTIFICATIONSBOX = ControlTypeNames.EventNotificationsBox;

        /// <summary>The Dock value that fills the parent ("Fill").</summary>
        public const string DOCKTYPE_FILL = "Fill";

        /// <summary>The handler method that a submitting button calls.</summary>
        public const string ON_BUTTON_CLICK = "OnButtonClick";
    }
}
