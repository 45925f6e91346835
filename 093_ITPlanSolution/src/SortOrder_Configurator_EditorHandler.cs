/*
 * Lets the user reorder instances and writes the resulting order back as sort numbers. OnEnterView
 * creates a Configurator that loads rows either for a class named in the view globals or for the
 * children of an AnswerSet, QuestionSet or QuestionSetCategory base instance. The presentation
 * callback shows its data set, the buttons move the selected row or reload the stored order, and a
 * confirmed exit saves. The button handlers call the configurator without try/catch, so they
 * depend on OnEnterView having created it.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using System.Collections.Generic;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
    public class SortOrder_Configurator_EditorHandler : AlfaExecutable
	{
		protected Configurator configurator;


		public SortOrder_Configurator_EditorHandler() { }

		#region Eventhandler

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				configurator = new Configurator(Cntx, aView.BaseReference);
				configurator.Init(aView.Globals);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Single selection matches the move methods, which act only on the first selected
				// index.
				anObject.RunTimeSettings.Clear();
				anObject.MultiSelect = false;
				anObject.DataSet = configurator.Dataset;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
				anObject.CaptionBarString = ex.Message;
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnMoveDown(IAlfaView aView, IAlfaControl aCtrl)
		{
			configurator.OnMoveDown();
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnMoveUp(IAlfaView aView, IAlfaControl aCtrl)
		{
			configurator.OnMoveUp();
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnResetToDefault(IAlfaView aView, IAlfaControl aCtrl)
		{
			configurator.OnResetToDefault();
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (bRes)
			{
				try
				{
					configurator.OnExitView();
				}
				catch (Exception ex)
				{
					aView.ErrorState.Set(ex, AppError.Error);
				}
			}
		}
		#endregion Eventhandler




		/// <summary>
		/// Holds the row data set shared by loading, moving and saving; row order in ds is the
		/// order that gets saved.
		/// </summary>
		public class Configurator
		{
			protected AlfaDataSet ds;
			protected IAlfaContext cntx;
			private AlfaClass aClass;
			private AlfaClass aSubClass;

			protected AlfaReference baseReference = AlfaReference.Empty;
			private string currentClassName = "";

			public Configurator(IAlfaContext aContext, AlfaReference aBaseReference)
			{
				cntx = aContext;
				baseReference = aBaseReference;
			}

			public AlfaDataSet Dataset
			{
				get { return ds; }
			}

			public void Init(AlfaGlobalVars globals)
			{
				// A missing global casts to null, which sends CreateConfiguratorData to the
				// base-reference mode.
				currentClassName = (string)globals["DefineSortOrder_CurrentClass"];
				CreateConfiguratorData();
			}
			protected void CreateConfiguratorData()
			{
				//Name of the subclass for the configuration
				aSubClass = null;
				if (!String.IsNullOrEmpty(currentClassName))
				{
					if (!String.IsNullOrEmpty(currentClassName))
					{
						// Class mode: every instance of the named class, sorted by SortNumberNum.
						// ParentRef is added empty so the rename step can read it, and the columns
						// get a class prefix to match the layout of the other mode.
						aSubClass = cntx.ModelSource.FindClassByName(currentClassName);
						AlfaSql query = new AlfaSql(aSubClass.Name, "Name,SortNumberNum", "SortNumberNum");
						query.AutoDSInfo = true;
						ds = cntx.GetDataSet(query);
						ds.AddColumn("ParentRef", AlfaValueType.Reference);
						ds.RenameColumn("Name", aSubClass.Name + ".Name");
						ds.RenameColumn("SortNumberNum", aSubClass.Name + ".SortNumberNum");
					}
				}
				else if (!AlfaReference.IsNullOrEmpty(baseReference))
				{
					// Base-reference mode accepts only these three classes; any other class, or a
					// class that is not found, returns without replacing ds.
					List<string> dynamicClassName = new List<string>();
					dynamicClassName.Add("AnswerSet");
					dynamicClassName.Add("QuestionSet");
					dynamicClassName.Add("QuestionSetCategory");

					aClass = cntx.ModelSource.FindClassById(baseReference.ClassId);
					if (aClass == null || !dynamicClassName.Contains(aClass.Name))
						return;

					string subClass = "";
					string filterProperty = "";
					// Each parent class maps to its child class and to the child property that
					// points back to the parent; for example, AnswerSet lists Answers filtered on
					// their AnswerSet property.
					if (aClass.Name == "AnswerSet")
					{
						subClass = "Answer";
						filterProperty = "AnswerSet";
					}
					else if (aClass.Name == "QuestionSet")
					{
						subClass = "Question";
						filterProperty = "QuestionSet";
					}
					else if (aClass.Name == "QuestionSetCategory")
					{
						subClass = "QuestionSet";
						filterProperty = "QuestionSetCategory";
					}
					aSubClass = cntx.ModelSource.FindClassByName(subClass);

					AlfaSql query = new AlfaSql(subClass, subClass + ".Name," + subClass + ".SortNumberNum," + subClass + "." + filterProperty,
						subClass + ".SortNumberNum");
					query.Join = "LeftJoin " + aClass.Name + " ON " + aClass.Name + ".RefStr = " + subClass + "." + filterProperty;
					query.Where = " " + subClass + "." + filterProperty + " CONTAINS '" + baseReference + "'";
					query.AutoDSInfo = true;
					ds = cntx.GetDataSet(query);
					// The back-reference column becomes ParentRef, so both modes end with the same
					// column names.
					ds.RenameColumn(subClass + "." + filterProperty, "ParentRef");
				}

				//rename
				if (aSubClass != null)
				{
					ds.AddColumn("Name1", AlfaValueType.String);
					// The visible column is captioned with the translated caption of the child
					// class's Name property.
					ds.Info.CreateColInfo(Tr.TranslateMM(aSubClass.GetPropertyCaption("Name")), ds.GetColIndex("Name1"));

					for (int i = 0; i < ds.Count; i++)
					{
						ds.PutValue(i, "Name1", ds.GetValue(i, aSubClass.Name + ".Name"));
						// The parent reference is kept in the row Tag because the ParentRef column
						// is removed below; SaveConfiguration reads it back from there.
						ds[i].Tag = ds.GetReference(i, "ParentRef");
					}
					// The loop runs backwards so that removing a column does not shift the indexes
					// still to be visited; only Name1 remains.
					for (int i = ds.Columns.Count - 1; i >= 0; i--)
					{
						if (ds.Columns[i] != "Name1")
						{
							ds.RemoveColumn(ds.Columns[i]);
						}
					}

				}
			}


			/// <summary>
			/// Swaps the first selected row with the one below it. With 5 rows and row 2 selected,
			/// rows 2 and 3 swap and the selection moves to 3; the last row can't move down.
			/// </summary>
			public void OnMoveDown()
			{
				if (ds == null)
					return;

				AlfaIntArray indexes = ds.SelectedIndexes;
				if (indexes.Count == 0)
					return;

				int idx = indexes[0];
				if (idx >= ds.Count - 1)
					return;

				AlfaDataSetRow row = ds[idx];
				AlfaDataSetRow nextRow = ds[idx + 1];

				// Selection is cleared before the swap and set again on the new index, so it
				// follows the moved row.
				ds.ClearSelect();

				ds.Rows[idx] = nextRow;
				ds.Rows[idx + 1] = row;

				ds.Select(idx + 1, true);
			}

			public void OnMoveUp()
			{
				if (ds == null)
					return;

				AlfaIntArray indexes = ds.SelectedIndexes;
				if (indexes.Count == 0)
					return;

				int idx = indexes[0];
				// The top row can't move up.
				if (idx == 0)
					return;

				AlfaDataSetRow row = ds[idx];
				AlfaDataSetRow preRow = ds[idx - 1];

				ds.ClearSelect();

				ds.Rows[idx - 1] = row;
				ds.Rows[idx] = preRow;

				ds.Select(idx - 1, true);
			}

			/// <summary>
			/// Re-queries the stored order, which discards any moves that have not been saved.
			/// </summary>
			public void OnResetToDefault()
			{
				CreateConfiguratorData();
			}

			public void OnExitView()
			{
				SaveConfiguration();
			}

			/// <summary>
			/// Writes each row's position i+1 as SortNumber and builds SortNumberNum from parts
			/// padded to four digits. PadLeft never truncates, so an id or position above 9999
			/// yields a longer part.
			/// </summary>
			public void SaveConfiguration()
			{
				if (ds != null)
				{
					for (int i = 0; i < ds.Count; i++)
					{
						// The row reference identifies the instance to update, so saving follows
						// the current row order, not the original one.
						AlfaReference reference = ds[i].Reference;

						AlfaInstance instance = cntx.GetInstanceForUpdate(reference);

						string sortNo;
						sortNo = (i + 1).ToString();
						instance.PutValue("SortNumber", sortNo);

						string sortNoL = sortNo.PadLeft(4, '0');
						string sortNNum = "";
						if (aSubClass.Name == "Answer")
						{
							AlfaReference AnswerSetRef = cntx.GetRefValue(reference,"AnswerSet");
							AlfaReference AnswerSetCatRef = cntx.GetRefValue(AnswerSetRef, "AnswerSetCategory");

							string AnswerSetVal = AnswerSetRef.InstanceId.ToString().PadLeft(4, '0');

							// Answer example: category id 12, answer set id 7, row index 2 give
							// "0012" + "0007" + "0003" = "001200070003".
							sortNNum = AnswerSetCatRef.InstanceId.ToString().PadLeft(4, '0') + AnswerSetVal + sortNoL;
						}
						else
						{
							string sortNNumParent = "";
							// aClass is set only in base-reference mode, so in class mode the
							// value is just the padded position; a parent with SortNumberNum
							// "0002" and row 0 gives "00020001".
							if (aClass != null)
							{
								AlfaReference parent = (AlfaReference)ds[i].Tag;
								if (!AlfaReference.IsNullOrEmpty(parent))
								{
									sortNNumParent = cntx.GetStrValue(parent, "SortNumberNum");
								}
							}
							sortNNum = sortNNumParent + sortNoL;
						}
						instance.PutValue("SortNumberNum", sortNNum);

						// QuestionSetCategory and QuestionSet instances get a follow-up call to
						// QuestionnaireIndicatorManager after their new number is written.
						if (instance.Class.Name == "QuestionSetCategory")
						{
							QuestionnaireIndicatorManager.AfterSortQuestionSetCategory(cntx, instance.Reference);
						}
						else if (instance.Class.Name == "QuestionSet")
						{
							QuestionnaireIndicatorManager.AfterMoveQuestionSet(cntx, instance.Reference, true);
						}
					}
				}
			}
		}


	}

}
