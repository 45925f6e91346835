/*
 * Renames every button captioned "Submit" (in any letter case) to "Update". It covers each view,
 * each selector's own view and class-entry views, and each report's view. Each change marks the
 * owning view, selector or report as changed on its manager. Each manager saves once, after its
 * loop.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System;

namespace ITPlan.Scripts
{
	[AlfaClass("ScriptHandler")]
	public class Migration_Views : AlfaExecutable
	{
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void RenameSubmitBotton(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager viewManager = Cntx.ModelSource.ViewManager;

			foreach (AlfaViewDef viewDef in viewManager.Views)
			{
				foreach (AlfaControlDef controlDef in viewDef.GetAllControls())
				{
					if (controlDef.Type == "Button" && controlDef.Caption.Equals("Submit", StringComparison.InvariantCultureIgnoreCase))
					{
						controlDef.Caption = "Update";
						// Runs once per matching button, so a view with several Submit buttons is
						// marked changed several times.
						viewManager.ChangeObject(viewDef);
					}
				}
			}

			foreach (var selector in viewManager.Selectors)
			{
				var viewDef = selector.ViewDef;
				if (viewDef != null)
				{
					foreach (AlfaControlDef controlDef in viewDef.GetAllControls())
					{
						if (controlDef.Type == "Button" && controlDef.Caption.Equals("Submit", StringComparison.InvariantCultureIgnoreCase))
						{
							controlDef.Caption = "Update";
							// Marks the selector rather than its view as changed, the same as for
							// class-entry views below.
							viewManager.ChangeObject(selector);
						}
					}
				}

				foreach (AlfaSelectorClassEntry entry in selector.ClassEntries)
				{
					// Reuses the variable that held the selector's own view.
					viewDef = entry.ViewDef;
					if (viewDef != null)
					{
						foreach (AlfaControlDef controlDef in viewDef.GetAllControls())
						{
							if (controlDef.Type == "Button" && controlDef.Caption.Equals("Submit", StringComparison.InvariantCultureIgnoreCase))
							{
								controlDef.Caption = "Update";
								viewManager.ChangeObject(selector);
							}
						}
					}
				}
			}
			// Saves the view and selector changes before the reports are processed.
			viewManager.SaveIntoDatabase();

			AlfaReportManager reportManager = Cntx.ModelSource.ReportManager;
			foreach (AlfaReport report in reportManager.Reports)
			{
				AlfaViewDef viewDef = report.ViewDef;
				if (viewDef != null)
				{
					foreach (AlfaControlDef controlDef in viewDef.GetAllControls())
					{
						if (controlDef.Type == "Button" && controlDef.Caption.Equals("Submit", StringComparison.InvariantCultureIgnoreCase))
						{
							controlDef.Caption = "Update";
							reportManager.ChangeObject(report);
						}
					}
				}
			}
			reportManager.SaveIntoDatabase();
		}
		
	}
}
