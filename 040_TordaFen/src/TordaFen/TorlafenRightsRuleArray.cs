using QuanoLix;

namespace TordaFen
{
	public class TorlafenRightsRuleArray : TorlafenObjectArray
	{
		public TorlafenRightsRuleArray() : base(4)
		{
		}

		public TorlafenRightsRuleArray(int aSize) : base(aSize)
		{
		}

		public new TorlafenRightsRule this[int index] {
			get { return (TorlafenRightsRule)base [index]; }
			set { base [index] = value; }
		}

		public TorlafenRightsRule FindByName(string aName)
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
