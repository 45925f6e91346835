/*
 * Caches the mandates stored in the model source's ALFA_MANDATE class, keyed by name and reloaded
 * at most once per UpdatePeriod seconds, and evaluates mandate bit masks against them. A mask is
 * an int in which bit 2^id marks mandate id; masks 0 and 1 mean the instance is unrestricted.
 * CheckInstanceMandates, the lookup methods and GetAllMandates read the shared hash under
 * lock(this). Static helpers convert between masks and "Active" dataset rows, and read or write an
 * instance's MANDATEMASK column. Writing also runs the OnChangeMandates methods of each class
 * GetAllParents collects.
 */
using System;
using System.Collections;
using System.Text;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaMandateManager
	{
		public const string MandateClassName = "ALFA_MANDATE";

        private AlfaModelSource ms;
        private DateTime lastUpdate = DateTime.MinValue;
        /// <summary>
        /// Minimum number of seconds between reloads in ReadBasicInformation; the default is five
        /// minutes.
        /// </summary>
        private double updatePeriod = 300.0D;
        private Hashtable mandateHash = new Hashtable();

        public AlfaMandateManager(AlfaModelSource aMS)
		{
            ms = aMS;
		}

        public bool HasMandates
        {
            get
            {
                if (mandateHash.Count > 0)
                    return true;
                return false;
            }
        }

        public double UpdatePeriod
        {
            get { return updatePeriod; }
            set { updatePeriod = value; }
        }

        internal void Clear()
        {
            // Resetting lastUpdate forces the next ReadBasicInformation call to reload.
            lastUpdate = System.DateTime.MinValue;
            mandateHash.Clear();
        }

        public void Init()
        {
            lastUpdate = System.DateTime.MinValue;
            ReadBasicInformation();
        }

        public void InitFromMainSource(AlfaMandateManager aMainManager)
        {
            Hashtable tmpHash = new Hashtable();
            // Entries are gathered into a temporary table first and then written into this
            // manager's hash. Same-name keys are overwritten, other keys are kept, and the
            // AlfaMandate objects are shared with the main manager. lastUpdate is not changed, so
            // while it is MinValue the next ReadBasicInformation call clears these entries and
            // reloads from this manager's own source.
            var enum1 = aMainManager.mandateHash.GetEnumerator();
            while (enum1.MoveNext())
            {
                string k = (string)enum1.Key;
                AlfaMandate m = (AlfaMandate)enum1.Value;
                tmpHash.Add(k, m);
            }
            foreach (System.Collections.DictionaryEntry dictEntry in tmpHash)
            {
                string k = (string)dictEntry.Key;
                AlfaMandate m = (AlfaMandate)dictEntry.Value;
                mandateHash[k] = m;
            }
        }

		private void ReadBasicInformation()
		{
			lock(this)
			{
				// Reloads only after UpdatePeriod has passed since the previous attempt.
				if(lastUpdate != DateTime.MinValue)
				{
					TimeSpan tm = DateTime.Now.Subtract(lastUpdate);
					if(tm.TotalSeconds < this.updatePeriod)
						return;
				}
				// Timestamp and clear happen before the read, so a failed or partial read is not
				// retried until the period expires.
				lastUpdate = DateTime.Now;
                mandateHash.Clear();
				try
				{
                    // Without an ALFA_MANDATE class, the hash stays empty and HasMandates is
                    // false.
                    if(this.ms.FindClassByName(AlfaMandateManager.MandateClassName) == null)
						return;

                    var sql = new AlfaSql(AlfaMandateManager.MandateClassName, "NAME,ID,SECURITY");
                    var ds = this.ms.GetDataSet(sql);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        string name = ds.GetString(i, "NAME");
                        int id = ds.GetInt(i, "ID");
                        // Rows whose ID is int.MinValue are skipped. A duplicate NAME makes
                        // Hashtable.Add throw; the exception is logged, and the hash keeps only
                        // the rows added before it.
                        if (id != int.MinValue)
                        {
                            string security = ds.GetString(i, "SECURITY");
                            AlfaMandate mand = new AlfaMandate(ds[i].Reference, name, id, security);
                            mandateHash.Add(mand.Name, mand);
                        }
                    }
					return;
				}
				catch(Exception ex)
				{
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
				}
			}
		}

		public AccessRights CheckInstanceMandates(int anInstMandateMask,int aUserMask)
		{
			// Unrestricted instances, users with mask 0, and any shared bit grant full access
			// without touching the cache.
			if(anInstMandateMask == 0 || anInstMandateMask == 1)
				return AccessRights.Master;
			if(aUserMask == 0)
				return AccessRights.Master;
			if((aUserMask & anInstMandateMask) != 0)
				return AccessRights.Master;
			
			ReadBasicInformation();
			// Keeps the Security value with the smallest enum value among mandates whose bit is
			// set in the instance mask, starting from Heigh. For example, for mask 12 (ids 2 and
			// 3) it takes the smaller of those two mandates' values. If none match, the result
			// stays Heigh and the caller gets Read.
			MandateSecurity instSecurity = MandateSecurity.Heigh;
			lock(this)
			{
				System.Collections.IDictionaryEnumerator enum1 = mandateHash.GetEnumerator();
				while(enum1.MoveNext())
				{
					AlfaMandate mand = (AlfaMandate)enum1.Value;
					if((((int)Math.Pow(2,mand.Id)) & anInstMandateMask) != 0)
						if(mand.Security < instSecurity)
							instSecurity = mand.Security;
				}
			}
			if((instSecurity == MandateSecurity.Heigh) || (instSecurity == MandateSecurity.Medium))
				return AccessRights.Read;
			return AccessRights.NoAccess;
		}

		public AlfaMandate GetMandateByReference(AlfaReference aRef)
		{
			// Linear scan comparing references; returns null when nothing matches or the cache is
			// empty.
			lock(this)
			{
				System.Collections.IDictionaryEnumerator enum1 = mandateHash.GetEnumerator();
				while(enum1.MoveNext())
				{
					AlfaMandate mand = (AlfaMandate)enum1.Value;
					if(mand.Reference.Equals(aRef))
						return mand;
				}
			}
			return null;
		}

		public AlfaMandate GetMandateByName(string aName)
		{
			lock(this)
			{
				System.Collections.IDictionaryEnumerator enum1 = mandateHash.GetEnumerator();
				while(enum1.MoveNext())		
				{
					AlfaMandate mand = (AlfaMandate)enum1.Value;
					// Case-sensitive name comparison.
					if(mand.Name.Equals(aName))
						return mand;
				}
			}
			return null;
		}

		public AlfaMandate GetMandateByID(int anId)
		{
			lock(this)
			{
				System.Collections.IDictionaryEnumerator enum1 = mandateHash.GetEnumerator();
				while(enum1.MoveNext())		
				{
					AlfaMandate mand = (AlfaMandate)enum1.Value;
					if(mand.Id == anId)
						return mand;
				}
			}
			return null;
		}

		public void SetDefaultMandate(AlfaUser aUser)
		{
			// -1 marks users that are not bound to one mandate: master users and mandate masters.
			if(aUser.Type == UserType.Master)
			{
				aUser.CurrentMandate = -1;
				return;
			}

			if(aUser.MandateMaster)
			{
				aUser.CurrentMandate = -1;
				return;
			}

			// Only the user's first mandate reference is considered; 0 is used when the user has
			// none or the reference is unknown.
			AlfaRefArray mandArr = aUser.Mandates;
			if(mandArr.Count == 0)
			{
				aUser.CurrentMandate = 0;
				return;
			}
			AlfaMandate aMand = GetMandateByReference(mandArr[0]);
			if(aMand == null)
			{
				aUser.CurrentMandate = 0;
				return;
			}
			aUser.CurrentMandate = aMand.Id;
		}

		public void SetCurrentMandate(AlfaUser anUser,string aMandate)
		{
			AlfaMandate newMand;
			if(anUser.MandateMaster == false)
			{
                // Resolves through ms.MandateManager, which need not be this instance. The name
                // lookup uses AlfaMandateArray's string indexer, which depends on
                // AlfaMandate.Equals accepting a string.
                AlfaMandateArray mandUser = ms.MandateManager.GetUserMandates(anUser);
				if(mandUser.Count == 0)
					throw new AlfaLoginException(AlfaError.LogCannotFindAnyMandatesUser);
				newMand = mandUser[aMandate];
				if(newMand == null)
					throw new AlfaLoginException(AlfaError.LogCannotChangeMandate);
				anUser.CurrentMandate = newMand.Id;
			}
			else
			{
                AlfaMandateArray allMand = ms.MandateManager.GetAllMandates();
				newMand = allMand[aMandate];
				if(newMand == null)
					throw new AlfaLoginException(AlfaError.LogCannotChangeMandate);
				anUser.CurrentMandate = newMand.Id;
			}
		}
		public AlfaMandateArray GetAllMandates()
		{
			AlfaMandateArray mands = new AlfaMandateArray();
			lock(this)
			{
				System.Collections.IDictionaryEnumerator enum1 = mandateHash.GetEnumerator();
				while(enum1.MoveNext())		
				{
					AlfaMandate mand = (AlfaMandate)enum1.Value;
					if(mand != null)
						mands.Add(mand);
				}
			}
			return mands;
		}

		public AlfaMandateArray GetUserMandates(AlfaUser aUser)
		{
			AlfaMandateArray mands = new AlfaMandateArray();
			// Keeps the order of the user's references and skips those not in the cache.
			for(int i=0;i<aUser.Mandates.Count;i++)
			{
				AlfaMandate anMand = GetMandateByReference(aUser.Mandates[i]);
				if(anMand != null)
					mands.Add(anMand);
			}
			return mands;
		}

		public AlfaIntArray GetMandatesIntersection(AlfaUser aUser,int aMask)
		{
			AlfaIntArray m2Id = new AlfaIntArray();
			// Returns an empty list for unrestricted masks and for mandate masters. Otherwise it
			// returns the ids of the user's mandates whose bit is set; for example, mask 10 (ids 1
			// and 3) and user mandates 1 and 2 give [1].
			if(aMask == 0 || aMask ==1 || aUser.MandateMaster)
				return m2Id;
			for(int i=0;i<aUser.Mandates.Count;i++)
			{
				AlfaMandate argMand = GetMandateByReference(aUser.Mandates[i]);
				if(argMand != null)
					if((((int)Math.Pow(2,argMand.Id)) & aMask) != 0)
						m2Id.Add(argMand.Id);
			}
			return m2Id;
		}

		public static void CheckMandateDataSet(AlfaDataSet ds,int iMandates)
		{
			int activeInd = ds.GetColIndex("Active");
			if(activeInd == -1)
				throw new AlfaCoreException(Tr.Translate("MandateManager: Dataset does not have column 'Active'"));
			// Only sets Active to true and never clears it. Ids outside 1 to 31 are ignored; for
			// example, iMandates 6 marks rows with ID 1 and 2.
			for(int i=0;i<ds.Count;i++)
			{
				int id = ds.GetInt(i,"ID");
				if(id < 1 || id >31)
					continue;
				if((((int)Math.Pow(2,id)) & iMandates) != 0)
					ds[i][activeInd].Set(true);
			}
		}

		public static int GetMandatesFromDataSet(AlfaDataSet ds)
		{						
			int activeInd = ds.GetColIndex("Active");
			if(activeInd == -1)
				throw new AlfaCoreException(Tr.Translate("MandateManager: Dataset does not have column 'Active'"));
			// Inverse of CheckMandateDataSet: active rows with ids 1 and 3 give 2 + 8 = 10. When
			// no row qualifies, the result is 1, the unrestricted value.
			int iMand = 0;
			for(int i=0;i<ds.Count;i++)
				if(ds[i].GetBool(activeInd))
				{
					int id = ds.GetInt(i,"ID");
					if(id < 1 || id >31)
						continue;
					iMand += (int)Math.Pow(2,id);				
				}		
			if(iMand == 0)
				iMand = 1;
			return iMand;
		}

		public static void SetInstanceMandateMask(AlfaModelSource aMS,AlfaReference aRef,int aMask)
		{
			// Does nothing if the class id is unknown. Otherwise it updates the database row, then
			// any copy of the instance already in memory, then notifies the class hierarchy.
			var cls = aMS.FindClassById(aRef.ClassId);
			if(cls == null)
				return;
			AlfaObjectUpdateSql sql = new AlfaObjectUpdateSql(cls.Name,aRef);
			sql.StrongCheck = false;
			sql.Update = " MANDATEMASK = " + aMask.ToString();
			aMS.ExecuteCommandSqlDirect(sql);
			AlfaInstance ri = aMS.FindInstanceInMemory(aRef);
			if(ri != null)
				ri.Mandates = aMask;
			// For each class GetAllParents collects, OnChangeMandates is executed with (reference,
			// new mask) when that class has a code executor and such a method.
			AlfaClassArray cls1 = new AlfaClassArray();
			cls.GetAllParents(cls1);
			for(int i=0;i<cls1.Count;i++)
			{
				var ce = cls1[i].CodeExecutor;
				if(ce != null)
				{
					var mt = cls1[i].FindMethodByType("OnChangeMandates");
                    if (mt != null)
                    {
                        var par = new object[] { aRef, aMask };
                        ce.Execute(aMS.Context, mt.MethodInfo, par, null);
                    }
				}
			}
		}

		public static int GetInstanceMandateMask(AlfaModelSource aMS,AlfaReference aRef)
		{
			var cls = aMS.FindClassById(aRef.ClassId);
			if(cls == null)
				return 0;
			var sql = new AlfaSelectSql(cls.Name,aRef,"MANDATEMASK");
			var ds = aMS.GetDataSet(sql);
			// Returns 0, which CheckInstanceMandates treats as unrestricted, when the class is
			// unknown or the query does not yield exactly one row.
			if(ds != null && ds.Count == 1)
				return ds[0].GetInt(0);
			return 0;
		}

	}

	public class AlfaMandate
	{	
		private int id;
		private AlfaReference reference = AlfaReference.Empty;
		private string name = "";
		private string description = "";
		private MandateSecurity security = MandateSecurity.Heigh;
        private bool bChanged;

		public AlfaMandate()
		{}
		/// <summary>
		/// Security is parsed case-insensitively; an unrecognised value leaves the default Heigh.
		/// </summary>
		public AlfaMandate(AlfaReference aRef,string aName,int anId,string aSecurity) 
		{
			reference = aRef;
			name = aName;
			id = anId;
			MandateSecurity sec;
			if(Enum.TryParse<MandateSecurity>(aSecurity, true, out sec))
				security = sec;
		}
		/// <summary>
		/// Only defined NAME, ID and DESCRIPTION values are copied; Security stays Heigh.
		/// </summary>
		public AlfaMandate(AlfaInstance anInst) 
		{
			reference = anInst.Reference;
			var name1 = anInst.GetStrValue("NAME");
			if(name1 != null && name1.Defined())
				name = name1.Datum;
			var id1 = anInst.GetIntValue("ID");
			if(id1 != null && id1.Defined())
				id = id1.Datum;
			var dest = anInst.GetValue("DESCRIPTION");
			if(dest != null && dest.Defined())
				description = dest.ToString();
		}

		public string Name		
		{	
			get {return name;}
			set {name = value;}
		}
		public string Description		
		{	
			get{return description;}
			set {description = value;}
		}
		public int Id	
		{	
			get{return id;}
			set {id = value;}
		}

		public AlfaReference Reference		
		{	
			get {return reference;}
			set {reference = value;}
		}

		public MandateSecurity Security		
		{	
			get{return security;}
			set {security = value;}
		}

        public bool Changed
        {
            get { return bChanged; }
            set { bChanged = value; }
        }


		/// <summary>
		/// A string argument compares with Name, an int with Id and an AlfaReference with
		/// Reference. Anything else falls back to reference equality. This lets the string indexer
		/// on AlfaMandateArray find entries by name.
		/// </summary>
		public override bool Equals(object obj)
		{
            if (obj is string)
            {
                return this.name.Equals(obj);
            }
			if (obj is int)
			{
				return this.id.Equals(obj);
			}
			if(obj is AlfaReference)
			{
				return this.reference.Equals(obj);
			}
			return base.Equals (obj);
		}

		public override int GetHashCode()
		{
			// Hash follows Name, matching the name-keyed lookups.
			return this.name.GetHashCode();
		}
	}

    public class AlfaMandateArray : AlfaObjectArray
	{
		public AlfaMandateArray():base(4) {}
		public AlfaMandateArray(int aSize):base(aSize) {}

		public new AlfaMandate this[int index]
		{
			get
			{
                // Casts the stored element, so a non-AlfaMandate element causes an
                // InvalidCastException here.
                return (AlfaMandate)((System.Collections.ArrayList)this)[index];
			}
			set
			{
                ((System.Collections.ArrayList)this)[index] = value;
			}
		}

		public AlfaMandate this[string aName]
		{
			get 
			{
				// Returns null when no element matches the name.
				int ind = this.IndexOf(aName);
				if(ind >= 0)
					return this[ind];
                return null;
			}
		}
	}
}
