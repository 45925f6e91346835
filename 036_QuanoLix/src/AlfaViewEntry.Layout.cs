using System;

namespace QuanoLix
{
    public partial class AlfaViewEntry
    {
        /// <summary>
        /// A copy of the entry and its whole sub-entry tree that can be changed without touching this
        /// one. Inferred from the content repository editor, which prunes the copy's sub-entries; it
        /// uses the copy constructor (through the XML), so Filter and CockpitDef are not copied.
        /// </summary>
        public AlfaViewEntry DeepCopy()
        {
            return new AlfaViewEntry(this);
        }

        /// <summary>
        /// The number of layout columns the entry spans. Inferred from the cockpit migration, which
        /// compares it with the width of the old cockpit's table layout; it is the entry's Width
        /// (the columns it takes in a content area), so it is read and written with it.
        /// </summary>
        public int ColSpan
        {
            get { return Width; }
            set { Width = value; }
        }

        /// <summary>
        /// The zoom factor the entry's view is shown with (1 = 100%). Inferred from the cockpit
        /// migration, which hands it on to AlfaControlDef.ZoomFactor; same type and default as there.
        /// </summary>
        public float ZoomFactor { get; set; } = 1f;
    }
}
