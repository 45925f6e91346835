namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Updates the meta-model from a configuration file, which the client sends along with the
    /// request.
    /// </summary>
    public class RestUpdateMMRequest : RestRequestBase
    {
        public string ConfigFile { get; set; } = "";
    }
}
