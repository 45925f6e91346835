/*
 * Provides an import handler that writes an embedded XML template to a file and by default creates
 * an ITPlanImport for a definition; both steps are virtual so subclasses can replace them.
 */
using System;
using System.IO;
using AlfaCore;
using QuanoLix;
using MibeNor;
using System.Reflection;


namespace ITPlanSolution
{
    #region StdImportHandler Definition

	[AlfaClass("StandardImportHandler")]
	public class StdImportHandler : AlfaExecutable
	{
		public StdImportHandler()
		{
		}

		#region Virtual method for subclasses to override

		/// <summary>
		/// Looks the template up as an embedded resource under the
		/// ITPlan.StandardImport.XmlTemplates. prefix; CreateText creates the target file or
		/// overwrites an existing one.
		/// </summary>
		public virtual void GetImportTemplate(
			StdImportDef anImport, string aTemplateName, string aFileName)
		{
			string xmlText = GetResourceAsText("ITPlan.StandardImport.XmlTemplates." + 
				aTemplateName);
            FileInfo fi = new FileInfo(aFileName);
            StreamWriter wr = null;
            try
            {
                wr =fi.CreateText();
                wr.Write(xmlText);
                wr.Flush();
            }
            finally
            {
                if (wr != null) wr.Close();
            }
		}

		public virtual StdImport CreateImportObject(StdImportDef anImportDef)
		{
			return new ITPlanImport(anImportDef, Cntx.ModelSource);
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Scans the assembly of the runtime type, which for a subclass is the subclass's assembly,
		/// for an exactly matching resource name, and throws AlfaSolutionException if none matches.
		/// </summary>
		protected virtual string GetResourceAsText(string aFullResourceName)
		{ 
			Assembly assembly = this.GetType().Module.Assembly; 

			foreach (string name in assembly.GetManifestResourceNames()) 
			{ 
				if (name == aFullResourceName) 
				{
					StreamReader sr = new StreamReader( 
						assembly.GetManifestResourceStream(name)); 

					string res = sr.ReadToEnd();
					sr.Close();
					return res;
				}
			}

			throw new AlfaSolutionException(String.Format(
				SolTr.Translate("Embedded resource {0} has not been found in the assembly."),
				aFullResourceName));
		}
		#endregion
	}

    #endregion StdImportHandler Definition
}
