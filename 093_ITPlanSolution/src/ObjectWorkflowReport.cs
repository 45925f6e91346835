/*
 * Renders an HTML outline of an object's profile, followed where possible by a table of its
 * workflow history. OnGetData resolves the instance, the content area of its class and stereotype,
 * the object view definition for that area, and that view's profile entry, in that order. Any step
 * that finds nothing returns without touching HtmlText. When the presentation view has a workflow
 * step whose history is not empty, a "Workflow Status" node holding the history table is added,
 * expanded, to the outline. The finished HTML goes to a temporary file, and what CreateTmpHtmlFile
 * returns is stored in HtmlText.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution {
    [AlfaClassAttribute( "PresentationObjectHandler" )]
    public class ObjectWorkflowReport : AlfaExecutable {
        public ObjectWorkflowReport() {
        }

        [AlfaMethodAttribute( "PresentationObjectHandler", "OnGetData" )]
        public void OnGetData( AlfaPresentationHtml anObject ) {
            try {
                AlfaInstance inst = Cntx.GetInstance( anObject.BaseReference );
                if( inst == null )
                    return;

                // The content area depends on both class and stereotype, so two instances of one
                // class can resolve to different views.
                string contentAreaName = Cntx.ModelSource.Solution.GetClassContentArea( inst.ClassAndStereotypeName );
                if( string.IsNullOrEmpty( contentAreaName ) )
                    return;

                AlfaObjectViewDef viewDef = 
                    Cntx.ModelSource.ViewManager.GetObjectViewDef( contentAreaName );
                if( viewDef == null )
                    return;

                // The profile entry of the view is what drives the outline; a view without one
                // yields no output.
                AlfaViewEntry viewEntry = viewDef.Entries.GetProfile();
                if( viewEntry == null ||  
                    viewEntry.Profile == null )
                    return;

                ObjectProfileDef profileDef = viewEntry.Profile;
                if( profileDef == null )
                    return;

                AlfaProfileView profile = new AlfaProfileView( Cntx.ModelSource, inst, profileDef, viewEntry );
                HtmlOutlineEx outl = new HtmlOutlineEx( anObject.Id, ObjectViewMode.ObjectView );
                // Collapse-all is hidden, so only the expand-all link is offered.
                outl.ExpandAllHref = HtmlOutlineEx.NavigateRescanPrefix + "-1";
                outl.ShowCollapseAll = false;
                profile.FillHtmlTree( outl );

                AlfaWorkflowStep wfStep = anObject.View.WorkflowStep;
                if( wfStep != null ) {
                    // History is requested with an empty reference.
                    AlfaDataSet dsHist = wfStep.Workflow.GetHistoryDataSet( AlfaReference.Empty );
                    // An info is created when missing, so the row-height flag can be set even when
                    // the history turns out to be empty.
                    if( dsHist.Info == null )
                        dsHist.CreateDefaultInfo();
                    dsHist.Info.VariableRowHeight = true;

                    if( AlfaDataSet.IsNullOrEmpty( dsHist ) == false ) {
                        // For a non-empty history the default info is replaced, and the
                        // row-height flag is set again on the new info. Only the seven listed
                        // columns get captions.
                        dsHist.Info = new AlfaDataSetInfo();
                        dsHist.Info.VariableRowHeight = true;
                        dsHist.Info.CreateColInfo( SolTr.Translate( "Caption" ), dsHist.GetColIndex( "Caption" ), 20 );
                        dsHist.Info.CreateColInfo( SolTr.Translate( "Start Date" ), dsHist.GetColIndex( "Start" ), 10 );
                        dsHist.Info.CreateColInfo( SolTr.Translate( "End Date" ), dsHist.GetColIndex( "End" ), 10 );
                        dsHist.Info.CreateColInfo( SolTr.Translate( "Workflow State" ), dsHist.GetColIndex( "State" ), 10 );
                        dsHist.Info.CreateColInfo( SolTr.Translate( "Actor" ), dsHist.GetColIndex( "ActorInfo" ), 30 );
                        dsHist.Info.CreateColInfo( SolTr.Translate( "Action Time" ), dsHist.GetColIndex( "TimeStamp" ), 10 );
                        dsHist.Info.CreateColInfo( SolTr.Translate( "Action Message" ), dsHist.GetColIndex( "Message" ), 20 );

                        // Widths are checked after the captions exist, so the widths given to
                        // CreateColInfo are the starting point.
                        dsHist.CheckDataSetColWidth();
                        HtmlOutlineNode nodeHist = outl.AddNavigationEntry( SolTr.Translate( "Workflow Status" ) );
                        nodeHist.Expanded = true;
                        nodeHist.DataSet = dsHist;
                    }
                }

                anObject.HtmlText = anObject.CreateTmpHtmlFile( outl.GetHtml() );
            }
            catch( Exception ex ) {
                // Any failure is stored on ErrorState, and HtmlText keeps its previous value.
                anObject.ErrorState.Set( ex );
            }
        }
    }
}
