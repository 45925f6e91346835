using QuanoLix;
using System;
using System.IO;
using System.Xml;

namespace AlfaCore
{
	/// <summary>
	/// Implements values with translations
	/// </summary>
	public class AlfaTrValue
	{
		/// <summary>
		/// XML tag to be used on xml serialization
		/// </summary>
		public const string XMLTAG = "AlfaTrValue";

		/// <summary>
		/// datum attribute
		/// </summary>
		protected string datum;

		/// <summary>
		/// cultural context of the value
		/// </summary>
		protected int cultureID = -1;

        public AlfaTrValue()
        {
        }

        public AlfaTrValue(string aDatum, int aCultureID)
        {
            datum = aDatum;
            cultureID = aCultureID;
        }

        #region Properties
        /// <summary>
        /// accessor for the datum attribute
        /// </summary>
        public virtual string Datum
		{
			get { return datum; }
			set { datum = value; }
		}

		/// <summary>
		/// Property for the cultureID attribute
		/// </summary>
		public int CultureID
		{
			get { return cultureID; }
			set { cultureID = value; }
		}

		#endregion Properties

		/// <summary>
		/// Indication whether any translation is defined or not
		/// </summary>
		public virtual bool Defined()
        {
			return ((datum != null) && (datum != ""));
		}

		/// <summary>
		/// Converts the object into its corresponding string value
		/// </summary>
		/// <returns>Converted string</returns>
		public override string ToString()
	    {
		    if (datum == null)
			    return "";

		    return datum.ToString();
	    }

		/// <summary>
		/// Overridingof the object equals method
		/// </summary>
		/// <param name="obj">Object to be compared to</param>
		/// <returns>True, if equal, otherwise false</returns>
		public override bool Equals(object obj)
	    {
			if (obj is AlfaTrValue)
			{
				AlfaTrValue trVal = (AlfaTrValue)obj;
				return (cultureID == trVal.cultureID);
			}
			return obj is int otherCultureID && cultureID == otherCultureID;
	    }

		/// <summary>
		/// Returns the hashcode for the class
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			return cultureID.GetHashCode();
		}

		/// <summary>
		/// Reads AlfaTrValue from database record into trVal.
		/// </summary>
		/// <param name="ms">Alfa model source object</param>
		/// <param name="trVal">Target AlfaValue object</param>
		/// <param name="dbReader">Source db data reader object</param>
		/// <param name="iField">Value field index in dbReader</param>
		/// <param name="bSql">
		/// True, if value source should be an SQL database,
		/// False - Alfa database.</param>
		public static void ReadTranslationsFromRecord(AlfaModelSource ms, AlfaValue trVal, 
			AlfaDbReader dbReader, ref int iField, bool bSql)
		{
			ReadTranslationsFromRecord(ms, trVal, dbReader, ref iField, bSql, false, AlfaReference.Empty, null, AnonymizationType.ToBeLeftUnchanged, false);
		}
		public static void ReadTranslationsFromRecord(AlfaModelSource ms, AlfaValue trVal,
			AlfaDbReader dbReader, ref int iField, bool bSql, bool bAnonymize, AlfaReference anIntanceRef, AlfaProperty prop, AnonymizationType type, bool useNewRandom)
		{
			AlfaIntArray dataCultures = ms.SourceManager.cultureManager.DataCultures;
			bool isNull = false;
			string strTr;
			int current = ms.DataCulture;

			// non-multi-cultural database has been opened.
			if (current == AlfaMultiCultureManager.Invariant)
			{
				if (!bSql)
					iField += dataCultures.Count;

				return;
			}

			// SQL database value - but value culture is not defined
			if (bSql && (current == -1))
				return;

			for (int i=0; i<dataCultures.Count; i++)
			{
				strTr = "";

				// current culture has been specified
				if (current != -1)
				{
					// but this culture has not been asked
					if (current != dataCultures[i])
					{
						 // value loading from in Alfa database
						if (!bSql)
							iField++;

						continue;
					}	
				
					// current culture is being asked to be read
					if (trVal.Type == AlfaValueType.String || trVal.Type == AlfaValueType.String)
					{
						strTr = dbReader.GetStringField(iField++, out isNull);
						if (bAnonymize && !String.IsNullOrEmpty(strTr))
							strTr = (string)AlfaAnonymizationManager.AnonymizeValue(strTr, anIntanceRef, prop, type, useNewRandom);
					}
					else
					{
						using (AlfaBuffer buffer = new AlfaBuffer())
						{
							dbReader.OpenBlob(iField);
							dbReader.GetBlobField(iField, buffer, out isNull);
							if (!isNull)
								strTr = buffer.GetString();

							dbReader.FreeBlob(iField);
							iField++;
						}
					}

					trVal.TranslatedDatum = (isNull || strTr.Equals("")) ? null : strTr;
				}
				else	// all value translations should be loaded
				{
					if (trVal.Type == AlfaValueType.String || trVal.Type == AlfaValueType.String)
					{
						strTr = dbReader.GetStringField(iField++, out isNull);
						if (bAnonymize && !String.IsNullOrEmpty(strTr))
							strTr = (string)AlfaAnonymizationManager.AnonymizeValue(strTr, anIntanceRef, prop, type, useNewRandom);
					}
					else
					{
						using (AlfaBuffer buffer = new AlfaBuffer())
						{
							dbReader.OpenBlob(iField);
							dbReader.GetBlobField(iField, buffer, out isNull);
							if (!isNull)
							{
								strTr = buffer.GetString();
								trVal.PutTranslation(strTr, dataCultures[i]);
							}

							dbReader.FreeBlob(iField);
							iField++;
						}
					}

					if ((strTr != null) && (strTr != ""))
					{
						trVal.PutTranslation(strTr, dataCultures[i]);
					}
				}
			}
		}

