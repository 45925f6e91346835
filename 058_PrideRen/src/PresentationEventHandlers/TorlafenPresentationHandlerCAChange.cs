/*
 * Runs the content-area page operations (reset layout, restore, save and remove page) as a
 * two-pass confirm-then-act flow. On Start it turns the event into a yes/no question and stores it
 * as the modal event. On Message_Close it restores that event and, if the answer was yes, applies
 * the operation to the view's content-area object view. It then appends refreshed content-area and
 * toolbar response parts so the client can redraw. Both answers end by clearing the post operation
 * and stopping the event, and other event types go to the base handler.
 */
using System;
using System.Linq;
using QuanoLix;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.ContentArea;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.ResourceProviders;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.PresentationEventHandlers
{
	public class AlfaPresentationHandlerCAChange : AlfaPresentationHandler
	{
		/// <summary>
		/// Resolved once per handler instance; it builds the refresh and toolbar response parts
		/// that every confirmed operation sends back.
		/// </summary>
		private readonly ContentAreaPresentationHelper _contentAreaPresentationHelper;
		public AlfaPresentationHandlerCAChange(AlfaPresentationManager aMngr, IPresentationObject anObj)
			: base(aMngr, null)
		{
			// GetRequiredService throws when the helper is not registered, so a missing
			// registration fails here at construction.
			_contentAreaPresentationHelper = aMngr.ModelSource.ServiceProvider.GetRequiredService<ContentAreaPresentationHelper>();
		}

		public override void HandleEvent(PresentationEvent e)
		{
			// Kept in curEvent for base-class members that work on the current event.
			curEvent = e;
			switch (e.Type)
			{
				case PresentationEventType.Start:
				{
					string message = string.Empty;
					// The direct cast throws for a sender of another type; a null sender passes
					// the cast and is then caught by the null-conditional check.
					AlfaPresentationObject presentationObject = (AlfaPresentationObject)e.Sender;
					if (presentationObject?.View != null && presentationObject.View.ObjectViewForContenArea != null)
					{
						// Define messages for each scenario
						switch (e.SubType)
						{
							case ButtonOperation.CA_ResetLayout:
								message = Tr.Translate("Resetting layout will discard any changes that you might have made to it. This change is not reversible. Are you sure you want to proceed?");
								break;
							case ButtonOperation.CA_Restore:
								message = Tr.Translate("Restoring the Content Page will overwrite any changes that you might have made. This change is not reversible. Are you sure about this change?");
								break;
							case ButtonOperation.CA_SaveExpand:
								message = Tr.Translate("The changes to the content area will be saved in Briritor Expand. Are you sure you want to proceed?\r\n\r\nNote: To view the saved changes in Briritor Expand, execute the Meta Model > Reread Meta-Model functionality in Briritor Expand.");
								break;
							case ButtonOperation.CA_RemovePage:
								message = Tr.Translate("Deleting the page will completely remove it from the configuration. This change is not reversible. Are you sure you want to proceed?");
								break;
						}

						// Only the four listed subtypes set a message; any other subtype leaves it
						// empty, so the event leaves the switch without a question and without
						// reaching the base handler.
						if (!string.IsNullOrEmpty(message))
						{
							e.Type = PresentationEventType.Message_Show;
							e.EventMessage = new EventMessage(
								message,
								MessageType.Question,
								MessageBoxButtons.YesNo);
							// Queuing Message_Close brings the user's answer back into the second
							// case below, where the stored modal event is restored.
							e.CreateNextEvent(PresentationEventType.Message_Close);
							SetModalEvent(e);
							// Returning skips the final break; the event goes back to the client
							// as a Message_Show.
							return;
						}
					}
					break;
				}
				case PresentationEventType.Message_Close:
				{
					// The answer in Arg is read before e.Set applies the modal event, and
					// afterwards the type and answer are written back so they survive that
					// restore.
					bool isYes = (bool)e.Arg;
					e.Set(modalEvent, false);
					e.Type = PresentationEventType.Message_Close;
					e.Arg = isYes;
					if (isYes && e.Sender != null)
					{
						var presObject = (AlfaPresentationObject)e.Sender;
						var view = presObject.View;
						if (view != null && view.ObjectViewForContenArea != null)
						{
							switch (e.SubType)
							{
								case ButtonOperation.CA_RemovePage:
									{
										// The tab index is taken before deletion, and -1 (no tab
										// selected) is clamped to 0. Example: with tabs A, B and C
										// where C (index 2) is selected, deleting C leaves 2 tabs,
										// and Min(2, 1) = 1 selects B.
										int selectedIndex = Math.Max(0, view.ObjectViewForContenArea.TabRoot.MenuItems.IndexOf(view.ObjectViewForContenArea.GetSelectedTabButton()));
										view.ObjectViewForContenArea.DeleteSelectedPage();
										// The view is rebuilt first so that clearing and selecting
										// act on the recreated menu items.
										view.RecreateObjectView();
										view.ObjectViewForContenArea.TabRoot.MenuItems.ForEach(b => b.Selected = false);
										// Count - 1 is negative if the last page was removed, so
										// nothing is selected then.
										if (view.ObjectViewForContenArea.TabRoot.MenuItems.Count > 0)
											view.ObjectViewForContenArea.TabRoot.MenuItems[Math.Min(selectedIndex, view.ObjectViewForContenArea.TabRoot.MenuItems.Count - 1)].Select();

										// A view hosted in an explorer is refreshed in the
										// explorer's right part; otherwise it is refreshed in the
										// standalone content area.
										var specificViewHostingLocation = view.Explorer != null ? ViewHostingLocation.ExplorerRightPart : ViewHostingLocation.ContentArea;
										var refreshResponseModel = _contentAreaPresentationHelper.RefreshContentArea(view, specificViewHostingLocation);
										e.ResponseParts.Add(refreshResponseModel);

										var updateContentAreaToolbarResponse = _contentAreaPresentationHelper.UpdateContentAreaToolbar(view, true);
										e.ResponseParts.Add(updateContentAreaToolbarResponse);

										manager.UpdateBreadcrumbs(e);
										break;
									}
								case ButtonOperation.CA_ResetLayout:
									{
										// Only the selected page's layout is cleared; unlike
										// remove and restore, breadcrumbs are not updated here.
										view.ObjectViewForContenArea.ClearSelectedPageLayout();
										var specificViewHostingLocation = view.Explorer != null ? ViewHostingLocation.ExplorerRightPart : ViewHostingLocation.ContentArea;
										var refreshResponseModel = _contentAreaPresentationHelper.RefreshContentArea(view, specificViewHostingLocation);
										e.ResponseParts.Add(refreshResponseModel);

										var updateContentAreaToolbarResponse = _contentAreaPresentationHelper.UpdateContentAreaToolbar(view, true);
										e.ResponseParts.Add(updateContentAreaToolbarResponse);
										break;
									}
								case ButtonOperation.CA_Restore:
									{
										// The page name is read from the selected tab before the
										// restore, because the restore is keyed by that name.
										var tabName = AlfaObjectView.GetPageName(view.ObjectViewForContenArea.GetSelectedTabButton());
										view.ObjectViewForContenArea.RestoreOriginalPageDesign(tabName);
										var selectedPages = view.ObjectViewForContenArea.TabRoot.MenuItems;
										// If the restore left no tab selected, the first page is
										// opened so the area shows something; with no pages,
										// nothing is opened.
										if (!selectedPages.Where(b => b.Selected).Any())
										{
											if (!selectedPages.Where(b => b.Selected).Any() && selectedPages.Count > 0)
											{												
												view.ObjectViewForContenArea.OpenItem(selectedPages[0].Id);
											}
										}

										var specificViewHostingLocation = view.Explorer != null ? ViewHostingLocation.ExplorerRightPart : ViewHostingLocation.ContentArea;
										var refreshResponseModel = _contentAreaPresentationHelper.RefreshContentArea(view, specificViewHostingLocation);
										// When the refresh yields null, EmptyResponseModel.Default
										// is sent instead and the toolbar update is skipped.
										if (refreshResponseModel != null)
										{
											e.ResponseParts.Add(refreshResponseModel);

											var updateContentAreaToolbarResponse = _contentAreaPresentationHelper.UpdateContentAreaToolbar(view, true);
											if (updateContentAreaToolbarResponse != null)
											{
												e.ResponseParts.Add(updateContentAreaToolbarResponse);
											}
										}
										else
										{
											e.ResponseParts.Add(EmptyResponseModel.Default);
										}

										manager.UpdateBreadcrumbs(e);

										break;
									}
								case ButtonOperation.CA_SaveExpand:
									{
										// The customization manager is resolved on each use. After
										// saving, only the toolbar is refreshed and the content
										// area is not redrawn.
										var caCustomizationMgr = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
										caCustomizationMgr.SaveExpandChanges(view.ObjectViewForContenArea, manager.ModelSource);
										var updateContentAreaToolbarResponse = _contentAreaPresentationHelper.UpdateContentAreaToolbar(view, true);
										if (updateContentAreaToolbarResponse != null)
										{
											e.ResponseParts.Add(updateContentAreaToolbarResponse);
										}
										break;
									}
							}
						}
					}
					// This is reached on a yes or a no answer and when the sender has no
					// content-area view, and it ends the event chain in every case.
					ClearPostOperation(e);
					e.Stop = true;
					break;
				}
				default:
					base.HandleEvent(e);
					break;
			}
		}
	}
}
