/*
 * Defines the full-text search group job parameters, each nested class pairing an at-prefixed
 * parameter name with its declared AlfaValueType; both parameters are strings.
 */
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.JobSchedule
{    
    public static class FullTextSearchGroupUtilParamsColumn
    {
        public static class Language
        {
            public const string Name = "@Language";
            public const AlfaValueType Type = AlfaValueType.String;
        }
        
        public static class SearchGroupName
        {
            public const string Name = "@SearchGroupName";
            public const AlfaValueType Type = AlfaValueType.String;
        }



    }
}
