/*
 * Control model holding formatted text as an ordered list of segments.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.FormattedText
{
    public class FormattedTextModel : AlfaControlModelBase
    {
        public IList<FormattedTextSegmentModel> Segments { set; get; }
    }
}
