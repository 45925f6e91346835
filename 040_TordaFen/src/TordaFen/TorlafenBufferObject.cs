using System;
using System.IO;
using QuanoLix;

namespace TordaFen
{
	/// <summary>
	/// Shared state for chunked transfer: a buffer, an identifier for the transfer and the largest
	/// chunk size allowed per send.
	/// </summary>
	public abstract class TorlafenBufferObject
	{
		protected int maxBuffSize = 0;
		protected TorlafenBuffer buffer = null;
		protected DateTime creationTime = DateTime.Now;
		protected string guid = "";

		public TorlafenBufferObject(int aMaxBuffSize)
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
		public TorlafenBuffer Buffer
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
