/*
 * Shows a grid of the .NET assemblies stored in the model source, with name, date and a computed
 * version, and lets the user upload DLL files or delete selected entries. Each upload or delete
 * runs inside an in-memory transaction on the model source and then rebuilds the grid by calling
 * GetDataSet again, so the rows follow the stored state. GetDataSet loads each row's assembly to
 * read its version, preferring bytes stored in the database over an assembly the assembly manager
 * finds by file name.
 */
using System;
using System.IO;
using AlfaCore;
using AlfaDesign;
using QuanoLix;
using QuanoLix.Utilities;
using System.Reflection;
using BellaTra;
using System.Windows.Forms;
using System.Net.Sockets;

namespace ZalraNo
{
	public class AlfaAdminAssembliesDataSetPanel: AlfaDataSetPanel
    {
        public AlfaAdminAssembliesDataSetPanel(AlfaModelSource aMS, bool bShowActionBar)
			: base(bShowActionBar)
		{
			// The model source must be set before GetDataSet runs, because the query goes through
			// ms.
			ms = aMS;
			DataSet = GetDataSet();
		}

        protected override void AddActionBarButtons()
		{
			AddButton(QuanoLix.ButtonOperation.Create, null, AlfaCore.Tr.Translate("Upload Assembly..."), true, true).Click += OnUploadDbAssemblies;
			AddButton( QuanoLix.ButtonOperation.Delete, null, AlfaCore.Tr.Translate("Delete"), false, true).Click +=OnDeleteDbAssembly;
		}

		private void OnUploadDbAssemblies(object sender,EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = ".NET Assemly (*.dll)|*.dll";
			dlg.Multiselect = true;
			DialogResult dr = dlg.ShowDialog();
			dlg.Dispose();
			// Cancelling the file picker returns without touching the model source.
			if(dr != DialogResult.OK)
				return;
			string[] fileNames = dlg.FileNames;
			AlfaClass assemblyClass = ms.FindClassByName(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY);
			AlfaInstance assemblyInstance = null;
			// Each selected file is read and stored in its own transaction; a read or create
			// failure shows the error and stops the loop, and files already handled stay stored.
			for(int i = 0; i < fileNames.Length; i++)
			{
				byte[] fileData = null;
				try
				{
					FileStream fs = new FileStream(fileNames[i],FileMode.Open,FileAccess.Read,FileShare.Read);
					// The whole file is read into one buffer sized from the stream length cast to
					// int.
					fileData = new byte[(int) fs.Length];
					fs.Read(fileData, 0, fileData.Length);
					fs.Close();
				}
				catch(Exception ex)
				{
					AlfaGui.ShowError(ex.Message);
					break;
				}
				ms.StartInMemoryTransaction(true);
				bool assemblyCreated = false;
				try
				{
					FileInfo fileInfo = new FileInfo(fileNames[i]);
					assemblyInstance = ms.CreateInstance(assemblyClass);
					assemblyInstance.PutValue("NAME", fileInfo.Name);
					assemblyInstance.PutValue("DATE", fileInfo.LastWriteTime.ToShortDateString());
					assemblyInstance.PutValue("BUFFER", fileData);
					// The flag is set only after all three values are written, and the finally
					// block uses it to decide how the transaction ends.
					assemblyCreated = true;
				}
				catch(Exception ex)
				{
					AlfaGui.ShowError(ex.Message);
					break;
				}
				finally
				{
					if(assemblyCreated)
						ms.RemoveInstanceFromMemory(assemblyInstance);
					// The transaction ends with assemblyCreated as its first argument, so a failed
					// create passes false; the grid is reloaded in both cases.
					ms.EndInMemoryTransaction(assemblyCreated,false);
					DataSet = GetDataSet();
				}
			}
		}


		private void OnDeleteDbAssembly(object sender,EventArgs e)
		{
			// The selection is captured before the confirmation prompt.
			AlfaRefArray refs = ds.Selection;
			if(!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Would you like to delete the assembly from the database?")))
				return;
			ms.StartInMemoryTransaction(true);
			bool canceled = false;
			try
			{
				for(int i = 0; i < refs.Count; i++)
				{
					AlfaReference oRef = refs[i];
					ms.DeleteInstanceCascade(oRef);
					// The flag passed to EndInMemoryTransaction becomes true once a cascade delete
					// returns and goes back to false if any delete throws; with no selected rows
					// it stays false.
					canceled = true;
				}
			}
			catch(Exception ex)
			{
				canceled = false;
				AlfaGui.ShowError(ex.Message);
			}
			finally
			{
				ms.EndInMemoryTransaction(canceled,false);
				DataSet = GetDataSet();
			}
		}

		private AlfaDataSet GetDataSet()
		{
            AlfaDataSet assemblyDs = null;
			try
			{
				AlfaSql sql = new AlfaSql(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY,"NAME,DATE,BUFFER","NAME,DATE");
				assemblyDs = ms.GetDataSet(sql);
				assemblyDs.Info = new AlfaDataSetInfo();
				// Only NAME and DATE get visible columns; BUFFER is fetched for the version
				// lookup, and a computed Version string column is appended below.
				assemblyDs.Info.CreateColInfo(Tr.Translate("Name"), assemblyDs.GetColIndex("NAME"), 50, true);
				assemblyDs.Info.CreateColInfo(Tr.Translate("Date"), assemblyDs.GetColIndex("DATE"), 50, true);
				assemblyDs.SelectionMode = DataSetSelMode.Multiple;
				assemblyDs.AddColumn("Version", AlfaValueType.String, false);
				assemblyDs.Info.CreateColInfo(Tr.Translate("Version"), assemblyDs.GetColIndex("Version"), 50,true).Alignment = QuanoLix.HorizontalAlignment.Center;
				for(int i = 0; i < assemblyDs.Rows.Count;i++)
				{
					// The stored name without its extension, e.g. "Foo.dll" becoming "Foo", is the
					// key for the assembly manager lookup.
					string fileName = Path.GetFileNameWithoutExtension(assemblyDs.GetString(i,"NAME"));
					Assembly assembly = null;
					AlfaBufferValue bufferValue = (AlfaBufferValue)assemblyDs.GetValue(i,"BUFFER");
					//Database assembly has a higher priority
					if(bufferValue != null && bufferValue.Defined())
					{
						byte[] data = bufferValue.Datum;
						// Loading from the raw bytes puts the assembly into the current
						// application domain.
						assembly = AppDomain.CurrentDomain.Load(data);
					}
					else
						assembly = ms.AssemblyManager.GetAssembly(fileName);
					// Rows whose assembly cannot be found keep an empty Version cell.
					if(assembly != null)
					{
						string version = null;
						version = assembly.GetProductVersion();
                        assemblyDs.SetValue(assemblyDs.Rows[i], "Version", version);
					}
				}

			}
			catch(Exception ex)
			{
				// Only socket errors are reported, as a warning; other exceptions are swallowed,
				// and the method returns whatever data set was assigned, which is null if the
				// query itself failed.
				if(ex is SocketException)
					AlfaGui.ShowWarning(AlfaCore.Tr.Translate("The assemblies could not be retrieved from the Briritor server. The connection might be down."));
			}
			return assemblyDs;
		}
	}
}
