/*
 * Saves and loads trained clustering models as chunked binary instances of ALFA_NAV_MODELS.
 * StoreModelStreamInDB assigns a new GUID and hands the stream to UploadModelData, which creates
 * one instance per portion, each also carrying the column names, cluster count and metrics.
 * ReadModelDetailsFromDB joins the portions in PORTION order into a memory stream.
 * GetLatestModelID returns the GUID with the highest instance ID.
 */
using System;
using System.Text;
using AlfaCore;
using Briritor.Extensions.Helpers;
using QuanoLix;
using Microsoft.ML.Data;
using System.IO;

namespace Briritor.Extensions.Core
{
    public class RecommendationModelManager
    {
        /// <summary>
        /// These names are used both in SQL text and in instance writes, so they must match the
        /// class and attribute names in the model.
        /// </summary>
        public const string ALFATABLE_NAVMODELS_NAME = "ALFA_NAV_MODELS";
        public const string ALFATABLE_NAVMODELS_MODELCOLUMNS = "MODELCOLUMNS";
        public const string ALFA_NAVMODELS_CONTENT = "MODELCONTENT";
        public const string ALFA_NAVMODELS_PORTION = "PORTION";
        public const string ALFA_NAVMODELS_INSTID = "ALFA_INSTID";
        public const string ALFA_NAVMODELS_GUID = "GUID";
        public const string ALFA_RECOMFLOW_MAXCLUSTERS = "MAXCLUSTER";
        public const string ALFA_RECOMFLOW_AVERAGEDISTANCE = "AVERAGEDISTANCE";
        public const string ALFA_RECOMFLOW_DBINDEX = "DBINDEX";
        IAlfaContext _cntx;
        PresentationUsageConfig _objDefaultConfig;
        private string _sTempPath = String.Empty;

        public RecommendationModelManager(IAlfaContext cntx, string sTempPath)
        {
            _cntx = cntx;
            _sTempPath = sTempPath;
            _objDefaultConfig = new PresentationUsageConfig(cntx);
            _objDefaultConfig.ReadConfig();
        }

        public PresentationUsageConfig oDefaultConfig
        {
            get { return _objDefaultConfig; }
        }

        /// <summary>
        /// Returns an empty string when the class is not defined or the upload fails, so callers
        /// must check for empty.
        /// </summary>
        public String StoreModelStreamInDB(Stream anOStream, AlfaStrArray anColNames, ClusteringMetrics clMetrics, int iClusters)
        {
            //Check for the existence of table
            if (_cntx.FindClassByName(ALFATABLE_NAVMODELS_NAME) == null) { return string.Empty; }

            String sGUID = AlfaGuid.New();

            //Upload doc to database
            if (!UploadModelData(anOStream, sGUID, anColNames, clMetrics, iClusters))
                sGUID = string.Empty;

            return sGUID;
        }

        /// <summary>
        /// Returns (null, null) when the count query gives no row or when no content rows exist. A
        /// count of 0 falls through to the content query, which then finds nothing. The returned
        /// MemoryStream is left positioned at its end after the writes, so a reader must seek to 0
        /// first.
        /// </summary>
        public (Stream stream, AlfaStrArray anarrPresentationNodes) ReadModelDetailsFromDB(String sReference)
        {
            Stream oStream = new MemoryStream();

            int iCount = -1;

            string sSafeReference = sReference?.Replace("'", "''");

            string sSql = $"SELECT COUNT(*) as COUNTVAL FROM {ALFATABLE_NAVMODELS_NAME} WHERE {ALFA_NAVMODELS_GUID} = '{sSafeReference}'";

            AlfaDataSet oColDetails = _cntx.ModelSource.GetDataSetSql(sSql);

            if (oColDetails != null && oColDetails.Rows.Count > 0)
            {
                iCount = oColDetails.GetInt(0, "COUNTVAL");
            }

            if (iCount == -1) { return (null, null); }

            sSql = $"SELECT REFSTR, {ALFA_NAVMODELS_CONTENT}, {ALFA_NAVMODELS_PORTION}, {ALFATABLE_NAVMODELS_MODELCOLUMNS} FROM {ALFATABLE_NAVMODELS_NAME} WHERE {ALFA_NAVMODELS_GUID} = '{sSafeReference}' ORDER BY {ALFA_NAVMODELS_PORTION}";

            AlfaDataSet oDs = _cntx.ModelSource.GetDataSetSql(sSql);

            if (oDs == null || oDs.Rows.Count <= 0) { return (null, null); }

            // Column names are read from the first portion's instance through its REFSTR
            // reference.
            AlfaStrArray anColNames = _cntx.GetStrArrayValue(oDs.Rows[0].GetReference(0), ALFATABLE_NAVMODELS_MODELCOLUMNS);

            for (int iCount1 = 0; iCount1 < oDs.Rows.Count; iCount1++)
            {
                byte[] bData = (byte[])oDs.GetValue(iCount1, ALFA_NAVMODELS_CONTENT).Datum;
                oStream.Write(bData, 0, bData.Length);
            }

            return (oStream, anColNames);
        }

