/*
 * Runs data anonymization over the model's persistent classes, either for the whole model or for a
 * given list of person references. Init must run first: it reads how the Person class is
 * configured, builds the user-name handler, stores the instance in the thread's "Anonymization"
 * data slot and collects the classes to process. The job entry points take a history reference
 * (and, for person jobs, a person list), create a fresh manager on the same model source, mark the
 * history "Running", call ExecuteAnonymization, then write "Finished" or "Error" together with the
 * temporary log file's text. ExecuteAnonymization may start the model source, lock the database,
 * run the anonymization and a consistency check, and always undoes its own setup in its finally
 * block. Progress goes to ProgressHook and LogWriter, and either may be null.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using QuanoLix;
using AlfaCore.Events;
using AlfaCore.Design;

namespace AlfaCore
{
	[AlfaClass("EvenCodeHandler")]
	public partial class AlfaAnonymizationManager : AlfaExecutable, IAlfaAnonymizationManager, IDisposable
	{
		/// <summary>
		/// Set to true only at the end of Init. While it is true, Init returns at once, so repeated
		/// calls have no effect.
		/// </summary>
		public bool bInit = false;
		public const string XML_OBJECT = "";

		//random texts support fields
		private bool containsRandomTexts = false;
		private int chunkSize;
		/// <summary>
		/// Callback invoked by ReportProgress with a ProgressStatus. When it returns false,
		/// ReportProgress returns false.
		/// </summary>
		public ProgressHook ProgressHook = null;

		//fields
		private AlfaModelSource ms;
        /// <summary>
        /// Filled by GetClassesToAnonymize during Init. If it is still empty, ExecuteAnonymization
        /// skips AnonymizeAllMMData and reports "Nothing to anonymize." as a success.
        /// </summary>
        private QuanoLix.AlfaStrArray classesToAnonymize = new QuanoLix.AlfaStrArray();
        /// <summary>
        /// True only when the Person class is flagged for anonymization and its USER_NAME rule is
        /// something other than ToBeLeftUnchanged. ChangeExpandMM and CheckChangeExpandMMDesigner
        /// return false straight away while this is false.
        /// </summary>
        public bool IsPersonAnonymized = false;
        /// <summary>
        /// Evaluated only when the user tracking option is not USER_NAME. It then follows the same
        /// rule as IsPersonAnonymized, applied to the TECH_NAME property instead.
        /// </summary>
        public bool IsPersonAnonymizedByTechName;
        /// <summary>
        /// Gets a fresh suffix for each manager instance: a new GUID with its hyphens removed, cut
        /// to its first ten characters, appended to the fixed prefix.
        /// </summary>
        private string TMP_ANON_USER_TABLE = "ALFA_TMP_ANON_USER" + AlfaGuid.New().Replace("-", "").Substring(0, 10);
        /// <summary>
        /// Null until Init builds it with GetAnonUserHandler. CheckChangeExpandMMDesigner
        /// enumerates its UserNameAndRef keys, and GetAnonymizeMMSummary asks it which person
        /// references are excluded.
        /// </summary>
        public AlfaAnonymizeUserName UsernameHandler = null;

        public BackgroundWorker Worker;
		public AlfaLogWriter LogWriter = null;

		private string sTEXT_TABLE = "ALFA_LOREMIPSUM_TEXT";
		private string sSTRING_TABLE = "ALFA_LOREMIPSUM_STRING";
		private int iTEXT_TABLE_RECORDS = 2000;

		// Max size of sql command
		private int maxChunkSize = 300000;
		/// <summary>
		/// Set in Init to true only when the server's UserTrackingName option is exactly
		/// "USER_NAME". When it is false, Init also evaluates the TECH_NAME rule.
		/// </summary>
		public bool AliasUserName = true;
		/// <summary>
		/// Null or empty means whole-model mode. When it holds references, the summary, the history
		/// entry type and the auto-run ADIF job category all switch to person mode.
		/// </summary>
		private AlfaRefArray personRefsToAnonymize;

        /// <summary>
        /// This is the single switch between person mode and whole-model mode. A null list and an
        /// empty list both count as whole-model mode.
        /// </summary>
        public bool SomePersonRefsToAnonymize
        {
            get
            {
                if ((personRefsToAnonymize == null) || (personRefsToAnonymize.Count == 0))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Person anonymization off gives false. Person anonymization on with no person list gives
        /// true. Otherwise the method is true as soon as one listed user appears in the MM tables.
        /// For example, with references A and B where only B's user is found, the loop ends on B
        /// and returns true. onlyClassDesigner limits the search to the class model.
        /// </summary>
        public bool ChangeExpandMM(bool onlyClassDesigner = true)
        {
            bool result = true;
            try
            {
                if (!IsPersonAnonymized)
                {
                    result = false;
                }
                else if (SomePersonRefsToAnonymize)
                {
                    // In person mode the answer starts as false, and a single match turns it back
                    // to true.
                    result = false;
                    for (int i = 0; i < personRefsToAnonymize.Count; i++)
                    {
                        // References with no readable user are skipped and cannot make the result
                        // true.
                        AlfaUser user = ms.UserManager.ReadUser(personRefsToAnonymize[i]);
                        if (user != null)
                        {
                            bool resultUser = UserInMMTables(user.Name, onlyClassDesigner);
                            if (resultUser)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // An exception leaves result as it was last assigned. That is true if it happens
            // before the person branch, and false once the person loop has begun.
            return result;
        }

        /// <summary>
        /// Uses the same gating as ChangeExpandMM, but tests a single designer, chosen by its exact
        /// string, against every user name key held by UsernameHandler. A designer string that
        /// matches none of the ten names leaves the result false in person mode. For example,
        /// designer "Reports" and key "abc" call UserInReports("ABC"), and the first hit ends the
        /// loop.
        /// </summary>
        private bool CheckChangeExpandMMDesigner(string designer)
        {
            bool result = true;
            try
            {
                if (!IsPersonAnonymized)
                {
                    result = false;
                }
                else if (SomePersonRefsToAnonymize)
                {
                    result = false;
                    var dicEnumerator = UsernameHandler.UserNameAndRef.GetEnumerator();
                    while (dicEnumerator.MoveNext())
                    {
                        var key = dicEnumerator.Current.Key;
                        if (!string.IsNullOrEmpty(key))
                        {
                            // Uppercased to match UserInMMTables, which also uppercases a name
                            // before the same lookups.
                            key = key.ToUpper();
                            if (designer == "ClassModel" && UserInClassModel(key))
                            {
                                result = true;
                            }
                            if (designer == "Publications" && UserInPublications(key))
                            {
                                result = true;
                            }
                            if (designer == "Diagrams" && UserInDiagrams(key))
                            {
                                result = true;
                            }
                            if (designer == "Icons" && UserInIcons(key))
                            {
                                result = true;
                            }
                            if (designer == "ViewModel" && UserInViewModel(key))
                            {
                                result = true;
                            }
                            if (designer == "Reports" && UserInReports(key))
                            {
                                result = true;
                            }
                            if (designer == "Workflows" && UserInWorkflows(key))
                            {
                                result = true;
                            }
                            if (designer == "DataWorkbenches" && UserInDataWorkbenches(key))
                            {
                                result = true;
                            }
                            if (designer == "ADIF" && UserInADIF(key))
                            {
                                result = true;
                            }
                            if (designer == "Events" && UserInEvents(key))
                            {
                                result = true;
                            }
                            // Only the requested designer can set result, so breaking here stops
                            // at the first user name found in it.
                            if (result)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Uppercases the name and checks the class model first. When onlyClassDesigner is true,
        /// that one check decides the result. Otherwise the nine other designers are checked in a
        /// fixed order, and the first hit returns true. A null name throws on ToUpper, which
        /// ChangeExpandMM's catch absorbs.
        /// </summary>
        private bool UserInMMTables(string userName, bool onlyClassDesigner)
        {
            bool result = false;
            userName = userName.ToUpper();

            if (UserInClassModel(userName))
            {
                return true;
            }

            if (!onlyClassDesigner)
            {
                if (UserInPublications(userName))
                {
                    return true;
                }
                if (UserInDiagrams(userName))
                {
                    return true;
                }
                if (UserInIcons(userName))
                {
                    return true;
                }
                if (UserInViewModel(userName))
                {
                    return true;
                }
                if (UserInReports(userName))
                {
                    return true;
                }
                if (UserInWorkflows(userName))
                {
                    return true;
                }
                if (UserInDataWorkbenches(userName))
                {
                    return true;
                }
                if (UserInADIF(userName))
                {
                    return true;
                }
                if (UserInEvents(userName))
                {
                    return true;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Leaves ms null. The job entry methods assign ms from Cntx.ModelSource before doing
        /// anything that needs it.
        /// </summary>
        public AlfaAnonymizationManager()
		{
		}
		/// <summary>
		/// Refuses a null model source by throwing AlfaModelSourceException, whose message includes
		/// the current stack trace.
		/// </summary>
		public AlfaAnonymizationManager(AlfaModelSource aMS)
		{
			if (aMS == null)
			{
				StackTrace st = new StackTrace();
				throw new AlfaModelSourceException(QuanoLix.AlfaError.ALFA_NPE_ERROR, "ms is null, StackTrace : " + st.ToString());
			}
			ms = aMS;
		}

		// Property ContainsRandomTexts - Returns if anonymizing randomtexts
		public bool ContainsRandomTexts
		{
			get { return containsRandomTexts; }
		}

		public int TEXT_TABLE_RECORDS
		{
			get { return iTEXT_TABLE_RECORDS; }
		}

		public string TEXT_TABLE
		{
			get { return sTEXT_TABLE; }
		}

		public string STRING_TABLE
		{
			get { return sSTRING_TABLE; }
		}

		
		/// <summary>
		/// Needs an open database. It returns without setting bInit when the database is missing or
		/// closed, so a later call, such as the one in ExecuteAnonymization after starting the
		/// model source, can still complete it. The person list passed in is stored as given, and
		/// null selects whole-model mode.
		/// </summary>
		public void Init(AlfaRefArray personRefs = null)
		{
			if (ms.DB == null || !ms.DB.IsOpen() || bInit)
				return;

			//Get personRefsToAnonymize
			this.personRefsToAnonymize = personRefs;

			//Check anonym information about user names, opt TrackAnonymizeUserName.
			this.AliasUserName = (ms.Alias.ServerOptions.UserTrackingName == "USER_NAME");
            // The Person class's ShouldBeAnonymized flag is only the starting value. The USER_NAME
            // rule below can turn it off.
            AlfaClass personClass = ms.FindClassByName("Person");
            this.IsPersonAnonymized = personClass.ShouldBeAnonymized;
			if (this.IsPersonAnonymized)
			{
                PropertyAnonymizationInfoArray personProps = GetClassAnonymizationProperties(personClass);
                PropertyAnonymizationInfo puntualProp = personProps.GetItem("USER_NAME");
				// A missing USER_NAME rule counts the same as ToBeLeftUnchanged. Either one
				// disables person anonymization even when the class itself is flagged.
				if (puntualProp == null || puntualProp.AnonymType == AnonymizationType.ToBeLeftUnchanged)
					this.IsPersonAnonymized = false;
			}

            this.IsPersonAnonymizedByTechName = false;
            // Alias Parameter == TechName
            if (!this.AliasUserName)
            {
                // The TECH_NAME check runs only when user tracking is not by USER_NAME. Otherwise
                // IsPersonAnonymizedByTechName stays false.
                this.IsPersonAnonymizedByTechName = personClass.ShouldBeAnonymized;
                if (this.IsPersonAnonymizedByTechName)
                {
                    PropertyAnonymizationInfoArray personProps = GetClassAnonymizationProperties(personClass);
                    PropertyAnonymizationInfo puntualProp = personProps.GetItem("TECH_NAME");
                    if (puntualProp == null || puntualProp.AnonymType == AnonymizationType.ToBeLeftUnchanged)
                        this.IsPersonAnonymizedByTechName = false;
                }
            }

			//Create username Cache
			this.UsernameHandler = GetAnonUserHandler(ms, this.personRefsToAnonymize);

			//Set anonym enabled
            Thread.SetData(Thread.GetNamedDataSlot("Anonymization"), this);

            //Collect the classes involved in the anonymization
            classesToAnonymize = this.GetClassesToAnonymize();

            // Set last, so an exception in any earlier step leaves the instance uninitialized and
            // Init can be retried.
            bInit = true;
		}

        /// <summary>
        /// The text has a header followed by one block per class. Only classes that are flagged and
        /// have a table are listed, and within them only persistent properties. In person mode only
        /// the Person class is listed, together with lines for the requested, excluded and unfound
        /// references. The header is inserted at the start at the end, because the class count is
        /// known only after the loop.
        /// </summary>
        public string GetAnonymizeMMSummary()
        {
            StringBuilder sb = new StringBuilder();
            bool changeUserNameProp = false;
            bool changeTechNameProp = false;
            int countclasses = 0;

            AlfaClassArray classesPrint = new AlfaClassArray();
            // With no model source the summary is an empty string.
            if (ms == null) return "";

            string personnamesanon = "";
            if (SomePersonRefsToAnonymize)
            {
                AlfaClass personCls = ms.FindClassByName("Person");
                if (personCls != null)
                {
                    classesPrint.Add(personCls);
                }

                // Lists every requested reference, comma separated, before the excluded and
                // not-found checks below add their own lines.
                personnamesanon = Tr.Translate("Person References to Anonymize: ") + this.personRefsToAnonymize.ToCommaString();
                // When Person is not flagged, only that notice is added, and the exclusion and
                // lookup checks are skipped.
                if (personCls != null && !personCls.ShouldBeAnonymized)
                {
                    personnamesanon = personnamesanon + "\r\n -> " + Tr.Translate("The class PERSON is not configured to anonymize data.");
                }
                else
                {
                    string resultExclude = "";
                    try
                    {
                        // Excluded references are joined with commas; for example, if r1 and r3
                        // are excluded, the result is "r1,r3". An exception stops the loop and
                        // keeps whatever was collected up to then.
                        for (int i = 0; i < personRefsToAnonymize.Count; i++)
                        {
                            if (UsernameHandler.IsUserRefExcluded(personRefsToAnonymize[i].ToString()))
                            {
                                if (!string.IsNullOrEmpty(resultExclude))
                                {
                                    resultExclude = resultExclude + ",";
                                }
                                resultExclude = resultExclude + personRefsToAnonymize[i].ToString();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (!string.IsNullOrEmpty(resultExclude))
                    {
                        personnamesanon = personnamesanon + "\r\n -> " + Tr.Translate("Excluded: ") + resultExclude + " ";
                    }

                    string resultNotFound = "";
                    try
                    {
                        for (int i = 0; i < personRefsToAnonymize.Count; i++)
                        {
                            // References that resolve to no instance are reported as not found,
                            // using the same comma joining.
                            AlfaInstance inst = ms.GetInstance(personRefsToAnonymize[i]);
                            if (inst == null)
                            {
                                if (!string.IsNullOrEmpty(resultNotFound))
                                {
                                    resultNotFound = resultNotFound + ",";
                                }
                                resultNotFound = resultNotFound + personRefsToAnonymize[i].ToString();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (!string.IsNullOrEmpty(resultNotFound))
                    {
                        personnamesanon = personnamesanon + "\r\n -> " + Tr.Translate("Not Found: ") + resultNotFound + " ";
                    }
                }
            }
            else
            {
                // In whole-model mode every class of the model source is considered.
                classesPrint = ms.Classes;
            }

            for (int i = 0; i < classesPrint.Count; i++)
            {
                AlfaClass cls = classesPrint[i];
                if (cls.ShouldBeAnonymized && cls.HasTable)
                {
                    bool changeClassMessage = false;
                    bool printClass = true;

                    // Each rule names a property. Rules whose property is missing or not
                    // persistent are neither printed nor counted.
                    PropertyAnonymizationInfoArray infoProps = cls.PropertyAnonymization;
                    for (int j = 0; j < infoProps.Count; j++)
                    {
                        PropertyAnonymizationInfo info = infoProps.GetItemAt(j);
                        AlfaProperty prop = cls.GetProperty(info.PropName);
                        if (prop != null && prop.IsPersistent)
                        {
                            if (info.AnonymType != AnonymizationType.ToBeLeftUnchanged)
                            {
                                if (cls.Name == "Person" && prop.Name == "USER_NAME")
                                {
                                    changeUserNameProp = true;
                                }
                                if (cls.Name == "Person" && prop.Name == "TECH_NAME")
                                {
                                    changeTechNameProp = true;
                                    // When the tracking option names TECH_NAME itself, this
                                    // changes the rule object's type to ToBeRandomized. The
                                    // printed line below therefore shows ToBeRandomized, and any
                                    // later code that uses the same object sees that type too.
                                    if (ms.Alias.ServerOptions.UserTrackingName == prop.Name && info.AnonymType != AnonymizationType.ToBeRandomized)
                                    {
                                        info.AnonymType = AnonymizationType.ToBeRandomized;
                                    }
                                }

                                // A class is counted once, at its first property whose rule
                                // changes data, no matter how many such properties it has.
                                if (!changeClassMessage)
                                {
                                    changeClassMessage = true;
                                    countclasses++;
                                }
                            }

                            // The class heading is printed before the first persistent property,
                            // even when that property is left unchanged.
                            if (printClass)
                            {
                                sb.AppendLine(Tr.Translate("Class") + ": " + cls.Name);
                                printClass = false;
                            }
                            sb.AppendLine(" - " + Tr.Translate("Property") + ": " + prop.Name + " => " + info.AnonymType.ToString());
                        }
                    }
                    
                }
            }
            
            string anonUserMessage = "";
            // With USER_NAME tracking, the audit line depends only on the USER_NAME rule. In the
            // other branch, the two flags give four cases, and the two mixed cases each add a note
            // line.
            if (ms.Alias.ServerOptions.UserTrackingName == "USER_NAME")
            {
                if (changeUserNameProp)
                {
                    anonUserMessage = Tr.Translate("Anonymize User Info in Audit Tables:") + " True" + "\r\n";
                }
                else
                {
                    anonUserMessage = Tr.Translate("Anonymize User Info in Audit Tables:") + " False" + "\r\n";
                }
            }
            else
            {
                if (changeTechNameProp && changeUserNameProp)
                {
                    anonUserMessage = Tr.Translate("Anonymize User Info in Audit Tables:") + " True" + "\r\n";
                }
                else if (!changeTechNameProp && !changeUserNameProp)
                {
                    anonUserMessage = Tr.Translate("Anonymize User Info in Audit Tables:") + " False" + "\r\n";
                }
                else if (changeTechNameProp && !changeUserNameProp)
                {
                    anonUserMessage = Tr.Translate("Anonymize User Info in Audit Tables:") +" True" + "\r\n";
                    anonUserMessage = anonUserMessage + "  " + Tr.Translate("(Technical Info Not Anonymized)") + "\r\n";
                }
                else
                {
                    anonUserMessage = Tr.Translate("Anonymize User Info in Audit Tables:") + " False" + "\r\n";
                    anonUserMessage = anonUserMessage + "  " + Tr.Translate("(Technical Info Anonymized)") + "\r\n";
                }
            }

            // Person mode puts the reference lines first. Whole-model mode puts the count of
            // classes with at least one changing rule first.
            if (SomePersonRefsToAnonymize)
            {
                sb.Insert(0, personnamesanon + " \r\n  " + anonUserMessage + "\r\n");
            }
            else
            {
                sb.Insert(0, Tr.Translate("Number of classes to be anonymized:") + " " + countclasses + "\r\n  " + anonUserMessage + "\r\n");
            }
            return sb.ToString();
        }
		#region AnonymizeMM Job PBL
		/// <summary>
		/// Throws when the reference has no instance. Returns true only for the two TYPE values
		/// that CreateAnonymizeHistoryEntry writes.
		/// </summary>
		public static bool IsAnonymizeInstance(AlfaModelSource ms, QuanoLix.AlfaReference aRef)
		{
			AlfaInstance anonInstance = ms.Context.GetInstance(aRef);
			if (anonInstance == null)
			{
				throw new AlfaSystemException(QuanoLix.AlfaError.ALFA_DATA_STRUC_UNEXPECTED_CNT);
			}

			string aInstanceType = ms.Context.GetStrValue(anonInstance, "TYPE");
			if (aInstanceType == "AnonymizeMMData" || aInstanceType == "AnonymizePersonData")
				return true;
			else
				return false;
		}

		/// <summary>
		/// Creates an ALFA_MMUPDATE_HISTORY record inside an in-memory transaction. bCommit is set
		/// just before the return, so any failing PutValue or AddRelation rolls the record back.
		/// The record links to the current user's person, and the returned reference is the one
		/// UpdateConfigHistory later updates.
		/// </summary>
		public static QuanoLix.AlfaReference CreateAnonymizeHistoryEntry(AlfaModelSource ms, string aState, bool bAnonPerson = false)
		{
			bool bCommit = false;

			ms.StartInMemoryTransaction(true);
			try
			{
				AlfaInstance anonInstance = ms.Context.CreateInstance("ALFA_MMUPDATE_HISTORY");
				anonInstance.PutValue("GUID", AlfaGuid.New());
				anonInstance.PutValue("NAME", Tr.Translate("Anonymize Data"));
				// The TYPE written here is one of the two values IsAnonymizeInstance accepts.
				if (bAnonPerson)
				{
					anonInstance.PutValue("DESCRIPTION", Tr.Translate("Anonymize Person Data"));
					anonInstance.PutValue("TYPE", "AnonymizePersonData");

				}
				else
				{
					anonInstance.PutValue("DESCRIPTION", Tr.Translate("Anonymize MM Data"));
					anonInstance.PutValue("TYPE", "AnonymizeMMData");
				}
				
				anonInstance.PutValue("UPDATE_DATETIME", System.DateTime.Now);
				anonInstance.PutValue("PRODUCT_VERSION", ms.EnvOptions.ProductVersion);
				anonInstance.PutValue("STATE", aState.ToString());
				string pFullName = ms.User.PersonFullName;
				anonInstance.PutValue("PERSON_NAME", pFullName);
				ms.AddRelation(anonInstance.Reference, "PERSON", ms.User.Reference);

				bCommit = true;
				return anonInstance.Reference;
			}
			finally
			{
				ms.EndInMemoryTransaction(bCommit);
			}
		}

		[AlfaMethod("EvenCodeHandler", "OnExecute")]
		public ErrorState DoAnonymizeDataEvent(AEMF_TaskEventArg arg)
		{
			ms = Cntx.ModelSource;
			ErrorState errorState = new ErrorState();
			errorState.Error = AppError.Ok;
			errorState.Message = Tr.Translate("Event processed.");

			try
			{
					string infoRefStr = null;
				// The parameter holds the history reference, written as text by
				// RegisterAnonymizeMMJob.
				if (!arg.Parameters.TryGetValue("@UpdateInfo", out infoRefStr))
				{
					throw new AlfaSystemException(Tr.Translate("Execution failed due to an invalid 'UpdateInfo' parameter."));
				}

				AlfaReference infoRef = new AlfaReference(infoRefStr);

                ExecuteAnonymizeDataJob(infoRef);
			}
			catch (Exception ex)
			{
				errorState = new ErrorState(ex);
			}

			return errorState;
		}
		
		/// <summary>
		/// Remote-call entry point. The argument is the history reference as a string, and
		/// exceptions from parsing it reach the caller.
		/// </summary>
		public void DoAnonymizeData(RemoteProcedureCall aRPC)
		{
			ms = Cntx.ModelSource;

			AlfaReference infoRef = new AlfaReference(aRPC.Arg);

            ExecuteAnonymizeDataJob(infoRef);
		}

        /// <summary>
        /// Works through a second manager on the same model source. Init runs before the log writer
        /// is attached. ExecuteAnonymization is called with windows set to false, so no new history
        /// record is created; the existing one is updated. An error is written to the job log and
        /// the history record and is not thrown again.
        /// </summary>
        private void ExecuteAnonymizeDataJob(QuanoLix.AlfaReference infoRef)
        {
            AlfaLogWriter logWriter = new AlfaLogWriter();
            string logFileName = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".log");
            logWriter.Open(logFileName);

            Exception theError = null;
            try
            {
                AlfaLoginInfo loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(ms.Alias);
                AlfaAnonymizationManager aMgr = new AlfaAnonymizationManager(ms);
                aMgr.Init();
                aMgr.LogWriter = logWriter;
                Tr.InitRuntimeTranslationFromFile();
                // Marked "Running" with no log file name, so UpdateConfigHistory skips the
                // UPDATE_LOG column.
                UpdateConfigHistory(ms, infoRef, "Running", "", null);
                AlfaReference insRef = null;
                aMgr.ExecuteAnonymization(loginInfo, out insRef, false);
                LogHelper.WriteInfo(LogSubjects.Jobs, Tr.Translate(""));
            }
            catch (Exception ex)
            {
                theError = ex;
                LogHelper.WriteError(LogSubjects.Jobs, ex.Message, ex, true);
            }
            finally
            {
                // The writer is closed first so that UpdateConfigHistory reads the whole log file
                // into UPDATE_LOG.
                logWriter.Close();
                try
                {
                    if (theError != null)
                    {
                        UpdateConfigHistory(ms, infoRef, "Error", logFileName, theError);
                    }
                    else
                    {
                        UpdateConfigHistory(ms, infoRef, "Finished", logFileName, null);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Jobs, ex.Message, ex);
                }

                // The temporary log file is removed only after its text has been copied into the
                // history record.
                if (logFileName != null && File.Exists(logFileName))
                {
                    File.Delete(logFileName);
                }
            }
            return;
        }

        [AlfaMethod("EvenCodeHandler", "OnExecute")]
        public ErrorState DoAnonymizePersonDataEvent(AEMF_TaskEventArg arg)
        {
            ms = Cntx.ModelSource;
            ErrorState errorState = new ErrorState();
            errorState.Error = AppError.Ok;
            errorState.Message = Tr.Translate("Event processed.");

            try
            {
                string infoRefStr = null;
                if (!arg.Parameters.TryGetValue("@UpdateInfo", out infoRefStr))
                {
                    throw new AlfaSystemException(Tr.Translate("Execution failed due to an invalid 'UpdateInfo' parameter."));
                }

                AlfaReference infoRef = new AlfaReference(infoRefStr);

                string personRefsString = null;
                if (!arg.Parameters.TryGetValue("@Persons", out personRefsString))
                {
                    throw new AlfaSystemException(Tr.Translate("Execution failed due to an invalid 'Persons' parameter."));
                }
                // @Persons is the comma-separated text written by ToCommaString in
                // RegisterAnonymizePersonJob.
                AlfaRefArray personRefs = new AlfaRefArray(personRefsString, ',');

                string changesInMMTxt = null;
                if (!arg.Parameters.TryGetValue("@ChangesInMM", out changesInMMTxt))
                {
                    throw new AlfaSystemException(Tr.Translate("Execution failed due to an invalid 'ChangesInMM' parameter."));
                }
                bool changesInMM = false;
                if (changesInMMTxt == "1") {
                    changesInMM = true;
                }

                ExecuteAnonymizePersonDataJob(infoRef, personRefs, changesInMM);
            }
            catch (Exception ex)
            {
                errorState = new ErrorState(ex);
            }
            return errorState;
        }

        /// <summary>
        /// The argument is split on ';' into the history reference, the comma-separated person
        /// references and an optional flag. For example, "R1;P1,P2;1" gives infoRef R1, persons P1
        /// and P2, and changesInMM true. At least the first two parts are required.
        /// </summary>
        public void DoAnonymizePersonData(RemoteProcedureCall aRPC)
        {
            ms = Cntx.ModelSource;

            string[] aRPCArgs = aRPC.Arg.Split(';');

            AlfaReference infoRef = new AlfaReference(aRPCArgs[0]);

            AlfaRefArray personRefs = new AlfaRefArray();
            var personRefsArray = aRPCArgs[1].Split(',');
            for (var ref_personRef = 0; ref_personRef < personRefsArray.Length; ref_personRef++)
            {
                personRefs.Add(new AlfaReference(personRefsArray[ref_personRef]));
            }

            bool changesInMM = false;
            if (aRPCArgs.Length > 2 && aRPCArgs[2] == "1") {
                changesInMM = true;
            }

            ExecuteAnonymizePersonDataJob(infoRef, personRefs, changesInMM);
        }

        /// <summary>
        /// Follows the same sequence as ExecuteAnonymizeDataJob, with two differences: Init
        /// receives the person list, and the caller's flag replaces the MM table scan.
        /// </summary>
        private void ExecuteAnonymizePersonDataJob(QuanoLix.AlfaReference infoRef, AlfaRefArray personRefs, bool bChangesInMM)
        {
            AlfaLogWriter logWriter = new AlfaLogWriter();
            string logFileName = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".log");
            logWriter.Open(logFileName);

            Exception theError = null;
            try
            {
                AlfaLoginInfo loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(ms.Alias);
                Tr.InitRuntimeTranslationFromFile();

                AlfaAnonymizationManager aMgr = new AlfaAnonymizationManager(ms);
                aMgr.Init(personRefs);
                aMgr.LogWriter = logWriter;

                UpdateConfigHistory(ms, infoRef, "Running", "", null);
                AlfaReference insRef = null;

                // The flag is mapped to Found or NotFound. Because the call below passes
                // bCheckMMClasses as false, this value alone decides whether ExecuteAnonymization
                // locks the database.
                AlfaAnonymizationManager.UserInMMClasses bIsUserInMMClasses = UserInMMClasses.NotFound;
                if (bChangesInMM)
                {
                    bIsUserInMMClasses = UserInMMClasses.Found;
                }

                aMgr.ExecuteAnonymization(loginInfo, out insRef, false, bIsUserInMMClasses, false);
                LogHelper.WriteInfo(LogSubjects.Jobs, Tr.Translate(""));
            }
            catch (Exception ex)
            {
                theError = ex;
                LogHelper.WriteError(LogSubjects.Jobs, ex.Message, ex, true);
            }
            finally
            {
                logWriter.Close();
                try
                {
                    if (theError != null)
                    {
                        UpdateConfigHistory(ms, infoRef, "Error", logFileName, theError);
                    }
                    else
                    {
                        UpdateConfigHistory(ms, infoRef, "Finished", logFileName, null);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Jobs, ex.Message, ex);
                }

                if (logFileName != null && File.Exists(logFileName))
                {
                    File.Delete(logFileName);
                }
            }
            return;
        }

		/// <summary>
		/// Registers a highest-priority task with exclusive database access. The task names this
		/// class by its full name and DoAnonymizeDataEvent as its OnExecute method. Its only
		/// argument is the history reference.
		/// </summary>
		public static void RegisterAnonymizeMMJob(AlfaModelSource ms, QuanoLix.AlfaReference infoRef)
		{
			// We create the event template
			AEMF_TaskEventTemplate anonTaskTemplate = new AEMF_TaskEventTemplate();

			anonTaskTemplate.Name = "Anonymizing Meta-Model";
			anonTaskTemplate.AssemblyClass = "AlfaCore.AlfaAnonymizationManager";
			anonTaskTemplate.AssemblyName = "TordaFen";
			anonTaskTemplate.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
			anonTaskTemplate.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterCallback;
			anonTaskTemplate.State = QuanoLix.DefStates.Active;
			anonTaskTemplate.Priority = QuanoLix.TaskPriorityLevel.HIGHEST;
			anonTaskTemplate.AddOnExecuteMethod("DoAnonymizeDataEvent");
			anonTaskTemplate.ExclusiveDbAccess = true;
			
			System.Collections.Generic.Dictionary<string, string> argList = new System.Collections.Generic.Dictionary<string, string>();
			argList.Add("@UpdateInfo", infoRef.ToString());

			ms.EventManager.RegisterEvent(anonTaskTemplate, null, null, null, argList);
		}

        public static void RegisterAnonymizePersonJob(AlfaModelSource ms, QuanoLix.AlfaReference infoRef, AlfaRefArray personRefs, bool bAsEventByDefault = false, bool bExclusiveDbAccess = true)
        {
            // We create the event template
            if (((ms.Alias.ExecuteJobAsEvent) || ((bAsEventByDefault))))
            {
                AEMF_TaskEventTemplate anonTaskTemplate = new AEMF_TaskEventTemplate();

                anonTaskTemplate.Name = "Anonymizing User";
                anonTaskTemplate.AssemblyClass = "AlfaCore.AlfaAnonymizationManager";
                anonTaskTemplate.AssemblyName = "TordaFen";
                anonTaskTemplate.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
                anonTaskTemplate.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterCallback;
                anonTaskTemplate.State = QuanoLix.DefStates.Active;
                anonTaskTemplate.Priority = QuanoLix.TaskPriorityLevel.HIGHEST;
                anonTaskTemplate.AddOnExecuteMethod("DoAnonymizePersonDataEvent");
                anonTaskTemplate.ExclusiveDbAccess = bExclusiveDbAccess;

                // Declares use of the PERSON table and enables result feedback for this task.
                anonTaskTemplate.TablesUsage.Add("PERSON", "PERSON", "");
                anonTaskTemplate.SupportResulFeedback = true;

                //asignar parametros
                System.Collections.Generic.Dictionary<string, string> argList = new System.Collections.Generic.Dictionary<string, string>();
                argList.Add("@UpdateInfo", infoRef.ToString());
                argList.Add("@Persons", personRefs.ToCommaString());
                if (bExclusiveDbAccess)
                {
                    argList.Add("@ChangesInMM", "1");
                }
                else {
                    argList.Add("@ChangesInMM", "0");
                }

                ms.EventManager.RegisterEvent(anonTaskTemplate, null, null, null, argList);
            }
        }

		/// <summary>
		/// Updates the history record inside an in-memory transaction and commits only when every
		/// step succeeds. STATE is always written. UPDATE_LOG is written only when the file name is
		/// not blank and the file exists. ERROR is written only when an exception is passed in.
		/// </summary>
		public static void UpdateConfigHistory(AlfaModelSource ms, QuanoLix.AlfaReference aRef,
			string aState, string logFileName, Exception error)
		{
			bool bCommit = false;
			ms.StartInMemoryTransaction(true);
			try
			{
				AlfaInstance anonInstance = ms.Context.GetInstanceForUpdate(aRef);
				anonInstance.PutValue("STATE", aState.ToString());

				string logFileContents = null;

				if (!String.IsNullOrWhiteSpace(logFileName) && System.IO.File.Exists(logFileName))
				{
					using (StreamReader sr = File.OpenText(logFileName))
					{
						logFileContents = sr.ReadToEnd();
						anonInstance.PutValue("UPDATE_LOG", logFileContents);
					}
				}

				if (error != null)
				{
					// Only one level is unwrapped. For example, when a wrapper exception holds a
					// database error, the database error's message and stack trace are stored.
					if (error.InnerException != null)
					{
						error = error.InnerException;
					}

					StringBuilder sb = new StringBuilder();
					sb.AppendLine(error.Message);
					sb.AppendLine(error.StackTrace);

					anonInstance.PutValue("ERROR", sb.ToString());
				}

				bCommit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bCommit);
			}
		}

		/// <summary>
		/// Returns true when nothing needed anonymizing, or when AnonymizeAllMMData succeeded and
		/// the consistency check found no errors. Any exception is held until the finally block has
		/// cleared the thread slot, released the locks and torn down what this call created, and is
		/// then thrown again with its original stack.
		/// </summary>
		public bool ExecuteAnonymization(AlfaLoginInfo loginInfo, out AlfaReference infoRef, bool windows = false, UserInMMClasses bIsUserInMMClasses = UserInMMClasses.NotChecked, bool bCheckMMClasses = true)
		{
			bool bResult = false;
			bool bCreatedModelSource = false;
			bool bExpandCreatedHere = false;
            bool bValidated = true;
			bool executedADIFJobs = false;
            bool changeExpandMM = true;
			infoRef = null;

			// Captured before any Start call and restored once the expand manager exists.
			int iOldCulture = ms.MMCulture;

			Exception exToThrow = null;
			try
			{
				// Although the outer test also covers a developer-mode expand manager, only a
				// missing or closed database leads to starting the model source.
				if (((ms.DB == null) || (ms.DB.IsOpen() == false)) || ((ms.ExpandManager != null) && (ms.ExpandManager.IsDeveloper == true)))
				{
					if ((ms.DB == null) || (ms.DB.IsOpen() == false))
					{
                        ms.CheckDbCompatibility = true;
                        ms.CheckProductVersion = false;
                        ms.Start(loginInfo, true, true);
                        bCreatedModelSource = true;
						// Completes an Init that returned early earlier because the database was
						// closed. If Init had already finished, this call does nothing.
						this.Init();
					}
				}

				if (bCheckMMClasses)
				{
                    // changeExpandMM uses only the class-model check. bValidated also accepts a
                    // hit in any other designer. For example, a user found only in Reports gives
                    // changeExpandMM false, so no lock is taken, and bValidated true.
                    changeExpandMM = this.ChangeExpandMM(true);
                    bValidated = changeExpandMM;
                    if (!bValidated)
					{
                        bValidated = this.ChangeExpandMM(false);
					}
				}
				else
				{
                    // Without a scan, the caller's Found value sets both flags.
                    changeExpandMM = (bIsUserInMMClasses == UserInMMClasses.Found);
                    bValidated = changeExpandMM;
				}

				//create history instance
				if (windows)
				{
                    // Only called with windows set to true. The record's type follows person mode,
                    // and its reference is returned through infoRef.
                    bool bAnonPerson = this.SomePersonRefsToAnonymize;
                    infoRef = CreateAnonymizeHistoryEntry(ms, "Running", bAnonPerson);
				}

				ms.DB.UseAsAdmin();

                // Restricted mode, the database lock and the AliasUpdate operation are taken only
                // when changeExpandMM is true. The finally block releases them under the same
                // flag, in reverse order.
                if (changeExpandMM)
				{
					ms.DB.SetRestrictedMode();
					ms.DB.SetDBLock();
					ms.DB.BeginDatabaseOperation(QuanoLix.DatabaseOperations.AliasUpdate);
				}

				// An expand manager created here in Developer mode is removed again in the finally
				// block.
				if (ms.ExpandManager == null)
				{
					ms.CreateExpandManager(DeveloperMode.Developer);
					bExpandCreatedHere = true;
				}
				ms.SetMMCulture(iOldCulture);
                if (classesToAnonymize.Count > 0)
                {
                    executedADIFJobs = true;
                    bool bAnonymizedOK = AnonymizeAllMMData(bValidated);

                    // Not anonymize with inconsistences in MM.
                    AlfaStrArray strConsistencyErrors = new AlfaStrArray();
                    // Runs after the anonymization. Any inconsistency reported is raised as an
                    // exception whose message is the list of errors, so the result is never true
                    // in that case.
                    ms.ExpandManager.ClassModelManager.CheckMetaModelToDatabaseConsistency(strConsistencyErrors);
                    if (strConsistencyErrors.Count > 0)
                    {
                        bResult = false;
                        throw new AlfaCoreException(strConsistencyErrors.ToText());
                    }
                    else
                    {
                        bResult = bAnonymizedOK;
                    }
                }
                else
                {
                    ReportProgress(100, Tr.Translate("Nothing to anonymize."), false);
                    bResult = true;
                }
			}
			catch (Exception exx)
			{
				QuanoLix.LogHelper.WriteDebug(LogSubjects.Jobs, exx.Message, exx);
				exToThrow = exx;
			}
			finally
			{
                //Disable Anonym
                Thread.SetData(Thread.GetNamedDataSlot("Anonymization"), null);

				if (ms.DB != null)
				{
                    if (changeExpandMM) { 
					    // Passes the caught exception's message, or an empty string on success,
					    // when closing the database operation.
					    ms.DB.EndDatabaseOperation(exToThrow != null ? exToThrow.Message : "");
					    ms.DB.ReleaseDBLock(AlfaGuid.New());
					    ms.DB.ReleaseRestrictedMode();
                    }
				}

                // Auto-run ADIF jobs run only after a successful pass that did real work. The job
                // category is "User Anonymization" in person mode and "Data Anonymization"
                // otherwise. A failure in them is only logged and does not change the result.
                if (bResult && executedADIFJobs)
				{
					try
					{
                        ReportProgress(0, Tr.Translate("Execute Auto-Run ADIF Jobs"), false);
                        if (this.SomePersonRefsToAnonymize)
                        {
                            ms.ExecuteAutoRunADIFJobs("User Anonymization");
                        }
                        else
                        {
                            ms.ExecuteAutoRunADIFJobs("Data Anonymization");
                        }
                        ReportProgress(0, Tr.Translate("Execute Auto-Run ADIF Jobs"));
					}
					catch (Exception ex)
					{
						this.ReportError(ex.Message);
					}
				}

				if (bExpandCreatedHere)
				{
					ms.ExpandManager = null;
				}

				// A model source started by this call is cleared again, undoing the Start
				// performed above.
				if (bCreatedModelSource)
				{
					ms.Clear();
				}
			}

			if (exToThrow != null)
			{
				// ExceptionDispatchInfo throws again the same exception object with its original
				// stack trace.
				ExceptionDispatchInfo.Capture(exToThrow).Throw();
			}

			return bResult;
		}

		#endregion

		#region reporting progress
		/// <summary>
		/// Returns the hook's answer, or true when no hook is set. It never writes to the log.
		/// </summary>
		protected bool ReportProgress(int aVal, string aMsg)
		{
			if (ProgressHook != null)
			{
				if (!ProgressHook(new ProgressStatus(aMsg, aVal)))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Sends aMsg to the hook but writes aLogMsg to the log, as an error or as information
		/// depending on isError. The return value is the hook's answer.
		/// </summary>
		protected bool ReportProgress(int aVal, string aMsg, bool isError, string aLogMsg)
		{
			bool bResult = ReportProgress(aVal, aMsg);
			if (LogWriter != null)
			{
				if (isError)
				{
					LogWriter.WriteError(aLogMsg);
					return bResult;
				}
				
				LogWriter.WriteInfo(aLogMsg);
			}

			return bResult;
		}

		/// <summary>
		/// Writes to the log only and does nothing when no log writer is attached.
		/// </summary>
		private void WriteInfo(string aLogMsg)
		{
            if (LogWriter != null)
            {
                LogWriter.WriteInfo(aLogMsg);
            }
		}

		/// <summary>
		/// Like the four-argument overload, but writes the same aMsg to both the hook and the log.
		/// </summary>
		protected bool ReportProgress(int aVal, string aMsg, bool isError)
		{
			bool bResult = ReportProgress(aVal, aMsg);
			if (LogWriter != null)
			{
				if (isError)
				{
					LogWriter.WriteError(aMsg);
					return bResult;
				}

				LogWriter.WriteInfo(aMsg);
			}

			return bResult;
		}

		/// <summary>
		/// Writes to the log only. The progress hook is not told about errors reported this way.
		/// </summary>
		protected void ReportError(string aMsg)
		{
			if (LogWriter != null)
			{
				LogWriter.WriteError(aMsg);
			}
		}

		#endregion
	}
}
