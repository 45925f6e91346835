/*
 * Supports compliance searching and rights checks. ComplianceSearchFilter holds search criteria
 * and narrows its own object and control lists by name pattern. ComplianceRightsHash is a two-way
 * index between objects and persons. ComplianceRightsManager builds one such index per policy of a
 * control-set instance from responsible users, role rows and rights queries. It caches them per
 * policy and per query until the next Init, which also fixes the object and person scope that
 * every later lookup inherits.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution
{
	public class ComplianceSearchFilter
	{
		public string ObjectPattern = "";
		public string ControlPattern = "";
		public AlfaRefArray Controls = new AlfaRefArray();
		public AlfaRefArray Objects = new AlfaRefArray();
		public bool OnlyNotEvaluatedObjects = false;
		
		/// <summary>
		/// True only when every criterion is unset; a filter with any objects, controls, pattern
		/// or OnlyNotEvaluatedObjects set does not report empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return Objects.Count == 0 && Controls.Count == 0 &&
				IsObjectPatternEmpty && IsControlPatternEmpty && !OnlyNotEvaluatedObjects; }
		}
		
		public bool IsObjectPatternEmpty
		{
			// An empty string, a lone % or a lone * all mean no pattern.
			get { return ObjectPattern == "" || ObjectPattern == "%" || ObjectPattern == "*"; }
		}
		
		public bool IsControlPatternEmpty
		{
			get { return ControlPattern == "" || ControlPattern == "%" || ControlPattern == "*"; }
		}
		
		public void ApplyObjectPattern(IAlfaContext aCntx, string aClassName)
		{
			// Narrows only an Objects list that is already nonempty: with Objects {A,B} and names
			// matching {B,C}, Objects becomes {B}. An empty list stays empty even when a pattern
			// is set.
			if (!IsObjectPatternEmpty && Objects.Count > 0)
			{
				AlfaSql aSql = new AlfaSql(aClassName, "");
				aSql.Where = "Name like '" + AlfaSql.GetSqlString(ObjectPattern) + "'";
				AlfaRefArray objs = aCntx.GetDataSet(aSql).GetRowsReferences();
				Objects = Objects.Intersection(objs);
			}
		}
		
		/// <summary>
		/// Same narrowing as ApplyObjectPattern, applied against ComplianceControl names.
		/// </summary>
		public void ApplyControlPattern(IAlfaContext aCntx)
		{
			if (!IsControlPatternEmpty && Controls.Count > 0)
			{
				AlfaSql aSql = new AlfaSql("ComplianceControl", "");
				aSql.Where = "Name like '" + AlfaSql.GetSqlString(ControlPattern) + "'";
				AlfaRefArray ctls = aCntx.GetDataSet(aSql).GetRowsReferences();
				Controls = Controls.Intersection(ctls);
			}
		}
		
	}
	
	public class ComplianceRightsHash
	{
		/// <summary>
		/// personObjs and objPersons mirror each other; Add always updates both.
		/// </summary>
		private System.Collections.Hashtable personObjs = new System.Collections.Hashtable();
		private System.Collections.Hashtable objPersons = new System.Collections.Hashtable();
		
		public void Add(AlfaReference anObj, AlfaReference aPerson)
		{
			// Empty references are ignored, so neither side gets a one-sided entry.
			if (anObj.IsEmpty || aPerson.IsEmpty)
				return;
			
			AlfaRefArray objs = (AlfaRefArray)personObjs[aPerson];
			if (objs == null)
			{
				objs = new AlfaRefArray();
				personObjs[aPerson] = objs;
			}
			objs.Adjoin(anObj);
			
			AlfaRefArray persons = (AlfaRefArray)objPersons[anObj];
			if (persons == null)
			{
				persons = new AlfaRefArray();
				objPersons[anObj] = persons;
			}
			persons.Adjoin(aPerson);
		}
		
		public void Add(AlfaReference anObj, AlfaRefArray aPersons)
		{
			for (int i = 0; i < aPersons.Count; ++i)
				Add(anObj, aPersons[i]);
		}
		
		public void Add(AlfaRefArray objs, AlfaReference aPerson)
		{
			for (int i = 0; i < objs.Count; ++i)
				Add(objs[i], aPerson);
		}
		
		/// <summary>
		/// Returns the stored array itself when present, so a caller that changes it changes the
		/// index; otherwise returns a new empty array.
		/// </summary>
		public AlfaRefArray GetPersons(AlfaReference anObj)
		{
			AlfaRefArray pers = (AlfaRefArray)objPersons[anObj];
			if (pers != null)
				return pers;
			
			return new AlfaRefArray();
		}
		
		public AlfaRefArray GetObjects(AlfaReference aPerson)
		{
			AlfaRefArray objs = (AlfaRefArray)personObjs[aPerson];
			if (objs != null)
				return objs;
			
			return new AlfaRefArray();
		}
	}
	
	public class ComplianceRightsManager
	{
		/// <summary>
		/// Scope set by Init; an empty value means no restriction on objects or persons.
		/// </summary>
		private AlfaReference objectRef = AlfaReference.Empty;
		private AlfaReference personRef = AlfaReference.Empty;
		private IAlfaContext Cntx;
		private ComplianceManager cmplMan;
		private ComplianceCSInstance csInst;
		
		/// <summary>
		/// Maps each policy reference to its built rights index, and each rights query reference to
		/// the index returned by the manager; both caches live until the next Init.
		/// </summary>
		private System.Collections.Hashtable policyHash = new System.Collections.Hashtable();
		private System.Collections.Hashtable queryHash = new System.Collections.Hashtable();
		
		public ComplianceRightsManager(IAlfaContext aCntx, ComplianceManager aManager, ComplianceCSInstance aCSInst)
		{
			Cntx = aCntx;
			cmplMan = aManager;
			csInst = aCSInst;
		}
		
		/// <summary>
		/// Clears both caches, then builds indexes for every policy of the class, or of all classes
		/// when aClassName is "". Other policies are built lazily later with the same scope.
		/// </summary>
		public void Init(string aClassName, AlfaReference anObj, AlfaReference aPerson)
		{
			objectRef = anObj;
			personRef = aPerson;
			policyHash.Clear();
			queryHash.Clear();
			
			for (int i = 0; i < csInst.Policies.Count; ++i)
			{
			  	CompliancePolicy aPolicy = csInst.Policies[i];
				if (aClassName == "" || aPolicy.ClassName == aClassName)
					GetPolicyHash(aPolicy);
			}
		}
		
		/// <summary>
		/// Cached per policy. A policy with no responsibility check, no role types and no rights
		/// queries gets an empty index without running any query.
		/// </summary>
		private ComplianceRightsHash GetPolicyHash(CompliancePolicy aPolicy)
		{
			ComplianceRightsHash cHash = (ComplianceRightsHash)policyHash[aPolicy.Reference];
			if (cHash != null)
				return cHash;
			
			cHash = new ComplianceRightsHash();
			policyHash[aPolicy.Reference] = cHash;
			
			if (!aPolicy.CheckResp && aPolicy.RoleTypes.Count == 0 && aPolicy.RightsQueries.Count == 0)
				return cHash;
			
			AlfaStrArray strs = new AlfaStrArray();
			string joinStr = "";
			string whereStr = "";
			// With an object in scope, the query is limited to that object's row.
			if (!objectRef.IsEmpty)
				whereStr = aPolicy.ClassName + ".RefStr = " + objectRef.ToSqlString();
			
			if (aPolicy.CheckResp)
				strs.Add(aPolicy.ClassName + ".ResponsibleUser");
			if (aPolicy.RoleTypes.Count > 0)
			{
				strs.Add("Role.RoleType");
				strs.Add("Role.Responsible");
				// The left join keeps objects that have no roles; an object with several roles
				// comes back as several rows, each checked below.
				joinStr = "LeftJoin Role ON Role.Object = " + aPolicy.ClassName + ".RefStr";
			}
			
			if (whereStr != "")
				whereStr = "(AND " + whereStr + ")";
			
			// When only rights queries apply, no columns are selected and the rows serve for their
			// references alone.
			AlfaSql aSql = new AlfaSql(aPolicy.ClassName, strs.ToCommaString());
			aSql.SetVersion5();
			aSql.Join = joinStr;
			aSql.Where = whereStr;
			AlfaDataSet ds = Cntx.GetDataSet(aSql);
			
			for (int i = 0; i < ds.Count; ++i)
			{
				AlfaReference aRef = ds[i].Reference;
				if (aPolicy.CheckResp)
				{
					AlfaReference cntr = ds.GetReference(i, aPolicy.ClassName + ".ResponsibleUser");
					// With a person in scope, only rows whose responsible user is that person are
					// recorded.
					if (personRef.IsEmpty || personRef.Equals(cntr))
						cHash.Add(aRef, cntr);
				}
				
				if (aPolicy.RoleTypes.Count > 0)
				{
					AlfaReference roleType = ds.GetReference(i, "Role.RoleType");
					AlfaReference cntr = ds.GetReference(i, "Role.Responsible");
					if (!roleType.IsEmpty && !cntr.IsEmpty
							&& aPolicy.RoleTypes.Contains(roleType))
					{
						if (personRef.IsEmpty || personRef.Equals(cntr))
							cHash.Add(aRef, cntr);
					}
				}
				
				for (int j = 0; j < aPolicy.RightsQueries.Count; ++j)
				{
				  	AlfaReference qRef = aPolicy.RightsQueries[j];
					// Each rights query runs at most once per Init, and its index is reused by
					// every policy that lists it.
					ComplianceRightsHash qHash = (ComplianceRightsHash)queryHash[qRef];
					if (qHash == null)
					{
						qHash = cmplMan.ExecuteRightsQuery(csInst.Reference, aPolicy.ClassName, 
						    	aPolicy.RightsQueries[j], objectRef, personRef);
						queryHash[qRef] = qHash;
					}
					
					AlfaRefArray cntrs = qHash.GetPersons(aRef);
					// With a person in scope, all persons the query grants for the object are
					// added when that person is among them: for grants {P1,P2} and scope P1, both
					// P1 and P2 are recorded.
					if (personRef.IsEmpty || cntrs.Contains(personRef))
						cHash.Add(aRef, cntrs);
				}
			}
			
			return cHash;
		}
		
		/// <summary>
		/// True when any base-use policy of the control that targets the object's class grants
		/// aPerson. Indexes use the Init scope, so after an Init for another object they hold no
		/// entry for objRef and the result is false.
		/// </summary>
		public bool HasEditRights(AlfaReference objRef, AlfaReference aControl, AlfaReference aPerson)
		{
			AlfaRefArray pRefs = csInst.GetControlsBaseUsePolicies(aControl);
			string className = Cntx.GetClassName(objRef);
			for (int i = 0; i < pRefs.Count; ++i)
			{
				CompliancePolicy aPolicy = csInst.Policies[pRefs[i]];
				if (aPolicy != null && aPolicy.ClassName == className)
				{
				  	AlfaRefArray pers = GetPolicyHash(aPolicy).GetPersons(objRef);
				  	if (pers != null && pers.Contains(aPerson))
				  		return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Covers only the indexes already built by Init or by earlier lookups; duplicates across
		/// policies are removed.
		/// </summary>
		public AlfaRefArray GetObjects(AlfaReference aPerson)
		{
		  	AlfaRefArray objs = new AlfaRefArray();
		  	System.Collections.ArrayList hashVals = new System.Collections.ArrayList(policyHash.Values);
		  	for (int i = 0; i < hashVals.Count; ++i)
		  	{
		  		AlfaRefArray arr = ((ComplianceRightsHash)hashVals[i]).GetObjects(aPerson);
		  		objs.Add(arr);
		  	}
		  	objs.RemoveDuplications();
		  	return objs;
		}
		
		/// <summary>
		/// Selects policies the same way as HasEditRights but returns every granted person; a
		/// person granted by several policies appears once per policy.
		/// </summary>
		public AlfaRefArray GetPersons(AlfaReference objRef, AlfaReference aControl)
		{
		  	AlfaRefArray pers = new AlfaRefArray();
			AlfaRefArray pRefs = csInst.GetControlsBaseUsePolicies(aControl);
			string className = Cntx.GetClassName(objRef);
			for (int i = 0; i < pRefs.Count; ++i)
			{
				CompliancePolicy aPolicy = csInst.Policies[pRefs[i]];
				if (aPolicy != null && aPolicy.ClassName == className)
				{
				  	AlfaRefArray arr = GetPolicyHash(aPolicy).GetPersons(objRef);
				  	if (arr.Count > 0)
				  		pers.Add(arr);
				}
			}
			return pers;
		}
	}
}
