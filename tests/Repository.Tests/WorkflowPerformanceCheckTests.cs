using System;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>070 -Check (AlfaWorkflowManager.CheckPerformance) on the local repository.</summary>
	public class WorkflowPerformanceCheckTests
	{
		/// <summary>
		/// A check that finds no running workflow stops collecting e-mails, so the e-mails of a
		/// later step in the process are sent and not collected.
		/// </summary>
		[Fact]
		public void CheckWithoutRunningWorkflowsStopsCollectingEMails()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			try
			{
				ADIF_LogWriter log = new ADIF_LogWriter(ms, new RemoteProcedureCall(), new ADIF_Arguments());
				log.Open();
				ms.Context.LogWriter = log;
				ms.WorkflowManager.CheckPerformance("WF" + Guid.NewGuid().ToString("N"));
				Assert.Contains("0 Notification(s) generated", log.GetLocalLog());
				Assert.False(AlfaWorkflowManager.CollectEMails);
			}
			finally
			{
				ms.Clear();
			}
		}
	}
}
