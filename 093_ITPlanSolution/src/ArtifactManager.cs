/*
 * Keeps a process-wide list of artifact definitions read from an XML view definition, checks
 * release status, builds status selection lists, and copies an artifact's fields, attachments and
 * roles onto another instance. GetArtifactDef fills the static array once, under a lock, by
 * calling the public ReadXml. ReadXml streams the stored XML text and passes the ArtifactManager
 * element to the private overload, which lets each ArtifactDef child read its own attributes. The
 * instance CopyArtifactProperties overloads copy plain fields first and then call CopyAttachments
 * and CopyRoles. Both of those delete the target's existing rows before recreating them from the
 * source.
 */
using Core = AlfaCore;
using Common = QuanoLix;
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Xml;
using System.IO;
using Pres = PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Registered under the handler name given in the attribute; each instance wraps the
	/// IAlfaContext handed to the base constructor, which the instance methods reach through Cntx.
	/// </summary>
	[AlfaCore.AlfaClass("SolutionManagerHandler")]
	public class ArtifactManager : SolutionManager
		{

        /// <summary>
        /// Shared by every instance and every context in the process; stays null until the first
        /// GetArtifactDef call and is not reset by any code in this class, so the definitions are
        /// read only once per process.
        /// </summary>
        private static ArtifactDefArray artifacts = null;
        /// <summary>
        /// Guards both the null check and the load, so concurrent first callers cannot each create
        /// and fill a separate array or read a half-filled one.
        /// </summary>
        private static readonly object lockObj = new object();

        // constructor
        public ArtifactManager(AlfaCore.IAlfaContext aCntx)
            : base(aCntx)
        {
        }                       

        /// <summary>
        /// Returns the first definition whose ClassName equals aClassName, or null when none
        /// matches or no XML definition exists; only the first call pays for loading, and two
        /// threads calling at once share one load.
        /// </summary>
        public static ArtifactDef GetArtifactDef(Core.IAlfaContext aCntx, string aClassName)
        {
            lock (lockObj)
            {
                if (artifacts == null)
                {
                    // The array is assigned before ReadXml runs because the private reader adds
                    // definitions straight into this static field; if the XML is missing the array
                    // stays empty and later calls do not retry the load.
                    artifacts = new ArtifactDefArray();
                    ReadXml(aCntx);
                }
                return artifacts.FindByClass(aClassName);
            }
        }
                    

        /// <summary>
        /// Looks up the XML text stored under the name ArtifactManager, copies it into an in-memory
        /// stream and scans it until the first closing tag at this level; nothing is read when the
        /// definition is missing or holds only whitespace.
        /// </summary>
        public static void ReadXml(Core.IAlfaContext aCntx)
        {
            Common.AlfaXmlObject xmlObject = aCntx.ModelSource.ViewManager.GetXmlObjectDef("ArtifactManager");
            if (xmlObject == null || xmlObject.XmlDef.Trim() == "")
            {
                return;
            }

            MemoryStream stream = null;
            XmlTextReader reader = null;
            try
            {
                stream = new MemoryStream();
                // The writer is flushed and the stream rewound to position 0 so the reader starts
                // at the first character; without the rewind the reader would start at the end of
                // the stream and read nothing.
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(xmlObject.XmlDef.Trim());
                writer.Flush();
                stream.Position = 0;
                reader = new XmlTextReader(stream);

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "ArtifactManager")
                            {
                                ReadXml(reader);
                            }
                            break;
                        // The private overload has already consumed the ArtifactManager end tag,
                        // so a closing tag seen here belongs to an enclosing element and ends the
                        // scan.
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // Closing in finally releases the stream whether parsing succeeds or an
                // XmlException escapes; the exception itself still reaches the GetArtifactDef
                // caller.
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }                

        /// <summary>
        /// Called with the reader on an ArtifactManager start tag; adds each ArtifactDef child to
        /// the static array and returns on the first end tag read here, which is the element's own
        /// end when each child consumes its own.
        /// </summary>
        private static void ReadXml(XmlTextReader reader)
        {
            int count = reader.AttributeCount;
            for (int ii = 0; ii < count; ii++)
            {
                reader.MoveToAttribute(ii);
            }

            // MoveToElement brings the reader back from an attribute to the element node, which
            // IsEmptyElement needs; a self-closing element has no end tag, so reading on would
            // consume sibling content.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "ArtifactDef")
                        {
                            ArtifactDef def = new ArtifactDef();
                            // ArtifactDef.ReadXml leaves the reader at its own end tag, so this
                            // loop resumes after that definition; duplicate class names are all
                            // kept, but FindByClass only ever returns the first.
                            def.ReadXml(reader);
                            artifacts.Add(def);
                        }
                        break;
                    case XmlNodeType.EndElement:                    
                        return;
                }
            }
        }


		/// <summary>
		/// Throws instead of returning a flag, so the caller's delete is aborted; the message goes
		/// through SolTr.Translate before it reaches the user.
		/// </summary>
		public void CanDeleteInstance(Common.AlfaReference aRef)
		{
			if(!Cntx.ReleaseStatusManager.HasDeleteRights(aRef))
			{
				throw new Common.AlfaSolutionException(SolTr.Translate("The object cannot be deleted due to its status."));
			}
		}

		/// <summary>
		/// Builds a selectable data set of every status defined for className, passes it through
		/// TranslateMMDataSet for display, and optionally preselects the row holding baseRef's
		/// current Status.
		/// </summary>
		public static Core.AlfaDataSet CreateStatusDataSet(Core.IAlfaContext aCntx, Common.AlfaReference baseRef,
			string className, bool bEmptyLine, bool bSetSelection)
		{
            Common.AlfaStrArray strDataArray = aCntx.ReleaseStatusManager.GetObjectAllStatuses(className);
            Core.AlfaDataSet ds = aCntx.CreateStringDataSet(strDataArray, false, bEmptyLine, false);
			Pres.CommonUtil.TranslateMMDataSet(ds);
			if(bSetSelection)
			{
				string status = aCntx.GetStrValue(baseRef, "Status", false);
				// ss indexes the status list, not the data set; with bEmptyLine the data set has
				// an extra leading row, so a status at list index 2 is selected as row 3. A status
				// missing from the list leaves no selection.
				int ss = strDataArray.IndexOf(status);
				if(ss >= 0)
				{
					if(bEmptyLine)
					{
						ss++;
					}
					ds.Select(ss);
				}
			}			
			return ds;
		}

		/// <summary>
		/// Only classes with a Status property are touched; the default is looked up by
		/// class-and-stereotype name, and an empty default leaves the current value unchanged.
		/// </summary>
		public static void SetDefaultReleaseStatus(Core.IAlfaContext aCntx, Core.AlfaInstance anInst)
		{
			if(anInst.Class.HasProperty("Status"))
			{
                string defStatus = aCntx.ModelSource.ReleaseStatusManager.GetObjectDefaultStatus(anInst.ClassAndStereotypeName);
				if(defStatus != "")
				{
					anInst.PutValue("Status", defStatus);
				}
			}
		}

		public static void SetDefaultReleaseStatusOnCreateAsCopy(Core.IAlfaContext aCntx, Core.AlfaInstance anInst)
		{
			// Copies keep the status taken from their source unless the solution options ask for
			// the default status on create-as-copy.
			if(!Core.SolutionOptionsManager.GetOptions(aCntx).SetDefaultStatusOnCreateAsCopy)
				return;
			SetDefaultReleaseStatus(aCntx, anInst);
		}
		
		/// <summary>
		/// Does nothing when the model source has no rights manager; otherwise the default role is
		/// created first, then the default responsibility.
		/// </summary>
		public static void CreateDefaultResponisibility(Core.IAlfaContext aCntx, Core.AlfaInstance anInst)
		{
			if(aCntx.ModelSource.RightsManager != null)
			{
                RoleManager.CreateObjectDefaultRole(aCntx, anInst);
                SolutionRightsManager.CreateDefaultResponsibility(aCntx, anInst); 
			}
		}

        /// <summary>
        /// The change is allowed only when fromStatus is among the statuses the class definition
        /// lists as leading to toStatus; classes without a definition accept any change. E.g. if
        /// toStatus Released lists only Draft, moving from Closed throws.
        /// </summary>
        public void CheckStatusChange(string fromStatus, string toStatus, string className)
        {
			Core.AlfaReleaseStatusDef def = Cntx.ReleaseStatusManager.GetReleaseStatusDef(className);
			if(def == null)
				return;

            if (def.GetFromStatuses(toStatus).IndexOf(fromStatus) == -1)
            {
                throw new Common.AlfaSolutionException(String.Format(SolTr.Translate("The status cannot be changed from {0} to {1}."),
                    fromStatus, toStatus));
            }
        }

        /// <summary>
        /// Copies the Documents field, then replaces the target's ALFA_URI rows with new rows
        /// carrying each source row's NAME, LINK, CATEGORY and TYPE.
        /// </summary>
        public void CopyAttachments(Core.AlfaInstance fromInst, Core.AlfaInstance toInst)
        {
            Cntx.ModelSource.CopyInstance(fromInst, toInst, "Documents");

            // delete existing attachments of toInst
            Core.AlfaDeleteSql deleteSql = new Core.AlfaDeleteSql("ALFA_URI");
            // Deleting first keeps repeated copies from piling up duplicate attachments on the
            // target.
            deleteSql.Where = "OBJECT = '" + toInst.Reference + "'";
            Cntx.ModelSource.ExecuteCommandSql(deleteSql);

            Core.AlfaSql sql = new Core.AlfaSql("ALFA_URI", "");
            sql.Where = "OBJECT = '" + fromInst.Reference + "'";
            Core.AlfaRefArray refArray = Cntx.GetDataSet(sql).GetRowsReferences();                
            if(refArray.Count >  0)
            {
                Core.AlfaInstRefArray instArray = new Core.AlfaInstRefArray(refArray);
                Cntx.ModelSource.GetInstances(instArray);
                // Rows whose instance could not be loaded are dropped before the loop.
                instArray.RemoveNullInstances();
                for(int ii = 0; ii < instArray.Count; ii++)
                {
                    if(instArray[ii].Instance != null)
                    {
                        Core.AlfaInstance instance = Cntx.CreateInstance("ALFA_URI");
                        Cntx.ModelSource.CopyInstance(instArray[ii].Instance, instance, "NAME,LINK,CATEGORY,TYPE");
                        // OBJECT is not in the copied field list; setting it here makes the new
                        // row belong to toInst instead of the source.
                        instance.PutValue("OBJECT", toInst.Reference);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the target's roles with copies of the source's roles, creating at most one role
        /// for each RoleType and Responsible pair, and counting pairs already created for the
        /// target in the active transaction.
        /// </summary>
        public void CopyRoles(Core.AlfaInstance fromInst, Core.AlfaInstance toInst)
        {
            // delete existing roles of toInst
            Core.AlfaDeleteSql deleteSql = new Core.AlfaDeleteSql("Role");
            // CONTAINS rather than equality matches roles whose Object value includes the target
            // reference, and those roles are deleted as well.
            deleteSql.Where = "Object CONTAINS '" + toInst.Reference  + "'";
            Cntx.ModelSource.ExecuteCommandSql(deleteSql);
            
            Core.AlfaSql sql = new Core.AlfaSql("Role", "");
            sql.Where = "Object CONTAINS '" + fromInst.Reference + "'";
            Core.AlfaDataSet dataSet = Cntx.GetDataSet(sql);

            // store objects already added to be copied
            Hashtable copiedRoles = new Hashtable();
            
            // first store roles already created in the model source transaction
            Core.AlfaMemTransaction memTransaction = Cntx.ModelSource.GetActiveTransaction();
            // Roles created earlier in the open transaction are collected from its created
            // instances in memory rather than from the query results.
            if(memTransaction != null)
            {
                Core.AlfaClass roleClass = Cntx.FindClassByName("Role");
                for(int ii = 0; ii < memTransaction.CreatedInstances.Count; ii++)
                {
                    Core.AlfaInstance instT = memTransaction.CreatedInstances[ii];
                    // Prefixing an empty string turns a null Object value into "" so Contains is
                    // never called on null.
                    if(instT.Class == roleClass &&
                        ("" + Cntx.GetStrValue(instT, "Object")).Contains(toInst.Reference.ToString()))
                    {
                        Common.AlfaReference roleType = Cntx.GetRefValue(instT, "RoleType");
                        Common.AlfaReference respRef = Cntx.GetRefValue(instT, "Responsible");
                        // E.g. role type R1 with responsible U7 gives the key "R1_U7".
                        String key = roleType.ToString() + "_" + respRef.ToString();
                        // Role pairs already created for the target in the open transaction are
                        // treated as present, so they are not created a second time.
                        copiedRoles[key] = 1;
                    }
                }
            }

            for(int ii = 0; ii < dataSet.Count; ii++)
            {
                Core.AlfaInstance instance = Cntx.GetInstance(dataSet[ii].Reference);
                if(instance != null)
                {
                    Common.AlfaReference roleType = Cntx.GetRefValue(instance, "RoleType");
                    Common.AlfaReference respRef = Cntx.GetRefValue(instance, "Responsible");
                    String key = roleType.ToString() + "_" + respRef.ToString();
                    // Each pair is recorded before the next source row is read, so duplicate pairs
                    // within the source itself are created only once.
                    if(!copiedRoles.ContainsKey(key))
                    {
                        copiedRoles[key] = 1;
                        Core.AlfaInstance instance2 = Cntx.CreateInstance("Role");
                        instance2.PutValue("Object", toInst.Reference);
                        RoleManager.CopyObjectRole(Cntx, instance, instance2);
                    }
                }
            }
        }
		/// <summary>
		/// Reference-based static entry point; always copies responsibilities and delegates to the
		/// manager SolutionFactory creates for the context.
		/// </summary>
		public static void CopyArtifactProperties(Core.IAlfaContext aCntx, Common.AlfaReference fromRef, 
            Common.AlfaReference toRef)
        {
            bool copyResponsibilities = true;
			SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromRef, toRef,
                copyResponsibilities);
        }

		public static void CopyArtifactProperties(Core.IAlfaContext aCntx, Core.AlfaInstance fromInst, 
			Core.AlfaInstance toInst, bool bCopyResponsibilities = true)
        {
			SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromInst, toInst, bCopyResponsibilities);
        }

        /// <summary>
        /// Order: plain fields, stereotype, responsibilities, public report properties, then
        /// attachments and roles; the last two delete the target's existing rows first, so earlier
        /// target data of those kinds is replaced.
        /// </summary>
        public void CopyArtifactProperties(Core.AlfaInstance fromInst, Core.AlfaInstance toInst, 
			bool bCopyResponsibilities)
        {
			Core.AlfaModelSource ms = Cntx.ModelSource;
            ms.CopyInstance(fromInst, toInst, "Name,Description,Status,Icon");
            String stereo = Cntx.GetStrValue(fromInst, "Stereotype");
            if (!String.IsNullOrEmpty(stereo))
            {
                // Only a non-empty source stereotype is applied, so copying from an instance
                // without one leaves the target's stereotype as it was.
                toInst.SetStereotypeAndID(stereo);
            }
            // copy reponsibilities
            if (bCopyResponsibilities &&
                fromInst.Class.GlobalProperties.Find("ResponsibleUser") != null)
            {
				// The three responsibility fields are copied together, although only
				// ResponsibleUser is checked on the source class.
				ms.CopyInstance(fromInst, toInst, "ResponsibleUser,ResponsibleOrganization,ResponsibleUserGroups");
            } 
            // copy the public properties needed for the reports
            ms.CopyInstancePublicProperties(fromInst, toInst);

            // copy attachments
            CopyAttachments(fromInst, toInst);

            // copy roles 
            CopyRoles(fromInst, toInst);
        }

        public void CopyArtifactProperties(Common.AlfaReference fromRef, Common.AlfaReference toRef, 
			bool bCopyResponsibilities)
        {
			Core.AlfaModelSource ms = Cntx.ModelSource;
            // When either reference cannot be loaded, nothing is copied and no error is raised.
            Core.AlfaInstance fromInst = ms.GetInstance(fromRef);
            Core.AlfaInstance toInst = ms.GetInstance(toRef);
            if (fromInst != null && toInst != null)
            {
                CopyArtifactProperties(fromInst, toInst, bCopyResponsibilities);
            }
        } 

        /// <summary>
        /// Returns AlfaReference.Empty instead of null for an unknown class or a class without
        /// ResponsibleUser; otherwise reads the stored value through the reference.
        /// </summary>
        public Common.AlfaReference GetResponsibleUser(Common.AlfaReference anObjRef)
        {
			Core.AlfaClass classX = Cntx.ModelSource.FindClassById(anObjRef.ClassId);
			if(classX == null)
			{
				return Common.AlfaReference.Empty;
			}

			// check if instance has 'ResponsibleUser' property
			if(classX.GlobalProperties.Find("ResponsibleUser") == null)
			{
				return Common.AlfaReference.Empty;
			}

            // get the ResponsibleUser property of this instance            
            return Cntx.GetRefValue(anObjRef, "ResponsibleUser");
       }



		/// <summary>
		/// Lists the ALFA_URI rows owned by anObjRef; an empty aShowProps selects every global
		/// property of that class, and a missing class yields null rather than an empty set.
		/// </summary>
		public static Core.AlfaDataSet GetUrlDataSet(Core.IAlfaContext aCntx, Common.AlfaReference anObjRef, string aShowProps)
		{
            Core.AlfaClass urlClass = aCntx.FindClassByName("ALFA_URI");
            if (urlClass == null)
            {
                return null;
            }

            if (aShowProps == "")
            {
                aShowProps = urlClass.GetGlobalPropertiesNames().ToCommaString();
            }

            Core.AlfaSql sql = new Core.AlfaSql(urlClass.Name, aShowProps);
            sql.Where = "OBJECT = '" + anObjRef + "'";
            Core.AlfaDataSet dataSet = aCntx.GetDataSet(sql);
            return dataSet;
        }

		/// <summary>
		/// Walks the classes from GetAllParents in list order and runs only the first
		/// OnUpdateFromExternalRefData method found on a class with a code executor, passing the
		/// instance as the only argument.
		/// </summary>
		public static void ExecuteOnUpdateFromExternalRefDataMethod(Core.IAlfaContext aCntx, Core.AlfaInstance anInst)
		{
			if(anInst == null)
				return;
			Core.AlfaClassArray classes = new Core.AlfaClassArray();
			anInst.Class.GetAllParents(classes);
			int currentClassIndex = 0;
			while(currentClassIndex < classes.Count)
			{
				Core.AlfaClass currentClass = classes[currentClassIndex++];
				if(currentClass.CodeExecutor != null)
				{
					Common.AlfaMethod method = currentClass.FindMethodByType("OnUpdateFromExternalRefData");
					if(method != null)
					{
						object[] args = new object[] { anInst };
						currentClass.CodeExecutor.Execute(aCntx, method.MethodInfo, args, null);
						return;
					}
				}
			}
		}

        /// <summary>
        /// Writes the new stereotype to the class table with an update statement, not through the
        /// instance; single quotes are doubled so a name like O'Neil stays one literal, and a null
        /// name writes an empty literal. An unknown class does nothing.
        /// </summary>
        public void ChangeStereotype(Common.AlfaReference aRef, String newStereotype)
        {
            Core.AlfaClass classX = Cntx.FindClassById(aRef.ClassId);
            if (classX == null)
            {
                return;
            }

            Core.AlfaUpdateSql sql = new Core.AlfaUpdateSql(classX.Name);
            sql.Update = "Stereotype = '" + newStereotype?.Replace("'", "''") + "'";
            sql.Where = "REFSTR = " + aRef.ToSqlString();

            Cntx.ModelSource.ExecuteCommandSql(sql);
        }
    }

    /// <summary>
    /// One definition read from an ArtifactDef element; dates that are absent or fail to parse stay
    /// DateTime.MinValue.
    /// </summary>
    public class ArtifactDef
    {
        private string className = "";
        private DateTime startDate = DateTime.MinValue;
        private DateTime endDate = DateTime.MinValue;

        public ArtifactDef()
        {

        }
        public string ClassName
        {
            get
            {
                return className;
            }
            set
            {
                className = value;
            }
        }
        public DateTime StartDate
        {
            get
            {
                return startDate;
            }
            set
            {
                startDate = value;
            }
        }
        public DateTime EndDate
        {
            get
            {
                return endDate;
            }
            set
            {
                endDate = value;
            }
        }

        /// <summary>
        /// Reads the ClassName, StartDate and EndDate attributes and ignores any others, then for a
        /// non-empty element reads on to an end tag so the caller's loop can continue.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            int count = reader.AttributeCount;
            for (int ii = 0; ii < count; ii++)
            {
                reader.MoveToAttribute(ii);
                switch (reader.Name)
                {
                    case "ClassName":
                        className = reader.Value;
                        break;
                    case "StartDate":
                        try
                        {
                            // Parsed with a fixed culture so the same text gives the same date on
                            // any server locale; a value that fails to parse is swallowed and the
                            // previous value kept.
                            startDate = DateTime.Parse(reader.Value, new CultureInfo(1033));
                        }
                        catch
                        {

                        }
                        break;
                    case "EndDate":
                        try
                        {
                            endDate = DateTime.Parse(reader.Value, new CultureInfo(1033));
                        }
                        catch
                        {

                        }
                        break;
                }
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            // Stops at the first end tag, which is this element's own only when it has no nested
            // elements.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }
    }

    /// <summary>
    /// Typed view over the base object array with a default capacity of 10; the indexer casts each
    /// entry to ArtifactDef on read.
    /// </summary>
    public class ArtifactDefArray : Common.AlfaObjectArray
    {
        public ArtifactDefArray() : base(10)
        {
        }

        public ArtifactDefArray(int aSize) : base(aSize)
        {
        }

        public new ArtifactDef this[int index]
        {
            get { return (ArtifactDef)((ArrayList)this)[index];  }
            set { ((ArrayList)this)[index] = value; }
        }

        /// <summary>
        /// Linear scan with case-sensitive string equality, returning the first match or null.
        /// </summary>
        public ArtifactDef FindByClass(string aClassName)
        {
            for (int ii = 0; ii < Count; ii++)
            {
                if(this[ii].ClassName == aClassName)
                {
                    return this[ii];
                }
            }
            return null;
        }
    }
}
