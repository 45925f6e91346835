/*
 * Drives a selector view that lists the files and folders of a Teams channel's files folder and
 * turns the picked items into ALFA_URI instances linked to the view's base object. OnEnterView
 * finds the team and channel from the TEAMSCOLLABORATION row of the base artifact and records the
 * channel's root folder. OnGetSimpleDataSet then lists whatever folder currentDriveId names. The
 * navigation actions in OnExecuteAction only move currentDriveId, currentDriveName and the parent
 * pair, so the new folder appears the next time presentation data is requested. On a confirmed
 * exit, the selected rows of the last listing become stored ALFA_URI instances inside one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClassAttribute( "ViewHandler" )]
   public class MicrosoftTeamsFilesFolderLinkSelector : AlfaExecutable
   {
      /// <summary>
      /// Created in OnEnterView; while it is null, OnGetSimpleDataSet lists nothing and shows an
      /// empty data set.
      /// </summary>
      private TeamsManager tm;
      /// <summary>
      /// The data set last handed to the presentation object. Folder navigation and OnExitView read
      /// the selection and rows from it, and it is null before the first listing and after a failed
      /// one.
      /// </summary>
      private AlfaDataSet teamsFilesFolderDS;
      private TeamsDriveItem rootDrive;
      /// <summary>
      /// Counter for the negative temporary instance ids given to listed rows. It is reset to 0 on
      /// each listing, so row references are unique only within one listing.
      /// </summary>
      private int tmpInstanceId;
      private AlfaClass ALFA_URI_CLASS;
      /// <summary>
      /// Navigation state: current is the folder being listed, and parent is the folder that was
      /// current before the last LoadSelectedFolder step. Only one parent level is kept.
      /// </summary>
      private string channelId = "";
      private string teamId = "";
      private string currentDriveId = "";
      private string currentDriveName = "";
      private string parentDriveId = "";
      private string parentDriveName = "";
      /// <summary>
      /// True until the first listing, so the clipboard tool button is hidden once per view.
      /// </summary>
      private bool bHideButtons = true;

      public MicrosoftTeamsFilesFolderLinkSelector()
      {
      }

      [AlfaMethodAttribute( "ViewHandler", "OnEnterView" )]
      public void OnEnterView( IAlfaView aView )
      {
         // ALFA_URI is both the class of the created link instances and the class of the temporary
         // references given to listed rows.
         ALFA_URI_CLASS = Cntx.ModelSource.FindClassByName( "ALFA_URI" );
         if( ALFA_URI_CLASS == null )
         {
            throw new AlfaSolutionException( AlfaError.MS_CLASS_NOT_FOUND, "ALFA_URI" );
         }

         tm = new TeamsManager( Cntx.ModelSource );
         if( tm.GetTeamsConfig().Teamsconfig == null || !tm.GetTeamsConfig().Teamsconfig.IsActive )
         {
            throw new AlfaSolutionException( string.Format( SolTr.Translate( "Teams integration not enabled. Please check xml object '{0}'" ), "MicrosoftTeamsIntegrationConfig" ) );
         }

         // When the view is opened on an ALFA_URI instance, its OBJECT attribute gives the
         // artifact whose collaboration record is looked up.
         AlfaReference artifactRef = aView.BaseReference;
         if( aView.BaseReference.ClassId == ALFA_URI_CLASS.Id )
         {
            artifactRef = Cntx.GetRefValue( aView.BaseReference, "OBJECT" );
         }

         // Only the first matching row is used. With no row, both ids stay empty and the checks
         // below throw.
         string sql = $"SELECT TEAMSTEAMID, TEAMSCHANNELID FROM TEAMSCOLLABORATION WHERE ARTIFACT = '{artifactRef}'";
         AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql( sql );
         if( ds != null && ds.Count > 0 )
         {
            teamId = ds.GetString( 0, "TEAMSTEAMID" );
            channelId = ds.GetString( 0, "TEAMSCHANNELID" );
         }

         if( string.IsNullOrEmpty( teamId ) )
         {
            throw new AlfaSolutionException( SolTr.Translate( "MS Teams team ID has not been defined." ) );
         }
         if( string.IsNullOrEmpty( channelId ) )
         {
            throw new AlfaSolutionException( SolTr.Translate( "MS Teams channel ID has not been defined." ) );
         }
         // Each of these checks throws, so the view opens only when the channel is reachable and
         // the file-links button type is enabled.
         if( !tm.IsChannelAccesible( teamId, channelId, "" ) )
         {
            throw new AlfaSolutionException( SolTr.Translate( "MS Teams channel is not accessible." ) );
         }
         if( !tm.EnableMSTeamsButton( TeamsIntegrationInternalConfig.TeamsButtonTypes.FileLinks ) )
         {
            throw new AlfaSolutionException( SolTr.Translate( "Cannot read file links from MS Teams channel." ) );
         }

         try
         {
            // The channel's files folder is the navigation root: listing starts there and
            // LoadRootFolder returns to it. Any failure is rethrown as a solution exception that
            // carries the original message.
            rootDrive = tm.GetChannelFilesFolderId( teamId, channelId );
            currentDriveId = rootDrive.id;
            currentDriveName = rootDrive.name;
         }
         catch( Exception e )
         {
            throw new AlfaSolutionException( string.Format( SolTr.Translate( "Error loading MS Teams channel files folder:{0}" ), e.Message ) );
         }
      }

      /// <summary>
      /// Turns off the preview popup on every control that has a presentation object. An error is
      /// recorded on the view rather than thrown.
      /// </summary>
      public void OnInitComplete( IAlfaView aView )
      {
         try
         {
            AlfaControlArray controls = ( (AlfaView)aView ).GetAllControls();
            for( int i = 0; i < controls.Count; i++ )
            {
               AlfaControl ctrl = controls[i];
               if( ctrl.PresentationObject != null )
               {
                  ctrl.PresentationObject.ShowPreviewPopup = false;
               }
            }
         }
         catch( Exception e )
         {
            aView.ErrorState.Set( e, AppError.Error );
         }
      }

      /// <summary>
      /// Hides the clipboard tool of the selector if it exists. Exceptions are swallowed so that a
      /// failure here does not stop the listing.
      /// </summary>
      private void HideButtons( AlfaPresentationDataSet anObject )
      {
         try
         {
            AlfaButton btn = anObject.Buttons.FindByName( "_alfaSelectorToolsClipboard" );
            if( btn != null )
            {
               btn.Visible = false;
            }
         }
         catch( Exception )
         {
         }
      }

      /// <summary>
      /// Recomputes both navigation buttons before every listing; each starts hidden and disabled.
      /// The parent button shows whenever the current folder is not the root. The root button shows
      /// only when neither the current folder nor the recorded parent is the root. Example: open A
      /// from root R, so current is A and parent is R, and only the parent button shows. Open B
      /// from A, so current is B and parent is A, and both buttons show.
      /// </summary>
      private void EnableLoadParentFolder( AlfaPresentationDataSet anObject )
      {
         try
         {
            AlfaButton btn = anObject.Buttons.FindByNameRecursive( "LoadParentFolder" );
            if( btn != null )
            {
               btn.Enabled = false;
               btn.Visible = false;
               if( rootDrive != null && !string.IsNullOrEmpty( currentDriveId ) && currentDriveId != rootDrive.id )
               {
                  btn.Enabled = true;
                  btn.Visible = true;
                  btn.Caption = string.Format( SolTr.Translate( "Back to Folder '{0}'" ), parentDriveName );
               }
            }

            btn = anObject.Buttons.FindByNameRecursive( "LoadRootFolder" );
            if( btn != null )
            {
               btn.Enabled = false;
               btn.Visible = false;
               if( rootDrive != null && !string.IsNullOrEmpty( currentDriveId ) && currentDriveId != rootDrive.id && parentDriveId != rootDrive.id )
               {
                  btn.Enabled = true;
                  btn.Visible = true;
                  btn.Caption = string.Format( SolTr.Translate( "Back to Root Folder '{0}'" ), rootDrive.name );
               }
            }
         }
         catch( Exception )
         {
         }
      }

      /// <summary>
      /// Builds a fresh data set for the current folder on every call, filtered by the SearchString
      /// context value through GetSharePointDriveItems. Each item gets a temporary ALFA_URI
      /// reference with a negative instance id (-1 for the first row, -2 for the second, and so
      /// on). OnLoadFolderItems, OnGetPreviewDataSet and CreateAlfaUriInstances use that reference
      /// to find the row again.
      /// </summary>
      [AlfaMethodAttribute( "ViewHandler", "OnGetPresentationData" )]
      public void OnGetSimpleDataSet( AlfaPresentationDataSet anObject )
      {
         try
         {
            if( bHideButtons )
            {
               bHideButtons = false;
               HideButtons( anObject );
            }
            EnableLoadParentFolder( anObject );

            // Cleared first so that, if the listing throws, no data set from an earlier folder is
            // left for the actions.
            teamsFilesFolderDS = null;
            tmpInstanceId = 0;
            anObject.CaptionBarString = "";

            string searchString = Cntx.GetStrValue( anObject.ContextReference, "SearchString" );

            // Only ItemType, Name, MimeType and the two date columns get column info below. Link,
            // IsFile, ChildCount and Id carry data used by navigation and link creation.
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn( "ItemType", AlfaValueType.String, false );
            ds.AddColumn( "Name", AlfaValueType.String, true );
            ds.AddColumn( "Link", AlfaValueType.String, false );
            ds.AddColumn( "IsFile", AlfaValueType.Boolean, false );
            ds.AddColumn( "ChildCount", AlfaValueType.Integer, false );
            ds.AddColumn( "Id", AlfaValueType.String, false );
            ds.AddColumn( "MimeType", AlfaValueType.String, true );
            ds.AddColumn( "CreatedDateTime", AlfaValueType.DateTime, true );
            ds.AddColumn( "LastModifiedDateTime", AlfaValueType.DateTime, true );

            ds.Info = new AlfaDataSetInfo();
            // The picture column has an empty caption; each of its cells gets a picture name
            // through cell info in the loop.
            ds.Info.CreateColInfo( SolTr.Translate( "" ), ds.GetColIndex( "ItemType" ) );
            ds.Info.CreateColInfo( SolTr.Translate( "Name" ), ds.GetColIndex( "Name" ) );
            ds.Info.CreateColInfo( SolTr.Translate( "Mime Type" ), ds.GetColIndex( "MimeType" ) );
            ds.Info.CreateColInfo( SolTr.Translate( "Created" ), ds.GetColIndex( "CreatedDateTime" ) );
            ds.Info.CreateColInfo( SolTr.Translate( "Last Modified" ), ds.GetColIndex( "LastModifiedDateTime" ) );

            if( tm != null )
            {
               if( !string.IsNullOrEmpty( currentDriveId ) )
               {
                  TeamsDriveItems driveItems = tm.GetSharePointDriveItems( teamId, currentDriveId, searchString );
                  if( driveItems != null && driveItems.Items != null )
                  {
                     List<TeamsDriveItem> items = driveItems.Items;
                     for( int i = 0; i < items.Count; i++ )
                     {
                        TeamsDriveItem item = items[i];
                        ds.AddEmptyRow();
                        tmpInstanceId++;
                        // A negative instance id marks the row as not a stored instance, and
                        // OnGetPreviewDataSet builds a preview only for such rows.
                        AlfaReference tmpRef = new AlfaReference( ALFA_URI_CLASS.Id, -1 * tmpInstanceId, 0 );
                        int row = ds.Count - 1;
                        if( item.folder != null )
                        {
                           ds[row].Category = "Folder";
                        }
                        ds[row].Reference = tmpRef;
                        ds[row].Tag = 1;
                        ds[row].IsExpanded = true;

                        ds.PutValue( row, "Name", item.name );
                        ds.PutValue( row, "Link", item.webUrl );
                        ds.PutValue( row, "Id", item.id );
                        if( item.file != null )
                        {
                           ds.PutValue( row, "MimeType", item.file.mimeType );
                           ds.PutValue( row, "IsFile", true );
                        }

                        // An item without a folder facet counts as a file here even if it has no
                        // file facet, so it gets a file picture and IsFile true.
                        if( item.folder != null )
                        {
                           ds.CreateCellInfo( row, ds.GetColIndex( "ItemType" ), AlfaDataSetColSubType.Picture ).Data = GetPicture( item.name, true );
                           ds.PutValue( row, "ChildCount", item.folder.childCount );
                           ds.PutValue( row, "IsFile", false );
                        }
                        else
                        {
                           ds.CreateCellInfo( row, ds.GetColIndex( "ItemType" ), AlfaDataSetColSubType.Picture ).Data = GetPicture( item.name, false );
                           ds.PutValue( row, "IsFile", true );
                        }

                        if( item.fileSystemInfo != null )
                        {
                           // The DateTimeOffset timestamps are stored as local DateTime values.
                           ds.PutValue( row, "CreatedDateTime", item.fileSystemInfo.createdDateTime.LocalDateTime );
                           ds.PutValue( row, "LastModifiedDateTime", item.fileSystemInfo.lastModifiedDateTime.LocalDateTime );
                        }
                     }
                     // If the drive returns no item list, the empty ds is assigned in the branch
                     // below instead.
                     anObject.DataSet = ds;
                  }
                  else
                  {
                     anObject.DataSet = ds;
                  }
               }
               else
               {
                  anObject.DataSet = ds;
               }
            }
            else
            {
               anObject.DataSet = ds;
            }

            // Runs on every branch, including an empty data set.
            ds.ExpandAllRows();
            // Kept for OnLoadFolderItems and OnExitView, which read the user's selection from this
            // same data set.
            teamsFilesFolderDS = anObject.DataSet;

            // An empty listing still reports its folder, as "0 objects loaded from" the current
            // folder name, and returns before MultiSelect is touched.
            if( AlfaDataSet.IsNullOrEmpty( ds ) )
            {
               anObject.CaptionBarString = string.Format( SolTr.Translate( "{0} objects loaded from '{1}'" ), 0, currentDriveName );
               return;
            }

            // Multi-select follows the selector info when there is one and is off otherwise.
            anObject.MultiSelect = false;
            if( anObject.View != null && anObject.View.SelectorInfo != null )
            {
               anObject.MultiSelect = anObject.View.SelectorInfo.MultiSelect;
            }
            anObject.CaptionBarString = string.Format( SolTr.Translate( "{0} objects loaded from '{1}'" ), ds.Count, currentDriveName );
         }
         catch( Exception e )
         {
            // After a failure no data set is left, so later navigation and OnExitView find nothing
            // to work on.
            anObject.ErrorState.Set( e, AppError.Error );
            anObject.CaptionBarString = e.Message;
            anObject.DataSet = null;
            teamsFilesFolderDS = null;
         }
      }

      /// <summary>
      /// Maps the file extension, compared case-insensitively, to a picture name. Folders get
      /// folder_22, and unknown or missing extensions get the generic file picture. Example:
      /// "Plan.XLSX" gives ".XLSX", which is lowered to ".xlsx" and maps to file_excel.
      /// </summary>
      private string GetPicture( string aFileName, bool bIsFolder = false )
      {
         if( bIsFolder )
         {
            return "folder_22";
         }

         string ext = Path.GetExtension( aFileName );
         string picture = "file";
         switch( ext.ToLowerInvariant() )
         {
            case ".doc":
            case ".docx":
               picture = "file_word";
               break;
            case ".rtf":
               picture = "file_rtf";
               break;
            case ".xls":
            case ".xlsx":
               picture = "file_excel";
               break;
            case ".ppt":
            case ".pptx":
               picture = "file_ppt";
               break;
            case ".mpp":
            case ".mppx":
               picture = "file_mpp";
               break;
            case ".vsd":
               picture = "file_vsd";
               break;
            case ".zip":
               picture = "file_zip";
               break;
            case ".pdf":
               picture = "file_pdf";
               break;
            case ".htm":
            case ".html":
               picture = "file_html";
               break;
            case ".xml":
               picture = "file_xml";
               break;
            case ".png":
            case ".gif":
            case ".tif":
            case ".bmp":
            case ".emf":
            case ".jpg":
            case ".jpeg":
               picture = "file_picture";
               break;
         }
         return picture;
      }

      /// <summary>
      /// Moves into the first selected row of the last listing: the current folder becomes the
      /// parent, and the row's Id and Name become the current folder. It returns quietly when there
      /// is no listing or no selection. The new folder is listed on the next presentation data
      /// request.
      /// </summary>
      private void OnLoadFolderItems( IAlfaView aView )
      {
         try
         {
            if( teamsFilesFolderDS == null )
            {
               return;
            }

            AlfaRefArray selection = teamsFilesFolderDS.GetSelection();
            if( selection == null || selection.Count == 0 )
            {
               return;
            }

            AlfaReference selRef = selection[0];
            AlfaDataSetRow selRow = null;
            if( !AlfaReference.IsNullOrEmpty( selRef ) )
            {
               List<AlfaDataSetRow> rows = teamsFilesFolderDS.FindRowsByReference( selRef );
               if( rows != null && rows.Count > 0 )
               {
                  selRow = rows[0];
               }
            }

            if( selRow != null )
            {
               // The Id column holds the drive item id, which GetSharePointDriveItems takes as the
               // folder to list.
               string driveId = selRow.GetString( teamsFilesFolderDS.GetColIndex( "Id" ), true );
               parentDriveId = currentDriveId;
               parentDriveName = currentDriveName;
               currentDriveId = driveId;
               string driveName = selRow.GetString( teamsFilesFolderDS.GetColIndex( "Name" ), true );
               currentDriveName = driveName;
            }
         }
         catch( Exception e )
         {
            aView.ErrorState.Set( e, AppError.Error );
         }
      }

      /// <summary>
      /// Returns to the recorded parent unless the parent is empty or already current. The parent
      /// itself is not changed, so this goes back one step only.
      /// </summary>
      private void OnLoadParentFolderItems( IAlfaView aView )
      {
         try
         {
            if( currentDriveId != parentDriveId && !string.IsNullOrEmpty( parentDriveId ) )
            {
               currentDriveId = parentDriveId;
               currentDriveName = parentDriveName;
            }
         }
         catch( Exception )
         {
         }
      }

      /// <summary>
      /// Resets the current folder to the root saved in OnEnterView and leaves the parent pair
      /// unchanged.
      /// </summary>
      private void OnLoadRootFolderItems( IAlfaView aView )
      {
         try
         {
            if( rootDrive != null )
            {
               currentDriveId = rootDrive.id;
               currentDriveName = rootDrive.name;
            }
         }
         catch( Exception )
         {
         }
      }

      /// <summary>
      /// Dispatches the three navigation actions by name and ignores any other action name. Each
      /// action only changes the folder state used by the next listing.
      /// </summary>
      [AlfaMethodAttribute( "PresentationObjectHandler", "OnExecuteAction" )]
      public void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
      {
         try
         {
            if( anInfo.Name == "LoadSelectedFolder" )
            {
               OnLoadFolderItems( anObject.View );
            }
            else if( anInfo.Name == "LoadParentFolder" )
            {
               OnLoadParentFolderItems( anObject.View );
            }
            else if( anInfo.Name == "LoadRootFolder" )
            {
               OnLoadRootFolderItems( anObject.View );
            }
         }
         catch( Exception e )
         {
            anObject.ErrorState.Set( e, AppError.Error );
         }
      }

      /// <summary>
      /// Does nothing when the view was cancelled or nothing is selected. Otherwise the selected
      /// temporary row references in the selector are replaced by newly stored ALFA_URI instances.
      /// These are created in one transaction that commits only when no exception occurs.
      /// </summary>
      [AlfaMethodAttribute( "ViewHandler", "OnExitView" )]
      public void OnExitView( IAlfaView aView, bool bRes )
      {
         if( !bRes || aView.SelectorInfo.Selection.Count == 0 )
         {
            return;
         }

         Cntx.StartTransaction();
         bool bOk = false;
         try
         {
            // The selection is copied before it is cleared, because the copy is what gets looked
            // up in the listing.
            AlfaRefArray selection = new AlfaRefArray( aView.SelectorInfo.Selection );
            aView.SelectorInfo.Selection.Clear();

            AlfaRefArray result = new AlfaRefArray();
            AlfaRefArray created = CreateAlfaUriInstances( teamsFilesFolderDS, selection, aView, false );
            if( created.Count > 0 )
            {
               result.Adjoin( created );
            }
            result.RemoveDuplications();
            aView.SelectorInfo.Selection.Add( result );
            bOk = true;
         }
         catch( Exception e )
         {
            aView.ErrorState.Set( e, AppError.Error );
         }
         finally
         {
            Cntx.EndTransaction( bOk );
         }
      }

      /// <summary>
      /// Creates one ALFA_URI instance per reference, in reference order. NAME and LINK come from
      /// the first data set row with that reference, and OBJECT comes from the view's base
      /// reference. A null data set gives an empty result. A missing Name or Link column, an
      /// unknown reference or a failed creation throws. With bCreateTmpInstances set, temporary
      /// instances are created instead of stored ones.
      /// </summary>
      protected AlfaRefArray CreateAlfaUriInstances( AlfaDataSet ds, AlfaRefArray refs, IAlfaView aView, bool bCreateTmpInstances = false )
      {
         AlfaRefArray result = new AlfaRefArray();
         if( ds == null )
         {
            return new AlfaRefArray();
         }

         int nameCol = ds.GetColIndex( "Name" );
         if( nameCol < 0 )
         {
            throw new AlfaSolutionException( string.Format( SolTr.Translate( "Column not found: '{0}'." ), "Name" ) );
         }
         int linkCol = ds.GetColIndex( "Link" );
         if( linkCol < 0 )
         {
            throw new AlfaSolutionException( string.Format( SolTr.Translate( "Column not found: '{0}'." ), "Link" ) );
         }

         for( int i = 0; i < refs.Count; i++ )
         {
            List<AlfaDataSetRow> rows = ds.FindRowsByReference( refs[i] );
            if( rows == null || rows.Count == 0 )
            {
               throw new AlfaSolutionException( string.Format( SolTr.Translate( "Reference not found: '{0}'." ), refs[i] ) );
            }

            AlfaDataSetRow row = rows[0];
            AlfaInstance inst = null;
            if( bCreateTmpInstances )
            {
               inst = Cntx.ModelSource.CreateTmpInstance( ALFA_URI_CLASS );
            }
            else
            {
               inst = Cntx.ModelSource.CreateInstance( ALFA_URI_CLASS );
            }
            if( inst == null )
            {
               throw new AlfaSolutionException( AlfaError.MS_INSATNCE_NOT_CREATED, ALFA_URI_CLASS.Name );
            }

            string name = row.GetString( nameCol, true );
            if( !string.IsNullOrEmpty( name ) )
            {
               // Puts single spaces around every dot and collapses any whitespace already there.
               // Example: "Budget.xlsx" becomes "Budget . xlsx", and "a  .b" becomes "a . b".
               name = Regex.Replace( name, "\\s*\\.\\s*", " . " );
            }
            inst.PutValue( "NAME", name );

            string link = row.GetString( linkCol, true );
            inst.PutValue( "LINK", link );

            if( aView != null && !AlfaReference.IsNullOrEmpty( aView.BaseReference ) )
            {
               inst.PutValue( "OBJECT", aView.BaseReference );
            }

            result.Adjoin( inst.Reference );
         }
         return result;
      }

      /// <summary>
      /// Builds a one-row preview for a listed row whose instance id is negative. There is one
      /// column per displayed column, named by its caption and typed from the row value, and
      /// defined values are copied. Undefined values leave their cell empty, and null values get a
      /// String column with no value. Rows with other references get no preview here.
      /// </summary>
      [AlfaMethodAttribute( "ViewHandler", "OnGetPreviewDataSet" )]
      public virtual void OnGetPreviewDataSet( AlfaPresentationDataSet aPO, AlfaActionInfo anInfo )
      {
         try
         {
            if( aPO.DataSet == null )
            {
               return;
            }

            AlfaDataSetRow row = aPO.DataSet.Rows.FindRowByReference( anInfo.Reference );
            if( row != null && row.Reference.InstanceId < 0 )
            {
               AlfaDataSet preview = Cntx.CreateDataSet();
               AlfaDataSetRow previewRow = null;
               for( int i = 0; i < aPO.DataSet.Info.Columns.Count; i++ )
               {
                  AlfaDataSetColInfo colInfo = aPO.DataSet.Info.Columns[i];
                  string colName = colInfo.ShowName;
                  AlfaValue value = row.Values[colInfo.ColIndex];
                  if( value != null )
                  {
                     preview.AddColumn( colName, value.Type, false );
                     if( value.Defined() )
                     {
                        if( previewRow == null )
                        {
                           previewRow = preview.AddEmptyRow();
                        }
                        // The column just added is the last one, so its index is Columns.Count -
                        // 1.
                        previewRow[preview.Columns.Count - 1].Set( value );
                     }
                  }
                  else
                  {
                     preview.AddColumn( colName, AlfaValueType.String, false );
                  }
               }
               anInfo.DataSet = preview;
            }
         }
         catch( Exception e )
         {
            aPO.ErrorState.Set( e, AppError.Error );
         }
      }
   }
}
