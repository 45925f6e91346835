using System;
using QuanoLix;
using TorlafenCore;
using PrideRen;
using System.IO;


namespace ZendeLin.Expand
{
	[TorlafenClass("ViewHandler")]
	public class SYS_TestPublication : TorlafenExecutable
	{
		/// <summary>
		/// Set by OnGetPresentationData and read by the Download action, so the download serves the
		/// file of the last generation on this instance; empty until then.
		/// </summary>
		string filePath = "";
		public SYS_TestPublication()
		{
		}

		[TorlafenMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(ITorlafenView aView)
		{
			try {
				string pubName = aView.Globals["Publication"] as string;
				if (!String.IsNullOrEmpty(pubName))
					aView.Caption = Tr.Translate("Test Publication") + " : " + pubName;
			}
			catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Critical);  
			}
		}

		[TorlafenMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(TorlafenPresentationDataSet anObject)
		{
			try {
				bool debugMode = false;
				if ( anObject.Application != null )
					debugMode = anObject.Application.DebugMode;

				TorlafenModelSource ms = Cntx.ModelSource;
				string pubName = anObject.Globals["Publication"] as string;
				if (String.IsNullOrEmpty(pubName))
					throw new TorlafenSolutionException(Tr.Translate("Publication definition name is empty"));
				TorlafenPublicationDef pubDef = ms.PublicationManager.GetPublicationDef(ms, pubName);
				if (pubDef == null)
					throw new TorlafenSolutionException(String.Format(Tr.Translate("Publication definition name '{0}' not found"), pubName));

				TorlafenButton dwButton = anObject.FindButtonByName("Download");
				if (dwButton == null)
					throw new TorlafenSolutionException(Tr.Translate("View does not contain the Download button."));

				TorlafenLogWriter lWriter = new TorlafenLogWriter();
				lWriter.IsVerboseMode = true;
				MemoryStream stream = new MemoryStream(1024);
				lWriter.Open(stream);

				// The generator writes through the context's log writer, so it is attached before
				// generating and reset to null once the log is read.
				ms.Context.LogWriter = lWriter;
				Exception genEx = null;
				String logText = "";
				try {
					TorlafenPublicationGenerator pGenerator = new TorlafenPublicationGenerator(ms);
					pGenerator.IsTestMode = true;
					TorlafenPublicationGenerator.PhysicalFileInfo fileInfo = pGenerator.GeneratePublication(pubDef, null, true);
					// A null result leaves filePath null, so nothing is registered as a temp file.
					filePath = fileInfo?.PhysicalFilePath;
					pGenerator.Dispose();
					if ( !String.IsNullOrEmpty(filePath))
						anObject.TmpFiles.Add(filePath);
				}
				catch (TorlafenPublicationGenerationException ex) {
					genEx = ex;
				}
				catch (Exception ex) {
					genEx = ex;
				}
				finally {
					if (lWriter != null) {
						if (genEx != null) {
							// Debug mode logs the whole exception; otherwise only its message goes
							// into the log.
							if (debugMode)
								lWriter.WriteError(genEx);
							else
								lWriter.WriteError(genEx.Message);
							lWriter.WriteInfo(Tr.Translate("Publishing cancelled"));
						}

						// Flush before rewinding, or buffered log text would be missing from what
						// is read back.
						lWriter.Flush();
						stream.Position = 0;
						logText = new StreamReader(stream).ReadToEnd();
						lWriter.Close();
						ms.Context.LogWriter = null;
					}

					string buttonName = "";
					// The Download button is enabled only when generation raised no exception.
					if (genEx == null) {
						buttonName = Tr.Translate("Publication generated.");
						dwButton.Enabled = true;
						anObject.CaptionBarString = buttonName;
						anObject.CaptionBarType = CaptionBarType.Normal;
					}
					else {
						buttonName = genEx.Message;
						dwButton.Enabled = false;
						anObject.CaptionBarString = Tr.Translate("Error") + " : " + buttonName;
						anObject.CaptionBarType = CaptionBarType.Error;
					}


					anObject.DataSet = CreateDataSet(logText);
				}
			}
			catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Critical);  
			}
		}

		[TorlafenMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(TorlafenPresentationObject anObject, TorlafenActionInfo anInfo)
		{
			try {
				if (anInfo.Name == "Download") {
					anInfo.ResultFile = filePath;
					anInfo.NextOperation = ButtonOperation.FilePopUp;
				}
			}
			catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Critical);  
			}
		}

		/// <summary>
		/// Builds a one-column dataset with one row per log line; a trailing empty line is dropped,
		/// while empty lines elsewhere are kept.
		/// </summary>
		TorlafenDataSet CreateDataSet(string aText)
		{
			TorlafenDataSet ds = Cntx.CreateDataSet();
			ds.AddColumn("Text", TorlafenValueType.LONG_TEXT, false);

			TorlafenStrArray arr = new TorlafenStrArray();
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

			ds.Info = new TorlafenDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("Publication Log"), 0);
			return ds;
		}

	}

}
