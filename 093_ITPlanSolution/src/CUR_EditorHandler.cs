/*
 * Drives a currency editor view. On entry it loads a standard currency list: the raw list goes
 * into dsCur1, and a display copy goes into dsCur, whose Name column holds name, code and symbol
 * joined with " - ". It then shows either the EBC field or the Factor field, depending on whether
 * the record has a Parent currency. The control data hook hands dsCur to the view, and the copy
 * button writes the selected standard currency into the record. On a confirmed exit the EBC and
 * IsDefault flags are cleared in the Currency table when set, or the Factor is validated for child
 * currencies.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{

	[AlfaClass("EditorHandler")]
	public class CUR_EditorHandler : AlfaExecutable
	{
		AlfaDataSet dsCur = null;
		AlfaDataSet dsCur1 = null;
		AlfaReference parent = AlfaReference.Empty;

        public CUR_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
            try
            {
                // Load failures are swallowed here. dsCur then stays null, so the check below
                // disables the copy button instead of reporting an error.
                dsCur1 = new StandardCurrenciesDS(Cntx);
                dsCur = Cntx.CreateDataSet();
                dsCur.CopyFrom(dsCur1);
                // Only the display copy gets the joined text, so a row with Name Euro, Code EUR
                // and Symbol € shows as "Euro - EUR - €". dsCur1 keeps the separate values that
                // the copy button reads.
                dsCur.JoinColumns("Name,Code,Symbol", "Name", " - ");
            }
            catch
            {
            }

			try
			{
                if (AlfaDataSet.IsNullOrEmpty(dsCur))
                {
                    IAlfaControl btn = aView.FindControl("btnCopy");
                    if (btn != null) btn.Enabled = false;
                }

				// The Parent value stored here is read again in OnExitView to choose between the
				// EBC and the Factor handling.
				parent = Cntx.GetRefValue(aView.BaseReference, "Parent");
				if (!parent.IsEmpty)
				{
					AlfaControl ctrl = aView.FindControlByProperty("EBC") as AlfaControl;
					if (ctrl != null) ctrl.Visible = false;
				}
				else
				{
					AlfaControl ctrl = aView.FindControlByProperty("Factor") as AlfaControl;
					if (ctrl != null) ctrl.Visible = false;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void GetStandardCurrencies(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
                aCtrl.DataSet = dsCur;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnCopyCurrency(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				if (AlfaDataSet.IsNullOrEmpty(dsCur))
				{
					return;
				}

				// find selected currency
				for (int i = 0; i < dsCur.Count; i++)
				{
					// Only the first selected row is copied, because the loop stops there. The
					// values come from dsCur1 at the same index because dsCur's Name now holds the
					// joined display text, so both sets must keep the same row order.
					if (!dsCur[i].IsSelected) continue;

					// found selected currency: copy values
					string sName = dsCur1.GetString(i, "Name");
					string sCode = dsCur1.GetString(i, "Code");
					string sSymbol = dsCur1.GetString(i, "Symbol");

					AlfaInstance instance = Cntx.GetInstance(aView.BaseReference);
					instance.PutValue("Name", sName);
					instance.PutValue("Code", sCode);
					instance.PutValue("Symbol", sSymbol);
					break;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// bRes false means the view closed without confirmation, so nothing is validated or
			// written.
			if (!bRes) return;
			try
			{
				if (parent.IsEmpty)
				{
					if (Cntx.GetBoolValue(aView.BaseReference, "EBC"))
					{
						// should be only one currency with EBC set
						AlfaUpdateSql cmd = new AlfaUpdateSql("Currency");
						cmd.ExecutionType = AQLExecutionType.DBMS;
						cmd.Update = " EBC = 0";
						Cntx.ModelSource.ExecuteCommandSql(cmd);
					}
				}
				else
				{
					int iFactor = Cntx.GetIntValue(aView.BaseReference, "Factor");
					// int.MinValue is treated as no value. An empty Factor or any value of 1 or
					// less, such as 0 or 1, raises the translated message into the error state,
					// while 2 and above pass.
					if (iFactor == int.MinValue || iFactor <= 1) throw new AlfaSolutionException(SolTr.Translate("The value in the Factor to Parent Currency field is not valid."));
				}
				if (Cntx.GetBoolValue(aView.BaseReference, "IsDefault"))
				{
					// should be only one currency with IsDefault set
					AlfaUpdateSql cmd = new AlfaUpdateSql("Currency");
					cmd.ExecutionType = AQLExecutionType.DBMS;
					cmd.Update = " IsDefault = 0";
					Cntx.ModelSource.ExecuteCommandSql(cmd);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
