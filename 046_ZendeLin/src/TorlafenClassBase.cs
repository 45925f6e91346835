using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using QuanoLix;
using QuanoLix.Interfaces;
using TorlafenCore;
using PrideRen;
namespace ZendeLin
{
    /// <summary>
    /// Grid descriptor for a class definition; it checks names against the model manager and keeps
    /// dependent fields in step with the class flags.
    /// </summary>
    public class TorlafenClassDescriptor : TorlafenObjDescriptor
    {
        private readonly ClassModelDefs.TorlafenClassModelDesignManager mmm;
         private readonly TorlafenClass pClass;

        /// <summary>
        /// bTechNameIntegrated decides only whether TechName can be edited; all other enabling is
        /// derived from the class state in EnableFields.
        /// </summary>
        public TorlafenClassDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClass aClass, ClassModelDefs.TorlafenClassModelDesignManager aMmm,
            bool bTechNameIntegrated)
            : base(aGrid, aClass, "Briritor Class", "ZendeLin.TorlafenClassTemplate,ZendeLin")
        {
            mmm = aMmm;
            pClass = aClass;
            TorlafenMemberDescriptor md = null;
            md = FindMember("TechName");
            if (md != null)
            {
                md.IsEnabled = bTechNameIntegrated;
            }

            EnableFields();
        }

        /// <summary>
        /// The parse results are thrown away: these calls only make malformed XML throw before the
        /// value is stored.
        /// </summary>
        public override void ValidateMember(TorlafenMemberDescriptor md, object aVal)
        {
            base.ValidateMember(md, aVal);
            if (md.Name == "IntegrityInfoXml")
            {
                var oTest = new IntegrityInfoArray();
                oTest.ReadFromXml((string)aVal);
            }
            else if (md.Name == "StereotypesXml")
            {
                var oTest = new TorlafenStereotypeArray();
                oTest.ReadFromXml((string)aVal);
            }
        }

        /// <summary>
        /// Checks run before base.ChangeMember so that a rejected name, table name or caption
        /// throws and is never written to the class.
        /// </summary>
        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            string sVal = pClass.Name;
            if (md.Name == "Name")
            {
                mmm.CheckClassName((string)aVal, pClass);
            }
            else if (md.Name == "TechName")
            {
                string sTableName = (string)aVal;
                mmm.CheckClassTechName(sTableName);
                // The database error is rewrapped so the user sees which table name failed for
                // which class, followed by the original message.
                try
                {
                    mmm.ModelSource.TryClassTable(pClass.Id, sTableName);
                }
                catch(Exception e)
                {
                    throw new Exception(string.Format(Tr.Translate("{0} is not a valid table name for the class {1}. The database message:"), sTableName, pClass.Name) + "\r\n" + e.Message);
                }
            }
            else if (md.Name == "Caption")
            {
                mmm.CheckClassCaption((string)aVal);
            }

            // Every handler below reads the class after the new value is applied, so it must run
            // after base.ChangeMember.
            if (!(base.ChangeMember(md, aVal)))
            {
                return false;
            }

            if (md.Name == "EnableInstanceTranslation")
            {
                // Turning instance translation off resets the per-property list to one entry per
                // translatable property, each with AutoTranslate false, instead of leaving it
                // empty.
                if (!pClass.EnableInstanceTranslation)
                {
                    pClass.IsInstanceAutoTranslatable = false;
                    pClass.PropertyAutomatedTranslation.Clear();
                    TorlafenPropertyArray arr = pClass.InitAutoTrProperties();
                    for (int i = 0; i < arr.Count; i++)
                    {
                        PropertyAutoTrInfo info = new PropertyAutoTrInfo();
                        info.PropName = arr[i].Name;
                        info.AutoTranslate = false;
                        pClass.PropertyAutomatedTranslation.Add(info);
                    }
                }

                EnableFields();
            }
            else if (md.Name == "Accessibility")
            {
                // A private class loses its anonymization entries, matching EnableFields, which
                // allows anonymization only for non-private classes.
                if (pClass.IsPrivate)
                {
                    pClass.PropertyAnonymization.Clear();
                }

                // Public classes never keep mandate settings; EnableFields then locks HasMandates
                // in design mode.
                if (pClass.IsPublic)
                {
                    pClass.HasMandates = false;
                    pClass.CanChangeMandates = false;
                }

                EnableFields();

                // This is only a warning; the accessibility change has already been applied.
                if (pClass.IsPrivate && (pClass.HasPublicProperties || pClass.HasProtectedProperties))
                {
                    this.grid.ShowMessage(Tr.Translate("Access to this class is more restricted than access to its properties."), MessageType.Warning);
                }
            }
            else if (md.Name == "HasTable")
            {
                if (!pClass.HasTable)
                {
                    pClass.PropertyAnonymization.Clear();
                }
                EnableFields();
            }
            else if (md.Name == "ShouldBeAnonymized")
            {
                if (!pClass.ShouldBeAnonymized)
                {
                    pClass.PropertyAnonymization.Clear();
                }
                EnableFields();
            }
            else if (IsDesign && md.Name == "HasMandates" && pClass.IsProtected)
            {
                if (!(bool)aVal)
                {
                    pClass.CanChangeMandates = false;
                }
                EnableFields();
            }
            else if (IsDesign && md.Name == "EnableForDataCaptureTemplates" && pClass.IsProtected)
            {
                if (!(bool)aVal)
                {
                    pClass.CanChangeDataCaptureBehavior = false;
                }
                EnableFields();
            }
            else if (md.Name == "CanChangeStereotypes")
            {
                EnableFields();
            }
            else if (md.Name == "StereotypesXml")
            {
                // Views that still name stereotypes removed by the new XML are rescanned.
                ms.ViewManager.RescanViewSchemesForNotExistingStereotypes(pClass, IsDesignLight);
            }

