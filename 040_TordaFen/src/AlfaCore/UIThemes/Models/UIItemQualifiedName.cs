using System;

namespace AlfaCore.UIThemes.Models
{
	/// <summary>
	/// Names one style (UI item) of a theme style group: the pair of group name and item name.
	/// Stored in the database (e.g. the ColorValueUIItem property of an indicator type) as one
	/// string, <see cref="DBValue"/>: the group name, <see cref="Separator"/>, the item name. The
	/// files leave the separator open; a character that does not occur in style names is used.
	/// </summary>
	public class UIItemQualifiedName
	{
		/// <summary>
		/// Separates group name and item name in <see cref="DBValue"/>.
		/// </summary>
		public const char Separator = '|';

		public UIItemQualifiedName(string itemName, string groupName)
		{
			ItemName = itemName ?? string.Empty;
			GroupName = groupName ?? string.Empty;
		}

		public string ItemName { get; }

		public string GroupName { get; }

		/// <summary>
		/// The stored form: group name, separator, item name.
		/// </summary>
		public string DBValue
		{
			get { return GroupName + Separator + ItemName; }
		}

		/// <summary>
		/// Parses a stored value written by <see cref="DBValue"/>. Returns null for an empty value
		/// or one without both parts, so callers treat it as "no item".
		/// </summary>
		public static UIItemQualifiedName FromDBValue(string dbValue)
		{
			if (string.IsNullOrEmpty(dbValue))
				return null;
			int pos = dbValue.IndexOf(Separator);
			if (pos <= 0 || pos == dbValue.Length - 1)
				return null;
			return new UIItemQualifiedName(dbValue.Substring(pos + 1), dbValue.Substring(0, pos));
		}

		/// <summary>
		/// The display text: group name and item name.
		/// </summary>
		public override string ToString()
		{
			return GroupName + " - " + ItemName;
		}

		public override bool Equals(object obj)
		{
			return obj is UIItemQualifiedName other
				&& string.Equals(GroupName, other.GroupName, StringComparison.Ordinal)
				&& string.Equals(ItemName, other.ItemName, StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(GroupName) ^ StringComparer.Ordinal.GetHashCode(ItemName);
		}
	}
}
