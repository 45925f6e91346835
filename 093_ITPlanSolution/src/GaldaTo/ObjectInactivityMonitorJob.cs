/*
 * Finds the objects watched by one inactivity monitor that have been neither updated nor reviewed
 * within the monitor's CriticalPeriod days. The last update comes from the audit log when auditing
 * is active; otherwise it is the object's LAST_UPDATE, or CREATION_DATE when that is empty. Each
 * object found goes into the shared mocArray, which the base RunMonitor then mails to listeners,
 * along with its day count and a view link.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
namespace GaldaTo
{
	[AlfaClass("ClassHandler")]
	public class ObjectInactivityMonitorJob : ObjectMonitorJob
	{
		public ObjectInactivityMonitorJob()
		{
		}

		protected override void GetMonitorObjectChanges()
		{
			int criticalPeriod = Cntx.GetIntValue(monitorInst, "CriticalPeriod");

			// int.MinValue is treated as an unset period; a negative period is skipped as well.
			if (criticalPeriod == int.MinValue)
			{
				return;
			}

			if (criticalPeriod < 0)
			{
				return;
			}

			// For example, criticalPeriod 30 gives the day 30 days before today; objects updated
			// or reviewed on or after that day are not reported.
			DateTime minDate = DateTime.Today.AddDays(-criticalPeriod);

			/////////////////////////////
			/// Obtención de objetos obeto de supervisión con la fecha actual
			/////////////////////////////
			AlfaSql s = new AlfaSql("MonitorObjectCopy", "Object,ReviewDate");
			string where = "Monitor Contains '" + this.monitorRef + "'";

			s.Where = where;
			AlfaDataSet dsMonitorObject = Cntx.GetDataSet(s);

			AlfaRefArray monitorObjectRefArray = dsMonitorObject.GetColumnRefArray("Object");
			monitorObjectRefArray.RemoveEmpty();
			monitorObjectRefArray.RemoveDuplications();


			//View the last Audit entry
			AlfaDataSet dsAudit = null;
			// When auditing is off, an empty set makes every audit lookup return -1, so the dates
			// fall back to object properties.
			if (IsAuditActive())
			{
				dsAudit = DBAuditManager.GetObjectsLastUpdate(Cntx.ModelSource, monitorObjectRefArray);
			}
			else
			{
				dsAudit = Cntx.CreateDataSet();
			}

			AlfaStrArray dataColumns = new AlfaStrArray(sm.ContextShowProps);

			// The qualified date columns are added to the query so they can be read back from ds.
			string lastUpdateProp = sm.GetContextQualifiedProperty("LAST_UPDATE");
			string creationDateProp = sm.GetContextQualifiedProperty("CREATION_DATE");
			dataColumns.Adjoin(lastUpdateProp);
			dataColumns.Adjoin(creationDateProp);

			StateMonitorDataInfo stmdi = new StateMonitorDataInfo();

			stmdi.ObjectShowProperties = sm.ObjectShowProps.ToCommaString();
			stmdi.ContextShowProperties = dataColumns.ToCommaString();


			// Construcción manual de filtro de path
			string ids = sm.GetObjectsWhere(monitorObjectRefArray);
			// Limits the query to the monitored objects only.
			stmdi.Where = ids;

			sm.GetData(stmdi);
			if (sm.ErrorState.IsError)
			{
				Cntx.LogWriter.WriteError(sm.ErrorState.Message);
				return;
			}

			if (AlfaDataSet.IsNullOrEmpty(stmdi.DataSet))
			{
				return;
			}

			/////////////////////////////
			/// Relleno de estructura con lo objetos que no cumple el tiempo de inactividad
			/////////////////////////////
			AlfaDataSet ds = stmdi.DataSet;

			string objectImages = sm.ObjectImageProps.ToCommaString();

			for (int i = 0; i < dsMonitorObject.Count; i++)
			{
				// "ObjectView"- En este caso siempre existirá un valor porque en este monitor vigilan objetos activos
				AlfaReference monitoredObject = dsMonitorObject[i].Reference;
				AlfaReference monitoredContext = dsMonitorObject.GetReference(i, "Object");

				if (monitoredContext.IsEmpty)
				{
					continue;
				}

				// Both sets are looked up by the referenced object; -1 means it is absent.
				int objectIndx = ds.Rows.IndexOf(monitoredContext);
				int auditIndx = dsAudit.Rows.IndexOf(monitoredContext);

				if (objectIndx != -1)
				{
					DateTime lastReview = dsMonitorObject.GetDate(i, "ReviewDate");
					DateTime lastUpdate = DateTime.MinValue;

					if (auditIndx != -1)
					{
						lastUpdate = dsAudit.GetDate(auditIndx, "LastUpdate");
					}
					else
					{
						lastUpdate = ds.GetDate(objectIndx, lastUpdateProp);
						if (lastUpdate == DateTime.MinValue)
						{
							lastUpdate = ds.GetDate(objectIndx, creationDateProp);
						}
					}
					//Si lastUpdate = MinDate el activo no ha sido editado.
					// Se agrega si ReviewDate y lastupdate < mindate
					if (lastUpdate != DateTime.MinValue && lastReview < minDate && lastUpdate < minDate)
					{
						MonitorObjectChanges moc = new MonitorObjectChanges(monitoredContext);
						moc.Id = sm.GetObjectId(ds, objectIndx);
						moc.Name = ds.GetCombinedString(objectIndx, objectImages, " ", true);
						// Whole days since the last update; an update 45 days before today gives
						// 45.
						moc.InactivityPeriod = (DateTime.Today - lastUpdate).Days;
						moc.ObjectViewLink = CreateObjectViewLink(monitoredContext);
						mocArray.Add(moc);
					}
				}
			}
		}

		protected override string MonitorClassName => "ObjectInactivityMonitor";

		/// <summary>
		/// Makes RunMonitor stop with an error for context classes that are not audited.
		/// </summary>
		protected override bool TestAuditableClass => true;

		#region Text templates method
		protected override string GetObjectTextTemplateName()
		{
			return "MonitorObjectNotChanged";
		}

		protected override void GetTextTemplateValues(TextTemplateConverter ttc, MonitorObjectChanges moc)
		{
			base.GetTextTemplateValues(ttc, moc);

			ttc["Object:InactivityPeriod"] = moc.InactivityPeriod.ToString();
		} 
		#endregion
	}
}
