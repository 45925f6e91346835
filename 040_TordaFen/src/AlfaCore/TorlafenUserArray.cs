/*
 * Keeps AlfaUser objects in a typed list, finds them by reference, id or name, writes them to an
 * AlfaBuffer as a count then each user, and reads them back in that same order.
 */
using QuanoLix;

namespace AlfaCore
{
	public class AlfaUserArray : AlfaObjectArray
	{
		public AlfaUser this[int index] { get => (AlfaUser)base[index]; set => base[index] = value; }
		/// <summary>
		/// Each Find returns null when IndexOf reports -1.
		/// </summary>
		public AlfaUser Find(AlfaReference aRef) { int index = IndexOf(aRef); if (index > -1) return this[index]; return null; }
		public AlfaUser Find(int anId) { int index = IndexOf(anId); if (index > -1) return this[index]; return null; }
		public AlfaUser Find(string aName) { int index = IndexOf(aName); if (index > -1) return this[index]; return null; }

		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			int numObjects = Count;
			aBuffer.Put(numObjects);
			for (int i = 0; i < numObjects; i++)
			{
				this[i].PutIntoBuffer(aBuffer);
			}
		}
		public virtual void GetFromBuffer(AlfaBuffer aBuffer)
		{
			// Clearing first means the array holds only the users read from this buffer.
			Clear();
			int numObjects = aBuffer.GetInt();
			for (int i = 0; i < numObjects; i++)
			{
				AlfaUser anObject = new AlfaUser();
				anObject.GetFromBuffer(aBuffer);
				Add(anObject);
			}
		}
		public AlfaRefArray GetReferences()
		{
			AlfaRefArray references = new AlfaRefArray();
			for (int i = 0; i < Count; i++)
			{
				references.Add(this[i].Reference);
			}
			return references;
		}
	}
}
