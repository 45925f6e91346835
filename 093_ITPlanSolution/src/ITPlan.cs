/*
 * Class handlers for the IT planning model, each marked with AlfaClass("ClassHandler"), with hook
 * methods tagged by AlfaMethod. The component handler sends operations, by name, to lazily created
 * ITPedia and component managers: ITPedia sync and imports, local component creation, copying and
 * detaching. The information-flow handler rewrites the generated runtime editor and creates flows
 * whose direction depends on the operation. Several handlers compute a mandate mask, falling back
 * to 1 when a lookup finds nothing or fails; others push a changed mask to related objects or map
 * rows, or combine access rights. Many handlers add nothing to ClassHandler_Standard.
 */
using System;

using AlfaCore;
using QuanoLix;
using AlfaCore.DataQualityRules;

namespace ITPlanSolution
{
	/// <summary>
	/// Handles component operations by name. Names not matched in a switch keep the base class
	/// behaviour, so a new operation must be added to each switch that should treat it specially.
	/// </summary>
	[AlfaClass("ClassHandler")]
	public class Component_ClassHandler : ClassHandler_Standard
	{
		/// <summary>
		/// These values are compared against the operation's Name in the switches below, so they
		/// must equal the operation names exactly.
		/// </summary>
		public const string CLSOPER_ITPEDIASYNC = "SyncWithITPedia";
		public const string CLSOPER_ITPEDIAMERGEDUPLICATE = "ITP_MergeDuplicates";
		public const string CLSOPER_CreateLocalComponent = "CreateLocalComponent";
		public const string CLSOPER_ImportFromITPedia = "ImportFromITPedia";
		public const string CLSOPER_ImportFromITPediaAsLocalComp = "ImportFromITPediaAsLocalComp";
		public const string CLSOPER_CreateLocalComponentAsCopy = "CreateLocalComponentAsCopy";
		public const string CLSOPER_AddLocalComponentAsCopy = "AddLocalComponent";
		public const string CLSOPER_DetachLocalComponent = "DetachLocalComponent";

		/// <summary>
		/// Both managers are built on first access, so construction never reads Cntx. Operations
		/// that do not need a manager never create it.
		/// </summary>
		private ITPediaManager _objITPManager { get => _lazyITPediaManager.Value; }

		private ComponentManager _objLocCompManager { get => _lazyLocCompManager.Value; }

		/// <summary>
		/// Lazy&lt;T&gt; with a factory and no mode argument runs the factory at most once, even
		/// with concurrent first access, and then caches the result.
		/// </summary>
		private Lazy<ITPediaManager> _lazyITPediaManager;
		private Lazy<ComponentManager> _lazyLocCompManager;

		public Component_ClassHandler()
		{
			_lazyITPediaManager = new Lazy<ITPediaManager>(() => { return initITPediaManager(); });
			_lazyLocCompManager = new Lazy<ComponentManager>(() => { return initComponentManager(); });
		}

		private ComponentManager initComponentManager()
		{
			return SolutionFactory.CreateComponentManager(Cntx);
		}

		private ITPediaManager initITPediaManager()
		{
			return new ITPediaManager(Cntx);
		}

		/// <summary>
		/// Only the four ITPedia operations ask the ITPedia manager, passing the class name; every
		/// other operation is enabled. Checking one of those four is enough to create the manager.
		/// </summary>
		public override bool IsClassOperationEnabled(ClassOperation clsOper, AlfaClass aClass)
		{
			bool ret = true;
			switch (clsOper.Name)
			{
				case CLSOPER_ITPEDIASYNC:
				case CLSOPER_ITPEDIAMERGEDUPLICATE:
				case CLSOPER_ImportFromITPedia:
				case CLSOPER_ImportFromITPediaAsLocalComp:
					ret = _objITPManager.CanPerformITPediaOperation(aClass.Name);
					break;
			}
			return ret;
		}

		/// <summary>
		/// Merge opens the merge editor and both imports open the ITPedia editor.
		/// CreateLocalComponent opens the solution's editor for "LocalComponent" when one is
		/// defined, else the base view.
		/// </summary>
		public override (AlfaViewType, string) GetClassOperationView(ClassOperation clsOper, AlfaClass aClass)
		{
			switch (clsOper.Name)
			{
				case CLSOPER_ITPEDIAMERGEDUPLICATE:
					return (AlfaViewType.Editor, ITPediaManager.ITPediaMergeEditor);
				case CLSOPER_ImportFromITPedia:
				case CLSOPER_ImportFromITPediaAsLocalComp:
					return (AlfaViewType.Editor, ITPediaManager.ITPediaEditor);
				case CLSOPER_CreateLocalComponent:
					AlfaViewDef vDef = Cntx.ModelSource.Solution.GetClassEditor("LocalComponent");
					if (vDef != null)
					{
						return (AlfaViewType.Editor, vDef.Name);
					}
					return base.GetClassOperationView(clsOper, aClass);
				default:
					return base.GetClassOperationView(clsOper, aClass);
			}
		}

