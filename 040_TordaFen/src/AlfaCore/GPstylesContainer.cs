using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The styles of a guide pages project.
    /// </summary>
    public partial class GPstylesContainer : GPDesignerNode
    {
        private readonly GPStyleArray styles = new GPStyleArray();

        public GPstylesContainer(GPProject aProject) : base(aProject)
        {
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.Styles; }
        }

        public override string DisplayName
        {
            get { return Tr.Translate("Styles"); }
        }

        public int Count
        {
            get { return styles.Count; }
        }

        public GPStyle this[int index]
        {
            get { return styles[index]; }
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
