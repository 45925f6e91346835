/*
 * Carries a login script block, made of a fixed client script id, a variable name and the login
 * options.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaLoginScriptBlockClientModel
    {
        public const string clientScriptId = "login";

        public string varName { get; set; }

        public AlfaLoginOptionsClientModel options { get; set; }
    }
}
