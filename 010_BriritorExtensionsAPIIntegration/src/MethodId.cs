namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// View events that the engine matches against the method type of [AlfaMethod].
    /// </summary>
    public static class MethodId
    {
        public const string OnEnterView = "OnEnterView";
        public const string OnExitView = "OnExitView";
        public const string OnGetControlData = "OnGetControlData";
        public const string OnGetPresentationData = "OnGetPresentationData";
        public const string OnButtonClick = "OnButtonClick";
    }
}
