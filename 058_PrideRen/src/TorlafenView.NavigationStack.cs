/*
 * Produces display text for model references, swaps the view's content for guide pages and error
 * pages, and keeps navigation state for the view. GetBaseRefImage builds a caption for a
 * referenced instance, either from a format string and a one-row data set or from the class's
 * image properties. CreateGuideView and RestoreFromState both dispose the current content, reset
 * the view's fields and rebuild through SetViewDef and the init calls; the first does this for a
 * guide HTML page, the second from a saved AlfaViewState popped from or found on the stack. The
 * remaining members search the control tree for presentation objects, settings, summaries and
 * design-time diagnostics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PrideRen
{
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        #region static Members 

        /// <summary>
        /// Returns "" for an empty reference, an unknown class, a class without a table, the class
        /// named UserGlobalData or an unresolved instance. With a format string, which is passed in
        /// or taken from the solution for the class-and-stereotype name, the result is the template
        /// filled from one data row. Without one, it is the class's image property values joined by
        /// spaces. Any exception in the format-string path is logged at debug level and gives "".
        /// </summary>
        public static string GetBaseRefImage(AlfaCore.AlfaModelSource ms, QuanoLix.AlfaReference aBaseRef, string aFormatStr,
             string aFormatSql, bool bWithClassName)
        {
            if (aBaseRef.IsEmpty)
            {
                return "";
            }

            AlfaCore.AlfaClass class1 = ms.FindClassById(aBaseRef.ClassId);
            // The class-name test ignores case, so "userglobaldata" is excluded as well.
            if (class1 == null || !class1.HasTable || class1.Name.Equals("UserGlobalData", StringComparison.InvariantCultureIgnoreCase))
            {
                return "";
            }

            AlfaCore.AlfaInstance actualInstance = ms.GetActualInstance(aBaseRef);
            if (actualInstance == null)
            {
                return "";
            }
            string instanceClassName = actualInstance.ClassAndStereotypeName;
            // An empty aFormatStr is replaced by the solution's format string for the actual
            // instance's class and stereotype, so the caller's empty value means "use the class
            // default".
            if (aFormatStr == "")
            {
                aFormatStr = ms.Solution.GetClassFormatString(instanceClassName);
            }

            if (aFormatStr != "")
            {
                // The format string is split by AlfaStrArray.Set. Part 0 is read below as a
                // comma-separated list of property names, and part 1, if present, is the display
                // template.
                QuanoLix.AlfaStrArray formatStrs = new QuanoLix.AlfaStrArray();
                formatStrs.Set(aFormatStr);

                if (formatStrs.Count == 0)
                    return "";

                string formatImage;
                int i;

                try
                {
                    formatImage = "";
                    // With only one part there is no template, and formatImage stays "" unless the
                    // data set fills it.
                    if (formatStrs.Count > 1)
                    {
                        formatImage = formatStrs[1];
                        formatImage = AlfaCore.Tr.TranslateMM(formatImage);
                    }

                    AlfaCore.AlfaDataSet dataSet = null;

                    if (aFormatSql != "")
                    {

                        // A non-empty SQL string is parametrized against aBaseRef, and its result
                        // set replaces the hand-built row. The property list in part 0 is then not
                        // used.
                        aFormatSql = AlfaCore.AlfaSql.GetParametrizedSql(ms, aFormatSql, aBaseRef, QuanoLix.AlfaReference.Empty, null);
                        dataSet = ms.GetDataSet(aFormatSql);
                    }
                    else
                    {
                        // Builds a one-row data set with one string column per listed property.
                        // Column i holds the value of propertieNames[i], so GetFormatImage can
                        // match template fields to columns by name.
                        QuanoLix.AlfaStrArray propertieNames = new(formatStrs[0], ',');

                        dataSet = new AlfaCore.AlfaDataSet();
                        for (i = 0; i < propertieNames.Count; i++)
                        {
                            dataSet.AddColumn(propertieNames[i], QuanoLix.AlfaValueType.String, false);
                        }
                        dataSet.AddEmptyRow();
                        // A null or empty value leaves its cell as the empty row created it, so
                        // missing properties render as blanks instead of failing.
                        for (i = 0; i < propertieNames.Count; i++)
                        {
                            AlfaCore.AlfaValue v;
                            v = ms.GetValue(actualInstance, propertieNames[i]);
                            if (!AlfaCore.AlfaValue.IsNullOrEmpty(v))
                            {
                                // For the "Stereotype" property the raw value is replaced by the
                                // translated caption of the matching stereotype. continue skips
                                // the generic copy below. A stereotype with an empty caption, or
                                // one not found, falls through and stores the raw value.
                                if (propertieNames[i].Equals("Stereotype"))
                                {
                                    AlfaCore.AlfaStereotype stereotype = actualInstance.Class.Stereotypes.Find((string)v.Datum);
                                    if (stereotype is not null)
                                    {
                                        if (stereotype.Caption != "")
                                        {
                                            dataSet[0][i].Set(AlfaCore.Tr.TranslateMM(stereotype.Caption));
                                            continue;
                                        }
                                    }
                                }
                                // The cell gets a copy of the value. For properties marked
                                // translatable, TranslatedDatum additionally carries the
                                // translated text of the value.
                                dataSet[0][i].Set(v.GetCopy());
                                if (actualInstance.Class is not null)
                                {
                                    AlfaCore.AlfaProperty propertie = actualInstance.Class.GetProperty(propertieNames[i]);
                                    if (propertie is not null && propertie.IsTranslatableMM)
                                    {
                                        dataSet[0][i].TranslatedDatum = AlfaCore.Tr.TranslateMM(v.ToString());
                                    }
                                }
                            }
                        }

                    }
                    // If the data set is null or empty, the translated template, or "", is
                    // returned unfilled. Otherwise row 0 is formatted with the template and
                    // trimmed.
                    if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(dataSet))
                    {
                        formatImage = dataSet.GetFormatImage(0, dataSet.Columns, formatImage);
                        formatImage = formatImage.Trim();
                    }
                    return formatImage;

                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
                    return "";
                }
            }
            else
            {
                // Path without any format string: the class's configured image properties,
                // comma-separated, supply the values to show.
                QuanoLix.AlfaStrArray propertieNames = new QuanoLix.AlfaStrArray(ms.Solution.GetClassImageProperties(instanceClassName), ',');

                // classImage starts as the translated class caption and is replaced by the
                // stereotype caption when the instance's Stereotype value names a stereotype with
                // a non-empty caption. It is used only as the fallback label for an empty ID
                // below.
                string classImage = AlfaCore.Tr.TranslateMM(actualInstance.Class.Caption);
                AlfaCore.AlfaStrValue stereotype = actualInstance.GetStrValue("Stereotype");
                if (!AlfaCore.AlfaValue.IsNullOrEmpty(stereotype))
                {
                    AlfaCore.AlfaStereotype stereotype1 = actualInstance.Class.Stereotypes.Find(stereotype.Datum);
                    if (stereotype1 is not null)
                    {
                        if (stereotype1.Caption != "")
                        {
                            classImage = AlfaCore.Tr.TranslateMM(stereotype1.Caption);
                        }
                    }
                }

                // Values are joined with single spaces, and null or empty values are skipped so no
                // double spaces appear. For example, properties "Name,City" with values "Ivanov"
                // and "" give "Ivanov".
                if (bWithClassName)
                {
                    string img = "";
                    for (int i = 0; i < propertieNames.Count; i++)
                    {
                        AlfaCore.AlfaValue v = actualInstance.GetValue(propertieNames[i]);
                        if (!AlfaCore.AlfaValue.IsNullOrEmpty(v))
                        {
                            if (img != "")
                            {
                                img = img + " ";
                            }

                            img = img + v.ToTranslatedString();
                        }
                    }

                    // Add the ID if not in the test above?
                    if (actualInstance.Class.HasProperty("ID") && !(propertieNames.Contains("ID")))
                    {
                        // If the class has an ID property that is not already in the list, the
                        // text is prefixed with the ID, or with classImage when the ID is empty.
                        // For example, ID "A-7" and image "Ivanov" give "A-7: Ivanov".
                        string id = ((AlfaCore.AlfaStrValue)actualInstance.GetStrValue("ID")).ToString();
                        if (string.IsNullOrEmpty(id))
                            id = classImage;
                        return id + ": " + img;
                    }
                    return img;
                }
                else
                {
                    // Without bWithClassName only the joined property values are returned, with no
                    // ID or class prefix.
                    string img = "";
                    for (int i = 0; i < propertieNames.Count; i++)
                    {
                        AlfaCore.AlfaValue v = actualInstance.GetValue(propertieNames[i]);
                        if (!AlfaCore.AlfaValue.IsNullOrEmpty(v))
                        {
                            if (img != "")
                            {
                                img = img + " ";
                            }

                            img = img + v.ToTranslatedString();
                        }
                    }
                    return img;
                }
            }
        }

        #endregion


        /// <summary>
        /// Создание HTML представления из файла
        /// </summary>
        public void CreateGuideView(string aFileName)
        {
            // The local viewDef shadows the field. this.viewDef is read before SetViewDef replaces
            // it, so the guide view keeps the current RunTimeId and derives its name from it.
            QuanoLix.AlfaViewDef viewDef = new();

            viewDef.RunTimeId = this.viewDef.RunTimeId;
            viewDef.Name = "GuideView_" + viewDef.RunTimeId;

            // The single control is an HtmlView that fills the view and loads aFileName through
            // the "Url:" source prefix.
            QuanoLix.AlfaControlDef contrDef = new();
            contrDef.Name = viewDef.Name + "_Html";
            contrDef.Type = "Presentation";
            contrDef.SubType = "HtmlView";
            contrDef.Dock = "Fill";
            contrDef.TabIndex = 0;
            contrDef.Source = "Url:" + aFileName;
            viewDef.Controls.Add(contrDef);

            // Current content is disposed before the new definition is applied. The header is
            // turned off for guide pages.
            Dispose();

            bHasHeader = false;
            SetViewDef(viewDef);

            // A fresh "View" globals level is created from the current one before Init runs. Base
            // reference, context and stereotype are cleared because a guide page is not bound to
            // an instance.
            globals = globals.CreateNext("View");

            baseReference = QuanoLix.AlfaReference.Empty;
            originalBaseRef = QuanoLix.AlfaReference.Empty;
            contextInstance = null;
            stereotypeName = "";
            viewType = QuanoLix.AlfaViewType.GuidePage;
            Init();

            // The title is read from the HTML file only in run-time mode.
            if (AlfaCore.AlfaRunTimeEnv.AlfaMode == AlfaCore.AlfaMode.RunTime)
            {
                GetGuidePageTitle(aFileName);
            }
        }
        /// <summary>
        /// Форматирование заголовка Guide страницы
        /// </summary>
        public void GetGuidePageTitle(string aFileName)
        {
            // Without a model source or a current user profile the caption is left unchanged.
            if (ms is null)
                return;
            if (ms.User.CurrentProfile is null)
                return;
            // Any query string is cut off, and only the file name is kept. The file is then looked
            // up under the solution guide directory in a subfolder named after the current MM
            // culture. If that localized file does not exist, the caption is not changed.
            int tst = aFileName.IndexOf("?");
            if (tst >= 0)
                aFileName = aFileName.Substring(0, tst);
            FileInfo fi = new(aFileName);

            string fileArgs = AlfaCore.AlfaRunTimeEnv.PhysicalSolutionGuideDir + ms.MMCulture.ToString() + @"\" + fi.Name;
            fi = new FileInfo(fileArgs);
            if (!fi.Exists)
                return;

            string text = "";
            StreamReader? sr = null;

            try
            {
                sr = File.OpenText(fileArgs);
                string? line;
                const string startTitle = "<title>";
                const string endTitle = "</title>";

                // Scans line by line for the first "<title>", ignoring case, then collects text up
                // to "</title>". The title may span several lines, and those lines are
                // concatenated without a separator. For example, "<title>Start" followed by
                // "Page</title>" gives "StartPage".
                bool bFind = false;
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();

                    if (bFind)
                    {
                        int start = 0;
                        int pos = line.IndexOf(endTitle, StringComparison.InvariantCultureIgnoreCase);
                        int end = pos < 0 ? line.Length : pos;

                        text += line.Substring(start, end - start);

                        if (pos >= 0)
                            break;
                    }
                    else
                    {
                        // Before the start tag is found, each line is searched for it. The
                        // collected text starts just after the tag and ends at the closing tag on
                        // the same line, or at the end of that line.
                        int start = line.IndexOf(startTitle, StringComparison.InvariantCultureIgnoreCase);
                        if (start >= 0)
                        {
                            bFind = true;
                            start += startTitle.Length;
                            int pos = line.IndexOf(endTitle, StringComparison.InvariantCultureIgnoreCase);
                            int end = pos < 0 ? line.Length : pos;
                            text += line.Substring(start, end - start);

                            if (pos >= 0)
                                break;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
            }
            finally
            {
                if (sr != null)
                    sr.Close();
                // The caption is applied in finally, so text gathered before a read error is still
                // used. An empty result leaves both RunTimeCaption and Caption unchanged.
                if (text != "")
                {
                    this.RunTimeCaption = text;
                    this.Caption = text;
                }
            }

        }

        /// <summary>
        /// Navigation strings are split on '&amp;', and the button id is the first part. For
        /// example, "Open&amp;Id=7" gives "Open". An input that yields no parts gives "".
        /// </summary>
        protected string GetButtonIdFromNavigationString(string arg)
        {
            string result;
            QuanoLix.AlfaStrArray list = new QuanoLix.AlfaStrArray(arg, '&');
            result = "";
            if (list.Count > 0)
            {
                result = list[0];
            }
            return result;
        }

        /// <summary>
        /// The context arguments are only the second '&amp;'-separated part. For
        /// "Open&amp;Id=7&amp;Mode=1" the result is "Id=7" and any later parts are dropped. A
        /// string with no '&amp;' gives "".
        /// </summary>
        protected string GetContextArgsFromNavigationString(string arg)
        {
            string result;
            QuanoLix.AlfaStrArray list = new QuanoLix.AlfaStrArray(arg, '&');
            result = "";
            if (list.Count > 1)
            {
                result = list[1];
            }
            return result;
        }


        /// <summary>
        /// Rebuilds this view in place from a saved state. The current content is disposed, the
        /// stored fields are copied back, and the definition is reapplied and reinitialized. After
        /// the rebuild, the saved control settings and the current control are reinstated.
        /// </summary>
        private void RestoreFromState(AlfaViewState aState)
        {
            bViewChanged = true;

            Dispose();

            webData.Clear();

            bShowMode = aState.IsShowMode;
            navigator = aState.Navigator;
            bShowTabNavigator = aState.ShowTabNavigator;
            bHasHeader = aState.HasHeader;
            viewType = aState.ViewType;
            globals = aState.Globals;
            localVars.Set(aState.LocalVars);
            baseReference = aState.BaseReference;
            originalBaseRef = aState.OriginalBaseRef;
            this.Caption = aState.Caption;
            subCaption = aState.SubCaption;
            stereotypeName = aState.StereotypeName;
            formatStr = aState.FormatString;
            comments = aState.Comments;
            helpFile = aState.HelpFile;
            contextArgs = aState.ContextArgs;
            localViewScheme = aState.LocalViewScheme;
            testMode = aState.TestMode;
            this.staticHeaderHtml = aState.StaticHeaderHtml;
            // tabDataSet is nulled so that the later GetTabDataSet call fetches it again instead
            // of returning the cached set of the previous view.
            tabDataSet = null;
            explorer = aState.Explorer;
            wizardStep = aState.WizardStep;
            workflowStep = aState.WorkflowStep;
            creationInfo = new ViewCreationInfo(aState.CreationInfo);

            try
            {
                // The state's view scheme is made current before its definition is applied. id is
                // taken from the state after SetViewDef, so the stored id is the one left in
                // place.
                ms.Solution.SetCurrentViewScheme(aState.ViewScheme);
                SetViewDef(aState.ViewDef);
                id = aState.Id;

                SetRightsMode();

                // buildState is Restore for the whole rebuild and is reset to Normal in finally,
                // even if initialization throws.
                buildState = AlfaViewBuildState.Restore;
                cntxValueHash.Clear();
                // The context value hash is cleared and then replaced with the saved one before
                // initialization reads it.
                ContextValueHash = aState.ContextValueHash;
                // The tab data set has to exist before RestoreBaseRefFromState, which selects the
                // saved reference in it.
                GetTabDataSet();
                RestoreBaseRefFromState(aState);
                InitWithoutGetData(aState.ContextInstance);
                // Setting RestoreSettings pushes the flag to the controls. Each saved settings
                // object is then routed by SetRunTimeSettings, and CompleteInit runs with the flag
                // still on. The flag is cleared in finally.
                RestoreSettings = true;
                for (int i = 0; i < aState.Settings.Count; i++)
                {
                    PORunTimeSettings runTimeSettings = (PORunTimeSettings)aState.Settings[i];
                    this.SetRunTimeSettings(runTimeSettings);
                }
                CompleteInit();
            }
            finally
            {
                buildState = AlfaViewBuildState.Normal;
                RestoreSettings = false;
            }
            // The current control is looked up by name after the rebuild because the control
            // objects are recreated. An empty name leaves curControl unchanged.
            if (aState.CurrentControl != "")
            {
                curControl = FindControlByName(aState.CurrentControl);
            }
        }

        /// <summary>
        /// Only acts when a non-empty tab data set exists. Otherwise baseReference keeps the value
        /// copied from the state.
        /// </summary>
        private void RestoreBaseRefFromState(AlfaViewState aState)
        {
            if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(TabDataSet))
            {
                // The saved reference is reselected when it is still among the rows. If it has
                // gone, row 0 is selected and becomes the base reference.
                if (!aState.BaseReference.IsEmpty)
                {
                    tabDataSet.ClearSelect();
                    if (tabDataSet.Rows.Contains(aState.BaseReference))
                    {
                        tabDataSet.Select(aState.BaseReference, true);
                        baseReference = aState.BaseReference;
                    }
                    else
                    {
                        tabDataSet.Select(0, true);
                        baseReference = tabDataSet[0].Reference;
                    }
                }
                else
                {
                    // An empty saved reference falls back to row 0 without changing the selection.
                    baseReference = tabDataSet[0].Reference;
                }
            }
        }

        /// <summary>
        /// Each enumerated item is inserted at index 0, so the returned list is in the reverse of
        /// the stack's enumeration order. GetFirstRunTimeSettings reads element 0 of this list.
        /// </summary>
        public System.Collections.ArrayList GetStackObjects()
        {
            System.Collections.ArrayList tmp = new System.Collections.ArrayList();
            IEnumerator enumr = stack.GetEnumerator();
            while (enumr.MoveNext())
            {
                tmp.Insert(0, enumr.Current);
            }
            return tmp;
        }


        /// <summary>
        /// A non-empty static header from the state or definition takes precedence. Otherwise the
        /// header is produced by OnGetHeaderMethod.
        /// </summary>
        public string GetHeaderHtml()
        {
            if (staticHeaderHtml != "")
            {
                return staticHeaderHtml;
            }
            else
            {
                return OnGetHeaderMethod();
            }
        }

        /// <summary>
        /// The writer encodes as UTF-8 over the caller's stream. Disposing the writer would also
        /// close that stream, so the writer is only flushed where it is used.
        /// </summary>
        private static TextWriter CreateHtmlWriter(System.IO.Stream aStream)
        {

            StreamWriter result =
              new StreamWriter(aStream, System.Text.Encoding.UTF8);
            return result;
        }

        /// <summary>
        /// Scans child objects from the end and returns the last one that is an AlfaView, or null
        /// when there is none.
        /// </summary>
        public AlfaView GetLastChildView()
        {
            PresentationObjectArray tmp = new PresentationObjectArray();
            GetChildObjects(tmp);
            for (int i = tmp.Count - 1; i >= 0; i--)
            {
                if (tmp[i] is AlfaView)
                {
                    return (AlfaView)tmp[i];
                }
            }
            return null;
        }

        /// <summary>
        /// With an empty stack this is the view's own current settings. Otherwise it is the
        /// Settings of element 0 of GetStackObjects, which is the last state the stack enumerator
        /// yields.
        /// </summary>
        internal System.Collections.ArrayList GetFirstRunTimeSettings()
        {
            if (stack.Count == 0)
            {
                return GetRunTimeSettings();
            }
            else
            {
                return ((AlfaViewState)GetStackObjects()[0]).Settings;
            }
        }

        /// <summary>
        /// The view's own settings come first, if set. Each top-level control then appends its
        /// settings to the same list in control order.
        /// </summary>
        internal System.Collections.ArrayList GetRunTimeSettings()
        {
            System.Collections.ArrayList tmp = new System.Collections.ArrayList();
            if (runTimeSettings is not null)
            {
                tmp.Add(runTimeSettings);
            }
            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].GetRunTimeSettings(tmp);
            }

            return tmp;
        }

        /// <summary>
        /// Searches all controls, not only the top level, and returns the first presentation object
        /// that is an AlfaPresentationExplorer, or null.
        /// </summary>
        public AlfaPresentationExplorer GetFirstExplorer()
        {
            AlfaPresentationExplorer result;
            int i;
            AlfaControlArray controls;
            controls = GetAllControls();
            for (i = 0; i < controls.Count; i++)
            {
                if (controls[i].PresentationObject != null &&
                 controls[i].PresentationObject is AlfaPresentationExplorer)
                {
                    result = (AlfaPresentationExplorer)
                        controls[i].PresentationObject;
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Prefers the first presentation object that is a toolbar provider for the CA item and
        /// stops there. If none is found, the first non-null presentation object in traversal order
        /// is returned.
        /// </summary>
        public AlfaPresentationObject GetFirstPresentationObject()
        {
            AlfaPresentationObject result;
            result = null;
            foreach (AlfaControl control in TraverseControls())
            {
                if (control.PresentationObject != null)
                {
                    if (control.PresentationObject.ToolbarProviderForCAItem)
                    {
                        result = control.PresentationObject;
                        break;
                    }
                    else if (result == null)
                    {
                        result = control.PresentationObject;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Asks each top-level control in order and returns the first non-null data set. The same
        /// first-match pattern is used by the three finders below.
        /// </summary>
        public AlfaCore.AlfaDataSet GetFirstDataSet()
        {
            AlfaCore.AlfaDataSet result;
            int i;
            for (i = 0; i < controls.Count; i++)
            {
                result = controls[i].GetFirstDataSet();
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        public AlfaPresentationDataSet GetFirstDataSetPresentationObject()
        {
            AlfaPresentationDataSet result;
            int i;
            for (i = 0; i < controls.Count; i++)
            {
                result = controls[i].GetFirstDataSetPresentationObject();
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        public AlfaPresentationBusinessGraphics
         GetFirstBusinessGraphicsPresentationObject()
        {
            AlfaPresentationBusinessGraphics result;
            int i;
            for (i = 0; i < controls.Count; i++)
            {
                result = controls[i].GetFirstBusinessGraphicsPresentationObject();
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        public AlfaPresentationHtml GetFirstHtmlPresentationObject()
        {
            AlfaPresentationHtml result;
            int i;
            for (i = 0; i < controls.Count; i++)
            {
                result = controls[i].GetFirstHtmlPresentationObject();
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches all controls and returns the first selector presentation object, or null.
        /// </summary>
        public AlfaPresentationSelector GetPresentationSelector()
        {
            AlfaPresentationSelector result;
            int i;
            AlfaControlArray controls;
            AlfaControl control;
            controls = GetAllControls();
            for (i = 0; i < controls.Count; i++)
            {
                control = controls[i];
                if (control.PresentationObject is
                 AlfaPresentationSelector)
                {
                    result = ((AlfaPresentationSelector)
                     control.PresentationObject);
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the first HTML presentation object found among the top-level controls is
        /// considered. If its RunTimeSettings is null the loop stops and the argument is not stored
        /// anywhere.
        /// </summary>
        public void SaveNavigateBackArg(string aNavigateBackArg)
        {
            int i;
            for (i = 0; i < controls.Count; i++)
            {
                AlfaPresentationHtml control =
                 controls[i].GetFirstHtmlPresentationObject();
                if (control != null)
                {
                    if (control.RunTimeSettings == null)
                    {
                        break;
                    }
                    control.RunTimeSettings.NavigateBackArg = aNavigateBackArg;
                    return;
                } 
            }
        }

        /// <summary>
        /// Settings whose Name equals this view's id are kept by the view itself. Any other
        /// settings are passed to every top-level control, not only to one.
        /// </summary>
        public void SetRunTimeSettings(PORunTimeSettings aSettings)
        {
            if (aSettings.Name.Equals(this.id))
            {
                runTimeSettings = aSettings;
            }
            else
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    this.controls[i].SetRunTimeSettings(aSettings);
                }
            }
        }


        /// <summary>
        /// Признак того, что нужно восстанавливать 
        /// свойства визуальных объектов при построении GUI
        /// </summary>
        public override bool RestoreSettings
        {
            get
            {
                return bRestoreSettings;
            }
            // The value goes to base.RestoreSettings and is then copied to each top-level control,
            // so one assignment sets the flag across the view.
            set
            {
                base.RestoreSettings = value;

                if (!AlfaControlArray.IsNullOrEmpty(controls))
                {
                    for (int i = 0; i < controls.Count; i++)
                    {
                        controls[i].RestoreSettings = value;
                    }
                }
            }
        }

        /// <summary>
        /// Признак того, что пользовательский ввод должен игнорироватьcя. 
        /// В основном, используется для фильтров в списках объектов, 
        /// чтобы оболочка во время загрузки списка данных не сбрасывала пользовательские параметры
        /// </summary>
        public bool IgnoreUserInput
        {
            get { return bIgnoreUserInput; }
            set { bIgnoreUserInput = value; }
        }
        /// <summary>
        /// Вторичные представления
        /// </summary>
        public List<SecondaryView> SecondaryViews
        {
            get { return this.secondaryViews; }
        }
        /// <summary>
        /// Первичное представление
        /// </summary>
        public AlfaView PrimaryView
        {
            get { return this.primaryView; }
            set { this.primaryView = value; }
        }
        /// <summary>
        /// Настройки связи графических представлений с модулами 4.1
        /// </summary>
        public AlfaCore.ReportChartViewsSupport ChartViewsSupport
        {
            get { return this.chartViewsSupport; }
            set { this.chartViewsSupport = value; }
        }
        /// <summary>
        /// View containing this View
        /// </summary>
        public AlfaView? HostingView { get; set; } = null;

        /// <summary>
        /// Pops states until a guide page is found and restores it. Every state above it is
        /// discarded. If no guide page is on the stack, the stack ends up empty, the view is
        /// unchanged and the result is false.
        /// </summary>
        public bool ResetStackToGuidePage()
        {
            if (stack.Count == 0)
                return false;


            while (stack.Count != 0)
            {
                AlfaViewState state = (AlfaViewState)stack.Pop();
                if (state.ViewType == QuanoLix.AlfaViewType.GuidePage)
                {
                    RestoreFromState(state);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Удаление из стека Guide страницы. Убирается базовая ссылка, чтобы при навигации по табам правильно отображался Guide документ
        /// </summary>
        /// <returns>Удаили или нет</returns>
        public bool ClearStackToGuidePage()
        {
            if (stack == null)
                return false;

            if (stack.Count == 0)
                return false;

            int count = 0;
            // Peeks before popping, so the guide-page state itself stays on the stack with its
            // base reference and stereotype cleared. Non-guide states above it are discarded.
            while (stack.Count != 0)
            {
                AlfaViewState state = (AlfaViewState)stack.Peek();
                if (state.ViewType == QuanoLix.AlfaViewType.GuidePage)
                {
                    state.BaseReference = QuanoLix.AlfaReference.Empty;
                    state.StereotypeName = "";
                    // The result is true only if at least one state was popped. A guide page
                    // already on top is still cleared but reports false, and a stack with no guide
                    // page is emptied and reports false.
                    if (count == 0)
                        return false;
                    else
                        return true;
                }
                count++;
                stack.Pop();
            }
            return false;
        }

        /// <summary>
        /// Appends the current context instance first, then each stacked state's context instance
        /// in enumeration order. Nulls are skipped, duplicates are not filtered, and the caller's
        /// array is only added to.
        /// </summary>
        public void GetContextInstances(AlfaCore.AlfaInstArray tmp)
        {
            if (contextInstance != null)
                tmp.Add(contextInstance);
            IEnumerator e = stack.GetEnumerator();
            while (e.MoveNext())
            {
                AlfaViewState state = (AlfaViewState)e.Current;
                if (state.ContextInstance != null)
                    tmp.Add(state.ContextInstance);
            }
        }

        public AlfaViewState GetObjectViewFromStack()
        {
            AlfaViewState result = null;

            //заглушка для оболочки № 2 при открытии объекта из окна связей или 
            //при типизации - возвращаем родительский список объекта, чтобы он обновился
            IEnumerator e = stack.GetEnumerator();
            // Returns the first state of type ObjectView in enumeration order without removing it,
            // or null if there is none.
            while (e.MoveNext())
            {
                AlfaViewState state = (AlfaViewState)e.Current;
                if (state.ViewType == QuanoLix.AlfaViewType.ObjectView)
                {
                    result = state;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Diagnostic text: the definition name, its group if any, two line breaks, then code info
        /// from objectView when present or from the definition, followed by the context section.
        /// </summary>
        public override string GetDesignInfo()
        {
            string result = ((QuanoLix.AlfaObjectDef)this.objDef).Name;
            if (objDef.Group != "")
            {
                result = result + " Group = " + objDef.Group;
            }
            result = result + "\r\n";
            result = result + "\r\n";
            if (objectView != null)
            {
                result = result + objectView.GetDesignCodeInfo();
            }
            else
            {
                result = result + GetDesignCodeInfo(objDef);
            }
            result = result + GetDesignContextInfo();
            return result;
        }

        protected override string GetDesignContextInfo()
        {
            string result = "============================================\r\n";
            result = result + "Base Instance: ";
            QuanoLix.AlfaReference baseRef = baseReference;
            if (!baseRef.IsEmpty)
            {
                // The base reference is resolved through the model source. An unresolved reference
                // is printed with "<instance not found>", and an empty one as "<undefined>".
                AlfaCore.AlfaInstance instBase = ms.GetInstance(baseRef);
                if (instBase == null)
                {
                    result = result + baseRef.ToString() +
                     " <instance not found>" + "\r\n";
                }
                else
                {
                    result = result + instBase.DebugImage() + "\r\n";
                }
            }
            else
            {
                result = result + "<undefined>" + "\r\n";
            }
            result = result + "============================================\r\n";
            if (contextInstance != null)
            {
                result = result + "Context Instance: ";
                result = result + contextInstance.DebugImage() + "\r\n";
            }
            else
            {
                result = result + "Context Instance: <undefined>" + "\r\n";
            }
            result = result + "============================================\r\n";

            // Each hash section is written only when it has entries. A value that is null, empty
            // or not an AlfaValue (the as-cast then yields null) prints as "<undefined>".
            if (cntxValueHash != null && cntxValueHash.Count > 0)
            {
                result = result + "\r\n";
                result = result + "============================================\r\n";
                result = result + "Context Value Hash" + "\r\n";
                IDictionaryEnumerator e = cntxValueHash.GetEnumerator();
                while (e.MoveNext())
                {
                    result = result + (string)e.Key + " = ";
                    AlfaCore.AlfaValue aValue =
                     e.Value as AlfaCore.AlfaValue;
                    if (AlfaCore.AlfaValue.IsNullOrEmpty(aValue))
                    {
                        result = result + "<undefined>";
                    }
                    else
                    {
                        result = result + aValue.ToString();
                    }
                    result = result + "\r\n";
                }
            }
            if (externalValueHash != null && externalValueHash.Count > 0)
            {
                result = result + "\r\n";
                result = result + "============================================\r\n";
                result = result + "External Value Hash" + "\r\n";
                IDictionaryEnumerator e = externalValueHash.GetEnumerator();
                while (e.MoveNext())
                {
                    result = result + (string)e.Key + " = ";
                    AlfaCore.AlfaValue aValue = e.Value as AlfaCore.AlfaValue;
                    if (AlfaCore.AlfaValue.IsNullOrEmpty(aValue))
                    {
                        result = result + "<undefined>";
                    }
                    else
                    {
                        result = result + aValue.ToString();
                    }
                    result = result + "\r\n";
                }
            }
            return result;
        }

        /// <summary>
        /// Nothing happens while event calls are blocked. If the first control hosts a selector,
        /// the request goes to its search view, or is dropped when there is none, and this view's
        /// own handler is not run.
        /// </summary>
        public void GetDraggedObjects(AlfaCore.AlfaRefArray refs)
        {
            if (BlockEventCalls)
                return;

            if (!AlfaControlArray.IsNullOrEmpty(controls) && controls[0].PresentationObject is not null && controls[0].PresentationObject is AlfaPresentationSelector)
            {
                AlfaPresentationSelector? selector = (AlfaPresentationSelector)controls[0].PresentationObject;
                if (selector.SearchView != null)
                {
                    selector.SearchView.GetDraggedObjects(refs);
                }
                return;
            }

            errorState.Clear();
            this.errorState.Clear();
            if (!CodeExecutorDefined())
            {
                return;
            }
            // Without a code executor, or without an OnGetDraggedObjects method that has
            // MethodInfo, refs is left as the caller passed it.
            QuanoLix.AlfaMethod aMethod =
             this.codeHandler.FindMethodByType("OnGetDraggedObjects");
            if (aMethod == null ||
             aMethod.MethodInfo is null)
            {
                return;
            }
            object[] args = new Object[2];
            args[0] = this;
            args[1] = refs;

            // The handler receives this view and the caller's refs array. A thrown exception is
            // stored in ErrorState and then raised again through ThrowNewException rather than
            // being swallowed.
            try
            {
                codeHandler.CodeExecutor.Execute(
                 ms.Context,
                 aMethod.MethodInfo, //метод
                 args,
                 null);
            }
            catch (Exception ex)
            {
                this.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
            if (errorState.IsError)
            {
                ThrowNewException();
            }
        }

        public static QuanoLix.AlfaViewDef CreateErrorViewDef(Exception ex, bool bDebugMode)
        {
            // Walks to the innermost exception so the page shows the root cause, then builds the
            // plain-text error view.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            bool bNewErrorView = true;
            if (bNewErrorView)
            {
                return CreatePlainErrorViewDef(ex, bDebugMode);
            }
            QuanoLix.AlfaViewDef viewDef = new();
            viewDef.SetRunTimeId(AlfaCore.AlfaViewManager.GetNextRuntimeID());
            viewDef.Name = "ErrorView";
            viewDef.IsCustomizable = false;
            viewDef.IsConfigurable = false;
            viewDef.Error = ex;
            QuanoLix.AlfaControlDef control = new();
            control.Name = ErrorControlName;
            control.Type = "Html";
            control.SubType = "EmbeddedHtml";
            control.Dock = "Fill";
            control.TabIndex = 0;
            viewDef.Controls.Add(control);

            MemoryStream memoryStream = new MemoryStream(1024);
            try
            {
                TextWriter writer = CreateHtmlWriter(memoryStream);
                writer.WriteLine("<html>");
                string bodyBgColor = "<body>";
                writer.WriteLine(bodyBgColor);
                writer.WriteLine("<table style=\"margin:40px;\">");
                writer.WriteLine("<tr>");
                writer.WriteLine("<td style=\"vertical-align:middle;text-align:right;\">");
                writer.WriteLine("<img src=\"" + AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("warning32.png") + "\"/>");
                writer.WriteLine("</td>");
                writer.WriteLine("<td style=\"text-align:center;text-align:left;\">");
                string html = System.Net.WebUtility.HtmlEncode(ex.Message);
                writer.WriteLine("<span>" + html + "</span>");
                writer.WriteLine("</td>");
                writer.WriteLine("</tr>");
                if (bDebugMode)
                {
                    html = System.Net.WebUtility.HtmlEncode(ex.StackTrace);
                    writer.WriteLine("<tr>");
                    writer.WriteLine("<td colspan=\"2\" style=\"vertical-align:middle;\">");
                    writer.WriteLine(html);
                    writer.WriteLine("</td>");
                    writer.WriteLine("</tr>");
                }
                writer.WriteLine("</table>");
                writer.WriteLine("</body>");
                writer.WriteLine("</html>");
                writer.Flush();
                memoryStream.Position = 0L;
                StreamReader sr = new StreamReader(memoryStream, System.Text.Encoding.UTF8);
                control.HtmlSource = sr.ReadToEnd();
            }
            catch (Exception ex1)
            {
                QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.General, "AlfaViewDef : Exception was thrown " + ex1.Message, ex1);
            }
            finally
            {
                memoryStream.Close();
            }
            return viewDef;
        }

        /// <summary>
        /// Builds a one-control view definition for an exception. The definition cannot be
        /// customized or configured, keeps the innermost exception in Error, and has a single
        /// StaticText control filling the view.
        /// </summary>
        public static QuanoLix.AlfaViewDef CreatePlainErrorViewDef(Exception ex, bool bDebugMode)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            QuanoLix.AlfaViewDef viewDef = new();
            viewDef.SetRunTimeId(AlfaCore.AlfaViewManager.GetNextRuntimeID());
            viewDef.Name = "ErrorView";
            viewDef.IsCustomizable = false;
            viewDef.IsConfigurable = false;
            viewDef.Error = ex;
            QuanoLix.AlfaControlDef control = new();
            control.Name = ErrorControlName;
            control.Type = "StaticText";
            control.Dock = "Fill";
            control.TabIndex = 0;
            viewDef.Controls.Add(control);
            try
            {
                // The caption is the HTML-encoded message. In debug mode the encoded stack trace
                // is added after a blank line. A failure here is logged, and the definition is
                // returned without a caption.
                string what = System.Net.WebUtility.HtmlEncode(ex.Message);
                if (bDebugMode)
                {
                    what = what + "\r\n\r\n" + System.Net.WebUtility.HtmlEncode(ex.StackTrace);
                }
                control.Caption = what;
            }
            catch (Exception ex1)
            {
                QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.General, "AlfaViewDef : Exception was thrown " + ex1.Message, ex1);
            }

            return viewDef;
        }

        /// <summary>
        /// A cached tab data set is kept as is. The data set is not fetched while event calls are
        /// blocked or when the rescan mode is Profile.
        /// </summary>
        public void GetTabDataSet()
        {
            if (this.tabDataSet != null)
            {
                return;
            }
            this.tabDataSet = null;
            if (BlockEventCalls)
                return;

            if (RescanMode == PORescanMode.Profile)
            {
                return;
            }
            tabDataSet = ms.Solution.SolutionViewManager.GetTabDataSet(this, originalBaseRef);

            // The tab set is requested for originalBaseRef. If it is empty, baseReference falls
            // back to originalBaseRef.
            if (AlfaCore.AlfaDataSet.IsNullOrEmpty(tabDataSet))
            {
                baseReference = originalBaseRef;
            }
            else
            {
                // If the set has a selection, its first selected reference becomes the base
                // reference. Otherwise row 0 is selected and used.
                AlfaCore.AlfaRefArray sel = tabDataSet.Selection;
                if (sel.Count >= 1)
                {
                    baseReference = sel[0];
                }
                else
                {
                    tabDataSet.Select(0, true);
                    baseReference = this.tabDataSet[0].Reference;
                }
            }
        }

        /// <summary>
        /// Equal references return at once. Otherwise the base reference, rights, caption and
        /// initialization are refreshed while CacheInstancesTmp is on, and the flag is turned off
        /// again in finally.
        /// </summary>
        public void ChangeBaseReference(QuanoLix.AlfaReference aRef)
        {
            if (baseReference.Equals(aRef))
                return;

            ms.CacheInstancesTmp = true;
            try
            {
                GetActualInstance(aRef);
                baseReference = aRef;
                SetRightsMode();
                // The caption is rebuilt as the display image of the new reference, with no
                // explicit format string or SQL.
                Caption = GetBaseRefImage(ms, aRef, "", "");
                InitWithoutGetData();
                CompleteInit();
            }
            finally
            {
                ms.CacheInstancesTmp = false;
            }
        }

        /// <summary>
        /// Merges every panel control whose definition is marked summary-relevant. The first
        /// becomes the result, and later ones are added to it with AddItems. With no such panel the
        /// result is null and no handler runs.
        /// </summary>
        public AlfaViewSummary? GetViewSummary(bool bPopupPreview = true)
        {
            AlfaViewSummary? result = null;

            AlfaControlArray controls = GetAllControls();
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControl control = controls[i];
                if (control.ControlDef is not null && control.ControlDef.Type == "Panel" && control.ControlDef.SummaryRelevant)
                {
                    AlfaViewSummary psummary = new(control, bPopupPreview);
                    if (result is null)
                    {
                        result = psummary;
                    }
                    else
                    {
                        result.AddItems(psummary);
                    }
                }
            }
            // OnGetSummary receives this view and the merged summary when events are not blocked.
            // Unlike the drag handler, its exceptions are only logged, and the summary is still
            // returned.
            if (result is not null && !BlockEventCalls)
            {
                this.ErrorState.Clear();
                QuanoLix.AlfaMethod aMethod = this.viewDef.Methods.FindByType("OnGetSummary");
                if (aMethod is not null && aMethod.MethodInfo is not null && CodeExecutorDefined())
                    {
                    object[] args = new Object[2];
                    args[0] = this;
                    args[1] = result;

                    try
                    {
                        CodeHandler.CodeExecutor.Execute(
                         ms.Context, aMethod.MethodInfo, //метод
                         args, null);
                    }
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
                    }
                }
            }
            return result;
        }
    }
}
