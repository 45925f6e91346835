/*
 * Builds a filterable tree of ADIF job sessions for a presentation object and starts scheme runs
 * from it. OnGetData reads date, state, type and scheme filters from the context reference and
 * control selections. It queries session rows joined with their schemes, filters those rows in
 * memory, and arranges them as root, optional group, scheme, Executed/Started folders and session
 * leaves. The instance keeps the last filter values and the session references it displayed, so in
 * admin mode a refresh with unchanged filters reports only sessions not shown before as new
 * references. OnExecuteAction checks that a scheme may run, then either registers a planned
 * job-scheduler event or prepares a button for a file-driven run; async exports needing a zip go
 * through OnCreateInstance and OnAfterEdit.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using QuanoLix.Cryptography;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ADMIN_AdifJobs : AlfaExecutable
	{
		/// <summary>
		/// Becomes true once userRef has been resolved on the first OnGetData call; later calls
		/// keep that user.
		/// </summary>
		private bool bInit;
		/// <summary>
		/// Controls whether all users' sessions are queried, whether the user-name column and run
		/// categories appear, and whether new-reference tracking runs.
		/// </summary>
		private bool bAdminMode;
		/// <summary>
		/// The start and end dates used by the last refresh; compared against copies saved at the
		/// start of the next refresh to detect a filter change.
		/// </summary>
		private DateTime selStartDate;
		private DateTime selEndDate;
		private AlfaClass tmpClass;
		private AlfaReference userRef = AlfaReference.Empty;
		/// <summary>
		/// Last type, state and scheme selections; their ToString forms are compared before and
		/// after a refresh for the new-reference logic.
		/// </summary>
		private AlfaStrArray selTypes = new AlfaStrArray();
		private AlfaStrArray selStates = new AlfaStrArray();
		private AlfaStrArray selSchemes = new AlfaStrArray();
		/// <summary>
		/// Session references displayed by the last refresh; reloaded from and written back to the
		/// context value "DataSet".
		/// </summary>
		private AlfaRefArray aRefs = new AlfaRefArray();
		/// <summary>
		/// Maps a group name to the reference of a temporary ALFA_ADIF_SCHEME instance, created
		/// once per name and reused across refreshes, so a group row keeps the same reference.
		/// </summary>
		private Dictionary<string, AlfaReference> aGroupRefs = new Dictionary<string, AlfaReference>();

		/// <summary>
		/// Default construction runs in admin mode.
		/// </summary>
		public ADMIN_AdifJobs()
		{
			this.bAdminMode = true;
		}

		public ADMIN_AdifJobs(bool admin)
		{
			this.bAdminMode = admin;
		}

		public bool AdminMode
		{
			get { return bAdminMode; }
			set { bAdminMode = value; }
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Anfangsinitialisierung
				if (tmpClass==null)
				{
					tmpClass = Cntx.ModelSource.FindClassByName("CntxDummy");
				}

				// Instances of this class serve as the references of group rows and of the
				// Executed/Started folder rows.
				AlfaClass groupClass = Cntx.ModelSource.FindClassByName("ALFA_ADIF_SCHEME");

				FilterNewReferences(anObject);

				// The previous filter values are saved before they are overwritten below, so the
				// end of the method can tell an unchanged refresh from a changed one.
				string sSavSchemes = selSchemes.ToString();
				string sSavTypes = selTypes.ToString();
				string sSavStates = selStates.ToString();
				DateTime tSavStartDate = selStartDate;
				DateTime tSavEndDate = selEndDate;

				// Reads back what the end of this method stored, i.e. the session references shown
				// last time.
				aRefs = Cntx.GetRefArrayValue(anObject.ContextReference, "DataSet");

				// On the first call only, the user is the base reference if it is a Person,
				// otherwise the current user; in non-admin mode the query is limited to this user.
				if (!bInit)
				{
					if (Cntx.IsA(anObject.BaseReference, "Person"))
					{
						userRef = anObject.BaseReference;
					}
					else
					{
						userRef = Cntx.GetCurrentUser().Reference;
					}
					bInit = true;
				}
				// Suchkriterien
				DateTime tStartDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
				DateTime tEndDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");
				selStartDate = tStartDate;
				selEndDate = tEndDate;

				// Schemes
				selSchemes = new AlfaStrArray();
				// Scheme names come from rows marked selected in the "Schemes" control; rows with
				// an empty reference or a scheme that cannot be read are skipped.
				IAlfaControl schemeControl = (IAlfaControl)anObject.View.FindControlByProperty("Schemes");
				if (schemeControl != null && schemeControl.DataSet != null)
				{
					for (int i = 0; i < schemeControl.DataSet.Count; i++)
					{
						if (schemeControl.DataSet[i].IsSelected == true)
						{
							AlfaReference refScheme = schemeControl.DataSet[i].Reference;
							if (AlfaReference.IsNullOrEmpty(refScheme) == false)
							{
								ADIF_Scheme adifScheme = ADIF_SchemeManager.ReadScheme(Cntx, refScheme);
								if (adifScheme != null)
								{
									string sName = adifScheme.Name;
									selSchemes.Add(sName);
								}
							}
						}
					}
				}

				string sSchemes = Cntx.GetStrValue(anObject.ContextReference, "Schemes");
				string whereSchemes = "";
				// Builds an SQL IN list with single quotes doubled, e.g. names A and O'Brien give
				// ('A','O''Brien'); with no selection whereSchemes stays empty, meaning no scheme
				// filter.
				if (selSchemes.Count > 0)
				{
					whereSchemes = "(";
					for(int i = 0; i < selSchemes.Count; ++i)
					{
						if (i > 0)
						{
							whereSchemes += String.Concat(",'" ,selSchemes[i].Replace("'", "''"), "'");
						}
						else
						{
							whereSchemes += String.Concat("'" ,selSchemes[i].Replace("'", "''"), "'");
						}
					}
					whereSchemes += ")";
				}
				
				// Status
				bool bIncludeStarted = false;
				bool bIncludeFinished = false;
				string sStates = Cntx.GetStrValue(anObject.ContextReference, "States");
				// The comma-separated states are compared with Tr.TranslateMM of fixed labels to
				// get the stored status code, and anything else is uppercased. Only "Started" sets
				// bIncludeStarted; every other entry sets bIncludeFinished. Example:
				// "Started,Failed" gives ('STARTED','FAILED') with both flags true.
				selStates = new AlfaStrArray(sStates, ",");
				string whereStates = "";
				if (selStates.Count > 0)
				{
					whereStates = "(";
					for(int i = 0; i < selStates.Count; ++i)
					{
						string whereStatus = selStates[i];
						if (Tr.TranslateMM("Success") == selStates[i])
						{
							whereStatus = "SUCCESS";
							bIncludeFinished = true;
						}
						else if (Tr.TranslateMM("Started") == selStates[i])
						{
							whereStatus = "STARTED";
							bIncludeStarted = true;
						}
						else if (Tr.TranslateMM("Failed") == selStates[i])
						{
							whereStatus = "FAILED";
							bIncludeFinished = true;
						}
						else if (Tr.TranslateMM("Warning") == selStates[i])
						{
							whereStatus = "WARNING";
							bIncludeFinished = true;
						}
						else if (Tr.TranslateMM("Execution Forcefully Terminated") == selStates[i])
						{
							whereStatus = "EXECUTION_FORCEFULLY_TERMINATED";
							bIncludeFinished = true;
						}
						else
						{
							whereStatus = whereStatus.ToUpper();
							bIncludeFinished = true;
						}
						if (i > 0)
						{
							whereStates += String.Concat(",'" , whereStatus, "'");
						}
						else
						{
							whereStates += String.Concat("'" , whereStatus, "'");
						}
					}
					whereStates += ")";
				}
				// without selState the scheme path type search with the startDate endDate does not work
				if (String.IsNullOrEmpty(whereStates))
				{
					bIncludeStarted = true;
					bIncludeFinished = true;
				}

				string sTypes = Cntx.GetStrValue(anObject.ContextReference, "Types");

				// Types may be separated by CRLF or by commas; if any CRLF is present, commas are
				// not treated as separators.
				if(sTypes.Contains("\r\n"))
				{
					selTypes = new AlfaStrArray(sTypes, "\r\n");
				}
				else{
				selTypes = new AlfaStrArray(sTypes, ",");
				}
					
				string whereTypes = "";
				if (selTypes.Count > 0)
				{
					whereTypes = "(";
					// Maps the Import/Export labels to IMPORT/EXPORT and uppercases anything else,
					// then builds a quoted IN list in the same way as whereSchemes.
					for (int i = 0; i < selTypes.Count; ++i)
					{
						string whereStatus = selTypes[i];
						if (Tr.TranslateMM("Import") == selTypes[i])
						{
							whereStatus = "IMPORT";
						}
						else if (Tr.TranslateMM("Export") == selTypes[i])
						{
							whereStatus = "EXPORT";
						}
						else
						{
							whereStatus = whereStatus.ToUpper();
						}
						if (i > 0)
						{
							whereTypes += String.Concat(",'" , whereStatus.Replace("'", "''"), "'");
						}
						else
						{
							whereTypes += String.Concat("'" , whereStatus.Replace("'", "''"), "'");
						}
					}
					whereTypes += ")";
				}

			
				// When set, schemes left with no session rows after filtering are removed from the
				// tree; the type and scheme filters alone do not set it, so those schemes still
				// appear empty.
				bool bStateOrTimeFilterActivated = false;
				if ((selStates.Count > 0) || tStartDate > DateTime.MinValue ||
					tEndDate > DateTime.MinValue)
					bStateOrTimeFilterActivated = true;
				// get all schemes
				ADIF_SchemeArray allSchemes = ADIF_SchemeManager.ReadFromDatabase(Cntx);
				ADIF_SchemeArray existingSchemes = new ADIF_SchemeArray();

				// filter allSchemes
				for (int i = 0; i < allSchemes.Count; ++i)
				{
					if (allSchemes[i].Visibility == Visibility.Visible && allSchemes[i].AlfaUIBehaviour != AlfaUIBehaviourTypes.NotVisible)
					{
						existingSchemes.Add(allSchemes[i]);
					}
				}

				int      countVisitself = 0;
				int      countvisItemSelf = 0;

				// collect all(!) schemes
				ADIF_SchemeArray schemes = new ADIF_SchemeArray();
				for(int i = 0; i < existingSchemes.Count; ++i)
				{
					countVisitself++;
					string schemeType = "";
					// The type comes from the scheme's subclass; a scheme of neither subclass
					// keeps an empty string, which Contains finds in any whereTypes.
					if (existingSchemes[i] is ADIF_ImportScheme)
					{
						schemeType = "IMPORT";
					}
					if (existingSchemes[i] is ADIF_ExportScheme)
					{
						schemeType = "EXPORT";
					}

					if(String.IsNullOrEmpty(whereTypes) || whereTypes.Contains(schemeType))
					{
						// The type and scheme filters are applied to the scheme list by substring
						// search in the built IN lists, with quotes doubled the same way as in the
						// list.
						if(String.IsNullOrEmpty(whereSchemes) || whereSchemes.Contains(existingSchemes[i].Name.Replace("'", "''")))
						{
							schemes.Add(existingSchemes[i]);
							countvisItemSelf++;
						}
					}
				}

				
				// A tree data set with session columns, an admin-only user-name column, TreeNode
				// for the captions of non-leaf rows, and scheme name, type and group columns for
				// leaves.
				AlfaDataSet ds = Cntx.CreateDataSet("", "");

				ds.IsTree = true;
				ds.AddColumn("ALFA_ADIF_SESSION.SESSION_ID", AlfaValueType.String, true);
				ds.AddColumn("ALFA_ADIF_SESSION.START_TIME", AlfaValueType.Date, true);
				ds.AddColumn("ALFA_ADIF_SESSION.END_TIME", AlfaValueType.Date, true);
				ds.AddColumn("ALFA_ADIF_SESSION.STATUS", AlfaValueType.String, true);
				ds.AddColumn("ALFA_ADIF_SESSION.ARGUMENTS", AlfaValueType.String, true);
				ds.AddColumn("ALFA_ADIF_SESSION.EXECUTEDBY", AlfaValueType.String, true);
				if (bAdminMode)
				{
					ds.AddColumn("ALFA_ADIF_SESSION.USER_NAME", AlfaValueType.String, true);
				}
				ds.AddColumn("TreeNode", AlfaValueType.String, true);
				ds.AddColumn("ALFA_ADIF_SCHEME.NAME", AlfaValueType.String, true);
				ds.AddColumn("ALFA_ADIF_SCHEME.TYPE", AlfaValueType.String, true);
				ds.AddColumn("ALFA_ADIF_SCHEME.GROUP", AlfaValueType.String, true);

				ds.Info = new AlfaDataSetInfo();
				ds.TreeInfoType = DSTreeInfoType.RowId;
				
				ds.Info.TreeLevel = 5;
				
				ds.Info.CreateColInfo(SolTr.Translate(" "), ds.GetColIndex("TreeNode"));
				ds.Info.CreateColInfo(SolTr.Translate("ADIF Scheme Group"), ds.GetColIndex("ALFA_ADIF_SCHEME.GROUP"));
				ds.Info.CreateColInfo(SolTr.Translate("ADIF Scheme"), ds.GetColIndex("ALFA_ADIF_SCHEME.NAME"), 70);
				ds.Info.CreateColInfo(SolTr.Translate("ADIF Scheme Type"), ds.GetColIndex("ALFA_ADIF_SCHEME.TYPE"));

				ds.Info.CreateColInfo(SolTr.Translate("Current Status"), ds.GetColIndex("ALFA_ADIF_SESSION.STATUS"));
				ds.Info.CreateColInfo(SolTr.Translate("Job Session"), ds.GetColIndex("ALFA_ADIF_SESSION.SESSION_ID"));
				ds.Info.CreateColInfo(SolTr.Translate("Start Time"), ds.GetColIndex("ALFA_ADIF_SESSION.START_TIME")).ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
				ds.Info.CreateColInfo(SolTr.Translate("End Time"), ds.GetColIndex("ALFA_ADIF_SESSION.END_TIME")).ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
				ds.Info.CreateColInfo(SolTr.Translate("Executed By"), ds.GetColIndex("ALFA_ADIF_SESSION.EXECUTEDBY"));
				if (bAdminMode)
				{
					ds.Info.CreateColInfo(SolTr.Translate("User Name"), ds.GetColIndex("ALFA_ADIF_SESSION.USER_NAME"));
				}
				AlfaDataSetRowInfo ri = DSStyle.GetObjectGroupInfo(ds);

				// Joins sessions to schemes by name and appends the user restriction (non-admin)
				// and the type and scheme IN lists; states and dates are filtered in memory
				// afterwards.
				String sql = "";
				sql += "SELECT S.REFSTR, S.EXECUTEDBY, S.SESSION_ID,S.SCHEME_NAME,S.START_TIME,S.END_TIME,S.STATUS,S.ARGUMENTS, SC.A_TYPE, S.A_USER";
				sql += " FROM ALFA_ADIF_SESSION S, ALFA_ADIF_SCHEME SC WHERE S.SCHEME_NAME = SC.NAME";

				if (!bAdminMode)
				{
					sql += " AND S.A_USER = " + userRef.ToSqlString();
				}
				if (!String.IsNullOrEmpty(whereTypes))
				{
					sql += " AND SC.A_TYPE IN " + whereTypes;
				}
				if (!String.IsNullOrEmpty(whereSchemes))
				{
					sql += " AND S.SCHEME_NAME IN " + whereSchemes;
				}

				// Rows are grouped by scheme name with the newest first, so leaves appear in that
				// order, and the 300-row cut later keeps the alphabetically first schemes.
				sql += " ORDER BY S.SCHEME_NAME ASC, S.END_TIME DESC, S.START_TIME DESC ";

				AlfaNativeSql nat = new AlfaNativeSql(sql);
				AlfaDataSet dst = Cntx.ModelSource.GetDataSetSql(nat);

				// The index only advances when a row is kept, because RemoveAt shifts the next row
				// into position i. A row is dropped when its scheme is not in the filtered schemes
				// list, is Hidden or is NotVisible.
				for (int i = 0; i < dst.Count; )
				{
					// check if scheme has been deleted
					ADIF_Scheme scheme = schemes.FindByName(dst.GetString(i, "SCHEME_NAME"));
					if (scheme == null || scheme.Visibility == Visibility.Hidden || scheme.AlfaUIBehaviour == AlfaUIBehaviourTypes.NotVisible)
					{
						dst.Rows.RemoveAt(i);
						continue;
					}
					// do status and time filtering
					if (!String.IsNullOrEmpty(whereStates))
					{
						// The status is checked by substring search in the quoted IN list built
						// above.
						string status = dst.GetString(i, "STATUS");
						if (!whereStates.Contains(status))
						{
							dst.Rows.RemoveAt(i);
							continue;
						}
					}

					// DateTime.MinValue means an unset bound, and both bounds test START_TIME
					// only: with 08:00 to 12:00, a session started 11:30 and ending 13:00 is kept,
					// while one started 12:30 is dropped.
					if (tStartDate != DateTime.MinValue || tEndDate != DateTime.MinValue)
					{
						DateTime startTime = dst.GetDate(i, "START_TIME");
						if (tStartDate != DateTime.MinValue)
							if (startTime < tStartDate)
							{
								dst.Rows.RemoveAt(i);
								continue;
							}
						if (tEndDate != DateTime.MinValue)
							if (startTime > tEndDate)
							{
								dst.Rows.RemoveAt(i);
								continue;
							}
					}
					++i;
				}


				// filter array of schemes according to found in dataSet
				if (bStateOrTimeFilterActivated)
				{
					countVisitself = 0;
					countvisItemSelf = 0;
					for (int i = 0; i < schemes.Count; )
					{
						bool bFound = false;
						for (int j = 0; j < dst.Count; ++j)
						{
							if (dst.GetString(j,"SCHEME_NAME") == schemes[i].Name)
							{
								bFound = true;
								break;
							}
						}
						if (bFound == false)
						{
							schemes.RemoveAt(i);
							continue;
						}
						++countvisItemSelf;
						++i;
					}
				}

				//filter for maximum of 300 entries
				int anzahl = dst.Count;
				if (anzahl > 300)
				{
					((AlfaPresentationObject)anObject).CaptionBarType = CaptionBarType.Info;
					anObject.CaptionBarString = " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
				}

				// display maximum 300 entries
				int schemesWithData = anzahl;
				if (anzahl > 300)
				{
					schemesWithData = 300;
				}
				AlfaDataSetRow rootRow = ds.AddEmptyRow();
				rootRow.RowInfo = ri;
				// generate scheme folder
				string schemesWithDataString = SolTr.Translate("ADIF Jobs") + " " + schemesWithData.ToString() + "(" + anzahl.ToString() + ")";

				rootRow.Values[ds.GetColIndex("TreeNode")].Set(schemesWithDataString);
				rootRow.IsExpanded = true;
				rootRow.Reference = AlfaReference.Empty;

				// sort folders per group
				AlfaStrArray sortedSchemes = new AlfaStrArray();
				// The sort key is group<sep>name, with the name used as group when the group is
				// empty, so ungrouped schemes sort among groups by their own name: ungrouped A and
				// scheme x in group B give A<sep>A before B<sep>x.
				for (int i = 0; i < schemes.Count; ++i)
				{
					string group = schemes[i].Group;
					if (String.IsNullOrEmpty(group))
					{
						group = schemes[i].Name;
					}
					sortedSchemes.Add(group+"<sep>"+schemes[i].Name);
				}
				sortedSchemes.Sort();

				for (int i = 0; i < sortedSchemes.Count; ++i)
				{
					int index = sortedSchemes[i].IndexOf("<sep>");
					string group = sortedSchemes[i].Substring(0, index);
					string scheme = sortedSchemes[i].Substring(index + "<sep>".Length);

					ADIF_Scheme adifScheme = schemes.FindByName(scheme);
					// A scheme without its own group has its group set to null so its row hangs
					// directly under the root.
					if (String.IsNullOrEmpty(adifScheme.Group))
					{
						group = null;
					}
					// Each group name gets one temporary reference, cached in aGroupRefs for both
					// passes and later refreshes.
					if (group != null && !aGroupRefs.ContainsKey(group))
					{
						aGroupRefs.Add(group, Cntx.ModelSource.CreateTmpInstance(groupClass).Reference);
					}

					// create group level if exists
					AlfaDataSetRow gRow = null;
					if (!String.IsNullOrEmpty(group))
					{
						// Rows are found again by Tag: group rows carry the group name, scheme
						// rows the scheme reference string, folders "FINISHED" or "STARTED" plus
						// that string, and leaves the session reference string.
						if (rootRow.HasChildren)
						{
							AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
							rootRow.GetAllChildRows(allRows);
							for (int j = 0; j < allRows.Count; j++)
							{
								if ((string)allRows[j].Tag == group)
								{
									gRow = allRows[j];
									break;
								}
							}
						}

						if (gRow == null)
						{
							// Create group level
							gRow = rootRow.CreateSubRow();
							gRow.IsExpanded = true;
							AlfaReference groupRef = null;
							aGroupRefs.TryGetValue(group, out groupRef);
							gRow.Reference = groupRef;
							gRow.Tag = group;
							gRow.Values[ds.GetColIndex("TreeNode")].Set(Tr.TranslateMM(group));
						}					
					}
					else
					{
						gRow = rootRow;
					}

					// Create scheme level
					AlfaDataSetRow sRow = null;
					if (!String.IsNullOrEmpty(adifScheme.Name))
					{
						if (gRow != null && gRow.HasChildren)
						{
							AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
							gRow.GetAllChildRows(allRows);
							for (int j = 0; j < allRows.Count; j++)
							{
								if ((string)allRows[j].Tag == adifScheme.Reference.ToString())
								{
									sRow = allRows[j];
									break;
								}
							}
						}
						if (sRow == null)
						{
							// Create scheme level
							sRow = gRow.CreateSubRow();
							sRow.Reference = adifScheme.Reference;
							// Only in admin mode, and only for VisibleExecutable schemes with no
							// mandatory parameter, does the row get the "Scheme" category plus
							// ExportScheme or ImportScheme; OnExecuteAction repeats this test
							// before running.
							if (bAdminMode && adifScheme.AlfaUIBehaviour == AlfaUIBehaviourTypes.VisibleExecutable)
							{
								// allow executing only scheme with no mandatory arguments
								if (adifScheme.Parameters.Find(p => p.Mandatory == true) == null)
								{
									sRow.Category = "Scheme";
									if (adifScheme is ADIF_ExportScheme)
									{
										sRow.AddCategory("ExportScheme");
									}
									else
									{
										sRow.AddCategory("ImportScheme");
									}
								}
							}
							// Tag is now scheme reference
							sRow.Tag = adifScheme.Reference.ToString();
							string caption = adifScheme.Caption;
							if (String.IsNullOrEmpty(caption))
							{
								caption = adifScheme.Name;
							}

							sRow.Values[ds.GetColIndex("TreeNode")].Set(Tr.TranslateMM(caption));
							sRow.IsExpanded = true;

							// Create Status of executed nodes
							if (bIncludeFinished)
							{
								AlfaDataSetRow fRow = sRow.CreateSubRow();
								fRow.Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Executed Jobs: "));
								fRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.ColorTranslator.FromHtml("#F5F5F5"));
								fRow.Reference = Cntx.ModelSource.CreateTmpInstance(groupClass).Reference;
								fRow.Tag = "FINISHED" + (string)sRow.Tag;
								fRow.IsExpanded = true;
							}

							// Create Status of started nodes
							if (bIncludeStarted)
							{
								AlfaDataSetRow sRfow = sRow.CreateSubRow();
								sRfow.Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Started Jobs: "));
								sRfow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.ColorTranslator.FromHtml("#F5F5F5"));
								sRfow.Reference = Cntx.ModelSource.CreateTmpInstance(groupClass).Reference;
								sRfow.Tag = "STARTED" + (string)sRow.Tag;
								sRfow.IsExpanded = true;
							}
						}
					}
				}
				rootRow.IsExpanded = true;

				// iterate over the jobs
				for (int i = 0; i < schemesWithData; ++i)
				{
					ADIF_Scheme scheme = schemes.FindByName(dst.GetString(i, "SCHEME_NAME"));
					string status = dst.GetString(i, "STATUS");
					AlfaDataSetRow gRow = null;
					// create group level if exists
					if (!String.IsNullOrEmpty(scheme.Group))
					{
						if (rootRow.HasChildren)
						{
							AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
							rootRow.GetAllChildRows(allRows);
							for (int j = 0; j < allRows.Count; j++)
							{
								if ((string)allRows[j].Tag == scheme.Group)
								{
									gRow = allRows[j];
									break;
								}
							}
						}
						if (gRow == null)
						{
							// Create group level
							gRow = rootRow.CreateSubRow();
							gRow.Tag = scheme.Group;
							AlfaReference groupRef = null;
							aGroupRefs.TryGetValue(scheme.Group, out groupRef);
							gRow.Reference = groupRef;
							gRow.Values[ds.GetColIndex("TreeNode")].Set(Tr.TranslateMM(scheme.Group));
						}
						gRow.IsExpanded = true;
					}
					else
					{
						gRow = rootRow;
					}

					// Create scheme level
					AlfaDataSetRow sRow = null;
					if (!String.IsNullOrEmpty(scheme.Name))
					{
						if (gRow.HasChildren)
						{
							AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
							gRow.GetAllChildRows(allRows);
							for (int j = 0; j < allRows.Count; j++)
							{
								if ((string)allRows[j].Tag == scheme.Reference.ToString())
								{
									sRow = allRows[j];
									break;
								}
							}
						}
						if (sRow == null)
						{
							if (gRow == null)
							{
								sRow = rootRow.CreateSubRow();
							}
							else
							{
								sRow = gRow.CreateSubRow();
							}
							sRow.Reference = scheme.Reference;
							if (bAdminMode && scheme.AlfaUIBehaviour == AlfaUIBehaviourTypes.VisibleExecutable)
							{
								// allow executing only scheme with no mandatory arguments
								if (scheme.Parameters.Find(p => p.Mandatory == true) == null)
								{
									sRow.Category = "Scheme";
									if (scheme is ADIF_ExportScheme)
									{
										sRow.AddCategory("ExportScheme");
									}
									else
									{
										sRow.AddCategory("ImportScheme");
									}
								}
							}
							sRow.Tag = scheme.Reference.ToString();
							sRow.IsExpanded = true;

							string caption = scheme.Caption;
							if (String.IsNullOrEmpty(caption))
							{
								caption = scheme.Name;
							}

							sRow.Values[ds.GetColIndex("TreeNode")].Set(Tr.TranslateMM(caption)); 

							// Create Status of executed nodes
							if (bIncludeFinished)
							{
								AlfaDataSetRow fRow = sRow.CreateSubRow();
								fRow.Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Executed Jobs: "));
								fRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.ColorTranslator.FromHtml("#F5F5F5"));
								fRow.Reference = Cntx.ModelSource.CreateTmpInstance(groupClass).Reference;
								fRow.Tag = "FINISHED" + (string)sRow.Tag;
								fRow.IsExpanded = true;
							}

							// Create Status of started nodes
							if (bIncludeStarted)
							{
								AlfaDataSetRow sRfow = sRow.CreateSubRow();
								sRfow.Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Started Jobs: "));
								sRfow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.ColorTranslator.FromHtml("#F5F5F5"));
								sRfow.Reference = Cntx.ModelSource.CreateTmpInstance(groupClass).Reference;
								sRfow.Tag = "STARTED" + (string)sRow.Tag;
								sRfow.IsExpanded = true;
							}
						}
					}
					// A session goes under the Started folder when its status is STARTED and that
					// folder exists, otherwise under the Executed folder if it exists, otherwise
					// directly under the scheme or group row.
					AlfaDataSetRow fRow2 = null;
					if (sRow != null)
					{
						sRow.IsExpanded = true;
						AlfaDataSetRow sFolder = null;
						AlfaDataSetRow fFolder = null;
						AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
						sRow.GetAllChildRows(allRows);
						for (int j = 0; j < allRows.Count; j++)
						{
							if ((string)allRows[j].Tag == "STARTED" + scheme.Reference.ToString())
							{
								sFolder = allRows[j];
							}
							else if ((string)allRows[j].Tag == "FINISHED" + scheme.Reference.ToString())
							{
								fFolder = allRows[j];
							}
						}
						if (status == "STARTED" && sFolder != null)
						{
							sRow = sFolder;
						}
						else if(fFolder != null)
						{
							sRow = fFolder;
						}
						fRow2 = sRow.CreateSubRow();
					}
					else
					{
						fRow2 = gRow.CreateSubRow();
					}
					fRow2.IsExpanded = true;
					fRow2.Reference = (AlfaReference)dst.GetReference(i, "REFSTR");
					fRow2.Tag = ((AlfaReference)dst.GetReference(i, "REFSTR")).ToString();
					fRow2.Values[ds.GetColIndex("ALFA_ADIF_SESSION.SESSION_ID")].Set(dst.GetString(i, "SESSION_ID"));
					fRow2.Values[ds.GetColIndex("ALFA_ADIF_SESSION.START_TIME")].Set(dst.GetDate(i, "START_TIME"));
					fRow2.Values[ds.GetColIndex("ALFA_ADIF_SESSION.END_TIME")].Set(dst.GetDate(i, "END_TIME"));
					string sState = dst.GetString(i, "STATUS");
					// Codes are lowercased and title-cased before being passed to Tr.TranslateMM,
					// e.g. SUCCESS becomes Success, matching the label used in the state filter.
					string sFinalState = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(sState.ToLower());
					fRow2.Values[ds.GetColIndex("ALFA_ADIF_SESSION.STATUS")].Set(Tr.TranslateMM(sFinalState));
					string sType = dst.GetString(i, "A_TYPE");
					string sFinalType = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(sType.ToLower());
					fRow2.Values[ds.GetColIndex("ALFA_ADIF_SCHEME.TYPE")].Set(Tr.TranslateMM(sFinalType));

					fRow2.Values[ds.GetColIndex("ALFA_ADIF_SCHEME.GROUP")].Set(Tr.TranslateMM(scheme.Group));
					fRow2.Values[ds.GetColIndex("ALFA_ADIF_SCHEME.NAME")].Set(Tr.TranslateMM(scheme.Name));

					// One detail query runs per displayed session, up to 300; if it returns any
					// row, the leaf gets the ALFA_ADIF_SESSION_DETAIL category.
					AlfaNativeSql nat2 = new AlfaNativeSql("select * from ALFA_ADIF_SESSION_DETAIL WHERE SESSION_ID = '" + (dst.GetString(i, "SESSION_ID") ?? "").Replace("'", "''") + "'");
					AlfaDataSet dst2 = Cntx.ModelSource.GetDataSetSql(nat2);
					if (dst2 != null && dst2.Count > 0)
					{
						fRow2.Category = "ALFA_ADIF_SESSION_DETAIL";
					}

					// This local shadows the userRef field. A_USER is turned into a reference and
					// read as a user, and the user name column (admin only) is left empty when no
					// user is found.
					string userRef = dst.GetString(i, "A_USER");
					string sExecutedBy = Tr.TranslateMM(dst.GetString(i, "EXECUTEDBY"));
					// For HTTPS requests, this column contains the user name so there is no need to resolve the user's full name
					if (!String.IsNullOrEmpty(sExecutedBy))
					{
						fRow2.Values[ds.GetColIndex("ALFA_ADIF_SESSION.EXECUTEDBY")].Set(sExecutedBy);
					}

					AlfaUserManager manager = new AlfaUserManager(Cntx.ModelSource);
					AlfaUser user = manager.ReadUser(new AlfaReference(userRef));
					if (bAdminMode)
					{
						if (user == null)
						{
							fRow2.Values[ds.GetColIndex("ALFA_ADIF_SESSION.USER_NAME")].Set("");
						}
						else
						{
							fRow2.Values[ds.GetColIndex("ALFA_ADIF_SESSION.USER_NAME")].Set(user.Name);
						}
					}
				}

				ds.SetTreeColumns("TreeNode");
				ds.ExpandAllRows();

				if (bAdminMode)
				{
					// New references are reported only when all five filter values equal the saved
					// copies; session rows not found in aRefs (compared by ToString) are added.
					// After a filter change the list stays empty.
					anObject.NewReferences.Clear();
					if (sSavSchemes == selSchemes.ToString() && sSavTypes == selTypes.ToString() && sSavStates == selStates.ToString() &&
						tSavStartDate == selStartDate && tSavEndDate == selEndDate)
					{
						for (int i = 0; i < ds.Count; i++)
						{
							AlfaReference refJob = ds[i].Reference;
							if (refJob != null)
							{
								if (Cntx.IsA(refJob, "ALFA_ADIF_SESSION") && refJob.ToString() != AlfaReference.Empty.ToString())
								{
									bool bFound = false;
									for (int j = 0; j < aRefs.Count; j++)
									{
										if (aRefs[j].ToString() == refJob.ToString())
										{
											bFound = true;
											break;
										}
									}
									if (!bFound)
									{
										anObject.NewReferences.Add(refJob);
									}
								}
							}
						}
					}
				}
				else
				{
					anObject.NewReferences.Clear();
				}

				// Folder captions are matched by their text and get their child count appended,
				// e.g. "Executed Jobs: 3".
				for (int i = 0; i < ds.Count; i++)
				{
					if (ds.GetString(i, "TreeNode") == SolTr.Translate("Executed Jobs: "))
					{
						ds[i].Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Executed Jobs: ") + ds[i].ChildRowsCount);
					}
					else if (ds.GetString(i, "TreeNode") == SolTr.Translate("Started Jobs: "))
					{
						ds[i].Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Started Jobs: ") + ds[i].ChildRowsCount);
					}
				}

				if(ds != null)
					ds.GenerateRowID();
				anObject.DataSet = ds;
				anObject.View.NewReferences = anObject.NewReferences;
				// In admin mode, aRefs is rebuilt from the displayed session rows and becomes the
				// baseline of the next refresh; otherwise the value read at the start is written
				// back as it was.
				if (bAdminMode)
				{
					aRefs.Clear();
					for (int i = 0; i < ds.Count; i++)
					{
						AlfaReference refEvent = ds[i].Reference;
						if (refEvent != null)
						{
							if (refEvent.ToString() != AlfaReference.Empty.ToString() &&
								Cntx.IsA(refEvent, "ALFA_ADIF_SESSION"))
							{
								aRefs.Add(refEvent);
							}
						}
					}
				}
				Cntx.PutValue(anObject.ContextReference, "DataSet", aRefs);
			}
			catch (Exception ex)
			{
				// Any failure is stored on the object's error state instead of being thrown, and
				// the object's data set is then not replaced.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		private void FilterNewReferences(AlfaPresentationObject anObject)
		{
			// Die vom AlfaView gelieferte ReferenceList ist Read-Only.
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			string actionName = anInfo.Name;
			switch (actionName)
			{
				// synchron
				case "Run":
				case "RunWithVerbose":
				case "RunWithoutCommit":
				case "RunWithoutCommitWithVerbose":
				case "RunAsync":
				case "RunWithVerboseAsync":
				case "RunWithoutCommitAsync":
				case "RunWithoutCommitWithVerboseAsync":
					{
						ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(Cntx, anInfo.Reference);
						if (scheme == null)
						{
							throw new AlfaSolutionException(SolTr.Translate("The selected row is not an executable scheme."));
						}
						if (scheme.AlfaUIBehaviour != AlfaUIBehaviourTypes.VisibleExecutable ||
							scheme.Parameters.Find(p => p.Mandatory == true) != null)
						{
							throw new AlfaSolutionException(SolTr.Translate("The selected scheme is not executable."));
						}

						ADIF_Button sArguments = new ADIF_Button();
						// button control id initialize with "" because corresponding button id defined in SchemeButtonRoot 		
						sArguments.Scheme = scheme.Name;
						sArguments.ControlID = "";
						bool bFileRequired = false;
						// FileRequired comes from ImportDataRequired for import schemes; any other
						// scheme is cast to an export scheme and uses ExportZipRequired.
						if (scheme is ADIF_ImportScheme)
						{
							ADIF_ImportScheme importScheme = scheme as ADIF_ImportScheme;
							bFileRequired = importScheme.ImportDataRequired;
							sArguments.FileRequired = importScheme.ImportDataRequired;
							sArguments.Type = "Import";
						}
						else
						{
							ADIF_ExportScheme exportScheme = scheme as ADIF_ExportScheme;
							bFileRequired = exportScheme.ExportZipRequired();
							sArguments.FileRequired = exportScheme.ExportZipRequired();
							sArguments.Type = "Export";
						}


						// Flags are derived from the action name, e.g.
						// RunWithoutCommitWithVerboseAsync sets verbose and withoutCommit and, on
						// the file path, Synchron false.
						bool verbose = anInfo.Name == "RunWithVerbose" || anInfo.Name == "RunWithoutCommitWithVerbose" ||
							anInfo.Name == "RunWithVerboseAsync" || anInfo.Name == "RunWithoutCommitWithVerboseAsync";
						bool withoutCommit = anInfo.Name == "RunWithoutCommit" || anInfo.Name == "RunWithoutCommitWithVerbose" ||
							anInfo.Name == "RunWithoutCommitAsync" || anInfo.Name == "RunWithoutCommitWithVerboseAsync";


						string sTemplateId = GenerateRuntimeTemplateName(anInfo, scheme);

						if (bFileRequired == false)
						{
							if (scheme is ADIF_ImportScheme)
							{
								// Passes !withoutCommit as bCommit, which the register method
								// inverts again into WithoutCommit.
								RegisterEventForImportWithoutFile((ADIF_ImportScheme)scheme, verbose,
									!withoutCommit, sTemplateId);
								string message = Tr.TranslateMM(!String.IsNullOrEmpty(scheme.Caption) ? scheme.Caption : scheme.Name);
								anInfo.Message = string.Format(Tr.Translate(AlfaInfo.ACTIONAffected), message);
								anInfo.NextOperation = ButtonOperation.HideControl;
							}
							else if (scheme is ADIF_ExportScheme)
							{
								RegisterEventForExportWithoutFile((ADIF_ExportScheme)scheme, verbose,
									!withoutCommit, sTemplateId);
								string message = Tr.TranslateMM(!String.IsNullOrEmpty(scheme.Caption) ? scheme.Caption : scheme.Name);
								anInfo.Message = string.Format(Tr.Translate(AlfaInfo.ACTIONAffected), message);
								anInfo.NextOperation = ButtonOperation.HideControl;
							}
						}
						else
						{
							sArguments.Verbose = verbose;
							sArguments.WithoutCommit = withoutCommit;
							if (anInfo.Name == "RunAsync" || anInfo.Name == "RunWithVerboseAsync" ||
								anInfo.Name == "RunWithoutCommitAsync" || anInfo.Name == "RunWithoutCommitWithVerboseAsync")
							{
								sArguments.Synchron = false;
							}

							sArguments.RuntimeTemplateName = sTemplateId;
							anInfo.NextOperation = ButtonOperation.None | ButtonOperation.Create;
							anInfo.Button.XmlDef = XmlSerializableUtils.WriteXml(sArguments);
							// The search button control travels in Tag1 alongside the serialized
							// arguments.
							anInfo.Button.Tag1 = anObject.View.FindControl("SearchButton");
						}
					}
					break;
				// asynchronous export
				// export do not support feedback for files
				// therefore create an event for export
				case "RunExportAsync":
				case "RunExportWithoutCommitAsync":
				case "RunExportWithVerboseAsync":
				case "RunExportWithoutCommitWithVerboseAsync":
					{
						ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(Cntx, anInfo.Reference);
						if (scheme == null)
						{
							throw new AlfaSolutionException(SolTr.Translate("The selected row is not an executable scheme."));
						}
						// The scheme is kept in anInfo.Tag so OnAfterEdit can build its message
						// after the editor closes.
						anInfo.Tag = scheme;

						ADIF_ExportScheme exportScheme = scheme as ADIF_ExportScheme;

						// When a zip is required, the button is copied and redirected to the
						// ALFA_ADIF_EXPORT_Async_Editor view with class CntxADIFEXPORTAsync,
						// editing after creation; Tag1 carries the scheme to OnCreateInstance. The
						// executability check applies only on the other path.
						if (exportScheme.ExportZipRequired() == true)
						{
							anInfo.NextOperation = ButtonOperation.None;

							AlfaButton button = new AlfaButton();
							XmlSerializableUtils.CopyTo(anInfo.Button, button);
							button.EditAfterCreate = true;
							button.Operation= ButtonOperation.None;
							button.View = "ALFA_ADIF_EXPORT_Async_Editor";
							button.ClassName = "CntxADIFEXPORTAsync";
							button.Transaction = true;
							button.Tag1 = exportScheme;
							anInfo.SetButton(button);
						}
						else
						{
							if (scheme.AlfaUIBehaviour != AlfaUIBehaviourTypes.VisibleExecutable ||
								scheme.Parameters.Find(p => p.Mandatory == true) != null)
							{
								throw new AlfaSolutionException(SolTr.Translate("The selected scheme is not executable."));
							}

							bool verbose = anInfo.Name == "RunExportWithVerboseAsync" || anInfo.Name == "RunExportWithoutCommitWithVerboseAsync";
							bool withoutCommit = anInfo.Name == "RunExportWithVerboseAsync" || anInfo.Name == "RunExportAsync";

							string sTemplateId = GenerateRuntimeTemplateName(anInfo, scheme);

							RegisterEventForExportWithoutFile(exportScheme, verbose,
								   withoutCommit, sTemplateId);
							string message = Tr.TranslateMM(!String.IsNullOrEmpty(scheme.Caption) ? scheme.Caption : scheme.Name);
							anInfo.Message = string.Format(Tr.Translate(AlfaInfo.ACTIONAffected), message);
							anInfo.NextOperation = ButtonOperation.HideControl;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Builds export arguments and an export event template, sets it to Plan state with no
		/// connection, external finishing and no immediate run, copies priority and exclusive DB
		/// access from the scheme, and registers it with the job scheduler trigger, empty
		/// references and MinValue start time. bCommit is stored inverted as WithoutCommit.
		/// </summary>
		public void RegisterEventForExportWithoutFile(ADIF_ExportScheme anExport, bool bVerbose, bool bCommit,
			string eventTemplateName)
		{
			ADIF_Arguments sArguments = new ADIF_Arguments();
			sArguments.Scheme = anExport.Name;
			sArguments.Verbose = bVerbose;
			sArguments.IDocFile = "";
			AEMF_AdifExportEventTemplate eventTemplate = ADIF_SchemeManager.CreateAdifExportEventTemplate(anExport, sArguments);
			eventTemplate.Scheme = anExport.Name;
			eventTemplate.Verbose = bVerbose;
			eventTemplate.Name = eventTemplateName;
			eventTemplate.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
			eventTemplate.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishExternally;
			eventTemplate.WithoutCommit = !bCommit;
			eventTemplate.ExecuteImmediately = false;
			eventTemplate.State = DefStates.Plan;
			eventTemplate.SupportResulFeedback = true;
			if (anExport != null)
			{
				eventTemplate.Priority = anExport.Priority;
				eventTemplate.ExclusiveDbAccess = anExport.ExclusiveDbAccess;
			}
			Cntx.ModelSource.EventManager.RegisterEvent(
				eventTemplate,
				AlfaReference.Empty,
				AlfaReference.Empty,
				AlfaReference.Empty,
				/* Argument Value Collection = */null,
				/* CommipmentString = */"",
				/* StartTime = */DateTime.MinValue,
				/* Sigma = */0,
				/* Trigger = */EventTriggerTypes.JOB_SCHEDULER,
				/* Info = */"",
				/* Comment = */"",
				/* ReadOnlyArguments = */false,
				/* TriggeredBy = */ null);
		}

		/// <summary>
		/// Registers the import counterpart with the same template settings; unlike the export
		/// version it sets no IDocFile.
		/// </summary>
		public void RegisterEventForImportWithoutFile(ADIF_ImportScheme anImport, bool bVerbose, bool bCommit,
			string eventTemplateName)
		{
			ADIF_Arguments sArguments = new ADIF_Arguments();
			sArguments.Scheme = anImport.Name;
			sArguments.Verbose = bVerbose;
			AEMF_AdifImportEventTemplate eventTemplate = ADIF_SchemeManager.CreateAdifImportEventTemplate(anImport, sArguments);
			eventTemplate.Scheme = anImport.Name;
			eventTemplate.Verbose = bVerbose;
			eventTemplate.Name = eventTemplateName;
			eventTemplate.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
			eventTemplate.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishExternally;
			eventTemplate.WithoutCommit = !bCommit;
			eventTemplate.ExecuteImmediately = false;
			eventTemplate.State = DefStates.Plan;
			eventTemplate.SupportResulFeedback = true;
			if (anImport != null)
			{
				eventTemplate.Priority = anImport.Priority;
				eventTemplate.ExclusiveDbAccess = anImport.ExclusiveDbAccess;
			}
			Cntx.ModelSource.EventManager.RegisterEvent(
				eventTemplate,
				AlfaReference.Empty,
				AlfaReference.Empty,
				AlfaReference.Empty,
				/* Argument Value Collection = */null,
				/* CommipmentString = */"",
				/* StartTime = */DateTime.MinValue,
				/* Sigma = */0,
				/* Trigger = */EventTriggerTypes.JOB_SCHEDULER,
				/* Info = */"",
				/* Comment = */"",
				/* ReadOnlyArguments = */false,
				/* TriggeredBy = */ null);
		}

		/// <summary>
		/// Joins the button caption and the scheme caption (or the name when the caption is empty)
		/// with a space only when the button caption is non-empty: "Run" and name Orders give "Run
		/// Orders", and an empty caption gives "Orders".
		/// </summary>
		private string GenerateRuntimeTemplateName(AlfaActionInfo anInfo, ADIF_Scheme aScheme)
		{
			string retVal = anInfo.Button.Caption;
			if (!String.IsNullOrEmpty(aScheme.Caption))
			{
				if (!String.IsNullOrEmpty(retVal))
				{
					 retVal += " ";
				}
				retVal += aScheme.Caption;
			}
			else
			{
				if (!String.IsNullOrEmpty(retVal))
				{
					retVal += " ";
				}
				retVal += aScheme.Name;
			}
			return retVal;
		}

		/// <summary>
		/// Fills the instance created for an async export with its name, scheme reference and name,
		/// and flags taken from the action name; the scheme is the one OnExecuteAction placed in
		/// the button's Tag1.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				ADIF_Scheme scheme = null;
				if (anInfo.Button != null)
				{
					scheme = anInfo.Button.Tag1 as ADIF_Scheme;
				}
				if (scheme == null)
				{
					throw new AlfaSolutionException(SolTr.Translate("The selected row is not an executable scheme."));
				}

				string sTemplateId = GenerateRuntimeTemplateName(anInfo, scheme);
				Cntx.PutValue(anInfo.Reference, "Name", sTemplateId);

				Cntx.PutValue(anInfo.Reference, "ADIF_SCHEME", scheme.Reference);
				Cntx.PutValue(anInfo.Reference, "ADIF_SCHEME_NAME", scheme.Name);
				// Verbose is written as false first and then overwritten for the two verbose
				// actions.
				Cntx.PutValue(anInfo.Reference, "Verbose", false);
				if (anInfo.Name == "RunExportWithVerboseAsync" || anInfo.Name == "RunExportWithoutCommitWithVerboseAsync")
				{
					Cntx.PutValue(anInfo.Reference, "Verbose", true);
				}

				if (anInfo.Name == "RunExportWithoutCommitAsync" || anInfo.Name == "RunExportWithoutCommitWithVerboseAsync")
				{
					Cntx.PutValue(anInfo.Reference, "WithoutCommit", true);
				}
				else
				{
					Cntx.PutValue(anInfo.Reference, "WithoutCommit", false);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
		}

		/// <summary>
		/// Acts only after a successful edit for one of the four async export actions; a missing
		/// scheme in anInfo.Tag leaves the name in the message empty.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnAfterEdit")]
		public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
		{
			if (!bRes)
			{
				return;
			}

			if (anInfo.Name != "RunExportAsync" && anInfo.Name != "RunExportWithVerboseAsync" && anInfo.Name != "RunExportWithoutCommitWithVerboseAsync" &&
				anInfo.Name != "RunExportWithoutCommitAsync")
			{
				return;
			}
			// retrieve scheme from tag
			ADIF_Scheme scheme = anInfo.Tag as ADIF_Scheme;
			string message = "";
			if (scheme != null)
			{
				message = Tr.TranslateMM(!String.IsNullOrEmpty(scheme.Caption) ? scheme.Caption : scheme.Name);
			}
			anInfo.Message = string.Format(Tr.Translate(AlfaInfo.ACTIONAffected), message);
			anInfo.NextOperation = ButtonOperation.HideControl;
		}
	}
}
