using System;
using System.Windows.Forms;

namespace BellaTra
{
	/// <summary>
	/// Asks for a folder. After ShowDialog returned OK, DirectoryPath is the chosen folder (empty
	/// when none was chosen).
	/// </summary>
	public class AlfaFolderBrowser : IDisposable
	{
		private readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

		/// <summary>
		/// The chosen folder.
		/// </summary>
		public string DirectoryPath
		{
			get { return dialog.SelectedPath ?? ""; }
		}

		public DialogResult ShowDialog()
		{
			return dialog.ShowDialog();
		}

		public void Dispose()
		{
			dialog.Dispose();
		}
	}
}
