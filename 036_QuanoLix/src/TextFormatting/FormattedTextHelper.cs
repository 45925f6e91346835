using System;
using System.Text.RegularExpressions;
using MibeNor.Model.Response.FormattedText;

namespace QuanoLix.TextFormatting
{
	/// <summary>
	/// Builds formatted texts from format strings.
	/// </summary>
	public static class FormattedTextHelper
	{
		private static readonly Regex placeholder = new Regex(@"\{(\d+)\}");

		/// <summary>
		/// Fills the placeholders {0}, {1} ... of the format with the arguments, which become bold
		/// segments; the text between them stays unformatted. A placeholder without an argument is
		/// kept as it stands.
		/// </summary>
		public static FormattedText ApplyBoldFormat(string aFormat, string[] args)
		{
			FormattedText retVal = new FormattedText();
			if (string.IsNullOrEmpty(aFormat))
				return retVal;

			int pos = 0;
			foreach (Match m in placeholder.Matches(aFormat))
			{
				if (args == null || !int.TryParse(m.Groups[1].Value, out int index) || index >= args.Length)
					continue;
				retVal.AddSegment(aFormat.Substring(pos, m.Index - pos));
				retVal.AddSegment(args[index] ?? "", TextFormattingTypes.Bold);
				pos = m.Index + m.Length;
			}
			retVal.AddSegment(aFormat.Substring(pos));
			return retVal;
		}
	}
}
