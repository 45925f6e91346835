/*
 * Holds one chart series: a name plus a fixed array of value slots, one per X category, each
 * starting as a BG_Value with Double.MinValue so callers can add readings without checking for
 * empty slots. BG_SerieArray is an ArrayList with a typed indexer and a lookup by name.
 */
using System;
using System.Collections;
using QuanoLix;

namespace ITPlanSolution
{
	public class BG_Serie
	{
		private BG_Value[] values;
		private string name = "";
		private AlfaReference reference = AlfaReference.Empty;
		private string color = "";
	    private string view = "";

        public BG_Serie ( string aName, int aSize )
		{
			name = aName;
			// The slot count is fixed here and should equal the number of X categories, since
			// slots are addressed by category index.
			values = new BG_Value [ aSize ];
			for ( int i = 0 ; i < aSize ; i++ )
				values [ i ] = new BG_Value ( Double.MinValue );
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		public AlfaReference Reference
		{
			get
			{
				return reference;
			}
			set
			{
				reference = value;
			}
		}
		public string Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}
	    public string View {
	        get
	        {
	            return view;
	        }
	        set {
	            view = value;
	        }
	    }
        public BG_Value [] Values
		{
			get
			{
				return values;
			}
		}
    }

	public class BG_SerieArray : ArrayList
	{
		public BG_SerieArray() : base(4)
		{
		}

		public BG_SerieArray(int aSize) : base(aSize)
		{
		}

		public new BG_Serie this[int index]
		{
			get
			{
				return (BG_Serie)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// Returns the first series whose name compares equal to aName, or null when none does.
		/// </summary>
		public BG_Serie FindByName ( string aName )
		{
			for ( int i = 0 ; i < Count ; i++ )
				if ( this [ i ].Name.CompareTo(aName) == 0 )
					return this[i];
			return null;
		}

	}
}
