/*
 * Generates a named publication from the command line into a zip file. Init registers the
 * publication, singledocument and outputfile arguments; Execute reads them through
 * GetUserCommandLineArguments, checks the output path and the publication definition, strips
 * several reserved keys, then passes the remaining arguments to AlfaPublicationGenerator. The
 * generator writes to a temporary file, which is copied over the output path and then deleted. A
 * failed check throws an exception with a translated message instead of returning a nonzero code.
 */
using System;
using QuanoLix;
using AlfaInterfaceCommon;
using AlfaCore;
using PrideRen;
using System.Collections.Specialized;
using System.IO;

namespace aPFConcole
{
	public class PublicationConsole : AlfaInterface
    {
        public PublicationConsole(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

		/// <summary>
		/// The flag is set before delegating, so it is already in place when the base ExecuteMain
		/// runs.
		/// </summary>
		public override int ExecuteMain(string[] args) {
			bArgsToLower = false;
			return base.ExecuteMain(args);
		}

		public override void Init () {
			base.Init();

			arguments.AddHelpArgument("publication", "name of publication", true);
            arguments.AddHelpArgument("singledocument", "create single document", false);
            arguments.AddHelpArgument("outputfile", "output file", true);
        }

        public override Int32 Execute() {

            AlfaNameValueCollection arguments = GetUserCommandLineArguments();

            string sPublicationName = arguments["publication"];
            string sSingleDocument = arguments["singledocument"];
            string sOutputFile = arguments["outputfile"];

            // Both required values are checked before any file or publication lookup, so a missing
            // argument leaves the disk untouched.
            if (string.IsNullOrEmpty(sPublicationName)) throw new Exception(Tr.Translate("Publication name must be defined."));
            if (string.IsNullOrEmpty(sOutputFile)) throw new Exception(Tr.Translate("Output file must be defined"));
            
            FileInfo fileInfo = new FileInfo(sOutputFile);
            // The comparison ignores case, so "out.ZIP" passes, while "out" (empty extension) or
            // "out.zip.bak" fails.
            if (!fileInfo.Extension.ToLowerInvariant().Equals(".zip")) throw new Exception(Tr.Translate("Output file must have extension 'zip'"));

            AlfaPublicationDef publicationDef = ms.PublicationManager.GetPublicationDef(ms, sPublicationName);
            if (publicationDef == null) throw new Exception(string.Format(Tr.Translate("Publication {0} has not been found."), sPublicationName));
            if (publicationDef.State != AlfaReport.States.Active) throw new Exception(string.Format(Tr.Translate("Publication {0} is not in state 'Active'."), sPublicationName));
            

            // An empty file is created at the output path when none exists; the copy below
            // overwrites it.
            if (fileInfo.Exists == false) {
				FileStream fileStream = fileInfo.Create();
				fileStream.Close();
			}

            // After these removals, only the user arguments (publication, singledocument,
            // outputfile and any others given) reach SetInitialParameters.
            arguments.Remove("base");
            arguments.Remove("context");
            arguments.Remove("current_user");
            arguments.Remove("current_profile");
            arguments.Remove("current_mandate");
            arguments.Remove("today");
            arguments.Remove("now");

            // Presence alone decides: any value, even an empty one, gives true, and only a null
            // lookup gives false.
            bool bSingleDocument = (sSingleDocument != null);
            
            string logInfo = "Command arguments: ";
            logInfo += "publication=" + sPublicationName + " ";
            logInfo += "singledocument=" + bSingleDocument.ToString() + " ";

            logWriter.WriteInfo(logInfo);

            AlfaRunTimeEnv.ModelSource = ms;


            using (AlfaPublicationGenerator publicationGenerator = new AlfaPublicationGenerator(ms)) {
                publicationGenerator.SetInitialParameters(arguments);
                AlfaPublicationGenerator.PhysicalFileInfo physicalFileInfo = publicationGenerator.GeneratePublication(publicationDef, (AlfaRefArray)null, bSingleDocument);
                // The generator returns a temporary path; its content is moved to the requested
                // file by copy and delete.
                string sTempFileName = physicalFileInfo.PhysicalFilePath;
                if (fileInfo.Exists) {
                    fileInfo.Delete();
                }
                File.Copy(sTempFileName, sOutputFile, true);
                File.Delete(sTempFileName);
            }
            
            return 0;
        }

		/// <summary>
		/// Copies the parsed arguments into an AlfaNameValueCollection; for a key given more than
		/// once, the NameValueCollection indexer yields the values joined by commas.
		/// </summary>
		private AlfaNameValueCollection GetUserCommandLineArguments() {
			NameValueCollection allArguments = arguments.ResultArguments;

            AlfaNameValueCollection argumentList = new AlfaNameValueCollection();

            for (int index = 0; index < allArguments.Count; index++) {
                string key = allArguments.GetKey(index);
                string value = allArguments[key];
                argumentList[key] = value;
			}

            return argumentList;

		}
    }
}
