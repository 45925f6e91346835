using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
namespace GaldaTo
{
	[AlfaClass("ClassHandler")]
	public class ObjectMonitorJob : AlfaExecutable
	{
		protected AlfaInstance monitorInst;
		protected AlfaReference monitorRef = AlfaReference.Empty;
		protected AlfaStateMonitorDef monitorDef;
		protected StateMonitor sm;
		protected MonitorObjectChangesArray mocArray = new MonitorObjectChangesArray();
		protected string monitorProfileName = "";
		protected DateTime startDate = DateTime.Today;
		protected DateTime dueDate = DateTime.Today;
		protected string frequency = "";
		protected List <string> JobName_OptionalArgValue = new List<string>();

		public ObjectMonitorJob()
		{
		}

		#region Inits
		public virtual bool Init()
		{
			string mess = "";

			// When CheckAuditActive is set and auditing is off, the whole job stops before any
			// monitor is read.
			if (CheckAuditActive && !IsAuditActive())
			{
				mess = string.Format(ITPlanSolution.SolTr.Translate("The audit functionality must be activated for the class {0}."), MonitorClassName);
				Cntx.LogWriter.WriteError(mess);

				return false;
			}

			return true;
		}

		#endregion
		///proto run monitor
		///Se inicializan variables de la clase segÚn las activos de estado que se quiere monitorear 
		///Luego GetMonitorObjectChanges se ejecuta para actualizar el contenido  de MonitorObjectChanges
		///en cada unas de las clases que implementan esta clase
		///Para el histórico de cambios:
		///Regla:Por cada tipo de objeto
		///Se obtiene objetos (activos) afecados por el monitor
		///Se obtienen los campos de fecha que esten siendo monitoreados de un determinado objeto 
		///para los que se aplica el monitor
		///Se arma un filtro en el cual el AND también será el Path de conexión para obtener el campo de interés 
		///La fecha del valor de la propiedad se encuenta en cierto rango de tiempo establecido por el monitor 
		///En caso de que el filtro devuelva algo devuelve un StateMonitor que contine los activos y sus valores.
		///Organización de contenidos:
		///1) Se itinera en todos los StateMonitor y se regristran
		///	1a) Si StateMonitor tiene un solo elemento y su rergistro corresponde al de la regla (activo) 
		///		se registranlas propiedades para ese activo y se rellena MonitorObjectChanges
		///	1b) Si tiene más de dataset se van añadiendo a DataSet y
		///		pasa a la siguiente linea y se aplica la misma lógica  de 1a o 1b (sigue itinerando 
		///		hasta terminar con los elementos de la regla)
		///	1c) Si no cumple con los requisitios descritos en 1a se limpia dataset y pasa a la siguiente linea
		///Resultado: View la clase StateMonitorDataInfo
		///2) Reset el dataset para poder rellenarlo con información de la clase de tipo activo	
		public virtual void Start(AlfaReference aBatchJobRef,string[] args)
		{
			if (!Init())
			{
				return;
			}

			AlfaSql alfaSql = new AlfaSql(MonitorClassName, "");
			alfaSql.Where = "Status like 'Active'";
			AlfaDataSet dsMonitor = Cntx.GetDataSet(alfaSql);
			string mess = string.Format(SolTr.Translate("{0} active monitor(s) of '{1}' have been found"), dsMonitor.Count, MonitorClassName);
			Cntx.LogWriter.WriteInfo(mess);

			LogHelper.WriteDebug(LogSubjects.General, mess);

			int runMonitorCount = 0;

			// Only args[0] is read, and it is split on ';'. A null, empty or whitespace argument
			// leaves the list as it was.
			string JobName_OptionalArgs = args != null && args.Length != 0 ? args[0] : string.Empty;
			if (!string.IsNullOrWhiteSpace(JobName_OptionalArgs))
			{
				JobName_OptionalArgValue = JobName_OptionalArgs.Split(';').ToList();
			}

			for (int i = 0; i < dsMonitor.Count; i++)
			{
				AlfaReference monitorRef = dsMonitor[i].Reference;
				// Each active monitor record is handled on its own; RunMonitor resets monitorDef
				// and mocArray first, so no state carries over from one monitor to the next.
				if (RunMonitor(monitorRef))
				{
					runMonitorCount++;
				}
			}

			mess = string.Format(SolTr.Translate("{0} monitor(s) of '{1}' have been executed"), runMonitorCount, MonitorClassName);
			Cntx.LogWriter.WriteInfo(mess);
		}

