/*
 * Adds an on-demand connectivity check to an information flow diagram. The CheckConnectivity
 * action only sets a flag. The next GetDiagram call builds the diagram through the base class,
 * runs the check on it once and clears the flag. The check colours each visible deployment
 * information flow link by whether the network model has a router path between the devices of its
 * two deployment elements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class DPL_StaticDiagram : InformationFlowStaticDiagram
	{
		/// <summary>
		/// Set by the CheckConnectivity action and consumed by the next GetDiagram call, so the
		/// check runs once per request.
		/// </summary>
		private bool bCheckConnectivity = false;
		public DPL_StaticDiagram() : base()
		{
		}

		/// <summary>
		/// We override this method to perform "delayed" connectivity check
		/// Checking connectivity after the initialization leads to errors!
		/// </summary>
		protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject)
		{
			AlfaDiagram ad = base.GetDiagram(anObject);
			if (bCheckConnectivity)
			{
				CheckConnectivity(ad);
				bCheckConnectivity = false;
			}
			return ad;
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Every other action goes to the base class; this one is deferred until the
				// diagram is next fetched.
				if (anInfo.Name == "CheckConnectivity")
				{
					bCheckConnectivity = true;
				}
				else
				{
					base.OnExecuteAction(anObject, anInfo);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anObject.SelectedArea != null)
				{
					AlfaDiagramObject diaObj = anObject.Diagram.FindObjectByUniqueId(anObject.SelectedArea.ObjectId);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		private void CheckConnectivity(AlfaDiagram aDiagram)
		{
			int specClassId = Cntx.GetClassId("DeploymentInformationFlow");
			// Keyed by flow reference, so that links can be matched to their query rows
			// afterwards.
			Dictionary<AlfaReference, AlfaDiagramObject> diFLinks = new Dictionary<AlfaReference, AlfaDiagramObject>();
			foreach (AlfaDiagramObject diaObj in aDiagram.Objects)
			{
				if (diaObj.IsLink && diaObj.Visible && diaObj.ObjRef.ClassId == specClassId)
					diFLinks.Add(diaObj.ObjRef, diaObj);
			}

			AlfaRefArray relRefs = new AlfaRefArray();
			foreach (AlfaReference objRef in diFLinks.Keys)
				relRefs.Add(objRef);
			// There is nothing to colour when the diagram shows no flow links.
			if (relRefs.Count == 0) return;

			AlfaSql sql = new AlfaSql("DeploymentInformationFlow", "DE1.Device,DE2.Device");
			// The joins resolve each flow's From and To elements to their devices, and the Where
			// clause limits the query to the flows drawn in this diagram.
			sql.Join = "InnerJoin DeploymentElement AS DE1 ON DeploymentInformationFlow.From = DE1.REFSTR\r\nInnerJoin DeploymentElement AS DE2 ON DeploymentInformationFlow.To = DE2.REFSTR";
			sql.Where = "DeploymentInformationFlow.REFSTR CONTAINSOR " + relRefs.ToSqlString();
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds)) return;
			Dictionary<AlfaReference, Tuple<AlfaReference, AlfaReference>> SDLNetworks = new Dictionary<AlfaReference, Tuple<AlfaReference, AlfaReference>>();
			for (int ii = 0; ii < ds.Count; ii++)
			{
				AlfaReference sdlRef = ds[ii].Reference;
				AlfaReference fromDevice = ds.GetReference(ii, "DE1.Device");
				AlfaReference toDevice = ds.GetReference(ii, "DE2.Device");
				// Flows that lack a device on either side are skipped, and their links keep their
				// current colour.
				if (!fromDevice.IsEmpty && !toDevice.IsEmpty)
				{
					SDLNetworks.Add(sdlRef, new Tuple<AlfaReference, AlfaReference>(fromDevice, toDevice));
				}
			}

			if (SDLNetworks.Count == 0) return;
			NetworkManager mgr = new NetworkManager(Cntx);
			mgr.LoadNet();
			System.Collections.IDictionaryEnumerator enumr = diFLinks.GetEnumerator();
			while (enumr.MoveNext())
			{
				AlfaReference key = enumr.Key as AlfaReference;
				AlfaDiagramLink diLink = enumr.Value as AlfaDiagramLink;
				Tuple<AlfaReference, AlfaReference> pair;
				if (SDLNetworks.TryGetValue(key, out pair))
				{
					// A null path means the two devices are not connected, so the link turns red.
					// An empty path means both devices share one network with no router between
					// them, and the tooltip says so.
					List<NetworkManager.Router> path = mgr.GetRouterPath(pair.Item1, pair.Item2);
					if (path == null)
						diLink.PenAttr.Color = Color.Red;
					else
					{
						AlfaStrArray nameList = new AlfaStrArray();
						foreach (NetworkManager.Router rt in path)
							nameList.Add(rt.Name);
						diLink.PenAttr.Color = Color.Green;
						if (nameList.Count == 0) nameList.Add(SolTr.Translate("The same network"));
						diLink.ToolTip = nameList.ToCommaString();
					}
					if (diLink is AlfaDiagramUserLink)
						(diLink as AlfaDiagramUserLink).VisibleBackgroundShape = true;
				}
			}
		}
	}
}
