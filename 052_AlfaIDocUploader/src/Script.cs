/*
 * Picks a folder name and asks the model source's document manager to move externally stored files
 * into the database under it.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace AlfaIDocUploader
{
	internal class Script : AlfaCore.AlfaExecutable
	{
		public void ExecuteScript(QuanoLix.AlfaStrArray aParams)
		{
			string folder = "";
			// Check for "db_folder" parameter
			if (aParams.Count > 0) 
			{
				for (int idx = 0; idx < aParams.Count; idx++)
				{
					// The first db_folder:name parameter wins, and any text after a second colon
					// is dropped. Without one, a name is built from the local date, time and
					// hexadecimal milliseconds.
					string[] parts = aParams[idx].Split(':');
					if (parts.Length > 1 && parts[0] == "db_folder") 
					{
						folder = parts[1];
						break;
					}
				}
			}
			
			if (folder == "") 
			{
				DateTime now = System.DateTime.Now;
				folder = "FROM_EXTERNAL_" + now.ToShortDateString() + " " + now.ToShortTimeString()+ " " + now.Millisecond.ToString("X");
			}
			
			this.Cntx.ModelSource.DocManager.MoveFilesFromExternalStorageToDb(folder);
		}
	}
} // AlfaIDocUploader
