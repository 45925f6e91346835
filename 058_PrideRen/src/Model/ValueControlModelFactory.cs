/*
 * Builds the client response model for a value control. Create picks a value-field builder by the
 * control's SubType, then adds event names, icons, texts, data-quality highlighting and navigation
 * anchors to the result. Each builder returns a ValueFieldModel and sets its editability, id and
 * data type through SetCommonValueFieldProperties. The general property builder follows the
 * property path to the owning instance, decides editability and builds a choice dataset, which it
 * writes back onto the control definition. It then sets decorations, rich text, hint and
 * placeholder. All methods share the user-session model source and its context, which the
 * constructor captures.
 */
using System;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using AlfaCore.ClassModel;
using AlfaCore.DataQuality;
using AlfaCore.ModelSource.ModelSourceServices;
using System.Linq;
using QuanoLix.Cryptography;
using QuanoLix;
using PrideRen.InplaceEditing;
using System.Collections.Generic;
using System.Web;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;
using AlfaCore.DataQualityRules;
using ObdaLix;
using QuanoLix.Utilities;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace PrideRen.Model
{
    internal class ValueControlModelFactory : AlfaControlModelFactoryBase
    {
        private readonly IRuntimePathManager _pathManager;
        private readonly PicturePickerControlModelFactory _picturePicketModelFactory;
        private readonly ValueFieldFactoryHelper _valueFieldFactoryHelper;
        private readonly PropertyRangeHelper _propertyRangeHelper;

        /// <summary>
        /// User-session model source, read once in the constructor; class, property, rights and
        /// solution-setting lookups in every method go through it.
        /// </summary>
        private readonly AlfaModelSource ms;
        /// <summary>
        /// Context of ms, used to create string datasets and to supply the model source for
        /// calculated property values.
        /// </summary>
        private readonly AlfaContext cntx;

        public ValueControlModelFactory(
            IAlfaPresentationManagerAccessor aPmAccessor,
            IRuntimePathManager pathManager,
            PicturePickerControlModelFactory picturePicketModelFactory,
            ValueFieldFactoryHelper valueFieldFactoryHelper,
            IUserSessionModelSourceAccessor userModelSourceAccessor,
            PropertyRangeHelper propertyRangeHelper
            ) : base(aPmAccessor) {
            _pathManager = pathManager;
            _picturePicketModelFactory = picturePicketModelFactory;
            _valueFieldFactoryHelper = valueFieldFactoryHelper;
            _propertyRangeHelper = propertyRangeHelper;

            // Read once, so this instance keeps using the model source current at construction for
            // its whole lifetime.
            ms = userModelSourceAccessor.UserModelSource;
            cntx = ms.Context;
        }

        /// <summary>
        /// Builds the data-quality model first, then the value field. Shared settings and anchors
        /// are filled in after that, because the selector-popup and drop-box event names depend on
        /// the value field's selector mode and range flag.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl) {

            var valueControlModel = new ValueControlModel() {
                DataQualityViolation = CreateDataQualityViolationModel(aControl)
            };

            // Only three SubType strings get dedicated builders; any other value, including
            // "Property" (the only one CreateDataQualityViolationModel accepts), goes to the
            // general property builder.
            ValueFieldModel vfm = aControl.SubType switch
            {
                "GenericAttribute" => CreateValueFieldModelForGenericAttribute(aControl),
                "Role" => CreateValueFieldModelForRoleType(aControl),
                "Indicator" => CreateValueFieldModelForIndicator(aControl),
                _ => CreateValueFieldModel(aControl)
            };

            valueControlModel.ValueModel = vfm;
            valueControlModel.UploadFileIcon = new IconModel {
                IconSourceType = IconModel.IconSourceTypes.IconRelativePath,
                IconSource = _pathManager.GetSystemIconVirtualPath("upload_file.png"),
                AltText = Tr.Translate("Upload File")
            };
            valueControlModel.EditSearchServerEventName = PresentationEventType.Control_EditSearchGetDDData.ToString();
            valueControlModel.SubmitValueServerEventName = PresentationEventType.EndGenericInplaceEdit.ToString();
            valueControlModel.Texts = _valueFieldFactoryHelper.CreateTextsModel();
            valueControlModel.IsRtlCulture = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft;

            // The popup event name is set only for the two search-combo selector modes; every
            // other mode leaves it unset.
            if (valueControlModel.ValueModel.ObjectSelectorMode is ValueFieldModelBase.ObjectSelectorModes.SearchComboDropdown or ValueFieldModelBase.ObjectSelectorModes.SearchComboFullscreen) {
                valueControlModel.ShowObjectSelectorPopupEventName = PresentationEventType.Control_EditSearch.ToString();
            }

            // Compared to true, so a null IsRange is handled like false and no drop-box event name
            // is set.
            if (valueControlModel.ValueModel.IsRange == true) {
                valueControlModel.DropBoxGetEditDataServerEventName = PresentationEventType.DS_GetEditData.ToString();
            }

            // Runs before the anchor code below, which builds anchor ids from
            // valueControlModel.Id.
            SetBaseControlProps(valueControlModel, aControl);



            // Class settings come from the view's base reference, not from the artifact reference
            // the property builder may switch to; a null result makes AddAnchor add nothing.
            var baseRef = aControl.View.BaseReference;
            var cs = ms.Solution.GetClassSettings(ms.GetClassAndStereotypeName(baseRef));
            // A non-empty reference image wins over the data set. With inline navigation it
            // becomes anchor 0; otherwise only its image text goes to Data and no link is made.
            if (!aControl.RefImage.IsEmpty) {
                var refImage = aControl.RefImage;

                if (aControl.ControlDef.InlineNavigation) {
                    AddAnchor(cs, valueControlModel, aControl.PropertyName, 0, refImage.Image, refImage.Reference);
                } else {
                    valueControlModel.Data = refImage.Image;
                }
            } else if (!AlfaDataSet.IsNullOrEmpty(aControl.DataSet)) {
                // Each data set row becomes its own anchor, and the row index becomes the anchor
                // id suffix, e.g. three rows give suffixes _a0, _a1 and _a2.
                for (var i = 0; i < aControl.DataSet.Count; ++i) {
                    var refImage = aControl.DataSet.GetRefImage(i, " ");
                    AddAnchor(cs, valueControlModel, aControl.PropertyName, i, refImage.Image, refImage.Reference);
                }
            }

            valueControlModel.TextForUndefinedLink = Tr.Translate("none");
            valueControlModel.CheckedIconPath = _pathManager.GetGalleryIconVirtualPath("check", QuanoLix.AlfaIconType.ClassCommon);
            valueControlModel.ShowAllText = Tr.Translate("Show All");
            valueControlModel.ShowLessText = Tr.Translate("Show Less");

            return valueControlModel;
        }



        /// <summary>
        /// Returns an empty model when there is no base reference or property name. It also returns
        /// the model early, without id, editability or data type, when the resolved class lacks the
        /// property.
        /// </summary>
        private ValueFieldModel CreateValueFieldModel(AlfaControl aControl) {
            var vfm = new ValueFieldModel();
            var baseRef = aControl.View.BaseReference;
            // A non-empty Wfs_ArtifactRef replaces the view's base reference as the object whose
            // property is shown and whose rights are checked.
            if (!AlfaReference.IsNullOrEmpty(aControl.Wfs_ArtifactRef)) {
                baseRef = aControl.Wfs_ArtifactRef;
            }

            var valueCtrlDef = aControl.ControlDef;
            var def = valueCtrlDef as ValueControlDef;
            // With a ValueControlDef the control's PropertyName is used; otherwise the name comes
            // from the nested definition's PropName, and def stays null, which later skips the
            // IsIntEnum flag and the range write-back.
            var propertyName = def != null ? aControl.PropertyName : valueCtrlDef.ValueControlDef?.PropName;

            if (!AlfaReference.IsNullOrEmpty(baseRef) && !string.IsNullOrEmpty(propertyName)) {
                // GetPathValueAndRealInstance follows the (possibly dotted) property name and
                // returns the instance reached plus the value found there; a null instance is
                // turned into a solution exception naming the property and class.
                AlfaInstance aInstance;
                AlfaValue aValue;
                (aInstance, aValue) = ms.GetPathValueAndRealInstance(ms.GetInstance(baseRef), propertyName);
                if (aInstance is null) {
                    throw new AlfaSolutionException(Tr.Translate($"Could not find property {propertyName} in the class {ms.FindClassById(baseRef.ClassId)}."));
                }

                // For calculated properties the stored value is replaced by one computed for the
                // control's calculated view. A null result becomes an empty string value, so the
                // later Defined() and Type calls on aValue still have an object.
                if (aInstance.Class != null) {
                    var resolvedProperty = aInstance.Class.GlobalProperties.Find(propertyName);
                    if (resolvedProperty is not null && resolvedProperty.IsCalculated) {
                        aValue = aInstance.Class.GetCalculatedPropertyValue(cntx.ModelSource, resolvedProperty, aInstance.Reference, aControl.CalculatedPropertyViewName);
                        if (aValue is null) {
                            aValue = new AlfaStrValue();
                        }
                    }
                }

                // Object editability is always checked against baseRef, even when the value lives
                // on another instance reached through the path.
                var isObjectEditable = ms.RightsManager.IsInstanceEditable(baseRef);
                var realReference = aInstance.Reference;
                string className;
                AlfaClass dataClass;
                AlfaProperty dataProp;
                bool isPropEditable;
                // If the path ends on baseRef itself, the property is direct and its access right
                // decides editability. Otherwise it belongs to another instance, is always
                // read-only here, and only the last path segment names it, e.g. "Owner.Name"
                // becomes "Name".
                if (baseRef.Equals(realReference)) {
                    className = ms.GetClassAndStereotypeName(baseRef);
                    dataClass = ms.FindClassById(baseRef.ClassId);
                    dataProp = dataClass.GetProperty(propertyName);
                    isPropEditable = IsPropertyEditable(className, dataProp, baseRef);
                } else {
                    className = ms.GetClassAndStereotypeName(realReference);
                    dataClass = ms.FindClassById(realReference.ClassId);
                    propertyName = propertyName
                        .Split('.')
                        .Last();
                    dataProp = dataClass.GetProperty(propertyName);
                    isPropEditable = false;
                }

                // A property name unknown to the resolved class yields a blank model, without id,
                // data type or editability.
                if (dataProp is null) {
                    return vfm;
                }

                // Marks integer properties that carry enum info, so the range built later is
                // generated as an integer enum.
                if (def is not null && dataProp.CustomValueType == QuanoLix.AlfaCustomValueType.Integer && !string.IsNullOrEmpty(dataProp.EnumInfo)) {
                    def.IsIntEnum = true;
                }

                var classSettings = ms.Solution.GetClassSettings(className);
                AlfaDataSet ds = null;

                // Since && binds tighter than ||, the value is shown when it is defined, or when
                // the property is instance-translatable and only a translation is defined; the
                // string is translated in place before conversion.
                var isInstanceTranslatable = dataClass != null && dataClass.EnableInstanceTranslation && dataProp.IsTranslatable;
                if (aValue.Defined() || isInstanceTranslatable && aValue.TranslationDefined()) {
                    _valueFieldFactoryHelper.TranlateStringValue(dataClass, dataProp, aValue);
                    CreateValueSimple(vfm, aControl, aValue);
                }

                // A selector counts as defined only when the solution does not hide it and returns
                // a non-empty selector for this class and property.
                if (ValueFieldFactoryHelper.IsObjectSelectorValueType(aValue.Type)) {
                    var isDefinedSelector = !ms.Solution.ShouldHideClassPropertySelector(className, dataProp.Name, () => dataProp) &&
                        !string.IsNullOrEmpty(ms.Solution.GetClassPropertySelector(className, dataProp.Name, () => dataProp));

                    var selectedValues = _valueFieldFactoryHelper.SetObjectSelectorModelProperties(vfm, aValue, null, isDefinedSelector);                    
                    if (selectedValues != null && selectedValues.Length != 0) {
                        _valueFieldFactoryHelper.SetAppLink(selectedValues, vfm);
                    }

                    // A class-settings caption replaces the control caption; if it comes back
                    // empty, the class's own property caption is used instead.
                    if (classSettings != null) {
                        aControl.Caption = Tr.TranslateMM(ms.Solution.GetClassPropertyCaption(className, propertyName, true));
                    }

                    if (string.IsNullOrEmpty(aControl.Caption)) {
                        aControl.Caption = Tr.TranslateMM(dataClass.GetPropertyCaption(propertyName, true));
                    }
                } else {
                    var rangeQueryDef = _propertyRangeHelper.TryGetRangeQueryDefinitionForClassProperty(propertyName, () => dataProp, classSettings);
                    if (rangeQueryDef is not null && !rangeQueryDef.IsInstanceDepentent) {
                        _ = rangeQueryDef.QueryDefinition;
                    }

                    // The first matching branch picks the choice source: boolean combo, enum types
                    // with enum info, ObjectState, Icon, Status, then any remaining range query.
                    // Each source is combined with the range query definition, if any.
                    if (dataProp.Type == AlfaValueType.Boolean && _valueFieldFactoryHelper.BooleanStyle == ValueFieldFactoryHelper.BoolStyle.Combo) {
                        // The boolean range is requested with true when the property has no
                        // defined default value.
                        ds = _valueFieldFactoryHelper.CreateRangeDataSetFromSqlAndSource(rangeQueryDef, cntx.CreateStringDataSet(_valueFieldFactoryHelper.GetBooleanRange(!dataProp.DefaultValue.Defined()), false), baseRef);
                    } else if (!string.IsNullOrEmpty(dataProp.EnumInfo)
                           && (dataProp.Type == AlfaValueType.Enum || dataProp.Type == AlfaValueType.EnumString || dataProp.Type == AlfaValueType.EnumSet))
                    {
                        ds = _valueFieldFactoryHelper.CreateRangeDataSetFromSqlAndSource(rangeQueryDef, _valueFieldFactoryHelper.GetEnumDataset(dataProp.EnumInfo, false, false), baseRef);

                        // The enum entry that matches the value supplies display text, optional
                        // picture and colors.
                        var (bg, fg, border, picture, text) = _valueFieldFactoryHelper.GetEnumColorPictureAndText(dataProp.EnumInfo, aValue);
                        vfm.Text = text;
                        if (!string.IsNullOrEmpty(picture)) {
                            vfm.IconPath = GetIconPath(picture);
                            vfm.MayHaveIcon = true;
                            vfm.IconAltText = text;
                        }

                        // Color.Empty means the enum entry sets no color, so only configured
                        // colors are written as HTML color strings.
                        if (bg != Color.Empty) {
                            vfm.BgColor = ColorTranslator.ToHtml(bg);
                        }
                        if (fg != Color.Empty) {
                            vfm.FgColor = ColorTranslator.ToHtml(fg);
                        }
                        if (border != Color.Empty) {
                            vfm.BorderColor = ColorTranslator.ToHtml(border);
                        }
                    } else if (propertyName == "ObjectState") {
                        ds = _valueFieldFactoryHelper.CreateRangeDataSetFromSqlAndSource(rangeQueryDef, _valueFieldFactoryHelper.CreateTranslatedStringsDataset(_valueFieldFactoryHelper.GetObjectStateNames(), true), baseRef);
                        var (bg, border, text) = _valueFieldFactoryHelper.GetObjectStateEnumColorsAndText(aValue, null);
                        vfm.Text = text;
                        if (bg != Color.Empty) {
                            vfm.BgColor = ColorTranslator.ToHtml(bg);
                        }

                        if (border != Color.Empty) {
                            vfm.BorderColor = ColorTranslator.ToHtml(border);
                        }
                    } else if (propertyName == "Icon") {
                        ds = _valueFieldFactoryHelper.CreateRangeDataSetFromSqlAndSource(rangeQueryDef, _valueFieldFactoryHelper.GetIconsDataset(AlfaIconType.Unknown), baseRef);
                    } else if (propertyName == "Status") {
                        // A release status manager is created and initialised on each call, then
                        // used for both the status dataset and the value's colors and text.
                        var ctx = ms;
                        var statusManager = new AlfaReleaseStatusManager(ms);
                        statusManager.Init(ctx);
                        ds = _valueFieldFactoryHelper.CreateRangeDataSetFromSqlAndSource(rangeQueryDef, _valueFieldFactoryHelper.GetStatusDataset(className, statusManager), baseRef);
                        var (fgCol, bgCol, borderCol, text) = _valueFieldFactoryHelper.GetStatusColorsAndText(aValue, className, statusManager, null);
                        // All three colors are written once any of foreground, background or text
                        // is present; ColorTranslator.ToHtml turns an empty color into an empty
                        // string.
                        if (fgCol != Color.Empty || bgCol != Color.Empty || !string.IsNullOrEmpty(text)) {
                            vfm.BgColor = ColorTranslator.ToHtml(bgCol);
                            vfm.FgColor = ColorTranslator.ToHtml(fgCol);
                            vfm.BorderColor = ColorTranslator.ToHtml(borderCol);
                            vfm.Text = text;
                        }
                    } else if (rangeQueryDef != null) {
                        ds = _valueFieldFactoryHelper.CreateRangeDataSetFromSqlAndSource(rangeQueryDef, null, baseRef);
                    }

                    // The link text is the name, a CRLF, then the address, or only the address
                    // when there is no name. The part after the first '?' is path-encoded, so "a?b
                    // c" becomes "a?b%20c".
                    if (aValue.Defined() && dataProp.Type == AlfaValueType.Url) {
                        var uri = ((AlfaUrlValue)aValue).Datum;
                        var urlText = uri.Name;
                        var urlAddress = uri.Link;
                        urlText = string.IsNullOrEmpty(urlText) ? urlAddress : urlText + "\r\n" + urlAddress;
                        if (urlAddress.Contains('?')) {
                            var addr = urlAddress.Split('?');
                            urlAddress = addr[0] + "?" + HttpUtility.UrlPathEncode(addr[1]);
                        }
                        // Addresses with '$' get server variables applied by the presentation
                        // manager's model source before being used as Href.
                        if (urlAddress.Contains('$')) {
                            urlAddress = pm.ModelSource.ApplyServerVarsTo(urlAddress);
                        }
                        vfm.Href = urlAddress;
                        vfm.Text = urlText;
                    }
                }


                // The range is applied only when the dataset has rows and a ValueControlDef
                // exists; choice style and dataset are stored on the definition as well as turned
                // into the field's range.
                if (!AlfaDataSet.IsNullOrEmpty(ds) && def != null) {
                    def.ChoicePresentationStyle = _valueFieldFactoryHelper.SetRangeSelection(dataProp.Type, ds, aValue);
                    _valueFieldFactoryHelper.GenerateFieldRangeUsingSelectedRows(vfm, ds, def.IsIntEnum);
                    def.RangeDataset = ds;
                }




                // Decoration flags and upload limits come from the property type alone; rich text
                // below may override them.
                var (isTextArea, isSwitch, isPicture, isUrl, _, uploadRestrictions) = _valueFieldFactoryHelper.GetValueDecorationData(dataProp.Type, false);
                // The field is editable only if both the object and the property are editable.
                SetCommonValueFieldProperties(vfm, aControl, isObjectEditable && isPropEditable, dataProp.Type);

                vfm.IsTextArea = isTextArea;
                vfm.IsSwitch = isSwitch;
                vfm.IsPicture = isPicture;
                vfm.IsUrl = isUrl;
                vfm.UploadRestrictions = uploadRestrictions;

                // Rich text replaces the text-area flag and upload rules: only image extensions,
                // and at most 100 * 1024 = 102400 bytes, matching the 100K in the message.
                if (dataClass.GetEffectiveHasRichText(dataProp)) {
                    vfm.IsTextArea = false;
                    vfm.IsRichText = true;

                    vfm.UploadRestrictions = new FileUploadRestrictionsModel() {
                        AllowedFileExtensions = AlfaImage.GetAllowedImageFileExtensions().ToArray(),
                        InvalidMaxFileSizeMessage = string.Format(Tr.Translate("The size of image must be less than {0}K"), 100L),
                        MaxFileSizeBytes = 100L * 1024
                    };

                    // Rich-text properties are cast straight to AlfaTextValue, so any other value
                    // type throws InvalidCastException here.
                    var alfaTextValue = (AlfaTextValue)aValue;
                    var projectDefaultCultureCode = ms.MultiCultureManager.DefaultOrConfigCultureCode;
                    // The current culture's LCID is used only if the model knows that culture with
                    // instance translation on, and the class and property are translatable;
                    // otherwise the project's default culture code is used.
                    var cultureContext = CultureInfo.CurrentCulture.LCID;
                    var ctxCulture = ms.MultiCultureManager.GetCulture(cultureContext);
                    if (ctxCulture == null || !ctxCulture.IsInstTrans || !dataClass.EnableInstanceTranslation || !dataProp.Translatable) {
                        cultureContext = projectDefaultCultureCode;
                    }
                    vfm.Text = alfaTextValue.GetRichText(cultureContext, projectDefaultCultureCode);

                    // In native-value mode the raw datum and its HTML go to separate fields and
                    // Text is cleared, so SetPlaceholder sees no text and may show the native
                    // value.
                    if(aControl.IsNativeValueForUITranslatedCulture){
                        vfm.NativeValue = alfaTextValue.Datum.ToString();
                        vfm.NativeHtmlValue = vfm.Text;
                        vfm.Text = null;
                    }
                }

                // A non-empty hint from the class-settings entry for this property overrides the
                // property's own hint; the caption below is resolved the same way.
                var hintRaw20241 = classSettings?.Properties?.Find(c => c.PropName == propertyName)?.Hint ?? string.Empty;
                var hintFrom = string.IsNullOrEmpty(hintRaw20241) ? dataProp.Hint : hintRaw20241;
                vfm.Hint = Tr.TranslateMM(hintFrom);

                var captionRaw20241 = classSettings?.Properties?.Find(c => c.PropName == propertyName)?.Caption ?? string.Empty;
                var captionFrom = string.IsNullOrEmpty(captionRaw20241) ? dataProp.Caption : captionRaw20241;

                // Called last because it reads Text, IsEditable, IsRange, ObjectSelectorMode,
                // IsPicture and NativeValue set above.
                SetPlaceholder(vfm, dataProp, captionFrom);
            }

            return vfm;
        }

        /// <summary>
        /// Looks up the attribute through the definition's Reference before checking the property
        /// name. An empty name returns a blank model; a missing attribute throws.
        /// </summary>
        private ValueFieldModel CreateValueFieldModelForGenericAttribute(AlfaControl aControl) {
            var vfm = new ValueFieldModel();

            var valueCtrlDef = aControl.ControlDef as ValueControlDef;
            var baseRef = aControl.View.BaseReference;
            var propertyName = valueCtrlDef?.PropertyName;
            

            var genericAttr = new GenericAttributeManager(ms).GetAttributeForEdit(valueCtrlDef?.Reference);

            if (string.IsNullOrEmpty(propertyName))
                return vfm;

            if (genericAttr == null) {
                throw new AlfaSolutionException(Tr.Translate($"Could not find  generic attribute {propertyName} in the class {ms.FindClassById(baseRef.ClassId)}."));
            }

            AlfaValue aVal = genericAttr.GetAlfaValue();
            // The value is shown only when the attribute is owned by the view's base object;
            // otherwise the field stays empty, but the value's type still chooses the branch
            // below.
            if (aVal.Defined() && baseRef.Equals(genericAttr.Owner)) {
                CreateValueSimple(vfm, aControl, aVal);
            }

            AlfaDataSet ds = null;

            if (ValueFieldFactoryHelper.IsObjectSelectorValueType(aVal.Type)) {
                var selectedValues = _valueFieldFactoryHelper.SetObjectSelectorModelProperties(vfm, aVal, null, true);
                if (selectedValues != null && selectedValues.Length != 0) {
                    _valueFieldFactoryHelper.SetAppLink(selectedValues, vfm);
                }
            } else if (aVal.Type == AlfaValueType.Boolean && _valueFieldFactoryHelper.BooleanStyle == ValueFieldFactoryHelper.BoolStyle.Combo) {
                // Unlike the property path, the boolean range here always uses false and ignores
                // any range query.
                ds = cntx.CreateStringDataSet(_valueFieldFactoryHelper.GetBooleanRange(false), false);
            } else {
                // Enum attributes with control info use their Range list, with labels translated
                // to the model's data culture, when typed Range, and otherwise the enum behind
                // RawType. Colors come from the text after RawType's last ':'.
                if (genericAttr.ControlInfo != null && (aVal.Type == AlfaValueType.Enum || aVal.Type == AlfaValueType.EnumString)) {
                    if (genericAttr.Type == AttributeType.Range)
                        ds = _valueFieldFactoryHelper.GetRangeDataSet(genericAttr.Range, true, true, genericAttr.GetTranslatedRange(ms.DataCulture));
                    else
                        ds = _valueFieldFactoryHelper.GetEnumDataset(genericAttr.RawType, true, false);

                    var (bg, fg, border, picture, text) = _valueFieldFactoryHelper.GetEnumColorPictureAndText(genericAttr.RawType.Split(':').Last(), aVal);
                    vfm.Text = text;
                    if (!string.IsNullOrEmpty(picture)) {
                        vfm.IconPath = GetIconPath(picture);
                        vfm.MayHaveIcon = true;
                        vfm.IconAltText = text;
                    }

                    if (bg != Color.Empty) {
                        vfm.BgColor = ColorTranslator.ToHtml(bg);
                    }
                    if (fg != Color.Empty) {
                        vfm.FgColor = ColorTranslator.ToHtml(fg);
                    }
                    if (border != Color.Empty) {
                        vfm.BorderColor = ColorTranslator.ToHtml(border);
                    }
                } else if (genericAttr.Type == AttributeType.Icon) {
                    ds = _valueFieldFactoryHelper.GetIconsDataset(AlfaIconType.Unknown);
                    vfm.Text = genericAttr.Value;
                    var typeQualifiedIconName = _valueFieldFactoryHelper.GetTypeQualifiedIconName(genericAttr.Value);
					vfm.IconPath = GetIconPath(typeQualifiedIconName);
                    vfm.MayHaveIcon = true;
                    vfm.IconAltText = genericAttr.Value;
				} else if (genericAttr.Type == AttributeType.Color) {
                    // Color and Url attributes only set a flag here; no choice dataset is built
                    // for them.
                    vfm.IsColor = true;
                } else if (genericAttr.Type == AttributeType.Url) {
                    vfm.IsUrl = true;
                }
            }

            if (!AlfaDataSet.IsNullOrEmpty(ds) && valueCtrlDef is not null) {
                valueCtrlDef.ChoicePresentationStyle = _valueFieldFactoryHelper.SetRangeSelection(aVal.Type, ds, aVal);
                _valueFieldFactoryHelper.GenerateFieldRangeUsingSelectedRows(vfm, ds, valueCtrlDef.IsIntEnum);
                valueCtrlDef.RangeDataset = ds;
            }

            // Editability comes from object rights alone; there is no per-property access check
            // for generic attributes.
            bool isObjectEditable = ms.RightsManager.IsInstanceEditable(baseRef);

            SetCommonValueFieldProperties(vfm, aControl, isObjectEditable, aVal.Type);

            return vfm;
        }

        /// <summary>
        /// Throws ArgumentNullException if the definition is not a RoleValueControlDef. The field
        /// is always marked editable and typed as Reference.
        /// </summary>
        private ValueFieldModel CreateValueFieldModelForRoleType(AlfaControl control) {

            var roleCtrlDef = (control.ControlDef as RoleValueControlDef)
                ?? throw new ArgumentNullException("roleCtrlDef");

            var vfm = new ValueFieldModel();

            // The selector is set up for multiple selection only when both the MultiSelector and
            // SeveralRolesOfTypeAllowed flags are set; IsMultiSelect is derived separately from
            // the traits.
            var isMultiSelector = (roleCtrlDef.RoleTypeTraits.HasFlag(RoleTypeTraitsFlags.MultiSelector) && roleCtrlDef.RoleTypeTraits.HasFlag(RoleTypeTraitsFlags.SeveralRolesOfTypeAllowed));
            _valueFieldFactoryHelper.SetObjectSelectorModelProperties(vfm, control.GetRoleValue(), null, isMultiSelector);
            vfm.IsMultiSelect = RoleTypeUtility.MultipleValuesAllowed(roleCtrlDef.RoleTypeTraits);

            SetCommonValueFieldProperties(vfm, control, true, AlfaValueType.Reference);

            return vfm;
        }

        /// <summary>
        /// Throws ArgumentNullException if the definition is not an IndicatorValueControlDef. Text
        /// comes from the control's Data and the icon from its Picture.
        /// </summary>
        private ValueFieldModel CreateValueFieldModelForIndicator(AlfaControl control) {
            var indicatorCtrlDef = (control.ControlDef as IndicatorValueControlDef)
                ?? throw new ArgumentNullException("indicatorCtrlDef");

            var vfm = new ValueFieldModel();

            var text = control.Data;
            vfm.Text = text;
            
            var typeShortName = control.Picture;
            if (!string.IsNullOrEmpty(typeShortName)) {
                vfm.IconPath = GetIconPath(_valueFieldFactoryHelper.GetTypeQualifiedIconName(typeShortName));
            }

            var indTypeProp = indicatorCtrlDef.IndicatorTypeProperties;
            var rangeDataSet = indicatorCtrlDef.RangeDataset;

            if (rangeDataSet != null) {
                // The range is built from the definition's dataset and the current text is
                // selected in it.
                _valueFieldFactoryHelper.GenerateFieldRangeAndSelectValue(vfm, rangeDataSet, new AlfaStrValue(text));
            }

            // Computable wins over SelectableValue; SimpleValue is used when the indicator type
            // has neither computation nor a range dataset.
            if (indTypeProp.IsComputable) {
                vfm.IndicatorOptions = ValueFieldModel.IndicatorOptionsEnum.Computable;
            }
            else if (indTypeProp.RangeDataSet != null) {
                vfm.IndicatorOptions = ValueFieldModel.IndicatorOptionsEnum.SelectableValue;
            }
            else {
                vfm.IndicatorOptions = ValueFieldModel.IndicatorOptionsEnum.SimpleValue;
            }

            // Editability comes from the indicator type properties, and the data type is always
            // EnumString.
            SetCommonValueFieldProperties(vfm, control, indTypeProp.IsEditable, AlfaValueType.EnumString);

            return vfm;
        }


        /// <summary>
        /// Sets the fields every builder needs; the data type and date-time format both derive from
        /// the same value type.
        /// </summary>
        private void SetCommonValueFieldProperties(ValueFieldModel vfm, AlfaControl control, bool isEditable, AlfaValueType valueType) {

            vfm.IsEditable = isEditable;
            vfm.ControlId = control.Id;
            vfm.DataType = _valueFieldFactoryHelper.ToUniversalType(valueType);
            vfm.DateTimeFormat = _valueFieldFactoryHelper.GetDateTimeFormatInfoIfAny(valueType);
        }

        /// <summary>
        /// Value falls back to the original string when there is no universal value. In
        /// native-value mode the text moves to NativeValue and Value, Text and
        /// FormattedDateTimeText are cleared.
        /// </summary>
        private void CreateValueSimple(ValueFieldModel f, AlfaControl aControl, AlfaValue aVal) {
            var (universalValue, originalString, dateString) = _valueFieldFactoryHelper.GetUniversalAndStringValues(aVal, aControl.View, _pathManager);

            f.Value = universalValue ?? originalString;
            f.Text = originalString;
            f.FormattedDateTimeText = dateString;
            if(aControl.IsNativeValueForUITranslatedCulture){
                f.NativeValue = f.Text;
                f.Value = null;
                f.Text = null;
                f.FormattedDateTimeText = null;
            }
        }

        /// <summary>
        /// Returns true only when the solution grants WriteAccess to this class property for the
        /// given reference and the helper also finds the property editable; a null property is
        /// never editable.
        /// </summary>
        private bool IsPropertyEditable(string classAndStereotypeName, AlfaProperty aProp, AlfaReference expectedBaseReference) {
            if (aProp == null)
                return false;

            return ms.Solution.GetClassPropertyAccessRight(classAndStereotypeName, aProp.Name, expectedBaseReference) == PropAccessRight.WriteAccess && ValueFieldFactoryHelper.IsPropEditable(aProp);
        }

        private string GetPlaceholder(AlfaClass aClass, AlfaProperty aProperty) {
            string placeholder = null;
            if (aProperty.IsReference() && aProperty.TypeInfo != null) {
                if (aProperty.TypeInfo?.Count > 0) {
                    placeholder = string.Format(Tr.Translate("Please select {0}"), aProperty.TypeInfo.ToCommaString());
                }
            }
            return placeholder;
        }

        /// <summary>
        /// With no text, a read-only field shows "Undefined", and a field with a native value shows
        /// that value. Otherwise the kind of field chooses the hint: range, object selector,
        /// picture, then the value type's default. A null IsEditable counts as editable.
        /// </summary>
        private void SetPlaceholder(ValueFieldModel vfm, AlfaProperty aProperty, string caption) {
            if (!vfm.Text.HasContent()) {
                if (vfm.IsEditable is not null && vfm.IsEditable == false) {
                    vfm.Placeholder = Tr.Translate("Undefined");
                    return;
                }
                if (vfm.IsRichText == true) {
                    if (vfm.NativeValue.HasContent()) {
                        vfm.Placeholder = vfm.NativeValue;
                        return;
                    }
                } else if (vfm.NativeValue.HasContent()) {
                    vfm.Placeholder = vfm.NativeValue;
                    return;
                }
            }

            // With a caption the text reads "Select <caption>."; captions are stripped of invalid
            // XML characters and translated before formatting.
            if (vfm.IsRange == true) {
                vfm.Placeholder = !string.IsNullOrEmpty(caption)
                ? string.Format(Tr.Translate("Select {0}."), Tr.TranslateMM(caption.CleanInvalidXmlChars()))
                : Tr.Translate("Select");
            } else if (vfm.ObjectSelectorMode is not null and not ValueFieldModelBase.ObjectSelectorModes.None) {
                vfm.Placeholder = string.IsNullOrEmpty(caption) ? Tr.Translate("Type to search.") : string.Format(Tr.Translate("Type to search {0}."), Tr.TranslateMM(caption.CleanInvalidXmlChars()));
            } else if (vfm.IsPicture == true) {
                vfm.Placeholder = Tr.Translate("Enter color.");
            } else {
                vfm.Placeholder = PlaceholderFactory.GetPlaceholderForValueType(ms, aProperty.Type);
            }
        }

        /// <summary>
        /// Splits "type:name" at the first colon only, parses the type case-insensitively into
        /// AlfaIconType (Unknown on failure) and returns the gallery path. "ClassCommon:check"
        /// resolves "check" as ClassCommon; text without a colon is returned unchanged.
        /// </summary>
        private string GetIconPath(string picture) {
            var parts = picture.Split(':', 2);
            if (parts.Length == 2) {
                var imageTypeProvided = parts[0];
                picture = parts[1];

                if (!Enum.TryParse(imageTypeProvided, true, out AlfaIconType iconType))
                    iconType = AlfaIconType.Unknown;
                picture = _pathManager.GetGalleryIconVirtualPath(picture, iconType);
            }
            return picture;
        }

        /// <summary>
        /// Does nothing without class settings. Otherwise it adds a link to the class's navigation
        /// view, with id "&lt;control id&gt;_a&lt;index&gt;" formatted invariantly, e.g. "c1_a2".
        /// </summary>
        private void AddAnchor(AlfaClassSettings cs, ValueControlModel aCtrlModel, string propName, int index, string aCaption, AlfaReference aRef) {
            if (cs == null)
                return;

            var aModel = new AnchorModel();
            if (aCtrlModel.LinkModels == null)
                aCtrlModel.LinkModels = new List<AnchorModel>();
            aCtrlModel.LinkModels.Add(aModel);
            aModel.Caption = aCaption;

            aModel.Id = aCtrlModel.Id + "_a" + index.ToString(CultureInfo.InvariantCulture);
            (var viewType, var viewName) = ms.Solution.GetClassNavigationView(cs);
            aModel.Link = ApplicationLinkFactory.GetLink(ms, viewType, viewName, aRef);


            // Selectable classes come from the class-settings entry for the property, else from
            // the property found by name; if the list is non-empty and lacks the target's
            // class-and-stereotype name, the anchor is hidden.
            if (!string.IsNullOrEmpty(propName)) {
                AlfaStrArray classes;
                var classesForHiddenStatus = cs.Properties.Find(p => p.PropName == propName)?.SelectableClasses;
                if (classesForHiddenStatus != null && classesForHiddenStatus.Any()) {
                    classes = new AlfaStrArray(classesForHiddenStatus);
                } else {
                    var classesFromNavigationProperty = ms.FindPropertyByName(cs.ClassName, propName)?.SelectableClasses;
                    if (classesFromNavigationProperty != null && classesFromNavigationProperty.Any()) {
                        classes = new AlfaStrArray(classesFromNavigationProperty);
                    } else {
                        classes = new AlfaStrArray();
                    }
                }

                if (classes.Any()) {
                    var qualifiedClassName = ms.GetClassAndStereotypeName(aRef);
                    // string.Equals compares ordinally, so the class name must match exactly,
                    // including case.
                    if (!classes.Any(cls => string.Equals(cls, qualifiedClassName)))
                        aModel.Invisible = true;
                }
            }
        }



		/// <summary>
		/// Only "Property" controls get a violation model, and only when some finding's rule is
		/// relevant to the control's property; otherwise null is returned.
		/// </summary>
		private DataQualityViolationElementModel CreateDataQualityViolationModel(AlfaControl aCtrl) {
			if (aCtrl.SubType != "Property") {
				return null;
			}

			var dq = aCtrl.View.ViolatedDataQualityRules;
			var propertyName = aCtrl.ControlDef.PropertyName;
            if (dq == null || propertyName == null || dq.DataQualityFindings.Count == 0) {
                return null;
            }

            // Sorted by severity, highest first; OrderByDescending is stable, so rules of equal
            // severity keep their findings order.
            var existingViolatedRules = dq.DataQualityFindings
                .Select(dqf => dqf.DataQualityRule)
                .Where(dqr => dqr.IsRelevantToProperty(propertyName))
                .OrderByDescending(dqr => DataQualityRulesManager.GetSeverityEnum(dqr.Severity))                
                .ToArray();

            if (!existingViolatedRules.Any()) {
                return null;
            }

            // take the first rule that has the highest severity
            var topSeverityViolation = existingViolatedRules.First();
            // Colors come from the enumeration item for the top severity; a missing item or a
            // transparent color yields null instead of an HTML string.
            var itemsEnum = DataQualityRulesManager.GetSeverityEnumerationCollection(ms.EnumManager);
            var itemNameEnum = itemsEnum?.Items.FindByNative(topSeverityViolation.Severity);            
            var bgColor = ms.EnumManager.GetBackgroundColor(itemNameEnum);
            var htmlBgColor = itemNameEnum != null && bgColor != Color.Transparent ? AlfaColorTranslator.ToHtml(bgColor) : null;
            // The border color falls back to the item's character color when no border color is
            // set.
            var charColorPart = ms.EnumManager.GetBorderColor(itemNameEnum);
            if (charColorPart.IsEmpty) {
                charColorPart = ms.EnumManager.GetCharColor(itemNameEnum);
            }
            var htmlBorderColor = itemNameEnum != null && charColorPart != Color.Transparent ? AlfaColorTranslator.ToHtml(charColorPart) : null;

            // One rule shows its resolution alone; several are numbered and CRLF-joined, e.g. "1.
            // A\r\n2. B".
            var violatedRulesFormattedText = existingViolatedRules.Length == 1
                ? existingViolatedRules.First().Resolution
                : string.Join("\r\n", existingViolatedRules.Select((rule, index) => (index+1).ToString() + ". " + rule.Resolution));

            bool showTooltipOnLoad = false;
            // "argtargetpropertieskey:Microsoft_AL_ClassModelBase.Hint"
            if (aCtrl.View != null && !string.IsNullOrEmpty(aCtrl.View.ContextArgs) && aCtrl.View.ContextArgs.Contains("argtargetpropertieskey")) {
                // look for argtargetpropertieskey
                foreach (var cpair in new AlfaStrArray(aCtrl.View.ContextArgs, "|")) {
                    var pair = new AlfaStrArray(cpair, ":");
                    if (pair.Count != 2 || pair[0] != "argtargetpropertieskey") {
                        continue;
                    }

                    foreach (var item in new AlfaStrArray(pair[1], ",")) {
                        var itemPair = new AlfaStrArray(item, ".");
                        if (itemPair.Count != 2) {
                            continue;
                        }

                        if (itemPair[1] == propertyName) {
                            var currentReference = aCtrl.View.BaseReference;
                            if (!AlfaReference.IsNullOrEmpty(currentReference)) {
                                var currentClass = ms.FindClassById(currentReference.ClassId);
                                if (currentClass != null && itemPair[0] == currentClass.Name) {
                                    showTooltipOnLoad = true;
                                }
                            }
                        }
                    }

                    // Only the first argtargetpropertieskey pair is examined; later pairs with the
                    // same key are ignored.
                    break;
                }
            }

            return new DataQualityViolationElementModel() {
                HighlightColor = htmlBorderColor,
                TooltipColor = htmlBgColor,
                ViolatedRulesFormattedText = violatedRulesFormattedText,
                ShowTooltipOnLoad = showTooltipOnLoad,                
            };
        }

    }
}
