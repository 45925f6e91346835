/*
 * Serves the administrator's person search view. It builds the search SQL for the Person class,
 * adds computed account columns to the result grid, and runs the bulk user-administration buttons.
 * GetSimpleSql combines the typed search text, any selected profile and the stereotype filter into
 * one WHERE clause. OnGetSimpleDataSet lets the base class load the rows, then calls
 * GetAdditionalDataForDataSet and GetProfileNames to fill the added columns. It then drops rows
 * rejected by the filter checkboxes and tags each remaining row with categories. OnExecuteAction,
 * OnBeforeNavigate, OnDeleteInstance and OnBeforeEdit are bound by attribute to view events and
 * report failures through the object's ErrorState instead of throwing.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using PrideRen;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace ITPlanSolution
{
	/// <summary>
	/// Search handler for Person instances of one stereotype. The shared fields (Cntx, cntxInst,
	/// view, classNames, iMaxRecCount) come from SRCH_Simple_ViewHandler, and OnEnterView must run
	/// first so that cntxInst is set before GetSimpleSql reads search properties from it.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class ADMIN_PERS_SRCH_ViewHandler : SRCH_Simple_ViewHandler
	{
		/// <summary>
		/// Stereotype of the listed persons. OnEnterView appends it to the ClassName context value,
		/// and OnGetSimpleDataSet drops the login-related columns when it equals "Contact".
		/// </summary>
		protected String stereotype = "";
		/// <summary>
		/// Filter fragment that GetSimpleSql places in front of every WHERE clause. It keeps rows
		/// whose Stereotype equals the user stereotype and also rows with no stereotype set.
		/// </summary>
		protected string showStereotype = "";

		public ADMIN_PERS_SRCH_ViewHandler()
		{
			stereotype = AlfaUserManager.STEREORYPE_USER;

			showStereotype = "(OR Stereotype = '" + AlfaCore.AlfaUserManager.STEREORYPE_USER + "' Stereotype IS NULL)";
		}

		/// <summary>
		/// Binds the handler to the entered view and prepares the search context. Any failure is
		/// stored in the view's ErrorState, so entering the view never throws.
		/// </summary>
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				view = (AlfaView)aView;
				cntxInst = Cntx.GetInstance(aView.ContextReference);

				// Stored as "Person:<stereotype>", which combines the class name with the
				// stereotype.
				cntxInst.PutValue("ClassName", ("Person:" + stereotype));

				curClass = "Person";

				classNames.Add("Person");

				// The translated captions are built from classNames after "Person" has been added
				// to it, so they include the Person class.
				trClassNames = CommonUtil.GetClassTrCaptions(Cntx, classNames);

				// Carries the OnlyUsersWithoutPassword context flag over to the matching control.
				// OnGetSimpleDataSet reads that control's Data as the string "True" when it
				// applies the password filter.
				if (Cntx.GetBoolValue(aView.ContextReference, "OnlyUsersWithoutPassword"))
				{
					AlfaControl ctrl = aView.FindControlByProperty("OnlyUsersWithoutPassword");

					if (ctrl != null)
						ctrl.Data = "True";
				}

			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Hides buttons whose action cannot be used under the current server options. It also sets
		/// bInit so the base class knows the presentation object has been prepared.
		/// </summary>
		protected override void InitPresentationObject(IAlfaContext aCntx, AlfaPresentationObject anObject, AlfaStrArray aClassNames)
		{
			bInit = true;

			AlfaButton btn = null;

			// If password complexity is enabled then we hide the "ResetAllPasswords" and "ResetPassword" buttons
			if (Cntx.ModelSource.Alias.ServerOptions.EnforcePasswordCriteria)
			{
				btn = anObject.FindButtonByName("ResetAllPasswords");

				if (btn != null)
					btn.Visible = false;

				btn = anObject.FindButtonByName("ResetPassword");

				if (btn != null)
					btn.Visible = false;
			}

			// If there is no max allowed value for FAILEDLOGINCOUNT then we hide the "ResetFailedLoginCount" button
			if (aCntx.ModelSource.Alias.ServerOptions.MaxFailedLogins <= 0)
			{
				btn = anObject.FindButtonByName("ResetFailedLoginCount");

				if (btn != null)
					btn.Visible = false;

				// This button also resets the failed-login counter, so it is hidden under the same
				// condition as ResetFailedLoginCount.
				btn = anObject.FindButtonByName("ResetFailedLoginRegeneratePassword");

				if (btn != null)
					btn.Visible = false;
			}
		}

		/// <summary>
		/// Builds the query for one search class in four steps: a search-text filter, then a
		/// profile filter, then the stereotype filter, then the record cap. Each step wraps the
		/// previous WHERE text, so the order of the steps fixes how the parentheses nest.
		/// </summary>
		protected override AlfaSql GetSimpleSql(AlfaPresentationObject anObject, SelectorClassDef aClassDef, string aShowProps)
		{
			AlfaClass AlfaClass = Cntx.ModelSource.FindClassByName(aClassDef.ClassName);

			AlfaSql sql = null;

			string profileSql = "";

			// A class-level DataSetSql is expanded with the BASE context reference and becomes the
			// first part of the profile filter.
			if (aClassDef.DataSetSql != "")
			{
				ObjectDataSetDef dsDef = new ObjectDataSetDef(Cntx);
				AlfaReference ctxRef = Cntx.GetRefValue(cntxInst, "BASE");
				profileSql = AlfaSql.GetParametrizedSql(Cntx, aClassDef.DataSetSql, ctxRef, cntxInst.Reference);
			}

			string searchValue = Cntx.GetStrValue(anObject.ContextReference, "SearchString");

			// Leading and trailing blanks are trimmed, so input made only of spaces counts as no
			// search at all.
			searchValue = searchValue.Trim();
			sql = new AlfaSql(aClassDef.ClassName, aShowProps, aShowProps);
			if (searchValue != "")
			{
				// The search manager adds its automatic wildcards before the same text is assigned
				// to each property value.
				searchValue = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchValue);

				AlfaStrArray a = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");

				// With one search property, that property's condition becomes the whole WHERE
				// clause. A value the property type rejects (Defined() is false) leaves the WHERE
				// clause empty.
				if (a.Count == 1)
				{
					// A SearchProperties name that is unknown on the class aborts the query with a
					// translated error.
					AlfaProperty prop = AlfaClass.GetProperty(a[0]);
					if (prop == null)
					{
						throw (new AlfaSolutionException(SolTr.Translate("Attribute does not exist") + a[0]));
					}

					AlfaValue propValue = prop.MakeValue();

					propValue.Set(searchValue);
				
					if (propValue.Defined())
					{
						string sqlPart = sql.CreateSearchItem(prop.Name, propValue, false);
						sql.Where = sqlPart;
					}
				}
				// With several properties, the conditions are joined with spaces inside "(OR
				// ...)". For example, NAME and EMAIL both accepting the text give "(OR  c1 c2)".
				// Properties whose value is not defined, or whose condition comes back empty, are
				// left out.
				if (a.Count > 1)
				{
					string searchItems = "";

					for (int i = 0; i < a.Count; i++)
					{
						AlfaProperty prop = AlfaClass.GetProperty(a[i]);
						if (prop == null)
						{
							throw (new AlfaSolutionException(SolTr.Translate("Attribute does not exist") + a[i]));
						}

						AlfaValue propValue = prop.MakeValue();

						propValue.Set(searchValue);

						if (propValue.Defined())
						{
							string sqlPart = sql.CreateSearchItem(prop.Name, propValue, false);
							if (sqlPart != "")
								searchItems = searchItems + " " + sqlPart;
						}
					}
					// If no property produced a condition, searchItems stays empty and so does the
					// WHERE clause.
					if (searchItems != "")
						searchItems = "(OR " + searchItems + ")";

					sql.Where = searchItems;
				}
			}

			// If we have a profile selected, we create the profile inner join string
			AlfaReference profileRef = Cntx.GetRefValue(anObject.ContextReference, "Profile");

			if (!profileRef.IsEmpty)
				profileSql += " PROFILES ContainsOR '" + profileRef + "' ";

			// Add profileString and stereotypeString to the simple sql
			if (profileSql != "")
			{
				// For example, a search condition S and a selected profile P give "(AND S
				// PROFILES ContainsOR 'P' )".
				if (sql.Where != "")
				{
					sql.Where = "(AND " + sql.Where + " " + profileSql + ")";
				}
				else
				{
					sql.Where = profileSql;
				}
			}

			// Applied last and always, so even an empty search is limited by the stereotype, for
			// example "(AND (OR Stereotype = ... Stereotype IS NULL) )".
			sql.Where = $"(AND {showStereotype} {sql.Where})";

			// The record cap applies only when no profile filter is in use and the view is not
			// ADMIN_UsersOverview. Both of those cases return every matching row.
			bool bShowAll = ((AlfaPresentationObject)anObject.View).Name == "ADMIN_UsersOverview";
			if (profileSql == "" && !bShowAll)
				sql.MaxRecCount = iMaxRecCount;

			return sql;
		}

		/// <summary>
		/// Dispatches a button action by its name and leaves a result message and a next operation
		/// in anInfo. Unknown names do nothing. An exception outside the per-user try blocks is
		/// stored in the object's ErrorState.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string sActionName = anInfo.Name;

				switch (sActionName)
				{
					// Applies the change to each selected row that has a USER_NAME. Rows without
					// one are skipped and do not set the error flag.
					case "SetAsSelfReflectiveUser":
						AlfaUserManager userManagerSR = new AlfaUserManager(Cntx.ModelSource);

						AlfaRefArray selection = new AlfaRefArray();
						selection = anObject.GetSelection();

						AlfaStrArray logins = new AlfaStrArray();

						bool hasErrorsSR = false;

						for (int i = 0; i < selection.Count; i++)
						{
							string sLogin = Cntx.GetStrValue(selection[i], "USER_NAME");

							if (!String.IsNullOrEmpty(sLogin))
							{
								// Each user has its own try block, so one failure is logged and
								// flagged while the remaining users are still processed.
								try
								{
									Cntx.ModelSource.UserManager.SetAsSelfReflectiveUser(selection[i]);
								}
								catch (Exception ex)
								{
									hasErrorsSR = true;
									LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
								}
							}
						}

						// The message reports in priority order: an empty selection first, then
						// any per-user error, then success.
						if (selection.Count == 0)
							anInfo.Message = SolTr.Translate("No users have been found.");
						else if (hasErrorsSR)
							anInfo.Message = SolTr.Translate("The operation has been completed but errors have occurred.");
						else
							anInfo.Message = SolTr.Translate("The users have been successfully changed.");
						anInfo.NextOperation = ButtonOperation.Action;
						break;

					case "SetAsExternalUser":
					case "SetAsInternalUser":
						AlfaUserManager userMgr = new AlfaUserManager(Cntx.ModelSource);

						AlfaRefArray sels = new AlfaRefArray();
						sels = anObject.GetSelection();

						AlfaStrArray logs = new AlfaStrArray();

						bool hasErrors = false;
						// One case serves both actions. The action name decides whether
						// SetAsInternalUser receives true or false.
						bool bSetAsInternal = String.Equals(anInfo.Name, "SetAsInternalUser", StringComparison.OrdinalIgnoreCase);


						for (int i = 0; i < sels.Count; i++)
						{
							string sLogin = Cntx.GetStrValue(sels[i], "USER_NAME");

							if (!String.IsNullOrEmpty(sLogin))
							{
								try
								{
									Cntx.ModelSource.UserManager.SetAsInternalUser(sels[i], bSetAsInternal);
								}
								catch (Exception ex)
								{
									hasErrors = true;
									LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
								}
							}
						}

						if (sels.Count == 0)
							anInfo.Message = SolTr.Translate("No users have been found.");
						else if (hasErrors)
							anInfo.Message = SolTr.Translate("The operation has been completed but errors have occurred.");
						else
							anInfo.Message = SolTr.Translate("The users have been successfully changed.");
						anInfo.NextOperation = ButtonOperation.Action;
						break;

					// Anonymization runs in two passes. "AnonymizeUser" only builds a confirmation
					// and renames the action to "AnonymizeUserMM". Only "AnonymizeUserMM"
					// registers the pending history entry and the background job.
					case "AnonymizeUser":
					case "AnonymizeUserMM":
						AlfaClass personAB = Cntx.ModelSource.FindClassByName("Person");
						AlfaAnonymizationManager anMgr = null;

						// Refuses the whole action unless the Person class is marked for
						// anonymization.
						if (!personAB.ShouldBeAnonymized)
						{
							anInfo.Message = SolTr.Translate("The class Person has not been specified to allow data anonymization.");
							anInfo.NextOperation = ButtonOperation.Action;
							break;
						}

						AlfaUserManager userManager = new AlfaUserManager(Cntx.ModelSource);

						AlfaRefArray userSelection = new AlfaRefArray();
						userSelection = anObject.GetSelection();
						int iExcluded = 0;

						String refString = "";
						AlfaRefArray refArray = new AlfaRefArray();
						// Users flagged ExcludedFromAnonymization are counted in iExcluded and
						// left out of refArray. For example, 3 selected users with 1 excluded
						// leave 2 references and iExcluded = 1.
						for (int i = 0; i < userSelection.Count; i++)
						{
							AlfaInstance inst = Cntx.ModelSource.GetInstance(userSelection[i]);
							if (!inst.GetBoolValue("ExcludedFromAnonymization").Datum)
							{
								refArray.Add(userSelection[i]);
								if (!string.IsNullOrEmpty(refString))
									refString += ",";
								refString += userSelection[i];
							}
							else
							{
								iExcluded++;
							}
						}

						string stMessage = "";
						bool bHasErrors = false;
						bool bExpandMM = false;
						try
						{
							// When every selected user is excluded, refArray is empty, so no
							// manager is created and no job is registered.
							if (refArray.Count > 0)
							{
								anMgr = new AlfaAnonymizationManager(Cntx.ModelSource);
								anMgr.Init(refArray);
								// ChangeExpandMM(true) decides whether meta-model objects change,
								// which controls the disconnect warning text.
								bExpandMM = anMgr.ChangeExpandMM(true); // Local vars changes only

								// The use can expand the changes to other repositories but he needs to confirm that
								bool bExpandMMDB = (bExpandMM || anMgr.ChangeExpandMM(false));
								// The manager is disposed and cleared as soon as the flags are
								// known, so the finally block only disposes it if an exception
								// happened before this point.
								anMgr.Dispose();
								anMgr = null;

								if (anInfo.Name == "AnonymizeUser")
								{
									string stConfirm = SolTr.Translate("This operation will anonymize the user's information. Would you like to proceed?");
									if (bExpandMM)
										stConfirm = SolTr.Translate("This operation will anonymize the user's information. It will also change meta-model objects to anonymize any technical information associated with the user. Changing the technical information associated with that user will result in a server disconnection and will require a restart of the server upon completion of the anonymization action. Would you like to proceed?");
									anInfo.NextOperation = ButtonOperation.Action;
									anInfo.ShowConfirmation = true;
									// A new button copies the original's XmlDef, Operation and
									// Name but carries the confirmation text chosen above.
									// ShowConfirmation is set so the user is asked before the
									// action continues under its new name.
									AlfaButton buttonNew = new AlfaButton();
									buttonNew.XmlDef = anInfo.Button.XmlDef;
									buttonNew.Operation = anInfo.Button.Operation;
									buttonNew.ConfirmMessage = stConfirm;
									buttonNew.Name = anInfo.Button.Name;
									anInfo.Button = buttonNew;
									anInfo.Name = "AnonymizeUserMM";
									// Leaving the switch here skips the message selection below,
									// so this pass only returns the confirmation.
									break;
								}

								// Create a Pending Anonymize History Entry
								AlfaReference animzHistRef = AlfaAnonymizationManager.CreateAnonymizeHistoryEntry(Cntx.ModelSource, "Pending", true);
								AlfaAnonymizationManager.RegisterAnonymizePersonJob(Cntx.ModelSource, animzHistRef, refArray, false, bExpandMMDB);
							}
						}
						catch (Exception ex)
						{
							bHasErrors = true;
							stMessage = ex.Message;
							LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
						}
						finally
						{
							if (anMgr != null)
								anMgr.Dispose();
						}

						// An empty selection, or one where every user was excluded, reports the
						// exclusion message even though nothing was attempted.
						if (userSelection.Count == 0 || userSelection.Count == iExcluded)
							anInfo.Message = SolTr.Translate("Users are configured to be excluded from anonymization");
						else if (bHasErrors)
							anInfo.Message = stMessage;
						else
						{
							if (bExpandMM)
								anInfo.Message = SolTr.Translate("Data anonymization is a disruptive operation. You will be disconnected from the Briritor server. You will need to restart the Briritor server and reconnect upon completion. In case your user information is included in the anonymization you might have to reconnect with a REFSTR string of a valid user. Reconnection is only possible upon completion of the data anonymization which will depend on the size of your database and the anonymization policies you have configured.");
							else
								anInfo.Message = SolTr.Translate("Data anonymization will be executed asynchronously.");
							// After a successful registration the selection is cleared.
							anObject.SetSelection(new AlfaRefArray());
						}

						anInfo.NextOperation = ButtonOperation.Action;
						break;

					case "RegenerateAllPasswords":
						// The bulk regenerate actions only register an event, so their message
						// promises asynchronous processing rather than reporting a result.
						Cntx.ModelSource.UserManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.RegenerateAllPasswords, null, "AdminUserPasswords");

						anInfo.Message = SolTr.Translate("The passwords will be regenerated asynchronously.");
						anInfo.NextOperation = ButtonOperation.Action;
						break;

					case "RegenerateEmptyPasswords":
						Cntx.ModelSource.UserManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.RegenerateEmptyPasswords, null, "AdminUserPasswords");

						anInfo.Message = SolTr.Translate("The passwords will be regenerated asynchronously.");
						anInfo.NextOperation = ButtonOperation.Action;
						break;

					case "RegeneratePassword":
					// Both names share this loop. Only the unlock variant passes true to
					// CreateActivationMail, and the log lines are worded to match the action.
					case "ResetFailedLoginRegeneratePassword":	// This is the Regenerate password used by unlocking the user account due to login errors

						if (anInfo.Name == "ResetFailedLoginRegeneratePassword")
							LogHelper.WriteInfo(LogSubjects.Security, SolTr.Translate("---------------  Reset Failed Login Count and Regenerate Password Action Started."));
						else
							LogHelper.WriteInfo(LogSubjects.Security, SolTr.Translate("---------------  Regenerate Passwords Action Started."));

						AlfaUserManager userManagerRP = new AlfaUserManager(Cntx.ModelSource);

						AlfaRefArray selectionRP = new AlfaRefArray();
						selectionRP = anObject.GetSelection();

						AlfaStrArray logsRP = new AlfaStrArray();

						bool hasErrorsRP = false;

						for (int i = 0; i < selectionRP.Count; i++)
						{
							string sLogin = Cntx.GetStrValue(selectionRP[i], "USER_NAME");

							if (!String.IsNullOrEmpty(sLogin))
							{
								try
								{
									bool bReset = false;
									if (anInfo.Name == "ResetFailedLoginRegeneratePassword")
										bReset = true;
									// Each selected user with a login gets an activation mail. A
									// failure marks hasErrorsRP and points the message to the log.
									Cntx.ModelSource.UserManager.CreateActivationMail(selectionRP[i], bReset);
								}
								catch (Exception ex)
								{
									hasErrorsRP = true;
									LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
								}
							}
						}

						if (selectionRP.Count == 0)
							LogHelper.WriteInfo(LogSubjects.Security, SolTr.Translate("No users have been found."));

						if (anInfo.Name == "ResetFailedLoginRegeneratePassword")
							LogHelper.WriteInfo(LogSubjects.Security, SolTr.Translate("---------------  Reset Failed Login Count and Regenerate Password Action Finished."));
						else
							LogHelper.WriteInfo(LogSubjects.Security, SolTr.Translate("---------------  Regenerate Passwords Finished."));

						if (selectionRP.Count == 0)
							anInfo.Message = SolTr.Translate("No users have been found.");
						else if (hasErrorsRP)
							anInfo.Message = SolTr.Translate("The passwords have been regenerated with errors. See log for details.");
						else
							anInfo.Message = SolTr.Translate("The passwords have been regenerated.");
						anInfo.NextOperation = ButtonOperation.Action;
						break;

					case "ResetAllPasswords":
						// Clears every password through a registered event, so the message reports
						// asynchronous work, like the regenerate actions.
						Cntx.ModelSource.UserManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.ClearAllPasswords, null, "AdminUserPasswords");

						anInfo.Message = SolTr.Translate("The passwords will be cleared asynchronously.");
						anInfo.NextOperation = ButtonOperation.Action;
						break;

					case "ResetPassword":
						LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("---------------  Clear Passwords Action Started."));

						AlfaUserManager userMgr2 = new AlfaUserManager(Cntx.ModelSource);

						AlfaRefArray usrs = new AlfaRefArray();
						usrs = anObject.GetSelection();

						AlfaStrArray logs2 = new AlfaStrArray();

						bool hasErrors2 = false;

						for (int i = 0; i < usrs.Count; i++)
						{
							string sLogin = Cntx.GetStrValue(usrs[i], "USER_NAME");

							if (!String.IsNullOrEmpty(sLogin))
							{
								try
								{
									// Unlike the other per-user loops, this call goes through the
									// locally created userMgr2 rather than
									// Cntx.ModelSource.UserManager.
									userMgr2.ResetPassword(usrs[i]);
								}
								catch (Exception ex)
								{
									hasErrors2 = true;
									LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
								}
							}
						}

						if (usrs.Count == 0)
							anInfo.Message = SolTr.Translate("No users have been found.");
						else if (hasErrors2)
							anInfo.Message = SolTr.Translate("The passwords have been cleared with errors. See log for details.");
						else
							anInfo.Message = SolTr.Translate("The passwords have been cleared.");

						LogHelper.WriteInfo(LogSubjects.Security, SolTr.Translate("---------------  Clear Passwords Action Finished."));
						anInfo.NextOperation = ButtonOperation.Action;
						break;

					case "ClearRecentPasswords":
						AlfaUserManager amgr = new AlfaUserManager(Cntx.ModelSource);
						// Acts on anInfo.Reference, the single instance the action was fired on,
						// not on the grid selection.
						amgr.ClearUserRecentPasswords(anInfo.Reference);

						anInfo.Message = SolTr.Translate("The recent passwords have been cleared.");
						anInfo.NextOperation = ButtonOperation.Action;
						break;


					case "ClearUserContextSettings":
						AlfaUserManager umgr = new AlfaUserManager(Cntx.ModelSource);

						AlfaRefArray refs = anObject.GetSelection();

						AlfaContextInstancesManager ctxMgr = new AlfaContextInstancesManager(Cntx.ModelSource);
						AlfaPOConfigurationManager poConfMgr = new AlfaPOConfigurationManager(Cntx.ModelSource);

						// References that ReadUser cannot resolve to a user are skipped. For
						// resolved users, the context settings stored under the user's reference
						// are removed.
						for (int i = 0; i < refs.Count; i++)
						{
							AlfaUser usr = Cntx.ModelSource.UserManager.ReadUser(refs[i]);
							if (usr != null)
								ctxMgr.Remove(usr.Reference);
						}

						anInfo.Message = SolTr.Translate("The user context settings have been successfully cleared.");
						anInfo.NextOperation = ButtonOperation.Action;
						break;
					case "ResetFailedLoginCount":
						AlfaUserManager userManager3 = new AlfaUserManager(Cntx.ModelSource);

						AlfaRefArray refs1 = anObject.GetSelection();

						for (int i = 0; i < refs1.Count; i++)
						{
							AlfaUser usr = Cntx.ModelSource.UserManager.ReadUser(refs1[i]);
							// Only users with a positive count are written back. A user already at
							// 0 causes no update.
							if (usr != null && usr.FailedLoginCount > 0)
							{
								usr.FailedLoginCount = 0;
								Cntx.ModelSource.UserManager.UpdateUserLoginDetail(usr, false, false);
							}
						}
						anInfo.NextOperation = ButtonOperation.Action;
						anInfo.Message = SolTr.Translate("The Maximum Number of Failed Logins field has been reset to 0.");
						break;
					case "ResetRegeneratedPasswordsCounter":
						AlfaUserManager userManager4 = new AlfaUserManager(Cntx.ModelSource);

						AlfaRefArray refs2 = anObject.GetSelection();

						for (int i = 0; i < refs2.Count; i++)
						{
							AlfaUser usr = Cntx.ModelSource.UserManager.ReadUser(refs2[i]);
							// Same pattern as the failed-login reset, applied to the
							// password-regeneration counter.
							if (usr != null && usr.PwdRegenerationCount > 0)
							{
								usr.PwdRegenerationCount = 0;
								Cntx.ModelSource.UserManager.UpdateUserLoginDetail(usr, false, false);
							}
						}
						anInfo.NextOperation = ButtonOperation.Action;
						anInfo.Message = SolTr.Translate("The Number of Regenerated Passwords attribute has been reset to 0.");
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// For ShowPersonalItems, navigation targets the first selected row. With an empty
		/// selection, anInfo.Reference is left unchanged.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnBeforeNavigate")]
		public virtual void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "ShowPersonalItems")
				{
					AlfaRefArray selection = anObject.GetSelection();
					if (selection.Count > 0)
					{
						anInfo.Reference = selection[0];
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Deletion goes through RemoveUser with the reference of the instance being deleted. A
		/// failure is reported only as an error message on the object.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference usr = anInfo.Reference;

				AlfaUserManager amgr = new AlfaUserManager(Cntx.ModelSource);
				amgr.RemoveUser(usr);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
		}

		/// <summary>
		/// One row of extra account data, keyed by the person's InstanceId in the dictionary built
		/// by GetAdditionalDataForDataSet.
		/// </summary>
		internal class PersonData
		{
			public AlfaReference RefStr { get; set; }
			public int FailedLoginCount { get; set; }
			public int PwdRegenerationCount { get; set; }
			public DateTime LastLogin 	{ get; set; }
			public bool IsBriritor { get; set; }
			public bool ExecSelfReflectiveEvents { get; set; }
			public string TeamsUserId { get; set; }
		}

		/// <summary>
		/// Reads the extra account data for the given persons in one query and returns it keyed by
		/// InstanceId. bReadPerson selects the PERSON columns and bReadUserLoginDetail selects the
		/// login-detail columns. Columns from a table that is not read are returned as NULL so
		/// every query has the same shape. With both flags false, the method returns an empty
		/// dictionary without querying.
		/// </summary>
		internal ConcurrentDictionary<int, PersonData> GetAdditionalDataForDataSet(bool bReadPerson, bool bReadUserLoginDetail, List<AlfaReference> personRefs)
		{
			ConcurrentDictionary<int, PersonData> dict = new ConcurrentDictionary<int, PersonData>();

			string sql = "";

			// With both flags set, PERSON is LEFT JOINed to ALFA_USERLOGIN_DETAIL, so persons
			// without a login-detail row are still returned.
			if (bReadUserLoginDetail && bReadPerson)
			{
				sql = "SELECT P.REFSTR, U.FAILEDLOGINCOUNT, U.PWD_REGENERATION_COUNT, U.LASTLOGIN, P.IS_BRIRITOR, P.EXEC_SELFREFLECTIVE_EVENTS, P.TEAMSUSERID  \r\n" +
					   " FROM PERSON P \r\n" +
				       " LEFT JOIN ALFA_USERLOGIN_DETAIL U ON P.REFSTR = U.A_USER ";
			}
			else if (bReadUserLoginDetail)
			{
				// With login detail only, A_USER is aliased to REFSTR, so the row reading code
				// below works the same for all three queries.
				sql = "SELECT A_USER AS REFSTR, FAILEDLOGINCOUNT,PWD_REGENERATION_COUNT, LASTLOGIN, NULL IS_BRIRITOR, NULL EXEC_SELFREFLECTIVE_EVENTS, NULL TEAMSUSERID FROM ALFA_USERLOGIN_DETAIL U ";
			}
			else if (bReadPerson)
			{
				sql = "SELECT REFSTR, NULL FAILEDLOGINCOUNT, NULL PWD_REGENERATION_COUNT, NULL LASTLOGIN, IS_BRIRITOR, EXEC_SELFREFLECTIVE_EVENTS, TEAMSUSERID FROM PERSON P ";
			}
			else
				return dict;


			// The temporary references table is added to the FROM list. The WHERE below joins on
			// it, so only the rows in personRefs are returned.
			sql += ", " + AlfaNativeSql.BasesTmpTableName + " T \r\n";

			if (bReadPerson)
			{
				sql += "WHERE T.REFSTR = P.REFSTR\r\n";
			}
			else
			{
				sql += "WHERE T.REFSTR = U.A_USER\r\n";
			}

			// The references are passed as a one-column REFSTR table under the table type named
			// here. The column is created only when personRefs has entries.
			DataTable dt = new DataTable();
			if (personRefs?.Count > 0)
			{
				dt.Columns.Add(new DataColumn("REFSTR"));
				for (int i = 0; i < personRefs.Count; ++i)
				{
					dt.Rows.Add(new object[] { personRefs[i] });
				}

			}
			AlfaDataSet ds = Cntx.ModelSource.Run_SelectWithDataTableInput(sql, AlfaNativeSql.BasesTmpTableName, "dbo.TempTableRefsType", dt);

			// Rows are converted in parallel. This works because each iteration writes only its
			// own key into the concurrent dictionary. If two rows share an InstanceId, whichever
			// iteration writes last wins.
			Parallel.For(0, ds.Count, new ParallelOptions { CancellationToken = Cntx.ModelSource.CancelToken }, i =>
			{
				PersonData pd = new PersonData();


				pd.RefStr = ds.GetReference(i, "REFSTR");
				pd.FailedLoginCount = ds.GetInt(i, "FAILEDLOGINCOUNT");
				pd.PwdRegenerationCount = ds.GetInt(i, "PWD_REGENERATION_COUNT");

				pd.LastLogin = ds.GetDate(i, "LASTLOGIN");
				pd.IsBriritor = ds.GetBool(i, "IS_BRIRITOR");
				pd.ExecSelfReflectiveEvents = ds.GetBool(i, "EXEC_SELFREFLECTIVE_EVENTS");
				pd.TeamsUserId = ds.GetString(i, "TEAMSUSERID");

				dict[pd.RefStr.InstanceId] = pd;
			});
			return dict;
		}

		/// <summary>
		/// Looks up each referenced profile's name and returns the names sorted and joined by
		/// ToCommaString. Unknown IDs are skipped, so with profiles {5: "Admin", 9: "Editor"} and
		/// input [9, 5, 7] the result holds Admin then Editor. A null or empty input gives "".
		/// </summary>
		private string GetProfileNames(Dictionary<int, string> hashUserProfiles, AlfaRefArray aProfilesToCheck)
		{
			if (aProfilesToCheck == null || aProfilesToCheck.Count == 0)
				return "";

			AlfaStrArray resultSA = new AlfaStrArray();

			// For all profiles
			for (int i = 0; i < aProfilesToCheck.Count; ++i)
			{
				if (hashUserProfiles.TryGetValue(aProfilesToCheck[i].InstanceId, out string sName)
				   )
				{
					resultSA.Add(sName);
				}
			}

			resultSA.Sort();

			return resultSA.ToCommaString();
		}


		/// <summary>
		/// Loads the rows through the base class, then adds helper columns and fills them in a
		/// parallel pass. Next it removes rows rejected by the filter checkboxes and tags every
		/// remaining row with categories. Last, it fixes the caption and moves the profile column.
		/// The checkbox filters run after loading, so the record cap set in GetSimpleSql counts
		/// rows before they are removed.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public override void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
		{
			base.OnGetSimpleDataSet(anObject);

			if (anObject.DataSet == null)
				return;

			anObject.DataSet.AddColumn("LASTLOGIN", AlfaValueType.Date, true);
			anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Last Login"), anObject.DataSet.GetColIndex("LASTLOGIN"));

			// The contacts overview data set gets none of the helper columns, only LASTLOGIN and
			// PROFILE_NAMES.
			bool bShowHelperColumns = true;
			if (anObject.ObjectDef != null)
			{
				if (anObject.ObjectDef.Name == "ADMIN_ContactsOverviewDataSet")
				{
					bShowHelperColumns = false;
				}
			}

			bool bSomeInternalColsAdded = false;
			bool bNeedsRead = false;

			// Read all the additional data for the Users of the dataset
			int iColFailedLoginCount = anObject.DataSet.Columns.IndexOf("FAILEDLOGINCOUNT");
			bool bReadFailedLoginCount = false;
			// The failed-login column is added only when the data set lacks it and a maximum is
			// configured. The maximum must be positive, so 0 or less means no column.
			if (iColFailedLoginCount == -1 && bShowHelperColumns && Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins > 0)
			{
				anObject.DataSet.AddColumn("FAILEDLOGINCOUNT", AlfaValueType.Integer, true);
				anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Number of Failed Logins"), anObject.DataSet.GetColIndex("FAILEDLOGINCOUNT"));
				bReadFailedLoginCount = true;
				bNeedsRead = true;
			}

			int iColRegeneratedPwdCount = anObject.DataSet.Columns.IndexOf("PWD_REGENERATION_COUNT");
			bool bReadRegeneratedPwdCount = false;
			// Here the threshold is "greater than -1", so a maximum of 0 still adds the column.
			// With a maximum of 0, every count of 0 or more is then highlighted.
			if (iColRegeneratedPwdCount == -1 && bShowHelperColumns && Cntx.ModelSource.Alias.ServerOptions.MaxPwdRegenerations > -1)
			{
				anObject.DataSet.AddColumn("PWD_REGENERATION_COUNT", AlfaValueType.Integer, true);
				anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Number of Regenerated Passwords"), anObject.DataSet.GetColIndex("PWD_REGENERATION_COUNT"));
				bReadRegeneratedPwdCount = true;
				bNeedsRead = true;
			}

			int iColIsBriritor = anObject.DataSet.Columns.IndexOf("IS_BRIRITOR");
			bool bReadIsInternal = false;
			// Adding any PERSON-based column sets bSomeInternalColsAdded, which becomes the
			// bReadPerson argument of the data query.
			if (iColIsBriritor == -1 && bShowHelperColumns)
			{
				anObject.DataSet.AddColumn("IS_BRIRITOR", AlfaValueType.Boolean, false);
				anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Briritor-Managed User"), anObject.DataSet.GetColIndex("IS_BRIRITOR"));
				bReadIsInternal = true;
				bSomeInternalColsAdded = true;
			}


			int iColReflective = anObject.DataSet.Columns.IndexOf("EXEC_SELFREFLECTIVE_EVENTS");
			bool bReadSelfReflective = false;
			if (iColReflective == -1 && bShowHelperColumns)
			{
				anObject.DataSet.AddColumn("EXEC_SELFREFLECTIVE_EVENTS", AlfaValueType.Boolean, false);
				anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Executes Self-Reflective Events"), anObject.DataSet.GetColIndex("EXEC_SELFREFLECTIVE_EVENTS"));
				bReadSelfReflective = true;
				bSomeInternalColsAdded = true;
			}


			int iColTeams = anObject.DataSet.Columns.IndexOf("TeamsUserId");
			bool bReadTeamsId = false;
			if (iColTeams == -1 && bShowHelperColumns)
			{
				anObject.DataSet.AddColumn("TeamsUserId", AlfaValueType.Text, false);
				anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Teams ID"), anObject.DataSet.GetColIndex("TeamsUserId"));
				bReadTeamsId = true;
				bSomeInternalColsAdded = true;
			}

			// bNeedsRead is true from here on, so the data query always reads the login-detail
			// columns, which also feed LASTLOGIN.
			bNeedsRead = true;
			int iColProfile = anObject.DataSet.Columns.IndexOf("PROFILES");
			// PROFILE_NAMES is added only when the base data set returned a PROFILES column.
			if (iColProfile != -1)
			{
				anObject.DataSet.AddColumn("PROFILE_NAMES", AlfaValueType.Text, true);
				anObject.DataSet.Info.CreateColInfo(SolTr.Translate("PROFILE_NAMES"), anObject.DataSet.GetColIndex("PROFILE_NAMES"));
			}

			List<AlfaReference> personRefs = anObject.DataSet.GetRowReferences().ToList();
			ConcurrentDictionary<int, PersonData> dictAdditionalFields = GetAdditionalDataForDataSet(bSomeInternalColsAdded, bNeedsRead, personRefs);

			Dictionary<int, String> hashUserProfiles = new Dictionary<int, string>();
			if (iColProfile != -1)
			{
				// Profile names are loaded once into a lookup keyed by InstanceId, so the parallel
				// loop reads them instead of querying per row.
				AlfaDataSet usrProfile = Cntx.ModelSource.GetDataSet(new AlfaSql("ALFA_USERPROFILE", "NAME", "NAME"));
				for (int i = 0; i < usrProfile.Count; i++)
				{
					hashUserProfiles.Add(usrProfile[i].Reference.InstanceId, usrProfile.GetString(i, "NAME"));
				}
			}


			AlfaDataSetColInfo profileColInfo;

			AlfaDataSet ds = anObject.DataSet;
			AlfaRefArray toDelete = new AlfaRefArray();
			// Each iteration writes only cells of its own row. The only shared collection,
			// toDelete, is guarded by a lock.
			Parallel.For(0, anObject.DataSet.Count, new ParallelOptions { CancellationToken = Cntx.ModelSource.CancelToken }, i =>
			{
				// PROFILE_NAMES

				if (iColProfile != -1)
				{
					// Copy the values for the profiles
					AlfaRefArray profileRefs = anObject.DataSet.GetRefArray(i, "PROFILES");
					if (profileRefs.Count > 0)
					{
						string sNamesCSV = GetProfileNames(hashUserProfiles, profileRefs);
						anObject.DataSet.SetValue(i, "PROFILE_NAMES", sNamesCSV);
					}
				}

				// ENABLE/DISABLE buttons + ADDITIONAL FIELDS
				AlfaReference row = anObject.DataSet[i].Reference;
				// pd stays null for rows the query did not return. Every block that fills a column
				// checks for that and leaves the cell unset.
				dictAdditionalFields.TryGetValue(row.InstanceId, out PersonData pd);

				// IS_BRIRITOR
				if (bReadIsInternal)
				{
					if (pd != null)
						((AlfaDataSetRow)anObject.DataSet.Rows[i]).Values[anObject.DataSet.GetColIndex("IS_BRIRITOR")].Set(pd.IsBriritor);
				}

				if (bReadFailedLoginCount)
				{
					if (pd != null)
					{
						int count = pd.FailedLoginCount;
						// Negative counts are not shown. Reaching the maximum turns the cell bold
						// white on red; for example, with a maximum of 3, counts 3 and above are
						// highlighted and 2 is not.
						if (count >= 0)
						{
							int colInd = anObject.DataSet.GetColIndex("FAILEDLOGINCOUNT");
							((AlfaDataSetRow)anObject.DataSet.Rows[i]).Values[colInd].Set(count);
							if (count >= Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins)
							{
								((AlfaDataSetRow)anObject.DataSet.Rows[i]).CreateCellInfo(colInd, Color.White, Color.Red).FontStyle.Bold = true;
							}
						}
					}
				}

				if (bReadRegeneratedPwdCount)
				{
					if (pd != null)
					{
						int count = pd.PwdRegenerationCount;
						if (count >= 0)
						{
							int colInd = anObject.DataSet.GetColIndex("PWD_REGENERATION_COUNT");
							((AlfaDataSetRow)anObject.DataSet.Rows[i]).Values[colInd].Set(count);
							if (count >= Cntx.ModelSource.Alias.ServerOptions.MaxPwdRegenerations)
							{
								((AlfaDataSetRow)anObject.DataSet.Rows[i]).CreateCellInfo(colInd, Color.White, Color.Red).FontStyle.Bold = true;
							}
						}
					}
				}

				// ExecsSelfReflectiveEvents
				if (bReadSelfReflective)
				{
					if (pd != null)
					{
						bool bExecs = pd.ExecSelfReflectiveEvents;

						((AlfaDataSetRow)anObject.DataSet.Rows[i]).Values[anObject.DataSet.GetColIndex("EXEC_SELFREFLECTIVE_EVENTS")].Set(bExecs);
					}
				}

				if (bReadTeamsId)
				{
					if (pd != null)
					{
						string stTeamsId = pd.TeamsUserId;

						((AlfaDataSetRow)anObject.DataSet.Rows[i]).Values[anObject.DataSet.GetColIndex("TeamsUserId")].Set(stTeamsId);
					}
				}

				// LASTLOGIN
				if (pd != null)
				{
					DateTime dtLastLogin = pd.LastLogin;
					// A MinValue date is not written, so the cell stays empty.
					if (dtLastLogin != DateTime.MinValue)
					{
						((AlfaDataSetRow)anObject.DataSet.Rows[i]).Values[anObject.DataSet.GetColIndex("LASTLOGIN")].Set(dtLastLogin);
					}
				}


				// Controls are looked up by name and, failing that, by the name with a leading
				// colon. The same lookup is used for the second checkbox.
				AlfaControl control = (AlfaControl)anObject.View.FindControl("chkUsersNoPass");
				if (control == null)
					control = (AlfaControl)anObject.View.FindControl(":chkUsersNoPass");

				// The users-without-password filter drops rows whose TYPE is negative or 4, rows
				// that are not Briritor users, and rows that have a non-empty password. Each row is
				// added at most once because the checks are exclusive.
				if (control != null && control.Data == "True")
				{
					// The TYPE values tested here are compared as they stand, without further
					// meaning given in this code.
					int iType = Cntx.GetIntValue(ds.Rows[i].Reference, "TYPE");

					if (iType < 0 || iType == 4)
					{
						lock (toDelete)
							toDelete.Add(ds.Rows[i].Reference);
					}
					else if (Cntx.GetBoolValue(ds.Rows[i].Reference, "IS_BRIRITOR") == false)
					{
						lock (toDelete)
							toDelete.Add(ds.Rows[i].Reference);
					}
					else if (Cntx.ModelSource.UserManager.IsUserPasswordEmpty(ds.Rows[i].Reference) == false)
					{
						lock (toDelete)
							toDelete.Add(ds.Rows[i].Reference);
					}
				}

				control = (AlfaControl)anObject.View.FindControl("chkOnlyDeletionRequested");

				if (control == null)
					control = (AlfaControl)anObject.View.FindControl(":chkOnlyDeletionRequested");

				// When the deletion-requested checkbox is on, every row whose DeletionRequested is
				// false is removed, independently of the other filter.
				if (control != null && control.Data == "True" && Cntx.GetBoolValue(ds.Rows[i].Reference, "DeletionRequested") == false)
				{
					lock (toDelete)
						toDelete.Add(ds.Rows[i].Reference);
				}
			});

			// Rows are removed only after the parallel pass, so row indexes stay stable while it
			// runs.
			ds.RemoveRows(toDelete);

			// The Teams ID column is dropped when Teams is not enabled in its configuration, even
			// though it was filled above.
			if (!(AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource).TeamsEnabled) && anObject.DataSet.Columns.Contains("TeamsUserId"))
				anObject.DataSet.RemoveColumn("TeamsUserId");

			if (stereotype == "Contact")
			{
				ds.RemoveColumns("LASTLOGIN,DeletionRequested");
			}

			// Categories are assigned after the removals, using the final row indexes. Every row
			// starts as FailedLoginCountOK.
			for (int i = 0; i < ds.Count; i++)
			{
				((AlfaDataSetRow)anObject.DataSet[i]).Category = "FailedLoginCountOK";

				if (Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins > 0)
				{
					int iNoOfFailedLogins = 0;

					// The count comes from the grid column when there is one. Otherwise it is read
					// through the row's LOGINDETAIL reference, and a missing reference counts as
					// 0.
					if (ds.Columns.Contains("FAILEDLOGINCOUNT"))
					{
						iNoOfFailedLogins = ds.GetInt(i, "FAILEDLOGINCOUNT");
					}
					else
					{

						AlfaReference refLoginDetail = Cntx.GetRefValue(((AlfaDataSetRow)anObject.DataSet[i]).Reference, "LOGINDETAIL");
						if (!AlfaReference.IsNullOrEmpty(refLoginDetail))
						{
							iNoOfFailedLogins = Cntx.GetIntValue(refLoginDetail, "FAILED_LOGIN_COUNT");
						}
					}

					// With a maximum of 3, a row with 3 failed logins is tagged
					// FailedLoginCountKO.
					if (iNoOfFailedLogins >= Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins)
					{
						(((AlfaDataSetRow)anObject.DataSet[i])).Category = "FailedLoginCountKO";
					}
				}

				// A second category is always added from the IS_BRIRITOR cell, so every row ends
				// with exactly one of the two user categories.
				if (anObject.DataSet.GetBool(i, "IS_BRIRITOR"))
				{
					((AlfaDataSetRow)anObject.DataSet[i]).AddCategory("BriritorUser");
				}
				else
				{
					((AlfaDataSetRow)anObject.DataSet[i]).AddCategory("NotBriritorUser");
				}
			}

			// The caption is recomputed only when rows were removed, because the found count then
			// differs from what was loaded.
			if (toDelete.Count > 0)
			{
				// Here the cap is -1 except for the simple search view outside
				// ADMIN_UsersOverview. With -1 no count can match, so the "first N results"
				// warning is never shown.
				int iMaxRecCount = -1;
				bool bShowAll = ((AlfaPresentationObject)anObject.View).Name == "ADMIN_UsersOverview";
				if (anObject.View.ViewDef.Name == "SRCH_SimpleSearch" && !bShowAll)
					iMaxRecCount = this.iMaxRecCount;

				anObject.CaptionBarString = String.Format(SolTr.Translate("Found: {0}"), ds.Count.ToString());

				if (ds.Count > 0)
				{
					if (ds.Count == iMaxRecCount)
					{
						anObject.CaptionBarType = CaptionBarType.Warning;
						anObject.CaptionBarString = " " + String.Format(SolTr.Translate("The first {0} results are displayed."), iMaxRecCount);
					}
				}
			}

			// Moves the profile column's info to the last column index.
			profileColInfo = anObject.DataSet.Info.GetColInfo(iColProfile);

			if (profileColInfo != null)
				profileColInfo.ColIndex = (anObject.DataSet.Columns.Count - 1);
		}

		/// <summary>
		/// Refuses to edit the signed-in user's own record unless the server allows changes to
		/// one's own authorization. References are compared by their string form, and a match is
		/// reported through ErrorState rather than thrown to the caller.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (Cntx.ModelSource.Alias.ServerOptions.EnableChangesToOwnAuthorization)
					return;

				// Only the button named "Edit" is checked; any other button, or a missing button,
				// passes through.
				if (anInfo.Button == null || anInfo.Button.Name != "Edit")
					return;

				string refString = Cntx.ModelSource.User.Reference.ToString();

				AlfaRefArray selection = anObject.GetSelection();

				for (int i = 0; i < selection.Count; i++)
				{
					if (selection[i].ToString() == refString)
						throw new Exception(Tr.Translate("The current user's permissions cannot be edited."));
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
