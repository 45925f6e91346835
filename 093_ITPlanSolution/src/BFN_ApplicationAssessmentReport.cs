/*
 * Builds a report table with one row per business service of the base function that an application
 * provides. Each row holds the service name, the application's name and version, and the value of
 * each indicator in the context object's prioritization scheme. OnExecuteAction's
 * ActivateAggregation sets a flag that makes the next OnGetData compute indicators, and that load
 * clears the flag again.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_ApplicationAssessmentReport : AlfaExecutable
    {
		/// <summary>
		/// Set by ActivateAggregation and read once by the next OnGetData, which resets it, so
		/// indicator computation applies to a single load.
		/// </summary>
		bool bAggregate = false;
		
		public BFN_ApplicationAssessmentReport()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
				((PageableDataSetBasedPO)anObject).DataSet = null;
				// The data set is cleared first, so an early return or an exception leaves the
				// view empty rather than showing the previous table.
				int appClassID = Cntx.GetClassId( "Application" );

				AlfaReference priorSch = Cntx.GetRefValue( anObject.ContextReference, "PrioritizationScheme");
				// Without a prioritization scheme there are no indicator columns to build, so the
				// view stays empty.
				if ( priorSch.IsEmpty )
					return;


				AlfaSql sql = new AlfaSql("BusinessService","Name,Caption,Provider");
				sql.Where = "(AND Function Contains '" +anObject.BaseReference.ToString() +"' Provider TypeOf '" + appClassID.ToString() + "')";
				AlfaDataSet busServicesDs = Cntx.GetDataSet(sql);
				// The Name column now holds each service's caption, and that value fills the
				// Function cell below.
				BusinessServiceManager.ReplaceNameWithCaption( Cntx, busServicesDs,"Name","Caption");
				AlfaRefArray evIndRefArray = Cntx.GetRefArrayValue( priorSch, "EvaluationTypes.Indicators");
				AlfaDataSet evIndDs = Cntx.GetDataSet(evIndRefArray,"Name","Name");
				AlfaRefArray appRefArray = busServicesDs.GetColumnRefArray("Provider");
				appRefArray.RemoveDuplications();
				AlfaDataSet appsDs = Cntx.GetDataSet(appRefArray,"Name,Version","Name,Version");

				AlfaDataSet resDs = Cntx.CreateDataSet("","");
				resDs.AddColumn("Function",AlfaValueType.String,false);
				resDs.AddColumn("Application",AlfaValueType.String,false);	
				resDs.AddColumn("Version",AlfaValueType.String,false);	
				// One column per indicator of the scheme, after Function, Application and Version.
				// Indicator j goes into column j+3.
				for ( int i=0;i<evIndDs.Count;i++ )
				{
					resDs.AddColumn( evIndDs.GetString(i,"Name"),AlfaValueType.String,false);	
				}

				resDs.Info = new AlfaDataSetInfo();
				// Column info is created for Function, Application and each indicator, but not for
				// the Version column at index 2.
				resDs.Info.CreateColInfo( SolTr.Translate("Business Function"),0,30).Height = 2;
				resDs.Info.CreateColInfo( SolTr.Translate("Application"),1,50);
				for ( int i=0;i<evIndDs.Count;i++ )
				{
					AlfaDataSetColInfo colInfo = resDs.Info.CreateColInfo( evIndDs.GetString(i,"Name"),i+3,30);
				}

				EvaluationManager evalMan = new EvaluationManager(Cntx);
				evalMan.ComputeIndicators = bAggregate;
				if (bAggregate)
					bAggregate = false;

				for (int i = 0; i < busServicesDs.Count; i++)
				{
					// Rows are keyed by the business service reference, so each service gives one
					// row even when two services share a provider.
					AlfaDataSetRow resRow = resDs.AddEmptyRow( busServicesDs[i].Reference );
					resRow[0].Set( busServicesDs.GetString(i,"Name"));
					AlfaReference appRef = busServicesDs.GetReference(i,"Provider");
					int appRowIdx = appsDs.Rows.IndexOf( appRef );
					// A provider that is not found in appsDs leaves the row with only its Function
					// cell filled.
					if (appRowIdx != -1)
					{
						// Name and version are joined with a space, so the Application cell
						// carries the version as well.
						resRow[1].Set( appsDs.GetCombinedString( appRowIdx,"Name,Version"," ",true ) );
						AlfaDataSet indDs = evalMan.CreateIndicatorDataSet( appRef, true );
						if (indDs != null)
						{
							for ( int j=0;j<evIndDs.Count;j++ )
							{
								// appRowIdx is reused here as a row index in indDs. An indicator
								// missing from indDs leaves its cell blank. With two indicators, j
								// = 1 writes into column 4.
								appRowIdx = indDs.Rows.IndexOf( evIndDs[j].Reference );
								if (appRowIdx >= 0 )
								{
									string val = indDs.GetString( appRowIdx, "Value" );
									resRow[3+j].Set( val );
								}
							}
						}
					}
				}
                ((PageableDataSetBasedPO)anObject).DataSet = resDs;
			}	
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "ActivateAggregation")
					bAggregate = true;
			}	
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}
    }
}
