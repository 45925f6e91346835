using System;
using QuanoLix;

namespace AlfaCore;

/**
 * <summary>Value of string type in C-module</summary>
 */
public class AlfaStrCValue : AlfaValue {

	/// <summary>
	/// Kept beside datum; only the copy constructor and GetStrArrayCopy carry it over.
	/// </summary>
	private object transDatum; //**see AlfaValue.TranslatedDatum()

	/**
	 * <summary>Construct an empty StrCValue</summary>
	 */
	public AlfaStrCValue()
		: base(AlfaValueType.StringArray) {
	}

	/**
	 * <summary>Construct AlfaStrCValue with a datum from an AlfaStrArray</summary>
	 * <param name="aVal"> string array which is a base for the construction
	 */
	public AlfaStrCValue(AlfaStrArray aVal)
		: base(AlfaValueType.StringArray) {
		datum = new AlfaStrArray(aVal);
	}

	public AlfaStrCValue(AlfaStrCValue aVal)
		: base(AlfaValueType.StringArray) {
		if(aVal.Defined()) {
			// The datum array and a translation array are both copied from the source.
			datum = new AlfaStrArray(aVal.Datum);
			if(aVal.TranslatedDatum is AlfaTrValueArray)
				transDatum = new AlfaTrValueArray((AlfaTrValueArray)aVal.TranslatedDatum);
			else
				transDatum = aVal.TranslatedDatum;
		}
	}

	/**
	 * <summary>String value array (datum field)</summary>
	 */
	public AlfaStrArray Datum => (AlfaStrArray)datum;

	/**
	 * <summary>Translated array (the Original language field)</summary>
	 */
	public override object TranslatedDatum {
		get => transDatum;
		set => transDatum = value;
	}

	/**
	 * <summary>Test, if value is properly defined</summary>
	 * <returns> true, of the value is defined properly or false if otherwise)</returns>
	 */
	public override bool Defined() {
		if(datum != null && Datum.Count != 0)
			return true;
		else
			return false;
	}

	/**
	 * <summary>Set the contents of this AlfaStrCValue from an AlfaValue</summary>
	 * <param name="aVal"> value to be set (assigned)
	 */
	public override AlfaValue Set(AlfaValue aVal) {
		AlfaValue oldValue = GetCopy();

		try {
			if (!aVal.Defined()) {
				datum = null;
				return this;
			}

			switch (aVal.Type) {

				case AlfaValueType.String: {
					datum = new AlfaStrArray(((AlfaStrValue)aVal).Datum);
					break;
				}

				case AlfaValueType.StringArray: {
					datum = new AlfaStrArray(((AlfaStrCValue)aVal).Datum);
					break;
				}
			}

			return this;
		}
		finally { CheckValueChanged(oldValue); }
	}

	/**
	 * <summary>Set the contents of this AlfaStrCValue from an object</summary>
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
			if (aVal is AlfaStrArray)
				datum = new AlfaStrArray((AlfaStrArray)aVal);
			return this;
		}
		finally { CheckValueChanged(oldValue); }
	}

	/**
	 * <summary>Set the contents of this AlfaStrCValue from a string</summary>
	 * <param name="aVal"> value to be set (assigned)</param>
	 */
	public override AlfaValue Set(string aVal) {
		AlfaValue oldValue = GetCopy();

		try {
			// A defined value keeps its array and SetFromText works on it, so other holders of the
			// same array see the change.
			if (!Defined()) {
				datum = new AlfaStrArray();
			}

			Datum.SetFromText(aVal);

			return this;
		}
		finally { CheckValueChanged(oldValue); }

	}

	/**
	 * <summary>Set the contents of this AlfaStrCValue from a string with a separator</summary>
	 * <param name="aStr"> value to be set (assigned)</param>
	 * <param name="delim"> delimiter of string arrays.</param>
	 */
	public void Set(string aStr, char delim) {
		AlfaValue oldValue = GetCopy();

		// Unlike Set(string), a non-null but empty array is reused here.
		if(datum == null)
			datum = new AlfaStrArray();

		Datum.Set(aStr, delim);

		CheckValueChanged(oldValue);
	}

	/**
	 * <summary>Set the contents of this AlfaStrCValue from a string array</summary>
	 * <param name="aVal"> value to be set (assigned)</param>
	 */
	public override AlfaValue Set(AlfaStrArray aVal) {
		AlfaValue oldValue = GetCopy();
		datum = new AlfaStrArray(aVal);
		CheckValueChanged(oldValue);
		return this;
	}

	/**
	 * <returns>Size of the value array.</returns>
	 */
	public override int Size() {
		if(!Defined())
			return 0;
		else
			return Datum.Count;
	}

	/**
	 * <returns>Copy of this value.</returns>
	 */
	public override AlfaValue GetCopy() {
		if(!Defined())
			return new AlfaStrCValue();
		else {
			AlfaValue res = GetStrArrayCopy();
			return res;
		}
	}

