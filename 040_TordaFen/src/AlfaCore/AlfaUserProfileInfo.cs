using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Short description of a user profile a user may run: name, reference and kind, without its menu.
	/// </summary>
	public class AlfaUserProfileInfo : System.IComparable<AlfaUserProfileInfo>
	{
		public AlfaUserProfileInfo()
		{
		}

		public AlfaUserProfileInfo(AlfaUserProfileInfo aSource)
		{
			Name = aSource.Name;
			Description = aSource.Description;
			Reference = new AlfaReference(aSource.Reference);
			IsAdmin = aSource.IsAdmin;
			IsExpand = aSource.IsExpand;
			ApplicableType = aSource.ApplicableType;
		}

		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public AlfaReference Reference { get; set; } = new AlfaReference();
		public bool IsAdmin { get; set; }
		public bool IsExpand { get; set; }
		public AlfaUserProfile.ApplicableTypes ApplicableType { get; set; } = AlfaUserProfile.ApplicableTypes.All;

		/// <summary>The profile's name, the text a list of profile names takes from it (e.g. new AlfaStrArray(user.ExecutableProfiles)).</summary>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>Profiles sort by name.</summary>
		public int CompareTo(AlfaUserProfileInfo other)
		{
			return other == null ? 1 : string.Compare(Name, other.Name, System.StringComparison.CurrentCulture);
		}
	}
}
