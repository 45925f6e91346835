/*
 * Holds one named byte blob and reads or writes it in a buffer as name, int length, then that many
 * bytes.
 */
namespace BellaTra
{
	using QuanoLix;

	public class NameBytesItem
	{
		byte[] bytes = null;
		string name = "";

		public NameBytesItem()
		{
		}

		public NameBytesItem(string aName, byte[] aBytes)
		{
			name = aName;
			bytes = aBytes;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public byte[] Bytes
		{
			get { return bytes; }
			set { bytes = value; }
		}

		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			name = aBuffer.GetString();
			int aLength = aBuffer.GetInt();
			// Null and empty arrays are both written as length 0, so both read back as null.
			bytes = null;
			if (aLength != 0)
			{
				bytes = aBuffer.GetBytes(aLength);
			}
		}

		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			aBuffer.Put(name);
			int aLength= 0;
			if (bytes != null)
			{
				aLength= bytes.Length;
			}
			aBuffer.Put(aLength);
			if (aLength != 0)
			{
				aBuffer.Put(bytes, aLength);
			}
		}
	}
}
