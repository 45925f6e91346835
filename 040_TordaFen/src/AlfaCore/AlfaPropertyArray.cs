using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A list of class properties that can be searched by name.
	/// </summary>
	public class AlfaPropertyArray : List<AlfaProperty>
	{
		public AlfaPropertyArray()
		{
		}

		public AlfaPropertyArray(int aSize) : base(aSize)
		{
		}

		/// <summary>A list holding the given properties, in their order.</summary>
		public AlfaPropertyArray(IEnumerable<AlfaProperty> aProps) : base(aProps)
		{
		}

		/// <summary>The first property of that name (case-insensitive); null when there is none.</summary>
		public AlfaProperty Find(string aName)
		{
			return Find(p => string.Equals(p.Name, aName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>True when the list holds a property of that name (case-insensitive).</summary>
		public bool Contains(string aName)
		{
			return Find(aName) != null;
		}

		/// <summary>The first property of that tech name (case-insensitive); null when there is none.</summary>
		public AlfaProperty FindByTechName(string aTechName)
		{
			return Find(p => p != null && string.Equals(p.TechName, aTechName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The print names of the properties, in their order.</summary>
		public AlfaStrArray GetPrintNames()
		{
			AlfaStrArray names = new AlfaStrArray();
			foreach (AlfaProperty prop in this)
				names.Add(prop.PrintName);
			return names;
		}

		/// <summary>
		/// The names of the database views of the calculated properties of this list: each such
		/// view is named after the property's tech name (see AlfaClass.GetCalculatedPropertyQuery),
		/// so these are the tech names, each once, in the list's order. Pass them to
		/// AlfaDatabase.GetValidCalculatedPropertyDbViews to keep the views that exist.
		/// </summary>
		/// <param name="ms">The model source the properties belong to (the names do not depend on it).</param>
		public AlfaStrArray GetViewNamesForCalculatedProps(AlfaModelSource ms)
		{
			AlfaStrArray viewNames = new AlfaStrArray();
			foreach (AlfaProperty prop in this)
			{
				if (prop != null && prop.IsCalculated && !string.IsNullOrEmpty(prop.TechName)
					&& !viewNames.Contains(prop.TechName))
					viewNames.Add(prop.TechName);
			}
			return viewNames;
		}
	}
}
