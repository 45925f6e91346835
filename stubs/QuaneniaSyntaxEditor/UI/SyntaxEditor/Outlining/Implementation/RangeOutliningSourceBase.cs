// Stand-in for the syntax-editor framework's RangeOutliningSourceBase (not served by NuGet): only the
// members this product calls. Keeps the ranges a derived source adds, each with its node definition,
// and moves them onto a later snapshot when asked.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining.Implementation
{
    public abstract class RangeOutliningSourceBase : IOutliningSource
    {
        private readonly List<IOutliningNode> nodes = new List<IOutliningNode>();
        private ITextSnapshot snapshot;

        protected RangeOutliningSourceBase(ITextSnapshot snapshot)
        {
            this.snapshot = snapshot;
        }

        public ITextSnapshot Snapshot
        {
            get { return this.snapshot; }
        }

        public IEnumerable<IOutliningNode> Nodes
        {
            get { return this.nodes; }
        }

        protected void AddNode(TextRange textRange, OutliningNodeDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }
            this.nodes.Add(new Node(definition, new TextSnapshotRange(this.snapshot, textRange.NormalizedTextRange)));
        }

        /// <summary>Moves every range onto <paramref name="targetSnapshot"/>.</summary>
        public void TranslateTo(ITextSnapshot targetSnapshot)
        {
            if (targetSnapshot == null || targetSnapshot == this.snapshot)
            {
                return;
            }
            for (int i = 0; i < this.nodes.Count; i++)
            {
                IOutliningNode node = this.nodes[i];
                this.nodes[i] = new Node(node.Definition, node.SnapshotRange.TranslateTo(targetSnapshot, TextRangeTrackingModes.Default));
            }
            this.snapshot = targetSnapshot;
        }

        private sealed class Node : IOutliningNode
        {
            private readonly OutliningNodeDefinition definition;
            private readonly TextSnapshotRange snapshotRange;

            public Node(OutliningNodeDefinition definition, TextSnapshotRange snapshotRange)
            {
                this.definition = definition;
                this.snapshotRange = snapshotRange;
            }

            public OutliningNodeDefinition Definition
            {
                get { return this.definition; }
            }

            public TextSnapshotRange SnapshotRange
            {
                get { return this.snapshotRange; }
            }

            public bool IsCollapsed { get; set; }
        }
    }
}
