/*
 * Handles diagram events for a handler registered under the "DiagramHandler" name. Each public
 * method carries an AlfaMethod attribute naming the event it answers, and the host calls it with
 * the diagram, its object manager, an editor or an action info. On rescan, Init refreshes the
 * available link classes. OnPostRescan then reloads stored attributes of LocalComponent, BFEvent
 * and BFGateway nodes to set their visibility and icons, before ifdContext checks nodes and links.
 * Creation, duplication, selector and edit events switch on the class name of the affected object
 * and pass the work to DiagramHandlerHelper or to a query built here. The flowClasses list is
 * shared by connection filtering and net generation, and most handlers record exceptions in an
 * ErrorState rather than letting them propagate.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Registers this class under the "DiagramHandler" class name and extends DiagramHandler, whose
    /// Init it overrides and whose SetSqlFilterForConnections it replaces.
    /// </summary>
    [AlfaClass("DiagramHandler")]
    public class ReportDiagramHandler : DiagramHandler
    {
        /// <summary>
        /// Link classes whose connections are restricted to the owning diagram.
        /// SetSqlFilterForConnections and OnGenerateNet both test a connection's LinkClass against
        /// this list, so adding a class name here scopes it in both places at once.
        /// </summary>
        protected AlfaStrArray flowClasses = AlfaStrArray.FromCommaString("BFSequenceFlow,BFMessageFlow,BFAssociation");
        public ReportDiagramHandler()
        {
        }
        #region Diagram
        /// <summary>
        /// Runs when the designer opens. Any exception raised by UpdateActionButtons is stored in
        /// the diagram's ErrorState with AppError.Error instead of escaping to the host.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnStartDesigner")]
        public virtual void OnStartDesigner(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                UpdateActionButtons(aDiagram);
            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Makes flow links among isolated connections match only objects owned by this diagram. A
        /// null cons returns at once, and any object that is not an AlfaIsolatedConnectionsArray is
        /// left untouched.
        /// </summary>
        public override void SetSqlFilterForConnections(AlfaDiagram aDiagram, object cons)
		{
			if (cons == null)
				return;
			#region Process IAlfaConnections, already linked by a link, Visio like behavior
			if (cons is AlfaIsolatedConnectionsArray)
			{
				// Casting to ArrayList lets foreach enumerate the array, and each element is cast
				// to AlfaIsolatedConnections as it is read.
				foreach (AlfaIsolatedConnections cc in (ArrayList)(cons as AlfaIsolatedConnectionsArray))
				{
					if (flowClasses.Contains(cc.LinkClass))
					{
						// Assigns the filter, so any earlier SqlFilter on a matching item is
						// replaced. Items whose LinkClass is not in flowClasses keep whatever
						// filter they already had.
						cc.SqlFilter = " OwnerDiagram = " + aDiagram.Reference.ToSqlString();
					}
				}
			}
			#endregion
		}
        /// <summary>
        /// Runs the base initialization first, then refreshes the available link classes from the
        /// diagram definition. The refresh happens only when ifdContext exists, and because
        /// OnRescan calls Init, every rescan rebuilds that list.
        /// </summary>
        protected override void Init(AlfaDiagram aDiagram)
        {
            base.Init(aDiagram);

            if (ifdContext != null)
                ifdContext.UpdateAvailableLinkClasses(aDiagram.DiagramDef);
        }
        /// <summary>
        /// Re-initializes the handler on a rescan. Init is called through this, so an override in a
        /// subclass takes part, and any failure goes to the diagram's ErrorState.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnRescan")]
        public virtual void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                this.Init(aDiagram);
            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// After a rescan, reloads stored attributes for the node classes the diagram definition
        /// declares, then runs validation. Each Rescan step runs only when DiagramDef is non-null
        /// and contains a node definition of that class, so a diagram type without such nodes
        /// issues no query for them.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnPostRescan")]
        public void OnPostRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                // Nodes and connections are read once from the manager and shared by every step
                // below.
                AlfaDiagramObjectArray nodes = aManager.GetSemanticNodes();
                AlfaDiagramLinkArray cons = aManager.GetConnections();

                if (aDiagram.DiagramDef != null && aDiagram.DiagramDef.Nodes.Find("LocalComponent") != null)
                    RescanLocalComponents(nodes);

                if (aDiagram.DiagramDef != null && aDiagram.DiagramDef.Nodes.Find("BFEvent") != null)
                    RescanEvents(nodes);

                if (aDiagram.DiagramDef != null && aDiagram.DiagramDef.Nodes.Find("BFGateway") != null)
                    RescanGateways(nodes);

                // CheckNodes and CheckLinks run only when ifdContext is present, and only after
                // the visibility and icon updates above have been applied to the same node array.
                if (ifdContext != null)
                {
                    CheckNodes(nodes);
                    CheckLinks(cons);
                }
            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Sets Visible on each LocalComponent node from its stored Stereotype and Visible columns,
        /// then passes each node that ends up visible to ifdContext.CheckLocalComponent. A node
        /// whose reference has no row in the data set keeps its current visibility.
        /// </summary>
        protected void RescanLocalComponents(AlfaDiagramObjectArray nodes)
        {
            AlfaDiagramObjectArray components = GetClassNodes(nodes, "LocalComponent");
            // References are gathered before the empty check. When there are no components, the
            // method returns before any query is made.
            AlfaRefArray objs = GetReferences(components);
            if (components.Count == 0)
                return;
            AlfaStrArray columns = new AlfaStrArray("Stereotype,Visible", ',');
            // Loads both columns for all component references in one GetDataSet call rather than
            // one query per node.
            AlfaDataSet data = base.Cntx.GetDataSet(objs, columns.ToCommaString(), "");
            // LoadClassObjects receives the same references before the loop, ahead of the
            // CheckLocalComponent calls made inside it.
            if (ifdContext != null)
                ifdContext.LoadClassObjects(objs);
            for (int i = 0; i < components.Count; i++)
            {
                var node = (AlfaDiagramUserItem)components[i];
                // IndexOf maps the node's ObjRef to its row in the data set. A result of -1 means
                // no row came back, and that node is skipped.
                int j = data.Rows.IndexOf(node.ObjRef);
                if (j != -1)
                {
                    // A stereotype of exactly "Component Module" forces visible to true whatever
                    // the stored flag says. For example, such a node with Visible false still
                    // shows, while a node with any other stereotype and Visible false is hidden.
                    string stereotype = data.GetString(j, "Stereotype", false);
                    bool visible = true;
                    if (stereotype != "Component Module")
                        visible = data.GetBool(j, "Visible");
                    node.Visible = visible;
                    if (node.Visible && ifdContext != null)
                        ifdContext.CheckLocalComponent(node);
                }
            }
        }
        /// <summary>
        /// Sets the icon of every BFEvent node from the event's stored Trigger value. Nodes are
        /// grouped by reference, so several nodes showing one event share a single row, and each
        /// event is queried once.
        /// </summary>
        protected void RescanEvents(AlfaDiagramObjectArray allNodes)
        {
            int classId = Cntx.GetClassId("BFEvent");
            // Capacity is sized to all nodes as an upper bound, but only BFEvent references are
            // added.
            AlfaRefArray refs = new AlfaRefArray(allNodes.Count);

            Dictionary<AlfaReference, AlfaDiagramUserItemArray> dict = new Dictionary<AlfaReference, AlfaDiagramUserItemArray>();
            for (int i = 0; i < allNodes.Count; i++)
            {
                AlfaDiagramObject node = allNodes[i];
                AlfaReference r = node.ObjRef;
                // Only AlfaDiagramUserItem nodes whose reference has the BFEvent class id qualify.
                // Other node types with that class id are ignored.
                if (r.ClassId == classId && node is AlfaDiagramUserItem)
                {
                    AlfaDiagramUserItemArray list;
                    // The first node seen for a reference adds it to refs and creates its list,
                    // while later nodes with the same reference only join that list, so refs holds
                    // no duplicates. For example, nodes for events A, A and B give refs [A, B],
                    // with lists of two nodes and one node.
                    if (!dict.TryGetValue(r, out list))
                    {
                        refs.Add(r);
                        list = new AlfaDiagramUserItemArray();
                        dict.Add(r, list);
                    }
                    list.Add(node as AlfaDiagramUserItem);
                }
            }

            // Returns without querying when the diagram shows no BFEvent node.
            if (refs.Count == 0)
                return;

            AlfaSelectSql sql = new AlfaSelectSql("BFEvent", refs, "Trigger");
            AlfaDataSet data = Cntx.GetDataSet(sql);

            for (int i = 0; i < data.Count; i++)
            {
                AlfaDiagramUserItemArray list;
                // Rows are matched back to their nodes through the dictionary. A row with no entry
                // is skipped, and nodes whose reference returned no row keep their current icon.
                if (dict.TryGetValue(data[i].Reference, out list))
                {
                    string tngr = data.GetString(i, "Trigger");
                    DiagramHandlerHelper.SetBFEventIcon(list, tngr);
                }
            }
        }
        /// <summary>
        /// Uses the same grouping and single query as RescanEvents, but for BFGateway nodes.
        /// SetBFGatewayIcon chooses each icon from the Type column.
        /// </summary>
        protected void RescanGateways(AlfaDiagramObjectArray allNodes)
        {
            int classId = Cntx.GetClassId("BFGateway");
            AlfaRefArray refs = new AlfaRefArray(allNodes.Count);

            Dictionary<AlfaReference, AlfaDiagramUserItemArray> dict = new Dictionary<AlfaReference, AlfaDiagramUserItemArray>();
            for (int i = 0; i < allNodes.Count; i++)
            {
                AlfaDiagramObject node = allNodes[i];
                AlfaReference r = node.ObjRef;
                // Only AlfaDiagramUserItem nodes with the BFGateway class id are grouped.
                // Duplicates share one list and appear once in refs.
                if (r.ClassId == classId && node is AlfaDiagramUserItem)
                {
                    AlfaDiagramUserItemArray list;
                    if (!dict.TryGetValue(r, out list))
                    {
                        refs.Add(r);
                        list = new AlfaDiagramUserItemArray();
                        dict.Add(r, list);
                    }
                    list.Add(node as AlfaDiagramUserItem);
                }
            }

            // Returns without querying when the diagram shows no BFGateway node.
            if (refs.Count == 0)
                return;

            AlfaSelectSql sql = new AlfaSelectSql("BFGateway", refs, "Type");
            AlfaDataSet data = Cntx.GetDataSet(sql);

            for (int i = 0; i < data.Count; i++)
            {
                AlfaDiagramUserItemArray list;
                if (dict.TryGetValue(data[i].Reference, out list))
                {
                    string type = data.GetString(i, "Type");
                    DiagramHandlerHelper.SetBFGatewayIcon(list, type);
                }
            }
        }

        /// <summary>
        /// Deletes LocalComponent nodes that both have an empty Box and a stored Visible flag of
        /// false, applying the same "Component Module" exception as RescanLocalComponents.
        /// OnGenerateNet calls this after generating a net.
        /// </summary>
        protected virtual void RescanNullSizeLocalComponents(AlfaDiagram aDiagram)
        {
            AlfaDiagramObjectArray nodes = aDiagram.GetSemanticNodes();
            AlfaDiagramObjectArray components = GetClassNodes(nodes, "LocalComponent");
            int i;
            // Iterates backwards so that RemoveAt does not shift indices still to be visited.
            // Afterwards, components holds only nodes whose Box equals AlfaDRect.Empty.
            for (i = components.Count - 1; (i >= 0); i--)
              if ((components[i] as AlfaDiagramNode).Box != AlfaDRect.Empty)
                components.RemoveAt(i);
            // Returns before any query when no empty-box component is left.
            if (components.Count == 0)
                return;
            AlfaRefArray objs = GetReferences(components);
            AlfaStrArray columns = new AlfaStrArray("Stereotype,Visible", ',');
            AlfaDataSet data = Cntx.GetDataSet(objs, columns.ToCommaString(), "");

            AlfaDiagramObjectArray nullSize = new AlfaDiagramObjectArray(components.Count);
            for (i = 0; i < components.Count; i++)
            {
                var node = (AlfaDiagramUserItem)components[i];
                int j = data.Rows.IndexOf(node.ObjRef);
                if (j != -1)
                {
                    string stereotype = data.GetString(j, "Stereotype", false);
                    bool visible = true;
                    // A "Component Module" stereotype counts as visible regardless of the stored
                    // flag, so such nodes are never deleted here.
                    if (stereotype != "Component Module")
                        visible = data.GetBool(j, "Visible");
                    // Only hidden nodes are collected. Nodes without a data row are kept.
                    if (!visible)
                        nullSize.Add(node);
                }
            }
            if (nullSize.Count > 0)
            {
                // The deletion call depends on whether the undo manager is active:
                // RemoveItemsCascade when it is, DeleteItems otherwise. Both receive the same
                // nullSize list.
                if (aDiagram.UndoManager.IsActive)
                    aDiagram.RemoveItemsCascade(nullSize);
                else
                    aDiagram.DeleteItems(nullSize);
            }
        }
        #endregion Diagram

        #region Get Selectors
        /// <summary>
        /// Registered for the OnGetNodeSelector event. Builds a data set of Application objects
        /// related to the diagram's base object, choosing the query by that object's class, and
        /// installs it as a DataSet selector. If the base reference is empty or the chosen branch
        /// loads nothing, data stays null and anInfo is left unchanged.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
        public virtual void OnGetApplicationSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaActionInfo anInfo)
        {
            try
            {
                // An empty base reference leaves nothing to relate applications to, so the
                // selector is not set.
                AlfaReference baseRef = GetBaseRef(aDiagram);
                if (baseRef.IsEmpty)
                    return;
                AlfaDataSet data = null;
                var baseClass = Cntx.GetClassName(baseRef);
				switch (baseClass)
                {
                    // Applications come from EnterpriseReleaseManager.GetApplicationObjects. An
                    // empty result breaks out with data still null.
                    case "EnterpriseRelease":
                        {
                            var erMan = new EnterpriseReleaseManager(Cntx);
                            AlfaRefArray refs = erMan.GetApplicationObjects(baseRef, true);
                            if (refs.Count <= 0)
                                break;
                            // Requests the ID, ShortName, Name and Version columns, which the
                            // column captions set after the switch look up by name.
                            AlfaSelectSql sql = new AlfaSelectSql("Application", refs, "ID,ShortName,Name,Version", "Name,Version");
                            data = Cntx.GetDataSet(sql);
                            break;
                        }
                    case "ApplicationGroup":
                        {
							// Reads the group's Applications reference list directly.
							AlfaRefArray refs = Cntx.GetRefArrayValue(baseRef, "Applications");
							if (refs.Count <= 0)
								break;
							AlfaSelectSql sql = new AlfaSelectSql("Application", refs, "ID,ShortName,Name,Version", "Name,Version");
							data = Cntx.GetDataSet(sql);
							break;
						}
                    case "ICTObject":
                    {
                        // Unlike the list-based branches, this one selects applications by
                        // condition: those whose ICTObject attribute contains the base reference.
                        // There is no count check, so data is set even when the query returns zero
                        // rows.
                        AlfaSql sql = new AlfaSql("Application", "ID,ShortName,Name,Version", "Name,Version");
                        sql.Where = "ICTObject Contains " + baseRef.ToSqlString();
                        data = Cntx.GetDataSet(sql);
                        break;
                    }
                    case "ICTObjectGroup":
                        {
							// An ICTObjectGroup with no ICTObjects entries breaks out before
							// querying.
							AlfaRefArray refs = Cntx.GetRefArrayValue(baseRef, "ICTObjects");
							if (refs.Count <= 0)
								break;
							AlfaSql sql = new AlfaSql("Application", "ID,ShortName,Name,Version", "Name,Version");
							// ContainsOR matches applications whose ICTObject holds any one of the
							// group's references.
							sql.Where = "ICTObject ContainsOR " + refs.ToSqlString();
							data = Cntx.GetDataSet(sql);
							break;
						}
                    case "BusinessData":
                        {
							// Columns are qualified with "Application." because of the join.
							// RemovePrefix strips the prefix afterwards, so the GetColIndex
							// lookups below still find "ID", "ShortName", "Name" and "Version".
							AlfaSql sql = new AlfaSql("Application", "Application.ID,Application.ShortName,Application.Name,Application.Version", "Application.Name,Application.Version");
							// BusinessDataUsage links an object to the business data it uses.
							// Applications are kept where that usage's Data is the base object.
							sql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = Application.REFSTR";
							sql.Where = "BDU.Data = " + baseRef.ToSqlString();
							data = Cntx.GetDataSet(sql);
							data.Columns.RemovePrefix("Application.");
							break;
						}
                    case "BusinessObject":
                        {
							AlfaSql sql = new AlfaSql("Application", "Application.ID,Application.ShortName,Application.Name,Application.Version", "Application.Name,Application.Version");
							// Follows Application to BusinessDataUsage, then to BusinessData, then
							// to BusinessObject through the Data and Type references. It keeps
							// applications that use any data item whose Type is the base object,
							// with the joins separated by line breaks.
							sql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = Application.REFSTR" +
								"\r\nINNERJOIN BusinessData AS BD ON BDU.Data = BD.REFSTR" +
								"\r\nINNERJOIN BusinessObject AS BO ON BD.Type = BO.REFSTR";
							sql.Where = "BO.REFSTR = " + baseRef.ToSqlString();
							data = Cntx.GetDataSet(sql);
							data.Columns.RemovePrefix("Application.");
							break;
						}
                    case "Domain":
                        {
							AlfaSql sql = new AlfaSql("Application", "ID,ShortName,Name,Version", "Name,Version");
							// Compares the DOMAIN attribute with the base reference's string form
							// wrapped in single quotes, rather than with ToSqlString as the other
							// branches do.
							sql.Where = "DOMAIN CONTAINS '" + baseRef + "'";
							data = Cntx.GetDataSet(sql);
							break;
						}
                    default:
                        {
							// For any other class, reads the base object's Applications list. Data
							// is loaded only when that list has entries.
							AlfaRefArray refs = Cntx.GetRefArrayValue(baseRef, "Applications");
							if (refs.Count > 0)
							{
								AlfaSelectSql sql = new AlfaSelectSql("Application", refs, "ID,ShortName,Name,Version", "Name,Version");
								data = Cntx.GetDataSet(sql);
							}
							break;
						}
				}
                if (data != null)
                {
                    // The data set caption and column headers are translated through SolTr, while
                    // the selector caption set below is assigned untranslated.
                    data.Caption = SolTr.Translate("Related Applications");
					data.Info = new AlfaDataSetInfo();
					// Each header is attached to the column index found by name. This depends on
					// the prefix removal above for the joined queries.
					data.Info.CreateColInfo(SolTr.Translate("ID"), data.GetColIndex("ID"));
					data.Info.CreateColInfo(SolTr.Translate("Short Name"), data.GetColIndex("ShortName"));
					data.Info.CreateColInfo(SolTr.Translate("Name"), data.GetColIndex("Name"));
					data.Info.CreateColInfo(SolTr.Translate("Version"), data.GetColIndex("Version"));
					anInfo.SelectorInfo.DataSet = data;
                    anInfo.SelectorInfo.Caption = "Select Application";
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion Selectors

        /// <summary>
        /// Chooses an engine action executor from the class of the diagram's base object. For
        /// Deployment, SubstituteNode, Rescan and DACCopyToClipboard each get a
        /// DPL_EngineActionExecutor, GenerateNet gets a DiagramSubstituteExecutor, and any other
        /// action type returns null. ValueStream gets a VST_EngineActionExecutor for every action
        /// type, other classes return null, and exceptions here are not caught.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnGetEngineActionExecutor")]
        public DiagramEngineActionExecutor OnGetEngineActionExecutor(DiagramBaseEngine anEngine, DiagramEngineActionType aType)
        {
            string diagramTypeClassName = Cntx.GetClassName(GetBaseRef(anEngine.Diagram));
            switch (diagramTypeClassName)
            {
                case "Deployment":
                    DiagramEngineActionExecutor theExecutor = null;
                    switch (aType)
                    {
                        case DiagramEngineActionType.SubstituteNode:
                            theExecutor = new DPL_EngineActionExecutor(anEngine);
                            break;
                        case DiagramEngineActionType.Rescan:
                            theExecutor = new DPL_EngineActionExecutor(anEngine);
                            break;
                        case DiagramEngineActionType.DACCopyToClipboard:
                            theExecutor = new DPL_EngineActionExecutor(anEngine);
                            break;
                        case DiagramEngineActionType.GenerateNet:
                            theExecutor = new DiagramSubstituteExecutor(anEngine);
                            break;
                    }
                    return theExecutor;
                case "ValueStream":
                    return new VST_EngineActionExecutor(anEngine);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Generates the net around anObject with an executor configured from anOptions. Before
        /// generating, it narrows the connection queries: a Migration object limits its connections
        /// to those whose Migration contains the base object, and flow link classes are limited to
        /// this diagram. Exceptions are not caught here and reach the caller.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnGenerateNet")]
        public void OnGenerateNet(AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramNetOptions anOptions)
        {
            AlfaReference baseRef = GetBaseRef(aDiagram);

            DiagramEngineActionExecutor theExecutor = new DiagramEngineActionExecutor((DiagramBaseEngine)aDiagram.Engine);
            theExecutor.InitGenNet(anOptions);
            // Resolves the object's class by id from the model source so the switch below can test
            // its name.
            var c = Cntx.ModelSource.FindClassById(anObject.ObjRef.ClassId);

            switch (c.Name)
            {
                case "Migration":
                    // A Migration with no connection definition in GenNetNodeConnections stops
                    // with a translated message before any filter is set or any net is generated.
                    if (theExecutor.GenNetNodeConnections.Find(c) == null)
                        throw new Exception(SolTr.Translate("No connection items have been defined for the selected object."));

                    // The same Migration filter is applied to every connection listed in
                    // anOptions.
                    string filter = "Migration Contains " + baseRef.ToSqlString();
                    for (int i = 0; i < anOptions.Connections.Count; i++)
                    {
                        AlfaConnectionDescription con = anOptions.Connections[i];
                        theExecutor.GenNetNodeConnections.SetSqlFilter(con, filter);
                    }
                    break;
            }

            // Runs for every object class, after any Migration filter above. A flow connection
            // gets the OwnerDiagram filter whether or not it also received the Migration one.
            foreach (AlfaConnectionDescription conn in (ArrayList)anOptions.Connections)
            {
                if (flowClasses.Contains(conn.LinkClass))
                {
                    string filter = " OwnerDiagram = " + aDiagram.Reference.ToSqlString();
                    theExecutor.GenNetNodeConnections.SetSqlFilter(conn, filter);
                }
            }

            // Generation starts only after all the filters above are set on the executor.
            theExecutor.GenerateNet(anObject);

            // Hidden LocalComponent nodes with an empty box are deleted after generation.
            RescanNullSizeLocalComponents(aDiagram);
        }
        /// <summary>
        /// Only BusinessProcess instances cause extra work, through OnAddBusinessProcess with the
        /// instance and the editor's base reference. Other classes are ignored, and failures go to
        /// the editor's ErrorState.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDiagramEditor anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (Cntx.GetClassName(anInfo.Reference) == "BusinessProcess")
                {
                    DiagramHandlerHelper.OnAddBusinessProcess(Cntx, anInfo.Reference, anObject.BaseReference);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// After an instance is created in the editor, dispatches on its class name to the matching
        /// DiagramHandlerHelper routine. The diagram object from anInfo.Argument is cast to a link
        /// or a node as each case needs, and most routines also receive the editor's base reference
        /// and the diagram reference.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationDiagramEditor anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string className = Cntx.GetClassName(anInfo.Reference);
                // The as cast yields null when Argument is not an AlfaDiagramObject, and the cases
                // below then pass that null on.
                AlfaDiagramObject diagObj = anInfo.Argument as AlfaDiagramObject;
                switch (className)
                {
                    case "InformationFlow":
                        {
                            // InformationFlow is the only case that checks the argument is an
                            // AlfaDiagramLink before use. Any other argument skips it.
                            if (!(anInfo.Argument is AlfaDiagramLink))
                                break;
                            AlfaDiagramLink cn = anInfo.Argument as AlfaDiagramLink;
                            DiagramHandlerHelper.OnCreateInformationFlow(Cntx, cn);
                            break;
                        }
                    case "ALFA_URI":
                        {
                            // Web links receive the new instance's reference and the diagram
                            // reference, not a diagram object.
                            DiagramHandlerHelper.OnCreateWebLink(Cntx, anInfo.Reference, anObject.Diagram.Reference);
                            break;
                        }
                    case "BPInformationFlow":
                        {
                            DiagramHandlerHelper.OnCreateBPInformationFlow(Cntx, diagObj as AlfaDiagramLink);
                            break;
                        }
                    case "MigrationLink":
                        {
                            DiagramHandlerHelper.OnCreateMigrationLink(Cntx, diagObj as AlfaDiagramLink, anObject.BaseReference);
                            break;
                        }
                    case "Role":
                        {
                            DiagramHandlerHelper.OnCreateRole(Cntx, anInfo.Reference);
                            break;
                        }
                    case "BFMessageFlow":
                    case "BFAssociation":
                    case "BFSequenceFlow":
                        {
                            DiagramHandlerHelper.OnCreateServiceDiagramFlow(Cntx, diagObj as AlfaDiagramLink, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    case "BFTextAnnotation":
                    case "BFActivity":
                    case "BFGateway":
                        {
                            DiagramHandlerHelper.OnCreateServiceDiagramNode(Cntx, diagObj as AlfaDiagramNode, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    case "BFEvent":
                        {
                            DiagramHandlerHelper.OnCreateServiceDiagramEvent(Cntx, diagObj as AlfaDiagramNode, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    case "NetworkRoute":
                        {
                            // NetworkRoute passes null where other link creators receive the
                            // editor's base reference.
                            DiagramHandlerHelper.OnCreateNetworkRoute(Cntx, diagObj as AlfaDiagramLink, null);
                            break;
                        }
                    case "PlatformInformationFlow":
                        {
                            DiagramHandlerHelper.OnCreatePlatformInformationFlow(Cntx, diagObj as AlfaDiagramLink, anObject.BaseReference);
                            break;
                        }
                    case "SolutionInformationFlow":
                        {
                            DiagramHandlerHelper.OnCreateSolutionInformationFlow(Cntx, diagObj as AlfaDiagramLink, anObject.BaseReference);
                            break;
                        }
                    case "SolutionApplication":
                        {
                            // Passes the created object's reference rather than the diagram object
                            // itself.
                            DiagramHandlerHelper.OnCreateSolutionApplication(Cntx, diagObj.ObjRef, anObject.BaseReference);
                            break;
                        }
                    case "AEPCFlow":
                        {
                            DiagramHandlerHelper.OnCreateAEPCDiagramFlow(Cntx, diagObj as AlfaDiagramLink, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    case "AEPCEvent":
                        {
                            DiagramHandlerHelper.OnCreateAEPCDiagramEvent(Cntx, diagObj as AlfaDiagramNode, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    case "AEPCGateway":
                        {
                            DiagramHandlerHelper.OnCreateAEPCDiagramGateway(Cntx, diagObj as AlfaDiagramNode, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    // BAM
                    case "BAMChainConnection":
                        {
                            DiagramHandlerHelper.OnCreateBAMChainConnection(Cntx, diagObj as AlfaDiagramLink, anObject.BaseReference);
                            break;
                        }
                    case "BusinessModuleConnection":
                        {
                            DiagramHandlerHelper.OnCreateBusinessModuleConnection(Cntx, diagObj as AlfaDiagramLink, anObject.BaseReference);
                            break;
                        }
                    case "BusinessSupport":
                    case "TacticalBusinessSupport":
                    case "StrategicBusinessSupport":
                        {
                            // No helper call is made here; ExecuteOnBeforeEdit is set instead.
                            // OnBeforeEdit handles these same three classes.
                            anInfo.ExecuteOnBeforeEdit = true;
                            break;
                        }
                    case "LocalComponent":
                    case "ProposedLocalComponent":
                        {
                            DiagramHandlerHelper.OnCreateLocalComponent(Cntx, diagObj as AlfaDiagramNode, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    case "SolutionLocalComponent":
                        {
                            DiagramHandlerHelper.OnCreateSolutionLocalComponent(Cntx, diagObj as AlfaDiagramNode, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    case "ValueStreamStep":
                        {
                            DiagramHandlerHelper.OnCreateEmptyValueStreamStep(Cntx, diagObj as AlfaDiagramNode, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    case "ValueStreamFlow":
                        {
                            DiagramHandlerHelper.OnCreateValueStreamFlow(Cntx, diagObj as AlfaDiagramLink, anObject.BaseReference, anObject.Diagram.Reference);
                            break;
                        }
                    case "":
                        {
                            break;
                        }
                    default:
                        {
                            // The generic OnCreateInstance runs only when the argument is a node.
                            // Links and other objects of unlisted classes are ignored.
                            if (diagObj is AlfaDiagramNode)
                                DiagramHandlerHelper.OnCreateInstance(Cntx, anObject, diagObj as AlfaDiagramNode);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// Forwards the three business-support classes to OnBeforeEditBusinessSupport, and does
        /// nothing for other classes. No exception is caught here.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(IAlfaDiagram aDiagram, AlfaActionInfo anInfo)
        {
            AlfaReference baseRef = anInfo.Reference;
            string className = Cntx.GetClassName(baseRef);
            switch (className)
            {
                case "StrategicBusinessSupport":
                case "TacticalBusinessSupport":
                case "BusinessSupport":
                    DiagramHandlerHelper.OnBeforeEditBusinessSupport(Cntx, aDiagram, anInfo);
                    break;
            }
        }
        /// <summary>
        /// Dispatches duplication by the class of the new instance, passing the source reference
        /// aSrcRef together with the base and diagram references. Classes not listed fall back to
        /// the generic OnDuplicateInstance with the source item as a node.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationDiagramEditor anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                AlfaDiagramObject srcItem = anInfo.Argument as AlfaDiagramObject;
                string className = Cntx.GetClassName(anInfo.Reference);
                switch (className)
                {
                    case "BFServiceActivity":
                        DiagramHandlerHelper.OnDuplicateServiceDiagramService(Cntx, srcItem as AlfaDiagramNode,
                            aSrcRef, anObject.BaseReference, anObject.Diagram.Reference);
                        break;
                    case "ProposedLocalComponent":
                    case "LocalComponent":
                        DiagramHandlerHelper.OnDuplicateLocalComponent(Cntx, anInfo.Argument as AlfaDiagramNode,
                            aSrcRef, anObject.BaseReference, anObject.Diagram.Reference);
                        break;
                    case "SolutionLocalComponent":
                        DiagramHandlerHelper.OnDuplicateSolutionLocalComponent(Cntx, anInfo.Argument as AlfaDiagramNode,
                            aSrcRef, anObject.BaseReference, anObject.Diagram.Reference);
                        break;
                    case "ValueStreamStep":
                        DiagramHandlerHelper.OnDuplicateValueStreamStepFromBusinessProcess(Cntx, srcItem as AlfaDiagramNode, aSrcRef, anObject.BaseReference, anObject.Diagram.Reference);
                        break;
                    default:
                        DiagramHandlerHelper.OnDuplicateInstance(Cntx, anObject, srcItem as AlfaDiagramNode, aSrcRef);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// The button's class name is parsed to a target class and mapped to a selector helper,
        /// with LocalComponent and SolutionLocalComponent sharing one. Separately, when the
        /// editor's base object is a Migration, the migration node selector is applied after any
        /// button selector, so it also runs when Button is null.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationDiagramEditor anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Button != null)
                {
                    string o = "";
                    // ParseClassName returns the class name and fills o by reference, but o is not
                    // read afterwards.
                    var target = AlfaClass.ParseClassName(anInfo.Button.ClassName, ref o);
                    switch (target)

                    {
                        case "Application":
                            DiagramHandlerHelper.OnGetApplicationSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                        case "BAMChainSupport":
                            DiagramHandlerHelper.OnGetBAMChainSupportSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                        case "BusinessFunction":
                            DiagramHandlerHelper.OnGetBusinessFunctionSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                        case "BusinessModule":
                            DiagramHandlerHelper.OnGetBusinessModuleSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                        case "BusinessService":
                            DiagramHandlerHelper.OnGetBusinessServiceSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                        case "Domain":
                            DiagramHandlerHelper.OnGetDomainSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                        case "LocalComponent":
                        case "SolutionLocalComponent":
                            DiagramHandlerHelper.OnGetLocalComponentSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                        case "SolutionPeripheral":
                            DiagramHandlerHelper.OnGetSolutionPeripheralSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                        case "PlatformElement":
                            DiagramHandlerHelper.OnGetPlatformElementSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                        case "StandardPlatform":
                            DiagramHandlerHelper.OnGetStandardPlatformSelector(Cntx, anObject.BaseReference, anInfo);
                            break;
                    }
				}

				if (Cntx.GetClassName(anObject.BaseReference) == "Migration")
					DiagramHandlerHelper.OnGetMigrationNodeSelector(Cntx, anObject.BaseReference, anInfo);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #region Button Handlers
        /// <summary>
        /// Registered for the OnAfterCreate event. A newly created BFEvent or BFGateway gets its
        /// helper's follow-up work, and other classes get nothing.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnAfterCreate")]
        public void OnAfterCreateSemanticObject(IAlfaDiagram aDiagram, AlfaDiagramObject aSemObj)
        {
            try
            {
                string className = Cntx.GetClassName(aSemObj.ObjRef);
                switch (className)
                {
                    case "BFEvent":
                        DiagramHandlerHelper.OnAfterCreateBFEvent(Cntx, aSemObj);
                        break;
                    case "BFGateway":
                        DiagramHandlerHelper.OnAfterCreateBFGateway(Cntx, aSemObj);
                        break;
                }
            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion Button Handlers
        #region Actions
        /// <summary>
        /// Dispatches named actions: UpdateBPMN does nothing, and TestException throws an
        /// AlfaSolutionException. The catch below stores that exception in the diagram's
        /// ErrorState, so it never leaves this method, and any other action name is ignored.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaDiagram aDiagram, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "UpdateBPMN":
                        break;
                    case "TestException":
                        throw new AlfaSolutionException("Test Exception");
                }
            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion Actions
        protected void UpdateActionButtons(AlfaDiagram aDiagram)
        {
        }
    }
}
