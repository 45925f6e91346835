/*
 * Routes one presentation event from the client to the code that serves it, as part of the partial
 * AlfaPresentationManager. HandleEventInternal first sends drag-and-drop multi events straight to
 * the current handler and registers workflow events on the workflow handler. A switch on the event
 * type then does one of three things: it answers the event in place and returns it, it installs a
 * new handler by pushing curHandler onto handlerStack and replacing it, or it rewrites the event's
 * type, sender and action info and dispatches it again through HandleEvent or HandleEventInternal.
 * Every case that breaks out of the switch, and every type without a case, ends in
 * ExecuteCurrentHandler, so whichever handler is current then also processes the event. Results go
 * back to the caller on the event object itself: as parts in ResponseParts and as flags such as
 * Stop, NeedRescan, PendingEvent and NextEvent.
 */
using MibeNor.Model.Response.AlfaControlModels;
using PrideRen.DesignSupport;
using QuanoLix;
using AlfaCore;
using MibeNor.Model;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.DataWorkbench;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.PresentationEventHandlers;
using PrideRen.PresentationObjects;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuanoLix.Cryptography;
using PrideRen.NextGen;
using MibeNor.Model.Request;
using System.IO;
using QuanoLix.Utilities;
using PrideRen.DataWorkbench;
using PrideRen.LegacyHTML;
using PrideRen.Utilities.Edits;