            // Reached only when the base change succeeded; it flags the class and the whole model
            // as changed.
            pClass.Changed = true;
            mmm.ClassChanged = true;

            return true;
        }

        /// <summary>
        /// Hiding the anonymization fields also resets their values through ChangeMember, so a
        /// hidden field never keeps stale data.
        /// </summary>
        private void EnableAnon(bool bFlag)
        {
            TorlafenMemberDescriptor md = FindMember("ShouldBeAnonymized");
            if (md != null)
            {
                SetMemberVisible("ShouldBeAnonymized", bFlag);
                md.IsEditable = bFlag;
                md.IsEnabled = bFlag;
                if (!md.IsEnabled)
                {
                    ChangeMember(md, false);
                }
            }
            md = FindMember("PropertyAnonymization");
            if (md != null)
            {
                md.IsEditable = bFlag;
                md.IsEnabled = bFlag;
                if (!md.IsEnabled)
                {
                    ChangeMember(md, new PropertyAnonymizationInfoArray());
                }
            }
        }

        /// <summary>
        /// Recomputes enabled, editable and visible state from the current class flags, so call it
        /// after any change to those flags.
        /// </summary>
        private void EnableFields()
        {
            // Full design mode follows accessibility; the light mode follows the class's own
            // CanChange flags.
            bool bFlag = (IsDesign && !pClass.IsPublic) || (IsDesignLight && pClass.CanChangeMandates);
            SetMemberEditable("HasMandates", bFlag);
            SetMemberEnabled("HasMandates", bFlag);
            bFlag = (IsDesign && !pClass.IsPrivate) || (IsDesignLight && pClass.CanChangeDataCaptureBehavior);
            SetMemberEditable("EnableForDataCaptureTemplates", bFlag);
            SetMemberEnabled("EnableForDataCaptureTemplates", bFlag);

            bFlag = IsDesign || pClass.CanChangeStereotypes;
            SetMemberEditable("StereotypesXml", bFlag);
            SetMemberEnabled("StereotypesXml", bFlag);

            bFlag = pClass.EnableInstanceTranslation;
            SetMemberEditable("IsInstanceAutoTranslatable", bFlag);
            SetMemberEnabled("IsInstanceAutoTranslatable", bFlag);
            SetMemberVisible("IsInstanceAutoTranslatable", bFlag);
            SetMemberEditable("PropertyAutomatedTranslation", bFlag);
            SetMemberEnabled("PropertyAutomatedTranslation", bFlag);
            SetMemberVisible("PropertyAutomatedTranslation", bFlag);

            bFlag = !pClass.IsPrivate && pClass.HasTable;
            SetMemberEditable("ShouldBeAnonymized", bFlag);
            SetMemberEnabled("ShouldBeAnonymized", bFlag);

            bFlag = !pClass.IsPrivate && pClass.HasTable && pClass.ShouldBeAnonymized;
            SetMemberEditable("PropertyAnonymization", bFlag);
            SetMemberEnabled("PropertyAnonymization", bFlag);
            SetMemberVisible("PropertyAnonymization", bFlag);

            bFlag = pClass.HasTable;
            SetMemberVisible("AllowDeleteClassTableContent", bFlag);
            SetMemberVisible("AllowDeleteAuditTableContent", bFlag);

            // Audit for the user login detail class can be edited only when the current licence
            // mode is 0.
            if (string.Equals(pClass.Name, "TORLAFEN_USERLOGIN_DETAIL", StringComparison.OrdinalIgnoreCase))
            {
                bFlag = TorlafenRunTimeEnv.LicenseManager._CurrentLicMode != 0;
                SetMemberEditable("Audit", !bFlag);
                SetMemberEnabled("Audit", !bFlag);
            }

            grid.Refresh();
        }

        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "RightsPath")
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if (md.Name == "RightsPath")
            {
                return false;
            }
            return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// RightsPath choices are the persistent, non-static class-reference-array properties,
        /// sorted, with a leading empty entry meaning no path.
        /// </summary>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "RightsPath")
            {
                TorlafenStrArray arr = new TorlafenStrArray();
                try
                {
                    TorlafenClass cls = (TorlafenClass)BaseObject;
                    for (int i = 0; i < cls.GlobalProperties.Count; i++)
                    {
                        TorlafenProperty p = cls.GlobalProperties[i];
                        if (p.Type == TorlafenValueType.TorlafenClassReferenceArray && p.IsPersistent && !p.IsStatic)
                        {
                            arr.Add(p.Name);
                        }
                    }
                }
                catch (Exception e)
                {
                    // If reading the properties fails, the error is logged and the list built so
                    // far is still returned.
                    LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                }

                arr.Sort();
                arr.Insert(0, "");
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(arr);
            }
            else
            {
                return base.GetMemberCollection(md);
            }
        }

        /// <summary>
        /// attrArray receives the current selection; the return value is the full list to choose
        /// from.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
        {
            TorlafenStrArray arr;
            if (pd.Name == "EssentialForUseCases")
            {
                // EssentialForUseCases is held as one comma-separated string, for example "A,B",
                // split into the items "A" and "B".
                arr = new TorlafenStrArray(pClass.EssentialForUseCases, ',');
                for (int i = 0; i < arr.Count; i++)
                {
                    attrArray.Add(arr[i]);
                }
                // Unlike Capabilities, no null check is made here, so the SpecialDBUseCases enum
                // must exist.
                TorlafenEnum enm = ms.EnumManager.FindEnum("SpecialDBUseCases");
                TorlafenStrArray retArr = new TorlafenStrArray();  // full list of use cases
                foreach (TorlafenEnumItem item in enm.Items)
                {
                    retArr.Add(item.NativeValue);
                }
                return retArr;
            }
            else if (pd.Name == "Capabilities")
            {
                for (int i = 0; i < pClass.Capabilities.Count; i++)
                {
                    attrArray.Add(pClass.Capabilities[i]);
                }
                TorlafenStrArray retArr = new TorlafenStrArray();  // full list of capabilities
                TorlafenEnum enm = ms.EnumManager.FindEnum("TorlafenClassCapability");
                if (enm != null)
                {
                    foreach (TorlafenEnumItem item in enm.Items)
                    {
                        retArr.Add(item.NativeValue);
                    }
                }
                retArr.Insert(0, "");
                return retArr;
            }
            return new TorlafenStrArray();
        }

        /// <summary>
        /// Inverse of the editor feed: EssentialForUseCases goes back to a comma-joined string,
        /// while Capabilities stays a string array.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "EssentialForUseCases")
            {
                string res = "";
                for (int i = 0; i < resArray.Count; i++)
                {
                    if (i > 0)
                    {
                        res += ",";
                    }
                    res += (string)resArray[i];
                }
                return res;
            }
            else if (pd.Name == "Capabilities")
            {
                TorlafenStrArray arr = new TorlafenStrArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    arr.Add(resArray[i] as string);
                }
                return arr;
            }
            return null;
        }
    }


    /// <summary>
    /// Grid descriptor for a class key; offered key properties are drawn from the owning class.
    /// </summary>
    public class TorlafenClassKeyDescriptor : TorlafenObjDescriptor
    {
        private readonly ClassModelDefs.TorlafenClassModelDesignManager mmm;
        private readonly TorlafenClass owner;

        public TorlafenClassKeyDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClassKey aClassKey, TorlafenClass aClass, ClassModelDefs.TorlafenClassModelDesignManager aMmm)
            : base(aGrid, aClassKey, "Briritor Class Key", "ZendeLin.TorlafenClassKeyTemplate,ZendeLin")
        {
            mmm = aMmm;
            owner = aClass;
        }

        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            if (!(base.ChangeMember(md, aVal)))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// A class key accepts only public or private; protected throws with a translated message.
        /// </summary>
        public void CheckAccessibility(TorlafenAccessibility newAcs)
        {
            if (newAcs == TorlafenAccessibility.Protected)
            {
                throw new Exception(Tr.Translate("Accessibility conflict") + ": " + Tr.Translate(
                    "The class key can only be public or private."));
            }
        }

        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "Properties")
            {
                TorlafenStrArray arr = new TorlafenStrArray(((TorlafenClassKey)this.BaseObject).Properties, ',');
                for (int i = 0; i < arr.Count; i++)
                {
                    attrArray.Add(arr[i]);
                }

                // The list starts from the current selection, and Adjoin presumably skips
                // duplicates, so existing entries stay even if no longer valid.
                TorlafenStrArray retArr = new TorlafenStrArray(attrArray); // full list of key props
                retArr.Adjoin("REFSTR");
                TorlafenPropertyArray arrProp = owner.GlobalProperties;
                for(int i = 0; i < arrProp.Count; i++)
                {
                    TorlafenProperty p = arrProp[i];
                    // In the light mode only public properties are offered as key members.
                    if (IsDesignLight && p.Visibility != Visibility.Public)
                    {
                        continue;
                    }
                    if (TorlafenClassKey.IsKeyPropertyValid(p))
                    {
                        retArr.Adjoin(p.Name);
                    }
                }
                return retArr;
            }
            return new TorlafenStrArray();
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "Properties")
            {
                string res = "";
                for (int i = 0; i < resArray.Count; i++)
                {
                    if (i > 0)
                    {
                        res += ",";
                    }
                    res += (string)resArray[i];
                }
                return res;
            }
            return null;
        }

        public override TorlafenObjDescriptor GetNextDescriptor(TorlafenDMemberAttribute attr)
        {
            if (attr.Getter == "TechInfo")
            {
                IIxviDexInfo obj = baseObject as IIxviDexInfo;
                return new IxviDexInfoDescriptor(grid, obj.TechInfo, false, false);
            }
            return null;
        }
    }

    /// <summary>
    /// Audit system key is shown through the template alone, with no custom logic.
    /// </summary>
    public class TorlafenAuditSystemKeyDescriptor : TorlafenObjDescriptor
    {
        public TorlafenAuditSystemKeyDescriptor(ITorlafenPropertyGrid aGrid, TorlafenAuditKey aKey)
            : base(aGrid, aKey, "Audit Table Key", "ZendeLin.TorlafenAuditSystemKeyTemplate,ZendeLin")
        {
        }
    }

    /// <summary>
    /// Like the class key, but it offers audit columns and uses property TechName instead of Name,
    /// since the key refers to audit table columns.
    /// </summary>
    public class TorlafenAuditKeyDescriptor : TorlafenObjDescriptor
    {
        private readonly ClassModelDefs.TorlafenClassModelDesignManager mmm;
        private readonly TorlafenClass owner;

        public TorlafenAuditKeyDescriptor(ITorlafenPropertyGrid aGrid, TorlafenAuditKey aKey, TorlafenClass aClass, ClassModelDefs.TorlafenClassModelDesignManager aMmm)
            : base(aGrid, aKey, "Audit Table Key", "ZendeLin.TorlafenAuditKeyTemplate,ZendeLin")
        {
            mmm = aMmm;
            owner = aClass;
        }

        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            if (!(base.ChangeMember(md, aVal)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any accessibility is accepted for audit keys.
        /// </summary>
        public void CheckAccessibility(TorlafenAccessibility newAcs)
        {
        }

        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "Properties")
            {
                TorlafenStrArray arr = new TorlafenStrArray(((TorlafenClassKey)(TorlafenAuditKey)this.BaseObject).Properties, ',');
                for (int i = 0; i < arr.Count; i++)
                {
                    attrArray.Add(arr[i]);
                }

                TorlafenStrArray retArr = new TorlafenStrArray(attrArray); // full list of key props
                retArr.Adjoin("REFSTR");
                retArr.Adjoin("AUDIT_TIME1");
                retArr.Adjoin("AUDIT_TIME2");
                retArr.Adjoin("AUDIT_USER");
                retArr.Adjoin("DELETE_USER");

                TorlafenPropertyArray arrProp = owner.GlobalProperties;
                for(int i = 0; i < arrProp.Count; i++)
                {
                    TorlafenProperty p = arrProp[i];
                    if (TorlafenClassKey.IsKeyPropertyValid(p))
                    {
                        retArr.Adjoin(p.TechName);
                    }
                }
                return retArr;
            }
            return new TorlafenStrArray();
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "Properties")
            {
                string res = "";
                for (int i = 0; i < resArray.Count; i++)
                {
                    if (i > 0)
                    {
                        res += ",";
                    }
                    res += (string)resArray[i];
                }
                return res;
            }
            return null;
        }


        public override TorlafenObjDescriptor GetNextDescriptor(TorlafenDMemberAttribute attr)
        {
            if (attr.Getter == "TechInfo")
            {
                IIxviDexInfo obj = baseObject as IIxviDexInfo;
                return new IxviDexInfoDescriptor(grid, obj.TechInfo, false, false);
            }
            return null;
        }

    }

}
