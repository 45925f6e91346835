using System;
using System.Globalization;

namespace QuanoLix
{
	/// <summary>
	/// Pairs a value with a display name, e.g. for combo box items and selector lists. The item
	/// shows its name, and lists of items sort by name.
	/// </summary>
	/// <typeparam name="T">Type of the wrapped value</typeparam>
	public class NamedTObject<T> : IComparable<NamedTObject<T>>, IComparable
	{
		/// <summary>
		/// Creates an empty item; Name and Object are set afterwards.
		/// </summary>
		public NamedTObject()
		{
		}

		/// <summary>
		/// Creates an item showing <paramref name="name"/> for <paramref name="obj"/>.
		/// </summary>
		public NamedTObject(string name, T obj)
		{
			Name = name;
			Object = obj;
		}

		/// <summary>
		/// The name that is displayed.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The wrapped value.
		/// </summary>
		public T Object { get; set; }

		/// <summary>
		/// Orders by name, culture-aware and ignoring case; an item without name comes first.
		/// </summary>
		public int CompareTo(NamedTObject<T> other)
		{
			if (other == null)
				return 1;
			return string.Compare(Name, other.Name, true, CultureInfo.CurrentCulture);
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo(obj as NamedTObject<T>);
		}

		/// <summary>
		/// Returns the name, so list and combo box controls display it.
		/// </summary>
		public override string ToString()
		{
			return Name ?? string.Empty;
		}
	}
}
