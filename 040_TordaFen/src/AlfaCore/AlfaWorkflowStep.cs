/*
 * Represents one step instance of a workflow. It is loaded from a WorkflowStep row and written
 * back through targeted updates of State and LastError. Its template is either passed in or
 * resolved lazily by name from the owning workflow's template. Equality, comparison and hashing
 * between steps use the step name, while Equals and CompareTo also accept a string, a reference or
 * a template. GetHeaderHtml renders an HTML header for a step template and artifact, and Translate
 * stores per-culture translations of the template caption and comment.
 */
using QuanoLix;
using ObdaLix;
using System;
using System.IO;
using System.Text;

namespace AlfaCore
{
	public class AlfaWorkflowStep
	{

		/// <summary>
		/// Members are persisted by name: UpdateState writes ToString and SetAttributes parses it
		/// back. Renaming a member therefore breaks stored rows, while the numbering 0 to 14 plus
		/// Started = 15 only affects numeric values.
		/// </summary>
		public enum States
		{
			None,
			Pending,
			Confirmed,
			Refused,
			Suspended,
			Withdrawn,
			Canceled,
			Stopped,
			Expired,
			Migrated,
			Error,
			Entering,
			Exiting,
			Refusing,
			Expiring,
			Started = 15,
		};
		/// <summary>
		/// This list matches exactly the columns SetAttributes reads, so a dataset for
		/// SetAttributes must contain at least these columns.
		/// </summary>
		public const string Attributes = "NewArtifact,StartStep,Artifact,PreviousStep,Name,State,LastError,SignOnUsers,SignOffUsers,Caption,DueDate,ReminderFrequence,SignOnUserGroups,SignOffUserGroups";
		/// <summary>
		/// Used as the target class name by UpdateState and SetLastError.
		/// </summary>
		public static string CLASS_NAME = "WorkflowStep";

		protected QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;
		protected QuanoLix.AlfaReference locker = QuanoLix.AlfaReference.Empty;
		protected string name = "";
		protected string caption = "";
		protected QuanoLix.AlfaReference artifact = QuanoLix.AlfaReference.Empty;
		protected QuanoLix.AlfaReference prevStep = QuanoLix.AlfaReference.Empty;

		protected AlfaWorkflow workflow = null;
		protected AlfaWorkflowStepTemplate _wfst = null;
		protected bool bNewArtifact = false;
		protected bool bStartStep = false;
		/// <summary>
		/// New instances start as Pending, while Clear resets to None.
		/// </summary>
		protected AlfaWorkflowStep.States state = AlfaWorkflowStep.States.Pending;
		protected WorkflowErrors lastError = WorkflowErrors.None;
		protected AlfaRefArray signOnUsers = new AlfaRefArray();
		protected AlfaRefArray signOffUsers = new AlfaRefArray();
		protected AlfaRefArray signOnUserGroups = new AlfaRefArray();
		protected AlfaRefArray signOffUserGroups = new AlfaRefArray();
		/// <summary>
		/// MinValue is the default before loading and after Clear, for both the due date and the
		/// reminder frequency.
		/// </summary>
		protected DateTime dueDate = DateTime.MinValue;
		protected int remFreq = int.MinValue;
		protected AlfaWorkflowStepArray inputs = new AlfaWorkflowStepArray();
		protected AlfaWorkflowStepArray outputs = new AlfaWorkflowStepArray();
		internal string prevStepMessage = "";
		internal QuanoLix.AlfaReference gotoFromStep = QuanoLix.AlfaReference.Empty;

		protected int iBranchID = 0;
		public string BranchGuid = "";
		internal bool enterFromRefuse = false;
		internal object arg = null;

		public AlfaWorkflowStep(AlfaWorkflow aWorkflow)
		{
			workflow = aWorkflow;
		}

		/// <summary>
		/// Copies the name and caption and caches the template, so Template never needs the lookup
		/// by name.
		/// </summary>
		public AlfaWorkflowStep(AlfaWorkflow aWorkflow, AlfaWorkflowStepTemplate aStepTemplate)
		{
			workflow = aWorkflow;
			name = aStepTemplate.Name;
			caption = aStepTemplate.Caption;
			_wfst = aStepTemplate;
		}

		///<summary> 
		///Akteur, der den Vorgangsschritt aktuell sperrt (nur erlaubt der Akteur die Bearbeitung)
		///</summary>
		public QuanoLix.AlfaReference Locker { get => locker; set => locker = value; }

