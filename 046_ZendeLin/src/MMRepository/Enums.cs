/*
 * Defines the repository kinds and the change states of one object, compared between the Database
 * and the Repository, with XmlEnum names for serialization and Description text for display.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZendeLin.MMRepository
{
    public enum RepositoryTypes
    {
        /// <summary>
        /// XmlSerializer reads and writes this member under the name given here.
        /// </summary>
        [XmlEnum("Git")]
        Git = 0
    };

    public enum RepositoryObjectOperations
    {
        [Description("No changes")]
        NONE = 0,
        /// <summary>
        /// Later members take implicit consecutive values from NONE, so inserting one renumbers all
        /// that follow.
        /// </summary>
        [Description("Created in the Database")]
        DB_CREATED,
        [Description("Updated in the Database")]
        DB_UPDATED,
        [Description("Not existing in the Database")]
        DB_DELETED,
        [Description("Changed in the Database (without any lock) and in the Repository")]
        DB_UPDATED_CONFLICT,
        [Description("Changed in the Repository after deleted in the Database")]
        DB_DELETED_CONFLICT,
        [Description("Created in the Repository")]
        REPO_CREATED,
        [Description("Updated in the Repository")]
        REPO_UPDATED,
        [Description("Not existing in Repository")]
        REPO_DELETED,
        [Description("Changed in the Database after was deleted in Repository")]
        REPO_DELETED_CONFLICT
    };
}
