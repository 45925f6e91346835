/*
 * Builds an administration tree of workflow templates, workflows and their open steps, and runs
 * the admin actions offered on that tree's rows. OnGetData reads filter values from the context
 * object (earliest end date, selected templates, states, object pattern) and collects the distinct
 * start base classes of matching workflows. It then runs one joined query per base class and folds
 * the joined rows into workflow rows with step sub-rows, stopping at maxCount workflows. Display
 * names of people come from the persons hashtable: ReadPersons fills it in batches and
 * GetPersonImage fills it one reference at a time. The category strings put on rows while building
 * match the action names that OnExecuteAction switches on, while OnAddInstance handles owner
 * changes.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using Syncfusion.XlsIO;
using ObdaLix;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class WF_Admin : ObjectRelationDataSet
	{
		/// <summary>
		/// Upper limit on the number of workflow rows (not step rows) put into the tree; the same
		/// number appears in the warning caption when the limit is hit.
		/// </summary>
		private const int maxCount = 300;
   
        /// <summary>
        /// Cache from a person reference to that person's display string, shared by GetPersonImage
        /// and ReadPersons; it lives on the instance and is never cleared, so entries survive
        /// across OnGetData calls.
        /// </summary>
        protected System.Collections.Hashtable persons = new System.Collections.Hashtable();

        public WF_Admin()
		{
			bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Counts every Workflow record with no filter applied; it is used only as the
				// total in the "Workflows n(total)" caption, e.g. "Workflows 300(1250)".
				int totalCount = Cntx.ModelSource.GetRecordsCount(Cntx.GetClassId("Workflow"));
				
                ReadDefinition(anObject);

				// Add filters
				string condition = "";
				DateTime minDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EarliestEndDate");
				// An unset EarliestEndDate comes back as DateTime.MinValue and is replaced by one
				// month before now, so by default only workflows that are open or ended within the
				// last month are listed.
				if (minDate == DateTime.MinValue)
					minDate = DateTime.Now.AddMonths(-1);
				string minDateSql = AlfaSql.GetDateTimeSql(minDate, Cntx.ModelSource.Alias.DatabaseDriver);
				
                // The query language writes its operators in prefix form: "(OR a b)" means a or b.
                // This keeps workflows still running (End IS NULL) or ended after minDate.
                string wfFilter = " ( OR End > " + minDateSql + " End IS NULL ) ";

				// Find the master objects required for our task
				AlfaSql sql = new AlfaSql("Workflow", "StartBaseClass,Template");
				sql.Distinct = true;
				sql.Where = wfFilter;
				AlfaDataSet baseObjects = Cntx.GetDataSet(sql);

				// From the retrieved base classes combine list of the classes we need to display
				AlfaRefArray templateRefs = Cntx.GetRefArrayValue(anObject.ContextReference, "Templates");
				AlfaWorkflowManager updatedWfManager = new AlfaWorkflowManager(Cntx.ModelSource);

                // Loads every template so their number can be compared with the selection and
                // their rows and owners listed.
                updatedWfManager.ReadFromDatabase();
                AlfaWorkflowTemplateArray templates = updatedWfManager.DesignTimeTemplates;

				// A template restriction applies only when some, but not all, templates are
				// selected. For example, 3 of 10 selected adds the restriction, while 0 or 10
				// selected adds nothing. Workflows that have no template are kept in either case.
				if (templateRefs.Count > 0 && templateRefs.Count != templates.Count)
				{
					condition = " (OR Workflow.Template CONTAINSOR '" + templateRefs.ToCommaString() + "' Workflow.Template IS NULL) ";
				}

				AlfaStrArray baseClasses = new AlfaStrArray();
       
                for (int i = 0; i < baseObjects.Count; i++)
                {
                    bool insert = true;
                    AlfaReference templRef = baseObjects.GetReference(i, "Template");
                    // Applies the same subset rule to the base-class list: a pair is dropped only
                    // when a subset is selected, the pair has a template, and that template is not
                    // in the selection.
                    if (templateRefs.Count > 0 && templateRefs.Count != templates.Count && !templRef.IsEmpty)
                    {
                        insert = templateRefs.Contains(templRef);
                    }

                    if (insert)
                    {
                        string itemClass = baseObjects.GetString(i, "StartBaseClass");
                        baseClasses.Add(itemClass);
                    }
                } // i

				// The distinct pairs can repeat a class under different templates, so duplicates
				// are removed to avoid querying one class twice.
				baseClasses.RemoveDuplications();

				// State filter
				string states = Cntx.GetStrValue(anObject.ContextReference, "States", false);
				AlfaStrArray stateArray = new AlfaStrArray();
				stateArray.Set(states, ',');
				
				string stateQl = "";
				// Builds one OR group of quoted, escaped state tests, e.g. "(OR Workflow.State =
				// 'A' Workflow.State = 'B' ) ". An empty States value leaves stateQl empty, so no
				// state filter is applied.
				if (stateArray.Count > 0)
				{
					for (int i = 0; i < stateArray.Count; i++)
					{
						stateQl += "Workflow.State = '" + AlfaSql.GetSqlString(stateArray[i]) + "' ";
					}
					stateQl = "(OR " + stateQl + ") ";
				}


				// Find objects  having specified names
				string nameFilter = Cntx.GetStrValue(anObject.ContextReference, "ObjectPattern");
				// Wildcards are added to the pattern by the search manager, and the result is
				// escaped before it is placed inside quoted LIKE clauses.
				nameFilter = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(nameFilter);
				nameFilter = AlfaSql.GetSqlString(nameFilter);
				
				// Create three-level dataset
				AlfaDataSet dataset = Cntx.CreateDataSet("", "");
				// Three tree levels: group row, then template or workflow row, then step row under
				// a workflow.
				dataset.IsTree = true;
				dataset.Info = new AlfaDataSetInfo();
				dataset.Info.FixedColCount = vx.NumberOfFixedColumns;
				dataset.Info.TreeLevel = 3;
				dataset.AddColumn("Caption", AlfaValueType.String, true);
				dataset.AddColumn("ID", AlfaValueType.String, true);
				dataset.AddColumn("State", AlfaValueType.String, true);
				dataset.AddColumn("Owner", AlfaValueType.String, true);
				dataset.AddColumn("Start", AlfaValueType.DateTime, true);
				dataset.AddColumn("Artifact.ID", AlfaValueType.String, true);
				dataset.AddColumn("Artifact.Name", AlfaValueType.String, true);
				dataset.AddColumn("CurrentStep.Caption", AlfaValueType.String, true);
				dataset.AddColumn("CurrentStep.Start", AlfaValueType.DateTime, true);
				dataset.AddColumn("LockedBy", AlfaValueType.String, true);

				// Column headers for the Workflow class's show properties are created first,
				// followed by the fixed set of translated headers below.
				AlfaStrArray showProps = new AlfaStrArray(vx.GetClassShowProps("Workflow"), ',');
				
				for (int i = 0; i < showProps.Count; i++)
				{
					string propName = showProps[i];
					string propAlias = vx.GetClassPropertyAlias("Workflow", propName);
					dataset.Info.CreateColInfo(SolTr.Translate(propAlias), dataset.GetColIndex(propName), 100);
				} // i
				dataset.Info.CreateColInfo(SolTr.Translate("Workflow"), dataset.GetColIndex("Caption"), 100);
				dataset.Info.CreateColInfo(SolTr.Translate("Workflow ID"), dataset.GetColIndex("ID"));
				dataset.Info.CreateColInfo(SolTr.Translate("Workflow State"), dataset.GetColIndex("State"));
				dataset.Info.CreateColInfo(SolTr.Translate("Owner"), dataset.GetColIndex("Owner"));
				dataset.Info.CreateColInfo(SolTr.Translate("Workflow Start"), dataset.GetColIndex("Start"));
				dataset.Info.CreateColInfo(SolTr.Translate("Object Name"), dataset.GetColIndex("Artifact.Name"));
				dataset.Info.CreateColInfo(SolTr.Translate("Object ID"), dataset.GetColIndex("Artifact.ID"));
				dataset.Info.CreateColInfo(SolTr.Translate("Current Workflow Step"), dataset.GetColIndex("CurrentStep.Caption"));
				dataset.Info.CreateColInfo(SolTr.Translate("Workflow Step Start"), dataset.GetColIndex("CurrentStep.Start"));
				dataset.Info.CreateColInfo(SolTr.Translate("Locked By"), dataset.GetColIndex("LockedBy"));

				// One group style is shared by both top-level group rows, templates and workflows.
				AlfaDataSetRowInfo modelGroupInfo = DSStyle.GetObjectGroupInfo(dataset);

				// Read persons
				AlfaRefArray ownerRefs = new AlfaRefArray();
				// Owners of all templates are read into the cache with a single query, so the
				// GetPersonImage calls for template rows below find them already cached.
				for (int i = 0; i < templates.Count; i++)
				{
					ownerRefs.Adjoin(templates[i].Owner);
				} // i
				ReadPersons(ownerRefs);

				// Provide a caption bar
				int templCountEstimation = 0;
				int templateCount = 0;
				// The caption shows the number of selected templates with the total in brackets;
				// with nothing selected, both numbers are the total. For example, 4 of 12 selected
				// gives "Workflow Templates 4(12)". Both stay 0 if the control or its dataset is
				// missing.
				IAlfaControl templsCheckedComboBox = anObject.View.FindControl("templsCheckedComboBox");
				if (templsCheckedComboBox != null && templsCheckedComboBox.DataSet != null)
				{
					templCountEstimation = templsCheckedComboBox.DataSet.Count;
					templateCount = templsCheckedComboBox.DataSet.SelectedIndexes.Count == 0 ? templsCheckedComboBox.DataSet.Count : templsCheckedComboBox.DataSet.SelectedIndexes.Count;
				}
				AlfaDataSetRow templGroup = dataset.AddEmptyRow();
				templGroup.RowInfo = modelGroupInfo;
				templGroup.Values[dataset.GetColIndex("Caption")].Set(SolTr.Translate("Workflow Templates") + " " + templateCount.ToString() + "(" + templCountEstimation.ToString() + ")");
                
                //Create workflow subgroup
                AlfaDataSetRow workflowGroup = dataset.AddEmptyRow();
                workflowGroup.RowInfo = modelGroupInfo;

                //Make a list of templates
				int counter = 0;
                bool warning = false;
                string ownerImage = "";
				for (int i = 0; i < templates.Count; i++)
				{
					// Template rows: every template when none are selected, otherwise only the
					// selected ones.
					if (templateRefs.Count <= 0 || templateRefs.Contains(templates[i].Reference))
					{
						string templ = Tr.TranslateMM(templates[i].Caption);
						AlfaDataSetRow templRow = templGroup.CreateSubRow();
						templRow.Reference = templates[i].Reference;
						templRow.Values[dataset.GetColIndex("Caption")].Set(templ);
						// The value keeps the raw state text together with its translated display
						// form.
						var state = new AlfaStrValue(templates[i].State.ToString(), Tr.TranslateMM(templates[i].State.ToString()));
						templRow.Values[dataset.GetColIndex("State")].Set(state);

						ownerImage = GetPersonImage(templates[i].Owner);
						templRow.Values[dataset.GetColIndex("Owner")].Set(ownerImage);

						// The AutoStart category makes the AutoStart action in OnExecuteAction
						// available on this row.
						if (templates[i].AutomaticalStart)
						{
							templRow.Category = "AutoStart";
						}
					}
				} // i
				
				// Apply WF filter
				condition = condition + " ( OR Workflow.End > " + minDateSql + " Workflow.End IS NULL ) ";

				// Split the base classes into tasks
				AlfaStrArray baseCl = new AlfaStrArray();
				for (int i = 0; i < baseClasses.Count; i++)
				{
					string extParamStr = "";
					// ParseClassName separates any extra parameters from the class name; only
					// classes the model knows are queried, and each full base-class string is
					// queried at most once.
					string className = AlfaClass.ParseClassName(baseClasses[i], ref extParamStr);
					
					if (Cntx.ModelSource.Classes.Contains(className) && !baseCl.Contains(baseClasses[i]))
					{
						baseCl.Add(baseClasses[i]);
						string searchCondition = "";

						// Check whether we can use some search condition filter
						AlfaClass cl = Cntx.ModelSource.FindClassByName(className);
						bool canUseID = false;
						bool canUseName = false;
						// Whether the artifact class has global ID and Name properties decides the
						// search clauses, the extra columns and the artifact cells filled per row.
						if (cl != null)
						{
							if (cl.GlobalProperties.Contains("ID"))
								canUseID = true;
							if (cl.GlobalProperties.Contains("Name"))
								canUseName = true;
						}

						// Search filtering is skipped for an empty pattern or a bare match-all
						// wildcard. Otherwise the pattern may match the artifact's Name or ID
						// (when present), the step caption or ID, or the workflow ID or caption.
						if (nameFilter != "" && nameFilter != "*" && nameFilter != "%")
						{
							searchCondition = "(OR ";

							if (canUseName)
							{
								searchCondition += " " + className + ".Name LIKE '" + nameFilter + "' ";
							}

							if (canUseID)
							{
								searchCondition += " " + className + ".ID LIKE '" + nameFilter + "' ";
							}

							searchCondition += " WorkflowStep.Caption LIKE '" + nameFilter + "' WorkflowStep.ID LIKE '" + nameFilter + "' Workflow.ID LIKE '" + nameFilter + "' Workflow.Caption LIKE '" + nameFilter + "')";
						}

						string extraCols = "";
						if (canUseID)
						{
							extraCols += "," + className + ".ID";
						}

						if (canUseName)
						{
							extraCols += "," + className + ".Name";
						}

                        // Workflow is left-joined to its steps and to the artifact class, so a
                        // workflow with N steps yields N rows and a workflow with no steps yields
                        // one row with empty step columns.
                        AlfaSql getWorkflows = new AlfaSql("Workflow", "Workflow.Locker,Workflow.ID,Workflow.Caption,Workflow.State,Workflow.Owner,Workflow.Template,Workflow.Start,Workflow.Artifact,WorkflowStep.RefStr,WorkflowStep.Caption,WorkflowStep.ID,WorkflowStep.State,WorkflowStep.Start,WorkflowStep.DueDate,WorkflowStep.ReminderFrequence,WorkflowStep.AllowAutomaticClosure,WorkflowStep.Locker" + extraCols);
                        getWorkflows.Join = "LEFTJOIN WorkflowStep ON Workflow.RefStr = WorkflowStep.Workflow LEFTJOIN " + className + " ON Workflow.Artifact = " + className + ".RefStr";
						// All parts are combined under one AND: the base class (escaped), the
						// optional state group, the optional search group, and condition.
						getWorkflows.Where = "(AND Workflow.StartBaseClass = '" + AlfaSql.GetSqlString(baseClasses[i]) + "' " + stateQl + searchCondition + condition + " )";

						AlfaDataSet workflowsData = Cntx.GetDataSet(getWorkflows);	
						// Remaining room is maxCount minus the workflows already added; once it
						// reaches zero, the loop over base classes ends and the warning caption is
						// shown.
						getWorkflows.MaxRecCount = maxCount - counter;

						if (getWorkflows.MaxRecCount <= 0)
						{
						    warning = true;
                            break;
						}

                        //Store references on owners
                        ownerRefs.AddRange(workflowsData.GetColumnRefArray("Workflow.Owner"));
                        ReadPersons(ownerRefs);

						// Go through all the objects
						for (int k = 0; k < workflowsData.Count; k++)
						{
							// At the limit, rows of workflows already in the tree are still
							// processed so their steps attach, but the first row of a new workflow
							// stops this class. For example, with counter at 300, a second step of
							// an added workflow is still shown.
							if (counter >= maxCount && (workflowGroup.Rows == null || workflowGroup.Rows.FindRowByReference(workflowsData[k].Reference) == null))
							{
                                //Now stop the reading
                                warning = true;
                                break;    
							}
                            
                            //Search in the Workflow Group for the existing Workflow Row
                            AlfaDataSetRow wfRow = null;
							// Finding the existing row by reference merges the several joined rows
							// of one workflow into a single tree row.
							if (workflowGroup.Rows != null)
								wfRow = workflowGroup.Rows.FindRowByReference(workflowsData[k].Reference);

                            //The row for the current workflow has not been created yet
                            //Add it to the tree
							if (wfRow == null)
                            {
                                AlfaStrArray rowCats = new AlfaStrArray();

								wfRow = workflowGroup.CreateSubRow();
								wfRow.Reference = workflowsData[k].Reference;
								wfRow.Values[dataset.GetColIndex("Caption")].Set(workflowsData.GetString(k, "Workflow.Caption"));
								wfRow.Values[dataset.GetColIndex("ID")].Set(workflowsData.GetString(k, "Workflow.ID"));
								wfRow.Values[dataset.GetColIndex("State")].Set(workflowsData.GetValue(k, "Workflow.State"));
								wfRow.Values[dataset.GetColIndex("Start")].Set(workflowsData.GetDate(k, "Workflow.Start"));

								if (canUseID)
								{
									wfRow.Values[dataset.GetColIndex("Artifact.ID")].Set(workflowsData.GetString(k, className + ".ID"));
								}

								if (canUseName)
								{
									wfRow.Values[dataset.GetColIndex("Artifact.Name")].Set(workflowsData.GetString(k, className + ".Name"));
								}

								AlfaReference lockerRef = workflowsData.GetReference(k, "Workflow.Locker");
								
                                // A locked workflow gets the ReleaseLock action, the red style and
                                // a strikeout version of the application font.
                                if (!lockerRef.IsEmpty)
								{
									ownerImage = GetPersonImage(lockerRef);
									wfRow.Values[dataset.GetColIndex("LockedBy")].Set(ownerImage);
                                    rowCats.Add("ReleaseLock");

                                    //Show red color if there is a lock
                                    wfRow.RowInfo = DSStyle.RedInfo;

                                    //Strike out the text in the row
                                    var af = Cntx.ModelSource.GuiScheme.AppFont;
                                    System.Drawing.Font f = dataset.GetFont(af.Name, af.Size, System.Drawing.FontStyle.Strikeout);
                                    wfRow.RowInfo.Font = f;
								}

								ownerImage = GetPersonImage(workflowsData.GetReference(k, "Workflow.Owner"));

								// GetPersonImage returns "" rather than null for unknown people,
								// so the Owner cell is set even then.
								if (ownerImage != null)
								{
									wfRow.Values[dataset.GetColIndex("Owner")].Set(ownerImage);
								}

                                //Add actions to the row categories
                                string state = workflowsData.GetString(k, "Workflow.State", false);
                                // Only running workflows offer responsibility rescans and
                                // withdrawal.
                                if (state == AlfaWorkflow.States.Running.ToString())
                                {
                                    rowCats.Add("RescanResponsibility");
                                }

                                if (state == AlfaWorkflow.States.Running.ToString())
                                {
                                    rowCats.Add("WithdrawWorkflows");
                                }

								// Categories are joined with commas; a locked running workflow
								// gets "ReleaseLock,RescanResponsibility,WithdrawWorkflows".
								wfRow.Category = rowCats.ToCommaString();

								// counter counts workflow rows only, so step rows never use up the
								// maxCount budget.
								counter++;
							}

							// The step reference is empty when the left join found no step; the
							// workflow row is kept but no step row is added.
							AlfaReference wfStepRef = workflowsData.GetReference(k, "WorkflowStep.RefStr");
							
                            //Only if the step is specified
                            if (!wfStepRef.IsEmpty) 
							{
                                AlfaStrArray wfStepCats = new AlfaStrArray();
								
                                //Check the status of the wfstep, show only the pending ones
                                string stepState = workflowsData.GetString(k, "WorkflowStep.State", false);
								// Only steps in the Pending, Entering or Suspended state get a
								// row; other steps are skipped, while their workflow row stays.
								if (stepState != AlfaWorkflowStep.States.Pending.ToString() &&
								    stepState != AlfaWorkflowStep.States.Pending.ToString() &&
                                    stepState != AlfaWorkflowStep.States.Pending.ToString() &&
                                    stepState != AlfaWorkflowStep.States.Pending.ToString() &&
                                    stepState != AlfaWorkflowStep.States.Entering.ToString() &&
                                    stepState != AlfaWorkflowStep.States.Suspended.ToString()
								   )
									continue;

								AlfaDataSetRow wfStepRow = wfRow.CreateSubRow();
								wfStepRow.Reference = wfStepRef;
								wfStepRow.Values[dataset.GetColIndex("ID")].Set(workflowsData.GetString(k, "WorkflowStep.ID"));
								wfStepRow.Values[dataset.GetColIndex("CurrentStep.Caption")].Set(workflowsData.GetString(k, "WorkflowStep.Caption"));
								wfStepRow.Values[dataset.GetColIndex("State")].Set(workflowsData.GetValue(k, "WorkflowStep.State"));

								DateTime stepStart = workflowsData.GetDate(k, "WorkflowStep.Start");
								// An unset step start comes back as MinValue and leaves the cell
								// empty rather than showing that date.
								if (stepStart != DateTime.MinValue)
								{
									wfStepRow.Values[dataset.GetColIndex("CurrentStep.Start")].Set(stepStart);
								}

								AlfaReference stepLockerRef = workflowsData.GetReference(k, "WorkflowStep.Locker");
								// Step locks are marked the same way as workflow locks:
								// ReleaseLock action, red style and strikeout font.
								if (!stepLockerRef.IsEmpty)
								{
									ownerImage = GetPersonImage(stepLockerRef);
									wfStepRow.Values[dataset.GetColIndex("LockedBy")].Set(ownerImage);
                                    wfStepCats.Add("ReleaseLock");

                                    //Show red color if there is a lock
                                    wfStepRow.RowInfo = DSStyle.RedInfo;

                                    //Strike out the text in the row
                                    var af = Cntx.ModelSource.GuiScheme.AppFont;
                                    System.Drawing.Font f = dataset.GetFont(af.Name, af.Size, System.Drawing.FontStyle.Strikeout);       
                                    wfStepRow.RowInfo.Font = f;
								}
                                
                                //Check attributes
                                DateTime dueDate = workflowsData.GetDate(k, "WorkflowStep.DueDate");
                                int reminder = workflowsData.GetInt(k, "WorkflowStep.ReminderFrequence");
                                // CheckDuration is offered when the step has a due date or a
                                // positive reminder frequency, the two inputs of the deadline
                                // check.
                                if (dueDate != DateTime.MinValue || reminder > 0)
                                {
                                    wfStepCats.Add("CheckDuration");
                                }

                                if (workflowsData.GetBool(k, "WorkflowStep.AllowAutomaticClosure"))
                                {
                                    wfStepCats.Add("AutoStepClosure");
                                }

								wfStepRow.Category = wfStepCats.ToCommaString();
							}
						}   // k
					}
				}

				// Provide a caption bar
				workflowGroup.Values[dataset.GetColIndex("Caption")].Set(SolTr.Translate("Workflows") + " " + counter.ToString() + "(" + totalCount.ToString() + ")");

				// The cast assumes a PageableDataSetBasedPO; any other type throws, and the error
				// is reported through the catch below.
				dataset.ExpandAllRows();
				((PageableDataSetBasedPO)anObject).DataSet = dataset;

				if (warning)
				{
					anObject.CaptionBarType = CaptionBarType.Warning;
					anObject.CaptionBarString = " " + String.Format(SolTr.Translate("The first {0} results are displayed."), maxCount);
				}
			}
			catch (Exception ex)
			{
				// Errors are recorded on the presentation object instead of being passed on, so
				// the view may be left without a new dataset.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

        // This function returns the image object or empty string in case the user is not known anymore
        private string GetPersonImage(AlfaReference aRef)
        {
            try
            {
                // On a cache miss the Person record is read. An unknown reference returns ""
                // without being cached, so it is queried again on every call, and any exception
                // also yields "".
                if (!persons.ContainsKey(aRef))
                {
                    AlfaSql getPersons = new AlfaSelectSql("Person", aRef, "Name,FirstName");
                    AlfaDataSet data = Cntx.GetDataSet(getPersons);

                    if (data.Count == 0)
                        return "";

                    string image = data[0].GetImage(" ");
                    persons[aRef] = image;
                    return image;
                }
				
                return (string)persons[aRef];
            }
            catch
            {
                return "";
            }
        }

        // This function reads the image objects for specified references and stores them in a buffer
        private void ReadPersons(AlfaRefArray refs)
        {
            // The caller's array is deduplicated, and only references not yet cached are collected
            // for the query.
            refs.RemoveDuplications();
            AlfaRefArray found = new AlfaRefArray();
			
            // Collect the references not buffered yet
            for (int i = 0; i < refs.Count; i++)
            {
                if (!persons.ContainsKey(refs[i]))
					found.Add(refs[i]);
            } // i
			
            AlfaSql getPersons = new AlfaSelectSql("Person", found, "Name,FirstName");
            AlfaDataSet data = Cntx.GetDataSet(getPersons);
			
            // Only persons actually returned are cached; references with no Person record stay
            // uncached.
            for (int i = 0; i < data.Count; i++)
            {
                string image = data[i].GetImage(" ");
                persons[data[i].Reference] = image;
            } // i
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
                // Only ChangeOwner is handled. The current user is passed as the old owner,
                // anInfo.Reference is the new owner, and only the first selected row is used.
                if (anInfo.Name == "ChangeOwner")
                {
                    AlfaReference oldOwner = Cntx.GetCurrentUser().Reference;
					AlfaRefArray selection = anObject.GetSelection();
					
					if (selection.Count > 0)
					{
						// A template selection changes the template owner; any other selection is
						// treated as a workflow.
						if (Cntx.IsA(selection[0], "WorkflowTemplate"))
						{
							AlfaWorkflowManager.ChangeTemplateOwner(Cntx.ModelSource, selection[0], oldOwner, anInfo.Reference);
						}
						else
						{
							AlfaWorkflowManager.ChangeWorkflowOwner(Cntx.ModelSource, selection[0], oldOwner, anInfo.Reference);
						}
					}
                }
                
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
        
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
                // The base handler runs first; with an empty selection no case runs, including
                // cases that act only on anInfo.Reference.
                base.OnExecuteAction(anObject, anInfo);
                var selection = anObject.GetSelection();
				
				if (selection.Count == 0)
				{
					return;
				}
						
				switch (anInfo.Name) {
				case "ChangeStateToPlan":
					AlfaWorkflowManager.SetStateToPlan(Cntx.ModelSource, selection[0]);
					break;
				case "ChangeStateToActive":
					// A failure in any of these three calls is rethrown as an
					// AlfaSolutionException whose message adds the original error text after a
					// translated heading.
					try {
						AlfaWorkflowManager.ActivateTemplate(Cntx.ModelSource, selection[0], true);
						Cntx.GetInstanceForUpdate(selection[0]);
						Cntx.PutValue(selection[0], "State", AlfaWorkflowTemplate.States.DesignTime.ToString());
					} catch (Exception ex) {
						throw new AlfaSolutionException(SolTr.Translate("The activation of the workflow template failed.") + "\r\n" + ex.Message);
					}
					break;
				case "ChangeStateToRetired":
					AlfaWorkflowManager.SetStateToRetired(Cntx.ModelSource, selection[0]);
					break;
        		case "AutoStart":
					AlfaRefArray startedInstances = new AlfaRefArray();
					// The template comes from the action's reference, not the selection; it is
					// validated before automatic starts, and mails collected during the start are
					// sent afterwards.
					AlfaWorkflowTemplate template = AlfaWorkflowManager.ReadFromDatabase(Cntx.ModelSource, anInfo.Reference);
					
					if (template == null)
					{
						throw new AlfaSolutionException(SolTr.Translate("Specified workflow template does not found."));
					}
					
					AlfaWorkflowManager.ValidateTemplate(Cntx.ModelSource, template);
					AlfaWorkflowManager.CollectEMails = true;
					AlfaWorkflowManager.CollectValidatedTemplates = true;
					AlfaWorkflowManager.StartAutomaticalWorkflows(Cntx.ModelSource, template, null, startedInstances, true, null);
					AlfaWorkflowManager.SendCollectedEMais(Cntx.ModelSource);
					AlfaWorkflowManager.CollectValidatedTemplates = false;

					anInfo.Message = String.Format(SolTr.Translate("{0} new workflows have been created."), startedInstances.Count);
					anInfo.NextOperation = ButtonOperation.Refresh;

                    break;
        		case "CheckDuration":
                    // Unlike most cases, this works on every selected row. Step rows are mapped to
                    // their parent workflow, and error messages are gathered one per line, with a
                    // generic note when there are none.
                    AlfaRefArray selectedRows = ((PageableDataSetBasedPO)anObject).DataSet.Selection;
                    AlfaWorkflowManager.CollectEMails = true;
                    AlfaWorkflowManager.CollectValidatedTemplates = true;
                    string message = "";
                    for (int i = 0; i < selectedRows.Count; i++)
                    {
                        AlfaReference wfRef = AlfaReference.Empty;

                        if (Cntx.IsA(selectedRows[i], "WorkflowStep"))
                        {
                            wfRef = Cntx.GetRefValue(selectedRows[i], "Workflow");
                        }
                        else
                        {
                            wfRef = selectedRows[i];
                        }

                        AlfaWorkflow wf = AlfaWorkflow.ReadWorkflow(Cntx, wfRef);
                        
                        ErrorState res = AlfaWorkflowManager.CheckPerformanceDuration(Cntx.ModelSource, wf);

                        if (res.IsError)
                        {
                            message += res.Message + "\r\n";
                        }
                    }

                    AlfaWorkflowManager.SendCollectedEMais(Cntx.ModelSource);
                    AlfaWorkflowManager.CollectValidatedTemplates = false;

                    if (message != "")
                    {
                        anInfo.Message = message;
                    }
                    else
                    {
                        anInfo.Message = SolTr.Translate("The workflow step's deadline has been reviewed. If necessary, reminder emails will be generated to notify the responsible users that the deadline is approaching.");
                    }
						
					anInfo.NextOperation = ButtonOperation.Refresh;
                    
                    break;
        		case "AutoStepClosure":
                    // The action reference is a step row; its parent workflow is read so the step
                    // can be exited automatically.
                    AlfaReference currentWfRef = Cntx.GetRefValue(anInfo.Reference, "Workflow");
                    AlfaWorkflow activeWF = AlfaWorkflow.ReadWorkflow(Cntx, currentWfRef);
                    AlfaWorkflowManager.CollectEMails = true;
                    AlfaWorkflowManager.CollectValidatedTemplates = true;
                    ErrorState autoErr = AlfaWorkflowManager.AutoExitStep(Cntx.ModelSource, activeWF);
                    AlfaWorkflowManager.SendCollectedEMais(Cntx.ModelSource);
                    AlfaWorkflowManager.CollectValidatedTemplates = false;
                    anInfo.Message = autoErr.Message;
					anInfo.NextOperation = ButtonOperation.Refresh;
                    break;
        		case "ReleaseLock":
                    string cl = Cntx.GetClassName(anInfo.Reference);
                    // Workflows are recognised with IsA and steps by their exact class name; any
                    // other reference leaves the message unset but still refreshes the view.
                    if (Cntx.IsA(anInfo.Reference, "Workflow"))
                    {
                        // Release the workflow lock
                        AlfaWorkflow.UnlockWorkflow(Cntx.ModelSource, anInfo.Reference);
                        anInfo.Message = SolTr.Translate("The workflow lock has been released.");
                    }
                    else if (cl == "WorkflowStep")
                    {
                        // Release the step lock
                        AlfaWorkflow.UnlockStep(Cntx.ModelSource, anInfo.Reference);
                        anInfo.Message = SolTr.Translate("The workflow activity lock has been released.");
                    }

					anInfo.NextOperation = ButtonOperation.Refresh;
                    break;
        		// These three cases differ only in the rescan mode passed on.
        		case "ResetDelegation":
                    RescanResponsibility(anInfo, WorkflowRescanModes.ResetDelegation);
                    break;
        		case "ReapplyStepDelegation":
                    RescanResponsibility(anInfo, WorkflowRescanModes.ReapplyStepDelegation);
                    break;
        		case "SkipDelegatedSteps":
                    RescanResponsibility(anInfo, WorkflowRescanModes.SkipDelegatedSteps);
                    break;
        		case "WithdrawWorkflows":
                    // Only workflows that ReadWorkflow returns are withdrawn and counted, so the
                    // message may report fewer than were selected.
                    AlfaRefArray selectedWorkflows = ((PageableDataSetBasedPO)anObject).DataSet.GetSelection();
                    int successCount = 0;
                    for (int i = 0; i < selectedWorkflows.Count; i++)
                    {
                        AlfaWorkflow wf = AlfaWorkflow.ReadWorkflow(Cntx, selectedWorkflows[i]);

						if (wf != null) {
							wf.WithdrawWorkflow();
							successCount++;
						}
                    }

					anInfo.Message = String.Format(SolTr.Translate("{0} workflow(s) have been withdrawn."), successCount);
					anInfo.NextOperation = ButtonOperation.Refresh;
        			break;
				}
			}
			catch (Exception ex)
			{
				// Any failure, including the rewrapped activation error, is shown through the
				// error state instead of being passed on.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}


        private void RescanResponsibility(AlfaActionInfo anInfo, WorkflowRescanModes aMode)
        {
            EMailInfoArray emails = new EMailInfoArray(1000);
            int refreshed = 0;
            AlfaWorkflowManager.CollectEMails = true;
            AlfaWorkflowManager.CollectValidatedTemplates = true;
            // Rescans the responsibility of the current steps of the workflow in anInfo.Reference,
            // with mail collection on during the rescan and the collected mails sent afterwards.
            ErrorState rescanRes = AlfaWorkflowManager.RescanCurrentStepsResponsibility(Cntx.ModelSource, anInfo.Reference, ref refreshed, aMode);
            AlfaWorkflowManager.SendCollectedEMais(Cntx.ModelSource);
            AlfaWorkflowManager.CollectValidatedTemplates = false;

            // A message from the rescan takes priority; otherwise a generic success text is shown.
            if (!String.IsNullOrEmpty(rescanRes.Message))
            {
                anInfo.Message = rescanRes.Message;
            }
            else
            {
                anInfo.Message = String.Format(SolTr.Translate("The responsible users have been updated for the current workflow steps of the selected workflow."));
            }

            anInfo.NextOperation = ButtonOperation.Refresh;
        }
    }
}
