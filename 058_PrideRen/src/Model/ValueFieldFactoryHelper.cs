using PrideRen.Infrastructure;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.ClassModel;
using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.AutoSuggestLists;
using PrideRen.AlfaViewRelatedClasses;
using PrideRen.InplaceEditing;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.InplaceEditing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;
using MibeNor.Model.Response.AlfaControlModels.ValueControl;
using SearcheableClassData = PrideRen.AutoSuggestSearchList.SearcheableClassData;

namespace PrideRen.Model;

public class ValueFieldFactoryHelper
{

    /// <summary>
    /// Matched by exact, case-sensitive List.Contains on the property name in IsPropEditable; a
    /// name in this list makes the property non-editable before any of the type-based checks run.
    /// </summary>
    private static List<string> NonEditableProperties = new List<string>()
    { "REFSTR", "ID", "ALFA_INSTID", "MANDATEMASK", "CREATION_DATE", "CREATION_USER", "LAST_UPDATE_USER", "LAST_UPDATE", "CREATION_USER_REF", "ALFA_LICENSE_POLICY", "LEADLANGUAGE", "Stereotype"};

    /// <summary>
    /// Used twice for multi-select object selectors: as the number of items loaded into the
    /// dropdown at first and in the error text shown when more objects are selected, so changing it
    /// changes both together.
    /// </summary>
    private const int InstanceSelectorMaxNumberOfItemsToDisplay = 300;

    /// <summary>
    /// Read only by GetValueDecorationData, which asks it for upload restrictions when the value
    /// type is Picture.
    /// </summary>
    private readonly PicturePickerControlModelFactory? _picturePickerControlModelFactory;
    /// <summary>
    /// The model source taken from the presentation manager; all reference images, instance reads,
    /// class lookups, view manager and icon manager calls in this class go through it.
    /// </summary>
    private readonly AlfaModelSource ms;
    /// <summary>
    /// Created once per helper in the constructor and also stored as _alfaDataSetFactory, so
    /// datasets made through either field come from the same context.
    /// </summary>
    private readonly AlfaContext cntx;
    private readonly IRuntimePathManager _pathManager;
    /// <summary>
    /// Supplies, per class property, the range query definition, the selectable class names and the
    /// selector name used by the suggestor and selector methods.
    /// </summary>
    private readonly PropertyRangeHelper _propertyRangeHelper;
    private readonly IAssociatedObjectPropertiesService _associatedObjectPropertiesService;
    /// <summary>
    /// Creates the query executors that run range SQL in both CreateRangeDataSetFromSqlAndSource
    /// and CreateRangeDataSetFromInstanceDependentSql.
    /// </summary>
    private readonly IGeneralQueryExecutorFactory _generalQueryExecutorFactory;
    /// <summary>
    /// Set to the model source's DB; used only to split base references into IN expressions for
    /// instance-dependent range queries.
    /// </summary>
    private readonly IAlfaDatabaseQueryService _alfaDatabaseQueryService;
    private readonly IAlfaDataSetFactory _alfaDataSetFactory;

    /// <summary>
    /// The names of the properties that are handled specially.
    /// </summary>
    public static class PropertyNames
    {
        /// <summary>
        /// The logical name of the properties that represent the objectState, if any.
        /// </summary>
        public const string ObjectState = "ObjectState";

        /// <summary>
        /// The logical name of the properties that represent the icon.
        /// </summary>
        public const string Icon = "Icon";

        /// <summary>
        /// The logical name of the properties that represent the class specific release status.
        /// </summary>
        public const string Status = "Status";
    };

    /// <summary>
    /// Chooses how booleans are shown: with Combo they become the strings from _boolHelper, with
    /// the other styles the raw bool datum is kept.
    /// </summary>
    public enum BoolStyle { Check, Switch, Combo };

    /// <summary>
    /// Initialized to Combo and never assigned in the constructor, so for every instance booleans
    /// take the string path: ToUniversalType gives "String", GetUniversalAndStringValues returns
    /// text, and ConfigureBooleanShaping passes false.
    /// </summary>
    public readonly BoolStyle BooleanStyle = BoolStyle.Combo;

    /// <summary>
    /// The one place bool-to-string and string-to-bool conversion happens; GetBoolString, GetBool,
    /// GetBooleanRange and ConfigureBooleanShaping all delegate to it.
    /// </summary>
    private readonly BooleanRangeHelper _boolHelper = new BooleanRangeHelper();

    /// <summary>
    /// Only these six types have their own universal name; every other type, for example String,
    /// Text or Reference, falls back to "String" in ToUniversalType.
    /// </summary>
    private static readonly IDictionary<AlfaValueType, string> _mapAlfaToUniversalType = new Dictionary<AlfaValueType, string>()
    {
        {AlfaValueType.Boolean, "Boolean"},
        {AlfaValueType.Date, "Date"},
        {AlfaValueType.DateTime, "DateTime"},
        {AlfaValueType.Time, "Time"},
        {AlfaValueType.Integer, "Integer"},
        {AlfaValueType.Real, "Real"},
    };

    /// <summary>
    /// Both date format methods test membership here, so a value type outside these three gets no
    /// format info and no formatted text.
    /// </summary>
    private static readonly AlfaValueType[] _dateTimeKindTypes = new[] { AlfaValueType.Date, AlfaValueType.DateTime, AlfaValueType.Time };

    /// <summary>
    /// In GenerateFieldRangeAndSelectValue, values of these types are matched against row
    /// references, while all other value types are matched against the string in column 0.
    /// </summary>
    private static readonly AlfaValueType[] _refValueTypes = new[] { AlfaValueType.Reference, AlfaValueType.ReferenceArray, AlfaValueType.RefImage, AlfaValueType.RefImageArray };

    /// <summary>
    /// Same four types as _refValueTypes in another order; only IsObjectSelectorValueType reads it
    /// and it only uses Contains, so the order does not matter.
    /// </summary>
    private static readonly AlfaValueType[] _objectSelectorValueTypes = new[] { AlfaValueType.Reference, AlfaValueType.RefImage, AlfaValueType.ReferenceArray, AlfaValueType.RefImageArray };

    /// <summary>
    /// Plain per-instance cache keyed by class-and-stereotype name and filled lazily by
    /// SetValueFieldFromRefImageArray; a null settings result is stored too, so a missing class is
    /// not looked up again.
    /// </summary>
    private readonly Dictionary<string, AlfaClassSettings> _classSettingsHash = new Dictionary<string, AlfaClassSettings>();

    /// <summary>
    /// Four placeholders in order: class name, search properties, show properties, sort properties;
    /// FormatSelectorEntryDef escapes every argument before substituting it, so quotes or angle
    /// brackets in names keep the XML well formed.
    /// </summary>
    private static readonly string _selectorEntryDefTemplate = "<Class Name = \"{0}\" SearchProperty = \"{1}\" ShowProperties = \"{2}\" SortProperties = \"{3}\"></Class>";

    /// <summary>
    /// Only the presentation manager is checked; the other dependencies are stored as given, and
    /// the picture picker factory may be null according to its type.
    /// </summary>
    public ValueFieldFactoryHelper(IAlfaPresentationManagerAccessor pmAccessor, PicturePickerControlModelFactory? picturePickerControlModelFactory, IRuntimePathManager pathManager, PropertyRangeHelper propertyRangeHelper, IAssociatedObjectPropertiesService associatedObjectPropertiesService, IGeneralQueryExecutorFactory generalQueryExecutorFactory)
    {
        // Fails with ArgumentNullException when the accessor has no presentation manager, before
        // any field is set.
        ArgumentNullException.ThrowIfNull(pmAccessor.PresentationManager, nameof(pmAccessor.PresentationManager));

        AlfaPresentationManager pm = pmAccessor.PresentationManager;
        this.ms = pm.ModelSource;
        // Each helper owns its own AlfaContext built on the shared model source.
        this.cntx = new AlfaContext(this.ms);
        // The same context object doubles as IAlfaDataSetFactory, used to build the single-column
        // copies of instance-dependent range results.
        _alfaDataSetFactory = cntx;
        // The model source's DB provides the size-aware IN expression splitting for
        // instance-dependent range queries.
        _alfaDatabaseQueryService = ms.DB;
        _picturePickerControlModelFactory = picturePickerControlModelFactory;
        _pathManager = pathManager;
        _propertyRangeHelper = propertyRangeHelper;
        _associatedObjectPropertiesService = associatedObjectPropertiesService;
        _generalQueryExecutorFactory = generalQueryExecutorFactory;
    }

    /// <summary>
    /// Returns the universal type translated from an alfa value type.
    /// </summary>
    /// <param name="valType"></param>
    /// <returns></returns>
    public string ToUniversalType(AlfaValueType valType)
    {
        // This check has to come before the dictionary lookup, because Boolean is in the map as
        // "Boolean"; in Combo style a boolean is carried as text, so Boolean gives "String" while
        // Integer still gives "Integer" and Text falls back to "String".
        if (valType == AlfaValueType.Boolean && this.BooleanStyle == BoolStyle.Combo)
            return "String";
        
        if (!_mapAlfaToUniversalType.TryGetValue(valType, out var result))
            return "String";

        return result;
    }

    /// <summary>
    /// Returns the string representation of a value together with its format info in case of date/time AlfaValues.
    /// </summary>
    /// <param name="val"></param>
    /// <param name="presObj"></param>
    /// <param name="_pathManager"></param>
    /// <returns></returns>
    public (object? CustomViewAlfaValue, string? ValueToText, string? FullTextIfAny) GetUniversalAndStringValues(AlfaValue? val, AlfaPresentationObject presObj, IRuntimePathManager _pathManager)
    {
        // Defaults returned for a null value or an undefined non-boolean value: (null, "", null).
        object? customViewAlfaValue = null;
        string valueToText = "";
        string? fullTextIfAny = null;

        // Booleans are handled before the Defined check, so an undefined AlfaBoolValue still goes
        // through _boolHelper and gets its string.
        var alfaBoolVal = val as AlfaBoolValue;
        if (alfaBoolVal != null)
        {
            if (BooleanStyle == BoolStyle.Combo)
            {
                // In Combo style the view value and the text are the same string.
                valueToText = _boolHelper.GetBoolString(alfaBoolVal);
                customViewAlfaValue = valueToText;
            }
            else 
                customViewAlfaValue = alfaBoolVal.Datum;
        }
        else if (val is not null && val.Defined())
        {
            var vt = val.Type;
            switch (vt)
            {
                // Integer and Real keep the raw datum as the view value and use the datum's
                // default ToString, which follows the current culture, as text.
                case AlfaValueType.Integer:
                    customViewAlfaValue = ((AlfaIntValue)val).Datum;
                    valueToText = ((AlfaIntValue)val).Datum.ToString();
                    break;
                case AlfaValueType.Date:
                case AlfaValueType.DateTime:
                case AlfaValueType.Time:
                {
                    // Date kinds leave valueToText empty; their display text comes back as the
                    // third item, built from the current culture's short patterns by
                    // GetFormattedDateTextIfAny.
                    customViewAlfaValue = ((AlfaDateTimeValue)val).Datum;
                    fullTextIfAny = GetFormattedDateTextIfAny(val);
                    break;
                }
                case AlfaValueType.Real:
                    customViewAlfaValue = ((AlfaRealValue)val).Datum;
                    valueToText = ((AlfaRealValue)val).Datum.ToString();
                    break;
                case AlfaValueType.Picture:
                {
                    AlfaImage image = ((AlfaPicValue)val).Datum;
                    // The picture is registered on the presentation object through the path
                    // manager given as a parameter, and the returned string is used as both text
                    // and view value.
                    valueToText = presObj.AddPictureFile(image, _pathManager);
                    customViewAlfaValue = valueToText;
                    break;
                }
                default:
                    // Any other defined type uses the translated string when there is one, else
                    // the plain ToString.
                    valueToText = val.ToTranslatedString() ?? val.ToString()!;
                    customViewAlfaValue = valueToText;
                    break;
            }
        }

        return (customViewAlfaValue, valueToText, fullTextIfAny);
        
    }