namespace PrideRen
{
	public partial class AlfaPresentationManager
	{
		/// <summary>
		/// Most paths return the event that was passed in, mutated in place. Some paths return a
		/// different object: the result of HandleADIFOperation, the event given back by the
		/// notification or data quality finding helpers, or the event produced by
		/// HandlePropertyGridEvent, HandleMainNavigationMenuLink, HandleDoubleClickEvent,
		/// HandleEditDependencyEvent or HandleViewControlEvents, which replace e.
		/// </summary>
		public PresentationEvent HandleEventInternal(PresentationEvent e)
		{
			// Drag-and-drop multi events skip both the workflow registration and the switch. The
			// current handler gets them directly, and ExecuteCurrentHandler at the end is not
			// reached for them.
			if (e.IsDragDropMultiEvent())
			{
				curHandler.HandleEvent(e);
				return e;
			}

			if (workflowHandler.IsWorkflowEvent(e))
			{
				// If the workflow handler is already active, a fresh handler is created and linked
				// to it through PreviousHandler. Workflows therefore nest as a chain, and the
				// running one is not overwritten by the new event.
				if (workflowHandler.IsActive)
				{
					var wh = new AlfaWorkflowHandler(this);
					wh.PreviousHandler = workflowHandler;
					workflowHandler = wh;
				}
				workflowHandler.CreateWorkflowEvent(e);
				// Activator records curHandler as it stands before the switch below may replace it
				// with a newly installed handler.
				workflowHandler.Activator = curHandler;
			}
			
			var eventType = e.Type;
			switch (eventType)
			{
				case PresentationEventType.ExecutePendingEvent:
					// Setting the type to None and adding the shared empty part answers the
					// request with nothing to render. Returning here keeps the current handler
					// from seeing it.
					e.Type = PresentationEventType.None;
					e.ResponseParts.Add(EmptyResponseModel.Default);
					return e;
				case PresentationEventType.ValidateFileViewRequest:
					return HandleFileViewValidationRequest(e);
				case PresentationEventType.PropertyGrid_Cmd:
					// The property grid helper may hand back a different event object. Whatever it
					// returns continues to the current handler.
					e = HandlePropertyGridEvent(e);
					break;
				case PresentationEventType.DesignInfo_Show:
				{
					// A design info dialog is built only when the sender is a presentation object.
					// Other senders add no part, and the event still goes on to the current
					// handler.
					if (e.Sender is AlfaPresentationObject source9)
					{
						var mergedDesignInfoMessageDialog = BriritorServicesProvider.GetRequiredService<MessageDialogFactory>().CreateDesignInfoMessageDialog(source9);
						e.ResponseParts.Add(mergedDesignInfoMessageDialog);
					}

					break;
				}
				case PresentationEventType.Matrix_LoadPage:
					HandlePresentationPageLoad(e);
					break;
				case PresentationEventType.Control_EditSearchGetDDData:
					// Edit-search dropdown data returns at once. The masthead and plain search
					// variants below break instead, so the current handler runs after them too.
					HandleEditSearchGetData(e);
					return e;
				case PresentationEventType.Control_MastHeadSearchGetDDData:
					HandleMastHeadSearchGetData(e);
					break;
				case PresentationEventType.Control_SearchGetDDData:
					HandleSearchGetData(e);
					break;
				case PresentationEventType.GP_AppLinkNavigate:
					NavigateGPAppLink(e);
					break;
				case PresentationEventType.NavigateAppLink:
					// The navigation section state is saved before the link is resolved, so the
					// stored layout reflects the moment of the click.
					SaveMainNavigationSectionState(e);
					e = HandleMainNavigationMenuLink(e);
					// When HandleMainNavigationMenuLink turns the event into another type, only
					// its NavigateUrlModel and RemovePopupModel parts are kept. The list is
					// cleared so the re-dispatch through HandleEvent starts empty, and the kept
					// parts are appended after whatever it adds. For example, [NavigateUrl, X,
					// RemovePopup] becomes [re-dispatch parts, NavigateUrl, RemovePopup], and X is
					// dropped. If the type is unchanged, break hands the link to the current
					// handler.
					if (e.Type != PresentationEventType.NavigateAppLink)
					{
						var modelParts =
							e.ResponseParts.Where(part =>
								part is NavigateUrlModel || part is RemovePopupModel).ToArray();

						e.ResponseParts.Clear();
						HandleEvent(e);

						e.ResponseParts.AddRange(modelParts);
						return e;
					}

					break;
				case PresentationEventType.OpenDataQualityFindingsSubview:
				{
					// The payload may lack these keys or hold other token types. A failure to read
					// them is logged, and a malformed request yields no findings part instead of
					// an error. Failures of the findings handler itself are passed on.
					AlfaReference baseRefAsObjectInstance = null;
					string viewName = null;
					try
					{
						var baseRef = (string)e.EventPayload["BaseObjectRef"];
						viewName = (string)e.EventPayload["ViewName"];
						if (!string.IsNullOrEmpty(baseRef))
							baseRefAsObjectInstance = new AlfaReference(baseRef);
					}
					catch (Exception exception)
					{
						QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, $"{nameof(HandleEventInternal)}: {PresentationEventType.OpenDataQualityFindingsSubview}: {exception}");
					}
					// Both a non-empty reference and a view name are required. Otherwise no
					// findings part is added, and the event simply continues to the current
					// handler.
					if (!AlfaReference.IsNullOrEmpty(baseRefAsObjectInstance) && !string.IsNullOrEmpty(viewName))
						HandleDataQualityFindingsEvent(e, baseRefAsObjectInstance, viewName);

					break;
				}
				case PresentationEventType.MainNavigationMenu_OpenItemInNewTab:
				{
					// get the destination URL and open it in a new tab
					var newTabLink = this.GetModelFactory<MainNavigationMenuModelFactory>().CreateLinkForOpenInNewTab(e.SenderId, e.SubSession);
					// The factory signals that no link could be produced by returning its shared
					// empty model. In that case the event returns with no part at all.
					if (newTabLink != EmptyResponseModel.Default)
						e.ResponseParts.Add(newTabLink);

					return e;
				}
				case PresentationEventType.UploadControlPicture:
					UploadControlPicture(e);
					return e;
				case PresentationEventType.DeleteControlPicture:
					DeleteControlPicture(e);
					return e;
				case PresentationEventType.Navigate_OpenWorkSpace:
				case PresentationEventType.Navigate_OpenGraphicView:
				case PresentationEventType.Navigate_OpenObjectView:
				case PresentationEventType.Navigate_OpenReportView:
				case PresentationEventType.Navigate_Explorer:
				case PresentationEventType.Navigate_BusinessFunction:
				case PresentationEventType.Navigate_OpenGuidedDataView:
				case PresentationEventType.Navigate_OpenDataWorkbench:
				case PresentationEventType.Design_CustomizeReport:
					// App.ExecuteNavigationEvent may already add its own NavigateUrlModel. Only
					// when none exists is one built here from NavigationTarget and Arg; an Arg
					// that is not a string is passed as null.
					App.ExecuteNavigationEvent(e);
					if (!e.ResponseParts.OfType<NavigateUrlModel>().Any())
					{
						var navModel = NavigateUrlModelFactory.Create(null, e.NavigationTarget, e.Arg as string);
						e.ResponseParts.Add(navModel);
					}

					// The title lookup is taken before CreatePageModel runs, so a title is
					// appended later only if none existed at this point. The first navigation
					// part's URL is recorded as a breadcrumb step.
					var navModelPart = e.ResponseParts.OfType<NavigateUrlModel>().FirstOrDefault();
					var pageTitle = e.ResponseParts.OfType<PageTitleModel>().FirstOrDefault();
					if (pageTitle == null)
						PageTitleModelFactory.Create(App);
					if (navModelPart != null)
						App.Breadcrumb.AddStep(navModelPart.Url, App);

					// Same-window navigation returns with just the navigation parts. Every other
					// target also receives a full page model and, when needed, a freshly created
					// page title.
					if (e.NavigationTarget == NavigationTargetOptions.SameWindow)
						return e;

					CreatePageModel(e);
					if (pageTitle == null)
						e.ResponseParts.Add(PageTitleModelFactory.Create(App));
					return e;
				case PresentationEventType.Design_RunApplication:
					// Running the application first goes through main-navigation link handling,
					// which may replace e. It then follows the navigation steps above, except that
					// no breadcrumb step is recorded.
					e = HandleMainNavigationMenuLink(e);
					App.ExecuteNavigationEvent(e);
					if (!e.ResponseParts.OfType<NavigateUrlModel>().Any())
						e.ResponseParts.Add(NavigateUrlModelFactory.Create(null, e.NavigationTarget, e.Arg as string));
					var navModelPart1 = e.ResponseParts.OfType<NavigateUrlModel>().FirstOrDefault();
					var pageTitle1 = e.ResponseParts.OfType<PageTitleModel>().FirstOrDefault();

					if (e.NavigationTarget == NavigationTargetOptions.SameWindow)
						return e;

					CreatePageModel(e);
					if (pageTitle1 == null)
						e.ResponseParts.Add(PageTitleModelFactory.Create(App));
					return e;
				case PresentationEventType.Navigate_ExpandDesigner:
					// Expanding the designer takes exactly the same path as the navigation cases
					// above, breadcrumb step included.
					App.ExecuteNavigationEvent(e);
					if (!e.ResponseParts.OfType<NavigateUrlModel>().Any())
					{
						var navModel = NavigateUrlModelFactory.Create(null, e.NavigationTarget, e.Arg as string);
						e.ResponseParts.Add(navModel);
					}

					var navModelPart2 = e.ResponseParts.OfType<NavigateUrlModel>().FirstOrDefault();
					var pageTitle2 = e.ResponseParts.OfType<PageTitleModel>().FirstOrDefault();
					if (pageTitle2 == null)
						PageTitleModelFactory.Create(App);
					if (navModelPart2 != null)
						App.Breadcrumb.AddStep(navModelPart2.Url, App);

					if (e.NavigationTarget == NavigationTargetOptions.SameWindow)
						return e;

					CreatePageModel(e);
					if (pageTitle2 == null)
						e.ResponseParts.Add(PageTitleModelFactory.Create(App));
					return e;
				case PresentationEventType.Navigate_OpenBookmark:
				{
					//open bookmark
					AppBookMark bkm = null;
					bool bExist = true;
					// Without an operation target there is no bookmark to open. The break passes
					// the event to the current handler unchanged.
					if (e.HtmlOperation == null || string.IsNullOrWhiteSpace(e.HtmlOperation.Target))
						break;
					var ar = new AlfaReference(e.HtmlOperation.Target);

					(bExist, bkm) = App.CheckBookmarkExists(ar);

					if (bExist)
						App.ExecuteNavigationEvent(e);
					else
					{
						// A missing bookmark is not opened. Instead, a Yes/No confirmation is
						// queued as PendingEvent. Its DeleteObject button targets the stale
						// bookmark as a transaction on the base instance, asks for no second
						// confirmation and rescans afterwards. Stop ends further processing of the
						// original event.
						var eConfimarion = new PresentationEvent();
						eConfimarion.Type = PresentationEventType.Action;
						eConfimarion.SubType = ButtonOperation.YesNo;
						var strMessage = String.Format(Tr.Translate(AlfaUIControlTexts.FavoriteItemMissing.GetDescription()), bkm.Caption, bkm.View);
						eConfimarion.EventMessage = new EventMessage(strMessage);

						var btnOpereation = new AlfaButton(ButtonOperation.DeleteObject);
						btnOpereation.Transaction = true;
						btnOpereation.Reference = bkm.BookmarkRef;
						btnOpereation.ApplyTo = "BaseInstance";
						eConfimarion.ActionInfo = new AlfaActionInfo(btnOpereation);
						eConfimarion.ActionInfo.ShowConfirmation = false;

						eConfimarion.ActionInfo.Name = "&Delete";
						eConfimarion.ActionInfo.Reference = bkm.BookmarkRef;
						eConfimarion.ActionInfo.RescanAfterExecution = true;
						eConfimarion.Sender = App.MastheadClient;
						e.PendingEvent = eConfimarion;
						e.Stop = true;
					}
					break;
				}
				case PresentationEventType.StartupNavigationForExternalAccess:
				{
					// Arg must carry the bookmark itself. Any other value, or none, throws
					// InvalidOperationException.
					var bookmark = e.Arg as AppBookMark;
					if (bookmark == null) throw new InvalidOperationException("Bookmark is null while handling " + PresentationEventType.StartupNavigationForExternalAccess);

					// Enxtractory external access parmaters
					if (bookmark.BookmarkRef.IsEmpty && !(string.IsNullOrWhiteSpace(bookmark.Guid)))
					{
						try{
							var extbkmrk = App.GetWebMessageByGuid(bookmark.Guid);
							extbkmrk.AccessType = bookmark.AccessType;
							extbkmrk.UserType = bookmark.UserType;
							extbkmrk.UserName = bookmark.UserName;
							extbkmrk.UseRecipientProfile = bookmark.UseRecipientProfile;
							extbkmrk.Culture = App.ModelSource.MMCulture;
							bookmark = extbkmrk;
						}catch(Exception ex){
							// A failed lookup turns the event into a stopped Message_Show that
							// carries the exception, and any follow-up button operation is
							// cancelled. It returns before Clear and Reset run, so the existing
							// session is left intact.
							e.Stop = true;
							e.Type = PresentationEventType.Message_Show;
							e.EventMessage = new EventMessage(ex);
							if (e.ActionInfo != null)
								e.ActionInfo.NextOperation = ButtonOperation.NoOperation;
							e.Message = ex.Message;
							e.Exception = ex;
							return e;
						}
					}

					// Clear and App.Reset run before InitExternalAccess, so the external session
					// starts from empty state. The browser is then sent to the external bookmark
					// URL with SameWindowReplace, which replaces the current page.
					Clear();
					App.Reset();
					try
					{
						App.InitExternalAccess(bookmark);
						var navModel = NavigateUrlModelFactory.Create(null, NavigationTargetOptions.SameWindowReplace, App.ExternalBookmark.BookmarkUrl);
						e.ResponseParts.Add(navModel);
						return e;
					}
					catch (Exception ex)
					{
						// A failure here comes after the session state was already reset. The same
						// message event is built, but break lets it continue to the current
						// handler instead of returning.
						e.Stop = true;
						e.Type = PresentationEventType.Message_Show;
						e.EventMessage = new EventMessage(ex);
						if (e.ActionInfo != null)
							e.ActionInfo.NextOperation = ButtonOperation.NoOperation;
						e.Message = ex.Message;
						e.Exception = ex;
						break;
					}
				}
				case PresentationEventType.MainAppToolbarClick:
					HandleMainAppToolbarClick(e);
					break;
				#region ContentArea specific events

				case PresentationEventType.CTRL_ClearControlValues:
				{
					// Values are cleared only when the sender is a control. Stop is set in every
					// case, and the event returns without reaching the current handler.
					if (e.Sender is AlfaControl)
					{
						AlfaControl c = (AlfaControl)e.Sender;
						c.View.ClearControlValues(c);
					}

					e.Stop = true;
					return e;
				}
				case PresentationEventType.ObjectView_OpenItem:
				{
					if (e.Sender != null)
					{
						var sender = e.Sender as AlfaView;
						if (sender != null)
						{
							if (sender.ObjectViewForContenArea != null)
							{
								// The item is opened by button id before the hostLocation
								// attribute decides which hosting model to send. If the attribute
								// is missing, cannot be parsed, or names any other location, part
								// stays null and nothing is added.
								sender.ObjectViewForContenArea.OpenItem(e.ButtonId);
								var hostLocation = e.GetEventAttribute("hostLocation");

								if (!String.IsNullOrEmpty(hostLocation) &&
									Enum.TryParse(hostLocation, out ViewHostingLocation hl))
								{
									ResponseModelPart part = null;
									switch (hl)
									{
										case ViewHostingLocation.ContentArea:
											part = this.GetModelFactory<ViewHostingModelFactory>().Create(sender, hl);
											break;
										case ViewHostingLocation.ExplorerRightPart:
											// For the explorer's right part, the right view of the
											// first explorer in App.CurrentView is hosted under an
											// id derived from that explorer's id. With no
											// explorer, nothing is sent.
											var curExplorer = App.CurrentView.GetFirstExplorer();
											if (curExplorer != null)
											{
												part = this.GetModelFactory<PresentationExplorerModelFactory>()
													.CreateRightPartHostingModel(curExplorer.RightView,
														PresentationExplorerModel.GetRightViewHostingId(curExplorer.Id));
											}

											break;
									}

									if (part != null)
									{
										e.ResponseParts.Add(part);
										var toolbarModelPart = UpdateCAToolbar(sender, e.Type != PresentationEventType.ObjectView_OpenItem);
										if (toolbarModelPart != null)
											e.ResponseParts.Add(toolbarModelPart);
										// Breadcrumbs are updated only for content-area hosting,
										// not when the item opens in an explorer's right part.
										if (hl != ViewHostingLocation.ExplorerRightPart)
											UpdateBreadcrumbs(e);
									}
								}
							}
						}
					}
					return e;
				}
				case PresentationEventType.ContentArea_ChangePageCaption:
				{
					if (e.Sender != null)
					{
						var sender = e.Sender as AlfaView;
						if (sender != null)
						{
							if (sender.ObjectViewForContenArea != null)
							{
								// Both PageName and PageCaption must be non-empty; otherwise the
								// client receives only the empty model. The hosting location
								// becomes ExplorerRightPart when the view sits in an explorer, and
								// ContentArea otherwise.
								var pageName = (string) e.EventPayload["PageName"];
								var pageCaption = (string)e.EventPayload["PageCaption"];
								if (!string.IsNullOrEmpty(pageName) && !string.IsNullOrEmpty(pageCaption))
								{
									ViewHostingLocation hl = ViewHostingLocation.ContentArea;
									if (sender.Explorer != null)
										hl = ViewHostingLocation.ExplorerRightPart;

									AlfaObjectView obView = sender.ObjectView;
									// Only an entry of type Page with exactly this name is renamed
									// and saved through the customization manager. When no entry
									// matches, the content area is still refreshed, showing
									// unchanged captions.
									AlfaViewEntry vEntry = obView.ObjectViewDef.Entries
										.Find(p => p.Name == pageName && p.Type == AlfaViewEntry.Types.Page);
									if (vEntry != null)
									{
										CA_CustomizationManager mgr = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();

										vEntry.Caption = pageCaption;
										mgr.SaveObjectDefinition(obView.ObjectViewDef, obView);
									}

									var part = RefreshContentArea(sender, hl);
									e.ResponseParts.Add(part);
								}
								else
								{
									e.ResponseParts.Add(EmptyResponseModel.Default);
								}
							}
						}
					}

					return e;
				}
				case PresentationEventType.ContentArea_FetchItemContent:
				{
					var sender = e.Sender as AlfaView;
					// A sender that is not a view hosting a content area returns with no response
					// parts.
					if (sender == null || sender.ObjectViewForContenArea == null)
						return e;

					AlfaButton contentAreaItemButton = sender.ObjectView.FindButtonByID(e.ButtonId);
					// An unknown button id is answered with the empty model, so the client still
					// gets a reply.
					if (contentAreaItemButton == null)
					{
						e.ResponseParts.Add(EmptyResponseModel.Default);
						return e;
					}

					// GetOrAddContentAreaItemView returns the item's view and its parent view as a
					// pair. A null view means there is nothing to render, and the event returns
					// without parts.
					var addOrFindGetItemViews = sender.ObjectViewForContenArea.GetOrAddContentAreaItemView(contentAreaItemButton);
					var contentAreaItemView = addOrFindGetItemViews.Item1;
					var contentAreaItemViewParent = addOrFindGetItemViews.Item2;

					if (contentAreaItemView == null)
						return e;
					// The cancellation token is checked before the item view is prepared; a
					// cancelled request ends the dispatch with OperationCanceledException.
					// Violated data quality rules are loaded only when the item view has a base
					// reference.
					ms?.CancelToken.ThrowIfCancellationRequested();
					contentAreaItemView.HostingView = sender;
					if (!AlfaReference.IsNullOrEmpty(contentAreaItemView.BaseReference))
						contentAreaItemView.ViolatedDataQualityRules =
							ms.DataQualityManager.GetViolatedDataQualityRules(contentAreaItemView.BaseReference);

					/* Passing "propertygroup" info as ContextArgs is used on the Client side to render only properties list.
						 Property group context has to be the last argument of the ContextArgs string.
						 "|" is the delimiter, for example: "propertygroup:mygroup|targetpropertieskey:myKey|targetbaseref:myRef".
					 */
					if (contentAreaItemView.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.PropertyGroup &&
					    !string.IsNullOrEmpty(sender.ContextArgs) && sender.ContextArgs.Contains("argtargetpropertieskey"))
					{
						// Only the first segment of sender.ContextArgs that splits into exactly
						// two pieces, with the key argtargetpropertieskey, is copied. It is
						// appended with a "|" separator when the item view already has arguments.
						// For example, sender args "p:g|argtargetpropertieskey:k" and item args
						// "a:b" give "a:b|argtargetpropertieskey:k".
						foreach (var s in new AlfaStrArray(sender.ContextArgs, "|"))
						{
							var keyValue = new AlfaStrArray(s, ":");
							if (keyValue.Count == 2 && keyValue[0] == "argtargetpropertieskey")
							{
								if(!String.IsNullOrEmpty(contentAreaItemView.ContextArgs))
								  contentAreaItemView.ContextArgs += "|";
								contentAreaItemView.ContextArgs += s;
								break;
							}
						}
					}
			
					// For an item whose base reference is user-global, the content area's
					// ShowGlobalFilter button, if present, is enabled, shown and given its current
					// icon. A toolbar state part is then sent so the client redraws the toolbar.
					if (contentAreaItemView.IsBaseReferenceUserGlobal())
					{
						var globalViewToolbar = sender.ObjectViewForContenArea.Toolbar;

						if (globalViewToolbar != null)
						{
							var b = globalViewToolbar.Buttons
								.Find(bt => bt.Operation == ButtonOperation.ShowGlobalFilter);
							
							if (b != null)
							{
								b.Enabled = true;
								b.Visible = true;
								b.Picture = sender.ObjectViewForContenArea.GetShowGlobalFilterButtonIcon();
							}
						}
						
						var toolbarState = this.GetModelFactory<ContentAreaModelFactory>().CreateToolbarState(sender);
						if (toolbarState != null)
						{
							e.ResponseParts.Add(toolbarState);
						}
					}

					// The item model is built last, after the view's hosting view, rules, context
					// arguments and toolbar have been set.
					UpdateContentItemModel(e, contentAreaItemButton, sender, contentAreaItemView, contentAreaItemViewParent);
					return e;
				}
				case PresentationEventType.CA_KeepConfig:
				{
					if (e.Sender != null)
					{
						var sender = e.Sender as AlfaView;
						if (sender != null)
						{
							if (sender.ObjectViewForContenArea != null)
							{
								ViewHostingLocation hl = ViewHostingLocation.ContentArea;
								if (sender.Explorer != null)
									hl = ViewHostingLocation.ExplorerRightPart;

								// The content area's current definition is kept through the
								// customization manager. The refreshed content area is then sent
								// for the location derived from whether the view sits in an
								// explorer.
								CA_CustomizationManager mgr = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
								mgr.KeepDefinition(sender.ObjectViewForContenArea);

								var updatePageModel = RefreshContentArea(sender, hl);
								e.ResponseParts.Add(updatePageModel);
							}
						}
					}
					return e;
				}
				case PresentationEventType.CA_UpdateConfig:
				{
					if (e.Sender != null)
					{
						var sender = e.Sender as AlfaView;
						if (sender != null)
						{
							if (sender.ObjectViewForContenArea != null)
							{
								ViewHostingLocation hl = ViewHostingLocation.ContentArea;
								if (sender.Explorer != null)
									hl = ViewHostingLocation.ExplorerRightPart;

								// Same as CA_KeepConfig, except that the customization manager
								// updates the definition instead of keeping it before the refresh.
								CA_CustomizationManager mgr = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
								mgr.UpdateDefinition(sender.ObjectViewForContenArea);
								var updatePageModel = RefreshContentArea(sender, hl);
								e.ResponseParts.Add(updatePageModel);
							}
						}
					}
					return e;
				}

				case PresentationEventType.CA_SaveClientLayoutSettings:
				{
					if (e.Sender != null)
					{
						var sender = e.Sender as AlfaView;
						if (sender != null)
						{
							if (sender.ObjectViewForContenArea != null)
							{
								// The client layout settings are saved from the event before the
								// toolbar state is rebuilt, so the toolbar reflects the saved
								// layout.
								sender.ObjectViewForContenArea.SaveClientCustomSettings(e);
								var toolbarModelPart = UpdateCAToolbar(sender, true);

								if (toolbarModelPart != null)
									e.ResponseParts.Add(toolbarModelPart);

								// CA_CustomizationManager.IdSeed was reset to zero in this event processing, causing 
								// failed object view navigation with direct link. PageHolder horizontal layouts had their display mode changed from 'left' to 'top'.
								// That looked like saving config was not working.
								// This entry has been added to resolve this problem.
								if (e.ResponseParts.Count == 0)
									e.ResponseParts.Add(EmptyResponseModel.Default);
							}
						}
					}

					return e;
				}
				#endregion ContentArea specific events

				case PresentationEventType.Explorer_ShowSearchPage:
				{
					((AlfaPresentationExplorer) e.Sender).CreateSearchPage();
					return e;
				}

				case PresentationEventType.Workflow_Empty:
				{
					// An empty workflow only needs a rescan, and the current handler is skipped.
					RescanObjects(e);
					return e;
				}

				case PresentationEventType.InplaceSelector_Show:
				{
					ShowInplaceSelector(e);
					return e;
				}

				case PresentationEventType.InplaceSelector_Close:
				{
					CloseInplaceSelector(e);
					return e;
				}
				case PresentationEventType.Diagram_Close:
				{
					// When the open-diagram handler is not current, the close is handled here: the
					// sender's instance rights are read and the objects are rescanned. When that
					// handler is current, break lets it process the close itself.
					if (!(curHandler is AlfaPresentationHandlerOpenDiagram))
					{
						if (e.Sender != null)
							ms.RightsManager.GetInstanceRights(e.Sender.BaseReference);
						RescanObjects(e);
						return e;
					}
					break;
				}
				case PresentationEventType.DropExternalObject:
				{
					AlfaPresentationHandler handler = null;
					try
					{
						// The before and after hooks surround handler creation. An exception from
						// any of the three steps becomes a stopped message event, and the handler
						// stack is left untouched.
						BeforeDropExternalObjectEvent(e);
						handler = CreateActionPresentationHandler(e);
						AfterDropExternalObjectEvent(e);
					}
					catch (Exception ex)
					{
						e.Stop = true;
						e.Type = PresentationEventType.Message_Show;
						e.EventMessage = new EventMessage(ex);
						if (e.ActionInfo != null)
							e.ActionInfo.NextOperation = ButtonOperation.NoOperation;
						e.Message = ex.Message;
						e.Exception = ex;
						return e;
					}

					// Only after all three steps succeed is the previous handler saved on
					// handlerStack and the new one made current, so ExecuteCurrentHandler at the
					// end runs it.
					handlerStack.Push(curHandler);
					curHandler = handler;
					break;
				}
				case PresentationEventType.DoubleClick:
					e = HandleDoubleClickEvent(e);
					return e;
				case PresentationEventType.EditDependency:
					e = HandleEditDependencyEvent(e);
					return e;
				case PresentationEventType.DrillDown_Request:
					HandleDrillDownRequest(e);
					return e;
				case PresentationEventType.DS_CellNavigation:
					// While a wizard is active, cell navigation is not executed here but left to
					// the current handler.
					if (!IsWizardActive)
					{
						ExecuteDsCellNavigation(e);
						return e;
					}
					break;
				case PresentationEventType.CustomizeView_Show:
				{
					// The customize handler becomes current, and the event is re-typed to Start in
					// the wizard test mode. It therefore reaches that handler as its starting
					// event.
					AlfaPresentationHandler handler = new AlfaPresentationHandlerCustomize(this);

					handlerStack.Push(curHandler);
					curHandler = handler;
					e.TestMode = AlfaViewTestMode.CustomizeWizard;
					e.Type = PresentationEventType.Start;
					break;
				}
				case PresentationEventType.Action:
				{
					AlfaPresentationHandler handler;
					switch (e.SubType)
					{
						case ButtonOperation.PageNext:
						case ButtonOperation.PagePrevious:
						case ButtonOperation.PageTop:
						case ButtonOperation.PageBottom:
						case ButtonOperation.CreateChild:
						case ButtonOperation.AddChild:
						case ButtonOperation.Copy:
						case ButtonOperation.Refresh:
						case ButtonOperation.Delete:
							// Paging, child creation, copy, refresh and delete are preprocessed
							// first. A null result stops the event at once. Otherwise the
							// preprocessed event replaces e before an action handler is built for
							// it and installed.
							PresentationEvent eMove = PreprocessMoveEvent(e);
							if (eMove == null) return e;
							e = eMove;
							AlfaPresentationHandler actionHandler = CreateActionPresentationHandler(e);

							handlerStack.Push(curHandler);
							curHandler = actionHandler;
							break;
						case ButtonOperation.EditDependency:
							// A sender that is not a presentation object returns untouched.
							// Otherwise the event is rewritten into a Create action on App. An
							// empty reference in Arg still returns, but only after this rewrite.
							// Arg must not be null, since ToString is called on it.
							if (!(e.Sender is AlfaPresentationObject)) return e;
							e.Sender = App;
							e.Type = PresentationEventType.Action;
							e.SubType = ButtonOperation.Create;
							var objectInstanceRef = new AlfaReference(e.Arg.ToString());
							if (AlfaReference.IsNullOrEmpty(objectInstanceRef)) return e;
							// The class is found from the class id inside the reference. A
							// transactional system button opens the PRJDPND_Editor view with
							// edit-after-create on the instance loaded for that reference. After
							// HandleEvent dispatches it, the outer flow still reaches
							// ExecuteCurrentHandler.
							var AlfaClassName = App.ModelSource.FindClassById(objectInstanceRef.ClassId).Name;
							var editDependency = new AlfaButton(AlfaClassName);
							editDependency.Operation = ButtonOperation.System;
							editDependency.ApplyTo = AlfaButton.SystemActionName;
							editDependency.View = "PRJDPND_Editor";
							editDependency.Transaction = true;
							editDependency.EditAfterCreate = true;
							e.ActionInfo = new AlfaActionInfo(editDependency);
							var dependencyClass = App.ModelSource.FindClassByName(AlfaClassName);
							e.ActionInfo.Instance = App.ModelSource.GetInstance(objectInstanceRef);
							HandleEvent(e);
							break;
						case ButtonOperation.RunWeBIZSearch:
						case ButtonOperation.Add:
						case ButtonOperation.Remove:
						case ButtonOperation.Workflow_Create:
						case ButtonOperation.System:
						case ButtonOperation.BackExplorerCommand:
						case ButtonOperation.NextExplorerCommand:
						case ButtonOperation.UpExplorerCommand:
						case ButtonOperation.WizardCommand:
						case ButtonOperation.WizardCommand_Cancel:
						case ButtonOperation.WizardCommand_Previous:
						case ButtonOperation.WizardCommand_Next:
						case ButtonOperation.WizardCommand_Save:
						case ButtonOperation.WizardCommand_Finish:
						case ButtonOperation.WizardCommand_Lock:
							// These operations install a fresh action handler without the move
							// preprocessing.
							actionHandler = CreateActionPresentationHandler(e);

							handlerStack.Push(curHandler);
							curHandler = actionHandler;
							break;
						case ButtonOperation.Tree_ExpandAll:
						case ButtonOperation.Tree_CollapseAll:
						case ButtonOperation.Tree_Rescan:
							// Tree commands are executed by the sender's own tree logic with
							// NeedRescan set, and the event then passes to the current handler.
							e.NeedRescan = true;
							e.Sender.ExecuteTreeEvent(e);
							break;

						case ButtonOperation.StartWizard:
						case ButtonOperation.WizardEdit:
						case ButtonOperation.ReviewWizard:
							// A second wizard is refused with a translated exception unless the
							// server options allow stacked wizards.
							if (IsWizardActive && !ms.Alias.ServerOptions.StackedWizards)
								throw new PrideRenException(Tr.Translate("A wizard is already running. A second wizard cannot be started."));
				
							actionHandler = CreateActionPresentationHandler(e);
							
							handlerStack.Push(curHandler);
							curHandler = actionHandler;
							break;
						case ButtonOperation.Collaborate:
							// The sender must be a presentation object, or the cast throws. A view
							// stands for itself; any other object is replaced by its view, which
							// becomes the event sender. The collaboration object is then created
							// from the reference stored in that view's settings.
							AlfaPresentationObject source1 = ((AlfaPresentationObject) e.Sender);
							AlfaView sender = null;
							if (e.Sender is AlfaView)
							{
								sender = (AlfaView) e.Sender;
							}
							else
							{
								sender = ((AlfaPresentationObject) e.Sender).View;
							}

							e.Sender = sender;

							ViewSettings viewSettings = sender.ReadSettings();
							sender.CreateCollaborationPO(viewSettings.CollaborationRef);
							break;
						case ButtonOperation.ADIFActivateWorkflow:
						case ButtonOperation.ADIFGotoTopActivity:
						case ButtonOperation.ADIFGotoBottomActivity:
							actionHandler = CreateActionPresentationHandler(e);
							
							handlerStack.Push(curHandler);
							curHandler = actionHandler;
							break;

						case ButtonOperation.ADIFSwitchEndlessLoopOnOff:
							// If HandleADIFOperation returns an event whose type is neither None
							// nor the incoming type, that event is processed and returned in place
							// of e, with its type reset to None. Otherwise break continues with e.
							var response = HandleADIFOperation(e);

							if (response != null && response.Type != PresentationEventType.None && response.Type != e.Type)
							{
								HandlePresentationResponse(response);
								response.Type = PresentationEventType.None;
								return response;
							}

							break;
						case ButtonOperation.ADIFPauseWorkflow:
							actionHandler = CreateActionPresentationHandler(e);
							
							handlerStack.Push(curHandler);
							curHandler = actionHandler;
							break;
						case ButtonOperation.ADIF_Log:
							ShowADIFLog(e);
							break;
						case ButtonOperation.CreateBookmark:
						{
							// For BaseInstance we do not have report def available in app.CurrentView so we create a bookmark here.
							if (!(e.Sender is AlfaPresentationObject source)) return e;
							
							// The bookmark built for the source is serialized to XML and stored as
							// CONTENT on a new instance of the bookmark class. The event becomes a
							// Create action on App whose system button opens the bookmark editor
							// with edit-after-create, and HandleEvent dispatches it.
							string strXML = QuanoLix.XmlSerializableUtils.WriteXmlContent(App.CreateBookmark(source));

							var alfaClass = App.ModelSource.FindClassByName(AppBookMark.BookmarkClass);

							e.Sender = App;
							e.Type = PresentationEventType.Action;
							e.SubType = ButtonOperation.Create;
	
							var bookmarkEditor = new AlfaButton(AppBookMark.BookmarkClass);
							bookmarkEditor.Operation = ButtonOperation.System;
							bookmarkEditor.ApplyTo = AlfaButton.SystemActionName;
							bookmarkEditor.View = AppBookMark.BookmarkClass_Editor;
							bookmarkEditor.Transaction = true;
							bookmarkEditor.ClassName = AppBookMark.BookmarkClass;
							bookmarkEditor.EditAfterCreate = true;

							e.ActionInfo = new AlfaActionInfo(bookmarkEditor);
							e.ActionInfo.Instance = App.ModelSource.CreateInstance(alfaClass);
							ms.Context.PutValue(e.ActionInfo.Instance, "CONTENT", strXML);
							HandleEvent(e);
							break;
						}
						case ButtonOperation.ShowLegend:
							ShowLegend(e);
							break;
						case ButtonOperation.ShowViewFilter:
							ShowViewFilter(e);
							break;
						case ButtonOperation.RescanIndicators:
							RescanIndicators(e);
							break;
						case ButtonOperation.DataWorkbenchSwitchVisualization:
						{
							if (e.Sender != null)
							{
								if (e.Sender is AlfaPresentationObject po)
								{
									AlfaView view = po.View;
									PrideRen.DataWorkbench.AlfaDataWorkbench dataWorkbench = null;
									// Only views whose definition is owned by a data workbench are
									// switched. For any other view, break leaves the subtype
									// switch, so the event goes on to the current handler instead
									// of returning.
									if (view is not null && view.ViewDef != null && view.ViewDef.OwnerTag != null 
									    && view.ViewDef.OwnerTag is PrideRen.DataWorkbench.AlfaDataWorkbench)
										dataWorkbench =(PrideRen.DataWorkbench.AlfaDataWorkbench)view.ViewDef.OwnerTag;
									else
										break;

									var btn = po.FindButtonById(e.ButtonId);

									// The clicked button is turned into a plain Action so the
									// recursive dispatch treats it as an ordinary action. Its
									// original name is kept, to detect a change and to find the
									// content item again afterwards.
									e.SubType = ButtonOperation.Action;
									btn.Operation = ButtonOperation.Action;
									btn.Type = AlfaButtonType.Action;

									var btnName = btn.Name;
				
									// In a guided list, the command argument is rebuilt from the
									// workbench's current perspective type; chart perspectives
									// also pass their chart type. When changes are persisted, a
									// reversible action is pushed first. Other view types keep the
									// argument already stored in the button's View.
									if (view.ViewType == AlfaViewType.GuidedList)
									{
										if (dataWorkbench.PersistChanges)
											App.ReversibleActionStack.Push(new DwbReversibleAction(dataWorkbench));

										if (dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
											btn.View = PrideRen.DataWorkbench.AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(PrideRen.DataWorkbench.AlfaDataWorkbench.EventType.OnSwitchToDataSet);
										else if (dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataQuality)
											btn.View = PrideRen.DataWorkbench.AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(PrideRen.DataWorkbench.AlfaDataWorkbench.EventType.OnSwitchToDataQuality);
										else if (dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.PortfolioReport)
											btn.View = PrideRen.DataWorkbench.AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(PrideRen.DataWorkbench.AlfaDataWorkbench.EventType.OnSwitchToPortfolioReport);
										else if (dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Gantt)
											btn.View = PrideRen.DataWorkbench.AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(PrideRen.DataWorkbench.AlfaDataWorkbench.EventType.OnSwitchToGantt);
										else if (dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Kanban)
											btn.View = PrideRen.DataWorkbench.AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(PrideRen.DataWorkbench.AlfaDataWorkbench.EventType.OnSwitchToKanban);
										else if (dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Card)
											btn.View = PrideRen.DataWorkbench.AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(PrideRen.DataWorkbench.AlfaDataWorkbench.EventType.OnSwitchToCard);
										else if (dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Chart)
										{
											var chartType = ((DataWorkbenchBusinessChartDef)dataWorkbench.CurrentPerspective).ChartType;
											btn.View = PrideRen.DataWorkbench.AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(PrideRen.DataWorkbench.AlfaDataWorkbench.EventType.OnSwitchToChart, chartType);
										}
									}

									// Reset the button name back to show periodized values on after the visualization switch
									var commandArg = PrideRen.DataWorkbench.AlfaDataWorkbench.ParseContItemVisualizeMenuCommandArgument(btn.View);
									btn.View = "";
									btn.Name = commandArg.Item1.ToString();
									if (!String.IsNullOrEmpty(commandArg.Item2))
										btn.Tag1 = commandArg.Item2;

									btn.RescanAfterExecution = false;
									e.ActionInfo = new AlfaActionInfo(btn);
									e.Sender = po;
									HandleEventInternal(e);
									// Clear the response, if the perspective was successfully switched and the ButtonToolbarChanged
									// is the only response part left then go ahead with re-rendering the visualizer
									// else if the switch failed then abort switching
									var removeToolbarChangedResponse = e.ResponseParts.FirstOrDefault(x => x is ButtonToolbarChanged && ((ButtonToolbarChanged)x).Reference == btn.Reference);
									// Responses from the recursive dispatch are dropped after the
									// lookup above.
									e.ResponseParts.Clear();

									// If the button name changed and no toolbar-changed part came
									// back, break abandons the switch. The subtype switch is left
									// with the response list empty.
									if (btnName != btn.Name && removeToolbarChangedResponse == null)
									{
										break;
									}

									// On success, the view returns to a default list and the event
									// is re-typed as a content fetch, so UpdateContentItemModel
									// rebuilds the item. The button is looked up in the hosting
									// content area under its original name.
									view.ViewType = AlfaViewType.DefaultList;
									e.Type = PresentationEventType.ContentArea_FetchItemContent;
									var updatedBtn = view.HostingContentArea.FindButtonByID(btnName);
									UpdateContentItemModel(e, updatedBtn, view.HostingContentArea.View, view, null);
								}
							}
							
							return e;
						}
						case ButtonOperation.ShowGlobalFilter:
							ShowGlobalFilter(e);
							break;
						case ButtonOperation.CustomizeDWColumns:
							ShowCustomizeDWColumnsPane(e);
							break;
						case ButtonOperation.CustomizeDSColumns:
							ShowCustomizeDSColumnsPane(e);
							break;
						case ButtonOperation.ReportViewContentItemCommand:
							actionHandler = CreateActionPresentationHandler(e);

							handlerStack.Push(curHandler);
							curHandler = actionHandler;
							break;
						case ButtonOperation.UserSettings:
							ShowUserSettingsPane(e);
							break;
						case ButtonOperation.UserPersonalInfo:
							ShowUserPersonalInfoPane(e);
							break;
						case ButtonOperation.CustomizeBusinessChartSettings:
							ShowCustomizeBusinessChartSettingsPane(e);
							break;
						case ButtonOperation.CustomizeDataQualitySettings:
							ShowCustomizeDataQualitySettingsPane(e);
							break;
						case ButtonOperation.CustomizeGanttSettings:
							ShowCustomizeGanttSettingsPane(e);
							break;
						case ButtonOperation.CustomizePortfolioReportSettings:
							ShowPortfolioSettingsPane(e);
							break;
						case ButtonOperation.CustomizeKanbanSettings:
							ShowCustomizeKanbanSettingsPane(e);
							break;
						case ButtonOperation.CustomizeCardSettings:
							ShowCardSettingsPane(e);
							break;
						case ButtonOperation.Design_POSettings:
							ShowDisgnPOSettingsSubView(e);
							break;
						case ButtonOperation.InsertContentAreaItem:
							AlfaView av;
							ViewHostingLocation hl;
							ResponseModelPart part;
							ConenteAreaToolbarStateModel toolbarModelPart;
							if (e.Sender != null)
							{
								av = ((AlfaPresentationObject)e.Sender).View;
								if (av != null && av.ObjectViewForContenArea != null)
								{
									hl = ViewHostingLocation.ContentArea;
									if (av.Explorer != null)
										hl = ViewHostingLocation.ExplorerRightPart;

									// RemoveSelectedPage decides the reply: true sends the
									// refreshed content area and toolbar state, false sends the
									// empty model. This case returns on every path, so the current
									// handler never sees it.
									if (av.ObjectViewForContenArea.RemoveSelectedPage())
									{
										part = RefreshContentArea(av, hl);
										e.ResponseParts.Add(part);
										toolbarModelPart = UpdateCAToolbar(av, true);
										if (toolbarModelPart != null)
											e.ResponseParts.Add(toolbarModelPart);
									}
									else
									{
										e.ResponseParts.Add(EmptyResponseModel.Default);
									}
								}
							}
							return e;
						case ButtonOperation.CA_ShowHidePage:
							if (e.Sender != null)
							{
								AlfaView av1 = ((AlfaPresentationObject)e.Sender).View;
								if (av1 != null && av1.ObjectViewForContenArea != null)
								{
									// The show-hide page sub view opens only for a sender whose
									// view hosts a content area. Otherwise the event passes on
									// unchanged.
									ShowHidePageSubView(e);
								}
							}

							break;
						case ButtonOperation.CA_AddPage:
							if (e.Sender != null)
							{
								AlfaView av1 = ((AlfaPresentationObject)e.Sender).View;
								if (av1 != null && av1.ObjectViewForContenArea != null)
								{
									// The is_page_new flag in the view's globals is what
									// distinguishes adding a page from renaming one, because both
									// open the same page editor sub view.
									av1.Globals["is_page_new"] = "yes";
									EditPageSubView(e);
								}
							}

							break;
						case ButtonOperation.RenameCAContentPage:
							if (e.Sender != null)
							{
								AlfaView av1 = ((AlfaPresentationObject)e.Sender).View;
								if (av1 != null && av1.ObjectViewForContenArea != null)
								{
									EditPageSubView(e);
								}
							}

							break;
						case ButtonOperation.ReviewContentAreaItem:
						case ButtonOperation.RefreshContentAreaItem:
							actionHandler = CreateActionPresentationHandler(e);

							handlerStack.Push(curHandler);
							curHandler = actionHandler;
							break;
						case ButtonOperation.CA_AddContent:
							ShowAddContentSubView(e);
							break;
						case ButtonOperation.OpenDataQualityFindingsSubview:
							AlfaReference baseRef = null;
							string viewName = "";
							if (e.Sender != null)
							{
								AlfaView av1 = e.Sender as AlfaView;
								if (av1 != null && av1.ObjectViewForContenArea != null)
								{
									try
									{
										// For a view hosting a content area, the base reference
										// comes from its object view and the view name from the
										// definition behind the clicked button. An exception while
										// reading them leaves the defaults in place and is not
										// reported.
										baseRef = av1.ObjectView.BaseReference;
										viewName = av1.ObjectView.FindButtonByID(e.ButtonId).OvRuntimeOptions().ViewDef.Name;
									}
									catch (Exception exception)
									{
									}
									if (!AlfaReference.IsNullOrEmpty(baseRef) && !string.IsNullOrEmpty(viewName))
										HandleDataQualityFindingsEvent(e, baseRef, viewName);
									// This break leaves the subtype switch whether or not findings
									// were shown. The fallback below therefore runs only for
									// senders that are not content-area hosts.
									break;
								}
							}

							if (e.Sender != null)
							{
								AlfaPresentationObject source2 = e.Sender as AlfaPresentationObject;
								if (source2 != null)
								{
									try
									{
										// In the fallback, any presentation object supplies its
										// own base reference and view name. Findings are requested
										// only when both were read successfully.
										baseRef = source2.BaseReference;
										viewName = source2.View.Name;
									}
									catch (Exception exception)
									{
									}
								}
							}

							if (!AlfaReference.IsNullOrEmpty(baseRef) && !string.IsNullOrEmpty(viewName))
									HandleDataQualityFindingsEvent(e, baseRef, viewName);
							break;
						case ButtonOperation.CA_PageItemRemove:
							if (e.Sender != null)
							{
								AlfaView av1;
								if (e.Sender is AlfaPresentationObject source2)
								{
									// The item is removed from the content area that hosts the
									// sender's view, found by button id in that area's object
									// view. A sender whose view has no hosting content area adds
									// nothing.
									AlfaObjectView co = source2.View.HostingContentArea;
									if (co != null)
									{
										av1 = co.View;
										AlfaButton contentAreaItem = av1.ObjectView.FindButtonByID(e.ButtonId);
										av1.ObjectViewForContenArea.RemovePageItem(contentAreaItem);
   									
										hl = ViewHostingLocation.ContentArea;
										if (av1.Explorer != null)
											hl = ViewHostingLocation.ExplorerRightPart;

										part = RefreshContentArea(av1, hl);
										// A null refresh result is answered with the empty model,
										// so the client still receives a reply.
										if (part != null)
										{
											e.ResponseParts.Add(part);
											toolbarModelPart = UpdateCAToolbar(av1, true);
											if (toolbarModelPart != null)
												e.ResponseParts.Add(toolbarModelPart);
										}
										else
										{
											e.ResponseParts.Add(EmptyResponseModel.Default);
										}
									}
								}
							}
							return e;
						case ButtonOperation.DataWorkbenchSwitchVisualizationToGrid:
						{
							if (e.Sender != null)
							{
								if (e.Sender is AlfaPresentationObject po)
								{
									AlfaView view = po.View;
									// This follows the visualization switch above, but without
									// mapping the perspective and without checking for a
									// toolbar-changed part. The content item is rebuilt after
									// every recursive dispatch.
									var btn = po.FindButtonById(e.ButtonId);
									e.SubType = ButtonOperation.Action;
									btn.Operation = ButtonOperation.Action;
									btn.Type = AlfaButtonType.Action;
   
									var btnName = btn.Name;
				
									// Reset the button name back to show periodized values on after the visualization switch
									var commandArg = PrideRen.DataWorkbench.AlfaDataWorkbench.ParseContItemVisualizeMenuCommandArgument(btn.View);
									btn.View = "";
									btn.Name = commandArg.Item1.ToString();
									if (!String.IsNullOrEmpty(commandArg.Item2))
										btn.Tag1 = commandArg.Item2;
									btn.RescanAfterExecution = false;
									e.ActionInfo = new AlfaActionInfo(btn);
									e.Sender = po;
								
									HandleEventInternal(e);
									e.ResponseParts.Clear();

									e.ResponseParts.Clear();
									view.ViewType = AlfaViewType.DefaultList;
									e.Type = PresentationEventType.ContentArea_FetchItemContent;
									var updatedBtn = view.HostingContentArea.FindButtonByID(btnName);
									UpdateContentItemModel(e, updatedBtn, view.HostingContentArea.View, view, null);
								}
							}
							
							return e;
						}
						default:
							// Any other subtype gets an action handler built from the event, which
							// becomes current.
							AlfaPresentationHandler handler1 = CreateActionPresentationHandler(e);
							handlerStack.Push(curHandler);
							curHandler = handler1;
							break;
					}

					break;
				}
				case PresentationEventType.Control_EditSearch:
				{
					// Edit-search, edit and both role edit-search events each install a handler of
					// their own. The two role variants share the same factory method.
					AlfaPresentationHandler handler1 = CreateEditSearchPresentationHandler(e);
					handlerStack.Push(curHandler);
					curHandler = handler1;
					break;
				}
				case PresentationEventType.Control_Edit:
				{
					AlfaPresentationHandler handler1 = CreateEditPresentationHandler(e);
					handlerStack.Push(curHandler);
					curHandler = handler1;
					break;
				}
				case PresentationEventType.Control_RoleEditSearch:
				{
					AlfaPresentationHandler handler1 = CreateRoleEditSearchPresentationHandler(e);
					handlerStack.Push(curHandler);
					curHandler = handler1;
					break;
				}
				case PresentationEventType.Control_RoleEditSearch_Edit:
				{
					AlfaPresentationHandler handler1 = CreateRoleEditSearchPresentationHandler(e);
					handlerStack.Push(curHandler);
					curHandler = handler1;
					break;
				}
				case PresentationEventType.CTRL_ES_SetBaseReference:
				{
					SelectorBasedObjectView selectorPO = null;
					AlfaReference baseRefOfSelector = AlfaReference.Empty;
					// A selector sender takes its reference from ActionInfo. A view sender finds
					// the control by ButtonId, throwing a translated exception if it is absent,
					// and uses the control's RefImage when the control's object is a selector. Any
					// other sender changes nothing, and the event returns on every path.
					if (e.Sender is SelectorBasedObjectView)
					{
						selectorPO = e.Sender as SelectorBasedObjectView;
						baseRefOfSelector = e.ActionInfo.Reference;
					}
					else if(e.Sender is AlfaView)
					{
						AlfaView av = e.Sender as AlfaView;
						var control = av.FindControlById(e.ButtonId);
						if(control == null)
							throw new PrideRenException(Tr.Translate("Cannot find selector interface control for the editor."));
						if (control.PresentationObject is SelectorBasedObjectView)
						{
							selectorPO = control.PresentationObject as SelectorBasedObjectView;
							baseRefOfSelector = control.RefImage.Reference;
						}
					}
					if (selectorPO != null)
					{
						selectorPO.SetBaseReference(baseRefOfSelector);
					}
					
					return e;
				}
				case PresentationEventType.SystemAction_InternalEditorShow:
				{
					AlfaPresentationHandler handler1 = new AlfaPresentationHandlerSysEdit(this);

					handlerStack.Push(curHandler);
					curHandler = handler1;
					break;
				}
				case PresentationEventType.Gantt_Update:
				{
					if (e.Sender is AlfaPresentationGanttDiagram source3)
					{
						JObject eventPayloadData = (JObject)e.EventPayload["data"];
						var senderRef = (string)e.EventPayload["senderRef"];
						// Only a non-empty, parseable senderRef updates the row. The response then
						// carries one item per returned entry, holding just its hint. An invalid
						// reference breaks to the current handler without a part.
						if (!String.IsNullOrEmpty(senderRef) && AlfaReference.TryParse(senderRef, out var senderReference))
						{
							var ganttData = source3.UpdateGanttRowData(senderReference, eventPayloadData);
							var ganttRespModel = new GanttEditTaskResponseModel();
							ganttRespModel.GanttRespModelList = new List<GanttEditTaskItemResponseModel>();
							foreach (var gts in ganttData)
							{
								var ganttBarsRespModel = new GanttEditTaskItemResponseModel();
								ganttBarsRespModel.Hint = gts.Hint;
								ganttRespModel.GanttRespModelList.Add(ganttBarsRespModel);
							}
							e.ResponseParts.Add(ganttRespModel);
							return e;
						}
					}

					break;
				}
				case PresentationEventType.Gantt_UpdateDependency:
				{
					if (e.Sender is AlfaPresentationGanttDiagram ganttObj)
					{
						JObject eventPayloadData = (JObject)e.EventPayload["data"];
						var ganttTaskData = ganttObj.UpdateDependencies(eventPayloadData);

						// A null result from UpdateDependencies returns the event with no response
						// part.
						if (ganttTaskData == null) return e;

						ResponseModelPart ganttLinkResp = new GanttDependencyResponseModel()
							{RefId = ganttTaskData.RefId, DependencyType = ganttTaskData.DependencyType, Hint = ganttTaskData.Hint, ID = ganttTaskData.ID};
						e.ResponseParts.Add(ganttLinkResp);
						return e;
					}

					break;
				}
				case PresentationEventType.Gantt_DeleteDependency:
				{
					if (e.Sender is AlfaPresentationGanttDiagram ganttObj)
					{
						JObject eventPayloadData = (JObject)e.EventPayload["data"];
						ganttObj.DeleteDependencies(eventPayloadData);
						// Deleting dependencies sends no part. Stop and NeedRescan are set, and
						// the event still passes to the current handler.
						e.Stop = true;
						e.NeedRescan = true;
					}

					break;
				}
				case PresentationEventType.Gantt_CreateDependency:
				{
					if (e.Sender is AlfaPresentationGanttDiagram ganttObj)
					{
						JObject eventPayloadData = (JObject)e.EventPayload["data"];
						var ganttLinkData = ganttObj.CreateDependencies(eventPayloadData);
						// A null result from CreateDependencies returns without a part. Otherwise
						// the new link is sent, and the event is stopped and marked for rescan.
						if (ganttLinkData == null) return e;
						ResponseModelPart ganttLinkResp = new GanttDependencyResponseModel()
							{RefId = ganttLinkData.RefId, DependencyType = ganttLinkData.DependencyType, Hint = ganttLinkData.Hint, ID = ganttLinkData.ID};
						e.ResponseParts.Add(ganttLinkResp);
						e.Stop = true;
						e.NeedRescan = true;
						return e;
					}

					break;
				}
				case PresentationEventType.ChangePassword:
				{
					// A password change is rewritten into a User_ChangePassword action on App and
					// handled by a newly installed action handler.
					e.Sender = App;
					e.Type = PresentationEventType.Action;
					e.SubType = ButtonOperation.User_ChangePassword;
					AlfaPresentationHandler actionHandler = CreateActionPresentationHandler(e);

					handlerStack.Push(curHandler);
					curHandler = actionHandler;
					break;
				}
				case PresentationEventType.DS_GetClientState:
				{
					var eventSender = e.Sender as AlfaPresentationDataSet;
					if (eventSender == null)
					{
						// A sender that is not a presentation data set is logged at debug level
						// and answered with the empty model instead of failing.
						QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, $"{nameof(HandleEventInternal)}: {PresentationEventType.DS_GetClientState}: unexpected sender type: {QuanoLix.Utilities.StringsHelper.GetObjectTypeNameSafe(e.Sender)}.");
						e.ResponseParts.Add (EmptyResponseModel.Default);
					}
					else
					{
						var clientStateModel = this.GetModelFactory<PresentationDataSetClientSideStateModelFactory>();
						// LevelTarget is taken from the event and must be set on the factory
						// before Create builds the state model.
						clientStateModel.LevelTarget = MultilevelPresentationDataSet.GetLevelTargetFromEvent(e);
						var part = clientStateModel.Create(eventSender.Control);
						e.ResponseParts.Add(part);
					}

					return e;
				}
				case PresentationEventType.DS_SaveClientState:
				{
					var eventSender = e.Sender as AlfaPresentationDataSet;
					if (eventSender == null)
					{
						QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, $"{nameof(HandleEventInternal)}: {PresentationEventType.DS_SaveClientState}: unexpected sender type: {QuanoLix.Utilities.StringsHelper.GetObjectTypeNameSafe(e.Sender)}.");
						e.ResponseParts.Add(EmptyResponseModel.Default);
					}
					else
					{
						// The data set state is saved first. For a data workbench whose changes
						// are not persisted, the perspective change is refreshed, an
						// update-content button is created and the new toolbar state is sent.
						eventSender.SaveDatasetStateForClientSide(e,
							this.GetModelFactory<PresentationObjectToolbarModelFactory>(),
							this.GetModelFactory<PresentationObjectCaptionbarModelFactory>()
						);

						if (eventSender.View is {IsDataWorkbench: true})
						{
							var dwb = eventSender.View.ViewDef.OwnerTag as PrideRen.DataWorkbench.AlfaDataWorkbench;
							if (dwb is {PersistChanges: false})
							{
								dwb.RefreshPerspectiveChanged();
								eventSender.CreateUpdateDwbContentButton();
								var updatedToolbarState = this.GetModelFactory<PresentationObjectToolbarModelFactory>().CreateToolbarState(eventSender);
								e.ResponseParts.Add(updatedToolbarState);
							}
						}

						// When the payload asks for refreshView and
						// HandleDataWorkbenchDataQualityRefresh returns true, break passes the
						// event to the current handler. Every other path returns here.
						if (e.EventPayload.ContainsKey("refreshView") && (bool)e.EventPayload["refreshView"])
						{
							// HandleDataWorkbenchDataQualityRefresh Method is seperate to avoid the large nested 
							// if statements and actions relagted to refresh dwb dq from rows selected by the crison dataset
							if(HandleDataWorkbenchDataQualityRefresh(eventSender, e))
								break;
						}
					}

					return e;
				}
				case PresentationEventType.DS_ShapeData:
				{
					// Shaping returns at once. The expand-to-level, reorder, expand-row and
					// collapse-row cases below break instead, so the current handler runs after
					// the data set has answered. A sender of the wrong type gets the empty model.
					if (e.Sender is AlfaPresentationDataSet ds)
					{
						ds.HandleShapeDataRequest(e,
							ms.ServiceProvider.GetRequiredService<DataShapingHelper>(),
							ms.ServiceProvider.GetRequiredService<PresentationDatasetModelFactory>(),
							ms.ServiceProvider.GetRequiredService<PrideRen.Model.ValueFieldFactoryHelper>());
					}
					else
					{
						e.ResponseParts.Add (EmptyResponseModel.Default);
					}
					return e;
				}
				case PresentationEventType.DS_ExpandRowsToLevel:
				{
					if (e.Sender is AlfaPresentationDataSet ds)
					{
						ds.HandleExpandToLevelRequest(e,
							ms.ServiceProvider.GetRequiredService<PresentationDatasetModelFactory>());
					}
					else
					{
						e.ResponseParts.Add (EmptyResponseModel.Default);
					}

					break;
				}
				case PresentationEventType.DS_ReorderRows:
				{
					if (e.Sender is AlfaPresentationDataSet ds)
					{
						ds.HandleRowReorderRequest(e,
							ms.ServiceProvider.GetRequiredService<PresentationDatasetModelFactory>());
					}
					else
					{
						e.ResponseParts.Add (EmptyResponseModel.Default);
					}

					break;
				}
				case PresentationEventType.DS_ExpandRow:
				{
					if (e.Sender is MultilevelPresentationDataSet ds)
					{
						ds.HandleExpandRow(e,
							ms.ServiceProvider.GetRequiredService<PresentationDatasetModelFactory>());
					}
					else
					{
						e.ResponseParts.Add (EmptyResponseModel.Default);
					}
					break;
				}
				case PresentationEventType.DS_CollapseRow:
				{
					if (e.Sender is MultilevelPresentationDataSet ds)
					{
						ds.HandleCollapseRow(e,
							ms.ServiceProvider.GetRequiredService<PresentationDatasetModelFactory>());
					}
					else
					{
						e.ResponseParts.Add (EmptyResponseModel.Default);
					}
					break;
				}
				case PresentationEventType.MainNavigationSection_SaveClientState:
					SaveMainNavigationSectionState(e);
					// After the state is saved, the type None and the empty part close the event
					// without further processing.
					e.Type = PresentationEventType.None;
					e.ResponseParts.Add(EmptyResponseModel.Default);
					return e;
				case PresentationEventType.MainNavigationSection_GetClientState:
				{
					// The state is read for the current user under fixed owner and setting names,
					// matching where the save case stores it.
					var data = ms.POConfigurationManager.ReadFromDB(ms.User.Name, "LeftNavMenuDiv", "MainNavigationSectionClientSideState");
					// The stored state is deserialized with Json.NET from the user's saved
					// settings. A missing record yields a default state.
					MainNavigationSectionClientSideState state = JsonConvert.DeserializeObject<MainNavigationSectionClientSideState>(data?.ToString() ?? "{}");
					e.ResponseParts.Add(new MainNavigationSectionClientSideStateResponseModel() {ClientSideState = state});
					return e;
				}
				case PresentationEventType.DS_ValueChanged:
				case PresentationEventType.DS_Submitted:
				case PresentationEventType.DS_UpdateData:
				{
					AlfaPresentationHandler handler;
					handler = new AlfaPresentationHandlerCellEdit(this);
					// The original type is kept in BaseType because Type is overwritten with Start
					// for the newly installed cell-edit handler.
					e.BaseType = e.Type;
					e.Type = PresentationEventType.Start;
					handlerStack.Push(curHandler);
					curHandler = handler;
					break;
				}
				case PresentationEventType.SimpleTab_SetSelectedIndex:
				case PresentationEventType.Control_Submit:
					// HandleViewControlEvents may replace e. The refresh below runs only if the
					// returned event is still a submit from a view.
					e = HandleViewControlEvents(e);
					if (e.Type == PresentationEventType.Control_Submit)
					{
						var sender = e.Sender as AlfaView;
						if (sender != null)
						{
							if (sender.HostingSubView != null)
							{
								// The content item that the hosting sub view names for refresh on
								// submit is rebuilt, provided it has a hosting content area with a
								// view. A view that is itself hosted in a content area also
								// rebuilds its own item.
								var contentToRefrsh = sender.HostingSubView.ContentArealItemToUpdateOnSubmit();
								if (contentToRefrsh != null &&
									contentToRefrsh.HostingContentArea != null &&
									contentToRefrsh.HostingContentArea.View != null)
								{
									AlfaButton contentAreaItemButton = contentToRefrsh.HostingContentAreaItemButton;
									AlfaView contentAreaItemViewParent = contentToRefrsh.HostingContentArea.View;
									UpdateContentItemModel(e, contentAreaItemButton, contentAreaItemViewParent,contentToRefrsh, null);

								}
							}
							if(sender.HostingView != null)
								UpdateContentItemModel(e, sender.HostingContentAreaItemButton, sender.HostingView,sender, null);
						}
					}

