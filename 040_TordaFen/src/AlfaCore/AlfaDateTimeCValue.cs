using System;
using QuanoLix;

namespace AlfaCore;

/**
 * <summary>Value of dateTime type in C-module</summary>
 */
public class AlfaDateTimeCValue : AlfaValue {

	/**
	 * <summary>Construct an empty DateTimeCValue with type of DATE_TIME_ARR</summary>
	 */
	public AlfaDateTimeCValue()
		: base(AlfaValueType.DateTimeArray) {
	}

	/**
	 * <summary>Construct AlfaDateTimeCValue with a datum from an AlfaDTArray</summary>
	 * <param name="aVal">DateTime array which is a base for the construction</param>
	 */
	public AlfaDateTimeCValue(AlfaDTArray aVal)
		: base(AlfaValueType.DateTimeArray) {
		datum = new AlfaDTArray(aVal);
	}

	/**
	 * <summary>Construct an empty DateTimeCValue</summary>
	 * <param name="aType"> specific DateTime type</param>
	 */
	public AlfaDateTimeCValue(AlfaValueType aType)
		: base(aType) {
		// The element type set by the caller decides the XML format and the attribute names in
		// ReadXmlDatum.
		datum = null;
	}

	/**
	 * <summary>Construct AlfaDateTimeCValue with a type and a datum</summary>
	 * <param name="aType"> specific DateTime type</param>
	 */
	public AlfaDateTimeCValue(AlfaValueType aType, AlfaDTArray aVal)
		: base(aType) {
		datum = new AlfaDTArray(aVal);
	}

	/**
	 * <summary>DateTime value array (datum field)</summary>
	 */
	public AlfaDTArray Datum => (AlfaDTArray)datum;

	/**
	 * <summary>Test, if value is properly defined</summary>
	 * <returns> true, of the value is defined properly. false, otherwise.</returns>
	 */
	public override bool Defined() {
		if(datum != null && Datum.Count != 0)
			return true;
		else
			return false;
	}

	/**
	 * <summary>Set the contents of this AlfaDateTimeCValue from an AlfaValue</summary>
	 * <param name="aVal"> value to be set (assigned)</param>
	 */
	public override AlfaValue Set(AlfaValue aVal) {
		AlfaValue oldValue = GetCopy();

		try {
			if (!aVal.Defined()) {
				datum = null;
				return this;
			}

			switch (aVal.Type) {

				// Single date, time and date-time values are wrapped as a one-item array.
				case AlfaValueType.Date:
				case AlfaValueType.Time:
				case AlfaValueType.DateTime: {
					datum = new AlfaDTArray();
					((AlfaDTArray)datum).Add(((AlfaDateTimeValue)aVal).Datum);
					break;
				}

				case AlfaValueType.DateTimeArray:
				case AlfaValueType.DateArray:
				case AlfaValueType.TimeArray: {
					// The cast assumes that every array date type is an AlfaDateTimeCValue.
					datum = new AlfaDTArray(((AlfaDateTimeCValue)aVal).Datum);
					break;
				}
			}

			return this;
		}
		finally { CheckValueChanged(oldValue); }
	}

	/**
	 * <summary>Set the contents of this AlfaDateTimeCValue from an object</summary>
	 * <param name="aVal"> value to be set (assigned)</param>
	 */
	public override AlfaValue Set(object aVal) {
		AlfaValue oldValue = GetCopy();

		try {
			if (aVal == null) {
				datum = null;
				return this;
			}
			if (aVal is AlfaValue)
				return Set((AlfaValue)aVal);
			if (aVal is AlfaDTArray)
				datum = new AlfaDTArray((AlfaDTArray)aVal);
			return this;
		}
		finally { CheckValueChanged(oldValue); }
	}

	public override AlfaValue Set(AlfaDTArray aVal) {
		AlfaValue oldValue = GetCopy();
		datum = new AlfaDTArray(aVal);
		CheckValueChanged(oldValue);
		return this;
	}

