/*
 * Offers a use-case choice limited to the use cases not yet defined, plus the one the record
 * already holds, and writes the chosen name back to UseCase on exit.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using static AlfaCore.ThirdPartyServiceDataSecurityInfo;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class ALFA_THIRDPARTYSECURITY_WRN_EditorHandler : AlfaExecutable
	{
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try {
				List<UseCaseType> lst = GetUndefinedUseCases(Cntx.ModelSource);
				AlfaValue v = Cntx.GetValue(aView.BaseReference, "UseCase");
				// Stays empty when UseCase is unset, so sel stays 0 and the first entry is
				// selected.
				string uc = "";
				if (v != null && v.Defined()) {
					uc = v.ToString();
					UseCaseType ucType;
					if (Enum.TryParse<UseCaseType>(uc, out ucType)) {
						// Skips adding the current use case when it is already in the list, so no
						// duplicate row appears.
						if (lst.IndexOf(ucType) < 0) {
							lst.Add(ucType);
						}
					}
				}

				AlfaControl cmb = aView.FindControl("cmbUseCase") as AlfaControl;
				cmb.DataSet = Cntx.CreateDataSet("UseCase", "UseCase");
				int sel = 0;
				for (int i = 0; i < lst.Count; i++) {
					UseCaseType type = lst[i];
					string usecase = type.ToString();
					if (usecase == uc) sel = i;
					cmb.DataSet.AddRow(usecase);
				}
				cmb.DataSet.Select(sel, true);
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try {
				AlfaControl cmb = aView.FindControl("cmbUseCase") as AlfaControl;
				// Writes whichever row is selected, even when bRes is false.
				AlfaValue v = cmb.DataSet.GetValue(cmb.DataSet.SelectedIndexes[0], "UseCase");
				Cntx.PutValue(aView.BaseReference, "UseCase", v.ToString());
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
