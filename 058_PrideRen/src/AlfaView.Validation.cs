/*
 * Validates and completes the edits made in a view. CheckTypePicture parses a typed string
 * according to the control's value type in the current thread culture and throws
 * AlfaSolutionException with a translated message. ValidateControls and ValidateControlFormat walk
 * the visible controls and collect those that fail. OnCheckUniqueKey compares an instance's
 * unique-key values with other instances in the active transaction and then with a database count
 * query, and records any violation in ErrorState rather than throwing. OnExitMethod closes each
 * control's presentation object, writes URL editors into ALFA_URI instances, registers an
 * automated-translation event for changed properties and then runs the view's OnExitView method
 * through codeHandler.CodeExecutor, as the other hooks here do with the view as the first
 * argument.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.Events;
using ObdaLix;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.XPath;


namespace PrideRen
{
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        #region methods

        #region AlfaView

        /// <summary>
        /// Throws on the first check that fails and returns normally when the input is acceptable.
        /// A blank or whitespace-only string is accepted without any check. Separators and date
        /// order follow the current thread culture, so the same text can be accepted for one user
        /// and rejected for another.
        /// </summary>
        internal void CheckTypePicture(AlfaControl aControl, string aStr)
        {
            aStr = aStr.Trim();
            if (aStr == "") return;

            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The generic message is built before parsing because most failure branches, including
            // the outer catch, append a type-specific hint to it.
            string error = string.Format(Tr.Translate("The value you have specified in the {0} field could not be interpreted."), Tr.TranslateMM(aControl.Caption));

            try
            {
                switch (aControl.ControlDef.ValueType)
                {
                    case AlfaValueType.DateTime:
                    case AlfaValueType.vYmdhms:
                        LogHelper.WriteDebug(LogSubjects.Translation, string.Format("Checking date-time string '{0}', culture: {1}", aStr, ci.LCID), null);
                        // This only validates, and the parsed value is discarded. A parse failure
                        // lands in the outer catch, which picks the date hint or the time hint
                        // from the value type.
                        DateTime.Parse(aStr, ci.DateTimeFormat);
                        break;
                    case AlfaValueType.Integer:
                        // Whitespace, a sign and group separators are allowed, but the culture's
                        // decimal separator is not. Values outside the Int32 range also throw and
                        // get the integer hint.
                        int.Parse(aStr, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, ci.NumberFormat);
                        // The control's regex runs on the trimmed text after numeric parsing.
                        // IsMatch is unanchored unless the pattern uses ^ and $, so a pattern
                        // \d{3} accepts 12345. The Integer branch of the outer catch rethrows
                        // AlfaSolutionException unchanged.
                        if (aControl.ControlDef.Validator != "" && !new Regex(aControl.ControlDef.Validator, RegexOptions.None).IsMatch(aStr))
                        {
                            // Exactly one of the next two throws fires: a configured
                            // ValidatorMessage wins, and otherwise the generic message is used.
                            if (aControl.ControlDef.ValidatorMessage != "")
                                throw new AlfaSolutionException(Tr.TranslateMM(aControl.ControlDef.ValidatorMessage));

                            if (aControl.ControlDef.ValidatorMessage == "")
                                throw new AlfaSolutionException(error);
                        }
                        break;
                    case AlfaValueType.Real:
                        #region Decimal
                        try
                        {
                            // NumberStyles.Currency admits a sign, parentheses, group and decimal
                            // separators and the currency symbol. A failure is converted here, so
                            // the outer catch receives an AlfaSolutionException and its default
                            // branch rethrows the message.
                            double.Parse(aStr, NumberStyles.Currency, ci.NumberFormat);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                            throw new AlfaSolutionException(error + "\r\n" + Tr.Translate("Enter a decimal number."));
                        }

                        // The precision check applies only to controls bound to a Real property of
                        // the base reference's class.
                        if (aControl.PropertyName != "")
                        {
                            AlfaClass aClass = ms.FindClassById(baseReference.ClassId);
                            if ((aClass != null))
                            {
                                AlfaProperty property = aClass.GetProperty(aControl.PropertyName);
                                if (property != null && property.Type == AlfaValueType.Real)
                                {
                                    var className = aClass.GetPropertyCaption(property, true);

                                    // This counts the characters after the last culture decimal
                                    // separator. With separator "." and Precision 2, "3.14159"
                                    // gives "14159", length 5, and throws, while "3.14" passes.
                                    // With no separator, LastIndexOf is -1 and the substring is
                                    // the whole string, but the next condition keeps it from being
                                    // counted.
                                    var str = aStr.Substring(aStr.LastIndexOf(ci.NumberFormat.NumberDecimalSeparator) + 1);
                                    if (aStr.LastIndexOf(ci.NumberFormat.NumberDecimalSeparator) != -1 && str.Length > property.Precision)
                                        throw new AlfaSolutionException(string.Format(Tr.Translate("Your entry does not comply to the maximum number of decimal places of {0} for the property {1}."), property.Precision, Tr.TranslateMM(className)));
                                }
                            }
                        }
                        #endregion
                        break;
                    case AlfaValueType.String:
                        // For the Color subtype only ColorTranslator.FromHtml is tried, and both
                        // the control Validator and the property checks below are skipped. A parse
                        // failure gets the colour hint in the outer catch.
                        if (aControl.SubType == "Color")
                            ColorTranslator.FromHtml(aStr);
                        else if (aControl.ControlDef.Validator != "" && !new Regex(aControl.ControlDef.Validator, RegexOptions.None).IsMatch(aStr))
                        {
                            // Message precedence is ValidatorMessage, then the control Hint, then
                            // the raw pattern. These exceptions pass through the String branch of
                            // the outer catch, which rethrows their message.
                            if (aControl.ControlDef.ValidatorMessage != "")
                                throw new AlfaSolutionException(Tr.TranslateMM(aControl.ControlDef.ValidatorMessage));

                            if (aControl.ControlDef.Hint != "")
                                throw new AlfaSolutionException(Tr.Translate("The input value has an invalid format.") + "\r\n" + Tr.TranslateMM(aControl.ControlDef.Hint));
                            throw new AlfaSolutionException(string.Format(Tr.Translate("The input string does not match the pattern {0}."), aControl.ControlDef.Validator));
                        }
                        else
                        {
                            // This branch is reached only when no control validator rejected the
                            // text. It then applies the bound property's own Validator or, when
                            // there is none, a Url type check.
                            if (aControl.PropertyName != "")
                            {
                                AlfaClass aClass = ms.FindClassById(baseReference.ClassId);
                                if (aClass != null)
                                {
                                    AlfaProperty property = aClass.GetProperty(aControl.PropertyName);
                                    if (property != null)
                                    {
                                        if (property.Validator != "" || property.Type == AlfaValueType.Url)
                                        {
                                            if (property.Validator != "")
                                            {
                                                // This uses the same precedence as the control
                                                // validator, with the property Comment taking the
                                                // place of the Hint.
                                                if (!new Regex(property.Validator, RegexOptions.None).IsMatch(aStr))
                                                {
                                                    if (property.ValidatorMessage != "")
                                                        throw new AlfaSolutionException(Tr.TranslateMM(property.ValidatorMessage));

                                                    if (property.Comment != "")
                                                        throw new AlfaSolutionException(Tr.Translate("The input value has an invalid format.") + "\r\n" + Tr.TranslateMM(property.Comment));
                                                    throw new AlfaSolutionException(string.Format(Tr.Translate("The input string does not match the pattern {0}."), property.Validator));
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // new Uri throws UriFormatException for text without
                                                    // a scheme, such as a bare host name, and the catch
                                                    // reports that as a missing protocol prefix.
                                                    if (new System.Uri(aStr).HostNameType == UriHostNameType.Unknown)
                                                        throw new AlfaSolutionException(string.Format(Tr.Translate("The input \"{0}\" is not allowed URL type."), aStr));
                                                }
                                                catch
                                                {
                                                    throw new AlfaSolutionException(string.Format(Tr.Translate("The input \"{0}\" is not a properly formed URL. Please ensure a protocol prefix."), aStr));
                                                }

                                            }
                                        }

                                    }
                                }
                            }
                        }

                        break;
                }

            }
            catch (Exception e)
            {
                // Every failure is turned into a user message by value type. DateTime and vYmdhms
                // always replace the exception. Integer keeps an AlfaSolutionException. String
                // keeps the message unless the control is a colour. Every other type, Real
                // included, rethrows the message with the stack trace as second argument.
                switch (aControl.ControlDef.ValueType)
                {
                    case AlfaValueType.DateTime:
                        throw new AlfaSolutionException(error + "\r\n" + Tr.Translate("Enter a date in the appropriate format."));
                    case AlfaValueType.vYmdhms:
                        throw new AlfaSolutionException(error + "\r\n" + Tr.Translate("Enter a time in the appropriate format."));
                    case AlfaValueType.Integer:
                        if (e is AlfaSolutionException)
                            throw;
                        else
                            throw new AlfaSolutionException(error + "\r\n" + Tr.Translate("Enter an integer in the appropriate format."));
                    case AlfaValueType.String:
                        if (aControl.SubType == "Color")
                            throw new AlfaSolutionException(error + "\r\n" + Tr.Translate("Enter a color in the appropriate format."));
                        else
                            throw new AlfaSolutionException(e.Message, e.StackTrace);

                    default:
                        throw new AlfaSolutionException(e.Message, e.StackTrace);
                }
            }


            //checking that the date time is supported
            if (aControl.ControlDef.ValueType == AlfaValueType.DateTime)
            {
                // This runs outside the try, so anything CheckYear throws reaches the caller
                // without the date hint. vYmdhms values skip this check.
                AlfaDateTimeValue.CheckYear(DateTime.Parse(aStr, ci.DateTimeFormat));
            }
        }

        /// <summary>
        /// Enabled is set only on leaf controls reached by EnableControl's recursion. A container
        /// keeps its own Enabled value, which matters because GetFocusControl and ValidateControl
        /// also read Enabled on containers.
        /// </summary>
        public void EnableAllControls(bool bEnabled)
        {
            if (!AlfaControlArray.IsNullOrEmpty(Controls))
            {
                for (int i = 0; i < Controls.Count; i++)
                {
                    EnableControl(Controls[i], bEnabled);
                }
            }
        }

        private void EnableControl(AlfaControl aControl, bool bEnabled)
        {
            if (aControl.Controls == null)
            {
                aControl.Enabled = bEnabled; //se aplicca la primul control in care nu mai sunt control-uri
            }
            else if (aControl.Controls.Count == 0)
            {
                aControl.Enabled = bEnabled; //se aplicca la primul control in care nu mai sunt control-uri
            }
            else
            {
                // Containers are not changed themselves; the recursion reaches every leaf below
                // them at any depth.
                for (int i = 0; i < aControl.Controls.Count; i++)
                {
                    EnableControl(aControl.Controls[i], bEnabled);
                }
            }
        }

        /// <summary>
        /// Intoarce primul control in care se poate pune focusul. 
        /// (focus se poate pune daca are proprietatea CanFocus=true, 
        /// de asemenea nu trebuie sa fie disabled si nici invizibil)
        /// </summary>
        /// <param name="aPageNum">Pagina curenta daca sunt taburi</param>
        /// <returns>Control-ul in care se pune focusul</returns>
        public AlfaControl GetFocusControl(int aPageNum)
        {
            // This overload reads the controls field, while EnableAllControls uses the Controls
            // property.
            if (controls == null || controls.Count == 0)
                return null;

            // Only the first visible top-level Tab is considered. If it has no Page at index
            // aPageNum, null is returned instead of searching the whole view. For example,
            // aPageNum 2 on a tab with two pages finds nothing.
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControl tab;
                tab = controls[i];
                if (controls[i].Visible && tab.Type == "Tab")
                {
                    for (int j = 0; j < tab.Controls.Count; j++)
                    {
                        AlfaControl page;
                        page = tab.Controls[j];

                        // The page is matched by its position j among the tab's children, so a
                        // non-Page child still takes up an index.
                        if (page.Type == "Page" && j == aPageNum)
                        {
                            return GetFocusControl(page.Controls);
                        }
                    }

                    return null;
                }
            }

            // Without a visible tab, the whole view is searched.
            return GetFocusControl(controls);
        }

        public AlfaControl GetFocusControl(AlfaControlArray anArray)
        {
            // Sorting a new array leaves the caller's array in its own order. The focus order
            // comes from AlfaControlArray.Sort.
            AlfaControlArray aArray = new AlfaControlArray(anArray.Count);

            for (int i = 0; i < anArray.Count; i++)
            {
                aArray.Add(anArray[i]);
            }

            aArray.Sort();

            for (int i = 0; i < aArray.Count; i++)
            {
                AlfaControl control = aArray[i];

                // A container must itself be focusable, enabled and visible before its children
                // are searched. If none of its children qualify, the search continues with the
                // next sibling, so the result is depth-first in sorted order.
                if (control.ControlDef.CanFocus && control.Enabled && control.Visible)
                {
                    if (control.Controls == null || control.Controls.Count == 0)
                    {
                        return control;
                    }
                    else
                    {
                        AlfaControl aResult = GetFocusControl(control.Controls);

                        if (aResult != null)
                        {
                            return aResult;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only an instance that is already stored is checked. A missing or temporary instance
        /// leaves ErrorState cleared.
        /// </summary>
        public void OnCheckUniqueKey()
        {
            if (!bCheckUniqueKey)
                return;

            // Clear any previous error state at the start
            ErrorState.Clear();

            // Retrieve the instance from the model space
            var instance = ms.GetInstance(baseReference);

            // Check if the instance is valid and not temporary
            if (instance != null && !instance.IsTemp)
            {
                OnCheckUniqueKey(instance);
            }
        }

        /// <summary>
        /// Violations are reported through ErrorState and never thrown to the caller, so callers
        /// must inspect ErrorState afterwards. Only the first violated key is reported, because the
        /// exception leaves the key loop.
        /// </summary>
        public void OnCheckUniqueKey(AlfaInstance anInst)
        {
            if (!bCheckUniqueKey)
                return;

            ms.MultiCultureManager.DefaultCulture.CreateCultureInfo();
            try
            {

                ErrorState.Clear();
                AlfaClass aClass = anInst.Class;
                // ALFA_IDOCUMENT instances only require a non-empty PATH, and their class keys are
                // not checked.
                if (aClass.Name.Equals("ALFA_IDOCUMENT", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (AlfaValue.IsNullOrEmpty(anInst.GetStrValue("PATH")))
                    {
                        throw new PrideRenException(
                            string.Format(Tr.Translate("The {0} property must be defined for the class key."), "PATH"));
                    }
                    return;
                }
                // Iterate through each key defined for the instance's class
                foreach (AlfaClassKey key in aClass.Keys)
                {
                    // Keys with no properties, or not marked Unique, are ignored.
                    if (key.Content.Count == 0 || !key.Unique)
                        continue;

                    // Build a list of composite key values from the content
                    var compositeKeyValues = new AlfaValArray();
                    bool hasValidKey = true;

                    // compositeKeyValues stays index-aligned with key.Content because any empty
                    // part stops the build and the key is skipped. Later loops can therefore use
                    // key.Content[i] for value i.
                    for (int i = 0; i < key.Content.Count; i++)
                    {
                        AlfaValue keyValue = anInst.GetValue(key.Content[i]);

                        // Validate nulls based on the key settings
                        if (key.AllowNulls && AlfaValue.IsNullOrEmpty(keyValue))
                            throw new PrideRenException(string.Format(Tr.Translate("The {0} property must be defined for the unique key."), key.Content[i]));

                        // AllowNulls is "Strict Null Handling": without it an empty part skips the
                        // rest of this key, as the database index leaves such rows unchecked
                        if (!key.AllowNulls && AlfaValue.IsNullOrEmpty(keyValue))
                        {
                            hasValidKey = false;
                            break;
                        }

                        compositeKeyValues.Add(keyValue);
                    }

                    // If no valid key could be built, move on
                    if (!hasValidKey || compositeKeyValues.Count == 0)
                        continue;

                    // Retrieve all transaction instances and check for duplicates in-memory
                    var trans = ms.GetActiveTransaction();
                    // Pending instances of the active transaction are compared first, since the
                    // database query below cannot see them. Without a transaction the list stays
                    // empty.
                    var transInstances = new AlfaInstRefArray();
                    if (trans != null)
                        trans.GetTransactionInstances(transInstances);

                    foreach (AlfaInstRef instRef in transInstances)
                    {
                        // Deleted instances, the instance itself and instances of other classes
                        // cannot collide.
                        if (instRef.Flag == IRFlag.Deleted)
                            continue;

                        var otherInstance = instRef.Instance;
                        // Skip the current instance
                        if (anInst.Reference.Equals(otherInstance.Reference) || anInst.ClassId != otherInstance.ClassId)
                            continue;

                        // Compare each key property
                        bool isDuplicate = true;
                        for (int i = 0; i < compositeKeyValues.Count; i++)
                        {
                            // Each part is compared with Equals, and a single differing part
                            // clears the match.
                            if (!otherInstance.GetValue(key.Content[i]).Equals(compositeKeyValues[i]))
                            {
                                isDuplicate = false;
                                break;
                            }
                        }

                        if (isDuplicate)
                        {
                            throw new AlfaSolutionException(Tr.Translate("Unique key violation: ") + key.Content.ToCommaString());
                        }
                    }

                    // Build and execute a query to count instances with the same composite key
                    AlfaSql query = new AlfaSql(aClass.Name, "");
                    // The condition is prefix-style. For a key of CODE and TYPE it becomes (AND
                    // cond1 cond2), with each condition built by CreateSearchItem.
                    query.Where = "(AND";
                    for (int i = 0; i < compositeKeyValues.Count; i++)
                    {
                        if (compositeKeyValues[i].Defined())
                        {
                            string condition = query.CreateSearchItem(key.Content[i], compositeKeyValues[i], true);
                            query.Where += " " + condition;
                        }
                    }
                    query.Where += ")";
                    // Keys marked IsCaseIns make the query ignore case.
                    query.MatchCase = !key.IsCaseIns;

                    var result = ms.GetDataSet(query);
                    // The count includes the instance's own stored row. With more than one row,
                    // any row other than the instance is reported with its reference, so the
                    // caller can point at the duplicate.
                    if (result.Count > 1)
                    {
                        // Find if any row is not the current instance
                        var foundRow = result.Rows.FindFirstNotEqualRow(anInst.Reference);
                        if (foundRow != null)
                        {
                            throw new AlfaSolutionException(Tr.Translate("Unique key violation: ") + key.Content.ToCommaString(), foundRow.Reference);
                        }
                        else
                        {
                            throw new AlfaSolutionException(Tr.Translate("Unique key violation: ") + key.Content.ToCommaString());
                        }
                    }
                    else if (result.Count == 1)
                    {
                        // If the single row found is not the current instance
                        if (!result[0].Reference.Equals(anInst.Reference))
                        {
                            throw new AlfaSolutionException(Tr.Translate("Unique key violation: ") + key.Content.ToCommaString(), result[0].Reference);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Both AlfaSolutionException and PrideRenException end up here with AppError.Error
                // severity.
                ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// This forwards only when a code handler is attached, and nothing is cleared or recorded
        /// here.
        /// </summary>
        public void OnEnterMethod()
        {
            if (codeHandler != null)
                codeHandler.OnEnterMethod();
        }

        /// <summary>
        /// Unlike the other hooks, a failure of the OnExitWizardStep method is only logged, and
        /// ErrorState is left as it was.
        /// </summary>
        public void OnExitWizardStep(AlfaWizardEvent e)
        {
            if (!CodeExecutorDefined())
                return;

            AlfaMethod method = codeHandler.FindMethodByType("OnExitWizardStep");

            if (method == null || method.MethodInfo == null)
                return;

            object[] objArr = new object[2];
            objArr[0] = this;
            objArr[1] = e;

            try
            {
                codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, objArr);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }

        }

        /// <summary>
        /// Returns "" when event calls are blocked, but null when no executor or method exists or
        /// the method fails, so callers can tell blocked from unavailable. A non-string result
        /// fails the cast and counts as a failure.
        /// </summary>
        public string OnGetHeaderMethod()
        {
            ErrorState.Clear();

            if (BlockEventCalls)
            {
                return "";
            }
            if (!CodeExecutorDefined())
            {
                return null;
            }

            AlfaMethod method = codeHandler.FindMethodByType("OnGetHeader");
            if ((method == null) || (method.MethodInfo == null))
            {
                return null;
            }

            object[] arguments = new object[1];
            arguments[0] = this;

            try
            {
                return (string)codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
            }
            catch (Exception e)
            {
                ErrorState.Set(e, AppError.Error);

                return null;
            }
        }

        /// <summary>
        /// Blocked calls return before errorState is cleared, so a previous error stays visible.
        /// </summary>
        public void OnInitCompleteMethod()
        {
            if (BlockEventCalls)
            {
                return;
            }

            errorState.Clear();
            if (!CodeExecutorDefined())
            {
                return;
            }

            AlfaMethod method = codeHandler.FindMethodByType("OnInitComplete");
            if ((method == null) || (method.MethodInfo == null))
            {
                return;
            }

            object[] arguments = new object[1];
            arguments[0] = this;
            try
            {
                codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
            }
            catch (Exception e)
            {
                ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// The order matters. Control presentation objects are closed first, then automated
        /// translation is prepared, then OnExitView runs with bRes. A failure while closing
        /// controls is logged and ends the method, so neither translation nor OnExitView runs.
        /// </summary>
        public void OnExitMethod(bool bRes)
        {
            if (BlockEventCalls)
            {
                return;
            }

            errorState.Clear();

            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                // When the first top-level control hosts a selector, that selector handles the
                // whole exit and its error state replaces this view's. Nothing below runs.
                if (controls[0].PresentationObject != null && controls[0].PresentationObject is AlfaPresentationSelector)
                {
                    var selector = (AlfaPresentationSelector)controls[0].PresentationObject;
                    selector.OnExitMethod(bRes);
                    errorState = selector.ErrorState;
                    return;
                }
            }

            try
            {
                OnExitViewControls(bRes);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                return;
            }
            try
            {
                AlfaClass tmpClass = ms.FindClassById(this.BaseReference.ClassId);
                bool canDoAutoTr = false;
                if ((tmpClass != null))
                {
                    // Auto translation needs a translatable class with translatable properties and
                    // at least one non-default culture that accepts instance translations.
                    if (tmpClass.IsInstanceAutoTranslatable && tmpClass.HasAutoTranslatableProperties)
                    {
                        int cntTrCultur = 0;
                        foreach (AlfaMMCulture tmpCulture in ms.MultiCultureManager.MMCultures)
                        {
                            if (!tmpCulture.IsDefault && tmpCulture.IsInstTrans)
                                cntTrCultur++;
                        }
                        canDoAutoTr = cntTrCultur > 0;
                    }

                }
                if (canDoAutoTr && (AlfaTranslationServicesManager.AutomatedTranslationsEnabled))
                {
                    // This adds bound translatable properties to ChangedTrProps with an empty
                    // culture list before the lists are read.
                    OnExitViewControlsAutoTr(bRes);
                    AlfaTranslationManager tmpTrMgr = new AlfaTranslationManager(ms);
                    // The event is registered only when some property was collected and
                    // checkAutoTrOnClose is set.
                    if ((ChangedTrProps != null) && (ChangedTrProps.Count > 0) && (this.checkAutoTrOnClose))
                    {
                        Dictionary<string, string> tmpDic = new Dictionary<string, string>();
                        string tmpPList = "";
                        string tmpChangedList = "";
                        // Two '&'-separated strings are built. @ChangedProps lists properties that
                        // have chosen cultures, and @Properties lists those still
                        // auto-translatable.
                        foreach (ChangedAutoTrProps tmpChangedProp in ChangedTrProps)
                        {
                            if (!string.IsNullOrEmpty(tmpChangedProp.propName))
                            {
                                List<int> cultures = tmpChangedProp.cultures;
                                if (cultures != null && cultures.Count > 0) //so if this prop was changed
                                {
                                    //add the prop only if some culture was checked for translation
                                    if (!string.IsNullOrEmpty(tmpChangedList))
                                        tmpChangedList += "&";
                                    // For a property TITLE with only plain text changed and
                                    // cultures 3 and 7, the entry is TITLE<sep>PlainText|3|7. With
                                    // both text kinds changed it is
                                    // TITLE<sep>PlainText_RichText|3|7. Entries added by
                                    // OnExitViewControlAutoTr have no cultures and are left out of
                                    // this string.
                                    tmpChangedList += tmpChangedProp.propName;
                                    if (tmpChangedProp.plainTextChanged && tmpChangedProp.richTextChanged)
                                    {
                                        tmpChangedList += "<sep>" + AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString()
                                            + "_" + AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString();
                                    }
                                    else if (tmpChangedProp.plainTextChanged)
                                        tmpChangedList += "<sep>" + AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString();
                                    else if (tmpChangedProp.richTextChanged)
                                        tmpChangedList += "<sep>" + AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString();

                                    for (int i = 0; i < cultures.Count; i++)
                                    {
                                        tmpChangedList += "|" + cultures[i].ToString();
                                    }
                                }
                            }
                            //Here is a property of the changedProps list. Check that the property is AutoTranslatable (it might lost the flag after
                            //the changedProps list was added!). If it has lost the flag, it should not be added to the propList.
                            bool propIsATr = this.BaseInstance.Class.IsPropertyAutoTranslatable(tmpChangedProp.propName);
                            if (propIsATr)
                                propIsATr = AlfaTranslationManager.IsInstancePropertyAutoTranslatable(ms, this.BaseReference, tmpChangedProp.propName);
                            if (propIsATr)//write to the propList
                            {
                                if (!string.IsNullOrEmpty(tmpPList))
                                    tmpPList += "&";
                                tmpPList += tmpChangedProp.propName;
                            }
                        }

                        tmpDic.Add("@InstanceRef", BaseReference.ToString());
                        tmpDic.Add("@Properties", tmpPList);
                        tmpDic.Add("@ChangedProps", tmpChangedList);
                        // The current data culture is added only when CheckTranslateToPrimary
                        // returns true.
                        if (tmpTrMgr.CheckTranslateToPrimary())
                            tmpDic.Add("@CurrentUIDataCulture", ms.DataCulture.ToString());

                        try
                        {
                            // Registration failures are logged and do not stop the cleanup of
                            // instance autotexts below.
                            var ev = ms.EventManager.RegisterEvent("GetAutomatedTranslations_For_Instance", this.BaseReference, AlfaReference.Empty, AlfaReference.Empty, tmpDic);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                        }
                    }
                    //After all this, we'll remove any empty instance autotexts for this instance
                    tmpTrMgr.RemoveAutoTextsForInstanceConfig(BaseReference, noAutoTranslatableProps);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }
            finally
            {
                // The collected lists survive the close unless checkAutoTrOnClose is set.
                if (checkAutoTrOnClose)
                {
                    changedTrProps.Clear();
                    noAutoTranslatableProps.Clear();
                }
            }

            // OnExitView still runs when the translation step failed, because that step's
            // exceptions were only logged.
            if (!CodeExecutorDefined())
            {
                return;
            }

            AlfaMethod method = codeHandler.FindMethodByType("OnExitView");
            if ((method == null) || (method.MethodInfo == null))
            {
                return;
            }

            object[] arguments = new object[2];
            arguments[0] = this;
            arguments[1] = bRes;
            try
            {
                codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
            }
            catch (Exception e)
            {
                ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Only visible top-level controls are closed, and their descendants are closed by
        /// OnExitViewControl whatever their own visibility. The first exception stops the loop and
        /// propagates to OnExitMethod.
        /// </summary>
        public void OnExitViewControls(bool bRes)
        {
            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i].Visible)
                {
                    OnExitViewControl(controls[i], bRes);
                }

            }
        }

        //For instance automated translation. Collects the AutoTr properties bound to the view controls.
        public void OnExitViewControlsAutoTr(bool bRes)
        {
            // Nothing is collected unless bRes is true, NeedLanguageSelector() returns true and
            // the actual instance exists.
            if (bRes && NeedLanguageSelector())
            {
                AlfaInstance inst = GetActualInstance(baseReference);
                if (inst == null)
                    return;

                for (int i = 0; i < controls.Count; i++)
                {
                    if (controls[i].Visible)
                    {
                        OnExitViewControlAutoTr(controls[i]);
                    }

                }
            }
        }
        /// <summary>
        /// Children are closed before their parent. A presentation object's error is rethrown,
        /// using its stored exception when there is one, so one failing control stops the rest of
        /// the close.
        /// </summary>
        public void OnExitViewControl(AlfaControl aControl, bool bRes)
        {
            if (!AlfaControlArray.IsNullOrEmpty(aControl.Controls))
            {
                for (int i = 0; i < aControl.Controls.Count; i++)
                {
                    OnExitViewControl(aControl.Controls[i], bRes);
                }
            }

            if (aControl.PresentationObject != null)
            {
                aControl.PresentationObject.OnClose(bRes);

                if (aControl.PresentationObject.ErrorState.IsError)
                {
                    if (aControl.PresentationObject.ErrorState.Exception != null)
                    {
                        throw aControl.PresentationObject.ErrorState.Exception;
                    }
                    else
                    {
                        throw new PrideRenException(Tr.Translate("Error in Presentation Object"));
                    }
                }
            }
            // URL editors are written back only when bRes is true.
            if (bRes && aControl.Type.Equals("UrlEditor"))
            {
                OnExitUrlControl(aControl);
            }
        }

        /// <summary>
        /// When the view is closed, we check the controls of the view, if they have prpoerties that are AutoTranslatable
        /// we add those properties, if not already added, to the 'changesProperties' List of the View.
        /// </summary>
        public void OnExitViewControlAutoTr(AlfaControl aControl)
        {

            if (!AlfaControlArray.IsNullOrEmpty(aControl.Controls))
            {
                for (int i = 0; i < aControl.Controls.Count; i++)
                {
                    OnExitViewControlAutoTr(aControl.Controls[i]);
                }
            }
            if (string.IsNullOrEmpty(aControl.PropertyName))//control not binded to instance property
                return;
            //plain text editor
            if (aControl.Type != "Edit" && aControl.Type != "Memo")//plain text editors don't have html rich editor
                return;
            //so only tableedit or controleditcontrol with those edittype values
            if (aControl.ControlDef.ValueType != AlfaValueType.String && aControl.ControlDef.ValueType != AlfaValueType.Text)
                return;//no autotranslatable for other property types


            AlfaClass tmpClass = ms.FindClassById(BaseReference.ClassId);
            if (tmpClass == null)
                return;
            // A property already listed is not added twice. A new entry starts with an empty
            // culture list, and this code sets neither text-changed flag.
            if (changedTrProps.Find(a => a.propName == aControl.PropertyName) == null)
            {
                AlfaProperty tmpProp = tmpClass.GlobalProperties.Find(aControl.PropertyName);
                if (tmpProp == null)//not class (global?) property
                    return;
                // All three conditions are needed: the property flag, the class's per-property
                // setting and instance translation enabled on the class.
                if (tmpProp.IsAutoTranslatable && tmpClass.IsPropertyAutoTranslatable(tmpProp.Name) && tmpClass.EnableInstanceTranslation)
                {
                    ChangedAutoTrProps tmpChanedProp = new ChangedAutoTrProps();
                    tmpChanedProp.propName = aControl.PropertyName;
                    tmpChanedProp.cultures = new List<int>();
                    changedTrProps.Add(tmpChanedProp);
                }
            }
        }

        /// <summary>
        /// Copies the editor's RefImage into the ALFA_URI instance referenced by the bound
        /// property. Only persistent, non-static reference properties typed ALFA_URI are handled.
        /// </summary>
        private void OnExitUrlControl(AlfaControl aControl)
        {
            AlfaInstance inst = GetActualInstance(baseReference);
            if (inst == null)
                return;

            var prop = inst.Class.GetProperty(aControl.PropertyName);

            if (prop == null || !prop.IsPersistent || prop.IsStatic || prop.Type != AlfaValueType.Reference
                || prop.TypeInfo.Count == 0 || prop.TypeInfo[0] != "ALFA_URI")
                return;

            AlfaRefImage refImage = aControl.RefImage;

            // An empty editor deletes the linked ALFA_URI instance and clears the property. With
            // no link there is nothing to do.
            if (refImage.Image == "")
            {
                if (!refImage.Reference.IsEmpty)
                {
                    ms.DeleteInstance(refImage.Reference);
                    inst.ClearValue(aControl.PropertyName, false);
                }

                return;
            }

            AlfaInstance aInst = null;

            // Without a link a new ALFA_URI instance is created. Otherwise the linked one is
            // fetched for update, and if that yields null nothing changes.
            if (refImage.Reference.IsEmpty)
            {
                AlfaClass cls = ms.FindClassByName("ALFA_URI");

                if (cls == null)
                    return;

                aInst = ms.CreateInstance(cls);
            }
            else
                aInst = GetInstanceForUpdate(refImage.Reference);

            if (aInst != null)
            {
                // Both values are cleared first, so text with only one part leaves no stale NAME.
                aInst.ClearValue("NAME", false);
                aInst.ClearValue("LINK", false);

                inst.PutValue(aControl.PropertyName, aInst.Reference);

                // The image text is split on '|': the first part goes to LINK and the second to
                // NAME. For example, "L|N" gives LINK L and NAME N, and any further parts are
                // ignored.
                AlfaStrArray parsValues = new AlfaStrArray(aControl.RefImage.Image, '|');

                if (parsValues.Count > 0)
                {
                    aInst.PutValue("LINK", parsValues[0]);
                }
                if (parsValues.Count > 1)
                {
                    aInst.PutValue("NAME", parsValues[1]);
                }
            }
        }

        /// <summary>
        /// Runs CheckControlFormat on each visible top-level control and returns every control it
        /// adds. An empty array means no format problem was found.
        /// </summary>
        public AlfaControlArray ValidateControlFormat()
        {
            errorState.Clear();

            AlfaControlArray badControls = new AlfaControlArray();

            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i].Visible)
                    CheckControlFormat(controls[i], badControls);
            }

            return badControls;
        }

        /// <summary>
        /// Presence checks run for all visible controls first. The per-control OnValidateControl
        /// methods run only when a code executor exists, and both passes add to the same array.
        /// </summary>
        public AlfaControlArray ValidateControls()
        {
            errorState.Clear();

            AlfaControlArray badControls = new AlfaControlArray();

            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i].Visible)
                    CheckControlPresence(controls[i], badControls);
            }

            if (!CodeExecutorDefined())
            {
                return badControls;
            }

            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i].Visible)
                    ValidateControl(controls[i], badControls);
            }

            return badControls;
        }

        /// <summary>
        /// Children are validated before their parent. errorState is cleared for each enabled,
        /// visible control, so after a pass it reflects only the last one run, and tmpArray is the
        /// record of every failure.
        /// </summary>
        public void ValidateControl(AlfaControl aControl, AlfaControlArray tmpArray)
        {
            if (BlockEventCalls)
            {
                return;
            }

            if (!AlfaControlArray.IsNullOrEmpty(aControl.Controls))
            {
                for (int i = 0; i < aControl.Controls.Count; i++)
                {
                    if (aControl.Controls[i].Visible)
                        ValidateControl(aControl.Controls[i], tmpArray);
                }
            }

            if (!aControl.Enabled || !aControl.Visible)
                return;

            errorState.Clear();

            AlfaMethod method = aControl.ControlDef.FindMethodByType("OnValidateControl");
            if ((method == null) || (method.MethodInfo == null))
            {
                return;
            }

            if (!CodeExecutorDefined())
            {
                return;
            }

            object[] arguments = new object[2];
            arguments[0] = this;
            arguments[1] = aControl;
            try
            {
                codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, arguments);
            }
            catch (Exception e)
            {
                ErrorState.Set(e, AppError.Error);
            }

            // Only an Error-severity state from this control's method adds the control.
            if (ErrorState.Error == AppError.Error)
            {
                tmpArray.Add(aControl);
            }
        }

        #endregion

        #endregion
    }
}
