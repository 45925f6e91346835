/*
 * Design-script migrations, each a class whose methods are bound to "OnExecuteDesignScript" and do
 * one data or metadata upgrade. They convert notification captions to serialized formatted text,
 * give organization units a default object state, and add a usage record per report. They also
 * copy a restriction flag out of report XML into a column, delete orphan offline results and add
 * layout buttons to node-arc reports. Only MoveRestrictedFieldToAlfaReports keeps state between
 * calls: its check must run before its move, or the move does nothing.
 */
using System;
using System.Data;
using AlfaCore;
using ITPlanSolution;
using System.Linq;
using QuanoLix.TextFormatting;
using QuanoLix;
using ZendeLin;
using Newtonsoft.Json;
using System.Text;

namespace ITPlanMigration
{
	#region Notification_Migration

	[AlfaClass("ScriptHandler")]
	public class Notification_Migration : AlfaExecutable
	{
		#region Migration

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void MigrateEventNotificationTextToTextModel(AlfaMMDesignHelper aHelper)
		{
			// Reads only the CAPTION column, so index 0 below is the caption.
			var query = new AlfaSql("USER_NOTIFICATION_ITEM", "CAPTION");
			var ms = aHelper.MS;
			var set = ms.GetDataSet(query);

			foreach (var row in set.Rows)
			{
				var text = row.GetString(0, false);

				if (string.IsNullOrEmpty(text))
					continue;

				// Text starting with a brace is test-parsed as FormattedText; the error handler
				// clears the flag and marks the error handled so parsing does not throw. Captions
				// that parse are already in the new model and are skipped.
				if (text.StartsWith('{'))
				{
					var isSerializedJson = true;

					var settings = new JsonSerializerSettings {
						Error = (sender, args) => {
							isSerializedJson = false;
							args.ErrorContext.Handled = true;
						}
					};

					JsonConvert.DeserializeObject<FormattedText>(text, settings);

					if (isSerializedJson)
						continue;
				}

				// Plain text is wrapped as unformatted FormattedText and serialized; single quotes
				// are doubled because the value goes inside a SQL string literal, e.g. it's
				// becomes it''s.
				var serializedText = JsonUtils.SerializeObject(FormattedText.FromUnformattedString(text), false, false);
				serializedText = serializedText.Replace("'", "''");

				// One update per converted row, keyed by that row's reference.
				var sql = new AlfaUpdateSql("USER_NOTIFICATION_ITEM") {
					Where = $"{"REFSTR"} = {row.Reference.ToSqlString()}",
					Update = $"{"CAPTION"}='{serializedText}'",
				};

				ms.ExecuteCommandSqlDirect(sql);
			}
		}

		#endregion
	}

	#endregion

	#region OrgaUnitMigration

	[AlfaClass("ScriptHandler")]
	public class OrgaUnitMigration : AlfaExecutable
	{
		#region Script

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void SetInitialObjectState(AlfaMMDesignHelper aHelper)
		{
			var ms = aHelper.MS;
			var success = false;

			// success is set only after the update and the log line, so an exception leaves it
			// false when EndTransaction runs in finally.
			ms.Context.StartTransaction();

			try {

				var objectState = "Active";

				// Only rows whose ObjectState is NULL change, so existing states are kept and a
				// rerun changes nothing more.
				var query = new AlfaUpdateSql("OrgaUnit") {
					Where = $"{"ObjectState"} IS NULL",
					Update = $"{"ObjectState"} = '{objectState}'"
				};

				Cntx.ModelSource.ExecuteCommandSql(query);
				var msg = string.Format(SolTr.Translate("The object state '{0}' has been defined for all organizations that had no object state."), objectState);
				aHelper.DesignManager.Tracer.WriteLogInfo(msg);
				success = true;

			}
			finally {

				ms.Context.EndTransaction(success);

			}

		}

		#endregion
	}

	#endregion

	#region PatchReports

	[AlfaClass("ScriptHandler")]
	public class PatchReports : AlfaExecutable
	{
		#region Migration

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void Patch(AlfaMMDesignHelper aHelper)
		{
			// The first row is taken without a count check, so at least one person must match this
			// user name.
			var query = new AlfaSql("PERSON", "") { Where = "USER_NAME Like 'REPORT.OWNER@CUSTOMER.EXAMPLE'" };
			var person = this.Cntx.GetDataSet(query)[0].Reference;

			var reportsQuery = new AlfaSql("ALFA_REPORT", "");
			var reports = this.Cntx.GetDataSet(reportsQuery);

			Cntx.StartTransaction();
			var success = false;

			try
			{
				// Each report gets a new usage with this owner and type "Included"; existing
				// usages are not checked, so each run adds another per report.
				foreach (var report in reports.Rows.Select(row => row.Reference))
				{
					var reportUsage = this.Cntx.CreateInstance("ALFA_REPORTUSAGE");
					reportUsage.PutValue("OWNER", person);
					reportUsage.PutValue("REPORT", report);
					reportUsage.PutValue("TYPE", "Included");
				}
				success = true;
			}
			finally
			{
				Cntx.EndTransaction(success);
			}
		}

		#endregion
	}
	#endregion

	#region MoveRestrictedFieldToAlfaReports

