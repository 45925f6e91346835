/* AlfaScriptC#*******************************************************/
// Start of User Code Header - Do not edit below comment!  ALFA:Z85AiAp9Ts0ZxrKFcSFr/Q
// Created by ITPlanScript at 20.06.2024 12:03:10
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using ObdaLix;

[AlfaClass("ScriptHandler")]
public class TestScripts : AlfaExecutable
{
	#region SomeTestScripts

	public void CreateTestAppObjects()
	{
		bool ok = false;

		Cntx.StartTransaction();
		try 
		{
			// Do not edit code before the SEMI-Colon! ALFA:Q4Wi45ESu0inv9u4ZuqXew
			AlfaInstArray instArray1 = new AlfaInstArray();
			AlfaInstArray instArray2 = new AlfaInstArray();
			int c1 = 30;
			int c2 = 50;

			for (int i = 0; i < c1; i++) 
			{
				AlfaInstance inst1 = Cntx.CreateInstance("Application");

					
				inst1.PutValue("Name", "APP 1L_" + i.ToString());
				inst1.PutValue("Version", "1");
				inst1.PutValue("StartDate", DateTime.Today);
				inst1.PutValue("EndDate", DateTime.Today.AddYears( 1 ));
				instArray1.Add( inst1);
			}

			for (int i = 0; i < c1*c2; i++) 
			{
				AlfaInstance inst2 = Cntx.CreateInstance("Application");

					
				inst2.PutValue("Name", "XXX APP 2L_" + i.ToString());
				inst2.PutValue("Version", "1");
				inst2.PutValue("StartDate", DateTime.Today);
				inst2.PutValue("EndDate", DateTime.Today.AddYears( 1 ));
				instArray2.Add( inst2);
			}

			for (int i = 0; i < c1; i++) //to 1-st level
			{
				AlfaInstance inst1 = instArray1[i];
				string n1 = Cntx.GetStrValue(inst1, "Name");

				for (int j = i*c2; j < (i+1)*c2; j++)
				{
					AlfaInstance inst2 = instArray2[j];
					string n2 = Cntx.GetStrValue(inst2, "Name");

					AlfaInstance infoFlow = Cntx.CreateInstance("InformationFlow");

					
					infoFlow.PutValue("Name", n1 + " -> " + n2);
					infoFlow.PutValue("Version", "1");
					infoFlow.PutValue("StartDate", DateTime.Today);	
					infoFlow.PutValue("EndDate", DateTime.Today.AddYears( 1 ));
					infoFlow.PutValue("From", inst1.Reference);
					infoFlow.PutValue("FromOwner", inst1.Reference);
					infoFlow.PutValue("To", inst2.Reference);
					infoFlow.PutValue("ToOwner", inst2.Reference);
				}
			}

			Random r = new Random();

			for (int j = 0; j < instArray2.Count; j++)
			{
				AlfaInstance inst2 = instArray2[j];
				string n2 = Cntx.GetStrValue(inst2, "Name");
				for (int i = 0; i < 5; i++)
				{
					int k = r.Next(instArray2.Count);
					AlfaInstance inst3 = instArray2[k];
					string n3 = Cntx.GetStrValue(inst3, "Name");


					AlfaInstance infoFlow = Cntx.CreateInstance("InformationFlow");

					
					infoFlow.PutValue("Name", n2 + " -> " + n3);
					infoFlow.PutValue("Version", "1");
					infoFlow.PutValue("StartDate", DateTime.Today);	
					infoFlow.PutValue("EndDate", DateTime.Today.AddYears( 1 ));
					infoFlow.PutValue("From", inst2.Reference);
					infoFlow.PutValue("FromOwner", inst2.Reference);
					infoFlow.PutValue("To", inst3.Reference);
					infoFlow.PutValue("ToOwner", inst3.Reference);
				}
			}
			ok = true;

		}
		finally
		{
			Cntx.EndTransaction(ok);
		}
	}