		/// <summary>
		/// When no template was given, it is looked up by step name in the workflow template and
		/// cached. If none matches, an exception is thrown, so the name must be set, for example by
		/// SetAttributes, before first access.
		/// </summary>
		public AlfaWorkflowStepTemplate Template
		{
			get
			{
				if (_wfst != null)
				{
					return _wfst;
				}
				_wfst = workflow.Template.StepTemplates.FindByName(name);
				if(_wfst == null)
				{
					throw new QuanoLix.AlfaSolutionException(string.Format(Tr.TranslateMM("The workflow template {0} has not been found."), name));
				}
				return _wfst;
			}
		}

		public int BranchID { get => iBranchID; set => iBranchID=value; }

		/// <summary>
		/// Reading this property may trigger the lazy template lookup and its exception.
		/// </summary>
		public bool IsSystem 
		{ 
			get
			{ 
				return Template.Type == AlfaWorkflowStepTemplate.Types.System; 
			}
		}

		/// <summary>
		/// A string or template is compared with the step name, and a reference with the step
		/// reference. Any other argument is cast to AlfaWorkflowStep and compared by name.
		/// </summary>
		public int CompareTo(object anObj)
		{
			if (anObj is string)
			{
				return name.CompareTo(anObj);
			}
			else if (anObj is QuanoLix.AlfaReference)
			{
				return reference.CompareTo(anObj);
			}
			else if (anObj is AlfaWorkflowStepTemplate)
			{
				return name.CompareTo(((AlfaWorkflowStepTemplate)anObj).Name);
			}
			else
			{
				AlfaWorkflowStep a2 = (AlfaWorkflowStep)anObj;

				return name.CompareTo(a2.name);
			}
		}

		/// <summary>
		/// The same type dispatch as CompareTo: a reference compares with the step reference, and
		/// everything else compares with names.
		/// </summary>
		public override bool Equals(object anObj)
		{
			if (anObj is string)
			{
				return name.Equals(anObj);
			}
			else if (anObj is QuanoLix.AlfaReference)
			{
				return reference.Equals(anObj);
			}
			else if (anObj is AlfaWorkflowStepTemplate)
			{
				return ((AlfaWorkflowStepTemplate)anObj).Name.Equals(name);
			}
			else
			{
				AlfaWorkflowStep a2 = (AlfaWorkflowStep)anObj;

				return name.Equals(a2.name);
			}
		}

		/// <summary>
		/// Based on the name alone, matching step-to-step Equals, which also compares names only.
		/// </summary>
		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public override string ToString()
		{
			return name;
		}

		public string Name { get => name; set => name = value; }
		public string Caption { get => caption; set => caption = value; }
		public QuanoLix.AlfaReference Reference { get => reference; set => reference = value; }
		public bool NewArtifact { get => bNewArtifact; set => bNewArtifact = value; }
		public bool StartStep { get => bStartStep; set => bStartStep = value; }
		public QuanoLix.AlfaReference Artifact { get => artifact; set => artifact = value; }
		public QuanoLix.AlfaReference PreviousStep { get => prevStep; set => prevStep = value; }
		public AlfaWorkflowStep.States State { get => state; set => state = value; }

		public WorkflowErrors LastError { get => lastError; set => lastError = value; }

		public AlfaWorkflowStepArray Inputs => inputs;

		public AlfaRefArray SignOnUsers => signOnUsers;

		public AlfaRefArray SignOffUsers => signOffUsers;

		public AlfaRefArray SignOnUserGroups { get => signOnUserGroups; set => signOnUserGroups = value; }
		public AlfaRefArray SignOffUserGroups { get => signOffUserGroups; set => signOffUserGroups = value; }

		public DateTime DueDate => dueDate;
		public int ReminderFrequence => remFreq;
		public AlfaWorkflow Workflow { get => workflow; }
		public IAlfaContext Cntx { get => workflow.Cntx; }

