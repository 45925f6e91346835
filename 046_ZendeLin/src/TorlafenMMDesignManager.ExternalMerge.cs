/*
 * Merges an external multi-config definition into a target: a source that IsPublic accepts is
 * either added to the target list or copied over the existing target, and the method returns
 * whether anything changed.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    public partial class AlfaMMDesignManager
    {
        private bool MergeMultiConfigObject_External(IDefMultipleConfigurable srcDef, IDefMultipleConfigurable trgDef, System.Collections.IList trgArray)
        {
            // With no matching target, the source is added only if IsPublic accepts it.
            if (trgDef == null)
            {
                if (AlfaDesignLightInfoUtiliies.IsPublic(srcDef))
                {
                    trgArray.Add(srcDef);
                    return true;
                }
                else return false;
            }
            var cs = ms.SourceManager.MultipleConfigManager.FindConfigSet(srcDef);
            switch (trgDef.Accessibility)
            {
                // Local and Public targets are overwritten in the same way.
                case AlfaAccessibility.Local:
                case AlfaAccessibility.Public:
                    {
                        if (AlfaDesignLightInfoUtiliies.IsPublic(srcDef))
                        {
                            XmlSerializableUtils.CopyTo(srcDef, trgDef);
                            // Marks the target changed and refreshes its tech info after the copy.
                            trgDef.Changed = true;
                            trgDef.TechInfo.ChangeTechInfo();
                            return true;
                        }
                        return false;
                    }
            }
            // Any other target accessibility leaves the target unchanged.
            return false;
        }
    }
}