	/**
	 * <summary>Copy from this value to another and return as an AlfaValue</summary>
	 * <returns>A copy of the value as an AlfaValue</returns>
	 */
	private AlfaValue GetStrArrayCopy() {
		AlfaStrCValue aVal = new AlfaStrCValue();

		try {
			if (!Defined())
				return aVal;

			if (Datum != null) {
				aVal.Set(new AlfaStrArray());
				// The copy goes through comma-joined text, so the result depends on how
				// ToCommaString and this constructor treat items that contain commas.
				aVal.Datum.Set(new AlfaStrArray(Datum.ToCommaString(), ","));
			}

			// Translations are copied too, so the copy passed to CheckValueChanged includes them.
			if (TranslatedDatum is AlfaTrValueArray arr) {
				foreach (AlfaTrValue tval in arr) {
					aVal.PutTranslation(tval.Datum, tval.CultureID);
				}
			}
		}
		catch(Exception exp) {
			LogHelper.WriteDebug(LogSubjects.Core, exp.Message, exp);
		}

		return aVal;
	}

	/**
	 * <summary>Get the value from the buffer</summary>
	 * <param name="aBuffer"> contains the value in the binary form </param>
	 */
	public override void GetFromBuffer(AlfaBuffer aBuffer) {
		// Clear runs first, so reading a zero flag leaves the value undefined.
		Clear();
		if(aBuffer.GetByte() != 0) {
			if(!Defined())
				datum = new AlfaStrArray();
			Datum.GetFromBuffer(aBuffer);
		}

		// In the 500 to 504 range the format has an extra flag after the datum; a following array
		// is read and thrown away to keep the buffer position in step.
		if(AlfaRunTimeEnv.AdbVersion >= 500 && AlfaRunTimeEnv.AdbVersion < 505) {

			if(aBuffer.GetByte() != 0) {
				new AlfaStrArray().GetFromBuffer(aBuffer);
			}
		}
	}

	/**
	 * <summary>Get the value from the stream</summary>
	 * <param name="aReader"> contains the value in the binary form </param>
	 */
	public override void GetFromStream(System.IO.BinaryReader aReader) {
		Clear();

		if(aReader.ReadByte() != 0) {
			if(!Defined()) {
				datum = new AlfaStrArray();
			}
			Datum.GetFromStream(aReader);
		}

		// This must stay matched with PutIntoStream, or every later field in the stream is
		// misread.
		if(AlfaRunTimeEnv.AdbVersion >= 500 && AlfaRunTimeEnv.AdbVersion < 505) {
			if(aReader.ReadByte() != 0) {
				// Read empty translated datum
				new AlfaStrArray().GetFromStream(aReader);
			}
		}
	}

	/**
	 * <summary>Put the value into the buffer</summary>
	 * <param name="aBuffer"> buffer to add this value to </param>
	 */
	public override void PutIntoBuffer(AlfaBuffer aBuffer) {
		if(Defined()) {
			const byte isValue = 1;
			aBuffer.Put(isValue);
			Datum.PutIntoBuffer(aBuffer);
		}
		else {
			const byte isValue = 0;
			aBuffer.Put(isValue);
		}

		// In the same range a zero flag is always written, so readers see that no translated array
		// follows.
		if(AlfaRunTimeEnv.AdbVersion >= 500 && AlfaRunTimeEnv.AdbVersion < 505) {
			aBuffer.Put((byte)0);
		}
	}

	/**
	 * <summary>Put the value into the stream</summary>
	 * <param name="aWriter"> binary writer </param>
	 */
	public override void PutIntoStream(System.IO.BinaryWriter aWriter) {
		if(Defined()) {
			const byte isValue = 1;
			aWriter.Write(isValue);
			Datum.PutIntoStream(aWriter);
		}
		else {
			const byte isValue = 0;
			aWriter.Write(isValue);
		}

		if(AlfaRunTimeEnv.AdbVersion >= 500 && AlfaRunTimeEnv.AdbVersion < 505) {
			aWriter.Write((byte)0);
		}
	}

	/**
	 * <summary>Write the Xml representation of the datum into the buffer.</summary>
	 * <param name="xmlWriter"> XML writer </param>
	 */
	public override void WriteXmlDatum(AlfaXmlWriter xmlWriter) {
		if(!Defined()) return;
		AlfaStrArray arr = Datum;
		string str = "";
		// Items are joined with CRLF, so an item that contains a line break cannot be told apart
		// from two items.
		for(int i = 0; i < arr.Count; i++) {
			if(i != 0)
				str += "\r\n";
			str += arr[i];
		}
		xmlWriter.WriteAttributeString("Datum", str);
	}

	/**
	 * <summary>Read the datum from an Xml node</summary>
	 * <param name="xmlReader"> XML reader </param>
	 */
	public override void ReadXmlDatum(System.Xml.XmlReader xmlReader) {
		for(int i = 0; i < xmlReader.AttributeCount; i++) {
			xmlReader.MoveToAttribute(i);

			if(xmlReader.Name == "StringArrayValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value") {
				AlfaStrArray arr = new AlfaStrArray();
				arr.Set(xmlReader.Value);
				datum = arr;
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
			AlfaStrArray aVal = (AlfaStrArray)datum;
			// Estimated as 4 bytes per reference plus 2 bytes per character, for example
			// ["ab","c"] gives 16 + 8 + 6 = 30.
			space += aVal.Count * 4;

			for(int i = 0; i < aVal.Count; i++) {
				space += aVal[i].Length * 2;
			}
		}
		return space;
	}

	/**
	 * <summary>Convert to a string array.</summary>
	 * <returns>String array representing the value</returns>
	 */
	public override AlfaStrArray ToStringArray() {
		// Here Datum can be a non-null empty array, and that returns a copy instead of the base
		// result.
		if (Datum == null)
			return base.ToStringArray();
		else
			return new AlfaStrArray(Datum);
	}
}
