namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// View events that the engine matches against the method type of [AlfaMethod].
    /// </summary>
    public static class CmdHandlerAction
    {
        public const string OnEnterView = "OnEnterView";
        public const string OnExitView = "OnExitView";
        public const string OnGetControlData = "OnGetControlData";
        public const string OnGetPresentationData = "OnGetPresentationData";
        public const string OnButtonClick = "OnButtonClick";
        public const string OnMasterPropertyValueChanged = "OnMasterPropertyValueChanged";
    }
}
