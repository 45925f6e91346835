/*
 * Builds a project evaluation grid for a dashboard. It collects project references from configured
 * AQL or native SQL queries and selects the configured Project properties for them. It then adds
 * one icon or text column per chosen indicator type, filled from the newest ProjectIndicator
 * record of each project and type. The parsed configuration is kept in a field between calls. Any
 * exception is placed in the presentation object's ErrorState.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Array = System.Array;

namespace ITPlanSolution{
	[AlfaClassAttribute("PresentationObjectHandler")]
	public class DSHB_ProjectEvaluation : AlfaExecutable
	{

		/// <summary>
		/// Stays null until a definition parses without error; OnGetData parses it on first use.
		/// </summary>
		DashboardConfig config;
		string error = "";

		public DSHB_ProjectEvaluation() : base() {
		}

		///<summary>Inicializa a instância do DSHB_ProjectEvaluation com os parâmetros presentes na configuração do Painel</summary>
		public void Init(AlfaPresentationObject anObject)
		{
			// Config is assigned before parsing; a parse failure resets it to null and keeps
			// the message in error, so OnGetData reports it and calls Init again next time.
			config = new DashboardConfig();
			try
			{
				config.ReadXml(anObject.XmlDef);
			}
			catch (Exception e)
			{
				error = e.Message;
				config = null;
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (config == null) Init(anObject);
				if (config == null) throw new AlfaSolutionException(error);
				AlfaClass prjClass = Cntx.ModelSource.FindClassByName("Project");
				// Without a Project class in the model the method ends here and assigns no
				// dataset.
				if (prjClass == null) return;

				AlfaStrArray indicTypes = config.IndicatorTypes;
				ProjectEvaluationManager prjEvaluationManager = new ProjectEvaluationManager(Cntx);
				AlfaDataSet indicatorTypes = prjEvaluationManager.GetAvaliableIndicatorTypes("Project", null);
				//remove tipos de indicadores nao pertencentes a seleção
				for (int i = indicatorTypes.Count - 1; i >= 0; i--)
				{
					// The loop runs backward so RemoveAt does not shift rows it has yet to visit.
					// A type is dropped when the manager cannot resolve its reference or its Name
					// is not in the configured list.
					if ((prjEvaluationManager.GetIndicatorType(indicatorTypes[i].Reference) == null) ||
						(!indicTypes.Contains(indicatorTypes.GetString(i, "Name"))))
					{
						indicatorTypes.Rows.RemoveAt(i);
					}
				}

				//remove props não pertencentes as que serão exibidas
				AlfaStrArray showProps = new AlfaStrArray(config.ShowProps);
				for (int i = showProps.Count - 1; i >= 0; i--)
				{
					// Show properties that Project lacks are removed, so the select and the column
					// headers below only use real properties.
					if (!prjClass.HasProperty(showProps[i]))
						showProps.RemoveAt(i);
				}
				//remove props não pertencentes as que serão exibidas ou não ordenáveis
				AlfaStrArray sortProps = new AlfaStrArray(config.SortProps);
				for (int i = sortProps.Count - 1; i >= 0; i--)
				{
					AlfaProperty property = prjClass.GetProperty(sortProps[i]);
					// A sort property survives only if it exists, is also shown and is sortable;
					// for example, with SortProps "Budget,Name" and Budget not shown, only Name
					// remains.
					if (property == null || !showProps.Contains(sortProps[i]) || !property.IsSortable)
					{
						sortProps.RemoveAt(i);
					}
				}

				AlfaRefArray refs = new AlfaRefArray();
				// Every configured query adds project references to refs; AQL and native SQL are
				// parameterized against the context reference in the same way.
				for (int i = 0; i < config.Queries.Count; i++)
				{
					string qry = config.Queries[i];
					AlfaDataSet dsRefs;
					if (AlfaSqlParser.IsAQL(qry))
					{
						qry = AlfaSql.GetParametrizedSql(Cntx.ModelSource, qry, AlfaReference.Empty, anObject.ContextReference, null);
						dsRefs = Cntx.ModelSource.GetDataSet(qry);
						refs.Adjoin(dsRefs.GetRowsReferences());
					}
					else
					{
						// The marker token is stripped before the SELECT check, and anything other
						// than a SELECT throws a translated error.
						qry = qry.Replace("BRIRITOR_QUERY_NATIVESQL", "");
						if (!NativeSqlParser.IsSelectStatement(qry, Cntx.ModelSource, null))
							throw new AlfaSolutionException(AlfaCore.Tr.Translate("Only SELECT statements in native SQL are allowed."));
						qry = AlfaSql.GetParametrizedSql(Cntx.ModelSource, qry, AlfaReference.Empty, anObject.ContextReference, null);
						dsRefs = Cntx.ModelSource.GetDataSetSql(qry);
						// Native results only count through a REFSTR column; without it the query
						// adds nothing, and empty references are skipped.
						if (dsRefs.Columns.IndexOf("REFSTR") != -1)
							for (int j = 0; j < dsRefs.Count; j++)
							{
								AlfaReference prjRef = dsRefs.GetReference(j, "REFSTR");
								if (!prjRef.IsEmpty) refs.Adjoin(prjRef);
							}
					}
				}
				// When no query yields a project, no dataset is assigned.
				if (refs.Count == 0) return;

				// Name and Number are added to the select so JoinColumns can merge them into the
				// Name column with "#" between them.
				showProps.Adjoin("Name");
				showProps.Adjoin("Number");
				AlfaSelectSql sepa = new AlfaSelectSql("Project", refs, showProps.ToCommaString(), sortProps.ToCommaString());
				sepa.MaxRecCount = config.MaxRecCount;
				if (config.UseMandates)
					sepa.Mandates = Cntx.UserMandateMask;
				AlfaDataSet dataSet = Cntx.GetDataSet(sepa);
				// refs is rebuilt from the returned rows, so the indicator history query only
				// covers projects left after MaxRecCount and mandates.
				refs = dataSet.GetRowsReferences();
				dataSet.JoinColumns("Name,Number", "Name", "#");
				// Number is taken out of both lists after the merge, so no header is built for it.
				showProps.Remove("Number");
				sortProps.Remove("Number");

				for (int i = 0; i < indicatorTypes.Count; i++)
				{
					// Each indicator type gets a string column named by its reference; the cells
					// are filled later with an icon or a text.
					dataSet.AddColumn(indicatorTypes[i].Reference.ToString(), AlfaValueType.String, false);
				}
				dataSet.Info = new AlfaDataSetInfo();
				dataSet.Info.RowHeight = 23;
				for (int i = 0; i < showProps.Count; i++)
				{
					AlfaProperty prop = prjClass.GetProperty(showProps[i]);
					// Make column header
					int defWidth = AlfaDataSet.GetDataSetColDefaultWidth(prop);
					// Header captions come from the model, with the default width for the
					// property.
					dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(prjClass, prop, true), dataSet.GetColIndex(prop.Name),
						defWidth);
				}

				for (int i = 0; i < indicatorTypes.Count; i++)
				{
					string indicName = indicatorTypes.GetString(i, "Name");
					var colInfo = dataSet.Info.CreateColInfo(indicName,
						dataSet.GetColIndex(indicatorTypes[i].Reference.ToString()), 12);
					// Indicator columns are narrow (12) and marked as icon columns, matching the
					// "Icon:" values written below.
					colInfo.SubType = AlfaDataSetColSubType.Icon;
				}


				if (indicatorTypes.Count > 0)
				{
					// An auto indicator is computed for each listed project before
					// ProjectIndicator is read.
					prjEvaluationManager.ComputeIndicators = true;
					for (int i = 0; i < dataSet.Count; i++)
					{
						prjEvaluationManager.ComputeAutoIndicator(dataSet[i].Reference);
					}

					AlfaRefArray refIndicTypes = indicatorTypes.GetRowsReferences();
					AlfaSql indicatorsSql = new AlfaSql("ProjectIndicator", "SemanticValue,Value,Object,IndicatorType,UpdateTime", "UpdateTime");
					indicatorsSql.Where = "(AND Object CONTAINSOR '" + refs.ToCommaString() +
						"' IndicatorType CONTAINSOR '" + refIndicTypes.ToCommaString() + "')";
					// The descending UpdateTime order makes the newest record of each project and
					// type come first.
					indicatorsSql.SortOrder = SqlSortOrder.Descending;

					var prjIndicatorHistoricDataset = Cntx.GetDataSet(indicatorsSql);
					var MaximumUpdatedIndicatorDS = new Hashtable();
					for (int i = 0; i < prjIndicatorHistoricDataset.Count; i++)
					{
						var refPRJObjString = prjIndicatorHistoricDataset.GetReference(i, "Object");
						AlfaReference indicTypeReference = prjIndicatorHistoricDataset.GetReference(i, "IndicatorType");
						string keyTableValue = refPRJObjString + ":" + indicTypeReference;

						// Only the first row index per key is kept, which is the newest. For
						// example, with P1:T1 at index 0 (10:00) and index 3 (09:00), the key maps
						// to 0.
						if (!MaximumUpdatedIndicatorDS.Contains(keyTableValue))
						{
							MaximumUpdatedIndicatorDS.Add(keyTableValue, i);

						}
					}
					for (int j = 0; j < dataSet.Count; j++)
					{
						AlfaReference prjRefObj = dataSet[j].Reference;
						
						for (int i = 0; i < indicatorTypes.Count; i++)
						{
							AlfaReference indicRef = indicatorTypes[i].Reference;
							IndicatorType indicObj = prjEvaluationManager.GetIndicatorType(indicRef);
							if (indicObj != null)
							{
								string keyTableValue = prjRefObj + ":" + indicRef;
								var indexValue = MaximumUpdatedIndicatorDS[keyTableValue];
								// Projects with no history for a type keep an empty cell.
								if (indexValue is int index)
								{
									double dIndic = prjIndicatorHistoricDataset.GetReal(index, "Value");
									string icon = indicObj.GetIndicatorPicture(dIndic);
									// A picture for the value is stored with an "Icon:" prefix;
									// otherwise the translated semantic value is shown as text.
									if (icon != "")
									{
										dataSet.PutValue(j, indicObj.Reference.ToString(), "Icon:" +icon);
										
									}
									else
									{
										dataSet.PutValue(j, indicObj.Reference.ToString(),
											(AlfaValue)indicObj.GetSemanticValueTr(dIndic));
									}

								}
							}
						}
					}
				}

				((PageableDataSetBasedPO) anObject).DataSet = dataSet;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		[AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			//para redefinição do proprio modelo.
		}
	}
}
