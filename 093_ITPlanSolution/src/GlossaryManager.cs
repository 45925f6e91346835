using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Collections;

namespace ITPlanSolution
{   
    /// <summary>
    /// Provides methods for managing glossary items and folders within a specified context.
    /// </summary>
    /// <remarks>The <see cref="GlossaryManager"/> class encapsulates functionality for deleting,
    /// creating, moving, and organizing glossary items and folders. It relies on an <see cref="IAlfaContext"/> for
    /// context-specific operations and an <see cref="AlfaReference"/> to identify glossaries, folders, and items. This
    /// class is designed to facilitate hierarchical organization and management of glossary data.</remarks>
    public class GlossaryManager
    {
        /// <summary>
        /// Deletes the folders and items of the glossary specified by the provided reference from the specified context.
        /// </summary>
        /// <param name="aCntx">The context in which the glossary is to be deleted.</param>
        /// <param name="aGlossaryRef">The reference to the glossary to be deleted.</param>
        public static void DeleteGlossary(IAlfaContext aCntx, AlfaReference aGlossaryRef)
        {
            // Folders and items are removed by a Contains match on the glossary reference. The
            // glossary object itself is not deleted here.
            AlfaDeleteSql delStat = new AlfaDeleteSql("GlossaryFolder");
            // The reference is concatenated straight into the where clause, so its text form
            // becomes part of the SQL.
            delStat.Where = "Glossary Contains \'" + aGlossaryRef + "\'";
            aCntx.ModelSource.ExecuteCommandSql(delStat);

            delStat = new AlfaDeleteSql("GlossaryItem");
            delStat.Where = "Glossary Contains '" + aGlossaryRef + "\'";
            aCntx.ModelSource.ExecuteCommandSql(delStat);
        }

        /// <summary>
        /// Creates a new glossary item and optionally associates it with a glossary and folder.
        /// </summary>
        /// <remarks>The glossary item is always added to the specified glossary. If a folder is
        /// provided, the item will also be associated with that folder.</remarks>
        /// <param name="aCntx">The context in which the glossary item is being created. This must be a valid <see cref="IAlfaContext"/>
        /// instance.</param>
        /// <param name="aGlossary">The reference to the glossary where the item will be added. Cannot be empty, and must reference an
        /// existing glossary of class "Glossary".</param>
        /// <param name="aFolder">The reference to the folder where the glossary item will be optionally stored. Can be empty if the item
        /// should not be stored in a specific folder.</param>
        /// <param name="anItem">The reference to the new glossary item being created. Cannot be empty.</param>
        /// <exception cref="AlfaSolutionException">Thrown if <paramref name="aGlossary"/> is empty or does not reference a valid glossary of class "Glossary".</exception>
        public static void CreateGlossaryItem(IAlfaContext aCntx, AlfaReference aGlossary, AlfaReference aFolder, AlfaReference anItem)
        {
            // The glossary is validated before any relation is written, so a bad reference leaves
            // anItem unchanged. anItem and aFolder themselves are not checked.
            if (aGlossary.IsEmpty)
                throw new AlfaSolutionException("CreateGlossaryItem:" + SolTr.Translate("The glossary reference is empty."));

            string cls = aCntx.GetClassName(aGlossary);

            if (cls != "Glossary")
                throw new AlfaSolutionException("CreateGlossaryItem:" + SolTr.Translate("The glossary reference is not valid."));

            // Create a relation to the glossary.
            aCntx.AddRelation(anItem, "Glossary", aGlossary);

            // Only create a relation to the glossary folder if we have a glossary folder reference.
            if (!aFolder.IsEmpty)
                aCntx.AddRelation(anItem, "GlossaryFolder", aFolder);
        }

        /// <summary>
        /// Creates a new glossary folder and optionally associates it with a glossary and parent folder.
        /// </summary>
        /// <param name="aCntx">The context in which the glossary folder is being created. This must be a valid <see cref="IAlfaContext"/>
        /// instance.</param>
        /// <param name="aGlossary">The reference to the glossary to which the folder is being added. Cannot be empty, and must point to
        /// a valid glossary of type "Glossary".</param>
        /// <param name="aFolder">The reference to the parent folder within the glossary. This can be empty if the folder is being created at
        /// the root level of the glossary.</param>
        /// <param name="anItem">The reference to the glossary folder being created. Cannot be empty.</param>
        /// <exception cref="AlfaSolutionException">Thrown if <paramref name="aGlossary"/> is empty or does not reference a valid glossary of type "Glossary".</exception>
        public static void CreateGlossaryFolder(IAlfaContext aCntx, AlfaReference aGlossary, AlfaReference aFolder, AlfaReference anItem)
        {
            // This performs the same validation as CreateGlossaryItem. Its messages also carry the
            // "CreateGlossaryItem:" prefix.
            if (aGlossary.IsEmpty)
                throw new AlfaSolutionException("CreateGlossaryItem:" + SolTr.Translate("The glossary reference is empty."));

            string cls = aCntx.GetClassName(aGlossary);

            if (cls != "Glossary")
                throw new AlfaSolutionException("CreateGlossaryItem:" + SolTr.Translate("The glossary reference is not valid."));

            // Create a relation to the glossary.
            aCntx.AddRelation(anItem, "Glossary", aGlossary);

            // Only create a relation to the parent folder if we have a parent folder reference.
            if (!aFolder.IsEmpty)
                aCntx.AddRelation(anItem, "BelongsTo", aFolder);
        }

