using System.Globalization;

namespace QuanoLix
{
	/// <summary>
	/// The toolbox buttons of a diagram definition. A typed ArrayList: the indexer casts, buttons
	/// are found by name, and the XML form is a "ButtonArray" element holding "Button" elements.
	/// </summary>
	public class AlfaButtonDescriptionArray : AlfaDescriptionArray<AlfaButtonDescription>
	{
		public AlfaButtonDescriptionArray()
		{
		}

		public AlfaButtonDescriptionArray(int capacity) : base(capacity)
		{
		}

		public override string XmlElementTag { get { return XmlConstants.ButtonDescriptionArray; } }

		protected override string GetShowName(AlfaButtonDescription anItem)
		{
			return anItem.ShowName;
		}

		/// <summary>
		/// The first button with this name (case-insensitive), or null.
		/// </summary>
		public AlfaButtonDescription FindByName(string aName)
		{
			if (string.IsNullOrEmpty(aName))
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (string.Equals(this[i].Name, aName, System.StringComparison.OrdinalIgnoreCase))
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// The names of all buttons, in list order.
		/// </summary>
		public AlfaStrArray GetAllNames()
		{
			AlfaStrArray result = new AlfaStrArray(Count);
			for (int i = 0; i < Count; i++)
				result.Add(this[i].Name);
			return result;
		}

		/// <summary>
		/// Returns aPrefix when no button has that name, otherwise the first free aPrefix_N
		/// counting from 1 ("Button" with "Button" and "Button_1" taken gives "Button_2").
		/// </summary>
		public string GetUniqueName(string aPrefix)
		{
			if (FindByName(aPrefix) == null)
				return aPrefix;
			int counter = 1;
			while (true)
			{
				string tryName = aPrefix + "_" + counter.ToString(CultureInfo.InvariantCulture);
				if (FindByName(tryName) == null)
					return tryName;
				counter++;
			}
		}
	}
}
