using System;
using AlfaCore;

namespace ITPlanSolution
{
    public partial class ReferenceDataManager
    {
        /// <summary>
        /// True when, after Init(), at least one reference-data connection is configured; callers
        /// show the reference-data buttons only then.
        /// </summary>
        public bool IsActive
        {
            get { return Connections.Count > 0; }
        }
    }
}