	public override AlfaValue Set(string aVal) {
		AlfaValue oldValue = GetCopy();
		datum = new AlfaDTArray(aVal);
		CheckValueChanged(oldValue);
		return this;
	}

	/**
	 * <summary>Get size of the value array</summary>
	 * <returns>Size of the value array</returns>
	 */
	public override int Size() {
		if(!Defined())
			return 0;
		else
			return Datum.Count;
	}

	/**
	 * <summary>Get a copy of this value</summary>
	 * <returns>Copy of this value</returns>
	 */
	public override AlfaValue GetCopy() {
		if(!Defined())
			return new AlfaDateTimeCValue(type);
		else
			return new AlfaDateTimeCValue(type, (AlfaDTArray)datum);
	}

	/**
	 * <summary>Get the value from the buffer</summary>
	 * <param name="aBuffer"> contains the value in the binary form </param>
	 */
	public override void GetFromBuffer(AlfaBuffer aBuffer) {
		if(aBuffer.GetByte() != 0) {
			if(!Defined())
				datum = new AlfaDTArray();
			Datum.GetFromBuffer(aBuffer);
		}
		else
			datum = null;
	}

	/**
	 * <summary>Get the value from the stream</summary>
	 * <param name="aReader"> contains the value in the binary form </param>
	 */
	public override void GetFromStream(System.IO.BinaryReader aReader) {
		if(aReader.ReadByte() != 0) {
			if(!Defined())
				datum = new AlfaDTArray();
			Datum.GetFromStream(aReader);
		}
		else
			datum = null;
	}

	/**
	 * <summary>Put the value into the buffer</summary>
	 * <param name="aBuffer"> buffer to add this value to </param>
	 */
	public override void PutIntoBuffer(AlfaBuffer aBuffer) {
		byte isValue;

		if(Defined()) {
			isValue = 1;
			aBuffer.Put(isValue);
			Datum.PutIntoBuffer(aBuffer);
		}
		else {
			isValue = 0;
			aBuffer.Put(isValue);
		}
	}

	/**
	 * <summary>Put the value into the stream</summary>
	 * <param name="aWriter"> binary writer </param>
	 */
	public override void PutIntoStream(System.IO.BinaryWriter aWriter) {
		byte isValue;

		if(Defined()) {
			isValue = 1;
			aWriter.Write(isValue);
			Datum.PutIntoStream(aWriter);
		}
		else {
			isValue = 0;
			aWriter.Write(isValue);
		}
	}

	/**
	 * <summary>Write the Xml representation of the datum into the buffer.</summary>
	 * <param name="xmlWriter"> XML writer </param>
	 */
	public override void WriteXmlDatum(AlfaXmlWriter xmlWriter) {
		if(!Defined()) return;
		AlfaDTArray arr = Datum;
		string str = "";
		for(int i = 0; i < arr.Count; i++) {
			if(i != 0)
				str += " ";
			// Any type outside these three adds nothing except the separators, and the switch
			// below then writes no attribute.
			switch(type) {
				case AlfaValueType.DateArray:
					str += System.Xml.XmlConvert.ToString(arr[i], System.Xml.XmlDateTimeSerializationMode.Unspecified);
					break;
				case AlfaValueType.TimeArray:
					str += System.Xml.XmlConvert.ToString(arr[i], System.Xml.XmlDateTimeSerializationMode.Unspecified);
					break;
				case AlfaValueType.DateTimeArray:
					str += System.Xml.XmlConvert.ToString(arr[i], System.Xml.XmlDateTimeSerializationMode.Unspecified);
					break;
			}
		}
		switch(type) {
			case AlfaValueType.DateArray:
				xmlWriter.WriteAttributeString("Datum", str);
				break;
			case AlfaValueType.TimeArray:
				xmlWriter.WriteAttributeString("Datum", str);
				break;
			case AlfaValueType.DateTimeArray:
				xmlWriter.WriteAttributeString("Datum", str);
				break;
		}
	}

