using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
namespace GaldaTo
{
	[AlfaClass("ClassHandler")]
	public class ObjectDateMonitorJob : ObjectMonitorJob
	{
		public ObjectDateMonitorJob()
		{
		}

		protected override void GetMonitorObjectChanges()
		{
			// int.MinValue stands for an unset AlertPeriod; nothing is reported in that case.
			int alertPeriod = Cntx.GetIntValue(monitorInst, "AlertPeriod");
			if (alertPeriod == int.MinValue)
			{
				return;
			}

			/////////////////////////////
			/// Obtención de objetos obeto de supervisión con la fecha actual
			/////////////////////////////
			AlfaSql s = new AlfaSql("MonitorObjectCopy", "Object");
			s.Where= "Monitor Contains '" + this.monitorRef + "'";
			AlfaDataSet dsMonitorObject = Cntx.GetDataSet(s);
			

			AlfaRefArray monitorObjectRefArray = dsMonitorObject.GetColumnRefArray("Object");
			// Empty and duplicate references are removed before the id filter is built. The later
			// loop still walks the raw rows, so duplicates there are looked up again.
			monitorObjectRefArray.RemoveEmpty();
			monitorObjectRefArray.RemoveDuplications();

			if (monitorObjectRefArray.Count == 0)
			{
				return;
			}

			// Propiedad de fecha del objeto de supervisión que se supervisa
			AlfaStrArray monitoredDateColums = StateMonitor.GetMonitoredDateProperties(Cntx, sm.ContextDef.ClassName, sm.ContextDef.Properties);
			if (monitoredDateColums.Count == 0)
			{
				return;
			}

			// Propiedad de fecha del informe que contiene el objeto de supervisión
			AlfaStrArray contextDateProps = monitoredDateColums;
			string propertiesInMonitor = Cntx.GetStrValue(monitorInst, "Properties");
			if (propertiesInMonitor != "")
			{
				// A property list on the monitor narrows the dates to those that are both valid
				// date properties and monitored. An empty list means all monitored dates.
				contextDateProps = StateMonitor.CheckDateProperties(Cntx, sm.ContextDef.ClassName, propertiesInMonitor);
				contextDateProps = contextDateProps.Intersection(monitoredDateColums);
			}

			AlfaStrArray dataColumns = new AlfaStrArray(sm.ContextShowProps);
			AlfaStrArray contextQualifiedDateProps = sm.GetQualifiedArray(sm.ContextClassName, contextDateProps);
			dataColumns.Adjoin(contextQualifiedDateProps);

			StateMonitorDataInfo stmdi = new StateMonitorDataInfo();

			stmdi.ObjectShowProperties = sm.ObjectShowProps.ToCommaString();
			stmdi.ContextShowProperties = dataColumns.ToCommaString();


			// A negative period looks back instead of forward. Example: today Mar 10 with -5 gives
			// range Mar 5..Mar 10; with +5 it gives Mar 10..Mar 15. Both ends are inclusive.
			DateTime daysAfter = DateTime.Today.AddDays(alertPeriod);
			DateTime minDate;
			DateTime maxDate;
			if (daysAfter > DateTime.Today)
			{
				minDate = DateTime.Today;
				maxDate = daysAfter;
			}
			else
			{
				minDate = daysAfter;
				maxDate = DateTime.Today;
			}

			// Construcción manual de filtro de path
			string where = "";
			// Each date gives (AND p >= min p <= max); with more than one date they are ORed, so
			// any one date in range matches.
			for (int j = 0; j < contextQualifiedDateProps.Count; j++)
			{
				where = where + "(AND " + contextQualifiedDateProps[j] +
						" >= '" + Cntx.GetDateSqlString(minDate) + "' " + contextQualifiedDateProps[j] +
						" <= '" + Cntx.GetDateSqlString(maxDate) + "')";
			}

			if (contextQualifiedDateProps.Count > 1)
			{
				where = "(OR " + where + ")";
			}

			// The date filter is ANDed with the ids of the monitored objects, so only rows for
			// this monitor come back.
			string ids = sm.GetObjectsWhere(monitorObjectRefArray);
			where = "(AND " + where + " " + ids + ")";

			stmdi.Where = where;

			sm.GetData(stmdi);
			if (sm.ErrorState.IsError)
			{
				Cntx.LogWriter.WriteError(sm.ErrorState.Message);
				return;
			}

			if (stmdi.DataSet == null || stmdi.DataSet.Count == 0)
			{
				return;
			}


			/////////////////////////////
			/// Relleno de estructura monitor correo para itinerar sobre cada objeto obeto de supervisión
			/////////////////////////////

			AlfaDataSet ds = stmdi.DataSet;
			// dsRow gathers the rows of one monitored object at a time and is cleared after each
			// object.
			AlfaDataSet dsRow = ds.CreateEmptyCopy(false);

			string objectImages = sm.ObjectImageProps.ToCommaString();
			string contextImages = sm.ContextImageProps.ToCommaString();

			for (int j = 0; j < dsMonitorObject.Count; j++)
			{
				AlfaReference objRef = dsMonitorObject.GetReference(j, "Object");

				MonitorObjectChanges moc = null;
				if (objRef.IsEmpty)
				{
					continue;
				}

				AlfaDataSetRowArray dsrArray = ds.FindRowsByValue(sm.GetObjectQualifiedProperty("RefStr"), objRef.ToString());
				if (dsrArray.Count != 0) //Encuentra el objeto de supervisión en la fecha actual - relleno de DataSet
				{
					for (int ar = 0; ar < dsrArray.Count; ar++)
					{
						dsRow.Rows.Add(dsrArray[ar]); //DataSet list 
					}

					// Registros que coinciden con la fecha - En el rango de fechas dado por el valor de monitoreo
					//Sé da el caso en el cual pueden existir más de un registros con estos valores 

					// Se analiza la información del data set si el objeto ha cambiado y no son objetos correspondientes a  "uso"
					if (dsRow.Count == 1 && dsRow[0].Reference.Equals(objRef))
					{
						for (int k = 0; k < contextQualifiedDateProps.Count; k++)
						{
							string key = contextQualifiedDateProps[k];
							string desc = contextDateProps[k];

							DateTime val = dsRow.GetDate(0, key);
							AlfaValue av = dsRow.GetValue(0, key);

							// The range is tested again per property, because the OR filter only
							// ensures that at least one date matched.
							if (val >= minDate && val <= maxDate) //Rango de valores dentro del filtro y valores en que el objeto (activo) es (estado actual)
							{
								if (moc == null)
								{
									moc = new MonitorObjectChanges(objRef);
									moc.Id = sm.GetObjectId(dsRow, 0);
									moc.Name = dsRow.GetCombinedString(0, objectImages, " ", true);
								}

								moc.Values.Add(desc, av);
							}
						}
					}
					else
					{
						// This local list shadows the mocArray field; the nested entries stay
						// inside the parent moc, and only the parent is added to the field.
						MonitorObjectChangesArray mocArray = new MonitorObjectChangesArray();
						for (int k = 0; k < dsRow.Count; k++)
						{
							AlfaReference contextRef = dsRow[k].Reference;

							MonitorObjectChanges mocContext = null;
							for (int i = 0; i < contextQualifiedDateProps.Count; i++)
							{
								string key = contextQualifiedDateProps[i];
								string desc = contextDateProps[i];

								DateTime val = dsRow.GetDate(k, key);
								AlfaValue av = dsRow.GetValue(k, key);
								if (val >= minDate && val <= maxDate)
								{
									if (mocContext == null)
									{
										mocContext = new MonitorObjectChanges(contextRef);
										mocContext.Id = sm.GetContextId(dsRow, k);
										mocContext.Name = dsRow.GetCombinedString(k, contextImages, " ", true);
									}

									mocContext.Values.Add(desc, av);
								}
							}

							if (mocContext != null)
							{
								mocArray.Add(mocContext);
							}

						}

						if (mocArray.Count > 0)
						{
							moc = new MonitorObjectChanges(objRef);
							moc.Id = sm.GetObjectId(dsRow, 0);
							moc.Name = dsRow.GetCombinedString(0, sm.ObjectImageProps.ToCommaString(), " ", true);

							string mess = SolTr.Translate("Monitored Context") + " : ";

							if (sm.ItemDef != null)
							{
								mess = mess + Tr.TranslateMM(sm.ItemDef.Caption);
							}
							else
							{
								mess = mess + Tr.TranslateMM(sm.ContextDef.Caption);
							}

							moc.Values.Add(mess, mocArray);
						}
					}

					//Si cumple con objeto que cumple con momento temporal 
					if (moc != null)
					{
						// An object is reported only if at least one date fell inside the range.
						mocArray.Add(moc);
						moc.ObjectViewLink = CreateObjectViewLink(objRef);
					}

					//Cambio de fila
					dsRow.Rows.Clear();
				}

			}


		}

		protected override string MonitorClassName => "ObjectDateMonitor";

		#region Text templates method
		protected override string GetObjectTextTemplateName()
		{
			return "MonitorObjectDateAlert";
		}

		protected override void GetTextTemplateValues(TextTemplateConverter ttc, MonitorObjectChanges moc)
		{
			base.GetTextTemplateValues(ttc, moc);

			// The template gets its values under Object:PropertyInfo; ChangedValues is always set
			// to empty.
			ttc["Object:ChangedValues"] = "";

			if (moc.Values.Count > 0)
			{
				ttc["Object:PropertyInfo"] = moc.GetChangedValues();
			}
		} 
		#endregion
	}
}
