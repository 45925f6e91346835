/*
 * Builds and runs a user-management report view. CreateView gives a report a view definition,
 * copying layout, filter controls and settings from the "ADMIN_UsersOverview" view when the report
 * has none. It then binds the first Presentation/DataSet control to the
 * "ADMIN_UsersOverviewDataSet_ReportView" presentation object. At runtime OnEnterView prepares a
 * "Person" context, and OnGetSimpleDataSet copies filter values into the view context, runs the
 * report query and tags each row with failed-login and IS_BRIRITOR categories. The result is kept
 * in reportDataSet, which the password actions in OnExecuteAction read, so they act on the rows of
 * the last load.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace ITPlanSolution
{
	/// <summary>Class to define the User Management report view.</summary>
	[AlfaClass("ViewHandler")]
	public class UserManagement_ReportView : ADMIN_PERS_SRCH_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{
		/// <summary>
		/// Set by OnGetSimpleDataSet from the view definition's OwnerTag. Once set, GetReport
		/// returns it without looking at the view again.
		/// </summary>
		protected AlfaReport report;
		/// <summary>
		/// Parsed once per handler instance by CreateReportDef on the first Custom-type load, then
		/// reused by later loads. It stays null when the bound control has no usable XmlDef.
		/// </summary>
		private UserManagementReportDef reportDef = null;
		/// <summary>
		/// The data set from the most recent query. GetUserRefsFromDataset reads it, so a password
		/// action run before any data load finds no users.
		/// </summary>
		private AlfaDataSet reportDataSet = null;
		protected AlfaInstance tmpInst;
        /// <summary>
        /// The context reference stored under AlfaReport.BASEARTIFACTSELECTOR, refreshed on each
        /// data load and passed to ExecuteQuery. It starts as Empty.
        /// </summary>
        private AlfaReference baseArtifact = AlfaReference.Empty;

		/// <summary>Constructor</summary>
		public UserManagement_ReportView()
			: base()
		{
		}

		/// <summary>
		/// Returns the first control, in TraverseControlDefs order, whose Type is "Presentation"
		/// and SubType is "DataSet". Returns null for a null view definition or when no control
		/// matches. Both scanning methods use it to find the XmlDef that holds the report query.
		/// </summary>
		private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null)
				return null;

			return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "DataSet");
		}

		/// <summary>Scan for translatable strings.</summary>
		
		/// <returns>an array of translatable strings</returns>
		/// <param name="aReport">the template report</param>
		public QuanoLix.AlfaStrArray GetTranslatableStrings(AlfaCore.AlfaReport aReport)
		{
			// When the report has no matching control or an empty XmlDef, this empty array is
			// returned unchanged.
			QuanoLix.AlfaStrArray result = new QuanoLix.AlfaStrArray();

			AlfaControlDef controlDef = GetGraphicControlDef(aReport.ViewDef);
			if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
				return result;

			// This local definition hides the field of the same name, so scanning a template does
			// not fill the instance cache that runtime loads use.
			var reportDef = new UserManagementReportDef();
			reportDef.ReadXml(controlDef.XmlDef);

			try
			{
				// The statement and the instructions are trimmed before they are combined. When
				// the instructions are empty, the statement alone is scanned.
				string statement = reportDef.Query.Trim();
				string instructions = reportDef.QueryInstructions.Trim();
				string sql = statement;
				if (!string.IsNullOrEmpty(instructions))
				{
					// The statement's dialect picks the combiner. An AQL statement merges through
					// AlfaSqlQuery and any other statement through AlfaNativeSql.
					if (AlfaSqlParser.IsAQL(statement))
						sql = AlfaSqlQuery.CombineStatementAndInstructions(sql, instructions);
					else
						sql = AlfaNativeSql.CombineStatementAndInstructions(sql, instructions);
				}
				// The scanner appends the strings it finds to result, and result is returned
				// below.
				AlfaTranslationScanner.ScanReportQuery(sql, result, base.Cntx.ModelSource);
			}
			catch (Exception e)
			{
				// Any failure while reading or combining is logged at debug level only, and the
				// strings gathered so far are still returned.
				LogHelper.WriteDebug(LogSubjects.Server, e.Message, e);
			}
			return result;
		}

		#region IQueryOwner methods

		/// <summary>Scan query list</summary>
		/// <param name="aQueryInfoObj">A semi-complete query information object with the UsedIn field to be filled in</param>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			// Only report owners are handled. For any other owner, aQueryInfoObj is left
			// unchanged.
			AlfaReport report = aQueryInfoObj.Owner as AlfaReport;
			if (report == null)
				return;

			AlfaControlDef controlDef = GetGraphicControlDef(report.ViewDef);
			if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
				return;

			var reportDef = new UserManagementReportDef();
			reportDef.ReadXml(controlDef.XmlDef);

			try
			{
				// The combined query is registered under the name of the bound control. A failure
				// here is logged and not rethrown.
				aQueryInfoObj.AddQuery(this.CombineQueryTextAndInstructions(reportDef.Query, reportDef.QueryInstructions), controlDef.Name);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Server, e.Message, e);
			}
		}
		#endregion

		/// <summary>Create the user management report view</summary>
		/// <param name="aReport">the report to create the view for</param>
		public static void CreateView(AlfaCore.AlfaModelSource ms, AlfaCore.AlfaReport aReport)
		{
            // Only a report whose Template is exactly "UserManagementReport" may use this view.
            // Any other value throws before the report is changed.
            if (aReport.Template != "UserManagementReport")
                throw new Exception(SolTr.Translate("The report template UserManagementReport must be defined."));


			// When the report already has a ViewDef, the building block below is skipped and only
			// the presentation binding after it runs, so an existing layout is kept.
			QuanoLix.AlfaViewDef viewDef = aReport.ViewDef;
            if (viewDef == null)
            {
                // The "ADMIN_UsersOverview" view is the template: its settings, methods and
                // controls are copied into a new definition.
                QuanoLix.AlfaViewDef handlerViewDef = ms.ViewManager.Views.FindByName("ADMIN_UsersOverview");

                viewDef = new QuanoLix.AlfaViewDef();
                viewDef.ClassName = "CntxAdminUser";
                viewDef.CanCreateBookmark = handlerViewDef.CanCreateBookmark;
                // The report is stored as OwnerTag. GetReport and OnGetSimpleDataSet read it back
                // to reach the report at runtime.
                viewDef.OwnerTag = aReport;
                viewDef.Name = "Report_View";
                viewDef.Caption = AlfaCore.Tr.TranslateMM(aReport.Caption);
                viewDef.SaveContext = handlerViewDef.SaveContext;
                viewDef.Type = handlerViewDef.Type;
                viewDef.DesignType = handlerViewDef.DesignType;
                viewDef.Accessibility = QuanoLix.AlfaAccessibility.Public;
                viewDef.AssemblyName = "PelleTro";
                // These point the view at this handler class. The same values are assigned again
                // in the binding step below.
                viewDef.AssemblyClass = "ITPlanSolution.UserManagement_ReportView";

                // Every method entry of the template view is added to the new view.
                for (int i = 0; i < handlerViewDef.Methods.Count; i++)
                    viewDef.Methods.Add(handlerViewDef.Methods[i]);

                // Only the layout properties of Panel1 are copied. The filter controls below are
                // added inside this panel.
                QuanoLix.AlfaControlDef originalPanelControl = handlerViewDef.FindControl("Panel1");
                var panelControl = new QuanoLix.AlfaControlDef();
                panelControl.Name = originalPanelControl.Name;
                panelControl.Collapsable = originalPanelControl.Collapsable;
                panelControl.Type = originalPanelControl.Type;
                panelControl.Dock = originalPanelControl.Dock;
                panelControl.Height = originalPanelControl.Height;
                panelControl.Width = originalPanelControl.Width;
                panelControl.TabIndex = originalPanelControl.TabIndex;
                viewDef.Controls.Add(panelControl);

                QuanoLix.AlfaControlDef originalCtrl, newCtrl;

                // The search box is copied with a ":" added to its name and with its width raised
                // by 150, so a width of 200 becomes 350. OnGetSimpleDataSet finds ":edtSearch",
                // ":ComboBox3" and ":chkUsersNoPass" by these prefixed names and uses them as
                // context keys.
                originalCtrl = handlerViewDef.FindControl("edtSearch");
                if (originalCtrl != null)
                {
                    newCtrl = new QuanoLix.AlfaControlDef();
                    newCtrl.Name = ":" + originalCtrl.Name;
                    newCtrl.Type = originalCtrl.Type;
                    newCtrl.DefaultButton = originalCtrl.DefaultButton;
                    newCtrl.Height = originalCtrl.Height;
                    newCtrl.Width = originalCtrl.Width + 150;
                    newCtrl.Caption = originalCtrl.Caption;
                    newCtrl.Submit = originalCtrl.Submit;
                    newCtrl.Left = originalCtrl.Left;
                    newCtrl.Top = originalCtrl.Top;
                    newCtrl.Hint = originalCtrl.Hint;
                    newCtrl.ValidatorMessage = originalCtrl.ValidatorMessage;
                    newCtrl.TabIndex = originalCtrl.TabIndex;
                    newCtrl.PropertyName = originalCtrl.PropertyName;
                    newCtrl.MasterNames = originalCtrl.MasterNames;
                    newCtrl.SubType = originalCtrl.SubType;
                    newCtrl.Dock = originalCtrl.Dock;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Source = originalCtrl.Source;
                    newCtrl.ReadOnly = originalCtrl.ReadOnly;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Range = originalCtrl.Range;
                    newCtrl.ValueType = originalCtrl.ValueType;
                    for (int i = 0; i < originalCtrl.Methods.Count; i++)
                        newCtrl.Methods.Add(originalCtrl.Methods[i]);
                    panelControl.Controls.Add(newCtrl);
                }

                // The combo is copied at its original width and also gets the ":" prefix. Its Data
                // is later stored in the context as a reference.
                originalCtrl = handlerViewDef.FindControl("ComboBox3");
                if (originalCtrl != null)
                {
                    newCtrl = new QuanoLix.AlfaControlDef();
                    newCtrl.Name = ":" + originalCtrl.Name;
                    newCtrl.Type = originalCtrl.Type;
                    newCtrl.DefaultButton = originalCtrl.DefaultButton;
                    newCtrl.Height = originalCtrl.Height;
                    newCtrl.Width = originalCtrl.Width;
                    newCtrl.Caption = originalCtrl.Caption;
                    newCtrl.Submit = originalCtrl.Submit;
                    newCtrl.Left = originalCtrl.Left;
                    newCtrl.Top = originalCtrl.Top;
                    newCtrl.Hint = originalCtrl.Hint;
                    newCtrl.ValidatorMessage = originalCtrl.ValidatorMessage;
                    newCtrl.TabIndex = originalCtrl.TabIndex;
                    newCtrl.PropertyName = originalCtrl.PropertyName;
                    newCtrl.MasterNames = originalCtrl.MasterNames;
                    newCtrl.SubType = originalCtrl.SubType;
                    newCtrl.Dock = originalCtrl.Dock;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Source = originalCtrl.Source;
                    newCtrl.ReadOnly = originalCtrl.ReadOnly;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Range = originalCtrl.Range;
                    newCtrl.ValueType = originalCtrl.ValueType;
                    for (int i = 0; i < originalCtrl.Methods.Count; i++)
                        newCtrl.Methods.Add(originalCtrl.Methods[i]);
                    panelControl.Controls.Add(newCtrl);
                }

                // Button1 keeps its name without a prefix, unlike the filter controls.
                originalCtrl = handlerViewDef.FindControl("Button1");
                if (originalCtrl != null)
                {
                    newCtrl = new QuanoLix.AlfaControlDef();
                    newCtrl.Name = originalCtrl.Name;
                    newCtrl.Type = originalCtrl.Type;
                    newCtrl.DefaultButton = originalCtrl.DefaultButton;
                    newCtrl.Height = originalCtrl.Height;
                    newCtrl.Width = originalCtrl.Width;
                    newCtrl.Caption = originalCtrl.Caption;
                    newCtrl.Submit = originalCtrl.Submit;
                    newCtrl.Left = originalCtrl.Left;
                    newCtrl.Top = originalCtrl.Top;
                    newCtrl.Hint = originalCtrl.Hint;
                    newCtrl.ValidatorMessage = originalCtrl.ValidatorMessage;
                    newCtrl.TabIndex = originalCtrl.TabIndex;
                    newCtrl.PropertyName = originalCtrl.PropertyName;
                    newCtrl.MasterNames = originalCtrl.MasterNames;
                    newCtrl.SubType = originalCtrl.SubType;
                    newCtrl.Dock = originalCtrl.Dock;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Source = originalCtrl.Source;
                    newCtrl.ReadOnly = originalCtrl.ReadOnly;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Range = originalCtrl.Range;
                    newCtrl.ValueType = originalCtrl.ValueType;
                    for (int i = 0; i < originalCtrl.Methods.Count; i++)
                        newCtrl.Methods.Add(originalCtrl.Methods[i]);
                    panelControl.Controls.Add(newCtrl);
                }

                // The checkbox is copied with a ":" prefix. OnGetSimpleDataSet turns its "True"
                // state into a boolean context value.
                originalCtrl = handlerViewDef.FindControl("chkUsersNoPass");
                if (originalCtrl != null)
                {
                    newCtrl = new QuanoLix.AlfaControlDef();
                    newCtrl.Name = ":" + originalCtrl.Name;
                    newCtrl.Type = originalCtrl.Type;
                    newCtrl.DefaultButton = originalCtrl.DefaultButton;
                    newCtrl.Height = originalCtrl.Height;
                    newCtrl.Width = originalCtrl.Width;
                    newCtrl.Caption = originalCtrl.Caption;
                    newCtrl.Submit = originalCtrl.Submit;
                    newCtrl.Left = originalCtrl.Left;
                    newCtrl.Top = originalCtrl.Top;
                    newCtrl.Hint = originalCtrl.Hint;
                    newCtrl.ValidatorMessage = originalCtrl.ValidatorMessage;
                    newCtrl.TabIndex = originalCtrl.TabIndex;
                    newCtrl.PropertyName = originalCtrl.PropertyName;
                    newCtrl.MasterNames = originalCtrl.MasterNames;
                    newCtrl.SubType = originalCtrl.SubType;
                    newCtrl.Dock = originalCtrl.Dock;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Source = originalCtrl.Source;
                    newCtrl.ReadOnly = originalCtrl.ReadOnly;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Range = originalCtrl.Range;
                    newCtrl.ValueType = originalCtrl.ValueType;
                    for (int i = 0; i < originalCtrl.Methods.Count; i++)
                        newCtrl.Methods.Add(originalCtrl.Methods[i]);
                    panelControl.Controls.Add(newCtrl);
                }

                originalCtrl = handlerViewDef.FindControl("chkUsersNoPass");
                if (originalCtrl != null)
                {
                    newCtrl = new QuanoLix.AlfaControlDef();
                    newCtrl.Name = ":" + originalCtrl.Name;
                    newCtrl.Type = originalCtrl.Type;
                    newCtrl.DefaultButton = originalCtrl.DefaultButton;
                    newCtrl.Height = originalCtrl.Height;
                    newCtrl.Width = originalCtrl.Width;
                    newCtrl.Caption = originalCtrl.Caption;
                    newCtrl.Submit = originalCtrl.Submit;
                    newCtrl.Left = originalCtrl.Left;
                    newCtrl.Top = originalCtrl.Top;
                    newCtrl.Hint = originalCtrl.Hint;
                    newCtrl.ValidatorMessage = originalCtrl.ValidatorMessage;
                    newCtrl.TabIndex = originalCtrl.TabIndex;
                    newCtrl.PropertyName = originalCtrl.PropertyName;
                    newCtrl.MasterNames = originalCtrl.MasterNames;
                    newCtrl.SubType = originalCtrl.SubType;
                    newCtrl.Dock = originalCtrl.Dock;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Source = originalCtrl.Source;
                    newCtrl.ReadOnly = originalCtrl.ReadOnly;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Range = originalCtrl.Range;
                    newCtrl.ValueType = originalCtrl.ValueType;
                    for (int i = 0; i < originalCtrl.Methods.Count; i++)
                        newCtrl.Methods.Add(originalCtrl.Methods[i]);
                    panelControl.Controls.Add(newCtrl);
                }

                // The presentation control goes directly into the view, not the panel, and Range
                // and ValueType are not copied for it. When the report has publication
                // definitions, a publication control is inserted for it.
                originalCtrl = handlerViewDef.FindControl("Presentation1");
                if (originalCtrl != null)
                {
                    newCtrl = new QuanoLix.AlfaControlDef();
                    newCtrl.Name = originalCtrl.Name;
                    newCtrl.Type = originalCtrl.Type;
                    newCtrl.DefaultButton = originalCtrl.DefaultButton;
                    newCtrl.Height = originalCtrl.Height;
                    newCtrl.Width = originalCtrl.Width;
                    newCtrl.Caption = originalCtrl.Caption;
                    newCtrl.Submit = originalCtrl.Submit;
                    newCtrl.Left = originalCtrl.Left;
                    newCtrl.Top = originalCtrl.Top;
                    newCtrl.Hint = originalCtrl.Hint;
                    newCtrl.ValidatorMessage = originalCtrl.ValidatorMessage;
                    newCtrl.TabIndex = originalCtrl.TabIndex;
                    newCtrl.PropertyName = originalCtrl.PropertyName;
                    newCtrl.MasterNames = originalCtrl.MasterNames;
                    newCtrl.SubType = originalCtrl.SubType;
                    newCtrl.Dock = originalCtrl.Dock;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    newCtrl.Source = originalCtrl.Source;
                    newCtrl.ReadOnly = originalCtrl.ReadOnly;
                    newCtrl.RefreshOnSubmit = originalCtrl.RefreshOnSubmit;
                    for (int i = 0; i < originalCtrl.Methods.Count; i++)
                        newCtrl.Methods.Add(originalCtrl.Methods[i]);
                    viewDef.Controls.Add(newCtrl);
                    if (aReport.PublicationDefs.Count > 0)
                        aReport.InsertPublicationControl(viewDef, newCtrl);
                }

                // Registering OnEnterView makes entering the view call the override in this class.
                QuanoLix.AlfaMethod method = new QuanoLix.AlfaMethod("OnEnterView", "OnEnterView");
                viewDef.Methods.Add(method);

                // The view's runtime behaviour flags are taken from the template view.
                viewDef.ClassName = "CntxAdminUser";
                viewDef.PresentationType = handlerViewDef.PresentationType;
                viewDef.ViewEntry = handlerViewDef.ViewEntry;
                viewDef.InlineNavigation = handlerViewDef.InlineNavigation;
                viewDef.CachedDef = handlerViewDef.CachedDef;
                viewDef.CanCreateBookmark = handlerViewDef.CanCreateBookmark;
                viewDef.CanCreateExpressView = handlerViewDef.CanCreateExpressView;
                viewDef.IsConfigurable = handlerViewDef.IsConfigurable;
                viewDef.CheckRights = handlerViewDef.CheckRights;
                viewDef.ContextDependent = handlerViewDef.ContextDependent;
                for (int i = 0; i < handlerViewDef.PresentationObjects.Count; i++)
                {
                    viewDef.PresentationObjects.Add(handlerViewDef.PresentationObjects[i]);
                    for (int j = 0; j < handlerViewDef.PresentationObjects[i].Items.Count; j++)
                    {
                        method = new QuanoLix.AlfaMethod("OnGetSimpleDataSet", "OnGetPresentationData");
                        handlerViewDef.PresentationObjects[i].Methods.Add(method);
                    }
                }
                // The new definition becomes the report's ViewDef and is also serialized as XML
                // into aReport.View.
                aReport.ViewDef = viewDef;
                aReport.View = QuanoLix.XmlSerializableUtils.WriteXml(viewDef);
            }

            // The first control, in GetAllControls order, with Type "Presentation" and SubType
            // "DataSet" is the one bound to the data. When there is none, the method throws.
            QuanoLix.AlfaControlDef ctrl = null;
            if (viewDef != null)
            {
                foreach (QuanoLix.AlfaControlDef alfaControlDef in viewDef.GetAllControls())
                {
                    if (alfaControlDef.Type.Equals("Presentation") && alfaControlDef.SubType.Equals("DataSet"))
                    {
                        ctrl = alfaControlDef;
                        break;
                    }
                }
            }

            if (ctrl == null)
                throw new QuanoLix.AlfaSolutionException(SolTr.Translate(SolTr.Translate("Control with type Presentation and subtype DataSet has not been found in the view.")));

            // The view's first presentation object is reused and renamed "PO1". A new one is
            // created only when the list is empty.
            QuanoLix.AlfaPresentationDef presDef = null;
            if (viewDef.PresentationObjects.Count > 0)
                presDef = viewDef.PresentationObjects[0];
            else
            {
                presDef = new QuanoLix.AlfaPresentationDef();
                viewDef.PresentationObjects.Add(presDef);
            }

            string po = "PO1";
            presDef.Name = po;
            // The control's Source is set to the fixed presentation object. That object's methods
            // and items are then appended to presDef.
            ctrl.Source = "ADMIN_UsersOverviewDataSet_ReportView";
            QuanoLix.AlfaPresentationDef presentationDef = ms.ViewManager.GetPresentationDef(ctrl.Source);
            for (int i = 0; i < presentationDef.Methods.Count; i++)
                presDef.Methods.Add(presentationDef.Methods[i]);

            for (int i = 0; i < presentationDef.Items.Count; i++)
            {
                QuanoLix.AlfaPresentationItemDef item = presentationDef.Items[i];
                presDef.Items.Add(item);
            }

            String presentationObject = "ADMIN_UsersOverviewDataSet_ReportView";
            String assemblyClass = "ITPlanSolution.UserManagement_ReportView";


            if (!String.IsNullOrEmpty(presentationObject))
            {
                aReport.ViewDef.AssemblyClass = assemblyClass;
                aReport.ViewDef.AssemblyName = "PelleTro";
                presentationDef = ms.ViewManager.GetPresentationDef(presentationObject);
                // The presentation object is looked up again. A missing one throws with its name
                // in the message.
                if (presentationDef == null)
                    throw new Exception(String.Format(SolTr.Translate("Presentation object {0} does not exist."), presentationObject));

                presDef.Name = po;

                //clone the popup object properties to the report view
                presDef.HasDeleteButton = presentationDef.HasDeleteButton;
                // Every button is cloned into presDef as a new AlfaButton, except those named
                // "ViewOptions", "View" and "&Delete".
                for (int i = 0; i < presentationDef.Buttons.Count; i++)
                {
                    if ((presentationDef.Buttons[i].Name.Equals("ViewOptions") == false) && 
                        (presentationDef.Buttons[i].Name.Equals("View") == false) &&
                        (presentationDef.Buttons[i].Name.Equals("&Delete") == false))
                    {
                        QuanoLix.AlfaButton clonedBtn = new QuanoLix.AlfaButton(presentationDef.Buttons[i]);
                        presDef.Buttons.Add(clonedBtn);
                    }
                }

                // Every button, copied or already present, is enabled.
                QuanoLix.AlfaButtonArray relations = presDef.GetAllButtons();
                for (int i = 0; i < relations.Count; i++)
                {
                    QuanoLix.AlfaButton button = relations[i];
                    button.Enabled = true;
                    // A ShowDialog button, when the report has Parameters, gets a new ClassName.
                    // That name is the comma-split parameter list with the button's old class name
                    // and ":" added by AddPrefix, joined again with ToCommaString.
                    if (button.Operation == ButtonOperation.ShowDialog && !String.IsNullOrEmpty(aReport.Parameters))
                    {
                        AlfaStrArray parms = new AlfaStrArray(aReport.Parameters, ',');
                        parms.AddPrefix(button.ClassName + ":");
                        button.ClassName = parms.ToCommaString();
                    }
                }
            }
        }

	    /// <summary>
	    /// Loads the data through OnGetSimpleDataSet and then initialises the presentation object
	    /// with the class names that OnEnterView filled in.
	    /// </summary>
	    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
	    public void OnGetSqlDataSet(PrideRen.AlfaPresentationDataSet anObject)
	    {
		    OnGetSimpleDataSet(anObject);
		    InitPresentationObject(Cntx, anObject, classNames);
	    }

	    /// <summary>
	    /// The three password actions are handled here. Any other action name goes to the base
	    /// handler.
	    /// </summary>
	    [AlfaMethod("ViewHandler", "OnExecuteAction")]
		public override void OnExecuteAction(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				String ActionName = anInfo.Name;
				switch (ActionName)
				{

					// Each password action starts with the "No users to adapt." message. A bulk
					// event is registered only when the last loaded data set has at least one row
					// reference, and then the message changes to the asynchronous one.
					case "RegenerateAllPasswords":
						anInfo.Message = SolTr.Translate("No users to adapt.");
						AlfaCore.AlfaRefArray users = GetUserRefsFromDataset();
						if (users.Count > 0)
						{
							Cntx.ModelSource.UserManager.RegisterAdminUserPasswordsEvent(AlfaCore.AdminUserFunctionsBulk.RegenerateAllPasswords, users, "AdminUserPasswords");
							anInfo.Message = SolTr.Translate("The passwords will be regenerated asynchronously.");
						}
						// NoAction keeps the current view in place after the job is queued.
						anInfo.NextOperation = QuanoLix.ButtonOperation.NoAction;
						break;

					case "RegenerateEmptyPasswords":
						anInfo.Message = SolTr.Translate("No users to adapt.");
						users = GetUserRefsFromDataset();
						if (users.Count > 0)
						{
							Cntx.ModelSource.UserManager.RegisterAdminUserPasswordsEvent(AlfaCore.AdminUserFunctionsBulk.RegenerateEmptyPasswords, users, "AdminUserPasswords");
							anInfo.Message = SolTr.Translate("The passwords will be regenerated asynchronously.");
						}
						anInfo.NextOperation = QuanoLix.ButtonOperation.NoAction;
						break;

					// This action registers ClearAllPasswords, so the passwords are cleared rather
					// than regenerated.
					case "ResetAllPasswords":
						anInfo.Message = SolTr.Translate("No users to adapt.");
						users = GetUserRefsFromDataset();
						if (users.Count > 0)
						{
							Cntx.ModelSource.UserManager.RegisterAdminUserPasswordsEvent(AlfaCore.AdminUserFunctionsBulk.ClearAllPasswords, users, "AdminUserPasswords");
							anInfo.Message = SolTr.Translate("The passwords will be cleared asynchronously.");
						}
						anInfo.NextOperation = QuanoLix.ButtonOperation.NoAction;
						break;
					default:
						base.OnExecuteAction(anObject, anInfo);
						break;
				}
			}
			catch (Exception e)
			{
				// Errors, including those from the base handler, are stored on the presentation
				// object's ErrorState instead of being thrown.
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>Get data</summary>
		/// <param name="anObject">the presentation object</param>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public override void OnGetSimpleDataSet(PrideRen.AlfaPresentationDataSet anObject)
		{
			// Returns the cached report field when it is set, otherwise the view definition's
			// OwnerTag.
			var reportModelObj = this.GetReport(anObject);

			#region ON START PARAMETERS
			// Only Custom-type reports copy filter control values into the view context before the
			// query runs.
			if (reportModelObj.Type == AlfaCore.AlfaReport.Types.Custom)
			{
				// A checkbox whose Data is exactly "True" is stored as a true AlfaBoolValue under
				// its prefixed name. Any other state removes the key, so a missing key means
				// unchecked. Removing the key before Add keeps Add from meeting an existing key.
				var alfaControl = anObject.View.FindControlByName(":chkUsersNoPass");
				if (alfaControl != null)
				{
					var tempCheck = new AlfaCore.AlfaBoolValue();
					if (alfaControl.Data == "True")
					{
						tempCheck.Datum = true;
						if (anObject.View.ContextValueHash.ContainsKey(alfaControl.Name))
						{
							anObject.View.ContextValueHash.Remove(alfaControl.Name);
						}
						anObject.View.ContextValueHash.Add(alfaControl.Name, tempCheck);
					}
					else
					{
						if (anObject.View.ContextValueHash.ContainsKey(alfaControl.Name))
						{
							anObject.View.ContextValueHash.Remove(alfaControl.Name);
						}
					}
				}

				// The same rule applies to ":chkOnlyDeletionRequested". When the view has no such
				// control, this step is skipped.
				alfaControl = anObject.View.FindControlByName(":chkOnlyDeletionRequested");
				if (alfaControl != null)
				{
					var tempCheck = new AlfaCore.AlfaBoolValue();
					if (alfaControl.Data == "True")
					{
						tempCheck.Datum = true;
						if (anObject.View.ContextValueHash.ContainsKey(alfaControl.Name))
						{
							anObject.View.ContextValueHash.Remove(alfaControl.Name);
						}
						anObject.View.ContextValueHash.Add(alfaControl.Name, tempCheck);
					}
					else
					{
						if (anObject.View.ContextValueHash.ContainsKey(alfaControl.Name))
						{
							anObject.View.ContextValueHash.Remove(alfaControl.Name);
						}
					}
				}

				// The search text and the combo value are copied into the context on every request,
				// as the checkboxes are.
				{
					alfaControl = anObject.View.FindControlByName(":edtSearch");
					if (alfaControl != null)
					{
						var tempSTR = new AlfaCore.AlfaStrValue();
						// The search text is stored as it is, so an empty box stores an empty
						// string rather than removing the key.
						tempSTR.Datum = alfaControl.Data;
						if (anObject.View.ContextValueHash.ContainsKey(alfaControl.Name))
						{
							anObject.View.ContextValueHash.Remove(alfaControl.Name);
						}
						anObject.View.ContextValueHash.Add(alfaControl.Name, tempSTR);
					}
					alfaControl = anObject.View.FindControlByName(":ComboBox3");
					if (alfaControl != null)
					{
						var tempS = new AlfaCore.AlfaRefValue();
						// An empty combo value still stores an AlfaRefValue under the key, just
						// without a Datum.
						if (!String.IsNullOrEmpty(alfaControl.Data))
						{
							tempS.Datum = new QuanoLix.AlfaReference(alfaControl.Data);
						}
						if (anObject.View.ContextValueHash.ContainsKey(alfaControl.Name))
						{
							anObject.View.ContextValueHash.Remove(alfaControl.Name);
						}
						anObject.View.ContextValueHash.Add(alfaControl.Name, tempS);
					}
				}

			}
			#endregion

			DiagramViewManager.CreateSaveSilverlightButton(anObject);

			// The base artifact is refreshed from the view context on every load.
			this.baseArtifact = anObject.View.GetCntxRefValue(AlfaCore.AlfaReport.BASEARTIFACTSELECTOR);

			// The report is cached here, so later GetReport calls return it directly.
			this.report = (AlfaCore.AlfaReport)anObject.View.ViewDef.OwnerTag;

			// A report that applies to a class returns before any query runs until a base artifact
			// is chosen, which leaves the data set as it was.
			if (!string.IsNullOrEmpty(report.ApplyToClass) && this.baseArtifact.IsEmpty)
			{
				return;
			}

			// The caption bar is cleared so that a message from an earlier load does not stay on
			// screen.
			anObject.CaptionBarString = "";

			if (reportModelObj.Type == AlfaCore.AlfaReport.Types.Custom)
			{
				// The definition is built only on the first load. When CreateReportDef finds no
				// usable XmlDef, the field stays null.
				if (reportDef == null)
					this.CreateReportDef(anObject.Control);

				try
				{
					// A missing definition becomes a translated Info message in the caption bar,
					// and the load stops here.
					if (reportDef == null)
						throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The report definition does not exist."));
				}
				catch (Exception e)
				{
					anObject.CaptionBarString = e.Message;
					anObject.CaptionBarType = PrideRen.CaptionBarType.Info;
					return;
				}
			}

			try
			{
				// The executor runs with the Report restricted user type and the search manager's
				// auto-wildcard setting.
				PrideRen.CustomReportExecutor exec = new PrideRen.CustomReportExecutor(Cntx.ModelSource, AlfaCore.AlfaDbRestrictedUserType.Report, reportModelObj);
				exec.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
				AlfaDataSet dataSet;

				// A Custom report runs the query and instructions from its XML definition. Any
				// other type runs the report's own Query with no instructions.
				switch (reportModelObj.Type)
				{
					case AlfaCore.AlfaReport.Types.Custom:
						dataSet = exec.ExecuteQuery(anObject, reportDef.Query, reportDef.QueryInstructions, baseArtifact, QuanoLix.AlfaReference.Empty);
						break;
					default:
						dataSet = exec.ExecuteQuery(anObject, reportModelObj.Query, null, baseArtifact, QuanoLix.AlfaReference.Empty);
						break;
				}


				// Kept so that the password actions in OnExecuteAction act on exactly these rows.
				reportDataSet = dataSet;

				anObject.DataSet = dataSet;

				try
				{
					// IndexOf returns -1 for a missing column, which triggers the PERSON lookup
					// below.
					int colIndexIS_BRIRITOR = anObject.DataSet.Columns.IndexOf("IS_BRIRITOR");
					int idx2 = anObject.DataSet.Columns.IndexOf("FAILEDLOGINCOUNT");

					bool readIsInternal = false;
					var personIdentity = new Dictionary<int, PersonInfo>();
					// The extra PERSON lookup runs only when the report query lacks IS_BRIRITOR or
					// FAILEDLOGINCOUNT. If both columns are present, personIdentity stays empty
					// and the loop reads the row values directly.
					if (colIndexIS_BRIRITOR == -1 || idx2 == -1)
					{
						if (colIndexIS_BRIRITOR == -1)
						{
							// The added column defaults to false and gets a translated caption.
							// readIsInternal marks that its values must come from the lookup.
							anObject.DataSet.AddColumn("IS_BRIRITOR", AlfaValueType.Boolean, false);
							anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Briritor-Managed User"), anObject.DataSet.GetColIndex("IS_BRIRITOR"));
							readIsInternal = true;
						}

						// The LEFT OUTER JOIN keeps persons who have no login detail row, so every
						// PERSON gets an entry.
						String sqlQry = "SELECT P.REFSTR,IS_BRIRITOR,LOGINDETAIL,FAILEDLOGINCOUNT FROM PERSON P LEFT OUTER JOIN ALFA_USERLOGIN_DETAIL L ON P.LOGINDETAIL=L.REFSTR";
						var dataset = (AlfaDataSet)Cntx.ModelSource.GetDataSetSql(sqlQry);
						dataset.SetRowReferenceFromColumn("REFSTR");
						// Each row is keyed by the PERSON instance id. A repeated id makes
						// Dictionary.Add throw, and the catch below then logs it, so no row gets
						// the flags. Column 1 is IS_BRIRITOR and column 3 is FAILEDLOGINCOUNT, in
						// the order of the SELECT above.
						dataset.Rows.ForEach(r => personIdentity.Add(r.Reference.InstanceId, new PersonInfo(r.GetBool(1), r.GetInt(3))));
					}

					// The index is read again because AddColumn may just have appended IS_BRIRITOR,
					// which left the earlier value at -1.
					colIndexIS_BRIRITOR = anObject.DataSet.GetColIndex("IS_BRIRITOR");

					// When MaxFailedLogins is zero or negative, the failed-login check is skipped
					// and every row stays "FailedLoginCountOK".
					int maxFailedLogins = Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins;
					bool hasFailedColumn = dataSet.Columns.Contains("FAILEDLOGINCOUNT");

					// Rows are processed in parallel under the model source's cancel token. Each
					// iteration writes only its own row and only reads personIdentity. A
					// cancellation throws OperationCanceledException, which the catch below logs.
					System.Threading.Tasks.Parallel.For(0, dataSet.Count, new System.Threading.Tasks.ParallelOptions { CancellationToken = Cntx.ModelSource.CancelToken }, i =>
					{
						var row = anObject.DataSet[i];
						// Each row starts as OK. With a limit of 3, a count of 3 or more sets
						// "FailedLoginCountKO", and a count of 2 leaves it OK.
						row.Category = "FailedLoginCountOK";
						if (maxFailedLogins > 0)
						{
							int failedloginct = 0;
							if (hasFailedColumn)
							{
								failedloginct = row.GetInt(idx2);
							}
							else if (personIdentity.TryGetValue(row.Reference.InstanceId, out var personInfo))
							{
								// Without the column, the count comes from the lookup. A person
								// missing from it counts as 0 and stays OK.
								failedloginct = personInfo.FailedLoginCount;
							}
							if (failedloginct >= maxFailedLogins)
							{
								row.Category = "FailedLoginCountKO";
							}
						}
						// This is true only when IS_BRIRITOR was added above. Rows then start as
						// false and are set from the lookup when the person is found.
						if (readIsInternal)
						{
							if (personIdentity.TryGetValue(row.Reference.InstanceId, out var personInfo))
							{
								row.Values[colIndexIS_BRIRITOR].Set(personInfo.IsBriritor);
							}
						}
						// After the failed-login category, every row also gets exactly one of
						// "BriritorUser" or "NotBriritorUser".
						bool isAB = row.GetBool(colIndexIS_BRIRITOR);
						row.AddCategory(isAB ? "BriritorUser" : "NotBriritorUser");
					});

				}
				catch (Exception ex)
				{
					// Errors while adding columns or categories are logged only. The data set is
					// already assigned, so its rows are still shown, possibly with only some
					// categories set.
					LogHelper.WriteDebug(LogSubjects.Server, ex.Message, ex);
				}

			}
			catch (Exception e)
			{
				// Errors from running the query are shown through the caption bar exception.
				anObject.CaptionBarException = e;
			}
		}

		/// <summary>Returns the report for the associated presentation object</summary>
		/// <param name="anObject">the presentation object</param>
		/// <returns>The Alfa Report. <c>null</c> if the view is not a report view or if the report does not exist.</returns>
		protected AlfaReport GetReport(PrideRen.AlfaPresentationObject anObject)
		{
			// The cached field wins, so after the first load the view's OwnerTag is not read
			// again. Without a view or view definition, null is returned.
			if (this.report != null)
				return this.report;

			if (anObject.View != null && anObject.View.ViewDef != null)
				return anObject.View.ViewDef.OwnerTag as AlfaCore.AlfaReport;
			else
				return null;
		}

		/// <summary>
		/// Creates the Report definition based on the XML
		/// </summary>
		/// <param name="aCtrl">the PO control alfa control</param>
		/// 
		private void CreateReportDef(PrideRen.AlfaControl aCtrl)
		{
			// The field is set only for a Presentation/DataSet control with a non-blank XmlDef.
			// Otherwise it keeps its current value.
			QuanoLix.AlfaControlDef ctrl = aCtrl.ControlDef;
			if (ctrl.Type == "Presentation" && ctrl.SubType == "DataSet" && ctrl.XmlDef.Trim() != "")
			{
				this.reportDef = new UserManagementReportDef();
				this.reportDef.ReadXml(ctrl.XmlDef);
			}

		}

		/// <summary>Presentation object enter view event</summary>
		/// <param name="aView">a view used to enter view</param>
		public override void OnEnterView(PrideRen.IAlfaView aView)
		{
			try
			{
                // A view without a class name gets "CntxAdminUser" and a new temporary context
                // instance, so the context reference used below exists.
                if (aView is PrideRen.AlfaView alfaView && string.IsNullOrEmpty(aView.ViewDef.ClassName))
                {
					aView.ViewDef.ClassName = "CntxAdminUser";
					alfaView.ContextInstance = Cntx.CreateTmpInstance("CntxAdminUser");
                }

				#region get/set values, populate view's elements

				// Sets the base handler's view, context instance and class fields to "Person".
				// GetSimpleSql and OnGetSqlDataSet read these later.
				this.view = (AlfaView)aView;
				this.cntxInst = this.Cntx.GetInstance(aView.ContextReference);
				this.cntxInst.PutValue("ClassName", "Person");

				this.curClass = "Person";
				this.classNames.Add("Person");
				this.trClassNames = PrideRen.CommonUtil.GetClassTrCaptions(Cntx, classNames);

				// The control bound to OnlyUsersWithoutPassword is set to "True" or "False" from
				// the context's boolean value.
				PrideRen.AlfaControl tempctrlOnlyUsersWithoutPassword = aView.FindControlByProperty("OnlyUsersWithoutPassword");

				if (tempctrlOnlyUsersWithoutPassword != null)
				{
					if (Cntx.GetBoolValue(aView.ContextReference, "OnlyUsersWithoutPassword"))
					{
						tempctrlOnlyUsersWithoutPassword.Data = "True";
					}
					else
					{
						tempctrlOnlyUsersWithoutPassword.Data = "False";
					}
				}




				#endregion

			}
			catch (Exception e)
			{
				// Errors while entering the view are stored on the view's ErrorState.
				aView.ErrorState.Set(e);
			}
		}

        /// <summary>
        /// Returns an empty array when no data set has been loaded or it has no rows. Otherwise it
        /// returns the references of all rows from the last load.
        /// </summary>
        private AlfaRefArray GetUserRefsFromDataset()
        {
            AlfaRefArray users = new AlfaRefArray();
            AlfaDataSet dataset = this.reportDataSet;
            if (dataset == null || dataset.Count == 0)
                return users;

            users = dataset.GetRowsReferences();

            return users;
        }

		/// <summary>Get a sql class that will execute a presentation object's query, based on a simple selector.</summary>
		/// <returns>An SQL class</returns>
		/// <param name="anObject">a presentation object</param>
		/// <param name="aClassDef">a selector class definition</param>
		/// <param name="aShowProps">properties of the class "aClassName" that are shown in this selector</param>
		protected override AlfaSql GetSimpleSql(PrideRen.AlfaPresentationObject anObject, SelectorClassDef aClassDef, String aShowProps)
		{
			var pi = this.reportDef.Query;

			// The selector's class is resolved so that the search properties below can be looked
			// up on it.
			AlfaClass cls = Cntx.ModelSource.FindClassByName(aClassDef.ClassName);
			AlfaSql sql = null;
			String whereClause = "";
			// A non-empty DataSetSql becomes the base where clause, parametrized with the
			// context's "BASE" reference and the context instance reference.
			if (aClassDef.DataSetSql != "")
			{
				ObjectDataSetDef dataSetDef = new ObjectDataSetDef(this.Cntx);
				AlfaReference objRef = this.Cntx.GetRefValue(this.cntxInst, "BASE");
				whereClause = AlfaSql.GetParametrizedSql(this.Cntx, aClassDef.DataSetSql, objRef, this.cntxInst.Reference);
			}

			// The search text comes from the presentation object's context and is trimmed, so text
			// of only spaces adds no search condition.
			String edtValue = this.Cntx.GetStrValue(anObject.ContextReference, "SearchString");
			edtValue = edtValue.Trim(); // remove white spaces from search text

			sql = new AlfaSql(aClassDef.ClassName, aShowProps, aShowProps);

			if (edtValue != "")
			{
				// The search manager applies its auto-wildcard rule to the text before it is
				// matched.
				edtValue = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(edtValue);
				QuanoLix.AlfaStrArray searchProps = this.Cntx.GetStrArrayValue(this.cntxInst, "SearchProperties");
				// With exactly one search property, its search item becomes the whole Where. The
				// value is used only when it reports Defined after Set. A property missing from
				// the class throws with its name appended.
				if (searchProps.Count == 1)
				{
					AlfaProperty as_prop = cls.GetProperty(searchProps[0]);
					if (as_prop == null)
						throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Attribute does not exist") + searchProps[0]);
					else
					{
						var val = as_prop.MakeValue();
						val.Set(edtValue);
						if (val.Defined())
						{
							String sqlItem = sql.CreateSearchItem(as_prop.Name, val, false);
							sql.Where = sqlItem;
						}
					}
				}
				// With several properties, each non-empty item is joined with spaces, giving "(OR
				// a b)". When no item is produced, Where is set to an empty string.
				if (searchProps.Count > 1)
				{
					String orSQL = "";
					for (int i = 0; i < searchProps.Count; i++)
					{
						var as_prop = cls.GetProperty(searchProps[i]);
						if (as_prop == null)
							throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Attribute does not exist") + searchProps[i]);
						else
						{
							var val = as_prop.MakeValue();
							val.Set(edtValue);
							if (val.Defined())
							{
								String sqlItem = sql.CreateSearchItem(as_prop.Name, val, false);
								if (sqlItem != "")
								{
									orSQL = orSQL + ' ' + sqlItem;
								}
							}
						}
					}

					if (orSQL != "")
						orSQL = "(OR " + orSQL + ")";
					sql.Where = orSQL;
				}
			}

			// A selected profile adds a " PROFILES ContainsOR '<profile>' " condition to the base
			// where clause.
			AlfaReference profile = this.Cntx.GetRefValue(anObject.ContextReference, "Profile");
			if (!profile.IsEmpty)
			{
				whereClause += " PROFILES ContainsOR '" + profile + "' ";
			}
			// The search part and the base clause are combined as "(AND search base)". For
			// example, "X" and "Y" give "(AND X Y)". When there is no search part, the base clause
			// is used alone.
			if (whereClause != "")
			{
				if (sql.Where != "")
					sql.Where = "(AND " + sql.Where + " " + whereClause + ")";
				else
					sql.Where = whereClause;
			}
			// The iMaxRecCount limit is applied only when there is no base or profile clause.
			if (whereClause == "")
			{
				sql.MaxRecCount = iMaxRecCount;
			}

			return sql;
		}

		/// <summary>
		/// Holds the IS_BRIRITOR flag and the failed-login count from the PERSON lookup, keyed by
		/// instance id in OnGetSimpleDataSet.
		/// </summary>
		public record PersonInfo(bool IsBriritor, int FailedLoginCount);
	}
}
