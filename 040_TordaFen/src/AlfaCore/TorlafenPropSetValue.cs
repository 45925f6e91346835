/*
 * Stores an ordered list of unique string keys with a value for each. Keys and values sit in two
 * lists that stay index-aligned, so keys[i] names values[i]. Values are stored as copies on the
 * way in (Add, AddAt, Put), but Get hands out the stored instances. AlfaPropSetValue wraps a set
 * as a PropertySet-typed value with flag-byte serialization. Both binary forms write the keys
 * first and the values only when at least one key exists.
 */
using System;
using System.IO;
using QuanoLix;

namespace AlfaCore {
	public class AlfaPropertySet {
		/// <summary>
		/// Every operation that adds or removes a key touches the same index in values, which keeps
		/// the two lists aligned.
		/// </summary>
		private AlfaStrArray keys = new AlfaStrArray();
		private AlfaValArray values = new AlfaValArray();
		public AlfaStrArray Keys => keys;
		public AlfaValArray Values => values;
		public AlfaPropertySet() { }
		public AlfaPropertySet(AlfaPropertySet aPropSet) {
			values.Clear();
			keys.Set(aPropSet.keys);
			values.CopyFrom(aPropSet.values);
		}
		public AlfaPropertySet(string aKey, AlfaValue aValue) {
			keys.Add(aKey);
			values.Add(aValue.GetCopy());
		}
		public AlfaPropertySet(AlfaStrArray aKeys, AlfaValArray aValues) {
			keys.Set(aKeys);
			values.CopyFrom(aValues);
		}
		public void Set(AlfaPropertySet aPropSet) {
			values.Clear();
			keys.Set(aPropSet.keys);
			values.CopyFrom(aPropSet.values);
		}
		public override int GetHashCode() {
			// The hash depends only on the two counts, such as "Keys:2 Values:2". Sets that Equals
			// treats as equal always share it.
			return ("Keys:" + keys.Count + " Values:" + values.Count).GetHashCode();
		}
		public override bool Equals(object obj) {
			// The comparison is positional and order-sensitive. Two sets holding the same pairs in
			// a different order are not equal.
			AlfaPropertySet aPropSet = (AlfaPropertySet)obj;
			if(keys.Count != aPropSet.Keys.Count) return false;
			if(values.Count != aPropSet.Values.Count) return false;
			for(int i = 0; i < keys.Count; i++) {
				if(keys[i] != aPropSet.Keys[i]) return false;
			}
			for (int i = 0; i < values.Count; i++) {
				if(!values[i].Equals(aPropSet.Values[i])) return false;
			}
			return true;
		}
		public int Count() { return keys.Count; }
		public void Clear() {
			keys.Clear();
			values.Clear();
		}
		public void ClearProperty(string aKey) {
			int loc = keys.IndexOf(aKey);
			// The key stays in place and only its value is cleared. An unknown key is ignored.
			if(loc != -1 && loc < values.Count) values[loc].Clear();
		}
		public int FindKey(string aKey) { return keys.IndexOf(aKey); }
		public int Add(string aKey, AlfaValue aValue) {
			// A duplicate key is rejected with -1. Otherwise a copy of the value is appended and
			// its index returned.
			if(keys.Contains(aKey)) return -1;
			keys.Add(aKey);
			values.Add(aValue.GetCopy());
			return keys.Count - 1;
		}
		public int AddAt(string aKey, AlfaValue aValue, int loc) {
			if(keys.Contains(aKey)) return -1;
			keys.Insert(loc, aKey);
			values.Insert(loc, aValue.GetCopy());
			return loc;
		}
		public void Detach(int loc) {
			if(loc < keys.Count) {
				// Removing from both lists at the same index keeps keys and values aligned.
				keys.RemoveAt(loc);
				values.RemoveAt(loc);
			}
		}
		public void Detach(string aKey) {
			int loc = keys.IndexOf(aKey);
			if(loc == -1) return;
			Detach(loc);
		}
		public void Rename(string oldKey, string newKey) {
			int loc = keys.IndexOf(oldKey);
			// The key keeps its position, and its value is not touched.
			if(loc != -1) keys[loc] = newKey;
		}
		public void Put(string aKey, AlfaValue aValue) {
			int loc = keys.IndexOf(aKey);
			// Only existing keys are replaced, and an unknown key is silently ignored rather than
			// added. Detaching and then inserting at the same index preserves the order.
			if(loc != -1) {
				values.DetachAt(loc);
				values.Insert(loc, aValue.GetCopy());
			}
		}
		public void Put(int loc, AlfaValue aValue) {
			if(loc < values.Count) {
				values.DetachAt(loc);
				values.Insert(loc, aValue.GetCopy());
			}
		}
		public AlfaValue Get(string aKey) {
			int loc = keys.IndexOf(aKey);
			// Returns the stored value itself, not a copy, so changes made by the caller show up
			// in the set. Returns null for a missing key.
			if(loc != -1 && loc < values.Count) return values[loc];
			return null;
		}
		public AlfaValue Get(int loc) {
			if(loc < values.Count) return values[loc];
			return null;
		}
		public void PutIntoBuffer(AlfaBuffer aBuffer) {	
			keys.PutIntoBuffer(aBuffer);
			// The values are written only when there are keys. The readers apply the same test, so
			// an empty set is just the keys encoding.
			if(keys.Count > 0) values.PutIntoBuffer(aBuffer);
		}
		public void PutIntoStream(BinaryWriter aWriter) {
			keys.PutIntoStream(aWriter);
			if(keys.Count > 0) values.PutIntoStream(aWriter);
		}
		public void GetFromBuffer(AlfaBuffer aBuffer) {
			// Clearing first means no entries from the previous contents survive the read.
			Clear();
			keys.GetFromBuffer(aBuffer);
			if(keys.Count > 0) values.GetFromBuffer(aBuffer);
		}
		public void GetFromStream(BinaryReader aReader) {
			Clear();
			keys.GetFromStream(aReader);
			if(keys.Count > 0) values.GetFromStream(aReader);
		}
		public override string ToString() {
			string str = "";
			for(int i = 0; i < keys.Count; i++) {
				str += keys[i];
				// Produces one "key : value" pair per line with no trailing newline, for example
				// "a : 1\nb : 2".
				string valS = values[i].ToString();
				str += " : " + valS;
				if(i < keys.Count - 1) str += "\n";
			}
			return str;
		}
    }
	public class AlfaPropSetValue : AlfaValue {
        public AlfaPropSetValue() : base(AlfaValueType.PropertySet) {}
		/// <summary>
		/// The wrapper holds its own AlfaPropertySet built from the argument, not the caller's
		/// instance.
		/// </summary>
		public AlfaPropSetValue(AlfaPropertySet aPropSet) : base(AlfaValueType.PropertySet) {
			datum = new AlfaPropertySet(aPropSet);
		}
		/// <summary>
		/// The setter stores the given set directly and calls no change check.
		/// </summary>
		public AlfaPropertySet Datum { get => (AlfaPropertySet)datum; set => datum = value; }
		public override AlfaValue GetCopy() {
			if(Defined()) return new AlfaPropSetValue((AlfaPropertySet)datum);
			return new AlfaPropSetValue();
		}
        public override void GetFromBuffer(AlfaBuffer aBuffer) {
			// The value is cleared first, and only a flag of exactly 1 reads a set. Any other flag
			// leaves the value cleared.
			Clear();
			byte b = aBuffer.GetByte();
			if(b == 1) {
				datum = new AlfaPropertySet();
				((AlfaPropertySet)datum).GetFromBuffer(aBuffer);
			}
		}
        public override void GetFromStream(BinaryReader aReader) {
			Clear();
			byte b = aReader.ReadByte();
			if(b == 1) {
				datum = new AlfaPropertySet();
				((AlfaPropertySet)datum).GetFromStream(aReader);
			}
		}
        public override void PutIntoBuffer(AlfaBuffer aBuffer) {
			byte b;
			// Writes flag 1 followed by the set, or a lone 0 when undefined, matching what
			// GetFromBuffer and GetFromStream expect.
			if(Defined()) {
				b = 1;
				aBuffer.Put(b);
				((AlfaPropertySet)datum).PutIntoBuffer(aBuffer);
			} else {
				b = 0;
				aBuffer.Put(b);
			}
		}
        public override void PutIntoStream(BinaryWriter aWriter) {
			byte b;
			if(Defined()) {
				b = 1;
				aWriter.Write(b);
				((AlfaPropertySet)datum).PutIntoStream(aWriter);
			} else {
				b = 0;
				aWriter.Write(b);
			}
		}
		public override AlfaValue Set(AlfaValue aVal) {
			var oldValue = GetCopy();
			try {
				// Clearing first means a null, undefined or non-PropertySet argument leaves the
				// value cleared rather than unchanged.
				Clear();
				if(aVal == null || !aVal.Defined() || aVal.Type != AlfaValueType.PropertySet) return this;
				AlfaPropertySet aPropSet = ((AlfaPropSetValue)aVal).Datum;
				datum = new AlfaPropertySet(aPropSet);
				return this;
			} finally {CheckValueChanged(oldValue);}
		}
   		public override int GetMemorySize() {
			// The estimate adds 2 bytes per key character, each value's own estimate, and 4 per
			// key and 4 per value. Keys "ab" and "c" with two values estimated at 20 each give 16
			// + 6 + 40 + 8 + 8 = 78.
			int memory = 16; // for class
           	if(Defined()) {
                AlfaPropertySet propertySet = (AlfaPropertySet)datum;
                for(int i = 0; i < propertySet.Keys.Count; i++) {
                	memory += propertySet.Keys[i].Length * 2;
                }
                for(int i = 0; i < propertySet.Values.Count; i++) {
                	memory += propertySet.Values[i].GetMemorySize();
                }
                memory += propertySet.Keys.Count * 4 + propertySet.Values.Count * 4; // for strings and valval structs
			}
			return memory;
		}
    }
}