	public void ScanApplicationDiagrams()
	{
		AlfaStrArray diagrams = new AlfaStrArray("ApplicationDiagram,CustomApplicationDiagram,DomainApplicationDiagram,FWG_NavigationDiagram,MigrationDiagram,SolutionApplicationDiagram", ',');
		StringBuilder totalSb = new StringBuilder();
		StringBuilder groupSb = new StringBuilder();

		for (int k = 0; k < diagrams.Count;k++ )
		{
			string diagClass = diagrams[k];

			AlfaSql sql = new AlfaSql(diagClass, "MASTEROBJECT", "NAME");
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			
			StringBuilder sbNormal = new StringBuilder();
			StringBuilder sbShort = new StringBuilder();
			StringBuilder sbGarbage = new StringBuilder();


			int appCount = 0, shortAppCount = 0, garbCount = 0, shortItemsAppCount = 0;

			for (int i = 0; i < ds.Count ;i++ )
			{
				AlfaReference diagRef = ds[i].Reference;
				AlfaReference masterRef = ds.GetReference(i, "MASTEROBJECT");

				AlfaDiagram diag = Cntx.ModelSource.DiagramManager.LoadRuntimeDiagram(diagRef, Cntx.ModelSource);
				
				int ac = 0;
				int shortc = 0;

				for (int j = 0; j < diag.Objects.Count; j++)
				{
					AlfaDiagramObject diagObj = diag.Objects[j];
					if (diagObj is AlfaDiagramUserItem)
					{
						AlfaDiagramUserItem appItem = (AlfaDiagramUserItem)diagObj;
						if (appItem.ItemSource == "ApplicationItem:Application" ||
							appItem.ItemSource == "ApplicationItem:ApplicationCRUD")
						{
							ac++;

							if (appItem.Box.Height < 13)
							{
								shortc++;
							}
						}
					}
				}

				bool isGarbage = false;
				string masterName = "";
				string className = "";

				if (!masterRef.IsEmpty)
				{
					AlfaInstance master = Cntx.GetInstance(masterRef);

					if (master != null)
					{
						masterName = master.GetStrValue("Name").ToString();

						if (shortc > 0)
						{
							shortAppCount++;
							shortItemsAppCount += shortc;
						}

						if (ac > 0)
						{
							appCount++;
						}
					}
					else
					{
						masterName = "NOT FOUND REF " + masterRef.ToString();
						garbCount++;
						isGarbage = true;

					}

					className = Cntx.ModelSource.GetClassAndStereotypeName(masterRef);
				}

				string line = String.Format("Master:{0} of class {1}({2}): {3} small apps from {4}"
					, masterName
					, className	
					, diag.Name
					, shortc
					, ac
					);

				if (isGarbage)
				{
					sbGarbage.AppendLine(line);
				}
				else if(shortc > 0)
				{
					sbShort.AppendLine(line);
				}
				else
				{
					sbNormal.AppendLine(line);
				}

				diag.Dispose();
			}

			string summary = String.Format("ALL {0}, with small APP {2}(All Small APP Items {3}), with APP {1}, Garbage {4} "
				, ds.Count
				, appCount
				, shortAppCount 
				, shortItemsAppCount
				, garbCount
				);

			totalSb.AppendLine(diagClass);
			totalSb.AppendLine(summary);
			totalSb.AppendLine("");

			groupSb.AppendLine(diagClass);
			groupSb.AppendLine(summary);
			groupSb.AppendLine("");

			groupSb.AppendLine("With small Applications ( height < 13mm )");
			groupSb.AppendLine(new String('-', 60));
			groupSb.AppendLine(sbShort.ToString());
			groupSb.AppendLine("");
			groupSb.AppendLine("Other with application items");
			groupSb.AppendLine(new String('-', 60));
			groupSb.AppendLine(sbNormal.ToString());
			groupSb.AppendLine("");
			groupSb.AppendLine("Garbage");
			groupSb.AppendLine(new String('-', 60));
			groupSb.AppendLine(sbGarbage.ToString());
		}

		Console.WriteLine(totalSb.ToString());
		Console.WriteLine(groupSb.ToString());
	}

