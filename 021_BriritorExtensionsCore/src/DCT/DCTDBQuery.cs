/*
 * Builds SQL text for the DCT runtime, status, budget and cash-out tables, runs it through the
 * context's model source and returns references, data sets or DCTStatus objects. Every method is
 * static and stands alone. Filter values are written straight into the query strings, and
 * ModelSource supplies both the database driver and the current user. Queries that want only the
 * newest row use TOP 1 by default and switch to OFFSET/FETCH when the driver is SQL Server. Data
 * sets whose rows are later addressed by reference get SetRowReferenceFromColumn("REFSTR") before
 * they are read or returned.
 */
#region using

using Briritor.Extensions.Core.DCT;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

#endregion using

namespace Briritor.Extensions.Core.DCT
{
    public partial class DCTDBQuery
    {
        /// <summary>
        /// Get latest RDCT from ALFA_RUNTIME_DCT
        /// </summary>
        /// <param name="aCntx">IAlfaContext</param>
        /// <param name="dctRef">DCT Reference</param>
        public static AlfaReference GetLatestRDCT(IAlfaContext aCntx, AlfaReference dctRef)
        {
            // Finds the newest runtime DCT for this template that the current user created,
            // counting only rows that already have an IDOC; CREATION_DATE DESC puts the latest row
            // first.
            var query = $"SELECT TOP 1 REFSTR FROM ALFA_RUNTIME_DCT WHERE DATACAPTURETEMPLATE='{dctRef}' " +
                        $"AND CREATION_USER_REF='{aCntx.ModelSource.User.Reference}' AND IDOC IS NOT NULL ORDER BY CREATION_DATE DESC";

            // On SQL Server the query is replaced with the OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY
            // form. Both forms return at most one row, the newest. If ModelSource or Alias is
            // null, the null-conditional chain keeps the TOP 1 form.
            if (aCntx.ModelSource?.Alias?.DatabaseDriver == AlfaDbDriverType.SqlServer)
            {
                query = $"SELECT REFSTR FROM ALFA_RUNTIME_DCT WHERE DATACAPTURETEMPLATE='{dctRef}' " +
                        $"AND CREATION_USER_REF='{aCntx.ModelSource.User.Reference}' AND IDOC IS NOT NULL ORDER BY CREATION_DATE DESC OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY";
            }

            AlfaDataSet rdctDataSet = aCntx.ModelSource.GetDataSetSql(query);
            // When no runtime DCT matches, the method returns AlfaReference.Empty rather than
            // null, so callers should test the result with IsNullOrEmpty.
            if (rdctDataSet.Count == 0)
            {
                return AlfaReference.Empty;
            }

            return rdctDataSet.GetReference(0, "REFSTR");
        }

        /// <summary>
        /// Get latest RDCT From ALFA_RUNTIME_DCT
        /// </summary>
        /// <param name="aCntx">IAlfaContext</param>
        public static AlfaDataSet GetLatestRDCTWithIdoc(IAlfaContext aCntx, List<AlfaReference> dctRefs)
        {
            // Quotes each reference and joins them with commas; for example, references A and B
            // become 'A','B' for the IN list.
            string strDctIds = "'" + string.Join("','", dctRefs) + "'";
            // ROW_NUMBER restarts for each template and counts from the newest CREATION_DATE, so
            // ROWNO = 1 keeps one row per template: its latest runtime DCT with an IDOC created by
            // the current user. A template with no such row does not appear in the result.
            var query = $"WITH TEMP AS ( SELECT *, ROW_NUMBER() OVER(PARTITION BY DATACAPTURETEMPLATE ORDER BY CREATION_DATE DESC) AS ROWNO FROM ALFA_RUNTIME_DCT WHERE DATACAPTURETEMPLATE in ({strDctIds}) AND CREATION_USER_REF='{aCntx.ModelSource.User.Reference}' AND IDOC IS NOT NULL) SELECT REFSTR,DATACAPTURETEMPLATE,IDOC FROM TEMP WHERE ROWNO = 1";
            return aCntx.ModelSource.GetDataSetSql(query);
        }

