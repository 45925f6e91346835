using System.Collections.Generic;
using System.Linq;
using MibeNor.Model.Response.FormattedText;

namespace QuanoLix.TextFormatting
{
	/// <summary>
	/// A text split into segments, each with its own formats (bold, italic ...). It is stored as
	/// JSON (e.g. as the caption of a user notification) and handed to the client as it is.
	/// </summary>
	public class FormattedText
	{
		public IList<FormattedTextSegmentModel> Segments { get; set; } = new List<FormattedTextSegmentModel>();

		/// <summary>
		/// A text of one segment without formats.
		/// </summary>
		public static FormattedText FromUnformattedString(string aText)
		{
			FormattedText retVal = new FormattedText();
			retVal.AddSegment(aText ?? "");
			return retVal;
		}

		/// <summary>
		/// Appends a segment; an empty text adds nothing.
		/// </summary>
		public void AddSegment(string aText, params TextFormattingTypes[] formats)
		{
			if (string.IsNullOrEmpty(aText))
				return;
			Segments.Add(new FormattedTextSegmentModel
			{
				Text = aText,
				Formats = formats != null && formats.Length > 0 ? formats.ToList() : null
			});
		}

		/// <summary>
		/// The plain text, without formats.
		/// </summary>
		public override string ToString()
		{
			return string.Concat(Segments.Select(s => s?.Text ?? ""));
		}
	}
}
