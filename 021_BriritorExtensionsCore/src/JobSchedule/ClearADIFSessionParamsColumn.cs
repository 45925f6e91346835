/*
 * Defines the parameters for clearing ADIF session content, each as a nested class that pairs an
 * at-prefixed parameter name with its declared AlfaValueType. Because both fields are const, their
 * values are compiled into every caller, so changing a name requires rebuilding those callers.
 */
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.JobSchedule
{
    public static class ClearADIFSessionParamsColumn
    {
        /// <summary>
        /// Level is passed as a string, unlike NumberOfDays below, which is an integer.
        /// </summary>
        public static class Level
        {
            public const string Name = "@Level";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class NumberOfDays
        {
            public const string Name = "@NumberOfDays";
            public const AlfaValueType Type = AlfaValueType.Integer;
        }

        public static class SchemeName
        {
            public const string Name = "@SchemeName";
            public const AlfaValueType Type = AlfaValueType.String;
        }
    }
}
