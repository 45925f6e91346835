/*
 * Carries out the model source's instance updates, relation changes, reference images, direct SQL
 * commands and query data sets. Value, relation and registration calls work through the active
 * in-memory transaction; the relation and command methods open one of their own when none is open
 * and end it in a finally block, committing only on success. Reference images take their property
 * list from solution class settings, then view-manager defaults, then the class's own default
 * image property. Direct SQL methods skip the in-memory transaction and wrap the database work in
 * DB.StartTransaction/EndTransaction. GetDataSet turns AlfaSql objects or query text into an
 * AlfaSqlQuery and sends it down a direct or an indirect path.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Principal;
using QuanoLix;
using AlfaCore.ModelSource;
using ModelSourceServices = AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore.Design;
using AlfaCore.NativeSql;
using AlfaCore.NativeSql.Parser;

namespace AlfaCore
{
	public partial class AlfaModelSource : ModelSourceServices.IAlfaClassesService, ModelSourceServices.IAlfaClassInstancesService, ModelSourceServices.IAlfaTransactionsService, ModelSourceServices.IAlfaDataSetService, ModelSourceServices.IAlfaCultureService, ModelSourceServices.IAlfaConditionExecutionService		
	{
		//==================================== Update operations =======================================

		public void PutValue (AlfaReference aRef, string aName, AlfaReference aVal)
		{
			// A reference that GetInstance does not resolve is skipped silently: nothing is
			// written and no exception is raised.
			AlfaInstance anInst = GetInstance (aRef);
			if (anInst != null)
				anInst.PutValue(aName, aVal);
		}

		/// <summary>
		/// The instance overloads call straight into the instance, so anInst must not be null or a
		/// NullReferenceException follows.
		/// </summary>
		public void PutValue (AlfaInstance anInst, string aName, AlfaReference aVal)
		{
			anInst.PutValue(aName, aVal);
		}

		public void PutValue (AlfaReference aRef, string aName, AlfaRefArray aRefArray)
		{
			// As above, a reference that does not resolve leaves the call a no-op.
			AlfaInstance anInst = GetInstance (aRef);
			if (anInst != null)
				anInst.PutValue(aName, aRefArray);
		}

		public void PutValue (AlfaInstance anInst, string aName, AlfaRefArray aRefArray)
		{
			anInst.PutValue(aName, aRefArray);
		}

		public void ClearValue (AlfaReference aRef, string aName)
		{
			// Unresolved references are ignored here too; the false flag is passed unchanged to
			// AlfaInstance.ClearValue.
			AlfaInstance anInst = GetInstance (aRef);
			if (anInst != null)
				anInst.ClearValue(aName, false);
		}

		public void ClearValue (AlfaInstance anInst, string aName)
		{
			anInst.ClearValue(aName, false);
		}

        /// <summary>
        /// Wraps the reference in an AlfaInstRef, registers it in the open transaction, and returns
        /// whatever Instance that AlfaInstRef holds after registration.
        /// </summary>
        public AlfaInstance GetInstanceForUpdate(AlfaReference aRef)
        {
            AlfaInstRef iRef = new AlfaInstRef(aRef);
            GetInstanceForUpdate(iRef);
            return iRef.Instance;
        }

        /// <summary>
        /// Single-reference convenience that goes through the array path, so the transaction check
        /// and the culture switch below apply.
        /// </summary>
        public void GetInstanceForUpdate(AlfaInstRef iRef)
        {
            AlfaInstRefArray iRefs = new AlfaInstRefArray();
            iRefs.Add(iRef);
            GetInstancesForUpdate(iRefs);
        }

        /// <summary>
        /// Needs an open in-memory transaction and throws AlfaCoreException without one. While the
        /// references are registered, the data culture is set to -1. The value SetDataCulture
        /// returns is put back in the finally block, so the caller's culture comes back even when
        /// registration throws.
        /// </summary>
        public void GetInstancesForUpdate(AlfaInstRefArray iRefs)
        {
            AlfaMemTransaction activeTransaction = GetActiveTransaction();
            if (activeTransaction == null)
            {
                throw new AlfaCoreException(Tr.Translate("No transaction is open."));
            }

            int culture = SetDataCulture(-1);
            try
            {
                activeTransaction.RegisterInstancesForUpdate(iRefs);
            }
            finally
            {
                SetDataCulture(culture);
            }
        }

        /// <summary>
        /// Wraps one reference in an array for RegisterInstancesForSave.
        /// </summary>
        public void RegisterInstanceForSave(AlfaInstRef iRef)
        {
            AlfaInstRefArray iRefs = new AlfaInstRefArray();
            iRefs.Add(iRef);
            RegisterInstancesForSave(iRefs);
        }

        /// <summary>
        /// Uses the same transaction registration as GetInstancesForUpdate but leaves the data
        /// culture alone.
        /// </summary>
        public void RegisterInstancesForSave(AlfaInstRefArray iRefs)
        {
            AlfaMemTransaction activeTransaction = GetActiveTransaction();
            if (activeTransaction == null)
            {
                throw new AlfaCoreException(Tr.Translate("No open transaction."));
            }

            activeTransaction.RegisterInstancesForUpdate(iRefs);
        }

        /// <summary>
        /// Both reference-based overloads end in the four-argument overload with
        /// bSetDefaultCompanyId true.
        /// </summary>
        public bool AddRelation (AlfaReference fromRef, string aPropName, AlfaReference toRef)
		{
			AlfaInstRef fromInstRef = new AlfaInstRef(fromRef);
			AlfaInstRef toInstRef   = new AlfaInstRef(toRef);

            return AddRelation(fromInstRef, aPropName, toInstRef, true);
        }

		public bool AddRelation (AlfaInstance fromInst, string aPropName, AlfaInstance toInst)
		{
			AlfaInstRef fromInstRef = new AlfaInstRef(fromInst);
			AlfaInstRef toInstRef   = new AlfaInstRef(toInst);
			return AddRelation(fromInstRef, aPropName, toInstRef);		
		}

		public bool AddRelation (AlfaInstRef fromRef, string aPropName, AlfaInstRef toRef)
		{
            return AddRelation(fromRef, aPropName, toRef, true);
        }

        /// <summary>
        /// Ids above zero mark persistent instances and ids below zero non-persistent ones. A link
        /// from the first kind to the second is refused before any transaction is touched; an id of
        /// 0 on either side passes this check.
        /// </summary>
        public bool AddRelation(AlfaInstRef fromRef, string aPropName, AlfaInstRef toRef, bool bSetDefaultCompanyId)
        {
            if (fromRef.InstanceId > 0 && toRef.InstanceId < 0)
            {
                throw new AlfaCoreException(Tr.Translate("Cannot add the relation from a persistent instance to a non-persistent instance."));
            }

            // With no transaction open, a non-persistent in-memory transaction (false) is started
            // here and ended in the finally block, committed only when the add succeeded.
            AlfaMemTransaction activeTransaction = GetActiveTransaction();
            AlfaTransactionResult transactionResult = null;

            bool bSelfStartedTransaction = false;
            if (activeTransaction == null)
            {
                bSelfStartedTransaction = true;
                StartInMemoryTransaction(false);
                activeTransaction = GetActiveTransaction();
            }
            bool bSucceeded = false;
            try
            {
                activeTransaction.AddRelation(fromRef, aPropName, toRef);
                bSucceeded = true;
            }
            finally
            {
                if (bSelfStartedTransaction)
                {
                    transactionResult = EndInMemoryTransaction(bSucceeded, false);
                }
            }

            if (!bSucceeded)
            {
                throw new AlfaCoreException(Tr.Translate("Cannot add the relation."));
            }

            // Only a self-started transaction yields a result. Inside a caller's transaction
            // transactionResult stays null, so the method returns false even when the relation was
            // added; true means the self-started transaction reported at least one created
            // relation.
            if (transactionResult != null && transactionResult.CreatedRelationsCount > 0)
            {
                return true;
            }
            return false;
        }

        public bool RemoveRelation(AlfaReference fromRef, string aPropName, AlfaReference toRef)
        {
            AlfaInstRef fromInstRef = new AlfaInstRef(fromRef);
            AlfaInstRef toInstRef = new AlfaInstRef(toRef);

            return RemoveRelation(fromInstRef, aPropName, toInstRef);
        }

        public bool RemoveRelation(AlfaInstance fromInst, string aPropName, AlfaInstance toInst)
        {
            AlfaInstRef fromInstRef = new AlfaInstRef(fromInst);
            AlfaInstRef toInstRef = new AlfaInstRef(toInst);
            return RemoveRelation(fromInstRef, aPropName, toInstRef);
        }

        /// <summary>
        /// Mirrors AddRelation without the persistent-to-non-persistent guard; true only when a
        /// self-started transaction reports deleted relations.
        /// </summary>
        public bool RemoveRelation(AlfaInstRef fromRef, string aPropName, AlfaInstRef toRef)
        {
            AlfaMemTransaction activeTransaction = GetActiveTransaction();
            AlfaTransactionResult transactionResult = null;

            bool bSelfStartedTransaction = false;
            if (activeTransaction == null)
            {
                bSelfStartedTransaction = true;
                StartInMemoryTransaction(false);
                activeTransaction = GetActiveTransaction();
            }
            bool bSucceeded = false;
            try
            {
                activeTransaction.RemoveRelation(fromRef, aPropName, toRef);
                bSucceeded = true;
            }
            finally
            {
                if (bSelfStartedTransaction)
                {
                    transactionResult = EndInMemoryTransaction(bSucceeded, false);
                }
            }
            if (!bSucceeded)
            {
                throw new AlfaCoreException(Tr.Translate("Cannot remove the relation."));
            }

            if (transactionResult != null && transactionResult.DeletedRelationsCount > 0)
            {
                return true;
            }
            return false;
        }


        //================================= Access operations =====================================	
		public string GetInstanceImage(AlfaReference aRef, string aShowProps, string aSep)
		{
            // An empty property list returns "" before the instance is looked up, so a missing
            // instance only throws when there are properties to show.
            if (aShowProps == "")
            {
                return "";
            }
            AlfaInstance anInst = GetInstance(aRef);
			if (anInst == null)
			{
				throw new AlfaCoreException(Tr.Translate("Object has not been found: ") + aRef.ToString());
			}

			// Properties are split on commas and their values are joined with aSep. Values that
			// are null or undefined are left out, so separators never double up: "Name,Code" with
			// Code undefined gives just the translated Name.
			AlfaStrArray showPropsArr = new AlfaStrArray(aShowProps, ',');
			string image = "";
			for (int i = 0; i < showPropsArr.Count; i++)
			{
				AlfaValue val = this.GetValue(anInst, showPropsArr[i]);
				if (val != null)
				{
					if (val.Defined())
					{
						if (image != "")
							image += aSep;
						image += val.ToTranslatedString();
					}
				}
			}
			return image;
		}

		public AlfaRefImage GetRefImage (AlfaInstance anInst)
		{
			return GetRefImage(anInst, " ");
		}

		/// <summary>
		/// The settings key is the class name, plus ":" and the stereotype when one is set, e.g.
		/// "Order:Urgent" or plain "Order".
		/// </summary>
		public AlfaRefImage GetRefImage (AlfaInstance anInst, string sep)
		{
			string classAndStereotypeName = "";
			AlfaValue stereotypeValue = anInst.GetValue("Stereotype");
			if (!AlfaValue.IsNullOrEmpty(stereotypeValue))
				classAndStereotypeName = anInst.Class.Name + ":" + stereotypeValue.ToString();
			else
				classAndStereotypeName = anInst.Class.Name;

			string imageProps = GetImagePropertyNamesForClassAndStereotypeName(anInst.Class, classAndStereotypeName);
      // GetImagePropertyNamesForClassAndStereotypeName returns "" when no level supplies a list,
      // so "Name" is the last fallback here.
      if (imageProps == "")
      {
				imageProps = "Name";
      }

      AlfaStrArray arr = new AlfaStrArray(imageProps, ',');
			// Null and undefined values are dropped before joining, as in GetInstanceImage.
			var imagePart = string.Join(sep, arr.Select(str => GetValue(anInst, str))
				.Where(val => val != null && val.Defined()).Select(val => val.ToTranslatedString()));
			
			return new AlfaRefImage(anInst.Reference, imagePart);
		}


        public AlfaRefImage GetRefImage(AlfaReference aRef)
        {
            return GetRefImage(aRef, " ");
        }

        /// <summary>
        /// Works from the reference alone. An unknown class gives a bare AlfaRefImage, and an empty
        /// property list gives "???". Otherwise the properties are read through a transactional
        /// data set, and the image is taken only when exactly one row comes back.
        /// </summary>
        public AlfaRefImage GetRefImage(AlfaReference aRef, string sep)
        {
            AlfaClass cls = FindClassById(aRef.ClassId);
            if (cls == null)
            {
                return new AlfaRefImage(aRef);
            }

            string classAndStereotypeName = GetClassAndStereotypeName(aRef);
            string imageProps = GetImagePropertyNamesForClassAndStereotypeName(cls, classAndStereotypeName);
            if (string.IsNullOrEmpty(imageProps))
            {
                return new AlfaRefImage(aRef, "???");
            }

            AlfaDataSet ds = GetTransactionalDataSet(new AlfaRefArray(aRef), imageProps, "");
            if (ds != null && ds.Count == 1)
            {
                return ds.GetRefImage(0, sep);
            }

            return new AlfaRefImage(aRef);
        }

        /// <summary>
        /// Images are built in bulk into a hash and then laid out in the order of aRefs. A
        /// reference with no entry gets "???", and a duplicated reference gets the same image at
        /// each position.
        /// </summary>
        public AlfaRefImageArray GetRefImages(AlfaRefArray aRefs, string imageItemsSeparator = " ")
        {
            Hashtable refImageHash = new Hashtable();
            GetRefImagesHash(aRefs, refImageHash, null, imageItemsSeparator);

            AlfaRefImageArray ret = new AlfaRefImageArray(aRefs.Count);
            for (int i = 0; i < aRefs.Count; i++)
            {
                AlfaRefImage refImage = (AlfaRefImage)refImageHash[aRefs[i]];
                if (refImage != null)
                {
                    ret.Add(refImage);
                }
                else
                {
                    ret.Add(new AlfaRefImage(aRefs[i], "???"));
                }
            }
            return ret;
        }

        /// <summary>
        /// Takes the first non-empty list in this order: solution settings keyed by class and
        /// stereotype name, view-manager defaults keyed by the plain class name, then the class's
        /// default image property. Returns "" rather than null when none is set.
        /// </summary>
        public string GetImagePropertyNamesForClassAndStereotypeName(AlfaClass cls, string classAndStereotypeName)
        {
            string imageProps = this.Solution.GetClassSettings(classAndStereotypeName, false)?.ImageProperties;
            if (!string.IsNullOrEmpty(imageProps))
            {
                return imageProps;
            }
            imageProps = ViewManager.GetDefaultClassSettings(cls.Name)?.ImageProperties;
            if (!string.IsNullOrEmpty(imageProps))
            {
                return imageProps;
            }
            imageProps = cls.GetDefaultImageProperty();
            return imageProps ?? string.Empty;
        }

        /// <summary>
        /// Returns one row per reference that has an image, in aRefs order; references with no
        /// image get no row, so the row count can be below aRefs.Count. Each row carries the image
        /// text, the reference and the stereotype number.
        /// </summary>
        public AlfaDataSet GetRefImagesDataSet(AlfaRefArray aRefs, string imageItemsSeparator = " ")
        {
            Dictionary<AlfaReference, Tuple<int, string>> refStImageDict
                = new Dictionary<AlfaReference,Tuple<int,string>>(aRefs.Count);
            GetRefImagesHash(aRefs, null, refStImageDict, imageItemsSeparator);

            AlfaDataSet ds = this.Context.CreateDataSet();
            ds.AddColumn("Image", AlfaValueType.ByteArray, false);
            for (int i = 0; i < aRefs.Count; i++)
            {
                Tuple<int, string> stereotypeAndRefImage;
                if (refStImageDict.TryGetValue(aRefs[i], out stereotypeAndRefImage))
                {
                    AlfaDataSetRow row = ds.AddRow(stereotypeAndRefImage.Item2);
                    row.Reference = aRefs[i];
                    row.Stereotype = stereotypeAndRefImage.Item1;
                }
            }
            return ds;
        }


        /// <summary>
        /// Fills whichever of refImageHash and refStImageDict is non-null. References are handled
        /// class by class, grouped by class-and-stereotype name, and then merged by identical
        /// image-property lists, so that one query is issued per distinct list.
        /// </summary>
        protected void GetRefImagesHash(AlfaRefArray aRefs, Hashtable refImageHash,
                Dictionary<AlfaReference, Tuple<int, string>> refStImageDict, string imageItemsSeparator)
        {
            AlfaRefArray unknownRefs = new AlfaRefArray(aRefs);
            // The loop ends only as SortReferencesByClass takes references out of unknownRefs; it
            // returns the class id of the batch it moved into sameClassRefs.
            while (unknownRefs.Count > 0)
            {
                AlfaRefArray sameClassRefs = new AlfaRefArray();
                int classId = SortReferencesByClass(unknownRefs, sameClassRefs);
                AlfaClass cls = FindClassById(classId);
                if (cls == null)
                {
                    // References of a class that cannot be found are dropped without an image;
                    // callers show "???" for them or leave out their row.
                    continue;
                }

                Hashtable clsStereotypeRefs = new Hashtable();
                // Classes without stereotypes or without a table are grouped under the class name
                // alone, with no stereotype lookup.
                if (!cls.HasStereotypes || !cls.HasTable)
                {
                    clsStereotypeRefs[cls.Name] = sameClassRefs;
                }
                else 
                {
                    AlfaRefArray dbRefsNoStereotype = new AlfaRefArray();
                    for (int i = 0; i < sameClassRefs.Count; i++)
                    {
                        AlfaReference currRef = sameClassRefs[i];
                        AlfaInstance inst = null;
                        // A stereotype is taken from TmpInstanceHash first and from instances in
                        // memory next. Only references found in neither place are read from the
                        // database, in one select of the Stereotype column.
                        if (TmpInstanceHash != null)
                        {
                            inst = (AlfaInstance)TmpInstanceHash[currRef];
                        }
                        if (inst == null)
                        {
                            inst = FindInstanceInMemory(currRef);
                        }

                        if (inst != null)
                        {
                            string clsSt = cls.Name;
                            AlfaValue stVal = inst.GetValue("Stereotype");
                            if (!AlfaValue.IsNullOrEmpty(stVal))
                            {
                                clsSt = cls.Name + ":" + stVal.ToString();
                            }
                            else
                            {
                                clsSt = cls.Name;
                            }
                            AlfaRefArray memoryClsStRefs = (AlfaRefArray)clsStereotypeRefs[clsSt];
                            if (memoryClsStRefs == null)
                            {
                                memoryClsStRefs = new AlfaRefArray();
                                clsStereotypeRefs.Add(clsSt, memoryClsStRefs);
                            }
                            memoryClsStRefs.Add(currRef);
                        }
                        else
                        {
                            dbRefsNoStereotype.Add(currRef);
                        }
                    }
                    
                    if (dbRefsNoStereotype.Count > 0)
                    {
                        AlfaSelectSql sql = new AlfaSelectSql(cls.Name, dbRefsNoStereotype,
                            "Stereotype", "");
                        AlfaDataSet ds2 = GetDataSet(sql);
                        for (int i = 0; i < ds2.Count; i++)
                        {
                            AlfaReference currRef = ds2[i].Reference;
                            // Database rows get their class-and-stereotype key from the row's
                            // stereotype number, the same kind of key as the in-memory branch
                            // above.
                            string clsSt = GetClassAndStereotypeName(currRef, ds2[i].Stereotype);
                            AlfaRefArray dsClsStRefs = (AlfaRefArray)clsStereotypeRefs[clsSt];
                            if (dsClsStRefs == null)
                            {
                                dsClsStRefs = new AlfaRefArray();
                                clsStereotypeRefs.Add(clsSt, dsClsStRefs);
                            }
                            dsClsStRefs.Add(currRef);
                        }
                    }
                }

                // Keys that resolve to the same property list share one entry. If "Order" and
                // "Order:Urgent" both give "Name,Code", their references are read in one query.
                Hashtable imgPropsRefs = new Hashtable(clsStereotypeRefs.Count);
                IDictionaryEnumerator hashEnum = clsStereotypeRefs.GetEnumerator();
                while (hashEnum.MoveNext())
                {
                    string clsSt = (string)hashEnum.Key;
                    AlfaRefArray clsStRefs = (AlfaRefArray)hashEnum.Value;
                    string imgProps = GetImagePropertyNamesForClassAndStereotypeName(cls, clsSt);

                    AlfaRefArray sameImagePropsRefs = (AlfaRefArray)imgPropsRefs[imgProps];
                    if (sameImagePropsRefs == null)
                    {
                        sameImagePropsRefs = new AlfaRefArray();
                        imgPropsRefs.Add(imgProps, sameImagePropsRefs);
                    }
                    sameImagePropsRefs.Add(clsStRefs);
                }

                hashEnum = imgPropsRefs.GetEnumerator();
                while (hashEnum.MoveNext())
                {
                    string commaSeparatedPropList = (string)hashEnum.Key;
                    AlfaRefArray refArrayGroupedByImageProps = (AlfaRefArray)hashEnum.Value;

                    AlfaStrArray arr = new AlfaStrArray(commaSeparatedPropList, ',');
                    // A plain AlfaSelectSql is used only when every listed property exists on the
                    // class and none is a reference array. Otherwise the generic GetDataSet(refs,
                    // props, "") path loads the values.
                    bool bImprovedQueryMode = true;
                    for (int i = 0; i < arr.Count; i++) 
                    {
                        AlfaProperty p = cls.GetProperty(arr[i]);
                        if (p == null || (p.Type == AlfaValueType.ReferenceArray))
                        {
                            bImprovedQueryMode = false;
                            break;
                        }
                    }

                    AlfaDataSet ds = null;
                    if (!bImprovedQueryMode)
                    {
                        ds = this.GetDataSet(refArrayGroupedByImageProps, commaSeparatedPropList, "");
                    }
                    else
                    {
                        AlfaSelectSql sql = new AlfaSelectSql(cls.Name, refArrayGroupedByImageProps,
                            commaSeparatedPropList, "");
                        ds = GetDataSet(sql);
                    }

                    // Results are keyed by reference, so a reference that appears in more than one
                    // group keeps the image written last.
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaRefImage refImg = ds.GetRefImage(i, imageItemsSeparator);
                        if (refImageHash != null)
                        {
                            refImageHash[refImg.Reference] = refImg;
                        }
                        if (refStImageDict != null)
                        {
                            refStImageDict[refImg.Reference] = new Tuple<int, string>(ds[i].Stereotype, refImg.Image);
                        }
                    }
                }
            }
        }


		/// <summary>
		/// An empty reference array returns 0 before the class lookup. Property names are rewritten
		/// to database field names only where written as "Name = " with single spaces around "=".
		/// The sum of affected rows is returned.
		/// </summary>
		public int ExecuteUpdateSql (string aClassName, AlfaRefArray refs, string updateText)
		{
			if (refs.Count == 0)
				return 0;

			AlfaClass cls = FindClassByName(aClassName);
			if (cls == null)
				throw new AlfaCoreException(Tr.TranslateMM("The class has not been found."));

			AlfaPropertyArray props = cls.GlobalProperties;
			for (int i = 0; i < props.Count; i++)
			{
				AlfaProperty prop = props[i];
				updateText = updateText.Replace(props[i].Name + " = ", cls.DBFieldName(prop) + " = ");
			}

			string sqlText = "UPDATE " + cls.DBTableName;
			sqlText = sqlText + " SET " + updateText + " ";

			int recUpdated_ = 0;
			
			// One UPDATE per reference runs inside a single database transaction; any failure ends
			// it with false, which covers the statements already run.
			DB.StartTransaction();
			bool bSucceed = false;
			try
			{
				for (int i = 0; i < refs.Count; i++)
				{
					// Each statement ends up as "UPDATE <table> SET <text>  WHERE REFSTR =
					// '<reference>'", with the reference's string form quoted as it stands.
					string curSqlText = sqlText + " WHERE REFSTR = '" + refs[i] + "'";
					recUpdated_ += DB.ExecuteSql(curSqlText);
				}
				bSucceed = true;
			}
			finally
			{
				DB.EndTransaction(bSucceed);
			}

			return recUpdated_;

		}

		/// <summary>
		/// Runs the single-argument overload, inside a database transaction of its own when
		/// bTransaction is set; EndTransaction gets false when the call throws.
		/// </summary>
		public int ExecuteCommandSqlDirect(DrabeDexObject anSqlObj, bool bTransaction)
		{
			int executedCount_ = 0;

			bool bSucceed = false;
			if (bTransaction)
			{
				DB.StartTransaction();
			}

			try
			{
				executedCount_ = ExecuteCommandSqlDirect(anSqlObj);
				bSucceed = true;
			}
			finally
			{
				if (bTransaction)
				{
					DB.EndTransaction(bSucceed);
				}
			}

			return executedCount_;
		}


		/// <summary>
		/// Throws when no database is attached. Otherwise it follows the same optional-transaction
		/// pattern and returns the count from DB.ExecuteSqlWithParams.
		/// </summary>
		public int ExecuteSqlWithParams(string anSql, AlfaNameObjectCollection aParams, bool bTransaction)
		{
			if (DB == null)
			{
				throw new AlfaCoreException(Tr.Translate("Model source does not have connection to database"));
			}

			int executedCount_ = 0;

			bool bSucceed = false;
			if (bTransaction)
			{
				DB.StartTransaction();
			}
			try
			{
				executedCount_ = DB.ExecuteSqlWithParams(anSql, aParams);
				bSucceed = true;
			}
			finally
			{
				if (bTransaction)
				{
					DB.EndTransaction(bSucceed);
				}
			}

			return executedCount_;
		}

		public int ExecuteCommandSqlDirect(DrabeDexObject anSqlObj)
		{
			int executedCount_ = 0;
			// Native SQL either runs as its statement text or, when flagged as a stored procedure,
			// has the procedure name parsed out of the statement and is called through
			// DB.ExecuteStoredProcedure.
			if (anSqlObj is AlfaNativeSql)
			{
				AlfaNativeSql nativeSql = (AlfaNativeSql)anSqlObj;
				if (nativeSql.IsStoredProcedure)
				{
					(bool isStoredProcedure, StoredProcedureType storedProcedureType) = NativeSqlParser.IsStoredProcedure(nativeSql.Statement);

					if (!isStoredProcedure)
					{
						throw new AlfaCoreException(string.Format(Tr.Translate("Invalid stored procedure call: {0}"), nativeSql.Statement));
					}

					string spName;

					// For the Briritor type, a statement that does not start with
					// ALFA_STOREDPROCEDURE is taken to start with ALFA_SELECTSTOREDPROCEDURE, and
					// that prefix's length is cut off.
					if (storedProcedureType == StoredProcedureType.Briritor)
					{
						if (nativeSql.Statement.StartsWith("ALFA_STOREDPROCEDURE"))
						{
							spName = nativeSql.Statement.Substring("ALFA_STOREDPROCEDURE".Length).Trim();
						}
						else
						{
							spName = nativeSql.Statement.Substring("ALFA_SELECTSTOREDPROCEDURE".Length).Trim();
						}
					}
					else
					{
						// "execute" is tested before "exec" because "exec" is also a prefix of
						// "execute". In the other order, "EXECUTE p" would leave "UTE p" as the
						// name.
						if (nativeSql.Statement.StartsWith("execute", StringComparison.InvariantCultureIgnoreCase))
						{
							spName = nativeSql.Statement.Substring("execute".Length).Trim();
						}
						else if (nativeSql.Statement.StartsWith("exec", StringComparison.InvariantCultureIgnoreCase))
						{
							spName = nativeSql.Statement.Substring("exec".Length).Trim();
						}
						else
						{
							throw new AlfaCoreException(string.Format(Tr.Translate("Invalid stored procedure call: {0}"), nativeSql.Statement));
						}
					}

					if (storedProcedureType == StoredProcedureType.Briritor)
					{
						// Alfa expects explicit parameters for stored procedures.
						// Expects: storedProcedureName(@param1, @param2, @param3)
						int paramsIdx = spName.IndexOf('(');
						// An opening parenthesis at index 0 or 1 is refused, so names shorter than
						// two characters are rejected. Example: "ALFA_STOREDPROCEDURE MyProc(@a)"
						// leaves "MyProc(@a)", the parenthesis is at 6, and the name is "MyProc".
						if (paramsIdx <= 1)
						{
							throw new AlfaCoreException(string.Format(Tr.Translate("Invalid stored procedure call: {0}"), nativeSql.Statement));
						}
						spName = spName.Substring(0, paramsIdx).Trim();
					}
					else
					{
						// SQL Server may or may not use explicit parameters.
						// For example, both of these are valid:
						//     EXEC stored_proc_name @stored_proc_param = 'some_text_value'
						//     EXEC stored_proc_name2 5, 'Tom'
						string[] tokens = spName.Split(new char[] { ' ', '(' });
						if (tokens.Length >= 1)
						{
							 spName = tokens[0];
						}
					}

					NativeSqlParamArray parameters = nativeSql.GetParametersAsCollection();
					DB.ExecuteStoredProcedure(spName, parameters);
					// A stored procedure call always counts as 1, whatever rows it touched.
					executedCount_ = 1;
				}
				else
				{
					executedCount_ = DB.ExecuteSql(nativeSql.Statement);
				}
				return executedCount_;
			}
			else if (anSqlObj is AlfaSql)
			{
				// AlfaSql commands are parsed and prepared against their class, and parameters are
				// set only when some are given. Update and delete commands then become UPDATE or
				// DELETE statements on the table of the query's search root.
				AlfaSql sql = (AlfaSql)anSqlObj;
				string queryText = sql.GetQuery();
				AlfaSqlQuery query = AlfaSqlParser.GetParser(queryText, this).CreateQuery(queryText);
				AlfaClass cls = FindClassByName(sql.Class);
				query.PrepareQuery(cls);
				if (sql.Parameters.Count > 0)
				{
					query.ShouldSplitInOperatorExpression = sql.ShouldSplitInOperatorExpression;
					query.SetParameters(sql.Parameters, true);
				}

				string queryResultString = "";
				if (anSqlObj is AlfaUpdateSql)
				{
					queryResultString = "UPDATE " + query.GetTableName(query.SearchRoot.Class) + " ";
					queryResultString = queryResultString + ((AlfaUpdateSql)anSqlObj).GetUpdateText(query.SearchRoot.Class) + " ";
					if (anSqlObj is AlfaObjectUpdateSql)
					{
						AlfaReference objRef = ((AlfaObjectUpdateSql)sql).ObjectRef;
						// An object update targets its one row by REFSTR; other updates reuse the
						// parsed query's WHERE text.
						queryResultString += "WHERE REFSTR = '" + objRef + "'";
					}
					else
						queryResultString += query.GetWhereText();

					executedCount_ = DB.ExecuteSql(queryResultString);

					// && binds tighter than ||, so in-memory instances are refreshed when a
					// developer expand manager is present or when running in Designer mode.
					if (expandManager != null && expandManager.IsDeveloper || AlfaRunTimeEnv.AlfaMode == AlfaMode.Designer)
					{
						UpdateInstancesInMemoryBySql((AlfaUpdateSql)anSqlObj);
					}

					return executedCount_;
				}
				else if (anSqlObj is AlfaDeleteSql)
				{
					queryResultString = "DELETE FROM " + query.GetTableName(query.SearchRoot.Class) + " ";
					queryResultString += query.GetWhereText();
					executedCount_ = DB.ExecuteSql(queryResultString);
					return executedCount_;
				}

				executedCount_ = DB.ExecuteSql(queryResultString);

				return executedCount_;
			}
			// Objects that are neither AlfaNativeSql nor AlfaSql run nothing and return 0.
			return 0;
		}

		/// <summary>
		/// Unlike the Direct methods, this only queues the object in the in-memory transaction.
		/// With none open, it starts a persistent one (true), unlike the relation methods, and ends
		/// it in the finally block, committing on success.
		/// </summary>
		public void ExecuteCommandSql(DrabeDexObject anSqlObj)
		{
			AlfaMemTransaction activeTransaction = GetActiveTransaction();
			bool bSelfStartedTransaction = false;
			if (activeTransaction == null)
			{
				bSelfStartedTransaction = true;
				StartInMemoryTransaction(true);
				activeTransaction = GetActiveTransaction();
			}

			bool bSucceeded = false;
			try
			{
				activeTransaction.AddSqlObject(anSqlObj);
				bSucceeded = true;
			}
			finally
			{
				if (bSelfStartedTransaction)
				{
					EndInMemoryTransaction(bSucceeded, false);
				}
			}

		}

		/// <summary>
		/// A direct UPDATE bypasses the cached instances. Inside a transaction, the class's cached
		/// instances that the transaction does not hold are removed and those it holds stay in
		/// place; outside a transaction the whole class is flushed from memory.
		/// </summary>
		private void UpdateInstancesInMemoryBySql(AlfaUpdateSql anSqlObj)
		{
			AlfaClass cls = FindClassByName(anSqlObj.Class);
			if (cls != null)
			{
				if (InTransaction())
				{
					AlfaInstArray instances = new AlfaInstArray();
					instanceTree.GetClassInstances(cls, instances);
					for (int i = 0; i < instances.Count; i++)
					{
						if (!GetActiveTransaction().IsTransactionInstance(instances[i].Reference))
						{
							RemoveInstanceFromMemory(instances[i]);
						}
					}
				}
				else
				{
					FlushClassInstances(cls);
				}
			}
		}
        
		private void DeleteInstancesFromMemoryBySql(AlfaDeleteSql anSqlObj)
		{
			AlfaClass cls = FindClassByName(anSqlObj.Class);
			if (cls != null)
			{
				if (InTransaction())
				{
					AlfaInstArray instances = new AlfaInstArray();
					instanceTree.GetClassInstances(cls, instances);
					for (int i = 0; i < instances.Count; i++)
					{
						if (!GetActiveTransaction().IsTransactionInstance(instances[i].Reference))
						{
							RemoveInstanceFromMemory(instances[i]);
						}
					}
				}
				else
				{
					FlushClassInstances(cls);
				}
			}
		}

		/// <summary>
		/// Inside a transaction, the reference is only recorded in MandateUpdates on the
		/// transaction; otherwise the mandate update runs at once through
		/// UpdateInstanceMandateInternal.
		/// </summary>
		public void UpdateInstanceMandate(AlfaReference aRef)
		{
			AlfaMemTransaction activeTransaction = GetActiveTransaction();
			if (activeTransaction != null)
			{
				activeTransaction.MandateUpdates.Adjoin(aRef);
			}
			else
			{
				UpdateInstanceMandateInternal(aRef);
			}
		}



        public AlfaDataSet GetRelationsDataSet(AlfaRefArray refs, string props)
        {
            // A new relation manager is created from the database on every call.
            AlfaRelationManager relMgr = DB.CreateRelationManager();
            return relMgr.GetRelationsDataSet(refs, props);
        }


		/// <summary>
		/// Copies the AlfaSql's limits, mandates, instructions, audit time and matching options
		/// onto the parsed query before running it. Parameters are set only when present, and a
		/// select's WhereRefs restrict the rows.
		/// </summary>
		public AlfaDataSet GetDataSet(AlfaSql anSqlObj)
		{
			AlfaSqlQuery query = AlfaSqlParser.GetParser(anSqlObj.GetQuery(), this).CreateQuery(anSqlObj.GetQuery());
			
			query.MaxRecCount = anSqlObj.MaxRecCount;
			query.Mandates = anSqlObj.Mandates;
			query.AutoDSInfo = anSqlObj.AutoDSInfo;
			query.EscapeChar = anSqlObj.EscapeChar;
			query.Instructions = anSqlObj.Instructions;
			query.ExecuteInstructions = anSqlObj.ExecuteInstructions;
			query.AuditTime = anSqlObj.AuditTime;
			query.ShouldSplitInOperatorExpression = anSqlObj.ShouldSplitInOperatorExpression;

			if (anSqlObj.Parameters.Count != 0)
				query.SearchRoot.SetParameters(anSqlObj.Parameters, false, query.ShouldSplitInOperatorExpression);
			query.SearchRoot.SetMatchCase(anSqlObj.MatchCase);
			// An AlfaSql that names no sort order (None) keeps the one parsed from its SORT.
			if (anSqlObj.SortOrder != SqlSortOrder.None)
				query.SortOrder = anSqlObj.SortOrder;
			if (anSqlObj is AlfaSelectSql)
			{
				query.WhereRefs.Set(((AlfaSelectSql)anSqlObj).WhereRefs);
			}

			AlfaDataSet ds = GetDataSet(query);

			// Duplicates are removed after loading, so with MaxRecCount set the result can have
			// fewer rows than the limit.
			if (anSqlObj.UniqueRows)
			{
				ds = ds.RemoveDuplications();
			}

			return ds;
		}
		
        public AlfaDataSet GetDataSet(string alfaQuery)
		{
			AlfaSqlQuery query = AlfaSqlParser.GetParser(alfaQuery, this).CreateQuery(alfaQuery);
			return GetDataSet(query);
		}

		/// <summary>
		/// Scalar queries take the direct path and all others the indirect one. Calculated
		/// properties are loaded into any non-null result, and post actions run only when
		/// ExecuteInstructions is set.
		/// </summary>
		public AlfaDataSet GetDataSet(AlfaSqlQuery aQuery)
		{
			AlfaDataSet ds = null;
			if (aQuery.IsSqlScalar())
			{
				ds = GetDataSetDirect(aQuery);
			}
			else
				ds = GetDataSetIndirect(aQuery);

			if (ds != null)
			{
				aQuery.LoadCalculatedProperties(ds);
			}

			if (ds != null && aQuery.ExecuteInstructions)
			{
				aQuery.PostAction(ds);
			}

			return ds;
		}
        
        /// <summary>
        /// Non-standard queries go to the extended handler. Standard ones first run a
        /// reference-only SQL, with MaxRecCount -1 meaning no limit, and then load the shown
        /// properties for the references collected.
        /// </summary>
        private AlfaDataSet GetDataSetIndirect(AlfaSqlQuery aQuery)
		{
			if (!aQuery.IsStandardQuery)
			{
				return GetDataSetIndirectForExtendedQuery(aQuery);
			}

			string sqlText = aQuery.GetSqlTextReferenceOnly();
			AlfaRefArray refArr = new AlfaRefArray();

			AlfaDbReader rd = null;
			try
			{
				rd = DB.CreateReader();
				if (aQuery.MaxRecCount == -1)
					rd.Execute(sqlText);
				else
					rd.ExecuteWithLimit(sqlText, aQuery.MaxRecCount);

				bool bNoDbError = true;
				while (rd.NextRecord())
				{
					string refStr = rd.GetStringField(0, out bNoDbError);
					refArr.Add(new AlfaReference(refStr));
				}
			}
			finally
			{
				// The reader is disposed even when executing or reading throws.
				rd?.Dispose();
			}

			AlfaStrArray props = new AlfaStrArray();
			for (int i = 0; i < aQuery.ShowProperties.Count; i++)
			{
				AlfaQueryProperty prop = aQuery.ShowProperties[i];
				if (prop.IsProperty)
					props.Add(prop.Name);
			}

			// Only real properties are loaded here. For show items [Name, X, Code] where X is not
			// a property, the load gives columns Name and Code, and the loop below inserts a
			// string column X at index 1 so that column positions match ShowProperties.
			AlfaDataSet ds = GetDataSet(refArr, props.ToCommaString()); // QueryExtendedProperties are not added here.

			for (int i = 0; i < aQuery.ShowProperties.Count; i++)
			{
				AlfaQueryProperty prop = aQuery.ShowProperties[i];
				if (!prop.IsProperty)
				{
					ds.InsertColumn(i, prop.Name, AlfaValueType.String, false);
				}
			}

			if ((aQuery.AutoDSInfo) && ds.Columns.Count > 0)
			{
				ds.Info = new AlfaDataSetInfo();
				// Integer division with a floor of 10: 4 columns get 25 each, 15 columns would get
				// 6 and so get 10.
				int maxColSpace = Math.Max(100 / ds.Columns.Count, 10);
				for (int i = 0; i < aQuery.ShowProperties.Count; i++)
				{
					AlfaQueryProperty prop = aQuery.ShowProperties[i];
					string showName = prop.GetDefaultShowName(this, false);
					// When a show name is already taken, the name is asked for again with true, so
					// that two columns are less likely to share a show name.
					if (ds.Info.FindColumnByShowName(showName) != null)
					{
						showName = prop.GetDefaultShowName(this, true);
					}

					ds.Info.CreateColInfo(showName, i, maxColSpace);
				}
			}

			// The data set's sort columns are replaced by the query's sort properties, and the
			// first of them becomes the current sort column with the query's sort order.
			ds.SortColumns.Clear();
			for (int i = 0; i < aQuery.SortProperties.Count; i++)
			{
				AlfaQueryProperty prop = aQuery.SortProperties[i];
				ds.SortColumns.Add(prop.Name);
			}
			if (ds.SortColumns.Count > 0)
			{
				ds.CurrentSortColumn = ds.SortColumns[0];
				ds.SortOrder = aQuery.SortOrder;
			}

			return ds;
		}
	}
}
