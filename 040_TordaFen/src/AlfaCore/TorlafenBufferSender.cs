/*
 * Hands a byte array, stream or given buffer out under a new guid in chunks of at most maxBuffSize
 * bytes, returning null once offset equals size.
 */
using System;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaBufferSender : AlfaBufferObject
	{
		public AlfaBufferSender(AlfaBuffer aBuffer, int aMaxBufferSize) : base(aMaxBufferSize)
		{
			guid = AlfaGuid.New();
			buffer = aBuffer;
		}
		public AlfaBufferSender(byte[] bytes, int aMaxBufferSize) : base (aMaxBufferSize)
		{
			guid = AlfaGuid.New();
			buffer = new AlfaBuffer(bytes);
			buffer.Reset();
		}
		public AlfaBufferSender(Stream aStream, int aMaxBufferSize) : base(aMaxBufferSize)
		{
			guid = AlfaGuid.New();
			buffer = new AlfaBuffer(aStream);
			buffer.Reset();
		}


		public bool IsSendComplete()
		{
			if (buffer.Size == buffer.Offset)
			{
				return true;
			}

			return false;
		}

		public byte[] GetNextChunk()
		{
			if (IsSendComplete())
			{
				return null;
			}

			int numOfBytesLeftToSend = buffer.Size - buffer.Offset;	

			// Catches an offset past the size, which the equality check misses.
			if (numOfBytesLeftToSend <= 0)
			{
				return null;
			}

			// With maxBuffSize 4 and 10 bytes left, this chunk is 4 bytes.
			numOfBytesLeftToSend = Math.Min(maxBuffSize, numOfBytesLeftToSend);

			return buffer.GetBytes(numOfBytesLeftToSend);
		}
	}
}
