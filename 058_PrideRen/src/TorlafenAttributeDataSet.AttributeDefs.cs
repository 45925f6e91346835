/*
 * Holds the definition of one attribute and moves it between three forms: an AlfaInstance
 * (GetFromInstance, PutIntoInstance), an "AttributeDef" XML element (WriteXml, ReadXml), and
 * another AttributeDef (Set). The stored fields are the name, a multi-language caption and
 * description, a value type, a multiplicity flag, a default value, control info, a range of
 * allowed references, the definition's own reference and a reorderable flag. AttributeDefArray is
 * a typed list of definitions that can be searched by name or reference. It serializes the whole
 * list as an "AttributeDefArray" element, to and from a string. UpdateRefRange turns a change in
 * RefRange into relation adds and removes on a context.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// Summary description for AttributeDef.
	/// </summary>
	public class AttributeDef
	{
		public AttributeDef()
		{
		}

		public AttributeDef(string aName, AlfaCore.AttributeType aType)
		{
			name = aName;
			type = aType;
		}

		/// <summary>
		/// Copies through Set, which feeds the other definition's values into this instance's own
		/// value objects and rebuilds RefRange in place.
		/// </summary>
		public AttributeDef(AttributeDef aDef)
		{
			Set(aDef);
		}

		///<summary>
		/// Property for structural indicator about reorderability of values
		///</summary>
		public bool Reorderable
		{
			get { return bReorderable; }
			set { bReorderable = value; }
		}

		public QuanoLix.AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		private string name = "";
		public string Name
		{
			get { return name; }
			set	{ name = value; }
		}

		private AlfaCore.AlfaStrValue captionVal = new AlfaCore.AlfaStrValue();
		public string Caption
		{
			get 
			{ 
				// Falls back from the translated text to the raw Datum, then to the name. For
				// example, with no translation, an empty Datum and the name "Weight", the result
				// is "Weight".
				string tCaption = captionVal.ToTranslatedString();
				if ( string.IsNullOrEmpty(tCaption) )
				{
					tCaption = captionVal.Datum;
				}

				if ( string.IsNullOrEmpty(tCaption) )
				{
					tCaption = name;
				}

				return tCaption;
			}
		}

		public AlfaCore.AlfaStrValue CaptionVal
		{
			get	{ return captionVal; }
		}

		private AlfaCore.AlfaTextValue descrVal = new AlfaCore.AlfaTextValue();
		public string Description
		{
			// Unlike Caption, there is no fallback, so an untranslated description yields whatever
			// ToTranslatedString returns.
			get { return descrVal.ToTranslatedString(); }
		}

		public AlfaCore.AlfaTextValue DescrVal
		{
			get	{ return descrVal; }
		}

		private AlfaCore.AttributeType type = AlfaCore.AttributeType.String;
		public AlfaCore.AttributeType Type
		{
			get	{ return type; }
			set	{ type= value; }
		}

		private AlfaCore.AlfaStrValue typeCaptionVal = new AlfaCore.AlfaStrValue();
		public AlfaCore.AlfaStrValue TypeCaptionVal
		{
			get	{ return typeCaptionVal; }
		}

		public string TypeCaption
		{
			get 
			{ 
				// Uses the same fallback chain as Caption but ends at the enum name. With nothing
				// set and type Integer, this gives "Integer".
				string tTypeCaption = typeCaptionVal.ToTranslatedString();
				if ( string.IsNullOrEmpty(tTypeCaption) )
				{
					tTypeCaption = typeCaptionVal.Datum;
				}

				if ( string.IsNullOrEmpty(tTypeCaption) )
				{
					tTypeCaption = type.ToString();
				}

				return tTypeCaption;
			}
		}

		private bool bMultipleValues = false;
		public bool MultipleValues
		{
			get { return bMultipleValues; }
			set { bMultipleValues = value; }
		}

		private string defValue = "";
		public string DefValue
		{
			get
			{ return defValue; }
			set
			{ defValue = value;	}
		}

		private string controlInfo = "";
		public string ControlInfo
		{
			get	{ return controlInfo; }

			set { controlInfo = value; }
		}

		/// <summary> 
		/// The RefRange contains the possible references for Attribute values
		/// </summary>
		private AlfaCore.AlfaRefArray refRange = new AlfaCore.AlfaRefArray();
		public AlfaCore.AlfaRefArray RefRange
		{
			get	{ return refRange; }
			set { refRange = value;	}
		}

		/// <summary>
		/// Set, WriteXml and PutIntoInstance do not carry this dataset. Only Reset touches it,
		/// setting it to null.
		/// </summary>
		private AlfaCore.AlfaDataSet dsRange;
		public AlfaCore.AlfaDataSet Range
		{
			get	{ return dsRange; }
			set { dsRange = value; }
		}

		private QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;

		private bool bReorderable = false;

		/// <summary>
		/// Only Integer and Real count as numeric. Every other type, Date included, gives false.
		/// </summary>
		public bool IsNumeric
		{
			get
			{
				switch ( type )
				{
					case AlfaCore.AttributeType.Integer:
					case AlfaCore.AttributeType.Real:
						return true;
					default:
						return false;
				}
			}
		}

		public bool IsText
		{
			get
			{
				switch ( type )
				{
					case AlfaCore.AttributeType.String:
					case AlfaCore.AttributeType.Text:
					case AlfaCore.AttributeType.Url:
						return true;
					default:
						return false;
				}
			}
		}

		public bool IsDate
		{
			get
			{
				switch ( type )
				{
					case AlfaCore.AttributeType.Date:
						return true;
					default:
						return false;
				}
			}
		}

		public bool IsReference
		{
			get
			{
				switch ( type )
				{
					case AlfaCore.AttributeType.Reference:
					case AlfaCore.AttributeType.ReferenceC:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Stricter than IsReference. A Reference type with MultipleValues true makes IsReference
		/// true but this false.
		/// </summary>
		public bool IsSingleReference
		{
			get
			{
				return !bMultipleValues && 
						(this.type == AlfaCore.AttributeType.Reference || 
						this.type == AlfaCore.AttributeType.ReferenceC);
			}
		}

		/// <summary>
		/// Sets the translated string value of the multi-language caption.
		/// </summary>
		public void SetTrCaption(string aCaption)
		{
			// Only the translated text changes, and the Caption getter prefers it over Datum and
			// the name.
			captionVal.TranslatedDatum = aCaption;
		}

		public void Set(AttributeDef aDef)
		{
			name = aDef.name;
			captionVal.Set(aDef.captionVal);
			descrVal.Set(aDef.descrVal);
			type = aDef.type;
			bMultipleValues = aDef.bMultipleValues;
			typeCaptionVal.Set(aDef.typeCaptionVal);
			defValue = aDef.defValue;
			controlInfo = aDef.controlInfo;
			// RefRange is cleared and refilled, so this object keeps its own array and does not
			// share aDef's.
			refRange.Clear();
			refRange.Add(aDef.refRange);
			reference = new QuanoLix.AlfaReference(aDef.Reference);
			bReorderable = aDef.bReorderable;
		}

		public void GetFromInstance(AlfaCore.AlfaInstance anInst)
		{
			// Each field below is overwritten only when the instance supplies a value, and for
			// most fields only when that value is Defined. Otherwise the current value stays.
			// Description and TypeCaption are taken whenever they are non-null.
			reference = anInst.Reference;

			// attr. des.

			AlfaCore.AlfaStrValue sVal;
			AlfaCore.AlfaBoolValue bVal;
			AlfaCore.AlfaRefCValue rVal;

			// Name
			sVal = anInst.GetStrValue("Name");
			if ( sVal != null )
				if ( sVal.Defined() )
					name = sVal.Datum;

			// Caption
			sVal = anInst.GetStrValue("Caption");
			if ( sVal != null )
				if ( sVal.Defined() )
					captionVal = sVal;

			// Description
			AlfaCore.AlfaTextValue tVal = anInst.GetTextValue("Description");
			if ( tVal != null )
				descrVal = tVal;

			// Type
			sVal = anInst.GetStrValue("Type");
			if ( sVal != null )
				if ( sVal.Defined() )
				{
					try
					{
						// An unknown type name makes Enum.Parse throw. The error is logged at
						// debug level and the previous type is kept.
						type = (AlfaCore.AttributeType)Enum.Parse(typeof(AlfaCore.AttributeType),sVal.Datum);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(QuanoLix.LogSubjects.General,ex.Message,ex);
					}
				}

			// TypeCaption
			sVal = anInst.GetStrValue("TypeCaption");
			if ( sVal != null )
				typeCaptionVal = sVal;

			// MultipleValues
			bVal = anInst.GetBoolValue("MultipleValues");
			if ( bVal != null )
				if ( bVal.Defined() )
					bMultipleValues = bVal.Datum;

			// DefValue
			sVal = anInst.GetStrValue("DefValue");
			if ( sVal != null )
				if ( sVal.Defined() )
					defValue = sVal.Datum;

			// ControlInfo
			tVal = anInst.GetTextValue("ControlInfo");
			if ( tVal != null )
				if ( tVal.Defined() )
					controlInfo = tVal.Datum;

			// RefRange
			rVal = anInst.GetRefCValue("RefRange");
			if ( rVal != null )
				if ( rVal.Defined() )
					refRange = rVal.Datum;
		}

		/// <summary>
		/// With bWithName false, only the type-related values are written, and the instance's Name,
		/// Caption and Description are left as they were. Reference and Reorderable are not written
		/// in either case.
		/// </summary>
		public void PutIntoInstance(AlfaCore.AlfaInstance anInst, bool bWithName)
		{
			// attr. des.
			if ( bWithName )
			{
				anInst.PutValue("Name",name);
				anInst.PutValue("Caption",captionVal);
				anInst.PutValue("Description",descrVal);
			}

			anInst.PutValue("Type",type.ToString());
			anInst.PutValue("TypeCaption",typeCaptionVal);
			anInst.PutValue("MultipleValues",bMultipleValues);
			anInst.PutValue("DefValue",defValue);
			anInst.PutValue("ControlInfo",controlInfo);
			anInst.PutValue("RefRange",refRange);
		}

		/// <summary>
		/// orgRefRange is the range as it was before editing. For example, original {A,B} and
		/// current {B,C} add a "RefRange" relation to C and remove the one to A, both from this
		/// definition's reference, so that reference has to be set first.
		/// </summary>
		public void UpdateRefRange(AlfaCore.IAlfaContext aCntx, AlfaCore.AlfaRefArray orgRefRange)
		{
			// updating RefRange
			AlfaCore.AlfaRefArray resRefRange;

			resRefRange = refRange.Difference(orgRefRange);

			if (resRefRange.Count > 0)
			{
				for (int i = 0; i < resRefRange.Count; i++)
				{
					AlfaReference bRef = (QuanoLix.AlfaReference) resRefRange[i];
					aCntx.AddRelation(reference,"RefRange",bRef);
				}
			}

			// subtracting		
			resRefRange = orgRefRange.Difference(refRange);

			if (resRefRange.Count > 0)
			{
				for (int i = 0; i < resRefRange.Count; i++)
				{
					AlfaReference bRef = (QuanoLix.AlfaReference) resRefRange[i];
					aCntx.RemoveRelation(reference,"RefRange",bRef);
				}
			}

		}

		/// <summary>
		/// The new value is tied to this definition, and its initial content comes from parsing
		/// DefValue as an XML string.
		/// </summary>
		public AttributeValue CreateValue(QuanoLix.AlfaReference aSemObject)
		{
			AttributeValue attrVal = new AttributeValue(this);

			attrVal.SemObject = aSemObject;

			attrVal.SetXmlStringValue(defValue);

			return attrVal;
		}

		/// <summary>
		/// The caption, description and type caption get fresh objects rather than being cleared,
		/// while refRange is cleared in place.
		/// </summary>
		public void Reset()
		{
			name = "";
			captionVal = new AlfaCore.AlfaStrValue();
			descrVal = new AlfaCore.AlfaTextValue();
			type = AlfaCore.AttributeType.String;
			bMultipleValues = false;
			typeCaptionVal = new AlfaCore.AlfaStrValue();
			defValue = "";
			controlInfo = "";
			refRange.Clear();
			reference = QuanoLix.AlfaReference.Empty;
			dsRange = null;

			bReorderable = false;
		}

		#region xml function

		/// <summary>
		/// Only Name and Type are always written. Every other attribute is left out when it equals
		/// what ReadXml would keep on a fresh definition. Caption is compared after resolving its
		/// fallbacks, so a caption equal to the name is omitted and reads back through the name
		/// fallback.
		/// </summary>
		public void WriteXml(QuanoLix.AlfaXmlWriter writer)
		{
			writer.WriteStartElement("AttributeDef");
			writer.WriteAttributeString("Name",name);

			if ( Caption != name )
			{
				writer.WriteAttributeString("Caption",Caption);
			}

			if ( Description != "" )
			{
				writer.WriteAttributeString("Description",Description);
			}

			string tmpStr = type.ToString();
			writer.WriteAttributeString("Type",tmpStr);

			if ( TypeCaption != tmpStr )
			{
				writer.WriteAttributeString("TypeCaption",TypeCaption);
			}

			// if MultipleValues==False then it's a default case, and we don't need to write it.
			if ( bMultipleValues )
			{
				writer.WriteAttributeString("MultipleValues",XmlConvert.ToString(bMultipleValues));
			}

			// if defValue == "" then writing to xml is not necessary, since it's a default case.
			if ( defValue != "" )
			{
				writer.WriteAttributeString("DefValue",defValue);
			}

			// if controlInfo == "" then writing to xml is not necessary, since it's a default case.
			if ( controlInfo != "" )
			{
				writer.WriteAttributeString("ControlInfo",controlInfo);
			}

			// if nothing is refered then writing to xml is not necessary
			if ( refRange.Count > 0 )
			{
				writer.WriteAttributeString("RefRange",refRange.ToCommaString());
			}

			// writing out attriubute reference, if exists
			if ( !reference.IsEmpty )
			{
				writer.WriteAttributeString("Reference",reference.ToRefString());
			}

			if ( bReorderable )
			{
				// The attribute name must stay identical to the one ReadXml checks for, or the
				// flag will not round-trip.
				writer.WriteAttributeString("Reordeable",XmlConvert.ToString(bReorderable));
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// The reader must be positioned on an AttributeDef start element. Attributes are read by
		/// index, unrecognised names are ignored, and a bad Type or boolean value makes Enum.Parse
		/// or XmlConvert.ToBoolean throw, with no handling here.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for ( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute(i);
				if ( reader.Name == "Name" )
				{
					name = reader.Value;
					continue;
				}

				if ( reader.Name == "Caption" )
				{
					captionVal.Set(reader.Value);
					continue;
				}

				if ( reader.Name == "Description" )
				{
					descrVal.Set(reader.Value);
					continue;
				}

				if ( reader.Name == "Type" )
				{
					type = (AlfaCore.AttributeType)Enum.Parse(typeof(AlfaCore.AttributeType), reader.Value);
					continue;
				}

				if ( reader.Name == "TypeCaption" )
				{
					typeCaptionVal.Set(reader.Value);
					continue;
				}

				if ( reader.Name == "MultipleValues" )
				{
					bMultipleValues = XmlConvert.ToBoolean(reader.Value);
					continue;
				}

				if ( reader.Name == "DefValue" )
				{
					defValue = reader.Value;
					continue;
				}
			
				if ( reader.Name == "ControlInfo" )
				{
					controlInfo = reader.Value;
					continue;
				}
			
				if ( reader.Name == "RefRange" )
				{
					refRange.Clear();
					// The value is split on commas, the same format that ToCommaString produces in
					// WriteXml.
					refRange.Set(reader.Value,',');
					continue;
				}

				if ( reader.Name == "Reference" )
				{
					reference = new QuanoLix.AlfaReference(reader.Value);
					continue;
				}

				if ( reader.Name == "Reordeable" )
				{
					bReorderable = XmlConvert.ToBoolean(reader.Value);
					continue;
				}
		   
			}
		
			// Going back from the last attribute to the element is needed for IsEmptyElement to
			// describe the element itself.
			reader.MoveToElement();

			if ( reader.IsEmptyElement )
			{
				return;
			}

			// Any child content is skipped. The reader stops on the AttributeDef end tag, which
			// the array's ReadXml loop then reads past.
			while ( reader.Read() )
			{
			 
				if ( reader.NodeType == XmlNodeType.EndElement &&
					 reader.Name == "AttributeDef" )
				{
					break;
				}
			}
		}

		#endregion

		public override string ToString()
		{
			return name;
		}
	}

	public class AttributeDefArray : QuanoLix.AlfaObjectArray
	{
		public AttributeDefArray() : base(4) {}

		public AttributeDefArray(int aSize) : base(aSize) {}

		public new AttributeDef this[int index]
		{
			get {return (AttributeDef)base[index];}
			set {base[index] = value;}
		}

		/// <summary>
		/// A linear search that returns the first definition with that name, or null when there is
		/// none. Names are not required to be unique.
		/// </summary>
		public AttributeDef Find(string aName)
		{
			AttributeDef tDef;

			for (int i = 0; i < Count; i++)
			{
				tDef = this[i];

				if ( tDef.Name == aName)
					return tDef;
			}
				
			return null;
		}

		public AttributeDef Find(QuanoLix.AlfaReference aRef)
		{
			AttributeDef tDef;

			for (int i = 0; i < Count; i++)
			{
				tDef = this[i];

				if ( tDef.Reference.Equals(aRef) )
					return tDef;
			}

			return null;
		}

		/// <summary>
		/// Adds one entry per definition in list order, including empty references.
		/// </summary>
		public AlfaCore.AlfaRefArray GetReferences()
		{
			AlfaCore.AlfaRefArray rArray = new AlfaCore.AlfaRefArray();

			for ( int i = 0; i < Count; i++ )
			{
				rArray.Add(this[i].Reference);
			}

			return rArray;
		}

		public void GetRefRangeReferences(AlfaCore.RefHashArray refs)
		{
			for ( int i = 0; i < Count; i++ )
			{
				refs.Adjoin(this[i].RefRange);
			}
		}

		#region xml functions
		
		public void WriteXml(QuanoLix.AlfaXmlWriter writer)
		{
			writer.WriteStartElement("AttributeDefArray");

			for (int i = 0; i < Count; i++)
			{
				this[i].WriteXml(writer);
			}

			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Writes the list as UTF-8 into a memory stream, rewinds it and reads it back as text. Any
		/// exception while writing gives an empty string instead of partial XML.
		/// </summary>
		public string GetXmlString()
		{
			MemoryStream msRes = new MemoryStream(1024);
			QuanoLix.AlfaXmlWriter resWriter = null;
			
			try 
			{
				resWriter = new QuanoLix.AlfaXmlWriter(msRes,Encoding.UTF8);
				this.WriteXml(resWriter);

				resWriter.Flush();
			}
			catch (Exception) 
			{
				if ( resWriter != null )
				{
					resWriter.Close();
				}
				return "";
			}

			msRes.Position = 0;
			StreamReader sqrReader = new StreamReader(msRes,Encoding.UTF8);
			string resStr = sqrReader.ReadToEnd();
			sqrReader.Close();

			return resStr;
		}

		/// <summary>
		/// Returns at once for an empty string. Definitions are added to what the array already
		/// holds, not swapped for it. The first AttributeDefArray element is handed to the
		/// XmlReader overload, and the first end element reached here ends the read.
		/// </summary>
		public void ReadXml(string aStr)
		{
			if ( aStr == "" )
			{
				return;
			}

			XmlTextReader reader = null;
			StringReader sReader = null; 
			try
			{
				sReader = new StringReader(aStr);

				reader = new XmlTextReader(sReader);
				// DTD content is ignored and no resolver is set, so parsing fetches no external
				// resources.
				reader.DtdProcessing = DtdProcessing.Ignore;
				reader.XmlResolver = null;

				while ( reader.Read() )
				{
					switch ( reader.NodeType )
					{
						case XmlNodeType.Element:
							if ( reader.Name == "AttributeDefArray" )
							{
								this.ReadXml(reader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if ( sReader != null )
				{
					sReader.Close();
				}

				if ( reader != null )
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Each AttributeDef element becomes a new definition appended in document order. The loop
		/// ends at the AttributeDefArray end tag, or when the reader runs out of input.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			while ( reader.Read() )
			{
				switch ( reader.NodeType )
				{
					case XmlNodeType.Element:
						
						if ( reader.Name == "AttributeDef" )
						{
							AttributeDef tDef = new AttributeDef();
							tDef.ReadXml(reader);
							this.Add(tDef);
						}
						break;
					case XmlNodeType.EndElement:

						if ( reader.Name == "AttributeDefArray" )
							return;
						break;
				}
			}
		}
		
		#endregion

		/// <summary>
		/// Builds a lookup from name to definition in which the first definition with a given name
		/// wins. For example, two definitions both named "Size" leave only the earlier one in the
		/// table.
		/// </summary>
		public System.Collections.Hashtable CreateNameDefHash()
		{
			System.Collections.Hashtable dataHash = new System.Collections.Hashtable();
			for ( int i = 0; i < this.Count; i++ )
			{
				AttributeDef def = this[i];

				if ( dataHash[def.Name] == null )
				{
					dataHash.Add(def.Name,def);
				}
			}
            
			return dataHash;
		}

	}
}
