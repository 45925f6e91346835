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

        /// <summary>
        /// Gives each item the index of its object's stereotype among the stereotypes of aClass,
        /// the class of the items' objects (-1 when the object carries none).
        /// </summary>
        public void SetObjectStereotypes(AlfaDiagramUserItemArray anItems, AlfaClass aClass, AlfaModelSource aMS)
        {
            for (int i = 0; i < anItems.Count; i++)
                anItems[i].Stereotype = GetObjectStereotype(anItems[i].ObjRef, aClass, aMS);
        }

        /// <summary>As for user items: each link gets the index of its object's stereotype.</summary>
        public void SetObjectStereotypes(AlfaDiagramLinkArray aLinks, AlfaClass aClass, AlfaModelSource aMS)
        {
            for (int i = 0; i < aLinks.Count; i++)
                aLinks[i].Stereotype = GetObjectStereotype(aLinks[i].ObjRef, aClass, aMS);
        }

        private static int GetObjectStereotype(AlfaReference aRef, AlfaClass aClass, AlfaModelSource aMS)
        {
            if (aClass == null || !aClass.HasStereotypes || AlfaReference.IsNullOrEmpty(aRef))
                return -1;
            return GetClassStereotypeIndex(aMS, aRef);
        }

        /// <summary>
        /// The icon that the class settings give the class aClassName ("Class" or
        /// "Class:Stereotype", falling back to the class); "" when none is set.
        /// </summary>
        public string GetSettingsIconName(string aClassName, AlfaModelSource aMS)
        {
            return aMS.GetSettingsIconNameForClass(aClassName) ?? "";
        }
    }
}