	public void Test1()
	{
		AlfaViewManager views = Cntx.ModelSource.ViewManager;

		StringBuilder sb = new StringBuilder();

		AlfaDiagramManager dm = Cntx.ModelSource.DiagramManager;

		for (int i = 0; i < dm.DiagramDefs.Count; i++)
		{
			AlfaDiagramDescription dstDef = dm.DiagramDefs[i];

			foreach (AlfaConnectionDescription conn in dstDef.Connections)
			{
				if (conn.Isolated && conn.LinkClass == "")
				{
					string line = String.Format("{0}\t\t{1}\t\t{2}", dstDef.Name, conn.ShowName, "No Class");
					sb.AppendLine(line);
				}
			}

		}

	}

	#endregion SomeTestScripts

	#region TestProjects
	[AlfaMethod("ScriptHandler", "OnExecuteScript")]
	public void TestProjectXML() 
	{

		ITPlanSolution.ProjectManager manager = new ITPlanSolution.ProjectManager(Cntx);
		manager.Init();

		StringWriter sw1 = new StringWriter();
		AlfaXmlWriter xWriter1 = new AlfaXmlWriter(sw1);
		xWriter1.WriteStartDocument();
		manager.WriteXml(xWriter1);
		xWriter1.WriteEndDocument();
		xWriter1.Flush();

		string res = sw1.ToString();
	}
	#endregion TestProjects

	public void ScanReports()
	{
		AlfaModelSource ms = Cntx.ModelSource;

		StringBuilder sb = new StringBuilder();

		foreach (AlfaReport r in ms.ReportManager.Reports)
		{
			if (r.ViewDef == null) continue;

			AlfaControlDefArray buttons = r.ViewDef.GetControlsByType("Button");

			if (buttons.Count == 0) continue;

			AlfaControlDefArray submits = new AlfaControlDefArray();
			foreach (AlfaControlDef button in buttons)
			{
				if (button.Submit && button.SubType == "")
				{
					submits.Add(button);
				}
			}

			if (submits.Count == 0) continue;

			if (submits.Count == 1)
			{
				AlfaMethod ev = submits[0].Methods.FindByType("OnButtonClick");

				if (ev == null)
				{
					sb.AppendLine(String.Format("{0}\t\t{1}\t\t{2}", r.Name, r.Type, "No Method"));
				}
			}
			else
			{
				sb.AppendLine(String.Format("{0}\t\t{1}\t\t{2}", r.Name, r.Type, "Buttons: " + submits.Count.ToString()));
			}
		}

	}

