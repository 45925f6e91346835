using System;
using QuanoLix;

namespace AlfaCore;

/**
 * <summary>Value of REAL type in C-module</summary>
 */
public class AlfaRealCValue : AlfaValue {

	protected int precision = 2;

	/*
	 * <summary>Construct an empty RealCValue</summary>
	 */
	public AlfaRealCValue()
		: base(AlfaValueType.RealArray) {
	}

	/*
	 * <summary>Construct AlfaRealCValue with a datum from an AlfaRealArray</summary>
	 * <param name="aVal"> real array which is a base for the construction
	 */
	public AlfaRealCValue(AlfaRealArray aVal)
		: base(AlfaValueType.RealArray) {
		datum = new AlfaRealArray(aVal);
	}

	/**
	 * <summary>Real value array (datum field)</summary>
	 */
	public AlfaRealArray Datum => (AlfaRealArray)datum;

	public int Precision {
	    get => precision;
	    set => precision = value;
	}

	/**
	 * <summary>Test, if value is properly defined</summary>
	 *<returns>True, of the value is defined properly. False, otherwise.</returns>
	 */
	public override bool Defined() {
		// A non-null but empty array counts as undefined, so every caller treats zero items the
		// same as no value.
		if(datum != null && Datum.Count != 0)
			return true;
		else
			return false;
	}

	/**
	 * <summary>Set the contents of this AlfaRealCValue from an AlfaValue</summary>
	 * <param name="aVal"> value to be set (assigned)
	 */
	public override AlfaValue Set(AlfaValue aVal) {

		// The copy is taken before any change so CheckValueChanged can compare old and new state,
		// even when an early return or an exception leaves the try block.
		AlfaValue oldValue = GetCopy();
		try {
			// An undefined source clears this value instead of copying an empty array, which keeps
			// the rule that a defined value always has at least one item.
			if (!aVal.Defined()) {
				datum = null;
				return this;
			}

			// Source types not listed here leave datum unchanged, but the change check still runs.
			switch (aVal.Type) {

				case AlfaValueType.Real: {
					datum = new AlfaRealArray();
					((AlfaRealArray)datum).Add(((AlfaRealValue)aVal).Datum);
					break;
				}

				case AlfaValueType.Integer: {
					datum = new AlfaRealArray();
					((AlfaRealArray)datum).Add(((AlfaIntValue)aVal).Datum);
					break;
				}

				case AlfaValueType.IntegerArray: {
					datum = new AlfaRealArray(((AlfaIntCValue)aVal).Datum);
					break;
				}

				// A new array is built so this value never shares storage with the source.
				case AlfaValueType.RealArray: {
					datum = new AlfaRealArray(((AlfaRealCValue)aVal).Datum);
					break;
				}
			}

			return this;
		}
		finally { CheckValueChanged(oldValue); }
	}

	/**
	 * Set the contents of this AlfaRealCValue from an object
	 * <param name="aVal"> value to be set (assigned)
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
			// An object that is neither an AlfaValue nor one of these arrays is ignored and the
			// current datum stays.
			if (aVal is AlfaIntArray)
				datum = new AlfaRealArray((AlfaIntArray)aVal);
			if (aVal is AlfaRealArray)
				datum = new AlfaRealArray((AlfaRealArray)aVal);
			return this;
		}
		finally { CheckValueChanged(oldValue); }
	}

	public override AlfaValue Set(AlfaRealArray aVal) {
		AlfaValue oldValue = GetCopy();
		datum = new AlfaRealArray(aVal);
		CheckValueChanged(oldValue);
		return this;
	}

	public override AlfaValue Set(AlfaIntArray aVal) {
		AlfaValue oldValue = GetCopy();
		datum = new AlfaRealArray(aVal);
		CheckValueChanged(oldValue);
		return this;
	}

	public override AlfaValue Set(string aVal) {
		AlfaValue oldValue = GetCopy();
		datum = new AlfaRealArray(aVal);
		CheckValueChanged(oldValue);
		return this;
	}

	/**
	 * <summary>Get size of the value array.</summary>
	 * <returns>Size of the value array.</returns>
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
			return new AlfaRealCValue();
		else
			return new AlfaRealCValue((AlfaRealArray)datum);
	}

	/**
	 * <summary>Get the value from the buffer</summary>
	 * <param name="aBuffer"> contains the value in the binary form </param>
	 */
	public override void GetFromBuffer(AlfaBuffer aBuffer) {
		// Binary layout is a one-byte flag, then the array only when the flag is non-zero;
		// PutIntoBuffer writes the same layout.
		if(aBuffer.GetByte() != 0) {
			// An existing array is reused, so its GetFromBuffer decides whether old items are
			// replaced or kept.
			if(!Defined())
				datum = new AlfaRealArray();
			Datum.GetFromBuffer(aBuffer);
		}
		else
			Clear();
	}

