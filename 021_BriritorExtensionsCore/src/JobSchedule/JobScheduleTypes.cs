using System.IO.Compression;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using AlfaCore.Objects;
using AlfaCore.AlfaDesign;
using PrideRen.Portal;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// None is the default value, meaning no job type is set.
    /// </summary>
    public enum JobScheduleTypes
    {
        None,

        ADIFImport,

        ADIFExport,

        RescanIndicators
    }

}
