/*
 * Edits a gallery diagram definition stored as XML in the Presentation/GalleryDiagram control of a
 * custom report view. OnEnterView parses the first such control into reportDef, and
 * OnGetPropertyGridData shows it in the property grid through a descriptor. OnExitView writes the
 * definition back as a string and reports the change when the view closes with a positive result.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo {
	[AlfaClassAttribute("EditorHandler")]
	public class CustomGalleryReportDesigner : WebReportDesignerBase {
		/// <summary>
		/// Null until a matching control is found; the grid descriptor and OnExitView both read it.
		/// </summary>
		private GalleryDiagramDef reportDef;

		public CustomGalleryReportDesigner() { }

		[AlfaMethodAttribute("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView) {
			try {
				InitBase(aView);

				AlfaViewDef viewDef = alfaReport.ViewDef;
				if (viewDef == null) {
					viewDef = alfaReport.CreateCustomReportView(ms);
				}

				AlfaControlDefArray controls = viewDef.GetAllControls();
				for (int i = 0; i < controls.Count; i++) {
					AlfaControlDef control = controls[i];
					if (control.Type.Equals("Presentation") && control.SubType.Equals("GalleryDiagram")) {
						controlDef = control;
						break;
					}
				}

				AlfaPresentationPropertyGrid grid = aView.FindControl("grid") as AlfaPresentationPropertyGrid;

				if (controlDef != null) {
					reportDef = new GalleryDiagramDef();
					reportDef.ReadXml(controlDef.XmlDef);
					// The name comes from the report, not from the stored XML.
					reportDef.Name = alfaReport.Name;
				}
			}
			catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
		public void OnGetPropertyGridData(AlfaPresentationObject anObject) {
			try {
				AlfaPresentationPropertyGrid grid = anObject as AlfaPresentationPropertyGrid;
				// Calls for presentation objects other than a property grid are ignored.
				if (grid == null) {
					return;
				}
				CustomGalleryReportDescriptor descriptor = new CustomGalleryReportDescriptor(grid, reportDef);
				grid.SelectedObject = descriptor;
			}
			catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethodAttribute("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes) {
			if (!bRes) {
				return;
			}

			try {
				if (controlDef != null) {
					// update xml
					controlDef.XmlDef = reportDef.GetDefAsString();
				}
				// Runs whenever bRes is true, even if no gallery control was found.
				reportDesigner.SetChanges(alfaReport);
			}
			catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
