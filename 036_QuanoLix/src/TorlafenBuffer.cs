using System;
using System.IO;
using System.Drawing;

namespace QuanoLix
{
    ///<summary>
    ///Represents an Torlafen Generation II formatted in-memory buffer.
    ///</summary>
    public class AlfaBuffer : MemoryStream
    {
        protected const int BUFF_BLOCK_SIZE = 1024;
        ///<summary>
        ///The writer associated with an TorlafenBuffer.
        ///</summary>
        protected BinaryWriter sw = null;
        ///<summary>
        ///The reader associated with an TorlafenBuffer.
        ///</summary>
        protected BinaryReader sr = null;
        private bool disposed;
        ///<summary>
        ///The string encoding used in an TorlafenBuffer.
        ///</summary>
        protected System.Text.Encoding encoding = System.Text.Encoding.UTF8;

        //added to not call Close when method already called
        protected bool bClose = true;
        ///<summary>
        ///The TorlafenBuffer constructor.
        ///BUFF_BLOCK_SIZE is the default size.
        ///</summary>
        public AlfaBuffer() : base(BUFF_BLOCK_SIZE)
        {
        }

        /// <summary>
        /// The encoding only affects chars and strings. Numeric fields are written the same way
        /// whatever encoding is chosen.
        /// </summary>
        public AlfaBuffer(System.Text.Encoding anEncoding) : base(BUFF_BLOCK_SIZE)
        {
            encoding = anEncoding;
        }

        ///<summary>
        ///Overloaded TorlafenBuffer constructor. Instantiates the TorlafenBuffer to the desired size.
        ///</summary>
        public AlfaBuffer(int aSize) : base(aSize)
        {
        }
        public AlfaBuffer(int aSize, System.Text.Encoding anEncoding) : base(aSize)
        {
            encoding = anEncoding;
        }
        ///<summary>
        /// Torlafen Buffer constructor which accepts a byte[].
        ///</summary>
        public AlfaBuffer(byte[] mem) : base(mem.Length)
        {
            this.Put(mem);
            this.Position = 0L;
        }
        /// <summary>
        /// Only the first aSize bytes of mem are copied. If mem is shorter than aSize, Array.Copy
        /// throws.
        /// </summary>
        public AlfaBuffer(byte[] mem, int aSize) : base(aSize)
        {
            this.Put(mem, aSize);
            this.Position = 0L;
        }
        public AlfaBuffer(byte[] mem, System.Text.Encoding anEncoding) : base(mem.Length)
        {
            this.encoding = anEncoding;
            this.Put(mem);
            this.Position = 0L;
        }
        public AlfaBuffer(byte[] mem, int aSize, System.Text.Encoding anEncoding) : base(aSize)
        {
            this.encoding = anEncoding;
            this.Put(mem, aSize);
            this.Position = 0L;
        }

        ///<summary>
        ///Overloaded TorlafenBuffer constructor. The byte[] argument specifies the preallocated memory over which the TorlafenBuffer is instantiated.
        ///The bWritable boolean specifies whether the memory can be written over.
        ///</summary>
        public AlfaBuffer(byte[] mem, bool bWritable) : base(mem, bWritable)
        {
        }

        ///<summary>
        ///Initialises an TorlafenBuffer from a Stream.
        ///An TorlafenBuffer is first created. 
        ///Its length is then set.
        ///The Read() method is used to write the corresponding memory.
        ///</summary>
        public AlfaBuffer(System.IO.Stream aStream) : base((int)aStream.Length)
        {
            // The length is set before filling GetBuffer() directly, so that Size and later reads
            // cover the copied bytes. Reading starts at the stream's current position.
            this.SetLength(aStream.Length);
            byte[] aBuf = this.GetBuffer();
            int iTotal = 0, iRead;
            while (iTotal < (int)aStream.Length && (iRead = aStream.Read(aBuf, iTotal, (int)aStream.Length - iTotal)) > 0)
                iTotal += iRead;
            // The length is then trimmed to the bytes actually read.
            this.SetLength(iTotal);
        }
        protected override void Dispose(bool disposing)
        {
            // The base stream is disposed first. The disposed flag stops a second Dispose(true)
            // from touching the reader and writer again.
            base.Dispose(disposing);

            if (disposing)
            {
                if (disposed)
                {
                    return;
                }
                // Dispose (free) managed resources
                if (this.sw != null)
                {
                    this.sw.Dispose();
                    this.sw = null;
                }

                if (this.sr != null)
                {
                    this.sr.Dispose();
                    this.sr = null;
                }

                this.disposed = true;
            }
        }

