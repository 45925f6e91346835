/*
 * Keeps evaluation types, indicator types and their computation rules in static hashtables shared
 * by every instance. Builds indicator grids for one or many objects, filters them by user profile,
 * writes edited values back, and computes derived indicator values. LockObject guards the shared
 * tables, and ReadBasicInformation reloads them when the thread culture changes or after
 * refreshTime minutes. Each instance adds its own scope: the indicator class to query, the aspect
 * filter and the compute flag. A compute run clears calculatorHash and sets bCompute, then asks
 * GetIndicatorComputedValue for each indicator type, where aggregating rules recurse through other
 * types and objects. It writes each result through UpdateIndicator, then resets the flag and the
 * cache and raises OnCompute.
 */
using QuanoLix;using Microsoft.Extensions.DependencyInjection;
using AlfaCore.NativeSql.Parser;
using AlfaCore.IndicatorsManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Drawing;

namespace AlfaCore
{
    /// <summary>
    /// Each instance works against one context and reads or writes indicator instances of the class
    /// named by indClassName. Every query is limited to the current aspect, or to indicators with
    /// no aspect when the aspect is empty. Type metadata is shared statically across all instances.
    /// </summary>
    [Obsolete(@"This obsolete implementation of Evaluation Manager is kept for the reference while debugging possible issues.")]
	public class EvaluationManagerObsolete 
	{	
		///<summary>Method called when computation is full.</summary>
		public event OnComputeEventHandler OnCompute;
		#region Variables
		/// <summary>
		/// Holds the constructor argument cast with "as", so it is null when the caller passes an
		/// IAlfaContext that is not an AlfaContext.
		/// </summary>
		protected AlfaContext cntx;		
		/// <summary>
		/// Gates every computed-value path: GetIndicatorComputedValue returns double.MinValue while
		/// this is false. ComputeAutoIndicator and ComputeAutoIndicatorDirect set it for the
		/// duration of a run and clear it in their finally blocks.
		/// </summary>
		protected bool bCompute = false;
		protected bool bHideNumbers = false;
		protected AlfaDataSet dsForCalculate;

		/// <summary>
		/// Starts equal to stdClassName, so ManagerCompliance reads false until it is set. It is
		/// part of the classEvalHash key, so switching it gives a separate cache entry for
		/// available evaluation types.
		/// </summary>
		protected string indClassName = "Indicator";
		protected string stdClassName = "Indicator";
		protected string aspectClassName = "AspectIndicator";
		protected string complianceClassName = "ComplianceIndicator";
		/// <summary>
		/// Passed to ClassConfigurationManager to find which evaluation types a class is configured
		/// with, and appended to the classEvalHash key.
		/// </summary>
		protected string evClassSettingsKey = "EvaluationTypes";


		/// <summary>
		/// Maps evaluation type reference to EvaluationType. It is static, so all managers in the
		/// process share it, and it is rebuilt only inside ReadBasicInformation under LockObject.
		/// </summary>
		protected static Hashtable evTypeHash = new Hashtable();		
		/// <summary>
		/// Caches each evaluation type's UserProfiles list for HasAccessToEvaluationType. The list
		/// belongs to the type, not to a user, so one cache serves every user; only
		/// ReadBasicInformation clears it.
		/// </summary>
		protected static Hashtable evTypeProfileHash = new Hashtable();		
		/// <summary>
		/// Maps indicator type reference to IndicatorType. The objects stored here are the same
		/// instances held in each EvaluationType's IndicatorTypes list, so edits such as Generation
		/// changes are seen everywhere.
		/// </summary>
		protected static Hashtable indTypeHash = new Hashtable();
		/// <summary>
		/// Key is "className:indClassName:settingsKey"; the value is the filtered dataset of
		/// available evaluation types returned to callers as the same instance each time.
		/// </summary>
		protected static Hashtable classEvalHash = new Hashtable();		
		/// <summary>
		/// DateTime.MinValue means "never loaded" and forces the next ReadBasicInformation call to
		/// reload whatever the culture or age.
		/// </summary>
		protected static DateTime lastUpdate = DateTime.MinValue;

		/// <summary>
		/// Minutes; ReadBasicInformation compares against refreshTime * 60 seconds, so the default
		/// 60 gives 3600 seconds between reloads for the same culture.
		/// </summary>
		protected static int refreshTime = 60;
		/// <summary>
		/// LCID of the culture used for the last load; a call under a different thread culture
		/// reloads all tables because type names and semantic values are read per culture.
		/// </summary>
		protected static int curCultureID = -1;

		

		/// <summary>
		/// When empty, every indicator query filters "Aspect IS NULL" and new indicators get no
		/// Aspect; otherwise queries match and new indicators carry this reference.
		/// </summary>
		protected AlfaReference aspect = AlfaReference.Empty;				
		/// <summary>
		/// Memo of computed values for one compute run, keyed "objectRef_indicatorTypeRef" with a
		/// boxed double. Entries for double.MinValue are stored too, so a failed computation is not
		/// retried within the run.
		/// </summary>
		protected Hashtable calculatorHash = new Hashtable();
		/// <summary>
		/// Accumulates elapsed milliseconds for locking, parsing, SQL execution and indicator reads
		/// and writes across the calls made on this instance.
		/// </summary>
		protected EvaluationStatistic statistic = new EvaluationStatistic();
		#endregion Variables
		#region Public Definitions
		/// <summary>
		/// Prefix of the transaction lock names passed to SetTrLock, followed by the object
		/// reference.
		/// </summary>
		public static string LockString = "EvaluationManager";

		/// <summary>
		/// Guards all static hashtables. Monitor locks are reentrant, so
		/// GetAvaliableEvaluationTypes can call GetEvaluationType, which calls
		/// ReadBasicInformation, while already holding it.
		/// </summary>
		protected static object LockObject = new Object();
		#endregion Public Definitions
		#region Public Methods
		public EvaluationManagerObsolete(IAlfaContext aCntx)
		{
			cntx = aCntx as AlfaContext;
		}
		public AlfaContext Cntx
		{
			get 
			{ 
				return cntx;
			}
		}
		public EvaluationStatistic Statistic
		{
			get { return statistic;}
		}
		public string EvaluationClassSettingsKey
		{
			get 
			{ 
				return evClassSettingsKey;
			}
			set 
			{ 
				evClassSettingsKey = value;
			}
		}
		public AlfaDataSet DataSetForCalculate
		{
			get { return dsForCalculate;}
			set { dsForCalculate = value;}
		}
		public void ClearCalculatorHash()
		{
			calculatorHash.Clear();
		}


#region Properties
		public bool HideNumbers
		{
			get
			{
				return bHideNumbers;
			}
			set
			{
				bHideNumbers = value;
			}
		}
		public bool ComputeIndicators
		{
			get
			{
				return bCompute;
			}
			set
			{
				bCompute = value;
			}
		}
		/// <summary>
		/// True only when indClassName equals complianceClassName; setting false restores
		/// stdClassName, and every later query and instance creation uses the new class.
		/// </summary>
		public bool ManagerCompliance
		{
			get
			{
				return (indClassName == complianceClassName);
			}
			set
			{
				indClassName = value ? complianceClassName : stdClassName;
			}
		}
		public AlfaReference Aspect
		{
			get
			{
				return aspect;
			}
			set
			{
				aspect = value;
			}
		}		
		#endregion Properties				
		#region Static

		/// <summary>
		/// Returns a per-culture EvaluationDataHash from the service provider's
		/// EvaluationManagerInternalData, keyed by the current culture name. The Lazy wrapper means
		/// Initialize runs once per stored entry, even if two threads race in GetOrAdd, and
		/// refreshTime is passed as a TimeSpan of minutes.
		/// </summary>
		protected EvaluationDataHash GetHash()
		{
			EvaluationManagerInternalData dataLocator = Cntx.ModelSource.ServiceProvider.GetRequiredService<EvaluationManagerInternalData>();
			string key = Thread.CurrentThread.CurrentCulture.Name;
			return dataLocator.GetOrAdd(key, (string k) =>
			{
				return new Lazy<EvaluationDataHash>(() =>
				{
					var res = new EvaluationDataHash();
					res.Initialize(Cntx);
					return res;
				});
			}, TimeSpan.FromMinutes(refreshTime)).Value;
		}

		/// <summary>
		/// Reloads the four static tables from the database when the thread culture differs from
		/// the last load, when nothing was loaded yet, or when the last load is at least
		/// refreshTime minutes old. Example: same culture, loaded 30 minutes ago, so 1800 seconds
		/// is under 3600 and it returns at once. Any exception is logged and lastUpdate stays
		/// unchanged, so the next call tries again.
		/// </summary>
		protected static void ReadBasicInformation(IAlfaContext aCntx)
		{
			lock (LockObject)
			{
				// The unbraced nested ifs give one early return: same culture, already loaded and
				// still fresh. Every other case falls through to the reload.
				if (curCultureID == Thread.CurrentThread.CurrentCulture.LCID)
						if (lastUpdate != DateTime.MinValue)
						{
							TimeSpan sp = DateTime.Now.Subtract(lastUpdate);
							if (sp.TotalSeconds < refreshTime * 60)
								return;
						}
				curCultureID = Thread.CurrentThread.CurrentCulture.LCID;
				try
				{
					// All tables are cleared together because classEvalHash datasets were filtered
					// against evTypeHash contents and must not outlive them.
					evTypeHash.Clear();
					evTypeProfileHash.Clear();
					indTypeHash.Clear();
					classEvalHash.Clear();
					// Asks the model source to flush instances of these classes before the
					// following reads, for each class that exists in the model.
					AlfaClass aClass = aCntx.FindClassByName("EvaluationType");
					if (aClass != null)
						aCntx.ModelSource.FlushClassInstances(aClass);
					aClass = aCntx.FindClassByName("IndicatorType");
					if (aClass != null)
						aCntx.ModelSource.FlushClassInstances(aClass);


					AlfaSql sql = new AlfaSql("EvaluationType",EvaluationType.SqlAttributes,"Name");					
					AlfaDataSet ds = aCntx.GetDataSet(sql);
					for (int i=0; i<ds.Count; i++)
					{
						EvaluationType aType = new EvaluationType();
						aType.SetAttributes(ds,i);
						// Hashtable.Add throws on a duplicate reference. That lands in the outer
						// catch and leaves the tables partly filled, with lastUpdate not advanced.
						evTypeHash.Add(ds[i].Reference,aType);
					}
					sql = new AlfaSql("IndicatorType",IndicatorType.SqlAttributes,"Name");
					ds = aCntx.GetDataSet(sql);

					IndicatorTypeArray iTypes = new IndicatorTypeArray();
					for (int i=0; i<ds.Count; i++)
					{
						IndicatorType aType = new IndicatorType();
						aType.SetAttributes(aCntx,ds,i);
						// Indicator types with no evaluation type, or whose evaluation type was
						// not loaded above, are skipped and never enter indTypeHash, so
						// GetIndicatorType returns null for them.
						AlfaReference evTypeRef = ds.GetReference(i,"EvaluationType");
						if (evTypeRef.IsEmpty)
							continue;
						EvaluationType evType = (EvaluationType)evTypeHash[evTypeRef];
						if (evType == null)
							continue;
						aType.EvaluationType = evType;
						evType.IndicatorTypes.Add(aType);
						indTypeHash.Add(ds[i].Reference,aType);
						iTypes.Add(aType);
					}					

					// Local map from rule reference to rule, used only by the relation pass below
					// to attach dependent indicator types to each rule.
					Hashtable ruleHash = new Hashtable();
					sql = new AlfaSql("IndicatorTypeComputationRule","BaseIndicatorType,Name,BaseClass,BaseProperty,Scaling,Queries,ObjectComputationMethod,IndicatorTypeComputationMethod,Assembly,AssemblyClass,AssemblyMethod,Description","Name");					
					ds = aCntx.GetDataSet(sql);
					for (int i=0; i<ds.Count; i++)
					{
                        IndicatorTypeComputationRule rule = new IndicatorTypeComputationRule();
                        // A rule is kept only if its BaseIndicatorType was loaded; otherwise it is
                        // dropped before SetAttributes is called.
                        AlfaReference iTypeRef = ds.GetReference(i, "BaseIndicatorType");
						IndicatorType iType = (IndicatorType)indTypeHash[iTypeRef];
						if (iType == null)
							continue;
						rule.SetAttributes(aCntx,ds,i);
						iType.ComputationRules.Add(rule);
						ruleHash.Add(ds[i].Reference,rule);
					}

			
					// References are matched by class-id prefix in the raw RELATIONS table.
					// Example: a rule class id of 42 and an indicator type class id of 7 give
					// FROMREF like '42-%' and TOREF like '7-%' with property IndicatorTypes.
					int ruleClsId = aCntx.GetClassId("IndicatorTypeComputationRule");
					int indClsId = aCntx.GetClassId("IndicatorType");
					string sqlStr = string.Format("SELECT FROMREF,TOREF FROM RELATIONS "+
						"WHERE (FROMREF like '{0}-%' AND PROPERTY = N'IndicatorTypes' AND TOREF like '{1}-%')", 
						ruleClsId.ToString(CultureInfo.InvariantCulture),indClsId.ToString(CultureInfo.InvariantCulture));						
					ds = aCntx.ModelSource.GetDataSetSql(sqlStr);

					for (int i=0; i<ds.Count; i++)
					{
						// Each relation row says rule FROMREF aggregates indicator type TOREF.
						// Pairs where either side was not loaded are ignored, so a rule's
						// IndicatorTypes holds only known types.
						AlfaReference ruleRef = ds.GetReference(i,"FROMREF");
						AlfaReference indRef = ds.GetReference(i,"TOREF");
						IndicatorTypeComputationRule rule = (IndicatorTypeComputationRule)ruleHash[ruleRef];
						IndicatorType aType = (IndicatorType)indTypeHash[indRef];
						if (rule == null || aType == null)
							continue;
						rule.IndicatorTypes.Add(aType);
					}
					// Set only after every step succeeded, which is what stops the next call from
					// reloading.
					lastUpdate = DateTime.Now;
				}
				catch(Exception exc)
				{
					LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, exc.Message, exc);					
				}
			}
		
		}

