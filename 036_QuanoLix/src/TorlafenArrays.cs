/*
 * Provides list, table and name/value collection types with their serialisation helpers, plus a
 * static class of extension methods over IList, string arrays and dictionaries. AlfaDTArray holds
 * DateTime values and parses them from delimited text. It writes itself to an AlfaBuffer or a
 * BinaryWriter as a type byte, a count and one tick count per value, and its Get methods read that
 * layout back. AlfaNameValueCollection round-trips its pairs the same way and also through XML
 * made of Item elements carrying Name and Value attributes. The nameable arrays and the IList
 * extensions share one naming scheme: build a Hashtable of the names in use, then try numbered
 * suffixes until one is free.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// A DateTime list that also implements IAlfaArray through object-typed members that cast to
    /// DateTime. The type field only chooses how ToString and ToText format values, and it is the
    /// first byte of the binary form.
    /// </summary>
    public class AlfaDTArray : List<DateTime>, IAlfaArray
    {
        /// <summary>
        /// Format selector read by ToString and ToText; it is not checked against the values, so a
        /// Date type still keeps each value's time part.
        /// </summary>
        protected DTType type;

        public AlfaDTArray()
        {
        }

        public AlfaDTArray(Int32 aSize) : base(aSize)
        {
        }

        /// <summary>
        /// Reserves capacity for the source count, then Set copies the values in order.
        /// </summary>
        public AlfaDTArray(AlfaDTArray anArray) : base(anArray.Count)
        {
            Set(anArray);
        }

        /// <summary>
        /// Same as calling Set(aStr): commas separate values, and parts that do not parse are
        /// dropped rather than failing construction.
        /// </summary>
        public AlfaDTArray(String aStr)
        {
            Set(aStr);
        }

        public AlfaDTArray(String aStr, Char del)
        {
            Set(aStr, del);
        }

        public AlfaDTArray(String aStr, Char[] dels)
        {
            Set(aStr, dels);
        }

        #region ITorlafenArray Members

        /// <summary>
        /// Boxes the element at index; an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException from the list.
        /// </summary>
        public object ItemAt(Int32 index)
        {
            return this[index];
        }

        public int GetCount()
        {
            return this.Count;
        }

        /// <summary>
        /// The cast unboxes obj, so anything but a boxed DateTime throws InvalidCastException, and
        /// null throws NullReferenceException.
        /// </summary>
        public void AddItem(object obj)
        {
            this.Add((DateTime)obj);
        }

        /// <summary>
        /// Goes through Adjoin, so a value already present is not added again; Adjoin's bool result
        /// is discarded.
        /// </summary>
        public void AdjoinItem(object obj)
        {
            this.Adjoin((DateTime)obj);
        }

        /// <summary>
        /// Removes only the first value equal to obj; nothing happens when none matches.
        /// </summary>
        public void RemoveItem(object obj)
        {
            this.Detach((DateTime)obj);
        }

        /// <summary>
        /// Accepts only an AlfaDTArray; any other IAlfaArray throws InvalidCastException before the
        /// current contents are cleared.
        /// </summary>
        public void Set(IAlfaArray anArray)
        {
            this.Set((AlfaDTArray)anArray);
        }

        #endregion

        public DTType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Replaces the contents with anArray's values. Passing this array itself leaves it empty,
        /// because Clear runs before the loop reads the source.
        /// </summary>
        public void Set(AlfaDTArray anArray)
        {
            Clear();
            for (int i = 0; i < anArray.Count; i++)
            {
                Add(anArray[i]);
            }
        }

        /// <summary>
        /// Only the values are copied; the new array's Type keeps its default instead of taking
        /// this array's Type.
        /// </summary>
        public IAlfaArray Copy()
        {
            AlfaDTArray arr = new AlfaDTArray(this.Count);
            arr.Set(this);
            return arr;
        }

        /// <summary>
        /// Text from ToString can come back through this method, except entries written as NaN,
        /// which DateTime.Parse rejects and the loop then drops.
        /// </summary>
        public void Set(String aStr)
        {
            char[] seps = { ',' };

            Set(aStr, seps);
        }

        /// <summary>
        /// Устанавливает текущий массив по данным строки
        /// </summary>
        /// <param name="aStr">Строка числа, разделенные заданными разделителями</param>
        /// <param name="del">Разделитель</param>
        public void Set(String aStr, Char del)
        {
            char[] seps = { del };

            Set(aStr, seps);
        }

        /// <summary>
        /// Устанавливает текущий массив по данным строки
        /// </summary>
        /// <param name="aStr">Строка числа, разделенные заданными разделителями</param>
        /// <param name="dels">Массив разделителей</param>
        public void Set(String aStr, Char[] dels)
        {
            // Split keeps empty pieces, so "x,,y" yields three parts; the empty one fails to parse
            // and is skipped like any other bad part.
            string[] values = aStr.Split(dels);

            // Clearing comes after the split, so a null aStr throws NullReferenceException before
            // the current values are touched.
            Clear();
            for (int i = 0; i < values.Length; i++)
            {
                try
                {
                    // DateTime.Parse uses the current culture, so the same text can parse
                    // differently, or not at all, under another culture.
                    Add(DateTime.Parse(values[i]));
                }
                catch (Exception){}
            }
        }

        /// <summary>
        /// Устанавливает массив по строке, в которой значения разделены CR LF
        /// </summary>
        /// <param name="aStr">Строка значений</param>
        public void SetFromText(string aStr)
        {
            // Unlike Set, this clears first and treats null as empty. A line that does not parse
            // throws from DateTime.Parse, and the values added before it stay in place.
            Clear();
            if (aStr == null) return;

            // Splitting on LF and trimming a trailing CR from each line accepts both CRLF and LF
            // line ends. A trailing line break leaves a final empty line, which does not parse.
            char[] seps = { '\n' };
            char[] del = { '\r' };
            string[] array = aStr.Split(seps);
            for (int i = 0; i < array.Length; i++)
            {
                base.Add(DateTime.Parse(array[i].TrimEnd(del)));
            }
        }

        public DateTime this[Int32 index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Если еще нет значения - добавляет в конец массива
        /// </summary>
        /// <param name="aValue">Добавляемое значение</param>
        /// <returns>возвращает признак добавления</returns>
        public bool Adjoin(DateTime aValue)
        {
            // Contains uses DateTime equality, which compares Ticks only, so two values that
            // differ only in Kind count as duplicates.
            if (!Contains(aValue))
            {
                Add(aValue);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Adds nothing when aStr does not parse, and the caller gets no signal of the failure.
        /// </summary>
        public void Add(string aStr)
        {
            try
            {
                DateTime dt = DateTime.Parse(aStr);
                Add(dt);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Вставляет значение в заданную позицию массива
        /// </summary>
        /// <param name="aValue">Значение</param>
        /// <param name="index">Индекс позиции для вставки</param>
        public void AddAt(DateTime aValue, Int32 index)
        {
            // List.Insert accepts an index equal to Count, which appends; a larger or negative
            // index throws ArgumentOutOfRangeException.
            Insert(index, aValue);
        }

        /// <summary>
        /// Удаляет заданное значение из массива
        /// </summary>
        /// <param name="aValue">Удаляемое вначение</param>
        public void Detach(DateTime aValue)
        {
            Remove(aValue);
        }

        /// <summary>
        /// Удаляет значение по заданному индексу
        /// </summary>
        /// <param name="index">Индекс удаляемого значения</param>
        public void DetachAt(Int32 index)
        {
            RemoveAt(index);
        }

        /// <summary>
        /// Writes the type byte, the Int32 count, then each value as its Int64 tick count, the
        /// layout GetFromBuffer reads back. Ticks carry no DateTimeKind, so Kind is not kept.
        /// </summary>
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put((Byte)Type);
            aBuffer.Put(Count);
            for (int i = 0; i < Count;i++ )
            {
                DateTime dt = this[i];
                aBuffer.Put(dt.Ticks);
            }
        }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            // Same layout as PutIntoBuffer, so GetFromStream can read either one as long as
            // TorlafenBuffer encodes the fields the same way.
            aWriter.Write((Byte)Type);
            aWriter.Write(Count);
            for (int i = 0; i < Count; i++)
            {
                DateTime dt = this[i];
                aWriter.Write(dt.Ticks);
            }
        }

        /// <summary>
        /// Appends to the current values instead of replacing them, so call it on an empty array to
        /// get an exact copy; Type is overwritten from the first byte. Each value is rebuilt with
        /// new DateTime(ticks), which gives Kind Unspecified.
        /// </summary>
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            Type = (DTType)aBuffer.GetByte();
            int count = aBuffer.GetInt();
            for (int i = 0; i < count; i++)
            {
                long val = aBuffer.GetLong();
                DateTime dt = new DateTime(val);
                Add(dt);
            }
        }

        /// <summary>
        /// Mirrors GetFromBuffer over a BinaryReader: it appends rather than clears, and a stream
        /// that ends early throws EndOfStreamException from the reader.
        /// </summary>
        public void GetFromStream(BinaryReader aReader)
        {
            Type = (DTType)aReader.ReadByte();
            int count = aReader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                long val = aReader.ReadInt64();
                DateTime dt = new DateTime(val);
                Add(dt);
            }
        }

        /// <summary>
        /// Минимальное значение в массиве
        /// </summary>
        public DateTime Min()
        {
            // DateTime.MinValue serves as an empty marker: it is skipped while searching, and it
            // is the result for an empty array or one holding only MinValue entries.
            if (Count == 0) return DateTime.MinValue;
            DateTime dtMin = DateTime.MinValue;
            // The first loop seeds dtMin with the first non-MinValue entry so the comparison has a
            // real starting point. For [MinValue, t2, t1] with t1 < t2, it seeds t2 and the second
            // loop lowers it to t1.
            for (int i = 0; i < Count; i++)
            {
                if (this[i] != DateTime.MinValue)
                {
                    dtMin = this[i];
                    break;
                }
            }

            for (int i = 0; i < Count; i++)
            {
                if (this[i] != DateTime.MinValue)
                    if (this[i] < dtMin)
                        dtMin = this[i];
            }
            return dtMin;
        }
        
        /// <summary>
        /// Максимальное значение в массиве
        /// </summary>
        public DateTime Max()
        {
            // Same scheme as Min: MinValue entries are skipped, and the result is MinValue when
            // nothing else is present.
            if (Count == 0) return DateTime.MinValue;
            DateTime dtMax = DateTime.MinValue;
            for (int i = 0; i < Count; i++)
            {
                if (this[i] != DateTime.MinValue)
                {
                    dtMax = this[i];
                    break;
                }
            }

            for (int i = 0; i < Count; i++)
            {
                if (this[i] != DateTime.MinValue)
                    if (this[i] > dtMax)
                        dtMax = this[i];
            }
            return dtMax;
        }

        /// <summary>
        /// Возвращает строку длат. значений массива
        /// </summary>
        /// <returns>Строка длат. значений массива</returns>
        public override string ToString()
        {
            string str = "";
            for (int index = 0; index < Count; index++ )
            {
                // The separator depends on str already holding text, not on the index.
                if (str != "")
                    str += ",";
                // MinValue prints as NaN, in line with its role as the empty marker in Min and
                // Max.
                if (this[index] == DateTime.MinValue)
                    str += "NaN";
                else
                {
                    // Formats with the current culture (null provider): "d" is the short date
                    // pattern and "T" the long time pattern. DateTimeMS and TimeMS share the
                    // DateTime and Time branches, so milliseconds are not written.
                    switch (type)
                    {
                        case DTType.DateTime:
                        case DTType.DateTimeMS:
                            str += this[index].ToString("d",null) + " " + this[index].ToString("T", null);
                            break;
                        case DTType.Date:
                            str += this[index].ToString("d", null);
                            break;
                        case DTType.Time:
                        case DTType.TimeMS:
                            str +=  this[index].ToString("T", null);
                            break;
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Ignores Type and uses DateTime.ToString() with the current culture's general format for
        /// every entry; MinValue is written as a date, not as NaN.
        /// </summary>
        public string ToCommaString()
        {
            string final = "";
            for (int i = 0; i < Count; i++)
            {
                final += this[i].ToString();
                if (i < Count - 1)
                {
                    final += ",";
                }
            }
            return final;
        }

        /// <summary>
        /// Возвращает строку значений с разделением на строки 
        /// </summary>
        /// <returns>Строка текста</returns>
        public string ToText()
        {
            // Joins values with CRLF. Unlike ToString, MinValue entries are formatted as dates
            // rather than NaN, and a Type that matches no case leaves an empty line.
            StringBuilder buf = new StringBuilder();

            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                    buf.Append("\r\n");

                switch (type)
                {
                    case DTType.DateTime:
                    case DTType.DateTimeMS:
                        buf.Append(",").Append(this[i].ToString("d", null)).Append(" ").Append(this[i].ToString("T", null));
                        break;
                    case DTType.Date:
                        buf.Append(",").Append(this[i].ToString("d", null));
                        break;
                    case DTType.Time:
                    case DTType.TimeMS:
                        buf.Append(",").Append(this[i].ToString("T", null));
                        break;
                }
            }
            return buf.ToString();
        }
    }


    /// <summary>
    /// An ArrayList whose IndexOf, Contains and Remove match by value through Array.IndexOf, while
    /// the methods ending in Object match by reference. Insert past the end appends instead of
    /// throwing.
    /// </summary>
    [Serializable]
    public class AlfaObjectArray : ArrayList
    {
        /// <summary>
        /// TorlafenObjectArray constructor
        /// </summary>
        /// <param name="aSize">New ArrayList capacity</param>
        public AlfaObjectArray(Int32 aSize) : base(aSize) { }

        public AlfaObjectArray() : base() { }

        /// <summary>
        /// Starts with a capacity at least as large as the source's, then copies the elements in
        /// order; the element objects are shared, not cloned.
        /// </summary>
        public AlfaObjectArray(AlfaObjectArray anArray)
        {
            Clear();
            if (anArray.Capacity > Capacity)
            {
                Capacity = anArray.Capacity;
            }
            for (int i = 0; i < anArray.Count; i++)
            {
                Add(anArray[i]);
            }
        }

        /// <summary>
        /// Copies the collection's elements in enumeration order through the ArrayList constructor,
        /// keeping null entries.
        /// </summary>
        public AlfaObjectArray(ICollection iCollection) : base(iCollection)
        {
            
        }

        /// <summary>
        /// Резервирует больший размер массива
        /// </summary>
        /// <param name="newSize">Новый размер массива</param>
        public void Reallocate(Int32 newSize)
        {
            // Only grows the capacity; a smaller newSize is ignored rather than trimming.
            if (newSize > Capacity)
            {
                Capacity = newSize;
            }
        }

        /// <summary>
        /// Returns the index of a specified object in the array
        /// </summary>
        /// <param name="obj">Specified object</param>
        /// <returns>Index of the object or -1 if it doesn't appear in the array</returns>
        public override Int32 IndexOf(Object obj)
        {
            // Searches a snapshot array. Array.IndexOf calls Equals on the elements, so a
            // value-equal but distinct object still matches, and Contains and Remove below go
            // through this override.
            Array array = ToArray();
            return Array.IndexOf(array, obj, 0, array.Length);
        }

        /// <summary>
        /// Returns an indication of whether a specified object appears in the array
        /// </summary>
        /// <param name="obj">Specified object</param>
        /// <returns>true - object appears in the array, otherwise - false</returns>
        public override Boolean Contains(Object obj)
        {
            if (IndexOf(obj) != -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Remove the specified object from the array
        /// </summary>
        /// <param name="obj">Specified object</param>
        public override void Remove(Object obj)
        {
            // Removes only the first match and does nothing when there is none.
            Int32 index = IndexOf(obj);
            if (index != -1)
                RemoveAt(index);
        }

        /// <summary>
        /// Inserts an element into the array at specified index
        /// </summary>
        /// <param name="index">Index of insertion</param>
        /// <param name="value">Object to insert</param>
        public override void Insert(Int32 index, Object value)
        {
            // Any index at or past Count appends, so Insert(100, x) on a three-element array puts
            // x at index 3. Negative indexes still reach ArrayList.Insert and throw.
            if (index >= Count)
                Add(value);
            else
                base.Insert(index, value);
        }

        /// <summary>
        /// Returns index of specified object from the array
        /// </summary>
        /// <param name="anObj">Specified object</param>
        /// <returns>Index of object or -1 if the object doesn't belong to the array</returns>
        public Int32 IndexOfObject(Object anObj)
        {
            // The == on object is reference identity: equal strings held in different instances,
            // or two separately boxed equal numbers, do not match.
            for (Int32 i = 0; i < Count; i++)
            {
                if (this[i] == anObj)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns TRUE of false if the specified object is placed at the current array
        /// </summary>
        /// <param name="anObj">Object to check</param>
        /// <returns>TRUE or FALSE</returns>
        public Boolean ContainsObject(Object anObj)
        {
            if (IndexOfObject(anObj) != -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Removes the specified object from the array
        /// </summary>
        /// <param name="anObj">Object to remove</param>
        public void RemoveObject(Object anObj)
        {
            // Reference-identity counterpart of Remove; removes only the first identical element.
            for (Int32 i = 0; i < Count; i++)
            {
                if (this[i] == anObj)
                {
                    RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Compares current array with the specified one
        /// </summary>
        /// <param name="anObj">Object to compare</param>
        public override Boolean Equals(Object anObj)
        {
            // Compares element by element in order, using each element's Equals. Only another
            // AlfaObjectArray or a subclass can be equal, and a null argument fails the is test.
            if (anObj is AlfaObjectArray)
            {
                AlfaObjectArray otherArray = (AlfaObjectArray)anObj;
                if (Count != otherArray.Count)
                    return false;
                for (Int32 i = 0; i < Count; i++)
                {
                    if (!this[i].Equals(otherArray[i]))
                        return false;
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns a value for the current array
        /// </summary>
        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Produces "[a, b, c]" from each element's ToString.
            string str = "[";
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                    str += ", ";
                str += this[i].ToString();
            }
            str += "]";
            return str;
        }

        public virtual string DebugImage()
        {
            return ToString();
        }

        /// <summary>
        /// Replaces the contents with anArray's elements in order; passing this array itself leaves
        /// it empty, because Clear runs first.
        /// </summary>
        public void Set(ArrayList anArray)
        {
            this.Clear();
            for (int i = 0; i < anArray.Count; i++)
                this.Add(anArray[i]);
        }

        /// <summary>
        /// Casts every element to T before testing, so an element of another type throws
        /// InvalidCastException even when a later element would match. Names match ignoring case
        /// under the invariant culture; default(T) means no match.
        /// </summary>
        public T FindByName<T>(string aName) where T : IDefAttributes
        {
            for (var i = 0; i < Count; i++)
            {
                var item = (T)this[i];
                if (item.Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase)) return item;
            }
            return default(T);
        }
    }


    /// <summary>
    /// Generic counterpart of AlfaObjectArray built on List&lt;T&gt;. Its object-typed IndexOf,
    /// Contains and Remove match by Equals through Array.IndexOf, and the methods ending in Object
    /// match by reference identity.
    /// </summary>
    [Serializable]
    public class AlfaObjectGenericArray<T> : List<T>
    {
        /// <summary>
        /// TorlafenObjectGenericArray constructor
        /// </summary>
        /// <param name="aSize">New ArrayList capacity</param>
        public AlfaObjectGenericArray(Int32 aSize)
            : base(aSize)
        {
        }

        public AlfaObjectGenericArray()
            : base()
        {
        }

        /// <summary>
        /// Starts with a capacity at least as large as the source's, then copies the elements in
        /// order.
        /// </summary>
        public AlfaObjectGenericArray(AlfaObjectGenericArray<T> anArray)
        {
            this.Clear();
            if (anArray.Capacity > this.Capacity)
            {
                this.Capacity = anArray.Capacity;
            }
            for (int i = 0; i < anArray.Count; i++)
            {
                this.Add(anArray[i]);
            }
        }

        /// <summary>
        /// Casts each element to T and skips nulls, so the result can be shorter than the source;
        /// an element of another type throws InvalidCastException.
        /// </summary>
        public AlfaObjectGenericArray(ICollection iCollection)
        {
            IEnumerator enumarator = iCollection.GetEnumerator();
            while (enumarator.MoveNext())
            {
                T newObject = (T)enumarator.Current;
                if (newObject != null)
                    Add(newObject);
            }
        }

        /// <summary>
        /// Резервирует больший размер массива
        /// </summary>
        /// <param name="newSize">Новый размер массива</param>
        public void Reallocate(Int32 newSize)
        {
            if (newSize > this.Capacity)
            {
                this.Capacity = newSize;
            }
        }

        /// <summary>
        /// Returns the new element's index, which is Count - 1 after Add, or -1 without adding when
        /// obj is not a T. Null is never a T, so null also gives -1.
        /// </summary>
        public virtual int AddItem(Object obj)
        {
            if (obj is T)
            {
                T newObj = (T)obj;
                Add(newObj);
                return Count - 1;
            }
            else
                return -1;
        }

        /// <summary>
        /// Searches a copy of the list with Array.IndexOf, which matches by Equals; Contains and
        /// Remove below build on it.
        /// </summary>
        public Int32 IndexOf(Object obj)
        {
            Array array = this.ToArray();
            return Array.IndexOf(array, obj, 0, array.Length);
        }

        /// <summary>
        /// Returns an indication of whether a specified object appears in the array
        /// </summary>
        /// <param name="obj">Specified object</param>
        /// <returns>true - object appears in the array, otherwise - false</returns>
        public bool Contains(Object obj)
        {
            if (IndexOf(obj) != -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Remove the specified object from the array
        /// </summary>
        /// <param name="obj">Specified object</param>
        public void Remove(Object obj)
        {
            // Removes only the first Equals match; no match leaves the list unchanged.
            Int32 index = IndexOf(obj);
            if (index != -1)
                RemoveAt(index);
        }

        /// <summary>
        /// Returns index of specified object from the array
        /// </summary>
        /// <param name="anObj">Specified object</param>
        /// <returns>Index of object or -1 if the object doesn't belong to the array</returns>
        public Int32 IndexOfObject(Object anObj)
        {
            for (Int32 i = 0; i < Count; i++)
            {
                // Casting to object makes == compare references, so with a value-type T nothing
                // matches, because each side is boxed separately.
                if ((object)this[i] == anObj)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns TRUE of false if the specified object is placed at the current array
        /// </summary>
        /// <param name="anObj">Object to check</param>
        /// <returns>TRUE or FALSE</returns>
        public bool ContainsObject(T anObj)
        {
            if (IndexOfObject(anObj) != -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Removes the specified object from the array
        /// </summary>
        /// <param name="anObj">Object to remove</param>
        public void RemoveObject(Object anObj)
        {
            Type type = anObj.GetType();
            for (Int32 i = 0; i < Count; i++)
            {
                if ((object)this[i] == anObj)
                {
                    this.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Compares current array with the specified one
        /// </summary>
        /// <param name="anObj">Object to compare</param>
        public override Boolean Equals(Object anObj)
        {
            // A null argument is not an array, so it returns false below.
            if (anObj is AlfaObjectGenericArray<T>)
            {
                // The is test has already proved the type, so this cast cannot fail; IList gives
                // positional access for the element comparison.
                IList otherArray = (IList)anObj;
                if (Count != otherArray.Count)
                    return false;
                for (Int32 i = 0; i < this.Count; i++)
                {
                    if (!this[i].Equals(otherArray[i]))
                        return false;
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns a value for the current array
        /// </summary>
        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            string str = "[";
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                    str += ", ";
                str += this[i].ToString();
            }
            str += "]";
            return str;
        }

        public virtual string DebugImage()
        {
            return ToString();
        }

        /// <summary>
        /// Clears first and casts each element to T, so an element of another type throws partway
        /// through, with only the earlier elements added.
        /// </summary>
        public void Set(IList anArray)
        {
            this.Clear();
            for (int i = 0; i < anArray.Count; i++)
                this.Add((T)anArray[i]);
        }
    }

    /// <summary>
    /// A NameValueCollection that writes itself to an AlfaBuffer or BinaryWriter as a count
    /// followed by key and value strings. It also writes XML as Item elements under a Collection
    /// element and reads them back.
    /// </summary>
    public class AlfaNameValueCollection : NameValueCollection, IAlfaXmlSerializable
    {
        #region [ITorlafenXmlSerializable implementation]

        /// <summary>
        /// Root element name written by WriteXml; ReadXml does not check it.
        /// </summary>
        public const string XMLTAG = "Collection";
        public string XmlElementTag => XMLTAG;

        #endregion

        public AlfaNameValueCollection(Int32 capacity)
            : base(capacity) { }

        public AlfaNameValueCollection()
            : base() { }

        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            int count = base.Count;
            aBuffer.Put(count);
            for (int i = 0; i < count; i++)
            {
                // Keys[i] and base[i] give the key and that key's values joined with commas, so a
                // key with several values is stored once and read back as one combined value.
                string sKey = Keys[i];
                string name = base[i];
                aBuffer.Put(sKey);
                aBuffer.Put(name);
            }
        }

        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            int count = aBuffer.GetInt();
            for (int i = 0; i < count; i++)
            {
                string sKey = aBuffer.GetString();
                string name = aBuffer.GetString();
                // Add appends to any existing values for the key instead of replacing them, so
                // reading into a non-empty collection merges with it.
                base.Add(sKey, name);
            }
        }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            int count = base.Count;
            aWriter.Write(count);
            for (int i = 0; i < count; i++)
            {
                string sKey = Keys[i];
                string name = base[i];
                // BinaryWriter.Write(string) throws ArgumentNullException on null, so a null key,
                // or a key whose value is null, fails here.
                aWriter.Write(sKey);
                aWriter.Write(name);
            }
        }

        public void GetFromStream(BinaryReader aReader)
        {
            int count = aReader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // ReadString reads the length-prefixed strings that PutIntoStream wrote with
                // Write(string).
                string sKey = aReader.ReadString();
                string name = aReader.ReadString();
                base.Add(sKey, name);
            }
        }

        public void ReadFromXml(string aText)
        {
            // Null or empty text leaves the collection unchanged.
            if (string.IsNullOrEmpty(aText)) return;
            using (StringReader stringReader = new StringReader(aText))
            {
                // XmlResolver is null, so the reader resolves no external DTDs or entities. The
                // reader starts before the first node, so ReadXml's IsEmptyElement test is false
                // and its loop walks the declaration and the root element too.
                using (XmlReader reader = new XmlTextReader(stringReader) { XmlResolver = null })
                {
                    ReadXml(reader);
                }
            }
        }

        /// <summary>
        /// Reads until the first EndElement it meets, which closes the element that encloses the
        /// items; ReadItem consumes each Item's own end tag, so that tag does not end this loop.
        /// From the start of &lt;Collection&gt;&lt;Item Name="a" Value="1"/&gt;&lt;/Collection&gt;,
        /// the loop passes Collection, reads item a and returns at &lt;/Collection&gt;.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Item")
                        {
                            ReadItem(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        void ReadItem(XmlReader reader)
        {
            // Both start empty, so an Item without a Value attribute stores an empty string, and
            // an Item without a Name is ignored.
            string sName = "";
            string name = "";
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    sName = reader.Value;
                }
                else if (reader.Name == "Value")
                {
                    name = reader.Value;
                }
            }

            if (!string.IsNullOrEmpty(sName))
            {
                // The indexer replaces earlier values for the same key, unlike GetFromBuffer and
                // GetFromStream, which append.
                base[sName] = name;
            }

            // Moves back from the attributes to the element so IsEmptyElement reports on the Item
            // itself.
            reader.MoveToElement();
            if (reader.IsEmptyElement) 
                return;
            // Skips any content of a non-empty Item up to the first end tag, which for text-only
            // content is the Item's own close.
            while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
            {

            }
        }

        public string GetXml()
        {
            // Any exception is logged through LogHelper and turns into an empty string.
            try
            {
                using (MemoryStream stream = new MemoryStream(1024))
                {
                    using (AlfaXmlWriter writer = new AlfaXmlWriter(stream, System.Text.Encoding.UTF8))
                    {
                        writer.WriteStartDocument();
                        WriteXml(writer);
                        writer.WriteEndDocument();
                        writer.Flush();

                        // Rewinds the memory stream after Flush so the reader sees everything
                        // written, from the start.
                        stream.Position = 0;
                        using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                return "";
            }
        }

        public virtual void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Writes Item elements in index order. A null value omits the Value attribute, which
            // ReadItem turns into an empty string on the way back.
            xmlWriter.WriteStartElement(XMLTAG);
            for (int i = 0; i < this.Count; i++)
            {
                string sKey = GetKey(i);
                string name = this[sKey];
                xmlWriter.WriteStartElement("Item");
                xmlWriter.WriteAttributeString("Name", sKey);
                if (name != null)
                    xmlWriter.WriteAttributeString("Value", name);
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Public wrapper over NameObjectCollectionBase's protected Base methods, storing arbitrary
    /// objects by string key and by position.
    /// </summary>
    public class AlfaNameObjectCollection : NameObjectCollectionBase
    {
        public AlfaNameObjectCollection()
        {
        }

        /// <summary>
        /// Gets or sets the value of the item at the specified index.
        /// </summary>
        public object this[int index]
        {
            get { return BaseGet(index); }
            set { BaseSet(index, value); }
        }

        /// <summary>
        /// Gets or sets the value of the first item with the specified key.
        /// </summary>
        public object this[string aKey]
        {
            get { return BaseGet(aKey); }
            // BaseSet with a key updates the first entry that has that key, or adds a new entry
            // when none exists.
            set { BaseSet(aKey, value); }
        }

        /// <summary>
        /// Returns key of the element
        /// </summary>
        /// <param name="anIndex">Index of element</param>
        public string GetKey(Int32 anIndex)
        {
            return BaseGetKey(anIndex);
        }

        /// <summary>
        /// Adds a new entry to the current collection
        /// </summary>
        /// <param name="aKey">Unique entry key</param>
        /// <param name="aValue">New entry value</param>
        public void Add(String aKey, Object aValue)
        {
            // BaseAdd does not reject duplicate keys. A second Add with the same key creates
            // another entry, reachable by index, while the string indexer returns the first.
            BaseAdd(aKey, aValue);
        }

        /// <summary>
        /// Removes the entries with the specified key from the current collection
        /// </summary>
        /// <param name="aKey">Key of removed entry</param>
        public void Remove(String aKey)
        {
            BaseRemove(aKey);
        }

        /// <summary>
        /// Removes the entry at the specified index of the current collection
        /// </summary>
        /// <param name="anIndex">Index of removed entry</param>
        public void RemoveAt(Int32 anIndex)
        {
            BaseRemoveAt(anIndex);
        }

        /// <summary>
        /// Removes all entries from the current collection
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }

    }

    /// <summary>
    /// An AlfaObjectArray for INameable items that finds items by name and issues names not yet
    /// used in the array; these methods ignore other elements.
    /// </summary>
    public class NameableObjectArray : AlfaObjectArray
    {
        public NameableObjectArray() : base(4) { }

        public NameableObjectArray(Int32 aSize) : base(aSize) { }

        /// <summary>
        /// Finds an object with the specified name
        /// </summary>
        /// <param name="aName">Name of object</param>
        /// <returns>Finded object or null</returns>
        public INameable FindByName(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                // Elements that are not INameable are skipped; names match ignoring case under the
                // invariant culture, and null means no match.
                if (this[i] is INameable && ((INameable)this[i]).Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
                    return (INameable)this[i];
            }
            return null;
        }

        /// <summary>
        /// Generates a new unique name for the array
        /// </summary>
        public string GetUniqueName(string aPrefix)
        {
            Hashtable nameHash = CreateNameHash();
            return GetUniqueName(aPrefix, nameHash);
        }

        /// <summary>
        /// Maps each INameable's Name to its item; a later item with the same name overwrites the
        /// earlier one, which is harmless because only presence is tested. The Hashtable compares
        /// keys case-sensitively, unlike FindByName.
        /// </summary>
        Hashtable CreateNameHash()
        {
            Hashtable nameHash = new Hashtable();
            for (int i = 0; i < Count; i++)
            {
                if (this[i] is INameable)
                    nameHash[((INameable)this[i]).Name] = this[i];
            }
            return nameHash;
        }

        public string GetUniqueName(string aPrefix, Hashtable nameHash)
        {
            // Returns the prefix itself if it is unused, otherwise tries prefix_1, prefix_2 and so
            // on: with "Line" and "Line_1" taken, the result is "Line_2". The name is not added to
            // nameHash, so two calls with the same hash return the same name.
            if (nameHash[aPrefix] == null)
                return aPrefix;
            int counter = 1;
            while (true)
            {
                string tryName = aPrefix + "_" + counter.ToString(CultureInfo.InvariantCulture);
                if (nameHash[tryName] == null)
                    return tryName;
                counter++;
            }
        }

        public void SetUniqueNames(NameableObjectArray array)
        {
            // Renames each INameable in the other array against the names here and the names
            // already given out in this loop, because each new name is added to nameHash. If this
            // array holds "A" and the argument holds "A" and "A", they become "A_1" and "A_2". The
            // argument's items are renamed in place but not added to this array.
            Hashtable nameHash = CreateNameHash();
            for (int i = 0; i < array.Count; i++)
            {
                if (array[i] is INameable)
                {
                    INameable nameable = (INameable)array[i];
                    string newName = GetUniqueName(nameable.Name, nameHash);
                    nameable.Name = newName;
                    nameHash[newName] = nameable;
                }
            }
        }
    }

    /// <summary>
    /// Generic form of NameableObjectArray. T is constrained to INameable, so null checks replace
    /// the type checks and every non-null element takes part.
    /// </summary>
    public class NameableObjectGenericArray<T> : AlfaObjectGenericArray<T> where T : INameable
    {
        public NameableObjectGenericArray() : base(4) { }

        public NameableObjectGenericArray(Int32 aSize) : base(aSize) { }

        /// <summary>
        /// Finds an object with the specified name
        /// </summary>
        /// <param name="aName">Name of object</param>
        /// <returns>Finded object or null</returns>
        public INameable FindByName(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                // Null elements are skipped; names match ignoring case under the invariant
                // culture.
                if (this[i] != null && ((INameable)this[i]).Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
                    return (INameable)this[i];
            }
            return null;
        }

        /// <summary>
        /// Generates a new unique name for the array
        /// </summary>
        public string GetUniqueName(string aPrefix)
        {
            Hashtable nameHash = CreateNameHash();
            return GetUniqueName(aPrefix, nameHash);
        }

        Hashtable CreateNameHash()
        {
            // Same name map as in NameableObjectArray, built from the non-null elements.
            Hashtable nameHash = new Hashtable();
            for (int i = 0; i < Count; i++)
            {
                if (this[i] != null)
                    nameHash[((INameable)this[i]).Name] = this[i];
            }
            return nameHash;
        }

        public string GetUniqueName(string aPrefix, Hashtable nameHash)
        {
            // Same numbering scheme: the bare prefix first, then prefix_1, prefix_2 and so on,
            // until one is absent from nameHash.
            if (nameHash[aPrefix] == null)
                return aPrefix;
            int counter = 1;
            while (true)
            {
                string tryName = aPrefix + "_" + counter.ToString(CultureInfo.InvariantCulture);
                if (nameHash[tryName] == null)
                    return tryName;
                counter++;
            }
        }

        public void SetUniqueNames(NameableObjectGenericArray<T> array)
        {
            // Same renaming as NameableObjectArray.SetUniqueNames: each new name joins nameHash,
            // so duplicates within the argument also get distinct suffixes.
            Hashtable nameHash = CreateNameHash();
            for (int i = 0; i < array.Count; i++)
            {
                if (array[i] != null)
                {
                    INameable nameable = (INameable)array[i];
                    string newName = GetUniqueName(nameable.Name, nameHash);
                    nameable.Name = newName;
                    nameHash[newName] = nameable;
                }
            }
        }
    }


    public class AlfaHashTable : Hashtable
    {
        public AlfaHashTable()
        {
        }

        /// <summary>
        /// Returns a new table with the same key/value pairs. Keys and values are the same object
        /// references, so changes inside a value object show in both tables.
        /// </summary>
        public AlfaHashTable GetCopy()
        {
            AlfaHashTable result = new AlfaHashTable();
            var enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                result[enumerator.Key] = enumerator.Value;
            }
            return result;
        }
    }

    /// <summary>
    /// An EqualityComparer&lt;T&gt; whose Equals and GetHashCode call supplied functions, for use
    /// with Dictionary, HashSet or LINQ Distinct. The two functions must agree: values that
    /// equalsFunc calls equal need the same hash.
    /// </summary>
    public class AlfaObjectGenericEqualityComparer<T> : EqualityComparer<T>
    {
        readonly Func<T, T, bool> _equalsFunc;
        readonly Func<T, int> _getHashCodeFunc;

        /// <summary>
        /// Stores the delegates without checking them. CreateComparer rejects null delegates up
        /// front, whereas a null delegate passed here fails only when it is first called.
        /// </summary>
        public AlfaObjectGenericEqualityComparer(Func<T, T, bool> equalsFunc, Func<T, int> getHashCodeFunc)
        {
            this._equalsFunc = equalsFunc;
            this._getHashCodeFunc = getHashCodeFunc;
        }

        public static AlfaObjectGenericEqualityComparer<T> CreateComparer(Func<T, T, bool> equalsFunc,
                          Func<T, int> getHashCodeFunc)
        {
            if (getHashCodeFunc == null)
            {
                throw new ArgumentNullException("getHashCodeFunc");
            }

            if (equalsFunc == null)
            {
                throw new ArgumentNullException("equalsFunc");
            }

            return new AlfaObjectGenericEqualityComparer<T>(equalsFunc, getHashCodeFunc);
        }

        public override bool Equals(T obj1, T obj2)
        {
            return _equalsFunc(obj1, obj2);
        }

        public override int GetHashCode(T obj)
        {
            return _getHashCodeFunc(obj);
        }
    }
    
    /// <summary>
    /// Adapts a typed comparison delegate to the non-generic IComparer taken by ArrayList.Sort and
    /// similar APIs.
    /// </summary>
    public class AlfaObjectGenericComparer<T> : IComparer
    {
        readonly Func<T, T, int> _compareFunc;

        public AlfaObjectGenericComparer(Func<T, T, int> compareFunc)
        {
            _compareFunc = compareFunc;
        }

        public int Compare(object obj1, object obj2)
        {
            // Both arguments are cast to T, so an element of another type throws
            // InvalidCastException during the sort.
            return _compareFunc((T)obj1, (T)obj2);
        }

        public static IComparer CreateComparer(Func<T, T, int> compareFunc)
        {
            if (compareFunc == null)
            {
                throw new ArgumentNullException("compareFunc");
            }

            return new AlfaObjectGenericComparer<T>(compareFunc);
        }

    }

    public static class ArrayExtensions
    {
        /// <summary>
        /// Adds each source item in order, nulls included. For an IList argument this overload is
        /// chosen over the ICollection one below, because IList derives from ICollection.
        /// </summary>
        public static void AddRange(this IList trgArray, IList srcArray)
        {
            foreach (var item in srcArray)
            {
                trgArray.Add(item);
            }
        }

        public static void Set(this IList trgArray, IList srcArray)
        {
            // Clears before copying, so passing the same list as source and target leaves it
            // empty.
            trgArray.Clear();
            for (int i = 0; i < srcArray.Count; i++)
            {
                trgArray.Add(srcArray[i]);
            }
        }

        /// <summary>
        /// Unlike the IList overload, this skips null items and adds each item's ToString() result,
        /// so the target receives strings.
        /// </summary>
        public static void AddRange(this IList trgArray, ICollection aCollection)
        {
            IEnumerator enumarator = aCollection.GetEnumerator();
            while (enumarator.MoveNext())
            {
                Object newObject = enumarator.Current;
                if (newObject != null)
                    trgArray.Add(newObject.ToString());
            }
        }


        /// <summary>
        /// Reference identity through == on object; a boxed value type never matches a separately
        /// boxed argument.
        /// </summary>
        public static int IndexOfObject(this IList list, object anObj)
        {
            for (Int32 i = 0; i < list.Count; i++)
            {
                if (list[i] == anObj)
                    return i;
            }
            return -1;
        }

        public static bool ContainsObject(this IList list, object anObj)
        {
            if (list.IndexOfObject(anObj) != -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Removes only the first element identical to anObj.
        /// </summary>
        public static void RemoveObject(this IList list, object anObj)
        {
            for (Int32 i = 0; i < list.Count; i++)
            {
                if (list[i] == anObj)
                {
                    list.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Same numbering scheme as NameableObjectArray.GetUniqueName, usable on any IList; only
        /// INameable elements contribute names.
        /// </summary>
        public static string GetUniqueName(this IList list, string aPrefix)
        {
            Hashtable nameHash = list.CreateNameHash();
            return list.GetUniqueName(aPrefix, nameHash);
        }

        public static string GetUniqueName(this IList list, string aPrefix, Hashtable nameHash)
        {
            if (nameHash[aPrefix] == null)
                return aPrefix;
            int counter = 1;
            while (true)
            {
                string tryName = aPrefix + "_" + counter.ToString(CultureInfo.InvariantCulture);
                if (nameHash[tryName] == null)
                    return tryName;
                counter++;
            }
        }

        public static Hashtable CreateNameHash(this IList list)
        {
            Hashtable nameHash = new Hashtable();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] is INameable)
                    nameHash[((INameable)list[i]).Name] = list[i];
            }
            return nameHash;
        }

        /// <summary>
        /// Joins without a prefix. A one-argument call binds here rather than to the
        /// optional-prefix overload, because C# prefers the candidate that needs no default
        /// arguments. An empty array gives an empty string.
        /// </summary>
        public static string ToCommaString(this string[] array)
        {
            string final = "";
            for (int i = 0; i < array.Length; i++)
            {
                final += array[i];
                if (i < array.Length - 1)
                {
                    final += ",";
                }
            }
            return final;
        }

        /// <summary>
        /// The prefix goes before every element: {"a","b"} with prefix "t." gives "t.a,t.b".
        /// </summary>
        public static string ToCommaString(this string[] array, string prefix = "")
        {
            string final = "";
            for (int i = 0; i < array.Length; i++)
            {
                final = final + prefix + array[i];
                if (i < array.Length - 1)
                {
                    final += ",";
                }
            }
            return final;
        }

        /// <summary>
        /// Like ToCommaString but with a custom separator, written only between elements:
        /// {"a","b","c"} with "; " gives "a; b; c".
        /// </summary>
        public static string ToDelimeterString(this string[] array, string del, string prefix = "")
        {
            string final = "";
            for (int i = 0; i < array.Length; i++)
            {
                final = final + prefix + array[i];
                if (i < array.Length - 1)
                {
                    final += del;
                }
            }
            return final;
        }

        /// <summary>
        /// Same joining as the string-array overload with a prefix, over a List&lt;string&gt;.
        /// </summary>
        public static string ToCommaString(this List<string> array, string prefix = "")
        {
            string final = "";
            for (int i = 0; i < array.Count; i++)
            {
                final = final + prefix + array[i];
                if (i < array.Count - 1)
                {
                    final += ",";
                }
            }
            return final;
        }

        /// <summary>
        /// Same as the string-array ToDelimeterString, over a List&lt;string&gt;.
        /// </summary>
        public static string ToDelimeterString(this List<string> array, string del, string prefix = "")
        {
            string final = "";
            for (int i = 0; i < array.Count; i++)
            {
                final = final + prefix + array[i];
                if (i < array.Count - 1)
                {
                    final += del;
                }
            }
            return final;
        }

        /// <summary>
        /// A missing, empty or whitespace-only entry gives an empty AlfaStrArray. Otherwise the
        /// stored text, which joins a key's multiple values with commas, is passed to Set with a
        /// comma separator.
        /// </summary>
        public static AlfaStrArray GetStrArray(this NameValueCollection array, string aName)
        {
            var final = new AlfaStrArray();
            var str = array.Get(aName);
            if (!string.IsNullOrWhiteSpace(str))
            {
                final.Set(str, ',');
            }
            return final;
        }

        /// <summary>
        /// Missing or whitespace-only values become "", so callers never receive null.
        /// </summary>
        public static string GetString(this NameValueCollection array, string aName)
        {
            var final = array.Get(aName);
            if (!string.IsNullOrWhiteSpace(final))
            {
                return final;
            }
            return "";
        }

        public static bool GetBool(this NameValueCollection array, string aName, bool bDefaultValue = false)
        {
            // bool.TryParse accepts only "true" or "false", ignoring case; anything else,
            // including a missing key, gives bDefaultValue.
            if (bool.TryParse(array.Get(aName), out var bFinal))
            {
                return bFinal;
            }
            return bDefaultValue;
        }

        public static int GetInt(this NameValueCollection array, string aName, int iDefaultValue)
        {
            // Int32.TryParse uses the current culture with integer style, so "12" parses, but
            // "12.0" or a value outside Int32's range falls back to iDefaultValue.
            if (Int32.TryParse(array.Get(aName), out var iFinal))
            {
                return iFinal;
            }
            return iDefaultValue;
        }
        
        public static void Add(this Dictionary<string, string> dict, Dictionary<string, string> srcDict)
        {
            if (srcDict != null)
            {
                // Each source pair overwrites any entry with the same key. ToList takes a snapshot
                // first, so the loop does not enumerate a dictionary that is being changed when
                // both arguments are the same instance.
                srcDict.ToList().ForEach(srcItem =>
                {
                    if (dict.ContainsKey(srcItem.Key)) dict.Remove(srcItem.Key);
                    dict.Add(srcItem.Key, srcItem.Value);
                });
            }
        }

        public static Dictionary<string, string> ToDictionary(this NameValueCollection nameValueCollection)
        {
            var dict = new Dictionary<string, string>();

            // NameValueCollection's indexer returns all of a key's values joined with commas, so
            // each key becomes one dictionary entry; a null key makes Dictionary.Add throw
            // ArgumentNullException.
            foreach (var key in nameValueCollection.AllKeys)
            {
                var value = nameValueCollection[key];
                dict.Add(key, value);
            }

            return dict;
        }

        /// <summary>
        /// Orders items so that each comes after the items it depends on, where isDependency(a, b)
        /// being true means a depends on b.
        /// </summary>
        public static List<T> TopologicalSort<T>(this List<T> anArray, Func<T, T, bool> isDependency)
        {
            return TopologicalSorter.Sort(anArray, isDependency);
        }

        class TopologicalSorter
        {
            public static List<T> Sort<T>(List<T> source, Func<T, T, bool> isDependency)
            {
                // Works on a linked-list copy, so the caller's list is untouched. Each pass
                // removes the first remaining item that has no dependency among the remaining
                // items. For [A, B] with A depending on B, B is taken first and the result is [B,
                // A]. The work grows roughly with the cube of the item count.
                LinkedList<T> list = new LinkedList<T>(source);
                List<T> result = new List<T>();

                while (list.Any())
                {
                    var indepdendentObj = GetIndependentObject(list, isDependency);

                    // LinkedList.Remove drops the first node equal to the item, so duplicates are
                    // taken one at a time.
                    list.Remove(indepdendentObj);
                    result.Add(indepdendentObj);
                }

                return result;
            }

            static T GetIndependentObject<T>(IEnumerable<T> list, Func<T, T, bool> isDependency)
            {
                // First throws InvalidOperationException when every remaining item has a
                // dependency, which happens with a cycle or with an item for which isDependency(x,
                // x) is true. Ties keep source order.
                return list.First(i => !GetDependencies(i, list, isDependency).Any());
            }

            static IEnumerable<T> GetDependencies<T>(T obj, IEnumerable<T> list, Func<T, T, bool> isDependency)
            {
                return list.Where(i => isDependency(obj, i));
            }
        }
    }
}
