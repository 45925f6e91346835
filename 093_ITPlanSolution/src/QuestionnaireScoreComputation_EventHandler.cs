/*
 * Handles a task event that recomputes questionnaire indicator scores. OnExecute reads @UserRef,
 * @Questionnaire and @Objects from the event parameters and checks them against the model. It then
 * passes the questionnaire instance, the optional user and the optional object list to
 * QuestionnaireComputeScore. That method queries the distinct user and object pairs stored for the
 * questionnaire, groups the objects by user and runs the question-set and category score
 * computations for each pair, gathering failures into one exception. Exceptions raised after the
 * status object is created end up in the returned ErrorState instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;

namespace ITPlanSolution
{
    [AlfaClass("EvenCodeHandler")]
    public class QuestionnaireScoreComputation_EventHandler: AlfaExecutable
    {
        /// <summary>
        /// Returns an Ok state with "Event processed." on success; a missing or empty questionnaire
        /// also returns Ok, with a message that no scores were computed.
        /// </summary>
        [AlfaMethod("EvenCodeHandler", "OnExecute")]
        public ErrorState OnExecute(AEMF_TaskEventArg arg)
        {
            ErrorState es = new ErrorState();
            es.Error = AppError.Ok;
            es.Message = SolTr.Translate("Event processed.");
            try
            {
                AlfaModelSource myModelSource = this.Cntx.ModelSource;
                AlfaDatabase myAlfaDB = this.Cntx.ModelSource.DB;
                string userRefStr = "";
                AlfaReference userRef = AlfaReference.Empty;
                AlfaReference questionnaireRef = AlfaReference.Empty;
                AlfaRefArray objects = new AlfaRefArray();
                AlfaInstance anInst = null;

                // Check the arguments
                if (arg.Parameters != null && arg.Parameters.Count > 0)
                {
                    // Only one user
                    if (arg.Parameters.ContainsKey("@UserRef"))
                    {
                        userRefStr = arg.Parameters["@UserRef"];
                    }
                    // An empty value, "0-0-0" or "NULL" leaves userRef empty, which means no user
                    // filter is applied.
                    if (!string.IsNullOrEmpty(userRefStr) && userRefStr != "0-0-0" && userRefStr != "NULL")
                    {
                        try
                        {
                            userRef = new AlfaReference(userRefStr);
                        }
                        catch (Exception)
                        {
                            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@UserRef", userRefStr));
                        }
                        // The reference must name an existing user; that user's own Reference then
                        // replaces the parsed one.
                        AlfaUser user = myModelSource.UserManager.ReadUser(userRef);
                        if (user == null)
                        {
                            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@UserRef", userRefStr));
                        }
                        userRef = user.Reference;
                    }

                    // Questionnaire instance
                    string questionnaireStr = "";
                    if (arg.Parameters.ContainsKey("@Questionnaire"))
                    {
                        questionnaireStr = arg.Parameters["@Questionnaire"];
                    }
                    // The same placeholder values as for the user end processing here with an Ok
                    // status instead of an error.
                    if (string.IsNullOrEmpty(questionnaireStr) || questionnaireStr == "0-0-0" || questionnaireStr == "NULL")
                    {
                        es.Message = SolTr.Translate("The questionnaire indicator is empty. The questionnaire indicator scores will not be computed.");
                        return es;
                    }
                    else
                    {
                        try
                        {
                            questionnaireRef = new AlfaReference(questionnaireStr);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
                            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Questionnaire", questionnaireStr));
                        }
                        if (QuanoLix.AlfaReference.IsNullOrEmpty(questionnaireRef))
                        {
                            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Questionnaire", questionnaireStr));
                        }
                        try
                        {
                            // A null lookup and a failing lookup give the same invalid-argument
                            // message; the exception from the null case is caught just below and
                            // rethrown in that form.
                            anInst = myAlfaDB.ModelSource.GetInstance(questionnaireRef);
                            if (anInst == null)
                            {
                                throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Questionnaire", questionnaireStr));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
                            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Questionnaire", questionnaireStr));
                        }
                    }

                    // Objects
                    string objectsStr = "";
                    if (arg.Parameters.ContainsKey("@Objects"))
                    {
                        objectsStr = arg.Parameters["@Objects"];
                    }
                    // Empty entries and duplicates are removed before parsing; any entry that is
                    // not a valid reference fails the whole event, with the parse message
                    // appended.
                    if (!string.IsNullOrEmpty(objectsStr) && objectsStr != "NULL")
                    {
                        AlfaStrArray objectStrs = new AlfaStrArray(objectsStr, ",");
                        objectStrs.RemoveAllEmptyLines();
                        objectStrs.RemoveDuplications();
                        for (int i = 0; i < objectStrs.Count; i++)
                        {
                            try
                            {
                                AlfaReference reference = new AlfaReference(objectStrs[i]);
                                objects.Add(reference);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
                                throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Objects", objectsStr) + ":" + ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    es.Message = SolTr.Translate("The questionnaire indicator is empty. The questionnaire indicator scores will not be computed.");
                    return es;
                }

                // Any scoring failure is wrapped with the questionnaire reference, and the outer
                // catch then turns it into the returned ErrorState.
                string logLine = SolTr.Translate("An error occurred computing the questionnaire score:\t{0}\tfor questionnaire:\t{1}.");

                try
                {
                    QuestionnaireComputeScore(anInst, userRef, objects);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format(logLine, ex.Message, questionnaireRef.ToString()));
                }
            }
            catch (Exception ex)
            {
                // Turns any failure into an error state, so the method returns instead of
                // throwing.
                es = new ErrorState(ex);
            }

            return es;
        }

        /// <summary>
        /// Checks that both classes exist, loads the distinct user and object pairs for the
        /// questionnaire and scores each pair.
        /// </summary>
        private void QuestionnaireComputeScore(AlfaInstance anInst, AlfaReference userRef, AlfaRefArray objects)
        {
            AlfaModelSource ms = this.Cntx.ModelSource;
            AlfaDatabase myAlfaDB = this.Cntx.ModelSource.DB;

            // The name of classes 
            if (Cntx.ModelSource.FindClassByName("QuestionaryIndicator") == null)
            {
                throw new Exception(SolTr.Translate("Class does not exist: ") + "QuestionaryIndicator");
            }

            if (Cntx.ModelSource.FindClassByName("Questionary") == null)
            {
                throw new Exception(SolTr.Translate("Class does not exist: ") + "Questionary");
            }

            string logLine = SolTr.Translate("An error occurred computing the questionnaire score:\t'{0}'\tfor Questionnaire:\t{1} \tuser:\t{2} \tobject:\t{3}.");

            Dictionary<AlfaReference, AlfaRefArray> objUsers = new Dictionary<AlfaReference, AlfaRefArray>();
            // For collaborative questionnaires the user filter is dropped, so rows of all users
            // are scored and log lines show (*) in place of the user.
            bool isCollaborative = ms.Context.GetBoolValue(anInst.Reference, "IsCollaborative");
            // GROUP BY makes each user and object pair appear once; the object filter is added
            // only when objects were passed.
            string sql = "SELECT A_USER, A_OBJECT FROM QUESTIONARYINDICATOR \r\n" +
                                     " WHERE QUESTIONARY = '" + anInst.Reference.ToString() + "' \r\n";
            if (!AlfaReference.IsNullOrEmpty(userRef)
                && !isCollaborative)
            {
                sql += " AND A_USER = '" + userRef.ToString() + "' \r\n";
            }
            if (objects.Count > 0)
            {
                sql += " AND A_OBJECT IN " + objects.ToString_NativeSql() + " \r\n";
            }
            sql += " GROUP BY A_USER, A_OBJECT ";

            AlfaDataSet questionaryIndicatorDSet = ms.Context.ModelSource.GetDataSetSql(sql);

            for (int i = 0; i < questionaryIndicatorDSet.Count; i++)
            {
                AlfaReference a_User = questionaryIndicatorDSet.GetReference(i, "A_USER");
                AlfaReference object_ = questionaryIndicatorDSet.GetReference(i, "A_OBJECT");
                AlfaRefArray objectsInUsers = new AlfaRefArray();
                // Rows with an empty user or object are skipped. For rows (U1,O1), (U1,O2) and
                // (U2,O1) the map ends as U1 to [O1,O2] and U2 to [O1].
                if (!AlfaReference.IsNullOrEmpty(object_)
                    && !AlfaReference.IsNullOrEmpty(a_User))
                {
                    // TryGetValue sets the out list to null when the user is absent, hence the
                    // null check below. An existing entry is removed first because Dictionary.Add
                    // throws on a duplicate key.
                    if (objUsers.TryGetValue(a_User, out objectsInUsers))
                    {
                        objUsers.Remove(a_User);
                    }
                    if (objectsInUsers == null)
                    {
                        objectsInUsers = new AlfaRefArray();
                    }
                    if (!objectsInUsers.Contains(object_))
                    {
                        objectsInUsers.Add(object_);
                    }
                    objUsers.Add(a_User, objectsInUsers);
                }
            }

            string processing = SolTr.Translate("Processing user:\t{0} object:\t{1}.");
            string logMessage = "";
            foreach (KeyValuePair<AlfaReference, AlfaRefArray> obUsr in objUsers)
            {
                for (int u = 0; u < obUsr.Value.Count; u++)
                {
                    AlfaReference user = obUsr.Key;
                    AlfaReference object_ = obUsr.Value[u];
                    string userString = "(*)";
                    if (!isCollaborative)
                    {
                        userString = user.ToString();
                    }

                    try
                    {
                        // Question-set scores are computed before category scores for the same
                        // user, questionnaire and object.
                        QuestionnaireIndicatorManager.ComputeQuestionSetScore(myAlfaDB.ModelSource.Context, user, anInst.Reference, object_);
                        QuestionnaireIndicatorManager.ComputeQuestionSetCategoryScore(myAlfaDB.ModelSource.Context, user, anInst.Reference, object_);
                    }
                    catch (Exception ex)
                    {
                        // A failure for one pair is logged and the loop moves on; all gathered
                        // messages are thrown together once the loop ends.
                        logMessage += string.Format(logLine, ex.Message, anInst.Reference.ToString(), userString, object_.ToString()) + " \r\n";
                    }
                }
            }

            if (!string.IsNullOrEmpty(logMessage))
            {
                throw new Exception(logMessage);
            }
        }

    }
}
