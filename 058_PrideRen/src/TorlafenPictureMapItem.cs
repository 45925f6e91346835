/*
 * Stores one point of a picture map: its name, optional hint, X and Y position, visibility, a
 * selection flag and the reference that the map's selection methods compare.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
	public class AlfaPictureMapItem
	{
		private bool bSelected = false;
		private String name = "";
		/// <summary>
		/// While this stays empty, SelectItem(TorlafenReference) can never select the item, since
		/// it ignores empty references.
		/// </summary>
		private AlfaReference reference = AlfaReference.Empty;
		private String hint = "";
		private bool bVisible = true;
		private int x = 0;
		private int y = 0;

		/// <summary>
		/// Leaves name and hint as empty strings and the position at 0,0.
		/// </summary>
		public AlfaPictureMapItem()
		{
		}

		public AlfaPictureMapItem(String aName, int aX, int aY)
		{
			name = aName;
			x = aX;
			y = aY;
		}

		public AlfaPictureMapItem( String aName, String aHint, int aX, int aY)
		{
			name = aName;
			hint = aHint;
			x = aX;
			y = aY;
		}

		public AlfaReference Reference {
			get { return reference; }
			set { reference = value; }
		}

		public String Name {
			get { return name; }
			set { name = value; }
		}

		public String Hint {
			get { return hint; }
			set { hint = value; }
		}

		/// <summary>
		/// Setting this directly does not clear other items; only the map's SelectItem methods keep
		/// a single selection.
		/// </summary>
		public bool IsSelected {
			get { return bSelected; }
			set { bSelected = value; }
		}

		public bool Visible {
			get { return bVisible; }
			set { bVisible = value; }
		}

		public int X {
			get { return x; }
			set { x = value;  }
		}

		public int Y {
			get { return y; }
			set { y = value; }
		}

	}


}
