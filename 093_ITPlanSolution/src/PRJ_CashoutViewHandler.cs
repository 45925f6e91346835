/*
 * Keeps a cash-out view's fiscal year within the years spanned by the projects behind the view's
 * base object. OnEnterView first computes that range into startYear and endYear, then clamps the
 * context's FiscalYear into it, using today's fiscal year when none is stored. OnGetYears lists
 * each year of the range and selects the stored one. The range fields start at the current
 * calendar year and are replaced by SetFiscalYearRange, so OnGetYears depends on OnEnterView
 * having run.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System;
using System.Globalization;
using System.Linq;

namespace ITPlanSolution {
	[AlfaClass( "ViewHandler" )]
	public class PRJ_CashoutViewHandler : Currency_ViewHandler {

		private int startYear = DateTime.Today.Year;
		private int endYear = DateTime.Today.Year;

		public PRJ_CashoutViewHandler() {
		}
		
		[AlfaMethod("ViewHandler", "OnEnterView" )]
		public void OnEnterView( IAlfaView aView ) {
			try {
				SetFiscalYearRange( aView.BaseReference );
				int fiscalYear = Cntx.GetIntValue( aView.ContextReference, "FiscalYear" );
				// Int32.MinValue marks an unset value; after the clamp, a range of 2021 to 2023
				// turns a stored 2025 into 2023 and a stored 2019 into 2021.
				if ( fiscalYear == Int32.MinValue ) {
					fiscalYear = CashoutManager.GetFiscalYear(Cntx, DateTime.Today);
				}
				
				if ( fiscalYear < startYear ) {
					fiscalYear = startYear;
				}
				else if ( fiscalYear > endYear ) {
					fiscalYear = endYear;
				}
				Cntx.PutValue( aView.ContextReference, "FiscalYear", fiscalYear );
			}
			catch ( Exception ex ) {
				aView.ErrorState.Set( ex, AppError.Error );
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetControlData" )]
		public void OnGetYears( IAlfaView aView, IAlfaControl aCtrl ) {
			try {
				int fiscalYear = Cntx.GetIntValue( aView.ContextReference, "FiscalYear" );
				AlfaDataSet ds = Cntx.CreateDataSet( "", "" );
				ds.AddColumn( "Year", AlfaValueType.String, false );
				
				for ( int i = startYear; i <= endYear; ++i ) {
					AlfaDataSetRow row = ds.AddEmptyRow();
					string year = i.ToString( CultureInfo.InvariantCulture );
					row.Values[0].Set( year );
					if ( i == fiscalYear ) {
						ds.Select( ds.Count - 1, true );
					}
				}
				aCtrl.DataSet = ds;
			}
			catch ( Exception ex ) {
				aView.ErrorState.Set( ex, AppError.Error );
			}
		}
		
		private void SetFiscalYearRange( AlfaReference aBaseRef ) {
			string cls = Cntx.GetClassName( aBaseRef );
			AlfaDataSet dsy = null;
			// Project reads its own dates, ProjectGroup reads the projects in the group, and
			// Bucket reads the projects allocated to the bucket; any other class leaves dsy null
			// for the range call.
			switch ( cls ) {
			case "Project":
				AlfaSql aSqlP = new AlfaSelectSql( "Project", aBaseRef, "StartDate,EndDate", "" );
				dsy = Cntx.GetDataSet( aSqlP );
				break;
			case "ProjectGroup":
				AlfaSql aSqlPG = new AlfaSql( "Project", "StartDate,EndDate", "" );
				aSqlPG.Where = "(AND Type = 'Project' ProjectGroups ContainsOR " + aBaseRef.ToSqlString() + ")";
				dsy = Cntx.GetDataSet( aSqlPG );
				break;
			case "Bucket":
				AlfaSql aSqlB = new AlfaSql( "Project", "Project.StartDate,Project.EndDate", "" );
				aSqlB.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
				aSqlB.Where = string.Format( "(AND Project.Type = 'Project' ProjectBucketAllocation.Bucket = '{0}')", aBaseRef );
				dsy = Cntx.GetDataSet( aSqlB );
				// The columns are renamed so the range helper gets the same StartDate and EndDate
				// names as in the other cases.
				dsy.RenameColumn( "Project.StartDate", "StartDate" );
				dsy.RenameColumn( "Project.EndDate", "EndDate" );
				break;
			}
			CashoutManager.GetProjectFiscalYearRange(Cntx, dsy, ref startYear, ref endYear );
			// A -1 on either end falls back to a one-year range of today's fiscal year.
			if ( ( startYear == -1 ) || ( endYear == -1 ) ) {
				startYear = CashoutManager.GetFiscalYear(Cntx, DateTime.Today);
				endYear = CashoutManager.GetFiscalYear(Cntx, DateTime.Today);
			}
		}
	}
}
