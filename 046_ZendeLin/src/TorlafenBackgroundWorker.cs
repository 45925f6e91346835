/*
 * Extends BackgroundWorker with a running progress total: each ReportProgress call adds a
 * percentage step to CurrentProgess and reports the new total with a message.
 */
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using AlfaCore;
using AlfaCore.ADIF;
using AlfaCore.DataWorkbench;
using System.ComponentModel;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace ZendeLin
{
  public class AlfaBackgroundWorker : BackgroundWorker
  {
    public int CurrentProgess = 0;

    public void ReportProgress(string message, int addPrecentage)
    {
      CurrentProgess += addPrecentage;
      base.ReportProgress(CurrentProgess, message);
    }
  }
}
