/*
 * Resolves a diagram from chat input into a single selection and records the outcome in State.
 * FindDiagram is the entry point: an exact finder runs first, and an empty result falls through to
 * the two-caption fuzzy search. Otherwise the hits can be narrowed to diagrams whose master object
 * has a given class, and then ProcessResults turns the count into a state. FindByKeywords and the
 * one-argument FindFuzzy are other searches that fill the same Options, SelectedDiagram and State.
 * FindCustomDiagramReport and FindStdDiagramView both read SelectedDiagram, so they need a search
 * to have set it first, and each overwrites State with its own result.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.EntityFinders;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public class DiagramParameter : Parameter
    {
        // The selected diagram
        public Diagram SelectedDiagram { get; set; } = new();

        // internal numbering list representing possible answers
        public List<Diagram>? Options { get; set; } = new();

        /// <summary>
        /// FindDiagram, FindByKeywords and both FindFuzzy overloads return at once when this is
        /// Found, so a later search does not replace a resolved selection.
        /// </summary>
        public DiagramParameterState State { get; set; }

        /// <summary>
        /// Master object to narrow on: FindDiagram passes its Ref to the exact finder and treats an
        /// empty Ref as no input.
        /// </summary>
        public AlfaObject MasterObj { get; set; } = new();

        protected DiagramParameter()
        {

        }
      
        public DiagramParameter(AlfaModelSource ms) :base(ms)
        {
             
        }
         public DiagramParameter(AlfaModelSource ms, AlfaObject masterObj) : base(ms)
        {
            MasterObj = masterObj;
        }

        /// <summary>
        /// The copy gets its own SelectedDiagram and Options entries, but MasterObj is the same
        /// instance as in the source.
        /// </summary>
        public DiagramParameter(DiagramParameter diagParam) : base(diagParam.MS)  // Copy constructor
        {
            this.SelectedDiagram = new Diagram(diagParam.SelectedDiagram);
            this.Options = diagParam.Options.Select(x => new Diagram(x)).ToList();
            this.MasterObj = diagParam.MasterObj;
            this.State = diagParam.State;
        }
        /// <summary>
        /// Single-caption search is rejected here; diagrams are looked up through FindDiagram,
        /// which also takes a definition caption.
        /// </summary>
        public override void Find(string caption)
        {
            throw new NotSupportedException();
        }

        public void FindDiagram(string caption, string defCaption, ClassOrStereotype? masterObjClass = null)
        {
            if (State == DiagramParameterState.Found) return;
            // With no caption, no definition caption and no master object there is nothing to
            // search on, so State is left unchanged rather than set to NotFound.
            if (string.IsNullOrEmpty(caption) && string.IsNullOrEmpty(defCaption) && MasterObj.Ref.IsEmpty) return;
            var finder = new DiagramStdFinder(MS, caption, defCaption, MasterObj.Ref);

            Options = finder.Find();
            // No exact hits: fall back to the fuzzy search and return, because that search sets
            // State and Options itself.
            if (Options.Count == 0)
            {
                FindFuzzy(caption, defCaption);
                return;
            }
            // Without a class filter every exact hit is kept; with one, non-matching hits are
            // dropped before the count is mapped to a state.
            if (masterObjClass == null)
            {
                ProcessResults();
                return;
            }
            FilterByMasterObjClass(masterObjClass);
        }
        private void FilterByMasterObjClass(ClassOrStereotype masterObjClass)
        {
            // Iterates over a snapshot copy so that removing from Options inside the loop does not
            // break the enumeration. Example: three hits whose master objects are of classes A, B,
            // A, filtered by A, leave two options and MultipleFound.
            foreach (var diagram in Options.ToList())
            {
                var diagMasterObjClass = MS.GetClassAndStereotypeName(diagram.MasterObjRef);
                var classOrStereotype = Utilities.GetClassOrStereotype(MS, diagMasterObjClass);
                // Compares the class-or-stereotype resolved from each diagram's master object with
                // the requested one; any mismatch drops the diagram.
                if (!masterObjClass.Equals(classOrStereotype)) Options.Remove(diagram);
            }
            ProcessResults();
        }

        public override void FindByKeywords(List<string> keywords)
        {
            if (State == DiagramParameterState.Found) return;

            var finder = new DiagramKeywordsFinder(MS, keywords);

            // Keyword hits are kept in full, so TotalOptionsCount equals Options.Count here,
            // unlike the fuzzy searches, which cap the list.
            Options = finder.Find();
            if (Options.Count == 0)
            {
                State = DiagramParameterState.NotFoundForKeywords;
            }
            else if (Options.Count == 1)
            {
                State = DiagramParameterState.Found;
                SelectedDiagram = Options[0];
            }
            else if (Options.Count > 1)
            {
                State = DiagramParameterState.MultipleFound;
            }
            TotalOptionsCount = Options.Count;
        }

        /// <summary>
        /// Fuzzy search on the caption alone, with an empty definition caption; an empty caption
        /// returns without touching State.
        /// </summary>
        public override void FindFuzzy(string caption)
        {
            if (State == DiagramParameterState.Found) return;
            if (string.IsNullOrEmpty(caption)) return;

            var finder = new DiagramFuzzyFinder(MS, caption, "");
            var matches = finder.Find();

            if (matches.Count == 0)
            {
                State = DiagramParameterState.NotFound;
                return;
            }
            if (matches.Count == 1)
            {
                State = DiagramParameterState.Found;
                SelectedDiagram = matches[0].Item;
                return;
            }
            // Scores of 1.0 or more count as perfect. Example: scores 1.0, 0.7 and 0.4 give one
            // perfect match, which is selected; scores 0.9 and 0.8 give none, so both are offered.
            var perfectMatches = matches.Where(x => x.Score >= 1.0).ToList();

            if (perfectMatches.Count == 0)
            {
                State = DiagramParameterState.MultipleFound;
                // Options is capped at FlowContext.MaxOptionsCount while TotalOptionsCount keeps
                // the uncapped count, e.g. 12 matches with a cap of 5 give 5 options and a total
                // of 12.
                this.Options = matches.Select(x => x.Item).Take(FlowContext.MaxOptionsCount).ToList();
                this.TotalOptionsCount = matches.Count;
                return;
            }
            if (perfectMatches.Count == 1)
            {
                State = DiagramParameterState.Found;
                this.SelectedDiagram = perfectMatches[0].Item;
                return;
            }

            State = DiagramParameterState.MultipleFound;
            this.Options = perfectMatches.Select(x => x.Item).Take(FlowContext.MaxOptionsCount).ToList();
            this.TotalOptionsCount = perfectMatches.Count;
        }


        /// <summary>
        /// Uses the same decision ladder as the one-argument overload, but two empty captions set
        /// NotFound here, and the definition caption is spell-corrected first.
        /// </summary>
        public void FindFuzzy(string caption,string defCaption)
        {
            if (State == DiagramParameterState.Found) return;
            if (string.IsNullOrEmpty(caption) && string.IsNullOrEmpty(defCaption))
            {
                State = DiagramParameterState.NotFound;
                return;
            }
                              
            if (!string.IsNullOrEmpty(defCaption))
            {
                var manager = new AlfaChatBotManager(this.MS.Context);
                // Corrects the definition caption against the known diagram definitions outside
                // the manager's excluded classes, using the manager's fuzziness threshold; a score
                // of zero keeps the caption as typed.
                var result = Utilities.SpellCheck(Utilities.GetDiagramDefHashSet(MS, manager.ExcludedDiagramClasses), defCaption, manager.FuzzinessThreshold);
                if (result.Score > 0)
                {
                    defCaption = result.Item;
                }
            }
            var finder = new DiagramFuzzyFinder(MS, caption, defCaption);
            var matches = finder.Find();

            if (matches.Count == 0)
            {
                State = DiagramParameterState.NotFound;
                return;
            }
            if (matches.Count == 1)
            {
                State = DiagramParameterState.Found;
                SelectedDiagram = matches[0].Item;
                return;
            }
            var perfectMatches =  matches.Where(x => x.Score >= 1.0).ToList();

            if (perfectMatches.Count == 0)
            {
                State = DiagramParameterState.MultipleFound;
                this.Options = matches.Select(x => x.Item).Take(FlowContext.MaxOptionsCount).ToList();
                this.TotalOptionsCount = matches.Count;
                return;
            }
            if (perfectMatches.Count == 1)
            {
                State = DiagramParameterState.Found;
                this.SelectedDiagram = perfectMatches[0].Item;
                return;
            }

            State = DiagramParameterState.MultipleFound;
            this.Options = perfectMatches.Select(x => x.Item).Take(FlowContext.MaxOptionsCount).ToList();
            this.TotalOptionsCount = perfectMatches.Count;
        }
                
        /// <summary>
        /// Maps the size of Options onto State and copies it into TotalOptionsCount; zero hits
        /// become NotFound here, not NotFoundForKeywords.
        /// </summary>
        private void ProcessResults()
        {
            if (Options.Count == 0)
            {
                State = DiagramParameterState.NotFound;
            }
            else if (Options.Count == 1)
            {
                State = DiagramParameterState.Found;
                SelectedDiagram = Options[0];
            }
            else if (Options.Count > 1)
            {
                State = DiagramParameterState.MultipleFound;
            }
            TotalOptionsCount = Options.Count;
        }

        public void FindCustomDiagramReport()
        {
            // Looks up a report by the string form of the selected diagram's reference, so
            // SelectedDiagram must already be resolved.
            var reportSet = Utilities.FindCustomDiagramReport(this.MS, this.SelectedDiagram.Ref.ToString());

            if (reportSet.Count == 0)
            {
                State = DiagramParameterState.ReportNotFound;
                return;
            }

            // Only the first value of the first returned row is used as the report reference;
            // further rows are ignored.
            this.SelectedDiagram.ReportRef = new AlfaReference(reportSet[0].Values[0].ToString());
            
            State = DiagramParameterState.Found;
        }

        /// <summary>
        /// Walks the entries of the DiagramViews object view, opens the workspace named by each
        /// named ObjectView entry, and inspects the graphic view definition of each named Workspace
        /// entry inside it.
        /// </summary>
        public void FindStdDiagramView()
        {
            var pageViewManager = MS.ViewManager;
            var objViews = pageViewManager.ObjectViews.FindByName("DiagramViews");

            foreach (AlfaViewEntry workspaceEntry in objViews.Entries)
            {
                if (workspaceEntry.Type == AlfaViewEntry.Types.ObjectView && !string.IsNullOrEmpty(workspaceEntry.Name))
                {
                    var workspace = pageViewManager.WorkSpaces.FindByName(workspaceEntry.Name);

                    foreach(AlfaViewEntry pageEntry in workspace.Entries)
                    {
                        if (pageEntry.Type == AlfaViewEntry.Types.Workspace && !string.IsNullOrEmpty(pageEntry.Name))
                        {
                            var page = pageViewManager.GetGraphicViewDef(pageEntry.Name);
                            // A page qualifies when its parameters contain the diagram class name
                            // (case-sensitive) and do not contain primary in any casing; the loops
                            // never break, so the last qualifying page wins.
                            if(page.Parameters.Contains(SelectedDiagram.DiagClassName) && !page.Parameters.ToLower().Contains("primary"))
                            {
                                SelectedDiagram.ViewName = page.Name;
                            }
                        }
                    }
                }
            }
            // State depends only on whether a view name is present after the walk.
            if (string.IsNullOrEmpty(SelectedDiagram.ViewName))
            {
                State = DiagramParameterState.ViewNotFound;
                return;
            }
            State = DiagramParameterState.Found;
        }
    }
}
