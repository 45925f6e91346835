using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using QuanoLix;
using MibeNor;

namespace AlfaCore
{
    /// <summary>
    /// NEW IN VERSION 11.4
    /// Este folosita in cazul in care pentru un document se fac rapoarte multiple.
    /// Adica se fac mai multe rapoarte pentru aceeasi informatie avand filtre / ordonari diferite.
    /// </summary>
    public class ReportChartViewsSupport : List<CVReport>
    {

        /// <summary>
        /// The refs variable is kept under both the "@" and ":" prefixed names, so either spelling
        /// resolves. SetRefsContextParam and RemoveRefsContextParam keep the two names in step.
        /// </summary>
        private const string RefsContextVarName_At = "@CVREFS";
        private const string RefsContextVarName_Colon = ":CVREFS";
        private const string ObjSettingsType = "RepChartViewsSupport";

        private AlfaModelSource ms;
        /// <summary>
        /// Starts at 0, so Current is Main until a selection is made or read.
        /// </summary>
        private int selIndex;
        private string viewName = "";

        internal ReportChartViewsSupport(AlfaModelSource anMs, string aViewName)
        {
            ms = anMs;
            viewName = aViewName;
        }

        /// <summary>
        /// Referifca la chartviewul principal
        /// </summary>
        public CVReport Main
        {
            // Main and Current index the list directly, so they throw when it holds no views.
            get
            {
                return this[0];
            }
        }

        /// <summary>
        /// Returneaza charwiewul selectat curent
        /// </summary>
        public CVReport Current
        {
            get
            {
                return this[this.selIndex];
            }
        }

        public int SelIndex
        {
            get
            {
                return this.selIndex;
            }
            set
            {
                // Indexes at or past Count are rejected, so the views must be added before
                // selecting one.
                if (value < 0 || value >= this.Count)
                    throw new AlfaSolutionException(Tr.Translate("Invalid chart view index."));
                this.selIndex = value;
            }
        }

        /// <summary>
        /// Returneaza numele "tabului"
        /// </summary>
        public static string GetSimpleTabControlName(AlfaViewDef aViewDef)
        {
            // The view "Orders" gives "smpltc_Orders".
            return "smpltc_" + aViewDef.Name;
        }

        public static bool IsRefsContextVarName(string aName)
        {
            return aName == RefsContextVarName_At || aName == RefsContextVarName_Colon;
        }

        public static void SetRefsContextParam(AlfaHashTable pars, AlfaRefCValue aVal)
        {
            pars[RefsContextVarName_At] = aVal;
            pars[RefsContextVarName_Colon] = aVal;
        }

        public static void RemoveRefsContextParam(AlfaHashTable pars)
        {
            pars.Remove(RefsContextVarName_At);
            pars.Remove(RefsContextVarName_Colon);
        }

        /// <summary>
        /// Returneaza o referinta la un chartview cunoscand doar numele vederii
        /// </summary>
        /// <param name="aName"></param>
        /// <returns></returns>
        public CVReport GetByReportName(string aName)
        {
            // Returns null when no view has this exact name.
            return this.FirstOrDefault(r => r.ReportName == aName, null);
        }

        /// <summary>
        /// Returneaza o referinta la un chartview cunoscand obiectul pres asoc. 
        /// </summary>
        /// <param name="anObject"></param>
        /// <returns></returns>
        public CVReport GetByObject(object anObject)
        {
            // Matches by reference identity, not by Equals.
            return this.FirstOrDefault(r => r.PresObj == anObject, null);
        }

        /// <summary>
        /// Citeste indexel "chartviewului" curent selctat din baza de date
        /// si il pune in SelIndex
        /// </summary>
        public void ReadSettingsFromDB()
        {
            // The setting is keyed by user name, view name and ObjSettingsType, so each user keeps
            // their own selection per view.
            string val = ms.POConfigurationManager.ReadFromDB(ms.User.Name, viewName, ObjSettingsType);
            int idx = 0;
            // A missing or unparseable value leaves SelIndex unchanged. A stored index past the
            // end is clamped to the last view: stored 5 with 3 views selects 2.
            if (Int32.TryParse(val, out idx) && Count > 0)
                this.SelIndex = Math.Max(0, Math.Min(Count - 1, idx));
        }

        /// <summary>
        /// Scrie in baza de date din variabla selIndex
        /// </summary>
        public void WriteSettingsToDB()
        {
            // Invariant culture keeps the stored text independent of the user's locale.
            ms.POConfigurationManager.WriteToDB(ms.User.Name, viewName, ObjSettingsType,
                                                 selIndex.ToString(CultureInfo.InvariantCulture));
        }
    }
}
