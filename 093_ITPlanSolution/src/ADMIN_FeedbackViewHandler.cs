/*
 * Serves an admin feedback view through handler methods the framework calls by event name. It
 * fills a two-row feedback-type list and a picker of Artifact subclasses. From the chosen class's
 * settings it rebuilds the selector XML behind the "edtArtifact" edit control. It also copies
 * control values into the view context on a button click, deletes selected chat rows along with
 * their conversation once it is empty, and seeds the context from external values when the view
 * opens. OnGetClasses, after matching the stored class caption, calls OnGetSelectorData, which
 * runs UpdateSelectableClasses. That method reads the class name from the Tag of the selected row
 * in the "BaseObjectClass" control.
 */
using System;
using AlfaCore;
using System.Data;
using QuanoLix;
using System.Linq;
using ObdaLix;
using PrideRen;
using System.Collections;
using System.Collections.Generic;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ADMIN_FeedbackViewHandler : AlfaExecutable
    {

        /// <summary>
        /// Maps a translated class caption to its class name and is filled by OnGetClasses. When
        /// two classes share a caption, only the first class name is kept.
        /// </summary>
        Dictionary<string, string> classes = new Dictionary<string, string>();
        public ADMIN_FeedbackViewHandler()
        {

        }

        [AlfaMethod("ViewHandler", "OnGetData")]
        public void OnGetFeedbackTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The stored "Types" value is compared below with each row's translated text, so the
            // row whose translated title matches is preselected.
            string lFeedbackType = Cntx.GetStrValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "Types");
            AlfaFeedbackBotConfig feedbackBotConfig = new AlfaFeedbackBotConfig(Cntx.ModelSource);
            feedbackBotConfig.Init();
            AlfaDataSet dataset = new AlfaDataSet("Name");
            // Falls back to the enum member's name when no services are configured. Otherwise only
            // the first service's contact page title is used.
            string lItemText = FeedbackItemBase.AlfaFeedbackType.SimpleFeedback.ToString();
            if (feedbackBotConfig.Services != null && feedbackBotConfig.Services.Count > 0)
            {
                lItemText = feedbackBotConfig.Services[0].ContactUsPage.Title;
            }
            dataset.AddEmptyRow();
            // The row value keeps both the raw text and its translation, while selection matching
            // uses the translated form.
            AlfaStrValue lStrValue = new AlfaStrValue(lItemText, Tr.TranslateMM(lItemText));
            dataset.SetValue(dataset.Count - 1, "Name", lStrValue);
            if (lFeedbackType == Tr.TranslateMM(lItemText))
                dataset.Select(dataset.Count - 1, true);


            // Second row, built the same way as the first. If both translated titles equal the
            // stored type, both rows end up selected.
            lItemText = FeedbackItemBase.AlfaFeedbackType.SpecificFeedback.ToString();
            if (feedbackBotConfig.Services != null && feedbackBotConfig.Services.Count > 0)
            {
                lItemText = feedbackBotConfig.Services[0].SpecificFeedbackPage.Title;
            }
            dataset.AddEmptyRow();
            lStrValue = new AlfaStrValue(lItemText, Tr.TranslateMM(lItemText));
            dataset.SetValue(dataset.Count - 1, "Name", lStrValue);
            if (lFeedbackType == Tr.TranslateMM(lItemText))
                dataset.Select(dataset.Count - 1, true);


            aCtrl.DataSet = dataset;
        }
        /// <summary>
        /// Builds a selector definition from a named XML object, or returns null when the object is
        /// missing, has no class entries, or any step throws. For a qualified name the part after
        /// the first colon is used, so "A:B:C" becomes "B". Only one redirect is followed. The view
        /// is forced to "SRCH_GenericSearch", and explorers whose base classes are excluded from
        /// the solution are dropped.
        /// </summary>
        AlfaSelectorDef CreateDefaultSelector(string aSelectorName)
        {
            AlfaStrArray lSelectorNames = new AlfaStrArray(aSelectorName, ':');
            if (lSelectorNames.Count > 1)
                aSelectorName = lSelectorNames[1];
            AlfaXmlObject lXmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef(aSelectorName);
            if (lXmlObj == null)
                return null;
            if (!string.IsNullOrEmpty(lXmlObj.RedirectTo))
                lXmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef(lXmlObj.RedirectTo);
            if (lXmlObj == null)
                return null;
            try
            {
                ObjectSelectorDef lObjSelector = new ObjectSelectorDef();
                lObjSelector.ReadXml(lXmlObj.XmlDef, Cntx.ModelSource);
                lObjSelector.ViewName = "SRCH_GenericSearch";
                lSelectorNames = new AlfaStrArray();
                AlfaSelectorDef lSelectorDef = lObjSelector.CreateNewSelectorDef(Cntx.ModelSource, lSelectorNames);
                for (int lI = 0; lI < lSelectorDef.ClassEntries.Count; lI++)
                {
                    AlfaSelectorClassEntry lCls = lSelectorDef.ClassEntries[lI];
                    if (lCls.Explorers != null)
                    {
                        // Walks backwards so that RemoveAt does not shift entries that have not
                        // been checked yet.
                        for (int lJ = lCls.Explorers.Count - 1; lJ >= 0; lJ--)
                        {
                            ExplorerBaseDef lExp = (ExplorerBaseDef)lCls.Explorers[lJ];
                            if (Cntx.ModelSource.Solution.IsAnyClassExcluded(lExp.BaseClasses))
                                lCls.Explorers.RemoveAt(lJ);
                        }
                    }
                }
                if (lSelectorDef.ClassEntries.Count == 0)
                    return null;
                // The first class entry takes the selector-level view definition.
                lSelectorDef.ClassEntries[0].ViewDef = lSelectorDef.ViewDef;
                return lSelectorDef;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Ignores the control argument and discards any exception that escapes
        /// UpdateSelectableClasses.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetSelectorData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                UpdateSelectableClasses(aView);
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Rewrites the XML of the artifact selector object so that it offers only the class picked
        /// in "BaseObjectClass". The method returns silently when either control is missing or
        /// nothing is selected. If no usable class settings exist, "global selector" mode is set,
        /// which leaves the artifact control disabled.
        /// </summary>
        public void UpdateSelectableClasses(IAlfaView aView)
        {
            try
            {
                bool lWithGlobalSelector = false;
                AlfaControl lEdtArtifact = (AlfaControl)aView.FindControl("edtArtifact");
                if (lEdtArtifact == null)
                    return;
                AlfaControl lCtrl = (AlfaControl)aView.FindControl("BaseObjectClass");
                if (lCtrl == null)
                    return;
                if (lCtrl.DataSet == null || lCtrl.DataSet.SelectedIndexes.Count == 0)
                    return;

                // A null Tag, such as the leading blank row built by OnGetClasses, gives an empty
                // class name and therefore global mode.
                object cls = lCtrl.DataSet[lCtrl.DataSet.SelectedIndexes[0]].Tag;
                string lClsName = "";
                if (cls != null)
                    lClsName = (string)cls;

                // Strips a "prefix:" qualifier, so "Pkg:Sel" becomes "Sel". If no XML object has
                // that name, nothing is changed.
                string lArtifactSelector = lEdtArtifact.ControlDef.ObjectSelector;
                if (lArtifactSelector.Contains(":"))
                    lArtifactSelector = lArtifactSelector.Split(':')[1];
                AlfaXmlObject lXmlObject = Cntx.ModelSource.ViewManager.XmlObjects.FindByName(lArtifactSelector);
                string lXmlDef = "", lCaption = Tr.Translate("Base Object");

                if (lXmlObject != null)
                {
                    lXmlDef = @"<ObjectSelectorDef Name = ""Selector"" Caption = """ + lCaption + @""" Pages = ""SimplePage""> 
";

                    AlfaStrArray lInstances = new AlfaStrArray();
                    AlfaClassSettings lSettings = Cntx.ModelSource.Solution.GetClassSettings(lClsName, false);

                    // At most one class is ever added, so the sort and the loop below handle zero
                    // or one entries.
                    if (lSettings != null && !string.IsNullOrEmpty(lClsName))
                        lInstances.Add(lClsName);
                    else
                        lWithGlobalSelector = true;

                    lInstances.Sort();
                    for (int lI = 0; lI < lInstances.Count; lI++)
                    {
                        bool lFullDestinedClass = true;
                        string lXml = "";
                        lSettings = Cntx.ModelSource.Solution.GetClassSettings(lInstances[lI], false);
                        if (lSettings == null)
                        {
                            lWithGlobalSelector = true;
                            continue;
                        }

                        // An unqualified selector name is looked up as an existing selector
                        // definition. A qualified one is built through CreateDefaultSelector, and
                        // its first entry is renamed to this class.
                        if (!lSettings.Selector.Contains(":"))
                        {
                            AlfaSelectorDef lSelectorDef = Cntx.ModelSource.ViewManager.GetSelectorDef(lSettings.Selector);
                            if (lSelectorDef != null && lSelectorDef.ClassEntries.Count != 0)
                            {
                                lXml = "";
                                if (lSelectorDef.ClassEntries[0].DataSetDef != null)
                                {
                                    // The class entry object itself is concatenated here, so the
                                    // Name attribute gets its string form.
                                    lXml += @"<Class Name = """ + lSelectorDef.ClassEntries[0] + @""" 
";

                                    lXml += "\tSearchProperty = \"" + lSelectorDef.ClassEntries[0].DataSetDef.SearchProperties + "\" \r\n";
                                    lXml += "\tShowProperties = \"" + lSelectorDef.ClassEntries[0].DataSetDef.ShowProperties + "\" \r\n";
                                    lXml += "\tSortProperties = \"" + lSelectorDef.ClassEntries[0].DataSetDef.SortProperties + "\" > \r\n";
                                    lXml += "</Class>";
                                    lFullDestinedClass = false;
                                }
                                lXmlDef += lXml;
                            }
                        }
                        else if (!string.IsNullOrEmpty(lSettings.Selector))
                        {
                            AlfaSelectorDef lSelectorDef = CreateDefaultSelector(lSettings.Selector);
                            if (lSelectorDef != null && lSelectorDef.ClassEntries.Count != 0)
                            {
                                lSelectorDef.ClassEntries[0].ClassName = lInstances[lI];
                                lXml = "";
                                if (lSelectorDef.ClassEntries[0].DataSetDef != null)
                                {
                                    lXml += @"<Class Name = """ + lSelectorDef.ClassEntries[0] + @""" 
";

                                    lXml += "\tSearchProperty = \"" + lSelectorDef.ClassEntries[0].DataSetDef.SearchProperties + "\" \r\n";
                                    lXml += "\tShowProperties = \"" + lSelectorDef.ClassEntries[0].DataSetDef.ShowProperties + "\" \r\n";
                                    lXml += "\tSortProperties = \"" + lSelectorDef.ClassEntries[0].DataSetDef.SortProperties + "\" > \r\n";
                                    lXml += "</Class>";
                                    lFullDestinedClass = false;
                                }
                                lXmlDef += lXml;
                            }
                        }

                        // Used when neither branch wrote a Class element, for example when the
                        // selector is missing, has no entries, or has no data-set definition. The
                        // class settings supply the properties, with PreviewProperties going into
                        // ShowProperties.
                        if (lFullDestinedClass)
                        {
                            lXml = "";
                            lXml += @"<Class Name = """ + lInstances[lI] + @""" 
";

                            lXml += "\tSearchProperty = \"" + lSettings.SearchProperties + "\" \r\n";
                            lXml += "\tShowProperties = \"" + lSettings.PreviewProperties + "\" \r\n";
                            lXml += "\tSortProperties = \"" + lSettings.SortProperties + "\" > \r\n";
                            lXml += "</Class>";
                            lXmlDef += lXml;
                        }
                    }

                    lXmlDef += "</ObjectSelectorDef> \r\n";



                    // Replaces the definition on the XML object found by name, so later lookups of
                    // that object see this generated XML.
                    lXmlObject.XmlDef = lXmlDef;
                    // With a class-specific selector, the control is shown the image of the
                    // reference currently in context. A failure here is only logged at debug
                    // level.
                    if (!lWithGlobalSelector)
                    {
                        try
                        {
                            AlfaReference lRef = Cntx.GetRefValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "BaseObjectRef");
                            if (!AlfaReference.IsNullOrEmpty(lRef))
                            {
                                AlfaRefImage lImg = Cntx.ModelSource.GetRefImage(lRef);
                                aView.FindControlByProperty("BaseObjectRef").RefImage = lImg;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.DesignTime, ex.Message, null);
                        }
                    }
                    // Init runs after the XML has been replaced, with the suggestor cleared first.
                    // The control is then enabled only in class-specific mode.
                    lEdtArtifact.Suggestor = null;
                    lEdtArtifact.Init((AlfaView)aView);
                    if (lEdtArtifact != null)
                        lEdtArtifact.Enabled = !lWithGlobalSelector;
                }

            }
            catch (Exception ex)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Lists every Artifact subclass that has a table and is not hidden. Each row shows the
        /// translated caption, or the translated name when the caption translates to empty, and
        /// carries the class name in its Tag. A blank first row starts out selected.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The context stores a caption, not a class name, so matching below is against
                // lClassCaption.
                string lArtifactClassName = Cntx.GetStrValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "ClassName");

                int lClassIndex = -1;
                AlfaStrArray lAllArtifactSubClasses = Cntx.ModelSource.GetAllSubClassesNames("Artifact");
                AlfaDataSet lDataSet = new AlfaDataSet();
                lDataSet.AddColumn("Name", QuanoLix.AlfaValueType.String, true);
                lDataSet.AddEmptyRow();
                lDataSet.Select(0, true);
                for (int lI = 0; lI < lAllArtifactSubClasses.Count; lI++)
                {
                    // A null class from this lookup makes the next line throw, and the outer catch
                    // then records the error on the view.
                    AlfaClass lCls = Cntx.ModelSource.FindClassByName(lAllArtifactSubClasses[lI]);
                    if (lCls.HasTable && lCls.Visibility != Visibility.Hidden)
                    {
                        lDataSet.AddEmptyRow();
                        string lClassCaption = Tr.TranslateMM(lCls.Caption);
                        if (string.IsNullOrEmpty(lClassCaption))
                            lClassCaption = Tr.TranslateMM(lCls.Name);

                        if (!classes.ContainsKey(lClassCaption))
                            classes.Add(lClassCaption, lCls.Name);

                        lDataSet.PutValue(lDataSet.Count - 1, "Name", lClassCaption);
                        lDataSet[lDataSet.Count - 1].Tag = lCls.Name;
                        if (lClassCaption == lArtifactClassName)
                            lClassIndex = lDataSet.Count - 1;
                    }
                }
                // When the stored caption matched, the blank row is deselected and the matched row
                // is selected instead.
                if (lClassIndex > -1)
                {
                    lDataSet.SelectAll(false);
                    lDataSet.Select(lClassIndex, true);
                }
                lDataSet.Sort();
                aCtrl.DataSet = lDataSet;

                // Only after a match is BaseObjectRef enabled and the artifact selector rebuilt
                // for that class.
                if (lClassIndex > -1)
                {
                    aView.FindControlByProperty("BaseObjectRef").Enabled = true;
                    OnGetSelectorData(aView, aView.FindControlByProperty("BaseObjectRef"));
                }
            }
            catch (Exception ex)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Copies picker state into the view context when the button is clicked. Each step falls
        /// back to clearing the context property if reading the control fails.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnButtonClick(AlfaView aView, AlfaControl aCtrl)
        {
            try
            {
                ((AlfaPresentationObject)aView).Tag = "B";

                // An empty class picker clears ClassName, so a stale caption is not matched again
                // by OnGetClasses.
                AlfaControl lArtifactControl = aView.FindControlByProperty("ClassName");
                if (lArtifactControl != null && string.IsNullOrEmpty(lArtifactControl.Data))
                    Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "ClassName");
                try
                {
                    // Any exception, such as a missing control or a null RefImage, leads to the
                    // context value being cleared below.
                    AlfaReference lSelectorReference = aView.FindControlByProperty("BaseObjectRef").RefImage.Reference;
                    Cntx.PutValue(aView.GetFirstPresentationObject().ContextReference, "BaseObjectRef", lSelectorReference);

                }
                catch (Exception)
                {
                    Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "BaseObjectRef");
                }
                try
                {
                    // Uses the same copy-or-clear pattern, this time finding the control by name
                    // rather than by property.
                    string lBaseObject = aView.FindControlByName("BaseObject").Data;
                    Cntx.PutValue(aView.GetFirstPresentationObject().ContextReference, "BaseObject", lBaseObject);

                }
                catch (Exception)
                {
                    Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "BaseObject");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes each selected chat row, and deletes its conversation first when no other row in
        /// ALFA_FEEDBACK_INFO still refers to it. For example, with chats X and Y in one
        /// conversation and both selected, X's check counts Y (1) and keeps the conversation. Y's
        /// check then counts 0 because X is already deleted, so the conversation is removed.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet lDataSet = anObject.View.GetFirstDataSet();
                if (lDataSet == null)
                    return;
                for (int lI = 0; lI < lDataSet.SelectedIndexes.Count; lI++)
                {
                    int lIdx = lDataSet.SelectedIndexes[lI];
                    AlfaReference lChatRef = lDataSet[lIdx].Reference;
                    AlfaReference lFeedBackRef = Cntx.GetRefValue(lChatRef, "FEED_CONVERSATION_REF");

                    if (!AlfaReference.IsNullOrEmpty(lFeedBackRef))
                    {
                        // The count excludes the chat being processed, so deleting it afterwards
                        // does not affect the result. Single quotes are doubled to keep the
                        // reference strings valid SQL literals.
                        string lSQLCount = "SELECT COUNT(1) AS TOTAL FROM ALFA_FEEDBACK_INFO WHERE FEED_CONVERSATION_REF = '"+ lFeedBackRef.ToString().Replace("'", "''") + "' AND REFSTR != '" + lChatRef.ToString().Replace("'", "''") + "' ";
                        
                        if (Cntx.ModelSource.GetDataSetSql(lSQLCount).GetInt(0, "TOTAL") == 0) //No more chat under this conversation, so delete the conversation too
                            Cntx.ModelSource.DeleteInstance(lFeedBackRef);
                    }

                    Cntx.ModelSource.DeleteInstance(lChatRef);

                }
                ((AlfaPresentationObject)anObject.View).Tag = "B";
            }
            catch (Exception ex)
            {
                // Rows already deleted before a failure stay deleted, and only the message is
                // shown.
                anObject.ErrorState.SetError(ex.Message);
            }
        }

        /// <summary>
        /// Runs only when external values were passed in. It first clears every global property of
        /// the context's class, then writes each passed value, so properties that were not passed
        /// end up empty.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaHashTable lHash = ((AlfaView)aView).ExternalValueHash;
                if (lHash != null && lHash.Count > 0)
                {
                    AlfaClass lCls = Cntx.ModelSource.FindClassById(aView.ContextReference.ClassId);
                    for (int lI = 0; lI < lCls.GlobalProperties.Count; lI++)
                        Cntx.ClearValue(aView.ContextReference, lCls.GlobalProperties[lI].Name);
                    IDictionaryEnumerator lEnumerator = lHash.GetEnumerator();
                    while (lEnumerator.MoveNext())
                    {
                        try
                        {
                            DictionaryEntry lEntry = (DictionaryEntry)lEnumerator.Current;
                            string lKey = lEntry.Key.ToString();
                            string lHashValue = lEntry.Value.ToString();
                            // An empty value clears the property instead of storing an empty
                            // string. A failing entry, such as one with a null value, is skipped
                            // without stopping the rest.
                            if (!string.IsNullOrEmpty(lHashValue))
                                Cntx.PutValue(aView.ContextReference, lKey, lHashValue);
                            else
                                Cntx.ClearValue(aView.ContextReference, lKey);
                        }
                        catch (Exception ) { }
                    }
                    ((AlfaPresentationObject)(AlfaView)aView).Tag = "B";
                }
            }
            catch (Exception ex)
            {
                // Errors from the class lookup or from clearing properties are recorded on the
                // view rather than thrown.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

    }

}
