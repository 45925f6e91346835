using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    public partial class GenericAttributeManager
    {
        /// <summary>
        /// The attributes owned by ownerRef, keyed by name (the first of a name wins), as they are
        /// stored (without the definitions of their Base attributes).
        /// </summary>
        public GenericAttributeDictionary GetAttributes(AlfaReference ownerRef)
        {
            GenericAttributeDictionary ret = new GenericAttributeDictionary();
            foreach (GenericAttribute attr in GetAttributes(ownerRef, null))
            {
                if (!ret.ContainsKey(attr.Name))
                    ret.Add(attr.Name, attr);
            }
            return ret;
        }

        /// <summary>
        /// The attributes owned by ownerRef, keyed by name, ready to edit their values: each with
        /// the definition of its Base attribute where it has no type of its own, and with the
        /// translations of name and range.
        /// </summary>
        public GenericAttributeDictionary GetAttributesForEdit(AlfaReference ownerRef)
        {
            GenericAttributeDictionary ret = new GenericAttributeDictionary();
            foreach (GenericAttribute stored in GetAttributes(ownerRef, null))
            {
                GenericAttribute attr = GetAttributeForEdit(stored.Reference, true);
                if (attr != null && !ret.ContainsKey(attr.Name))
                    ret.Add(attr.Name, attr);
            }
            return ret;
        }

        /// <summary>
        /// The attributes of the given references, keyed by name (the first of a name wins), ready
        /// to edit their values as GetAttributesForEdit(ownerRef) gives them.
        /// </summary>
        public GenericAttributeDictionary GetAttributesForEdit(AlfaRefArray attrRefs)
        {
            GenericAttributeDictionary ret = new GenericAttributeDictionary();
            foreach (AlfaReference attrRef in attrRefs)
            {
                GenericAttribute attr = GetAttributeForEdit(attrRef, true);
                if (attr != null && !ret.ContainsKey(attr.Name))
                    ret.Add(attr.Name, attr);
            }
            return ret;
        }

        /// <summary>The names of the attributes owned by ownerRef, untranslated, sorted.</summary>
        public AlfaStrArray GetAttributeNativeNames(AlfaReference ownerRef)
        {
            AlfaStrArray ret = new AlfaStrArray();
            foreach (GenericAttribute attr in GetAttributes(ownerRef, null))
                ret.Add(attr.Name);
            return ret;
        }

        /// <summary>
        /// Writes the attribute into the GenericAttribute instance inst: its definition (as
        /// CreateInstance), its value and, when it has one, its Base attribute. The owner is left
        /// to the caller.
        /// </summary>
        public void SetInstanceValues(AlfaInstance inst, GenericAttribute attr)
        {
            SetDefinitionValues(inst, attr);
            if (!String.IsNullOrEmpty(attr.Value))
                inst.PutValue("Value", attr.Value);
            if (!AlfaReference.IsNullOrEmpty(attr.BaseAttrRef))
                inst.PutValue("Base", attr.BaseAttrRef);
        }

        /// <summary>
        /// The distinct values of the property "Group" of the attributes owned by ownerRef, sorted,
        /// in a one-column data set; with bAddEmptyLine an empty row first (no group).
        /// </summary>
        public AlfaDataSet GetAttributeGroups(AlfaReference ownerRef, bool bAddEmptyLine)
        {
            return GetDistinctValues(ownerRef, "Group", bAddEmptyLine);
        }

        /// <summary>
        /// The distinct property groups of the attributes owned by ownerRef, sorted, in a
        /// one-column data set; with bAddEmptyLine an empty row first (no group).
        /// </summary>
        public AlfaDataSet GetAttributePropertyGroups(AlfaReference ownerRef, bool bAddEmptyLine)
        {
            return GetDistinctValues(ownerRef, "PropertyGroup", bAddEmptyLine);
        }

        private AlfaDataSet GetDistinctValues(AlfaReference ownerRef, string aPropName, bool bAddEmptyLine)
        {
            AlfaStrArray values = new AlfaStrArray();
            if (!AlfaReference.IsNullOrEmpty(ownerRef))
            {
                AlfaSql sql = new AlfaSql(AlfaClassName, aPropName, aPropName);
                sql.Where = "Owner Contains " + ownerRef.ToSqlString();
                AlfaDataSet ds = ms.GetDataSet(sql);
                for (int i = 0; ds != null && i < ds.Count; i++)
                {
                    string value = ds.GetString(i, aPropName);
                    if (!String.IsNullOrEmpty(value) && !values.Contains(value))
                        values.Add(value);
                }
            }
            values.Sort(StringComparer.CurrentCultureIgnoreCase);
            return CreateStringDataSet(values, bAddEmptyLine);
        }

        /// <summary>The attribute types a generic attribute may have, by name, in a one-column data set.</summary>
        public AlfaDataSet CreateTypesDataSet()
        {
            return CreateStringDataSet(new AlfaStrArray(Enum.GetNames(typeof(AttributeType))), false);
        }

        /// <summary>
        /// Sets the attribute's ControlInfo from its type, as when it is read: for a range the
        /// allowed values (sorted with bSort, after an empty value with bAddEmptyLine), for an
        /// enumeration its name; null for the other types.
        /// </summary>
        public void CreateControlInfo(GenericAttribute attr, bool bSort, bool bAddEmptyLine)
        {
            attr.ControlInfo = null;
            if (attr.Type == AttributeType.Range)
            {
                AlfaStrArray values = new AlfaStrArray((attr.Range ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
                if (bSort)
                    values.Sort(StringComparer.CurrentCultureIgnoreCase);
                if (bAddEmptyLine)
                    values.Insert(0, "");
                attr.ControlInfo = values;
            }
            else if (IsEnumType(attr.Type))
                attr.ControlInfo = GetDetail(attr.RawType);
        }

        private static AlfaDataSet CreateStringDataSet(AlfaStrArray aValues, bool bAddEmptyLine)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);
            if (bAddEmptyLine)
                ds.AddEmptyRow()[0].Set("");
            foreach (string value in aValues)
                ds.AddEmptyRow()[0].Set(value);
            return ds;
        }
    }
}
