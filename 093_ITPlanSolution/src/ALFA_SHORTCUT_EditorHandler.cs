/*
 * Backs an editor for an item that has a PUBLIC flag and an optional BELONGSTO parent. Entering
 * the view stores the current user in USER. Loading a control shows the effective PUBLIC value as
 * a True/False string. A confirmed exit writes the checkbox to PUBLIC. It then copies the stored
 * value to folders directly under the item and to bookmarks that belong to the item or to those
 * folders, all inside an in-memory transaction that the finally block ends.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class ALFA_SHORTCUT_EditorHandler : AlfaExecutable
	{
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			AlfaReference usr = Cntx.ModelSource.User.Reference;
			Cntx.PutValue(aView.BaseReference, "USER", usr);
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void chkGetControlData(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				// The item's own value is read first so that one exists when BELONGSTO is empty; a
				// set parent replaces it.
				AlfaValue v = Cntx.GetValue(aView.BaseReference, "PUBLIC");
				AlfaReference parent = Cntx.GetRefValue(aView.BaseReference, "BELONGSTO");

				if (!AlfaReference.IsNullOrEmpty(parent)) {
					v = Cntx.GetValue(parent, "PUBLIC");
				}

				SetControlData(v.Datum.ToString(), aCtrl, parent);
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		private void SetControlData(string isPublic, IAlfaControl aCtrl, AlfaReference aRef)
		{
			// Only the datum text "1" gives "True"; any other text gives "False".
			aCtrl.Data = (isPublic == "1") ? "True" : "False";

			// Enablement changes only when there is a parent: a public parent locks the control,
			// so a child of a public parent cannot be made private here. Without a parent, Enabled
			// is left as it was.
			if (!AlfaReference.IsNullOrEmpty(aRef)) {
				aCtrl.Enabled = !(isPublic == "1");
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled view writes nothing.
			if (!bRes) {
				return;
			}

			bool fCommitTransaction = false;

			Cntx.ModelSource.StartInMemoryTransaction(true);

			try {
				AlfaReference usr = Cntx.ModelSource.User.Reference;
				String isPublic = ((AlfaControl)aView.FindControl("CheckBox1")).Data == "True" ? "True" : "False";
				Cntx.PutValue(aView.BaseReference, "PUBLIC", isPublic);

				// The value is read back so the updates below use it as the model holds it, not as
				// the checkbox text.
				AlfaValue v = Cntx.GetValue(aView.BaseReference, "PUBLIC");

				AlfaSql order = new AlfaSql(AppBookMark.FolderClass, "NAME,BELONGSTO,USER,PUBLIC", "NAME");
				order.Where = "(BELONGSTO = " + aView.BaseReference.ToSqlString() + ")";
				AlfaDataSet data = Cntx.ModelSource.GetDataSet(order);
				// Holds the item plus each folder found one level below it; the bookmark query
				// below matches all of them.
				AlfaRefArray visited = new AlfaRefArray();
				visited.Add(aView.BaseReference);

				for (int i = 0; i < data.Count; i++) {
					AlfaDataSetRow row = data[i];
					visited.Add(row.Reference);
					AlfaUpdateSql update = new AlfaUpdateSql(AppBookMark.FolderClass);
					update.Where = "(REFSTR = '" + row.Reference?.ToString() + "')";
					update.Update = "PUBLIC = " + v.Datum.ToString();
					Cntx.ModelSource.ExecuteCommandSqlDirect(update, true);
				}

				order = new AlfaSql(AppBookMark.BookmarkClass, "NAME,BELONGSTO,USER,PUBLIC", "NAME");
				order.Where = "(BELONGSTO = " + visited.ToSqlString() + ")";
				AlfaDataSet data1 = Cntx.ModelSource.GetDataSet(order);
				for (int i = 0; i < data1.Count; i++) {
					AlfaDataSetRow row = data1[i];
					AlfaUpdateSql update = new AlfaUpdateSql(AppBookMark.BookmarkClass);
					update.Where = "(REFSTR = '" + row.Reference?.ToString() + "')";
					update.Update = "PUBLIC = " + v.Datum.ToString();
					Cntx.ModelSource.ExecuteCommandSqlDirect(update, true);
				}
			} finally {
				Cntx.ModelSource.EndInMemoryTransaction(fCommitTransaction, false);
			}
		}
	}
}
