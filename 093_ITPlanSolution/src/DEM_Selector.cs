/*
 * Builds the query for a demand selector list from filter values stored on the presentation
 * object's context instance, and supplies the choices for its status control. GetSimpleSql turns
 * each non-empty filter field into a clause, along with the optional restriction to the current
 * user's demands and any class SQL from the selector info, and joins them all under one prefix AND
 * group.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class DEM_Selector : StandardObjectSelector
	{
		public DEM_Selector()
		{
		}

		/// <summary>
		/// Returns null until a class name and a data source definition are set; when no filter is
		/// filled in, Where becomes the empty string and no restriction applies.
		/// </summary>
		protected override AlfaSql GetSimpleSql(AlfaPresentationObject anObject, string aShowProps)
		{
			if ( (String.IsNullOrEmpty(this.className)) || (this.dsDef == null) )
				return null;
			AlfaSql aSql = new AlfaSql( this.className, aShowProps, this.dsDef.SortProperties );
			string userWhere = "";
			// The own-demands restriction is skipped when no user is logged in or the user's
			// reference is empty.
			if ( this.Cntx.GetBoolValue(anObject.ContextReference, "OnlyMyDemands") )
			{
				AlfaUser current = this.Cntx.GetCurrentUser();
				AlfaReference uRef = AlfaReference.Empty;
				if ( current != null )
					uRef = current.Reference;
				if ( !uRef.IsEmpty )
				{
					userWhere += " ResponsibleUser contains '" + uRef + "'";
				}
			}
			
			string strPattern = AlfaSql.GetSqlString(this.Cntx.GetStrValue(anObject.ContextReference, "Name"));
			if (strPattern != "")
			{
				userWhere +=  "Name like '" + strPattern + "'";
			}
			
			strPattern = AlfaSql.GetSqlString(this.Cntx.GetStrValue(anObject.ContextReference, "RequestingOrgName"));
			if (strPattern != "")
			{
				userWhere += " RequestingOrganization (OrgaUnit) Name LIKE '" + strPattern + "'";
			}
			
			strPattern = AlfaSql.GetSqlString(this.Cntx.GetStrValue(anObject.ContextReference, "ResponsibleOrgName"));
			if (strPattern != "")
			{
				userWhere += " ResponsibleOrganization (OrgaUnit) Name LIKE '" + strPattern + "'";
			}
			
			strPattern = AlfaSql.GetSqlString(this.Cntx.GetStrValue(anObject.ContextReference, "ResponsibleUserName"));
			if (strPattern != "")
			{
				userWhere += " ResponsibleUser (Person) Name LIKE '" + strPattern + "'";
			}

			strPattern = AlfaSql.GetSqlString(this.Cntx.GetStrValue(anObject.ContextReference, "Status", false));
			if (strPattern != "")
			{
				userWhere +=  " Status like '" + strPattern + "'";
			}

			string classSql = this.selInfo.GetClassSql(this.className);
			if (classSql != "")
			{
				userWhere += " " + classSql;
			}

			if (userWhere != "")
			{
				// Clauses are wrapped in prefix form, for example a name pattern plus a status
				// pattern give "(AND Name like 'x' Status like 'y' )", which rows must satisfy as
				// a whole.
				userWhere = "(AND " + userWhere + " )";
			}
			aSql.Where = userWhere;
			return aSql;
		}


		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetStatusSet( IAlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				// The status data set is built for the Demand class from the view's context
				// instance; failures go to the view's error state instead of propagating.
				aCtrl.DataSet = ArtifactManager.CreateStatusDataSet( this.Cntx, aView.ContextReference, "Demand", true, true );
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set( exc, AppError.Error );
			}
		}

	}
}
