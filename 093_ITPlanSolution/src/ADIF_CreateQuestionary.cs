/*
 * Runs the OnProcess step of an ADIF import that builds questionnaire indicators. It reads the
 * target questionnaire reference and user name from the import's user arguments and opens a second
 * database connection. For each policy that has objects, it writes one evaluation per object and
 * one indicator per question for each person, or for the first person only when the questionnaire
 * is collaborative. Rows are staged in per-policy temporary tables on that second connection,
 * which also reserves instance IDs through ReserveInstanceId. When the previous version has
 * Propagate set, matching answers are copied onto the staged indicators before the rows are
 * appended to QUESTIONARYINDICATOR, QUESTIONNAIREEVALUATION and RELATIONS through the import's own
 * connection. The instCountDB field carries the connection between methods, so
 * CreateQuestionaryIndicators and ReserveInstanceId only work while CreateQuestionaryAsync has it
 * open.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanSolution
{
	[AlfaClass("ADIF_ImportHandler")]
	public class ADIF_CreateQuestionary : AlfaExecutable
	{
		#region Private data
		/// <summary>
		/// The second connection is opened by CreateQuestionaryAsync and closed and set back to
		/// null in its finally block. It reserves instance IDs and runs all temporary-table SQL.
		/// Because it is a field, overlapping calls on one object would share and then close the
		/// same connection.
		/// </summary>
		protected AlfaDatabase instCountDB;
	#endregion Private data

	#region Contructor/destructor
		public ADIF_CreateQuestionary()
		{
		}
	#endregion Contructor/destructor

		#region Private Methods

		/// <summary>
		/// Returns the INSTCOUNTER stored in ALFAINSTID for the class named tableName, or 0 when no
		/// row comes back. Any exception, including the one raised when the class lookup yields
		/// null and Id is read, switches to counting the rows of QUESTIONARYINDICATOR whatever
		/// tableName was. An exception from that fallback query reaches the caller.
		/// </summary>
		private int GetMaxRowNumber(string tableName)
		{
			int rv = 0;
				
			try
			{
				AlfaClass classQuestionary = Cntx.ModelSource.FindClassByName(tableName);
				string sql = "SELECT INSTCOUNTER FROM ALFAINSTID WHERE CLASSID = " + classQuestionary.Id.ToString();
				AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
				if(ds != null && ds.Count > 0)
				{
					// Only the first row is read; further rows for the same class id are ignored.
					rv = ds.GetInt(0,"INSTCOUNTER");
				}
			}
			catch(Exception )
			{
				string sql = "SELECT COUNT(1) AS NUM FROM QUESTIONARYINDICATOR";
				AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
				if(ds != null && ds.Count > 0)
				{
					rv = ds.GetInt(0,"NUM");
				}
			}

			return rv;
		}

		/// <summary>
		/// Creates a new connection to reserve instances ID's
		/// </summary>
		private AlfaDatabase CreateInstanceIdConnection()
		{
			// The application's unique ID is taken from the dependency-injection container and
			// passed to the new database object, which uses the same driver, subtype and access
			// settings as the model source.
			var uniqueIDProvider = Cntx.ModelSource.ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>();
			string appLockName = uniqueIDProvider.ApplicationUniqueID;
			AlfaDatabase database = AlfaDatabase.CreateDatabaseObject(Cntx.ModelSource.DB.Alias.DatabaseDriver, Cntx.ModelSource.DB.Alias.DatabaseDriverSubtype, Cntx.ModelSource.DB.Alias.DatabaseAccess, null, appLockName);
			// Copying the alias before opening makes the new connection point at the same database
			// as the model source.
			database.Alias = Cntx.ModelSource.DB.Alias;
			database.OpenBriritorConnection(false);
			return database;
		}
#endregion Private Methods

#region Public Methods

		/// <summary>
		/// The returned number becomes ALFA_INSTID and the middle part of REFSTR; for example,
		/// class Id 42 and number 7 give 42-7-0. This only works while instCountDB is open, that is
		/// from within CreateQuestionaryAsync; otherwise the field is null.
		/// </summary>
		public int ReserveInstanceId(AlfaClass aClass, int aCount)
		{
			return instCountDB.ReserveInstanceId(aClass.Id, aCount);
		}

		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void CreateQuestionaryAsync(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			try
			{
				AlfaDatabase database = anImport.Database;
				// The connection is opened before the argument checks, so every early return below
				// still passes through the finally block that closes it.
				instCountDB = CreateInstanceIdConnection();
				string userName = "";
				AlfaReference refQue = AlfaReference.Empty;
				AlfaInstance instQue = null;
				if(anImport.Arguments != null && anImport.Arguments.UserArgs != null)
				{
					// A literal "NULL" user name is treated as no name. The name is later looked
					// up with ReadUser, and when no user comes back the creation and update user
					// columns get SQL NULL.
					userName = anImport.Arguments.UserArgs["@UserName"];
					if(userName == "NULL")
					{
						userName = "";
					}

					// The questionnaire reference is required. An empty value, the literal "NULL",
					// an unparsable value, an empty reference, or one that resolves to no instance
					// each logs the same message and stops the step without throwing.
					string val = anImport.Arguments.UserArgs["@InstanceRef"];
					if(String.IsNullOrEmpty(val) || val == "NULL")
					{
						anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"),"InstanceRef",val));
						return;
					}

					try
					{
						refQue = new AlfaReference(val);
					}
					catch(Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Error,ex.Message,ex);
						anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"),"InstanceRef",val));
						return;
					}
					if(AlfaReference.IsNullOrEmpty(refQue))
					{
						anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"),"InstanceRef",val));
						return;
					}

					try
					{
						instQue = database.ModelSource.GetInstance(refQue);
						if(instQue == null)
						{
							anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"),"InstanceRef",val));
							return;
						}
					}
					catch(Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Error,ex.Message,ex);
						anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"),"InstanceRef",val));
						return;
					}

				}
				else
				{
					// Without user arguments there is no questionnaire reference, so the step logs
					// and stops.
					anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Arguments are required {0}"),"(InstanceRef)"));
					return;
				}
				string msg1 = SolTr.Translate("An error has occurred creating the questionnaire indicators: \t'{0}'\t for instance :\t'{1}.");
				string msg2 = SolTr.Translate("Create questionnaire indicators for questionnaire :\t'{0}.");
				try
				{
					anImport.LogWriter.WriteInfo(String.Format(msg2, refQue.ToString()));
					CreateQuestionaryIndicators(instQue, userName, anImport);
				}
				catch(Exception ex)
				{
					anImport.LogWriter.WriteError(String.Format(msg1,ex.Message, refQue.ToString()));
					throw ex;
				}
			}
			finally
			{
                // Close reserve ids connection
                if (instCountDB != null)
                {
                    // Setting the field to null after closing means a later ReserveInstanceId
                    // outside this call fails at once instead of using a closed connection.
                    instCountDB.Close();
                    instCountDB = null;
                }
			}
		}

		/// <summary>
		/// Builds all indicator, evaluation and AllowedUsers rows for anInst. It throws when a
		/// required class, the selected questions or the policies are missing. Each policy's rows
		/// are appended to the real tables at the end of that policy's iteration, so rows of
		/// earlier policies are already written when a later policy fails.
		/// </summary>
		private void CreateQuestionaryIndicators(AlfaInstance anInst, string userName, ADIF_Import anImport)
		{
			AlfaDatabase database = anImport.Database;
			// Check data
			AlfaClass classQueInd = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
			if(classQueInd == null)
			{
				throw new Exception(SolTr.Translate("Class does not exist: ")+"QuestionaryIndicator");
			}
			
			AlfaClass classQueEval = Cntx.ModelSource.FindClassByName("QuestionnaireEvaluation");
			if(classQueEval == null)
			{
				throw new Exception(SolTr.Translate("Class does not exist: ")+"QuestionnaireEvaluation");
			}
			
			AlfaClass classQue = Cntx.ModelSource.FindClassByName("Questionary");
			if(classQue == null)
			{
				throw new Exception(SolTr.Translate("Class does not exist: ")+"Questionary");
			}
			
			// A missing or undefined ExcludedQuestions or QuestionSets value leaves an empty
			// array, which is what GetSelectedQuestions then receives.
			AlfaRefArray excludedQuestions = new AlfaRefArray(); 
			AlfaValue val1 = anInst.GetValue("ExcludedQuestions");
			if(val1 != null && val1.Defined())
			{
				excludedQuestions = (AlfaRefArray)val1.Datum;
			}
			AlfaRefArray questionSets = new AlfaRefArray(); 
			AlfaValue val2 = anInst.GetValue("QuestionSets");
			if(val2 != null && val2.Defined())
			{
				questionSets = (AlfaRefArray)val2.Datum;
			}
			AlfaDataSet questions = QuestionnaireIndicatorManager.GetSelectedQuestions(Cntx,excludedQuestions,questionSets);
			if(questions == null || questions.Count == 0)
			{
				throw new Exception(SolTr.Translate("No questions have been selected."));
			}
			// Only the references go to the Questionary wrapper; the dataset itself is kept for
			// the per-question inserts further down.
			AlfaRefArray rntmQuestions = new AlfaRefArray();
			for(int i=0;i<questions.Count;i++)
			{
				AlfaReference refQuestion = questions[i].Reference;
				rntmQuestions.Add(refQuestion);
			}
			// Generate runtime copy for the new questionnaire
			try
			{
				// The runtime copy is generated on the second connection before its QUESTIONSET
				// and QUESTIONSETCATEGORY tables are read below, so this order must be kept.
				QuestionnaireIndicatorManager.GenerateRuntimeCopy(database.ModelSource,anInst.Reference,questions,instCountDB);
			}
			catch(Exception ex)
			{
				anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Cannot generate the questionnaire '{0}' runtime copy data: {1}"), anInst.Reference.ToString(),ex.Message));
				throw ex;
			}
			
			// Load QUESTIONSETCATEGORY
			System.Collections.Hashtable htQsc = new System.Collections.Hashtable();
			// Builds one table keyed by the A_REF of each runtime-copy question set category and
			// question set, mapping it to that copy's REFSTR. Both kinds share the table, so their
			// A_REF values must not clash. The indicator insert looks up each question's
			// QuestionSet and QuestionSetCategory here.
			string sql1 = " SELECT QSC.REFSTR, QSC.A_REF, QS.A_REF QS_A_REF, QS.REFSTR QS_REFSTR ";
			sql1 += " FROM QUESTIONSETCATEGORY_RNTM_CPY QSC, QUESTIONSET_RNTM_CPY QS WHERE QSC.QUESTIONNAIRE = QS.QUESTIONNAIRE AND QS.QUESTIONNAIRE = '"+anInst.Reference.ToString()+"' ";
			sql1 += " AND QSC.REFSTR = QS.QUESTIONSETCATEGORY";
			AlfaDataSet dsQsc = Cntx.ModelSource.GetDataSetSql(sql1);
			for(int i=0;i<dsQsc.Count;i++)
			{
				AlfaReference refQscStamp = dsQsc.GetReference(i,"A_REF");
				AlfaReference refQsc = dsQsc.GetReference(i,"REFSTR");
				AlfaReference refQsStamp = dsQsc.GetReference(i,"QS_A_REF");
				AlfaReference refQs = dsQsc.GetReference(i,"QS_REFSTR");
				htQsc[refQscStamp] = refQsc;
				htQsc[refQsStamp] = refQs;
			}
			// Check if is needed to propagate answers from old version
			bool propagate = false;
			AlfaReference refPrevQue = null;
			AlfaInstance instPrevQue = null;
			// Propagation depends on the Propagate flag of the previous version, not of anInst.
			// With no PreviousVersion it stays off and refPrevQue stays null, which is only read
			// by the propagation SQL.
			if(!Cntx.GetRefValue(anInst,"PreviousVersion").IsEmpty)
			{
				refPrevQue = Cntx.GetRefValue(anInst,"PreviousVersion");
				instPrevQue = Cntx.ModelSource.GetActualInstance(refPrevQue);

				if(Cntx.GetBoolValue(instPrevQue,"Propagate"))
				{
					propagate = true;
				}
			}

			Questionary que = new Questionary(anInst,rntmQuestions);
			QuestionRightsManager qManager = new QuestionRightsManager(Cntx, que);
			// Zero policies is an error, while a policy with zero objects only logs a warning and
			// is skipped.
			if(que.Policies.Count == 0)
			{
				throw new Exception(SolTr.Translate("Policy not found"));
			}
			for(int i=0;i<que.Policies.Count;i++)
			{
				AlfaInstance inst = Cntx.ModelSource.GetInstance(que.Policies[i]);
				// Read from anInst on every pass, so it is the same for all policies. When true,
				// only the first person of an object gets indicators, and every person is listed
				// as AllowedUsers on them.
				bool collaborative = Cntx.GetBoolValue(anInst,"IsCollaborative");
				AlfaRefArray objs = qManager.GetObjects(inst.Reference);
				if(objs.Count == 0)
				{
					anImport.LogWriter.WriteWarning(String.Format(SolTr.Translate("Policy {0} contains 0 objects."),Cntx.GetStrValue(inst.Reference,"Name")));
					continue;
				}
				// Each policy gets three staging tables with fresh names. They are dropped first
				// in case a table with that name already exists.
				string tempQueTable = "T" + AlfaGuid.New(25);
				string tempEvalTable = "T" + AlfaGuid.New(25);
				string tempRelTable = "T" + AlfaGuid.New(25);

				string sql = "";
				try
				{
				instCountDB.DeleteTableIfExists(tempQueTable);
				instCountDB.DeleteTableIfExists(tempEvalTable);
				instCountDB.DeleteTableIfExists(tempRelTable);
				
				sql = "";
				// Both forms create an empty table with the source table's columns: CREATE TABLE
				// AS SELECT with ROWNUM < 1 for non-SQL Server drivers, SELECT TOP 0 INTO for SQL
				// Server. The same pattern follows for RELATIONS and QUESTIONNAIREEVALUATION. The
				// final INSERT ... SELECT * relies on these copies keeping the source column
				// order.
				if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
				{
					sql = " CREATE TABLE "+tempQueTable +" AS SELECT * ";
				}
				else
				{
					sql += " SELECT TOP 0 * INTO "+tempQueTable+" ";
				}
				sql +=" FROM QUESTIONARYINDICATOR ";
				
				if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
				{
					sql += " WHERE ROWNUM < 1 ";
				}
				
				instCountDB.ExecuteSql(sql);

				sql = "";
				if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
				{
					sql = " CREATE TABLE "+tempRelTable +" AS SELECT * ";
				}
				else
				{
					sql += " SELECT TOP 0 * INTO "+tempRelTable+" ";
				}

				sql +=" FROM RELATIONS ";
				
				if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
				{
					sql += " WHERE ROWNUM < 1 ";
				}
				
				instCountDB.ExecuteSql(sql);
				
				
				sql = "";
				if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
				{
					sql = " CREATE TABLE "+tempEvalTable +" AS SELECT * ";
				}
				else
				{
					sql += " SELECT TOP 0 * INTO "+tempEvalTable+" ";
				}

				sql +=" FROM QUESTIONNAIREEVALUATION ";
				
				if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
				{
					sql += " WHERE ROWNUM < 1 ";
				}
				
				instCountDB.ExecuteSql(sql);

				for(int j=0;j<objs.Count;j++)
				{
					// An object with no persons still gets an evaluation row, but because the
					// person loop does not run it gets no indicators.
					AlfaRefArray users = qManager.GetPersons(inst.Reference,objs[j]);
					if(users.Count == 0)
					{
						anImport.LogWriter.WriteWarning(String.Format(SolTr.Translate("Policy contains 0 users for object {0}."),objs[j].ToString()));
					}
					// Generate questionnaire evaluation
					int idNum = ReserveInstanceId(classQueEval,1);
					string evalId = classQueEval.IDPrefix + "-" + idNum.ToString();
					string evalRef = classQueEval.Id.ToString() + "-" + idNum.ToString() + "-0";

					string type1Descr = Cntx.ModelSource.GetRefImage(anInst).Image;
					string type2Descr = Cntx.ModelSource.GetRefImage(objs[j]).Image;
					string evalName = string.Format(SolTr.Translate("Evaluation for {0} in context of {1}"),type2Descr, type1Descr);
					// The name is truncated to the column size before it is escaped, so a cut
					// cannot fall in the middle of a doubled quote.
					AlfaProperty pro = classQueEval.GetProperty("Name");
					if(pro != null && pro.Size < evalName.Length)
					{
						evalName = evalName.Substring(0,pro.Size);
					}
					evalName = AlfaSql.GetSqlString(evalName);

					string sqlUser1 = "'" + userName + "'";
					// When the user is found, its tracking name is escaped and quoted for the user
					// columns. Otherwise those columns get SQL NULL, and the quoted userName from
					// the previous line is not used.
					AlfaUser creationUser = Cntx.ModelSource.UserManager.ReadUser(userName);
					if(creationUser != null)
					{
						sqlUser1 = "'" + AlfaSql.GetSqlString(Cntx.ModelSource.GetUserTrackingName(creationUser)) + "'";
					}
					else
					{
						sqlUser1 = "NULL";
					}

					// The database evaluates this expression at insert time: GETDATE() on SQL
					// Server, SYSDATE otherwise.
					string sqlCurrentDate = "GETDATE()";
					if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
					{
						sqlCurrentDate = "SYSDATE";
					}


					// Inserting evaluation	in CXL table using quick sql so we must be sure that result is the same (creation_date, last_update, last_update_user and so on..) as using CXL methods
					try
					{
						sql = "INSERT INTO "+tempEvalTable+" (ID,NAME,QUESTIONNAIRE,A_OBJECT,CREATION_DATE,CREATION_USER,MANDATEMASK,ALFA_INSTID,INSTGUID,REFSTR) \r\n";
						sql += " VALUES ('"+evalId+"','"+evalName+"','"+anInst.Reference.ToString()+"','"+objs[j].ToString()+"',"+sqlCurrentDate+","+sqlUser1+",1,"+idNum.ToString()+",'"+AlfaGuid.New()+"','"+evalRef+"')";
						instCountDB.ExecuteSql(sql);
					}
					catch(Exception ex)
					{
						anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Errors creating questionnaire evaluation instance: '{0}'"),ex.Message));
						throw ex;
					}

					for(int k=0;k<users.Count;k++)
					{
						// Worked example: with 3 persons and 10 questions, a non-collaborative
						// questionnaire gets 30 indicators for the object. A collaborative one
						// gets 10 indicators, each with 3 AllowedUsers rows.
						if(collaborative && k>0)
						{
							continue;
						}
						else
						{
							for(int l=0;l<questions.Count;l++)
							{
								AlfaReference refQuestion = questions[l].Reference;
								// The question's Value reference becomes the initial answer;
								// without one, the indicator starts with no Answer relation.
								string ans = "NULL";
								AlfaReference answerRef = Cntx.GetRefValue(refQuestion,"Value");
								if(!AlfaReference.IsNullOrEmpty(answerRef)) 
								{
									ans = "'"+answerRef.ToString()+"'";
								}
							
								// Each indicator reserves its own ID, reusing idNum after the
								// evaluation has been built, so qIndRef follows the same
								// classId-number-0 pattern.
								idNum = ReserveInstanceId(classQueInd,1);
								string qIndRef = classQueInd.Id.ToString()+"-"+idNum.ToString()+"-0";
								string queUser = "'"+users[k].ToString()+"'";

								try
								{
									// An empty QuestionSet or QuestionSetCategory is normalised to
									// AlfaReference.Empty before being mapped through htQsc. Both
									// lookups must find a runtime-copy entry, because ToString is
									// called on their results in the insert.
									AlfaReference refQsFrom = Cntx.GetRefValue(refQuestion,"QuestionSet");
									if(AlfaReference.IsNullOrEmpty(refQsFrom))
									{
										refQsFrom = AlfaReference.Empty;
									}
									AlfaReference refQscFrom = Cntx.GetRefValue(refQsFrom,"QuestionSetCategory");
									if(AlfaReference.IsNullOrEmpty(refQscFrom))
									{
										refQscFrom = AlfaReference.Empty;
									}
									refQsFrom =  (AlfaReference)htQsc[refQsFrom];
									refQscFrom =  (AlfaReference)htQsc[refQscFrom];

									// Inserting question instance in CXL table using quick sql so we must be sure that result is the same (creation_date, last_update, last_update_user and so on..) as using CXL methods 
									sql = "INSERT INTO "+tempQueTable+" (QUESTIONSET,QUESTIONSETCATEGORY,DONOTPROPAGATE,CREATION_DATE, LAST_UPDATE, CREATION_USER, LAST_UPDATE_USER,QUESTIONARY,A_USER,A_OBJECT,ISCOMPLETED,QUESTION,MANDATEMASK,ALFA_INSTID,INSTGUID,REFSTR) \r\n";
									sql +=" VALUES ('"+refQsFrom.ToString()+"','"+refQscFrom.ToString()+"',0,"+sqlCurrentDate+","+sqlCurrentDate+","+sqlUser1+","+sqlUser1+",'"+anInst.Reference.ToString()+"',"+queUser+",'"+objs[j].ToString()+"',0,'"+refQuestion.ToString()+"',1,"+idNum.ToString()+",'"+AlfaGuid.New()+"','"+qIndRef+"')";
									instCountDB.ExecuteSql(sql);
									// The initial answer goes straight into RELATIONS on the
									// second connection rather than into the staging relation
									// table. A propagated answer later deletes and replaces it.
									if(ans != "NULL")
									{
										// Inserting answer because RELATIONS is in a many table we must be sure that result is the same as using CXL methods
										sql = "INSERT INTO RELATIONS (FROMREF, PROPERTY, TOREF) \r\n";
										sql +=" VALUES ('"+qIndRef.ToString()+"','Answer',"+ans+")";
										instCountDB.ExecuteSql(sql);
									}
								
									if(collaborative)
									{
										for(int m=0;m<users.Count;m++)
										{
											//Generate RELATIONS row to be inserted at last using quick sql so we must be sure that result is the same as using CXL method 
											sql = "INSERT INTO "+tempRelTable+" (FROMREF, PROPERTY,TOREF, INTEGRITYP) \r\n";
											sql +=" VALUES ('"+qIndRef+"','AllowedUsers','"+users[m].ToString()+"',0)";
											instCountDB.ExecuteSql(sql);
										}
									}
								}
								catch(Exception ex)
								{
									anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Errors creating the indicator: '{0}'"),ex.Message));
									throw ex;
								}
							}
						}
					}
				}
				}
				catch
				{
					// Any failure while staging drops this policy's three tables before the
					// exception is passed on.
					instCountDB.DeleteTableIfExists(tempQueTable);
					instCountDB.DeleteTableIfExists(tempRelTable);
					instCountDB.DeleteTableIfExists(tempEvalTable);
					throw;
				}

				// One name serves all four propagation passes. Each pass drops and recreates the
				// table, and the finally block drops it whether or not propagation ran.
				string tempAnswerTable = "T" + AlfaGuid.New(25);
				try
				{
					// Four passes copy answers from the previous version onto staged indicators of
					// the same object, and of the same person unless either version is
					// collaborative. The first two handle reference and free-text answers for
					// unchanged questions; the last two do the same for questions that replace an
					// old one in QUESTINDSUBSTITUTEDQUESTIONS. Only completed indicators not
					// flagged DONOTPROPAGATE, whose questionnaire and question have PROPAGATE = 1,
					// take part.
					if(propagate)
					{
						bool collaborativePrev = Cntx.GetBoolValue(instPrevQue,"IsCollaborative");
						instCountDB.DeleteTableIfExists(tempAnswerTable);
						sql = "";
						if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
						{
							sql = "CREATE TABLE "+tempAnswerTable+" AS ";
						}

						sql += "SELECT REFSTR, ANSWER ";
						if(Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
						{
							sql += " INTO " +tempAnswerTable + " \r\n";
						}
						// Counts how many previous indicators gave each answer for each new
						// indicator. For example, if three previous persons answered A, A and B
						// and the person is not matched, the new indicator gets rows (A, 2) and
						// (B, 1). Questions that replace another are left to the substitution
						// passes.
						sql += " FROM (  \r\n	SELECT INEW.REFSTR, RA.TOREF AS ANSWER, COUNT(1) PRIO   \r\n	FROM RELATIONS RA, QUESTIONARYINDICATOR I, QUESTIONARY Q, " + tempQueTable + " INEW, QUESTION QQ  \r\n	WHERE I.QUESTIONARY = Q.REFSTR AND I.QUESTION = QQ.REFSTR  \r\n	AND I.QUESTIONARY = '" + refPrevQue.ToString() + "'\r\n" +
							"  AND RA.FROMREF = I.REFSTR AND RA.PROPERTY = 'Answer' \r\n	AND I.ISCOMPLETED = 1 AND I.ANSWERTEXT IS NULL   \r\n" +
							"	AND(I.DONOTPROPAGATE IS NULL OR I.DONOTPROPAGATE = 0) \r\n	AND(Q.PROPAGATE IS NOT NULL AND Q.PROPAGATE = 1)  \r\n	AND(QQ.PROPAGATE IS NOT NULL AND QQ.PROPAGATE = 1)  \r\n	AND ( QQ.ENABLESFREEFORMTEXTANSWERS = 0 OR  QQ.ENABLESFREEFORMTEXTANSWERS IS NULL ) \r\n" +
							" 	AND NOT EXISTS (SELECT 1 FROM QUESTINDSUBSTITUTEDQUESTIONS S WHERE S.QUESTIONARY = INEW.QUESTIONARY AND S.NEWQUESTION = INEW.QUESTION ) \r\n";

						if(!collaborative && !collaborativePrev)
						{
							sql += " AND I.A_USER = INEW.A_USER \r\n";
						}
						else
						{
							sql += " ";
						}

						sql+= "	AND I.A_OBJECT = INEW.A_OBJECT   \r\n	AND I.QUESTION = INEW.QUESTION   \r\n	AND INEW.QUESTIONARY = '" + anInst.Reference.ToString() + "'\r\n  GROUP BY INEW.REFSTR, RA.TOREF) TMP  \r\n ORDER BY REFSTR, PRIO DESC, ANSWER";
						instCountDB.ExecuteSql(sql);
						
						// Staged indicators with a propagated answer are marked completed. Their
						// Answer relations, including any initial answer inserted above, are
						// deleted and replaced by every answer row of this pass.
						sql = "UPDATE "+tempQueTable + " SET ISCOMPLETED=1 \r\n";
						sql += " WHERE EXISTS (SELECT 1 FROM "+tempAnswerTable+" T WHERE T.REFSTR = "+tempQueTable+".REFSTR)";
						instCountDB.ExecuteSql(sql);

						sql = "DELETE FROM RELATIONS WHERE PROPERTY = 'Answer' AND FROMREF IN ( ";
						sql +=" SELECT REFSTR FROM " + tempAnswerTable + " )";
						instCountDB.ExecuteSql(sql);
						
						sql = "INSERT INTO RELATIONS (FROMREF,PROPERTY,TOREF) ";
						sql += " SELECT T.REFSTR, 'Answer', ANSWER  FROM "+tempAnswerTable+" T, "+tempQueTable+" I WHERE T.REFSTR = I.REFSTR";

						instCountDB.ExecuteSql(sql);

						instCountDB.DeleteTableIfExists(tempAnswerTable);
						sql = "";
						if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
						{
							sql = "CREATE TABLE "+tempAnswerTable+" AS ";
						}
						sql += "SELECT REFSTR, ANSWERTEXT ";
						if(Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
						{
							sql += " INTO " +tempAnswerTable + " \r\n";
						}
						sql += " FROM (  \r\n	SELECT INEW.REFSTR, I.ANSWERTEXT, COUNT(1) PRIO   \r\n	FROM QUESTIONARYINDICATOR I, QUESTIONARY Q, " + tempQueTable + " INEW, QUESTION QQ  \r\n	WHERE I.QUESTIONARY = Q.REFSTR AND I.QUESTION = QQ.REFSTR  \r\n	AND I.QUESTIONARY = '" + refPrevQue.ToString() + "'\r\n" +
							"	AND I.ISCOMPLETED = 1   \r\n" +
							"	AND(I.DONOTPROPAGATE IS NULL OR I.DONOTPROPAGATE = 0) \r\n	AND(Q.PROPAGATE IS NOT NULL AND Q.PROPAGATE = 1)  \r\n	AND(QQ.PROPAGATE IS NOT NULL AND QQ.PROPAGATE = 1)  \r\n	AND QQ.ENABLESFREEFORMTEXTANSWERS = 1 AND I.ANSWERTEXT IS NOT NULL \r\n" +
							" 	AND NOT EXISTS (SELECT 1 FROM QUESTINDSUBSTITUTEDQUESTIONS S WHERE S.QUESTIONARY = INEW.QUESTIONARY AND S.NEWQUESTION = INEW.QUESTION ) \r\n" ;

						if(!collaborative && !collaborativePrev)
						{
							sql += " AND I.A_USER = INEW.A_USER \r\n";
						}
						else
						{
							sql += " ";
						}

						sql+= "	AND I.A_OBJECT = INEW.A_OBJECT   \r\n	AND I.QUESTION = INEW.QUESTION   \r\n	AND INEW.QUESTIONARY = '" + anInst.Reference.ToString() + "'\r\n  GROUP BY INEW.REFSTR, I.ANSWERTEXT) TMP  \r\n ORDER BY REFSTR, PRIO DESC, ANSWERTEXT";
						instCountDB.ExecuteSql(sql);
						
						// Only one ANSWERTEXT can be stored, so the subquery takes a single row
						// per indicator with TOP 1 or ROWNUM < 2. The staging rows were written in
						// REFSTR, PRIO DESC order.
						sql = "UPDATE "+tempQueTable + " SET ISCOMPLETED=1, ANSWERTEXT = ( \r\n";
						if(Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
						{
							sql +=" SELECT TOP 1 ANSWERTEXT \r\n";
						}
						else
						{
							sql +=" SELECT ANSWERTEXT \r\n";
						}
						sql +=" FROM  " + tempAnswerTable + " T WHERE T.REFSTR = "+tempQueTable+".REFSTR \r\n";
						if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
						{
							sql += " AND ROWNUM < 2 \r\n";
						}
						sql += ") \r\n";
						sql += " WHERE EXISTS (SELECT 1 FROM " + tempAnswerTable + " T WHERE T.REFSTR = "+tempQueTable+".REFSTR)";
						instCountDB.ExecuteSql(sql);
						
						instCountDB.DeleteTableIfExists(tempAnswerTable);

						sql = "";
						if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
						{
							sql = "CREATE TABLE "+tempAnswerTable+" AS ";
						}

						sql += "SELECT REFSTR, ANSWER ";
						if(Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
						{
							sql += " INTO " +tempAnswerTable + " \r\n";
						}
						// For a substituted question, the old answer is carried over only when it
						// belongs to the new question's answer set and both questions have the
						// same free-form setting.
						sql += " FROM (  \r\n	SELECT INEW.REFSTR, RA.TOREF AS ANSWER, COUNT(1) PRIO   \r\n	FROM RELATIONS RA, QUESTIONARYINDICATOR I, QUESTIONARY Q, " + tempQueTable + " INEW, QUESTION QQ, QUESTION QQNEW, ANSWER A, QUESTINDSUBSTITUTEDQUESTIONS S  \r\n	WHERE I.QUESTIONARY = Q.REFSTR AND I.QUESTION = QQ.REFSTR  \r\n	AND I.QUESTIONARY = '" + refPrevQue.ToString() + "'\r\n" +
							"  AND RA.FROMREF = I.REFSTR AND RA.PROPERTY = 'Answer' \r\n	AND I.ISCOMPLETED = 1  AND I.ANSWERTEXT IS NULL \r\n	AND(I.DONOTPROPAGATE IS NULL OR I.DONOTPROPAGATE = 0) \r\n	AND(Q.PROPAGATE IS NOT NULL AND Q.PROPAGATE = 1)  \r\n	AND(QQ.PROPAGATE IS NOT NULL AND QQ.PROPAGATE = 1)  \r\n	AND S.QUESTIONARY = INEW.QUESTIONARY AND S.NEWQUESTION = INEW.QUESTION AND I.QUESTION = S.OLDQUESTION \r\n	AND INEW.QUESTION = QQNEW.REFSTR \r\n	AND QQNEW.A_RANGE = A.ANSWERSET AND A.REFSTR = RA.TOREF \r\n  AND QQ.ENABLESFREEFORMTEXTANSWERS = QQNEW.ENABLESFREEFORMTEXTANSWERS AND (QQNEW.ENABLESFREEFORMTEXTANSWERS = 0 OR QQNEW.ENABLESFREEFORMTEXTANSWERS IS  NULL) ";

						if(!collaborative && !collaborativePrev)
						{
							sql += " AND I.A_USER = INEW.A_USER \r\n";
						}
						else
						{
							sql += " ";
						}

						sql+= "	AND I.A_OBJECT = INEW.A_OBJECT   \r\n	AND INEW.QUESTIONARY = '" + anInst.Reference.ToString() + "'\r\n  GROUP BY INEW.REFSTR, RA.TOREF) TMP  \r\n ORDER BY REFSTR, PRIO DESC, ANSWER";
						instCountDB.ExecuteSql(sql);
						sql = "UPDATE "+tempQueTable + " SET ISCOMPLETED=1 \r\n ";
						sql += " WHERE EXISTS (SELECT 1 FROM "+tempAnswerTable+" T WHERE T.REFSTR = "+tempQueTable+".REFSTR)";
						instCountDB.ExecuteSql(sql);
						
						sql = "DELETE FROM RELATIONS WHERE PROPERTY = 'Answer' AND FROMREF IN ( ";
						sql +=" SELECT REFSTR FROM " + tempAnswerTable + " )";
						instCountDB.ExecuteSql(sql);
						
						sql = "INSERT INTO RELATIONS (FROMREF,PROPERTY,TOREF) ";
						sql += " SELECT T.REFSTR, 'Answer', ANSWER  FROM "+tempAnswerTable+" T, "+tempQueTable+" I WHERE T.REFSTR = I.REFSTR";

						instCountDB.ExecuteSql(sql);

						instCountDB.DeleteTableIfExists(tempAnswerTable);
						sql = "";
						if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
						{
							sql = "CREATE TABLE "+tempAnswerTable+" AS ";
						}
						sql += "SELECT REFSTR, ANSWERTEXT ";
						if(Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
						{
							sql += " INTO " +tempAnswerTable + " \r\n";
						}
						// Free-text counterpart of the substitution pass: text is copied only when
						// both the old and the new question allow free-form answers.
						sql += " FROM (  \r\n	SELECT INEW.REFSTR, I.ANSWERTEXT, COUNT(1) PRIO   \r\n	FROM QUESTIONARYINDICATOR I, QUESTIONARY Q, " + tempQueTable + " INEW, QUESTION QQ, QUESTION QQNEW, QUESTINDSUBSTITUTEDQUESTIONS S  \r\n	WHERE I.QUESTIONARY = Q.REFSTR AND I.QUESTION = QQ.REFSTR  \r\n	AND I.QUESTIONARY = '" + refPrevQue.ToString() + "'\r\n" +
							"	AND I.ISCOMPLETED = 1  AND I.ANSWERTEXT IS NOT NULL \r\n" +
							"	AND(I.DONOTPROPAGATE IS NULL OR I.DONOTPROPAGATE = 0) \r\n	AND(Q.PROPAGATE IS NOT NULL AND Q.PROPAGATE = 1)  \r\n	AND(QQ.PROPAGATE IS NOT NULL AND QQ.PROPAGATE = 1)  \r\n	AND S.QUESTIONARY = INEW.QUESTIONARY AND S.NEWQUESTION = INEW.QUESTION AND I.QUESTION = S.OLDQUESTION \r\n	AND INEW.QUESTION = QQNEW.REFSTR \r\n	AND QQ.ENABLESFREEFORMTEXTANSWERS = QQNEW.ENABLESFREEFORMTEXTANSWERS AND QQNEW.ENABLESFREEFORMTEXTANSWERS = 1 \r\n" ;

						if(!collaborative && !collaborativePrev)
						{
							sql += " AND I.A_USER = INEW.A_USER \r\n";
						}
						else
						{
							sql += " ";
						}

						sql+= "	AND I.A_OBJECT = INEW.A_OBJECT   \r\n	AND INEW.QUESTIONARY = '" + anInst.Reference.ToString() + "'\r\n  GROUP BY INEW.REFSTR, I.ANSWERTEXT) TMP  \r\n ORDER BY REFSTR, PRIO DESC, ANSWERTEXT";
						instCountDB.ExecuteSql(sql);
						
						sql = "UPDATE "+tempQueTable + " SET ISCOMPLETED=1, ANSWERTEXT = ( \r\n";
						if(Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
						{
							sql +=" SELECT TOP 1 ANSWERTEXT \r\n";
						}
						else
						{
							sql +=" SELECT ANSWERTEXT \r\n";
						}
						sql +=" FROM  " + tempAnswerTable + " T WHERE T.REFSTR = "+tempQueTable+".REFSTR \r\n";
						if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
						{
							sql += " AND ROWNUM < 2 \r\n";
						}
						sql += ") \r\n";
						sql += " WHERE EXISTS (SELECT 1 FROM " + tempAnswerTable + " T WHERE T.REFSTR = "+tempQueTable+".REFSTR)";
						instCountDB.ExecuteSql(sql);
						instCountDB.DeleteTableIfExists(tempAnswerTable);

					}
					
					// Staged rows are appended through the import's own connection with SELECT *,
					// relying on matching column order. This runs for each policy whether or not
					// answers were propagated.
					sql = " INSERT INTO QUESTIONARYINDICATOR SELECT * FROM " + tempQueTable;
					database.ModelSource.ExecuteNativeSqlDirect(sql,false);

					sql = " INSERT INTO QUESTIONNAIREEVALUATION SELECT * FROM " + tempEvalTable;
					database.ModelSource.ExecuteNativeSqlDirect(sql,false);

					sql = " INSERT INTO RELATIONS SELECT * FROM " + tempRelTable;
					database.ModelSource.ExecuteNativeSqlDirect(sql,false);
				}
				catch(Exception ex)
				{
					// Logged for any failure in this block, including the three final INSERT
					// statements.
					anImport.LogWriter.WriteError(String.Format(SolTr.Translate("Errors loading answers from previous questionnaire version: '{0}'"),ex.Message));
					throw ex;
				}
				finally
				{
					// Runs for each policy, so the staging tables are dropped at the end of every
					// iteration, on success as well as on failure.
					instCountDB.DeleteTableIfExists(tempAnswerTable);
					instCountDB.DeleteTableIfExists(tempQueTable);
					instCountDB.DeleteTableIfExists(tempRelTable);
					instCountDB.DeleteTableIfExists(tempEvalTable);
				}
			}
		}
		#endregion Public Methods
	}
}
