/*
 * Lists archived objects, filtered by a search mask and a minimum archive date taken from the
 * presentation object's context. It also deletes the document behind an archive entry and serves
 * that document as a download. All three handlers read the entry's DOCUMENT reference or the
 * ALFA_ARCHIVE records. They report failures into the object's error state instead of throwing.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using Syncfusion.XlsIO;
using System.Drawing.Printing;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ADMIN_ArchiveManager:AlfaExecutable
	{
		private const string archiveClass="ALFA_ARCHIVE";

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// The DataSet is cleared first, so a failure below leaves no stale rows on
				// display.
				anObject.DataSet=null;

				// After trimming, an empty mask means no text filter at all.
				String strSearchMask=Cntx.GetStrValue(anObject.ContextReference,"SearchMask").Trim();
				if(strSearchMask!="")
				{
					// The mask gets automatic wildcards and then passes through GetSqlString
					// before it is placed inside the quoted LIKE literals.
					strSearchMask=Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(strSearchMask);
					strSearchMask=AlfaSql.GetSqlString(strSearchMask);
				}

				// DateTime.MinValue stands for "no date entered" and disables the date filter.
				DateTime archiveDate=Cntx.GetDateTimeValue(anObject.ContextReference,"Date");

				AlfaSql dsSql=new AlfaSql(archiveClass,"CLASS,NAME,USER,ARCHIVE_DATE",
					"CLASS,NAME,USER,ARCHIVE_DATE");

				// The filter uses prefix notation: "(OR a b c)" matches the mask against class,
				// user or name.
				if(strSearchMask!="")
					dsSql.Where+=" (OR CLASS LIKE '"+ strSearchMask+"' "+
						"USER LIKE '"+strSearchMask+"' "+
						"NAME LIKE '"+strSearchMask+"') ";
				if(archiveDate!=DateTime.MinValue)
					dsSql.Where+=" ARCHIVE_DATE >= "+AlfaSql.GetDateSql(archiveDate,Cntx.ModelSource.DatabaseDriver)+" ";
				// With only one filter, that condition stands alone. With both, the two are joined
				// as "(AND (OR …) ARCHIVE_DATE >= …)".
				if(strSearchMask!=""&&archiveDate!=DateTime.MinValue)
					dsSql.Where="(AND "+dsSql.Where+")";

				AlfaDataSet dsExporting=Cntx.GetDataSet(dsSql);
                // USER is selected for filtering but gets no column info; only class, name and
                // archive date are described.
                dsExporting.Info = new AlfaDataSetInfo();

                dsExporting.Info.CreateColInfo( SolTr.Translate( "Object Class" ), dsExporting.GetColIndex( "CLASS" ), 40 );
                dsExporting.Info.CreateColInfo( SolTr.Translate( "Object Name" ), dsExporting.GetColIndex( "NAME" ), 40 );
                dsExporting.Info.CreateColInfo( SolTr.Translate( "Object Archive Date" ), dsExporting.GetColIndex( "ARCHIVE_DATE" ), 20 );

                anObject.DataSet = dsExporting;

			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e,AppError.Error);
			}
		}

        [AlfaMethod( "PresentationObjectHandler", "OnDeleteInstance" )]
        public void OnDeleteInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
        {
            try
            {
                // If an entry has an empty DOCUMENT reference, nothing is deleted and no error is
                // raised.
                AlfaReference objRef = Cntx.GetRefValue( anInfo.Reference, "DOCUMENT" );
                if( !objRef.IsEmpty )
                {
                    DocNodeInfo docNodeInfo = new DocNodeInfo( DocNodeType.Document, objRef );
                    Cntx.ModelSource.DocManager.DeleteDocument( docNodeInfo );
                }
            }
            catch( Exception e )
            {
                anObject.ErrorState.Set( e, AppError.Error );
            }
        }

        [AlfaMethod( "PresentationObjectHandler", "OnExecuteAction" )]
        public void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
        {
            try
            {
                // Any other action name falls through and does nothing.
                if( anInfo.Name == "DownloadDocument" )
                {
                    AlfaReference objRef = Cntx.GetRefValue( anInfo.Reference, "DOCUMENT" );
                    if( !objRef.IsEmpty )
                    {
                        // The "IDocument:" prefix plus the reference, together with the
                        // DownloadFile operation, tells the caller which stored document to send.
                        anInfo.ResultFile = "IDocument:" + objRef;
                        anInfo.NextOperation = ButtonOperation.DownloadFile;
                    }
                }
            }
            catch( Exception e )
            {
                anObject.ErrorState.Set( e, AppError.Error );
            }
        }
	}
}
