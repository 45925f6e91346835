/*
 * Editor handler whose single action, on entering a view, sets the view's caption to the class
 * caption of the edited object and records any exception in the view's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass( "EditorHandler")]
  public class NameDescription_EditorHandler : AlfaExecutable
  {
    public NameDescription_EditorHandler()
    {
    }
    
    [AlfaMethod( "EditorHandler", "OnEnterView" )]
    public void OnEnterView( IAlfaView  aView )
    {
      try
      {
        String caption = Cntx.GetClassCaption(aView.BaseReference);
        aView.Caption = caption;
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }
  }
}