					return e;
				case PresentationEventType.WebPolling:
					AddUpdateMastheadModel(e);
					return e;
				case PresentationEventType.SystemAction_SubView_Close:
					// Closing a sub view is handled by App.SubViews with this manager, and the
					// current handler is skipped.
					App.SubViews.HandleEvent(e, this);
					return e;
				// Core bookmarks
				case PresentationEventType.Bookmark_CreateRootFolder:
				{
					// A root folder is created under the empty reference. A subfolder uses the
					// reference sent in the payload's sender field.
					HandleBookmarkMenuClick(e, AlfaReference.Empty);
					break;
				}
				case PresentationEventType.Bookmark_CreateSubFolder:
				{
					var refToCreate = new AlfaReference((string)e.EventPayload["sender"]);
					HandleBookmarkMenuClick(e, refToCreate);
					break;
				}
				case PresentationEventType.Bookmark_Show:
				{
					// Showing bookmarks is rewritten as a NavigateAppLink to the bookmark
					// administration object view on App and dispatched recursively. Its response
					// is processed, and break then passes the same event to the current handler.
					e.Type = PresentationEventType.NavigateAppLink;
					e.SubType = ButtonOperation.OpenObjectView;
					e.Sender = App;
					e.Arg = AlfaHtmlOperation.CreateViewNavigationLink(
						ms,
						AlfaViewType.ObjectView,
						AppBookMark.BMK_Administration
					);
					HandleEventInternal(e);
					HandlePresentationResponse(e); 
					break;
				}
				case PresentationEventType.Bookmark_Delete:
				{
					var removableBookmarkRef = new AlfaReference((string)e.EventPayload["sender"]);
					string message = string.Empty;
					
					int subordinateObjCount = AlfaBookmarkDesktop.GetSubordinateBookmarkItemsCount(ModelSource, removableBookmarkRef);
					// The confirmation text depends on the counted items. Above one, the plural
					// text is formatted with the count and a line break; exactly one uses the
					// singular text; zero shows nothing and deletes nothing. For example, a count
					// of 3 formats the plural text with 3.
					if (subordinateObjCount > 1)
					{
						message = String.Format(Tr.Translate(AlfaUIControlTexts.DeleteBookmarkObjectsConfirmation.GetDescription()), subordinateObjCount, "<br/>");

					} else if (subordinateObjCount == 1)
					{
						message = Tr.Translate(AlfaUIControlTexts.DeleteBookmarkObjectConfirmation.GetDescription());
					}

					if (!string.IsNullOrWhiteSpace(message))
					{
						// The event becomes a Yes/No action from the masthead client, whose base
						// reference is cleared first. It carries a transactional DeleteObject
						// button on the bookmark and asks for no extra confirmation.
						e.Type = PresentationEventType.Action;
						e.SubType = ButtonOperation.YesNo;
						e.Message = message;
						App.MastheadClient.SetBaseReference(AlfaReference.Empty);
						e.Sender = App.MastheadClient;
					
						AlfaButton doDelete = new AlfaButton(ButtonOperation.DeleteObject);
						doDelete.Transaction = true;
						doDelete.Reference = removableBookmarkRef;
						doDelete.ApplyTo = "BaseInstance";
					
						e.ActionInfo = new AlfaActionInfo(doDelete);
						e.ActionInfo.ShowConfirmation = false;
						e.ActionInfo.Name = "&Delete";
						e.ActionInfo.Reference = removableBookmarkRef;
						e.ActionInfo.RescanAfterExecution = true;
	
						AlfaActionInfo refresh = new AlfaActionInfo("Refresh",ButtonOperation.Refresh);
						refresh.RescanAfterExecution = true;
						refresh.NextOperation = ButtonOperation.YesNo;
	
						// A Bookmark_Refresh event sharing the same action info is set as
						// NextEvent, so the menu is rebuilt after the delete. The rewritten event
						// is then dispatched recursively.
						PresentationEvent refreshEvent = new PresentationEvent();
						refreshEvent.Type = PresentationEventType.Bookmark_Refresh;
						refreshEvent.ActionInfo = e.ActionInfo;
						refreshEvent.Sender = e.Sender;
						e.NextEvent = refreshEvent;
						e.NeedRescan = true;
						e.ActionInfo.RescanAfterExecution = true; 
						HandleEventInternal(e);
					}
					break;
				}
				case PresentationEventType.Bookmark_Refresh:
				{
					// Refreshing bookmarks rebuilds the whole main navigation menu model and
					// returns it.
					ResponseModelPart mainModelPart = BriritorServicesProvider.GetRequiredService<MainNavigationMenuModelFactory>().Create();

					e.ResponseParts.Add(mainModelPart);
					return e;
				}
				case PresentationEventType.Bookmark_Edit:
				{
					e.Type = PresentationEventType.Action;
					e.SubType = ButtonOperation.Edit;
					e.Sender = App.MastheadClient;
					AlfaReference editableBookmarkRef = new AlfaReference((string)e.EventPayload["sender"]);
					AlfaButton editAction = new AlfaButton(ButtonOperation.Edit);
					editAction.Transaction = true;
					editAction.ApplyTo = AlfaButton.SystemActionName;
					// The class of the referenced object picks the folder editor or the bookmark
					// editor. An object of neither class leaves the button without a name, view or
					// class. The edit is dispatched through HandleEvent, and break then passes it
					// to the current handler.
					if (ModelSource.Context.IsA(editableBookmarkRef, AppBookMark.FolderClass))
					{
						editAction.Name = "EditFavoriteFolder";
						editAction.View = AppBookMark.FolderClass_Editor;
						editAction.ClassName = AppBookMark.FolderClass;
					} else if (ModelSource.Context.IsA(editableBookmarkRef, AppBookMark.BookmarkClass))
					{
						editAction.Name = "EditFavorite";
						editAction.View = AppBookMark.BookmarkClass_Editor;
						editAction.ClassName = AppBookMark.BookmarkClass;
					}
					editAction.EditAfterCreate = true;
					editAction.Operation = ButtonOperation.Edit;						
					e.ActionInfo = new AlfaActionInfo(editAction);
					e.ActionInfo.Reference =  editableBookmarkRef;
					HandleEvent(e); 
					break;
				}
				case PresentationEventType.Bookmark_Move:
				{
					string movedItemRef = (string) e.EventPayload["SrcRef"];
					string aimedItemRef = (string) e.EventPayload["DstRef"];
					bool  isInsideItem = (bool)e.EventPayload["dropInsideItem"];

					AlfaReference moveitem = new AlfaReference(movedItemRef);
					AlfaReference aimitem = new AlfaReference(aimedItemRef); 
					// A non-blank message from MoveFavorites is shown as a stopped message event
					// without rescan. A blank one means the move is answered with the rebuilt
					// navigation menu.
					var message = AlfaBookmarkDesktop.MoveFavorites(ModelSource, moveitem, aimitem, isInsideItem);
					if (!string.IsNullOrWhiteSpace(message))
					{
						e.Type = PresentationEventType.Message_Show;
						e.SubType = ButtonOperation.Refresh;
						e.Message = message;
						e.EventMessage = new EventMessage(message);
						e.NeedRescan = false;
						e.Stop = true;
					}
					else
					{
						ResponseModelPart mainModelPart = BriritorServicesProvider.GetRequiredService<MainNavigationMenuModelFactory>().Create();

						e.ResponseParts.Add(mainModelPart);
						return e;
					}
					break;
				}
				// bookmarks END

