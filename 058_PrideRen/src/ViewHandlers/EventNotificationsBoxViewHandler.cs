/*
 * Serves the notifications box view. On control data requests it refetches the user's
 * notifications from IUserEventsNotificationManager and reapplies the earlier row selection. On
 * actions it marks notifications as read, or produces a downloadable result or log file for one
 * event. The public entry points tagged with AlfaMethodAttribute only forward to protected virtual
 * methods, so derived handlers can replace data loading, action handling and the choice of rows
 * that mark-all-as-read affects. The two file-producing helpers write either through
 * IUploadDownloadFileStorageProvider or to a runtime temp path, depending on the caller's flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;

using AlfaCore;
using AlfaCore.Events;
using AlfaCore.Infrastructure;
using AlfaCore.UserNotifications;

using MibeNor.ResourceProviders;

using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.ViewHandlers;

public class EventNotificationsBoxViewHandler : AlfaExecutable
{
    /// <summary>
    /// OnGetControlData
    /// </summary>
    /// <param name="aView"></param>
    /// <param name="aCtrl"></param>
    [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
    public void GetNotificationItems(IAlfaView aView, IAlfaControl aCtrl)
    {
        // Forwards to the virtual implementation, so a derived handler can change how the dataset
        // is loaded.
        GetNotificationItemsImpl(aCtrl);
    }

    protected virtual void GetNotificationItemsImpl(IAlfaControl aCtrl)
    {
        SetNotificationItemsDataset(aCtrl, false);
    }

    protected void SetNotificationItemsDataset(IAlfaControl aCtrl, bool bFetchAll)
    {
        // Selection exists only on the rows of the current dataset, so the selected references are
        // saved before the dataset is replaced. A control without a dataset yields an empty set.
        var selectedRowRefs = aCtrl.DataSet?.Rows.Enumerate().Where(row => row.IsSelected).Select(row => row.Reference).ToHashSet() ?? new HashSet<AlfaReference>();

        var notificationManager = base.Cntx.ModelSource.ServiceProvider.GetRequiredService<IUserEventsNotificationManager>();
        // User and model source come from the execution context. The third argument is passed as
        // null, and bFetchAll is passed through unchanged.
        var newDataSet = notificationManager.FetchNotifications(base.Cntx.ModelSource.User, base.Cntx.ModelSource, null, bFetchAll);

        // Rows of the fresh dataset whose reference was selected before become selected again, and
        // references no longer present are dropped. Example: A and B selected before, new rows A
        // and C, so only A ends up selected.
        if (selectedRowRefs.Any())
        {
            foreach (var row in newDataSet.Rows.Where(rw => selectedRowRefs.Contains(rw.Reference)))
            {
                row.IsSelected = true;
            }
        }

        // The dataset is replaced as the last step, after the new rows carry the earlier
        // selection.
        aCtrl.DataSet = newDataSet;
    }

    /// <summary>
    /// OnExecuteAction
    /// </summary>
    /// <param name="anObject"></param>
    /// <param name="anInfo"></param>
    [AlfaMethodAttribute("ViewHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaControl anObject, AlfaActionInfo anInfo)
    {
        // Same forwarding pattern as GetNotificationItems: action names are routed to the virtual
        // handler.
        OnExecuteActionImpl(anObject, anInfo);
    }

    protected virtual void OnExecuteActionImpl(AlfaControl anObject, AlfaActionInfo anInfo)
    {
        switch (anInfo.Name)
        {
            case "MarkAsRead":
                // 'anInfo.Reference' should refer to clicked element
                var refForMarkingAsRead = anInfo.Reference;
                // A single clicked item is required, and it is wrapped in a one-element sequence
                // for SetRead.
                if (AlfaReference.IsNullOrEmpty(refForMarkingAsRead))
                    throw new InvalidOperationException("No item reference passed.");

                // mark specific item as read
                Cntx.ModelSource.ServiceProvider.GetRequiredService<IUserEventsNotificationManager>().SetRead(refForMarkingAsRead.ToEnumerable(), true, Cntx.ModelSource);

                anInfo.RescanAfterExecution = true;     // this operation retreives UserNotificationsDataSet which should be updated
                anInfo.RescanGUIAfterExecution = true;  // and GUI too!
                break;

            case "MarkAllAsRead":
                // Both the dataset and a UserNotificationsParameters argument are required. An
                // argument of another type fails the same way as a missing one.
                var targetDataSet = anInfo.DataSet ?? throw new InvalidOperationException("Events data set has not been provided");
                var radioButtonInfo = anInfo.Argument as UserNotificationsParameters ?? throw new InvalidOperationException("Notification parameters have not been provided");

                // An empty dataset leaves the method early, without calling SetRead or touching
                // the rescan flags.
                if (targetDataSet.Count == 0)
                    return;

                var categoryColIndex = targetDataSet.GetColIndex(UserNotificationsDataSet.ColumnNames.NOTIFICATIONCATEGORY.ToString());
                // The category column must exist even when a derived SelectAffectedEventRefs does
                // not read it, so a malformed dataset is rejected before anything is marked.
                if (categoryColIndex < 0)
                    throw new InvalidOperationException("Notifications data set has incorrect structure");

                var currentCat = radioButtonInfo.SelectedNotificationCategory;

                // Which rows count is decided by SelectAffectedEventRefs. This class filters by
                // category, while the center handler uses the row selection instead.
                var eventRefs = SelectAffectedEventRefs(targetDataSet, radioButtonInfo);

                Cntx.ModelSource.ServiceProvider.GetRequiredService<IUserEventsNotificationManager>().SetRead(eventRefs, true, Cntx.ModelSource);

                anInfo.RescanAfterExecution = true;     // this operation retreives UserNotificationsDataSet which should be updated
                anInfo.RescanGUIAfterExecution = true;  // and GUI too!
                break;

            case "DownloadResultFile":
                // 'anInfo.Reference' should refer to clicked element
                var resultFileDownload = CreateDownloadResultPhysicalFile(anObject, anInfo.Reference, true);

                anInfo.ResultFileInfo = resultFileDownload;
                anObject.View.TempFileTokens.Add(resultFileDownload.PhysicalFilePath);
                break;

            case "DownloadLogFile":
                // 'anInfo.Reference' should refer to clicked element
                var logFileDownload = CreateLogPhysicalFile(anObject, anInfo.Reference, true);

                anInfo.ResultFileInfo = logFileDownload;
                anObject.View.TempFileTokens.Add(logFileDownload.PhysicalFilePath);
                break;

            default:
                break;
        }
    }

    protected AlfaActionInfo.ResultFileInformation CreateDownloadResultPhysicalFile(AlfaControl anObject, AlfaReference eventRef, bool bUseStorageProvider)
    {
        // The event rows come from the control's own dataset, where GetActionOfType looks up the
        // DownloadResult action for eventRef. A missing action raises an exception.
        var ds = anObject.DataSet ?? throw new InvalidOperationException("Events data set has not been provided");

        var resutlActionInfo = EventNotificationsViewHelper.GetActionOfType(NotificationAction.NotificationActionTypes.DownloadResult, ds, eventRef);
        if (resutlActionInfo == null)
            throw new InvalidOperationException($"action {NotificationAction.NotificationActionTypes.DownloadResult} has not been found.");

        // The action's ID is used as the reference of the document to download. An empty
        // reference, or a document the DocManager cannot find, aborts; the latter raises a
        // translated AlfaSolutionException.
        var documentReference = new AlfaReference(resutlActionInfo.ID);
        if (AlfaReference.IsNullOrEmpty(documentReference))
            throw new InvalidOperationException("File for downloading does not exist.");

        var docMan = Cntx.ModelSource.DocManager;
        var doc = docMan.FindDocumentByReference(documentReference);
        if (doc == null)
            throw new AlfaSolutionException(Tr.Translate("File has not been found."));

        // create temp physical file and return its path.
        if (bUseStorageProvider)
        {
            // Storage branch: the storage is named after the document and filled through a write
            // stream that is disposed before returning.
            var fileProvider = Cntx.ModelSource.ServiceProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
            var physicalFilePath = fileProvider.CreateFileStorage(doc.Name).Result;
            using (Stream tmpStm = fileProvider.CreateWriteStream(physicalFilePath))
                docMan.DownloadDocument(doc, tmpStm);

            return new AlfaActionInfo.ResultFileInformation(doc.Name, physicalFilePath, true);
        }

        // Temp branch: the physical name is a fresh Base36 GUID, so documents with equal names get
        // different temp files, while the returned target name stays doc.Name.
        string filePath = Cntx.ModelSource.ServiceProvider.GetRequiredService<IRuntimePathManager>().GetTempFilePhysicalPath(Base36Utility.CreateBase36Guid());

        docMan.DownloadDocument(doc, filePath);

        // write result by documents manager.
        return new AlfaActionInfo.ResultFileInformation(doc.Name, filePath, true);
    }

    protected AlfaActionInfo.ResultFileInformation CreateLogPhysicalFile(AlfaControl anObject, AlfaReference eventRef, bool bUseStorageProvider)
    {
        var ds = anObject.DataSet ?? throw new InvalidOperationException("Events data set has not been provided");

        // The DownloadLog action is looked up only to confirm that the event offers a log. The
        // text itself comes from the event's notification source.
        var logActionInfo = EventNotificationsViewHelper.GetActionOfType(NotificationAction.NotificationActionTypes.DownloadLog, ds, eventRef);
        if (logActionInfo == null)
            throw new InvalidOperationException($"action {NotificationAction.NotificationActionTypes.DownloadLog} has not been found.");

        // The first row matching eventRef supplies the NOTIFICATIONSOURCE reference. A missing row
        // or an empty source is an error.
        var rw = ds.FindRowsByReference(eventRef).FirstOrDefault();

        if (rw == null) throw new InvalidOperationException("Event reference is incorrect.");
        var notificationSourceReference = rw.GetReference(ds.GetColIndex(UserNotificationsDataSet.ColumnNames.NOTIFICATIONSOURCE.ToString()));

        if (AlfaReference.IsNullOrEmpty(notificationSourceReference))
            throw new InvalidOperationException("Notification Event Source is incorrect.");

        var view = (AlfaView)anObject.View;

        // The log is obtained by passing a NotificationLogDownload button operation, with the
        // source reference attached, through the view's PreprocessEvent. The text is then read
        // from the event's Message. A null message yields a file holding only a line break.
        var presentationEvent = new PresentationEvent(view, new AlfaButton() { Operation = ButtonOperation.NotificationLogDownload });
        presentationEvent.ActionInfo.Reference = notificationSourceReference;
        view.PreprocessEvent(presentationEvent);

        var logText = presentationEvent.Message ?? string.Empty;
        // A new GUID plus .txt serves as both the storage name and the target name returned to the
        // caller.
        var fileName = AlfaGuid.New() + ".txt";

        // create temp physical file and return its path.
        if (bUseStorageProvider)
        {
            var fileProvider = Cntx.ModelSource.ServiceProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
            var physicalFilePath = fileProvider.CreateFileStorage(fileName).Result;
            using (Stream fsWr = fileProvider.CreateWriteStream(physicalFilePath))
            using (var tempWriter = new StreamWriter(fsWr))
            {
                tempWriter.WriteLine(logText);
            }

            return new AlfaActionInfo.ResultFileInformation(fileName, physicalFilePath, true);
        }
        else
        {
            var runtimePathManager = Cntx.ModelSource.ServiceProvider.GetRequiredService<IRuntimePathManager>();

            string filePath = runtimePathManager.GetTempFilePhysicalPath(fileName);

            // FileMode.Create overwrites any existing file at that temp path.
            using (var fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var tempWriter = new StreamWriter(fileStream))
            {
                tempWriter.WriteLine(logText);
            }

            return new AlfaActionInfo.ResultFileInformation(fileName, filePath, true);
        }
    }

    protected virtual IEnumerable<AlfaReference> SelectAffectedEventRefs(AlfaDataSet ds, UserNotificationsParameters parameters)
    {
        EventNotificationCategory currentCat = parameters.SelectedNotificationCategory;

        // Category filter for mark-all-as-read: with All, every row is returned; otherwise only
        // rows whose category text parses to the chosen value are kept. Example: with category X
        // chosen, a row holding "X" is kept, and a row whose text fails to parse is dropped
        // because it counts as All.
        int eventCategoryColIndex = ds.GetColIndex(UserNotificationsDataSet.ColumnNames.NOTIFICATIONCATEGORY.ToString());
        if (eventCategoryColIndex < 0)
        {
            throw new InvalidOperationException("Notifications data set has incorrect structure");
        }

        return ds.Rows.Enumerate()
            .Where(row => currentCat == EventNotificationCategory.All || GetEventCategory(row, eventCategoryColIndex) == currentCat)
            .Select(row => row.Reference);
    }

    private EventNotificationCategory GetEventCategory(AlfaDataSetRow row, int colIndex)
    {
        // Category text that is missing or does not parse falls back to All, which equals the
        // chosen category only when All is chosen, and then every row is kept anyway.
        if (!Enum.TryParse<EventNotificationCategory>(row.GetString(colIndex, false), out var result))
            result = EventNotificationCategory.All;

        return result;
    }
}