        ///<summary>
        ///Closes the TorlafenBuffer.
        ///</summary>
        public override void Close()
        {
            // bClose makes Close run only once. Later calls return at once.
            if (!bClose) return;
            bClose = false;
            base.Close();
            if (this.sw != null)
            {
                this.sw.Close();
                this.sw = null;
            }

            if (this.sr != null)
            {
                this.sr.Close();
                this.sr = null;
            }
        }

        ///<summary>
        ///Decreases the Capacity to the Size.
        ///</summary>
        public void SetCapacityToSize()
        {
            try
            {
                // Capacity cannot drop below Length, so Capacity = Size is the smallest allowed
                // value. Any failure here is only logged and the capacity is left as it was.
                this.Capacity = this.Size;
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
            }
        }

        ///<summary>
        ///Sets the Position of the TorlafenBuffer to zero.
        ///</summary>
        public void Reset()
        {
            this.Position = 0L;
        }

        ///<summary>
        ///Clears the TorlafenBuffer.
        ///</summary>
        public void Clear()
        {
            this.Position = 0L;
            // Length 0 keeps the allocated capacity, so the buffer can be reused without
            // allocating again.
            this.SetLength(0L);
        }

        ///<summary>
        ///Gets the Size of the TorlafenBuffer.
        ///</summary>
        public int Size
        {
            // Lengths above int.MaxValue make Convert.ToInt32 throw OverflowException.
            get { return Convert.ToInt32(this.Length); }
        }

        ///<summary>
        ///TorlafenBuffer's "Offset" functionality.
        ///"Offset" represents the file pointer's position in the TorlafenBuffer.
        ///</summary>
        public int Offset
        {
            // This also throws OverflowException once Position exceeds int.MaxValue.
            get { return Convert.ToInt32(this.Position); }
            set { this.Position = (long)value; }
        }

        ///<summary>
        ///aSize represents the total length of the TorlafenBuffer. The TorlafenBuffer's length is set in accordance with this size.
        ///Position = 0L.
        ///Capacity is then modified to reflect the desired size.
        ///</summary>
        public void Reallocate(int aSize)
        {
            // Length is cleared first because setting Capacity below the current Length throws.
            // Existing content is discarded.
            this.SetLength(0L);
            this.Position = 0L;
            this.Capacity = aSize;
        }

        ///<summary>
        ///Gets the BinaryReader of the TorlafenBuffer, creating it if it is null.
        ///</summary>
        protected BinaryReader GetReader()
        {
            // The reader and writer share this stream and its Position. Reads and writes therefore
            // advance the same cursor. The encoding is fixed when each is first created.
            if (this.sr == null)
            {
                this.sr = new BinaryReader(this, encoding);
            }
            return this.sr;
        }

        ///<summary>
        ///Gets the BinaryWriter of the TorlafenBuffer, creating it if it is null.
        ///</summary>
        protected BinaryWriter GetWriter()
        {
            if (this.sw == null)
            {
                this.sw = new BinaryWriter(this, encoding);
            }
            return this.sw;
        }

        ///<summary>
        ///Returns a char from the TorlafenBuffer.
        ///</summary>
        public char GetChar()
        {
            this.sr = this.GetReader();
            return this.sr.ReadChar();
        }

