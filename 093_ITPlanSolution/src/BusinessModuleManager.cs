/*
 * Builds trees of business modules from stored "BusinessModule" rows, gives new modules dotted
 * LevelIDs, and lists the services that modules offer or request and the supports of a chain. Each
 * tree is built in two passes: one BusinessModule is made per row and stored in a Hashtable keyed
 * by reference, and then each node is attached to its parent found in that table. Top entries go
 * into a BusinessModuleArray. That array is sorted through BusinessModule's IComparable on
 * LevelIDNum, and its levels are numbered from the top down. AddChild takes the child's depth from
 * the parent's depth at that moment, so EnumerateLevels must run after the tree is complete.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;


namespace ITPlanSolution
{
	public class BusinessModuleManager
	{
		/// <summary>
		/// Every instance query in this class runs through this context.
		/// </summary>
		protected IAlfaContext cntx;

		public BusinessModuleManager(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public IAlfaContext Cntx
		{
			get {return cntx;}
		}

		/// <summary>
		/// Root modules get the last root's LevelID plus one, so a last root of "3" gives "4", and
		/// a model with no roots gives "1". A child gets the parent's LevelID, a dot and the
		/// highest existing child number plus one (at least the child count plus one), so parent
		/// "2.1" with children "2.1.1" to "2.1.3" gives "2.1.4". Any
		/// failure is swallowed, which leaves LevelID unchanged.
		/// </summary>
		public static void CreateLevelID(IAlfaContext aCntx, AlfaReference aRef)
		{
			try
			{
				AlfaReference parent = aCntx.GetRefValue(aRef, "Parent");
				AlfaReference model = aCntx.GetRefValue(aRef, "Model");

				AlfaSql i1;
				AlfaDataSet ds1;
				string lvlID;

				if (parent.IsEmpty) 
				{
					// Sorted by LevelIDNum, so the last row is the root that sorts highest by that
					// column.
					i1 = new AlfaSql("BusinessModule", "LevelIDNum,LevelID", "LevelIDNum");

					i1.Where = "(AND Model Contains " + model.ToSqlString() + " Parent IS NULL)";

					ds1 =  aCntx.GetDataSet(i1);

					lvlID = "1";

					if (ds1.Count > 0)
					{
						lvlID = ds1.GetString(ds1.Count - 1,"LevelID");
						// A last root LevelID that is not an integer is kept as it is, not
						// incremented.
						try
						{
							int lvlID1 = int.Parse(lvlID) +1;
							lvlID = lvlID1.ToString();
						}
						catch{}
					}

					aCntx.PutValue(aRef,"LevelID",lvlID);

					return;
				}


				string parLvlID = aCntx.GetStrValue(parent,"LevelID");

				AlfaSql lSql = new AlfaSql("BusinessModule", "LevelIDNum,LevelID", "LevelIDNum");

				// Fetches only the parent's direct children, whose LevelIDs NextChildNumber scans.
				lSql.Where = "Parent CONTAINS '" + parent + "'";

				AlfaDataSet lDs =  aCntx.GetDataSet(lSql);

				parLvlID = parLvlID + "." + NextChildNumber(lDs);

				aCntx.PutValue(aRef,"LevelID",parLvlID);
			}
			catch {}
		}

		/// <summary>
		/// The number of a new child: the highest last part of the children's LevelIDs plus one,
		/// at least the child count plus one.
		/// </summary>
		internal static int NextChildNumber(AlfaDataSet aChildren)
		{
			int next = aChildren.Count + 1;
			for (int i = 0; i < aChildren.Count; i++)
			{
				string childID = aChildren.GetString(i,"LevelID");
				try
				{
					// The text after the last dot is parsed, so "2.1.7" gives 8. An ID with no dot
					// is parsed whole, because LastIndexOf returns -1. Entries that do not parse
					// are skipped.
					int num = int.Parse(childID.Substring(childID.LastIndexOf('.') + 1)) + 1;
					if (num > next) next = num;
				}
				catch{}
			}
			return next;
		}
	
		/// <summary>
		/// Returns all root modules of the model, or, if aRootRef is not empty, only that module
		/// with its subtree, as a sorted tree with levels counted from 0.
		/// </summary>
		public BusinessModuleArray ReadModuleTree(QuanoLix.AlfaReference aModelRef, AlfaReference aRootRef)
		{
			AlfaSql sql= new AlfaSql("BusinessModule", "LevelIDNum,LevelID,Name,Parent", "LevelIDNum");
	
			if (!aRootRef.IsEmpty) 
			{
				string currLvlIDNum = Cntx.GetStrValue(aRootRef,"LevelIDNum");
				// A prefix match selects the root and every module whose LevelIDNum begins with
				// the root's LevelIDNum.
				sql.Where = "LevelIDNum like '" + currLvlIDNum + "%'";
			}


			// Where is still empty only when no root was given.
			if (sql.Where == "") sql.Where = "Model Contains " + aModelRef.ToSqlString();
			else sql.Where = "(AND " + sql.Where + " Model Contains " + aModelRef.ToSqlString() + ")";

			AlfaDataSet ds =cntx.GetDataSet(sql);

			BusinessModuleArray bmA = new BusinessModuleArray(100);

			Hashtable hList = new Hashtable();

			for (int i=0;i< ds.Count;i++) {
				AlfaReference currRef = ds[i].Reference;
				BusinessModule bm = new BusinessModule(currRef, ds.GetString(i,"LevelID"), ds.GetString(i,"Name"), ds.GetString(i,"LevelIDNum"));
				bm.ParentRef = ds.GetReference(i,"Parent");

				// Hashtable.Add throws if the same reference appears twice.
				hList.Add(bm.Reference,bm);

				// The requested root becomes a top entry even though it has a parent, because that
				// parent lies outside the queried rows.
				if (bm.ParentRef.IsEmpty || currRef.Equals(aRootRef))
				{
					bmA.Add(bm);
				}
			}

			// Parents are attached only after every node exists, so row order does not matter. A
			// node whose parent is not in the table stays detached.
			IDictionaryEnumerator enumerator =  hList.GetEnumerator();
			while (enumerator.MoveNext())
			{
				BusinessModule bm = enumerator.Value as BusinessModule;

				if (!bm.ParentRef.IsEmpty)
				{
					BusinessModule bmP = (BusinessModule) hList[bm.ParentRef];
					if (bmP != null)
					{
						bmP.AddChild(bm);
					}
				}
			}

			bmA.Sort();
			
			// Levels set by AddChild depend on the Hashtable's order and may be stale, so they are
			// recomputed here from 0.
			bmA.EnumerateLevels(0);

			for (int i = 0; i < bmA.Count; i++)
			{
				bmA[i].SortChildren();
			}
			

			return bmA;
		}

		/// <summary>
		/// For a set of module references, returns each module whose parent is not in the set, with
		/// its direct children attached. Grandchildren are not loaded.
		/// </summary>
		public BusinessModuleArray ReadTwoLevelModules(AlfaRefArray moduleRefs)
		{
			if (moduleRefs.Count == 0)
			{
				return new BusinessModuleArray();
			}

			AlfaSql sql= new AlfaSelectSql("BusinessModule", moduleRefs, "LevelIDNum,LevelID,Name,Parent", "LevelIDNum");

			AlfaDataSet ds =cntx.GetDataSet(sql);

			RefHashArray refHashA = new RefHashArray(moduleRefs);

			BusinessModuleArray bmA = new BusinessModuleArray(100);

			Hashtable hList = new Hashtable();

			AlfaReference currRef;
			int i;
			for (i=0;i< ds.Count;i++) {
				currRef = ds[i].Reference;
				AlfaReference parentRef = ds.GetReference(i,"Parent");
				// A module whose parent is also in the set is dropped, so only the highest modules
				// of the set become entries.
				if (!refHashA.Contains(parentRef))
				{
					BusinessModule bmP = new BusinessModule(currRef, ds.GetString(i,"LevelID"), ds.GetString(i,"Name"), ds.GetString(i,"LevelIDNum"));

					hList.Add(bmP.Reference,bmP);
					bmA.Add(bmP);
				}

			}

			AlfaRefArray childrenOf = bmA.GetReferences();

			if (childrenOf.Count > 0)
			{
				sql = new AlfaSql("BusinessModule", "LevelIDNum,LevelID,Name,Parent", "LevelIDNum");
				// Children are fetched by parent alone, so they need not be in moduleRefs.
				sql.Where = "Parent ContainsOR " + childrenOf.ToSqlString();

				ds = cntx.GetDataSet(sql);

				for (i=0;i< ds.Count;i++) 
				{
					currRef = ds[i].Reference;

					AlfaReference parentRef = ds.GetReference(i,"Parent");

					// Rows whose parent is not among the entries are ignored.
					BusinessModule bmP = (BusinessModule) hList[parentRef];

					if (bmP != null)
					{
						BusinessModule bm = new BusinessModule(currRef, ds.GetString(i,"LevelID"), ds.GetString(i,"Name"), ds.GetString(i,"LevelIDNum"));
						bmP.AddChild(bm);
					}
				}

				bmA.Sort();

				for (i=0;i<bmA.Count;i++) 
				{
					bmA[i].SortChildren();
				}
			}
				 
			return bmA;
		}


		public AlfaDataSet GetRequestedServices(AlfaReference aModuleRef, bool bJoinName)
		{
			return GetServices(aModuleRef, true, bJoinName);
		}

		/// <summary>
		/// Lists the functions a module requests or offers, with Name, Caption and Function
		/// columns. When bJoinName is true, a non-empty Caption replaces Name and the Caption
		/// column is removed.
		/// </summary>
		AlfaDataSet GetServices(AlfaReference aModuleRef, bool bRequester, bool bJoinName)
		{
			AlfaSql sql = new AlfaSql("BusinessModuleService", "BusinessFunction.Name,BusinessModuleService.Caption,BusinessModuleService.Function", "");
			sql.Join = "InnerJoin BusinessFunction ON BusinessModuleService.Function = BusinessFunction.RefStr";
			if (bRequester) sql.Where = "BusinessModuleService.Requester Contains " + aModuleRef.ToSqlString();
			else sql.Where = "BusinessModuleService.Offeror Contains " + aModuleRef.ToSqlString();

			AlfaDataSet ds =Cntx.GetDataSet(sql);
			ds.RenameColumn("BusinessFunction.Name", "Name");
			ds.RenameColumn("BusinessModuleService.Caption", "Caption");
			ds.RenameColumn("BusinessModuleService.Function", "Function");

			if (bJoinName)
			{
				for (int i = 0; i < ds.Count; i++)
				{
					string currCaption = ds.GetString(i,"Caption");
					if (currCaption != "") ds.SetValue(i,"Name", currCaption);
				}
				ds.RemoveColumn("Caption");
			}

			return ds;
		}

		public AlfaDataSet GetOfferedServices(AlfaReference aModuleRef, bool bJoinName)
		{
			return GetServices(aModuleRef, false, bJoinName);
		}

		/// <summary>
		/// Returns reference–name pairs for the given services, sorted by display name, where a
		/// non-empty Caption wins over the function's name.
		/// </summary>
		public AlfaRefImageArray GetServiceImages(AlfaRefArray servRefs)
		{			
			AlfaSql sql = new AlfaSelectSql("BusinessModuleService", servRefs, "BusinessFunction.Name,BusinessModuleService.Caption", "");
			sql.Join = "InnerJoin BusinessFunction ON BusinessModuleService.Function = BusinessFunction.RefStr";
			AlfaDataSet ds =Cntx.GetDataSet(sql);
			ds.RenameColumn("BusinessFunction.Name", "Name");

			ds.RenameColumn("BusinessModuleService.Caption", "Caption");

			for (int i = 0; i < ds.Count; i++)
			{
				string currCaption = ds.GetString(i,"Caption");
				if (currCaption != "") ds.SetValue(i,"Name", currCaption);
			}

			ds.SortColumns.Add("Name");

			ds.Sort();

			AlfaRefImageArray riA = new AlfaRefImageArray(ds.Count);

			for (int i = 0; i < ds.Count; i++)
			{
				string currName = ds.GetString(i,"Name");
				AlfaRefImage ri = new AlfaRefImage(ds[i].Reference, currName);
				riA.Add(ri);
			}

			return riA;
		}

		/// <summary>
		/// Lists the services supporting a chain, each with one Name column, formatted as "service
		/// (module LevelID module name)".
		/// </summary>
		public AlfaDataSet GetChainSupports(AlfaReference aChainRef)
		{
			AlfaSql sql = new AlfaSql("BAMChainSupport", "BusinessModuleService.Name,BusinessModule.LevelID,BusinessModule.Name", "BusinessModuleService.Name,BusinessModule.LevelID,BusinessModule.Name");
			sql.Join = " InnerJoin BusinessModuleService ON BAMChainSupport.Service = BusinessModuleService.RefStr InnerJoin BusinessModule ON BusinessModuleService.Offeror = BusinessModule.RefStr";
			sql.Where = "Chain Contains " + aChainRef.ToSqlString();
		
			AlfaDataSet ds =Cntx.GetDataSet(sql);

			// Merges the offering module's LevelID and Name, separated by a space, into the
			// BusinessModule.Name column.
			ds.JoinColumns("BusinessModule.LevelID,BusinessModule.Name", "BusinessModule.Name", " ");
			ds.RenameColumn("BusinessModuleService.Name", "Name");

			for (int i = 0; i < ds.Count; i++)
			{
				string currName = ds.GetString(i,"Name");
				string currModName = ds.GetString(i,"BusinessModule.Name");
				// For example, service "Billing" offered by module "2.1 Accounting" becomes
				// "Billing (2.1 Accounting)". When the module part is empty, only the service name
				// is kept.
				if (currModName != "") currName = currName + " (" + currModName + ")";
				ds.SetValue(i,"Name", currName);
			}

			ds.RemoveColumn("BusinessModule.Name");

			// Replaces any column info with a single translated "Name" column of width 30.
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"),30);

			return ds;
		}
	}

	/// <summary>
	/// One node of a module tree. It holds its stored reference, its parent reference as read, its
	/// parent node, its child nodes and its depth.
	/// </summary>
	public class BusinessModule : IComparable
	{
		BusinessModule parent;
		AlfaReference reference = AlfaReference.Empty;
		BusinessModuleArray children = new BusinessModuleArray();
		string name = "";
		string levelID = "";
		AlfaReference parentRef = AlfaReference.Empty;
		string levelIDNum = "";

		/// <summary>
		/// Depth in the tree, with roots at 0. It is set by AddChild and EnumerateLevels only.
		/// </summary>
		int level = 0;

		public BusinessModule(AlfaReference aRef, string aLevelID, string aName, string aLevelIDNum)
		{
			reference = aRef;
			name = aName;
			levelID = aLevelID;
			levelIDNum = aLevelIDNum;
		}

		public AlfaReference Reference
		{
			get {return reference;}
			set {reference = value;}
		}

		public AlfaReference ParentRef
		{
			get {return parentRef;}
			set {parentRef = value;}
		}

		public BusinessModule Parent
		{
			get {return parent;}
			set {parent = value;}
		}

		public BusinessModuleArray Children
		{
			get {return children;}
		}

		public string Name
		{
			get {return name;}
			set {name = value;}
		}

		public string LevelID
		{
			get {return levelID;}
			set {levelID = value;}
		}

		public int Level
		{
			get {return level;}
		}

		
		public string LevelIDName
		{
			get {return levelID + " " + name;}
		}

		/// <summary>
		/// The child's level is the parent's current level plus one. If this node's level changes
		/// later, the child's level is not updated.
		/// </summary>
		public void AddChild(BusinessModule aChild)
		{
			children.Add(aChild);
			aChild.Parent = this;
			aChild.level = level + 1;
		}

		/// <summary>
		/// Compares LevelIDNum as strings, so the sort order of modules is the order of these
		/// strings. Passing anything but a BusinessModule throws InvalidCastException.
		/// </summary>
		public int CompareTo(object anObj)
		{
			BusinessModule bm = (BusinessModule) anObj;

			return levelIDNum.CompareTo(bm.levelIDNum);
		}
	
		/// <summary>
		/// Rebuilds the whole subtree from storage, recursing depth first with one query per node.
		/// Existing children are discarded first.
		/// </summary>
		public void CreateChildNodes(IAlfaContext aCntx)
		{
			AlfaSql sql = new AlfaSql("BusinessModule", "LevelIDNum,LevelID,Name", "LevelIDNum");
			sql.Where = "Parent CONTAINS '" + reference + "'";

			AlfaDataSet ds = aCntx.GetDataSet(sql);

			children.Clear();

			for (int i=0;i < ds.Count;i++)
			{
				BusinessModule bm = new BusinessModule(ds[i].Reference, ds.GetString(i,"LevelID"), ds.GetString(i,"Name"), ds.GetString(i,"LevelIDNum"));
				AddChild(bm);
				bm.CreateChildNodes(aCntx);
			}
			children.Sort();

		}

		public BusinessModuleArray GetAllChildren()
		{
			BusinessModuleArray bmA = new BusinessModuleArray();
			GetAllChildren(bmA);
			return bmA;
		}

		/// <summary>
		/// Appends this node and then its descendants in pre-order, so the result of GetAllChildren
		/// starts with the node itself.
		/// </summary>
		public void GetAllChildren(BusinessModuleArray tmp)
		{
			tmp.Add(this);
			for (int i=0;i<children.Count;i++)
			{
				children[i].GetAllChildren(tmp);
			}
		}

		/// <summary>
		/// Recurses only through non-empty child lists, sorting every level of the subtree.
		/// </summary>
		public void SortChildren()
		{
			if (children.Count > 0)
			{
				children.Sort();
				for (int i = 0; i < children.Count; i++)
				{
					children[i].SortChildren();
				}
			}
		}

		//returns max level
		public int EnumerateLevels(int aLevel)
		{
			level = aLevel;
			int j = aLevel;
			if (children != null)
			{
				for (int i = 0; i < children.Count; i++)
				{
					int maxChildLvl = children[i].EnumerateLevels(level + 1);
					if (j < maxChildLvl) j = maxChildLvl;
				}
			}
			return j;
		}
	}

	/// <summary>
	/// Typed array of BusinessModule nodes, with lookup by name or reference.
	/// </summary>
	public class BusinessModuleArray : AlfaObjectArray
	{
		public BusinessModuleArray() : base(4)
		{
		}

		public BusinessModuleArray(int aSize) : base(aSize)
		{
		}

		public new BusinessModule this[int index]
		{
			get {return (BusinessModule) base[index];}
			set {base[index] = value;}
		}

		/// <summary>
		/// Returns the first top-level match only, without searching children, or null.
		/// </summary>
		public BusinessModule Find(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name == aName) return this[i];
			}
			return null;
		}

		public BusinessModule Find(AlfaReference aRef)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Reference.Equals(aRef)) return this[i];
			}
			return null;
		}

		public AlfaRefArray GetReferences()
		{
			AlfaRefArray refs = new AlfaRefArray();

			for (int i = 0; i < Count; i++)
			{
				refs.Add(this[i].Reference);
			}
			return refs;
		}

		/// <summary>
		/// Adds references depth first: each node comes before its descendants and before its next
		/// sibling.
		/// </summary>
		public void GetAllReferences(AlfaRefArray refs)
		{
			for (int i = 0; i < Count; i++)
			{
				BusinessModule bm = this[i];

				refs.Add(bm.Reference);
				bm.Children.GetAllReferences(refs);
			}
		}

		/// <summary>
		/// Numbers each top entry from aStartLevel and returns the deepest level, or aStartLevel if
		/// the array is empty.
		/// </summary>
		public int EnumerateLevels(int aStartLevel)
		{
			int maxLvl = aStartLevel;
			for (int i = 0; i < Count; i++)
			{
				int newMax = this[i].EnumerateLevels(aStartLevel);
				if (maxLvl < newMax)
				{
					maxLvl = newMax;
				}
			}
			return maxLvl;
		}
	}
}
