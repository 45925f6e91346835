/*
 * Manages compliance control sets and their dated instances. It copies a set together with its
 * policies and control tree, and turns a set into an instance whose control instances mirror that
 * tree. It works out which policy adjustment applies to each control by walking up the inherit
 * chain. When an instance is activated or amended, it computes the objects each leaf control
 * covers, attaches them and reaches the persons the rights manager returns. Activation and
 * amendment run in two steps: an Asynch method marks the instance Dirty under the lock from
 * SetLock and queues an RPC, and the worker it names does the work and records begin, end and
 * error on the instance. The shared state is def (the XML configuration with classes and colour
 * thresholds), evalManager (replaced on each activation or amendment) and a lazily cached release
 * status definition.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.Json;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Every read, write, transaction and lock below goes through the inherited Cntx, so an
	/// instance is only usable when that context is set.
	/// </summary>
	[AlfaClassAttribute("SolutionManagerHandler")]
	public class ComplianceManager : SolutionManager
	{
		/// <summary>Names of the compliance classes and of their properties, as the queries over them use them.</summary>
		public const string SCLComplianceControl = "ComplianceControl";
		public const string SCLComplianceIndicator = "ComplianceIndicator";
		public const string AClassComplianceControlTable = "ComplianceControlTable";
		public const string AlsControl = "Control";
		public const string AlsAspect = "Aspect";
		public const string AlsObject = "Object";
		public const string AlsValidityDate = "ValidityDate";
		public const string AlsCSInstance = "CSInstance";
		public const string AlsDomain = "Domain";

		/// <summary>
		/// Filled on first use of CMPLIStatusDef; it stays null while the lookup finds nothing, so
		/// the lookup is retried on later accesses.
		/// </summary>
		protected AlfaReleaseStatusDef cmpliStatusDef = null;
		/// <summary>
		/// Built by the context constructor and rebuilt by ActivateCSInstance and AmendCSInstance;
		/// AttachObjectsToControls and CreateEvalMap call into it, so it must not be null when they
		/// run.
		/// </summary>
		protected ComplianceEvaluationManager evalManager = null;
		/// <summary>
		/// Holds the "ComplianceManager" XML definition read through the view manager; it supplies
		/// Classes and the GreenThreshold and YellowThreshold used when colouring completion cells.
		/// </summary>
		protected ComplianceManagerDef def = null;

		/// <summary>
		/// The lock name is "Compliance_" followed by the reference text, so every operation on the
		/// same control set instance competes for one name. The caller owns the returned string and
		/// must hand it to ReleaseLock; every caller in this class does so in a finally block.
		/// </summary>
		public string SetLock(AlfaReference csInstRef)
		{
			string lockStr = "Compliance_" + csInstRef.ToString();
			Cntx.SetLock(lockStr);
			return lockStr;
		}

		public ComplianceManagerDef Def
		{
			get { return def; }
		}
		
		public ComplianceEvaluationManager EvalManager
		{
			get { return evalManager; }
		}
		
		/// <summary>
		/// Writes into the solution-wide Variables collection under aKey, so a later write with the
		/// same key replaces the earlier value for every user of that solution; GetGlobalVar reads
		/// the same collection back.
		/// </summary>
		public static void AddGlobalVar(IAlfaContext aCntx, string aKey, object anObj)
		{
			aCntx.ModelSource.Solution.Variables[aKey] = anObj;
		}
		
		public static object GetGlobalVar(IAlfaContext aCntx, string aKey)
		{
			return aCntx.ModelSource.Solution.Variables[aKey];
		}

		/// <summary>
		/// Builds def on demand when the parameterless constructor left it null. Unlike the context
		/// constructor, a failure in ReadXml here is not caught and reaches the caller. When no XML
		/// definition exists, the Classes of a freshly created definition are returned.
		/// </summary>
		public virtual AlfaStrArray ComplianceClasses
		{
			get {
				if (def == null) {
					def = new ComplianceManagerDef();
					AlfaXmlObject xmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef("ComplianceManager");
					if (xmlObj != null) {
						def.ReadXml(xmlObj.XmlDef);
					}
				}
				return def.Classes;
			}
		}

		/// <summary>
		/// Leaves def and evalManager null; def can still be built by ComplianceClasses, but
		/// evalManager only appears once an activation or amendment run creates it.
		/// </summary>
		public ComplianceManager()
		{
		}

		/// <summary>
		/// Any exception while reading the XML definition is swallowed, so construction always
		/// succeeds and def keeps whatever values ReadXml had set before failing.
		/// </summary>
		public ComplianceManager(IAlfaContext aCntx) : base(aCntx)
		{
			evalManager = new ComplianceEvaluationManager(Cntx);
			evalManager.ManagerCompliance = true;
			def = new ComplianceManagerDef();
			try {
				AlfaXmlObject xmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef("ComplianceManager");
				if (xmlObj != null) {
					def.ReadXml(xmlObj.XmlDef);
				}
			}
			catch {}
		}

		public AlfaReleaseStatusDef CMPLIStatusDef
		{
			get {
				if (cmpliStatusDef == null) {
					cmpliStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("ComplianceControlSetInstance");
				}
				// Both a failed lookup and a definition that was never found end here with an
				// exception, so callers can rely on a non-null result.
				if (cmpliStatusDef == null) {
					throw new AlfaSolutionException(SolTr.Translate("The release status definition has not been found for the compliance project."));
				}
				return cmpliStatusDef;
			}
		}
		
		/// <summary>
		/// Copies aSrcCS into the already created anCSRef and does nothing when aSrcCS is empty.
		/// The status is reset to the default of ComplianceControlSet and the name gets a prefix,
		/// so a source named "Base" yields "Copy of Base".
		/// </summary>
		public void CreateControlSet(AlfaReference anCSRef, AlfaReference aSrcCS)
		{
			if (!aSrcCS.IsEmpty) {
				ArtifactManager.CopyArtifactProperties(Cntx, aSrcCS, anCSRef);
				Cntx.CopyInstance(aSrcCS, anCSRef, "IndicatorType");
				string defaultStatus = Cntx.ReleaseStatusManager.GetDefaultStatus("ComplianceControlSet");
				Cntx.PutValue(anCSRef, "Status", defaultStatus);
				string name = Cntx.GetStrValue(anCSRef, "Name");
				Cntx.PutValue(anCSRef, "Name", "Copy of " + name);
				// Policies are copied before any control, because CopyControls re-points every
				// control's policy adjustment through the returned map from source to copy.
				CompliancePolicies srcPolicies = new CompliancePolicies();
				srcPolicies.Read(Cntx, aSrcCS);
				Hashtable policyMap = CopyPolicies(srcPolicies, anCSRef);
				AlfaDataTree dtree = new AlfaDataTree();
				dtree.ModelSource = Cntx.ModelSource;
				// The tree follows ConsistsOf downwards from each top-level control and also loads
				// InheritPolicies, so CopyControls can read that flag from the node without a
				// second query.
				dtree.AddClassEntry("ComplianceControl", "ConsistsOf", "InheritPolicies");
				AlfaSql topLevelSql = new AlfaSql("ComplianceControl", "", "");
				topLevelSql.Where = "(AND ControlSet CONTAINS '" + aSrcCS + "' BelongsTo IS NULL)";
				AlfaDataSet topLevelControls = Cntx.GetDataSet(topLevelSql);
				Cntx.GetDataTree(topLevelControls.GetRowsReferences(), dtree);
				// Each top-level node starts its own recursive copy, and the recursion walks that
				// node's whole subtree.
				for (int i = 0; i < dtree.Count; i++) {
					CopyControls(aSrcCS, anCSRef, dtree[i], policyMap);
				}
			}
		}
		
		/// <summary>
		/// Copies one control and then its children, depth first. The copy's reference is stored in
		/// aNode.Tag before the children run, because each child reads its parent's copy from
		/// aNode.Parent.Tag to set BelongsTo; processing a child before its parent would fail the
		/// cast or link to the wrong control.
		/// </summary>
		private void CopyControls(AlfaReference aSrcCS, AlfaReference copyCS, AlfaDataTreeNode aNode, Hashtable policyMap)
		{
			AlfaInstance copyC = Cntx.CreateInstance("ComplianceControl");
			AlfaReference srcC = aNode.Reference;
			AlfaReference copyCRef = copyC.Reference;
			aNode.Tag = copyCRef;
			Cntx.AddRelation(copyCRef, "ControlSet", copyCS);
			if (aNode.Parent != null) {
				AlfaReference copyPRef = (AlfaReference)aNode.Parent.Tag;
				Cntx.AddRelation(copyCRef, "BelongsTo", copyPRef);
			}
			ArtifactManager.CopyArtifactProperties(Cntx, srcC, copyCRef);
			// LevelID and LevelIDNum are copied as they are, so the copied tree keeps the source
			// numbering, including any gaps.
			Cntx.CopyInstance(srcC, copyCRef, "LevelID,LevelIDNum,Type,SharedControls,InheritPolicies,IndicatorType");
			// Only controls with their own adjustments get them copied. Each entry's Policy is
			// swapped for the copied policy; a policy missing from the map becomes null, because a
			// Hashtable returns null for an unknown key. Reference is cleared so the entry no
			// longer points at the source control's table row, and SavePolicyAdjustment then
			// creates new rows owned by the copy.
			if (!aNode.GetBool("InheritPolicies")) {
				CompliancePolicyAdjustment adjustment = GetPolicyAdjustmentForOwner(srcC);
				for (int i = 0; i < adjustment.Count; i++) {
					CompliancePolicyAdjustEntry ent = adjustment[i];
					ent.Policy = (AlfaReference)policyMap[ent.Policy];
					ent.Reference = AlfaReference.Empty;
				}
				SavePolicyAdjustment(copyCRef, adjustment);
			}
			for (int i = 0; i < aNode.Nodes.Count; i++) {
				AlfaDataTreeNode childNode = aNode.Nodes[i];
				CopyControls(aSrcCS, copyCS, childNode, policyMap);
			}
		}
		
		/// <summary>
		/// Points every control of the set at anIndType. An existing relation is removed first so
		/// each control ends with exactly this one type; the set's own IndicatorType is not touched
		/// here.
		/// </summary>
		public void ChangeControlSetIndicatorType(AlfaReference aCSRef, AlfaReference anIndType)
		{
			AlfaSql sql = new AlfaSql("ComplianceControl", "IndicatorType", "");
			sql.Where = "ControlSet CONTAINS '" + aCSRef + "'";
			AlfaDataSet dset = Cntx.GetDataSet(sql);
			for (int j = 0; j < dset.Count; j++) {
				AlfaReference typeRef = dset.GetReference(j, "IndicatorType");
				if (!typeRef.IsEmpty) {
					Cntx.RemoveRelation(dset[j].Reference, "IndicatorType", typeRef);
				}
				Cntx.AddRelation(dset[j].Reference, "IndicatorType", anIndType);
			}
		}

		/// <summary>
		/// Creates one new CompliancePolicy per source policy, owned by aTrgOwner, and returns a
		/// map from each source reference to its copy. Hashtable.Add throws on a duplicate key, so
		/// the same source policy listed twice aborts the copy part way through.
		/// </summary>
		public Hashtable CopyPolicies(CompliancePolicies aPolicies, AlfaReference aTrgOwner)
		{
			Hashtable policyMap = new Hashtable();
			for (int i = 0; i < aPolicies.Count; i++) {
				AlfaReference copyP = Cntx.CreateInstance("CompliancePolicy").Reference;
				Cntx.AddRelation(copyP, "Owner", aTrgOwner);
				CompliancePolicy srcP = aPolicies[i];
				Cntx.CopyInstance(srcP.Reference, copyP, "Name,Class,Description,RoleTypes,CheckResp,RightsQueries,ObjectQueries");
				policyMap.Add(srcP.Reference, copyP);
			}
			return policyMap;
		}
		
		/// <summary>
		/// aParent is either a control set, which makes the new control top level, or a parent
		/// control whose ControlSet is used. In the set case aParent is cleared so CreateLevelID
		/// numbers the control among the top-level ones. A new control always starts by inheriting
		/// policies. The BelongsTo link to a parent control is not made here.
		/// </summary>
		public void CreateControl(AlfaReference aParent, AlfaReference aRef)
		{
			AlfaReference csRef = null;
			if (Cntx.IsA(aParent, "ComplianceControlSet")) {
				csRef = aParent;
				aParent = AlfaReference.Empty;
			} else {
				csRef = Cntx.GetRefValue(aParent, "ControlSet");
			};
			CreateLevelID(aParent, csRef, aRef);
			Cntx.CopyInstance(csRef, aRef, "IndicatorType");
			Cntx.PutValue(aRef, "InheritPolicies", true);
			Cntx.AddRelation(aRef, "ControlSet", csRef);
		}

		/// <summary>
		/// Assigns the next LevelID. For a top level it takes the top-level LevelIDs sorted by
		/// LevelIDNum and adds one to the last: existing "1","2","3" give "4", and no controls give
		/// "1". For a child it appends one more than the last child's final segment to the parent's
		/// LevelID: parent "2" with children "2.1" and "2.3" gives "2.4". Any exception, such as
		/// int.Parse failing on a non-numeric segment, is swallowed, and the control is left
		/// without a new LevelID.
		/// </summary>
		public void CreateLevelID(AlfaReference aParent, AlfaReference aCSet, AlfaReference aRef)
		{
			try {
				if (aParent.IsEmpty) {
					AlfaSql sql = new AlfaSql("ComplianceControl", "LevelID,LevelIDNum", "LevelIDNum");
					sql.Where = "(AND BelongsTo IS NULL ControlSet Contains '" + aCSet + "')";
					AlfaStrArray levels = Cntx.GetDataSet(sql).GetColumnStrArray("LevelID", false);
					string strLevel = "1";
					if (levels.Count > 0) {
						strLevel = levels[levels.Count - 1];
						strLevel = (int.Parse(strLevel) + 1).ToString();
					}
					Cntx.PutValue(aRef, "LevelID", strLevel);
				} else {
					// get all children
					AlfaDataSet controls = Cntx.GetDataSet(aParent, "LevelID,ConsistsOf", "");
					// A parent that cannot be read ends the method at once, so LevelIDNum is not
					// updated either.
					if (controls.Count == 0) {
						return;
					}
					string strLevel = controls.GetString(0, "LevelID");
					AlfaRefArray children = controls.GetRefArray(0, "ConsistsOf");
					// Children are re-read sorted by LevelIDNum, so the last entry is the one with
					// the highest numeric level and not the last one in text order.
					controls = Cntx.GetDataSet(children, "LevelID,LevelIDNum", "LevelIDNum");
					AlfaStrArray levels = controls.GetColumnStrArray("LevelID", false);
					if (levels.Count == 0) {
						// no children found
						strLevel = strLevel + ".1";
						Cntx.PutValue(aRef, "LevelID", strLevel);
					} else {
						// Only the final dot-separated segment of the last child is incremented;
						// the parent's own prefix is taken from the parent's LevelID.
						AlfaStrArray lastChildArray = new AlfaStrArray(levels[levels.Count - 1], '.');
						if (lastChildArray.Count > 0) {
							int lastChildNum = int.Parse(lastChildArray[lastChildArray.Count - 1]);
							strLevel = strLevel + "." + (lastChildNum + 1).ToString();
							Cntx.PutValue(aRef, "LevelID", strLevel);
						}
					}
				}
				// LevelIDNum is recomputed from the LevelID just written, and the later sorts in
				// CreateLevelID and CreateCSInstance depend on it.
				CommonUtil.UpdateLevelIDNum(Cntx, aRef);
			}
			catch {
			}
		}
		
		/// <summary>
		/// Throws when making aShared a sub-control of aControl would close a cycle. The tree
		/// follows both ConsistsOf and SharedControls from aShared, and if aControl is anywhere in
		/// it, aControl is already below aShared. An empty tree means aShared could not be read and
		/// passes.
		/// </summary>
		public void CheckControlsLoop(AlfaReference aControl, AlfaReference aShared)
		{
			AlfaDataTree dtree = new AlfaDataTree();
			dtree.ModelSource = Cntx.ModelSource;
			dtree.AddClassEntry("ComplianceControl", "ConsistsOf,SharedControls", "");
			Cntx.GetDataTree(aShared, dtree);
			if (dtree.Count == 0) {
				return;
			}
			if (dtree.GetAllNodes().Contains(aControl)) {
				throw new AlfaSolutionException(
					SolTr.Translate("Attempt to create a loop in the hierarchy.") +
					SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") +
					SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object. Please select a subordinate object."));
			}
		}
		
		/// <summary>
		/// Upserts the owner's CompliancePolicyTable rows, one per entry matched by Policy, and
		/// sets InheritPolicies to false on the owner. An existing row has its Reference written
		/// back into the entry and its flags overwritten; a missing row is created with Owner,
		/// Policy and, when known, Parent. Rows for policies not in adjust are left as they are.
		/// The entries passed in are changed in place.
		/// </summary>
		public void SavePolicyAdjustment(AlfaReference anOwner, CompliancePolicyAdjustment adjust)
		{
			AlfaInstance owner = Cntx.GetInstanceForUpdate(anOwner);
			owner.PutValue("InheritPolicies", false);

			// A ComplianceControl finds its set through ControlSet; any other owner, such as a
			// control instance, is expected to carry CSInstance instead.
			AlfaReference csRef = AlfaReference.Empty;
			if (Cntx.IsA(anOwner, "ComplianceControl")) {
				csRef = Cntx.GetRefValue(owner, "ControlSet");
			} else {
				csRef = Cntx.GetRefValue(owner, "CSInstance");
			}
			CompliancePolicyAdjustment oldAdjust = GetPolicyAdjustmentForOwner(anOwner);
			for (int i = 0; i < adjust.Count; i++) {
				CompliancePolicyAdjustEntry ent = (CompliancePolicyAdjustEntry)adjust[i];
				CompliancePolicyAdjustEntry oldEnt = oldAdjust.FindByPolicy(ent.Policy);
				AlfaInstance tbl = null;
				if (oldEnt != null) {
					ent.Reference = oldEnt.Reference;
					tbl = Cntx.GetInstanceForUpdate(ent.Reference);
				} else {
					tbl = Cntx.CreateInstance("CompliancePolicyTable");
					Cntx.AddRelation(tbl.Reference, "Owner", anOwner);
					Cntx.AddRelation(tbl.Reference, "Policy", ent.Policy);
					if (!csRef.IsEmpty) {
						Cntx.AddRelation(tbl.Reference, "Parent", csRef);
					}
				}
				tbl.PutValue("BaseUse", ent.BaseUse);
				tbl.PutValue("Update", ent.Update);
			}
		}
		
		/// <summary>
		/// Returns the owner to inheriting and deletes every adjustment row it owns, so
		/// GetPolicyAdjustment will look further up the chain for it.
		/// </summary>
		public void ResetPolicyAdjustment(AlfaReference anOwner)
		{
			Cntx.GetInstanceForUpdate(anOwner).PutValue("InheritPolicies", true);
			CompliancePolicyAdjustment adjust = GetPolicyAdjustmentForOwner(anOwner);
			for (int i = 0; i < adjust.Count; i++) {
				Cntx.DeleteInstance(adjust[i].Reference);
			}
		}
		
		/// <summary>
		/// Reads only the rows owned directly by anOwner and does not follow inheritance. A row
		/// with an empty Policy is skipped, and an owner without rows yields an empty adjustment
		/// rather than null.
		/// </summary>
		public CompliancePolicyAdjustment GetPolicyAdjustmentForOwner(AlfaReference anOwner)
		{
			CompliancePolicyAdjustment adjust = new CompliancePolicyAdjustment();
			AlfaSql sql = new AlfaSql("CompliancePolicyTable", "Policy,BaseUse,Update", "");
			sql.Where = "Owner Contains '" + anOwner + "'";
			AlfaDataSet tblSet = Cntx.GetDataSet(sql);
			for (int i = 0; i < tblSet.Count; i++) {
				CompliancePolicyAdjustEntry ent = new CompliancePolicyAdjustEntry();
				ent.Reference = tblSet[i].Reference;
				ent.Policy = tblSet.GetReference(i, "Policy");
				ent.BaseUse = tblSet.GetBool(i, "BaseUse");
				ent.Update = tblSet.GetBool(i, "Update");
				if (!ent.Policy.IsEmpty) {
					adjust.Add(ent);
				}
			}
			return adjust;
		}

		/// <summary>
		/// Finds the adjustment in effect for aRef and completes it for allPolicies. The tree
		/// follows BelongsTo upwards from aRef, and the loop moves to the first parent while
		/// InheritPolicies is true; the first node that does not inherit supplies its own rows. If
		/// every node inherits, nothing is supplied. Each policy in allPolicies still missing then
		/// gets an entry with BaseUse and Update false, so a control inheriting from a parent with
		/// one row among three policies ends with three entries.
		/// </summary>
		public CompliancePolicyAdjustment GetPolicyAdjustment(AlfaReference aRef, AlfaRefArray allPolicies)
		{
			CompliancePolicyAdjustment adjust = new CompliancePolicyAdjustment();
			string className = Cntx.GetClassName(aRef);
			AlfaDataTree dtree = new AlfaDataTree();
			dtree.ModelSource = Cntx.ModelSource;
			dtree.AddClassEntry(className, "BelongsTo", "InheritPolicies");
			Cntx.GetDataTree(aRef, dtree);
			if (dtree.Count > 0) {
				AlfaDataTreeNode node = dtree[0];
				// Only the first node under each level is followed, so a control with several
				// BelongsTo targets takes its adjustment through the first one.
				while (node != null) {
					if (node.GetBool("InheritPolicies")) {
						if (node.Nodes.Count > 0) {
							node = node.Nodes[0];
						} else {
							node = null;
						}
					} else {
						adjust = GetPolicyAdjustmentForOwner(node.Reference);
						break;
					}
				}
			}
			for (int i = 0; i < allPolicies.Count; i++) {
				CompliancePolicyAdjustEntry ent = adjust.FindByPolicy(allPolicies[i]);
				if (ent == null) {
					ent = new CompliancePolicyAdjustEntry();
					ent.Policy = allPolicies[i];
					ent.BaseUse = false;
					ent.Update = false;
					adjust.Add(ent);
				}
			}
			return adjust;
		}
		
		/// <summary>
		/// Throws when another instance of the same control set, and of the same domain when one is
		/// set, matches the interval condition built for this instance's StartDate or its EndDate.
		/// A single match that is this instance itself is allowed, so the check can be run on an
		/// instance that is already saved.
		/// </summary>
		public void CheckCSInstancePeriod(AlfaReference csInstRef)
		{
			AlfaReference control = Cntx.GetRefValue(csInstRef, "ControlSet");
			AlfaReference domain = Cntx.GetRefValue(csInstRef, "Domain");
			DateTime startDate = Cntx.GetDateTimeValue(csInstRef, "StartDate");
			DateTime endDate = Cntx.GetDateTimeValue(csInstRef, "EndDate");
			AlfaSql sql = new AlfaSql("ComplianceControlSetInstance", "");
			sql.Where = "(AND ControlSet Contains " + control.ToSqlString();
			if (!domain.IsEmpty) {
				sql.Where += "Domain Contains " + domain.ToSqlString();
			}
			sql.Where +=
				"(OR (AND " + DateTimeUtil.GetIntervalSql(Cntx, "StartDate", "EndDate", startDate) + ")" +
				 "(AND " + DateTimeUtil.GetIntervalSql(Cntx, "StartDate", "EndDate", endDate) + "))";
			sql.Where += ")";
			AlfaDataSet instSet = Cntx.GetDataSet(sql);
			if (instSet.Count == 0) {
				return;
			}
			if (instSet.Count == 1 && instSet[0].Reference.Equals(csInstRef)) {
				return;
			}
			throw new AlfaSolutionException(SolTr.Translate("A control set already exists for the defined period."));
		}
		
		/// <summary>
		/// Fills the new instance csInstRef from aControlSet. With aCSInstPrev it also chains the
		/// new instance after that one. The instance then receives its own copies of the set's
		/// policies and one control instance per control in the tree.
		/// </summary>
		public void CreateCSInstance(ComplianceControlSet aControlSet, AlfaReference aDomainRef, AlfaReference csInstRef, AlfaReference aCSInstPrev)
		{
			string editStatusSet = Cntx.ReleaseStatusManager.GetEditableStatusSet("ComplianceControlSetInstance");
			Cntx.AddRelation(csInstRef, "ControlSet", aControlSet.Reference);
			Cntx.CopyInstance(aControlSet.Reference, csInstRef, "Name,Description");
			if (!aDomainRef.IsEmpty) {
				Cntx.AddRelation(csInstRef, "Domain", aDomainRef);
			}
			// The previous instance must exist and have no Next yet. The new one starts on its
			// EndDate plus one day with an open EndDate, and the previous instance's Next is
			// pointed at it.
			if (!aCSInstPrev.IsEmpty) {
				AlfaDataSet dset = Cntx.GetDataSet(aCSInstPrev, "Next,EndDate", "");
				if (dset.Count == 0) {
					throw new AlfaSolutionException(SolTr.Translate("The control set has not been found."));
				}
				if (!dset.GetReference(0, "Next").IsEmpty) {
					throw new AlfaSolutionException(SolTr.Translate("The new object already exists."));
				}
				DateTime dt = dset.GetDate(0, "EndDate");
				dt = dt.AddDays(1);
				Cntx.PutValue(csInstRef, "StartDate", dt);
				Cntx.ClearValue(csInstRef, "EndDate");
				Cntx.AddRelation(aCSInstPrev, "Next", csInstRef);
			}
			// Control instances need this policy map, because non-inheriting adjustments are
			// re-pointed from the set's policies to the instance's copies.
			Hashtable policyMap = CopyPolicies(aControlSet.Policies, csInstRef);
			AlfaDataTree dtree = new AlfaDataTree();
			dtree.ModelSource = Cntx.ModelSource;
			// SharedControls is followed as well, so controls of other sets that are shared into
			// this one become control instances too; ControlSet is loaded so CreateCInstances can
			// tell them apart.
			dtree.AddClassEntry("ComplianceControl", "ConsistsOf,SharedControls", "ControlSet,InheritPolicies,LevelIDNum");
			AlfaSql topLevelSql = new AlfaSql("ComplianceControl", "", "");
			topLevelSql.Where = "(AND ControlSet CONTAINS '" + aControlSet.Reference + "' BelongsTo IS NULL)";
			AlfaDataSet topLevelControls = Cntx.GetDataSet(topLevelSql);
			Cntx.GetDataTree(topLevelControls.GetRowsReferences(), dtree);
			// Roots are sorted by LevelIDNum because CreateCInstances numbers each instance by its
			// position, not by the control's stored LevelID.
			if (dtree.Roots.Count > 0) {
				int idx = dtree[0].GetValueIndex("LevelIDNum");
				if (idx >= 0) {
					dtree.Roots.Sort(new AlfaIntArray { idx });
				}
			}
			for (int i = 0; i < dtree.Count; i++) {
				CreateCInstances(aControlSet, csInstRef, dtree[i], policyMap, i);
			}
		}
		
		/// <summary>
		/// Creates one ComplianceControlInstance per node, depth first, storing it in aNode.Tag so
		/// children can link BelongsTo to it and read its LevelID. Numbering is by position, so the
		/// third child under instance "2" becomes "2.3" even if the source controls had gaps. Leaf
		/// is true when the node has no child nodes, and that flag later decides which instances
		/// take part in evaluation.
		/// </summary>
		private void CreateCInstances(ComplianceControlSet controlSet, AlfaReference csInstRef, AlfaDataTreeNode aNode, Hashtable policyMap, int index)
		{
			AlfaInstance copyC = Cntx.CreateInstance("ComplianceControlInstance");
			AlfaReference copyCRef = copyC.Reference;
			aNode.Tag = copyCRef;
			Cntx.AddRelation(copyCRef, "Control", aNode.Reference);
			Cntx.AddRelation(copyCRef, "CSInstance", csInstRef);
			AlfaReference copyPRef = AlfaReference.Empty;
			if (aNode.Parent != null) {
				copyPRef = (AlfaReference)aNode.Parent.Tag;
				Cntx.AddRelation(copyCRef, "BelongsTo", copyPRef);
			}
			// A control is shared when its own ControlSet is not the set being instantiated; a
			// shared control always inherits policies, because its adjustments refer to another
			// set's policies that are not in policyMap.
			bool shared = aNode.GetReference("ControlSet").Equals(controlSet.Reference) == false;
			Cntx.PutValue(copyCRef, "Shared", shared);
			string strLevel = (index + 1).ToString();
			if (!copyPRef.IsEmpty) {
				strLevel = Cntx.GetStrValue(copyPRef, "LevelID") + "." + strLevel;
			}
			Cntx.PutValue(copyCRef, "LevelID", strLevel);
			CommonUtil.UpdateLevelIDNum(copyC);
			bool inherit = shared ? true : aNode.GetBool("InheritPolicies");
			copyC.PutValue("InheritPolicies", inherit);
			// Own adjustments are copied with policies swapped to the instance's copies and row
			// references cleared, so SavePolicyAdjustment creates fresh rows owned by the control
			// instance.
			if (!inherit) {
				CompliancePolicyAdjustment adjust = GetPolicyAdjustmentForOwner(aNode.Reference);
				for (int i = 0; i < adjust.Count; i++) {
					CompliancePolicyAdjustEntry ent = (CompliancePolicyAdjustEntry)adjust[i];
					ent.Policy = (AlfaReference)policyMap[ent.Policy];
					ent.Reference = AlfaReference.Empty;
				}
				SavePolicyAdjustment(copyCRef, adjust);
			}
			Cntx.PutValue(copyCRef, "Leaf", aNode.Nodes.Count == 0);
			// Children are sorted by LevelIDNum before recursion, so their index and therefore
			// their LevelID follows the source order.
			int idx = aNode.GetValueIndex("LevelIDNum");
			if (idx >= 0) {
				aNode.Nodes.Sort(new AlfaIntArray { idx });
			}
			for (int i = 0; i < aNode.Nodes.Count; i++) {
				AlfaDataTreeNode childNode = aNode.Nodes[i];
				CreateCInstances(controlSet, csInstRef, childNode, policyMap, i);
			}
		}
		
		/// <summary>
		/// Returns the Control references, not the instance references, of the leaf control
		/// instances of the instance.
		/// </summary>
		public AlfaRefArray GetCSInstanceLeafControls(AlfaReference csInstRef)
		{
			AlfaSql sql = new AlfaSql("ComplianceControlInstance", "Control");
			sql.Where = "(AND CSInstance CONTAINS " + csInstRef.ToSqlString() + " Leaf = 1)";
			AlfaDataSet dset = Cntx.GetDataSet(sql);
			return dset.GetColumnRefArray("Control");
		}
		
		/// <summary>
		/// Walks ConsistsOf and SharedControls below aControl. With bOnlyLeafs only nodes without
		/// child nodes are returned; otherwise every node the tree holds is returned.
		/// </summary>
		public AlfaRefArray GetControlSubControls(AlfaReference aControl, bool bOnlyLeafs)
		{
			AlfaDataTree dtree = new AlfaDataTree();
			dtree.ModelSource = Cntx.ModelSource;
			dtree.AddClassEntry("ComplianceControl", "ConsistsOf,SharedControls", "");
			Cntx.GetDataTree(aControl, dtree);
			AlfaDataTreeNodeArray arr = dtree.GetAllNodes();
			if (!bOnlyLeafs) {
				return arr.GetReferences();
			}
			AlfaRefArray RA = new AlfaRefArray();
			for (int i = 0; i < arr.Count; i++) {
				if (arr[i].Nodes.Count == 0) {
					RA.Add(arr[i].Reference);
				}
			}
			return RA;
		}
		
		/// <summary>
		/// Starts from the top-level controls of the set and adds each one's sub-controls.
		/// Duplicates are removed because a shared control can be reached under several parents.
		/// </summary>
		public AlfaRefArray GetControlSetAllControls(AlfaReference csRef, bool bOnlyLeaf)
		{
			AlfaSql sql = new AlfaSql("ComplianceControl", "", "");
			sql.Where = "(AND ControlSet CONTAINS '" + csRef + "' BelongsTo IS NULL)";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			AlfaRefArray arr = ds.GetRowsReferences();
			for (int i = 0; i < ds.Count; i++) {
				AlfaRefArray tmp = GetControlSubControls(ds[i].Reference, bOnlyLeaf);
				arr.Add(tmp);
			}
			arr.RemoveDuplications();
			return arr;
		}
		
		/// <summary>
		/// Returns the first control instance linking the two references, or Empty when none
		/// exists.
		/// </summary>
		public AlfaReference GetControlInstance(AlfaReference csInstRef, AlfaReference controlRef)
		{
			AlfaSql sql = new AlfaSql("ComplianceControlInstance", "", "");
			sql.Where = "(AND Control CONTAINS '" + controlRef + "' CSInstance CONTAINS '" + csInstRef +"')";
			AlfaDataSet dset = Cntx.GetDataSet(sql);
			if (dset.Count > 0) {
				return dset[0].Reference;
			}
			return AlfaReference.Empty;
		}
		
		/// <summary>
		/// Reads the instance and its control instances, then gives each control instance its
		/// effective adjustment completed over all policies of the instance. Activation, amendment
		/// and the reminders all start from this result.
		/// </summary>
		public ComplianceCSInstance ReadCSInstance(AlfaReference csInstRef)
		{
			ComplianceCSInstance csInst = new ComplianceCSInstance(csInstRef, this);
			csInst.Read(Cntx, this);
			csInst.ReadControlInstances(Cntx);
			AlfaRefArray allPolicies = csInst.Policies.References;
			for (int i = 0; i < csInst.ControlInstances.Count; i++) {
				ComplianceCInstance ci = csInst.ControlInstances[i];
				ci.PolicyAdjustment = GetPolicyAdjustment(ci.Reference, allPolicies);
			}
			return csInst;
		}

		/// <summary>
		/// Runs a rights query and returns which objects relate to which rows. A missing report
		/// returns an empty hash. A given anObj restricts the query to that object, otherwise a
		/// given aPerson restricts it to that person, and with neither the query runs unrestricted.
		/// </summary>
		public ComplianceRightsHash ExecuteRightsQuery(AlfaReference csInstRef, string aClassName, 
						AlfaReference aQueryRef, AlfaReference anObj, AlfaReference aPerson)
		{
			ComplianceRightsHash hash = new ComplianceRightsHash();
			AlfaReport query = Cntx.ModelSource.ReportManager.GetReport(aQueryRef);
			if (query == null) {
				return hash;
			}
			AlfaSqlQuery sql = query.CreateQuery(Cntx.ModelSource);
			sql.ShowProperties.Clear();
			sql.SortProperties.Clear();
			string whereCond = "";
			if (!anObj.IsEmpty) {
				whereCond = aClassName + ".RefStr = " + anObj.ToSqlString();
			} else if (!aPerson.IsEmpty) {
				whereCond = "Person.RefStr = " + aPerson.ToSqlString();
			}
			// The extra condition is spliced into the query text line by line. If a line reads
			// exactly WHERE, "(AND condition" is inserted after it and a closing parenthesis is
			// placed at the first clause line found (SHOW, SORT and the other listed keywords) or
			// at the end. Without WHERE, a complete WHERE clause is inserted at that clause line
			// or appended at the end.
			if (whereCond != "") {
				string strQuery = sql.GetBriritorText();
				StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(strQuery)));
				AlfaStrArray outArr = new AlfaStrArray();
				int whereIndex = -1;
				int lastCondIndex = -1;
				int lineIndex = 0;
				while (!reader.EndOfStream) {
					string line = reader.ReadLine();
					outArr.Add(line);
					line = line.Trim().ToUpperInvariant();
					// Lines are compared trimmed and upper-cased, so indentation and letter case
					// in the stored query do not matter.
					if (line == "WHERE") {
						whereIndex = lineIndex;
					} else if (lastCondIndex == -1) {
						if ((line.IndexOf("SHOW") == 0) || (line.IndexOf("SORT") == 0) || 
							(line.IndexOf("SUBCLASSES") == 0) || (line.IndexOf("REPEAT") == 0) ||
							(line.IndexOf("RTMANDATEMASK") == 0) || (line.IndexOf("ESCAPECHAR") == 0) ||
							(line.IndexOf("INSTRUCTIONS") == 0) || (line.IndexOf("AUTODSINFO") == 0) ||
							(line.IndexOf("QUERY_XML") == 0) || (line.IndexOf("MAXRECCOUNT") == 0)) {
							lastCondIndex = lineIndex;
						}
					}
					lineIndex++;
				}
				if (whereIndex != -1) {
					outArr.AddAt("(AND " + whereCond, whereIndex + 1);
					if (lastCondIndex != -1) {
						outArr.AddAt(")", lastCondIndex);
					} else {
						outArr.Add(")");
					}
				} else if (lastCondIndex != -1) {
					outArr.AddAt("WHERE (AND " + whereCond + ")", lastCondIndex);
				} else {
					outArr.Add("WHERE (AND " + whereCond + ")");
				}
				// The changed text is written back into the report object and parsed again, so the
				// parameter and show handling below works on the restricted query.
				strQuery = outArr.ToText();
				query.Query = strQuery;
				sql = query.CreateQuery(Cntx.ModelSource);
			}
			// The only parameter allowed is :BASE, matched in any letter case, and it is bound to
			// the instance; any other name aborts with an error naming the query.
			AlfaStrArray paramNameArr = new AlfaStrArray();
			sql.GetParameterNames(paramNameArr);
			if (paramNameArr.Count > 0) {
				NameValueCollection paramCollection = new NameValueCollection();
				for (int i = 0; i < paramNameArr.Count; i++) {
					if (paramNameArr[i].ToUpperInvariant() == ":BASE") {
						paramCollection.Add(paramNameArr[i], csInstRef.ToSqlString());
					} else {
						throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid parameter used in Query '{0}'"), query.Name));
					}
				}
				sql.SetParameters(paramCollection, false);
			}
			sql.ClearShowProperties();
			// With no object given, the object's RefStr column is added, so each result row
			// carries both its own reference and the related object.
			if (anObj.IsEmpty) {
				AlfaQueryProperty qprop = new AlfaQueryProperty(aClassName, "RefStr");
				sql.ShowProperties.Add(qprop);
			}
			string strTxt = sql.GetBriritorText();
			AlfaDataSet dset = Cntx.ModelSource.GetDataSet(strTxt);
			// With an object, that object maps to all row references. With a person, the collected
			// objects map to that person, and nothing is added when there are none. Otherwise each
			// row's reference is paired with its object, and rows with an empty object are
			// skipped.
			if (!anObj.IsEmpty) {
				AlfaRefArray obsRA = dset.GetRowsReferences();
				hash.Add(anObj, obsRA);
			} else if (!aPerson.IsEmpty) {
				AlfaRefArray obsRA = new AlfaRefArray(dset.GetColumnStrArray(aClassName + ".RefStr", false));
				if (obsRA.Count > 0) {
					hash.Add(obsRA, aPerson);
				}
			} else {
				for (int i = 0; i < dset.Count; i++) {
					AlfaReference personRef = dset[i].Reference;
					AlfaReference obsRef = new AlfaReference(dset.GetString(i, aClassName + ".RefStr"));
					if (!obsRef.IsEmpty) {
						hash.Add(obsRef, personRef);
					}
				}
			}
			return hash;
		}

		/// <summary>
		/// Starts from the leaf controls of the instance. When a PrioritizationPolicy report is
		/// found, its query is run with the instance as base, and only leaf controls that appear
		/// among its row references remain. A missing or unset report leaves all leaf controls.
		/// </summary>
		public AlfaRefArray GetControlsForEvaluation(ComplianceCSInstance csInst)
		{
			AlfaRefArray leafControlArr = csInst.ControlInstances.GetLeafControls();
			AlfaReport policy = null;
			if (!csInst.PrioritizationPolicy.IsEmpty) {
				policy = Cntx.ModelSource.ReportManager.GetReport(csInst.PrioritizationPolicy);
			}
			if (policy != null) {
				CustomReportExecutor executor = new CustomReportExecutor(Cntx.ModelSource);
				AlfaDataSet dset = executor.ExecuteQuery(policy.Query, "", csInst.Reference, AlfaReference.Empty);
				AlfaRefArray nimbusArr = dset.GetRowsReferences();
				leafControlArr = leafControlArr.Intersection(nimbusArr);
			}
			return leafControlArr;
		}

		/// <summary>
		/// Builds the map of objects each leaf control in aControls must evaluate. First the object
		/// queries behind the base-use policies of those controls are run once each, with :BASE
		/// bound to the instance, and their non-empty results are cached by query. Then each
		/// selected leaf control instance collects the cached objects of its own base-use policies.
		/// </summary>
		public ComplianceEvalMap ComputeCSInstanceObjects(ComplianceCSInstance csInst, AlfaRefArray aControls)
		{
			AlfaRefArray baseUsePolicies = new AlfaRefArray();
			for (int i = 0; i < aControls.Count; i++) {
				baseUsePolicies.Add(csInst.GetControlsBaseUsePolicies(aControls[i]));
			}
			baseUsePolicies.RemoveDuplications();
			Hashtable objSetHash = new Hashtable();
			AlfaRefArray policyArr = csInst.Policies[baseUsePolicies].GetObjectQueries();
			int reportClassId = Cntx.GetClassId("ALFA_REPORT");
			// The query references are filtered by the report class id before execution.
			policyArr.RemoveIfClass(reportClassId, false);
			for (int i = 0; i < policyArr.Count; i++) {
				AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(policyArr[i]);
				if (report != null) {
					AlfaSqlQuery sql = report.CreateQuery(Cntx.ModelSource);
					AlfaStrArray paramNameArr = new AlfaStrArray();
					sql.GetParameterNames(paramNameArr);
					if (paramNameArr.Count > 0) {
						NameValueCollection paramCollection = new NameValueCollection();
						for (int j = 0; j < paramNameArr.Count; j++) {
							if (paramNameArr[j].ToUpperInvariant() == ":BASE") {
								paramCollection.Add(paramNameArr[j], csInst.Reference.ToSqlString());
							} else {
								throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid parameter used in Query '{0}'"), report.Name));
							}
						}
						sql.SetParameters(paramCollection, false);
					}
					AlfaDataSet dset = Cntx.ModelSource.GetDataSet(sql);
					if (dset.Count > 0) {
						objSetHash.Add(policyArr[i], dset.GetRowsReferences());
					}
				}
			}
			ComplianceEvalMap map = new ComplianceEvalMap(this);
			for (int i = 0; i < csInst.ControlInstances.Count; i++) {
				ComplianceCInstance cInst = csInst.ControlInstances[i];
				if (cInst.Leaf && aControls.Contains(cInst.Control)) {
					AlfaRefArray npolicyArr = cInst.PolicyAdjustment.GetBaseUsePolicyReferences();
					AlfaRefArray objQueryArr = csInst.Policies[npolicyArr].GetObjectQueries();
					for (int j = 0; j < objQueryArr.Count; j++) {
						AlfaRefArray objArr = (AlfaRefArray)objSetHash[objQueryArr[j]];
						if ((objArr != null) && (objArr.Count > 0)) {
							map.Add(cInst.Control, objArr);
						}
					}
				}
			}
			// The second pass must follow the first, because it spreads the objects already
			// gathered for a control with Update policies to the other leaf controls reached
			// through FindControlsForAttachObjects.
			for (int i = 0; i < csInst.ControlInstances.Count; i++) {
				ComplianceCInstance cInst = csInst.ControlInstances[i];
				if (cInst.Leaf && aControls.Contains(cInst.Control)) {
					AlfaRefArray updatePolicies = cInst.PolicyAdjustment.GetUpdatePolicyReferences();
					if (updatePolicies.Count == 0) {
						continue;
					}
					AlfaRefArray objArr = map.GetObjects(cInst.Control);
					if (objArr.Count > 0) {
						FindControlsForAttachObjects(csInst, updatePolicies, objArr, map);
					}
				}
			}
			return map;
		}
		
		/// <summary>
		/// Runs only from a status in the editable set. It marks the instance Dirty and clears the
		/// previous activation results in its own transaction, then releases the lock before
		/// queuing the RPC, so the worker's SetLock on the same name can succeed. Dirty stays set
		/// until a successful activation clears it.
		/// </summary>
		public void ActivateCSInstanceAsynch(AlfaReference csInstRef)
		{
			string lockStr = SetLock(csInstRef);
			try {
				string status = Cntx.GetStrValue(csInstRef, "Status", false);
				AlfaStrArray editableStatus = new AlfaStrArray(CMPLIStatusDef.EditableStatusSet, ',');
				if (!editableStatus.Contains(status)) {
					throw new AlfaSolutionException(string.Format(
						SolTr.Translate("The status {0} cannot be changed to {1}."), status, CMPLIStatusDef.ApprovedStatus));
				}
				Cntx.StartTransaction();
				Cntx.GetInstanceForUpdate(csInstRef);
				Cntx.PutValue(csInstRef, "Dirty", true);
				Cntx.ClearValue(csInstRef, "ActivationBegin");
				Cntx.ClearValue(csInstRef, "ActivationEnd");
				Cntx.ClearValue(csInstRef, "ActivationError");
				Cntx.EndTransaction(true);
			}
			finally {
				Cntx.ReleaseLock(lockStr);
			}
			// The RPC carries only the reference text and later calls ActivateCSInstanceRPC, which
			// rebuilds the reference and runs ActivateCSInstance.
			AlfaRPCObject rpcObject = new AlfaRPCObject("ITPlan", "ITPlanSolution.ComplianceManager", "ActivateCSInstanceRPC");
			rpcObject.Args = csInstRef.ToString();
			rpcObject.Execute(Cntx.ModelSource, true);
		}
		
		public void ActivateCSInstanceRPC(AlfaRPCObject anObject)
		{
			AlfaReference csInstRef = new AlfaReference(anObject.Args);
			ActivateCSInstance(csInstRef);
		}

		/// <summary>
		/// Background colours of the Complete cells in CreateEvalMap: green at or above
		/// def.GreenThreshold, yellow at or above def.YellowThreshold, otherwise red.
		/// </summary>
		public static Color Green = Color.FromArgb(191, 212, 47);
		public static Color Yellow = Color.FromArgb(225, 145, 0);
		public static Color Red = Color.FromArgb(183, 0, 4);
		
		/// <summary>
		/// Does the activation under the instance lock. The control set must have an indicator
		/// type. The objects of the chosen controls are computed and attached, every person with
		/// rights on any object and control pair is collected once, and one assignment per person
		/// is created in its own transaction. Dirty is then cleared and the status set to approved.
		/// Errors are not rethrown: the message is stored in ActivationError, and the timing fields
		/// are written whether the run succeeded or failed.
		/// </summary>
		public void ActivateCSInstance(AlfaReference csInstRef)
		{
			string lockStr = SetLock(csInstRef);
			DateTime theBegin = DateTime.Now;
			DateTime theEnd = DateTime.Now;
			string error = "";
			try {
				// Compute objects and classes pairs that have to analysed for evaluations
				evalManager = new ComplianceEvaluationManager(Cntx);
				evalManager.ManagerCompliance = true;
				ComplianceCSInstance csInst = ReadCSInstance(csInstRef);
				IndicatorType indType = null;
				AlfaReference indTypeRef = Cntx.GetRefValue(csInst.ControlSet, "IndicatorType");
				if (!indTypeRef.IsEmpty) {
					indType = evalManager.GetIndicatorType(indTypeRef);
				}
				if (indType == null) {
					throw new AlfaSolutionException(Tr.Translate("The activation failed because a valid compliance indicator is not defined for the compliance control set."));
				}
				AlfaRefArray allControls = GetControlsForEvaluation(csInst);
				// evalMap will be used in further, when calculating assignments, to notyfy the persons that corresponding object shall be evaluated
				ComplianceEvalMap evalMap = ComputeCSInstanceObjects(csInst, allControls);
				AttachObjectsToControls(csInst, evalMap);
				AlfaRefArray personArr = new AlfaRefArray();
				ComplianceRightsManager rightsMan = new ComplianceRightsManager(Cntx, this, csInst);
				rightsMan.Init("", AlfaReference.Empty, AlfaReference.Empty);
				AlfaRefArray allObjects = evalMap.GetAllObjects();
				for (int i = 0; i < allObjects.Count; i++) {
					AlfaRefArray objControlArr = evalMap.GetControls(allObjects[i]);
					for (int j = 0; j < objControlArr.Count; j++) {
						AlfaRefArray personPart = rightsMan.GetPersons(allObjects[i], objControlArr[j]);
						if ((personPart != null) && (personPart.Count > 0)) {
							personArr.Add(personPart);
						}
					}
				}
				personArr.RemoveDuplications();
				for (int i = 0; i < personArr.Count; i++) {
					Cntx.StartTransaction();
					try {
						CreateAssignment(csInst, personArr[i]);
					} finally {
						// Each transaction is ended with true even when CreateAssignment throws;
						// the exception then skips the remaining persons and the status change and
						// goes to the catch below.
						Cntx.EndTransaction(true);
					}
				}
				Cntx.StartTransaction();
				Cntx.GetInstanceForUpdate(csInstRef);
				Cntx.PutValue(csInstRef, "Dirty", false);
				Cntx.PutValue(csInstRef, "Status", CMPLIStatusDef.ApprovedStatus);
				Cntx.EndTransaction(true);
			}
			catch (Exception x) {
				// Only one level of InnerException is unwrapped, so the stored text is the inner
				// message when there is one; on success error stays empty.
				if (x.InnerException != null) {
					x = x.InnerException;
				}
				error = x.Message;
			}
			finally {
				// The outcome is written in a separate transaction that commits only when all
				// three values were put, and the lock is released afterwards.
				bool bTrans = false;
				try {
					Cntx.StartTransaction();
					Cntx.GetInstanceForUpdate(csInstRef);
					theEnd = DateTime.Now;
					Cntx.PutValue(csInstRef, "ActivationBegin", theBegin);
					Cntx.PutValue(csInstRef, "ActivationEnd", theEnd);
					Cntx.PutValue(csInstRef, "ActivationError", error);
					bTrans = true;
				} finally {
					Cntx.EndTransaction(bTrans);
				}
				Cntx.ReleaseLock(lockStr);
			}
		}
		
		/// <summary>
		/// Runs only on an approved instance. The preparation mirrors ActivateCSInstanceAsynch, but
		/// the Amend fields are cleared instead. The RPC argument is "reference:profile", so the
		/// mails sent by AmendCSInstance use the profile of the user who started the amendment.
		/// </summary>
		public void AmendCSInstanceAsynch(AlfaReference csInstRef)
		{
			string lockStr = SetLock(csInstRef);
			try {
				string status = Cntx.GetStrValue(csInstRef, "Status", false);
				if (status != CMPLIStatusDef.ApprovedStatus) {
					string csName = Cntx.GetStrValue(csInstRef, "Name");
					throw new AlfaSolutionException(string.Format(
						SolTr.Translate("The compliance project cannot be amended because {0} does not have an active release status."), csName));
				}
				Cntx.StartTransaction();
				Cntx.GetInstanceForUpdate(csInstRef);
				Cntx.PutValue(csInstRef, "Dirty", true);
				Cntx.ClearValue(csInstRef, "AmendBegin");
				Cntx.ClearValue(csInstRef, "AmendEnd");
				Cntx.ClearValue(csInstRef, "AmendError");
				Cntx.EndTransaction(true);
			}
			finally {
				Cntx.ReleaseLock(lockStr);
			}
			AlfaRPCObject rpcObject = new AlfaRPCObject("ITPlan", "ITPlanSolution.ComplianceManager", "AmendCSInstance");
			string arg = csInstRef.ToString();
			string emailProfile = Cntx.GetCurrentUserProfileName();
			rpcObject.Args = arg + ":" + emailProfile;
			rpcObject.Execute(Cntx.ModelSource, true);
		}
		
		/// <summary>
		/// The argument is split on ':'. The reference is taken only when there are at least two
		/// parts, and the profile only when there are exactly two. For "R:P" the instance is R and
		/// the profile is P.
		/// </summary>
		public void AmendCSInstance(AlfaRPCObject anObject)
		{
			AlfaReference csInstRef = AlfaReference.Empty;
			string emailProfile = "";
			AlfaStrArray args = new AlfaStrArray(anObject.Args, ':');
			if (args.Count > 1) {
				csInstRef = new AlfaReference(args[0]);
			}
			if (args.Count == 2) {
				emailProfile = args[1];
			}
			string lockStr = SetLock(csInstRef);
			DateTime theBegin = DateTime.Now;
			DateTime theEnd = DateTime.Now;
			string error = "";
			// Works like the activation except that no indicator type is required and the status
			// is not changed. Each collected person is notified through NotifyPersons, which
			// creates a missing assignment or mails the open ones.
			try {
				// Compute objects and classes pairs that have to analysed for evaluations
				evalManager = new ComplianceEvaluationManager(Cntx);
				evalManager.ManagerCompliance = true;
				ComplianceCSInstance csInst = ReadCSInstance(csInstRef);
				AlfaRefArray allControls = GetControlsForEvaluation(csInst);
				// evalMap will be used in further, when calculating assignments, to notyfy the persons that corresponding object shall be evaluated
				ComplianceEvalMap evalMap = ComputeCSInstanceObjects(csInst, allControls);
				AttachObjectsToControls(csInst, evalMap);
				AlfaRefArray personArr = new AlfaRefArray();
				ComplianceRightsManager rightsMan = new ComplianceRightsManager(Cntx, this, csInst);
				rightsMan.Init("", AlfaReference.Empty, AlfaReference.Empty);
				AlfaRefArray allObjects = evalMap.GetAllObjects();
				for (int i = 0; i < allObjects.Count; i++) {
					AlfaRefArray objControlArr = evalMap.GetControls(allObjects[i]);
					for (int j = 0; j < objControlArr.Count; j++) {
						AlfaRefArray personPart = rightsMan.GetPersons(allObjects[i], objControlArr[j]);
						if ((personPart != null) && (personPart.Count > 0)) {
							personArr.Add(personPart);
						}
					}
				}
				personArr.RemoveDuplications();
				for (int i = 0; i < personArr.Count; i++) {
					Cntx.StartTransaction();
					try {
						NotifyPersons(csInst, personArr[i], emailProfile);
					} finally {
						Cntx.EndTransaction(true);
					}
				}
				// Only Dirty is cleared here; the Amend fields are written in the finally block,
				// as for the activation.
				Cntx.StartTransaction();
				Cntx.GetInstanceForUpdate(csInstRef);
				Cntx.PutValue(csInstRef, "Dirty", false);
				Cntx.EndTransaction(true);
			}
			catch (Exception x) {
				if (x.InnerException != null) {
					x = x.InnerException;
				}
				error = x.Message;
			}
			finally {
				bool bTrans = false;
				try {
					Cntx.StartTransaction();
					Cntx.GetInstanceForUpdate(csInstRef);
					theEnd = DateTime.Now;
					Cntx.PutValue(csInstRef, "AmendBegin", theBegin);
					Cntx.PutValue(csInstRef, "AmendEnd", theEnd);
					Cntx.PutValue(csInstRef, "AmendError", error);
					bTrans = true;
				} finally {
					Cntx.EndTransaction(bTrans);
				}
				Cntx.ReleaseLock(lockStr);
			}
		}
		
		/// <summary>
		/// Returns an approved instance to the default status. It clears Dirty and the activation
		/// fields and deletes, with one SQL command, every ComplianceControlTable row of the
		/// instance. After this, AttachObjectsToControls treats all objects as unattached on the
		/// next activation.
		/// </summary>
		public void RollbackActivation(AlfaReference csInstRef)
		{
			string lockStr = SetLock(csInstRef);
			try {
				string status = Cntx.GetStrValue(csInstRef, "Status", false);
				if (status != CMPLIStatusDef.ApprovedStatus) {
					throw new AlfaSolutionException(string.Format(
						SolTr.Translate("The activation of the selected object cannot be rolled back because {0} does not have an active release status."), CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance")));
				}
				Cntx.GetInstanceForUpdate(csInstRef);
				Cntx.PutValue(csInstRef, "Status", CMPLIStatusDef.DefaultStatus);
				Cntx.PutValue(csInstRef, "Dirty", false);
				Cntx.ClearValue(csInstRef, "ActivationBegin");
				Cntx.ClearValue(csInstRef, "ActivationEnd");
				Cntx.ClearValue(csInstRef, "ActivationError");
				AlfaDeleteSql delSql = new AlfaDeleteSql("ComplianceControlTable");
				delSql.Where = "CSInstance CONTAINS " + csInstRef.ToSqlString();
				Cntx.ModelSource.ExecuteCommandSql(delSql);
			}
			finally {
				Cntx.ReleaseLock(lockStr);
			}
		}
		
		/// <summary>
		/// Extends the end date of an instance with no activation or amendment pending. If the
		/// start date or the new end date is unset the call returns silently. The new end date may
		/// not be before the start, before the current end or before today. The instance's EndDate
		/// and the TargetDate of its assignments whose status is not private, approved or closed
		/// are changed with direct SQL under the lock.
		/// </summary>
		public void ChangeCSInstanceEndDate(AlfaReference csInstRef, DateTime newEndDate, bool bSendReminder)
		{
			if (Cntx.GetBoolValue(csInstRef, "Dirty")) {
				throw new AlfaSolutionException(string.Format(
					SolTr.Translate("{0} is not accessible!"), CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance")));
			}
			DateTime startDate = Cntx.GetDateTimeValue(csInstRef, "StartDate");
			DateTime endDate = Cntx.GetDateTimeValue(csInstRef, "EndDate");
			if ((startDate == DateTime.MinValue) || (newEndDate == DateTime.MinValue)) return;
			if (startDate > newEndDate) {
				throw new AlfaSolutionException(SolTr.Translate("The new end date cannot be earlier than start date."));
			}
			if (endDate > newEndDate) {
				throw new AlfaSolutionException(SolTr.Translate("The new end date cannot be earlier than current end date."));
			}
			if (newEndDate < DateTime.Today) {
				throw new AlfaSolutionException(Tr.Translate("The new end date cannot be earlier than today's date."));
			}
			// These stay empty when no Assignment status definition exists, and then only
			// assignments with an empty status are excluded from the date change.
			string privateStatus = "";
			string approvedStatus = "";
			string closedStatus = "";
			AlfaReleaseStatusDef assignStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
			if (assignStatusDef != null) {
				privateStatus = assignStatusDef.PrivateStatus;
				approvedStatus = assignStatusDef.ApprovedStatus;
				closedStatus = assignStatusDef.ClosedStatus;
			}
			string lockStr = SetLock(csInstRef);
			try {
				AlfaUpdateSql updSql = new AlfaUpdateSql("ComplianceControlSetInstance");
				updSql.Where = "REFSTR = " + csInstRef.ToSqlString();
				updSql.Update = "EndDate = " + AlfaSql.GetDateSql(newEndDate, Cntx.ModelSource.DatabaseDriver);
				Cntx.ModelSource.ExecuteCommandSql(updSql);
				updSql = new AlfaUpdateSql("Assignment");
				updSql.Where = "(AND BelongsTo CONTAINS " + csInstRef.ToSqlString() + " Status <> '" + privateStatus + "' Status <> '" + approvedStatus + "' Status <> '" + closedStatus + "')";
				updSql.Update = "TargetDate = " + AlfaSql.GetDateSql(newEndDate, Cntx.ModelSource.DatabaseDriver);
				Cntx.ModelSource.ExecuteCommandSql(updSql);
				// A reminder goes to all persons of the instance, because NotifyPersons receives
				// an empty person.
				if (bSendReminder) {
					ComplianceCSInstance csInst = ReadCSInstance(csInstRef);
					NotifyPersons(csInst, AlfaReference.Empty);
				}
				// When the whole status text equals RetiredStatusSet, the approved status is put
				// back so the extended instance is active again.
				if (Cntx.GetStrValue(csInstRef, "Status", false) == CMPLIStatusDef.RetiredStatusSet) {
					Cntx.PutValue(csInstRef, "Status", CMPLIStatusDef.ApprovedStatus);
				}
			}
			finally {
				Cntx.ReleaseLock(lockStr);
			}
		}
		
		/// <summary>
		/// Adds objs to every leaf control not yet in the map whose base-use policies share at
		/// least one policy with updatePolicies, then repeats from that control's own update
		/// policies. A control is added to the map before the recursion, and controls already in
		/// the map are skipped, so each control is visited at most once and the recursion ends.
		/// </summary>
		public void FindControlsForAttachObjects(ComplianceCSInstance csInst, AlfaRefArray updatePolicies, AlfaRefArray objs, ComplianceEvalMap map)
		{
			for (int i = 0; i < csInst.ControlInstances.Count; i++) {
				ComplianceCInstance cInst = csInst.ControlInstances[i];
				if (cInst.Leaf && !map.Controls.Contains(cInst.Control) &&
					cInst.PolicyAdjustment.GetBaseUsePolicyReferences().Intersection(updatePolicies).Count != 0) {
					map.Add(cInst.Control, objs);
					AlfaRefArray npolicyArr = cInst.PolicyAdjustment.GetUpdatePolicyReferences();
					if (npolicyArr.Count > 0) {
						FindControlsForAttachObjects(csInst, npolicyArr, objs, map);
					}
				}
			}
		}
		
		/// <summary>
		/// Only an approved instance can be closed, and it receives the first entry of the
		/// comma-separated retired status set; an empty set leaves the status unchanged.
		/// </summary>
		public void CloseActiveCSInstance(AlfaReference csInstRef)
		{
			string status = Cntx.GetStrValue(csInstRef, "Status", false);
			if (status != CMPLIStatusDef.ApprovedStatus) {
				throw new AlfaSolutionException(string.Format(
					SolTr.Translate("The status {0} cannot be changed to {1}."), status, CMPLIStatusDef.RetiredStatusSet));
			}
			AlfaInstance inst = Cntx.GetInstanceForUpdate(csInstRef);
			AlfaStrArray retiredStatus = new AlfaStrArray(CMPLIStatusDef.RetiredStatusSet, ',');
			if (retiredStatus.Count > 0) {
				inst.PutValue("Status", retiredStatus[0]);
			}
		}
		
		/// <summary>
		/// For each control in the map, attaches only the objects that have no
		/// ComplianceControlTable row yet for this instance and control, so a repeated run does not
		/// duplicate rows. With 5 objects of which 3 are attached, 2 consecutive ids are reserved,
		/// 2 rows are inserted in one batch, and indicators are created only for those 2 objects.
		/// </summary>
		public void AttachObjectsToControls(ComplianceCSInstance csInst, ComplianceEvalMap map)
		{
			AlfaClass complianceControlTable = Cntx.ModelSource.FindClassByName("ComplianceControlTable");
			for (int i = 0; i < map.Controls.Count; i++) {
				AlfaReference controlRef = map.Controls[i];
				AlfaRefArray objArr = map.GetObjects(controlRef);
				if (objArr.Count != 0) {
					AlfaRefArray cntrlObjArr = GetControlObjects(csInst.Reference, controlRef, "");
					AlfaRefArray noAttachObjArr = objArr.Difference(cntrlObjArr);
					if (noAttachObjArr.Count != 0) {
						int firstId = Cntx.ModelSource.ReserveInstanceId(complianceControlTable, noAttachObjArr.Count);
						AlfaInstArray instArr = new AlfaInstArray(noAttachObjArr.Count);
						for (int j = 0; j < noAttachObjArr.Count; j++) {
							AlfaInstance inst = complianceControlTable.CreateInstance(firstId + j);
							instArr.Add(inst);
							inst.PutValue("Object", noAttachObjArr[j].ToString());
							inst.PutValue("CSInstance", csInst.Reference.ToString());
							inst.PutValue("Control", controlRef.ToString());
						}
						Cntx.ModelSource.InsertInstancesIntoDatabase(instArr);
						evalManager.CreateComplianceIndicators(csInst, controlRef, noAttachObjArr);
					}
				}
			}
		}
		
		/// <summary>
		/// Deletes the rows linking any of objRefs to the control within the instance, one instance
		/// at a time.
		/// </summary>
		public void DetachObjectsFromControl(AlfaReference csInstRef, AlfaReference controlRef, AlfaRefArray objRefs)
		{
			AlfaSql sql = new AlfaSql("ComplianceControlTable", "", "");
			sql.Where = "(AND CSInstance Contains '" + csInstRef + 
					"' Control Contains " + controlRef.ToSqlString() + 
					" Object ContainsOR " + objRefs.ToSqlString() + ")";
			AlfaDataSet dset = Cntx.GetDataSet(sql);
			for (int i = 0; i < dset.Count; i++) {
				Cntx.DeleteInstance(dset[i].Reference);
			}
		}
		
		/// <summary>
		/// Returns the objects attached to the control within the instance. A non-empty aClassName
		/// restricts them to that class through its class id; null or empty returns all of them.
		/// </summary>
		public AlfaRefArray GetControlObjects(AlfaReference csInstRef, AlfaReference controlRef, string aClassName)
		{
			AlfaSql sql = new AlfaSql("ComplianceControlTable", "Object", "");
			sql.Where = "(AND CSInstance Contains '" + csInstRef + "' Control Contains '" + controlRef + "'";
			if (aClassName != null && aClassName != "") {
				int classId = Cntx.GetClassId(aClassName);
				sql.Where += " Object TypeOf '" + classId + "'";
			}
			sql.Where += ")";
			AlfaDataSet dset = Cntx.GetDataSet(sql);
			return dset.GetColumnRefArray("Object");
		}
		
		/// <summary>
		/// Creates a mandatory "Compliance Evaluation" assignment due on the instance's EndDate,
		/// belonging to the instance, given by the current user to personRef, with the instance's
		/// Description. The caller supplies the transaction.
		/// </summary>
		private AlfaReference CreateAssignment(ComplianceCSInstance csInst, AlfaReference personRef)
		{
			string activityType = "Compliance Evaluation";
			string requirement = AssignmentType.Mandatory;
			AlfaReference assignerRef = Cntx.GetCurrentUser().Reference;
			AlfaInstance assignmentInst = Cntx.CreateInstance("Assignment");
			AssignmentManager.CreateAssignment(Cntx, assignmentInst.Reference, activityType, requirement, csInst.EndDate, 
											csInst.Reference, assignerRef, personRef);
			Cntx.CopyInstance(csInst.Reference, assignmentInst.Reference, "Description");
			return assignmentInst.Reference;
		}

		/// <summary>
		/// Uses the current user's profile name for the mails.
		/// </summary>
		public void NotifyPersons(ComplianceCSInstance csInst, AlfaReference aPerson)
		{
			string emailProfile = Cntx.GetCurrentUserProfileName();
			NotifyPersons(csInst, aPerson, emailProfile);
		}
		
		/// <summary>
		/// Requires an approved instance. For a given person with no assignment on the instance,
		/// one is created and its creation mail is sent. Otherwise creation mails are resent for
		/// the instance's assignments, for that person only when one is given. With no person and
		/// no assignments nothing is sent.
		/// </summary>
		public void NotifyPersons(ComplianceCSInstance csInst, AlfaReference aPerson, string aProfileName)
		{
			if (Cntx.GetStrValue(csInst.Reference, "Status", false) != CMPLIStatusDef.ApprovedStatus) {
				throw new AlfaSolutionException(string.Format(
					SolTr.Translate("The operation cannot be executed because {0} does not have an active release status."),
					CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance")));
			}
			AlfaSql sql = new AlfaSql("Assignment", "Status", "");
			sql.Where = "(AND BelongsTo CONTAINS " + csInst.Reference.ToSqlString();
			if (!aPerson.IsEmpty) {
				sql.Where += " AssignedTo CONTAINS " + aPerson.ToSqlString();
			}
			sql.Where += ")";
			string privateStatus = "";
			string approvedStatus = "";
			string closedStatus = "";
			AlfaReleaseStatusDef assignStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
			if (assignStatusDef != null) {
				privateStatus = assignStatusDef.PrivateStatus;
				approvedStatus = assignStatusDef.ApprovedStatus;
				closedStatus = assignStatusDef.ClosedStatus;
			}
			AlfaDataSet dset = Cntx.GetDataSet(sql);
			if (!aPerson.IsEmpty && dset.Count == 0) {
				AlfaReference aRef = CreateAssignment(csInst, aPerson);
				AssignmentManager.SendCreationMail(Cntx, aRef, "", false, "CMPL_UserEvaluationsObjectView", aProfileName);
				return;
			}
			for (int i = 0; i < dset.Count; i++) {
				string status = dset.GetString(i, "Status", false);
				// Assignments in the private, approved or closed status are not mailed again.
				if (status.Equals(privateStatus) || status.Equals(approvedStatus) || status.Equals(closedStatus)) {
					continue;
				}
				AssignmentManager.SendCreationMail(Cntx, dset[i].Reference, "", false, "CMPL_UserEvaluationsObjectView", aProfileName);
			}
		}
		
		/// <summary>
		/// Builds the map and the object data set for one class, restricted by aFilter. Show and
		/// sort columns default to Name when none are configured. An instance that is not active,
		/// closed or retired is previewed by computing its objects on the fly; otherwise the stored
		/// indicators are read. The matching objects are then loaded in batches, and active, closed
		/// or retired instances get a coloured Complete column.
		/// </summary>
		public ComplianceEvalMap CreateEvalMap(ComplianceCSInstance csInst, AlfaClassEntry classEntry, AlfaReference personRef,
								ComplianceSearchFilter aFilter)
		{
			ComplianceEvalMap map = new ComplianceEvalMap(this);
			string classToEval = classEntry.ClassName;
			AlfaStrArray showCol = new AlfaStrArray(classEntry.ShowProps, ',');
			if (showCol.Count == 0) {
				showCol.Add("Name");
			}
			AlfaStrArray sortCol = new AlfaStrArray(classEntry.SortProps, ',');
			if (sortCol.Count == 0) {
				sortCol.Add("Name");
			}
			int classId = Cntx.GetClassId(classEntry.ClassName);
			Hashtable completePercentH = new Hashtable();
			// The preview path fills aFilter.Objects with every object of the class for the
			// filter's controls and then applies the filter's object pattern to that list.
			if (!csInst.Active && !csInst.Closed && !csInst.Retired) {
				map = ComputeCSInstanceObjects(csInst, aFilter.Controls);
				map = map.GetSubMap(Cntx, csInst, classEntry.ClassName, aFilter.Controls);
				aFilter.Objects = map.GetAllObjects();
				aFilter.ApplyObjectPattern(Cntx, classEntry.ClassName);
			} else {
				AlfaStrArray classNameArr = new AlfaStrArray(classEntry.ClassName);
				ComplianceRightsManager rightsMan = new ComplianceRightsManager(Cntx, this, csInst);
				// When a person is given, aFilter.Objects is first narrowed to that person's
				// objects so the indicator data set is built only for them. The list is then
				// cleared and refilled from the indicator rows.
				if (!personRef.IsEmpty) {
					rightsMan.Init(classEntry.ClassName, AlfaReference.Empty, personRef);
					aFilter.Objects = rightsMan.GetObjects(personRef);
				}
				map.IndicatorDataSet = evalManager.CreateComplianceIndicatorDataSet(csInst, classNameArr, aFilter);
                aFilter.Objects.Clear();
				for  (int i = 0; i < map.IndicatorDataSet.Count; i++) {
					AlfaReference obj = map.IndicatorDataSet.GetReference(i, "Object");
					AlfaReference control = map.IndicatorDataSet.GetReference(i, "Control");
					// HasEditRights is reached only when personRef is set, which is also the only
					// case in which rightsMan was initialised.
					if (personRef.IsEmpty || rightsMan.HasEditRights(obj, control, personRef)) {
						map.Add(control, obj);
						aFilter.Objects.Add(obj);
						// Counts, per object, the indicator rows with a non-empty SemanticValue;
						// this count is the numerator of the Complete percentage.
						if (map.IndicatorDataSet.GetString(i, "SemanticValue", false) != "") {
							int completePercent = 0;
							if (completePercentH.ContainsKey(obj)) {
								completePercent = (int)completePercentH[obj];
							}
							completePercentH[obj] = ++completePercent;
						}				
					}
				}
				aFilter.Objects.RemoveDuplications();
			}
			if (aFilter.Objects.Count == 0) {
				return map;
			}
			AlfaDataSet dsAll = null;
			// Objects are queried 100 at a time with an OR of RefStr conditions, so 250 objects
			// need three queries covering 100, 100 and 50 objects, and the results are merged into
			// dsAll.
			int step = 100;
			int k = 0;
			while (true) {
				AlfaSql sql = new AlfaSql(classToEval, showCol.ToCommaString(), sortCol.ToCommaString());
				int lastIndex = k + step;
				if (lastIndex > aFilter.Objects.Count) {
					lastIndex = aFilter.Objects.Count;
				}
				string where = "";
				for (int j = k; j < lastIndex; j++) {
					where += "RefStr like " + aFilter.Objects[j].ToSqlString() + " ";
				}
				k = lastIndex;
				if (where == "") {
					break;
				}
				where = "(OR " + where + ")";
				sql.Where = where;
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");
				if (dsAll == null) {
					dsAll = ds;
				} else {
					dsAll.AddDataSet(ds, false);
				}
				if (k >= aFilter.Objects.Count) break;
			}
			if (dsAll == null) {
				return map;
			}
			CommonUtil.CreateDataSetInfo(Cntx, dsAll, classEntry);
			map.ObjectDataSet = dsAll;
			// The merged set is sorted after all batches are in, since each batch was sorted only
			// on its own.
			dsAll.Sort();
			if (csInst.Active || csInst.Closed || csInst.Retired) {
				map.ObjectDataSet.AddColumn("Complete", AlfaValueType.String, true);
				int completeColIndex = map.ObjectDataSet.GetColIndex("Complete");
				map.ObjectDataSet.Info.CreateColInfo(SolTr.Translate("Complete"), completeColIndex);
				// Rows are visited from the end so RemoveAt does not shift any row that has not
				// been visited yet.
				for (int i = map.ObjectDataSet.Count - 1; i >= 0; i--) {
					int percent = 0;
					AlfaRefArray objControlArr = new AlfaRefArray();
					if (completePercentH.ContainsKey(map.ObjectDataSet[i].Reference)) {
						int val = (int)completePercentH[map.ObjectDataSet[i].Reference];
						objControlArr = map.GetControls(map.ObjectDataSet[i].Reference);
						if (objControlArr.Count != 0 && val != 0) {
							// The percentage is the evaluated count over the number of controls
							// for the object: 3 evaluated of 4 controls gives 3 / 0.04 = 75. An
							// object without counted rows stays at 0.
							percent = (int)Math.Round(val / (objControlArr.Count / 100.0));
						}
					}
					// With OnlyNotEvaluatedObjects, fully evaluated objects at exactly 100 percent
					// are dropped from the result.
					if (aFilter.OnlyNotEvaluatedObjects && percent == 100) {
						map.ObjectDataSet.Rows.RemoveAt(i);
						continue;
					}
					map.ObjectDataSet[i].Values[completeColIndex].Set(percent.ToString() + "%");
					// The green threshold is checked before the yellow one, so a value reaching
					// both is green.
					Color clr = Red;
					if (percent >= def.GreenThreshold) {
						clr = Green;
					} else if (percent >= def.YellowThreshold) {
						clr = Yellow;
					}
					map.ObjectDataSet[i].CreateCellInfo(completeColIndex, true).BgColor = clr;
				}
			}
			return map;
		}
	}
}
