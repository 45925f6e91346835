/*
 * Fills a grid with the domains whose BelongsTo refers to the context domain. Each configured
 * indicator type that is available for the Domain class gets its own column, holding an icon or a
 * translated semantic value. The automatic indicators of the listed domains are recomputed first.
 * Stored Indicator records are then read newest first, and only the latest one per domain and
 * indicator type is used.
 */
using System;
using System.Text;
using AlfaCore;
using ZendeLin;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class DSHB_DomainCapsEvaluation : AlfaExecutable
	{
		/// <summary>
		/// Read lazily from the presentation object's XML; its IndicatorTypes list picks the
		/// indicator columns.
		/// </summary>
		new DashboardConfig			config;
		/// <summary>
		/// Holds the message of a failed configuration read, which OnGetData later raises.
		/// </summary>
		private	string				error = "";		// error message

		public DSHB_DomainCapsEvaluation() : base() {}

		// Inicializalo: olvassa be a konfigurációt
		public void Init(AlfaPresentationObject anObject)
		{
			// Assigned before reading, so a failed read is not retried; the failure is kept only
			// in error.
			config = new DashboardConfig();
			try
			{
				config.ReadXml(anObject.XmlDef);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		// After ActionType.GetData 
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (config == null)
					Init(anObject);

				// A configuration error is rethrown on every call, because error is never cleared.
				// The catch below turns it into the object's error state.
				if (error != "")
					throw new Exception(error);

				// Without a Domain class in the model the grid is left untouched.
				AlfaClass	  cls = Cntx.ModelSource.FindClassByName("Domain");

				if (cls == null)
					return;

				AlfaStrArray	arrIndTypes = config.IndicatorTypes;
				EvaluationManager			evalMngr = new EvaluationManager(Cntx);
				AlfaDataSet		  dsInds = evalMngr.GetAvaliableIndicatorTypes(cls.Name);

				// The loop runs backwards so that RemoveAt does not shift rows not yet visited. It
				// drops types whose definition cannot be loaded and types not named in the
				// configuration.
				if (dsInds != null)
					for (int i = dsInds.Count - 1; i >= 0; i--)
						if (evalMngr.GetIndicatorType(dsInds[i].Reference) == null ||
							!arrIndTypes.Contains(dsInds.GetString(i, "Name")))
							dsInds.Rows.RemoveAt(i);

				AlfaReference	rParent = Cntx.GetRefValue(anObject.ContextReference, "Domain");
				// LevelIDNum is fetched only to sort the rows, and it is removed right after the
				// query.
				AlfaSql  sql = new AlfaSql("Domain", "LevelIDNum,LevelID,Name", "LevelIDNum");
				sql.Where = "BelongsTo CONTAINS '" + rParent + "'";
				AlfaDataSet		dsObjs = Cntx.GetDataSet(sql);

				if (AlfaDataSet.IsNullOrEmpty(dsObjs))
					return;

				dsObjs.RemoveColumn("LevelIDNum");

				// LevelID and Name are merged into the Name column with a space between them.
				dsObjs.JoinColumns("LevelID,Name", "Name", " ");

				// Indicator columns are named by the indicator type's reference string. Cells are
				// later written through indType.Reference.ToString(), which must match these
				// names.
				if (dsInds != null)
					for (int i = 0; i < dsInds.Count; i++)
						dsObjs.AddColumn(dsInds[i].Reference.ToString(), AlfaValueType.String, false);

				dsObjs.Info = new AlfaDataSetInfo();
				dsObjs.Info.RowHeight = 23;

				// Only the Name column gets its caption and width from the Domain class property.
				AlfaStrArray		arrProps = new AlfaStrArray("Name", ',');

				for (int i = 0; i < arrProps.Count; i++)
				{
					AlfaProperty 		prop = cls.GetProperty(arrProps[i]);
					int 		width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
					dsObjs.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop),
							dsObjs.GetColIndex(prop.Name), width);
				}

				if (dsInds != null)
					for (int i = 0; i < dsInds.Count; i++)
					{
						string		col = dsInds.GetString(i, "Name");

						// Each indicator column uses the type's Name as caption, a width of 12 and
						// centred picture display.
						AlfaDataSetColInfo		info = dsObjs.Info.CreateColInfo(col,
								dsObjs.GetColIndex(dsInds[i].Reference.ToString()), 12);

						info.SubType = AlfaDataSetColSubType.Picture;
						info.Alignment = HorizontalAlignment.Center;
					}

				if (dsInds != null && dsInds.Count > 0)
				{
					// The automatic indicators are computed before the query, so the newest
					// Indicator rows include the fresh results.
					evalMngr.ComputeIndicators = true;

					for (int i = 0; i < dsObjs.Count; i++)
						evalMngr.ComputeAutoIndicator(dsObjs[i].Reference);

					AlfaRefArray		pars = dsInds.GetRowsReferences();

					sql = new AlfaSql("Indicator", "SemanticValue,Value,Object,IndicatorType,UpdateTime", "UpdateTime");
					sql.Where = "(AND Object CONTAINSOR '" + dsObjs.GetRowsReferences().
								ToCommaString() + "' IndicatorType CONTAINSOR '" + pars.ToCommaString() + "')";
					// Sorting UpdateTime in descending order puts the newest record first for each
					// pair.
					sql.SortOrder = SqlSortOrder.Descending;

					AlfaDataSet		dsInd = Cntx.GetDataSet(sql);

					// Az azonos objektum indikátor csak 1x

					System.Collections.Hashtable		ht = new System.Collections.Hashtable();

					// The key is object:indicatorType and the value is the row index. Only the
					// first row seen per key is kept, and the descending sort makes that the
					// newest.
					for (int i = 0; i < dsInd.Count; i++)
					{
						string		str = dsInd.GetReference(i, "Object") + ":" + dsInd.GetReference(i, "IndicatorType");

						if (!ht.Contains(str))
							ht.Add(str, i);
					}

					for (int i = 0; i < dsObjs.Count; i++)
					{
						AlfaReference 	rPrj = dsObjs[i].Reference;

						for (int j = 0; j < dsInds.Count; j++)
						{
							AlfaReference				rInd = dsInds[j].Reference;
							IndicatorType 				indType = evalMngr.GetIndicatorType(rInd);

							if (indType != null)
							{
								// The key is built the same way as in the table above, so the
								// lookup finds the latest row for this domain and indicator type.
								string		strInd = rPrj + ":" + rInd;
								object		oRow = ht[strInd];

								if (oRow != null)
								{
									// The stored Value is mapped to a picture. If the indicator
									// type gives an empty picture name, the translated semantic
									// value is shown as text instead.
									double	dSemVal = dsInd.GetReal((int)oRow, "Value");
									string	strPic = indType.GetIndicatorPicture(dSemVal);

									if (strPic != "")
										dsObjs.PutValue(i, indType.Reference.ToString(), "Icon:" + strPic);
									else
									{
										AlfaStrValue		strVal = indType.GetSemanticValueTr(dSemVal);

										dsObjs.PutValue(i, indType.Reference.ToString(), strVal);
									}
								}
							}
						}
					}
				}

				((PageableDataSetBasedPO)anObject).DataSet = dsObjs;
			}
			catch (Exception ex)
			{
				// Errors, including the rethrown configuration error, are shown through the
				// object's error state.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		// Before ActionType.Navigate (Select / DoubleClick , DrillDown)
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
		}
	}
}
