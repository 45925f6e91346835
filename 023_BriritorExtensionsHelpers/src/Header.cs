namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// One header of a logged HttpRequest; several values of a header are joined by ";".
    /// </summary>
    public class Header
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
