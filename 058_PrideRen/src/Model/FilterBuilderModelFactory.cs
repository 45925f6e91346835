/*
 * Builds the filter builder model for the data workbench that owns the control's view. The model
 * gets a target id, translated operation captions, the current filter value from the data set
 * perspective's client-side state, and one field per visible column after a leading object field.
 * Each column field is keyed by its position and, when it maps to a class property, gets a date
 * type or a value list from booleans, enums, object states or release statuses. Indicator columns
 * take their values from their type's range data set instead.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using AlfaCore;
using QuanoLix;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;
using MibeNor.Model.Response.AlfaControlModels;

namespace PrideRen.Model
{
	internal class FilterBuilderModelFactory : AlfaControlModelFactoryBase
	{
		private readonly ValueFieldFactoryHelper _valueFieldFactoryHelper;

		public FilterBuilderModelFactory(IAlfaPresentationManagerAccessor aPmAccessor,
			ValueFieldFactoryHelper valueFieldFactoryHelper)
			: base(aPmAccessor)
		{
			_valueFieldFactoryHelper = valueFieldFactoryHelper;
		}

		public override ResponseModelPart Create(AlfaControl aControl)
		{
			// The cast to AlfaPresentationDef throws for other view definitions, while the as-cast
			// yields null when the owner tag is not a workbench.
			AlfaDataWorkbench dataWorkbench = ((AlfaPresentationDef) aControl.View.ViewDef).OwnerTag as AlfaDataWorkbench;
			if (dataWorkbench == null)
			{
				// An empty part is returned without base control properties when no workbench owns
				// the view.
				return new ResponseModelPart();
			}

			FilterBuilderControlModel model = CreateModel(dataWorkbench);
			SetBaseControlProps(model, aControl);
			return model;
		}

		private FilterBuilderControlModel CreateModel(AlfaDataWorkbench dwb)
		{
			var result = new FilterBuilderControlModel
			{
				TargetControlId = dwb.Def.Name,
				IsAnyOfFilterOperationCaption = Tr.Translate(AlfaUIControlTexts.IsAnyOfFilterOperationCaption),
				IsNoneOfFilterOperationCaption = Tr.Translate(AlfaUIControlTexts.IsNoneOfFilterOperationCaption)
			};

			AssignFilterValue(dwb, result);

			AddDataFields(dwb, result);

			return result;
		}

		private void AssignFilterValue(AlfaDataWorkbench dwb, FilterBuilderControlModel model)
		{
			// Uses the data set perspective's client-side state for the data culture; Find gives
			// null if none exists.
			DataWorkbenchPerspectiveDef perspective = dwb.Cnfg.Perspectives.Find(p =>
				p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
			// The data culture selects which stored client-side state is read for the found
			// perspective.
			int culture = this.pm.ModelSource.DataCulture;
			AlfaCore.AlfaDataSetImplementation.DatasetClientSideStateInternal state = dwb.Cnfg.GetClientSideStateForPerspective(perspective, culture);
			model.Value = state.FilterValue;
		}

		private void AddDataFields(AlfaDataWorkbench dwb, FilterBuilderControlModel model)
		{
			// The object field is added before the caption check, so it is present even when no
			// column fields follow.
			var firstItem = new FilterBuilderFieldModel
			{
				Caption = dwb.GetObjectColumnCaption(null, false, true),
				DataField = "c_object",
			};
			model.Fields.Add(firstItem);

			Hashtable columnCaptions = dwb.GetFinalColumnCaptions(dwb.Cnfg.VisibleColumns);
			// With null or empty captions the model holds only the object field.
			if (columnCaptions == null || columnCaptions.Count == 0)
			{
				return;
			}
			AlfaClass aClass = dwb.GetClass();
			// The index drives both the column lookup and the field's data id, so fields follow
			// the VisibleColumns order.
			for (int i = 0; i < dwb.Cnfg.VisibleColumns.Count; ++i)
			{
				AlfaQueryProperty column = dwb.Cnfg.VisibleColumns[i];
				// For class "Order" and column "Date" the key is "Order.Date"; the captions table
				// must hold an entry for each visible column's key, since texts is used without a
				// null check.
				string key = column.GetClassName() + "." + column.Name;
				AlfaDataWorkbench.DataWorkbenchColumnTexts texts =
					columnCaptions[key] as AlfaDataWorkbench.DataWorkbenchColumnTexts;

				FilterBuilderFieldModel fieldModel = new FilterBuilderFieldModel
				{
					Caption = texts.ShowName,
					DataField = GetColumnRuntimeId(i),
				};

				// A null property means the column is not a property of the workbench class, and
				// only the indicator case is then tried.
				AlfaProperty property = aClass.GetProperty(column.Name);
				if (property != null)
				{
					// Date and DateTime both map to "date"; this check is separate from the
					// value-list chain below, so a date field can also receive a value list.
					if (property.Type == AlfaValueType.Date || property.Type == AlfaValueType.DateTime)
					{
						fieldModel.DataType = "date";
					}

					// Booleans get a value list only in Combo style; in other styles a boolean
					// property falls through to the enum, ObjectState and Status checks.
					if (property.Type == AlfaValueType.Boolean && _valueFieldFactoryHelper.BooleanStyle == ValueFieldFactoryHelper.BoolStyle.Combo)
					{
						IEnumerable<string> boolRange = _valueFieldFactoryHelper.GetBooleanRange(!property.DefaultValue.Defined());
						fieldModel.DataSource = new List<string>();
						foreach (string cell in boolRange)
						{
							// Each boolean range entry is translated before being offered.
							fieldModel.DataSource.Add(Tr.TranslateMM(cell));
						}
					}
					else if (!string.IsNullOrEmpty(property.EnumInfo))
					{
						string enumInfo = property.EnumInfo;
						// Each enum row contributes its first column as a string.
						AlfaCore.AlfaDataSet dataSet = _valueFieldFactoryHelper.GetEnumDataset(enumInfo, true, false);

						fieldModel.DataSource = new List<string>();
						foreach (AlfaCore.AlfaDataSetRow row in dataSet.Rows)
						{
							fieldModel.DataSource.Add(row.GetString(0, true));
						}
					}
					else if (property.Name == "ObjectState")
					{
						AlfaStrArray states = _valueFieldFactoryHelper.GetObjectStateNames();
						fieldModel.DataSource = new List<string>();
						foreach (string state in states)
						{
							fieldModel.DataSource.Add(Tr.TranslateMM(state));
						}
					}
					else if (property.Name == "Status")
					{
						// A release status manager is created and initialized for each Status
						// column; when the class has no status definition, an empty list rather
						// than null is sent.
						AlfaCore.AlfaReleaseStatusManager asm = new AlfaCore.AlfaReleaseStatusManager(pm.ModelSource);
						asm.Init(this.pm.ModelSource);
						AlfaCore.AlfaReleaseStatusDef statusDef = asm.GetReleaseStatusDef(dwb.GetClass().Name);
						fieldModel.DataSource = new List<string>();
						if (statusDef != null)
						{
							foreach (AlfaCore.AlfaReleaseStatus status in statusDef.Statuses)
							{
								fieldModel.DataSource.Add(Tr.TranslateMM(status.Name));
							}
						}
					}
				}
				else if (column.Type == "Indicator")
				{
					// A value list is set only when the visualization exists and its indicator
					// type has a range data set; indType itself is used without a null check.
					AlfaCore.IndicatorVisualization indVisualization = pm.ModelSource.Solution.GetIndicatorVisualization(column.Name);
					if (indVisualization != null)
					{
						AlfaCore.IndicatorType indType = dwb.EditManager.EvManager.GetIndicatorType(indVisualization.IndTypeRef);
						if (indType.RangeDataSet != null)
						{
							fieldModel.DataSource = new List<string>();
							foreach (AlfaCore.AlfaDataSetRow row in indType.RangeDataSet.Rows)
							{
								fieldModel.DataSource.Add(row.GetString(0, true));
							}
						}
					}
				}

				model.Fields.Add(fieldModel);
			}
		}

		/// <summary>
		/// Index 3 gives "c_3"; the invariant culture keeps the digits unaffected by the current
		/// culture.
		/// </summary>
		private string GetColumnRuntimeId(int index)
		{
			return "c_" + index.ToString(CultureInfo.InvariantCulture);
		}
	}
}
