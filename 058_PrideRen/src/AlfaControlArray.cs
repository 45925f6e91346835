using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Summary description for AlfaControlArray.
	/// </summary>
	public class AlfaControlTableLayoutComparer : IComparer
	{
		/// <summary>
		/// Orders by row, then column. Row 2, column 5 gives 2005 and sorts before row 3, column 0
		/// at 3000. Both arguments must be AlfaControl.
		/// </summary>
		public int Compare(object obj1, object obj2)
		{
			AlfaControl c1 = (AlfaControl)obj1;
			AlfaControl c2 = (AlfaControl)obj2;

			int pos1 = c1.RowIndex * 1000 + c1.ColIndex;
			int pos2 = c2.RowIndex * 1000 + c2.ColIndex;

			return pos1.CompareTo(pos2);
		}
	}

	public partial class AlfaControlArray : AlfaObjectArray, IEnumerable<AlfaControl>
	{
		#region Constructors

		/// <summary>
		/// Starts with capacity 4.
		/// </summary>
		public AlfaControlArray()
			: base(4)
		{
		}

		public AlfaControlArray(int aSize) : base(aSize) { }
		/// <summary>
		/// The list must not be null.
		/// </summary>
		public AlfaControlArray(IList list) : base(list.Count) { ArrayExtensions.Set(this, list); }

		#endregion

		#region Public methods

		public new AlfaControl this[int index]
		{
			get
			{
				return (AlfaControl)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// Returns the first control whose definition name matches, or null.
		/// </summary>
		public AlfaControl Find(string aControlName)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].ControlDef.Name == aControlName)
					return this[i];
			return null;
		}

		/// <summary>
		/// Method returns a control with the specified ORIGINAL NAME.
		/// </summary>
		/// <remarks>
		/// Control original name is being saved as custom property within the control, 
		/// during creation. The purpose is to distinguish multiple controls (labels especially) 
		/// that have the same text.
		/// </remarks>
		public AlfaControl FindByOriginalName(string aControlName)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].ControlDef.GetControlOriginalName() == aControlName)
					return this[i];

			return null;
		}

		/// <summary>
		/// Clears first, then appends the controls of anArray in order.
		/// </summary>
		public void Set(AlfaControlArray anArray)
		{
			Clear();
			for (int i = 0; i < anArray.Count; i++)
				Add(anArray[i]);
		}

		public static bool IsNullOrEmpty(AlfaControlArray anArray)
		{
			if (anArray == null || anArray.Count == 0)
				return true;

			return false;
		}

		/// <summary>
		/// Every element is cast to AlfaControl, so any other element throws while enumerating.
		/// </summary>
		IEnumerator<AlfaControl> IEnumerable<AlfaControl>.GetEnumerator()
		{
			foreach (AlfaControl adr in this)
				yield return adr;
		}
		#endregion
	}
}