	/**
	 * <summary>Get the value from the stream</summary>
	 * <param name="aReader"> contains the value in the binary form </param>
	 */
	public override void GetFromStream(System.IO.BinaryReader aReader) {
		if(aReader.ReadByte() != 0) {
			if(!Defined())
				datum = new AlfaRealArray();
			Datum.GetFromStream(aReader);
		}
		else
			Clear();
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
		AlfaRealArray arr = Datum;
		string str = "";
		for(int i = 0; i < arr.Count; i++) {
			if(i != 0)
				str += " ";
			// XmlConvert gives culture-independent text, and ReadXmlDatum splits on the same
			// single space.
			str += System.Xml.XmlConvert.ToString(arr[i]);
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

			// Older attribute names are still accepted on read, while WriteXmlDatum writes only
			// "Datum"; if several match, the last one wins.
			if(xmlReader.Name == "RealArrayValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value") {
				// Each token must be a valid XML double, because an empty token from a double
				// space makes XmlConvert throw.
				string[] sArr = xmlReader.Value.Split(' ');
				AlfaRealArray arr = new AlfaRealArray(sArr.Length);
				for(int j = 0; j < sArr.Length; j++)
					arr.Add(System.Xml.XmlConvert.ToDouble(sArr[j]));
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
			// Estimated as 16 bytes per element, for example 3 items give 16 + 3 * 16 = 64.
			space += Datum.Count * 16;
		}
		return space;
	}

	/**
	 * <summary>Convert to the string suitable for the DB</summary>
	 * <returns>A string representing the value in the form acceptable for the database</returns>
	 */
	public override String ToDBString() {

		if(!Defined()) return "";
		// Culture 1033 fixes the decimal point, so the DB text does not depend on the machine's
		// culture; SetFromDB parses with the same culture.
		System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);

		AlfaRealArray aVal = Datum;

		string str = "";
		for(int i = 0; i < aVal.Count; i++) {
			if(i != 0)
				str += " ";
			str += aVal[i].ToString(ci);
		}

		return str;
	}


	/**
	 * <summary>Get the value from the DBString</summary>
	 * <param name="aStr"> contains the value in the DB string format </param>
	 */
	public override void SetFromDB(string aStr) {
		datum = null;

		// Trim throws on a null argument.
		aStr = aStr.Trim();

		if(aStr == "") {
			return;
		}

		// parse
		AlfaStrArray arr = new AlfaStrArray(aStr, ' ');

		if(arr.Count == 0) return;

		AlfaRealArray aVal = new AlfaRealArray();

		// culture info
		System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);

		// read
		for(int i = 0; i < arr.Count; i++) {
			try {
				// A token that fails to parse is logged and skipped, so "1.5 x 2" stores [1.5, 2].
				double rVal = double.Parse(arr[i], ci);
				aVal.Add(rVal);
			}
			catch(Exception exp) {
				LogHelper.WriteDebug(LogSubjects.Core, exp.Message, exp);
			}
		}

		// If no token parses, datum stays null and the value is undefined.
		if(aVal.Count > 0)
			datum = aVal;
	}
}
