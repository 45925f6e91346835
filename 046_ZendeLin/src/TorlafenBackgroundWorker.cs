using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using TorlafenCore;
using TorlafenCore.ADIF;
using TorlafenCore.DataWorkbench;
using TorlafenCore.MD3;
using TorlafenCore.WorkflowObjects;
using System.ComponentModel;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace ZendeLin
{
  /// <summary>
  /// Background worker whose progress accumulates instead of being set absolutely.
  /// </summary>
  public class TorlafenBackgroundWorker : BackgroundWorker
  {
    public int CurrentProgess = 0;

    /// <summary>
    /// Adds addPrecentage to the running total and reports the total. For example, 30 then 25
    /// reports 30 and then 55.
    /// </summary>
    public void ReportProgress(string message, int addPrecentage)
    {
      // The total is never reset or clamped here.
      CurrentProgess += addPrecentage;
      base.ReportProgress(CurrentProgess, message);
    }
  }
}
