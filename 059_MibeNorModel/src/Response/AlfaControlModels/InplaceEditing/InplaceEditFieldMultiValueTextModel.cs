/*
 * Text for a multi-value field: primary, secondary and full text, plus lists of values, texts and
 * icon paths.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.InplaceEditing
{
    public class InplaceEditFieldMultiValueTextModel
    {
        public string PrimaryText { get; set; }
        public string SecondaryText { get; set; }

        public string FullText { get; set; }

        public IList<string> Values { get; set; }

        public IList<string> Texts { get; set; }

        public IList<string> IconPaths { get; set; }

        /// <summary>
        /// Joins the two texts with one space, and interpolation turns a null part into an empty
        /// string. For example, "Red" and null give "Red ".
        /// </summary>
        public override string ToString() => $"{PrimaryText} {SecondaryText}";
    }
}
