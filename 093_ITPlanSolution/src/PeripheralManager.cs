/*
 * Regenerates the names of the information flows attached to an element. It queries every
 * InformationFlow whose FromOwner or ToOwner equals appRef, opens each one for update and passes
 * it to InformationFlowManager.CreateName.
 */
using QuanoLix;
using AlfaCore;
using static ITPlanSolution.ComponentManager;
using static ITPlanSolution.DiagramManager;
using static ITPlanSolution.ICTObjectVersionManager;
using static ITPlanSolution.PeripheralManager;
using static ITPlanSolution.PlatformManager;
using static ITPlanSolution.StandardPlatformManager;

namespace ITPlanSolution
{
	public class PeripheralManager
	{
		public PeripheralManager()
		{}

		public static void ChangePeripheralName(IAlfaContext aCntx, AlfaReference appRef)
		{
			AlfaSql sql = new AlfaSql("InformationFlow", "FromOwner,ToOwner");
			sql.Where = string.Format("(OR FromOwner = '{0}' ToOwner = '{0}')", appRef);

			AlfaDataSet els = aCntx.GetDataSet(sql);
			for (int i = 0; i < els.Count; i++)
			{
				AlfaInstance targetPer = aCntx.GetInstanceForUpdate(els[i].Reference);
				// Rows whose instance cannot be opened for update are skipped.
				if (targetPer != null)
				{
					InformationFlowManager.CreateName(aCntx, targetPer);
				}
			}
		}
	}
}
