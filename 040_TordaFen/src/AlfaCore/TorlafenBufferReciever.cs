/*
 * Reassembles a payload identified by a guid, appending each received chunk to a buffer sized to
 * the announced total.
 */
using QuanoLix;

namespace AlfaCore
{
	public class AlfaBufferReciever : AlfaBufferObject
	{
		int totalSize = 0;

		public AlfaBufferReciever(string aGuid, int aTotalSize, int aMaxBufferSize) : base(aMaxBufferSize)
		{
			guid = aGuid;
			totalSize = aTotalSize;
			buffer = new AlfaBuffer(aTotalSize);
		}

		public void SetNextChunk(byte[] bytes)
		{
			buffer.Put(bytes);
		}

		public bool IsRecieveComplete
		{
			get
			{
				// Any offset at or beyond totalSize counts as complete.
				if (buffer.Offset < totalSize)
				{
					return false;
				}

				return true;
			}	
		}
	}
}
