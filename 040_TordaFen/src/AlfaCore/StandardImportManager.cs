using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Reflection;

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The base class for standard import. Used simultaneously for class, its object and their relations.
	/// </summary>
	public class StdImportInstance
	{
		/// <summary>
		/// The Briritor instance belonging to this import instance.
		/// </summary>
		protected AlfaInstance alfaInstance;
		/// <summary>
		/// If true, the object will be deleted.
		/// </summary>
		protected bool bDelete = false;
		/// <summary>
		/// Line number in the imported XML file.
		/// </summary>
		protected int lineNumber = -1;
		/// <summary>
		/// The instance class.
		/// </summary>
		protected string className = "";
		/// <summary>
		/// Globally unique id.
		/// </summary>
		protected string guid = "";
		/// <summary>
		/// Reference to the Briritor Instance.
		/// </summary>
		protected AlfaReference reference = AlfaReference.Empty;
		/// <summary>
		/// The instance's mandates.
		/// </summary>
		protected int mandates = 1;
		/// <summary>
		/// Final properties after the parsing of the class instance.
		/// </summary>
		protected Hashtable props = new Hashtable();
		/// <summary>
		/// All relations.
		/// </summary>
		protected StdImportRelationArray relations = new StdImportRelationArray();

		public StdImportInstance()
		{
		}

		/// <summary>
		/// Line number in the import file.
		/// </summary>
		public int LineNumber
		{
			// Nothing in this class assigns lineNumber, so unless a derived class sets it, this
			// getter and the error messages built in ReadMandates report -1.
			get{ return lineNumber; }
		}

		/// <summary>
		/// Line position in the import file.
		/// </summary>
		public int LinePosition
		{
			get{ return lineNumber; }
		}

		public string ClassName
		{
			get
			{ 
				return className;
			}
			set
			{ 
				className = value;
			}
		}

		public string Guid
		{
			get
			{ 
				return guid;
			}
			set
			{ 
				guid = value;
			}
		}

		public bool Delete
		{
			get
			{ 
				return bDelete;
			}
			set
			{ 
				bDelete = value;
			}
		}

		public AlfaReference Reference
		{
			get
			{ 
				return reference;
			}
			set
			{ 
				reference = value;
			}
		}

		public int Mandates
		{
			get
			{ 
				return mandates;
			}
			set
			{ 
				mandates = value;
			}
		}

		public Hashtable Props
		{
			get
			{ 
				return props;
			}
			set
			{ 
				props = value;
			}
		}

		/// <summary>
		/// The Briritor instance. Setting it also updates the reference.
		/// </summary>
		public AlfaInstance AlfaInstance
		{
			get
			{ 
				return alfaInstance;
			}
			// Setting the instance keeps reference in step with it, and null resets reference to
			// Empty; assigning Reference directly leaves the alfaInstance field as it was.
			set
			{ 
				alfaInstance = value;
				if (value != null)
					reference = alfaInstance.Reference;
				else
					reference = AlfaReference.Empty;
			}
		}

		/// <param name="aStr">Mandates in the string form.</param>
		/// <returns>Translates the string forn of mandates into decimal.</returns>
		protected int ReadMandates(string aStr)
		{
			// The string is split on commas, and each entry m adds 2 to the power m to the result,
			// so "1,3" gives 2 + 8 = 10. Entries are summed rather than OR-ed, so a repeated
			// number counts twice: "3,3" gives 8 + 8 = 16.
			AlfaStrArray arr = new AlfaStrArray(aStr, ',');
			int res = 0;
			for (int i=0; i < arr.Count; i++)
			{
				int m = 0;
				try
				{
					m = int.Parse(arr[i]);
				}
				catch (Exception excp)
				{
					LogHelper.WriteDebug(LogSubjects.Import, excp.Message, excp);
					// The parse failure is written to the debug log with the original exception,
					// which is not kept as the inner exception of the StdImportException thrown
					// here.
					throw new StdImportException(string.Format(Tr.Translate("Invalid mandate {0}. Line {1}"), arr[i], lineNumber));
				}
				// Only values from 1 to 31 pass this check, so "0" or "32" stops the whole read
				// with an exception.
				if (m < 1 || m > 31)
					throw new StdImportException(string.Format(Tr.Translate("The mandate {0} does not match the range: 2-31. Line {1}."), arr[i], lineNumber));
				// Math.Pow works in double and the result is cast back to int; for m = 5 this adds
				// 32.
				res += (int)Math.Pow(2, m);
			}
			return res;
		}

		#region Value processing
        /// <summary>
        /// Reads property from XML.
        /// </summary>
        protected void ReadPropertyXml(XmlReader reader)
		{
			// Only the Name and Type attributes of the current element are read, and any others
			// are ignored. A missing Name leaves the property stored under the empty string.
			string pname = "";
			// If the Type attribute is missing, ptype stays AlfaValueType.Unknown; Enum.Parse throws
			// for names it does not know.
			AlfaValueType ptype = AlfaValueType.Unknown;
			for (int i=0 ; i<reader.AttributeCount; ++i)
			{
				// No MoveToElement follows this loop, unlike the ReadXml methods below, so
				// ReadXmlDatum receives the reader still positioned on the last attribute whenever
				// the element has any.
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					pname = reader.Value;
				}
				else if (reader.Name == "Type")
				{
					ptype = (AlfaValueType)Enum.Parse(typeof(AlfaValueType), reader.Value);
				}
			}
			if (ptype == AlfaValueType.Unknown)
				throw new StdImportException(Tr.Translate("Unknown AlfaValue type."));
			AlfaValue v = AlfaValue.MakeValue(ptype);
			v.ReadXmlDatum(reader);
			// Hashtable.Add throws ArgumentException if the name is already present, so a property
			// named twice in one instance fails instead of overwriting the first value.
			props.Add(pname, v);
		}
		#endregion
		/// <summary>
		/// Returns the requested property value.
		/// </summary>
		public AlfaValue GetValue(string aPropName)
		{
			// The Hashtable indexer returns null for a name that was never read, so callers get
			// null rather than an exception.
			return (AlfaValue)this.props[aPropName];
		}
		/// <summary>
		/// All relations.
		/// </summary>
		public StdImportRelationArray Relations
		{
			get { return relations; }
		}

		/// <summary>
		/// Fills an AlfaInstance with the values of the standard Import instance.
		/// </summary>
		/// <param name="anInst">Target instance to be filled with the imported values.</param>
		public void FillBriritorInstance(AlfaInstance anInst)
		{
			// Storing the target's reference here is what lets GetRelationTarget resolve this
			// import key to the model instance. Only Reference is set, so the alfaInstance field
			// keeps its earlier value.
			this.Reference = anInst.Reference;
			if (anInst.Class.HasMandates)
				anInst.Mandates = this.mandates;
			// An empty guid leaves the guid already on the target untouched.
			if (this.guid != "")
				anInst.Guid = this.guid;
			
			IDictionaryEnumerator it = this.props.GetEnumerator();
			while(it.MoveNext())
			{
				string pName = (string)it.Key;
				AlfaValue val = (AlfaValue)it.Value;
				// Imported properties that the target class does not define return index -1 and
				// are skipped silently. Hashtable enumeration order is unspecified, so the order
				// in which properties are set is not fixed.
				int index = anInst.Class.GetPropertyIndex(pName);
				if (index != -1)
					anInst.Properties[index].Set(val);
			}
		}

		/// <summary>
		/// A static method, that performs normalization needed for comparisons with Guid. 
		/// This ensures that the Guids are written with capital latters and no dashes.
		/// </summary>
		/// <param name="aStr">Guid string to be normalized.</param>
		protected string NormalizeGuid(string aStr)
		{
			// For example "ab-12" becomes "AB12". ToUpperInvariant keeps the result the same
			// whatever the current culture is.
			aStr = aStr.ToUpperInvariant();
			aStr = aStr.Replace("-", "");
			return aStr;
		}
	}

	/// <summary>
	/// Typed wrapper whose indexer casts each stored element, so an element of another type put in
	/// through the base class throws InvalidCastException when read here. The parameterless
	/// constructor passes 4 to the base.
	/// </summary>
	public class StdImportInstanceArray : AlfaObjectArray
	{
		public StdImportInstanceArray() : base (4)
		{
		}

		public StdImportInstanceArray(int aSize) : base (aSize)
		{
		}

		/// <summary>
		/// The indexer is declared with new, so code that holds the array through an
		/// AlfaObjectArray reference reaches the untyped base indexer instead.
		/// </summary>
		public new StdImportInstance this[int index]
		{
			get{ return (StdImportInstance)base[index]; }
			set{ base[index] = value; }
		}
	}

	/// <summary>
	/// Relation to an instance.
	/// </summary>
	public class StdImportRelation
	{
		private bool bDelete = false;
		private int lineNumber = -1;
		private int linePosition = -1;
		private string name = "";
		private string toClassName = "";
		private string toObject = "";

		public StdImportRelation()
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public StdImportRelation(StdImportRelation aRel)
		{
			// All six fields are copied, including the delete flag and the file position.
			this.lineNumber = aRel.lineNumber;
			this.linePosition = aRel.linePosition;
			this.name = aRel.name;
			this.toClassName = aRel.toClassName;
			this.toObject = aRel.toObject;
			this.bDelete = aRel.bDelete;
		}

		/// <summary>
		/// Line number in the import file.
		/// </summary>
		public int LineNumber
		{
			get{ return lineNumber; }
		}

		/// <summary>
		/// Line position in the import file.
		/// </summary>
		public int LinePosition
		{
			get{ return lineNumber; }
		}

		public string Name
		{
			get
			{ 
				return name;
			}
			set
			{ 
				name = value;
			}
		}

		public string ToClassName
		{
			get
			{ 
				return toClassName;
			}
			set
			{ 
				toClassName = value;
			}
		}

		public string ToObject
		{
			get
			{ 
				return toObject;
			}
			set
			{ 
				toObject = value;
			}
		}

		public bool Delete
		{
			get
			{ 
				return bDelete;
			}
			set
			{ 
				bDelete = value;
			}
		}

		/// <summary>
		/// Reads the instance definition (class, id or data).
		/// </summary>
		/// <param name="reader">The importable XML doc reader.</param>
		public void ReadXml(XmlTextReader reader)
		{
			// The position is taken while the reader is still on the element, before attribute
			// navigation moves it.
			this.lineNumber = reader.LineNumber;
			this.linePosition = reader.LinePosition;

			// Only Name, ClassName, Object and Delete are recognised. XmlConvert.ToBoolean accepts
			// "true", "false", "1" and "0" and throws FormatException for any other value.
			for (int i=0 ; i<reader.AttributeCount; ++i)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					name = reader.Value;
				}
				else if (reader.Name == "ClassName")
				{
					toClassName = reader.Value;
				}
				else if (reader.Name == "Object")
				{
					this.toObject = reader.Value;
				}
				else if(reader.Name == "Delete")
				{
					this.bDelete = XmlConvert.ToBoolean(reader.Value);
				}
			}
			// Returning to the element is needed before IsEmptyElement is tested, because that
			// property only answers for element nodes.
			reader.MoveToElement();

			if (reader.IsEmptyElement)
				return;
			// The first pass tests the start element itself, so reading advances until the first
			// end tag is reached. The reader is left on that end tag, and any content before it is
			// skipped unread.
			do
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
			while(reader.Read());
		}
	}

	public class StdImportRelationArray : AlfaObjectArray
	{
		public StdImportRelationArray() : base (4)
		{
		}

		public StdImportRelationArray(int aSize) : base (aSize)
		{
		}

		public new StdImportRelation this[int index]
		{
			get{ return (StdImportRelation)base[index]; }
			set{ base[index] = value; }
		}
	}

	public class StdImportClassDef
	{
		private int lineNumber = -1;
		private int linePosition = -1;
		private string className = "";
		private string key = "";

		public StdImportClassDef()
		{
		}

		/// <summary>
		/// Line number in the import file.
		/// </summary>
		public int LineNumber
		{
			get{ return lineNumber; }
		}

		/// <summary>
		/// Line position in the import file.
		/// </summary>
		public int LinePosition
		{
			get{ return lineNumber; }
		}

		public string ClassName
		{
			get
			{ 
				return className;
			}
			set
			{ 
				className = value;
			}
		}

		public string Key
		{
			get
			{ 
				return key;
			}
			set
			{ 
				key = value;
			}
		}

		/// <summary>
		/// Reads the instance definition (class, id or data).
		/// </summary>
		/// <param name="reader">The importable XML doc reader.</param>
		public void ReadXml(XmlTextReader reader)
		{
			// Follows the same pattern as StdImportRelation.ReadXml, reading only the ClassName
			// and Key attributes and then skipping to the first end tag.
			this.lineNumber = reader.LineNumber;
			this.linePosition = reader.LinePosition;

			for (int i=0 ; i<reader.AttributeCount; ++i)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "ClassName")
				{
					this.className = reader.Value;
				}
				else if (reader.Name == "Key")
				{
					this.key = reader.Value;
				}
			}
			reader.MoveToElement();

			if (reader.IsEmptyElement)
				return;
			do
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
			while(reader.Read());
		}
	}

	public class StdImportDef : IAlfaXmlSerializable
	{
		public StdImportDef()
		{
		}

        /// <summary>
        /// The tag comes from a public static field that is not readonly, so assigning that field
        /// changes the tag for every instance, both when reading and when writing.
        /// </summary>
        public string XmlElementTag => XMLTAG_STDIMPORTDEF;
		public static string XMLTAG_STDIMPORTDEF = "StdImportDef";

		/// <summary>
		/// The reference passed here is not written by WriteXml or read by ReadXml, so it does not
		/// survive a round trip through XML.
		/// </summary>
		public StdImportDef(AlfaReference aRef)
		{
			this.reference = aRef;
		}

		private AlfaReference reference = AlfaReference.Empty;
		private string name = "";
		private string asmName = "";
		private string asmClassName = "";
		private string comments = "";
		private string xmlTemplateName = "";

		public string Name
		{
			get
			{ 
				return name;
			}
			set
			{ 
				name = value;
			}
		}

		public string AssemblyName
		{
			get
			{ 
				return asmName;
			}
			set
			{ 
				asmName = value;
			}
		}

		public string AssemblyClass
		{
			get
			{ 
				return asmClassName;
			}
			set
			{ 
				asmClassName = value;
			}
		}

		public AlfaReference Reference
		{
			get
			{ 
				return reference;
			}
			set
			{ 
				reference = value;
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
				comments = value;
			}
		}

		public string XmlTemplateName
		{
			get
			{ 
				return xmlTemplateName;
			}
			set
			{ 
				xmlTemplateName = value;
			}
		}

		/// <summary>
		/// GetAttribute returns null for a missing attribute, and missing or empty attributes keep
		/// the current field value. Reading onto an object that already has data therefore merges
		/// the two rather than replacing it.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			string str;
			str = reader.GetAttribute("Name");
			if (string.IsNullOrEmpty(str)==false)
				name = str;
			str = reader.GetAttribute("AssemblyName");
			if (string.IsNullOrEmpty(str)==false)
				this.asmName = str;
			str = reader.GetAttribute("AssemblyClass");
			if (string.IsNullOrEmpty(str)==false)
				this.asmClassName = str;
			str = reader.GetAttribute("Comments");
			if (string.IsNullOrEmpty(str)==false)
				this.comments = str;
			str = reader.GetAttribute("XmlTemplateName");
			if (string.IsNullOrEmpty(str)==false)
				this.xmlTemplateName = str;

			reader.MoveToElement();

			if (reader.IsEmptyElement)
				return;
			do
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
			while(reader.Read());

		}

		/// <summary>
		/// All five attributes are always written, empty ones included, and the element gets no
		/// content.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG_STDIMPORTDEF);
			writer.WriteAttributeString("Name", this.name);
			writer.WriteAttributeString("AssemblyName", asmName);
			writer.WriteAttributeString("AssemblyClass", asmClassName);
			writer.WriteAttributeString("Comments", comments);
			writer.WriteAttributeString("XmlTemplateName", xmlTemplateName);

			writer.WriteEndElement();
		}
		
		public void PutIntoInstance(AlfaInstance anInst)
		{
			anInst.PutValue("NAME", name);
			anInst.PutValue("COMMENTS", comments);
			anInst.PutValue("ASSEMBLY", asmName);
			anInst.PutValue("ASSEMBLYCLASS", asmClassName);
			anInst.PutValue("XML_TEMPLATE_NAME", xmlTemplateName);
		}

		/// <summary>
		/// Each call creates a new handler through GetExecutable and then looks up
		/// CreateImportObject by reflection. Reflection's Invoke wraps any exception the handler
		/// throws in TargetInvocationException, which AddExeptionToErrors unwraps. A result that is
		/// not a StdImport makes the cast throw.
		/// </summary>
		public StdImport CreateImportObject(AlfaModelSource aMS)
		{
			object cls = GetExecutable(aMS);
			// If the handler declares more than one overload of this method name, GetMethod throws
			// AmbiguousMatchException.
			MethodInfo mi = cls.GetType().GetMethod("CreateImportObject", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (mi == null)
				throw new StdImportException(string.Format(Tr.Translate("Code handler {0}.{1} does not implement the method CreateImportObject."), this.AssemblyName, this.AssemblyClass));
			object[] args = new object[1];
			args[0] = this;
			return (StdImport)mi.Invoke(cls, args);
		}

		public void GetImportTemplate(AlfaModelSource aMS, string aFileName)
		{
			// The template name is checked before any handler is created. The handler then
			// receives this definition, the template name and the target file name, and its return
			// value is discarded.
			if (xmlTemplateName=="")
				throw new AlfaCoreException(Tr.Translate("The XML template name is undefined."));
			object cls = GetExecutable(aMS);
			MethodInfo mi = cls.GetType().GetMethod("GetImportTemplate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (mi == null)
				throw new StdImportException(string.Format(Tr.Translate("Code handler {0}:{1} does not implement the method GetImportTemplate."), this.AssemblyName, this.AssemblyClass));
			object[] args = new object[3];
			args[0] = this;
			args[1] = this.xmlTemplateName;
			args[2] = aFileName;
			mi.Invoke(cls, args);
		}

		/// <summary>
		/// The checks run in order: assembly name, class name, type lookup, construction, and then
		/// a SetContext call with aMS.Context. A handler must be usable after that single call,
		/// because no instance is cached and every public operation builds a new one.
		/// </summary>
		private object GetExecutable(AlfaModelSource aMS)
		{
			if (asmName=="")
				throw new StdImportException(Tr.Translate("The assembly name has not been defined."));
			if (asmClassName == "")
				throw new StdImportException(Tr.Translate("The assembly class name has not been defined."));

			Type tp = aMS.AssemblyManager.GetClass(this.AssemblyName, this.AssemblyClass);
			if (tp == null)
				throw new StdImportException(string.Format(Tr.Translate("The assembly class name {0}:{1} has not been found."), this.AssemblyName, this.AssemblyClass));
			// CreateInstance with an empty member name and no arguments runs the parameterless
			// constructor, and the NonPublic flag lets a non-public constructor be used too.
			object obj = tp.InvokeMember("", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null);
			if (obj == null)
				throw new StdImportException(string.Format(Tr.Translate("Cannot create the code handler {0}:{1}."), this.AssemblyName, this.AssemblyClass));
			MethodInfo mi = obj.GetType().GetMethod("SetContext", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (mi == null)
				throw new StdImportException(string.Format(Tr.Translate("Code handler {0}:{1} does not implement the method SetContext."), this.AssemblyName, this.AssemblyClass));
			object[] args = new object[1];
			args[0] = aMS.Context;
			mi.Invoke(obj, args);
			return obj;
		}
	}

	public class StdImportDefArray : AlfaObjectArray
	{
		public StdImportDefArray() : base (4)
		{
		}

		public StdImportDefArray(int aSize) : base (aSize)
		{
		}

		public new StdImportDef this[int index]
		{
			get{ return (StdImportDef)base[index]; }
			set{ base[index] = value; }
		}

		/// <summary>
		/// The scan is linear and uses ordinal, case-sensitive string equality. It returns the
		/// first match, or null when no definition has that name.
		/// </summary>
		public StdImportDef FindByName(string aName)
		{
			for(int i=0; i<this.Count; i++)
			{
				if (this[i].Name == aName)
					return this[i];
			}
			return null;
		}
	}

	//==========================================================================

	public class StdImport
	{
		/// <summary>
		/// The Briritor model to be used for the import.
		/// </summary>
		protected AlfaModelSource ms;
        /// <summary>
		/// Definition of the import
		/// </summary>
        protected StdImportDef importDef;

		/// <summary>
		/// Maps a class name to its StdImportClassDef. GetRelationTarget and GetAlfaInstance read
		/// the unique key from these definitions.
		/// </summary>
		protected Hashtable classDefs = new Hashtable();
		protected AlfaLogWriter logWriter;
        /// <summary>
        /// True only when CreateLogWriter opened the writer itself, so CloseLogWriter closes only
        /// the writers this object owns.
        /// </summary>
        protected bool bLogFileLocalOpened;
		protected AlfaStrArray warnings = new AlfaStrArray();
		protected AlfaStrArray errors = new AlfaStrArray();
		protected AlfaStrArray infos = new AlfaStrArray();
        protected string logFile = "";

		/// <summary>
		/// Maps a class name to its StdImportContainer, whose Instances table is keyed by the
		/// instance's import id.
		/// </summary>
		protected Hashtable impContainers = new Hashtable();
		protected AlfaStrArray importClasses = new AlfaStrArray();

		public StdImport(StdImportDef anImportDef, AlfaModelSource aMS)
		{
			this.importDef = anImportDef;
			this.ms = aMS;
		}

		public string LogFile
		{
			get{ return logFile; }
			set{ logFile = value; }
		}

		public AlfaLogWriter LogWriter
		{
			get{ return logWriter; }
			set{ logWriter = value; }
		}

		public StdImportDef ImportDef
		{
			get{ return importDef; }
			set{ importDef = value; }
		}

		public Hashtable ImportContainers
		{
			get{ return this.impContainers; }
		}

		public AlfaStrArray Warnings
		{
			get{ return this.warnings; }
		}

		public AlfaStrArray Errors
		{
			get{ return this.errors; }
		}

		public AlfaStrArray Infos
		{
			get{ return this.infos; }
		}

		public AlfaStrArray ImportClasses
		{
			get{ return this.importClasses; }
		}

		public bool HasErrors
		{
			get
			{
				if (this.errors.Count > 0)
					return true;
				else
					return false;
			}
		}

		public bool HasWarnings
		{
			get
			{
				if (this.warnings.Count > 0)
					return true;
				else
					return false;
			}
		}

		public bool HasInfos
		{
			get
			{
				if (this.infos.Count > 0)
					return true;
				else
					return false;
			}
		}

		//--------------------------------------------------------------------------------------------

		public virtual void RunImport(string aFileName)
		{

		}

		public StdImportClassDef GetClassDef(string aClassName)
		{
			return (StdImportClassDef)this.classDefs[aClassName];
		}

		public StdImportContainer GetImportContainer(string aClassName)
		{
			return (StdImportContainer)this.impContainers[aClassName];
		}

		/// <summary>
		/// A missing container throws, but a missing instance id returns null.
		/// </summary>
		public StdImportInstance GetImportInstance(string aClassName, string anId)
		{
			StdImportContainer impCont = GetImportContainer(aClassName);
			if (impCont == null)
				throw new StdImportException(string.Format(Tr.Translate("Class information for {0} does not exist."), aClassName));
			return (StdImportInstance)impCont.Instances[anId];
		}

		/// <summary>
		/// Problems are recorded as errors instead of being thrown, and the first failed check ends
		/// the method. The key property must be of type String or Integer.
		/// </summary>
		public void CheckClassDefinition(StdImportClassDef aDef)
		{
			AlfaClass cls = this.ms.FindClassByName(aDef.ClassName);
			if (cls == null)
			{
                AddError(string.Format(Tr.Translate("Error in the class definition: The class {0} does not exist."), aDef.ClassName), aDef.LineNumber);
				return;
			}
			if (aDef.Key == "")
			{
				AddError(string.Format(Tr.Translate("The class definition must define a unique class key {0}."), aDef.ClassName), aDef.LineNumber);
				return;
			}
			AlfaProperty prop = cls.GetProperty(aDef.Key);
			if (prop == null)
			{
                AddError(string.Format(Tr.Translate("Error in the class definition: The class {0} does not have the property {1}."), aDef.ClassName, aDef.Key), aDef.LineNumber);
				return;
			}
			if (prop.Type != AlfaValueType.String && prop.Type != AlfaValueType.Integer)
			{
                AddError(string.Format(Tr.Translate("Error in the class definition: For the class {0}, the unique property {1} must be of the type STRING or INTEGER."), aDef.ClassName, aDef.Key), aDef.LineNumber);
			}
		}

		/// <summary>
		/// A writer supplied from outside is adopted as it is: only its file name is taken, no
		/// header is written, and it is not marked as locally opened.
		/// </summary>
		public void CreateLogWriter()
		{
			if (this.logWriter != null)
			{
				this.logFile = this.logWriter.FileName;
				return;
			}

			if (this.logFile == "")
			{
				// GetTempFileName creates an empty file with a .tmp extension. The writer then
				// opens the derived .log path, which is a different file, so the .tmp file remains
				// on disk.
				this.logFile = Path.GetTempFileName();
				// Make from something.tmp : something.log
				this.logFile = logFile.Replace(".tmp", ".log");
			}
			this.logWriter = new AlfaLogWriter();
			this.logWriter.Open(this.logFile, false);
			// The name the writer reports after opening is stored, so LogFile shows the file that
			// was actually opened.
			this.logFile = this.logWriter.FileName;
			this.bLogFileLocalOpened = true;
			WriteImportHeader();
		}

		protected void WriteImportHeader()
		{
			if (this.logWriter != null)
			{
				string str = "Import Start: ";
				str += this.importDef.Name;
				str += "; " + Tr.Translate("Assembly") + ": " + this.importDef.AssemblyName;
				str += "; " + Tr.Translate("Assembly Class") + ": " + this.importDef.AssemblyClass;
				this.logWriter.WriteInfo(str);
			}
		}
		/// <summary>
		/// Writes the errors, warnings, infos collected during the import process to the log file and closes it.
		/// </summary>
		public void CloseLogWriter()
		{
			// Messages are written in a fixed order of errors, warnings, infos and then the end
			// marker. The lists are not cleared, so a later call with an outside writer writes
			// them again. Only a locally opened writer is flushed, closed and released.
			if (this.logWriter != null)
			{
				for (int i=0; i<this.errors.Count; i++)
					this.logWriter.WriteError(errors[i]);

				for (int i=0; i<this.warnings.Count; i++)
					this.logWriter.WriteWarning(warnings[i]);

				for (int i=0; i<this.infos.Count; i++)
					this.logWriter.WriteInfo(infos[i]);
				this.logWriter.WriteInfo(Tr.Translate("IMPORT END"));
				if (this.bLogFileLocalOpened)
				{
					this.logWriter.Flush();
					this.logWriter.Close();
					this.logWriter = null;
					this.bLogFileLocalOpened = false;
				}
			}
		}

		protected void WriteClassDefInfo()
		{
			// One info line is written per class definition, and Hashtable order decides the
			// sequence.
			if (this.logWriter == null || this.classDefs.Count == 0)
				return;
			IDictionaryEnumerator it = this.classDefs.GetEnumerator();
			while(it.MoveNext())
			{
				StdImportClassDef def = (StdImportClassDef)it.Value;
				logWriter.WriteInfo(string.Format(Tr.Translate("Class {0}, Class Key = {1}"), def.ClassName, def.Key));
			}
		}

		public void WriteLog(string aLine)
		{
			if (this.logWriter != null)
				this.logWriter.WriteInfo(aLine);
		}

		/// <summary>
		/// The chain is followed to its innermost exception, so a StdImportException thrown inside
		/// a handler and wrapped by reflection's TargetInvocationException is recorded as its
		/// message alone. Any other exception also gets its stack trace after a CRLF.
		/// </summary>
		public void AddExeptionToErrors(Exception ex)
		{
			for(;ex.InnerException != null;)
				ex = ex.InnerException;
			if (ex is StdImportException)
			{
				this.errors.Add(ex.Message);
				return;
			}
			this.errors.Add(ex.Message + "\r\n" + ex.StackTrace);
		}

		public void AddError(string aStr, int aLineNumber)
		{
			this.errors.Add(aStr + " " + string.Format(Tr.Translate("Line {0}."), aLineNumber));
		}

		public void AddWarning(string aStr, int aLineNumber)
		{
			this.warnings.Add(aStr + " " + string.Format(Tr.Translate("Line {0}."), aLineNumber));
		}

		public AlfaReference GetRelationTarget(AlfaModelSource aMS, string aClassName, string aVal)
		{
			// An instance already imported under this key wins, and its Reference is returned even
			// when it is still Empty because CreateAlfaInstance has not run for it; in that case
			// no database query follows.
			StdImportContainer stdContainer = (StdImportContainer)this.impContainers[aClassName];
			if (stdContainer != null)
			{
				StdImportInstance impInst = (StdImportInstance)stdContainer.Instances[aVal];
				if (impInst != null)
					return impInst.Reference;
			}

			StdImportClassDef def = (StdImportClassDef)classDefs[aClassName];
			string uniqueKey = "";
			if (def != null)
				uniqueKey = def.Key;
			// With no class definition, or a definition with an empty key, the value is treated as
			// a reference string. A value that fails to parse is logged at debug level and gives
			// Empty.
			if (uniqueKey == "")
				uniqueKey = "REFSTR";
			if (uniqueKey == "REFSTR")
			{
				AlfaReference res = AlfaReference.Empty;
				try
				{
					res = new AlfaReference(aVal);
				}
				catch(Exception excp)
				{
					LogHelper.WriteDebug(LogSubjects.Import, excp.Message, excp);
				}
				return res;
			}
			// Create an SQL, get the class, get the property.
			AlfaSql sql=new AlfaSql(aClassName, "");
			// Unlike GetAlfaInstance, a missing class or key property returns Empty here instead
			// of throwing.
			AlfaClass clas = aMS.FindClassByName(aClassName);
			if (clas == null)
				return AlfaReference.Empty;

			AlfaProperty prop = clas.GetProperty(uniqueKey);
			if (prop == null)
				return AlfaReference.Empty;

			switch (prop.Type)
			{
				case AlfaValueType.Integer:
					long intVal;
					// NumberStyles.Integer allows surrounding whitespace and a sign, and the value
					// is written back in invariant form without quotes, so " 42" becomes KEY = 42.
					// A non-numeric value returns Empty without querying.
					if (!long.TryParse(aVal, NumberStyles.Integer, CultureInfo.InvariantCulture, out intVal))
						return AlfaReference.Empty;
					sql.Where = uniqueKey + " = " + intVal.ToString(CultureInfo.InvariantCulture);
					break;
				case AlfaValueType.String:
					// The value is passed through AlfaSql.GetSqlString and placed inside single
					// quotes.
					sql.Where = uniqueKey + " = '" + AlfaSql.GetSqlString(aVal) + "'";
					break;
				default:
					// Any key type other than Integer or String throws, instead of returning Empty
					// as the other failure cases here do.
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid property type for unique key {0}:{1}"), aClassName, uniqueKey));
			}
			AlfaDataSet ds = aMS.GetDataSet(sql);
			// When several rows match the key, the first row returned by the data set is used.
			if (ds.Count == 0)
				return AlfaReference.Empty;
			return ds[0].Reference;
		}

		/// <summary>
		/// Looks up the stored model object that has the same unique-key value as the imported
		/// instance. Missing definitions, classes or key properties throw. If the imported instance
		/// holds no value under the key, GetValue returns null and val.ToString() throws
		/// NullReferenceException.
		/// </summary>
		public AlfaReference GetAlfaInstance(AlfaModelSource aMS, StdImportInstance impInst)
		{
			StdImportClassDef def = (StdImportClassDef)classDefs[impInst.ClassName];
			if (def == null)
				throw new AlfaCoreException(string.Format(Tr.Translate("Class definition for {0} does not exist."), impInst.ClassName));

			string uniqueKey = def.Key;
			AlfaSql sql = new AlfaSql(impInst.ClassName, "");
			AlfaClass clas = aMS.FindClassByName(impInst.ClassName);
			if (clas == null)
				throw new AlfaCoreException(string.Format(Tr.Translate("The class {0} does not exist."), impInst.ClassName));

			AlfaProperty prop = clas.GetProperty(uniqueKey);
			if (prop == null)
				throw new AlfaCoreException(string.Format(Tr.Translate("The property {0}.{1} does not exist."), impInst.ClassName, uniqueKey));

			AlfaValue val = impInst.GetValue(uniqueKey);
			switch (prop.Type)
			{
				case AlfaValueType.String:
				// Integer and reference keys are quoted as the string key is, in the form their
				// ToString produces, so file text stays one value of the condition.
				case AlfaValueType.Integer:
				case AlfaValueType.Reference:
					sql.Where = uniqueKey + " = '" + AlfaSql.GetSqlString(val.ToString()) + "'";
					break;
				default:
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid property type for unique key {0}:{1}"), impInst.ClassName, uniqueKey));
			}
			AlfaDataSet ds = aMS.GetDataSet(sql);
			if (ds.Count == 0)
				return AlfaReference.Empty;
			return ds[0].Reference;
		}

		/// <summary>
		/// Each container is prepared with this import's model source, in Hashtable order.
		/// </summary>
		public virtual void InitContainers()
		{
			IDictionaryEnumerator it = this.impContainers.GetEnumerator();
			while(it.MoveNext())
			{
				((StdImportContainer)it.Value).InitForImport(this.ms);
			}
		}

		public AlfaInstance CreateAlfaInstance(AlfaModelSource aMS, StdImportInstance impInst)
		{
			StdImportContainer stdContainer = (StdImportContainer)this.impContainers[impInst.ClassName];
			if (stdContainer == null)
				throw new AlfaCoreException(string.Format(Tr.Translate("Class information for {0} does not exist."), impInst.ClassName));

			AlfaClass cls = aMS.FindClassByName(impInst.ClassName);
			// The run-time id is post-incremented, so a container at 5 gives the new instance id 5
			// and then holds 6.
			AlfaInstance inst = cls.CreateInstance(stdContainer.RunTimeInstId++);
			// FillBriritorInstance also copies the new instance's reference into impInst, so later
			// GetRelationTarget calls for this key resolve to the instance just created.
			impInst.FillBriritorInstance(inst);
			return inst;
		}
	}


    /// <summary>
    /// Provide functions to read and create survey objects 
    /// </summary>
    public class SurveyManager
    {
        /// <summary>
        /// Model source that every lookup in this class reads its classes and manager lists from.
        /// </summary>
        private AlfaModelSource ms;

        public SurveyManager(AlfaModelSource aMS)
        {
            ms = aMS;
        }


        /// <summary>
        /// Function returns AlfaObjects belong to the survey
        /// </summary>
        /// <param name="array">array of objects to filter</param>
        /// <param name="aSrvName">name of survey</param>
        public ArrayList GetSurveyObjects(IList array, string aSrvName)
        {
            // An element is kept when its own SystemTag equals the name. Otherwise an AlfaClass is
            // kept when any of its global properties carries that tag, and the break ensures such
            // a class is added only once. The input order is preserved.
            ArrayList a = new ArrayList();
            for (int i = 0; i < array.Count; i++)
            {
                // Every element must implement IIxviDexInfo, otherwise the cast throws.
                if (((QuanoLix.IIxviDexInfo)array[i]).TechInfo.SystemTag == aSrvName)
                {
                    a.Add(array[i]);
                }
                else if (array[i] is AlfaClass)
                {
                    AlfaClass cls = (AlfaClass)array[i];
                    for (int j = 0; j < cls.GlobalProperties.Count; j++)
                    {
                        if (cls.GlobalProperties[j].TechInfo.SystemTag == aSrvName)
                        {
                            a.Add(cls);
                            break;
                        }
                    }
                }
            }
            return a;
        }

        /// <summary>
        /// Get all classes part to a survey
        /// </summary>
        public AlfaClassArray GetAllSurveyClasses()
        {
            // The result is empty when the model has no ALFA_QUESTIONARY class. Removal walks
            // backwards so that removing an element does not shift the indexes still to be
            // visited.
            AlfaClassArray arr = new AlfaClassArray();
            // Get root class 
            AlfaClass cls = ms.FindClassByName("ALFA_QUESTIONARY");
            if (cls != null)
            {
                cls.GetAllChildren(arr);
                // remove classes without tables 
                for (int i = arr.Count - 1; i >= 0; i--)
                {
                    if (!arr[i].HasTable)
                        arr.RemoveAt(i);
                }
            }

            return arr;
        }


        /// <summary>
        /// Function returns all developed survey names
        /// </summary>
        public AlfaStrArray GetAllSurveyNames()
        {
            // Uses the same table filter as GetAllSurveyClasses, but walks backwards, so the names
            // come out in the reverse of GetAllChildren order.
            AlfaStrArray arr = new AlfaStrArray();
            // Get root class 
            AlfaClass cls = ms.FindClassByName("ALFA_QUESTIONARY");
            if (cls != null)
            {
                AlfaClassArray clarr = new AlfaClassArray();
                cls.GetAllChildren(clarr);
                for (int i = clarr.Count - 1; i >= 0; i--)
                {
                    if (clarr[i].HasTable)
                        arr.Add(clarr[i].Name);
                }
            }

            return arr;
        }

        /// <summary>
        /// Function return Briritor survey object by name
        /// </summary>
        public Survey GetSurvey(string aName)
        {
            // Scans from the end and returns the first table-backed class with that exact name. It
            // returns null when the root class or a matching class is missing.
            AlfaClass cls = ms.FindClassByName("ALFA_QUESTIONARY");
            if (cls != null)
            {
                AlfaClassArray clarr = new AlfaClassArray();
                cls.GetAllChildren(clarr);
                for (int i = clarr.Count - 1; i >= 0; i--)
                {
                    if (clarr[i].HasTable && clarr[i].Name == aName)
                        return ReadSurvey(clarr[i]);
                }
            }
            return null;
        }

        /// <summary>
        /// Function returns all found surveys
        /// </summary>
        public SurveyArray GetAllSurveys()
        {
            // ReadSurvey is called once per survey class, so every call rescans all the manager
            // lists for each survey.
            SurveyArray arr = new SurveyArray();
            AlfaClassArray clarr = GetAllSurveyClasses();
            for (int i = 0; i < clarr.Count; i++)
            {
                AlfaClass cls = clarr[i];
                Survey srv = ReadSurvey(cls);
                arr.Add(srv);
            }
            return arr;
        }

        /// <summary>
        /// Function creates and fills with alfa object all possible information
        /// </summary>
        public Survey ReadSurvey(AlfaClass aClass)
        {
            // Each category is filtered from the matching manager list on the survey's TechName,
            // using the SystemTag rules of GetSurveyObjects.
            Survey srv = new Survey(aClass);
            srv.EditViews.Set(GetSurveyObjects(ms.ViewManager.EditViews, srv.TechName));
            srv.Wizards.Set(GetSurveyObjects(ms.ViewManager.Wizards, srv.TechName));
            srv.ObjectViews.Set(GetSurveyObjects(ms.ViewManager.ObjectViews, srv.TechName));
            srv.ClassSettingsArray.Set(GetSurveyObjects(ms.ViewManager.ClassSettingsArray, srv.TechName));

            srv.Enums.Set(GetSurveyObjects(ms.EnumManager.Enums, srv.TechName));
            srv.WorkflowTemplates.Set(GetSurveyObjects(ms.WorkflowManager.DesignTimeTemplates, srv.TechName));
            srv.Reports.Set(GetSurveyObjects(ms.ReportManager.Reports, srv.TechName));
            srv.Publications.Set(GetSurveyObjects(ms.ExpandManager.PublicationManager.Publications, srv.TechName));

            return srv;
        }       


    }


}
