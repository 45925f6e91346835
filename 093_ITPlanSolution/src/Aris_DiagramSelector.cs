/*
 * Lets a user pick diagram models from a repository reached through an ArisApiManager connection,
 * and turns the chosen models into new ArisDiagramLink instances. Models can be found by a name
 * search shown in a data set or by browsing groups in an explorer tree. OnEnterView must run
 * first: it loads the config and the connection list, and it defaults the cmbConnection context
 * value that the other handlers read. Search rows and tree model nodes both get temporary
 * references from the shared tmpInstId counter and keep their ArisModel in Tag. On a confirmed
 * exit, OnExitView maps the selected references back to those models, replaces the selection with
 * the created links and may register an auto-translation event.
 */
using System;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using PrideRen;
using System.Collections.Generic;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class Aris_DiagramSelector : AlfaExecutable
	{
		private ArisApiConfig config;
		/// <summary>
		/// Class mapping name taken from the activator's globals; stays null when there is no
		/// activator.
		/// </summary>
		private String mappingClass;
		/// <summary>
		/// Last explorer passed to GetExplorerNodes; OnExitView walks its tree for selected models,
		/// and it stays null if no tree nodes were requested.
		/// </summary>
		IAlfaExplorer explorer = null;
		private AlfaDataSet connections;
		/// <summary>
		/// Counts down from -10, so every temporary reference made by this instance is distinct
		/// across both the search data set and the tree, which lets OnExitView match a selection to
		/// exactly one model.
		/// </summary>
		private int tmpInstId = -10;

		public Aris_DiagramSelector() { }

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				config = ArisApiConfig.GetConfig(Cntx);

				connections = GetConnectionsDataSet();
								
				// A connection is defaulted only when none is stored yet and at least one exists,
				// so an earlier choice in the context is kept.
				if(aView.GetCntxRefValue("cmbConnection").IsEmpty && connections.Count > 0)
					aView.PutCntxValue("cmbConnection", new AlfaRefValue(connections[0].Reference));

				if (aView.SelectorInfo.Activator != null)
					mappingClass = aView.SelectorInfo.Activator.Globals["ArisClassMapping"] as String;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}



		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetConnections(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaDataSet dset = connections;

				// The same cached data set is handed out on every call, so the old selection mark
				// is cleared before the current connection is marked.
				dset.ClearSelect();

				AlfaReference aConn = aView.GetCntxRefValue("cmbConnection");
				dset.Select(aConn, true);

				aCtrl.DataSet = dset;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void GetDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Cleared first, so an empty search, a missing connection or an exception leaves
				// no stale result list.
				anObject.DataSet = null;

				string sSearch = Cntx.GetStrValue(anObject.ContextInstance, "SearchString").Trim();
				if (String.IsNullOrEmpty(sSearch))
					return;

				
				AlfaReference db_conn = anObject.View.GetCntxRefValue("cmbConnection");
				if (db_conn.IsEmpty)
					return;


				ArisApiManager manager = new ArisApiManager(Cntx, config);
				manager.InitConnection(db_conn);
				// The inner try/finally releases the connection on every path, including the early
				// return when no models are found.
				try
				{
					bool more;
					ArisClassMapping mapping = manager.Connection.FindClassMappingByName(mappingClass);
					List<ArisModel> models = manager.FindModelsByName(sSearch, mapping, out more);
					if (models == null || models.Count == 0)
					{
						anObject.CaptionBarString = SolTr.Translate("No models have been found.");
						return;
					}
					models.Sort();

					AlfaDataSet dset = Cntx.CreateDataSet();

					dset.AddColumn("NAME", AlfaValueType.String, true);
					dset.AddColumn("DESCR", AlfaValueType.Text, true);
					dset.AddColumn("TYPE", AlfaValueType.String, true);

					int classId = Cntx.GetClassId("ArisDiagramLink");
					
					for (int i = 0; i < models.Count; i++)
					{
						dset.AddEmptyRow();
						// Each row gets a fresh temporary reference and keeps its model in Tag;
						// GetDataSetSelectedModels maps selected rows back through this Tag.
						dset[i].Reference = new AlfaReference(classId, tmpInstId--, 0);
						dset[i].Tag = models[i];

						string val = models[i].Attrs["AT_NAME"] as String;
						if (!String.IsNullOrEmpty(val))
							dset.PutValue(i, "NAME", val);
						val = models[i].Attrs["AT_DESC"] as String;
						if (!String.IsNullOrEmpty(val))
							dset.PutValue(i, "DESCR", val);
						// The type column prefers the model's type name and falls back to a name
						// derived from the type number; if both are empty the cell stays unset.
						val = models[i].TypeName;
						if (!String.IsNullOrEmpty(val))
							dset.PutValue(i, "TYPE", val);
						else
						{
							val = models[i].TypeNum;
							if (!String.IsNullOrEmpty(val))
								dset.PutValue(i, "TYPE", ArisHelper.GetTypeName(models[i].TypeNum));
						}
					}
					dset.Info = new AlfaDataSetInfo();
					dset.Info.CreateColInfo(SolTr.Translate("Model Name"), dset.GetColIndex("NAME"));
					dset.Info.CreateColInfo(SolTr.Translate("Model Description"), dset.GetColIndex("DESCR"));
					dset.Info.CreateColInfo(SolTr.Translate("Model Type"), dset.GetColIndex("TYPE"));

					anObject.DataSet = dset;

					if (!more)
						anObject.CaptionBarString = String.Format(SolTr.Translate("More than {0} models have been found. Please redefine your search criteria"), models.Count);
					else
						anObject.CaptionBarString = String.Format(SolTr.Translate("{0} models have been found."), models.Count);


				}
				finally { manager.ReleaseConnection(); }

			}
			catch (Exception ex) { anObject.CaptionBarException = ex; }
		}



		[AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
		public virtual void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			// Kept so that OnExitView can search this tree for selected model nodes.
			explorer = anExplorer;

			
			AlfaReference db_conn = AlfaReference.Empty;
			// The connection is read from the presentation object's view; with another explorer
			// type or no presentation object, no nodes are produced.
			if (anExplorer is AlfaExplorer)
			{
				AlfaExplorer aExp = anExplorer as AlfaExplorer;
				if(aExp.PresentationObject != null)
					db_conn = aExp.PresentationObject.View.GetCntxRefValue("cmbConnection");
			}

			if (db_conn.IsEmpty)
				return;
			

			ArisApiManager manager = new ArisApiManager(Cntx, config);
			manager.InitConnection(db_conn);

			try
			{
				ArisClassMapping mapping = manager.Connection.FindClassMappingByName(mappingClass);
				


				String aGuid = "";
				// Level 0 lists the main group's contents; a deeper node expands the ArisGroup
				// stored in its Tag when it was created.
				if (aNode.Level == 0)
				{
					aGuid = manager.GetMainGroupGuid();
				}
				else
				{
					ArisGroup grp = aNode.Tag as ArisGroup;
					if (grp != null)
						aGuid = grp.ArisGuid;
				}

				if (!String.IsNullOrEmpty(aGuid))
				{
					int classId = Cntx.GetClassId("ArisDiagramLink");

					List<ArisGroup> subGrps = new List<ArisGroup>();
					List<ArisModel> subModels = new List<ArisModel>();
					manager.GetSubGroupsAndModels(aGuid, subGrps, subModels);

					subGrps.Sort();
					subModels.Sort();

					for (int i = 0; i < subGrps.Count; i++)
					{
						ArisGroup aGrp = subGrps[i];
						String nodeName = aGrp.Attrs["AT_NAME"] as String;
						// Groups without a name are skipped and never appear in the tree.
						if (!String.IsNullOrEmpty(nodeName))
						{
							IAlfaExplNode subNode = aNode.CreateNode(nodeName);
							subNode.Tag = aGrp;
							subNode.CanHaveNodes = true;
							subNode.Picture = "ARIS_GROUP";
						}
					}

					// Diagram types allowed by the class mapping; an empty list, from no mapping
					// or no model links, means no type filtering.
					AlfaStrArray diagTypes = new AlfaStrArray();
					if (mapping != null)
					{
						for (int i = 0; i < mapping.ModelLinks.Count; i++)
							diagTypes.Add(mapping.ModelLinks[i].DiagramType);
					}

					for (int i = 0; i < subModels.Count; i++)
					{
						ArisModel aMod = subModels[i];
						String diagName = aMod.Attrs["AT_NAME"] as String;
						if (!String.IsNullOrEmpty(diagName))
						{
							
							// filter the models according to the model links
							if (!String.IsNullOrEmpty(aMod.TypeNum))
							{
								// Models whose type number is not allowed are dropped; models
								// without a type number are never filtered out.
								if (diagTypes.Count > 0 && !diagTypes.Contains(aMod.TypeNum))
									continue;
								// The derived name is appended only when TypeName is empty, and
								// the check below appends TypeName only when it is set, so a label
								// gets at most one bracketed type.
								if (String.IsNullOrEmpty(aMod.TypeName))
									diagName += " [" + ArisHelper.GetTypeName(aMod.TypeNum) + "]";
							}
							if (!String.IsNullOrEmpty(aMod.TypeName))
								diagName += " [" + aMod.TypeName + "]";
							
							// Records the parent group so OnExitView can store its GUID on the
							// link; when the parent's Tag is not an ArisGroup, Group becomes null.
							aMod.Group = aNode.Tag as ArisGroup;

							IAlfaExplNode subNode = aNode.CreateNode(diagName);
							subNode.Tag = aMod;
							subNode.CanHaveNodes = false;
							subNode.Picture = "ARIS_DIAGRAM";
							subNode.Reference = new AlfaReference(classId, tmpInstId--, 0);
						}
					}
				}

			}
			catch (Exception ex)
			{
				((AlfaExplorer)anExplorer).PresentationObject.CaptionBarException = ex;
			}
			finally { manager.ReleaseConnection(); }
			



		}


		/// <summary>
		/// Returns the trimmed context string for the control, or an empty string when it is null.
		/// </summary>
		protected String GetControlValue(AlfaView aView, String aCtrlName)
		{
			String res = aView.GetCntxStrValue(aCtrlName);
			if (res == null)
				return "";
			else
				return res.Trim();
		}

		[AlfaMethod("ViewHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, Boolean bRes)
		{
			// Only a confirmed exit creates links; a cancelled exit leaves the selection as it
			// was.
			if (!bRes)
				return;

			try
			{
				AlfaRefArray sel = aView.SelectorInfo.Selection;

				if (sel.Count == 0)
					return;

				AlfaReference db_conn = aView.GetCntxRefValue("cmbConnection");
				if (db_conn.IsEmpty)
					return;

				List<ArisModel> models = new List<ArisModel>();
				// Selected references may come from the search grid, the tree or both, and both
				// sources are gathered into one list.
				GetDataSetSelectedModels(aView, sel, models);

				if (explorer != null)
				{
					AlfaExplorer aExp = explorer as AlfaExplorer;
					GetTreeSelectedModels((AlfaExplNode)aExp.RootNode, sel, models);
				}

				// The temporary references are replaced by the new link references; if no models
				// matched, the selection stays empty.
				sel.Clear();

				if (models.Count > 0)
				{
					// All links are created in one transaction, and bRes1 turns true only after
					// every model is processed, so EndTransaction receives false if any model
					// fails.
					Cntx.StartTransaction();
					
					Boolean bRes1 = false;

					ArisApiManager manager = new ArisApiManager(Cntx, config);
					manager.InitConnection(db_conn);

					try
					{
						foreach (ArisModel aMod in models)
						{
							AlfaInstance link = Cntx.CreateInstance("ArisDiagramLink");
							sel.Add(link.Reference);

							manager.FillDiagramLinkProperties(link, aMod);
							link.PutValue("ARIS_GUID", aMod.ArisGuid);
							link.PutValue("ARIS_TYPE", aMod.TypeNum);
							link.PutValue("ARIS_TYPE_NAME", aMod.TypeName);
							link.PutValue("ARIS_DBCONNECTION", db_conn);
							if(aMod.Group != null)
								link.PutValue("ARIS_GROUP", aMod.Group.ArisGuid);
						}

						bRes1 = true;
					}
					finally
					{
						manager.ReleaseConnection();
						Cntx.EndTransaction(bRes1);
					}


				}

				string autoTranslateClass = "ArisDiagramLink";
				// This runs whether or not links were created; the event gets its own transaction,
				// and a failure to register it is only logged, not shown in the view.
				if (AlfaTranslationServiceInfo.GenerateAutoTranslateClassEvent(Cntx.ModelSource, autoTranslateClass))
				{
					Dictionary<string, string> eventParams = new Dictionary<string, string>();
					eventParams.Add("@ClassName", autoTranslateClass);

					Cntx.StartTransaction();
					Boolean success = false;
					try
					{
						Cntx.ModelSource.EventManager.RegisterEvent("GetAutomatedTranslations_For_Class", AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty,
							eventParams, "", DateTime.MinValue, 0, false, AlfaCore.Events.EventTriggerTypes.BRIRITOR, "", "", null, null);
						success = true;
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Event, ex.Message, ex);
					}
					finally
					{
						Cntx.EndTransaction(success);
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}


		private void GetTreeSelectedModels(AlfaExplNode aNode, AlfaRefArray refs, List<ArisModel> models)
		{

			// A selected node contributes its Tag model and its children are not searched;
			// otherwise the search recurses into the child nodes.
			if (refs.IndexOf(aNode.Reference) != -1)
			{
				ArisModel aMod = aNode.Tag as ArisModel;

				models.Add(aMod);
			}
			else if (aNode.Nodes != null && aNode.Nodes.Count > 0)
			{
				for (int i = 0; i < aNode.Nodes.Count; i++)
					GetTreeSelectedModels(aNode.Nodes[i], refs, models);
			}
		}

		private void GetDataSetSelectedModels(IAlfaView aView, AlfaRefArray refs, List<ArisModel> models)
		{
			// Each row of the dsSimple control whose reference is selected contributes the
			// ArisModel kept in its Tag.
			AlfaDataSet aDset = aView.GetControlDataSet("dsSimple");

			if (AlfaDataSet.IsNullOrEmpty(aDset))
				return;

			for (int i = 0; i < aDset.Count; i++)
			{
				if (refs.Contains(aDset[i].Reference))
					models.Add(aDset[i].Tag as ArisModel);
			}

		}


		private AlfaDataSet GetConnectionsDataSet()
		{
			//get the connections datatset
			string dbcClass = "ARIS_DBConnection";
			// When the class has a release-status definition with non-retired statuses, only
			// connections in those statuses are listed; otherwise every connection is listed.
			AlfaReleaseStatusDef relStat = Cntx.ReleaseStatusManager.GetReleaseStatusDef(dbcClass);
			AlfaSql sqlC = new AlfaSql(dbcClass, "Name,Status", "Name");

			if (relStat != null)
			{
				AlfaStrArray nonRetArr = relStat.GetNonRetiredStatuses();
				if (nonRetArr.Count > 0)
					sqlC.Where = "Status CONTAINSOR '" + nonRetArr.ToCommaString().Replace("'", "''") + "'";
			}

			AlfaDataSet connections = Cntx.GetDataSet(sqlC);
			connections.TranslateMMStrings("Status");
			// The Name column is rewritten as "Name (Status)" after the status is translated, e.g.
			// a connection named Main with status Active shows as Main (Active).
			connections.JoinColumnsFormat("Name,Status", "Name", "{Name} ({Status})");

			return connections;
		}

	}
}
