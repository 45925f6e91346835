using System.Collections;

namespace AlfaCore
{
	/// <summary>The user profiles of the model; sorted by name.</summary>
	public class AlfaUserProfileArray : ArrayList
	{
		/// <summary>The cast throws if something other than an AlfaUserProfile was stored through the base members.</summary>
		public new AlfaUserProfile this[int index]
		{
			get { return (AlfaUserProfile)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>The profile with the given name, or null.</summary>
		public AlfaUserProfile Find(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name == aName)
					return this[i];
			}
			return null;
		}

		/// <summary>The profile with the given reference, or null.</summary>
		public AlfaUserProfile Find(QuanoLix.AlfaReference aRef)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Reference == aRef)
					return this[i];
			}
			return null;
		}

		/// <summary>Removes the given profile object (by identity); returns whether it was there.</summary>
		public bool RemoveObject(AlfaUserProfile aProfile)
		{
			for (int i = 0; i < Count; i++)
			{
				if (ReferenceEquals(base[i], aProfile))
				{
					RemoveAt(i);
					return true;
				}
			}
			return false;
		}
	}
}
