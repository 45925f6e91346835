/*
 * Defines three small style values (a control border, four-sided padding and a box shadow), plus a
 * list of control styles that can be searched by name. The border and padding round-trip through
 * their own text forms: ToString writes the form, and Parse reads it back into an existing
 * instance. BoxShadow is written to and read from an XML element through WriteXml and ReadXml,
 * whose attribute names come from its property names. In both Parse methods and in ReadXml, a part
 * that cannot be parsed is logged and skipped, so the field keeps its previous value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using System.Xml;
using System.Globalization;
using QuanoLix.Utilities;

namespace QuanoLix
{
	/// <summary>
	/// Абстракция стиля обрамления контрола
	/// </summary>
	public class AlfaBorderStyle
	{
		public const string XMLTAG = "BorderStyle";
		/// <summary>Размер зазоров от mаксимальной зоны до внутреннего содержимого</summary>
		private int border;
		/// <summary>Цвет зазоров</summary>
		private Color color = Color.Empty;

		public AlfaBorderStyle()
		{ }
		/// <summary>
		/// Takes the width and colour as given, with no range checks.
		/// </summary>
		public AlfaBorderStyle(int aBorder, Color aColor)
		{
			this.border = aBorder;
			this.color = aColor;
		}
		public AlfaBorderStyle(AlfaBorderStyle aStyle)
		{
			this.border = aStyle.border;
			this.color = aStyle.color;
		}
		public int Border
		{
			get { return this.border; }
			set { this.border = value; }
		}
		public Color Color
		{
			get { return color; }
			set { this.color = value; }
		}

		/// <summary>
		/// A Color.Empty colour always gives "None" and drops the width, so Parse("None") comes
		/// back with width 0. Width 2 with Color.FromArgb(255,0,0) gives "2,#FF0000".
		/// </summary>
		public override string ToString()
		{
			if (this.color == Color.Empty)
				return "None";
			return this.border.ToString() + "," + System.Drawing.ColorTranslator.ToHtml(color);
		}
		public override int GetHashCode()
		{
			return this.Border.GetHashCode() ^ this.Color.GetHashCode();
		}
		/// <summary>
		/// For anything other than an AlfaBorderStyle, this falls back to reference equality, so
		/// the result is false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is AlfaBorderStyle style1))
			{
				return base.Equals(obj);
			}
			return ((style1.Border == this.Border) && (style1.Color == this.Color));
		}
		/// <summary>
		/// The argument must not be null, because Equals is called on it. Each comma-separated part
		/// is parsed on its own: for "x,#FF0000" the width keeps its old value and only the colour
		/// changes.
		/// </summary>
		public void Parse(string aStr)
		{
			if (aStr.Equals("None"))
			{
				this.border = 0;
				color = Color.Empty;
				return;
			}
			AlfaStrArray arr = new AlfaStrArray(aStr, ',');
			if (arr.Count > 0)
			{
				try
				{
					border = XmlConvert.ToInt32(arr[0]);
				}
				catch (Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				}
			}
			if (arr.Count > 1)
			{
				try
				{					
					this.color = System.Drawing.ColorTranslator.FromHtml(arr[1]);
				}
				catch (Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				}
			}
		}

		/// <summary>
		/// A style with a positive width but a Transparent or empty colour counts as undefined; for
		/// example, width 3 with Color.Transparent gives false.
		/// </summary>
		public bool IsDefined
		{
			get
			{
				return this.border > 0
					&& this.color != Color.Empty
					&& this.color != Color.Transparent;
			}
		}
	}

	/// <summary>
	/// Абстракция стиля заполнения контрола
	/// </summary>
	public class AlfaPadding
	{
		/// <summary>
		/// The four sides are stored separately; the All property only reads or writes them
		/// together.
		/// </summary>
		private int _top;
		private int _bottom;
		private int _left;
		private int _right;

		public AlfaPadding()
		{ }

		public AlfaPadding(int iLeft, int iTop, int iRight, int iBottom) : this()
		{
			_left = iLeft;
			_top = iTop;
			_right = iRight;
			_bottom = iBottom;
		}
		public AlfaPadding(AlfaPadding aPadding) : this(aPadding._left, aPadding._top, aPadding._right, aPadding._bottom)
		{ }

		public AlfaPadding(int iAll) : this()
		{
			this.All = iAll;
		}

		/// <summary>
		/// The getter returns -1 unless all four sides are equal; for example, sides 1,2,1,2 give
		/// -1. The setter overwrites all four sides.
		/// </summary>
		public int All
		{
			get
			{
				if (((_top != _bottom) || (_top != _left)) || (_top != _right))
					return -1;
				return _top;
			}
			set
			{
				_top = value;
				_bottom = value;
				_left = value;
				_right = value;
			}
		}

		public int Top
		{
			get { return _top; }
			set { _top = value; }
		}
		public int Bottom
		{
			get { return _bottom; }
			set { _bottom = value; }
		}
		public int Left
		{
			get { return _left; }
			set { _left = value; }
		}
		public int Right
		{
			get { return _right; }
			set { _right = value; }
		}

		/// <summary>
		/// The order is left;top;right;bottom, the same order as the four-argument constructor and
		/// Parse, so "1;2;3;4" round-trips.
		/// </summary>
		public override string ToString()
		{
			return _left.ToString() + ";" + _top.ToString() + ";" + _right.ToString() + ";" + _bottom.ToString();
		}
		public override int GetHashCode()
		{
			// Matches Equals: paddings with equal sides give the same hash.
			return _left.GetHashCode() ^ (_top.GetHashCode() << 8) ^ (_right.GetHashCode() << 16) ^ (_bottom.GetHashCode() << 24);
		}
		public override bool Equals(object obj)
		{
			if (!(obj is AlfaPadding padding1))
			{
				return base.Equals(obj);
			}
			return ((((_top == padding1._top) && (_bottom == padding1._bottom)) && (_left == padding1._left)) && (_right == padding1._right));
		}
		/// <summary>
		/// A single try covers all four fields, so the first bad number stops the parse. For
		/// "1;x;3;4", left becomes 1 while top, right and bottom keep their old values. Missing
		/// trailing parts are left unchanged as well.
		/// </summary>
		public void Parse(string aStr)
		{
			try
			{
				AlfaStrArray arr = new AlfaStrArray(aStr, ';');
				if (arr.Count > 0)
					_left = int.Parse(arr[0]);
				if (arr.Count > 1)
					_top = int.Parse(arr[1]);
				if (arr.Count > 2)
					_right = int.Parse(arr[2]);
				if (arr.Count > 3)
					_bottom = int.Parse(arr[3]);
			}
			catch (Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
			}
		}
	}

	public class BoxShadow : IAlfaXmlSerializable
	{
		/// <summary>
		/// Used both as the element name written by WriteXml and as the end tag that ReadXml looks
		/// for.
		/// </summary>
		public const string XmlTagName = "BoxShadow";
		private int xOffset;
		private int yOffset;
		private int blurRadius;
		private int spread;
		/// <summary>
		/// Excluded from JSON; it only reports the XML tag.
		/// </summary>
		[JsonIgnore]
		public string XmlElementTag => XmlTagName;

		/// <summary>
		/// Color.Empty means no colour was set; ToString then leaves the colour out.
		/// </summary>
		private Color color = Color.Empty;

		public BoxShadow()
		{ }
		/// <summary>
		/// Copies all five fields, so changes to the copy do not affect the source.
		/// </summary>
		public BoxShadow(BoxShadow aShadow) : this()
		{
			xOffset = aShadow.xOffset;
			yOffset = aShadow.yOffset;
			blurRadius = aShadow.blurRadius;
			spread = aShadow.spread;
			color = aShadow.color;
		}
		/// <summary>
		/// Смещение по горизонтали
		/// </summary>
		public int XOffset
		{
			get
			{
				return xOffset;
			}
			set
			{
				xOffset = value;
			}
		}

		/// <summary>
		/// Смещение по вертикали
		/// </summary>
		public int YOffset
		{
			get
			{
				return yOffset;
			}
			set
			{
				yOffset = value;
			}
		}

		/// <summary>
		/// Радиус размытия
		/// </summary>
		public int BlurRadius
		{
			get
			{
				return blurRadius;
			}
			set
			{
				blurRadius = value;
			}
		}

		/// <summary>
		/// Распространение
		/// </summary>
		public int Spread
		{
			get
			{
				return spread;
			}
			set
			{
				spread = value;
			}
		}

		/// <summary>
		/// Цвет
		/// </summary>
		public System.Drawing.Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		[JsonIgnore]
		public bool IsEmpty
		{
			get
			{
				// Empty only when offsets, blur and spread are all zero; a shadow with offsets but
				// zero blur and spread is a hard shadow and is not empty.
				return Spread == 0 && BlurRadius == 0 && XOffset == 0 && YOffset == 0;
			}
		}

		/// <summary>
		/// Uses invariant culture and ", " separators. Offsets 2 and 3, blur 4, spread 0 and an
		/// empty colour give "2, 3, 4, 0".
		/// </summary>
		public override string ToString()
		{
			string result = xOffset.ToString(CultureInfo.InvariantCulture);
			result += ", " + yOffset.ToString(CultureInfo.InvariantCulture);
			result += ", " + blurRadius.ToString(CultureInfo.InvariantCulture);
			result += ", " + spread.ToString(CultureInfo.InvariantCulture);
			if (!color.IsEmpty)
				result += ", " + System.Drawing.ColorTranslator.ToHtml(color);
			return result;
		}

		/// <summary>
		/// Each attribute is optional. A missing attribute, or one that fails to convert, leaves
		/// its field unchanged, so reading into a fresh instance keeps the zero defaults.
		/// </summary>
		public void ReadXml(XmlReader xmlReader)
		{
			string s = xmlReader.GetAttribute(nameof(XOffset));
			if (s.HasContent())
				try
				{
					xOffset = XmlConvert.ToInt32(s);
				}
				catch (Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				}
			s = xmlReader.GetAttribute(nameof(YOffset));
			if (s.HasContent())
				try
				{
					yOffset = XmlConvert.ToInt32(s);
				}
				catch (Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				}
			s = xmlReader.GetAttribute(nameof(BlurRadius));
			if (s.HasContent())
				try
				{
					blurRadius = XmlConvert.ToInt32(s);
				}
				catch (Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				}
			s = xmlReader.GetAttribute(nameof(Spread));
			if (s.HasContent())
				try
				{
					spread = XmlConvert.ToInt32(s);
				}
				catch (Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				}
			s = xmlReader.GetAttribute(nameof(Color));
			if (s.HasContent())
				try
				{
					color = System.Drawing.ColorTranslator.FromHtml(s);
				}
				catch (Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				}
			// For a non-empty element, reads forward to the matching BoxShadow end tag so the
			// caller's reader is positioned past this element; any child content is skipped.
			if (!xmlReader.IsEmptyElement)
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == XmlTagName)
						break;
				}
		}

		/// <summary>
		/// All five attributes are always written, including the colour when it is empty, so
		/// ReadXml sees a complete set.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XmlTagName);
			xmlWriter.WriteAttributeString(nameof(XOffset), XmlConvert.ToString(this.XOffset));
			xmlWriter.WriteAttributeString(nameof(YOffset), XmlConvert.ToString(this.YOffset));
			xmlWriter.WriteAttributeString(nameof(BlurRadius), XmlConvert.ToString(this.BlurRadius));
			xmlWriter.WriteAttributeString(nameof(Spread), XmlConvert.ToString(this.Spread));
			xmlWriter.WriteAttributeString(nameof(Color), System.Drawing.ColorTranslator.ToHtml(this.color));
			xmlWriter.WriteEndElement();
		}
	}

	/// <summary>Коллекция стилей</summary>
	public class ControlStyleArray : List<AlfaControlStyle>
	{
		/// <summary>
		/// A null or empty name returns null without scanning. Otherwise the first style whose Name
		/// matches exactly, with case-sensitive ordinal comparison, is returned, or null if none
		/// matches.
		/// </summary>
		public AlfaControlStyle FindByName(string aName)
		{
			AlfaControlStyle cs = null;
			if (!string.IsNullOrEmpty(aName))
			{
				for (int i = 0; i < this.Count; i++)
				{
					AlfaControlStyle tmpCs = this[i];
					if (tmpCs.Name == aName)
					{
						cs = tmpCs;
						break;
					}
				}
			}
			return cs;
		}
	}
}
