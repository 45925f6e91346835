using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>The profiles a user may run.</summary>
	public class AlfaUserProfileInfoArray : List<AlfaUserProfileInfo>
	{
		public AlfaUserProfileInfoArray()
		{
		}

		/// <summary>Deep copy of aSource.</summary>
		public AlfaUserProfileInfoArray(AlfaUserProfileInfoArray aSource)
		{
			foreach (AlfaUserProfileInfo pi in aSource)
				Add(new AlfaUserProfileInfo(pi));
		}

		/// <summary>The profile with the given name, or null.</summary>
		public AlfaUserProfileInfo Find(string aName)
		{
			return Find(pi => pi.Name == aName);
		}

		/// <summary>The names of the profiles, in list order.</summary>
		public AlfaStrArray GetNames()
		{
			AlfaStrArray names = new AlfaStrArray();
			foreach (AlfaUserProfileInfo pi in this)
				names.Add(pi.Name);
			return names;
		}

		/// <summary>Layout: an Int32 count, then per profile name, description, reference, admin, expand and applicable type.</summary>
		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			aBuffer.Put(Count);
			foreach (AlfaUserProfileInfo pi in this)
			{
				aBuffer.Put(pi.Name ?? "");
				aBuffer.Put(pi.Description ?? "");
				aBuffer.Put(pi.Reference == null ? "" : pi.Reference.ToString());
				aBuffer.Put(pi.IsAdmin);
				aBuffer.Put(pi.IsExpand);
				aBuffer.Put((int)pi.ApplicableType);
			}
		}

		/// <summary>Replaces the contents with the list written by <see cref="PutIntoBuffer"/>.</summary>
		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			Clear();
			int count = aBuffer.GetInt();
			for (int i = 0; i < count; i++)
			{
				AlfaUserProfileInfo pi = new AlfaUserProfileInfo();
				pi.Name = aBuffer.GetString();
				pi.Description = aBuffer.GetString();
				string sRef = aBuffer.GetString();
				pi.Reference = string.IsNullOrEmpty(sRef) ? new AlfaReference() : new AlfaReference(sRef);
				pi.IsAdmin = aBuffer.GetBoolean();
				pi.IsExpand = aBuffer.GetBoolean();
				pi.ApplicableType = (AlfaUserProfile.ApplicableTypes)aBuffer.GetInt();
				Add(pi);
			}
		}

		/// <summary>Whether the user may run the profile named aName.</summary>
		public bool Contains(string aName)
		{
			return Find(aName) != null;
		}

		/// <summary>The profile with the given reference, or null.</summary>
		public AlfaUserProfileInfo Find(AlfaReference aRef)
		{
			return Find(pi => pi.Reference == aRef);
		}

		/// <summary>Whether the user may run the profile with the given reference.</summary>
		public bool Contains(AlfaReference aRef)
		{
			return Find(aRef) != null;
		}
	}
}
