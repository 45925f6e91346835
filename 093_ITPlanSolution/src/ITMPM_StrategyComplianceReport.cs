/*
 * Builds the IT master map for the strategy compliance report. It uses the handler's map reference
 * and its ITMasterPlan, reads the context settings, and sets the strategy to the context's
 * ITStrategy. Time, services, notepad, appraisal and aspects are switched off. When the base class
 * is ITMapView, the map is first initialised from the map view.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass ( "PresentationObjectHandler" )]
	public class ITMPM_StrategyComplianceReport : ITSM_StrategyComplianceReport
	{
		public ITMPM_StrategyComplianceReport()
		{
		}

		protected override ITMap CreateObjectMap( AlfaPresentationObject anObject )
		{
			AlfaReference itStrategyRef = this.Cntx.GetRefValue( anObject.ContextReference, "ITStrategy" );
			AlfaReference masterPlanRef = this.Cntx.GetRefValue( this.mapRef, "ITMasterPlan" );
			ITMasterMap newMap = new ITMasterMap( this.Cntx, this.mapRef, masterPlanRef );
			newMap.ReadSettings( anObject.ContextReference );
			newMap.StrategyRef = itStrategyRef;
			newMap.ShowTimeInfo = false;
			newMap.ShowServices = false;
			newMap.ShowNotepad = false;
			newMap.ShowBusinessAppraisal = false;
			newMap.IgnoreAspects = true;
			if ( this.baseClassName == "ITMapView" )
				newMap.InitializeFromMapView( anObject.BaseReference );
			// Read comes last, so it sees every setting made above.
			newMap.Read();
			return newMap;
		}

	}
}
