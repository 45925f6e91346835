/*
 * Describes how one external table or view maps onto an Alfa class: its external name, an extra
 * condition, attribute mappings flagged as key, search, show or sort, plus relations and SQL
 * commands. The Get*Names helpers project the attribute list into name lists; the DB connector
 * uses some of them to build the select list and ORDER BY. WriteXml and ReadXml round-trip the
 * object as an ExternalObject element with child elements. ReadXml also accepts the older flat
 * attributes AttributeMapping, MappingKey and the search, show and sort lists, turning them into
 * attribute entries. Equality and hash code depend only on the Alfa class name.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaExternalObject : IAlfaXmlSerializable
	{
		public const string XMLTAG = "ExternalObject";
		public const string ExternalIDProp = "EXTERNAL_ID";
		public const string ExternalSourceProp = "EXTERNAL_SOURCE";
		public const string ExternalSyncTimeProp = "EXTERNAL_SYNCTIME";
        public const string ExternalADBTO = "EXTERNAL_ADBTO";

        protected string alfaClass = "";
		protected string extName = "";
		protected string addCondition = "";

		protected bool bCreateIfNotFound = true;
		/// <summary>
		/// Unlike the class name, external name and condition, ReadXml does not reset this field,
		/// so when the XML attribute is missing the current value is kept; the same holds for the
		/// creation values and CreateIfNotFound.
		/// </summary>
		protected string alfaDeletedFlagProp = "DeletionRequested";
		protected string alfaPropCreationVals = "";
		protected AlfaExternalAttributeArray attributes = new AlfaExternalAttributeArray();
		protected AlfaSqlStatementArray sqlCommands = new AlfaSqlStatementArray();
		protected AlfaExternalRelationArray relatedAttributes = new AlfaExternalRelationArray();

        /// <summary>
        /// ReadXml always assigns this from the element, whether or not the attribute is present.
        /// </summary>
        public int SelectorTimeout { get; set; } = -1;

        /// <summary>
        /// Creation an instance of external object
        /// </summary>
        public AlfaExternalObject() { }

		public string AlfaDeletedFlagProperty { get { return alfaDeletedFlagProp; } set { alfaDeletedFlagProp = value; } }
		public string AlfaPropertiesCreationValues { get { return alfaPropCreationVals; } set { alfaPropCreationVals = value; } }
		public string AlfaClass { get { return alfaClass; } set { alfaClass = value; } }
		public string ExternalName { get { return extName; } set { extName = value; } }
		public string AdditionalCondition { get { return addCondition; } set { addCondition = value; } }
		public bool CreateIfNotFound { get { return bCreateIfNotFound; } set { bCreateIfNotFound = value; } }

		public AlfaExternalAttributeArray Attributes { get { return attributes; } set { attributes = value; } }
		public AlfaExternalRelationArray Relations { get { return relatedAttributes; } set { relatedAttributes = value; } }
		public AlfaSqlStatementArray SqlCommands { get { return sqlCommands; } set { sqlCommands = value; } }

		/// <summary>
		/// Returns the external name of every attribute in list order, keeping empty names and
		/// duplicates; GetMappingExternalNames builds the same list.
		/// </summary>
		public AlfaStrArray GetAllExternalNames()
		{
			AlfaStrArray _sl = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				_sl.Add(attributes[i].ExternalName);
			}
			return _sl;
		}

		public AlfaStrArray GetAllPropertyNames()
		{
			AlfaStrArray _sl = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				_sl.Add(attributes[i].AlfaProperty);
			}
			return _sl;
		}

		public AlfaStrArray GetSearchExternalNames()
		{
			AlfaStrArray _sl = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				if (attributes[i].UseForSearch)
				{
					_sl.Add(attributes[i].ExternalName);
				}
			}
			return _sl;
		}
		public AlfaStrArray GetShowExternalNames()
		{
			AlfaStrArray _sl = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				if (attributes[i].UseForShow)
				{
					_sl.Add(attributes[i].ExternalName);
				}
			}
			return _sl;
		}

		public AlfaStrArray GetSortAttributeNames()
		{
			AlfaStrArray _sl = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				if (attributes[i].UseForSort)
				{
					_sl.Add(attributes[i].ExternalName);
				}
			}
			return _sl;
		}

		public AlfaStrArray GetMappingExternalNames()
		{
			AlfaStrArray _sl = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				_sl.Add(attributes[i].ExternalName);
			}
			return _sl;
		}

		/// <summary>
		/// Skips attributes that have no Alfa property, whereas GetKeyPropertyNames adds the
		/// property of every key attribute even when it is empty.
		/// </summary>
		public AlfaStrArray GetMappingPropertyNames()
		{
			AlfaStrArray _sl = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				if (attributes[i].AlfaProperty != "")
				{
					_sl.Add(attributes[i].AlfaProperty);
				}
			}
			return _sl;
		}

		public AlfaStrArray GetKeyExternalNames()
		{
			AlfaStrArray _sl = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				if (attributes[i].IsKey)
				{
					_sl.Add(attributes[i].ExternalName);
				}
			}
			return _sl;
		}

		public AlfaStrArray GetKeyPropertyNames()
		{
			AlfaStrArray _sl = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				if (attributes[i].IsKey)
				{
					_sl.Add(attributes[i].AlfaProperty);
				}
			}
			return _sl;
		}

		/// <summary>
		/// Clears both lists, then splits AlfaPropertiesCreationValues into comma entries of
		/// property:value and fills the two lists in parallel. Entries without a colon are skipped,
		/// and only the first two parts of an entry are used. For example, State:New,Owner,Kind:A
		/// gives the properties State and Kind with the values New and A.
		/// </summary>
		public void GetAlfaProptiesAndCreateValues(AlfaStrArray anAlfaProps, AlfaStrArray aCreateVals)
		{
			AlfaStrArray _sl = new AlfaStrArray(alfaPropCreationVals, ',');
			anAlfaProps.Clear();
			aCreateVals.Clear();
			for (int i = 0; i < _sl.Count; i++)
			{
				AlfaStrArray _sl0 = new AlfaStrArray(_sl[i], ':');
				if (_sl0.Count > 1)
				{
					anAlfaProps.Add(_sl0[0]);
					aCreateVals.Add(_sl0[1]);
				}
			}
		}

		/// <summary>
		/// An object equals a string holding the same class name and any external object with that
		/// class name, using ordinal, case-sensitive comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is string)
				return alfaClass.Equals((string)obj);
			if (obj is AlfaExternalObject)
				return alfaClass.Equals(((AlfaExternalObject)obj).alfaClass);
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return alfaClass.GetHashCode();
		}

		public override string ToString()
		{
			if (string.IsNullOrWhiteSpace(extName))
				return alfaClass;
			return (extName + "=>" + alfaClass).ToString();
		}

		#region IAlfaXmlSerializable Members

		public string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// Writes the scalar settings as XML attributes, then the attributes, relations and SQL
		/// commands as child elements in that order; the older flat attributes are never written
		/// back.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("AlfaClass", alfaClass);
			writer.WriteAttributeString("ExternalName", extName);
			writer.WriteAttributeString("AdditionalCondition", addCondition);
			writer.WriteAttributeString("AlfaDeletedFlagProperty", alfaDeletedFlagProp);
			writer.WriteAttributeString("AlfaPropertiesCreationValues", alfaPropCreationVals);
			writer.WriteAttributeString("CreateIfNotFound", XmlConvert.ToString(bCreateIfNotFound));
            XmlSerializableUtils.WriteInt(writer, "SelectorTimeout", SelectorTimeout);
            for (int i = 0; i < attributes.Count; i++)
			{
				attributes[i].WriteXml(writer);
			}
			for (int i = 0; i < relatedAttributes.Count; i++)
			{
				relatedAttributes[i].WriteXml(writer);
			}
			for (int i = 0; i < sqlCommands.Count; i++)
			{
				sqlCommands[i].WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Expects the reader on the ExternalObject start element. It reads the element's
		/// attributes first, then its child elements until the matching end tag, where it stops.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// Attributes, relations and SQL commands are cleared before reading.
			alfaClass = "";
			extName = "";
			addCondition = "";
			attributes.Clear();
			relatedAttributes.Clear();
			sqlCommands.Clear();
			string _s;
			_s = reader.GetAttribute("AlfaClass");
			if (_s != null)
				alfaClass = _s;
			_s = reader.GetAttribute("ExternalName");
			if (_s != null)
				extName = _s;
			else //nazev externi tridy byl v minulosti uvadem pro atribut ExternalClass
			{
				_s = reader.GetAttribute("ExternalClass");
				if (_s != null)
					extName = _s;
			}
			_s = reader.GetAttribute("AdditionalCondition");
			if (_s != null)
				addCondition = _s;
			_s = reader.GetAttribute("AlfaDeletedFlagProperty");
			if (_s != null)
				alfaDeletedFlagProp = _s;
			_s = reader.GetAttribute("AlfaPropertiesCreationValues");
			if (_s != null)
				alfaPropCreationVals = _s;
			_s = reader.GetAttribute("CreateIfNotFound");
			if (_s != null)
			{
				try
				{
					// An unparsable value is only logged, and the previous setting is kept.
					bCreateIfNotFound = XmlConvert.ToBoolean(_s);
				}
				catch (Exception exc)
				{
					LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
				}
			}
			// The order matters: MappingKey marks attributes created from AttributeMapping, and
			// the search, show and sort lists reuse attributes by external name or add new ones.
			_s = reader.GetAttribute("AttributeMapping");
			if (_s != null)
				ReadFromAttributesMapping_61(_s);
			_s = reader.GetAttribute("MappingKey");
			if (_s != null)
				ReadFromMappingKey_61(_s);
			_s = reader.GetAttribute("ExternalSearchAttributes");
			if (_s != null)
				ReadFromExternalSearchAttributes_61(_s);
			_s = reader.GetAttribute("ExternalShowAttributes");
			if (_s != null)
				ReadFromExternalShowAttributes_61(_s);
			_s = reader.GetAttribute("ExternalSortAttributes");
			if (_s != null)
				ReadFromExternalSortAttributes_61(_s);
            SelectorTimeout = XmlSerializableUtils.GetInt(reader, "SelectorTimeout");
            // An empty element has no children and no end tag to read, so captions are rescanned
            // here before returning.
            if (reader.IsEmptyElement)
			{
				attributes.RescanCaptions();
				return;
			}
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case System.Xml.XmlNodeType.Element:
						{
							if (reader.Name == "ExternalAttribute")
							{
								AlfaExternalAttribute _ea = new AlfaExternalAttribute();
								_ea.ReadXml(reader);
								attributes.Add(_ea);
							}
							if (reader.Name == "ExternalRelation")
							{
								AlfaExternalRelation _er = new AlfaExternalRelation();
								_er.ReadXml(reader);
								relatedAttributes.Add(_er);
							}
							if (reader.Name.Equals("SqlCommand"))
							{
								AlfaSqlStatement _sq = new AlfaSqlStatement();
								_sq.ReadXml(reader);
								sqlCommands.Add(_sq);
							}
							break;
						}
					case System.Xml.XmlNodeType.EndElement:
						{
							if (reader.Name == XMLTAG)
								return;
							break;
						}
				}
			}
			attributes.RescanCaptions();
		}

		/// <summary>
		/// Each comma entry of the form external:property becomes a new attribute, and entries
		/// without exactly two parts are ignored. For example, CUST_NO:Number,NAME:Name adds two
		/// attributes.
		/// </summary>
		private void ReadFromAttributesMapping_61(string aDef)
		{
			AlfaStrArray _sl = new AlfaStrArray(aDef, ',');
			for (int i = 0; i < _sl.Count; i++)
			{
				AlfaStrArray _sl0 = new AlfaStrArray(_sl[i], ':');
				if (_sl0.Count == 2)
				{
					AlfaExternalAttribute _ea = new AlfaExternalAttribute(_sl0[0]);
					_ea.AlfaProperty = _sl0[1];
					attributes.Add(_ea);
				}
			}
		}

		/// <summary>
		/// Flags as keys the existing attributes whose Alfa property is listed; unknown names are
		/// ignored, so it only has an effect after AttributeMapping has been read.
		/// </summary>
		private void ReadFromMappingKey_61(string aDef)
		{
			AlfaStrArray _sl = new AlfaStrArray(aDef, ',');
			for (int i = 0; i < _sl.Count; i++)
			{
				AlfaExternalAttribute _ea = attributes.FindByAlfaProp(_sl[i]);
				if (_ea != null)
				{
					_ea.IsKey = true;
				}
			}
		}

		/// <summary>
		/// An entry is an external name, optionally followed by :caption. Every attribute with that
		/// external name is flagged for search, and one is created when none exists.
		/// </summary>
		private void ReadFromExternalSearchAttributes_61(string aDef)
		{
			AlfaStrArray _sl = new AlfaStrArray(aDef, ',');
			for (int i = 0; i < _sl.Count; i++)
			{
				AlfaStrArray _sl0 = new AlfaStrArray(_sl[i], ':');
				if (_sl0.Count == 0)
				{
					continue;
				}
				AlfaExternalAttributeArray _eal = new AlfaExternalAttributeArray();
				attributes.FindByExtName(_sl0[0], _eal);
				if (_eal.Count == 0)
				{
					AlfaExternalAttribute _ea = new AlfaExternalAttribute(_sl0[0]);
					attributes.Add(_ea);
					_eal.Add(_ea);
				}
				for (int j = 0; j < _eal.Count; j++)
				{
					_eal[j].UseForSearch = true;
					if (_sl0.Count > 1)
					{
						_eal[j].ExternalCaption = _sl0[1];
					}
				}
			}
		}

		private void ReadFromExternalShowAttributes_61(string aDef)
		{
			AlfaStrArray _sl = new AlfaStrArray(aDef, ',');
			for (int i = 0; i < _sl.Count; i++)
			{
				AlfaStrArray _sl0 = new AlfaStrArray(_sl[i], ':');
				if (_sl0.Count == 0)
				{
					continue;
				}
				AlfaExternalAttributeArray _eal = new AlfaExternalAttributeArray();
				attributes.FindByExtName(_sl0[0], _eal);
				if (_eal.Count == 0)
				{
					AlfaExternalAttribute _ea = new AlfaExternalAttribute(_sl0[0]);
					attributes.Add(_ea);
					_eal.Add(_ea);
				}
				for (int j = 0; j < _eal.Count; j++)
				{
					_eal[j].UseForShow = true;
					if (_sl0.Count > 1)
					{
						_eal[j].ExternalCaption = _sl0[1];
					}
					// Width defaults to 50, and a third part overrides it; NAME:Name:120 sets 120,
					// while an unparsable width is logged and 50 stays.
					_eal[j].ShowWidth = 50;
					if (_sl0.Count > 2)
					{
						try
						{
							_eal[j].ShowWidth = XmlConvert.ToInt32(_sl0[2]);
						}
						catch (Exception exc)
						{
							LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sort entries are plain external names, with no caption part.
		/// </summary>
		private void ReadFromExternalSortAttributes_61(string aDef)
		{
			AlfaStrArray _sl = new AlfaStrArray(aDef, ',');
			for (int i = 0; i < _sl.Count; i++)
			{
				AlfaExternalAttributeArray _eal = new AlfaExternalAttributeArray();
				attributes.FindByExtName(_sl[i], _eal);
				if (_eal.Count == 0)
				{
					AlfaExternalAttribute _ea = new AlfaExternalAttribute(_sl[i]);
					attributes.Add(_ea);
					_eal.Add(_ea);
				}
				for (int j = 0; j < _eal.Count; j++)
				{
					_eal[j].UseForSort = true;
				}
			}
		}

		/// <summary>
		/// Collects the captions of all attributes for translation, with duplicates removed.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings()
		{
			AlfaStrArray sa = new AlfaStrArray();
			for (int i = 0; i < attributes.Count; i++)
			{
				sa.Add(attributes[i].ExternalCaption);
			}
			sa.RemoveDuplications();
			return sa;
		}
		#endregion
	}
}
