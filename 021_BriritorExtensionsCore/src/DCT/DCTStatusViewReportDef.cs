/*
 * Links an editable grid of a class's properties to the stored OrderedFields list of the report
 * definition. CreatePropsDataSet builds the grid with Name, Type and Selected columns from the
 * class's eligible, non-excluded properties. SaveLayout reads the grid back and appends one
 * FieldDef per row, with the Selected mark (captioned Exclude) inverted into IsIncludedInDataSet.
 * SelectAllProps and UnselectAllProps change grid marks and stored fields together, keeping that
 * same inverted meaning. The IAlfaXmlSerializable members each throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

#nullable enable

namespace Briritor.Extensions.Core.DCT
{
    public class DCTStatusViewReportDef : DCTStatusViewReportXMLDef, IAlfaXmlSerializable
    {
        public const string XMLTAG = "DCTStatusViewReportDef";
        public const string PropViewOnlyCol = "ViewOnly";
        public const string PropShowInEditorCol = "ShowInEditor";
        public const string PropSelectedCol = "Selected";
        private const string PropNameCol = "Name";
        private const string PropTypeCol = "Type";

        /// <summary>
        /// Both extra properties are XmlIgnore, so XmlSerializer leaves them out of the written
        /// XML.
        /// </summary>
        [XmlIgnore]
        public bool IsQueryChangedDesignTime { get; set; }

        [XmlIgnore] 
        public int NumberOfFrozenColumns { get; set; }

        public string XmlElementTag => throw new NotSupportedException();

        public void ReadXml(XmlReader xmlReader)
        {
            throw new NotSupportedException();
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A null or empty grid leaves OrderedFields untouched. Otherwise each call appends to any
        /// entries already in the list, so calling twice with a two-row grid yields four entries.
        /// </summary>
        public void SaveLayout(AlfaDataSet aPropDataSet)
        {
            if (AlfaDataSet.IsNullOrEmpty(aPropDataSet))
            {
                return;
            }   
            if (this.OrderedFields.FieldDef == null)
            {
                this.OrderedFields.FieldDef = new List<FieldDef>();
            }

            var cols = aPropDataSet.Columns;
            var selectedColIndex = cols.IndexOf(PropSelectedCol);
            // When the grid came from CreatePropsDataSet, this column holds the caption from
            // CommonUtil.GetPropTrCaption rather than the raw property name kept in the row Tag,
            // and that caption text is what gets stored.
            var nameColIndex = cols.IndexOf(PropNameCol); 
            foreach (AlfaDataSetRow row in aPropDataSet.Rows)
            {
                // Selected is shown as the Exclude column, so a checked row stores
                // IsIncludedInDataSet false and an unchecked row stores true.
                var isExported = !row.GetBool(selectedColIndex);
                var fieldDef = new FieldDef
                {
                    IsIncludedInDataSet = isExported,
                    Name = row.GetString(nameColIndex, true)
                };

                OrderedFields.FieldDef.Add(fieldDef);
            }
        }

        /// <summary>
        /// A null class returns only the three empty columns, without the captions and widths set
        /// below. Rows always start with Selected false, so entries already in OrderedFields are
        /// not reflected in the grid.
        /// </summary>
        public AlfaDataSet CreatePropsDataSet(AlfaModelSource ms, AlfaClass aClass)
        {
            var ds = new AlfaDataSet(String.Empty, String.Empty);
            ds.AddColumn(PropNameCol, AlfaValueType.String);
            ds.AddColumn(PropTypeCol, AlfaValueType.String);
            ds.AddColumn(PropSelectedCol, AlfaValueType.Boolean);

            if (aClass == null)
                return ds;

            AddClassPropertiesToPropsDataSet(ms, ds, aClass);

            var info = ds.Info = new AlfaDataSetInfo();
            var propExportedColCaption = Tr.TranslateMM("Exclude");

            // Widths 40, 10 and 7 go to Name, Type and Selected in that order, and the Selected
            // column carries the translated Exclude caption.
            info.CreateColInfo(Tr.TranslateMM("Property"), ds.Columns.IndexOf(PropNameCol), 40);
            info.CreateColInfo(Tr.TranslateMM(PropTypeCol), ds.Columns.IndexOf(PropTypeCol), 10);
            info.CreateColInfo(propExportedColCaption, ds.Columns.IndexOf(PropSelectedCol), 7, true);
            ds.SetDefaultSortColumns();
            info.ShowRowNumbers = false;
            if (this.OrderedFields.FieldDef == null || !this.OrderedFields.FieldDef.Any())
                return ds;

            ds.SetDefaultSortColumns();
            return ds;
        }

        private void AddClassPropertiesToPropsDataSet(AlfaModelSource ms, AlfaDataSet aDs, AlfaClass aClass)
        {
            var excludedProps = GetExcludedProperties(ms, aClass.Name);
            var propColIndex = aDs.Columns.IndexOf(PropNameCol);

            // Properties in the solution's exclusion list for this class, and those failing
            // IsEligible, are skipped; rows are ordered by raw property name, not by the caption
            // shown.
            foreach (AlfaProperty alfaProp in aClass.GlobalProperties
                .Cast<AlfaProperty>()
                .Where(p => !excludedProps.Contains(p.Name) && IsEligible(p))
                .OrderBy(p => p.Name))
            {
                aDs.AddEmptyRow();
                // AddEmptyRow appends at the end, so the new row sits at Count - 1.
                var rowIndex = aDs.Count - 1;

                // Set Tag AlfaQueryProperty
                var aQProp = new AlfaQueryProperty
                {
                    ClassName = aClass.Name,
                    ClassAlias = String.Empty,
                    Type = "Property",
                    Name = alfaProp.Name,
                    Reference = alfaProp.Reference
                };
                // The Tag keeps the raw name and reference, because the Name cell shows only the
                // translated caption.
                aDs[rowIndex].Tag = aQProp;

                aDs.PutValue(rowIndex, PropNameCol, CommonUtil.GetPropTrCaption(ms.Context, aClass, alfaProp.Name));
                aDs.CreateCellInfo(rowIndex, propColIndex, AlfaDataSetColSubType.Picture).Data = "SqlPropProp.gif";
                
                var propType = System.Enum.GetName(typeof(AlfaValueType), alfaProp.Type);
                aDs.PutValue(rowIndex, PropTypeCol, propType);
                var bPropExported = false;
                aDs.PutValue(rowIndex, PropSelectedCol, new AlfaBoolValue(bPropExported));
            }
        }

        public static bool IsEligible(AlfaProperty aProp)
        {
            // All four tests must hold; a persistent simple ByteArray property, for example, is
            // not eligible.
            var isEligible = !aProp.IsStatic && aProp.IsPersistent && aProp.IsSimple() && aProp.Type != AlfaValueType.ByteArray;
            return isEligible;
        }

        public List<string> GetExcludedProperties(AlfaModelSource ms, string? aClassName)
        {
            // A null or empty class name returns an empty list without asking the solution.
            if ((aClassName).IsEmptyOrNull())
            {
                return new List<string>();
            }
            var excludedProps = ms.Solution.GetClassExcludedProperties(aClassName).Cast<string>().ToList();
            return excludedProps;
        }

        /// <summary>
        /// Clears the grid's Exclude marks and includes every stored field, so the two stay in step.
        /// </summary>
        public void UnselectAllProps(AlfaDataSet aPropsDataSet)
        {
            SetAllPropsSelected(aPropsDataSet, false);
            SetAllFieldsSelected(false);
        }

        public void SelectAllProps(AlfaDataSet aPropsDataSet)
        {
            SetAllPropsSelected(aPropsDataSet, true);
            SetAllFieldsSelected(true);
        }

        public static void SetAllPropsSelected(AlfaDataSet aPropsDs, bool bSelected)
        {
            var idx = aPropsDs.GetColIndex(PropSelectedCol);
            foreach (AlfaDataSetRow row in aPropsDs.Rows)
            {
                row[idx].Set(new AlfaBoolValue(bSelected));
            }
        }

        public void SetAllFieldsSelected(bool bSelected)
        {
            // Unlike SaveLayout, this does not create a null list, so the call then changes no
            // stored fields.
            if (this.OrderedFields.FieldDef == null)
            {
                return;
            }
            // A selected row is excluded, as in SaveLayout, so the field is included when not selected.
            foreach (var fieldDef in this.OrderedFields.FieldDef)
            {
                fieldDef.IsIncludedInDataSet = !bSelected;
            }
        }
    }
}
