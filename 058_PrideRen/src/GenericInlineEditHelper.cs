/*
 * Converts values posted by an inline-edit client as JSON into typed AlfaValue objects, then
 * writes them onto model instances and keeps reference relations consistent.
 * SetNewValueFromClientData handles a range-based edit through SetValueFromRange, turning the
 * selected indices into a value. Any other edit is checked by ValidateNewValue and then parsed
 * according to its type. SetNewPropertyValue fetches the instance for update and sends the value
 * either to UpdateInstanceValue or to ClearInstanceValue. Text properties take translation-aware
 * and rich-text-aware paths, while non-text properties can be range-validated and have forward
 * relations, back-reference values and refstr entries kept in step. The presentation manager,
 * model source and context are read through the injected accessors on each use and are never
 * cached.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataQualityRules;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Infrastructure;
using MibeNor.ResourceProviders;
using Newtonsoft.Json.Linq;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using PrideRen.Helpers;
using System.Threading;
using PrideRen.InplaceEditing;
using PrideRen.Model;


#endregion

namespace PrideRen {
  /// <summary>
  /// This class is used to handle injected services for the ASP.NetCore Middleware version of WebApplication.
  /// </summary>
  public class GenericInlineEditHelper {
    /// <summary>
    /// Expression-bodied, so the accessor is asked again on every read instead of the value being
    /// kept in a field.
    /// </summary>
    private AlfaPresentationManager pm => _pmAccessor.PresentationManager;

    /// <summary>
    /// Re-read from the session accessor on each use, like pm.
    /// </summary>
    private AlfaModelSource ms => _msAccessor.UserModelSource;

    /// <summary>
    /// Same object as ms.Context; both are reached through the same accessor chain.
    /// </summary>
    private AlfaContext cntx => _msAccessor.UserModelSource.Context;

    private readonly IAlfaPresentationManagerAccessor _pmAccessor;
    private readonly IUserSessionModelSourceAccessor _msAccessor;
    private readonly IUploadDownloadFileStorageProvider _storageProvider;
    private readonly ValueFieldFactoryHelper _valueFielHelper;
    private readonly PropertyRangeHelper _propertyRangeHelper;

    public static class PropertyNames {
      public const string ObjectState = "ObjectState";
      public const string Icon = "Icon";
      public const string Status = "Status";
    }

    /// <summary>
    /// Only stores the injected services. Nothing is resolved here, because pm, ms and cntx are
    /// looked up later through the accessors.
    /// </summary>
    public GenericInlineEditHelper(IAlfaPresentationManagerAccessor pmAccessor, IUploadDownloadFileStorageProvider storageProvider, IUserSessionModelSourceAccessor msAccessor, ValueFieldFactoryHelper valueFielHelper, PropertyRangeHelper propertyRangeHelper) {
      _pmAccessor = pmAccessor;
      _storageProvider = storageProvider;
      _valueFielHelper = valueFielHelper;
      _msAccessor = msAccessor;
      _propertyRangeHelper = propertyRangeHelper;
    }

    /// <summary>
    /// Msut return IList of selected indexes (if range is involved) or null. Also sets the new value accordingly
    /// </summary>
    /// <param name="jTok"></param>
    /// <param name="aVal"></param>
    /// <param name="aNewVal"></param>
    /// <param name="aRange"></param>
    /// <returns></returns>
    public (string errorMessage, IList<int>? selectedIndices) SetNewValueFromClientData(JToken jTok,
                                                                                        UpdatedValuesExtractorHelper extractorHelper,
                                                                                        AlfaValue aVal,
                                                                                        AlfaValue aNewVal,
                                                                                        AlfaDataSet aRange,
                                                                                        InplaceEditChoicePresentationStyle? chStyle,
                                                                                        Func<bool> getIsNullableBoolean) {

      // The posted "value" member. It is an int array for range edits and a scalar, string or
      // string array otherwise; the Picture case ignores it.
      var jv = jTok["value"];
      IList<int>? selectedIndices = null;
      var msg = "";

      // Captures jTok, jv, aNewVal and chStyle, and writes the outer selectedIndices. Client
      // indices are shifted by the optional "indexToItemIdOffset" (default 0) to get range row
      // positions: value [3,5] with offset 1 selects rows 2 and 4. Multiple rows are combined only
      // for MultiselectFixedList.
      void SetValueFromRangeSelection(AlfaDataSet range) {
        var indexOffset = (int?)jTok["indexToItemIdOffset"] ?? 0;
        selectedIndices = jv.ToObject<int[]>().Select(el => el - indexOffset).ToArray();
        SetValueFromRange(aNewVal, range, selectedIndices, chStyle == InplaceEditChoicePresentationStyle.MultiselectFixedList);
      }

      // A supplied range takes priority over type-based parsing, and this path never produces a
      // validation message.
      if (aRange != null) {
        SetValueFromRangeSelection(aRange);
      }
      else if (aVal.Type == AlfaValueType.Boolean && _valueFielHelper.BooleanStyle == ValueFieldFactoryHelper.BoolStyle.Combo) {
        var range = ms.Context.CreateStringDataSet(_valueFielHelper.GetBooleanRange(getIsNullableBoolean()), false);
        SetValueFromRangeSelection(range);
        selectedIndices = null;
      }
      else {
        // The message is only returned. A non-empty message does not stop the switch below from
        // setting aNewVal, so the caller must inspect errorMessage.
        msg = ValidateNewValue(aVal.Type, jv);

        switch (aVal.Type) {
          // Enum and EnumSet leave aNewVal unchanged on this path; only the range branch above
          // sets them.
          case AlfaValueType.Enum:
          case AlfaValueType.EnumSet:
            break;
          case AlfaValueType.Boolean:
            // A JSON boolean is cast directly. Any other token is read as a string, and only the
            // exact, case-sensitive "true" gives true, so "True" or "1" give false.
            if (jv.Type == JTokenType.Boolean) {
              aNewVal.Set((bool)jv);
            }
            else {
              var jValue = ((string?)jv)!;
              if ("true".Equals(jValue, StringComparison.InvariantCulture)) {
                aNewVal.Set(true);
              }
              else {
                aNewVal.Set(false);
              }
            }

            break;
          case AlfaValueType.Text:
          case AlfaValueType.Email:
          case AlfaValueType.Url:
          case AlfaValueType.String: {
              // A null string becomes empty, and trailing whitespace is removed while leading
              // whitespace is kept.
              var value = ((string?)jv) ?? string.Empty;
              aNewVal.Set(value.TrimEnd());
            }
            break;
          case AlfaValueType.Integer: {

              // An integer token is stored directly. Anything else goes to Set as end-trimmed
              // text, whose format ValidateNewValue has already checked.
              if (jv.Type == JTokenType.Integer) {
                aNewVal.Set((int)jv);
              }
              else {
                var value = ((string?)jv) ?? string.Empty;
                aNewVal.Set(value.TrimEnd());
              }

            }

            break;
          case AlfaValueType.Real:
            // Only a Float token is stored as a double; an integer token such as 5 takes the
            // string path as "5".
            if (jv.Type == JTokenType.Float) {
              aNewVal.Set((double)jv);
            }
            else {
              var value = ((string?)jv) ?? string.Empty;
              aNewVal.Set(value.TrimEnd());
            }

            break;
          case AlfaValueType.Date:
          case AlfaValueType.DateTime:


            // A missing value leaves aNewVal as it was instead of clearing it.
            if (jv == null) {
              break;
            }

            // Date tokens are cast directly. Strings are parsed with the en-GB culture, so numeric
            // dates are read day first, and unparseable text makes DateTime.Parse throw a
            // FormatException out of this method.
            if (jv.Type == JTokenType.Date) {
              aNewVal.Set((DateTime)jv);
            }
            else {
              var value = ((string?)jv) ?? string.Empty;

              if (string.IsNullOrEmpty(value)) {
                break;
              }

              var dt = DateTime.Parse(value, new System.Globalization.CultureInfo("en-GB"));
              aNewVal.Set(dt);
            }

            break;
          case AlfaValueType.Reference: {

              // Accepts either one reference string or an array, taking its first element; an
              // empty array yields a reference built from null.
              var refV = new AlfaReference(jv.Type == JTokenType.String ? jv.ToObject<string>() : jv.ToObject<string[]>().FirstOrDefault());
              aNewVal.Set(refV);
            }
            break;
          case AlfaValueType.RefImage: {
              // A missing or empty string leaves aNewVal unchanged. A usable reference is resolved
              // through ms.GetRefImage, and a reference for which AlfaReference.IsNullOrEmpty
              // holds is wrapped as is.
              var jvstr = jv.Type == JTokenType.String ? jv.ToObject<string>() : jv.ToObject<string[]>().FirstOrDefault();

              if (string.IsNullOrEmpty(jvstr)) {
                break;
              }

              var aRef = new AlfaReference(jvstr);

              if (!AlfaReference.IsNullOrEmpty(aRef)) {
                var img = ms.GetRefImage(aRef);
                aNewVal.Set(img);
              }
              else {
                aNewVal.Set(new AlfaRefImage(aRef));
              }


            }
            break;
          case AlfaValueType.Picture: {
              // Pictures come from the uploaded files, not from jv. With no file ID the value is
              // cleared.
              var refId = extractorHelper.ev.FileIDs?.FirstOrDefault();

              if (string.IsNullOrEmpty(refId)) {
                aNewVal.Clear();
                break;
              }

              // The extractor's storage provider validates and parses the upload, and the parsed
              // picture type becomes the image SubType.
              var picTypeAndFileInfo = extractorHelper.storageProvider.ValidateAndParsePictureFileDownloadData(refId, 1024 * 100);
              var picType = picTypeAndFileInfo.picType;
              var img = new AlfaImage(picTypeAndFileInfo.fileInfo) {
                SubType = picType
              };

              aNewVal.Set(img);
            }

            break;
          case AlfaValueType.StringArray: {
              // Each string becomes a reference, and references for which
              // AlfaReference.IsNullOrEmpty holds are dropped. The rest are resolved with
              // GetRefImage and stored in an AlfaRefArray.
              var jvstrArr = jv.ToObject<string[]>();
              var aryDataVal = new AlfaRefArray();
              aryDataVal.AddRange(jvstrArr.Select(v => new AlfaReference(v)).Where(v => !AlfaReference.IsNullOrEmpty(v)).Select(v => ms.GetRefImage(v)).ToArray());
              aNewVal.Set(aryDataVal);
            }
            break;
          case AlfaValueType.RefImageArray: {
              // Same filtering and resolving as StringArray, but the result is held in an
              // AlfaRefImageArray.
              var jvstrArr = jv.ToObject<string[]>();
              var aryDataVal = new AlfaRefImageArray();
              aryDataVal.AddRange(jvstrArr.Select(v => new AlfaReference(v)).Where(v => !AlfaReference.IsNullOrEmpty(v)).Select(v => ms.GetRefImage(v)).ToArray());
              aNewVal.Set(aryDataVal);
            }
            break;
          // Other types leave aNewVal unchanged.
          default:

            break;
        }
      }

      // msg is "" when the value passed validation or was never validated. selectedIndices is
      // non-null only on the explicit range path.
      return (msg, selectedIndices);
    }

    /// <summary>
    /// Clears aNewVal first, so an empty selection leaves it cleared. For single-valued targets
    /// only the first selected row counts, and column 0 of that row supplies the value.
    /// </summary>
    public void SetValueFromRange(AlfaValue aNewVal, AlfaDataSet aRange, IList<int>? aSelectedIndices, bool isMultiSelect) {
      aNewVal.Clear();
      if (aSelectedIndices.Count == 0) {
        return;
      }

      var row = aRange[aSelectedIndices[0]];
      var value = row[0];

      // Reference targets take the row's own reference rather than its column-0 value.
      if (aNewVal.Type == AlfaValueType.Reference) {
        aNewVal.Set(row.Reference);
      }
      else if (aNewVal.Type == AlfaValueType.RefImage) {
        // The RefImage pairs the row reference with column 0's text.
        AlfaRefImage refImg = new AlfaRefImage(row.Reference, value.ToString());
        aNewVal.Set(refImg);
      }
      else {
        if (isMultiSelect) {
          // Collects column-0 text for every selected row. Empty text is dropped only at index 0,
          // so row 0 acts as a blank choice. For example, indices [0,2] with row 0 empty and row 2
          // "B" give just "B". The query is deferred and enumerated once in whichever branch
          // follows.
          var datums = aSelectedIndices.Select(anIndex => {
            var s = aRange[anIndex][0].ToString();
            return s.IsEmptyOrNull() && anIndex == 0 ? null : s;
          }).Where(s => s != null);
          // A StringArray target gets one entry per datum. Other targets get the entries joined
          // with CRLF, so "A" and "B" become "A\r\nB".
          if (aNewVal.Type == AlfaValueType.StringArray) {
            var strArr = new AlfaStrArray();
            foreach (var datum in datums) {
              strArr.Add(datum);
            }

            aNewVal.Set(strArr);
          }
          else {
            var realString = string.Join("\r\n", datums);
            aNewVal.Set(realString);
          }
        }
        else {
          // For a boolean target, column 0 is cast to AlfaStrValue and its text is mapped through
          // GetBool. An integer target converts column 0's datum with Convert.ToInt32, so "42"
          // becomes 42.
          if (aNewVal is AlfaBoolValue) {
            var s = ((AlfaStrValue)value).Datum;
            value = _valueFielHelper.GetBool(s);
          }
          else if (aNewVal is AlfaIntValue) {
            value = new AlfaIntValue(Convert.ToInt32(row.Values[0].Datum));
          }

          aNewVal.Set(value);
        }
      }
    }

    /// <summary>
    /// Returns "" when jv is null or the type is not checked. Only Email, Url, Integer and Real are
    /// examined, and each failure becomes a user-facing message.
    /// </summary>
    private string ValidateNewValue(AlfaValueType aType, JToken jv) {
      var msg = "";

      if (jv != null) {
        var aDatum = "";

        switch (aType) {
          case AlfaValueType.Email:
            // The email check reports failure by throwing, and the exception text becomes the
            // returned message.
            try {
              aDatum = (string)jv;
              SecurityUtils.ValidateEMail(aDatum);
            }
            catch (Exception ex) {
              msg = ex.Message;
            }

            break;
          case AlfaValueType.Url:
            try {
              aDatum = (string)jv;

              // Any value containing "$" skips URL checking and is accepted.
              if (aDatum.Contains("$")) {
                break;
              }

              // The text is split with SetFromText. With two entries the second is checked as the
              // URL, and with one entry the only entry is. Any other count leaves aURL null and
              // passes.
              var aStrArr = new AlfaStrArray();
              aStrArr.SetFromText(aDatum);

              Uri? aURL = null;
              if (aStrArr.Count == 2) {
                aURL = new Uri(aStrArr[1]);
              }
              else if (aStrArr.Count == 1) {
                aURL = new Uri(aStrArr[0]);
              }

              // A URI that parses but has an Unknown host name type is rejected as not allowed.
              // Input the Uri constructor cannot parse, such as text without a scheme, throws and
              // falls to the catch below.
              if (aURL != null && aURL.HostNameType == UriHostNameType.Unknown) {
                msg = string.Format(Tr.Translate("The input \"{0}\" is not allowed URL type."), aDatum);
              }
            }
            catch {
              msg = string.Format(Tr.Translate("The input \"{0}\" is not a properly formed URL. Please ensure a protocol prefix."), aDatum);
            }

            break;
          // Typed JSON numbers of the matching kind need no text check. This guarded case must
          // stay before the unguarded pattern on the next case, or it would never be reached.
          case AlfaValueType.Integer or AlfaValueType.Real when (aType == AlfaValueType.Integer && jv.Type == JTokenType.Integer) || (aType == AlfaValueType.Real && jv.Type == JTokenType.Float):
            break;
          // Text is parsed into a fresh value of the target type and round-trip checked. Empty
          // text passes, and a failed check gives a generic format message.
          case AlfaValueType.Integer or AlfaValueType.Real: {
              aDatum = ((string?)jv) ?? string.Empty;
              if (!string.IsNullOrEmpty(aDatum)) {
                var aVal = AlfaValue.MakeValue(aType);
                aVal.Set(aDatum.TrimEnd());

                if (!ValidateNumberChange(aVal, aDatum, aType)) {
                  msg = Tr.Translate("Wrong numeric value format");
                }
              }

              break;
            }
        }
      }

      return msg;
    }

    /// <summary>
    /// Decides whether the text survived parsing unchanged, by comparing the stored value's
    /// ToString with a normalised copy of the input under the current thread culture. Any exception
    /// is logged at debug level and counts as invalid.
    /// </summary>
    bool ValidateNumberChange(AlfaValue aNewVal, string aStr, AlfaValueType aType) {
      try {
        var ci = System.Threading.Thread.CurrentThread.CurrentCulture;
        var aNS = ci.NumberFormat.NumberDecimalSeparator;
        var aNGS = ci.NumberFormat.NumberGroupSeparator;
        // Group separators are removed before parsing, so with en-US settings "1,234.50" becomes
        // "1234.50".
        var rightString = aStr.Replace(aNGS, "");
        var aRightNewVal = AlfaValue.MakeValue(aType);
        aRightNewVal.Set(rightString.TrimEnd());
        var hasMask = aStr.Contains(aNGS);
        var hasSeparator = aStr.Contains(aNS);
        var isDecimalPresent = false;

        // When grouping is used, every group after the first in the integer part must have exactly
        // three digits: "1,234" passes and "12,34" fails. The first group may have any length.
        if (hasMask) {
          string[] strPart = aStr.Split(aNS)[0].Split(aNGS);
          for (int i = 0; i < strPart.Length; i++) {
            if (i > 0 && strPart[i].Length != 3) {
              return false;
            }
          }
        }

        // The text after the first decimal separator must parse as a long, so "1.5x" fails. A
        // non-zero fraction marks a decimal as present.
        if (hasSeparator) {
          if (!long.TryParse(rightString.Split(aNS)[1], out var _)) {
            return false;
          }

          var decimalValue = long.Parse(rightString.Split(aNS)[1]);
          if (decimalValue > 0) {
            isDecimalPresent = true;
          }
        }

        // With an all-zero fraction such as "12.00", the stored value must print as the integer
        // part "12".
        if (hasSeparator && !isDecimalPresent) {
          var decimalValue = rightString.Split(aNS)[0];
          if (aRightNewVal.ToString() != decimalValue) {
            return false;
          }
        }
        else {
          // Otherwise trailing zeros are stripped when a separator is present, so "1234.50" is
          // compared as "1234.5". Without a separator the text is compared as is, and "1200" is
          // not trimmed.
          if (hasSeparator) {
            while (rightString.EndsWith("0")) {
              rightString = rightString.TrimEnd('0');
            }
          }

          if (aRightNewVal.ToString() != rightString) {
            return false;
          }
        }
      }
      catch (Exception ex) {
        LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// hmm.. this looks a bit horrible. Will see what happens after doing the case
    /// work.. There's probably possible improvements.
    /// Also, the scope of the whole thing is dependent on WUC's - there's most
    /// likely a lot of hidden tweaks to be made.
    /// 
    ///  Currently this supports all types of property sets...
    /// 
    /// </summary>
    /// <param name="aClass"></param>
    /// <param name="aProp"></param>
    /// <param name="aNewVal"></param>
    /// <param name="aRef"></param>
    /// <param name="bIsBulkEditor"></param>
    public AlfaInstance SetNewPropertyValue(AlfaClass aClass, AlfaProperty aProp, AlfaValue aNewVal, AlfaReference aRef, bool bIsBulkEditor = false) {
      // Rich text counts as content only when the text value carries a non-empty rich-text
      // collection, so such a value is updated even when its plain datum is undefined.
      var aTextVal = aNewVal as AlfaTextValue;
      var hasRichText = aTextVal?.RichTextDatum != null && aTextVal.RichTextDatum.Count != 0;
      // empty values can be deleted only if rich text is empty
      var isEmptyValue = ((aNewVal == null || !aNewVal.Defined()) && !hasRichText);

      // All later writes and relation changes target this instance, which is fetched for update
      // before anything is changed.
      var inst = cntx.GetInstanceForUpdate(aRef);

      var createDefaultTranslation = false;
      // For a translatable String or Text property on a class with instance translation, the
      // current culture's IsInstTrans flag can force the update path even when the value is empty.
      if (aProp.Type == AlfaValueType.String || aProp.Type == AlfaValueType.Text) {
        if (aClass.EnableInstanceTranslation && aClass.IsPropertyTranslatable(aProp.Name)) {
          var isDefaultTranslationDesired = ms.MultiCultureManager.MMCultures.Find(ms.CurrentCulture.LCID).IsInstTrans;
          createDefaultTranslation = isDefaultTranslationDesired;
        }
      }

      // Otherwise the value and its relations are removed through ClearInstanceValue instead of
      // being overwritten.
      if (!isEmptyValue || hasRichText || createDefaultTranslation) {
        UpdateInstanceValue(aClass, aProp, aNewVal, inst);
      }
      else {
        ClearInstanceValue(aProp, inst);
      }

      // Changing IsActive on a DataQualityRule instance refreshes the rules configuration after
      // the edit.
      if (inst?.Class.Name == "DataQualityRule" && aProp.Name == "IsActive") {
        DataQualityRulesConfiguration.Refresh(cntx.ModelSource, inst);
      }

      return inst!;
    }

    #region private

    /// <summary>
    /// Doubles single quotes for use inside a SQL string literal, so it's becomes it''s; null gives
    /// null.
    /// </summary>
    private static string SqlQuote(object value) {
      return value?.ToString()?.Replace("'", "''");
    }

    /// <summary>
    /// String, StringArray and Text go to the text path even when empty. Every other type goes to
    /// the non-text path.
    /// </summary>
    private void UpdateInstanceValue(AlfaClass aClass, AlfaProperty aProp, AlfaValue aNewVal, AlfaInstance anInstance) {
      // we leave empty strings also to non translation property because of wuc text editor
      if (aProp.Type == AlfaValueType.String || aProp.Type == AlfaValueType.StringArray || aProp.Type == AlfaValueType.Text) {
        UpdateTextInstanceValue(aClass, aProp, aNewVal, anInstance);
      }
      else {
        UpdateNonTextInstanceValue(aClass, aProp, aNewVal, anInstance);
      }
    }

    /// <summary>
    /// Flattens the value to one string: a StringArray is joined with CRLF, and any other datum
    /// uses ToString. A null datum leaves "".
    /// </summary>
    private void UpdateTextInstanceValue(AlfaClass aClass, AlfaProperty aProp, AlfaValue aNewVal, AlfaInstance anInstance) {
      string aDatum = "";

      if (aNewVal.Type == AlfaValueType.StringArray) {
        aDatum = ((AlfaStrArray)aNewVal.Datum).ToDelimeterString("\r\n");
      }
      else if (aNewVal.Datum != null) {
        aDatum = aNewVal.Datum.ToString();
      }

      var aRichTextDatum = "";
      // Rich text is handled only for Text values whose class enables rich text for this property.
      // It is read for the data culture together with the default or configured culture code.
      var hasRichText = aNewVal.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(aProp.Name);
      if (hasRichText) {
        aRichTextDatum = ((AlfaTextValue)aNewVal).GetRichText(ms.DataCulture, ms.MultiCultureManager.DefaultOrConfigCultureCode);
      }

      // The value has content when the rich text is non-empty or the plain text is not blank after
      // trimming. Otherwise the clear branch below removes it.
      if (!string.IsNullOrEmpty(aRichTextDatum) || (aDatum != null && !string.IsNullOrEmpty(aDatum.Trim()))) {
        // Translation path: the property is translatable, the model source is in a translation
        // culture, and the class enables instance translation.
        if (aProp.IsTranslatable && cntx.ModelSource.IsTranslationCulture() && aClass.EnableInstanceTranslation) {
          if (!string.IsNullOrEmpty(aDatum)) {
            var presentValue = anInstance.GetValue(aProp.Name);

            // On a new instance, a key property that has no base value also gets the text as its
            // base value, so the key is not left empty. The translation for the data culture is
            // written in either case.
            if (cntx.IsInstanceNew(anInstance.Reference) && aClass.IsPropInClassKey(aProp)) {
              if (presentValue == null || !presentValue.Defined()) {
                anInstance.PutValue(aProp.Name, aDatum.Trim());
              }
            }

            anInstance.PutValueTranslation(aProp.Name, aDatum.Trim(), ms.DataCulture);
          }
          else {
            // Reached when only rich text is present. The plain value is cleared, and the rich
            // text is still stored below.
            anInstance.ClearValue(aProp.Name, false);
          }

          if (hasRichText) {
            anInstance.PutValueRichText(aProp.Name, aRichTextDatum, ms.DataCulture, ms.MultiCultureManager.DefaultOrConfigCultureCode);
          }

        }
        else {
          // Non-translation path: the trimmed text replaces the value. Rich text is stored under
          // the default culture's base culture rather than the data culture.
          if (!string.IsNullOrEmpty(aDatum)) {
            anInstance.PutValue(aProp.Name, aDatum.Trim());
          }
          else {
            anInstance.ClearValue(aProp.Name);
          }

          if (hasRichText && !string.IsNullOrEmpty(aRichTextDatum)) {
            anInstance.PutValueRichText(aProp.Name, aRichTextDatum, ms.MultiCultureManager.DefaultCulture.BaseCulture, ms.MultiCultureManager.DefaultOrConfigCultureCode);
          }
        }
      }
      else {
        // With no content, a translating edit clears only the current data culture's translation;
        // otherwise the whole value is cleared.
        if (aProp.IsTranslatable && cntx.ModelSource.IsTranslationCulture() && aClass.EnableInstanceTranslation) {
          anInstance.ClearValueTranslation(aProp.Name, ms.DataCulture);
        }
        else {
          anInstance.ClearValue(aProp.Name);
        }
      }
    }

    /// <summary>
    /// Only Reference properties are affected. A RefImage value becomes a plain AlfaRefValue of its
    /// reference, and an undefined value becomes null so the caller writes nothing. A converted
    /// value is wrapped again by the second block.
    /// </summary>
    private AlfaValue AdjustNewValueToReferencePropertyType(AlfaValueType propertyType, AlfaValue aNewVal) {
      if (propertyType == AlfaValueType.Reference) {
        if (aNewVal is AlfaRefImageValue aImgRefVal) {
          if (aNewVal.Defined()) {
            aNewVal = new AlfaRefValue((AlfaReference)aImgRefVal.Datum);
          }
          else {
            aNewVal = null;
          }
        }
      }

      if (propertyType == AlfaValueType.Reference) {
        if (aNewVal is AlfaRefValue aRefVal) {
          if (aNewVal.Defined()) {
            aNewVal = new AlfaRefValue(aRefVal.Datum);
          }
          else {
            aNewVal = null;
          }
        }
      }

      return aNewVal;
    }

    /// <summary>
    /// This fails when relativity method selector is open and the new value is over the given range
    /// </summary>
    /// <param name="aClass"></param>
    /// <param name="aProp"></param>
    /// <param name="aNewVal"></param>
    /// <param name="baseRef"></param>
    /// <exception cref="InvalidOperationException"></exception>
    private void ValidatePropertyRangeConstraints(AlfaClass aClass, AlfaProperty aProp, AlfaValue aNewVal, AlfaReference baseRef) {
      // Requires a defined value and gathers its target references from four value shapes: single
      // reference, ref image, reference array and ref image array. Any other shape throws.
      if (aNewVal == null || !aNewVal.Defined()) {
        throw new InvalidOperationException("aNewVal must not be null or empty.");
      }

      AlfaReference[] newValueReferences = null;
      {
        if (aNewVal is AlfaRefValue refVal) {
          newValueReferences = new[] {
            refVal.Datum
          };
        }
        else if (aNewVal is AlfaRefImageValue refImgVal) {
          newValueReferences = new[] {
            refImgVal.Datum.Reference
          };
        }
        else if (aNewVal is AlfaRefCValue refArrVal) {
          newValueReferences = refArrVal.Datum.ToBaseArray();
        }
        else if (aNewVal is AlfaRefImageArrayValue refImgArrVal) {
          newValueReferences = refImgArrVal.Datum.Select(img => img.Reference).ToArray();
        }
        else {
          throw new InvalidOperationException($"aNewVal has invalid type {aNewVal.Type}");
        }
      }

      // Checks the targets against the property's range definitions, with the edited instance as
      // base. A failure propagates before any write in UpdateNonTextInstanceValue.
      _propertyRangeHelper.ValidateReferenceValuesAgainstRangeDefinitions(newValueReferences, aProp.Name, new[] {
        baseRef
      });
    }

    /// <summary>
    /// The order matters. The value is normalised and range-checked first, the old single relation
    /// is removed, the value is written, and then forward relations, back values and refstr entries
    /// are brought in line with it.
    /// </summary>
    private void UpdateNonTextInstanceValue(AlfaClass aClass, AlfaProperty aProp, AlfaValue aNewVal, AlfaInstance anInstance) {
      aNewVal = AdjustNewValueToReferencePropertyType(aProp.Type, aNewVal);

      // An undefined value, including one nulled by the adjustment, returns before any write or
      // relation change.
      if (aNewVal == null || !aNewVal.Defined()) {
        return;
      }

      if (ValueFieldFactoryHelper.IsObjectSelectorValueType(aProp.Type)) {
        ValidatePropertyRangeConstraints(aClass, aProp, aNewVal, anInstance.Reference);
      }

      // Looked up once; its presence and type decide which relation strategy each block below
      // uses.
      var backProp = cntx.ModelSource.ClassModelManager.GetBackProperty(aProp);

      // In case of single ref property:
      // Removing the raltion is not enough, if this property is not a multiple relaton.
      // Otherwise the class property would be visible and editable again. If present, the relation must be removed 
      // before putting a new relation in place. (This is (actually) the old value of this instance)
      if (aProp.Type == AlfaValueType.Reference && aProp.HasRefSupport && !string.IsNullOrEmpty(aProp.BackReference)) {
        // The old target's relation is removed only when no single-reference back property exists.
        // When one exists, the link is kept as a value on the other instance rather than as a
        // relation.
        var curVal = anInstance.GetRefValue(aProp.Name);
        if (curVal != null && curVal.Defined()) {
          if (backProp == null || backProp.Type != AlfaValueType.Reference) {
            cntx.ModelSource.RemoveRelation(anInstance.Reference, aProp.Name, curVal.Datum);
          }
        }
      }

      // Set the new value
      anInstance.PutValue(aProp.Name, aNewVal);

      // In case of single ref property:
      // 1.
      // Add the relation. This relation protects from show of a class property with the 
      // same name as the back reference
      // 1
      // 2.
      // Putting the new relation is not needed for a shadow property, if it is present on the other side as well
      // 2
      // 3.
      // More than one back references present and structured, i.e. back reference multiple property of which 
      // the non shadow part is on the other side then:
      // We have to destroy all present single back references of the other property that reference this
      // instance. So this instance will be the only back reference 
      // 3
      if (aProp.Type == AlfaValueType.Reference && aProp.HasRefSupport && !string.IsNullOrEmpty(aProp.BackReference)) {
        // After adjustment, only plain reference values reach here, because RefImage values were
        // already converted.
        if (aNewVal is AlfaRefValue aRefVal) {

          // 2
          if (aProp.IsShadow && backProp != null && backProp.Type == AlfaValueType.Reference) {
            // A shadow property paired with a single-reference back property writes this instance
            // into the target's back property instead of adding a relation row.
            cntx.GetInstanceForUpdate(aRefVal.Datum).PutValue(backProp.Name, anInstance.Reference);
          }
          else {
            // 1
            cntx.ModelSource.AddRelation(anInstance.Reference, aProp.Name, aRefVal.Datum);
          }
        }
      }

      //
      // Single or multiple reference property, the instance is inserted in the refstr variable
      //
      if (aProp.Type == AlfaValueType.DateTime || aProp.Type == AlfaValueType.Date ||
          (aProp.Type == AlfaValueType.Reference && backProp != null && backProp.Type == AlfaValueType.Reference)) {
        // Date, DateTime and references paired with a single-reference back property are also
        // written through the context as the datum's string form.
        cntx.PutValue(anInstance.Reference, aProp.Name, aNewVal.Datum.ToString());
      }

      //
      // For multiple reference properties add, for not shadow properties, relations
      // and for shadow properties
      // Removing the relations is also relevant for MultiRelativityMethodSelector used in a grid
      //  
      if ((aProp.Type == AlfaValueType.StringArray && aProp.HasRefSupport) ||
          (aProp.Type == AlfaValueType.Reference && aProp.IsShadow && backProp != null &&
           backProp.Type == AlfaValueType.StringArray)) {
        // Gathers the selected references from a reference array or a ref image array. Other value
        // shapes leave aryRef null and skip all relation work. A null Datum makes the loop
        // condition false, so nothing is added.
        AlfaRefArray aryRef = null;
        {
          if (aNewVal is AlfaRefCValue aRefArr) {
            aryRef = new AlfaRefArray();
            for (var i = 0; i < aRefArr.Datum?.Count; i++) {
              aryRef.Add(aRefArr.Datum[i]);
            }
          }
          else if (aNewVal is AlfaRefImageArrayValue aImgRefArr) {
            aryRef = new AlfaRefArray();
            for (var i = 0; i < aImgRefArr.Datum?.Count; i++) {
              aryRef.Add(aImgRefArr.Datum[i]);
            }
          }
        }

        if (aryRef != null) {
          // the relevant part is a multiple property
          // !!! the code is doubled for the shadow und not shadow case !!!
          // !!! obsolete, its not necessary:
          // Code is doubled for correct delete of backProp (see the delete part below) 
          if (aProp.IsShadow && !string.IsNullOrEmpty(aProp.BackReference)) {
            // In case of a shadow multiple property, add only single references for back reference single properties.
            // Relations should always be added:
            // For example new instance of Organisation has no Organisations yet, then instances for Organisations must be created.
            // If possible an other Organisation instances may have this new Organisation in its setIs set.
            // Then this single reference must be added additionally.
            if (backProp != null && backProp.Type == AlfaValueType.Reference) {
              // Remove references and values from all backProp instances
              var classes = cntx.ModelSource.ClassModelManager.GetBackPropertyClasses(aProp);

              // For each class that declares the back property, every instance whose back column
              // points here is cleared, and then each newly selected target gets this instance as
              // its back value. The writes are repeated for every matching class.
              for (var i = 0; i < classes.Count; i++) {
                var backClass = classes[i];
                if (backClass.GlobalProperties.Contains(aProp.BackReference)) {
                  // The instance reference is quoted with SqlQuote, while the table and column
                  // names come from the class model and are inserted unchanged.
                  var s = $"SELECT REFSTR FROM {backClass.DBTableName} WHERE {backProp.TechName} = '{SqlQuote(anInstance.Reference)}' ";

                  var dsOldBackInst = cntx.ModelSource.GetDataSetSql(s);
                  for (var m = 0; m < dsOldBackInst.Count; m++) {
                    var backRef = dsOldBackInst.GetReference(m, "REFSTR");
                    cntx.GetInstanceForUpdate(backRef).ClearValue(backProp.Name, false);
                  }

                  for (var j = 0; j < aryRef?.Count; j++) {
                    cntx.GetInstanceForUpdate(aryRef[j]).PutValue(backProp.Name, anInstance.Reference);
                  }
                }
              }
            }
            else {
              // Not shadow part is the back reference property: Relations should only be added.
              var s = $"SELECT FROMREF FROM RELATIONS WHERE TOREF = '{SqlQuote(anInstance.Reference)}' ";
              // Replace-all: every existing relation pointing to this instance under the
              // back-reference name is removed, then one is added from each selected target.
              s += " AND PROPERTY = '" + aProp.BackReference.Replace("'", "''") + "' ";
              var dsOldRelations = cntx.ModelSource.GetDataSetSql(s);
              for (var i = 0; i < dsOldRelations.Count; i++) {
                var relRef = dsOldRelations.GetReference(i, "FROMREF");
                cntx.RemoveRelation(relRef, aProp.BackReference, anInstance.Reference);
              }

              for (var j = 0; j < aryRef?.Count; j++) {
                cntx.AddRelation(aryRef[j], aProp.BackReference, anInstance.Reference);
              }
            }
          }
          else {
            // Not shadow part is a multiple property. Therefore a refstr variable and relations should be generated.
            // Remove old shadow relations
            // ISSUE: this relations are not only those we want to delete, but also the ones we wanna keep.
            // we need to keep a shadow from single property "is_part_of", which is not refstr, but we 
            // remove it as we remove relations from Administrred unit class
            var s = $"SELECT TOREF FROM RELATIONS WHERE FROMREF = '{SqlQuote(anInstance.Reference)}' ";
            // Replace-all on the forward side. With old targets {A,B} and new {B,C}, relations to
            // A and B are removed and relations to B and C are added.
            s += " AND PROPERTY = '" + aProp.Name.Replace("'", "''") + "' ";
            var dsOldRelations = cntx.ModelSource.GetDataSetSql(s);
            for (var i = 0; i < dsOldRelations.Count; i++) {
              var relRef = dsOldRelations.GetReference(i, "TOREF");
              cntx.RemoveRelation(anInstance.Reference, aProp.Name, relRef);
            }

            for (var j = 0; j < aryRef?.Count; j++) {
              cntx.AddRelation(anInstance.Reference, aProp.Name, aryRef[j]);
            }
          }
        }
      }
    }

    private void ClearInstanceValue(AlfaProperty aProp, AlfaInstance anInstance) {
      // Relations and back values are removed first, while the current value is still readable,
      // and the value itself is cleared only at the end.
      var backProp = cntx.ModelSource.ClassModelManager.GetBackProperty(aProp);

      //
      // !!! code is doubled for shadow und not shadow properties !!!
      //
      if ((aProp.Type == AlfaValueType.StringArray && aProp.HasRefSupport) ||
          (backProp != null && backProp.Type == AlfaValueType.StringArray)) {
        // For a shadow multi property with a single-reference back property, every instance whose
        // back column points here is cleared. This instance's value is also cleared inside the
        // per-class loop.
        if (aProp.Type == AlfaValueType.StringArray &&
            aProp.IsShadow && backProp != null && backProp.Type == AlfaValueType.Reference) {
          // Remove old single backrefs
          var classes = cntx.ModelSource.ClassModelManager.GetBackPropertyClasses(aProp);

          for (var i = 0; i < classes.Count; i++) {
            var backClass = classes[i];
            if (backClass.GlobalProperties.Contains(aProp.BackReference)) {
              var s = $"SELECT REFSTR FROM {backClass.DBTableName} WHERE {backProp.TechName} = '{SqlQuote(anInstance.Reference)}' ";

              var dsOldBackInst = cntx.ModelSource.GetDataSetSql(s);
              for (var j = 0; j < dsOldBackInst.Count; j++) {
                var backRef = dsOldBackInst.GetReference(j, "REFSTR");
                cntx.GetInstanceForUpdate(backRef).ClearValue(backProp.Name);
              }

              anInstance.ClearValue(aProp.Name);
            }
          }
        }

        // The current references are copied before the value is cleared. A shadow property removes
        // the relations that point here from each target, and a non-shadow property removes its
        // own outgoing relations in one call.
        var aRefCVal = anInstance.GetRefCValue(aProp.Name);
        if (aRefCVal != null && aRefCVal.Defined()) {
          var aryRef = new AlfaRefArray();
          for (int i = aRefCVal.Datum.Count, j = 0; j < i; j++) {
            aryRef.Add(aRefCVal.Datum[j]);
          }

          if (aProp.IsShadow) {
            for (var i = 0; i < aryRef.Count; i++) {
              cntx.RemoveRelation(aryRef[i], aProp.BackReference, anInstance.Reference);
            }
          }
          else {
            cntx.RemoveRelations(anInstance.Reference, aProp.Name, aryRef);
          }
        }
      }

      // remove single ref properties
      if (aProp.Type == AlfaValueType.Reference && aProp.HasRefSupport && !string.IsNullOrEmpty(aProp.BackReference)) {
        // Remove old backrefs
        var curVal = anInstance.GetRefValue(aProp.Name);
        // The old single target loses its back value when the back property is a single reference.
        // Otherwise the relation row is removed.
        if (curVal != null && curVal.Defined()) {
          if (backProp != null && backProp.Type == AlfaValueType.Reference) {
            cntx.GetInstanceForUpdate(curVal.Datum).ClearValue(backProp.Name);
          }
          else {
            cntx.ModelSource.RemoveRelation(anInstance.Reference, aProp.Name, curVal.Datum);
          }
        }

        // A shadow single property also drops every relation that points here under the
        // back-reference name.
        if (aProp.IsShadow) {
          var s = $"SELECT FROMREF FROM RELATIONS WHERE TOREF = '{SqlQuote(anInstance.Reference)}' ";
          s += " AND PROPERTY = '" + aProp.BackReference.Replace("'", "''") + "' ";
          var dsOldRelations = cntx.ModelSource.GetDataSetSql(s);
          for (var i = 0; i < dsOldRelations.Count; i++) {
            var relRef2 = dsOldRelations.GetReference(i, "FROMREF");
            cntx.RemoveRelation(relRef2, aProp.BackReference, anInstance.Reference);
          }
        }
      }

      // Clear the actual value here.
      var multiCultureTrans = anInstance.Class.EnableInstanceTranslation && aProp.IsTranslatable &&
                              (aProp.Type == AlfaValueType.Text ||
                               aProp.Type == AlfaValueType.String);
      // The second argument is true only for translatable String or Text properties on a class
      // with instance translation enabled.
      anInstance.ClearValue(aProp.Name, multiCultureTrans);

      // Also update 'refstr' attribute in the same way. - probably not needed
      if (aProp.Type == AlfaValueType.DateTime || aProp.Type == AlfaValueType.Date) {
        // Mirrors the context write made for Date and DateTime in UpdateNonTextInstanceValue.
        cntx.ClearValue(anInstance.Reference, aProp.Name);
      }
    }

    #endregion
    /// <summary>
    /// Carries the request data, the event and a storage provider into SetNewValueFromClientData.
    /// Only the Picture case reads it, taking the first of FileIDs and the storageProvider from
    /// here rather than the injected one.
    /// </summary>
    public record UpdatedValuesExtractorHelper(JToken data, PresentationEvent ev, IUploadDownloadFileStorageProvider storageProvider);
  }
}