	/**
	 * <summary>Read the datum from an Xml node</summary>
	 * <param name="xmlReader"> XML reader </param>
	 */
	public override void ReadXmlDatum(System.Xml.XmlReader xmlReader) {
		for(int i = 0; i < xmlReader.AttributeCount; i++) {
			xmlReader.MoveToAttribute(i);

			switch(type) {
				case AlfaValueType.DateArray:
					if(xmlReader.Name == "DateArrayValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value") {
						string[] sArr = xmlReader.Value.Split(' ');
						AlfaDTArray arr = new AlfaDTArray(sArr.Length);
						for(int j = 0; j < sArr.Length; j++)
							arr.Add(System.Xml.XmlConvert.ToDateTime(sArr[j], System.Xml.XmlDateTimeSerializationMode.Unspecified));
						datum = arr;
					}
					break;
				case AlfaValueType.TimeArray:
					if(xmlReader.Name == "TimeArrayValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value") {
						string[] sArr = xmlReader.Value.Split(' ');
						AlfaDTArray arr = new AlfaDTArray(sArr.Length);
						for(int j = 0; j < sArr.Length; j++)
							arr.Add(System.Xml.XmlConvert.ToDateTime(sArr[j], System.Xml.XmlDateTimeSerializationMode.Unspecified));
						datum = arr;
					}
					break;
				case AlfaValueType.DateTimeArray:
					// For date-time arrays only "DateTimeArrayValue" and "Datum" are accepted, not
					// "Value".
					if(xmlReader.Name == "DateTimeArrayValue" || xmlReader.Name == "Datum") {
						string[] sArr = xmlReader.Value.Split(' ');
						AlfaDTArray arr = new AlfaDTArray(sArr.Length);
						for(int j = 0; j < sArr.Length; j++)
							arr.Add(System.Xml.XmlConvert.ToDateTime(sArr[j], System.Xml.XmlDateTimeSerializationMode.Unspecified));
						datum = arr;
					}
					break;
			}
		}
	}

	/**
	 * <summary>Estimate how much memory the value takes</summary>
	 * <returns> Size of the memory that the value takes</returns>
	 */
	public override int GetMemorySize() {
		const int reference = 16; // sizeof *
		int space = reference; // space counter
		if(Defined()) {
			AlfaDTArray aVal = (AlfaDTArray)datum;
			// Estimated as 4 bytes per reference plus 16 per element, for example 2 items give 16
			// + 8 + 32 = 56.
			space += aVal.Count * 4;
			space += aVal.Count * 16;
		}
		return space;
	}

	/**
	 * <summary>Convert to the string suitable for the DB</summary>
	 * <returns>A string representing the value in the form acceptable for the database</returns>
	 */
	public override String ToDBString() {

		if(!Defined()) return "";
		// Culture 1033 is used both here and in SetFromDB so the text parses back in the same
		// form.
		System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);

		AlfaDTArray aVal = (AlfaDTArray)datum;

		string str = "";
		for(int i = 0; i < aVal.Count; i++) {
			if(i != 0)
				str += "|";
			str += aVal[i].ToString("M/d/yyyy h:mm:ss.FFFFFFF tt", ci);
		}

		return str;
	}

	/**
	 * <summary>Get the value from the DBString</summary>
	 * <param name="aStr"> contains the value in the DB string format </param>
	 */
	public override void SetFromDB(string aStr) {
		datum = null;

		aStr = aStr.Trim();

		if(aStr == "") {
			return;
		}

		// parse
		AlfaStrArray arr = new AlfaStrArray(aStr, '|');

		if(arr.Count == 0) return;

		AlfaDTArray aVal = new AlfaDTArray();

		// culture info
		System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);

		// read
		for(int i = 0; i < arr.Count; i++) {
			try {
				// An unparsable entry is logged and skipped, and only the parsed entries are kept.
				System.DateTime dt = System.DateTime.Parse(arr[i], ci);
				aVal.Add(dt);
			}
			catch(Exception exp) {
				LogHelper.WriteDebug(LogSubjects.Core, exp.Message, exp);
			}
		}

		// If nothing parses, datum stays null, because it was cleared at the start.
		if(aVal.Count > 0)
			datum = aVal;
	}
}
