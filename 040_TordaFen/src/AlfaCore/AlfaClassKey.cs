using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A key of a meta-model class: a named list of properties whose values together identify an
	/// instance (Unique) or are indexed together. Properties holds the list as one comma separated
	/// string; Content gives it split into names.
	/// </summary>
	public class AlfaClassKey
	{
		private string name = "";
		private string techName = "";
		private string properties = "";
		private bool unique;
		private bool allowNulls;
		private AlfaAccessibility accessibility = AlfaAccessibility.Public;
		private Visibility visibility = Visibility.Visible;
		private bool isCaseIns;
		private bool isActivated;
		private string sysComments = "";

		public AlfaClassKey()
		{
		}

		/// <summary>A new key of that name, without properties.</summary>
		public AlfaClassKey(string aName)
		{
			Name = aName;
		}

		/// <summary>A copy of another key.</summary>
		public AlfaClassKey(AlfaClassKey aKey)
		{
			Set(aKey);
		}

		/// <summary>Takes all settings of another key.</summary>
		public void Set(AlfaClassKey aKey)
		{
			name = aKey.name;
			techName = aKey.techName;
			properties = aKey.properties;
			unique = aKey.unique;
			allowNulls = aKey.allowNulls;
			accessibility = aKey.accessibility;
			visibility = aKey.visibility;
			isCaseIns = aKey.isCaseIns;
			isActivated = aKey.isActivated;
			sysComments = aKey.sysComments;
			Descending = aKey.Descending;
			TechInfo = new IxviDexInfo(aKey.TechInfo);
		}

		/// <summary>The key's technical info (e.g. the system tag of the survey that created it).</summary>
		public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo();

		public bool IsPublic
		{
			get { return accessibility == AlfaAccessibility.Public; }
		}

		public bool IsProtected
		{
			get { return accessibility == AlfaAccessibility.Protected; }
		}

		public bool IsPrivate
		{
			get { return accessibility == AlfaAccessibility.Private; }
		}

		/// <summary>True when both keys index the same properties in the same order (case ignored).</summary>
		public static bool KeysPropertiesAreEqual(AlfaClassKey aKey1, AlfaClassKey aKey2)
		{
			AlfaStrArray content1 = aKey1.Content;
			AlfaStrArray content2 = aKey2.Content;
			if (content1.Count != content2.Count)
				return false;
			for (int i = 0; i < content1.Count; i++)
			{
				if (!string.Equals(content1[i].Trim(), content2[i].Trim(), StringComparison.OrdinalIgnoreCase))
					return false;
			}
			return true;
		}

		/// <summary>
		/// True when both keys give the same index in the database: the same columns in the same
		/// order (case ignored), both unique or not, and the same sort direction.
		/// </summary>
		public static bool KeysAreEqualInDatabase(AlfaClassKey aKey1, AlfaClassKey aKey2)
		{
			return aKey1.Unique == aKey2.Unique && aKey1.Descending == aKey2.Descending && KeysPropertiesAreEqual(aKey1, aKey2);
		}

		public string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}

		/// <summary>
		/// The key's property names as one comma separated string, e.g. "NAME,VERSION".
		/// </summary>
		public string Properties
		{
			get { return properties; }
			set { properties = value ?? ""; }
		}

		/// <summary>
		/// The key's property names, split from Properties at the commas, in key order. Empty when
		/// the key has no properties.
		/// </summary>
		public AlfaStrArray Content
		{
			get
			{
				if (properties.Trim() == "")
				{
					return new AlfaStrArray();
				}
				return new AlfaStrArray(properties, ',');
			}
		}

		public bool Unique
		{
			get { return unique; }
			set { unique = value; }
		}

		/// <summary>
		/// Whether the key's properties may stay undefined.
		/// </summary>
		public bool AllowNulls
		{
			get { return allowNulls; }
			set { allowNulls = value; }
		}

		public AlfaAccessibility Accessibility
		{
			get { return accessibility; }
			set { accessibility = value; }
		}

		public Visibility Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		/// <summary>
		/// The name of the key's index in the database.
		/// </summary>
		public string TechName
		{
			get { return techName; }
			set { techName = value ?? ""; }
		}

		/// <summary>
		/// Whether the key's values are compared case-insensitively when duplicates are searched.
		/// </summary>
		public bool IsCaseIns
		{
			get { return isCaseIns; }
			set { isCaseIns = value; }
		}

		/// <summary>
		/// Whether the key's index was created in the database; false until creation succeeds.
		/// </summary>
		public bool IsActivated
		{
			get { return isActivated; }
			set { isActivated = value; }
		}

		/// <summary>
		/// Messages of the system about the key, e.g. why its index could not be created.
		/// </summary>
		public string SysComments
		{
			get { return sysComments; }
			set { sysComments = value ?? ""; }
		}

		/// <summary>
		/// Whether the key's index sorts descending; the drivers write DESC (else ASC) after every
		/// column of the index.
		/// </summary>
		public bool Descending { get; set; }

		/// <summary>
		/// Whether the property can be a column of a key's index: a single value whose column the
		/// drivers create with an indexable type (numbers, dates, booleans, references, strings and
		/// short texts). Arrays, money and short-date texts, memos and binary values are stored as
		/// long text or blob columns, which an index cannot take.
		/// </summary>
		public static bool IsKeyPropertyValid(AlfaProperty aProperty)
		{
			if (aProperty == null)
				return false;
			switch (aProperty.Type)
			{
				case AlfaValueType.Boolean:
				case AlfaValueType.Date:
				case AlfaValueType.DateTime:
				case AlfaValueType.Time:
				case AlfaValueType.Integer:
				case AlfaValueType.Real:
				case AlfaValueType.Reference:
				case AlfaValueType.String:
				case AlfaValueType.Text:
					return true;
				default:
					return false;
			}
		}

		public override string ToString()
		{
			return name;
		}
	}
}
