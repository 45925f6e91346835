using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// The toolbox groups of a diagram definition (each a group name with its item names). A
	/// typed ArrayList: the indexer casts.
	/// </summary>
	public class AlfaToolboxItemDescriptionArray : ArrayList
	{
		public AlfaToolboxItemDescriptionArray()
		{
		}

		public AlfaToolboxItemDescriptionArray(int capacity) : base(capacity)
		{
		}

		public new AlfaToolboxItemDescription this[int index]
		{
			get { return (AlfaToolboxItemDescription)base[index]; }
			set { base[index] = value; }
		}
	}
}
