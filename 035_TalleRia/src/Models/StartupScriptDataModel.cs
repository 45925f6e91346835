namespace TalleRia.Models
{
    /// <summary>
    /// Model of the start script: the kind of content the page starts with.
    /// </summary>
    public class StartupScriptDataModel
    {
        public string ContentType { get; set; }
    }
}
