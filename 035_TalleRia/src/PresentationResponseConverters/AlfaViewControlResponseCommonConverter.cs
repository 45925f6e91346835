/*
 * Copies shared control settings from server response models onto client models. Each public
 * overload fills the container id from its own source, and presentation objects also get control
 * and object ids. Both then call one helper for the fields common to every control type.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.PresentationObjectsClientModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
	static class AlfaViewControlResponseCommonConverter
	{
		internal static void SetCommonProps(AlfaControlClientModelBase aClientModel, AlfaControlModelBase aModel)
		{
			aClientModel.ContainerId = aModel.Id;
			SetTypeNeutralControlProperties(aClientModel, aModel);
		}

		internal static void SetCommonProps(PresentationObjectClientModelBase aPoClientModel, PresentationObjectModel aModel)
		{
			aPoClientModel.ContainerId = aModel.PresentationObjectContainerId;
			aPoClientModel.ControlId = aModel.ControlId;
			aPoClientModel.PresentationObjectId = aModel.Id;
			SetTypeNeutralControlProperties(aPoClientModel, aModel);
		}

		private static void SetTypeNeutralControlProperties(AlfaControlClientModelBase aClientModel, AlfaControlModelBase aModel)
		{
			aClientModel.Type = aModel.ControlModelType;
			aClientModel.Submit = aModel.Submit;
			aClientModel.Mandatory = aModel.Mandatory;
			// Visible becomes false only for an invisible model, otherwise null, so true is never
			// assigned.
			aClientModel.Visible = aModel.Invisible ? false : null;
			// Disabled is true or null, never false.
			aClientModel.Disabled = aModel.Disabled ? true : null;
			aClientModel.EventsOwnerId = aModel.EventsOwnerId;
		}
	}
}
