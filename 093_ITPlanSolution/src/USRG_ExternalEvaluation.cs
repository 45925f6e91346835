/*
 * Builds a two-level tree of a user group's external evaluations. Each class named in the group's
 * UserGroupExternalEvalSettings records gets a category row, holding up to 300 evaluated objects
 * of that class with their last evaluation date and one column per distinct evaluation type. The
 * same class names drive child Add buttons under the New button, created once per handler
 * instance. Adding an object creates its ExternalEvaluation record linked to the group through
 * TmpUserGroup; editing relinks it, duplicating an evaluation creates an assignment, and
 * navigating opens the evaluated object read-only. Collapsed category captions are kept in a field
 * so OnGetData can restore them after a reload.
 */
namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class USRG_ExternalEvaluation: AlfaExecutable
	{
		/// <summary>
		/// Set once CreateAddButtons has added the class buttons, so repeated OnGetData calls do
		/// not add them again.
		/// </summary>
		private bool bInitalized = false;
		/// <summary>
		/// Captions from the Class column of the category rows the user collapsed; OnGetData reads
		/// them after rebuilding the tree.
		/// </summary>
		private AlfaStrArray collapsedRows = new AlfaStrArray();
		/// <summary>
		/// Distinct class names from the group's settings, replaced on each OnGetData that finds
		/// settings.
		/// </summary>
		private AlfaStrArray classNames = new AlfaStrArray();

		public USRG_ExternalEvaluation()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			// The data set is cleared first, so a group with no settings or a failing query leaves
			// the view empty.
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				AlfaReference baseRef = anObject.BaseReference;
				ExternalEvaluationManager evalManager = new(Cntx);
				AlfaSql uSql = new("UserGroupExternalEvalSettings", "ClassName,EvaluationType", "ClassName");
				uSql.Where = "UserGroup Contains '" + baseRef + "'";
				AlfaDataSet dsSettings = Cntx.GetDataSet(uSql);
				if (dsSettings.Count == 0)
				{
					return;
				}
				// A class appears once per configured evaluation type, hence the deduplication;
				// this list fixes the order of the category rows.
				classNames = dsSettings.GetColumnStrArray("ClassName", false);
				classNames.RemoveDuplications();
				CreateAddButtons(anObject, classNames);
				// Each distinct evaluation type gets a column Ev0, Ev1, and so on, indexed by its
				// position here; with three types, a summary row of the second type lands in Ev1.
				AlfaRefArray evaltypes = dsSettings.GetColumnRefArray("EvaluationType");
				evaltypes.RemoveDuplications();
				AlfaDataSet dsEvals = Cntx.CreateDataSet("", "");
				dsEvals.AddColumn("Class", AlfaValueType.String);
				dsEvals.AddColumn("Object", AlfaValueType.String);
				dsEvals.AddColumn("Date", AlfaValueType.String);
				for (int i = 0; i < evaltypes.Count; i++)
				{
					dsEvals.AddColumn("Ev" + i.ToString(), AlfaValueType.String);
				}
				// The same category row info is assigned to every class row.
				AlfaDataSetRowInfo catRowInfo = DSStyle.GetCategoryInfo(dsEvals);
				string searchStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString");
				// The context's SearchString, with wildcards added by the search manager, later
				// filters objects by their Name.
				searchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchStr);
				AlfaDataSetRow clableRow = null;
				for (int i = 0; i < classNames.Count; i++)
				{
					string className = classNames[i];
					AlfaClass cls = Cntx.ModelSource.FindClassByName(className);
					// Classes not found in the model get no category row.
					if (cls == null)
					{
						continue;
					}
					clableRow = dsEvals.AddEmptyRow();
					// The category row's index is kept so it can be expanded or collapsed after
					// its sub rows are added.
					int iCatRow = dsEvals.Count - 1;
					clableRow.RowInfo = catRowInfo;
					dsEvals.SetValue(dsEvals.Count - 1, "Class", CommonUtil.GetClassTrCaption(cls));
					int clsId = Cntx.GetClassId(className);
					// Only the evaluation types configured for this class are summarised for its
					// objects.
					AlfaRefArray clsEvalTypes = GetClassEvaluationTypes(className, dsSettings);
					// gather objects
					string firstProp = className + ".Name";
					// Name, plus Version when the class has that property, serves both as the
					// selected columns and as the Object text, joined with spaces.
					string props = firstProp;
					if (cls.GetProperty("Version") != null)
					{
						props += "," + className + ".Version";
					}
					string addProps = "ExternalEvaluation.LastEvaluationDate," + props;
					uSql = new AlfaSql("ExternalEvaluation", addProps, props);
					uSql.Join = "InnerJoin " + className + "  ON " + className + ".RefStr = ExternalEvaluation.Object";
					if (searchStr != "")
					{
						uSql.Where = firstProp + " like '" + AlfaSql.GetSqlString(searchStr) + "'";
					}
					// Wraps the TypeOf class filter and the optional name filter in one AND group.
					uSql.Where = "(AND ExternalEvaluation.Object TypeOf '" + clsId.ToString() + "' " + uSql.Where + ")";
					// At most 300 objects are listed per class.
					uSql.MaxRecCount = 300;
					AlfaDataSet dsObjects = Cntx.GetDataSet(uSql);
					for (int j = 0; j < dsObjects.Count; j++)
					{
						// Each row carries the reference of the ExternalEvaluation query row,
						// which OnBeforeEdit and OnBeforeNavigate later resolve.
						AlfaDataSetRow evalRow = clableRow.CreateSubRow();
						evalRow.Reference = dsObjects[j].Reference;
						evalRow[dsEvals.Columns.IndexOf("Object")].Set(dsObjects.GetCombinedString(j, props, " "));
						DateTime dt = dsObjects.GetDate(j, "ExternalEvaluation.LastEvaluationDate");
						// MinValue marks a missing date, so the cell stays empty.
						if (dt != DateTime.MinValue)
						{
							evalRow[dsEvals.Columns.IndexOf("Date")].Set(dt);
						}
						// Evaluations Data
						AlfaDataSet dsEvalSummary = evalManager.GetEvaluationsSumDataSet(dsObjects[j].Reference, clsEvalTypes);
						if (dsEvalSummary != null && dsEvalSummary.Count != 0)
						{
							for (int k = 0; k < dsEvalSummary.Count; k++)
							{
								EvaluationType evType = evalManager.GetEvaluationType(dsEvalSummary[k].Reference);
								// Types without indicators are skipped, which also keeps the
								// division below from dividing by zero.
								if (evType == null || evType.IndicatorTypes.Count == 0)
								{
									continue;
								}
								// Summary rows of types not in the group's distinct list have no
								// column and are dropped.
								int iEv = evaltypes.IndexOf(dsEvalSummary[k].Reference);
								if (iEv == -1)
								{
									continue;
								}
								double dVal = dsEvalSummary.GetReal(k, "Value");
								// The sum is averaged over the type's indicators: a sum of 9 over
								// 3 indicators gives 3. The MinValue marker is passed on
								// unchanged.
								if (dVal != double.MinValue)
								{
									dVal = dVal / (double)evType.IndicatorTypes.Count;
								}
								// When the type maps the value to a picture, the cell holds
								// "Icon:" plus the picture; otherwise it holds the value with two
								// decimals.
								string pic = evType.GetIndicatorPicture(dVal);
								string val = "";
								if (pic != "")
								{
									val = "Icon:" + pic;
								}
								else
								{
									val = dVal.ToString("N2");
								}
								evalRow[dsEvals.Columns.IndexOf("Ev" + iEv.ToString())].Set(val);
							}
						}
					}
					// Each category row is expanded, then collapsed again if its caption was
					// recorded, so the user's choice survives a reload.
					dsEvals.ExpandRow(iCatRow);
					if (collapsedRows.IndexOf(dsEvals.GetString(iCatRow, "Class")) != -1)
					{
						dsEvals.CollapseRow(iCatRow);
					}
				}

				dsEvals.IsTree = true;
				dsEvals.Info = new AlfaDataSetInfo();
				dsEvals.Info.ShowRowNumbers = false;
				dsEvals.Info.RowHeight = 36;
				dsEvals.Info.CreateColInfo(SolTr.Translate("Class"), dsEvals.Columns.IndexOf("Class"), 20);
				dsEvals.Info.CreateColInfo(SolTr.Translate("Object"), dsEvals.Columns.IndexOf("Object"), 20);
				dsEvals.Info.CreateColInfo(SolTr.Translate("Last Update"), dsEvals.Columns.IndexOf("Date"), 10);
				for (int i = 0; i < evaltypes.Count; i++)
				{
					string sCol = "Ev" + i.ToString();
					EvaluationType evType = evalManager.GetEvaluationType(evaltypes[i]);
					// Column headers use the evaluation type's name, or an empty caption when the
					// type cannot be found.
					AlfaDataSetColInfo colInfo = dsEvals.Info.CreateColInfo(evType != null ? evType.Name : "", dsEvals.Columns.IndexOf(sCol), 10);
					colInfo.SubType = AlfaDataSetColSubType.None;
				}
				((PageableDataSetBasedPO)anObject).DataSet = dsEvals;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				// Only one evaluation per object is allowed; an existing ExternalEvaluation for
				// the chosen object aborts with an error.
				AlfaSql sql = new AlfaSql("ExternalEvaluation", "");
				sql.Where = "Object Contains '" + anInfo.Reference + "'";
				AlfaDataSet dsEval = Cntx.GetDataSet(sql);
				if (dsEval.Count != 0)
				{
					throw new AlfaSolutionException(SolTr.Translate("The external evaluation for the selected object already exists."));
				}
				// The new evaluation is linked to the chosen object, named after its Name (plus
				// Version when the class has one), and tied to the group through TmpUserGroup.
				AlfaInstance newEval = Cntx.CreateInstance("ExternalEvaluation");
				Cntx.AddRelation(newEval.Reference, "Object", anInfo.Reference);
				string propNames = "Name";
				if (Cntx.ModelSource.FindClassById(anInfo.Reference.ClassId).GetProperty("Version") != null)
				{
					propNames += ",Version";
				}
				dsEval = Cntx.GetDataSet(anInfo.Reference, propNames, "");
				Cntx.PutValue(newEval, "Name", dsEval.GetCombinedString(0, propNames, " "));
				Cntx.AddRelation(newEval.Reference, "TmpUserGroup", anObject.BaseReference);
				// Replacing the action's reference hands the new evaluation, not the chosen
				// object, on to the rest of the add action.
				anInfo.Reference = newEval.Reference;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public void OnDuplicateInstance(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				string className = Cntx.GetClassName(aSrcRef);
				// Only duplicated evaluations get an assignment, which is passed the evaluated
				// object, the current person and that object's ResponsibleUser.
				if (className == "ExternalEvaluation")
				{
					AlfaReference alfaReference = Cntx.GetRefValue(aSrcRef, "Object");
					AlfaReference alfaReference2 = Cntx.GetRefValue(alfaReference, "ResponsibleUser");
					AlfaReference personRef = Cntx.RightsManager.PersonRef;
					AssignmentManager.CreateAssignment(Cntx, anInfo.Reference, "Quality Management Assignment", "Mandatory", DateTime.MinValue, alfaReference, personRef, alfaReference2);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				string className = Cntx.GetClassName(anInfo.Reference);
				if (className == "ExternalEvaluation")
				{
					// Ties the evaluation being edited to this user group through TmpUserGroup.
					Cntx.AddRelation(anInfo.Reference, "TmpUserGroup", anObject.BaseReference);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				string className = Cntx.GetClassName(anInfo.Reference);
				AlfaReference evloc = anInfo.Reference;
				// Evaluation rows are resolved to their evaluated object, so the navigation view
				// is chosen by that object's class.
				if (className == "ExternalEvaluation")
				{
					evloc = Cntx.GetRefValue(anInfo.Reference, "Object");
					className = Cntx.GetClassName(evloc);
				}
				(AlfaViewType viewType, string viewName) = Cntx.ModelSource.Solution.GetClassNavigationView(className);
				// A class without a navigation view raises an error instead of navigating.
				if (viewName.IsEmptyOrNull())
				{
					throw new AlfaSolutionException(SolTr.Translate("The object view has not been defined for the class") + " " + className);
				}
				// The target opens read-only in its class's navigation view.
				anInfo.Reference = evloc;
				anInfo.NextOperation = ButtonOperation.Show;
				anInfo.View = AlfaObjectDef.CreateViewLink(viewType, viewName);
				anInfo.ViewMode = AppViewMode.ReadOnly;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}


		[AlfaMethod("PresentationObjectHandler", "OnToggleDataSetRow")]
		public void OnToggleRow(AlfaPresentationDataSet anObject, int iRow)
		{
			try
			{
				// The category caption identifies the row in collapsedRows across reloads.
				string className = ((PageableDataSetBasedPO)anObject).DataSet.GetString(iRow, "Class");
				if (((PageableDataSetBasedPO)anObject).DataSet[iRow].IsExpanded)
				{
					collapsedRows.Add(className);
					((PageableDataSetBasedPO)anObject).DataSet.CollapseRow(iRow);
				}
				else
				{
					// A category row without sub rows is left unchanged and not recorded.
					if (((PageableDataSetBasedPO)anObject).DataSet[iRow].Rows == null)
					{
						return;
					}
					collapsedRows.Remove(className);
					((PageableDataSetBasedPO)anObject).DataSet.ExpandRow(iRow);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Collects the EvaluationType references of every settings row whose ClassName equals the
		/// given name.
		/// </summary>
		private AlfaRefArray GetClassEvaluationTypes(string aClassName, AlfaDataSet dsSettings)
		{
			AlfaRefArray ret = new AlfaRefArray();
			for (int i = 0; i < dsSettings.Count; i++)
			{
				if (dsSettings.GetString(i, "ClassName") == aClassName)
				{
					ret.Adjoin(dsSettings.GetReference(i, "EvaluationType"));
				}
			}
			return ret;
		}

		private void CreateAddButtons(AlfaPresentationObject anObject, AlfaStrArray aClassNames)
		{
			// Runs once per handler instance, but only after a call with at least one class name,
			// so an empty first call does not block later ones.
			if (bInitalized)
			{
				return;
			}
			if (aClassNames.Count == 0)
			{
				return;
			}
			bInitalized = true;
			// Class buttons become children of New; if New is missing, nothing is added, although
			// the flag is already set.
			AlfaButton btnNew = anObject.FindButtonByName("&New");
			if (btnNew == null)
			{
				return;
			}
			for (int i = 0; i < aClassNames.Count; i++)
			{
				// A class gets a button only when it is not excluded, derives from Artifact and
				// has settings with a non-empty selector.
				if (Cntx.ModelSource.Solution.IsClassExcluded(aClassNames[i]))
				{
					continue;
				}
				AlfaClass alfaClass = Cntx.ModelSource.FindClassByName(aClassNames[i]);
				if (alfaClass == null || !alfaClass.HasParent("Artifact"))
				{
					continue;
				}
				AlfaClassSettings clSettings = Cntx.ModelSource.Solution.GetClassSettings(aClassNames[i]);
				if (clSettings == null)
				{
					continue;
				}
				if (clSettings.Selector == "")
				{
					continue;
				}
				AlfaButton btnClass = btnNew.CreateChildButton();
				btnClass.ClassName = alfaClass.Name;
				btnClass.Name = "Add" + alfaClass.Name;
				string cap = SolTr.Translate("Add") + " " + CommonUtil.GetClassTrCaption(Cntx, alfaClass.Name) + "...";
				btnClass.Caption = cap;
				// Each button assigns an object picked through the class's selector to the base
				// instance, inside a transaction and without opening an editor.
				btnClass.Operation = ButtonOperation.Assign;
				btnClass.DisableInShowMode = true;
				btnClass.Transaction = true;
				btnClass.EditAfterCreate = false;
				btnClass.ApplyTo = "BaseInstance";
				btnClass.ObjectSelector = clSettings.Selector;
			}

			btnNew.SetId(btnNew.Id);
		}
	}
}
