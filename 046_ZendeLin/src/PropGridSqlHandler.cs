/*
 * Edits a query string from the property grid as either native SQL or AQL, depending on a SQL-type
 * global set on the activating grid. On entering the view it gathers and sorts the class names the
 * AQL builder may offer. It then splits the stored query into statement text and instructions and
 * puts both into the view's context values "Statement" and "Instructions". On a confirmed exit it
 * reads those back (or, for AQL, the builder control's query), enforces restrictions when
 * instructions are hidden, rebuilds one text and writes it to the edited member. OnExitView
 * depends on bNative, bShowInstructions and nativeQuery having been set by OnEnterView on the same
 * instance.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PropGridSqlHandler : AlfaExecutable
    {
        /// <summary>
        /// Carries the native query between the two handlers: SetText splits the stored text on
        /// entry, and on exit Statement and Instructions are reassigned and GetText joins them
        /// again.
        /// </summary>
        private AlfaNativeSql nativeQuery = new AlfaNativeSql();
        /// <summary>
        /// Overwritten in OnEnterView from the SQL-type global and read again in OnExitView, so
        /// both handlers take the same branch.
        /// </summary>
        bool bNative = true; 
        /// <summary>
        /// When false, the instructions page is hidden and OnExitView rejects any instructions,
        /// sort properties or non-property shown items.
        /// </summary>
        bool bShowInstructions; 

        public PropGridSqlHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaPresentationPropertyGrid grid = aView.Activator as AlfaPresentationPropertyGrid;
                AlfaObjDescriptor baseObj = (AlfaObjDescriptor)grid.SelectedObject;
                AlfaObjPropDescriptor desc = grid.CurrentEditedProperty;
                // Classes come first from the selected object for this property, then from all
                // class names in the model source; if both are null the dialog cannot work and an
                // error names the master property's display name, or "Class" when there is no
                // master.
                AlfaStrArray classes = baseObj.GetObjectsForSelector(desc);
                if (classes == null)
                    classes = this.Cntx.ModelSource.GetAllClassNames(false, desc.Owner.IsDesignLight, true);
                if (classes == null)
                {
                    string name = Tr.Translate("Class");
                    AlfaObjPropDescriptor master = desc.GetMasterProperty();
                    if (master != null)
                        name = master.DisplayName;
                    // Caught by the outer handler, which puts it into the view's error state
                    // instead of opening the editor with no classes.
                    throw new AlfaCore.AlfaException(string.Format(AlfaCore.Tr.Translate("The Briritor query cannot be defined because the {0} attribute is not defined."), name));
                }
                classes.Sort();
                
                // The sorted list is published in the view's globals under the builder's classes
                // key.
                aView.Globals[AlfaPresentationAQLBuilder.GlobVar_Classes] = classes;
                {
                    // Only the exact string "native" selects native SQL; any other value selects
                    // the AQL branch.
                    bNative = (aView.Activator.Globals[AlfaPresentationAQLBuilder.GlobVar_SqlType].ToString() == "native");
                    try
                    {
                        // If the flag cannot be read, the catch below logs the error and shows
                        // instructions. The restricted mode therefore applies only when the flag
                        // is readable and is not exactly "true".
                        bShowInstructions = (aView.Activator.Globals[AlfaPresentationAQLBuilder.GlobVar_ShowInstructions].ToString() == "true");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                        bShowInstructions = true;
                    }
                    if (!bShowInstructions)
                    {
                        // If the view has no "Page2" control, nothing is hidden.
                        AlfaControl tabctrl = aView.FindControl("Page2") as AlfaControl;
                        if (tabctrl != null)
                            tabctrl.Visible = false;
                    }

                    AlfaPresentationPropertyGrid apg = aView.Activator as AlfaPresentationPropertyGrid;
                    string query = (apg.CurrentEditedValue).ToString();

                    AlfaControl ctrl;
                    ctrl = aView.FindControl("Page1") as AlfaControl;
                    // Both start empty, so a failed AQL parse leaves empty statement and
                    // instructions in the context rather than leftover values.
                    string instructions = "";
                    string textQuery = "";
                    if (bNative)
                    {
                        ctrl.Caption = Tr.Translate("Native SQL Query");
                        // SetText splits the stored query so that Statement and Instructions can
                        // be read separately below.
                        nativeQuery.SetText(query);
                        textQuery = nativeQuery.Statement;
                        instructions = nativeQuery.Instructions;
                    }
                    else
                    {
                        ctrl.Caption = Tr.Translate("AQL Query");
                        try
                        {
                            (aView as AlfaView).HelpFile = AlfaHelpManager.GetSystemDialogHelpFile(this.Cntx.ModelSource, AlfaHelpManager.SystemDialogHelp.AQLEditor);
                            // The parser is chosen for this query text and model source, and
                            // CreateQuery builds the query object whose parts are read next.
                            AlfaSqlQuery aqlQuery = AlfaSqlParser.GetParser(query, this.Cntx.ModelSource).CreateQuery(query);
                            instructions = aqlQuery.Instructions;
                            textQuery = aqlQuery.GetBriritorText();
                            // The full text contains the instructions block. When there are
                            // instructions, that block is cut out so the statement holds only the
                            // query body and the instructions are edited separately.
                            if (instructions.Trim() != "")
                                textQuery = textQuery.Replace(aqlQuery.GetInstructionsTextBlock(), "");

                            // ctrl now refers to the "aqlControl" builder, not the "Page1" page
                            // whose caption was set above.
                            ctrl = aView.FindControl("aqlControl") as AlfaControl;
                            ctrl.Data = textQuery;
                        }
                        catch (Exception ex)
                        {
                            // A parse failure is only logged, so the editor still opens, with
                            // empty statement and instructions.
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                        }
                    }
                    // These keys under the view's base reference are what OnExitView reads back.
                    Cntx.PutValue(aView.BaseReference, "Statement", textQuery);
                    Cntx.PutValue(aView.BaseReference, "Instructions", instructions);
                }
            }
            catch (Exception e)
            { 
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // bRes false means the dialog was cancelled, and the member is left unchanged.
            if (bRes)
            {
                try
                {
                    string query = "";
                    AlfaPresentationPropertyGrid pg = aView.Activator as AlfaPresentationPropertyGrid;
                    AlfaObjDescriptor baseObj = (AlfaObjDescriptor)pg.SelectedObject;
                    // Instructions come from the context in both branches; only the native branch
                    // also takes the statement from the context.
                    string instructions = Cntx.GetValue(aView.BaseReference, "Instructions").ToString();
                    if (bNative)
                    {
                        string textQuery = Cntx.GetValue(aView.BaseReference, "Statement").ToString();
                        nativeQuery.Statement = textQuery;
                        nativeQuery.Instructions = instructions;
                        // GetText joins the edited statement and instructions into the single
                        // stored text.
                        query = nativeQuery.GetText();
                    }
                    else
                    {
                        // In AQL mode the statement comes from the builder's current query object,
                        // not from the context. If that query is null, query stays "" and an empty
                        // string is written below.
                        AlfaPresentationAQLBuilder aqlBuilder = (aView.FindControl("aqlControl") as AlfaControl).PresentationObject as AlfaPresentationAQLBuilder;
                        AlfaSqlQuery aqlQuery = aqlBuilder.Query;
                        if (aqlQuery != null)
                        {
                            // Restricted mode: any violation throws, so the value is not written
                            // and the message goes into the view's error state.
                            if (!bShowInstructions)
                            {
                                if (instructions != "")
                                    throw new Exception(Tr.Translate("Invalid query. Instructions are not allowed."));
                                if (aqlQuery.SortProperties.Count > 0)
                                    throw new Exception(Tr.Translate("Invalid query. Sort properties are not allowed."));
                                // Each shown item must have Type "Property"; the first item that
                                // does not aborts the save.
                                for (int i = 0; i < aqlQuery.ShowProperties.Count; i++)
                                {
                                    if (aqlQuery.ShowProperties[i].Type != "Property")
                                        throw new Exception(Tr.Translate("Only properties are allowed in the database view's SELECT statement."));
                                }
                            }

                            // Instructions are set before the text is built so that GetBriritorText
                            // includes them.
                            aqlQuery.Instructions = instructions;
                            try
                            {
                                query = aqlQuery.GetBriritorText();
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                                // The builder's own error is logged and replaced by a generic
                                // message for the user.
                                throw new Exception(Tr.Translate("Invalid query."));
                            }
                        }
                    }
                    // Reached only when no check or build step threw.
                    pg.CurrentMember.SetValue(baseObj, query);

                }
                catch (Exception e)
                { 
                    aView.ErrorState.Set(e, AppError.Error);
                }
            }
        }
    }
}
