/*
 * Moves automated-assistant help indexes between the model's configuration objects and a flat data
 * set with four columns. AutomatedAssistantsDataSet turns editors, graphic views, reports, object
 * views with their cockpits, wizards, business functions, user profiles and guide-page projects
 * into rows, and Export writes those rows to a timestamped Excel file. ImportAssistants reads rows
 * of the same shape back, writes each differing index onto the matching object and records every
 * outcome in a protocol data set. Changed objects are flagged per owning manager, and each flagged
 * manager is saved once after the loop. The protocol can then be written to Excel through
 * GetImportExcelLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Class of static methods working with automated help index assistants
	/// </summary>
	public class AssistantUtils
	{
		/// <summary>
		/// Import of automatic help index assistants from data set
		/// </summary>
		public static AlfaStrArray ImportAssistants(AlfaModelSource aMS, AlfaDataSet ds, out AlfaDataSet dsProtocol, string path = "")
		{
			// Holds the paths of written protocol files. It stays empty unless path is non-empty
			// and at least one protocol row was produced. dsProtocol is created before any lookup,
			// so a normal return always hands the caller a protocol set, possibly without rows.
			AlfaStrArray list = new AlfaStrArray();
			dsProtocol = new AlfaDataSet();
			dsProtocol.ModelSource = aMS;
			// Protocol rows repeat the four input columns and add an Action column with the
			// outcome text. These column names must equal the literal strings used by every
			// PutValue call below, or the values land in no column.
			dsProtocol.AddColumn(ConfigObjectType, AlfaValueType.String, false);
			dsProtocol.AddColumn(Object, AlfaValueType.String, false);
			dsProtocol.AddColumn(SubObject, AlfaValueType.String, false);
			dsProtocol.AddColumn(HtmlFileName, AlfaValueType.String, false);
			dsProtocol.AddColumn("Action", AlfaValueType.String, false);

			// One flag per store: view-manager objects, reports, user profiles and guide-page
			// projects. Each store is saved to the database only after the whole loop, and only if
			// something in it changed.
			bool isChange = false;
			bool isReportChange = false;
			bool isUserProfileChange = false;
			bool isGuidePages = false;

			// Holds the outcome text already written for the current input row. A non-empty value
			// also marks that a protocol row for this input row exists, so a second change extends
			// that row instead of adding another.
			string action = "";

			// The outcome texts are translated once and reused for every row that changes.
			string aAssistantChanged = Tr.Translate("Automated assistant has been changed");
			string aCustomHelpChanged = Tr.Translate("Custom Context-Sensitive Help has been changed");

			try
			{
				// Only guide-page projects with a non-empty reference are added to a separate
				// GuidePagesManager. GuideViewPanel, GuideView and GuidePage rows are resolved
				// against this manager, and it is the store saved when isGuidePages is set.
				List<GPProject> gpUsageProjects = aMS.GPManager.GetProjectsForUsageScan();
				GuidePagesManager gpManager = new GuidePagesManager(aMS);
				for (int j = 0; j < gpUsageProjects.Count; j++)
				{
					if (!AlfaReference.IsNullOrEmpty(gpUsageProjects[j].Reference))
						gpManager.DesignProjects.Add(gpUsageProjects[j]);
				}

				// Each input row is handled on its own. A missing or refused object adds a
				// protocol row with a salmon background and moves on, so one bad row does not stop
				// the rest of the import.
				for (int i = 0; i < ds.Count; i++)
				{
					// Cells are read by literal column names that match CreateEmptyDataSet, so a
					// sheet produced by Export can be fed back here unchanged.
					string aConfigObjectType = ds.GetString(i, "ConfigObject Type");
					string aObject = ds.GetString(i, "Object");
					string aSubObject = ds.GetString(i, "SubObject");
					string aHelpIndex = ds.GetString(i, "Html File Name");

					// For Editor, GraphicView and Report rows only ViewDef is resolved here. The
					// update happens in the final else of the type chain below, which also
					// receives any type name the chain does not match.
					AlfaViewDef ViewDef = null;
					AlfaReport Report = null;

					if (aConfigObjectType == "Editor")
						ViewDef = aMS.ViewManager.EditViews.FindByName(aObject);

					if (aConfigObjectType == "GraphicView")
						ViewDef = aMS.ViewManager.Views.FindByName(aObject);

					if (aConfigObjectType == "Report")
					{
						// If no report is found, ViewDef stays null and the final else logs the
						// row as a missing object.
						Report = aMS.ReportManager.GetReport(aObject);
						if (Report != null)
						{
							// In expand mode a report that is hidden or has no accessibility is
							// refused here, before its view is used. The report's own state
							// decides, not the state of its ViewDef.
							if (aMS.ExpandManager.IsExpand)
							{
								if (Report.Accessibility == AlfaAccessibility.None || Report.Visibility == Visibility.Hidden)
								{
									dsProtocol.AddEmptyRow();
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Object cannot be modified in Briritor Expand"));
									dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
									continue;
								}
							}
							// A report's help indexes live on its ViewDef, so the shared view path
							// below updates them and also marks the report as changed.
							ViewDef = Report.ViewDef;
						}
					}

					// From here an if/else chain picks one handler per type. Each handler checks
					// existence, then (for most types) the expand-mode restrictions, then compares
					// each index with the imported value.
					if (aConfigObjectType == "ObjectView")
					{
						AlfaObjectViewDef oww = aMS.ViewManager.ObjectViews.FindByName(aObject);
						if (oww == null)
						{
							dsProtocol.AddEmptyRow();
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Configuration object does not exists in target model"));
							dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
							continue;
						}
						else
						{
							// In expand mode an object view that is hidden or has no accessibility
							// is refused with its own message, and its indexes stay untouched.
							if (aMS.ExpandManager.IsExpand)
							{
								if (oww.Accessibility == AlfaAccessibility.None || oww.Visibility == Visibility.Hidden)
								{
									dsProtocol.AddEmptyRow();
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Object cannot be modified in Briritor Expand"));
									dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
									continue;
								}
							}
							// Reset for every input row so the merge below never extends a
							// protocol row that belongs to an earlier input row.
							action = "";
							// Both the automated and the custom index receive the same imported
							// value. StandardHelpVisible is turned off whenever either of them
							// changes.
							if (aHelpIndex != oww.AutomatedHelpIndex)
							{
								oww.AutomatedHelpIndex = aHelpIndex;
								oww.StandardHelpVisible = false;
								oww.Changed = true;
								aMS.ViewManager.ChangeObject(oww);
								isChange = true;

								dsProtocol.AddEmptyRow();
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								action = aAssistantChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
							// Compared separately from the automated index, so an object whose
							// automated index already matches still gets its custom index aligned.
							if (aHelpIndex != oww.CustomHelpIndex)
							{
								oww.CustomHelpIndex = aHelpIndex;
								oww.StandardHelpVisible = false;
								oww.Changed = true;
								aMS.ViewManager.ChangeObject(oww);
								isChange = true;

								// Example: automated index A, custom index B, imported value C.
								// The first block adds a row with the assistant text. Here action
								// is non-empty, so that row is reused and gets a line break plus
								// the custom-help text: one row with two lines. If only the custom
								// index differs, action is empty and a new row is added.
								if (String.IsNullOrEmpty(action))
									dsProtocol.AddEmptyRow();

								// Rewriting the key columns on a reused row is harmless because
								// they hold the same values.
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								if (!String.IsNullOrEmpty(action))
									action += "\r\n";
								action += aCustomHelpChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
						}
					}
					else if (aConfigObjectType == "Cockpit")
					{
						// A cockpit is addressed by its object view's name in Object and its own
						// name in SubObject. If either lookup fails, Cockpit stays null and the
						// row is logged as missing.
						AlfaObjectCockpitDef Cockpit = null;
						AlfaObjectViewDef OView = null;

						OView = aMS.ViewManager.ObjectViews.FindByName(aObject);
						if (OView != null)
							Cockpit = OView.Cockpits.FindByName(aSubObject);

						if (Cockpit == null)
						{
							dsProtocol.AddEmptyRow();
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Configuration object does not exists in target model"));
							dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
							continue;
						}
						else
						{
							// No expand-mode visibility check is applied to cockpits. The merge of
							// both index changes into one protocol row works as for object views.
							action = "";
							if (aHelpIndex != Cockpit.AutomatedHelpIndex)
							{
								Cockpit.AutomatedHelpIndex = aHelpIndex;
								Cockpit.StandardHelpVisible = false;
								Cockpit.Changed = true;
								// The cockpit itself is modified, but ChangeObject receives the
								// owning object view, whose Cockpits collection the cockpit was
								// found in.
								aMS.ViewManager.ChangeObject(OView);
								isChange = true;

								dsProtocol.AddEmptyRow();
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								action = aAssistantChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
							if (aHelpIndex != Cockpit.CustomHelpIndex)
							{
								Cockpit.CustomHelpIndex = aHelpIndex;
								Cockpit.StandardHelpVisible = false;
								Cockpit.Changed = true;
								aMS.ViewManager.ChangeObject(OView);
								isChange = true;

								if (String.IsNullOrEmpty(action))
									dsProtocol.AddEmptyRow();

								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								if (!String.IsNullOrEmpty(action))
									action += "\r\n";
								action += aCustomHelpChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
						}

					}
					else if (aConfigObjectType == "Wizard")
					{
						// Wizards are compared and updated on their automated index only.
						// StandardHelpVisible and any custom index are not touched, and each
						// change writes a single assistant-changed row.
						AlfaWizardDef ww = aMS.ViewManager.Wizards.FindByName(aObject);
						if (ww == null)
						{
							dsProtocol.AddEmptyRow();
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Configuration object does not exists in target model"));
							dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
							continue;
						}
						else
						{
							if (aMS.ExpandManager.IsExpand)
							{
								if (ww.Visibility == Visibility.Hidden || ww.Accessibility == AlfaAccessibility.None)
								{
									dsProtocol.AddEmptyRow();
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Object cannot be modified in Briritor Expand"));
									dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
									continue;
								}
							}
							// action is not used in this branch because only one kind of change
							// can happen.
							if (aHelpIndex != ww.AutomatedHelpIndex)
							{
								ww.AutomatedHelpIndex = aHelpIndex;
								ww.Changed = true;
								aMS.ViewManager.ChangeObject(ww);
								isChange = true;

								dsProtocol.AddEmptyRow();
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", aAssistantChanged);
							}
						}

					}
					else if (aConfigObjectType == "BusinessFunction")
					{
						// Business functions follow the object-view pattern with both indexes.
						// They are registered through ChangeObject alone, without setting a
						// Changed flag on the function.
						AlfaBFunction ff = aMS.ViewManager.BusinessFunctions.FindByName(aObject);
						if (ff == null)
						{
							dsProtocol.AddEmptyRow();
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Configuration object does not exists in target model"));
							dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
							continue;
						}
						else
						{
							if (aMS.ExpandManager.IsExpand)
							{
								if (ff.Visibility == Visibility.Hidden || ff.Accessibility == AlfaAccessibility.None)
								{
									dsProtocol.AddEmptyRow();
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Object cannot be modified in Briritor Expand"));
									dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
									continue;
								}
							}
							action = "";
							if (aHelpIndex != ff.AutomatedHelpIndex)
							{
								ff.AutomatedHelpIndex = aHelpIndex;
								ff.StandardHelpVisible = false;
								aMS.ViewManager.ChangeObject(ff);
								isChange = true;

								dsProtocol.AddEmptyRow();
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								action = aAssistantChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
							if (aHelpIndex != ff.CustomHelpIndex)
							{
								ff.CustomHelpIndex = aHelpIndex;
								ff.StandardHelpVisible = false;
								aMS.ViewManager.ChangeObject(ff);
								isChange = true;

								if (String.IsNullOrEmpty(action))
									dsProtocol.AddEmptyRow();

								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								if (!String.IsNullOrEmpty(action))
									action += "\r\n";
								action += aCustomHelpChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
						}
					}
					else if (aConfigObjectType == "Profile")
					{
						// Profiles are looked up through the user manager and saved one by one
						// with SaveProfile. They set isUserProfileChange instead of isChange, so
						// the view manager is not saved on their account. There is no expand-mode
						// check, which matches the export listing every profile.
						AlfaUserProfile up = aMS.UserManager.Profiles.Find(aObject);
						if (up == null)
						{
							dsProtocol.AddEmptyRow();
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Configuration object does not exists in target model"));
							dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
							continue;
						}
						else
						{
							action = "";
							if (aHelpIndex != up.AutomatedHelpIndex)
							{
								up.AutomatedHelpIndex = aHelpIndex;
								up.StandardHelpVisible = false;
								up.Changed = true;
								aMS.UserManager.SaveProfile(up);
								isUserProfileChange = true;

								dsProtocol.AddEmptyRow();
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								action = aAssistantChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
							if (aHelpIndex != up.CustomHelpIndex)
							{
								up.CustomHelpIndex = aHelpIndex;
								up.StandardHelpVisible = false;
								up.Changed = true;
								aMS.UserManager.SaveProfile(up);
								isUserProfileChange = true;

								if (String.IsNullOrEmpty(action))
									dsProtocol.AddEmptyRow();

								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								if (!String.IsNullOrEmpty(action))
									action += "\r\n";
								action += aCustomHelpChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
						}
					}

					else if (aConfigObjectType == "GuideViewPanel")
					{
						// The SubObject of a GuideViewPanel row has the form
						// page___view___control, as built by AutomatedAssistantsDataSet. The
						// project named in Object is searched for a start-view page with that page
						// name whose ViewDef has that view name.
						GPProject project = gpManager.FindProjectByName(aObject);
						AlfaViewDef ViewDef1 = null;
						AlfaControlDef control = null;
						// Turns false only when the matched view is refused in expand mode. The
						// missing-control message is then not written on top of the expand
						// message.
						bool flag = true;
						if (project != null)
						{
							List<GPStartPageBase> pages = project.GetAllPages();
							for (int k = 0; k < pages.Count; k++)
							{
								GPStartPageBase page = pages[k];
								if (page is GPStartView)
								{
									// Splits on the literal triple underscore, without trimming.
									// Any other part count matches nothing and ends as a
									// missing-object row. For example, "P___V" gives two parts.
									string[] names = aSubObject.Split(new string[] { "___" }, StringSplitOptions.None);
									if (names.Length == 3)
									{
										if (page.Name == names[0])
										{
											ViewDef1 = ((GPStartView)page).ViewDef;
											// The search stops at the first page whose page name
											// and view name both match, even when FindControl then
											// finds no control there.
											if (ViewDef1 != null && ViewDef1.Name == names[1])
											{
												// Expand mode refuses a hidden or inaccessible view
												// before its controls are searched.
												if (aMS.ExpandManager.IsExpand && (ViewDef1.Visibility == Visibility.Hidden || ViewDef1.Accessibility == AlfaAccessibility.None))
												{
													dsProtocol.AddEmptyRow();
													dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
													dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
													dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
													dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
													dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Object cannot be modified in Briritor Expand"));
													dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
													flag = false;
													break;
												}
												control = ViewDef1.FindControl(names[2]);
												break;
											}
										}
									}
								}
							}
						}

						if (!flag)
						{
							continue;
						}

						// control is null when the project, the page, the view or the control was
						// not found. All four cases give the same missing-object message.
						if (control == null)
						{
							dsProtocol.AddEmptyRow();
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Configuration object does not exists in target model"));
							dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
							continue;
						}
						else
						{
							// The control itself has its own expand-mode check, separate from the
							// check on its view.
							if (aMS.ExpandManager.IsExpand)
							{
								if (control.Visibility == Visibility.Hidden || control.Accessibility == AlfaAccessibility.None)
								{
									dsProtocol.AddEmptyRow();
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Object cannot be modified in Briritor Expand"));
									dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
									continue;
								}
							}
							// Only the control's automated index is compared and set. The project
							// and view are flagged, the project is saved at once, and the
							// guide-page manager is saved again once after the loop.
							if (aHelpIndex != control.AutomatedHelpIndex)
							{
								control.AutomatedHelpIndex = aHelpIndex;
								project.Changed = true;
								ViewDef1.Changed = true;
								project.Save();
								isGuidePages = true;
								dsProtocol.AddEmptyRow();
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", aCustomHelpChanged);
							}
						}
					}
					else if (aConfigObjectType == "GuideView" || aConfigObjectType == "GuidePage")
					{
						// A page matches only when its kind maps to the requested type: start
						// views to GuideView and start pages to GuidePage. So a GuideView row
						// never resolves to a start page that has the same name.
						GPProject project = gpManager.FindProjectByName(aObject);
						GPStartPageBase page = null;
						if (project != null)
						{
							List<GPStartPageBase> pages = project.GetAllPages();
							for (int k = 0; k < pages.Count; k++)
							{
								GPStartPageBase p = pages[k];
								// ct stays empty for any other page kind, and such a page never
								// matches.
								string ct = "";
								if (p is GPStartView)
									ct = "GuideView";
								if (p is GPStartPage)
									ct = "GuidePage";

								if (!String.IsNullOrEmpty(ct) && ct == aConfigObjectType)
								{

									if (p.Name == aSubObject)
									{
										page = p;
										break;
									}

								}
							}
						}
						// Guide pages get no expand-mode check. A missing page writes its row, and
						// nothing else runs for this input row, so no continue is needed.
						if (page == null)
						{
							dsProtocol.AddEmptyRow();
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Configuration object does not exists in target model"));
							dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
						}
						else if (aHelpIndex != page.AutomatedHelpIndex)
						{
							page.AutomatedHelpIndex = aHelpIndex;
							project.Changed = true;
							project.Save();
							isGuidePages = true;
							dsProtocol.AddEmptyRow();
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", aCustomHelpChanged);
						}
					}
					else
					{
						// Reached for Editor, GraphicView and Report rows and for any type not
						// matched above. For an unrecognised type ViewDef is still null, so the
						// row is logged as missing.
						if (ViewDef == null)
						{
							dsProtocol.AddEmptyRow();
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
							dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Configuration object does not exists in target model"));
							dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
						}
						else
						{
							// In expand mode a hidden or inaccessible view is refused. For reports
							// this is a second check, on the ViewDef, after the check on the
							// report itself.
							if (aMS.ExpandManager.IsExpand)
							{
								if (ViewDef.Visibility == Visibility.Hidden || ViewDef.Accessibility == AlfaAccessibility.None)
								{
									dsProtocol.AddEmptyRow();
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
									dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", Tr.Translate("Object cannot be modified in Briritor Expand"));
									dsProtocol.Rows[dsProtocol.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
									continue;
								}
							}
							action = "";
							// Same two-index update and row merge as for object views, applied to
							// the resolved ViewDef.
							if (aHelpIndex != ViewDef.AutomatedHelpIndex)
							{
								ViewDef.AutomatedHelpIndex = aHelpIndex;
								ViewDef.StandardHelpVisible = false;
								ViewDef.Changed = true;
								aMS.ViewManager.ChangeObject(ViewDef);

								// Report rows also set isReportChange and flag the report, so the
								// report manager is saved. isChange is still set because the
								// ViewDef was registered with the view manager.
								if (aConfigObjectType == "Report")
								{
									isReportChange = true;
									if (Report != null)
										Report.Changed = true;
								}
								isChange = true;

								dsProtocol.AddEmptyRow();
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								action = aAssistantChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
							if (aHelpIndex != ViewDef.CustomHelpIndex)
							{
								ViewDef.CustomHelpIndex = aHelpIndex;
								ViewDef.StandardHelpVisible = false;
								ViewDef.Changed = true;
								aMS.ViewManager.ChangeObject(ViewDef);

								if (aConfigObjectType == "Report")
								{
									isReportChange = true;
									if (Report != null)
										Report.Changed = true;
								}
								isChange = true;

								// No protocol row exists yet exactly when the automated index was
								// already equal, so only then is a new row added.
								if (String.IsNullOrEmpty(action))
									dsProtocol.AddEmptyRow();

								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "ConfigObject Type", aConfigObjectType);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Object", aObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "SubObject", aSubObject);
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Html File Name", aHelpIndex);
								if (!String.IsNullOrEmpty(action))
									action += "\r\n";
								action += aCustomHelpChanged;
								dsProtocol.PutValue(dsProtocol.Rows.Count - 1, "Action", action);
							}
						}
					}
				}

				// Saves run only after every row was processed. An exception thrown inside the
				// loop skips all of them, leaving earlier in-memory changes unsaved.
				if (isChange)
					aMS.ViewManager.SaveIntoDatabase();

				// The false argument is passed through to the report manager unchanged.
				if (isReportChange)
					aMS.ReportManager.SaveIntoDatabase(false);

				if (isUserProfileChange)
					aMS.UserManager.SaveIntoDatabase();

				if (isGuidePages)
					gpManager.SaveIntoDatabase();

				// The protocol file goes into the directory given by path. With no path, or with
				// no protocol rows, nothing is written and the returned list stays empty.
				if (!String.IsNullOrEmpty(path))
				{
					if (dsProtocol.Count > 0)
						list = GetImportExcelLog(aMS, path, dsProtocol);
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and rethrown, so the caller receives no list and must
				// handle the failure.
				LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
				throw ex;
			}

			return list;
		}

		/// <summary>
		/// Export of automatic help index assistants to Excel file
		/// </summary>
		public static AlfaStrArray Export(AlfaModelSource aMS, string trgDir)
		{
			// Builds the full data set, writes it as one .xlsx file under trgDir and returns a
			// list with that single path. The file is written even when the data set is empty or
			// partial, because AutomatedAssistantsDataSet only logs its own errors.
			AlfaStrArray list = new AlfaStrArray();
			string protFilePath = "";

			// The file name gets a time-based part, so repeated exports into the same directory
			// produce separate files.
			protFilePath = Utils.CreateFileNameWithTime("AlfaAutomatedAssistants_Export", "xlsx");
			protFilePath = Path.Combine(trgDir, protFilePath);
			list.Add(protFilePath);
			AlfaDataSet ds0 = AutomatedAssistantsDataSet(aMS);
			// Same write sequence as GetImportExcelLog: default info on the set, render settings
			// with the Export type, then the Excel writer.
			ds0.CreateDefaultInfo();
			PORenderSettings rs0 = new PORenderSettings();
			rs0.ExportType = AlfaExportType.Export;
			new AlfaDataSetExcelWriter(aMS, rs0).WriteXls(protFilePath, ds0);

			return list;
		}

		/// <summary>
		/// Creation of import protocol excel
		/// </summary>
		private static AlfaStrArray GetImportExcelLog(AlfaModelSource aMS, string trgDir, AlfaDataSet dsLog)
		{
			// Writes the protocol set to a timestamped .xlsx file in trgDir and returns its path
			// as the only entry. ImportAssistants passes its path argument as trgDir.
			AlfaStrArray list = new AlfaStrArray();
			string protFilePath = "";

			protFilePath = Utils.CreateFileNameWithTime("AlfaAutomatedAssistants_Import_Log", "xlsx");
			protFilePath = Path.Combine(trgDir, protFilePath);
			list.Add(protFilePath);

			dsLog.CreateDefaultInfo();
			PORenderSettings rs0 = new PORenderSettings();
			rs0.ExportType = AlfaExportType.Export;
			new AlfaDataSetExcelWriter(aMS, rs0).WriteXls(protFilePath, dsLog);

			return list;
		}

		/// <summary>
		/// Creates empty Dataset
		/// </summary>
		public static AlfaDataSet CreateEmptyDataSet(AlfaModelSource MS)
		{
			// These four columns are the ones ImportAssistants reads by name. The first three get
			// true as the third AddColumn argument and Html File Name gets false, while the
			// protocol set passes false for all of its columns.
			AlfaDataSet ds = new AlfaDataSet();
			ds.ModelSource = MS;
			ds.AddColumn(ConfigObjectType, AlfaValueType.String, true);
			ds.AddColumn(Object, AlfaValueType.String, true);
			ds.AddColumn(SubObject, AlfaValueType.String, true);
			ds.AddColumn(HtmlFileName, AlfaValueType.String, false);
			return ds;
		}

		/// <summary>
		/// Creates Dataset with all configuration objects (with HelpIndex property)
		/// </summary>
		public static AlfaDataSet AutomatedAssistantsDataSet(AlfaModelSource MS)
		{
			// Rows are produced per object kind in a fixed order and then sorted. In expand mode,
			// objects that are hidden or have no accessibility are left out, except user profiles,
			// which this code lists unfiltered. An exception is only logged, and the caller gets
			// the rows added before it, unsorted.
			AlfaDataSet ds = new AlfaDataSet();

			try
			{
				ds = CreateEmptyDataSet(MS);
				List<GPProject> gpUsageProjects;
				// Editors and graphic views give one row each with no SubObject. Only the
				// automated index is exported, while import writes the value into both the
				// automated and the custom index.
				for (int i = 0; i < MS.ViewManager.EditViews.Count; i++)
				{
					AlfaViewDef vd = MS.ViewManager.EditViews[i];
					if (!MS.ExpandManager.IsExpand || (vd.Visibility != Visibility.Hidden && vd.Accessibility != AlfaAccessibility.None))
					{
						ds.AddEmptyRow();
						ds.PutValue(ds.Count - 1, "ConfigObject Type", "Editor");
						ds.PutValue(ds.Count - 1, "Object", vd.Name);
						ds.PutValue(ds.Count - 1, "Html File Name", vd.AutomatedHelpIndex);
					}
				}
				for (int i = 0; i < MS.ViewManager.Views.Count; i++)
				{
					AlfaViewDef vd = MS.ViewManager.Views[i];
					if (!MS.ExpandManager.IsExpand || (vd.Visibility != Visibility.Hidden && vd.Accessibility != AlfaAccessibility.None))
					{
						ds.AddEmptyRow();
						ds.PutValue(ds.Count - 1, "ConfigObject Type", "GraphicView");
						ds.PutValue(ds.Count - 1, "Object", vd.Name);
						ds.PutValue(ds.Count - 1, "Html File Name", vd.AutomatedHelpIndex);
					}
				}
				// A report is listed only when it has a ViewDef and both the report and that
				// ViewDef pass the expand filter. The exported index is the ViewDef's, which is
				// where the import writes it.
				for (int i = 0; i < MS.ReportManager.Reports.Count; i++)
				{
					AlfaReport rp = MS.ReportManager.Reports[i];
					if (!MS.ExpandManager.IsExpand || (rp.Visibility != Visibility.Hidden && rp.Accessibility != AlfaAccessibility.None))
					{
						if (rp.ViewDef != null)
						{
							AlfaViewDef vd = rp.ViewDef;
							if (!MS.ExpandManager.IsExpand || (vd.Visibility != Visibility.Hidden && vd.Accessibility != AlfaAccessibility.None))
							{
								ds.AddEmptyRow();
								ds.PutValue(ds.Count - 1, "ConfigObject Type", "Report");
								ds.PutValue(ds.Count - 1, "Object", rp.Name);
								ds.PutValue(ds.Count - 1, "Html File Name", vd.AutomatedHelpIndex);
							}
						}
					}
				}
				for (int i = 0; i < MS.ViewManager.ObjectViews.Count; i++)
				{
					AlfaObjectViewDef oww = MS.ViewManager.ObjectViews[i];
					// The filter reads oww's properties before the null check below, so that check
					// only guards the row creation.
					if (!MS.ExpandManager.IsExpand || (oww.Visibility != Visibility.Hidden && oww.Accessibility != AlfaAccessibility.None))
					{
						if (oww != null)
						{
							ds.AddEmptyRow();
							ds.PutValue(ds.Count - 1, "ConfigObject Type", "ObjectView");
							ds.PutValue(ds.Count - 1, "Object", oww.Name);
							ds.PutValue(ds.Count - 1, "Html File Name", oww.AutomatedHelpIndex);

							// Each cockpit follows its object view, with the view's name in Object
							// and its own name in SubObject. Cockpits have no expand filter of
							// their own, but they are left out together with a filtered object
							// view.
							for (int k = 0; k < oww.Cockpits.Count; k++)
							{
								ds.AddEmptyRow();
								ds.PutValue(ds.Count - 1, "ConfigObject Type", "Cockpit");
								ds.PutValue(ds.Count - 1, "Object", oww.Name);
								ds.PutValue(ds.Count - 1, "SubObject", oww.Cockpits[k].Name);
								ds.PutValue(ds.Count - 1, "Html File Name", oww.Cockpits[k].AutomatedHelpIndex);

							}

						}
					}
				}
				for (int i = 0; i < MS.ViewManager.Wizards.Count; i++)
				{
					AlfaWizardDef ww = MS.ViewManager.Wizards[i];
					if (!MS.ExpandManager.IsExpand || (ww.Visibility != Visibility.Hidden && ww.Accessibility != AlfaAccessibility.None))
					{
						ds.AddEmptyRow();
						ds.PutValue(ds.Count - 1, "ConfigObject Type", "Wizard");
						ds.PutValue(ds.Count - 1, "Object", ww.Name);
						ds.PutValue(ds.Count - 1, "Html File Name", ww.AutomatedHelpIndex);
					}
				}
				for (int i = 0; i < MS.ViewManager.BusinessFunctions.Count; i++)
				{
					AlfaBFunction ff = MS.ViewManager.BusinessFunctions[i];
					if (!MS.ExpandManager.IsExpand || (ff.Visibility != Visibility.Hidden && ff.Accessibility != AlfaAccessibility.None))
					{
						ds.AddEmptyRow();
						ds.PutValue(ds.Count - 1, "ConfigObject Type", "BusinessFunction");
						ds.PutValue(ds.Count - 1, "Object", ff.Name);
						ds.PutValue(ds.Count - 1, "Html File Name", ff.AutomatedHelpIndex);
					}
				}
				// Profiles take no SubObject and pass no expand filter.
				for (int i = 0; i < MS.UserManager.Profiles.Count; i++)
				{
					AlfaUserProfile up = MS.UserManager.Profiles[i];
					ds.AddEmptyRow();
					ds.PutValue(ds.Count - 1, "ConfigObject Type", "Profile");
					ds.PutValue(ds.Count - 1, "Object", up.Name);
					ds.PutValue(ds.Count - 1, "Html File Name", up.AutomatedHelpIndex);
				}


				// Uses the same project source and the same reference filter as ImportAssistants,
				// so exported guide rows can be resolved on import against the same model.
				gpUsageProjects = MS.GPManager.GetProjectsForUsageScan();
				for (int j = 0; j < gpUsageProjects.Count; j++)
				{
					if (!AlfaReference.IsNullOrEmpty(gpUsageProjects[j].Reference))
					{
						List<GPStartPageBase> gpPages = gpUsageProjects[j].GetAllPages();
						for (int k = 0; k < gpPages.Count; k++)
						{
							GPStartPageBase page = gpPages[k];
							string ct = "";
							if (page is GPStartView)
								ct = "GuideView";
							if (page is GPStartPage)
								ct = "GuidePage";

							// Every start view or start page gets a row, even when its index is
							// empty. Other page kinds produce nothing.
							if (!String.IsNullOrEmpty(ct))
							{
								ds.AddEmptyRow();
								ds.PutValue(ds.Count - 1, "ConfigObject Type", ct);
								ds.PutValue(ds.Count - 1, "Object", gpUsageProjects[j].Name);
								ds.PutValue(ds.Count - 1, "SubObject", page.Name);
								ds.PutValue(ds.Count - 1, "Html File Name", page.AutomatedHelpIndex);

								// Start views also export selected panel controls as
								// GuideViewPanel rows. SubObject joins page, view and control
								// names with triple underscores, the form the import splits.
								if (page is GPStartView)
								{
									ct = "GuideViewPanel";
									AlfaViewDef viewdef = ((GPStartView)page).ViewDef;
									if (viewdef != null)
									{
										// Panels are only scanned in views that
										// AlfaView.IsGuidePageViewDef accepts and that pass the
										// expand filter.
										if (AlfaView.IsGuidePageViewDef(viewdef))
										{
											if (!MS.ExpandManager.IsExpand || (viewdef.Visibility != Visibility.Hidden && viewdef.Accessibility != AlfaAccessibility.None))
											{
												AlfaControlDefArray controls = viewdef.GetAllControls();
												for (int z = 0; z < controls.Count; z++)
												{
													// Only Panel, TableLayoutPanel and FlowPanel
													// controls are candidates. Each must also pass the
													// expand filter, have a direct parent of type Page
													// as returned by FindParentControl, and carry a
													// non-empty automated index. Panels without an index
													// therefore never appear in the exported sheet.
													if (controls[z].Type == "Panel".ToString() ||
														controls[z].Type == "TableLayoutPanel".ToString() ||
														controls[z].Type == "FlowPanel".ToString())
													{
														if (!MS.ExpandManager.IsExpand || (controls[z].Visibility != Visibility.Hidden && controls[z].Accessibility != AlfaAccessibility.None))
														{
															AlfaControlDef cd = viewdef.FindParentControl(controls[z]);
															if (cd != null)
															{
																if (cd.Type == "Page".ToString())
																{
																	if (!String.IsNullOrEmpty(controls[z].AutomatedHelpIndex))
																	{
																		ds.AddEmptyRow();
																		ds.PutValue(ds.Count - 1, "ConfigObject Type", ct);
																		ds.PutValue(ds.Count - 1, "Object", gpUsageProjects[j].Name);
																		ds.PutValue(ds.Count - 1, "SubObject", page.Name + "___"
																			+ viewdef.Name + "___" + controls[z].Name);
																		ds.PutValue(ds.Count - 1, "Html File Name", controls[z].AutomatedHelpIndex);
																	}
																}
															}


														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}

				// Sorting is the last step, so an exception in any earlier step leaves the
				// returned rows unsorted.
				ds.Sort();
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
			}

			return ds;
		}

		/// <summary>
		/// ConfigObject Type column name
		/// </summary>
		public static string ConfigObjectType = "ConfigObject Type";

		/// <summary>
		/// Object column name
		/// </summary>
		public static string Object = "Object";

		/// <summary>
		/// SubObject column name
		/// </summary>
		public static string SubObject = "SubObject";

		/// <summary>
		/// Automated Assistant column name
		/// </summary>
		public static string HtmlFileName = "Html File Name";
	}
}
