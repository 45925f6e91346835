/*
 * Property-grid descriptors for class-model design objects: a class, its class key, its audit key
 * and the audit system key. Each derives from AlfaObjDescriptor and passes the base a grid, the
 * object being edited, a title and an assembly-qualified template type name. AlfaClassDescriptor
 * checks an edit first, hands it to base.ChangeMember, and only when that succeeds applies
 * dependent resets. It then calls EnableFields to recompute which members are editable, enabled or
 * visible, and marks the class and design manager as changed. The collection editors work in two
 * steps: GetObjectsForCollectionEditor fills attrArray with the current picks and returns every
 * candidate, and SetObjectsFromCollectionEditor turns the user's result back into the stored form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ZendeLin
{
    /// <summary>
    /// Descriptor for an AlfaClass; it keeps the class and the design manager so that edits can be
    /// checked against the whole model.
    /// </summary>
    public class AlfaClassDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Supplies the name, caption and table-name checks and receives the ClassChanged flag
        /// after each accepted edit.
        /// </summary>
        private readonly ClassModelDefs.AlfaClassModelDesignManager mmm;
         private readonly AlfaClass pClass;

        /// <summary>
        /// TechName is enabled only when bTechNameIntegrated is true, and EnableFields then sets
        /// the initial state of every dependent member from the class's current values.
        /// </summary>
        public AlfaClassDescriptor(IAlfaPropertyGrid aGrid, AlfaClass aClass, ClassModelDefs.AlfaClassModelDesignManager aMmm,
            bool bTechNameIntegrated)
            : base(aGrid, aClass, "Briritor Class", "ZendeLin.AlfaClassTemplate,ZendeLin")
        {
            mmm = aMmm;
            pClass = aClass;
            AlfaMemberDescriptor md = null;
            // FindMember returns null when the template has no such member, so the guard skips the
            // setting.
            md = FindMember("TechName");
            if (md != null)
            {
                md.IsEnabled = bTechNameIntegrated;
            }

            EnableFields();
        }

        /// <summary>
        /// For the two XML members, the text is read into throwaway arrays; the results are
        /// discarded, so the reads act only as a check of the XML text.
        /// </summary>
        public override void ValidateMember(AlfaMemberDescriptor md, object aVal)
        {
            base.ValidateMember(md, aVal);
            if (md.Name == "IntegrityInfoXml")
            {
                var oTest = new IntegrityInfoArray();
                oTest.ReadFromXml((string)aVal);
            }
            else if (md.Name == "StereotypesXml")
            {
                var oTest = new AlfaStereotypeArray();
                oTest.ReadFromXml((string)aVal);
            }
        }

        /// <summary>
        /// The checks run before base.ChangeMember, so a check that throws keeps the value from
        /// reaching the base.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            string sVal = pClass.Name;
            if (md.Name == "Name")
            {
                mmm.CheckClassName((string)aVal, pClass);
            }
            else if (md.Name == "TechName")
            {
                string sTableName = (string)aVal;
                // The table name is checked twice, first by name rules in mmm and then by a trial
                // against the model source for this class id.
                mmm.CheckClassTechName(sTableName);
                try
                {
                    mmm.ModelSource.TryClassTable(pClass.Id, sTableName);
                }
                catch(Exception e)
                {
                    // The message puts the table name and class name into the translated text and
                    // appends the database message on a new line.
                    throw new Exception(string.Format(Tr.Translate("{0} is not a valid table name for the class {1}. The database message:"), sTableName, pClass.Name) + "\r\n" + e.Message);
                }
            }
            else if (md.Name == "Caption")
            {
                mmm.CheckClassCaption((string)aVal);
            }

            // If the base rejects the value, the method returns false before any dependent reset
            // runs and before the changed flags are set.
            if (!(base.ChangeMember(md, aVal)))
            {
                return false;
            }

            if (md.Name == "EnableInstanceTranslation")
            {
                // Turning translation off rebuilds the per-property list from scratch: with three
                // properties from InitAutoTrProperties, the list ends with three entries, all with
                // AutoTranslate false.
                if (!pClass.EnableInstanceTranslation)
                {
                    pClass.IsInstanceAutoTranslatable = false;
                    pClass.PropertyAutomatedTranslation.Clear();
                    AlfaPropertyArray arr = pClass.InitAutoTrProperties();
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
                // A private class loses its anonymization list and a public class loses both
                // mandate flags, before EnableFields recomputes what can be edited.
                if (pClass.IsPrivate())
                {
                    pClass.PropertyAnonymization.Clear();
                }

                if (pClass.IsPublic())
                {
                    pClass.HasMandates = false;
                    pClass.CanChangeMandates = false;
                }

                EnableFields();

                // The warning is only a message; the accessibility change has already been applied
                // and is kept.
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
            else if (IsDesign && md.Name == "HasMandates" && pClass.IsProtected())
            {
                if (!(bool)aVal)
                {
                    pClass.CanChangeMandates = false;
                }
                EnableFields();
            }
            else if (IsDesign && md.Name == "EnableForDataCaptureTemplates" && pClass.IsProtected())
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
                // After new stereotype XML is accepted, view schemes are rescanned for stereotypes
                // that no longer exist on this class.
                ms.ViewManager.RescanViewSchemesForNotExistingStereotypes(pClass, IsDesignLight);
            }

            // Reached by every edit the base accepted, whatever the member.
            pClass.Changed = true;
            mmm.ClassChanged = true;

            return true;
        }

        /// <summary>
        /// Shows or hides, and enables or disables, the anonymization members together. When it
        /// disables them, it pushes false and an empty array through ChangeMember, so that method's
        /// own resets and its EnableFields call run as well.
        /// </summary>
        private void EnableAnon(bool bFlag)
        {
            AlfaMemberDescriptor md = FindMember("ShouldBeAnonymized");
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
        /// Derives every dependent member's state from the class and the design mode; it runs after
        /// construction and after each edit that can change these inputs.
        /// </summary>
        private void EnableFields()
        {
            // Full design mode allows mandates for any non-public class, while light design allows
            // them only when CanChangeMandates is set; a public class in full design mode gets
            // them disabled.
            bool bFlag = (IsDesign && !pClass.IsPublic()) || (IsDesignLight && pClass.CanChangeMandates);
            SetMemberEditable("HasMandates", bFlag);
            SetMemberEnabled("HasMandates", bFlag);
            // Same rule for data-capture templates: full design mode excludes private classes, and
            // light design depends on CanChangeDataCaptureBehavior.
            bFlag = (IsDesign && !pClass.IsPrivate()) || (IsDesignLight && pClass.CanChangeDataCaptureBehavior);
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

            // The anonymization flag needs a non-private class with a table, and the per-property
            // list also needs that flag to be set; e.g. a protected class with a table but the
            // flag off has the flag editable and the list hidden.
            bFlag = !pClass.IsPrivate() && pClass.HasTable;
            SetMemberEditable("ShouldBeAnonymized", bFlag);
            SetMemberEnabled("ShouldBeAnonymized", bFlag);

            bFlag = !pClass.IsPrivate() && pClass.HasTable && pClass.ShouldBeAnonymized;
            SetMemberEditable("PropertyAnonymization", bFlag);
            SetMemberEnabled("PropertyAnonymization", bFlag);
            SetMemberVisible("PropertyAnonymization", bFlag);

            bFlag = pClass.HasTable;
            SetMemberVisible("AllowDeleteClassTableContent", bFlag);
            SetMemberVisible("AllowDeleteAuditTableContent", bFlag);

            // For the class named ALFA_USERLOGIN_DETAIL, in any letter case, Audit stays editable
            // only while the current license mode is zero.
            if (string.Equals(pClass.Name, "ALFA_USERLOGIN_DETAIL", StringComparison.OrdinalIgnoreCase))
            {
                bFlag = AlfaRunTimeEnv.LicenseManager._CurrentLicMode != 0;
                SetMemberEditable("Audit", !bFlag);
                SetMemberEnabled("Audit", !bFlag);
            }

            // A single refresh at the end shows all the state changes above at once.
            grid.Refresh();
        }

        /// <summary>
        /// RightsPath offers a list of standard values, which GetMemberCollection builds.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "RightsPath")
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// The RightsPath list is not declared exclusive, unlike whatever the base decides for
        /// other members.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "RightsPath")
            {
                return false;
            }
            return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// Collects the persistent, non-static ReferenceArray properties, sorts them, then inserts
        /// an empty entry at index 0; e.g. Roles and Groups give "", Groups, Roles.
        /// </summary>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "RightsPath")
            {
                AlfaStrArray arr = new AlfaStrArray();
                try
                {
                    AlfaClass cls = (AlfaClass)BaseObject;
                    for (int i = 0; i < cls.GlobalProperties.Count; i++)
                    {
                        AlfaProperty p = cls.GlobalProperties[i];
                        if (p.Type == AlfaValueType.ReferenceArray && p.IsPersistent && !p.IsStatic)
                        {
                            arr.Add(p.Name);
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error while reading properties is only logged, and the names gathered so
                    // far are still returned.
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
        /// EssentialForUseCases is stored as one comma-separated string, so it is split to mark the
        /// current picks; the candidates are the native values of the SpecialDBUseCases enum.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            AlfaStrArray arr;
            if (pd.Name == "EssentialForUseCases")
            {
                arr = new AlfaStrArray(pClass.EssentialForUseCases, ',');
                for (int i = 0; i < arr.Count; i++)
                {
                    attrArray.Add(arr[i]);
                }
                AlfaEnum enm = ms.EnumManager.FindEnum("SpecialDBUseCases");
                AlfaStrArray retArr = new AlfaStrArray();  // full list of use cases
                foreach (AlfaEnumItem item in enm.Items)
                {
                    retArr.Add(item.NativeValue);
                }
                return retArr;
            }
            else if (pd.Name == "Capabilities")
            {
                // Capabilities is already a list, so its items are copied straight into the
                // current picks; the candidates come from the AlfaClassCapability enum, with an
                // empty entry first.
                for (int i = 0; i < pClass.Capabilities.Count; i++)
                {
                    attrArray.Add(pClass.Capabilities[i]);
                }
                AlfaStrArray retArr = new AlfaStrArray();  // full list of capabilities
                AlfaEnum enm = ms.EnumManager.FindEnum("AlfaClassCapability");
                if (enm != null)
                {
                    foreach (AlfaEnumItem item in enm.Items)
                    {
                        retArr.Add(item.NativeValue);
                    }
                }
                retArr.Insert(0, "");
                return retArr;
            }
            // Any other member has no candidates.
            return new AlfaStrArray();
        }

        /// <summary>
        /// Reverses GetObjectsForCollectionEditor: use cases are joined with commas (["A","B"]
        /// gives "A,B", no picks give ""), capabilities stay a list, and other members give null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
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
                AlfaStrArray arr = new AlfaStrArray();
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
    /// Descriptor for a class key; the owning class supplies the properties that can be picked as
    /// key parts.
    /// </summary>
    public class AlfaClassKeyDescriptor : AlfaObjDescriptor
    {
        private readonly ClassModelDefs.AlfaClassModelDesignManager mmm;
        private readonly AlfaClass owner;

        public AlfaClassKeyDescriptor(IAlfaPropertyGrid aGrid, AlfaClassKey aClassKey, AlfaClass aClass, ClassModelDefs.AlfaClassModelDesignManager aMmm)
            : base(aGrid, aClassKey, "Briritor Class Key", "ZendeLin.AlfaClassKeyTemplate,ZendeLin")
        {
            mmm = aMmm;
            owner = aClass;
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (!(base.ChangeMember(md, aVal)))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Accepts public or private and throws only for Protected.
        /// </summary>
        public void CheckAccessibility(AlfaAccessibility newAcs)
        {
            if (newAcs == AlfaAccessibility.Protected)
            {
                throw new Exception(Tr.Translate("Accessibility conflict") + ": " + Tr.Translate(
                    "The class key can only be public or private."));
            }
        }

        /// <summary>
        /// The candidate list is built from attrArray, so the current picks come first, then
        /// REFSTR, then each owner property that AlfaClassKey.IsKeyPropertyValid accepts, taken by
        /// Name; in light design only visible properties are offered.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "Properties")
            {
                AlfaStrArray arr = new AlfaStrArray(((AlfaClassKey)this.BaseObject).Properties, ',');
                for (int i = 0; i < arr.Count; i++)
                {
                    attrArray.Add(arr[i]);
                }

                AlfaStrArray retArr = new AlfaStrArray(attrArray); // full list of key props
                retArr.Adjoin("REFSTR");
                AlfaPropertyArray arrProp = owner.GlobalProperties;
                for(int i = 0; i < arrProp.Count; i++)
                {
                    AlfaProperty p = arrProp[i];
                    if (IsDesignLight && p.Visibility != Visibility.Visible)
                    {
                        continue;
                    }
                    if (AlfaClassKey.IsKeyPropertyValid(p))
                    {
                        retArr.Adjoin(p.Name);
                    }
                }
                return retArr;
            }
            return new AlfaStrArray();
        }

        /// <summary>
        /// Joins the chosen names with commas to form the stored Properties string.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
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

        /// <summary>
        /// The TechInfo member opens a nested IxviDexInfoDescriptor on the key's TechInfo; other
        /// members have no nested descriptor.
        /// </summary>
        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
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
    /// Uses only the base behavior with its own template; it has no editing rules of its own.
    /// </summary>
    public class AlfaAuditSystemKeyDescriptor : AlfaObjDescriptor
    {
        public AlfaAuditSystemKeyDescriptor(IAlfaPropertyGrid aGrid, AlfaAuditKey aKey)
            : base(aGrid, aKey, "Audit Table Key", "ZendeLin.AlfaAuditSystemKeyTemplate,ZendeLin")
        {
        }
    }

    /// <summary>
    /// Descriptor for an audit table key; unlike the class key, its candidates are column names.
    /// </summary>
    public class AlfaAuditKeyDescriptor : AlfaObjDescriptor
    {
        private readonly ClassModelDefs.AlfaClassModelDesignManager mmm;
        private readonly AlfaClass owner;

        public AlfaAuditKeyDescriptor(IAlfaPropertyGrid aGrid, AlfaAuditKey aKey, AlfaClass aClass, ClassModelDefs.AlfaClassModelDesignManager aMmm)
            : base(aGrid, aKey, "Audit Table Key", "ZendeLin.AlfaAuditKeyTemplate,ZendeLin")
        {
            mmm = aMmm;
            owner = aClass;
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (!(base.ChangeMember(md, aVal)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Places no limit on accessibility, so any value passes.
        /// </summary>
        public void CheckAccessibility(AlfaAccessibility newAcs)
        {
        }

        /// <summary>
        /// Candidates are the current picks, then REFSTR and the fixed audit columns, then valid
        /// owner properties by TechName with no visibility filter, so stored keys hold column names
        /// rather than property names.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "Properties")
            {
                AlfaStrArray arr = new AlfaStrArray(((AlfaClassKey)(AlfaAuditKey)this.BaseObject).Properties, ',');
                for (int i = 0; i < arr.Count; i++)
                {
                    attrArray.Add(arr[i]);
                }

                AlfaStrArray retArr = new AlfaStrArray(attrArray); // full list of key props
                retArr.Adjoin("REFSTR");
                retArr.Adjoin("AUDIT_TIME1");
                retArr.Adjoin("AUDIT_TIME2");
                retArr.Adjoin("AUDIT_USER");
                retArr.Adjoin("DELETE_USER");

                AlfaPropertyArray arrProp = owner.GlobalProperties;
                for(int i = 0; i < arrProp.Count; i++)
                {
                    AlfaProperty p = arrProp[i];
                    if (AlfaClassKey.IsKeyPropertyValid(p))
                    {
                        retArr.Adjoin(p.TechName);
                    }
                }
                return retArr;
            }
            return new AlfaStrArray();
        }

        /// <summary>
        /// Joins the chosen columns with commas in the same form as the class key.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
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


        /// <summary>
        /// Same TechInfo handling as the class key descriptor.
        /// </summary>
        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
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
