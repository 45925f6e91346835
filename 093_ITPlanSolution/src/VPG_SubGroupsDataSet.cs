/*
 * Registers a presentation handler using only the inherited ObjectRelationDataSet behaviour.
 */
using AlfaCore;

namespace ITPlanSolution
{
		[AlfaClass("PresentationObjectHandler")]
		public class VPG_SubGroupsDataSet:ObjectRelationDataSet
		{
			public VPG_SubGroupsDataSet()
			{
			}
		    }
}
