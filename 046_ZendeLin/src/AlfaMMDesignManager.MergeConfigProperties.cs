using System;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    public partial class AlfaMMDesignManager
    {
        /// <summary>
        /// Merges the own properties of a configuration class into the standard class, the way
        /// MergeConfigClassKeys merges the keys: private configuration properties are skipped; a
        /// property missing in the standard class is added when public (refused when protected, or
        /// when <paramref name="bValidateMaxNumProps"/> is set and the class is full); a private
        /// standard property is not touched; a public pair is replaced unless the update info asks
        /// for a merge; other pairs are compared and their editable members copied.
        /// </summary>
        public AlfaMMObjectChangesInfoArray MergeConfigProperties(AlfaClass stndClass, AlfaPropertyArray configProps, AlfaMMUpdateObjectInfo objInfo, bool bValidateMaxNumProps)
        {
            AlfaMMObjectChangesInfoArray diffProps = new AlfaMMObjectChangesInfoArray();
            for (int iProp = 0; iProp < configProps.Count; iProp++)
            {
                AlfaProperty cnfgProp = configProps[iProp];
                if (cnfgProp.IsPrivate)
                {
                    continue;
                }

                AlfaProperty stndProp = stndClass.Properties.Find(cnfgProp.Name);
                AlfaMMObjectChangesInfo diffProp = diffProps.Add(cnfgProp, stndProp, cnfgProp.Name);

                if (stndProp == null)
                {
                    if (!cnfgProp.IsPublic)
                    {
                        diffProp.State = AlfaMMObjectChangesInfo.States.Error;
                        continue;
                    }
                    if (bValidateMaxNumProps && stndClass.GlobalProperties.Count >= AlfaClass.MAX_NUM_CLASS_PROPERTIES)
                    {
                        diffProp.State = AlfaMMObjectChangesInfo.States.Error;
                        diffProp.Comment = string.Format(Tr.Translate("The number of class properties for class {0} exceeds the number of class properties permissible for a class."), stndClass.Name);
                        continue;
                    }
                    AlfaProperty newProp = new AlfaProperty();
                    newProp.Set(cnfgProp);
                    stndClass.AddProperty(newProp);
                    stndClass.RescanProperties(true);
                    stndClass.Changed = true;
                    diffProp.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                    continue;
                }

                if (stndProp.IsPrivate)
                {
                    diffProp.State = AlfaMMObjectChangesInfo.States.Error;
                    continue;
                }

                if (stndProp.IsPublic && cnfgProp.IsPublic && (objInfo == null || objInfo.Mode != AlfaMMUpdateObjectInfo.Modes.Merge))
                {
                    stndProp.Set(cnfgProp);
                    stndClass.RescanProperties(true);
                    stndClass.Changed = true;
                    diffProp.State = AlfaMMObjectChangesInfo.States.Different;
                    continue;
                }

                CompareMMObjectAttributes(diffProp, true);
                if (diffProp.State == AlfaMMObjectChangesInfo.States.Different)
                {
                    stndClass.Changed = true;
                }
            }
            return diffProps;
        }
    }
}
