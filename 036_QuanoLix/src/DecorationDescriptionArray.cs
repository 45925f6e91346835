using QuanoLix.Utilities;

namespace QuanoLix
{
	public class DecorationDescriptionArray : System.Collections.Generic.List<DecorationDescription>
	{
		public DecorationDescriptionArray()
		{
		}

		/// <summary>
		/// Method adds new item to the array of descriptions DecorationDescription
		/// with empty property and make its IndexId property equal maximal value of IndexId in the list plus one.
		/// If it is empty then its IndexId equals zero.
		/// </summary>
		/// <returns>Added item</returns>
		public DecorationDescription AddNewItem( AlfaDecorationPosition aPosition = AlfaDecorationPosition.Bottom )
		{
			// The new IndexId is the largest existing IndexId plus one, not Count, so gaps are
			// never reused; for example, ids 0 and 3 give 4. On an empty list the id keeps its
			// default of 0.
			DecorationDescription newItem = new DecorationDescription(aPosition);
			if( Count > 0 )
			{
				int firstStep = System.Linq.Enumerable.Max( this, delegate( DecorationDescription item ) { return item.IndexId; } );
				newItem.IndexId = firstStep + 1;
			}
			Add(newItem);
			return newItem;
		}

		/// <summary>
		/// Method adds new item to the list of descriptions DecorationDescription
		/// and make its IndexId property equal maximal value of IndexId in the list plus one.
		/// If it is empty then its IndexId equals to zero.
		/// </summary>
		public void AddNewItem(DecorationDescription newItem)
		{
			// Overwrites any IndexId newItem already had, and sets 0 when the list is empty.
			if( Count > 0 )
			{
				int firstStep = System.Linq.Enumerable.Max( this, delegate( DecorationDescription item ) { return item.IndexId; } );
				newItem.IndexId = firstStep + 1;
			}
			else
			{
				newItem.IndexId = 0;
			}
			Add(newItem);
		}
	}
}
