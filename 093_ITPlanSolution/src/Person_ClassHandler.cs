/*
 * Handles user-administration class operations on selected persons. Each operation name maps to
 * one branch of StartClassOperation. That branch works on the references in startInfo.Sources and
 * reports a translated summary through endInfo.Message. Per-user work goes through one
 * AlfaUserManager, built lazily on first use and then reused by the handler instance. Bulk
 * password actions only register an asynchronous admin event. Anonymization is split in two:
 * EvaluateClassOperationConfirmMessage decides beforehand whether the user must confirm, and
 * HandleAnonymizeUser filters out excluded users, probes meta-model changes and registers an
 * asynchronous job. Names not handled here go to the base handler.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
    [AlfaClass(AlfaSolution.CLASS_HANDLER)]
    public class Person_ClassHandler : ClassHandler_Standard
    {
        /// <summary>
        /// StartClassOperation switches on these string values, so each must match the operation
        /// name configured in the model. Constant names and values differ: CLSOPER_CLEARPWD is
        /// "ResetPassword" and CLSOPER_SETASBRIRITORUSER is "SetAsInternalUser", so look up the
        /// value, not the constant name, when mapping a model operation to its branch.
        /// </summary>
        public const string CLSOPER_CLEARPWD = "ResetPassword";
        public const string CLSOPER_CLEARALLPWD = "ResetAllPasswords";
        public const string CLSOPER_CLEARRECENTPWD = "ClearRecentPasswords";
        public const string CLSOPER_CLEAUSERCNTXSETTINGS = "ClearUserContextSettings";
        public const string CLSOPER_RESETFAILEDLOGINCOUNT = "ResetFailedLoginCount";
        public const string CLSOPER_RESETREGENERATEDPWDCOUNTER = "ResetRegeneratedPasswordsCounter";
        public const string CLSOPER_REGENERATEPWD = "RegeneratePassword";
        public const string CLSOPER_REGENERATEEMPTYPWDS = "RegenerateEmptyPasswords";
        public const string CLSOPER_REGENERATEALLPWDS = "RegenerateAllPasswords";
        public const string CLSOPER_RESETFAILEDLOGINCOUNT_REGENERATEPWD = "ResetFailedLoginRegeneratePassword";
        public const string CLSOPER_SETASBRIRITORUSER = "SetAsInternalUser";
        public const string CLSOPER_SETASEXTERNALUSER = "SetAsExternalUser";
        public const string CLSOPER_ANONYMIZEUSER = "AnonymizeUser";
        public const string CLSOPER_SETASSELFREFLECTIVEUSER = "SetAsSelfReflectiveUser";

        /// <summary>
        /// Every access goes through the Lazy wrapper, so the manager is built only when an
        /// operation first needs it and not in the constructor. From then on each branch of
        /// StartClassOperation shares the same instance.
        /// </summary>
        private AlfaUserManager _objUserManager => _lazyUserManager.Value;
        /// <summary>
        /// A Lazy&lt;T&gt; created with only a factory uses thread-safe initialization, so
        /// concurrent first accesses still produce a single manager.
        /// </summary>
        private Lazy<AlfaUserManager> _lazyUserManager;
        public Person_ClassHandler()
        {
            _lazyUserManager = new Lazy<AlfaUserManager>(() => initUserManager());
        }

        /// <summary>
        /// Runs after a new instance of this class is created. It asks the model source's own
        /// UserManager, not the cached _objUserManager, to create the instances associated with the
        /// new reference.
        /// </summary>
        [AlfaMethod(AlfaSolution.CLASS_HANDLER, AlfaSolution.CLASS_AFTERCREATEINSTANCE_METHOD)]
        public void OnAfterCreateInstance(AlfaInstance anInst)
        {
            Cntx.ModelSource.UserManager.CreateAssociatedInstances(anInst.Reference);
        }

        /// <summary>
        /// Factory for _lazyUserManager. It runs at most once per handler instance and ties the
        /// manager to the current context's model source.
        /// </summary>
        private AlfaUserManager initUserManager()
        {
            AlfaUserManager objUserManager = new AlfaUserManager(Cntx.ModelSource);
            return objUserManager;
        }

        /// <summary>
        /// Every operation is enabled for every class, so this handler disables none of the
        /// operations handled below.
        /// </summary>
        public override bool IsClassOperationEnabled(ClassOperation clsOper, AlfaClass aClass)
        {
            return true;
        }

        /// <summary>
        /// Asks for confirmation only for AnonymizeUser, and only when three things hold: the
        /// Person class allows anonymization, at least one selected user is not excluded, and
        /// ChangeExpandMM(true) returns true. Every other path, including a caught exception,
        /// returns (false, "") and the operation starts without a prompt.
        /// </summary>
        public override (bool withConfirm, string messageText) EvaluateClassOperationConfirmMessage(ClassOperationStartInfo startInfo)
        {
            if (startInfo.Operation.Name == CLSOPER_ANONYMIZEUSER)
            {
                AlfaClass personClass = Cntx.ModelSource.FindClassByName("Person");
                // No prompt is needed here, because HandleAnonymizeUser refuses the operation with
                // its own message when Person is not marked for anonymization.
                if (!personClass.ShouldBeAnonymized)
                {
                    return (false, "");
                }
                AlfaUserManager usrMgr = new AlfaUserManager(Cntx.ModelSource);
                AlfaRefArray userRefs = (AlfaRefArray)startInfo.Sources;
                int notAllowedRefCount = 0;
                string includedPersonRefs = "";
                AlfaRefArray validUsrRefs = new AlfaRefArray();
                // Splits the selection the same way HandleAnonymizeUser does. References whose
                // ExcludedFromAnonymization flag is false go into validUsrRefs; the rest are only
                // counted. Example: three selected users with one excluded give two valid
                // references and notAllowedRefCount 1.
                for (int i = 0; i < userRefs.Count; i++)
                {
                    AlfaInstance objInst = Cntx.ModelSource.GetInstance(userRefs[i]);
                    if (!objInst.GetBoolValue("ExcludedFromAnonymization").Datum)
                    {
                        validUsrRefs.Add(userRefs[i]);
                        if (!string.IsNullOrEmpty(includedPersonRefs))
                        {
                            includedPersonRefs += ",";
                        }
                        includedPersonRefs += userRefs[i];
                    }
                    else
                    {
                        notAllowedRefCount++;
                    }
                }

                AlfaAnonymizationManager anonymizationManager = null;
                try
                {
                    // With every selected user excluded, nothing is probed and the method falls
                    // through to no confirmation.
                    if (((AlfaRefArray)validUsrRefs).Count > 0)
                    {
                        anonymizationManager = new AlfaAnonymizationManager(Cntx.ModelSource);
                        anonymizationManager.Init(validUsrRefs);
                        // A true result is the disruptive case, and it alone triggers the
                        // server-restart warning. HandleAnonymizeUser stores the same call's
                        // result in isDirty and chooses its end message from it.
                        bool success = anonymizationManager.ChangeExpandMM(true);
                        // The || short-circuits, so ChangeExpandMM(false) runs only when the first
                        // probe returned false.
                        bool useNoPendingCall = success || anonymizationManager.ChangeExpandMM(false);
                        // Disposing here and clearing the reference keeps the finally block from
                        // disposing the manager a second time. The finally only disposes it when
                        // an exception skipped these lines.
                        anonymizationManager.Dispose();
                        anonymizationManager = null;
                        if (success)
                        {
                            string message = SolTr.Translate("This operation will anonymize the user's information. It will also change meta-model objects to anonymize any technical information associated with the user. Changing the technical information associated with that user will result in a server disconnection and will require a restart of the server upon completion of the anonymization action. Would you like to proceed?");
                            return (true, message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Probe failures are logged and not rethrown, so the method ends with (false,
                    // "") and no prompt is shown.
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                }
                finally
                {
                    if (anonymizationManager != null)
                    {
                        anonymizationManager.Dispose();
                    }
                }
            }
            return (false, "");
        }

        /// <summary>
        /// Runs AnonymizeUser in four steps. It refuses when Person is not marked for
        /// anonymization, then filters out excluded users. Next it probes meta-model changes,
        /// creates a Pending history entry and registers an asynchronous anonymization job for the
        /// valid users. Finally it picks one end message by a fixed precedence.
        /// </summary>
        private void HandleAnonymizeUser(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
        {
            AlfaClass personClass = Cntx.ModelSource.FindClassByName("Person");
            if (!personClass.ShouldBeAnonymized)
            {
                endInfo.Message = SolTr.Translate("The class Person has not been specified to allow data anonymization.");
                return;
            }

            // Each call constructs its own managers from Cntx.ModelSource rather than using the
            // lazily cached _objUserManager.
            AlfaUserManager usrMgr = new AlfaUserManager(Cntx.ModelSource);
            AlfaRefArray userRefs = (AlfaRefArray)startInfo.Sources;
            int notAllowedRefCount = 0;
            string includedPersonRefs = "";
            AlfaRefArray validUsrRefs = new AlfaRefArray();
            for (int i = 0; i < userRefs.Count; i++)
            {
                AlfaInstance objInst = Cntx.ModelSource.GetInstance(userRefs[i]);
                if (!objInst.GetBoolValue("ExcludedFromAnonymization").Datum)
                {
                    validUsrRefs.Add(userRefs[i]);
                    if (!string.IsNullOrEmpty(includedPersonRefs))
                    {
                        includedPersonRefs += ",";
                    }
                    includedPersonRefs += userRefs[i];
                }
                else
                {
                    notAllowedRefCount++;
                }
            }

            string errMsg = "";
            bool isDirty = false;
            AlfaStrArray untouchedAttributes = new AlfaStrArray();
            bool error = false;
            AlfaAnonymizationManager anonymizationManager = null;
            try
            {
                if (((AlfaRefArray)validUsrRefs).Count > 0)
                {
                    anonymizationManager = new AlfaAnonymizationManager(Cntx.ModelSource);
                    anonymizationManager.Init(validUsrRefs);
                    // isDirty records whether ChangeExpandMM(true) reported changes. success is
                    // then true, or else takes the result of ChangeExpandMM(false), and it is
                    // passed to the registered job.
                    isDirty = anonymizationManager.ChangeExpandMM(true);
                    bool success = isDirty ? true : anonymizationManager.ChangeExpandMM(false);
                    // Disposed and nulled before the history and job calls, so the finally block
                    // only disposes when the probe itself threw.
                    anonymizationManager.Dispose();
                    anonymizationManager = null;
                    // The history entry is created with status "Pending" before the job, and its
                    // reference is handed to RegisterAnonymizePersonJob to link the two.
                    AlfaReference historyRef = AlfaAnonymizationManager.CreateAnonymizeHistoryEntry(Cntx.ModelSource, "Pending", true);
                    AlfaAnonymizationManager.RegisterAnonymizePersonJob(Cntx.ModelSource, historyRef, validUsrRefs, false, success);
                }
            }
            catch (Exception ex)
            {
                // A failure in probing, history creation or job registration sets error and keeps
                // the exception text for endInfo.Message.
                error = true;
                errMsg = ex.Message;
                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
            }
            finally
            {
                if (anonymizationManager != null)
                {
                    anonymizationManager.Dispose();
                }
            }

            // Message precedence is: all excluded or empty selection first, then error, then the
            // disruptive case, else the asynchronous notice. Example: two selected users, both
            // excluded, give notAllowedRefCount 2, equal to Count, so the exclusion message wins
            // and nothing was registered.
            if (((AlfaRefArray)userRefs).Count == 0 || ((AlfaRefArray)userRefs).Count == notAllowedRefCount)
            {
                endInfo.Message = SolTr.Translate("Users are configured to be excluded from anonymization");
            }

            else if (error)
            {
                endInfo.Message = errMsg;
            }

            else if (isDirty)
            {
                endInfo.Message = SolTr.Translate("Data anonymization is a disruptive operation. You will be disconnected from the Briritor server. You will need to restart the Briritor server and reconnect upon completion. In case your user information is included in the anonymization you might have to reconnect with a REFSTR string of a valid user. Reconnection is only possible upon completion of the data anonymization which will depend on the size of your database and the anonymization policies you have configured.");
            }
            else
            {
                endInfo.Message = SolTr.Translate("Data anonymization will be executed asynchronously.");
            }
        }

        /// <summary>
        /// Dispatches on the operation name. Six per-user branches skip references whose USER_NAME
        /// is empty, give each user its own try/catch so one failure does not stop the rest, and
        /// report "No users have been found." only for an empty selection. Example: two references
        /// where one has no USER_NAME still report success, because the skipped one neither errors
        /// nor counts as missing.
        /// </summary>
        public override void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
        {
            string clsOpName = startInfo.Operation.Name;
            switch (clsOpName)
            {
                // Unlike RegeneratePassword, this branch calls CreateActivationMail with true and
                // does not call CheckFailedLoginCount first.
                case CLSOPER_RESETFAILEDLOGINCOUNT_REGENERATEPWD:
                    LogHelper.WriteInfo(LogSubjects.General, SolTr.Translate("---------------  Reset Failed Login Count and Regenerate Password Action Started."));
                    AlfaRefArray refArr = startInfo.Sources;
                    AlfaStrArray lstUsers = new AlfaStrArray();
                    bool error = false;            
                    for (int i = 0; i < refArr.Count; i++)
                    {
                       // An empty USER_NAME makes the reference ineligible. It is skipped silently
                       // and does not set error.
                       if (!string.IsNullOrEmpty(Cntx.GetStrValue(refArr[i], "USER_NAME")))
                        {
                            try
                            {
                                _objUserManager.CreateActivationMail(refArr[i], true);
                            }
                            catch (Exception ex)
                            {
                                error = true;
                                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                            }
                        }
                    }
                    // Logged between the Started and Finished markers, so the log shows the empty
                    // run inside the action's own bracket; the end message is chosen after the
                    // Finished line.
                    if (refArr.Count == 0)
                    {
                        LogHelper.WriteInfo(LogSubjects.General, SolTr.Translate("No users have been found."));
                    }
                    LogHelper.WriteInfo(LogSubjects.General, SolTr.Translate("---------------  Reset Failed Login Count and Regenerate Password Action Finished."));
                    if (refArr.Count == 0)
                    {
                        endInfo.Message = SolTr.Translate("No users have been found.");
                    }
                    else
                    {
                        if (error)
                        {
                            endInfo.Message = SolTr.Translate("The passwords have been regenerated with errors. See log for details.");
                        }
                        else
                        {
                            endInfo.Message = SolTr.Translate("The passwords have been regenerated.");
                        }
                    }
                    break;                
                // SetAsInternalUser(ref, true) runs only when IsInternalUser reports false, so
                // users already internal are left untouched and are not counted as errors.
                case CLSOPER_SETASBRIRITORUSER:
                    AlfaRefArray refArr1 = startInfo.Sources;
                    AlfaStrArray lstUsers1 = new AlfaStrArray();
                    bool error1 = false;                    
                    for (int i = 0; i < refArr1.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(Cntx.GetStrValue(refArr1[i], "USER_NAME")))
                        {
                            try
                            {
                                if (!_objUserManager.IsInternalUser(refArr1[i]))
                                {
                                    _objUserManager.SetAsInternalUser(refArr1[i], true);
                                }
                            }
                            catch (Exception ex)
                            {
                                error1 = true;
                                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                            }
                        }                        
                    }
                    if (refArr1.Count == 0)
                    {
                        endInfo.Message = SolTr.Translate("No users have been found.");
                    }
                    else
                    {
                        if (error1)
                        {
                            endInfo.Message = SolTr.Translate("The operation has been completed but errors have occurred.");
                        }
                        else
                        {
                            endInfo.Message = SolTr.Translate("The users have been successfully changed.");
                        }
                    }
                    break;
                // Mirrors the previous branch: users that IsExternalUser does not report as
                // external get SetAsInternalUser(ref, false).
                case CLSOPER_SETASEXTERNALUSER:
                    AlfaRefArray refArr2 = startInfo.Sources;
                    AlfaStrArray lstUsers2 = new AlfaStrArray();
                    bool error2 = false;                    
                    for (int i = 0; i < refArr2.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(Cntx.GetStrValue(refArr2[i], "USER_NAME")))
                        {
                            try
                            {
                                if (!_objUserManager.IsExternalUser(refArr2[i]))
                                {
                                    _objUserManager.SetAsInternalUser(refArr2[i], false);
                                }
                            }
                            catch (Exception ex1)
                            {
                                error2 = true;
                                LogHelper.WriteDebug(LogSubjects.Error, ex1.Message, ex1);
                            }
                        }                        
                    }
                    if (refArr2.Count == 0)
                    {
                        endInfo.Message = SolTr.Translate("No users have been found.");
                    }
                    else
                    {
                        if (error2)
                        {
                            endInfo.Message = SolTr.Translate("The operation has been completed but errors have occurred.");
                        }
                        else
                        {
                            endInfo.Message = SolTr.Translate("The users have been successfully changed.");
                        }
                    }
                    break;
                case CLSOPER_ANONYMIZEUSER:
                    HandleAnonymizeUser(startInfo, endInfo);
                    break;
                // Reads each user and writes back only when FailedLoginCount is above zero, so
                // users already at 0 cause no update; references that do not resolve to a user are
                // skipped. There is no try/catch, so an exception ends the loop and propagates,
                // and the success message is set even for an empty selection.
                case CLSOPER_RESETFAILEDLOGINCOUNT:
                    AlfaRefArray refArr3 = startInfo.Sources;                   
                    for (int i = 0; i < refArr3.Count; i++)
                    {
                        AlfaUser user = _objUserManager.ReadUser(refArr3[i]);
                        if (user != null)
                        {
                            if (user.FailedLoginCount > 0)
                            {
                                user.FailedLoginCount = 0;
                                _objUserManager.UpdateUserLoginDetail(user);
                            }
                        }
                    }
                    endInfo.Message = SolTr.Translate("The Maximum Number of Failed Logins field has been reset to 0.");
                    break;
                // Calls SetAsSelfReflectiveUser for each named user without checking the user's
                // current state first.
                case CLSOPER_SETASSELFREFLECTIVEUSER:
                    AlfaRefArray refArr4 = startInfo.Sources;
                    AlfaStrArray lstUsers4 = new AlfaStrArray();
                    bool error4 = false;                    
                    for (int i = 0; i < refArr4.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(Cntx.GetStrValue(refArr4[i], "USER_NAME")))
                        {
                            try
                            {
                                _objUserManager.SetAsSelfReflectiveUser(refArr4[i]);
                            }
                            catch (Exception ex4)
                            {
                                error4 = true;
                                LogHelper.WriteDebug(LogSubjects.Error, ex4.Message, ex4);
                            }
                        }                       
                    }
                    if (refArr4.Count == 0)
                    {
                        endInfo.Message = SolTr.Translate("No users have been found.");
                    }
                    else
                    {
                        if (error4)
                        {
                            endInfo.Message = SolTr.Translate("The operation has been completed but errors have occurred.");
                        }
                        else
                        {
                            endInfo.Message = SolTr.Translate("The users have been successfully changed.");
                        }
                    }
                    break;
                // Same pattern as ResetFailedLoginCount, applied to PwdRegenerationCount. It
                // writes only when the counter is above zero and has no per-user error handling.
                case CLSOPER_RESETREGENERATEDPWDCOUNTER:
                    AlfaRefArray refArr5 = startInfo.Sources;                  
                    for (int i = 0; i < refArr5.Count; i++)
                    {
                        AlfaUser user = _objUserManager.ReadUser(refArr5[i]);
                        if (user != null)
                        {
                            if (user.PwdRegenerationCount > 0)
                            {
                                user.PwdRegenerationCount = 0;
                                _objUserManager.UpdateUserLoginDetail(user);
                            }
                        }
                    }
                    endInfo.Message = SolTr.Translate("The Number of Regenerated Passwords attribute has been reset to 0.");
                    break;

                case CLSOPER_REGENERATEPWD:
                    LogHelper.WriteInfo(LogSubjects.General, SolTr.Translate("---------------  Regenerate Passwords Action Started."));
                    AlfaRefArray refArr6 = new AlfaRefArray();
                    refArr6 = startInfo.Sources;
                    AlfaStrArray lstUsers6 = new AlfaStrArray();
                    bool error6 = false;
                   
                    // CheckFailedLoginCount and CreateActivationMail(ref, false) share one try. An
                    // exception from the check therefore skips the mail for that user and marks
                    // the whole run as having errors.
                    for (int i = 0; i < refArr6.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(Cntx.GetStrValue(refArr6[i], "USER_NAME")))
                        {
                            try
                            {
                                _objUserManager.CheckFailedLoginCount(refArr6[i]);
                                _objUserManager.CreateActivationMail(refArr6[i], false);
                            }
                            catch (Exception ex)
                            {
                                error6 = true;
                                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                            }
                        }                        
                    }
                    if (refArr6.Count == 0)
                    {
                        LogHelper.WriteInfo(LogSubjects.General, SolTr.Translate("No users have been found."));
                    }
                    LogHelper.WriteInfo(LogSubjects.General, SolTr.Translate("---------------  Regenerate Passwords Finished."));
                    if (refArr6.Count == 0)
                    {
                        endInfo.Message = SolTr.Translate("No users have been found.");
                    }
                    else
                    {
                        if(error6)
                        {
                            endInfo.Message = SolTr.Translate("The passwords have been regenerated with errors. See log for details.");
                        }
                        else
                        {
                            endInfo.Message = SolTr.Translate("The passwords have been regenerated.");
                        }                     
                    }
                    break;
                // The bulk variants ignore the selection. They register an admin event with a null
                // argument and return at once, and the message only promises asynchronous work.
                case CLSOPER_REGENERATEEMPTYPWDS:
                    _objUserManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.RegenerateEmptyPasswords, null);
                    endInfo.Message = SolTr.Translate("The passwords will be regenerated asynchronously.");
                    break;
                case CLSOPER_REGENERATEALLPWDS:
                    _objUserManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.RegenerateAllPasswords, null);
                    endInfo.Message = SolTr.Translate("The passwords will be regenerated asynchronously.");
                    break;
               
                // Removes stored context instances for each selected reference that resolves to a
                // user, keyed by user.Reference. References without a user are skipped, and the
                // success message is set regardless.
                case CLSOPER_CLEAUSERCNTXSETTINGS:
                    AlfaRefArray refArr7 = startInfo.Sources;
                    AlfaContextInstancesManager cntxInstanceMgr = new AlfaContextInstancesManager(Cntx.ModelSource);
                    AlfaPOConfigurationManager poConfMgr = new AlfaPOConfigurationManager(Cntx.ModelSource); 
                    for (int i = 0; i < refArr7.Count; i++)
                    {
                        AlfaUser user = _objUserManager.ReadUser(refArr7[i]);                      

                        if (user != null)
                        {
                            cntxInstanceMgr.Remove(user.Reference);
                        }
                    }
                    endInfo.Message = SolTr.Translate("The user context settings have been successfully cleared.");
                    break;
               
                // Clears recent passwords only for references that ReadUser resolves. The message
                // is the same however many users were actually cleared.
                case CLSOPER_CLEARRECENTPWD:
                    AlfaRefArray refArr8 = startInfo.Sources;
                    for (int i = 0; i < refArr8.Count; i++)
                    {
                        AlfaUser user = _objUserManager.ReadUser(refArr8[i]);
                        if (user != null)
                        {
                            _objUserManager.ClearUserRecentPasswords(refArr8[i]);
                        }
                    }
                    endInfo.Message = SolTr.Translate("The recent passwords have been cleared.");
                    break;
                case CLSOPER_CLEARALLPWD:
                    _objUserManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.ClearAllPasswords, null);
                    endInfo.Message = SolTr.Translate("The passwords will be cleared asynchronously.");
                    break;
                // Runs CheckFailedLoginCount and then ResetPassword for each named user, with the
                // same per-user error handling as RegeneratePassword. Here the Finished log line
                // is written after the end message is chosen.
                case CLSOPER_CLEARPWD:
                    LogHelper.WriteInfo(LogSubjects.General, Tr.Translate("---------------  Clear Passwords Action Started."));
                    AlfaRefArray refArr10 = startInfo.Sources;
                    bool error10 = false;                    
                    for (int i = 0; i < refArr10.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(Cntx.GetStrValue(refArr10[i], "USER_NAME")))
                        {
                            try
                            {
                                _objUserManager.CheckFailedLoginCount(refArr10[i]);
                                _objUserManager.ResetPassword(refArr10[i]);
                            }
                            catch (Exception ex)
                            {
                                error10 = true;
                                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                            }
                        }                        
                    }
                    if (refArr10.Count == 0)
                    {
                        endInfo.Message = SolTr.Translate("No users have been found.");
                    }
                    else
                    {
                        if (error10)
                        {
                            endInfo.Message = SolTr.Translate("The passwords have been cleared with errors. See log for details.");
                        }
                        else
                        {
                            endInfo.Message = SolTr.Translate("The passwords have been cleared.");
                        }
                    }
                    LogHelper.WriteInfo(LogSubjects.General, SolTr.Translate("---------------  Clear Passwords Action Finished."));
                    break;

                // Only names not listed above reach the standard handler; the listed operations
                // never run base behavior.
                default:
                    base.StartClassOperation(startInfo, endInfo);
                    break;
            }
        }
    }
}
