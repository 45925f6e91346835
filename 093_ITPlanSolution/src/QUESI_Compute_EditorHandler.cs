/*
 * Backs an editor view over one questionnaire indicator record: it fills the answer picker, shows
 * read-only details and scores, recomputes scores on a button click and marks the view's activator
 * when the view closes with success. The view's base reference is the indicator, and every handler
 * reads its Question, Answer, Questionary, User and Object values from it through the context.
 * OnGetAnswer uses GetAnswerRefs to gather the answers of the question's range. The score refresh
 * after a button click repeats the same QuestionaryIndicator query and display rules that
 * OnEnterView uses, so the two stay in step.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using QuanoLix;
using ObdaLix;
using ITPlanSolution;
using System;
using System.Data;
using System.Resources;
using System.Text;
using System.Xml.Schema;

namespace ITPlanSolution
{
    #region Editor handler
    /// <summary>
    /// Each handler method below is bound to a view event by its AlfaMethod attribute rather than
    /// called directly. The class keeps no fields of its own and works only through the context and
    /// the view passed in.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class QUESI_Compute_EditorHandler : AlfaExecutable
    {
        #region Constructors

        public QUESI_Compute_EditorHandler()
        {
        }


        #endregion Constructors


        #region Methods
        /// <summary>
        /// Returns the references of answers that belong to one answer set, or of every answer when
        /// aGroup is null or empty, reading ANSWER through a raw SQL query on the model source.
        /// </summary>
        public AlfaRefArray GetAnswerRefs(AlfaReference aGroup)
        {
            AlfaRefArray answerRefs = new AlfaRefArray();
            string s = "";

            // The always-true "1 = 1" condition lets the optional filter below be appended with a
            // leading AND whether or not it is used.
            s = s + " SELECT REFSTR FROM ANSWER WHERE 1 = 1 ";

            if (!AlfaReference.IsNullOrEmpty(aGroup))
            {
                s = s + " AND ANSWERSET = " + aGroup.ToSqlString();
            }

            // One reference is taken from the REFSTR column of each returned row; an empty result
            // gives an empty array, not null.
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(s);
            for (int i = 0; i < ds.Count; i++)
            {
                answerRefs.Add(ds.GetReference(i, "REFSTR"));
            }

            // Duplicate references are dropped before returning, so callers get each answer at
            // most once.
            answerRefs.RemoveDuplications();
            return answerRefs;
        }

        #endregion Methods

        #region Event handling
        /// <summary>
        /// Builds the choice list for the answer control. It finds the range of the indicator's
        /// question, loads the answers of that range one by one, marks the indicator's current
        /// answers as selected, adds a blank choice and sorts. Any exception is recorded on the
        /// view's first dataset presentation object instead of being thrown.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAnswer(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaRefArray answerRefs = Cntx.GetRefArrayValue(aView.BaseReference, "Answer");
                AlfaReference questionRef = Cntx.GetRefValue(aView.BaseReference, "Question");
                AlfaSql sql = new AlfaSql("Question", "Range", "Range");
                sql.Where = " RefStr like " + questionRef.ToSqlString();

                AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                AlfaReference answerRange = null;
                // Only the first matching question row is used; when no row matches, answerRange
                // stays null and GetAnswerRefs then returns every answer.
                if (dataSet.Count > 0)
                {
                    answerRange = dataSet.GetReference(0, "Range");
                }

                AlfaRefArray groupRefs = GetAnswerRefs(answerRange);

                sql = new AlfaSql("Answer", "Name", "Name");
                // This first query seeds ds with the Answer rows that match this fixed AnswerSet
                // value, and each answer of the range is appended to it below.
                sql.Where = " AnswerSet = '0-0-0' ";

                AlfaDataSet ds = Cntx.GetDataSet(sql);
                for (int i = 0; i < groupRefs.Count; i++)
                {
                    sql = new AlfaSql("Answer", "Name", "Name");
                    if (!AlfaReference.IsNullOrEmpty(groupRefs[i]))
                    {
                        sql.Where = " RefStr = " + groupRefs[i].ToSqlString() + " ";
                    }

                    // Each lookup returns at most the one answer named by its reference and is
                    // merged into ds. The false argument is passed as the code shows, and its
                    // meaning is set by AddDataSet.
                    ds.AddDataSet(Cntx.GetDataSet(sql), false);

                }

                if (answerRefs != null)
                {
                    // Rows whose references are among the indicator's saved answers are marked as
                    // selected, so the control opens showing the current choice.
                    ds.Select(answerRefs, true);
                }

                // A blank row with an empty reference is added so that "no answer" is also a
                // choice. Sort is called after this, so the blank row is ordered with the other
                // rows.
                ds.AddEmptyRow().Reference = AlfaReference.Empty;
                ds.Sort();
                aCtrl.DataSet = ds;
            }
            catch (Exception anException)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(anException);
            }
        }

        /// <summary>
        /// Fills the view's display controls once on entry: the object's name, the question name,
        /// the chosen answers, the questionnaire name, the user (only for non-collaborative
        /// questionnaires), the two flags and the two scores. Any control missing from the view is
        /// skipped, and an exception is recorded on the view's error state.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference viewRef = aView.BaseReference;  // QuestionaryIndicator
                AlfaReference questionaryRef = Cntx.GetRefValue(viewRef, "Questionary");
                bool collaborative = Cntx.GetBoolValue(questionaryRef, "IsCollaborative");
                bool completed = Cntx.GetBoolValue(viewRef, "IsCompleted");
                
                AlfaReference userRef = Cntx.GetRefValue(viewRef, "User");

                AlfaReference objectRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                IAlfaControl firstCtrl = aView.FindControl("ObjectName");
                if (firstCtrl != null && !AlfaReference.IsNullOrEmpty(objectRef))
                {
                    // The object reference carries only a class id, so the class name is read from
                    // ALFACLASS first and then used to query that class's Name column.
                    string classSql = " SELECT CLASSNAME FROM ALFACLASS WHERE CLASSID = " + objectRef.ClassId.ToString();
                    AlfaDataSet classDataSet = Cntx.ModelSource.GetDataSetSql(classSql);
                    string className = "";
                    if (classDataSet.Count > 0)
                    {
                        className = classDataSet.GetString(0, "CLASSNAME");
                    }
                    AlfaSql sql = new AlfaSql(className, "Name", "Name");
                    // The whole class is queried without a filter, and the row matching objectRef
                    // is then picked out by reference.
                    AlfaValue name = Cntx.GetDataSet(sql).GetValueByRowRef(objectRef, "Name");
                    firstCtrl.Data = (String)name.Datum;
                }

                // objectRef is reused for the question from here on, and the answer block below
                // tests the answer array.
                objectRef = Cntx.GetRefValue(aView.BaseReference, "Question");
                firstCtrl = aView.FindControl("QuestionName");
                if (firstCtrl != null)
                {
                    AlfaSql sql = new AlfaSql("Question", "Name,Description", "Name");
                    sql.Where = " RefStr = '" + objectRef.ToString() + "' ";
                    AlfaValue name = Cntx.GetDataSet(sql).GetValueByRowRef(objectRef, "Name");
                    firstCtrl.Data = (String)name.Datum;
                }
                firstCtrl = aView.FindControl("AnswerName");
                AlfaRefArray answerRefs = Cntx.GetRefArrayValue(aView.BaseReference, "Answer");

                // With no saved answers, the AnswerName control keeps whatever value it already
                // has.
                if (answerRefs != null && answerRefs.Count > 0)
                {
                    AlfaSql sql = new AlfaSql("Answer", "Name,Description", "Name");
                    sql.Where = " RefStr IN  " + answerRefs.ToString_NativeSql() + " ";
                    AlfaDataSet questionDs = Cntx.GetDataSet(sql);
                    if (firstCtrl != null)
                    {
                        string ans = "";
                        // The names follow the order of answerRefs, each one followed by a space.
                        // For example, answers named "Yes" and "Partly" give "Yes Partly ".
                        for (int i = 0; i < answerRefs.Count; i++)
                        {
                            ans += (String)questionDs.GetValueByRowRef(answerRefs[i], "Name").Datum + " ";
                        }
                        firstCtrl.Data = ans;
                    }
                }

                firstCtrl = aView.FindControl("QuestionaryName");
                if (!AlfaReference.IsNullOrEmpty(questionaryRef))
                {
                    AlfaSql sql = new AlfaSql("Questionary", "Name", "");
                    sql.Where = " RefStr = '" + questionaryRef.ToString() + "' ";
                    AlfaDataSet questionaryDs = Cntx.GetDataSet(sql);
                    if (firstCtrl != null)
                    {
                        AlfaValue name = questionaryDs.GetValueByRowRef(questionaryRef, "Name");
                        firstCtrl.Data = (String)name.Datum;
                    }
                }
                // Collaborative questionnaires leave UserName unset. Otherwise the user record is
                // read through the user manager, and a null result leaves the control empty as
                // well.
                if (!collaborative)
                {
                    firstCtrl = aView.FindControl("UserName");
                    if (firstCtrl != null)
                    {
                        AlfaUser user = Cntx.ModelSource.UserManager.ReadUser(userRef);
                        if (user != null)
                        {
                            firstCtrl.Data = user.Name;
                        }
                    }
                }
                firstCtrl = aView.FindControl("IsCollaborative");
                // The flag controls are written only when the flag is true, so a false flag leaves
                // the control at its default value.
                if (firstCtrl != null & collaborative)
                {
                    firstCtrl.Data = "True";
                }
                firstCtrl = aView.FindControl("IsCompleted");
                if (firstCtrl != null & completed)
                {
                    firstCtrl.Data = "True";
                }

                AlfaSql sql2 = new AlfaSql("QuestionaryIndicator", "QuestionSetScore,QuestionSetCategoryScore", "");
                sql2.Where = " RefStr = '" + aView.BaseReference.ToString() + "' ";
                AlfaDataSet indicatorDs = Cntx.GetDataSet(sql2);
                if (indicatorDs.Count > 0)
                {
                    firstCtrl = aView.FindControl("QuestionSetScore");
                    if (firstCtrl != null)
                    {
                        double questionSetScore = indicatorDs.GetReal(0, "QuestionSetScore");
                        // A negative score is left undisplayed. For example, a stored -1 leaves
                        // the control as it was, while 0 is shown as "0".
                        if (questionSetScore >= 0)
                        {
                            firstCtrl.Data = questionSetScore.ToString();
                        }
                    }
                    firstCtrl = aView.FindControl("QuestionSetCategoryScore");
                    if (firstCtrl != null)
                    {
                        double questionSetCategoryScore = indicatorDs.GetReal(0, "QuestionSetCategoryScore");
                        if (questionSetCategoryScore >= 0)
                        {
                            firstCtrl.Data = questionSetCategoryScore.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Recomputes the indicator's scores through QuestionnaireIndicatorManager, shows a
        /// translated confirmation in the Result control, then reloads and displays the two stored
        /// scores. Exceptions are not caught here.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            QuestionnaireIndicatorManager.ComputeQuestionIndicatorScores(Cntx, aView.BaseReference);
            IAlfaControl firstCtrl = aView.FindControl("Result");
            if (firstCtrl != null)
            {
                firstCtrl.Data = SolTr.Translate("The questionnaire indicator scores have been computed.");
            }
            // The scores are read again from the data source after the computation, with the same
            // rule as on entry, so only non-negative values are shown.
            AlfaSql sql2 = new AlfaSql("QuestionaryIndicator", "QuestionSetScore,QuestionSetCategoryScore", "");
            sql2.Where = " RefStr = '" + aView.BaseReference.ToString() + "' ";
            AlfaDataSet indicatorDs = Cntx.GetDataSet(sql2);
            if (indicatorDs.Count > 0)
            {
                firstCtrl = aView.FindControl("QuestionSetScore");
                if (firstCtrl != null)
                {
                    double questionSetScore = indicatorDs.GetReal(0, "QuestionSetScore");
                    if (questionSetScore >= 0)
                    {
                        firstCtrl.Data = questionSetScore.ToString();

                    }
                }
                firstCtrl = aView.FindControl("QuestionSetCategoryScore");
                if (firstCtrl != null)
                {
                    double questionSetCategoryScore = indicatorDs.GetReal(0, "QuestionSetCategoryScore");
                    if (questionSetCategoryScore >= 0)
                    {
                        firstCtrl.Data = questionSetCategoryScore.ToString();

                    }
                }
            }
        }

        /// <summary>
        /// Runs when the view closes. It does nothing unless the view was confirmed (bRes is true)
        /// and has no recorded error, and otherwise tags the activating presentation object with
        /// "Y".
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;
            if (aView.ErrorState.IsError)
                return;
            try
            {
                // If the activator is not an AlfaPresentationObject, the cast throws and the inner
                // catch ignores it, so the outer handler never records that case.
                try
                {
                    ((AlfaPresentationObject)aView.Activator).Tag = "Y";
                }
                catch (Exception)
                {
                    ;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
        #endregion Event handling
    }
    #endregion
}
