/*
 * Shows an indicator dataset for the base object under the aspect read from the context, and lets
 * the user set defaults, compute indicators, edit them and toggle whether computed indicators are
 * listed. OnInitObject stores the base reference and loads the user's saved toggle into the Tag of
 * the toggle button. OnGetData reads that Tag to decide which indicator types EvaluationManager
 * includes. OnExecuteAction flips the toggle and saves it. OnBeforeEdit prepares the Indicator
 * instance for the selected row, and OnInlineValueEdit writes inline edits inside a transaction.
 * The handlers share baseReference, set by OnInitObject, and aspectRef, set by OnGetData, so both
 * of those must run before the action and edit handlers.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ObjectEvaluationDataSet : AlfaExecutable
    {
        /// <summary>
        /// Used when nothing is stored for the user: computed indicators stay hidden until the
        /// toggle is pressed.
        /// </summary>
        private const bool DEFAULT_SHOW_COMPUTED_INDICATORS = false;
        private const string SHOW_COMPUTED_INDICATORS_BUTTON_NAME = "ShowComputedIndicators";
        /// <summary>
        /// Row index recorded by OnBeforeEdit. The next OnGetData selects this row once and then
        /// resets it to -1, which means no pending selection.
        /// </summary>
        protected int iSelRow = -1;
        /// <summary>
        /// Reset from the context "Aspect" value on every OnGetData, and passed to each
        /// EvaluationManager and to edits.
        /// </summary>
        protected AlfaReference aspectRef = AlfaReference.Empty;
        /// <summary>
        /// Set once in OnInitObject. Every later handler uses this field instead of reading the
        /// presentation object again.
        /// </summary>
        protected AlfaReference baseReference = AlfaReference.Empty;

        public ObjectEvaluationDataSet()
            : base()
        {
        }

        /// Metodo richiamato in fase di inizializzazione oggetto per le operazioni necessarie
        /// Usare per istruzioni semplici, non per operazioni complesse o lunghe
        [AlfaMethodAttribute("PresentationObjectHandler", "OnInitObject")]
        public virtual void OnInitObject(AlfaPresentationObject anObject)
        {
            baseReference = anObject.BaseReference;
            var showButton = anObject.FindButtonByName(SHOW_COMPUTED_INDICATORS_BUTTON_NAME);
            if (showButton != null)
            {
                // The Tag has to be loaded before the caption is set, because the caption is
                // derived from the Tag.
                LoadRuntimeSettings(anObject);
                SetShowButtonCaption(showButton);
            }
        }

        private void SetShowButtonCaption(AlfaButton btn)
        {
            // A Tag that is missing or of another type counts as hidden, so the caption then
            // offers to show.
            var buttonState = btn.Tag as ShowButtonState;
            var isReportShown = buttonState?.IsShown ?? false;
            btn.Caption = isReportShown ? Tr.Translate("Hide computed indicators") : Tr.Translate("Show computed indicators");
        }

        /// <summary>
        /// Get the configuration name
        /// </summary>
        /// <returns></returns>
        private string GetConfigName()
        {
            // This name, together with GetConfigType and the user name, forms the storage key, so
            // each user keeps one stored toggle for this class.
            return "ViewState";
        }

        /// <summary>
        /// Get the type of configuration surving this class
        /// </summary>
        /// <returns>The name of configuration type</returns>
        private string GetConfigType()
        {
            return nameof(ObjectEvaluationDataSet);
        }


        /// <summary>
        /// Saves states of buttons that need to be serialized for future use.
        /// </summary>
        /// <param name="anObject"></param>
        private void SaveRuntimeSettings(AlfaPresentationObject anObject)
        {
            var modelSrc = Cntx.ModelSource;
            var state = anObject.FindButtonByName(SHOW_COMPUTED_INDICATORS_BUTTON_NAME).Tag as ShowButtonState;
            // A null Tag removes the stored entry instead of writing one, so the next load falls
            // back to the default.
            if (state == null)
            {
                modelSrc.POConfigurationManager.Remove(modelSrc.User.Name, GetConfigName(), GetConfigType());
                return;
            }

            // Newtonsoft serializes the record's IsShown property, for example as
            // {"IsShown":true}.
            var serialized = JsonConvert.SerializeObject(state);
            modelSrc.POConfigurationManager.WriteToDB(modelSrc.User.Name, GetConfigName(), GetConfigType(), serialized);
        }

        /// <summary>
        /// Loads states of buttons that need to be serialized
        /// </summary>
        /// <param name="anObject"></param>
        private void LoadRuntimeSettings(AlfaPresentationObject anObject)
        {
            var showComputedIndicattorsButton = anObject.FindButtonByName(SHOW_COMPUTED_INDICATORS_BUTTON_NAME);
            if (showComputedIndicattorsButton == null)
                return;

            var modelSrc = Cntx.ModelSource;
            var state = modelSrc.POConfigurationManager.ReadFromDB(modelSrc.User.Name, GetConfigName(), GetConfigType());
            // A missing or empty stored string gives the default (hidden) state. Otherwise the
            // stored JSON is deserialized into the record.
            ShowButtonState? stateObj = !string.IsNullOrEmpty(state) ? JsonConvert.DeserializeObject<ShowButtonState>(state) : new ShowButtonState(DEFAULT_SHOW_COMPUTED_INDICATORS);
            showComputedIndicattorsButton.Tag = stateObj;
        }

        /// Metodo usato per ottenere i dati associati all'oggetto da visualizzare
        /// Può restituire un oggetto o un dataset
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                aspectRef = Cntx.GetRefValue(anObject.ContextReference, "Aspect");
                var showComputedIndicatorsButton = anObject.FindButtonByName(SHOW_COMPUTED_INDICATORS_BUTTON_NAME);
                // Without the toggle button, computed indicators are always included. With it,
                // they are included only when the Tag holds IsShown true, and a null Tag counts as
                // false.
                var showComputedIndicators = showComputedIndicatorsButton != null ? (showComputedIndicatorsButton.Tag as ShowButtonState)?.IsShown == true : true;

                var evMgr = new EvaluationManager(Cntx);
                evMgr.Aspect = aspectRef;
                // In Design view, only existing or obligatory indicators are requested, and
                // further down the dataset is made read-only.
                bool onlyExistingOrObligatoryIndicators = anObject.View?.ViewMode == AppViewMode.Design;
                // The filter keeps every type while computed indicators are shown; otherwise only
                // non-computable types pass. Example: showComputedIndicators false and
                // IsComputable true gives false, so the type is dropped.
                anObject.DataSet = evMgr.CreateIndicatorDataSet(baseReference, onlyExistingOrObligatoryIndicators, (indicatorType) => showComputedIndicators || !indicatorType.IsComputable);

                // With no dataset, every button is disabled and the legend and remaining steps are
                // skipped.
                if (anObject.DataSet == null)
                {
                    anObject.EnableAllButtons(false);
                    return;
                }

                // Profile filtering is applied only when the view's rescan mode is not Normal.
                if (anObject.View.RescanMode != PORescanMode.Normal)
                {
                    evMgr.FilterIndicatorDataSetByUserProfiles(anObject.DataSet);
                }

                anObject.DataSet.IsSortable = false; // Sorting disabled on custom-columns dataset
                if (anObject.DataSet != null && anObject.DataSet.Count > 0)
                {
                    if (onlyExistingOrObligatoryIndicators)
                    {
                        EvaluationManager.MakeDataSetReadOnly(Cntx, anObject.DataSet, true);
                    }
                    anObject.EnableButton("EditEvaluation", true);
                    anObject.EnableButton("SetDefaultValues", true);
                    // Restores the row selected before an edit. Example: iSelRow 3 calls
                    // Select(3), and the reset to -1 keeps it from being applied on a later
                    // refresh.
                    if (iSelRow != -1)
                    {
                        anObject.DataSet.Select(iSelRow);
                    }
                    iSelRow = -1;
                }
                else
                {
                    anObject.EnableButton("EditEvaluation", false);
                    anObject.EnableButton("SetDefaultValues", false);
                }

                // This runs for both empty and filled datasets.
                evMgr.MarkEditableIndicators(anObject.DataSet);

                AlfaPOLegendGroup group = anObject.CreateLegend(110).CreateGroup();

                anObject.Legend.VisibleSize = new Size(0, 40);
                AlfaPOLegendItem r = group.CreateRectangle(SolTr.Translate("Calculated Indicators"), Color.Bisque, Color.RosyBrown);
                r.RectangleSize = new Size(40, 18);
            }
            catch (Exception ex)
            {
                // Errors are reported through ErrorState instead of propagating to the caller.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// Do actions
        /// anInfo.Name identifica la azione in base all'attributo Target della riga dell'analisi funzionale sorgente
        /// se sono presenti dei parametri sono disponibili nella proprietà anInfo.Parameters
        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "SetDefaultValues":
                        // The cast assumes the handler is bound to a dataset presentation object.
                        var dataSet = ((AlfaPresentationDataSet)anObject).DataSet;

                        if (dataSet == null || dataSet.Count == 0)
                            return;

                        var eManager = new EvaluationManager(Cntx);
                        eManager.Aspect = aspectRef;
                        eManager.CreateDefaultIndicators(baseReference, dataSet);

                        break;
                    case "ComputeIndicators":

                        // Works on the base object alone, so no dataset or selection is needed.
                        eManager = new EvaluationManager(Cntx);
                        eManager.Aspect = aspectRef;
                        eManager.ComputeAutoIndicatorFlex(baseReference);
                        break;
                    case "ShowComputedIndicators":
                        var button = anInfo.Button;
                        var wasIsStateShown = button.Tag as ShowButtonState;
                        // This holds the new IsShown value: true when the previous state was
                        // hidden or missing, false when it was shown.
                        var removeComputedIndicators = wasIsStateShown?.IsShown != true;
                        button.Tag = new ShowButtonState(removeComputedIndicators);
                        // The new state is saved before the caption is refreshed. OnGetData reads
                        // the Tag on the next data load.
                        SaveRuntimeSettings(anObject);
                        SetShowButtonCaption(button);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// Evento eseguito appena prima di un inserimento, modifica o cancellazione nella modalità edit dell'oggetto
        /// anInfo.Name identifica il tipo di operazione
        [AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.DataSet == null)
                    return;

                // The first selected row is stored so that the following OnGetData selects it
                // again after the edit.
                var idxs = anObject.DataSet.SelectedIndexes;
                if (idxs.Count != 0)
                {
                    iSelRow = idxs[0];
                }

                // GroupEdit works on the whole object: it passes the base reference and the aspect
                // and needs no selected row.
                if (anInfo.Name == "GroupEdit")
                {
                    anObject.Globals["Aspect"] = aspectRef;
                    anInfo.Reference = baseReference;
                }
                else
                {
                    // All other operations need a selected row; without one they return with
                    // anInfo unchanged.
                    if (idxs.Count == 0)
                        return;

                    int row = idxs[0];
                    // The row's own reference is the indicator type. The EvaluationType and
                    // IndicatorRef columns give the evaluation type and the stored indicator, if
                    // there is one.
                    AlfaReference indTypeRef = anObject.DataSet[row].Reference;
                    AlfaReference evTypeRef = anObject.DataSet.GetReference(row, "EvaluationType");
                    AlfaReference indRef = anObject.DataSet.GetReference(row, "IndicatorRef");

                    var evMgr = new EvaluationManager(Cntx);
                    var evType = evMgr.GetEvaluationType(evTypeRef);

                    if (evType == null)
                        throw new AlfaSolutionException(SolTr.Translate("The evaluation type does not exist."));

                    var indType = evType.IndicatorTypes.Find(indTypeRef);

                    if (indType == null)
                        throw new AlfaSolutionException(SolTr.Translate("The indicator type does not exist."));
                    // Externally computed and aggregated types are rejected before any instance is
                    // prepared, so they cannot be edited.
                    if (indType.ExternComputed)
                        throw new AlfaSolutionException(SolTr.Translate("This is an externally computed indicator type and therefore cannot be edited."));
                    if (indType.IsComputation)
                        throw new AlfaSolutionException(SolTr.Translate("This is an aggregated indicator type and therefore cannot be edited."));

                    // An empty IndicatorRef means no indicator exists yet. A temporary instance is
                    // created and filled, named from evaluation type and indicator type, for
                    // example "Risk:Availability".
                    if (indRef.IsEmpty)
                    {
                        var indClass = Cntx.ModelSource.FindClassByName("Indicator");
                        var inst = Cntx.ModelSource.CreateTmpInstance(indClass);
                        if (inst == null)
                            throw new AlfaSolutionException(SolTr.Translate("Cannot create the indicator."));
                        anInfo.Instance = inst;
                        inst.PutValue("Name", evType.Name + ":" + indType.Name);
                        inst.PutValue("Object", baseReference);
                        inst.PutValue("EvaluationType", evTypeRef);
                        inst.PutValue("IndicatorType", indTypeRef);
                    }
                    else
                    {
                        // An existing indicator is opened for update, and its name is refreshed
                        // from the current type names.
                        var inst = Cntx.GetInstanceForUpdate(indRef);
                        if (inst == null)
                            throw new AlfaSolutionException(SolTr.Translate("The indicator does not exist."));
                        inst.PutValue("Name", evType.Name + ":" + indType.Name);
                        anInfo.Instance = inst;
                    }
                    anObject.Globals["Aspect"] = aspectRef;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// Evento eseguito appena prima del passaggio in modalità edit dell'oggetto
        /// Utile per impostare i riferimenti dell'oggetto da passare al pannello navigato
        [AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                var idxs = anObject.DataSet.SelectedIndexes;

                if (idxs.Count == 0)
                    return;

                int row = idxs[0];
                AlfaReference indTypeRef = anObject.DataSet[row].Reference;
                AlfaReference indRef = anObject.DataSet.GetReference(row, "IndicatorRef");
                // A row without a stored indicator does not navigate; anInfo is left as it was.
                if (indRef.IsEmpty)
                {
                    return;
                }

                anInfo.Reference = indRef;
                string classAndStereotypeName = Cntx.GetClassAndStereotypeName(indRef);
                (AlfaViewType viewType, string viewName) = Cntx.ModelSource.Solution.GetClassNavigationView(classAndStereotypeName);
                
                // When the solution defines no navigation view for the class, the fixed object
                // view IND_ObjectView is used instead.
                if (string.IsNullOrEmpty(viewName))
                {
                    anInfo.View = AlfaObjectDef.CreateViewLink(AlfaViewType.ObjectView, "IND_ObjectView");
                }
                else
                {
                    anInfo.View = AlfaObjectDef.CreateViewLink(viewType, viewName);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// Evento chiamato quando viene cambiato il valore di una proprietà dal trigger "Key Changed"
        [AlfaMethodAttribute("PresentationObjectHandler", "OnMasterPropertyValueChanged")]
        public void OnInlineValueEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Only a PageableDataSetBasedPO provides the dataset; any other object leaves the
            // handler at once.
            var ds = (anObject as PageableDataSetBasedPO)?.DataSet;

            if (ds == null)
                return;

            // Only the first entry of the latest update info is handled, and its row's Changed
            // flag is cleared at the end.
            var lui = anObject.LatestUpdateInfo.FirstOrDefault();

            if (lui == null)
                return;

            var evMgr = new EvaluationManager(Cntx);
            evMgr.Aspect = aspectRef;

            // An open memory transaction is cleared and reused, and this method leaves it open.
            // Otherwise a local transaction is started here and ended in the finally block.
            var transaction = Cntx.ModelSource.MemTransaction;
            var localTransaction = false;
            if (transaction != null)
            {
                transaction.Clear();
            }
            else
            {
                Cntx.StartTransaction();
                localTransaction = true;
            }

            var commit = false;
            try
            {
                evMgr.UpdateEvaluation(baseReference, ds, true);
                // The local transaction is committed only when UpdateEvaluation returns. If it
                // throws, it is ended without commit, the exception propagates, and the row stays
                // marked as changed.
                commit = true;
            }
            finally
            {
                if (localTransaction)
                {
                    Cntx.EndTransaction(commit);
                }

            }

            lui.Row.Changed = false;
        }

        /// <summary>
        /// Stored in the toggle button's Tag and serialized as JSON for per-user storage.
        /// </summary>
        private record ShowButtonState(bool IsShown);
    }
}
