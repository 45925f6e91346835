namespace Briritor.Extensions.ServiceNowDataGetter
{
    /// <summary>
    /// How the export assistant names a report's columns: the row index of the option in the
    /// meta-model enum BriritorReportPropertiesDisplayOptions (0 report aliases in report order,
    /// 1 report aliases sorted, 2 class and property names in report order, 3 class and property
    /// names sorted), as SNOW_ENUM_REPORTALIASLEXISORT, SNOW_ENUM_CLASSPROPREPORTISORT and
    /// SNOW_ENUM_CLASSPROPLEXISORT store them.
    /// </summary>
    public enum ReportPropDisplayOptions
    {
        /// <summary>Report aliases and display labels, sorted.</summary>
        BothDefAliasesAndDisplayLabels = BriritorServiceNowConstants.SNOW_ENUM_REPORTALIASLEXISORT,

        /// <summary>The defined class and property names, in report order (the default).</summary>
        DefinedClassAndPropertyNames = BriritorServiceNowConstants.SNOW_ENUM_CLASSPROPREPORTISORT,

        /// <summary>The defined names and display labels, sorted.</summary>
        BothDefNamesAndDisplayLabels = BriritorServiceNowConstants.SNOW_ENUM_CLASSPROPLEXISORT
    }
}
