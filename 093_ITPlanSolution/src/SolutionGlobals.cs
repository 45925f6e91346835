/*
 * Gathers shared helpers: two property wrappers that expose a Size or Rectangle property of an
 * object as separately editable integers, a manager for ICT objects, and an abstract base for
 * managers of ICT object versions. The wrappers take a copy of the struct from GetValue when
 * built, change that copy and push it back with SetValue after every change. The ICT object
 * manager queries the four classes in ICTObjectClasses for objects whose ICTObject property refers
 * to given objects, changes owners, and copies an object with its domains, business services,
 * data, life cycle and diagrams, tracking old-to-new references in a hashtable. The version
 * manager links a new interim version before or after a source version in the
 * PreviousVersion/NextVersion chain and derives its version string and dates from the neighbours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution 
{
    #region SizeDesign
    public class SizeDesign : AlfaPropertyInfo
    {
        /// <summary>
        /// Size is a value type, so this is a copy; changes reach the underlying property only
        /// through SetValue.
        /// </summary>
        private System.Drawing.Size size = System.Drawing.Size.Empty;

        #region Init SizeDesign
        public SizeDesign(object aBaseObject, string aProperty) : base(aBaseObject, aProperty)
        {
            // The cast requires the property to hold a System.Drawing.Size; any other value type
            // makes it throw InvalidCastException.
            this.size = (System.Drawing.Size)this.GetValue();
        }

        #endregion 

        #region Size Properties
        /// <summary>
        /// Returns the common side length or -1 when width and height differ, e.g. 10 by 10 gives
        /// 10, 10 by 20 gives -1; setting it writes both sides and pushes the size once.
        /// </summary>
        public int All
        {
            get
            {
                // If width=height return Width else -1
                if (Width == Height)
                    return Width;
                return -1;
            }
            set
            {
                SetWidth(value);
                SetHeight(value);
                this.SetValue(this.size);
            }
        }
        public int Width
        {
            get { return this.size.Width; }
            set { this.SetWidth(value); this.SetValue(this.size); }
        }
        public int Height
        {
            get { return this.size.Height; }
            set { this.SetHeight(value); this.SetValue(this.size); }
        }
        #endregion

        #region Set Size
        /// <summary>
        /// These only change the local copy; each public setter follows them with SetValue so the
        /// property is updated.
        /// </summary>
        private void SetWidth(int aValue) { this.size.Width = (int)aValue; }
        private void SetHeight(int aValue) { this.size.Height = (int)aValue; }
        #endregion

        #region ToString
        public override string ToString()
        {
            // Formats as "width, height", e.g. "10, 20".
            return (int)size.Width + ", " + (int)size.Height;
        }
        #endregion

    }
    #endregion

    #region RectangleDesign
    public class RectangleDesign : AlfaPropertyInfo
    {
        /// <summary>
        /// Local copy of the rectangle struct, pushed back with SetValue after each change.
        /// </summary>
        private System.Drawing.Rectangle rectangle = System.Drawing.Rectangle.Empty;

        #region Init Frame
        public RectangleDesign(object aBaseObject, string aProperty) : base(aBaseObject, aProperty)
        {
            // The cast requires the property to hold a System.Drawing.Rectangle.
            this.rectangle = (System.Drawing.Rectangle)this.GetValue();
        }

        #endregion

        #region Frame Properties
        public int X
        {
            get { return this.rectangle.X; }
            // Each setter changes one field of the copy and immediately pushes the whole rectangle
            // back.
            set { this.rectangle.X = value; this.SetValue(this.rectangle); }
        }
        public int Y
        {
            get { return this.rectangle.Y; }
            set { this.rectangle.Y = value; this.SetValue(this.rectangle); }
        }
        public int Width
        {
            get { return this.rectangle.Width; }
            set { this.rectangle.Width = value; this.SetValue(this.rectangle); }
        }
        public int Height
        {
            get { return this.rectangle.Height; }
            set { this.rectangle.Height = value; this.SetValue(this.rectangle); }
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            // Formats as "x, y, width, height", e.g. "0, 0, 100, 50".
            return rectangle.X + ", " + rectangle.Y + ", " + rectangle.Width + ", " + rectangle.Height;
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// ICT objects manager class.
    /// </summary>
    public class ICTObjectManager : SolutionStereotypeManager
    {
        /// <summary>
        /// The classes queried by every GetObjects overload, in this order; the overload with
        /// subordinates also checks this list for "Application".
        /// </summary>
        public static AlfaStrArray ICTObjectClasses = new AlfaStrArray("Application,Component,StandardPlatform,VendorProduct",',');

        public ICTObjectManager(IAlfaContext aCntx)
            : base(aCntx)
        {
            // Any exception while reading the stored definition is caught and ignored, so
            // construction still succeeds.
            this.baseClass = Cntx.FindClassByName("ICTObject");
            try
            {
                this.ReadXml();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads the XML definition stored under "ICTObjectManager" in the view manager; a missing
        /// or empty definition leaves the manager unchanged.
        /// </summary>
        public void ReadXml()
        {
            string xmlObjName = "ICTObjectManager";
            AlfaXmlObject xmlObj = this.Cntx.ModelSource.ViewManager.GetXmlObjectDef(xmlObjName);
            if (xmlObj == null || xmlObj.XmlDef == "")
                return;

            System.IO.MemoryStream strm = null;
            System.Xml.XmlTextReader reader = null;
            try
            {
                // The string is written into a memory stream and the position reset to 0; without
                // the reset the reader would start at the end and read nothing.
                strm = new System.IO.MemoryStream();
                System.IO.StreamWriter wr = new System.IO.StreamWriter(strm);
                wr.Write(xmlObj.XmlDef);
                wr.Flush();
                strm.Position = 0;
                reader = new System.Xml.XmlTextReader(strm);

                // The first "ICTObjectManager" element is handed to the reader overload of
                // ReadXml; any end element reached by this loop ends the method.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:

                            if (reader.Name == "ICTObjectManager")
                                this.ReadXml(reader);
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            return;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                // The finally block closes the stream whether reading succeeded or threw.
                if (strm != null) strm.Close();
            }
        }

        #region ICTObject specific methods

        /// <summary>
        /// Returns all ICT objects (Application, Servers, NetworkDevice, etc.) connected to the specified ICT object.
        /// </summary>
        public static AlfaRefArray GetObjects(IAlfaContext aCntx, AlfaReference ictObjRef)
        {
            // An empty reference returns an empty array without querying; otherwise one query runs
            // per class and all row references are appended in class order.
            if (ictObjRef.IsEmpty) return new AlfaRefArray();
            AlfaRefArray resArr = new AlfaRefArray(100);
            for (int i = 0; i < ICTObjectClasses.Count; i++)
            {
                // query all objects of the ICT object class
                AlfaSql sql = new AlfaSql(ICTObjectClasses[i], "");
                // The reference's string form is placed in quotes inside the CONTAINS filter on
                // the ICTObject property.
                sql.Where = "ICTObject CONTAINS '" + ictObjRef + "'";
                AlfaDataSet ds = aCntx.GetDataSet(sql);
                resArr.Add(ds.GetRowsReferences());
            }
            return resArr;
        }

        /// <summary>
        /// Returns all ICT objects (Application, Servers, NetworkDevice, etc.) connected to the specified ICT objects.
        /// </summary>
        public static AlfaRefArray GetObjects(IAlfaContext aCntx, AlfaRefArray ictObjRefs)
        {
            // Same as the single-reference overload, but with all references joined by commas in a
            // CONTAINSOR filter; an empty array returns at once.
            if (ictObjRefs.Count == 0) return new AlfaRefArray();
            AlfaRefArray resArr = new AlfaRefArray(100);
            for (int i = 0; i < ICTObjectClasses.Count; i++)
            {
                // query all objects of the ICT object class
                AlfaSql sql = new AlfaSql(ICTObjectClasses[i], "");
                sql.Where = "ICTObject CONTAINSOR '" + ictObjRefs.ToCommaString() + "'";
                AlfaDataSet ds = aCntx.GetDataSet(sql);
                resArr.Add(ds.GetRowsReferences());
            }
            return resArr;
        }

        /// <summary>
        /// Returns all ICT objects (Application, Servers, NetworkDevice, etc.) connected to the specified ICT objects.
        /// </summary>
        public static AlfaRefArray GetObjects(IAlfaContext aCntx, AlfaRefArray ictObjRefs, bool bIncludeSubordinated)
        {
            if (ictObjRefs.Count == 0) return new AlfaRefArray();
            AlfaRefArray resArr = new AlfaRefArray(100);
            for (int i = 0; i < ICTObjectClasses.Count; i++)
            {
                // query all objects of the ICT object class
                AlfaSql sql = new AlfaSql(ICTObjectClasses[i], "");
                sql.Where = "ICTObject CONTAINSOR '" + ictObjRefs.ToCommaString() + "'";
                AlfaDataSet ds = aCntx.GetDataSet(sql);
                resArr.Add(ds.GetRowsReferences());
            }
            // With bIncludeSubordinated, the Deployment rows whose Object is one of the
            // Application references found are appended after the class results.
            if (bIncludeSubordinated && ICTObjectClasses.Contains("Application"))
            {
                // Return subordinated apps, e.g. deployed to this node at all
                AlfaRefArray appIds = resArr.GetArrayIfClass(aCntx.GetClassId("Application"), true);
                if (appIds.Count > 0)
                {
                    AlfaSql sql1 = new AlfaSql("Deployment", "");
                    // The application references are turned into an IN list by ToString_AQL.
                    sql1.Where = " Object IN " + appIds.ToString_AQL();
                    AlfaDataSet ds1 = aCntx.GetDataSet(sql1);
                    // Add these deployments to the list
                    resArr.Add(ds1.GetRowsReferences());
                }
            }
            return resArr;
        }

        /// <summary>
        /// Returns all ICT objects (Application, Servers, NetworkDevice, etc.) connected to the specified ICT object.
        /// </summary>
        public static AlfaDataSet GetObjectsDataSet(IAlfaContext aCntx, AlfaReference ictObjRef,
                                   string aClassName, string aShowProps, string aSortProps)
        {
            // An empty reference yields a new empty dataset instead of a query; otherwise the
            // caller chooses class, shown and sort properties.
            if (ictObjRef.IsEmpty) return aCntx.CreateDataSet();
            AlfaSql sql = new AlfaSql(aClassName, aShowProps, aSortProps);
            sql.Where = "ICTObject CONTAINS '" + ictObjRef + "'";
            return aCntx.GetDataSet(sql);
        }

        /// <summary>
        /// Returns all ICT objects (Application, Servers, NetworkDevice, etc.) connected to the specified ICT objects.
        /// </summary>
        public static AlfaDataSet GetObjectsDataSet(IAlfaContext aCntx, AlfaRefArray ictObjRefs,
                                   string aClassName, string aShowProps, string aSortProps)
        {
            // An empty reference array likewise returns an empty dataset without querying.
            if (ictObjRefs.Count == 0)
                return aCntx.CreateDataSet();
            AlfaSql sql = new AlfaSql(aClassName, aShowProps, aSortProps);
            sql.Where = "ICTObject CONTAINSOR '" + ictObjRefs.ToCommaString() + "'";
            return aCntx.GetDataSet(sql);
        }

        /// <summary>
        /// Changes the ICT object (Application, Servers, NetworkDevice, etc.) owner to the specified ICT object.
        /// </summary>
        public static void ChangeICTObjectOwner(IAlfaContext aCntx, AlfaReference anICTObject, AlfaReference aTargetICTObjectOwner)
        {

            // Get the current owner
            AlfaReference source = aCntx.GetRefValue(anICTObject, "Owner");
            // Nothing happens when the current owner already equals the target; an empty target
            // removes the relation to the current owner, any other target is added as Owner.
            if (!source.Equals(aTargetICTObjectOwner))
            {
                // remove the link
                if (aTargetICTObjectOwner.IsEmpty)
                    aCntx.RemoveRelation(anICTObject, "Owner", source);
                else
                    aCntx.AddRelation(anICTObject, "Owner", aTargetICTObjectOwner);
            }
        }

        public static void OnDeleteICTObject(IAlfaContext aCntx, AlfaReference anICTObject)
        {
        }

        /// <summary>
        /// Copies the object first and then sets the default release status on the copy.
        /// </summary>
        public static void CreateICTObjectAsCopy(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
        {
            ICTObjectManager.CopyICTObject(aCntx, fromInst, toInst);
            ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, toInst);
        }

        public static void CopyICTObject(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
        {
            // Maps each source reference to its copy; starts with the object itself, gains each
            // copied business service, and is passed on to the diagram copy.
            Hashtable oldNewRefHt = new Hashtable();
            oldNewRefHt.Add(fromInst.Reference, toInst.Reference);

            AlfaModelSource ms = aCntx.ModelSource;
            AlfaSql sql = null;
            SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromInst, toInst, false);
            // Property groups are copied one CopyInstance call at a time after the artifact
            // properties.
            ms.CopyInstance(fromInst, toInst, "ShortName,Domain");
            ms.CopyInstance(fromInst, toInst, "StartDate,EndDate");
            ms.CopyInstance(fromInst, toInst, "Category,Owner");
            ms.CopyInstance(fromInst, toInst, "Icon");
            ms.CopyInstance(fromInst, toInst, "ICTObjectGroups");
            // The copy's name is the source name prefixed with "Copy of ".
            toInst.PutValue("Name", "Copy of " + aCntx.GetStrValue(fromInst, "Name"));

            // kapcsoljuk a domaineket
            sql = new AlfaSql("Domain", "", "");
            // Every domain that lists the source in AssociatedObjects gets the copy added to that
            // relation too.
            sql.Where = "AssociatedObjects CONTAINS '" + fromInst.Reference + "'";
            AlfaDataSet domainDs = aCntx.GetDataSet(sql);
            for (int i = 0; i < domainDs.Count; i++)
            {
                AlfaReference domRef = domainDs[i].Reference;
                aCntx.ModelSource.AddRelation(domRef, "AssociatedObjects", toInst.Reference);
            }

            // Business services
            AlfaRefArray serviceRefs = new AlfaRefArray();
            // Business services are copied only when the model has a BusinessService class.
            AlfaClass bsClass = ms.FindClassByName("BusinessService");
            if (bsClass != null)
            {
                serviceRefs = BusinessServiceManager.GetObjectServices(aCntx, fromInst.Reference).GetRowsReferences();
                if (serviceRefs.Count > 0)
                {
                    AlfaInstRefArray serviceRA = new AlfaInstRefArray(serviceRefs);
                    ms.GetActualInstances(serviceRA);
                    for (int i = 0; i < serviceRA.Count; i++)
                    {
                        //create services as copy
                        AlfaInstance serviceInst = serviceRA[i].Instance;
                        if (serviceInst != null)
                        {
                            // A Hashtable returns null for a missing key, so a null here means the
                            // service has not been copied yet; a service already in the map, e.g.
                            // one listed twice, is only relinked, which also keeps Hashtable.Add
                            // from failing on a duplicate key.
                            AlfaReference newRef = (AlfaReference)oldNewRefHt[serviceInst.Reference];
                            if (newRef != null)
                            {
                                // ha a másolat object példány létezik, csatlakoztatjuk
                                AlfaInstance newService = aCntx.GetInstance(newRef);
                                if (newService != null)
                                {
                                    newService.PutValue("Object", toInst.Reference);
                                    newService.PutValue("Provider", toInst.Reference);
                                }
                            }
                            else
                            {
                                //ellenkező esetben létrehozzuk, és csatlakoztatjuk
                                AlfaInstance newService = ms.CreateInstance(bsClass);
                                BusinessServiceManager.CopyBusinessService(aCntx, serviceInst, newService, true, true);
                                newService.PutValue("Object", toInst.Reference);
                                newService.PutValue("Provider", toInst.Reference);
                                oldNewRefHt.Add(serviceInst.Reference, newService.Reference);
                            }
                        }
                    }
                }
            }

            // Object data, life cycle and diagrams are copied last; the diagram copy receives the
            // old-to-new map.
            BusinessObjectManager.CopyObjectData(aCntx, fromInst, toInst);
            ObjectLifeCycleManager.CopyLifeCycle(aCntx, fromInst.Reference, toInst.Reference);
            DiagramManager.CopyDiagrams(aCntx, fromInst, toInst, oldNewRefHt);
        }

        #endregion
    }

    #region Base ICTObjectVersionManager struct
    /// <summary>
    /// Abstract base for version managers; subclasses may replace CheckAndCopyObject, which
    /// CreateNewInterimVersion calls before relinking the chain.
    /// </summary>
    public abstract class ICTObjectVersionManager : SolutionManager
    {
        public ICTObjectVersionManager(IAlfaContext aCntx) : base(aCntx)
        {
        }

        #region ICT object version specific methods

        /// <summary>
        /// Changes the ICT object version ICT object connection to the specified ICT object version.
        /// </summary>
        public static void ChangeICTObject(IAlfaContext aCntx, AlfaReference anObjectVersion, AlfaReference aTargetICTObject)
        {

            // Get the current ICT object
            AlfaReference source = aCntx.GetRefValue(anObjectVersion, "ICTObject");
            // Same rule as for owners: no change when equal, removal when the target is empty,
            // otherwise the target is added as ICTObject.
            if (!source.Equals(aTargetICTObject))
            {
                // remove the link
                if (aTargetICTObject.IsEmpty)
                    aCntx.RemoveRelation(anObjectVersion, "ICTObject", source);
                else
                    aCntx.AddRelation(anObjectVersion, "ICTObject", aTargetICTObject);
            }
        }

        public static void OnDeleteICTObjectVersion(IAlfaContext aCntx, AlfaReference anICTObjectVersion)
        {
        }
        #endregion

        /// <summary>
        /// Inserts toRef into the version chain after fromRef when bSourceAsPredecessor is true,
        /// otherwise before it, and sets its Version, StartDate, EndDate, ObjectState and release
        /// status.
        /// </summary>
        public void CreateNewInterimVersion(AlfaReference fromRef, AlfaReference toRef, bool bSourceAsPredecessor)
        {
            AlfaModelSource ms = Cntx.ModelSource;
            // Both instances are reassigned through the out parameters of CheckAndCopyObject,
            // whose base form throws when fromRef's class is unknown.
            AlfaInstance fromInst = ms.GetActualInstance(fromRef);
            AlfaInstance toInst = ms.GetActualInstance(toRef);

            //Minden asset másolása
            this.CheckAndCopyObject(fromRef, toRef, out fromInst, out toInst);

            AlfaReference nextRef = Cntx.GetRefValue(fromInst, "NextVersion");
            AlfaReference prevRef = Cntx.GetRefValue(fromInst, "PreviousVersion");
            AlfaRefArray sblOperationArr = new AlfaRefArray();
            if (!nextRef.IsEmpty)
                sblOperationArr.Add(nextRef);
            if (!prevRef.IsEmpty)
                sblOperationArr.Adjoin(prevRef);

            // Read possible neighbours' data: Version string, StartDate, EndDate
            AlfaSelectSql selSql1 = new AlfaSelectSql(fromInst.Class.Name, sblOperationArr, "Version,StartDate,EndDate", "");
            AlfaDataSet ds1 = Cntx.GetDataSet(selSql1);
            Dictionary<AlfaReference, Tuple<string, DateTime, DateTime>> verDic = new Dictionary<AlfaReference,Tuple<string,DateTime,DateTime>>();
            string verStr = "";
            DateTime endDate = DateTime.MinValue, startDate = DateTime.MinValue;
            for (int i=0; i< ds1.Count; i++)
            {
                verStr = ds1.GetString(i, "Version");
                startDate = ds1.GetDate(i, "StartDate");
                endDate = ds1.GetDate(i, "EndDate");
                // Dictionary.Add throws if the same reference is returned twice.
                verDic.Add(ds1[i].Reference, new Tuple<string, DateTime, DateTime>(verStr, startDate, endDate));
            }

            if (bSourceAsPredecessor)
            {
                DateTime neighbourStartDate = DateTime.MinValue;
                // In case of NEXT... if there is a NextVersion, set its PreviousVersion to us and us to NextVersion
                // Fromval tudjuk frissíteni az nv e.PrevVersion me-t, toval is lekérdezhetjük a next verziót.
                if (!nextRef.IsEmpty)
                {
                    toInst.PutValue("NextVersion", nextRef);
                    // The neighbour is updated in storage through UpdateProperty, while the new
                    // instance receives its values through PutValue.
                    AlfaObjectUpdateSql.UpdateProperty(Cntx, nextRef, "PreviousVersion", toInst.Reference.ToSqlString());
					Tuple<string, DateTime, DateTime> nextTuple;
					if (verDic.TryGetValue(nextRef, out nextTuple)) 
						neighbourStartDate = nextTuple.Item2;
				}

                //set source NextVersion to toInst
                fromInst.PutValue("NextVersion", toInst.Reference);
                AlfaObjectUpdateSql.UpdateProperty(Cntx, fromInst.Reference, "NextVersion", toInst.Reference.ToSqlString());
                //set toInst PreviousVersion to source
                toInst.PutValue("PreviousVersion", fromInst.Reference);

                // The new version string is derived from the source, which becomes its
                // predecessor.
                verStr = CommonUtil.CreateNextVersionString(Cntx, fromInst);
                endDate = DateTime.MinValue; startDate = DateTime.MinValue;
                DateTime sourceEndDate = Cntx.GetDateTimeValue(fromInst, "EndDate");
                // A source ending on day D gives a start of D+1 and an end five years later;
                // without a source end date both stay DateTime.MinValue.
                if (sourceEndDate != DateTime.MinValue)
                {
                    //automatically +1 day
                    startDate = sourceEndDate.AddDays(1);
                    //automatically +5 year
                    endDate = startDate.AddYears(5);
                }
                // In case the created start date (source+1day) is smaller (earlier) than Neighbours start date
                if (neighbourStartDate != DateTime.MinValue && startDate != DateTime.MinValue && startDate < neighbourStartDate)
                    endDate = neighbourStartDate.AddDays(-1);
            }
            else
            {
                // In this branch the new version goes before the source, taking the source's old
                // predecessor as its own.
                DateTime neighbourEndDate = DateTime.MinValue, sourceStartDate = DateTime.MinValue;
                verStr = "";
                endDate = DateTime.MinValue; startDate = DateTime.MinValue;
                //else set toInst to be PreviousVersion of source
                if (!prevRef.IsEmpty)
                {
                    Tuple<string, DateTime, DateTime> prevTuple;

                    //set toInst PrevVersion to prevRef
                    toInst.PutValue("PreviousVersion", prevRef);
                    AlfaObjectUpdateSql.UpdateProperty(Cntx, prevRef, "NextVersion", toInst.Reference.ToSqlString());

                    if (verDic.TryGetValue(prevRef, out prevTuple))
                    {
                        // The version string is derived as the next after the predecessor's
                        // version, and the predecessor's end date is kept for the overlap check.
                        verStr = CommonUtil.CreateNextVersionString(Cntx, fromInst.Class, prevTuple.Item1);
                        neighbourEndDate = prevTuple.Item3;
                    }
                }

                //import esetén létezhet olyan példa, ahol van NextVersion de nincs Prev
                if( verStr=="" && verDic.TryGetValue(nextRef,out Tuple<string, DateTime, DateTime> nextTuple))
                {
                    verStr = CommonUtil.CreatePreviousVersionString(Cntx, fromInst.Class, nextTuple.Item1);
                }

                //set source PreviousVersion to toInst
                fromInst.PutValue("PreviousVersion", toInst.Reference);
                AlfaObjectUpdateSql.UpdateProperty(Cntx, fromInst.Reference, "PreviousVersion", toInst.Reference.ToSqlString());
                //set toInst NextVersion to source
                toInst.PutValue("NextVersion", fromInst.Reference);

                sourceStartDate = Cntx.GetDateTimeValue(fromInst, "StartDate");
                // A source starting on day S gives an end of S-1 and a start one year earlier;
                // without a source start date both stay DateTime.MinValue.
                if (sourceStartDate != DateTime.MinValue)
                {
                    //automatically -1 day
                    endDate = sourceStartDate.AddDays(-1);
                    //automatically -1 year
                    startDate = endDate.AddYears(-1);
                }
                // In case the created end date (source-1day) is bigger (later) than Neighbours end date
                if (neighbourEndDate != DateTime.MinValue && endDate != DateTime.MinValue && endDate > neighbourEndDate)
                    startDate = neighbourEndDate.AddDays(+1);
            }
            // Dates are written even when they stayed DateTime.MinValue.
            toInst.PutValue("Version", verStr);
            Cntx.PutValue(toInst, "StartDate", startDate);
            Cntx.PutValue(toInst, "EndDate", endDate);
            toInst.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));

            ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, toInst);
        }

        /// <summary>
        /// Base check: throws when fromRef's class id is unknown, then loads both actual instances.
        /// </summary>
        protected virtual void CheckAndCopyObject(AlfaReference fromRef, AlfaReference toRef, out AlfaInstance fromInst, out AlfaInstance toInst)
        {
            AlfaModelSource ms = Cntx.ModelSource;
            if (ms.FindClassById(fromRef.ClassId) == null)
                throw new AlfaSolutionException((string.Format("Unknown reference {0}.", fromRef)));

            fromInst = ms.GetActualInstance(fromRef);
            toInst = ms.GetActualInstance(toRef);
        }

        #region Category String
        /// <summary>
        /// Tags each row with "HasPrevVersion" and/or "HasNextVersion" when the matching column
        /// holds a defined value; a prefix "App" makes it look up "App.PreviousVersion" and
        /// "App.NextVersion".
        /// </summary>
        public static void SetCategoryForInterimOperations(AlfaDataSet ds, string aClassNamePrefix = "")
        {
            if (aClassNamePrefix != "")
                aClassNamePrefix += ".";

            int prevVersionColIdx = ds.GetColIndex(aClassNamePrefix + "PreviousVersion");
            int nextVersionColIdx = ds.GetColIndex(aClassNamePrefix + "NextVersion");
            // When neither column exists, no row is touched.
            if (prevVersionColIdx == -1 && nextVersionColIdx == -1)
                return;

            foreach (AlfaDataSetRow row in ds.Rows)
            {
                if (prevVersionColIdx != -1 && row[prevVersionColIdx].Defined())
                    row.AddCategory("HasPrevVersion");

                if (nextVersionColIdx != -1 && row[nextVersionColIdx].Defined())
                    row.AddCategory("HasNextVersion");
            }
        }
        #endregion
    }
    #endregion
}
