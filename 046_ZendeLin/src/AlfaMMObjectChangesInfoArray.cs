using System;
using System.Collections;

namespace ZendeLin
{
	/// <summary>
	/// A list of AlfaMMObjectChangesInfo entries. It is its own comparer: entries sort by state,
	/// then by caption.
	/// </summary>
	public class AlfaMMObjectChangesInfoArray : ArrayList, IComparer
	{
		public AlfaMMObjectChangesInfoArray()
		{
		}

		public AlfaMMObjectChangesInfoArray(string caption)
		{
			Caption = caption;
		}

		/// <summary>The heading under which the entries are shown.</summary>
		public string Caption { get; set; }

		/// <summary>The entry at the given position (the report reads them one by one).</summary>
		public new AlfaMMObjectChangesInfo this[int index]
		{
			get { return (AlfaMMObjectChangesInfo)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>Compares left with right, adds the entry under the given caption and returns it.</summary>
		public AlfaMMObjectChangesInfo Add(object left, object right, string caption)
		{
			AlfaMMObjectChangesInfo info = AlfaMMObjectChangesInfo.Create(left, right);
			info.Caption = caption;
			base.Add(info);
			return info;
		}

		public int Compare(object x, object y)
		{
			AlfaMMObjectChangesInfo a = x as AlfaMMObjectChangesInfo;
			AlfaMMObjectChangesInfo b = y as AlfaMMObjectChangesInfo;
			if (a == null || b == null)
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			int res = a.State.CompareTo(b.State);
			return res != 0 ? res : string.Compare(a.Caption, b.Caption, StringComparison.OrdinalIgnoreCase);
		}
	}
}
