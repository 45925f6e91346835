/*
 * Extends BG_Value into a tree node with a child array and a stored Image label, so a node can
 * show text that differs from its datum. Values stays null until a child array is assigned.
 */
using QuanoLix;

namespace ITPlanSolution
{
	public class BG_TreeValue : BG_Value
	{
		private BG_TreeValueArray values;
		private string image = "";

		public BG_TreeValue ( object aDatum ) : base ( aDatum )
		{
		} 
		public BG_TreeValue ( object aDatum, AlfaReference aRef ) : base ( aDatum, aRef )
		{
		} 
		public override string Image
		{
			get
			{
				return image;
			}
			set
			{
				image = value;
			}
		}
		public BG_TreeValueArray Values
		{
			get
			{
				return values;
			}
			set
			{
				values = value;
			}
		}
	}
	public class BG_TreeValueArray : AlfaObjectArray
	{
		public BG_TreeValueArray ( ) : base(4)
		{
		}

		public BG_TreeValueArray ( int aSize ) : base(aSize)
		{
		}

		public new BG_TreeValue this[int index]
		{
			get
			{
				return (BG_TreeValue)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
