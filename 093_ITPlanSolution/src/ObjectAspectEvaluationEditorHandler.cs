/*
 * A variant of the object evaluation editor that shows a data set supplied by the caller instead
 * of building one. OnEnterView runs the base setup and then takes the set from the view global
 * EvaluationDataSet, reporting an error if it is absent. OnGetEvaluation clears the control and
 * copies the stored set into the control's data set. OnExitView skips the base save when the
 * dialog was not confirmed.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass( "EditorHandler" )]
  public class ObjectAspectEvaluationEditorHandler : ObjectEvaluationEditorHandler
  { 
    AlfaDataSet dataSet;

    public ObjectAspectEvaluationEditorHandler()
    { 
    }
    
    [AlfaMethod( "EditorHandler", "OnEnterView" )]
    public override void OnEnterView( IAlfaView  aView )
    {
      base.OnEnterView( aView );
      try
      {
        dataSet = (AlfaDataSet) aView.Globals["EvaluationDataSet"];
        if ( dataSet == null )
          throw new AlfaSolutionException( SolTr.Translate("The global variable EvaluationDataSet does not exist."));
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }
    [AlfaMethod( "EditorHandler", "OnGetControlData" )]
    public override void OnGetEvaluation( IAlfaView  aView, IAlfaControl  aCtrl )
    {
      try
      {
        ((AlfaControl)aCtrl).ClearData();
        aCtrl.DataSet.CopyFrom( dataSet );
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes) 
        return;
      base.OnExitView(aView, bRes);
    }
  }
}
