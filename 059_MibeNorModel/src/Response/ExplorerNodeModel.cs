/*
 * One node of an explorer tree, with caption, image, icon and flags; Nodes holds children of the
 * same type, so nodes nest to any depth.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class ExplorerNodeModel
    {
        public string Id { get; set; }

        public string RelativeImagePath { get; set; }

        public string Ref { get; set; }

        public bool IsBuilt { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// Defaults to true, unlike the other bool flags here.
        /// </summary>
        public bool CanHaveNodes { get; set; } = true;

        /// <summary>
        /// Null until assigned; HasNodes is a separate flag, not derived from this list.
        /// </summary>
        public IList<ExplorerNodeModel> Nodes { get; set; }

        public bool Expanded { get; set; }

        public bool HasNodes { get; set; }

        public bool HasMenu { get; set; }

        public string Icon { get; set; }

        public bool? CanHaveContextMenu { get; set; }

        public bool HasRightView { get; set; }
    }
}
