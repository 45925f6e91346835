/*
 * Describes one object in a repository sync: its ID, type, container and technical name, the
 * repository copy's content and update time, the operation found for it, and any conflicting
 * counterpart. Local, remote and conflict flags are derived from Operation and ConflictObject.
 */
using QuanoLix;

namespace ZendeLin.MMRepository
{
    public class RepositoryObjectInfo
    {
        public RepositoryObjectInfo(string id, string objTechName, string objType, string objContainer)
        {
            ID = id;
            TechName = objTechName;
            ObjectType = objType;
            ObjectContainer = objContainer;
        }

        public string ID { get; set; } = "";
        public IDefAttributes Object { get; set; }
        /// <summary>
        /// ObjectType, ObjectContainer and TechName are get-only, so only the constructor sets
        /// them.
        /// </summary>
        public string ObjectType { get; } = "";
        public string ObjectContainer { get; } = "";
        public string TechName { get; } = "";
        public string RepoContent { get; set; } = "";
        public DateTime RepoLastUpdate { get; set; }
        public RepositoryObjectOperations Operation { get; set; }
        public RepositoryObjectInfo ConflictObject { get; set; }

        public AlfaCore.AlfaMMUpdateObjectInfo DeletedObject { get; set; }

        public override bool Equals(object obj)
        {
            return obj is RepositoryObjectInfo other && Equals(other);
        }

        public bool Equals(RepositoryObjectInfo obj)
        {
            // Equality compares ObjectType and TechName only; ID, content and Operation are
            // ignored.
            return obj.ObjectType == ObjectType && obj.TechName == TechName;
        }

        public override int GetHashCode()
        {
            // The hash is taken from ID, the same value RepositoryChangeSet uses as its dictionary
            // key.
            return ID.GetHashCode();
        }

        public override string ToString()
        {
            return ID;
        }
        /// <summary>
        /// Any Operation value outside the three DB_ or three REPO_ members makes both change flags
        /// false.
        /// </summary>
        public bool HasLocalChanges => Operation == RepositoryObjectOperations.DB_CREATED || Operation == RepositoryObjectOperations.DB_UPDATED || Operation == RepositoryObjectOperations.DB_DELETED;
        public bool HasRemoteChanges => Operation == RepositoryObjectOperations.REPO_CREATED || Operation == RepositoryObjectOperations.REPO_UPDATED || Operation == RepositoryObjectOperations.REPO_DELETED;
        /// <summary>
        /// Depends only on ConflictObject being set, not on Operation.
        /// </summary>
        public bool HasConflict => ConflictObject != null;
        public bool CheckIn { get; set; }
    }
}
