/*
 * Handles a data workbench presentation object. Initialisation is left entirely to the base class,
 * OnGetData looks up the FilterPane and ContentPane buttons and assigns no data set, and the
 * cell-edit hooks have empty bodies.
 */
using System;
using System.Web;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ITPlanSolution {
	[AlfaClass("PresentationObjectHandler")]
	public class DataWorkbenchDataSet : AlfaSolutionPresentationObject {
		public DataWorkbenchDataSet() : base() {
		}
		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public override void OnInitObject(AlfaPresentationObject anObject) {
			base.OnInitObject (anObject);
		}
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject) {
			// An exception raised by either button lookup is recorded in the error state rather
			// than thrown.
			try {
				anObject.FindButtonByName("FilterPane");
				anObject.FindButtonByName("ContentPane");
			}
			catch (Exception e) {
				anObject.ErrorState.Set(e);
			}
		}
		[AlfaMethod("PresentationObjectHandler", "OnBeforeCellEdit")]
		public void OnBeforeCellEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
		}
		[AlfaMethod("PresentationObjectHandler", "OnAfterCellEdit")]
		public void OnAfterCellEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes) {
			try {
			}
			catch (Exception e) {
				anObject.ErrorState.Set(e);
			}
		}
	}
}