		/// <summary>
		/// The order matters in one place: for CreateLocalComponent the base operation runs before
		/// the manager receives Base and Instance. The copy, detach and ITPedia cases never call
		/// the base.
		/// </summary>
		public override void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
		{
			switch (startInfo.Operation.Name)
			{
				case CLSOPER_ITPEDIASYNC:
					_objITPManager.UpdateFromBriritorToITPedia();
					break;
				case CLSOPER_CreateLocalComponent:
					base.StartClassOperation(startInfo, endInfo);
					_objLocCompManager.CreateLocalComponent(startInfo.Base, startInfo.Instance);
					break;
				// The target is the instance already supplied or a new "LocalComponent" instance,
				// stored in endInfo. Only the first source is copied into it.
				case CLSOPER_CreateLocalComponentAsCopy:
					if (startInfo.Instance == null)
						endInfo.Instance = Cntx.CreateInstance("LocalComponent");
					else
						endInfo.Instance = startInfo.Instance;
					_objLocCompManager.CreateLocalComponentAsCopyFromComponent(startInfo.Base, startInfo.Sources[0], endInfo.Instance);
					break;
				// Each source is detached from Base in turn. An empty Sources collection changes
				// nothing.
				case CLSOPER_DetachLocalComponent:
					foreach (AlfaReference item in startInfo.Sources)
					{
						_objLocCompManager.DeleteLocalComponent(startInfo.Base, item);
					}
					break;
				// These operations do nothing at start and skip the base behaviour as well.
				case CLSOPER_ImportFromITPediaAsLocalComp:
				case CLSOPER_ITPEDIAMERGEDUPLICATE:
				case CLSOPER_ImportFromITPedia:
					break;
				default:
					base.StartClassOperation(startInfo, endInfo);
					break;
			}
		}

