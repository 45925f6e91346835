using System;
using System.Reflection;
using System.IO;
using System.Drawing;
using QuanoLix;

namespace AlfaCore
{
	public class QuanoLixResources
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public QuanoLixResources()
		{
		}


		/// <summary>
		/// Download all CommonResources subdirectories and files into run-time context
		/// environment. Generally this is performed before running of modules (for example 
		/// during launch sequence in Alfa Client Broker module.
		/// </summary>
		/// <param name="aSavePath">Ignored; resources are always saved to the run-time base path.</param>
		public void Download(string aSavePath)
		{
			// The argument is overwritten, so the caller's path never takes effect.
			aSavePath = AlfaRunTimeEnv.GetRunTimeBasePath();
			DownloadFromResourcePath(aSavePath, "AlfaCore.CommonResources.", null);
		}


		/// <summary>
		/// Downloads files from embedded recources folder and writes them in
		/// run-time working directory of Alfa Engine.
		/// </summary>
		/// <param name="aSavePath">Save path of downloaded common resources.</param>
		public void DownloadFromResource(string aSavePath)
		{
			DownloadFromResourcePath(aSavePath, "AlfaCore.CommonResources.", null);
		}



		/// <summary>
		/// Resource names are split on '.', and only names of exactly five parts count: prefix (two
		/// parts), directory, file name and extension. Files whose names hold extra dots are
		/// skipped. A null downloadDirs takes every directory; otherwise only listed ones are
		/// taken.
		/// </summary>
		public void DownloadFromResourcePath(string aSavePath, string prefix, AlfaStrArray downloadDirs)
		{
			Assembly LogicAss = this.GetType().Module.Assembly;
			string[] resNames = LogicAss.GetManifestResourceNames();

			AlfaStrArray sa = new AlfaStrArray();
			for (int i = 0; i < resNames.Length; i++)
			{
				string resName = resNames[i];
				if (resName.StartsWith(prefix))
				{
					AlfaStrArray utSa = new AlfaStrArray(resName, '.');
					// Adjoin is called once per file, so one directory can be seen many times.
					if (utSa.Count == 5)
					{
						string dirName = utSa[2];
						if (downloadDirs == null || downloadDirs.IndexOf(dirName) > -1)
							sa.Adjoin(dirName);
					}
				}
			}

			for (int i = 0; i < sa.Count; i++)
			{
				// aSavePath is concatenated, not combined, so it must end with a directory
				// separator.
				DirectoryInfo dir = new DirectoryInfo(aSavePath + sa[i]);
				if (!dir.Exists)
					dir.Create();

				string utComName = prefix + sa[i];
				AlfaEmbeddedResources.WriteEmbeddedResources(LogicAss, utComName, dir.FullName);
			}
		}

		/// <summary>
		/// Extends <code>IAlfaResourceLibrary.GetResourceAsText</code> method.
		/// </summary>
		/// <param name="aFullResourceName">Full resource name with extension.</param>
		/// <returns>Text of resource.</returns>
		public string GetResourceAsText(string aFullResourceName)
		{
			// Exact, case-sensitive match against manifest resource names; an unknown name throws.
			Assembly LogicAss = this.GetType().Module.Assembly;
			string[] resNames = LogicAss.GetManifestResourceNames();
			foreach (string resName in resNames)
			{
				if (resName == aFullResourceName)
				{
					StreamReader reader = new StreamReader(LogicAss.GetManifestResourceStream(resName));
					string res = reader.ReadToEnd();
					reader.Close();
					return res;
				}
			}
			throw new AlfaCoreException(string.Format(Tr.Translate("Embedded resource {0} has not been found in the assembly."), aFullResourceName));
		}

		/// <summary>
		/// Extends <code>IAlfaResourceLibrary.ReadImageFromResource</code> method.
		/// </summary>
		/// <param name="aFullResourceName">Full resource name with extension.</param>
		/// <returns>Resource image.</returns>
		public Image ReadImageFromResource(string aFullResourceName)
		{
			// The resource stream is closed in finally; the image is created from an in-memory copy
			// that stays open with the image.
			Assembly LogicAss = GetType().Module.Assembly;
			string[] resNames = LogicAss.GetManifestResourceNames();
			Stream iconStream = null;
			try
			{
				foreach (string resName in resNames)
				{
					if (resName == aFullResourceName)
					{
						iconStream = LogicAss.GetManifestResourceStream(resName);
						MemoryStream memStrm = new MemoryStream();
						iconStream.CopyTo(memStrm);
						memStrm.Position = 0;
						return Image.FromStream(memStrm);
					}
				}
				throw new AlfaCoreException(string.Format(Tr.Translate("Embedded resource {0} has not been found in the assembly."), aFullResourceName));
			}
			finally
			{
				if (iconStream != null) 
					iconStream.Close();
			}
		}
	}
}
