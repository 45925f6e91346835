using System;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Shared state for chunked transfer: a buffer, an identifier for the transfer and the largest
	/// chunk size allowed per send.
	/// </summary>
	public abstract class AlfaBufferObject
	{
		protected int maxBuffSize = 0;
		protected AlfaBuffer buffer = null;
		protected DateTime creationTime = DateTime.Now;
		protected string guid = "";

		public AlfaBufferObject(int aMaxBuffSize)
		{
			maxBuffSize = aMaxBuffSize;
		}
		public DateTime CreationTime
		{
			get { return creationTime; }
		}
		public string Guid
		{
			get { return guid; }
		}
		public int Size
		{
			get { return buffer.Size; }
		}
		public AlfaBuffer Buffer
		{
			get { return buffer; }
			set { buffer = value; }
		}
		public byte[] GetBuffer()
		{
			// Only works when the TorlafenBuffer can be cast to MemoryStream; the returned array
			// may be longer than Size.
			return((MemoryStream)buffer).GetBuffer();
		}

	}
}
