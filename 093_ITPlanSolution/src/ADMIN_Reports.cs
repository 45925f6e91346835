/*
 * Builds the administrative tree of report folders and reports, optionally filtered by a search
 * string, and handles creating, re-parenting and bulk-updating those objects. OnGetData loads
 * every ALFA_REPORTFOLDER and ALFA_REPORT into a DataTree linked by PARENT, runs LIKE queries to
 * collect matching references, then fills a tree dataset through CreateFolderRow (recursive) and
 * CreateReportRow. The fields tree, pattern, matchedReports and matchedFolders are written by
 * OnGetData and read by the row builders, and OnAddInstance walks tree, so OnAddInstance needs a
 * prior OnGetData on the same instance. OnExecuteAction applies flag changes to the selected
 * reports or folders inside one transaction per action. ADMIN_UserGroupReports adds nothing to its
 * base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using QuanoLix;
using AlfaCore;
using AlfaCore.DataStructures;
using PrideRen;
using ZendeLin;

using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using QuanoLix.Logging;
using MibeNor.Factories;

namespace ITPlanSolution
{
  /// <summary>
  /// Presentation handler whose methods are bound to the framework events named in their AlfaMethod
  /// attributes; one instance keeps state between those calls.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class ADMIN_Reports : AlfaExecutable
  {
    /// <summary>
    /// Stays true for the instance's lifetime, so the button adjustment in OnGetData runs on its
    /// first call only.
    /// </summary>
    protected bool bInit = false;

    /// <summary>
    /// Rebuilt from scratch on each OnGetData; OnAddInstance uses the latest snapshot to detect
    /// parent loops, so relations added after that call are not reflected in it.
    /// </summary>
    protected DataTree tree;
    /// <summary>
    /// Search pattern after wildcarding and SQL escaping; an empty value means no filter and makes
    /// every visible node count as matched.
    /// </summary>
    protected string pattern = "";

    /// <summary>
    /// References returned by the last search query; used only through Contains, and emptied at the
    /// start of each OnGetData so an empty search does not reuse old matches.
    /// </summary>
    protected AlfaRefArray matchedReports = new AlfaRefArray();
    protected AlfaRefArray matchedFolders = new AlfaRefArray();

    public ADMIN_Reports()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      // Create a logger for this object type
      var logger = Cntx.ModelSource.ServiceProvider.GetRequiredService<MibeNor.Factories.IBriritorLoggerFactory>().CreateLogger<ADMIN_Reports>(LogSubjects.Presentation);
      // Read once so the same flag both creates the stopwatch and guards its use at the end; sw is
      // non-null exactly when debugEnabled is true.
      bool debugEnabled = logger.IsEnabled(LogLevel.Debug);


      Stopwatch sw = null;
      if (debugEnabled)
      {
        sw = new Stopwatch();
        sw.Start();
      }
      try
      {
        AlfaDataSet ds = null;
        AlfaButtonArray buttons = new AlfaButtonArray();
        anObject.RootButton.GetAllChildren(buttons);
        AlfaButton button = null;
        
        // The button tree is trimmed only on the first call, since a removed button would not be
        // found again.
        if (!bInit)
        {
          // In web mode the BuildQuery button is detached from its parent; desktop mode keeps it.
          if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Web)
          {
            button = buttons.FindByName("BuildQuery");
            if (button != null)  // only applicable to desktop - it is a GUI-dependent feature
              button.Parent.RemoveChildButton(button);
          }
          bInit = true;
        }

        // Create tree structure with folder/Report hierarchy
        tree = new DataTree(Cntx.ModelSource);
        // Both classes load the properties that the row builders and visibility checks read later,
        // and both name PARENT, the relation that OnCreateInstance and OnAddInstance set.
        ClassEntry aClassEntry = new ClassEntry("ALFA_REPORTFOLDER", "PARENT", "", "NAME,CAPTION,DESCRIPTION,ACCESSIBILITY,VISIBILITY,PARENT");
        tree.Classes.Add(aClassEntry);
        aClassEntry = new ClassEntry("ALFA_REPORT", "PARENT", "", "NAME,CAPTION,STATE,DESCRIPTION,TYPE,ACCESSIBILITY,VISIBILITY,PARENT,BASECLASSES,APPLYTOCLASS,RESTRICTTOADMINPROFILES");
        tree.Classes.Add(aClassEntry);
        tree.GetByParentProperty();

        // Get all root folder nodes
        DataTreeNodeCollection folderChildNodes = new DataTreeNodeCollection();
        // Only root-level nodes are taken here; deeper folders and reports are reached through the
        // recursion in CreateFolderRow over each node's Nodes.
        tree.RootNodes.GetNodes(folderChildNodes, "ALFA_REPORTFOLDER", false);
        // Get all root report nodes
        DataTreeNodeCollection reportChildNodes = new DataTreeNodeCollection();
        tree.RootNodes.GetNodes(reportChildNodes, "ALFA_REPORT", false);

        ds = Cntx.CreateDataSet("", "");
        ds.IsTree = folderChildNodes.Count > 0;
        ds.AddColumn("NAME", AlfaValueType.String, true);
        ds.AddColumn("CAPTION", AlfaValueType.String, true);
        ds.AddColumn("STATE", AlfaValueType.String, true);
        ds.AddColumn("DESCRIPTION", AlfaValueType.Path, true);
        ds.AddColumn("TYPE", AlfaValueType.String, true);
        ds.AddColumn("APPLYTOCLASS", AlfaValueType.String, true);
        ds.AddColumn("BASECLASSES", AlfaValueType.String, true);
        // Shown under this name but filled from the RESTRICTTOADMINPROFILES property in
        // CreateReportRow.
        ds.AddColumn("VIEWRESTRICTTOADMINPROFILES", AlfaValueType.Boolean, true);

        ds.Info = new AlfaDataSetInfo();

        // Column infos are created in display order, with Caption first and Name fourth,
        // independent of the order in which the columns were added above.
        ds.Info.CreateColInfo(SolTr.Translate("Caption"), ds.GetColIndex("CAPTION"), 50, true);
        ds.Info.CreateColInfo(SolTr.Translate("Description"), ds.GetColIndex("DESCRIPTION"), 100, true);
        ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.GetColIndex("TYPE"), 25, true);
        ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("NAME"), 50, true);
        ds.Info.CreateColInfo(SolTr.Translate("Object State"), ds.GetColIndex("STATE"), 25, true);
        ds.Info.CreateColInfo(SolTr.Translate("Apply to Class"), ds.GetColIndex("APPLYTOCLASS"), 100, true);
        ds.Info.CreateColInfo(SolTr.Translate("Base Classes"), ds.GetColIndex("BASECLASSES"), 100, true);
        ds.Info.CreateColInfo(SolTr.Translate("Restrict to Administrative User Profiles"), ds.GetColIndex("VIEWRESTRICTTOADMINPROFILES"), 10, true);

        // This row style is applied only to folder rows; report rows keep the default.
        AlfaDataSetRowInfo anObjectGroupInfo = DSStyle.GetObjectGroupInfo(ds);

        matchedFolders.Clear();
        matchedReports.Clear();

        // Example: with AutoWildCard on, "tax" becomes "*tax*" before escaping; a search of just
        // "*" (or its "%" form after escaping) is cleared below and means no filter.
        pattern = Cntx.GetStrValue(anObject.ContextReference, "SearchString");
        if (!String.IsNullOrWhiteSpace(pattern))
        {
          if (Cntx.ModelSource.SearchManager.AutoWildCard && !pattern.Contains("*"))
            pattern = "*" + pattern + "*";
        }
        pattern = AlfaSql.GetSqlString(pattern);

        if (pattern.Equals("*") || pattern.Equals("%"))
          pattern = "";

        // Both queries scan the whole class, not just root nodes, so matches anywhere in the
        // hierarchy are known before the tree is walked; an object matches on NAME, CAPTION or
        // DESCRIPTION.
        if (!string.IsNullOrEmpty(pattern))
        {
          AlfaSql aSql = new AlfaSql("ALFA_REPORT", "");
          aSql.Where = "(OR NAME LIKE '" + pattern + "' CAPTION LIKE '" + pattern +
                       "' DESCRIPTION LIKE '" + pattern + "')";
          AlfaDataSet aDataSet = Cntx.GetDataSet(aSql);

          matchedReports = aDataSet.GetRowsReferences();

          aSql = new AlfaSql("ALFA_REPORTFOLDER", "");
          aSql.Where = "(OR NAME LIKE '" + pattern + "' CAPTION LIKE '" + pattern +
                       "' DESCRIPTION LIKE '" + pattern + "')";
          aDataSet = Cntx.GetDataSet(aSql);

          matchedFolders = aDataSet.GetRowsReferences();
        }
        // A hidden root folder is skipped together with its whole subtree, because CreateFolderRow
        // is never called for it.
        for (int i = 0; i < folderChildNodes.Count; i++)
        {
          DataTreeNode aReportFolder = folderChildNodes[i];
          if (aReportFolder.GetStrValue("VISIBILITY", false).Equals("Hidden"))
            continue; // report folder has some visiblity restrictions for the current user

          // The row is added before it is known to be kept, because CreateFolderRow can raise
          // Matched when a descendant matches; the removal check must follow the recursion.
          aReportFolder.Matched = string.IsNullOrEmpty(pattern) || matchedFolders.Contains(aReportFolder.Reference);

          AlfaDataSetRow aDataSetRow = ds.AddEmptyRow();
          CreateFolderRow(ds, aDataSetRow, aReportFolder, anObjectGroupInfo);

          if (!aReportFolder.Matched)
            ds.RemoveRow(aDataSetRow.Reference);
        }

        // Root reports have no folder that could pull them in, so under a filter they appear only
        // if they matched themselves.
        for (int i = 0; i < reportChildNodes.Count; i++)
        {
          DataTreeNode aReport = reportChildNodes[i];
          if (aReport.GetStrValue("VISIBILITY", false).Equals("Hidden"))
            continue; // report has some visiblity restrictions for the current user

          if (!String.IsNullOrEmpty(pattern) && !matchedReports.Contains(aReport.Reference))
            continue;

          AlfaDataSetRow aDataSetRow = ds.AddEmptyRow();
          CreateReportRow(ds, aDataSetRow, aReport);
        }

        // The depth is known only after all rows exist, so TreeLevel is set last, before sorting
        // by caption.
        ds.Info.TreeLevel = ds.TreeDepth() + 1;
        ds.IsTree = true;
        ds.SortByColumn("CAPTION");
        anObject.DataSet = ds;
      }
      catch (Exception ex)
      {
        // On any failure the message is recorded and anObject.DataSet is left unassigned; the
        // timing below is still logged.
        anObject.ErrorState.SetError(ex.Message);
      }

      if (debugEnabled)
      {
        // Log the time elapsed.
        sw.Stop();
        logger.LogDebug($"{"ADMIN_Reports"} dataset created in {sw.Elapsed}.");
      }
    }
    /// <summary>
    /// Fills a folder row and recurses into its visible subfolders, then adds its reports. Matched
    /// is only ever raised here, never lowered, and on return it tells the caller whether to keep
    /// this row: true if the folder matched, a subfolder ended matched, or a report row was added.
    /// </summary>
    private void CreateFolderRow(AlfaDataSet ds, AlfaDataSetRow row, DataTreeNode parentNode,
                                   AlfaDataSetRowInfo anObjectGroupInfo)
    {
      row.RowInfo = anObjectGroupInfo;

      row.Reference = parentNode.Reference;
      row.Values[ds.GetColIndex("CAPTION")].Set(parentNode.GetValue("CAPTION"));
      row.Values[ds.GetColIndex("NAME")].Set(parentNode.GetValue("NAME"));
      row.Values[ds.GetColIndex("DESCRIPTION")].Set(parentNode.GetValue("DESCRIPTION"));

      // Captured before the subfolder loop can raise Matched, so it reflects only the folder's own
      // match (or no filter) when choosing its reports. Example: under "*tax*", folder "Finance"
      // does not match and holds "Tax summary" and "Budget"; only "Tax summary" is added, which
      // sets Finance.Matched so its row is kept. A matching folder "Tax" shows all of its reports.
      bool atLeastOneEmptyOrMatchedInSubSeries = parentNode.Matched;

      for (int i = 0; i < parentNode.Nodes.Count; i++)
      {
        DataTreeNode aChildNode = parentNode.Nodes[i];
        // Subfolders are handled in a first pass and reports in a second, so each folder's
        // sub-rows list folders before reports.
        if (aChildNode.ClassEntry.ClassName.Equals("ALFA_REPORTFOLDER"))
        {
          if (aChildNode.GetStrValue("VISIBILITY", false).Equals("Hidden"))
            continue; // report folder has some visiblity restrictions for the current user

          // With no filter this is always true, so no subfolder row is removed in that case.
          aChildNode.Matched = string.IsNullOrEmpty(pattern) || matchedFolders.Contains(aChildNode.Reference);

          if (aChildNode.Matched && !string.IsNullOrEmpty(pattern))
            parentNode.Matched = true;

          AlfaDataSetRow aSubRow = row.CreateSubRow();
          CreateFolderRow(ds, aSubRow, aChildNode, anObjectGroupInfo);

          // Read after the recursion, so a subfolder kept only for a deeper match also keeps this
          // folder.
          if (aChildNode.Matched)
            parentNode.Matched = true;
          else
          {
            // A subfolder that neither matched nor contains any match is dropped together with its
            // sub-rows.
            if (!aChildNode.Matched || String.IsNullOrWhiteSpace(pattern))
              row.Rows.Remove(aSubRow);
          }
        }
      }

      for (int i = 0; i < parentNode.Nodes.Count; i++)
      {
        DataTreeNode aChildNode = parentNode.Nodes[i];
        if (aChildNode.ClassEntry.ClassName.Equals("ALFA_REPORT"))
        {
          if (aChildNode.GetStrValue("VISIBILITY", false).Equals("Hidden"))
            continue; // report has some visiblity restrictions for the current user

          aChildNode.Matched = string.IsNullOrEmpty(pattern) || matchedReports.Contains(aChildNode.Reference);

          // Under a filter, a non-matching report is shown only when its folder itself matched.
          if (!aChildNode.Matched && !atLeastOneEmptyOrMatchedInSubSeries)
            continue;

          AlfaDataSetRow aSubRow = row.CreateSubRow();
          CreateReportRow(ds, aSubRow, aChildNode);

          // Any added report row keeps its folder, including in the unfiltered case.
          parentNode.Matched = true;
        }
      }
    }
    
    /// <summary>
    /// Copies the report's columns onto the row; APPLYTOCLASS and BASECLASSES are read as strings.
    /// The returned row is the one passed in.
    /// </summary>
    private AlfaDataSetRow CreateReportRow(AlfaDataSet ds, AlfaDataSetRow row, DataTreeNode aReport)
    {
      row.Reference = aReport.Reference;

      row.Values[ds.GetColIndex("CAPTION")].Set(aReport.GetValue("CAPTION"));
      row.Values[ds.GetColIndex("NAME")].Set(aReport.GetValue("NAME"));
      row.Values[ds.GetColIndex("STATE")].Set(aReport.GetValue("STATE"));
      row.Values[ds.GetColIndex("DESCRIPTION")].Set(aReport.GetValue("DESCRIPTION"));
      row.Values[ds.GetColIndex("APPLYTOCLASS")].Set(aReport.GetStrValue("APPLYTOCLASS", false));
      row.Values[ds.GetColIndex("BASECLASSES")].Set(aReport.GetStrValue("BASECLASSES", false));
      row.Values[ds.GetColIndex("TYPE")].Set(aReport.GetValue("TYPE"));
      row.Values[ds.GetColIndex("VIEWRESTRICTTOADMINPROFILES")].Set(aReport.GetValue("RESTRICTTOADMINPROFILES"));

      // Only Query-type reports outside web-service mode get the CanBuildQuery category; all other
      // rows keep their default category.
      if (aReport.GetStrValue("TYPE", false).Equals("Query") &&
          AlfaRunTimeEnv.IsWebService == false)
      {
        row.Category = "CanBuildQuery";
      }

      return row;
    }

    /// <summary>
    /// Presets a newly created instance: reports default to TYPE Query, and both classes start as
    /// private and visible. If exactly one folder is selected, the new object is placed under it.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.ClassName == "ALFA_REPORT")
          Cntx.PutValue(anInfo.Reference, "TYPE", AlfaReport.Types.Query.ToString());
        
        // Casting to PageableDataSetBasedPO throws for any other presentation object type; the
        // catch below records it as an error.
        AlfaRefArray aSelection = ((PageableDataSetBasedPO)anObject).DataSet.Selection;
        if (aSelection.Count == 1 && Cntx.IsA(aSelection[0], "ALFA_REPORTFOLDER"))
          Cntx.AddRelation(anInfo.Reference, "PARENT", aSelection[0]);

        Cntx.PutValue(anInfo.Reference,"ACCESSIBILITY",AlfaAccessibility.Private.ToString());
        Cntx.PutValue(anInfo.Reference,"VISIBILITY", Visibility.Visible.ToString());
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Sets the PARENT of the edited object to the single selected row; with no selection or with
    /// several selected rows nothing happens.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaRefArray aSelection = ((PageableDataSetBasedPO)anObject).DataSet.Selection;

        if (aSelection.Count == 1)
        {
          if (anInfo.Reference.Equals(aSelection[0]))
            throw new AlfaSolutionException(SolTr.Translate("You have selected the same object that you are currently working with."));

          // Walks up from the selection's parent in the cached tree. Example: with A > B > C,
          // editing A and selecting C visits B, then A, and throws, because making C the parent of
          // A would close a loop.
          DataTreeNode aNode = tree.RootNodes.Find(aSelection[0], true);
          aNode = aNode.Parent;

          while (aNode != null)
          {
            if (aNode.Reference.Equals(anInfo.Reference))
              throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the report hierarchy.") +
                                              SolTr.Translate("You have selected the parent object of the object that you are currently working with.") +
                                              SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object.") +
                                              SolTr.Translate("Please select a subordinate object."));
            aNode = aNode.Parent;
          }

          Cntx.AddRelation(anInfo.Reference, "PARENT", aSelection[0]);
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Runs a named bulk action on the current selection; a name not listed in the switch does
    /// nothing and leaves anInfo unchanged.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        switch (anInfo.Name)
        {
          case "ApplicableAPITrue":
            // Each report is loaded through ReportManager, changed, then written back to an
            // instance obtained for update, all inside one transaction.
            AlfaRefArray aSelection = ((PageableDataSetBasedPO)anObject).DataSet.GetSelection();
            bool transactionSuccessful = false;
            try
            {
              Cntx.StartTransaction();

              for (int i = 0; i < aSelection.Count; i++)
              {
                AlfaReport aReport = Cntx.ModelSource.ReportManager.GetReport(aSelection[i]);
                aReport.ApplicableForApi = true;
                AlfaInstance anInstance = Cntx.GetInstanceForUpdate(aReport.Reference);
                aReport.PutIntoInstance(anInstance);
                // Set only after a report is written, so an empty selection ends the transaction
                // with false.
                transactionSuccessful = true;
              }
            }
            catch(System.Exception ex)
            {
              // Wrapped and rethrown after finally has ended the transaction; the outer catch
              // records it, so NextOperation and Message are not set on failure.
              throw new AlfaSolutionException(ex);
            }
            finally { Cntx.EndTransaction(transactionSuccessful); }
            
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = SolTr.Translate("Applicable for REST API successfully set for Selected Reports");
            break;
          
          case "ApplicableAPIFalse":
            // Reuses the variables declared in the ApplicableAPITrue section, because all sections
            // of a switch share one scope.
            aSelection = ((PageableDataSetBasedPO)anObject).DataSet.GetSelection();
            transactionSuccessful = false;
            try
            {
              Cntx.StartTransaction();

              for (int i = 0; i < aSelection.Count; i++)
              {
                AlfaReport aReport = Cntx.ModelSource.ReportManager.GetReport(aSelection[i]);
                aReport.ApplicableForApi = false;
                AlfaInstance anInstance = Cntx.GetInstanceForUpdate(aReport.Reference);
                aReport.PutIntoInstance(anInstance);
                transactionSuccessful = true;
              }
            }
            catch(System.Exception ex)
            {
              throw new AlfaSolutionException(ex);
            }
            finally { Cntx.EndTransaction(transactionSuccessful); }
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = SolTr.Translate("Not Applicable for REST API successfully set for Selected Reports");
            break;

          // Same steps as the API cases, but these set ApplicableForAlfaBot instead.
          case "ApplicableBotTrue":
            aSelection = ((PageableDataSetBasedPO)anObject).DataSet.GetSelection();
            transactionSuccessful = false;
            try
            {
              Cntx.StartTransaction();

              for (int i = 0; i < aSelection.Count; i++)
              {
                AlfaReport aReport = Cntx.ModelSource.ReportManager.GetReport(aSelection[i]);
                aReport.ApplicableForAlfaBot = true;
                AlfaInstance anInstance = Cntx.GetInstanceForUpdate(aReport.Reference);
                aReport.PutIntoInstance(anInstance);
                transactionSuccessful = true;
              }
            }
            catch(System.Exception ex)
            {
              throw new AlfaSolutionException(ex);
            }
            finally { Cntx.EndTransaction(transactionSuccessful); }
            
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = SolTr.Translate("Applicable for AlfaBot successfully set for Selected Reports");
            break;

          case "ApplicableBotFalse":
            aSelection = ((PageableDataSetBasedPO)anObject).DataSet.GetSelection();
            transactionSuccessful = false;
            try
            {
              Cntx.StartTransaction();

              for (int i = 0; i < aSelection.Count; i++)
              {
                AlfaReport aReport = Cntx.ModelSource.ReportManager.GetReport(aSelection[i]);
                aReport.ApplicableForAlfaBot = false;
                AlfaInstance anInstance = Cntx.GetInstanceForUpdate(aReport.Reference);
                aReport.PutIntoInstance(anInstance);
                transactionSuccessful = true;
              }
            }
            catch(System.Exception ex)
            {
              throw new AlfaSolutionException(ex);
            }
            finally { Cntx.EndTransaction(transactionSuccessful); }
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = SolTr.Translate("Not Applicable for AlfaBot successfully set for Selected Reports");
            break;

          // Same transaction pattern, setting AlfaUIBehaviour on each selected report to Visible
          // here and to NotVisible in the next case.
          case "UIBehaviourTrue":
            aSelection = ((PageableDataSetBasedPO)anObject).DataSet.GetSelection();
            transactionSuccessful = false;
            try
            {
              Cntx.StartTransaction();

              for (int i = 0; i < aSelection.Count; i++)
              {
                AlfaReport aReport = Cntx.ModelSource.ReportManager.GetReport(aSelection[i]);
                aReport.AlfaUIBehaviour = AlfaUIReportBehaviourTypes.Visible;
                AlfaInstance anInstance = Cntx.GetInstanceForUpdate(aReport.Reference);
                aReport.PutIntoInstance(anInstance);
                transactionSuccessful = true;
              }
            }
            catch(System.Exception ex)
            {
              throw new AlfaSolutionException(ex);
            }
            finally { Cntx.EndTransaction(transactionSuccessful); }
            
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = SolTr.Translate("Selector Behaviour successfully set to Visible for the Selected Reports.");
            break;

          case "UIBehaviourFalse":
            aSelection = ((PageableDataSetBasedPO)anObject).DataSet.GetSelection();
            transactionSuccessful = false;
            try
            {
              Cntx.StartTransaction();

              for (int i = 0; i < aSelection.Count; i++)
              {
                AlfaReport aReport = Cntx.ModelSource.ReportManager.GetReport(aSelection[i]);
                aReport.AlfaUIBehaviour = AlfaUIReportBehaviourTypes.NotVisible;
                AlfaInstance anInstance = Cntx.GetInstanceForUpdate(aReport.Reference);
                aReport.PutIntoInstance(anInstance);
                transactionSuccessful = true;
              }
            }
            catch(System.Exception ex)
            {
              throw new AlfaSolutionException(ex);
            }
            finally { Cntx.EndTransaction(transactionSuccessful); }
            
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = SolTr.Translate("Selector Behaviour successfully set to Not Visible for the Selected Reports.");
            break;

          case "FolderUIBehaviourTrue":
          case "FolderUIBehaviourFalse":
            // One section serves both names; the action name only selects the value written to
            // each folder and each report beneath it.
            AlfaUIReportBehaviourTypes setValue = AlfaUIReportBehaviourTypes.NotVisible;
            if (anInfo.Name == "FolderUIBehaviourTrue")
              setValue = AlfaUIReportBehaviourTypes.Visible;

            aSelection = ((PageableDataSetBasedPO)anObject).DataSet.GetSelection();
            transactionSuccessful = false;
            try
            {
              Cntx.StartTransaction();

              for (int i = 0; i < aSelection.Count; i++)
              {
                // Selected rows that are not report folders are not found here and are skipped; if
                // no folder is found, the transaction ends with false.
                AlfaReportFolder aFolder = Cntx.ModelSource.ReportManager.ReportFolders.Find(aSelection[i]);
                if (aFolder != null)
                {
                  aFolder.AlfaUIBehaviour = setValue;
                  AlfaInstance anInstance = Cntx.GetInstanceForUpdate(aFolder.Reference);
                  aFolder.PutIntoInstance(anInstance);

                  // propagate the change to lower folders and to reports
                  AlfaReportFolderArray reportFolders = new AlfaReportFolderArray();
                  aFolder.GetAllFolders(reportFolders);
                  for (int r = 0; r < reportFolders.Count; r++)
                  {
                    // The selected folder, already written above, is not written twice if it
                    // appears in this list; its own reports are still updated by the inner loop.
                    if (reportFolders[r].Reference != aFolder.Reference)
                    {
                      reportFolders[r].AlfaUIBehaviour = setValue;
                      anInstance = Cntx.GetInstanceForUpdate(reportFolders[r].Reference);
                      reportFolders[r].PutIntoInstance(anInstance);
                    }


                    for (int i1=0; i1 < reportFolders[r].Reports.Count; i1++)
                    {
                      AlfaReport aReport = reportFolders[r].Reports[i1];
                      aReport.AlfaUIBehaviour = setValue;
                      anInstance = Cntx.GetInstanceForUpdate(aReport.Reference);
                      aReport.PutIntoInstance(anInstance);

                    }
                  }

                  transactionSuccessful = true;
                }
              }
            }
            catch(System.Exception ex)
            {
              throw new AlfaSolutionException(ex);
            }
            finally { Cntx.EndTransaction(transactionSuccessful); }
            
            anInfo.NextOperation = ButtonOperation.Refresh;

            if (setValue == AlfaUIReportBehaviourTypes.Visible)
              anInfo.Message = SolTr.Translate("Selector Behaviour successfully set to Visible for the Selected Report Folders.");
            else
              anInfo.Message = SolTr.Translate("Selector Behaviour successfully set to Not Visible for the Selected Report Folders.");
            break;

          case "ClearUserContextSettings":
            aSelection = ((PageableDataSetBasedPO)anObject).DataSet.GetSelection();
            
            // Runs outside any transaction; the clearing is left entirely to the context instance
            // manager.
            Cntx.ModelSource.ContextInstanceManager.ClearSettingsForReports(aSelection);
            
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = SolTr.Translate("User Context Settings cleared for Selected Reports.");
            break;
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }

  
  /// <summary>
  /// Declares no members of its own; all of its behaviour comes from ADMIN_ProflieReports, and the
  /// AlfaClass attribute registers it as a separate presentation handler.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class ADMIN_UserGroupReports : ADMIN_ProflieReports
  {
    public ADMIN_UserGroupReports()
    {
    }
  }
}
