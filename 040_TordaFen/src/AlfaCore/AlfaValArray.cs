using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;

using static QuanoLix.LogHelper;

namespace AlfaCore
{
    /// <summary>
    /// Array of generic AlfaValue type objects.
    /// </summary>
    public class AlfaValArray : ArrayList, IEnumerable<AlfaValue>
    {
        /// <summary>
        /// Whether this array is supposed to anonymize any values upon
        /// streaming out.
        /// </summary>
        private bool bAnonymize;

        /// <summary>
        /// Getter/setter for bAnonymize
        /// </summary>
        public bool Anonymize
        {
            get { return bAnonymize; }
            set { bAnonymize = value; }
        }

        /// <summary>
        /// Default constructor of the array.
        /// </summary>
        public AlfaValArray() { }

        /// <summary>
        /// This constructor sets the capacity of the array in initialization.
        /// </summary>
        /// <param name="aSize">The initial capacity of the array.</param>
        public AlfaValArray(int aSize) : base(aSize) { }

        /// <summary>
        /// This is a copy constructor for the array.
        /// </summary>
        /// <param name="anArray">The source array for the copy constructor.</param>
        public AlfaValArray(AlfaValArray anArray) : base(anArray.Count)
        {
            // Deep copy. Each element is rebuilt through MakeValue of its own type and then Set,
            // so the new array shares no value objects with the source. A type MakeValue cannot
            // build throws.
            for (int i = 0; i < anArray.Count; i++)
            {
                AlfaValue nv = anArray[i];
                AlfaValue val = AlfaValue.MakeValue(nv.Type);

                if (val == null)
                {
                    throw new AlfaCoreException(Tr.Translate("An AlfaValue of an unknown type cannot be generated."));
                }

                val.Set(nv);
                Add(val);
            }
        }

        /// <summary>
        /// Initializes a new instance of an ArrayList class that contains elements copied from the
        /// specified collection and that has the same initial capacity as the number of elements copied.
        /// </summary>
        /// <param name="aColl">The ICollection whose elements are copied to the new list.</param>
        public AlfaValArray(ICollection aColl) : base(aColl) { }

        /// <summary>
        /// Simple alias for IndexOf.
        /// </summary>
        /// <param name="aVal">The AlfaValue to search for.</param>
        /// <returns>The index of the object.</returns>
        public int Find(AlfaValue aVal)
        {
            return IndexOf(aVal);
        }

        /// <summary>
        /// Put the contents of the array into a buffer.
        /// </summary>
        /// <param name="aBuffer">The QuanoLix.AlfaBuffer in question.</param>
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            // The layout is an int count, then for each element one type byte followed by that
            // element's own encoding. GetFromBuffer reads back in exactly this order.
            aBuffer.Put(Count);

            for (int i = 0; i < Count; i++)
            {
                AlfaValue val = this[i];
                // The type byte is written first so the reader can pick the right subclass through
                // MakeValue before the element decodes its own bytes.
                aBuffer.Put((byte)val.Type);
                val.PutIntoBuffer(aBuffer);
            }
        }

        /// <summary>
        /// Streaming out the AlfaValArray.
        /// </summary>
        /// <param name="aWriter">The BinaryWriter to write with.</param>
        public void PutIntoStream(System.IO.BinaryWriter aWriter)
        {
            // This is the same layout as PutIntoBuffer, written through BinaryWriter.
            // GetFromStream reads it back.
            aWriter.Write(Count);

            for (int i = 0; i < Count; i++)
            {
                AlfaValue val = this[i];
                aWriter.Write((byte)val.Type);
                val.PutIntoStream(aWriter);
            }
        }

        /// <summary>
        /// PutIntoStream with possible anonymization.
        /// </summary>
        /// <param name="aWriter">The BinaryWriter to write with.</param>
        /// <param name="keyProperties">The key properties.</param>
        /// <param name="anonymize">Whether to anonymize.</param>
        public void PutIntoStream(System.IO.BinaryWriter aWriter, AlfaStrArray keyProperties, bool anonymize)
        {
            if (anonymize == false)
            {
                PutIntoStream(aWriter);
                return;
            }

            aWriter.Write(Count);

            for (int i = 0; i < Count; i++)
            {
                AlfaValue val = this[i];
                aWriter.Write((byte)val.Type);

                val.PutIntoStream(aWriter);
            }
        }

        /// <summary>
        /// Get the AlfaValArray back from the buffer.
        /// </summary>
        /// <param name="aBuffer">The QuanoLix.AlfaBuffer in question.</param>
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            // Existing content is dropped before reading. A stored count of zero leaves the array
            // empty. A negative count makes the Capacity assignment throw, because it is below the
            // current Count of zero.
            Clear();
            int cnt = aBuffer.GetInt();
            Capacity = cnt;