    /// <summary>
    /// Sets the necessary properties in the value field which serves as an object selector.
    /// Returns the selected references.
    /// </summary>
    /// <param name="result"></param>
    /// <param name="alfaValue"></param>
    /// <param name="aRef"></param>
    /// <param name="isClassSelectorDefined"></param>
    public AlfaReference[]? SetObjectSelectorModelProperties(ValueFieldModelBase result, AlfaValue? alfaValue, AlfaReference aRef, bool isClassSelectorDefined)
    {
        // Stays null for null or undefined values and for the aRef fallback, so callers only get
        // references when the value itself held some.
        AlfaReference[]? selectedRefs = null;
        // The mode depends only on isClassSelectorDefined, and it is set even when the value is
        // null.
        result.ObjectSelectorMode = isClassSelectorDefined ? ValueFieldModelBase.ObjectSelectorModes.SelectorDefined : ValueFieldModelBase.ObjectSelectorModes.TenantSelectorDefinedForClass;
        // Text is cleared first; only the single-Reference branch overwrites it, with the
        // CRLF-joined full text from SetValueFieldFromRefImageArray.
        result.Text = string.Empty;
            
        // Without a value the field becomes an empty single-select and the method returns before
        // the multi-select limits are applied.
        if (alfaValue is null)
        {
            result.IsMultiSelect = false;
            result.Value = new InplaceEditFieldMultiValueTextModel(){ PrimaryText = string.Empty, SecondaryText = string.Empty, Values = Array.Empty<string>(), Texts = Array.Empty<string>()};
                
            return selectedRefs;
        }
            
        if (alfaValue is AlfaRefValue { } refValue)
        {
            if (!refValue.Defined())
            {
                result.Value = new InplaceEditFieldMultiValueTextModel(){ PrimaryText = string.Empty, SecondaryText = string.Empty, Values = Array.Empty<string>(), Texts = Array.Empty<string>()};
                result.IsMultiSelect = false;
                result.Text = string.Empty;
                    
                return selectedRefs;
            }
                
            var refImages = ms.GetRefImages(new AlfaRefArray(refValue.Datum));
            (selectedRefs, result.Text) = SetValueFieldFromRefImageArray(refImages, result);
            result.IsMultiSelect = false;
        }
        else if (alfaValue is AlfaRefCValue { } refCValue)
        {
            // IsMultiSelect is set before the empty check, so an undefined or empty reference
            // collection still yields a multi-select field, but it returns before the item limits
            // are set.
            result.IsMultiSelect = true;
            if (!refCValue.Defined() || refCValue.Datum.Count == 0)
            {
                result.Value = new InplaceEditFieldMultiValueTextModel(){ PrimaryText = string.Empty, SecondaryText = string.Empty, Values = Array.Empty<string>(), Texts = Array.Empty<string>()};
                return selectedRefs;
            }

            AlfaRefImageArray refImages = new AlfaRefImageArray();
            // Each reference is resolved with its own GetRefImage call, in collection order, so
            // the displayed order matches the stored order.
            foreach (AlfaReference aRef2 in refCValue.Datum)
            {
                AlfaRefImage refImage = ms.GetRefImage(aRef2);
                refImages.Add(refImage);
            }

            // Only the references are kept here; Text stays empty for collections, unlike the
            // single-reference branch.
            selectedRefs = SetValueFieldFromRefImageArray(refImages, result).CurrentTableRefs;
        }
        else if (alfaValue is AlfaRefImageArrayValue { } refImagesArrayValue)
        {
            // An empty or undefined image array gives an empty multi-select field and returns
            // before the item limits are set.
            if (!refImagesArrayValue.Defined() || refImagesArrayValue.Datum.Count == 0)
            {
                result.Value = new InplaceEditFieldMultiValueTextModel(){ PrimaryText = string.Empty, SecondaryText = string.Empty, Values = Array.Empty<string>(), Texts = Array.Empty<string>()};
                result.IsMultiSelect = true;
                
                return selectedRefs;
            }
                
            var refImagesList = refImagesArrayValue.Datum;
            // The images already carry their captions, so no image lookups are needed; class names
            // for icons are still fetched inside the helper.
            selectedRefs = SetValueFieldFromRefImageArray(refImagesList, result).CurrentTableRefs;
        }
        else if (alfaValue is AlfaRefImageValue { } refImagesValue)
        {
            // A single RefImage builds its model directly and never touches IsMultiSelect, so the
            // field keeps whatever multi-select setting it had before.
            if (refImagesValue.Defined())
            {
                var refImage = refImagesValue.Datum;
                selectedRefs = new AlfaReference[1] { refImage.Reference };
                result.Value = new InplaceEditFieldMultiValueTextModel(){ PrimaryText = refImage.Image, SecondaryText = string.Empty, Values = new[] {refImage.Reference.ToString()}, Texts = new[] {refImage.Image}, FullText = refImage.Image};
            }
            else
            {
                result.Value = new InplaceEditFieldMultiValueTextModel(){ PrimaryText = string.Empty, SecondaryText = string.Empty, Values = Array.Empty<string>(), Texts = Array.Empty<string>()};
            }
        }
        else if (!AlfaReference.IsNullOrEmpty(aRef))
        {
            var refImage = ms.GetRefImage(aRef);
            result.Value = new InplaceEditFieldMultiValueTextModel(){ PrimaryText = refImage.Image, SecondaryText = string.Empty, Values = new[] {refImage.Reference.ToString()}, Texts = new[]{refImage.Image}, FullText = refImage.Image};
        }
        else
            result.Value = new InplaceEditFieldMultiValueTextModel(){ PrimaryText = string.Empty, SecondaryText = string.Empty, Values = Array.Empty<string>(), Texts = Array.Empty<string>()};
            
        // Reached only by branches that did not return early, so the limits are set for non-empty
        // collections and for a RefImage value on a field that was already multi-select.
        if (result.IsMultiSelect)
        {
            result.OnloadDropdownMaxItemsCount = InstanceSelectorMaxNumberOfItemsToDisplay;
            result.MaxSelectedItemsExceededErrorMessage = Tr.Translate($"The selector does not support more than {InstanceSelectorMaxNumberOfItemsToDisplay} objects.  Please use the related data workbench to edit the referenced data.");
        }
        
        return selectedRefs;
    }

    /// <summary>
    /// Loads all referenced instances in one GetInstances call, then asks the solution for the
    /// navigation view and tool of each loaded instance's class-and-stereotype name; only instances
    /// whose tool name is not blank produce a link.
    /// </summary>
    public void SetAppLink(AlfaReference[] aRef, ValueFieldModelBase result)
    {
        var instRefArray = new AlfaInstRefArray(new AlfaRefArray(aRef));
        // Fills the entries of instRefArray, whose Flag and Instance are read below; entries
        // without the Success flag are skipped.
        ms.GetInstances(instRefArray);
        List<string> urls = new List<string>();
        foreach (var instance in instRefArray.Cast<AlfaInstRef>()
                     .Where(ir => ir.Flag == IRFlag.Success)
                     .Select(ir => ir.Instance))
        {
            if (instance != null)
            {
                var solution = ms.Solution;
                var (view, toolName) = solution.GetClassNavigationView(instance.ClassAndStereotypeName);
                if (!string.IsNullOrWhiteSpace(toolName))
                {
                    urls.Add(ApplicationLinkFactory.GetLink(ms, view, toolName, instance.Reference));
                }
            }
        }
        
        // RefUrls is null rather than an empty array when no link was built, while MayHaveIcon is
        // set to true in every case.
        result.RefUrls = urls.Count > 0 ? urls.ToArray() : null;
        result.MayHaveIcon = true;
    }

    /// <summary>
    /// Returns both the short date and the short time pattern of the current culture for any of the
    /// three date kinds, even for Date or Time alone, and null for other types.
    /// </summary>
    public DateTimeFormatInfoModel? GetDateTimeFormatInfoIfAny(AlfaValueType valueType)
    {
        if (!_dateTimeKindTypes.Contains(valueType))
            return null;

        var dateTimeFormatInfo = DateTimeFormatInfo.CurrentInfo;
        // Every 't' in the short time pattern becomes 'a', so a pattern such as "h:mm tt" is
        // returned as "h:mm aa"; the date pattern is passed on unchanged.
        string timeFormat = dateTimeFormatInfo.ShortTimePattern.Replace("t", "a");
        return new DateTimeFormatInfoModel(dateTimeFormatInfo.ShortDatePattern, timeFormat);
    }
    
    /// <summary>
    /// Returns null for non-date types and for undefined values; otherwise formats the datum with
    /// the current culture's short patterns.
    /// </summary>
    private string? GetFormattedDateTextIfAny(AlfaValue value)
    {
        var valueType = value.Type;
        if (!_dateTimeKindTypes.Contains(valueType))
            return null;

        if (!value.Defined())
            return null;

        var dateTimeFormatInfo = DateTimeFormatInfo.CurrentInfo;
        DateTime dateTimeValue = ((AlfaDateTimeValue)value).Datum;
        switch (valueType)
        {
            case AlfaValueType.Date:
                return dateTimeValue.ToString(dateTimeFormatInfo.ShortDatePattern);
            case AlfaValueType.Time:
                return dateTimeValue.ToString(dateTimeFormatInfo.ShortTimePattern);
            case AlfaValueType.DateTime:
                // DateTime joins the short date and the short time text with a single space.
                return  dateTimeValue.ToString(dateTimeFormatInfo.ShortDatePattern) + " " + dateTimeValue.ToString(dateTimeFormatInfo.ShortTimePattern);
            default:
                throw new InvalidOperationException("GetFormattedDateTextIfAny called for invalid AlfaValue type.");
        }
    }

    /// <summary>
    /// Each flag is an independent test on the value type; upload restrictions are created only for
    /// Picture, and the switch flag needs both a Boolean type and the caller's switch request.
    /// </summary>
    public (bool IsLongTextControl, bool IsSwitchControl, bool isPictureControl, bool isMUEControl, bool isDefaultInplaceControl,  FileUploadRestrictionsModel? ControlRestrictionsModel) GetValueDecorationData(AlfaValueType vt, bool bShowBoolAsSwitch)
    {
        var bIsLongTextControl = vt == AlfaValueType.Text;
        var bSwitchControl = vt == AlfaValueType.Boolean && bShowBoolAsSwitch;
        var bIsPictureControl = vt is AlfaValueType.Picture;
        var bIsMUEControl = vt is AlfaValueType.Url;
        var bIsDefaultInplaceControl = vt == AlfaValueType.Unknown;
        FileUploadRestrictionsModel? restrictionsModel = bIsPictureControl ? _picturePickerControlModelFactory.CreatePictureUploadRestrictions() : null;
        return (bIsLongTextControl, bSwitchControl, bIsPictureControl, bIsMUEControl, bIsDefaultInplaceControl, restrictionsModel);
    }

    public string? SecondaryTextFromCount(int aCount)
    {
        // Gives the count of further items after the first: 3 gives "+2", while 1, 0 or a negative
        // count give an empty string, never null.
        return aCount > 1 ? "+" + (aCount - 1) : string.Empty;
    }

