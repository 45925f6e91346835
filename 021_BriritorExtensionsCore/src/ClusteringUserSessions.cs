/*
 * Groups user navigation sessions with ML.NET K-Means, stores the chosen model, and later assigns
 * a new session to a cluster so that similar stored flows can be returned. ClusterSessions writes
 * the input dataset to a CSV file and loads it back with the session ID in column 0 and the
 * remaining columns as one feature vector. It then looks for a workable cluster count:
 * GetRangeValues proposes ranges, GetTransformer and ExecuteStepRange narrow them, and CheckToFit
 * trains each candidate. The winning model is saved to the database inside an in-memory
 * transaction, and one recommended-flow instance is created for each session that matches a
 * prediction. GetModelPrediction reloads a stored model, predicts a cluster for a 0/1 presentation
 * vector, and ranks that cluster's stored flows by cosine similarity. Configuration values come
 * from the RecommendationModelManager built in the constructor.
 */
#region Using Directives
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using Microsoft.ML;
using Microsoft.ML.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using static System.Collections.Specialized.BitVector32;
using static Microsoft.ML.DataOperationsCatalog;
using Microsoft.ML.Trainers;
#endregion

namespace Briritor.Extensions.Core
{
    public class ClusteringUserSessions
    {
        #region Variables
        /// <summary>
        /// These class and attribute names are used both when flows are written in
        /// SaveCustomerSegmentationCSV and in the SQL text built by GetNearestMatch, so the two
        /// must stay consistent.
        /// </summary>
        public const string ALFATABLE_RECOMMENDATIONFLOWS = "ALFA_NAV_RECOMMENDEDFLOWS";

        public const string ALFA_RECOMFLOW_SUBSESSION_ID = "SUBSESSION_ID";

        public const string ALFA_RECOMFLOW_ALFACOL_TRACKID = "ALFACOL_TRACKID";

        public const string ALFA_RECOMFLOW_PRESENTATION_NAMES = "PRESENTATION_NAMES";

        public const string ALFA_RECOMFLOW_NAVMODELREF = "NAVMODEL_REF";

        public const string ALFA_RECOMFLOW_CLUSTERID = "MODEL_CLUSTERID";

        /// <summary>
        /// The name is shared by the TextLoader column, the KMeans options, Evaluate and the
        /// prediction schema. GetModelPrediction indexes a schema built from PresentationUsageData
        /// by this name, so that type needs a column with the same name.
        /// </summary>
        public const string ALFA_KMEAN_Features = "Features";        

        /// <summary>
        /// Supplies the engine configuration (MinStepsUnderSession, MaxThreadCount, GramDegree) and
        /// stores and reads serialized models.
        /// </summary>
        RecommendationModelManager _oRecModelMgr;

        private IAlfaContext _cntx;

        string _sDestPath = String.Empty;     
        #endregion

        #region Constructors
        public ClusteringUserSessions(IAlfaContext cntx, string sDestPath)
        {
            _cntx = cntx;
            _sDestPath = sDestPath;     
            _oRecModelMgr = new RecommendationModelManager(_cntx, _sDestPath);

        }

