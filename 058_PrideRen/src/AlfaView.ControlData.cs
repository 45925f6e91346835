/*
 * Fills and checks the data of a view's control tree. CheckControlPresence and CheckControlFormat
 * each recurse into visible children first, then skip a disabled or hidden control. For a failing
 * control they set an ErrorState message and add the control to the caller's array: one check
 * covers required values that are missing or undefined, the other covers email values in a bad
 * format. GetControlData walks down from the top-level controls and chooses a loader by the
 * control's type string to fill aControl.Data, rescanning embedded presentation objects, storing
 * context values and then visiting slave controls. RescanControlData does a similar dispatch to
 * refresh a loaded view, and GetHtmlByCulture picks per-culture HTML content.
 */
#region Using directives

using System;
using System.Net;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using NLog;

using AlfaCore;
using MibeNor;
using QuanoLix;
using ObdaLix;
#endregion

namespace PrideRen
{
    /// <summary>AlfaPresentation object representation of a view</summary>
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        /// <summary>Verifies whether all controls have value</summary>
        /// <param name="aControl">Source control</param>
        /// <param name="tmpArray">Output collection containing the results</param>
        public void CheckControlPresence(AlfaControl aControl, AlfaControlArray tmpArray)
        {
            //Recursive call
            if (!AlfaControlArray.IsNullOrEmpty(aControl.Controls))
                for (int i = 0; i < aControl.Controls.Count; i++)
                    if (aControl.Controls[i].Visible)
                        CheckControlPresence(aControl.Controls[i], tmpArray);

            // The children were already visited above, so a disabled container still has its
            // visible children checked; only the container's own value is skipped.
            if (!aControl.Enabled || !aControl.Visible) //disabled control do not check
                return;

            string propertyName = aControl.ControlDef.PropertyName;
            // Only controls bound to a property and marked PropPresence.Always are checked;
            // optional or unbound controls never produce a presence error.
            if (propertyName != "" //Processing only the control having propertyname
                && aControl.ControlDef.Presence == PropPresence.Always) //Processing attribute is required
            {
                // The value is read through ms for the reference GetViewReference returns for this
                // control, not always the view's base instance.
                AlfaReference refer = GetViewReference(aControl);
                AlfaValue val = ms.GetValue(refer, propertyName);
                // A null value gets a message with the caption unquoted, while a value that exists
                // but is undefined gets a quoted caption; both add the control to tmpArray.
                if (val == null)
                {
                    ErrorState.SetError(Tr.TranslateMM(aControl.ControlDef.Caption) + " " + Tr.Translate("must be defined"));
                    tmpArray.Add(aControl);
                }
                else if (!val.Defined())
                {
                    bool translatedMode = HasValueTranslations;
                    AlfaClass aClass = ms.FindClassById(refer.ClassId);
                    // For a translatable property on a class with instance translation enabled,
                    // the message says the value must be filled in the primary language.
                    if (HasValueTranslations && aClass != null && aClass.EnableInstanceTranslation && aClass.IsPropertyTranslatable(propertyName))
                    {
                        var maxCultureName = ms.MultiCultureManager.DefaultCulture.Name;
                        // The culture name is cut to the text after its first three characters,
                        // e.g. "en-US" becomes "US"; names of three characters or fewer are shown
                        // whole.
                        if (maxCultureName.Length > 3)
                            maxCultureName = maxCultureName.Substring(3);

                        ErrorState.SetError("'" + Tr.TranslateMM(aControl.ControlDef.Caption) + "' " + Tr.Translate("must be defined in primary language") + " (" + maxCultureName + ")");
                    }
                    else
                    {
                        ErrorState.SetError("'" + Tr.TranslateMM(aControl.ControlDef.Caption) + "' " + Tr.Translate("must be defined"));
                    }
                    tmpArray.Add(aControl);
                }
            }
        }
        /// <summary>Verifies whether all controls have correct value</summary>
        /// <param name="aControl">Source control</param>
        /// <param name="tmpArray">Output collection containing the results</param>
        public void CheckControlFormat(AlfaControl aControl, AlfaControlArray tmpArray)
        {
            // Any exception in this control's check is only logged at debug level, so a failure
            // here never stops the parent's loop over its other children.
            try
            {
                //Recursive call
                if (!AlfaControlArray.IsNullOrEmpty(aControl.Controls))
                    for (int i = 0; i < aControl.Controls.Count; i++)
                        if (aControl.Controls[i].Visible)
                            CheckControlFormat(aControl.Controls[i], tmpArray);

                if (!aControl.Enabled || !aControl.Visible) //disabled control do not check
                    return;
                string propertyName = aControl.ControlDef.PropertyName;
                // Unlike the presence check, the property is looked up on the class of the
                // control's view base instance, so controls whose view has no base instance are
                // not format-checked.
                if (!string.IsNullOrEmpty(propertyName) && aControl.View != null && aControl.View.BaseInstance != null) //Processing only the control having propertyname
                {
                    var prop = aControl.View.BaseInstance.Class.GlobalProperties.Find(propertyName);
                    if (prop != null && prop.Type == AlfaValueType.Email)
                    {
                        AlfaReference refer = aControl.View.BaseInstance.Reference;
                        AlfaEmailValue val = ms.GetValue(refer, propertyName) as AlfaEmailValue;
                        // Only defined email values are validated; an empty email is left to
                        // CheckControlPresence.
                        if (val != null && val.Defined()) //check format
                        {
                            var email = val.Datum;
                            try
                            {
                                // ValidateEMail reports a bad address by throwing, and the
                                // exception message is translated and shown after the control's
                                // caption.
                                SecurityUtils.ValidateEMail(email);
                            }
                            catch(Exception e)
                            {
                                ErrorState.SetError(Tr.TranslateMM(aControl.ControlDef.Caption) + ": " + Tr.Translate(e.Message));
                                tmpArray.Add(aControl);
                                // Returning ends only this control's check; its children were
                                // already checked before this point.
                                return;
                            }
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, exc.Message, exc);
            }
        }

        /// <summary>Rescans the data of all visible controls of the view</summary>
        public void DeepRescan()
        {
            // The rescan flag is set before the walk, and only visible top-level controls are
            // passed on; RescanControlData itself does not test Visible on nested children.
            bRescaned = true;
            //recursive control updates
            for (int i = 0; i < controls.Count; i++)
                if(controls[i].Visible)
                    RescanControlData(controls[i]);
        }

        /// <summary>Actualize control content if its BussinessObject has been rescanned</summary>
        /// <param name="aControl">Source control</param>
        public void RescanControlData(AlfaControl aControl)
        {
            // Dispatch is by the control's type string. Container types recurse into every child,
            // including hidden ones and ones with masters, unlike GetControlData. Types not listed
            // here keep their current Data.
            switch (aControl.Type)
            {
                case ObdaLixControlTypes.Tab:
                case ObdaLixControlTypes.Page:
                case ControlType.caPanel:
                case "TableLayoutPanel":
                case ControlType.caFlowPanel:
                case ControlType.caGroupBox:
                    if (!AlfaControlArray.IsNullOrEmpty(aControl.Controls))
                        for (int i = 0; i < aControl.Controls.Count; i++)
                            RescanControlData(aControl.Controls[i]);
                    break;
                case ObdaLixControlTypes.Html:
                    GetHtmlControlData(aControl);
                    break;
                case ControlType.caStaticText:
                case ControlType.caWidgetText:
                    GetStaticTextData(aControl);
                    break;
                case ControlType.caGvText:
                    // A caGvText control shows only its translated caption and is not bound to any
                    // value.
                    aControl.Data = Tr.TranslateMM(aControl.ControlDef.Caption);
                    break;
                case ControlType.caIcon:
                    GetIconControlData(aControl);
                    break;
                case 
                      ControlType.caValueControl:
                    GetValueControlData(aControl);
                    break;
                case ControlType.caEdit:
                case ControlType.caMemo:
                case ControlType.caEditableComboBox:
                case ControlType.caRadioGroup:
                case ControlType.caComboBox:
                case ControlType.caCheckBox:
                case ControlType.caEditSearch:
                case ControlType.caFileSelector:
                case ControlType.caRoleEditSearch:
                case ControlType.caCheckedListBox:
                case ControlType.caReorder:
                case ControlType.caListBox:
                case ControlType.caPicture:
                case ControlType.caCheckedReorder:
                case ControlType.caCheckedComboBox:
                case ControlType.caLifecycleEditor:
                case ControlType.caDDColorPicker:
                case ControlType.caWidgetPicture:
                    GetSimpleControlData(aControl);
                    break;
                case ObdaLixControlTypes.TableOfContent:
                    GetTableOfContentControlData(aControl);
                    break;
                case ObdaLixControlTypes.UserItem:
                case ControlType.caDataGrid:
                case ControlType.caSlider:
                case ControlType.caGanttDiagram:
                case ControlType.caPresentation:
                case ControlType.caAffinityMatrix:
                case ControlType.caDiagram:
                case ControlType.caDataSet:
                    if (aControl.PresentationObject != null)
                    {
                        // A slider with a blank Range is treated as a plain value control rather
                        // than as an embedded presentation object.
                        if (aControl.Type == ControlType.caSlider && string.IsNullOrEmpty(aControl.ControlDef.Range.Trim()))
                        {
                            GetSimpleControlData(aControl);
                            break;
                        }
                        // A normal embedded object is rescanned directly. An included view first
                        // has its external variables replaced using this view's cntxValueHash,
                        // which is set only for that call and then reset to null.
                        if (!aControl.IsIncludedView)  //If included view rescan manualy via interface else it isn't necesary 
                            aControl.PresentationObject.RescanObject();
                        else
                        {
                            if (aControl.PresentationObject.CreatorView != null) //Replace external variables
                            {
                                aControl.PresentationObject.CreatorView.ExternalValueHash = cntxValueHash;
                                aControl.PresentationObject.CreatorView.ReplaceExternalVars();
                                aControl.PresentationObject.CreatorView.ExternalValueHash = null;
                            }
                            aControl.PresentationObject.RescanObject();
                        }
                        // For these HTML-based sub types the refreshed markup is copied into Data;
                        // the cast requires the presentation object to be an AlfaPresentationHtml.
                        if (aControl.SubType == ObdaLixControlSubTypes.HtmlView || aControl.SubType == ObdaLixControlSubTypes.ObjectProfile
                            || aControl.SubType == ObdaLixControlSubTypes.VisioDiagram)
                        {
                            //Get refreshed HTML
                            aControl.Data = ((AlfaPresentationHtml)aControl.PresentationObject).GetHtmlData();
                        }

                    }
                    break;
            }
        }

        /// <summary>Actualize caption of view only</summary>
        public void RescanCaption()
        {
            // The caption is rebuilt only when the view has a base reference, and an empty image
            // text keeps the current caption.
            if (!baseReference.IsEmpty)
            {
                //Base reference exist
                string caption = CreateBaseRefImage(baseReference);
                if (caption != "")
                    Caption = caption;
            }
        }

        /// <summary>Rescans the object Properties.</summary>
        protected override void RescanInternal()
        {
            // Marks the view as rescanned, then reloads every control through the full
            // GetControlData path rather than RescanControlData.
            bRescaned = true;

            RescanControls();
        }

        /// <summary>Clear all rescan flags for view and all its controls (and their contained objects)</summary>
        public void ClearRescanFlag()
        {
            // Only the controls' flags are cleared here; the view's own bRescaned field is left as
            // it is.
            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].ClearRescanFlag();
            }
        }

