/*
 * Runs one direct SQL update on the Domain table that sets Stereotype to 'Domain'. No row filter
 * is set here.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class Domains_Migration_41_50 : AlfaCore.AlfaExecutable
	{
		#region Script
		public void ExecuteScript()
		{
			AlfaCore.AlfaModelSource oModelSource = this.Cntx.ModelSource;
			AlfaCore.AlfaUpdateSql oSql = new AlfaCore.AlfaUpdateSql("Domain");
			oSql.Update = "Stereotype = 'Domain'";

			oModelSource.ExecuteCommandSqlDirect(oSql, true);
		}
		#endregion Script
	} // end class Domains_Migration_41_50
}
