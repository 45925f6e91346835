/*
 * Runs a named publication in test mode and shows the generation log. OnEnterView titles the view
 * with the publication name from globals. OnGetPresentationData generates the publication while a
 * verbose in-memory log writer is attached to the model source context, then lists the log lines
 * and enables or disables the Download button by outcome. The generated path is kept in a field
 * for OnExecuteAction, so Download only has a file after generation succeeded.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.IO;


namespace ZendeLin.Expand
{
	[AlfaClass("ViewHandler")]
	public class SYS_TestPublication : AlfaExecutable
	{
		/// <summary>
		/// Stays empty until generation returns a path; shared by the data and action handlers.
		/// </summary>
		string filePath = "";
		public SYS_TestPublication()
		{
		}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try {
				string pubName = aView.Globals["Publication"] as string;
				if (!String.IsNullOrEmpty(pubName))
					aView.Caption = Tr.Translate("Test Publication") + " : " + pubName;
			}
			catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);  
			}
		}

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(AlfaPresentationDataSet anObject)
		{
			try {
				// Debug mode decides whether the full exception or only its message is written to
				// the log.
				bool debugMode = false;
				if ( anObject.Application != null )
					debugMode = anObject.Application.DebugMode;

				AlfaModelSource ms = Cntx.ModelSource;
				string pubName = anObject.Globals["Publication"] as string;
				if (String.IsNullOrEmpty(pubName))
					throw new AlfaSolutionException(Tr.Translate("Publication definition name is empty"));
				AlfaPublicationDef pubDef = ms.PublicationManager.GetPublicationDef(ms, pubName);
				if (pubDef == null)
					throw new AlfaSolutionException(String.Format(Tr.Translate("Publication definition name '{0}' not found"), pubName));

				AlfaButton dwButton = anObject.FindButtonByName("Download");
				if (dwButton == null)
					throw new AlfaSolutionException(Tr.Translate("View does not contain the Download button."));

				AlfaLogWriter lWriter = new AlfaLogWriter();
				lWriter.IsVerboseMode = true;
				// The log is buffered in memory and read back after generation.
				MemoryStream stream = new MemoryStream(1024);
				lWriter.Open(stream);

				// Attached to the context so generation writes into this log; it is detached again
				// in the finally block.
				ms.Context.LogWriter = lWriter;
				Exception genEx = null;
				String logText = "";
				try {
					using (AlfaPublicationGenerator pGenerator = new AlfaPublicationGenerator(ms))
					{
						pGenerator.IsTestMode = true;
						AlfaPublicationGenerator.PhysicalFileInfo fileInfo = pGenerator.GeneratePublication(pubDef, null, true);
						filePath = fileInfo?.PhysicalFilePath;
					}
					if ( !String.IsNullOrEmpty(filePath))
						anObject.TmpFiles.Add(filePath);
				}
				catch (AlfaPublicationGenerationException ex) {
					// Both catches only record the exception, so failures are reported in the log
					// and caption instead of being rethrown.
					genEx = ex;
				}
				catch (Exception ex) {
					genEx = ex;
				}
				finally {
					if (lWriter != null) {
						// On failure the error and a cancellation line are appended before the
						// buffer is read, so they show in the list.
						if (genEx != null) {
							if (debugMode)
								lWriter.WriteError(genEx);
							else
								lWriter.WriteError(genEx.Message);
							lWriter.WriteInfo(Tr.Translate("Publishing cancelled"));
						}

						lWriter.Flush();
						// Rewinds the stream; otherwise the reader would start at the end and
						// return nothing.
						stream.Position = 0;
						logText = new StreamReader(stream).ReadToEnd();
						lWriter.Close();
						ms.Context.LogWriter = null;
					}

					string buttonName = "";
					if (genEx == null) {
						buttonName = Tr.Translate("Publication generated.");
						dwButton.Enabled = true;
						anObject.CaptionBarString = buttonName;
						anObject.CaptionBarType = CaptionBarType.Info;
					}
					else {
						buttonName = genEx.Message;
						dwButton.Enabled = false;
						anObject.CaptionBarString = Tr.Translate("Error") + " : " + buttonName;
						anObject.CaptionBarType = CaptionBarType.Error;
					}


					// The log data set is filled on success and on failure alike.
					anObject.DataSet = CreateDataSet(logText);
				}
			}
			catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);  
			}
		}

		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try {
				if (anInfo.Name == "Download") {
					anInfo.ResultFile = filePath;
					anInfo.NextOperation = ButtonOperation.FileOperation_ShowFileSelector;
				}
			}
			catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);  
			}
		}

		/// <summary>
		/// Builds a one-column data set with one row per log line. Only the last line is skipped
		/// when empty, which drops a trailing empty line; empty lines elsewhere are kept.
		/// </summary>
		AlfaDataSet CreateDataSet(string aText)
		{
			AlfaDataSet ds = Cntx.CreateDataSet();
			ds.AddColumn("Text", AlfaValueType.Text, false);

			AlfaStrArray arr = new AlfaStrArray();
			arr.SetFromText(aText);
			for (int i = 0; i < arr.Count; i++) {
				if (i != arr.Count - 1)
					ds.AddRow(arr[i]);
				else {
					if (String.IsNullOrEmpty(arr[i]))
						continue;
					ds.AddRow(arr[i]);
				}
			}

			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("Publication Log"), 0);
			return ds;
		}

	}

}
