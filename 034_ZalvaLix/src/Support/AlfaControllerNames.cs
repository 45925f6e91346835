namespace ZalvaLix.Support
{
    /// <summary>
    /// Full class names of the controllers that routes and views name; StringControllerNameExtension
    /// strips the "Controller" suffix for routing.
    /// </summary>
    public static class AlfaControllerNames
    {
        public const string BriritorController = "BriritorController";

        public const string DataServiceController = "DataServiceController";
    }
}