        /// <summary>
        /// Moves a glossary item to a specified folder or removes its association with any folder.
        /// </summary>
        /// <remarks>If <paramref name="aFolder"/> is empty, the method removes any existing association
        /// between the glossary item and its current folder. Otherwise the item is associated with
        /// <paramref name="aFolder"/>.</remarks>
        /// <param name="aCntx">The context in which the operation is performed. Must not be null.</param>
        /// <param name="aGlossary">The reference to the glossary containing the item. Must not be null.</param>
        /// <param name="aFolder">The reference to the target folder. If empty, the item will be removed from its current folder.</param>
        /// <param name="anItem">The reference to the glossary item to be moved. Must not be null.</param>
        public static void MoveGlossaryItemToFolder(IAlfaContext aCntx, AlfaReference aGlossary, AlfaReference aFolder, AlfaReference anItem)
        {
            // An empty target means the item is removed from its folder. Only the single reference
            // returned for GlossaryFolder is removed.
            if (aFolder.IsEmpty)
            {
                aFolder = aCntx.GetRefValue(anItem, "GlossaryFolder");

                if (!aFolder.IsEmpty)
                    aCntx.RemoveRelation(anItem, "GlossaryFolder", aFolder);

                return;
            }

            // The item is added to the new folder without removing any previous GlossaryFolder
            // relation.
            aCntx.AddRelation(anItem, "GlossaryFolder", aFolder);
        }


        /// <summary>
        /// Adds a folder to a glossary, optionally associating it with a parent folder.
        /// </summary>
        /// <remarks>If <paramref name="aCurrentFolder"/> is empty, the folder is detached from its
        /// parent folder.  If <paramref name="aCurrentFolder"/> is provided, the method ensures that
        /// <paramref name="aFolderToAdd"/> is not already a superordinate folder of <paramref name="aCurrentFolder"/>
        /// before establishing the relationship.</remarks>
        /// <param name="aCntx">The context in which the operation is performed. Must not be null.</param>
        /// <param name="aGlossary">The reference to the glossary to which the folder will be added. Must not be null.</param>
        /// <param name="aCurrentFolder">The reference to the current folder within the glossary. If empty, the folder is detached from its
        /// parent folder.</param>
        /// <param name="aFolderToAdd">The reference to the folder that will be added. Cannot be a superordinate folder of the current
        /// folder.</param>
        /// <exception cref="AlfaSolutionException">Thrown if the folder to be added is a superordinate folder of the current folder.</exception>
        public static void AddFolder(IAlfaContext aCntx, AlfaReference aGlossary, AlfaReference aCurrentFolder, AlfaReference aFolderToAdd )
        {
            // An empty current folder detaches aFolderToAdd to the glossary root. This does the
            // same as DetachFolder.
            if (aCurrentFolder.IsEmpty)
            {
                var belongsto = aCntx.GetRefValue(aFolderToAdd, "BelongsTo");

                if (!belongsto.IsEmpty)
                    aCntx.RemoveRelation(aFolderToAdd, "BelongsTo", belongsto);

                return;
            }

            // This blocks cycles. If aCurrentFolder is reachable from aFolderToAdd through
            // ConsistsOf, it is a descendant, so making aFolderToAdd its child would loop the
            // hierarchy. The result of GetAllObjectsRecursive is assumed to be an ArrayList, and
            // the cast throws otherwise.
            if (((ArrayList)aCntx.GetAllObjectsRecursive(aFolderToAdd, "ConsistsOf")).Contains(aCurrentFolder) )
            {
                throw new AlfaSolutionException(SolTr.Translate("A superordinate folder cannot be added as a subordinate folder."));
            }

            // The link is written from the parent side as ConsistsOf, while detaching reads and
            // removes BelongsTo from the child side.
            aCntx.AddRelation(aCurrentFolder, "ConsistsOf", aFolderToAdd);
        }
        /// <summary>
        /// Detaches a folder from its parent folder in the specified context.
        /// </summary>
        /// <remarks>If the specified folder has a parent folder, the association between the folder and
        /// its parent is removed. If the folder has no parent, no changes are made.</remarks>
        /// <param name="aCntx">The context in which the folder relationship is managed.</param>
        /// <param name="aFolder">The reference to the folder to be detached from its parent.</param>
        public static void DetachFolder(IAlfaContext aCntx, AlfaReference aFolder)
        {
            // Only the one parent returned by GetRefValue is removed. A folder without a parent is
            // left unchanged.
            var aBelongsto = aCntx.GetRefValue(aFolder, "BelongsTo");

            if (!aBelongsto.IsEmpty)
                aCntx.RemoveRelation(aFolder, "BelongsTo", aBelongsto);
        }
    }
}
