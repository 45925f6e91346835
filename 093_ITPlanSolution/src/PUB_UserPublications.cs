/*
 * Lists the publication documents linked to the current user, showing the name, creation date and
 * expiry date that the export handler writes. Rows can be deleted through the document manager or
 * downloaded. Each handler reports failures as warnings on the presentation object.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass( "PresentationObjectHandler" )]
  public class PUB_UserPublications : AlfaExecutable
  {
    public PUB_UserPublications()
    {
    }

    [AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
    public void OnGetData( AlfaPresentationDataSet anObject )
    {
      try
      {
        anObject.DataSet = null;
        AlfaReference userRef = Cntx.GetCurrentUser().Reference;
        AlfaSql sql = new AlfaSql( "ALFA_IDOCUMENT", "SHOW_NAME,CREATION_DATE,EXPIRE_DATE", "SHOW_NAME,CREATION_DATE,EXPIRE_DATE" );
        // Matches the USER relation that the export adds to each uploaded publication.
        sql.Where = "USER Contains '" + userRef + "'";
        AlfaDataSet ds = Cntx.GetDataSet( sql );
        ds.Info = new AlfaDataSetInfo();
        // All three columns get the same width value of 33.
        ds.Info.CreateColInfo( SolTr.Translate( "Name" ), ds.Columns.IndexOf( "SHOW_NAME" ), 33, true );
        ds.Info.CreateColInfo( SolTr.Translate( "Creation Date" ), ds.Columns.IndexOf( "CREATION_DATE" ), 33, true );
        ds.Info.CreateColInfo( SolTr.Translate( "Expiration Date" ), ds.Columns.IndexOf( "EXPIRE_DATE" ), 33, true );
        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set( e, AppError.Warning );
      }
    }

    [AlfaMethod( "PresentationObjectHandler", "OnDeleteInstance" )]
    public void OnDeleteInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
    {
      try
      {
        // The document node is resolved from the acted-on row's reference and then deleted.
        DocNodeInfo nodeInfo = Cntx.ModelSource.DocManager.GetNodeInfoFromRef( anInfo.Reference );
        Cntx.ModelSource.DocManager.DeleteDocument( nodeInfo );
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set( e, AppError.Warning );
      }
    }

    [AlfaMethod( "PresentationObjectHandler", "OnExecuteAction" )]
    public virtual void OnExecuteAction( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo )
    {
      try
      {
        if (anInfo.Name == "DownloadDocument" )
        {
          // Download needs at least one selected row. The result file is the row's reference
          // prefixed with "IDocument:", and the next operation is a file export.
          if (anObject.GetSelection().Count == 0)
            return;
          anInfo.ResultFile = "IDocument:"+ anInfo.Reference;
          anInfo.NextOperation = ButtonOperation.ExportToFile;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set( e, AppError.Warning );
      }
    }
  }
}
