/*
 * Lists, for every end class below Artifact that has configured external evaluation types, those
 * types as sub rows of a class row, and marks the ones the user group has already activated.
 * Activated rows point to the group's settings record and turn black; the others point to the
 * evaluation type and stay gray. The Activate action relies on this layout, reading each row's
 * color and its Tag, which holds the class name, to create settings records for the selected
 * inactive rows.
 */
namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class USRG_ExternalEvaluationSettings : AlfaExecutable
	{
		public USRG_ExternalEvaluationSettings()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				ClassConfigurationManager clManager = new ClassConfigurationManager(Cntx);
				AlfaSql uSql = new AlfaSql("UserGroupExternalEvalSettings", "ClassName,EvaluationType", "ClassName");
				uSql.Where = "UserGroup Contains '" + anObject.BaseReference + "'";
				AlfaDataSet dsEvalSettings = Cntx.GetDataSet(uSql);
				AlfaClass root = Cntx.ModelSource.FindClassByName("Artifact");
				AlfaClassArray allEndChildren = new AlfaClassArray();
				root.GetAllEndChildren(allEndChildren);

				AlfaDataSet dsEval = Cntx.CreateDataSet("", "");
				dsEval.AddColumn("Class", AlfaValueType.String);
				dsEval.AddColumn("EvaluationType", AlfaValueType.String);
				dsEval.AddColumn("Active", AlfaValueType.Boolean);
				for (int i = 0; i < allEndChildren.Count; i++)
				{
					string className = allEndChildren[i].Name;
					// Classes with no configured types, or whose types yield no rows, get no class
					// row.
					AlfaRefArray evalTypes = clManager.GetConfRefArray(className, "ExternalEvaluationTypes");
					if (evalTypes.Count == 0)
					{
						continue;
					}
					AlfaDataSet dsTypes = Cntx.GetDataSet(evalTypes, "Name", "Name");
					if (dsTypes.Count == 0)
					{
						continue;
					}
					AlfaDataSetRow evaluatedClRow = dsEval.AddEmptyRow();
					int iCatRow = dsEval.Count - 1;
					dsEval.SetValue(dsEval.Count - 1, "Class", CommonUtil.GetClassTrCaption(Cntx, className));
					for (int j = 0; j < dsTypes.Count; j++)
					{
						AlfaDataSetRow evalTypeRow = evaluatedClRow.CreateSubRow();
						evalTypeRow.Reference = dsTypes[j].Reference;
						evalTypeRow.Tag = className;
						// Every type row starts gray, with its evaluation type as reference and
						// its class name in Tag.
						evalTypeRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Gray);
						evalTypeRow[dsEval.Columns.IndexOf("EvaluationType")].Set(dsTypes.GetString(j, "Name"));
						// A settings record with the same class and type replaces the reference
						// with the record's own and marks the row active and black; the first
						// match wins.
						for (int k = 0; k < dsEvalSettings.Count; k++)
						{
							if (dsEvalSettings.GetString(k, "ClassName") == className && dsEvalSettings.GetReference(k, "EvaluationType").Equals(dsTypes[j].Reference))
							{
								evalTypeRow.Reference = dsEvalSettings[k].Reference;
								evalTypeRow[dsEval.Columns.IndexOf("Active")].Set(true);
								evalTypeRow.RowInfo.FgColor = System.Drawing.Color.Black;
								break;
							}
						}
					}
					dsEval.ExpandRow(iCatRow);
				}

				dsEval.IsTree = true;
				dsEval.Info = new AlfaDataSetInfo();
				dsEval.Info.ShowRowNumbers = false;
				dsEval.Info.CreateColInfo(SolTr.Translate("Class"), dsEval.Columns.IndexOf("Class"), 40);
				dsEval.Info.CreateColInfo(SolTr.Translate("Evaluation Type"), dsEval.Columns.IndexOf("EvaluationType"), 40);
				dsEval.Info.CreateColInfo(SolTr.Translate("Active"), dsEval.Columns.IndexOf("Active"), 20);
				((PageableDataSetBasedPO)anObject).DataSet = dsEval;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				// Creates one settings record per selected row that is not yet active, using the row's reference as type
				// and its Tag as class name.
				if (anInfo.Name == "Activate")
				{
					if (anObject.GetSelection().Count == 0)
					{
						return;
					}
					// A black foreground marks rows that are already active, and those are
					// skipped.
					for (int i = 0; i < ((PageableDataSetBasedPO)anObject).DataSet.Count; i++)
					{
						AlfaDataSetRow evalRow = ((PageableDataSetBasedPO)anObject).DataSet[i];
						if (evalRow.IsSelected && !(evalRow.RowInfo != null && evalRow.RowInfo.FgColor == System.Drawing.Color.Black))
						{
							AlfaInstance newEval = Cntx.CreateInstance("UserGroupExternalEvalSettings");
							Cntx.AddRelation(newEval.Reference, "UserGroup", anObject.BaseReference);
							Cntx.AddRelation(newEval.Reference, "EvaluationType", evalRow.Reference);
							// The Tag set in OnGetData supplies the class name, while the row's
							// reference is the evaluation type.
							string className = (string)evalRow.Tag;
							newEval.PutValue("ClassName", className);
						}
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
