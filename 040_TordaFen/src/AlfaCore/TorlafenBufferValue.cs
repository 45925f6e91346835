/*
 * Holds a raw byte array as a value of type ByteArray. It can be filled from another value, a byte
 * array, a buffer, a stream or a string. The overloads that copy a caller's array allocate a fresh
 * one, so later changes by the caller do not reach datum. Each Set pairs a GetCopy snapshot with
 * CheckValueChanged. The binary form is a flag byte, an int length, and then the bytes. The XML
 * form goes through AlfaValueConverter.
 */
using QuanoLix;
using System;
using System.IO;
using System.Xml;

namespace AlfaCore {
	public class AlfaBufferValue : AlfaValue {
        public AlfaBufferValue() : base(AlfaValueType.ByteArray) {}
		public AlfaBufferValue(AlfaBuffer aBuffer) : base(AlfaValueType.ByteArray) {
			// Takes aBuffer.Size bytes out of the buffer as the datum.
			datum = aBuffer.GetBytes(aBuffer.Size);
		}
        public AlfaBufferValue(byte[] mem) : base(AlfaValueType.ByteArray) {
            byte[] d = new byte[mem.Length];
            Array.Copy(mem, d, mem.Length);
            datum = d;
        }
		public byte[] Datum { 
			// The setter stores the given array as is, with no copy and no CheckValueChanged call.
			get { return (byte[])datum; }
			set { datum = value; }
		}
		public override AlfaValue Set(AlfaValue aVal) {
			var oldValue = GetCopy();
			try {
				if(!aVal.Defined()) {
					datum = null;
					return this;
				}
				if(aVal.Type == AlfaValueType.ByteArray) {
					// The type tag decides the cast. The source bytes are copied into a new array
					// of the same length.
					byte[] mem = ((AlfaBufferValue)aVal).Datum;
					datum = new byte[mem.Length];
					Array.Copy(mem, (byte[])datum, mem.Length);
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
				// A byte[] is routed to Set(byte[]), which copies it. Unrecognised object types
				// leave datum unchanged.
				if(aVal is byte[] array) return Set(array);
				if(aVal is AlfaBuffer buffer) datum = buffer.GetBytes(buffer.Size);
				return this;
			} finally {CheckValueChanged(oldValue);}
		}
        public AlfaValue Set(Stream aStream) {
			var oldValue = GetCopy();
			try {
				using AlfaBuffer b = new AlfaBuffer(aStream);
				datum = b.GetBytes(b.Size);
				return this;
			} finally {CheckValueChanged(oldValue);}
        }
        public AlfaValue Set(AlfaBuffer aBuffer) {
			var oldValue = GetCopy();
			int size = aBuffer.Size;
			datum = aBuffer.GetBytes(size);
			CheckValueChanged(oldValue);
            return this;
		}
        public override AlfaValue Set(string aStr) {
			var oldValue = GetCopy();
			try {
				using AlfaBuffer b = new AlfaBuffer();
				// The datum ends up as the buffer's encoding of the string, not the string's
				// characters directly. Reset is called before GetBytes reads the bytes back.
				b.Put(aStr);
				b.Reset();
				datum = b.GetBytes(b.Size);
				return this;
			} finally {CheckValueChanged(oldValue);}
        }
        public override int Size() {
			// The size is the number of bytes held, or 0 when undefined.
			return !Defined() ? 0 : Convert.ToInt32(((byte[])datum).Length);
		}
        public AlfaValue Set(byte[] mem) {
			var oldValue = GetCopy();
            Clear();
            datum = new byte[mem.Length];
            Array.Copy(mem, (byte[])datum, mem.Length);
			CheckValueChanged(oldValue);
            return this;
		}
		public override string ToString() {
            if(Defined()) {
                byte[] c = (byte[])datum;
				// Only the length is reported, never the contents. An undefined value gives an
				// empty string.
				return "AlfaBuffer: size = " + c.Length;
            }
			return "";
		}
		public override AlfaValue GetCopy() {
			return !Defined() ? new AlfaBufferValue() : new AlfaBufferValue((byte[])datum);
		}
		public override void PutIntoBuffer(AlfaBuffer aBuffer) {	
			if(Defined()) {
				byte b = 1;
				aBuffer.Put(b);
				// The layout is flag 1, then the Int32 length, then the bytes. Three bytes are
				// written as 1, 3, b0 b1 b2. GetFromBuffer reads them in the same order.
				int size = ((byte[])datum).Length;
				aBuffer.Put(size);
				aBuffer.Put((byte[])datum);
			} else {
				byte b = 0;
				aBuffer.Put(b);
 			}
		}
		public override void GetFromBuffer(AlfaBuffer aBuffer) {
			if(aBuffer.GetByte() != 0) {
				int size = aBuffer.GetInt();
				datum = aBuffer.GetBytes(size);
			} else {
				datum = null;
 			}
		}
		public override void PutIntoStream(BinaryWriter aWriter) {	
			if(Defined()) {
				byte b = 1;
				aWriter.Write(b);
				int size = ((byte[])datum).Length;
				aWriter.Write(size);
				aWriter.Write((byte[])datum);
			} else {
				byte b = 0;
				aWriter.Write(b);
 			}
		}
		public override void GetFromStream(BinaryReader aReader) {
			if(aReader.ReadByte() != 0) {
				// BinaryReader.ReadBytes may return fewer bytes than asked for if the stream ends
				// early.
				int size = aReader.ReadInt32();
				datum = aReader.ReadBytes(size);
			} else {
				datum = null;
 			}
		}
		public override void WriteXmlDatum(AlfaXmlWriter xmlWriter) {
			if(!Defined()) return;
			byte[] arr = (byte[])datum;
			xmlWriter.WriteAttributeString("Datum", AlfaValueConverter.ByteArrayToStr(arr));
		}
		public override void ReadXmlDatum(XmlReader xmlReader) {
            for(int i = 0; i < xmlReader.AttributeCount; i++) {
                xmlReader.MoveToAttribute(i);
				// Any of the three names is accepted. The last matching attribute wins.
				if(xmlReader.Name == "ByteArrayValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value") 
					datum = AlfaValueConverter.StrToByteArray(xmlReader.Value);
            }
        }
        public override int GetMemorySize() {
			// The estimate is 16 bytes plus one per stored byte, so a 100-byte datum counts as
			// 116.
			int memory = 16; // for class
           	if(Defined()) memory += ((byte[])datum).Length; // for the array itself
			return memory;
		}
	}
}
