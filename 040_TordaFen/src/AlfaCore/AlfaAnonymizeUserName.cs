using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The user name cache of an anonymization run. A person's user name and technical name are
	/// replaced by the person's reference string, as the database update does; persons flagged
	/// ExcludedFromAnonymization keep their names, and with a list of person references only the
	/// listed persons are anonymized. Other user texts (users that are no persons) get the random
	/// replacement loaded by AddRandomUsers. Names are compared without case; a name with no
	/// replacement is returned unchanged.
	/// </summary>
	public class AlfaAnonymizeUserName
	{
		private readonly Dictionary<string, string> userNameAndRef = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string> techNameAndRef = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string> randomUsers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> excludedRefs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Reads REFSTR, USER_NAME, TECH_NAME and EXCLUDEDFROMANONYMIZATION of every person.
		/// </summary>
		public AlfaAnonymizeUserName(AlfaModelSource ms, AlfaRefArray personRefs)
		{
			HashSet<string> selected = null;
			if (personRefs != null && personRefs.Count > 0)
			{
				selected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i < personRefs.Count; i++)
					selected.Add(personRefs[i].ToString());
			}

			AlfaDataSet ds = ms.GetDataSetSql(new AlfaNativeSql("SELECT REFSTR, USER_NAME, TECH_NAME, EXCLUDEDFROMANONYMIZATION FROM PERSON"));
			for (int i = 0; ds != null && i < ds.Count; i++)
			{
				string refStr = ds.GetString(i, "REFSTR");
				if (string.IsNullOrEmpty(refStr))
					continue;
				if (IsTrue(ds.GetValue(i, "EXCLUDEDFROMANONYMIZATION")))
				{
					excludedRefs.Add(refStr);
					continue;
				}
				if (selected != null && !selected.Contains(refStr))
					continue;
				string userName = ds.GetString(i, "USER_NAME");
				if (!string.IsNullOrEmpty(userName) && !userNameAndRef.ContainsKey(userName))
					userNameAndRef.Add(userName, refStr);
				string techName = ds.GetString(i, "TECH_NAME");
				if (!string.IsNullOrEmpty(techName) && !techNameAndRef.ContainsKey(techName))
					techNameAndRef.Add(techName, refStr);
			}
		}

		/// <summary>
		/// The user names of the persons to anonymize, each with the reference string of its
		/// person.
		/// </summary>
		public Dictionary<string, string> UserNameAndRef
		{
			get { return userNameAndRef; }
		}

		/// <summary>
		/// True when the person personRef is flagged ExcludedFromAnonymization.
		/// </summary>
		public bool IsUserRefExcluded(string personRef)
		{
			return !string.IsNullOrEmpty(personRef) && excludedRefs.Contains(personRef);
		}

		/// <summary>
		/// Adds the random replacements of user texts that are no persons: the rows of ds, with
		/// the user text in USER_TEXT and its replacement in RANDOM. A text already known keeps
		/// its first replacement.
		/// </summary>
		public void AddRandomUsers(AlfaDataSet ds)
		{
			for (int i = 0; ds != null && i < ds.Count; i++)
			{
				string userText = ds.GetString(i, "USER_TEXT");
				string random = ds.GetString(i, "RANDOM");
				if (string.IsNullOrEmpty(userText) || string.IsNullOrEmpty(random) || randomUsers.ContainsKey(userText))
					continue;
				randomUsers.Add(userText, random);
			}
		}

		public string GetAnonymizedUserName(string userName)
		{
			return GetAnonymized(userName, userNameAndRef);
		}

		public string GetAnonymizedTechName(string techName)
		{
			return GetAnonymized(techName, techNameAndRef);
		}

		private string GetAnonymized(string name, Dictionary<string, string> personNames)
		{
			if (string.IsNullOrEmpty(name))
				return name;
			string ret;
			if (personNames.TryGetValue(name, out ret))
				return ret;
			if (randomUsers.TryGetValue(name, out ret))
				return ret;
			return name;
		}

		private static bool IsTrue(AlfaValue aVal)
		{
			if (aVal == null || !aVal.Defined())
				return false;
			string s = aVal.ToString().Trim();
			return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
		}
	}
}
