/*
 * Keeps the portfolios the current user profile may see. A portfolio with no UserProfiles stays,
 * and one with profiles stays only if the current profile is among them.
 */
using System;
using QuanoLix;
using AlfaCore;
using static ITPlanSolution.ProjectManager;

namespace ITPlanSolution
{
	public class PortfolioManager
	{
		public static AlfaRefArray FilterPotfoliosByUserProfiles(IAlfaContext aCntx, AlfaRefArray portfolioRefs)
		{
			AlfaDataSet ds = aCntx.GetDataSet(portfolioRefs, "UserProfiles", "");
			AlfaReference profileRef = aCntx.GetCurrentUserProfile();
			// The loop walks backwards so that removing a row does not skip the next one.
			for (int i = ds.Count - 1; i >= 0; i--)
			{
				AlfaRefArray profRefs = ds.GetRefArray(i, "UserProfiles");
				if (profRefs.Count > 0 && !profRefs.Contains(profileRef))
					ds.Rows.RemoveAt(i);
			}

			return ds.GetRowsReferences();
		}
	}
}
