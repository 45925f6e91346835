/*
 * Holds an array of AlfaReference items as a value of type ReferenceArray. An empty array counts
 * as undefined, and the Set paths store null instead of an empty array. A single reference,
 * whether passed directly or as a Reference-typed value, becomes a one-element array. The binary
 * form is a flag byte plus the array's encoding. The XML form is a comma-separated string, and
 * GetReferences and GetIReferences hand out separate arrays instead of datum itself.
 */
namespace AlfaCore {
	using System;
	using System.Xml;
	using QuanoLix;

	public class AlfaRefCValue : AlfaValue {
        public AlfaRefCValue() : base(AlfaValueType.ReferenceArray) {}
		public AlfaRefCValue(AlfaRefArray aVal) : base(AlfaValueType.ReferenceArray) {
			datum = new AlfaRefArray(aVal);
		}
		public AlfaRefArray Datum => (AlfaRefArray)datum;
        public override bool Defined() {
            // Requires both a non-null datum and at least one element. As a result, Size, GetCopy
            // and both Put methods treat an empty array as undefined and write flag 0.
            if(datum != null && ((AlfaRefArray)datum).Count != 0) return true;
            return false;
		}
		public override AlfaValue Set(AlfaValue aVal) {
			var oldValue = GetCopy();
			try {
				if(!aVal.Defined()) {
					datum = null;
					return this;
				}
				switch(aVal.Type) {
					case AlfaValueType.Reference: {
						AlfaRefValue v = (AlfaRefValue)aVal;
						// A single reference is promoted to an array holding one AlfaReference
						// built from it.
						datum = new AlfaRefArray(new AlfaReference(v.Datum));
						break;
					}
					case AlfaValueType.ReferenceArray: {
						AlfaRefArray v = ((AlfaRefCValue)aVal).Datum;
						// An empty source array is normalised to null, consistent with the Defined
						// override.
						if(v.Count == 0) {
							 datum = null;
							 return this;
						}
						datum = new AlfaRefArray(v);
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
				if(aVal is AlfaRefArray array) {
					if(array.Count == 0) {
						datum = null;
						return this;
					}
					datum = new AlfaRefArray(array);
				}
				return this;
			} finally {CheckValueChanged(oldValue);}
		}
        public override AlfaValue Set(AlfaReference aVal) {
			var oldValue = GetCopy();
			// This always leaves a one-element array, so the value is defined afterwards.
			datum = new AlfaRefArray();
            ((AlfaRefArray)datum).Add(aVal);
			CheckValueChanged(oldValue);
            return this;
		}
        public override AlfaValue Set(AlfaRefArray aVal) {
			var oldValue = GetCopy();
			try {
				if(aVal.Count == 0) {
					datum = null;
					return this;
				}
				datum = new AlfaRefArray(aVal);
				return this;
			} finally {CheckValueChanged(oldValue);}
        }
        public override AlfaValue Set(string aVal) {
			var oldValue = GetCopy();
			datum = new AlfaRefArray(aVal);
			CheckValueChanged(oldValue);
            return this;
		}
        public override int Size() {
			return !Defined() ? 0 : ((AlfaRefArray)datum).Count;
		}
		public override AlfaValue GetCopy() {
			return !Defined() ? new AlfaRefCValue() : new AlfaRefCValue((AlfaRefArray)datum);
		}
		public override void GetFromBuffer(AlfaBuffer aBuffer) {
			if(aBuffer.GetByte() != 0) {
				// Because Defined is false for an empty array, an existing empty array is replaced
				// by a new one before the read.
				if(!Defined()) datum = new AlfaRefArray();
				((AlfaRefArray)datum).GetFromBuffer(aBuffer);
			} else {
				datum = null;
			}
		}
		public override void GetFromStream(System.IO.BinaryReader aReader) {
			if(aReader.ReadByte() != 0) {
				if(!Defined()) datum = new AlfaRefArray();
				((AlfaRefArray)datum).GetFromStream(aReader);
			} else {
				datum = null;
			}
		}
		public override void PutIntoBuffer(AlfaBuffer aBuffer) {	
			if(Defined()) {
				byte b = 1;
				aBuffer.Put(b);
                ((AlfaRefArray)datum).PutIntoBuffer(aBuffer);
			} else {
				byte b = 0;
				aBuffer.Put(b);
			}
		}
		public override void PutIntoStream(System.IO.BinaryWriter aWriter) {
			if(Defined()) {
				byte b = 1;
				aWriter.Write(b);
                ((AlfaRefArray)datum).PutIntoStream(aWriter);
			} else {
				byte b = 0;
				aWriter.Write(b);
			}
		}
        public override AlfaRefArray GetReferences() {
            // Always returns a new array, empty when undefined, never null and never datum itself.
            AlfaRefArray refs = new AlfaRefArray();
            if(!Defined()) return refs;
            refs.Set((AlfaRefArray)datum);
            return refs;
		}
        public override AlfaInstRefArray GetIReferences() {
            AlfaInstRefArray refs = new AlfaInstRefArray();
            if(!Defined()) return refs;
            refs.Set((AlfaRefArray)datum);
            return refs;
		}
		public void Add(AlfaReference aRef) {
			// This tests for null, not Defined, so an existing empty array is reused rather than
			// replaced.
			if(datum == null) datum = new AlfaRefArray();
            ((AlfaRefArray)datum).Add(aRef);
		}
		public void Adjoin(AlfaReference aRef) {
            if(datum == null) datum = new AlfaRefArray();
			((AlfaRefArray)datum).Adjoin(aRef);
		}
		public override void WriteXmlDatum(AlfaXmlWriter xmlWriter) {
            // The comma form matches ReadXmlDatum, which splits the attribute on ','.
            if(Defined()) xmlWriter.WriteAttributeString("Datum", this.Datum.ToCommaString());
		}
		public override void ReadXmlDatum(XmlReader xmlReader) {
			for(int i = 0; i < xmlReader.AttributeCount; i++) {
				xmlReader.MoveToAttribute(i);
                // Accepts either attribute name. The last match wins, and with none present datum
                // is unchanged.
                if(xmlReader.Name == "Datum" || xmlReader.Name == "Value") datum = new AlfaRefArray(xmlReader.Value, ',');
			}
		}
		public override int GetMemorySize() {
			// The estimate is 16 bytes plus 4 per element plus 12 more per element (6 characters
			// at 2 bytes each). Three references give 16 + 12 + 36 = 64.
			int memory = 16; // for class
           	if(Defined()) {
                AlfaRefArray array = (AlfaRefArray)datum;
                memory += array.Count * 4; // for the reference to every element
                memory += array.Count * 6 * 2; // for keys;
			}
			return memory;
		}
		public override AlfaStrArray ToStringArray() {
			// This tests Datum for null, not Defined, so an empty array yields an empty string
			// array, and only a null datum falls back to the base class.
			if(Datum == null) return base.ToStringArray();
			AlfaStrArray array = new AlfaStrArray();
			foreach(AlfaReference r in Datum) array.Add(r.ToString());
			return array;
		}
        public string ToSqlInClauseString() {
            string str = "";
            // Returns an empty string when datum is null. Otherwise the text comes from the
            // array's own method.
            if(Datum != null) str = this.Datum.ToSqlInClauseString();
            return str;
        }
	}
}
