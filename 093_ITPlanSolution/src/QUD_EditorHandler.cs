/*
 * Edits a dependency between a source question and a target question. On entering, the source
 * question is set from the activator view's object, and the target question control is locked once
 * a dependency record exists for this object. Two answer-list handlers fill the source question's
 * answers, preselect the stored excluding or including answers, and show the source question's
 * name in the current culture where a translation exists. On a confirmed exit the input is
 * validated, and the dependency type is derived from which answer list is filled. Values spliced
 * into SQL text first pass through SqlQuote.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;
using System.Collections;
using Newtonsoft.Json.Linq;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class QUD_EditorHandler : AlfaExecutable
    {
        public QUD_EditorHandler()
        {}

        /// <summary>
        /// Doubles each single quote in the value's string form so it fits inside a quoted SQL
        /// literal; for example, O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlQuote(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            // Validation is skipped when the dialog was cancelled or when an earlier step already
            // reported an error.
            if (!bRes)
                return;

            if (aView.ErrorState.IsError)
                return;

            try
            {
                // Check if excluding and including answers are provided at the same time
                ArrayList excludingAnswers = (ArrayList)Cntx.GetRefArrayValue(aView.BaseReference, "TargetExcludingAnswers");
                AlfaRefArray includingAnswers = Cntx.GetRefArrayValue(aView.BaseReference, "TargetIncludingAnswers");
                // Exactly one of the two answer lists must be non-empty; having none or both
                // raises an error that ErrorState reports.
                if (excludingAnswers.Count == 0 && includingAnswers.Count == 0)
                    throw new Exception(SolTr.Translate("Excluding Answers or Including Answers may be provided. Please correct your input."));
                else if (excludingAnswers.Count > 0 && includingAnswers.Count > 0)
                    throw new Exception(SolTr.Translate("Only one of Excluding Answers and Including Answers may be provided. Please correct your input."));

                // Check if there was a similar dependency
                AlfaReference sourceQuestion = Cntx.GetRefValue(aView.BaseReference, "SourceQuestion");
                AlfaReference targetQuestion = Cntx.GetRefValue(aView.BaseReference, "TargetQuestion");
                // A missing target question stops validation before any SQL is built.
                if (AlfaReference.IsNullOrEmpty(targetQuestion))
                    throw new Exception(SolTr.Translate("Target question is mandatory."));
                // Looks for another dependency row with the same source and target. The REFSTR
                // condition excludes the record being edited, so saving an existing dependency
                // again does not match itself.
                string SQL = " SELECT 1 FROM QUESTIONDEPENDENCY" +
                    " WHERE SOURCEQUESTION = '" + SqlQuote(sourceQuestion) + "' AND TARGETQUESTION = '" + SqlQuote(targetQuestion) + "' AND REFSTR != '" + SqlQuote(aView.BaseReference) + "'";
                AlfaDataSet dscheck = ((AlfaDataSet)Cntx.ModelSource.GetDataSetSql(SQL));
                if (dscheck.Count > 0)
                    throw new Exception(SolTr.Translate("There is already an existing dependency between the selected questions."));

                // Excluding is the default; since validation guarantees exactly one list is
                // filled, a non-empty including list means Including.
                string dependencyType = QuestionnaireIndicatorManager.QuestionDependencyTypes.Excluding.ToString();
                if (includingAnswers.Count > 0)
                    dependencyType = QuestionnaireIndicatorManager.QuestionDependencyTypes.Including.ToString();
                Cntx.PutValue(aView.BaseReference, "DependencyType", dependencyType);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            //Check if there any existing dependency related to this
            string SQL = "SELECT 1 FROM QUESTIONDEPENDENCY WHERE REFSTR = '" + SqlQuote(aView.BaseReference) + "'";
            AlfaDataSet ds = ((AlfaDataSet)Cntx.ModelSource.GetDataSetSql(SQL));
            if (ds.Count > 0)
            {
                IAlfaControl ctrl = aView.FindControl("edtTargetQuestion");
                if (ctrl != null)
                    ctrl.Enabled = false;
            }
            // The source question is always the object of the view that opened this editor,
            // overwriting any stored value.
            AlfaReference srcref = aView.Activator.BaseReference;
            Cntx.PutValue(aView.BaseReference, "SourceQuestion", srcref);
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAnswer(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Get existing answers and the source question
                AlfaRefArray excludingAnswers = Cntx.GetRefArrayValue(aView.BaseReference, "TargetExcludingAnswers");
                // Re-sets SourceQuestion from the activator, as OnEnterView does.
                AlfaReference sourceQuestion = aView.Activator.BaseReference;
                Cntx.PutValue(aView.BaseReference, "SourceQuestion", sourceQuestion);
                //Fill the source question name
                string questionname = Cntx.GetStrValue(sourceQuestion, "Name");
                IAlfaControl cntl = aView.FindControl("SourceQuestion");
                if (cntl != null)
                {
                    int lcid = Cntx.ModelSource.CurrentCulture.LCID;
                    // The stored name is replaced by its translation only when a translation is
                    // defined and the current culture differs both from the default base culture
                    // and from LCID 127. Otherwise the stored name is shown.
                    if (lcid != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture && lcid != 127)
                    {
                        AlfaValue nameValue = Cntx.GetValue(sourceQuestion, "Name");
                        if (nameValue != null)
                        {
                            AlfaTrValue translation = nameValue.GetTranslation(lcid);
                            if (translation != null && translation.Defined())
                                questionname = translation.Datum;
                        }
                    }
                    cntl.Data = questionname;
                }

                // Answers come from the answer set that the source question's Range references.
                AlfaReference answerSetRef = Cntx.GetRefValue(sourceQuestion, "Range");
                AlfaSql SQL = new AlfaSql("Answer", "Name");
                SQL.Where = " AnswerSet = '" + SqlQuote(answerSetRef) + "'";
                AlfaDataSet addataset = Cntx.ModelSource.GetDataSet(SQL);
                // Clears every selection and then marks the stored excluding answers, so the
                // control shows exactly what is saved.
                addataset.SelectAll(false);
                if (excludingAnswers != null && excludingAnswers.Count > 0)
                    addataset.Select(excludingAnswers, true);
                addataset.Sort();
                aCtrl.DataSet = addataset;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// Same steps as OnGetAnswer, except that it preselects the stored including answers
        /// instead of the excluding ones.
        /// </summary>
        public void OnGetIncludingAnswer(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Get existing answers and the source question
                AlfaRefArray includingAnswers = Cntx.GetRefArrayValue(aView.BaseReference, "TargetIncludingAnswers");
                AlfaReference sourceQuestion = aView.Activator.BaseReference;
                Cntx.PutValue(aView.BaseReference, "SourceQuestion", sourceQuestion);
                //Fill the source question name
                string questionname = Cntx.GetStrValue(sourceQuestion, "Name");
                IAlfaControl cntl = aView.FindControl("SourceQuestion");
                if (cntl != null)
                {
                    int lcid = Cntx.ModelSource.CurrentCulture.LCID;
                    if (lcid != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture && lcid != 127)
                    {
                        AlfaValue nameValue = Cntx.GetValue(sourceQuestion, "Name");
                        if (nameValue != null)
                        {
                            AlfaTrValue translation = nameValue.GetTranslation(lcid);
                            if (translation != null && translation.Defined())
                                questionname = translation.Datum;
                        }
                    }
                    cntl.Data = questionname;
                }

                AlfaReference answerSetRef = Cntx.GetRefValue(sourceQuestion, "Range");
                AlfaSql SQL = new AlfaSql("Answer", "Name");
                SQL.Where = " AnswerSet = '" + SqlQuote(answerSetRef) + "'";
                AlfaDataSet addataset = Cntx.ModelSource.GetDataSet(SQL);
                addataset.SelectAll(false);
                // Stored including answers are marked only after all selections have been cleared.
                if (includingAnswers != null && includingAnswers.Count > 0)
                    addataset.Select(includingAnswers, true);
                addataset.Sort();
                aCtrl.DataSet = addataset;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
