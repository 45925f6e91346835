/*
 * String names for response parts: page, navigation menu, masthead or none.
 */
namespace MibeNor.Model.Response
{
    public static class ResponsePartTypes
    {
        public const string Page = "Page";
        public const string NavigationMenu = "NavigationMenu";
        public const string Masthead = "Masthead";
        public const string None = "None";
    }
}
