/*
 * Design-menu scripts that scan the model's classes and view definitions and write what they find
 * to the design manager's trace log. One further script applies selector values read from a
 * spreadsheet. Each public method runs on its own as a separate menu script, reads from
 * Cntx.ModelSource and shares no state with the others. The first three methods only log. The
 * spreadsheet script sets SelectedClass on controls and buttons, marks each edited definition as
 * changed through the view manager, and saves once at the end.
 */
using System;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanMigration
{
	/// <summary>
	/// Executable scripts.
	/// 
	/// Mark class attribute with:
	/// [AlfaClass("ScriptHandler")] and any of the following methods to launch the script from the mdAlfaDesign menu.
	/// [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	/// [AlfaMethod("ScriptHandler","OnTestDesignScript")]
	/// </summary>
	[AlfaClass("ScriptHandler")]
	public class Utilities : AlfaExecutable
	{

		/// <summary>
		/// For each integrity entry of each class, this resolves the class that the entry names,
		/// which can differ from the outer class. It logs each listed property of reference type,
		/// labelled with the outer class's name. Entries whose class or property cannot be resolved
		/// are skipped.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void Test(AlfaMMDesignHelper aHelper)
		{
			foreach (AlfaClass aClass in Cntx.ModelSource.Classes)
			{
				foreach (IntegrityInfo integrityInfo in aClass.IntegrityInfo)
				{
					AlfaClass currentClass = Cntx.FindClassByName(integrityInfo.ClassName);
					if (currentClass == null)
						continue;

					foreach (string attributeName in integrityInfo.PropNames)
					{
						AlfaProperty attribute = currentClass.GetProperty(attributeName);
						if(attribute == null || attribute.Type != AlfaValueType.Reference)
							continue;

						aHelper.DesignManager.Tracer.LogWriter.WriteInfo("Class: " + aClass.Name + " Prop: " + attribute.Name);
					}
				}
			}
		}

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void FindCockpitsWithFlowPanelInFlowPanel(AlfaMMDesignHelper aHelper)
		{

			foreach (AlfaObjectViewDef objectView in Cntx.ModelSource.ViewManager.ObjectViews)
			{
				foreach (AlfaObjectCockpitDef objectCockpitDef in objectView.Cockpits)
				{
					// Cockpits without a view definition have no controls to scan.
					if (objectCockpitDef.ViewDef == null)
						continue;

					foreach (AlfaControlDef control1 in objectCockpitDef.ViewDef.GetAllControls())
					{
						// Each control returned by GetAllControls is tried as the outer panel, but
						// only its direct Controls are checked as the inner panel.
						if (control1.Type == "FlowPanel")
						{
							foreach (AlfaControlDef control2 in control1.Controls)
							{
								if (control2.Type == "FlowPanel")
								{
									aHelper.DesignManager.Tracer.LogWriter.WriteInfo(
										$"ObjectView '{objectView.Name}' Cockpit '{objectCockpitDef.Name}' " +
										$"FlowPanel '{control1.Name}' " +
										$"FlowPanel '{control2.Name}'");
								}
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Logs presentation buttons whose selector differs from the class's standard selector. It
		/// also logs every edit-view and graphic-view control that has any selector.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void FindSelectorDefs(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager viewManager = Cntx.ModelSource.ViewManager;
			
			foreach (AlfaPresentationDef presentation in viewManager.Presentations)
			{
				foreach (AlfaButton button in presentation.GetAllButtons())
				{
					// Buttons without a selector are never reported.
					if (String.IsNullOrWhiteSpace(button.ObjectSelector))
						continue;

					AlfaClass clsDef = Cntx.FindClassByName(button.ClassName);
					// A button whose class cannot be resolved is always reported, with 'UNDEFINED'
					// as its class, because no expected selector can be built for it.
					if (clsDef == null)
					{
						aHelper.DesignManager.Tracer.LogWriter.WriteInfo(
							$"Presentation Object '{presentation.Name}'\t" +
							$"Button '{button.Name}'\t" +
							$"Class 'UNDEFINED'\t" +
							$"Selector '{button.ObjectSelector}'");
						continue;
					}

					// For example, IDPrefix "WF" gives "StandardSelector:WF_SelectorDef". The
					// string comparison is ordinal and case-sensitive.
					string disctionarySelector = "StandardSelector:" + clsDef.IDPrefix + "_SelectorDef";
					if (button.ObjectSelector != disctionarySelector)
					{
						aHelper.DesignManager.Tracer.LogWriter.WriteInfo(
							$"Presentation Object '{presentation.Name}'\t" +
							$"Button '{button.Name}'\t" +
							$"Class '{clsDef.Name}'\t" +
							$"Selector '{button.ObjectSelector}'");
					}
				}
			}

			// Here no comparison with the standard selector is made; every control with a
			// non-blank selector is listed.
			foreach (AlfaViewDef viewDef in viewManager.EditViews)
			{
				foreach (AlfaControlDef control in viewDef.GetAllControls())
				{
					if (string.IsNullOrWhiteSpace(control.ObjectSelector))
						continue;

					aHelper.DesignManager.Tracer.LogWriter.WriteInfo(
						$"Editors '{viewDef.Name}'\t" +
						$"Control '{control.Name}'\t" +
						$"Selector '{control.ObjectSelector}'");
				}
			}

			foreach (AlfaViewDef viewDef in viewManager.Views)
			{
				foreach (AlfaControlDef control in viewDef.GetAllControls())
				{
					if (string.IsNullOrWhiteSpace(control.ObjectSelector))
						continue;

					aHelper.DesignManager.Tracer.LogWriter.WriteInfo(
						$"Views '{viewDef.Name}'\t" +
						$"Control '{control.Name}'\t" +
						$"Selector '{control.ObjectSelector}'");
				}
			}
		}

		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void AssessmentOfSelectorsPresentationObjectsViews(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager viewManager = Cntx.ModelSource.ViewManager;
			// Reads the sheet with its header on row 1. Column 0 is the view type, 1 the view
			// name, 2 the control or button name and 4 the selector; column 3 is not read.
			string filePath = @"D:\tmp\AssessmentOfSelectorsPresentationObjectsViews_PLAN-20752_190118.xlsx";

			AlfaDataSetExcelReader reader = new AlfaDataSetExcelReader(Cntx.ModelSource, filePath)
			{
				ColHeaderRow = 1
			};
			AlfaDataSet dataSet = reader.ReadXls();


			for (int i = 0; i < dataSet.Count; i++)
			{
				string selector = dataSet.Rows[i].GetString(4);
				if (string.IsNullOrWhiteSpace(selector))
					continue;

				string viewType = dataSet.Rows[i].GetString(0);

				string viewName = dataSet.Rows[i].GetString(1);
				// Names are expected in quoted form. The text after the first apostrophe is kept
				// and trailing apostrophes are trimmed, so "Editor 'Main'" becomes "Main". Rows
				// without an apostrophe are skipped.
				int index = viewName.IndexOf("'");
				if (index == -1)
					continue;
				viewName = viewName.Substring(index +1).TrimEnd('\'');

				string unitName = dataSet.Rows[i].GetString(2);
				index = unitName.IndexOf("'");
				if (index == -1)
					continue;
				unitName = unitName.Substring(index + 1).TrimEnd('\'');

				// Only "Editor", "PO" and "View" rows change anything. Inside the switch, continue
				// moves on to the next row.
				switch (viewType)
				{
					case "Editor":
						{
							AlfaViewDef viewDef = viewManager.GetEditViewDef(viewName);
							if (viewDef == null)
								continue;
							AlfaControlDef controlDef = viewDef.GetAllControls().FindByName(unitName);
							if (controlDef == null)
								continue;
							controlDef.SelectedClass = selector;
							// ChangeObject registers the definition as modified. One definition
							// can be registered several times when several rows target it.
							viewManager.ChangeObject(viewDef);
						}
						break;
					case "PO":
						{
							AlfaPresentationDef presentationDef = viewManager.GetPresentationDef(viewName);
							if (presentationDef == null)
								continue;
							AlfaButton alfaButton = presentationDef.GetAllButtons().FindByName(unitName);
							if (alfaButton == null)
								continue;
							alfaButton.SelectedClass = selector;
							viewManager.ChangeObject(presentationDef);
						}
						break;
					case "View":
						{
							AlfaViewDef viewDef = viewManager.GetGraphicViewDef(viewName);
							if (viewDef == null)
								continue;
							AlfaControlDef controlDef = viewDef.GetAllControls().FindByName(unitName);
							if (controlDef == null)
								continue;
							controlDef.SelectedClass = selector;
							viewManager.ChangeObject(viewDef);
						}
						break;
				}
			}
			// One save covers all rows; an exception on any row means this line is never reached.
			viewManager.SaveIntoDatabase();
		}
	}
}
