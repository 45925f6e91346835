/*
 * Runs a test generation of the publication named in the view globals and shows the captured log.
 * Data retrieval generates the file in test mode while a verbose log writer records into memory.
 * It then fills a one-column dataset with the log lines and enables Download only on success. The
 * generated path is kept in a field that OnExecuteAction returns when Download is pressed.
 */
using System.Data;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;


namespace ZendeLin
{
	[AlfaClass("ViewHandler")]
	public class SYS_TestPublication : global::AlfaCore.AlfaExecutable
	{

		/// <summary>
		/// Assigned only when generation returns without throwing; after a failed run it keeps its
		/// earlier value, but Download is disabled.
		/// </summary>
		private string filePath = "";

		public SYS_TestPublication()
		{
		}
		
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				string PublicationDef = aView.Globals["Publication"] as string;
				if (!string.IsNullOrEmpty(PublicationDef))
				{
					aView.Caption = Tr.Translate("Test Publication") + " : " + PublicationDef;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.None);
			}
			return;
		}
		
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Decides whether a failure is logged as the full exception or only its message.
				bool debugMode = false;
				if ( anObject.Application != null )
					debugMode = anObject.Application.DebugMode;

				AlfaModelSource ms = Cntx.ModelSource;

				string publicationName = anObject.Globals["Publication"] as string;

				if (string.IsNullOrEmpty(publicationName))
					throw new AlfaSolutionException(Tr.Translate("Publication definition name is empty"));

				AlfaPublicationDef AlfaPubDef = ms.PublicationManager.GetPublicationDef(ms, publicationName);

				if (AlfaPubDef == null)
					throw new AlfaSolutionException(string.Format(Tr.Translate("Publication definition name '{0}' not found"), publicationName));

				// Looked up before generation, so a view without the button fails before any work
				// is done.
				AlfaButton button = anObject.FindButtonByName("Download");
				if (button == null)
					throw new AlfaSolutionException(Tr.Translate("View does not contain the Download button."));

				// Create logg store
				AlfaLogWriter logWriter = new AlfaLogWriter();
				logWriter.IsVerboseMode = true;
				MemoryStream logStream = new MemoryStream(1024);

				logWriter.Open(logStream);
				// Installed on the model context so that output written during generation goes
				// into the memory stream.
				ms.Context.LogWriter = logWriter;
				Exception catchedException = null;

				try
				{
					using (AlfaPublicationGenerator pubGenerator = new AlfaPublicationGenerator(ms))
					{
						pubGenerator.IsTestMode = true;
						AlfaPublicationGenerator.PhysicalFileInfo fileInfo = pubGenerator.GeneratePublication(AlfaPubDef, null, true);
						// A null result leaves filePath null, so no temporary file is registered.
						filePath = fileInfo?.PhysicalFilePath;
					}

					//add temp path (output path) for future deletion after the context has been released
					if( !string.IsNullOrEmpty(filePath) )
						anObject.TmpFiles.Add(filePath);
				}
				catch (AlfaPublicationGenerationException ex)
				{
					// Both handlers only store the exception, so the finally block reports it in
					// the log and caption instead of letting it propagate.
					catchedException = ex;
				}
				catch (Exception e)
				{
					catchedException = e;
				}
				finally
				{
					// Prepare log results
					string log = "";
					if (logWriter != null)
					{
						if( catchedException != null )
						{
							if( debugMode )
								logWriter.WriteError(catchedException);
							else 
								logWriter.WriteError(catchedException.Message);
							logWriter.WriteInfo(Tr.Translate("Publishing cancelled"));
						}

						logWriter.Flush();
						// The stream is rewound after flushing so that the reader gets the whole
						// log from its start.
						logStream.Position = 0;
						StreamReader sr = new StreamReader(logStream);
						log = sr.ReadToEnd();
						logWriter.Close();
						// Detaches the writer from the context after the log has been read.
						ms.Context.LogWriter = null;
					}
					
					string message = "";
					if ( catchedException == null )
					{
						message = Tr.Translate("Publication generated.");
						button.Enabled = true;
						anObject.CaptionBarString = message;
						anObject.CaptionBarType = CaptionBarType.Info;
					}
					else
					{
						message = catchedException.Message;
						button.Enabled = false;
						anObject.CaptionBarString = Tr.Translate("Error") + " : " + message;
						anObject.CaptionBarType = CaptionBarType.Error;
					}

					anObject.DataSet = CreateDataSet(log);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.None);
			}
			return;
		}
		
		
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only "Download" is handled; other action names do nothing.
				switch (anInfo.Name)
				{
					case "Download":
						anInfo.ResultFile = filePath;
						anInfo.NextOperation = ButtonOperation.OpenDocument;
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.None);
			}
			return;
		}
		

		/// <summary>
		/// Builds a single string column with one row per log line. An empty line is skipped only
		/// when it is the last entry; empty lines elsewhere become empty rows.
		/// </summary>
		private AlfaDataSet CreateDataSet(string aText)
		{
			AlfaDataSet ds = Cntx.CreateDataSet();
			ds.AddColumn("Text", AlfaValueType.String, false);

			AlfaStrArray lines = new AlfaStrArray();
			lines.SetFromText(aText);
			for (int i = 0; i < lines.Count; i++)
			{
				//last line is empty, skip it
				if (i == lines.Count - 1 && string.IsNullOrEmpty(lines[i]))
					continue;

				ds.AddRow(lines[i]);
			}

			ds.Info = new AlfaDataSetInfo();
			// Sets the header shown for column 0.
			ds.Info.CreateColInfo(Tr.Translate("Publication Log"), 0);
			return ds;
		}
	}
}
