using System;
using QuanoLix;
using System.IO;
using HtmlAgilityPack;

namespace AlfaCore
{
	/// <summary>
	/// Wraps an optional solution plugin reached through reflection; each call becomes a no-op when
	/// no usable instance was created.
	/// </summary>
	public class SolutionHandler
	{
		private AlfaModelSource ms;
		private Type asmClass;
		private object executable = null;

		public SolutionHandler(AlfaModelSource aMS)
		{
			ms = aMS;

			// return since no handler has been specified
			string sHandlerAssembly = ms.EnvOptions.SolutionHandlerAssembly;
			string sHandlerClass = ms.EnvOptions.SolutionHandlerClass;
			// Both the assembly and class name must be set; either one empty disables the handler.
			if ((sHandlerAssembly == "") || (sHandlerClass == ""))
				return;

			// try to get the handler class from the assembly
			try
			{
				asmClass = aMS.AssemblyManager.GetClass(sHandlerAssembly, sHandlerClass);
				if (asmClass == null)
					return;
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
				return;
			}

			// get an instance of the handler
			try
			{
				executable = asmClass.InvokeMember(string.Empty, System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Instance |
					System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, null, null);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
				asmClass = null;
				executable = null;
				return;
			}

			if (executable == null)
			{
				asmClass = null;
				return;
			}

			// getting the SetContext method
			System.Reflection.MethodInfo mi = executable.GetType().GetMethod("SetContext", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			// A handler without a SetContext method is dropped completely, so later calls do
			// nothing.
			if (mi == null)
			{
				asmClass = null;
				executable = null;
				return;
			}

			// calling the SetContext
			try
			{
				// If SetContext throws, the error is logged at debug level and the handler is
				// discarded.
				mi.Invoke(executable, new object[] { ms.Context });
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
				asmClass = null;
				executable = null;
			}
		}

		public string CreatePersonalInfoHtmlFile(AlfaReference aUserRef)
		{
			// return if there is no handler...
			if (executable == null)
				return "";
			// getting the CreatePersonalInfoHtmlFile method
			System.Reflection.MethodInfo mi = asmClass.GetMethod("CreatePersonalInfoHtmlFile");
			if (mi == null)
				return "";
			// calling the CreatePersonalInfoHtmlFile
			string sContent = (string)mi.Invoke(executable, new object[] { aUserRef });
			// An empty result or a solution without a PersonalInfoGuid yields "" and writes no
			// file.
			if (string.IsNullOrEmpty(sContent))
				return "";
			string sPersonalInfoGuid = ms.Solution.PersonalInfoGuid;
			if (string.IsNullOrEmpty(sPersonalInfoGuid))
				return "";
			string sFilePath = "";
			if (AlfaRunTimeEnv.AlfaMode != AlfaMode.WebService)
				sFilePath = AlfaRunTimeEnv.PhysicalSolutionGuideDir;
			else
			{
				sFilePath = AlfaRunTimeEnv.TmpPhysicalPath;
				// only add structures in WS mode
				// (on client side, the PhysicalSolutionGuideDir is already in the path)
				sFilePath += @"SOLUTION_GUIDE\";
			}
			sFilePath += sPersonalInfoGuid + ".html";
			FileInfo fi = new FileInfo(sFilePath);
			// An existing file of the same name is replaced.
			if (fi.Exists)
				fi.Delete();
			// storing the file in the server
			StreamWriter writer = null;
			try
			{
				writer = fi.CreateText();
				writer.Write(sContent);
				writer.Flush();
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
			// Returns the full path of the written file, or "" when nothing was written.
			return sFilePath;
		}

		public void InitPersonalInfo(GPPersonalInfoTopic aTopic, AlfaReference aUserRef)
		{
			// return if there is no handler...
			if (executable == null)
				return;
			// getting the InitPersonalInfo method
			System.Reflection.MethodInfo mi = asmClass.GetMethod("InitPersonalInfo");
			if (mi == null)
				return;
			// calling the InitPersonalInfo
			mi.Invoke(executable, new object[] { aUserRef, aTopic });
		}

		public void GetPersonalInfoControls(Object aPresObject, AlfaControlDefArray controls)
		{
			// return if there is no handler...
			if (executable == null)
				return;
			// getting the GetPersonalInfoControls method
			System.Reflection.MethodInfo mi = asmClass.GetMethod("GetPersonalInfoControls");
			if (mi == null)
				return;
			// calling the GetPersonalInfoControls
			mi.Invoke(executable, new object[] { aPresObject, controls });
		}

		public QuanoLix.PersonalInfoControlData GetPersonalInfoStrings(Object aView, bool bAssigments, bool bWorkflows, bool bWizardValidations, bool bCollaborations, bool bTeamsMeetings)
		{
			QuanoLix.PersonalInfoControlData ret = new QuanoLix.PersonalInfoControlData();

			// return if there is no handler...
			if (executable == null)
				return ret;
			// getting the GetPersonalInfoStrings method
			System.Reflection.MethodInfo mi = asmClass.GetMethod("GetPersonalInfoStrings");
			if (mi == null)
				return ret;
			// calling the GetPersonalInfoStrings
			object[] parameters = new object[7];
			parameters[0] = aView;
			// filters:
			parameters[1] = bAssigments;
			parameters[2] = bWorkflows;
			parameters[3] = bWizardValidations;
			parameters[4] = bCollaborations;
			parameters[5] = bTeamsMeetings;
			// result
			parameters[6] = ret;
			mi.Invoke(executable, parameters);

			ret = (QuanoLix.PersonalInfoControlData)parameters[6];

			return ret;
		}

		public void GetSolutionQueries(QueryInfoObjectArray anArray)
		{
			// return if there is no handler...
			if (executable == null)
				return;
			// getting the GetSolutionQueries method
			System.Reflection.MethodInfo mi = asmClass.GetMethod("GetSolutionQueries");
			if (mi == null)
				return;
			// calling the GetSolutionQueries
			mi.Invoke(executable, new object[] { anArray });
		}
	}
}