        #endregion
        /// <summary>
        /// Expects anIpDs to hold the session ID in its first column and one feature per remaining
        /// column. iUniqueSessions sets the upper bound of the cluster-count search.
        /// </summary>
        public void ClusterSessions(AlfaDataSet anIpDs, string sFileDir, int iUniqueSessions, List<PresentationUsageData> lstProcessedNavigationFlow)
        {
            // The directory is concatenated directly, so sFileDir must already end with a path
            // separator.
            string sCsvFinalPath = sFileDir + @"PresentationMatrix.csv";

            // A fixed seed makes K-Means initialization repeatable, so the same data gives the
            // same clusters on every run.
            MLContext anMlCntx = new MLContext(seed: 1);

            List<string> iColNames = CreateCsvFile(anIpDs, sCsvFinalPath);


            // Column 0 is read as the string ID, and columns 1 to Count-1 are read as one float
            // vector. For example, a dataset with 5 columns yields a 4-element feature vector.
            // hasHeader skips the header line that CreateCsvFile writes.
            IDataView textData = anMlCntx.Data.LoadFromTextFile(sCsvFinalPath,
               new[]
              {
                    new TextLoader.Column("SessionID", DataKind.String, 0),
                    new TextLoader.Column(ALFA_KMEAN_Features, DataKind.Single, new[] { new TextLoader.Range(1, anIpDs.Columns.Count-1) })
               },
                separatorChar: ',',  // Ensure this matches your CSV delimiter
                hasHeader: true
                );


            ITransformer trainedModel = default(ITransformer);

            Dictionary<int, int> dtRangeValues = GetRangeValues(iUniqueSessions);



            // trainedModel is filled by reference only when some fit succeeds, and the returned
            // count is the cluster count that produced it.
            int iCluster = GetTransformer(dtRangeValues, anMlCntx, textData, ref trainedModel);

            // When no candidate count trains, the method logs the failure and returns before any
            // transaction is opened or any data is written.
            if (trainedModel == null || iCluster <= -1)
            {
                FileHelper.WriteLogs($"Clustering failed.", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);
                return;
            }

            FileHelper.WriteLogs($"Final clustering for execution : {iCluster}", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);


            DateTime time = DateTime.UtcNow;
            var transformedTestData = trainedModel.Transform(textData);


            #region Metrics

            // The metrics are computed on the same rows the model was trained on and are stored
            // with the model in SaveClusterDetails.
            var anClsMetrics = anMlCntx.Clustering.Evaluate(transformedTestData, scoreColumnName: "Score", featureColumnName: ALFA_KMEAN_Features);

            #endregion

            SaveClusterDetails(anMlCntx, trainedModel, textData, iColNames, iCluster, lstProcessedNavigationFlow, anClsMetrics);
            FileHelper.WriteLogs($"Time to save model details : {DateTime.UtcNow.Subtract(time).TotalSeconds} seconds.", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);

        }

        /// <summary>
        /// Walks the (start, end) ranges in enumeration order and stops at the first range that
        /// produces a model. If the start count fits, the end count is tried next. When the end
        /// count fails, a gap larger than MinStepsUnderSession is split with GetStepRangeValues and
        /// searched recursively; a smaller gap is scanned count by count. If the start count does
        /// not fit, the method moves on to the next, smaller range.
        /// </summary>
        private int GetTransformer(Dictionary<int, int> dtRangeValues, MLContext anMlCntx, IDataView fullData, ref ITransformer trainedModel)
        {
            int iLastClusterRan = -1;
            foreach (KeyValuePair<int, int> keyPair in dtRangeValues)
            {
                // A model may already have been set by a recursive call or a step scan in an
                // earlier iteration, which ends the search.
                if (trainedModel != null)
                    break;

                int iStartCluster = keyPair.Key;

                int iEndCluster = keyPair.Value;

                // The model fitted at the start count is discarded and serves only as a check, so
                // that count is trained again later if it ends up chosen.
                if (CheckToFit(anMlCntx, iStartCluster, fullData) != null)
                {
                    ITransformer iSecondModel = CheckToFit(anMlCntx, iEndCluster, fullData);
                    if (iSecondModel != null)
                    {
                        iLastClusterRan = iEndCluster;
                        trainedModel = iSecondModel;
                        break;
                    }
                    else
                    {
                        Dictionary<int, int> dtDetailed = new Dictionary<int, int>();
                       
                        int iDiffBet = iEndCluster - iStartCluster;

                        // If any part of the configuration is null, the lifted comparison yields
                        // false and the linear scan runs instead.
                        if (iDiffBet > _oRecModelMgr?.oDefaultConfig?.anRecommenEngineConfig?.MinStepsUnderSession)
                        {
                            dtDetailed = GetStepRangeValues(iEndCluster, iStartCluster);

                            // The recursive call shares the same trainedModel reference. If it
                            // returns -1 with no model, the outer loop continues with its next
                            // range.
                            iLastClusterRan = GetTransformer(dtDetailed, anMlCntx, fullData, ref trainedModel);


                        }
                        else
                        {
                            iLastClusterRan = ExecuteStepRange(iStartCluster, iEndCluster, anMlCntx, fullData, ref trainedModel);
                        }
                    }
                }

            }

            return iLastClusterRan;
        }

