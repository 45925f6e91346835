using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// This interface is similar to IAlfaDistributableObject.
    /// However, here we refer only to objects (properties, operations) defined in the Metamodel -
    /// those objects do not have their own files, they are enumerated in the Metamodel file.
    /// </summary>
    public interface IMetamodelObjectsConsumer
    {
        /// <summary>
        /// anObjectsType is optional; callers who omit it pass null.
        /// </summary>
        System.Collections.Generic.IEnumerable<QuanoLix.MetamodelObjectIdentifier> EnumerateUsedObjects(object aConsumer, string anObjectsType = null);
        /// <summary>
        /// Returns bool, so a rename can report that nothing was changed.
        /// </summary>
        bool RenameUsedObject(object aConsumer, QuanoLix.MetamodelObjectIdentifier anId, string aNewName);
    }
}
