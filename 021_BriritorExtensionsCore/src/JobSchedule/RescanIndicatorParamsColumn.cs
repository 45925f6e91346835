/*
 * Defines the string parameters of the indicator rescan job: a report, a class name, an evaluation
 * type and an indicator type, each as an at-prefixed name with its declared AlfaValueType. Its
 * "@Report" name is identical to the one in GeneratePublicationParamsColumn, so the two are
 * distinguished by job kind and not by parameter name.
 */
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.JobSchedule
{
    public static class RescanIndicatorParamsColumn
    {
        public static class Report
        {
            public const string Name = "@Report";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class ClassName
        {
            public const string Name = "@ClassName";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class EvaluationType
        {
            public const string Name = "@EvaluationType";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class IndicatorType
        {
            public const string Name = "@IndicatorType";
            public const AlfaValueType Type = AlfaValueType.String;
        }
    }
}
