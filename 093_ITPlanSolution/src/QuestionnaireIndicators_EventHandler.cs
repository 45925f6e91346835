/*
 * Handles an event task that adds questionnaire indicators for a set of objects. OnExecute reads
 * and checks the @UserName, @Questionnaire and @Object parameters, turns them into a questionnaire
 * instance and a list of object references, and passes them to AddQuestionnaireIndicator. That
 * method checks that the questionnaire is approved and not past its target date, and gathers its
 * runtime questions. For each policy, and for each requested object that the policy covers and
 * that has no indicator yet, it creates one QuestionnaireEvaluation and one QuestionaryIndicator
 * per question and person. Any failure comes back as an ErrorState, not as an exception.
 */
using System;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaCore.AlfaClass("EvenCodeHandler")]
    public class QuestionnaireIndicators_EventHandler : AlfaCore.AlfaExecutable
	{
		#region OnExecute

		[AlfaCore.AlfaMethod("EvenCodeHandler", "OnExecute")]
		public QuanoLix.ErrorState OnExecute(AlfaCore.Events.AEMF_TaskEventArg arg)
		{
			// The result starts as Ok. Only the outer catch replaces it with an error state built
			// from the exception.
			QuanoLix.ErrorState oErrorState = new QuanoLix.ErrorState();
			oErrorState.Error = QuanoLix.AppError.Ok;
			oErrorState.Message = SolTr.Translate("Event processed.");

			try
            {
                AlfaCore.IAlfaContext oCntx = this.Cntx;
                AlfaCore.AlfaModelSource oModelSource = this.Cntx.ModelSource;
                AlfaCore.AlfaDatabase oDB = oModelSource.DB;

                QuanoLix.AlfaReference aQuestionaryRef = QuanoLix.AlfaReference.Empty;
                AlfaCore.AlfaRefArray objects = new AlfaCore.AlfaRefArray();
				AlfaCore.AlfaInstance oQuestionantInst = null;
                string creatorUserName = "";

                // With no parameters, the method returns early. Error stays Ok and only the
                // message changes to say the parameters are mandatory.
                if (arg.Parameters != null && arg.Parameters.Count > 0)
                {
                    if (arg.Parameters.ContainsKey("@UserName"))
                        creatorUserName = arg.Parameters["@UserName"];
                    // The literal text "NULL" is treated like a missing user name, so no creation
                    // user is recorded later.
                    if (creatorUserName == "NULL")
                        creatorUserName = "";

                    string sQuestionaryRef = "";
                    if (arg.Parameters.ContainsKey("@Questionnaire"))
                        sQuestionaryRef = arg.Parameters["@Questionnaire"];

                    // Empty, "NULL" and "0-0-0" are rejected before any parsing is tried.
                    if (string.IsNullOrEmpty(sQuestionaryRef) || sQuestionaryRef == "0-0-0" || sQuestionaryRef == "NULL")
                        throw (new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Questionnaire", sQuestionaryRef)));
                    // A parse failure is logged at debug level and replaced by the uniform 'not
                    // valid' message, so the parser's own text stays out of the result.
                    try
                    {
						aQuestionaryRef = new QuanoLix.AlfaReference(sQuestionaryRef);
                    }
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                        throw (new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Questionnaire", sQuestionaryRef)));
                    }

                    if (QuanoLix.AlfaReference.IsNullOrEmpty(aQuestionaryRef))
                        throw (new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Questionnaire", sQuestionaryRef)));

                    // The throw for a null instance is caught by the catch just below, logged, and
                    // thrown again with the same message.
                    try
                    {
                        oQuestionantInst = oDB.ModelSource.GetInstance(aQuestionaryRef);
                        if (oQuestionantInst == null)
                            throw (new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Questionnaire", sQuestionaryRef)));
                    }
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                        throw (new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Questionnaire", sQuestionaryRef)));
                    }

                    string sObjects = "";
                    if (arg.Parameters.ContainsKey("@Object"))
                        sObjects = arg.Parameters["@Object"];
                    if (string.IsNullOrEmpty(sObjects) || sObjects == "NULL")
                        throw (new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Object", sObjects)));

                    // The comma-separated list is split, then empty entries and repeats are
                    // dropped, so "r1,,r2,r1" leaves one r1 and one r2.
                    QuanoLix.AlfaStrArray oRefStr = new QuanoLix.AlfaStrArray(sObjects, ",");

                    oRefStr.RemoveAllEmptyLines();
                    oRefStr.RemoveDuplications();

                    for (int i = 0; i < oRefStr.Count; i++)
                    {
                        try
                        {
                            QuanoLix.AlfaReference aObjectRef = new QuanoLix.AlfaReference(oRefStr[i]);
                            objects.Add(aObjectRef);
                        }
                        catch (Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                            // Unlike the questionnaire checks, this message keeps the parser's
                            // text after a colon, which helps to find the bad entry.
                            throw (new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Object", sObjects) + ":" + ex.Message));
                        }
                    }
                }
                else
                {
                    oErrorState.Message = SolTr.Translate("Parameters '@Questionnaire' and '@Object' are mandatory.");
                    return oErrorState;
                }

				string sErrorMsg = SolTr.Translate("Questionnaire Add Indicators exception :\t{0}\tfor questionnaire :\t{1}.");

				try
				{
					AddQuestionnaireIndicator(oQuestionantInst, objects, creatorUserName);
				}
				catch (Exception e)
				{
					// Wraps any failure from the indicator creation with the questionnaire
					// reference, so the error message names the questionnaire.
					throw (new Exception(string.Format(sErrorMsg, e.Message, aQuestionaryRef.ToString())));
				}
			}
			catch (Exception e)
			{
				// Every exception raised above ends here as an error state, so callers get a
				// result, never an exception.
				oErrorState = new QuanoLix.ErrorState(e);
			}

			return oErrorState;
		}
		#endregion

		#region										AddQuestionnaireIndicator

		/// <summary>
		/// Creates the evaluation and indicator instances for one questionnaire, inside the
		/// caller's transaction or a local in-memory one. It throws on any failed check; the
		/// finally block decides whether local work is kept.
		/// </summary>
		private void AddQuestionnaireIndicator(AlfaCore.AlfaInstance anInst, AlfaCore.AlfaRefArray objects, string creatorUserName)
		{
			string sResStr = "";
			bool bSucccsess = false;

			bool bLocalTransaction = false;
			try
			{
				// A local transaction is opened only when none is active. When one is, the work
				// joins the caller's transaction and is not ended here.
				if(this.Cntx.ModelSource.GetActiveTransaction() == null)
				{
					bLocalTransaction = true;
				}
				
				if(bLocalTransaction)
				{
					this.Cntx.ModelSource.StartInMemoryTransaction(true);
				}

				#region								Setup

				AlfaCore.AlfaModelSource oModelSource = this.Cntx.ModelSource;
				AlfaCore.AlfaDatabase oDB = oModelSource.DB;

				// The required classes are resolved up front, so a missing class fails before any
				// instance is created.
				AlfaCore.AlfaClass oClsQuestionaryIndicator = this.Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
				if (oClsQuestionaryIndicator == null)
					throw (new Exception(SolTr.Translate("Class does not exist: ") + "QuestionaryIndicator"));

				AlfaCore.AlfaClass oClsQuestionaryEvaluation = this.Cntx.ModelSource.FindClassByName("QuestionnaireEvaluation");
				if (oClsQuestionaryEvaluation == null)
					throw (new Exception(SolTr.Translate("Class does not exist: ") + "QuestionnaireEvaluation"));

				AlfaCore.AlfaClass oClsQuestionnary = this.Cntx.ModelSource.FindClassByName("Questionary");
				if (oClsQuestionnary == null)
					throw (new Exception(SolTr.Translate("Class does not exist: ") + "Questionary"));

				string sErrorMsg = SolTr.Translate("Questionnaire Add Indicator exception:\t'{0}'\tfor Questionnaire:\t{1} \tobject:\t{2}.");
	
				Dictionary<QuanoLix.AlfaReference, AlfaCore.AlfaRefArray> map = new Dictionary<QuanoLix.AlfaReference, AlfaCore.AlfaRefArray>();

				string sQuestionnaireStatus = this.Cntx.GetStrValue(anInst, "Status");
				DateTime dtTargetdate = this.Cntx.GetDateTimeValue(anInst, "TargetDate");

				// A questionnaire whose target date is earlier than the current time is refused.
				if (dtTargetdate < DateTime.Now)
					throw (new Exception(SolTr.Translate("Questionnaire target date expired.")));

				AlfaReleaseStatusDef oStatusDef = this.Cntx.ReleaseStatusManager.GetReleaseStatusDef("Questionary");
				string sStatus = this.Cntx.GetStrValue(anInst.Reference, "Status", false);
				// The stored status must equal the approved status defined for the Questionary
				// class.
				if (sStatus != oStatusDef.ApprovedStatus)
					throw (new Exception(string.Format(SolTr.Translate("Questionnaire is not in the aprroved status ('{0}')."), oStatusDef.ApprovedStatus))); 

				AlfaCore.AlfaRefArray aExcludedQuestions = new AlfaCore.AlfaRefArray();
				// When the values are undefined, the excluded questions and the question sets fall
				// back to empty arrays.
				AlfaCore.AlfaValue oExcludedQ = anInst.GetValue("ExcludedQuestions");
				if (oExcludedQ != null && oExcludedQ.Defined())
					aExcludedQuestions = (AlfaCore.AlfaRefArray)oExcludedQ.Datum;

				AlfaCore.AlfaRefArray aIncludedQuestionSets = new AlfaCore.AlfaRefArray();
				AlfaCore.AlfaValue oIncludedQS = anInst.GetValue("QuestionSets");
				if (oIncludedQS != null && oIncludedQS.Defined())
					aIncludedQuestionSets = (AlfaCore.AlfaRefArray)oIncludedQS.Datum;

                // With no runtime questions the method returns early; bSucccsess is still false,
                // so a local transaction is ended with that flag.
                AlfaCore.AlfaDataSet aRuntimeQuestions = QuestionnaireIndicatorManager.GetSelectedRuntimeQuestions(this.Cntx, aExcludedQuestions, aIncludedQuestionSets, anInst.Reference);
                if (aRuntimeQuestions == null || aRuntimeQuestions.Count == 0)
					return;

                AlfaCore.AlfaRefArray aRuntimeQuestionsRef = new AlfaCore.AlfaRefArray();

                // Keeps only the runtime references that match a row in QUESTION, and builds the
                // Questionary from that filtered list.
                for (int j = 0; j < aRuntimeQuestions.Count; j++)
                {
                    QuanoLix.AlfaReference aItemRef = aRuntimeQuestions.GetReference(j, "A_REF");
                    String sQuestionSql = " SELECT 1 FROM QUESTION WHERE REFSTR = '" + aItemRef.ToString() + "'";
                    if (this.Cntx.ModelSource.GetDataSetSql(sQuestionSql).Count > 0)
                        aRuntimeQuestionsRef.Add(aItemRef);
                }

                //Questionary with the disctinct runtime questions for the indicators evaluation.
                AlfaCore.Questionary questionary = new AlfaCore.Questionary(anInst, aRuntimeQuestionsRef);

                // The rights manager gives the objects covered by each policy, and the persons for
                // each policy and object pair.
                AlfaCore.QuestionRightsManager oRightsManager = new AlfaCore.QuestionRightsManager(this.Cntx, questionary);

				bool bIsCollabQuestionary = oModelSource.Context.GetBoolValue(anInst.Reference, "IsCollaborative");

                for (int i = 0; i < questionary.Policies.Count; i++)
				{
                    QuanoLix.AlfaReference aPolicyRef = questionary.Policies[i];
                    AlfaCore.AlfaInstance oPolicyInst = this.Cntx.ModelSource.GetInstance(aPolicyRef);
                    AlfaCore.AlfaRefArray aObjects = oRightsManager.GetObjects(aPolicyRef);

					for (int j = 0; j < objects.Count; j++)
					{
						// Requested objects outside this policy's objects are skipped.
						if (!aObjects.Contains(objects[j]))
						{
							continue;
						}

						// An object that already has an indicator row for this questionnaire is
						// skipped, so running the event again adds nothing for it.
						AlfaCore.AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql("SELECT 1 FROM QUESTIONARYINDICATOR WHERE QUESTIONARY = '" + anInst.Reference.ToString() + "' AND A_OBJECT = '" + objects[j].ToString() + "'");
						if (ds.Count > 0)
						{
							continue;
						}

                        AlfaCore.AlfaRefArray aPersonRefs = oRightsManager.GetPersons(aPolicyRef, objects[j]);
						// One evaluation instance is created for each policy and object pair that
						// passes both checks.
						AlfaCore.AlfaInstance oIndInst = this.Cntx.ModelSource.CreateInstance(oClsQuestionaryEvaluation);

						string sQuestionaryImage = this.Cntx.ModelSource.GetRefImage(anInst).Image;
						string sObjectImage = this.Cntx.ModelSource.GetRefImage(objects[j]).Image;
						string sInstanceTitle = String.Format(SolTr.Translate("Evaluation for {0} in context of {1}"), sObjectImage, sQuestionaryImage);
						AlfaCore.AlfaProperty oTitleProp = oClsQuestionaryEvaluation.GetProperty("Name");
                        // The title is cut to the Name property's size; for example, a size of 50
                        // and a 70-character title keep the first 50 characters.
                        if (oTitleProp != null && oTitleProp.Size < sInstanceTitle.Length)
							sInstanceTitle = sInstanceTitle.Substring(0, oTitleProp.Size);

						string sUserTrackingName = creatorUserName;
						// The tracking name is used only when the user can be read. Otherwise it
						// becomes empty and CREATION_USER is left unset.
						AlfaCore.AlfaUser oCreatorUser = this.Cntx.ModelSource.UserManager.ReadUser(creatorUserName);

						if (oCreatorUser != null)
						{
							sUserTrackingName = this.Cntx.ModelSource.GetUserTrackingName(oCreatorUser);
						}
						else
						{
							sUserTrackingName = "";
						}

						if (!String.IsNullOrEmpty(sUserTrackingName))
							oIndInst.PutValue("CREATION_USER", sUserTrackingName);

						oIndInst.PutValue("Name", sInstanceTitle);
						oIndInst.PutValue("Questionnaire", anInst.Reference);
						oIndInst.PutValue("Object", objects[j]);

						for (int k = 0; k < aPersonRefs.Count; k++)
						{
							// In a collaborative questionnaire only the first person gets
							// indicator instances; all the persons are linked to them as
							// AllowedUsers below.
							if (bIsCollabQuestionary && k > 0)
								continue;

                            for (int q = 0; q < aRuntimeQuestions.Count; q++)
                            {
                                QuanoLix.AlfaReference aQuestionRef = aRuntimeQuestions[q].Reference;
                                // The answer is taken from the VALUE column of the first matching
                                // QUESTION row, and stays empty if no row is found.
                                String sQuestionSql = " SELECT Q.VALUE FROM QUESTION Q WHERE REFSTR = '" + aQuestionRef.ToString() + "'";
                                AlfaCore.AlfaDataSet orDs = this.Cntx.ModelSource.GetDataSetSql(sQuestionSql);
                                QuanoLix.AlfaReference oAnswerRef = QuanoLix.AlfaReference.Empty;
                                if (orDs.Count > 0)
                                    oAnswerRef = orDs.GetReference(0, "VALUE");

                                AlfaCore.AlfaInstance oQuestInst = this.Cntx.ModelSource.CreateInstance(oClsQuestionaryIndicator);

                                QuanoLix.AlfaReference aQSRef = null;

                                // The question set comes from the runtime copy for this
                                // questionnaire, and falls back to the empty reference when it is
                                // missing.
                                String sQSSql = "SELECT QUESTIONSET FROM QUESTION_RNTM_CPY WHERE A_REF = '" + aQuestionRef.ToString() + "'  AND QUESTIONNAIRE ='" + anInst.Reference.ToString() + "' ";
                                AlfaCore.AlfaDataSet oQSDs = oDB.ModelSource.GetDataSetSql(sQSSql);
                                if (oQSDs.Count > 0)
                                    aQSRef = oQSDs.GetReference(0, "QUESTIONSET");

                                if (QuanoLix.AlfaReference.IsNullOrEmpty(aQSRef))
                                    aQSRef = QuanoLix.AlfaReference.Empty;

                                QuanoLix.AlfaReference aQSCategoryRef = QuanoLix.AlfaReference.Empty;

                                // The category is looked up for that question set, also in the
                                // runtime copy, and this reuses the ds variable from the object
                                // check.
                                sQSSql = "SELECT QUESTIONSETCATEGORY FROM QUESTIONSET_RNTM_CPY WHERE REFSTR = '" + aQSRef.ToString() + "' AND QUESTIONNAIRE ='" + anInst.Reference.ToString() + "' ";
                                ds = oDB.ModelSource.GetDataSetSql(sQSSql);

                                if (ds.Count > 0)
                                    aQSCategoryRef = ds.GetReference(0, "QUESTIONSETCATEGORY");

                                if (QuanoLix.AlfaReference.IsNullOrEmpty(aQSCategoryRef))
                                    aQSCategoryRef = QuanoLix.AlfaReference.Empty;

                                oQuestInst.PutValue("QuestionSet", aQSRef);
                                oQuestInst.PutValue("QuestionSetCategory", aQSCategoryRef);
                                
								if (!string.IsNullOrWhiteSpace(sUserTrackingName))
									oQuestInst.PutValue("CREATION_USER", sUserTrackingName);

								oQuestInst.PutValue("Questionary", anInst.Reference);
								oQuestInst.PutValue("User", aPersonRefs[k]);
								oQuestInst.PutValue("Object", objects[j]);
								oQuestInst.PutValue("Question", aQuestionRef);
                                oQuestInst.PutValue("IsCompleted", false);

								// The Answer relation is added only when a VALUE reference was
								// found.
								if (!QuanoLix.AlfaReference.IsNullOrEmpty(oAnswerRef))
								{
                                    this.Cntx.ModelSource.AddRelation(oQuestInst.Reference, "Answer", oAnswerRef);
								}

								if (bIsCollabQuestionary)
								{
									for (int p = 0; p < aPersonRefs.Count; p++)
									{
                                        this.Cntx.ModelSource.AddRelation(oQuestInst.Reference, "AllowedUsers", aPersonRefs[p]);
									}
								}
							}
						}
					}
				}

				// The flag is set only after every loop finishes, so a local transaction is ended
				// with success only then.
				bSucccsess = true;

                #endregion
            }
			catch (Exception e)
			{
				string sMsg = e.Message;
				// The error is logged and thrown again unchanged; the finally block still ends any
				// local transaction with success false.
				QuanoLix.LogHelper.WriteError(LogSubjects.Debug, sMsg, null, false, "AddQuestionnaireIndicator");
				
				throw;
			}
			finally
			{
				if (bLocalTransaction)
				{
					this.Cntx.ModelSource.EndInMemoryTransaction(bSucccsess, false);
				}
			}

			if (!string.IsNullOrEmpty(sResStr))
			{
				throw (new Exception(sResStr));
			}
		}
        #endregion
}
}
