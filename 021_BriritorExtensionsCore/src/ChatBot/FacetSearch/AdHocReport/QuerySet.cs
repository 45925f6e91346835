using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch.AdHocReport
{
    /// <summary>
    /// Data structure that keeps track of three elements: the class that is being query,
    /// conditions that should be applied to the query, and the top hits for each of this query's features.
    /// </summary>
    public class QuerySet
    {
        /// <summary>The class being searched</summary>
        public string ClassName { get; set; }
        /// <summary>The stereotype of the Class being searched</summary>
        public string Stereotype { get; set; }
        /// <summary>Conditions that should be applied to this query</summary>
        public List<QueryCondition> Conditions { get; set; } = new List<QueryCondition>();

        /// <summary>DB view name for the search, only populated for DB View searches</summary>
        public string DBViewName { get; set; }
        /// <summary>DB View caption for the search, only populated for DB View searches</summary>
        public string DBViewTechName { get; set; }
        /// <summary>Determines if the class chosen has indicators</summary>
        public bool HasIndicators { get; set; }
        /// <summary>Determines if the class chosen has Roles</summary>
        public bool HasRoles { get; set; }
        /// <summary>Determines if the class chosen has Org.Units</summary>
        public bool HasOrgaUnits { get; set; }
        /// <summary>Determines if the class chosen has Persons</summary>
        public bool HasPersons { get; set; }
        /// <summary>Number of records for this query</summary>
        public int RecordCount { get; set; }
        /// <summary>Determines if this is a DB View search</summary>
        public bool IsDBView { get; set; }

        /// <summary>
        /// List of class elements within a given query based on the class name
        /// Example: EnvIssue
        /// </summary>
        public List<AdHocReportClassEntity> ClassEntityHits { get; set; } = new List<AdHocReportClassEntity>();
        /// <summary>
        /// List of stereotype elements within a given query based on the stereotype name
        /// Example: Hazardous Waste or Hazardous Air Pollutant list
        /// </summary>
        public List<AdHocReportStereotypeEntity> StereotypeEntityHits { get; set; } = new List<AdHocReportStereotypeEntity>();
        /// <summary>
        /// List of enumeration elements within a given query
        /// </summary>
        public List<AdHocReportEnumEntity> EnumEntityHits { get; set; } = new List<AdHocReportEnumEntity>();
        /// <summary>
        /// List of class properties, as defined in ITPlan table SYS_TABLE_QUERIES_DEFS, Table Fields
        /// Example: IssueDesc
        /// </summary>
        public List<AdHocReportClassPropEntity> ClassPropEntityHits { get; set; } = new List<AdHocReportClassPropEntity>();
        /// <summary>
        /// List of instances a given query, based on the class instance name.
        /// Example: If there is an Area1, Area2, Area3 across 001-ENV-(NUM)
        /// </summary>
        public List<AdHocReportClassInstanceEntity> ClassInstEntityHits { get; set; } = new List<AdHocReportClassInstanceEntity>();
        /// <summary>
        /// List of indicators that are assigned to a given element
        /// </summary>
        public List<AdHocReportIndicatorTypeEntity> IndicatorEntityHits { get; set; } = new List<AdHocReportIndicatorTypeEntity>();
        /// <summary>
        /// List of indicator ranges that are defined in a given class, and satisfied by the instance records
        /// </summary>
        public List<AdHocReportIndicatorTypeRangeEntity> IndTypeRangeEntityHits { get; set; } = new List<AdHocReportIndicatorTypeRangeEntity>();
        /// <summary>
        /// List of role type instances that are assigned to a given element
        /// </summary>
        public List<AdHocReportRoleTypeEntity> RoleTypeEntityHits { get; set; } = new List<AdHocReportRoleTypeEntity>();
        /// <summary>
        /// List of org.unit instances that are assigned to a given element
        /// </summary>
        public List<AdHocReportOrgaUnitEntity> OrgaUnitEntityHits { get; set; } = new List<AdHocReportOrgaUnitEntity>();
        /// <summary>
        /// List of person instances that are assigned to a given element
        /// </summary>
        public List<AdHocReportPersonEntity> PersonEntityHits { get; set; } = new List<AdHocReportPersonEntity>();
        /// <summary>
        /// Default constructor
        /// </summary>
        public QuerySet()
        {
        }
        /// <summary>
        /// Constructor with the name of the class that is being searched
        /// </summary>
        public QuerySet(string className)
        {
            // Only the class name is set; Stereotype, the DB view fields and the Has flags keep
            // their defaults until the caller fills them in, and every hit list starts empty.
            ClassName = className;
        }
        /// <summary>
        /// Convenient method for adding a condition to a {QuerySet}, using by default the QueryCondOperator.Equals comparor
        /// </summary>
        /// <param name="column">The column to be searched</param>
        /// <param name="value">The search string</param>
        /// <param name="op">The comparator by which the condition will be evaluated</param>
        public void AddCondition(string column, string value, QueryCondOperator op = QueryCondOperator.Equals)
        {
            // Conditions are appended in call order and never merged, so adding the same column
            // twice keeps both conditions.
            Conditions.Add(new QueryCondition(column, value, op));
        }
        /// <summary>
        /// Calculates a one dimensional score based on the multiple dimensional information
        /// in a given {QuerySet}
        /// </summary>
        public double GetScore()
        {
            // The score is a plain sum of every hit list's scores with no weighting, so one list
            // with many weak hits can outscore a list with a single strong hit. With all lists
            // empty the score is 0. For example, class hits scoring 0.8 and 0.5 plus one property
            // hit scoring 0.9 give a score of 2.2.
            return 
                ClassEntityHits.Sum(x => x.Score) +
                StereotypeEntityHits.Sum(x => x.Score) +
                ClassPropEntityHits.Sum(x => x.Score) +
                EnumEntityHits.Sum(x => x.Score) +
                ClassInstEntityHits.Sum(x => x.Score) +
                IndicatorEntityHits.Sum(x => x.Score) +
                IndTypeRangeEntityHits.Sum(x => x.Score) +
                RoleTypeEntityHits.Sum(x => x.Score) +
                OrgaUnitEntityHits.Sum(x => x.Score) +
                PersonEntityHits.Sum(x => x.Score);
        }
    }
}