    /// <summary>
    /// Builds the fixed captions of the selector popup together with the virtual path of the system
    /// icon "nodata.png".
    /// </summary>
    public ValueFieldTextsModel CreateTextsModel()
    {
        return new ValueFieldTextsModel()
        {
            NoDataToDisplayText = Tr.Translate(  "No data to display"  ),                      
            AdvancedSearchButtonCaption = Tr.Translate(  "Advanced search"  ),
            ClearAllButtonCaption = Tr.Translate(  "Clear selected"  ),
            SelectAllButtonCaption = Tr.Translate(  "Select all" ),
            NoDataImagePath = _pathManager.GetSystemIconVirtualPath("nodata.png")
        };
    }

    /// <summary>
    /// Expects at least one entry, since index 0 is read for the primary text without a check; the
    /// calling branches guard against empty input first.
    /// </summary>
    private (AlfaReference[] CurrentTableRefs, string? CellText) SetValueFieldFromRefImageArray(AlfaRefImageArray refImages, ValueFieldModelBase result)
    {
        string? cellText;
        // Always marks the field multi-select; the single-reference caller switches it back
        // afterwards.
        result.IsMultiSelect = true;
        cellText = refImages[0].Image;
        var texts = new List<string>();
        var imagePaths = new List<string?>();
        var currentTableRefs = new List<AlfaReference>();
        // One batch call returns class-and-stereotype names for all the references, instead of one
        // call per reference.
        Dictionary<AlfaReference, string> refClassData = ms.GetClassAndStereotypeName(new AlfaRefArray(refImages));

                
        foreach (AlfaRefImage refImage in refImages)
        {
            var currentRef = refImage.Reference;
            currentTableRefs.Add(currentRef);
            var image = refImage.Image;
            texts.Add(refImage.Image);
                    
            // A reference without a class name still gets a null entry, so imagePaths stays
            // aligned by index with the references and texts.
            if (!refClassData.TryGetValue(currentRef, out string className) || string.IsNullOrEmpty(className))
            {
                imagePaths.Add(null);
                continue;
            }
        
            // Class settings are fetched once per class name for the life of this helper; the
            // fetched result is stored even when it is null.
            if (!_classSettingsHash.TryGetValue(className, out var instanceClassSettings))
            {
                instanceClassSettings = ms.Context.GetClassSettings(className);
                _classSettingsHash.Add(className, instanceClassSettings);
            }
        
            if (instanceClassSettings is not null)
            {
                // The class settings' Picture is the icon name for every instance of that class.
                imagePaths.Add(instanceClassSettings!.Picture);
            }
            else
                imagePaths.Add(null);
        }

        var currentTableRefsStrings = currentTableRefs.Select(ri => ri.ToString()).ToArray();
        var svgIcons = new List<string?>();
        var hasAppLinks = false;
        // Converts icon names to gallery virtual paths and puts an empty string where there is no
        // icon; for three references where only the second class has a picture the result is ["",
        // path, ""].
        foreach (var icon in imagePaths)
        {
            var iconVirtualPath = string.Empty;
            if (!string.IsNullOrEmpty(icon))
            {
                hasAppLinks = true;  
                iconVirtualPath =_pathManager.GetGalleryIconVirtualPath(icon, ms.IconManager.GetIconType(icon));
            }
                    
            svgIcons.Add(iconVirtualPath);
        }
        // IconPaths is null when no reference had an icon, so the client gets no icon column at
        // all.
        var iconPaths = hasAppLinks? svgIcons.ToArray() : null;
        var secondaryText = SecondaryTextFromCount(currentTableRefs.Count);
        // FullText joins every caption with CRLF; it is also returned as the cell text that the
        // single-reference branch stores in Text.
        var fullText = string.Join("\r\n", texts);
        result.Value = new InplaceEditFieldMultiValueTextModel()
                { PrimaryText = cellText, SecondaryText = secondaryText, Values = currentTableRefsStrings, Texts = texts, FullText = fullText, IconPaths = iconPaths};
        return (currentTableRefs.ToArray(), fullText);
    }

    /// <summary>
    /// Reads row selection flags set earlier, for example by SetRangeSelection, and writes indices,
    /// native values and texts into the field; a null or empty dataset leaves the field untouched.
    /// </summary>
    public void GenerateFieldRangeUsingSelectedRows(ValueFieldModelBase aField, AlfaDataSet dataset, bool isIntEnum = false)
    {
        if (AlfaDataSet.IsNullOrEmpty(dataset))
            return;

        aField.IsRange = true;
        // Multi-select follows the dataset's selection mode, which SetRangeSelection sets to Multiple
        // for string collections.
        aField.IsMultiSelect = dataset.SelectionMode == DataSetSelMode.Multiple;
        // Captured before aField.Value is replaced at the end, so it can serve as fallback text
        // when no row is selected; Convert.ToString turns a null value into an empty string.
        string existingValueText = Convert.ToString(aField.Value);
        string? cellText = null;
        var rows = dataset.Rows;
        var selectedIndices = new List<int>();
        var rangeSelectedValues = new List<string>();
        var texts = new List<string>();
        
        for (int index = 0; index < rows.Count; index++)
        {
            var row = rows[index];
            if (row.IsSelected)
            {
                selectedIndices.Add(index);
                // Column 0 holds the native value, which goes into RangeSelectedValues and
                // FullText whatever isIntEnum is.
                var rowValue = row.GetString(0);
                rangeSelectedValues.Add(rowValue);
                // The first selected row's native value becomes the primary text.
                if (cellText == null)
                    cellText = rowValue;

                // For integer enums the displayed texts come from column 1 instead of the native
                // value in column 0.
                if (isIntEnum)
                {
                    cellText = row.GetString(1);
                    texts.Add(cellText);
                }
                else
                    texts.Add(rowValue);
            }
        }
        
        // Computed before the fallback below, so zero selected rows give an empty secondary text.
        var secondaryText = SecondaryTextFromCount(selectedIndices.Count);
        //sa tratam eventualitatea in care avem o valoare adaugata dar nu avem nici o valoare selectata
        if (!selectedIndices.Any())
        {
            // With no selected row the primary text and the only text fall back to the existing
            // value, while RangeSelectedValues stays empty and FullText is therefore "".
            cellText = existingValueText;
            texts.Add(existingValueText ?? string.Empty);
        }
        aField.Text = cellText;
        aField.RangeSelectedIndexes = selectedIndices;
        aField.RangeSelectedValues = rangeSelectedValues;
        // Unlike the object selector models, Values is not set here; selected values travel in
        // RangeSelectedValues.
        aField.Value = new InplaceEditFieldMultiValueTextModel()
        {
            PrimaryText = cellText,
            SecondaryText = secondaryText,
            FullText = string.Join("\r\n", rangeSelectedValues),
            Texts = texts            
        };
    }

    /// <summary>
    /// Selects rows by matching the value itself instead of reading row flags, and does not change
    /// the dataset's own selection; a null or empty dataset leaves the field untouched.
    /// </summary>
    public void GenerateFieldRangeAndSelectValue(ValueFieldModelBase aField, AlfaDataSet dataset, AlfaValue? val)
    {
        if (AlfaDataSet.IsNullOrEmpty(dataset))
            return;

        aField.IsRange = true;
        aField.IsMultiSelect = dataset.SelectionMode == DataSetSelMode.Multiple;
        var selectedIndices = new List<int>();
        var rangeSelectedValues = new List<string>();
        var texts = new List<string>();
        var rows = dataset.Rows;
        string? cellText = null;

        // Shares the lists and cellText with the enclosing method; both value and text come from
        // column 0, so there is no integer-enum caption variant here.
        void addSelectedRow(int rowIndex, AlfaDataSetRow row)
        {
            selectedIndices.Add(rowIndex);
            string nativeRowValue = row.GetString(0);
            rangeSelectedValues.Add(nativeRowValue);

            if (cellText == null)
                cellText = nativeRowValue;

            var rowText = row.GetString(0);
            texts.Add(rowText);
        }

        // A null or undefined value selects nothing: the field gets empty lists, a null primary
        // text and an empty secondary text.
        if (val != null && val.Defined())
        {
            if (_refValueTypes.Contains(val.Type))
            {
                // Every reference kind becomes a flat reference array, so one loop below handles
                // all four types.
                var selectedReferences = val.Type switch
                {
                    AlfaValueType.Reference => new[] { ((AlfaRefValue)val).Datum },
                    AlfaValueType.ReferenceArray => ((AlfaRefCValue)val).Datum.Cast<AlfaReference>().ToArray(),
                    AlfaValueType.RefImage => new[] { ((AlfaRefImageValue)val).Datum.Reference },
                    AlfaValueType.RefImageArray => ((AlfaRefImageArrayValue)val).Datum.Select(el => el.Reference).ToArray(),
                    _ => throw new AlfaSolutionException(Tr.Translate("Not supported value type: " + val.Type)),
                };
                
                // Rows are scanned in dataset order, so the selected entries follow the dataset's
                // order, not the order inside the value.
                for (int index = 0; index < rows.Count; index++)
                {
                    var row = rows[index];
                    if (selectedReferences.Contains(row.Reference))
                        addSelectedRow(index, row);
                }
            }
            else
            {
                // A String value is matched by its translated string while a StringArray is
                // matched by its raw items, so a String only matches when column 0 holds the
                // translated form; other types, such as Integer, throw AlfaSolutionException.
                var selectedStringValues = val.Type switch
                {
                    AlfaValueType.String => new[] { val.ToTranslatedString() },
                    AlfaValueType.StringArray => ((AlfaStrCValue)val).Datum.ToArray(),
                    _ => throw new AlfaSolutionException(Tr.Translate("Not supported value type: " + val.Type)),
                };
                
                for (int index = 0; index < rows.Count; index++)
                {
                    var row = rows[index];
                    // Array.Contains uses default string equality, so matching is exact and
                    // case-sensitive.
                    if (selectedStringValues.Contains(row.GetString(0)))
                        addSelectedRow(index, row);
                }
            }
        }

        aField.Text = cellText;
        var secondaryText = SecondaryTextFromCount(selectedIndices.Count);
        aField.RangeSelectedIndexes = selectedIndices;
        aField.RangeSelectedValues = rangeSelectedValues;
        aField.Value = new InplaceEditFieldMultiValueTextModel()
        {
            PrimaryText = cellText,
            SecondaryText = secondaryText,
            FullText = string.Join("\r\n", rangeSelectedValues),
            Texts = texts
        };
    }

    /// <summary>
    /// Any exception from creating the dataset is written to the debug log and dropped, so a bad
    /// range gives null.
    /// </summary>
    public AlfaDataSet? GetRangeDataSet(string range, bool bSort, bool bEmptyLine, string translatedRange = "")
    {
        AlfaDataSet? rangeDs = null;
        try
        {
            rangeDs = cntx.CreateRangeDataSet(range, bSort, bEmptyLine, translatedRange);
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(LogSubjects.General, ex.Message);
        }

        return rangeDs;
    }

    public AlfaDataSet? GetEnumDataset(string enumName, bool bSort, bool bEmptyLine)
    {
        // When the name has more than one part separated by ':', the second part is used, so "A:B"
        // looks up "B" and any third part is ignored.
        var enumNameParts = new AlfaStrArray(enumName, ':');
        if (enumNameParts.Count > 1)
            enumName = enumNameParts[1];

        // Only AlfaCoreException is turned into null; other exceptions reach the caller, unlike
        // GetRangeDataSet, which catches everything.
        try
        {
            return cntx.CreateEnumDataSet(enumName, bSort, bEmptyLine);
        }
        catch (AlfaCoreException)
        {
            return null;
        }
    }

