/*
 * Stores rectangle edges and sizes, each starting at -1, in a hashtable keyed by string whose
 * indexer casts entries back to DockRect.
 */
using System.Collections;

namespace TelbeVo
	{
	public class DockRect
		{
		public int left = -1;
		public int top = -1;
		public int right = -1;
		public int bottom = -1;
		public int width = -1;
		public int height = -1;
		}

	public class DockRectArray : Hashtable
		{

		public DockRect this[string aKey]
			{
			get{return (DockRect) base[aKey] ;} 
			set{base[aKey] =value ;}
			}
		}
	}
