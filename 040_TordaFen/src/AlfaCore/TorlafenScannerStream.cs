/*
 * Feeds a scanner one character at a time from a string or a stream. It keeps a small window of
 * characters so that recently read ones can be pushed back with Unget. Setup loads the source and
 * fills the window, and GetNextChar advances through it. When the window is used up, its upper
 * half slides down and the next characters are read in behind it.
 */
using System;
using System.Text;
using System.IO;
using QuanoLix;
using System.Data.Common;

namespace AlfaCore
{
	public class AlfaScannerStream
	{
	    int bufSize = 4;
		int bufPos = 0;
		int chSize = 1;

	    int length = 0;
	    int position = 0;
	    
		char[]	buffer = null;
		Stream	stream = null;
		StreamReader reader = null;
		
		Encoding encoding = Encoding.Default;
		
		public AlfaScannerStream()
		{
		}

	    /// <summary>
	    /// Half the window size. It must be set before Setup, which allocates the buffer, and
	    /// values under 2 still give a window of 4.
	    /// </summary>
	    public int UngetDepth {
	        get { return bufSize / 2; }
	        set { bufSize = Math.Max(4, value * 2); }
	    }
	    
		public int Position {
			get {return position; }
		}
		
		public bool EOF {
			get {return position == length; }
		}

		public int Length {
			get {return length; }
		}
		
		/// <summary>
		/// Encodes the string as UTF-16, two bytes per character, so ReadToEnd can turn a character
		/// position into a byte offset.
		/// </summary>
		public virtual void Setup(string aString)
		{
			Close();
			this.buffer = new char[bufSize];
			buffer.Initialize();
			
			encoding = Encoding.Unicode;
			chSize = 2;
			this.stream = new MemoryStream(aString.Length * chSize);
			length = aString.Length;
			
			new BinaryWriter(this.stream, this.encoding).Write(aString.ToCharArray());
			stream.Seek(0, SeekOrigin.Begin);
			reader = new StreamReader(this.stream, this.encoding);
			reader.Read(buffer, bufPos, Math.Min(bufSize, length - position));
		}
		
		public virtual void Setup(Stream aStream, Encoding anEncoding)
		{
			Close();
			this.buffer = new char[bufSize];
			buffer.Initialize();
			
			this.encoding = anEncoding;
			chSize = 1;
			if (encoding == Encoding.Unicode)
			{
				chSize = 2;
			}
			this.stream = aStream;
			stream.Seek(0, SeekOrigin.Begin);
			// The length in characters is found by decoding the whole stream once, then the stream
			// is rewound for the working reader; the stream must support seeking.
			length = new StreamReader(stream, encoding).ReadToEnd().Length;
			stream.Seek(0, SeekOrigin.Begin);
			reader = new StreamReader(stream, encoding);
			reader.Read(buffer, bufPos, Math.Min(bufSize, length - position));
		}
		
		public void Close()
		{
			// State is reset only when a reader exists. Closing the reader also closes the stream
			// it wraps, including one passed to Setup.
			if (reader != null)
			{
				reader.DiscardBufferedData();
				reader.Close();
				reader = null;
				stream = null;
				length = 0;
				position = 0;
				bufPos = 0;
				chSize= 1;
				buffer = null;
			}
		}
		
		public char GetNextChar()
		{
			if (EOF)
			{
			    throw new EndOfStreamException(Tr.Translate("End of scanner stream."));
			}

			if (bufPos == bufSize)
				ReadUp();

			bufPos++;
			position++;
			
			return (buffer[bufPos - 1]);
		}
		
		/// <summary>
		/// With a window of 4, after four reads bufPos is 4. Characters 2 and 3 move to slots 0 and
		/// 1, the upper half is cleared and refilled with up to two more characters, and bufPos
		/// becomes 2. Those two moved characters are what Unget can still step back over.
		/// </summary>
		protected void ReadUp()
		{
			if (bufPos < bufSize - 1)
			return;
			
			int n = 0;
	        for (int i = bufSize / 2; i < bufSize; i++)
	        {
	            buffer[n] = buffer[i];
	            n++;
	            buffer[i] = (char)0;
			}
	        reader.Read(buffer, bufSize / 2, Math.Min(bufSize / 2, length - position));
			bufPos = bufSize / 2;
		}

		public void Unget()
		{
		    if (position == 0)
		        throw new EndOfStreamException(Tr.Translate("Search executed prior to starting the scanner stream."));

		    position--;
		    bufPos--;
		}
		
		/// <summary>
		/// Only the stream position is checked; the window keeps at most UngetDepth characters from
		/// before the last refill.
		/// </summary>
		public void Unget(int aCount)
		{
		    if (position < aCount)
		        throw new EndOfStreamException(Tr.Translate("Search executed prior to starting the scanner stream."));

		    position = position - aCount;
		    bufPos = bufPos - aCount;
		}
		
		/// <summary>
		/// Seeks the stream to position times character size and discards the reader's buffer, then
		/// returns everything from the current scan position on. For example, position 5 in a
		/// UTF-16 source starts at byte 10.
		/// </summary>
		public string ReadToEnd()
		{
			stream.Position = position * chSize;
			reader.DiscardBufferedData();
			return reader.ReadToEnd();
		}
	}
}
