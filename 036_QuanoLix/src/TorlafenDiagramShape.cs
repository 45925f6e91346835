/*
 * Holds the settings for a background brush with start, middle and end colours, a float ratio and
 * a CSS class name, and Reset restores their defaults. The settings are copied through Set, the
 * copy constructor and Clone, and stored as attributes of one XML element or as values in a binary
 * buffer. Colours travel as HTML colour strings via ColorTranslator. When reading, a colour or
 * ratio that fails to parse is logged and leaves the field's previous value.
 */
using System;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.Extensions.Logging;


namespace QuanoLix
{
	public class DiagramShapeBackBrushDef
	{
		/// <summary>
		/// These initial values match those Reset assigns.
		/// </summary>
		private Color startColor = Color.White;
		private Color endColor = Color.DarkGray;
		private Color middleColor = Color.Silver;
		private float ratio = 0.33f;
		private string cssClass = "";

        //--- Constructors ---
		public DiagramShapeBackBrushDef()
		{
		}

		public DiagramShapeBackBrushDef(DiagramShapeBackBrushDef aDef)
		{
			Set(aDef);
		}
		public Color StartColor
		{
			get
			{
				return startColor;
			}
			set
			{
				startColor = value;
			}
		}

		public Color EndColor
		{
			get
			{
				return endColor;
			}
			set
			{
				endColor = value;
			}
		}

		public Color MiddleColor
		{
			get
			{
				return middleColor;
			}
			set
			{
				middleColor = value;
			}
		}

		public float Ratio
		{
			get
			{
				return ratio;
			}
			set
			{
				ratio = value;
			}
		}
		public string CssClass
		{
			get
			{
				return cssClass;
			}
			set
			{
				cssClass = value;
			}
		}
		public void Reset()
		{
			startColor = Color.White;
			endColor = Color.DarkGray;
			middleColor = Color.Silver;
			ratio = 0.33f;
			cssClass = "";
		}

		public void Set(DiagramShapeBackBrushDef aDef)
		{
			// aDef must be non-null; all five settings are copied.
			startColor = aDef.StartColor;
			endColor = aDef.EndColor;
			middleColor = aDef.MiddleColor;
			ratio = aDef.Ratio;
			cssClass = aDef.cssClass;
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement("DiagramShapeBackBrushDef");
			writer.WriteAttributeString("StartColor", ColorTranslator.ToHtml(startColor));
			writer.WriteAttributeString("EndColor", ColorTranslator.ToHtml(endColor));
			writer.WriteAttributeString("MiddleColor", ColorTranslator.ToHtml(middleColor));
			// The ratio is written in XmlConvert's culture-invariant form, matching ReadXml's
			// XmlConvert.ToSingle.
			writer.WriteAttributeString("Ratio", XmlConvert.ToString(ratio));
			writer.WriteAttributeString("CssClass", cssClass);
			writer.WriteEndElement();
		}

		public object Clone()
		{
			return new DiagramShapeBackBrushDef(this);
		}

		public void ReadXml(XmlReader reader)
		{
			// Reset first, so an attribute that is missing or fails to parse yields the default
			// rather than a value left from an earlier read.
			Reset();
			string attribute = reader.GetAttribute("StartColor");
			if (attribute != null)
			{
				try
				{
					startColor = ColorTranslator.FromHtml(attribute);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
				}
			}
			attribute = reader.GetAttribute("EndColor");
			if (attribute != null)
			{
				try
				{
					endColor = ColorTranslator.FromHtml(attribute);
				}
				catch (Exception e2)
				{
					LogHelper.WriteDebug(LogSubjects.System, e2.Message, e2);
				}
			}
			attribute = reader.GetAttribute("MiddleColor");
			if (attribute != null)
			{
				try
				{
					middleColor = ColorTranslator.FromHtml(attribute);
				}
				catch (Exception e3)
				{
					LogHelper.WriteDebug(LogSubjects.System, e3.Message, e3);
				}
			}
			attribute = reader.GetAttribute("Ratio");
			if (attribute != null)
			{
				try
				{
					ratio = XmlConvert.ToSingle(attribute);
				}
				catch (Exception e4)
				{
					LogHelper.WriteDebug(LogSubjects.System, e4.Message, e4);
				}
			}
			attribute = reader.GetAttribute("CssClass");
			if (attribute != null)
			{
				cssClass = attribute;
			}
		}

		public override string ToString()
		{
			// Lists start, middle and end colours, then the ratio; the CSS class is not included.
			return ("" + ColorTranslator.ToHtml(startColor) + ", " + ColorTranslator.ToHtml(middleColor)) + ", " + ColorTranslator.ToHtml(endColor) + ", " + XmlConvert.ToString(ratio);
		}

		public void PutIntoBuffer(AlfaBuffer buffer)
		{
			int version = 500;
			buffer.Put(version);
			string html = ColorTranslator.ToHtml(startColor);
			buffer.Put(html);
			html = ColorTranslator.ToHtml(middleColor);
			buffer.Put(html);
			html = ColorTranslator.ToHtml(endColor);
			buffer.Put(html);
			// The ratio is widened to double here and narrowed back to float in GetFromBuffer.
			buffer.Put((double)ratio);
			buffer.Put(cssClass);
		}

		public void GetFromBuffer(AlfaBuffer buffer)
		{
			// The version is read and discarded; the values then follow the order PutIntoBuffer
			// wrote, which puts middle before end, unlike the XML attributes.
			buffer.GetInt();
			string html = buffer.GetString();
			// There is no Reset here, so a colour string that fails to parse keeps the value the
			// field already held.
			try
			{
				startColor = ColorTranslator.FromHtml(html);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
			}
			html = buffer.GetString();
			try
			{
				middleColor = ColorTranslator.FromHtml(html);
			}
			catch (Exception e2)
			{
				LogHelper.WriteDebug(LogSubjects.System, e2.Message, e2);
			}
			html = buffer.GetString();
			try
			{
				endColor = ColorTranslator.FromHtml(html);
			}
			catch (Exception e3)
			{
				LogHelper.WriteDebug(LogSubjects.System, e3.Message, e3);
			}
			ratio = (float)buffer.GetDouble();
			cssClass = buffer.GetString();
		}
	}
}
