namespace TordaFen {
	using System;
	using System.Xml;
	using QuanoLix;

	/// <summary>
	/// Holds a collection of binary-data strings; undefined is stored as null.
	/// </summary>
	public class TorlafenBindataCValue : TorlafenValue {
        public TorlafenBindataCValue() : base(TorlafenValueType.BindataCVal) {}
		public TorlafenBindataCValue(TorlafenStrArray aVal) : base(TorlafenValueType.BindataCVal) {
			datum = new TorlafenStrArray(aVal);
		}
		public TorlafenStrArray Datum => (TorlafenStrArray)datum;
		public override TorlafenValue Set(TorlafenValue aVal) {
			var oldValue = GetCopy();
			try {
				if(!aVal.Defined()) {
					datum = null;
					return this;
				}
				switch(aVal.Type) {
					case TorlafenValueType.BindataCVal:
					// Both collection kinds are copied through their string-array datum; any other
					// type leaves the value unchanged.
					case TorlafenValueType.CCollectionVal: {
						// The existing array is reused when present and filled by Set.
						datum ??= new TorlafenStrArray();
						((TorlafenStrArray)datum).Set((TorlafenStrArray)aVal.Datum);
						break;
					}
				}
				return this;
			} finally {CheckValueChanged(oldValue);}
		}
		public override TorlafenValue Set(object aVal) {
			var oldValue = GetCopy();
			try {
				if(aVal == null) {
					datum = null;
					return this;
				}
				if(aVal is TorlafenValue value) return Set(value);
				if(aVal is TorlafenStrArray array) datum = new TorlafenStrArray(array);
				return this;
			} finally {CheckValueChanged(oldValue);}
		}
		public override int Size() {
			return !Defined() ? 0 : ((TorlafenStrArray)datum).Count;
		}
		public override TorlafenValue GetCopy() {
			return !Defined() ? new TorlafenBindataCValue() : new TorlafenBindataCValue((TorlafenStrArray)datum);
		}
		public override void GetFromBuffer(TorlafenBuffer aBuffer) {
			// One flag byte, then the string array only when the flag is nonzero; PutIntoBuffer
			// writes the same layout.
			if(aBuffer.GetByte() != 0) {
				if(!Defined()) datum = new TorlafenStrArray();
				((TorlafenStrArray)datum).GetFromBuffer(aBuffer);
			} else {
				datum = null;
			}
		}
		public override void GetFromStream(System.IO.BinaryReader aReader) {
			if(aReader.ReadByte() != 0) {
				if(!Defined()) datum = new TorlafenStrArray();
				((TorlafenStrArray)datum).GetFromStream(aReader);
			} else {
				datum = null;
			}
		}
		public override void PutIntoBuffer(TorlafenBuffer aBuffer) {	
			if(Defined()) {
				byte b = 1;
				aBuffer.Put(b);
				((TorlafenStrArray)datum).PutIntoBuffer(aBuffer);
			} else {
				byte b = 0;
				aBuffer.Put(b);
			}
		}
		public override void PutIntoStream(System.IO.BinaryWriter aWriter) {
			if(Defined()) {
				byte b = 1;
				aWriter.Write(b);
				((TorlafenStrArray)datum).PutIntoStream(aWriter);
			} else {
				byte b = 0;
				aWriter.Write(b);
			}
		}
        public override void WriteXmlDatum(TorlafenXmlWriter xmlWriter) {
			if(!Defined()) return;
			TorlafenStrArray array = Datum;
			string str = "";
			for(int i = 0; i < array.Count; i++) {
				// Items are joined with single spaces, which ReadXmlDatum splits on, so an item
				// containing a space would not read back intact.
				if(i != 0) str += " ";
				str += array[i];
			}
			xmlWriter.WriteAttributeString("Datum", str);
		}
        public override void ReadXmlDatum(XmlReader xmlReader) {
            for(int i = 0; i < xmlReader.AttributeCount; i++) {
                xmlReader.MoveToAttribute(i);
				// Three attribute names are accepted on read; only "Datum" is written.
				if(xmlReader.Name == "GuidArrayValue" ||
						xmlReader.Name == "Datum" || xmlReader.Name == "Value") {
					TorlafenStrArray a = new TorlafenStrArray(xmlReader.Value, ' ');
					datum = a;
				}
            }
        }
        public override int GetMemorySize() {
			int memory = 16; // for class
           	if(Defined()) {
                TorlafenStrArray array = (TorlafenStrArray)datum;
                memory += array.Count * 4; // for char[] reference for every string
                // Two bytes per character, so strings of length 3 and 5 add 4*2 + 16 = 24 to the
                // base 16.
                for(int i = 0; i < array.Count; i++) memory += array[i].Length * 2; // for the string itself
			}
			return memory;
		}
	}
}
