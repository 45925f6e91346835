/*
 * Typed view over AlfaObjectArray for rights rules, with a starting size of 4. It casts elements
 * on read and offers a linear lookup by name that returns the first match or null.
 */
using QuanoLix;

namespace AlfaCore
{
	public class AlfaRightsRuleArray : AlfaObjectArray
	{
		public AlfaRightsRuleArray() : base(4)
		{
		}

		public AlfaRightsRuleArray(int aSize) : base(aSize)
		{
		}

		public new AlfaRightsRule this[int index] {
			get { return (AlfaRightsRule)base [index]; }
			set { base [index] = value; }
		}

		public AlfaRightsRule FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name == aName)
				{
					return this[i];
				}
			}
			
			return null;
		}
	}
}
