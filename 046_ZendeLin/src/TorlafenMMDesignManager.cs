using QuanoLix;
using TorlafenCore;
using TorlafenCore.ClassModelDefs;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static TorlafenCore.TorlafenMMUpdateObjectInfo;
using static TorlafenCore.DefMultipleConfigManager;

namespace ZendeLin
{
    public partial class TorlafenMMDesignManager
    {
        /// <summary>
        /// Torlafen class model manager.
        /// </summary>
        private TorlafenClassModelDesignManager mmm;
        /// <summary>
        /// Torlafen translation manager.
        /// </summary>
        private TorlafenTranslationManager trManager;
        /// <summary>
        /// Torlafen model source object.
        /// </summary>
        private TorlafenModelSource ms;
        /// <summary>
        /// MM upload tracing media.
        /// </summary>
        private TorlafenMMUpdateTracer tracer;
        /// <summary>
        /// General MM upload info.
        /// </summary>
        private TorlafenMMUpdateInfo mmUpdateInfo;
        /// <summary>
        /// Returns the program tracer.
        /// </summary>
        public TorlafenMMUpdateTracer Tracer
        {
            get { return tracer; }
            set { tracer = value; }
        }

        public TorlafenMMUpdateInfo UpdateInfo
        {
            get { return mmUpdateInfo; }
            set { mmUpdateInfo = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenMMDesignManager"/> class.
        /// </summary>
        /// <param name="aMS"></param>
        /// <exception cref="TorlafenModelSourceException"></exception>
        public TorlafenMMDesignManager(TorlafenModelSource aMS)
        {
            // A missing model source is reported with the current stack trace in the message.
            if (aMS == null)
            {
                StackTrace s = new StackTrace();

                throw new TorlafenModelSourceException(TorlafenModelSourceErrors.AMSNotInitialized, $"ms is null, StackTrace : {s}");
            }
            ms = aMS;
            // The class model manager is taken from the source's expand manager; all class edits
            // below go through it.
            mmm = aMS.ExpandManager.ClassModelManager;
            trManager = new TorlafenTranslationManager(ms);
            tracer = new TorlafenMMUpdateTracer(ms);
        }

        /// <summary>
        /// Returns the Torlafen class model manager.
        /// </summary>
        public TorlafenClassModelDesignManager MMManger
        {
            get { return mmm; }
        }

        /// <summary>
        /// Returns TorlafenModelSource.
        /// </summary>
        public TorlafenModelSource ModelSource
        {
            get { return ms; }
        }


        /// <summary>
        /// Merges each non-empty section of the source model into this model. Item1 is true when at
        /// least one section had content to merge, not when something actually differed. Item2
        /// holds the culture manager's merge log, or an empty string when cultures were not merged.
        /// </summary>
        public Tuple<bool, string> MergeConfigClassModel(TorlafenModelSource aSourceMS, bool bMergeMMCultures, TorlafenMMUpdateObjectInfoArray updateObjectInfoArray = null, bool bValidateMaxNumProps = false)
        {
            string sCultureMgrLog = "";
            bool bChanged = false;

            if (aSourceMS.Classes.Count > 0)
            {
                MergeConfigClasses(aSourceMS, updateObjectInfoArray, bValidateMaxNumProps);
                bChanged = true;
            }

            if (aSourceMS.EnumManager != null && aSourceMS.EnumManager.Enums.Count > 0)
            {
                MergeConfigEnums(aSourceMS.EnumManager.Enums);
                bChanged = true;
            }

            if (aSourceMS.ClassModelManager != null)
            {
                if (aSourceMS.ClassModelManager.PropertyGroups?.Count > 0)
                {
                    MergePropGroups(aSourceMS.ClassModelManager.PropertyGroups);
                    bChanged = true;
                }
            }

            if (bMergeMMCultures && aSourceMS.MultiCultureManager != null)
            {
                if (aSourceMS.MultiCultureManager.MMCultures.Count > 0 || aSourceMS.MultiCultureManager.ApiCultures.Count > 0)
                {
                    // Cultures merge only when the caller asks for it and the source has model or
                    // API cultures. The merged default culture is read afterwards, so it reflects
                    // the source.
                    sCultureMgrLog = ms.MultiCultureManager.Merge(aSourceMS.MultiCultureManager);

                    TorlafenMMCulture defCulture = ms.MultiCultureManager.DefaultCulture;
                    // Swap only when the merged default culture has a real base culture (neither
                    // LCID 1033 nor the invariant LCID) but is configured as 1033. A null default
                    // culture never swaps.
                    bool bSwapCultures = defCulture != null && defCulture.BaseCulture != 1033 && defCulture.BaseCulture != System.Globalization.CultureInfo.InvariantCulture.LCID && defCulture.ConfigCulture == 1033;
                    ms.MultiCultureManager.CheckCreateNativeCulture(bSwapCultures);

                    bChanged = true;
                }
            }
            return new Tuple<bool, string>(bChanged, sCultureMgrLog);
        }


        public TorlafenMMObjectChangesInfoArray MergeConfigClasses(TorlafenModelSource srcMS, TorlafenMMUpdateObjectInfoArray updateObjectInfoArray = null, bool bValidateMaxNumProps = false)
        {
            TorlafenMMObjectChangesInfoArray diffArray = new TorlafenMMObjectChangesInfoArray(Tr.Translate("Classes"));

            // Sorts the caller's collection in place, so classes are processed in name order.
            srcMS.Classes.SortByName();
            for (int iClass = 0; iClass < srcMS.Classes.Count; iClass++)
            {
                TorlafenClass srcClass = srcMS.Classes[iClass];
                TorlafenClass stndClass = ms.FindClassByName(srcClass.Name);

                TorlafenMMObjectChangesInfo diffObj = diffArray.Add(srcClass, stndClass, srcClass.Name);
                TorlafenMMUpdateObjectInfo objInfo = null;
                if (updateObjectInfoArray != null )
                {
                    objInfo = updateObjectInfoArray.GetObjectInfo("Class", srcClass.Name);
                }

                TorlafenStereotypeArray stndClassStereotypes = null;
                // Snapshot the stereotypes of a class that must keep them. Copying or comparing
                // attributes below may overwrite them, and they are put back afterwards.
                if (stndClass != null && stndClass.CanChangeStereotypes == false)
                {
                    stndClassStereotypes = new TorlafenStereotypeArray();
                    stndClassStereotypes.AddRange(stndClass.Stereotypes);
                }


                if (stndClass == null)
                {
                    if (srcClass.IsPublic)
                    {
                        TorlafenStrArray parentNamesList = new TorlafenStrArray(srcClass.ParentNames, ',');
                        if (parentNamesList.Count == 0)
                        {
                            // A public class with no parent is hung under SEMANTICCLASS. The
                            // source class is patched too, so the following CopyClass sees the
                            // same parent.
                            parentNamesList.Add("SEMANTICCLASS"); // NOTE A patch when the root class has disappeared
                            srcClass.ParentNames = "SEMANTICCLASS"; // NOTE A patch when the root class has disappeared
                        }

                        // Only the first parent name decides placement. An unknown parent makes
                        // the class a new root.
                        if (parentNamesList.Count > 0 && mmm.ModelSource.Classes.Contains(parentNamesList[0]))
                        {
                            stndClass = mmm.CreateChildClass(parentNamesList[0], srcClass.Name);
                        }
                        else
                        {
                            stndClass = mmm.CreateRootClass(srcClass.Name);
                        }

                        mmm.CopyClass(srcClass);
                        diffObj.State = TorlafenMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        // A new private class is skipped silently. A new protected one is refused
                        // and recorded as an error.
                        if (srcClass.IsProtected)
                        {
                            diffObj.State = TorlafenMMObjectChangesInfo.States.Error;
                            diffObj.Comment = Tr.Translate("The protected class cannot be added from the configuration.");
                        }
                    }

                }
                else 
                {
                    if (!stndClass.IsPrivate)
                    {
                        // Both sides public with no per-object instruction, or an explicit
                        // Overwrite: the config class replaces the standard one wholesale (else
                        // branch). Every other combination merges attribute by attribute and
                        // member by member.
                        if (!(stndClass.IsPublic && srcClass.IsPublic && (objInfo == null || objInfo.Mode == TorlafenMMUpdateObjectInfo.Modes.Overwrite)))
                        {
                            CompareMMObjectAttributes(diffObj, true);
                            
                            if (stndClassStereotypes != null)
                            {
                                stndClass.Stereotypes = stndClassStereotypes;
                            }

                            // Properties are merged only when the config class exposes public or
                            // protected ones. Keys, audit keys, local settings and operations are
                            // always visited, and each filters its own private items.
                            if (srcClass.HasPublicProperties || srcClass.HasProtectedProperties)
                            {
                                MergeConfigProperties(stndClass, srcClass.Properties, objInfo, bValidateMaxNumProps);
                            }
                            MergeConfigClassKeys(stndClass, srcClass.Keys);
                            MergeConfigAuditKeys(stndClass, srcClass.AuditKeys);
                            MergeConfigPropertyLocalSettings(stndClass, srcClass.PropertyLocalSettings);
                            MergeConfigClassOperations(stndClass, srcClass.Operations);
                            diffObj.State = TorlafenMMObjectChangesInfo.States.Different;
                            stndClass.Changed = true;
                            mmm.ClassChanged = true;
                        }
                        else
                        {
                            // Same root patch as for new classes, applied only when SEMANTICCLASS
                            // exists in this model.
                            if (string.IsNullOrWhiteSpace(srcClass.ParentNames) && mmm.ModelSource.Classes.Contains("SEMANTICCLASS")) // NOTE A patch when the root class has disappeared
                            {
                                srcClass.ParentNames = "SEMANTICCLASS"; // NOTE A patch when the root class has disappeared
                            }
                            MMManger.CopyClass(srcClass);
                            if (stndClassStereotypes != null)
                            {
                                stndClass.Stereotypes = stndClassStereotypes;
                            }
                            diffObj.State = TorlafenMMObjectChangesInfo.States.Different;
                        }

                    }
                    else
                    {
                        diffObj.State = TorlafenMMObjectChangesInfo.States.Error;
                    }


                }

                // TechInfo follows the source for every recorded state, including Error. It is
                // skipped when a new non-public class was never created.
                if (stndClass != null && diffObj.State != TorlafenMMObjectChangesInfo.States.Identical)
                {
                    stndClass.TechInfo.SetFromLatest(srcClass.TechInfo);
                }
            }
            return diffArray;
        }

        public TorlafenMMObjectChangesInfoArray MergeConfigEnums(TorlafenEnumArray cnfgEnums)
        {
            TorlafenMMObjectChangesInfoArray diffEnums = new TorlafenMMObjectChangesInfoArray();
            TorlafenEnumManager stndEnumManager = ms.EnumManager;
            cnfgEnums.Sort();

            for (int iEnum = 0; iEnum < cnfgEnums.Count; iEnum++)
            {
                TorlafenEnum cnfgEnum = cnfgEnums[iEnum];

                // Private config enums are dropped without a diff entry.
                if (cnfgEnum.IsPrivate)
                {
                    continue;
                }

                TorlafenEnum stndEnum = stndEnumManager.FindEnum(cnfgEnum.Name);
                TorlafenMMObjectChangesInfo diffEnum = diffEnums.Add(cnfgEnum, stndEnum, cnfgEnum.Name);
                if (stndEnum == null)
                {
                    if (cnfgEnum.IsPublic)
                    {
                        stndEnum = new TorlafenEnum(cnfgEnum);
                        stndEnum.Changed = true;

                        mmm.AddEnum(stndEnum);
                        mmm.EnumChanged = true;
                        diffEnum.State = TorlafenMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffEnum.State = TorlafenMMObjectChangesInfo.States.Error;
                    }
                    continue;
                }

                if (stndEnum.IsPrivate)
                {
                    diffEnum.State = TorlafenMMObjectChangesInfo.States.Error;
                    continue;
                }

                if (stndEnum.IsPublic && cnfgEnum.IsPublic)
                {
                    // The replacement is built from the config enum before the old one is deleted
                    // by name, so the name lookup in DeleteEnum targets the standard entry.
                    stndEnum = new TorlafenEnum(cnfgEnum);

                    mmm.DeleteEnum(stndEnum.Name);
                    mmm.AddEnum(stndEnum);
                    stndEnum.Changed = true;
                    mmm.EnumChanged = true;
                    diffEnum.State = TorlafenMMObjectChangesInfo.States.Different;
                    continue;
                }

                // A protected pair keeps the standard enum object and its attributes as compared.
                // Only its item list is replaced wholesale with the config items.
                CompareMMObjectAttributes(diffEnum, true);
                stndEnum.Items.Clear();
                stndEnum.Items.AddRange(cnfgEnum.Items);
                stndEnum.TechInfo.SetFromLatest(cnfgEnum.TechInfo);
                mmm.EnumChanged = true;
            }
            return diffEnums;
        }

        public TorlafenMMObjectChangesInfoArray MergePropGroups(TorlafenPropertyGroupArray anPropGrps)
        {
            TorlafenMMObjectChangesInfoArray diffGroups = new TorlafenMMObjectChangesInfoArray();
            TorlafenClassModelManager stdClassModelMgr = ms.ClassModelManager;
            anPropGrps.Sort();

            anPropGrps.ForEach(item =>
            {
                // Private config groups are dropped without a diff entry.
                if (item.IsPrivate())
                {
                    return;
                }
                TorlafenPropertyGroup stdPropGrp = stdClassModelMgr.FindbyPropGrpName(item.Name);
                TorlafenMMObjectChangesInfo diffgrp = diffGroups.Add(item, stdPropGrp, item.Name);
                if (stdPropGrp == null)
                {
                    if (item.IsPublic())
                    {
                        stdPropGrp = new TorlafenPropertyGroup(item);
                        stdPropGrp.Changed = true;

                        mmm.AddPropertyGroup(stdPropGrp);
                        mmm.EnumChanged = true;
                        diffgrp.State = TorlafenMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffgrp.State = TorlafenMMObjectChangesInfo.States.Error;
                    }
                }
                else
                {
                    if (stdPropGrp.IsPrivate())
                    {
                        diffgrp.State = TorlafenMMObjectChangesInfo.States.Error;
                    }
                    else if (stdPropGrp.IsPublic() && item.IsPublic())
                    {
                        // Public on both sides: the group is rebuilt from the config and swapped
                        // in by name.
                        stdPropGrp = new TorlafenPropertyGroup(item);

                        mmm.DeletePropertyGroup(stdPropGrp.Name);
                        mmm.AddPropertyGroup(stdPropGrp);
                        stdPropGrp.Changed = true;
                        mmm.PropertyGroupChanged = true;

                        diffgrp.State = TorlafenMMObjectChangesInfo.States.Different;
                    }
                    else
                    {
                        // Any other pair keeps the standard group and only compares attributes and
                        // takes the newer TechInfo.
                        CompareMMObjectAttributes(diffgrp, true);
                        stdPropGrp.TechInfo.SetFromLatest(item.TechInfo);
                        mmm.EnumChanged = true;
                    }
                }
            });
            return diffGroups;
        }

        public TorlafenMMObjectChangesInfoArray MergeConfigPropertyLocalSettings(TorlafenClass stndClass, TorlafenPropertyLocalSettingsArray configProps)
        {
            TorlafenMMObjectChangesInfoArray diffLocSets = new TorlafenMMObjectChangesInfoArray();
            for (int iLocSet = 0; iLocSet < configProps.Count; iLocSet++)
            {
                TorlafenPropertyLocalSettings cnfgPropLocSet = configProps[iLocSet];

                if (cnfgPropLocSet.IsPrivate())
                {
                    continue;
                }

                // Local settings are matched by exact, case-sensitive name.
                TorlafenPropertyLocalSettings stndPropLocSet = stndClass.PropertyLocalSettings.Find(p => p.Name == cnfgPropLocSet.Name);


                TorlafenMMObjectChangesInfo diffLocSet = diffLocSets.Add(cnfgPropLocSet, stndPropLocSet, cnfgPropLocSet.Name);

                if (stndPropLocSet == null)
                {
                    if (!cnfgPropLocSet.IsPrivate())
                    {
                        stndPropLocSet = new TorlafenPropertyLocalSettings();
                        stndClass.PropertyLocalSettings.Add(stndPropLocSet);
                        stndPropLocSet.ReplaceSettingsFrom(cnfgPropLocSet);
                        stndClass.Changed = true;

                        diffLocSet.State = TorlafenMMObjectChangesInfo.States.LeftOnly;
                    }
                    continue;
                }

                if (stndPropLocSet.IsPrivate())
                {
                    diffLocSet.State = TorlafenMMObjectChangesInfo.States.Error;
                    continue;
                }

                // Public and protected combinations both end in a full settings replacement. Only
                // a private standard entry is refused.
                if (stndPropLocSet.IsPublic() && cnfgPropLocSet.IsPublic())
                {
                    stndPropLocSet.ReplaceSettingsFrom(cnfgPropLocSet);
                    stndClass.Changed = true;
                    diffLocSet.State = TorlafenMMObjectChangesInfo.States.Different;
                    continue;
                }
                stndPropLocSet.ReplaceSettingsFrom(cnfgPropLocSet);
                stndClass.Changed = true;
                diffLocSet.State = TorlafenMMObjectChangesInfo.States.Different;
            }
            return diffLocSets;
        }

        public TorlafenMMObjectChangesInfoArray MergeConfigClassKeys(TorlafenClass stndClass, TorlafenClassKeyArray configKeys)
        {
            TorlafenMMObjectChangesInfoArray diffKeys = new TorlafenMMObjectChangesInfoArray();
            for (int iClsKey = 0; iClsKey < configKeys.Count; iClsKey++)
            {
                TorlafenClassKey cnfgClsKey = configKeys[iClsKey];

                if (cnfgClsKey.IsPrivate)
                {
                    continue;
                }

                // A new key is created through the manager and then filled from the config. A
                // replaced public key is the config instance itself, so it is shared with the
                // source model.
                TorlafenClassKey stndClsKey = stndClass.Keys.Find(cnfgClsKey.Name);

                TorlafenMMObjectChangesInfo diffKey = diffKeys.Add(cnfgClsKey, stndClsKey, cnfgClsKey.Name);

                if (stndClsKey == null)
                {
                    if (cnfgClsKey.IsPublic)
                    {
                        stndClsKey = MMManger.CreateClassKey(stndClass);
                        stndClsKey.Set(cnfgClsKey);
                        stndClass.Changed = true;

                        diffKey.State = TorlafenMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffKey.State = TorlafenMMObjectChangesInfo.States.Error;
                    }
                    continue;
                }

                if (stndClsKey.IsPrivate)
                {
                    diffKey.State = TorlafenMMObjectChangesInfo.States.Error;
                    continue;
                }

                if (stndClsKey.IsPublic && cnfgClsKey.IsPublic)
                {
                    // Remove before add so the class never holds two keys with the same name.
                    stndClass.Keys.Remove(stndClsKey);
                    stndClass.Keys.Add(cnfgClsKey);
                    stndClass.Changed = true;

                    diffKey.State = TorlafenMMObjectChangesInfo.States.Different;
                    continue;
                }

                // A protected pair is only compared; the standard key is kept.
                CompareMMObjectAttributes(diffKey, true);
            }
            return diffKeys;
        }

        public TorlafenMMObjectChangesInfoArray MergeConfigAuditKeys(TorlafenClass stndClass, TorlafenAuditKeyArray configKeys)
        {
            TorlafenMMObjectChangesInfoArray diffKeys = new TorlafenMMObjectChangesInfoArray();
            for (int iClsKey = 0; iClsKey < configKeys.Count; iClsKey++)
            {
                TorlafenAuditKey cnfgClsKey = configKeys[iClsKey];

                if (cnfgClsKey.IsPrivate)
                {
                    continue;
                }

                TorlafenAuditKey stndClsKey = stndClass.AuditKeys.Find(cnfgClsKey.Name);

                TorlafenMMObjectChangesInfo diffKey = diffKeys.Add(cnfgClsKey, stndClsKey, cnfgClsKey.Name);

                if (stndClsKey == null)
                {
                    if (cnfgClsKey.IsPublic)
                    {
                        stndClsKey = MMManger.CreateAuditKey(stndClass);
                        stndClsKey.Set(cnfgClsKey);
                        stndClass.Changed = true;

                        diffKey.State = TorlafenMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffKey.State = TorlafenMMObjectChangesInfo.States.Error;
                    }
                    continue;
                }

                if (stndClsKey.IsPrivate)
                {
                    diffKey.State = TorlafenMMObjectChangesInfo.States.Error;
                    continue;
                }

                if (stndClsKey.IsPublic && cnfgClsKey.IsPublic)
                {
                    stndClass.AuditKeys.Remove(stndClsKey);
                    stndClass.AuditKeys.Add(cnfgClsKey);
                    stndClass.Changed = true;

                    diffKey.State = TorlafenMMObjectChangesInfo.States.Different;
                    continue;
                }

                // Unlike class keys, an audit key pair with mixed or protected access is refused
                // as an error.
                diffKey.State = TorlafenMMObjectChangesInfo.States.Error;

            }
            return diffKeys;
        }

        /// <summary>
        /// Returns false at the first existing audit key that equals the new one in database terms.
        /// The diff entry gets Error and a comment naming both keys and the class.
        /// </summary>
        private bool CheckNewAuditKey(TorlafenClass trgClass, TorlafenMMObjectChangesInfo diffKey, TorlafenAuditKey srcKey)
        {
            foreach (TorlafenAuditKey key in trgClass.AuditKeys)
            {
                if (TorlafenClassKey.KeysAreEqualInDatabase(srcKey, key))
                {
                    diffKey.State = TorlafenMMObjectChangesInfo.States.Error;
                    diffKey.Comment = string.Format(Tr.Translate("The new audit key {0} duplicates content of the existing audit key {1} of the class {2}.."), srcKey.Name, key.Name, trgClass.Name);
                    return false;
                }
            }
            return true;
        }

        public TorlafenMMObjectChangesInfoArray MergeConfigClassOperations(TorlafenClass stndClass, ClassOperations configOpers)
        {
            TorlafenMMObjectChangesInfoArray diffOpers = new TorlafenMMObjectChangesInfoArray();
            for (int iClsOper = 0; iClsOper < configOpers.Count; iClsOper++)
            {
                ClassOperation srcClsOp = configOpers[iClsOper];

                if (srcClsOp.IsPrivate())
                {
                    continue;
                }

                // Operations are matched by type and name, but the diff entry is labelled by type
                // only. Two operations of one type therefore show the same label.
                ClassOperation trgClsOper = stndClass.Operations.Find(srcClsOp.Type, srcClsOp.Name);
                TorlafenMMObjectChangesInfo diffOper = diffOpers.Add(srcClsOp, trgClsOper, srcClsOp.Type.ToString());

                if (trgClsOper == null)
                {
                    if (srcClsOp.IsPublic())
                    {
                        trgClsOper = new ClassOperation();
                        XmlSerializableUtils.CopyTo(srcClsOp, trgClsOper);
                        stndClass.Operations.Add(trgClsOper);
                        stndClass.Changed = true;

                        diffOper.State = TorlafenMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffOper.State = TorlafenMMObjectChangesInfo.States.Error;
                    }
                    continue;
                }

                // A protected standard operation takes only the config's access level; its body
                // stays. This check runs before the private check.
                if (trgClsOper.IsProtected())
                {
                    trgClsOper.Access = srcClsOp.Access;
                    stndClass.Changed = true;
                    diffOper.State = TorlafenMMObjectChangesInfo.States.Different;
                    continue;
                }

                if (trgClsOper.IsPrivate())
                {
                    diffOper.State = TorlafenMMObjectChangesInfo.States.Error;
                    continue;
                }

                // Public on both sides: the standard operation is removed and a fresh serialized
                // copy of the config one is added.
                if (trgClsOper.IsPublic() && srcClsOp.IsPublic())
                {
                    stndClass.Operations.Remove(trgClsOper);
                    trgClsOper = new ClassOperation();
                    XmlSerializableUtils.CopyTo(srcClsOp, trgClsOper);
                    stndClass.Operations.Add(trgClsOper);
                    stndClass.Changed = true;

                    diffOper.State = TorlafenMMObjectChangesInfo.States.Different;
                    continue;
                }

                diffOper.State = TorlafenMMObjectChangesInfo.States.Error;
            }
            return diffOpers;
        }

        /// <summary>
        /// Applies one view definition diff to trgArray. System definitions replace the target
        /// regardless of access. Others follow public, protected and private rules.
        /// </summary>
        private void MergeConfigViewObject(TorlafenMMObjectChangesInfo diffObj, System.Collections.IList trgArray, bool bSystem, TorlafenMMUpdateInfo.ConfigEnvironment cnfgEnv)
        {
            TorlafenViewManager viewMgr = ms.ViewManager;
            TorlafenObjectDef srcDef = (TorlafenObjectDef)diffObj.LeftObject;
            TorlafenObjectDef trgDef = (TorlafenObjectDef)diffObj.RightObject;

            if (bSystem)
            {
                if (trgDef != null)
                {
                    trgArray.Remove(trgDef);
                    // The incoming definition takes over the standard Reference, so existing
                    // references to this definition stay valid after the swap.
                    srcDef.Reference = trgDef.Reference;
                    srcDef.Changed = true;
                    diffObj.State = TorlafenMMObjectChangesInfo.States.Different;
                }
                else 
                {
                    diffObj.State = TorlafenMMObjectChangesInfo.States.LeftOnly;
                }
                // Added for both the replace and the new case; the remove above prevents a
                // duplicate.
                trgArray.Add(srcDef);
                return;
            }

            if (trgDef == null)
            {
                if (srcDef.IsPublic)
                {
                    trgArray.Add(srcDef);
                    diffObj.State = TorlafenMMObjectChangesInfo.States.LeftOnly;
                }
                else 
                {
                    diffObj.State = TorlafenMMObjectChangesInfo.States.Error;
                }
                return;
            }

            switch (trgDef.Accessibility)
            {
                case TorlafenAccessibility.Public:
                    {
                        if (srcDef.IsPublic)
                        {
                            trgArray.Remove(trgDef);
                            srcDef.Reference = trgDef.Reference;
                            srcDef.Changed = true;
                            trgArray.Add(srcDef);

                            diffObj.State = TorlafenMMObjectChangesInfo.States.Different;

                            // Runs after the swap but still receives the old definition, whose
                            // config set is looked up.
                            MergeMultipleWSConfigurations(trgDef, diffObj, cnfgEnv);
                        }
                        else
                        {
                            diffObj.State = TorlafenMMObjectChangesInfo.States.Error;
                        }
                        break;
                    }

                case TorlafenAccessibility.Protected:
                    {
                        // A protected target keeps its object. Attributes are compared and the
                        // view manager is told the object changed; nothing is swapped in the
                        // array.
                        if (srcDef.IsPublic || srcDef.IsProtected)
                        {

                            MergeMultipleWSConfigurations(trgDef, diffObj, cnfgEnv);
                            CompareMMObjectAttributes(diffObj, true);
                            if (trgDef is IIxviDexInfo)
                            {
                                ((IIxviDexInfo)trgDef).TechInfo.SetFromLatest(((IIxviDexInfo)srcDef).TechInfo);
                            }
                            viewMgr.ChangeObject(trgDef);
                            diffObj.State = TorlafenMMObjectChangesInfo.States.Different;
                        }
                        else
                        {
                            diffObj.State = TorlafenMMObjectChangesInfo.States.Error;
                        }
                        break;
                    }
                case TorlafenAccessibility.Private:
                    {
                        diffObj.State = TorlafenMMObjectChangesInfo.States.Error;
                        break;
                    }
            }
        }

        /// <summary>
        /// Reconciles a multi-configurable definition with its stored config set. Definitions that
        /// are not multi-configurable, or have no set, are left alone.
        /// </summary>
        private void MergeMultipleWSConfigurations(TorlafenObjectDef trgDef, TorlafenMMObjectChangesInfo diffObj, TorlafenMMUpdateInfo.ConfigEnvironment srcConfigEnv)
        {
            if (!(trgDef is IDefMultipleConfigurable))
            {
                return;
            }

            IDefMultipleConfigurable souStndDef = (IDefMultipleConfigurable)trgDef;
            DefConfigSet stndDefConfigSet = ms.DefMultipleConfigManager.FindConfigSet(souStndDef);
            if (stndDefConfigSet != null)
            {
                // Workspaces are captured first because the CopyTo below overwrites the source
                // definition, TechInfo included.
                TorlafenStrArray workspaces = new TorlafenStrArray();
                if (((IIxviDexInfo)diffObj.LeftObject).TechInfo.Workspaces != null && ((IIxviDexInfo)diffObj.LeftObject).TechInfo.Workspaces.Any())
                {
                    ((IIxviDexInfo)diffObj.LeftObject).TechInfo.Workspaces.ForEach(item =>
                    {
                        workspaces.Add(item);
                    });
                }

                // Saves the current standard definition as the Custom configuration before
                // anything changes.
                if (stndDefConfigSet.StoreCurDef)
                {
                    ms.DefMultipleConfigManager.UpdateConfig(souStndDef, "Custom", null);
                }

                string stndDefConfigId = stndDefConfigSet.ActiveID;
                TorlafenReference objRef = trgDef.Reference;
                // Nothing more happens when no configuration is active, when Custom is active, or
                // when the active ID has no stored configuration.
                if (!string.IsNullOrWhiteSpace(stndDefConfigId) && !stndDefConfigId.Equals("Custom"))
                {
                    if (stndDefConfigSet.Configurations.ContainsKey(stndDefConfigSet.ActiveID))
                    {

                        // From an external environment the active configuration is marked changed
                        // and deactivated by clearing ActiveID. Otherwise the active configuration
                        // is copied onto the incoming definition and its workspaces restored.
                        if (srcConfigEnv == TorlafenMMUpdateInfo.ConfigEnvironment.External)
                        {
                            stndDefConfigSet.Changed = true;
                            stndDefConfigSet.Configurations[stndDefConfigId].Changed = true;
                            stndDefConfigSet.ActiveID = string.Empty;
                        }
                        else
                        {
                            XmlSerializableUtils.CopyTo(stndDefConfigSet.Configurations[stndDefConfigSet.ActiveID], diffObj.LeftObject);
                            ((IIxviDexInfo)diffObj.LeftObject).TechInfo.Workspaces = workspaces;
                        }
                        // The Reference is read before the copy and written back afterwards so it
                        // survives.
                        trgDef.Reference = objRef;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the source was added or merged into the target. It returns false for a
        /// non-public new source, a base or private target, or a private or base source.
        /// </summary>
        private bool MergeMultiConfigObject_Internal(IDefMultipleConfigurable srcDef, IDefMultipleConfigurable trgDef, System.Collections.IList trgArray)
        {
            if (trgDef == null)
            {
                if (srcDef.IsPublic())
                {
                    trgArray.Add(srcDef);
                    return true;
                }
                return false;
            }

            switch (trgDef.Accessibility)
            {
                case TorlafenAccessibility.Public:
                case TorlafenAccessibility.Protected:
                    {
                        if (srcDef.IsPublic() || srcDef.IsProtected())
                        {
                            // Custom activity is read before the config set is touched, so the
                            // choice between backup and update reflects the state before merging.
                            bool bActiveCustom = ms.SourceManager.MultipleConfigManager.IsActiveCustom(trgDef);
                            DefConfigSet defCnfgSet = ms.SourceManager.MultipleConfigManager.FindConfigSet(trgDef);
                            DefConfigSet aSrcDefConfigs = ms.SourceManager.MultipleConfigManager.FindConfigSet(srcDef);

                            defCnfgSet = new DefConfigSet(trgDef);
                            if (defCnfgSet != null)
                            {
                                XmlSerializableUtils.CopyTo(aSrcDefConfigs, defCnfgSet);
                            }

                            // Target workspaces are replaced by the source list, not merged.
                            trgDef.TechInfo.Workspaces.Clear();
                            trgDef.TechInfo.Workspaces.AddRange((srcDef).TechInfo.Workspaces);
                            if (bActiveCustom)
                            {
                                ms.SourceManager.MultipleConfigManager.UpdateBackupConfig(trgDef, false);
                                defCnfgSet.ActiveID = "Custom";
                            }
                            else
                            {
                                ms.SourceManager.MultipleConfigManager.UpdateConfig(trgDef, defCnfgSet.ActiveID, null);
                            }

                            trgDef.Changed = true;
                            trgDef.TechInfo.ChangeTechInfo();
                            return true;
                        }
                        break;
                    }
                case TorlafenAccessibility.Base:
                case TorlafenAccessibility.Private:
                    {
                        return false;
                    }
            }
            return false;
        }

        /// <summary>
        /// Merges every source config set, but only when the license has workspaces and the source
        /// manager has sets. It returns false without changes otherwise.
        /// </summary>
        private bool MergeMultiConfigDefinitions(DefMultipleConfigManager anSrcConfigMgr)
        {
            if (ms.LicenseManager == null ||
                ms.LicenseManager.ProductScopeManager == null ||
                ms.LicenseManager.ProductScopeManager.LicenseWorkspaces == null ||
                !ms.LicenseManager.ProductScopeManager.LicenseWorkspaces.Any() ||
                anSrcConfigMgr == null ||
                !anSrcConfigMgr.DefConfigSets.Any())
            {
                return false;
            }
            anSrcConfigMgr.DefConfigSets.ForEach(ansrcDefConfigs =>
            {
                ms.DefMultipleConfigManager.MergeConfigSets(ansrcDefConfigs);
            });
            return true;
        }

    }

}
