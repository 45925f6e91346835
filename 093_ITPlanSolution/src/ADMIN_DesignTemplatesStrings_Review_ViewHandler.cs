/*
 * Fills the ClassName or MemberName list box with the distinct values of that column in
 * ALFA_DESIGNTEMPLATE_ORIGINALS. Rows named in the comma-separated context value under the
 * control's property name are marked selected. Controls bound to any other property return
 * untouched.
 */
using System;
using System.Text;

using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]  
	public class ADMIN_DesignTemplatesStrings_Review_ViewHandler : AlfaExecutable
	{
		public ADMIN_DesignTemplatesStrings_Review_ViewHandler() : base()
		{
		}
	
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void LoadControlValues(IAlfaView aView, IAlfaControl aCtrl)
		{	
			try
			{
				if (aCtrl == null)
					return;

				string propName = aCtrl.PropertyName;

				string selExpr = "";

				if (propName == "ClassName")
					selExpr = "CLASSNAME";
				else
					if (propName == "MemberName")
					selExpr = "MEMBERNAME";
				else
					return;

				string sql = "SELECT " + selExpr + " FROM ALFA_DESIGNTEMPLATE_ORIGINALS ";

				if (propName == "ClassName")
				{
					// Only the ClassName list is filtered: ClassNameStr gets the search wildcard
					// added, is escaped, and is matched with LIKE.
					string className = Cntx.GetStrValue(aView.ContextReference, "ClassNameStr", false);

					if (!string.IsNullOrEmpty(className))
					{
						className = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(className);
						className = AlfaSql.GetSqlString(className);
						sql += " WHERE " + selExpr + " LIKE '" + className + "'";
					}
				}

				// GROUP BY on the single selected column yields each value once.
				sql += " GROUP BY " + selExpr + " ";

				AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);

				string memberNameStr = Cntx.GetStrValue(aView.ContextReference, propName, false);

				AlfaDataSet lbds = new AlfaDataSet();
				lbds.AddColumn("Name", AlfaValueType.String, true);

				AlfaStrArray selected = new AlfaStrArray();
				if (!string.IsNullOrEmpty(memberNameStr))
					selected = new AlfaStrArray(memberNameStr, ",");

				for (int i = 0; i < ds.Count; i++)
				{
					lbds.AddEmptyRow();

					string cn = ds.GetString(i, selExpr);

					AlfaStrValue strValue = new AlfaStrValue(cn);
					
					lbds.PutValue(lbds.Count - 1, "Name", strValue);

					if (selected.Contains(cn))
						lbds[lbds.Count - 1].IsSelected = true;
				}

				lbds.SortByColumn("Name");

				aCtrl.DataSet = lbds;
			}
			catch (Exception ex)
			{
				// Failures go to the view's error state rather than propagating.
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}  
}  
