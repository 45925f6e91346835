using System;

namespace AlfaCore
{
    /// <summary>
    /// The styles of a guide pages project.
    /// </summary>
    public partial class GPstylesContainer
    {
        private readonly GPProject project;
        private readonly GPStyleArray styles = new GPStyleArray();

        public GPstylesContainer(GPProject aProject)
        {
            project = aProject;
        }

        public GPProject Project
        {
            get { return project; }
        }

        /// <summary>
        /// Registers a style (its name may still be empty: GPStyle sets it afterwards).
        /// </summary>
        public void AddStyle(GPStyle aStyle)
        {
            if (aStyle != null && styles.IndexOf(aStyle) < 0)
                styles.Add(aStyle);
        }

        public void RemoveStyle(GPStyle aStyle)
        {
            styles.Remove(aStyle);
        }
    }
}
