using QuanoLix;

namespace TordaFen
{
	public class TorlafenUserArray : TorlafenObjectArray
	{
		/// <summary>
		/// The cast fails if a non-user object was stored through the base array.
		/// </summary>
		public TorlafenUser this[int index] { get => (TorlafenUser)base[index]; set => base[index] = value; }
		public TorlafenUser Find(TorlafenReference aRef) { int index = IndexOf(aRef); if (index > -1) return this[index]; return null; }
		public TorlafenUser Find(int anId) { int index = IndexOf(anId); if (index > -1) return this[index]; return null; }
		public TorlafenUser Find(string aName) { int index = IndexOf(aName); if (index > -1) return this[index]; return null; }

		public void PutIntoBuffer(TorlafenBuffer aBuffer)
		{
			int numObjects = Count;
			// The count goes first so GetFromBuffer knows how many user records follow.
			aBuffer.Put(numObjects);
			for (int i = 0; i < numObjects; i++)
			{
				this[i].PutIntoBuffer(aBuffer);
			}
		}
		/// <summary>
		/// Reading discards the current entries first, then expects an int count followed by that
		/// many user records, the same layout PutIntoBuffer writes.
		/// </summary>
		public virtual void GetFromBuffer(TorlafenBuffer aBuffer)
		{
			Clear();
			int numObjects = aBuffer.GetInt();
			for (int i = 0; i < numObjects; i++)
			{
				TorlafenUser anObject = new TorlafenUser();
				anObject.GetFromBuffer(aBuffer);
				Add(anObject);
			}
		}
		public TorlafenRefArray GetReferences()
		{
			TorlafenRefArray references = new TorlafenRefArray();
			for (int i = 0; i < Count; i++)
			{
				references.Add(this[i].Reference);
			}
			return references;
		}
	}
}
