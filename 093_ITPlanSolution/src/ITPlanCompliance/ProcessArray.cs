/*
 * Typed list of processes; FindByName does a linear, case-sensitive search and returns the first
 * match or null.
 */
using QuanoLix;

namespace ITPlanCompliance
{
	public class ProcessArray : AlfaObjectArray
	{
		public ProcessArray()
			: base(4)
		{
		}

		public Process this[int index]
		{
			get { return (Process)base[index]; }
			set { base[index] = value; }
		}

		public Process FindByName(string aName)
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
