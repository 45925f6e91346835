/*
 * Editor handler for an object association record, with extra handling when its Type is Vote.
 * Entering the view hides the Vote and VoteIcon controls for any other type. Two control-data
 * hooks each read the association configuration from the model and stop at the first item named
 * Vote. They fill either a text list of vote choices or an icon list from the named icon gallery,
 * and the control for the style the item does not use is hidden. On a confirmed exit the comment
 * and current user are written back, and for a Vote the selected row's Tag becomes the stored
 * vote.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass( "EditorHandler" )]
  public class ObjectAssociations_EditorHandler : ArtifactEditorHandler
  { 
    public ObjectAssociations_EditorHandler()
    { 
    }
    
    [AlfaMethod( "EditorHandler", "OnEnterView" )]
    public override void OnEnterView( IAlfaView  aView )
    {
      try
      {
        string associationTypeString = Cntx.GetStrValue( aView.BaseReference, "Type");
        if ( associationTypeString != ObjectAssociationsManager.ObjectAssociationTypes.Vote.ToString() ) 
        {
          aView.FindControlByProperty("Vote").Visible = false;
          aView.FindControlByProperty("VoteIcon").Visible = false;
        }
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }

    [AlfaMethod( "EditorHandler", "OnGetControlData" )]
    public virtual void OnGetVotes( IAlfaView  aView, IAlfaControl  aCtrl )
    {
      try
      {
        ((AlfaControl)aCtrl).ClearData();
        // found lets the outer loop stop once the inner loop has handled the first Vote item, so
        // later groups are never read.
        bool found = false;
        AlfaDataSet ds = new AlfaDataSet("Name");
        List<ObjectAssociationGroup> objectAssociationInfo = ObjectAssociationsManager.ReadObjectAssociationInfo( Cntx.ModelSource );
        if ( objectAssociationInfo != null )
        { 
          for ( int i = 0; i < objectAssociationInfo.Count; i++ ) 
          { 
            List<ObjectAssociationItem> objectAssociationItemList = objectAssociationInfo[i].Items;
            for ( int j = 0; j < objectAssociationItemList.Count; j++ ) 
            { 
              ObjectAssociationItem objectAssociation = objectAssociationItemList[j];
              if ( objectAssociation.Name.ToString() == "Vote" )
              {
                // When an icon gallery is set, the icon control shows the votes instead, so this
                // text control is hidden and receives an empty data set.
                if ( !string.IsNullOrEmpty( objectAssociation.IconGallery ) )
                  aCtrl.Visible = false;
                else
                { 
                  // The comma-separated VoteElements string becomes one row per choice that
                  // remains after the empty-line and duplicate removal calls.
                  AlfaStrArray voteArray = new AlfaStrArray( objectAssociation.VoteElements, ",");
                  voteArray.RemoveAllEmptyLines();
                  voteArray.RemoveDuplications();
                  for ( int k = 0; k < voteArray.Count; k++ )
                  {
                    ds.AddEmptyRow();
                    // The row displays the translated choice, while its Tag keeps the untranslated
                    // text that OnExitView reads back as the vote value.
                    ds.PutValue( ds.Count - 1, "Name", Tr.TranslateMM(voteArray[k]) );
                    ds[ds.Count-1].Tag = voteArray[k];
                  }
                }
                found = true;
                break;
              }
            }
            if (found) 
              break;
          }
        }
        aCtrl.DataSet = ds;
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }

    [AlfaMethod( "EditorHandler", "OnGetControlData" )]
    public virtual void OnGetIconVotes( IAlfaView  aView, IAlfaControl  aCtrl )
    {
      try
      {
        ((AlfaControl)aCtrl).ClearData();
        bool found = false;
        AlfaDataSet ds = new AlfaDataSet("Name");
        List<ObjectAssociationGroup> objectAssociationInfo = ObjectAssociationsManager.ReadObjectAssociationInfo( Cntx.ModelSource );
        if ( objectAssociationInfo != null )
        { 
          for ( int i = 0; i < objectAssociationInfo.Count; i++ ) 
          { 
            List<ObjectAssociationItem> objectAssociationItemList = objectAssociationInfo[i].Items;
            for ( int j = 0; j < objectAssociationItemList.Count; j++ ) 
            { 
              ObjectAssociationItem objectAssociation = objectAssociationItemList[j];
              if ( objectAssociation.Name.ToString() == "Vote" )
              {
                string iconGalleryName = objectAssociation.IconGallery;
                if ( !string.IsNullOrEmpty( iconGalleryName ) )
                {
                  // The gallery is looked up by name in the model's icon groups. If no group
                  // matches, the control stays visible with no rows.
                  AlfaIconGroupDef iconGallery = Cntx.ModelSource.ViewManager.IconGroups.FindByName( iconGalleryName );
                  if ( iconGallery != null )
                  { 
                    for ( int k = 0; k < iconGallery.Icons.Count; k++ )
                    {
                      ds.AddEmptyRow();
                      string iconCaption = Tr.TranslateMM(iconGallery.Icons[k].Caption);
                      // A blank translated caption falls back to the icon's Name. That Name is
                      // also kept in the Tag as the value saved on exit.
                      if ( string.IsNullOrEmpty( iconCaption ) )
                        iconCaption = iconGallery.Icons[k].Name;
                      AlfaStrValue iconDisplayData = new AlfaStrValue( iconGallery.Icons[k].Picture, iconCaption );
                      ds.PutValue( ds.Count - 1, "Name", iconDisplayData );
                      ds[ds.Count-1].Tag = iconGallery.Icons[k].Name;
                    }
                  }
                }
                else
                  aCtrl.Visible = false;
                found = true;
                break;
              }
            }
            if (found) 
              break;
          }
        }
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
      try
      {
        // Nothing is written when the dialog was not confirmed.
        if ( bRes )
        {
          AlfaReference objRef = aView.BaseReference;
          string associationTypeString = Cntx.GetStrValue( objRef, "Type");
          IAlfaControl comment = aView.FindControl("Comment");
          if ( comment != null )
            Cntx.PutValue( objRef, "Comment", comment.Data );
          Cntx.PutValue( objRef, "User", Cntx.ModelSource.User.Reference );
          // VoteIcon is read after Vote, so if both are visible with a selection, the icon choice
          // wins. Vote is written only when a selection gave a non-empty tag; otherwise the stored
          // value is left as it was.
          string voteValue = "";
          if ( associationTypeString == ObjectAssociationsManager.ObjectAssociationTypes.Vote.ToString() )
          { 
            IAlfaControl vote = aView.FindControl("Vote");
            if ( vote != null && vote.Visible && vote.DataSet != null && vote.DataSet.SelectedIndexes.Count > 0 )
              voteValue = (string)vote.DataSet[vote.DataSet.SelectedIndexes[0]].Tag;
            vote = aView.FindControl("VoteIcon");
            if ( vote != null && vote.Visible && vote.DataSet != null && vote.DataSet.SelectedIndexes.Count > 0 )
              voteValue = (string)vote.DataSet[vote.DataSet.SelectedIndexes[0]].Tag;
            if ( !string.IsNullOrEmpty( voteValue ) )
              Cntx.PutValue( objRef, "Vote", voteValue );
          }
        }
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }
  }
}
