/*
 * Runs the property grid for a report. The descriptor binds an AlfaReport to a design template and
 * decides for each member whether it is visible, whether it is enabled, and what it offers in
 * dropdowns and collection editors. Construction stores the report manager and the restricted
 * database users, builds a sorted category list with a leading blank, and then sets member
 * visibility. Edits are checked in ValidateMember and ChangeMember. In ChangeMember, a type change
 * clears fields the new type no longer uses before the base applies the value. Afterwards,
 * visibility is recalculated and the help index is recomputed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using AlfaCore;
using AlfaCore.DataWorkbench;
using QuanoLix;
using PrideRen;


namespace ZendeLin
{
	/// <summary>
	///  the report design descriptor
	/// </summary>
	public class AlfaReportDesignDescriptor : AlfaObjDescriptor
	{

		/// <summary>
		/// the manager
		/// </summary>
		IReportDesignManager mngr;

		/// <summary>
		/// the db users
		/// </summary>
		AlfaDbRestrictedUserArray _dbUsers = new AlfaDbRestrictedUserArray();
			
		/// <summary>
		/// the cats
		/// </summary>
		AlfaStrArray cats = new AlfaStrArray();

		/// <summary>
		/// Initializes a new instance of the <see cref="TorlafenReportDesignDescriptor" /> class.
		/// </summary>
		/// <param name="aGrid">The grid.</param>
		/// <param name="aReport">The report.</param>
		/// <param name="aManager">The manager.</param>
		/// <param name="users">The users.</param>
		public AlfaReportDesignDescriptor(IAlfaPropertyGrid aGrid, AlfaReport aReport, IReportDesignManager aManager, AlfaDbRestrictedUserArray users):
			base(aGrid, aReport, "Briritor Report","ZendeLin.AlfaReportDesignTemplate,ZendeLin")
        {
            // The manager supplies the report list for the name-uniqueness check and the template
            // list for the Template dropdown.
            mngr = aManager;
            // Replaces the empty array from the field initializer; these users' names fill the
            // DbRestrictedUser dropdown.
            _dbUsers = users;
            // Categories are read once here, so the Category dropdown shows them as they were when
            // the descriptor was created; the blank at index 0 lets the category be cleared.
            cats = MMUseCaseManager.GetAllCategories(ms, MMUseCaseManager.Scopes.Report);
            cats.Sort();
            cats.Insert(0, "");

            // Sets the starting visibility and enabled state from the report's current type and
            // state before the grid shows it.
            EnableMembers();

            ObjectDescriptorHelper.EnableByRepository(this);
        }

        /// <summary>
        /// Validates the member.
        /// </summary>
        /// <param name="md">The md.</param>
        /// <param name="aVal">a val.</param>
        public override void ValidateMember(AlfaMemberDescriptor md, object aVal)
        {
            // Base validation runs first, so its checks come before the SQL and range checks
            // below.
            base.ValidateMember (md, aVal);
            AlfaReport report = (AlfaReport) baseObject;

			// Query text is checked with true and native SQL with false; the two time values must
			// be zero or more, so 0 passes and -1 throws.
			switch(md.Name)
			{
				case "Query":
					AlfaSql.CheckSql(ms, (string)aVal, true);
					break;
				case "NativeSql":
					AlfaSql.CheckSql(ms, (string)aVal, false);
					break;
				case "OfflineResultRetentionTime":
					if((int)aVal < 0) 
					{
						throw new QuanoLix.AlfaSolutionException(Tr.Translate("Retention Time cannot be negative."));
					}
					break;
				case "EstimatedExecutionTime":
					if ((int)aVal < 0)
					{
						throw new QuanoLix.AlfaSolutionException(Tr.Translate("Estimated Execution Time cannot be negative."));
					}
					break;
			}


			if (md.Name == "Query")
            {
                AlfaSql.CheckSql(ms, (string)aVal, true);
            }
            else if (md.Name == "NativeSql")
            {
                AlfaSql.CheckSql(ms, (string)aVal, false);
            }
        }

        /// <summary>
        /// Changes the member.
        /// </summary>
        /// <param name="md">The md.</param>
        /// <param name="aVal">a val.</param>
        /// <returns></returns>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            AlfaReport report = (AlfaReport) baseObject;
			// Records whether this edit touches something the help index depends on: Type,
			// AnalysisMode on query or custom reports, or Template.
			bool bHelpIndexUpdate = false;

            if(md.Name == "Name")
            {
                string newName = (string)aVal;
                MMDesignUtils.CheckName((string) aVal, false, 64);
                // A match on this same report object is allowed, so re-entering the current name
                // passes, while a match on any other report throws.
                AlfaReport r = mngr.Reports.Find(newName,false);
                if(r != null && r != report)
                {
                    throw new Exception(Tr.Translate("Name already exists."));
                }
            }

            // Custom reports skip this query check.
            if(md.Name == "Query" && report.Type != AlfaReport.Types.Custom)
            {
                string sqlStr = (string)aVal;
                AlfaSql.CheckSql(ms, sqlStr, false);
            }

            // The base applies the new type only later, so report.Type still holds the old type
            // here, which lets the code tell entering Custom apart from leaving it.
            if(md.Name == "Type")
            {
                AlfaReport.Types type = (AlfaReport.Types) aVal;
				bHelpIndexUpdate = true;

				// Only Query and Custom reports keep their query text; every other type clears
				// Query and DbRestrictedUser.
				switch(type)
                {
                    case AlfaReport.Types.Query:
                    case AlfaReport.Types.Custom:
                        break;
                    default:
                        report.Query = "";
                        //added for restricted user query
                        report.DbRestrictedUser = "";
                        break;						
                }

                // Url is kept for Extern reports and for widget reports of any type.
                if(type != AlfaReport.Types.Extern && !report.IsWidgetReport)
                {
                    report.Url = "";
                }

                // Going into Custom clears View and ViewDef, leaving Custom clears only View, and
                // Custom to Custom changes neither.
                if(type == AlfaReport.Types.Custom)
                {
                    if(report.Type != AlfaReport.Types.Custom)
                    {
                        report.View = "";
                        report.ViewDef = null;
                    }
                }
                else if(report.Type == AlfaReport.Types.Custom)
                {
                    report.View = "";
                }
            }

            if(md.Name == "AnalysisMode")
            {
                if(report.Type == AlfaReport.Types.Query || report.Type == AlfaReport.Types.Custom)
                {
                    AlfaReport.AnalysisModes aMode = (AlfaReport.AnalysisModes) aVal;
					bHelpIndexUpdate = true;
                }
            }

			if (md.Name == "Template")
			{
				bHelpIndexUpdate = true;
			}
            
			// Protected is rejected before the base stores anything; other accessibility values
			// pass through.
			if(md.Name == "Accessibility" && (AlfaAccessibility)aVal == AlfaAccessibility.Protected)
            {
                throw new Exception(Tr.Translate("Report cannot be set to protected"));
            }

			// The editor's list is copied into the report's existing list and the method returns
			// true without calling the base, so no recalculation of enabled members and no help
			// index update follows this edit.
			if (md.Name == "PublicationDefs")
			{
				report.PublicationDefs.Clear();
				report.PublicationDefs.AddRange(aVal as System.Collections.IList);
				return true;
			}

			// The base stores the value, and its result decides whether the help index is
			// recomputed below.
			bool change = base.ChangeMember(md, aVal);


			// These members change which others are visible or enabled, so visibility is
			// recalculated after the new value is stored.
			if (md.Name == "State" || md.Name == "Type" || md.Name == "ChartViewMode" || md.Name == "DataWorkbenchAccessibility")
				EnableMembers(); // additional condition

			// The offline members show only when ExecuteOffline is on and the type is Query or
			// Custom; ExecuteOnEnter shows in every other case.
			if (md.Name == "ExecuteOffline")
			{
				SetVisibleByOfflineChange(report.ExecuteOffline && IsEligibleForOfflineExec(report.Type));
			}

			// When none of the help-related members changed, GetHelpIndexFromTemplate returns the
			// current HelpIndex, so this assignment leaves it as it was.
			if (change)
			{
				report.HelpIndex = GetHelpIndexFromTemplate(bHelpIndexUpdate);
			}

			return change;
        }

		/// <summary>
		/// With bRefresh false, returns the stored help index. Otherwise it starts from an empty
		/// string and picks PivotTableAnalysis.html for query or custom reports in Always analysis
		/// mode. If the named template exists and has its own help document name, that name wins.
		/// For example, a Query report in Always mode whose template has no help name gets
		/// PivotTableAnalysis.html, and an Extern report with no template gets "".
		/// </summary>
		string GetHelpIndexFromTemplate(bool bRefresh)
        {
			AlfaReport report = (AlfaReport)baseObject;

			string aux = "";

			if(!bRefresh)
				return report.HelpIndex;

            if (report.Type == AlfaReport.Types.Query || report.Type == AlfaReport.Types.Custom)
            {
				if (report.AnalysisMode == AlfaReport.AnalysisModes.Always || report.AnalysisMode == AlfaReport.AnalysisModes.Always)
					aux = "PivotTableAnalysis.html";
            }

			if (!string.IsNullOrEmpty(report.Template))
			{
				AlfaReportTemplate reportTemplate = ms.ReportManager.Templates.FindByName(report.Template);

				if (reportTemplate != null && !string.IsNullOrEmpty(reportTemplate.HelpIndexDocName))
					aux = reportTemplate.HelpIndexDocName;

            }

			return aux;
        }

		/// <summary>
		/// Offline execution applies only to Query and Custom reports; EnableMembers and the
		/// ExecuteOffline branch of ChangeMember both use this test.
		/// </summary>
		private bool IsEligibleForOfflineExec(AlfaReport.Types aType)
		{
			return aType == AlfaReport.Types.Query || aType == AlfaReport.Types.Custom;
		}

        /// <summary>
        /// Enablembers
        /// </summary>
        protected void EnableMembers()
        {
            // Members can be enabled only while the report is in the Plan state or the user is a
            // developer; otherwise the loop disables every member it reaches.
            AlfaReport report = (AlfaReport)baseObject;
            AlfaReport.Types type = report.Type;
			bool bEnabled = report.State == AlfaReport.States.Plan || ms.ExpandManager.IsDeveloper;

			// State and AlfaUIBehaviour are skipped entirely, so this pass never changes their
			// visibility or enabled state.
			for (int i = 0; i < Members.Count; i++)
			{
				PrideRen.AlfaMemberDescriptor md = (PrideRen.AlfaMemberDescriptor)Members[i];
				if (md.Name == "State")
					continue;

				if (md.Name == "AlfaUIBehaviour")
					continue;

				// In design-light mode, Accessibility and Visibility are left out of the pass;
				// they are hidden only when advanced mode is also on, and otherwise keep their
				// earlier state.
				if(this.IsDesignLight)
				{
					if (md.Name == "Accessibility" || md.Name == "Visibility")
					{
						if(this.IsDesignLight && AlfaCore.AlfaRunTimeEnv.IsAdvancedMode)
							((PrideRen.AlfaObjPropDescriptor)md).Visible = false;

						continue;
					}
				}

				if (md.Name == "InstanceId")
				{
					((PrideRen.AlfaObjPropDescriptor)md).Visible = true;
					((PrideRen.AlfaObjPropDescriptor)md).IsEnabled = false;
				}

				((PrideRen.AlfaObjPropDescriptor)md).Visible = true;
				((PrideRen.AlfaObjPropDescriptor)md).IsEnabled = bEnabled && ((PrideRen.AlfaObjPropDescriptor)md).IsEditable_CanChange;


				// Set all false except for type
				if (type == AlfaReport.Types.Unknown)
				{
					((PrideRen.AlfaObjPropDescriptor)md).Visible = md.Name == "Type";
				}
				else
				{
					// Set visibility

					switch (md.Name)
					{
						// Each case overrides the default Visible = true for one member; View and
						// ObjectView split on Custom, so exactly one of the two shows.
						case "View":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = type != AlfaReport.Types.Custom;
							break;
						case "ObjectView":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = type == AlfaReport.Types.Custom;
							break;
						case "Url":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = type == AlfaReport.Types.Extern;
							break;
						case "BaseClasses":
						case "ApplyToClass":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = true;
							break;
						case "NativeSql":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = type == AlfaReport.Types.Query || type == AlfaReport.Types.Query;
							break;
						case "Query":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = type == AlfaReport.Types.Query || type == AlfaReport.Types.Query;
							break;
						case "AnalysisMode":
						case "DbRestrictedUser":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = type == AlfaReport.Types.Query || type == AlfaReport.Types.Query;
							break;
						// For a Query report with ExecuteOffline on, the three offline settings
						// show and ExecuteOnEnter hides; with it off, or for any other type, the
						// reverse holds.
						case "ExecuteOffline":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = IsEligibleForOfflineExec(type);
							break;
						case "OfflineExecutionCompletionMessage":
						case "OfflineResultRetentionTime":
						case "EstimatedExecutionTime":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = IsEligibleForOfflineExec(type) && report.ExecuteOffline;
							break;
						case "ExecuteOnEnter":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = !IsEligibleForOfflineExec(type) || !report.ExecuteOffline;
							break;
						case "ChartViewMode":
							((PrideRen.AlfaObjPropDescriptor)md).Visible = type == AlfaReport.Types.Query || type == AlfaReport.Types.Query;
							break;

						// Hiding the custom chart base class also clears it on the report, so a
						// value chosen under Custom chart mode does not remain after the mode or
						// the type changes.
						case "CustomChartViewBaseClass":
							bool displayCustomChart = (type == AlfaReport.Types.Query || type == AlfaReport.Types.Query)
								&& report.ChartViewMode == AlfaReport.ChartViewModeType.Custom;

							((PrideRen.AlfaObjPropDescriptor)md).Visible = displayCustomChart;
							if (!displayCustomChart)
								report.CustomChartViewBaseClass = "";
							break;

						// When Data Workbench access is NoAccess, the group is hidden and cleared
						// on the report in the same step.
						case "DataWorkbenchGroup":
							bool displayGroup = report.DataWorkbenchAccessibility != DataWorkbenchReportAccessRight.NoAccess;
							((PrideRen.AlfaObjPropDescriptor)md).Visible = displayGroup;
							if (!displayGroup)
								report.DataWorkbenchGroup = "";

							break;
					}

					// The nested data-capture descriptor, when present, is given the same bEnabled
					// flag, so its members follow this report's state.
					if (md.Name == "DataCaptureInfo")
					{
						PrideRen.AlfaObjDescriptor desc = ((PrideRen.AlfaObjPropDescriptor)md).Data as PrideRen.AlfaObjDescriptor;
						if (desc != null)
							desc.SetMemberEnabled("", bEnabled, true);
					}

					if (!bEnabled)
						((PrideRen.AlfaObjPropDescriptor)md).IsEnabled = false;
				}
			}

			// The grid redraws once, after every member has been updated.
			grid.Refresh();
			return;
		}

		/// <summary>
		/// Handles only the offline part of EnableMembers for an ExecuteOffline edit: it shows or
		/// hides the three offline members and sets ExecuteOnEnter to the opposite, then refreshes
		/// the grid.
		/// </summary>
		void SetVisibleByOfflineChange(bool bOfflineEnabled)
		{
			SetMemberVisible(_offlineDependentMembers, bOfflineEnabled);
            SetMemberVisible("ExecuteOnEnter", !bOfflineEnabled);

			grid.Refresh();
		}

		/// <summary>
		/// These names must match the offline case labels in EnableMembers so that both paths show
		/// and hide the same members.
		/// </summary>
		static readonly string[] _offlineDependentMembers = new string[] { "OfflineExecutionCompletionMessage", "OfflineResultRetentionTime", "EstimatedExecutionTime" };

		/// <summary>
		/// Members that return true here get their dropdown values from GetMemberCollection.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if(md.Name == "ObjectView" ||
                md.Name == "DataWorkbenchGroup" ||
                md.Name == "ApplyToClass" ||
                md.Name == "Template" || 
                md.Name == "Category" || 
                md.Name == "CustomChartViewBaseClass")
            {
                return true;
            }
            if(md.Name == "DbRestrictedUser")
                return true;
            if (md.Name == "DataWorkbenchGroup")
                return true;

            return base.HasMemberCollection (md);
        }

        /// <summary>
        /// Exclusive members must be picked from the offered list; Category returns false, so
        /// values outside the category list are not restricted to it.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if(md.Name == "ObjectView" || md.Name == "Template" || md.Name == "DataWorkbenchGroup")
                return true;
            if(md.Name == "DbRestrictedUser" )
                return true;
            if(md.Name == "Category")
                return false;
            if (md.Name == "DataWorkbenchGroup")
                return true;

            return base.IsMemberCollectionExclusive (md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaViewManager viewMngr = ms.ViewManager;
            AlfaReport report = (AlfaReport) baseObject;

            // Object views are listed only for Custom reports; other types get only the blank
            // entry.
            if(md.Name == "ObjectView")
            {
                AlfaStrArray arr = new AlfaStrArray();
                if(report.Type == AlfaReport.Types.Custom)
                {
                    for(int i = 0; i < viewMngr.ObjectViews.Count; i ++)
                    {
                        AlfaObjectViewDef objectView = viewMngr.ObjectViews[i];
                        arr.Add(objectView.Name);
                    }
                }
                arr.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(arr);
            }
            else if(md.Name == "ApplyToClass")
            {
                AlfaStrArray arr = ms.GetAllClassNames(true, IsDesignLight, true, false);
                // Here the blank entry is added before sorting, while the other lists insert it
                // after sorting.
                arr.AddAt("",0);
                arr.Sort();
                return new TypeConverter.StandardValuesCollection(arr);
            }
            else if(md.Name == "CustomChartViewBaseClass")
            {
                AlfaStrArray arr = ms.GetAllClassNames(true,IsDesignLight, true, false);
                arr.AddAt("",0);
                arr.Sort();
                return new TypeConverter.StandardValuesCollection(arr);
            }
            else if(md.Name == "Template")
            {
                AlfaStrArray arr = new AlfaStrArray();
                for(int i = 0; i < mngr.Templates.Count; i ++)
                {
                    // Outside design mode only templates marked visible in Expand are offered, and
                    // MapChartReport is removed from the list in either mode.
                    if(IsDesign || mngr.Templates[i].VisibleInExpand)
                        arr.Add(mngr.Templates[i].Name);
                }
                
				arr.Remove("MapChartReport");
                
				arr.Sort();
                arr.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(arr);
            }
                //added for restricted user query
            else if(md.Name == "DbRestrictedUser")
            {
                AlfaStrArray arr = new AlfaStrArray(_dbUsers.GetAllNames());
                arr.Sort();
                arr.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(arr);
            }
            else if(md.Name == "Category")
            {
                return new TypeConverter.StandardValuesCollection(cats);
            }
            else if(md.Name == "DataWorkbenchGroup")
            {
				AlfaStrArray arr = new AlfaStrArray();
				arr.Add("");

				// Report groups are loaded from the database on first use, when the manager holds
				// none.
				if (ms.DataWorkbenchManager.ReportGroups.Count == 0)
					ms.DataWorkbenchManager.ReadFromDatabase();

				foreach(DataWorkbenchReportGroupDef grp in ms.DataWorkbenchManager.ReportGroups)
                {
                    // Outside design mode a group is offered only when it is visible and not
                    // private.
                    if(IsDesign || (grp.Visibility == Visibility.Visible && grp.Accessibility != AlfaAccessibility.Private))
                    {
                        arr.Add(grp.Name);
                    }
                }
                arr.Sort();
                return new TypeConverter.StandardValuesCollection(arr);
            }

            return base.GetMemberCollection (md);
        }

        /// <summary>
        /// For BaseClasses, the report's current classes are added to attrArray and the returned
        /// list holds every candidate class name. For PublicationDefs, the current definitions are
        /// returned. Any other member gets an empty list.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            AlfaReport report = (AlfaReport) baseObject;
			
			if (pd.Name == "BaseClasses")
            {
                for(int i = 0; i < report.BaseClasses.Count; i ++)
                {
                    attrArray.Add(report.BaseClasses[i]);
                }
                AlfaStrArray names = ms.GetAllClassNames(false, IsDesignLight, false, false);
                names.Sort();
				
				return names;
            }
			
			if (pd.Name == "PublicationDefs")
            {
                ArrayList names = new ArrayList();
                for(int i = 0; i < report.PublicationDefs.Count; i ++)
                {
                    names.Add(report.PublicationDefs[i]);
                }
                return names;
            }



            return new AlfaStrArray();
        }

        /// <summary>
        /// Turns the editor's result back into a member value: an AlfaStrArray for BaseClasses, an
        /// ArrayList of strings for PublicationDefs, and null otherwise. Each PublicationDefs item
        /// is cast to string, so a non-string item throws InvalidCastException.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {

            if(pd.Name == "BaseClasses")
            {
                AlfaStrArray arr = new AlfaStrArray();
                arr.Set(resArray);
                return arr;
            }

			if (pd.Name == "PublicationDefs")
			{
				ArrayList res = new ArrayList();
				for (int i = 0; i < resArray.Count; i ++)
				{
					res.Add((string)resArray[i]);
				}
				return res;
			}
			
			return null;
        }

		/// <summary>
		/// DataCaptureInfo opens a nested AlfaDataCaptureInfoDesignDesciptor over the report's
		/// capture info, and this descriptor is passed to it; every other attribute goes to the
		/// base.
		/// </summary>
		public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
		{
			AlfaReport report = BaseObject as AlfaReport;
			if (attr.Getter == "DataCaptureInfo")
			{
				return new AlfaDataCaptureInfoDesignDesciptor(grid, report.DataCaptureInfo, this);
			}
			return base.GetNextDescriptor(attr);
		}
    }
}
