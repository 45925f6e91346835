/*
 * Builds a grid of pending workflow steps that wait for sign-off by one person and, when the
 * context asks for it, by the people that person stands in for as proxy. OnGetData works in two
 * passes. The first pass runs a distinct query per user to find which artifact classes the pending
 * steps point to. The second pass runs one detailed query per class and user, joining the artifact
 * class to read its Name and ID, with a shared budget of 300 rows. The merged rows then get
 * remaining days, previous step caption, lock styling, allowed action names and comment flags.
 * OnBeforeNavigate sends a step's navigation to its artifact's view, and OnExecuteAction releases
 * step locks.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;
using System.Web;
using System.Text;
using System.Drawing;




namespace ITPlanSolution
{
		[AlfaClassAttribute("PresentationObjectHandler")]
		public class WF_UserWorkflowActivities : AlfaSolutionPresentationObject
		{

			/// <summary>
			/// When true, OnGetData narrows the result using the context's "Templates" references
			/// and "ObjectPattern" text; the subclasses set it in their constructors.
			/// </summary>
			protected bool bUseFilter;
			/// <summary>
			/// Set to true when the person is taken from a Person base reference instead of the
			/// current user.
			/// </summary>
			protected bool bHideControls;
			protected bool bAdminMode;
		
			/// <summary>
			/// Upper bound on the total rows collected across all detail queries; each query's
			/// MaxRecCount is what remains of this budget.
			/// </summary>
			private const int maxRecCount = 300;
		
			/// <summary>
			/// Person whose pending steps are listed; it is only assigned while empty, so the
			/// choice made on the first OnGetData is kept for later calls on the same handler.
			/// </summary>
			protected AlfaReference userRef = AlfaReference.Empty;
			protected AlfaRefArray users = new AlfaRefArray();
			


			protected AlfaReference currentActivity = AlfaReference.Empty;



			public WF_UserWorkflowActivities()
			{
			}

			[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
			public virtual void OnGetData( AlfaPresentationDataSet anObject )
			{
				try
				{
					// Drops unrelated new references before any data is read, so only workflow
					// templates and workflows remain in NewReferences.
					FilterNewReferences(anObject);

					if( userRef.IsEmpty )
					{
						// A presentation opened on a Person shows that person's steps; any other
						// base object falls back to the logged-in user.
						if (Cntx.IsA(anObject.BaseReference, ModelDefinitions.ClassName.Person))
						{
							userRef = anObject.BaseReference;
							bHideControls = true;
						}
						else
							userRef = Cntx.GetCurrentUser().Reference;
					}

					// Restricts every query to running workflows; the leading space matters
					// because this text is appended straight after the SignOffUsers term in the
					// Where strings.
					string filter = " Workflow.State LIKE '" + AlfaWorkflow.States.Running.ToString() + "'";

					AlfaStrArray templateNames = new AlfaStrArray();

					if( bUseFilter )
					{
						// Template names are only read in filter mode; otherwise templateNames
						// stays empty and is also what the proxy lookup receives.
						AlfaRefArray templateRefs = Cntx.GetRefArrayValue( anObject.ContextReference, "Templates" );
						AlfaSelectSql tempSql = new AlfaSelectSql( ModelDefinitions.ClassName.WorkflowTemplate, templateRefs, "Name" );
						AlfaDataSet tempDs = Cntx.GetDataSet( tempSql );
						
						templateNames = tempDs.GetColumnStrArray( tempDs.GetColIndex( "Name" ) );
					}

					// userRef is always the first entry, so the loops below query the person's own
					// steps before any proxied person's steps.
					AlfaRefArray allUsers = new AlfaRefArray();
					allUsers.Add(userRef);
                    AlfaPersonProxyArray proxies = null;
					bool bShowProxySteps = Cntx.GetBoolValue(anObject.ContextReference, "ShowProxySteps");
					if(bShowProxySteps)
					{
						 // Proxy persons are merged in and duplicates removed, so no person is
						 // queried twice even if they are also userRef.
						 proxies = Cntx.RightsManager.Proxies.Get(AlfaPersonProxy.Categories.General, templateNames, true);
						AlfaRefArray proxyPersons = proxies.GetAllPersons();

						(allUsers as System.Collections.ArrayList).AddRange(proxyPersons);

						allUsers.RemoveDuplications();
					}

					AlfaDataSet allDs = null;

					// First pass: for each user, collect the distinct (step BaseClass, workflow
					// Name) pairs of their pending steps.
					for( int i = 0; i < allUsers.Count; i++)
						
					{
                        AlfaStrArray viewedCategories = new AlfaStrArray();
						// For a proxied person, only workflows named in the sub-categories granted
						// to this proxy are visible; for userRef the list stays empty and no
						// category limit applies.
						if (!allUsers[i].Equals(userRef) & bShowProxySteps)
                        {
							//get only the visible workflow of the current user
                            viewedCategories = proxies.GetAllSubCategories(allUsers[i]);
                        }

                        string categoryPart = "";
						// Two categories "A" and "B" give "(OR  Workflow.Name = 'A' Workflow.Name
						// = 'B')"; with no categories the part is empty and adds nothing.
						if( viewedCategories.Count > 0 )
						{
							categoryPart = "(OR ";

							for( int j = 0; j < viewedCategories.Count; j++ )
								categoryPart += " Workflow.Name = '" + AlfaSql.GetSqlString(viewedCategories[j]) + "'";

							categoryPart += ")";
						}

						AlfaSql sql = new AlfaSql( ModelDefinitions.ClassName.WorkflowStep,
							ModelDefinitions.ClassName.WorkflowStep + ".BaseClass," +
							ModelDefinitions.ClassName.Workflow + ".Name",
							ModelDefinitions.ClassName.WorkflowStep + ".BaseClass");
						// Distinct keeps each class/workflow-name pair once per user.
						sql.Distinct = true;
						sql.Join = "InnerJoin " + ModelDefinitions.ClassName.Workflow + 
							" ON " + ModelDefinitions.ClassName.Workflow + ".RefStr = " + 
							ModelDefinitions.ClassName.WorkflowStep + ".Workflow";
						// The Where text uses prefix notation, where "(AND ...)" holds
						// space-separated terms: step is Pending, the user is in SignOnUsers, and
						// the user is not yet in SignOffUsers.
						sql.Where= "(AND " + ModelDefinitions.ClassName.WorkflowStep + ".State LIKE '" + AlfaWorkflowStep.States.Pending.ToString() + "' " + 
							ModelDefinitions.ClassName.WorkflowStep + ".SignOnUsers CONTAINS " +
							allUsers[i].ToSqlString() + " " + ModelDefinitions.ClassName.WorkflowStep + ".SignOffUsers NOT CONTAINS " +
							allUsers[i].ToSqlString() + filter + categoryPart + ")";
						 
						AlfaDataSet ds = Cntx.GetDataSet( sql );
						if( allDs == null )
							allDs = ds;
						else
							allDs.AddDataSet(ds, true);
					}

					// Pairs found for several users are merged; total is the number of distinct
					// pairs, not of steps, and is shown in parentheses in the caption.
					allDs.RemoveDuplications();

					int total = allDs.Count;

					AlfaStrArray baseClasses = new AlfaStrArray();

					string textPattern = "";
					string templatesPattern = "";

					if( bUseFilter )
					{
						// With template names chosen, the detail queries also require the workflow
						// name to be one of them.
						if( templateNames.Count > 0 )
						{
							templatesPattern = " " + ModelDefinitions.ClassName.Workflow + ".Name CONTAINSOR '" + AlfaSql.GetSqlString(templateNames.ToCommaString()) + "'";
						}

						for( int i = 0 ; i < allDs.Count; i++ )
						{
							string wfName = allDs.GetString(i, ModelDefinitions.ClassName.Workflow + ".Name");

							// Pairs whose workflow is not among the chosen templates add no base
							// class, so their artifact classes are never queried.
							if( templateNames.Count != 0 && !templateNames.Contains(wfName) )
								continue;

							string bClass = allDs.GetString(i, ModelDefinitions.ClassName.WorkflowStep + ".BaseClass");
							baseClasses.Add( bClass );
						}

						// The free-text pattern gets automatic wildcards and is escaped before
						// being placed inside quoted LIKE literals.
						textPattern = Cntx.GetStrValue(anObject.ContextReference, "ObjectPattern");
						textPattern = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(textPattern);
						textPattern = AlfaSql.GetSqlString(textPattern);
					}
					else
						baseClasses = allDs.GetColumnStrArray(ModelDefinitions.ClassName.WorkflowStep + ".BaseClass");
						

					//Foreach baseClass make a sql to get all the workfow steps that are instances of that class.
					AlfaStrArray procesedClasses = new AlfaStrArray();
					int recCount = 0;

					// allDs is reused from here on to collect the detail rows of the second pass.
					allDs = null;

					// Duplicates are removed and the names sorted, so classes are queried in
					// alphabetical order, and that order decides which classes still get rows once
					// the 300-row budget runs out.
					baseClasses.RemoveDuplications();
					//sort the base classes here:
					baseClasses.Sort();

                    for (int i = 0; i < baseClasses.Count; i++ )
					{
						string btype = "";

						// Several base-class strings can yield the same class name, so
						// procesedClasses keeps each class from being queried more than once;
						// btype is not used afterwards.
						string className = AlfaClass.ParseClassName(baseClasses[i], ref btype);

						if( !procesedClasses.Contains(className) )
						{
							procesedClasses.Add(className);

							// Class names the model does not know are skipped, because the join
							// below needs the class as a table.
							if( Cntx.ModelSource.Classes.Contains(className) )
							{
								bool hasName = false;
								bool hasID = false;

								// Name and ID are only selected and searched when the artifact
								// class has such properties.
								AlfaClass classInfo = Cntx.FindClassByName(className);
								if(classInfo != null)
								{
									AlfaStrArray classProps = classInfo.GetGlobalPropertiesNames();
									hasID = classProps.Contains("ID");
									hasName = classProps.Contains("Name");
								}

								string orPart = "";
								// An empty pattern or a bare wildcard means no text search;
								// otherwise the pattern is matched against the artifact's Name and
								// ID when present, plus step ID, workflow ID and step caption.
								if( textPattern != "" && textPattern != "*" && textPattern != "%" )
								{
									orPart = " (OR ";

									//search in atributes for the given object class : Name / ID
									if(hasName)
										orPart += " "+ className + ".Name LIKE '" + textPattern + "' ";
									if(hasID)
										orPart += " " + className + ".ID LIKE '" +textPattern + "' ";

									orPart += "         WorkflowStep.ID LIKE '" + textPattern + "' Workflow.ID LIKE '" + textPattern + "' WorkflowStep.Caption LIKE '" + textPattern + "') ";
								}

								// Second pass for this class: the same per-user sign-on rules and
								// proxy categories as in the first pass.
								for( int j = 0; j < allUsers.Count; j++)
								{
                                    AlfaStrArray viewedCategories = new AlfaStrArray();
									if(!allUsers[j].Equals(userRef) & bShowProxySteps)
									{
										viewedCategories = proxies.GetAllSubCategories(allUsers[j]);
									}

                                    string categoryPart = "";
									if( viewedCategories.Count > 0 )
									{
										categoryPart = "(OR ";

										for( int k = 0; k < viewedCategories.Count; k++ )
											categoryPart += " Workflow.Name = '" + AlfaSql.GetSqlString(viewedCategories[k]) + "'";

										categoryPart += ")";
									}

									// For a class "Doc" with both properties this becomes
									// ",Doc.Name,Doc.ID", appended to both column lists of the
									// query.
									string AnotherClassPart = "";
									if(hasName)
										AnotherClassPart = AnotherClassPart + "," + className +".Name";
									if(hasID)
										AnotherClassPart = AnotherClassPart + "," + className +".ID";

									AlfaSql sql = new AlfaSql( ModelDefinitions.ClassName.WorkflowStep,
                                        ModelDefinitions.ClassName.Workflow + ".RefStr," +
                                        ModelDefinitions.ClassName.Workflow + ".Locker," +
										ModelDefinitions.ClassName.Workflow + ".State," +
										ModelDefinitions.ClassName.Workflow + ".ID," +
										ModelDefinitions.ClassName.Workflow + ".Caption," +
										ModelDefinitions.ClassName.WorkflowStep + ".Caption," +
										ModelDefinitions.ClassName.WorkflowStep + ".Name," +
										ModelDefinitions.ClassName.WorkflowStep + ".Confirmable," +
										ModelDefinitions.ClassName.WorkflowStep + ".State," +
										ModelDefinitions.ClassName.WorkflowStep + ".ID," +
										ModelDefinitions.ClassName.Workflow + ".Template," +
										ModelDefinitions.ClassName.WorkflowStep + ".Start," +
										ModelDefinitions.ClassName.WorkflowStep + ".StartStep," +
										ModelDefinitions.ClassName.WorkflowStep + ".Locker," +
										ModelDefinitions.ClassName.WorkflowStep + ".Artifact," +
										ModelDefinitions.ClassName.WorkflowStep + ".PreviousStep," +
										ModelDefinitions.ClassName.WorkflowStep + ".DueDate," +
										ModelDefinitions.ClassName.WorkflowStep + ".Buttons," +
										ModelDefinitions.ClassName.Workflow + ".Initiator" + AnotherClassPart,
										ModelDefinitions.ClassName.WorkflowStep + ".Start," +
										ModelDefinitions.ClassName.WorkflowStep + ".Caption," +
										ModelDefinitions.ClassName.WorkflowStep + ".Confirmable," +
										ModelDefinitions.ClassName.Workflow + ".Caption" + AnotherClassPart);
									// Inner joins to the workflow and to the artifact class, so
									// only steps whose artifact is an instance of this class come
									// back.
									sql.Join = "InnerJoin " + ModelDefinitions.ClassName.Workflow + 
										" ON " + ModelDefinitions.ClassName.Workflow + ".RefStr = " + 
										ModelDefinitions.ClassName.WorkflowStep + ".Workflow InnerJoin " + className + 
										" ON " + ModelDefinitions.ClassName.WorkflowStep + ".Artifact = " + className + ".RefStr";
                                        
                                    // Same conditions as the first pass, plus the template and
                                    // text parts; each empty part contributes nothing.
                                    sql.Where = "(AND " + ModelDefinitions.ClassName.WorkflowStep + ".SignOnUsers CONTAINS " +
										allUsers[j].ToSqlString() + " " + ModelDefinitions.ClassName.WorkflowStep + ".SignOffUsers NOT CONTAINS " +
										allUsers[j].ToSqlString()  + filter +
										" " + ModelDefinitions.ClassName.WorkflowStep + ".State LIKE '" + AlfaWorkflowStep.States.Pending.ToString() + "'" +
										templatesPattern + orPart + categoryPart + ")";
                                                  

									// Example: if earlier queries returned 120 rows, this query
									// may return at most 180; at zero the user loop stops, and
									// every later class also stops at once.
									sql.MaxRecCount = maxRecCount - recCount;

									if( sql.MaxRecCount <= 0 )
										break;

									AlfaDataSet ds = Cntx.GetDataSet( sql );	

									// Missing Name and ID columns are added so every class's
									// dataset has the columns the column infos below refer to.
									if( !hasName )
										ds.AddColumn(className +".Name", AlfaValueType.String, true);
									if( !hasID )
										ds.AddColumn(className +".ID", AlfaValueType.String, true);

									// Name and ID are copied into the _tmp columns, and those
									// copies are the columns the grid shows.
									ds.AddColumn(className +".Name_tmp", AlfaValueType.String, true);     //for sortig and info
									ds.AddColumn(className +".ID_tmp", AlfaValueType.String, true);     //for sortig and info

									// These columns start empty and are filled per row after all
									// datasets are merged.
									ds.AddColumn("Remain", AlfaValueType.Integer, true);
									ds.AddColumn("PreviousStep", AlfaValueType.String, true);
                                    ds.AddColumn("LockedBy", AlfaValueType.String, true);
                                    ds.AddColumn("CurrentStepComment", AlfaValueType.Boolean, true);
									ds.AddColumn("PreviousStepComment", AlfaValueType.Boolean, true);


									for(int m = 0; m < ds.Count; m++)
									{
										ds.PutValue(m, className +".Name_tmp",ds.GetString(m,className +".Name"));
										ds.PutValue(m, className +".ID_tmp",ds.GetString(m,className +".ID"));
									}

									// Translated headers define which columns the grid shows and
									// in what order.
									ds.Info = new AlfaDataSetInfo();
									ds.Info.CreateColInfo(SolTr.Translate("Workflow"), ds.GetColIndex("Workflow.Caption"));
									ds.Info.CreateColInfo(SolTr.Translate("Workflow ID"), ds.GetColIndex("Workflow.ID"));
									ds.Info.CreateColInfo(SolTr.Translate("Object Name"), ds.GetColIndex(className +".Name_tmp"));
									ds.Info.CreateColInfo(SolTr.Translate("Object ID"), ds.GetColIndex(className +".ID_tmp"));
									ds.Info.CreateColInfo(SolTr.Translate("Current Workflow Step"), ds.GetColIndex("WorkflowStep.Caption"));
									ds.Info.CreateColInfo(SolTr.Translate("Workflow Step ID"), ds.GetColIndex("WorkflowStep.ID"));
									ds.Info.CreateColInfo(SolTr.Translate("Previous Step"), ds.GetColIndex("PreviousStep"));
									ds.Info.CreateColInfo(SolTr.Translate("Enter Date"), ds.GetColIndex("WorkflowStep.Start"));
									ds.Info.CreateColInfo(SolTr.Translate("Remaining Days"), ds.GetColIndex("Remain"));
									ds.Info.CreateColInfo(SolTr.Translate("Ready"), ds.GetColIndex("WorkflowStep.Confirmable"));
                                    ds.Info.CreateColInfo(SolTr.Translate("Locked By"), ds.GetColIndex("LockedBy"));
									ds.Info.CreateColInfo(SolTr.Translate("Current Workflow Step Comments"), ds.GetColIndex("CurrentStepComment"));
									ds.Info.CreateColInfo(SolTr.Translate("Previous Step Comments"), ds.GetColIndex("PreviousStepComment"));

									if( allDs == null )
										allDs = ds;
									else 
										allDs.AddDataSet(ds, true);

									// recCount counts the rows returned by the detail queries and
									// is the first number in the caption.
									recCount += ds.Count;
								}

							}
						}
					}

					// allDs stays null when no class produced a detail query, and the grid then
					// gets no dataset.
					if( allDs != null )
					{
						allDs.RemoveDuplications();

						// Step references and their previous-step references together let one
						// query find which of these steps have event messages.
						AlfaRefArray dsRefs = allDs.GetRowsReferences();

						dsRefs.AddRange( allDs.GetColumnRefArray(ModelDefinitions.ClassName.WorkflowStep + ".PreviousStep") );

						//retrieve all the comments for the current and previous steps
						AlfaSelectSql sql = new AlfaSelectSql(ModelDefinitions.ClassName.WorkflowStep, dsRefs, "WorkflowEventTable.Step");
						sql.Join =  "INNERJOIN WorkflowEventTable ON WorkflowEventTable.Step = WorkflowStep.RefStr";
						sql.Where = "WorkflowEventTable.Message IS NOT NULL";
						sql.Distinct = true;

						AlfaDataSet eventsDs = Cntx.GetDataSet(sql);

						for( int i = 0; i < allDs.Count; i++ )
						{
							// RowInfo must exist before the colors below are set on it.
							if( allDs[i].RowInfo == null )
								allDs[i].RowInfo = new AlfaDataSetRowInfo();


							AlfaReference workflowRef = new AlfaReference(allDs.GetString(i, ModelDefinitions.ClassName.Workflow + ".RefStr"));

							DateTime date1 = allDs.GetDate(i, ModelDefinitions.ClassName.WorkflowStep + ".Start");
							DateTime date2 = allDs.GetDate(i, ModelDefinitions.ClassName.WorkflowStep + ".DueDate");
							

							// A MinValue due date means no due date, and Remain stays empty. Only
							// date parts are compared: due two days from today gives 2, due
							// yesterday gives -1.
							if(date2 != DateTime.MinValue)
							{
								DateTime today = DateTime.Today;

								TimeSpan c = new TimeSpan();
                                c = date2.Date - today.Date;
								

								int days = c.Days;
                                allDs[i].Values[allDs.GetColIndex("Remain")].Set(days);

							}

							AlfaReference previousStepRef = allDs.GetReference(i, ModelDefinitions.ClassName.WorkflowStep + ".PreviousStep");

							// The previous step's caption is read and translated, so the grid
							// shows a name instead of a reference.
							if( !previousStepRef.IsEmpty )
							{
								string previousStepName = Cntx.GetInstanceImage(previousStepRef, "Caption", "");
								previousStepName = Tr.TranslateMM(previousStepName);
								allDs[i].Values[allDs.GetColIndex("PreviousStep")].Set(previousStepName);
							}

							AlfaReference lockedBy = allDs.GetReference(i, ModelDefinitions.ClassName.WorkflowStep + ".Locker");

							// Locked steps are shown in red with a strikeout font and the locker's
							// first name and name; a lock held by the logged-in user also starts
							// the row Category with "OwnDirtyLock".
							if( !lockedBy.IsEmpty )
							{
								allDs[i].RowInfo = DSStyle.RedInfo;
								
								var textAtt = Cntx.ModelSource.GuiScheme.AppFont;

								var fnt = allDs.GetFont(textAtt.Name, textAtt.Size, FontStyle.Strikeout);

                                allDs[i].RowInfo.Font = fnt;

                                string userName = Cntx.GetInstanceImage(lockedBy, "FirstName,Name", " ");

                                allDs[i].Values[allDs.GetColIndex("LockedBy")].Set(userName);


								if( Cntx.ModelSource.User.Reference.Equals(lockedBy) )
									allDs[i].Category = "OwnDirtyLock";
							}


							// Action names are only offered for unlocked steps or steps locked by
							// userRef.
							if(lockedBy.IsEmpty || lockedBy.Equals(userRef) )
							{
								// Buttons is stored as an integer and read as the template's flag
								// set.
								AlfaWorkflowStepTemplate.Buttons bts = (AlfaWorkflowStepTemplate.Buttons) allDs.GetInt(i, ModelDefinitions.ClassName.WorkflowStep + ".Buttons");

								AlfaStrArray bNames = new AlfaStrArray();

								if( bts.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_PERFORM) )
									bNames.Add("Perform");

								if( bts.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_CONFIRM) )
									bNames.Add("Confirm");

								if( bts.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_COMPLETE) )
									bNames.Add("Complete");

								// Refuse and Delegate are only possible on steps that are not the
								// start step; there a comma separates earlier Category text from
								// the names, e.g. "OwnDirtyLock,Perform,Refuse".
								if(!allDs.GetBool(i, ModelDefinitions.ClassName.WorkflowStep + ".StartStep") )
								{ 
									if( bts.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_REFUSE) )
										bNames.Add("Refuse");

									if( bts.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_DELEGATE) )
										bNames.Add("Delegate");
									
									if( bNames.Count > 0 && allDs[i].Category != "" )
										allDs[i].Category += ",";
								}

                                // Withdraw is offered whenever the logged-in user started the
                                // workflow.
                                if (allDs.GetReference(i, ModelDefinitions.ClassName.Workflow + ".Initiator").Equals(Cntx.ModelSource.User.Reference))
                                {
									bNames.Add("Withdraw");
                                }
                                
								
								// The comma list of action names in Category is appended to any
								// text already there.
								allDs[i].Category += bNames.ToCommaString();


								// Unlocked steps that are ready to confirm are shown white on dark
								// green, the same color as the legend entry.
								if(allDs.GetBool(i, ModelDefinitions.ClassName.WorkflowStep + ".Confirmable") && lockedBy.IsEmpty)
								{
									allDs[i].RowInfo.FgColor = ColorTranslator.FromHtml("#FFFFFF");
									allDs[i].RowInfo.BgColor = ColorTranslator.FromHtml("#004000");
								}
							}

							// A step counts as commented when eventsDs holds an event with a
							// message for it; the previous step is checked the same way.
							if (eventsDs.FindRowByValue("WorkflowEventTable.Step", allDs[i].Reference) != null)
							{
								allDs[i].Values[allDs.GetColIndex("CurrentStepComment")].Set(true);
							}
							if (!previousStepRef.IsEmpty && eventsDs.FindRowByValue("WorkflowEventTable.Step", previousStepRef) != null)
							{
								allDs[i].Values[allDs.GetColIndex("PreviousStepComment")].Set(true);
							}
						}

						allDs.TreeInfoType = DSTreeInfoType.RowId;
					}

					// Example: 45 detail rows from 12 distinct class/workflow pairs give "45(12)
					// workflow activities found.".
					anObject.CaptionBarString = recCount.ToString() + "(" + total.ToString() + ") " + SolTr.Translate("workflow activities found.");
					anObject.DataSet = allDs;

					AlfaPOLegendGroup group = anObject.CreateLegend(110).CreateGroup();
					anObject.Legend.VisibleSize = new Size(0, 40);

					group.CreateRectangle(SolTr.Translate("The workflow activities are completed and can be confirmed."), ColorTranslator.FromHtml("#004000")).RectangleSize = new Size(40, 18);
				}
				catch( Exception ex )
				{
					// Any failure is stored in the object's ErrorState instead of being rethrown.
					anObject.ErrorState.Set( ex, AppError.Error );
				}
			}




			/// <summary>
			/// Walks backward so RemoveAt does not shift entries that are still to be checked; only
			/// WorkflowTemplate and Workflow references are kept.
			/// </summary>
			private void FilterNewReferences(PrideRen.AlfaPresentationObject anObject)
			{
				for (int i = anObject.NewReferences.Count - 1; i >= 0; i--)
				{
					AlfaReference newRef = anObject.NewReferences[i];
					if (!Cntx.IsA(newRef, ModelDefinitions.ClassName.WorkflowTemplate) && !Cntx.IsA(newRef, "Workflow"))
						anObject.NewReferences.RemoveAt(i);
				}
			}

			[AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeNavigate")]
			public virtual void OnBeforeNavigate(  AlfaPresentationObject anObject, AlfaActionInfo anInfo )
			{
				try
				{
					// A "Test" action returns at once and leaves anInfo unchanged.
					if( anInfo.Name == "Test" )
						return;
					else if( anInfo.Name == "NavigateToArtifact" && Cntx.IsA(anInfo.Reference, ModelDefinitions.ClassName.WorkflowStep) ) 
					{
						// The step is read through its workflow; if it cannot be read or comes
						// back with a different reference, the locked message is raised as an
						// error.
						AlfaReference workflowRef = Cntx.GetRefValue(anInfo.Reference, ModelDefinitions.ClassName.Workflow );

						AlfaWorkflow workflow = AlfaWorkflow.ReadWorkflow(Cntx, workflowRef);

						AlfaWorkflowStep step = workflow.ReadStep(anInfo.Reference);

						if (step == null || !step.Reference.Equals(anInfo.Reference))
							throw new AlfaSolutionException(AlfaWorkflow.MSG_LOCKED);
					 
						// The artifact's class and stereotype choose the navigation view; without
						// a view name the navigation target stays unchanged.
						string className = Cntx.ModelSource.GetClassAndStereotypeName(step.Artifact);

						var viewInfo = Cntx.ModelSource.Solution.GetClassNavigationView(className);
						AlfaViewType viewType = viewInfo.Item1;
						string viewName = viewInfo.Item2;
						if (!string.IsNullOrEmpty(viewName))
                        {
							anInfo.NextOperation = ButtonOperation.Navigate;
							anInfo.Reference = step.Artifact;
							anInfo.View = AlfaObjectDef.CreateViewLink(viewType, viewName);
						}

						// The artifact is added to the allowed objects even when no view was
						// found.
						Cntx.RightsManager.AllowedObjects.Add(step.Artifact);
					}
				}
				catch( Exception ex )
				{
					anObject.ErrorState.Set( ex, AppError.Error );
				}
			}

			[AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
			public override void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
			{
				try
				{
					// Nothing happens without a selection; ReleaseLock unlocks the step named by
					// anInfo.Reference and asks for a refresh.
					if( anObject.GetSelection().Count == 0 )
						return;

					if( anInfo.Name == "ReleaseLock" )
					{
						AlfaWorkflow.UnlockStep( Cntx.ModelSource, anInfo.Reference );
						anInfo.Message = SolTr.Translate("The workflow lock has been released.");
						anInfo.NextOperation = ButtonOperation.Refresh;
					}
				}
				catch( Exception ex )
				{
					anObject.ErrorState.Set( ex, AppError.Error );
				}
			}

		}


		/// <summary>
		/// Variant without template or text filtering that also fills the "&amp;New" button's menu
		/// with the workflow templates the current user can start.
		/// </summary>
		[AlfaClassAttribute("PresentationObjectHandler")]
		public class WF_UserWorkflowActivitiesCommon : WF_UserWorkflowActivities
		{
			
			/// <summary>
			/// Templates the current user may start; it is read again on each OnGetData.
			/// </summary>
			protected AlfaWorkflowTemplateArray templates;

			public WF_UserWorkflowActivitiesCommon()
			{
				bUseFilter = false;
			}
			                  
			[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
			public override void OnGetData( AlfaPresentationDataSet anObject )
			{
				try
				{
					// The base class builds the grid first; the menu is rebuilt afterwards from a
					// cleared list.
					base.OnGetData( anObject );

					AlfaButton button = anObject.FindButtonByName("&New");

					if( button != null )
					{
						button.MenuItems.Clear();

						templates = AlfaWorkflowManager.GetUserWorkflowTemplates(Cntx.ModelSource, Cntx.GetCurrentUser(), MMUseCaseManager.UseCases.Unspecified);
						

						AlfaDataSet dsMnu = Cntx.CreateDataSet();

						dsMnu.AddColumn("Name", AlfaValueType.String, false); //don't translate
						dsMnu.AddColumn("Caption", AlfaValueType.String, true);	//translate


						for(int i = 0 ; i < templates.Count ; i ++ ) 
						{
							AlfaWorkflowTemplate wt = templates[i];

							// A template can add up to two rows, one for starting on an existing
							// object and one for a new object; the second argument of
							// AlfaWorkflowInfo tells them apart.
							if( wt.CanStartForExistingObject )
							{
								AlfaDataSetRow row = dsMnu.AddEmptyRow();
								AlfaWorkflowInfo workflowInfo = new AlfaWorkflowInfo(wt, false);
                                workflowInfo.System = true;
								row.Tag = workflowInfo;

								string caption = Tr.TranslateMM(wt.CaptionForExistingObject);
								
								row.Values[dsMnu.GetColIndex("Caption")].Set(caption);
								row.Values[dsMnu.GetColIndex("Name")].Set(wt.Name);
							}

							if( wt.CanStartForNewObject )
							{
								AlfaDataSetRow row = dsMnu.AddEmptyRow();
								AlfaWorkflowInfo workflowInfo = new AlfaWorkflowInfo(wt, true);
                                workflowInfo.System = true;
                                row.Tag = workflowInfo;

								string caption = Tr.TranslateMM(wt.CaptionForNewObject);
								
								row.Values[dsMnu.GetColIndex("Caption")].Set(caption);
								row.Values[dsMnu.GetColIndex("Name")].Set(wt.Name);
							}
						}		

						// Sorting by the translated caption sets the menu order.
						dsMnu.SortByColumn("Caption");

						for( int i = 0 ; i < dsMnu.Count ; i ++ ) 
						{
							AlfaButton part = new AlfaButton();

							// Both rows of one template get the same name "New_" plus the template
							// name; the Tag carries the workflow info that tells them apart.
							part.Name = "New_" + dsMnu.GetString( i, "Name" );   //don't translate 
							part.Operation = ButtonOperation.Create;
							part.Tag = dsMnu[i].Tag;
							part.Transaction = false;
							part.Caption = dsMnu.GetString( i, "Caption" );
							part.Type = AlfaButtonType.Action;
							part.ApplyTo = "BaseInstance";

							button.MenuItems.Add(part);
						}

						// The button is disabled when no template can be started.
						button.Enabled = button.MenuItems.Count > 0;
					}
				}
				catch( Exception ex )
				{
					anObject.ErrorState.Set( ex, AppError.Error );
				}
			}

		}

		/// <summary>
		/// Variant that turns on filtering by the context's chosen templates and object text
		/// pattern.
		/// </summary>
		[AlfaClassAttribute("PresentationObjectHandler")]
		public class WF_UserWorkflowActivitiesExt : WF_UserWorkflowActivities
		{
			public WF_UserWorkflowActivitiesExt()
			{
				bUseFilter = true;
			}
		}
	
}
