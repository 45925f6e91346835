using System.Linq;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaViewManager
	{
		/// <summary>
		/// Removes the entries that point at a deleted definition (same entry type and name) from
		/// the workspaces, the explorers' nodes and the content areas, at every level.
		/// </summary>
		public void DeleteObjectByViewEntry(AlfaViewEntry anEntry)
		{
			foreach (AlfaWorkSpaceDef workspace in this.workSpaces)
				RemoveViewEntries(workspace.Entries, anEntry);
			foreach (AlfaExplorerDef explorer in this.explorers)
				foreach (AlfaExplNodeDef node in explorer.Nodes)
					RemoveViewEntries(node.Entries, anEntry);
			foreach (AlfaObjectViewDef objectView in this.objectViews.Cast<AlfaObjectViewDef>())
				RemoveViewEntries(objectView.Entries, anEntry);
		}

		private static void RemoveViewEntries(AlfaViewEntryArray anEntries, AlfaViewEntry anEntry)
		{
			if (anEntries == null) return;
			anEntries.RemoveAll(e => e.Type == anEntry.Type && e.Name == anEntry.Name);
			foreach (AlfaViewEntry entry in anEntries)
				RemoveViewEntries(entry.SubEntries, anEntry);
		}
	}
}
