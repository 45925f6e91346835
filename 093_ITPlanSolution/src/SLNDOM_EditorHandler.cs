/*
 * Extends ArtifactEditorHandler for a domain editor. On entry it runs the base logic, generates a
 * LevelID when the stored one is empty, and hides the Stereotype control for any instance that has
 * a BelongsTo parent. The stereotype list comes from DomainManager with translated captions. On a
 * confirmed exit it runs the base exit and then updates the level ID number.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class SLNDOM_EditorHandler : ArtifactEditorHandler
	{
		public SLNDOM_EditorHandler() { }


		#region Eventhandler

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				base.OnEnterView(aView);

				// Only an empty LevelID triggers generation, so an existing ID is never
				// regenerated here.
				if (Cntx.GetStrValue(aView.BaseReference, "LevelID") == "")
				{
					BusinessFunctionManager bfMngr = new BusinessFunctionManager(Cntx);
					bfMngr.CreateLevelID(aView.BaseReference);
				}

				// Subdomänen kann der User keine Stereotypen zuordnen.
				if (!Cntx.GetRefValue(aView.BaseReference, "BelongsTo").IsEmpty)
				{
					IAlfaControl ctrl = aView.FindControlByProperty("Stereotype");
					if (ctrl != null)
					{
						ctrl.Visible = false;
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetStereotypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				DomainManager domMngr = new DomainManager(Cntx);

				AlfaStrArray stNames = new AlfaStrArray();
				AlfaStrArray stNames_Caption = new AlfaStrArray();

				for (int i = 0; i < domMngr.Stereotypes.Count; i++)
				{
					stNames.Add(domMngr.Stereotypes[i].Name);
					stNames_Caption.Add(Tr.TranslateMM(domMngr.Stereotypes[i].Caption));
				}

				AlfaDataSet theDataSet = Cntx.CreateStringDataSet(stNames, false, false);

				// The display texts become the translated captions while stNames stays as the
				// values; both arrays are filled in the same loop, so index i matches in each.
				CommonUtil.TranslateStringDataSet(theDataSet, stNames_Caption);

				string stereotype = Cntx.GetStrValue(aView.BaseReference, "Stereotype");
				// The guard avoids selecting a value that is not in the list, such as an empty or
				// unknown stereotype.
				if (stNames.Contains(stereotype))
				{
					theDataSet.Select(stereotype, true);
				}

				// Editable only for a new instance without a BelongsTo parent. A new instance with
				// a parent and every existing instance get a disabled control.
				if (Cntx.IsInstanceNew(aView.BaseReference))
				{
					if (!Cntx.GetRefValue(aView.BaseReference, "BelongsTo").IsEmpty)
					{
						aCtrl.Enabled = false;
					}
				}
				else
				{
					aCtrl.Enabled = false;
				}

				aCtrl.DataSet = theDataSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{

				// Because this return sits inside the try, neither the base exit nor the level ID
				// update runs when bRes is false.
				if (!bRes) { return; }

				base.OnExitView(aView, bRes);

				CommonUtil.UpdateLevelIDNum(Cntx, aView.BaseReference);

			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		#endregion Eventhandler
	}
}
