/*
 * Builds and maintains a hierarchy of IT capabilities. CreateLevelID numbers a new capability from
 * its parent and its siblings. ReadCapabilityTree loads every capability in one query, links them
 * through a hashtable keyed by reference, recomputes depths top-down, attaches usages that have no
 * location, and sorts. CreateChildNodes builds a subtree instead, with one query per node.
 * ReadLocationUsage and SetCapabilityFilter serve location-specific usage lookups and trimming of
 * a loaded tree. ITCapability nodes hold parent, children, depth and usages, and the two array
 * types are typed wrappers with lookups.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class ITCapabilityManager
	{
		/// <summary>
		/// Shared by the instance methods; the static CreateLevelID takes its own context.
		/// </summary>
		protected IAlfaContext cntx;
		public ITCapabilityManager(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		//---------------------------------------------------------------------------------
		public static void CreateLevelID(IAlfaContext aCntx,AlfaReference aRef)
		{
			// Any exception is swallowed, so a failure leaves LevelID as it was.
			try
			{
				AlfaReference aParent = aCntx.GetRefValue(aRef,"Parent");

				if(aParent.IsEmpty)
				{
					AlfaSql sql = new AlfaSql("ITCapability","LevelIDNum,LevelID","LevelIDNum");
					sql.Where = "Parent IS NULL";

					AlfaDataSet ds = aCntx.GetDataSet(sql);
					// "1" is the root number when no root exists yet.
					string str = "1";
					if(ds.Count > 0)
					{
						// The LevelID of the last row returned is incremented, so roots "1" to "3"
						// give "4". If it does not parse as an integer, the new root gets that
						// same text.
						str = ds.GetString(ds.Count - 1,"LevelID");
						try
						{
							int num = int.Parse(str) + 1;
							str = num.ToString();
						}
						catch
						{
							// String data and we cannot increment it
						}
					}
					
					aCntx.PutValue(aRef,"LevelID",str);					
				}
				else
				{
					// A child gets the parent's LevelID plus the highest existing child number plus
					// one (at least the number of rows found plus one). For example, parent "2" with
					// children "2.1" to "2.3" gives "2.4".
					string levelID = aCntx.GetStrValue(aParent,"LevelID");

					AlfaSql sql = new AlfaSql("ITCapability","LevelIDNum,LevelID","LevelIDNum");
					// Children are found by matching the parent's reference text in the Parent
					// field.
					sql.Where = "Parent CONTAINS '" + aParent + "'";

					AlfaDataSet ds = aCntx.GetDataSet(sql);
					levelID += "." + BusinessModuleManager.NextChildNumber(ds);
					
					aCntx.PutValue(aRef,"LevelID",levelID);
				}
			}
			catch
			{
				// Do nothing
			}
		}

		//----------------------------------------------------------------------
		public ITCapabilityArray ReadCapabilityTree()
		{
			// Create a full ITCapability tree
			AlfaSql sql = new AlfaSql("ITCapability","LevelIDNum,LevelID,Name,Parent","LevelIDNum");

			// Every capability is read in one query, with no filter.
			AlfaDataSet ds = cntx.GetDataSet(sql);

			// The initial capacity of 100 is only a starting size.
			ITCapabilityArray aRootArr = new ITCapabilityArray(100);
			Hashtable ht = new Hashtable();

			for(int i = 0 ; i < ds.Count ; i++)
			{
				ITCapability cap = new ITCapability(ds[i].Reference
					,ds.GetCombinedString(i,"LevelID,Name"," ",true),ds.GetString(i,"LevelIDNum"));
				cap.ParentRef	 = ds.GetReference(i,"Parent");
				// Hashtable.Add throws on a duplicate reference; the exception propagates to the
				// caller.
				ht.Add(cap.Reference,cap);

				// Roots are rows with an empty Parent.
				if(cap.ParentRef.IsEmpty)
					aRootArr.Add(cap);
			}

			// The hashtable enumerates in no fixed order. A child can therefore get its level from
			// a parent whose own level is not final yet, which RelinkChildren corrects below.
			IDictionaryEnumerator enumerator = ht.GetEnumerator();
			while(enumerator.MoveNext())
			{
				ITCapability aCap = (ITCapability)enumerator.Value;
				if(!aCap.ParentRef.IsEmpty)
				{
					ITCapability aParentCap = (ITCapability)ht[aCap.ParentRef];
					// A capability whose parent is not in the result is neither a root nor a
					// child, so it does not appear in the returned tree.
					if(aParentCap != null)
					{
						aParentCap.AddChild(aCap);
					}
				}
			}

			// Walks down from each root so every node's level equals its depth: roots 0, their
			// children 1, and so on.
			for(int i = 0 ; i < aRootArr.Count ; i++)
				RelinkChildren(aRootArr[i]);

			// ---------------------------------------------
			// ITCapUsage
			AlfaStrArray strELements = new AlfaStrArray("REFSTR,Name,Version,StartDate,EndDate,Status",',');
			strELements.AddPrefix("Technology.");
			// The capability column belongs to ITCapUsage, so it is added after the prefix is
			// applied to the Technology columns.
			strELements.Add("ITCapUsage.Capability");

			AlfaStrArray strOELements = new AlfaStrArray("Name,Version,StartDate,EndDate",',');
			strOELements.AddPrefix("Technology.");

			sql = new AlfaSql("ITCapUsage",strELements.ToCommaString(),strOELements.ToCommaString());
			sql.Join  = "INNERJOIN Technology ON ITCapUsage.Technology = Technology.REFSTR";
			// Only usages without a location are attached here; location-specific ones are read by
			// ReadLocationUsage.
			sql.Where = "ITCapUsage.Location IS NULL";

			ds = cntx.GetDataSet(sql);
			for(int i = 0 ; i < ds.Count ; i++)
			{
				AlfaReference capRef = ds.GetReference(i,"ITCapUsage.Capability");
				// Usages whose capability is not in the loaded set are skipped.
				ITCapability aCap = (ITCapability)ht[capRef];
				if(aCap != null)
				{
					ITCapUsage usage = new ITCapUsage(ds[i].Reference,ds.GetCombinedString(i,"Technology.Name,Technology.Version"," ",true));
					usage.TechnologyRef	= ds.GetReference(i,"Technology.REFSTR");
					usage.CapabilityRef	= ds.GetReference(i,"ITCapUsage.Capability");
					usage.Start			= ds.GetDate(i,"Technology.StartDate");
					usage.End			= ds.GetDate(i,"Technology.EndDate");
					aCap.Usage.Add(usage);
				}
			}
			
			// The roots are sorted here, and SortChildren sorts every level below them
			// recursively.
			aRootArr.Sort();
			for(int i = 0 ; i < aRootArr.Count ; i++)
				aRootArr[i].SortChildren();

			return aRootArr;
		}

		//----------------------------------------------------------------------
		private static void RelinkChildren(ITCapability aCap)
		{
			// Re-adds children top-down so each Level follows its parent's final level.
			ITCapabilityArray kids = new ITCapabilityArray();
			for(int i = 0 ; i < aCap.Children.Count ; i++)
				kids.Add(aCap.Children[i]);
			// The children are copied first because AddChild appends to this same list. Re-adding
			// them in order keeps the order while resetting each level.
			aCap.Children.Clear();
			for(int i = 0 ; i < kids.Count ; i++)
			{
				aCap.AddChild(kids[i]);
				RelinkChildren(kids[i]);
			}
		}

		//----------------------------------------------------------------------
		public Hashtable ReadLocationUsage(AlfaRefArray aLocRefs,AlfaIntArray aUsageTypes)
		{
			Hashtable ht = new Hashtable();

			for(int j = 0 ; j < aLocRefs.Count ; j++)
			{
				// Runs one query per location.
				AlfaSql sql = new AlfaSql("ITCapUsage","Capability,Technology,Type");
				sql.Where = "Location CONTAINS '" + aLocRefs[j] + "'";

				if(aUsageTypes.Count > 0)
				{
					// With types [1, 2] the filter becomes "(AND <location filter> (OR Type = 1
					// Type = 2))". An empty type array applies no type filter.
					sql.Where = "(AND " + sql.Where + " (OR";
					for(int i = 0 ; i < aUsageTypes.Count ; i++)
						sql.Where += " Type = " + aUsageTypes[i];
					sql.Where += "))";
				}

				AlfaDataSet ds = cntx.GetDataSet(sql);
				for(int i = 0 ; i < ds.Count ; i++)
				{
					// The key combines capability, technology, location and type, and maps to the
					// usage reference.
					string key = ds.GetReference(i,"Capability") + "_"
						+ ds.GetReference(i,"Technology") + "_" 
						+ aLocRefs[j] + "_" 
						+ ds.GetInt(i,"Type");

					// When rows share a key, the first row's reference is kept.
					if(!ht.ContainsKey(key))
						ht.Add(key,ds[i].Reference);
				}
			}
			return ht;
		}

		//---------------------------------------------------------------------------
		public void SetCapabilityFilter(ITCapabilityArray rootCaps,AlfaRefArray refs)
		{
			// An empty reference list means no filter, and the tree is left unchanged.
			if(refs.Count == 0)
				return;

			// The loops run backwards so RemoveAt does not skip the next element. Only roots and
			// their direct children are checked. A root not in refs is removed together with its
			// whole subtree, even if its children are listed.
			for(int i = rootCaps.Count - 1; i >= 0 ;i--)
			{
				if(refs.IndexOf(rootCaps[i].Reference) == -1)
					rootCaps.RemoveAt(i);
				else
				{
					for(int j = rootCaps[i].Children.Count - 1; j >= 0 ;j--)
					{
						if(refs.IndexOf(rootCaps[i].Children[j].Reference) == -1)
							rootCaps[i].Children.RemoveAt(j);
					}
				}
			}
		}
	}

	//***********************************************************************************
	public class ITCapUsage
	{
		/// <summary>
		/// The dates stay DateTime.MinValue unless set.
		/// </summary>
		AlfaReference	reference		= AlfaReference.Empty;
		AlfaReference	capabilityRef	= AlfaReference.Empty;
		AlfaReference	technologyRef	= AlfaReference.Empty;
		string			name			= "";
		DateTime		start			= DateTime.MinValue;
		DateTime		end				= DateTime.MinValue;

		//----------------------------------------------------------------------
		public ITCapUsage() {}
		public ITCapUsage(AlfaReference aRef,string aName) 
		{
			reference	= aRef;
			name		= aName;
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public AlfaReference Reference
		{
			get
			{
				return reference;
			}
			set
			{
				reference = value;
			}
		}

		public AlfaReference CapabilityRef
		{
			get
			{
				return capabilityRef;
			}
			set
			{
				capabilityRef = value;
			}
		}

		public AlfaReference TechnologyRef
		{
			get
			{
				return technologyRef;
			}
			set
			{
				technologyRef = value;
			}
		}

		public DateTime Start
		{
			get
			{
				return start;
			}
			set
			{
				start = value;
			}
		}

		public DateTime End
		{
			get
			{
				return end;
			}
			set
			{
				end = value;
			}
		}

	}

	//------------------------------------------------
	public class ITCapUsageArray : AlfaObjectArray
	{
		//----------------------------------------------------------------------
		public ITCapUsageArray() : base(4)
		{
		}
		//----------------------------------------------------------------------
		public ITCapUsageArray(int aSize): base(aSize)
		{
		}
		//--------------------------------------------------------------------------
		public new ITCapUsage this[int index]
		{
			get
			{
				// The cast throws if an element is not an ITCapUsage.
				return (ITCapUsage)base[index];
			}
		
			set 
			{
				base[index] = value;
			}
		}

		//----------------------------------------------------------------------
		public ITCapUsage Find(AlfaReference aRef)
		{
			// Linear search returning the first match, or null.
			for(int i = 0 ; i <Count ; i++)
			{
				if(this[i].Reference.Equals(aRef))
					return this[i];
			}
			return null;
		}

		//----------------------------------------------------------------------
		public AlfaRefArray GetReferences()
		{
			AlfaRefArray refs = new AlfaRefArray();
			for(int i = 0 ; i < Count ; i++)
			{
				refs.Add(this[i].Reference);
			}
			return refs;
		}
	}

	//***********************************************************************************
	public class ITCapability : IComparable
	{
		ITCapability			parent				= null;
		/// <summary>
		/// Set only by AddChild, as the parent's level plus one at the time of the call.
		/// </summary>
		int						level				= 0;
		AlfaReference			reference			= AlfaReference.Empty;
		ITCapabilityArray		children			= new ITCapabilityArray();
		string					name				= "";
		AlfaReference			parentRef			= AlfaReference.Empty;
		ITCapUsageArray			usage				= new ITCapUsageArray();
		string					levelIDNum			= "";

		//----------------------------------------------------------------------
		public ITCapability(AlfaReference aRef,string aName,string aLevelIDNum) 
		{
			reference	= aRef;
			name		= aName;
			levelIDNum	= aLevelIDNum;
		}

		//----------------------------------------------------------------------
		public AlfaReference Reference 
		{
			get {return reference;}
			set {reference = value;}
		}

		//----------------------------------------------------------------------
		public AlfaRefImage RefImage 
		{
			// A new image is built on every call from the current reference and name.
			get {return (new AlfaRefImage(reference,name));}
		}

		//----------------------------------------------------------------------
		public AlfaReference ParentRef 
		{
			get {return parentRef;}
			set {parentRef = value;}
		}

		//----------------------------------------------------------------------
		public ITCapability Parent
		{
			get {return parent;}
			set {parent = value;}
		}
		
		//----------------------------------------------------------------------
		public ITCapabilityArray Children
		{
			get {return children;}
		}

		//----------------------------------------------------------------------
		public ITCapUsageArray Usage
		{
			get {return usage;}
		}

		//----------------------------------------------------------------------
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		//----------------------------------------------------------------------
		public int Level
		{
			get {return level;}
		}

		//----------------------------------------------------------------------
		public void AddChild(ITCapability aChild)
		{
			children.Add(aChild);
			aChild.Parent = this;
			// The level is copied from the parent now. Later changes to the parent's level do not
			// reach children already added, which is why RelinkChildren exists.
			aChild.level  = level + 1;
		}

		//----------------------------------------------------------------------
		public int CompareTo(object anObj)
		{
			ITCapability aCap = (ITCapability)anObj;
			// Compares LevelIDNum as strings, so the order depends on how those values are
			// formatted.
			return levelIDNum.CompareTo(aCap.levelIDNum);
		}

		//----------------------------------------------------------------------
		public void CreateChildNodes(IAlfaContext aCntx)
		{
			AlfaSql sql = new AlfaSql("ITCapability","LevelIDNum,LevelID,Name","LevelIDNum");
			// Recurses with one query per node. It replaces any existing children but does not
			// load usages.
			sql.Where = "Parent CONTAINS '" + reference + "'";

			AlfaDataSet ds = aCntx.GetDataSet(sql);
			children.Clear();
			for(int i = 0; i < ds.Count ; i++)
			{
				ITCapability aCap = new ITCapability(ds[i].Reference
					,ds.GetCombinedString(i,"LevelID,Name"," ",true)
					,ds.GetString(i,"LevelIDNum"));
				// AddChild runs before recursing, so each child's level is set before its own
				// children are added.
				AddChild(aCap);
				aCap.CreateChildNodes(aCntx);
			}
			children.Sort();
		}

		//----------------------------------------------------------------------
		public ITCapabilityArray GetAllChildren()
		{
			ITCapabilityArray tmp = new ITCapabilityArray();
			GetAllChildren(tmp);
			return tmp;
		}

		//----------------------------------------------------------------------
		public void GetAllChildren(ITCapabilityArray tmp)
		{
			// Pre-order: the node itself comes first, then each child's subtree in list order.
			tmp.Add(this);
			for(int i = 0 ; i < children.Count ; i++)
				children[i].GetAllChildren(tmp);
		}

		//----------------------------------------------------------------------
		public void SortChildren()
		{
			if(children.Count > 0)
			{
				children.Sort();
				for(int i = 0 ; i < children.Count ; i++)
					children[i].SortChildren();
			}
		}
	}

	//------------------------------------------------
	public class ITCapabilityArray : AlfaObjectArray
	{
		//----------------------------------------------------------------------
		public ITCapabilityArray() : base(4)
		{
		}
		//----------------------------------------------------------------------
		public ITCapabilityArray(int aSize): base(aSize)
		{
		}
		//--------------------------------------------------------------------------
		public new ITCapability this[int index]
		{
			get
			{
				return (ITCapability)base[index];
			}
		
			set 
			{
				base[index] = value;
			}
		}

		//----------------------------------------------------------------------
		public ITCapability Find(string aName)
		{
			for(int i = 0 ; i <Count ; i++)
			{
				// Names built by ReadCapabilityTree and CreateChildNodes join LevelID and Name
				// with a space, so a lookup must use that combined text, for example "2.1
				// Servers".
				if(this[i].Name == aName)
					return this[i];
			}
			return null;
		}

		//----------------------------------------------------------------------
		public ITCapability Find(AlfaReference aRef)
		{
			// Linear search returning the first match, or null.
			for(int i = 0 ; i <Count ; i++)
			{
				if(this[i].Reference.Equals(aRef))
					return this[i];
			}
			return null;
		}

		//----------------------------------------------------------------------
		public AlfaRefArray GetReferences()
		{
			AlfaRefArray refs = new AlfaRefArray();
			for(int i = 0 ; i < Count ; i++)
			{
				refs.Add(this[i].Reference);
			}
			return refs;
		}
	}
}
