/*
 * Gathers explorer nodes whose text or comment matches a wildcard pattern, up to a node limit, and
 * lets the caller step through the matches. PrepareSearch resets all search state and builds a
 * case-insensitive regex from the pattern. AddNode then counts each node passed to it and keeps
 * the matching ones. GetNextResult and GetPreviousResult walk the kept matches with wraparound. A
 * static table shared by every instance stores one pattern string per user reference, guarded by a
 * lock on the type.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Linq;
using QuanoLix;
using MibeNor;
using AlfaCore;


namespace PrideRen
{
    public class AlfaExplorerSearchManager
    {
        /// <summary>
        /// Static, so it is shared by all instances; it is read and written only inside the locked
        /// SetUserPattern and GetUserPattern.
        /// </summary>
        private static Hashtable userPatterns = new Hashtable();
        private int searchLimit = 1000;
        private int searchCount = 0;
        private AlfaExplNodeArray result = new AlfaExplNodeArray();
        /// <summary>
        /// A value of -1 means no result has been visited yet, so the first GetNextResult lands on
        /// index 0.
        /// </summary>
        private int iRes = -1;
        private AlfaObjectView lastObjectView = null;
        private bool bVisible = false;
        private bool bAutoWildCard = false;
        private Regex regex = null;

        public AlfaExplorerSearchManager()
        {
        }

        public int SearchLimit
        {
            get { return searchLimit; }
            set { searchLimit = value; }
        }

        public int SearchCount
        {
            get { return searchCount; }
        }

        public bool AutoWildCard
        {
            get { return this.bAutoWildCard; }
            set { this.bAutoWildCard = value; }
        }

        public bool Visible
        {
            get { return this.bVisible; }
            set { this.bVisible = value; }
        }

        public void Init()
        {
            this.regex = null;
            this.searchCount = 0;
            this.ClearResult();
        }

        public void ClearResult()
        {
            this.searchCount = 0;
            // Replaces the result array with a new one sized from the current limit and resets the
            // cursor, so navigation starts over.
            this.result = new AlfaExplNodeArray(this.searchLimit);
            this.iRes = -1;
        }

        public int ResultCount
        {
            get { return this.result.Count; }
        }

        public int CurrentResult
        {
            get { return this.iRes; }
        }

        internal AlfaExplNodeArray Result
        {
            get { return this.result; }
        }

        public AlfaExplNode GetNextResult()
        {
            if (this.result.Count == 0) return null;
            iRes++;
            // Wraps forward: with 3 results and iRes at 2, the next call returns result 0.
            if (iRes >= this.result.Count) iRes = 0;
            return this.result[iRes];
        }

        public AlfaExplNode GetPreviousResult()
        {
            if (this.result.Count == 0) return null;
            iRes--;
            // Wraps backward; from the fresh -1 state, the first call returns the last result.
            if (iRes < 0) iRes = this.result.Count - 1;
            return this.result[iRes];
        }

        public AlfaObjectView LastObjectView
        {
            get { return this.lastObjectView; }
            set { this.lastObjectView = value; }
        }

        public bool CompleteSubTreeExplored
        {
            // True only when nodes were counted but the limit was never reached, e.g. 250 nodes
            // against a limit of 1000; with no nodes counted it is false.
            get { return searchCount > 0 && searchCount < searchLimit; }
        }

        public bool NoSearchPattern
        {
            get { return regex == null; }
        }

        public void AddNode(AlfaExplNode aNode)
        {
            // With no prepared pattern, nodes are not even counted.
            if (regex == null) return;
            searchCount++;
            // The count is incremented before this check, so with a limit of 1000 at most 999
            // nodes are tested.
            if (searchCount >= searchLimit) return;
            Match m = regex.Match(aNode.Text);
            if (m.Success)
            {
                result.Add(aNode);
            }
            else if (!String.IsNullOrEmpty(aNode.Comment))
            {
                // The comment is tested only when the text fails, so a node is added at most once
                // per call.
                m = regex.Match(aNode.Comment);
                if (m.Success)
                {
                    result.Add(aNode);
                }
            }
        }

        public void PrepareSearch(string aPattern)
        {
            this.Init();            
            if (aPattern != "")
            {
                // With AutoWildCard on, "abc" becomes "*abc*"; a pattern that already contains a
                // star is left unchanged.
                if (bAutoWildCard && aPattern.IndexOf("*")== -1)
                {
                    aPattern = "*" + aPattern + "*";
                }
                // A pattern without a leading or trailing star is anchored at that end, so "abc"
                // with AutoWildCard off becomes "^abc$".
                if (!aPattern.StartsWith("*"))
                {
                    aPattern = "^" + aPattern;
                }
                if (!aPattern.EndsWith("*"))
                {
                    aPattern = aPattern + "$";
                }
                aPattern = Utils.ConvertToRegExPattern(aPattern, false);
                // If the regex fails to build, the error is only logged and regex stays null, so
                // NoSearchPattern reports true and AddNode ignores nodes.
                try
                {
                    this.regex = new Regex(aPattern, RegexOptions.IgnoreCase);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
                }
            }
        }

        public static void SetUserPattern(string aUserRef, string aPattern)
        {
            lock (typeof(AlfaExplorerSearchManager))
            {
                userPatterns[aUserRef] = aPattern;
            }
        }

        public static string GetUserPattern(string aUserRef)
        {
            lock (typeof(AlfaExplorerSearchManager))
            {
                string s = (string)userPatterns[aUserRef];
                // A missing entry and an empty stored pattern both return "".
                if (s == null || s == "")
                {
                    return "";
                }
                else
                {
                    return s;
                }
            }
        }

    }

}
