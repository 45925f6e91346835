/*
 * List of design nodes with helpers for copying, sorting by layout position and moving a group of
 * controls. GetMinPosition uses int.MinValue as an unset marker, so an empty list returns
 * (int.MinValue, int.MinValue). Offset shifts each item's Left and Top on the underlying
 * definitions and leaves cached rectangles unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using QuanoLix;

namespace ZendeLin
{
	public class DesignControlDefArray : List<DesignControlDef>
	{
		public DesignControlDefArray()
		{
		}

		public DesignControlDefArray(int aCapacity)
			: base (aCapacity)
		{
			
		}

		/// <summary>
		/// Shallow copy: both lists share the same node objects.
		/// </summary>
		public DesignControlDefArray(DesignControlDefArray anArray)
		{
			for(int i = 0; i < anArray.Count; i++) 
			{
				Add(anArray[i]);
			}
		}

		/// <summary>
		/// Replaces the contents with anArray's items, sharing the same node references.
		/// </summary>
		public void Set(DesignControlDefArray anArray) 
		{
			Clear();
			for(int i = 0; i < anArray.Count; i++) 
			{
				Add(anArray[i]);
			}
		}

		public void SortByPosition() 
		{
			base.Sort(new DesignControlComparer(DesignControlComparer.Type.Position));
		}

		public Point GetMinPosition() 
		{
			int xmin = int.MinValue;
			int ymin = int.MinValue;

			for(int i = 0; i < Count; i++) 
			{
				if(xmin == int.MinValue)
					xmin = this[i].Left;
				else
					xmin = Math.Min(xmin, this[i].Left);

				if(ymin == int.MinValue)
					ymin = this[i].Top;
				else
					ymin = Math.Min(ymin, this[i].Top);

			}

			return new Point(xmin, ymin);
		}
		
		public void Offset(int dx, int dy)
		{
			for(int i = 0; i < Count; i++)
			{
				this[i].Left += dx;
				this[i].Top += dy;
			}
		}

		public AlfaStrArray GetIds()
		{
			AlfaStrArray result = new AlfaStrArray(Count);
			for(int i = 0; i < Count; i++)
			{
				result.Add(this[i].Id);
			}
			return result;
		}
	}
}
