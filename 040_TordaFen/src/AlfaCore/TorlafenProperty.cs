/*
 * Models one property of a model class: its name, value type and a set of flags and settings, from
 * which checks such as Auditable, IsSortable, SupportsSqlUpdate and the translatability properties
 * are derived. The property is persisted in three ways. The binary stream is written by
 * PutIntoStream and read by GetFromStream, which branches on AlfaRunTimeEnv.AdbVersion to decide
 * which fields the stream holds. XML goes through WriteXml/ReadXml with attribute helpers plus
 * child elements, and JSON goes through WriteJson/ReadJson. Set copies another property by writing
 * it to XML in memory and reading it back. Equals, GetHashCode and CompareTo look only at the
 * name.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using QuanoLix;
using Newtonsoft.Json;

namespace AlfaCore
{

	// ******************************************************************************
	// **********        TORLAFEN CLASS PROPERTY PRIMITIVE VALUES                 *******************
	// ******************************************************************************
	/// <summary>
	/// Die Klasse <c>TorlafenProperty</c> kapselt das Modellelement 'Torlafen Klassen Property'.
	/// <para>
	/// 'Torlafen Property' Model-Element Klasse.
	/// Die Klasse <c>TorlafenProperty</c> kapselt das Modellelement 'Torlafen Klassen Property'.
	/// Außerdem dient Sie zur Repräsentation der Eigenschaften elementarer Datenobjekte.
	/// Wird ein Property instanziiert, müssen die Werte aller Attribute der Klasse gesetzt werden.
	/// Properties können über XML persistent gemacht werden.
	/// </para>
	/// </summary>
	public class AlfaProperty : System.IComparable, QuanoLix.IAlfaXmlSerializable, IAlfaJsonSerializable, IIxviDexInfo, IAlfaDesignLightInfo, IAlfaHelpProvider
	{
		// *** XML/JSON *****
		[JsonIgnore]
		public virtual string XmlElementTag => XMLTAG;
		/// <summary>
		/// Element name written through XmlElementTag; Set matches elements against this constant
		/// when reading its in-memory copy back.
		/// </summary>
		public const string XMLTAG = "AlfaProp";

		public const short DEFAULT_BROWSE_WIDTH = 10;
		public const short DEFAULT_PROP_LENGTH = 16;
		/// <summary>
		/// ReadAttributesXml forces Size to this value for every Email property, whatever the Size
		/// attribute says.
		/// </summary>
		public const int EMAILVALUE_SIZE = 512;

		/// <summary>
		/// Null means no default is stored; the DefaultValue getter and CopyDefaultValue then
		/// return a fresh empty value of the current type.
		/// </summary>
		private AlfaValue defaultValue;
		private bool bPersistentInUsrCntx;
		/// <summary>
		/// Carried only through the binary stream; XML and JSON neither write nor read it.
		/// </summary>
		private byte flags;
		private bool bIntegrity;
		private bool bStatic;
		private bool bCheckEmpty;
		private byte extraData;
		private bool bDuplicate;
		/// <summary>
		/// Stays null until ReadXml meets an AlfaMethod child; ReadAttributesXml resets it to null
		/// before each XML read.
		/// </summary>
		private AlfaMethodArray methods;
		private bool bTranslatableMM;
		/// <summary>
		/// Drives Translatable, IsTranslatable and IsAutoTranslatable; its values are written as a
		/// byte in the binary stream and by name in XML.
		/// </summary>
		private DataTranslatableOption dataTranslation;
		private bool bSearchable;
		private AlfaAccessibility accessibility;
		private QuanoLix.Visibility visibility;
		private bool bMandatory;
		private bool bHasFTSSupport;

		private string name = "";
		private string techName = "";
		/// <summary>
		/// Fallback returned by TechNameDefault while techName is empty; it is not persisted in any
		/// of the formats here.
		/// </summary>
		private string defaultTechName = "";
		private string caption = "";
		private string alias = "";
		/// <summary>
		/// Has no accessor; it is only written to and read from the binary stream.
		/// </summary>
		private string dbFieldName = "";
		private string guid = "";
		private AlfaValueType type = AlfaValueType.String;
		private int size = DEFAULT_PROP_LENGTH;
		/// <summary>
		/// Class names for Reference and Relation types. The TypeInfo setter copies into this
		/// instance, but the XML and JSON readers replace the instance.
		/// </summary>
		private AlfaStrArray typeInfo = new AlfaStrArray();
		private string enumInfo = "";
		private int precision = 2;
		private bool bPersistent = true;
		private bool bRefSupport = true;
		private string validator = "";
		private string backReference = "";
		private bool visible = true;
		private PropRights editRights = PropRights.CreateAdd;
		private string unit = "";
		private string comment = "";
		private string validatorMessage = "";
		private short browseWidth = DEFAULT_BROWSE_WIDTH;
		private IxviDexInfo techInfo = new IxviDexInfo(true, true);
		private string helpFile = "";
		private string hint = "";
		/// <summary>
		/// A negative value means the property is not a counter; IsCounter needs an Integer type
		/// and a value of 0 or more.
		/// </summary>
		private int counterStart = -1;
		private bool bCachedDef = true;

		/// <summary>
		/// IsNameValid rejects names that exactly equal one of these entries; the match is
		/// case-sensitive, so "Refstr" passes this check.
		/// </summary>
		private static readonly string[] _reservedNames = { "ALFA_INSTID", "INSTGUID", "REFSTR", "MANDATEMASK", "COMPANYID" };

		/// <summary>
		/// Any occurrence of one of these characters anywhere in a name makes IsNameValid return
		/// false, including whitespace and line breaks.
		/// </summary>
		private static readonly char[] _invalidNameChars =
		{
			' ', '*', ',', '.', '-', ';', '(', ')', '[', ']', '{', '}', '/', '\\', '#', '\'', '<', '>', '|', '+',
			'%', '&', '$', '"', '§', '!', '=', '\r', '\n', '\t', ':', '?'
		};

		public bool AutomaticallyManaged { get; set; } = false;

		public bool IsEncrypted { get; set; } 

		public bool EnableForDataCaptureTemplates { get; set; } = false;

		/// <summary>
		/// The built-in icon kind the property is shown with (one of DefaultImageTypes: owner, me, owners,
		/// owned); empty for none. The data capture templates give such columns their owner help texts.
		/// </summary>
		public string DefaultIcon { get; set; } = "";

		public bool HasRichText { get; set; } = false;

		/// <summary>
		/// ReadAttributesXml resets this to NoAccess before reading, and the JSON reader falls back
		/// to NoAccess when the text does not parse.
		/// </summary>
		public PropAccessRight AccessRight { get; set; } = PropAccessRight.NoAccess;

		public bool IsShadow { get; set; } = false;

		/// <summary>
		/// Not written by any of the serializers in this class.
		/// </summary>
		[JsonIgnore]
		public AlfaPropertyLocalSettings PropertyLocalSettings_DesignTime { get; set; } = null;

		public bool HideSelector { get; set; } = false;

		public bool EnableDependingRangeQuery { get; set; } = false;

		/// <summary>
		/// Only the constructors and the binary, XML and JSON readers change this; callers cannot
		/// set it directly.
		/// </summary>
		public bool IsCalculated { get; private set; } = false;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		/// <summary>
		/// Always returns AlfaReference.Empty, and the setter discards whatever it is given.
		/// </summary>
		[JsonIgnore]
		public AlfaReference Reference
		{
			get { return AlfaReference.Empty; }
			set { }
		}

		[JsonIgnore]
		public bool CachedDef
		{
			get { return bCachedDef; }
			set { bCachedDef = value; }
		}

		[JsonIgnore]
		public string PrintName => name;

		public string TechName
		{
			get { return techName; }
			set { techName = value; }
		}

		/// <summary>
		/// Reads and writes the same techName field as TechName.
		/// </summary>
		public string PartialTechName_DesignTime
		{
			get { return techName; }
			set { techName = value; }
		}

		/// <summary>
		/// Technischer Name, oder der Vorgabewert falls kein technischer Name gesetzt ist.
		/// </summary>
		[JsonIgnore]
		public string TechNameDefault
		{
			// Example: with techName "" and defaultTechName "KD_NR" the result is "KD_NR"; once
			// techName is "KUNDE" that is returned instead.
			get
			{
				if (techName != "")
					return techName;
				return defaultTechName;
			}
			// The setter writes the fallback, not techName, so assigning and then reading can
			// return a different value while techName is set.
			set { defaultTechName = value; }
		}

		public string Validator
		{
			get { return validator; }
			set { validator = value; }
		}

		public AlfaValueType Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Reinterprets the same type field through another enum by casting; no check is made that
		/// the value is a member of either enum.
		/// </summary>
		[JsonIgnore]
		public AlfaCustomValueType CustomValueType
		{
			get { return (AlfaCustomValueType)type; }
			set { type = (AlfaValueType)value; }
		}

		[JsonIgnore]
		public AlfaCustomValueTypeCalculatedClassProperty CustomValueTypeCalculatedClassProperty
		{
			get { return (AlfaCustomValueTypeCalculatedClassProperty)type; }
			set { type = (AlfaValueType)value; }
		}

		public bool IsPersistent
		{
			get { return bPersistent; }
			set { bPersistent = value; }
		}

		public bool IsPersistentInUsrCntx
		{
			get { return bPersistentInUsrCntx; }
			set { bPersistentInUsrCntx = value; }
		}

		public bool HasRefSupport
		{
			get { return bRefSupport; }
			set { bRefSupport = value; }
		}

		public string Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public string Alias
		{
			get { return alias; }
			set { alias = value; }
		}

		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}

		public string BackReference
		{
			get { return backReference; }
			set { backReference = value; }
		}

		public int Size
		{
			get { return size; }
			set { size = value; }
		}

		public int Precision
		{
			get { return precision; }
			set { precision = value; }
		}

		public bool Mandatory
		{
			get { return bMandatory; }
			set { bMandatory = value; }
		}

		public AlfaStrArray TypeInfo
		{
			get { return typeInfo; }
			// Copies the entries into the existing list rather than storing the caller's instance.
			set { typeInfo.Set(value); }
		}

		[JsonIgnore]
		public string TypeInfoAsString
		{
			get { return typeInfo.ToCommaString(); }
			// The setter ignores its value; the string is only derived from typeInfo.
			set { }
		}

		/// <summary>
		/// Liefert true falls der Datentyp ein Datums- oder Zeittyp ist.
		/// </summary>
		[JsonIgnore]
		public bool IsDateTime => type == AlfaValueType.Date || type == AlfaValueType.DateTime || type == AlfaValueType.Time;

		/// <summary>
		/// Kopie des Vorgabewertes, oder ein leerer Wert des Datentyps.
		/// </summary>
		public AlfaValue DefaultValue
		{
			// Returns a new value of the current Type filled from the stored default, so callers
			// cannot change the stored default through the result. If Type changed after the
			// default was set, the copy takes the new type.
			get
			{
				if (defaultValue == null)
					return AlfaValue.MakeValue(Type);
				AlfaValue copy = AlfaValue.MakeValue(Type);
				copy.Set(defaultValue);
				return copy;
			}
			set
			{
				// An undefined value clears the default, and null is stored as null. Any other
				// value is stored as the same instance without copying, unlike SetDefaultValue,
				// which copies.
				if (value != null && !value.Defined())
				{
					defaultValue = null;
					return;
				}
				defaultValue = value;
			}
		}

		[JsonIgnore]
		public string DefaultValueString
		{
			get
			{
				// An empty string stands for "no default".
				if (defaultValue == null)
					return "";
				return defaultValue.ToString();
			}
			set
			{
				// Null or empty text clears the default. Otherwise the text is parsed by Set into
				// a new value of the current Type, so Type must be set before this string.
				if (string.IsNullOrEmpty(value))
				{
					defaultValue = null;
					return;
				}
				defaultValue = AlfaValue.MakeValue(Type);
				defaultValue.Set(value);
			}
		}

		public bool IsVisible
		{
			get { return visible; }
			set { visible = value; }
		}

		[JsonIgnore]
		public PropRights EditRights
		{
			get { return editRights; }
			set { editRights = value; }
		}

		[JsonIgnore]
		public string Unit
		{
			get { return unit; }
			set { unit = value; }
		}

		public string Comment
		{
			get { return comment; }
			set { comment = value; }
		}

		public string ValidatorMessage
		{
			get { return validatorMessage; }
			set { validatorMessage = value; }
		}

		public string Hint
		{
			get { return hint; }
			set { hint = value; }
		}

		[JsonIgnore]
		public short BrowseWidth
		{
			get { return browseWidth; }
			set { browseWidth = value; }
		}

		[JsonIgnore]
		public byte Flags
		{
			get { return flags; }
			set { flags = value; }
		}

		public bool IsIntegrity
		{
			get { return bIntegrity; }
			set { bIntegrity = value; }
		}

		public bool IsStatic
		{
			get { return bStatic; }
			set { bStatic = value; }
		}

		[JsonIgnore]
		public bool IsNotAudiatableContainer =>
			IsPersistent && !IsStatic &&
			(type == AlfaValueType.Bindata || type == AlfaValueType.Picture || type == AlfaValueType.ByteArray);

		/// <summary>
		/// Liefert true falls Änderungen der Property auditiert werden können.
		/// </summary>
		[JsonIgnore]
		public bool Auditable
		{
			get
			{
				// Persistence, static, shadow and calculated properties are checked first, so for
				// example a static String property is not auditable.
				if (!IsPersistent || IsStatic || IsShadow || IsCalculated)
					return false;

				// A Relation without reference support is auditable. A Relation with reference
				// support falls through to the list below, which does not contain Relation, and so
				// returns false.
				if (type == AlfaValueType.Relation && !HasRefSupport)
					return true;

				return type == AlfaValueType.Boolean || type == AlfaValueType.Date || type == AlfaValueType.Time ||
					type == AlfaValueType.Integer || type == AlfaValueType.Real || type == AlfaValueType.Reference ||
					type == AlfaValueType.String || type == AlfaValueType.String || type == AlfaValueType.Text ||
					type == AlfaValueType.DateTime || type == AlfaValueType.Reference || type == AlfaValueType.Email;
			}
		}

		[JsonIgnore]
		public bool IsCheckEmpty
		{
			get { return bCheckEmpty; }
			set { bCheckEmpty = value; }
		}

		[JsonIgnore]
		public byte ExtraData
		{
			get { return extraData; }
			set { extraData = value; }
		}

		[JsonIgnore]
		public bool IsDuplicatable
		{
			get { return bDuplicate; }
			set { bDuplicate = value; }
		}

		public string EnumInfo
		{
			get { return enumInfo; }
			set { enumInfo = value; }
		}

		public AlfaMethodArray Methods
		{
			get { return methods; }
			set { methods = value; }
		}

		[JsonIgnore]
		public bool Translatable => dataTranslation != DataTranslatableOption.None;

		public DataTranslatableOption DataTranslation
		{
			get { return dataTranslation; }
			set { dataTranslation = value; }
		}

		public bool TranslatableMM
		{
			get { return bTranslatableMM; }
			set { bTranslatableMM = value; }
		}

		public int CounterStart
		{
			get { return counterStart; }
			set { counterStart = value; }
		}

		[JsonIgnore]
		public bool IsTranslatable => (type == AlfaValueType.Text || type == AlfaValueType.String) && DataTranslation != DataTranslatableOption.None;

		[JsonIgnore]
		public bool IsAutoTranslatable => (type == AlfaValueType.Text || type == AlfaValueType.String) && DataTranslation == DataTranslatableOption.ManualAndAutomated;

		/// <summary>
		/// ReadAttributesXml and GetFromStream clear bTranslatableMM when IsTranslatable is true,
		/// so the two are kept apart after loading.
		/// </summary>
		[JsonIgnore]
		public bool IsTranslatableMM => (type == AlfaValueType.Text || type == AlfaValueType.String) && bTranslatableMM;

		public bool Searchable
		{
			get { return bSearchable; }
			set { bSearchable = value; }
		}

		public bool HasFullTextSearchSupport
		{
			get { return bHasFTSSupport; }
			set { bHasFTSSupport = value; }
		}

		public AlfaAccessibility Accessibility
		{
			get { return accessibility; }
			set { accessibility = value; }
		}

		[JsonIgnore]
		public bool IsPublic => accessibility == AlfaAccessibility.Public;

		[JsonIgnore]
		public bool IsProtected => accessibility == AlfaAccessibility.Protected;

		[JsonIgnore]
		public bool IsPrivate => accessibility == AlfaAccessibility.Private;

		public QuanoLix.Visibility Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		public string HelpFile
		{
			get { return helpFile; }
			set { helpFile = value; }
		}

		public bool IsMassUpdateDisabled { get; set; }

		public AlfaStrArray Group { get; set; } = new AlfaStrArray();

		public string Selector { get; set; } = string.Empty;


		public AlfaStrArray SelectableClasses { get; set; } = new AlfaStrArray();

		public string RangeAsNativeQuery { get; set; } = string.Empty;

		public string RangeAsBriritorQuery { get; set; }  = string.Empty;

		public string CalculationSQLQuery { get; set; } = string.Empty;

		// *** XML ********************
		public AlfaProperty()
		{
		}

		/// <summary>
		/// Example: an Integer with counterStart 0 is a counter; the same property with -1, or a
		/// String with 5, is not.
		/// </summary>
		[JsonIgnore]
		public bool IsCounter => type == AlfaValueType.Integer && !(counterStart < 0);

		/// <summary>
		/// Übernahme der Werte aus einem anderen Property
		/// </summary>
		public void Set(AlfaProperty srcProp)
		{
			// Copies by writing srcProp to XML in memory and reading it into this instance. Only
			// what WriteAttributesXml writes and ReadXml reads is copied. Fields that are not read
			// from XML, such as unit, flags, browseWidth, editRights and SelectableClasses, keep
			// this instance's values.
			MemoryStream stream = new MemoryStream(1024);
			AlfaXmlWriter writer = new AlfaXmlWriter(stream, System.Text.Encoding.UTF8);

			writer.WriteStartDocument();
			srcProp.WriteXml(writer);
			writer.WriteEndDocument();
			writer.Flush();

			// The stream is rewound so the reader starts at the beginning of the document just
			// written.
			stream.Position = 0;
			XmlTextReader reader = new XmlTextReader(stream);
			// **** < LOOP > ****
			while (reader.Read())
			{
				// Only the first TorlafenProp element is read; any further content is ignored.
				if (reader.NodeType == XmlNodeType.Element && reader.Name.CompareTo(XMLTAG) == 0)
				{
					// ReadXml reads through the element's end tag, so the loop stops after the
					// first match.
					ReadXml(reader);
					break;
				}
			} // while
			// Both wrapper objects are closed after reading.
			writer.Close();
			reader.Close();
		}

		/// <summary>
		/// Erzeugung eines TorlafenProperty Objectes.
		/// </summary>
		/// <param name="aName">
		/// Name des Propertys.
		/// </param>
		public AlfaProperty(string aName)
		{
			// Type and all other fields keep their initializer values, so Type is String.
			name = aName;
			IsCalculated = false;
		}

		/// <summary>
		/// Erzeugung eines TorlafenProperty Objectes.
		/// </summary>
		/// <param name="aName">
		/// Name des Propertys.
		/// </param>
		/// <param name="aType">
		/// Datentyp des Propertys.
		/// </param>
		public AlfaProperty(string aName, AlfaValueType aType, bool isCalculated)
		{
			// The only public way to create a calculated property; IsCalculated otherwise only
			// changes through the readers.
			name = aName;
			type = aType;
			IsCalculated = isCalculated;
		}


		/// <summary>
		/// Überladener Vergleichsoperator.
		/// </summary>
		/// <param name="anObj">
		/// Das zu vergleichende Datenobject.
		/// </param>
		public override bool Equals(object anObj)
		{
			// Null is never equal.
			if (anObj == null)
				return false;

			// A plain string is also accepted and compared with the name ordinally and
			// case-sensitively, so prop.Equals("Kunde") can be true while "Kunde".Equals(prop) is
			// false.
			string Str = anObj as string;
			if (Str != null)
				return name.Equals(Str);

			// Two properties are equal when their names are equal; type and all other settings are
			// ignored.
			AlfaProperty aProp = anObj as AlfaProperty;
			if (aProp != null)
				return name.Equals(aProp.Name);

			return false;
		}

		#region TorlafenProperty Members

		/// <summary>
		/// Generiert hashcode für TorlafenProperty.
		/// </summary>
		public override int GetHashCode()
		{
			// Uses only the name, matching Equals for property-to-property comparisons.
			return Name.GetHashCode();
		}
		#endregion

		/// <summary>
		/// Namensvergleich des Propertys.
		/// </summary>
		/// 
		public int CompareTo(object aProp)
		{
			// The argument is cast to AlfaProperty, so any other object type throws
			// InvalidCastException; the comparison is culture-sensitive.
			return this.Name.CompareTo(((AlfaProperty)aProp).Name);
		}

		/// <summary>
		/// Namensvergleich des Propertys.
		/// </summary>
		/// 
		public int CompareTo(object aProp, bool ignoreCase)
		{
			// Same as CompareTo(object), with case optionally ignored by String.Compare.
			return String.Compare(this.Name, ((AlfaProperty)aProp).Name, ignoreCase);
		}

		public void CreateGuid()
		{
			// Overwrites any existing guid.
			guid = AlfaGuid.New();
		}

		/// <summary>
		/// Prüft ob ein Name als Property-Name zulässig ist.
		/// </summary>
		public static bool IsNameValid(string aName)
		{
			// Example: "1Kunde" fails on the first character, "Kunde Nr" fails on the space,
			// "COMPANYID" fails as reserved, and "Kunde_Nr" passes because '_' is not in the
			// invalid list. A null name throws.
			if (aName.Length == 0 || !char.IsLetter(aName[0]))
				return false;

			if (_reservedNames.Contains(aName))
				return false;

			return aName.IndexOfAny(_invalidNameChars) < 0;
		}

		/// <summary>
		/// Prüft ob das übergebene Property als Referenz-Property mit diesem kompatibel ist.
		/// </summary>
		public bool IsRefPropertyCompatible(AlfaProperty aProp)
		{
			// Differing types are never compatible.
			if (type != aProp.Type)
				return false;

			bool isRelation = type == AlfaValueType.Relation;
			bool isReferenceKind = isRelation || type == AlfaValueType.Reference;

			// For a Relation, both sides must agree on reference support; with reference support
			// the names must also match.
			if (isRelation && HasRefSupport != aProp.HasRefSupport)
				return false;

			if (isRelation && HasRefSupport && name != aProp.name)
				return false;

			// For Reference and Relation, both must be shadow or both non-shadow; shadows also
			// need the same BackReference and the same TypeInfo.
			if (isReferenceKind && IsShadow != aProp.IsShadow)
				return false;

			if (isReferenceKind && IsShadow)
			{
				if (BackReference != aProp.BackReference)
					return false;
				if (!HasSameTypeInfo(TypeInfo, aProp.TypeInfo))
					return false;
			}

			return true;
		}

		private static bool HasSameTypeInfo(AlfaStrArray left, AlfaStrArray right)
		{
			// Two null lists count as equal and one null list as different; otherwise entries are
			// compared in order, so ["A","B"] differs from ["B","A"].
			if (left is null || right is null)
				return ReferenceEquals(left, right);
			return left.SequenceEqual(right);
		}

		/// <summary>
		/// Technical names follow exactly the rules for property names.
		/// </summary>
		public static bool IsTechNameValid(string aName)
		{
			return IsNameValid(aName);
		}

		/// <summary>
		/// Fügt eine Typinformation hinzu, falls sie noch nicht enthalten ist.
		/// </summary>
		public bool AddTypeInfo(string aStr)
		{
			// Recreates the list if it is null before adding.
			if (typeInfo == null)
				typeInfo = new AlfaStrArray();
			return typeInfo.Adjoin(aStr);
		}

		/// <summary>
		/// Setzt den Vorgabewert als Kopie des übergebenen Wertes.
		/// </summary>
		public void SetDefaultValue(AlfaValue aValue)
		{
			// Null clears the default. Any other value is copied into a new value of the current
			// type, and unlike the DefaultValue setter an undefined value is stored too.
			if (aValue == null)
			{
				defaultValue = null;
				return;
			}
			defaultValue = AlfaValue.MakeValue(type);
			if (defaultValue != null)
				defaultValue.Set(aValue);
		}

		/// <summary>
		/// Liefert eine Kopie des Vorgabewertes, oder einen leeren Wert des Datentyps.
		/// </summary>
		public AlfaValue CopyDefaultValue()
		{
			// GetCopy keeps the stored value's own type, while the DefaultValue getter builds the
			// copy in the current Type.
			if (defaultValue != null)
				return defaultValue.GetCopy();
			return AlfaValue.MakeValue(type);
		}

		/// <summary>
		/// Erzeugt einen leeren Wert des Datentyps mit der Genauigkeit des Propertys.
		/// </summary>
		public AlfaValue MakeValue()
		{
			// Real and RealArray values take this property's precision, so a Real property with
			// precision 4 yields a value with Precision 4. GetFromStream relies on this for stored
			// defaults.
			AlfaValue value = AlfaValue.MakeValue(type);
			if (type == AlfaValueType.Real)
				((AlfaRealValue)value).Precision = precision;
			if (type == AlfaValueType.RealArray)
				((AlfaRealCValue)value).Precision = precision;
			return value;
		}

		[JsonIgnore]
		public bool IsMandateMask => name.CompareTo("MANDATEMASK") == 0;

		/// <summary>
		/// Prüft ob der Datentyp eine Referenz oder Relation ist.
		/// </summary>
		public bool IsReference()
		{
			// Unlike IsRerefenceKindPropertyType, KeyValue does not count here.
			return type == AlfaValueType.Reference || type == AlfaValueType.Relation;
		}

		/// <summary>
		/// Prüft ob Datentyp ein Container ist.
		/// </summary>
		/// <returns>
		/// True falls das Datenobjekt ein Container ist, sonst false.
		/// </returns>
		public bool IsContainer()
		{
			// Relies on the enum order: every value from ByteArray, the first array code, upward
			// counts as a container.
			if (type >= AlfaValueType.ByteArray)
				return true;
			// Types below ByteArray in the enum are not containers.
			return false;
		}
		/// <summary>
		/// Prüft ob die Datenobjekte SQL-Update unterstützen.
		/// </summary>
		/// <returns>
		/// True falls das Datenobjekt Sql-Update unterstützt, falls nicht wird false zurückgegeben
		/// </returns>
		public bool SupportsSqlUpdate()
		{
			// Static or non-persistent properties never support SQL update.
			if (IsStatic || !IsPersistent)
				return false;

			// Compared with SupportsSqlSearch, Text is missing from this list, so Text columns can
			// be searched but not updated through this path.
			if (type == AlfaValueType.String || type == AlfaValueType.Boolean ||
				type == AlfaValueType.Integer || type == AlfaValueType.Real ||
				type == AlfaValueType.Reference || type == AlfaValueType.Email ||
				IsDateTime || type == AlfaValueType.Reference)
				return true;
			return false;
		}
		/// <summary>
		/// Prüft ob die Datenobjekte SQL-Search unterstützen.
		/// </summary>
		/// <returns>
		/// True falls das Datenobjekt Sql-Search unterstützt, falls nicht wird false zurückgegeben
		/// </returns>
		public bool SupportsSqlSearch()
		{
			// Same rules as SupportsSqlUpdate, except that Text is also accepted.
			if (IsStatic || !IsPersistent)
				return false;

			if (type == AlfaValueType.String || type == AlfaValueType.Boolean ||
				type == AlfaValueType.Integer || type == AlfaValueType.Real ||
				type == AlfaValueType.Reference || type == AlfaValueType.Text ||
				type == AlfaValueType.String || type == AlfaValueType.Email ||
				IsDateTime || type == AlfaValueType.Reference)
				return true;
			return false;
		}
		/// <summary>
		/// Prüft ob der Datentyp einfachen Datentypen wie Zeichenkette, Zahlen entspricht.
		/// </summary>
		/// <returns>
		/// True falls der Datentyp des einfachen Datentyp entspricht, sonst false.
		/// </returns>
		public bool IsSimple()
		{
			// Only the value type is checked; persistence and static flags play no part here.
			if (type == AlfaValueType.String || type == AlfaValueType.Boolean ||
				type == AlfaValueType.Integer || type == AlfaValueType.Real ||
				type == AlfaValueType.Text || type == AlfaValueType.String ||
				type == AlfaValueType.Reference || type == AlfaValueType.Email ||
				IsDateTime)
				return true;
			return false;
		}
		/// <summary>
		/// Prüft ob der Datentyp reine Zahlenfeldern wie Datum, Zeit entspricht.
		/// </summary>
		/// <returns>
		/// True falls der Datentyp des reinen Zahlenfeldern entspricht, sonst false.
		/// </returns>
		public bool IsNumeric()
		{
			// The same check decides whether WriteAttributesXml writes the Precision attribute.
			return Utils.IsNumericType(type);
		}

		/// <summary>
		/// Prüft ob der Datentyp Text ist.
		/// </summary>
		/// <returns>
		/// True falls der Datentyp Text ist, sonst false.
		/// </returns>
		public bool IsText()
		{
			return (this.type == AlfaValueType.Text);
		}

		// **** IsSortable ***********************
		/// <summary>
		/// Liefert true falls die Property sortiert werden kann.
		/// </summary>
		public bool IsSortable
		{
			get
			{
				// Needs a persistent, non-static property; Text, containers and Relation are not
				// sortable.
				if (!IsStatic && IsPersistent)
				{
					if (type == AlfaValueType.String || type == AlfaValueType.Integer || type == AlfaValueType.Email || type == AlfaValueType.Real ||
					   type == AlfaValueType.Boolean || type == AlfaValueType.Reference || IsDateTime)
					{
						return true;
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Liefert den druckbaren Namen des Datentypes.
		/// </summary>
		public string TypePrintName()
		{
			// Example: a Reference with TypeInfo ["Kunde","Auftrag"] gives "Kunde, Auftrag"; a
			// Relation with an empty list gives "Array of References"; a Relation with ["Kunde"]
			// gives "Array of Kunde". Other types use AlfaValue.TypeToString.
			string buf = "";

			if (type == AlfaValueType.Reference)
			{
				if (typeInfo.Count == 0)
					buf = "Reference";
				else
					for (int i = 0; i < typeInfo.Count; i++)
					{
						if (i > 0) buf += ", ";
						buf += typeInfo[i];
					}
				return buf;
			}
			if (type == AlfaValueType.Relation)
			{
				if (typeInfo.Count == 0)
					buf = "References";
				else
					for (int i = 0; i < typeInfo.Count; i++)
					{
						if (i > 0) buf += ", ";
						buf += typeInfo[i];
					}
				buf = "Array of " + buf;
				return buf;
			}
			return AlfaValue.TypeToString(type);
		}
		/// <summary>
		/// Hilfsfunktion für Entwickler zur Darstellung der Property.
		/// </summary>
		public string DebugImage()
		{
			// Lines are separated by '\n'; TypeInfo is only listed for Reference and Relation.
			string buf = "Name:\t\t" + name + "\n";
			buf += "Type:\t\t" + AlfaValue.TypeToString(type) + "\n";
			if (type == AlfaValueType.Reference || type == AlfaValueType.Relation)
				buf += "TypeInfo:\t" + typeInfo.ToString() + "\n";
			buf += "Size:\t\t" + size + "\n";
			return buf;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// The name alone, so ToString agrees with Equals and CompareTo.
			return this.name;
		}

		// ***** < INFO:PERSISTENCE > *********************************************************
		/// <summary>
		/// Konvertiert die Klasse in einen BinaryStream.
		/// </summary>		
		public virtual void PutIntoStream(BinaryWriter aWriter)
		{
			// Writes fields by position in a fixed order with no version stamp of its own.
			// GetFromStream must read them in the same order, so any new field goes at the end
			// here and needs a matching version-guarded read there.
			aWriter.Write(name);
			aWriter.Write(techName);
			aWriter.Write((byte)type);
			typeInfo.PutIntoStream(aWriter);
			// Written although no accessor sets it; the reader consumes it at the same position.
			aWriter.Write(dbFieldName);			//leer
			aWriter.Write(unit);
			aWriter.Write(flags);
			aWriter.Write(bIntegrity);
			aWriter.Write(precision);
			aWriter.Write(size);
			aWriter.Write(comment);
			aWriter.Write(validator);
			aWriter.Write(browseWidth);
			aWriter.Write(bPersistent);         // <-- neu
			aWriter.Write(bPersistentInUsrCntx);// <-- neu
			aWriter.Write(backReference);
			aWriter.Write(visible);
			aWriter.Write((byte)editRights);
			// Constant placeholder byte that keeps later fields in place; GetFromStream reads and
			// discards it.
			aWriter.Write((byte)0);			// bDontTranslate=0
			aWriter.Write(enumInfo);
			// A 0/1 marker comes before the default value, so the reader knows whether a value
			// follows.
			byte hasDefaultValue = (byte)(defaultValue == null ? 0 : 1);
			aWriter.Write(hasDefaultValue);
			if (defaultValue != null)
				defaultValue.PutIntoStream(aWriter);
			aWriter.Write(bRefSupport);         // <-- neu
			aWriter.Write(bDuplicate);          // <-- neu
			aWriter.Write(bStatic);             // <-- neu
			aWriter.Write(bCheckEmpty);
			aWriter.Write(guid);
			aWriter.Write(alias);
			aWriter.Write((byte)accessibility);
			aWriter.Write((byte)visibility);
			aWriter.Write(bSearchable);
			aWriter.Write(caption);
			techInfo.PutIntoStream(aWriter);
			aWriter.Write(helpFile);
			aWriter.Write(hint);
			// Group is joined with commas and split on ',' when read, so a group name that
			// contains a comma comes back as several entries.
			aWriter.Write(Group.ToCommaString());
			aWriter.Write(counterStart);
			aWriter.Write(bMandatory);
			aWriter.Write(bTranslatableMM);
			// DataTranslation is written as a byte right after bTranslatableMM, which is the
			// position where newer streams read it.
			aWriter.Write((byte)DataTranslation);
			//FullTextSearch
			aWriter.Write(bHasFTSSupport);
			aWriter.Write(AutomaticallyManaged);
			aWriter.Write(IsEncrypted);
			aWriter.Write(IsMassUpdateDisabled);
			aWriter.Write(EnableForDataCaptureTemplates);
			aWriter.Write(validatorMessage);
			aWriter.Write(HasRichText);
			aWriter.Write((byte)AccessRight);
            aWriter.Write(IsShadow);
            aWriter.Write(RangeAsBriritorQuery);
            aWriter.Write(RangeAsNativeQuery);
            aWriter.Write(SelectableClasses.ToCommaString());
            aWriter.Write(EnableDependingRangeQuery);
            aWriter.Write(Selector);
            aWriter.Write(HideSelector);
            aWriter.Write(IsCalculated);
            // The query is only present when the property is calculated; the reader applies the
            // same condition.
            if (IsCalculated)
            {
                aWriter.Write(CalculationSQLQuery);
            }
        }
		/// <summary>
		/// Konvertiert den BinaryStream in die Klasse.
		/// </summary>		
		public virtual void GetFromStream(BinaryReader aReader)
		{
			// Every read is positional, and AlfaRunTimeEnv.AdbVersion decides which fields the
			// stream holds. A field whose read is skipped for the current version keeps whatever
			// value this instance already had.
			name = aReader.ReadString();
			if (AlfaRunTimeEnv.AdbVersion >= 519)
				techName = aReader.ReadString();
			type = (AlfaValueType)aReader.ReadByte();
			// Cleared first so entries read from the stream do not add to earlier ones.
			typeInfo.Clear();
			typeInfo.GetFromStream(aReader);
			dbFieldName = aReader.ReadString();
			unit = aReader.ReadString();
			flags = aReader.ReadByte();
			bIntegrity = aReader.ReadBoolean();
			precision = aReader.ReadInt32();
			size = aReader.ReadInt32();
			comment = aReader.ReadString();
			validator = aReader.ReadString();
			browseWidth = aReader.ReadInt16();
			// Older layouts carry legacy flags before bPersistent that are read and dropped: three
			// booleans from 502 up to 505, two below 502.
			if (AlfaRunTimeEnv.AdbVersion < 506)
			{
				aReader.ReadBoolean(); // bPersistent
				aReader.ReadBoolean(); // bVisible
				if (AlfaRunTimeEnv.AdbVersion >= 502)
					aReader.ReadBoolean();         		//bIndexed
			}
			bPersistent = aReader.ReadBoolean();        // <-- neu
			// Streams at version 500 or below have no user-context flag.
			if (AlfaRunTimeEnv.AdbVersion > 500)
				bPersistentInUsrCntx = aReader.ReadBoolean();     // <-- neu
			backReference = aReader.ReadString();
			visible = aReader.ReadBoolean();
			editRights = (PropRights)aReader.ReadByte();
			// Placeholder byte matching the constant that PutIntoStream writes.
			aReader.ReadByte();                         // bDontTranslate
			enumInfo = aReader.ReadString();
			// MakeValue uses the type and precision already read above, so the default is created
			// in the stored type with the stored precision.
			if (aReader.ReadByte() == 1)
			{
				defaultValue = MakeValue();
				defaultValue.GetFromStream(aReader);
			}
			bRefSupport = aReader.ReadBoolean();        // <-- neu
			bDuplicate = aReader.ReadBoolean();         // <-- neu
			bStatic = aReader.ReadBoolean();        	// <-- neu
			bCheckEmpty = aReader.ReadBoolean();
			guid = aReader.ReadString();
			alias = aReader.ReadString();

			// In this version range a boolean maps to Manual or None. From 10020004 the option is
			// read as a byte further down instead.
			if (AlfaRunTimeEnv.AdbVersion > 50 && AlfaRunTimeEnv.AdbVersion < 10020004)
			{
				if (aReader.ReadBoolean())
					DataTranslation = DataTranslatableOption.Manual;
				else
					DataTranslation = DataTranslatableOption.None;
			}

			// The accessibility byte is always present, but it only counts above version 502.
			if (AlfaRunTimeEnv.AdbVersion > 502)
				accessibility = (AlfaAccessibility)aReader.ReadByte();
			else
				aReader.ReadByte();

			// Streams at 510 or below have no visibility byte at all.
			if (AlfaRunTimeEnv.AdbVersion > 510)
				visibility = (QuanoLix.Visibility)aReader.ReadByte();

			// Older layouts carry a fixed block of 119 bytes that is skipped.
			if (AlfaRunTimeEnv.AdbVersion <= 506)
				aReader.ReadBytes(119);

			if (AlfaRunTimeEnv.AdbVersion > 507)
				bSearchable = aReader.ReadBoolean();
			if (AlfaRunTimeEnv.AdbVersion > 508)
				caption = aReader.ReadString();
			if (AlfaRunTimeEnv.AdbVersion > 511)   // #### 512 ### läuft noch nicht! ####
				techInfo.GetFromStream(aReader);
			if (AlfaRunTimeEnv.AdbVersion >= 523)
				helpFile = aReader.ReadString();

			// Hint and group arrive together. A blank group string leaves the current Group
			// unchanged; "A,B" becomes a new list ["A","B"].
			if (AlfaRunTimeEnv.AdbVersion >= 527)
			{
				hint = aReader.ReadString();
				var tempGroup = aReader.ReadString();
				if (!string.IsNullOrWhiteSpace(tempGroup))
				{
					Group = new AlfaStrArray();
					Group.AddRange(tempGroup.Split(','));
				}
			}
			if (AlfaRunTimeEnv.AdbVersion >= 600)
				this.counterStart = aReader.ReadInt32();
			if (AlfaRunTimeEnv.AdbVersion >= 602)
				bMandatory = aReader.ReadBoolean();
			if (AlfaRunTimeEnv.AdbVersion >= 802)
				bTranslatableMM = aReader.ReadBoolean();

			// Runs before the DataTranslation byte of newer streams is read below, so it uses the
			// value from the boolean branch above or the value held before this call.
			if (this.IsTranslatable)
				bTranslatableMM = false;

			if (AlfaRunTimeEnv.AdbVersion >= 10020004)
				DataTranslation = (DataTranslatableOption)aReader.ReadByte();

			if (AlfaRunTimeEnv.AdbVersion >= 803)
				bHasFTSSupport = aReader.ReadBoolean();

			if (AlfaRunTimeEnv.AdbVersion >= 980002)
				AutomaticallyManaged = aReader.ReadBoolean();

			// Streams of exactly this version hold one extra byte, which is discarded.
			if (AlfaRunTimeEnv.AdbVersion == 10020000)
				aReader.ReadByte();

			if (AlfaRunTimeEnv.AdbVersion >= 10020005)
				IsEncrypted = aReader.ReadBoolean();

			if (AlfaRunTimeEnv.AdbVersion >= 10030001)
				IsMassUpdateDisabled = aReader.ReadBoolean();

			if (AlfaRunTimeEnv.AdbVersion >= 10040000)
				EnableForDataCaptureTemplates = aReader.ReadBoolean();

			if (AlfaRunTimeEnv.AdbVersion >= 10060005)
				validatorMessage = aReader.ReadString();

			if (AlfaRunTimeEnv.AdbVersion > 10110000)
				HasRichText = aReader.ReadBoolean();
#pragma warning disable SC901 // Reached in versions of ADB Management Studio which require different handling.
			// At exactly 10110003 the AccessRight byte is read only when the file's product
			// version is not AlfaProductVersions.V10113.
			if (AlfaRunTimeEnv.AdbVersion == 10110003 && AlfaProductVersion.AdbFileProduct != AlfaProductVersions.V10113)
				AccessRight = (PropAccessRight)aReader.ReadByte();
#pragma warning restore SC901

			if (AlfaRunTimeEnv.AdbVersion > 10110003)
			{
				AccessRight = (PropAccessRight)aReader.ReadByte();
            }

            if (AlfaRunTimeEnv.AdbVersion >= 11050002)
                IsShadow = aReader.ReadBoolean();

            if (AlfaRunTimeEnv.AdbVersion >= 11070001)
            {
                RangeAsBriritorQuery = aReader.ReadString();
                RangeAsNativeQuery = aReader.ReadString();
            }

            if (AlfaRunTimeEnv.AdbVersion >= 11070005)
            {
                // An empty string leaves SelectableClasses unchanged; otherwise the
                // comma-separated names replace the list.
                var tempSelectableClasses = aReader.ReadString();
                if (!string.IsNullOrEmpty(tempSelectableClasses))
                {
                    SelectableClasses = new AlfaStrArray(tempSelectableClasses, ",");
                }
            }

            if (AlfaRunTimeEnv.AdbVersion >= 11080001)
            {
                EnableDependingRangeQuery = aReader.ReadBoolean();
            }

            if (AlfaRunTimeEnv.AdbVersion >= 11090001)
            {
                Selector = aReader.ReadString();
            }

            // Read from 11091001 on, except for streams of exactly 11100000.
            if (AlfaRunTimeEnv.AdbVersion >= 11091001 && AlfaRunTimeEnv.AdbVersion != 11100000)
            {
                HideSelector = aReader.ReadBoolean();
            }

            if (AlfaRunTimeEnv.AdbVersion >= 11090003)
            {
                // IsCalculated must be read before the query, which follows only for calculated
                // properties at 11090004 or later.
                IsCalculated = aReader.ReadBoolean();
            }

            if (IsCalculated && AlfaRunTimeEnv.AdbVersion >= 11090004)
            {
                CalculationSQLQuery = aReader.ReadString();
            }
        }
		// ***** < ALFAXMLSERIALIZABLE > ******************************************************
		/// <summary>
		/// Lesen der Attributstaufrufe der "TorlafenProperty" aus der XML Datei.
		/// </summary>
		protected void ReadAttributesXml(XmlReader reader)
		{
            // Fields are reset before the attributes are read, so reading into a used instance, as
            // Set does, does not keep old methods, type info or default value.
            bPersistent = true;
			bRefSupport = false;
			bStatic = false;
			bSearchable = false;
            IsCalculated = false;
            CalculationSQLQuery = string.Empty;
			typeInfo.Clear();
			// ReadXml rebuilds the method list from AlfaMethod children.
			methods = null;
			defaultValue = null;

            AccessRight = PropAccessRight.NoAccess;

            name = XmlSerializableUtils.GetString(reader, "Name");
			// Technical names are stored in upper case, which matches the upper-casing in
			// WriteAttributesXml.
			techName = XmlSerializableUtils.GetString(reader, "TechName").ToUpperInvariant();
			caption = XmlSerializableUtils.GetString(reader, "Caption");
			guid = XmlSerializableUtils.GetString(reader, "Guid");
			alias = XmlSerializableUtils.GetString(reader, "Alias");
            // A missing Type attribute gives AlfaValueType.Unknown.
            type = XmlSerializableUtils.GetEnum(reader, "Type", AlfaValueType.Unknown);
			size = XmlSerializableUtils.GetInt(reader, "Size");
			// Replaces the list instance that was cleared above.
			typeInfo = XmlSerializableUtils.GetStrArray(reader, "TypeInfo");
			enumInfo = XmlSerializableUtils.GetString(reader, "EnumInfo");
			bIntegrity = XmlSerializableUtils.GetBoolean(reader, "Integrity", false);
			bRefSupport = XmlSerializableUtils.GetBoolean(reader, "RefSupport", false);
			backReference = XmlSerializableUtils.GetString(reader, "BackReference");
			precision = XmlSerializableUtils.GetInt(reader, "Precision");
			// The reset to true above is overwritten here, so an element without IsPersistent
			// loads as non-persistent.
			bPersistent = XmlSerializableUtils.GetBoolean(reader, "IsPersistent", false);
			bPersistentInUsrCntx = XmlSerializableUtils.GetBoolean(reader, "IsPersistentInUsrCntx", false);
			bStatic = XmlSerializableUtils.GetBoolean(reader, "IsStatic", false);
			comment = XmlSerializableUtils.GetString(reader, "Comments");
			validatorMessage = XmlSerializableUtils.GetString(reader, "ValidatorMessage");
			hint = XmlSerializableUtils.GetString(reader, "Hint");

			// #### neu ####
			var tmp = XmlSerializableUtils.GetNullableString(reader, "Translatable");
			if (tmp != null)
				if (XmlConvert.ToBoolean(tmp))
					DataTranslation = DataTranslatableOption.Manual;
				else
					DataTranslation = DataTranslatableOption.None;

			bTranslatableMM = XmlSerializableUtils.GetBoolean(reader, "TranslatableMM", false);
			dataTranslation = XmlSerializableUtils.GetEnum(reader, "DataTranslation", DataTranslatableOption.None);

			Searchable = XmlSerializableUtils.GetBoolean(reader, "Searchable", false);
			this.bHasFTSSupport = XmlSerializableUtils.GetBoolean(reader, "HasFullTextSearchSupport", false);

			//To remain compatible with files from ADB-ES
			if (reader.GetAttribute("HasMSSQLFullTextSearchSupport") != null)
			{
				this.bHasFTSSupport = XmlSerializableUtils.GetBoolean(reader, "HasMSSQLFullTextSearchSupport", false);
			}


			// A default given as an attribute is parsed in the type read above. A parse failure is
			// logged at debug level and does not stop the read.
			tmp = reader.GetAttribute("DefaultValue");
			if (tmp != null)
			{
				try
				{
					defaultValue = AlfaValue.MakeValue(type);
					defaultValue.Set(tmp);
				}
				catch (Exception ex)
				{
					QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
				}
			}
			accessibility = XmlSerializableUtils.GetEnum(reader, "Accessibility", AlfaAccessibility.Private);
			visibility = XmlSerializableUtils.GetEnum(reader, "Visibility", QuanoLix.Visibility.Visible);

			AutomaticallyManaged = XmlSerializableUtils.GetBoolean(reader, "AutomaticallyManaged", false);

			validator = XmlSerializableUtils.GetString(reader, "Validator");
			// A missing Visible attribute gives false, unlike the field initializer true.
			visible = XmlSerializableUtils.GetBoolean(reader, "Visible", false);

			helpFile = XmlSerializableUtils.GetString(reader, "HelpFile");

			// Without the attribute the property is explicitly not a counter (-1).
			if (reader.GetAttribute("CounterStart") != null)
				counterStart = XmlSerializableUtils.GetInt(reader, "CounterStart");
			else
				counterStart = -1;

			bMandatory = XmlSerializableUtils.GetBoolean(reader, "Mandatory", false);

			IsEncrypted = XmlSerializableUtils.GetBoolean(reader, "IsEncrypted", false);			
			IsMassUpdateDisabled = XmlSerializableUtils.GetBoolean(reader, "IsMassUpdateDisabled", false);
			EnableForDataCaptureTemplates = XmlSerializableUtils.GetBoolean(reader, "EnableForDataCaptureTemplates", false);
			DefaultIcon = reader.GetAttribute("DefaultIcon") ?? "";
			HasRichText = XmlSerializableUtils.GetBoolean(reader, "HasRichText", false);

            RangeAsBriritorQuery = XmlSerializableUtils.GetString(reader, "RangeAsBriritorQuery");
            RangeAsNativeQuery = XmlSerializableUtils.GetString(reader, "RangeAsNativeQuery");
            EnableDependingRangeQuery = XmlSerializableUtils.GetBoolean(reader, "EnableDependingRangeQuery", false);
            Selector = XmlSerializableUtils.GetString(reader, "Selector");
            HideSelector = XmlSerializableUtils.GetBoolean(reader, "HideSelector", false);
            AccessRight = XmlSerializableUtils.GetEnum(reader, "AccessRight", PropAccessRight.NoAccess);
			Group = XmlSerializableUtils.GetStrArray(reader, "Group");

			IsShadow = XmlSerializableUtils.GetBoolean(reader, "IsShadow", false);

			// An element without a Guid gets a newly created one.
			if (guid == "")
				guid = AlfaGuid.New();

			// Translatable String or Text properties drop the TranslatableMM flag, as
			// GetFromStream does.
			if (IsTranslatable)
				bTranslatableMM = false;

			if (Type == AlfaValueType.Email)
				Size = EMAILVALUE_SIZE;

            // The query is only taken when IsCalculated is true; otherwise it stays empty from the
            // reset above.
            IsCalculated = XmlSerializableUtils.GetBoolean(reader, "IsCalculated", false);
            if (IsCalculated)
            {
                CalculationSQLQuery = XmlSerializableUtils.GetString(reader, "CalculationSQLQuery");
            }
        }
		/// <summary>
		/// Lesen der Element der "TorlafenProperty" aus der XML Datei.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// The reader must be positioned on the property element. Attributes come first, and
			// MoveToElement returns from any attribute position so IsEmptyElement can be tested.
			ReadAttributesXml(reader);

			reader.MoveToElement();
			// A self-closing element has no children to read.
			if (reader.IsEmptyElement)
				return;

			// <LOOP>
			while (reader.Read())
			{
				// The loop returns at the first EndElement it meets, so each child handler must
				// consume its own end tag for the loop to stop at this element's end.
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "AlfaMethod":
								// The list is created on the first method child, so it stays null
								// for properties without methods.
								if (methods == null)
									methods = new AlfaMethodArray();
								var method = new AlfaMethod();
								method.ReadXml(reader);
								methods.Add(method);
								break;
							case "IxviDexInfo":
								techInfo.ReadXml(reader);
								break;
							// A default written as a child element is read in the property's
							// current type; failures are only logged at debug level.
							case "DefaultValue":
								try
								{
									defaultValue = AlfaValue.MakeValue(type);
									defaultValue.ReadXmlDatum(reader);
								}
								catch (Exception ex)
								{
									QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
								}
								break;
						}
						break;
					case XmlNodeType.EndElement: return;
				}
			}
		}
		/// <summary>
		/// Schreiben der Attributstaufrufe des Elementes "TorlafenProperty" in der XML Datei.
		/// </summary>
		protected virtual void WriteAttributesXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Guid", guid);

			// TechName is written only when it has non-blank text, and always in upper case.
			if (techName.Trim() != "")
				xmlWriter.WriteAttributeString("TechName", techName.ToUpperInvariant());

			xmlWriter.WriteAttributeString("Caption", caption);

			if (comment.Trim() != "")
				xmlWriter.WriteAttributeString("Comments", comment);

			if (validatorMessage.Trim() != "")
				xmlWriter.WriteAttributeString("ValidatorMessage", validatorMessage);

			if (hint.Trim() != "")
				xmlWriter.WriteAttributeString("Hint", hint);

			if (alias.Trim() != "")
				xmlWriter.WriteAttributeString("Alias", alias);

			xmlWriter.WriteAttributeString("Type", type.ToString());

			// Size is written only for String; ReadAttributesXml replaces it for Email.
			if (type == AlfaValueType.String)
				xmlWriter.WriteAttributeString("Size", XmlConvert.ToString(size));

			// A Reference writes TypeInfo only when the list has entries; a Relation always writes
			// it, as an empty string if there are none.
			if ((typeInfo.Count != 0 && type == AlfaValueType.Reference) || type == AlfaValueType.Relation)
			{
				var buf = "";
				for (var i = 0; i < typeInfo.Count; i++)
				{
					if (i > 0)
						buf += ",";
					buf += typeInfo[i];
				}
				xmlWriter.WriteAttributeString("TypeInfo", buf);
			}

			xmlWriter.WriteAttributeString("EnumInfo", enumInfo);

			// Integrity, RefSupport and BackReference are only written for Reference and Relation;
			// on reading, the absent attributes give false and empty text.
			if (IsReference())
			{
				xmlWriter.WriteAttributeString("Integrity", XmlConvert.ToString(bIntegrity));
				xmlWriter.WriteAttributeString("RefSupport", XmlConvert.ToString(bRefSupport));
				xmlWriter.WriteAttributeString("BackReference", backReference);
			}
			xmlWriter.WriteAttributeString("IsPersistent", XmlConvert.ToString(bPersistent));
			xmlWriter.WriteAttributeString("IsPersistentInUsrCntx", XmlConvert.ToString(bPersistentInUsrCntx));
			xmlWriter.WriteAttributeString("IsStatic", XmlConvert.ToString(bStatic));
			if (IsNumeric())
				xmlWriter.WriteAttributeString("Precision", XmlConvert.ToString(precision));

			xmlWriter.WriteAttributeString("Mandatory", XmlConvert.ToString(bMandatory));

			// TranslatableMM is written only when set and the property is not translatable,
			// matching the rule applied when reading.
			if ((!IsTranslatable && IsTranslatableMM))
				xmlWriter.WriteAttributeString("TranslatableMM", XmlConvert.ToString(this.bTranslatableMM));

			xmlWriter.WriteAttributeString("DataTranslation", DataTranslation.ToString());
			xmlWriter.WriteAttributeString("Searchable", XmlConvert.ToString(bSearchable));
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", visibility.ToString());

			xmlWriter.WriteAttributeString("AutomaticallyManaged", XmlConvert.ToString(AutomaticallyManaged));
			xmlWriter.WriteAttributeString("Validator", validator);
			xmlWriter.WriteAttributeString("Visible", XmlConvert.ToString(visible));
			xmlWriter.WriteAttributeString("HasFullTextSearchSupport", XmlConvert.ToString(bHasFTSSupport));


			xmlWriter.WriteAttributeString("IsEncrypted", XmlConvert.ToString(IsEncrypted));
			xmlWriter.WriteAttributeString("IsMassUpdateDisabled", XmlConvert.ToString(IsMassUpdateDisabled));
			xmlWriter.WriteAttributeString("EnableForDataCaptureTemplates", XmlConvert.ToString(EnableForDataCaptureTemplates));
			if (!string.IsNullOrEmpty(DefaultIcon))
				xmlWriter.WriteAttributeString("DefaultIcon", DefaultIcon);
			xmlWriter.WriteAttributeString("HasRichText", XmlConvert.ToString(HasRichText));
			xmlWriter.WriteAttributeString("RangeAsBriritorQuery", RangeAsBriritorQuery);
			xmlWriter.WriteAttributeString("RangeAsNativeQuery", RangeAsNativeQuery);
			xmlWriter.WriteAttributeString("EnableDependingRangeQuery", XmlConvert.ToString(EnableDependingRangeQuery));
			xmlWriter.WriteAttributeString("Selector", Selector);
			xmlWriter.WriteAttributeString("HideSelector", XmlConvert.ToString(HideSelector));

			XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", AccessRight);


			XmlSerializableUtils.WriteStrArray(xmlWriter, "Group", Group);

			XmlSerializableUtils.WriteBoolean(xmlWriter, "IsShadow", IsShadow);

			if (helpFile != "")
				xmlWriter.WriteAttributeString("HelpFile", helpFile);

			// Only Integer counters write CounterStart; when reading, the missing attribute
			// restores -1.
			if (counterStart >= 0 && type == AlfaValueType.Integer)
				xmlWriter.WriteAttributeString("CounterStart", counterStart.ToString());

			// The default is written as a DefaultValue child element, and only when it holds a
			// defined value.
			if (defaultValue != null && defaultValue.Defined())
			{
				xmlWriter.WriteStartElement("DefaultValue");
				defaultValue.WriteXmlDatum(xmlWriter);
				xmlWriter.WriteEndElement();
			}

			// Calculated attributes appear only for calculated properties; readers default
			// IsCalculated to false.
			if (IsCalculated)
			{
				xmlWriter.WriteAttributeString("IsCalculated", XmlConvert.ToString(true));
				xmlWriter.WriteAttributeString("CalculationSQLQuery", CalculationSQLQuery);
			}
		}
		/// <summary>
		/// Schreiben der Element des "TorlafenProperty" in der XML Datei.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// The start tag is followed by attributes, then the IxviDexInfo child, then one child
			// per method; ReadXml reads the same children back.
			xmlWriter.WriteStartElement(XmlElementTag);           // <TorlafenProp
			WriteAttributesXml(xmlWriter);
			if (techInfo != null)
				techInfo.WriteXml(xmlWriter);
			if (methods != null)
				for (var i = 0; i < methods.Count; i++)
					methods[i].WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
		/// <summary>
		/// Schreibt die Info in die XML-Datei.
		/// </summary>
		public void WriteInfoXml(AlfaXmlWriter xmlWriter)
		{
			// A reduced description holding name, type, type info and enum info under its own
			// element name.
			xmlWriter.WriteStartElement("AlfaPropInfo");
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Type", type.ToString());
			if (typeInfo.Count > 0)
			{
				var buf = "";
				for (var i = 0; i < typeInfo.Count; i++)
				{
					if (i > 0)
						buf += ",";
					buf += typeInfo[i];
				}
				xmlWriter.WriteAttributeString("TypeInfo", buf);
			}
			if (enumInfo != "")
				xmlWriter.WriteAttributeString("EnumInfo", enumInfo);
			xmlWriter.WriteEndElement();
		}
		// ***** < ALFAJSONSERIALIZABLE >******************************************************
		/// <summary>
		/// Schreiben der Attribute des "TorlafenProperty" in die JSON-Datei.
		/// </summary>
		protected virtual void WriteAttributesJson(AlfaJsonWriter aWriter)
		{
			// Name, guid, technical name, texts and type are written unconditionally; the
			// technical name is written in upper case.
			aWriter.WriteProperty("Name", name);
			aWriter.WriteProperty("Guid", guid);
			aWriter.WriteProperty("TechName", techName.ToUpperInvariant());
			aWriter.WriteProperty("Caption", Caption);
			aWriter.WriteProperty("Comment", comment);
			aWriter.WriteProperty("ValidatorMessage", validatorMessage);
			aWriter.WriteProperty("Hint", Hint);
			aWriter.WriteProperty("Alias", alias);
			aWriter.WriteProperty("Type", type.ToString());
			aWriter.WriteProperty("AutomaticallyManaged", AutomaticallyManaged);

			// The getter returns a fresh empty value when no default is stored, so a datum is
			// written unless AlfaValue.MakeValue yields null.
			if (DefaultValue != null)
				aWriter.WriteProperty("DefaultValue", DefaultValue.Datum);

			// Validator and EnumInfo are written only for String; TypeInfo and BackReference only
			// for Reference and Relation.
			if (type == AlfaValueType.String)
			{
				aWriter.WriteProperty("Validator", validator);
				aWriter.WriteProperty("EnumInfo", enumInfo);
			}
			else if (type == AlfaValueType.Reference || type == AlfaValueType.Relation)
			{
				aWriter.WriteProperty("TypeInfo", typeInfo);
				aWriter.WriteProperty("BackReference", backReference);
			}

            aWriter.WriteProperty("RangeAsBriritorQuery", RangeAsBriritorQuery);
            aWriter.WriteProperty("RangeAsNativeQuery", RangeAsNativeQuery);
            aWriter.WriteProperty("AccessRight", AccessRight.ToString());

            // The calculation fields appear only for calculated properties.
            if (IsCalculated)
            {
                aWriter.WriteProperty("IsCalculated", JsonConvert.ToString(true));
                aWriter.WriteProperty("CalculationSQLQuery", CalculationSQLQuery);
            }
        }

		/// <summary>
		/// Schreibt den TorlafenProperty in die JSON-Datei.
		/// </summary>
		public void WriteJson(AlfaJsonWriter aWriter)
		{
			aWriter.WriteStartObject();
			WriteAttributesJson(aWriter);
			aWriter.WriteEndObject();
		}
		/// <summary>
		/// Lesen der Attribute des "TorlafenProperty" aus der JSON-Datei.
		/// </summary>
		protected virtual void ReadAttributesJson(AlfaJsonReader aReader)
		{
			// Called once per JSON property, and it handles that property by its key in the
			// else-if chain; keys not listed are not assigned.
			if (aReader.IsValue("Name"))
				name = aReader.ReadString();
			else if (aReader.IsValue("Guid"))
				guid = aReader.ReadString();
			else if (aReader.IsValue("TechName"))
                techName = aReader.ReadString();
            else if (aReader.IsValue("Caption"))
				caption = aReader.ReadString();
			else if (aReader.IsValue("Comment"))
				comment = aReader.ReadString();
			else if (aReader.IsValue("ValidatorMessage"))
				validatorMessage = aReader.ReadString();
			else if (aReader.IsValue("Hint"))
				hint = aReader.ReadString();
			else if (aReader.IsValue("alias"))
				alias = aReader.ReadString();
			else if (aReader.IsValue("Type"))
				type = aReader.ReadEnum<AlfaValueType>();
			else if (aReader.IsValue("AutomaticallyManaged"))
				AutomaticallyManaged = aReader.ReadBool();
			else if (aReader.IsValue("Validator"))
				validator = aReader.ReadString();
			else if (aReader.IsValue("enumInfo"))
				enumInfo = aReader.ReadString();
			else if (aReader.IsValue("TypeInfo"))
				typeInfo = aReader.ReadStringArray();
			else if (aReader.IsValue("BackReference"))
				backReference = aReader.ReadString();
            else if (aReader.IsValue("RangeAsBriritorQuery"))
                RangeAsBriritorQuery = aReader.ReadString();
            else if (aReader.IsValue("RangeAsNativeQuery"))
                RangeAsNativeQuery = aReader.ReadString();
			else if (aReader.IsValue("AccessRight"))
			{
                // Text that Enum.TryParse cannot parse falls back to NoAccess.
                var accessRight = PropAccessRight.NoAccess;
                if (Enum.TryParse(aReader.ReadString(), out accessRight))
                {
                    AccessRight = accessRight;
                }
                else
                {
                    AccessRight = PropAccessRight.NoAccess;
                }
            }
            // These two checks stand outside the else-if chain and are tested on every call.
            if (aReader.IsValue("IsCalculated"))
                IsCalculated = aReader.ReadBool();
            if (aReader.IsValue("CalculationSQLQuery"))
                CalculationSQLQuery = aReader.ReadString();
        }
		/// <summary>
		/// Lesen des TorlafenProperty aus der JSON-Datei.
		/// </summary>
		public void ReadJson(AlfaJsonReader aReader)
		{
			// Reads properties until the end of the current object. Unlike ReadAttributesXml,
			// nothing is reset first, so keys that are absent keep their current values.
			while (aReader.Read() && !aReader.IsObjectEnd)
				if (aReader.IsProperty)
					ReadAttributesJson(aReader);

            // A query read without IsCalculated set to true is dropped.
            if (!IsCalculated)
            {
                CalculationSQLQuery = string.Empty;
            }
        }

		private static readonly AlfaValueType[] _referencePropertyTypes = { AlfaValueType.Reference, AlfaValueType.Relation, AlfaValueType.KeyValue, AlfaValueType.KeyValue };

        /// <summary>
        /// Counts Reference, Relation and KeyValue as reference kinds, which is more than
        /// IsReference accepts.
        /// </summary>
        public static bool IsRerefenceKindPropertyType(AlfaValueType valueType)
        {
            return _referencePropertyTypes.Contains(valueType);
		}

		[JsonIgnore]
		public bool IsSqlRelation
		{
			get
			{
				// A Reference is always a SQL relation; a Relation only with reference support, so
				// a Relation with bRefSupport false gives false.
				if (this.Type == AlfaValueType.Reference)
					return true;
				if (this.Type == AlfaValueType.Relation && bRefSupport)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Übersetzbarkeit der Daten eines Propertys.
		/// </summary>
		public enum DataTranslatableOption : int
		{
			/// <summary>
			/// The numeric values are stored as a single byte in the binary stream and by name in
			/// XML.
			/// </summary>
			None = 0,
			Manual = 1,
			ManualAndAutomated = 2,
		}
	} // class
}    // namespace
