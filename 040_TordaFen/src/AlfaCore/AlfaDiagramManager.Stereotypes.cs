using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaDiagramManager
    {
        /// <summary>
        /// The index of the stereotype of the object among its class's stereotypes; -1 when the
        /// class has none or the object carries none.
        /// </summary>
        public static int GetClassStereotypeIndex(AlfaModelSource aMS, AlfaReference aRef)
        {
            AlfaClass cls = aMS.FindClassById(aRef.ClassId);
            if (cls == null || !cls.HasStereotypes)
                return -1;
            string fullName = aMS.GetClassAndStereotypeName(aRef);
            int colon = fullName.IndexOf(':');
            return colon < 0 ? -1 : cls.GetStereotypeIndex(fullName.Substring(colon + 1));
        }
    }
}
