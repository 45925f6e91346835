/*
 * Collects the repository objects of one sync run, keyed by ID, together with counters for
 * created, updated, deleted and conflicting repository items.
 */
namespace ZendeLin.MMRepository
{
    public class RepositoryChangeSet
    {
        public Dictionary<string, RepositoryObjectInfo> Items = [];

        public DateTime StartTime;
        public AlfaCore.AlfaMetaModel MetaModel;
        public string Comment { get; set; } = "";

        public int RepoCreated;
        public int RepoUpdated;
        public int RepoDeleted;
        public int RepoConflicts;

        public bool IsEmpty => Items.Count == 0;
        public bool Unlock { get; set; }

        public void Add(RepositoryObjectInfo item)
        {
            // Dictionary.Add throws on a duplicate ID, so each object can be added only once.
            Items.Add(item.ID, item);
        }
        public RepositoryObjectInfo this[string id]
        {
            get
            {
                // Returns null rather than throwing when the ID is not present.
                return Items.TryGetValue(id, out RepositoryObjectInfo res) ? res : null;
            }
        }
        public bool HasRepoChanges => RepoCreated>0 || RepoUpdated>0 || RepoDeleted > 0 || RepoConflicts>0;
    }
}
