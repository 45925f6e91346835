/*
 * Static handlers that a diagram editor calls when links and nodes are created or duplicated, when
 * a selector list is requested, and around editing and icon display. Every handler works only
 * through the IAlfaContext passed to it, and the class keeps no state of its own. Creation
 * handlers either write relations and values onto the object behind the new diagram element or
 * reject the element by throwing AlfaSolutionException. Selector handlers fill anInfo.SelectorInfo
 * with a data set, column captions, a caption, the selector type and the selectable classes. The
 * remaining handlers set the diagram's ViewPoint global or set the icons on BF event and gateway
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    public class DiagramHandlerHelper
	{
		#region public types
		/// <summary>
		/// Fills a new information flow from the two objects its link joins. It returns quietly
		/// without changing anything when the link has no backing instance or is missing either
		/// end.
		/// </summary>
		public static void OnCreateInformationFlow(IAlfaContext aCntx, IAlfaDiagramLink aLink)
		{
			AlfaInstance flow = aCntx.GetInstance(aLink.ObjRef);
			if (flow == null)
				return;
			if (aLink.From == null || aLink.To == null)
				return;

			AlfaReference sourceRef = aLink.From.ObjRef;
			AlfaReference targetRef = aLink.To.ObjRef;

			InformationFlowManager.FillInformationFlow(aCntx, sourceRef, targetRef, flow);
		}

		/// <summary>
		/// Ties the URI object to the diagram it was created on through the "OBJECT" relation.
		/// </summary>
		public static void OnCreateWebLink(IAlfaContext aCntx, AlfaReference anUriRef, AlfaReference aDiagramRef)
		{
			aCntx.AddRelation(anUriRef, "OBJECT", aDiagramRef);
		}

		/// <summary>
		/// Names a flow only when both ends are BusinessProcess objects, comparing class ids. For
		/// example, a flow from a BusinessProcess to an Application fails the id test and keeps its
		/// name unchanged.
		/// </summary>
		public static void OnCreateBPInformationFlow(IAlfaContext aCntx, IAlfaDiagramLink aLink)
		{
			AlfaInstance flow = aCntx.GetInstance(aLink.ObjRef);
			if (flow == null)
				return;
			if (aLink.From == null || aLink.To == null)
				return;

			AlfaReference sourceRef = aLink.From.ObjRef;
			AlfaReference targetRef = aLink.To.ObjRef;

			int bpClsId = aCntx.GetClassId("BusinessProcess");
			if (sourceRef.ClassId != bpClsId || targetRef.ClassId != bpClsId)
				return;

			DiagramUtility.SetComplexLinkName(aCntx, aLink);
		}

		public static void OnCreateRole(IAlfaContext aCntx, AlfaReference aRoleRef)
		{
			RoleManager.DenormalizeRole(aCntx, aRoleRef);
		}

		/// <summary>
		/// Stops a process from being added under a base that belongs to another business process
		/// model.
		/// </summary>
		public static void OnAddBusinessProcess(IAlfaContext aCntx, AlfaReference aProcessRef, AlfaReference aBaseRef)
		{
			if (aBaseRef.IsEmpty)
				return;
			// The base's model is found in one of two ways: a model base is used directly, and a
			// process base supplies its "Model" reference. For any other class fromModelRef stays
			// empty and the check is skipped. Example: a base process in model M1 and an added
			// process in model M2 do not match, so the handler throws.
			string targetClassName = aCntx.GetClassName(aBaseRef);
			AlfaReference fromModelRef = AlfaReference.Empty;
			if (targetClassName == "BusinessProcessModel")
				fromModelRef = aBaseRef;
			else if (targetClassName == "BusinessProcess")
				fromModelRef = aCntx.GetRefValue(aBaseRef, "Model");

			AlfaReference toModelRef = aCntx.GetRefValue(aProcessRef, "Model");
			if (!fromModelRef.IsEmpty && !fromModelRef.Equals(toModelRef))
				throw new AlfaSolutionException(SolTr.Translate("You may not add a business process from a different business process model."));
		}

		/// <summary>
		/// Flow links always get both Owner and OwnerDiagram. This happens even when aBaseRef is
		/// empty, unlike the node handlers below, which skip Owner in that case.
		/// </summary>
		public static void OnCreateServiceDiagramFlow(IAlfaContext aCntx, IAlfaDiagramLink aLink, AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			aCntx.AddRelation(aLink.ObjRef, "Owner", aBaseRef);
			aCntx.AddRelation(aLink.ObjRef, "OwnerDiagram", aDiagramRef);
		}

		public static void OnCreateServiceDiagramNode(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			if (!aBaseRef.IsEmpty)
				aCntx.AddRelation(aNode.ObjRef, "Owner", aBaseRef);
			aCntx.AddRelation(aNode.ObjRef, "OwnerDiagram", aDiagramRef);
		}

		public static void OnCreateServiceDiagramEvent(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			// Item2 of the parsed item source is the item's type name. Only the three names below
			// set the "Type" value. Any other name leaves Type unset, but the ownership relations
			// are still added.
			string eventType = AlfaDiagramSource.ParseItemSourceString(aNode.ItemSource).Item2;
			switch (eventType)
			{
				case "StartEvent":
					aCntx.PutValue(aNode.ObjRef, "Type", "Start");
					break;
				case "EndEvent":
					aCntx.PutValue(aNode.ObjRef, "Type", "End");
					break;
				case "IntermediateEvent":
					aCntx.PutValue(aNode.ObjRef, "Type", "Intermediate");
					break;
			}
			if (!aBaseRef.IsEmpty)
				aCntx.AddRelation(aNode.ObjRef, "Owner", aBaseRef);
			aCntx.AddRelation(aNode.ObjRef, "OwnerDiagram", aDiagramRef);
		}

		/// <summary>
		/// A duplicated service node becomes a copy of the source service. It takes the source's
		/// Name, links back to the source through "BusinessService", and then gets the usual
		/// ownership relations.
		/// </summary>
		public static void OnDuplicateServiceDiagramService(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aSrcRef,
			AlfaReference aBaseRef, AlfaReference aDiagramRef)
		{
			string name = aCntx.GetStrValue(aSrcRef, "Name");
			aCntx.PutValue(aNode.ObjRef, "Name", name);
			aCntx.AddRelation(aNode.ObjRef, "BusinessService", aSrcRef);
			if (!aBaseRef.IsEmpty)
				aCntx.AddRelation(aNode.ObjRef, "Owner", aBaseRef);
			aCntx.AddRelation(aNode.ObjRef, "OwnerDiagram", aDiagramRef);
		}

		public static void OnCreateMigrationLink(IAlfaContext aCntx, IAlfaDiagramLink aLink, AlfaReference aBaseRef)
		{
			aCntx.AddRelation(aLink.ObjRef, "Migration", aBaseRef);
		}

		/// <summary>
		/// Checks that the target of a route drawn onto a Device's Router property is one of the
		/// source device's routers. The caller may pass a NetworkManager to reuse; otherwise one is
		/// created here, and only when the check applies.
		/// </summary>
		public static void OnCreateNetworkRoute(IAlfaContext aCntx, IAlfaDiagramLink aLink, NetworkManager nwm = null)
		{
			AlfaConnectionDescription lnkDef = (aLink as AlfaDiagramLink).ConDef;
			if (lnkDef.ToClass == "Device" && lnkDef.ToProperty == "Router")
			{
				if (nwm == null)
					nwm = new NetworkManager(aCntx);
				AlfaReference ntwDeviceRef = aLink.From.ObjRef;
				AlfaDataSet routersDataSet = nwm.GetRouters(ntwDeviceRef);
				// The link is rejected only when a non-empty router set exists and the target is
				// absent from it, which Select reports as -1. When the set is null or empty, any
				// target is accepted.
				if (!AlfaDataSet.IsNullOrEmpty(routersDataSet) && routersDataSet.Select(aLink.To.ObjRef, true) == -1)
					throw new AlfaSolutionException(SolTr.Translate("Target object of created network route is not valid router"));
			}
		}

		public static void OnCreatePlatformInformationFlow(IAlfaContext aCntx, IAlfaDiagramLink aLink, AlfaReference aBaseRef)
		{
			// A base whose class name contains "StandardPlatform" (so SolutionStandardPlatform
			// also matches) is itself the platform. Any other base must name its platform through
			// "Platform", or the handler throws before anything is written.
			string objClsName = aCntx.GetClassName(aBaseRef);
			AlfaReference pltRef = aBaseRef;
			if (!objClsName.Contains("StandardPlatform"))
				pltRef = aCntx.GetRefValue(aBaseRef, "Platform");
			if (pltRef.IsEmpty)
				throw new AlfaSolutionException(SolTr.Translate("No platform has been defined for the object."));

			PlatformManager.SetPlatformInformationFlowName(aCntx, aLink.ObjRef, aLink.From.ObjRef, aLink.To.ObjRef);
			aCntx.AddRelation(aLink.ObjRef, "Platform", pltRef);
		}

		/// <summary>
		/// Works like OnCreateInformationFlow but treats aBaseRef as the project. It hands the flow
		/// to ArchitecturePlanManager and then links the flow to that project through "Project".
		/// </summary>
		public static void OnCreateSolutionInformationFlow(IAlfaContext aCntx, IAlfaDiagramLink aLink, AlfaReference aBaseRef)
		{
			AlfaInstance flow = aCntx.GetInstance(aLink.ObjRef);
			if (flow == null)
				return;
			if (aLink.From == null || aLink.To == null)
				return;

			AlfaReference sourceRef = aLink.From.ObjRef;
			AlfaReference targetRef = aLink.To.ObjRef;

			ArchitecturePlanManager.CreateInformationFlow(aCntx, flow, aBaseRef, sourceRef, targetRef);
			aCntx.AddRelation(aLink.ObjRef, "Project", aBaseRef);
		}

		public static void OnCreateSolutionApplication(IAlfaContext aCntx, AlfaReference anAppRef, AlfaReference aBaseRef)
		{
			aCntx.AddRelation(anAppRef, "Project", aBaseRef);
		}

		public static void OnCreateAEPCDiagramFlow(IAlfaContext aCntx, IAlfaDiagramLink aLink, AlfaReference aBaseRef, AlfaReference aDiagramRef)
		{
			aCntx.AddRelation(aLink.ObjRef, "Owner", aBaseRef);
			aCntx.AddRelation(aLink.ObjRef, "OwnerDiagram", aDiagramRef);
		}

		/// <summary>
		/// Matches the full item source string, prefix included, rather than a parsed type name.
		/// "AEPCItems:Event" maps to Intermediate, and unknown sources leave Type unset.
		/// </summary>
		public static void OnCreateAEPCDiagramEvent(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			string nodeSource = aNode.ItemSource;
			switch (nodeSource)
			{
				case "AEPCItems:StartEvent":
					aCntx.PutValue(aNode.ObjRef, "Type", "Start");
					break;
				case "AEPCItems:EndEvent":
					aCntx.PutValue(aNode.ObjRef, "Type", "End");
					break;
				case "AEPCItems:Event":
					aCntx.PutValue(aNode.ObjRef, "Type", "Intermediate");
					break;
			}
			if (!aBaseRef.IsEmpty)
				aCntx.AddRelation(aNode.ObjRef, "Owner", aBaseRef);
			aCntx.AddRelation(aNode.ObjRef, "OwnerDiagram", aDiagramRef);
		}

		/// <summary>
		/// Maps the three gateway items to AND, OR or XOR in "Type". Unknown sources leave Type
		/// unset, and the ownership relations are added either way.
		/// </summary>
		public static void OnCreateAEPCDiagramGateway(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			string nodeSource = aNode.ItemSource;
			switch (nodeSource)
			{
				case "AEPCItems:Gateway_AND":
					aCntx.PutValue(aNode.ObjRef, "Type", "AND");
					break;
				case "AEPCItems:Gateway_OR":
					aCntx.PutValue(aNode.ObjRef, "Type", "OR");
					break;
				case "AEPCItems:Gateway_XOR":
					aCntx.PutValue(aNode.ObjRef, "Type", "XOR");
					break;
			}
			if (!aBaseRef.IsEmpty)
				aCntx.AddRelation(aNode.ObjRef, "Owner", aBaseRef);
			aCntx.AddRelation(aNode.ObjRef, "OwnerDiagram", aDiagramRef);
		}

		/// <summary>
		/// A connection drawn from an empty base gets nothing. Otherwise the link copies the base's
		/// Model, and the base's own Owner is stored as the link's "Chain".
		/// </summary>
		public static void OnCreateBAMChainConnection(IAlfaContext aCntx, IAlfaDiagramLink aLink, AlfaReference aBaseRef)
		{
			if (aBaseRef.IsEmpty)
				return;
			AlfaReference modelRef = aCntx.GetRefValue(aBaseRef, "Model");
			AlfaReference chainRef = aCntx.GetRefValue(aBaseRef, "Owner");
			aCntx.AddRelation(aLink.ObjRef, "Model", modelRef);
			aCntx.AddRelation(aLink.ObjRef, "Chain", chainRef);
		}

		public static void OnCreateBusinessModuleConnection(IAlfaContext aCntx, IAlfaDiagramLink aLink, AlfaReference aBaseRef)
		{
			if (aBaseRef.IsEmpty)
				return;
			AlfaReference modelRef = aCntx.GetRefValue(aBaseRef, "Model");
			aCntx.AddRelation(aLink.ObjRef, "Model", modelRef);
		}

		/// <summary>
		/// Only a node dropped inside a group whose object is set is made part of that group
		/// object: it gets Owner and is marked Visible. A node outside any group is left unchanged.
		/// </summary>
		public static void OnCreateLocalComponent(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aBaseRef, AlfaReference aDiagramRef)
		{
			if (aNode.GroupOwner == null) return;

			if (aNode.GroupOwner != null && !aNode.GroupOwner.ObjRef.IsEmpty)
			{
				aCntx.AddRelation(aNode.ObjRef, "Owner", aNode.GroupOwner.ObjRef);
				aCntx.PutValue(aNode.ObjRef, "Visible", true);
			}
		}


		public static void OnCreateEmptyValueStreamStep(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			aCntx.AddRelation(aNode.ObjRef, "Owner", aBaseRef);
		}

		/// <summary>
		/// Allows only one chain of steps. If the start node already has an outgoing
		/// ValueStreamFlow, or the end node already has an incoming one, the link is refused. A
		/// link that would close a loop is also refused.
		/// </summary>
		public static void OnCreateValueStreamFlow(IAlfaContext aCntx, AlfaDiagramLink aLink, AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			AlfaDiagramNode startNode = aLink.From;
			AlfaDiagramNode endNode = aLink.To;
			int flowClsId = aCntx.GetClassId("ValueStreamFlow");
			if (startNode.Outputs.FindByObjClassId(flowClsId) != null || endNode.Inputs.FindByObjClassId(flowClsId) != null)
				throw new AlfaSolutionException(SolTr.Translate("Only one input/output flow allowed for value stream step"));
			if (!ValueStreamDiagramHandler.CheckStepLoop(aLink))
				throw new AlfaSolutionException(SolTr.Translate("Value stream flow loop detected"));

			// Owner is written only after both checks pass, so a rejected link gets no relation.
			aCntx.AddRelation(aLink.ObjRef, "Owner", aBaseRef);
		}

		/// <summary>
		/// The new step copies its properties from the source business process instance through
		/// ValueStreamManager, and the step is then owned by the base.
		/// </summary>
		public static void OnDuplicateValueStreamStepFromBusinessProcess(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aSrcRef, AlfaReference aBaseRef, AlfaReference aDiagramRef)
		{
			AlfaInstance step = aCntx.GetInstance(aNode.ObjRef);
			AlfaInstance bp = aCntx.GetInstance(aSrcRef);
			ValueStreamManager.FillStepProperties(aCntx,step,bp);

			aCntx.AddRelation(aNode.ObjRef, "Owner", aBaseRef);
		}

		/// <summary>
		/// Builds the new component as a copy of the source and gives it the local component tech
		/// stereotype and ID. It is marked Visible, and it is owned by the enclosing group object
		/// only when there is one.
		/// </summary>
		public static void OnDuplicateLocalComponent(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aSrcRef, AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			AlfaInstance component = aCntx.GetInstance(aNode.ObjRef);
			SolutionFactory.CreateComponentManager(aCntx).CreateLocalComponentAsCopy(aSrcRef, component);
			aCntx.SetStereotypeAndID(component,ComponentManager.GetLocalComponentTechStereotype(aCntx));
			aCntx.PutValue(component,"Visible",true);
			if (aNode.GroupOwner != null && !aNode.GroupOwner.ObjRef.IsEmpty)
			{
				aCntx.AddRelation(aNode.ObjRef,"Owner",aNode.GroupOwner.ObjRef);
			}
		}

		/// <summary>
		/// The group object that encloses the node acts as the project owner. Its own "Project"
		/// reference, when set, is copied onto the node as well, so the component links both to the
		/// group and to that group's project.
		/// </summary>
		public static void OnCreateSolutionLocalComponent(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			aCntx.PutValue(aNode.ObjRef, "Visible", true);
			if (aNode.GroupOwner != null && !aNode.GroupOwner.ObjRef.IsEmpty)
			{
				AlfaReference prjRef = aNode.GroupOwner.ObjRef;
				AlfaReference ictObjRef = aCntx.GetRefValue(prjRef, "Project");

				if (!ictObjRef.IsEmpty)
				{
					aCntx.AddRelation(aNode.ObjRef, "Project", ictObjRef);
				}

				aCntx.AddRelation(aNode.ObjRef, "Owner", prjRef);
			}
		}

		/// <summary>
		/// Same copy, stereotype and visibility steps as OnDuplicateLocalComponent, followed by the
		/// same group and project linking as OnCreateSolutionLocalComponent.
		/// </summary>
		public static void OnDuplicateSolutionLocalComponent(IAlfaContext aCntx, IAlfaDiagramNode aNode, AlfaReference aSrcRef,
			AlfaReference aBaseRef,
			AlfaReference aDiagramRef)
		{
			AlfaInstance component = aCntx.GetInstance(aNode.ObjRef);
			SolutionFactory.CreateComponentManager(aCntx).CreateLocalComponentAsCopy(aSrcRef, component);
			aCntx.SetStereotypeAndID(component, ComponentManager.GetLocalComponentTechStereotype(aCntx));
			aCntx.PutValue(component, "Visible", true);
			if (aNode.GroupOwner != null && !aNode.GroupOwner.ObjRef.IsEmpty)
			{
				AlfaReference prjRef = aNode.GroupOwner.ObjRef;
				AlfaReference ictObjRef = aCntx.GetRefValue(prjRef, "Project");

				if (!ictObjRef.IsEmpty)
				{
					aCntx.AddRelation(aNode.ObjRef, "Project", ictObjRef);
				}

				aCntx.AddRelation(aNode.ObjRef, "Owner", prjRef);
			}
		}

		#endregion //public types

        /// <summary>
        /// Decides whether a newly placed node stays in the group it was dropped into. Nothing
        /// happens unless the editor has an engine and the node has a definition.
        /// </summary>
        public static void OnCreateInstance(IAlfaContext aCntx, AlfaPresentationDiagramEditor anObject, AlfaDiagramNode aNode)
        {
            if ((anObject.Engine != null) && (aNode.NodeDef != null))
            {
                // Group-only definitions are first checked with CheckGroupItemCreation, using the
                // class from the definition and the current group owner.
                if (aNode.NodeDef.GroupItemOnly)
                {
                    AlfaClass cls = aCntx.FindClassByName(aNode.NodeDef.ClassName);
                    anObject.Engine.CheckGroupItemCreation(cls, aNode.GroupOwner);
                }
                // A node the engine will not accept into the group has its GroupOwner cleared, so
                // it ends up outside any group.
                if (anObject.Engine.CanComeInGroup(aNode.GroupOwner, aNode))
                    anObject.Engine.ExecuteComeInGroup(aNode.GroupOwner, aNode);
                else aNode.GroupOwner = null;
            }
        }

        /// <summary>
        /// Applies the same group placement rules as OnCreateInstance to a duplicated node.
        /// </summary>
        public static void OnDuplicateInstance(IAlfaContext aCntx, AlfaPresentationDiagramEditor anObject, AlfaDiagramNode aNode, AlfaReference aSrcRef)
        {
            if ((anObject.Engine != null) && (aNode.NodeDef != null))
            {
                if(aNode.NodeDef.GroupItemOnly)
                {
                    AlfaClass cls = aCntx.FindClassByName(aNode.NodeDef.ClassName);
                    anObject.Engine.CheckGroupItemCreation(cls, aNode.GroupOwner);
                }
                if (anObject.Engine.CanComeInGroup(aNode.GroupOwner, aNode))
                    anObject.Engine.ExecuteComeInGroup(aNode.GroupOwner, aNode);
                else aNode.GroupOwner = null;
            }
        }

        #region Selectors
        /// <summary>
        /// Offers the objects that take part in the base migration through MigrationLink. The
        /// selectable classes are always set, but the data set is attached only when at least one
        /// link exists.
        /// </summary>
        public static void OnGetMigrationNodeSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
        {
            if (aBaseRef.IsEmpty)
                return;
            AlfaStrArray clsArray = new AlfaStrArray(MigrationManager.MigrationClasses);
            anInfo.SelectorInfo.SelectableClasses.Set(clsArray);
            AlfaDataSet dSet = null;

            AlfaSql sqlLink = new AlfaSql("MigrationLink", "From,To");
            sqlLink.Where = "Migration Contains " + aBaseRef.ToSqlString();
            AlfaDataSet dSetLink = aCntx.GetDataSet(sqlLink);
            // The From ends are de-duplicated and then merged with the To ends, so an object used
            // at both ends of several links is offered once.
            AlfaRefArray refArrCls = dSetLink.GetColumnRefArray("From");
            refArrCls.RemoveDuplications();
            refArrCls = refArrCls.Union(dSetLink.GetColumnRefArray("To"));
            if (refArrCls.Count > 0)
                dSet = MigrationManager.GetMigrationNodeSelectorDataSet(aCntx, refArrCls);

            if (dSet != null)
            {
                dSet.Caption = SolTr.Translate("Migration Objects");
                dSet.Info = new AlfaDataSetInfo();
                dSet.Info.CreateColInfo(SolTr.Translate("Name"), dSet.GetColIndex("Name"));
                anInfo.SelectorInfo.DataSet = dSet;
                anInfo.SelectorInfo.Caption = "Select Migration Object";
                anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
            }
            return;
        }

		/// <summary>
		/// Lists the chain support rows of the chain that owns the base. It returns without setting
		/// anything when the base or its Owner is empty.
		/// </summary>
		public static void OnGetBAMChainSupportSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
		{
			if (aBaseRef.IsEmpty)
				return;
			AlfaReference chainRef = aCntx.GetRefValue(aBaseRef, "Owner");
			if(chainRef.IsEmpty)
				return;
			anInfo.SelectorInfo.SelectableClasses = new AlfaStrArray("BAMChainSupport", ',');
			AlfaSql sql = new AlfaSql("BAMChainSupport", "BusinessProcess.LevelID,BusinessProcess.Name,BusinessModuleService.Name,BusinessModule.LevelID,BusinessModule.Name",
				"BusinessProcess.LevelID,BusinessProcess.Name,BusinessModuleService.Name,BusinessModule.LevelID,BusinessModule.Name");
			// Each support row is joined to its service, to the module that offers that service,
			// and to its process, so that one row carries all three names.
			sql.Join =  " InnerJoin BusinessModuleService ON BAMChainSupport.Service = BusinessModuleService.RefStr "
						+ "InnerJoin BusinessModule ON BusinessModuleService.Offeror = BusinessModule.RefStr "
						+ "InnerJoin BusinessProcess ON BAMChainSupport.Process = BusinessProcess.RefStr";
			sql.Where = "Chain Contains " + chainRef.ToSqlString();
			AlfaDataSet dSet = aCntx.GetDataSet(sql);
			// LevelID and Name are merged into the Name column, separated by a space. For example,
			// LevelID 1.2 and Name Order become "1.2 Order".
			dSet.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name", " ");
			dSet.JoinColumns("BusinessModule.LevelID,BusinessModule.Name", "BusinessModule.Name", " ");
			dSet.Info = new AlfaDataSetInfo();
			dSet.Info.CreateColInfo(SolTr.Translate("Business Process"), dSet.GetColIndex("BusinessProcess.Name"),30);
			dSet.Info.CreateColInfo(SolTr.Translate("Business Service"), dSet.GetColIndex("BusinessModuleService.Name"),30);
			dSet.Info.CreateColInfo(SolTr.Translate("Business Module"), dSet.GetColIndex("BusinessModule.Name"),30);
			if (dSet != null)
			{
				dSet.Caption = SolTr.Translate("Chain Support Objects");
				anInfo.SelectorInfo.DataSet = dSet;
				anInfo.SelectorInfo.Caption = "Select Chain Support Object";
				anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
			}

		}

		/// <summary>
		/// Builds the application list according to the base's class. Each branch leaves dSet null
		/// when it finds no applications, and then the selector is left untouched.
		/// </summary>
		public static void OnGetApplicationSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
        {
            AlfaDataSet dSet = null;
            string objClsName = aCntx.GetClassName(aBaseRef);
            // sortAll stays true unless the Domain branch builds its own column layout. When it is
            // true, the standard ID, ShortName, Name and Version captions replace any Info.
            bool sortAll = true;
            switch (objClsName)
            {
                case "EnterpriseRelease":
                    EnterpriseReleaseManager erm = new EnterpriseReleaseManager(aCntx);
                    AlfaRefArray refArr = erm.GetApplicationObjects(aBaseRef, true);
                    if (refArr.Count > 0)
                    {
                        AlfaSelectSql sql = new AlfaSelectSql("Application", refArr, "ID,ShortName,Name,Version", "Name,Version");
                        dSet = aCntx.GetDataSet(sql);
                    }
                    break;
                case "ApplicationGroup":
                    refArr = aCntx.GetRefArrayValue(aBaseRef, "Applications");
                    if (refArr.Count > 0)
                    {
                        AlfaSelectSql sql = new AlfaSelectSql("Application", refArr, "ID,ShortName,Name,Version", "Name,Version");
                        dSet = aCntx.GetDataSet(sql);
                    }
                    break;
                // Returns the applications whose ICTObject property contains the base object.
                case "ICTObject":
                    AlfaSql aSql = new AlfaSql("Application", "ID,ShortName,Name,Version", "Name,Version");
                    aSql.Where = "ICTObject Contains " + aBaseRef.ToSqlString();
                    dSet = aCntx.GetDataSet(aSql);
                    break;
                case "ICTObjectGroup":
                    refArr = aCntx.GetRefArrayValue(aBaseRef, "ICTObjects");
                    if (refArr.Count > 0)
                    {
                        AlfaSql bSql = new AlfaSql("Application", "ID,ShortName,Name,Version", "Name,Version");
                        // ContainsOR matches applications whose ICTObject holds any one of the
                        // group's members.
                        bSql.Where = "ICTObject ContainsOR " + refArr.ToSqlString();
                        dSet = aCntx.GetDataSet(bSql);
                    }
                    break;
                case "BusinessData":
                    AlfaSql cSql = new AlfaSql("Application", "Application.ID,Application.ShortName,Application.Name,Application.Version", "Application.Name,Application.Version");
                    // Reaches applications through BusinessDataUsage rows whose Data is the base.
                    cSql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = Application.REFSTR";
                    cSql.Where = "BDU.Data = " + aBaseRef.ToSqlString();
                    dSet = aCntx.GetDataSet(cSql);
                    // The "Application." prefix is removed so that the GetColIndex lookups by
                    // plain name below, such as "ID", find the columns.
                    dSet.Columns.RemovePrefix("Application.");
                    break;
                case "BusinessObject":
                    AlfaSql dSql = new AlfaSql("Application", "Application.ID,Application.ShortName,Application.Name,Application.Version", "Application.Name,Application.Version");
                    // Walks from Application through BusinessDataUsage and BusinessData to the
                    // BusinessObject that is the base.
                    dSql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = Application.REFSTR\r\n";
                    dSql.Join += "INNERJOIN BusinessData AS BD ON BDU.Data = BD.REFSTR\r\n";
                    dSql.Join += "INNERJOIN BusinessObject AS BO ON BD.Type = BO.REFSTR";
                    dSql.Where = "BO.REFSTR = " + aBaseRef.ToSqlString();
                    dSet = aCntx.GetDataSet(dSql);
                    dSet.Columns.RemovePrefix("Application.");
                    break;
                case "Domain":
                    DomainManager dsm = new DomainManager(aCntx);
                    dSet = dsm.GetDomainObjectsDataSet(aBaseRef, "Application", false);
                    if (!AlfaDataSet.IsNullOrEmpty(dSet))
                    {
                        sortAll = false;
                        dSet.Info = new AlfaDataSetInfo();
                        dSet.Info.ShowRowNumbers = false;
                        // Column names have the form Class.Property. Each is split on '.' so that
                        // the class and property can give the caption, the default width and
                        // whether the column is sortable.
                        for (int ci = 0; ci < dSet.Columns.Count; ci++)
                        {
                            AlfaStrArray columnItems = new AlfaStrArray(dSet.Columns[ci],'.');
                            AlfaClass cls = aCntx.FindClassByName(columnItems[0]);
                            AlfaProperty prop = cls.GetProperty(columnItems[1]);
                            if (prop != null)
                            {
                                if (prop.IsSortable)
                                    dSet.SortColumns.Adjoin(dSet.Columns[ci]);
                                string title = aCntx.GetPropertyCaption(cls, prop);
                                // The domain name column is captioned Primary Domain instead of
                                // the property's own caption.
                                if(dSet.Columns[ci] == "Domain.Name")
                                    title = SolTr.Translate("Primary Domain");
                                int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                                dSet.Info.CreateColInfo(title, ci, width);
                            }
                        }
                    }
                    break;
				// The list combines existing applications with the solution applications of the
				// project.
				case "Project":
					var appsRArr = ArchitecturePlanManager.GetAsIsApplications(aCntx, aBaseRef);
					dSet = aCntx.GetDataSet(appsRArr, "ID,ShortName,Name,Version,ObjectState", "Name,Version");

					appsRArr = ArchitecturePlanManager.GetSolutionApplications(aCntx, aBaseRef);
					AlfaDataSet slnSet = aCntx.GetDataSet(appsRArr, "ID,ShortName,Name,Version,Deleted", "Name,Version");
					// The solution set's object state is derived using its Deleted column. That
					// column is then dropped and the state text translated before the rows are
					// appended to the as-is set.
					DiagramUtility.UpdateSolutionClassObjectState(aCntx, slnSet);
					slnSet.RemoveColumn("Deleted");
					slnSet.TranslateMMStrings("ObjectState");

					dSet.AddDataSet(slnSet);

					// Both classes are made selectable because the merged list holds objects of
					// both.
					anInfo.SelectorInfo.SelectableClasses.Adjoin("Application");
					anInfo.SelectorInfo.SelectableClasses.Adjoin("SolutionApplication");
					break;
				default:
                    refArr = aCntx.GetRefArrayValue(aBaseRef, "Applications");
                    if (refArr.Count > 0)
                    {
                        AlfaSelectSql sql = new AlfaSelectSql("Application", refArr, "ID,ShortName,Name,Version", "Name,Version");
                        dSet = aCntx.GetDataSet(sql);
                    }
                    break;
            }
            if (dSet != null)
            {
                dSet.Caption = SolTr.Translate("Related Applications");
                if (sortAll)
                {
                    dSet.Info = new AlfaDataSetInfo();
                    dSet.Info.CreateColInfo(SolTr.Translate("ID"), dSet.GetColIndex("ID"));
                    dSet.Info.CreateColInfo(SolTr.Translate("Short Name"), dSet.GetColIndex("ShortName"));
                    dSet.Info.CreateColInfo(SolTr.Translate("Name"), dSet.GetColIndex("Name"));
                    dSet.Info.CreateColInfo(SolTr.Translate("Version"), dSet.GetColIndex("Version"));
                }
                anInfo.SelectorInfo.DataSet = dSet;
                anInfo.SelectorInfo.Caption = "Select Application";
                anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
            }
        }

        /// <summary>
        /// Only a Domain base produces a list: the business functions in that domain. They are
        /// ordered by LevelIDNum, which is removed once sorting is done, and shown as "LevelID
        /// Name". Any other class leaves the selector untouched.
        /// </summary>
        public static void OnGetBusinessFunctionSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
        {
            AlfaDataSet dSet = null;
            string objClsName = aCntx.GetClassName(aBaseRef);
            bool sortAll = true;
            switch (objClsName)
            {
                case "Domain":
                    AlfaSql aSql = new AlfaSql("BusinessFunction", "LevelIDNum,LevelID,Name", "LevelIDNum");
                    aSql.Where = "Domain CONTAINS " + aBaseRef.ToSqlString();
                    dSet = aCntx.GetDataSet(aSql);
                    dSet.RemoveColumn("LevelIDNum");
                    dSet.JoinColumns("LevelID,Name", "Name", " ");
                    break;
            }
            if (dSet != null)
            {
                dSet.Caption = SolTr.Translate("Related Business Functions");
                if (sortAll)
                {
                    dSet.Info = new AlfaDataSetInfo();
                    dSet.Info.CreateColInfo(SolTr.Translate("Name"), dSet.GetColIndex("Name"));
                }
                anInfo.SelectorInfo.DataSet = dSet;
                anInfo.SelectorInfo.Caption = "Select Business Function";
                anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
            }
        }

        /// <summary>
        /// Adds no data set. It only supplies the base's Model as the :Model SQL parameter, and
        /// only when that Model is set.
        /// </summary>
        public static void OnGetBusinessModuleSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
		{
			if (aBaseRef.IsEmpty)
				return;
			AlfaReference mdlRef = aCntx.GetRefValue(aBaseRef,"Model");
			if(!mdlRef.IsEmpty)
				anInfo.SelectorInfo.SqlParams.Add(":Model", mdlRef.ToSqlString());
		}

		/// <summary>
		/// Shows only the services the base object provides. The selectable classes are cleared
		/// first so that BusinessService is the only choice.
		/// </summary>
		public static void OnGetBusinessServiceSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
		{
			if (aBaseRef.IsEmpty)
				return;
			AlfaDataSet dSet = BusinessServiceManager.GetObjectProvidedServices(aCntx, aBaseRef);
			dSet.Info = new AlfaDataSetInfo();
			dSet.Info.CreateColInfo(SolTr.Translate("Business Service"), dSet.Columns.IndexOf("Name"), 50);
			anInfo.SelectorInfo.SelectableClasses.Clear();
			anInfo.SelectorInfo.SelectableClasses.Add("BusinessService");
			anInfo.SelectorInfo.DataSet = dSet;
			anInfo.SelectorInfo.Caption = "Select Business Service";
			anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
		}

		/// <summary>
		/// Lists the sub-domains in the base's ConsistsOf, and only when the base is a Domain. The
		/// column captions at indexes 0 and 1 match the order of the fetched columns
		/// "LevelID,Name".
		/// </summary>
		public static void OnGetDomainSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
		{
			if (aBaseRef.IsEmpty)
				return;
			if (aCntx.GetClassName(aBaseRef) == "Domain")
			{
				AlfaRefArray refArr = aCntx.GetRefArrayValue(aBaseRef, "ConsistsOf");
				AlfaDataSet dSet = aCntx.GetDataSet(refArr, "LevelID,Name", "LevelIDNum");
				AlfaDataSetInfo dsInfo = new AlfaDataSetInfo();
				dSet.Info = dsInfo;
				dsInfo.CreateColInfo(SolTr.Translate("Level"), 0);
				dsInfo.CreateColInfo(SolTr.Translate("Name"), 1);
				anInfo.SelectorInfo.DataSet = dSet;
				anInfo.SelectorInfo.Caption = SolTr.Translate("Select Domain");
				anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
			}
		}

		/// <summary>
		/// The captions at indexes 0 to 2 follow the order of the fetched columns Name, Tier.Name
		/// and Layer.Name.
		/// </summary>
		public static void OnGetLocalComponentSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
		{
			if (aBaseRef.IsEmpty)
				return;

			AlfaRefArray refArr = PlatformManager.GetPlatformElements(aCntx, aBaseRef);
			AlfaDataSet dSet = aCntx.GetDataSet(refArr, "Name,Tier.Name,Layer.Name", "Name");
			AlfaDataSetInfo dsInfo = new AlfaDataSetInfo();
			dSet.Info = dsInfo;
			dsInfo.CreateColInfo(SolTr.Translate("Name"), 0);
			dsInfo.CreateColInfo(SolTr.Translate("Tier"), 1);
			dsInfo.CreateColInfo(SolTr.Translate("Layer"), 2);
			anInfo.SelectorInfo.DataSet = dSet;
			anInfo.SelectorInfo.Caption = SolTr.Translate("Select Component");
			anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
			anInfo.SelectorInfo.SelectableClasses.Adjoin("LocalComponent");
			anInfo.SelectorInfo.SelectableClasses.Adjoin("SolutionLocalComponent");
		}

		/// <summary>
		/// Solution peripherals go through the same Deleted-to-ObjectState step as solution
		/// applications, and both peripheral classes are made selectable.
		/// </summary>
		public static void OnGetSolutionPeripheralSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
		{
			if (aBaseRef.IsEmpty)
				return;

			AlfaRefArray refArr = ArchitecturePlanManager.GetSolutionPeripherals(aCntx, aBaseRef);
			AlfaDataSet dSet = aCntx.GetDataSet(refArr, "ID,ShortName,Name,Version,Deleted", "Name,Version");
			DiagramUtility.UpdateSolutionClassObjectState(aCntx, dSet);
			dSet.RemoveColumn("Deleted");
			dSet.TranslateMMStrings("ObjectState");

			anInfo.SelectorInfo.DataSet = dSet;
			anInfo.SelectorInfo.Caption = "Solution Peripherals";
			anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
			anInfo.SelectorInfo.SelectableClasses.Adjoin("Peripheral");
			anInfo.SelectorInfo.SelectableClasses.Adjoin("SolutionPeripheral");
		}


		/// <summary>
		/// A standard platform base lists its own elements. Any other base must have a Platform, or
		/// the handler throws. That platform's sub-platforms are then gathered recursively, and
		/// their elements are listed.
		/// </summary>
		public static void OnGetPlatformElementSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
		{
			AlfaDataSet dSet = null;
			string objClsName = aCntx.GetClassName(aBaseRef);
			if (objClsName == "SolutionStandardPlatform" || objClsName == "StandardPlatform")
			{
				AlfaRefArray refArr = StandardPlatformManager.GetPlatformElements(aCntx, aBaseRef);
				dSet = aCntx.GetDataSet(refArr, "Name,Tier.Name,Layer.Name", "Name");
				AlfaDataSetInfo dsInfo = new AlfaDataSetInfo();
				dSet.Info = dsInfo;
				dsInfo.CreateColInfo(SolTr.Translate("Name"), 0);
				dsInfo.CreateColInfo(SolTr.Translate("Tier"), 1);
				dsInfo.CreateColInfo(SolTr.Translate("Layer"), 2);
			}
			else
			{
				AlfaReference pltRef = aCntx.GetRefValue(aBaseRef, "Platform");
				if (pltRef.IsEmpty)
					throw new AlfaSolutionException(SolTr.Translate("No platform has been defined for the object."));
				// The root platform is removed from the recursive result, so only elements of its
				// sub-platforms appear. Duplicates reached by more than one path are also removed.
				AlfaRefArray refArrPlatforms = aCntx.GetAllObjectsRecursive(pltRef, "ConsistsOf");
				refArrPlatforms.Remove(pltRef);
				refArrPlatforms.RemoveDuplications();
				// An empty two-column set is created first so that a platform with no
				// sub-platforms still shows an empty list.
				dSet = aCntx.CreateDataSet("StandardPlatform.Name,PlatformElement.Name", "");
				if (refArrPlatforms.Count > 0)
				{
					AlfaSql aSql = new AlfaSql("PlatformElement", "StandardPlatform.Name,StandardPlatform.Version,PlatformElement.Name,PlatformElement.Version,StandardPlatform.RefStr", "StandardPlatform.Name,StandardPlatform.Version,PlatformElement.Name,PlatformElement.Version");
					aSql.Join = "INNERJOIN StandardPlatform ON PlatformElement.Owner = StandardPlatform.RefStr";
					aSql.Where = "PlatformElement.Owner ContainsOR " + refArrPlatforms.ToSqlString();
					dSet = aCntx.GetDataSet(aSql);
					dSet.JoinColumns("StandardPlatform.Name,StandardPlatform.Version", "StandardPlatform.Name", " ");
					dSet.JoinColumns("PlatformElement.Name,PlatformElement.Version", "PlatformElement.Name", " ");

					// Rows are ordered by platform, and the platform name is blanked on each row
					// after the first row of the same platform. For example, rows for A, A, B show
					// "A 1", "", "B 2", so each platform name appears once at the head of its
					// elements.
					string lastRef = "";
					for (int r = 0; r < dSet.Count; r++)
					{
						string currentRef = dSet.GetString(r, "StandardPlatform.RefStr");
						if (currentRef != lastRef)
							lastRef = currentRef;
						else
							dSet.SetValue(r, "StandardPlatform.Name", "");
					}

				}

				AlfaDataSetInfo dsInfo = new AlfaDataSetInfo();
				dSet.Info = dsInfo;
				dsInfo.CreateColInfo(SolTr.Translate("Standard Platform"), 0);
				dsInfo.CreateColInfo(SolTr.Translate("Component"), 1);
			}
			if (dSet != null)
			{
				anInfo.SelectorInfo.DataSet = dSet;
				anInfo.SelectorInfo.Caption = "Select Platform Element";
				anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
			}
		}

		/// <summary>
		/// For a standard platform base, only its direct ConsistsOf children are offered. For other
		/// bases, every platform reached recursively from their Platform is offered, minus that
		/// Platform itself. The handler returns without a selector when no Platform is set.
		/// </summary>
		public static void OnGetStandardPlatformSelector(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaActionInfo anInfo)
		{
			AlfaRefArray refArrPlatforms = null;

			if (aCntx.GetClassName(aBaseRef).Contains("StandardPlatform"))
                refArrPlatforms = aCntx.GetRefArrayValue(aBaseRef, "ConsistsOf");
            else
            {
				AlfaReference pltRef = aCntx.GetRefValue(aBaseRef, "Platform");
				if (pltRef.IsEmpty)
					return;
				refArrPlatforms = aCntx.GetAllObjectsRecursive(pltRef, "ConsistsOf");
				refArrPlatforms.Remove(pltRef);
			}

			AlfaDataSet dSet = aCntx.GetDataSet(refArrPlatforms, "Name", "Name");
			anInfo.SelectorInfo.DataSet = dSet;
			anInfo.SelectorInfo.Caption = SolTr.Translate("Select Platform");
			anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
		}

		#endregion //Selectors

		#region Products

		#region BusinessSupport

		/// <summary>
		/// Sets the diagram's "ViewPoint" global before an edit. A non-link gets "Free". A link
		/// gets a two-letter code from the groups its end classes fall in, or null when no such
		/// code forms.
		/// </summary>
		public static void OnBeforeEditBusinessSupport(IAlfaContext aCntx, IAlfaDiagram aDiagram, AlfaActionInfo anInfo)
		{
			AlfaDiagramObject diagObj = anInfo.Argument as AlfaDiagramObject;

			String viewpoint = null;
			if (diagObj.IsLink)
			{
				AlfaDiagramLink lnkObj = diagObj as AlfaDiagramLink;
				AlfaConnectionDescription lnkDef = lnkObj.ConDef;

				List<string> types = new List<string>();
				// Check from type
				string className = aCntx.GetClassName(lnkObj.From.ObjRef);
				if (className != "")
				{
					// An OrgaUnit attached through the connection's "Object" property is counted
					// as OrgaUnitAsProvider. That name places it in the O group instead of the Y
					// group.
					if (className == "OrgaUnit" && lnkDef != null && lnkDef.FromProperty == "Object")
						className = "OrgaUnitAsProvider";
					types.Add(className);
				}
				// Check to type
				className = aCntx.GetClassName(lnkObj.To.ObjRef);
				if (className != "")
				{
					if (className == "OrgaUnit" && lnkDef != null && lnkDef.ToProperty == "Object")
						className = "OrgaUnitAsProvider";
					types.Add(className);
				}

				string source = "";
				// both object must be defined 
				if (types.Count == 2)
				{
					List<string> testClasses = new List<string>()
					{
						"BusinessProcess",
						"Domain"
					};
					// Letters are appended in the fixed order X, Y, O, and the three class lists
					// share no class. As a result, the two ends give at most two letters.
					if (types.Any(s => testClasses.Contains(s)))
						source += "X";

					testClasses = new List<string>()
					{
						"OrgaUnit",
						"MarketProduct"
					};
					if (types.Any(s => testClasses.Contains(s)))
						source += "Y";

					testClasses = new List<string>()
					{
						"Application",
						"ICTObject",
						"OrgaUnitAsProvider",
						"SystemBuildingBlock"
					};
					if (types.Any(s => testClasses.Contains(s)))
						source += "O";
					
					// Only ends in two different groups give a viewpoint. For example,
					// BusinessProcess to Application gives "XO". BusinessProcess to Domain gives
					// only "X", so null is stored and overwrites any previous value.
					if (source.Length == 2)
						viewpoint = source;
				}
			}
			else viewpoint = "Free";

			aDiagram.Globals["ViewPoint"] = viewpoint;
		}

        #endregion //BusinessSupport

		#region BusinessFunctionTriggerEvent

		/// <summary>
		/// Only diagram user items get an icon. Its name comes from the object's "Trigger" value.
		/// </summary>
		public static void OnAfterCreateBFEvent(IAlfaContext aCntx, AlfaDiagramObject aSemObj)
		{
			if (aSemObj is AlfaDiagramUserItem)
			{
				string trigger = aCntx.GetStrValue(aSemObj.ObjRef, "Trigger");
				SetBFEventIcon(new AlfaDiagramUserItemArray() { aSemObj as AlfaDiagramUserItem }, trigger);
			}
		}

		/// <summary>
		/// Sets the same "EventIcon" resource on every item. For example, trigger "Timer" gives
		/// "BFEvent_Timer", while an empty trigger or "None" passes an empty resource name.
		/// </summary>
		public static void SetBFEventIcon(AlfaDiagramUserItemArray items, string aTriggerName)
		{
			string resource = "";
			if ((aTriggerName != "") && (aTriggerName != "None"))
				resource = "BFEvent_" + aTriggerName;

			foreach (AlfaDiagramUserItem diagItm in items)
			{
				diagItm.SetIcon("EventIcon", resource, false);
			}
		}
		#endregion //BusinessFunctionTriggerEvent

		#region BusinessFunctionGateway

		/// <summary>
		/// Applies SetBFGatewayIcon to a newly created user item, using the object's "Type" value.
		/// </summary>
		public static void OnAfterCreateBFGateway(IAlfaContext aCntx, AlfaDiagramObject aSemObj)
		{
			if (aSemObj is AlfaDiagramUserItem)
			{
				string type = aCntx.GetStrValue(aSemObj.ObjRef, "Type");
				SetBFGatewayIcon(new AlfaDiagramUserItemArray() { aSemObj as AlfaDiagramUserItem }, type);
			}
		}

		/// <summary>
		/// Sets the "GatewayIcon" resource on every item. For example, type "AND" gives
		/// "BFGateway_AND". Only an empty type passes an empty resource; unlike the event icon,
		/// "None" gets no special treatment.
		/// </summary>
		public static void SetBFGatewayIcon(AlfaDiagramUserItemArray items, string aTypeName)
		{
			string resource = "";
			if (aTypeName != "")
				resource = "BFGateway_" + aTypeName;
			foreach (AlfaDiagramUserItem diagItm in items)
			{
				diagItm.SetIcon("GatewayIcon", resource, false);
			}
		}

        #endregion //BusinessFunctionGateway

        #endregion //Products
    }
}