    /// <summary>
    /// Acts only on String, StringArray and Text properties, and changes aVal in place.
    /// </summary>
    public void TranlateStringValue(AlfaClass aClass, AlfaProperty aProp, AlfaValue aVal)
    {
        if (aProp.Type == AlfaValueType.String || aProp.Type == AlfaValueType.StringArray || aProp.Type == AlfaValueType.Text)
        {
            string text = "";
            if (aVal.Defined())
                text = aVal.ToString();

            // The value is first rewritten with its own string form, an empty string when
            // undefined, so it holds the untranslated text even when no translation applies.
            aVal.Set(text);

            // All three conditions must hold; the translation for the model's data culture
            // replaces the text only when it is defined and not empty.
            if (ms.IsTranslationCulture() && aProp.IsTranslatable && aClass.EnableInstanceTranslation)
            {
                AlfaTrValue translation = aVal.GetTranslation(ms.DataCulture);
                string translatedText = "";
                if (translation != null && translation.Defined())
                    translatedText = translation.Datum;

                if (!string.IsNullOrEmpty(translatedText))
                    aVal.Set(translatedText);
            }
        }
    }

    /// <summary>
    /// Creates the XML definition of a dynamic selector for the given classes.
    /// </summary>
    /// <param name="aClassNames"></param>
    /// <param name="caption"></param>
    /// <returns></returns>
    public string CreateDynamicSelectorInfo(IEnumerable<string> aClassNames, string caption)
    {
        var sol = ms.Solution;
        var vm = ms.ViewManager;
                  
        // GetRefs is a lazy local iterator, so the selector lookups run while string.Join
        // enumerates it, using the sol and vm captured above.
        return string.Join("\r\n",
            EnumerableExtensions.ToEnumerable("<ObjectSelectorDef Name = \"Selector\" Pages = \"SimplePage\" Caption = \""+SecurityElement.Escape(caption)+"\">").Concat(GetRefs())
                .Append("</ObjectSelectorDef>"
                ));

        IEnumerable<string> GetRefs()
        {
            // OrderBy with the default comparer sorts by the current culture, which fixes the
            // order of the Class elements.
            foreach (var clName in aClassNames.OrderBy(n => n))
            {
                var classSettings = sol.GetClassSettings(clName, false);
                if (classSettings is null)
                    continue;
                        
                var selectorName = classSettings.Selector;
                // The alias is resolved first, and a name without ':' is then looked up directly
                // as a selector definition; the first class entry wins, and without one the
                // class's own search, preview and sort properties are used.
                selectorName = vm.GetSelectorAliasName(selectorName);
                if (!selectorName.Contains(':'))
                {
                    // The lookup uses the alias resolved above.
                    var selectorDef = vm.GetSelectorDef(selectorName);
                    var entry = selectorDef?.ClassEntries?.Cast<AlfaSelectorClassEntry>()
                        .FirstOrDefault();
                    if (entry is not null)
                        yield return MakeSelectorEntryDef(entry, classSettings);
                    else
                        yield return FormatSelectorEntryDef(clName, classSettings.SearchProperties, classSettings.PreviewProperties, classSettings.SortProperties);
                            
                    // Skips the colon branch below, so a plain selector name never reaches
                    // CreateDefaultSelector.
                    continue;
                }


                // A name containing ':' goes through CreateDefaultSelector, which reads the XML
                // object; when that yields no class entry the loop falls through to the
                // class-settings element below.
                if (!string.IsNullOrEmpty(selectorName))
                {
                    var selectorDef = CreateDefaultSelector(selectorName);
                    var entry = selectorDef?.ClassEntries?.Cast<AlfaSelectorClassEntry>().FirstOrDefault();
                    if (entry is not null)
                    {
                        yield return MakeSelectorEntryDef(entry, classSettings);
                        continue;
                    }
                }
                    
                // Last fallback for a class: the element is built only from its class settings.
                string str = FormatSelectorEntryDef(clName, classSettings.SearchProperties, classSettings.PreviewProperties, classSettings.SortProperties);
                yield return str;
            }
        }
    }
    
    private static string FormatSelectorEntryDef(string className, string searchProperties, string showProperties, string sortProperties)
    {
        // SecurityElement.Escape turns <, >, &, " and ' into XML entities, so a caption or
        // property list such as "A & B" is written as "A &amp; B".
        return string.Format(_selectorEntryDefTemplate, SecurityElement.Escape(className), SecurityElement.Escape(searchProperties), SecurityElement.Escape(showProperties), SecurityElement.Escape(sortProperties));
    }

    /// <summary>
    /// Takes the properties from the entry's DataSetDef when present and otherwise from the class
    /// settings; the class name always comes from the entry, so the element can name a different
    /// class than the one being iterated.
    /// </summary>
    private static string MakeSelectorEntryDef(AlfaSelectorClassEntry entry, AlfaClassSettings cs)
    {
        var dataSetDef = entry.DataSetDef;
        string searchProperties = "";
        string showProperties = "";
        string sortProperties = "";
        if (dataSetDef is not null)
        {
            searchProperties =dataSetDef.SearchProperties;
            showProperties = dataSetDef.ShowProperties;
            sortProperties = dataSetDef.SortProperties;
        }
        else
        {
            searchProperties = cs.SearchProperties;
            showProperties = cs.PreviewProperties;
            sortProperties = cs.SortProperties;    
        }
        
        var str = FormatSelectorEntryDef(entry.ClassName, searchProperties, showProperties, sortProperties);
        return str;
    }

    /// <summary>
    /// Builds an AutoSuggestList using the class names gathered from the the dynamic selector information associated
    /// with a particular control. The list is empty if the dynamic selector does not exist, or mentions no classes. 
    /// </summary>
    /// <param name="ctrl"></param>
    /// <returns></returns>
    public AutoSuggestList? CreateControlSuggestor(AlfaControl ctrl)
    {
        // Role controls use a dedicated suggestor and skip the range and selectable-class lookups
        // below.
        if (ctrl.SubType == "Role")
        {
            return _associatedObjectPropertiesService.CreateSuggestorForRole(ctrl);
        }

        // dinamic selector code begins here.
        QuanoLix.AlfaReference? baseRef = ctrl.View?.BaseReference;
        var propName = (ctrl.ControlDef as ValueControlDef)?.PropertyName;
        // Both a property name and a base reference are needed; without either the method returns
        // null.
        if (!string.IsNullOrEmpty(propName) && !AlfaReference.IsNullOrEmpty(baseRef))
        {
            // The base instance's class-and-stereotype name is the key for the class settings
            // passed to both range helper calls.
            string className = cntx.GetClassAndStereotypeName(baseRef!);
            //This is the dynamic Selector
            var propRangeDefinition = _propertyRangeHelper.TryGetRangeQueryDefinitionForClassProperty(propName, 
                () => cntx.ModelSource.FindClassById(baseRef!.ClassId!)?.GetProperty(propName), cntx.GetClassSettings(className));
            
            // Tells the selectable-class lookup whether a range query was found for the property.
            bool noRangeDefinitionFromProperty = propRangeDefinition == null;
            var selectableClassNames = _propertyRangeHelper.TryGetSelectableClassNamesForClassProperty(propName, 
                () => cntx.ModelSource.FindClassById(baseRef.ClassId!)?.GetProperty(propName), 
                cntx.GetClassSettings(className), noRangeDefinitionFromProperty) ?? Array.Empty<string>();

            List<SearcheableClassData> allSelectableClasses = new List<SearcheableClassData>();
            
                    
            // Example: two selectable classes plus a range definition give three entries, the last
            // one being the base instance's own class with the query text and its
            // instance-dependence flag.
            if (selectableClassNames.Length > 0 || propRangeDefinition != null)
            {
                if(selectableClassNames != null)
                    allSelectableClasses.AddRange(selectableClassNames.Select(clname => new SearcheableClassData(clname)));
                
                if(propRangeDefinition != null)
                    allSelectableClasses.Add(new SearcheableClassData(className, new RangeQueryDefinitionForClassProperty(propRangeDefinition.QueryDefinition, propRangeDefinition.IsInstanceDepentent)));
            
                
                // The path manager here is resolved from the model source's service provider, not
                // taken from _pathManager, and the control's base reference is attached to the
                // list.
                return new AutoSuggestSearchList(cntx.ModelSource, allSelectableClasses, cntx.ModelSource.ServiceProvider.GetRequiredService<IRuntimePathManager>())
                    { BaseReference = baseRef };
            }    
        }

        return null;
    }

    /// <summary>
    /// Returns just the class names of a selector info. If selectable classes are not set, the class names are gathered 
    /// from the selector entries.
    /// </summary>
    /// <param name="selInfo"></param>
    /// <returns></returns>
    public IEnumerable<string> GetSelectableClassNamesFromSelectorInfo(AlfaSelectorInfo selInfo)
    {
        // Explicit selectable classes take precedence; otherwise the class names of the selector
        // definition's entries are returned, or nothing when there is no definition or no entries.
        if (selInfo == null)
            return Enumerable.Empty<string>();
            
        if (selInfo.SelectableClasses.Count > 0)
            return selInfo.SelectableClasses;

        var selectorEntries = selInfo.SelectorDef?.ClassEntries;
        if (selectorEntries == null)
            return Enumerable.Empty<string>();
            
        // Lazy projection, so it reflects the entries as they are when the caller enumerates it.
        return selectorEntries.Cast<AlfaSelectorClassEntry>().Select(ce => ce.ClassName);
    }
    
    public AutoSuggestList? CreateSuggestorFromSelectorInfo(AlfaSelectorInfo selInfo)
    {
        // Returns AutoSuggestList.Empty, not null, for every case where no list can be built.
        if (selInfo == null)
            return AutoSuggestList.Empty;

        // A missing SelectorDef gives no lookahead query. The later check on selDef only matters for
        // the class-entry branch.
        var lookaheadQuery = selInfo.SelectorDef?.LookaheadQuery;
        // Without selectable classes and without a lookahead query the result is empty, even if
        // the selector definition has class entries.
        if (selInfo.SelectableClasses.Count == 0 && string.IsNullOrEmpty(lookaheadQuery))
            return AutoSuggestList.Empty;

        // A lookahead query takes precedence over class entries and is searched over the explicit
        // selectable classes.
        if (!string.IsNullOrEmpty(lookaheadQuery))
            return new AutoSuggestSearchList(ms, selInfo.SelectableClasses, lookaheadQuery, _pathManager);

        var selDef = selInfo.SelectorDef;
        // The class-entry list is only used when there is neither a lookahead query nor, through
        // the check above, an empty selectable-class set.
        if (selDef != null && selDef.ClassEntries.Count > 0)
            return new AutoSuggestSearchList(ms, selDef.ClassEntries.GetClassNames(), _pathManager);
        
        return AutoSuggestList.Empty;
    }

    public InplaceEditFieldEditorCommandResponseModel CreateEditSearchResponseModel(AlfaDataSet rangeDs, AlfaValue? aVal, string? cellID, bool isIntEnum)
    {
        // Wraps the chooser built from the range dataset into a response tied to the given cell
        // ID.
        var editorModel = CreateInlineEditorFromRangeDataSet(rangeDs, aVal, isIntEnum);
        
        return new InplaceEditFieldEditorCommandResponseModel() { Editor = editorModel, ID = cellID };
    }

