/*
 * Repairs duplicated diagram object ids in workflow templates, reactivates active design-time
 * templates, and rewrites Workflow and WorkflowStep IDs. UpdateTemplatesDiagramObjectsUniqueId
 * fixes the design-time templates, saves the workflow manager, then passes the fixed templates'
 * references to UpdateRuntimeTemplates. That method gathers the latest runtime template of each
 * and those used by workflows, then fixes their stored XmlDef in one in-memory transaction. The ms
 * field is shared state: each public script assigns it before the private helpers read it.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin;
using PrideRen;
using QuanoLix.Cryptography;

namespace ITPlanMigration
{
	/// <summary>
	/// Executable scripts.
	/// 
	/// Mark class attribute with:
	/// [AlfaClass("ScriptHandler")] and any of the following methods to launch the script from the mdAlfaDesign menu.
	/// [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	/// [AlfaMethod("ScriptHandler","OnTestDesignScript")]
	/// </summary>
	[AlfaClass("ScriptHandler")]
    public class WorkflowMigration : AlfaExecutable
    {
        /// <summary>
        /// Must be set before UpdateTemplateDiagram or ReadWorkflowRuntimeTemplates run, since both
        /// read it.
        /// </summary>
        private AlfaModelSource ms;

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateTemplatesDiagramObjectsUniqueId(AlfaMMDesignHelper aHelper)
		{
			ms = Cntx.ModelSource;
			AlfaWorkflowManager wfm = ms.WorkflowManager;
			// Collects references of design templates whose diagram changed. Empty references are
			// left out so the runtime step never queries for them.
			AlfaRefArray updated = new AlfaRefArray();

			bool wfmUpdated = false;
			for (int i = 0; i < wfm.DesignTimeTemplates.Count; i++)
			{
				AlfaWorkflowTemplate wft = wfm.DesignTimeTemplates[i];
				if (UpdateTemplateDiagram(wft))
				{
					wfm.ChangeObject(wft);
					if(!wft.Reference.IsEmpty)
						updated.Add(wft.Reference);
					wfmUpdated = true;
				}
			}

			// Design templates are saved before any runtime template is touched.
			if (wfmUpdated)
				wfm.SaveIntoDatabase(true);

			UpdateRuntimeTemplates(updated);
		}

		/// <summary>
		/// Returns true only when the diagram held duplicate UniqueIds and the XML was rewritten.
		/// The first object seen with an id keeps it, and each later one with that id gets a fresh
		/// id from GetUniqueId. For objects with ids 5, 7, 5, the third gets a new id. A null or
		/// empty diagram returns false.
		/// </summary>
		private bool UpdateTemplateDiagram(AlfaWorkflowTemplate aTemplate)
		{
			if (!aTemplate.DiagramXml.IsEmptyOrNull())
			{
				Dictionary<int,AlfaDiagramObject> items = new Dictionary<int, AlfaDiagramObject>();
				List <AlfaDiagramObject> updateThese = new List<AlfaDiagramObject>();

				AlfaDiagram diag = new AlfaDiagram(ms.DiagramManager, ms);
				diag.ModelSource = ms;
				diag.ReadXml(aTemplate.DiagramXml);

				foreach (AlfaDiagramObject diagObj in diag.Objects)
				{
					if (items.ContainsKey(diagObj.UniqueId))
					{
						updateThese.Add(diagObj);
					}
					else
					{
						items.Add(diagObj.UniqueId, diagObj);
					}
				}

				if (updateThese.Count > 0)
				{
					foreach (AlfaDiagramObject diagObj in updateThese)
					{
						diagObj.UniqueId = diag.GetUniqueId();
					}

					aTemplate.DiagramXml = diag.ToXmlString();
					return true;
				}
			}
			return false;
		}

		private void UpdateRuntimeTemplates(AlfaRefArray designTemplates)
		{
			if (designTemplates.Count == 0)
				return;
			ms = Cntx.ModelSource;

			// Used as a set: each key maps to itself.
			Dictionary<AlfaReference, AlfaReference> updateDict = new Dictionary<AlfaReference, AlfaReference>();
			foreach (AlfaReference designRef in designTemplates)
			{
				AlfaReference currentRef = ReadCurrentRunTimeTemplate(ms, designRef);
				if(AlfaReference.IsNullOrEmpty(currentRef))
					continue;
				// Adds the latest runtime template of each changed design template.
				updateDict[currentRef] = currentRef;
			}

			// Adds the runtime templates that existing workflows point to.
			ReadWorkflowRuntimeTemplates(designTemplates, updateDict);

			if (updateDict.Count > 0)
			{
				bool endTransaction = false;
				// endTransaction becomes true only after the whole loop finishes, so an exception
				// escaping it passes false to EndInMemoryTransaction.
				ms.StartInMemoryTransaction(true);
				try
				{
					AlfaInstRefArray instances = new AlfaInstRefArray();
					foreach (AlfaReference alfaReference in updateDict.Keys)
					{
						instances.Add(new AlfaInstRef(alfaReference));
					}

					ms.GetInstancesForUpdate(instances);
					foreach (AlfaInstRef instRef in instances)
					{
						// Instances that could not be loaded for update are skipped.
						if (instRef.Instance != null)
						{
							string xmlDef = Cntx.GetStrValue(instRef.Instance, "XmlDef", false);

							AlfaWorkflowTemplate runtimeTemplate = new AlfaWorkflowTemplate();
							// A parse or update failure is logged and swallowed, so the remaining
							// templates are still processed.
							try
							{
								runtimeTemplate.ReadXml("AlfaWorkflowTemplate", xmlDef);
								// The same duplicate-id routine runs on the runtime copy, and
								// XmlDef is written back only if that routine changed it.
								if (UpdateTemplateDiagram(runtimeTemplate))
								{
									xmlDef = runtimeTemplate.WriteXml();
									instRef.Instance.PutValue("XmlDef", xmlDef);
								}
							}
							catch (Exception ex)
							{
								LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
							}
						}
					}
					endTransaction = true;
				}
				finally
				{
					ms.EndInMemoryTransaction(endTransaction);
				}
			}
		}

		private void ReadWorkflowRuntimeTemplates(AlfaRefArray designTemplates, Dictionary<AlfaReference, AlfaReference> updateDict)
		{
			AlfaClass wftClass = ms.FindClassByName("ALFA_WF_RUNTIMETEMPLATE");
			if (wftClass == null)
				return;
			string wftClassDbTable = wftClass.DBTableName;
			// Selects distinct runtime templates that some WORKFLOW row references and whose
			// TEMPLATE is among the changed design templates. The join on WORKFLOWTEMPLATE keeps
			// only those whose design template row exists.
			string sql =
				$@"SELECT DISTINCT {wftClassDbTable}.REFSTR 
								FROM WORKFLOW
								INNER JOIN {wftClassDbTable} ON WORKFLOW.RUNTIMETEMPLATE = {wftClassDbTable}.REFSTR
								INNER JOIN WORKFLOWTEMPLATE on {wftClassDbTable}.TEMPLATE = WORKFLOWTEMPLATE.REFSTR 
								WHERE {wftClassDbTable}.TEMPLATE IN {designTemplates.ToString_NativeSql()}
						";

			AlfaDataSet dataSet = ms.GetDataSetSql(sql);
			if (dataSet.Count == 0)
				return;
			for (int i = 0; i < dataSet.Count; i++)
			{
				AlfaReference wfRuntimeTemplateRef = new AlfaReference(dataSet.GetString(i, "REFSTR"));
				updateDict[wfRuntimeTemplateRef] = wfRuntimeTemplateRef;
			}
		}

		/// <summary>
		/// Returns the runtime template with the highest TimeStamp for the design template. Ties
		/// are broken by the highest ALFA_INSTID, since the first row is taken. Returns null when
		/// the class, the property or any matching row is missing.
		/// </summary>
		private AlfaReference ReadCurrentRunTimeTemplate(AlfaModelSource ms, AlfaReference aDesignTimeRef)
		{
			AlfaClass wftClass = ms.FindClassByName("ALFA_WF_RUNTIMETEMPLATE");
			if (wftClass == null)
				return null;
			AlfaProperty timeStampProp = wftClass.GetProperty("TimeStamp");
			if (timeStampProp == null)
				return null;
			string wftClassDbTable = wftClass.DBTableName;
			string timeStampDbField = wftClass.DBFieldName(timeStampProp);

			string sql =
				$@"SELECT REFSTR FROM {wftClassDbTable}
								 WHERE {timeStampDbField} = (SELECT max({timeStampDbField})
															FROM {wftClassDbTable}
															WHERE TEMPLATE = {aDesignTimeRef.ToSqlString()})
							   AND TEMPLATE = {aDesignTimeRef.ToSqlString()}
								ORDER BY ALFA_INSTID DESC";

			AlfaDataSet dataSet = ms.GetDataSetSql(sql);
			if (dataSet.Count == 0)
				return null;

			return new AlfaReference(dataSet.GetString(0, "REFSTR"));
		}

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void ReactivateTemplates(AlfaMMDesignHelper aHelper)
		{
			ms = Cntx.ModelSource;
			// Reloads from the database so the loop works on the stored templates.
			ms.WorkflowManager.ReadFromDatabase();
			// The same array is passed to every activation call, so whatever it gathers carries
			// over from one template to the next.
			AlfaStrArray usedTemplates = new AlfaStrArray();
			for (int i = 0; i < ms.WorkflowManager.DesignTimeTemplates.Count; i++)
			{
				AlfaWorkflowTemplate template = ms.WorkflowManager.DesignTimeTemplates[i];
				try
				{
					if (template.IsActive)
					{
						// Each active template is set to plan and marked Inactive before it is
						// activated again.
						AlfaWorkflowManager.SetStateToPlan(ms, template.Reference);
						template.State = AlfaWorkflowTemplate.States.Inactive;

						ms.WorkflowManager.ActivateWorkflowTemplateWithUsedTemplates(template, usedTemplates);
					}
				}catch (Exception ex)
				{
					string msg = string.Format("Workflow Activation Error '{0}'", template.Name) + ex.Message;
					aHelper.DesignManager.Tracer.ReportError(msg);
				}
			}
		}

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateWFIDs_TO_71(AlfaMMDesignHelper aHelper)
		{
			ms = Cntx.ModelSource;
			AlfaClass cls = ms.FindClassByName("Workflow");
			if (cls == null)
				return;
			
			AlfaSql alfaSql = new AlfaSql("Workflow", "");
			AlfaDataSet dataSet = ms.GetDataSet(alfaSql);

			AlfaUpdateSql updateSql = new AlfaUpdateSql("Workflow");
			int index = 0;

			while (index < dataSet.Count)
			{
				// Rows are updated in batches of at most 500, each in its own transaction: 1,234
				// rows give batches of 500, 500 and 234.
				int count = Math.Min(dataSet.Count - index, 500);
				bool endTransaction = false;
				ms.DB.StartTransaction();
				try
				{
					for (int i = index; i < index + count; i++)
					{
						AlfaReference reference = dataSet[i].Reference;
						// Apostrophes in the prefix are doubled to keep the SQL literal valid. A
						// null prefix concatenates as empty, giving "-42".
						updateSql.Update = "ID = '" + cls.IDPrefix?.Replace("'", "''") + "-" + reference.InstanceId + "'";
						updateSql.Where = "REFSTR = " + reference.ToSqlString();
						ms.ExecuteCommandSqlDirect(updateSql);
					}
					endTransaction = true;
				}
				finally
				{
					ms.DB.EndTransaction(endTransaction);
				}

				index += count;
			}

			// Same batching for WorkflowStep; Workflow batches are already committed at this
			// point.
			cls = ms.FindClassByName("WorkflowStep");
			if (cls == null)
				return;

			alfaSql = new AlfaSql("WorkflowStep", "");
			dataSet = ms.GetDataSet(alfaSql);

			updateSql = new AlfaUpdateSql("WorkflowStep");
			index = 0;

			while (index < dataSet.Count)
			{
				int count = Math.Min(dataSet.Count - index, 500);
				bool endTransaction = false;
				ms.DB.StartTransaction();
				try
				{
					for (int i = index; i < index + count; i++)
					{
						AlfaReference reference = dataSet[i].Reference;
						updateSql.Update = "ID = '" + cls.IDPrefix?.Replace("'", "''") + "-" + reference.InstanceId + "'";
						updateSql.Where = "REFSTR = " + reference.ToSqlString();
						ms.ExecuteCommandSqlDirect(updateSql);
					}
					endTransaction = true;
				}
				finally
				{
					ms.DB.EndTransaction(endTransaction);
				}

				index += count;
			}
		}
	}
}
