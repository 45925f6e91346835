/*
 * Holds a diagram load result: the diagram, error and status messages, and whether to open the
 * work-in-progress form.
 */
using System;
using System.Drawing.Imaging;

using QuanoLix;
using PrideRen;
using AlfaCore;
using ObdaLix;


namespace TelbeVo
{
	public class LoadDiagramInfo
	{
		public AlfaDiagram Diagram = null;
		public string ErrorMessage = "";
		public string StatusMessage = ""; //Work In Progress/etc
		public bool OpenWorkInProgressForm = false;
	}
}