		/// <summary>
		/// Procesa el estado de un monitor.
		/// </summary>
		/// <returns>Retorna verdadero si el motor ha sido ejecutado.</returns>
		protected virtual bool RunMonitor(AlfaReference aBatchJobRef)
		{
			// Per-monitor state lives in fields that the subclasses read, so it must be reset for
			// every monitor before GetMonitorObjectChanges runs.
			monitorDef = null;

			mocArray.Clear();
			this.monitorRef = aBatchJobRef;

			this.monitorInst = Cntx.GetInstance(aBatchJobRef);
			if (monitorInst == null)
			{
				return false;
			}

			AlfaReference monitorProfileRef = Cntx.GetRefValue(monitorInst, "Profile");
			monitorProfileName = "";
			if (!monitorProfileRef.IsEmpty)
			{
				monitorProfileName = Cntx.GetStrValue(monitorProfileRef, "NAME");
			}

			IAlfaLogWriter lw = Cntx.LogWriter;

			// Se calcula la próxima ejecución
			this.dueDate = DateTime.Today;

			DateTime endDateOfMonitor = Cntx.GetDateTimeValue(monitorInst, "EndDate");

			// An expired monitor (EndDate before today) is skipped and is not counted as run.
			if (endDateOfMonitor < dueDate)
			{
				return false;
			}

			this.startDate = Cntx.GetDateTimeValue(monitorInst, "StartDate");

			this.frequency = Cntx.GetStrValue(monitorInst, "Frequency");

			// The monitor runs only when the next execution date worked out from StartDate and
			// Frequency is exactly today; on any other day it returns false.
			DateTime calculatedDatePreExecution = MonitorManager.GetNextExecutionDate(startDate, frequency);

			if (calculatedDatePreExecution != dueDate)
			{
				return false;
			}

			// A monitor with no listeners is skipped before StateMonitor is built, so no query
			// runs with nobody to mail.
			AlfaRefArray listeners = Cntx.GetRefArrayValue(monitorInst, "Listeners");
			if (listeners.Count == 0)
			{
				return false;
			}

			string monitorName = Cntx.GetStrValue(monitorInst, "Name");

			//*** START MONITOR EXECUTION ***

			this.sm = new StateMonitor(Cntx.ModelSource, this.monitorRef);
			try
			{
				sm.Init();
			}
			catch (Exception initExcep)
			{
				Cntx.LogWriter.WriteError(initExcep.Message);

				// From here on the monitor counts as executed (true) even when it stops early, so
				// runMonitorCount also counts runs that failed or sent nothing.
				return true;
			}


			if (sm.ContextDef == null)
			{
				return true;
			}

			if (TestAuditableClass)
			{
				AlfaClass cl = Cntx.FindClassByName(sm.ContextClassName);
				if (cl != null && !cl.Audit)
				{
					string mess = "--- Monitor: " + monitorName + " : " + SolTr.Translate("The object class '{0}' has not been configured to be audited. Therefore, objects in this object class cannot be monitored");
					mess = string.Format(mess, CommonUtil.GetClassTrCaption(Cntx, sm.ContextClassName));
					lw.WriteError(mess);
					return true;
				}
			}

			// Subclasses fill mocArray here. An empty result sends no mail.
			GetMonitorObjectChanges();

			if (mocArray.Count == 0)
			{
				return true;
			}

			PersonInfoArray personInfoArray = PersonManager.GetPersonInfo(Cntx, listeners);
			string senderEMail = PersonManager.CreateSystemPersonInfo(Cntx, "MonitorManager").EMail;

			string textTemplate = GetObjectTextTemplateName();
			if (textTemplate == "")
			{
				return true;
			}

			TextTemplateConverter ttc = new TextTemplateConverter(Cntx.ModelSource, textTemplate);

			for (int i = 0; i < personInfoArray.Count; i++)
			{
				PersonInfo pi = personInfoArray[i];
				string receiverMail = pi.EMail;

				// The same converter is reused for every listener; the locale and the template
				// values are set again for each message, so nothing from the previous person is
				// carried into the next one.
				ttc.SetLocale(pi.Locale);
				string emailMessage = "";

				for (int j = 0; j < mocArray.Count; j++)
				{
					MonitorObjectChanges moc = mocArray[j];

					GetTextTemplateValues(ttc, moc);
					ttc.AddObjectPrefix(moc.Reference, "Object");
					ttc.AddObjectPrefix(pi.Reference, "Person");

					string textMess = ttc.Convert();

					// Each object's text is separated by one blank line. Example: 3 changes give
					// text1\n\ntext2\n\ntext3.
					if (j > 0)
					{
						emailMessage += "\n\n";
					}
					emailMessage += textMess;
				}

				string emailSubject = ttc.Caption + " (" + monitorName + ")";


				// A mail failure is only logged and the loop carries on. The "email has been sent"
				// info line below is written even when sending failed.
				try
				{
					Cntx.SendMail("", senderEMail, receiverMail, emailSubject, emailMessage, "", "", ttc.IsHtml);
				}
				catch (Exception e)
				{
					if (Cntx.LogWriter != null)
					{
						Cntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + e.Message);
					}

				}

				lw.WriteInfo(SolTr.Translate("--- Monitor: ") + monitorName + " : " +
							 SolTr.Translate("An email has been sent to: ") + pi.Name + SolTr.Translate(" Email:") + receiverMail);

				LogHelper.WriteDebug(LogSubjects.General, SolTr.Translate("--- Monitor: ") + monitorName + " : " +
							SolTr.Translate("An email has been sent to: ") + pi.Name + SolTr.Translate(" Email:") + receiverMail);
			}
			