	[AlfaClass("ScriptHandler")]
	public class MoveRestrictedFieldToAlfaReports : AlfaExecutable
	{
		/// <summary>
		/// Written by the check method and read by the move method.
		/// </summary>
		private bool _needUpgrade;

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void CheckIfRestrictToAdminProfilesAlreadyIn(AlfaMMDesignHelper aHelper)
		{
			var ms = aHelper.MS;
			// The upgrade is needed only when the metadata has no RESTRICTTOADMINPROFILES property
			// on Alfa_Report.
			_needUpgrade = 
				ms.FindPropertyByName("Alfa_Report", "RESTRICTTOADMINPROFILES") == null;
		}

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void DoMoveRestrictedFieldToAlfaReports(AlfaMMDesignHelper aHelper)
		{
			if (!_needUpgrade)
				return;

			var db = aHelper.MS.DB;
			// Casts XMLDEF to XML and sets the bit to 1 only when the first AlfaView's
			// RestrictToAdminProfiles attribute equals 'true', else 0. Only rows with an AlfaView
			// element and a NULL column are touched.
			var cmd =
				db.CreateCommandObject(
					$@"UPDATE {"ALFA_REPORT"} SET {"RESTRICTTOADMINPROFILES"} = 
CAST (CASE WHEN V.value('(/AlfaReport/AlfaView/@RestrictToAdminProfiles)[1]', 'nvarchar(20)') = N'true' THEN 1 ELSE 0
END AS BIT)
FROM {"ALFA_REPORT"} R
INNER JOIN (SELECT {"REFSTR"}, CAST({"XMLDEF"} as XML) V FROM {"ALFA_REPORT"}) T ON T.{"REFSTR"} = R.{"REFSTR"}
WHERE V.exist('/AlfaReport/AlfaView') = 1 AND {"RESTRICTTOADMINPROFILES"} IS NULL");

			// Zero removes the time limit, since the update parses every report's XML.
			cmd.CommandTimeout = 0;
			db.ExecuteNonQuery(cmd);
		}
	}
	#endregion

	#region OfflineExecutionMigration

	[AlfaClass("ScriptHandler")]
	public class OfflineExecutionMigration : AlfaExecutable
	{
		#region Migration

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void CleanupOrphanOfflineResults(AlfaMMDesignHelper aHelper)
		{
			var ms = aHelper.MS;

			// Deletes results whose event has a callback time but whose RESULT_SUCCESS is still
			// NULL.
			string sql =
				$@"DELETE FROM {"ALFA_OFFLINE_EXECUTION_RESULTS"} WHERE {"REFSTR"} IN (
SELECT r.{"REFSTR"}
FROM {"ALFA_OFFLINE_EXECUTION_RESULTS"} r, {"ALFA_EVENT_BUS"} b
WHERE r.{"EVENT_REF"} = b.{"REFSTR"}
	AND b.{"CALLBACK_TIME"} IS NOT NULL
	AND r.{"RESULT_SUCCESS"} IS NULL
	)
";

			try {
				ms.DB.ExecuteSql(sql);
			} catch (Exception e) {
				// A failure is only logged as a warning, so the rest of the design script still
				// runs.
				aHelper.DesignManager.Tracer.WriteLogWarning(SolTr.Translate("Error occurred while cleaning up orphan offline execution results: " + e.Message + "."));
			}
		}

		#endregion
	}
	#endregion

	[AlfaClass("ScriptHandler")]
	public class NodeArcLayoutEditor_Migration : AlfaExecutable
	{

		#region Migration
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateToNodeArcLayoutEditor(AlfaMMDesignHelper aHelper)
		{
			const string buttonToGetName = "ChangeLayout";
			const string buttonToDeleteName = "DeleteLayout";

			var tracer = aHelper.DesignManager.Tracer;

			// The buttons to add come from the resource view definition; if any needed part is
			// missing, nothing is changed.
			AlfaViewDef nodeArcReportViewDef = NodeArcReport.LoadViewDefFromResource();
			if (nodeArcReportViewDef == null) {
				tracer.ReportError("Node-Arc report viewdef has not been found");
				return;
			}

			var presObj = nodeArcReportViewDef.PresentationObjects.OfType<AlfaPresentationDef>().FirstOrDefault();
			if(presObj == null) {
				return;
			}
			var buttonToGet = presObj.Buttons.FindByName(buttonToGetName);
			if (buttonToGet == null) {
				tracer.ReportError("Change Layout button has not been found");
				return;
			}
			var buttonToDelete = presObj.Buttons.FindByName(buttonToDeleteName);
			if (buttonToDelete == null) {
				tracer.ReportError("Delete Layout button has not been found");
				return;
			}

			var mgr = aHelper.MS.ReportManager;
			// Reports are loaded from the database only when the manager holds none.
			if (mgr.Reports.Count == 0)
				mgr.ReadFromDatabase();

			var anyReportChanged = false;

			var aReports = mgr.Reports
				.OfType<AlfaReport>()
				.Where(rep => rep.Type == AlfaReport.Types.Custom && rep.Template == "NodeArcReport");

			// A report is patched only if it has one presentation object with no buttons and a
			// diagram control lacking OnExecuteAction, so patched reports are skipped on rerun. An
			// exception is reported and the loop goes on.
			foreach (var report in aReports) {
				try {
					var viewDef = report.ViewDef;
					if (viewDef == null)
						continue;

					var pOs = viewDef.PresentationObjects;
					if (pOs.Count != 1)
						continue;

					var presObject = pOs[0];
					if (presObject.Buttons.Count > 0)
						continue;

					var diagrctrl = NodeArcReport.GetDiagramControl(report, aHelper.MS);
					if (diagrctrl == null)
						continue;
					if (diagrctrl.FindMethodByType("OnExecuteAction") != null)
						continue;

					diagrctrl.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
					presObject.Buttons.Add(new AlfaButton(buttonToGet));
					presObject.Buttons.Add(new AlfaButton(buttonToDelete));

					report.Changed = true;
					anyReportChanged = true;
				} catch (Exception e) {
					tracer.ReportError(e);
				}
			}

			// Saves once at the end, and only when some report was changed.
			if (anyReportChanged) {
				mgr.SaveIntoDatabase(true);
			}
		}
		#endregion
	}

}
