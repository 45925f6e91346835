/*
 * Caches display colors per skill name from the Skill table and checks that a skill offer does not
 * overlap another offer for the same organization and skill. InitColors fills three dictionaries
 * keyed by skill name, and the two getters only read them, so until InitColors has run every name
 * gets the fallback colors. ValidateOffer is static, does not use the cache, and reports a
 * conflict by throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using QuanoLix;
using AlfaCore;
using System.Text;

namespace ITPlanSolution
{
    /// <summary>
    /// Provides the display colors of skills and validates skill offers.
    /// </summary>
    public class SkillManager : ICTObjectVersionManager
    {
        /// <summary>
        /// Used as a set of names already loaded; it keeps a later row or a later InitColors call
        /// from adding the same key twice, which would make Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, string> skillNames;
        private Dictionary<string, System.Drawing.Color> skillColors;
        private Dictionary<string, System.Drawing.Color> skillTextColors;

        /// <summary>
        /// When true, a skill's default colors are the Skill class colors; when false, the
        /// background is the palette color at the row's index and the text is black.
        /// </summary>
        private bool bClassColor = true;


        public SkillManager(IAlfaContext aCntx)
            : base(aCntx)
        {
            this.skillNames = new Dictionary<string, string>();
            this.skillColors = new Dictionary<string, System.Drawing.Color>();
            this.skillTextColors = new Dictionary<string, System.Drawing.Color>();
        }

        public Color GetSkillBackColor(IAlfaContext aCntx, string aSkillName)
        {
            Color result;

            // A name not loaded by InitColors gets blue.
            if (!this.skillColors.TryGetValue(aSkillName, out result)) result = Color.Blue;

            return result;
        }

        public Color GetSkillTextColor(IAlfaContext aCntx, string aSkillName)
        {
            Color result;

            // A name not loaded by InitColors gets black text.
            if (!this.skillTextColors.TryGetValue(aSkillName, out result)) result = Color.Black;

            return result;
        }

        public void InitColors()
        {
            AlfaSql sql = new AlfaSql("Skill", "Name,Color,ForeColor", "Name");
            AlfaDataSet alfaDS = Cntx.GetDataSet(sql);

            // An empty or null result leaves all caches unchanged.
            if (AlfaDataSet.IsNullOrEmpty(alfaDS)) return;

            // The palette has one entry per row, so colors[i] stays in range inside the loop.
            System.Drawing.Color[] colors = AlfaDiagramObjectShape.GetColorList(alfaDS.Count);
            System.Drawing.Color classBackground = this.Cntx.ModelSource.Solution.GetClassBackgroundColor("Skill");
            System.Drawing.Color classForeground = this.Cntx.ModelSource.Solution.GetClassForegroundColor("Skill");

            for (int i = 0; i < alfaDS.Count; i++)
            {
                string skillName = alfaDS.GetString(i, "Name", false);

                // With duplicate names, the first row's colors win, and colors already cached are
                // not refreshed by a second call.
                if (!this.skillNames.ContainsKey(skillName))
                {
                    string htmlColorBack = alfaDS.GetString(i, "Color");
                    string htmlColorFore = alfaDS.GetString(i, "ForeColor");
                    Color skillColorBack = Color.White;
                    Color skillColorFore = Color.Black;

                    if (bClassColor)
                    {
                        skillColorBack = classBackground;
                        skillColorFore = classForeground;
                    }
                    else
                    {
                        skillColorBack = colors[i];
                        skillColorFore = Color.Black;
                    }

                    // A stored HTML color overrides the default; if it cannot be parsed, the
                    // exception is swallowed and the default stays.
                    if (!string.IsNullOrWhiteSpace(htmlColorBack)) //background color
                    {
                        try
                        {
                            skillColorBack = AlfaColorTranslator.FromHtml(htmlColorBack);
                        }
                        catch { }
                    }

                    if (!string.IsNullOrWhiteSpace(htmlColorFore)) //text color
                    {
                        try
                        {
                            skillColorFore = AlfaColorTranslator.FromHtml(htmlColorFore);
                        }
                        catch { }
                    }

                    // All three dictionaries get the same key together, which keeps them in step.
                    this.skillNames.Add(skillName, skillName);
                    this.skillColors.Add(skillName, skillColorBack);
                    this.skillTextColors.Add(skillName, skillColorFore);
                }
            }
        }

        internal static void ValidateOffer(IAlfaContext aCntx, AlfaReference aRef)
        {
            AlfaReference org = aCntx.GetRefValue(aRef, "Organization");
            AlfaReference skill = aCntx.GetRefValue(aRef, "Skill");
            DateTime start = aCntx.GetDateTimeValue(aRef, "StartDate");
            DateTime end = aCntx.GetDateTimeValue(aRef, "EndDate");
            AlfaSql cmd = new AlfaSql("SkillOffer", "StartDate,EndDate");
            // This query also returns the offer being validated, which the loop skips by
            // reference.
            cmd.Where = "(AND Organization CONTAINS '" + org + "' Skill CONTAINS '" + skill + "')";
            AlfaDataSet offers = aCntx.GetDataSet(cmd);

            for (int j = 0; j < offers.Count; j++)
            {
                if (!offers[j].Reference.Equals(aRef))
                {
                    DateTime dbStart = offers.GetDate(j, "StartDate");
                    DateTime dbEnd = offers.GetDate(j, "EndDate");

                    // For example, a new offer running from day 1 to day 10 intersects an existing
                    // one from day 5 to day 20, so the check throws.
                    if (DateTimeUtil.HasIntersection(start, end, dbStart, dbEnd))
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Skill offer for the same time already exists."));
                    }
                }
            }
        }
    }



}
