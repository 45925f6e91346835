/*
 * Holds one compile-time string of column headers, joined by commas with no space after each
 * comma. No header contains a comma itself, so splitting on a single comma yields each header
 * whole. After the first two entries, each header reads as a group, a colon and a space, then an
 * attribute, as in Business Value: Strategic Value.
 */
using System;

using QuanoLix.Logging;
using Briritor.Extensions.Helpers;


namespace Briritor.Extensions.Core
{
    /// <summary>
    /// Headers is const rather than static readonly, so C# copies its value into every assembly
    /// that reads it at compile time. A changed list therefore takes effect in those assemblies
    /// only after they are rebuilt. Several headers repeat the group text as the attribute, as in
    /// Incidence Rate: Incidence Rate, so both halves of a split header can be equal. The first
    /// entry, ID1, and the second, Application Type, carry no group part at all.
    /// </summary>
    public static class ColumnHeaders
    {
        #region Headers
        /// <summary>
        /// Constant that stores the headers
        /// </summary>
        public const string Headers = "ID1,Application Type,Adaptability (local): Exposed and reusable Services,Adaptability (local): Function Points,Adaptability (local): Level of Standardization,Adaptability (local): Resulting Adaptability,Agreement of Service Level: SLA Level,Amount of Loss: Amount of Loss,Application Budget: Application Budget,Application Protection Requirements: Affecting Regulations,Application Protection Requirements: Application Contractual Relevance,Application Protection Requirements: Application Financial Implications,Application Protection Requirements: Application PR Damage Potential,Application Protection Requirements: Application Regulatory Relevance,Business Relevance: Agility Required,Business Relevance: Application Business Criticality,Business Relevance: Business Contribution,Business Relevance: Functionality,Business Relevance: Mission Critical,Business Relevance: Usability,Business Value: Cost Savings Potential,Business Value: Market Opportunity,Business Value: Need for Change,Business Value: Strategic Value,Complexity(Aggr): Complexity,Complexity: Number of Interfaces,Complexity: Number of Modules,Complexity: State of the Art,Cost Assessment: Operating Costs Score,Criticality (aggr.): Criticality (aggr.),Criticality: Criticality -- Customer Impact,Criticality: Criticality -- Operational Impact,Criticality: Criticality -- Revenue Impact,DCAC Operation Costs: Operating Costs,Domain Application Portfolio: Cost,Domain Application Portfolio: Criticality,Domain Application Portfolio: SLA Compliancy Rate,Functional Distinction: Functional Competitiveness,Functional Distinction: Functional Overlap,Functional Distinction: Functional Uniqueness,Functional Distinction: Functionally Encapsulated Design,Functional Distinction: User Satisfaction,Incidence Rate: Incidence Rate,Operations Simplicity: Information Dependency,Operations Simplicity: Number of Non-Production Instances,Operations Simplicity: Number of Production Instances,Operations Simplicity: SLA Achievement,Performance: Fault Tolerance,Performance: Scalability,Risk Coverage: Application Incidence Risk,Risk Coverage: Open Compliance Issues,Risk Coverage: Security Policy Adherence,Sourcing Flexibility Assessment: Business Flexibility,Sourcing Flexibility Assessment: Infrastructure Commonality,Standardardization Status: Standardization Status,Technical Coherence: Degree of Customization,Technical Coherence: Documentation,Technical Coherence: Impact on Landscape,Technical Coherence: Localization Support,Technical Coherence: Mobility Support,Technical Coherence: Multi-currency Support,Technical Coherence: Multi-time Zone Support,Technical Coherence: Number of Inbound Integrations,Technical Coherence: Number of Outbound Integrations,Technical Coherence: Scalability,Usage Prominence: Frequency of Usage,Usage Prominence: Geographic Reach,Usage Prominence: Number of Business Partner Users,Usage Prominence: Number of Customer Users,Usage Prominence: Number of Internal Users,Usage Prominence: Usage Variations,User Satisfaction: User Satisfaction";
        #endregion
    }
}
