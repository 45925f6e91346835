/*
 * Lists every user profile in a pageable table and removes profiles on request, except the one
 * named "Admin". OnGetData queries the profile records, turns the numeric TYPE into a translated
 * label column, drops TYPE, and then describes the columns to show. OnDeleteInstance reads the
 * profile's name first and refuses the deletion before any removal call. Neither handler lets an
 * exception escape: each one writes the message into the presentation object's error state.
 */
using System;
using System.Data;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass( "PresentationObjectHandler" )]
    public class ADMIN_AllProfiles_DataSet : AlfaExecutable
    {
        [AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
        public void OnGetData( AlfaPresentationDataSet anObject )
        {
            try
            {
                AlfaSql dsSql = new AlfaSql(
                    "ALFA_USERPROFILE",
                    "NAME,TYPE,ANONYMOUS,GUIDE_PAGE,VIEW_SCHEME,DESCRIPTION,ADMINISTRATIVE",
                    "NAME" );

                AlfaDataSet dataSet = Cntx.GetDataSet( dsSql );

                // The label column must exist before the loop below writes into it.
                dataSet.AddColumn( "TypeName", AlfaValueType.String, false );
                for( int i = 0; i < dataSet.Count; i++ )
                {
                    // A TYPE of 0 becomes "ReadOnly". Any other value, such as 1 or 2, becomes
                    // "Read/Write".
                    if( dataSet.GetInt( i, "TYPE" ) == 0 )
                        dataSet.PutValue( i, "TypeName", SolTr.Translate( "ReadOnly" ) );
                    else
                        dataSet.PutValue( i, "TypeName", SolTr.Translate( "Read/Write" ) );
                }

                // TYPE is dropped only after the loop has read it. The column indices below are
                // then looked up by name, so they reflect the column layout after the removal.
                dataSet.RemoveColumn( "TYPE" );
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.CreateColInfo( Tr.Translate( "Name" ), dataSet.GetColIndex( "NAME" ), 15, true );
                dataSet.Info.CreateColInfo( Tr.Translate( "Type" ), dataSet.GetColIndex( "TypeName" ), 15, true );
                dataSet.Info.CreateColInfo( Tr.Translate( "Use for Anonymous Users" ), dataSet.GetColIndex( "ANONYMOUS" ), 10, true );
                dataSet.Info.CreateColInfo( Tr.Translate( "Guide Page" ), dataSet.GetColIndex( "GUIDE_PAGE" ), 20, true );
                dataSet.Info.CreateColInfo( Tr.Translate( "View Scheme" ), dataSet.GetColIndex( "VIEW_SCHEME" ), 20, true );
                dataSet.Info.CreateColInfo( Tr.Translate( "Description" ), dataSet.GetColIndex( "DESCRIPTION" ), 20, true );
                dataSet.Info.CreateColInfo( Tr.Translate( "Administrative" ), dataSet.GetColIndex( "ADMINISTRATIVE" ), 10, true );
                ( ( PageableDataSetBasedPO )anObject ).DataSet = dataSet;

            }
            catch( Exception e )
            {
                // On failure the DataSet is never assigned, so the error message is all the object
                // receives.
                anObject.ErrorState.SetError( e.Message );
            }
        }

        [AlfaMethod( "PresentationObjectHandler", "OnDeleteInstance" )]
        public void OnDeleteInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
        {
            try
            {
                AlfaReference profileRef = anInfo.Reference;

                string profileName = Cntx.GetStrValue( profileRef, "NAME" );
                // String equality is case-sensitive, so only the exact name "Admin" is protected;
                // "admin" passes through.
                if( profileName == "Admin" )
                {
                    // This exception is caught below and reported through the error state, so
                    // RemoveProfile is skipped.
                    throw new AlfaSolutionException( SolTr.Translate( "The Admin user profile cannot be deleted." ) );
                }

                ( new AlfaUserManager( Cntx.ModelSource ) ).RemoveProfile( profileRef );
            }
            catch( Exception e )
            {
                anObject.ErrorState.SetError( e.Message );
            }
        }
    }
}
