/*
 * Builds and runs reports shown as a cards view. CreateView assembles a view definition with a
 * parameters panel, an Update submit button and a CardsView presentation control bound to PO1. It
 * wires that control to the handler methods below and stores the definition and its XML on the
 * report. At run time, OnGetReportData parses the control's XML into a CardsViewReportDef, runs
 * its root query against a base artifact and marks picture columns. GetTranslatableStrings and
 * ScanForQueries find the same control in the report's view definition to expose its root query
 * for translation and for query listing.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanSolution
{
    [AlfaClass( "ViewHandler" )]
    public class CardsViewReport : CustomReport_ViewHandler,  ITranslatableReportTemplate,   IQueryOwner
    {
        #region Constructors
        public CardsViewReport()
        {
        }
        #endregion

        #region Overriden methods

        /// <summary>
        /// The search covers the control definitions returned by TraverseControlDefs and takes the
        /// first Presentation control of subtype CardsView. It returns null when there is none or
        /// when the view definition is null.
        /// </summary>
        private static AlfaControlDef GetCardsViewControlDef( AlfaViewDef aViewDef )
        {
            if ( aViewDef == null )
                return null;

            AlfaControlDef controlDef=aViewDef.TraverseControlDefs().FirstOrDefault( ( c ) =>  c.Type == "Presentation" && c.SubType=="CardsView" );
            return controlDef;
        }

        /// <inheritdoc />
        public AlfaStrArray GetTranslatableStrings( AlfaReport aReport )
        {
            // An empty array is returned when there is no view definition, no cards view control
            // or no XML.
            AlfaStrArray scanner=new AlfaStrArray();
            if ( aReport.ViewDef == null )
                return scanner;
            AlfaControlDef controlDef=GetCardsViewControlDef( aReport.ViewDef );
            if ( controlDef == null || controlDef.XmlDef.IsEmptyOrNull() )
                return scanner;

            CardsViewReportDef reportDef=new CardsViewReportDef();
            reportDef.ReadXml( controlDef.XmlDef );
            // ReadXml runs outside the try, so errors in parsing the XML propagate. Only scanning
            // errors are logged at debug level, and the strings collected so far are returned.
            try
            {
                AlfaTranslationScanner.ScanReportQuery( reportDef.RootQuery.Query, scanner, Cntx.ModelSource);
            }
            catch ( Exception exc )
            {
                LogHelper.WriteDebug( LogSubjects.Data, exc.Message, exc );
            }
            return scanner;
        }

        /// <inheritdoc />
        public void ScanForQueries( QueryInfoObject aQueryInfoObj )
        {
            AlfaReport report=(aQueryInfoObj.Owner) as AlfaReport;
            // Owners that are not reports are skipped without adding anything.
            if ( report == null )
                return;

            AlfaControlDef controlDef=GetCardsViewControlDef( report.ViewDef );
            if ( controlDef == null || controlDef.XmlDef.IsEmptyOrNull() )
                return;

            CardsViewReportDef customReportDef=new CardsViewReportDef();
            customReportDef.ReadXml( controlDef.XmlDef );

            try
            {

                // The query label is built from the control name; for a control named "CardsView"
                // it reads "'CardsView' Root Query", using the translated format.
                aQueryInfoObj.AddQuery( customReportDef.RootQuery, string.Format( SolTr.Translate( "'{0}' Root Query" ), controlDef.Name ) );
            }
            catch ( Exception exc )
            {
                LogHelper.WriteDebug( LogSubjects.Data, exc.Message, exc );
            }
        }

        /// <summary>
        /// Create the report View def
        /// </summary>
        public static void CreateView( AlfaModelSource ms, AlfaReport aReport )
        {
            AlfaViewDef viewDef=new AlfaViewDef();

            viewDef.CanCreateBookmark=true;
            viewDef.OwnerTag=aReport;
            viewDef.Name="Report_View";
            viewDef.Caption=Tr.TranslateMM( aReport.Caption );
            viewDef.SaveContext=true;
            viewDef.Type=AlfaViewDef.Types.GraphicView;
            viewDef.DesignType=AlfaViewDef.DesignTypes.ReportView;
            viewDef.Accessibility=AlfaAccessibility.Public;
            viewDef.AssemblyName="ITPlan";
            // The framework uses these two values to locate the handler class, so they must keep
            // matching this class for the methods bound below to be found.
            viewDef.AssemblyClass="ITPlanSolution.CardsViewReport";

            // Each AlfaMethod pairs a method name on this class with the event it handles; for
            // example, OnGetReportData is bound to OnGetPresentationData, which matches its
            // attribute.
            AlfaMethod method=new AlfaMethod( "OnEnterView", "OnEnterView" );
            viewDef.Methods.Add( method );

            AlfaControlDef panel=new AlfaControlDef();
            panel.Name="ParametersPanel";
            panel.Collapsable=true;
            panel.Type="Panel";
            panel.Dock="Top";
            panel.Height=87;


            panel.TabIndex=0;

            viewDef.Controls.Add( panel );

            AlfaControlDef submitBtn=new AlfaControlDef();
            submitBtn.Name="SubmitButton";
            submitBtn.Type="Button";
            submitBtn.DefaultButton=true;
            submitBtn.Height=20;
            submitBtn.Width=100;
            submitBtn.Caption="Update";
            // Submit on the button, together with RefreshOnSubmit on the cards view, makes
            // pressing Update reload the cards.
            submitBtn.Submit=true;
            submitBtn.Left=300;
            submitBtn.Top=20;

            submitBtn.TabIndex=0;

            submitBtn.Methods.Add( new AlfaMethod( "OnClickSubmit", "OnButtonClick" ) );
            panel.Controls.Add( submitBtn );


            AlfaControlDef crdView=new AlfaControlDef();
            crdView.Name="CardsView";
            crdView.Type="Presentation";
            crdView.SubType="CardsView";
            crdView.Dock="Fill";
            crdView.RefreshOnSubmit=true;
            // This source name must equal po1.Name below, or the control will have no presentation
            // object.
            crdView.Source="PO1";

            crdView.TabIndex=1;

            viewDef.Controls.Add( crdView );
            crdView.Methods.Add( new AlfaMethod( "OnGetReportData", "OnGetPresentationData" ) );
            crdView.Methods.Add( new AlfaMethod( "OnExecuteAction", "OnExecuteAction" ) );
            crdView.Methods.Add( new AlfaMethod( "OnSaveRunTimeSettings", "OnSaveRunTimeSettings" ) );

            AlfaPresentationDef po1=new AlfaPresentationDef();
            viewDef.PresentationObjects.Add( po1 );
            po1.Name="PO1";
            po1.HasActionButton=false;
            po1.HasDeleteButton=false;
            po1.HasDetachButton=false;
            po1.HasEditButton=false;
            po1.HasShowButton=false;
            po1.HasExportButton=true;
            po1.HasNavigateButton=true;
            po1.HasToolBar=true;
            po1.HasCaptionBar=true;
            po1.HasZoomButton=false;

            AlfaPresentationItemDef poItem=new AlfaPresentationItemDef( "Artifact" );
            poItem.CanDelete=false;
            poItem.CanDetach=false;
            poItem.CanEdit=false;
            poItem.CanShow=false;
            poItem.CanNavigate=true;
            po1.Items.Add( poItem );
            // Publication controls are inserted only when the report has publication definitions,
            // and only after the cards view control has been added, because that control is passed
            // in.
            if ( aReport.PublicationDefs.Count > 0 )
            {
                // ukoliko je report u publication def-u
                //potrebno je uzeti od njega publication kontrole i dodati ih u view def
                aReport.InsertPublicationControl( viewDef, crdView );
            }

            // Both the object form and its XML are stored on the report.
            aReport.ViewDef=viewDef;
            aReport.View=viewDef.WriteXml();
        }

        /// <summary>
        /// The control's XML is parsed once and cached on the cards view, so later data requests
        /// reuse it. The cast requires the object to be an AlfaPresentationCardsView.
        /// </summary>
        private void Init( AlfaPresentationObject anObject,  AlfaReference aBaseRef )
        {
            CardsViewReportDef reportDef=new CardsViewReportDef();
            reportDef.ReadXml( anObject.Control.XmlDef );

            ( ( AlfaPresentationCardsView )anObject ).ReportDef=reportDef;

        }

        /// <summary>
        /// Called when AlfaPresentationObject has to get data
        /// </summary>
        [AlfaMethod( "ViewHandler", "OnGetPresentationData" )]
        public void OnGetReportData( AlfaPresentationCardsView anObject )
        {
            try
            {
                // When the inherited bExecute flag is false, the method returns and the dataset is
                // left untouched.
                if ( !bExecute )
                    return;


                if ( anObject.RestoreSettings )
                    RestoreSettings( anObject );

                //Start Base artifacts as default
                AlfaReference baseArtifact=anObject.View.GetCntxRefValue( AlfaReport.BASEARTIFACTSELECTOR );
                baseArtifact=anObject.View.GetCntxRefValue( AlfaReport.BASEARTIFACTSELECTOR );

                //If the MasterReference exists then use it instead of start Base artifact
                AlfaReference mstBaseRef=anObject.MasterReference;
                // A non-empty master reference takes precedence over the base artifact taken from
                // the view context.
                if ( !mstBaseRef.IsEmpty )
                    baseArtifact=mstBaseRef;

                AlfaReport rep=( AlfaReport )anObject.View.ViewDef.OwnerTag;
                // A report restricted to a class needs a base artifact; without one, nothing is
                // run and the previous dataset remains.
                if ( !string.IsNullOrEmpty( rep.ApplyToClass ) && baseArtifact.IsEmpty )
                    return;

                // The definition is parsed only the first time, while ReportDef is still null.
                if ( anObject.ReportDef == null )
                    Init( anObject, baseArtifact );

                CustomReportExecutor crx=new CustomReportExecutor( Cntx.ModelSource, AlfaDbRestrictedUserType.Report, rep );
                // The wildcard behaviour is copied from the model's search manager, so report
                // searches match normal searches.
                crx.AutoWildCard=Cntx.ModelSource.SearchManager.AutoWildCard;

                CardsViewReportDef _reportDef=anObject.ReportDef;

                // The query is trimmed, so a query made only of whitespace counts as empty and
                // skips execution.
                string searchText=_reportDef.RootQuery.Query.Trim();

                if ( !string.IsNullOrEmpty( searchText ) )
                {
                    var ds=crx.ExecuteQuery( anObject, searchText, "",baseArtifact,AlfaReference.Empty);
                     anObject.DataSet=ds;
                    // Paging, default sorting, picture subtypes and restored runtime settings are
                    // applied only when the query returns data.
                    if ( AlfaDataSet.IsNullOrEmpty( anObject.DataSet ) == false )
                    {
                        anObject.Pager.RecalculatePagesCount();
                        anObject.DataSet.SetDefaultSortColumns();
                        SetPictureSubtypes( anObject.DataSet, _reportDef );

                        //Restore Run Time settings
                        anObject.RestoreRunTimeSettings();
                    }
                }
            }
            catch ( Exception exc )
            {
                // Errors are shown on the caption bar rather than through ErrorState.
                anObject.CaptionBarException=exc;
            }
        }

        /// <summary>
        /// The empty override means actions from the cards view have no effect, and the base
        /// handler is not called.
        /// </summary>
        [AlfaMethod( "ViewHandler", "OnExecuteAction" )]
        public override void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
        {
            // do nothing
        }

        [AlfaMethod( "ViewHandler", "OnSaveRunTimeSettings" )]
        public void OnSaveRunTimeSettings( AlfaPresentationObject anObject )
        {
        }

        private bool RestoreSettings( AlfaPresentationObject anObject )
        {
            return true;
        }

        /// <summary>
        /// Set picture sub type on image columns (GA-7147)
        /// </summary>
        private void SetPictureSubtypes(AlfaDataSet ds, CardsViewReportDef reportDef)
        {
            // Default column info is created first so that every column has an entry to change.
            // Then, for each entry, the column at its ColIndex is looked up among the report's
            // picture definitions. For example, if the definition has a picture for the column at
            // index 2, only that column's info gets the Picture subtype, and the others keep their
            // default subtype.
            ds.CreateDefaultInfo();
            for (int i=0; i<ds.Info.Columns.Count; i++)
            {

                AlfaDataSetColInfo colInfo = ds.Info.Columns[i];
                CardsViewReportDef.CardViewPictureDef pd=reportDef.GetPictureDefByColName( ds.Columns[colInfo.ColIndex] );
                if (pd != null)
                    colInfo.SubType= AlfaDataSetColSubType.Picture;
            }
        }
        #endregion
    }
}
