/*
 * Holds text fragments and footer text together with their fonts for export. FooterInfo and
 * TextInfo own the font or format they hold and release it in Dispose. TextRangeInfo is a list of
 * TextInfo that disposes every entry and then empties itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AlfaCore.AlfaBinaryExport
{
	public class FooterInfo : IDisposable, ICloneable
	{
		private Font font;
		private string text = "";
		public FooterInfo(Font aFont, string aFooterText)
		{
			font = aFont;
			text = aFooterText;
		}

		public Font Font
		{
			get { return font; }
		}
		public string FooterText
		{
			get { return text; }
		}
		public void Dispose()
		{
			if( font != null )
				font.Dispose();
		}
		/// <summary>
		/// Clones the font, so the copy and the original each dispose their own; a null font stays
		/// null in the copy.
		/// </summary>
		public object Clone()
		{
			object tmpFont = null;
			if( font != null )
				tmpFont = font.Clone();
			return new FooterInfo((Font)tmpFont, text);
		}
	}
	public class TextInfo : IDisposable
	{
		private TextStyleOptions tOptions;
		private string text = string.Empty;
		private CharacterFormat cFormat = new CharacterFormat();
		public TextInfo(string aText)
		{
			text = aText;
		}
		public string Text
		{
			get { return text; }
		}
		public CharacterFormat CharacterFormat
		{
			get { return cFormat; }
			set { cFormat = value; }
		}
		public TextStyleOptions TextStyleOptions
		{
			get { return tOptions; }
			set { tOptions = value; }
		}
		public void Dispose()
		{
			if( cFormat != null )
				cFormat.Dispose();
		}
	}
	public class TextRangeInfo : List<TextInfo>, IDisposable
	{
		public TextRangeInfo()
		{
		}

		public void Dispose()
		{
			for( int i = 0; i < Count; i++ )
				this[i].Dispose();
			Clear();
		}

		/// <summary>
		/// Becomes true after Dispose, because Dispose clears the list.
		/// </summary>
		public bool IsEmpty
		{
			get { return Count == 0; }
		}
	}
}