            for (int i = 0; i < cnt; i++)
            {
                AlfaValue val = AlfaValue.MakeValue(
                    (AlfaValueType)aBuffer.GetByte());

                // An unknown type byte aborts the read. Elements already added before it stay in
                // the array.
                if (val == null)
                {
                    throw new AlfaCoreException(Tr.Translate("An AlfaValue of an unknown type cannot be generated."));
                }

                val.GetFromBuffer(aBuffer);
                Add(val);
            }
        }

        /// <summary>
        /// Get data from buffer.
        /// </summary>
        /// <param name="aReader">The buffer in question.</param>
        public void GetFromStream(System.IO.BinaryReader aReader)
        {
            Clear();
            int cnt = aReader.ReadInt32();
            Capacity = cnt;

            for (int i = 0; i < cnt; i++)
            {
                AlfaValue val = AlfaValue.MakeValue(
                    (AlfaValueType)aReader.ReadByte());

                if (val == null)
                {
                    throw new AlfaCoreException(Tr.Translate("An AlfaValue of an unknown type cannot be generated."));
                }

                val.GetFromStream(aReader);
                Add(val);
            }
        }

        /// <summary>
        /// Setting from another AlfaValArray. Make a deep copy.
        /// </summary>
        /// <param name="anArray">The source array.</param>
        public void Set(AlfaValArray anArray)
        {
            // Passing this same array as the source leaves it empty, because Clear runs before the
            // source count is read.
            Clear();
            Capacity = anArray.Count;

            for (int i = 0; i < anArray.Count; i++)
            {
                AlfaValue nv = anArray[i];
                AlfaValue val = AlfaValue.MakeValue(nv.Type);

                if (val == null)
                {
                    throw new AlfaCoreException(Tr.Translate("An AlfaValue of an unknown type cannot be generated."));
                }

                val.Set(nv);
                Add(val);
            }
        }

        /// <summary>
        /// Overridden indexer.
        /// </summary>
        public new AlfaValue this[int index]
        {
            // Inherited ArrayList members accept any object. The cast here throws
            // InvalidCastException for an entry that is not an AlfaValue.
            get { return (AlfaValue)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// This method remove the specific object. This method same as the Pascal "EXTRACT".
        /// </summary>
        /// <param name="aVal">The specified object.</param>
        public void Detach(AlfaValue aVal)
        {
            // ArrayList.Remove matches with Equals and removes only the first match. It does
            // nothing if there is no match.
            Remove(aVal);
        }

        /// <summary>
        /// Detach the AlfaValue at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void DetachAt(int index)
        {
            RemoveAt(index);
        }

        /// <summary>
        /// Set from another value array.
        /// </summary>
        /// <param name="src">The source array.</param>
        public void CopyFrom(AlfaValArray src)
        {
            Clear();

            for (int i = 0; i < src.Count; i++)
            {
                // Unlike Set, this relies on each element's own GetCopy. An undefined string
                // element therefore comes back without its translations.
                AlfaValue val = src[i].GetCopy();
                Add(val);
            }
        }

        /// <summary>
        /// Get all AlfaReferences into an array.
        /// </summary>
        /// <returns>A new AlfaRefArray object containing all references.</returns>
        public AlfaRefArray GetReferences()
        {
            AlfaRefArray rarr = new AlfaRefArray();

            for (int i = 0; i < Count; i++)
            {
                // Only defined REFERENCE elements contribute. String elements are not parsed here,
                // even though AlfaStrValue.GetReferences can extract a reference from text.
                if (this[i].Defined() && this[i].Type == AlfaValueType.Reference)
                {
                    rarr.Add(((AlfaRefValue)this[i]).Datum);
                }
            }

            return rarr;
        }

        /// <summary>
        /// Returns a string list of the stored strings.
        /// </summary>
        /// <returns>AlfaStrArray with the values.</returns>
        public AlfaStrArray GetStrings()
        {
            AlfaStrArray strings = new AlfaStrArray();

            for (int i = 0; i < Count; i++)
            {
                // Undefined entries are skipped, so the result can be shorter than Count and its
                // indexes need not match this array's.
                if (this[i].Defined())
                {
                    strings.Add(this[i].ToString());
                }
            }

            return strings;
        }

        /// <summary>
        /// Typed enumeration of the stored values.
        /// </summary>
        /// <returns>An enumerator over the values.</returns>
        IEnumerator<AlfaValue> IEnumerable<AlfaValue>.GetEnumerator()
        {
            // Uses ArrayList's untyped enumerator. The implicit cast throws for any entry that is
            // not an AlfaValue.
            foreach (AlfaValue val in this)
            {
                yield return val;
            }
        }
    }
}
