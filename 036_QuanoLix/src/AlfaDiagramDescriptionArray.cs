/*
 * Keeps a model's diagram definitions as a list, finds one by name ignoring case (FindByName, also
 * behind the string indexer), and builds new names or captions of the form prefix_n by counting n
 * up from 1 until nothing in the list matches.
 */
using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// The diagram definitions of a model, found by name (case-insensitive).
	/// </summary>
	public class AlfaDiagramDescriptionArray : List<AlfaDiagramDescription>
	{
		public AlfaDiagramDescription FindByName(string aName)
		{
			// A null or empty name matches nothing, so an entry with an empty name is never found.
			if (string.IsNullOrEmpty(aName))
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (string.Equals(this[i].Name, aName, StringComparison.OrdinalIgnoreCase))
					return this[i];
			}
			return null;
		}

		public AlfaDiagramDescription this[string aName]
		{
			get { return FindByName(aName); }
		}

		public string GetDiagramDefUniqueName(string namePrefix)
		{
			int nIndex = 1;
			while (true)
			{
				// With prefix "Diagram" and entries "Diagram_1" and "DIAGRAM_2", this returns
				// "Diagram_3", because the comparison ignores case.
				string name = namePrefix + "_" + nIndex.ToString();
				if (FindByName(name) == null)
					return name;
				nIndex++;
			}
		}

		/// <summary>
		/// Same scheme as GetDiagramDefUniqueName, but checked against captions (case-insensitive).
		/// </summary>
		public string GetDiagramDefUniqueCaption(string namePrefix)
		{
			int nIndex = 1;
			while (true)
			{
				string caption = namePrefix + "_" + nIndex.ToString();
				if (!Exists(d => string.Equals(d.Caption, caption, StringComparison.OrdinalIgnoreCase)))
					return caption;
				nIndex++;
			}
		}
	}
}