    public ResponseModelPart CreateEditSearchResponseModelForControl(AlfaControl ctrl)
    {
        var baseRef = ctrl.View?.BaseReference;
        // The checks run in a fixed order: instance, then value control definition, then property
        // name; each one throws AlfaSolutionException.
        if (AlfaReference.IsNullOrEmpty(baseRef))
        {
            throw new AlfaSolutionException(Tr.Translate(QuanoLix.AlfaUIControlTexts.err_NoInstanceAssociated.GetDescription()));
        }
     
        if (ctrl.ControlDef is not ValueControlDef cProp)
        {
            throw new AlfaSolutionException(Tr.Translate(AlfaUIControlTexts.err_NotAValueControl.GetDescription()));
        }
        
        if (string.IsNullOrEmpty(ctrl.PropertyName))
        {
            throw new AlfaSolutionException(Tr.Translate(AlfaUIControlTexts.err_NoPropertyForValueControl.GetDescription()));
        }
            
        // Indicator controls use their own Data string as the current value instead of reading the
        // property from the base instance.
        var aVal = cProp.SubType == "Indicator" ? new AlfaStrValue(ctrl.Data) : ms.GetValue(baseRef, ctrl.PropertyName);

        return CreateEditSearchResponseModel(cProp.RangeDataset, aVal, ctrl.Id, cProp.IsIntEnum);
    }

    private InplaceEditFieldEditorModel? CreateInlineEditorFromRangeDataSet(AlfaDataSet rangeDs, AlfaValue? aVal, bool isIntEnumColumn)
    {
        // An empty or null range dataset gives a chooser with no items and no selection.
        if (AlfaDataSet.IsNullOrEmpty(rangeDs))
            return new InplaceEditFieldChooserModel() { Items = Array.Empty<string>() };

        // An undefined value compares as an empty string, which can match an empty first row.
        string currentValueString = aVal?.Defined() == true ? aVal.ToString() : string.Empty;
        int? currentRowIndexIfAny = null;
        var items = new List<string>(rangeDs.Count);
        var hints = new List<string>(rangeDs.Count);
        var hintColIdx = rangeDs.GetColIndex("Hint");
        var rangeRows = rangeDs.Rows;
        for (int i = 0; i < rangeRows.Count; i++)
        {
            var rowValue = rangeRows[i].GetString(0);
            // For integer enums the item text comes from column 1, while matching still uses
            // column 0; with rows ("1","Low") and ("2","High") and value 2 the items are
            // ["Low","High"] and the selection is [1].
            var itemValue = isIntEnumColumn ? rangeRows[i].GetString(1) : rowValue;
            items.Add(itemValue);
            // The hint column is found by the name "Hint"; when it is absent, Hints is sent as
            // null rather than an empty list.
            if (hintColIdx > -1)
                hints.Add(rangeRows[i].GetString(hintColIdx));
            
            // Only the first matching row is selected, so duplicate values in column 0 select the
            // earliest one.
            if (!currentRowIndexIfAny.HasValue && rowValue == currentValueString)
            {
                currentRowIndexIfAny = i;
            }
        }

        return new InplaceEditFieldChooserModel()
        {
            Items = items,
            Hints = hints.Count> 0? hints : null,
            SelectedIndices = currentRowIndexIfAny is not null ? new[] { currentRowIndexIfAny.GetValueOrDefault() } : null
        };
    }

    /// <summary>
    /// Tries to create a selector information for a control. UserData of the control must contain
    /// a reference (AlfaRefValue) or a reference array (AlfaRefCValue) of the instances the control is referencing.
    /// Returns null if a property is not found, or the selector cannot be defined. 
    /// </summary>
    /// <param name="control"></param>
    /// <returns></returns>
    private AlfaSelectorInfo? CreateSelecotInfoForRoleType(AlfaControl control)
    {
        // Throws ArgumentNullException when the control's definition is not a role definition.
        var roleCtrlDef = control.ControlDef as RoleValueControlDef;
        ArgumentNullException.ThrowIfNull(roleCtrlDef, nameof(roleCtrlDef));
        var selInfo = new AlfaSelectorInfo();

        // The current selection is taken from UserData only when it is a reference image array
        // with data; other UserData leaves the selection empty.
        if (control.UserData is AlfaRefImageArrayValue refArrayValue && refArrayValue.Datum is not null)
        {
            selInfo.Selection.AddRange(refArrayValue.Datum.Select(v => v.Reference).ToArray());
        }
        //Test:
        //rolul e organizational unit sau persoana (interne)       
        if (roleCtrlDef.RoleTypeTraits.HasFlag(RoleTypeTraitsFlags.OrganizationUnitAllowed) && roleCtrlDef.RoleTypeTraits.HasFlag(RoleTypeTraitsFlags.PersonAllowed))
        {
            // When both organization units and persons are allowed, the tenant alias of the
            // default role search selector is used, and if it is empty a dynamic selector over
            // both classes is built.
            var selecName = ms.ViewManager.GetSelectorAliasName(AlfaControlDef.default_RoleEditorSearch_ObjectSelector);
            //if the tenant has not defined a selector:
        if (string.IsNullOrEmpty(selecName))
        {
            string dynSelDef = CreateDynamicSelectorInfo(new []{"OrgaUnit","Person"}, string.Empty);
            FillSelectorInfoFromDynamicSelectorDef(selInfo, dynSelDef, null);
        }
        else
        {
            FillSelectorInfo(selInfo, selecName, Array.Empty<string>(), Array.Empty<string>());
        }

        // Any of the "several" flags or the Relation flag makes this combined selector
        // multi-select.
        selInfo.MultiSelect = roleCtrlDef.RoleTypeTraits.HasFlag( RoleTypeTraitsFlags.SeveralPersonsAllowed ) ||
                              roleCtrlDef.RoleTypeTraits.HasFlag( RoleTypeTraitsFlags.SeveralOrganizationsAllowed ) ||
                              roleCtrlDef.RoleTypeTraits.HasFlag( RoleTypeTraitsFlags.Relation );
        }
        else
        {
            //Test:
            //rolul e organizational unit sau persoana (interne)       
            var stType = roleCtrlDef.RoleTypeTraits.HasFlag(RoleTypeTraitsFlags.OrganizationUnitAllowed) ? "OrgaUnit" : "Person";
            // The solution's class selector for the chosen type is alias-resolved only when it is
            // not empty; when nothing is found a dynamic selector for that single type is built.
            var className = ms.Solution.GetClassSelector(stType);
            if (!string.IsNullOrEmpty(className))
            {
                className = ms.ViewManager.GetSelectorAliasName(className);
            }

            if (!string.IsNullOrEmpty(className))
            {
                FillSelectorInfo(selInfo, className, Array.Empty<string>(), Array.Empty<string>());
            }
            else
            {
                //update the info to create one from the dynamic selector
                string dynSelDef = CreateDynamicSelectorInfo(new []{stType}, string.Empty);
                FillSelectorInfoFromDynamicSelectorDef(selInfo, dynSelDef, null);
            }

            // The multi-select flag has to match the chosen type: a person-only role with
            // SeveralPersonsAllowed is multi-select, but with only SeveralOrganizationsAllowed it
            // is not, unless Relation is set.
            selInfo.MultiSelect = (stType == "OrgaUnit"
                                      ? roleCtrlDef.RoleTypeTraits.HasFlag(RoleTypeTraitsFlags.SeveralOrganizationsAllowed)
                                      : roleCtrlDef.RoleTypeTraits.HasFlag(RoleTypeTraitsFlags.SeveralPersonsAllowed)) ||
                                  roleCtrlDef.RoleTypeTraits.HasFlag(RoleTypeTraitsFlags.Relation);
        }

        return selInfo;
    }
    
    /// <summary>
    /// Tries to create a selector information for a control. Return null if a selector value is not set, or cannot be
    /// found in the view manager, or the control does not correspond to an instance.
    /// </summary>
    /// <param name="ctrl"></param>
    /// <returns></returns>
    public AlfaSelectorInfo? CreateControlSelectorInfo(AlfaControl ctrl)
    {
        // Role controls are handled entirely by the role path, which never returns null.
        if (ctrl.ControlDef is RoleValueControlDef)
            return CreateSelecotInfoForRoleType(ctrl);
    
        var baseRef = ctrl.View?.BaseReference;
        var propName = ctrl.PropertyName;
        if (AlfaReference.IsNullOrEmpty(baseRef))
            return null;

        var selInfo = new AlfaSelectorInfo();
        // The current references are put into the selection before the class and property checks,
        // so they are read even when the method later returns null.
        selInfo.Selection.AddRange(GetPropRefValue(baseRef, propName).ToArray());

        var cls = ms.FindClassById(baseRef.ClassId);
        if (cls is null)
            return null;
            
        var prop = cls.GetProperty(propName);
        if (prop is null)
            return null;

        var clName = ms.GetClassAndStereotypeName(baseRef);
        var classSettings = ms.Solution.GetClassSettings(ms.GetClassAndStereotypeName(baseRef), false);
        // The range helper supplies an explicit selector name for the property; it decides between
        // the dynamic and the named selector paths below.
        var dynamicSelector = _propertyRangeHelper.TryGetSelectorNameForClassProperty(propName, clName, () => prop);
        // Null from the helper becomes an empty array, which FillSelectorInfo treats as "no
        // overrides".
        var selectableClasses = _propertyRangeHelper.TryGetSelectableClassNamesForClassProperty(propName, () => prop, classSettings, true);
        if (selectableClasses == null)
        {
            selectableClasses=Array.Empty<string>();
        }
        // Without a selector name the property's type info must list target classes: none throws
        // InvalidOperationException, more than one builds a dynamic selector captioned with the
        // property caption, and exactly one falls through to return null.
        if (string.IsNullOrEmpty(dynamicSelector))
        {
            var tis = prop.TypeInfo;
            if (tis is null || tis.Count == 0)
            {
                throw new InvalidOperationException(string.Format(
                    Tr.Translate("Attempt to create selector for non-reference property {0}.{1}"), cls.Name,
                    propName));
            }

            if (tis.Count > 1)
            {
                var dynSelDef = CreateDynamicSelectorInfo(tis, prop.Caption.TranslateMM());
                if (!string.IsNullOrEmpty(dynSelDef))
                {
                    FillSelectorInfoFromDynamicSelectorDef(selInfo, dynSelDef, string.Empty);
                    selInfo.MultiSelect = IsMultiSelectComputer();
                    
                    return selInfo;
                }
            }
        }
        // A named selector is alias-resolved, and the selectable classes are passed as overrides
        // that decide which entries are shown in the combo box.
        if (!string.IsNullOrEmpty(dynamicSelector))
        {
            //get selector name part on right
            dynamicSelector = ms.ViewManager.GetSelectorAliasName(dynamicSelector);
            FillSelectorInfo(selInfo, dynamicSelector, selectableClasses, Array.Empty<string>());
            selInfo.MultiSelect = IsMultiSelectComputer();
            return selInfo;
        }

        return null;

        // Multi-select for ReferenceArray properties, and for shadow Reference properties whose
        // back property is a ReferenceArray; a plain Reference gives false.
        bool IsMultiSelectComputer()
        {
            
            return prop.Type == AlfaValueType.ReferenceArray || ((prop.IsShadow && prop.Type == AlfaValueType.Reference)
                ? ms.ClassModelManager.GetBackProperty(prop)?.Type == AlfaValueType.ReferenceArray
                : false);
        }
    }

    private IEnumerable<AlfaReference> GetPropRefValue(AlfaReference instRef, string propName)
    {
        // A null property name throws even when the instance reference is empty.
        ArgumentNullException.ThrowIfNull(propName, nameof(propName));

        if (AlfaReference.IsNullOrEmpty(instRef))
            return Enumerable.Empty<AlfaReference>();

        var objVal = ms.GetValue(instRef, propName);
        if (objVal.Defined())
        {
            // All four reference kinds become one sequence of references; any other type, or an
            // undefined value, gives an empty sequence.
            return objVal.Type switch
            {
                AlfaValueType.Reference => ((AlfaRefValue)objVal).Datum.ToEnumerable(),
                AlfaValueType.ReferenceArray => ((AlfaRefCValue)objVal).Datum,
                AlfaValueType.RefImage => ((AlfaRefImageValue)objVal).Datum.ToEnumerable().Select(v => v.Reference),
                AlfaValueType.RefImageArray => ((AlfaRefImageArrayValue)objVal).Datum.Select(v => v.Reference),
                _ => Enumerable.Empty<AlfaReference>()
            };
        }

        return Enumerable.Empty<AlfaReference>();
    }

