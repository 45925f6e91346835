/*
 * Static helpers build, query, copy and delete yearly planning objects through an IAlfaContext:
 * policies, strategies, goals, scorecards with perspectives, goal indicators and goal evaluations.
 * Queries are AlfaSql where-strings in prefix form, such as "(AND cond cond)" or "(OR cond cond)",
 * and links are named relations such as BelongsTo, OrgaUnit, Strategy and ConsistsOf. The Create
 * methods stamp a BaseID and a Year on each object. CopyToPeriod later matches BaseID plus Year to
 * find or create an object's counterpart in another year, and then points its relations at objects
 * of that year. Indicator helpers turn values and template thresholds into an achievement
 * percentage and a traffic light, and period helpers list yearly, quarterly, monthly or weekly
 * date ranges.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
    /// <summary>
    /// Only the constructor works on an instance; every other member is static and takes the
    /// context as its first argument.
    /// </summary>
    public class ValueManager30 : SolutionManager
    {
        /// <summary>
        /// Used both as a class name, compared against the parent's class in CreateStrategy and
        /// CreateGoal, and as the name of the relation property that links strategies and goals to
        /// their unit.
        /// </summary>
        public const string IMG_ORGAUNIT = "OrgaUnit";
        public const string IMG_VIRTORGAUNIT = "virtual_organisation";

        public static int YearGap = 10;

        /// <summary>
        /// The order of the labels matters: CreatePeriodDataSet derives each quarter's start month
        /// from its index, so index 0 starts in January and index 3 in October.
        /// </summary>
        public static AlfaStrArray Quarters = new AlfaStrArray("I,II,III,IV",',');
        /// <summary>
        /// Matches the 52 rows that CreatePeriodDataSet produces per year for weekly periodicity.
        /// </summary>
        public static int YearWeekCount = 52;

        /// <summary>
        /// The three colors correspond to the "Green", "Yellow" and "Red" strings that
        /// ComputeIndicatorValues writes into TrafficLight.
        /// </summary>
        public static System.Drawing.Color ColorGreen = System.Drawing.Color.FromArgb(153, 204, 0);
        public static System.Drawing.Color ColorYellow = System.Drawing.Color.FromArgb(248, 245, 128);
        public static System.Drawing.Color ColorRed = System.Drawing.Color.FromArgb(203, 59, 86);

        public ValueManager30(IAlfaContext aCntx) : base(aCntx) { }

        /// <summary>
        /// The match is exact and case-sensitive; any other name, including null, falls to the
        /// default and yields white.
        /// </summary>
        public static System.Drawing.Color GetColor(string aColorName)
        {
            switch (aColorName)
            {
                case "Green": return ColorGreen;
                case "Yellow": return ColorYellow;
                case "Red": return ColorRed;
                default: return System.Drawing.Color.White;
            }
        }

        /// <summary>
        /// Unknown names, including null, give an empty string rather than a translation.
        /// </summary>
        public static string GetColorTranslation(string aColorName)
        {
            switch (aColorName)
            {
                case "Green": return SolTr.Translate("Green");
                case "Yellow": return SolTr.Translate("Yellow");
                case "Red": return SolTr.Translate("Red");
                default: return "";
            }
        }

        #region create data sets

        /// <summary>
        /// Single-year form: passes iYear as both bounds, so the range collapses to that one year.
        /// </summary>
        public static AlfaDataSet CreateOrgaUnitStrategiesDataSet(IAlfaContext aCntx, AlfaReference anOrgaUnitRef, int iYear, string showProps, string sortProps)
        {
            return CreateOrgaUnitStrategiesDataSet(aCntx, anOrgaUnitRef, iYear, iYear, showProps, sortProps);
        }

        public static AlfaDataSet CreateOrgaUnitStrategiesDataSet(IAlfaContext aCntx, AlfaReference anOrgaUnitRef, int fromYear, int toYear, string showProps, string sortProps)
        {
            // The filter keeps only top-level strategies (BelongsTo IS NULL) of the unit, and both
            // year bounds are inclusive. Sub-strategies are left out, even though CreateStrategy
            // gives them the same OrgaUnit link.
            AlfaSql sql = new AlfaSql("Strategy", showProps, sortProps);
            sql.Where = "( AND OrgaUnit CONTAINS '" + anOrgaUnitRef + "' BelongsTo IS NULL  Year >= " + fromYear.ToString() + " Year <= " + toYear.ToString() + ")";

            return aCntx.ExecuteQuery(sql);
        }

        public static AlfaDataSet CreateOrgaUnitGoalsDataSet(IAlfaContext aCntx, AlfaReference anOrgaUnitRef, int iYear, string showProps, string sortProps)
        {
            return CreateOrgaUnitGoalsDataSet(aCntx, anOrgaUnitRef, iYear, iYear, showProps, sortProps);
        }

        public static AlfaDataSet CreateOrgaUnitGoalsDataSet(IAlfaContext aCntx, AlfaReference anOrgaUnitRef, int fromYear, int toYear, string showProps, string sortProps)
        {
            // Matches goals only through their own OrgaUnit relation. A goal that CreateGoal
            // attached to a strategy gets only a Strategy link, so it is not returned here.
            AlfaSql sql = new AlfaSql("Goal", showProps, sortProps);
            sql.Where = "( AND OrgaUnit CONTAINS '" + anOrgaUnitRef + "' BelongsTo IS NULL  Year >= " + fromYear.ToString() + " Year <= " + toYear.ToString() + ")";

            return aCntx.ExecuteQuery(sql);
        }

        public static AlfaDataSet CreateStrategyGoalsDataSet(IAlfaContext aCntx, AlfaReference aStrategyRef, int iYear, string showProps, string sortProps)
        {
            return CreateStrategyGoalsDataSet(aCntx, aStrategyRef, iYear, iYear, showProps, sortProps);
        }

        public static AlfaDataSet CreateStrategyGoalsDataSet(IAlfaContext aCntx, AlfaReference aStrategyRef, int fromYear, int toYear, string showProps, string sortProps)
        {
            AlfaSql sql = new AlfaSql("Goal", showProps, sortProps);
            // Same year range and top-level restriction as the unit queries, but the goals are
            // selected through their Strategy relation.
            sql.Where = "( AND Strategy CONTAINS '" + aStrategyRef + "' BelongsTo IS NULL  Year >= " + fromYear.ToString() + " Year <= " + toYear.ToString() + ")";

            return aCntx.ExecuteQuery(sql);
        }

        #endregion

        #region Policies handlers

        /// <summary>
        /// The two branches select differently. With no parent, the query returns top-level
        /// policies of the given year. With a parent, it returns that policy's direct children, and
        /// iYear plays no part in the filter.
        /// </summary>
        public static AlfaDataSet CreatePoliciesDataSet(IAlfaContext aCntx, AlfaReference aParent, int iYear, string showProps, string sortProps)
        {
            AlfaDataSet ds = null;

            if (aParent.IsEmpty)
            {
                AlfaSql aSql = new AlfaSql("Policy", showProps, sortProps);
                aSql.Where = "(AND BelongsTo IS NULL Year = '" + iYear.ToString() + "') ";

                ds = aCntx.ExecuteQuery(aSql);
            }
            else
            {
                AlfaSql aSql = new AlfaSql("Policy", showProps, sortProps);
                aSql.Where = "(AND BelongsTo CONTAINS '" + aParent + "')";

                ds = aCntx.ExecuteQuery(aSql);
            }

            return ds;
        }

        /// <summary>
        /// Fills an instance that already exists for aPolRef rather than creating one. BaseID is
        /// set to the object's own reference string, which starts the lineage that CopyToPeriod
        /// later follows into other years.
        /// </summary>
        public static void CreatePolicy(IAlfaContext aCntx, AlfaReference aParent, AlfaReference aPolRef, int iYear)
        {
            AlfaInstance aPolicyInst = aCntx.GetInstance(aPolRef);

            aPolicyInst.PutValue("BaseID", aPolRef.ToString());

            aPolicyInst.PutValue("Year", iYear);

            DateTime dtBegin = DateTime.Today;
            // The period runs from today to the same day one year later; AddYears moves to the
            // last valid day of the month when that day does not exist in the target year.
            DateTime dtEnd = dtBegin.AddYears(1);
            aPolicyInst.PutValue("StartDate", dtBegin);
            aPolicyInst.PutValue("EndDate", dtEnd);

            // A policy without a parent stays top-level, which is what the empty-parent branch of
            // CreatePoliciesDataSet selects.
            if (aParent.IsEmpty == false)
            {
                aCntx.AddRelation(aPolRef, "BelongsTo", aParent);
            }
        }

        /// <summary>
        /// Removal is left entirely to the model source's cascade delete; no related objects are
        /// queried or removed here.
        /// </summary>
        public static void DeletePolicy(IAlfaContext aCntx, AlfaReference aPolRef)
        {
            aCntx.ModelSource.DeleteInstanceCascade(aPolRef);
        }

        #endregion

        #region Strategies

        /// <summary>
        /// Fills an existing Strategy instance the same way CreatePolicy does, and then links it by
        /// the parent's class. Units link directly through OrgaUnit. A parent strategy gets
        /// BelongsTo plus a copy of its own OrgaUnit link, so sub-strategies still match unit-wide
        /// queries such as the one in DeleteOrgaUnitRelatedObjects. A parent of any other class
        /// adds no relation.
        /// </summary>
        public static void CreateStrategy(IAlfaContext aCntx, AlfaReference aParent, AlfaReference aStrtgRef, int iYear)
        {
            AlfaInstance aStrtgInst = aCntx.GetInstance(aStrtgRef);

            aStrtgInst.PutValue("BaseID", aStrtgRef.ToString());

            aStrtgInst.PutValue("Year", iYear);

            DateTime dtBegin = DateTime.Today;
            DateTime dtEnd = dtBegin.AddYears(1);
            aStrtgInst.PutValue("StartDate", dtBegin);
            aStrtgInst.PutValue("EndDate", dtEnd);

            string strtgClassName = aCntx.GetClassName(aParent.ClassId);
            if (strtgClassName == ValueManager30.IMG_ORGAUNIT || strtgClassName== "VirtualOrgaUnit")
                aCntx.AddRelation(aStrtgRef, ValueManager30.IMG_ORGAUNIT, aParent);
            else if (strtgClassName == "Strategy")
            {
                aCntx.AddRelation(aStrtgRef, "BelongsTo", aParent);
                aCntx.AddRelation(aStrtgRef, ValueManager30.IMG_ORGAUNIT, aCntx.GetRefValue(aParent, ValueManager30.IMG_ORGAUNIT));
            }
        }

        /// <summary>
        /// Goals linked to the strategy are removed first through DeleteGoal, so that their
        /// indicators and indicator templates go with them. The strategy itself is removed
        /// afterwards by cascade.
        /// </summary>
        public static void DeleteStrategy(IAlfaContext aCntx, AlfaReference aParent, AlfaReference aStrgtRef)
        {
            AlfaSql aSql = new AlfaSql("Goal", "");
            // A single condition needs no "(AND ...)" wrapper.
            aSql.Where = "Strategy CONTAINS '" + aStrgtRef + "' ";
            AlfaRefArray aRefs = aCntx.ExecuteQuery(aSql).GetRowsReferences();
            for (int i = 0; i < aRefs.Count; i++)
            {
                DeleteGoal(aCntx, aStrgtRef, aRefs[i]);
            }

            aCntx.ModelSource.DeleteInstanceCascade(aStrgtRef);
        }

        #endregion

        #region Goals

        /// <summary>
        /// The parent's class decides the owner link. A unit gives OrgaUnit, and a strategy gives
        /// Strategy. A parent goal gives BelongsTo plus one inherited owner: the parent's Strategy
        /// if it has one, otherwise its OrgaUnit. A sub-goal therefore stays reachable by the same
        /// owner queries as its parent.
        /// </summary>
        public static void CreateGoal(IAlfaContext aCntx, AlfaReference aParent, AlfaReference aGoalRef, int iYear)
        {
            AlfaInstance aGoalInst = aCntx.GetInstance(aGoalRef);

            aGoalInst.PutValue("BaseID", aGoalRef.ToString());

            aGoalInst.PutValue("Year", iYear);

            DateTime dtBegin = DateTime.Today;
            DateTime dtEnd = dtBegin.AddYears(1);
            aGoalInst.PutValue("StartDate", dtBegin);
            aGoalInst.PutValue("EndDate", dtEnd);

            string aClassName = aCntx.GetClassName(aParent.ClassId);
            if (aClassName == ValueManager30.IMG_ORGAUNIT || aClassName == "VirtualOrgaUnit")
                aCntx.AddRelation(aGoalRef, ValueManager30.IMG_ORGAUNIT, aParent);
            else if (aClassName == "Strategy")
                aCntx.AddRelation(aGoalRef, "Strategy", aParent);
            else if (aClassName == "Goal")
            {
                aCntx.AddRelation(aGoalRef, "BelongsTo", aParent);

                AlfaReference strtgRef = aCntx.GetRefValue(aParent, "Strategy");
                if (!strtgRef.IsEmpty)
                    aCntx.AddRelation(aGoalRef, "Strategy", strtgRef);
                else
                {
                    AlfaReference orgRef = aCntx.GetRefValue(aParent, ValueManager30.IMG_ORGAUNIT);
                    if (!orgRef.IsEmpty)
                        aCntx.AddRelation(aGoalRef, ValueManager30.IMG_ORGAUNIT, orgRef);
                }
            }
        }

        /// <summary>
        /// After the cascade delete of the goal, the GoalIndicator instances and then the
        /// GoalIndicatorTemplate instances whose Goal relation contains the goal are queried and
        /// deleted.
        /// </summary>
        public static void DeleteGoal(IAlfaContext aCntx, AlfaReference aParent, AlfaReference aGoalRef)
        {
            aCntx.ModelSource.DeleteInstanceCascade(aGoalRef);

            AlfaSql aSql = new AlfaSql("GoalIndicator", "");
            aSql.Where = "Goal CONTAINS '" + aGoalRef + "'";
            AlfaRefArray aRefs = aCntx.ExecuteQuery(aSql).GetRowsReferences();
            aCntx.ModelSource.DeleteInstances(aRefs);

            aSql = new AlfaSql("GoalIndicatorTemplate", "");
            aSql.Where = "Goal CONTAINS '" + aGoalRef + "'";
            aRefs = aCntx.ExecuteQuery(aSql).GetRowsReferences();
            aCntx.ModelSource.DeleteInstances(aRefs);
        }

        #endregion

        #region ScoreCards

        /// <summary>
        /// Creates a new Scorecard from the scorecard template aSCTRef and binds it to the unit and
        /// year. Every perspective template of the template yields its own Perspective instance,
        /// linked through Perspectives.
        /// </summary>
        public static AlfaReference CreateScorecard(IAlfaContext aCntx, AlfaReference anOrgaUnit, AlfaReference aSCTRef, int iYear)
        {
            AlfaInstance aScorecard = aCntx.CreateInstance("Scorecard");

            AlfaReference aSCRef = aScorecard.Reference;
            aScorecard.PutValue("BaseID", aSCRef.ToString());
            aScorecard.PutValue("Year", iYear);

            // Status is read before the template's properties are copied and written back after
            // the perspectives are built, so the scorecard keeps the status it had right after
            // creation, whatever CopyArtifactProperties writes.
            string sts = aCntx.GetStrValue(aSCRef, "Status", false);
            ArtifactManager.CopyArtifactProperties(aCntx, aSCTRef, aScorecard.Reference);

            aCntx.AddRelation(aSCRef, ValueManager30.IMG_ORGAUNIT, anOrgaUnit);

            // One Perspective is created per template, in the order the template array holds them;
            // SortOrder is passed to CopyInstance along with the artifact properties.
            AlfaRefArray aPerspTempls = aCntx.GetRefArrayValue(aSCTRef, "PerspectiveTemplates");
            for (int i = 0; i < aPerspTempls.Count; i++)
            {
                AlfaInstance aperspective = aCntx.CreateInstance("Perspective");
                ArtifactManager.CopyArtifactProperties(aCntx, aPerspTempls[i], aperspective.Reference);
                aCntx.CopyInstance(aPerspTempls[i], aperspective.Reference, "SortOrder");
                aCntx.AddRelation(aSCRef, "Perspectives", aperspective.Reference);
            }

            aCntx.PutValue(aSCRef, "Status", sts);

            return aSCRef;
        }

        /// <summary>
        /// Unlike the strategy and goal queries, this has no BelongsTo restriction; any scorecard
        /// linked to the unit within the inclusive year range is returned.
        /// </summary>
        public static AlfaRefArray GetScorecards(IAlfaContext aCntx, AlfaReference anOrgaUnit, int fromYear, int toYear)
        {
            AlfaSql sql = new AlfaSql("Scorecard", "", "");
            sql.Where = "( AND OrgaUnit CONTAINS '" + anOrgaUnit + "' Year >= " + fromYear.ToString() + " Year <= " + toYear.ToString() + ")";
            AlfaRefArray aRefs = aCntx.ExecuteQuery(sql).GetRowsReferences();

            return aRefs;
        }

        /// <summary>
        /// Returns the first match or AlfaReference.Empty. No sort order is given, so when one year
        /// has several scorecards, which one comes first depends on the query's result order.
        /// </summary>
        public static AlfaReference GetScorecard(IAlfaContext aCntx, AlfaReference anOrgaUnit, int iYear)
        {
            AlfaRefArray refs = GetScorecards(aCntx, anOrgaUnit, iYear, iYear);
            if (refs.Count > 0)
                return refs[0];

            return AlfaReference.Empty;
        }

        #endregion

        #region Get relations

        /// <summary>
        /// Collects the unit's goals in the range together with all their sub-goals. With
        /// bWithStrategyGoals, it also expands the unit's strategies, which brings in their
        /// sub-strategies and each strategy's goal trees, merges the two sets and then drops every
        /// Strategy reference. Only goals are left.
        /// </summary>
        public static AlfaRefArray GetAllOrgaUnitGoals(IAlfaContext aCntx, AlfaReference anOrgaUnit, bool bWithStrategyGoals, int fromYear, int toYear)
        {
            AlfaDataSet ds = CreateOrgaUnitGoalsDataSet(aCntx, anOrgaUnit, fromYear, toYear, "", "SortOrder,Name");
            AlfaRefArray refCol = ds.GetRowsReferences();

            refCol = GetAllObjectsRecursive(aCntx, refCol);

            if (bWithStrategyGoals)
            {
                ds = ValueManager30.CreateOrgaUnitStrategiesDataSet(aCntx, anOrgaUnit, fromYear, toYear, "", "Name");
                AlfaRefArray strategies = GetAllObjectsRecursive(aCntx, ds.GetRowsReferences());

                refCol = refCol.Union(strategies);

                // entferne die strategien
                int iClassId = aCntx.GetClassId("Strategy");
                refCol.RemoveIfClass(iClassId, true);
            }

            return refCol;
        }

        /// <summary>
        /// Goals reached only through the unit's strategies: the strategies are expanded the same
        /// way, and then all Strategy references are removed.
        /// </summary>
        public static AlfaRefArray GetAllOrgaUnitStrategiesGoals(IAlfaContext aCntx, AlfaReference anOrgaUnit, int fromYear, int toYear)
        {
            AlfaDataSet ds = ValueManager30.CreateOrgaUnitStrategiesDataSet(aCntx, anOrgaUnit, fromYear, toYear, "", "Name");
            AlfaRefArray strategies = GetAllObjectsRecursive(aCntx, ds.GetRowsReferences());

            int iClassId = aCntx.GetClassId("Strategy");
            strategies.RemoveIfClass(iClassId, true);

            return strategies;
        }

        /// <summary>
        /// The data tree walks from the scorecard through Perspectives to Goals, and every node of
        /// class Goal is returned. A scorecard without perspectives or goals yields an empty array.
        /// </summary>
        public static AlfaRefArray GetAllScorecardGoals(IAlfaContext aCntx, AlfaReference aSCRef)
        {
            AlfaDataTree aTree = new AlfaDataTree();
            aTree.ModelSource = aCntx.ModelSource;

            aTree.AddClassEntry("Scorecard", "Perspectives", "Year");
            aTree.AddClassEntry("Perspective", "Goals", "Name");
            aTree.AddClassEntry("Goal", "", "Name,Year");

            aCntx.GetDataTree(aSCRef, aTree);

            return aTree.GetAllNodesIfClassEqual("Goal").GetReferences();
        }

        /// <summary>
        /// Same tree walk as GetAllScorecardGoals, started from every scorecard of the unit in the
        /// range. An empty range throws instead of returning an empty array.
        /// </summary>
        public static AlfaRefArray GetAllScorecardsGoals(IAlfaContext aCntx, AlfaReference anOrgaUnit, int fromYear, int toYear)
        {
            // alle scorecards holen
            AlfaRefArray refs = GetScorecards(aCntx, anOrgaUnit, fromYear, toYear);
            if (refs.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("There are no scorecards for the given period."));

            AlfaDataTree aTree = new AlfaDataTree();
            aTree.ModelSource = aCntx.ModelSource;
            aTree.AddClassEntry("Scorecard", "Perspectives", "Year");
            aTree.AddClassEntry("Perspective", "Goals", "Name");
            aTree.AddClassEntry("Goal", "", "Name,Year");
            aCntx.GetDataTree(refs, aTree);

            return aTree.GetAllNodesIfClassEqual("Goal").GetReferences();
        }

        /// <summary>
        /// Strategies go first: DeleteStrategy also deletes their goals through the Strategy link.
        /// Goals linked to the unit through OrgaUnit are then queried and deleted. Neither query
        /// filters on BelongsTo, so sub-strategies and sub-goals that carry the unit link are
        /// included.
        /// </summary>
        public static void DeleteOrgaUnitRelatedObjects(IAlfaContext aCntx, AlfaReference anOrgaUnit)
        {
            // gibt es noch strategien
            AlfaSql aSql = new AlfaSql("Strategy", "", "");
            aSql.Where = "OrgaUnit CONTAINS '" + anOrgaUnit + "'";
            AlfaRefArray aRefs = aCntx.ExecuteQuery(aSql).GetRowsReferences();
            for (int i = 0; i < aRefs.Count; i++)
            {
                DeleteStrategy(aCntx, anOrgaUnit, aRefs[i]);
            }

            // gibt es noch ziele
            aSql = new AlfaSql("Goal", "", "");
            aSql.Where = "OrgaUnit CONTAINS '" + anOrgaUnit + "'";
            aRefs = aCntx.ExecuteQuery(aSql).GetRowsReferences();
            for (int i = 0; i < aRefs.Count; i++)
            {
                DeleteGoal(aCntx, anOrgaUnit, aRefs[i]);
            }
        }

        #endregion

        #region Copy obejcts

        /// <summary>
        /// Makes a deep copy under aTrgParent. CreateStrategy gives the copy its own reference as
        /// BaseID, so the copy starts a new lineage instead of continuing the source's. The
        /// source's goals of its own year and its ConsistsOf children are then copied recursively,
        /// each stamped with iYear.
        /// </summary>
        public static AlfaReference CopyStrategy(IAlfaContext aCntx, AlfaReference aSrcStrategy, AlfaReference aTrgParent, int iYear)
        {
            AlfaInstance newStrategy = aCntx.CreateInstance("Strategy");
            if (newStrategy == null)
                throw new AlfaSolutionException(SolTr.Translate("The object cannot be created."));

            AlfaReference aTrgStrategy = newStrategy.Reference;

            ValueManager30.CreateStrategy(aCntx, aTrgParent, aTrgStrategy, iYear);

            // copy
            ArtifactManager.CopyArtifactProperties(aCntx, aSrcStrategy, aTrgStrategy);
            aCntx.CopyInstance(aSrcStrategy, aTrgStrategy, "StartDate,EndDate,Policies");

            // children
            AlfaDataSet ds = aCntx.GetDataSet(aSrcStrategy, "Year", "");
            // The goals are looked up in the source strategy's year. If the source has no row, the
            // target year is used as the fallback.
            int srcYear = ds.Count > 0 ? ds.GetInt(0, "Year") : iYear;
            ds = ValueManager30.CreateStrategyGoalsDataSet(aCntx, aSrcStrategy, srcYear, "", "SortOrder,Name");
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference chRef = ds[i].Reference;

                // create child
                CopyGoal(aCntx, chRef, aTrgStrategy, iYear);
            }

            // Sub-strategies come from the source's ConsistsOf value in the first data-set row.
            // Copying them with the new strategy as parent gives them BelongsTo plus the new
            // strategy's OrgaUnit.
            ds = aCntx.GetDataSet(aSrcStrategy, "ConsistsOf", "Name");
            if (ds.Count > 0)
            {
                AlfaRefArray cons = ds.GetRefArray(0, "ConsistsOf");
                for (int i = 0; i < cons.Count; i++)
                {
                    AlfaReference chRef = cons[i];

                    // create child
                    CopyStrategy(aCntx, chRef, aTrgStrategy, iYear);
                }
            }

            return aTrgStrategy;
        }

        /// <summary>
        /// Same pattern as CopyStrategy for goals. The copy gets a fresh BaseID and its owner links
        /// from CreateGoal, then the source's artifact properties and the listed properties. Each
        /// ConsistsOf child is copied recursively with the new goal as parent, so it gets BelongsTo
        /// plus the inherited owner link.
        /// </summary>
        public static AlfaReference CopyGoal(IAlfaContext aCntx, AlfaReference aSrcGoal, AlfaReference aTrgParent, int iYear)
        {
            AlfaInstance newGoal = aCntx.CreateInstance("Goal");
            if (newGoal == null)
                throw new AlfaSolutionException(SolTr.Translate("The object cannot be created."));
            AlfaReference aTrgGoal = newGoal.Reference;

            ValueManager30.CreateGoal(aCntx, aTrgParent, aTrgGoal, iYear);

            // copy
            ArtifactManager.CopyArtifactProperties(aCntx, aSrcGoal, aTrgGoal);
            aCntx.CopyInstance(aSrcGoal, aTrgGoal, "StartDate,EndDate,EvaluationPeriodicity,SortOrder");

            // children
            AlfaDataSet ds = aCntx.GetDataSet(aSrcGoal, "ConsistsOf", "Name");
            if (ds.Count > 0)
            {
                AlfaRefArray cons = ds.GetRefArray(0, "ConsistsOf");
                for (int i = 0; i < cons.Count; i++)
                {
                    AlfaReference chRef = cons[i];

                    // create child
                    CopyGoal(aCntx, chRef, aTrgGoal, iYear);
                }
            }

            return aTrgGoal;
        }

        /// <summary>
        /// Copies a policy and its ConsistsOf children recursively. With a non-empty target parent,
        /// CreatePolicy links each copy through BelongsTo; the property list passed to CopyInstance
        /// includes Strategies.
        /// </summary>
        public static AlfaReference CopyPolicy(IAlfaContext aCntx, AlfaReference aSrcPolicy, AlfaReference aTrgParent, int iYear)
        {
            AlfaInstance newPolicy = aCntx.CreateInstance("Policy");
            if (newPolicy == null)
                throw new AlfaSolutionException(SolTr.Translate("The object cannot be created."));

            AlfaReference aTrgPolicy = newPolicy.Reference;
            ValueManager30.CreatePolicy(aCntx, aTrgParent, aTrgPolicy, iYear);

            // copy
            ArtifactManager.CopyArtifactProperties(aCntx, aSrcPolicy, aTrgPolicy);
            aCntx.CopyInstance(aSrcPolicy, aTrgPolicy, "StartDate,EndDate,Strategies");

            // children
            AlfaDataSet ds = aCntx.GetDataSet(aSrcPolicy, "ConsistsOf", "Name");
            if (ds.Count > 0)
            {
                AlfaRefArray cons = ds.GetRefArray(0, "ConsistsOf");
                for (int i = 0; i < cons.Count; i++)
                {
                    AlfaReference chRef = cons[i];

                    // create child
                    CopyPolicy(aCntx, chRef, aTrgPolicy, iYear);
                }
            }

            return aTrgPolicy;
        }

        /// <summary>
        /// Returns the parents together with all descendants reached through BelongsTo, one query
        /// per level. Every parent is taken to be of the first parent's class, since only that
        /// class is queried. For strategies, the goals linked through Strategy are added with their
        /// own sub-goals. For example, strategy S with sub-strategy S2, goal G and sub-goal G1
        /// under G yields S, S2, G and G1, plus any goals of S2.
        /// </summary>
        public static AlfaRefArray GetAllObjectsRecursive(IAlfaContext aCntx, AlfaRefArray parents)
        {
            if (parents.Count == 0)
                return new AlfaRefArray();

            string clName = aCntx.GetClassName(parents[0]);
            AlfaSql aSql = new AlfaSql(clName, "","");
            for (int i = 0; i < parents.Count; i++)
            {
                // Each parent adds one BelongsTo condition; wrapping them in "(OR ...)" afterwards
                // matches children of any parent in a single query.
                aSql.Where += " BelongsTo CONTAINS '" + parents[i] + "'";
            }
            aSql.Where = "(OR " + aSql.Where + " )";
            AlfaRefArray children = aCntx.GetDataSet(aSql).GetRowsReferences();
            if (children.Count > 0)
                children = GetAllObjectsRecursive(aCntx, children);

            if (clName == "Strategy")
            {
                aSql = new AlfaSql("Goal", "");
                // The concatenation below starts from an empty string, so only Strategy conditions
                // end up inside the OR.
                aSql.Where = "";
                for (int i = 0; i < parents.Count; i++)
                {
                    aSql.Where += " Strategy CONTAINS '" + parents[i] + "' ";
                }
                aSql.Where = "(OR " + aSql.Where + " )";
                AlfaRefArray goals = aCntx.GetDataSet(aSql).GetRowsReferences();
                if (goals.Count > 0)
                    goals = GetAllObjectsRecursive(aCntx, goals);
                children = children.Union(goals);
            }
            // Merges the parents with everything found below them; an empty parent list has
            // already returned an empty array.
            return parents.Union(children);
        }

        /// <summary>
        /// Maps each object to the object of the same class that has the same BaseID in aYear. The
        /// result is index-aligned with the BaseID rows read from refs, and Empty marks objects
        /// with no counterpart. For example, A and B with only A's lineage present in aYear give
        /// [A's counterpart, Empty]. Callers index the result in parallel with their input.
        /// </summary>
        public static AlfaRefArray GetObjectsInPeriod(IAlfaContext aCntx, AlfaRefArray refs, int aYear)
        {
            if (refs.Count == 0)
                return new AlfaRefArray();

            AlfaDataSet bDS = aCntx.GetDataSet(refs, "BaseID", "");
            AlfaStrArray bIDs = bDS.GetColumnStrArray("BaseID", false);

            // Only the first reference's class is queried, so all references must share one class;
            // GetObjectsInPeriodIfExists splits by class before calling.
            AlfaSql aSql = new AlfaSql(aCntx.GetClassName(refs[0]), "BaseID", "");
            string sqlQuery = "";
            for (int i = 0; i < bIDs.Count; i++)
            {
                sqlQuery += " BaseID = '" + bIDs[i] + "'";
            }
            // Builds "(AND Year = y (OR BaseID = 'a' BaseID = 'b' ))", so one query fetches the
            // counterparts of every lineage.
            sqlQuery = "(AND Year = " + aYear.ToString() + "(OR " + sqlQuery + " ))";
            aSql.Where = sqlQuery; 

            AlfaDataSet poliDS = aCntx.GetDataSet(aSql);

            AlfaRefArray currPolicies = new AlfaRefArray(refs.Count);

            for (int i = 0; i < bDS.Count; i++)
            {
                // Column 0 of poliDS is BaseID, the only show property. If several objects of the
                // year share a BaseID, the first row found is used.
                AlfaDataSetRow aRow = poliDS.FindRowByValue(0, bDS[i].Values[0]);
                if (aRow != null)
                {
                    currPolicies.Add(aRow.Reference);
                }
                else
                    currPolicies.Add(AlfaReference.Empty);
            }

            return currPolicies;
        }

        /// <summary>
        /// Collects top-level strategies of srcYear for the unit and, on request, for every
        /// sub-unit reached through BelongsTo. CopyToPeriod then expands them again into
        /// sub-strategies and goals before copying.
        /// </summary>
        public static void CopyOrgaUnitStrategiesToPeriod(IAlfaContext aCntx, AlfaReference anOrgaUnit, int srcYear, int trgYear, bool bCopyForSubOrgaUnits)
        {
            AlfaRefArray units = new AlfaRefArray();
            units.Add(anOrgaUnit);

            // recursiv holen sollte besser sein
            if (bCopyForSubOrgaUnits)
                units = ValueManager30.GetAllObjectsRecursive(aCntx, units);

            // Strategien von der orgaeinheit holen
            AlfaRefArray roots = new AlfaRefArray();
            for (int i = 0; i < units.Count; i++)
            {
                AlfaDataSet aDS = ValueManager30.CreateOrgaUnitStrategiesDataSet(aCntx, units[i], srcYear, "", "");
                roots = roots.Union(aDS.GetRowsReferences());
            }

            // kopieren
            CopyToPeriod(aCntx, roots, trgYear);
        }

        /// <summary>
        /// Same as the strategy variant but starts from each unit's top-level goals of srcYear.
        /// </summary>
        public static void CopyOrgaUnitGoalsToPeriod(IAlfaContext aCntx, AlfaReference anOrgaUnit, int srcYear, int trgYear, bool bCopyForSubOrgaUnits)
        {
            AlfaRefArray units = new AlfaRefArray();
            units.Add(anOrgaUnit);

            // recursiv holen sollte besser sein
            if (bCopyForSubOrgaUnits)
                units = ValueManager30.GetAllObjectsRecursive(aCntx, units);

            // Ziele von der orgaeinheit holen
            AlfaRefArray roots = new AlfaRefArray();
            for (int i = 0; i < units.Count; i++)
            {
                AlfaDataSet aDS = ValueManager30.CreateOrgaUnitGoalsDataSet(aCntx, units[i], srcYear, "", "");
                roots = roots.Union(aDS.GetRowsReferences());
            }

            // kopieren
            CopyToPeriod(aCntx, roots, trgYear);
        }

        /// <summary>
        /// Builds a table from each source reference to the instance that already represents its
        /// lineage in aYear. Sources without a counterpart get no entry. Grouping by class is
        /// needed because GetObjectsInPeriod queries a single class.
        /// </summary>
        private static System.Collections.Hashtable GetObjectsInPeriodIfExists(IAlfaContext aCntx, AlfaRefArray refs, int aYear)
        {
            System.Collections.Hashtable aHash = new System.Collections.Hashtable();
            
            AlfaIntArray clIDs = refs.GetClassIds();
            for (int i = 0; i < clIDs.Count; i++)
            {
                AlfaRefArray refs1 = refs.GetArrayIfClass(clIDs[i],true);

                string clName = aCntx.GetClassName(clIDs[i]);

                AlfaRefArray currK = ValueManager30.GetObjectsInPeriod(aCntx, refs1, aYear);

                AlfaInstRefArray insts = new AlfaInstRefArray(currK); 
                // Empty placeholders are removed before the instances are loaded. Iterating
                // backwards keeps RemoveAt from shifting entries not yet visited.
                for (int j=insts.Count-1; j >=0;j--)
                {
                    if (insts[j].IsEmpty)
                        insts.RemoveAt(j);
                }
                aCntx.ModelSource.GetInstances(insts);

                for (int j=0; j < currK.Count; j++)
                {
                    // j indexes currK and refs1 together, which relies on GetObjectsInPeriod
                    // keeping its result aligned with its input.
                    AlfaInstRef iRef = insts.Find(currK[j]);
                    if (iRef!=null && iRef.Instance != null)
                        aHash.Add(refs1[j], iRef.Instance);
                }
            }

            return aHash;
        }

        /// <summary>
        /// Works out, for a goal, its year, its owner and the parent of the owner's unit through
        /// the ref parameters. It returns true when the owner is a strategy. A goal with a direct
        /// OrgaUnit link is owned by that unit; otherwise its Strategy owns it and the strategy's
        /// unit is used. Every missing step throws, including a unit at the top of the hierarchy.
        /// </summary>
        public static bool GetLeadingRelationObjects(IAlfaContext aCntx, AlfaReference aGoalRef, ref AlfaReference goalOwner, ref AlfaReference parentOrgaUnit, ref int iYear)
        {
            bool bIsStrategy = false;

            // get the year
            AlfaDataSet ds = aCntx.GetTransactionalDataSet(aGoalRef, "Year,OrgaUnit,Strategy", "");
            if (ds.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The goal has not been found."));

            iYear = ds.GetInt(0, "Year");
            // int.MinValue is what GetInt returned here for a goal without a year, and that case
            // is rejected.
            if (iYear == int.MinValue)
                throw new AlfaSolutionException(SolTr.Translate("You must define a year for the goal."));

            // local owner
            goalOwner = ds.GetReference(0, ValueManager30.IMG_ORGAUNIT);
            if (!goalOwner.IsEmpty)
            {
                ds = aCntx.GetDataSet(goalOwner, "BelongsTo", "");
                if (ds.Count == 0)
                    throw new AlfaSolutionException(SolTr.Translate("The goal's owner has not been found."));

                parentOrgaUnit = ds.GetReference(0, "BelongsTo");
                if (parentOrgaUnit.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("A leading goal cannot be defined for an organization at the highest level in the hierarchy."));
            }
            else
            {
                // ds still holds the goal's row here, because only the other branch reassigned it.
                goalOwner = ds.GetReference(0, "Strategy");
                if (goalOwner.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("The goal's owner has not been defined."));

                bIsStrategy = true;

                ds = aCntx.GetDataSet(goalOwner, ValueManager30.IMG_ORGAUNIT, "");
                if (ds.Count == 0)
                    throw new AlfaSolutionException(SolTr.Translate("The goal's owner has not been found."));

                // Two hops: from the strategy to its unit, then from that unit to its BelongsTo
                // parent.
                ds = aCntx.GetDataSet(ds.GetReference(0, ValueManager30.IMG_ORGAUNIT), "BelongsTo", "");
                if (ds.Count == 0)
                    throw new AlfaSolutionException(SolTr.Translate("The goal's owner has not been found."));

                parentOrgaUnit = ds.GetReference(0, "BelongsTo");
                if (parentOrgaUnit.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("A leading goal cannot be defined for an organization at the highest level in the hierarchy."));
            }

            return bIsStrategy;
        }

        /// <summary>
        /// Copies roots and all their descendants into newYear in two passes. The first pass either
        /// reuses the instance that already carries the lineage in newYear or creates an empty one,
        /// which makes every target exist before any relation is set. The second pass fills the new
        /// instances and rewires relations for all targets, new and reused.
        /// </summary>
        public static void CopyToPeriod(IAlfaContext aCntx, AlfaRefArray roots, int newYear)
        {
            // hole alls unterobekte und mit zeitbezug
            AlfaRefArray objs = ValueManager30.GetAllObjectsRecursive(aCntx, roots);

            // hole editobjekte
            AlfaInstRefArray srcInsts = new AlfaInstRefArray(objs);
            // srcInsts, objs and objInsts stay index-aligned throughout; later lookups by IndexOf
            // depend on that.
            aCntx.ModelSource.GetInstances(srcInsts);

            System.Collections.Hashtable aHash = GetObjectsInPeriodIfExists(aCntx, objs, newYear);

            // erzeuge alle instances
            AlfaInstArray objInsts = new AlfaInstArray(objs.Count);
            AlfaRefArray refsInPeriod = new AlfaRefArray(srcInsts.Count*2);

            for (int i = 0; i < srcInsts.Count; i++)
            {
                AlfaInstance srcInst = srcInsts[i].Instance;

                // A null placeholder for a source that could not be loaded keeps objInsts aligned
                // with srcInsts.
                if (srcInst == null)
                {
                    objInsts.Add(null);
                    continue;
                }

                AlfaInstance currTrgInst = (AlfaInstance)aHash[srcInsts[i]];

                if (currTrgInst!=null)
                {
                    objInsts.Add(currTrgInst);
                    continue;
                }

                // Leading and depended goals outside the copied set are gathered here so that
                // their newYear counterparts can be fetched in one query after the loop.
                if (srcInst.Class.Name == "Goal")
                {
                    AlfaRefValue aRefV = (AlfaRefValue)srcInst.GetRefValue("LeadingGoal");
                    if (aRefV != null && aRefV.Defined())
                    {
                        if (!objs.Contains(aRefV.Datum))
                            refsInPeriod.Adjoin(aRefV.Datum);
                    }
                    AlfaRefArray depGoals = srcInst.GetRefCValue("DependedGoals").GetReferences();
                    for (int j = 0; j < depGoals.Count; j++)
                    {
                        if (!objs.Contains(depGoals[j]))
                            refsInPeriod.Adjoin(depGoals[j]);
                    }
                }

                // The instance is created without BaseID. The second pass relies on that empty
                // BaseID to tell fresh instances from reused ones.
                currTrgInst = aCntx.ModelSource.CreateInstance(srcInst.Class);
                objInsts.Add(currTrgInst);
            }

            // hole alle bezogenen objekte
            AlfaRefArray relatedObjs = ValueManager30.GetObjectsInPeriod(aCntx, refsInPeriod, newYear);

            for (int i = 0; i < srcInsts.Count; i++)
            {
                AlfaInstance srcInst = srcInsts[i].Instance;

                if (srcInst == null)
                    continue;

                AlfaInstance trgInst = objInsts[i];

                // Reused counterparts already carry a BaseID, so only fresh instances get the
                // source's BaseID and the new year. They are also the only ones whose properties
                // are copied, while relations are added for both kinds.
                bool bnewObject = aCntx.GetStrValue(trgInst, "BaseID") == "";
                if (bnewObject)
                {
                    trgInst.PutValue("BaseID", aCntx.GetStrValue(srcInst, "BaseID"));
                    trgInst.PutValue("Year", newYear);
                }

                switch (srcInst.Class.Name)
                {
                    case "Policy":
                        if (bnewObject)
                        {
                            ArtifactManager.CopyArtifactProperties(aCntx, srcInst, trgInst, true);
                            aCntx.ModelSource.CopyInstance(srcInst, trgInst, "StartDate,EndDate");            
                        }
                        // Policies only have their BelongsTo parent mapped into newYear.
                        CopyRelations(aCntx, srcInst, trgInst, "BelongsTo", objInsts, srcInsts, newYear);
                        break;
                    case "Strategy":
                        if (bnewObject)
                        {
                            ArtifactManager.CopyArtifactProperties(aCntx, srcInst, trgInst, true);
                            aCntx.ModelSource.CopyInstance(srcInst, trgInst, "StartDate,EndDate");
                        }
                        // Strategies map BelongsTo into newYear; OrgaUnit is passed to
                        // CopyRelations, which keeps the same unit.
                        CopyRelations(aCntx, srcInst, trgInst, "BelongsTo," + ValueManager30.IMG_ORGAUNIT, objInsts, srcInsts, newYear);
                        break;
                    case "Goal":
                        if (bnewObject)
                        {
                            ArtifactManager.CopyArtifactProperties(aCntx, srcInst, trgInst, true);
                            aCntx.ModelSource.CopyInstance(srcInst, trgInst, "StartDate,EndDate,KPI,KPITarget");
                        }
                        // For goals, the property list passed to CopyInstance also includes KPI
                        // and KPITarget. BelongsTo, OrgaUnit and Strategy are rewired the same way
                        // as for the other classes.
                        CopyRelations(aCntx, srcInst, trgInst, "BelongsTo," + ValueManager30.IMG_ORGAUNIT + ",Strategy", objInsts, srcInsts, newYear);

                        // The leading goal is taken from the copied set when it is part of it, and
                        // otherwise from its newYear counterpart. If neither exists, or the
                        // counterpart is Empty, the relation is left unset.
                        AlfaRefValue aRefV = srcInst.GetRefValue("LeadingGoal");
                        if (aRefV != null && aRefV.Defined())
                        {
                            AlfaReference aRef = aRefV.Datum;
                            AlfaReference aTrgRef = null;
                            int k = srcInsts.IndexOf(aRef);
                            if (k != -1)
                            {
                                aTrgRef = objInsts[k].Reference;
                            } else
                            {
                                k = refsInPeriod.IndexOf(aRef);
                                if (k != -1)
                                {
                                    aTrgRef = relatedObjs[k];
                                }
                            }

                            if (aTrgRef != null && !aTrgRef.IsEmpty)
                            {
                                aCntx.AddRelation(trgInst.Reference, "LeadingGoal", aTrgRef);
                            }
                        }

                        // Each depended goal is resolved the same way as the leading goal; entries
                        // without a counterpart in newYear are skipped.
                        AlfaRefArray depGoals = srcInst.GetRefCValue("DependedGoals").GetReferences();
                        for (int j = 0; j < depGoals.Count; j++)
                        {
                            AlfaReference aRef = null;
                            int k = srcInsts.IndexOf(depGoals[j]);
                            if (k != -1)
                            {
                                aRef = objInsts[k].Reference;
                            }
                            else
                            {
                                k = refsInPeriod.IndexOf(depGoals[j]);
                                if (k != -1)
                                {
                                    aRef = relatedObjs[k];
                                }
                            }

                            if (aRef != null && !aRef.IsEmpty)
                            {
                                aCntx.AddRelation(trgInst.Reference, "DependedGoals", aRef);
                            }
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// For each listed property, it reads the source's single reference and maps it into iYear.
        /// OrgaUnit is kept unchanged. A target in the copied set is taken from insts at the same
        /// index as in iRefs. Anything else is looked up by BaseID and year, and the relation is
        /// added only when a non-empty target is found.
        /// </summary>
        private static void CopyRelations(IAlfaContext aCntx, AlfaInstance srcInst, AlfaInstance newInst, string aProps, AlfaInstArray insts, AlfaInstRefArray iRefs, int iYear)
        {
            AlfaReference aTrgInstRef = newInst.Reference;
            AlfaStrArray propList = new AlfaStrArray(aProps,',');
            for (int i = 0; i < propList.Count; i++)
            {

                AlfaReference aRef = aCntx.GetRefValue(srcInst,propList[i]);

                if (!aRef.IsEmpty)
                {
                    if (propList[i] == ValueManager30.IMG_ORGAUNIT)
                    {
                        aCntx.AddRelation(aTrgInstRef, ValueManager30.IMG_ORGAUNIT, aRef);
                        continue;
                    }

                    AlfaReference aRefFind = AlfaReference.Empty;

                    int k = iRefs.IndexOf(aRef);
                    if (k != -1)
                    {
                        // are copied and not yet set
                        AlfaInstance aCopiedI = insts[k];
                        if (aCopiedI != null)
                        {
                            aRefFind = aCopiedI.Reference;
                        }
                    }
                    else
                    {
                        // A reference outside the copied set costs a separate query per property,
                        // because GetObjectsInPeriod is called with a single reference.
                        AlfaRefArray curr = ValueManager30.GetObjectsInPeriod(aCntx, new AlfaRefArray(aRef), iYear);

                        if (curr.Count > 0)
                        {
                            aRefFind = curr[0];
                        }
                    }

                    if (!aRefFind.IsEmpty)
                        aCntx.AddRelation(aTrgInstRef, propList[i], aRefFind);

                }
            }
        }

        #endregion

        #region Indicators

        /// <summary>
        /// Creates a goal-specific copy of a template. The listed descriptive and threshold
        /// properties are passed to CopyInstance, and the source template's reference string is
        /// kept in TemplateID. The new template is linked to the goal.
        /// </summary>
        static public AlfaReference CreateGoalIndicatorTemplate(IAlfaContext aCntx, AlfaReference aGoalRef, AlfaReference aSrcIDCTRef)
        {
            AlfaInstance inst = aCntx.CreateInstance("GoalIndicatorTemplate");

            AlfaReference idctRef = inst.Reference;
            aCntx.CopyInstance(aSrcIDCTRef, idctRef, "Name,Description,DeviationYellow,DeviationRed,TargetDirection,Benchmark,Unit,Source"); 
            inst.PutValue("TemplateID", aSrcIDCTRef.ToRefString());
            aCntx.AddRelation(idctRef, "Goal", aGoalRef);

            return idctRef;
        }

        /// <summary>
        /// Deletes the GoalIndicator instances whose Template relation contains the given template.
        /// </summary>
        public static void DeleteGoalIndicatorTemplate(IAlfaContext aCntx, AlfaReference aGoalIndicatorTemplate)
        {
            AlfaSql aSql = new AlfaSql("GoalIndicator","");
            aSql.Where = "Template CONTAINS '" + aGoalIndicatorTemplate + "'";
            AlfaRefArray aRefs = aCntx.ExecuteQuery(aSql).GetRowsReferences();
            aCntx.ModelSource.DeleteInstances(aRefs);
        }

        /// <summary>
        /// Creates an indicator for one period of the goal and takes SortOrder and TemplateID from
        /// the goal's template. With a previous indicator, its ForecastValue becomes this Value,
        /// its TargetValue carries over and its TrafficLightForecast becomes TrafficLight. The
        /// indicator is then attached to the goal's evaluation that covers the period, which is
        /// created first if none is found.
        /// </summary>
        static public AlfaReference CreateGoalIndicator(IAlfaContext aCntx, AlfaReference aGoal, AlfaReference aGoalIndicatorTemplate, AlfaReference aPrevIDC, DateTime periodBegin, DateTime periodEnd)
        {
            AlfaInstance inst = aCntx.CreateInstance("GoalIndicator");

            AlfaReference idcRef = inst.Reference;
            inst.PutValue("TimePeriodBegin", periodBegin);
            inst.PutValue("TimePeriodEnd", periodEnd);
            aCntx.CopyInstance(aGoalIndicatorTemplate, idcRef, "SortOrder,TemplateID"); 
            if (!aPrevIDC.IsEmpty)
            {
                double val = aCntx.GetRealValue(aPrevIDC, "ForecastValue");
                aCntx.PutValue(idcRef, "Value", val);
                val = aCntx.GetRealValue(aPrevIDC, "TargetValue");
                aCntx.PutValue(idcRef, "TargetValue", val);
                string light = aCntx.GetStrValue(aPrevIDC, "TrafficLightForecast");
                aCntx.PutValue(idcRef, "TrafficLight", light);
            }
            aCntx.AddRelation(idcRef, "Goal", aGoal);

            aCntx.AddRelation(idcRef, "Template", aGoalIndicatorTemplate);

            // An evaluation whose period encloses the indicator's period counts as a match, so
            // indicators of one goal and period share a single evaluation.
            AlfaReference aEvalRef = GetGoalEvalution(aCntx, aGoal, periodBegin, periodEnd );
            if (aEvalRef.IsEmpty)
                aEvalRef = ValueManager30.CreateGoalEvaluation(aCntx, aGoal, periodBegin, periodEnd);

            aCntx.AddRelation(aEvalRef, "GoalIndicators", idcRef);

            return idcRef;
        }

       
        /// <summary>
        /// When the release status manager names an approved status for GoalIndicatorTemplate, only
        /// templates with that status are returned; with an empty name, all templates of the goal
        /// are.
        /// </summary>
        public static AlfaDataSet GetApprovedGoalIndicatorTemplates(IAlfaContext aCntx, AlfaReference aGoalRef, string showProps, string sortProps)
        {
            AlfaSql aSql = new AlfaSql("GoalIndicatorTemplate", showProps, sortProps);
            string approvedStatus = aCntx.ReleaseStatusManager.GetApprovedStatus("GoalIndicatorTemplate");
            if (approvedStatus != "")
            {
                aSql.Where = "(AND Goal CONTAINS '" + aGoalRef + "' Status like '" + approvedStatus + "')";
            }
            else
            {
                aSql.Where = "Goal CONTAINS '" + aGoalRef + "'";
            }
            return aCntx.GetDataSet(aSql);
        }

        /// <summary>
        /// Returns the first indicator of the goal and template whose stored period encloses the
        /// given one, or Empty.
        /// </summary>
        static public AlfaReference GetGoalIndicator(IAlfaContext aCntx, AlfaReference aGoal, AlfaReference aGoalIDCTempl, DateTime periodBegin, DateTime periodEnd)
        {
            AlfaSql aSql = new AlfaSql("GoalIndicator", "", "");

            aSql.Where = "(AND Goal CONTAINS '" + aGoal + "' Template CONTAINS '" + aGoalIDCTempl + "' " +
                            GetIsInPeriodSql(aCntx,periodBegin, periodEnd) + ")";

            AlfaDataSet aDS = aCntx.ExecuteQuery(aSql);
            if (aDS.Count > 0)
                return aDS[0].Reference;
            else
                return AlfaReference.Empty;
        }

        /// <summary>
        /// Stores Achieved as a percentage of the target, rounded to two decimals, and sets
        /// TrafficLight unless the lights are set manually. The light starts as Red, so an unknown
        /// TargetDirection leaves Achieved at 0 and the light Red. The thresholds are strict: a
        /// deviation exactly equal to DeviationYellow is not Green.
        /// </summary>
        public static void ComputeIndicatorValues(IAlfaContext aCntx, AlfaReference anIDC, bool bSetLightsManually)
        {
            AlfaDataSet aDS = aCntx.GetDataSet(anIDC, "Template,Value,TargetValue,ForecastValue", "");

            if (aDS.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The indicator has not been found."));

            double val = aDS.GetReal(0, "Value");
            double tarVal = aDS.GetReal(0, "TargetValue");

            AlfaReference currTempl = aDS.GetReference(0, "Template");
            if (currTempl.IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("The indicator template has not been found."));

            AlfaDataSet tmplDS = aCntx.GetDataSet(currTempl,"TargetDirection,DeviationYellow,DeviationRed","");
            if (tmplDS.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The indicator template has not been found."));

            string targetDir = tmplDS.GetString(0, "TargetDirection");
            double perc = 0;
            double devYel = tmplDS.GetReal(0, "DeviationYellow");
            double devRed = tmplDS.GetReal(0, "DeviationRed");

            string light = "Red";
            switch (targetDir)
            {
                case "Exact":
                    // Exact: val 95, target 100, DeviationYellow 10, DeviationRed 20 give 95;
                    // |95-100| = 5 < 10, so Green. A value of 115 gives a deviation of 15, not
                    // below 10 but below 20, so Yellow. Overshooting counts like falling short.
                    perc = val / (tarVal / 100);
                    // Math.Round with no mode rounds midpoints to the nearest even digit.
                    perc = Math.Round(perc,2);
                    if (!bSetLightsManually)
                    {
                        if (Math.Abs(perc - 100) < devYel)
                            light = "Green";
                        else if (Math.Abs(perc - 100) < devRed)
                            light = "Yellow";
                    }
                    break;
                case "Above":
                    // Above reduces to val/target*100, so exceeding the target stays Green. With
                    // val 85, target 100, DeviationYellow 10 and DeviationRed 20: 85 > 90 fails,
                    // 85 > 80 holds, so Yellow.
                    perc = Math.Round( ((val - tarVal) / tarVal) * 100 + 100,2);
                    if (!bSetLightsManually)
                    {
                        if (perc > (100 - devYel))
                            light = "Green";
                        else if (perc > (100 - devRed))
                            light = "Yellow";
                    }
                    break;
                case "Below":
                    // Below mirrors Above around 100, giving 200 - val/target*100. With val 110
                    // and target 100 the result is 90; with DeviationYellow 5 and DeviationRed 20
                    // that is Yellow, while val 90 gives 110 and Green.
                    perc = Math.Round( ((val - tarVal) / tarVal) * 100 * (-1) + 100,2);
                    if (!bSetLightsManually)
                    {
                        if (perc > (100 - devYel))
                            light = "Green";
                        else if (perc > (100 - devRed))
                            light = "Yellow";
                    }
                    break;
                default:
                    break;
            }

            aCntx.PutValue(anIDC, "Achieved", perc);


            if (!bSetLightsManually)
                aCntx.PutValue(anIDC, "TrafficLight", light);
        }

        #endregion

        #region Goal Evaluations

        /// <summary>
        /// The evaluation carries only the period and the Goal link; GetGoalEvalution later finds
        /// it by those same two.
        /// </summary>
        public static AlfaReference CreateGoalEvaluation(IAlfaContext aCntx, AlfaReference aGoal, DateTime periodBegin, DateTime periodEnd)
        {
            AlfaInstance inst = aCntx.CreateInstance("GoalEvaluation");

            inst.PutValue("TimePeriodBegin", periodBegin);
            inst.PutValue("TimePeriodEnd", periodEnd);
            aCntx.AddRelation(inst.Reference, "Goal", aGoal);

            return inst.Reference;
        }

        /// <summary>
        /// Returns the first evaluation of the goal whose period encloses filterBegin to filterEnd,
        /// or Empty.
        /// </summary>
        public static AlfaReference GetGoalEvalution(IAlfaContext aCntx, AlfaReference aGoal, DateTime filterBegin, DateTime filterEnd)
        {
            AlfaSql aSql = new AlfaSql("GoalEvaluation", "");

            aSql.Where = "( AND Goal CONTAINS '" + aGoal + "' " + GetIsInPeriodSql(aCntx, filterBegin, filterEnd) + ")";

            AlfaDataSet aDS = aCntx.ExecuteQuery(aSql);
            if (aDS.Count > 0)
                return aDS[0].Reference;
            else
                return AlfaReference.Empty;
        }

        /// <summary>
        /// Selects public evaluations of any of the goals whose period contains the date part of
        /// selDate. "ContainsOR" is given the goals as one comma-separated string.
        /// </summary>
        public static AlfaDataSet GetGoalsPublicEvaluations(IAlfaContext aCntx, AlfaRefArray goals, string aShowProps, string aSortProps, DateTime selDate)
        {
            string sqlString = aCntx.GetDateSqlString(selDate.Date);
            AlfaSql aSql = new AlfaSql("GoalEvaluation", aShowProps, aSortProps);
            string childStr = " Visibility like 'Public' Goal ContainsOR '" + goals.ToCommaString() + "'";
            aSql.Where = "(AND TimePeriodBegin <= '" + sqlString + "' TimePeriodEnd >= '" + sqlString +"' " + childStr + " )";

            return aCntx.GetDataSet(aSql);
        }

        public static AlfaDataSet GetGoalsPublicEvaluations(IAlfaContext aCntx, AlfaRefArray goals, string aShowProps, string aSortProps)
        {
            // An empty goal list returns an empty data set with the requested columns and no query
            // runs.
            if (goals.Count == 0)
                return aCntx.CreateDataSet(aShowProps,aSortProps);

            AlfaSql aSql = new AlfaSql("GoalEvaluation", aShowProps, aSortProps);
            aSql.Where = "(AND  Visibility like 'Public' Goal ContainsOR '" + goals.ToCommaString() + "')";

            return aCntx.GetDataSet(aSql);
        }

        /// <summary>
        /// Returns every evaluation of the goal, without the Visibility filter the public variants
        /// apply.
        /// </summary>
        public static AlfaDataSet GetGoalAllEvaluations(IAlfaContext aCntx, AlfaReference aGoal, 
                                                    string aShowProps, string aSortProps)
        {
            AlfaSql aSql = new AlfaSql("GoalEvaluation", aShowProps, aSortProps);
            aSql.Where = "Goal Contains '" + aGoal + "'";

            return aCntx.GetDataSet(aSql);
        }

        /// <summary>
        /// Gathers the indicators of the goal's public evaluations and keeps those whose Template
        /// equals anIDCTempl. The data set is then built with the requested columns.
        /// </summary>
        public static AlfaDataSet GetGoalPublicIndicators(IAlfaContext aCntx, AlfaReference aGoal, 
                            AlfaReference anIDCTempl, string aShowProps, string aSortProps)
        {
            // hole die public bewertungen für ein Ziel
            AlfaRefArray goalIDCs = ValueManager30.GetGoalsPublicEvaluations(aCntx, new AlfaRefArray(aGoal), "GoalIndicators", "").GetColumnRefArray("GoalIndicators");

            // hole alle indikatoren, der temaplatereferenz
            AlfaDataSetRowArray aRows = aCntx.GetDataSet(goalIDCs, "Template", "").FindRowsByValue("Template", new AlfaRefValue(anIDCTempl));

            // The matching rows are already captured, so the array is cleared and refilled with
            // just their references.
            goalIDCs.Clear();

            // erzeuge eine liste
            for (int i = 0; i < aRows.Count; i++)
            {
                goalIDCs.Add(aRows[i].Reference);
            }

            return aCntx.GetDataSet(goalIDCs, aShowProps, aSortProps);
        }

        /// <summary>
        /// Manual mode is a property of the goal evaluation that covers the indicator's period, not
        /// of the indicator. When no such evaluation or row is found, it returns false.
        /// </summary>
        public static bool IsManuallySettingOfTrafficLights(IAlfaContext aCntx, AlfaReference anIndicator)
        {
            AlfaDataSet aDS = aCntx.GetDataSet(anIndicator, "Goal,Template,TimePeriodBegin,TimePeriodEnd", "");
            AlfaReference goalRef = aDS.GetReference(0, "Goal");
            DateTime begin = aDS.GetDate(0, "TimePeriodBegin");
            DateTime end = aDS.GetDate(0, "TimePeriodEnd");
            AlfaReference evalRef = GetGoalEvalution(aCntx, goalRef, begin, end);
            if (!evalRef.IsEmpty)
            {
                aDS = aCntx.GetDataSet(evalRef, "SetTrafficLightsManually", "");
                if (aDS.Count > 0)
                    return aDS.GetBool(0, "SetTrafficLightsManually");
            }

            return false;
        }

        /// <summary>
        /// Produces a "covers" condition: the stored period must start on or before filterBegin and
        /// end on or after filterEnd. A whole-year record matches a quarter filter, but a quarter
        /// record does not match a whole-year filter. The surrounding spaces let the fragment be
        /// concatenated between other conditions.
        /// </summary>
        public static string GetIsInPeriodSql(IAlfaContext aCntx, DateTime filterBegin, DateTime filterEnd)
        {
            string beginFilterStr =  aCntx.GetDateSqlString(filterBegin);
            string endFilterStr =  aCntx.GetDateSqlString(filterEnd);

            return " TimePeriodBegin <= '" + beginFilterStr + "' TimePeriodEnd >= '" + endFilterStr + "' ";
        }

        /// <summary>
        /// In-memory form of the same covering rule. A period of January to December contains a
        /// March filter; a March period does not contain a filter spanning the whole year.
        /// </summary>
        public static bool IsInPeriod(DateTime filterBegin, DateTime filterEnd, DateTime periodBegin, DateTime periodEnd)
        {
            return (periodBegin <= filterBegin && periodEnd >= filterEnd);
        }

        #endregion

        #region Periods

        /// <summary>
        /// An empty string maps to None. Otherwise Enum.Parse matches names case-sensitively, also
        /// accepts numeric strings, and throws for unknown names or null.
        /// </summary>
        public static TimePeriodicity ParsePeriodicity(string aTakt)
        {
            if (aTakt == "")
                return TimePeriodicity.None;

            return (TimePeriodicity)Enum.Parse(typeof(TimePeriodicity), aTakt);
        }

        /// <summary>
        /// Adds rows for each year from fromYear to toYear inclusive; each row's Tag holds its
        /// begin and end date. Every row whose range contains aSelDate is selected. A periodicity
        /// without a case, or fromYear greater than toYear, gives a data set with only the Name
        /// column.
        /// </summary>
        public static AlfaDataSet CreatePeriodDataSet(IAlfaContext aCntx, TimePeriodicity aTakt, DateTime aSelDate, int fromYear, int toYear, bool bAddYear)
        {
            // Period ends are stored at midnight of their last day, so a time of day is stripped
            // here; otherwise a selection late on a period's last day would fall past its end.
            aSelDate = aSelDate.Date;

            AlfaDataSet periodsDS = aCntx.CreateDataSet("","");
            periodsDS.AddColumn("Name",AlfaValueType.String,false);

            for (int i = fromYear; i <= toYear; i++)
            {
                switch (aTakt)
                {
                    case TimePeriodicity.Yearly:
                        {
                            AlfaDataSetRow aRow = periodsDS.AddEmptyRow();
                            aRow.Values[0].Set(i.ToString());

                            // set the periods
                            DateTime beginDatum = new DateTime(i, 1, 1);
                            DateTime endDatum = new DateTime(i, 12, 31);
                            aRow.Tag = new DateTime[] { beginDatum, endDatum };

                            if (beginDatum <= aSelDate && aSelDate <= endDatum)
                                periodsDS.Select(periodsDS.Count - 1, true);
                        }
                        break;
                    case TimePeriodicity.Quarterly:
                        {
                            for (int j = 0; j < ValueManager30.Quarters.Count; j++)
                            {
                                AlfaDataSetRow aRow = periodsDS.AddEmptyRow();
                                string quText = ValueManager30.Quarters[j];
                                if (bAddYear)
                                    quText += " " + i;
                                aRow.Values[0].Set(quText);

                                // Quarter index j starts in month j*3+1, so index 2 starts in
                                // July. Adding three months and subtracting one day gives the
                                // quarter's last day.
                                int startMonth = j*3 +1;

                                // set the periods
                                DateTime beginDatum = new DateTime(i, startMonth, 1);
                                DateTime endDatum = beginDatum.AddMonths(3);
                                endDatum = endDatum.AddDays(-1);
                                aRow.Tag = new DateTime[] { beginDatum, endDatum };

                                if (beginDatum <= aSelDate && aSelDate <= endDatum)
                                    periodsDS.Select(periodsDS.Count - 1, true);
                            }
                        }
                        break;
                    case TimePeriodicity.Monthly:
                        {
                            for (int j = 1; j <= 12; j++)
                            {
                                AlfaDataSetRow aRow = periodsDS.AddEmptyRow();
                                // Month labels come from the current culture's month names, so
                                // they change with the thread's culture.
                                string quText = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(j);
                                if (bAddYear)
                                    quText += " " + i;
                                aRow.Values[0].Set(quText);

                                // set the periods
                                DateTime beginDatum = new DateTime(i, j, 1);
                                DateTime endDatum = beginDatum.AddMonths(1);
                                endDatum = endDatum.AddDays(-1);
                                aRow.Tag = new DateTime[] { beginDatum, endDatum };

                                if (beginDatum <= aSelDate && aSelDate <= endDatum)
                                    periodsDS.Select(periodsDS.Count - 1, true);
                            }
                        }
                        break;
                    case TimePeriodicity.Weekly:
                        {
                            // first monday of the year
                            DateTime beginDatum = new DateTime(i, 1, 1);
                            // Week 1 begins on the first Monday on or after January 1. The 52
                            // weeks cover 364 days from there, so days before that Monday and
                            // after the last week belong to no row and cannot be selected.
                            while (beginDatum.DayOfWeek != DayOfWeek.Monday)
                                beginDatum = beginDatum.AddDays(1);
                            DateTime endDatum = beginDatum.AddDays(6);

                            for (int j = 1; j <= 52; j++)
                            {
                                AlfaDataSetRow aRow = periodsDS.AddEmptyRow();
                                string weekText = j.ToString() + ".";
                                if (bAddYear)
                                    weekText += " " + i;
                                aRow.Values[0].Set(weekText);

                                // set the periods
                                aRow.Tag = new DateTime[] { beginDatum, endDatum };

                                if (beginDatum <= aSelDate && aSelDate <= endDatum)
                                    periodsDS.Select(periodsDS.Count - 1, true);

                                // Each iteration moves forward a full week, keeping consecutive
                                // weeks adjacent and non-overlapping.
                                beginDatum = beginDatum.AddDays(7);
                                endDatum = beginDatum.AddDays(6);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            return periodsDS;
        }

        /// <summary>
        /// Returns the index of the first row whose Tag range contains selDate and writes that
        /// range into beg and end. With no match, it returns -1 and leaves both unchanged. The Tag
        /// must be the DateTime pair set by CreatePeriodDataSet. selDate is compared as given, so a
        /// time later than midnight on a period's last day lies past that period's end.
        /// </summary>
        public static int FindPeriodOfDatum(AlfaDataSet periods, ref DateTime beg, ref DateTime end, DateTime selDate)
        {
            for (int i = 0; i < periods.Count; i++)
            {
                DateTime periodBeg = ((DateTime[])periods[i].Tag)[0];
                DateTime periodEnd = ((DateTime[])periods[i].Tag)[1];
                if (periodBeg <= selDate && selDate <= periodEnd)
                {
                    beg = periodBeg;
                    end = periodEnd;
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
