using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Summary description for AlfaClassRightsArray.
	/// </summary>
	public class AlfaClassRightsArray : AlfaObjectArray
	{
		public new AlfaClassRights this[int index] 
		{
			get { return (AlfaClassRights)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Returns the first entry whose guid matches exactly, or null.
		/// </summary>
		public AlfaClassRights Find(string aClassGuid)
		{
			for(int i=0;i<Count;i++)
			{
				AlfaClassRights aRights = this[i];
				if(aRights.ClassGuid == aClassGuid)
				{
					return aRights;
				}
			}
			return null;
		}

        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            int iCount = Count;
            aBuffer.Put(iCount);
            for (int i = 0; i < iCount; i++)
                this[i].PutIntoBuffer(aBuffer);
		}

		/// <summary>
		/// Clears first, so the buffer contents replace the array.
		/// </summary>
		public virtual void GetFromBuffer(AlfaBuffer aBuffer)
		{
			this.Clear();
			int iCount = aBuffer.GetInt();
			this.Reallocate(iCount);
			for (int i = 0; i < iCount; i++)
			{
				AlfaClassRights aClassRights = new AlfaClassRights();
				aClassRights.GetFromBuffer(aBuffer);
				this.Add(aClassRights);
			}
		}

        /// <summary>
		/// This function rescans the class rights and obtains an up-to-date
		/// name of all classes.
		/// </summary>
		/// <param name="aMS">The Model Source to search for classes.</param>
		/// <returns>False if any class was not found.</returns>
        public bool Rescan(AlfaModelSource aMS)
		{
			// Every entry is rescanned even after a failure, so every name is refreshed.
			bool bReturn = true;
			foreach(AlfaClassRights aRights in this) 
			{
				if(!aRights.Rescan(aMS)) 
				{
					bReturn = false;
				} 
			} 
			return bReturn;
		}
		       
		/// <summary>
		/// Sorts this array by class name.
		/// </summary>
		public void SortByName()
		{
			// ClassName is only current after Rescan; unmatched classes have empty names.
			AlfaClassRightsComparer aCompr = new AlfaClassRightsComparer();
			this.Sort(aCompr);
		}
	}
}
