/*
 * Handles a save from a data-set cell. On Start, an Edit operation goes to the inherited edit
 * flow; otherwise the changed data is saved directly. A failed save either asks for confirmation
 * or falls back to the edit flow. A yes on Message_Close restores the modal event and runs the
 * semantic action. Whenever the event ends, the handler decides between a rescan and an update
 * model built from the data set.
 */
using System;
using System.Linq;
using AlfaCore;
using QuanoLix;
using MibeNor;
using MibeNor.ResourceProviders;
using MibeNor.Model.Response;
using PrideRen.NextGen.PresentationModelFactories;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.PresentationEventHandlers
{
	public class AlfaPresentationHandlerCellEdit : AlfaPresentationHandlerEdit
	{
		/// <summary>
		/// Set only on Start, so later events such as Message_Close use the data set captured then.
		/// </summary>
		AlfaPresentationDataSet? _presDs;

		public AlfaPresentationHandlerCellEdit(AlfaPresentationManager aMngr)
			: base(aMngr)
		{
		}

		public override void HandleEvent(PresentationEvent e)
		{
			// Returns true only for two or more buttons, because Skip(1).Any() needs a second one;
			// no hosting content area gives false.
			bool needToRefreshContentArea()
			{
				var contentArea = _presDs?.View?.HostingContentArea;
				if (contentArea is null)
					return false;

				return contentArea.TraverseButtons().Skip(1).Any();
			}
			curEvent = e;
			bool valid = true;
			switch (e.Type)
			{
				case PresentationEventType.Start:
					_presDs = e.Sender as AlfaPresentationDataSet;
					// For a non-data-set sender, the event is stopped and marked invalid, so the
					// final block builds no update model.
					if (_presDs == null)
					{
						valid = false;
						e.Stop = true;
					}
					else
					{
						e.CurrentObject = _presDs;
						if (e.ActionInfo != null && e.ActionInfo.Operation == ButtonOperation.Edit)
							base.HandleEvent(e);
						else if (_presDs.SaveChangedData(e, manager.BriritorServicesProvider.GetRequiredService<IUploadDownloadFileStorageProvider>()))
						{
							// Data quality rules and indicators are rescanned only when the data
							// set has a base reference.
							if (!AlfaReference.IsNullOrEmpty(_presDs.BaseReference))
							{
								_presDs.RescanDataQualityRulesBaseObject();
								_presDs.RescanIndicatorsFlexBaseObject();
							}

							e.Stop = true;
						}
						else
						{
							if (e.ActionInfo is null)
								throw new InvalidOperationException("Incorrect state: ActionInfo cannot be null.");

							if (e.ActionInfo.ShowConfirmation)
							{
								SetModalEvent(e);
								e.Type = PresentationEventType.Message_Show;
								e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNo);
							}
							else
							{
								e.Type = PresentationEventType.Start;
								base.HandleEvent(e);
							}
						}
					}
					break;
				case PresentationEventType.Message_Close:
					// The assignment gives valid the user's answer, so a No both stops the event
					// and skips the update model.
					if (valid = (bool)e.Arg)
					{
						var modalEvent = base.modalEvent;
						if (modalEvent != null)
						{
							e.Set(modalEvent, true);
							e.Type = PresentationEventType.Message_Close;
							ExecuteSemanticAction(e);
							// If the semantic action did not stop the event, it restarts as Start
							// through the inherited edit flow.
							if (!e.Stop)
							{
								e.Type = PresentationEventType.Start;
								base.HandleEvent(e);
							}
						}
					}
					else
						e.Stop = true;
					break;
				default:
					base.HandleEvent(e);
					break;
			}
			if (e.Stop)
			{
				if (valid)
				{
					SetNeedRescan(e);
					bool skipContentAreaUpdate = false;
					// For DS_UpdateData, when the content area has at most one button, the rescan
					// is dropped and the update model is told to skip the content area.
					if (e.NeedRescan && e.BaseType == PresentationEventType.DS_UpdateData && !needToRefreshContentArea())
					{
						e.NeedRescan = false;
						skipContentAreaUpdate = true;
					}
					if (!e.NeedRescan)
						_presDs.GetPresentationUpdateModel(e, skipContentAreaUpdate, manager.BriritorServicesProvider);
				}
			}	
		}
	}
}
