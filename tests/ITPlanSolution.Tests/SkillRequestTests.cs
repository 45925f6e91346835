/*
 * Checks skill analysis requests: each test builds a project holding one request item for a fixed
 * orga unit and skill, then checks how a count request draws down monthly capacity and that a
 * man-days request over a weekend keeps its dates.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Skill analysis requests (ORGG_SkillAnalysis.cs): a count request consumes capacity in every
    /// chart month it touches, and a man-days request over weekend days only keeps its dates.
    /// </summary>
    public class SkillRequestTests
    {
        private static readonly AlfaReference Orga = new AlfaReference(5, 1);
        private static readonly AlfaReference Skill = new AlfaReference(6, 1);

        private static SkillRequest CreateProject(DateTime aStart, DateTime anEnd, double aCount, string aType)
        {
            SkillRequest prj = new SkillRequest(new AlfaRefImage(new AlfaReference(7, 1), "Project"));
            prj.AddSkillRequestItem(new AlfaRefImage(new AlfaReference(8, 1), "Request"), Skill, Orga, aStart, anEnd, aCount, aType);
            return prj;
        }

        [Fact]
        public void CountRequestStartingMidMonthConsumesItsFirstMonth()
        {
            AlfaRealArray cap = new AlfaRealArray();
            cap.Add(5);
            cap.Add(5);
            cap.Add(5);
            Hashtable capHash = new Hashtable();
            // The test expects UseCapacity to find this array under the key of orga and skill
            // references joined by an underscore.
            capHash[Orga + "_" + Skill] = cap;

            SkillRequest prj = CreateProject(new DateTime(2024, 1, 15), new DateTime(2024, 2, 20), 2, "Count");
            // The chart runs from January to March with 5 in each month; 2 from 15 January to 20
            // February leaves 3, 3, 5.
            prj.UseCapacity(capHash, new DateTime(2024, 1, 1), new DateTime(2024, 3, 1));

            Assert.Equal(3, cap[0]);
            Assert.Equal(3, cap[1]);
            Assert.Equal(5, cap[2]);
        }

        [Fact]
        public void ManDaysRequestOverAWeekendKeepsItsStartDate()
        {
            // 6 and 7 January 2024 are a Saturday and a Sunday.
            SkillRequest prj = CreateProject(new DateTime(2024, 1, 6), new DateTime(2024, 1, 7), 4, SkillRequest.ManDaysType);
            SkillRequest req = (SkillRequest)prj.Children[0];

            Assert.Equal(new DateTime(2024, 1, 6), req.Start);
            Assert.Equal(new DateTime(2024, 1, 7), req.End);
        }
    }
}