    /// <summary>
    /// Accepts "name" for a stored selector definition and "viewName:xmlObjectName" for an
    /// XML-defined selector; an empty name, or a name with more than one ':', leaves the selector
    /// info unchanged.
    /// </summary>
    public void FillSelectorInfo(AlfaSelectorInfo aSelectorInfo, string aSelectorName, ICollection<string> overriddenClassNames, ICollection<string> lastChanceClassNames)
    {
        // Decides which class entries the selector offers: an empty entry list gets entries
        // created from the overrides, or from the last-chance names when there are no overrides; a
        // filled list with overrides has ShowInComboBox set per entry; otherwise nothing changes.
        void adjustSelectorClassEntries(AlfaSelectorDef selDef, ICollection<string> overriddenClassNames, ICollection<string> lastChanceClassNames)
        {
            // bypass the decision process if the selector performs class discrimination by itself   
            if (selDef.ClassEntries is null)
                return;
            
            if (selDef.ClassEntries.Count == 0)
            {
                // If the selector does not know any classes the filtering criteria are not applied!!!
                var classesToApply = overriddenClassNames.Count > 0 ? overriddenClassNames : lastChanceClassNames;
                foreach (string className in classesToApply)
                {
                    selDef.CreateClassEntry(className, true);
                }
            }
            else if (overriddenClassNames.Count > 0)
            {
                HashSet<string> hs = overriddenClassNames.ToHashSet();
                foreach (AlfaSelectorClassEntry entry in selDef.ClassEntries)
                {
                    var cls = ms.FindClassByName(entry.ClassName);
                    if (cls != null && cls.HasStereotypes)
                    {
                        var combinedClassAndStereotypes = new HashSet<string>();
                        //add class and versions of the class
                        combinedClassAndStereotypes.UnionWith(cls.Stereotypes.Select(stt=>AlfaClass.ToFullClassName(cls.Name, stt.Name)));
                        
                        // Only class-plus-stereotype names are in the combined set, so a plain
                        // class name in the overrides does not show the entry of a class that has
                        // stereotypes.
                        entry.ShowInComboBox = combinedClassAndStereotypes.Overlaps(hs);
                    }
                    else
                        entry.ShowInComboBox = hs.Contains(entry.ClassName);
                }
            }
        }

        // Copies a runtime ID to the definition and to the ViewDef of every class entry, so they
        // all carry the same ID.
        void updateSelectorClassEntriesRuntimeId(AlfaSelectorDef selectorDef, string runtimeId)
        {
            selectorDef.RunTimeId = runtimeId;
            if (selectorDef.ClassEntries != null)
            {
                for (int i = 0; i < selectorDef.ClassEntries.Count; i++)
                    selectorDef.ClassEntries[i].ViewDef.RunTimeId = selectorDef.RunTimeId;
            }
        }

        if (string.IsNullOrEmpty(aSelectorName))
            return;

        string[] aSelectorNameParts = aSelectorName.Split(':');
        if (aSelectorNameParts.Length == 1)
        {
            AlfaSelectorDef selectorDef = ms.ViewManager.GetSelectorDef(aSelectorName);
            if (selectorDef is null)
                throw new PrideRenException(string.Format(Tr.Translate("Cannot find selector definition {0}."), aSelectorName));

            // The stored definition is copied before ShowInComboBox is changed or entries are
            // created, so the view manager's shared definition stays unchanged.
            var selectorDefClone = new AlfaSelectorDef();
            selectorDef.CopyTo(selectorDefClone);
            adjustSelectorClassEntries(selectorDefClone, overriddenClassNames, lastChanceClassNames);
            // The runtime ID is taken from the stored definition and pushed into the copy's
            // entries.
            updateSelectorClassEntriesRuntimeId(selectorDefClone!, selectorDef.RunTimeId);
            // In this branch SelectableClasses is always replaced with the copy's class names,
            // even if the caller had filled it, unlike the colon branch.
            aSelectorInfo.SelectableClasses.Set(selectorDefClone.ClassNames);
            aSelectorInfo.SelectorDef = selectorDefClone;
            aSelectorInfo.Caption = selectorDefClone.Caption.TranslateMM();

            return;
        }

        if (aSelectorNameParts.Length == 2)
        {
            // Part [1] names the XML object to parse, and part [0] becomes the ViewName of the
            // parsed definition.
            string viewName = aSelectorNameParts[1];
            AlfaXmlObject? xmlObject = ms.ViewManager.GetXmlObjectDef(viewName);

            if (xmlObject is null)
                throw new PrideRenException(Tr.Translate("Cannot find the XML object: ") + viewName);

            // One level of redirection is followed; a missing target throws PrideRenException.
            string? redirectTo = xmlObject.RedirectTo;
            if (!string.IsNullOrEmpty(redirectTo))
            {
                xmlObject = ms.ViewManager.GetXmlObjectDef(redirectTo);
                if (xmlObject == null)
                    throw new PrideRenException(Tr.Translate("Cannot find the XML object: ") + redirectTo);
            }

            var objectSelectorDef = new ObjectSelectorDef();
            try
            {
                objectSelectorDef.ReadXml(xmlObject!.XmlDef, ms);
            }
            catch (Exception ex)
            {
                throw new PrideRenException(Tr.Translate("Cannot parse the object selector XML definition: ") + viewName + "\r\n" + ex.Message);
            }

            objectSelectorDef.ViewName = aSelectorNameParts[0];

            // Classes already in the selector info take precedence over those in the XML; they
            // then restrict the definition that is created, and only if both are empty are the
            // definition's own class names used.
            if (aSelectorInfo.SelectableClasses.Count == 0)
            {
                aSelectorInfo.SelectableClasses.Set(objectSelectorDef.SelectableClasses);
            }
            
            var selectorDef = objectSelectorDef.CreateNewSelectorDef(ms, aSelectorInfo.SelectableClasses);
            
            adjustSelectorClassEntries(selectorDef, overriddenClassNames, lastChanceClassNames);
            if (aSelectorInfo.SelectableClasses.Count == 0)
                aSelectorInfo.SelectableClasses.Set(selectorDef.ClassNames);
            aSelectorInfo.SelectorDef = selectorDef;
            aSelectorInfo.Caption = objectSelectorDef.Caption.TranslateMM();

            return;
        }
    }

    public void FillSelectorInfoFromDynamicSelectorDef(AlfaSelectorInfo selectorInfo, string dynamicSelectorDef, string aClassName)
    {
        // An empty definition string leaves the selector info unchanged.
        if (string.IsNullOrEmpty(dynamicSelectorDef))
            return;

        var objectSelectorDef = new ObjectSelectorDef();
        try
        {
            objectSelectorDef.ReadXml(dynamicSelectorDef, ms);
        }
        catch (Exception ex)
        {
            throw new PrideRenException(Tr.Translate("Cannot parse the object selector XML definition."), ex);
        }

        // Every dynamic selector gets the fixed view name "StandardSelector".
        objectSelectorDef.ViewName = "StandardSelector";

        if (selectorInfo.SelectableClasses.Count == 0)
        {
            selectorInfo.SelectableClasses.Set(objectSelectorDef.SelectableClasses);
        }

        var selectorDef = objectSelectorDef.CreateNewSelectorDef(ms, selectorInfo.SelectableClasses);
        // aClassName is only a last resort, used when the parsed selector yields no class entries;
        // null or empty adds nothing.
        if (selectorDef.ClassEntries.Count == 0 && !string.IsNullOrEmpty(aClassName))
        {
            selectorDef.CreateClassEntry(aClassName, true);
        }
        
        if (selectorInfo.SelectableClasses.Count == 0)
            selectorInfo.SelectableClasses.Set(selectorDef.ClassNames);
        selectorInfo.SelectorDef = selectorDef;
        selectorInfo.Caption = objectSelectorDef.Caption.TranslateMM();
    }

    /// <summary>
    /// Builds a selector definition from an XML object for CreateDynamicSelectorInfo; returns null
    /// when the object is missing, when a redirect target is missing, or when no class entries
    /// result, while parse errors propagate.
    /// </summary>
    private AlfaSelectorDef? CreateDefaultSelector(string aSelectorName)
    {
        AlfaSelectorDef? selectorDef = null;
        //La fel lucram dca existau 3 parti in numele selector.
        string[] viewNameParts = aSelectorName.Split(':');
        //Uitam dctreia
        if (viewNameParts.Length > 1)
            aSelectorName = viewNameParts[1];

        AlfaXmlObject? xmlObject = ms.ViewManager.GetXmlObjectDef(aSelectorName);

        if (xmlObject != null)
        {
            if (!string.IsNullOrEmpty(xmlObject.RedirectTo))
            {
                xmlObject = ms.ViewManager.GetXmlObjectDef(xmlObject.RedirectTo);
            }
            if (xmlObject != null)
            {
                var objectSelectorDef = new ObjectSelectorDef();
                objectSelectorDef.ReadXml(xmlObject!.XmlDef, ms);
                // The view name is fixed to "SRCH_GenericSearch", and an empty selectable-class
                // array is passed to CreateNewSelectorDef.
                objectSelectorDef.ViewName = "SRCH_GenericSearch";
                AlfaStrArray aSelectables = new AlfaStrArray();
                var cloneSelectorDef = objectSelectorDef.CreateNewSelectorDef(ms, aSelectables);

                for (int i = 0; i < cloneSelectorDef.ClassEntries.Count; i++)
                {
                    var clsEntry = cloneSelectorDef.ClassEntries[i];
                    if (clsEntry.Explorers != null)
                    {
                        // Explorers whose base classes include a class excluded by the solution
                        // are removed; the loop runs backwards so RemoveAt does not skip the next
                        // explorer.
                        for (int j = clsEntry.Explorers.Count - 1; j >= 0; j--)
                        {
                            var expDef = (ExplorerBaseDef) clsEntry.Explorers[j];
                            if (ms.Solution.IsAnyClassExcluded(expDef.BaseClasses))
                            {
                                clsEntry.Explorers.RemoveAt(j);
                            }
                        }
                    }
                }
                if (cloneSelectorDef.ClassEntries.Count > 0)
                {
                    // The first class entry gets the selector's own ViewDef before the definition
                    // is returned.
                    cloneSelectorDef.ClassEntries[0].ViewDef = cloneSelectorDef.ViewDef;
                    selectorDef = cloneSelectorDef;
                }
            }
        }

        return selectorDef;
    }

    public (Color BackColor, Color Border, string? Text) GetObjectStateEnumColorsAndText(AlfaValue? aVal, ConcurrentDictionary<string,Color>? stateColorsHash)
    {
        // The border color is never changed, so it is always Color.Empty.
        var borderColor = Color.Empty;
        var backColor = Color.Empty;
        string toolTip = string.Empty;

        // When only default state colors are defined, no per-value color is looked up and empty
        // colors with an empty tooltip are returned.
        if (!ObjectStateManager.OnlyDefaultColorsDefined(this.cntx))
        {
            if (aVal is AlfaStrValue strVal && strVal.Defined())
            {
                string objectStateValue = strVal.Datum;
                if (!string.IsNullOrEmpty(objectStateValue))
                {
                    backColor = GetObjectStateColor(objectStateValue, stateColorsHash);
                    // The tooltip is set only when a non-empty color was found, so a state without
                    // its own color shows no tooltip.
                    if (backColor != Color.Empty)
                        toolTip = aVal.ToTranslatedString();
                }
            }
        }

        return (backColor, borderColor, toolTip);
    }