        /// <summary>Finalizes the rendering and clears the flag of a modifications</summary>
        /// <remarks>This is called by the rendering engine after finish rendering of the view</remarks>
        public void AfterRender()
        {
            // Called after rendering so the next render starts with no control marked as changed.
            ClearRescanFlag();
        }

        /// <summary>Actualize control content if its BussinessObject has been rescanned</summary>
        public void RescanControls()
        {
            // The array is threaded through the recursion as the stack handed to
            // GetSlaveControlData.
            AlfaControlArray tmp = new AlfaControlArray();

            // The prefetch runs once for the top-level controls and baseReference before any
            // control is loaded.
            PrefetchIndicatorsAndRolesValues(controls);

            for (int i = 0; i < controls.Count; i++)
            {
                GetControlData(controls[i], tmp);
            }
        }

        protected void PrefetchIndicatorsAndRolesValues(AlfaControlArray tmp)
        {
            // Clearing first discards values gathered for an earlier base reference before the new
            // prefetch.
            _associatedObjectPropertiesService.Value.Clear();
            _associatedObjectPropertiesService.Value.PrefetchAssociatedPropertiesValues(tmp, baseReference);
        }

        /// <summary>
        /// Loads a single control and its subtree with a fresh stack; unlike RescanControls it does
        /// no prefetch.
        /// </summary>
        public void GetControlData(AlfaControl aControl)
        {
            AlfaControlArray tmp = new AlfaControlArray();

            GetControlData(aControl, tmp);
        }

