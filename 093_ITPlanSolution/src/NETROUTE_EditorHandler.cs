/*
 * Editor handler for a route record. On entering the view it creates a NetworkManager from the
 * context and fills the edtName control with the source's name. The control-data hook then fills a
 * router list, and a confirmed exit rejects an empty Router reference. The manager is created in
 * OnEnterView and kept in mngr, so OnGetRouters relies on OnEnterView having run first. Each hook
 * records exceptions in the view's error state instead of letting them propagate.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass( "EditorHandler" )]
  public class NETROUTE_EditorHandler : ArtifactEditorHandler
  { 
    NetworkManager mngr;

    public NETROUTE_EditorHandler()
    { 
    }
    
    [AlfaMethod( "EditorHandler", "OnEnterView" )]
    public override void OnEnterView( IAlfaView  aView )
    {
      try
      {
        base.OnEnterView( aView );
        mngr = new NetworkManager( Cntx );
        IAlfaControl edtName = aView.FindControl( "edtName" );
        if ( edtName != null )
        {
          String name = Cntx.GetStrValue( aView.BaseReference, "Source.Name" );
          edtName.Data = name;
        }
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }

    [AlfaMethod( "EditorHandler", "OnGetControlData" )]
    public void OnGetRouters( IAlfaView  aView, IAlfaControl  aCtrl )
    {
      try
      {
        AlfaReference objRef = Cntx.GetRefValue( aView.BaseReference, "Router" );
        AlfaReference sourceRef = Cntx.GetRefValue( aView.BaseReference, "Source" );
        AlfaDataSet ds = null;
        // A new instance that already has a router set loads just that router's image. Otherwise
        // all routers of the source are listed.
        if ( Cntx.IsInstanceNew(aView.BaseReference) && !objRef.IsEmpty )
           ds = mngr.GetRouterImage( sourceRef, objRef );
        else
           ds = mngr.GetRouters( sourceRef );
        if ( !AlfaDataSet.IsNullOrEmpty(ds) )
          ds.Select( objRef, true );
        aCtrl.DataSet = ds;
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }

    [AlfaMethod( "EditorHandler", "OnExitView" )]
    public override void OnExitView( IAlfaView  aView, Boolean bRes )
    {
      if ( !bRes ) return;
      try
      {
        base.OnExitView( aView, bRes );
        if ( CommonUtil.IsPropertyControlAvailable( aView, "Router" ) )
        {
          AlfaReference objRef = Cntx.GetRefValue( aView.BaseReference, "Router" );
          if ( objRef.IsEmpty )
            throw new AlfaSolutionException( SolTr.Translate("Router must be defined") );
        }
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }
  }
}
