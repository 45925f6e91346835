// Stand-in for the Quanenia framework's ICodeDocument (not served by NuGet): text with a language and
// the parse data its parser produced.
using System;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text
{
    public interface ICodeDocument : ITextDocument
    {
        ITextSnapshot CurrentSnapshot { get; }

        ISyntaxLanguage Language { get; set; }

        IParseData ParseData { get; }

        PropertyDictionary Properties { get; }

        event EventHandler ParseDataChanged;
    }
}
