using System;

namespace PrideRen
{
    /// <summary>
    /// Lookups in a list of presentation objects: by id, by type and by equality.
    /// </summary>
    public partial class PresentationObjectArray
    {
        /// <summary>
        /// The first object whose id is anId (ordinal comparison), or null when none has it.
        /// </summary>
        public IPresentationObject FindByID(string anId)
        {
            for (int i = 0; i < Count; i++)
            {
                IPresentationObject po = this[i];
                if (po != null && string.Equals(po.Id, anId, StringComparison.Ordinal))
                    return po;
            }
            return null;
        }

        /// <summary>
        /// The first object whose type has the full name aTypeName (as Type.ToString() gives
        /// it), or null when none has.
        /// </summary>
        public IPresentationObject FindFirstByType(string aTypeName)
        {
            for (int i = 0; i < Count; i++)
            {
                IPresentationObject po = this[i];
                if (po != null && po.GetType().ToString() == aTypeName)
                    return po;
            }
            return null;
        }

        /// <summary>
        /// The first object that is equal to anObj (IPresentationObject.IsEqual), or null when
        /// none is.
        /// </summary>
        public IPresentationObject FindEqualObject(object anObj)
        {
            for (int i = 0; i < Count; i++)
            {
                IPresentationObject po = this[i];
                if (po != null && po.IsEqual(anObj))
                    return po;
            }
            return null;
        }
    }
}