        /// <summary>
        /// Tries counts from iEndCluster down to iStartCluster + 1 and keeps the first that trains;
        /// only then does it fall back to iStartCluster. With start 10 and end 13, it tries 13, 12,
        /// 11 and then 10.
        /// </summary>
        private int ExecuteStepRange(int iStartCluster, int iEndCluster, MLContext anMlCntx, IDataView fullData, ref ITransformer trainedModel)
        {
            int iLastClusterRan = -1;

            FileHelper.WriteLogs($"Executing step range : {iStartCluster} - {iEndCluster}", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);

            for (int i = iEndCluster; i >= (iStartCluster + 1); i--)
            {
                trainedModel = CheckToFit(anMlCntx, i, fullData);
                if (trainedModel != null)
                {
                    iLastClusterRan = i;
                    break;
                }
            }

            // Returns iStartCluster even if this last fit returns null, so callers rely on
            // trainedModel being non-null to detect success.
            if (iLastClusterRan == -1)
            {
                trainedModel = CheckToFit(anMlCntx, iStartCluster, fullData);
                iLastClusterRan = iStartCluster;
            }

            return iLastClusterRan;
        }

        /// <summary>
        /// Any exception during fitting or evaluation is logged and turned into a null result, so
        /// callers treat null as "this count does not fit".
        /// </summary>
        private ITransformer CheckToFit(MLContext anMlCntx, int iCluster, IDataView fullData)
        {
            ITransformer trainedModel = default(ITransformer);


            // When the configuration is missing, NumberOfThreads is null and the trainer picks its
            // own thread count.
            KMeansTrainer.Options options = new KMeansTrainer.Options
            {
                NumberOfClusters = iCluster,
                NumberOfThreads = _oRecModelMgr?.oDefaultConfig?.anRecommenEngineConfig?.MaxThreadCount,
                FeatureColumnName = ALFA_KMEAN_Features,
            };
            try
            {
                var estimator = anMlCntx.Clustering.Trainers.KMeans(options);
                trainedModel = estimator.Fit(fullData);
                var tranformEval = trainedModel.Transform(fullData);
                var anClsMetrics = anMlCntx.Clustering.Evaluate(tranformEval);

                PrintMetrics(anClsMetrics, iCluster);
                StoreModelOutputLocally(anMlCntx, fullData, trainedModel, iCluster);
                FileHelper.WriteLogs($"Clustering passed @ {iCluster}", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs($"Clustering fail @ {iCluster} - {ex.GetExceptionMessage()}", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);
                return null;
            }

            return trainedModel;
        }


        /// <summary>
        /// Builds halving ranges. With 100 sessions and MinStepsUnderSession 5, it gives (50,99),
        /// (25,49) and (12,24), and stops at (6,11) because 11-6 is not greater than 5. With few
        /// sessions, or a null configuration, the dictionary is empty and clustering fails.
        /// </summary>
        private Dictionary<int, int> GetRangeValues(int iUniqueSessionID)
        {
            Dictionary<int, int> dtRangeValues = new Dictionary<int, int>();

            int iDelUniqueVal = iUniqueSessionID / 2;

            int iPrevUniqueVal = iUniqueSessionID - 1;

            while ((iPrevUniqueVal - iDelUniqueVal) > _oRecModelMgr?.oDefaultConfig?.anRecommenEngineConfig?.MinStepsUnderSession)
            {
                dtRangeValues.Add(iDelUniqueVal, iPrevUniqueVal);
                iPrevUniqueVal = iDelUniqueVal - 1;
                iDelUniqueVal = iDelUniqueVal / 2;
            }

            return dtRangeValues;
        }

        /// <summary>
        /// Splits a failed range into steps of MinStepsUnderSession, starting just below iEndVal,
        /// which has already failed. With end 50, lower bound 25 and step 5, it gives (45,49),
        /// (39,44), (33,38), (27,32) and (21,26), so the last range can start below iLowerMax. It
        /// is only reached after the null-conditional check in GetTransformer has passed, so the
        /// configuration is non-null here.
        /// </summary>
        private Dictionary<int, int> GetStepRangeValues(int iEndVal, int iLowerMax)
        {
            Dictionary<int, int> dtRangeValues = new Dictionary<int, int>();

            int iDelUniqueVal = iEndVal - _oRecModelMgr.oDefaultConfig.anRecommenEngineConfig.MinStepsUnderSession;

            int iPrevUniqueVal = iEndVal - 1;

            while (iPrevUniqueVal > (iLowerMax))
            {
                dtRangeValues.Add(iDelUniqueVal, iPrevUniqueVal);
                iPrevUniqueVal = iDelUniqueVal - 1;
                iDelUniqueVal = iPrevUniqueVal - _oRecModelMgr.oDefaultConfig.anRecommenEngineConfig.MinStepsUnderSession;
            }

            return dtRangeValues;
        }




        /// <summary>
        /// Saves the trained model and the cluster assigned to each session.
        /// </summary>
        /// <param name="anMlCntx">Machine learning context</param>
        /// <param name="trainedModel">Trained K-Means model</param>
        /// <param name="fullData">The full dataset</param>
        /// <param name="iClusters">Number of clusters.</param>
        public void SaveClusterDetails(MLContext anMlCntx, ITransformer trainedModel, IDataView fullData, List<string> iColNames, int iClusters, List<PresentationUsageData> lstProcessedNavigationFlow, ClusteringMetrics clMetrics)
        {
            // The transaction is ended with false when the model cannot be stored, and with true
            // after the per-session rows are created.
            _cntx.ModelSource.StartInMemoryTransaction(true);


            // The model is serialized to memory. Position is reset to 0 before each read, because
            // Save and StoreModelStreamInDB both leave the stream at its end.
            Stream anModelStream = new MemoryStream();

            anMlCntx.Model.Save(trainedModel, fullData.Schema, anModelStream);
            anModelStream.Position = 0;

            // The stored names include the ID column first. CreatePredictableInputData treats the
            // first name read back as the ID column, matching this CSV layout.
            AlfaStrArray anarrColNames = new AlfaStrArray(iColNames.ToArray());
            string sModelRef = _oRecModelMgr.StoreModelStreamInDB(anModelStream, anarrColNames, clMetrics, iClusters);

            if (String.IsNullOrWhiteSpace(sModelRef))
            {
                _cntx.ModelSource.EndInMemoryTransaction(false);
                return;
            }

            anModelStream.Position = 0;
            SaveModelClusters(sModelRef, anModelStream, anMlCntx, fullData, lstProcessedNavigationFlow, iClusters);

            FileHelper.WriteLogs($"Model {sModelRef} - predicted for {iClusters} clusters", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);


            _cntx.ModelSource.EndInMemoryTransaction(true);
        }

        /// <summary>
        /// Returns null when the model has no stream or no names, or when GetNearestMatch finds no
        /// rows for the predicted cluster.
        /// </summary>
        public List<CosineCluster> GetModelPrediction(string sModelReference, PresentationUsageData anCurrentPresData)
        {
            var anArrModelDets = _oRecModelMgr.ReadModelDetailsFromDB(sModelReference);


            if (anArrModelDets.stream == null || anArrModelDets.anarrPresentationNodes?.Count <= 0)
                return null;


            MLContext anMlCntx = new MLContext(seed: 1);


            anCurrentPresData = CreatePredictableInputData(anCurrentPresData, anArrModelDets.anarrPresentationNodes.ToList());

            ITransformer loadedModel = anMlCntx.Model.Load(anArrModelDets.stream, out var Schema);


            // The Features column is given a fixed vector length equal to the number of feature
            // values, because the loaded K-Means model expects a vector of known size.
            SchemaDefinition customPredictionSchemaDef = SchemaDefinition.Create(typeof(PresentationUsageData));
            customPredictionSchemaDef[ALFA_KMEAN_Features].ColumnType = new VectorDataViewType(NumberDataViewType.Single, anCurrentPresData.anarrColumns.Length);



            // The true argument ignores input columns missing from the schema.
            var predictionEngine = anMlCntx.Model.CreatePredictionEngine<PresentationUsageData, ClusteringPrediction>
                (loadedModel, true, customPredictionSchemaDef);

            ClusteringPrediction prediction = new ClusteringPrediction();

            predictionEngine.Predict(anCurrentPresData, ref prediction);

            PrintClusteringMetrics(string.Join("->", anCurrentPresData.lstVisitedPresentaion), prediction);




            return GetNearestMatch(sModelReference, anCurrentPresData, prediction);
        }

        /// <summary>
        /// Builds one row with a column per stored name, puts the ID in column 0, and sets every
        /// other column to 1 if that name was visited and 0 otherwise. With names [ID, A, B, C] and
        /// visits [C, A], the result is [1, 0, 1]. Repeated visits still give 1.
        /// </summary>
        private PresentationUsageData CreatePredictableInputData(PresentationUsageData anCurrentPresData, List<string> lstColumnNames)
        {
            AlfaDataSet anIpDs = new AlfaDataSet();

            lstColumnNames.ForEach(item =>
            {
                // Null names become empty-string columns, so column positions stay aligned with
                // the stored name order.
                anIpDs.AddColumn(item ?? "", AlfaValueType.Real);
            });


            List<int> lstColIdx = new List<int>();

            anCurrentPresData.lstVisitedPresentaion.ForEach(sCol =>
            {
                int iCol = anIpDs.GetColIndex(sCol);
                lstColIdx.Add(iCol);
            });

            AlfaDataSetRow anRow = anIpDs.AddEmptyRow();

            anRow[0].Set(anCurrentPresData.userSubSessionId + "-" + anCurrentPresData.trackId);

            for (int i = 1; i < anIpDs.Columns.Count; i++)
            {
                if (lstColIdx.Contains(i))
                {
                    anRow[i].Set(1);
                }
                else
                {
                    anRow[i].Set(0);
                }
            }

            var anRowData = anRow.GetImage(",")
                .Split(',')
                .ToList();

            // Dropping the ID makes the vector length Count-1, matching training columns 1 to
            // Count-1.
            anRowData.RemoveAt(0);

            var anArr = anRowData.Select(float.Parse).ToArray();


            anCurrentPresData.anarrColumns = anArr;

            return anCurrentPresData;
        }


        /// <summary>
        /// Reloads the model from the serialized stream and scores every training row. ToArray
        /// materializes the results so that later enumerations do not rerun the pipeline.
        /// </summary>
        private void SaveModelClusters(string sModelRef, Stream anModelStream, MLContext anMlCntx, IDataView fullData, List<PresentationUsageData> lstProcessedNavigationFlow, int iClusters)
        {

            var anLoadedModel = anMlCntx.Model.Load(anModelStream, out var SchemaModel);

            var transformedTestData = anLoadedModel.Transform(fullData);

            IEnumerable<ClusteringPrediction> predictions = anMlCntx.Data.CreateEnumerable<ClusteringPrediction>(transformedTestData, false, false)
                .ToArray();

            SaveCustomerSegmentationCSV(sModelRef, predictions, lstProcessedNavigationFlow, iClusters);
        }


        /// <summary>
        /// Overwrites the file with a header of column names followed by one comma-joined line per
        /// row. It returns the names so they can be stored with the model.
        /// </summary>
        private List<string> CreateCsvFile(AlfaDataSet dsIpDs, string sFileName)
        {

            StringBuilder anStrBuilder = new StringBuilder();

            List<string> iColNames = dsIpDs
                .Columns
                .Select(col => col).ToList();

            anStrBuilder.AppendLine(string.Join(",", iColNames));


            foreach (AlfaDataSetRow ParentNode in dsIpDs.Rows)
            {
                string sRow = ParentNode.GetImage(",");
                anStrBuilder.AppendLine(sRow);
            }
            File.WriteAllText(sFileName, anStrBuilder.ToString());

            return iColNames;
        }

        private void SaveCustomerSegmentationCSV(string sModelRef, IEnumerable<ClusteringPrediction> predictions, List<PresentationUsageData> lstProcessedNavigationFlow, int iClusters)
        {
            // Without the recommended-flows class, no rows are written and no per-cluster
            // distances are logged.
            if (_cntx.FindClassByName(ALFATABLE_RECOMMENDATIONFLOWS) == null)
                return;

            #region Unwrapped


            List<string> lstClusterMatch = new List<string>();

            // Iterate through each cluster's predictions
            for (int iClust = 1; iClust <= iClusters; iClust++)
            {
                List<string> dCluster = predictions.ToList().Where(item => item.SelectedClusterId == iClust).ToList().Select(item => item.SessionID).ToList();

                lstClusterMatch.Add($"{iClust}-{dCluster.Count}");
            }

            #endregion



            Dictionary<int, List<float>> dtClusteringDetails = new Dictionary<int, List<float>>();

            predictions.ToList()
                .ForEach(nPrediction =>
                {

                    // Predictions are matched to flows by the "subsession-track" string, the same
                    // ID format used by CreatePredictableInputData and GetNearestMatch.
                    // Predictions without a matching flow are skipped.
                    var ddt = lstProcessedNavigationFlow
                    .FirstOrDefault(item => string.Equals(nPrediction.SessionID, item.userSubSessionId + "-" + item.trackId));

                    if (ddt == null)
                        return;

                    if (ddt != null)
                    {
                        // Instances are created while the in-memory transaction opened by
                        // SaveClusterDetails is active.
                        var anInstance = _cntx.CreateInstance(ALFATABLE_RECOMMENDATIONFLOWS);

                        anInstance.PutValue(ALFA_RECOMFLOW_SUBSESSION_ID, ddt.userSubSessionId);
                        anInstance.PutValue(ALFA_RECOMFLOW_ALFACOL_TRACKID, ddt.trackId);
                        anInstance.PutValue(ALFA_RECOMFLOW_CLUSTERID, Convert.ToDouble(nPrediction.SelectedClusterId));

                        // Cluster IDs start at 1 while the Distance array starts at 0, so cluster
                        // 3 reads Distance[2], its distance to its own centroid.
                        float iDistance = nPrediction.Distance[Convert.ToInt32(nPrediction.SelectedClusterId) - 1];

                        if (dtClusteringDetails.ContainsKey(Convert.ToInt32(nPrediction.SelectedClusterId)))
                        {
                            dtClusteringDetails[Convert.ToInt32(nPrediction.SelectedClusterId)].Add(iDistance);
                        }
                        else
                        {
                            dtClusteringDetails[Convert.ToInt32(nPrediction.SelectedClusterId)] = new List<float>() { iDistance };
                        }

                        AlfaStrArray anPresNames = new AlfaStrArray();

                        anPresNames.AddRange(ddt.lstVisitedPresentaion);

                        anInstance.PutValue(ALFA_RECOMFLOW_PRESENTATION_NAMES, anPresNames);
                        anInstance.PutValue(ALFA_RECOMFLOW_NAVMODELREF, sModelRef);
                    }                    
                });

            foreach(KeyValuePair<int, List<float>> ClusterMetrics in dtClusteringDetails)
            {
                // Each list holds at least one distance, so the average never divides by zero.
                FileHelper.WriteLogs($"Cluster {ClusterMetrics.Key} - average distance {ClusterMetrics.Value.Sum() / ClusterMetrics.Value.Count} - has count {ClusterMetrics.Value.Count} ", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);
            }
        }






        /// <summary>
        /// Logs the cluster predicted for an input flow.
        /// </summary>
        /// <param name="name">Input flow to log.</param>
        /// <param name="clsPrediction">Prediction to log.</param>
        private void PrintClusteringMetrics(string name, ClusteringPrediction clsPrediction)
        {
            FileHelper.WriteToLogHelper("Prediction for " + name + " input flow ", LogSubjects.Session, LogHelperType.Info);
            FileHelper.WriteToLogHelper($"Selected Cluster: {clsPrediction.SelectedClusterId}", LogSubjects.Session, LogHelperType.Info);
            FileHelper.WriteToLogHelper($"Distance:  {clsPrediction.Distance}", LogSubjects.Session, LogHelperType.Info);
        }

        private void PrintMetrics(ClusteringMetrics metrics, int iCluster)
        {
            FileHelper.WriteLogs($"Clustering Metrics {iCluster} - {metrics.AverageDistance:F2}", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);
            FileHelper.WriteLogs($"Davies Bouldin Index: {metrics.DaviesBouldinIndex:F2}", _cntx.LogWriter, QuanoLix.AlfaLogEntryType.NONE);
        }

        /// <summary>
        /// Loads every stored flow of the predicted cluster for this model and drops flows that are
        /// empty or duplicated. It scores the rest with cosine similarity at GramDegree, removes
        /// zero scores, and sorts ascending, so the most similar flows come last.
        /// </summary>
        private List<CosineCluster> GetNearestMatch(string sModelReference, PresentationUsageData anCurrentPresData, ClusteringPrediction predicition)
        {
            // Single quotes in the reference are doubled so it stays inside the SQL literal. The
            // cluster ID is numeric and is inserted directly.
            string sQuery = $"SELECT * FROM {ALFATABLE_RECOMMENDATIONFLOWS} WHERE {ALFA_RECOMFLOW_NAVMODELREF} = '{sModelReference?.Replace("'", "''")}' and {ALFA_RECOMFLOW_CLUSTERID} = {predicition.SelectedClusterId}";

            AlfaDataSet anOpDs = _cntx.ModelSource.GetDataSetSql(sQuery);

            if (anOpDs == null || anOpDs.Rows.Count <= 0)
            {
                FileHelper.WriteToLogHelper($"No records found for model {sModelReference} with cluster ID {predicition.SelectedClusterId} in {ALFA_RECOMFLOW_NAVMODELREF}. ", LogSubjects.Session, LogHelperType.Info);

                return null;
            }

            List<CosineCluster> lstRecommendations = new List<CosineCluster>();

            for (int i = 0; i < anOpDs.Rows.Count; i++)
            {
                CosineCluster anClusterMatch = new CosineCluster();

                anClusterMatch.SessionID = anOpDs.GetString(i, ALFA_RECOMFLOW_SUBSESSION_ID) + "-" + anOpDs.GetString(i, ALFA_RECOMFLOW_ALFACOL_TRACKID);
                anClusterMatch.SelectedClusterId = predicition.SelectedClusterId;

                // The row's first value supplies the reference used to read the stored
                // presentation-name array.
                AlfaReference anRef = anOpDs[i].GetReference(0);

                AlfaStrArray anPresNames = _cntx.GetStrArrayValue(anRef, ALFA_RECOMFLOW_PRESENTATION_NAMES);

                if (anPresNames.Count > 0)
                {
                    anClusterMatch.lstVisitedPres = new List<string>();
                    anClusterMatch.lstVisitedPres.AddRange(anPresNames);
                    if (!CheckForDuplicate(lstRecommendations, anPresNames))
                    {
                        lstRecommendations.Add(anClusterMatch);
                    }
                }
            }

            lstRecommendations.ForEach(item =>
            {
                // A score is computed only when both flows have at least GramDegree names and the
                // current flow is not longer than the candidate. With GramDegree 2, current [A,B]
                // against [A,B,C] is scored, while [A,B,C,D] is not. Skipped items keep the
                // dConsineVal they were created with.
                if (item.lstVisitedPres.Count < _oRecModelMgr?.oDefaultConfig?.anRecommenEngineConfig?.GramDegree || (anCurrentPresData.lstVisitedPresentaion.Count < _oRecModelMgr?.oDefaultConfig?.anRecommenEngineConfig?.GramDegree || anCurrentPresData.lstVisitedPresentaion.Count > item.lstVisitedPres.Count))
                    return;

                item.dConsineVal = Briritor.Extensions.Helpers.CosineSimilarity.Calc(anCurrentPresData.lstVisitedPresentaion, item.lstVisitedPres, _oRecModelMgr.oDefaultConfig.anRecommenEngineConfig.GramDegree);
            });


            FileHelper.WriteToLogHelper($"No of records found for model {sModelReference} with cluster ID {predicition.SelectedClusterId} - {lstRecommendations.Count} count. ", LogSubjects.Session, LogHelperType.Info);

            lstRecommendations.RemoveAll(oCos => oCos.dConsineVal == 0);


            return lstRecommendations.OrderBy(o => o.dConsineVal).ToList();



        }

        /// <summary>
        /// Flows are compared as comma-joined strings, ignoring case, so [A,b] and [a,B] count as
        /// the same flow.
        /// </summary>
        private bool CheckForDuplicate(List<CosineCluster> lstRecommendations, AlfaStrArray anFlow)
        {
            bool bExists = false;

            string sCurrenFlow = string.Join(",", anFlow);

            lstRecommendations.ForEach(itm =>
            {
                string sFlow = string.Join(",", itm.lstVisitedPres);

                if (string.Equals(sCurrenFlow, sFlow, StringComparison.OrdinalIgnoreCase))
                {
                    bExists = true;
                }
            });
            return bExists;
        }

        private void StoreModelOutputLocally(MLContext anMlCntx, IDataView fullData, ITransformer trainedModel, int iCluster)
        {
        }
    }

}