				case PresentationEventType.UserNotification_MarkAsRead:
				case PresentationEventType.UserNotification_DownloadFile:
				case PresentationEventType.UserNotification_DownloadLog:
				case PresentationEventType.UserNotification_NavigateToResult:
				case PresentationEventType.UserNotification_SelectGroup:
				case PresentationEventType.UserNotification_Configure:
				case PresentationEventType.UserNotification_MarkAllRead:
				case PresentationEventType.UserNotification_ViewAll:
				case PresentationEventType.UserNotification_ItemBannerClose:
				case PresentationEventType.UserNotification_DownloadBatch:
				case PresentationEventType.UserNotification_SelectEvents:
				case PresentationEventType.UserNotification_SelectAllEvents:
				{
					// The helper returns an event and a continue flag. When the flag is false,
					// that returned event is handed back instead of e. When it is true, break
					// continues with e, not the returned event, to the current handler.
					var result = HandleEventNotificationEvent(e);
					var r = result.Item1;
					var continueExecution = result.Item2;
					if (!continueExecution)
					{
						return r;
					}
					break;
				}
					
				case PresentationEventType.DataQualityFinding_NavigateToResolution:
				{
					// Data quality finding navigation follows the same rule: the returned event
					// goes back only when execution is not to continue.
					var result = HandleDataQualityFindingEvent(e);
					var r = result.Item1;
					var continueExecution = result.Item2;
					if (!continueExecution)
					{
						return r;
					}
					break;
				}
				