        ///<summary>
        ///Returns a byte from the TorlafenBuffer.
        ///</summary>
        public byte GetByte()
        {
            this.sr = this.GetReader();
            return this.sr.ReadByte();
        }

        ///<summary>
        ///Returns a bool from the TorlafenBuffer.
        ///</summary>
        public bool GetBoolean()
        {
            this.sr = this.GetReader();
            return this.sr.ReadBoolean();
        }

        ///<summary>
        ///Returns a double from the TorlafenBuffer.
        ///</summary>
        public double GetDouble()
        {
            this.sr = this.GetReader();
            return this.sr.ReadDouble();
        }

        ///<summary>
        ///Returns a short from the TorlafenBuffer.
        ///</summary>
        public short GetShort()
        {
            this.sr = this.GetReader();
            return this.sr.ReadInt16();
        }

        ///<summary>
        ///Returns an int from the TorlafenBuffer.
        ///</summary>
        public int GetInt()
        {
            this.sr = this.GetReader();
            return this.sr.ReadInt32();
        }

        ///<summary>
        ///Returns a long from the TorlafenBuffer.
        ///</summary>
        public long GetLong()
        {
            this.sr = this.GetReader();
            return this.sr.ReadInt64();
        }

        /**
         * Get the string from buffer using char array instead of readString method.
         */
        public string GetStringAsChars()
        {
            this.sr = this.GetReader();
            // This always reads an Int32 character count, whatever the data version. It only
            // matches data written in the pre-526 layout.
            int iCntr = this.GetInt();
            return new string(this.sr.ReadChars(iCntr));
        }

        ///<summary>
        ///Returns a string from the TorlafenBuffer.
        ///</summary>
        public string GetString()
        {
            this.sr = this.GetReader();
            // Version 526 and later store strings with the BinaryWriter length prefix, which is a
            // 7-bit-encoded byte count. Older versions store an Int32 character count followed by
            // the characters in the buffer's encoding. Put(string) uses the same check, so both
            // sides must change together or older records stop loading.
            if (AlfaDBVersion.Version >= 526)
                return sr.ReadString();
            int iCntr = this.GetInt();
            return new string(this.sr.ReadChars(iCntr));
        }

        ///<summary>
        ///Returns a specified number of bytes from the TorlafenBuffer.
        ///</summary>
        public byte[] GetBytes(int aCount)
        {
            this.sr = this.GetReader();
            return this.sr.ReadBytes(aCount);
        }

        ///<summary>
        ///Returns a Rectangle from the TorlafenBuffer.
        ///</summary>
        public Rectangle GetRectangle()
        {
            this.sr = this.GetReader();
            // Arguments are read left to right as X, Y, Width and Height. This matches the write
            // order in Put(Rectangle), so 16 bytes are consumed.
            Rectangle aRect = new Rectangle(this.sr.ReadInt32(), this.sr.ReadInt32(), this.sr.ReadInt32(), this.sr.ReadInt32());
            return aRect;
        }

        ///<summary>
        ///Returns a Font from the TorlafenBuffer.
        ///</summary>
        public Font GetFont()
        {
            this.sr = this.GetReader();
            // C# evaluates arguments left to right, so this reads the family string, then a float
            // size, then an Int32 style. That is the order Put(Font) writes them. The family
            // string follows the version rule in GetString.
            Font font = new Font(this.GetString(), sr.ReadSingle(), (System.Drawing.FontStyle)this.sr.ReadInt32());
            return font;
        }

        ///<summary>
        ///Returns a Point from the TorlafenBuffer.
        ///</summary>
        public Point GetPoint()
        {
            this.sr = this.GetReader();
            // X is read before Y, matching Put(Point), and 8 bytes are consumed.
            Point aPoint = new Point(this.sr.ReadInt32(), sr.ReadInt32());
            return aPoint;
        }

