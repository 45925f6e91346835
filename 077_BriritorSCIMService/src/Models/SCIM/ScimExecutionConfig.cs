using System;
using System.ComponentModel.DataAnnotations;

namespace Briritor.SCIM.Service.Models.SCIM
{
    /// <summary>
    /// The synchronisation's state: whether the first (full) run is still to come and the time of
    /// the last change taken over, from which the next run reads.
    /// </summary>
    public class ScimExecutionConfig
    {
        [Key]
        public int Id { get; set; }
        public bool InitialRun { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
