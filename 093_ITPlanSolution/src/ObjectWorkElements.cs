/*
 * Builds a grid of the objects that a base object reaches through a configured relation, and adds
 * a "Comments" column taken from separate ObjectComments records scoped by commentType, the base
 * object and the sub-object. OnGetData makes one group per class listed in the relation's type
 * info; with more than one class each group becomes a bold, non-selectable title row with the
 * objects as children, and the grid becomes a tree. The edit, delete, detach and action handlers
 * keep those comment records in step with the rows. The "EditComments" button opens or creates the
 * comment record, and the "RemoveComments" action deletes it. Deleting or detaching a row also
 * deletes its comment. FindCommentsObject is the shared lookup they use.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution {
    [AlfaClassAttribute( "PresentationObjectHandler" )]
    public class ObjectWorkElements : ObjectRelationDataSet {
        /// <summary>
        /// Comment rows for the current base object, reloaded on every OnGetData and joined into
        /// each class group through their SubObject column.
        /// </summary>
        protected AlfaDataSet dsComments;
        /// <summary>
        /// Value of the Type column that scopes every comment record this handler creates, finds or
        /// deletes, so a subclass that changes it sees only its own comments.
        /// </summary>
        protected string commentType = "DEM_WORKELEMENT";
        public ObjectWorkElements() {
        }

        /// <summary>
        /// The relation, columns and sort come from vx, so ReadDefinition must run before any of
        /// them is read. The early returns before DataSet is cleared leave whatever grid was there
        /// before.
        /// </summary>
        [AlfaMethodAttribute( "PresentationObjectHandler", "OnGetData" )]
        public override void OnGetData( AlfaPresentationDataSet anObject ) {
            try {
                TextAttributes font = Cntx.ModelSource.GuiScheme.AppFont;
                ReadDefinition( anObject );

                if( vx.Relation == "" )
                    return;

                AlfaReference objRef = anObject.BaseReference;
                if( objRef.IsEmpty )
                    return;

                int classID = objRef.ClassId;
                AlfaClass baseClass = Cntx.ModelSource.FindClassById( classID );
                if( baseClass == null )
                    return;

                AlfaProperty prop = baseClass.Properties.Find( vx.Relation );
                if( prop == null )
                    return;

                // Cleared only once the relation property is known, so a later early return, such
                // as having no columns, leaves an empty grid rather than a stale one.
                anObject.DataSet = null;

                // Each class name in the property's type info becomes one group, in the listed
                // order; names without a class id are skipped.
                AlfaStrArray mTypes = prop.TypeInfo;
                AlfaRefArray refs = Cntx.GetRefArrayValue( anObject.BaseReference, vx.Relation );

                string colListStr = vx.GetDataSetColumns();
                string sortList = vx.SortProps;

                //if no column is defined, do nothing
                if( colListStr == "" )
                    return;

                AlfaDataSet dataSet = Cntx.CreateDataSet( colListStr, sortList );

                // consider the reference info
                dsComments = ObjectCommentsManager.GetDataSet( Cntx, anObject.BaseReference, commentType );
                // Appended as the last column; the caption set after the loop finds it at
                // Columns.Count - 1.
                dataSet.AddColumn( "Comments", AlfaValueType.Text );

                // sort to work elements
                for( int i = 0; i < mTypes.Count; i++ ) {
                    string className = mTypes[ i ];
                    int type = Cntx.GetClassId( className );
                    if( type == -1 )
                        continue;

                    // The filtering works on a copy, so refs stays whole for the next class in the
                    // loop.
                    AlfaRefArray itemRefs = new AlfaRefArray( refs );
                    itemRefs.RemoveIfClass( type, false );
                    AlfaDataSet dsrc = Cntx.GetDataSet( itemRefs, colListStr, sortList );
                    // A class with no matching objects adds no title row at all.
                    if( dsrc.Count == 0 )
                        continue;

                    dsrc.AddColumn( "Comments", AlfaValueType.Text );
                    // Fills each row's Comments from the dsComments row that matches it through
                    // SubObject.
                    AlfaDataSet.JoinDataSets( dsrc, "Comments", dsComments, "SubObject", "Comments" );

                    AlfaDataSetRow elementsGroupRow = null;

                    // Add title rows only if there are more than one types connected to process
                    if( mTypes.Count > 1 ) {
                        elementsGroupRow = dataSet.AddEmptyRow();
                        elementsGroupRow.RowInfo = new AlfaDataSetRowInfo();
                        elementsGroupRow.RowInfo.Font = dataSet.GetFont( font.Name, font.Size, System.Drawing.FontStyle.Bold );
                        elementsGroupRow.IsSelectable = false;
                        string str = CommonUtil.GetClassTrCaption( Cntx, className );
                        // The translated class caption goes in the first column, because title
                        // rows have no data of their own.
                        dataSet.SetValue( elementsGroupRow, dataSet.Columns [ 0 ], str );
                    }

                    for( int k = 0; k < dsrc.Count; k++ ) {
                        if( elementsGroupRow != null )
                            elementsGroupRow.AddRow( dsrc [ k ] );
                        else
                            dataSet.Rows.Add( dsrc [ k ] );
                    }
                }
                dataSet.IsTree = mTypes.Count > 1;
                vx.CreateDataSetInfo( dataSet, null );
                // Caption and width 50 for the Comments column, which is still the last column at
                // this point.
                dataSet.Info.CreateColInfo( SolTr.Translate( "Comments" ), dataSet.Columns.Count - 1, 50 );
                dataSet.Info.ShowRowNumbers = false;

                // Finally assign the data set to the presentation object
                anObject.DataSet = dataSet;
                dataSet.SortColumns.Clear();
            } catch( Exception ex ) {
                // Errors are stored on the presentation object instead of being thrown to the
                // caller.
                anObject.ErrorState.Set( ex );
            }
        }

        /// <summary>
        /// Does nothing; it is virtual so a subclass can handle navigation.
        /// </summary>
        [AlfaMethodAttribute( "PresentationObjectHandler", "OnBeforeNavigate" )]
        public virtual void OnBeforeNavigate( AlfaPresentationObject anObject, AlfaActionInfo anInfo ) {
        }

        [AlfaMethodAttribute( "PresentationObjectHandler", "OnDeleteInstance" )]
        public override void OnDeleteInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo ) {
            try {
                // The base deletion runs first; if it throws, the comment record for the row is
                // kept.
                base.OnDeleteInstance( anObject, anInfo );
                ObjectCommentsManager.DeleteInstance( Cntx, anObject.BaseReference, anInfo.Reference, commentType );
            } catch( Exception ex ) {
                anObject.ErrorState.Set( ex );
            }
        }

        [AlfaMethodAttribute( "PresentationObjectHandler", "OnDetachInstance" )]
        public override void OnDetachInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo ) {
            try {
                base.OnDetachInstance( anObject, anInfo );
                // Detaching the object from the relation also deletes its comment record, just as
                // deletion does.
                ObjectCommentsManager.DeleteInstance( Cntx, anObject.BaseReference, anInfo.Reference, commentType );
            } catch( Exception ex ) {
                anObject.ErrorState.Set( ex );
            }
        }

        /// <summary>
        /// Only the "EditComments" button with at least one non-empty selected reference does
        /// anything here. The edit is redirected to the comment record of the first selected
        /// object, which is found or newly created, and shown in the "ObjectComments" view.
        /// </summary>
        [AlfaMethodAttribute( "PresentationObjectHandler", "OnBeforeEdit" )]
        public override void OnBeforeEdit( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo ) {
            try {
                base.OnBeforeEdit( anObject, anInfo );

                if( anInfo.Button == null )
                    return;

                AlfaRefArray sel = anObject.GetSelection();
                // Empty references are dropped first, so a selection holding only empty references
                // returns without action.
                sel.RemoveEmpty();
                if( sel.Count == 0 )
                    return;

                if( anInfo.Button.Name == "EditComments" ) {
                    string text = "";

                    AlfaDataSet ds = anObject.DataSet;

                    // The text is copied from the first row flagged as selected in the grid.
                    for( int i = 0; i < ds.Count; i++ ) {
                        if( ds [ i ].IsSelected ) {
                            text = ds.GetString( i, "Comments" );
                            break;
                        }
                    }

                    AlfaReference subObjRef = sel [ 0 ];
                    AlfaReference commentsRef = FindCommentsObject( anObject.BaseReference, subObjRef );
                    AlfaInstance inst = null;

                    if( commentsRef.IsEmpty ) {
                        // If no record exists yet, one is created for this base object and
                        // sub-object with an empty text.
                        inst = ObjectCommentsManager.CreateInstance( Cntx, anObject.BaseReference, subObjRef, commentType, "" );
                    }
                    else {
                        inst = Cntx.GetInstanceForUpdate( commentsRef );
                    }

                    if( inst == null )
                        throw new AlfaSolutionException( SolTr.Translate( "The relevant comments cannot be created or found." ) );

                    // An empty grid value is not written, so it leaves the record's stored
                    // Comments as it is.
                    if( text != "" )
                        inst.PutValue( "Comments", text );

                    anInfo.Instance = inst;
                    anInfo.View = "ObjectComments";
                }
            } catch( Exception ex ) {
                anObject.ErrorState.Set( ex );
            }
        }

        [AlfaMethodAttribute( "PresentationObjectHandler", "OnExecuteAction" )]
        public override void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo ) {
            try {
                base.OnExecuteAction( anObject, anInfo );
                // Deletes the comment record of the object in anInfo.Reference; when none exists
                // nothing happens.
                if( anInfo.Name == "RemoveComments" ) {
                    AlfaReference commentRef = FindCommentsObject( anObject.BaseReference, anInfo.Reference );
                    if( commentRef.IsEmpty == false ) {
                        Cntx.DeleteInstance( commentRef );
                    }
                }
            } catch( Exception ex ) {
                anObject.ErrorState.Set( ex );
            }
        }

        /// <summary>
        /// Queries ObjectComments by Type, Object and SubObject, with both references written into
        /// the condition as strings. It returns the first matching record, or AlfaReference.Empty
        /// when there is none, which callers test with IsEmpty.
        /// </summary>
        private AlfaReference FindCommentsObject( AlfaReference anObjRef, AlfaReference aSubObjRef ) {
            AlfaSql sql = new AlfaSql( "ObjectComments", "" );
            sql.Where = "(AND Type = '" + commentType + "' Object = '" + anObjRef + "' SubObject = '" + aSubObjRef + "')";
            AlfaDataSet ds = Cntx.GetDataSet( sql );
            if( ds.Count == 0 )
                return AlfaReference.Empty;

            return ds [ 0 ].Reference;
        }
    }
}
