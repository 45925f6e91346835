namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// Handler kinds that the engine matches against the class type of [AlfaClass] and
    /// [AlfaMethod] (the handler's role in the view).
    /// </summary>
    public static class MethodType
    {
        public const string EditorHandler = "EditorHandler";
    }
}
