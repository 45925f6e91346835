using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// The connection descriptions of a diagram definition (or the connections picked for a
	/// generation). A typed ArrayList: the indexer casts, and the XML form is a "ConnectionArray"
	/// element holding "ConnectionDescription" elements.
	/// </summary>
	public class AlfaConnectionDescriptionArray : AlfaDescriptionArray<AlfaConnectionDescription>
	{
		public AlfaConnectionDescriptionArray()
		{
		}

		public AlfaConnectionDescriptionArray(int capacity) : base(capacity)
		{
		}

		public override string XmlElementTag { get { return XmlConstants.ConnectionDescriptionArray; } }

		protected override string GetShowName(AlfaConnectionDescription anItem)
		{
			return anItem.ShowName;
		}

		/// <summary>
		/// The description that equals the comma string aStr (the layout made by
		/// AlfaConnectionDescription.ToCommaString), or null.
		/// </summary>
		public AlfaConnectionDescription FindByCommaString(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Equals(aStr))
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// Sorts the descriptions by their shown name ("FromClass --> ToClass"), ignoring case, for
		/// lists offered to the user.
		/// </summary>
		public void SortByShowName()
		{
			Sort(new ShowNameComparer());
		}

		private class ShowNameComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare(((AlfaConnectionDescription)x).ShowName, ((AlfaConnectionDescription)y).ShowName, System.StringComparison.CurrentCultureIgnoreCase);
			}
		}
	}
}
