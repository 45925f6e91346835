/*
 * Answers every IAlfaLicense query with a fixed value that allows nothing, so callers need no
 * separate case for a missing license. Its only state is the workspace list, which is kept per
 * instance.
 */
using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The license in force when no license is loaded: it grants nothing (no classes, no
    /// instances, no users, no modules, no workspaces) and is never valid.
    /// </summary>
    public class EmptyLicense : IAlfaLicense
    {
        /// <summary>
        /// Created once and returned as is by Workspaces, so anything a caller adds to it stays and
        /// is seen by later readers of that same instance.
        /// </summary>
        private readonly List<Workspace> workspaces = new List<Workspace>();

        public bool HasClasses(AlfaStrArray aCapability)
        {
            // The requested names are never read, so any argument, null included, gives false.
            return false;
        }

        public int GetMaxClassInstancesCount(string aClassName)
        {
            return 0;
        }

        public bool HasExpand
        {
            get { return false; }
        }

        public bool HasDeveloper
        {
            get { return false; }
        }

        public bool HasExpandModule(AlfaCore.Design.ExpandModule.Types aType)
        {
            return false;
        }

        public int GetMaxConcurrentUserCount()
        {
            return 0;
        }

        public KeyVersion LicVersion
        {
            get { return KeyVersion.Empty; }
        }

        public bool CheckValidity(DateTime aDate)
        {
            // Any date gives false, DateTime.MinValue included.
            return false;
        }

        public bool SupportWorkspaces_Design
        {
            get { return false; }
        }

        public List<Workspace> Workspaces
        {
            get { return workspaces; }
        }

        public bool IsPartner
        {
            get { return false; }
        }

        public string IssuedFor
        {
            // An empty string rather than null.
            get { return ""; }
        }
    }
}
