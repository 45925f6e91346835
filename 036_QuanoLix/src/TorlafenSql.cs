/*
 * Describes a named SQL statement with a type, an active flag and optional colors, and reads and
 * writes it as XML. ReadXml accepts the statement text from a Query attribute, a direct text node
 * or a SqlText child. WriteXml always puts the text in a SqlText CDATA block.
 * AlfaSqlStatementArray finds statements by exact name or type and builds names the list does not
 * yet use.
 */
using System;
using System.Xml;
using System.Collections;
using System.Drawing;

namespace QuanoLix
{
	public class AlfaSqlStatement : IAlfaXmlSerializable
	{
		public const string XMLTAG="SqlCommand";
		public const string SQLTEXT_XMLTAG="SqlText";

		protected string name="";
		protected string comments="";
		protected string text="";
		protected string type="";
		protected bool bActive=true;
		protected Color fgColor=Color.Empty;
		protected Color bgColor=Color.Empty;

		#region Конструкторы
		public AlfaSqlStatement()
		{
		}
		#endregion

		public string XmlElementTag 
		{
			get
			{
				return XMLTAG;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name=value;
			}
		}

		public string Comments
		{
			get
			{
				return comments;
			}
			set
			{
				comments=value;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text=value;
			}
		}

		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				type=value;
			}
		}

		public bool IsActive
		{
			get
			{
				return bActive;
			}
			set
			{
				bActive=value;
			}
		}

		public Color ForeColor
		{
			get
			{
				return fgColor;
			}
			set
			{
				fgColor=value;
			}
		}

		public Color BackColor
		{
			get
			{
				return bgColor;
			}
			set
			{
				bgColor=value;
			}
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Hashes through ToString, that is, by the name.
		/// </summary>
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		/// <summary>
		/// Only text is cleared before reading; name, comments, type, the flag and the colors keep
		/// their values when their attribute is absent. Later sources win: with Query="a" and a
		/// child SqlText of "b", text ends as "b".
		/// </summary>
		public virtual void ReadXml(XmlReader reader)
		{
			text="";
			//Атрибуты
			for (int i=0;i<reader.AttributeCount;++i)
			{
				reader.MoveToAttribute(i);
				if (reader.Name=="Name")
					name=reader.Value;
				else if (reader.Name=="Comments")
					comments=reader.Value;
				else if (reader.Name=="Type")
					type=reader.Value;
				else if (reader.Name=="Query")
					text=reader.Value;
				else if (reader.Name=="IsActive")
				{
					try
					{
						// Lower-casing lets a value such as "True" parse. A value that still fails
						// is logged and leaves bActive unchanged.
						bActive=XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					}
					catch(Exception exc)
					{
						LogHelper.WriteDebug(LogSubjects.System,exc.Message,exc);
					}
				}
				else if (reader.Name.Equals("ForeColor"))
				{
					try
					{
						// An unparseable color is logged, and the previous color is kept.
						fgColor=ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception exc)
					{
						LogHelper.WriteDebug(LogSubjects.System,exc.Message,exc);
					}
				}
				else if (reader.Name.Equals("BackColor"))
				{
					try
					{
						bgColor=ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception exc)
					{
						LogHelper.WriteDebug(LogSubjects.System,exc.Message,exc);
					}
				}
			} // for
			
			//Вложенные теги
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return;
			}
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Text:
						text=reader.Value;
						break;
					case XmlNodeType.Element:
						if (reader.Name.Equals(SQLTEXT_XMLTAG))
							ReadSqlText(reader);
						break;
					case XmlNodeType.EndElement:
						return;
				}
			} // while
		}

		/// <summary>
		/// Colors are written only when set. Text is written only as a SqlText CDATA child, never
		/// as a Query attribute, so empty text writes no child and reads back as empty.
		/// </summary>
		public virtual void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("Name",name);
			writer.WriteAttributeString("Comments",comments);
			writer.WriteAttributeString("Type",type);
			writer.WriteAttributeString("IsActive",XmlConvert.ToString(bActive));
			if (bgColor!=Color.Empty)
				writer.WriteAttributeString("BackColor",ColorTranslator.ToHtml(bgColor));
			if (fgColor!=Color.Empty)
				writer.WriteAttributeString("ForeColor",ColorTranslator.ToHtml(fgColor));
			if (!string.IsNullOrEmpty(text))
				WriteSqlText(writer);
			
			writer.WriteEndElement();
		}

		#region  Закрытые методы

		/// <summary>
		/// Считывает тело запроса
		/// </summary>		
		private void ReadSqlText(XmlReader reader)
		{
			// Called on the SqlText start tag. It returns at that element's end tag, so the
			// caller's loop goes on with the next sibling. A self-closing SqlText leaves text as
			// it was.
			if (reader.IsEmptyElement)
			{
				return;
			}
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.CDATA:
					case XmlNodeType.Text:
						text=reader.Value;
						break;
					case XmlNodeType.EndElement:
						return;
				}
			} // while
		}

		/// <summary>
		/// Записывает тело запроса
		/// </summary>		
		private void WriteSqlText(AlfaXmlWriter writer)
		{
			if (!string.IsNullOrEmpty(text))
			{
				writer.WriteStartElement(SQLTEXT_XMLTAG);
				writer.WriteCData(text);
				writer.WriteEndElement();
			}
		}
		#endregion
	}

	public class AlfaSqlStatementArray : System.Collections.Generic.List<AlfaSqlStatement>
	{
		public AlfaSqlStatementArray() : base(2)
		{}

		public AlfaSqlStatementArray(int aSize) : base(aSize)
		{}

		/// <summary>
		/// Matches the name exactly and case-sensitively, and returns null when nothing matches.
		/// </summary>
		public AlfaSqlStatement GetByName(string aName)
		{
			return Find(sqlS=>sqlS.Name.Equals(aName));
		}

		/// <summary>
		/// Returns a new list holding the same statement objects whose Type matches exactly. An
		/// unmatched type yields an empty list.
		/// </summary>
		public AlfaSqlStatementArray GetByType(string aType)
		{
			AlfaSqlStatementArray elements=new AlfaSqlStatementArray();
			for (int i=0;i<this.Count;++i)
			{
				if (this[i].Type.Equals(aType))
					elements.Add(this[i]);
			}
			return elements;
		}

		/// <summary>
		/// Returns the prefix if no statement uses it; otherwise returns the first free prefix_N,
		/// counting from 1. With "Query" and "Query_1" taken, "Query" yields "Query_2". The
		/// Hashtable matches names case-sensitively.
		/// </summary>
		public string GetUniqueName(string aPrefix)
		{
			Hashtable ht=new Hashtable();

			for (int i=0;i<this.Count;++i)
				ht[this[i].Name]=this[i];

			//Если имя свободно, тут же и возвращаем его.
			if (ht[aPrefix]==null)
				return aPrefix;

			int counter=1;
			while(true)
			{
				string str=aPrefix+"_"+counter.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if (ht[str]==null)
					return str;
				++counter;
			}
		}
		
	}
}