		/// <summary>
		/// For CreateLocalComponent on a class with stereotypes, the default is the first one in
		/// the class's list, whatever its order.
		/// </summary>
		public override string GetDefaultStereotype(ClassOperation oper, AlfaClass aClass)
		{
			if (oper.Name == CLSOPER_CreateLocalComponent && aClass.HasStereotypes)
				return aClass.Stereotypes[0].Name;
			return base.GetDefaultStereotype(oper, aClass);
		}
	}
}
namespace ITPlanSolution
{
	/// <summary>
	/// Adds nothing to ClassHandler_Standard; it carries only the handler attribute.
	/// </summary>
	[AlfaClass("ClassHandler")]
	public class ContractDeliverableUsage_ClassHandler : ClassHandler_Standard
	{
		public ContractDeliverableUsage_ClassHandler() { }
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class ContractDeliverable_ClassHandler : ClassHandler_Standard
	{
		public ContractDeliverable_ClassHandler() { }

		/// <summary>
		/// aUserRef is not read: the rights come from RightsManager for the two referenced objects.
		/// </summary>
		[AlfaMethod("ClassHandler", "OnGetInstanceRights")]
		public virtual AccessRights OnGetInstanceRights(AlfaInstance anInst, AlfaReference aUserRef)
		{
			AlfaReference cRef = Cntx.GetRefValue(anInst, "Contract");
			AlfaReference now = Cntx.GetRefValue(anInst, "ArchitectureElement");//selected ArchitectureElement
			// The result is the union of the rights on the contract and on the architecture
			// element. If both references are empty, the result stays AccessRights.Unknown.
			AccessRights ret = AccessRights.Unknown;
			if (!cRef.IsEmpty)
				ret |= Cntx.RightsManager.GetInstanceRights(cRef);
			if (!now.IsEmpty)
				ret |= Cntx.RightsManager.GetInstanceRights(now);
			return ret;
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class ContractDependency_ClassHandler : ClassHandler_Standard
	{
		public ContractDependency_ClassHandler() { }
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class ContractGroup_ClassHandler : ClassHandler_Standard
	{
		public ContractGroup_ClassHandler() {}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class ContractItem_ClassHandler : ClassHandler_Standard
	{
		public ContractItem_ClassHandler() {}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class ContractPayment_ClassHandler : ClassHandler_Standard
	{
		public ContractPayment_ClassHandler() { }
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class Contract_ClassHandler : ClassHandler_Standard
	{
		public Contract_ClassHandler() { }
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class DataQualityRule_ClassHandler : ClassHandler_Standard
	{
		/// <summary>
		/// Compared against the started operation's name in StartClassOperation.
		/// </summary>
		public const string CLSOPER_SCAN = "RescanDataQualityRuleClassOperation";

		public DataQualityRule_ClassHandler() { }

		DataQualityRulesManager init()
		{
			return null;
		}
		/// <summary>
		/// The base operation runs for every operation. The rescan starts only when Sources is
		/// non-null and non-empty. The "finished" message is set only when generation returns true;
		/// otherwise endInfo.Message keeps whatever the base left.
		/// </summary>
		public override void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
		{
			base.StartClassOperation(startInfo, endInfo);
			if (startInfo.Operation.Name == CLSOPER_SCAN)
			{
				if (startInfo.Sources != null && startInfo.Sources.Count > 0)
				{
					if (DataQualityRulesManager.GenerateRescanDataQualityRulesForRulesEvent(Cntx.ModelSource, startInfo.Sources, false))
						endInfo.Message = Tr.Translate(AlfaLog.ADIF_FINISHED);
				}
			}
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class DataRetentionPolicy_ClassHandler : ClassHandler_Standard
	{
		public DataRetentionPolicy_ClassHandler() { }
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class DefaultRoleCreaterHandler : AlfaExecutable
	{
		public DefaultRoleCreaterHandler()
		{ }

		/// <summary>
		/// Runs after an instance is created and gives it a default role through RoleManager.
		/// </summary>
		[AlfaMethod("ClassHandler", "OnAfterCreateInstance")]
		public virtual void OnAfterCreateInstance(AlfaInstance anInst)
		{
			RoleManager.CreateObjectDefaultRole(Cntx, anInst);
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class Domain_ClassHandler : ClassHandler_Standard
	{
		public const string CLSOPER_CREATE = "CreateDomain";

		public Domain_ClassHandler() { }

		[AlfaMethod("ClassHandler", "OnChangeMandates")]
		public void OnChangeMandates(AlfaReference aRef, int aMask)
		{
			// Any exception while collecting or updating the related objects is passed on to the
			// caller. Objects updated before the failure keep the new mask, and the rest keep
			// their old one.
			try
			{
				// The loop starts at index 1, so the first entry of the recursive ConsistsOf
				// result is not updated. Example: four entries give three updates, and one or zero
				// entries give none.
				AlfaRefArray cRefs = Cntx.GetAllObjectsRecursive(aRef, "ConsistsOf");
				for (int i = 1; i < cRefs.Count; i++)
				{
					AlfaMandateManager.SetInstanceMandateMask(Cntx.ModelSource, cRefs[i], aMask);
				}
			}
			catch (Exception e)
			{
				string tmp = e.Message;
				throw;
			}
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class FWG_CreaterHandler : Artifact_ClassHandler
	{
		public FWG_CreaterHandler() {}

		/// <summary>
		/// The artifact base handling runs first; after it, a framework group is created for the
		/// new instance's reference.
		/// </summary>
		[AlfaMethod("ClassHandler", "OnAfterCreateInstance")]
		public override void OnAfterCreateInstance(AlfaInstance anInst)
		{
			base.OnAfterCreateInstance(anInst);

			FrameworkManager.CreateFrameworkGroup(Cntx, anInst.Reference);
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class InformationFlow_ClassHandler : ClassHandler_Standard
	{
		public const string CLSOPER_CREATEINCOMING = "CreateIncomingInformationFlow";
		public const string CLSOPER_CREATEOUTGOING = "CreateOutgoingInformationFlow";
		public const string CLSOPER_CREATEINTERFACESYSTEM = "CreateInterfaceSystem";
		public const string CLSOPER_CreateIncomingInformationFlow_Peripheral = "CreateIncomingInformationFlow_Peripheral";
		public const string CLSOPER_CreateOutgoingInformationFlow_Peripheral = "CreateOutgoingInformationFlow_Peripheral";
		public const string CLSOPER_CreateIncomingInformationFlow_Component = "CreateIncomingInformationFlow_Component";
		public const string CLSOPER_CreateOutgoingInformationFlow_Component = "CreateOutgoingInformationFlow_Component";

		/// <summary>
		/// Used only for CreateInterfaceSystem; flow creation calls a static method and never
		/// creates this manager.
		/// </summary>
		private InformationFlowManager ifManager { get => _lazyIfManager.Value; }

		Lazy<InformationFlowManager> _lazyIfManager;

		public override string AssemblyName { get { return "ITPlan"; } }

		public override string AssemblyClass { get { return "ITPlanSolution.InformationFlowRuntimeEfitorHandler"; } }

		public InformationFlow_ClassHandler()
		{
			_lazyIfManager = new Lazy<InformationFlowManager>(() => { return init(); });
		}

		InformationFlowManager init()
		{
			return SolutionFactory.CreateInformationFlowManager(Cntx);
		}

		/// <summary>
		/// Starts from the base editor and turns To and From into combo boxes filled by
		/// OnGetToObjects and OnGetFromObjects, both refreshing on submit. FromOwner and ToOwner
		/// are set to submit, so changing an owner submits the form and the two combo boxes are
		/// refilled.
		/// </summary>
		public override AlfaViewDef GenerateRuntimeEditor(ClassOperation clsOper, AlfaInstance anInst)
		{
			AlfaViewDef vdef = base.GenerateRuntimeEditor(clsOper, anInst);
			var ctrls = vdef.GetAllControls();
			var targetControl = ctrls.Find(c => c.PropertyName == "To");
			if (targetControl != null)
			{
				// The existing methods are cleared first, so the new data method is the control's
				// only method.
				targetControl.Methods.Clear();
				targetControl.Type = "ComboBox";
				AlfaMethod OnGetToObjects = new AlfaMethod("OnGetToObjects", "OnGetControlData");
				targetControl.Methods.Add(OnGetToObjects);
				targetControl.RefreshOnSubmit = true;
			}
			targetControl = ctrls.Find(c => c.PropertyName == "From");
			if (targetControl != null)
			{
				targetControl.Type = "ComboBox";
				targetControl.Methods.Clear();
				AlfaMethod OnGetFromObjects = new AlfaMethod("OnGetFromObjects", "OnGetControlData");
				targetControl.Methods.Add(OnGetFromObjects);
				targetControl.RefreshOnSubmit = true;
			}
			targetControl = ctrls.Find(c => c.PropertyName == "FromOwner");
			if (targetControl != null)
				targetControl.Submit = true;
			targetControl = ctrls.Find(c => c.PropertyName == "ToOwner");
			if (targetControl != null)
				targetControl.Submit = true;

			// The same two method names are also added to the view itself, next to the ones added
			// to the controls.
			vdef.Methods.Add("OnGetToObjects", "OnGetControlData");
			vdef.Methods.Add("OnGetFromObjects", "OnGetControlData");
			// The fixed end of the flow is locked: outgoing operations make FromOwner read-only,
			// incoming ones ToOwner. When clsOper is null or unmatched, both stay editable.
			if (clsOper != null)
			{
				switch (clsOper.Name)
				{
					case CLSOPER_CreateOutgoingInformationFlow_Component:
					case CLSOPER_CreateOutgoingInformationFlow_Peripheral:
					case CLSOPER_CREATEOUTGOING:
						targetControl = ctrls.Find(c => c.PropertyName == "FromOwner");
						if (targetControl != null)
							targetControl.ReadOnly = true;
						break;
					case CLSOPER_CreateIncomingInformationFlow_Component:
					case CLSOPER_CreateIncomingInformationFlow_Peripheral:
					case CLSOPER_CREATEINCOMING:
						targetControl = ctrls.Find(c => c.PropertyName == "ToOwner");
						if (targetControl != null)
							targetControl.ReadOnly = true;
						break;
				}
			}
			return vdef;
		}

		/// <summary>
		/// The base runs first. The argument order sets the direction: incoming builds a flow from
		/// Sources[0] to Base, outgoing from Base to Sources[0]. Each case uses only the first
		/// source.
		/// </summary>
		public override void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
		{
			base.StartClassOperation(startInfo, endInfo);
			AlfaInstance anInst = startInfo.Instance;
			AlfaRefArray srcs = startInfo.Sources;
			switch (startInfo.Operation.Name)
			{
				case CLSOPER_CreateIncomingInformationFlow_Component:
				case CLSOPER_CreateIncomingInformationFlow_Peripheral:
				case CLSOPER_CREATEINCOMING:
					InformationFlowManager.CreateInformationFlow(Cntx, anInst, srcs[0], startInfo.Base);
					break;
				case CLSOPER_CreateOutgoingInformationFlow_Component:
				case CLSOPER_CreateOutgoingInformationFlow_Peripheral:
				case CLSOPER_CREATEOUTGOING:
					InformationFlowManager.CreateInformationFlow(Cntx, anInst, startInfo.Base, srcs[0]);
					break;
				case CLSOPER_CREATEINTERFACESYSTEM:
					ifManager.CreateInterfaceSystem(anInst, srcs[0]);
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Bit 1 is always set. Each owner's mandates are added with OR unless they equal
		/// int.MinValue, which is treated as no value. Example: source 4 and destination MinValue
		/// give 1|4 = 5. Any exception gives 1.
		/// </summary>
		[AlfaMethod("ClassHandler", "OnGetMandateMask")]
		public int GetMandateMask(AlfaClass aClass, AlfaReference aRef)
		{
			try
			{
				AlfaReference from = Cntx.GetRefValue(aRef, "FromOwner");
				AlfaReference to = Cntx.GetRefValue(aRef, "ToOwner");
				int srcMask = Cntx.ModelSource.GetInstanceMandates(from);
				int destMask = Cntx.ModelSource.GetInstanceMandates(to);
				int ret = 1;
				if (srcMask != int.MinValue)
					ret |= srcMask;
				if (destMask != int.MinValue)
					ret |= destMask;
				return ret;
			}
			catch (Exception e)
			{
				string tmp = e.Message;
			}
			return 1;
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class ITMasterPlanMap_ClassHandler : AlfaExecutable
	{
		public ITMasterPlanMap_ClassHandler() { }

		/// <summary>
		/// Two lookups: the map row's ITMasterPlan reference, then that plan's MANDATEMASK. Unlike
		/// the flow handler, the result is not combined with 1: a plan mask of 4 returns 4. A
		/// missing row, empty reference, MinValue mask or exception returns 1.
		/// </summary>
		[AlfaMethod("ClassHandler", "OnGetMandateMask")]
		public int GetMandateMask(AlfaClass aClass, AlfaReference aRef)
		{
			try
			{
				string itMasterPlanMap = aClass.Name;
				// The table name comes from aClass.Name, so the same code serves whatever class
				// this handler is attached to.
				AlfaSelectSql selectSql = new AlfaSelectSql(itMasterPlanMap, aRef, "ITMasterPlan");
				AlfaDataSet ds = Cntx.GetDataSet(selectSql);
				if (ds.Count == 0)
					return 1;

				AlfaReference itMasterPlanRef = ds.GetReference(0, "ITMasterPlan");
				if (itMasterPlanRef.IsEmpty)
					return 1;

				selectSql = new AlfaSelectSql("ITMasterPlan", itMasterPlanRef, "MANDATEMASK");
				ds = Cntx.GetDataSet(selectSql);
				if (ds.Count == 0)
					return 1;

				int ret = ds.GetInt(0, "MANDATEMASK");
				if (ret != int.MinValue)
					return ret;
			}
			catch (Exception e)
			{
				string tmp = e.Message;
			}
			return 1;
		}

	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class ITMasterPlan_ClassHandler : AlfaExecutable
	{
		public ITMasterPlan_ClassHandler() { }

		/// <summary>
		/// Writes the new mask to the MANDATEMASK column of every ITMasterPlanMap row whose
		/// ITMasterPlan matches aRef. Exceptions are caught and rethrown unchanged.
		/// </summary>
		[AlfaMethod("ClassHandler", "OnChangeMandates")]
		public void OnChangeMandates(AlfaReference aRef, int aMask)
		{
			try
			{
				AlfaUpdateSql updateSql = new AlfaUpdateSql("ITMasterPlanMap");
				updateSql.StrongCheck = false;
				updateSql.Where = "ITMasterPlan Contains '" + aRef + "'";
				updateSql.Update = "MANDATEMASK = " + aMask.ToString();
				Cntx.ModelSource.ExecuteCommandSqlDirect(updateSql, true);
			}
			catch (Exception e)
			{
				string tmp = e.Message;
				throw;
			}
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class ITStrategyMap_ClassHandler : AlfaExecutable
	{
		public ITStrategyMap_ClassHandler() { }

		/// <summary>
		/// The same two-step lookup as the master plan map, through ITStrategy: missing data,
		/// MinValue or an exception give 1, and a found mask is returned unchanged.
		/// </summary>
		[AlfaMethod("ClassHandler", "OnGetMandateMask")]
		public int GetMandateMask(AlfaClass aClass, AlfaReference aRef)
		{
			try
			{
				string itStrategyMap = aClass.Name;
				AlfaSelectSql selectSql = new AlfaSelectSql(itStrategyMap, aRef, "ITStrategy");
				AlfaDataSet ds = Cntx.GetDataSet(selectSql);
				if (ds.Count == 0)
					return 1;

				AlfaReference itStrategyRef = ds.GetReference(0, "ITStrategy");
				if (itStrategyRef.IsEmpty)
					return 1;

				selectSql = new AlfaSelectSql("ITStrategy", itStrategyRef, "MANDATEMASK");
				ds = Cntx.GetDataSet(selectSql);
				if (ds.Count == 0)
					return 1;

				int ret = ds.GetInt(0, "MANDATEMASK");
				if (ret != int.MinValue)
					return ret;
			}
			catch (Exception e)
			{
				string tmp = e.Message;
			}
			return 1;
		}

	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class ITStrategy_ClassHandler : AlfaExecutable
	{
		public ITStrategy_ClassHandler() { }

		/// <summary>
		/// Writes the new mask to every ITStrategyMap row whose ITStrategy matches aRef. Exceptions
		/// are rethrown unchanged.
		/// </summary>
		[AlfaMethod("ClassHandler", "OnChangeMandates")]
		public void OnChangeMandates(AlfaReference aRef, int aMask)
		{
			try
			{
				AlfaUpdateSql updateSql = new AlfaUpdateSql("ITStrategyMap");
				updateSql.StrongCheck = false;
				updateSql.Where = "ITStrategy Contains '" + aRef + "'";
				updateSql.Update = "MANDATEMASK = " + aMask.ToString();
				Cntx.ModelSource.ExecuteCommandSqlDirect(updateSql, true);
			}
			catch (Exception e)
			{
				string tmp = e.Message;
				throw;
			}
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class LocalComponent_ClassHandler : ClassHandler_Standard
	{
		public const string CLSOPER_CREATE = "CreateLocalComponent";
		public const string CLSOPER_EDIT = "EditLocalComponent";
		public const string CLSOPER_DELETE = "DeleteLocalComponent";

		private ComponentManager lcocCompManager { get => _lazyLocCompManager.Value; }

		Lazy<ComponentManager> _lazyLocCompManager;

		string oldVersion = "";
		AlfaValue oldName;
		string releaseStatus = "";

		public override string AssemblyName { get { return "ITPlan"; } }

		public override string AssemblyClass { get { return "ITPlanSolution.LocalComponentRuntimeEditorHandler"; } }

		public LocalComponent_ClassHandler()
		{
			_lazyLocCompManager = new Lazy<ComponentManager>(() => { return init(); });
		}
		ComponentManager init()
		{
			return SolutionFactory.CreateComponentManager(Cntx);
		}
		/// <summary>
		/// The base runs first. On create, the manager receives the first source as the parent,
		/// unlike the component handler, which passes startInfo.Base.
		/// </summary>
		public override void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
		{
			base.StartClassOperation(startInfo, endInfo);
			if (startInfo.Operation.Name == CLSOPER_CREATE)
			{
				lcocCompManager.CreateLocalComponent(startInfo.Sources[0], startInfo.Instance);
			}
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class Location_ClassHandler : ClassHandler_Standard
	{
		public const string CLSOPER_CREATE = "CreateLocation";

		public Location_ClassHandler() { }
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class Migration_ClassHandler : BaselineObject_ClassHandler
	{
		public Migration_ClassHandler() { }

		/// <summary>
		/// aUserRef is not read, so the result depends only on the migration's project.
		/// </summary>
		[AlfaMethod("ClassHandler", "OnGetInstanceRights")]
		public override AccessRights OnGetInstanceRights(AlfaInstance anInst, AlfaReference aUserRef)
		{
			AlfaReference prj = Cntx.GetRefValue(anInst, "Project");
			// Rights are granted only when the migration belongs to a project whose Type is
			// exactly "Baseline". Every other case, including no project, yields AccessRights.NoAccess.
			if (!prj.IsEmpty && Cntx.GetStrValue(prj, "Type") == "Baseline")
				return AccessRights.Master;
			return AccessRights.NoAccess;
		}
	}
}
namespace ITPlanSolution
{
	[AlfaClass("ClassHandler")]
	public class Organization_ClassHandler : ClassHandler_Standard
	{
		public const string CLSOPER_CREATE = "CreateOrganization";

		public Organization_ClassHandler() { }
	}
}