		/// <summary>
		/// Reads AlfaTextValue from database record into trVal.
		/// </summary>
		/// <param name="ms">Alfa model source object</param>
		/// <param name="trVal">Target AlfaTextValue object</param>
		/// <param name="dbReader">Source db data reader object</param>
		/// <param name="iField">Value field index in dbReader</param>
		/// <param name="bSql">
		/// True, if value source should be an SQL database,
		/// False - Alfa database.</param>
		/// <param name="bIsTranslatable">
		/// True, if value should be interpreted as translatable richtext(legacy mode),
		/// False - in multilanguage mode.</param>
		public static void ReadRichTextTranslationsFromRecord(AlfaModelSource ms, AlfaTextValue trVal,
			AlfaDbReader dbReader, ref int iField, bool bSql, bool bIsTranslatable)
		{
			AlfaIntArray dataCultures = ms.SourceManager.cultureManager.DataCultures;
			AlfaTrValueArray richtextDatum = null;
			int baseCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
			int current = ms.DataCulture;

			// non-multi-cultural database has been opened.
			if (current == AlfaMultiCultureManager.Invariant)
				current = baseCulture;

			// SQL database value - but value culture is not defined
			if (bSql && (current == -1))
				return;

			bool isNull;
			var mainCultureValue = dbReader.GetStringField(iField++, out isNull);
			if (!isNull && !String.IsNullOrEmpty(mainCultureValue))
			{
				richtextDatum = new AlfaTrValueArray();
				richtextDatum.Add(mainCultureValue, baseCulture);
			}

			foreach (var culture in DBSchemeManager.GetRichTextCultureIds(dataCultures, bIsTranslatable, baseCulture))
			{
				if (culture == baseCulture)
					continue;

				if (current != -1)
				{
					if (current != culture)
					{
						if (!bSql)
							iField++;

						continue;
					}

					var cultureValue = dbReader.GetStringField(iField++, out isNull);
					if (!isNull && !String.IsNullOrEmpty(cultureValue))
					{
						richtextDatum ??= new AlfaTrValueArray();
						richtextDatum.Add(cultureValue, culture);
					}
				}
				else
				{					
					var cultureValue = dbReader.GetStringField(iField++, out isNull);
					if (!isNull && !String.IsNullOrEmpty(cultureValue))
					{
						richtextDatum ??= new AlfaTrValueArray();
						richtextDatum.Add(cultureValue, culture);
					}
				}
			}

			trVal.RichTextDatum = richtextDatum;
		}

