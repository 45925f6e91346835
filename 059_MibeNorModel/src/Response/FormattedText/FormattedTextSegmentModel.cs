/*
 * One run of text plus the collection of formatting types applied to it.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.FormattedText
{
    public class FormattedTextSegmentModel
    {
        public string Text { set; get; }
        public ICollection<TextFormattingTypes> Formats { set; get; }
    }
}
