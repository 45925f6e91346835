/*
 * Fills list and multi-select controls with status or name choices and marks the entries already
 * stored on the view's context object. The status handlers collect comma-separated status sets
 * from the release status definition of each project stereotype, looked up under "Project:"
 * followed by the stereotype name. The conflict handler first uses the project manager's own
 * conflict statuses. The similarity handler builds its rows from the control definition's range
 * instead. Each handler assigns the finished data set to the control and records any exception in
 * the view's error state rather than throwing it.
 */
namespace ITPlanSolution
{
	using System;
	using QuanoLix;
	using AlfaCore;
	using PrideRen;


	[AlfaClass("ViewHandler")]
	public class PRJ_Status_ViewHandler : AlfaExecutable
	{
		public PRJ_Status_ViewHandler() : base()
		{
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// initialize project manager
				ProjectManager aProjectManager = new ProjectManager(Cntx);
				// The three status handlers each create and initialize their own manager before
				// reading its stereotypes.
				aProjectManager.Init();

				AlfaStrArray myAlfaStrArray = new AlfaStrArray();
				ProjectStereotypeArray prjStereotypes = aProjectManager.GetAllStereotypes();

				for (int stereotypeIndex = 0; stereotypeIndex < prjStereotypes.Count; stereotypeIndex++)
				{
					string prjStereotypeName = "Project:" + prjStereotypes[stereotypeIndex].Name;
					AlfaReleaseStatusDef aReleaseStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(prjStereotypeName);

					if (aReleaseStatusDef != null)
					{
						// StatusSet is comma-separated text; a stereotype with no definition, or
						// with an empty list, adds nothing.
						AlfaStrArray tempList = new AlfaStrArray(aReleaseStatusDef.StatusSet, ',');

						if (tempList.Count > 0)
						{
							myAlfaStrArray.Adjoin(tempList);
						}
					}
				}
				// The empty entry is inserted at the front after all statuses are collected, so
				// the list offers a blank choice at index 0.
				myAlfaStrArray.Insert(0, "");
				AlfaDataSet dTSet = Cntx.CreateStringDataSet(myAlfaStrArray, false, false);
				CommonUtil.TranslateMMDataSet(dTSet);
				string str = Cntx.GetStrValue(aView.ContextReference, "Status");
				// Marks the entry equal to the context object's current Status.
				dTSet.Select(str, true);
				aCtrl.DataSet = dTSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetStatusesMultiSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// initialize project manager
				ProjectManager aProjectManager = new ProjectManager(Cntx);
				aProjectManager.Init();

				AlfaStrArray myAlfaStrArray = new AlfaStrArray();
				ProjectStereotypeArray prjStereotypes = aProjectManager.GetAllStereotypes();

				for (int stereotypeIndex = 0; stereotypeIndex < prjStereotypes.Count; stereotypeIndex++)
				{
					string prjStereotypeName = "Project:" + prjStereotypes[stereotypeIndex].Name;
					AlfaReleaseStatusDef aReleaseStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(prjStereotypeName);

					if (aReleaseStatusDef != null)
					{
						AlfaStrArray tempList = new AlfaStrArray(aReleaseStatusDef.StatusSet, ',');

						if (tempList.Count > 0)
						{
							myAlfaStrArray.Adjoin(tempList);
						}
					}
				}

				AlfaDataSet dTSet = Cntx.CreateStringDataSet(myAlfaStrArray, false, false);
				CommonUtil.TranslateMMDataSet(dTSet);
				// select multiples

				string str = "";
				// The stored selection comes from StatusSet when the context object's class has
				// that property, and from Statuses otherwise; if the class is not found the text
				// stays empty and nothing is marked.
				var altClass = Cntx.FindClassById(aView.ContextReference.ClassId);

				if (altClass != null)
				{
					if (altClass.HasProperty("StatusSet"))
					{
						str = Cntx.GetStrValue(aView.ContextReference, "StatusSet");
					}
					else
					{
						str = Cntx.GetStrValue(aView.ContextReference, "Statuses");
					}
				}

				if (dTSet != null && str != "")
				{
					AlfaStrArray selSet = new AlfaStrArray();
					// The stored value is parsed as a list and each item is marked separately, so
					// several statuses can be selected at once.
					selSet.SetFromText(str);

					for (int i = 0; i < selSet.Count; i++)
					{
						dTSet.Select(selSet[i], true);
					}
				}
				aCtrl.DataSet = dTSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetSimilaritySet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				var range = aCtrl.ControlDef.Range;
				// The control definition's Range holds the comma-separated names that become the
				// rows, one row per name in the same order, so row index equals list index.
				AlfaStrArray variableList = new AlfaStrArray(range, ",");
				var dMultiSet = Cntx.CreateDataSet();
				dMultiSet.AddColumn("Name", AlfaValueType.String, false);

				for (int index = 0; index < variableList.Count; index++)
				{
					dMultiSet.AddEmptyRow();
					var variableClass = Cntx.ModelSource.FindClassByName(variableList[index]);

					// Names that match no model class are translated as plain text; a name that
					// matches a class shows that class's caption, translated, instead.
					if (variableClass == null)
					{
						dMultiSet[index][0].Set(variableList[index]);

						// This one name is translated with a capital B, so it is looked up under a
						// different text than the stored value.
						if(variableList[index] == "Affected Architecture based On Demands")
						{
							dMultiSet[index][0].TranslatedDatum = SolTr.Translate("Affected Architecture Based On Demands");
						}
						else
						{
							dMultiSet[index][0].TranslatedDatum = SolTr.Translate(variableList[index]);
						}
					}
					else
					{
						dMultiSet[index][0].Set(variableList[index]);
						dMultiSet[index][0].TranslatedDatum = Tr.TranslateMM(variableClass.Caption);
					}
				}

				// range is reused here to hold the saved SimilaritiesSet selection.
				range = Cntx.GetStrValue(aView.ContextReference, "SimilaritiesSet");

				if (dMultiSet != null && dMultiSet.Count > 0 && range != "")
				{
					AlfaStrArray selSet = new AlfaStrArray();
					selSet.SetFromText(range);

					for (int i = 0; i < selSet.Count; i++)
					{
						dMultiSet.Select(selSet[i], true);
					}
				}

				aCtrl.DataSet = dMultiSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetConflictStatusSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// initialize project manager
				ProjectManager aProjectManager = new ProjectManager(Cntx);
				aProjectManager.Init();

				AlfaStrArray conflictStatuses = aProjectManager.ConflictStatuses;

				// Stereotype statuses are collected only when the project manager supplies no
				// conflict statuses of its own.
				if (conflictStatuses.Count == 0)
				{
					conflictStatuses = new AlfaStrArray();

					ProjectStereotypeArray prjStereotypes = aProjectManager.GetAllStereotypes();

					if (prjStereotypes.Count == 0)
					{
						// With no stereotypes at all, the status set of the project base class is
						// used, and the loop below then runs zero times.
						var prjBaseDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(aProjectManager.ProjectClassName);

						if (prjBaseDef != null)
						{
							conflictStatuses = new AlfaStrArray(prjBaseDef.StatusSet, ',');
						}
					}

					for (int stereotypeIndex = 0; stereotypeIndex < prjStereotypes.Count; stereotypeIndex++)
					{
						// Only stereotypes flagged HasToBeArchitecture contribute their statuses.
						if (prjStereotypes[stereotypeIndex].HasToBeArchitecture)
						{
							string prjStereotypeName = "Project:" + prjStereotypes[stereotypeIndex].Name;
							AlfaReleaseStatusDef aReleaseStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(prjStereotypeName);

							if (aReleaseStatusDef != null)
							{
								AlfaStrArray tempList = new AlfaStrArray(aReleaseStatusDef.StatusSet, ',');

								if (tempList.Count > 0)
								{
									conflictStatuses.Adjoin(tempList);
								}
							}
						}
					}
				}

				AlfaDataSet dTSet = Cntx.CreateStringDataSet(conflictStatuses, false, false);
				string str = aView.GetCntxStrValue("ConflictStatuses");
				
				// Selections are marked while the rows still hold the raw status text; the list is
				// translated and sorted only afterwards.
				foreach (string status in new AlfaStrArray(str, ','))
				{
					dTSet.Select(status, true);
				}

				CommonUtil.TranslateMMDataSet(dTSet);
				dTSet.Sort();
				aCtrl.DataSet = dTSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
