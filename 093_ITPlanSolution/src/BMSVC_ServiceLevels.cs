/*
 * Shows and edits service-level indicators for a business service. OnGetData builds the indicator
 * table through ServiceLevelEvaluationManager, which offers only the evaluation types that
 * ServiceLevelDef entries define for the service's function in its model. OnBeforeEdit prepares an
 * indicator instance for the selected row, either a new temporary one or an existing one, and
 * remembers the row so the next OnGetData reselects it. OnBeforeNavigate opens the selected row's
 * indicator, and two actions fill default values or compute the automatic indicator.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BMSVC_ServiceLevels : AlfaExecutable
    {
        /// <summary>
        /// Set in OnGetData and passed to the evaluation manager by the actions, so the actions
        /// rely on an earlier load.
        /// </summary>
        AlfaReference modelRef = AlfaReference.Empty;
        /// <summary>
        /// Row index remembered by OnBeforeEdit, with -1 meaning none. OnGetData selects it once
        /// and then resets it.
        /// </summary>
        int iSelRow = -1;

        public BMSVC_ServiceLevels()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
		{	
			try
			{
				anObject.ObjectDef.AllowWizardOverload = false;
                anObject.DataSet = null;
                
				modelRef = Cntx.GetRefValue( anObject.BaseReference, "Model" );

				ServiceLevelEvaluationManager evalMan = new ServiceLevelEvaluationManager( Cntx, modelRef );
				AlfaDataSet idds = evalMan.CreateIndicatorDataSet( anObject.BaseReference, true );

				anObject.DataSet = evalMan.CreateIndicatorDataSet( anObject.BaseReference, true );
				// Without an indicator table all buttons are disabled and no legend is built.
				if (anObject.DataSet == null)
				{
					anObject.EnableAllButtons( false );
					return;
				}
				anObject.DataSet.IsSortable = false;
				if (anObject.DataSet != null && anObject.DataSet.Count > 0 )
				{
					// Rows are read-only in the grid; changes go through the instance that
					// OnBeforeEdit supplies.
					EvaluationManager.MakeDataSetReadOnly( Cntx, anObject.DataSet, true );					
					anObject.EnableButton("EditEvaluation", true );
					anObject.EnableButton("SetDefaultValues", true );
					if ( iSelRow != -1 )
						anObject.DataSet.Select( iSelRow );
					// The reset keeps a later reload from reselecting a stale row.
					iSelRow = -1;
				}
				else
				{
					anObject.EnableButton("EditEvaluation", false );
					anObject.EnableButton("SetDefaultValues", false );
				}
				
				
				AlfaPOLegendGroup lg = anObject.CreateLegend(110).CreateGroup();
				anObject.Legend.VisibleSize = new Size(0,40);
				AlfaPOLegendItem rect = lg.CreateRectangle(SolTr.Translate("Calculated Indicators"), Color.Bisque,  Color.RosyBrown);
				rect.RectangleSize = new Size(40,18);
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
                string sAction = anInfo.Name;
                switch (sAction)
                {
                    case "SetDefaultValues":
						{
							AlfaDataSet dataSet = ((AlfaPresentationDataSet)anObject).DataSet;
							// Default values need existing indicator rows, so an empty table ends
							// the action silently.
							if ((dataSet == null) || (dataSet.Count == 0))
								return;

							ServiceLevelEvaluationManager evalMan = new ServiceLevelEvaluationManager( Cntx, modelRef );
							evalMan.CreateDefaultIndicators( anObject.BaseReference, dataSet );
						}
                        break;
					case "ComputeIndicators": 
					{
						ServiceLevelEvaluationManager evalMan = new ServiceLevelEvaluationManager( Cntx, modelRef );
						evalMan.ComputeAutoIndicator( anObject.BaseReference );
					}
						break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo )
		{
			try
			{
				if ( anObject.DataSet == null )
					return;

				AlfaIntArray selIdxs = anObject.DataSet.SelectedIndexes;
				// The selection is stored before the GroupEdit return, so group edits also restore
				// it on reload.
				if ( selIdxs.Count != 0 )
					iSelRow = selIdxs[0];				
				
				//Grupove zmeny
				if (anInfo.Name == "GroupEdit")
				{
					return;
				}
				if ( selIdxs.Count == 0 )
					return;

				int selIdx = selIdxs[0];
				// The row reference is the indicator type; the EvaluationType and IndicatorRef
				// columns hold the evaluation type and any existing indicator.
				AlfaReference selRef = anObject.DataSet[selIdx].Reference;
				AlfaReference evTypeRef = anObject.DataSet.GetReference( selIdx, "EvaluationType" );
				AlfaReference indRef = anObject.DataSet.GetReference( selIdx, "IndicatorRef" );

				EvaluationManager evalMan = new EvaluationManager( Cntx );
				EvaluationType evType = evalMan.GetEvaluationType( evTypeRef );
				if ( evType == null )
					throw new AlfaSolutionException(SolTr.Translate("The evaluation type does not exist."));

				IndicatorType indType = evType.IndicatorTypes.Find( selRef );
				if ( indType == null )
					throw new AlfaSolutionException(SolTr.Translate("The indicator type does not exist."));
				// Externally computed and aggregated indicator types throw, and the catch below
				// records the message on the error state.
				if ( indType.ExternComputed )
					throw new AlfaSolutionException(SolTr.Translate("This is an externally computed indicator type and therefore cannot be edited."));
				if ( indType.IsComputation )
					throw new AlfaSolutionException(SolTr.Translate("This is an aggregated indicator type and therefore cannot be edited."));

				if ( indRef.IsEmpty )
				{
					// With no indicator yet, a temporary ServiceLevelIndicator is built and linked
					// to the service, evaluation type and indicator type. Evaluation type
					// "Availability" with indicator type "Uptime" gives the name
					// "Availability:Uptime".
					AlfaClass cls = Cntx.ModelSource.FindClassByName( "ServiceLevelIndicator" );
					AlfaInstance indInst = Cntx.ModelSource.CreateTmpInstance( cls );
					if ( indInst == null )
						throw new AlfaSolutionException(SolTr.Translate("Cannot create the indicator."));

					anInfo.Instance = indInst;
					indInst.PutValue("Name", evType.Name + ":"+indType.Name );
					indInst.PutValue("Object", anObject.BaseReference );
					indInst.PutValue("EvaluationType", evTypeRef );
					indInst.PutValue("IndicatorType", selRef );
				}
				else
				{
					AlfaInstance indInst = Cntx.GetInstanceForUpdate( indRef );
					if ( indInst == null )
						throw new AlfaSolutionException(SolTr.Translate("The indicator does not exist."));

					// The name of an existing indicator is rewritten from the current type names
					// before editing.
					indInst.PutValue("Name", evType.Name + ":"+indType.Name );
					anInfo.Instance = indInst;
				}
			}	
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo )
		{
			try
			{
				AlfaIntArray selIdxs = anObject.DataSet.SelectedIndexes;
				if ( selIdxs.Count == 0 )
					return;

				int selIdx = selIdxs[0];
				AlfaReference selRef = anObject.DataSet[selIdx].Reference;
				AlfaReference indRef = anObject.DataSet.GetReference( selIdx, "IndicatorRef" );
				// Rows without a saved indicator have nothing to open, so navigation proceeds
				// without a target.
				if ( indRef.IsEmpty )
					return;

				anInfo.Reference = indRef;
				anInfo.View = "ObjectView:IND_ObjectView";
			}	
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}
    }

    /// <summary>
    /// Evaluation manager that stores indicators in the ServiceLevelIndicator class and restricts
    /// evaluation types to those ServiceLevelDef entries give for a service's function within one
    /// model.
    /// </summary>
    public class ServiceLevelEvaluationManager : EvaluationManager
    {
        AlfaReference modelRef = AlfaReference.Empty;

		public ServiceLevelEvaluationManager( IAlfaContext aCntx, AlfaReference aModelRef ) : base( aCntx )
		{
            indClassName = "ServiceLevelIndicator";
            modelRef = aModelRef;
		}


		public override AlfaDataSet GetAvaliableEvaluationTypes( AlfaReference aServiceRef )
		{
            // A service with no Function, or no matching definitions, yields null rather than an
            // empty data set.
            AlfaReference func = Cntx.GetRefValue(aServiceRef, "Function");
            if (func.IsEmpty)
                return null;

            AlfaSql sql = new AlfaSql("ServiceLevelDef " ,"Type","");
            sql.Where = "(AND Function Contains " + func.ToSqlString() + " Model Contains " + modelRef.ToSqlString() + ")";

			//Najdem vsetky typy evaluation, z ktorych sa daju vytvorit indikatory
			AlfaDataSet evalTypeDs = Cntx.GetDataSet( sql );
			if ( evalTypeDs.Count == 0 )
				return null;

			AlfaRefArray evTypeRefArr = evalTypeDs.GetColumnRefArray("Type");
			AlfaDataSet evTypeDataSet = Cntx.CreateDataSet("","");
			evTypeDataSet.AddColumn("Name",AlfaValueType.String,false);

			// One row per type reference, keyed by that reference. Types that cannot be resolved
			// or have no indicator types are skipped, so the result can be empty but not null.
			for ( int i=0;i<evTypeRefArr.Count;i++ )
			{
				EvaluationType evType = GetEvaluationType( evTypeRefArr[i] );
				if ( evType == null || evType.IndicatorTypes.Count == 0 )
					continue;

				AlfaDataSetRow newRow = evTypeDataSet.AddEmptyRow( evTypeRefArr[i]);
				evTypeDataSet.SetValue( newRow, "Name", evType.Name );
			}
			return evTypeDataSet;
		}
    }
}