        /// <summary>
        /// Get Latest DCT Status Report based on creation date
        /// </summary>
        /// <param name="aCntx">IAlfaContext</param>
        /// <param name="dctRef">DCT Reference</param>
        /// <param name="rdctRef">Runtime DCT</param>
        public static AlfaReference GetLatestStatusReport(IAlfaContext aCntx, AlfaReference dctRef, AlfaReference rdctRef)
        {
            // Uses the same newest-row pattern as GetLatestRDCT, but on ALFA_DCT_STATUS. It is
            // keyed by the DCT and runtime DCT pair and is not filtered by user.
            var query = $"SELECT TOP 1 REFSTR FROM ALFA_DCT_STATUS WHERE DCT = '{dctRef}' AND RUNTIME_DCT = '{rdctRef}' order by CREATION_DATE DESC";
            if (aCntx.ModelSource?.Alias?.DatabaseDriver == AlfaDbDriverType.SqlServer)
            {
                query = $"SELECT REFSTR FROM ALFA_DCT_STATUS WHERE DCT = '{dctRef}' AND RUNTIME_DCT = '{rdctRef}' order by CREATION_DATE DESC OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY";
            }

            AlfaDataSet statusDataSet = aCntx.ModelSource.GetDataSetSql(query);
            if (statusDataSet.Count == 0)
            {
                return AlfaReference.Empty;
            }

            return statusDataSet.GetReference(0, "REFSTR");
        }

        /// <summary>
        /// Get All Properties of latest DCT Status 
        /// </summary>
        public static DCTStatus GetLatestStatus(IAlfaContext aCntx, AlfaReference dctRef, AlfaReference rdctRef, AlfaReference evRef)
        {
            // Selects every column of the newest status row for this DCT and runtime DCT, because
            // most of them are copied into the DCTStatus below.
            string query = $"SELECT TOP 1 * FROM ALFA_DCT_STATUS WHERE DCT = '{dctRef}' AND RUNTIME_DCT = '{rdctRef}' order by CREATION_DATE DESC";
            if (aCntx.ModelSource?.Alias?.DatabaseDriver == AlfaDbDriverType.SqlServer)
            {
                query = $"SELECT * FROM ALFA_DCT_STATUS WHERE DCT = '{dctRef}' AND RUNTIME_DCT = '{rdctRef}' order by CREATION_DATE DESC OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY";
            }

            AlfaDataSet rdctDataSet = aCntx.ModelSource.GetDataSetSql(query);
            if (rdctDataSet.Count == 0)
            {
                // When no status row exists at all, the method returns null.
                return null;
            }

            DCTStatus oDctStatus = new DCTStatus();

            // This must run before the loop so that the row Reference read below comes from the
            // REFSTR column.
            rdctDataSet.SetRowReferenceFromColumn("REFSTR");
            for (int i = 0; i < rdctDataSet.Count; i++)
            {
                // At most one row comes back, so the loop body runs at most once. If that row's
                // EVENT is set and differs from evRef, the method returns null; an empty EVENT
                // matches any evRef.
                oDctStatus.Event = rdctDataSet.GetReference(i, "EVENT");
                if (!AlfaReference.IsNullOrEmpty(oDctStatus.Event) && !oDctStatus.Event.Equals(evRef))
                {
                    oDctStatus = null;
                    break;
                }

                oDctStatus.Reference = rdctDataSet[i].Reference;
                oDctStatus.RefStr = rdctDataSet[i].Reference.ToString();
                oDctStatus.RUNTIME_DCT = rdctDataSet.GetReference(i, "RUNTIME_DCT");
                oDctStatus.CREATION_DATE = rdctDataSet.GetDate(i, "CREATION_DATE");
                oDctStatus.DCT = rdctDataSet.GetReference(i, "DCT");
                oDctStatus.DISCARDED_RECORDS = rdctDataSet.GetInt(i, "DISCARDED_RECORDS");
                oDctStatus.TOTAL_RECORDS = rdctDataSet.GetInt(i, "TOTAL_RECORDS");
                oDctStatus.UPLOADED_RECORDS = rdctDataSet.GetInt(i, "UPLOADED_RECORDS");
                oDctStatus.RUNTIME_DCT_RefStr = oDctStatus.RUNTIME_DCT.ToString();
                oDctStatus.DCTRefStr = oDctStatus.DCT.ToString();
                oDctStatus.IDOC = rdctDataSet.GetReference(i, "IDOC");
                oDctStatus.MESSAGE = rdctDataSet.GetString(i, "MESSAGE");
                // If the STATUS text does not parse as a DCTExecStatus, TryParse leaves status at
                // the enum's default value, and that default is what gets stored.
                Enum.TryParse(rdctDataSet.GetString(i, "STATUS"), out DCTExecStatus status);
                oDctStatus.STATUS = status;
            }

            return oDctStatus;
        }

