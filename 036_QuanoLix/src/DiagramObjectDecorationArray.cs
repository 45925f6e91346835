/*
 * Holds decorations in a list, found by Id through a linear scan. The SetDecoration overloads
 * update a matching entry in place or append a new one.
 */
using System.Collections.Generic;


namespace QuanoLix
{
	public class DiagramObjectDecorationArray : List<DiagramObjectDecoration>
	{
		public DiagramObjectDecorationArray(){}
		public DiagramObjectDecoration FindById(int id)
		{
			for(int  i = 0; i < Count; i++)
			{
				if(this[i].Id == id)
					return this[i];
			}
			return null;
		}

		public DiagramObjectDecoration SetDecoration(int anId, AlfaDecorationPosition aPosition, string aText)
		{
			DiagramObjectDecoration dec = FindById(anId);
			if(dec == null)
			{
				dec = new DiagramObjectDecoration(anId);
				Add(dec);
			}
			dec.Position = aPosition;
			dec.Text = aText;
			return dec;
		}

		public DiagramObjectDecoration SetDecoration(DiagramObjectDecoration aDec)
		{
			// On a match, aDec is not stored; its values are copied into the existing entry, so
			// use the returned object.
			DiagramObjectDecoration dec = FindById(aDec.Id);
			if(dec == null)
			{
				dec = aDec;
				Add(dec);
			}
			else
				dec.Set(aDec);
			return dec;
		}

	}
}
