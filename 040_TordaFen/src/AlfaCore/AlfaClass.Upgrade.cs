using System.Collections.Generic;

namespace AlfaCore
{
	public partial class AlfaClass
	{
		/// <summary>Whether the content of the class's instance table may be deleted (set by the upgrade for the artifact classes).</summary>
		public bool AllowDeleteClassTableContent { get; set; }

		/// <summary>Whether the content of the class's audit table may be deleted.</summary>
		public bool AllowDeleteAuditTableContent { get; set; }

		/// <summary>The class's own calculated properties, in declaration order.</summary>
		public AlfaPropertyArray CalculatedProperties
		{
			get { return PropertiesWhere(p => p.IsCalculated); }
		}

		/// <summary>The class's own stored (not calculated) properties, in declaration order.</summary>
		public AlfaPropertyArray MaterialProperties
		{
			get { return PropertiesWhere(p => !p.IsCalculated); }
		}

		private AlfaPropertyArray PropertiesWhere(System.Predicate<AlfaProperty> aMatch)
		{
			AlfaPropertyArray res = new AlfaPropertyArray();
			res.AddRange(Properties.FindAll(aMatch));
			return res;
		}

		/// <summary>The names of the class's own properties, comma-separated, in declaration order.</summary>
		public string PropertiesNames
		{
			get { return string.Join(",", Properties.ConvertAll(p => p.Name)); }
		}

		/// <summary>True when the class itself declares the property, false when it only inherits it.</summary>
		public bool IsOwnProperty(string aPropName)
		{
			for (int i = 0; i < Properties.Count; i++)
			{
				if (Properties[i].Name == aPropName)
					return true;
			}
			return false;
		}
	}
}
