/*
 * Holds a reference-data identifier as a set of name/value pairs, upper-casing values unless
 * CaseSensitive is set, so IDs built from differently cased input compare and print alike.
 * Equality, hashing and ToString work on the pairs regardless of the order they were added:
 * ToString and GetHashCode sort the names first, and GetHashCode hashes the same text ToString
 * returns. The XML methods write one ID element per pair and read one pair per call, and Set
 * copies another ID's non-blank pairs.
 */
using System;
using System.Collections;
using QuanoLix;


namespace AlfaCore.ReferenceData {
   /// <summary>
   /// A single name/value pair handed to the params constructor and Add; Add skips pairs with a
   /// blank name or value.
   /// </summary>
   public struct IDEntry {
      public string name;
      public string value;
      public IDEntry(string aName, string aValue) {
         name = aName;
         value = aValue;
      }
   }
   public class ReferenceDataID : AlfaNameValueCollection, IAlfaXmlSerializable {
      public const string XMLTAG = "ID";
      /// <summary>
      /// Defaults to false, and no constructor can see it set, so values passed to the constructors
      /// are always upper-cased.
      /// </summary>
      public bool CaseSensitive { get; set; }

      /// <summary>
      /// Returns a new instance on each call, so a caller can fill it without affecting anyone
      /// else.
      /// </summary>
      public static  ReferenceDataID Empty {
         get { return new ReferenceDataID(); }
      }

      public bool IsEmpty {
         get { return this.Count == 0; }
      }

      public ReferenceDataID(){}

      public ReferenceDataID(string aName, string aValue) {
         if(!this.CaseSensitive && !string.IsNullOrEmpty(aValue)) {
            aValue = aValue.ToUpperInvariant();
         }
         // The inherited two-argument Add stores the pair without the blank checks of Add(params
         // IDEntry[]).
         this.Add(aName, aValue);
      }

      /// <summary>
      /// The caller's array elements are upper-cased in place before being added.
      /// </summary>
      public ReferenceDataID(params IDEntry[] entries) {
         if(!CaseSensitive) {
            for(int i = 0; i < entries.Length; i++) {
               if(!string.IsNullOrEmpty(entries[i].value)) {
                  entries[i].value = entries[i].value.ToUpperInvariant();
               }
            }
         }
         this.Add(entries);
      }

      public ReferenceDataID(ReferenceDataID srcID) {
         this.Set(srcID);
      }

      public override int GetHashCode() {
         // All empty IDs are equal, so they share one hash.
         if(this.IsEmpty) return 0;

         // Sorting the names makes IDs with the same pairs added in different order give the same
         // text and hash, as Equals requires; for example {B:x, A:y} becomes A:Y then B:X.
         AlfaStrArray keys = new AlfaStrArray(base.Keys);
         keys.Sort();

         AlfaStrArray nameValues = new AlfaStrArray();
         for(int i = 0; i < keys.Count; i++) {
            string name = keys[i];
            string val = this[name];
            if(this.CaseSensitive) {
               nameValues.Add(name + ":" + val);
            } else {
               nameValues.Add(name + ":" + val.ToUpperInvariant());
            }
         }
         // Hashing the text ToString builds keeps the hash and the string form consistent.
         return nameValues.ToCommaString().GetHashCode();
      }

      public override bool Equals(object obj) {
         ReferenceDataID other = obj as ReferenceDataID;
         if(other != null) {
            AlfaStrArray thisKeys = new AlfaStrArray(base.Keys);
            AlfaStrArray otherKeys = new AlfaStrArray(other.Keys);

            // Differing pair counts end the comparison early; after that each of this ID's names
            // is looked up in the other, so name order does not matter.
            if(thisKeys.Count != otherKeys.Count) {
               return false;
            }

            for(int i = 0; i < thisKeys.Count; i++) {
               string thisVal = this[thisKeys[i]];
               // The indexer returns an empty string for a name the other ID lacks, so such a name
               // is a mismatch unless this ID's value is empty as well.
               string otherVal = other[thisKeys[i]];

               if(thisVal == null && otherVal == null) {
                  continue;
               } else if(thisVal == null || otherVal == null) {
                  return false;
               }

               // Without CaseSensitive, "abc" and "ABC" compare equal.
               if(!this.CaseSensitive) {
                  thisVal = thisVal.ToUpperInvariant();
                  otherVal = otherVal.ToUpperInvariant();
               }

               if(thisVal != otherVal) {
                  return false;
               }
            }
            return true;
         }
         return base.Equals(obj);
      }

