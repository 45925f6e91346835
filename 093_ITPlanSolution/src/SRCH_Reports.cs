/*
 * Builds a tree-shaped report browser. Report folders and reports are read into a DataTree through
 * their PARENT property, filtered by a search pattern, state, visibility, rights and per-user
 * usage records, then emitted as nested dataset rows sorted by caption. OnGetData fills the shared
 * fields (user, profile, groups, usage records, search matches) that CreateFolderRow,
 * CreateReportRow, IsAccessible, IsIncluded and IsRelevant read, so those helpers depend on an
 * earlier OnGetData on the same instance. OnAddInstance writes an Included usage record for the
 * user, and DetachReport in OnExecuteAction deletes the user's own records. Failures are recorded
 * on the presentation object's error state.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Logging;
using AlfaCore;
using PrideRen;
using MibeNor.Factories;
using AlfaCore.DataStructures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;



namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
    public class SRCH_Reports : AlfaExecutable
		{
			public const string DEFAULT_REPORTVIEW = "REP_ReportExecution"; 
                           protected AlfaRefArray userGroups;
                           /// <summary>
                           /// userRef, curProfile and userGroups are resolved only while still
                           /// empty or null, so later OnGetData calls on the same instance reuse
                           /// the first user found.
                           /// </summary>
                           protected AlfaReference userRef = AlfaReference.Empty;
                           protected AlfaReference curProfile = AlfaReference.Empty;
                           /// <summary>
                           /// Refreshed from the current profile on each OnGetData; when false,
                           /// CreateReportRow marks reports flagged RESTRICTTOADMINPROFILES as not
                           /// accessible.
                           /// </summary>
                           private bool _isAdminProfile = false;  
                           protected AlfaReference baseArtifact = AlfaReference.Empty;
                           protected string baseClassName = "";
                           protected string baseFullClassName = "";
                           protected AlfaReportManager reportMan;
                           protected DataTree tree;
                           protected AlfaReportUsageArray userUsage;
                           /// <summary>
                           /// Strike-out variant of the application font, created in OnGetData and
                           /// put on rows for reports the user may not open.
                           /// </summary>
                           protected Font notAccessibleFont;
                           protected AlfaInstance urlInst;
                           /// <summary>
                           /// Escaped LIKE pattern built from the context's SearchString; an empty
                           /// value means the tree is not filtered by search.
                           /// </summary>
                           protected string pattern = "";
                           /// <summary>
                           /// matchedReports and matchedFolders hold the references whose NAME,
                           /// CAPTION or DESCRIPTION matched the pattern; both are cleared on each
                           /// OnGetData.
                           /// </summary>
                           protected AlfaRefArray matchedReports = new AlfaRefArray();
                           /// <summary>
                           /// When true, IsRelevant keeps only object-view and navigation reports
                           /// that apply to the base artifact's class.
                           /// </summary>
                           protected bool bObjectReports = false;
                           protected AlfaRefArray matchedFolders = new AlfaRefArray();
    
		
		
			[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		    public virtual void OnGetData(AlfaPresentationDataSet anObject)
		    {
			   
			// Timing runs only when debug logging is enabled; otherwise watch stays null, and the
			// same flag guards its use at the end.
			var logger = Cntx.ModelSource.ServiceProvider.GetRequiredService<IBriritorLoggerFactory>().CreateLogger<SRCH_Reports>(LogSubjects.Report);
				var measureTimes = logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug);
                System.Diagnostics.Stopwatch watch = null;
				if (measureTimes)
				{
					watch = new System.Diagnostics.Stopwatch();
					watch.Start();
				}

              try
			   {
						   
                   _isAdminProfile = Cntx.ModelSource.User.CurrentProfile.IsAdmin;
			
				bool bFirstRead = false;
				anObject.DataSet = null;
				// The base class names are updated only for a base reference that resolves to an
				// instance; otherwise they keep earlier values, which IsRelevant compares against.
				baseArtifact = anObject.BaseReference;
                    	
				if (!baseArtifact.IsEmpty)
                {
                    AlfaInstance inst = Cntx.GetInstance(baseArtifact);
                    if (inst != null)
                    {
                        baseClassName = inst.Class.Name;
                        baseFullClassName = inst.ClassAndStereotypeName;                    
                    }
                }
			
							
				// A Person base reference is taken as the user; otherwise the current user and, if
				// unset, the current profile are used, so curProfile stays empty in the Person
				// case. bFirstRead marks the call that resolved the user.
				if (userRef.IsEmpty)
                  {
                      if (Cntx.IsA(anObject.BaseReference, "Person"))
                          userRef = anObject.BaseReference;
                      else
                      {
                          userRef = Cntx.GetCurrentUser().Reference;
                          if (curProfile.IsEmpty)
                              curProfile = Cntx.GetCurrentUserProfile();
                      }

                      bFirstRead = true;
                  }

                  if (userGroups == null)
                      userGroups = Cntx.GetRefArrayValue(userRef, "UserGroups");

				
				// The two class entries link folders and reports through PARENT, so
				// GetByParentProperty nests subfolders and reports under their folders; the root
				// nodes are then split into folder and report lists.
				tree = new DataTree(Cntx.ModelSource);
				ClassEntry classEntry = new ClassEntry("ALFA_REPORTFOLDER", "PARENT", "", "NAME,CAPTION,DESCRIPTION,ACCESSIBILITY,VISIBILITY,PARENT");
				tree.Classes.Add(classEntry);
				classEntry = new ClassEntry("ALFA_REPORT", "PARENT", "", "NAME,CAPTION,STATE,DESCRIPTION,TYPE,ACCESSIBILITY,VISIBILITY,PARENT,CHECKRIGHTS,APPLYTOCLASS,RESTRICTTOADMINPROFILES");
				tree.Classes.Add(classEntry);
				tree.GetByParentProperty();
				DataTreeNodeCollection folderNodes = new DataTreeNodeCollection();
                tree.RootNodes.GetNodes(folderNodes, "ALFA_REPORTFOLDER", false);
                DataTreeNodeCollection reportNodes = new DataTreeNodeCollection();
                tree.RootNodes.GetNodes(reportNodes, "ALFA_REPORT", false);
                // Usage records for the user, profile and groups drive IsAccessible, IsIncluded
                // and the OwnUsage category.
                userUsage = AlfaReportManager.ReadUsageForUser(Cntx, userRef, curProfile, userGroups);
                bool hasTree = false;
                
                AlfaDataSet ds = Cntx.CreateDataSet("", ""); 
                
                ds.AddColumn("NAME", AlfaValueType.Text, true);
                ds.AddColumn("CAPTION", AlfaValueType.Text, true);
				ds.AddColumn("STATE", AlfaValueType.Text, true);
				ds.AddColumn("DESCRIPTION", AlfaValueType.Text, true);
				ds.AddColumn("TYPE", AlfaValueType.Text, true);
				ds.AddColumn("ACCESSIBILITY", AlfaValueType.Text, true);
				ds.AddColumn("VISIBILITY", AlfaValueType.Text, true);
                ds.AddColumn("ACCESSIBLE", AlfaValueType.Boolean, true);
				ds.AddColumn("CHECKRIGHTS", AlfaValueType.Text, true);

                // Only CAPTION, DESCRIPTION and TYPE get column info; the other columns carry
                // values used for state, accessibility and rights.
                ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Caption"), ds.GetColIndex("CAPTION"), 50, true);
				ds.Info.CreateColInfo(SolTr.Translate("Description"), ds.GetColIndex("DESCRIPTION"), 100, true);
				ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.GetColIndex("TYPE"), 25, true);
				TextAttributes baseInfo = Cntx.ModelSource.GuiScheme.AppFont;
				notAccessibleFont = ds.GetFont(baseInfo.Name, baseInfo.Size, FontStyle.Strikeout);
                AlfaDataSetRowInfo objectGroupInfo = DSStyle.GetObjectGroupInfo(ds);
               

				
				matchedFolders.Clear();
				matchedReports.Clear();
			    pattern = Cntx.GetStrValue(anObject.ContextReference, "SearchString");

				// Example: with auto wildcard on, abc becomes *abc*, while a*c is left as it is
				// because it already contains a wildcard.
				if (!string.IsNullOrWhiteSpace(pattern) && Cntx.ModelSource.SearchManager.AutoWildCard && !pattern.Contains("*"))
				{
					pattern = "*" + pattern + "*";
				}

				// The pattern passes through GetSqlString once here, with or without auto
				// wildcard above.
				pattern = AlfaSql.GetSqlString(pattern);

				// A pattern of only * or % is cleared, so the unfiltered tree is shown instead of
				// a match-all search.
				if (pattern.Equals("*") || pattern.Equals("%"))
					pattern = "";
					
                                                         

                // Both LIKE queries run once, so the tree walk below only needs Contains lookups
                // on the collected references.
                if (!string.IsNullOrEmpty(pattern))
                {
                    

                    AlfaSql query;

                    query = new AlfaSql("ALFA_REPORT", "");
                    query.Where = "(OR NAME LIKE '" + pattern + "' CAPTION LIKE '" + pattern + "' DESCRIPTION LIKE '" + pattern + "')";
                    AlfaDataSet reportDs = Cntx.GetDataSet(query);
                    matchedReports = reportDs.GetRowsReferences();
                    query = new AlfaSql("ALFA_REPORTFOLDER", "");
                    query.Where = "(OR NAME LIKE '" + pattern + "' CAPTION LIKE '" + pattern + "' DESCRIPTION LIKE '" + pattern + "')";
                    reportDs = Cntx.GetDataSet(query);
                    matchedFolders = reportDs.GetRowsReferences(); 
                }




                // maxLevel starts at 1 and grows with the deepest folder chain that yields rows;
                // it becomes TreeLevel only when folder rows exist.
                int maxLevel = 1; 
                
                
                
                for (int i = 0; i < folderNodes.Count; i++)
                {
                    DataTreeNode folderNode = folderNodes[i];
                    string state = folderNode.GetStrValue("STATE", false);
                    string visibility = folderNode.GetStrValue("VISIBILITY", false);
                    bool bCheckRights = folderNode.GetBoolValue("CHECKRIGHTS");
                    // For folders, IsAccessible skips the state and rights checks, which apply
                    // only to ALFA_REPORT instances, and tests visibility and usage exclusions
                    // only.
                    if (IsAccessible(folderNode.Reference, state, bCheckRights, visibility))
                    {
                        
                        folderNode.Matched = string.IsNullOrEmpty(pattern) || matchedFolders.Contains(folderNode.Reference);
                        int iLevel = 1; 
					    AlfaDataSetRow row = ds.AddEmptyRow();
					    // A top-level folder with no report rows anywhere below it is removed, so
					    // empty or fully filtered folders do not appear.
					    if (!CreateFolderRow(ds, row, folderNode, ref iLevel, objectGroupInfo))
                            ds.RemoveRow(row.Reference);
                        maxLevel = Math.Max(maxLevel, iLevel); 
                    }
                }
                
                // hasTree is taken before root-level report rows are added, so those rows alone
                // never make the dataset a tree.
                hasTree = ds.Count > 0; 
                
				
				for (int i = 0; i < reportNodes.Count; i++)
                {
                    DataTreeNode node = reportNodes[i];
                    // Root-level reports must match the pattern themselves, since there is no
                    // folder match to carry them in. They also need an Included usage record to
                    // pass IsIncluded.
                    if (!string.IsNullOrEmpty(pattern) && !matchedReports.Contains(node.Reference))                            
                        continue;
                    string reportType = node.GetStrValue("TYPE", false);
                    string applyToClass = node.GetStrValue("APPLYTOCLASS", false);
                    if (IsRelevant(node.Reference, reportType, applyToClass) && IsIncluded(node.Reference))
                    {
                      
							AlfaDataSetRow row = ds.AddEmptyRow();
							
							CreateReportRow(ds, row, node);
                    }		
							
                }
				
				if (hasTree)
                  {
                      ds.Info.TreeLevel = maxLevel;
                  }

                  ds.IsTree = hasTree;

                  // All rows are expanded only on the call that first resolved the user.
                  if (bFirstRead)
                      ds.ExpandAllRows();
                  
   

                  ds.SortByColumn("CAPTION");
                  anObject.DataSet = ds;
			}
			catch (Exception e)
			{
            
				anObject.ErrorState.Set(e, AppError.Error);
			}
				// Logged after the catch, so failed reads are timed as well.
				if (measureTimes)
				{
						watch.Stop();
						logger.LogDebug($"{nameof(SRCH_Reports)} dataset created in {watch.Elapsed}.");
				}
			}
			
       /// <summary>
       /// Writes the ACCESSIBLE flag when that column exists and styles the row. Inaccessible rows
       /// get the red row info with the strike-out font; accessible rows get the OpenReport
       /// category, which CreateReportRow may extend.
       /// </summary>
       private void ApplyAccessibleValue(bool isAccessible, AlfaDataSetRow row, int colIndex)
            {
                if (colIndex >= 0)
                {
                    row.Values[colIndex].Set(isAccessible);
                }

                if (!isAccessible)
                {
                    row.RowInfo = DSStyle.RedInfo;
                    row.RowInfo.Font = notAccessibleFont;
                }
                else
                    row.Category = "OpenReport";
            }															
       
            /// <summary>
            /// Fills a folder row and recursively adds its accessible subfolders and reports as
            /// sub-rows. It returns whether any report row was produced anywhere below. When it
            /// does, iLevel is raised by the deepest productive subfolder level plus one.
            /// </summary>
            protected bool CreateFolderRow(AlfaDataSet ds, AlfaDataSetRow row, DataTreeNode parentNode, ref int iLevel, AlfaDataSetRowInfo anObjectGroupInfo)
            {
                int iSubLevel = 0;
			    bool hasRows = false;
                // matched is captured before the subfolder loop. A match found in a subfolder sets
                // parentNode.Matched, but it does not pull in this folder's own unmatched reports.
                bool matched = parentNode.Matched;
                row.RowInfo = anObjectGroupInfo;
                row.Reference = parentNode.Reference;
                row.Values[ds.GetColIndex("CAPTION")].Set(parentNode.GetValue("CAPTION"));
                row.Values[ds.GetColIndex("NAME")].Set(parentNode.GetValue("NAME"));
                row.Values[ds.GetColIndex("DESCRIPTION")].Set(parentNode.GetValue("DESCRIPTION"));
                string s = parentNode.GetStrValue("ACCESSIBILITY", false);
                row.Values[ds.GetColIndex("ACCESSIBILITY")].Set(s);
                
                s = parentNode.GetStrValue("VISIBILITY", false);
                
                row.Values[ds.GetColIndex("VISIBILITY")].Set(s);
                
                row.CanNavigate = false; 
                
                for (int i = 0; i < parentNode.Nodes.Count; i++)
                {
                    DataTreeNode node = parentNode.Nodes[i]; 
                    if (node.ClassEntry.ClassName.Equals("ALFA_REPORTFOLDER"))
                    {
                      
                         s = node.GetStrValue("STATE", false);
                         string visibility = node.GetStrValue("VISIBILITY", false);
                         bool bCheckRights = node.GetBoolValue("CHECKRIGHTS");
                         if (IsAccessible(node.Reference, s, bCheckRights, visibility))
                         {
                             node.Matched = string.IsNullOrEmpty(pattern) || matchedFolders.Contains(node.Reference);
                             if (node.Matched && !string.IsNullOrEmpty(pattern)) 
                                 parentNode.Matched = true;
                             AlfaDataSetRow subRow = row.CreateSubRow();
                             int subLevel = 0;
                             // Example: called from OnGetData with iLevel 1, a folder holding one
                             // subfolder with one visible report gets subLevel 1 from the
                             // recursion (0+0+1) and ends at 1+1+1 = 3; with reports only, it ends
                             // at 1+0+1 = 2.
                             if (CreateFolderRow(ds, subRow, node, ref subLevel, anObjectGroupInfo))
                             {
                                 iSubLevel = Math.Max(iSubLevel, subLevel);
                                 hasRows = true;
                                 parentNode.Matched = true;
                             }
                             else
                                 row.Rows.Remove(subRow);
                         }
                    }
                 }              
                 
                 
                 
                 
                 // A folder with an Included usage record admits all its relevant reports, even
                 // those not included on their own.
                 bool incl = IsIncluded(parentNode.Reference);
                 
                for (int i = 0; i < parentNode.Nodes.Count; i++)
                {
                    
                    DataTreeNode node = parentNode.Nodes[i]; 
                    
                    if (node.ClassEntry.ClassName.Equals("ALFA_REPORT"))
                    {                        
                        node.Matched = string.IsNullOrEmpty(pattern) || matchedReports.Contains(node.Reference);
                        // A report qualifies when it matched the pattern itself or its folder
                        // matched before subfolders were scanned; with no pattern, every report
                        // counts as matched.
                        if (node.Matched || matched)
                        {
                            string reportType = node.GetStrValue("TYPE", false);
                            string applyToClass = node.GetStrValue("APPLYTOCLASS", false);
                            // Accessibility is not a filter here: an inaccessible report still
                            // gets a row, and CreateReportRow marks it with the strike-out style.
                            if (IsRelevant(node.Reference, reportType, applyToClass) && (IsIncluded(node.Reference) || incl))
                            {
                                AlfaDataSetRow subRow = row.CreateSubRow();
                                CreateReportRow(ds, subRow, node);
                                hasRows = true;
                            }
                        }
                    }                   
                }
                if (hasRows)
                    iLevel = iLevel + iSubLevel + 1;
                                    
                return hasRows;
            }			
		   
		  
		    
		    /// <summary>
		    /// Copies the node's values into the row and works out accessibility from state,
		    /// rights, visibility and usage exclusions, then from the admin-only flag. It styles
		    /// the row and adds OwnUsage when the user owns a usage record for the report. It
		    /// returns true in every case.
		    /// </summary>
		    protected bool CreateReportRow(AlfaDataSet ds, AlfaDataSetRow row, DataTreeNode aNode)
            {
			
                row.Reference = aNode.Reference;
                row.Values[ds.GetColIndex("CAPTION")].Set(aNode.GetValue("CAPTION"));
                row.Values[ds.GetColIndex("NAME")].Set(aNode.GetValue("NAME"));
                row.Values[ds.GetColIndex("STATE")].Set(aNode.GetValue("STATE"));
                row.Values[ds.GetColIndex("DESCRIPTION")].Set(aNode.GetValue("DESCRIPTION"));
                row.Values[ds.GetColIndex("TYPE")].Set(aNode.GetValue("TYPE"));
                row.Values[ds.GetColIndex("ACCESSIBILITY")].Set(aNode.GetStrValue("ACCESSIBILITY", false));
                row.Values[ds.GetColIndex("VISIBILITY")].Set(aNode.GetStrValue("VISIBILITY", false));
				row.Values[ds.GetColIndex("CHECKRIGHTS")].Set(aNode.GetBoolValue("CHECKRIGHTS"));
 
                string state = aNode.GetStrValue("STATE", false);
                string visibility = aNode.GetStrValue("VISIBILITY", false);
                bool bCheckRights = aNode.GetBoolValue("CHECKRIGHTS");
                bool isAccessible = IsAccessible(aNode.Reference, state, bCheckRights, visibility);
                // RESTRICTTOADMINPROFILES is consulted only when the report is otherwise
                // accessible and the current profile is not an admin profile.
                if(isAccessible && !_isAdminProfile) {
                    isAccessible = !aNode.GetBoolValue("RESTRICTTOADMINPROFILES");
                }
                ApplyAccessibleValue(isAccessible, row, ds.GetColIndex("ACCESSIBLE"));
                
                
                                       
                // For an accessible report that the user owns a usage for, the category ends as
                // OpenReport,OwnUsage.
                if (userUsage.FindByReportAndOwner(aNode.Reference, userRef) != null)
                {
                    if (row.Category != "")
                        row.Category += ",";
                    row.Category += "OwnUsage";
                }
                                                   
                row.CanNavigate = true;
                return true; 
            }			
            
			   
			/// <summary>
			/// For DetachReport, each selected reference's usage record owned by the user is
			/// deleted and removed from the cached userUsage; selections without such a record are
			/// skipped. Other action names do nothing.
			/// </summary>
			[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
            public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
            {
                try
                {
                    switch (anInfo.Name)
                    {
                        case "DetachReport":
                            AlfaRefArray srcObjects = anObject.DataSet.Selection;
                            for (int i = 0; i < srcObjects.Count; i++) 
                            {
                                AlfaReportUsage usage = userUsage.FindByReportAndOwner(srcObjects[i], userRef);
                                if (usage != null) 
                                {
                                    Cntx.DeleteInstance(usage.Reference);
                                    userUsage.Remove(usage); 
                                }
                            }
                        break;
                }

            }
            catch (Exception e)
            {
                    anObject.ErrorState.Set(e, AppError.Error);        
            }
        }
        
        
        /// <summary>
        /// Navigation context setup is handed to PivotTableManager before a row is opened.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            PivotTableManager pivotTableMan = new PivotTableManager(Cntx);
            pivotTableMan.SetDevExpressNavigationContextIfAny(anObject, anInfo);
        }      
        
        
         
         
        /// <summary>
        /// A TYPE that does not parse as a report type is rejected; for example, an empty TYPE
        /// drops the report. Without bObjectReports, every parsed type is relevant. With it, only
        /// object-view or navigation reports pass, and only when APPLYTOCLASS equals the base class
        /// name or the class-and-stereotype name. An empty APPLYTOCLASS fails.
        /// </summary>
        private bool IsRelevant(AlfaReference aReport, string type, string applyToClass)
        {
            AlfaReport.Types reportType = AlfaReport.Types.Query;
            if (!Enum.TryParse(type, out reportType))
                return false; 
            if (!bObjectReports)
                return true;
            if (reportType != AlfaReport.Types.ObjectView && reportType != AlfaReport.Types.Navigation &&
                reportType != AlfaReport.Types.Navigation && reportType != AlfaReport.Types.Navigation &&
                reportType != AlfaReport.Types.Navigation)
                return false;
            
            if (applyToClass == "") 
                return false;
            if (applyToClass == baseClassName || applyToClass == baseFullClassName)
                return true;
           
            return false; 
        }
               
       	/// <summary>
       	/// Adds a report to the user's list by storing an Included usage owned by the userRef that
       	/// OnGetData resolved. The report must exist and be relevant. A report that is already
       	/// included returns before the access check, so an inaccessible included report returns
       	/// quietly.
       	/// </summary>
       	[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ((AlfaPresentationDataSet)anObject).ClearSelect();
                AlfaSelectSql q = new AlfaSelectSql("ALFA_REPORT", anInfo.Reference, "TYPE,APPLYTOCLASS,STATE,VISIBILITY,CHECKRIGHTS");
                AlfaDataSet ds = Cntx.GetDataSet(q); 
                if (ds.Count == 0)
                    throw new AlfaSolutionException(SolTr.Translate("The report has not been found."));
                string reportType = ds.GetString(0, "TYPE", false);
                string applyToClass = ds.GetString(0, "APPLYTOCLASS", false);
                string state = ds.GetString(0, "STATE", false);
                string visibility = ds.GetString(0, "VISIBILITY", false);
                bool bCheckRights = ds.GetBool(0, "CHECKRIGHTS");
                if (!IsRelevant(anInfo.Reference, reportType, applyToClass))
                    throw new AlfaSolutionException(SolTr.Translate("A report cannot be created for this object class."));
                if (IsIncluded(anInfo.Reference))
                    return;
                if (!IsAccessible(anInfo.Reference, state, bCheckRights, visibility))
                    throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to use this report. Please contact your user administrator."));
                AlfaReportUsage usage = new AlfaReportUsage();
                usage.Report = anInfo.Reference;
                usage.Owner = userRef; 
                usage.Type = AlfaReportUsage.Types.Included;
                AlfaReportManager.UpdateUsage(Cntx, usage);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }         
        }  
        
		/// <summary>
		/// Linear scan of the cached userUsage for an Included record of this report from any
		/// owner; userUsage must already be loaded by OnGetData.
		/// </summary>
		public bool IsIncluded(AlfaReference aReport)
        {
            for (int i =  0; i < userUsage.Count; i++)
            {
                AlfaReportUsage usage = userUsage[i];
                if (usage.Report.Equals(aReport) && usage.Type == AlfaReportUsage.Types.Included)
                    return true;
            }
            return false; 
        }
               
        /// <summary>
        /// Checks run in order and the first failure returns false. ALFA_REPORT instances must be
        /// Active and, with CHECKRIGHTS, have instance rights equal to Read. Visibility must not be
        /// Hidden. Neither the profile nor the user may own an Excluded usage. A state or
        /// visibility that fails to parse is left at the enum's zero value.
        /// </summary>
        private bool IsAccessible(AlfaReference aReport, string aState, bool bCheckRights, string aVisibility)
        {
		  if (Cntx.IsA(aReport, "ALFA_REPORT"))
		  {
			 AlfaReport.States state = 0;
			 Enum.TryParse(aState, out state);
			 if(state != AlfaReport.States.Active){return false;}
			 if(bCheckRights && Cntx.RightsManager.GetInstanceRights(aReport) != AccessRights.Read){return false;}
		  }  
		  
		  
		  
            Visibility visib = 0; 
            Enum.TryParse(aVisibility, out visib);
            if (visib == Visibility.Hidden)
                return false; 
                
            AlfaReportUsageArray reportUsage = new AlfaReportUsageArray();
            userUsage.FindByReport(aReport, reportUsage);
            
            AlfaReportUsage usage = reportUsage.FindByOwner(curProfile);
            if (usage != null && usage.Type == AlfaReportUsage.Types.Excluded)
                return false;
            usage = reportUsage.FindByOwner(userRef);
            if (usage != null && usage.Type == AlfaReportUsage.Types.Excluded)
                return false;
            // With no groups the report is accessible. Otherwise it is accessible once any group
            // has no record or a non-Excluded one. Example: groups A and B, with A excluded and B
            // unrecorded, give true; both excluded give false.
            if (userGroups.Count == 0)
                return true;
            bool accessible = false; 
            for (int i = 0; i < userGroups.Count; i++)
            {
                usage = reportUsage.FindByOwner(userGroups[i]);
                if (usage == null || usage.Type != AlfaReportUsage.Types.Excluded)
                {
                    accessible = true;
                    break;
                }
            }
            return accessible;
        }              
	    
	    
		
	}		
    
}
