/*
 * Defines column descriptors for job-schedule data sets: one static class per grid, with one
 * nested class per column. Each column carries its field name, its AlfaValueType, its zero-based
 * position and a translated header. Headers are static readonly, so each is translated once when
 * its nested class is initialized, not on each use. Indexes within each group run consecutively
 * from 0.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.JobSchedule
{
    public static class IdocDataSetColumn
    {
        public static class IType
        {
            /// <summary>
            /// Name is the data-set field name; Header is the text shown for that column.
            /// </summary>
            public const string Name = "Type";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
            /// <summary>
            /// These headers pass false as a second argument to Translate, unlike the otherwise
            /// matching IDOCDataSetColumn below.
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("Type", false);
        }

        public static class IName
        {
            public const string Name = "Name";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
            public static readonly string Header = ExtensionsTr.Translate("Name", false);
        }
    }

    public static class IndicatorConfigDataSetColumn
    {
        public static class ClassName
        {
            /// <summary>
            /// The column is named Name although its class is ClassName, so code that reads it by
            /// name must use the Name constant.
            /// </summary>
            public const string Name = "Name";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
            public static readonly string Header = ExtensionsTr.Translate("Name");
        }

        public static class EvaluationType
        {
            public const string Name = "EvaluationType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
            public static readonly string Header = ExtensionsTr.Translate("Evaluation Type");
        }

        public static class Indicator
        {
            public const string Name = "Indicator";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 2;
            public static readonly string Header = ExtensionsTr.Translate("Indicator");
        }

        public static class Report
        {
            public const string Name = "Report";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 3;
            public static readonly string Header = ExtensionsTr.Translate("Report");
        }
    }

    public static class WorkflowConfigDataSetColumn
    {
        public static class WorkflowName
        {
            /// <summary>
            /// The field name is WorkflowTemplate, while the header reads Workflow Template.
            /// </summary>
            public const string Name = "WorkflowTemplate";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
            public static readonly string Header = ExtensionsTr.Translate("Workflow Template");
        }

        public static class BatchJobType
        {
            /// <summary>
            /// The stored field name is Type, not BatchJobType, so lookups by name use Type.
            /// </summary>
            public const string Name = "Type";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
            public static readonly string Header = ExtensionsTr.Translate("Type");
        }

        public static class RescanMode
        {
            public const string Name = "RescanMode";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 2;
            public static readonly string Header = ExtensionsTr.Translate("Rescan Mode");
        }
    }

    /// <summary>
    /// Uses the same names, types and indexes as IdocDataSetColumn and differs only in how
    /// Translate is called. The two class names differ only in letter case.
    /// </summary>
    public static class IDOCDataSetColumn
    {
        public static class IDOCType
        {
            public const string Name = "Type";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
            public static readonly string Header = ExtensionsTr.Translate("Type");
        }

        public static class IDOCName
        {
            public const string Name = "Name";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
            public static readonly string Header = ExtensionsTr.Translate("Name");
        }
    }

    /// <summary>
    /// Six columns for the administrator job schedule grid. ExecutionTime, CompletionTime and
    /// NextRunTime, at indexes 2, 4 and 5, hold DateTime values; the rest are strings.
    /// </summary>
    public static class AdministratorJSDataSetColumn
    {
        public static class JSName
        {
            public const string Name = "Name";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
            public static readonly string Header = ExtensionsTr.Translate("Job Schedule Name");
        }

        public static class Stereotype
        {
            public const string Name = "Stereotype";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
            public static readonly string Header = ExtensionsTr.Translate("Stereotype");
        }

        public static class ExecutionTime
        {
            public const string Name = "ExecutionTime";
            public const AlfaValueType Type = AlfaValueType.DateTime;
            public const int Index = 2;
            public static readonly string Header = ExtensionsTr.Translate("Execution Time");
        }

        public static class State
        {
            /// <summary>
            /// This column is named State but shown under the header Event Status.
            /// </summary>
            public const string Name = "State";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 3;
            public static readonly string Header = ExtensionsTr.Translate("Event Status");
        }

        public static class CompletionTime
        {
            public const string Name = "CompletionTime";
            public const AlfaValueType Type = AlfaValueType.DateTime;
            public const int Index = 4;
            public static readonly string Header = ExtensionsTr.Translate("Completion Time");
        }

        public static class NextRunTime
        {
            public const string Name = "NextRunTime";
            public const AlfaValueType Type = AlfaValueType.DateTime;
            public const int Index = 5;
            public static readonly string Header = ExtensionsTr.Translate("Next RunTime");
        }
    }
}