		/// <summary>
		/// Fills the step from row iRow. State must hold an enum member name, or Enum.Parse throws.
		/// An empty LastError maps to None. Caption is replaced only when a value is present,
		/// otherwise the previous caption stays.
		/// </summary>
		public void SetAttributes(AlfaDataSet ds, int iRow)
		{
			reference = ds[iRow].Reference;
			bNewArtifact = ds.GetBool(iRow, "NewArtifact");
			bStartStep = ds.GetBool(iRow, "StartStep");
			artifact = ds.GetReference(iRow, "Artifact");
			prevStep = ds.GetReference(iRow, "PreviousStep");
			name = ds.GetString(iRow, "Name");
			AlfaValue val = ds.GetValue(iRow, "Caption");
			if (val != null)
			{
				caption = val.ToTranslatedString();
			}
			string sVal = ds.GetString(iRow, "State", false);
			state = (AlfaWorkflowStep.States)Enum.Parse(typeof(AlfaWorkflowStep.States), sVal);
			lastError = WorkflowErrors.None;
			sVal = ds.GetString(iRow, "LastError");
			if (sVal != "")
			{
				lastError = (WorkflowErrors)Enum.Parse(typeof(WorkflowErrors), sVal);
			}

			signOnUsers = ds.GetRefArray(iRow, "SignOnUsers");
			signOffUsers = ds.GetRefArray(iRow, "SignOffUsers");
			signOnUserGroups = ds.GetRefArray(iRow, "SignOnUserGroups");
			signOffUserGroups = ds.GetRefArray(iRow, "SignOffUserGroups");

			dueDate = ds.GetDate(iRow, "DueDate");
			remFreq = ds.GetInt(iRow, "ReminderFrequence");
		}

		/// <summary>
		/// Resets the persisted fields and sets the state to None. Name, caption, template,
		/// workflow, locker, branch data, gotoFromStep, inputs and outputs are kept. The user and
		/// group arrays are cleared in place, so references held elsewhere also see them empty.
		/// </summary>
		public void Clear()
		{
			reference = QuanoLix.AlfaReference.Empty;
			bNewArtifact = false;
			bStartStep = false;
			artifact = QuanoLix.AlfaReference.Empty;
			prevStep = QuanoLix.AlfaReference.Empty;
			state = AlfaWorkflowStep.States.None;
			lastError = WorkflowErrors.None;
			signOnUsers.Clear();
			signOffUsers.Clear();
			signOnUserGroups.Clear();
			signOffUserGroups.Clear();
			dueDate = DateTime.MinValue;
			remFreq = int.MinValue;
			prevStepMessage = "";
			enterFromRefuse = false;
		}

		/// <summary>
		/// The row is matched by REFSTR. The in-memory state changes only after the update command
		/// returns, so if the command throws, the field keeps its old value.
		/// </summary>
		public void UpdateState(States trgState)
		{
			AlfaUpdateSql upd = new AlfaUpdateSql(CLASS_NAME);
			upd.Where = "REFSTR CONTAINS " + reference.ToSqlString();
			upd.Update = "State = '" + trgState.ToString() + "'";

			Cntx.ModelSource.ExecuteCommandSql(upd);
			state = trgState;
		}

		/// <summary>
		/// Same pattern as UpdateState: the database write comes first, then the field.
		/// </summary>
		public void SetLastError(WorkflowErrors error)
		{
			AlfaUpdateSql upd = new AlfaUpdateSql(CLASS_NAME);
			upd.Where = "REFSTR CONTAINS " + reference.ToSqlString();
			upd.Update = "LastError = '" + error.ToString() + "'";

			Cntx.ModelSource.ExecuteCommandSql(upd);
			lastError = error;
		}

		public bool IsPending { get => state == States.Pending;}
		public bool IsConfirmed { get => state == States.Confirmed; }

		/// <summary>
		/// Error counts as waiting, so a failed step still counts as open. None and Started belong
		/// to neither this list nor IsExitedState.
		/// </summary>
		public bool IsWaitingState()
		{
			return state == States.Error ||
				state == States.Pending ||
				state == States.Entering ||
				state == States.Exiting ||
				state == States.Expiring ||
				state == States.Refusing ||
				state == States.Suspended ||
				state == States.Withdrawn;
		}

		public bool IsExitedState()
		{
			return state == States.Canceled ||
				state == States.Confirmed ||
				state == States.Expired ||
				state == States.Refused ||
				state == States.Stopped ||
				state == States.Migrated;
		}

