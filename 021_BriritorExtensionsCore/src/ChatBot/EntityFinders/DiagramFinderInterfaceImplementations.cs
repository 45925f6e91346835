/*
 * Turns diagram query results from the model into Diagram options for the chat bot. The standard
 * and keyword finders pass their filters to the Utilities diagram queries and map each returned
 * row through CreateOptions. The fuzzy finder fetches diagrams narrowed only by definition caption
 * and scores each row's name with cosine similarity. All mapping relies on the fixed column
 * positions defined in DiagramFinder; a diagram whose class name is exactly "ReportDiagram" is
 * typed Custom, and any other is Standard.
 */
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.ChatBot.Configuration;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public abstract class DiagramFinder: EntityFinder<Diagram>
    {
        /// <summary>
        /// Column indices into each query row, in order: reference string, name, diagram class
        /// name, master object reference and definition caption. Every mapping here reads rows by
        /// these positions.
        /// </summary>
        public const int REFSTR = 0;
        public const int NAME = 1;
        public const int DIAGRAM_CLASSNAME = 2;
        public const int MASTER_OBJECT = 3;
        public const int DEF_CAPTION = 4;
        public DiagramFinder(AlfaModelSource ms) : base(ms) { }

        protected List<Diagram> CreateOptions(AlfaDataSet ds)
        {
            var diagramObjs = new List<Diagram>();
            foreach (AlfaDataSetRow dsRow in ds.Rows)
            {
                var diagramObj = new Diagram()
                {
                    Caption = dsRow.Values[NAME].ToString(),
                    DefCaption = dsRow.Values[DEF_CAPTION].ToString(),
                    Ref = new AlfaReference(dsRow.Values[REFSTR].ToString()),
                    DiagClassName = dsRow.Values[DIAGRAM_CLASSNAME].ToString(),
                    MasterObjRef = new AlfaReference(dsRow.Values[MASTER_OBJECT].ToString()),
                };
                diagramObj.Type = (diagramObj.DiagClassName.Equals("ReportDiagram") ? DiagramType.Custom : DiagramType.Standard);
                diagramObjs.Add(diagramObj);
            }
            return diagramObjs;
        }
    }

    public class DiagramStdFinder : DiagramFinder
    {
        private string _diagCaption;
        private string _diagDefCaption;
        private AlfaReference _masterObjRef;
        public DiagramStdFinder(AlfaModelSource ms, string diagCaption, string diagDefCaption, AlfaReference masterObjRef) : base(ms)
        {
            _diagCaption = diagCaption;
            _diagDefCaption = diagDefCaption;
            _masterObjRef = masterObjRef;
        }


        public override List<Diagram> Find()
        {
            AlfaDataSet ds = Utilities.FindDiagram(MS, _diagCaption,new List<string>(), _diagDefCaption, _masterObjRef);
            return CreateOptions(ds);
        }
    }

    public class DiagramFuzzyFinder : EntityFinder<FuzzyMatch<Diagram>>
    {
        private string _diagCaption { get; set; }
        private string _diagDefCaption { get; set; }
        public DiagramFuzzyFinder(AlfaModelSource ms, string diagCaption, string diagDefCaption = "") : base(ms)
        {
            _diagCaption = diagCaption;
           _diagDefCaption = diagDefCaption;
        }
        public override List<FuzzyMatch<Diagram>> Find()
        {
            AlfaChatBotManager manager = new AlfaChatBotManager(MS.Context);
            var diagramObjs = new List<FuzzyMatch<Diagram>>();
            // An empty caption and a new empty reference are passed, and caption matching is done
            // in the loop below instead.
            AlfaDataSet ds = Utilities.FindDiagram(MS, string.Empty, new List<string>(), _diagDefCaption, new AlfaReference());
            foreach (AlfaDataSetRow dsRow in ds.Rows)
            {
                // With no caption to match, every row is returned with a score of 1.
                if (string.IsNullOrEmpty(_diagCaption))
                {
                    var resultFuzzy = new FuzzyMatch<Diagram>(CreateFuzzyMatchForDiagram(dsRow), 1);
                    diagramObjs.Add(resultFuzzy);
                }
                else
                {
                    // Rows whose name sanitizes to null or empty are skipped.
                    var diagramCap = Utilities.SanitizeForCosineSimilarity(dsRow.Values[DiagramFinder.NAME].ToString());
                    if (!string.IsNullOrEmpty(diagramCap))
                    {
                        
                        var sanitizedDiagCapXS = Utilities.SanitizeForCosineSimilarity(_diagCaption);
                        // The third argument to Calc is 2 for a sanitized diagram name longer than
                        // one character and 1 otherwise.
                        var diagCapL = diagramCap.Length>1 ? 2 : 1;
                        var calcScore = CosineSimilarity.Calc(diagramCap, sanitizedDiagCapXS, diagCapL);
                        // Scores must be strictly above the manager's threshold to be kept.
                        if (calcScore > manager.FuzzinessThreshold)
                        {
                            var resultFuzzy = new FuzzyMatch<Diagram>(CreateFuzzyMatchForDiagram(dsRow), calcScore);
                            diagramObjs.Add(resultFuzzy);
                        }
                    }
                }
            }
            if (diagramObjs.Count > 1)
            {
                // Sorted by descending score; ties may be reordered because List.Sort is not
                // stable.
                diagramObjs.Sort((x, y) => -1 * x.Score.CompareTo(y.Score));
            }
            return diagramObjs;
        }

        /// <summary>
        /// Maps one row the same way DiagramFinder.CreateOptions does. This class derives from
        /// EntityFinder directly, so it reads the column constants through DiagramFinder.
        /// </summary>
        public Diagram CreateFuzzyMatchForDiagram(AlfaDataSetRow row)
        {
            var diagramObj = new Diagram()
            {
                Caption = row.Values[DiagramFinder.NAME].ToString(),
                DefCaption = row.Values[DiagramFinder.DEF_CAPTION].ToString(),
                Ref = new AlfaReference(row.Values[DiagramFinder.REFSTR].ToString()),
                DiagClassName = row.Values[DiagramFinder.DIAGRAM_CLASSNAME].ToString(),
                MasterObjRef = new AlfaReference(row.Values[DiagramFinder.MASTER_OBJECT].ToString()),
            };
            diagramObj.Type = (diagramObj.DiagClassName.Equals("ReportDiagram") ? DiagramType.Custom : DiagramType.Standard);
            return diagramObj;

        }

    }

    public class DiagramKeywordsFinder : DiagramFinder
    {
        private List<string> _keywords { get; set; }
        public DiagramKeywordsFinder(AlfaModelSource ms, List<string> keywords) : base(ms)
        {
            _keywords = keywords;
        }

        public override List<Diagram> Find()
        {
            // Keyword matching is done by the query, and the rows are mapped through
            // CreateOptions.
            AlfaDataSet ds = Utilities.FindDiagramByKeywords(MS, _keywords);
            return CreateOptions(ds);
        }
    }
}
