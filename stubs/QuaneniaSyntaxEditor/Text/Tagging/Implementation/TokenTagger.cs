// Stand-in for the syntax-editor framework's TokenTagger (not served by NuGet): only the members this
// product calls. A tagger that provides token tags for the text of one document.
using System;

namespace QuaneniaSoftware.Text.Tagging.Implementation
{
    public class TokenTagger : ITagger<ITokenTag>
    {
        private readonly ICodeDocument document;

        public TokenTagger(ICodeDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            this.document = document;
        }

        public ICodeDocument Document
        {
            get { return this.document; }
        }
    }
}
