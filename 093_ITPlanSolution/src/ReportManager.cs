/*
 * Writes a temporary HTML page that previews a set of referenced objects one after another and
 * returns the page's file name. The references are first cut down to the limit and then resolved
 * to instances through the context's model source. Each instance is rendered through the profile
 * of its class's object view, and instances whose view or profile cannot be found are skipped. The
 * full path of the file is added to the presentation object's temporary file list.
 */
using System.IO;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
	public class ReportManager: AlfaExecutable
	{
		public ReportManager()
		{
		}

		/// <summary>
		/// Returns only the file name, not the full path; the file is created in
		/// AlfaRunTimeEnv.TmpPhysicalPath.
		/// </summary>
		public static string CreateObjectsSummaryReport(IAlfaContext aCntx, AlfaPresentationObject anObject, AlfaRefArray refs, int limit)
		{
			// A limit of -1 keeps every reference. Otherwise references are copied in order until
			// the copy holds limit items: with 5 references and limit 3, the first 3 are kept.
			// Because the check follows the Add, a limit of 0 still keeps the first reference.
			if (limit != -1)
			{
				AlfaRefArray current = new AlfaRefArray();
				for (int i = 0; i < refs.Count; i++)
				{
					current.Add(refs[i]);
					if (current.Count>= limit)
					  break;
				}
				refs = current;
			}
			string aPath = AlfaRunTimeEnv.TmpPhysicalPath;
			// The counter value keeps successive report files apart within the temp folder.
			string aFileName = "Objects_Summary_Report_" + AlfaRunTimeEnv.GetCounterAsString() + ".html";
			 
			FileStream outFile = null;
			try
			{
				FileInfo fi = new FileInfo(aPath + aFileName);

				outFile = fi.Create();
				TextWriter sw = AlfaHtmlUtility.CreateHtmlWriter(outFile);
				
				sw.WriteLine("<html>");
				AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(sw, false);
				sw.WriteLine("<body leftmargin=0 topmargin=0 rightmargin=0 bottommargin=0 scroll=no style=\"border:none;overflow:auto;\">");
				sw.WriteLine("<div style=\"width:100%;height:100%;overflow:auto;\">");
				// References are turned into instances in one batch, and unresolved entries are
				// dropped, so the loop below only sees real instances.
				AlfaInstRefArray insts = new AlfaInstRefArray(refs);
				aCntx.ModelSource.GetActualInstances(insts);
				insts.RemoveNullInstances();
				for (int i = 0; i < insts.Count; i++)
				{
					AlfaClass aClass = insts[i].Instance.Class;
					string aViewDefName = "";
					// The view name comes from the class settings when they name an ObjectView;
					// otherwise it is IDPrefix + "_ObjectView".
					AlfaClassSettings classSettings = aCntx.ModelSource.Solution.GetClassSettings(aClass.Name, false);
					if (classSettings != null && classSettings.ObjectView != "")
					{
						aViewDefName = classSettings.ObjectView;
					}
					else
					{
						aViewDefName = aClass.IDPrefix + "_ObjectView";
					}
					AlfaObjectViewDef viewDef = aCntx.ModelSource.ViewManager.GetObjectViewDef(aViewDefName);
					if (viewDef != null)
					{
						ObjectProfileDef profileDef = viewDef.GetProfileDef();
						if (profileDef != null)
						{
							AlfaProfileView profileView = new AlfaProfileView(anObject.ModelSource, insts[i].Instance, profileDef);
							profileView.WritePreviewObjectBody(sw);
							// Each rendered object is followed by a rule and a forced page break,
							// so every object prints on its own page.
							sw.WriteLine("<p><hr><p><br/><p style=\"page-break-after:always;\">");
						}
					}
				}
				sw.WriteLine("</div>");
				sw.WriteLine("</body>");
				sw.WriteLine("</html>");

				sw.Flush();
				sw.Close();

				// The path is registered only after the page is fully written; if anything throws,
				// the finally block still closes the stream but the file is not registered.
				anObject.TmpFiles.Add(aPath + aFileName);
				return aFileName;
			}
			finally
			{
				if (outFile != null)
				{
					outFile.Close();
				}
			}
		}
	}
}
