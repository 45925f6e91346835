/*
 * Carries edited control values from a view back into model instances, and runs the script hooks
 * that a control definition can attach to its data events. PutControlData is the central path: it
 * normalizes the control's text or its dataset selection, updates the context-value hash for
 * controls without a property, and hands over to an OnPutControlData script if the control has
 * one. Without a script it picks a write strategy by control type and value type: plain or
 * translated scalar values, single references, or the add/remove difference of reference lists.
 * The hook methods share the errorState field, which PutControlData reads after OnDetachInstance
 * and OnAddInstance to decide whether to change relations. The rest are helpers for temp HTML
 * files, "SelectInstance" URLs, view descriptions and rebuilding the view from its creation info
 * or an explorer node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using System.Reflection;
using System.IO;
using MibeNor;
using QuanoLix.Cryptography;
using System.Xml.Serialization;
using System.Text.Encodings.Web;
using System.Security.Cryptography;
using System.Net.Http;
using System.Web;
using ContentDispositionHeaderValue = System.Net.Http.Headers.ContentDispositionHeaderValue;
using MediaTypeHeaderValue = System.Net.Http.Headers.MediaTypeHeaderValue;
using ObveVo;
using Microsoft.AspNetCore.StaticFiles;

namespace PrideRen
{
    // --- Begin of Partial class View ---
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        public void PutControlData(AlfaControl aControl)
        {
            // While event calls are blocked, nothing is written or recorded, not even the
            // context-value hash.
            if (BlockEventCalls)
            {
                return;
            }

            // Cleared first so that a later errorState check reflects only hooks run during this
            // call.
            errorState.Clear();

            AlfaReference viewRef = GetViewReference(aControl);

            // Text-like controls: the raw text goes through MakeControlString, the result is
            // stored back in Data, and CheckTypePicture checks it. bChanged is set even when the
            // text did not change.
            if (aControl.Type == "Edit" || aControl.Type == "Memo" || aControl.Type == "EditableComboBox" || aControl.Type == "FileSelector" || aControl.Type == "TimePicker")
            {
                aControl.Data = MakeControlString(viewRef, aControl, aControl.Data);
                CheckTypePicture(aControl, aControl.Data);
                bChanged = true;
            }

            // A ComboBox or RadioButtonGroup with no dataset or no selected row returns here, so
            // nothing later in the method runs.
            if (aControl.Type == "ComboBox" || aControl.Type == "RadioButtonGroup")
            {
                if (aControl.DataSet == null)
                {
                    return;
                }
                AlfaIntArray dsSelectedIndexes = aControl.DataSet.SelectedIndexes;

                if (dsSelectedIndexes.Count == 0)
                {
                    return;
                }
                AlfaValueType vt = aControl.ControlDef.ValueType;

                // Only value types listed in _extractableAsDatasetSelectedValueTypes turn the
                // first selected row into text. Other types keep Data as it is and rely on the
                // relation handling further down.
                if (_extractableAsDatasetSelectedValueTypes.Contains(aControl.ControlDef.ValueType))
                {
                    string value = string.Empty;
                    // Choosing the text of the selected row: a "Caption" column means the "Name"
                    // column is read; otherwise a "hint" column (any case) means column 0 is read;
                    // otherwise the whole row is formatted with ToString(false).
                    if (aControl.DataSet.Columns.Contains("Caption"))
                    {
                        int ind = aControl.DataSet.Columns.IndexOf("Name");
                        value = aControl.DataSet[dsSelectedIndexes[0]].GetString(ind, true);
                    }
                    else if (aControl.DataSet.Columns.Contains("hint", StringComparer.OrdinalIgnoreCase))
                    {
                        value = aControl.DataSet[dsSelectedIndexes[0]].GetString(0, true);
                    }
                    else
                    {
                        value = aControl.DataSet[dsSelectedIndexes[0]].ToString(false);
                    }

                    // An unchanged selection returns early, which also skips the OnPutControlData
                    // hook and the model write.
                    if (value == aControl.Data)
                    {
                        return;
                    }

                    aControl.Data = MakeControlString(viewRef, aControl, value);
                    bChanged = true;
                }
            }

            // A control with no property name is bound to a context value. Its value is copied
            // into cntxValueHash under the control name, so other controls in this view that use
            // the same context value see the change. A null value removes the entry. Execution
            // then continues to the instance and hook steps.
            if (string.IsNullOrEmpty(aControl.PropertyName))
            {
                // GetControlSource has stored the value in aControl.Data,
                // and here it is neccessary to transfer it to the hashed value of the control,
                // so that all controls containing the changed cntx value will updated in the same view.
                if (aControl.Type == "Slider")
                {
                    ((PresentationSlider) aControl.PresentationObject).PutIntoCntxValueHash(cntxValueHash);
                }
                else
                {
                    AlfaValue value = GetContextValue(aControl);
                    if (value == null)
                    {
                        cntxValueHash.Remove(aControl.Name);
                    }
                    else
                    {
                        cntxValueHash[aControl.Name] = value;
                    }
                }
            }

            // Usually the ms.Instance for update shall be already involved in NavigationStack. 
            // In some cases the speed of view layout creation is so high, for example, 
            // when it is created from web server side, that the cache cleaning procedure 
            // (at each DoHousekeeping method call of ModelSource) somehow deletes the Instance, 
            // before we involve it in the NavigationStack. Therefore in order to prevent an error, 
            // the ms.Instance shall be called with the updateMode set to true, which involves 
            // the instance in updating cache, and as a result, the instance can not be deleted later. 
            GetInstanceForUpdate(viewRef);

            // An OnPutControlData script replaces the whole default write. Once it has run, the
            // method returns, and any exception from it reaches the caller.
            AlfaMethod method = aControl.ControlDef.FindMethodByType("OnPutControlData");

            if ((method != null) && (method.MethodInfo != null))
            {
                if (!CodeExecutorDefined())
                {
                    return;
                }
                object[] arguments = new object[2];
                arguments[0] = this;
                arguments[1] = aControl;
                codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
                return;
            }

            // An empty view reference means there is no instance to write to, so only the earlier
            // steps take effect.
            if (viewRef.IsEmpty == false)
            {
                string propName = aControl.ControlDef.PropertyName;

                // The full property path is read first. A null result means the property cannot be
                // resolved, and the method stops.
                AlfaValue value = ms.GetValue(viewRef, propName);
                if (value == null)
                {
                    return;
                }

                // Dotted paths are followed one hop. For "Owner.Name", "Owner" must be a defined
                // reference. viewRef then becomes that instance, it is registered for update as
                // well, and "Name" is read and written there.
                AlfaStrArray arr = new AlfaStrArray(propName,'.'); 
                if (arr.Count > 1)
                {
                    propName = arr[arr.Count - 1];
                    arr.RemoveAt(arr.Count - 1);

                    AlfaValue value2 = ms.GetValue(viewRef, arr.ToString("."));
                    if (value2.Type != AlfaValueType.Reference || !value2.Defined())
                    {
                        return;
                    }
                    viewRef = ((AlfaRefValue)value2).Datum;
                    GetInstanceForUpdate(viewRef);

                    value = ms.GetValue(viewRef, propName);
                    if (value == null)
                    {
                        return;
                    }
                }

                if (aControl.IsScalarType)
                {
                    // A checked list box bound to a scalar property stores the first-column
                    // strings of the selected rows in the value directly, through value.Set. These
                    // branches neither call ms.PutValue nor set bChanged.
                    if (aControl.IsCheckedListBox)
                    {
                        if (aControl.ControlDef.CheckBoxStyle == CheckBoxStyle.CheckBox)
                        {
                            // In CheckBox style a row counts as selected through either its
                            // IsSelected flag or a true "Selected" column. Without that column
                            // nothing is stored.
                            if (aControl.DataSet.Columns.IndexOf("Selected") < 0)
                            {
                                return; // !!!
                            }

                            // Example: rows "A", "B", "C" with A and C checked give the value the
                            // comma-joined list of A and C.
                            if (value.Type == AlfaValueType.Text)
                            {
                                AlfaStrArray apoData = new AlfaStrArray();

                                for (int i = 0; i < aControl.DataSet.Count; i++)
                                {
                                    if (aControl.DataSet[i].IsSelected || aControl.DataSet.GetBool(i, "Selected"))
                                    {
                                        apoData.Add(aControl.DataSet[i].GetString(0, false));
                                    }
                                }
                                value.Set(apoData.ToCommaString());
                                return;
                            }
                            else if (value.Type == AlfaValueType.Text || value.Type == AlfaValueType.Enum)
                            {
                                AlfaStrArray apoData = new AlfaStrArray();

                                for (int i = 0; i < aControl.DataSet.Count; i++)
                                {
                                    if (aControl.DataSet[i].IsSelected || aControl.DataSet.GetBool(i, "Selected"))
                                    {
                                        apoData.Add(aControl.DataSet[i].GetString(0, false));
                                    }
                                }
                                if (value.Type == AlfaValueType.Enum)
                                {
                                    value.Set(apoData);
                                    return;
                                }
                                value.Set(apoData.ToText());
                            }
                            return;
                        }
                        else
                        {
                            // In other check-box styles only the row's IsSelected flag counts.
                            if (value.Type == AlfaValueType.Text)
                            {
                                AlfaStrArray apoData = new AlfaStrArray();

                                for (int i = 0; i < aControl.DataSet.Count; i++)
                                {
                                    if (aControl.DataSet[i].IsSelected)
                                    {
                                        apoData.Add(aControl.DataSet[i].GetString(0, false));
                                    }
                                }
                                value.Set(apoData.ToCommaString());
                                return;
                            }
                            else if (value.Type == AlfaValueType.Text || value.Type == AlfaValueType.Enum)
                            {
                                AlfaStrArray apoData = new AlfaStrArray();

                                for (int i = 0; i < aControl.DataSet.Count; i++)
                                {
                                    if (aControl.DataSet[i].IsSelected)
                                    {
                                        apoData.Add(aControl.DataSet[i].GetString(0, false));
                                    }
                                }
                                if (value.Type == AlfaValueType.Enum)
                                {
                                    value.Set(apoData);
                                    return;
                                }
                                value.Set(apoData.ToText());
                                return;
                            }
                        }
                    }
                    else if (aControl.Type == "ReorderControl")
                    {
                        // A reorder control on a scalar property stores every row's first-column
                        // string in the dataset's current order, so the order itself is the data.
                        if (value.Type == AlfaValueType.Text)
                        {
                            AlfaStrArray dataOrder = new AlfaStrArray();

                            for (int i = 0; i < aControl.DataSet.Count; i++)
                                dataOrder.Add(aControl.DataSet[i].GetString(0, false));

                            value.Set(dataOrder.ToCommaString());
                            return;
                        }
                        else if (value.Type == AlfaValueType.Text || value.Type == AlfaValueType.Enum)
                        {
                            AlfaStrArray dataOrder = new AlfaStrArray();

                            for (int i = 0; i < aControl.DataSet.Count; i++)
                                dataOrder.Add(aControl.DataSet[i].GetString(0, false));

                            if (value.Type == AlfaValueType.Enum)
                            {
                                value.Set(dataOrder);
                                return;
                            }
                            value.Set(dataOrder.ToText());
                            return;
                        }
                    }

                    // The generic scalar write. Translation handling applies only when the class
                    // allows instance translation and the property is translatable. If the class
                    // is not found, nothing is written.
                    AlfaClass cl = ms.FindClassById(viewRef.ClassId);
                    AlfaProperty prop = null;

                    if (cl != null)
                    {
                        bool IsDataValid = true;
                        bool IsRichDataValid = true;
                        bool mustTranslate = false;

                        int leadLang = LeadLanguageManager.GetInstanceLeadLanguage(ms.Context,viewRef);

                        prop = cl.GetProperty(propName);
                        bool instanceTranslationEnabled = false;

                        if ((prop != null) && (prop.IsTranslatable) && (cl.EnableInstanceTranslation))
                            instanceTranslationEnabled = cl.EnableInstanceTranslation;

                        if (instanceTranslationEnabled)
                        {
                            bool instanceAutoTranslationEnabled = false;
                            // The clearing value of translatable prop may not be autotranslatable anyway! 
                            if ((prop != null) && (prop.IsAutoTranslatable) && cl.EnableInstanceTranslation && cl.IsPropertyAutoTranslatable(propName) && !PropertyNotAutoTranslatableForInstance(viewRef, propName))
                                instanceAutoTranslationEnabled = cl.EnableInstanceTranslation;

                            // Whether the plain text (and, for rich-text capable controls, the
                            // rich text) may also be written as the main value is decided by
                            // CheckTranslatableControlData. Its results gate the writes below
                            // together with mustTranslate.
                            IsDataValid = CheckTranslatableControlData(aControl, value, cl, prop, instanceAutoTranslationEnabled, leadLang, viewRef); // Is const data valid and does need some action needed within translations
                            if (aControl.ControlDef.IsRichTextCapable && cl.GetEffectiveHasRichText(prop))
                            {
                                AlfaTextValue tmpva = value as AlfaTextValue;
                                if (tmpva != null)
                                {
                                    IsRichDataValid = CheckTranslatableControlData(aControl, tmpva, cl, prop, instanceAutoTranslationEnabled, leadLang, viewRef, true);
                                }
                            }
                            mustTranslate = true;
                        }
                        // For a non-invariant data culture the text is always stored as that
                        // culture's translation. The main value is overwritten only when the data
                        // check passed and translation handling ran. For the invariant culture, or
                        // for properties that are not translatable, the main value is always
                        // written.
                        bool isTranslate = true;
                        if ((dataCulture != AlfaMultiCultureManager.Invariant) && (prop != null) && (prop.IsTranslatable) && (cl.EnableInstanceTranslation))
                        {
                            value.PutTranslation(aControl.Data, dataCulture);
                            isTranslate = IsDataValid & mustTranslate;
                        }

                        if (isTranslate)
                            ms.PutValue(viewRef, propName, aControl.Data);

                        // Rich text follows the same rule. The text is stored under dataCulture
                        // and, when allowed, under the default or configured culture code. With
                        // the invariant culture only the default-code entry is written.
                        if (aControl.ControlDef.IsRichTextCapable && (prop != null) && cl.GetEffectiveHasRichText(prop))
                        {
                            AlfaTextValue tmpva = value as AlfaTextValue;
                            if (tmpva != null)
                            {
                                bool istrInPropLang2 = true;
                                int currentCode = ModelSource.MultiCultureManager.DefaultOrConfigCultureCode;
                                if (dataCulture != AlfaMultiCultureManager.Invariant)
                                {
                                    tmpva.PutRichTextTrValue(aControl.RichTextData, dataCulture, currentCode);
                                    istrInPropLang2 = IsRichDataValid & mustTranslate;
                                }

                                if (istrInPropLang2)
                                    tmpva.PutRichTextTrValue(aControl.RichTextData, currentCode, currentCode);
                            }
                        }
                    }
                }
                else if (aControl.Type == "UrlEditor")
                {
                    return; // !!!
                }
                else if (aControl.Type == "EditSearch")
                {
                    if (value.IsRefValue() == false)
                        return; // !!!
                    AlfaRefArray values = value.GetReferences();

                    for (int i = 0; i < values.Count; i++)
                    {
                        if (!values[i].Equals(aControl.RefImage.Reference))
                        {
                            ms.RemoveRelation(viewRef, propName, values[i]);
                            bChanged = true;
                        }
                    }

                    if (!aControl.RefImage.IsEmpty)
                    {
                        ms.AddRelation(viewRef, propName, aControl.RefImage.Reference);
                        bChanged = true;
                    }
                }
                else if (aControl.Type == "RoleEditSearch")
                {
                    if (value.IsRefValue() == false)
                    {
                        return;
                    }
                    AlfaRefArray values = value.GetReferences();

                    for (int i = 0; i < values.Count; i++)
                    {
                        if (!values[i].Equals(aControl.ResponsibleImage.Reference))
                        {
                            ms.RemoveRelation(viewRef, propName, values[i]);
                            bChanged = true;
                        }
                    }

                    if (!aControl.ResponsibleImage.IsEmpty)
                    {
                        ms.AddRelation(viewRef, propName, aControl.ResponsibleImage.Reference);
                        bChanged = true;
                    }
	            }
                else if (aControl.IsCheckedListBox)
                {
                    if (value.Type != AlfaValueType.ReferenceArray)
                    {
                        return; // !!!
                    }
                    AlfaRefArray oldValue = value.GetReferences();
                    AlfaRefArray actValue = GetControlDataSetSelection(aControl);

                    for (int i = 0; i < oldValue.Count; i++)
                    {
                        if (actValue.IndexOf(oldValue[i]) == -1)
                        {
                            ms.RemoveRelation(viewRef, propName, oldValue[i]);
                            bChanged = true;
                        }
                    }

                    for (int i = 0; i < actValue.Count; i++)
                    {
                        if (oldValue.IndexOf(actValue[i]) == -1)
                        {
                            ms.AddRelation(viewRef, propName, actValue[i]);
                            bChanged = true;
                        }
                    }
                }
                else if (aControl.Type == "ReorderControl")
                {
                    if (value.Type != AlfaValueType.ReferenceArray)
                    {
                        return; // !!!
                    }
                    AlfaRefArray oldValue = value.GetReferences();
                    AlfaRefArray newValuesOrder = aControl.DataSet.GetRowsReferences();

                    if (!oldValue.Equals(newValuesOrder))
                    {
                        baseInstance.PutValue(propName, newValuesOrder); 
                        bChanged = true;
                    }
                }
                else if (value.Type == AlfaValueType.Reference)
                {
                    AlfaRefArray oldValues = value.GetReferences();
                    AlfaRefArray actValues = GetControlDataSetSelection(aControl);


                    if (oldValues.Count == 1 && actValues.Count == 1)
                    {
                        if (oldValues[0].Equals(actValues[0]))
                        {
                            return;
                        }
                    }

                    if (oldValues.Count > 0)
                    {
                        OnDetachInstance(aControl, oldValues[0]);
                        if (errorState.Error == AppError.None)
                            ms.RemoveRelation(viewRef, propName, oldValues[0]);
                    }

                    if (actValues.Count == 1)
                    {
                        if (actValues[0].IsEmpty)
                        {
                            return;
                        }
                    }

                    if (actValues.Count > 0 && actValues[0].IsEmpty == false)
                    {
                        OnAddInstance(aControl, actValues[0]);
                        if (errorState.Error == AppError.None)
                            ms.AddRelation(viewRef, propName, actValues[0]);
                    }

                }
            }
        }

        /// <summary>
        /// Decides from NoAutoTranslatableProps whether a property is excluded from
        /// auto-translation for an instance. A property that is not in the dictionary gets the
        /// marker "-". The result is true when the instance allows auto-translation and the marker
        /// is "Manual", or when it does not allow it and the marker is any non-empty string.
        /// Example: a property missing from the dictionary on an instance without auto-translation
        /// gives "-", so the result is true. With auto-translation on and "-", the result is false.
        /// </summary>
        public bool PropertyNotAutoTranslatableForInstance(AlfaReference baseRef, string aPropName)
        {
            bool propInstAutoTranslEnabled = AlfaTranslationManager.IsInstancePropertyAutoTranslatable(ModelSource, baseRef, aPropName);

            string notAutoGenerateSignValue = "";
            if (!NoAutoTranslatableProps.TryGetValue(aPropName, out notAutoGenerateSignValue))
                notAutoGenerateSignValue = "-";

            if ((propInstAutoTranslEnabled && notAutoGenerateSignValue == "Manual"))
                return true;

            if (!propInstAutoTranslEnabled && notAutoGenerateSignValue != "")  //only for auto-generate option
                return true;

            return false;
        }

        /// <summary>
        /// Returns true only when a new Edit or Memo text in the view's non-primary data culture
        /// would change a translatable, auto-translatable text property, and AlfaTranslationManager
        /// reports the stored value for that culture as automated. Every guard that fails returns
        /// false. Nothing is written here.
        /// </summary>
        public bool ValidateControlDataTranslationToPrimary(AlfaControl aControl, string nextValue)
        {
            bool ret = false;

            if (BlockEventCalls)
                return ret;

            // if the data culture equals to invariant(default) or the DEFAULT culture, then do nothing:
            if ((aControl.DataCulture == 127) || (aControl.DataCulture == ms.MultiCultureManager.DefaultCulture.BaseCulture))
                return ret;

            // if view control data culture does not equal to the view data culture,  then do nothing:
            if (aControl.DataCulture != ms.DataCulture)
                return ret;

            errorState.Clear();

            AlfaReference viewRef = GetViewReference(aControl);

            if (aControl.Type == "Edit" || aControl.Type == "Memo")
            {
                // The candidate text is normalized by MakeControlString, as PutControlData does
                // for the same controls, so the comparisons below use the same form.
                nextValue = MakeControlString(viewRef, aControl, nextValue);
            }
            else
                return ret;

            if (string.IsNullOrEmpty(aControl.PropertyName))
                return ret;
            AlfaInstance currentInstance = ms.GetInstance(viewRef);

            if (viewRef.IsEmpty == false)
            {
                bool isRichTextControl = aControl.ControlDef.IsRichTextCapable;
                string propName = aControl.ControlDef.PropertyName;
                AlfaValue value = ms.GetValue(viewRef, propName);
                if ((value == null) || (!value.Defined()))
                {
                    return ret;
                }

                // Same one-hop dotted-path resolution as in PutControlData. Here an undefined
                // value also returns false.
                AlfaStrArray arr = new AlfaStrArray(propName, '.');
                if (arr.Count > 1)
                {
                    propName = arr[arr.Count - 1];
                    arr.RemoveAt(arr.Count - 1);

                    AlfaValue value2 = ms.GetValue(viewRef, arr.ToString("."));
                    if (value2.Type != AlfaValueType.Reference || !value2.Defined())
                    {
                        return ret;
                    }
                    viewRef = ((AlfaRefValue)value2).Datum;
                    value = ms.GetValue(viewRef, propName);
                    if ((value == null) || (!value.Defined()))
                    {
                        return ret;
                    }
                }

                int primaryCultureCode = ms.MultiCultureManager.DefaultOrConfigCultureCode;
                int dataCultureCode = aControl.DataCulture;

                // An invariant control culture is treated as the primary culture for the
                // automated-value check.
                if (dataCultureCode == AlfaMultiCultureManager.Invariant)
                    dataCultureCode = primaryCultureCode;

                if (aControl.IsScalarType)
                {
                    // Only text-typed controls go further.
                    if (aControl.ControlDef.ValueType != AlfaValueType.Text && aControl.ControlDef.ValueType != AlfaValueType.Text)
                        return ret;
                   
                    bool IsDataValid = true;
                    bool actionTriggered = false;

                    bool dataChanged = false;
                    bool mustTranslate = false;
                    bool mustRichTranslate = false;
                    bool instanceTranslationEnabled = false;

                    string strValueInPropLanguage = "";
                    string strValueInPropDefaultLanguage = "";

                    // Two strings are collected: the current translation for dataCulture and the
                    // primary-language value. Plain controls read the value's translation and its
                    // Datum. Rich-text controls read the rich translation entries for dataCulture
                    // and for the primary culture code.
                    if (!(isRichTextControl))
                    {
                        if (value != null)
                        {
                            if (dataCulture != AlfaMultiCultureManager.Invariant)
                            {
                                   AlfaTrValue trval = value.GetTranslation(dataCulture);
                                   if (trval != null && trval.Defined())
                                       strValueInPropLanguage = trval.Datum;
                            }
       
                            if (value.Defined())
                                try
                                {
                                    if (value.Datum is string)
                                        strValueInPropDefaultLanguage = (string)value.Datum;
                                    else
                                        strValueInPropDefaultLanguage = value.Datum.ToString();
                                }
                                catch
                                {
                                    // A primary value whose Datum cannot be turned into a string
                                    // ends the check with false.
                                    return ret;     // no value has conversion, do nothing
                                }
                        }
                    }
                    else      // isRichTextControl
                    {
                        AlfaTextValue tmpva = value as AlfaTextValue;
                        if (tmpva != null)
                        {
                            if (dataCulture != AlfaMultiCultureManager.Invariant)
                            {
                                AlfaTrValue tva = tmpva.GetRichTrValue(dataCulture, primaryCultureCode);
                                if (tva != null && tva.Defined())
                                    strValueInPropLanguage = tva.Datum;
                            }
              
                            AlfaTrValue val2 = tmpva.GetRichTrValue(primaryCultureCode, primaryCultureCode);
                            if (val2 != null && val2.Defined())
                                strValueInPropDefaultLanguage = val2.Datum;
                        }
                    }

                    AlfaClass cl = ms.FindClassById(viewRef.ClassId);
                    AlfaProperty prop = null;

                    if (cl != null)
                    {
                        prop = cl.GetProperty(propName);
                        if ((prop != null) && (prop.IsTranslatable) && (cl.EnableInstanceTranslation))
                            instanceTranslationEnabled = cl.EnableInstanceTranslation;

                        // mustTranslate additionally needs every auto-translation condition,
                        // including that PropertyNotAutoTranslatableForInstance returns false.
                        if (instanceTranslationEnabled && (prop != null) && (prop.IsAutoTranslatable) && (cl.EnableInstanceTranslation) && cl.IsPropertyAutoTranslatable(propName) && !PropertyNotAutoTranslatableForInstance(viewRef, propName))
                            mustTranslate = cl.EnableInstanceTranslation;
                    }

                    int leadLang = LeadLanguageManager.GetInstanceLeadLanguage(ms.Context,viewRef);

                    if (dataCulture != AlfaMultiCultureManager.Invariant && cl != null && (prop != null) && (prop.IsTranslatable) && (cl.EnableInstanceTranslation))
                    {
                        if (instanceTranslationEnabled)
                        { 
                            // A change against the stored translation counts; with no stored
                            // translation, any non-empty new text counts. Example: translation
                            // "Hallo" and new text "Hello" give dataChanged true.
                            if (!string.IsNullOrEmpty(strValueInPropLanguage))
                                dataChanged = strValueInPropLanguage != nextValue;       
                            else
                                dataChanged = !string.IsNullOrEmpty(nextValue);
                            if (mustTranslate)
                                actionTriggered = dataChanged;

                            if (TranslateToPrimary && leadLang != primaryCultureCode)
                                mustRichTranslate = dataChanged;
                        }

                        // Checking valid prop data and property valid by specific conditions
                        if ((prop.Mandatory || cl.IsPropInClassKey(prop)) && TranslateToPrimary && string.IsNullOrEmpty(strValueInPropDefaultLanguage))
                        {
                            IsDataValid = true;
                        }
                        else
                            IsDataValid = false;

                        // When the instance's lead language differs from the primary culture, a
                        // difference between the new text and a non-empty primary value also
                        // triggers the check. This is ORed in without clearing an earlier trigger.
                        if (TranslateToPrimary && mustRichTranslate && leadLang != primaryCultureCode && ModelSource.DataCulture == dataCulture )
                        {
                            bool dataRichChanged = false;
                            if (instanceTranslationEnabled)
                            {
                                if (!string.IsNullOrEmpty(strValueInPropDefaultLanguage))
                                    dataRichChanged = (strValueInPropDefaultLanguage != nextValue);
                                else dataRichChanged = false;
                                if (mustTranslate)
                                    actionTriggered |= dataRichChanged;
                            }
                        }
                    }

                    // This recomputation overwrites actionTriggered, so for valid data the
                    // primary-value comparison decides. Example: empty primary value and new text
                    // "Hello" give true.
                    if (IsDataValid)
                    {
                        if (instanceTranslationEnabled)
                        {
                            if (!string.IsNullOrEmpty(strValueInPropDefaultLanguage))
                                dataChanged = (strValueInPropDefaultLanguage != nextValue);
                            else dataChanged = !string.IsNullOrEmpty(nextValue);
                            if (mustTranslate)
                                actionTriggered = dataChanged;
                        }
                    }

                    if (actionTriggered)
                    {
                        // The translatable text type passed on is RichText for rich-text controls
                        // and Text otherwise. It selects which stored entry IsAutomatedValue
                        // checks.
                        string trType = AlfaTranslationManager.AlfaTranslatableTextTypes.Text.ToString();
                        if (isRichTextControl)
                            trType = AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString();
                        if (!AlfaTranslationManager.IsAutomatedValue(ms, viewRef, propName, dataCultureCode, trType))
                            return ret;
                     
                        ret = true;                   
                    }
 
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the control's current dataset selection. It needs a non-null DataSet.
        /// </summary>
        public AlfaRefArray GetControlDataSetSelection(AlfaControl aControl)
        {
            return aControl.DataSet.Selection;
        }

        /// <summary>
        /// Fills a control's display value. Data is cleared first. An OnGetControlData script is
        /// expected to fill aControl.Data, which is returned even if the script threw (the
        /// exception goes into ErrorState). Without a script the control's Source is returned. With
        /// blocked events, or a script but no code executor, the result is "".
        /// </summary>
        public string GetControlSource(AlfaControl aControl)
        {
            if (BlockEventCalls)
            {
                return "";
            }
            aControl.ClearData();

            AlfaMethod method = aControl.ControlDef.FindMethodByType("OnGetControlData");

            if ((method != null) && (method.MethodInfo != null))
            {
                if (!CodeExecutorDefined())
                {
                    return "";
                }

                object[] arguments = new object[2];
                arguments[0] = this;
                arguments[1] = aControl;
                try
                {
                    codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
                }
                catch (Exception exc)
                {
                    ErrorState.Set(exc, AppError.Exception);
                }
                return aControl.Data;
            }
            return aControl.Source;
        }

        /// <summary>
        /// Runs the control's OnAddInstance script with the view, the control and the reference.
        /// Any exception is caught into ErrorState, which PutControlData then reads to skip
        /// AddRelation.
        /// </summary>
        public void OnAddInstance(AlfaControl aControl, AlfaReference aRef)
        {
            if (BlockEventCalls)
            {
                return;
            }

            errorState.Clear();

            AlfaMethod method = aControl.ControlDef.FindMethodByType("OnAddInstance");

            if ((method != null) && (method.MethodInfo != null))
            {
                if (!CodeExecutorDefined())
                {
                    return;
                }
                object[] arguments = new object[3];
                arguments[0] = this;
                arguments[1] = aControl;
                arguments[2] = aRef;
                try
                {
                    codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
                }
                catch (Exception exc)
                {
                    ErrorState.Set(exc, AppError.Exception);
                }
            }
        }

        /// <summary>
        /// Same pattern as OnAddInstance for detaching. A caught exception makes PutControlData
        /// keep the old relation.
        /// </summary>
        public void OnDetachInstance(AlfaControl aControl, AlfaReference aRef)
        {
            if (BlockEventCalls)
            {
                return;
            }

            errorState.Clear();

            AlfaMethod method = aControl.ControlDef.FindMethodByType("OnDetachInstance");

            if ((method != null) && (method.MethodInfo != null))
            {
                if (!CodeExecutorDefined())
                {
                    return;
                }
                object[] arguments = new object[3];
                arguments[0] = this;
                arguments[1] = aControl;
                arguments[2] = aRef;
                try
                {
                    codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
                }
                catch (Exception exc)
                {
                    ErrorState.Set(exc, AppError.Exception);
                }
            }
        }

        /// <summary>
        /// Same pattern for deletion. errorState is cleared even when the control has no such
        /// script.
        /// </summary>
        public void OnDeleteInstance(AlfaControl aControl, AlfaReference aRef)
        {
            if (BlockEventCalls)
            {
                return;
            }

            errorState.Clear();

            AlfaMethod method = aControl.ControlDef.FindMethodByType("OnDeleteInstance");

            if ((method != null) && (method.MethodInfo != null))
            {
                if (!CodeExecutorDefined())
                {
                    return;
                }
                object[] arguments = new object[3];
                arguments[0] = this;
                arguments[1] = aControl;
                arguments[2] = aRef;
                try
                {
                    codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
                }
                catch (Exception exc)
                {
                    ErrorState.Set(exc, AppError.Exception);
                }
            }
        }

        /// <summary>
        /// Same pattern for creation of an instance through the control.
        /// </summary>
        public void OnCreateInstance(AlfaControl aControl, AlfaReference aRef)
        {
            if (BlockEventCalls)
            {
                return;
            }
            errorState.Clear();

            AlfaMethod method = aControl.ControlDef.FindMethodByType("OnCreateInstance");

            if ((method != null) && (method.MethodInfo != null))
            {
                if (!CodeExecutorDefined())
                {
                    return;
                }

                object[] arguments = new object[3];
                arguments[0] = this;
                arguments[1] = aControl;
                arguments[2] = aRef;
                try
                {
                    codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
                }
                catch (Exception exc)
                {
                    ErrorState.Set(exc, AppError.Exception);
                }
            }
        }

        /// <summary>
        /// Passes both the source and the new reference to the OnDuplicateInstance script. Unlike
        /// the hooks above, exceptions from the script are not caught here and reach the caller.
        /// </summary>
        public void OnDuplicateInstance(AlfaControl aControl, AlfaReference srcRef, AlfaReference aRef)
        {
            if (BlockEventCalls)
            {
                return;
            }

            errorState.Clear();

            AlfaMethod method = aControl.ControlDef.FindMethodByType("OnDuplicateInstance");

            if ((method != null) && (method.MethodInfo != null))
            {
                if (!CodeExecutorDefined())
                {
                    return;
                }

                object[] arguments = new object[4];
                arguments[0] = this;
                arguments[1] = aControl;
                arguments[2] = srcRef;
                arguments[3] = aRef;
                codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
            }
        }

        /// <summary>
        /// Runs any control method found by its type name with the view and the control as
        /// arguments. Exceptions reach the caller.
        /// </summary>
        public void ExecuteControlMethod(AlfaControl aControl, string aMethodType)
        {
            if (BlockEventCalls)
            {
                return;
            }

            errorState.Clear();

            AlfaMethod method = aControl.ControlDef.FindMethodByType(aMethodType);

            if ((method != null) && (method.MethodInfo != null))
            {
                if (!CodeExecutorDefined())
                {
                    return;
                }

                object[] arguments = new object[2];
                arguments[0] = this;
                arguments[1] = aControl;
                codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
            }
        }

        /// <summary>
        /// Builds the temp-folder path of an instance's HTML file; id 5 gives the temp path
        /// followed by "BriritorInstance_5.html". If building the path throws, the message is
        /// written to the console and "" is returned.
        /// </summary>
        public static string GetHtmlInstanceFileName(int id)
        {
            try
            {
                return Path.GetTempPath() + "BriritorInstance_" + id + ".html";
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return "";
        }

        /// <summary>
        /// Reads the whole HTML file for the id and returns its text, using the default encoding.
        /// The file must exist.
        /// </summary>
        public static string SaveHtmlInstanceFile(int id)
        {
            StreamReader sr = new StreamReader(GetHtmlInstanceFileName(id), Encoding.Default);
            string html = sr.ReadToEnd();
            sr.Close();
            return html;
        }

        /// <summary>
        /// Overwrites the HTML file for the id with the given text, using the same default encoding
        /// as the reader.
        /// </summary>
        public static void RestoreHtmlInstanceFile(int id, string html)
        {
            StreamWriter sw = new StreamWriter(GetHtmlInstanceFileName(id), false, Encoding.Default);
            sw.Write(html);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// The query is URL-decoded and must start exactly with "?SelectInstance="; the rest is
        /// parsed as a reference. Example: "?SelectInstance=xyz" gives new AlfaReference("xyz").
        /// Any other query, or any exception (which is logged), gives AlfaReference.Empty.
        /// </summary>
        public static AlfaReference IsUrlSelectInstance(Uri uri)
        {
            AlfaReference res = AlfaReference.Empty;
            try
            {
                string query = HttpUtility.UrlDecode(uri.Query);

                string gui = "?SelectInstance=";
                if (!query.StartsWith(gui))
                {
                    return res;
                }
                query = query.Substring(gui.Length);
                res = new AlfaReference(query);
                return res;
            }
            catch(Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message,e);
                return res;
            }
        }

        /// <summary>
        /// Decodes the query, drops its first character, and returns the part before the first '|'.
        /// Example: "?abc|def" gives "abc". The query must be at least one character long.
        /// </summary>
        private static string NormalizeQuery(string query)
        {
            query = HttpUtility.UrlDecode(query);
            query = query.Substring(1);
            AlfaStrArray par = new AlfaStrArray(query, '|');
            return par[0];
        }

        // Get description of the ViewDescription
        public string GetViewDescription()
        {
            string res = "";
            if (controls == null)
            {
                return res;
            }
            for (int i = 0; i < controls.Count; i++)
            {
                string s = controls[i].GetControlDescription();
                if (s != "")
                {
                    if (res != "")
                    {
                        res += "\r\n";
                    }
                    res += s;
                }
            }
            return res;
        }

        /// <summary>
        /// Gets a data value indicating whether the AlfaView has element in the navigation stack
        /// </summary>
        public bool HasNavigationStack
        {
            get
            {
                if (stack.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// A sender in Design mode, or an event without ActionInfo, yields Design. Otherwise the
        /// mode carried by ActionInfo is used.
        /// </summary>
        protected AppViewMode GetViewMode(PresentationEvent e)
        {
            switch (e.Sender.ViewMode)
            {
                case AppViewMode.Design: return AppViewMode.Design;
            }
            if (e.ActionInfo == null)
            {
                return AppViewMode.Design;
            }
            return e.ActionInfo.ViewMode;
        }

        /// <summary>
        /// Rebuilds the view from creationInfo. If the globals have a parent, they step back one
        /// level first. A data-workbench owner is registered again in Globals before the base
        /// reference is reset and the view is recreated from its name.
        /// </summary>
        public void RecreateView()
        {
            if(globals.Parent != null)
            {
                globals = globals.Parent;
            }
            if(ViewDef != null)
            {
                var dataWorkbench = ViewDef.OwnerTag as PrideRen.DataWorkbench.AlfaDataWorkbench;
                if(dataWorkbench != null)
                {
                    Globals["DataWorkbench_Name"] = dataWorkbench.Def.Name;
                    Globals["DataWorkbench_Object"] = dataWorkbench;
                }
            }
            SetBaseReference(creationInfo.BaseReference);
            CreateFromString(creationInfo.ViewName);
        }

        /// <summary>
        /// The node definition's view wins. Only when that is empty, the explorer has an object
        /// view and the instance id is positive is the class navigation view of the loaded instance
        /// used. Otherwise the result is "".
        /// </summary>
        public string CreateViewLinkFromExplorerNode(AlfaExplorerDef anExplDef, AlfaReference aRef)
        {
            AlfaExplNodeDef nodedef = GetExplorerNodeDefinition(anExplDef, aRef);

            string viewName = "";
            if (nodedef != null)
                viewName = nodedef.NodeView;

            if (viewName == "" && anExplDef.HasObjectView && aRef.InstanceId > 0)
            {
                AlfaInstance aInst = ms.GetInstance(aRef);
                if (aInst != null)
                    viewName = ms.Solution.GetClassNavigationViewLink(aInst.ClassAndStereotypeName);
            }

            return viewName;
        }

        /// <summary>
        /// Disposes the current content and sets the new base reference before choosing the view. A
        /// given view name is used as is; otherwise it is derived from the explorer node. Without
        /// any view name the view is cleared rather than built.
        /// </summary>
        public void CreateFromExplorerNode(AlfaExplorerDef anExplDef, AlfaReference aRef, string aViewName = "")
        {
            Dispose();

            SetBaseReference(aRef);

            if (aViewName.IsEmptyOrNull())
                aViewName = CreateViewLinkFromExplorerNode(anExplDef, aRef);

            if (string.IsNullOrEmpty(aViewName))
            {
                Clear();
                return;
            }

            CreateFromString(aViewName);
        }
    }
    // --- End of Partial class View ---
}
