// Stand-in for the Quanenia JavaScript add-on's JsonSyntaxLanguage (not served by NuGet): only the
// members this product calls. When asked to, it registers a JSON parser, so a document in this language
// gets parse data with the syntax errors of its text.
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.JavaScript.Implementation
{
    public class JsonSyntaxLanguage : SyntaxLanguage
    {
        public JsonSyntaxLanguage(bool registerParser)
            : base("JSON")
        {
            if (registerParser)
            {
                this.RegisterService<IParser>(new JsonParser());
            }
        }
    }
}
