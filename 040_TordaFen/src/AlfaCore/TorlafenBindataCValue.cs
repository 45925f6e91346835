/*
 * Holds a string array as a value of type BindataArray. Every Set overload takes a snapshot with
 * GetCopy first and calls CheckValueChanged in a finally block, so the change check runs on every
 * return path, including the early ones. The binary form is a flag byte followed by the array's
 * own encoding. The XML form is one space-separated attribute.
 */
namespace AlfaCore {
	using System;
	using System.Xml;
	using QuanoLix;

	public class AlfaBindataCValue : AlfaValue {
        public AlfaBindataCValue() : base(AlfaValueType.BindataArray) {}
		public AlfaBindataCValue(AlfaStrArray aVal) : base(AlfaValueType.BindataArray) {
			datum = new AlfaStrArray(aVal);
		}
		public AlfaStrArray Datum => (AlfaStrArray)datum;
		public override AlfaValue Set(AlfaValue aVal) {
			// The snapshot must be taken before any assignment, because CheckValueChanged compares
			// it with the state left behind once the method returns.
			var oldValue = GetCopy();
			try {
				if(!aVal.Defined()) {
					datum = null;
					return this;
				}
				switch(aVal.Type) {
					// The collection is copied through its string-array datum; any other type leaves
					// the value unchanged.
					case AlfaValueType.BindataArray: {
						// An empty array is created only when none exists, so an existing array
						// object is filled in place.
						datum ??= new AlfaStrArray();
						((AlfaStrArray)datum).Set((AlfaStrArray)aVal.Datum);
						break;
					}
				}
				return this;
			} finally {CheckValueChanged(oldValue);}
		}
		public override AlfaValue Set(object aVal) {
			var oldValue = GetCopy();
			try {
				if(aVal == null) {
					datum = null;
					return this;
				}
				if(aVal is AlfaValue value) return Set(value);
				// A new AlfaStrArray is built from the argument instead of storing the caller's
				// instance. Arguments of any other type leave datum as it was.
				if(aVal is AlfaStrArray array) datum = new AlfaStrArray(array);
				return this;
			} finally {CheckValueChanged(oldValue);}
		}
		public override int Size() {
			return !Defined() ? 0 : ((AlfaStrArray)datum).Count;
		}
		public override AlfaValue GetCopy() {
			return !Defined() ? new AlfaBindataCValue() : new AlfaBindataCValue((AlfaStrArray)datum);
		}
		public override void GetFromBuffer(AlfaBuffer aBuffer) {
			// A nonzero flag means the array's payload follows, matching what PutIntoBuffer
			// writes. A zero flag means nothing follows and the value is cleared.
			if(aBuffer.GetByte() != 0) {
				if(!Defined()) datum = new AlfaStrArray();
				((AlfaStrArray)datum).GetFromBuffer(aBuffer);
			} else {
				datum = null;
			}
		}
		public override void GetFromStream(System.IO.BinaryReader aReader) {
			if(aReader.ReadByte() != 0) {
				if(!Defined()) datum = new AlfaStrArray();
				((AlfaStrArray)datum).GetFromStream(aReader);
			} else {
				datum = null;
			}
		}
		/// <summary>
		/// The layout is byte 1 followed by the array encoding, or a lone byte 0 when undefined.
		/// GetFromBuffer and GetFromStream read the same layout back.
		/// </summary>
		public override void PutIntoBuffer(AlfaBuffer aBuffer) {	
			if(Defined()) {
				byte b = 1;
				aBuffer.Put(b);
				((AlfaStrArray)datum).PutIntoBuffer(aBuffer);
			} else {
				byte b = 0;
				aBuffer.Put(b);
			}
		}
		public override void PutIntoStream(System.IO.BinaryWriter aWriter) {
			if(Defined()) {
				byte b = 1;
				aWriter.Write(b);
				((AlfaStrArray)datum).PutIntoStream(aWriter);
			} else {
				byte b = 0;
				aWriter.Write(b);
			}
		}
        public override void WriteXmlDatum(AlfaXmlWriter xmlWriter) {
			if(!Defined()) return;
			AlfaStrArray array = Datum;
			// The elements are joined with single spaces, so ["a","b","c"] becomes "a b c".
			string str = "";
			for(int i = 0; i < array.Count; i++) {
				if(i != 0) str += " ";
				str += array[i];
			}
			xmlWriter.WriteAttributeString("Datum", str);
		}
        public override void ReadXmlDatum(XmlReader xmlReader) {
            for(int i = 0; i < xmlReader.AttributeCount; i++) {
                xmlReader.MoveToAttribute(i);
				// Any of three attribute names is accepted. If several are present, the last one
				// in attribute order wins. With none present, datum is left unchanged.
				if(xmlReader.Name == "GuidArrayValue" ||
						xmlReader.Name == "Datum" || xmlReader.Name == "Value") {
					AlfaStrArray a = new AlfaStrArray(xmlReader.Value, ' ');
					datum = a;
				}
            }
        }
        public override int GetMemorySize() {
			// This is a rough estimate: 16 bytes, plus 4 per element, plus 2 per character. For
			// ["ab","xyz"] that is 16 + 8 + 10 = 34.
			int memory = 16; // for class
           	if(Defined()) {
                AlfaStrArray array = (AlfaStrArray)datum;
                memory += array.Count * 4; // for char[] reference for every string
                for(int i = 0; i < array.Count; i++) memory += array[i].Length * 2; // for the string itself
			}
			return memory;
		}
	}
}
