/*
 * Runs one validation check and a series of design-script migration steps that rewrite model data,
 * mostly through raw SQL sent to Cntx.ModelSource. The check looks at a view definition's embedded
 * presentation controls and adds one row per bad source to an error dataset passed in by the
 * caller. The bulk migrations follow one pattern. They return early when the target already holds
 * data or there is nothing to move, stage rows in GUID-named tables, reserve a block of instance
 * ids, and build each new REFSTR from the class id, the instance id and '-0'. The staging tables
 * are dropped in a finally block. Some steps catch exceptions and only log them at debug level,
 * while the others let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;
using QuanoLix.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using System.Data.Common;
using System.Text;
using AlfaCore.Exceptions;
using Newtonsoft.Json;

namespace ITPlanMigration
{
	public partial class ClassModel_Updater : AlfaExecutable
	{

		/// <summary>
		/// Adds one row per problem to errors, with Error, ObjectType, ObjectName and Path columns,
		/// plus a Comment column for rename mismatches. When the view's owner is a report, the
		/// report is named as the object and the view and control make up the path. Nothing is
		/// thrown.
		/// </summary>
		private void CheckWronglyRenamedEmbeddedObjects(AlfaMMDesignHelper aHelper, AlfaViewDef aViewDef, AlfaDataSet errors)
		{
			// Only controls whose Type is exactly "Presentation" are checked, so a view with none
			// returns at once.
			var embeddedObjects = aViewDef.GetAllControlsAsList().FindAll(poControl => poControl.Type == "Presentation");
			if (embeddedObjects.Count == 0)
			{
				return;
			}
			// The rename check runs only when the view embeds exactly one presentation object and
			// has exactly one such control; in that case the control's Source is expected to equal
			// that object's name.
			if (aViewDef.PresentationObjects.Count == 1 && embeddedObjects.Count() == 1)
			{
				var soControl = embeddedObjects[0];
				var lsSource = soControl.Source;
				AlfaStrArray sa = new AlfaStrArray(lsSource, ':');
				// A source that splits on ':' into exactly two parts with "Report" first, such as
				// "Report:Budget", refers to a report rather than a presentation object, so it is
				// skipped.
				if (sa.Count == 2 && sa[0] == "Report") return;
				var lsPresString = aViewDef.PresentationObjects[0].Name;
				if (lsSource != lsPresString)
				{
					var loReport = aViewDef.OwnerTag as AlfaReport;
					if (loReport != null)
					{
						// For views owned by a report, the two named report sources and custom
						// reports with a blank template never produce a row.
						if (lsSource != "ObjectGridReport" && soControl.Source != "ObjectMatrixDiagramReport" && !(loReport.Type == AlfaReport.Types.Custom && string.IsNullOrWhiteSpace(loReport.Template)))
						{
							errors.AddRow(
								new Dictionary<string, object>
								{
									["Error"] = "Wrong Presentation Source '" + lsSource + "'", ["ObjectType"] = "Report", ["ObjectName"] = loReport.Name, ["Path"] = $"Graphic View '{aViewDef.Name}' Control '{soControl.Name}'", ["Comment"] = "Embedded Presentation Object is '" + lsPresString + "'",
								});
						}
					}
					else
					{
						errors.AddRow(
							new Dictionary<string, object>
							{
								["Error"] = "Wrong Presentation Source '" + lsSource + "'", ["ObjectType"] = "Graphic View", ["ObjectName"] = aViewDef.Name, ["Path"] = "Control '" + soControl.Name + "'", ["Comment"] = "Embedded Presentation Object is '" + lsPresString + "'",
							});
					}
				}
			}

			// A control flagged by the rename check can get a second row here when its source also
			// cannot be found anywhere.
			foreach (var soControl in embeddedObjects)
			{
				// Controls with a blank Source are never reported.
				if (!string.IsNullOrWhiteSpace(soControl.Source))
				{
					AlfaStrArray sa = new AlfaStrArray(soControl.Source, ':');
					if (sa.Count == 2 && sa[0] == "Report") continue;
					// The lookup tries the view's own presentation objects first and then the
					// model-wide definitions, so a source is reported only when neither has it.
					var loPres = aViewDef.PresentationObjects.FindByName(soControl.Source);
					if (loPres == null)
					{
						loPres = Cntx.ModelSource.ViewManager.GetPresentationDef(soControl.Source);
					}
					if (loPres == null)
					{
						var sReport = aViewDef.OwnerTag as AlfaReport;
						if (sReport != null)
						{
							if(soControl.Source != "ObjectGridReport" && soControl.Source != "ObjectMatrixDiagramReport" && !(sReport.Type == AlfaReport.Types.Custom && string.IsNullOrWhiteSpace(sReport.Template)))
							{
								errors.AddRow(
									new Dictionary<string, object>
									{
										["Error"] = "Non-Existing Presentation Source '" + soControl.Source + "'", ["ObjectType"] = "Report", ["ObjectName"] = sReport.Name, ["Path"] = $"Graphic View '{aViewDef.Name}' Control '{soControl.Name}'",
									});
							}
						}
						else
						{
							errors.AddRow(
								new Dictionary<string, object>
								{
									["Error"] = "Non-Existing Presentation Source '" + soControl.Source + "'", ["ObjectType"] = "Graphic View", ["ObjectName"] = aViewDef.Name, ["Path"] = "Control '" + soControl.Name + "'",
								});
						}
					}
				}
			}
		}

		

		/// <summary>
		/// Widens OBJECTNAME to varchar(512) NOT NULL. Any database failure is only logged at debug
		/// level and not rethrown, so the script goes on with later steps.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void IncreaseObjectUserSettingsObjectNameColumn(AlfaMMDesignHelper aHelper)
		{
			try
			{
				var loModelSource = Cntx.ModelSource;
				var lsSql = @"ALTER TABLE ALFA_OBJECTUSERSETTINGS ALTER COLUMN OBJECTNAME varchar(512) NOT NULL";
				loModelSource.DB.ExecuteSql(lsSql);
			}
			catch (Exception e)
			{

				LogHelper.WriteDebug(LogSubjects.Debug, "IncreaseObjectUserSettingsObjectNameColumn " + e.Message);
			}
		}

		/// <summary>
		/// Hands the model source and helper to DTRConfigMigration and runs it; exceptions from it
		/// propagate to the caller.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void MigrateDataTableReports(AlfaMMDesignHelper aHelper)
		{
			var migration = new DTRConfigMigration(Cntx.ModelSource, aHelper);
			migration.RunMigration();
		}

		/// <summary>
		/// Turns Data Workbench usage rows into ALFA_VIEW_CONFIG rows of type 'DataWorkbench'. It
		/// collapses duplicates, assigns new ids, remaps prototype links, renames configs and
		/// patches their XML before the final copy.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void MigrateDataWorkbenchUsage(AlfaMMDesignHelper aHelper)
		{
			const string lcOrgTable = "ALFA_DATAWORKBENCH_USAGE";
			// Each run stages into tables with a fresh GUID suffix, and the finally block drops
			// both tables even when a step throws.
			var lsTempViewConfigTable = "ALFA_VIEW_CONFIG_" + AlfaGuid.New();
			var lsTempDWUsageTable = $"{lcOrgTable}_{AlfaGuid.New()}";
			try
			{
				var loClass = Cntx.ModelSource.FindClassByName("ALFA_VIEW_CONFIG");
				if (loClass != null)
				{
					// Returns when any DataWorkbench config already exists, which stops a second
					// run from inserting duplicates.
					var lsSql = $@"SELECT COUNT(1) AS A_TOTAL FROM ALFA_VIEW_CONFIG WHERE VIEW_TYPE = 'DataWorkbench'";
					var ldsData = Cntx.ModelSource.GetDataSetSql(lsSql);
					var liCount = ldsData.GetInt(0, "A_TOTAL");
					if (liCount > 0)
					{
						return;
					}
					lsSql = $@"SELECT COUNT(1) AS A_TOTAL FROM {lcOrgTable}";
					ldsData = Cntx.ModelSource.GetDataSetSql(lsSql);
					liCount = ldsData.GetInt(0, "A_TOTAL");
					if (liCount > 0)
					{
						string lsSql1 = $@" SELECT U.* INTO {lsTempDWUsageTable} FROM {lcOrgTable} U WHERE DATAWORKBENCH IS NOT NULL";
						Cntx.ModelSource.DB.ExecuteSql(lsSql1);

						// WHERE 1 = 0 copies only the column layout, with no rows: the
						// ALFA_VIEW_CONFIG columns plus OLD_REFSTR and five usage columns.
						string lsSql2 = $@" SELECT C.REFSTR AS OLD_REFSTR, C.*, O.BASECLASS, O.CONFIG_VISUALIZATION, O.CONFIG_PROTOTYPE, O.CONFIG_CONTEXT, O.CONFIG_CONTEXT_REF INTO {lsTempViewConfigTable} FROM ALFA_VIEW_CONFIG C, {lcOrgTable} O WHERE 1 = 0";
						Cntx.ModelSource.DB.ExecuteSql(lsSql2);

						// This delete and the insert after it keep one row per workbench among
						// usage rows that have no owner and no config name. The delete removes all
						// such rows of any workbench that has more than one, and the insert brings
						// back only the row with the highest ALFA_INSTID. For example, rows 5 and
						// 9 of one workbench are both deleted, then row 9 is reinserted.
						string lsSql3 = $@" DELETE FROM {lsTempDWUsageTable} " +
										$@"WHERE REFSTR IN (" +
										$@" 	SELECT U1.REFSTR
FROM {lcOrgTable} U1,
(
	SELECT OWNER, DATAWORKBENCH, CONFIG_NAME, MAX(ALFA_INSTID) ALFA_INSTID
	FROM {lcOrgTable} U
	WHERE DATAWORKBENCH IS NOT NULL
	AND CONFIG_NAME IS NULL AND OWNER IS NULL
	GROUP BY OWNER, DATAWORKBENCH, CONFIG_NAME
HAVING COUNT(1) > 1
) T1
WHERE T1.DATAWORKBENCH = U1.DATAWORKBENCH
AND U1.OWNER IS NULL AND U1.CONFIG_NAME IS NULL AND U1.DATAWORKBENCH IS NOT NULL" +
										$@")";
						Cntx.ModelSource.DB.ExecuteSql(lsSql3);

						string lsSql30 = $@"INSERT INTO {lsTempDWUsageTable}
 SELECT U1.* 
FROM {lcOrgTable} U1,
(
 SELECT OWNER, DATAWORKBENCH, CONFIG_NAME, MAX(ALFA_INSTID) ALFA_INSTID
 FROM {lcOrgTable} U
 WHERE DATAWORKBENCH IS NOT NULL
AND CONFIG_NAME IS NULL AND OWNER IS NULL
 GROUP BY OWNER, DATAWORKBENCH, CONFIG_NAME
 HAVING COUNT(1) > 1
) T1
WHERE T1.ALFA_INSTID = U1.ALFA_INSTID";
						Cntx.ModelSource.DB.ExecuteSql(lsSql30);

						lsSql30 = $@"SELECT COUNT(1) AS A_TOTAL FROM {lsTempDWUsageTable}";
						ldsData = Cntx.ModelSource.GetDataSetSql(lsSql30);
						liCount = ldsData.GetInt(0, "A_TOTAL");
						// The code treats the returned id as the first of liCount consecutive ids.
						var liInstId = Cntx.ModelSource.ReserveInstanceId(loClass.Id, liCount);

						// Rows are numbered by ascending ALFA_INSTID, so row n gets instance id
						// liInstId + n - 1. For example, with class 310 and liInstId 5000, the
						// third row gets 5002 and REFSTR "310-5002-0". The inner join to
						// ALFA_DATAWORKBENCH supplies VIEW_NAME and leaves out usage rows whose
						// workbench has no match. OLD_REFSTR keeps the usage REFSTR for the
						// prototype remap.
						var lsSql4 = @$"INSERT INTO {lsTempViewConfigTable} (OLD_REFSTR, REFSTR, INSTGUID, USER_REF, VIEW_NAME, VIEW_TYPE, CONFIG_NAME, CAPTION, DESCRIPTION, VIEW_CONFIG, PRES_OBJ_CONFIG, CREATOR, MANDATEMASK, ALFA_INSTID, CONFIG_PROTOTYPE, CONFIG_CONTEXT, CONFIG_CONTEXT_REF, BASECLASS, CONFIG_VISUALIZATION)
 SELECT U.REFSTR AS OLD_REFSTR, CONCAT(CONCAT(CONCAT({loClass.Id},'-'), ({liInstId}+U.ROWNUMBER-1)), '-0') AS REFSTR, U.INSTGUID, OWNER, " +
						           $" W.NAME, 'DataWorkbench', CONFIG_NAME, CONFIG_NAME, CONFIG_COMMENT, NULL, U.XMLDEF, NULL, U.MANDATEMASK, ({liInstId}+U.ROWNUMBER-1) AS ALFA_INSTID, U.CONFIG_PROTOTYPE, U.CONFIG_CONTEXT, U.CONFIG_CONTEXT_REF, U.BASECLASS, U.CONFIG_VISUALIZATION " +
						           $@" FROM (SELECT ROW_NUMBER() OVER(ORDER BY ALFA_INSTID ASC) AS ROWNUMBER, DWU.*
     FROM {lsTempDWUsageTable} DWU
     ) U
   , ALFA_DATAWORKBENCH W
 WHERE W.REFSTR = U.DATAWORKBENCH";
						Cntx.ModelSource.DB.ExecuteSql(lsSql4);
					

					// CONFIG_PROTOTYPE still holds a usage REFSTR, so this maps it to the new
					// REFSTR of that row through OLD_REFSTR. It becomes NULL when the prototype
					// row was not staged. It has to follow the full insert so that every target
					// row exists.
					string lsSql5 = @$" UPDATE {lsTempViewConfigTable} SET CONFIG_PROTOTYPE = (SELECT TOP 1 REFSTR FROM {lsTempViewConfigTable} T WHERE {lsTempViewConfigTable}.CONFIG_PROTOTYPE = T.OLD_REFSTR) 
" +
                                    $" WHERE CONFIG_PROTOTYPE IS NOT NULL";
					Cntx.ModelSource.DB.ExecuteSql(lsSql5);

					// Modify config names to match new configs (from DataWorkbenchDef class)
					lsSql5 = $" UPDATE {lsTempViewConfigTable} SET CONFIG_NAME = CONCAT('DataWorkbench_c_',CONFIG_NAME) " + 
					         $@"
 WHERE CONFIG_PROTOTYPE IS NULL AND CONFIG_NAME IS NOT NULL AND CONFIG_NAME NOT LIKE 'capi-%'";
					Cntx.ModelSource.DB.ExecuteSql(lsSql5);

					// Rows that have a prototype keep their name unless it starts with 'capi-'.
					// The previous statement skipped 'capi-' names, so no name gets both prefixes:
					// 'Sales' becomes 'DataWorkbench_c_Sales' and 'capi-Sales' becomes
					// 'DataWorkbench_i_Sales'.
					lsSql5 = $" UPDATE {lsTempViewConfigTable} SET CONFIG_NAME = REPLACE(CONFIG_NAME,'capi-','DataWorkbench_i_') " + 
					         $@"
 WHERE CONFIG_NAME LIKE 'capi-%'";
					Cntx.ModelSource.DB.ExecuteSql(lsSql5);

					// Content area JSON that pointed at 'capi-' configs is switched to the new
					// prefix. The match needs exactly one space after the colon, as in
					// "Parameter": "capi-.
					lsSql5 = $@"UPDATE ALFA_CONTENTAREA_USAGE SET CONTENT = REPLACE(CONTENT, '""Parameter"": ""capi-', '""Parameter"": ""DataWorkbench_i_')";
					Cntx.ModelSource.DB.ExecuteSql(lsSql5);

					lsSql5 = $@"UPDATE ALFA_CONTENTAREA_USAGE SET CONTENT = REPLACE(CONTENT, '""ConfigName"": ""capi-', '""ConfigName"": ""DataWorkbench_i_')";
					Cntx.ModelSource.DB.ExecuteSql(lsSql5);

					// The next two statements add attributes to the root DataWorkbenchConfig tag
					// of configs not named 'DataWorkbench_i_%', which relies on the renaming
					// having run first. Card configs get ParentPrototypePerspectiveType first,
					// then BaseClass is placed ahead of it, giving '<DataWorkbenchConfig
					// BaseClass="X" ParentPrototypePerspectiveType="Card" ...'.
					lsSql5 = $@"UPDATE {lsTempViewConfigTable} SET PRES_OBJ_CONFIG = REPLACE(PRES_OBJ_CONFIG,'<DataWorkbenchConfig ','<DataWorkbenchConfig ParentPrototypePerspectiveType=""Card"" ')
" + $" WHERE CONFIG_VISUALIZATION = 'Card'  AND CONFIG_NAME IS NOT NULL  AND CONFIG_NAME NOT LIKE 'DataWorkbench_i_%'";
					Cntx.ModelSource.DB.ExecuteSql(lsSql5);

					lsSql5 = $@"UPDATE {lsTempViewConfigTable} SET PRES_OBJ_CONFIG = REPLACE(PRES_OBJ_CONFIG,'<DataWorkbenchConfig ',CONCAT(CONCAT('<DataWorkbenchConfig BaseClass=""',BASECLASS),'"" '))
" + $" WHERE CONFIG_NAME IS NOT NULL  AND CONFIG_NAME NOT LIKE 'DataWorkbench_i_%'";
					Cntx.ModelSource.DB.ExecuteSql(lsSql5);

					// The remapped CONFIG_PROTOTYPE goes into PARENT_REP_ITEM, and CONT_REP_ITEM
					// is 1 for names matching 'Prototype_%' and 0 for all others.
					lsSql4 = $@" INSERT INTO ALFA_VIEW_CONFIG (REFSTR, INSTGUID, USER_REF, VIEW_NAME, VIEW_TYPE, CONFIG_NAME, CAPTION, DESCRIPTION, VIEW_CONFIG, PRES_OBJ_CONFIG, CREATOR, MANDATEMASK, ALFA_INSTID, PARENT_REP_ITEM, CONT_REP_ITEM ) 
 SELECT REFSTR, INSTGUID, USER_REF, VIEW_NAME, VIEW_TYPE, CONFIG_NAME, CAPTION, DESCRIPTION, VIEW_CONFIG, PRES_OBJ_CONFIG, CREATOR, MANDATEMASK, ALFA_INSTID, CONFIG_PROTOTYPE, CASE WHEN CONFIG_NAME LIKE 'Prototype_%' THEN 1 ELSE 0 END  FROM {lsTempViewConfigTable}";
					Cntx.ModelSource.DB.ExecuteSql(lsSql4);
						
						// This update covers the whole of ALFA_VIEW_CONFIG, not only migrated
						// rows: every View or Report config with a creator and a name gets
						// CONT_REP_ITEM = 1.
						lsSql5 = "UPDATE ALFA_VIEW_CONFIG SET CONT_REP_ITEM = 1 WHERE CREATOR IS NOT NULL AND CONFIG_NAME IS NOT NULL AND VIEW_TYPE IN ('View','Report')";
						Cntx.ModelSource.DB.ExecuteSql(lsSql5);
					}
				}

			}
			finally
			{
				Cntx.ModelSource.DB.DeleteTableIfExists(lsTempDWUsageTable);
				Cntx.ModelSource.DB.DeleteTableIfExists(lsTempViewConfigTable);
			}
		}
		

		

		/// <summary>
		/// Fills ALFA_INDICATOR_SCAN with one row per indicator object, taking the object's REFSTR,
		/// its UPDATETIME as the last scan and its INSTGUID. It runs only when the class exists and
		/// its table is empty.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void MigrateAlfaIndicatorScan(AlfaMMDesignHelper aHelper)
		{
			string? lsTempTable = "";
			try
			{
				var loClass = Cntx.ModelSource.FindClassByName("ALFA_INDICATOR_SCAN");
				if (loClass == null) return;
				var lsSql = $@"SELECT COUNT(1) AS A_TOTAL FROM {loClass.DBTableName}";
				var ldsData = Cntx.ModelSource.GetDataSetSql(lsSql);
				var liCount = ldsData.GetInt(0, "A_TOTAL");
				if (liCount > 0)
				{
					return; // already migrated
				}
				lsTempTable = "TMP_" + AlfaGuid.New();
				Cntx.ModelSource.DB.DeleteTableIfExists(lsTempTable);
				// WHERE 1 = 0 creates the empty staging table, with the three columns' types taken
				// from INDICATOR.
				var lsSql1 = $@" SELECT REFSTR AS OBJECT, UPDATETIME AS LAST_SCAN, INSTGUID INTO {lsTempTable} FROM INDICATOR WHERE 1 = 0 ";
				Cntx.ModelSource.DB.ExecuteSql(lsSql1);
				// Listed classes that are missing from the model or have no table are skipped
				// without an error.
				var lsTables = new AlfaStrArray("Indicator,ProjectIndicator,AspectIndicator,ComplianceIndicator,CapabilityIndicator,ServiceLevelIndicator", ",");
				for (var i = 0; i < lsTables.Count; i++)
				{
					var loClass1 = Cntx.ModelSource.FindClassByName(lsTables[i]);
					if (loClass1 != null && !string.IsNullOrEmpty(loClass1.DBTableName))
					{
						lsSql1 = $@"INSERT INTO {lsTempTable} (OBJECT, LAST_SCAN, INSTGUID)
 SELECT REFSTR, UPDATETIME, INSTGUID FROM {loClass1.DBTableName}";
						Cntx.ModelSource.DB.ExecuteSql(lsSql1);
					}
				}

				lsSql = $@"SELECT COUNT(1) AS A_TOTAL FROM {lsTempTable}";
				ldsData = Cntx.ModelSource.GetDataSetSql(lsSql);
				liCount = ldsData.GetInt(0, "A_TOTAL");
				if (liCount > 0)
				{
					// Rows are numbered by ascending OBJECT. For example, liInstId 700 and three
					// rows give ids 700, 701 and 702 and REFSTRs "{class id}-700-0" and so on.
					// MANDATEMASK is fixed at 1.
					var liInstId = Cntx.ModelSource.ReserveInstanceId(loClass.Id, liCount);
					lsSql1 = $@" INSERT INTO {loClass.DBTableName} (REFSTR, INSTGUID, OBJECT, LAST_SCAN, MANDATEMASK, ALFA_INSTID) 
" +
					         $@"  SELECT CONCAT(CONCAT(CONCAT('{loClass.Id}','-'), ('{liInstId}'+U.ROWNUMBER-1)), '-0') AS REFSTR, U.INSTGUID, U.OBJECT, U.LAST_SCAN, 1 AS MANDATEMASK, ('{liInstId}'+U.ROWNUMBER-1) AS ALFA_INSTID" +
					         $@"
 FROM (SELECT ROW_NUMBER() OVER(ORDER BY T.OBJECT ASC) AS ROWNUMBER, T.*
    FROM {lsTempTable} T 
) U";
					Cntx.ModelSource.DB.ExecuteSql(lsSql1);
				}

			}
			finally
			{
				Cntx.ModelSource.DB.DeleteTableIfExists(lsTempTable);
			}
		}

		/// <summary>
		/// Renames the TOTAL_RECORDS marker to &lt;Record Count&gt; inside stored workbench XML.
		/// Errors are logged at debug level and not rethrown.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateDataWorkbenchUsage(AlfaMMDesignHelper aHelper)
		{
			var loModelSource = Cntx.ModelSource;
			try
			{
				var loClass = loModelSource.FindClassByName("ALFA_DATAWORKBENCH_USAGE");
				if (loClass != null)
				{
					// Definitions may hold the marker escaped twice or once, so each form is
					// replaced separately. For example, '&amp;quot;' is the doubly escaped quote.
					var lsSql1 = "UPDATE ALFA_DATAWORKBENCH_USAGE SET XMLDEF = REPLACE(XMLDEF, '&amp;quot;&amp;lt;TOTAL_RECORDS&amp;gt;&amp;quot;', '&amp;quot;&amp;lt;Record Count&amp;gt;&amp;quot;') ";
					lsSql1 += "WHERE XMLDEF LIKE '%&amp;quot;&amp;lt;TOTAL_RECORDS&amp;gt;&amp;quot;%'";
					loModelSource.DB.ExecuteSql(lsSql1);
					lsSql1 = "UPDATE ALFA_DATAWORKBENCH_USAGE SET XMLDEF = REPLACE(XMLDEF, '&quot;TOTAL_RECORDS&quot;', '&quot;&amp;lt;Record Count&amp;gt;&quot;') ";
					lsSql1 += "WHERE XMLDEF LIKE '%&quot;TOTAL_RECORDS&quot;%' ";
					loModelSource.DB.ExecuteSql(lsSql1);
				}
			}
			catch (Exception e)
			{

				LogHelper.WriteDebug(LogSubjects.Debug, "UpdateDataWorkbenchUsage " + e.Message);
			}
		}

		/// <summary>
		/// Any survey object view with a null or empty Profile gets
		/// "Generic_NoReviewNotify_Profile" and is marked Changed. The view manager saves only if
		/// at least one view was set, and errors are only logged.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateSurveyObjectProfileToDefault(AlfaMMDesignHelper aHelper)
		{
			try
			{
				var loModelSource = Cntx.ModelSource;
				var changed = false;
				var lSurveyManager = new SurveyManager(loModelSource);
				var Surveys = lSurveyManager.GetAllSurveys();
				for (var i = 0; i < Surveys.Count; i++)
				{
					for (var j = 0; j < Surveys[i].ObjectViews.Count; j++)
					{
						if (String.IsNullOrEmpty(Surveys[i].ObjectViews[j].Profile))
						{
							Surveys[i].ObjectViews[j].Profile = "Generic_NoReviewNotify_Profile";
							Surveys[i].ObjectViews[j].Changed = true;
							changed = true;
						}
					}
				}
				if (changed)
					Cntx.ModelSource.ViewManager.SaveIntoDatabase();
			}
			catch (Exception e)
			{

				LogHelper.WriteDebug(LogSubjects.Debug, "UpdateSurveyObjectProfileToDefault " + e.Message);
			}
		}
		/// <summary>
		/// Drops ALFA_EMAIL_SENTDATES if it exists; otherwise nothing happens.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void RemoveTable_ALFA_EMAIL_SENTDATES(AlfaMMDesignHelper aHelper)
		{
			Cntx.ModelSource.DB.DeleteTableIfExists("ALFA_EMAIL_SENTDATES");
		}
		/// <summary>
		/// Selects each answer set that still has any answer without a SORTNUMBER. Every answer in
		/// such a set is then renumbered by NAME order, not only the unnumbered ones.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateAnswerSortNum(AlfaMMDesignHelper aHelper)
		{
			//считываем все набора ответов, занчения сортировочных номеров в которых еще не определены
			var query = "SELECT A.ANSWERSET, S.ANSWERSETCATEGORY FROM ANSWER A, ANSWERSET S WHERE A.ANSWERSET = S.REFSTR AND A.SORTNUMBER IS NULL GROUP BY A.ANSWERSET, S.ANSWERSETCATEGORY";
			AlfaDataSet dataset = Cntx.ModelSource.GetDataSetSql(query);
			for (var j = 0; j < dataset.Count; j++)
			{
				var setRef = dataset.GetReference(j, "ANSWERSET");
				var catRef = dataset.GetReference(j, "ANSWERSETCATEGORY");

				//в рамках набора, проставляем значения для сортировочных номеров ответов
				var query2 = "SELECT REFSTR FROM ANSWER WHERE ANSWERSET = '" + setRef.ToString().Replace("'", "''") + "' ORDER BY NAME";
				AlfaDataSet dataset2 = Cntx.ModelSource.GetDataSetSql(query2);
				for (var i = 0; i < dataset2.Count; i++)
				{
					var questRef = dataset2.GetReference(i, "REFSTR");
					var val = (i + 1).ToString();       //обычный номер ответа
					var val2 = val.PadLeft(4, '0');     //цифровой сортировочный номер
					var setId = setRef.InstanceId.ToString().PadLeft(4, '0');     //добавка по ID набора ответов
					var catId = catRef.InstanceId.ToString().PadLeft(4, '0');     //добавка по ID категории вопроса

					// Joins the category id, the set id and the position, each padded to at least
					// four digits. For example, category 7, set 12 and the third answer give
					// "0007" + "0012" + "0003" = "000700120003". PadLeft never truncates, so an id
					// above 9999 makes the key longer.
					var val3 = catId + setId + val2;    //итоговый сортировочный номер, объединить 

					var query3 = $"UPDATE ANSWER SET SORTNUMBER = '{val}', SORTNUMBERNUM = '{val3}' WHERE REFSTR = '{questRef.ToString().Replace("'", "''")}'";
					Cntx.ModelSource.DB.ExecuteSql(query3);
				}
			}
		}

		/// <summary>
		/// Numbers question categories, then question sets, then questions, each by NAME. The order
		/// matters because sets read their category's SORTNUMBERNUM and questions read their set's,
		/// and both are written earlier in this method.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateQuestionSortNum(AlfaMMDesignHelper aHelper)
		{
			//считываем категории вопросов, только те для которых еще не определены значения сортировочных номеров
			var query = "SELECT REFSTR FROM QUESTIONSETCATEGORY WHERE SORTNUMBER IS NULL ORDER BY NAME";
			AlfaDataSet dataset = Cntx.ModelSource.GetDataSetSql(query);
			// Positions count only the categories still lacking a SORTNUMBER and start at 1 in
			// each run.
			for (var j = 0; j < dataset.Count; j++)
			{
				var catRef = dataset.GetReference(j, "REFSTR");
				var val = (j + 1).ToString();       //обычный номер категории
				var val2 = val.PadLeft(4, '0');     //цифровой сортировочный номер

				var val3 = $"UPDATE QUESTIONSETCATEGORY SET SORTNUMBER = '{val}', SORTNUMBERNUM = '{val2}' WHERE REFSTR = '{catRef.ToString().Replace("'", "''")}'";
				Cntx.ModelSource.DB.ExecuteSql(val3);
			}
		
			//считываем наборы вопросов, только те для которых еще не определены значения сортировочных номеров
			var query2 = "SELECT QS.QUESTIONSETCATEGORY, QSC.SORTNUMBERNUM FROM QUESTIONSET QS, QUESTIONSETCATEGORY QSC WHERE QSC.REFSTR = QS.QUESTIONSETCATEGORY AND QS.SORTNUMBER IS NULL GROUP BY QS.QUESTIONSETCATEGORY, QSC.SORTNUMBERNUM ";
			AlfaDataSet dataset2 = Cntx.ModelSource.GetDataSetSql(query2);
			for (var j = 0; j < dataset2.Count; j++)
			{
				var setRef = dataset2.GetReference(j, "QUESTIONSETCATEGORY");
				var setVal = dataset2.GetString(j, "SORTNUMBERNUM");

				//в рамках набора проставляем сортировочные номера
				var query3 = "SELECT REFSTR FROM QUESTIONSET WHERE QUESTIONSETCATEGORY = '" + setRef.ToString().Replace("'", "''") + "' ORDER BY NAME";
				// Every set in the category is renumbered, not only those without a SORTNUMBER.
				// Each key extends the category key: category "0002" and the second set give
				// "00020002".
				AlfaDataSet dataset3 = Cntx.ModelSource.GetDataSetSql(query3);
				for (var i = 0; i < dataset3.Count; i++)
				{
					var questRef = dataset3.GetReference(i, "REFSTR");
					var val = (i + 1).ToString();   //обычный номер набора вопросов
					var val2 = val.PadLeft(4, '0');		//цифровой сортировочный номер для набора вопросов
					var val3 = setVal + val2;           //итоговый сортировочный номер

					var val4 = $"UPDATE QUESTIONSET SET SORTNUMBER = '{val}', SORTNUMBERNUM = '{val3.Replace("'", "''")}' WHERE REFSTR = '{questRef.ToString().Replace("'", "''")}'";
					Cntx.ModelSource.DB.ExecuteSql(val4);
				}
			}

			//считываем вопросы, только те для которых еще не определены значения сортировочных номеров
			var query4 = "SELECT Q.QUESTIONSET, QS.SORTNUMBERNUM FROM QUESTIONSET QS, QUESTION Q WHERE QS.REFSTR = Q.QUESTIONSET AND Q.SORTNUMBER IS NULL GROUP BY Q.QUESTIONSET, QS.SORTNUMBERNUM ";
			AlfaDataSet dataset4 = Cntx.ModelSource.GetDataSetSql(query4);
			for (var j = 0; j < dataset4.Count; j++)
			{
				var setRef = dataset4.GetReference(j, "QUESTIONSET");
				var setVal = dataset4.GetString(j, "SORTNUMBERNUM");

				var query5 = "SELECT REFSTR FROM QUESTION WHERE QUESTIONSET = '" + setRef.ToString().Replace("'", "''") + "' ORDER BY NAME";
				// Each question gets its set's key plus its own four-digit position: set
				// "00020002" and the third question give "000200020003".
				AlfaDataSet dataset5 = Cntx.ModelSource.GetDataSetSql(query5);
				for (var i = 0; i < dataset5.Count; i++)
				{
					var questRef = dataset5.GetReference(i, "REFSTR");
					var val = (i + 1).ToString();       //обычный номер вопроса
					var val2 = val.PadLeft(4, '0');		//цифровой сортировочный номер для вопроса проставляем
					var val3 = setVal + val2;           //итоговый сортировочный номер

					var val4 = $"UPDATE QUESTION SET SORTNUMBER = '{val}', SORTNUMBERNUM = '{val3.Replace("'", "''")}' WHERE REFSTR = '{questRef.ToString().Replace("'", "''")}'";
					Cntx.ModelSource.DB.ExecuteSql(val4);
				}
			}
		}

	}
}
