/*
 * Lists the information flows that touch the artifact of a deployment, and turns selected rows
 * into DeploymentInformationFlow instances that tie each flow to concrete deployment elements.
 * OnGetData resolves the deployment from the base reference, builds the DeploymentManager and
 * keeps both in fields. The CreateIF button, the CreateFromPIF action and RescanIF all use that
 * state, so they depend on OnGetData having run on this handler first. OnGetSelector offers
 * deployments for the other end of the selected flow, and OnAddInstance uses anInfo.Reference as
 * that end's deployment. Every handler stores exceptions in the presentation object's error state
 * instead of rethrowing.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class DPL_InformationFlows : ObjectRelationDataSet
	{
		/// <summary>
		/// Assigned only in OnGetData and queried by both create paths through its DictElements
		/// lookup.
		/// </summary>
		private DeploymentManager dm;
		private AlfaReference baseDeployment = AlfaReference.Empty;
		private AlfaReference baseArtifact = AlfaReference.Empty;

		private string notFoundMessage = "";

		public DPL_InformationFlows() : base()
		{
			// Translated once per handler instance; {0} receives the display name of a flow end
			// that has no matching deployment element.
			notFoundMessage = SolTr.Translate("Deployment element for '{0}' does not exist");
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);
				dm = new DeploymentManager(Cntx);
				baseDeployment = anObject.BaseReference;
				// When the base object is not itself a Deployment, its Deployment attribute gives
				// the deployment to work on.
				if (Cntx.GetClassName(anObject.BaseReference) != "Deployment")
					baseDeployment = Cntx.GetRefValue(anObject.BaseReference, "Deployment");
				baseArtifact = Cntx.GetRefValue(baseDeployment, "Object");
				// Must run before the create handlers, which look up flow ends in dm.DictElements.
				dm.CreateDeploymentDictionary(baseDeployment);

				AlfaStrArray attrs = new AlfaStrArray(vx.GetClassShowProps("InformationFlow"), ',');
				AlfaDataSet ds = dm.GetInformationFlowDataSet(baseArtifact, baseDeployment, attrs);
				if (ds != null && ds.Info != null)
				{
					ds.Info.FixedColCount = vx.NumberOfFixedColumns;
					// Row numbers appear only when the view is not embedded in a hosting content
					// area.
					ds.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
				}
				anObject.DataSet = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public virtual void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Button.Name == "CreateIF")
				{
					AlfaPresentationDataSet req = anObject;
					// Only the first selected row is used; with no selection the button fails with
					// a message.
					if (req.DataSet == null || req.DataSet.SelectedIndexes.Count == 0)
						throw new AlfaSolutionException(SolTr.Translate("No selection has been made."));
					int rowIdx = req.DataSet.SelectedIndexes[0];
					AlfaDataSet ds = req.DataSet;
					AlfaReference fromOwner = Cntx.GetRefValue(req.BaseReference, "Object");
					AlfaReference ownerFrom = ds.GetReference(rowIdx, "FromOwner");
					AlfaReference ownerTo = ds.GetReference(rowIdx, "ToOwner");
					AlfaReference from = ds.GetReference(rowIdx, "From");
					AlfaReference to = ds.GetReference(rowIdx, "To");
					bool bIsFrom = false;
					string sFrom = "";
					string sTo = "";
					AlfaReference fromElem = AlfaReference.Empty;
					AlfaReference toElem = AlfaReference.Empty;
					AlfaReference oFromOwnerAT = AlfaReference.Empty;
					AlfaReference oToOwnerAT = AlfaReference.Empty;
					// The flow starts at this object when the row's FromOwner equals the base
					// object's Object; otherwise the base object is treated as the receiving end.
					if (ownerFrom.Equals(fromOwner)) bIsFrom = true;
					AlfaReference objRef = ds[rowIdx].Reference;
					// For a flow from this object A to another object B, the From end is found in
					// this deployment's dictionary and the To end inside the deployment in
					// anInfo.Reference, with owners set to match; the else branch mirrors this for
					// incoming flows.
					if (bIsFrom)
					{
						oFromOwnerAT = baseDeployment;
						oToOwnerAT = anInfo.Reference;
						sFrom = ds.GetString(rowIdx, "Object");
						sTo = ds.GetString(rowIdx, "Outputs");

						if (!dm.DictElements.TryGetValue(from, out fromElem))
							throw new AlfaSolutionException(string.Format(notFoundMessage, sFrom));
						toElem = dm.GetDeploymentElement(anInfo.Reference, to);
						if (toElem.IsEmpty)
							throw new AlfaSolutionException(string.Format(notFoundMessage, sTo));
					}
					else  // bIsFrom is false (so bIsTo true)
					{
						oFromOwnerAT = anInfo.Reference;
						oToOwnerAT = baseDeployment;
						sFrom = ds.GetString(rowIdx, "Inputs");
						sTo = ds.GetString(rowIdx, "Object");

						if (!dm.DictElements.TryGetValue(to, out toElem))
							throw new AlfaSolutionException(string.Format(notFoundMessage, sTo));
						fromElem = dm.GetDeploymentElement(anInfo.Reference, from);
						if (fromElem.IsEmpty)
							throw new AlfaSolutionException(string.Format(notFoundMessage, sFrom));
					}
					AlfaInstance in1 = Cntx.CreateInstance("DeploymentInformationFlow");
					in1.PutValue("Object", objRef);
					in1.PutValue("Deployment", baseDeployment);
					in1.PutValue("FromOwner", oFromOwnerAT);
					in1.PutValue("From", fromElem);
					in1.PutValue("ToOwner", oToOwnerAT);
					in1.PutValue("To", toElem);
					// The name joins the two display names, so Billing and Ledger give "Billing >>
					// Ledger".
					string name = sFrom + " >> " + sTo;
					in1.PutValue("Name", name);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					// One flow is created per selected row, with both ends inside the base
					// deployment, so both elements must be in dm.DictElements and both owners are
					// baseDeployment.
					case "CreateFromPIF":
						{
							AlfaPresentationDataSet req = anObject as AlfaPresentationDataSet;
							if (req.DataSet == null || req.DataSet.SelectedIndexes.Count == 0)
								throw new AlfaSolutionException(SolTr.Translate("No selection has been made."));
							AlfaIntArray rowIdxs = req.DataSet.SelectedIndexes;
							AlfaDataSet ds = req.DataSet;
							AlfaReference fromOwner = Cntx.GetRefValue(req.BaseReference, "Object");
							for (int ii = 0; ii < rowIdxs.Count; ii++)
							{
								int rowIdx = rowIdxs[ii];
								AlfaReference ownerFrom = ds.GetReference(rowIdx, "FromOwner");
								AlfaReference ownerTo = ds.GetReference(rowIdx, "ToOwner");
								AlfaReference from = ds.GetReference(rowIdx, "From");
								AlfaReference to = ds.GetReference(rowIdx, "To");
								AlfaReference objRef = ds[rowIdx].Reference;
								string sFrom = "";
								string sTo = "";
								AlfaReference fromElem = AlfaReference.Empty;
								AlfaReference toElem = AlfaReference.Empty;

								sFrom = ds.GetString(rowIdx, "Object");
								sTo = ds.GetString(rowIdx, "Outputs");

								// A missing element stops the loop with an error, and instances
								// for earlier rows have already been created by then.
								if (!dm.DictElements.TryGetValue(from, out fromElem))
									throw new AlfaSolutionException(string.Format(notFoundMessage, sFrom));
								if (!dm.DictElements.TryGetValue(to, out toElem))
									throw new AlfaSolutionException(string.Format(notFoundMessage, sTo));

								AlfaInstance in1 = Cntx.CreateInstance("DeploymentInformationFlow");
								in1.PutValue("Object", objRef);
								in1.PutValue("Deployment", baseDeployment);
								in1.PutValue("FromOwner", baseDeployment);
								in1.PutValue("From", fromElem);
								in1.PutValue("ToOwner", baseDeployment);
								in1.PutValue("To", toElem);
								string name = sFrom + " >> " + sTo;
								in1.PutValue("Name", name);
							}
							break;
						}
					case "RescanIF":
					{
						// Uses the manager created in OnGetData, so that call must have happened
						// first.
						dm.RescanInformationFlows(anObject.BaseReference);
						break;
					}
					default:
						base.OnExecuteAction(anObject, anInfo);
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		///	Fill in the selector info
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "CreateIF")
				{
					AlfaPresentationDataSet req = anObject as AlfaPresentationDataSet;
					// Without a selection no selector is filled and no error is raised, unlike
					// OnAddInstance.
					if (req.DataSet == null || req.DataSet.SelectedIndexes.Count == 0) return;
					int rowIdx = req.DataSet.SelectedIndexes[0];
					AlfaReference fromOwner = Cntx.GetRefValue(req.BaseReference, "Object");
					AlfaReference ownerFrom = req.DataSet.GetReference(rowIdx, "FromOwner");
					AlfaReference ownerTo = req.DataSet.GetReference(rowIdx, "ToOwner");
					AlfaReference requiredOwner = ownerFrom;
					// requiredOwner is the object at the other end of the flow: ToOwner when the
					// flow starts at this object, otherwise FromOwner.
					if (ownerFrom.Equals(fromOwner)) requiredOwner = req.DataSet.GetReference(rowIdx, "ToOwner");
					AlfaSql sql = new AlfaSql("Deployment", "ID,Name", "Name");
					// When both ends belong to the same object, only the current deployment is
					// offered, resolved from the base object in the same way as in OnGetData.
					if (ownerFrom.Equals(ownerTo))
					{
						sql.Where = "REFSTR = " + (Cntx.GetClassName(req.BaseReference) != "Deployment" ? Cntx.GetRefValue(req.BaseReference, "Deployment") : req.BaseReference).ToSqlString();
					}
					else
					{
						sql.Where = "Object = " + requiredOwner.ToSqlString();
					}
					AlfaDataSet ds = Cntx.GetDataSet(sql);
					if (AlfaDataSet.IsNullOrEmpty(ds))
						throw new AlfaSolutionException(SolTr.Translate("There are no deployments for the selected object."));
					anInfo.SelectorInfo.DataSet = ds;
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
					anInfo.SelectorInfo.SelectableClasses.Add("Deployment");
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
