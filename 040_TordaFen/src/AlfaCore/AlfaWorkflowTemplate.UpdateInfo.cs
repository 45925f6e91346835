using System;

namespace AlfaCore
{
    public partial class AlfaWorkflowTemplate
    {
        /// <summary>
        /// True while the template is in the Plan state, the only state in which its steps may
        /// be edited.
        /// </summary>
        public bool IsPlan
        {
            get { return state == States.Plan; }
        }

        /// <summary>
        /// How running workflows of a source template are moved onto this one (source and target
        /// template and the step map); null until a migration is set up.
        /// </summary>
        public AlfaWorkflowTemplateUpdateInfo UpdateInfo { get; set; }
    }
}
