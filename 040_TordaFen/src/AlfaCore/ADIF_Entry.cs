/*
 * Holds one entry's text-format settings (delimiter, text qualifier, encoding, date and number
 * formats, boolean words) and its collections of SQL commands, methods, attributes, relations and
 * indexes. It also turns those settings into .NET encoding and format objects. Subclasses supply
 * the XML tag and may override the empty read and write methods. The three Get methods build a new
 * object from the current field values on each call, so a property change shows up on the next
 * call.
 */
using System;
using System.Text;
using System.Xml;
using QuanoLix;
using System.Globalization;

namespace AlfaCore {
	/// <summary>
	/// File entry.
	/// </summary>
	public abstract class ADIF_Entry: ADIF_BaseObject, IAlfaXmlSerializable, ADIF_ICommandContainer, ADIF_IMethodContainer {

		#region defines
		/// <summary>
		/// Each subclass supplies the element name used for its XML form.
		/// </summary>
		public abstract string XmlElementTag {
			get;
		}
		/// <summary>
		/// Day, then month, then four-digit year, separated by slashes; GetDateFormat applies it.
		/// </summary>
		public const string DEFAULT_DATE_FORMAT = "dd/MM/yyyy";
		#endregion

		protected string delimiter = ",";
		protected string textQualifier = "\"";
		protected ADIF_Encoding encoding = ADIF_Encoding.UTF8;
		protected string comments = "";
		protected string dateFormat = DEFAULT_DATE_FORMAT;
		protected string numDecimalSeparator = ".";
		protected string numGroupSeparator = ",";
		protected int numDecimalDigits = 2;
		protected string booleanTrueValue = "true";
		protected string booleanFalseValue = "false";
		protected bool bActive = true;
		protected string className = "";
		protected string xmlDef = "";
		protected ADIF_Scheme scheme = null;
		protected ADIF_SqlCommandArray commands = new ADIF_SqlCommandArray();
		protected AlfaMethodArray methods = new AlfaMethodArray();
		protected ADIF_AttributeArray attributes = new ADIF_AttributeArray();
		public ADIF_RelationArray relations = new ADIF_RelationArray();
		protected ADIF_IndexArray indexes = new ADIF_IndexArray();
		protected bool bRunTimeActive = true;

		#region properties
		public string ClassName {
			set { className = value; }
			get { return className; }
		}
		public string XmlDef {
			set { xmlDef = value; }
			get { return xmlDef; }
		}
		public string Delimiter {
			set { delimiter = value; }
			get { return delimiter; }
		}
		public string TextQualifier {
			set { textQualifier = value; }
			get { return textQualifier; }
		}
		public ADIF_Encoding Encoding {
			set { encoding = value; }
			get { return encoding; }
		}
		public string DateFormat {
			set { dateFormat = value; }
			get { return dateFormat; }
		}
		public string BooleanTrueValue {
			set { booleanTrueValue = value; }
			get { return booleanTrueValue; }
		}
		public string BooleanFalseValue {
			set { booleanFalseValue = value; }
			get { return booleanFalseValue; }
		}
		public string NumberDecimalSeparator {
			set { numDecimalSeparator = value; }
			get { return numDecimalSeparator; }
		}
		public string NumberGroupSeparator {
			set { numGroupSeparator = value; }
			get { return numGroupSeparator; }
		}
		public int NumberDecimalDigits {
			set { numDecimalDigits = value; }
			get { return numDecimalDigits; }
		}
		public string Comments {
			get { return comments; }
			set { comments = value; }
		}
		public AlfaMethodArray Methods {
			get { return methods; }
		}
		public ADIF_AttributeArray Attributes {
			get { return attributes; }
		}
		public ADIF_RelationArray Relations {
			get { return relations; }
		}
		public ADIF_IndexArray Indexes {
			get { return indexes; }
		}
		public ADIF_SqlCommandArray SqlCommands {
			get { return commands; }
		}
		public ADIF_Scheme Scheme {
			set { scheme = value; }
			get { return scheme; }
		}
		public bool IsActive {
			get { return bActive; }
			set { bActive = value; }
		}
		public bool IsRuntimeActive {
			get { return bRunTimeActive; }
			set { bRunTimeActive = value; }
		}
		#endregion

		/// <summary>
		/// Adds an SQL command.
		/// </summary>
		/// <param name="aCmd"> The command.</param>
		public void AddCommand(ADIF_SqlCommand aCmd) {
			// The back-reference is set before the command is stored; a null aCmd throws here,
			// before anything is added.
			aCmd.Owner = this;
			commands.Add(aCmd);
		}
		
		public override string ToString() {
			// Uses the name field declared in the base class.
			return name;
		}

		#region serialization
		/// <summary>
		/// Both bodies are empty, so an entry reads and writes nothing unless a subclass overrides
		/// them.
		/// </summary>
		public virtual void ReadXml(XmlReader reader) {
		}

		public virtual void WriteXml(AlfaXmlWriter writer) {
		}
		#endregion

		public System.Text.Encoding GetRealEncoding() {
			switch( encoding ) {
				case ADIF_Encoding.ASCII: {
						return System.Text.Encoding.ASCII;
					}
				case ADIF_Encoding.Unicode: {
						return System.Text.Encoding.Unicode;
					}
				case ADIF_Encoding.UTF32: {
						return System.Text.Encoding.UTF32;
					}
				// UTF7 shares the UTF8 case, so it yields UTF8 as well.
				case ADIF_Encoding.UTF7:
				case ADIF_Encoding.UTF8: {
						return System.Text.Encoding.UTF8;
					}
				// Any other enum value also falls back to UTF8.
				default: {
						return System.Text.Encoding.UTF8;
					}
			}
		}
		public NumberFormatInfo GetNumberFormat() {
			// A new NumberFormatInfo starts with invariant settings, so an empty separator keeps
			// "." or "," as the default. For example, with "," as decimal, "." as group and 2
			// digits, 1234.5 formatted with "N" gives "1.234,50".
			NumberFormatInfo info = new NumberFormatInfo();
			info.NumberDecimalDigits = this.NumberDecimalDigits;
			if(!String.IsNullOrEmpty(this.NumberDecimalSeparator)) {
				info.NumberDecimalSeparator = this.NumberDecimalSeparator;
			}
			if(!String.IsNullOrEmpty(this.NumberGroupSeparator)) {
				info.NumberGroupSeparator = this.NumberGroupSeparator;
			}
			return info;
		}
		public DateTimeFormatInfo GetDateFormat() {
			DateTimeFormatInfo info = new DateTimeFormatInfo();
			// Only the empty string keeps the invariant patterns; a null DateFormat passes this
			// test and the setter below throws.
			if(this.DateFormat != "") {
				info.ShortDatePattern = this.DateFormat;
				// The short and full patterns get the same string, so "d" and "F" give the same
				// text; with the default, "F" prints no time part.
				info.FullDateTimePattern = this.DateFormat;
			}
			return info;
		}
	}
}
