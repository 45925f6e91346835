/*
 * Builds a grid of the services and service operations that use the business data behind the
 * viewed object, with derived CRUDP and In/Out columns and the related information flows and
 * interface systems. OnGetData resolves the business data references and runs two usage queries
 * built from the same GetSqlProperties column list: one reaches a Service directly, the other
 * reaches a ServiceOperation and its Service. The operation rows are appended to the service rows,
 * and AddContextCondition narrows both queries by the context object's state and CRUDP flags.
 * Connection endpoint names and interface system names are then resolved in bulk and written into
 * extra columns. Column captions are set last, before the result is attached to the presentation
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BO_TechServices : ObjectRelationDataSet
    {        
        protected bool bCreateCRUDColumns = true;
        protected string serviceClass = "Service";
        protected string serviceOperationClass = "ServiceOperation";
        /// <summary>
        /// Class name of the information flow; its prefix is stripped from the merged columns after
        /// the CRUDP pass, and the class is looked up again to build the flow name caption.
        /// </summary>
        protected string ifClass = "InformationFlow";
        #region ================================================ Methods ==
        public BO_TechServices() : base()
        { 
            // Clipboard actions are turned off for this handler.
            this.bAllowClipboard = false;
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The base object decides the business data: for a BusinessObject, every
                // BusinessData whose Type contains it; for a BusinessData, just that record.
                string aClassName = Cntx.GetClassName(anObject.BaseReference);
                AlfaSql aBusinessDataSql = null;
                if (aClassName == "BusinessObject")
                {
                    aBusinessDataSql = new AlfaSql("BusinessData", "Name,Version", "Name,Version");
                    aBusinessDataSql.Where = "Type Contains " + anObject.BaseReference.ToSqlString();
                }
                else
                {
                    if (aClassName == "BusinessData")
                    {
                        aBusinessDataSql = new AlfaSelectSql("BusinessData", anObject.BaseReference, "Name,Version", "Name,Version");
                    }
                }

                var aBusinessDataSet = Cntx.GetDataSet(aBusinessDataSql);

                AlfaRefArray aBusinessDataRefs = aBusinessDataSet.GetRowsReferences();
                if (AlfaDataSet.IsNullOrEmpty(aBusinessDataSet))
                {
                    return;
                }

                // Service and operation usages come from two queries that share the property list
                // from GetSqlProperties, so the operation rows can be appended under matching
                // columns.
                AlfaDataSet aLocalDataSet = GetServiceDataSet(aBusinessDataRefs, anObject.ContextReference);

                AlfaDataSet aSODataSet = GetServiceOperationDataSet(aBusinessDataRefs, anObject.ContextReference);
                aLocalDataSet.AddDataSet(aSODataSet, true);

                // Derived text columns, filled per row in the loop below from the boolean usage
                // flags.
                aLocalDataSet.AddColumn("CRUDP", AlfaValueType.String, false);
                aLocalDataSet.AddColumn("In/Out", AlfaValueType.String, false);

                // Name and version of the business data are joined into BusinessData.Name with "
                // v." between them, so the single caption given to that column later covers both.
                aLocalDataSet.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");

                for (int i = 0; i < aLocalDataSet.Count; i++)
                {
                    // Letters are appended in the fixed order C, R, U, D, P; for example, Create
                    // and Update set with the rest clear gives "CU", and no flags gives an empty
                    // string.
                    string anRes = "";
                    if (aLocalDataSet.GetBool(i, "BusinessDataUsage.Create"))
                    {
                        anRes += "C";
                    }

                    if (aLocalDataSet.GetBool(i, "BusinessDataUsage.Read"))
                    {
                        anRes += "R";
                    }

                    if (aLocalDataSet.GetBool(i, "BusinessDataUsage.Update"))
                    {
                        anRes += "U";
                    }

                    if (aLocalDataSet.GetBool(i, "BusinessDataUsage.Delete"))
                    {
                        anRes += "D";
                    }

                    if (aLocalDataSet.GetBool(i, "BusinessDataUsage.Processing"))
                    {
                        anRes += "P";
                    }

                    aLocalDataSet.PutValue(i, "CRUDP", anRes);

                    // Input alone gives "In", output alone "Out", both "In/Out", and neither
                    // leaves the cell empty.
                    anRes = "";
                    if (aLocalDataSet.GetBool(i, "BusinessDataUsage.IsInput"))
                    {
                        anRes += "In";
                    }

                    if (aLocalDataSet.GetBool(i, "BusinessDataUsage.IsOutput"))
                    {
                        if (anRes != "")
                        {
                            anRes += "/";
                        }

                        anRes += "Out";
                    }
                    aLocalDataSet.PutValue(i, "In/Out", anRes);
                }
                // From here on, information flow columns are addressed without prefix ("From",
                // "Name", "ObjectState", "SourceInterface"), so every later step depends on this
                // running first.
                aLocalDataSet.Columns.RemovePrefix(ifClass + ".");
                aLocalDataSet.SortColumns.RemovePrefix(ifClass + ".");

                // Duplicate references are dropped so each row object is passed once to the
                // interface system lookup.
                AlfaRefArray allRefs = aLocalDataSet.GetRowsReferences();
                allRefs.RemoveDuplications();

                // Endpoints and interfaces from all six reference columns are gathered into one
                // collection, so their names can be read with a single dataset query.
                RefHashArray allConnRefs = new RefHashArray();
                allConnRefs.Adjoin(aLocalDataSet.GetColumnRefArray("From"));
                allConnRefs.Adjoin(aLocalDataSet.GetColumnRefArray("FromOwner"));
                allConnRefs.Adjoin(aLocalDataSet.GetColumnRefArray("To"));
                allConnRefs.Adjoin(aLocalDataSet.GetColumnRefArray("ToOwner"));
                allConnRefs.Adjoin(aLocalDataSet.GetColumnRefArray("SourceInterface"));
                allConnRefs.Adjoin(aLocalDataSet.GetColumnRefArray("TargetInterface"));

                var tmpds = Cntx.GetDataSet(allConnRefs.RefArray, "Name,Version", "");
                Dictionary<AlfaReference, string> conntNames = new Dictionary<AlfaReference, string>();
                AlfaIntArray icols = tmpds.GetColIndexes("Name,Version");
                // Each referenced object maps to its Name and Version joined by a space, e.g.
                // "Gateway 2"; the same map feeds ReviseConnectionDataSet and the IF.Source and
                // IF.Target cells.
                foreach (AlfaDataSetRow tmpRow in tmpds.Rows)
                {
                    AlfaReference r = tmpRow.Reference;
                    AlfaRefImage img = tmpRow.GetRefImage(icols, " ", true);
                    conntNames[r] = img.Image;
                }

                InformationFlowManager.ReviseConnectionDataSet(Cntx, aLocalDataSet, conntNames);

                // Interface systems for all distinct rows are fetched at once; the loop below
                // picks each row's subset with GetInterfaceSystems.
                AlfaDataSet itSysDS = InformationFlowManager.GetInterfaceSystemsWithNames(Cntx, allRefs);

                aLocalDataSet.AddColumn("IF.Source", AlfaValueType.String, false);
                aLocalDataSet.AddColumn("IF.Target", AlfaValueType.String, false);
                aLocalDataSet.AddColumn("IF.IS", AlfaValueType.String, false);

                // The stored InterfaceType values Source and Target are replaced by translated
                // captions; the column index is kept for the caption set at the end.
                int itColIndex = aLocalDataSet.GetColIndex("InterfaceSystem.InterfaceType");
                Hashtable itsInfo = new Hashtable();
                itsInfo.Add("Source", SolTr.Translate("Source Interface"));
                itsInfo.Add("Target", SolTr.Translate("Target Interface"));
                aLocalDataSet.TranslateEnumValues(itColIndex, itsInfo);
                for (int i = 0; i < aLocalDataSet.Count; i++)
                {
                    AlfaReference aRef = aLocalDataSet[i].Reference;
                    AlfaReference sourceRef = aLocalDataSet.GetReference(i, "SourceInterface");
                    AlfaReference targetRef = aLocalDataSet.GetReference(i, "TargetInterface");

                    AlfaDataSet itSystems = InformationFlowManager.GetInterfaceSystems(itSysDS, aRef);
                    String val;
                    // An interface cell stays empty when its reference is empty or its name was
                    // not among the fetched rows.
                    if (!sourceRef.IsEmpty && conntNames.TryGetValue(sourceRef, out val))
                    {
                        aLocalDataSet.PutValue(i, "IF.Source", val);
                    }
                    if (!targetRef.IsEmpty && conntNames.TryGetValue(targetRef, out val))
                    {
                        aLocalDataSet.PutValue(i, "IF.Target", val);
                    }

                    // The names of a row's interface systems are stored together as one
                    // multi-value string in IF.IS.
                    if (!AlfaDataSet.IsNullOrEmpty(itSystems))
                    {
                        AlfaStrArray itlist = new AlfaStrArray();
                        for (int j = 0; j < itSystems.Count; j++)
                        {
                            itlist.Add(itSystems.GetString(j, "Name"));
                        }

                        if (itlist.Count > 0)
                        {
                            aLocalDataSet.PutValue(i, "IF.IS", (AlfaValue)(new AlfaStrCValue(itlist)));
                        }
                    }
                }

                AlfaClass anIFClass = Cntx.FindClassByName(ifClass);

                // A fresh info object replaces any existing one; each caption binds a translated
                // title to a column index with width 10.
                aLocalDataSet.Info = new AlfaDataSetInfo();
                aLocalDataSet.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "BusinessData"), aLocalDataSet.GetColIndex("BusinessData.Name"), 10); 
                aLocalDataSet.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "Service"), aLocalDataSet.GetColIndex("Service.Name"), 10); 
                aLocalDataSet.Info.CreateColInfo(SolTr.Translate("CRUD"), aLocalDataSet.GetColIndex("CRUDP"), 10);
                aLocalDataSet.Info.CreateColInfo(SolTr.Translate("In/Out"), aLocalDataSet.GetColIndex("In/Out"), 10);
                aLocalDataSet.Info.CreateColInfo(CommonUtil.GetPropTrCaption(Cntx, "InterfaceSystem", "InterfaceType"), itColIndex, 10);
                // The flow name column is captioned with the translated class caption followed by
                // the caption of its Name property.
                string anIFCaption = Tr.TranslateMM(anIFClass.Caption) + " " + Cntx.GetPropertyCaption(anIFClass, "Name", true);
                aLocalDataSet.Info.CreateColInfo(anIFCaption, aLocalDataSet.GetColIndex("Name"), 10);
                aLocalDataSet.Info.CreateColInfo(Tr.TranslateMM("Object State"), aLocalDataSet.GetColIndex("ObjectState"), 10);
                aLocalDataSet.Info.CreateColInfo(SolTr.Translate("Source Interface"), aLocalDataSet.GetColIndex("IF.Source"), 10);
                aLocalDataSet.Info.CreateColInfo(SolTr.Translate("Target Interface"), aLocalDataSet.GetColIndex("IF.Target"), 10);
                aLocalDataSet.Info.CreateColInfo(SolTr.Translate("Interface Systems"), aLocalDataSet.GetColIndex("IF.IS"), 10);
                ((PageableDataSetBasedPO)anObject).DataSet = aLocalDataSet;
            }
            catch (Exception anException)
            {
                // Failures are recorded on the presentation object rather than thrown, and its
                // DataSet is left unchanged.
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        /// <summary>
        /// Fills both caller-supplied lists with the columns the service and operation queries
        /// share. These are the usage flags; business data name, version and reference; service
        /// reference and name; interface type; and the information flow fields. Sorting is by
        /// business data name and version, then service name, then interface type. Both callers
        /// start from empty lists, and the operation query appends to them afterwards.
        /// </summary>
        private void GetSqlProperties(AlfaStrArray showProps, AlfaStrArray sortProps)
        {
            var props = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput", ',');
            props.AddPrefix("BusinessDataUsage.");
            showProps.Add(props);

            props = new AlfaStrArray("Name,Version", ',');
            props.AddPrefix("BusinessData.");
            showProps.Add(props);
            sortProps.Add(props);
            showProps.Add("BusinessData.REFSTR");

            props = new AlfaStrArray("REFSTR,Name", ',');
            props.AddPrefix("Service.");
            showProps.Add(props);

            sortProps.Add("Service.Name");

            props = new AlfaStrArray("InterfaceType", ',');
            props.AddPrefix("InterfaceSystem.");
            showProps.Add(props);

            sortProps.Add(props);

            props = new AlfaStrArray();
            props.Adjoin("Name");
            props.Adjoin("ID");
            props.Adjoin("NameSuffix");
            props.Adjoin("ObjectState");
            props.Adjoin("From");
            props.Adjoin("To");
            props.Adjoin("FromOwner");
            props.Adjoin("ToOwner");
            props.Adjoin("SourceInterface");
            props.Adjoin("TargetInterface");
            props.Adjoin("REFSTR");

            props.AddPrefix("InformationFlow.");
            showProps.Add(props);
        }

        /// <summary>
        /// Reads usages whose object is a service. The inner joins require both the business data
        /// and the service to exist, while the left joins keep usages with no interface system or
        /// flow and leave those columns empty.
        /// </summary>
        private AlfaDataSet GetServiceDataSet(AlfaRefArray dataRefs, AlfaReference aContextRef)
        {
            var showProps = new AlfaStrArray();
            var sortProps = new AlfaStrArray();
            GetSqlProperties(showProps, sortProps);

            AlfaSql sql = new AlfaSql(
                "BusinessDataUsage",
                showProps.ToCommaString(),
                sortProps.ToCommaString());

            sql.Join =
            "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR" + "\r\n" +
            "INNERJOIN Service ON BusinessDataUsage.Object = Service.REFSTR" + "\r\n" +
            "LEFTJOIN InterfaceSystem ON InterfaceSystem.TechnicalServices = Service.REFSTR" + "\r\n" +
            "LEFTJOIN InformationFlow ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";

            int aServiceClassId = Cntx.GetClassId("Service");

            sql.Where = "(AND BusinessDataUsage.Data Contains" + "OR " + dataRefs.ToSqlString() + "BusinessDataUsage.Object TYPEOF '" + aServiceClassId + "')";

            // The context filter is wrapped around the base condition; the sort order is applied
            // to the fetched result afterwards.
            sql.Where = AddContextCondition(sql.Where, aContextRef);

            AlfaDataSet aLocalDataSet = Cntx.GetDataSet(sql);
            aLocalDataSet.SortColumns.Set(sortProps);

            return aLocalDataSet;
        }

        /// <summary>
        /// Works like GetServiceDataSet but for usages whose object is a service operation. It adds
        /// ServiceOperation.Name, reaches the owning Service through ServiceOperation.Service, and
        /// links interface systems through TechnicalOperations instead of TechnicalServices.
        /// </summary>
        private AlfaDataSet GetServiceOperationDataSet(AlfaRefArray dataRefs, AlfaReference aContextRef)
        {
            var showProps = new AlfaStrArray();
            var sortProps = new AlfaStrArray();
            GetSqlProperties(showProps, sortProps);

            var props = new AlfaStrArray("Name", ',');
            props.AddPrefix("ServiceOperation.");
            showProps.Add(props);
            sortProps.Add("ServiceOperation.Name");

            var sql = new AlfaSql("BusinessDataUsage", showProps.ToCommaString(), sortProps.ToCommaString());


            sql.Join =
            "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR" + "\r\n" +
            "INNERJOIN ServiceOperation ON BusinessDataUsage.Object = ServiceOperation.REFSTR" + "\r\n" +
            "INNERJOIN Service ON ServiceOperation.Service = Service.REFSTR" + "\r\n" +
            "LEFTJOIN InterfaceSystem ON InterfaceSystem.TechnicalOperations = ServiceOperation.REFSTR" + "\r\n" +
            "LEFTJOIN InformationFlow ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";

            int aOpClassId = Cntx.GetClassId("ServiceOperation");
            sql.Where = "(AND BusinessDataUsage.Data Contains" + "OR " + dataRefs.ToSqlString() + "BusinessDataUsage.Object TYPEOF '" + aOpClassId + "')";

            sql.Where = AddContextCondition(sql.Where, aContextRef);
            var aLocalDS = Cntx.GetDataSet(sql);

            // The operation name is folded into Service.Name, e.g. service "Billing" and operation
            // "Invoice" give "Billing (Invoice)", so operation rows fill the service column after
            // merging.
            string svoFormat = "{Service.Name} ({ServiceOperation.Name})";
            aLocalDS.JoinColumnsFormat("Service.Name,ServiceOperation.Name", "Service.Name", svoFormat);
            aLocalDS.SortColumns.Set(sortProps);

            return aLocalDS;
        }

        /// <summary>
        /// Prefixes aWhere with filters read from the context object: the flow's ObjectState must
        /// equal the context's, and at least one usage flag named in the context's comma-separated
        /// CRUDP value must be 1. Entries that are not a single word, such as "Read Update", and
        /// empty entries are dropped before being placed in the condition text.
        /// </summary>
        private string AddContextCondition(string aWhere, AlfaReference aContextRef)
        {
            string objState = Cntx.GetStrValue(aContextRef, "ObjectState");
            AlfaStrArray anOpList = new AlfaStrArray(Cntx.GetStrValue(aContextRef, "CRUDP"), ',');
            anOpList.RemoveAll(op => op == null || !Regex.IsMatch(op, @"^\s*\w+\s*$"));

            string aCond = "";
            if (objState != "")
            {
                // Single quotes in the state are doubled inside the quoted literal.
                aCond += " InformationFlow.ObjectState = '" + objState?.Replace("'", "''") + "'";
            }
            if (anOpList.Count > 0)
            {
                string opCond = "";
                // Example: CRUDP "Create,Read" with state "Released" gives "(AND
                // InformationFlow.ObjectState = 'Released' (OR  BusinessDataUsage.Create = 1
                // BusinessDataUsage.Read = 1) " followed by aWhere and ")". A single operation
                // gets no OR wrapper, and with neither filter aWhere is returned unchanged.
                for (int i = 0; i < anOpList.Count; i++)
                {
                    opCond += " BusinessDataUsage." + anOpList[i] + " = 1";
                }
                if (anOpList.Count > 1)
                {
                    opCond = " (OR " + opCond + ")";
                }
                aCond += opCond;
            }
            if (aCond != "")
            {
                aWhere = "(AND " + aCond + " " + aWhere + ")";
            }
            return aWhere;
        }
        #endregion        
    }
}