        private void GetControlData(AlfaControl aControl, AlfaControlArray aStack)
        {
            // The cancellation token is checked at every recursive step, so a cancelled request
            // aborts the walk with OperationCanceledException; when ms is null the check is
            // skipped.
            this.ms?.CancelToken.ThrowIfCancellationRequested();
            // A hidden control is skipped with its whole subtree, and no context value is stored
            // for it and no slaves are loaded.
            if (!aControl.Visible)
                return;

            switch (aControl.Type)
            {
                case ObdaLixControlTypes.Tab:
                case ObdaLixControlTypes.Page:
                case ControlType.caPanel:
                case "TableLayoutPanel":
                case ControlType.caFlowPanel:
                case ControlType.caGroupBox:
                    if (!AlfaControlArray.IsNullOrEmpty(aControl.Controls))
                    {
                        for (int i = 0; i < aControl.Controls.Count; i++)
                        {
                            AlfaControl childControl = aControl.Controls[i];
                            // Of the pages, only the one matching CurrentPageId is loaded, unless
                            // the view is an editor in Categorized style, where every page is
                            // loaded. A child that has masters is skipped here and loaded later
                            // through its master's slave list.
                            if (childControl.Type == "Page")
                            {
                                if ((childControl.Id == aControl.CurrentPageId || (IsEditor && GetEditorRenderingOptions().RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.Categorized)) && childControl.Masters.Count == 0)
                                    GetControlData(childControl, aStack);
                            }
                            else if (childControl.Masters.Count == 0)
                                GetControlData(childControl, aStack);
                        }
                    }
                    break;

                case ObdaLixControlTypes.Html:
                    GetHtmlControlData(aControl);
                    break;

                case ControlType.caIcon:
                    GetIconControlData(aControl);
                    break;

                case ControlType.caStaticText:
                    GetStaticTextData(aControl);
                    // If GetStaticTextData leaves Data null or empty, the translated definition
                    // caption is used instead.
                    if (string.IsNullOrEmpty(aControl.Data))
                        aControl.Data = Tr.TranslateMM(aControl.ControlDef.Caption);
                    break;

                // Here widget text is loaded as a simple control, while RescanControlData sends it
                // through GetStaticTextData with its caption fallback.
                case ControlType.caWidgetText:
                    GetSimpleControlData(aControl);
                    break;

                case ControlType.caGvText:
                    aControl.Data = Tr.TranslateMM(aControl.ControlDef.Caption);
                    break;

                case ControlType.caValueControl:
                    GetValueControlData(aControl);
                    break;

                case ControlType.caEdit:
                case ControlType.caMemo:
                case ControlType.caEditableComboBox:
                case ControlType.caRadioGroup:
                case ControlType.caComboBox:
                case ControlType.caCheckBox:
                case ControlType.caTime:
                case ControlType.caFileSelector:
                case ControlType.caListBox:
                case ControlType.caPicture:
                case ControlType.caCheckedListBox:
                case ControlType.caReorder:
                case ControlType.caList:
                case ControlType.caCheckedComboBox:
                case ControlType.caLifecycleEditor:
                case ControlType.caCheckedReorder:
                case ControlType.caEventNotificationsBox:
                case ObdaLixControlTypes.eventNotificationCenter:
                case ControlType.caDataQualityFindingsControl:
                case ControlType.caDDColorPicker:
                case ControlType.caWidgetPicture:
                    GetSimpleControlData(aControl);
                    break;
                case ControlType.caUrlEditor:
                case ControlType.caEditSearch:
                case ControlType.caRoleEditSearch:
                    GetSimpleControlData(aControl);
                    break;

                case ObdaLixControlTypes.TableOfContent:
                    GetTableOfContentControlData(aControl);
                    break;

                case ObdaLixControlTypes.UserItem:
                case ControlType.caDataGrid:
                case ControlType.caSlider:
                case ControlType.caGanttDiagram:
                case ControlType.caPresentation:
                case ControlType.caDiagram:
                case ControlType.caDataSet:
                case ControlType.caAffinityMatrix:
                    // Presentation-view controls are initialized with this view before their
                    // PresentationObject is examined.
                    if (aControl.IsPresViewControl())
                        aControl.InitPresViewControl(this);

                    if (aControl.PresentationObject != null)
                    {
                        if (aControl.Type == ControlType.caSlider && string.IsNullOrEmpty(aControl.ControlDef.Range.Trim()))
                        {
                            GetSimpleControlData(aControl);
                            break;
                        }

                        // Adaptive card widgets are loaded as simple values and never rescanned as
                        // presentation objects.
                        if (aControl.IsAdaptiveCardWidgetControl())
                        {
                            GetSimpleControlData(aControl);
                            break;
                        }

                        // An included view gets its external variables replaced from cntxValueHash
                        // on every load, even when its object is already rescanned.
                        if (aControl.PresentationObject.IsIncludedView) //Replace external variables
                        {
                            aControl.PresentationObject.CreatorView.ExternalValueHash = cntxValueHash;
                            aControl.PresentationObject.CreatorView.ReplaceExternalVars();
                            aControl.PresentationObject.CreatorView.ExternalValueHash = null;
                        }

                        // Objects already rescanned are left alone, so a second pass over the same
                        // view does not rescan them again.
                        if (!aControl.PresentationObject.IsRescaned)
                        {
                            // When the embedded object has no base reference, contextArgs is tried
                            // as one; if parsing throws, the error is ignored and the reference
                            // stays empty.
                            if (!string.IsNullOrEmpty(contextArgs) && aControl.PresentationObject.BaseReference.IsEmpty)
                            {
                                try
                                {
                                    var temp = new AlfaReference(contextArgs);
                                    aControl.PresentationObject.SetBaseReference(temp);
                                }
                                catch { }
                            }

                            // CVShallRescan decides whether to rescan, and Data is refreshed only
                            // when the object produces HTML.
                            if (CVShallRescan(aControl.PresentationObject))
                            {
                                aControl.PresentationObject.RescanObject();
                                if (aControl.PresentationObject is AlfaPresentationHtml)
                                    aControl.Data = ((AlfaPresentationHtml)aControl.PresentationObject).GetHtmlData();
                            }
                        }
                    }
                    break;
            }

            // After the type-specific load, a defined context value of the control is stored under
            // the control's name; undefined or null values are not stored.
            AlfaValue val = GetContextValue(aControl);

            if (val != null && val.Defined())
            {
                PutCntxValue(aControl.Name, val);
            }

            // Slave controls are loaded after the master's context value has been stored.
            if (aControl.IsMaster)
            {
                for (int i = 0; i < aControl.SlaveControls.Count; i++)
                    GetSlaveControlData(aControl.SlaveControls[i], aStack);
            }

        }