		/// <summary>
		///  Compares two value objects.
		/// </summary>
		/// <param name="aVal1In">First value object for comparison</param>
		/// <param name="aVal2In">Second value object for comparison</param>
		/// <param name="aProp">Source property</param>
		/// <param name="aClass">Class of source property</param>
		/// <param name="bCheckValueTranslationsForCopy">
		/// Should the translations be copied or substituted in ToString invocation</param>
		/// <returns>True, if values are considered to be equal, false - otherwise</returns>
		public static bool CompareValues(AlfaValue aVal1In, AlfaValue aVal2In, AlfaProperty aProp = null, AlfaClass aClass = null, bool bCheckValueTranslationsForCopy = false)
        {
			var aVal1 = aVal1In.GetCopy(bCheckValueTranslationsForCopy);
			var aVal2 = aVal2In.GetCopy(bCheckValueTranslationsForCopy);
			AlfaTrValueArray rtTrValue1 = null;
			AlfaTrValueArray rtTrValue2 = null;

			if (aVal1 is AlfaTextValue trVal1)
				rtTrValue1 = trVal1.RichTextDatum;
			if (aVal2 is AlfaTextValue trVal2)
				rtTrValue2 = trVal2.RichTextDatum;

			var rtTrValuesCompareResult = false;
			if (rtTrValue1 == null && rtTrValue2 != null)
				rtTrValuesCompareResult = true;
			if (rtTrValue1 != null && rtTrValue2 == null)
				rtTrValuesCompareResult = true;
			if (rtTrValue1 != null && rtTrValue2 != null)
				rtTrValuesCompareResult = !rtTrValue1.Equals(rtTrValue2);

            if (((aVal1.Datum == null) && (aVal2.Datum != null)) && !rtTrValuesCompareResult) return false;
            if (((aVal1.Datum != null) && (aVal2.Datum == null)) && !rtTrValuesCompareResult) return false;
            if (((aVal1.Datum != null) && (aVal2.Datum != null)) && (!aVal1.Datum.Equals(aVal2.Datum)) && !rtTrValuesCompareResult) return false;

            if (aVal1 != null)
			{
				if (aProp == null || (aClass.EnableInstanceTranslation && aProp.IsTranslatable))
				{
					if ((aVal1.TranslatedDatum != null))
					{
						AlfaTrValueArray trValues = aVal1.TranslatedDatum as AlfaTrValueArray;
						if (trValues != null)
						{
							for (int i = trValues.Count - 1; i >= 0; i--)
								if (trValues[i] == null || !trValues[i].Defined())
									trValues.RemoveAt(i);

							if (trValues.Count == 0)
								aVal1.TranslatedDatum = null;
						}
					}
					if ((aVal2.TranslatedDatum != null))
					{
						AlfaTrValueArray trValues = aVal2.TranslatedDatum as AlfaTrValueArray;
						if (trValues != null)
						{
							for (int i = trValues.Count - 1; i >= 0; i--)
								if (trValues[i] == null || !trValues[i].Defined())
									trValues.RemoveAt(i);

							if (trValues.Count == 0)
								aVal2.TranslatedDatum = null;
						}
					}
					if ((aVal1.TranslatedDatum == null) && (aVal2.TranslatedDatum != null)) return false;
					if ((aVal1.TranslatedDatum != null) && (aVal2.TranslatedDatum == null)) return false;

					if ((aVal1.TranslatedDatum != null) && (aVal2.TranslatedDatum != null))
					{
						if (!aVal1.TranslatedDatum.GetType().Equals(aVal2.TranslatedDatum.GetType()))
							return false;

						if (aVal1.TranslatedDatum is string && aVal2.TranslatedDatum is string)
						{
							string s1 = (string)aVal1.TranslatedDatum;
							string s2 = (string)aVal2.TranslatedDatum;

							if (!s1.Equals(s2))
								return false;
						}
						else
						{
							AlfaTrValueArray trArr1 = (AlfaTrValueArray)aVal1.TranslatedDatum;
							AlfaTrValueArray trArr2 = (AlfaTrValueArray)aVal2.TranslatedDatum;

							if (trArr1.Count != trArr2.Count)
								return false;

							for (int i = 0; i < trArr1.Count; i++)
							{
								AlfaTrValue trValue = trArr1[i];
								AlfaTrValue trValue2 = trArr2.FindByCulture(trValue.CultureID);

								if (trValue2 == null)
									return false;

								if (trValue.Datum != trValue2.Datum)
									return false;
							}
						}
					}
				}
			}

			if (aVal1 is AlfaTextValue trVal1Text && aVal2 is AlfaTextValue trVal2Text)
            {
				AlfaTrValueArray value1 = trVal1Text.RichTextDatum;
				AlfaTrValueArray value2 = trVal2Text.RichTextDatum;

				if (value1 != null)
                {
					for (int i = value1.Count - 1; i >= 0; i--)
					{
						var trValue = value1[i];
						if (trValue == null || !((AlfaTrValue)trValue).Defined())
							value1.RemoveAt(i);
					}

					if (value1.Count == 0)
						value1 = null;
				}

				if (value2 != null)
				{
					for (int i = value2.Count - 1; i >= 0; i--)
					{
						var trValue = value2[i];
						if (trValue == null || !((AlfaTrValue)trValue).Defined())
							value2.RemoveAt(i);
					}

					if (value2.Count == 0)
						value2 = null;
				}

				if ((value1 == null) && (value2 != null)) return false;
				if ((value1 != null) && (value2 == null)) return false;
				if ((value1 != null) && (value2 != null))
				{
					if (value1.Count != value2.Count)
						return false;

					foreach (AlfaTrValue val1 in value1)
					{
						AlfaTrValue val2 = value2.FindByCulture(val1.CultureID);

						if (val2 == null)
							return false;

						if (!String.Equals(val1.Datum, val2.Datum))
							return false;
					}
				}
            }
			return true;
		}