		/// <summary>
		/// Setting lastUpdate to MinValue forces the next ReadBasicInformation call to reload
		/// fully, whatever the culture and age.
		/// </summary>
		public static void Reset(IAlfaContext aContext)
		{
			lock(LockObject)
			{
				lastUpdate = DateTime.MinValue;
				classEvalHash.Clear();
				indTypeHash.Clear();
				classEvalHash.Clear();
			}
		}
		/// <summary>
		/// Maps "EvaluationName:IndicatorName" to "EvaluationRef:IndicatorRef" for every indicator
		/// type joined to its evaluation type. When two rows produce the same name pair, the first
		/// one is kept. An empty or null result gives an empty table.
		/// </summary>
		public static Hashtable GetIndicatorTypeHash(IAlfaContext aCntx)
		{
			AlfaSql sql = new AlfaSql("IndicatorType","EvaluationType.Name,EvaluationType.REFSTR,IndicatorType.Name,IndicatorType.REFSTR");
			sql.Join = "INNERJOIN "+"EvaluationType"+" ON "+"IndicatorType"+"."+"EvaluationType"+" = "+"EvaluationType"+"."+"REFSTR";						
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			Hashtable hash = new Hashtable();
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return hash;
			}			
			for (int i=0; i<ds.Count; i++)
			{
				string key = ds.GetString(i,"EvaluationType.Name")+":"+ds.GetString(i,"IndicatorType.Name");
				string value = ds.GetString(i,"EvaluationType.REFSTR")+":"+ds.GetString(i,"IndicatorType.REFSTR");
				if (!hash.ContainsKey(key))
					hash.Add(key, value);
			}
			return hash;
		}
		/// <summary>
		/// Sets ReadOnly on the column info of the Value and Comments columns and on each existing
		/// cell info in them. Every cell ends up with ReadOnly equal to bReadOnly. Columns that are
		/// absent, or have no column info, are left alone, and a null dataset returns at once.
		/// </summary>
		public static void MakeDataSetReadOnly(IAlfaContext aCntx, AlfaDataSet ds, bool bReadOnly)
		{
			if (ds == null) 
			{
				return;
			}
			int indTypeClsId = aCntx.GetClassId("IndicatorType");
			int col = ds.GetColIndex("Value");
			if (col != -1)
			{
				AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(col);
				if (colInfo != null)
				{
					colInfo.ReadOnly = bReadOnly;
					for (int i=0; i<ds.Count; i++)
					{
                        AlfaDataSetCellInfo cInfo = ds.GetCellInfo(i, colInfo.ColIndex);
                        if (cInfo != null)
                        { 
                            if (ds[i].Reference.ClassId != indTypeClsId)
                            {
                                cInfo.ReadOnly = true;
                            }
                            cInfo.ReadOnly = bReadOnly;
                        }
					}
				}
			}
			col = ds.GetColIndex("Comments");
			if (col != -1)
			{
				AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(col);
				if (colInfo != null)
				{
					colInfo.ReadOnly = bReadOnly;
					for (int i = 0; i < ds.Count; i++)
					{
						AlfaDataSetCellInfo cInfo = ds.GetCellInfo(i, colInfo.ColIndex);
						if (cInfo != null)
						{
							if (ds[i].Reference.ClassId != indTypeClsId)
							{
								cInfo.ReadOnly = true;
							}
							cInfo.ReadOnly = bReadOnly;
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks every indicator type the rule aggregates for a path back to the rule's own
		/// BaseIndicatorType on the rule's BaseClass. Returns false when that class is not in the
		/// model.
		/// </summary>
		public static bool CheckForLoop(IAlfaContext aCntx, AlfaReference aRuleRef)
		{
			string baseClassName = aCntx.GetStrValue(aRuleRef, "BaseClass");
			AlfaReference baseIndTypeRef = aCntx.GetRefValue(aRuleRef, "BaseIndicatorType");

			AlfaClass aBaseClass = aCntx.ModelSource.FindClassByName(baseClassName);
            if (aBaseClass == null)
				return false;
			AlfaRefArray indTypes = aCntx.GetRefArrayValue(aRuleRef, "IndicatorTypes");
			for (int i=0; i<indTypes.Count; i++)
			{
				if (CheckForLoop(aCntx,aBaseClass, baseIndTypeRef, indTypes[i]))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Same check as the overload above, but for a single candidate indicator type instead of
		/// all the rule's IndicatorTypes.
		/// </summary>
		public static bool CheckForLoop(IAlfaContext aCntx, AlfaReference aRuleRef, AlfaReference anIndTypeRef)
		{
			string baseClassName = aCntx.GetStrValue(aRuleRef, "BaseClass");
			AlfaReference baseIndTypeRef = aCntx.GetRefValue(aRuleRef, "BaseIndicatorType");			
			
			AlfaClass aBaseClass = aCntx.ModelSource.FindClassByName(baseClassName);
			if (aBaseClass == null)
				return false;

			return CheckForLoop(aCntx, aBaseClass, baseIndTypeRef, anIndTypeRef);
		}
 		/// <summary>
 		/// Recursive core. Looks at anIndTypeRef's computation rules, takes the first one whose
 		/// BaseClass is aBaseClass, and follows its IndicatorTypes when the rule stays on that
 		/// class. Example: A's rule on Task aggregates B over Subtasks, and B's rule on Task
 		/// aggregates A over Subtasks. Calling this for (Task, A, B) finds B's Task rule, sees
 		/// Subtasks refers to Task, and recurses into A, where A equals the base, so it returns
 		/// true.
 		/// </summary>
 		public static bool CheckForLoop(IAlfaContext aCntx,AlfaClass aBaseClass, AlfaReference aBaseIndTypeRef, AlfaReference anIndTypeRef)
		{
			AlfaRefArray ruleRefs = aCntx.GetRefArrayValue(anIndTypeRef, "ComputationRules");
			if (ruleRefs.Count == 0)
				return false;
			AlfaDataSet dsRules = aCntx.GetDataSet(ruleRefs, "BaseClass,BaseProperty", "");
			// Only the first rule whose BaseClass equals the base class name is examined; other
			// rules of this indicator type are ignored.
			int ruleIndex = dsRules.GetColumnStrArray("BaseClass", false).IndexOf(aBaseClass.Name);
			if (ruleIndex == -1)
				return false;
			
			bool bCheckIndicators = false;
			string property = dsRules.GetString(ruleIndex, "BaseProperty");
			// An empty BaseProperty already reports a loop when this type is the base type. The
			// property lookup below still decides whether the method goes on to recurse.
			if (property == "")
			{
				if (aBaseIndTypeRef.Equals(anIndTypeRef))
					return true;
				bCheckIndicators = true;
			}
			AlfaProperty aProp = aBaseClass.GlobalProperties.Find(property);
			
			if (aProp == null)
				return false;
			// The self-reference test is a substring search of the base class name in the
			// property's TypeInfo.
			if (aProp.IsReference() && aProp.TypeInfo.IndexOf(aBaseClass.Name) != -1)
			{
				if (aBaseIndTypeRef.Equals(anIndTypeRef))
					return true;
				bCheckIndicators = true;
			}

			if (!bCheckIndicators)
				return false;
			AlfaRefArray indRefs = aCntx.GetRefArrayValue(ruleRefs[ruleIndex], "IndicatorTypes");
			for (int i=0; i<indRefs.Count; i++)
			{
				if (CheckForLoop(aCntx, aBaseClass, aBaseIndTypeRef, indRefs[i]))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Refreshes the static tables if they are stale, then looks the type up. Returns null for
		/// references that were not loaded.
		/// </summary>
		public EvaluationType GetEvaluationType(AlfaReference aRef)
		{
			lock(LockObject)
			{
				ReadBasicInformation(Cntx);
				return (EvaluationType)evTypeHash[aRef];
			}
		}
		public IndicatorType GetIndicatorType(AlfaReference aRef)
		{
			lock(LockObject)
			{
				ReadBasicInformation(Cntx);
				return (IndicatorType)indTypeHash[aRef];
			}
		}
		public virtual AlfaDataSet GetAvaliableEvaluationTypes(AlfaReference aSemRef)
		{
			string className = Cntx.ModelSource.GetClassAndStereotypeName(aSemRef);
			return GetAvaliableEvaluationTypes(className);
		}
		/// <summary>
		/// Returns the configured evaluation types for a class, cached per class, indicator class
		/// and settings key. Types that are unknown or have no indicator types are removed. Null is
		/// returned when nothing is configured or every query row is missing, and such null results
		/// are not cached, so they are re-queried on each call.
		/// </summary>
		public virtual AlfaDataSet GetAvaliableEvaluationTypes(string aClassName)
		{
			lock(LockObject)
			{
				string key = aClassName+":"+indClassName+":"+evClassSettingsKey;
				AlfaDataSet dsEval = (AlfaDataSet)classEvalHash[key];
				if (dsEval != null)
				{
					return dsEval;
				}
				ClassConfigurationManager man = new ClassConfigurationManager(Cntx);
				AlfaRefArray confRefs = new AlfaRefArray();
				confRefs = man.GetConfRefArray(aClassName,evClassSettingsKey);
				if (confRefs.Count == 0) return null;
				dsEval = Cntx.GetDataSet(confRefs,"Name,TechnicalName","Name");
				if (dsEval.Count == 0)
				{
					return null;
				}
				// Walks backwards so RemoveAt does not shift rows that have not been visited yet.
				for(int i = dsEval.Count-1; i>=0; i--)
				{
					EvaluationType evType = GetEvaluationType(dsEval[i].Reference);
					if (evType == null || evType.IndicatorTypes.Count==0)
						dsEval.Rows.RemoveAt(i);
				}
				// The cached dataset is the same object returned to every caller, so a caller that
				// edits its rows changes what later callers get.
				classEvalHash.Add(key,dsEval);
				return dsEval;
			}
		}
		public virtual AlfaDataSet GetAvaliableIndicatorTypes(AlfaReference aSemRef)
		{
			string className = Cntx.ModelSource.GetClassAndStereotypeName(aSemRef);
			return GetAvaliableIndicatorTypes(className);
		}
		/// <summary>
		/// Flattens the available evaluation types into one row per indicator type. The row
		/// reference is the indicator type reference, with the evaluation name under Category and
		/// the type's Generation. Returns null when no evaluation type is available.
		/// </summary>
		public virtual AlfaDataSet GetAvaliableIndicatorTypes(string aClassName)
		{
			AlfaDataSet dsEvals = GetAvaliableEvaluationTypes(aClassName);
			if (AlfaDataSet.IsNullOrEmpty(dsEvals))
				return null;
			AlfaDataSet dsInds = Cntx.CreateDataSet("","");
			dsInds.AddColumn("Category",AlfaValueType.String,false);
			dsInds.AddColumn("Name",AlfaValueType.String,false);
			dsInds.AddColumn("ShortName",AlfaValueType.String,false);			
			dsInds.AddColumn("Generation",AlfaValueType.Integer,false);
			for(int i = 0; i<dsEvals.Count; i++)
			{
				EvaluationType evType = GetEvaluationType(dsEvals[i].Reference);
				if (evType == null) continue;
				for(int j = 0; j<evType.IndicatorTypes.Count; j++)
				{
					IndicatorType iType = evType.IndicatorTypes[j];
					AlfaDataSetRow newRow = dsInds.AddEmptyRow(iType.Reference);										
					newRow[0].Set(evType.Name);
					newRow[1].Set(iType.Name);
					newRow[2].Set(iType.ShortName);				
					newRow[3].Set(iType.Generation);					
				}	
			}
			return dsInds;
		}
		/// <summary>
		/// Refreshes the tables if needed and copies the loaded evaluation types into a new array,
		/// in hashtable order.
		/// </summary>
		public static EvaluationTypeArray GetAllEvaluationtypes(IAlfaContext aCntx)
		{
			ReadBasicInformation(aCntx);
			return new EvaluationTypeArray(evTypeHash.Values);
        }
        /// <summary>
        /// Returns the indicator class's public property names, each preceded by a comma, so it can
        /// be appended to a fixed column list. Example: "Value,Comments" plus ",Owner,Priority".
        /// Returns "" when the class is missing or has no public properties.
        /// </summary>
        protected string GetIndicatorCustomProperties()
        {
            AlfaClass indClass = Cntx.ModelSource.FindClassByName(indClassName);
            if (indClass == null)
            {
                return "";
            }
            AlfaPropertyArray pArr = indClass.PublicProperties;
            if (pArr.Count == 0)
            {
                return "";
            }
            string properties = "";
            for (int i = 0; i < pArr.Count; i++)
            {
                properties = properties + ","+pArr[i].Name;
            }
            return properties;
        }
        /// <summary>
        /// Gets the available indicator types for the class, sorts them by the Generation column
        /// and keeps only those that resolve to a loaded, computable IndicatorType. Returns an
        /// empty array when none are available.
        /// </summary>
        public IndicatorTypeArray GetComputableIndicatorTypes(string aClassName)
		{
			IndicatorTypeArray iTypes = new IndicatorTypeArray();
			AlfaDataSet ds = GetAvaliableIndicatorTypes(aClassName);
			if (AlfaDataSet.IsNullOrEmpty(ds)) return iTypes;
			ds.SortColumns.Clear();
			ds.SortColumns.Add("Generation");
			ds.Sort();
			for (int i=0; i<ds.Count; i++)
			{
				IndicatorType iType = GetIndicatorType(ds[i].Reference);
				if (iType == null || !iType.IsComputable) 
                { 
                    continue; 
                }
                iTypes.Add(iType);
			}			
			return iTypes;
		}		
		/// <summary>
		/// Returns one row per requested evaluation type with the sum of the object's stored
		/// indicator values of that type; values equal to double.MinValue count as undefined.
		/// Example: two indicators of type E with 3.0 and 4.5 give 7.5, and a type with no
		/// indicators gives 0. An empty request returns null.
		/// </summary>
		public AlfaDataSet GetEvaluationsSumDataSet(AlfaReference aSemRef, AlfaRefArray evTypeRefs)
		{
			if (evTypeRefs.Count == 0) 
				return null;
			AlfaSql sql = new AlfaSql(indClassName, "Value,EvaluationType");
            // The filter uses the prefix form "(AND cond cond ...)" with conditions separated by
            // spaces and closed by the ")" added at the end.
            sql.Where = "(AND Object Contains '" + aSemRef?.ToString() + "' ";
            if (!aspect.IsEmpty)
            {
                sql.Where = sql.Where + "Aspect Contains '" + aspect?.ToString() + "' ";
            }
            else
            {
                sql.Where = sql.Where + "Aspect IS NULL ";
            }
            sql.Where = sql.Where + "EvaluationType ContainsOR '"+ evTypeRefs.ToCommaString()+"' ";	

			sql.Where += ")";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			AlfaDataSet dsSum = Cntx.CreateDataSet("","");
			dsSum.AddColumn("Value",AlfaValueType.Real,false);
			for (int i=0; i<evTypeRefs.Count; i++)
			{
				double val = 0;
				for (int j =0; j<ds.Count; j++) 
				{
					AlfaReference evRef  = ds.GetReference(j,"EvaluationType");
					if (evRef.Equals(evTypeRefs[i]))
					{
						double indVal = ds.GetReal(j,"Value");
						if (indVal != double.MinValue)
							val += indVal;
					}
				}
				dsSum.AddEmptyRow(evTypeRefs[i]);
				dsSum.SetValue(dsSum.Count-1, "Value", val);
			}
			return dsSum;
		}
		/// <summary>
		/// Copies each indicator of aFromRef under the current aspect to a new indicator instance
		/// for aToRef. All selected columns are copied, then Object is replaced and the aspect is
		/// set when it is not empty. Rows whose indicator type is empty or not loaded are not
		/// copied. Computation and externally computed types get the copy time as UpdateTime
		/// instead of the source time.
		/// </summary>
		public virtual void CopyIndicators(AlfaReference aFromRef, AlfaReference aToRef)
		{
			AlfaSql sql = new AlfaSql(indClassName, "Name,EvaluationType,IndicatorType,Value,SemanticValue,Comments,UpdateTime" + GetIndicatorCustomProperties());
            sql.Where = "(AND Object Contains '" + aFromRef?.ToString() + "' ";
            if (!aspect.IsEmpty)
            {
                sql.Where = sql.Where + "Aspect Contains '" + aspect?.ToString() + "' ";
            }
            else
            {
                sql.Where = sql.Where + "Aspect IS NULL ";
            }
            sql.Where += ")";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds)) return;
			DateTime dt = DateTime.Now;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference iTypeRef = ds.GetReference(i, "IndicatorType");
                if (!iTypeRef.IsEmpty)
                {
                    IndicatorType iType = GetIndicatorType(iTypeRef);
                    if (iType != null)
                    {
                        AlfaInstance inst = Cntx.CreateInstance(indClassName);
                        for (int j = 0; j < ds.Columns.Count; j++)
                        {
                            string col = ds.Columns[j];
                            inst.PutValue(col, ds.GetValue(i, col));
                        }
                        inst.PutValue("Object", aToRef);
                        if (!aspect.IsEmpty)
                        {
                            inst.PutValue("Aspect", aspect);
                        }
                        if (iType.IsComputation || iType.ExternComputed)
                        {
                            inst.PutValue("UpdateTime", dt);
                        }
                    }
                }
            }
		}
		/// <summary>
		/// Reads all indicators of one object under the current aspect, with the fixed columns plus
		/// the indicator class's public properties.
		/// </summary>
		public virtual AlfaDataSet GetObjectIndicatorsDataSet(AlfaReference aSemRef)
		{
			AlfaSql sql = new AlfaSql(indClassName,"EvaluationType,IndicatorType,Object,Value,Comments,UpdateTime" + GetIndicatorCustomProperties());
            sql.Where = "(AND Object Contains '" + aSemRef?.ToString() + "' ";
            if (!aspect.IsEmpty)
            {
                sql.Where = sql.Where + "Aspect Contains '" + aspect?.ToString() + "' ";
            }
            else
            {
                sql.Where = sql.Where + "Aspect IS NULL ";
            }
            sql.Where += ")";
			return Cntx.GetDataSet(sql);
		}

        /// <summary>
        /// Same as the overload above, further restricted to one indicator type.
        /// </summary>
        public virtual AlfaDataSet GetObjectIndicatorsDataSet(AlfaReference aSemRef, AlfaReference anIndType)
        {
            AlfaSql sql = new AlfaSql(indClassName, "EvaluationType,IndicatorType,Object,Value,Comments,UpdateTime" + GetIndicatorCustomProperties());
            sql.Where = "(AND Object Contains '" + aSemRef?.ToString() + "' ";
            if (!aspect.IsEmpty)
            {
                sql.Where = sql.Where + "Aspect Contains '" + aspect?.ToString() + "' ";
            }
            else
            {
                sql.Where = sql.Where + "Aspect IS NULL ";
            }
            sql.Where = sql.Where + "IndicatorType Contains '" + anIndType?.ToString() + "' ";
            sql.Where += ")";
            return Cntx.GetDataSet(sql);
        }
        public virtual AlfaDataSet CreateIndicatorDataSet(AlfaReference aSemRef, bool bReadOnly)
		{
			AlfaDataSet ds = GetObjectIndicatorsDataSet( aSemRef);
			return CreateIndicatorDataSet(aSemRef, ds, bReadOnly);
		}
		/// <summary>
		/// Builds the editable grid for one object. It has one row per indicator type of each
		/// available evaluation type, with the indicator type reference as the row reference. Value
		/// holds the semantic text and RealValue the raw number, which is double.MinValue when
		/// there is none. Public properties of the indicator class follow as extra columns. Returns
		/// null when the object's class has no available evaluation types.
		/// </summary>
		public virtual AlfaDataSet CreateIndicatorDataSet(AlfaReference aSemRef, AlfaDataSet dsIndicators, bool bReadOnly)
		{
			AlfaClass indClass = Cntx.ModelSource.FindClassByName(indClassName);
			AlfaPropertyArray pArr = indClass.PublicProperties;
            AlfaDataSet dsEvals = GetAvaliableEvaluationTypes(aSemRef);
            if (dsEvals == null || dsEvals.Count == 0) return null;
			AlfaDataSet dsInds = Cntx.CreateDataSet("","");
			dsInds.AddColumn("Evaluation",AlfaValueType.String,false);
			dsInds.AddColumn("Indicator",AlfaValueType.String,false);
			dsInds.AddColumn("Value",AlfaValueType.String,false);
			dsInds.AddColumn("EvaluationType",AlfaValueType.Reference,false);
			dsInds.AddColumn("Comments",AlfaValueType.Text,false);
			dsInds.AddColumn("RealValue",AlfaValueType.Real,false);
			dsInds.AddColumn("IndicatorRef",AlfaValueType.Reference,false);
			dsInds.AddColumn("UpdateTime",AlfaValueType.Date,false);
			dsInds.AddColumn("Computable",AlfaValueType.Boolean,false);
			for (int i=0; i<pArr.Count; i++)
			{
				AlfaProperty aProp = pArr[i];
				dsInds.AddColumn(aProp.Name,aProp.Type,false);
			}			
			dsInds.Info = new AlfaDataSetInfo();
			for (int i = 0; i<dsEvals.Count; i++)
			{
				EvaluationType evType = GetEvaluationType(dsEvals[i].Reference);
				if (evType == null) continue;
				if (evType.IndicatorTypes.Count == 0) continue;
				for(int j = 0; j<evType.IndicatorTypes.Count; j++)
				{
					IndicatorType iType = evType.IndicatorTypes[j];
					DateTime dt = DateTime.MinValue;
					double d = double.MinValue;
					string comment = "";					
					AlfaReference indRef = AlfaReference.Empty;
					int index = -1;

					// A computed value replaces the stored lookup entirely, so computed rows keep
					// an empty comment, an UpdateTime of MinValue, no IndicatorRef and no custom
					// property values.
					if (iType.IsComputable && bCompute)
					{
						d = GetIndicatorComputedValue(aSemRef, iType);
					}
					else
					{
						// Takes the first stored indicator of this type; index records its row so
						// that custom property values can be copied from it further down.
						for (int k=0; k<dsIndicators.Count; k++)
						{
							if (dsIndicators.GetReference(k,"IndicatorType").Equals(iType.Reference))
							{
								indRef = dsIndicators[k].Reference;
								comment = dsIndicators.GetString(k,"Comments");					
								d = dsIndicators.GetReal(k,"Value");					
								index = k;
								dt = dsIndicators.GetDate(k,"UpdateTime");
								break;
							}
						}
					}
					AlfaDataSetRow newRow = dsInds.AddEmptyRow(iType.Reference);
					// Rows for types that are not editable are coloured and get a read-only cell
					// info on every cell. Only computation types among them are flagged
					// Computable, which MarkEditableIndicators later reads.
					if (!iType.IsEditable)
					{
                        newRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Bisque);
                        if (iType.IsComputation)
						{
							dsInds.SetValue(dsInds.Count-1, "Computable", true);
						}
						for (int k = 0; k < newRow.Values.Count; k++)
						{
							newRow.CreateCellInfo(k, true);
						}
					}
					dsInds.SetValue(dsInds.Count-1, "EvaluationType", evType.Reference);
					dsInds.SetValue(dsInds.Count-1, "RealValue", d);
					if (!indRef.IsEmpty)
						dsInds.SetValue(dsInds.Count-1, "IndicatorRef", indRef);
					if (index != -1 && pArr.Count>0)
					{
						for (int k=0; k<pArr.Count; k++)
						{
							string colName = pArr[k].Name;
							dsInds.SetValue(dsInds.Count-1, colName, dsIndicators.GetValue(index, colName));
						}
					}
					
					if (!iType.IsEditable)
					{
						dsInds.CreateCellInfo(dsInds.Count-1, dsInds.Columns.IndexOf("Value"), true);
					}
					else					
					{
						// Editable types with a range get a choice list from RangeDataSet in the
						// Value cell. Without a range they get a plain editable cell, and in
						// read-only mode the Value cell gets no cell info.
						AlfaDataSet dsRange = iType.RangeDataSet;
						if (dsRange != null)
						{
							if (!bReadOnly)
								dsInds.CreateCellInfo(dsInds.Count-1, dsInds.Columns.IndexOf("Value"),dsRange);
						}
						else if (!bReadOnly && iType.IsEditable)
						{
							dsInds.CreateCellInfo(dsInds.Count-1, dsInds.Columns.IndexOf("Value"), false);
						}
					}
					// The evaluation name is written only on the first indicator row of each
					// evaluation type, so the grid shows it once per group.
					if (j == 0)
						newRow.Values[dsInds.Columns.IndexOf("Evaluation")].Set(evType.Name);

					newRow.Values[dsInds.Columns.IndexOf("Indicator")].Set(iType.Name);
					AlfaStrValue aVal = iType.GetSemanticValueTr(d);
					newRow.Values[dsInds.Columns.IndexOf("Value")] = aVal;
					if (comment != "")
					{
						newRow.Values[dsInds.Columns.IndexOf("Comments")].Set(comment);
					}					
					newRow.Values[dsInds.Columns.IndexOf("UpdateTime")].Set(dt);
				}

			}		
			// Column infos are created for the visible columns only; EvaluationType, RealValue,
			// IndicatorRef and Computable get none. Value and Comments are writable only when
			// bReadOnly is false.
			dsInds.Info.CreateColInfo(Tr.Translate("Evaluation"),dsInds.Columns.IndexOf("Evaluation"),20,true);
			dsInds.Info.CreateColInfo(Tr.Translate("Indicator"),dsInds.Columns.IndexOf("Indicator"),20,true);
			dsInds.Info.CreateColInfo(Tr.Translate("Value"),dsInds.Columns.IndexOf("Value"),20,bReadOnly);
			dsInds.Info.CreateColInfo(Tr.Translate("Comments"),dsInds.Columns.IndexOf("Comments"),30,bReadOnly);
			dsInds.Info.CreateColInfo(Tr.Translate("Last Update"), dsInds.Columns.IndexOf("UpdateTime"),10,true);
			for (int i=0; i<pArr.Count; i++)
			{
				string name = pArr[i].Name;
				string caption = Tr.TranslateMM(indClass.GetPropertyCaption(pArr[i],true));
				dsInds.Info.CreateColInfo(caption,dsInds.Columns.IndexOf(name),10,true);
			}
			return dsInds;
		}
		#region Filter by user profile
		/// <summary>
		/// Returns false when there is no user, no current profile, or any exception occurs. A type
		/// with an empty or missing profile list is open to everyone; otherwise the current profile
		/// must be in the list. Example: a type restricted to profiles P1 and P2 is denied to a
		/// user whose current profile is P3.
		/// </summary>
		public bool HasAccessToEvaluationType(AlfaReference evTypeRef)
		{
			try
			{
				if (cntx.ModelSource.User == null)
				{
					return false;
				}
				AlfaUserProfile profile = cntx.ModelSource.User.CurrentProfile;
				if (profile == null)
				{
					return false;
				}
				AlfaRefArray arr = new AlfaRefArray();
				arr.Add(evTypeRef);
				AlfaRefArray profileArr = null;
				lock (LockObject)
				{
					// The type's profile list is fetched once and cached in the static table. A
					// reference that returns no row stays uncached, and its null lookup grants
					// access.
					if (!evTypeProfileHash.ContainsKey(evTypeRef))
					{
						AlfaDataSet ds = Cntx.GetDataSet(arr, "UserProfiles", "");
						for (int i = 0; i < ds.Count; i++)
						{
							if (!evTypeProfileHash.Contains(ds[i].Reference))
							{
								AlfaRefArray profilesArr = ds.GetRefArray(i, "UserProfiles");
								evTypeProfileHash.Add(ds[i].Reference, profilesArr);
							}
						}
					}
					profileArr = (AlfaRefArray)evTypeProfileHash[evTypeRef];
				}
				if (profileArr != null && profileArr.Count > 0 && !profileArr.Contains(profile.Reference))
				{
					return false;
				}			
				return true;
			}
			catch
			{ 
			}
			return false;
		}
		/// <summary>
		/// Removes rows whose EvaluationType is empty, and rows whose type restricts profiles
		/// without including the current one. Datasets without an EvaluationType column are left
		/// untouched. Profiles for all distinct types are fetched in a single query.
		/// </summary>
		public void FilterIndicatorDataSetByUserProfiles(AlfaDataSet ds)
		{
			if (ds.GetColIndex("EvaluationType") == -1)
				return;
			
			AlfaRefArray evTypes = ds.GetColumnRefArray("EvaluationType");
			evTypes.RemoveDuplications();
			if (evTypes.Count == 0)
				return;

			AlfaDataSet dsProfiles = cntx.GetDataSet(evTypes,"UserProfiles","");
			Hashtable hash = new Hashtable();
			for (int i=0; i<dsProfiles.Count; i++)
			{
				if (!hash.Contains(dsProfiles[i].Reference))
				{
					AlfaRefArray profilesArr = dsProfiles.GetRefArray(i, "UserProfiles");
					hash.Add(dsProfiles[i].Reference, profilesArr);
				}
			}
			
			AlfaReference profile = cntx.GetCurrentUserProfile();
			for(int i = ds.Count-1; i>=0; i--)
			{
				AlfaReference evTypeRef = ds.GetReference(i,"EvaluationType");
				if (evTypeRef.IsEmpty)
				{
					ds.Rows.RemoveAt(i);
					continue;
				}
				// evTypes is reused here to hold the profile list of the row's type; a type
				// missing from the query result is treated as unrestricted.
				evTypes = (AlfaRefArray)hash[evTypeRef];
				if (evTypes != null && evTypes.Count > 0 && !evTypes.Contains(profile))
				{
					ds.Rows.RemoveAt(i);
				}
			}			
		}
		/// <summary>
		/// Same filtering as above, but the evaluation type is each row's own reference rather than
		/// a column value.
		/// </summary>
		public void FilterEvaluationTypesByUserProfiles(AlfaDataSet ds)
		{
			AlfaRefArray arr = ds.GetRowsReferences();
			arr.RemoveDuplications();
			if (arr.Count == 0)
				return;

			AlfaDataSet dsProfiles = cntx.GetDataSet(arr,"UserProfiles","");
			Hashtable hash = new Hashtable();
			for (int i=0; i<dsProfiles.Count; i++)
			{
				if (!hash.Contains(dsProfiles[i].Reference))
				{
					AlfaRefArray profilesArr = dsProfiles.GetRefArray(i, "UserProfiles");
					hash.Add(dsProfiles[i].Reference, profilesArr);
				}
			}
			
			AlfaReference profile = cntx.GetCurrentUserProfile();
			for(int i = ds.Count-1; i>=0; i--)
			{
				AlfaReference evTypeRef = ds[i].Reference;
				if (evTypeRef.IsEmpty)
				{
					ds.Rows.RemoveAt(i);
					continue;
				}
				arr = (AlfaRefArray)hash[evTypeRef];
				if (arr != null && arr.Count > 0 && !arr.Contains(profile))
				{
					ds.Rows.RemoveAt(i);
				}
			}			
		}
		/// <summary>
		/// Filters the caller's array in place. Empties and duplicates are removed first, then
		/// every type whose profile list is non-empty and lacks the current profile.
		/// </summary>
		public void FilterEvaluationTypesByUserProfiles(AlfaRefArray typeRefs)
		{
			if (typeRefs.Count == 0)
				return;

			typeRefs.RemoveEmpty();
			typeRefs.RemoveDuplications();
			AlfaDataSet dsProfiles = cntx.GetDataSet(typeRefs,"UserProfiles","");
			Hashtable hash = new Hashtable();
			for (int i=0; i<dsProfiles.Count; i++)
			{
				if (!hash.Contains(dsProfiles[i].Reference))
				{
					AlfaRefArray profilesArr = dsProfiles.GetRefArray(i, "UserProfiles");
					hash.Add(dsProfiles[i].Reference, profilesArr);
				}
			}			
			AlfaReference profile = cntx.GetCurrentUserProfile();
			for(int i = typeRefs.Count-1; i>=0; i--)
			{
				AlfaReference evTypeRef = typeRefs[i];
				if (evTypeRef.IsEmpty)
				{
					typeRefs.RemoveAt(i);
					continue;
				}
				AlfaRefArray types = (AlfaRefArray)hash[evTypeRef];
				if (types != null && types.Count > 0 && !types.Contains(profile))
				{
					typeRefs.RemoveAt(i);
				}
			}			
		}
		#endregion
		#endregion
		#endregion Public Methods
		#region Calculator
		/// <summary>
		/// Runs a rule implemented in code. The rule's class is resolved through the
		/// AssemblyManager and created with its parameterless constructor, public or not.
		/// SetContext(Cntx) is then called on it, and the rule's public method receives (this,
		/// object, indicator type, rule). The method must return a boxed double, since any other
		/// return type fails the cast. Every failure returns double.MinValue, and exceptions are
		/// logged when a LogWriter exists.
		/// </summary>
		protected double ExecuteRuleCodeHandler(AlfaReference aSemRef, IndicatorType anIndType, IndicatorTypeComputationRule aRule)
		{
			try
			{
				string ass = aRule.Assembly;
				string cls = aRule.AssemblyClass;
				string met = aRule.AssemblyMethod;
				System.Type t = cntx.ModelSource.AssemblyManager.GetClass(ass,cls);
				if (t == null)
					return double.MinValue;
				MethodInfo mi = t.GetMethod(met);
				if (mi == null)
				{
					return double.MinValue;
				}
				object rHandler = t.InvokeMember("", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,null, null, null);
				MethodInfo mi2 = rHandler.GetType().GetMethod("SetContext",BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
				if (mi2 == null)
					return double.MinValue;
				mi2.Invoke(rHandler,new object[]{Cntx});
				return (double)mi.Invoke(rHandler, new object[] {this,aSemRef, anIndType, aRule});
			}
			catch(Exception exc)
			{
				if (Cntx.LogWriter != null)
				{
					Cntx.LogWriter.WriteError(exc);	
				}
			}
			return double.MinValue;

		}
		

		/// <summary>
		/// Starts a fresh calculation-step chain for loop detection; recursive calls made during
		/// aggregation pass the existing chain instead.
		/// </summary>
		public double GetIndicatorComputedValue(AlfaReference aSemRef, IndicatorType anIndType)
		{
			if (!bCompute) return double.MinValue;
			CalculationSteps cSteps = new CalculationSteps();
			return GetIndicatorComputedValue(aSemRef, anIndType, cSteps);
		}
		/// <summary>
		/// Computes one indicator value for one object, or returns double.MinValue when computing
		/// is off, no rule applies, or the value cannot be derived. A cached value is returned
		/// first. Otherwise the rule chosen for this object decides between a code handler, a
		/// single query value, a count, a property value, or an aggregation of other indicators.
		/// Whatever d holds on exit, including MinValue after an exception, is cached by the
		/// finally block.
		/// </summary>
		protected double GetIndicatorComputedValue(AlfaReference aSemRef, IndicatorType anIndType, CalculationSteps aCalculationSteps)
		{
			if (!bCompute) return double.MinValue;
			// Any boxed entry counts as cached, including a stored double.MinValue, so a failed
			// computation is not repeated in the same run.
			object val = calculatorHash[aSemRef.ToString()+"_"+anIndType.Reference.ToRefString()];
			if (val!= null)
			{
				return (double)val;
			}
			IndicatorTypeComputationRule rule = anIndType.GetComputationRule(cntx, aSemRef, false);
			if (rule == null) return double.MinValue;
			double d = double.MinValue;
			try
			{
				// The code handler is used only when the assembly, class and method names are all
				// non-empty, and it takes precedence over every other rule kind.
				if (rule.Assembly != "" && rule.AssemblyClass != "" && rule.AssemblyMethod != "")
				{
					d = ExecuteRuleCodeHandler(aSemRef, anIndType, rule);
					return d;
				}
				else if (rule.IndicatorsComputation == "ValueByQuery")
				{
					try
					{
						if (rule.ParsedQueries.Count > 0)
						{
							// Only the first parsed query is run, and only the first cell of its
							// first row is used. It must be Real or Integer to count as a value.
							string sqlStr = rule.ParsedQueries[0];
							AlfaDataSet dsVal = null;

							// AQL text is parametrized with the object reference. Native text must
							// be a SELECT or a stored procedure, and ":BASE" is rewritten to the
							// named parameter "@BASE".
							if (AlfaSqlParser.IsAQL(sqlStr))
							{
								DateTime dt1 = DateTime.Now;
								sqlStr = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sqlStr, aSemRef, AlfaReference.Empty);
								statistic.TextParsing += DateTime.Now.Subtract(dt1).TotalMilliseconds;
								dt1 = DateTime.Now;
								dsVal = Cntx.ModelSource.GetDataSet(sqlStr);
								statistic.SqlExecution += DateTime.Now.Subtract(dt1).TotalMilliseconds;
                            }
                            else
                            {
                                DateTime dt2 = DateTime.Now;
                                // The marker text is removed before the statement is classified
                                // and executed.
                                sqlStr = sqlStr.Replace("BRIRITOR_QUERY_NATIVESQL", "");                                
                                StoredProcedureType spType;
                                bool isStoredProcedure;
                                (isStoredProcedure, spType) = NativeSqlParser.IsStoredProcedure(sqlStr);

                                if (!NativeSqlParser.IsSelectStatement(sqlStr, Cntx.ModelSource) && !isStoredProcedure)
                                {
                                    throw new AlfaSolutionException(Tr.Translate("Only SELECT statements in native SQL are allowed."));
                                }
								sqlStr = sqlStr.Replace(":BASE", "@BASE");
                                NameValueCollection parameters = new NameValueCollection();
                                bool b;
                                (b, spType) = NativeSqlParser.IsStoredProcedure(sqlStr);
                                // Stored procedures receive the reference through ToString and
                                // plain SELECT statements through ToSqlString, as the @BASE
                                // parameter value.
                                parameters.Add("@BASE", b ? aSemRef.ToString() : aSemRef.ToSqlString());
                                try
                                {
                                    // Query failures are logged with the rule, indicator type,
                                    // object and query text. dsVal then stays null, and the code
                                    // below yields the undefined value.
                                    dsVal = new GeneralQueryExecutor(Cntx.ModelSource) { SetRowReference = false }.GetDataSetByNativeQuery(sqlStr, parameters);
                                }
                                catch (Exception exop)
                                {
                                    if (Cntx.LogWriter != null)
                                    {
                                        Cntx.LogWriter.WriteError(string.Format(
											Tr.Translate("Error executing computational rule {0} for indicator type {1} and object {2}: ") + "\r\n" 
											+ Tr.Translate("Exception: {3},") + "\r\n" 
											+ Tr.Translate("Query: {4}."), rule.Name, anIndType.Name, aSemRef, exop.Message, sqlStr));
                                    }
                                    LogHelper.WriteError(LogSubjects.Core, exop.Message, exop);
                                }
								statistic.TextParsing += DateTime.Now.Subtract(dt2).TotalMilliseconds;
								dt2 = DateTime.Now;
								double sqlTime = DateTime.Now.Subtract(dt2).TotalMilliseconds;
								statistic.SqlExecution += sqlTime;
								statistic.AddSqlTime(sqlStr, sqlTime);
							}
							if (!AlfaDataSet.IsNullOrEmpty(dsVal))
							{
								AlfaValue aVal = dsVal[0][0];
								if (aVal.Defined() && aVal.Type == AlfaValueType.Real)
								{
									d = ((AlfaRealValue)aVal).Datum;
									d = rule.GetScaledValue(d);
									return d;
								}
								if (aVal.Defined() && aVal.Type == AlfaValueType.Integer)
								{
									d = ((AlfaIntValue)aVal).Datum;
									d = rule.GetScaledValue(d);
									return d;
								}
							}
						}
					}
					catch(Exception exc)
					{
						if (Cntx.LogWriter != null)
						{
							Cntx.LogWriter.WriteError(exc);	
						}
					}
					// A query that yields nothing usable still sends double.MinValue through
					// GetScaledValue before returning.
					d = double.MinValue;
					d = rule.GetScaledValue(d);
					return d;
				}
				// Loop detection: if the first step for this indicator type in the chain is for
				// the same object, the computation has come back to itself. The exception message
				// names the chain's first type, the repeated type and the relevant rule edges. The
				// same type for a different object, such as a child, is allowed.
				int ruleIndex = aCalculationSteps.GetIndexByIndicatorType(anIndType);
				if (ruleIndex != -1)
				{
					CalculationStep aStep = aCalculationSteps[ruleIndex];
					if (aStep.Reference == aSemRef)
					{
						string error = "A loop has been detected while calculating the aggregating evaluations for the object.";
						if (aCalculationSteps.Count > 0)
							error += "\r\n Affected Base Indicator Type: '"+aCalculationSteps[0].IndicatorType.Name + "'";
						error += " \r\n Multi-occurring indicator type: '"+anIndType.Name+"'";
						if (aCalculationSteps.Count > 0)
						{
							string ss = "";
							CalculationStep bStep;
							if (ruleIndex > 0)
							{
								bStep = aCalculationSteps[ruleIndex-1];
								ss = " <"+bStep.IndicatorType.Name+"> ";
								ss += " <"+bStep.Rule.Name+"> <"+aStep.IndicatorType.Name+">";
								error += " \r\n "+ss;
							}
							bStep = aCalculationSteps[aCalculationSteps.Count-1];
							ss = "<"+bStep.IndicatorType.Name+">";
							ss += " <"+bStep.Rule.Name+"> <"+anIndType.Name+">";
							error +=  " \r\n "+ss;
						}
						throw new AlfaSolutionException(error);
					}
				}
				// Steps are appended and never removed, so the chain lists every type and object
				// visited during this top-level computation, not only the current recursion path.
				CalculationStep newStep = new CalculationStep(anIndType, aSemRef, rule);
				aCalculationSteps.Add(newStep);

				AlfaClass baseClass = Cntx.ModelSource.FindClassByName(rule.BaseClass);
                if (baseClass == null)
				{
					d = double.MinValue;
					return d;	
				}
				// Null when BaseProperty is empty or not defined on the base class; the branches
				// below treat that case differently.
				AlfaProperty baseProperty = baseClass.GlobalProperties.Find(rule.BaseProperty);
				// Count uses the references returned by the rule's queries, or else the values of
				// a reference property, with empty references removed. Example: a property holding
				// three references, one of them empty, gives 2 before scaling. With neither
				// source, MinValue is scaled.
				if (rule.ObjectComputation == "Count")
				{
					if (rule.ParsedQueries.Count > 0)
					{
						AlfaRefArray queryValues = GetQueriesReferences(rule, aSemRef);
						queryValues.RemoveEmpty();
						d = queryValues.Count;
					}
					else if (baseProperty != null && baseProperty.IsReference())
					{
						AlfaRefArray refs = cntx.GetRefArrayValue(aSemRef,rule.BaseProperty);
						refs.RemoveEmpty();
						d = refs.Count;
					}
					d = rule.GetScaledValue(d);
				}
				else if (rule.ObjectComputation == "PropertyValue") 
				{
					if (baseProperty == null)
					{
						d = double.MinValue;
						return d;
					}
					switch(baseProperty.Type)
					{
						case AlfaValueType.Integer:
							int i = cntx.GetIntValue(aSemRef,rule.BaseProperty);
							if (i == int.MinValue)
							{
								d = double.MinValue;
							}
							else
							{
								d = i;
							}
							break;
						case AlfaValueType.Real:
							d = cntx.GetRealValue(aSemRef,rule.BaseProperty);
							break;
						case AlfaValueType.String:
							string strVal = cntx.GetStrValue(aSemRef,rule.BaseProperty);
							if (strVal != "")
							{
								// Example: "12.5 - high" is cut at the dash and trimmed to "12.5",
								// which parses to 12.5. "-3" has its dash at position 0, leaves an
								// empty string, fails to parse and gives MinValue. String results
								// return here without scaling.
								int pos = strVal.IndexOf("-");
								if (pos >= 0)
									strVal = strVal.Substring(0, pos);
								strVal = strVal.Trim();
                                if (double.TryParse(strVal, NumberStyles.AllowLeadingSign| NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double res))
                                    d = res;
								else
									d = double.MinValue;
								return d;
							}
							break;
					}
					d = rule.GetScaledValue(d);
				}
				else
				{
					// Aggregation: collects values of the rule's indicator types on a set of
					// objects. Each object's values are combined by IndicatorsComputation, then
					// the per-object results are combined by ObjectComputation. A rule without
					// indicator types gives MinValue.
					AlfaRefArray indRefs = rule.GetIndicatorTypeRefs();
					if (indRefs.Count == 0)
					{
						d = double.MinValue;
						return d;
					}

					AlfaRefArray objRefs = new AlfaRefArray();
					// The objects come from the rule's queries first, then from a reference base
					// property. When the base property is null, the object itself is used. A base
					// property that is not a reference leaves the list empty, and the result is
					// MinValue.
					if (rule.ParsedQueries.Count > 0)
					{
						objRefs = GetQueriesReferences(rule, aSemRef);
						objRefs.RemoveEmpty();
					}
					else if (baseProperty != null)
					{
						if (baseProperty.IsReference())
						{
							objRefs = cntx.GetRefArrayValue(aSemRef,rule.BaseProperty);
							objRefs.RemoveEmpty();
						}
					}
					else					
						objRefs.Add(aSemRef);
					if (objRefs.Count == 0)
					{
						d = double.MinValue;
						return d;
					}
					AlfaRealArray iVals = new AlfaRealArray();
					for (int i=0; i<objRefs.Count; i++)
					{						
						AlfaDataSet dsValues = Cntx.CreateDataSet();
						dsValues.AddColumn("IndicatorType", AlfaValueType.Reference, false);
						dsValues.AddColumn("Value", AlfaValueType.Real, false);
						AlfaRefArray sqlRefs = new AlfaRefArray(indRefs.Count);
						// Types already computed for this object in this run come from
						// calculatorHash. Only the rest are read from stored indicators, with one
						// query per object.
						for (int k = 0; k < indRefs.Count; k++)
						{
							val = calculatorHash[objRefs[i]?.ToString() + "_" + indRefs[k]?.ToString()];
							if (val != null)
							{
								dsValues.AddEmptyRow();
								dsValues[dsValues.Count-1][0].Set(indRefs[k]);
								dsValues[dsValues.Count-1][1].Set((double)val);
							}
							else
							{
								sqlRefs.Add(indRefs[k]);
							}
						}
						if (sqlRefs.Count > 0)
						{
							string columns = indClassName+".IndicatorType,"+indClassName+".Value";
							AlfaSql sql2 = new AlfaSql("IndicatorType",columns);
							// The left join runs from IndicatorType to the indicator class,
							// filtered on object, aspect and the still-missing type references.
							sql2.Join = "LEFTJOIN "+indClassName+" ON "+indClassName+ "." + "IndicatorType" +" = IndicatorType.REFSTR";		
							sql2.Where = "(AND "+indClassName+".Object Contains '" + objRefs[i]?.ToString() + "' ";
							if (!aspect.IsEmpty)
							{
								sql2.Where = sql2.Where + indClassName+".Aspect Contains '" + aspect?.ToString() + "' ";
							}
							else
							{
								sql2.Where = sql2.Where + indClassName+".Aspect IS NULL ";
							}
							sql2.Where = sql2.Where + "IndicatorType.REFSTR CONTAINSOR '" + sqlRefs.ToCommaString()+"'";
							sql2.Where += ")";
							DateTime dt1 = DateTime.Now;							
							AlfaDataSet dSet = Cntx.GetDataSet(sql2);
							statistic.SqlExecution += DateTime.Now.Subtract(dt1).TotalMilliseconds;
							if (dSet.Count > 0)
							{
								dsValues.AddDataSet(dSet,false);
							}
						}
						// An object with neither cached nor stored values adds nothing to iVals,
						// so it does not pull an average toward zero.
						if (dsValues.Count == 0)
						{
							continue;
						}
						switch (rule.IndicatorsComputation)
						{
							case "Average":
							{							
								int cc = 0;
								double sum = 0;
								for (int k=0; k< dsValues.Count; k++)
								{
									AlfaReference indRef = dsValues.GetReference(k,"IndicatorType");
									IndicatorType iType = GetIndicatorType(indRef);
									double ii = double.MinValue;
									// Computable types are recomputed recursively for that object,
									// which usually hits the cache; the stored Value is used only
									// when recomputation yields MinValue.
									if (iType != null && iType.IsComputable && bCompute)
									{
										ii = GetIndicatorComputedValue(objRefs[i], iType, aCalculationSteps);
									}
									if (ii == double.MinValue)
									{
										ii = dsValues.GetReal(k,"Value");
									}
									if (ii != double.MinValue)
									{
										sum += ii;
										cc++;
									}
								}
								// Average over defined values only. Example: 4, MinValue and 8
								// give 12 / 2 = 6. When no value is defined, nothing is added for
								// this object.
								if (cc > 0)
									iVals.Add(sum/(cc*1.0));
								break;
							}
							case "Sum":
							{
								double sum = 0;
								for (int k=0; k< dsValues.Count; k++)
								{
									AlfaReference indRef = dsValues.GetReference(k,"IndicatorType");
									IndicatorType iType = GetIndicatorType(indRef);
									double ii = double.MinValue;
									if (iType != null && iType.IsComputable && bCompute)
									{
										ii = GetIndicatorComputedValue(objRefs[i], iType, aCalculationSteps);
									}
									if (ii == double.MinValue)
									{
										ii = dsValues.GetReal(k,"Value");
									}
									if (ii != double.MinValue)
									{
										sum += ii;
									}
								}
								// Sum adds 0 for an object whose values are all undefined, unlike
								// Average and Min.
								iVals.Add(sum);
								break;
							}
							case "Min":
							{
								double minVal = Double.MaxValue;
								for (int k=0; k< dsValues.Count; k++)
								{
									AlfaReference indRef = dsValues.GetReference(k,"IndicatorType");
									IndicatorType iType = GetIndicatorType(indRef);
									double ii = double.MinValue;
									if (iType != null && iType.IsComputable && bCompute)
									{
										ii = GetIndicatorComputedValue(objRefs[i], iType, aCalculationSteps);
									}
									if (ii == double.MinValue)
									{
										ii = dsValues.GetReal(k,"Value");
									}
									if (ii != double.MinValue && ii < minVal)
									{
										minVal = ii;
									}
								}
								// MaxValue still means no defined value was seen, so it is turned
								// into MinValue, which the outer combination skips.
								if (minVal == double.MaxValue)
								{
									minVal = double.MinValue;
								}
								iVals.Add(minVal);
								break;
							}
							case "Max":
							{
								double maxVal = double.MinValue;
								for (int k=0; k< dsValues.Count; k++)
								{
									AlfaReference indRef = dsValues.GetReference(k,"IndicatorType");
									IndicatorType iType = GetIndicatorType(indRef);
									double ii = double.MinValue;
									if (iType != null && iType.IsComputable && bCompute)
									{
										ii = GetIndicatorComputedValue(objRefs[i], iType, aCalculationSteps);
									}
									if (ii == double.MinValue)
									{
										ii = dsValues.GetReal(k,"Value");
									}
									if (ii != double.MinValue && ii > maxVal)
									{
										maxVal = ii;
									}
								}
								iVals.Add(maxVal);
								break;
							}
						}
					}
					if (iVals.Count == 0)
					{
						d = double.MinValue;
						return d;
					}
					// Outer combination across objects, skipping MinValue entries. Example:
					// per-object results 6 and 10 give Average 8, Sum 16, Min 6 and Max 10. An
					// unrecognized ObjectComputation, or Average with nothing defined, leaves 0
					// before scaling.
					d = 0;
					switch (rule.ObjectComputation)
					{
						case "Average":
						{
							int cc = 0;
							for (int i=0; i<iVals.Count; i++)
							{
								if (iVals[i] != double.MinValue)
								{
									d += iVals[i];
									cc++;
								}
							}
							if (cc > 0)
							{
								d = d/(cc*1.0);
							}
							break;
						}
						case "Sum":
						{
							for (int i=0; i<iVals.Count; i++)
							{
								if (iVals[i] != double.MinValue)
								{
									d += iVals[i];
								}
							}
							break;
						}
						case "Min":
						{
							d = double.MaxValue;
							for (int i=0; i<iVals.Count; i++)
							{
								if (iVals[i] != double.MinValue)
								{
									if (iVals[i] < d)
									{
										d = iVals[i];
									}
								}
							}
							if (d == double.MaxValue)
							{
								d = double.MinValue;
							}
							break;
						}
						case "Max":
						{
							d = double.MinValue;
							for (int i=0; i<iVals.Count; i++)
							{
								if (iVals[i] != double.MinValue)
								{
									if (iVals[i] > d)
									{
										d = iVals[i];
									}
								}
							}
							break;
						}
					}
					d = rule.GetScaledValue(d);
				}
			}
			finally
			{					
				// Runs on every exit path, including the early returns and exceptions, so each
				// object and indicator type pair is attempted at most once per run.
				AddValueToCalculatorHash(aSemRef, anIndType.Reference, d);
			}
			return d;
		}
		/// <summary>
		/// The first stored value for a key wins; later calls for the same pair are ignored.
		/// </summary>
		protected void AddValueToCalculatorHash(AlfaReference aSemRef, AlfaReference anIndRef, double aVal)
		{
			string hashKey = aSemRef?.ToString() + "_" + anIndRef?.ToString();
			if (!calculatorHash.Contains(hashKey))
			{
				calculatorHash.Add(hashKey, aVal);
			}
		}
		/// <summary>
		/// Runs every parsed query, parametrized with the object, and concatenates the row
		/// references of all non-empty results. Duplicates across queries are kept.
		/// </summary>
		protected AlfaRefArray GetQueriesReferences(IndicatorTypeComputationRule aRule, AlfaReference aSemRef)
		{
			AlfaRefArray vals = new AlfaRefArray();
			for (int i=0; i<aRule.ParsedQueries.Count; i++)
			{
				string sqlStr = aRule.ParsedQueries[i];
				sqlStr = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sqlStr, aSemRef, AlfaReference.Empty);
				AlfaDataSet dsVal = Cntx.ModelSource.GetDataSet(sqlStr);
				if (dsVal != null && dsVal.Count > 0)
				{
					vals.Add(dsVal.GetRowsReferences());
				}
			}
			return vals;
		}
		#endregion
		#region Update
		/// <summary>
		/// Writes back changed rows of a grid built by CreateIndicatorDataSet, whose row references
		/// are indicator type references. The first stored indicator of each type is the update
		/// target. An empty Value deletes that indicator, and other text is turned into a number
		/// and then back into canonical semantic text.
		/// </summary>
		public virtual void UpdateEvaluation(AlfaReference aSemRef, AlfaDataSet ds, bool bSetDate)
		{
			AlfaDataSet dsOrig = GetObjectIndicatorsDataSet(aSemRef);
			DateTime dt = DateTime.Now;
			for (int i = 0; i<ds.Count; i++)
			{
				if (ds[i].Changed)
				{
					IndicatorType iType = GetIndicatorType(ds[i].Reference);
					if (iType == null) continue;
					AlfaReference indRef = AlfaReference.Empty;
					for (int j=0; j<dsOrig.Count; j++)
					{
						if (dsOrig.GetReference(j,"IndicatorType").Equals(ds[i].Reference))
						{
							indRef = dsOrig[j].Reference;
							break;
						}
					}
					string val = ds.GetString(i,"Value", false);
					val = val.Trim();
					string indName = ds.GetString(i,"Indicator");
					string comment = ds.GetString(i,"Comments");
					if (val == "")
					{
						if (!indRef.IsEmpty)
							cntx.DeleteInstance(indRef);
						continue;
					}
					double r = iType.GetNumericValue(val);					
					val = iType.GetSemanticValue(r);
					AlfaInstance inst = null;
					if (indRef.IsEmpty)
					{
						inst = cntx.CreateInstance(indClassName);
						inst.PutValue("Name",indName);
						inst.PutValue("Object",aSemRef);
						inst.PutValue("IndicatorType",iType.Reference);
						inst.PutValue("EvaluationType",iType.EvaluationType.Reference);
						if (!aspect.IsEmpty)
							inst.PutValue("Aspect", aspect);
					}
					else
					{
						inst = cntx.GetInstanceForUpdate(indRef);
						if (inst == null)
							continue;
						// An existing indicator is left alone when its number is unchanged and
						// IsIndicatorChanged reports no other change, so neither hook nor
						// UpdateTime runs.
						if (cntx.GetRealValue(inst, "Value") == r && !IsIndicatorChanged(inst, ds, i))
						{
							continue;
						}
						BeforeUpdateIndicator(inst, ds, i);
					}
					inst.PutValue("Comments",comment);
					inst.PutValue("Value",r);
					inst.PutValue("SemanticValue",val);
					// Computation types always get a new UpdateTime; other types only when
					// bSetDate is true, and the grid row is updated to match.
					if (iType.IsComputation | bSetDate)
					{
						inst.PutValue("UpdateTime",dt);
						ds.PutValue(i, "UpdateTime", dt);
					}
					// The extension hook runs for both new and existing indicators, after
					// Comments, Value and SemanticValue have been put.
					UpdateIndicator(inst, ds, i);
				}
			}
		}
		/// <summary>
		/// Stores one computed value. double.MinValue deletes every matching indicator for the
		/// type, object and aspect. Otherwise it creates an indicator, or updates the first match,
		/// setting UpdateTime to now. An existing indicator with the same number is left untouched,
		/// even if the comment differs.
		/// </summary>
		public void UpdateIndicator(IndicatorType anIndType, AlfaReference aSemRef, AlfaReference anAspect, string aSemVal, double aRealVal, string aComment)
		{
			string where = "(AND IndicatorType CONTAINS '" + anIndType.Reference?.ToString() + "' Object CONTAINS '" + aSemRef?.ToString() + "' ";
			if (anAspect.IsEmpty)
			{
				where += "Aspect IS NULL ";
			}
			else
			{
				where += "Aspect CONTAINS '" + anAspect?.ToString() + "'";
			}
			where += ")";
			if (aRealVal == double.MinValue)
			{
				AlfaDeleteSql dSql = new AlfaDeleteSql(indClassName);
				dSql.Where = where;
				Cntx.ModelSource.ExecuteCommandSql(dSql);
				return;
			}
			AlfaSql sql = new AlfaSql(indClassName, "");
			sql.Where = where;

			DateTime dt = DateTime.Now;			
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			statistic.IndicatorRead += DateTime.Now.Subtract(dt).TotalMilliseconds;
			AlfaInstance instance = null;
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				instance = Cntx.CreateInstance(indClassName);
				instance.PutValue("Name",anIndType.Name);
				instance.PutValue("Object",aSemRef);
				instance.PutValue("IndicatorType",anIndType.Reference);
				instance.PutValue("EvaluationType",anIndType.EvaluationType.Reference);
				if (!anAspect.IsEmpty)
					instance.PutValue("Aspect",anAspect);
			}
			else
			{
				instance = Cntx.GetInstanceForUpdate(ds[0].Reference);
				if (instance == null)
					return;
				if (Cntx.GetRealValue(instance, "Value") == aRealVal)
					return;
			}
			instance.PutValue("Comments",aComment);
			instance.PutValue("Value",aRealVal);
			instance.PutValue("SemanticValue",aSemVal);
			instance.PutValue("UpdateTime",DateTime.Now);
		}
		protected virtual void BeforeUpdateIndicator(AlfaInstance anInst, AlfaDataSet ds, int dsIndex)
		{
		}
		protected virtual void UpdateIndicator(AlfaInstance anInst, AlfaDataSet ds, int dsIndex)
		{
		}
		/// <summary>
		/// Default change test for UpdateEvaluation: only the comment text is compared.
		/// </summary>
		protected virtual bool IsIndicatorChanged(AlfaInstance anInst, AlfaDataSet ds, int dsIndex)
		{
			string newComment = ds.GetString(dsIndex, "Comments");
			string comment = cntx.GetStrValue(anInst, "Comments");
			return newComment != comment;
		}
		/// <summary>
		/// For each row of ds whose reference is a loaded indicator type with a defined
		/// DefaultValue, creates an indicator holding that default if the object has none of that
		/// type under the current aspect. Relations and values are written through the context
		/// rather than the instance.
		/// </summary>
		public void CreateDefaultIndicators(AlfaReference aSemRef, AlfaDataSet ds)
		{
			AlfaSql sql = new AlfaSql(indClassName,"EvaluationType,IndicatorType,Object,Value,Comments");
            sql.Where = "(AND Object Contains '" + aSemRef?.ToString() + "' ";
            if (!aspect.IsEmpty)
            {
                sql.Where = sql.Where + "Aspect Contains '" + aspect?.ToString() + "' ";
            }
            else
            {
                sql.Where = sql.Where + "Aspect IS NULL ";
            }

            sql.Where += ")";
			AlfaDataSet ds1 = cntx.GetDataSet(sql);
			for (int i=0; i<ds.Count; i++)
			{
				IndicatorType iType = GetIndicatorType(ds[i].Reference);
				if (iType == null) continue;
				double d = iType.DefaultValue;
				if (d == Double.MinValue) continue;
				
				AlfaReference indRef = AlfaReference.Empty;
				for (int j=0; j<ds1.Count; j++)
				{
					if (ds1.GetReference(j,"IndicatorType").Equals(iType.Reference))
					{
						indRef = ds1[j].Reference;
						break;
					}
				}
				if (!indRef.IsEmpty) continue;
				AlfaInstance indInst = cntx.CreateInstance(indClassName);
				indRef = indInst.Reference;
				indInst.PutValue("Name",iType.Name);
				cntx.AddRelation(indRef, "IndicatorType", iType.Reference);
				cntx.AddRelation(indRef, "EvaluationType", iType.EvaluationType.Reference);
				cntx.AddRelation(indRef,"Object",aSemRef);
				cntx.PutValue(indRef, "Comments","");
				cntx.PutValue(indRef,"Value",d);
				string val = iType.GetSemanticValue(d);
				cntx.PutValue(indRef,"SemanticValue", val);
				if (!aspect.IsEmpty)
					cntx.AddRelation(indRef, "Aspect", aspect);
			}
		}
		#endregion Update
		#region Delete
		/// <summary>
		/// Removing an evaluation type only invalidates the shared caches, so the next read
		/// reloads.
		/// </summary>
		public static void DeleteEvaluationType(IAlfaContext aCntx, AlfaReference aRef)
		{
			Reset(aCntx);
		}		
		public static void DeleteIndicatorType(IAlfaContext aCntx, AlfaReference aRef)
		{
			Reset(aCntx);
		}
		#endregion
		#region Indicator Summary
		/// <summary>
		/// Batch version of CreateObjectsIndicatorDataSet. Indicators for all objects are read in
		/// chunks, grouped per object, given placeholder rows for missing non-editable types, and
		/// passed to FillObjectIndicatorsDataSet. Objects with no stored indicator rows form no
		/// group, so they receive no placeholders. When nothing is stored at all, null is returned.
		/// </summary>
		public AlfaDataSet CreateObjectsIndicatorDataSetImproved(AlfaDataSet dsObjects, AlfaRefArray evTypeRefs, bool bReturnComputedDataSet = false)
		{
			var dataRaw = new AlfaDataSet("IndicatorType,Value,SemValue");
			var objectRefs = dsObjects.GetRowsReferences();
			AlfaDataSet ds = null;
			
			var rawDs = new AlfaDataSet("EvaluationType,IndicatorType,Object,Value");

			// Built once and reused in every chunk; an empty aspect matches only indicators
			// without one.
			string aspectClausePlain = "Aspect " + (!aspect.IsEmpty ? $"Contains {aspect.ToSqlString()}" : "IS NULL") + " ";

			var swLoop = new Stopwatch();
			swLoop.Start();

			// Chunking is required as these values can go in huge amounts and break something at SQL level, .e.g. 40k+ items in IN(...).
			foreach (IEnumerable<AlfaReference> chunk in objectRefs.Cast<AlfaReference>().Chunk(AlfaDatabase.MaxNumberInElements(cntx.ModelSource)))
			{
				// Each chunk holds at most MaxNumberInElements references, written in SQL form
				// inside the IN list.
				string valuesPlain = string.Join(',', chunk.Select(r => r.ToSqlString()));
				// IterateByObjectRef groups only adjacent rows, so rows of one object that are not
				// contiguous would produce several groups for it.
				AlfaSql sqlObjectIndicators = new AlfaSql(indClassName, "EvaluationType,IndicatorType,Object,Value", "Object")
				{
					Where = $"(AND " + ("Object" + $" IN ({valuesPlain}) ")  +
						$"{aspectClausePlain}"
						+ $")"
					,
			    };
				var dsIndicators = cntx.GetDataSet(sqlObjectIndicators);
				rawDs.AddDataSet(dsIndicators, false);
			}

			foreach ((AlfaDataSet evalDs, AlfaReference objRef) in IterateByObjectRef())
			{
				for (int i = 0; i < evTypeRefs.Count; i++)
				{
					EvaluationType evType = GetEvaluationType(evTypeRefs[i]);
					if (evType == null)
						continue;

					for (int j = 0; j < evType.IndicatorTypes.Count; j++)
					{
						IndicatorType iType = evType.IndicatorTypes[j];
						if (!iType.IsEditable && evalDs.FindRowByValue("IndicatorType", iType.Reference) == null)
						{
							AlfaDataSetRow newRow = evalDs.AddEmptyRow();
							newRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Bisque);
							newRow[evalDs.Columns.IndexOf("EvaluationType")].Set(evType.Reference);
							newRow[evalDs.Columns.IndexOf("IndicatorType")].Set(iType.Reference);
							newRow[evalDs.Columns.IndexOf("Object")].Set(objRef);
						}
					}
				}

				// Dataset to return.
				if (ds == null)
					ds = evalDs;
				else
					ds.AddDataSet(evalDs, false);
			}

			// Cleared only after the foreach, because the local iterator reads rawDs lazily while
			// it is being enumerated.
			rawDs.Clear();

			return FillObjectIndicatorsDataSet(dsObjects, ds, evTypeRefs, bReturnComputedDataSet);

			/// <summary>
			/// Takes evaluations dataset and splits it into a group of evaluations per object:
			/// 1, EvaluationType indicatorTypeRef, objRef1, value
			/// 1, EvaluationType indicatorTypeRef, objRef1, value
			/// 1, EvaluationType indicatorTypeRef, objRef2, value
			/// 1, EvaluationType indicatorTypeRef, objRef2, value
			/// -> [objRef1], [objRef2]
			/// </summary>
			IEnumerable<(AlfaDataSet, AlfaReference)> IterateByObjectRef()
			{
				// bWatchingStarted lets the first row set rfBefore without emitting an empty
				// group.
				bool bWatchingStarted = false;
				AlfaReference rfBefore = AlfaReference.Empty;

				var dsResult = new AlfaDataSet("EvaluationType,IndicatorType,Object,Value");

				// The column index is looked up once and reused for every row.
				int columnObject = rawDs.GetColIndex("Object");

				foreach (var evalRow in rawDs.Rows.Enumerate())
				{
					AlfaReference rfCurrent = evalRow.GetReference(columnObject);
					if (!bWatchingStarted)
					{
						bWatchingStarted = true;
						rfBefore = rfCurrent;
					}
					// Check if next row contains different value: stop currently created scope.
					if (rfBefore != rfCurrent)
					{
						// A group is yielded when the reference changes, and a new dataset is
						// started for the next object.
						yield return (dsResult, rfBefore);
						dsResult = new AlfaDataSet("EvaluationType,IndicatorType,Object,Value");
						rfBefore = rfCurrent;
					}
					dsResult.AddRow(evalRow, false);
				}

				// Process tail rows.
				if (dsResult.Count > 0) yield return (dsResult, rfBefore);
			}

		}


		/// <summary>
		/// Turns per-object indicator rows into one wide row per object. Column 0 holds the
		/// object's image text, then each indicator type gets a pair of columns, "Str_&lt;ref&gt;"
		/// for semantic text and "&lt;ref&gt;" for the number. Example: types A and B give columns
		/// 1 Str_A, 2 A, 3 Str_B, 4 B. Null input returns null.
		/// </summary>
		private AlfaDataSet FillObjectIndicatorsDataSet(AlfaDataSet dsObjects, AlfaDataSet dsIndicators, 
			AlfaRefArray evTypeRefs, bool bReturnComputedDataSet)
		{
			if (dsIndicators == null)
				return null;

			// With a requested list, rows of other evaluation types are dropped. Without one, the
			// list is taken from the data. Either way RemoveDuplications changes the array that is
			// used afterwards, which may be the caller's.
			if (evTypeRefs.Count > 0)
			{
				for (int i = dsIndicators.Count - 1; i >= 0; i--)
				{
					AlfaReference evTypeRefTmp = dsIndicators.GetReference(i, "EvaluationType");
					if (!evTypeRefs.Contains(evTypeRefTmp))
					{
						dsIndicators.Rows.RemoveAt(i);
					}
				}
			}
			else
			{
				evTypeRefs = dsIndicators.GetColumnRefArray("EvaluationType");
			}
			evTypeRefs.RemoveDuplications();
			var dsComp = new AlfaDataSet("IndicatorType,Value,SemValue");
			AlfaDataSet dsInds = cntx.CreateDataSet("", "");
			dsInds.AddColumn("Object", AlfaValueType.String, false);
			for (int i = 0; i < evTypeRefs.Count; i++)
			{
				EvaluationType evType = GetEvaluationType(evTypeRefs[i]);
				if (evType == null)
					continue;
				for (int j = 0; j < evType.IndicatorTypes.Count; j++)
				{
					IndicatorType iType = evType.IndicatorTypes[j];
					dsInds.AddColumn("Str_" + iType.Reference?.ToString(), AlfaValueType.String, false);
					dsInds.AddColumn(iType.Reference?.ToString(), AlfaValueType.Real, false);
				}
			}
			dsInds.Info = new AlfaDataSetInfo();
			// A root header with an Object child, then one header per evaluation type with one
			// child per indicator type. colIndex steps by two so each child points at its Str_
			// column.
			AlfaDataSetColInfo col = dsInds.Info.CreateColInfo("", -1);
			col.Height = 3;
			col = col.CreateColInfo(Tr.Translate("Object"), 0, 40, true);
			col.Height = 3;
			int colIndex = 1;
			for (int i = 0; i < evTypeRefs.Count; i++)
			{
				EvaluationType evType = GetEvaluationType(evTypeRefs[i]);
				if (evType == null) continue;
				if (evType.IndicatorTypes.Count == 0) continue;
				col = dsInds.Info.CreateColInfo(evType.Name, -1);
				for (int j = 0; j < evType.IndicatorTypes.Count; j++)
				{
					IndicatorType iType = evType.IndicatorTypes[j];
					col.CreateColInfo(iType.Name, colIndex++);
					colIndex++;
				}
			}

			for (int i = 0; i < dsObjects.Count; i++)
			{
				AlfaDataSetRow row = dsInds.AddEmptyRow(dsObjects[i].Reference);
				row.Reference = dsObjects[i].Reference;
                AlfaRefImage ri = dsObjects.GetRefImage(i, " ");
				row[dsInds.Columns.IndexOf("Object")].Set(ri.Image);
				AlfaReference objRef = dsObjects[i].Reference;
				// Objects without indicator rows keep only their image text, so their non-editable
				// types are not computed here.
				AlfaDataSetRowArray indRows = dsIndicators.FindRowsByValue("Object", new AlfaRefValue(objRef));
				if (indRows == null || indRows.Count == 0)
					continue;
				// Reset per object and advanced by two for every indicator type, matched or not,
				// so values always land in that type's column pair.
				colIndex = 1;
				for (int j = 0; j < evTypeRefs.Count; j++)
				{
					EvaluationType evType = GetEvaluationType(evTypeRefs[j]);
					if (evType == null)
						continue;
					for (int k = 0; k < evType.IndicatorTypes.Count; k++)
					{
						IndicatorType iType = evType.IndicatorTypes[k];
						for (int m = 0; m < indRows.Count; m++)
						{
							// Column 1 is IndicatorType in both source layouts (EvaluationType,
							// IndicatorType, Object, Value).
							if (indRows[m].GetReference(1).Equals(iType.Reference))
							{
								double d = double.MinValue;
								AlfaDataSetRow computedRow = null;

								// Non-editable computable types are recomputed when bCompute is
								// set, and the stored Value is used only if that yields MinValue.
								// The whole object row is coloured when any of its types is
								// non-editable.
								if (!iType.IsEditable)
								{
									if (iType.IsComputable && bCompute)
									{
										d = GetIndicatorComputedValue(objRef, iType);
										if (bReturnComputedDataSet)
										{
											computedRow = dsComp.AddEmptyRow();
											computedRow.Reference = dsObjects[i].Reference;
											computedRow.Values[dsComp.GetColIndex("IndicatorType")] = new AlfaRefValue(iType.Reference);
										}
									}
                                    row.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Bisque);
								}
								if (d == double.MinValue)
								{
									d = indRows[m].GetReal(dsIndicators.Columns.IndexOf("Value"));
								}
								if (d != double.MinValue)
								{
									AlfaStrValue aVal = iType.GetSemanticValueTr(d);
									row[colIndex].Set(aVal);
									row[colIndex + 1].Set(d);
									if (computedRow != null)
									{
										computedRow.Values[dsComp.GetColIndex("Value")] = new AlfaRealValue(d);
										computedRow.Values[dsComp.GetColIndex("SemValue")] = new AlfaStrValue(iType.GetSemanticValue(d));
									}
								}
							}
						}
						colIndex += 2;
					}
				}
			}

			// Computed values are collected per object and indicator type and returned through the
			// Tag of the result.
			if (bReturnComputedDataSet)
			{
				dsInds.Tag = dsComp;
			}

			return dsInds;
		}

        /// <summary>
        /// Creates the evaluation dataset.
        /// </summary>
        /// <param name="dsObjects">The dataset of objects.</param>
        /// <param name="evTypeRefs">The evaluation type references.</param>
        /// <returns>
        /// The collection of evaluations per object.
        /// </returns>
		public AlfaDataSet CreateObjectsIndicatorDataSet(AlfaDataSet dsObjects, AlfaRefArray evTypeRefs, bool bReturnComputedDataSet = false)
        {
			// Runs one indicator query per object, so every object, including one with no stored
			// indicators, gets placeholder rows for its non-editable types. An empty dsObjects
			// leaves dsIndicators null, and the result is null.
			AlfaRefArray objRefs = dsObjects.GetRowsReferences();
			AlfaDataSet dsIndicators = null;

            for (int i = 0; i < objRefs.Count; i++)
            {
                AlfaSql sql = new AlfaSql(indClassName, "EvaluationType,IndicatorType,Object,Value");
                sql.Where = "(AND Object Contains '" + objRefs[i]?.ToString() + "' ";
                if (!aspect.IsEmpty)
                {
                    sql.Where = sql.Where + "Aspect Contains '" + aspect?.ToString() + "' ";
                }
                else
                {
                    sql.Where = sql.Where + "Aspect IS NULL ";
                }
                sql.Where += ")";
                AlfaDataSet ds = cntx.GetDataSet(sql);
                for (int j = 0; j < evTypeRefs.Count; j++)
                {
                    EvaluationType evType = GetEvaluationType(evTypeRefs[j]);
                    if (evType == null)
                        continue;
                    for (int k = 0; k < evType.IndicatorTypes.Count; k++)
                    {
                        IndicatorType iType = evType.IndicatorTypes[k];
                        if (!iType.IsEditable && ds.FindRowByValue("IndicatorType", iType.Reference) == null)
                        {
                            AlfaDataSetRow newRow = ds.AddEmptyRow();
							newRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Bisque);
							newRow[ds.Columns.IndexOf("EvaluationType")].Set(evType.Reference);
                            newRow[ds.Columns.IndexOf("IndicatorType")].Set(iType.Reference);
                            newRow[ds.Columns.IndexOf("Object")].Set(objRefs[i]);
                        }
                    }
                }
                if (dsIndicators == null)
                    dsIndicators = ds;
                else
                    dsIndicators.AddDataSet(ds, false);
            }
            return FillObjectIndicatorsDataSet(dsObjects, dsIndicators, evTypeRefs, bReturnComputedDataSet);
		}
		/// <summary>
		/// The dataset has an empty first row followed by one row per entry of the indicator type's
		/// Range.
		/// </summary>
		public AlfaDataSet CreateIndicatorTypeRangeDataSet(IndicatorType indType)
		{
			AlfaDataSet dsRange = cntx.CreateDataSet("","");
			dsRange.AddColumn("Value",AlfaValueType.String,false);
			dsRange.AddEmptyRow();
			AlfaStrArray iRange = new AlfaStrArray();
			iRange.Set(indType.Range);
			for (int i=0; i<iRange.Count; i++)
			{
				dsRange.AddEmptyRow()[0].Set(iRange[i]);
			}
			return dsRange;
		}
		#endregion Indicator Summary
		#region Compute
		/// <summary>
		/// Deletes every indicator of the object under the current aspect, without deleting
		/// relations, inside a transaction holding the object's lock. trStarted becomes true only
		/// after the delete, so EndTransaction receives false when the lock or the delete throws.
		/// </summary>
		public void ClearAllIndicators(AlfaReference aSemRef)
		{
			AlfaDeleteSql delSql = new AlfaDeleteSql(indClassName);
			delSql.DeleteRelations = false;
			if (aspect.IsEmpty)
			{
				delSql.Where = "(AND Object Contains '" + aSemRef?.ToString() + "' Aspect IS NULL)";
			}
			else
			{
				delSql.Where = "(AND Object Contains '" + aSemRef?.ToString() + "' Aspect Contains '" + aspect?.ToString() + "')";
			}
			cntx.StartTransaction();
			bool trStarted = false;
			try
			{			
				cntx.SetTrLock(LockString+aSemRef?.ToString());
				cntx.ModelSource.ExecuteCommandSql(delSql);
				trStarted = true;
			}
			finally
			{
				cntx.EndTransaction(trStarted);
			}
		}		
		public void ComputeAutoIndicatorsForClass(string aClassName, string anEvalType, AlfaStrArray anErrorList)
		{
			// Exact, case-sensitive match on the evaluation type name when a filter is given.
			IndicatorTypeArray iTypes = GetComputableIndicatorTypes(aClassName);
			if (!string.IsNullOrEmpty(anEvalType))
			{
				for(int i = iTypes.Count-1; i>=0; i--)
				{
					if (!iTypes[i].EvaluationType.Name.Equals(anEvalType))
					{
						iTypes.RemoveAt(i);
					}
				}
			}
			if (iTypes.Count == 0) return;
			int maxGeneration = 0;
			for (int i=0; i<iTypes.Count; i++)
			{
				maxGeneration = Math.Max(maxGeneration, iTypes[i].Generation);
			}
			// When every type has Generation 0, types with any rule that aggregates other
			// indicator types are raised to Generation 1 before sorting. These IndicatorType
			// objects are the shared cached instances, so the change stays until the next reload.
			if (maxGeneration == 0)
			{
				for (int i=0; i<iTypes.Count; i++)
				{
					IndicatorType iType = iTypes[i];
					for (int j=0; j<iType.ComputationRules.Count; j++)
					{
						if (iType.ComputationRules[j].IndicatorTypes.Count > 0)
						{
							iType.Generation = 1;
							break;
						}
					}
				}
				iTypes.Sort();
			}
			string stereoStr = "";
			// Splits an optional stereotype from the class name. Single quotes are doubled for the
			// literal, so O'Neil becomes O''Neil.
			string cName = AlfaClass.ParseClassName(aClassName, ref stereoStr);
			AlfaSql sql = new AlfaSql(cName,"");
			if (stereoStr != "")
			{
				stereoStr = stereoStr.Replace("'", "''");
				sql.Where = " Stereotype = '" + stereoStr + "'";
			}
			AlfaDataSet ds = cntx.GetDataSet(sql);
			for (int i=0; i<ds.Count; i++)
			{
				try
				{
					// A connection error is rethrown and ends the whole run. Other database errors
					// are skipped silently, and any other exception is logged before moving to the
					// next object.
					ComputeAutoIndicator(ds[i].Reference, iTypes);
				}
				catch (AlfaDBException exc)
				{
					if (exc.Error == AlfaDBErrors.SqlConnectionError)
					{
						throw;
					}
				}
				catch (Exception exc)
				{
					if (cntx.LogWriter != null)
					{
						cntx.LogWriter.WriteError(exc);
					}
				}
			}
		}
		/// <summary>
		/// Computes indicators for the objects a query returns. Native text must be a SELECT or a
		/// stored procedure, and it runs with no parameters. The class of the first row's reference
		/// decides the indicator types used for every row. The generation and filter steps match
		/// ComputeAutoIndicatorsForClass.
		/// </summary>
		public void ComputeAutoIndicatorsForSql(string anSql, string anEvalType)
		{
			AlfaDataSet ds = null;
			if (AlfaSqlParser.IsAQL(anSql))
			{
				anSql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, anSql, AlfaReference.Empty, AlfaReference.Empty);
				ds = Cntx.ModelSource.GetDataSet(anSql);
			}
			else
			{
                StoredProcedureType spType;
                bool isStoredProcedure;
                (isStoredProcedure, spType) = NativeSqlParser.IsStoredProcedure(anSql);

                if (!NativeSqlParser.IsSelectStatement(anSql, Cntx.ModelSource) && !isStoredProcedure)
                {
                    throw new AlfaSolutionException(Tr.Translate("Only SELECT statements in native SQL are allowed."));
                }
                NameValueCollection parameters = new NameValueCollection();
				try
				{
					ds = new GeneralQueryExecutor(Cntx.ModelSource).GetDataSetByNativeQuery(anSql, parameters);
				}
				catch (Exception exop)
				{
                    LogHelper.WriteDebug(LogSubjects.Core, exop.Message, exop);
                }
			}
			if (AlfaDataSet.IsNullOrEmpty(ds)) 
				return;
			if (cntx.LogWriter != null)
			{
				cntx.LogWriter.WriteInfo(string.Format(Tr.Translate("Query {0} returns {1} objects."),anSql,ds.Count));
			}
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;
			string className = cntx.GetClassName(ds[0].Reference);
			IndicatorTypeArray iTypes = GetComputableIndicatorTypes(className);
			if (!string.IsNullOrEmpty(anEvalType))
			{
				for(int i = iTypes.Count-1; i>=0; i--)
				{
					if (!iTypes[i].EvaluationType.Name.Equals(anEvalType))
					{
						iTypes.RemoveAt(i);
					}
				}
			}
			if (iTypes.Count == 0) return;
			
			int maxGeneration = 0;
			for (int i=0; i<iTypes.Count; i++)
			{
				maxGeneration = Math.Max(maxGeneration, iTypes[i].Generation);
			}
			if (maxGeneration == 0)
			{
				for (int i=0; i<iTypes.Count; i++)
				{
					IndicatorType iType = iTypes[i];
					for (int j=0; j<iType.ComputationRules.Count; j++)
					{
						if (iType.ComputationRules[j].IndicatorTypes.Count > 0)
						{
							iType.Generation = 1;
							break;
						}
					}
				}
				iTypes.Sort();
			}
			for (int i=0; i<ds.Count; i++)
			{
				try
				{
					ComputeAutoIndicator(ds[i].Reference, iTypes);
				}
				catch(Exception exc)
				{
					if (cntx.LogWriter != null)
					{
						cntx.LogWriter.WriteError(exc);
					}
				}
				// Raised here after each object in addition to the notification
				// ComputeAutoIndicator raises in its finally block, so listeners see each object
				// twice.
				if (OnCompute != null)
				{
					OnCompute(ds[i].Reference?.ToString());
				}
			}
		}		
		/// <summary>
		/// Returns without work when the object's class name is empty or it has no computable
		/// indicator types.
		/// </summary>
		public virtual void ComputeAutoIndicator(AlfaReference aSemRef)
		{
			string className = cntx.ModelSource.GetClassAndStereotypeName(aSemRef);
			if (className == "")	return;
			IndicatorTypeArray iTypes = GetComputableIndicatorTypes(className);
			if (iTypes.Count == 0)	return;
			ComputeAutoIndicator(aSemRef, iTypes);
		}
		public void LockInstance(AlfaReference aSemRef)
		{
			cntx.SetTrLock(LockString+" "+aSemRef?.ToString());
		}
		/// <summary>
		/// Computes and stores each given indicator type for one object in a single locked
		/// transaction. Types are processed in list order, and earlier results stay in
		/// calculatorHash for the later aggregating types to reuse. A MinValue result deletes the
		/// stored indicator through UpdateIndicator. The transaction ends with trStarted true only
		/// if every type succeeded, and OnCompute fires even after a failure.
		/// </summary>
		public virtual void ComputeAutoIndicator(AlfaReference aSemRef, IndicatorTypeArray anIndTypes)
		{
			// Cleared before and after the run, so cached values never carry over between objects
			// or runs.
			calculatorHash.Clear();
			cntx.StartTransaction();
			bCompute = true;
			bool trStarted = false;
			try
			{
				DateTime dt = DateTime.Now;
				this.LockInstance(aSemRef);
				statistic.SetLock += DateTime.Now.Subtract(dt).TotalMilliseconds;
				dt = DateTime.Now;
				AlfaSql sql = new AlfaSql(indClassName,"IndicatorType");
                sql.Where = "(AND Object CONTAINS '" + aSemRef?.ToString() + "' ";
                if (!aspect.IsEmpty)
                {
                    sql.Where = sql.Where + "Aspect CONTAINS '" + aspect?.ToString() + "' ";
                }
                else
                {
                    sql.Where = sql.Where + "Aspect IS NULL ";
                }
                sql.Where = sql.Where + "IndicatorType CONTAINSOR '" + anIndTypes.GetReferences().ToCommaString() + "' ";
				sql.Where += ")";
				AlfaDataSet ds = cntx.GetDataSet(sql);
				statistic.IndicatorRead += DateTime.Now.Subtract(dt).TotalMilliseconds;
				Hashtable hash = new Hashtable();
				for (int i=0; i<ds.Count; i++)
				{
					AlfaReference iTypeRef = ds.GetReference(i,"IndicatorType");
					if (!hash.ContainsKey(iTypeRef))
					{
						hash.Add(iTypeRef,ds[i].Reference);
					}
				}
				for (int i=0; i<anIndTypes.Count; i++)
				{
					IndicatorType iType = anIndTypes[i];
					AlfaReference instRef = (AlfaReference)hash[iType.Reference];
					double val = GetIndicatorComputedValue(aSemRef, iType);
					string valStr = iType.GetSemanticValue(val);
					this.UpdateIndicator(iType, aSemRef, aspect, valStr, val, "");
				}
				trStarted = true;
			}
			finally
			{
				bCompute = false;
				DateTime dt = DateTime.Now;
				cntx.EndTransaction(trStarted);
				statistic.IndicatorWrite += DateTime.Now.Subtract(dt).TotalMilliseconds;
				calculatorHash.Clear();
				if (OnCompute != null)
				{
					OnCompute(aSemRef?.ToString());
				}
			}
		}
		#region Direct Compute
		/// <summary>
		/// Same entry checks as ComputeAutoIndicator, but it leads to the direct overload below.
		/// </summary>
		public virtual void ComputeAutoIndicatorDirect(AlfaReference aSemRef)
		{
			string className = cntx.ModelSource.GetClassAndStereotypeName(aSemRef);
			if (className == "")	return;
			IndicatorTypeArray iTypes = GetComputableIndicatorTypes(className);
			if (iTypes.Count == 0)	return;
			ComputeAutoIndicatorDirect(aSemRef, iTypes);
		}
		/// <summary>
		/// Same computation as ComputeAutoIndicator, but without a transaction or lock, writing
		/// through ModelSource.DeleteIndicator and UpdateIndicator. A MinValue result deletes only
		/// when an indicator of that type already exists for the object and aspect.
		/// </summary>
		public virtual void ComputeAutoIndicatorDirect(AlfaReference aSemRef, IndicatorTypeArray anIndTypes)
		{
			calculatorHash.Clear();
			bCompute = true;
			try
			{
				DateTime dt = DateTime.Now;
				dt = DateTime.Now;
				AlfaSql sql = new AlfaSql(indClassName,"IndicatorType");
                sql.Where = "(AND Object CONTAINS '" + aSemRef?.ToString() + "' ";
                if (!aspect.IsEmpty)
                {
                    sql.Where = sql.Where + "Aspect CONTAINS '" + aspect?.ToString() + "' ";
                }
                else
                {
                    sql.Where = sql.Where + "Aspect IS NULL ";
                }
                sql.Where = sql.Where + "IndicatorType CONTAINSOR '" + anIndTypes.GetReferences().ToCommaString() + "' ";
				sql.Where += ")";
				AlfaDataSet ds = cntx.GetDataSet(sql);
				statistic.IndicatorRead += DateTime.Now.Subtract(dt).TotalMilliseconds;
				Hashtable hash = new Hashtable();
				for (int i=0; i<ds.Count; i++)
				{
					AlfaReference iTypeRef = ds.GetReference(i,"IndicatorType");
					if (!hash.ContainsKey(iTypeRef))
					{
						hash.Add(iTypeRef,ds[i].Reference);
					}
				}
				for (int i=0; i<anIndTypes.Count; i++)
				{
					IndicatorType iType = anIndTypes[i];
					AlfaReference instRef = (AlfaReference)hash[iType.Reference];
					double val = GetIndicatorComputedValue(aSemRef, iType);
					if (val == double.MinValue)
					{
						if (instRef != null)
						{
							Cntx.ModelSource.DeleteIndicator(indClassName, iType.Reference, aspect, aSemRef);
						}
						continue;
					}
					string valStr = iType.GetSemanticValue(val);
					Cntx.ModelSource.UpdateIndicator(indClassName, iType.EvTypeReference, iType.Reference, aspect, aSemRef, val, valStr, "", DateTime.Now);
				}
			}
			finally
			{
				bCompute = false;
				DateTime dt = DateTime.Now;
				statistic.IndicatorWrite += DateTime.Now.Subtract(dt).TotalMilliseconds;
				calculatorHash.Clear();
				if (OnCompute != null)
				{
					OnCompute(aSemRef?.ToString());
				}
			}
		}
		#endregion
		#endregion

        #region Cleanup Indicator Types And Evaluation Types 
        /// <summary>
        /// Adds the "EDIT" category to every row not flagged Computable. It relies on the
        /// Computable column that CreateIndicatorDataSet sets only for non-editable computation
        /// types, and datasets without that column are left unchanged.
        /// </summary>
        public void MarkEditableIndicators(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }
            int indComputableInd = ds.GetColIndex("Computable");
            if (indComputableInd == -1)
            {
                return;
            }
            for (int i = 0; i < ds.Count; i++)
            {
                if (!ds[i].GetBool(indComputableInd))
                {
                    ds[i].AddCategory("EDIT");
                }
            }
        }
        #endregion

        /// <summary>
        /// One link of a computation chain: which indicator type was computed for which object, and
        /// with which rule. Loop detection and its error message read these links.
        /// </summary>
        protected class CalculationStep
		{
			IndicatorType anIndType;
			AlfaReference aRef;
			IndicatorTypeComputationRule aRule;
			public IndicatorType IndicatorType
			{
				get { return anIndType; }
				set { anIndType =  value;}
			}
			public AlfaReference Reference
			{
				get { return aRef; }
				set { aRef =  value;}
			}
			public IndicatorTypeComputationRule Rule
			{
				get { return aRule; }
				set { aRule =  value;}
			}
			public CalculationStep(IndicatorType anIndType, AlfaReference aRef, IndicatorTypeComputationRule aRule)
			{
				this.anIndType	= anIndType;
				this.aRef		= aRef;
				this.aRule		= aRule;
			}

		}		
		/// <summary>
		/// Typed list of calculation steps whose indexer casts the base to ArrayList. The default
		/// constructor starts with a capacity of 2.
		/// </summary>
		protected class CalculationSteps : QuanoLix.AlfaObjectArray
		{
			public CalculationSteps() : base(2) {}
			public CalculationSteps(int aSize) : base(aSize) {}			
			public new CalculationStep this[int index]
			{
				get { return (CalculationStep) ((ArrayList)this)[index];}
				set { ((ArrayList)this)[index] = value;}
			}
			/// <summary>
			/// Compares IndicatorType instances by reference, which works because all of them come
			/// from the shared indTypeHash.
			/// </summary>
			public CalculationStep FindByIndicatorType(IndicatorType anIndType)
			{
				for (int i=0; i<this.Count; i++)
				{
					if (this[i].IndicatorType == anIndType)
						return this[i];
				}
				return null;
			}
			/// <summary>
			/// Returns the position of the first step for the type, or -1;
			/// GetIndicatorComputedValue uses it for loop detection.
			/// </summary>
			public int GetIndexByIndicatorType(IndicatorType anIndType)
			{
				for (int i=0; i<this.Count; i++)
				{
					if (this[i].IndicatorType == anIndType)
						return i;
				}
				return -1;
			}
		}
    }
}
