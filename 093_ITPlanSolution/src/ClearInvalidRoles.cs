/* AlfaScriptC#*******************************************************/
// Start of User Code Header - Do not edit below comment!  ALFA:Z85AiAp9Ts0ZxrKFcSFr/Q
// Created by ITPlanScript at 19.07.2024 11:06:37
using System;
using System.Text;
using AlfaCore;
using QuanoLix;

public class ClearInvalidRoles : AlfaExecutable
{
	public void ExecuteScript()
	{
		AlfaSql roleSql = new AlfaSql("Role", "Object");
		AlfaDataSet ds = Cntx.GetDataSet(roleSql);

		int rCount = 0;

		//clear Distribution.Role with deleted Objects
		for (int i = 0; i < ds.Count; i++)
		{
			AlfaReference objRef = ds.GetReference(i, "Object");

			if (objRef.IsEmpty) continue;

			AlfaInstance inst = Cntx.ModelSource.GetInstance(objRef);

			if (inst == null)
			{

				//delete role 
				AlfaDeleteSql deleteSql = new AlfaDeleteSql("Role");
				deleteSql.Where = "REFSTR = '" + Convert.ToString(ds[i].Reference).Replace("'", "''") + "'";
				Cntx.ModelSource.ExecuteCommandSqlDirect(deleteSql);
				rCount++;
			}
		}
	}

	public void AddModelRelation()
	{
		AlfaSql sql = null;
		AlfaDataSet ds = null;
		int relCount = 0;
		string sMsg = "";
		bool ok = false;
		string cls = "";

		ok = false;
		
		Cntx.StartTransaction();
		try 
		{
			cls = "BusinessModuleAsset";
			sql = new AlfaSql(cls, "Owner,Model");
			ds = Cntx.GetDataSet(sql);

			relCount = 0;
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference model =	ds.GetReference(i, "Model");
				
				if (!model.IsEmpty) continue;

				AlfaReference ownerRef = ds.GetReference(i, "Owner");

				if (ownerRef.IsEmpty) continue;
				
				model = Cntx.GetRefValue(ownerRef, "Model");

				if (model.IsEmpty) continue;

				Cntx.AddRelation(ds[i].Reference, "Model", model);

				relCount++;
			}

			sMsg += String.Format("{0}: {1} from {2} model relations added", cls, relCount, ds.Count);
			sMsg += "\r\n";
			ok = true;
			

		}
		catch (Exception ex)
		{
			sMsg += String.Format("{0}: Exception {1}", cls, ex.Message);
			sMsg += "\r\n";
		}
		finally
		{
			Cntx.EndTransaction(ok);
		}

		ok = false;

		Cntx.StartTransaction();
		try 
		{
			cls = "BusinessModulePeople";
			sql = new AlfaSql(cls, "Owner,Model");
			ds = Cntx.GetDataSet(sql);

			relCount = 0;
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference model =	ds.GetReference(i, "Model");
				
				if (!model.IsEmpty) continue;

				AlfaReference ownerRef = ds.GetReference(i, "Owner");

				if (ownerRef.IsEmpty) continue;
				
				model = Cntx.GetRefValue(ownerRef, "Model");

				if (model.IsEmpty) continue;

				Cntx.AddRelation(ds[i].Reference, "Model", model);

				relCount++;
			}

			sMsg += String.Format("{0}: {1} from {2} model relations added", cls, relCount, ds.Count);
			sMsg += "\r\n";
			ok = true;
			

		}
		catch (Exception ex)
		{
			sMsg += String.Format("{0}: Exception {1}", cls, ex.Message);
			sMsg += "\r\n";
		}
		finally
		{
			Cntx.EndTransaction(ok);
		}

		ok = false;

		Cntx.StartTransaction();
		try 
		{
			cls = "BusinessModuleTechnology";
			sql = new AlfaSql(cls, "Owner,Model");
			ds = Cntx.GetDataSet(sql);

			relCount = 0;
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference model =	ds.GetReference(i, "Model");
				
				if (!model.IsEmpty) continue;

				AlfaReference ownerRef = ds.GetReference(i, "Owner");

				if (ownerRef.IsEmpty) continue;
				
				model = Cntx.GetRefValue(ownerRef, "Model");

				if (model.IsEmpty) continue;

				Cntx.AddRelation(ds[i].Reference, "Model", model);

				relCount++;
			}

			sMsg += String.Format("{0}: {1} from {2} model relations added", cls, relCount, ds.Count);
			sMsg += "\r\n";
			ok = true;
			

		}
		catch (Exception ex)
		{
			sMsg += String.Format("{0}: Exception {1}", cls, ex.Message);
			sMsg += "\r\n";
		}
		finally
		{
			Cntx.EndTransaction(ok);
		}

		ok = false;

		Cntx.StartTransaction();
		try 
		{
			cls = "BusinessModuleService";
			sql = new AlfaSql(cls, "Offeror,Requester,Model");
			ds = Cntx.GetDataSet(sql);

			relCount = 0;
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference model =	ds.GetReference(i, "Model");
				
				if (!model.IsEmpty) continue;

				AlfaReference ownerRef = ds.GetReference(i, "Offeror");

				if (ownerRef.IsEmpty)
				{
					ownerRef = ds.GetReference(i, "Requester");
				}

				if (ownerRef.IsEmpty) continue;
				
				model = Cntx.GetRefValue(ownerRef, "Model");

				if (model.IsEmpty) continue;

				Cntx.AddRelation(ds[i].Reference, "Model", model);

				relCount++;
			}

			sMsg += String.Format("{0}: {1} from {2} model relations added", cls, relCount, ds.Count);
			sMsg += "\r\n";
			ok = true;
			

		}
		catch (Exception ex)
		{
			sMsg += String.Format("{0}: Exception {1}", cls, ex.Message);
			sMsg += "\r\n";
		}
		finally
		{
			Cntx.EndTransaction(ok);
		}

		ok = false;

		Cntx.StartTransaction();
		try 
		{
			cls = "BusinessModuleConnection";
			sql = new AlfaSql(cls, "From,To,Model");
			ds = Cntx.GetDataSet(sql);

			relCount = 0;
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference model =	ds.GetReference(i, "Model");
				
				if (!model.IsEmpty) continue;

				AlfaReference ownerRef = ds.GetReference(i, "From");

				if (ownerRef.IsEmpty)
				{
					ownerRef = ds.GetReference(i, "To");
				}

				if (ownerRef.IsEmpty) continue;
				
				model = Cntx.GetRefValue(ownerRef, "Model");

				if (model.IsEmpty) continue;

				Cntx.AddRelation(ds[i].Reference, "Model", model);

				relCount++;
			}

			sMsg += String.Format("{0}: {1} from {2} model relations added", cls, relCount, ds.Count);
			sMsg += "\r\n";
			ok = true;
			

		}
		catch (Exception ex)
		{
			sMsg += String.Format("{0}: Exception {1}", cls, ex.Message);
			sMsg += "\r\n";
		}
		finally
		{
			Cntx.EndTransaction(ok);
		}

		Console.WriteLine(sMsg);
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
}