        /// <summary>Set text control data from it's definition</summary>
        /// <param name="aControl">Concerned static text control</param>
        private void GetStaticTextData(AlfaControl aControl)
        {
            GetSimpleControlData(aControl);
            // Only an empty string falls back to the control's Caption; a null Data value is kept.
            if (aControl.Data == "")
                aControl.Data = aControl.Caption;
        }

        /// <summary>Set icon or table image on view</summary>
        /// <param name="aControl">Image control</param>
        private void GetIconControlData(AlfaControl aControl)
        {
            // Picture names get the sub type as a prefix, e.g. SubType "X" and Picture "pic.png"
            // give "X:pic.png"; an empty picture or sub type leaves the picture as it is.
            aControl.Data = aControl.ControlDef.Picture;
            if (!string.IsNullOrEmpty(aControl.Data) && !string.IsNullOrEmpty(aControl.ControlDef.SubType))
            {
                aControl.Data = aControl.ControlDef.SubType + ":" + aControl.Data;
            }
        }

        private void GetPictureControlData(AlfaControl aControl)
        {
            aControl.Data = aControl.ControlDef.Picture;
            if (!string.IsNullOrEmpty(aControl.Data) && !string.IsNullOrEmpty(aControl.ControlDef.SubType))
            {
                aControl.Data = aControl.ControlDef.SubType + ":" + aControl.Data;
            }
        }