			return true;
		}

		/// <summary>
		/// Obtiene una indicación de si los registros-auditoría están activos.
		/// </summary>
		protected virtual bool CheckAuditActive => false;

		protected virtual string MonitorClassName => "ObjectMonitor";

		protected virtual bool TestAuditableClass => false;

		#region Logic
		protected virtual string GetObjectTextTemplateName() => "";

		protected virtual void GetMonitorObjectChanges()
		{
		}
		protected virtual void GetTextTemplateValues(TextTemplateConverter ttc, MonitorObjectChanges moc)
		{
			string monitoredClassName = Cntx.GetClassName(moc.Reference);
			ttc["Object:ID"] = moc.Id;
			ttc["Object:Name"] = moc.Name;
			ttc["Object:Image"] = moc.Name;
			ttc["Object:ObjectType"] = CommonUtil.GetClassTrCaption(Cntx, monitoredClassName);
			ttc["Link:ObjectView"] = moc.ObjectViewLink;
		}
		#endregion

		protected bool IsAuditActive()
		{
			// With no Alias, only the model-level audit flag counts; with an Alias, its server
			// option must also be set.
			return Cntx.ModelSource.IsAuditActive && (Cntx.ModelSource.Alias == null || (Cntx.ModelSource.Alias.ServerOptions.Audit));
		}

		#region Links
		public string CreateObjectViewLink(AlfaReference aRef)
		{
			string className = Cntx.ModelSource.GetClassAndStereotypeName(aRef);

			AppBookMark bookMark = new AppBookMark();

			// The link takes the monitor's profile name, which is set in RunMonitor, so it is only
			// correct after RunMonitor has set that field for the current monitor.
			bookMark.Version = 5;
			bookMark.Profile = monitorProfileName;
			bookMark.BookmarkType = BookmarkType.BusinessFunction;
			bookMark.BaseReference = aRef.ToString();
			bookMark.Caption = className;

			string messageXml = bookMark.WriteXml();

			string webMess = AppBookMarkManager.CreateWebMessage(Cntx.ModelSource, "MonitorMessage", messageXml);

			string viewLink = Cntx.ModelSource.CreateExpressViewLink("WorkMessage", webMess);
			
			return viewLink;
		} 
		#endregion

		protected void SetLastExecution()
		{
			AlfaInstance instance = Cntx.GetInstanceForUpdate(monitorRef);
			if (instance != null)
			{
				DateTime now = DateTime.Now;
				instance.PutValue("LastExecution", now);
			}
		}
	}
}
