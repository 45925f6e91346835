using System.IO;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class BPELProject
	{
		AlfaReference reference = AlfaReference.Empty;
		/// <summary>
		/// The project name and base directory are fixed fields, so every instance writes to the
		/// same folder.
		/// </summary>
		string name = "BPELProject13";
		string dir = "d://oracle";
		private IAlfaContext Cntx;
		public BPELProject(IAlfaContext aCntx, AlfaReference bpelRef)
		{
			this.Cntx = aCntx;
			this.reference = bpelRef;
		}

		/// <summary>
		/// Called for the new object
		/// </summary>
		public void CreateProject()
		{
			// Each directory is created only when missing, so running this again reuses existing
			// folders.
			string projectDir = Path.Combine(dir, name);
			if(!Directory.Exists(projectDir))
			{
				Directory.CreateDirectory(projectDir);
			}

			string bpelDir = Path.Combine(projectDir, "bpel");
			if(!Directory.Exists(bpelDir))
			{
				Directory.CreateDirectory(bpelDir);
			}

			string outputDir = Path.Combine(projectDir, "output");
			if(!Directory.Exists(outputDir))
			{
				Directory.CreateDirectory(outputDir);
			}

			// Every file is opened and closed with no content except the project file, which this
			// method never calls; files that already exist may be replaced by empty ones.
			this.CreateBPELFile(bpelDir);
			this.CreateBPELXml(bpelDir);
			this.CreateWSDL(outputDir);

		}

		/// <summary>
		/// Create .prj file in current directory
		/// </summary>
		/// <param name="prjDir">current directory</param>
		private void CreateProjectFile(string prjDir)
		{
			AlfaXmlWriter writer = null;
			try
			{
				writer = new AlfaXmlWriter(Path.Combine(prjDir, this.name + ".prj"), System.Text.Encoding.UTF8);
				writer.WriteStartDocument();
				// The element is written with its prefix, local name and namespace.
				writer.WriteStartElement("jpr", "project", "http://xmlns.oracle.com/ide/project");
				
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
			}
			finally
			{
				// Closing in finally releases the file even when writing fails.
				if (writer != null)
					writer.Close();
			}
				
		}

		/// <summary>
		/// Create bpel.xml file in current directory
		/// </summary>
		/// <param name="bpelDir">current directory</param>
		private void CreateBPELXml(string bpelDir)
		{
			AlfaXmlWriter writer = null;
			try
			{
				writer = new AlfaXmlWriter(Path.Combine(bpelDir, "bpel.xml"), System.Text.Encoding.UTF8);
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
				
		}

		/// <summary>
		/// Create .bpel file in current directory
		/// </summary>
		/// <param name="bpelDir">current directory</param>
		private void CreateBPELFile(string bpelDir)
		{
			AlfaXmlWriter writer = null;
			try
			{
				writer = new AlfaXmlWriter(Path.Combine(bpelDir, this.name + ".bpel"), System.Text.Encoding.UTF8);
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
				
		}

		/// <summary>
		/// Create wsdl file in output directory
		/// </summary>
		/// <param name="outputDir">output directory</param>
		private void CreateWSDL(string outputDir)
		{
			AlfaXmlWriter writer = null;
			try
			{
				// The WSDL goes into an output/bpel subfolder, created here because CreateProject
				// makes only output.
				string wsdlDir = Path.Combine(outputDir, "bpel");
				if(!Directory.Exists(wsdlDir))
					Directory.CreateDirectory(wsdlDir);

				writer = new AlfaXmlWriter(Path.Combine(wsdlDir, this.name + ".wsdl"), System.Text.Encoding.UTF8);
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
				
		}


	}
}
