using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    /// <summary>
    /// Interface to provide operations with class instances
    /// </summary>
    public interface IAlfaClassInstancesService
    {
        /// <summary>
        /// Get image list for references of class instances
        /// </summary>
        /// <param name="aRefs">Array of references</param>
        /// <param name="imageItemsSeparator">Image items separator</param>
        /// <returns>Referencde image list</returns>
        AlfaRefImageArray GetRefImages(AlfaRefArray aRefs, string imageItemsSeparator = " ");

        /// <summary>
        /// Get text reference image
        /// </summary>
        /// <param name="instRef">Instance reference</param>
        /// <returns>Text reference image</returns>
        AlfaRefImage GetRefImage(AlfaReference instRef);

        /// <summary>
        /// Get instance title for given separator from instance object
        /// </summary>
        /// <param name="anInst">Instance object</param>
        /// <param name="sep">Items separator</param>
        /// <returns>Instance title</returns>
        AlfaRefImage GetRefImage(AlfaInstance anInst, string sep);

        /// <summary>
        /// Get instance title from instance object
        /// </summary>
        /// <param name="anInst">Instance object</param>
        /// <returns>Instance title</returns>
        AlfaRefImage GetRefImage(AlfaInstance anInst);

        /// <summary>
        /// Create instance object
        /// </summary>
        /// <param name="cls">Class object for instance creation</param>
        /// <returns>Instance object</returns>
        AlfaInstance CreateInstance(AlfaClass cls);

        /// <summary>
        /// Create instance object
        /// </summary>
        /// <param name="className">Class name of new instance creation</param>
        /// <returns>Instance object</returns>
        AlfaInstance CreateInstance(string className);

        /// <summary>
        /// Get instance object. Object will be blocked for update.
        /// </summary>
        /// <param name="instRef">Instance reference</param>
        /// <returns>Instance object</returns>
        AlfaInstance GetInstanceForUpdate(AlfaReference instRef);

        /// <summary>
        /// Create temporary instance object
        /// </summary>
        /// <param name="cls">Class object for instance creation</param>
        /// <returns>Temporary instance object</returns>
        AlfaInstance CreateTmpInstance(AlfaClass cls);

        /// <summary>
        /// Get instance from database
        /// </summary>
        /// <param name="instRef">Instance reference</param>
        /// <returns>Instance object</returns>
        AlfaInstance GetInstance(AlfaReference instRef);

        /// <summary>
        /// Get array of instance objects from database
        /// </summary>
        /// <param name="iRefs">Array of references of instances</param> 
        void GetInstances(AlfaInstRefArray iRefs);

        /// <summary>
        /// Delete instance from database
        /// </summary>
        /// <param name="aRef">Instance reference</param>
        /// <returns>True if instance was deleted</returns>
        bool DeleteInstance(AlfaReference aRef);
    }
}
