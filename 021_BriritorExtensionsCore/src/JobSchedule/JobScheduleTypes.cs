/*
 * Lists four job schedule kinds whose names and values 0 to 3 match the first four ArgumentTypes
 * members, so a cast between the two enums agrees for those members.
 */
using System.IO.Compression;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.JobSchedule
{
    public enum JobScheduleTypes
    {
        None,

        ADIFImport,

        ADIFExport,

        RescanIndicators
    }

}