        /// <summary>
        /// Reads every global property of ALFA_DCT_STATUS_DETAILS for one status row; the column
        /// list is the class's property names joined with commas.
        /// </summary>
        public static AlfaDataSet GetDCTStatusDetails(IAlfaContext aCntx, AlfaReference dctStatusRef)
        {
            AlfaClass cls = aCntx.FindClassByName("ALFA_DCT_STATUS_DETAILS");
            var oAlfaSql = new AlfaSql("ALFA_DCT_STATUS_DETAILS", cls.GetGlobalPropertiesNames().ToCommaString());

            oAlfaSql.Where = $"DCT_STATUS='{dctStatusRef}'";

            return aCntx.GetDataSet(oAlfaSql);
        }

        public static AlfaDataSet GroupBudgetValuesByFilter(IAlfaContext aCntx, string MonetaryCodeId, AlfaRefArray ownerList, AlfaRefArray cosTypeList, AlfaRefArray currencyList, List<int> years)
        {
            // A null owner list returns null rather than an empty data set.
            if (ownerList == null)
            {
                return null;
            }

            // Duplicates are removed on the caller's array itself before it is turned into the IN
            // list.
            ownerList.RemoveDuplications();
            // parts become the GROUP BY columns, and joins tie the inner subquery to the outer row
            // aliased A. Both lists grow together when a monetary code is given, so grouping and
            // correlation stay on the same keys.
            var parts = new List<string>() { "OWNER", "MONETARYTYPE", "CURRENCY" };
            var joins = new List<string>() { "OWNER = A.OWNER", "MONETARYTYPE = A.MONETARYTYPE", "CURRENCY = A.CURRENCY" };
            var currencies = "'" + String.Join("','", currencyList) + "'";
            var owners = "'" + String.Join("','", ownerList) + "'";
            // An empty years list leaves strYears blank, and the YEAR filter is then skipped.
            var strYears = years.Count > 0 ? String.Join(",", years) : string.Empty;
            // For example, owners O1 and O2 produce " OWNER IN('O1','O2') ".
            var whereClause = " OWNER IN(" + owners + ") ";

            // Cost types are filtered only when the list is non-empty; a null or empty list keeps
            // every MONETARYTYPE.
            if (cosTypeList != null && cosTypeList.Count > 0)
            {
                cosTypeList.RemoveDuplications();
                var costTypes = "'" + String.Join("','", cosTypeList) + "'";
                whereClause += " AND MONETARYTYPE IN(" + costTypes + ") ";
            }

            if (!string.IsNullOrWhiteSpace(MonetaryCodeId))
            {
                // Single quotes in the code are doubled so the value stays a single SQL string
                // literal.
                whereClause += " AND MONETARYCODEID='" + MonetaryCodeId.Replace("'", "''") + "' ";
                parts.Add("MONETARYCODEID");
                joins.Add("MONETARYCODEID=A.MONETARYCODEID");
            }

            if (!string.IsNullOrWhiteSpace(strYears))
            {
                whereClause += " AND YEAR IN(" + strYears + ") ";
            }

            // NOTE: STRING_AGG does not work on MSSQL as it needs sqlserver version 2016 or above. So I had to use alternate way

            var columnsGroup = string.Join(",", parts);
            var condition = string.Join(" AND ", joins);
            // FOR XML PATH('') joins ',' + REFSTR for each distinct matching row into one string,
            // and STUFF(..., 1, 1, '') removes the first character. For example, rows R1 and R2
            // give ',R1,R2', which becomes 'R1,R2' in REFSTRLIST. The subquery is filtered only by
            // the join conditions: the outer WHERE decides which groups appear, but it does not
            // narrow each group's list.
            var query = $"SELECT OWNER, MONETARYTYPE,CURRENCY, STUFF( ( SELECT DISTINCT ',' + REFSTR FROM BUDGETVALUE WHERE {condition} FOR XML PATH('')) , 1, 1, '') {"\"REFSTRLIST\""} " +
                                      $"FROM BUDGETVALUE {"\"A\""} WHERE {whereClause} GROUP BY {columnsGroup}";

