/*
 * Builds response models for a dashboard presentation object. Create turns a control into a full
 * dashboard model and rejects other presentation object types, while CreateUpdateModel yields an
 * optional command update followed by the toolbar state.
 */
using System;
using System.Collections.Generic;
using PrideRen.Infrastructure;
using PrideRen.Model;
using PrideRen.NextGen;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DevExpDashboard;
using static PrideRen.AlfaDevExpDashboardPresentationObject;

namespace PrideRen.NextGen.PresentationModelFactories
{
	public class DevExpDashboardModelFactory : AlfaPresObjectModelFactory
	{
		public DevExpDashboardModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory)
			: base(aPmAccessor, toolbarFactory, captionbarFactory)
		{
		}
		public override ResponseModelPart Create(AlfaControl aControl)
		{
			var aPresentationObject = aControl.PresentationObject as AlfaDevExpDashboardPresentationObject;
			// The as-cast gives null rather than throwing, so this catches both a missing
			// presentation object and one that is not a dashboard object.
			if (aPresentationObject == null)
			{
				throw new InvalidOperationException("Factory called with incorrect parameter.");
			}

			var model = new DevExpDashboardModel
			{
				IsEditMode = aPresentationObject.DashboardMode == DashboardPresentationMode.Edit,
				DashboardID = aPresentationObject.DashboardName,
				DashboardNotificationEventTypeName = PresentationEventType.DevExpressDashboard_Cmd.ToString(),
				DashboardSavedNotificationName = "dashboard_saved",
				DashboardChangedNotificationName = "dashboard_changed"
			};
			// The shared base-class properties are filled in after the dashboard-specific fields.
			SetCommonPresentationObjectProperties(model, aControl);

			return model;
		}

		/// <summary>
		/// An iterator, so nothing is built until the result is enumerated. A null command yields
		/// only the toolbar state; otherwise the update comes first, for two parts.
		/// </summary>
		public IEnumerable<ResponseModelPart> CreateUpdateModel(AlfaControl ctrl, string dashboardCommand)
		{
			var po = ctrl.PresentationObject;
			
			if(dashboardCommand != null)
			{
				var model = new DevExpDashboardUpdateModel
				{
					Command = dashboardCommand,
					Id = po.Id,
					PresentationObjectContainerID = po.GetPresentationObjectContainerId()
				};
				yield return model;
			}

			var toolbarStateModel = _toolbarFactory.CreateToolbarState(po);
			yield return toolbarStateModel;
		}
	}

}
