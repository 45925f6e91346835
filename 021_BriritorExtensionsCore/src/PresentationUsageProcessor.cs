/*
 * Reads navigation rows from ALFA_PRES_USAGE_TRACKING. GetTrackSessionIDs lists the entry track
 * IDs of sufficiently long sub-sessions, and GetNavFlow loads the rows for a batch of those IDs
 * through a caller-supplied model source. GetCurrentSessionFlow rebuilds the live sub-session's
 * recent path. The config is read once in the constructor, and only MinStepsUnderSession is used
 * here.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Briritor.Extensions.Core
{
    [AlfaSourceCode(AlfaSourceCodeTranslationScan.All)]
    public class PresentationUsageProcessor
    {
        private IAlfaContext _iCntx;
        private PresentationUsageConfig oDefaultConfig;
        public PresentationUsageProcessor(IAlfaContext iCnxt)
        {
            this._iCntx = iCnxt;
            oDefaultConfig = new PresentationUsageConfig(iCnxt);
            oDefaultConfig.ReadConfig();
        }

        public List<String> GetTrackSessionIDs()
        {
            List<String> anTrackIds = new List<string>();

            // relevantSessions counts tracks per sub-session, and StartTrackID lists tracks that
            // have no navigation source. The final query keeps those entry tracks only in
            // sub-sessions with at least MinStepsUnderSession tracks. For example, a sub-session
            // with 5 tracks, one of them sourceless, and a minimum of 3 contributes that one track
            // ID.
            string sCommonTable = "WITH relevantSessions(SubSessionID,TrackCount) AS " +
                                  "(SELECT SUBSESSION_ID, " +
                                  "COUNT(*) AS 'TrackCount' FROM ALFA_PRES_USAGE_TRACKING " +
                                  "GROUP BY SUBSESSION_ID), " +
                                  "StartTrackID(SubSessionID, StartTrackID) AS " +
                                  "(SELECT aput.SUBSESSION_ID, " +
                                  "aput.TRACK_ID AS 'StartTrackID' FROM ALFA_PRES_USAGE_TRACKING aput " +
                                  "WHERE aput.NAVIGATION_SOURCE_TRACKID IS NULL GROUP BY aput.SUBSESSION_ID" +
                                  ", aput.TRACK_ID) " +
                                  "SELECT * FROM ALFA_PRES_USAGE_TRACKING aput ";

            AlfaNativeSql sqlUsage = new AlfaNativeSql(sCommonTable +
                                        $"WHERE aput.SUBSESSION_ID IN " +
                                        $"(SELECT SubSessionID FROM relevantSessions WHERE TrackCount >= {oDefaultConfig?.anRecommenEngineConfig?.MinStepsUnderSession}) " +
                                        "AND aput.TRACK_ID " +
                                        "IN (SELECT StartTrackID FROM StartTrackID WHERE SubSessionID = aput.SUBSESSION_ID) ");
            AlfaDataSet dsTrackIds = _iCntx.ModelSource.GetDataSetSql(sqlUsage);

            // A null dataset yields an empty list, and blank track IDs are skipped.
            if (dsTrackIds == null) { return anTrackIds; }

            for (int iRow = 0; iRow < dsTrackIds.Rows.Count; iRow++)
            {
                string sVal = dsTrackIds.GetString(iRow, "TRACK_ID");

                if (!string.IsNullOrWhiteSpace(sVal))
                    anTrackIds.Add(sVal);
            }
            return anTrackIds;
        }

        public AlfaDataSet GetNavFlow(List<string> lstNavTrackIds, AlfaModelSource anMsSrc)
        {
            // Single quotes are doubled and each ID is quoted, so a and b'c become 'a','b''c'. The
            // same list is matched against both columns, so a batch returns its entry rows plus
            // the rows navigated from them.
            string sNavIds = "'" + string.Join("','", lstNavTrackIds.Select(sId => sId?.Replace("'", "''"))) + "'";
            string sTableName = "ALFA_PRES_USAGE_TRACKING";

            // Ascending START_TIME is the order GetPresentationUsage keeps when it builds each
            // flow.
            string sSql = "select TRACK_ID, NAVIGATION_SOURCE_TRACKID, " +
                "PRESENTATION_NAME, NAVIGATION_SOURCE_NAME, " +
                "START_TIME, SUBSESSION_ID " +
                $"from {sTableName} where " +
                $"(NAVIGATION_SOURCE_TRACKID in ({sNavIds}) or TRACK_ID in ({sNavIds}))" +
                "order by START_TIME asc";

            return anMsSrc.GetDataSetSql(sSql);
        }

        /// <summary>
        /// Walks the sub-session's rows newest first and skips blank names and the two named
        /// presentations. It stops after adding a sourceless row once at least two names are
        /// collected, so a newest row that is itself an entry does not end the walk. Consecutive
        /// duplicates are then collapsed case-insensitively. For example, C, C, B, then A as the
        /// entry gives C, B, A; the caller reverses this.
        /// </summary>
        public List<String> GetCurrentSessionFlow(string sWebSubSessionID)
        {
            List<String> lstVisitedNodes = new List<string>();

            string sql = "select TRACK_ID, PRESENTATION_NAME, NAVIGATION_SOURCE_NAME," +
                " START_TIME, NAVIGATION_SOURCE_TRACKID " +
                $"from ALFA_PRES_USAGE_TRACKING where SUBSESSION_ID = '{sWebSubSessionID?.Replace("'", "''")}' order by START_TIME desc";

            AlfaDataSet dsUniqueFlows = _iCntx.ModelSource.GetDataSetSql(sql);

            if (dsUniqueFlows == null || dsUniqueFlows.Rows.Count <= 0) { return lstVisitedNodes; }

            for (int iRow = 0; iRow < dsUniqueFlows.Rows.Count; iRow++)
            {
                var sPresName = dsUniqueFlows.GetString(iRow, "PRESENTATION_NAME");

                if (string.IsNullOrWhiteSpace(sPresName) ||
                    string.Equals(sPresName, "bfNavigationRecommendation", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sPresName, "View_NavigationSuggesstion", StringComparison.OrdinalIgnoreCase))
                    continue;

                var vNavigationSource = dsUniqueFlows.GetString(iRow, "NAVIGATION_SOURCE_TRACKID");

                lstVisitedNodes.Add(sPresName);

                if (string.IsNullOrWhiteSpace(vNavigationSource) && lstVisitedNodes.Count > 1)
                    break;
            }

            if (lstVisitedNodes.Count <= 0) { return lstVisitedNodes; }

            List<string> lstFiltered = new List<string>();

            lstVisitedNodes.ForEach(item =>
            {
                if (lstFiltered.Count > 0 && string.Equals(lstFiltered.Last(), item, StringComparison.OrdinalIgnoreCase))
                    return;

                lstFiltered.Add(item);
            });

            return lstFiltered;
        }
    }
}
