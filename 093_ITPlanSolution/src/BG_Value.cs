/*
 * Represents one chart category or data point: a datum plus reference, color and view. Equality
 * and ordering use the datum only, which lets CreateData remove duplicate categories and sort
 * them; BG_ValueArray adds a typed indexer over AlfaObjectArray.
 */
using System;
using QuanoLix;

namespace ITPlanSolution
{
	public class BG_Value : IComparable
	{

		protected object datum;
		protected AlfaReference reference = AlfaReference.Empty;
		protected string color = "";
	    protected string view = "";
        public BG_Value ( object aDatum )
		{
			datum = aDatum;
		} 
		public BG_Value ( object aDatum, AlfaReference aRef )
		{
			datum = aDatum;
			reference = aRef;
		} 
		public object Datum
		{
			get
			{
				return datum;
			}
			set
			{
				datum = value;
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
		/// <summary>
		/// Default label is the datum text; the setter ignores its value, and subclasses such as
		/// BG_TreeValue store their own label.
		/// </summary>
		public virtual string Image
		{
			get
			{
				if ( datum != null ) 
					return datum.ToString();
				else return "";
			}
			set
			{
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

        /// <summary>
        /// Same instance, or another BG_Value with an equal datum, counts as equal; any other
        /// object is compared through CompareTo, so a raw string equal to a string datum also
        /// counts.
        /// </summary>
        public override bool Equals(object anObj)
		{
			if ( this == anObj )
				return true;
			if ( anObj is BG_Value )
				return datum.Equals(((BG_Value) anObj ).datum);
			return CompareTo(anObj) == 0;
		}

		/// <summary>
		/// Hashes the datum so that values equal by datum get equal hash codes.
		/// </summary>
		public override int GetHashCode() 
		{
			return datum != null ? datum.GetHashCode() : 0;
		}

		/// <summary>
		/// Compares only when both data share a type among string, double, float, int and DateTime,
		/// whether given as a BG_Value or a raw value; any mixed or unsupported pair returns -1,
		/// e.g. int 3 against double 3.0.
		/// </summary>
		public int CompareTo(object anObj)
		{
			if ( anObj is BG_Value )
			{
				BG_Value v = (BG_Value)anObj;
				if ( datum is string && v.datum is string )
					return ((string)datum).CompareTo(v.datum);
				if ( datum is double && v.datum is double )
					return ((double)datum).CompareTo(v.datum);
				if ( datum is float && v.datum is float )
					return ((float)datum).CompareTo(v.datum);
				if ( datum is int && v.datum is int )
					return ((int)datum).CompareTo(v.datum);
				if ( datum is DateTime && v.datum is DateTime )
					return ((DateTime)datum).CompareTo(v.datum);
			}
			if ( anObj is string && datum is string )
				return ((string)datum).CompareTo((string)anObj);
			if ( anObj is double && datum is double )
				return ((double)datum).CompareTo((double)anObj);
			if ( anObj is float && datum is float )
				return ((float)datum).CompareTo((float)anObj);
			if ( anObj is int && datum is int )
				return ((int)datum).CompareTo((int)anObj);
			if ( anObj is DateTime && datum is DateTime )
				return ((DateTime)datum).CompareTo((DateTime)anObj);
			return -1;
		}

		/// <summary>
		/// Converts the datum to double, parsing strings with Double.TryParse; null or anything
		/// unconvertible gives Double.MinValue, the same no-value marker used by the chart code.
		/// </summary>
		public double ToDoubleDatum()
		{
			if ( datum == null )
				return Double.MinValue;
				
			if ( datum is Double )
				return (Double) datum;

			if ( datum is int )
				return (int)datum;

			if ( datum is string )
			{
				double result;
				if ( Double.TryParse((string)datum, out result) )
					return result;
			}

			return Double.MinValue;
		}
	}
	public class BG_ValueArray : AlfaObjectArray
	{
		public BG_ValueArray() : base(4)
		{
		}

		public BG_ValueArray(int aSize) : base(aSize)
		{
		}

		public new BG_Value this[int index]
		{
			get
			{
				return (BG_Value)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
