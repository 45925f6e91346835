/*
 * Rebuilds the lifecycle time-status records of imported products from a lifecycle staging table.
 * FindLifeCycleKeyColumn must run first. It stores, on the shared ITPediaManager, the column that
 * links lifecycle rows to products, and ProcessForLifeCycleEntry requires that column.
 * ProcessForLifeCycleEntry reads every staged row, deletes the existing TIMESTATUS rows owned by
 * the products in the manager's ID map, and passes the rows to InsertLifeCycleEntries. That method
 * turns each pair of consecutive phase dates into a status span and adds one summary span per
 * owner to the manager's TimeStatuses. It then writes only the complete spans, in page-sized
 * batches with reserved ids.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

using QuanoLix;
using AlfaCore;


namespace ITPlanSolution
{	
    public class ITPediaTimeStatusProcessor
    {
        private const string _AlfaClass_TIMESTATUS = "TIMESTATUS";
        private const string _AClass_TimeStatus_Owner = "OWNER";

        /// <summary>
        /// Date columns read from each lifecycle row, in phase order. Each adjacent pair gives the
        /// start and end of one span, so these three columns yield two spans.
        /// </summary>
        List<String> _lstAClasss_TimeStatus_LCPhases = new List<String> { "RELEASEDATE", "ENDOFSUPPORT", "ENDOFEXTENDEDSUPPORT" };
        private ADIF_ImportEntry _anLifeCycleEntry;

        private IAlfaContext _cntx;
        private ITPediaManager _aITPediaMgr;

        /// <summary>
        /// Texts that can stand in a support-date column instead of a date. They are only matched
        /// to detect artifacts flagged as expired or discontinued.
        /// </summary>
        private const string ITP_Date_Expired = "Expired";
        private const string ITP_Date_Discontinued = "Discontinued";

        public ITPediaTimeStatusProcessor(IAlfaContext Cntx, ITPediaManager aITPediaMgr, ADIF_ImportEntry anLifeCycleEntry)
        {
            _cntx = Cntx;
            _aITPediaMgr = aITPediaMgr;
            _anLifeCycleEntry = anLifeCycleEntry;
        }

        /// <summary>
        /// Stores the first primary-entry DBColumn that also exists, case-insensitively, in the
        /// lifecycle entry, keeping the lifecycle attribute's spelling. The key is cleared first,
        /// so with no match it stays empty and ProcessForLifeCycleEntry does nothing. Example:
        /// primary columns Name, ProdId and lifecycle columns prodid, X give "prodid".
        /// </summary>
        public void FindLifeCycleKeyColumn(ADIF_ImportEntry anPrimaryEntry)
        {
            if (_aITPediaMgr == null || _anLifeCycleEntry == null) return; 
            _aITPediaMgr.sLifeCycleKeyCol = string.Empty;
            foreach (ADIF_Attribute anPrimaryAttr in anPrimaryEntry.Attributes)
            {
                // Once a match is stored, both loops stop, so a later matching column cannot
                // overwrite it.
                if (!string.IsNullOrWhiteSpace(_aITPediaMgr.sLifeCycleKeyCol)) return;
                foreach (ADIF_Attribute anLifecycleAttr in _anLifeCycleEntry.Attributes)
                {
                    if (!string.IsNullOrWhiteSpace(_aITPediaMgr.sLifeCycleKeyCol)) break;
                    if (string.Equals(anPrimaryAttr.DBColumn, anLifecycleAttr.DBColumn, StringComparison.OrdinalIgnoreCase))
                    {
                        _aITPediaMgr.sLifeCycleKeyCol = anLifecycleAttr.DBColumn;
                    }
                }
            }
        }

        public void ProcessForLifeCycleEntry(string dateFormat)
        {
            // Each guard returns silently. The owner map, key column, staging table, mapped
            // attributes, the TIMESTATUS class and at least one staged row must all exist before
            // anything is deleted.
            if (_aITPediaMgr.dtProdAlfaObj_IDs == null || !_aITPediaMgr.dtProdAlfaObj_IDs.Any() || 
                string.IsNullOrWhiteSpace(_aITPediaMgr.sLifeCycleKeyCol) ||
                _anLifeCycleEntry == null || string.IsNullOrWhiteSpace(_anLifeCycleEntry.TempDBTable))
            {
                return;
            }

            if (_aITPediaMgr.aClassMapping == null || _aITPediaMgr.aClassMapping.Attributes == null || !_aITPediaMgr.aClassMapping.Attributes.Any())
            {
                return;
            }
           
            AlfaClass anTimeStatus = _cntx.FindClassByName(_AlfaClass_TIMESTATUS);
            if (anTimeStatus == null) return;

            // Read data.
            string selSql = "SELECT * FROM " + _anLifeCycleEntry.TempDBTable;
            AlfaDataSet dsITPLifecycle = _cntx.ModelSource.GetDataSetSql(selSql);

            if (dsITPLifecycle == null || dsITPLifecycle.Rows == null || !dsITPLifecycle.Rows.Any())
            {
                return;
            }

            // Remove existing timestatuses.
            if (!DeleteExistingTimeStatus(anTimeStatus))
            {
                // If the delete threw, no new statuses are inserted and the old ones are left as
                // they were.
                return;
            }

            // Add new timestatuses.
            InsertLifeCycleEntries(dateFormat, dsITPLifecycle, anTimeStatus);
        }

        /// <summary>
        /// Builds one DELETE with an IN list holding the SQL literal of every owner key in
        /// dtProdAlfaObj_IDs. Any exception is logged and reported as false.
        /// </summary>
        private bool DeleteExistingTimeStatus(AlfaClass anTimeStatus)
        {
            bool result = true;
            try
            {
                List<string> sIds = new List<string>();
                foreach (KeyValuePair<AlfaReference, AlfaValue> anIDKP in _aITPediaMgr.dtProdAlfaObj_IDs)
                {
                    sIds.Add(anIDKP.Key.ToSqlString());
                }
                string sIDsInSql = string.Join(",", sIds);
                string sSql = $"DELETE FROM {anTimeStatus.DBTableName} where {_AClass_TimeStatus_Owner} in ({sIDsInSql})";
                _cntx.ModelSource.ExecuteNativeSqlDirect(sSql, true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Import, ex.Message, ex);
                result = false;
            }

            return result;
        }

        private void InsertLifeCycleEntries(string dateFormat, AlfaDataSet dsITPLifecycle, AlfaClass anTimeStatus)
        {
            // Without mapped phase status names, nothing is collected or written, not even the
            // summary spans.
            if (_aITPediaMgr.aClassMapping.LCPhases == null || !_aITPediaMgr.aClassMapping.LCPhases.Any()) return;

            // The mapping must give one status name per span, one fewer than the phase columns, so
            // with three columns it must hold exactly two names.
            if (_aITPediaMgr.aClassMapping.LCPhases.Count != _lstAClasss_TimeStatus_LCPhases.Count - 1)
            {
                LogHelper.WriteError(LogSubjects.Import, "LifeCycle defined in ITPediaConfig.xml and expected LC count is not matching.");
                return;
            }

            List<ITPediaTimeStatus> lstTimeStatuses = new List<ITPediaTimeStatus>();
            for (int i = 0; i < dsITPLifecycle.Rows.Count; i++)
            {
                // The key column value is read as an int and matched against the map values. Rows
                // whose product has no known owner produce no spans and no summary.
                int sProdID = dsITPLifecycle.GetInt(i, _aITPediaMgr.sLifeCycleKeyCol);
                AlfaReference pOwner = FindOwnerReference(sProdID);
                if (pOwner.IsEmpty)
                {
                    continue;
                }

                List<ITPediaTimeStatus> ownerTimeStatuses = new List<ITPediaTimeStatus>();

                for (int iLC = 0; iLC < _lstAClasss_TimeStatus_LCPhases.Count; iLC++)
                {
                    // Index 0 is skipped so that each iteration pairs columns iLC-1 and iLC.
                    // RELEASEDATE to ENDOFSUPPORT gets status LCPhases[0], and ENDOFSUPPORT to
                    // ENDOFEXTENDEDSUPPORT gets LCPhases[1].
                    if (iLC == 0) continue;

                    string sAttrLS = dsITPLifecycle.GetString(i, _lstAClasss_TimeStatus_LCPhases[iLC - 1]);
                    DateTime sDateLS = ParseDate(dateFormat, sAttrLS);
                    sAttrLS = dsITPLifecycle.GetString(i, _lstAClasss_TimeStatus_LCPhases[iLC]);
                    DateTime sDateES = ParseDate(dateFormat, sAttrLS);

                    ITPediaTimeStatus aTimeStatus = new ITPediaTimeStatus();
                    aTimeStatus.Owner = pOwner;
                    aTimeStatus.Status = _aITPediaMgr.aClassMapping.LCPhases[iLC - 1];
                    aTimeStatus.StartDate = sDateLS;
                    aTimeStatus.EndDate = sDateES;
                    // Only spans with both dates parsed are queued for the database. Every span,
                    // complete or not, still feeds the owner's summary below.
                    if (sDateLS != DateTime.MinValue && sDateES != DateTime.MinValue)
                    {
                        lstTimeStatuses.Add(aTimeStatus);
                    }
                    ownerTimeStatuses.Add(aTimeStatus);
                }

                //Add Base instances of DB Lifecycle in ITPediaTimeStatus collection.
                ITPediaTimeStatus baseDBTimeStatus = new ITPediaTimeStatus();
                baseDBTimeStatus.Owner = pOwner;
                // The summary runs from the first span's start to the last span's end, which is
                // RELEASEDATE to ENDOFEXTENDEDSUPPORT. A missing date stays MinValue and is
                // handled by the branches below.
                baseDBTimeStatus.StartDate = ownerTimeStatuses.Count > 0 ? ownerTimeStatuses.First().StartDate : DateTime.MinValue;
                baseDBTimeStatus.EndDate = ownerTimeStatuses.Count > 0 ? ownerTimeStatuses.Last().EndDate : DateTime.MinValue;
                string strReleaseDate = dsITPLifecycle.GetString(i, _lstAClasss_TimeStatus_LCPhases[0]);
                string strESDate = dsITPLifecycle.GetString(i, _lstAClasss_TimeStatus_LCPhases[1]);
                string strEESDAte = dsITPLifecycle.GetString(i, _lstAClasss_TimeStatus_LCPhases[2]);

                // If an artifiact which comes as a new discontinued/expired record event has not reached its release date yet (future phased releases),
                // Then put a 1 year valid ITP Date, else the artifact would be shown as discontinued or expired.
                if (baseDBTimeStatus.StartDate == DateTime.MinValue && baseDBTimeStatus.EndDate == DateTime.MinValue)
                {
                    // When both summary dates are missing, a parsable release date combined with
                    // an Expired or Discontinued marker in either support column gives a span
                    // covering the whole previous calendar year. In year Y this is 1 Jan to 31 Dec
                    // of Y-1. Owners not in NewBaseInstances are skipped here and get no summary
                    // at all. If the condition fails, the summary is kept with both dates at
                    // MinValue.
                    if (ParseDate(dateFormat, strReleaseDate) != DateTime.MinValue &&
                        (string.Equals(strESDate, ITP_Date_Expired, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(strEESDAte, ITP_Date_Expired, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(strESDate, ITP_Date_Discontinued, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(strEESDAte, ITP_Date_Discontinued, StringComparison.OrdinalIgnoreCase)))
                    {
                        if (!_aITPediaMgr.NewBaseInstances.Contains(pOwner)) continue;

                        baseDBTimeStatus.StartDate = new DateTime(DateTime.Now.Year - 1, 1, 1);
                        baseDBTimeStatus.EndDate = new DateTime(DateTime.Now.Year - 1, 12, 31);
                    }
                }
                else if (baseDBTimeStatus.StartDate == DateTime.MinValue)
                {
                    // With only the start missing, the start is taken from the parsed RELEASEDATE
                    // text.
                    string sAttrLS = strReleaseDate;
                    DateTime sDateLS = ParseDate(dateFormat, sAttrLS);
                    baseDBTimeStatus.StartDate = sDateLS;
                }
                else if (baseDBTimeStatus.EndDate == DateTime.MinValue)
                {
                    // With only the end missing, ENDOFSUPPORT is used first, and
                    // ENDOFEXTENDEDSUPPORT if that does not parse.
                    string sAttrES = strESDate;
                    DateTime sDateES = ParseDate(dateFormat, sAttrES);
                    if (sDateES == DateTime.MinValue)
                    {
                        sAttrES = strEESDAte;
                        sDateES = ParseDate(dateFormat, sAttrES);
                    }
                    baseDBTimeStatus.EndDate = sDateES;
                }
                // Summaries go only to the manager's shared list. They are not inserted into the
                // database by this method.
                _aITPediaMgr.TimeStatuses.Add(baseDBTimeStatus);
            }

            if (!lstTimeStatuses.Any()) return;

            // Insert all time statuses in Database
            AlfaInstArray insInstances = new AlfaInstArray(ITPediaManager.iInstancePageSize);
            bool isInTransaction = _cntx.ModelSource.DB.IsInTransaction;
            int iInstanceCount = lstTimeStatuses.Count;
            // Reserves one consecutive id per complete span. iReservedId is advanced after each
            // instance, so every instance takes the next reserved id. Inserts reuse whatever
            // transaction state the database had beforehand.
            int iReservedId = _cntx.ModelSource.ReserveInstanceId(anTimeStatus, iInstanceCount);
            foreach (ITPediaTimeStatus ocurTimeStatus in lstTimeStatuses)
            {
                AlfaInstance instTimeStatus = anTimeStatus.CreateInstance(iReservedId);
                instTimeStatus.PutValue("Owner", ocurTimeStatus.Owner);
                instTimeStatus.PutValue("Status", ocurTimeStatus.Status);
                instTimeStatus.PutValue("StartDate", ocurTimeStatus.StartDate);
                instTimeStatus.PutValue("EndDate", ocurTimeStatus.EndDate);
                insInstances.Add(instTimeStatus);
                // The batch is flushed and cleared each time it reaches iInstancePageSize, and the
                // remainder is flushed after the loop. With a page size of 100 and 250 spans, this
                // gives inserts of 100, 100 and 50.
                if (insInstances.Count == ITPediaManager.iInstancePageSize)
                {
                    // Flush small batches to DB
                    _cntx.ModelSource.InsertInstancesIntoDatabase(insInstances, isInTransaction);
                    insInstances.Clear();
                }
                iReservedId++;
            }
            // Flush remaining instances
            if (insInstances.Count > 0)
            {
                _cntx.ModelSource.InsertInstancesIntoDatabase(insInstances, isInTransaction);
                insInstances.Clear();
            }
        }

        /// <summary>
        /// Scans the map linearly, comparing each value's Datum to the product id with Equals.
        /// Returns the first matching key, or AlfaReference.Empty when none matches.
        /// </summary>
        private AlfaReference FindOwnerReference(int sProdID)
        {
            foreach (KeyValuePair<AlfaReference, AlfaValue> anIDKP in _aITPediaMgr.dtProdAlfaObj_IDs)
            {
                if (anIDKP.Value.Datum.Equals(sProdID)) return anIDKP.Key;
            }
            return AlfaReference.Empty;
        }

        /// <summary>
        /// Returns MinValue for anything that is not a usable date, so callers can test for
        /// MinValue alone. The format defaults to yyyy-MM-dd. The text must pass a
        /// culture-sensitive TryParse and also match the format exactly in the invariant culture,
        /// and any exception also yields MinValue. Results of 2999-12-31 or 1900-01-01 are also
        /// mapped to MinValue. Example: "Expired" fails TryParse and gives MinValue.
        /// </summary>
        public DateTime ParseDate(string sDateTimeFormat, string aVal)
        {
            try
            {
                sDateTimeFormat = string.IsNullOrWhiteSpace(sDateTimeFormat) ? "yyyy-MM-dd" : sDateTimeFormat;
                if (!DateTime.TryParse(aVal, out DateTime aDateTimeVal)) return DateTime.MinValue;
                DateTime dateTime = DateTime.ParseExact(aVal, sDateTimeFormat, CultureInfo.InvariantCulture);
                if (dateTime.Equals(new DateTime(2999, 12, 31)) || dateTime.Equals(new DateTime(1900, 1, 1)))
                {
                    dateTime = DateTime.MinValue;
                }
                return dateTime;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