    /// <summary>
    /// Returns a tuple of colors whose first pair of entries represents the External and Information colors for the
    /// indicated releaseStatus and the third item represents the border of the field.
    /// If it exists, the tooltip for the status is also wound by the method.
    /// </summary>
    /// <returns></returns>
    public (Color ExternalColor, Color InformationColor, Color BorderColor, string? TooltipTxt) GetStatusColorsAndText(AlfaValue? aVal, string classStereotype, AlfaReleaseStatusManager mngr, ConcurrentDictionary<string, AlfaReleaseStatusDef>? statusDefHash)
    {
        // Every output stays Transparent with an empty tooltip unless the class has non-default
        // status colors and the value names a status that has at least one non-empty color.
        var externalColor = Color.Transparent;
        var informationColor = Color.Transparent;
        var borderColor = Color.Transparent;
        var tooltipTxt = string.Empty;

        if (!OnlyDefaultStatusColors(classStereotype, mngr, statusDefHash))
        {
            if (aVal is not null && aVal.Defined())
            {
                if (aVal is AlfaStrValue strVal)
                {
                    string status = strVal.Datum;
                    if (!string.IsNullOrEmpty(status))
                    {
                        var (externalCol, informationCol, borderCol) =  GetStatusColor(status, classStereotype, mngr, statusDefHash);

                        if (externalCol != Color.Empty || informationCol != Color.Empty)
                        {
                            informationColor = externalCol;
                            borderColor = borderCol;
                            externalColor = informationCol;
                            tooltipTxt = aVal.ToTranslatedString();
                        }
                    }
                }
            }
        }

        return (externalColor, informationColor, borderColor, tooltipTxt);
    }

    public (Color BgColor, Color FgColor, Color BorderColor, string Icon, string? CyKeyText) GetEnumColorPictureAndText(string enumName, AlfaValue? aVal)
    {
        Color bgColor = Color.Transparent;
        Color fgColor = Color.Transparent;
        Color borderColor = Color.Transparent;
        string colorTxt =string.Empty;
        string icon = string.Empty;
            
        // Returns transparent colors, an empty icon and empty text when the enum is unknown, has
        // no items, or the value is null or undefined.
        AlfaEnum? aEnum = ms.EnumManager.FindEnum(enumName);
        if (aEnum is not null)
        {
            if (aEnum.Items?.Count > 0)
            {
                if (aVal is not null && aVal.Defined())
                {
                    AlfaEnumItem? item = new AlfaEnumItem();
                    // String values are matched by their native string, and integer values by
                    // their number converted to text.
                    if (aVal is AlfaStrValue strVal && !string.IsNullOrWhiteSpace(strVal.Datum))
                    {
                        item = aEnum.Items.FindByNative(strVal.Datum);
                    }
                    else if (aVal is AlfaIntValue intVal)
                    {
                        item = aEnum.Items.FindByNative(Convert.ToString(intVal.Datum)!);
                    }

                    if(item is not null)
                    {
                        bgColor = ms.EnumManager.GetBackgroundColor(item);
                        fgColor = ms.EnumManager.GetForegroundColor(item);
                        borderColor = ms.EnumManager.GetBorderColor(item);
                        if(!string.IsNullOrEmpty(item.Icon))
                        {
                            // The icon name gets its icon-type prefix through
                            // GetTypeQualifiedIconName.
                            icon = GetTypeQualifiedIconName(item.Icon);
                        }

                        if (!string.IsNullOrEmpty(item.Caption))
                        {
                            var translatedCaption = Tr.TranslateMM(item.Caption);
                            // Side effect on the caller's value: the caption is stored as its
                            // translation for the current thread's culture, which
                            // ToTranslatedString can then return below.
                            aVal.PutTranslation(translatedCaption, Thread.CurrentThread.CurrentCulture.LCID);
                        }

                        // IntegerValueCaption enums show the caption; other enums show the value's
                        // translated string.
                        if (aEnum.EnumerationValuePropertyType == EnumerationValuePropertyType.IntegerValueCaption)
                        {
                            colorTxt = Tr.TranslateMM(item.Caption);
                        }
                        else
                        {
                            colorTxt = aVal.ToTranslatedString();
                        }
                    }
                }
            }
        }
        return (bgColor, fgColor, borderColor, icon, colorTxt);
    }

    private Color GetObjectStateColor(string objectState, ConcurrentDictionary<string,Color>? stateColorsHash = null)
    {
        Color c = Color.Empty;
        // Without a cache every call asks ObjectStateManager; with one, the first result for a
        // state, including Color.Empty, is stored and reused.
        if (stateColorsHash == null)
        {
            c = ObjectStateManager.GetStateColor(this.cntx, objectState); 
        }
        else if (!stateColorsHash.TryGetValue(objectState, out c))
        {
            c = ObjectStateManager.GetStateColor(this.cntx, objectState); 
            stateColorsHash[objectState] = c;
        }

        return c;
    }

    private bool OnlyDefaultStatusColors(string className, AlfaReleaseStatusManager mngr, ConcurrentDictionary<string, AlfaReleaseStatusDef>? statusDefHash = null)
    {
        bool onlyDefaultColors = true;
        var def = GetReleaseStatusDef(className, mngr, statusDefHash);

        // Reports only default colors unless the definition has a status set and its statuses
        // define non-default colors.
        if (def != null && def.StatusSet != null && !def.Statuses.OnlyDefaultColorsDefined())
            onlyDefaultColors = false;

        return onlyDefaultColors;
    }

    /// <summary>
    /// Returs the colors associated with status passed as parameter. The colors are returned in a tuple of External, Information and finally Border values.
    /// </summary>
    /// <returns></returns>
    private (Color ExternalColor,Color InformationColor, Color BorderColor) GetStatusColor(string status, string className, AlfaReleaseStatusManager mngr, ConcurrentDictionary<string, AlfaReleaseStatusDef>? statusDefHash = null)
    {
        Color externalColor = Color.Empty;
        Color informationColor = Color.Empty;
        Color borderColor = Color.Empty;

        var statusDef = GetReleaseStatusDef(className, mngr, statusDefHash);
        if (statusDef is not null)
        {
            // Every status is checked and the loop does not stop at a match, so when names repeat
            // the last matching status supplies the colors; names compare exactly and
            // case-sensitively.
            for (int i = 0; i < statusDef.Statuses?.Count; i++)
            {
                var relStatus = statusDef.Statuses[i];
                if (relStatus != null)
                {
                    if (relStatus.Name == status)
                    {
                        externalColor = relStatus.BgColor;
                        informationColor = relStatus.FgColor;
                        borderColor = relStatus.BorderColor;
                    };
                }
            }
        }

        return (externalColor, informationColor, borderColor);
    }

    /// <summary>
    /// Never returns null: a missing definition is replaced by a new empty AlfaReleaseStatusDef,
    /// which is also cached under the class name when a cache is given.
    /// </summary>
    private AlfaReleaseStatusDef? GetReleaseStatusDef(string className, AlfaReleaseStatusManager mngr, ConcurrentDictionary<string, AlfaReleaseStatusDef>? statusDefHash = null)
    {
        AlfaReleaseStatusDef b = null;
        
        if(statusDefHash is null)
            b = mngr.GetReleaseStatusDef(className) ?? new AlfaReleaseStatusDef();
        else
        {
            // A cached null counts as missing and is replaced by a fresh lookup.
            if (statusDefHash.ContainsKey(className))
                b = statusDefHash[className];
            else
                b = null;

            if (b is null)
            {
                b = mngr.GetReleaseStatusDef(className) ?? new AlfaReleaseStatusDef();
                statusDefHash[className] = b;
            }
        }

        return b;
    }

    public string GetTypeQualifiedIconName(string picture)
    {
        if (!string.IsNullOrEmpty(picture))
        {
            // The SVG-or-default type is tried first and the plain icon type only when that is
            // Unknown; a known type gives "<type>:picture", while Unknown or an empty name is
            // returned unchanged.
            QuanoLix.AlfaIconType iType = ms.IconManager.GetSvgOrDefaultIconType(picture);
            if (iType == QuanoLix.AlfaIconType.Unknown)
                iType = ms.IconManager.GetIconType(picture);
            if (iType != QuanoLix.AlfaIconType.Unknown)
                picture = iType.ToString() + ":" + picture;
        }

        return picture;
    }

    /// <summary>
    /// Sets the check marks for the given range dataset based on the value passed in. Returns the selection mode
    /// type for the editor. 
    /// </summary>
    /// <param name="valType"></param>
    /// <param name="dsRange"></param>
    /// <param name="aVal"></param>
    /// <returns></returns>
    public InplaceEditChoicePresentationStyle SetRangeSelection(AlfaValueType valType, AlfaDataSet dsRange, AlfaValue? aVal)
    {
        // StringArray values get the multi-select fixed list, and every other type a single fixed
        // list.
        var selectionMode = valType == AlfaValueType.StringArray ? InplaceEditChoicePresentationStyle.MultiselectFixedList : InplaceEditChoicePresentationStyle.FixedList;
        
        if (aVal is not null && dsRange is not null)
        {
            // Every previous selection is cleared before the value's rows are marked.
            dsRange.SelectAll(false);
            if (aVal is AlfaBoolValue v)
            {
                // Booleans are matched through their string form, so the range must hold the same
                // strings that GetBooleanRange produces.
                var boolString = this.GetBoolString(v);
                dsRange.Select(boolString);
            }
            else
            {
                if (aVal.Defined())
                {
                    if (aVal.Type == AlfaValueType.StringArray)
                    {
                        var vals = ((AlfaStrCValue)aVal).Datum;
                        // Each array item marks its own row, so several rows can be selected.
                        for (int i = 0; i < vals.Count; i++)
                        {
                            dsRange.Select(vals[i]);
                        }
                    }
                    else if (aVal.Type == AlfaValueType.Integer)
                    {
                        // Integer values are found by their string form in column 0, and a value
                        // not in the range selects nothing.
                        AlfaStrValue strVal = new AlfaStrValue(aVal.Datum?.ToString());
                        var idx = dsRange.FindRowIndexByValue(0, strVal);
                        if (idx != -1)
                        {
                            dsRange.Select(idx);
                        }
                    }
                    else
                        dsRange.Select((string)aVal.Datum);
                }
            }
        }

        // Multiple selection is set after selecting, and even when no value was passed.
        if (valType == AlfaValueType.StringArray && dsRange is not null)
            dsRange.SelectionMode = DataSetSelMode.Multiple;
        // The returned style depends only on valType, not on whether any row matched.
        return selectionMode;
    }

