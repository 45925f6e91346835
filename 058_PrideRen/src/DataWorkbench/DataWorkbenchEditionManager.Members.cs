using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen.DataWorkbench
{
    public partial class DataWorkbenchEditionManager
    {
        /// <summary>
        /// The class settings of a full class name ("Class" or "Class:Stereotype") in the current
        /// view scheme, cached per name. A class without settings gives null.
        /// </summary>
        public AlfaClassSettings GetClassSettingsFromHash(string aFullClassName)
        {
            if (string.IsNullOrEmpty(aFullClassName))
            {
                return null;
            }
            if (csHash.TryGetValue(aFullClassName, out AlfaClassSettings cs))
            {
                return cs;
            }
            cs = Cntx.ModelSource.Solution.GetClassSettings(aFullClassName);
            csHash[aFullClassName] = cs;
            return cs;
        }

        /// <summary>
        /// Finds the full class name of aRef (with its stereotype), its class settings and the
        /// class name its navigation link is built from. The class name is taken, in this order,
        /// from the hash filled by LoadClassFullnameHash, from the row when aRef is the row's own
        /// object of the selected class, from the row of aRef in mainDwbDs, and else from the
        /// model.
        /// </summary>
        public void GetClassSettingsFromHash(AlfaDataSetRow aRow, AlfaReference aRef, AlfaClass aSelectedRowClass,
            out AlfaClassSettings aClassSettings, out string aClassName, out string aClassNavigationLink, AlfaDataSet mainDwbDs = null)
        {
            aClassSettings = null;
            aClassName = null;
            aClassNavigationLink = null;

            if (AlfaReference.IsNullOrEmpty(aRef))
            {
                return;
            }

            if (!_classStereoTypeHash.TryGetValue(aRef, out string fullClassName) || string.IsNullOrEmpty(fullClassName))
            {
                fullClassName = null;
                if (aRow != null && aSelectedRowClass != null && aSelectedRowClass.Id == aRef.ClassId && aRef.Equals(aRow.Reference))
                {
                    fullClassName = AlfaClass.ToFullClassName(aSelectedRowClass.Name, GetClassStereotypeFromHash(aRow.Stereotype, aSelectedRowClass.Name));
                }
                else if (mainDwbDs != null)
                {
                    AlfaDataSetRow refRow = FindRowByReference(mainDwbDs, aRef);
                    AlfaClass refClass = Cntx.ModelSource.FindClassById(aRef.ClassId);
                    if (refRow != null && refClass != null)
                    {
                        fullClassName = AlfaClass.ToFullClassName(refClass.Name, GetClassStereotypeFromHash(refRow.Stereotype, refClass.Name));
                    }
                }

                if (string.IsNullOrEmpty(fullClassName))
                {
                    fullClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef);
                }
                if (!string.IsNullOrEmpty(fullClassName))
                {
                    _classStereoTypeHash[aRef] = fullClassName;
                }
            }

            if (string.IsNullOrEmpty(fullClassName))
            {
                return;
            }

            aClassName = fullClassName;
            aClassNavigationLink = fullClassName;
            aClassSettings = GetClassSettingsFromHash(fullClassName);
        }

        private static AlfaDataSetRow FindRowByReference(AlfaDataSet ds, AlfaReference aRef)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                if (aRef.Equals(row.Reference))
                {
                    return row;
                }
                AlfaDataSetRow child = row.GetRowByRef(aRef);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// The name of the stereotype with index iStereotype of the class aClassName; "" when the
        /// class has no stereotype at that index. The stereotype names are cached per class.
        /// </summary>
        public string GetClassStereotypeFromHash(int iStereotype, string aClassName)
        {
            if (iStereotype < 0 || string.IsNullOrEmpty(aClassName))
            {
                return "";
            }

            string[] names = stereotypesHash.GetOrAdd(aClassName, name =>
            {
                AlfaClass cls = Cntx.ModelSource.FindClassByName(name);
                return cls != null && cls.HasStereotypes
                    ? cls.Stereotypes.Cast<AlfaStereotype>().Select(st => st.Name).ToArray()
                    : Array.Empty<string>();
            });

            return iStereotype < names.Length ? names[iStereotype] : "";
        }

        /// <summary>
        /// The translated caption of an object's class: the caption of its stereotype when the
        /// full class name names one that has a caption, else the class caption.
        /// </summary>
        public string GetClassCaption(AlfaClass objClass, string aFullClassName)
        {
            if (objClass == null)
            {
                return aFullClassName ?? "";
            }

            var (_, stereotypeName) = AlfaClass.ParseClassName(aFullClassName ?? "");
            if (!string.IsNullOrEmpty(stereotypeName) && objClass.HasStereotypes)
            {
                AlfaStereotype st = objClass.Stereotypes.Find(stereotypeName);
                if (st != null && !string.IsNullOrEmpty(st.Caption))
                {
                    return Tr.TranslateMM(st.Caption);
                }
            }
            return Tr.TranslateMM(objClass.Caption);
        }

        /// <summary>
        /// Fills the hash of full class names ("Class:Stereotype") of the given objects, so that
        /// building their cells does not look each one up again.
        /// </summary>
        internal void LoadClassFullnameHash(IEnumerable<AlfaReference> aRefs)
        {
            if (aRefs == null)
            {
                return;
            }
            foreach (AlfaReference aRef in aRefs)
            {
                if (AlfaReference.IsNullOrEmpty(aRef) || _classStereoTypeHash.ContainsKey(aRef))
                {
                    continue;
                }
                string fullClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef);
                if (!string.IsNullOrEmpty(fullClassName))
                {
                    _classStereoTypeHash[aRef] = fullClassName;
                }
            }
        }
    }
}