		/// <summary>
		/// Returns "" when there is no template or when writing fails. The artifact row appears
		/// only for a non-empty artifact whose class is found and whose image text is non-empty.
		/// The comment row appears only for a non-empty comment.
		/// </summary>
		public static string GetHeaderHtml(AlfaModelSource ms, AlfaWorkflowStepTemplate stepTempl, QuanoLix.AlfaReference artifact)
		{
			if (stepTempl == null)
			{
				return "";
			}
			string back = System.Drawing.ColorTranslator.ToHtml(ms.GuiScheme.ViewBackColor);

			QuanoLix.TextAttributes captionTextAtr = ms.GuiScheme.AppFont;
			captionTextAtr.Color = ms.GuiScheme.ViewCaptionFontColor;
			QuanoLix.TextAttributes subCaptionTextAtr = ms.GuiScheme.AppFont;
			subCaptionTextAtr.Color = ms.GuiScheme.ViewSubcaptionFontColor;

			System.Reflection.Assembly a = typeof(AlfaWorkflow).Assembly;

			string htmlString = "";
			// The HTML is written through a UTF-8 writer into this memory stream and read back as
			// a string.
			MemoryStream sri = new MemoryStream(1024);
			try
			{
				StreamWriter sw = new StreamWriter(sri, System.Text.Encoding.UTF8);
				sw.WriteLine("<html>");
				string sBody = "<body>";
				sw.WriteLine(sBody);
				sw.WriteLine("<table style=\"width:100%;\">");
				if (!artifact.IsEmpty)
				{
					AlfaClass cl = ms.FindClassById(artifact.ClassId);
					if (cl != null)
					{
						AlfaRefImage refImg = ms.GetRefImage(artifact);
						if (refImg.Image != "")
						{
							string sArtifactCont = Tr.TranslateMM(cl.Caption) + ": " + refImg.Image;
							// Text is HTML-encoded before being written. For the comment, encoding
							// happens before the newline conversion, so the inserted breaks are
							// not escaped.
							sArtifactCont = System.Net.WebUtility.HtmlEncode(sArtifactCont);
							sw.WriteLine("   <tr>");
							sw.WriteLine("      <td style=\"" + captionTextAtr.ToHtmlStyleString() + "\">");
							sw.WriteLine(sArtifactCont);
							sw.WriteLine("      </td>");
							sw.WriteLine("   </tr>");
						}
					}
				}
				if (stepTempl.Comment != "")
				{
					string sComment = Tr.TranslateMM(stepTempl.Comment);
					sComment = System.Net.WebUtility.HtmlEncode(sComment);
					sComment = Utils.ReplaceNewLinesWithHtmlBreaks(sComment);
					sw.WriteLine("   <tr>");
					sw.WriteLine("      <td style=\"" + subCaptionTextAtr.ToHtmlStyleString() + "\">");
					sw.WriteLine(sComment);
					sw.WriteLine("      </td>");
					sw.WriteLine("   </tr>");
				}
				sw.WriteLine("</table>");
				sw.WriteLine("</body>");
				sw.WriteLine("</html>");
				// Flush pushes buffered text into the stream, and resetting Position to 0 lets
				// ReadToEnd read from the start. Without either step the result would be empty or
				// incomplete.
				sw.Flush();
				sri.Position = 0;
				StreamReader sr = new StreamReader(sri, System.Text.Encoding.UTF8);
				htmlString = sr.ReadToEnd();
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
				return "";
			}
			finally
			{
				// The memory stream is closed on both the success and the error path.
				sri.Close();
			}
			return htmlString;
		}

		/// <summary>
		/// For each data culture, translates the template caption and comment. A translation is
		/// stored only when it differs from the source text, so an unchanged text leaves no entry
		/// for that culture.
		/// </summary>
		public void Translate(AlfaInstance stepInst)
		{
			QuanoLix.AlfaIntArray dataCultures = workflow.MS.MultiCultureManager.DataCultures;
			for (int i = 0; i < dataCultures.Count; i++)
			{
				string sTranslation = AlfaWorkflowManager.Translate(workflow.MS, this.Template.Caption, dataCultures[i]);
				if (sTranslation != Template.Caption)
				{
					stepInst.PutValueTranslation("Caption", sTranslation, dataCultures[i]);
				}
				sTranslation = AlfaWorkflowManager.Translate(workflow.MS, this.Template.Comment, dataCultures[i]);
				if (sTranslation != Template.Comment)
				{
					stepInst.PutValueTranslation("Comment", sTranslation, dataCultures[i]);
				}
			}
		}
	}
}