    public AlfaDataSet? CreateRangeDataSetFromSqlAndSource(RangeQueryDefinitionForClassProperty? rqDef, AlfaDataSet alternativeSource, AlfaReference baseRef)
    {
        //Linii aici: Range SQL
        string? qText = rqDef?.QueryDefinition;
        // Without a query definition no SQL runs and only alternativeSource is passed through the
        // filter.
        bool isInstanceDependient = rqDef?.IsInstanceDepentent ?? false;
        AlfaDataSet? rangeDS = null;
        if (!string.IsNullOrEmpty(qText))
        {
            //Pentru cand avem un Range query
            (string stmt, string instr) = AlfaNativeSql.DeconstructStatementAndInstructions(qText);
            // Instance-dependent queries bind @BASES to the base reference's SQL string; other
            // queries get no parameters.
            var parms = isInstanceDependient ? new NameValueCollection()
            {
                {"@BASES", baseRef.ToSqlString()}
            } : null;

            var qex = _generalQueryExecutorFactory.CreateGeneralQueryExecutor(AlfaDbRestrictedUserType.Undefined, null);
            // Row references are switched off before the query runs, so the result rows are plain
            // values.
            qex.SetRowReference = false;
            rangeDS = qex.ExecuteQuery(stmt, instr, AlfaReference.Empty, AlfaReference.Empty, parms);
            //verificari
            if (rangeDS.Columns.Count < 1)
                throw new AlfaSolutionException(Tr.Translate("Range query did not return any column."));
            // Instance-dependent results must have at least two columns; only the second column is
            // copied into a new single-column dataset, and undefined values leave empty rows.
            if (isInstanceDependient)
            {
                if (rangeDS.Columns.Count < 2)
                    throw new AlfaSolutionException(Tr.Translate("Instance dependent range query must return two columns."));

                var rangeDataSetCopy = _alfaDataSetFactory.CreateDataSet();
                rangeDataSetCopy.AddColumn(rangeDS.Columns[1], rangeDS.ValueTypes[1], false);

                foreach (var alfaValue in rangeDS.Rows.Select(rw => rw.Values[1]))
                {
                    var emptyNewRow = rangeDataSetCopy.AddEmptyRow();
                    if (alfaValue.Defined())
                        emptyNewRow.Values[0].Set(alfaValue);
                }

                rangeDS = rangeDataSetCopy;
            }

            // After any copying, column 0 must be String or Integer, matching what
            // FilterRangeDataSet and the editors read.
            if (rangeDS.ValueTypes[0] != AlfaValueType.String && rangeDS.ValueTypes[0] != AlfaValueType.Integer)
                throw new AlfaSolutionException(Tr.Translate("The first column in the range query is not of string or integer type."));
        }

        // Runs even when rangeDS is null, in which case the result is alternativeSource.
        rangeDS = FilterRangeDataSet(rangeDS, alternativeSource);
        return rangeDS;
    }

    /// <summary>
    /// Generates a dictionary with the first element the structured reference, and the second element a dataset consisting of one string column that contains the instance dependent properties
    /// 
    /// from a particular query
    /// And are grouped under the baseReferences.
    /// </summary>
    /// <param name="queryText"></param>
    /// <param name="baseReferences"></param>
    /// <returns></returns>
    public IEnumerable<(AlfaReference StructuredReference, AlfaDataSet RangeDataset)> CreateRangeDataSetFromInstanceDependentSql(string queryText, IEnumerable<AlfaReference> baseReferences)
    {
        // Because the method is an iterator, these argument checks only run when enumeration
        // starts, not at the call.
        ArgumentException.ThrowIfNullOrWhiteSpace(queryText,nameof(queryText));
        ArgumentNullException.ThrowIfNull(baseReferences, nameof(baseReferences));
        
        (string stmt, string instr) = AlfaNativeSql.DeconstructStatementAndInstructions(queryText);

        //Linii aici: Range SQL    
        var qex = _generalQueryExecutorFactory.CreateGeneralQueryExecutor(AlfaDbRestrictedUserType.Undefined, null);
        // Row references are switched off for every batch query.
        qex.SetRowReference = false;
        
        // One query runs per expression from GetSizeAwareInExpressions, each bound as @BASES, and
        // results are yielded batch by batch.
        foreach (var baseRef in _alfaDatabaseQueryService.GetSizeAwareInExpressions(baseReferences))
        {
           
            NameValueCollection parms = new NameValueCollection()
            {
               {"@BASES", baseRef}
            };
            
            var ds = qex.ExecuteQuery(stmt, instr, AlfaReference.Empty, AlfaReference.Empty, parms);
            
            // A batch returning no rows adds nothing.
            if (AlfaDataSet.IsNullOrEmpty(ds))
                continue;
            
            // Grouping restarts for each batch; column 0 holds the owning reference and column 1
            // the range value.
            Dictionary <AlfaReference, List<AlfaValue>> rangeDataSetsByBaseRef = new();

            // Values are typed Integer when column 1 is Integer and String otherwise.
            var isValueInt = ds.ValueTypes[1] == AlfaValueType.Integer;
            
            foreach (var row in ds.Rows)
            {
                var rowReference = row.GetReference(0);
   
                if (!rangeDataSetsByBaseRef.TryGetValue(rowReference, out List<AlfaValue>? list))
                {
                    list = new List<AlfaValue>();
                    rangeDataSetsByBaseRef.Add(rowReference, list);
                }
                
                var val = AlfaValue.MakeValue(isValueInt? AlfaValueType.Integer: AlfaValueType.String);
                val.Set(row.Values[1]);
                
                // Duplicate values for the same reference are skipped with a linear Equals check,
                // so each dataset lists each value once in first-seen order.
                if(list.Any(vl=> vl.Equals(val)))
                    continue;
                
                list.Add(val);
            }

            // Each reference gets its own single-column dataset named and typed after column 1.
            foreach (var (key, list) in rangeDataSetsByBaseRef)
            {
                var rangeDataSetCopy = _alfaDataSetFactory.CreateDataSet();
                rangeDataSetCopy.AddColumn(ds.Columns[1], ds.ValueTypes[1], false);
            
                foreach (var alfaValue in list)
                {
                    var emptyNewRow = rangeDataSetCopy.AddEmptyRow();
                    emptyNewRow.Values[0].Set(alfaValue);
                }

                yield return (key, rangeDataSetCopy);
            }
            
           
        }
       
       
        
    }

    /// <summary>
    /// A null filter returns the original, a null original returns the filter, and with both
    /// present the result is an empty copy of the filter holding those filter rows whose column 0
    /// equals the original row's value.
    /// </summary>
    public AlfaDataSet FilterRangeDataSet(AlfaDataSet originalDs, AlfaDataSet filterDs)
    {
        AlfaDataSet result = originalDs;
        if (filterDs is not null)
        {
            if (originalDs is not null)
            {
                var dsFilter = filterDs.CreateEmptyCopy(true);
                foreach (AlfaDataSetRow row in originalDs.Rows)
                {
                    string? rowVal = string.Empty;
                    // Integer values are compared by their string form; other values are read as
                    // strings.
                    if (row.Values[0].Type == AlfaValueType.Integer)
                    {
                        rowVal = Convert.ToString(row[0]?.Datum) ?? string.Empty;
                    }
                    else
                    {
                        rowVal = ((AlfaStrValue)row[0]).Datum;
                    }

                    // The first matching filter row is taken for each original row, so the output
                    // follows the original's order: an original of ["B","A"] filtered by
                    // ["A","B","C"] gives ["B","A"].
                    var fltRow = filterDs.Rows.FirstOrDefault(row => ((AlfaStrValue)row[0]).Datum == rowVal);
                    if (fltRow is not null)
                        dsFilter.AddRow(fltRow, false);
                }

                result = dsFilter;
            }
            else
                result = filterDs;
        }

        return result;
    }

    /// <summary>
    /// Returns the instance names of the class objects used as object states.
    /// </summary>
    /// <returns></returns>
    public AlfaStrArray? GetObjectStateNames()
    {
        return ObjectStateManager.GetStateNames(this.cntx);
    }

    /// <summary>
    /// The input strings must be translated
    /// </summary>
    /// <param name="stringArray"></param>
    /// <param name="sort"></param>
    /// <returns></returns>
    public AlfaDataSet? CreateTranslatedStringsDataset(IEnumerable<string> stringArray, bool sort = true)
    {
        // The strings are put into a sorted dataset when sort is true and then passed through
        // TranslateMMDataSet.
        AlfaDataSet strDs = cntx.CreateStringDataSet(stringArray, sort, false, false);
        strDs.TranslateMMDataSet();

        return strDs;
    }

    public AlfaDataSet? CreateObjectStatesDataSet()
    {
        return CreateTranslatedStringsDataset(GetObjectStateNames(), true);
    }

    public AlfaDataSet? GetStatusDataset(string classStereotype, AlfaReleaseStatusManager mngr)
    {
        AlfaDataSet? dsStatus = null;
        // Status names are listed in definition order because sorting is turned off.
        AlfaReleaseStatusDef relDef = mngr.GetReleaseStatusDef(classStereotype);
        if (relDef is not null)
        {
            AlfaStrArray statuses = new AlfaStrArray();
            foreach (AlfaReleaseStatus status in relDef.Statuses)
            {
                statuses.Add(status.Name);
            }
            dsStatus = CreateTranslatedStringsDataset(statuses, false);
        }

        return dsStatus;
    }

    public AlfaDataSet? GetIconsDataset(AlfaIconType aType)
    {
        AlfaIconArray icons = cntx.ModelSource.IconManager.GetAllIcons(aType);
        // Icon names of the requested type are returned as a sorted string dataset.
        return cntx.CreateStringDataSet(icons.Select(ic=>ic.Name), true, true, false);
    }

    public static bool IsPropEditable(AlfaProperty aProp)
    {
        var isPropEditable = true;

        if (NonEditableProperties.Contains(aProp.Name))
        {
            isPropEditable = false;
        }
        else
        {
            // A Reference property without type info is non-editable.
            if (aProp.Type == AlfaValueType.Reference && string.IsNullOrEmpty(aProp.TypeInfoAsString))
            {
                return false;
            }

            // de filtrat proprietatile care au referinte in ele iar baza contine mai mult de un obiect
            if (!aProp.SupportsSqlSearch())
            {
                // Properties that do not support SQL search are non-editable only when they are
                // Picture or ReferenceArray and also static or not persistent.
                if (aProp.Type == AlfaValueType.Picture || aProp.Type == AlfaValueType.ReferenceArray)
                {
                    if (aProp.IsStatic || !aProp.IsPersistent)
                        isPropEditable = false;
                }
            }
        }
        return isPropEditable;
    }

    /// <summary>
    /// Returns the range of strings for boolean values. 
    /// </summary>
    /// <param name="bNullable"></param>
    /// <returns></returns>
    public IEnumerable<string> GetBooleanRange(bool bNullable)
    {
        return _boolHelper.GetBooleanRange(bNullable);
    }

    private bool IsNullableProperty(AlfaQueryProperty queryProperty)
    {
        // A null query property counts as not nullable.
        return queryProperty?.IsNullableProperty(this.ms) ?? false;
    }
    
    public IEnumerable<string> GetBooleanRange(AlfaQueryProperty queryProperty)
    {
        return GetBooleanRange(IsNullableProperty(queryProperty));
    }

    /// <summary>
    /// Returns the string corresponding to the boolean value. The value can be null.
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    public string? GetBoolString(AlfaBoolValue v)
    {
        return _boolHelper.GetBoolString(v);
    }

    /// <summary>
    /// Returns the boolean value for the string specified.
    /// </summary>
    /// <param name="aStr"></param>
    /// <returns></returns>
    public AlfaBoolValue GetBool(string aStr)
    {
        return _boolHelper.GetBool(aStr);
    }

    public DataShapingBooleanConfiguration ConfigureBooleanShaping()
    {
        // Passes false, since BooleanStyle is fixed to Combo.
        return _boolHelper.ConfigureBooleanShaping(BooleanStyle != BoolStyle.Combo);
    }

    /// <summary>
    /// For a given value type returns true if an ObjectSelectorOption must be replaced with a default InplaceSearch option.
    /// </summary>
    /// <returns></returns>
    public static bool IsObjectSelectorValueType(AlfaValueType vt)
    {
        // True for the four reference kinds: single and array references and reference images.
        return _objectSelectorValueTypes.Contains(vt);
    }
}
