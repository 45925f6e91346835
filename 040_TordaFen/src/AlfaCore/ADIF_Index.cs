/*
 * Holds configuration items that are read from and written to XML: indexes defined by a column
 * list, SQL commands that nest into trees, relations between columns of two classes, indicators
 * and roles. Each item also has a typed array that adds lookup and unique-name helpers. Every item
 * reads its attributes in ReadXml, then either skips or parses the element body, and WriteXml
 * emits the matching element. For a SQL command, its Owner or, failing that, its Parent chain
 * decides which extra XML attributes are written and whether sub-commands are allowed. Commands,
 * relations, indicators and roles take their hash code from ToString, so the hash follows their
 * display text.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class ADIF_Index : IAlfaXmlSerializable
	{
		#region Privates
		/// <summary>
		/// Public field that ADIF_IndexArray.GetUniqueName reads directly as its lookup key.
		/// </summary>
		public	string					columns = "";
		#endregion

		public	const	string			XMLTAG					= "Index";
		public	string					XmlElementTag			{ get { return XMLTAG;			}}

		#region Construction

		public ADIF_Index()
		{
		}

		#endregion

		#region Public properties

		public	string					Columns					{ get { return columns;				} set { columns = value;			}}

		#endregion

		#region IAlfaXmlSerializable Members

		/// <summary>
		/// Reads only the Columns attribute and ignores the others. It then returns the reader to
		/// the element and, unless the element is empty, reads forward to the first end element,
		/// discarding any body, so the caller resumes after this index.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i=0; i< reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Columns")
				{
					// Uppercased with the invariant culture, so 'id, name' is stored as 'ID, NAME'
					// in any locale.
					columns	= reader.Value.ToUpperInvariant();
				}
			}
			// After the attribute loop the reader sits on an attribute, where IsEmptyElement is
			// false. Moving back to the element makes the empty check below reliable.
			reader.MoveToElement();
		
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		/// <summary>
		/// Writes the column list as the only attribute of an Index element with no body, which is
		/// the form ReadXml reads back.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("Columns", columns);
			writer.WriteEndElement();
		}

		#endregion
		/// <summary>
		/// An empty column list is shown as the string Tr.Translate returns for 'Undefined index'.
		/// </summary>
		public override string ToString()
		{
			string res = Columns;
			if (res == "")
				res = Tr.Translate("Undefined index");
			return res;
		}
	}

	public class ADIF_IndexArray : AlfaObjectArray
	{
		public ADIF_IndexArray() : base(2) {}
		public ADIF_IndexArray(int aSize) : base(aSize) {}

		public	new ADIF_Index this[int index]
		{
			get { return (ADIF_Index)base[index]; }
			set { base[index] = value; }
		}
		#region Public methods

		/// <summary>
		/// Returns aPrefix if no index has that column list; otherwise it returns the first
		/// aPrefix_N not taken, counting N up from 1. Example: with columns 'A' and 'A_1' present,
		/// aPrefix 'A' yields 'A_2'. Hashtable string keys compare case-sensitively here.
		/// </summary>
		public string GetUniqueName(string aPrefix)
		{		
			// Only the presence of a key matters; a duplicate column list simply overwrites its
			// entry.
			var oHashList	= new System.Collections.Hashtable();

			for (int iIndex=0; iIndex<Count; iIndex++)
				oHashList[this[iIndex].columns]	= this[iIndex];

			if (oHashList[aPrefix]==null)
				return aPrefix;

			var iMaxNr	= 1;
			while (true)
			{
				string s = aPrefix + "_"+iMaxNr.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if (oHashList[s]==null)
					return s;
				iMaxNr++;
			}
		}

		#endregion	
	}

	#region ADIF_SqlCommand

	/// <summary>
	/// One SQL statement or procedure call in a tree of commands. Sub-commands live in SqlCommands
	/// and point back through Parent, while a top-level command points to its container through
	/// Owner.
	/// </summary>
	public class ADIF_SqlCommand : IAlfaXmlSerializable, ADIF_IBase
	{
		#region Privates
		public const string			XMLTAG					= "SqlCommand";
		public const string			SQLTEXT_XMLTAG			= "SqlText";

		protected ADIF_SqlCommandRes   resultType;
		protected ADIF_ICommandContainer	owner;
		protected ADIF_SqlCommand		parent;
		protected bool				bIgnoreErrors;
		/// <summary>
		/// Compared by equality in the three-argument GetByType.
		/// </summary>
		protected ADIF_SqlCommandObject	applyTo;
		protected bool				bWriteEmptyXmlAttributes;
		protected bool				bWriteEmptyXmlElements;
		protected bool				bEscapeParameters;
		protected string			name					= "";
		protected	string			comments				= "";
		protected	string			text					= "";
		/// <summary>
		/// Treated as a set of flags: the GetByType overloads test it with a bitwise AND against a
		/// mask.
		/// </summary>
		protected ADIF_SqlCommandType   commandType			= ADIF_SqlCommandType.DMLStatement;
		/// <summary>
		/// Free-form category. CreateSubCommand copies it into each child, and GetByType filters on
		/// it by exact string match.
		/// </summary>
		protected string			type					= "";
		protected string			message					= "";
		protected ADIF_SqlCommandArray commands				= new ADIF_SqlCommandArray();
		/// <summary>
		/// This field and the next are written to XML only when CommandType is StoredProcedure.
		/// </summary>
		protected string			spParamName				= "";
		protected string			spParamValue			= "";
		/// <summary>
		/// This field and the next four are written to XML only when the command sits under an XML
		/// export entry.
		/// </summary>
		protected string			xmlTagName				= "";
		protected string			paramName				= "";
		protected string			seqXmlTagName			= "";
		/// <summary>
		/// Defaults to true and is serialized as the IsActive attribute.
		/// </summary>
		protected bool				bActive					= true;

		#endregion

		#region IAlfaXmlSerializable Members
		public string XmlElementTag							{ get { return XMLTAG;			}}
		#endregion

		#region Construction

		public ADIF_SqlCommand()
		{
		}

		#endregion

		#region Public properties

		public string Name									{ get { return name;				} set { name = value;					}}
		public	string Comments								{ get { return comments;			} set { comments = value;				}}
		public	string XmlTagName							{ get { return xmlTagName;			} set { xmlTagName = value;				}}
		public	string ParamName							{ get { return paramName;			} set { paramName = value;				}}
		public	string SequenceXmlTagName					{ get { return seqXmlTagName;		} set { seqXmlTagName = value;			}}
		public	bool WriteEmptyXmlAttributes				{ get { return bWriteEmptyXmlAttributes;} set { bWriteEmptyXmlAttributes = value;}}
		public	bool WriteEmptyXmlElements					{ get { return bWriteEmptyXmlElements;} set { bWriteEmptyXmlElements = value;}}
		public	bool EscapeParameters						{ get { return bEscapeParameters;	} set { bEscapeParameters = value;		}}

		public	string Text									{ get { return text;				} set { text = value;					}}
		public	string Type									{ get { return type;				} set { type = value;					}}
		public	ADIF_SqlCommandType CommandType				{ get { return commandType;			} set { commandType = value;			}}
		public	string Message								{ get { return message;				} set { message = value;				}}
		public	ADIF_SqlCommandRes ResultType				{ get { return resultType;			} set { resultType = value;				}}
		public	ADIF_SqlCommandArray SqlCommands			{ get { return commands;			} set { commands = value;				}}	
		public	ADIF_SqlCommand	Parent						{ get { return parent;				} set { parent = value;					}}
		public	ADIF_ICommandContainer Owner					{ get { return owner;			 		} set { owner = value;	 				}}
		public	string SpParamName							{ get { return spParamName;			} set { spParamName = value;			}}
		public	string SpParamValue							{ get { return spParamValue;		} set { spParamValue = value;			}}
		public	bool IgnoreErrors							{ get { return bIgnoreErrors;		} set { bIgnoreErrors = value;			}}
		public	ADIF_SqlCommandObject ApplyTo				{ get { return applyTo;				} set { applyTo = value;				}}
		public	bool IsActive								{ get { return bActive;				} set { bActive = value;				}}

		#endregion

		#region Public methods
		public override string ToString()
		{
			return GetNodeText();
		}

		/// <summary>
		/// Builds display text: the Name if set, otherwise the start of the SQL cut after its third
		/// word, or after its second word for UPDATE, with '...' added when text was cut off.
		/// Example: 'SELECT a FROM t' has spaces at 6, 8 and 13, so iPos is 13 and the result is
		/// 'SELECT a FROM...'. For 'UPDATE t SET x=1' the cut is at 8, giving 'UPDATE t...'.
		/// </summary>
		public	string GetNodeText()	
		{
			if (name != "")
				return name;

			// Cut position used when the text has no space at all, and the minimum cut when it has
			// exactly one space.
			int MAX_SQL_LEN	= 20;
			string s		= this.Text;
			int iPos		= MAX_SQL_LEN;
			int i			= s.IndexOf(' ');
			if (i != -1)
			{
				string s1	= s.Substring(0, i).ToUpperInvariant();
				int j		= s.IndexOf(' ', i + 1);
				if (j != -1)
				{
					iPos	= j;
					if (s1 != "UPDATE")
					{
						int k	= s.IndexOf(' ', j + 1);
						if (k != -1)
							iPos	= k;
					}
				}
				else
				{
					// With a single space the cut is at least 20 characters. Example: 'DELETE X'
					// gives max(6, 20) = 20, which is clamped to 8 below, so the whole text is
					// shown without '...'.
					iPos	= Math.Max(i, MAX_SQL_LEN);
				}
			}
				
			// Clamp so Substring stays in range when the text is shorter than the chosen cut.
			if (iPos > s.Length)
				iPos = s.Length;
			string t	= s.Substring(0, iPos);
			if ((t != "") && (s.Length > iPos))
				t	+= "...";
			// t can be empty only when the SQL itself is empty, since every other path cuts at
			// position 1 or later. That case shows the string Tr.Translate returns for 'Empty
			// SQL'.
			if (t == "")
				t	= Tr.Translate("Empty SQL");
			return t;
		}

		/// <summary>
		/// The hash follows GetNodeText, so it changes whenever Name or Text change.
		/// </summary>
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}
		
		/// <summary>
		/// Walks up the Parent links and returns the first Owner that is an ADIF_Entry, or null if
		/// the chain ends without one. Commands made by CreateSubCommand have no Owner, so they
		/// resolve through the command above them.
		/// </summary>
		public ADIF_Entry GetParentEntry()
		{
			ADIF_SqlCommand o	= this;
			while (o != null)
			{
				if ((o.Owner is ADIF_Entry) && (o.Owner != null))
					return (ADIF_Entry)o.Owner;
				o		= o.parent;
			}
			return null;
		}
		#endregion Public methods
		/// <summary>
		/// True only when the nearest command up the chain that has an Owner is owned by an
		/// ADIF_ExportEntry whose ExportType is XML. A command without an Owner defers to its
		/// parent, and a root with neither gets false.
		/// </summary>
		public	bool CanHaveSubCommands
		{
			get
			{
				if (owner is not null)
				{
					if (owner is not ADIF_ExportEntry)
						return false;
					else if (((ADIF_ExportEntry)owner).ExportType == ADIF_ExportType.XML)
						return true;
					else
						return false;
				}
				else if (parent is not null)
				{
					return ((ADIF_SqlCommand)parent).CanHaveSubCommands;
				}
				else
				{
					return false;
				}
			}
		}
		#region IAlfaXmlSerializable Members

		/// <summary>
		/// Clears text and sub-commands first, so reading into a reused object does not add to old
		/// content. It then reads the attributes by name and parses the body. CDATA directly under
		/// the element, or inside a SqlText child, becomes the text. Each nested SqlCommand element
		/// becomes a sub-command that is read recursively.
		/// </summary>
		public virtual void ReadXml(XmlReader reader)
		{
			text				= "";
			commands.Clear();
			for (int i=0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					name				= reader.Value;
				}
				else if (reader.Name == "Comments")
				{
					comments			= reader.Value;
				}
				else if (reader.Name == "CommandType")
				{
					try
					{
						// Parsed case-insensitively. An unknown value is logged and the previous
						// CommandType is kept.
						commandType	= (ADIF_SqlCommandType)Enum.Parse(typeof(ADIF_SqlCommandType), reader.Value, true);
					}
					catch (Exception e1)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, e1.Message, e1);
					}
				}
				else if (reader.Name == "XmlTagName")
				{
					xmlTagName			= reader.Value;
				}
				else if (reader.Name == "ParamName")
				{
					paramName			= reader.Value;
				}
				else if (reader.Name == "SequenceXmlTagName")
				{
					seqXmlTagName		= reader.Value;
				}
				else if (reader.Name == "WriteEmptyXmlAttributes")
				{
					// This and WriteEmptyXmlElements are parsed without lowercasing or a catch, so
					// a value XmlConvert.ToBoolean rejects, such as 'True', propagates out of
					// ReadXml.
					bWriteEmptyXmlAttributes = XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "WriteEmptyXmlElements")
				{
					bWriteEmptyXmlElements = XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "Type")
				{
					type				= reader.Value;
				}
				else if (reader.Name == "Message")
				{
					message				= reader.Value;
				}
				else if (reader.Name == "ResultType")
				{
					try
					{
						// An unrecognised value sets Undefined instead of keeping the old
						// ResultType.
						if (!Enum.TryParse(reader.Value, true, out resultType))
							{ resultType	= ADIF_SqlCommandRes.Undefined; }
					}
					catch (Exception e1)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, e1.Message, e1);
					}
				}
				else if (reader.Name == "ApplyTo")
				{
					try
					{
						// An unknown value is logged and the previous ApplyTo is kept.
						applyTo	= (ADIF_SqlCommandObject)Enum.Parse(typeof(ADIF_SqlCommandObject), reader.Value, true);
					}
					catch (Exception e1)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, e1.Message, e1);
					}
				}
				else if (reader.Name == "SP_ParamName")
				{
					spParamName			= reader.Value;
				}
				else if (reader.Name == "SP_ParamValue")
				{
					spParamValue		= reader.Value;
				}
				else if (reader.Name == "IgnoreErrors")
				{
					bIgnoreErrors		= XmlConvert.ToBoolean(reader.Value);
				}
				else if (reader.Name == "Query")
				{
					// The Query attribute is another source for the text. A CDATA node or SqlText
					// element later in the body overrides it.
					text				= reader.Value;
				}
				else if (reader.Name == "IsActive")
				{
					try
					{
						// Lowercased first so 'True' or 'FALSE' also parse. Other values are
						// logged and the previous flag is kept.
						bActive			= XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					}
					catch (Exception e1)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, e1.Message, e1);
					}
				}
			}
			reader.MoveToElement();
		
			if (reader.IsEmptyElement)
				return;
			// Each nested read consumes its own end tag, so the first EndElement seen in this loop
			// closes this command.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.CDATA:
						text	= reader.Value;
						break;
					case XmlNodeType.Element:
						if (reader.Name.Equals(SQLTEXT_XMLTAG))
						{
							ReadSqlText(reader);
						}
						else if (reader.Name.Equals(XMLTAG))
						{
							ADIF_SqlCommand oCmd;
							oCmd	= this.CreateSubCommand();
							// The child returns at its own end tag, which leaves this loop ready
							// to continue with the next sibling.
							oCmd.ReadXml(reader);
						}
						break;
						
					case XmlNodeType.EndElement :
						return;
				}
			}
		}
		
		/// <summary>
		/// Writes the attributes that are always present, then the procedure parameters only for
		/// StoredProcedure. Next come the XML export attributes, only when GetParentEntry finds an
		/// ADIF_ExportEntry of XML type. Last are the SQL as a CDATA SqlText element and each
		/// sub-command, written recursively.
		/// </summary>
		public virtual void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("Name", name);
			writer.WriteAttributeString("Comments", comments);
			writer.WriteAttributeString("CommandType", Enum.GetName(typeof(ADIF_SqlCommandType), commandType));
			writer.WriteAttributeString("ApplyTo", Enum.GetName(typeof(ADIF_SqlCommandObject), applyTo));
			writer.WriteAttributeString("Type", type);
			writer.WriteAttributeString("Message", message);
			writer.WriteAttributeString("ResultType", Enum.GetName(typeof(ADIF_SqlCommandRes), resultType));
			writer.WriteAttributeString("IgnoreErrors", XmlConvert.ToString(bIgnoreErrors));
			writer.WriteAttributeString("IsActive", XmlConvert.ToString(bActive));
			if (commandType == ADIF_SqlCommandType.StoredProcedure)
			{
				writer.WriteAttributeString("SP_ParamName", spParamName);
				writer.WriteAttributeString("SP_ParamValue", spParamValue);
			}
			// Depends on Owner and Parent being set: a command with no XML export entry above it
			// writes none of the five export attributes.
			ADIF_Entry oEntry	= this.GetParentEntry();
			if ((oEntry != null) &&(oEntry is ADIF_ExportEntry) && ((ADIF_ExportEntry)oEntry).ExportType == ADIF_ExportType.XML)
			{
				writer.WriteAttributeString("ParamName", paramName);
				writer.WriteAttributeString("XmlTagName", xmlTagName);
				writer.WriteAttributeString("SequenceXmlTagName", seqXmlTagName);
				writer.WriteAttributeString("WriteEmptyXmlAttributes", XmlConvert.ToString(bWriteEmptyXmlAttributes));
				writer.WriteAttributeString("WriteEmptyXmlElements", XmlConvert.ToString(bWriteEmptyXmlElements));
			}
			// Empty text writes no SqlText element, so reading the result back leaves text empty
			// after its reset.
			if (text != null && text != string.Empty)
			{
				this.WriteSqlText(writer);
			}
			for (int i = 0; i < commands.Count; i++)
			{
				commands[i].WriteXml(writer);
			}
			writer.WriteEndElement();
		}
		/// <summary>
		/// Reads inside a SqlText element up to its end tag, taking any CDATA node as the text; if
		/// there are several, the last one wins.
		/// </summary>
		private void ReadSqlText(XmlReader reader)
		{
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.CDATA:
						text	= reader.Value;
						break;
						
					case XmlNodeType.EndElement :
						return;
				}
			}	
		}
		private void WriteSqlText(AlfaXmlWriter writer)
		{
			if (text != string.Empty && text != null)
			{
				writer.WriteStartElement(SQLTEXT_XMLTAG);
				writer.WriteCData(text);
				writer.WriteEndElement();
				
			}
		}

		#endregion

		#region Public methods
		/// <summary>
		/// The child inherits Type and gets this command as Parent but no Owner. Its
		/// CanHaveSubCommands and GetParentEntry answers therefore come from this command's chain.
		/// </summary>
		public ADIF_SqlCommand CreateSubCommand()
		{
			ADIF_SqlCommand		oCmd;
			oCmd			= new ADIF_SqlCommand();
			oCmd.parent		= this;
			oCmd.type		= this.type;
			commands.Add(oCmd);
			return oCmd;
		}
		
		/// <summary>
		/// Returns the section of Text meant for one driver. Sections are marked by '-- ' plus a
		/// driver enum name, matched case-insensitively. A section runs from its own marker to the
		/// nearest later marker of another driver, or to the end. Example: for '-- X q1 -- Y q2'
		/// and driver X, start is 0 and '-- Y' is found at 8, giving '-- X q1 ' with its marker
		/// included. Without a marker for the driver, the whole text is returned.
		/// </summary>
		public string GetDriverSpecificText(AlfaDbDriverType aDriverType)
		{
			string[]	driverNames;
			AlfaStrArray oDriverArray;
			string	driverName;
			string	otherDriverName;
			int start, end = -1;

			// Builds one marker per enum member, each with the same '-- ' prefix as driverName.
			driverNames		= Enum.GetNames(typeof(AlfaDbDriverType));
			oDriverArray	= new AlfaStrArray();
			for (var i = 0; i < driverNames.Length; i++)
			{
				var name	= "-- " + driverNames[i];
				oDriverArray.Add(name);
			}

			driverName			= "-- " + Enum.GetName(typeof(AlfaDbDriverType), aDriverType);
			// Only the first occurrence of the driver's marker counts.
			start				= text.IndexOf(driverName, 0, StringComparison.InvariantCultureIgnoreCase);
			if (start == -1)
				return text;
			
			// Every other driver is tried, and the nearest marker at or after start ends the
			// section.
			for (var i = 0; i < oDriverArray.Count; i++)
			{
				if (!oDriverArray[i].Equals(driverName, StringComparison.InvariantCultureIgnoreCase))
				{
					otherDriverName		= oDriverArray[i];
					var pos				= text.IndexOf(otherDriverName, start, StringComparison.InvariantCultureIgnoreCase);
					if (pos != -1 && (end == -1 || pos < end))
						end				= pos;
				}
			}
			if (end == -1)
				return text.Substring(start);
			return text.Substring(start, end - start);
		}
		#endregion Public methods			  

	}

	#endregion ADIF_SqlCommand

	#region ADIF_SqlCommandArray

	public class ADIF_SqlCommandArray : AlfaObjectArray
	{
		
		public ADIF_SqlCommandArray() : 
			base(2)
		{}
		
		public ADIF_SqlCommandArray(int aSize) : 
			base(aSize)
		{}

		public new ADIF_SqlCommand this[int index]
		{           
			get { return (ADIF_SqlCommand)base[index]; }
			set { base[index] = value; }
		}
		#region Public methods
		/// <summary>
		/// Returns the first command whose Name equals aName exactly (case-sensitive), or null if
		/// none does.
		/// </summary>
		public ADIF_SqlCommand GetByName(string aName)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].Name.Equals(aName))
					return this[i];
			return null;
		}
		/// <summary>
		/// Returns a new array holding the commands whose Type equals aType exactly; order is
		/// preserved.
		/// </summary>
		public ADIF_SqlCommandArray GetByType(string aType)
		{
			ADIF_SqlCommandArray sqlArray	= new ADIF_SqlCommandArray();
			for (int i = 0; i < Count; i++)
				if (this[i].Type.Equals(aType))
					sqlArray.Add(this[i]);
			return sqlArray;
		}
		/// <summary>
		/// A command matches when its CommandType shares any flag bit with aCmdType, so a mask of
		/// several types selects commands of any of them.
		/// </summary>
		public ADIF_SqlCommandArray GetByType(string aType, ADIF_SqlCommandType aCmdType)
		{
			ADIF_SqlCommandArray sqlArray	= new ADIF_SqlCommandArray();
			for (int i = 0; i < Count; i++)
				if (this[i].Type.Equals(aType) && ((this[i].CommandType &  aCmdType) != 0))
					    sqlArray.Add(this[i]);
			return sqlArray;
		}
		/// <summary>
		/// Additionally requires ApplyTo to equal aSourceType exactly.
		/// </summary>
		public	ADIF_SqlCommandArray GetByType(string aType, ADIF_SqlCommandType aCmdType, ADIF_SqlCommandObject aSourceType)
		{
			ADIF_SqlCommandArray sqlArray	= new ADIF_SqlCommandArray();
			for (int i = 0; i < Count; i++)
				if (this[i].Type.Equals(aType) && ((this[i].CommandType &  aCmdType) != 0) && aSourceType == this[i].ApplyTo)
				{
					sqlArray.Add(this[i]);
				}
			return sqlArray;

		}
		/// <summary>
		/// Removes every command of type aType, walking backwards so RemoveAt does not shift
		/// entries still to be checked. It then appends all of anArray without filtering, so that
		/// type's commands are replaced and the new ones placed at the end.
		/// </summary>
		public void SetByType(System.Collections.ArrayList anArray, string aType)
		{
			for (int i = this.Count-1; i >= 0 ; i--)
			{

				if (this[i].Type.Equals(aType))
				{
					this.RemoveAt(i);
				}
			}

			this.AddRange(anArray);
		}
		/// <summary>
		/// Uses the same search as ADIF_IndexArray.GetUniqueName, but keyed by command Name.
		/// </summary>
		public string GetUniqueName(string aPrefix)
		{		
			var oHashList	= new System.Collections.Hashtable();

			for (int iIndex=0; iIndex<Count; iIndex++)
				oHashList[this[iIndex].Name]	= this[iIndex];

			if (oHashList[aPrefix]==null)
				return aPrefix;

			var iMaxNr	= 1;
			while (true)
			{
				string s = aPrefix + "_"+iMaxNr.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if (oHashList[s]==null)
					return s;
				iMaxNr++;
			}
		}
		#endregion Public methods

	}
	#endregion ADIF_SqlCommandArray

	public class ADIF_Relation : IAlfaXmlSerializable, ADIF_IBase
	{
		#region Privates
		/// <summary>
		/// Public field, false by default, serialized as the ClearBeforeCreate attribute.
		/// </summary>
		public bool						bClearBeforeCreate = false;
		#endregion

		public	const	string			XMLTAG					= "Relation";
		public	string					XmlElementTag			{ get { return XMLTAG;			}}
		
		public	string						fromClass				= "";
		public	string						fromColumn				= "";
		public	string						toClass					= "";
		public	string						toColumn				= "";
		public	string						name					= "";
		#region Construction

		public ADIF_Relation()
		{
		}

		#endregion

		#region Public properties

		public	string					FromClass				{ get { return fromClass;			} set { fromClass = value;				}}
		public	string					FromColumn				{ get { return fromColumn;			} set { fromColumn = value;				}}
		public	string					ToClass					{ get { return toClass;				} set { toClass = value;				}}
		public	string					ToColumn				{ get { return toColumn;			} set {	toColumn = value;				}}
		public	string					Name					{ get { return name;				} set { name = value;					}}
		public	bool					ClearBeforeCreate		{ get { return bClearBeforeCreate;		} set { bClearBeforeCreate = value;		}}

		#endregion

		#region Public methods

		public override string ToString()
		{
			return GetNodeText();
		}

		/// <summary>
		/// Shows 'FromClass.FromColumn -&gt; ToClass.ToColumn', with 'Name -&gt; ' inserted in the
		/// middle when Name is set, e.g. 'Order.CUSTID -&gt; owner -&gt; Customer.ID'. When all
		/// five fields are empty it shows the string Tr.Translate returns for 'Undefined relation'.
		/// </summary>
		public	string GetNodeText()	
		{
			string oResult	= "";

			if (this.FromClass		== "" && 
				this.FromColumn		== "" && 
				this.Name			 == "" && 
				this.ToClass		== "" && 
				this.ToColumn		== "")
				oResult = Tr.Translate("Undefined relation");
			else
			{
				oResult				   += this.FromClass + "." + this.FromColumn;
				oResult				   += " -> ";
				if (this.Name != "")
				{
					oResult			   += this.Name;
					oResult			   += " -> ";
				}
				oResult				   += this.ToClass + "." + this.ToColumn;
			}
			return oResult;
		}
				
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		#endregion

		#region IAlfaXmlSerializable Members

		/// <summary>
		/// Uppercases the column names with the invariant culture and keeps the class names and
		/// Name as given. The body is skipped up to the first end element.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i=0; i< reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "FromClass")
				{
					fromClass		= reader.Value;
				}
				else if (reader.Name == "FromColumn")
				{
					fromColumn		= reader.Value.ToUpperInvariant();
				}
				else if (reader.Name == "ToClass")
				{
					toClass			= reader.Value;
				}
				else if (reader.Name == "ToColumn")
				{
					toColumn		= reader.Value.ToUpperInvariant();
				}
				else if (reader.Name == "Name")
				{
					name			= reader.Value;
				}
				else if (reader.Name == "ClearBeforeCreate")
				{
					try
					{
						// Lowercased so any casing of true or false parses. Bad values are logged
						// and the previous flag is kept.
						bClearBeforeCreate	= XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					}
					catch (Exception e1)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, e1.Message, e1);
					}
				}

			}
			reader.MoveToElement();
		
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		/// <summary>
		/// Writes all six attributes every time, empty ones included, with no body.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("FromClass", fromClass);
			writer.WriteAttributeString("FromColumn", fromColumn);
			writer.WriteAttributeString("ToClass", toClass);
			writer.WriteAttributeString("ToColumn", toColumn);
			writer.WriteAttributeString("Name", name);
			writer.WriteAttributeString("ClearBeforeCreate", XmlConvert.ToString(bClearBeforeCreate));
			writer.WriteEndElement();
		}
		#endregion
	}

	public class ADIF_RelationArray : AlfaObjectArray
	{
		public ADIF_RelationArray() : base(2) {}
		public ADIF_RelationArray(int aSize) : base(aSize) {}

		public	new ADIF_Relation this[int index]
		{
			get { return (ADIF_Relation)base[index];	}
			set { base[index] = value;					}
		}
		#region Public methods
		/// <summary>
		/// Same unique-name search, keyed by relation Name; e.g. existing names 'R' and 'R_1' make
		/// 'R' yield 'R_2'.
		/// </summary>
		public string GetUniqueName(string aPrefix)
		{		
			var oHashList	= new System.Collections.Hashtable();

			for (int iIndex=0; iIndex<Count; iIndex++)
				oHashList[this[iIndex].Name]	= this[iIndex];

			if (oHashList[aPrefix]==null)
				return aPrefix;

			var iMaxNr	= 1;
			while (true)
			{
				string s = aPrefix + "_"+iMaxNr.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if (oHashList[s]==null)
					return s;
				iMaxNr++;
			}
		}

		#endregion	
	}

	public class ADIF_Indicator : IAlfaXmlSerializable, ADIF_IBase
	{
		public	const	string	XMLTAG					= "Indicator";
		public	string			XmlElementTag			{ get { return XMLTAG;			}}

		#region Privates

		/// <summary>
		/// Default class name kept until a ClassName attribute or the setter replaces it.
		/// </summary>
		private string className = "Indicator";
		private string dbColumn = "";
		private string indType = "";
		private string evalType = "";
		#endregion

		#region Construction

		public ADIF_Indicator()
		{
		}

		#endregion

		#region Public properties

		public	string ClassName		{ get { return className;	} set { className = value;					}}
		public	string DBColumn			{ get { return dbColumn;	} set { dbColumn = value;					}}
				/// <summary>
				/// Combined view of the two parts. The getter joins them as 'evalType|indType', or
				/// returns indType alone when evalType is blank or whitespace. The setter splits on
				/// '|' only when that yields exactly two parts, e.g. 'E|I' sets evalType 'E' and
				/// indType 'I'. Any other value goes whole into indType and leaves evalType
				/// unchanged.
				/// </summary>
				public string Name
		{
		  get
		  {
			if (string.IsNullOrWhiteSpace(evalType))
			  return indType;
			else
			  return evalType + "|" + indType;
		  }
		  set
		  {
			if (value.Contains("|"))
			{
			  AlfaStrArray oNameArray = new AlfaStrArray(value, '|');
			  if (oNameArray.Count == 2)
			  {
				evalType = oNameArray[0];
				indType = oNameArray[1];
				return;
			  }
			}
			indType = value;
		  }
		}

		public string EvaluationType {    get { return evalType;  }   set { evalType = value;  } }
		public string IndicatorType      { get { return indType;     }   set { indType = value;      } }
		#endregion

		#region Public methods

		/// <summary>
		/// With an evaluation type this shows 'DBColumn-&gt;Eval.Ind'. When evalType is null or
		/// empty it shows 'DBColumn-&gt;' plus Name, which is then just the indicator type.
		/// </summary>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(EvaluationType))
				return DBColumn + "->" + Name;
			return DBColumn + "->" + this.EvaluationType + "." + IndicatorType;
		}
		
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		#endregion

		#region IAlfaXmlSerializable Members

		/// <summary>
		/// Attributes are applied in document order, so an EvaluationType or IndicatorType
		/// attribute after a combined Name attribute overrides the part that Name set. DBColumn is
		/// uppercased with the invariant culture.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i=0; i< reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "ClassName")
				{
					className	= reader.Value;
				}
				else if (reader.Name == "DBColumn")
				{
					dbColumn	= reader.Value.ToUpperInvariant();
				}
				else if (reader.Name == "Name")
				{
					this.Name	= reader.Value;
				}
				else if (reader.Name == "EvaluationType")
				{
					evalType	= reader.Value;
				}
				else if (reader.Name == "IndicatorType")
				{
					indType		= reader.Value;
				}
			}
			reader.MoveToElement();
		
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		/// <summary>
		/// Writes only the two separate parts, not the combined Name; a reread restores them
		/// through the EvaluationType and IndicatorType attributes.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("ClassName", className);
			writer.WriteAttributeString("DBColumn", this.DBColumn);
			writer.WriteAttributeString("EvaluationType", evalType);
			writer.WriteAttributeString("IndicatorType", indType);
			writer.WriteEndElement();
		}
		#endregion

	}

	public class ADIF_IndicatorArray : AlfaObjectArray
	{
		public ADIF_IndicatorArray() : base(2) {}
		public ADIF_IndicatorArray(int aSize) : base(aSize) {}

		public	new ADIF_Indicator this[int index]
		{
			get { return (ADIF_Indicator)base[index]; }
			set { base[index] = value; }
		}
		#region Public methods

		/// <summary>
		/// Keyed by the combined Name, so 'E|I' and a plain 'I' count as different names.
		/// </summary>
		public string GetUniqueName(string aPrefix)
		{		
			var oHashList	= new System.Collections.Hashtable();

			for (int iIndex=0; iIndex<Count; iIndex++)
				oHashList[this[iIndex].Name]	= this[iIndex];

			if (oHashList[aPrefix]==null)
				return aPrefix;

			var iMaxNr	= 1;
			while (true)
			{
				string s = aPrefix + "_"+iMaxNr.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if (oHashList[s]==null)
					return s;
				iMaxNr++;
			}
		}

		#endregion	
	}

	public class ADIF_Role : IAlfaXmlSerializable, ADIF_IBase
	{
		public	const	string	XMLTAG					= "Role";
		public	string			XmlElementTag			{ get { return XMLTAG;			}}

		#region Privates

		/// <summary>
		/// Default class name kept unless a ClassName attribute or the setter replaces it.
		/// </summary>
		private string className = "OrgaUnit";
		private string dbColumn = "";
		private string name = "";
		#endregion

		#region Construction

		public ADIF_Role()
		{
		}

		#endregion

		#region Public properties

		public	string ClassName		{ get { return className;	} set { className = value;					}}
		public	string DBColumn			{ get { return dbColumn;	} set { dbColumn = value;					}}
		public	string Name			{ get { return name;		} set { name = value;						}}
		#endregion

		#region Public methods

		/// <summary>
		/// Shows 'DBColumn-&gt;Name'; GetHashCode hashes this same text.
		/// </summary>
		public override string ToString()
		{
			return DBColumn + "->" + Name;
		}
		
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		#endregion

		#region IAlfaXmlSerializable Members

		/// <summary>
		/// Uppercases DBColumn with the invariant culture and keeps ClassName and Name as given.
		/// Unknown attributes are ignored and the body is skipped up to the first end element.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i=0; i< reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "ClassName")
				{
					className	= reader.Value;
				}
				else if (reader.Name == "DBColumn")
				{
					dbColumn	= reader.Value.ToUpperInvariant();
				}
				else if (reader.Name == "Name")
				{
					name		= reader.Value;
				}
			}
			reader.MoveToElement();
		
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("ClassName", className);
			writer.WriteAttributeString("DBColumn", this.DBColumn);
			writer.WriteAttributeString("Name", name);
			writer.WriteEndElement();
		}
		#endregion

	}

	public class ADIF_RoleArray : AlfaObjectArray
	{
		public ADIF_RoleArray() : base(2) {}
		public ADIF_RoleArray(int aSize) : base(aSize) {}

		public	new ADIF_Role this[int index]
		{
			get { return (ADIF_Role)base[index]; }
			set { base[index] = value; }
		}
		#region Public methods

		/// <summary>
		/// Same unique-name search, keyed by role Name.
		/// </summary>
		public string GetUniqueName(string aPrefix)
		{		
			var oHashList	= new System.Collections.Hashtable();

			for (int iIndex=0; iIndex<Count; iIndex++)
				oHashList[this[iIndex].Name]	= this[iIndex];

			if (oHashList[aPrefix]==null)
				return aPrefix;

			var iMaxNr	= 1;
			while (true)
			{
				string s = aPrefix + "_"+iMaxNr.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if (oHashList[s]==null)
					return s;
				iMaxNr++;
			}
		}

		#endregion
	}
}
