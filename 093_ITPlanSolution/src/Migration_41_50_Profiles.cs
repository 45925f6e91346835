/* AlfaScriptC#*******************************************************/
// Start of User Code Header - Do not edit below comment!  ALFA:z61G9JIKTkW7+6tHP/wN+A
// Created by ITPlanScript at 20.05.2024 21:52:57
using System.IO;
using AlfaCore;
using QuanoLix;
using ZendeLin;

public class Migration_41_50_Profiles : AlfaExecutable
{
	public void ExecuteScript()
	{
		// Do not edit code before the SEMI-Colon! ALFA:K/G2E9VOyY7cTddg3eKR5A
		AlfaViewManager vm = Cntx.ModelSource.ViewManager;

		for (int i = 0; i < vm.XmlObjects.Count; i++)
		{
			AlfaXmlObject def = vm.XmlObjects[i];

			if (def.Group != "ObjectProfiles") continue;

			ObjectProfileDef objectProfileDef = new ObjectProfileDef();

			objectProfileDef.ReadXml(def.XmlDef);

			MemoryStream memoryStream = new MemoryStream(1024);
			AlfaXmlWriter endNodeXmlWriter = new AlfaXmlWriter(memoryStream, System.Text.Encoding.UTF8);

			objectProfileDef.WriteXml(endNodeXmlWriter);

			endNodeXmlWriter.Flush();
			memoryStream.Position = 0;

			StreamReader sr = new StreamReader(memoryStream, System.Text.Encoding.UTF8);

			def.XmlDef = sr.ReadToEnd();
			


			endNodeXmlWriter.Close();


			vm.ChangeObject(def);

		}
	}
}
