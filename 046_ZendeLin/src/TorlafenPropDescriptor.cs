/*
 * Builds the property-grid view of one class property in the class model designer. It shows or
 * hides the property's attributes according to its value type, checks edits before handing them to
 * the base descriptor, and supplies drop-down lists and string conversions. The constructor and
 * ChangeMember run the same chain of Enable* methods, so visibility is worked out again whenever
 * the type changes. Several of those methods also reset values that no longer apply, such as
 * TypeInfo, translation, encryption and rich text. ChangeMember checks first, applies through the
 * base, then marks the class changed, updates it through the design manager, and carries renames
 * into views and automated-translation settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.ComponentModel.Design;
using System.ComponentModel;
using PrideRen;
using QuanoLix;
using AlfaCore;
using AlfaCore.ClassModelDefs;

namespace ZendeLin
{
    /// <summary>
    /// Descriptor bound to one AlfaProperty of one AlfaClass. The property object is also the
    /// BaseObject the Enable* methods read and write, so alfaProp and BaseObject normally refer to
    /// the same instance.
    /// </summary>
    public class AlfaPropDescriptor : AlfaObjDescriptor
    {

        /// <summary>
        /// Members hidden in every mode. The constructor hides them after the Enable* chain, and
        /// none of the Enable* methods targets these names, so they are never shown again.
        /// </summary>
        private static readonly string[] _alwaysHiddenProperties = { "PartialTechName_DesignTime", "CalculationSQLQuery", "CustomValueTypeCalculatedClassProperty" };
        protected AlfaClass alfaClass;
        protected AlfaProperty alfaProp;
        /// <summary>
        /// Design manager used for name checks and class updates. When it is null, the constructor
        /// makes every member read-only.
        /// </summary>
        protected AlfaClassModelDesignManager mmm;
        /// <summary>
        /// Fixed list of the three access rights offered for AccessRight. It is returned through
        /// the virtual GetAvailableAccessRigts, so subclasses can offer a different list.
        /// </summary>
        private static readonly System.ComponentModel.TypeConverter.StandardValuesCollection _accessRights = new TypeConverter.StandardValuesCollection(new List<PropAccessRight>()
        {
                PropAccessRight.NoAccess,
                PropAccessRight.ReadAccess,
                PropAccessRight.WriteAccess
        });

        /// <summary>
        /// Read from ViewManager once at construction. Its Selectors feed the Selector drop-down.
        /// </summary>
        private readonly AlfaViewManager vm;

        /// <summary>
        /// Runs in a fixed order. First it hides design-only members and adjusts the TypeInfo
        /// description. Next it runs the type-driven Enable* chain, then hides the always-hidden
        /// members. Last, it locks every member if the property does not belong to the class or no
        /// manager was given.
        /// </summary>
        public AlfaPropDescriptor(IAlfaPropertyGrid aGrid, AlfaClass aClass, AlfaProperty aProp, AlfaClassModelDesignManager aMmm, string caption, string assemblyQualifiedTemplateTypeName)
            : base(aGrid, aProp, caption, assemblyQualifiedTemplateTypeName)
        {
            vm = ms.ViewManager;
            mmm = aMmm;
            alfaClass = aClass;
            alfaProp = aProp;
            if (IsDesign)
            {
                // In design mode CustomValueType is never shown, whatever the type.
                SetMemberVisible("CustomValueType", false);
            }
            AlfaValueType tp;
            // For public properties the TypeInfo help text is replaced. Both the descriptor and
            // its attribute get the same translated text, so every reader of the description sees
            // the new wording.
            if (alfaProp.IsPublic)
            {
                AlfaMemberDescriptor md;
                md = FindMember("TypeInfo");
                if (md != null)
    		    {
                    ((AlfaObjPropDescriptor)md).ChangeDescription(Tr.Translate("Select the object classes that the reference should be made to. This attribute should only be defined with the help of Briritor BD GmbH."));
                    md.MemberAttribute.Description = Tr.Translate("Select the object classes that the reference should be made to. This attribute should only be defined with the help of Briritor BD GmbH.");
    		    }
            }

            // Each Enable* call sets visibility from the current type and may clear values the
            // type cannot hold. ChangeMember repeats the same chain after a type change.
            tp = aProp.Type;
            EnableTypeInfo(tp);
            EnableEnumInfo(tp);
            EnablePrecision(tp);
            EnableSize(tp);
            EnableIntegrity(tp);
            EnableReferenceSuport(tp);
            EnableBackReference(tp);
            EnableTranslatable(tp);
            EnableEncrypted();
            EnableSearchable(tp);
            EnableDefaultValue(tp);
            EnableValidator(tp);
            EnableCounterStart(tp);
            EnableIsRichText(aProp);
            EnablePropGroupInfo(tp);
            EnableRangeAsAQL(tp);
            EnableSelectorDefinition(tp);
            // Local settings are offered only for inherited properties, meaning not own to this
            // class, and only when the property is not calculated.
            SetMemberVisible("PropertyLocalSettings_DesignTime", !alfaClass.IsOwnProperty(aProp.Name) && !aProp.IsCalculated);
            // Must come after the Enable* chain so that none of those calls can leave these
            // members visible.
            SetMemberVisible(_alwaysHiddenProperties, false);
            // A property that is not yet part of the class, or a descriptor without a design
            // manager, is shown read-only. Every AlfaMemberDescriptor is disabled and made
            // non-editable; the cast assumes each one is an AlfaObjPropDescriptor.
            if (!alfaClass.Properties.Contains(aProp.Name) || mmm == null)
            {
                for (int i=0; i <Members.Count; i++)
                {
                    PropertyDescriptor gg = Members[i];
                    if (gg is AlfaMemberDescriptor)
                    {
                        ((AlfaObjPropDescriptor)(AlfaMemberDescriptor)gg).IsEnabled = false;
                        ((AlfaObjPropDescriptor)(AlfaMemberDescriptor)gg).IsEditable = false;
                    }
                }
            }    
        }

        /// <summary>
        /// Uses the default caption and the AlfaPropertyTemplate type as the member template.
        /// </summary>
        public AlfaPropDescriptor(IAlfaPropertyGrid aGrid, AlfaClass aClass, AlfaProperty aProp, AlfaClassModelDesignManager aMmm)
            : this(aGrid, aClass, aProp, aMmm, "Briritor Class Property", "ZendeLin.AlfaPropertyTemplate,ZendeLin")
        {
        }

        /// <summary>
        /// Builds the child descriptor used when a nested member is expanded.
        /// PropertyLocalSettings_DesignTime and TechInfo get dedicated descriptors; every other
        /// member gets whatever the base supplies.
        /// </summary>
        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            AlfaObjDescriptor res = null;

            res = base.GetNextDescriptor(attr);

                switch (attr.Getter) {
                    case "PropertyLocalSettings_DesignTime":
                        // The local settings object is read through reflection on the property's
                        // runtime type. If no such getter exists, the descriptor from the base is
                        // kept. The class for the settings descriptor is found through the
                        // settings' ClassName.
                        AlfaProperty aProperty = baseObject as AlfaProperty;
                        PropertyInfo pi = aProperty.GetType().GetProperty(attr.Getter);
                        if (pi != null)
                        {
                            AlfaPropertyLocalSettings lc = pi.GetGetMethod().Invoke(aProperty, null) as AlfaPropertyLocalSettings;
                            AlfaClass tempCls = ms.FindClassByName(lc.ClassName);
                            res = new AlfaPropertyLocalSettingsDescriptor(
                                grid, tempCls, aProperty, lc);
                        }
                        break;
                    case "TechInfo":
                    {
                        AlfaMemberDescriptor md = FindMember("PropertyLocalSettings_DesignTime");
                        // After the negation in the next call, the last argument is true only when
                        // the PropertyLocalSettings_DesignTime member exists and is visible.
                        bool propLocalSettingsVisible = md == null || !((AlfaObjPropDescriptor)md).Visible;
                        AlfaProperty aProperty_adapted = baseObject as AlfaProperty;
                        res = new IxviDexInfoDescriptor(grid,aProperty_adapted.TechInfo, false, !propLocalSettingsVisible);
                    }
                        break;
                    default:
                        res = base.GetNextDescriptor(attr);
                        break;
                }

            return res;
        }

        protected override string GetAssemblyClass()
        {
            return alfaClass.AssemblyClass;
        }

        protected override string GetAssemblyName()
        {
            return alfaClass.AssemblyName;
        }

        /// <summary>
        /// Applies only to a shadow ReferenceArray that has a back reference. It walks the current
        /// TypeInfo classes in order and skips names that resolve to no class. At the first class
        /// whose global properties contain backReference, it accepts if that property is not a
        /// ReferenceArray or has ref support. A ReferenceArray without ref support throws. Example:
        /// TypeInfo [A, B], where A lacks the name and B holds a ReferenceArray with HasRefSupport
        /// false; the call throws.
        /// </summary>
        void ValidateShadowBackReference(bool bIsShadow, string backReference, AlfaValueType aPropType)
        {
            if (bIsShadow && !string.IsNullOrEmpty(backReference) && aPropType == AlfaValueType.ReferenceArray)
            {
                AlfaProperty pp = null;
                for (int i = 0; i < alfaProp.TypeInfo.Count; i++)
                {
                    string className = alfaProp.TypeInfo[i];
                    AlfaClass cls = ms.FindClassByName(className);
                    if (cls != null)
                    {
                        pp = cls.GlobalProperties.Find(backReference);
                        if (pp != null)
                        {
                            if (pp.Type != AlfaValueType.ReferenceArray || pp.HasRefSupport)
                            {
                                break;
                            }
                            else
                            {
                                throw new AlfaException(Tr.Translate(AlfaError.DESIGN_PROPGRID_INVALID_BACK_REFERENCE));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty query passes. Otherwise the SQL is parsed and every parameter name is checked
        /// with its first character dropped. A parameter named BASE in any casing, such as ":Base",
        /// is rejected.
        /// </summary>
        internal static void ValidateNativeQuery(string sqlText, AlfaModelSource modelSource)
        {
            if (string.IsNullOrEmpty(sqlText))
                return;

            // check params:
            NativeSqlParser nativeSqlParser = new NativeSqlParser(modelSource);
            nativeSqlParser.Parse(sqlText, true);
            var prmList = nativeSqlParser.GetParams().Cast<NativeSqlParam>().Select(prm => prm.Name);
            foreach (string prmName in prmList)
            {
                if (String.Equals("BASE", prmName.Substring(1), StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new AlfaException(Tr.Translate(AlfaError.DESIGN_PROPGRID_BASE_PARAMETER_NOT_SUPPORTED));
                }
            }
        }

        /// <summary>
        /// Same BASE-parameter rule as ValidateNativeQuery, applied to an AQL query. The query is
        /// built by the parser that AlfaSqlParser.GetParser chooses for the text. Any error from
        /// parsing or building the query propagates to the caller.
        /// </summary>
        internal static void ValidateAQLQuery(string aqlText, AlfaModelSource modelSource)
        {
            if (string.IsNullOrEmpty(aqlText))
                return;

            var parser = AlfaSqlParser.GetParser(aqlText, modelSource);
            var q = parser.CreateQuery(aqlText);

            AlfaStrArray prmNames = new AlfaStrArray();
            q.GetParameterNames(prmNames);
            if (prmNames.Any(pn => "BASE".Equals(pn.Substring(1), StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new AlfaException(Tr.Translate(AlfaError.DESIGN_PROPGRID_BASE_PARAMETER_NOT_SUPPORTED));
            }
        }

        /// <summary>
        /// Outside design mode only visible selectors are kept. When both the property and a
        /// selector have class entries, the selector stays only if one of its entries' parsed class
        /// names (Item1) appears in TypeInfo. Selectors without entries, and every selector for a
        /// property without TypeInfo, are kept. Example: TypeInfo [Order] with selector entries
        /// [Customer] drops that selector.
        /// </summary>
        internal static StandardValuesCollection GetAvailableSelectorNames(AlfaClass cls, AlfaProperty prop, IEnumerable<AlfaSelectorDef> allSelectors, Boolean isDesign)
        {
            var allSelectorNames = new AlfaStrArray();
            var typeInfos = prop.TypeInfo;
            var hasTypeInfos = typeInfos.Any();
            foreach (var selDef in allSelectors.Where(selDef => isDesign || selDef.Visibility == Visibility.Visible))
            {
                var addSelName = true;
                if (hasTypeInfos && selDef.ClassEntries.Any())
                {
                    //use selector only if has compatible type info
                    addSelName = selDef.ClassEntries.Select(cle => AlfaClass.ParseClassName(cle.ClassName).Item1).Any(clName => typeInfos.Contains(clName));
                }
                if (addSelName)
                {
                    allSelectorNames.Add(selDef.Name);
                }
            }
            // Names are sorted first and the empty string is then put at index 0. The blank choice
            // always heads the list and lets the user clear the selector.
            allSelectorNames.Sort();
            allSelectorNames.AddAt(string.Empty, 0);
            return new StandardValuesCollection(allSelectorNames as System.Collections.ICollection);
        }

        /// <summary>
        /// First the manager checks the technical name against the class. Then the model source is
        /// asked to try a field with this name, the property's type and its size. Any failure is
        /// rethrown as a plain Exception whose text names the column and property and adds the
        /// database message. Subclasses may override this check.
        /// </summary>
        protected virtual void ValidateTechName(string techName)
        {
            mmm.CheckPropertyTechName(alfaClass, alfaProp.Name, techName);
            try
            {
                string columns = "";
                mmm.ModelSource.TryPropertyField(techName, alfaProp.Type, alfaProp.Size, ref columns);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(Tr.Translate("{0} is not a valid column name for the property '{1}'. The database message:"), techName, alfaProp.Name) + "\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Checks run per member name and may throw before anything changes. base.ChangeMember then
        /// applies the value; when it returns false, nothing else happens and the class is not
        /// marked changed. After that, type-dependent visibility is refreshed, the class is flagged
        /// and updated, and a rename is carried into views and the auto-translation list.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            string oldName = alfaProp.Name;    // memory old name
            // Captured before the base applies the value, because RefreshClassAutoTransProperties
            // compares the state before and after the change.
            bool oldAutoTranslatable = alfaClass.EnableInstanceTranslation && alfaProp.DataTranslation == AlfaProperty.DataTranslatableOption.ManualAndAutomated;

            if (md.Name == "Name")
            {
                mmm.CheckPropertyName(alfaClass, (String) aVal);
                // Public properties must also keep a unique name across the class hierarchy.
                if (alfaProp.Accessibility == AlfaAccessibility.Public)
                    mmm.CheckPublicPropertyInHierarchy(alfaClass, (String) aVal);
            }
            if (md.Name == "TechName")
            {
                string techName = (string)aVal;
                ValidateTechName(techName);
            }
            // The editor delivers a comma-separated string. Each part must exactly match an
            // existing property group name (case-sensitive), or the change throws. Duplicates are
            // then removed and the array replaces the string. Example: "A,B,A" becomes [A, B].
            if (md.Name == "Group")
            {
                if (aVal is string aStr)
                {
                    AlfaPropertyGroupArray gg = ms.ClassModelManager.PropertyGroups;
                    var parts = new AlfaStrArray(aStr, ",");
                    for(int i = 0; i < parts.Count; i++)
                    {
                        AlfaPropertyGroup gr = gg.Find(p => String.Equals(p.Name, parts[i]));
                        if (gr == null)
                        {
                            throw new AlfaException(string.Format(Tr.Translate(AlfaError.MM_INVALID_PROPERTY_GROUP), parts[i]));
                        }
                    }
                    parts.RemoveDuplications();
                    aVal = parts;
                }
            }
            if (md.Name == "Caption")
            {
                mmm.CheckPropertyCaption(alfaClass, (String)aVal, alfaProp.Name);
            }
            if (md.Name == "Size")
            {
                // The cast assumes an int value. 1 and 1999 are both accepted; 0 or 2000 throws.
                int size = (int)aVal;
                if (size < 1 || size > 1999)
                    throw new Exception(Tr.Translate("The property size must be in the range from 1 to 1999."));
            }

            // Only a warning: a non-private property on a private class is still accepted.
            if (md.Name == "Accessibility"
                    && ((AlfaAccessibility)aVal) != AlfaAccessibility.Private
                    && alfaClass.IsPrivate)
            {
                grid.ShowMessage(Tr.Translate("Access to this class is more restricted than access to its properties."), MessageType.Warning);
            }
            // Turning data translation on limits the technical name to 25 characters, or 23 when
            // the property has effective rich text. New columns are counted per data culture: one
            // set when rich text is on, and one more set when translation was off before. Example:
            // 3 data cultures, rich text, previously None gives 6 new columns, which together with
            // the current count must not exceed the table maximum.
            if (md.Name == "DataTranslation" && ((AlfaProperty.DataTranslatableOption)aVal) != AlfaProperty.DataTranslatableOption.None)
            {
                int maxNameLength = 25;
                string errStr = Tr.Translate("Technical name {0} is too long for property enabled for data translation.");
                int newColumns = 0;
                if (alfaClass.GetEffectiveHasRichText(alfaProp))
                {
                    maxNameLength -= 2;
                    errStr = Tr.Translate("Technical name {0} is too long for property enabled for data translation and rich text.");
                    newColumns += ms.MultiCultureManager.DataCultures.Count;
                }
                if (alfaProp.TechName.Length > maxNameLength)
                {
                    throw new AlfaException(AlfaError.AE_NAME_TOO_LONG,
                        string.Format(errStr, alfaProp.TechName) + "\r\n" + string.Format(Tr.Translate("{0} characters are allowed"), maxNameLength));
                }
                if (alfaProp.DataTranslation == AlfaProperty.DataTranslatableOption.None || !alfaClass.EnableInstanceTranslation)
                {
                    newColumns += ms.MultiCultureManager.DataCultures.Count;
                }
                if (alfaClass.CalculateDBColumns(ms,false) + newColumns > AlfaClass.GetMaxNumDBColumns(ms))
                {
                    throw new AlfaException(string.Format(Tr.Translate("The number of DB columns for class {0} exceeds the number of DB columns permissible for a DB table."), alfaClass.Name));
                }
            }
            // Turning rich text on limits the technical name to 27 characters, or 23 when the
            // property is data-translated in a class with instance translation. One column is
            // added, plus one per data culture when translated. Example: 4 cultures and translated
            // gives 5 new columns checked against the table maximum.
            if (md.Name == "HasRichText" && (Boolean)aVal)
            {
                int maxNameLength = 27;
                String errStr = Tr.Translate("Technical name {0} is too long for property enabled for rich text.");
                if (alfaClass.EnableInstanceTranslation && alfaProp.DataTranslation != AlfaProperty.DataTranslatableOption.None)
                {
                    maxNameLength -= 4;
                    errStr = Tr.Translate("Technical name {0} is too long for property enabled for data translation and rich text.");
                }
                if (alfaProp.TechName.Length > maxNameLength)
                {
                    throw new AlfaException(AlfaError.AE_NAME_TOO_LONG,
                        string.Format(errStr, alfaProp.TechName) + "\r\n" + string.Format(Tr.Translate("{0} characters are allowed"), maxNameLength));
                }
                int newColumns = 1;
                if (alfaClass.EnableInstanceTranslation && alfaProp.DataTranslation != AlfaProperty.DataTranslatableOption.None)
                {
                    newColumns += ms.MultiCultureManager.DataCultures.Count;
                }
                if (alfaClass.CalculateDBColumns(ms,false) + newColumns > AlfaClass.GetMaxNumDBColumns(ms))
                {
                    throw new AlfaException(string.Format(Tr.Translate("The number of DB columns for class {0} exceeds the number of DB columns permissible for a DB table."), alfaClass.Name));
                }
            }
            // BackReference, IsShadow and Type all run the same shadow check. Each passes its new
            // value in its own argument and the property's current values for the other two.
            if (md.Name == "BackReference")
            {
                string newBackRef = (string)aVal;
                ValidateShadowBackReference(alfaProp.IsShadow, newBackRef, alfaProp.Type); 
            }
            if (md.Name == "IsShadow")
            {
                bool newIsShadow = (bool)aVal;
                ValidateShadowBackReference(newIsShadow, alfaProp.BackReference, alfaProp.Type); 
            }
            if (md.Name == "Type")
            {
                AlfaValueType newAlfaPropType = (AlfaValueType)aVal;
                ValidateShadowBackReference(alfaProp.IsShadow, alfaProp.BackReference, newAlfaPropType); 
            }
            // The AQL query is checked for a BASE parameter, and the native range query is
            // cleared.
            if (md.Name == "RangeAsBriritorQuery")
            {
                string aql = (string)aVal;
                ValidateAQLQuery(aql, ms);
                ((AlfaProperty)BaseObject).RangeAsNativeQuery = string.Empty; // only one should be filled in
            }
            // The native SQL query is checked for a BASE parameter, and the AQL range query is
            // cleared.
            if (md.Name == "RangeAsNativeQuery")
            {
                string sqlText = (string)aVal;
                ValidateNativeQuery(sqlText, ms);
                ((AlfaProperty)BaseObject).RangeAsBriritorQuery = string.Empty; // only one should be filled in
            }
            // Keeps only names that are in GetAllSelectableClasses, in the order the editor gave
            // them. Unknown names are dropped without an error. An empty string becomes an empty
            // array, and a non-string value passes to the base unchanged.
            if (md.Name == "SelectableClasses")
            {
                string selClassNames = aVal as string;    // editor returns comma separated names
                if (selClassNames != null)
                {
                    AlfaStrArray realChanged = new AlfaStrArray();
                    if (selClassNames != string.Empty)
                    {
                        foreach (string newCustClass in selClassNames.Split(",")
                                                                     .Intersect(GetAllSelectableClasses()))
                        {
                            realChanged.Add(newCustClass);
                        }
                    }
                    aVal = realChanged;
                }
            }
            if (!base.ChangeMember(md, aVal))
                return false;
            // A new type or custom value type reruns the whole Enable* chain, clears the default
            // value and refreshes the grid.
            if (md.Name == "Type" || md.Name == "CustomValueType" || md.Name == "CustomValueTypeCalculatedClassProperty")
            {
                AlfaProperty aProp = (AlfaProperty)BaseObject;
                AlfaValueType tp = aProp.Type;
                EnableTypeInfo(tp);
                EnableEnumInfo(tp);
                EnablePrecision(tp);
                EnableSize(tp);
                EnableIntegrity(tp);
                EnableReferenceSuport(tp);
                EnableBackReference(tp);
                EnableTranslatable(tp);
                EnableEncrypted();
                EnableSearchable(tp);
                EnableDefaultValue(tp);
                EnableValidator(tp);
                EnableCounterStart(tp);
                EnableIsRichText(aProp);
                EnablePropGroupInfo(tp);
                EnableRangeAsAQL(tp);
                EnableSelectorDefinition(tp);
                ResetDefaultValue();
                grid.Refresh();
            }
            // IsEncrypted depends on the translation setting, so its visibility is recomputed. The
            // class's automated-translation list is then brought in line with the new option.
            if (md.Name == "DataTranslation")
            {
                EnableEncrypted();
                RefreshClassAutoTransProperties(oldAutoTranslatable);
                grid.Refresh();
            }

            // Runs after every accepted change: the class is flagged and handed to the design
            // manager.
            alfaClass.Changed = true;
            mmm.UpdateClass(alfaClass);
            // Only a real rename reaches here. The property is renamed in the views, and its
            // automated-translation entry is moved from the old name to the new one.
            if (md.Name == "Name" && oldName != (string)aVal) // name changed
            {
                // rename in views.classes:
                mmm.ModelSource.ViewManager.RenameProperty(alfaClass.Name, oldName, (string)aVal);
                RefreshClassAutoTransProperties(oldAutoTranslatable, oldName);
            }
            return true;
        }

        /// <summary>
        /// TypeInfo is shown only for Reference and ReferenceArray. For any other type the list of
        /// referenced classes is emptied, so a stale TypeInfo never survives a type change.
        /// </summary>
        protected void EnableTypeInfo(AlfaValueType aType)
        {
            AlfaProperty aProp = (AlfaProperty)BaseObject;
            AlfaMemberDescriptor md = FindMember("TypeInfo");
            if (md != null)
            {
                if (aType == AlfaValueType.Reference || aType == AlfaValueType.ReferenceArray)
                {
                    ((AlfaObjPropDescriptor)md).Visible = true;
                    if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible)
                        RescanMemberForDesignLight(md);
                }
                else
                {
                    aProp.TypeInfo.Clear();
                    ((AlfaObjPropDescriptor)md).Visible = false;
                }
            }
        }

        protected void EnableEnumInfo( AlfaValueType aType )
        {
            AlfaMemberDescriptor md = FindMember("EnumInfo");
            if ( md != null )
            {
                ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.EnumSet || aType == AlfaValueType.Enum
                    || aType != AlfaValueType.Real;
                if ( IsDesignLight && ((AlfaObjPropDescriptor)md).Visible ) RescanMemberForDesignLight(md);
            }
        }

        /// <summary>
        /// RangeAsBriritorQuery is shown only for types that
        /// AlfaProperty.IsRerefenceKindPropertyType accepts. In design-light mode it is then
        /// rescanned.
        /// </summary>
        protected void EnableRangeAsAQL(AlfaValueType aType)
        {
            var md = FindMember("RangeAsBriritorQuery");
            if (md != null)
            {
                var maybeVisible = AlfaProperty.IsRerefenceKindPropertyType(aType);
                (md as AlfaObjPropDescriptor).Visible = maybeVisible;
                if (IsDesignLight & maybeVisible)
                {
                    RescanMemberForDesignLight(md);
                }
            }
        }

        /// <summary>
        /// Selector follows the same reference-kind rule as the range query.
        /// </summary>
        protected void EnableSelectorDefinition(AlfaValueType aType)
        {
            var md = FindMember("Selector");
            if (md != null)
            {
                var showSelDef = AlfaProperty.IsRerefenceKindPropertyType(aType);
                (md as AlfaObjPropDescriptor).Visible = showSelDef;
                if (IsDesignLight && showSelDef)
                {
                    RescanMemberForDesignLight(md);
                }
            }
        }


        /// <summary>
        /// Group is always shown, whatever the type.
        /// </summary>
        protected void EnablePropGroupInfo(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("Group");
            if (md != null)
            {
                (md as AlfaObjPropDescriptor).Visible = true;
                if (IsDesignLight && (md as AlfaObjPropDescriptor).Visible) RescanMemberForDesignLight(md);
            }
        }

        /// <summary>
        /// Precision is shown only for Real and Currency.
        /// </summary>
        protected void EnablePrecision(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("Precision");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.Real || aType == AlfaValueType.Currency;
                if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);
            }
        }

        /// <summary>
        /// Size is shown only for String, matching the range check in ChangeMember.
        /// </summary>
        protected void EnableSize(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("Size");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.String;
                if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);
            }
        }

        /// <summary>
        /// IsIntegrity is always hidden outside design mode. In design mode it is shown only for
        /// Reference and ReferenceArray. Unlike most Enable* methods, it does no design-light
        /// rescan.
        /// </summary>
        protected void EnableIntegrity(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("IsIntegrity");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible = false;
                if (IsDesign)
                    ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.Reference || aType == AlfaValueType.ReferenceArray;
            }
        }


        /// <summary>
        /// HasRefSupport is shown only for a ReferenceArray that is not a shadow. The shadow flag
        /// is read from the property, not passed in.
        /// </summary>
        protected void EnableReferenceSuport(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("HasRefSupport");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.ReferenceArray && !alfaProp.IsShadow;
            }
        }

        protected void EnableBackReference(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("BackReference");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.ReferenceArray || aType == AlfaValueType.Reference && !alfaProp.IsShadow;
                if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);
            }
            md = FindMember("IsShadow");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.ReferenceArray;
                if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);
            }
        }

        /// <summary>
        /// Both translation settings apply only to String and Bindata. For other types
        /// TranslatableMM is set to false and DataTranslation to None before hiding, so no hidden
        /// translation setting stays active.
        /// </summary>
        protected void EnableTranslatable(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("TranslatableMM");
            if (md != null)
            {
                AlfaProperty aProp = (AlfaProperty)BaseObject;
                if (aType == AlfaValueType.String || aType == AlfaValueType.Bindata)
                {
                    ((AlfaObjPropDescriptor)md).Visible = true;
                    if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);

                }
                else
                {
                    aProp.TranslatableMM = false;
                    ((AlfaObjPropDescriptor)md).Visible = false;
                }
            }

            md = FindMember("DataTranslation");
            if (md != null)
            {
                AlfaProperty aProp = (AlfaProperty)BaseObject;
                if (aType == AlfaValueType.String || aType == AlfaValueType.Bindata)
                {
                    ((AlfaObjPropDescriptor)md).Visible = true;
                    if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);

                }
                else
                {
                    aProp.DataTranslation = AlfaProperty.DataTranslatableOption.None;
                    ((AlfaObjPropDescriptor)md).Visible = false;
                }
            }
        }

        /// <summary>
        /// A property counts as auto-translatable when the class enables instance translation and
        /// the option is ManualAndAutomated. Nothing happens when that state is unchanged and no
        /// rename is given. Otherwise the old entry is removed, under oldName if given or else the
        /// current name, and a new entry is added under the current name when auto-translatable.
        /// Example: renaming Foo to Bar while auto-translatable removes Foo and adds Bar.
        /// </summary>
        protected void RefreshClassAutoTransProperties(bool oldAutoTranslatable, string oldName = null)
        {
            // oldname != null, when property is create or name of existing property is changed
            bool newAutoTranslatable = alfaClass.EnableInstanceTranslation && alfaProp.DataTranslation == AlfaProperty.DataTranslatableOption.ManualAndAutomated;
            string oldPropName = alfaProp.Name;
            if (newAutoTranslatable == oldAutoTranslatable && (oldName == oldPropName || string.IsNullOrEmpty(oldName)))
            {
                // no changes
                return;
            }
            // remove old one
            if (oldAutoTranslatable)
            {
                if (string.IsNullOrEmpty(oldName))
                    alfaClass.PropertyAutomatedTranslation.RemoveByName(alfaProp.Name);
                else
                    alfaClass.PropertyAutomatedTranslation.RemoveByName(oldName);
                alfaClass.Changed = true;
            }

            // create new one 
            if (newAutoTranslatable)
            {
                PropertyAutoTrInfo pTrInfo = new PropertyAutoTrInfo();
                pTrInfo.PropName = alfaProp.Name;
                pTrInfo.AutoTranslate = newAutoTranslatable;

                alfaClass.PropertyAutomatedTranslation.Add(pTrInfo);
                alfaClass.Changed = true;
            }
        }

        protected void EnableEncrypted()
        {
            // Encryption is allowed only for String properties that are not data-translated in a
            // class with instance translation. When it is not allowed, IsEncrypted is cleared as
            // well as hidden.
            bool enable = (!alfaClass.EnableInstanceTranslation ||
                alfaProp.DataTranslation == AlfaProperty.DataTranslatableOption.None) &&
                alfaProp.Type == AlfaValueType.String;
            if (!enable)
            {
                alfaProp.IsEncrypted = false;
            }
            SetMemberVisible("IsEncrypted", enable);
        }

        /// <summary>
        /// Searchable is shown for Real, Enum, EnumSet, Date, Time and DateTime.
        /// </summary>
        protected void EnableSearchable(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("Searchable");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible =
                aType == AlfaValueType.Real
                || aType == AlfaValueType.EnumSet || aType == AlfaValueType.Enum || aType == AlfaValueType.Real
                || aType == AlfaValueType.Date || aType == AlfaValueType.Time || aType == AlfaValueType.DateTime;
                if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);
            }
        }

        protected void EnableDefaultValue(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("DefaultValueString");
            if (md != null)
            {
                // This local hides the field and reads the BaseObject's current Type instead of
                // the aType argument. Default values are offered for Real, Enum, EnumSet, Date,
                // Time, DateTime and String.
                AlfaProperty alfaProp = (AlfaProperty)BaseObject;
                ((AlfaObjPropDescriptor)md).Visible = alfaProp.Type == AlfaValueType.Real || alfaProp.Type == AlfaValueType.EnumSet || alfaProp.Type == AlfaValueType.Enum
                   || alfaProp.Type == AlfaValueType.Real || alfaProp.Type == AlfaValueType.Date
                   || alfaProp.Type == AlfaValueType.Time || alfaProp.Type == AlfaValueType.DateTime || alfaProp.Type == AlfaValueType.String;
                if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);
            }
        }

        /// <summary>
        /// Validator and ValidatorMessage are shown together, only for String.
        /// </summary>
        protected void EnableValidator(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("Validator");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.String;
                if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);

            }
            md = FindMember("ValidatorMessage");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.String;
                if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);
            }
        }

        /// <summary>
        /// CounterStart is shown only for Enum.
        /// </summary>
        protected void EnableCounterStart(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("CounterStart");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).Visible = aType == AlfaValueType.Enum;
                if (IsDesignLight && ((AlfaObjPropDescriptor)md).Visible) RescanMemberForDesignLight(md);
            }
        }

        /// <summary>
        /// Returns early when the HasRichText member is missing, leaving the flag untouched.
        /// Otherwise a type that cannot hold rich text also clears HasRichText.
        /// </summary>
        protected void EnableIsRichText(AlfaProperty aProp)
        {
            AlfaMemberDescriptor md = FindMember("HasRichText");
            if (md == null)
                return;

            Boolean isVisible = IsRichTextPropertyDescriptorVisible(aProp);
            if (!isVisible)
            {
                aProp.HasRichText = false;
            }

            ((AlfaObjPropDescriptor)md).Visible = isVisible;
        }

        /// <summary>
        /// Rich text is possible only for Text properties. The method is internal static so other
        /// code can apply the same rule without a descriptor.
        /// </summary>
        internal static Boolean IsRichTextPropertyDescriptorVisible(AlfaProperty aProperty)
        {
            return aProperty.Type == AlfaValueType.Text;
        }

        /// <summary>
        /// Called after a type change, because a default stored for the old type may not fit the
        /// new one. Nothing is cleared when the DefaultValueString member is absent.
        /// </summary>
        protected void ResetDefaultValue()
        {
            if (FindMember("DefaultValueString") != null)
                ((AlfaProperty)BaseObject).DefaultValue = null;
        }

        /// <summary>
        /// Names are compared case-insensitively, so "Name" and "name" clash. A match is allowed
        /// only when it is this descriptor's own property; otherwise an ArgumentException for
        /// "Name" is thrown.
        /// </summary>
        public void CheckPropertyName(AlfaMemberDescriptor md, string aName)
        {
            AlfaProperty prop = alfaClass.Properties.FirstOrDefault(p => p.Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase));
            if (prop != null && prop != (AlfaProperty)BaseObject)
            {
                throw new ArgumentException(Tr.Translate("A property with the same name already exists."), "Name");
            }
        }

        /// <summary>
        /// Marks which members get a drop-down list from GetMemberCollection. Type gets one only in
        /// design-light mode.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "EnumInfo" || md.Name == "BackReference"
                || String.Equals(md.Name, "Group", StringComparison.OrdinalIgnoreCase)
               )
                return true;
            if (IsDesignLight && md.Name == "Type")
                return true;
            if (md.Name == "AccessRight")
                return true;
            if (md.Name == "Group")
                return true;
            if (md.Name == "Selector")
                return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Sets the exclusive flag for each drop-down: EnumInfo, BackReference, Group, AccessRight
        /// and, in design-light mode, Type return true. Selector returns false.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "EnumInfo" || md.Name == "BackReference"
                 || String.Equals(md.Name, "Group", StringComparison.OrdinalIgnoreCase)
                )
                return true;
            if (IsDesignLight && md.Name == "Type")
                return true;
            if (md.Name == "AccessRight")
                return true;
            if (md.Name == "Group")
                return false;
            if (md.Name == "Selector")
                return false;
            return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// Virtual so that subclasses can offer a different set of access rights.
        /// </summary>
        protected virtual StandardValuesCollection GetAvailableAccessRigts()
        {
            return _accessRights;
        }

        /// <summary>
        /// Builds the drop-down values for each member that HasMemberCollection marks.
        /// </summary>
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "EnumInfo")
            {
                // In design mode Enum properties get enums with Integer values, EnumSet properties
                // get BinaryEnum enums, and other types get every enum name. An empty entry is
                // appended last.
                if (IsDesign)
                {
                    AlfaStrArray enums = new AlfaStrArray();
                    if (alfaProp.Type == AlfaValueType.Enum || alfaProp.Type == AlfaValueType.EnumSet)
                    {
                        EnumerationValuePropertyType valueType;
                        if (alfaProp.Type == AlfaValueType.Enum)
                            valueType = EnumerationValuePropertyType.Integer;
                        else
                            valueType = EnumerationValuePropertyType.BinaryEnum;

                        IEnumerable<AlfaEnum> enumSequence = mmm.ModelSource.EnumManager.Enums.Where(x => x.EnumerationValuePropertyType == valueType);
                        if (enumSequence != null && enumSequence.Count() > 0)
                        {
                            foreach (AlfaEnum alfaEnum in enumSequence)
                            {
                                enums.Add(alfaEnum.Name);
                            }
                        }
                    }
                    else
                    {
                        enums = mmm.ModelSource.EnumManager.EnumNames;
                    }
                    enums.Add(""); // to allow setting to nil from cb list
                    return new StandardValuesCollection(enums as System.Collections.ICollection);
                }
                else
                {
                    // Outside design mode only visible enums are offered, with the same value-kind
                    // match for Enum and EnumSet. Every visible enum is offered for other types.
                    AlfaStrArray enums = new AlfaStrArray();
                    foreach (AlfaEnum alfaEnum in mmm.ModelSource.EnumManager.Enums)
                    {
                        if (alfaEnum.Visibility == Visibility.Visible)
                        {
                            if ((alfaProp.Type == AlfaValueType.Enum && alfaEnum.EnumerationValuePropertyType == EnumerationValuePropertyType.Integer) ||
                                ((alfaProp.Type == AlfaValueType.EnumSet && alfaEnum.EnumerationValuePropertyType == EnumerationValuePropertyType.BinaryEnum)
                               || (alfaProp.Type != AlfaValueType.Enum && alfaProp.Type != AlfaValueType.EnumSet)))
                            {
                                enums.Add(alfaEnum.Name);
                            }
                        }
                    }
                    enums.Add(""); // to allow setting to nil from cb list
                    return new StandardValuesCollection(enums as System.Collections.ICollection);
                }
            }
            else if (String.Equals(md.Name, "Group", StringComparison.OrdinalIgnoreCase))
            {
                AlfaStrArray propgrpNames = new AlfaStrArray();
                // Design mode lists every property group; otherwise only visible groups are
                // listed. The blank entry goes last.
                if (IsDesign)
                {
                    propgrpNames = mmm.ModelSource.ClassModelManager.PropGroupNames;
                }
                else
                {
                    mmm.ModelSource.ClassModelManager.PropertyGroups.ForEach(item => {
                        if (item.Visibility != Visibility.Visible)
                            return;
                        propgrpNames.Add(item.Name); });
                }
                propgrpNames.Add(""); // to allow setting to nil from cb list
                return new StandardValuesCollection(propgrpNames as System.Collections.ICollection);
            }
            else if (md.Name == "BackReference")
            {
                // Candidates are properties of the first TypeInfo class that refer back to this
                // class, passing the property's shadow flag. Of these, only properties common to
                // all TypeInfo classes are kept. Any failure is only logged, and the list built so
                // far, often just the blank entry, is still returned.
                AlfaStrArray backRefs = new AlfaStrArray();
                try
                {
                    AlfaStrArray typeNames = alfaProp.TypeInfo;
                    if (typeNames.Count > 0)
                    {
                        AlfaStrArray refProps = new AlfaStrArray(); mmm.GetReferencePropertiesToClass(typeNames[0], alfaClass.Name, refProps, alfaProp.IsShadow);
                        AlfaStrArray commonProps = new AlfaStrArray();
                        mmm.GetCommonProperties(typeNames, commonProps, true);
                        for (int i = 0; i < refProps.Count; i++)
                        {

                            if (commonProps.Contains(refProps[i]))
                            {
                                backRefs.Add(refProps[i]);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, e.Message, e);
                }
                // Sorted before the blank entry is inserted, so the blank stays at index 0.
                backRefs.Sort();
                backRefs.Insert(0, ""); // to allow setting to nil from cb list
                return new StandardValuesCollection(backRefs as System.Collections.ICollection);
            }
            else if (md.Name == "AccessRight")
            {
                return GetAvailableAccessRigts();
            }
            else if (md.Name == "Group")
            {
                AlfaStrArray valueList = alfaClass.GetPropertyGroups();
                valueList.RemoveDuplications();
                valueList.Sort();
                valueList.Insert(0, ""); // to allow setting to nil from cb list
                return new StandardValuesCollection(valueList as System.Collections.ICollection);
            }
            else if (md.Name == "Selector")
            {
                return GetAvailableSelectorNames(alfaClass, alfaProp, vm.Selectors, IsDesign);
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// TypeInfo text is split on commas into an array, so "A,B" gives [A, B]. A non-string
        /// TypeInfo value goes to the base. AccessRight text is parsed by enum member name, and an
        /// unknown name makes Enum.Parse throw.
        /// </summary>
        public override object ConvertMemberFrom(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val)
        {
            var aProp = (AlfaProperty)BaseObject;
            if (md.Name == "TypeInfo")
            {
                if (val is string)
                {
                    AlfaStrArray names = new AlfaStrArray();
                    names.Set((string)val, ',');
                    return names;
                }
            }
            else if (md.Name == "AccessRight")
            {
                return Enum.Parse<PropAccessRight>((string)val);
            }
            return base.ConvertMemberFrom(md, ci, val);
        }

        /// <summary>
        /// The reverse of ConvertMemberFrom. A TypeInfo array is joined with commas and no spaces,
        /// so [A, B] gives "A,B", which splits back to the same list. AccessRight becomes its enum
        /// member name.
        /// </summary>
        public override object ConvertMemberTo(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val, Type aType)
        {
            if (md.Name == "TypeInfo")
            {
                if (val is AlfaStrArray)
                {
                    string s = "";
                    for (int i = 0; i < ((AlfaStrArray)val).Count; i++)
                    {
                        if (i > 0) s += ",";
                        s += ((AlfaStrArray)val)[i];
                    }
                    return s;
                }
            }
            else if (md.Name == "AccessRight")
            {
                return ((PropAccessRight)val).ToString();
            }
            return base.ConvertMemberTo(md, ci, val, aType);
        }

        public override object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)
        {
            return base.GetObjectForEditor(pd, iniObject);
        }

        private IEnumerable<string> GetAllSelectableClasses()
        {

            // The property is looked up again by class and property name. Each TypeInfo class is
            // expanded into its subclass names, with true passed to GetAllSubClassesNames. The
            // result is made distinct and sorted, and serves both as the editor's choice list and
            // as the filter in ChangeMember.
            return ms.FindPropertyByName(alfaClass.Name, alfaProp.Name).TypeInfo.SelectMany(clsName => ms.GetAllSubClassesNames(clsName, true)).Distinct().Order();
        }

        /// <summary>
        /// Only SelectableClasses has a collection editor here; any other member gets an empty
        /// array. The available names are returned, and the property's current selection is
        /// appended to the caller's attrArray.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (!string.Equals(pd.Name, "SelectableClasses"))
            {
                return Array.Empty<string>();
            }
            var availableNames = new AlfaStrArray();
            availableNames.AddRange(GetAllSelectableClasses());
            attrArray.AddRange(alfaProp.SelectableClasses);
            return availableNames;
            
        }


        /// <summary>
        /// Turns the collection editor's result into an AlfaStrArray for SelectableClasses. For any
        /// other member it returns null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (string.Equals(pd.Name, "SelectableClasses"))
            {
                AlfaStrArray newValue = new AlfaStrArray();
                newValue.Set(resArray);
                return newValue;
            }
            return null;
        }
    }
}
