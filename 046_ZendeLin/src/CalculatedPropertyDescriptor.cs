/*
 * Drives the property grid for a calculated class property, built on AlfaPropertyTemplate. The
 * constructor hides most template members and shows the SQL query, the partial tech name and the
 * value type. The grid shows the tech name without the class prefix: ConvertMemberTo strips the
 * prefix for display, and ConvertMemberFrom adds it back before the value is stored. Both
 * ChangeMember and ValidateMember check the calculation SQL text, and only two access rights are
 * offered.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.ClassModelDefs;
using AlfaCore.Design;
using PrideRen;

namespace ZendeLin
{
    public class CalculatedPropertyDescriptor : AlfaPropDescriptor
    {
        /// <summary>
        /// Upper-case prefix taken from the owning class, so a stored tech name is this prefix
        /// followed by the partial name.
        /// </summary>
        private readonly string _techNamePrefix;

        /// <summary>
        /// Template members that the constructor hides for a calculated property.
        /// </summary>
        private static readonly string[] _invisibleAlfaPropertyProperties =
        [
            nameof(AlfaPropertyTemplate.IsIntegrity),
            nameof(AlfaPropertyTemplate.HasRefSupport),
            nameof(AlfaPropertyTemplate.BackReference),
            nameof(AlfaPropertyTemplate.TranslatableMM),
            nameof(AlfaPropertyTemplate.DataTranslation),
            nameof(AlfaPropertyTemplate.IsEncrypted),
            nameof(AlfaPropertyTemplate.Searchable),
            nameof(AlfaPropertyTemplate.DefaultValueString),
            nameof(AlfaPropertyTemplate.Validator),
            nameof(AlfaPropertyTemplate.CounterStart),
            nameof(AlfaPropertyTemplate.HasRichText),
            nameof(AlfaPropertyTemplate.Selector),
            nameof(AlfaPropertyTemplate.HideSelector),
            nameof(AlfaPropertyTemplate.SelectableClasses),
            nameof(AlfaPropertyTemplate.RangeAsBriritorQuery),
            nameof(AlfaPropertyTemplate.RangeAsNativeQuery),
            nameof(AlfaPropertyTemplate.PropertyLocalSettings_DesignTime),
            nameof(AlfaPropertyTemplate.Translatable),
            nameof(AlfaPropertyTemplate.Mandatory),
            nameof(AlfaPropertyTemplate.IsPersistent),
            nameof(AlfaPropertyTemplate.IsStatic),
            nameof(AlfaPropertyTemplate.IsMassUpdateDisabled),
            nameof(AlfaPropertyTemplate.EnableForDataCaptureTemplates),
            nameof(AlfaPropertyTemplate.HasFullTextSearchSupport),
            nameof(AlfaPropertyTemplate.ValidatorMessage),
            nameof(AlfaPropertyTemplate.EnableDependingRangeQuery),
            nameof(AlfaPropertyTemplate.AutomaticallyManaged),
            nameof(AlfaPropertyTemplate.TechName),
            nameof(AlfaPropertyTemplate.CustomValueType),
        ];

        /// <summary>
        /// Members made visible again. The constructor applies them after the hidden list.
        /// </summary>
        private static readonly string[] _visibleAlfaPropertyProperties =
        [
            nameof(AlfaPropertyTemplate.CalculationSQLQuery),
            nameof(AlfaPropertyTemplate.PartialTechName_DesignTime),
            nameof(AlfaPropertyTemplate.CustomValueTypeCalculatedClassProperty),
        ];
        
        /// <summary>
        /// The only rights offered for a calculated property. The grid cannot choose write access.
        /// </summary>
        private static readonly StandardValuesCollection _accessRightsForCalculatedProperty = new(
            new[] { PropAccessRight.NoAccess, PropAccessRight.ReadAccess });

        public CalculatedPropertyDescriptor(IAlfaPropertyGrid aGrid, AlfaClass aClass,
                                            AlfaProperty aProp, AlfaClassModelDesignManager aMmm)
            : base(aGrid, aClass, aProp, aMmm, "Briritor Class Calculated Property", typeof(AlfaPropertyTemplate).AssemblyQualifiedName)
        {
            SetMemberVisible(_invisibleAlfaPropertyProperties, false);
            SetMemberVisible(_visibleAlfaPropertyProperties, true);

            // Read after the base constructor has run, because torlafenClass is set by the base
            // class.
            _techNamePrefix = alfaClass.CalculatedPropertyTechNamePrefix;

            // In design mode the value type member is hidden again, overriding the visible list
            // applied just before.
            if (IsDesign)
            {
                SetMemberVisible("CustomValueTypeCalculatedClassProperty", false);
            }
        }

        /// <summary>
        /// Upper-cases the name first, then strips the prefix if it is present. For example, with
        /// prefix "CP_", "cp_total" becomes "CP_TOTAL" and then "TOTAL". A name without the prefix
        /// comes back whole but upper-cased.
        /// </summary>
        private string GetPartialTechName(String fullTechName)
        {
            fullTechName = fullTechName.ToUpperInvariant(); //# No LC letters in names...
            if (fullTechName.StartsWith(_techNamePrefix))
            {
                string nameTemp = fullTechName;
                int indexRemove = _techNamePrefix.Length;

                //# Outgoing DesignTime-visible partial tech name
                return nameTemp.Substring(indexRemove, nameTemp.Length - indexRemove);
            }

            return fullTechName;
        }

        public override object ConvertMemberFrom(AlfaMemberDescriptor md,
            System.Globalization.CultureInfo ci, object val)
        {
            // The grid edits only the partial name. For example, "total" is stored as "CP_TOTAL",
            // the reverse of ConvertMemberTo.
            if (md.Name == nameof(AlfaPropertyTemplate.PartialTechName_DesignTime))
            {
                string partialTechName = ((string)val).ToUpperInvariant();

                //# Outgoing to runtime part -> fully qualified name.
                return _techNamePrefix + partialTechName;
            }

            return base.ConvertMemberFrom(md, ci, val);
        }

        public override object ConvertMemberTo(AlfaMemberDescriptor md,
            System.Globalization.CultureInfo ci, object val, Type aType)
        {
            if (md.Name == nameof(AlfaPropertyTemplate.PartialTechName_DesignTime))
            {
                return GetPartialTechName((string)val);
            }
            
            return base.ConvertMemberTo(md, ci, val, aType);
        }

        protected override void ValidateTechName(string techName)
        {
            // The check receives the partial name, the same form the user typed, not the stored
            // prefixed name.
            mmm.CheckCalculatedPropertyTechName(alfaClass, alfaProp.Name, GetPartialTechName(techName));
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // Validate SQL-text syntax
            if (md.Name == nameof(AlfaPropertyTemplate.CalculationSQLQuery))
            {
                // The SQL text is checked before base.ChangeMember, so the base change runs only
                // if ValidateSqlText returns normally.
                var otherClassesSqlValidator = new CalculatedPropertySQLTextValidator();
                otherClassesSqlValidator.ValidateSqlText((string)aVal);
            }

            return base.ChangeMember(md, aVal);
        }

        public override void ValidateMember(AlfaMemberDescriptor md, object aVal)
        {
            // Validate SQL-text syntax
            if (md.Name == nameof(AlfaPropertyTemplate.CalculationSQLQuery))
            {
                var otherClassesSqlValidator = new CalculatedPropertySQLTextValidator();
                otherClassesSqlValidator.ValidateSqlText((string)aVal);
                // Returning here skips base.ValidateMember for the SQL member, so only the SQL
                // text check applies to it.
                return;
            }

            base.ValidateMember(md, aVal);
        }

        protected override StandardValuesCollection GetAvailableAccessRigts()
        {
            // Every call returns the same shared static collection.
            return _accessRightsForCalculatedProperty;
        }
    }
}
