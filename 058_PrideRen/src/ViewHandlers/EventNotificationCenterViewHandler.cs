/*
 * Drives a notification center view on top of the notifications box handler. On entering the view
 * it retypes the first Html control, and it asks the notification manager for the full
 * notification set. It handles row selection and batch download itself and passes every other
 * action to the base class. Selection is kept on the dataset rows. Batch download turns each
 * selected row's download actions into temporary files, zips them under names made unique, and
 * deletes the temporary files afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using QuanoLix;
using QuanoLix.Cryptography;

using AlfaCore;
using AlfaCore.Events;
using AlfaCore.Infrastructure;
using AlfaCore.UserNotifications;

using MibeNor.ResourceProviders;

using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.ViewHandlers;

public class EventNotificationCenterViewHandler : EventNotificationsBoxViewHandler
{
    /// <summary>
    /// OnEnterView
    /// </summary>
    /// <param name="aView"></param>
    [AlfaMethodAttribute("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
        // TraverseControls walks the view's controls, and only the first one it yields with Type
        // "Html" is used, so a view with several such controls gets just one retyped.
        var c = ((AlfaView)aView).TraverseControls().FirstOrDefault(ctrl => ctrl.Type == "Html");
        if (c == null)
            throw new InvalidOperationException("Expected control has not been found.");

        // The control is changed in place. Because of the check above, a view passing through this
        // handler always ends up with one control of type EventNotificationCenter.
        c.Type = "EventNotificationCenter";
    }

    protected override void GetNotificationItemsImpl(IAlfaControl aCtrl)
    {
        // This is the same dataset refresh as the base box, except that bFetchAll is true where
        // the base passes false. Any earlier row selection is carried over by
        // SetNotificationItemsDataset.
        SetNotificationItemsDataset(aCtrl, true);
    }

    protected override IEnumerable<AlfaReference> SelectAffectedEventRefs(AlfaDataSet ds, UserNotificationsParameters parameters)
    {
        // actual filtering for Notification Center is done on client side! Here we just accept or of selected or all events as actually selected
        bool isNothingSelected = !ds.Rows.Enumerate().Any(row => row.IsSelected);

        // isNothingSelected is computed once, up front. The Where then keeps every row when it is
        // true, and only the selected rows otherwise. Example: rows A, B, C with only B selected
        // yield B; with none selected they yield A, B, C. The category in parameters is not used
        // here, unlike in the base filter.
        return ds.Rows.Enumerate().Where(row => isNothingSelected || row.IsSelected).Select(row => row.Reference);
    }

    /// <summary>
    /// Handles selection and batch download for the center. Any other action name falls through to
    /// the base handler.
    /// </summary>
    protected override void OnExecuteActionImpl(AlfaControl anObject, AlfaActionInfo anInfo)
    {
        switch (anInfo.Name)
        {
            case "SelectEvents":
                // 'anInfo.DataSet' should mark all selected events
                var selectedRefs = anInfo.RefBlock;
                // RefBlock holds the references reported as selected. A missing block or dataset
                // is an error, while an empty block is a valid request to clear the selection.
                if (selectedRefs == null)
                    throw new InvalidOperationException("Selected events have not been provided");

                var ds0Selection = anInfo.DataSet;
                if (ds0Selection == null)
                    throw new InvalidOperationException("Events data set has not been provided");

                // An empty block deselects every row. Otherwise each row's flag is overwritten, so
                // rows not listed are deselected rather than left as they were. Example: rows A,
                // B, C with block {C} end with only C selected.
                if (selectedRefs.Count == 0)
                {
                    // marking all as not selected
                    foreach (var row in ds0Selection.Rows)
                    {
                        row.IsSelected = false;
                    }
                }
                else
                {
                    foreach (var row in ds0Selection.Rows)
                    {
                        row.IsSelected = selectedRefs.Contains(row.Reference);
                    }
                }

                anInfo.RescanAfterExecution = false;   // datasets are already updated (given info  was already fetched)..
                anInfo.RescanGUIAfterExecution = false;   // .. and selection update is done on client side. No network transmittion envolved.
                break;

            case "SelectAllEvents":
                // 'anInfo.DataSet' should contain all event data
                var ds0 = anInfo.DataSet;
                if (ds0 == null)
                    throw new InvalidOperationException("Events data set has not been provided");

                // The scan sets the flag if any row is unselected, and the second loop applies
                // that flag to all rows, which makes this a toggle. Rows [selected, unselected]
                // become all selected, and all-selected rows become all unselected. With no rows
                // the flag stays false and nothing changes.
                var notAllOfThemAreSelected = false;
                foreach (var selectionMarker in ds0.Rows
                    .Select(row => row.IsSelected))
                {
                    if (selectionMarker == false)
                        notAllOfThemAreSelected = true;
                }

                foreach (var row in ds0.Rows)
                {
                    row.IsSelected = notAllOfThemAreSelected;
                }

                anInfo.RescanAfterExecution = false;   // datasets are already updated..
                anInfo.RescanGUIAfterExecution = true;  // .. but GUI is not.
                break;

            case "DownloadBatch":
                // 'anInfo.DataSet' should contain events to be downloaded
                var ds = anInfo.DataSet;
                if (ds == null)
                    throw new InvalidOperationException("Events data set has not been provided");

                // Column indexes are resolved once by name and reused for every row. The actions
                // column holds a JSON array of NotificationAction, and the source column decides
                // whether a row can yield files at all.
                int actionColIndex = ds.GetColIndex(UserNotificationsDataSet.ColumnNames.ACTIONS.ToString()),
                    notificationSourceColIndex = ds.GetColIndex(UserNotificationsDataSet.ColumnNames.NOTIFICATIONSOURCE.ToString());

                // Collects the temp files from all selected rows. This list is also what the
                // finally block deletes, so every file produced by the create methods below must
                // be added to it.
                List<AlfaActionInfo.ResultFileInformation> filesToBeDownloadedPhysically = new();

                var view = anObject.View;
                var runtimePathManager = Cntx.ModelSource.ServiceProvider.GetRequiredService<IRuntimePathManager>();

                try
                {
                    // Only rows flagged as selected are processed, in dataset order. That flag is
                    // set by SelectEvents and SelectAllEvents above.
                    foreach (var r in ds.Rows.Where(r => r.IsSelected))
                    {
                        var eventReference = r.Reference;

                        if (AlfaReference.IsNullOrEmpty(r.GetReference(notificationSourceColIndex)))
                            continue;       // no affected documents defined, so no files might be downloaded for this element

                        // An empty or missing actions string means no actions, rather than a parse
                        // error.
                        var serializedActions = r.GetString(actionColIndex, false);
                        var actions = string.IsNullOrEmpty(serializedActions)
                            ? Array.Empty<NotificationAction>()
                            : JsonUtils.DeserializeObject<NotificationAction[]>(serializedActions, false);

                        foreach (var action in actions)
                        {
                            // Only the two download action types produce files; other action types
                            // are skipped. Both helpers get bUseStorageProvider false, so their
                            // files land in runtime temp paths and are removed by the finally
                            // block below.
                            switch (action.ActionType)
                            {
                                case NotificationAction.NotificationActionTypes.DownloadResult:
                                    {
                                        // download signal document
                                        var fileForBatchDownload = CreateDownloadResultPhysicalFile(anObject, eventReference, false);
                                        if (fileForBatchDownload != null)
                                            filesToBeDownloadedPhysically.Add(fileForBatchDownload);
                                        break;
                                    }

                                case NotificationAction.NotificationActionTypes.DownloadLog:
                                    {
                                        // create log file from notification service(no document involved)
                                        var logFileForBatchDownload = CreateLogPhysicalFile(anObject, eventReference, false);
                                        if (logFileForBatchDownload != null)
                                            filesToBeDownloadedPhysically.Add(logFileForBatchDownload);
                                        break;
                                    }
                            }
                        }

                        // This check runs after each row that passed the source check. It throws
                        // as soon as such a row leaves the list still empty, and once any file has
                        // been collected it can no longer fire.
                        if (!filesToBeDownloadedPhysically.Any())
                            throw new EventNotificationNothingToDownloadException(Tr.Translate("Selected actions do not actually contain files to download."));
                    }

                    // verify name collision - get distinct names of documents
                    filesToBeDownloadedPhysically = filesToBeDownloadedPhysically
                        .GroupBy(fi => fi.TargetName.ToLowerInvariant())
                        .SelectMany(gr => gr.Select((el, index) => new AlfaActionInfo.ResultFileInformation(GetIndexedFileName(el.TargetName, index), el.PhysicalFilePath, true)))
                        .ToList();

                    // Zip all and attach as action result
                    var batchDownloadZipFileName = $"EventsFiles_{DateTime.Now:yyyyMMdd_HHmmss}.zip";
                    // create lists of names and paths
                    var physicalFiles = new string[filesToBeDownloadedPhysically.Count];
                    // By this point GroupBy has renamed names that differ only in case. Within
                    // each case-insensitive group the first keeps its name and later ones get (1),
                    // (2) and so on; e.g. Report.pdf, report.pdf, Log.txt become Report.pdf,
                    // report(1).pdf, Log.txt. The two arrays are filled in parallel, so index i
                    // pairs a physical path with its entry name.
                    var targetNames = new string[filesToBeDownloadedPhysically.Count];
                    for (var i = 0; i < filesToBeDownloadedPhysically.Count; i++)
                    {
                        var fileInfo = filesToBeDownloadedPhysically[i];
                        physicalFiles[i] = fileInfo.PhysicalFilePath;
                        targetNames[i] = fileInfo.TargetName;
                    }

                    IUploadDownloadFileStorageProvider fileStorageProvider = Cntx.ModelSource.ServiceProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
                    // CreateFileStorage is waited on synchronously through Result. The returned
                    // path is written here and handed back as the result file. It is not in
                    // filesToBeDownloadedPhysically, so the finally block leaves the zip in place.
                    var zipTargetPhysicalPath = fileStorageProvider.CreateFileStorage(batchDownloadZipFileName).Result;
                    using (var outFile = fileStorageProvider.CreateWriteStream(zipTargetPhysicalPath))
                    {
                        // Entry names come from targetNames, matched to physicalFiles by index, so
                        // the renamed names above are the ones that appear in the archive.
                        ZipUtils.ZipFiles(outFile, physicalFiles, false, string.Empty, string.Empty, targetNames);
                    }

                    // The target name is the zip name stamped with local time in the
                    // yyyyMMdd_HHmmss format.
                    anInfo.ResultFileInfo = new AlfaActionInfo.ResultFileInformation(batchDownloadZipFileName, zipTargetPhysicalPath, true);
                }
                finally
                {
                    // clear temp file
                    foreach (var p in filesToBeDownloadedPhysically.Select(fi => fi.PhysicalFilePath))
                    {
                        try
                        {
                            // This runs on success and on failure, including the
                            // nothing-to-download exception. Delete errors are swallowed, so
                            // cleanup does not replace the outcome of the try block.
                            File.Delete(p);
                        }
                        catch
                        {
                            // neglect
                        }
                    }
                }

                break;
            default:
                // backward compatibility for two boxes refreshing
                base.OnExecuteActionImpl(anObject, anInfo);
                break;
        }
    }

    /// <summary>
    /// Index 0 returns the name unchanged, and any other index is inserted before the last
    /// extension, using invariant digits. Example: ("a.tar.gz", 2) gives "a.tar(2).gz", and
    /// ("notes", 1) gives "notes(1)".
    /// </summary>
    internal static string GetIndexedFileName(string fileName, int index)
    {
        if (index == 0)
            return fileName;

        return Path.GetFileNameWithoutExtension(fileName) + "(" + index.ToString(CultureInfo.InvariantCulture) + ")" + Path.GetExtension(fileName);
    }
}
