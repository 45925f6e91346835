/*
 * Drives a questionnaire editor view: it fills the policy, question-set and excluded-question
 * pickers, builds the grid of included questions, and checks and saves the instance when the view
 * closes. OnEnterView runs first and records state the other handlers rely on: the entry status,
 * sorted snapshots of the stored QuestionSets and ExcludedQuestions, the editable flag, and any
 * saved substitution mappings. LoadDataSetQuestions reads the live picker controls through
 * GetSelectedQuestions and marks questions that are new against the previous version, so the user
 * can pick the old question each one replaces. Each chosen old question's display name is mapped
 * back to its reference in a shared dictionary. OnExitView uses that dictionary and the last grid
 * to write QuestIndSubstitutedQuestions rows, and on the change to approved status it registers a
 * "CreateQuestionnaire" event.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Events;
using PrideRen;
using ITPlanSolution;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
	/// <summary>
	/// One handler instance holds state across one editing session, so OnEnterView must run before
	/// the data callbacks and OnExitView for the snapshots and flags below to mean anything.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class QUESY_EditorHandler: ArtifactEditorHandler
	{
		private const string NONE = "";
		/// <summary>
		/// Written into the Sep column between the question set name and the question name in
		/// GetSelectedQuestions.
		/// </summary>
		private const string sep = " - ";
		/// <summary>
		/// Sorted snapshot taken in OnEnterView; OnExitView compares its string form with the
		/// sorted current list to decide whether the name and target date must be checked.
		/// </summary>
		private AlfaCore.AlfaRefArray oldQuestionSets = new AlfaCore.AlfaRefArray();
		/// <summary>
		/// Sorted snapshot of the stored excluded questions, compared the same way as
		/// oldQuestionSets in OnExitView.
		/// </summary>
		private AlfaCore.AlfaRefArray oldExcludedQuestions = new AlfaCore.AlfaRefArray();
		/// <summary>
		/// Status read on view entry; OnExitView uses it both for the transition check and to
		/// detect the change into approved status.
		/// </summary>
		private string iniStatus = "";
		/// <summary>
		/// Last substitution grid, seeded by OnEnterView from saved mappings and replaced by each
		/// completed LoadDataSetQuestions; OnExitView saves mappings only from this grid and skips
		/// saving while it is null.
		/// </summary>
		private AlfaCore.AlfaDataSet prevSubstitutedQuestions = null;
		/// <summary>
		/// Maps an old question's display name to its reference; on a duplicate name the first
		/// reference stays. OnExitView turns the chosen cell text back into a reference through
		/// this map, so a name missing from it produces no mapping.
		/// </summary>
		private Dictionary<string, AlfaReference> substitutedQuestionsRefs = new Dictionary<string, AlfaReference>();

		/// <summary>
		/// Cleared when the status is not the default one or there is no previous version; when
		/// false, substitution cells are read-only and OnEnterView skips loading saved mappings.
		/// </summary>
		private bool bEditable = true;

		public QUESY_EditorHandler()
		{
		}

		/// <summary>
		/// Runs for every control's data request but acts only on the "Policy" control; other
		/// controls return at once.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetPolicy(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				if (aCtrl.PropertyName != "Policy")
				{
					return;
				} // end if
				
				// Currently stored policy references of the edited instance; they may be null or
				// empty, which leaves the list with nothing preselected.
				AlfaRefArray FValues = Cntx.GetRefArrayValue(aView.BaseReference, "Policy");
				AlfaSql sql = new AlfaSql("QuestionPolicy", "Name", "Name");
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				
				// Marks the stored policies as selected in one call, so the picker opens showing
				// the current choice.
				if (FValues != null && FValues.Count > 0)
				{
					ds.Select(FValues, true);
				}
				
				aCtrl.DataSet = ds;
			}
#pragma warning disable CS0618
			catch (Exception excp) { ((AlfaPresentationObject)((AlfaView)aView).GetFirstDataSetPresentationObject()).ErrorState.Set(excp); }
#pragma warning restore CS0618
		} // end of OnGetPolicy

		
		/// <summary>
		/// Fills the question-set picker with all QuestionSet rows and preselects the sets stored
		/// on the instance.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetQuestionSets(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaStrArray FValuesList = new AlfaStrArray();
				
				AlfaSql SQL = new AlfaSql("QuestionSet", "Name", "Name");
				AlfaDataSet DS;
				
				// This way is ok. Only load data
				
				DS = Cntx.GetDataSet(SQL);
				
				// Select previous values if any
				
				AlfaRefArray FValues = Cntx.GetRefArrayValue(aView.BaseReference, "QuestionSets");
				// Stored values are selected one by one; with none stored, nothing is selected.
				if (FValues != null && FValues.Count > 0)
				{
					for (int i = 0; i < FValues.Count; i++)
					{
						DS.Select(FValues[i], true);
					} // end for each
				} // end if
				
				aCtrl.DataSet = DS;
				
			} catch (Exception excp) {
				aView.ErrorState.Set(excp);
			}
		} // end of OnGetQuestionSets
		
		
		// OnGetExcludedQuestions
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetExcludedQuestions(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Lists only questions whose set is among the instance's stored QuestionSets, so the
			// user excludes questions only from chosen sets.
			try
			{
                AlfaStrArray FValuesList = new AlfaStrArray();

                // QuestionSet is loaded only for the filter below and is dropped before the list
                // is shown.
                AlfaSql SQL = new AlfaSql("Question", "Name,QuestionSet", "Name");
                AlfaDataSet DS;

                // This way is ok. Only load data

                DS = Cntx.GetDataSet(SQL);
                
                // Substract by selected QuestionSets
                
                AlfaRefArray QuestionSets = Cntx.GetRefArrayValue(aView.BaseReference, "QuestionSets");
                
                // Walks backwards so removing a row never shifts a row that is still to be
                // checked.
                for (int i = DS.Count - 1; i >= 0; i--)
                {
                    // The filter uses the stored QuestionSets, so sets picked but not yet saved do
                    // not widen this list.
                    if ( !QuestionSets.Contains(DS.GetReference(i, "QuestionSet")))
                    {
                        DS.RemoveRow(DS[i].Reference);
                    } // end if
                } 

                // Select previous values if any

                AlfaRefArray FValues = Cntx.GetRefArrayValue(aView.BaseReference, "ExcludedQuestions");
                // Preselects the stored excluded questions; rows already removed by the set filter
                // cannot be selected.
                if (FValues != null && FValues.Count > 0)
                {
                    for (int i = 0; i < FValues.Count; i++)
                    {
                        DS.Select(FValues[i], true);
                    } // end for each
                } // end if
                
                // Removed after filtering and selection, so the user sees only names, sorted
                // alphabetically.
                DS.RemoveColumn("QuestionSet");
                DS.SortByColumn("Name");

                aCtrl.DataSet = DS;

			}
			catch (Exception excp)
			{
				aView.ErrorState.Set(excp);
			}
		} // end of OnGetExcludedQuestions
		
		// Get the old exclued questions that are assigned in "aQuestionSetRef" and store into new dataset
		private AlfaCore.AlfaDataSet GetRange(AlfaReference aQuestionSetRef, AlfaRefArray removed)
		{
			// Result dataset has one Name column; each row's Reference is the old question, so the
			// dropdown value can be traced back.
			AlfaDataSet collection = new AlfaDataSet("Name");
			
			// Keeps only the removed questions that belong to aQuestionSetRef, compared by string
			// form; for removed = Q1 (set A), Q2 (set B) and set A, only Q1's name is returned.
			if (removed.Count > 0)
			{
				for (int i = 0; i < removed.Count; i++)
				{
					if ( Cntx.GetRefValue(removed[i], "QuestionSet").ToString() != aQuestionSetRef.ToString())
						continue;
					
					AlfaSql SQL = new AlfaSql("Question", "Name,QuestionSet");
            		// The filter joins both tests with AND: the row must be this exact question
            		// and still belong to the given set.
            		SQL.Where = " (AND RefStr = '" + removed[i].ToString() + "' QuestionSet ='" +  aQuestionSetRef.ToString() + "')";
            		
					AlfaDataSet dsQ = Cntx.ModelSource.GetDataSet(SQL);
					
					// Questions that no longer exist in the model are skipped and never become
					// choices.
					if (dsQ.Count > 0)
					{
						collection.AddEmptyRow();
						
						// Find Translated Name
                    	string name = "";
                    	name = dsQ.GetString(0, "Name");
                    	collection.PutValue(collection.Count - 1, "Name", name);
                    	// Side effect: records name to old reference so OnExitView can resolve the
                    	// chosen text; a second question with the same name keeps the first
                    	// reference.
                    	if(!substitutedQuestionsRefs.ContainsKey(name))
                    	{
                    		substitutedQuestionsRefs.Add(name,  removed[i]);
                    	}
                    	// Row reference is the old question itself, not the new one.
                    	collection[collection.Count - 1].Reference = removed[i];
					} // end if
				} // end for(int i = 0; i < removed.Count; i++...)
			} // end if ( removed.Count > 0)
			
			// Return Collection
			return collection;
		}
		
		/// <summary>
		/// Builds the grid of included questions. A question that was not in the previous version's
		/// indicators is a new question; it gets category "substituted" and a cell for picking the
		/// old question it replaces. The candidates are previous-version questions that are no
		/// longer included, in the same question set. Any failure is passed on to the caller, and
		/// no partial grid is kept.
		/// </summary>
		public AlfaCore.AlfaDataSet LoadDataSetQuestions(IAlfaView aView)
		{
			// Created before the try so it can be stored and returned once all rows are built.
			AlfaCore.AlfaDataSet ds = new AlfaCore.AlfaDataSet("", "");
			
			try
			{
				// Clear lastRefs
				substitutedQuestionsRefs.Clear();
				
				AlfaInstance qSource = Cntx.ModelSource.GetActualInstance(aView.BaseReference);
                AlfaReference refPreviousVersion = Cntx.GetRefValue(qSource, "PreviousVersion");
                // Loaded here but not read later in this method.
                AlfaInstance objPreviousVersion = Cntx.ModelSource.GetActualInstance(refPreviousVersion);                

				// Get Indicator from previous version
                AlfaSql SQL = new AlfaSql("QuestionaryIndicator", "Question");
                // Indicator rows of the previous version give the questions that version
                // contained.
                SQL.Where = " Questionary = '" + refPreviousVersion.ToString() + "'  ";

                AlfaDataSet DSRelations = Cntx.ModelSource.GetDataSet(SQL);

                AlfaRefArray questIndicators = DSRelations.GetColumnRefArray("Question");
                // A question can appear in several indicators, so the list is deduplicated before
                // the membership tests below.
                questIndicators.RemoveDuplications();
                
                // OK, Preparate load
                
                AlfaDataSet dsSelected = GetSelectedQuestions(aView, false);
                // Selection comes from the live ExcludedQuestions control, so unsaved changes on
                // screen are reflected.
                AlfaRefArray selectedQuestions = dsSelected.GetRowsReferences();
                selectedQuestions.RemoveDuplications();

                // Candidates are previous-version questions no longer included. Example: previous
                // Q1, Q2, Q3 and included Q2, Q4 give candidates Q1 and Q3, and Q4 is the new
                // question that may substitute one of them.
                AlfaRefArray substitutedQuestions = new AlfaRefArray();
                for (int i = 0; i < questIndicators.Count;i++)
                {
                	if ( !selectedQuestions.Contains(questIndicators[i]) )
					{
						substitutedQuestions.Add(questIndicators[i]);
					}
                }
                substitutedQuestions.RemoveDuplications();

                // Same four columns as the grid OnEnterView builds, so either grid can serve as
                // prevSubstitutedQuestions.
                ds.AddColumn("QuestionSetName", AlfaValueType.String);
                ds.AddColumn("QuestionName", AlfaValueType.String);
                ds.AddColumn("SubstitutedQuestionName", AlfaValueType.String);                
                ds.AddColumn("Question", AlfaValueType.Reference);
                
                ds.Info = new AlfaDataSetInfo();
                ds.IsTree = false;
                
                // Only these columns get header info; the Question reference column gets none.
                ds.Info.CreateColInfo(SolTr.Translate("Question Set"), ds.GetColIndex("QuestionSetName"));
                ds.Info.CreateColInfo(SolTr.Translate("Question"), ds.GetColIndex("QuestionName"));

                // The substitution column header is added only when a previous version exists.
                if (!AlfaReference.IsNullOrEmpty(refPreviousVersion))
                {
                	ds.Info.CreateColInfo(SolTr.Translate("Substitutes Question"), ds.GetColIndex("SubstitutedQuestionName"));
                }
                
                // Add Rows - Filter by Destinated Classes
                for (int i = 0; i < dsSelected.Count; i++)
                {
                    AlfaReference r_q = dsSelected[i].Reference;
                    
                    string qname = dsSelected.GetString(i, "QuestionName");
                    AlfaReference r_qs = dsSelected.GetReference(i, "QuestionSet");
                    string qsname = dsSelected.GetString(i, "QuestionSetName");
                    
                    AlfaDataSetRow individual = ds.AddEmptyRow();
                    individual.Values[ds.GetColIndex("QuestionName")].Set(qname);
                    individual.Values[ds.GetColIndex("QuestionSetName")].Set(qsname);
                    individual.Values[ds.GetColIndex("Question")].Set(r_q);
                    individual.Reference = r_q;

                    // Rows that stay "general" are skipped when OnExitView saves mappings.
                    individual.Category = "general";
                    
                    // A row becomes "substituted" only when the question is new against the
                    // previous version, a previous version exists and at least one candidate
                    // exists.
                    if (!questIndicators.Contains(r_q) && !AlfaReference.IsNullOrEmpty(refPreviousVersion) && substitutedQuestions.Count > 0)
                    {
                    	individual.Category = "substituted";
                    	string sqname = "";
                    	
                    	// A grid from OnEnterView or from the last build supplies the current
                    	// choice; if the question has no row there, sqname stays empty and the
                    	// database is not queried.
                    	if(prevSubstitutedQuestions != null)
                    	{
                    		int idxSQ = prevSubstitutedQuestions.FindRowIndexByValue("Question", r_q);
                    		if(idxSQ > -1)
                    		{
                    			sqname = prevSubstitutedQuestions.GetString(idxSQ, "SubstitutedQuestionName");
                    		}
                    	}
                    	else
                    	{
	                    	AlfaReference r_assigned = null;
	                    	AlfaSql exists = new AlfaSql("QuestIndSubstitutedQuestions", "OldQuestion,NewQuestion");
			                // Without an earlier grid the saved mapping row for this questionary
			                // and new question is read; only the first match is used.
			                exists.Where = " ( AND Questionary = '" + aView.BaseReference.ToString() +"' NewQuestion = '" + r_q.ToString() + "') ";
			                
			                AlfaDataSet DS = Cntx.ModelSource.GetDataSet(exists);
			                if(DS.Count > 0)
			                {
			                	r_assigned = DS.GetReference(0, "OldQuestion");
			                }
	                    		
	                    	if(!AlfaReference.IsNullOrEmpty(r_assigned))
	                    	{
				                // Converts the stored old question reference to its name, which is
				                // what the cell shows.
				                SQL = new AlfaSql("Question", "Name,QuestionSet");
				                SQL.Where = " RefStr = '" + r_assigned.ToString() + "'";
		    
		    					AlfaDataSet dsAssigned = Cntx.ModelSource.GetDataSet(SQL);
		    
		                    	if(dsAssigned.Count > 0)
		                    	{
		                    		sqname = dsAssigned.GetString(0, "Name");
		                    	} // end if
		                    } // end if
                    	} // end else
                    	
                    	// old questions
 						AlfaDataSet range = GetRange(r_qs, substitutedQuestions);
 					
                    	// Candidates exist only when some removed question is in the same set as
                    	// this one; GetRange also fills the name-to-reference map.
                    	if (range.Count > 0)
                    	{
                    		// The blank entry is added after the candidates, so the list always
                    		// ends with an empty choice.
                    		AlfaDataSetRow record_range = range.AddEmptyRow();
							record_range.Values[0].Set(""); // void as selector null. Cannot exists assigned a question set 0 with name ''

                    		// With no earlier choice the cell is set to the blank entry row;
                    		// otherwise it shows the chosen old question's name.
                    		if(string.IsNullOrEmpty(sqname))
							{
		                    	individual.Values[ds.GetColIndex("SubstitutedQuestionName")].Set(record_range);		                    	
							}
                    		else
                    		{
                    			individual.Values[ds.GetColIndex("SubstitutedQuestionName")].Set(sqname);
                    		} // end else

                   			if(!this.bEditable  || range.Count == 0)
                   				record_range.IsEnabled = false;
							
							// Cell info may already exist on the row, so it is created only when
							// missing.
							AlfaDataSetCellInfo cell_q_substituted =  individual.GetCellInfo(ds.GetColIndex("SubstitutedQuestionName"));
							if(cell_q_substituted == null)
							{
								cell_q_substituted = (AlfaDataSetCellInfo)individual.CreateCellInfo(ds.GetColIndex("SubstitutedQuestionName"), false);
							} // end if

		                   	if(!this.bEditable || range.Count == 0)
                   				cell_q_substituted.ReadOnly = true;

							// The dropdown choices of the cell are this range: candidates in the
							// same set plus the blank entry.
							cell_q_substituted.Range = range;
                    	}
                    	else
                        {
							// No candidate shares this question's set, so the cell gets no range
							// and is made read-only.
							AlfaDataSetCellInfo cell_q_substituted =  individual.GetCellInfo(ds.GetColIndex("SubstitutedQuestionName"));
							if(cell_q_substituted == null)
							{
								// Created with the flag set to true, matching the ReadOnly set on
								// an existing cell info in the other branch.
								cell_q_substituted = (AlfaDataSetCellInfo)individual.CreateCellInfo(ds.GetColIndex("SubstitutedQuestionName"), true);
							} // end if
							else
							{
								cell_q_substituted.ReadOnly = true;
							} // end else
						} // end else
                    } // end if(!indicators.Contains(r_q) && !AlfaReference.IsNullOrEmpty(refPreviousVersion) && substitutedQuestions.Count > 0)
                } // end for
            }
            catch (Exception) 
            {
            	// Rethrown as is; the caller reports it, and prevSubstitutedQuestions keeps its
            	// earlier value.
            	throw;
            }
            
            // Saved only when the build completes, so OnExitView works on a whole
            // grid.
            this.prevSubstitutedQuestions = ds;
            
			return ds;
		} // end of LoadDataSetQuestions

		/// <summary>
		/// Computes the included questions from the on-screen pickers: all rows of the
		/// ExcludedQuestions control minus its selection. Example: rows Q1, Q2, Q3 with Q2 selected
		/// give Q1 and Q3.
		/// </summary>
		public AlfaCore.AlfaDataSet GetSelectedQuestions(IAlfaView aView, bool bRemoveTmpCols = true)
		{
			AlfaDataSet ds = new AlfaDataSet();
			
			// Get Questions
			IAlfaControl ctrl;
			
			// Without the excluded-questions control an empty dataset with no columns is returned.
			ctrl = aView.FindControlByProperty("ExcludedQuestions");
			if(ctrl == null) return ds; // end if
			
			// The control's rows already reflect the question-set filter of
			// OnGetExcludedQuestions.
			AlfaRefArray allQuestions = ctrl.DataSet.GetRowsReferences();
            AlfaRefArray excludeQuestions = ctrl.DataSet.Selection;
			
			AlfaRefArray includeQuestions = new AlfaRefArray();
			
			// Filter for only available
			
			for(int i=0; i<allQuestions.Count;i++)
			{
				if (!excludeQuestions.Contains(allQuestions[i]))
				{
					includeQuestions.Add(allQuestions[i]);
				}
			}
			
			AlfaSql SQL = new AlfaSql("Question", "QuestionSet,Name", "Name");
			ds = Cntx.GetDataSet(SQL);
            // Reloads every question and removes the ones not included, walking backwards so
            // removals do not skip rows.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                if (!includeQuestions.Contains(ds[i].Reference))
                {
                    ds.RemoveRow(ds[i].Reference);
                } // end if
            }			

			// Define QuestionSet
			
			ctrl = aView.FindControlByProperty("QuestionSets");

			// Display names are filled only when the question-set control exists; otherwise the
			// name columns are not added.
			if (ctrl != null)
			{
	            // Uses the live selection, not the stored value, so unsaved set choices count.
	            AlfaRefArray QuestionSets = ctrl.DataSet.Selection;
				ds.AddColumn("QuestionSetName", AlfaValueType.String, true);
				ds.AddColumn("Sep", AlfaValueType.String, true);
				ds.AddColumn("QuestionName", AlfaValueType.String, true);
				
				SQL = new AlfaSql("QuestionSet", "Name", "Name");
                AlfaDataSet qset = Cntx.GetDataSet(SQL);
	            // Keeps only selected sets, walking backwards for the same removal reason as
	            // above.
	            for (int i = qset.Count - 1; i >= 0; i--)
	            {
	                if (!QuestionSets.Contains(qset[i].Reference))
	                {
	                    qset.RemoveRow(qset[i].Reference);
	                } // end if
	            }	
				
				// Matches each question to its set by string form of the reference; questions
				// whose set is not selected keep empty name columns.
				for (int p = 0; p < ds.Count; p++)
				{
					for (int q = 0; q < qset.Count; q++)
					{
						if (qset[q].Reference.ToString() == ds.GetReference(p, "QuestionSet").ToString())
						{
							ds.PutValue(p, "QuestionSetName", qset.GetValue(q, "Name"));
							ds.PutValue(p, "Sep", sep);
							ds.PutValue(p, "QuestionName", ds.GetValue(p, "Name"));
							// Each question has one set, so the search stops at the first match.
							break;
						} // end if
					}
				}
			}

			// Callers that need the QuestionSet reference pass false to keep these columns.
			if (bRemoveTmpCols)
			{
				ds.RemoveColumn("QuestionSet");
				ds.RemoveColumn("Name");
			} // end if
			
			// Sorted by set name, so questions of one set stay together in the grid.
			ds.SortByColumn("QuestionSetName");
			
			return ds;
		}

        /// <summary>
        /// Supplies the included-questions grid; any failure from the build goes to the view's
        /// error state and no dataset is assigned.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetSelectedQuestions(AlfaPresentationDataSet anObject)
        {
			try
			{
				anObject.DataSet = LoadDataSetQuestions(anObject.View);
			}
			catch (Exception excp)
			{
				anObject.View.ErrorState.Set(excp);
			}
        }			
		
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				// Entry status is read before the base handler runs and is kept for OnExitView.
				iniStatus = Cntx.GetStrValue(aView.BaseReference, "Status", false);
                base.OnEnterView(aView);	
			
				// An instance with no Name skips the lock-down and the snapshots, which then stay
				// the empty arrays set at construction, so OnExitView sees any chosen set or
				// exclusion as a change.
				if (!string.IsNullOrEmpty(Cntx.GetStrValue(aView.BaseReference, "Name")) )
				{
					AlfaReleaseStatusDef ReleaseStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Questionary");
					
					string status = Cntx.GetStrValue(aView.BaseReference, "Status", false);
					
					// Both statuses pass through the same translation before comparing; any status
					// other than the default locks the view.
					if (ReleaseStatusDef != null && Tr.TranslateMM(status) != Tr.TranslateMM(ReleaseStatusDef.DefaultStatus) )
					{
						// Disables everything, then enables only status, description, target date
						// and propagate again, so these four stay editable after release.
						aView.EnableAllControls(false);
						
						AlfaControl ctrl = aView.FindControlByProperty("Status");
						
						if (ctrl != null)
							ctrl.Enabled = true;
						
						ctrl = aView.FindControlByProperty("Description");
						 
						if (ctrl != null)
							ctrl.Enabled = true;

						ctrl = aView.FindControlByProperty("TargetDate");
						
						if (ctrl != null)
							ctrl.Enabled = true;
						
						ctrl = aView.FindControlByProperty("Propagate");
						
						if (ctrl != null)
							ctrl.Enabled = true;

						bEditable = false;
					}
					
					// Sorted so OnExitView can compare by string form without depending on order.
					this.oldQuestionSets = Cntx.GetRefArrayValue(aView.BaseReference, "QuestionSets");
					this.oldQuestionSets.Sort();
					this.oldExcludedQuestions = Cntx.GetRefArrayValue(aView.BaseReference, "ExcludedQuestions");
					this.oldExcludedQuestions.Sort();
				} // end if 
				

				// Without a previous version there is nothing to substitute, so substitution
				// editing is switched off.
				if (Cntx.GetRefValue(aView.BaseReference, "PreviousVersion").IsEmpty)
				{
					bEditable = false;
				} 
				else if(this.bEditable)
				{
					// Only reached while editable; saved mappings for this questionary are loaded
					// into a grid shaped like the one LoadDataSetQuestions builds.
					substitutedQuestionsRefs.Clear();
					AlfaSql SQL = new AlfaSql("QuestIndSubstitutedQuestions", "OldQuestion,NewQuestion");
					SQL.Where = " Questionary = '" + aView.BaseReference.ToString() +"' ";
					AlfaDataSet ds = Cntx.ModelSource.GetDataSet(SQL);
					
					// With no saved mapping, prevSubstitutedQuestions is left as it was, and
					// LoadDataSetQuestions then reads mappings from the database.
					if(ds.Count > 0)
					{
						this.prevSubstitutedQuestions = new AlfaDataSet("");
				        this.prevSubstitutedQuestions.AddColumn("QuestionSetName", AlfaValueType.String);
				        this.prevSubstitutedQuestions.AddColumn("QuestionName", AlfaValueType.String);
				        this.prevSubstitutedQuestions.AddColumn("SubstitutedQuestionName", AlfaValueType.String);                
				        this.prevSubstitutedQuestions.AddColumn("Question", AlfaValueType.Reference);
				        
				        this.prevSubstitutedQuestions.Info = new AlfaDataSetInfo();
				        this.prevSubstitutedQuestions.IsTree = false;
				        
				        this.prevSubstitutedQuestions.Info.CreateColInfo(SolTr.Translate("Question Set"), prevSubstitutedQuestions.GetColIndex("QuestionSetName"));
				        this.prevSubstitutedQuestions.Info.CreateColInfo(SolTr.Translate("Question"), prevSubstitutedQuestions.GetColIndex("QuestionName"));
			            this.prevSubstitutedQuestions.Info.CreateColInfo(SolTr.Translate("Substitutes Question"), prevSubstitutedQuestions.GetColIndex("SubstitutedQuestionName"));
						
						for(int i = 0; i < ds.Count; i++)
						{
							// Each mapping row names the new question; its set and name are looked
							// up to fill the grid row.
							AlfaReference r_q = ds.GetReference(i, "NewQuestion");
							
							SQL = new AlfaSql("Question", "QuestionSet,Name");
			            	SQL.Where = " RefStr = '" + r_q.ToString() + "' ";
			            	
			            	AlfaDataSet dsS = Cntx.ModelSource.GetDataSet(SQL);
			            	
			            	AlfaReference r_qs = null;
			            	string qname = "";
			            	
			            	// A mapping whose new question or its set cannot be found adds no row.
			            	if (dsS.Count != 0)
	                    	{
	                    		r_qs = dsS.GetReference(0, "QuestionSet");
	                    		qname = dsS.GetString(0, "Name");
	                    		
	                    		SQL = new AlfaSql("QuestionSet", "Name");
					            SQL.Where = " RefStr = '" + r_qs.ToString() + "' ";
					            
					            dsS = Cntx.ModelSource.GetDataSet(SQL);
					            
					            if (dsS.Count != 0)
	                    		{
					            	string qsname = dsS.GetString(0, "Name");
				
					            	AlfaDataSet range = new AlfaDataSet("Name");
					            	string sqname = "";
					            	
					            	// The range here holds only the stored old question, not all
					            	// candidates; LoadDataSetQuestions takes only the name from
					            	// this grid and builds the full range itself.
					            	AlfaReference r_assigned = ds.GetReference(i, "OldQuestion");
			            
			                    	if(!AlfaReference.IsNullOrEmpty(r_assigned))
			                    	{
						                SQL = new AlfaSql("Question", "Name,QuestionSet");
						                SQL.Where = " RefStr = '" + r_assigned.ToString() + "'";

					    				AlfaDataSet dsAssigned = Cntx.ModelSource.GetDataSet(SQL);

						                range = dsAssigned;
						                
						                if(dsAssigned.Count > 0)
						                {
						                	sqname = dsAssigned.GetString(0, "Name");
						                	// Records the stored old question under its name, so
						                	// OnExitView can resolve it even when the cell is not
						                	// changed.
						                	if(!substitutedQuestionsRefs.ContainsKey(sqname))
						                	{
						                		substitutedQuestionsRefs.Add(sqname, r_assigned);
						                	}
						                } // end if
			                    	} // end if
			                    	
			                    	// range is filled only when OldQuestion is set. A mapping
			                    	// stored with an empty OldQuestion keeps an empty range with
			                    	// only the blank entry.
			                    	AlfaDataSetRow rec_range = range.AddEmptyRow();
									rec_range.Values[0].Set(""); // void as selector null. Cannot exists assigned a question set 0 with name ''
			                    	
			                    	AlfaDataSetRow individual = this.prevSubstitutedQuestions.AddEmptyRow();
			                    	individual.Values[prevSubstitutedQuestions.GetColIndex("QuestionName")].Set(qname);
				                    individual.Values[prevSubstitutedQuestions.GetColIndex("QuestionSetName")].Set(qsname);
				                    individual.Values[prevSubstitutedQuestions.GetColIndex("Question")].Set(r_q);
				                    individual.Reference = r_q;
				                    // Rows from saved mappings are all marked substituted, so
				                    // OnExitView treats each one as a mapping to keep or update.
				                    individual.Category = "substituted";
				                    
				                    if(!string.IsNullOrEmpty(sqname))
	                                {
	                                	individual.Values[prevSubstitutedQuestions.GetColIndex("SubstitutedQuestionName")].Set(sqname);
	                                }
	                                
	                                if(!this.bEditable)
	                   					rec_range.IsEnabled = false;
	                   				
	                   				AlfaDataSetCellInfo cell_q_substituted =  individual.GetCellInfo(prevSubstitutedQuestions.GetColIndex("SubstitutedQuestionName"));
									if(cell_q_substituted == null)
									{
										cell_q_substituted = (AlfaDataSetCellInfo)individual.CreateCellInfo(prevSubstitutedQuestions.GetColIndex("SubstitutedQuestionName"), false);
									} // end if
									
	                   				cell_q_substituted.Range = range;
			                    } // end if
	                    	} // end if
						}
					}				
				} // end else if
			}
			catch (Exception excp)
			{
				aView.ErrorState.Set(excp);
			}
		} // end of OnEnterView

		// OnExitView (SET DONE DOCUMENTATION SCHEME INSTANCE (DSI))
		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// Nothing is checked or saved when the view closes without accepting, or when an error
			// is already pending.
			if (!bRes)
				return;
			if (aView.ErrorState.IsError)
			{
				return;// end
			}// end if
			
			try
			{
				AlfaReleaseStatusDef ReleaseStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Questionary");
				
				// Check statuses transition.
				
				string status = Cntx.GetStrValue(aView.BaseReference, "Status", false);
				
				// A transition is checked only when the release status definition exists, an entry
				// status was recorded and the status changed.
				if (ReleaseStatusDef != null && !string.IsNullOrEmpty(this.iniStatus) && status != iniStatus)
				{
					// Allowed only if the entry status is among the statuses the new one may be
					// reached from; for example Draft to Approved fails unless Approved's list
					// contains Draft.
					if (!ReleaseStatusDef.GetFromStatuses(status).Contains(iniStatus))
					{
						throw new System.Exception(string.Format(SolTr.Translate("Status transition from {0} to {1} is not allowed."), Tr.TranslateMM(iniStatus), Tr.TranslateMM(status)));
					}
				}
				
				// Set Version if previous existst
				
				AlfaReference refPreviousVersion = Cntx.GetRefValue(aView.BaseReference, "PreviousVersion");

				// Writes this version's Version into the previous version's NextVersionValue; the
				// write happens before the checks below, which may still throw.
				if (!AlfaReference.IsNullOrEmpty(refPreviousVersion))
                {
                    string val_version = Cntx.GetStrValue(aView.BaseReference, "Version");
                    Cntx.PutValue(refPreviousVersion, "NextVersionValue", val_version);
                }
                
                // Check unique policy by class
                
                AlfaRefArray policies = Cntx.GetRefArrayValue(aView.BaseReference, "Policy");
				
                // At least one policy is required.
                if (policies == null || policies.Count == 0)
                {
                    throw new System.Exception(SolTr.Translate("Select a policy"));
                }
                
                // Groups the selected policies by class; any class with more than one gives a row.
                // Example: P1 and P2 both of class X give X with total 2, which fails.
                string policySql = " SELECT CLASS, COUNT(1) TOTAL FROM QUESTION_POLICY WHERE REFSTR IN " + policies.ToString_NativeSql() +  " GROUP BY CLASS HAVING COUNT(1) > 1";
				if(Cntx.ModelSource.GetDataSetSql(policySql).Count > 0)
				{
                    throw new System.Exception(SolTr.Translate("Only one policy per class is allowed"));
				}
				
				// Validation minimum data for questionary 
				
				AlfaRefArray list1 = Cntx.GetRefArrayValue(aView.BaseReference, "QuestionSets");
                AlfaRefArray list2 = Cntx.GetRefArrayValue(aView.BaseReference, "ExcludedQuestions");
                list1.Sort();
            	list2.Sort();
            	// HACK: Problemática de localización de botones al borrar la última pregunta de la lista
            	// En lugar de comprobar que la lista Original sea distinta a la del aView se hace comprobando con la lista precargada. Ya que en la otra manera si borra un elemento al dejarlo aparece mal los botones porque la lista anterior estará vacía.
				if (oldQuestionSets.ToString() != list1.ToString() || oldExcludedQuestions.ToString() != list2.ToString())
				{
					AlfaRefArray listQ = ((AlfaControl)aView.FindControl("dsQuestions")).DataSet.GetRowsReferences();

                    if (string.IsNullOrEmpty(Cntx.GetStrValue(aView.BaseReference, "Name")))
                    {
                        throw new System.Exception(SolTr.Translate("The name must be defined."));
                    } // end if
                    
                    DateTime d = Cntx.GetDateTimeValue(aView.BaseReference, "TargetDate");
                    
                    // Both extreme date values count as no date.
                    if (d == DateTime.MinValue || d == DateTime.MaxValue)
                    {
                        throw new System.Exception(SolTr.Translate("The target date cannot be empty."));
                    } // end if
				}
				
				// Save the new substituted questionaries
				if(this.prevSubstitutedQuestions != null && !Cntx.GetRefValue(aView.BaseReference, "PreviousVersion").IsEmpty)
				{
					AlfaSql SQL = new AlfaSql("QuestIndSubstitutedQuestions", "NewQuestion");
					SQL.Where = " Questionary = '" + aView.BaseReference.ToString() + "'";
					AlfaDataSet ds = Cntx.ModelSource.GetDataSet(SQL);
					// Stored new-question references, read before the deletions below; they decide
					// between creating and updating a mapping.
					AlfaRefArray assignedQuestions = ds.GetColumnRefArray("NewQuestion");
					AlfaRefArray lastQuestions = this.prevSubstitutedQuestions.GetColumnRefArray("Question");
					
					for(int i=0; i<ds.Count; i++)
					{
						AlfaReference r_assigned = ds.GetReference(i, "NewQuestion");
						
						// Stored mappings whose new question is no longer a grid row are deleted.
						if(!lastQuestions.Contains(r_assigned))
						{
							Cntx.ModelSource.DeleteInstance(ds[i].Reference);
						}
					} // end for
					
					// Old question to new question assignments made during this save, used to stop
					// one old question being used by two new ones.
					Dictionary<AlfaReference, AlfaReference> dicAssigned = new Dictionary<AlfaReference, AlfaReference>();
					
					for(int i = 0; i<this.prevSubstitutedQuestions.Count;i++)
					{
						AlfaDataSetRow curRow = this.prevSubstitutedQuestions.Rows[i];
						// General rows are questions the previous version already had; they carry
						// no mapping.
						if(curRow.Category == "general")
							continue;
						
						AlfaReference r_newQuestion = this.prevSubstitutedQuestions.GetReference(i, "Question");
						
						AlfaReference refObjOld = null;
						AlfaDataSetCellInfo ci = this.prevSubstitutedQuestions.Rows[i].GetCellInfo(this.prevSubstitutedQuestions.GetColIndex("SubstitutedQuestionName"));
						string oldName = "";
						
						// Without cell info the row has no chosen name, so refObjOld stays null
						// and any stored mapping is deleted below.
						if(ci != null)
						{
							oldName = this.prevSubstitutedQuestions.GetString(i, "SubstitutedQuestionName");
							// The chosen text is resolved through the name map; a name not in the
							// map leaves refObjOld null.
							if(!this.substitutedQuestionsRefs.TryGetValue(oldName, out refObjOld))
							{
								refObjOld = null;
							}
						}
						
						if(!AlfaReference.IsNullOrEmpty(refObjOld))
						{
							bool canSubstituteAsCritical = false;
							
							// Example: Q4 picks Q1, giving Q1 to Q4; when Q5 then also picks Q1,
							// the lookup finds Q4, not Q5, and the save fails.
							if(dicAssigned.ContainsKey(refObjOld))
							{
								AlfaReference qref;
								if(dicAssigned.TryGetValue(refObjOld, out qref))
								{
									qref = (qref == null) ? AlfaReference.Empty : qref;	
									
									if(qref.ToString() != r_newQuestion.ToString())
									{
										throw new Exception(string.Format(SolTr.Translate("'{0}' can only be assigned once. Please check substituted questions."),oldName));
									} // end if
									
									// Reached only when the same pair is seen again; it lets the
									// update branch overwrite the entry.
									canSubstituteAsCritical = true;
								}
							}
						
							// No stored mapping for this new question yet, so a new mapping
							// instance is created and recorded.
							if(!assignedQuestions.Contains(r_newQuestion))
							{
								AlfaClass cl = Cntx.ModelSource.FindClassByName("QuestIndSubstitutedQuestions");
                               	AlfaInstance prev_inst = Cntx.ModelSource.CreateInstance(cl);
					            prev_inst.PutValue("Questionary", aView.BaseReference);
					            prev_inst.PutValue("OldQuestion", refObjOld);
					            prev_inst.PutValue("NewQuestion", r_newQuestion);
					            prev_inst.PutValue("A_DATE", DateTime.Now); // Force refresh
					            
					            dicAssigned.Add(refObjOld, r_newQuestion);
					            
							} // end if
							else
							{
								// A mapping already exists for this new question; every such row
								// gets the chosen old question.
								SQL = new AlfaSql("QuestIndSubstitutedQuestions", "NewQuestion");
					            SQL.Where = "(AND Questionary = '" + aView.BaseReference.ToString() + "' NewQuestion = '" + r_newQuestion.ToString() + "' ) ";
								AlfaDataSet ds2 = Cntx.ModelSource.GetDataSet(SQL);
								
								for(int i2 = 0; i2 < ds2.Count; i2++)
								{
									AlfaInstance inst_assigned = Cntx.ModelSource.GetInstanceForUpdate(ds2[i2].Reference);
					            	inst_assigned.PutValue("OldQuestion", refObjOld);
					            	inst_assigned.PutValue("A_DATE", DateTime.Now); // Force refresh
					            	
					            	if(!dicAssigned.ContainsKey(refObjOld) || canSubstituteAsCritical)
					            	{
					            		dicAssigned[refObjOld] = r_newQuestion;
					            	} // end if
					            } // end for
							} // end else
                                
						}
						else if(assignedQuestions.Contains(r_newQuestion))
						{
							SQL = new AlfaSql("QuestIndSubstitutedQuestions", "NewQuestion");
					        SQL.Where = "(AND Questionary = '" + aView.BaseReference.ToString() + "' NewQuestion = '" + r_newQuestion.ToString() + "' ) ";
							AlfaDataSet ds2 = Cntx.ModelSource.GetDataSet(SQL);
							
							if(ds2.Count > 0)
							{
								Cntx.ModelSource.DeleteInstances(ds2.GetRowsReferences());
							} // end if
						} // end else
					}
				} // en if prevSubstitutedQuestions != null
				
				// Add editor scheme management ...
                if ( Cntx.ModelSource.FindClassByName("QuestionaryIndicator") != null)
                {
					// The event fires only on the change into the approved status, compared after
					// translation, and only when the indicator class exists in the model.
					if (ReleaseStatusDef != null &&  Tr.TranslateMM(status) == Tr.TranslateMM(ReleaseStatusDef.ApprovedStatus) && status != iniStatus) // Creation indicators
                    {
                        Dictionary<string, string> intArgs = new Dictionary<string, string>();
                        intArgs.Add("@InstanceRef", aView.BaseReference.ToString());
                        intArgs.Add("@UserName", Cntx.ModelSource.GetUserTrackingName());
                        
                        try
                        {
                            // The alias setting chooses between a template event with table usage
                            // and a direct registration by name.
                            if (Cntx.ModelSource.Alias.ExecuteJobAsEvent)
							{
								RegisterEventWithTableUsageFromEventTemplate(Cntx.ModelSource, aView.BaseReference, "CreateQuestionnaire", intArgs);
							}
							else
							{
								Cntx.ModelSource.EventManager.RegisterEvent("CreateQuestionnaire", aView.BaseReference, AlfaReference.Empty, AlfaReference.Empty, intArgs, "", DateTime.MinValue, 0, false);
							} // end else							
                        }
                        catch (Exception e) 
                        {
                        	// Logged, then rethrown with a prefix; the outer catch puts it in the
                        	// view's error state.
                        	LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                        	
                        	throw new System.Exception(SolTr.Translate("Cannot create questionnaire: ") + e.Message);
                        }

                    } // end status 
                } 
            } // end try
            catch (System.Exception excp)
            {
                // Every check and save failure above ends here as the view's error state.
                aView.ErrorState.Set(excp);
            }
		} // end of OnExitView
		
		#region Launch Event
        /// <summary>
        /// Registers an event from the named template after declaring the database tables it will
        /// read, including the tables of the instance's policy classes.
        /// </summary>
        private static void RegisterEventWithTableUsageFromEventTemplate(AlfaModelSource ms, AlfaReference baseReference, string evTemplName, Dictionary<string, string> intArgs)
        {
            try
            {
                // Does nothing unless the alias runs jobs as events; the only caller checks the
                // same flag.
                if (!ms.Alias.ExecuteJobAsEvent) return;

                if (string.IsNullOrEmpty(evTemplName))
                    throw new AlfaCore.AlfaException(string.Format(SolTr.Translate("The event template '{0}' does not exist."), evTemplName));
                else
                {
					// Templates are read from the database only when none are loaded yet.
					if(ms.EventManager.EventTemplates.Count == 0)
					{
                    	ms.EventManager.ReadFromDatabase();
					} // end if

                    var template = ms.EventManager.EventTemplates.Find(t => t.Name == evTemplName);

                    if (template == null)
                        throw new AlfaCore.AlfaException(string.Format(SolTr.Translate("The event template '{0}' does not exist."), evTemplName));

                    ADIF_Arguments args = new ADIF_Arguments();
                    ADIF_Scheme scheme = null;

                    // Only an ADIF import template yields a scheme; any other template type leaves
                    // scheme null and fails below.
                    if (template is AEMF_AdifImportEventTemplate)
                    {
						AEMF_AdifImportEventTemplate adifTemplate = template as AEMF_AdifImportEventTemplate;
						
                        scheme = ADIF_SchemeManager.ReadScheme(ms.Context, adifTemplate.Scheme);
                    }

                    if (scheme == null)
                        throw new AlfaCore.AlfaException(string.Format(SolTr.Translate("The ADIF scheme of the event template '{0}' is not valid."), evTemplName));

					AlfaStrArray readTables = new QuanoLix.AlfaStrArray();

					// For questionnaire creation, each selected policy's Class names a model class
					// whose table is added to the read tables; classes not found or without a
					// table name are skipped.
					if(evTemplName == "CreateQuestionnaire")
					{
						AlfaRefArray policies = ms.Context.GetRefArrayValue(baseReference, "Policy");
						
						if(policies != null)
						{
							for(int i=0; i < policies.Count; i++)
							{
								string className = ms.Context.GetStrValue(policies[i], "Class");
								
								if(!string.IsNullOrEmpty(className))
								{
									AlfaClass cl = ms.FindClassByName(className);
									
									if(cl != null && !string.IsNullOrEmpty(cl.DBTableName) && !readTables.Contains(cl.DBTableName))
									{
										readTables.Add(cl.DBTableName);
									} // end if
								}
								
							} // end for
						} // end if
					}
					
					// Lectura -----------------------
					readTables.RemoveDuplications();
					// Read tables are passed as one comma-joined string.
					args.ReadTables= readTables.ToCommaString();

					// The template's table usage gets the scheme's usage plus the read, write and
					// index tables from the arguments.
					template.TablesUsage.Add(scheme.TablesUsage);
					template.TablesUsage.Add(args.ReadTables, args.WriteTables, args.IndexTables);

					ms.EventManager.RegisterEvent(template, baseReference,
						AlfaReference.Empty, 
						AlfaReference.Empty,
						intArgs, "",  DateTime.MinValue, 0, default(EventTriggerTypes));
				} // end if
            }
            catch (Exception e)
            {
            	// Logged, then rethrown with the questionnaire prefix for the caller.
            	LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
				throw new Exception(SolTr.Translate("Cannot create questionnaire: ") + e.Message);
            }

        }
        #endregion Launch Event
    } // end of class QUESY_EditorHandler
} // end of Namespace ITPlanSolution