        /// <summary>
        /// These byte values are stored in the data. Renumbering or reordering them changes how
        /// existing records decode.
        /// </summary>
        private enum SerializedColorType : byte
        {
            ARGB = 0,
            Named = 1,
            Known = 2,
            Transparent = 3,
            Empty = 4
        }

        ///<summary>
        ///Returns a Color from the TorlafenBuffer
        ///</summary>
        public Color GetColor()
        {
            this.sr = this.GetReader();
            byte type = sr.ReadByte();
            // Each branch must read exactly the bytes Put(Color) wrote after the tag byte. Any
            // other tag value throws.
            switch ((SerializedColorType)type)
            {
                case SerializedColorType.Empty:
                    return Color.Empty;
                case SerializedColorType.Transparent:
                    return Color.Transparent;
                case SerializedColorType.Known:
                    return Color.FromKnownColor((KnownColor)this.sr.ReadInt32());
                case SerializedColorType.Named:
                    // A Named colour is always written with BinaryWriter.Write(string), so this
                    // read is not affected by the version check in GetString.
                    return Color.FromName(this.sr.ReadString());
                case SerializedColorType.ARGB:
                    return Color.FromArgb(this.sr.ReadInt32());
                default:
                    throw new AlfaAfterEditException("Invalid serialized color type: " + type);
            }
        }

        ///<summary>
        ///Returns the memory of the TorlafenBuffer as a byte[].
        ///</summary>
        public byte[] GetMemory()
        {
            // GetMemory reads every byte from the start, then puts the caller's position back, so
            // a read or write already in progress is not disturbed.
            long lOldPos = this.Position;
            this.Position = 0;
            this.sr = this.GetReader();
            byte[] aData = sr.ReadBytes(this.Size);
            this.Position = lOldPos;
            return aData;
        }

        ///<summary>
        ///Retrieves a number of empty bytes from the TorlafenBuffer.
        ///</summary>
        public void GetEmptyBytes(int iCount)
        {
            // The bytes read are discarded. This only advances Position past padding written by
            // PutEmptyBytes. Near the end, fewer bytes may be skipped.
            GetBytes(iCount);
        }

        ///<summary>
        ///Puts a char within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(char aVal)
        {
            this.sw = GetWriter();
            this.sw.Write(aVal);
            int len = this.Size;
        }

        ///<summary>
        ///Puts a byte within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(byte aVal)
        {
            this.sw = GetWriter();
            this.sw.Write(aVal);
            int len = this.Size;
        }

        ///<summary>
        ///Puts a bool within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(bool aVal)
        {
            this.sw = GetWriter();
            this.sw.Write(aVal);
            int len = this.Size;
        }

        ///<summary>
        ///Puts a double within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(double aVal)
        {
            this.sw = GetWriter();
            this.sw.Write(aVal);
            int len = this.Size;
        }

        ///<summary>
        ///Puts a short within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(short aVal)
        {
            this.sw = GetWriter();
            this.sw.Write(aVal);
            int len = this.Size;
        }

        ///<summary>
        ///Puts an int within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(int aVal)
        {
            this.sw = GetWriter();
            this.sw.Write(aVal);
            int len = this.Size;
        }

        ///<summary>
        ///Puts a long within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(long aVal)
        {
            this.sw = GetWriter();
            this.sw.Write(aVal);
            int len = this.Size;
        }

        ///<summary>
        ///Puts a string within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(string aVal)
        {
            this.sw = GetWriter();
            // This must match the version check in GetString. For 526 and later the prefix is a
            // byte count. For example, "héllo" in UTF-8 gets a prefix of 6, not 5. Older versions
            // write an Int32 holding aVal.Length as a character count. A null aVal throws on both
            // paths.
            if (AlfaDBVersion.Version >= 526)
            {
                this.sw.Write(aVal);
                int len = this.Size;
                return;
            }
            int len1 = aVal.Length;
            this.sw.Write(len1);
            // Chars are written in the buffer's encoding, so the byte length can exceed len1.
            // GetString reads the count as characters for this reason.
            this.sw.Write(aVal.ToCharArray());
            len1 = this.Size;
        }