            return aCntx.ModelSource.GetDataSetSql(query);
        }

        public static AlfaDataSet GroupCashoutValuesByFilter(IAlfaContext aCntx, string MonetaryCodeId, AlfaRefArray ownerList, AlfaRefArray cosTypeList, AlfaRefArray currencyList, DateTime startDate, DateTime endDate)
        {
            if (ownerList == null)
            {
                return null;
            }

            ownerList.RemoveDuplications();
            // Builds the same grouped query as GroupBudgetValuesByFilter, but on CASHOUTVALUE,
            // with an A_DATE range in place of the year filter.
            var parts = new List<string>() { "OWNER", "MONETARYTYPE", "CURRENCY" };
            var joins = new List<string>() { "OWNER = A.OWNER", "MONETARYTYPE = A.MONETARYTYPE", "CURRENCY = A.CURRENCY" };
            var currencies = "'" + String.Join("','", currencyList) + "'";
            // Both dates are reduced to yyyy-MM-dd and compared inclusively, so the range runs
            // from startDate's day through endDate's day.
            var dateFilterClause = $" AND (A_DATE >= '{startDate.ToString("yyyy-MM-dd")}' AND A_DATE <= '{endDate.ToString("yyyy-MM-dd")}') ";

            var owners = "'" + String.Join("','", ownerList) + "'";
            var whereClause = " OWNER IN(" + owners + ") ";

            if (cosTypeList != null && cosTypeList.Count > 0)
            {
                cosTypeList.RemoveDuplications();
                var costTypes = "'" + String.Join("','", cosTypeList) + "'";
                whereClause += " AND MONETARYTYPE IN(" + costTypes + ") ";
            }

            if (!string.IsNullOrWhiteSpace(MonetaryCodeId))
            {
                whereClause += " AND MONETARYCODEID='" + MonetaryCodeId.Replace("'", "''") + "' ";
                parts.Add("MONETARYCODEID");
                joins.Add("MONETARYCODEID=A.MONETARYCODEID");
            }

            // dateFilterClause is always built above, so the date range is always appended.
            if (!string.IsNullOrWhiteSpace(dateFilterClause))
            {
                whereClause += dateFilterClause;
            }

            // NOTE: STRING_AGG does not work on MSSQL as it needs sqlserver version 2016 or above. So I had to use alternate way

            var columnsGroup = string.Join(",", parts);
            var condition = string.Join(" AND ", joins);
            var query = $"SELECT OWNER, MONETARYTYPE,CURRENCY, STUFF( ( SELECT DISTINCT ',' + REFSTR FROM CASHOUTVALUE WHERE {condition} FOR XML PATH('')) , 1, 1, '')  {"\"REFSTRLIST\""} " +
                                      $"FROM CASHOUTVALUE {"\"A\""} WHERE {whereClause} GROUP BY {columnsGroup}";

            return aCntx.ModelSource.GetDataSetSql(query);
        }

        public static AlfaDataSet GetBudgetValuesByFilter(IAlfaContext aCntx, string MonetaryCodeId, List<AlfaReference> ownerList, List<AlfaReference> cosTypeList, List<AlfaReference> currencyList, List<int> years)
        {
            // Both the owner list and the cost type list are required here; if either is null, the
            // method returns null.
            if (ownerList == null || cosTypeList == null)
            {
                return null;
            }

            var parts = new List<string>() { "OWNER", "MONETARYTYPE", "CURRENCY" };
            var currencies = "'" + String.Join("','", currencyList) + "'";
            var owners = "'" + String.Join("','", ownerList) + "'";
            var costTypes = "'" + String.Join("','", cosTypeList) + "'";
            var strYears = years.Count > 0 ? String.Join(",", years) : string.Empty;
            // Unlike the grouping methods, this one always filters owners, cost types and
            // currencies together and does not remove duplicates.
            var whereClause = $" OWNER IN({owners}) AND MONETARYTYPE IN({costTypes}) AND CURRENCY IN ({currencies}) ";

            if (!string.IsNullOrWhiteSpace(MonetaryCodeId))
            {
                whereClause += " AND MONETARYCODEID='" + MonetaryCodeId.Replace("'", "''") + "' ";
                parts.Add("MONETARYCODEID");
            }

            if (!string.IsNullOrWhiteSpace(strYears))
            {
                whereClause += " AND YEAR IN(" + strYears + ") ";
            }

            // UNIQUEID joins the key columns with '|' using SQL string '+'. For example, OWNER O1,
            // MONETARYTYPE T1 and CURRENCY C1 give 'O1|T1|C1'; when a code is given, '|' plus
            // MONETARYCODEID is added at the end.
            var columnSelect = string.Join("+'|'+", parts);
            var query = $"SELECT * ,{columnSelect} {"\"UNIQUEID\""} FROM BUDGETVALUE {"\"A\""} WHERE {whereClause}";
            var ds = aCntx.ModelSource.GetDataSetSql(query);
            // Rows are returned with their Reference taken from REFSTR, so callers can address
            // them as instances.
            ds.SetRowReferenceFromColumn("REFSTR");
            return ds;
        }

        public static AlfaDataSet GetCashoutValuesByFilter(IAlfaContext aCntx, string MonetaryCodeId, List<AlfaReference> ownerList, List<AlfaReference> cosTypeList, List<AlfaReference> currencyList, DateTime startDate, DateTime endDate)
        {
            if (ownerList == null || cosTypeList == null)
            {
                return null;
            }

            // Builds the same query as GetBudgetValuesByFilter, but on CASHOUTVALUE, always adding
            // the inclusive A_DATE range instead of a year filter.
            var parts = new List<string>() { "OWNER", "MONETARYTYPE", "CURRENCY" };
            var currencies = "'" + String.Join("','", currencyList) + "'";
            var owners = "'" + String.Join("','", ownerList) + "'";
            var costTypes = "'" + String.Join("','", cosTypeList) + "'";
            var dateFilterClause = $" AND (A_DATE >= '{startDate.ToString("yyyy-MM-dd")}' AND A_DATE <= '{endDate.ToString("yyyy-MM-dd")}') ";
            var whereClause = $" OWNER IN({owners}) AND MONETARYTYPE IN({costTypes}) AND CURRENCY IN ({currencies}) ";

            if (!string.IsNullOrWhiteSpace(MonetaryCodeId))
            {
                whereClause += " AND MONETARYCODEID='" + MonetaryCodeId.Replace("'", "''") + "' ";
                parts.Add("MONETARYCODEID");
            }

            if (!string.IsNullOrWhiteSpace(dateFilterClause))
            {
                whereClause += dateFilterClause;
            }

            var columnSelect = string.Join("+'|'+", parts);
            var query = $"SELECT * ,{columnSelect}  {"\"UNIQUEID\""} FROM CASHOUTVALUE {"\"A\""} WHERE {whereClause}";
            var ds = aCntx.ModelSource.GetDataSetSql(query);
            ds.SetRowReferenceFromColumn("REFSTR");
            return ds;
        }

        public static void DeleteBulkInstances(IAlfaContext aCntx, AlfaRefArray insts)
        {
            // Passes the whole array to the model source in a single call.
            aCntx.ModelSource.DeleteInstances(insts);
        }

        public static void DeleteInstances(IAlfaContext aCntx, AlfaRefArray insts)
        {
            // Deletes instances one at a time through the context, in array order.
            foreach (AlfaReference r in insts)
            {
                aCntx.DeleteInstance(r);
            }
        }

        public static void InsertBulkInstances(IAlfaContext aCntx, AlfaInstArray insts)
        {
            // Passes the whole array to the model source for insertion in a single call.
            aCntx.ModelSource.InsertInstancesIntoDatabase(insts);
        }

        public static AlfaDataSet GetImagePropertyDataSet(AlfaDataSet ds)
        {
            // Builds a one-column Name data set: each new row takes the string from the source
            // row's second column (index 1) and keeps the source row's Reference.
            AlfaDataSet dsRet = new AlfaDataSet();
            dsRet.AddColumn("Name", AlfaValueType.String, true);
            foreach (AlfaDataSetRow dsRow in ds.Rows)
            {
                AlfaDataSetRow relationRow = dsRet.AddEmptyRow();
                relationRow.Values[0].Set(dsRow.GetString(1, true));
                relationRow.Reference = dsRow.Reference;
            }
            // Sorting happens after all rows are added, so the returned order comes from Sort, not
            // from the source data set.
            dsRet.Sort();
            return dsRet;
        }

        public static AlfaDataSet GetBudgetOwnerANDMonetaryType(IAlfaContext aCntx)
        {
            // Returns the distinct OWNER and MONETARYTYPE pairs in BUDGETVALUE; rows missing
            // either value are left out.
            string query = "SELECT DISTINCT OWNER,MONETARYTYPE FROM BUDGETVALUE WHERE OWNER IS NOT NULL AND MONETARYTYPE IS NOT NULL";
            return aCntx.ModelSource.GetDataSetSql(query);
        }

        public static AlfaDataSet GetCashOutOwnerANDMonetaryType(IAlfaContext aCntx)
        {
            // Returns the same distinct non-null pairs, taken from CASHOUTVALUE.
            string query = "SELECT DISTINCT OWNER,MONETARYTYPE FROM CASHOUTVALUE WHERE OWNER IS NOT NULL AND MONETARYTYPE IS NOT NULL";
            return aCntx.ModelSource.GetDataSetSql(query);
        }

        public static AlfaDataSet GetProjectsToCaptureCost(IAlfaContext aCntx)
        {
            AlfaStrArray propNames = new AlfaStrArray();
            // Queries the Project class for REFSTR only; the Where text below is passed to the
            // context's data set query exactly as written.
            var oAlfaSql = new AlfaSql("Project", "REFSTR", "");

            oAlfaSql.Where = "(AND Type='Project' BusinessCase IS NOT NULL)";

            return aCntx.GetDataSet(oAlfaSql);
        }

        public static DCTStatusArray GetLatestDCTStatus(IAlfaContext aCntx)
        {
            DCTStatusArray DCTStatusList = new DCTStatusArray();
            // ROW_NUMBER is computed per DCT with the newest row first, so RowNum = 1 keeps each
            // DCT's latest status row.
            string query = "SELECT REFSTR,DCT,RUNTIME_DCT,TOTAL_RECORDS,UPLOADED_RECORDS,DISCARDED_RECORDS,CREATION_DATE,IDOC,MESSAGE,DCTUPLOADFILE,STATUS,EVENT " +
                            " FROM " +
                            " ( " +
                                " SELECT ROW_NUMBER() OVER(PARTITION BY DCT ORDER BY CREATION_DATE desc) as RowNum, * FROM ALFA_DCT_STATUS " +
                            " ) TEMP WHERE RowNum = 1";
            AlfaDataSet DCTStatusDataSet = aCntx.ModelSource.GetDataSetSql(query);
            if (DCTStatusDataSet.Count == 0)
            {
                // When there are no status rows, the method returns an empty array, not null.
                return DCTStatusList;
            }

            // This must run before the loop so that each row's Reference comes from REFSTR.
            DCTStatusDataSet.SetRowReferenceFromColumn("REFSTR");
            for (int i = 0; i < DCTStatusDataSet.Count; i++)
            {
                // Creates one DCTStatus per DCT; each RefStr string is the text form of the
                // reference read just before it.
                DCTStatus oDctStatus = new DCTStatus();
                oDctStatus.Reference = DCTStatusDataSet[i].Reference;
                oDctStatus.RefStr = DCTStatusDataSet[i].Reference.ToString();
                oDctStatus.RUNTIME_DCT = DCTStatusDataSet.GetReference(i, "RUNTIME_DCT");
                oDctStatus.CREATION_DATE = DCTStatusDataSet.GetDate(i, "CREATION_DATE");
                oDctStatus.DCT = DCTStatusDataSet.GetReference(i, "DCT");
                oDctStatus.DISCARDED_RECORDS = DCTStatusDataSet.GetInt(i, "DISCARDED_RECORDS");
                oDctStatus.TOTAL_RECORDS = DCTStatusDataSet.GetInt(i, "TOTAL_RECORDS");
                oDctStatus.UPLOADED_RECORDS = DCTStatusDataSet.GetInt(i, "UPLOADED_RECORDS");
                oDctStatus.RUNTIME_DCT_RefStr = oDctStatus.RUNTIME_DCT.ToString();
                oDctStatus.DCTRefStr = oDctStatus.DCT.ToString();
                oDctStatus.IDOC = DCTStatusDataSet.GetReference(i, "IDOC");
                DCTStatusList.Add(oDctStatus);
            }
            return DCTStatusList;
        }

        public static AlfaDataSet GetDCTStatusByDCT(IAlfaContext aCntx, AlfaReference dctRefrence)
        {
            // The returned data set uses the layout from DataSetManager, and it comes back empty
            // rather than null when the DCT has no status rows.
            AlfaDataSet DCTStatusDataSet = DataSetManager.CreateDCTStatusDataSet();
            DCTStatusArray DCTStatusList = new DCTStatusArray();
            AlfaClass DCTStatusSQL = aCntx.FindClassByName("ALFA_DCT_STATUS");
            // Selects every status row of the DCT, newest first, with the reference written into
            // the query as a quoted literal.
            string query = "SELECT REFSTR , TOTAL_RECORDS , UPLOADED_RECORDS, DISCARDED_RECORDS, CREATION_DATE FROM ALFA_DCT_STATUS " +
                            " WHERE  DCT = '" + dctRefrence + "'" + " ORDER BY CREATION_DATE DESC ";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(query);
            if (ds.Count == 0)
            {
                return DCTStatusDataSet;
            }
            // The DCT's Name is read once and written into every row's DCT column in place of the
            // reference.
            var dctName = aCntx.GetStrValue(dctRefrence, "Name");
            ds.SetRowReferenceFromColumn("REFSTR");
            for (int i = 0; i < ds.Count; i++)
            {
                var row = DCTStatusDataSet.AddEmptyRow();
                // Target columns are looked up by name, so the column order of the created layout
                // does not matter here.
                row.Values[DCTStatusDataSet.GetColIndex("DCT")].Set(dctName);
                row.Values[DCTStatusDataSet.GetColIndex("TOTAL_RECORDS")].Set(ds.GetInt(i, "TOTAL_RECORDS"));
                row.Values[DCTStatusDataSet.GetColIndex("UPLOADED_RECORDS")].Set(ds.GetInt(i, "UPLOADED_RECORDS"));
                row.Values[DCTStatusDataSet.GetColIndex("DISCARDED_RECORDS")].Set(ds.GetInt(i, "DISCARDED_RECORDS"));
                row.Values[DCTStatusDataSet.GetColIndex("CREATION_DATE")].Set(ds.GetDate(i, "CREATION_DATE"));
                // Each row keeps the Reference of its status row, which comes from REFSTR.
                row.Reference = ds[i].Reference;
            }
            return DCTStatusDataSet;
        }
    }
}
