using System;
using System.Collections.Generic;
using AlfaCore.DataWorkbench;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Reads and creates GenericAttribute instances of the meta-model. A GenericAttribute instance
    /// belongs to its Owner (an object, or the ClassConfiguration record that defines the
    /// attributes of a class or class stereotype) and holds Name, Type (the AttributeType name,
    /// with details after a colon, e.g. "Select:EnumName"), Range (one allowed value per line),
    /// PropertyGroup, Value (database form) and Base (the attribute it was copied from).
    /// </summary>
    public partial class GenericAttributeManager
    {
        public const string AlfaClassName = "GenericAttribute";
        public const string ClassConfigurationClassName = "ClassConfiguration";

        private readonly AlfaModelSource ms;

        public GenericAttributeManager(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        public GenericAttributeManager(IAlfaContext aCntx) : this(aCntx.ModelSource)
        {
        }

        /// <summary>
        /// The attributes owned by ownerRef, sorted by name. With a group, only those of that
        /// property group (compared without case); an empty or null group gives all of them.
        /// </summary>
        public List<GenericAttribute> GetAttributes(AlfaReference ownerRef, string group)
        {
            List<GenericAttribute> ret = new List<GenericAttribute>();
            if (AlfaReference.IsNullOrEmpty(ownerRef))
                return ret;
            AlfaSql sql = new AlfaSql(AlfaClassName, "Name", "Name");
            sql.Where = "Owner Contains " + ownerRef.ToSqlString();
            AlfaDataSet ds = ms.GetDataSet(sql);
            for (int i = 0; ds != null && i < ds.Count; i++)
            {
                AlfaInstance inst = ms.GetInstance(ds[i].Reference);
                if (inst == null)
                    continue;
                GenericAttribute attr = ReadAttribute(inst, false);
                if (!String.IsNullOrEmpty(group) && !String.Equals(attr.Group, group, StringComparison.OrdinalIgnoreCase))
                    continue;
                ret.Add(attr);
            }
            return ret;
        }

        /// <summary>
        /// The attributes defined for the class (stereotypeName empty) or for one of its
        /// stereotypes: those owned by the matching ClassConfiguration record, with their name
        /// translations. Keyed by attribute name, then by the full class name
        /// ("ClassName" or "ClassName:Stereotype"). Empty when the class has no configuration.
        /// </summary>
        public Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> GetGenericAttributes(AlfaClass aClass, string stereotypeName)
        {
            var ret = new Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>>();
            if (aClass == null)
                return ret;
            AlfaSql sql = new AlfaSql(ClassConfigurationClassName, "");
            if (String.IsNullOrEmpty(stereotypeName))
                sql.Where = "(AND ClassName = '" + aClass.Name + "' Stereotype IS NULL)";
            else
                sql.Where = "(AND ClassName = '" + aClass.Name + "' Stereotype = '" + stereotypeName + "')";
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return ret;
            string fullClassName = AlfaClass.ToFullClassName(aClass.Name, stereotypeName);
            AlfaSql gaSql = new AlfaSql(AlfaClassName, "Name", "Name");
            gaSql.Where = "Owner Contains " + ds[0].Reference.ToSqlString();
            AlfaDataSet gaDs = ms.GetDataSet(gaSql);
            for (int i = 0; gaDs != null && i < gaDs.Count; i++)
            {
                AlfaInstance inst = ms.GetInstance(gaDs[i].Reference);
                if (inst == null)
                    continue;
                GenericAttributeDataWorkbench attr = new GenericAttributeDataWorkbench(ReadAttribute(inst, true));
                attr.Stereotype = stereotypeName ?? "";
                attr.Reference = inst.Reference;
                if (!ret.TryGetValue(attr.Name, out Dictionary<string, GenericAttributeDataWorkbench> byClass))
                {
                    byClass = new Dictionary<string, GenericAttributeDataWorkbench>();
                    ret.Add(attr.Name, byClass);
                }
                if (!byClass.ContainsKey(fullClassName))
                    byClass.Add(fullClassName, attr);
            }
            return ret;
        }

        /// <summary>
        /// The attribute of the GenericAttribute instance attrRef, ready to edit its value; null
        /// when there is no such instance.
        /// </summary>
        public GenericAttribute GetAttributeForEdit(AlfaReference attrRef)
        {
            return GetAttributeForEdit(attrRef, false);
        }

        /// <summary>
        /// As GetAttributeForEdit, with the translations of the name and of the range.
        /// </summary>
        public GenericAttribute GetAttributeForEditWithTranslations(AlfaReference attrRef)
        {
            return GetAttributeForEdit(attrRef, true);
        }

        /// <summary>
        /// A new GenericAttribute instance with the definition of attr (name and its
        /// translations, type, range, property group, mandatory flag). Owner, Value and Base are
        /// left to the caller.
        /// </summary>
        public AlfaInstance CreateInstance(GenericAttribute attr)
        {
            AlfaInstance inst = ms.CreateInstance(AlfaClassName);
            SetDefinitionValues(inst, attr);
            return inst;
        }

        /// <summary>
        /// Writes the definition of attr (name and its translations, type, range, property group,
        /// mandatory flag) into the GenericAttribute instance inst.
        /// </summary>
        private void SetDefinitionValues(AlfaInstance inst, GenericAttribute attr)
        {
            inst.PutValue("Name", attr.Name);
            if (attr.NameTranslations != null)
            {
                for (int i = 0; i < attr.NameTranslations.Count; i++)
                {
                    AlfaTrValue tr = attr.NameTranslations[i];
                    if (tr != null && tr.Defined())
                        inst.PutValueTranslation("Name", tr.Datum, tr.CultureID);
                }
            }
            inst.PutValue("Type", String.IsNullOrEmpty(attr.RawType) ? attr.Type.ToString() : attr.RawType);
            if (!String.IsNullOrEmpty(attr.Range))
                inst.PutValue("Range", attr.Range);
            if (!String.IsNullOrEmpty(attr.Group))
                inst.PutValue("PropertyGroup", attr.Group);
            if (inst.GetValue("Mandatory") != null)
                inst.PutValue("Mandatory", attr.IsMandatory);
        }

        /// <summary>
        /// Where the instance has no type of its own, the definition (type, range and their
        /// translations) comes from its Base attribute.
        /// </summary>
        private GenericAttribute GetAttributeForEdit(AlfaReference attrRef, bool bTranslations)
        {
            if (AlfaReference.IsNullOrEmpty(attrRef))
                return null;
            AlfaInstance inst = ms.GetInstance(attrRef);
            if (inst == null)
                return null;
            GenericAttribute attr = ReadAttribute(inst, bTranslations);
            if (String.IsNullOrEmpty(GetText(inst, "Type")) && !AlfaReference.IsNullOrEmpty(attr.BaseAttrRef))
            {
                AlfaInstance baseInst = ms.GetInstance(attr.BaseAttrRef);
                if (baseInst != null)
                {
                    GenericAttribute baseAttr = ReadAttribute(baseInst, bTranslations);
                    attr.Type = baseAttr.Type;
                    attr.RawType = baseAttr.RawType;
                    attr.Range = baseAttr.Range;
                    attr.RangeTranslations = baseAttr.RangeTranslations;
                    attr.ControlInfo = baseAttr.ControlInfo;
                }
            }
            return attr;
        }

        /// <summary>
        /// ControlInfo is set for the pick-list types: the allowed values (AlfaStrArray) for a
        /// range, the enumeration name for an enumeration.
        /// </summary>
        private GenericAttribute ReadAttribute(AlfaInstance inst, bool bTranslations)
        {
            GenericAttribute attr = new GenericAttribute(GetText(inst, "Name"));
            attr.Reference = inst.Reference;
            attr.RawType = GetText(inst, "Type");
            attr.Type = ParseType(attr.RawType);
            attr.Range = GetText(inst, "Range");
            attr.Group = GetText(inst, "PropertyGroup");
            attr.Value = GetText(inst, "Value");
            AlfaBoolValue mandatory = inst.GetBoolValue("Mandatory");
            attr.IsMandatory = mandatory != null && mandatory.Defined() && mandatory.Datum;
            attr.Owner = GetReference(inst, "Owner");
            attr.BaseAttrRef = GetReference(inst, "Base");
            if (bTranslations)
            {
                attr.NameTranslations = GetTranslations(inst, "Name");
                attr.RangeTranslations = GetTranslations(inst, "Range");
            }
            if (attr.Type == AttributeType.Range && attr.Range.Length > 0)
                attr.ControlInfo = new AlfaStrArray(attr.Range.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
            else if (IsEnumType(attr.Type))
                attr.ControlInfo = GetDetail(attr.RawType);
            return attr;
        }

        private static bool IsEnumType(AttributeType aType)
        {
            switch (aType)
            {
                case AttributeType.StringEnum:
                case AttributeType.ObjectEnum:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The type named before the first colon of the stored type (by name, without case, or by
        /// number); String when it is empty or unknown.
        /// </summary>
        internal static AttributeType ParseType(string rawType)
        {
            string name = rawType ?? "";
            int colon = name.IndexOf(':');
            if (colon >= 0)
                name = name.Substring(0, colon);
            name = name.Trim();
            AttributeType ret;
            if (name.Length > 0 && Enum.TryParse(name, true, out ret) && Enum.IsDefined(typeof(AttributeType), ret))
                return ret;
            return AttributeType.String;
        }

        private static string GetDetail(string rawType)
        {
            int colon = (rawType ?? "").IndexOf(':');
            return colon >= 0 ? rawType.Substring(colon + 1).Trim() : "";
        }

        private static string GetText(AlfaInstance inst, string propName)
        {
            AlfaValue val = inst.GetValue(propName);
            return (val != null && val.Defined()) ? val.ToDBString() : "";
        }

        private static AlfaReference GetReference(AlfaInstance inst, string propName)
        {
            AlfaValue val = inst.GetValue(propName);
            if (val == null || !val.Defined())
                return AlfaReference.Empty;
            AlfaRefValue refVal = val as AlfaRefValue;
            if (refVal != null)
                return refVal.Datum ?? AlfaReference.Empty;
            AlfaRefArray refs = val.GetReferences();
            return (refs != null && refs.Count > 0) ? refs[0] : AlfaReference.Empty;
        }

        /// <summary>
        /// The translations of the property's value: a copy of its translation array, or a plain
        /// translated text under the data culture; null when it has none.
        /// </summary>
        private AlfaTrValueArray GetTranslations(AlfaInstance inst, string propName)
        {
            AlfaValue val = inst.GetValue(propName);
            if (val == null || val.TranslatedDatum == null)
                return null;
            AlfaTrValueArray arr = val.TranslatedDatum as AlfaTrValueArray;
            if (arr != null)
                return new AlfaTrValueArray(arr);
            AlfaTrValueArray ret = new AlfaTrValueArray();
            ret.Add(val.TranslatedDatum.ToString(), ms.DataCulture);
            return ret;
        }
    }
}
