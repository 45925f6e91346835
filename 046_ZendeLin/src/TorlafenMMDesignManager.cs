/*
 * Merges an incoming configuration model source into the target model source this manager holds.
 * MergeConfigClassModel calls the per-kind merges for classes, enums, property groups and
 * cultures, and a class merge goes on into that class's properties, keys, audit keys, local
 * settings and operations. Most per-kind merges follow one pattern: look up a same-named target
 * item, record the source/target pair in a changes-info array, and pick an action from the
 * accessibility of both sides. Items are added (LeftOnly), replaced or merged (Different), or
 * refused (Error). Changed flags on items and on the class model manager mark what was touched.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ClassModelDefs;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static AlfaCore.AlfaMMUpdateObjectInfo;
using static AlfaCore.DefMultipleConfigManager;

namespace ZendeLin
{
    public partial class AlfaMMDesignManager
    {
        /// <summary>
        /// Torlafen class model manager.
        /// </summary>
        private AlfaClassModelDesignManager mmm;
        /// <summary>
        /// Torlafen translation manager.
        /// </summary>
        private AlfaTranslationManager trManager;
        /// <summary>
        /// Torlafen model source object.
        /// </summary>
        private AlfaModelSource ms;
        /// <summary>
        /// MM upload tracing media.
        /// </summary>
        private AlfaMMUpdateTracer tracer;
        /// <summary>
        /// General MM upload info.
        /// </summary>
        private AlfaMMUpdateInfo mmUpdateInfo;
        /// <summary>
        /// Returns the program tracer.
        /// </summary>
        public AlfaMMUpdateTracer Tracer
        {
            get { return tracer; }
            set { tracer = value; }
        }

        public AlfaMMUpdateInfo UpdateInfo
        {
            get { return mmUpdateInfo; }
            set { mmUpdateInfo = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenMMDesignManager"/> class.
        /// </summary>
        /// <param name="aMS"></param>
        /// <exception cref="TorlafenModelSourceException"></exception>
        public AlfaMMDesignManager(AlfaModelSource aMS)
        {
            // A null source is rejected before any field is set, so a constructed manager always
            // has a model source, class model manager, translation manager and tracer.
            if (aMS == null)
            {
                // The current call stack is captured as text so that the exception message shows
                // which caller passed the null source.
                StackTrace s = new StackTrace();

                throw new AlfaModelSourceException(AlfaError.MS_NOT_OPENED, $"ms is null, StackTrace : {s}");
            }
            ms = aMS;
            // Creating classes, enums, property groups and keys goes through this class model
            // manager. Most lookups in the merges go through ms directly, and MergePropGroups
            // looks up through ms.ClassModelManager.
            mmm = aMS.ExpandManager.ClassModelManager;
            trManager = new AlfaTranslationManager(ms);
            tracer = new AlfaMMUpdateTracer(ms);
        }

        /// <summary>
        /// Returns the Torlafen class model manager.
        /// </summary>
        public AlfaClassModelDesignManager MMManger
        {
            // This returns the same object as the mmm field, so calls through MMManger and calls
            // through mmm act on the same manager.
            get { return mmm; }
        }

        /// <summary>
        /// Returns TorlafenModelSource.
        /// </summary>
        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }


        /// <summary>
        /// Returns (changed, culture merge log). The sections are merged in a fixed order: classes,
        /// enums, property groups, then cultures. The flag turns true as soon as any section of the
        /// source is non-empty, even if the merge itself alters nothing. The log is empty unless
        /// cultures were merged. The changes-info arrays returned by the per-kind merges are not
        /// kept here.
        /// </summary>
        public Tuple<bool, string> MergeConfigClassModel(AlfaModelSource aSourceMS, bool bMergeMMCultures, AlfaMMUpdateObjectInfoArray updateObjectInfoArray = null, bool bValidateMaxNumProps = false)
        {
            string sCultureMgrLog = "";
            bool bChanged = false;

            // The optional update-object info and the property-count flag are used only by the
            // class merge.
            if (aSourceMS.Classes.Count > 0)
            {
                MergeConfigClasses(aSourceMS, updateObjectInfoArray, bValidateMaxNumProps);
                bChanged = true;
            }

            // A missing enum manager and an empty enum list are both treated as nothing to merge.
            if (aSourceMS.EnumManager != null && aSourceMS.EnumManager.Enums.Count > 0)
            {
                MergeConfigEnums(aSourceMS.EnumManager.Enums);
                bChanged = true;
            }

            if (aSourceMS.ClassModelManager != null)
            {
                // With the null-conditional, a null PropertyGroups gives a null count, and null >
                // 0 is false, so a null collection is skipped like an empty one.
                if (aSourceMS.ClassModelManager.PropertyGroups?.Count > 0)
                {
                    MergePropGroups(aSourceMS.ClassModelManager.PropertyGroups);
                    bChanged = true;
                }
            }

            // Cultures are merged only when the caller asks for it and the source has a culture
            // manager with at least one model or API culture.
            if (bMergeMMCultures && aSourceMS.MultiCultureManager != null)
            {
                if (aSourceMS.MultiCultureManager.MMCultures.Count > 0 || aSourceMS.MultiCultureManager.ApiCultures.Count > 0)
                {
                    // The target's culture manager merges the source cultures and returns a log
                    // text, which becomes the second item of the result.
                    sCultureMgrLog = ms.MultiCultureManager.Merge(aSourceMS.MultiCultureManager);

                    AlfaMMCulture defCulture = ms.MultiCultureManager.DefaultCulture;
                    // Swap is requested only when the default culture's config culture is 1033 and
                    // its base culture is neither 1033 nor the invariant culture's LCID. Example:
                    // base 1031 and config 1033 gives true. Base 1033 gives false, and so does any
                    // config other than 1033.
                    bool bSwapCultures = defCulture != null && defCulture.BaseCulture != 1033 && defCulture.BaseCulture != System.Globalization.CultureInfo.InvariantCulture.LCID && defCulture.ConfigCulture == 1033;
                    // The native culture is checked or created after the merge, so that it sees
                    // the merged default culture.
                    ms.MultiCultureManager.CheckCreateNativeCulture(bSwapCultures);

                    bChanged = true;
                }
            }
            return new Tuple<bool, string>(bChanged, sCultureMgrLog);
        }


        /// <summary>
        /// Walks the source classes in name order, creating, copying or merging each one into the
        /// target model. Returns one changes-info entry per source class. An entry whose branch
        /// sets no state keeps the state given by Add, which happens for a new class that is
        /// neither public nor protected.
        /// </summary>
        public AlfaMMObjectChangesInfoArray MergeConfigClasses(AlfaModelSource srcMS, AlfaMMUpdateObjectInfoArray updateObjectInfoArray = null, bool bValidateMaxNumProps = false)
        {
            AlfaMMObjectChangesInfoArray diffArray = new AlfaMMObjectChangesInfoArray(Tr.Translate("Classes"));

            // The sort is done in place, so the caller's source collection stays sorted by name
            // after this call.
            srcMS.Classes.SortByName();
            for (int iClass = 0; iClass < srcMS.Classes.Count; iClass++)
            {
                AlfaClass srcClass = srcMS.Classes[iClass];
                AlfaClass stndClass = ms.FindClassByName(srcClass.Name);

                // The entry is added before any branch runs, so every source class appears in the
                // result, including ones that end in Error.
                AlfaMMObjectChangesInfo diffObj = diffArray.Add(srcClass, stndClass, srcClass.Name);
                AlfaMMUpdateObjectInfo objInfo = null;
                // The update info is looked up by kind "Class" and the class name. Without an
                // array, objInfo stays null, which the replace test below treats like Replace
                // mode.
                if (updateObjectInfoArray != null )
                {
                    objInfo = updateObjectInfoArray.GetObjectInfo("Class", srcClass.Name);
                }

                AlfaStereotypeArray stndClassStereotypes = null;
                // A snapshot of the target's stereotypes is taken only when the class forbids
                // stereotype changes. The copy and merge steps below may overwrite them, and this
                // snapshot is written back afterwards.
                if (stndClass != null && stndClass.CanChangeStereotypes == false)
                {
                    stndClassStereotypes = new AlfaStereotypeArray();
                    stndClassStereotypes.AddRange(stndClass.Stereotypes);
                }


                // The class is absent from the target. Only public source classes are created.
                // Protected ones become errors, and other ones are left untouched.
                if (stndClass == null)
                {
                    if (srcClass.IsPublic())
                    {
                        // ParentNames is a comma-separated list, and only its first entry is used
                        // as the parent.
                        AlfaStrArray parentNamesList = new AlfaStrArray(srcClass.ParentNames, ',');
                        if (parentNamesList.Count == 0)
                        {
                            // An empty parent list gets SEMANTICCLASS both in the local list and
                            // on the source class, so the parent test below and the later
                            // CopyClass see the same parent.
                            parentNamesList.Add("SEMANTICCLASS"); // NOTE A patch when the root class has disappeared
                            srcClass.ParentNames = "SEMANTICCLASS"; // NOTE A patch when the root class has disappeared
                        }

                        // Example: with ParentNames "A,B" and A present in the target, a child of
                        // A is created. If A is absent from the target, a root class is created
                        // instead.
                        if (parentNamesList.Count > 0 && mmm.ModelSource.Classes.Contains(parentNamesList[0]))
                        {
                            stndClass = mmm.CreateChildClass(parentNamesList[0], srcClass.Name);
                        }
                        else
                        {
                            stndClass = mmm.CreateRootClass(srcClass.Name);
                        }

                        // The class shell is created first, and then the source content is copied
                        // into the target model.
                        mmm.CopyClass(srcClass);
                        diffObj.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        if (srcClass.IsProtected())
                        {
                            diffObj.State = AlfaMMObjectChangesInfo.States.Error;
                            diffObj.Comment = Tr.Translate("The protected class cannot be added from the configuration.");
                        }
                    }

                }
                else 
                {
                    // A private target class is never modified; it only yields an Error entry.
                    if (!stndClass.IsPrivate())
                    {
                        // The copy path is taken only when both sides are public and there is no
                        // update info or its mode is Replace. Example: both public with a mode
                        // other than Replace, or either side protected, leads to the
                        // member-by-member merge below.
                        if (!(stndClass.IsPublic() && srcClass.IsPublic() && (objInfo == null || objInfo.Mode == AlfaMMUpdateObjectInfo.Modes.Replace)))
                        {
                            CompareMMObjectAttributes(diffObj, true);
                            
                            // The stereotype snapshot is restored after the attribute step, so a
                            // class that forbids stereotype changes keeps its own stereotypes.
                            if (stndClassStereotypes != null)
                            {
                                stndClass.Stereotypes = stndClassStereotypes;
                            }

                            // Properties are merged only if the source class has public or
                            // protected ones. Keys, audit keys, local settings and operations are
                            // always merged, because each of those merges skips private items on
                            // its own.
                            if (srcClass.HasPublicProperties || srcClass.HasProtectedProperties)
                            {
                                MergeConfigProperties(stndClass, srcClass.Properties, objInfo, bValidateMaxNumProps);
                            }
                            MergeConfigClassKeys(stndClass, srcClass.Keys);
                            MergeConfigAuditKeys(stndClass, srcClass.AuditKeys);
                            MergeConfigPropertyLocalSettings(stndClass, srcClass.PropertyLocalSettings);
                            MergeConfigClassOperations(stndClass, srcClass.Operations);
                            diffObj.State = AlfaMMObjectChangesInfo.States.Different;
                            // Both the class flag and the model-wide class flag are set, so the
                            // model knows a class needs saving.
                            stndClass.Changed = true;
                            mmm.ClassChanged = true;
                        }
                        else
                        {
                            // Like the creation path, an empty parent list is patched to
                            // SEMANTICCLASS before copying, but only when that class exists in the
                            // target.
                            if (string.IsNullOrWhiteSpace(srcClass.ParentNames) && mmm.ModelSource.Classes.Contains("SEMANTICCLASS")) // NOTE A patch when the root class has disappeared
                            {
                                srcClass.ParentNames = "SEMANTICCLASS"; // NOTE A patch when the root class has disappeared
                            }
                            MMManger.CopyClass(srcClass);
                            if (stndClassStereotypes != null)
                            {
                                stndClass.Stereotypes = stndClassStereotypes;
                            }
                            diffObj.State = AlfaMMObjectChangesInfo.States.Different;
                        }

                    }
                    else
                    {
                        diffObj.State = AlfaMMObjectChangesInfo.States.Error;
                    }


                }

                // The source tech info is applied to every existing or created target class whose
                // entry is not Identical, and that includes entries in Error.
                if (stndClass != null && diffObj.State != AlfaMMObjectChangesInfo.States.Identical)
                {
                    stndClass.TechInfo.SetFromLatest(srcClass.TechInfo);
                }
            }
            return diffArray;
        }

        /// <summary>
        /// Merges source enums by name. Private source enums are skipped without an entry. A
        /// missing public enum is added as a copy, an enum that is public on both sides is
        /// replaced, and the remaining pairs get the source items.
        /// </summary>
        public AlfaMMObjectChangesInfoArray MergeConfigEnums(AlfaEnumArray cnfgEnums)
        {
            AlfaMMObjectChangesInfoArray diffEnums = new AlfaMMObjectChangesInfoArray();
            AlfaEnumManager stndEnumManager = ms.EnumManager;
            // The sort is done in place on the caller's enum array.
            cnfgEnums.Sort();

            for (int iEnum = 0; iEnum < cnfgEnums.Count; iEnum++)
            {
                AlfaEnum cnfgEnum = cnfgEnums[iEnum];

                if (cnfgEnum.IsPrivate)
                {
                    continue;
                }

                AlfaEnum stndEnum = stndEnumManager.FindEnum(cnfgEnum.Name);
                AlfaMMObjectChangesInfo diffEnum = diffEnums.Add(cnfgEnum, stndEnum, cnfgEnum.Name);
                if (stndEnum == null)
                {
                    if (cnfgEnum.IsPublic)
                    {
                        // The target gets a new enum built from the source, and the source object
                        // itself is not inserted.
                        stndEnum = new AlfaEnum(cnfgEnum);
                        stndEnum.Changed = true;

                        mmm.AddEnum(stndEnum);
                        mmm.EnumChanged = true;
                        diffEnum.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffEnum.State = AlfaMMObjectChangesInfo.States.Error;
                    }
                    // A missing target enum always ends the iteration here, whether the enum was
                    // added or marked as an error.
                    continue;
                }

                if (stndEnum.IsPrivate)
                {
                    diffEnum.State = AlfaMMObjectChangesInfo.States.Error;
                    continue;
                }

                if (stndEnum.IsPublic && cnfgEnum.IsPublic)
                {
                    stndEnum = new AlfaEnum(cnfgEnum);

                    // The old enum is deleted by name before the copy is added, so the target
                    // never holds two enums with the same name.
                    mmm.DeleteEnum(stndEnum.Name);
                    mmm.AddEnum(stndEnum);
                    stndEnum.Changed = true;
                    mmm.EnumChanged = true;
                    diffEnum.State = AlfaMMObjectChangesInfo.States.Different;
                    continue;
                }

                // This point is reached when at least one side is protected and neither side is
                // private. The attribute step runs, then the target's item list is replaced
                // wholesale by the source items and its tech info is updated.
                CompareMMObjectAttributes(diffEnum, true);
                stndEnum.Items.Clear();
                stndEnum.Items.AddRange(cnfgEnum.Items);
                stndEnum.TechInfo.SetFromLatest(cnfgEnum.TechInfo);
                mmm.EnumChanged = true;
            }
            return diffEnums;
        }

        /// <summary>
        /// Merges property groups by name, with the same accessibility rules as the enum merge,
        /// through a ForEach lambda.
        /// </summary>
        public AlfaMMObjectChangesInfoArray MergePropGroups(AlfaPropertyGroupArray anPropGrps)
        {
            AlfaMMObjectChangesInfoArray diffGroups = new AlfaMMObjectChangesInfoArray();
            AlfaClassModelManager stdClassModelMgr = ms.ClassModelManager;
            anPropGrps.Sort();

            anPropGrps.ForEach(item =>
            {
                if (item.IsPrivate())
                {
                    // Inside the ForEach lambda, return only ends the current item, so it acts
                    // like continue and the remaining groups are still processed.
                    return;
                }
                // The target group is looked up by name in the target model's class model manager.
                AlfaPropertyGroup stdPropGrp = stdClassModelMgr.FindbyPropGrpName(item.Name);
                AlfaMMObjectChangesInfo diffgrp = diffGroups.Add(item, stdPropGrp, item.Name);
                if (stdPropGrp == null)
                {
                    if (item.IsPublic())
                    {
                        stdPropGrp = new AlfaPropertyGroup(item);
                        stdPropGrp.Changed = true;

                        mmm.AddPropertyGroup(stdPropGrp);
                        mmm.EnumChanged = true;
                        diffgrp.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffgrp.State = AlfaMMObjectChangesInfo.States.Error;
                    }
                }
                else
                {
                    if (stdPropGrp.IsPrivate())
                    {
                        diffgrp.State = AlfaMMObjectChangesInfo.States.Error;
                    }
                    else if (stdPropGrp.IsPublic() && item.IsPublic())
                    {
                        stdPropGrp = new AlfaPropertyGroup(item);

                        // Delete before add keeps group names unique. The new group is a copy of
                        // the source, and PropertyGroupChanged marks the replacement.
                        mmm.DeletePropertyGroup(stdPropGrp.Name);
                        mmm.AddPropertyGroup(stdPropGrp);
                        stdPropGrp.Changed = true;
                        mmm.PropertyGroupChanged = true;

                        diffgrp.State = AlfaMMObjectChangesInfo.States.Different;
                    }
                    else
                    {
                        // In the mixed public/protected case, only the attribute step and the tech
                        // info update are applied to the existing group.
                        CompareMMObjectAttributes(diffgrp, true);
                        stdPropGrp.TechInfo.SetFromLatest(item.TechInfo);
                        mmm.EnumChanged = true;
                    }
                }
            });
            return diffGroups;
        }

        /// <summary>
        /// Merges a class's property local settings by Name. Every target entry that is not private
        /// ends up with the source settings and state Different.
        /// </summary>
        public AlfaMMObjectChangesInfoArray MergeConfigPropertyLocalSettings(AlfaClass stndClass, AlfaPropertyLocalSettingsArray configProps)
        {
            AlfaMMObjectChangesInfoArray diffLocSets = new AlfaMMObjectChangesInfoArray();
            for (int iLocSet = 0; iLocSet < configProps.Count; iLocSet++)
            {
                AlfaPropertyLocalSettings cnfgPropLocSet = configProps[iLocSet];

                if (cnfgPropLocSet.IsPrivate())
                {
                    continue;
                }

                // The match is the first target entry with the same Name. Duplicate names in the
                // target are not visited.
                AlfaPropertyLocalSettings stndPropLocSet = stndClass.PropertyLocalSettings.Find(p => p.Name == cnfgPropLocSet.Name);


                AlfaMMObjectChangesInfo diffLocSet = diffLocSets.Add(cnfgPropLocSet, stndPropLocSet, cnfgPropLocSet.Name);

                if (stndPropLocSet == null)
                {
                    if (!cnfgPropLocSet.IsPrivate())
                    {
                        // A new settings object is added to the class first and then filled from
                        // the source, so the stored object is never the source instance.
                        stndPropLocSet = new AlfaPropertyLocalSettings();
                        stndClass.PropertyLocalSettings.Add(stndPropLocSet);
                        stndPropLocSet.ReplaceSettingsFrom(cnfgPropLocSet);
                        stndClass.Changed = true;

                        diffLocSet.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                    }
                    continue;
                }

                // A private target entry keeps its settings and is only reported as Error.
                if (stndPropLocSet.IsPrivate())
                {
                    diffLocSet.State = AlfaMMObjectChangesInfo.States.Error;
                    continue;
                }

                if (stndPropLocSet.IsPublic() && cnfgPropLocSet.IsPublic())
                {
                    stndPropLocSet.ReplaceSettingsFrom(cnfgPropLocSet);
                    stndClass.Changed = true;
                    diffLocSet.State = AlfaMMObjectChangesInfo.States.Different;
                    continue;
                }
                stndPropLocSet.ReplaceSettingsFrom(cnfgPropLocSet);
                stndClass.Changed = true;
                diffLocSet.State = AlfaMMObjectChangesInfo.States.Different;
            }
            return diffLocSets;
        }

        /// <summary>
        /// Merges class keys by name. A missing public key is created through the manager and
        /// filled from the source. A key public on both sides is swapped for the source key. Other
        /// pairs get only the attribute step.
        /// </summary>
        public AlfaMMObjectChangesInfoArray MergeConfigClassKeys(AlfaClass stndClass, AlfaClassKeyArray configKeys)
        {
            AlfaMMObjectChangesInfoArray diffKeys = new AlfaMMObjectChangesInfoArray();
            for (int iClsKey = 0; iClsKey < configKeys.Count; iClsKey++)
            {
                AlfaClassKey cnfgClsKey = configKeys[iClsKey];

                if (cnfgClsKey.IsPrivate)
                {
                    continue;
                }

                AlfaClassKey stndClsKey = stndClass.Keys.Find(cnfgClsKey.Name);

                AlfaMMObjectChangesInfo diffKey = diffKeys.Add(cnfgClsKey, stndClsKey, cnfgClsKey.Name);

                if (stndClsKey == null)
                {
                    if (cnfgClsKey.IsPublic)
                    {
                        // CreateClassKey attaches the new key to the class, and Set then copies
                        // the source key's content into it.
                        stndClsKey = MMManger.CreateClassKey(stndClass);
                        stndClsKey.Set(cnfgClsKey);
                        stndClass.Changed = true;

                        diffKey.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffKey.State = AlfaMMObjectChangesInfo.States.Error;
                    }
                    continue;
                }

                if (stndClsKey.IsPrivate)
                {
                    diffKey.State = AlfaMMObjectChangesInfo.States.Error;
                    continue;
                }

                if (stndClsKey.IsPublic && cnfgClsKey.IsPublic)
                {
                    // The target key is removed and the source key object itself is added, so
                    // afterwards the class holds the source instance.
                    stndClass.Keys.Remove(stndClsKey);
                    stndClass.Keys.Add(cnfgClsKey);
                    stndClass.Changed = true;

                    diffKey.State = AlfaMMObjectChangesInfo.States.Different;
                    continue;
                }

                // Here at least one side is protected. Only the attribute step runs, and the class
                // Changed flag is not set.
                CompareMMObjectAttributes(diffKey, true);
            }
            return diffKeys;
        }

        /// <summary>
        /// Same flow as the class key merge but for audit keys, except that a pair with a protected
        /// side ends in Error instead of an attribute merge.
        /// </summary>
        public AlfaMMObjectChangesInfoArray MergeConfigAuditKeys(AlfaClass stndClass, AlfaAuditKeyArray configKeys)
        {
            AlfaMMObjectChangesInfoArray diffKeys = new AlfaMMObjectChangesInfoArray();
            for (int iClsKey = 0; iClsKey < configKeys.Count; iClsKey++)
            {
                AlfaAuditKey cnfgClsKey = configKeys[iClsKey];

                if (cnfgClsKey.IsPrivate)
                {
                    continue;
                }

                AlfaAuditKey stndClsKey = stndClass.AuditKeys.Find(cnfgClsKey.Name);

                AlfaMMObjectChangesInfo diffKey = diffKeys.Add(cnfgClsKey, stndClsKey, cnfgClsKey.Name);

                if (stndClsKey == null)
                {
                    if (cnfgClsKey.IsPublic)
                    {
                        stndClsKey = MMManger.CreateAuditKey(stndClass);
                        stndClsKey.Set(cnfgClsKey);
                        stndClass.Changed = true;

                        diffKey.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffKey.State = AlfaMMObjectChangesInfo.States.Error;
                    }
                    continue;
                }

                if (stndClsKey.IsPrivate)
                {
                    diffKey.State = AlfaMMObjectChangesInfo.States.Error;
                    continue;
                }

                if (stndClsKey.IsPublic && cnfgClsKey.IsPublic)
                {
                    stndClass.AuditKeys.Remove(stndClsKey);
                    stndClass.AuditKeys.Add(cnfgClsKey);
                    stndClass.Changed = true;

                    diffKey.State = AlfaMMObjectChangesInfo.States.Different;
                    continue;
                }

                diffKey.State = AlfaMMObjectChangesInfo.States.Error;

            }
            return diffKeys;
        }

        /// <summary>
        /// Returns false at the first existing audit key that KeysAreEqualInDatabase reports equal
        /// to srcKey, after marking the entry as Error with a message naming both keys and the
        /// class. A class with no audit keys always returns true.
        /// </summary>
        private bool CheckNewAuditKey(AlfaClass trgClass, AlfaMMObjectChangesInfo diffKey, AlfaAuditKey srcKey)
        {
            foreach (AlfaAuditKey key in trgClass.AuditKeys)
            {
                if (AlfaClassKey.KeysAreEqualInDatabase(srcKey, key))
                {
                    diffKey.State = AlfaMMObjectChangesInfo.States.Error;
                    diffKey.Comment = string.Format(Tr.Translate("The new audit key {0} duplicates content of the existing audit key {1} of the class {2}.."), srcKey.Name, key.Name, trgClass.Name);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Merges class operations, matched by operation type plus name. Additions and full
        /// replacements use fresh objects filled by XML-serializable copying. A protected target
        /// operation only takes on the source's Access value.
        /// </summary>
        public AlfaMMObjectChangesInfoArray MergeConfigClassOperations(AlfaClass stndClass, ClassOperations configOpers)
        {
            AlfaMMObjectChangesInfoArray diffOpers = new AlfaMMObjectChangesInfoArray();
            for (int iClsOper = 0; iClsOper < configOpers.Count; iClsOper++)
            {
                ClassOperation srcClsOp = configOpers[iClsOper];

                if (srcClsOp.IsPrivate())
                {
                    continue;
                }

                ClassOperation trgClsOper = stndClass.Operations.Find(srcClsOp.Type, srcClsOp.Name);
                // The entry is labelled with the operation type rather than its name, so two
                // operations of the same type share a label.
                AlfaMMObjectChangesInfo diffOper = diffOpers.Add(srcClsOp, trgClsOper, srcClsOp.Type.ToString());

                if (trgClsOper == null)
                {
                    if (srcClsOp.IsPublic())
                    {
                        trgClsOper = new ClassOperation();
                        // The new operation is filled by XML-serializable copying, so the source
                        // operation object is not shared with the target class.
                        XmlSerializableUtils.CopyTo(srcClsOp, trgClsOper);
                        stndClass.Operations.Add(trgClsOper);
                        stndClass.Changed = true;

                        diffOper.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                    }
                    else
                    {
                        diffOper.State = AlfaMMObjectChangesInfo.States.Error;
                    }
                    continue;
                }

                // The protected check comes before the private check. For a protected target only
                // Access is copied from the source, and every other member stays as it was.
                if (trgClsOper.IsProtected())
                {
                    trgClsOper.Access = srcClsOp.Access;
                    stndClass.Changed = true;
                    diffOper.State = AlfaMMObjectChangesInfo.States.Different;
                    continue;
                }

                if (trgClsOper.IsPrivate())
                {
                    diffOper.State = AlfaMMObjectChangesInfo.States.Error;
                    continue;
                }

                if (trgClsOper.IsPublic() && srcClsOp.IsPublic())
                {
                    // The old operation is removed before the fresh copy is added, so the class
                    // keeps one operation for this type and name.
                    stndClass.Operations.Remove(trgClsOper);
                    trgClsOper = new ClassOperation();
                    XmlSerializableUtils.CopyTo(srcClsOp, trgClsOper);
                    stndClass.Operations.Add(trgClsOper);
                    stndClass.Changed = true;

                    diffOper.State = AlfaMMObjectChangesInfo.States.Different;
                    continue;
                }

                // This is reached when the target is public and the source is not public, and the
                // pair is reported as Error.
                diffOper.State = AlfaMMObjectChangesInfo.States.Error;
            }
            return diffOpers;
        }

        /// <summary>
        /// Applies one view definition pair to a target list. The entry must already hold the
        /// source as LeftObject and the target, or null, as RightObject, and both must be
        /// AlfaObjectDef. With bSystem set, the source always replaces or joins the list. Otherwise
        /// the target's accessibility decides.
        /// </summary>
        private void MergeConfigViewObject(AlfaMMObjectChangesInfo diffObj, System.Collections.IList trgArray, bool bSystem, AlfaMMUpdateInfo.ConfigEnvironment cnfgEnv)
        {
            AlfaViewManager viewMgr = ms.ViewManager;
            AlfaObjectDef srcDef = (AlfaObjectDef)diffObj.LeftObject;
            AlfaObjectDef trgDef = (AlfaObjectDef)diffObj.RightObject;

            if (bSystem)
            {
                if (trgDef != null)
                {
                    trgArray.Remove(trgDef);
                    // The source takes over the old target's reference, so the definition that
                    // replaces it in the list keeps the same identity.
                    srcDef.Reference = trgDef.Reference;
                    srcDef.Changed = true;
                    diffObj.State = AlfaMMObjectChangesInfo.States.Different;
                }
                else 
                {
                    diffObj.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                }
                // In system mode the source is appended whether it replaced an old target or is
                // new.
                trgArray.Add(srcDef);
                return;
            }

            if (trgDef == null)
            {
                if (srcDef.IsPublic)
                {
                    trgArray.Add(srcDef);
                    diffObj.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                }
                else 
                {
                    diffObj.State = AlfaMMObjectChangesInfo.States.Error;
                }
                return;
            }

            // The switch has no case for other accessibility values such as Locked, and for those
            // the entry state is left as it was.
            switch (trgDef.Accessibility)
            {
                case AlfaAccessibility.Public:
                    {
                        if (srcDef.IsPublic)
                        {
                            trgArray.Remove(trgDef);
                            srcDef.Reference = trgDef.Reference;
                            srcDef.Changed = true;
                            trgArray.Add(srcDef);

                            diffObj.State = AlfaMMObjectChangesInfo.States.Different;

                            // This is called with the old target after it has been removed from
                            // the list, and the target's multi-configuration set is looked up from
                            // that object.
                            MergeMultipleWSConfigurations(trgDef, diffObj, cnfgEnv);
                        }
                        else
                        {
                            diffObj.State = AlfaMMObjectChangesInfo.States.Error;
                        }
                        break;
                    }

                case AlfaAccessibility.Protected:
                    {
                        if (srcDef.IsPublic || srcDef.IsProtected)
                        {

                            // The workspace configuration step runs before the attribute step. In
                            // an internal environment it can copy the active configuration into
                            // the source object, and that must be in place before attributes are
                            // read.
                            MergeMultipleWSConfigurations(trgDef, diffObj, cnfgEnv);
                            CompareMMObjectAttributes(diffObj, true);
                            if (trgDef is IIxviDexInfo)
                            {
                                ((IIxviDexInfo)trgDef).TechInfo.SetFromLatest(((IIxviDexInfo)srcDef).TechInfo);
                            }
                            // The protected target stays in the list, and the view manager is told
                            // the existing object has changed rather than being handed a new
                            // object.
                            viewMgr.ChangeObject(trgDef);
                            diffObj.State = AlfaMMObjectChangesInfo.States.Different;
                        }
                        else
                        {
                            diffObj.State = AlfaMMObjectChangesInfo.States.Error;
                        }
                        break;
                    }
                case AlfaAccessibility.Private:
                    {
                        diffObj.State = AlfaMMObjectChangesInfo.States.Error;
                        break;
                    }
            }
        }

        /// <summary>
        /// For a target with multiple configurations, reconciles its active configuration with the
        /// incoming source. An external source leaves the set with no active configuration. An
        /// internal source gets the active configuration copied onto it while keeping its own
        /// workspaces. Targets without multiple configurations, or without a config set, are left
        /// alone.
        /// </summary>
        private void MergeMultipleWSConfigurations(AlfaObjectDef trgDef, AlfaMMObjectChangesInfo diffObj, AlfaMMUpdateInfo.ConfigEnvironment srcConfigEnv)
        {
            if (!(trgDef is IDefMultipleConfigurable))
            {
                return;
            }

            IDefMultipleConfigurable souStndDef = (IDefMultipleConfigurable)trgDef;
            DefConfigSet stndDefConfigSet = ms.DefMultipleConfigManager.FindConfigSet(souStndDef);
            if (stndDefConfigSet != null)
            {
                // The source's workspace list is snapshotted first, because the configuration copy
                // below can overwrite the source tech info. The snapshot is written back
                // afterwards.
                AlfaStrArray workspaces = new AlfaStrArray();
                if (((IIxviDexInfo)diffObj.LeftObject).TechInfo.Workspaces != null && ((IIxviDexInfo)diffObj.LeftObject).TechInfo.Workspaces.Any())
                {
                    ((IIxviDexInfo)diffObj.LeftObject).TechInfo.Workspaces.ForEach(item =>
                    {
                        workspaces.Add(item);
                    });
                }

                // When the set asks to store the current definition, it is saved as the "Custom"
                // configuration before the active ID is read.
                if (stndDefConfigSet.StoreCurDef)
                {
                    ms.DefMultipleConfigManager.UpdateConfig(souStndDef, "Custom", null);
                }

                string stndDefConfigId = stndDefConfigSet.ActiveID;
                AlfaReference objRef = trgDef.Reference;
                // Nothing more happens when the active ID is blank or is "Custom", or when the set
                // has no configuration with that ID.
                if (!string.IsNullOrWhiteSpace(stndDefConfigId) && !stndDefConfigId.Equals("Custom"))
                {
                    if (stndDefConfigSet.Configurations.ContainsKey(stndDefConfigSet.ActiveID))
                    {

                        if (srcConfigEnv == AlfaMMUpdateInfo.ConfigEnvironment.External)
                        {
                            stndDefConfigSet.Changed = true;
                            stndDefConfigSet.Configurations[stndDefConfigId].Changed = true;
                            // For an external source the set and its active configuration are
                            // flagged as changed, and the active ID is cleared so that no stored
                            // configuration is marked active.
                            stndDefConfigSet.ActiveID = string.Empty;
                        }
                        else
                        {
                            XmlSerializableUtils.CopyTo(stndDefConfigSet.Configurations[stndDefConfigSet.ActiveID], (IAlfaXmlSerializable)diffObj.LeftObject);
                            ((IIxviDexInfo)diffObj.LeftObject).TechInfo.Workspaces = workspaces;
                        }
                        // The target's reference is captured before the branch and written back
                        // after it.
                        trgDef.Reference = objRef;
                    }
                }
            }
        }

        /// <summary>
        /// Merges one multi-configuration definition into a target list. Returns true when the
        /// source was added or the target was updated, and false for a private or locked target or
        /// a disallowed source.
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
                case AlfaAccessibility.Public:
                case AlfaAccessibility.Protected:
                    {
                        if (srcDef.IsPublic() || srcDef.IsProtected())
                        {
                            // Whether the target's active configuration is Custom is read before
                            // the configuration set is rebuilt, because the rebuild replaces the
                            // set that holds the active ID.
                            bool bActiveCustom = ms.SourceManager.MultipleConfigManager.IsActiveCustom(trgDef);
                            DefConfigSet defCnfgSet = ms.SourceManager.MultipleConfigManager.FindConfigSet(trgDef);
                            DefConfigSet aSrcDefConfigs = ms.SourceManager.MultipleConfigManager.FindConfigSet(srcDef);

                            // A new configuration set is built for the target and then filled by
                            // XML-serializable copying from the source's set.
                            defCnfgSet = new DefConfigSet(trgDef);
                            if (defCnfgSet != null)
                            {
                                XmlSerializableUtils.CopyTo(aSrcDefConfigs, defCnfgSet);
                            }

                            // The target's workspace list is cleared and refilled from the
                            // source's list, rather than being pointed at the same list.
                            trgDef.TechInfo.Workspaces.Clear();
                            trgDef.TechInfo.Workspaces.AddRange((srcDef).TechInfo.Workspaces);
                            // A target that was on Custom gets its backup configuration updated
                            // and Custom pinned as active. Any other target is updated from the
                            // set's active ID.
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
                        // A public or protected target with a source that is neither public nor
                        // protected breaks out here, and the method returns false.
                        break;
                    }
                case AlfaAccessibility.Locked:
                case AlfaAccessibility.Private:
                    {
                        return false;
                    }
            }
            return false;
        }

        /// <summary>
        /// Merges every configuration set of a source multi-configuration manager into the target
        /// model's manager. Returns false and does nothing when there are no licence workspaces, or
        /// when the source manager is missing or has no sets.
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
                // Each source set is handed to the target manager's MergeConfigSets, one after
                // another in list order.
                ms.DefMultipleConfigManager.MergeConfigSets(ansrcDefConfigs);
            });
            return true;
        }

    }

}
