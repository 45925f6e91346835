/*
 * Imports reference data from another master database into the local model and reconciles it with
 * what is already stored. OnUpdateFromExternalRefData walks a data set and skips rows owned by a
 * different connection, rows without a readable last-update stamp and rows with no changes. It
 * creates or updates each remaining instance in its own transaction through
 * ImportCreateOrUpdateBasicInstance and CreateOrUpdateBasicInstance, which copy plain,
 * enumeration, translated and reference properties and reconcile generic attributes. Remote
 * objects and class definitions are fetched over REST, and ReadObjectClass maps a fetched object
 * back to a local instance by external ID, unique key or name. SelectedConnection is shared state:
 * it should be set before an import, because the ownership checks and each new connection usage
 * compare against it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using QuanoLix;
using AlfaCore.Rest.v2;
using AlfaCore.Rest.v1;
using CyriZa.Rest;
using RestModelSource = CyriZa.Rest.RestModelSource;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace ITPlanSolution
{
    public partial class ReferenceDataManager : AlfaRestClient
    {
        // members
        IAlfaContext cntx;
        /// <summary>
        /// Wraps the context's model source; UpdateProperties and UpdatePropertiesTr write every
        /// imported value through it rather than through the instance directly.
        /// </summary>
        RestModelSource rest;
        /// <summary>
        /// The connection the current import reads from. It starts as Empty and is compared against
        /// stored usages by string form, so a caller that never sets it makes the ownership checks
        /// compare against the empty reference's text.
        /// </summary>
        public AlfaReference SelectedConnection = AlfaReference.Empty;

        /// <summary>
        /// Both fields are derived from the model source's context here, so any method that uses
        /// cntx or rest relies on this constructor having run with a model source whose Context is
        /// set.
        /// </summary>
        public ReferenceDataManager(AlfaModelSource ms)
            : base(ms)
        {
            cntx = ms.Context;
            rest = new RestModelSource(cntx.ModelSource);
        }

        /// <summary>
        /// Processes only the rows of ds whose reference is listed in extRefs, and returns the
        /// references of instances created in this call (updated ones are not returned). msg gets
        /// one translated line per non-zero outcome counter. Example: three listed rows, one new,
        /// one already up to date and one owned by another master, give a result with one reference
        /// and three message lines.
        /// </summary>
        public AlfaRefArray OnUpdateFromExternalRefData(AlfaDataSet ds, AlfaRefArray extRefs, out string msg)
        {
            AlfaReference OBJREF;
            AlfaRefArray NewRefs = new AlfaRefArray();
            // Each counter feeds one message line. A row adds to at most one of them; a row whose
            // import returns an empty reference without throwing adds to none.
            int NewInst = 0;
            int UpdatedInst = 0;
            int UpdatedFailedInst = 0;
            int ErrorData = 0;
            int noChanges = 0;
            int notUpdatedlocalized = 0;

            for (int j = 0; j < ds.Count; j++)
            {
                if (extRefs.Contains(ds[j].Reference))
                {
                    bool isNew = false;
                    bool dbconnect = true;
                    // Tag is expected to hold the row's generic attributes as a
                    // List<GenericAttributeTmp> or null. The cast sits outside the try, so a Tag
                    // of another type ends the whole loop with an exception.
                    List<GenericAttributeTmp> genAttList = (List<GenericAttributeTmp>)ds[j].Tag;
                    AlfaNameValueCollection props;
                    bool bTransOK;

                    // A negative instance id marks a row that does not exist locally yet. A
                    // positive id triggers the ownership and change checks below. An id of zero
                    // passes both checks and goes straight to import with isNew false.
                    if (ds[j].Reference.InstanceId < 0)
                    {
                        isNew = true;
                    }
                    else if (ds[j].Reference.InstanceId > 0)
                    {
                        AlfaInstance inst = cntx.GetInstance(ds[j].Reference);
                        // Looks up the existing instance's usages of the Briritor_DBConnection
                        // class, which record which source connection the instance was imported
                        // from.
                        IntegrationConnectionUsageArray usgArr = IntegrationConnectionManager.GetObjectConnections((AlfaContext)cntx, inst.Reference, "Briritor_DBConnection");
                        if (usgArr != null && usgArr.Count > 0)
                        {
                            // If the instance has usages and none equals SelectedConnection, it
                            // belongs to another master and is counted and skipped. If one
                            // matches, dbconnect becomes false so no second usage is added. With
                            // no usages at all, dbconnect stays true and a usage is created after
                            // the import.
                            bool hasNotOurCon = true;
                            for (int d = 0; d < usgArr.Count; d++)
                            {
                                if (usgArr[d].Connection.ToString() == SelectedConnection.ToString())
                                {
                                    hasNotOurCon = false;
                                    dbconnect = false;
                                    break;
                                }
                            }
                            if (hasNotOurCon)
                            {
                                notUpdatedlocalized++;
                                continue;
                            }

                        }
                        // The row must carry a LastUpdate value that parses as a long. Rows
                        // without one are counted as failed updates and are never written.
                        long lastSeenUpdate = 0;
                        if (!long.TryParse(ds.GetString(j, "LastUpdate"), out lastSeenUpdate) )
                        {
                            UpdatedFailedInst++;
                            continue;
                        }
                        // Skips the row when the local stamp is at least the one seen in the
                        // source and the generic attributes match. Example: local 120 and row 100
                        // with identical attributes count as already up to date, while local 90 is
                        // imported. The local stamp is parsed with long.Parse outside the try, so
                        // a non-numeric local value throws out of the loop.
                        if (long.Parse(inst.GetLastUpdate()) >= lastSeenUpdate && !GenericAttributesChanged(inst, genAttList))
                        {
                            noChanges++;
                            continue;
                        }
                    }

                    // CreateOrUpdateBasicInstance looks properties up by lowercase name and also
                    // reads the "name" and "refstr" keys, so the row's columns must be reachable
                    // under those keys.
                    props = ds.GetNameValueCollectionFromRow(j);
                    // Each row gets its own transaction. bTransOK turns true only after a
                    // non-empty reference comes back and the usage step has run, and the finally
                    // block ends the transaction with it. An exception or an empty result
                    // therefore rolls back only this row.
                    cntx.StartTransaction();
                    bTransOK = false;
                    try
                    {
                        // Instance creation, property copy and generic-attribute reconciliation
                        // all happen inside this call; any exception it throws lands in the catch
                        // below.
                        OBJREF = ImportCreateOrUpdateBasicInstance(props, ds[j].Reference, isNew, genAttList);
                        if (!AlfaReference.IsNullOrEmpty(OBJREF))
                        {
                            if (isNew)
                            {
                                // Only newly created references are collected for the return
                                // value; updated instances are just counted.
                                NewRefs.Adjoin(OBJREF);
                                NewInst++;
                            }
                            else
                            {
                                UpdatedInst++;
                            }

                            // A usage links the imported instance to SelectedConnection, and this
                            // link is what later ownership checks find. It is skipped when the
                            // instance already had a usage for this connection.
                            if (dbconnect)
                            {
                                AlfaInstance usage = IntegrationConnectionManager.CreateUsageInstance((AlfaContext)cntx, OBJREF, SelectedConnection, "", false);
                                try
                                {
                                    // ExternalID stores the row's RefStr, the object's reference
                                    // in the source master. GetObjectConnectionsByExternalID later
                                    // searches on this value. If the usage class has no such
                                    // property, the catch swallows the error and the usage is kept
                                    // without an ID.
                                    usage.PutValue("ExternalID", ds.GetString(j, "RefStr"));
                                }
                                catch (System.Exception)
                                {
                                    // factory integration connections don't have external id
                                }

                            }
                            bTransOK = true;
                        }
                    
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged twice, at debug level with the exception and at
                        // info level with the row reference, then counted. The loop continues with
                        // the next row after the finally block rolls back.
                        LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                        LogHelper.WriteInfo(LogSubjects.Import, "On Update from External Ref Data " + ds[j].Reference.ToString() + ": " + ex.Message, "OnUpdateFromExternalRefData");
                        ErrorData++;

                    }
                    finally
                    {
                        cntx.EndTransaction(bTransOK);
                    }
                }

            }

            // msg is reset even when nothing was processed, so with no listed rows it comes back
            // as an empty string and the result is an empty array.
            msg = "";
            if (NewInst > 0)
            {
                msg += string.Format(SolTr.Translate("{0} new instance/s."), NewInst) + "\r\n";
            }
            if (UpdatedInst > 0)
            {
                msg += string.Format(SolTr.Translate("{0} updated instance/s."), UpdatedInst) + "\r\n";
            }
            if (notUpdatedlocalized > 0)
            {
                msg += string.Format(SolTr.Translate("{0} instance/s cannot be updated: imported from different master."), notUpdatedlocalized) + "\r\n";
            }
            if (UpdatedFailedInst > 0)
            {
                msg += string.Format(SolTr.Translate("{0} instance/s cannot be updated: no 'Last Update' information."), UpdatedFailedInst) + "\r\n";
            }
            if (noChanges > 0)
            {
                msg += string.Format(SolTr.Translate("{0} instance/s already up to date."), noChanges) + "\r\n";
            }
            if (ErrorData > 0)
            {
                msg += string.Format(SolTr.Translate("{0} error/s: review log for details."), ErrorData) + "\r\n";    
            }


            return NewRefs;
        }

        /// <summary>
        /// Resolves the class from the reference's ClassId and throws AlfaSolutionException when
        /// the class is unknown or the "name" value is empty; OnUpdateFromExternalRefData catches
        /// both. Whether to create or load is decided from aRef itself; isNew is only passed on to
        /// control audit fields and attribute handling.
        /// </summary>
        protected AlfaReference ImportCreateOrUpdateBasicInstance(AlfaNameValueCollection aData, AlfaReference aRef, bool isNew, List<GenericAttributeTmp> listGenericAtt)
        {
            AlfaClass aClass = cntx.FindClassById(aRef.ClassId);
            string ioMessage = "";

            if (aClass == null)
            {
                ioMessage = SolTr.Translate("Import create [" + aRef.ToString() + "]");
                throw new AlfaSolutionException(ioMessage + ":" + SolTr.Translate("Class not found"));
            }

            ioMessage = SolTr.Translate("Import create " + aClass.Name + " [" + aRef.ToString() + "]");

            if ((string.IsNullOrEmpty(aData["name"])))
            {
                throw new AlfaSolutionException(ioMessage + ":" + SolTr.Translate("The Name attribute is not defined"));
            }
            AlfaInstance inst = null;
            // An empty reference or a negative instance id creates a fresh instance of the class.
            // Any other reference is loaded for update, so a zero id that is not considered empty
            // is treated as an existing object.
            if (AlfaReference.IsNullOrEmpty(aRef) || aRef.InstanceId < 0 )
            {
                inst = cntx.CreateInstance(aClass.Name);
            }
            else
            {
                inst = cntx.GetInstanceForUpdate(aRef);
            }

            // The reference returned is the instance's own, which for a new instance differs from
            // the negative reference in the source row.
            CreateOrUpdateBasicInstance(inst, aData, isNew, listGenericAtt);
            return inst.Reference;
        }

        /// <summary>
        /// Copies the row into anInst property by property, then reconciles generic attributes.
        /// Ordinary properties are validated and written along with their translation columns, the
        /// five audit properties are set from the clock and current user, Unknown-type properties
        /// are resolved as references, and MLString properties are passed over by this loop.
        /// </summary>
        protected void CreateOrUpdateBasicInstance(
            AlfaInstance anInst, 
            AlfaNameValueCollection aData, 
            bool isNew, List<GenericAttributeTmp> genAttList)
        {
            // The caller's culture is cloned and en-US is forced while values are written, so
            // string values are converted the same way whatever the thread's culture is. The
            // finally block restores the clone even when validation throws.
            CultureInfo current = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();

            try
            {
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

                string aClassName = cntx.FindClassById(anInst.ClassId).Name;
                string ioMessage = SolTr.Translate("Import Data " + aClassName);
                

                // The name check is repeated here so that direct callers of this protected method
                // get the same precondition as ImportCreateOrUpdateBasicInstance.
                if ((string.IsNullOrEmpty(aData["name"])))
                {
                    throw new AlfaSolutionException(ioMessage + ":" + SolTr.Translate("The Name attribute is not defined"));
                }

                for (int j = 0; j < anInst.Class.GlobalProperties.Count; j++)
                {
                    string pn = anInst.Class.GlobalProperties[j].Name;
                    // Row keys are lowercase property names; a property with no matching column
                    // passes on whatever the collection returns for a missing key.
                    string pv = aData[pn.ToLower()];
                    
                    if (anInst.Class.GlobalProperties[j].Type != AlfaValueType.Unknown
                            && anInst.Class.GlobalProperties[j].Type != AlfaValueType.MLString)
                    {
                        // The id and four audit columns are never copied from the source row.
                        // Audit values are set locally in the branches below, so they reflect this
                        // import rather than the source.
                        if (pn.ToLower() != "id"
                            && pn.ToLower() != "creation_date"
                            && pn.ToLower() != "last_update"
                            && pn.ToLower() != "creation_user"
                            && pn.ToLower() != "last_update_user")
                        {
                            AlfaProperty prop = anInst.Class.GlobalProperties[j];
                            // An enumeration value may list several items separated by commas, and
                            // each must exist natively in the target enumeration. Example: "A,B"
                            // where B is missing throws. An empty value passes, and a missing
                            // enumeration definition fails every value, empty ones included.
                            if (prop.Type == AlfaValueType.EnumString && !string.IsNullOrEmpty(prop.EnumInfo))
                            {
                                bool enumPropOK = false;

                                AlfaEnum enumsrc = cntx.ModelSource.EnumManager.FindEnum(prop.EnumInfo);
                                if (enumsrc != null)
                                {
                                    if (string.IsNullOrEmpty(pv))
                                    {
                                        enumPropOK = true;
                                    }
                                    else
                                    {
                                        enumPropOK = true;
                                        string[] pvs = pv.Split(',');

                                        if (pvs != null && pvs.Length > 0)
                                        {
                                            for (int jj = 0; jj < pvs.Length; jj++)
                                            {
                                                if (enumsrc.Items.FindByNative(pvs[jj]) == null)
                                                {
                                                    enumPropOK = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!enumPropOK)
                                {

                                    throw new Exception(string.Format(SolTr.Translate("The value {0} for the enumeration cannot be loaded because it does not exist in the target database."), prop.EnumInfo + ":" + pv));
                                }

                            }


                            // Unknown, non-persistent and static properties are silently skipped
                            // inside UpdateProperties.
                            UpdateProperties(anInst, pn, pv);

                            for (int i = 0; i < aData.Count; i++)
                            {
                                // The key must start with the property name and the separator,
                                // so only this property's translation columns are picked up.
                                if (aData.Keys[i].StartsWith(pn.ToLower() + SRCH_ImportRefDataDataSet.aSeparator) &&
                                    aData.Keys[i].EndsWith(SRCH_ImportRefDataDataSet.translatedValSuffix) &&
                                    !aData.Keys[i].EndsWith(SRCH_ImportRefDataDataSet.translatedValTmpSuffix))
                                {
                                    // The column name is split on the separator and must have more
                                    // than two parts ending in the translated-value part. If the
                                    // part before that is the Auto marker, the culture is taken
                                    // from the part before it and auto is set. The AutoExcl marker
                                    // sets excluded and leaves culture at zero. Otherwise the
                                    // culture is the second part. Example: parts name, 7, and the
                                    // translated-value suffix give culture 7. A non-numeric
                                    // culture makes int.Parse throw.
                                    AlfaStrArray colParts = new AlfaStrArray(aData.Keys[i], SRCH_ImportRefDataDataSet.aSeparator);
                                    if (colParts.Count > 2
                                        && colParts[colParts.Count - 1] == SRCH_ImportRefDataDataSet.aSuffixPart_TranslatedVal)
                                    {
                                        bool auto = false;
                                        bool excluded = false;
                                        int culture = 0;

                                        if (colParts[colParts.Count - 2] == SRCH_ImportRefDataDataSet.aSuffixPart_Auto)
                                        {
                                            auto = true;
                                            culture = int.Parse(colParts[colParts.Count - 3]);
                                        } else if (colParts[colParts.Count - 2] == SRCH_ImportRefDataDataSet.aSuffixPart_AutoExcl) {
                                            excluded = true;
                                        } 
                                        else
                                        {
                                            culture = int.Parse(colParts[1]);
                                        }
                                        // The value is read by position i, the same index used for
                                        // the key, so it belongs to the column just matched.
                                        UpdatePropertiesTr(anInst, pn, aData[i], culture, auto, excluded);
                                    }
                                }
                            }
                        }

                        else if (pn.ToLower() == "creation_date" & isNew)
                        {
                            if (aData["refstr"] == anInst.Reference.ToString())
                            {
                                anInst.PutValue(pn, DateTime.Now);
                            }
                        }
                        else if (pn.ToLower() == "last_update")
                        {
                            anInst.PutValue(pn, DateTime.Now);
                        }
                        else if (pn.ToLower() == "creation_user" & isNew)
                        {
                            // The creation user follows the same rule as the creation date: new
                            // instances only, and only when refstr matches the instance reference.
                            string cu = cntx.ModelSource.GetUserTrackingName();
                            if (aData["refstr"] == anInst.Reference.ToString())
                            {
                                anInst.PutValue(pn, cu);
                            }
                        }
                        else if (pn.ToLower() == "last_update_user")
                        {
                            string lu = cntx.ModelSource.GetUserTrackingName();
                            anInst.PutValue(pn, lu);
                        }


                    }
                    else if (anInst.Class.GlobalProperties[j].Type == AlfaValueType.Unknown)
                    {
                        string bRef = anInst.Class.GlobalProperties[j].BackReference;
                        if (string.IsNullOrEmpty(pv))
                        {
                            anInst.ClearValue(pn, false);
                        }
                        else
                        {
                            bool bCanUpdate = false;
                            AlfaReference found = FindObject(pv, null, out bCanUpdate);
                            // A generic attribute cannot be imported without an owner, so an
                            // unresolved Owner aborts this row with an exception instead of
                            // clearing the property.
                            if (anInst.Class.Name == "GenericAttribute" && AlfaReference.IsNullOrEmpty(found) && anInst.Class.GlobalProperties[j].Name == "Owner")
                            {
                                throw new Exception(SolTr.Translate("The generic attribute cannot be created. The owner does not exist for the target object."));

                            }
                            // bCanUpdate is false only when the lookup threw, and then the
                            // property keeps its current value. A lookup that succeeds but finds
                            // nothing clears the value, and for a back-referenced property it also
                            // removes the relation using the empty result.
                            if (bCanUpdate)
                            {
                                if (!AlfaReference.IsNullOrEmpty(found))
                                {
                                    anInst.PutValue(pn, found);

                                    if (!string.IsNullOrEmpty(bRef))
                                    {
                                        // When the property has a back reference, the relation is
                                        // also added on the model source so that both sides stay
                                        // linked.
                                        AddRelationMS(anInst.Reference, pn, found);
                                    }
                                }
                                else
                                {
                                    anInst.ClearValue(pn, false);
                                    if (!string.IsNullOrEmpty(bRef))
                                    {
                                        RemoveRelationMS(anInst.Reference, pn, found);
                                    }

                                }
                            }
                        }
                    }
                }
                // The comparison reloads the instance's current local attributes. A new instance
                // passes a null target list, so every master attribute is created and none is
                // deleted.
                if (GenericAttributesChanged(anInst, genAttList))
                {
                    // get the Generic Attributes for updates
                    List<GenericAttributeTmp> TargetGenAtt = null;
                    if (!isNew)
                    {
                        TargetGenAtt = GetGenericAttribute(anInst.Reference);
                    }
                    UpdateGenericAttributesMasterSource(genAttList, TargetGenAtt, anInst);
                }


            }
            finally 
            { 
                    // The restore runs in finally so an exception from any property above still
                    // leaves the caller's culture in place.
                    Thread.CurrentThread.CurrentCulture = current;
            }
        }

        /// <summary>
        /// Get attribute by name
        /// </summary>
        /// <param name="list"></param>
        /// <param name="att"></param>
        /// <returns></returns>
        public AlfaReference GetGenericAttributeReference(List<GenericAttributeTmp> list, GenericAttributeTmp att)
        {

            AlfaReference aRef = null;
            if (list == null || list.Count == 0 || att == null)
            {
                return aRef;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].gA.Name == att.gA.Name)
                {
                    aRef = list[i].gA.Reference;
                    break;
                }
            }
            return aRef;
        }

        /// <summary>
        /// Look for an attribute by name
        /// </summary>
        /// <param name="list"></param>
        /// <param name="att"></param>
        /// <returns></returns>
        public bool ExistsAttribute(List<GenericAttribute> list, GenericAttribute att)
        {

            bool match = false;
            if (list == null || list.Count == 0)
            {
                return match;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Name == att.Name)
                {
                    match = true; ;
                    break;
                }
            }
            return match;
        }

        /// <summary>
        /// Find a generic attribute with the same name and compare the properties
        /// </summary>
        /// <param name="list"></param>
        /// <param name="att"></param>
        /// <returns></returns>
        public bool GenericAttributesChanged(List<GenericAttributeTmp> list, GenericAttributeTmp att)
        {

            bool changed = false;
            if (list == null || list.Count == 0 || att == null)
            {
                return changed;
            }
            else
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].gA.Name == att.gA.Name)
                    {
                        changed = !GenericAttributeEquals(list[i], att);
                        break;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        ///  Compare generic attributes, group, name and value
        /// </summary>
        /// <param name="att1"></param>
        /// <param name="att"></param>
        /// <returns></returns>
        public bool GenericAttributeEquals(GenericAttributeTmp att1, GenericAttributeTmp att)
        {
            if (att == null && att1 == null)
            {
                return true;
            }
            if (att1.gA.Name != att.gA.Name)
            {
                return false;
            }
            if (att1.gA.Group != att.gA.Group || 
                att1.gA.Value != att.gA.Value || 
                att1.gA.Type != att.gA.Type || 
                TranslationsChanged(att1, att))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Load Attributes from Target
        /// Target delete, create, update
        /// </summary>
        /// <param name="masterAtts"></param>
        /// <param name="targetAtts"></param>
        /// <param name="ownerInst"></param>
        public void UpdateGenericAttributesMasterSource(List<GenericAttributeTmp> masterAtts, List<GenericAttributeTmp> targetAtts, AlfaInstance ownerInst)
        {
            AlfaClass aClass = cntx.ModelSource.FindClassByName("GenericAttribute");
            AlfaClass aClassGOcfgT = cntx.ModelSource.FindClassByName("ALFA_INSTANCE_PROP_CONFIG");
            AlfaClass aClassGOcfgTr = cntx.ModelSource.FindClassByName("ALFA_INSTANCE_VOCABULARY");
            AlfaClass aClassGOcfgTrA = cntx.ModelSource.FindClassByName("ALFA_INSTANCE_VOC_AUTO");

            AlfaInstance aInst = null;

            // Deletion goes straight through the model source by reference, and runs before any
            // creation so a name that exists in both lists is never removed.
            if (targetAtts != null)
            {
                // clean 
                for (int i = 0; i < targetAtts.Count; i++)
                {
                    if (AlfaReference.IsNullOrEmpty(GetGenericAttributeReference(masterAtts, targetAtts[i])))
                    {
                        cntx.ModelSource.DeleteInstance(targetAtts[i].gA.Reference);
                    }

                }
            }
            bool bNew = false;
            if  (masterAtts != null)
            {
                // local or prepopulate the generic attributes
                for (int i = 0; i < masterAtts.Count; i++)
                {
                    // A null reference means the owner has no attribute with this name yet. A new
                    // GenericAttribute is created, linked to the owner and given all four audit
                    // values from the current user and clock.
                    AlfaReference attRef = GetGenericAttributeReference(targetAtts, masterAtts[i]);
                    if (AlfaReference.IsNullOrEmpty(attRef))
                    {
                        //this is new id = -1
                        bNew = true;
                        aInst = cntx.ModelSource.CreateInstance(aClass);

                        aInst.PutValue("Owner", ownerInst.Reference);
                        UpdateProperties(aInst, "Name", masterAtts[i].gA.Name);

                        string cu = cntx.ModelSource.GetUserTrackingName();
                        aInst.PutValue("CREATION_USER", cu);
                        aInst.PutValue("LAST_UPDATE_USER", cu);
                        aInst.PutValue("CREATION_DATE", DateTime.Now);
                        aInst.PutValue("LAST_UPDATE", DateTime.Now);
                    }
                    else
                    {
                        // An existing attribute is skipped entirely when a same-named target
                        // already compares equal, so unchanged attributes get no new audit stamp
                        // and no translation rewrite.
                        bNew = false;
                        if (targetAtts != null)
                        {
                            bool bMatch = false;
                            for (int j = 0; j < targetAtts.Count; j++)
                            {
                                if (masterAtts[i].gA.Name == targetAtts[j].gA.Name &&
                                    GenericAttributeEquals(masterAtts[i], targetAtts[j]))
                                {
                                    bMatch = true;
                                    break;
                                }

                            }
                            if (bMatch)
                            {
                                continue;
                            }
                        }

                        // The attribute is loaded for update by its local reference, and only the
                        // last-update audit pair is refreshed.
                        aInst = cntx.ModelSource.GetInstanceForUpdate(attRef);

                        string lu = cntx.ModelSource.GetUserTrackingName();
                        aInst.PutValue("LAST_UPDATE_USER", lu);
                        aInst.PutValue("LAST_UPDATE", DateTime.Now);
                    }


                    // A usage is created once, when the attribute is created.
                    if (bNew)
                    {
                        AlfaInstance usage = IntegrationConnectionManager.CreateUsageInstance((AlfaContext)cntx, aInst.Reference, SelectedConnection, "", false);
                        usage.PutValue("ExternalID", masterAtts[i].gA.Reference);
                    }


                    // Every master name translation is written per culture with neither the auto
                    // nor the excluded flag; auto settings are rebuilt separately below.
                    for (int ni = 0; ni < masterAtts[i].gA.NameTranslations.Count; ni++)
                    {
                        int culture = masterAtts[i].gA.NameTranslations[ni].CultureID;
                        string aVal = masterAtts[i].gA.NameTranslations[ni].Datum;

                        UpdatePropertiesTr(
                            aInst,
                            "Name",
                            aVal,
                            culture, false, false);
                    }


                    // The enumeration name comes from RawType with the "StringEnum:" prefix
                    // removed. An empty value or "None" is accepted. Every comma-separated item of
                    // any other value must exist natively, otherwise the row fails with an
                    // exception.
                    if (masterAtts[i].gA.Type == AttributeType.StringEnum)
                    {
                        bool enumPropOK = false;

                        string etype = masterAtts[i].gA.RawType.Replace("StringEnum:", "");

                        AlfaEnum enumsrc = cntx.ModelSource.EnumManager.FindEnum(etype);
                        if (enumsrc != null)
                        {
                            if (string.IsNullOrEmpty(masterAtts[i].gA.Value) || masterAtts[i].gA.Value == "None")
                            {
                                enumPropOK = true;
                            }
                            else
                            {
                                enumPropOK = true;
                                string[] pvs = masterAtts[i].gA.Value.Split(',');

                                if (pvs != null && pvs.Length > 0)
                                {
                                    for (int jj = 0; jj < pvs.Length; jj++)
                                    {
                                        if (enumsrc.Items.FindByNative(pvs[jj]) == null)
                                        {
                                            enumPropOK = false;
                                        }
                                    }
                                }
                            }
                        }
                        if (!enumPropOK)
                        {

                            throw new Exception(string.Format(SolTr.Translate("The value {0} for the enumeration cannot be loaded because it does not exist in the target database."), masterAtts[i].gA.RawType.Replace("StringEnum:", "") + ":" + masterAtts[i].gA.Value));

                        }

                    }
                    // Type, Value and Group are written after validation, so a rejected
                    // enumeration leaves them unchanged on an existing attribute.
                    UpdateProperties(aInst, "Type", masterAtts[i].gA.Type);
                    UpdateProperties(aInst, "Value", masterAtts[i].gA.Value);
                    UpdateProperties(aInst, "Group", masterAtts[i].gA.Group);

                    // Update configuration

                        // delete configuration
                        // delete translation
                        // delete translation automated
                        try
                        {
                            // For an existing attribute the stored auto-translation configuration
                            // and the auto records for Name and Value are deleted by direct SQL
                            // before being rebuilt. Exclusions come from excludedAutoTrans, and
                            // autoTranslated entries have the form property|culture. Example:
                            // "Value|7" creates an auto translation of Value for culture 7, and a
                            // non-numeric culture gives 0. Any exception, such as an entry with no
                            // separator, ends this block silently for the attribute.
                            if (!bNew)
                            {
                                RemoveAutoTranslationConfig(attRef);
                                RemoveAutoTranslation(attRef, "Name");
                                RemoveAutoTranslation(attRef, "Value");
                            }
                            if (masterAtts[i].excludedAutoTrans.Contains("Name"))
                            {
                                AlfaTranslationManager.CreateAutoTranslationExcluded(cntx.ModelSource, aInst, "Name");
                            }
                            if (masterAtts[i].excludedAutoTrans.Contains("Value"))
                            {
                                AlfaTranslationManager.CreateAutoTranslationExcluded(cntx.ModelSource, aInst, "Value");
                            }
                            for (int v = 0; v < masterAtts[i].autoTranslated.Count; v++)
                            {
                                string[] autoTr = masterAtts[i].autoTranslated[v].Split('|');
                                int ic = 0;
                                int.TryParse(autoTr[1], out ic);
                                AlfaTranslationManager.CreateAutoTranslation(cntx.ModelSource, aInst, autoTr[0], ic);
                            }
                        } catch (System.Exception)
                        {
                        }
                    
                }
            }
       }
        /// <summary>
        /// Delete from ALFA_INSTANCE_VOC_AUTO instance translation automated
        /// </summary>
        /// <param name="aRef"></param>
        /// <param name="aProp"></param>
        private void RemoveAutoTranslation(AlfaReference aRef, string aProp)
        {
            // Builds a direct DELETE on the auto-translation table for one reference and property.
            // The property name has its quotes doubled, and the reference is rendered with
            // ToSqlString. The statement goes straight to the database and bypasses the instance
            // layer.
            string sqlClean = "DELETE FROM ALFA_INSTANCE_VOC_AUTO" + " WHERE " + 
                "A_REF" + " = " + 
                aRef.ToSqlString() + 
                " AND " + "PROP_NAME" + " = '" + 
                (aProp ?? string.Empty).Replace("'", "''") + "'";
            cntx.ModelSource.ExecuteNativeSqlDirect(sqlClean);
            return;
        }
        /// <summary>
        /// Delete from ALFA_INSTANCE_PROP_CONFIG translation automated configuration
        /// </summary>
        /// <param name="aRef"></param>
        private void RemoveAutoTranslationConfig(AlfaReference aRef)
        {
            // Removes all auto-translation configuration rows for the reference, for every
            // property at once, through a direct statement.
            string sqlClean = "DELETE FROM ALFA_INSTANCE_PROP_CONFIG" + " WHERE " + 
                "INSTANCE_REF" + " = " + 
                aRef.ToSqlString() + " ";

            cntx.ModelSource.ExecuteNativeSqlDirect(sqlClean);
            return;
        }



        /// <summary>
        /// Remove relation
        /// </summary>
        /// <param name="fromRef"></param>
        /// <param name="aPropName"></param>
        /// <param name="toRef"></param>
        public void RemoveRelationMS(AlfaReference fromRef, string aPropName, AlfaReference toRef)
        {
            // Works on the model source, unlike DeleteRelation, which goes through the context and
            // checks for the relation first.
            cntx.ModelSource.RemoveRelation(fromRef, aPropName, toRef);
        }
        /// <summary>
        ///  Add relation
        /// </summary>
        /// <param name="fromRef"></param>
        /// <param name="aPropName"></param>
        /// <param name="toRef"></param>
        public void AddRelationMS(AlfaReference fromRef, string aPropName, AlfaReference toRef)
        {
            // Adds the relation without checking whether it already exists; CreateRelation is the
            // variant that checks.
            cntx.ModelSource.AddRelation(fromRef, aPropName, toRef);
        }

        /// <summary>
        /// Reads the parent's relation data set and adds the child only when no row's reference
        /// array for aRel contains it, so repeated calls add the relation once.
        /// </summary>
        public void CreateRelation(AlfaReference aParentRef, AlfaReference aChidlRef, string aRel)
        {
            AlfaDataSet ds = cntx.GetRelationsDataSet(aParentRef, aRel);
            bool IsExisting = false;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaRefArray refs = (AlfaRefArray)ds.GetValue(i, aRel).Datum;
                if (refs.Contains(aChidlRef))
                {
                    IsExisting = true;
                    break;
                }
            }
            if (!IsExisting)
            {
                cntx.AddRelation(aParentRef, aRel, aChidlRef);
            }
        }
        /// <summary>
        /// Removes the relation only when some row's reference array already contains the child, so
        /// calling it on a missing relation changes nothing.
        /// </summary>
        public void DeleteRelation(AlfaReference aParentRef, AlfaReference aChidlRef, string aRel)
        {
            AlfaDataSet ds = cntx.GetRelationsDataSet(aParentRef, aRel);
            bool IsExisting = false;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaRefArray refs = (AlfaRefArray)ds.GetValue(i, aRel).Datum;
                if (refs.Contains(aChidlRef))
                {
                    IsExisting = true;
                    break;
                }
            }
            if (IsExisting)
            {
                cntx.RemoveRelation(aParentRef, aRel, aChidlRef); ;
            }
        }

        /// <summary>
        /// bCanUpdate separates a failed lookup from one that found nothing. Any exception,
        /// including ReadObjectClass returning null and the indexer then failing, is logged and
        /// gives null with bCanUpdate false. A successful lookup that matched no local object gives
        /// an empty reference with bCanUpdate true.
        /// </summary>
        public AlfaReference FindObject(string aRefStr, string aName, out bool bCanUpdate)
        {
            bCanUpdate = true;
            try
            {
                AlfaReference found = new AlfaReference( ReadObjectClass(aRefStr, aName) ["refstr"] );
                return found;

            } catch (System.Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                LogHelper.WriteInfo(LogSubjects.Import, "On Update from External Ref Data cannot find object " + aRefStr + ": " + ex.Message, "FindObject");

                bCanUpdate = false;
                return null;
            }
        }

        /// <summary>
        /// Delegates to the base client's CallClasses with the given connection reference and class
        /// name.
        /// </summary>
        public string GetClass(AlfaReference aConn, string baseClass)
        {
            return CallClasses(aConn, baseClass);
        }

        /// <summary>
        /// Builds the request body as single-quoted JSON-like text. It always asks for all data
        /// cultures, automated translations and last-update data, and adds profile, class, filters,
        /// refs and offset only when supplied. Example: properties "Name,Code" with search "x" give
        /// FilterTextProperties [{'Name':'x'},{'Code':'x'}]. A token is requested for every call.
        /// </summary>
        public string GetObjects(AlfaRestConnectionInfo aConn, string baseClass, string aSearchProperties, string aSrch, string aRef, int offSet, int limit)
        {
            bool insertEmptyVals = aConn.EmptyValues;
            string aProfile = aConn.Profile;
            string data = "{ ";
            data += " 'EmptyValues': " + "'" + insertEmptyVals.ToString().ToLower() + "' ";
            data += " , 'DataCulture': " + "'" + "ALL" + "' ";
            data += " , 'AutomatedTranslations': " + "'" + "true" + "' ";
            
            if (string.IsNullOrEmpty(aProfile) == false)
            {
                data += " , 'CurrentProfile': " + "'" + aProfile.ToString() + "' ";
            }
            // A limit of zero or less is replaced by the connection's search limit when that is
            // positive; otherwise the value passed in is sent as is.
            if (limit <= 0)
            {
                if (aConn.SearchLimit > 0)
                {
                    limit = aConn.SearchLimit;
                }
            }
            data += ", 'Limit': " + "'" + limit.ToString() + "' ";

            if (string.IsNullOrEmpty(baseClass) == false)
            {
                data += ", 'Class': " + "'" + baseClass + "' ";
            }
            data += ", 'CurrentDataCulture': " + "'" + cntx.ModelSource.CurrentCulture.Name.ToString() + "' ";

            if (string.IsNullOrEmpty(aSrch) == false && string.IsNullOrEmpty(aSearchProperties) == false)
            {
                data += ",'FilterTextProperties':[";
                string[] props = aSearchProperties.Split(',');
                for (int i = 0; i < props.Length; i++)
                {
                    if (i > 0)
                    {
                        data += ",";
                    }
                    data += "{ " + "'" + props[i] + "':" + "'" + aSrch + "'" + "}";
                }
                data += "] ";
            }
            else
            {
                data += ",'FilterTextProperties':[] ";
            }

            if (string.IsNullOrEmpty(aRef) == false)
            {
                data += ", 'Refs': ['" + aRef + "'] ";
            }

            if (offSet > 0)
            {
                data += ", 'Offset': " + "'" + offSet.ToString() + "' ";
            }
            data += ", 'LastUpdate': " + "'" + "true" + "' ";

            data += "}";

            // The token request is built from the connection info, and its token is handed to the
            // objects request; both calls use the connection's proxy.
            AlfaRestClientMethodInfo_GetToken oGetToken = new AlfaRestClientMethodInfo_GetToken(aConn);
            AlfaRestClientMethodInfo_GetObjects aGetObjects = new AlfaRestClientMethodInfo_GetObjects(this.GetToken(oGetToken, "", aConn.Proxy, true));
            string ret = this.MakeRequest(aGetObjects, data, "", aConn.Proxy, true);
            return ret;

        }

        /// <summary>
        /// Requests class definitions by name only, passing "names=" plus baseClass as the query
        /// string with an empty body.
        /// </summary>
        public string GetClass(AlfaRestConnectionInfo aConn, string baseClass, string aSrch, string aRef, int offSet, int limit)
        {
            AlfaRestClientMethodInfo_GetToken oGetToken = new AlfaRestClientMethodInfo_GetToken(aConn);
            AlfaRestClientMethodInfo_GetClasses aGetClasses = new AlfaRestClientMethodInfo_GetClasses(this.GetToken(oGetToken, "", aConn.Proxy, true));
            string ret = this.MakeRequest(aGetClasses, "", "names=" + baseClass, aConn.Proxy, true);
            return ret;

        }

        /// <summary>
        /// Get the generic attributes associated the reference object
        /// </summary>
        /// <param name="anObjRef"></param>
        /// <returns></returns>
        public List<GenericAttributeTmp> GetGenericAttribute(AlfaReference anObjRef)
        {
            List<GenericAttributeTmp> genAtt = new List<GenericAttributeTmp>();

            AlfaIntArray dataCultures = cntx.ModelSource.MultiCultureManager.DataCultures;

            // The owner is matched by its ToRefString form inside quotes.
            string sql = "SELECT {0} FROM GENERICATTRIBUTE WHERE OWNER = '{1}'";

            string cols = "REFSTR, A_TYPE, A_VALUE, A_GROUP, NAME";
            for (int c = 0; c < dataCultures.Count; c++)
            {
                cols = cols + ", " + "NAME_" + dataCultures[c].ToString(CultureInfo.InvariantCulture);
            }
            sql = string.Format(sql, cols, anObjRef.ToRefString());
            AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
            for (int i = 0; i < ds.Count; i++)
            {

                AlfaReference aRef =  ds.GetReference(i, "REFSTR");
                string aName = ds.GetString(i, "NAME");
                string aType = ds.GetString(i, "A_TYPE");
                string aValue = ds.GetString(i, "A_VALUE");
                string aGroup = ds.GetString(i, "A_GROUP");

                GenericAttributeTmp preAtt = new GenericAttributeTmp();
                GenericAttribute att = new GenericAttribute(aName);
                att.Reference = aRef;
                att.SetType(aType);
                att.Value = aValue;
                att.Group = aGroup;

                if (dataCultures.Count > 0)
                {
                    AlfaTrValueArray translations = new AlfaTrValueArray();
                    foreach (int aCulture in dataCultures)
                    {
                        string colname = "NAME" + "_" + aCulture.ToString(CultureInfo.InvariantCulture);
                        string transVal = ds.GetString(i, colname);
                        if (string.IsNullOrEmpty(transVal) == false)
                        {
                            AlfaTrValue aTrans = new AlfaTrValue(transVal, aCulture);
                            translations.Add(aTrans);
                        }
                        if (AlfaTranslationManager.IsAutomatedValue(cntx.ModelSource, aRef, "Name", aCulture, "plain"))
                        {
                            preAtt.autoTranslated.Add("Name" + "|" + aCulture.ToString());
                        }
                        if (AlfaTranslationManager.IsAutomatedValue(cntx.ModelSource, aRef, "Value", aCulture, "plain"))
                        {
                            preAtt.autoTranslated.Add("Value" + "|" + aCulture.ToString());
                        }
                    }
                    if (!AlfaTranslationManager.IsInstancePropertyAutoTranslatable(cntx.ModelSource, aRef, "Name"))
                    {
                        preAtt.excludedAutoTrans.Add("Name");
                    }
                    if (!AlfaTranslationManager.IsInstancePropertyAutoTranslatable(cntx.ModelSource, aRef, "Value"))
                    {
                        preAtt.excludedAutoTrans.Add("Value");
                    }
                    att.NameTranslations = translations;
                }
                preAtt.gA = att;
                genAtt.Add(preAtt);
            }

            return genAtt;
        }

        /// <summary>
        /// Both lists empty means no change, and exactly one empty means a change. Otherwise every
        /// incoming attribute needs a same-named local attribute that compares equal. Extra local
        /// attributes do not count. Example: incoming [A] against local [A, B] with equal A reports
        /// no change, even though UpdateGenericAttributesMasterSource would delete B.
        /// </summary>
        public bool GenericAttributesChanged(AlfaInstance anInst, List<GenericAttributeTmp> genAttList)
        {
            List<GenericAttributeTmp> oLst = GetGenericAttribute(anInst.Reference);

            if ((genAttList == null || genAttList.Count == 0)
                && (oLst == null || oLst.Count == 0))/* both empty */
            {
                return false;
            }
            if ((genAttList == null || genAttList.Count == 0) 
                && (oLst != null && oLst.Count > 0)) /* list null, gen att not */
            {
                return true;
            }
            if ((oLst == null || oLst.Count == 0) && /* gen att null, list not */
                    (genAttList != null && genAttList.Count > 0))
            {
                return true;
            }

            bool bret = false;

            for (int i = 0; i < genAttList.Count; i++)
            {
                GenericAttributeTmp aAtt = genAttList[i];
                bool match = false;
                for (int j = 0; j < oLst.Count; j++)
                {
                    GenericAttributeTmp tAtt =  oLst[j];
                    if (tAtt.gA.Name == aAtt.gA.Name)
                    {
                        if (GenericAttributeEquals(tAtt, aAtt))
                        {
                            match = true;
                            break;
                        } 
                        else
                        {
                            match = false;
                            break;
                        }
                    } 
                }
                if (match == false)
                {
                    bret = true;
                    break;
                }
            }
            return bret;
        }

        /// <summary>
        /// Both auto-translation lists are sorted in place. Except checks one direction only, so
        /// auto or excluded entries found in att1 but missing from att2 count as a change while
        /// extras in att2 do not. Name translations follow the same one-way rule once both are
        /// non-empty. Example: att1 {7:"a"} against att2 {7:"a", 9:"b"} reports no change.
        /// </summary>
        public bool TranslationsChanged(GenericAttributeTmp att1, GenericAttributeTmp att2)
        {
            AlfaTrValueArray oLst = att1.gA.NameTranslations;
            AlfaTrValueArray oLst2 = att2.gA.NameTranslations;
            att1.autoTranslated.Sort();
            att2.autoTranslated.Sort();
            if (att1.autoTranslated.Except(att2.autoTranslated).Any())
            {
                return true;
            }
            att1.excludedAutoTrans.Sort();
            att2.excludedAutoTrans.Sort();
            if (att1.excludedAutoTrans.Except(att2.excludedAutoTrans).Any())
            {
                return true;
            }

            if ((oLst == null || oLst.Count == 0)
                && (oLst2 == null || oLst2.Count == 0))/* both empty */
            {
                return false;
            }
            if ((oLst == null || oLst.Count == 0) && /* translation null, list not */
                    (oLst2 != null && oLst2.Count > 0))
            {
                return true;
            }
            if ((oLst2 == null || oLst2.Count == 0) && /* list null, translation not */
                    (oLst != null && oLst.Count > 0))
            {
                return true;
            }

            bool bret = false;

            for (int i = 0; i < oLst.Count; i++)
            {
                AlfaTrValue aAtt = oLst[i];
                bool match = false;
                for (int j = 0; j < oLst2.Count; j++)
                {
                    AlfaTrValue tAtt = oLst2[j];
                    if (tAtt.Datum == aAtt.Datum && tAtt.CultureID == aAtt.CultureID)
                    {
                        match = true;
                        break;
                    }
                }
                if (match == false)
                {
                    bret = true;
                    break;
                }
            }
            return bret;
        }

        /// <summary>
        /// Find integration connection usage objects by the external id attribute
        /// </summary>
        /// <param name="aCntx">Briritor context</param>
        /// <param name="externalId">The External ID</param>
        /// <returns>IntegrationConnectionUsageArray  that look for connection usage definition for a given external id</returns>
        public static IntegrationConnectionUsageArray GetObjectConnectionsByExternalID(AlfaContext aCntx, string externalId)
        {
            // The external id has its quotes doubled.
            AlfaSql sql = new AlfaSql("IntegrationConnectionUsage",
                "Object,Connection,ExternalID", "");
            sql.Where = "(" + "ExternalID" + " = '" + (externalId ?? string.Empty).Replace("'", "''") + "')";

            AlfaDataSet srch = aCntx.GetDataSet(sql);
            IntegrationConnectionUsageArray ret = new IntegrationConnectionUsageArray(srch.Count);

            for (int i = 0; i < srch.Count; i++)
            {
                IntegrationConnectionUsage u = new IntegrationConnectionUsage();
                u.Reference = srch[i].Reference;
                u.Object = srch.GetReference(i, "Object");
                u.Connection = srch.GetReference(i, "Connection");
                u.ConnectionClass = aCntx.GetClassName(u.Connection);
                u.ExternalID = srch.GetString(i, "ExternalID");
                ret.Add(u);
            }

            return ret;

        }

        /// <summary>
        /// Find an Briritor instance looking for the class unique index 
        /// For each index, tries to find an briritor object using the property values provided.
        /// If found, returns the briritor REFSTR.
        /// </summary>
        /// <param name="aClassName"></param>
        /// <param name="aDS"></param>
        /// <param name="aRow"></param>
        /// <param name="fromRef"></param>
        /// <returns></returns>
        public AlfaReference FindBriritorInstanceByUniqueIndexes(string aClassName, AlfaDataSet aDS, int aRow, out AlfaReference fromRef)
        {
            AlfaReference ret = null;
            bool bret = false;
            fromRef = null;

            try
            {
                // look by ExternalId attribute
                if (aClassName == "GenericAttribute")
                {
                    IntegrationConnectionUsageArray usage = GetObjectConnectionsByExternalID((AlfaContext)cntx, aDS.GetString(aRow, "RefStr"));
                    AlfaReference xInPMS = AlfaReference.Empty;
                    fromRef = AlfaReference.Empty;

                    if (usage != null)
                    {
                        for (int i = 0; i < usage.Count; i++)
                        {
                            // If no usage matches SelectedConnection, the loop ends with the last
                            // usage's object and connection. With no usages, both stay Empty.
                            xInPMS = usage[i].Object;
                            fromRef = usage[i].Connection;
                            if (fromRef.ToString() == SelectedConnection.ToString())
                            {
                                break;
                            }
                        }
                    }
                    ret = xInPMS;
                    bret = true;
                }
                if (!bret)
                {
                    AlfaClass oclass = cntx.FindClassByName(aClassName);
                    int indt = 0;
                    for (int i = 0; i < oclass.Keys.Count; i++)
                    {
                        AlfaClassKey cKey = oclass.Keys[i];
                        string sql = "";

                        if (cKey.Unique == true)
                        {
                            // Keys whose upper-cased name starts with CLASS_KEY are skipped and do
                            // not count toward indt.
                            if (!cKey.Name.ToUpper().StartsWith("CLASS_KEY"))
                            {
                                indt++;
                                // UNIQUE CONSTRAINT
                                string[] aUniqueIndex_Props = cKey.Properties.Split(',');
                                sql = "";
                                if (aUniqueIndex_Props.Length > 0)
                                {
                                    sql = "SELECT * FROM " + oclass.TechName + " WHERE 1 = 1 ";
                                }
                                for (int j = 0; j < aUniqueIndex_Props.Length; j++)
                                {
                                    for (int ii = 0; ii < oclass.GlobalProperties.Count; ii++)
                                    {
                                        AlfaProperty aProp = oclass.GlobalProperties[ii];
                                        if (aProp.Name == aUniqueIndex_Props[j])
                                        {
                                            for (int jj = 0; jj < aDS.Columns.Count; jj++)
                                            {
                                                // Columns are matched to properties ignoring case
                                                // and underscores, so a column "ext_code" feeds the
                                                // property "ExtCode". Key properties with no
                                                // matching column add no condition.
                                                if (aDS.Columns[jj].ToLower().Replace("_", "") == aProp.Name.ToLower().Replace("_", ""))
                                                {
                                                    string aVal = aDS.GetString(aRow, aDS.Columns[jj]);
                                                    if (string.IsNullOrEmpty(aVal) == false)
                                                    {
                                                        aVal = aVal.Replace("'", "''");
                                                    }

                                                    // An empty row value matches only NULL in the
                                                    // database, not an empty string.
                                                    if (string.IsNullOrEmpty(aVal) == false)
                                                    {
                                                        sql += "AND " + aProp.TechName + " = '" + aVal + "'";
                                                    }
                                                    else
                                                    {
                                                        sql += "AND " + aProp.TechName + " IS NULL ";
                                                    }
                                                    break;
                                                }
                                            } //for
                                        }
                                    }
                                }
                            }
                            // Skipped CLASS_KEY keys leave sql empty and move on to the next key.
                            if (string.IsNullOrEmpty(sql))
                            {
                                continue;
                            }
                            AlfaNativeSql nsql = new AlfaNativeSql(sql);
                            AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(nsql);
                            ds.RemoveDuplications();
                            // The first key that produces a query decides the result; no other key
                            // is tried. No rows gives an empty reference, and otherwise the first
                            // row's REFSTR is returned.
                            if (ds == null || ds.Count == 0)
                            {
                                ret = AlfaReference.Empty;
                                bret = true;
                                break;
                            }
                            // validate the connection
                            IntegrationConnectionUsageArray foundUsage =
                                IntegrationConnectionManager.GetObjectConnections((AlfaContext)cntx, ds.GetReference(0, "REFSTR"), "Briritor_DBConnection");
                            // fromRef becomes SelectedConnection when any usage matches it,
                            // otherwise the last other connection found. With no usages it keeps
                            // its earlier value.
                            if (foundUsage != null)
                            {
                                bool validConnection = true;
                                for (int j = 0; j < foundUsage.Count; j++)
                                {
                                    if (foundUsage[j].Connection.ToString() == SelectedConnection.ToString())
                                    {
                                        validConnection = false;
                                    }
                                    else
                                    {
                                        fromRef = foundUsage[j].Connection;
                                    }
                                }
                                if(!validConnection)
                                {
                                    fromRef = SelectedConnection;
                                }

                            }
                            AlfaReference aRef = ds.GetReference(0, "REFSTR");
                            AlfaClass dbConnection = cntx.FindClassByName("Briritor_DBConnection");
                            // When the found object's generic attributes were imported from a
                            // connection other than fromRef, fromRef is replaced by a reference of
                            // the DB connection class with instance id -1 and the last argument 0.
                            if (!GenericAttFromSameConnection(aRef, fromRef))
                            {
                                fromRef = new AlfaReference(dbConnection.Id, -1, 0);
                            }
                            ret = aRef;
                            bret = true;
                            break;
                        } // indexes
                    }
                    // indt counts qualifying unique keys. Zero means the class has none, so the
                    // name search decides instead.
                    if (indt == 0)
                    {
                        // search criteria according with the object type
                        ret = FindBriritorInstance(aClassName, aDS, aRow, out fromRef);
                        bret = true;
                    }
                } //!bret
                
                if (bret)
                {
                    return ret;
                }
                else
                {
                    return FindBriritorInstance(aClassName, aDS, aRow, out fromRef);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                return FindBriritorInstance(aClassName, aDS, aRow, out fromRef);
            }
        }
        /// <summary>
        /// Searches the class table, named as the upper-cased class name, by NAME with quotes
        /// doubled. VendorProduct also matches version and vendor; an empty input uses the same
        /// default inside ISNULL, so it matches rows where the column is null or holds that
        /// default. It takes the first row and sets fromRef by the same rules as the unique-key
        /// search.
        /// </summary>
        public AlfaReference FindBriritorInstance(string aClassName, AlfaDataSet ds, int i, out AlfaReference fromRef)
        {
            string sql = "";
            fromRef = null;
            // search criteria according with the object type
            AlfaReference firefRef = ds[i].Reference;
            string aName = ds.GetString(i, "name");
            if (string.IsNullOrEmpty(aName) == false)
            {
                aName = aName.Replace("'", "''");
            }
            // send to basic search
            StringBuilder sqlBulder = new StringBuilder();
            sqlBulder.Append(string.Format(" NAME LIKE '{0}' ", aName));

            if (aClassName == "VendorProduct")
            {
                // find specific properties for object type
                string avendor = ds.GetString(i, "vendor");
                if (string.IsNullOrEmpty(avendor))
                {
                    avendor = "0-0-0";
                }
                string aversion = ds.GetString(i, "version");
                if (string.IsNullOrEmpty(aversion))
                {
                    aversion = "0";
                }
                sql = sqlBulder.ToString();
                sql += string.Format(" AND ISNULL(VERSION,'0') LIKE '{0}' ", aversion.Replace("'", "''"));
                sql += string.Format(" AND ISNULL(VENDOR,'0-0-0') LIKE '{0}' ", avendor.Replace("'", "''"));
            }
            else
            {
                sql = sqlBulder.ToString();
            }
            // find the object
            AlfaNativeSql aSql = new AlfaNativeSql(
                "SELECT REFSTR, NULL BRIRITOR_DBCONNECTION" +
                " FROM " + aClassName.ToUpper() + " WHERE " + sql);
            AlfaDataSet srches = cntx.ModelSource.GetDataSetSql(aSql);
            
            // No match returns an empty reference and leaves fromRef null.
            if (srches == null || srches.Count == 0)
            {
                return AlfaReference.Empty;
            }
            // validate if the object the source object and connection
            IntegrationConnectionUsageArray foundUsage =
                IntegrationConnectionManager.GetObjectConnections((AlfaContext)cntx, srches.GetReference(0, "REFSTR"), "Briritor_DBConnection");
            if (foundUsage != null)
            {
                bool validConnection = true;
                for (int j = 0; j < foundUsage.Count; j++)
                {
                    if (foundUsage[j].Connection.ToString() == SelectedConnection.ToString())
                    {
                        validConnection = false;
                    }
                    else
                    {
                        fromRef = foundUsage[j].Connection;
                    }
                }
                if (!validConnection)
                {
                    fromRef = SelectedConnection;
                }

            }

            AlfaReference aRef = srches.GetReference(0, "REFSTR");
            AlfaClass dbConnection = cntx.FindClassByName("Briritor_DBConnection");
            if (!GenericAttFromSameConnection(aRef, fromRef))
            {
                fromRef = new AlfaReference(dbConnection.Id, -1, 0);
            }
            return aRef;
        }
        /// <summary>
        /// Loads the owner's generic attributes and stops at the first attribute with at least one
        /// connection usage. The result is true when any of that attribute's usages equals aConn,
        /// and false otherwise. A null aConn is false in that case. It is true when no attribute
        /// has any usage.
        /// </summary>
        public bool GenericAttFromSameConnection(AlfaReference ownerRef, AlfaReference aConn)
        {
            List<GenericAttributeTmp> TargetGenAtt = GetGenericAttribute(ownerRef);
            if (TargetGenAtt == null)
            {
                // null not relevant
                return true;
            }
            bool found = false;
            bool headerFromSameConn = false;
            for (int j = 0; j < TargetGenAtt.Count; j++)
            {
                IntegrationConnectionUsageArray foundUsage =
                    IntegrationConnectionManager.GetObjectConnections((AlfaContext)cntx, TargetGenAtt[j].gA.Reference, "Briritor_DBConnection");
                if (foundUsage != null)
                {
                    
                    for (int k = 0; k < foundUsage.Count; k++)
                    {
                        if (aConn != null && foundUsage[k].Connection.ToString() == aConn.ToString())
                        {
                            found = true;
                            headerFromSameConn = true;
                            break;
                        }
                        else
                        {
                            headerFromSameConn = false;
                            found = true;
                        }
                    }
                }
                if (found)
                    break;
            }
            if (found)
            {
                return headerFromSameConn;
            }
            return true;
        }
        /// <summary>
        /// Asks the selected connection's REST service for the object by reference and name. It
        /// expects exactly one top-level result and takes the first child of its first child as the
        /// object. Values are copied under lowercase global property names into a collection and a
        /// one-row data set, which is resolved to a local reference stored under "refstr".
        /// Unexpected or empty JSON returns null, which FindObject treats as a failed lookup.
        /// </summary>
        public AlfaNameValueCollection ReadObjectClass(string aRef, string aName)
        {
            AlfaClass aClass = cntx.FindClassById(new AlfaReference(aRef).ClassId);
            string aClassName = "";
            if (aClass != null)
            {
                aClassName = aClass.Name;
            }
            AlfaRestConnectionInfo aConn = FindAlfaRestConnection(this.SelectedConnection);

            string retjson1 = GetObjects(aConn, aClassName, "Name", aName, aRef, 0, 0);

            if (string.IsNullOrEmpty(retjson1))
            {
                return null;
            }

            AlfaJsonObjectArray data1 = new AlfaJsonObjectArray();
            data1.ReadJson(retjson1);

            if (data1.Count != 1)
            {
                return null;
            }

            AlfaJsonObject res = data1[0];
            if (res.Children == null)
            {
                return null;
            }

            AlfaJsonObject found = res.Children[0];
            found = found.Children[0];

            AlfaDataSet ds = new AlfaDataSet();
            AlfaStrArray keyCol = new AlfaStrArray("");

            for (int j = 0; j < aClass.GlobalProperties.Count; j++)
            {
                string pn = aClass.GlobalProperties[j].Name;
                keyCol.Add(pn.ToLower());
                // Every column is typed EnumString, so values travel as text into
                // FindBriritorInstanceByUniqueIndexes.
                ds.AddColumn(pn.ToLower(), AlfaValueType.EnumString, false);
            }
            ds.InsertRow(0);
            AlfaNameValueCollection aDataCol = new AlfaNameValueCollection();
            for (int j = 0; j < keyCol.Count; j++)
            {
                string pv = found.Attributes[keyCol[j]];

                if (pv != null)
                {
                    aDataCol[keyCol[j]] = pv;                    
                    ds.PutValue(ds.Count - 1, keyCol[j], pv);
                }
            }

            AlfaReference aFromRef = null;
            AlfaReference obj = FindBriritorInstanceByUniqueIndexes(aClassName, ds, 0, out aFromRef);
            aDataCol["refstr"] = obj.ToString();

            return aDataCol;
        }

        /// <summary>
        /// Hidden classes are not queried remotely; they get a single row describing a String
        /// property called Name. Otherwise the class is read over REST. Each JSON node named
        /// "Properties" becomes one row, and columns are added the first time an attribute key
        /// appears. Empty or unexpected JSON returns the data set as built so far.
        /// </summary>
        public AlfaDataSet ReadClassDefinition(AlfaRestConnectionInfo alfaConn, string aName)
        {
            AlfaDataSet ds = new AlfaDataSet();

            AlfaClass aClass = cntx.FindClassByName(aName);
            AlfaNameValueCollection aDataCol = new AlfaNameValueCollection();
            string aClassName = "";
            if (aClass != null)
            {
                aClassName = aClass.Name;
            }

            if (aClass.Visibility == Visibility.Hidden) {
                ds.InsertRow(ds.Count);
                ds.AddColumn("Name", AlfaValueType.EnumString, false);
                ds.AddColumn("Type", AlfaValueType.EnumString, false);
                ds.PutValue(ds.Count - 1, "Name", "Name");
                ds.PutValue(ds.Count - 1, "Type", "String");
                return ds;

            }

            string retjson1 = GetClass(alfaConn, aClassName, "", "", 0, 0);

            if (string.IsNullOrEmpty(retjson1))
            {
                return ds;
            }
            AlfaJsonObjectArray data1 = new AlfaJsonObjectArray();

            data1.ReadJson(retjson1);

            if (data1.Count != 1)
            {
                return ds;
            }

            AlfaJsonObject res = data1[0];
            if (res.Children == null)
            {
                return ds;
            }

            if (res.Children.Count > 0)
            {
                int j = 0;
                AlfaJsonObject aClassProps = res.Children[j];

                // Traversal starts with the first child itself and then visits that child's own
                // children in order, so the first child becomes a row too if it is named
                // Properties.
                AlfaJsonObject found = res.Children[j];
                int i = 0;
                while (found != null)
                {
                    if (found.Name == "Properties")
                    {
                        ds.InsertRow(ds.Count);
                        foreach (string key in found.Attributes.Keys)
                        {
                            if (ds.Columns.Contains(key) == false)
                            {
                                ds.AddColumn(key, AlfaValueType.EnumString, false);
                            }
                            ds.PutValue(ds.Count - 1, key, found.Attributes[key]);
                        }
                    }
                    if (i < aClassProps.Children.Count)
                    {
                        found = aClassProps.Children[i];
                        i += 1;
                    } else
                    {
                        found = null;
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Properties that do not exist, are not persistent or are static are silently ignored. The
        /// value is passed as an object to the REST model source with an empty last argument.
        /// </summary>
        private void UpdateProperties(AlfaInstance anInst, string aPropName, object aVal)
        {
            AlfaProperty aProp = anInst.Class.GetProperty(aPropName);

            if (aProp == null || aProp.IsPersistent == false || aProp.IsStatic == true)
            {
                return;
            }

            rest.PutInstanceValue(anInst, aProp, aVal, "");
        }

        /// <summary>
        /// The translation is written for the given culture, then the property is marked
        /// auto-translated for that culture or excluded from auto translation. Auto wins when both
        /// flags are set, and neither flag leaves the configuration as it is.
        /// </summary>
        private void UpdatePropertiesTr(AlfaInstance anInst, string aPropName, string aTransVal, int iCulture, bool isAuto, bool isExcluded)
        {
            AlfaProperty aProp = anInst.Class.GetProperty(aPropName);

            if (aProp == null || aProp.IsPersistent == false || aProp.IsStatic == true)
            {
                return;
            }

            rest.PutInstanceValueTranslation(anInst, aProp, aTransVal, iCulture);
            if (isAuto)
            {
                AlfaTranslationManager.CreateAutoTranslation(cntx.ModelSource, anInst, aProp.Name, iCulture);
            } else if (isExcluded)
            {
                AlfaTranslationManager.CreateAutoTranslationExcluded(cntx.ModelSource, anInst, aProp.Name);
            }
        }
    }
}
