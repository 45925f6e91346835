/*
 * Holds the display and editing settings of one dataset cell, on top of the state it inherits from
 * DsInfoBase, and moves them to and from an AlfaBuffer. PutIntoBuffer always writes the newest
 * layout. GetFromBuffer reads the same fields in the same order and uses the stream version to
 * decide which trailing fields are present. The copy constructor rebuilds the range dataset, the
 * reference array and the selectable class names, and assigns the other fields it copies directly.
 * GetReferenceFromTagArray resolves a reference from the Tag object and can fall back to the
 * cell's own Reference.
 */
using QuanoLix;
using AlfaCore.ClassModel;
using System;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AlfaCore
{
    public class AlfaDataSetCellInfo : DsInfoBase
    {
        /// <summary>
        /// Text fields start as empty strings rather than null, and PutIntoBuffer writes each of
        /// them with no presence flag.
        /// </summary>
        string id = "";
        /// <summary>
        /// Column index of the cell. AlfaDataSetCellInfoArray uses it as the dictionary key when an
        /// info is added, removed by instance, re-keyed or copied.
        /// </summary>
        int iCol;
        int tabIndex;
        /// <summary>
        /// Cells start read-only. The range constructor sets this to false, and the (int, bool)
        /// constructor sets it from its argument.
        /// </summary>
        bool bReadOnly = true;
        bool bShowValue = true;
        /// <summary>
        /// Optional dataset attached to the cell. It is serialized in full inside the cell's own
        /// record, after a presence flag.
        /// </summary>
        AlfaDataSet range;
        Font font;
        object tag;
        AlfaDataSetColSubType subType;
        /// <summary>
        /// Spans default to 1, which means one column and one row.
        /// </summary>
        int colSpan = 1,
            rowSpan = 1;
        /// <summary>
        /// This flag is only stored, copied and serialized in this class. Nothing here disposes the
        /// font.
        /// </summary>
        bool bDisposeFont = false;
        bool bCanCopy = false,
            bCanPaste = false,
            bDrawAsHeader = false,
            bEditColExclusive = false,
            bEditRowExclusive = false;
        string hint = "";
        public bool RichTextSupport { get; set; } = false;
        AlfaDataSetCellHintType hintType;
        bool bCreatedByGui;
        string data = "";
        AlfaStrArray iconNames = new AlfaStrArray();
        string additionalPicture = "";
        string additionalPictureAltText = "";
        string placeholder = "";
        string legendText = "";
        string iconAltText = "";
        string objectSelector = "";
        string dynamicSelectorDef = "";
        /// <summary>
        /// Both size restrictions start at -1, and that value is written and read back like any
        /// other.
        /// </summary>
        int heightRestriction = -1;

        /// <summary>
        /// Reference and references are optional in the buffer. Each is written after a presence
        /// flag and read back as null when the flag is false.
        /// </summary>
        QuanoLix.AlfaReference reference;
        AlfaRefArray references;

        AlfaDsFilter linkFilter;
        AlfaDsFilter iconFilter;
        AlfaDsFilter colorFilter;
        AlfaDsFilter makeRefValueFilter;

        public int WidthRestriction { get; set; } = -1;
        public ValueChangeAction ValueChangeBehaviour { get; set; }
        /// <summary>
        /// Starts as an empty array. It makes IsObjectSelector true as soon as it holds any name.
        /// </summary>
        public AlfaStrArray SelectorSingleSelectionClassNames { get; set; } = new AlfaStrArray();
        public bool SelectorDisableDeletion { get; set; }
        /// <summary>
        /// Setting true switches ValueChangeBehaviour to TriggerValueChanged. Setting false resets
        /// it to the enum default only when it currently is TriggerValueChanged, so any other
        /// behaviour is left untouched.
        /// </summary>
        [Obsolete("TriggerPropertyValueChangedEvent property is obsolete. Use ValueChangeBehaviour = ValueChangeAction.TriggerValueChanged instead")]
        public bool TriggerPropertyValueChangedEvent { get { return ValueChangeBehaviour == ValueChangeAction.TriggerValueChanged; } set { if (value) { ValueChangeBehaviour = ValueChangeAction.TriggerValueChanged; } else if (ValueChangeBehaviour == ValueChangeAction.TriggerValueChanged) { ValueChangeBehaviour = default(ValueChangeAction); } } }
        public bool IsInherited { get; set; }
        public bool FailedToApplyChanges { get; set; }

        public AlfaDataSetCellInfo()
        {

        }

        /// <summary>
        /// A non-empty ObjectSelector on its own makes IsObjectSelector return true, and the same
        /// holds for DynamicSelectorDef.
        /// </summary>
        public string ObjectSelector { get { return objectSelector; } set { objectSelector = value; } }

        public string DynamicSelectorDef { get { return dynamicSelectorDef; } set { dynamicSelectorDef = value; } }

        /// <summary>
        /// The class names that are selectable in the selector cell.
        /// </summary>
        public string[] SelectableClassNames { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Set(anInfo) runs first for the inherited state, then the fields declared here are
        /// copied. Font, tag, filters, iconNames and SelectorSingleSelectionClassNames are assigned
        /// as-is, so both infos point at the same objects wherever those are reference types.
        /// </summary>
        public AlfaDataSetCellInfo(AlfaDataSetCellInfo anInfo)
        {
            Set(anInfo);
            id = anInfo.id;
            iCol = anInfo.iCol;
            tabIndex = anInfo.tabIndex;
            bReadOnly = anInfo.bReadOnly;
            bShowValue = anInfo.bShowValue;
            // A null range stays null. Otherwise the range is rebuilt through
            // CreateEmptyCopy(true) and CopyFrom instead of the source's range instance being
            // assigned.
            if (anInfo.range != null)
            {
                var range = anInfo.range.CreateEmptyCopy(true);
                range.CopyFrom(anInfo.range);
                this.range = range;
            }

            font = anInfo.font;
            tag = anInfo.tag;
            this.subType = anInfo.subType;
            colSpan = anInfo.colSpan;
            rowSpan = anInfo.rowSpan;
            bDisposeFont = anInfo.bDisposeFont;
            bCanCopy = anInfo.bCanCopy;
            bCanPaste = anInfo.bCanPaste;
            bDrawAsHeader = anInfo.bDrawAsHeader;
            bEditColExclusive = anInfo.bEditColExclusive;
            bEditRowExclusive = anInfo.bEditRowExclusive;
            hint = anInfo.hint;
            RichTextSupport = anInfo.RichTextSupport;
            hintType = anInfo.hintType;
            bCreatedByGui = anInfo.bCreatedByGui;
            data = anInfo.data;
            iconNames = anInfo.iconNames;
            placeholder = anInfo.placeholder;
            legendText = anInfo.legendText;
            iconAltText = anInfo.iconAltText;
            reference = anInfo.reference;
            ChoicePresentationStyle = anInfo.ChoicePresentationStyle;
            ValueChangeBehaviour = anInfo.ValueChangeBehaviour;
            objectSelector = anInfo.objectSelector;
            dynamicSelectorDef = anInfo.dynamicSelectorDef;
            RangeQueryDef = anInfo.RangeQueryDef;
            // ToArray creates a new array, so replacing an element in one info's
            // SelectableClassNames does not affect the other's.
            SelectableClassNames = anInfo.SelectableClassNames.ToArray();
            SelectorSingleSelectionClassNames = anInfo.SelectorSingleSelectionClassNames;
            SelectorDisableDeletion = anInfo.SelectorDisableDeletion;

            // A null reference array stays null. Otherwise a new AlfaRefArray is built from the
            // source's array.
            if (anInfo.references != null)
            {
                this.references = new AlfaRefArray(anInfo.references);
            }
            valueFormat = anInfo.valueFormat;
            linkFilter = anInfo.linkFilter;
            iconFilter = anInfo.iconFilter;
            colorFilter = anInfo.colorFilter;
            makeRefValueFilter = anInfo.makeRefValueFilter;
            heightRestriction = anInfo.heightRestriction;
            WidthRestriction = anInfo.WidthRestriction;
            FailedToApplyChanges = anInfo.FailedToApplyChanges;
        }

        /// <summary>
        /// These shorter constructors set only the column and the listed values. Everything else
        /// keeps the field defaults above, such as read-only, spans of 1 and restrictions of -1.
        /// </summary>
        public AlfaDataSetCellInfo(int aCol)
        {
            iCol = aCol;
        }
        public AlfaDataSetCellInfo(int aCol, bool aReadOnly)
        {
            iCol = aCol;
            bReadOnly = aReadOnly;
        }
        /// <summary>
        /// Attaching a range also makes the cell editable. The given dataset is stored as passed,
        /// without being rebuilt.
        /// </summary>
        public AlfaDataSetCellInfo(int aCol, AlfaDataSet aRange)
        {
            iCol = aCol;
            bReadOnly = false;
            range = aRange;
        }
        /// <summary>
        /// fgColor and bgColor are inherited fields, so they travel through the base-class parts of
        /// copying and serialization.
        /// </summary>
        public AlfaDataSetCellInfo(int aCol, Color aFgColor)
        {
            iCol = aCol;
            fgColor = aFgColor;
        }
        public AlfaDataSetCellInfo(int aCol, Color aFgColor, Color aBgColor)
        {
            iCol = aCol;
            fgColor = aFgColor;
            bgColor = aBgColor;
        }
        public AlfaDataSetCellInfo(int aCol, Color aFgColor, Color aBgColor, Font aFont)
        {
            iCol = aCol;
            fgColor = aFgColor;
            bgColor = aBgColor;
            font = aFont;
        }

        public string ID
        { get { return id; } set { id = value; } }

        public string Placeholder
        { get { return placeholder; } set { placeholder = value; } }

        public string LegendText
        { get { return legendText; } set { legendText = value; } }

        public string IconAltText
        { get { return iconAltText; } set { iconAltText = value; } }

        public bool DisposeFont
        { get { return bDisposeFont; } set { bDisposeFont = value; } }

        public AlfaDataSetColSubType SubType
        { get { return subType; } set { subType = value; } }

        public object Tag { get { return tag; } set { tag = value; } }

        /// <summary>
        /// Changing Col on an info that is already stored in an AlfaDataSetCellInfoArray does not
        /// move its dictionary entry. The entry moves only when AdaptKeysAfterRemoveColumn re-keys
        /// the array.
        /// </summary>
        public int Col { get { return iCol; } set { iCol = value; } }
        public string ColID { get; set; }

        public int TabIndex { get { return tabIndex; } set { tabIndex = value; } }

        public int ColSpan { get { return colSpan; } set { colSpan = value; } }

        public int RowSpan { get { return rowSpan; } set { rowSpan = value; } }

        public Font Font { get { return font; } set { font = value; } }

        public AlfaDataSet Range { get { return range; } set { range = value; } }

        public bool ReadOnly { get { return bReadOnly; } set { bReadOnly = value; } }

        public bool ShowValue { get { return bShowValue; } set { bShowValue = value; } }

        /// <summary>
        /// Returns the reference at refIndex from a TorlafenRefImageArray tag. Index 0 may also
        /// come from a single TorlafenRefImage tag. If neither gives a non-empty reference, the
        /// cell's own Reference is used when allowed, and otherwise Empty is returned. A null or
        /// negative index skips the tag lookup entirely.
        /// </summary>
        public QuanoLix.AlfaReference GetReferenceFromTagArray(int? refIndex, bool bGetFromCellByDefault = true)
        {
            try
            {
                // Example: refIndex 2 with a tag array of three entries returns the third
                // reference if it is non-empty. refIndex 0 with a single AlfaRefImage tag returns
                // that image's reference.
                int index = refIndex ?? -1;

                if (index >= 0)
                {
                    if (Tag is AlfaRefImageArray tagArray && tagArray.Count > 0)
                    {
                        // Any exception thrown during the tag lookup, including one from this
                        // indexed access, is caught below, and the cell-level fallback runs
                        // instead.
                        var reference = tagArray.GetReferences()[index];
                        if (!QuanoLix.AlfaReference.IsNullOrEmpty(reference))
                        {
                            return reference;
                        }
                    }

                    // Only index 0 is served from a single AlfaRefImage tag. Any other index with
                    // such a tag falls through to the cell's own Reference.
                    if (index == 0 && Tag is AlfaRefImage image && !QuanoLix.AlfaReference.IsNullOrEmpty(image.Reference))
                    {
                        return image.Reference;
                    }
                }
            }
            catch (Exception ex)
            {
                // The caught exception is logged at debug level and not rethrown.
                LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
            }

            // When bGetFromCellByDefault is false, callers get Empty rather than the cell's
            // Reference whenever the tag yields nothing.
            if (bGetFromCellByDefault && Reference != null && Reference.IsEmpty == false)
            {
                return Reference;
            }

            return QuanoLix.AlfaReference.Empty;
        }

        public QuanoLix.AlfaReference Reference { get { return reference; } set { reference = value; } }
        public AlfaRefArray References { get { return references; } set { references = value; } }
        public bool CanCopy { get { return bCanCopy; } set { bCanCopy = value; } }
        public bool CanPaste { get { return bCanPaste; } set { bCanPaste = value; } }
        public bool DrawAsHeader { get { return bDrawAsHeader; } set { bDrawAsHeader = value; } }
        public bool EditColExclusive { get { return bEditColExclusive; } set { bEditColExclusive = value; } }
        public bool EditRowExclusive { get { return bEditRowExclusive; } set { bEditRowExclusive = value; } }
        public string Hint { get { return hint; } set { hint = value; } }
        public AlfaDataSetCellHintType HintType { get { return hintType; } set { hintType = value; } }
        public bool CreatedByGui { get { return bCreatedByGui; } set { bCreatedByGui = value; } }

        /// <summary>
        /// More data for the cell as custom data.
        /// <para/>
        /// Currently used for Calendar cells with format "MC" (PresentationFormat.CustomDateWithClear) where the user can clear the selected date.
        /// Default is <see cref="ObdaLixCalendar.CalendarActionButtons.OK | ObdaLixCalendar.CalendarActionButtons.Cancel"/>.
        /// Can be changed to "Ok", "Clear" or no buttons as "" with <see cref="ObdaLixCalendar.CalendarActionButtons"/>.
        /// </summary>
        public string Data { get { return data; } set { data = value; } }
        public AlfaStrArray IconNames { get { return iconNames; } set { iconNames = value; } }
        public string AdditionalPicture { get { return additionalPicture; } set { additionalPicture = value; } }
        public string AdditionalPictureAltText { get { return additionalPictureAltText; } set { additionalPictureAltText = value; } }
        public AlfaDsFilter LinkFilter { get { return linkFilter; } set { linkFilter = value; } }
        public AlfaDsFilter IconFilter { get { return iconFilter; } set { iconFilter = value; } }
        public AlfaDsFilter ColorFilter { get { return colorFilter; } set { colorFilter = value; } }
        public AlfaDsFilter MakeRefValueFilter { get { return makeRefValueFilter; } set { makeRefValueFilter = value; } }
        public int HeightRestriction { get { return heightRestriction; } set { heightRestriction = value; } }

        public QuanoLix.InplaceEditChoicePresentationStyle? ChoicePresentationStyle { get; set; }

        /// <summary>
        /// If this column is an editable object reference cell, this determines the kind of query that is used to find objects that can be selected to the cell.
        /// </summary>
        public RangeQueryDefinitionForClassProperty RangeQueryDef { get; set; }

        /// <summary>
        /// Returns true if the cell is an editable object reference cell.
        /// </summary>
        public bool IsObjectSelector => RangeQueryDef != null || !string.IsNullOrEmpty(ObjectSelector) || !string.IsNullOrEmpty(DynamicSelectorDef) || SelectorSingleSelectionClassNames.Any() || SelectableClassNames.Any();

        // **********************************************
        // Binár stream PutIntoBuffer/GetFromBuffer: 28.12.10
        // **********************************************
        internal void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            // Writes a true flag followed by the filter, or a false flag alone. getFilter in
            // GetFromBuffer mirrors this and returns null on false.
            void putFilter(AlfaDsFilter aFilter)
            {
                if (aFilter != null)
                {
                    aBuffer.Put(true);
                    aFilter.PutIntoBuffer(aBuffer);
                }
                else
                {
                    aBuffer.Put(false);
                }
            }

            // The write order below is the binary layout. GetFromBuffer reads the same fields in
            // exactly this order, so adding, removing or moving a field here needs the matching
            // change there and, for older streams, a version check.
            BasePutIntoBuffer(aBuffer);
            aBuffer.Put(id);
            aBuffer.Put(iCol);
            aBuffer.Put(tabIndex);
            aBuffer.Put(bReadOnly);
            aBuffer.Put(bShowValue);
            // Optional values use a boolean presence flag before the payload. The reader checks
            // the flag and sets the field to null when it is false.
            if (range != null)
            {
                aBuffer.Put(true);
                range.PutIntoBuffer(aBuffer);
            }
            else
            {
                aBuffer.Put(false);
            }

            if (font != null)
            {
                aBuffer.Put(true);
                aBuffer.Put(font);
            }
            else
            {
                aBuffer.Put(false);
            }

            // Enums are written as int and cast back on read, so renumbering an enum's members
            // changes the meaning of values already stored.
            aBuffer.Put((int)this.subType);
            aBuffer.Put(colSpan);
            aBuffer.Put(rowSpan);
            aBuffer.Put(bDisposeFont);
            aBuffer.Put(bCanCopy);
            aBuffer.Put(bCanPaste);
            aBuffer.Put(bDrawAsHeader);
            aBuffer.Put(bEditColExclusive);
            aBuffer.Put(bEditRowExclusive);
            aBuffer.Put(hint);
            aBuffer.Put((int)hintType);
            aBuffer.Put(bCreatedByGui);
            aBuffer.Put(data);
            aBuffer.Put(placeholder);
            aBuffer.Put(legendText);
            aBuffer.Put(iconAltText);

            if (reference != null)
            {
                aBuffer.Put(true);
                reference.PutIntoBuffer(aBuffer);
            }
            else
            {
                aBuffer.Put(false);
            }

            if (references != null)
            {
                aBuffer.Put(true);
                references.PutIntoBuffer(aBuffer);
            }
            else
            {
                aBuffer.Put(false);
            }

            putFilter(linkFilter);
            putFilter(iconFilter);
            putFilter(colorFilter);

            aBuffer.Put(heightRestriction);
            aBuffer.Put((int)ValueChangeBehaviour);
            // The nullable style is written as a flag plus its int value, so null survives the
            // round trip instead of turning into the enum's zero value.
            if (ChoicePresentationStyle != null)
            {
                aBuffer.Put(true);
                aBuffer.Put((int)ChoicePresentationStyle);
            }
            else
            {
                aBuffer.Put(false);
            }
            // The selector string, width restriction and dynamic selector definition come between
            // the choice style and the icon names. Their position must stay matched with the
            // reader.
            aBuffer.Put(objectSelector);
            aBuffer.Put(WidthRestriction);
            aBuffer.Put(dynamicSelectorDef);
            // Icon names are written as one comma-joined string. For example, names a and b are
            // written as "a,b" and split on commas when read back.
            aBuffer.Put(iconNames.ToString(","));
            aBuffer.Put(RichTextSupport);
            // Writes the version 9 form: a presence flag, then the query definition and the
            // instance-dependent flag. The writer does not emit the flagless form that versions 7
            // and 8 used.
            if (RangeQueryDef != null)
            {
                aBuffer.Put(true);
                aBuffer.Put(RangeQueryDef.QueryDefinition);
                aBuffer.Put(RangeQueryDef.IsInstanceDepentent);
            }
            else
            {
                aBuffer.Put(false);
            }
            // Selectable class names are joined with commas. The reader splits them with
            // RemoveEmptyEntries, so an empty array is written as an empty string and read back as
            // an empty array.
            aBuffer.Put(string.Join(",", SelectableClassNames));
            aBuffer.Put(SelectorSingleSelectionClassNames.ToCommaString());
            aBuffer.Put(SelectorDisableDeletion);
        }

        /// <summary>
        /// Gets the class from the buffer.
        /// </summary>
        /// <param name="aBuffer">The buffer.</param>
        /// <param name="streamVersion">Version is used for choosing buffer get actions.</param>
        internal void GetFromBuffer(AlfaBuffer aBuffer, byte streamVersion)
        {
            AlfaDsFilter getFilter()
            {
                if (aBuffer.GetBoolean())
                {
                    var filter = new AlfaDsFilter();
                    filter.GetFromBuffer(aBuffer);
                    return filter;
                }
                else
                {
                    return null;
                }
            }

            // streamVersion is passed to the base reader as well. Everything up to RichTextSupport
            // is read for every version, and the version decides only which trailing fields
            // follow.
            BaseGetFromBuffer(aBuffer, streamVersion);
            id = aBuffer.GetString();
            iCol = aBuffer.GetInt();
            tabIndex = aBuffer.GetInt();
            bReadOnly = aBuffer.GetBoolean();
            bShowValue = aBuffer.GetBoolean();
            if (aBuffer.GetBoolean())
            {
                // The range dataset instance comes from AlfaSerializedDataSet.CreateDataSet with
                // this buffer, and then fills itself from the same buffer.
                range = AlfaSerializedDataSet.CreateDataSet(aBuffer);
                range.GetFromBuffer(aBuffer);
            }
            else
            {
                range = null;
            }

            // The font flag written by PutIntoBuffer decides whether a font record follows.
            font = aBuffer.GetBoolean() ? aBuffer.GetFont() : null;

            // The cast does no range check, so a stored int with no matching member still yields a
            // value of the enum type.
            subType = (AlfaDataSetColSubType)aBuffer.GetInt();
            colSpan = aBuffer.GetInt();
            rowSpan = aBuffer.GetInt();
            bDisposeFont = aBuffer.GetBoolean();
            bCanCopy = aBuffer.GetBoolean();
            bCanPaste = aBuffer.GetBoolean();
            bDrawAsHeader = aBuffer.GetBoolean();
            bEditColExclusive = aBuffer.GetBoolean();
            bEditRowExclusive = aBuffer.GetBoolean();
            hint = aBuffer.GetString();
            hintType = (AlfaDataSetCellHintType)aBuffer.GetInt();
            bCreatedByGui = aBuffer.GetBoolean();
            data = aBuffer.GetString();

            placeholder = aBuffer.GetString();
            legendText = aBuffer.GetString();
            iconAltText = aBuffer.GetString();

            if (aBuffer.GetBoolean())
            {
                // A new AlfaReference is created for each read that has its flag set, then filled
                // from the buffer.
                reference = new QuanoLix.AlfaReference();
                reference.GetFromBuffer(aBuffer);
            }
            else
            {
                reference = null;
            }

            if (aBuffer.GetBoolean())
            {
                references = new AlfaRefArray();
                references.GetFromBuffer(aBuffer);
            }
            else
            {
                references = null;
            }
            // The three filters are read in the same order putFilter wrote them: link, icon,
            // color.
            linkFilter = getFilter();
            iconFilter = getFilter();
            colorFilter = getFilter();
            heightRestriction = aBuffer.GetInt();
            ValueChangeBehaviour = (ValueChangeAction)aBuffer.GetInt();
            if (aBuffer.GetBoolean())
            {
                ChoicePresentationStyle = (InplaceEditChoicePresentationStyle)aBuffer.GetInt();
            }
            else
            {
                ChoicePresentationStyle = null;
            }

            objectSelector = aBuffer.GetString();

            WidthRestriction = aBuffer.GetInt();
            dynamicSelectorDef = aBuffer.GetString();
            // Rebuilds the icon names from the comma-joined string written by PutIntoBuffer.
            iconNames = new AlfaStrArray(aBuffer.GetString(), ",");
            RichTextSupport = aBuffer.GetBoolean();
            // Streams of version 7 and 8 carry the range query as a bare string with no presence
            // flag. For them a RangeQueryDef is always created, with instance dependence false.
            // Below version 7 nothing is read, and RangeQueryDef keeps its current value.
            if (streamVersion >= 7 && streamVersion < 9)
            {
                var queryDef = aBuffer.GetString();
                RangeQueryDef = new RangeQueryDefinitionForClassProperty(queryDef, false);
            }
            // From version 9 on, a presence flag comes before the query and its instance-dependent
            // flag. The && means that flag is read only for versions that have it. Example:
            // version 8 reads the bare string above and skips this block, while version 9 with a
            // false flag leaves RangeQueryDef unassigned.
            if (streamVersion >= 9 && aBuffer.GetBoolean())
            {
                var queryDef = aBuffer.GetString();
                var instanceDependent = aBuffer.GetBoolean();
                RangeQueryDef = new RangeQueryDefinitionForClassProperty(queryDef, instanceDependent);
            }
            // Selectable class names exist from version 7, and the single-selection names and
            // deletion flag from version 8. For older streams these reads are skipped, and the
            // properties keep their current values, which for a new instance are empty arrays and
            // false.
            if (streamVersion >= 7)
            {
                SelectableClassNames = aBuffer.GetString().Split(",", StringSplitOptions.RemoveEmptyEntries);
            }
            if (streamVersion >= 8)
            {
                SelectorSingleSelectionClassNames = new AlfaStrArray(aBuffer.GetString(), ",");
                SelectorDisableDeletion = aBuffer.GetBoolean();
            }
        }
    }

}