	public void ScanClassBackReferences()
	{
		AlfaModelSource ms = Cntx.ModelSource;

		StringBuilder sb = new StringBuilder();

		Dictionary<string, string> mutualRels = new Dictionary<string, string>();
		AlfaStrArray garbage = new AlfaStrArray();

		foreach (AlfaClass cls in ms.Classes)
		{
			if (!cls.HasTable) continue;

			foreach (AlfaProperty p in cls.Properties)
			{
				if (p.Type != AlfaValueType.Reference && p.Type != AlfaValueType.ReferenceArray) continue;

				if (p.TypeInfo.Count == 0)
				{
					sb.AppendLine(String.Format("No Reference Class:\t\tClass:{0}\t\tProperty:{1} Type info is empty"
						, cls.Name
						, p.Name));
				}

				foreach (string t in p.TypeInfo)
				{
					if (ms.FindClassByName(t) == null)
					{
						sb.AppendLine(String.Format("Unknown Reference Class\t\tClass:{0}\t\tProperty:{1} Type info unknown class {2}"
							, cls.Name
							, p.Name
							, t));
					}
				}
				if (p.BackReference != "")
				{
					foreach (string t in p.TypeInfo)
					{
						AlfaClass rcls = ms.FindClassByName(t);

						if (rcls == null) continue;

						AlfaProperty rp = rcls.GetProperty(p.BackReference);

						if (rp != null)
						{
							string cc = "1 : 1";

							switch (p.Type)
							{
								case AlfaValueType.Reference:
									if (rp.Type == AlfaValueType.ReferenceArray) cc = "1 : N";
									break;
								case AlfaValueType.ReferenceArray:
									if (rp.Type == AlfaValueType.ReferenceArray)
										cc = "N : M";
									else cc = "N : 1";
									break;
							}

							string src = String.Format("{0}:{1}:{2}:{3}", rcls.Name, rp.Name, cls.Name, p.Name);



							string oppositeSrc;


							if (!mutualRels.TryGetValue(src, out oppositeSrc))
							{
								oppositeSrc = src;
								src = String.Format("{0}:{1}:{2}:{3}", cls.Name, p.Name, rcls.Name, rp.Name);
								
								mutualRels[src] = oppositeSrc;

								sb.AppendLine(String.Format("BackReference :\t\tClass:{0}\t\tProperty:{1} Type info class {2} contains property {3} ({4})"
									, cls.Name
									, p.Name
									, t
									, p.BackReference
									, cc));
							}
							else
							{
								garbage.Add(oppositeSrc);
							}
						}

					}
				}
			}
		}

		sb.AppendLine("");
		sb.AppendLine("Found and skipped");
		sb.AppendLine(garbage.ToText());

	}

	public void ScanClassIDPrefix()
	{
		AlfaModelSource ms = Cntx.ModelSource;

		StringBuilder sb = new StringBuilder();

		Hashtable prefixTable = new Hashtable();

		foreach (AlfaClass cls in ms.Classes)
		{
			if (!cls.HasTable || string.IsNullOrEmpty(cls.IDPrefix)) continue;

			if (prefixTable.ContainsKey(cls.IDPrefix))
			{
				sb.AppendLine(String.Format("Prefix:{0}\t\tClass:{1} Prefix already exists"
					, cls.IDPrefix
					, cls.Name));
			}
			else
			{
				prefixTable.Add(cls.IDPrefix, cls.Name);
			}
		}

		ArrayList arr = new ArrayList();
		foreach (string key in prefixTable.Keys)
		{
			arr.Add(key);
		}

		var sortedList =
			from fruit in arr.Cast<string>()
			orderby fruit ascending
			select fruit;

		foreach (string key in sortedList)
		{
			sb.AppendLine(String.Format("{0}\t\t{1}", key, prefixTable[key]));
		}

	}

	public void ScanPOAndReports()
	{
		AlfaModelSource ms = Cntx.ModelSource;

		StringBuilder sb = new StringBuilder();

		Hashtable presentations = new Hashtable();
		foreach (AlfaPresentationDef p in ms.ViewManager.Presentations)
		{
			if (p.Name.Contains(' '))
			{
				presentations[p.Name] = p.Name;
				sb.AppendLine(String.Format("Presentation Object {0} contains whitespace", p.Name));
			}
			try
			{
				MMDesignUtils.CheckName(p.Name);

			}
			catch (Exception ex)
			{
				presentations[p.Name] = p.Name;
				sb.AppendLine(String.Format("Presentation Object {0} is invalid: {1}", p.Name, ex.Message));
			}
		}

		sb.AppendLine("\r\n\r\nReports\r\n\r\n");
		foreach (AlfaReport r in ms.ReportManager.Reports)
		{
			if (r.ViewDef == null) continue;

			AlfaControlDefArray presentationB = r.ViewDef.GetControlsByType("Presentation");

			if (presentationB.Count == 0) continue;

			AlfaControlDefArray presentationC = new AlfaControlDefArray();
			foreach (AlfaControlDef button in presentationB)
			{
				if (presentations.ContainsKey(button.Source))
				{
					sb.AppendLine(String.Format("{0}\t\t{1}\t\t{2}", r.Name, r.Type, button.Source));
				}

			}

		}

	}
}
