/*
 * Defines the single string parameter, named "@Publication", used by publication jobs.
 */
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.JobSchedule
{
    public static class PublicationParamsColumn
    {
        public static class Publication
        {
            public const string Name = "@Publication";
            public const AlfaValueType Type = AlfaValueType.String;
        }
    }
}