		/// <summary>
		/// The method is used for XML serializaton of an AlfaValue object.
		/// </summary>
		/// <param name="xmlWriter">Destinaton XML writer object</param>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			xmlWriter.WriteAttributeString("Culture", cultureID.ToString());
			xmlWriter.WriteAttributeString("Datum", datum);

			xmlWriter.WriteEndElement();
		}
		/// <summary>
		/// The method is used for XML deserializaton of an AlfaTrValue object.
		/// </summary>
		/// <param name="xmlReader">The XmlReader from which the Property will be read</param>
		public void ReadXml(System.Xml.XmlReader xmlReader)
		{
			for (int i=0; i<xmlReader.AttributeCount; i++)
			{
				xmlReader.MoveToAttribute(i);
				if (xmlReader.Name == "Culture")
					cultureID = System.Xml.XmlConvert.ToInt32(xmlReader.Value);
				else if (xmlReader.Name == "Datum")
					datum = xmlReader.Value;
			}

			xmlReader.MoveToElement();
		}

		/// <summary>
		/// This method is obsolete and is retained for post-migration needs.
		/// </summary>
		/// <param name="trgInst">The existing instance</param>
		/// <param name="aReader">The BinaryReader that contains the instance's translatable properties info.</param>
		public static void ReadTranslationsFromOldVersion(AlfaInstance trgInst, BinaryReader aReader)
		{
			AlfaReference.Empty.GetFromStream(aReader);

			int cultureID = aReader.ReadInt32();
			int numVals = aReader.ReadInt32();
			for (int index=0; index<numVals; index++)
			{
				string valStr = "";

				int iGlobalIndex = aReader.ReadInt32();
				AlfaValueType vType = (AlfaValueType)aReader.ReadInt32();
				if (vType == AlfaValueType.String || vType == AlfaValueType.String)
					valStr = aReader.ReadString();
				else if (vType == AlfaValueType.StringArray)
				{
					AlfaStrArray valStrs = new AlfaStrArray();
					valStrs.GetFromStream(aReader);
				}

				if (!valStr.Equals("") && iGlobalIndex >= 0 && iGlobalIndex < trgInst.Properties.Count)
				{

					AlfaValue alfaVal = trgInst.Properties[iGlobalIndex];
					if (alfaVal != null)
						alfaVal.PutTranslation(valStr, cultureID);
				}
			}
		}

		/// <summary>
		/// This method is obsolete and is retained for post-migration needs.
		/// </summary>
		/// <param name="trgInst">The existing instance</param>
		/// <param name="reader">The XmlTextReader that contains the instance's translatable properties info.</param>
		/// <param name="cultureID">The ID of a culture, in which the translations were defined</param>
		public static void ReadTranslationsFromOldVersion(AlfaInstance trgInst, System.Xml.XmlTextReader reader, int cultureID)
		{
			while (reader.Read())
			{
				if (reader.Name == "AlfaInstanceTranslation" && reader.NodeType == XmlNodeType.EndElement)
					break;

				if (reader.Name == "AlfaPropertyValueTranslation" && reader.NodeType == XmlNodeType.Element)
				{
					string name = "";
					string transDatum = "";
					AlfaValueType vType;

					for (int i=0; i<reader.AttributeCount; i++)
					{
						reader.MoveToAttribute(i);
						if (reader.Name == "Name") name = reader.Value;
						else if (reader.Name == "Type")
							vType = (AlfaValueType)Enum.Parse(typeof(AlfaValueType), reader.Value);
						else if (reader.Name == "TranslatedDatum") transDatum = reader.Value;
					}

					reader.MoveToElement();
					
					var p = trgInst.Class.GetProperty(name);
					if (p != null && p.IsTranslatable && trgInst.Class.EnableInstanceTranslation)
					{
						int index = trgInst.Class.GetPropertyIndex(name);
						if (index != -1)
						{	
							AlfaValue val = trgInst.Properties[index];
							if (val != null)
							{
								if (!String.IsNullOrEmpty(transDatum))
									val.PutTranslation(transDatum, cultureID);
							}
						}
					}						
				}
			}
		}
	}
}
