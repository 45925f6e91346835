/*
 * Rewrites the ID column of a class's stored objects to the form prefix-instance id, either for
 * all stereotypes of the class or for one named stereotype. The remote entry point reads className
 * and stereotype from the call arguments, logs them and passes them to the two-argument Execute.
 * That method checks the class, its Stereotype property and the named stereotype, then runs one
 * UPDATE per selected stereotype inside a single transaction.
 */
using System;  
using System.Collections;  
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{  
	public class SetStereotypeIdJob : AlfaServerExecutable
	{  
		public void Execute(RemoteProcedureCall aRPC) 
		{
			base.BeginExecute(aRPC);
			try 
			{
				base.StartLog();
				StartHartbeat(Tr.Translate("Process is working..."));

				String info = "";
				String clsName = arguments["className"];
				if (!String.IsNullOrEmpty(clsName))
				{					
					info = String.Format(Tr.Translate("Specified Class: {0}."), clsName);
					WriteInfo(info);					
				}
				
				String stereotypeName = arguments["stereotype"];
				if (!String.IsNullOrEmpty(stereotypeName))
				{
					info = String.Format(Tr.Translate("Specified Stereotype: {0}"), stereotypeName); ;
					WriteInfo(info);
				}
				
				// CORE-EXECUTION / PARAMETERS
				Execute(clsName, stereotypeName);
			}
			catch (Exception anException) 
			{
				// Any failure, including the checks below that throw, is written to the job log
				// and not rethrown.
				WriteError(anException);
			}
			finally 
			{
				EndHartbeat();
				base.EndLog();
				EndExecute();
			}
		}


		/// <summary>
		/// Entry point - Set Stereotype ID in objects.
		/// If only the class is specified, all its stereotypes are updated, each with its own ID-Prefix or, if empty, the class's ID-Prefix.
		/// If class && stereotype are specified, only that stereotype is updated.
		/// </summary>		
		public void Execute(String aClassName, String aStereotypeName) 
		{
			// For remote calls, the context's log writer is set to this job.
			if (rpc.IsRemote) 
			{
				Cntx.LogWriter = this;
			}

			// Find source class:
			AlfaClass srcClass = (ms).FindClassByName(aClassName);
			if (srcClass == null)
			{
				throw new AlfaSolutionException(String.Format(SolTr.Translate("The specified class '{0}' was not found."), aClassName));
			}
		
			if (!srcClass.HasStereotypes)
			{
				throw new AlfaSolutionException(String.Format(SolTr.Translate("The specified class '{0}' does not contain stereotypes."), aClassName));
			}

			AlfaProperty prop = srcClass.GetProperty("Stereotype");
			if (prop == null)
			{
				throw new AlfaSolutionException(String.Format(SolTr.Translate("The property 'Stereotype' not found in the specified class '{0}'."), aClassName));
			}

			AlfaStereotype ast = null;
			if (!string.IsNullOrEmpty(aStereotypeName))
			{
				ast = srcClass.Stereotypes.Find(aStereotypeName);
				if (ast == null)
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("The stereotype '{0}' was not found for the class '{1}'."), aStereotypeName, aClassName));
				}
			}


			bool bSuccess = false;
			Cntx.StartTransaction();
			try 
			{				
				foreach(AlfaStereotype finalStereotype in (ArrayList) srcClass.Stereotypes)
				{					
					if (ast == null || finalStereotype == ast)
					{
						// A stereotype's own ID prefix is used when non-empty; otherwise the class
						// prefix is used.
						string newPrefix = !string.IsNullOrEmpty(finalStereotype.IDPrefix) ? finalStereotype.IDPrefix : srcClass.IDPrefix;

						// Single quotes in the prefix and the stereotype name are doubled inside
						// the SQL literals. Example: prefix APP and ALFA_INSTID 42 give ID APP-42
						// on rows whose Stereotype column holds that stereotype's name.
						String sql = $"UPDATE {srcClass.DBTableName} SET ID = CONCAT('{newPrefix?.Replace("'", "''")}-', ALFA_INSTID) WHERE {srcClass.DBFieldName(prop)} = N'{finalStereotype.Name?.Replace("'", "''")}'";
						AlfaNativeSql drabedex = new AlfaNativeSql(sql);
						drabedex.ExecutionType = AQLExecutionType.DBMS;
						Cntx.ModelSource.ExecuteCommandSql(drabedex);
					}
				}
				// Set only after every UPDATE has run, so EndTransaction receives false if any of
				// them throws.
				bSuccess = true;
			}
			finally 
			{
				Cntx.EndTransaction(bSuccess);
			}
			
		}
	}
}
