/*
 * Handles presentation events for indicator rescans, the global filter, legends, data quality
 * findings, user notification actions and file view validation. Each handler works by changing the
 * PresentationEvent it is given: it adds response parts, rewrites Type, Sender, Arg or Stop, or
 * hands the event back to HandleEventInternal as an app-link navigation. Notification actions run
 * through the notifications collection control with ExecuteControlEvent("OnExecuteAction",
 * actionInfo), and the control reports its results back on that action info. The tuple handlers
 * return true only after PrepareFileDownload has been called.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using AlfaCore.UserNotifications;
using PrideRen.DataWorkbench;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories.EventNotificationsFactories;
using PrideRen.SubViews;
using PrideRen.ViewHandlers;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.Model.Response.EventNotifications;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;


namespace PrideRen
{
    public partial class AlfaPresentationManager
    {
        /// <summary>
        /// Finds the target view by checking the sender in a fixed order: first a dataset whose
        /// view is a data workbench with a ViewDef, then an AlfaView with a ViewDef, then a
        /// widget's View. Data workbench views hand the rescan to their AlfaDataWorkbench owner tag
        /// and stop there. Other views recompute auto indicators, refresh the content area's
        /// minimum last-update value, rescan objects and turn the event into a content item fetch.
        /// </summary>
        private void RescanIndicators(PresentationEvent e)
        {
            // Stays null if no sender pattern matches, and the method then returns at the null
            // check below.
            AlfaView view = null;
            AlfaPresentationDataSet dataSet = e.Sender as AlfaPresentationDataSet;
            // A dataset whose view is not a data workbench does not stop here; the sender goes on
            // to the AlfaView and widget checks.
            if (dataSet != null && dataSet.View != null && dataSet.View.ViewDef != null && dataSet.View.IsDataWorkbench)
            {
                view = dataSet.View;
            }
            else
            {
                AlfaView alfaView = e.Sender as AlfaView;
                if (alfaView != null && alfaView.ViewDef != null)
                {
                    view = alfaView;
                }
                else
                {
                    // A widget's View is taken without checking its ViewDef, unlike the two
                    // branches above.
                    AlfaPresentationWidget widget = e.Sender as AlfaPresentationWidget;
                    if (widget != null)
                    {
                        view = widget.View;
                    }
                }
            }
            if (view == null)
                return;
            if (view.IsDataWorkbench && view.ViewDef != null)
            {
                // If the owner tag is not an AlfaDataWorkbench, execution falls through to the
                // auto-indicator path below, even though the view is a data workbench.
                var ownerTag = view.ViewDef.OwnerTag as AlfaDataWorkbench;
                if (ownerTag != null)
                {
                    // A non-empty return value is treated as an error text to show to the user.
                    var errorMsg = ownerTag.RescanIndicators();

                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        e.Message = errorMsg;
                        // The event is turned into a Message_Show, and the same text is wrapped in
                        // an info-level EventMessage.
                        e.Type = PresentationEventType.Message_Show;

                        e.EventMessage = new EventMessage(e.Message, MessageType.Info);

                        return;
                    }
                    // On success nothing is added to the response and no object rescan runs for
                    // workbench views.
                    return;
                }
            }

            //Last update time of the control with AUTO indicators should be updated
            if (view.ViewDef.ViewEntry != null)
            {
                // All evaluation runs inside the try below, so a failure is logged instead of
                // thrown, and the event keeps any changes made before it.
                var em = new EvaluationManager(ms.Context);
                try
                {
                    var entry = view.ViewDef.ViewEntry;
                    var viewBaseRef = view.BaseReference;

                    //This is a special case when the contentArea belongs to object page
                    // DataSection (eg. for hyperlink tabs and in the Data View dashboard panels), because in this case
                    // the viewHandler of the Object page will take care of the refreash of the rows during refreshing the data
                    // here we just need to update the timestamp of the control
                    em.ComputeAutoIndicatorsForViewEntry(entry, viewBaseRef); //updates the control open units for each view control

                    // update last indicators update for all controls w/ the min value regardless they were updated or not                    
                    if (view.HostingContentArea != null)
                    {
                        // Collects every sub-entry of type Dataelement or Apps across all entries
                        // of the hosting content area's object view definition.
                        var controlList = new AlfaViewEntryArray();
                        // The null-conditional Count turns the comparison into a lifted one that
                        // is false when the list is null, so a missing Entries or SubEntries list
                        // just skips the loop.
                        for (int i = 0; i < view.HostingContentArea.ObjectViewDef.Entries?.Count; i++)
                            for (int j = 0; j < view.HostingContentArea.ObjectViewDef.Entries[i].SubEntries?.Count; j++)
                            {
                                var currentSubEntry = view.HostingContentArea.ObjectViewDef.Entries[i].SubEntries[j];
                                if (currentSubEntry.Type == AlfaViewEntry.Types.Dataelement || currentSubEntry.Type == AlfaViewEntry.Types.Apps)
                                    controlList.Add(view.HostingContentArea.ObjectViewDef.Entries[i].SubEntries[j]);
                            }

                        // With no matching controls the minutes value is not recomputed and keeps
                        // its previous value.
                        if (controlList.Count > 0)
                            view.HostingContentArea.IndicatorMinutesFromLastUpdate = em.GetContentAreaAutoIndicatorsMinLastUpdate(controlList, view.BaseReference);
                    }


                    // The rescan flag travels on the event into RescanObjects; afterwards the type
                    // is overwritten so the response is built as a content item fetch.
                    e.NeedRescan = true;
                    RescanObjects(e);

                    e.Type = PresentationEventType.ContentArea_FetchItemContent;
                    // Replace removes every occurrence of the prefix, not only a leading one; for
                    // example "ricibutton_Sales" becomes "Sales", which is then looked up as a
                    // button ID in the hosting content area.
                    var button = view.HostingContentArea.FindButtonByID(e.ButtonId.Replace("ricibutton_" /*remove ricibutton container id*/, "")); //contentItemButtonId is set as "ricibutton_" + functionViewDefinition.Name
                    // Passes both the hosting content area's view and the view being rescanned,
                    // with null as the last argument.
                    UpdateContentItemModel(e, button, view.HostingContentArea.View, view, null);


                }
                catch (Exception ex)
                {
                    // Only the message and exception are logged; the caller gets the event as it
                    // stood when the failure happened.
                    LogHelper.WriteError(LogSubjects.Core, ex.Message, ex);
                }
            }

        }

        /// <summary>
        /// Takes the view either from an AlfaView sender or from a presentation object's View. It
        /// builds the global filter subview through the DI-registered factory, converts it with
        /// SubViewModelFactory and appends the model only if one was produced. If no view is found,
        /// no response part is added.
        /// </summary>
        private void ShowGlobalFilter(PresentationEvent e)
        {
            var view = e.Sender as AlfaView ?? (e.Sender as AlfaPresentationObject)?.View;
            if (view != null)
            {
                var globalFilter = BriritorServicesProvider.GetRequiredService<ContentAreaGlobalFilterSubviewFactory>().Create(view);

                var globalFilterModel = GetModelFactory<SubViewModelFactory>().Create(globalFilter);
                if (globalFilterModel != null)
                    e.ResponseParts.Add(globalFilterModel);
            }
        }

        /// <summary>
        /// Adds a legend response part only when the sender is an AlfaPresentationObject with a
        /// non-null Legend. Any other sender leaves the response untouched.
        /// </summary>
        private void ShowLegend(PresentationEvent e)
        {
            if (e.Sender != null)
            {
                var po = e.Sender as AlfaPresentationObject;
                if (po != null)
                {
                    // The legend subview factory is resolved from the service provider before the
                    // legend itself is checked.
                    var legendFactory = BriritorServicesProvider.GetRequiredService<ISubViewFactory<AlfaPOLegend>>();
                    if (po == null || po.Legend == null)
                    {
                        return;
                    }
                    var subView = legendFactory.Create(po.Legend);

                    var responseParts = GetModelFactory<SubViewModelFactory>().Create(subView);

                    if (responseParts != null)
                        e.ResponseParts.Add(responseParts);
                }
            }
        }

        /// <summary>
        /// Reads the string payload "data" and takes everything after its first dash as the item
        /// ID; for example "finding-42" gives "42". A valid reference closes the popup and turns
        /// the event into an app-link navigation to the resolution view. That navigation is handed
        /// back to HandleEventInternal. Every path returns false.
        /// </summary>
        private (PresentationEvent, bool) HandleDataQualityFindingEvent(PresentationEvent e)
        {
            _ = BriritorServicesProvider.GetRequiredService<DataQualityFindingItemModelFactory>();
            var jEvent = (string)e.EventPayload["data"];
            // IndexOf finds the first dash, so "a-b-c" yields the ID "b-c".
            var dashInd = jEvent.IndexOf("-");
            if (dashInd > -1)
            {
                var itemId = jEvent.Substring(dashInd + 1);
                if (!string.IsNullOrEmpty(itemId))
                {
                    var itemRef = new AlfaReference(itemId);
                    if (!AlfaReference.IsNullOrEmpty(itemRef))
                    {
                        // The popup removal, type, subtype and sender are changed before the link
                        // is built; if the link comes back empty, these changes stay and an empty
                        // response is added as well.
                        e.ResponseParts.Add(new RemovePopupModel { SenderId = e.SenderId });
                        e.Type = PresentationEventType.NavigateAppLink;
                        e.SubType = ButtonOperation.Navigate;
                        e.Sender = App;

                        var link = DataQualityFindingsViewHelper.CreateResolutionViewLink(ms, itemRef);
                        if (!string.IsNullOrEmpty(link))
                        {
                            e.Arg = link;
                            // Re-dispatches the rewritten event so the normal NavigateAppLink
                            // handling builds the response.
                            HandleEventInternal(e);
                            return (e, false);
                        }
                    }
                }
            }

            // Mark item read normally handles PresentationEventType.NavigateAppLink
            // simply do not rescan for now.
            e.ResponseParts.Add(EmptyResponseModel.Default);
            return (e, false);
        }

        /// <summary>
        /// Dispatches on the notification event type and reads the action's data from the "data"
        /// payload. Most cases run a named action on the notifications collection control.
        /// Afterwards, either the registered subview handles the post-submit step, or the event is
        /// marked Start with Stop and rescanned only if the action asks for it. Only the three
        /// download cases return true. Types not listed fall to the final return and add no
        /// response part.
        /// </summary>
        private (PresentationEvent, bool) HandleEventNotificationEvent(PresentationEvent e)
        {
            var notificationsFactory = BriritorServicesProvider.GetRequiredService<EventNotificationItemModelFactory>();

            switch (e.Type)
            {
                case PresentationEventType.UserNotification_SelectGroup:
                    {
                        // A value that does not parse falls back to Debug; Enum.TryParse is
                        // case-sensitive here and also accepts numeric strings.
                        if (!Enum.TryParse((string)e.EventPayload["data"], out EventNotificationTypes notificationType))
                        {
                            notificationType = EventNotificationTypes.Debug;
                        }

                        // The notification type is mapped to a category, which is stored on the
                        // view as the selected category in its current parameters.
                        var categoriesMapper = BriritorServicesProvider.GetRequiredService<NotificationEventTypesToNotificationCategoryMapper>();
                        var nc = categoriesMapper.CategoryFromType(notificationType);

                        var parameters = new UserNotificationsParameters
                        {
                            SelectedNotificationCategory = nc
                        };

                        // Any sender other than an AlfaView is rejected with an exception.
                        if (e.Sender is not AlfaView view)
                            throw new InvalidOperationException($"Incorrect sender for {PresentationEventType.UserNotification_SelectGroup}");

                        EventNotificationsViewHelper.SetCurrentParameters(view, parameters);

                        // Changing the group only stores parameters; the client gets an empty
                        // acknowledgement and no rescan.
                        e.NeedRescan = false;
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                        return (e, false);
                    }

                case PresentationEventType.UserNotification_MarkAsRead:
                    {
                        var eventItemRef = new AlfaReference((string)e.EventPayload["data"]);
                        // An empty reference adds an empty response and runs no action.
                        if (AlfaReference.IsNullOrEmpty(eventItemRef))
                        {
                            e.ResponseParts.Add(EmptyResponseModel.Default);
                            return (e, false);
                        }

                        // A direct cast, so a sender that is not an AlfaView throws
                        // InvalidCastException.
                        var view = (AlfaView)e.Sender;
                        // The button name identifies the action to the control, and the event's
                        // ActionInfo carries the item reference.
                        e.ActionInfo = new AlfaActionInfo(new AlfaButton { Name = "MarkAsRead" })
                        {
                            Reference = eventItemRef,
                        };

                        var notifCollection = EventNotificationsViewHelper.GetNotificationsCollectionControl(view);
                        notifCollection.ExecuteControlEvent("OnExecuteAction", e.ActionInfo);

                        // If the view is registered as a subview of the app, that subview finishes
                        // the submit; otherwise the event becomes a stopped Start, and the view is
                        // rescanned only if the action requested it.
                        var subView = App.SubViews.GetSubView(view.Id);
       
                        if (subView != null)
                        {
                            subView.OnAfterSubmitView(e, this);
                        }
                        else
                        {
                            e.Type = PresentationEventType.Start;
                            e.Stop = true;
                            if (e.ActionInfo.RescanAfterExecution)
                            {
                                view.RescanObject();
                            }
                        }

                        return (e, false);
                    }

                case PresentationEventType.UserNotification_DownloadLog:
                    {
                        // The factory converts the action ID in the payload into an event item ID;
                        // an empty reference throws instead of returning an empty response.
                        var eventItemRef = new AlfaReference(notificationsFactory.GetEventItemIdFromActionId((string)e.EventPayload["data"]));
                        if (AlfaReference.IsNullOrEmpty(eventItemRef))
                            throw new InvalidOperationException("Event reference is null or empty.");

                        // Unlike the file download case below, the sender is cast here without a
                        // type check.
                        var control = EventNotificationsViewHelper.GetNotificationsCollectionControl((AlfaView)e.Sender);

                        var actionInfo = new AlfaActionInfo("DownloadLogFile", ButtonOperation.None) { Reference = eventItemRef };
                        control.ExecuteControlEvent("OnExecuteAction", actionInfo);

                        // The control reports the log file through ResultFileInfo; null means it
                        // was not found and raises a translated AlfaSolutionException.
                        var resultFileInfo = actionInfo.ResultFileInfo ?? throw new AlfaSolutionException(Tr.Translate("Log file has not been found."));
                        var successMessage = Tr.Translate("File is ready for downloading.");
                        PrepareFileDownload(e, resultFileInfo.PhysicalFilePath, resultFileInfo.TargetName, successMessage);
                        // Returns true because PrepareFileDownload has filled the event with the
                        // download.
                        return (e, true);
                    }

                case PresentationEventType.UserNotification_DownloadFile:
                    {
                        if (e.Sender is not AlfaView view)
                            throw new InvalidOperationException($"Incorrect sender for {PresentationEventType.UserNotification_SelectGroup}");

                        var eventItemRef = new AlfaReference(notificationsFactory.GetEventItemIdFromActionId((string)e.EventPayload["data"]));
                        if (AlfaReference.IsNullOrEmpty(eventItemRef))
                            throw new InvalidOperationException("Event reference is null or empty.");

                        var control = EventNotificationsViewHelper.GetNotificationsCollectionControl(view);

                        // Same flow as the log download, but with the DownloadResultFile action
                        // and a different not-found message.
                        var actionInfo = new AlfaActionInfo("DownloadResultFile", ButtonOperation.None) { Reference = eventItemRef };
                        control.ExecuteControlEvent("OnExecuteAction", actionInfo);

                        var resultFileInfo = actionInfo.ResultFileInfo ?? throw new AlfaSolutionException(Tr.Translate("File has not been found."));
                        var successMessage = Tr.Translate("File is ready for downloading.");
                        PrepareFileDownload(e, resultFileInfo.PhysicalFilePath, resultFileInfo.TargetName, successMessage);
                        return (e, true);
                    }

                case PresentationEventType.UserNotification_MarkAllRead:
                    {
                        var view = (AlfaView)e.Sender;

                        // The dataset and the current parameters, including the category chosen by
                        // SelectGroup, are passed so the control knows which notifications to
                        // mark.
                        e.ActionInfo = new AlfaActionInfo(new AlfaButton { Name = "MarkAllAsRead" })
                        {
                            DataSet = EventNotificationsViewHelper.GetNotificationsDataSet(view),
                            Argument = EventNotificationsViewHelper.GetCurrentParameters(view),
                        };

                        var notifCollection = EventNotificationsViewHelper.GetNotificationsCollectionControl(view);
                        notifCollection.ExecuteControlEvent("OnExecuteAction", e.ActionInfo);

                        var subView = App.SubViews.GetSubView(view.Id);
       
                        if (subView != null)
                        {
                            subView.OnAfterSubmitView(e, this);
                        }
                        else
                        {
                            e.Type = PresentationEventType.Start;
                            e.Stop = true;
                            if (e.ActionInfo.RescanAfterExecution)
                            {
                                view.RescanObject();
                            }
                        }

                        return (e, false);
                    }

                // Closes the popup and re-dispatches the event as a navigation to the notification
                // center link; after the break it reaches the final return with false.
                case PresentationEventType.UserNotification_ViewAll:
                    {
                        e.ResponseParts.Add(new RemovePopupModel { SenderId = e.SenderId });
                        e.Type = PresentationEventType.NavigateAppLink;
                        e.SubType = ButtonOperation.Navigate;
                        e.Sender = App;
                        e.Arg = EventNotificationsViewHelper.CreateNotificationCenterViewLink(ms);
                        HandleEventInternal(e);
                    }
                    break;

                case PresentationEventType.UserNotification_SelectEvents:
                    {
                        // The payload is read as a string array, and null becomes empty. Strings
                        // whose reference is null or empty are dropped, so RefBlock holds only
                        // usable references.
                        var selectedRefs =
                            new AlfaRefArray(((string[])e.EventPayload["data"].ToObject(typeof(string[])) ?? Array.Empty<string>())
                                .Select(str => new AlfaReference(str))
                                .Where(r => !AlfaReference.IsNullOrEmpty(r)));

                        var view = (AlfaView)e.Sender;
                        e.ActionInfo = new AlfaActionInfo(new AlfaButton { Name = "SelectEvents" })
                        {
                            DataSet = EventNotificationsViewHelper.GetNotificationsDataSet(view),
                            RefBlock = selectedRefs,
                        };

                        AlfaControl notifCollection = EventNotificationsViewHelper.GetNotificationsCollectionControl(view);
                        notifCollection.ExecuteControlEvent("OnExecuteAction", e.ActionInfo);

                        e.Type = PresentationEventType.Start;
                        e.Stop = true;

                        // Without a requested rescan, the collection control's model is rebuilt
                        // and added, so the new selection shows anyway.
                        if (e.ActionInfo.RescanAfterExecution)
                        {
                            view.RescanObject();
                        }
                        else
                        {
                            ResponseModelPart notifCollectionModel = GetModelFactory<EventNotificationCenterViewModelFactory>().Create(notifCollection);
                            e.ResponseParts.Add(notifCollectionModel);
                        }
                        return (e, false);
                    }

                // Unlike SelectEvents, this case adds no response part when no rescan is
                // requested.
                case PresentationEventType.UserNotification_SelectAllEvents:
                    {
                        var view = (AlfaView)e.Sender;
                        e.ActionInfo = new AlfaActionInfo(new AlfaButton { Name = "SelectAllEvents" })
                        {
                            DataSet = EventNotificationsViewHelper.GetNotificationsDataSet(view),
                        };

                        EventNotificationsViewHelper.GetNotificationsCollectionControl(view).ExecuteControlEvent("OnExecuteAction", e.ActionInfo);

                        e.Type = PresentationEventType.Start;
                        e.Stop = true;

                        if (e.ActionInfo.RescanAfterExecution)
                        {
                            view.RescanObject();
                        }
                        return (e, false);
                    }

                case PresentationEventType.UserNotification_DownloadBatch:
                    {
                        var view = (AlfaView)e.Sender;
                        e.ActionInfo = new AlfaActionInfo(new AlfaButton { Name = "DownloadBatch" })
                        {
                            DataSet = EventNotificationsViewHelper.GetNotificationsDataSet(view),
                        };

                        EventNotificationsViewHelper.GetNotificationsCollectionControl(view).ExecuteControlEvent("OnExecuteAction", e.ActionInfo);


                        // The missing-file error here is an untranslated
                        // InvalidOperationException, unlike the single-file downloads.
                        var resultFileInfo = e.ActionInfo?.ResultFileInfo ?? throw new InvalidOperationException("File has not been found.");
                        var successMessage = Tr.Translate("File is ready for downloading.");
                        PrepareFileDownload(e, resultFileInfo.PhysicalFilePath, resultFileInfo.TargetName, successMessage);
                        // The generated batch file's physical path is recorded in the view's
                        // TmpFiles; this is the only download case that does so.
                        view.TmpFiles.Add(resultFileInfo.PhysicalFilePath);

                        return (e, true);
                    }

                // Configure and banner close only acknowledge with an empty response.
                case PresentationEventType.UserNotification_Configure:
                case PresentationEventType.UserNotification_ItemBannerClose:
                    e.ResponseParts.Add(EmptyResponseModel.Default);
                    return (e, false);
                // Uses the same dash-based parsing as the data quality handler, but builds the
                // link with CreateNavigateToLink. If parsing or link creation fails, the result is
                // an empty response.
                case PresentationEventType.UserNotification_NavigateToResult:
                    {
                        var jEvent = (string)e.EventPayload["data"];
                        var dashInd = jEvent.IndexOf("-");
                        if (dashInd > -1)
                        {
                            var itemId = jEvent.Substring(dashInd + 1);
                            if (!string.IsNullOrEmpty(itemId))
                            {
                                var itemRef = new AlfaReference(itemId);
                                if (!AlfaReference.IsNullOrEmpty(itemRef))
                                {
                                    e.ResponseParts.Add(new RemovePopupModel { SenderId = e.SenderId });
                                    e.Type = PresentationEventType.NavigateAppLink;
                                    e.SubType = ButtonOperation.Navigate;
                                    e.Sender = App;

                                    var link = EventNotificationsViewHelper.CreateNavigateToLink(ms, itemRef);
                                    if (!string.IsNullOrEmpty(link))
                                    {
                                        e.Arg = link;
                                        HandleEventInternal(e);
                                        return (e, false);
                                    }
                                }
                            }
                        }

                        // Mark item read normally handles PresentationEventType.NavigateAppLink
                        // simply do not rescan for now.
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                        return (e, false);
                    }
            }

            // Reached by ViewAll after its break and by any type not listed in the switch.
            return (e, false);
        }

        /// <summary>
        /// Adds the result model first with IsValid false, so every early return gives the client
        /// an invalid result with a message. The result becomes valid only when the request carries
        /// a token found in ModelSource.UploadDownloadStorageTokens.
        /// </summary>
        private PresentationEvent HandleFileViewValidationRequest(PresentationEvent e)
        {
            var fileValidationResultModel = new FileViewValidationResultModel { IsValid = false };
            e.ResponseParts.Add(fileValidationResultModel);
            // The request model is expected in Arg; anything else is reported as an incorrect
            // request.
            var data = e.Arg as VerifyViewFileRequestModel;
            if (data == null)
            {
                fileValidationResultModel.ValidationErrorMessage = "Incorrect request";
                return e;
            }
            var token = data.FileToken;
            if (string.IsNullOrEmpty(token))
            {
                fileValidationResultModel.ValidationErrorMessage = "Incorrect file token.";
                return e;
            }

            // FirstOrDefault with string equality returns the matching token or null; the match is
            // exact and ordinal.
            var tokenOk = ModelSource.UploadDownloadStorageTokens.FirstOrDefault(t => t == token);
            if (string.IsNullOrEmpty(tokenOk))
            {
                fileValidationResultModel.ValidationErrorMessage = "File not exist.";
                return e;
            }
            // The token echoed back is the stored one, which is equal to the requested token.
            fileValidationResultModel.VerifiedFileToken = tokenOk;
            fileValidationResultModel.IsValid = true;
            return e;
        }
    }
}