        /// <summary>
        /// Rows are ordered by descending ALFA_INSTID, so the first row belongs to the newest
        /// instance. The method returns an empty string when no rows exist.
        /// </summary>
        public String GetLatestModelID()
        {
            String sGUID = string.Empty;

            string sSql = $"SELECT * FROM {ALFATABLE_NAVMODELS_NAME} Order by {ALFA_NAVMODELS_INSTID} desc";

            AlfaDataSet oDs = _cntx.ModelSource.GetDataSetSql(sSql);

            if (oDs != null && oDs.Rows.Count > 0)
            {
                sGUID = oDs.GetString(0, ALFA_NAVMODELS_GUID);
            }

            return sGUID;
        }

        /// <summary>
        /// Cuts the stream into portions of IDocChunk megabytes, or one portion when IDocChunk is
        /// -1, numbered from 0. For example, a 5 MB stream with IDocChunk 2 gives portions 0, 1 and
        /// 2 of 2, 2 and 1 MB. Any exception is logged and reported as false.
        /// </summary>
        private bool UploadModelData(Stream aStream, string aGuid, AlfaStrArray anColNames, ClusteringMetrics clMetrics, int iClusters)
        {
            int iData = (int)aStream.Length;

            int iPortion = 0;
            int iDocChunk = _cntx.ModelSource.Alias.IDocChunk;

            int iReaded = 0;

            try
            {
                while (iReaded < iData)
                {
                    int iToRead = iData - iReaded;
                    if (iDocChunk != -1)
                        iToRead = Math.Min(iToRead, iDocChunk * 1024 * 1024);

                    byte[] bocData = new byte[iToRead];

                    // Rewinds before the first portion, so the caller's stream position does not
                    // affect what is read.
                    if (iPortion == 0) { aStream.Seek(0, SeekOrigin.Begin); }

                    aStream.Read(bocData, 0, iToRead);
                    iReaded += iToRead;

                    AlfaInstance oAi = _cntx.CreateInstance(ALFATABLE_NAVMODELS_NAME);
                    oAi.PutValue(ALFA_NAVMODELS_CONTENT, bocData);
                    oAi.PutValue(ALFA_NAVMODELS_PORTION, iPortion);
                    oAi.PutValue(ALFA_NAVMODELS_GUID, aGuid);
                    oAi.PutValue(ALFATABLE_NAVMODELS_MODELCOLUMNS, anColNames);

                    // The cluster count and metrics are repeated on every portion of the same
                    // GUID.
                    oAi.PutValue(ALFA_RECOMFLOW_MAXCLUSTERS, iClusters);
                    oAi.PutValue(ALFA_RECOMFLOW_AVERAGEDISTANCE, clMetrics.AverageDistance);
                    oAi.PutValue(ALFA_RECOMFLOW_DBINDEX, clMetrics.DaviesBouldinIndex);

                    iPortion++;
                }
                return true;
            }
            catch
            {
                FileHelper.WriteToLogHelper("Error UploadModelData", LogSubjects.Application, LogHelperType.Error);
                return false;
            }
        }
    }
}