      public override string ToString() {
         // An empty ID prints as an empty string; otherwise the result is the sorted NAME:VALUE
         // pairs, e.g. {B:x, A:y} gives A:Y and B:X joined by ToCommaString.
         if(this.IsEmpty) return "";

         AlfaStrArray keys = new AlfaStrArray(base.Keys);
         keys.Sort();

         AlfaStrArray nameValues = new AlfaStrArray();
         for(int i = 0; i < keys.Count; i++) {
            string name = keys[i];
            string val = this[name];
            if(this.CaseSensitive) {
               nameValues.Add(name + ":" + val);
            } else {
               nameValues.Add(name + ":" + val.ToUpperInvariant());
            }
         }
         return nameValues.ToCommaString();
      }

      /// <summary>
      /// Entries whose name or value is null, empty or whitespace are skipped; the rest are
      /// upper-cased unless CaseSensitive.
      /// </summary>
      public void Add(params IDEntry[] entries) {
         for(int i = 0; i < entries.Length; i++) {
            IDEntry entry = entries[i];
            if(string.IsNullOrWhiteSpace(entry.name) || string.IsNullOrWhiteSpace(entry.value)) continue;
            if(this.CaseSensitive) {
               this.Add(entries[i].name, entries[i].value);
            } else {
               this.Add(entries[i].name, entries[i].value.ToUpperInvariant());
            }
         }
      }

      /// <summary>
      /// Hides the base indexer: reading a missing name yields an empty string instead of null, and
      /// writes are upper-cased unless CaseSensitive.
      /// </summary>
      public string this[string aName] {
         get {
            string val = base[aName];
            if(val != null) {
               return val;
            }
            return "";
         }
         set {
            string newVal = value;
            if(!this.CaseSensitive) {
               newVal = newVal.ToUpperInvariant();
            }
            base[aName] = newVal;
         }
      }

      #region IAlfaXmlSerializable members
      /// <summary>
      /// Reads the current element's Name and Value attributes as one pair; if either is missing
      /// nothing is added. The reader is not moved, so a parent reader calls this once per ID
      /// element and the pairs accumulate.
      /// </summary>
      public override void ReadXml(System.Xml.XmlReader xmlReader) {
         string name = xmlReader.GetAttribute("Name");
         if(name == null) return;

         string val = xmlReader.GetAttribute("Value");
         if(val == null) return;

         if(!this.CaseSensitive) {
            val = val.ToUpperInvariant();
         }
         this.Add(name, val);
         return;
      }
      /// <summary>
      /// Writes each non-blank pair as its own ID element with Name and Value attributes, in
      /// collection order and with no enclosing element, the shape ReadXml takes one element at a
      /// time.
      /// </summary>
      public override void WriteXml(AlfaXmlWriter xmlWriter) {
         ArrayList keys = new ArrayList(base.Keys);
         for(int i = 0; i < keys.Count; i++) {
            string name = (string)keys[i];
            string val = this[name];
            if(string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(val)) continue;
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Value", val);
            xmlWriter.WriteEndElement();
         }
      }
      #endregion IAlfaXmlSerializable members

      /// <summary>
      /// Replaces this ID's contents; clearing first means names missing from the source do not
      /// survive. Blank names or values are dropped, and values are upper-cased unless
      /// CaseSensitive.
      /// </summary>
      public void Set(ReferenceDataID srcID) {
         this.Clear();

         ArrayList keys = new ArrayList(srcID.Keys);
         for(int i = 0; i < keys.Count; i++) {
            string name = (string)keys[i];
            string val = srcID[name];
            if(string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(val)) continue;

            if(!this.CaseSensitive) {
               val = val.ToUpperInvariant();
            }
            this.Add(name, val);
         }
      }
   }
}
