/*
 * Compares the current values of monitored objects and their context objects with an earlier
 * snapshot, and collects the differences as MonitorObjectChanges entries in mocArray.
 * GetMonitorObjectChanges reads the copy records of this monitor, loads current data through
 * sm.GetData, and loads a second data set for the same objects with AuditTime set to the last
 * execution time. It then sorts each object's differences into changed values or into new, updated
 * and removed context objects. When LastExecution is not set, it hands over to
 * LastUseOfOldVersion_GetMonitorObjectChanges, which reads the earlier state from the ContentCopy
 * XML of each copy record instead. Both methods do their work inside one transaction and clear
 * mocArray when it is not committed. The remaining overrides supply the monitor class name, the
 * text template name and the ChangedValues template field.
 */
using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using System;

namespace GaldaTo
{
    [AlfaClass("ClassHandler")]
    public class ObjectActivityMonitorJob : ObjectMonitorJob
    {
        public ObjectActivityMonitorJob()
            : base()
        {
        }

        /// <summary>
        /// Builds one MonitorObjectChanges per monitored object that has differences. Each entry
        /// holds either the changed property values of the object itself or, keyed by the context
        /// caption, lists of new, updated and removed context objects.
        /// </summary>
        protected override void GetMonitorObjectChanges()
        {
            // A LastExecution equal to DateTime.MinValue means there is no time to pass as
            // AuditTime, so the XML based comparison is used instead and this method stops.
            DateTime lastExecutionTime = Cntx.GetDateTimeValue(monitorInst, "LastExecution");
            if (lastExecutionTime == DateTime.MinValue)
            {
                this.LastUseOfOldVersion_GetMonitorObjectChanges();
                return;
            }

            // The monitored property list and the Properties filter of the monitor instance are
            // combined into the property set to compare; an empty result at either step ends the
            // method before any transaction starts.
            string propertyList = StateMonitor.GetMonitoredProperties(Cntx, sm.ContextClassName, sm.ContextDef.Properties)
                                              .ToCommaString();
            if (propertyList == "")
                return;

            // Filter according to monitor properties property.
            // If property list is empty, take the maximum list.
            string str = Cntx.GetStrValue(monitorInst, "Properties");
            // A non-empty Properties value is narrowed by GetPropertiesIntersection against the
            // monitored list; an empty value selects the whole monitored list.
            if (str != "")
                str = StateMonitor.GetPropertiesIntersection(str, propertyList);
            else
                str = propertyList;
            if (str == "")
                return;

            // selectedProperties holds the plain names used as keys in Values, and
            // selectedQSPropArray holds the qualified column names. The loops below read both with
            // the same index, so the two arrays must keep the same length and order.
            AlfaStrArray selectedProperties = StateMonitor.CheckValidProperties(Cntx, sm.ContextClassName, str);
            AlfaStrArray selectedQSPropArray = sm.GetQualifiedArray(sm.ContextClassName, selectedProperties);

            // Start Transaction because of 'fake' update record in LastExecution() so that no three updates follow each other in txFile.
            bool bSuccess = false;
            // Every return inside the try leaves bSuccess false, so the finally ends the
            // transaction with false and the code after it clears mocArray.
            Cntx.StartTransaction();
            try
            {
                // Get copy records of monitor instance.
                AlfaSql alSql = new AlfaSql("MonitorObjectCopy", "Object", "");
                // Selects the copy records whose Monitor column contains the string form of
                // monitorRef; only their Object column is read.
                string where = "Monitor Contains '" + monitorRef.ToString() + "'";
                alSql.Where = where;
                AlfaDataSet copyDs = Cntx.GetDataSet(alSql);
                // Empty references and repeated references are dropped before the query condition
                // is built. With no references left, there is nothing to compare and the method
                // returns.
                AlfaRefArray refsWithCopyRecord = copyDs.GetColumnRefArray("Object");
                refsWithCopyRecord.RemoveEmpty();
                refsWithCopyRecord.RemoveDuplications();
                if (refsWithCopyRecord.Count == 0)
                    return;

                // The context columns are the context show properties plus the qualified names of
                // the full monitored list, not only the filtered selection, so both data sets
                // carry every column the comparison may read.
                AlfaStrArray contextData = new AlfaStrArray(sm.ContextShowProps);
                contextData.Adjoin(sm.GetQualifiedArray(sm.ContextClassName, propertyList));

                var data = new StateMonitorDataInfo()
                                      {
                                          ObjectShowProperties = sm.ObjectShowProps.ToCommaString(),
                                          ContextShowProperties = contextData.ToCommaString()
                                      };
                // Both queries below use this condition because the same data object is reused;
                // only AuditTime changes between them.
                string getWhere = sm.GetObjectsWhere(refsWithCopyRecord);
                data.Where = getWhere;

                // The first call fills data.DataSet with the current rows; errors are logged and
                // end the method without committing.
                sm.GetData(data);
                if (sm.ErrorState.IsError)
                {
                    Cntx.LogWriter.WriteError(sm.ErrorState.Message);
                    return;
                }
                // No current rows means no comparison, so SetLastExecution is not reached.
                if (AlfaDataSet.IsNullOrEmpty(data.DataSet))
                {
                    return;
                }
                // SetLastExecution runs inside the transaction, so its update is committed only
                // when the whole loop finishes and bSuccess is set.
                SetLastExecution();
                AlfaDataSet curDs = data.DataSet;
                // The empty copy is a per-object buffer. Rows of the current data that match one
                // copy record are added to it, and it is cleared again at the end of each
                // iteration.
                AlfaDataSet copyObjectsDs = curDs.CreateEmptyCopy(false);  // no copy values, no ValueMgr.

                // DataSet is reset so that the second call returns a new set; AuditTime set to the
                // last execution time yields the rows that this comparison treats as the earlier
                // state.
                data.DataSet = null;
                data.AuditTime = lastExecutionTime;
                sm.GetData(data);
                if (sm.ErrorState.IsError)
                {
                    Cntx.LogWriter.WriteError(sm.ErrorState.Message);
                    return;
                }
                // A null audit set ends the method inside the try, so the transaction is ended
                // without commit, although SetLastExecution has already run.
                var auditDs = data.DataSet;
                if (auditDs == null)
                    return;
                // Second per-object buffer, for the audit rows of the current copy record, cleared
                // together with copyObjectsDs.
                AlfaDataSet auditObjectsDs = auditDs.CreateEmptyCopy(false);

                AlfaStrArray ctxImgProps = sm.ContextImageProps;
                string imageProps = ctxImgProps.ToCommaString();

                // Iterates over the copy records themselves, not over the de-duplicated reference
                // array, and skips records with an empty Object reference.
                for (int i = 0; i < copyDs.Count; ++i)
                {
                    AlfaReference objRef = copyDs[i].Reference;
                    AlfaReference itemRef = copyDs.GetReference(i, "Object");
                    if (itemRef.IsEmpty)
                        continue;
                    // Gathers the rows whose qualified RefStr column equals the string form of
                    // itemRef, once from the current data and once from the audit data, into the
                    // two buffers.
                    AlfaDataSetRowArray copyObjectRows = curDs.FindRowsByValue(sm.GetObjectQualifiedProperty("RefStr"), itemRef.ToString());
                    for (int j = 0; j < copyObjectRows.Count; j++)
                        copyObjectsDs.Rows.Add(copyObjectRows[j]);
                    AlfaDataSetRowArray auditObjectRows = auditDs.FindRowsByValue(sm.GetObjectQualifiedProperty("RefStr"), itemRef.ToString());
                    for (int j = 0; j < auditObjectRows.Count; j++)
                        auditObjectsDs.Rows.Add(auditObjectRows[j]);
                    MonitorObjectChanges objectMoc = null;

                    // Exactly one current row, and that row is the monitored object itself, means
                    // there is no separate context. Only that object's selected properties are
                    // compared. Any other case, including zero rows, uses the new, updated and
                    // removed branch.
                    if (copyObjectsDs.Count == 1 && copyObjectsDs[0].Reference.Equals(itemRef))
                    {
                        // Only one object in source context. Only compare this objects' properties without audit records.
                        int j = auditObjectsDs.Rows.IndexOf(itemRef);
                        if (j == -1)
                        {
                            copyObjectsDs.Rows.Clear();
                            auditObjectsDs.Rows.Clear();
                            continue;
                        }

                        // For example, with selected properties Status and Owner where only Status
                        // differs, objectMoc gets a single Values entry, Status mapped to the
                        // current value.
                        for (int k = 0; k < selectedQSPropArray.Count; ++k)
                        {
                            string qsValueName = selectedQSPropArray[k];
                            string valueName = selectedProperties[k];
                            AlfaValue newValue = copyObjectsDs.GetValue(0, qsValueName);
                            AlfaValue oldValue = auditObjectsDs.GetValue(j, qsValueName);
                            if (newValue.Equals(oldValue))
                                continue;

                            // The entry is created only on the first differing value, so an object
                            // without differences adds nothing to mocArray.
                            if (objectMoc == null)
                            {
                                objectMoc = new MonitorObjectChanges(itemRef);
                                objectMoc.Id = sm.GetObjectId(copyObjectsDs, 0);
                                objectMoc.Name = copyObjectsDs.GetCombinedString(0, sm.ObjectImageProps.ToCommaString(), " ", true);
                            }
                            objectMoc.Values.Add(valueName, newValue);
                        }
                    }
                    else
                    {
                        // contextMoc is reused for each current row and later as the container of
                        // the three lists.
                        MonitorObjectChanges contextMoc = null;
                        MonitorObjectChangesArray updObjArray = new MonitorObjectChangesArray();
                        MonitorObjectChangesArray newObjArray = new MonitorObjectChangesArray();
                        MonitorObjectChangesArray delObjArray = new MonitorObjectChangesArray();

                        // Source context changed. Find deleted, changed and created objects.
                        for (int j = 0; j < copyObjectsDs.Count; j++)
                        {
                            // Reset for each row so that an update found for an earlier row is not
                            // added again.
                            contextMoc = null;
                            AlfaReference objItemRef = copyObjectsDs[j].Reference;
                            int k = auditObjectsDs.Rows.IndexOf(objItemRef);
                            // A current row with no audit row counts as new; all its selected
                            // values are recorded, whether or not they are empty.
                            if (k == -1)
                            {
                                contextMoc = new MonitorObjectChanges(objItemRef);
                                contextMoc.Id = sm.GetContextId(copyObjectsDs, j);
                                contextMoc.Name = copyObjectsDs.GetCombinedString(j, imageProps, " ", true);
                                newObjArray.Add(contextMoc);
                                for (int l = 0; l < selectedQSPropArray.Count; ++l)
                                {
                                    string qsValueName = selectedQSPropArray[l];
                                    string valueName = selectedProperties[l];
                                    AlfaValue newValue = copyObjectsDs.GetValue(j, qsValueName);
                                    contextMoc.Values.Add(valueName, newValue);
                                }
                                continue;
                            }
                            // A row present in both sets is compared property by property; it goes
                            // to updObjArray only if at least one value differs.
                            for (int l = 0; l < selectedQSPropArray.Count; ++l)
                            {
                                string qsValueName = selectedQSPropArray[l];
                                string valueName = selectedProperties[l];
                                AlfaValue newValue = copyObjectsDs.GetValue(j, qsValueName);
                                AlfaValue oldValue = auditObjectsDs.GetValue(k, qsValueName);
                                if (newValue.Equals(oldValue))
                                    continue;

                                if (contextMoc == null)
                                {
                                    contextMoc = new MonitorObjectChanges(objItemRef);
                                    contextMoc.Id = sm.GetContextId(copyObjectsDs, j);
                                    contextMoc.Name = copyObjectsDs.GetCombinedString(j, imageProps, " ", true);
                                }
                                contextMoc.Values.Add(valueName, newValue);
                            }
                            if (contextMoc != null)
                                updObjArray.Add(contextMoc);
                        }

                        // Find deleted objects.
                        // Determine imageProps in audit row
                        AlfaStrArray delImageProps = new AlfaStrArray(sm.ContextImageProps.Count);
                        // Only the context image properties that exist as audit columns are used
                        // for the names of deleted objects, so the combined name is built from
                        // columns the audit set has.
                        for (int j = 0; j < sm.ContextImageProps.Count; j++)
                        {
                            if (auditObjectsDs.Columns.Contains(sm.ContextImageProps[j]))
                                delImageProps.Add(sm.ContextImageProps[j]);
                        }
                        // An audit row whose reference has no current row counts as removed. For
                        // example, current A, B, C against audit A, B, D gives C as new, D as
                        // removed, and A and B as updated only if their values differ.
                        for (int j = 0; j < auditObjectsDs.Count; j++)
                        {
                            AlfaReference objItemRef = auditObjectsDs[j].Reference;
                            if (copyObjectsDs.Rows.IndexOf(objItemRef) == -1)
                            {
                                // Object was deleted.
                                contextMoc = new MonitorObjectChanges(objItemRef);
                                contextMoc.Id = sm.GetContextId(auditObjectsDs, j);
                                contextMoc.Name = auditObjectsDs.GetCombinedString(j, delImageProps.ToCommaString(), " ", true);
                                delObjArray.Add(contextMoc);
                            }
                        }
                        // The object entry is built only when at least one of the three lists has
                        // items.
                        if (delObjArray.Count > 0 || newObjArray.Count > 0 || updObjArray.Count > 0)
                        {
                            objectMoc = new MonitorObjectChanges(itemRef);
                            AlfaDataSet monInstDs = copyObjectsDs;
                            // When the current buffer is empty, for example when every context
                            // object was removed, the Id and Name of the object are loaded through
                            // sm.GetMonitorObjects; if that returns no rows either, they stay
                            // unset.
                            if (monInstDs.Count == 0)
                            {
                                AlfaRefArray monitorArray = new AlfaRefArray(itemRef);
                                monInstDs = sm.GetMonitorObjects(monitorArray);
                            }
                            if (monInstDs.Count > 0)
                            {
                                objectMoc.Id = sm.GetObjectId(monInstDs, 0);
                                objectMoc.Name = monInstDs.GetCombinedString(0, sm.ObjectImageProps.ToCommaString(), " ", true);
                            }
                            // The key is the translated label followed by the caption of ItemDef
                            // when it is set, otherwise the caption of ContextDef.
                            string cName = SolTr.Translate("Monitored Context") + " : ";
                            if (sm.ItemDef != null)
                                cName += Tr.TranslateMM(sm.ItemDef.Caption);
                            else
                                cName += Tr.TranslateMM(sm.ContextDef.Caption);
                            // A MonitorObjectChanges without a reference serves only as a
                            // container; keys are added only for non-empty lists, in the order
                            // New, Updated, Removed/Deleted.
                            contextMoc = new MonitorObjectChanges();
                            objectMoc.Values.Add(cName, contextMoc);

                            if (newObjArray.Count > 0)
                            {
                                string cKey = SolTr.Translate("New");
                                contextMoc.Values.Add(cKey, newObjArray);
                            }
                            if (updObjArray.Count > 0)
                            {
                                string cKey = SolTr.Translate("Updated");
                                contextMoc.Values.Add(cKey, updObjArray);
                            }
                            if (delObjArray.Count > 0)
                            {
                                string cKey = SolTr.Translate("Removed/Deleted");
                                contextMoc.Values.Add(cKey, delObjArray);
                            }
                        }
                    }
                    // Entries are added only for objects with differences, each with a view link
                    // for itemRef.
                    if (objectMoc != null)
                    {
                        mocArray.Add(objectMoc);
                        objectMoc.ObjectViewLink = this.CreateObjectViewLink(itemRef);
                    }

                    // Both buffers must be empty before the next copy record adds its rows, or
                    // rows of different objects would be compared together.
                    copyObjectsDs.Rows.Clear();  // No need to free
                    auditObjectsDs.Rows.Clear();
                }
                bSuccess = true;
            }
            finally
            {
                Cntx.EndTransaction(bSuccess);
            }
            // Clears all of mocArray, including entries added before this call.
            if (!bSuccess)
                mocArray.Clear();
        }

