/*
 * Describes a license template policy subitem for a property grid and ties two of its properties
 * to the parent template's parameters. For "sWeight" and "ClassName", the three collection
 * overrides offer an exclusive dropdown built from the parent's parameter names. All other members
 * fall through to the base descriptor. Renames pass through ChangeMember, which checks the new
 * name against the parent before the base applies it.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Licensing;
using PrideRen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZendeLin {
    public class LicenseTemplatePolicySubItemDescriptor : AlfaObjDescriptor {
        /// <summary>
        /// Set by the constructor and read by GetMemberCollection and ChangeMember.
        /// </summary>
        private AlfaLicenseTemplate _anParentLicTemplate = null;
        private AlfaSubLicenseItem _anLicTempItem = new AlfaSubLicenseItem();

        public LicenseTemplatePolicySubItemDescriptor(IAlfaPropertyGrid aGrid, AlfaSubLicenseItem aLicItem, AlfaLicenseTemplate anParentLicTemplate) : base(aGrid, aLicItem, "Torlafen License Template Policy Subitem", "ZendeLin.LicenseTemplatePolicySubItem,ZendeLin") {
            _anParentLicTemplate = anParentLicTemplate;
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md) {
            if (isApplicable(md.Name)) {
                return (true);
            }
            return (base.HasMemberCollection(md));
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md) {
            if (isApplicable(md.Name)) {
                return (true);
            }
            return (base.IsMemberCollectionExclusive(md));
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md) {
            if (isApplicable(md.Name)) {
                // The list always starts with a single-space entry. With parameters A (bBackParam
                // set) and B, the dropdown is [" ", "B"].
                List<string> lstParameters = new List<string>() { " " };
                _anParentLicTemplate?.ParametersList?.ParameterList?.ToList()?.ForEach(item =>
                {
                    if (item.bBackParam) return;
                    lstParameters.Add(item.Name);
                });
                return new TypeConverter.StandardValuesCollection(lstParameters);
            }
            return (base.GetMemberCollection(md));
        }

        private bool isApplicable(string sPropertyName) {
            // The match ignores case, so "sweight" or "CLASSNAME" also qualify; any other name
            // returns false.
            if (string.Equals(sPropertyName, "sWeight", StringComparison.OrdinalIgnoreCase) || string.Equals(sPropertyName, "ClassName", StringComparison.OrdinalIgnoreCase)) {
                return (true);
            }
            return (false);
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal) {
            if (md.Name == "Name") {
                string sVal = (string)aVal;
                // A name is rejected when this call returns true, and the throw keeps
                // base.ChangeMember from storing it.
                bool bExists = _anParentLicTemplate.CheckSubItemNameUnique(sVal);
                if (bExists) throw new Exception(Tr.Translate("License template policy subitem with name '") + sVal + "' " + Tr.Translate("already exists."));
                MMDesignUtils.CheckName(sVal, false, 64);
            }
            // Members other than Name reach the base unchecked, and its result is passed through.
            if (!base.ChangeMember(md, aVal))
                return (false);
            return (true);
        }
    }
}
