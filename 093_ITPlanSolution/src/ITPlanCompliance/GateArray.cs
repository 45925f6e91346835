/*
 * Typed list of gates; FindByName returns the first gate whose Name matches exactly, or null.
 */
using QuanoLix;

namespace ITPlanCompliance
{
	public class GateArray : AlfaObjectArray
	{
		public GateArray()
			: base(4)
		{
		}

		public Gate this[int index]
		{
			get { return (Gate)base[index]; }
			set { base[index] = value; }
		}

		public Gate FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name == aName)
					return this[i];
			}
			return null;
		}
	}
}