				case PresentationEventType.EndGenericInplaceEdit:
				{
					AlfaPresentationHandler handler = new AlfaPresentationHandlerGenericInplaceEdit(this);

					// The generic inplace-edit handler becomes current, and the event is re-typed
					// to Start so it arrives as that handler's first event.
					e.Type = PresentationEventType.Start;
					handlerStack.Push(curHandler);
					curHandler = handler;
					break;
				}
				case PresentationEventType.CalendarChange:
					// After the Gantt calendar change is applied, the event still passes to the
					// current handler.
					GanttCalendarChanged(e);
					break;
				
				case PresentationEventType.KeepAliveSession:
					// Keep-alive requests need only a reply, so the empty model is returned at
					// once.
					e.ResponseParts.Add(EmptyResponseModel.Default);
					return e;
				case PresentationEventType.Design_StartAssistant:
					
					// The design start service prepares e. It is then dispatched through
					// HandleEvent, its response is processed, and break finally passes it to the
					// current handler.
					BriritorServicesProvider.GetRequiredService<IDesignStartService>().StartAssistant(e);
					HandleEvent(e);
					HandlePresentationResponse(e);
					break;
				case PresentationEventType.Design_CustomizeObjectView:
					BriritorServicesProvider.GetRequiredService<IDesignStartService>().StartObjectDesign(e);
					// TestMode is set on App after the design start and before the dispatch, so
					// the dispatched event runs in customize-object-view mode. The wizard case
					// below does the same with the wizard mode.
					App.TestMode = AlfaViewTestMode.CustomizeObjectView;
					HandleEvent(e);
					HandlePresentationResponse(e);
					break;
				case PresentationEventType.Design_CustomizeWizard:
					BriritorServicesProvider.GetRequiredService<IDesignStartService>().StartObjectDesign(e);
					App.TestMode = AlfaViewTestMode.CustomizeWizard;
					HandleEvent(e);
					HandlePresentationResponse(e);
					break;
				case PresentationEventType.Design_CustomizeSelector:
					BriritorServicesProvider.GetRequiredService<IDesignStartService>().StartSelectorReview(e);
					// For selector review, the page title part is added before the page model is
					// created and appended.
					e.ResponseParts.Add(PageTitleModelFactory.Create(App));
					CreatePageModel(e);
					break;
				case PresentationEventType.DevExpessDashboard_Request:
					var dashboardPO = e.Sender as AlfaDevExpDashboardPresentationObject;
					// Both dashboard events require a dashboard presentation object as sender,
					// throw InvalidOperationException otherwise, and return without the current
					// handler.
					if (dashboardPO == null)
						throw new InvalidOperationException("Dashboard presentation object has not been found.");
					dashboardPO.HandleDashboardClientRequest(e);
					return e;
				case PresentationEventType.DevExpressDashboard_Cmd:
					var dashboard = e.Sender as AlfaDevExpDashboardPresentationObject;
					if (dashboard == null)
						throw new InvalidOperationException("Dashboard presentation object has not been found.");
					dashboard.HandleDashboardInteraction(e);
					return e;
				case PresentationEventType.SystemAction_PageNext:
				case PresentationEventType.SystemAction_PagePrevious:
				case PresentationEventType.SystemAction_PageTop:
				case PresentationEventType.SystemAction_PageBottom:
				case PresentationEventType.DT_ReloadContent:
				case PresentationEventType.DT_TreeEvent:
				case PresentationEventType.DT_ShowFieldForm:
				case PresentationEventType.DT_CloseFieldForm:
				case PresentationEventType.DT_Scroll:
				case PresentationEventType.DT_GetContentPage:
				case PresentationEventType.DT_GetColHeaderPage:
				case PresentationEventType.DT_ResizeCol:
				case PresentationEventType.DT_ShowPreFilterForm:
				case PresentationEventType.DT_ShowColorRuleForm:
				case PresentationEventType.DT_ShowPictureRuleForm:
				case PresentationEventType.DT_ShowConfigForm:
				case PresentationEventType.DT_CloseConfigForm:
				case PresentationEventType.DT_Sort:
				{
					// Legacy data-table events are served by a new ContentProvider bound to this
					// manager. DataTableControl handles the event through it, and the resulting
					// model is appended. The break means the current handler still runs
					// afterwards.
					LegacyHTML.ContentProvider cp = new ContentProvider(this);
					LegacyHTML.DataTableControl.HandleEvent(cp, e);
					var dtModel = cp.GetModel();
					e.ResponseParts.Add(dtModel);
					break;
				}
			}

			// Every case that breaks, and every type without a case, ends here. The handler
			// current at this point, possibly one installed above, executes the event, which is
			// then returned with all its accumulated parts.
			ExecuteCurrentHandler(e);
			return e;
		}
	}
}