        #region class ObjectMonitor members

        /// <summary>
        /// Class name returned to the base job for this monitor.
        /// </summary>
        protected override string MonitorClassName
        {
            get { return "ObjectActivityMonitor"; }
        }

        /// <summary>
        /// Always true for this job.
        /// </summary>
        protected override bool TestAuditableClass
        {
            get { return true; }
        }

        /// <summary>
        /// Name of the text template used for each changed object.
        /// </summary>
        protected override string GetObjectTextTemplateName()
        {
            return "MonitorObjectChanged";
        }

        /// <summary>
        /// After the base values are set, Object:ChangedValues is first set to an empty string, so
        /// the field exists even for an entry without values. It is filled from GetChangedValues
        /// only when Values has entries.
        /// </summary>
        protected override void GetTextTemplateValues(TextTemplateConverter ttc, MonitorObjectChanges moc)
        {
            base.GetTextTemplateValues(ttc, moc);
            ttc["Object:ChangedValues"] = "";
            if (moc.Values.Count > 0)
                ttc["Object:ChangedValues"] = moc.GetChangedValues();
        }

        #endregion

        #region class ObjectMonitorJob ONLY FOR COMPATIBILITY WITH FORMER VERSION

        /// <summary>
        /// This method is only for compatibility with ealier versions (pre 4.13.3.1) which did not use MonitorObjectMemo,
        /// but saved all audited information in one column ContentCopy of class MonitorObjectCopy.
        /// </summary>
        protected void LastUseOfOldVersion_GetMonitorObjectChanges()
        {
            // Follows the same steps as GetMonitorObjectChanges, but makes only one data query.
            // The earlier state of each copy record is read from its ContentCopy XML, and there is
            // no AuditTime query.
            string propertyList = StateMonitor.GetMonitoredProperties(Cntx, sm.ContextClassName, sm.ContextDef.Properties).ToCommaString();
            if (propertyList == "")
                return;
            // Filter according to monitor properties property.
            // If property list is empty, take the maximum list.
            string str = Cntx.GetStrValue(monitorInst, "Properties");
            if (str != "")
                str = StateMonitor.GetPropertiesIntersection(str, propertyList);
            else
                str = propertyList;
            if (str == "")
                return;

            AlfaStrArray selectedProperties = StateMonitor.CheckValidProperties(Cntx, sm.ContextClassName, str);
            AlfaStrArray selectedQSPropArray = sm.GetQualifiedArray(sm.ContextClassName, selectedProperties);

            // Start Transaction because of 'fake' update record in LastExecution() so that no three updates follow each other in txFile.
            bool bSuccess = false;
            Cntx.StartTransaction();
            try
            {
                // Get copy record of context that monitor was last performed.
                AlfaSql alSql = new AlfaSql("MonitorObjectCopy", "Object,ContentCopy", "");
                string where = "Monitor Contains '" + monitorRef.ToString() + "'";
                alSql.Where = where;
                AlfaDataSet copyDs = Cntx.GetDataSet(alSql);
                AlfaRefArray parentResestRefs = copyDs.GetColumnRefArray("Object");
                parentResestRefs.RemoveEmpty();
                parentResestRefs.RemoveDuplications();
                if (parentResestRefs.Count == 0)
                    return;

                AlfaStrArray contextData = new AlfaStrArray(sm.ContextShowProps);
                contextData.Adjoin(sm.GetQualifiedArray(sm.ContextClassName, propertyList));

                var data = new StateMonitorDataInfo() { 
                                      ObjectShowProperties = sm.ObjectShowProps.ToCommaString(), 
                                      ContextShowProperties = contextData.ToCommaString() 
                                  };
                string getWhere = sm.GetObjectsWhere(parentResestRefs);
                data.Where = getWhere;

                sm.GetData(data);
                if (sm.ErrorState.IsError)
                {
                    Cntx.LogWriter.WriteError(sm.ErrorState.Message);
                    return;
                }
                // Same test as IsNullOrEmpty in the method above; SetLastExecution is reached only
                // with current rows.
                if (data.DataSet == null || data.DataSet.Count == 0)
                    return;

                SetLastExecution();

                AlfaDataSet curDs = data.DataSet;
                AlfaDataSet copyObjectsDs = curDs.CreateEmptyCopy(false);  // no copy values, no ValueMgr.
                AlfaStrArray ctxImgProps = sm.ContextImageProps;
                string imageProps = ctxImgProps.ToCommaString();

                for (int i = 0; i < copyDs.Count; ++i)
                {
                    AlfaReference objRef = copyDs[i].Reference;
                    AlfaReference itemRef = copyDs.GetReference(i, "Object");
                    if (itemRef.IsEmpty)
                        continue;
                    AlfaDataSetRowArray copyObjectRows = curDs.FindRowsByValue(sm.GetObjectQualifiedProperty("RefStr"), itemRef.ToString());
                    for (int j = 0; j < copyObjectRows.Count; j++)
                        copyObjectsDs.Rows.Add(copyObjectRows[j]);
                    // A new audit set is created from each record's XML, so unlike the method
                    // above it needs no clearing between iterations.
                    string xml = copyDs.GetString(i, "ContentCopy");
                    AlfaDataSet auditObjectsDs = AlfaDataSet.CreateFromXml(Cntx.ModelSource, xml);
                    // A set without columns skips renaming and pruning; the comparison below then
                    // runs against that set unchanged.
                    if (auditObjectsDs.Columns.Count > 0)
                    {
                        // A first column without a dot marks unqualified names. All columns are
                        // renamed to qualified names, and a RefStr column filled with each row's
                        // reference string is added, to match the layout of the current data.
                        if (auditObjectsDs.Columns[0].IndexOf(".") == -1)
                        {
                            // Make cols qualified.
                            for (int j = 0; j < auditObjectsDs.Columns.Count; j++)
                            {
                                var colName = auditObjectsDs.Columns[j];
                                var qscolName = sm.GetObjectQualifiedProperty(colName);
                                auditObjectsDs.Columns[j] = qscolName;
                            }

                            // Insert RefStr to make objects comparable to 'current' context.
                            string refColName = sm.GetObjectQualifiedProperty("RefStr");
                            auditObjectsDs.AddColumn(refColName, AlfaValueType.String, false);
                            for (int j = 0; j < auditObjectsDs.Count; ++j)
                            {
                                AlfaReference objRefTemp = auditObjectsDs[j].Reference;
                                auditObjectsDs.PutValue(j, refColName, objRefTemp.ToString());
                            }
                        }

                        // remove columns that are not in context any more.
                        for (int j = selectedQSPropArray.Count - 1; j >= 0; j--)
                        {
                            if (!auditObjectsDs.Columns.Contains(selectedQSPropArray[j]))
                            {
                                selectedQSPropArray.RemoveAt(j);
                                selectedProperties.RemoveAt(j);
                            }
                        }
                    }

                    MonitorObjectChanges objectMoc = null;

                    if (copyObjectsDs.Count == 1 && copyObjectsDs[0].Reference.Equals(itemRef))
                    {
                        // Only one object in source context. Only compare this objects' properties without audit records.
                        int j = auditObjectsDs.Rows.IndexOf(itemRef);
                        // Only the current buffer is cleared here; the audit set is replaced in
                        // the next iteration.
                        if (j == -1)
                        {
                            copyObjectsDs.Rows.Clear();
                            continue;
                        }

                        for (int k = 0; k < selectedQSPropArray.Count; ++k)
                        {
                            string qsValueName = selectedQSPropArray[k];
                            string valueName = selectedProperties[k];
                            AlfaValue newValue = copyObjectsDs.GetValue(0, qsValueName);
                            AlfaValue oldValue = auditObjectsDs.GetValue(j, qsValueName);
                            if (newValue.Equals(oldValue))
                                continue;

                            if (objectMoc == null)
                            {
                                objectMoc = new MonitorObjectChanges(itemRef);
                                objectMoc.Id = sm.GetObjectId(copyObjectsDs, 0);
                                objectMoc.Name = copyObjectsDs.GetCombinedString(0, sm.ObjectImageProps.ToCommaString(), " ", true);
                            }
                            objectMoc.Values.Add(valueName, newValue);
                        }
                    }
                    else
                    {
                        MonitorObjectChanges contextMoc = null;
                        MonitorObjectChangesArray updObjArray = new MonitorObjectChangesArray();
                        MonitorObjectChangesArray newObjArray = new MonitorObjectChangesArray();
                        MonitorObjectChangesArray delObjArray = new MonitorObjectChangesArray();

                        // Source context changed. Find deleted, changed and created objects.
                        for (int j = 0; j < copyObjectsDs.Count; j++)
                        {
                            contextMoc = null;
                            AlfaReference objItemRef = copyObjectsDs[j].Reference;
                            int k = auditObjectsDs.Rows.IndexOf(objItemRef);
                            if (k == -1)
                            {
                                contextMoc = new MonitorObjectChanges(objItemRef);
                                contextMoc.Id = sm.GetContextId(copyObjectsDs, j);
                                contextMoc.Name = copyObjectsDs.GetCombinedString(j, imageProps, " ", true);
                                newObjArray.Add(contextMoc);
                                for (int l = 0; l < selectedQSPropArray.Count; ++l)
                                {
                                    string qsValueName = selectedQSPropArray[l];
                                    string valueName = selectedProperties[l];
                                    AlfaValue newValue = copyObjectsDs.GetValue(j, qsValueName);
                                    contextMoc.Values.Add(valueName, newValue);
                                }
                                continue;
                            }
                            for (int l = 0; l < selectedQSPropArray.Count; ++l)
                            {
                                string qsValueName = selectedQSPropArray[l];
                                string valueName = selectedProperties[l];
                                AlfaValue newValue = copyObjectsDs.GetValue(j, qsValueName);
                                AlfaValue oldValue = auditObjectsDs.GetValue(k, qsValueName);
                                if (newValue.Equals(oldValue))
                                    continue;

                                if (contextMoc == null)
                                {
                                    contextMoc = new MonitorObjectChanges(objItemRef);
                                    contextMoc.Id = sm.GetContextId(copyObjectsDs, j);
                                    contextMoc.Name = copyObjectsDs.GetCombinedString(j, imageProps, " ", true);
                                }
                                contextMoc.Values.Add(valueName, newValue);
                            }
                            if (contextMoc != null)
                                updObjArray.Add(contextMoc);
                        }

                        // Find deleted objects.
                        // Determine imageProps in audit row
                        AlfaStrArray delImageProps = new AlfaStrArray(sm.ContextImageProps.Count);
                        for (int j = 0; j < sm.ContextImageProps.Count; j++)
                        {
                            if (auditObjectsDs.Columns.Contains(sm.ContextImageProps[j]))
                                delImageProps.Add(sm.ContextImageProps[j]);
                        }
                        for (int j = 0; j < auditObjectsDs.Count; j++)
                        {
                            AlfaReference objItemRef = auditObjectsDs[j].Reference;
                            if (copyObjectsDs.Rows.IndexOf(objItemRef) == -1)
                            {
                                // Object was deleted.
                                contextMoc = new MonitorObjectChanges(objItemRef);
                                contextMoc.Id = sm.GetContextId(auditObjectsDs, j);
                                contextMoc.Name = auditObjectsDs.GetCombinedString(j, delImageProps.ToCommaString(), " ", true);
                                delObjArray.Add(contextMoc);
                            }
                        }
                        // Same rule as above: an object entry appears only when a context object
                        // was added, updated or removed.
                        if (newObjArray.Count > 0 || updObjArray.Count > 0 || delObjArray.Count > 0)
                        {
                            objectMoc = new MonitorObjectChanges(itemRef);
                            AlfaDataSet monInstDs = copyObjectsDs;
                            if (monInstDs.Count == 0)
                            {
                                AlfaRefArray monitorArray = new AlfaRefArray(itemRef);
                                monInstDs = sm.GetMonitorObjects(monitorArray);
                            }
                            if (monInstDs.Count > 0)
                            {
                                objectMoc.Id = sm.GetObjectId(monInstDs, 0);
                                objectMoc.Name = monInstDs.GetCombinedString(0, sm.ObjectImageProps.ToCommaString(), " ", true);
                            }
                            string cName = SolTr.Translate("Monitored Context") + " : ";
                            if (sm.ItemDef != null)
                                cName += Tr.TranslateMM(sm.ItemDef.Caption);
                            else
                                cName += Tr.TranslateMM(sm.ContextDef.Caption);
                            contextMoc = new MonitorObjectChanges();
                            objectMoc.Values.Add(cName, contextMoc);

                            if (newObjArray.Count > 0)
                            {
                                string cKey = SolTr.Translate("New");
                                contextMoc.Values.Add(cKey, newObjArray);
                            }
                            if (updObjArray.Count > 0)
                            {
                                string cKey = SolTr.Translate("Updated");
                                contextMoc.Values.Add(cKey, updObjArray);
                            }
                            if (delObjArray.Count > 0)
                            {
                                string cKey = SolTr.Translate("Removed/Deleted");
                                contextMoc.Values.Add(cKey, delObjArray);
                            }
                        }
                    }
                    if (objectMoc != null)
                    {
                        mocArray.Add(objectMoc);
                        objectMoc.ObjectViewLink = this.CreateObjectViewLink(itemRef);
                    }

                    // Only the current buffer is reused across iterations, so it is the only one
                    // cleared.
                    copyObjectsDs.Rows.Clear();  // No need to free
                }
                bSuccess = true;
            }
            finally
            {
                // The transaction commits only when bSuccess was set after the loop; any early
                // return or exception ends it with false and clears mocArray below.
                Cntx.EndTransaction(bSuccess);
            }
            if (!bSuccess)
                mocArray.Clear();
        }


        #endregion
    }
}
