/*
 * Bundles four Hashtables that import steps share, so that one step can find what another stored.
 * In ArisModel, InstHash maps ids to created instance references, ObjDefHash maps
 * object-definition ids to ArisObjDef entries, and ModelHash maps model ids to references.
 */
using System.Collections;

namespace AlfaCore
{
    /// <summary>
    /// ARISImportContext class
    /// </summary>
    public class ArisImportContext
    {
        private Hashtable classHash 	= new Hashtable();
        private Hashtable objDefHash 	= new Hashtable();
        private Hashtable instHash 		= new Hashtable();
        private Hashtable modelHash 	= new Hashtable();

        public ArisImportContext()
        {
        }

        /// <summary>
        /// ClassHash property
        /// </summary>
        public Hashtable ClassHash
        {
            // The same table is returned on every call, so callers fill it in place.
            get { return classHash; }
        }

        /// <summary>
        /// ObjDefHash property
        /// </summary>
        public Hashtable ObjDefHash
        {
            get { return objDefHash; }
        }

        /// <summary>
        /// InstHash property
        /// </summary>
        public Hashtable InstHash
        {
            get { return instHash; }
        }

        /// <summary>
        /// ModelHash property
        /// </summary>
        public Hashtable ModelHash
        {
            get { return modelHash; }
        }
    }
}
