using System.Linq;

namespace AlfaCore
{
	public partial class ProfileMenuItem
	{
		/// <summary>A profile menu holds at most this many levels of items.</summary>
		public const int MAX_USER_PROFILE_ITEM_SUBLEVELS = 3;

		/// <summary>Creates an item of the given type with the default caption and appends it to Items.</summary>
		public ProfileMenuItem CreateSubItem(Types aType)
		{
			return CreateSubItem("New Menu Item", aType);
		}

		/// <summary>Levels of items below this one, added to aLevel (0 for an item without children).</summary>
		public int GetDepth(int aLevel = 0)
		{
			return items.Count == 0 ? aLevel : items.Max(it => it.GetDepth(aLevel + 1));
		}

		// Level of the item in its menu: 1 for a top-level item.
		private int Level
		{
			get { return Parent == null ? 1 : Parent.Level + 1; }
		}

		/// <summary>Separators and placeholders take no children, nor does an item on the last allowed level.</summary>
		public bool CanHaveChildren
		{
			get { return (Type == Types.Item || Type == Types.Group || Type == Types.Common || Type == Types.FirstLevelItem) && Level < MAX_USER_PROFILE_ITEM_SUBLEVELS; }
		}
	}
}
