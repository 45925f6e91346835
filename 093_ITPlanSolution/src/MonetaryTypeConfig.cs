/*
 * Holds a named forest of MonetaryType trees, with the roots in RootTypes, and offers merging,
 * lookup by reference, copying and sorting over it. Lookups and merging rely on a Hashtable from
 * type reference to type that CreateHash builds from the current roots.
 */
using System.Collections;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class MonetaryTypeConfig
	{
		public MonetaryTypeConfig()
		{
		}

		public MonetaryTypeConfig(string aName)
		{
			name = aName;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public MonetaryTypeArray RootTypes
		{
			get { return rootTypes; }
		}

		public bool IsEmpty
		{
			get { return rootTypes.Count > 0; }
		}

		/// <summary>
		/// A root of aConfig whose reference is already in the hash is reused instead of being
		/// added again; either way its children are merged into the matching type through the same
		/// hash.
		/// </summary>
		public void Merge(MonetaryTypeConfig aConfig)
		{
			Hashtable hash = CreateHash();

			for (int i = 0; i < aConfig.RootTypes.Count; i++)
			{
				MonetaryType type = aConfig.RootTypes[i];

				MonetaryType chType = null;
				if (hash[type.Reference] == null)
				{
					chType = new MonetaryType(type.Name, type.Reference, type.Auto);
					rootTypes.Add(chType);
					hash.Add(chType.Reference, chType);
				}
				else
				{
					chType = (MonetaryType) hash[type.Reference];
				}

				chType.MergeChildren(type, hash);
			}
		}

		/// <summary>
		/// The result follows the order of typeRefs; references not found in this config are
		/// dropped.
		/// </summary>
		public MonetaryTypeArray GetMonetaryTypes(AlfaRefArray typeRefs)
		{
			Hashtable refTypeHash = CreateHash();
			MonetaryTypeArray toRetVal = new MonetaryTypeArray();

			foreach (AlfaReference curRef in typeRefs)
			{
				MonetaryType curType = refTypeHash[curRef] as MonetaryType;
				if (curType != null)
					toRetVal.Add(curType);
			}

			return toRetVal;
		}

		public Hashtable CreateHash()
		{
			Hashtable hash = new Hashtable();

			for (int i = 0; i < rootTypes.Count; i++)
			{
				rootTypes[i].CreateHash(hash);
			}

			return hash;
		}

		public AlfaRefArray GetAllTypeReferences()
		{
			AlfaRefArray toRet = new AlfaRefArray();
			for (int i = 0; i < rootTypes.Count; i++)
			{
				rootTypes[i].GetAllTypeReferences(toRet);
			}

			return toRet;
		}

		public MonetaryTypeConfig Copy()
		{
			MonetaryTypeConfig toRet = new MonetaryTypeConfig(name);
			for (int i = 0; i < rootTypes.Count; i++)
			{
				MonetaryType chType = rootTypes[i].Copy();
				toRet.RootTypes.Add(chType);
			}

			return toRet;
		}

		/// <summary>
		/// Roots for which CreateAutoTypeStructure returns null are left out of the new config.
		/// </summary>
		public MonetaryTypeConfig CreateAutoConfig()
		{
			MonetaryTypeConfig toRet = new MonetaryTypeConfig(name);
			for (int i = 0; i < rootTypes.Count; i++)
			{
				MonetaryTypeArray chBuffer = rootTypes[i].CreateAutoTypeStructure(null);
				if (chBuffer != null)
					toRet.RootTypes.Add(chBuffer);
			}

			return toRet;
		}

		/// <summary>
		/// Sorts the roots, then has each root sort the types below itself.
		/// </summary>
		public void SortByName()
		{
			if (rootTypes.Count > 0)
			{
				rootTypes.SortByName();
				for (int i = 0; i < rootTypes.Count; i++)
				{
					rootTypes[i].SortByName();
				}
			}
		}

		private string name = "";
		private MonetaryTypeArray rootTypes = new MonetaryTypeArray();
	}
}
