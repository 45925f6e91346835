/*
 * Holds two string values, EnvID and SN, which start as empty strings rather than null.
 */
namespace AlfaCore.Licensing
{
    public class RestLcsRequest
    {
        public string EnvID { get; set; } = "";
        public string SN { get; set; } = "";

        public RestLcsRequest() { }
    }
}
