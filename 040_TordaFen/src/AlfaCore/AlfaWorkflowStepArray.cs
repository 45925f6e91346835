/*
 * A typed array of workflow steps over AlfaObjectArray. FindByName and FindByReference locate a
 * step through the base IndexOf and return null when the index found is outside the array.
 */
using QuanoLix;

namespace AlfaCore
{
	public class AlfaWorkflowStepArray : QuanoLix.AlfaObjectArray
	{
		public AlfaWorkflowStepArray() : base(4)
		{
		}

		public AlfaWorkflowStepArray(int aSize) : base(aSize)
		{
		}

		public new AlfaWorkflowStep this[int index]
		{
			get => (AlfaWorkflowStep)base[index];
			set => base[index] = value;
		}

		public AlfaWorkflowStep FindByName(string aName)
		{
			int i = this.IndexOf(aName);
			if (i >= 0 && i < this.Count)
			{
				return this[i];
			}
			return null;
		}

		public AlfaWorkflowStep FindByReference(QuanoLix.AlfaReference aRef)
		{
			int i = this.IndexOf(aRef);
			if (i >= 0 && i < this.Count)
			{
				return this[i];
			}
			return null;
		}

	}
}