        ///<summary>
        ///Puts a byte[] within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(byte[] aVal)
        {
            this.sw = GetWriter();
            this.sw.Write(aVal);
            int len = this.Size;
        }
        ///<summary>
        ///Puts the specified number of bytes
        ///from the specified byte array at the current offset
        ///</summary>
        public void Put(byte[] aVal, int buffSize)
        {
            // Only the first buffSize bytes of aVal are written. The copy throws if aVal is
            // shorter than buffSize.
            byte[] temp = new byte[buffSize];
            Array.Copy(aVal, temp, buffSize);

            this.sw = GetWriter();
            this.sw.Write(temp);
            int len = this.Size;
        }


        ///<summary>
        ///Puts a Rectangle within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(Rectangle aRect)
        {
            this.sw = GetWriter();
            this.sw.Write(aRect.X);
            this.sw.Write(aRect.Y);
            this.sw.Write(aRect.Width);
            this.sw.Write(aRect.Height);
        }

        ///<summary>
        ///Puts a Font within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(Font aFont)
        {
            // The family goes through Put(string) so it follows the version-dependent string
            // layout that GetFont reads back with GetString.
            string FAMILY = aFont.FontFamily.Name;
            this.Put(FAMILY);
            this.sw = GetWriter();
            this.sw.Write(aFont.Size);
            this.sw.Write((int)aFont.Style);
        }

        ///<summary>
        ///Puts a Point within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(Point aPoint)
        {
            this.sw = GetWriter();
            this.sw.Write(aPoint.X);
            this.sw.Write(aPoint.Y);
        }

        ///<summary>
        ///Puts a Color within the TorlafenBuffer at the TorlafenBuffer's write position.
        ///</summary>
        public void Put(Color aColor)
        {
            this.sw = GetWriter();
            // The order of these checks decides the stored tag. Empty must come first. Transparent
            // is also a known colour, so it is tested before IsKnownColor to give it tag 3. Known
            // colours also report IsNamedColor, so Known must precede Named.
            if (aColor.IsEmpty)
            {
                sw.Write((byte)SerializedColorType.Empty);
            }
            else if (aColor == Color.Transparent)
            {
                sw.Write((byte)SerializedColorType.Transparent);
            }
            else if (aColor.IsKnownColor)
            {
                sw.Write((byte)SerializedColorType.Known);
                sw.Write((int)aColor.ToKnownColor());
            }
            else if (aColor.IsNamedColor)
            {
                sw.Write((byte)SerializedColorType.Named);
                sw.Write(aColor.Name);
            }
            else
            {
                sw.Write((byte)SerializedColorType.ARGB);
                sw.Write(aColor.ToArgb());
            }
        }

        ///<summary>
        ///Puts a number of empty bytes within the TorlafenBuffer.
        ///</summary>
        public void PutEmptyBytes(int iCount)
        {
            // A new array is zero-filled, so iCount zero bytes are written. A zero count writes
            // nothing, and a negative count throws.
            byte[] EmptyBytes = new byte[iCount];
            Put(EmptyBytes);
        }

        ///<summary>
        ///Puts a byte[] within the TorlafenBuffer, beginning at the chosen offset.
        ///The more bytes (iBytes...represents the length of the byte[]) are written from a specified array, aVal..., beginning at the chosen offset.
        ///</summary>
        public void Put(byte[] aVal, int anOffset, int iBytes)
        {
            this.sw = GetWriter();
            // This writes iBytes bytes taken from aVal starting at anOffset. The offset is into
            // aVal, not into the buffer. The bytes land at the current Position.
            this.sw.Write(aVal, anOffset, iBytes);
            int len = this.Size;
        }
    }
}
