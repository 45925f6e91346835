/*
 * Holds one typed attribute value and a list of such values. It converts them to grid text,
 * display text and XML, and gives typed get and set access by definition name. Each AttributeValue
 * keeps separate slots for text, number, date and references, and its Type decides which slot the
 * readers use. Unset numbers and dates are marked by Double.MinValue and DateTime.MinValue. The
 * list writes each value as an AttributeValue element inside an AttributeValueArray element.
 * ReadXml reads them back and links each value to its AttributeDef through a name-to-definition
 * Hashtable.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Drawing;

using QuanoLix;
using AlfaCore;
//==================================================================================
namespace PrideRen
	{
	/// <summary>
	/// One attribute value tied to an optional AttributeDef. Only the slot that matches Type counts
	/// for Defined, ToString and the XML string, but all slots are stored and written.
	/// </summary>
	public class AttributeValue
		{
		/// <summary>
		/// Optional definition. When present, it supplies Type and MultipleValues through
		/// SetPropertiesFromDef, and its Name is the key used by the list lookups and by XML
		/// reading.
		/// </summary>
		private AttributeDef	def;
		/// <summary>
		/// Starts as String, so a value with no definition behaves as text in every switch below.
		/// </summary>
		private AttributeType	type = AttributeType.String;
		private bool			bMultipleValues = false;
		private	AlfaReference	reference = AlfaReference.Empty;
		private AlfaReference	semObject = AlfaReference.Empty;
		/// <summary>
		/// Empty string is the unset marker for the text-based types in Defined and WriteXml.
		/// </summary>
		private	string			textValue = "";
		private	AlfaRefArray	refValue = new AlfaRefArray();
		/// <summary>
		/// DateTime.MinValue marks an unset date; WriteXml, Defined and the string methods all test
		/// for it.
		/// </summary>
		private	DateTime		dateValue = DateTime.MinValue;
		/// <summary>
		/// Double.MinValue marks an unset number. Booleans are also kept here as 1 or 0 by SetBool,
		/// so an unset boolean is this sentinel rather than 0.
		/// </summary>
		private	double			numValue = Double.MinValue;
		/// <summary>
		/// Defaults to true; WriteXml writes it only when false, so a missing attribute reads back
		/// as visible.
		/// </summary>
		private	bool			bVisible = true;
		//-----------------------------------------------------------------------------------------
		public AttributeValue ()
			{
			}
		//-----------------------------------------------------------------------------------------
		public AttributeValue ( AttributeDef aDef )
			{
			// The definition must be stored before SetPropertiesFromDef runs, because that method
			// reads it to copy Type and MultipleValues.
			def = aDef;
			SetPropertiesFromDef();
			}
		//-----------------------------------------------------------------------------------------
        public AttributeType Type
			{
			get
				{
				return type;
				}
			set
				{
				type = value;
				}
			}
		//-----------------------------------------------------------------------------------------
		public bool MultipleValues
			{
			get
				{
				return bMultipleValues;
				}
			set
				{
				bMultipleValues = value;
				}
			}
		//-----------------------------------------------------------------------------------------
		public bool Visible
			{
			get
				{
				return bVisible;
				}
			set
				{
				bVisible = value;
				}
			}
		//-----------------------------------------------------------------------------------------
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
		//-----------------------------------------------------------------------------------------
		public AttributeDef Def
			{
			get
				{
				return def;
				}
			set
				{
				def = value;
				}
			}
		//-----------------------------------------------------------------------------------------
		public AlfaReference SemObject
			{
			get
				{
				return semObject;
				}
			set
				{
				semObject = value;
				}
			}
		//-----------------------------------------------------------------------------------------
		public string TextValue
			{
			get
				{
				return textValue;
				}
			set
				{
				textValue = value;
				}
			}
		//-----------------------------------------------------------------------------------------
        public AlfaRefArray RefValue
			{
			get
				{
				return refValue;
				}
			set
				{
				refValue = value;
				}
			}
		//-----------------------------------------------------------------------------------------
        public double NumValue
			{
			get
				{
				return numValue;
				}
			set
				{
				numValue = value;
				}
			}
		//-----------------------------------------------------------------------------------------
		public DateTime DateValue
			{
			get
				{
				return dateValue;
				}
			set
				{
				dateValue = value;
				}
			}
        //-----------------------------------------------------------------------------------------
        public void Reset()
            {
            // Puts every field back to its starting value but keeps def. The final call then takes
            // Type and MultipleValues from that definition again, so they end up matching the
            // definition rather than the String/false defaults.
            this.reference = AlfaReference.Empty;
            this.semObject = AlfaReference.Empty;
            this.textValue = "";
            // A new array object is assigned here, while Clear empties the existing one in place.
            this.refValue = new AlfaRefArray();
            this.dateValue = DateTime.MinValue;
            this.numValue = Double.MinValue;
            this.bVisible = true;
            this.type = AttributeType.String;
            this.bMultipleValues = false;
            this.SetPropertiesFromDef();
            }
        //-----------------------------------------------------------------------------------------
        private void SetPropertiesFromDef()
            {
            // With no definition, Type stays String and MultipleValues stays false after Reset.
            if (this.def != null)
                {
                this.type = this.def.Type;
                this.bMultipleValues = this.def.MultipleValues;
                }
            }
		//-----------------------------------------------------------------------------------------
		public void WriteXml ( AlfaXmlWriter writer )
			{
			// Writes one self-closing element whose XML attributes carry only the slots that
			// differ from their defaults, so a value read back into a fresh instance gets the same
			// fields.
			writer.WriteStartElement ( "AttributeValue" );
			if ( def != null )
				{
				// Only the definition's name is stored; ReadXml uses it to find the definition
				// again in its lookup table.
				writer.WriteAttributeString  ( "Name", def.Name );
				}
			// Always written so ReadXml can parse it back with Enum.Parse on the enum name.
			writer.WriteAttributeString  ( "Type", type.ToString() );
			if ( bMultipleValues == true )
				{
				writer.WriteAttributeString  ( "MultipleValues", XmlConvert.ToString(bMultipleValues) );
				}
			if ( refValue.Count > 0 )
				{
				// References are joined with commas; ReadXml splits the same text on ','.
				writer.WriteAttributeString  ( "RefValue", refValue.ToCommaString() );
				}
			if ( textValue != "" )
				{
				writer.WriteAttributeString  ( "TextValue", textValue );
				}
			if ( dateValue != DateTime.MinValue )
				{
				// Unspecified mode writes the date without an offset, and ReadXml reads it in the
				// same mode.
				writer.WriteAttributeString  ( "DateValue", XmlConvert.ToString(dateValue, XmlDateTimeSerializationMode.Unspecified));
				}
			if ( numValue != Double.MinValue)
				{
				// XmlConvert gives culture-invariant text, so for example 2.5 is written as "2.5"
				// whatever the current culture.
				writer.WriteAttributeString  ( "NumValue", XmlConvert.ToString(numValue) );
				}
			if ( bVisible != true )
				{
				writer.WriteAttributeString  ( "Visible", XmlConvert.ToString(bVisible) );
				}
			if ( reference.IsEmpty == false )
				{
				writer.WriteAttributeString  ( "Reference", reference.ToRefString() );
				}
			if ( semObject.IsEmpty == false )
				{
				writer.WriteAttributeString  ( "SemObject", semObject.ToRefString() );
				}
			writer.WriteEndElement();	// AttributeValue
			}
        //-----------------------------------------------------------------------------------------
        public void ReadXml(XmlReader reader, Hashtable nameDefHash)
            {
            // Walks the XML attributes of the current element in document order. Each recognised
            // name sets one field, and unknown names are ignored.
            for ( int i=0; i<reader.AttributeCount; i++ )
                {
                reader.MoveToAttribute(i);
                if ( reader.Name == "Name" )
                    {
                    if ( nameDefHash != null )
                        {
                        // A Hashtable indexer returns null for a missing key, so an unknown name
                        // leaves def null and is not an error here.
                        this.def = (AttributeDef)nameDefHash [ reader.Value ];
                        }
                    }
                else if ( reader.Name == "Type" )
                    {
                    // Sets type straight from the attribute. Reading Name does not call
                    // SetPropertiesFromDef, so Type and MultipleValues come only from their own
                    // attributes. Enum.Parse throws for a name the enum lacks, and this call has
                    // no catch.
                    this.type = (AttributeType) Enum.Parse(typeof(AttributeType), reader.Value);
                    }
                else if ( reader.Name == "MultipleValues" )
                    {
                    try
                        {
                        // A bad boolean is logged and skipped, so the field keeps its earlier
                        // value; DateValue, NumValue and Visible below follow the same pattern.
                        this.bMultipleValues = XmlConvert.ToBoolean ( reader.Value );
                        }
                    catch ( Exception e )
                        {
                        LogHelper.WriteDebug ( LogSubjects.Application, e.Message, e );
                        }
                    }
                else if ( reader.Name == "RefValue" )
                    {
                    // Emptied first so that the parsed list replaces whatever the array held
                    // before.
                    this.refValue.Clear();
                    this.refValue.Set ( reader.Value, ',' );
                    }
                else if ( reader.Name == "TextValue" )
                    {
                    this.textValue = reader.Value;
                    }
                else if ( reader.Name == "DateValue" )
                    {
                    try
                        {
                        this.dateValue = XmlConvert.ToDateTime ( reader.Value, XmlDateTimeSerializationMode.Unspecified );
                        }
                    catch ( Exception e )
                        {
                        LogHelper.WriteDebug ( LogSubjects.Application, e.Message, e );
                        }
                    }
                else if ( reader.Name == "NumValue" )
                    {
                    try
                        {
                        this.numValue = XmlConvert.ToDouble ( reader.Value );
                        }
                    catch ( Exception e )
                        {
                        LogHelper.WriteDebug ( LogSubjects.Application, e.Message, e );
                        }
                    }
                else if ( reader.Name == "Visible" )
                    {
                    try
                        {
                        this.bVisible = XmlConvert.ToBoolean ( reader.Value );
                        }
                    catch ( Exception e )
                        {
                        LogHelper.WriteDebug ( LogSubjects.Application, e.Message, e );
                        }
                    }
                else if ( reader.Name == "Reference" )
                    {
                    this.reference = new AlfaReference ( reader.Value );
                    }
                else if ( reader.Name == "SemObject" )
                    {
                    this.semObject = new AlfaReference ( reader.Value );
                    }
                }
            // Returns the reader from the last attribute to the element node, so the caller's Read
            // loop goes on from the element.
            reader.MoveToElement();
            }
		//-----------------------------------------------------------------------------------------
		public string GetGridString()
			{
			// Builds the short text shown in a grid cell. Unset values, multi-valued Text and the
			// reference types give an empty string.
			string strValue = "";
			switch ( type )
				{
				case AttributeType.Boolean:
					{
					// Any positive number shows "x"; 0 and the Double.MinValue sentinel both show
					// blank.
					if ( numValue > 0 )
						strValue = "x";
					else
						strValue = "";
					break;
					}
				case AttributeType.Date:
					{
					if ( dateValue != DateTime.MinValue )
						{
						// ToShortDateString follows the current culture, so the same date can look
						// different on another machine.
						strValue = dateValue.ToShortDateString();
						}
					else
						strValue = "";
					break;
					}
				case AttributeType.Integer:
					{
					if ( numValue != Double.MinValue )
						{
						// The cast drops the fraction toward zero, so 3.7 shows "3" and -2.9 shows
						// "-2".
						strValue = ((int)numValue).ToString();
						}
					else
						strValue = "";
					break;
					}
				case AttributeType.Real:
					{
					if ( numValue != Double.MinValue )
						{
						// "N2" gives two decimals with culture group separators, for example
						// 1234.5 becomes "1,234.50" under an English culture.
						strValue = numValue.ToString ( "N2" );
						}
					else
						strValue = "";
					break;
					}
				case AttributeType.String:
					{
					strValue = textValue;
					break;
					}
				case AttributeType.Text:
					{
					// A multi-valued Text value shows nothing in the grid; ToString still returns
					// its text.
					if ( this.bMultipleValues )
						{
						strValue = "";
						}
					else
						{
						strValue = textValue;
						}
					break;
					}
				case AttributeType.Regexp:
					{
					strValue = textValue;
					break;
					}
				case AttributeType.Color:
					{
					strValue = textValue;
					break;
					}
				case AttributeType.SemRef:
					{
            		strValue = "";
					break;
					}
				case AttributeType.SemRefArray:
					{
            		strValue = "";
					break;
					}
				default:
					{
					strValue = textValue;
					break;
					}
				}
			return strValue;
			}
		//-----------------------------------------------------------------------------------------
        public override string ToString()
            {
            // Differs from GetGridString for Boolean, where only exactly 1 or 0 gives "True" or
            // "False" and any other number gives "". It also differs for the reference types,
            // which give their comma-joined list instead of blank.
            string strValue = "";
            switch ( type )
                {
                case AttributeType.Boolean:
                    {
                    if ( numValue == 1 )
                        {
                        strValue = "True";
                        }
                    else if ( numValue == 0 )
                        {
                        strValue = "False";
                        }
                    break;
                    }
                case AttributeType.Date:
                    {
                    if ( dateValue != DateTime.MinValue )
                        {
                        strValue = dateValue.ToShortDateString();
                        }
                    break;
                    }
                case AttributeType.Integer:
                    {
                    if ( numValue != Double.MinValue )
                        {
                        strValue = ((int)numValue).ToString();
                        }
                    break;
                    }
                case AttributeType.Real:
                    {
                    if ( numValue != Double.MinValue )
                        {
                        strValue = numValue.ToString ( "N2" );
                        }
                    break;
                    }
                case AttributeType.SemRef:
                case AttributeType.SemRefArray:
                    {
					// The same comma-joined form that WriteXml and GetXmlStringValue produce for
					// references.
					strValue = this.RefValue.ToCommaString();
					break;
                    }
                case AttributeType.String:
                case AttributeType.Text:
                case AttributeType.Regexp:
                case AttributeType.Color:
                    {
                    strValue = textValue;
                    break;
                    }
                default:
                    {
                    strValue = textValue;
                    break;
                    }
                }
            return strValue;
            }
		//-----------------------------------------------------------------------------------------
		public void SetBool ( bool aValue )
			{
			// Stores true as 1 and false as 0 in numValue. GetBool, ToString and the list's
			// GetBool all read that slot.
			if ( aValue == true )
				numValue = 1;
			else
				numValue = 0;
			}
		//-----------------------------------------------------------------------------------------
		public bool GetBool ()
			{
			// The sentinel is checked first, though it is negative and would fail the > 0 test
			// anyway; any positive number counts as true.
			if ( this.numValue == Double.MinValue )
				return false;
			if ( this.numValue > 0 )
				return true;
			else
				return false;
			}
		//-----------------------------------------------------------------------------------------
		public static Color GetColor ( string aStrColor )
			{
			// Transparent is the fallback when the text cannot be parsed as an HTML colour or
			// colour name; the exception is only logged.
			Color	color = Color.Transparent;
			try
				{
				color = ColorTranslator.FromHtml ( aStrColor );
				}
			catch ( Exception e )
				{
				LogHelper.WriteDebug ( LogSubjects.Application, e.Message, e );
				}
			return color;
			}
		//-----------------------------------------------------------------------------------------
		public Color GetColor ()
			{
			return GetColor ( this.textValue );
			}
		//-----------------------------------------------------------------------------------------
		public void SetColor ( Color aColor )
			{
			string strColor = "";
			try
				{
				// ToHtml yields a colour name for named colours and a #RRGGBB form otherwise. If
				// it throws, the text slot is set to an empty string.
				strColor = ColorTranslator.ToHtml ( aColor );
				}
			catch ( Exception e )
				{
				LogHelper.WriteDebug ( LogSubjects.Application, e.Message, e );
				}
			textValue = strColor;
			}
		//-----------------------------------------------------------------------------------------
		public bool Defined()
            {
            // Tells whether the slot chosen by Type holds a value, testing that slot against its
            // unset marker. A Boolean set to 0 (false) still counts as defined, because only
            // Double.MinValue counts as unset.
            bool bDefined = false;
            switch ( type )
                {
                case AttributeType.Date:
                    {
					bDefined = ( dateValue != DateTime.MinValue );
                    break;
                    }
                case AttributeType.Integer:
                case AttributeType.Real:
                case AttributeType.Boolean:
                    {
					bDefined = ( numValue != Double.MinValue );
                    break;
                    }
                case AttributeType.SemRef:
                case AttributeType.SemRefArray:
                    {
					bDefined = ( refValue.Count > 0 );
                    break;
                    }
                case AttributeType.String:
                case AttributeType.Text:
                case AttributeType.Regexp:
                case AttributeType.Color:
                    {
                    bDefined = ( textValue != "" );
                    break;
                    }
                default:
                    {
                    bDefined = ( textValue != "" );
                    break;
                    }
                }
            return bDefined;
            }
		//-----------------------------------------------------------------------------------------
		public void Clear()
			{
			// Only the four value slots go back to unset. Type, definition, visibility, Reference
			// and SemObject stay as they are, unlike in Reset.
			this.dateValue = DateTime.MinValue;
			this.numValue = Double.MinValue;
			this.refValue.Clear();
			this.textValue = "";
			}
		//-----------------------------------------------------------------------------------------
		public void Set ( AttributeValue aFromVal )
			{
            // Copies only the four value slots from another value, so type, definition and
            // visibility of this instance are kept.
            this.dateValue = aFromVal.DateValue;
            this.numValue = aFromVal.NumValue;
            // Loads the source's references into this instance's existing array through its Set
            // method, instead of pointing the field at the other array.
            this.refValue.Set ( aFromVal.RefValue );
            this.textValue = aFromVal.TextValue;
			}
		//-----------------------------------------------------------------------------------------
		public string GetXmlStringValue()
			{
			// Gives the slot chosen by Type as invariant XML text, or "" when unset. Dates use Utc
			// mode here, whereas WriteXml uses Unspecified, and SetXmlStringValue reads them back
			// with Utc.
			string strValue = "";
            switch ( this.type )
                {
                case AttributeType.Integer:
                case AttributeType.Real:
                case AttributeType.Boolean:
                    {
                    if ( this.numValue != Double.MinValue )
                        strValue = XmlConvert.ToString ( this.numValue );
                    break;
                    }
                case AttributeType.Date:
                    {
                    if ( this.dateValue != DateTime.MinValue )
                        strValue = XmlConvert.ToString ( this.dateValue, XmlDateTimeSerializationMode.Utc );
                    break;
                    }
                case AttributeType.String:
                case AttributeType.Regexp:
                case AttributeType.Color:
				case AttributeType.Text:
                    {
                    strValue = this.textValue;
                    break;
                    }
                case AttributeType.SemRef:
                case AttributeType.SemRefArray:
                    {
					strValue = this.refValue.ToCommaString();
                    break;
                    }
                }
			return strValue;
			}
		//-----------------------------------------------------------------------------------------
		public void SetXmlStringValue ( string aValue )
			{
			// Parses text into the slot chosen by Type. For numbers, dates and references an empty
			// string leaves the slot unchanged rather than clearing it. Parse errors are logged,
			// and the old value stays.
			switch ( this.type )
                {
                case AttributeType.Integer:
                case AttributeType.Real:
                case AttributeType.Boolean:
                    {
                    if ( aValue != "" )
						{
						try
							{
							this.numValue = XmlConvert.ToDouble ( aValue );
							}
						catch ( Exception e )
							{
							LogHelper.WriteDebug ( LogSubjects.Application, e.Message, e );
							}
						}
                    break;
                    }
                case AttributeType.Date:
                    {
                    if ( aValue != "" )
						{
						try
							{
							this.dateValue = XmlConvert.ToDateTime ( aValue, XmlDateTimeSerializationMode.Utc );
							}
						catch ( Exception e )
							{
							LogHelper.WriteDebug ( LogSubjects.Application, e.Message, e );
							}
						}
                    break;
                    }
                case AttributeType.String:
                case AttributeType.Text:
                case AttributeType.Regexp:
                case AttributeType.Color:
                    {
                    // Text types take the string as given, empty included, so "" here does clear
                    // the value.
                    this.textValue = aValue;
                    break;
                    }
                case AttributeType.SemRef:
                case AttributeType.SemRefArray:
                    {
					if ( aValue != "" )
						{
						try
							{
							// Builds a new array from the comma-separated text, replacing the
							// field object.
							this.refValue = new AlfaRefArray ( aValue, ',' );
							}
						catch ( Exception e )
							{
							LogHelper.WriteDebug ( LogSubjects.Application, e.Message, e );
							}
						}
                    break;
                    }
                }
			}
		//-----------------------------------------------------------------------------------------
		public static AttributeValue GetValueObject ( AlfaDataSet ds, int iRow )
			{
			AttributeValue av = null;
			// Returns the value stored in the row's Tag. An empty or null set, a row index outside
			// 0..Count-1, or a Tag of another type gives null.
			if ( !AlfaDataSet.IsNullOrEmpty(ds) && (iRow >= 0) && (iRow < ds.Count) && (ds[iRow].Tag is AttributeValue) )
				{
				av = (AttributeValue) ds[iRow].Tag;
				}
            return av;
			}
		//-----------------------------------------------------------------------------------------
		public static AttributeValue GetValueObject ( AlfaDataSetRow aRow )
			{
			AttributeValue av = null;
			// The is-test is false for a null Tag, so such rows also give null.
			if ( aRow.Tag is AttributeValue )
				{
				av = (AttributeValue) aRow.Tag;
				}
            return av;
			}
		//-----------------------------------------------------------------------------------------
		}
	//---------------------------------------------------------------------------------------------------------------
	public class AttributeValueArray : 	AlfaObjectArray
		{
		//-----------------------------------------------------------------------------------------
		public AttributeValueArray () : base ( 4 )
			{
			}
		//-----------------------------------------------------------------------------------------
		public AttributeValueArray ( int aSize ) : base ( aSize )
			{
			}
		//-----------------------------------------------------------------------------------------
        public new AttributeValue this[int index]
            {
            // Casts the stored element. An element of another type throws InvalidCastException
            // here.
            get
                {
                return (AttributeValue) ((ArrayList)this)[index];
                }
            set
                {
                ((ArrayList)this)[index] = value;
                }
            }
		//-----------------------------------------------------------------------------------------
		public AttributeValue Find ( AlfaReference aRef )
			{
			// Matches on the value's own Reference, not its definition's, and returns the first
			// match or null.
			for ( int	i = 0; i < Count; i++ )
				{
				if ( this[i].Reference.Equals(aRef) )
					{
					return this[i];
					}
				}
			return null;
			}
		//-----------------------------------------------------------------------------------------
		public int IndexByDefReference ( AlfaReference aDefRef )
			{
			// Values with no definition are skipped. Returns -1 when none matches.
			for ( int	i = 0; i < Count; i++ )
				{
				AttributeValue	attVal = this[i];
				if ( attVal.Def != null )
					{
					if ( attVal.Def.Reference.Equals(aDefRef) )
						{
    					return i;
						}
					}
				}
			return -1;
			}
		//-----------------------------------------------------------------------------------------
		public AttributeValue FindByDefReference ( AlfaReference aDefRef )
			{
			for ( int	i = 0; i < Count; i++ )
				{
				AttributeValue	attVal = this[i];
				if ( attVal.Def != null )
					{
					if ( attVal.Def.Reference.Equals(aDefRef) )
						{
    					return attVal;
						}
					}
				}
			return null;
			}
		//-----------------------------------------------------------------------------------------
		public AttributeValue FindByDefName ( string aDefName )
			{
			// Name match is exact and case-sensitive, through string ==. This lookup is the base
			// of every typed getter and setter below.
			for ( int	i = 0; i < Count; i++ )
				{
				AttributeValue	attVal = this[i];
				if ( attVal.Def != null )
					{
					if ( attVal.Def.Name == aDefName )
						{
    					return attVal;
						}
					}
				}
			return null;
			}
		//-----------------------------------------------------------------------------------------
		public void GetRefValueReferences ( RefHashArray refs )
            {
            // Passes each value's reference list to Adjoin on the target set, whatever the value's
            // type.
            for ( int	i = 0; i < Count; i++ )
                {
                refs.Adjoin ( this[i].RefValue );
                }
            }
		//-----------------------------------------------------------------------------------------
		public void GetRefRangeReferences ( RefHashArray refs )
            {
            for ( int	i = 0; i < Count; i++ )
                {
				AttributeValue	attVal = this[i];
				if ( attVal.Def != null )
					{
					// Collects the RefRange of each value's definition; values without a
					// definition add nothing.
					refs.Adjoin ( attVal.Def.RefRange );
                    }
                }
            }
		//-----------------------------------------------------------------------------------------
		public void SortByDefName()
			{
			// Reorders the list in place with the definition-name comparer, so indexes returned
			// earlier by IndexByDefReference may no longer point to the same value.
			AttributeDefNameComparer	attCompare = new AttributeDefNameComparer();
			Sort ( attCompare );
			}
		//-----------------------------------------------------------------------------------------
        // TYPED ACCESS FUNCTIONS
		//-----------------------------------------------------------------------------------------
		public string GetString ( string aDefName )
			{		
			AttributeValue attVal;
			attVal = FindByDefName(aDefName);
			// Every typed getter throws for an unknown name or a value without a definition, and
			// again when the definition's type does not fit the getter.
			if ( (attVal == null) || (attVal.Def == null) )
				{
				throw new PrideRenException(Tr.Translate ( "Invalid name for the AttributeDef parameter: " ) + aDefName);
				}
            if ( attVal.Def.IsText == false )
                {
				throw new PrideRenException(Tr.Translate ( "Invalid type String for the AttributeDef parameter: " ) + aDefName);
                }
            return attVal.TextValue;
			}
		//-----------------------------------------------------------------------------------------
		public AlfaReference GetReference ( string aDefName )
			{		
			AttributeValue	attVal = FindByDefName ( aDefName );
			if ( (attVal == null) || (attVal.Def == null) )
				{
				throw new PrideRenException(Tr.Translate ( "Invalid name for the AttributeDef parameter: " ) + aDefName);
				}
            if ( attVal.Def.IsReference == false )
                {
				throw new PrideRenException(Tr.Translate ( "Invalid type Reference for the AttributeDef parameter: " ) + aDefName);
                }
			// Returns only the first reference. An empty array gives TorlafenReference.Empty
			// rather than throwing.
			if ( attVal.RefValue.Count == 0 )
				{
				return AlfaReference.Empty;
				}
			else
				{
				return attVal.RefValue[0];
				}
			}
		//-----------------------------------------------------------------------------------------
		public AlfaRefArray GetRefArray ( string aDefName )
			{		
			AttributeValue	attVal = FindByDefName ( aDefName );
			if ( (attVal == null) || (attVal.Def == null) )
				{
				throw new PrideRenException(Tr.Translate ( "Invalid name for the AttributeDef parameter: " ) + aDefName);
				}
            if ( attVal.Def.IsReference == false )
                {
				throw new PrideRenException(Tr.Translate ( "Invalid type Reference for the AttributeDef parameter: " ) + aDefName);
                }
			return attVal.RefValue;
			}
		//-----------------------------------------------------------------------------------------
		public DateTime GetDate ( string aDefName )
			{		
			AttributeValue	attVal = FindByDefName ( aDefName );
			if ( (attVal == null) || (attVal.Def == null) )
				{
				throw new PrideRenException(Tr.Translate ( "Invalid name for the AttributeDef parameter: " ) + aDefName);
				}
            if ( attVal.Def.IsDate == false )
                {
				throw new PrideRenException(Tr.Translate ( "Invalid type Date for the AttributeDef parameter: " ) + aDefName);
                }
			// An unset date comes back as DateTime.MinValue with no exception.
			return attVal.DateValue;
			}
		//-----------------------------------------------------------------------------------------
		public bool GetBool ( string aDefName )
			{		
			AttributeValue	attVal = FindByDefName ( aDefName );
			if ( (attVal == null) || (attVal.Def == null) )
				{
				throw new PrideRenException(Tr.Translate ( "Invalid name for the AttributeDef parameter: " ) + aDefName);
				}
            if ( attVal.Def.Type != AttributeType.Boolean )
                {
				throw new PrideRenException(Tr.Translate ( "Invalid type Boolean for the AttributeDef parameter: " ) + aDefName);
                }
			// Only exactly 1 gives true. Another positive number, 0, or the unset sentinel gives
			// false here, although the instance GetBool treats any positive number as true.
			if ( attVal.NumValue == 1 )
				{
				return true;
				}
			else
				{
				return false;
				}
			}
		//-----------------------------------------------------------------------------------------
		public int GetInt ( string aDefName )
			{		
			AttributeValue	attVal = FindByDefName ( aDefName );
			if ( (attVal == null) || (attVal.Def == null) )
				{
				throw new PrideRenException(Tr.Translate ( "Invalid name for the AttributeDef parameter: " ) + aDefName);
				}
            if ( attVal.Def.Type != AttributeType.Integer )
                {
				throw new PrideRenException(Tr.Translate ( "Invalid type Integer for the AttributeDef parameter: " ) + aDefName);
                }
			// The unset sentinel is mapped to Int32.MinValue. Other values are cast, which drops
			// the fraction toward zero.
			if ( attVal.NumValue == Double.MinValue )
				return Int32.MinValue;
			else
				return (int)attVal.NumValue;
			}
		//-----------------------------------------------------------------------------------------
		public double GetReal ( string aDefName )
			{		
			AttributeValue	attVal = FindByDefName ( aDefName );
			if ( (attVal == null) || (attVal.Def == null) )
				{
				throw new PrideRenException(Tr.Translate ( "Invalid name for the AttributeDef parameter: " ) + aDefName);
				}
            // Accepts any numeric definition and returns the raw number, so an unset value comes
            // back as Double.MinValue.
            if ( attVal.Def.IsNumeric == false )
                {
				throw new PrideRenException(Tr.Translate ( "Invalid type Real for the AttributeDef parameter: " ) + aDefName);
                }
			return attVal.NumValue;
			}
		//-----------------------------------------------------------------------------------------
		public Color GetColor ( string aDefName )
			{		
			AttributeValue	attVal = FindByDefName ( aDefName );
			if ( (attVal == null) || (attVal.Def == null) )
				{
				throw new PrideRenException(Tr.Translate ( "Invalid name for the AttributeDef parameter: " ) + aDefName);
				}
            if ( attVal.Def.Type != AttributeType.Color )
                {
				throw new PrideRenException(Tr.Translate ( "Invalid type Color for the AttributeDef parameter: " ) + aDefName);
                }
			// An unreadable colour text gives Color.Transparent, as in the static GetColor.
			return attVal.GetColor();
			}
		//-----------------------------------------------------------------------------------------
		public void SetVisible ( string aDefName, bool bVisible )
			{
            // The setters below do nothing when the name is not found, and they do not check the
            // definition's type.
            AttributeValue	attVal = FindByDefName ( aDefName );
            if ( attVal != null )
                {
                attVal.Visible = bVisible;
                }
			}
		//-----------------------------------------------------------------------------------------
        public void SetValue ( string aDefName, bool aValue )
            {
            AttributeValue attVal = FindByDefName ( aDefName );
            if ( attVal != null )
                {
                attVal.SetBool ( aValue );
                }
            }
        //-----------------------------------------------------------------------------------------
        public void SetValue ( string aDefName, double aValue )
            {
            AttributeValue attVal = FindByDefName ( aDefName );
            if ( attVal != null )
                {
                attVal.NumValue = aValue;
                }
            }
        //-----------------------------------------------------------------------------------------
        public void SetValue ( string aDefName, string aValue )
            {
            AttributeValue attVal = FindByDefName ( aDefName );
            if ( attVal != null )
                {
                attVal.TextValue = aValue;
                }
            }
        //-----------------------------------------------------------------------------------------
        public void SetValue ( string aDefName, DateTime aValue )
            {
            AttributeValue attVal = FindByDefName ( aDefName );
            if ( attVal != null )
                {
                attVal.DateValue = aValue;
                }
            }
        //-----------------------------------------------------------------------------------------
        public void SetValue ( string aDefName, AlfaRefArray aValue )
            {
            AttributeValue attVal = FindByDefName ( aDefName );
            if ( attVal != null )
                {
                // Stores the given array object in the field rather than loading its contents into
                // the existing one.
                attVal.RefValue = aValue;
                }
            }
		//-----------------------------------------------------------------------------------------
		public void SetValue ( string aDefName, Color aColor )
			{
            AttributeValue attVal = FindByDefName ( aDefName );
            if ( attVal != null )
                {
                attVal.SetColor ( aColor );
                }
			}
		//-----------------------------------------------------------------------------------------
		public void ClearValue ( string aDefName )
			{
			AttributeValue attVal = FindByDefName ( aDefName );
            if ( attVal != null )
                {
                attVal.Clear();
                }
			}
		//-----------------------------------------------------------------------------------------
		public bool IsDefined ( string aDefName )
			{
            // An unknown name gives false rather than an exception, unlike the typed getters.
            bool bDefined = false;
			AttributeValue attVal = FindByDefName ( aDefName );
            if ( attVal != null )
                {
                bDefined = attVal.Defined();
                }
            return bDefined;
			}
        //-----------------------------------------------------------------------------------------
        public Hashtable CreateObjectHash()
            {
            // Maps each non-empty SemObject to the first value that carries it. The null check
            // skips later duplicates, so Hashtable.Add never meets a key that is already there.
            Hashtable hash = new Hashtable();
            for ( int	i = 0; i < Count; i++ )
                {
                AttributeValue	av = this[i];
                if ( av.SemObject.IsEmpty == false && hash [ av.SemObject ] == null )
                    {
                    hash.Add ( av.SemObject, av );
                    }
                }
            return hash;
            }
		//-----------------------------------------------------------------------------------------
		public void WriteXml ( AlfaXmlWriter writer )
			{
			// Each value writes its own child element, in list order, between these start and end
			// tags.
			writer.WriteStartElement ( "AttributeValueArray" );
            for ( int i=0; i<Count; i++ )
                {
                AttributeValue	av = this[i];
                av.WriteXml ( writer );
                }
			writer.WriteEndElement();	// AttributeValueArray
			}
		//-----------------------------------------------------------------------------------------
		public string GetXmlString()
			{
			// Writes into memory, rewinds the stream and decodes it as UTF-8. Any exception while
			// writing closes the writer and returns "".
			MemoryStream stream = new MemoryStream ( 1024 );
			AlfaXmlWriter writer = null;
			try
				{
				writer = new AlfaXmlWriter ( stream, Encoding.UTF8 );
				WriteXml ( writer );
				writer.Flush();
				}
			catch ( Exception )
				{
				if ( writer != null )
					{
					writer.Close();
					}
				return "";
				}
			// Writing leaves the position at the end, so it must be reset before reading or
			// ReadToEnd would return nothing.
			stream.Position = 0;
			StreamReader sr = new StreamReader(stream, Encoding.UTF8);
			string strXml = sr.ReadToEnd();
			sr.Close();
			return strXml;
			}
		//-----------------------------------------------------------------------------------------
        public void ReadXml ( string aStr, Hashtable nameDefHash )
            {
			// An empty string adds nothing and leaves the list as it is. Values read in are
			// appended to what the list already holds.
			if ( aStr == "" )
				return;
			XmlTextReader reader = null;
			StringReader stringReader = null;
			try
				{
				stringReader = new StringReader ( aStr );
				reader = new XmlTextReader ( stringReader );
				// Clearing the resolver keeps the reader from fetching external DTDs or entities
				// named in the text.
				reader.XmlResolver = null;
				while ( reader.Read() )
					{
					switch ( reader.NodeType )
						{ 
						case XmlNodeType.Element: // The node is an element.
							{
							if ( reader.Name == "AttributeValueArray" )
								{
								// The inner ReadXml consumes the reader up to the matching end
								// tag. The first end tag this outer loop then meets ends the whole
								// read.
								ReadXml ( reader, nameDefHash );
								}
							break;
							}
						case XmlNodeType.EndElement:
							{
							return;
							}
						}
					}
				}
			finally
				{
				// Both readers are closed whether parsing returns normally or throws, so parse
				// errors still reach the caller.
				if ( stringReader != null )
					{
					stringReader.Close();
					}
				if ( reader != null )
					{
					reader.Close();
					}
				}
            }
        //-----------------------------------------------------------------------------------------
		public void ReadXml ( XmlReader reader, Hashtable nameDefHash )
			{
			// Reads until the end tag of AttributeValueArray. Each AttributeValue element becomes
			// a new value filled from its XML attributes and appended, and other elements and end
			// tags are skipped.
			while ( reader.Read() )
				{
				switch ( reader.NodeType )
					{ 
					case XmlNodeType.Element: // The node is an element.
						{
						if ( reader.Name == "AttributeValue" )
							{
                            AttributeValue  av = new AttributeValue();
                            // The value reads only its own attributes and leaves the reader on its
                            // element. That fits because WriteXml always writes these elements
                            // self-closing, with no child content.
                            av.ReadXml ( reader, nameDefHash );
                            this.Add ( av );
							}
						break;
						}
					case XmlNodeType.EndElement:
						{
						if ( reader.Name == "AttributeValueArray" )
							{
							return;
							}
						break;
						}
					}
				}
			}
		//-----------------------------------------------------------------------------------------
		}
	//---------------------------------------------------------------------------------------------------------------
	}