        /// <summary>Set HTML control data according to control sub type</summary>
        /// <param name="aControl">Concerned HTML control</param>
        private void GetHtmlControlData(AlfaControl aControl)
        {
            // Errors and Data are cleared first, so every early return below leaves the control
            // with no data. The error control shows its raw HtmlSource.
            errorState.Clear();
            aControl.ClearData();
            if(aControl.Name == ErrorControlName)
            {
                aControl.Data = aControl.ControlDef.HtmlSource;
                return;
            }

            // An OnGetControlData method is run by the code executor with this view and the
            // control as arguments, and its exceptions go into ErrorState. If event calls are
            // blocked or there is no executor, the method returns here with Data empty. Data set
            // by the method can be replaced by the steps below.
            AlfaMethod method = aControl.ControlDef.FindMethodByType(AlfaEvents.aeOnGetControlData);
            if (method != null)
            {
                if (BlockEventCalls)
                    return;

                if (method.MethodInfo != null)
                {
                    if (!CodeExecutorDefined())
                        return;

                    object[] args = new object[2];
                    args[0] = this;
                    args[1] = aControl;
                    try
                    {
                        codeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, args, null);
                    }
                    catch(Exception e)
                    {
                        ErrorState.Set(e);
                    }
                }
            }

            // Any non-empty sub type is handled by this switch and then returns; an unlisted sub
            // type keeps whatever the event method set.
            if (aControl.SubType != "")
            {
                switch (aControl.SubType)
                {
                    case ObdaLixControlSubTypes.EmbeddedHtml:
                        if (aControl.Source == "")
                            return;

                        AlfaNameValueCollection aParams = new AlfaNameValueCollection();
                        AlfaReference refer = GetViewReference(aControl);
                        if(!refer.IsEmpty)
                        {
                            // The control's reference, in SQL string form, is passed to the HTML
                            // as the @BASE parameter; an empty reference passes no parameters.
                            aParams["@BASE"] = refer.ToSqlString();
                        }
                        // Navigation inside the embedded HTML is disallowed only for widget views.
                        bool bAllowNavigation = viewType != AlfaViewType.Widget; //bypass
                        aControl.Data = GetHtmlByCulture(aControl.Source, ms.MMCulture, aParams, bAllowNavigation);

                        break;

                    case ObdaLixControlSubTypes.Url:
                        if (aControl.Source == "")
                            return;
                        aControl.Data = aControl.Source;
                        break;

                    case ObdaLixControlSubTypes.IDocument:
                        if (aControl.Source == "")
                            return;
                        AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "PATH", "");
                        // Single quotes are doubled for the SQL literal, e.g. a path a'b becomes
                        // PATH = 'a''b'.
                        sql.Where = "PATH = '" + aControl.Source.Replace("'", "''") + "'";
                        AlfaDataSet ds = ms.GetDataSet(sql);
                        // The first matching document is downloaded into memory and read as text
                        // from its start. Errors are only logged, leaving Data empty, and the
                        // stream is always closed.
                        if (ds.Count != 0)
                        {
                            MemoryStream stream = new MemoryStream();
                            try
                            {
                                DocNodeInfo info = ms.DocManager.GetNodeInfoFromRef(ds[0].Reference);
                                ms.DocManager.DownloadDocument(info, stream);
                                stream.Position = 0;
                                var reader = new StreamReader(stream);
                                aControl.Data = reader.ReadToEnd();
                            }
                            catch (Exception exc)
                            {
                                LogHelper.WriteDebug(LogSubjects.Presentation, exc.Message, exc);
                            }
                            finally
                            {
                                stream.Close();
                            }
                        }
                        break;
                    case ObdaLixControlSubTypes.SolutionDocument:
                        if (aControl.Source == "")
                            return;
                        string helpPath = AlfaHelpManager.GetHelpPath(ms, false);
                        // An empty help path gives a fixed message; otherwise Source is appended
                        // straight to the help path.
                        if (helpPath == "")
                        {
                            aControl.Data = "Help/Web Server has not been found.";
                            return;
                        }
                        aControl.Data = helpPath + aControl.Source;
                        break;
                }
                return;
            }

            string link = aControl.Source;
            // With no sub type, Source is parsed as a view link. ParseViewLink returns the link's
            // view type and leaves the remaining link text in link. Other link types leave Data
            // empty.
            AlfaViewType linkViewType = AlfaObjectDef.ParseViewLink(ref link);

            switch (linkViewType)
            {
                case AlfaViewType.vtHtml:
                    aControl.Data = link;
                    break;
                case AlfaViewType.IDocument:
                    AlfaSql sql1 = new AlfaSql("ALFA_IDOCUMENT", "PATH", "");
                    // Same lookup as the IDocument sub type, but keyed by the parsed link text
                    // instead of Source.
                    sql1.Where = "PATH = '" + link.Replace("'", "''") + "'";
                    AlfaDataSet ds1 = ms.GetDataSet(sql1);
                    if (ds1.Count != 0)
                    {
                       MemoryStream stream = new MemoryStream();
                        try
                        {
                            DocNodeInfo info = ms.DocManager.GetNodeInfoFromRef(ds1[0].Reference);
                            ms.DocManager.DownloadDocument(info, stream);
                            stream.Position = 0;
                            var reader = new StreamReader(stream);
                            aControl.Data = reader.ReadToEnd();
                        }
                        catch (Exception exc)
                        {
                            LogHelper.WriteDebug(LogSubjects.Presentation, exc.Message, exc);
                        }
                        finally
                        {
                            stream.Close();
                        }

                    }
                    break;
                case AlfaViewType.SolutionDocument:
                    // The parsed link is appended to the help path, or the fixed message is shown
                    // when no help path is found.
                    string helpPath = AlfaHelpManager.GetHelpPath(ms, false);
                    if (helpPath == "")
                    {
                        aControl.Data = "Help/Web Server has not been found.";
                        return;
                    }
                    aControl.Data = helpPath + link;
                    break;
            }
        }

        /// <summary>
        /// Returns the content for one culture: XHTML input is rendered through AlfaXHtmlDocument,
        /// and other input is cut from the first pair of tags named after the culture number.
        /// </summary>
        public string GetHtmlByCulture(string aHtml, int aCulture, AlfaNameValueCollection aParams, bool bAllowNavigation)
        {
            // Input is treated as XHTML when it starts with a DOCTYPE or an <xhtml> tag, ignoring
            // case. A parse failure returns a small HTML page with the HTML-encoded error text
            // instead of throwing.
            if (aHtml.StartsWith("<!DOCTYPE ", StringComparison.InvariantCultureIgnoreCase) || aHtml.StartsWith("<xhtml>", StringComparison.InvariantCultureIgnoreCase))
            {
                AlfaXHtmlDocument htmlDoc = new AlfaXHtmlDocument(ms);
                htmlDoc.AllowNavigation = bAllowNavigation;
                htmlDoc.TmpPath = AlfaRunTimeEnv.TmpRelativePath;
                try
                {
                    htmlDoc.ReadFromString(aHtml);
                }
                catch (Exception e)
                {
                    return "<html><body>" + System.Net.WebUtility.HtmlEncode(Tr.Translate("Error reading XHTML")) + "<br/>" + System.Net.WebUtility.HtmlEncode(e.Message) + "</body></html>";
                }
                string result = htmlDoc.GetHtmlByCulture(aCulture, aParams);

                try
                {
                    // Files the document refers to are downloaded to the temp folder; a failure is
                    // only logged, and the rendered result is still returned.
                    htmlDoc.DownloadTempFiles(AlfaRunTimeEnv.TmpPhysicalPath, this);
                }
                catch (Exception exc)
                {
                    LogHelper.WriteDebug(LogSubjects.Presentation, exc.Message, exc);
                }

                // An empty rendering falls back to the unchanged input.
                if (string.IsNullOrEmpty(result))
                {
                    return aHtml;
                }
                return result;
            }

            // Tags are built from the culture number. For aCulture 1033 and "a<1033>Hi</1033>b",
            // startPath is 1 plus the tag length 6, giving 7; endPath is 9; the result is "Hi".
            string hPath = "<" + aCulture.ToString() + ">";
            string tPath = "</" + aCulture.ToString() + ">";
            int startPath = aHtml.IndexOf(hPath);
            int endPath = aHtml.IndexOf(tPath);

            // If either tag is missing, or the first closing tag comes before the first opening
            // tag, the whole input is returned unchanged.
            if (startPath == -1 || endPath == -1 || endPath <= startPath)
            {
                return aHtml;
            }
            startPath += hPath.Length;
            return aHtml.Substring(startPath, endPath - startPath);
        }
    }
}
