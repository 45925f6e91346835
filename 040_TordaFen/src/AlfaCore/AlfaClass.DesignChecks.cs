using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The limits a class must keep to be stored (properties, table columns), duplicate keys, and
	/// the design flags the meta-model merges read.
	/// </summary>
	public partial class AlfaClass
	{
		/// <summary>
		/// The most properties a class may have: the fewest columns a table of the supported
		/// databases takes (Oracle: 1000).
		/// </summary>
		public const int MAX_NUM_CLASS_PROPERTIES = 1000;

		/// <summary>True when the class is private (the configuration's own class).</summary>
		public bool IsPrivate
		{
			get { return Accessibility == AlfaAccessibility.Private; }
		}

		/// <summary>Whether a configuration may change the class's stereotypes.</summary>
		public bool CanChangeStereotypes { get; set; }

		/// <summary>Whether a configuration may change the class's HasMandates (cleared for good when mandates are turned off).</summary>
		public bool CanChangeMandates { get; set; }

		/// <summary>Whether a configuration may change EnableForDataCaptureTemplates (cleared for good when it is turned off).</summary>
		public bool CanChangeDataCaptureBehavior { get; set; }

		/// <summary>Whether the class's objects may be captured in data capture templates.</summary>
		public bool EnableForDataCaptureTemplates { get; set; }

		/// <summary>The use cases the class is essential for (comma-separated).</summary>
		public string EssentialForUseCases { get; set; } = "";

		/// <summary>True when the class or one of its parents has a protected property.</summary>
		public bool HasProtectedProperties
		{
			get
			{
				foreach (AlfaProperty prop in globalProperties)
					if (prop.IsProtected)
						return true;
				return false;
			}
		}

		/// <summary>The names of the class's properties (own and inherited) that are shown in the property group.</summary>
		/// <summary>The property groups the class's properties name, in property order (a name
		/// may repeat).</summary>
		public AlfaStrArray GetPropertyGroups()
		{
			AlfaStrArray res = new AlfaStrArray();
			foreach (AlfaProperty prop in globalProperties)
				res.AddRange(prop.Group);
			return res;
		}

		public AlfaStrArray GetPropertiesByGroup(string aGroupName)
		{
			AlfaStrArray res = new AlfaStrArray();
			foreach (AlfaProperty prop in globalProperties)
			{
				if (prop.Group.Exists(g => string.Equals(g, aGroupName, StringComparison.OrdinalIgnoreCase)))
					res.Add(prop.Name);
			}
			return res;
		}

		/// <summary>
		/// The most columns a table may have in the database of the model source: SQL Server 1024,
		/// Oracle 1000, PostgreSQL 1600; 1024 for the others and without a database.
		/// </summary>
		public static int GetMaxNumDBColumns(AlfaModelSource aMS)
		{
			AlfaDatabase db = aMS?.DB;
			if (db == null)
				return 1024;
			switch (db.DriverType)
			{
				case AlfaDbDriverType.Oracle:
				case AlfaDbDriverType.Oracle_Odp:
					return 1000;
				case AlfaDbDriverType.PostgreSQL:
					return 1600;
				default:
					return 1024;
			}
		}

		/// <summary>
		/// The number of columns the class's table needs: one for each persistent property, one
		/// more for rich text, one per data culture for a translatable property of a class with
		/// instance translation (and again for its rich text); with <paramref name="bWithIntrinsic"/>
		/// also the columns every class table has.
		/// </summary>
		public int CalculateDBColumns(AlfaModelSource aMS, bool bWithIntrinsic = true)
		{
			int cultures = aMS.MultiCultureManager.DataCultures.Count;
			int res = bWithIntrinsic ? intrinsicProperties.Count : 0;
			foreach (AlfaProperty prop in globalProperties)
			{
				if (!prop.IsPersistent)
					continue;
				res++;
				bool translated = EnableInstanceTranslation && prop.IsTranslatable;
				if (translated)
					res += cultures;
				if (prop.HasRichText)
				{
					res++;
					if (translated)
						res += cultures;
				}
			}
			return res;
		}

		/// <summary>
		/// Removes the keys that give the same index as an earlier key of the class. True when a key
		/// was removed; the message names the removed keys.
		/// </summary>
		public bool RemoveClassKeyDuplications(out string aMessage)
		{
			return RemoveDuplications(Keys, "class", out aMessage);
		}

		/// <summary>
		/// Removes the audit keys that give the same index as an earlier audit key of the class. True
		/// when a key was removed; the message names the removed keys.
		/// </summary>
		public bool RemoveAuditKeyDuplications(out string aMessage)
		{
			return RemoveDuplications(AuditKeys, "audit", out aMessage);
		}

		private bool RemoveDuplications<T>(List<T> aKeys, string aKind, out string aMessage) where T : AlfaClassKey
		{
			AlfaStrArray removed = new AlfaStrArray();
			for (int i = aKeys.Count - 1; i > 0; i--)
			{
				for (int j = 0; j < i; j++)
				{
					if (AlfaClassKey.KeysAreEqualInDatabase(aKeys[i], aKeys[j]))
					{
						removed.Add(aKeys[i].Name + " (= " + aKeys[j].Name + ")");
						aKeys.RemoveAt(i);
						break;
					}
				}
			}
			aMessage = removed.Count == 0 ? "" : string.Format(Tr.Translate("Duplicate {0} keys of the class {1} removed: {2}"), aKind, name, removed.ToCommaString());
			return removed.Count > 0;
		}
	}
}
