/*
 * Clusters the objects of one model class with ML.NET k-means and turns the result into data
 * quality recommendations stored in the repository. RunClustering drives everything. It reads a
 * temporary CSV whose first column is the object ID and whose other columns are string features,
 * and searches for the largest cluster count the trainer accepts. It keeps the predictions of the
 * first model that fits when counting down from there. ClusterClasses then creates one group per
 * cluster and one ALFA_CLUSTERING record per object, and later steps read those records back to
 * tag each row of ClusterReportResultString with its cluster. Per cluster, columns that most rows
 * fill but not all are ranked, and every row leaving a ranked column empty yields an
 * ALFA_CLUSTERING_RECOMMENDATION; all steps share instance fields and depend on RunClustering's
 * call order.
 */
using QuanoLix;
using AlfaCore;
using Microsoft.ML;
using Microsoft.ML.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core
{
    /// <summary>
    /// Every step reads and writes the instance fields below, so all calls on one instance share
    /// the same state.
    /// </summary>
    [AlfaClass("ADIF_ExportHandler")]
    public class DataQualityInvoker : AlfaExecutable
    {
        AugmentedReportDef reportDef = new AugmentedReportDef();
        protected AlfaDataSet variancePropertiesDS;
        protected AugmentedReportsXMLDef reportDefxml;
        /// <summary>
        /// Seed 1 makes the random choices of every fit made through this context reproducible from
        /// run to run.
        /// </summary>
        MLContext mlContext = new MLContext(seed: 1);
        /// <summary>
        /// Row shape read back from the scored data: PredictedLabel is the 1-based cluster number
        /// and Score holds one distance per cluster indexed from 0, so the chosen cluster's
        /// distance is Distance[SelectedClusterId - 1].
        /// </summary>
        public class ClusteringPrediction
        {
            [ColumnName("PredictedLabel")]
            public uint SelectedClusterId;

            [ColumnName("Score")]
            public float[] Distance;
            /// <summary>
            /// Carries the CSV's first column through scoring unchanged, so each prediction can be
            /// matched back to its object.
            /// </summary>
            [ColumnName("ClassID")]
            public string ClassID;
        }
        public class ClusteringColumnsRanks
        {
            public int ClusterId;
            public List<ColumnsScore> ColumnNameScore;

        }

        /// <summary>
        /// score is the percentage, 0 to 100, of a cluster's rows in which ColumnName has a value.
        /// </summary>
        public class ColumnsScore
        {
            public string ColumnName;
            public double score;
        }
        /// <summary>
        /// Per-object result kept after scoring; Distance holds only the distance to the object's
        /// own cluster, not the whole Score vector.
        /// </summary>
        public class ClusteringResult
        {
            [ColumnName("PredictedLabel")]
            public uint SelectedClusterId;

            [ColumnName("Score")]
            public double Distance;
            [ColumnName("ClassID")]

            public string ClassID;
        }
        public class MetricMeanSquare
        {
            public int ClusterId;
            public double MeanSquare;
        }

        /// <summary>
        /// References of the groups created by ClusterClasses, appended in cluster order, so
        /// cluster number k is found at index k - 1.
        /// </summary>
        List<string> lstGroupRefs = new List<string>();
        /// <summary>
        /// Cluster count of the kept model; ClusterClasses creates this many groups and
        /// ClusterColumnRanks loops from 1 to this value.
        /// </summary>
        private int intClusterNumber;

        /// <summary>
        /// Minimum fill percentage a column needs within a cluster to be ranked; compared against 0
        /// to 100 scores.
        /// </summary>
        private int Threshold;
        /// <summary>
        /// Minimum row count for a cluster to be ranked; ClusterColumnRanks turns 0 into 10.
        /// </summary>
        private int ClusterSize;
        private string ParentGroupRef;
        private string Stereotype;
        private string Prefix;
        private string ClassName;
        private string ReportID;
        private string FileName;
        private string ReportRefColumn;
        /// <summary>
        /// Group class and the two relation properties between objects and groups, filled by
        /// ClassGroupPropertyMapping; an empty property name skips that direction of the link.
        /// </summary>
        private string ClassGroupName;
        private string ClassProperty;
        private string GroupProperty;
        /// <summary>
        /// Own-cluster distances of the objects, keyed by 1-based cluster number; ClusterClasses
        /// reduces them to a per-cluster average and total.
        /// </summary>
        Dictionary<int, List<float>> dtClusteringDetails = new Dictionary<int, List<float>>();

        private List<ClusteringResult> clusteringResultList;
        /// <summary>
        /// Object table supplied by the caller: column 0 is read as the class ID and each row's
        /// Reference as the object, and the later steps append ClusterID, QualityScore and
        /// QualityScoreColumns columns to it.
        /// </summary>
        private AlfaDataSet ClusterReportResultString;
        /// <summary>
        /// Ranked columns per cluster number, holding only clusters with more than one ranked
        /// column.
        /// </summary>
        private Dictionary<int, List<ColumnsScore>> clusteringColumnsRanksList;
        private AlfaDataSet QualityScoreDataset;
        private IAlfaContext Cntx;
        /// <summary>
        /// Written into QualityScoreDataset cells for empty ranked columns;
        /// InsertDataQualityRecommendation finds the cells to report by this exact text.
        /// </summary>
        private string DefaultStringMarker;
        private double ClusterAvgDistanceScore;
        private double DaviesBouldinIndex;
        private DataQualityXMLDef dataQualityXML;

        /// <summary>
        /// Runs the whole pipeline and returns QualityScoreDataset, with one row per object that
        /// leaves a ranked column empty. It also writes the chosen count back to
        /// dataQualityParameters.intClusterNumber and re-sorts ClusterReportResultString. Any
        /// failure other than the trainer's too-few-examples message is rethrown.
        /// </summary>
        public AlfaDataSet RunClustering(DataQualityParameters dataQualityParameters, IAlfaContext Ctx, string filename, DataQualityXMLDef dataQualityXMLDef)
        {
            Threshold = dataQualityParameters.Threshold;
            ClusterSize = dataQualityParameters.ClusterSize;
            Stereotype = dataQualityParameters.Stereotype;
            FileName = filename;
            ParentGroupRef = dataQualityParameters.ParentGroupRef;
            Prefix = dataQualityParameters.Prefix;
            ClusterReportResultString = dataQualityParameters.ClusterReportResultString;
            ClassName = dataQualityParameters.ClassName;
            ReportID = dataQualityParameters.ReportID;
            ReportRefColumn = dataQualityParameters.ReportRefColumn;
            DefaultStringMarker = dataQualityParameters.DefaultStringMarker;
            dataQualityXML = dataQualityXMLDef;
            Cntx = Ctx;
            FileHelper.WriteLogs("Run Clustering", Cntx.LogWriter);
            // Must run before DeleteClasses, which needs ClassGroupName, ClassProperty and
            // GroupProperty.
            ClassGroupPropertyMapping();
            DeleteClasses();
            var filePath = AlfaRunTimeEnv.TmpPhysicalPath + FileName + ".csv";
            // Index of the last column in the header: a header with 5 fields gives 4, so Features
            // covers columns 1 to 4 and column 0 becomes ClassID. Fields are split on plain
            // commas.
            var firstLine = File.ReadAllLines(filePath).Select(a => a.Split(',')).ToList()[0].Count()-1 ;
            // Features are loaded as strings, so every value is treated as a category, never as a
            // number.
            IDataView fullData = mlContext.Data.LoadFromTextFile(filePath,columns: new[]
            { new TextLoader.Column("ClassID",DataKind.String,0), new TextLoader.Column("Features", DataKind.String, new[] { new TextLoader.Range(1, firstLine) })}, separatorChar: ',', hasHeader:true);
            int minvalue = 0;
            int maxvalue = 0;
            bool maxFound = false;
            // First phase: grow the cluster count from 1000 in steps of 500 until the trainer
            // refuses; the refused count becomes the upper bound of the search. If 1000 is refused
            // at once, the bound stays 1000.
            int Clusterindexvalue = 1000;
            while(true)
            {
                try
                {
                    MLClustering(fullData, Clusterindexvalue);
                    Clusterindexvalue+=500;
                }
                catch (Exception ex)
                {
                    // Only this exact message is read as too many clusters for the data; any other
                    // failure ends the run.
                    if (ex.Message == "Failed to initialize clusters: too few examples")
                        break;
                    else throw ex;
                }
            }
            int Clusterindextemp = Clusterindexvalue;

            // Second phase narrows toward the largest accepted count, each try being a full
            // training. minvalue holds the last accepted count, and each step moves by half the
            // gap: down after a refusal, up after a success. Example with bound 1500 and counts
            // above 1200 refused: 1500 fails, try 750; 750 works, try 1125; works, try 1312;
            // fails, try 1219; and so on. It stops once a success leaves the next try within 1, or
            // after bound + 1 passes.
            for (int iter = 0; iter <= Clusterindexvalue; iter++)
            {
                bool k = false;

                try
                {
                    MLClustering(fullData, Clusterindextemp);
                    k = false;
                }
                catch (Exception ex)
                {
                    if (ex.Message == "Failed to initialize clusters: too few examples")
                        k = true;

                    else throw ex;
                }
                if (k)
                {
                    Clusterindextemp -= Math.Abs((minvalue - Clusterindextemp) / 2);
                    maxFound = false;

                }
                else
                {
                    maxvalue = Clusterindextemp;
                    int temp = Clusterindextemp;
                    Clusterindextemp += Math.Abs((minvalue - Clusterindextemp) / 2);
                    minvalue = temp;
                    maxFound = true;
                }
                if (Math.Abs(minvalue - Clusterindextemp) <= 1 && maxFound)
                    break;
            }
            // maxvalue stays 0 if no count was accepted; fewer than 2 clusters is treated as too
            // little data.
            if (maxvalue < 2)
            {
                throw new Exception("Clustering could not be performed due to insufficient data.");
            }
            // Third phase fits again from the best count downwards, keeps the first model that
            // works and leaves at the break below. Counting down only matters if a count accepted
            // during the search is refused now.
            for (int modelIndex = maxvalue; modelIndex > 1; modelIndex--)
            {
                try
                {

                    var transform = MLClustering(fullData, modelIndex);
                    var output = transform.Transform(fullData);
                    FileHelper.WriteLogs("Max Cluster successful is :" + modelIndex, Cntx.LogWriter);
                    intClusterNumber = modelIndex;
                    dataQualityParameters.intClusterNumber = modelIndex;
                    // Evaluated without labels, from the Score distances and the FeaturesOut
                    // vectors; only average distance and Davies-Bouldin index are kept.
                    var metrics = mlContext.Clustering.Evaluate(output, null, "Score", "FeaturesOut");
                    ClusterAvgDistanceScore = metrics.AverageDistance;
                    DaviesBouldinIndex = metrics.DaviesBouldinIndex;
                    // The model is saved to FileName + "model.zip" in the temp folder and loaded
                    // back, and the predictions come from the loaded copy.
                    mlContext.Model.Save(transform, fullData.Schema,AlfaRunTimeEnv.TmpPhysicalPath+ FileName + "model.zip");
                    DataViewSchema readModelSchema;
                    var ModelOutput = mlContext.Model.Load(AlfaRunTimeEnv.TmpPhysicalPath + FileName+ "model.zip", out readModelSchema);
                    var Modelporp = ModelOutput.Transform(fullData);
                    // reuseRowObject false gives a separate object per row, which ClusterOutput
                    // keeps in its lists.
                    var modelPredictions = mlContext.Data.CreateEnumerable<ClusteringPrediction>(Modelporp, reuseRowObject: false).ToArray();
                    ClusterOutput(modelPredictions, AlfaRunTimeEnv.TmpPhysicalPath + FileName+ "Applicationoutput.csv"); 

                }
                catch (Exception ex)
                {
                    if (ex.Message == "Failed to initialize clusters: too few examples")
                        continue;
                    else throw ex;
                }
                // Reached only after a successful fit, so the first working count wins.
                break;

            }
            AlfaDataSet ds = new AlfaDataSet();
            // Order matters: ClusterClasses writes the groups and records that ClusterColumns
            // reads back. ClusterColumns adds the ClusterID column that the next two steps use.
            // The recommendations need both the returned dataset and the created records.
            try
            {
                AlfaInstArray alfaInstArray = ClusterClasses();
                ClusterColumns();
                ClusterColumnRanks();
                ds = OutputElementsforDataQualityCheck();
                InsertDataQualityRecommendation(ds, alfaInstArray);

            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR);
                throw ex;
            }
            return ds;
        }
        /// <summary>
        /// Creates one ALFA_CLUSTERING_RECOMMENDATION per cell of ds holding DefaultStringMarker,
        /// linked to that object's ALFA_CLUSTERING record. When a field definition matches the
        /// column, it adds that field's type, hint and view. All inserts share one transaction.
        /// </summary>
        public void InsertDataQualityRecommendation(AlfaDataSet ds, AlfaInstArray alfaInstArray)
        {
            try
            {
                FileHelper.WriteLogs("Insert Data Quality Recommendations Clustering", Cntx.LogWriter);
                var reportDefinition = new DataQualityReportDef();
                reportDefinition.RoleTypeRefstr = new Dictionary<string, string>();
                reportDefinition.EvaluationIndicatorRefstr = new Dictionary<string, DataQualityReportDef.EvalutionIndicatorClass>();
                // Fills the role type and evaluation indicator lookups that the RoleType and
                // Indicator branches below read.
                reportDefinition.GetAdditionalEntries(Cntx.ModelSource, Cntx.FindClassByName(ClassName), string.Empty);
                var dt = new Dictionary<string, string>();
                // Maps the text of each record's sixth property value to the record's reference.
                // The lookup below uses each ds row's reference text as key, so that property must
                // carry the same text. A repeated key makes Add throw.
                for (int k = 0; k < alfaInstArray.Count; k++)
                {
                    dt.Add(alfaInstArray[k].Properties[5].ToString(), alfaInstArray[k].Reference.ToString());
                }
                try
                {
                    Cntx.StartTransaction();
                    for (int j = 0; j < ds.Rows.Count; j++)
                    {
                        for (int i = 0; i < ds.Columns.Count; i++)
                        {
                            // Cells are compared by text, and a null Datum is skipped.
                            if (ds.Rows[j][i].Datum != null && ds.Rows[j][i].Datum.ToString() == DefaultStringMarker)
                            {
                                AlfaInstance anModelClass = Cntx.CreateInstance("ALFA_CLUSTERING_RECOMMENDATION");
                                // Throws if the object has no entry in dt.
                                AlfaReference insertedKpiRef = new AlfaReference(dt[ds.Rows[j].Reference.ToString()]);
                                anModelClass.PutValue("CLUSTERING", insertedKpiRef);
                                anModelClass.PutValue("PROPERTY_NAME", ds.Columns[i].ToString());
                                anModelClass.PutValue("OBJECT", ds.Rows[j].Reference.ToRefString());
                                // Every field definition is checked, so several can match one
                                // column and later PutValue calls overwrite earlier ones. A
                                // missing XML part skips this step through the null-conditional
                                // chain.
                                dataQualityXML?.DataQualityFields?.DataQualityFieldDef?.ForEach(row =>
                                {
                                    // The first three field types match columns named
                                    // ClassName.FieldName, while Show Property matches the bare
                                    // field name.
                                    string ColumnName = ClassName + "." + row.Name;
                                    if (row.FieldType == "RoleType" && ds.Columns[i].ToString() == ColumnName)
                                    {
                                        anModelClass.PutValue("TYPE", "Role");
                                        // A role missing from the lookup leaves ROLETYPE unset
                                        // rather than failing.
                                        reportDefinition.RoleTypeRefstr.TryGetValue(row.Name, out string RoleRef);
                                        if (!string.IsNullOrEmpty(RoleRef))
                                        {
                                            anModelClass.PutValue("ROLETYPE", RoleRef);
                                        }
                                        anModelClass.PutValue("PROBLEMRESOLUTIONHINT", row.ResolutionHint);
                                        anModelClass.PutValue("PROBLEMRESOLUTIONVIEW", row.ResolutionView);
                                    }

                                    if (row.FieldType == "Indicator" && ds.Columns[i].ToString() == ColumnName)
                                    {
                                        anModelClass.PutValue("TYPE", "Indicator");
                                        reportDefinition.EvaluationIndicatorRefstr.TryGetValue(row.Name, out DataQualityReportDef.EvalutionIndicatorClass EvalutionIndicatorRef);
                                        // Indicator and evaluation types are written only when
                                        // both are known.
                                        if (EvalutionIndicatorRef != null && !string.IsNullOrEmpty(EvalutionIndicatorRef.EvalutionRefStr) && !string.IsNullOrEmpty(EvalutionIndicatorRef.IndicatorRefStr))
                                        {
                                            anModelClass.PutValue("INDTYPE", EvalutionIndicatorRef.IndicatorRefStr);
                                            anModelClass.PutValue("EVALTYPE", EvalutionIndicatorRef.EvalutionRefStr);
                                        }

                                        anModelClass.PutValue("PROBLEMRESOLUTIONHINT", row.ResolutionHint);
                                        anModelClass.PutValue("PROBLEMRESOLUTIONVIEW", row.ResolutionView);
                                    }
                                    if (row.FieldType == "Property" && ds.Columns[i].ToString() == ColumnName)
                                    {
                                        anModelClass.PutValue("TYPE", "ClassProperty");
                                        anModelClass.PutValue("PROPCOLUMN", row.Name);
                                        anModelClass.PutValue("PROBLEMRESOLUTIONHINT", row.ResolutionHint);
                                        anModelClass.PutValue("PROBLEMRESOLUTIONVIEW", row.ResolutionView);
                                    }
                                    if (row.DisplayFieldType == "Show Property" && ds.Columns[i].ToString() == row.Name)
                                    {
                                        anModelClass.PutValue("TYPE", "ShowProperty");
                                        anModelClass.PutValue("PROPCOLUMN", row.Name);
                                        anModelClass.PutValue("PROBLEMRESOLUTIONHINT", row.ResolutionHint);
                                        anModelClass.PutValue("PROBLEMRESOLUTIONVIEW", row.ResolutionView);
                                    }
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR);
                    throw ex;
                }
                finally
                {
                    // Runs after success and after failure alike.
                    Cntx.EndTransaction(true);
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR);
                throw ex;
            }
        }
        /// <summary>
        /// Builds and fits the full pipeline for one cluster count; the search calls it many times.
        /// Bag output merges all feature slots into one count vector over a shared dictionary of at
        /// most 1,000,000 values, so the column a value came from is not kept. FeaturesOut is what
        /// KMeans trains on, and a count the data cannot support fails inside Fit.
        /// </summary>
        public ITransformer MLClustering(IDataView fullData, int ClustersCount)
        {
            return mlContext.Transforms.Categorical.OneHotEncoding("OneHotFeatures", "Features", Microsoft.ML.Transforms.OneHotEncodingEstimator.OutputKind.Bag, 1000000).Append(
        mlContext.Transforms.Concatenate("FeaturesOut", "OneHotFeatures")).Append(
        mlContext.Clustering.Trainers.KMeans("FeaturesOut", numberOfClusters: ClustersCount)).Fit(fullData);

        }
        /// <summary>
        /// Counts the defined cells per column of OutputDataset and writes Column,Score lines to
        /// CloudReport.csv in the temp folder, replacing any earlier file. Values are joined with
        /// plain commas and not quoted.
        /// </summary>
        public void CloudChart(AlfaDataSet OutputDataset)
        {
            var Dataset = new AlfaDataSet();
            Dataset.AddColumn("Column", AlfaValueType.String);
            Dataset.AddColumn("Score", AlfaValueType.Real);
            for (int i = 0; i < OutputDataset.Columns.Count; i++)
            {
                int count = 0;
                for (int j = 0; j < OutputDataset.Rows.Count; j++)
                {
                    if (OutputDataset.Rows[j][i].Defined())
                    {
                        count++;
                    }
                }
                var row = Dataset.AddEmptyRow();
                row.Values[0].Set(OutputDataset.Columns[i]);
                row.Values[1].Set(count);

            }

            using (StreamWriter _txt = new StreamWriter(AlfaRunTimeEnv.TmpPhysicalPath + "CloudReport.csv"))
            {
                _txt.WriteLine("Column,Score");
                _txt.Flush();
                for (int n = 0; n < Dataset.Rows.Count; n++)
                {
                    _txt.WriteLine(Dataset[n][0].Datum.ToString() + "," + Dataset[n][1].Datum.ToString());
                    _txt.Flush();
                }
            }
        }
        /// <summary>
        /// Takes the mapping entry whose ClassName matches; if several match, the last wins. If
        /// none match, ClassGroupName is empty and ClassProperty and GroupProperty keep their
        /// earlier values.
        /// </summary>
        public void ClassGroupPropertyMapping()
        {
            var dataQualityDataGetter = new DataQualityDataGetter();
            var classgroupMap = dataQualityDataGetter.ClassGroupMapping();
            ClassGroupName = "";
            classgroupMap.ClassGroupMapping.ForEach(a =>
            {
                if (a.ClassName == ClassName)
                {
                    ClassGroupName = a.ClassGroupName;
                    ClassProperty = a.Property;
                    GroupProperty = a.GroupProperty;
                }
            });
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so a'b becomes a''b; null
        /// stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Undoes the previous run for this report. It unlinks the group folder that points to
        /// ReportID, and deletes each group in ParentGroupRef's ConsistsOf together with its object
        /// relations. Then it deletes the ALFA_CLUSTERING records of those groups; the two parts
        /// use separate transactions.
        /// </summary>
        public void DeleteClasses()
        {
            FileHelper.WriteLogs("Delete existing Clusters", Cntx.LogWriter);
            AlfaSql refarraySql = new AlfaSql(ClassGroupName, "REFSTR", "");
            refarraySql.Where = ReportRefColumn + " IN ('" + EscapeSqlLiteral(ReportID) + "')";
            AlfaDataSet refarrayDS = Cntx.GetDataSet(refarraySql);
            // Clearing ReportRefColumn detaches the old folder from the report; only the first
            // matching row is handled.
            if (refarrayDS.Rows.Count > 0)
            {
                AlfaReference Ref = new AlfaReference();
                Ref.Set(refarrayDS.Rows[0][0].Datum.ToString());
                string refArray = null;
                try
                {
                    Cntx.StartTransaction();
                    Cntx.GetInstanceForUpdate(Ref).PutValue(ReportRefColumn, refArray);
                }
                catch (Exception ex)
                {
                    FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR);
                    throw ex;
                }
                finally
                {
                    Cntx.EndTransaction(true);
                }

            }

            AlfaReference group = new AlfaReference();
            group.Set(ParentGroupRef);
            try
            {
                Cntx.StartTransaction();
                // The parent's whole ConsistsOf list is removed in one call before its members are
                // deleted one by one.
                AlfaRefArray groupRef = Cntx.GetRefArrayValue(group, "ConsistsOf");
                if (groupRef.Count > 0)
                {
                    Cntx.RemoveRelations(group, "ConsistsOf", groupRef);
                }

                for (int i = 0; i < groupRef.Count; i++)
                {
                    Cntx.DeleteInstance(groupRef[i]);
                    // Object links are removed from both sides: the group's GroupProperty list and
                    // each object's ClassProperty link to the group; an empty property name skips
                    // that side.
                    AlfaRefArray refArray = Cntx.GetRefArrayValue(groupRef[i], GroupProperty);
                    if (refArray.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(GroupProperty))
                            Cntx.RemoveRelations(groupRef[i], GroupProperty, refArray);
                        for (int j = 0; j < refArray.Count; j++)
                        {
                            if (!string.IsNullOrEmpty(ClassProperty))
                                Cntx.RemoveRelation(refArray[j], ClassProperty, groupRef[i]);

                        }
                    }
                }



                // groupRef was read before the deletes, so its references still select the removed
                // groups' records.
                AlfaSql Sql = new AlfaSql("ALFA_CLUSTERING", "REFSTR");
                var AlfaRefString = string.Join<AlfaReference>("','", groupRef.ToArray());
                Sql.Where = "CLUSTER IN ('" + AlfaRefString + "')";
                var ds = Cntx.GetDataSet(Sql);
                var refArray1 = ds.GetRowsReferences();
                for (int i = 0; i < refArray1.Count; i++)
                {
                    Cntx.DeleteInstance(refArray1[i]);
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR);
                throw ex;
            }
            finally
            {
                Cntx.EndTransaction(true);
            }

        }

        /// <summary>
        /// Persists the clustering: creates one group per cluster under ParentGroupRef, links the
        /// parent to the report and relates each object to its group. It also creates one
        /// ALFA_CLUSTERING record per object and returns these records. Needs clusteringResultList
        /// and dtClusteringDetails from ClusterOutput and intClusterNumber from RunClustering.
        /// </summary>
        public AlfaInstArray ClusterClasses()
        {
            AlfaInstArray alfaInstArray = new AlfaInstArray();
            var classIDSet = new List<string>();
            AlfaDataSet ds = new AlfaDataSet();
            FileHelper.WriteLogs("Cluster Classes", Cntx.LogWriter);
            foreach (var items in clusteringResultList)
            {
                // IDs are escaped because they are spliced into the SQL IN list below.
                classIDSet.Add(EscapeSqlLiteral(items.ClassID));
            }
            try
            {
                Cntx.ModelSource.StartInMemoryTransaction(true);
                var cluster = string.Join("','", classIDSet);
                // Only objects whose ID appears in ClassName are returned; clustered IDs not found
                // there get no group link or record.
                AlfaSql Sql = new AlfaSql(ClassName, "ID,Name", "");
                Sql.Where = "ID IN ('" + cluster + "')";
                ds = Cntx.GetDataSet(Sql);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR);
                throw ex;
            }
            finally
            {
                Cntx.ModelSource.EndInMemoryTransaction(true);
            }
            AlfaReference group = new AlfaReference();
            group.Set(ParentGroupRef);
            var eClass = Cntx.FindClassById(group.ClassId);
            // p2 is null when the parent's class has no ConsistsOf property; new groups are then
            // linked only through propName.
            var p2 = Cntx.FindProperty(eClass.Name, "ConsistsOf");

            AlfaPropertyArray propertyArray = Cntx.FindClassByName(ClassGroupName).Properties;
            string propName = "";
            // propName is the group class property with tech name PARENT or BELONGSTO; if both
            // exist the later one in the array wins, and if neither exists it stays empty.
            // GetGroupsReportOutput uses the same rule to find the groups again.
            for (int i = 0; i < propertyArray.Count; i++)
            {
                if (propertyArray[i].TechName == "PARENT")
                {
                    propName = propertyArray[i].Name;
                }
                if (propertyArray[i].TechName == "BELONGSTO")
                {
                    propName = propertyArray[i].Name;
                }
            }

            try
            {
                Cntx.ModelSource.StartInMemoryTransaction(true);
                // Groups are named Prefix-1 to Prefix-N in cluster order; Prefix DQ and 3 clusters
                // give DQ-1, DQ-2 and DQ-3.
                for (int cnt = 1; cnt <= intClusterNumber; cnt++)
                {
                    AlfaInstance newInstance = Cntx.CreateInstance(ClassGroupName);
                    newInstance.PutValue("Name", Prefix + "-" + cnt);
                    newInstance.PutValue("Stereotype", Stereotype);
                    newInstance.PutValue(propName, group);
                    if (p2 != null)
                    {
                        Cntx.AddRelation(group, "ConsistsOf", newInstance.Reference);
                    }
                    lstGroupRefs.Add(newInstance.Reference.ToRefString());
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR);
                throw ex;
            }
            finally
            {
                Cntx.ModelSource.EndInMemoryTransaction(true);
            }
            try
            {
                Cntx.StartTransaction();
                // Marks the parent as the folder for ReportID; DeleteClasses and
                // GetGroupsReportOutput find it by this value.
                Cntx.GetInstanceForUpdate(group).PutValue(ReportRefColumn, new AlfaReference(ReportID));
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR);
                throw ex;
            }
            finally
            {
                Cntx.EndTransaction(true);
            }
            AlfaReference generatorRef = new AlfaReference(ReportID);
            // One GUID is shared by all records of this run as CLUSTERING_RUN.
            var refString = Guid.NewGuid().ToString();
            var dictionaryclusteringAvgDistance = new Dictionary<int, float>();
            var dictionaryclusteringTotalDistance = new Dictionary<int, float>();
            // Per-cluster average and total of own-cluster distances: distances 1.0 and 3.0 in
            // cluster 2 give average 2.0 and total 4.0.
            foreach (var items in dtClusteringDetails)
            {
                dictionaryclusteringAvgDistance.Add(items.Key, items.Value.Sum() / items.Value.Count);
                dictionaryclusteringTotalDistance.Add(items.Key, items.Value.Sum());
            }
            try
            {
                Cntx.StartTransaction();
                for (int row = 0; row < ds.Rows.Count; row++)
                {
                    // Each object row is matched against every result with the same ClassID, so a
                    // ClassID repeated in the CSV yields one record per occurrence.
                    for (int k = 0; k < clusteringResultList.Count; k++)
                    {
                        if (clusteringResultList[k].ClassID == ds.Rows[row][0].Datum.ToString())
                        {
                            AlfaReference clusteringRef = new AlfaReference();
                            int clustertid = Convert.ToInt32(clusteringResultList[k].SelectedClusterId.ToString());
                            // Cluster numbers start at 1, so cluster 1 uses the group at index 0.
                            clusteringRef.Set(lstGroupRefs[clustertid - 1]);
                            if (!string.IsNullOrEmpty(ClassProperty))
                            {
                                Cntx.AddRelation(ds.Rows[row].Reference, ClassProperty, clusteringRef);
                            }
                            if (!string.IsNullOrEmpty(GroupProperty))
                            {
                                Cntx.AddRelation(clusteringRef, GroupProperty, ds.Rows[row].Reference);
                            }
                            AlfaInstance newInstance = Cntx.CreateInstance("ALFA_CLUSTERING");
                            newInstance.PutValue("CLUSTERING_RUN", refString);
                            newInstance.PutValue("CLUSTERING_DISTANCE", Convert.ToDouble(clusteringResultList[k].Distance.ToString()));
                            newInstance.PutValue("CLUSTER_OBJECT", ds.Rows[row].Reference.ToRefString());
                            newInstance.PutValue("CLUSTER_NUMBER", clustertid.ToString());
                            newInstance.PutValue("CLUSTER", clusteringRef);
                            newInstance.PutValue("EXECUTION_USER", Cntx.GetCurrentUser().Reference);
                            newInstance.PutValue("GENERATOR", generatorRef);
                            newInstance.PutValue("EXECUTION_TIME", DateTime.Now);
                            // The run-wide metrics are repeated on every record.
                            newInstance.PutValue("CLUSTERING_SCORE", ClusterAvgDistanceScore);
                            newInstance.PutValue("CLUSTER_BOULDIN_INDEX", DaviesBouldinIndex);
                            if (dictionaryclusteringAvgDistance.ContainsKey(clustertid))
                            {
                                newInstance.PutValue("CLUSTER_DISTANCE_AVERAGE", (double)dictionaryclusteringAvgDistance[clustertid]);
                            }
                            if (dictionaryclusteringTotalDistance.ContainsKey(clustertid))
                            {
                                newInstance.PutValue("CLUSTER_DISTANCE_TOTAL", (double)dictionaryclusteringTotalDistance[clustertid]);
                            }
                            alfaInstArray.Add(newInstance);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR);
                throw ex;
            }
            finally
            {
                Cntx.EndTransaction(true);
            }
            return alfaInstArray;
        }

        /// <summary>
        /// Converts predictions into a new clusteringResultList and appends each object's
        /// own-cluster distance to dtClusteringDetails. PredictedLabel is 1-based while Score is
        /// 0-based, so cluster 3 reads Distance[2].
        /// </summary>
        private void ClusterOutput(IEnumerable<ClusteringPrediction> predictions, string csvlocation)
        {
            clusteringResultList = new List<ClusteringResult>();
            predictions.ToList().ForEach(prediction =>
            {
                ClusteringResult clusteringResult = new ClusteringResult();
                clusteringResult.SelectedClusterId = prediction.SelectedClusterId;
                clusteringResult.Distance = Convert.ToDouble(prediction.Distance.GetValue((long)(prediction.SelectedClusterId - 1u)));
                clusteringResult.ClassID = prediction.ClassID;
                int clusterId = (int)prediction.SelectedClusterId;
                float clusterDistance = prediction.Distance[clusterId - 1];
                // dtClusteringDetails is not reset here, so distances add to whatever it already
                // holds.
                if (dtClusteringDetails.ContainsKey(clusterId))
                {
                    dtClusteringDetails[clusterId].Add(clusterDistance);
                }
                else
                {
                    dtClusteringDetails[clusterId] = new List<float> { clusterDistance };
                }
                clusteringResultList.Add(clusteringResult);
            });
        }
        /// <summary>
        /// Maps each object reference to its cluster number, using the group folder that is linked
        /// to ReportID and its child groups. It requires that folder to exist: Rows[0] throws
        /// otherwise. An object clustered in several groups keeps the last number read.
        /// </summary>
        private Dictionary<string, int> GetGroupsReportOutput()
        {
            AlfaSql Sql = new AlfaSql(ClassGroupName, "REFSTR", "");
            Sql.Where = ReportRefColumn + " IN ('" + EscapeSqlLiteral(ReportID) + "')";
            var ds = Cntx.GetDataSet(Sql);
            string folderRef = ds.Rows[0][0].Datum.ToString();
            AlfaPropertyArray propertyArray = Cntx.FindClassByName(ClassGroupName).Properties;
            string propName = "";
            for (int i = 0; i < propertyArray.Count; i++)
            {
                if (propertyArray[i].TechName == "PARENT")
                {
                    propName = propertyArray[i].Name;
                }
                if (propertyArray[i].TechName == "BELONGSTO")
                {
                    propName = propertyArray[i].Name;
                }
            }

            AlfaSql Sql1 = new AlfaSql(ClassGroupName, "REFSTR", "");
            // Child groups are those whose PARENT or BELONGSTO property points at the folder, the
            // same link ClusterClasses sets.
            Sql1.Where = propName + " IN ('" + folderRef + "')";
            var ds1 = Cntx.GetDataSet(Sql1);
            List<string> clustersref = new List<string>();
            foreach (AlfaDataSetRow clusters in ds1.Rows)
            {
                clustersref.Add(clusters[0].Datum.ToString());
            }

            //Fetching Cluster number from the group folder eg 1,2,3 etc numbers in the reports.
            AlfaSql Sql2 = new AlfaSql("ALFA_CLUSTERING", "CLUSTER_OBJECT, CLUSTER_NUMBER");
            var alfaClusterRef = string.Join("','", clustersref);
            Sql2.Where = "CLUSTER IN ('" + alfaClusterRef + "')";
            var ds2 = Cntx.GetDataSet(Sql2);

            Dictionary<string, int> dict = new Dictionary<string, int>();

            foreach (AlfaDataSetRow clusters in ds2.Rows)
            {
                dict[clusters[0].Datum.ToString()] = Convert.ToInt32(clusters[1].Datum.ToString());
            }
            return dict;
        }
        /// <summary>
        /// Appends ClusterID as the last column of ClusterReportResultString and fills it from the
        /// report's ALFA_CLUSTERING records, matched by object reference text. Objects without a
        /// record get 0, which matches no cluster since numbers start at 1.
        /// </summary>
        private void ClusterColumns()
        {
            Dictionary<string, int> dictionary = GetGroupsReportOutput();

            FileHelper.WriteLogs("Cluster Columns Step", Cntx.LogWriter);
            ClusterReportResultString.AddColumn("ClusterID", AlfaValueType.Real);
            int colID = ClusterReportResultString.Columns.Count - 1;
            for (int i = 0; i < ClusterReportResultString.Rows.Count; i++)
            {
                dictionary.TryGetValue(ClusterReportResultString.Rows[i].Reference.ToRefString(), out int clusterId);
                ClusterReportResultString[i][colID].Set(clusterId);

            }
        }


        /// <summary>
        /// For each cluster number, gathers its rows into an empty copy of the table. Every column
        /// between the first and the last (ClusterID) is then scored by the percentage of rows
        /// where it has a value.
        /// </summary>
        private void ClusterColumnRanks()
        {
            clusteringColumnsRanksList = new Dictionary<int, List<ColumnsScore>>();
            int columnClusterId = ClusterReportResultString.Columns.Count - 1;
            FileHelper.WriteLogs("Cluster Columns with Rank", Cntx.LogWriter);
            //Getting ranks on the clustered data
            for (int id = 1; id <= intClusterNumber; id++)
            {
                List<ColumnsScore> columnsRank = new List<ColumnsScore>();
                AlfaDataSet subDS = new AlfaDataSet();
                // CopyFrom followed by RemoveRange leaves the same columns with no rows.
                subDS.CopyFrom(ClusterReportResultString);
                subDS.Rows.RemoveRange(0, ClusterReportResultString.Rows.Count);
                //Collecting the rows that belong to the current cluster number
                for (int i = 0; i < ClusterReportResultString.Rows.Count; i++)
                {
                    // Membership is compared as text, so the stored ClusterID must print as the
                    // plain integer.
                    if (ClusterReportResultString[i][columnClusterId].Datum.ToString() == id.ToString())
                    {
                        subDS.AddRow(ClusterReportResultString.Rows[i], false);
                    }
                }
                // A zero size becomes 10 and stays in the field for the remaining clusters.
                if (ClusterSize == 0)
                {
                    ClusterSize = 10;
                }
                //Only clusters with at least the configured cluster size are ranked
                if (subDS.Rows.Count >= ClusterSize)
                {
                    for (int i = 1; i < subDS.Columns.Count - 1; i++)
                    {
                        double count = 0;
                        double rowcount = (double)subDS.Rows.Count;
                        var columnRank = new ColumnsScore();
                        for (int j = 0; j < subDS.Rows.Count; j++)
                        {
                            if (subDS.Rows[j][i].Defined())
                            {
                                count++;

                            }

                        }
                        // Example: 18 of 20 rows filled gives 90, ranked when Threshold is 80. A
                        // fully filled column scores 100 and is dropped, since no row lacks it.
                        double colRank = count / rowcount;
                        columnRank.ColumnName = subDS.Columns[i];
                        columnRank.score = colRank * 100;
                        if (columnRank.score < 100 && columnRank.score >= Threshold)
                            columnsRank.Add(columnRank);
                    }
                }
                // A cluster is kept only with two or more ranked columns; clusters below
                // ClusterSize never get any.
                if (columnsRank.Count > 1)
                {
                    clusteringColumnsRanksList.Add(id, columnsRank);
                }

            }
        }
        /// <summary>
        /// Builds QualityScoreDataset, one row per object leaving ranked columns of its cluster
        /// empty: ClassID, Score as the count of such columns, ClusterID, and a DefaultStringMarker
        /// cell per empty column. It also writes the count and column list to QualityScore and
        /// QualityScoreColumns of ClusterReportResultString and sorts both tables by score.
        /// </summary>
        private AlfaDataSet OutputElementsforDataQualityCheck()
        {
            FileHelper.WriteLogs("Data Quality Score Analysis", Cntx.LogWriter);
            //Take the columns with most combinations of empty elements 
            ClusterReportResultString.AddColumn("QualityScore", AlfaValueType.Real);
            ClusterReportResultString.AddColumn("QualityScoreColumns", AlfaValueType.String);
            QualityScoreDataset = new AlfaDataSet();
            QualityScoreDataset.AddColumn("ClassID", AlfaValueType.String);
            QualityScoreDataset.AddColumn("Score", AlfaValueType.String);
            QualityScoreDataset.AddColumn("ClusterID", AlfaValueType.String);

            for (int row = 0; row < ClusterReportResultString.Rows.Count; row++)
            {
                int quality = 0;
                string actualColumns = " ";
                // Rows with ClusterID 0, or in clusters without ranked columns, keep quality 0.
                int clusterID = (int)ClusterReportResultString[row][ClusterReportResultString.GetColIndex("ClusterID")].Datum;
                clusteringColumnsRanksList.TryGetValue(clusterID, out List<ColumnsScore> columnNameRank);
                if (columnNameRank != null && columnNameRank.Count > 1)
                {
                    AlfaDataSetRow QualityScore = null;
                    bool addEmptyRow = false;
                    foreach (ColumnsScore column in columnNameRank)
                    {
                        int colIndex = ClusterReportResultString.GetColIndex(column.ColumnName);
                        if (!ClusterReportResultString.Rows[row][colIndex].Defined())
                        {
                            // A column is added the first time any row needs it, so rows created
                            // before it have no value there.
                            if (QualityScoreDataset.GetColIndex(column.ColumnName) == -1)
                            {
                                QualityScoreDataset.AddColumn(column.ColumnName, AlfaValueType.String);
                            }
                            //to avoid empty rows, added this flag
                            if (!addEmptyRow)
                            {
                                QualityScore = QualityScoreDataset.AddEmptyRow();
                                addEmptyRow = true;
                            }
                            QualityScore.Reference = ClusterReportResultString.Rows[row].Reference;
                            QualityScore.Values[QualityScoreDataset.GetColIndex(column.ColumnName)].Set(DefaultStringMarker);
                            QualityScore.Values[QualityScoreDataset.GetColIndex("ClassID")].Set(ClusterReportResultString.Rows[row][0]);
                            QualityScore.Values[QualityScoreDataset.GetColIndex("ClusterID")].Set(ClusterReportResultString.Rows[row][ClusterReportResultString.GetColIndex("ClusterID")]);
                            quality++;
                            // Example: empty ranked columns A and B give quality 2 and the text "
                            // A ,B ,".
                            actualColumns = actualColumns + column.ColumnName + " ,";
                        }
                    }
                    if (QualityScore != null)
                    {
                        QualityScore.Values[QualityScoreDataset.GetColIndex("Score")].Set(quality);
                    }
                }
                int colid = ClusterReportResultString.GetColIndex("QualityScore");
                ClusterReportResultString[row][colid].Set(quality);
                ClusterReportResultString[row][ClusterReportResultString.GetColIndex("QualityScoreColumns")].Set(actualColumns);
            }
            ClusterReportResultString.SortByColumn("QualityScore", true);
            QualityScoreDataset.SortByColumn("Score", true);
            return QualityScoreDataset;
        }
    }
}
