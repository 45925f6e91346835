namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Handler kinds that the engine matches against the class type of [AlfaClass] and
    /// [AlfaMethod] (the handler's role in the view).
    /// </summary>
    public static class CmdHandlerType
    {
        public const string EditorHandler = "EditorHandler";
    }
}
