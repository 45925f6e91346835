/*
 * Builds a publication for an export definition and stores it as a document for the requesting
 * user. CreateExport parses the definition from the RPC arguments and names the output after the
 * current time. ORG_PublicationIntern writes the XML file and converts it, after which a zip is
 * built and uploaded to the user's publication folder. The temporary directory is then removed,
 * and the new document gets its name, creation date, expiry date and USER relation inside an
 * in-memory transaction. For each exported instance, the XML holds fixed properties, two data-set
 * charts, one Gantt diagram per linked business-support object and any custom views.
 */
using System;
using System.Drawing.Imaging;
using System.IO;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.PresentationExport;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanSolution
{
  [AlfaClass( "PublicationHandler" )]
  public class ORG_Publication : AlfaExecutable
  {

    public ORG_Publication()
    {
    }

    /// <param name="anObject">The object upon which this method is executed.</param>

    [AlfaMethod( "PublicationHandler", "OnExport" )]
    public void CreateExport( AlfaRPCObject anObject )
    {
      AlfaModelSource ms = Cntx.ModelSource;
      // The definition is parsed from the RPC argument string. A null result ends the call
      // quietly, before any directory, file or document exists.
      AlfaExportDef expDef = AlfaExportDef.CreateFromXml( ms, anObject.Args );
      if (expDef == null)
        return;
      AlfaReference userRef = anObject.User;
      // The header is forced to a partial export, whatever the arguments asked for.
      expDef.Header.FullDatabase = false;
      string expDir = AlfaExportImport.CreateTmpExportDir();
      DateTime now = DateTime.Now;
      // The date part is day and month as two digits plus the full year. The time part is hour,
      // minute and second as two digits plus milliseconds as three. For hour 9, minute 7, second 3
      // and millisecond 45 the time part is "090703045". The XML and the zip share this base name.
      string publicationName =
        "Export" +
        "_" + now.Day.ToString( "D2" ) + now.Month.ToString( "D2" ) + now.Year.ToString() +
        "_" + now.Hour.ToString( "D2" ) + now.Minute.ToString( "D2" ) + now.Second.ToString( "D2" ) + now.Millisecond.ToString( "D3" );
      // ExportToFile reads this path back as the file to create, so it must be set before the
      // export starts.
      expDef.Header.OutputFile = expDir + @"\" + publicationName + ".xml";
      // The user reference lets the schedule section read that user's saved start and end dates.
      var expIntern = new ORG_PublicationIntern(Cntx, userRef);
      AlfaReference publRef;
      try
      {
        // The order is fixed: the XML must exist before the zip is built from it, and the zip path
        // must exist before the upload.
        expIntern.ExportToFile( expDef );
        string zipPath = expIntern.CreatePublicationZip( expDef, publicationName + ".zip" );
        AlfaReference folderRef = expIntern.GetUserPublicationFolder();
        DocNodeInfo folderNode = ms.DocManager.GetNodeInfoFromRef( folderRef );
        // The uploaded document's reference is the instance whose metadata is filled in below.
        publRef = ms.DocManager.UploadDocument(folderNode, zipPath, null, null, null, null).Reference;
      }
      finally
      {
        // The directory is removed even when the upload returned no reference or an earlier
        // step throws.
        AlfaExportImport.DeleteTmpExportDir( expDir );
      }
      // This check runs only after the temporary directory is deleted, so a failed upload throws
      // with no files left behind.
      if (publRef == null)
        throw new AlfaSolutionException( SolTr.Translate( "The publication cannot be created." ) );

      // The flag stays false unless every step below completes, and EndInMemoryTransaction
      // receives that flag as the outcome.
      ms.StartInMemoryTransaction( true );
      bool result = false;
      try
      {
        AlfaInstRef iRef = new AlfaInstRef( publRef );
        ms.GetInstanceForUpdate( iRef );
        AlfaInstance publInst = iRef.Instance;
        if (publInst == null)
          throw new AlfaSolutionException( SolTr.Translate( "The document cannot be found." ) );
        publInst.PutValue( "SHOW_NAME", expDef.Name );
        publInst.PutValue( "CREATION_DATE", now.Date );
        // Expiry is midnight of today plus three days, not three days after the exact export time.
        publInst.PutValue( "EXPIRE_DATE", now.Date.AddDays( 3 ) );
        // The USER relation is what the user-publications list filters on.
        ms.AddRelation( publRef, "USER", userRef );
        result = true;
      }
      finally
      {
        ms.EndInMemoryTransaction( result, false );
      }
    }
  }


  /// <summary>
  /// Export worker that writes one XML section per instance. It uses the inherited ms,
  /// renderSettings and publicationFile members together with the context and user it is given.
  /// </summary>
  public class ORG_PublicationIntern : AlfaExportImport
  {

    IAlfaContext cntx;
    AlfaReference userRef = AlfaReference.Empty;

    /// <summary>
    /// Every chart is rendered as HTML with PNG images of 280 by 160 pixels and a legend placed
    /// below the image, not external.
    /// </summary>
    public ORG_PublicationIntern( IAlfaContext aCntx, AlfaReference aUserRef )
       : base( aCntx.ModelSource )
    {
      cntx = aCntx;
      userRef = aUserRef;
      renderSettings.ExportType = AlfaExportType.Html;
      renderSettings.RenderFormat = AlfaRenderFormat.Png;
      renderSettings.Size = new System.Drawing.Size( 280, 160 );
      renderSettings.LegendPosition = LegendPosition.Below;
      renderSettings.ImageFormat = ImageFormat.Png;
      renderSettings.ExternalLegend = false;
    }

    public override void ExportToFile( AlfaExportDef anExportDef )
    {
      FileStream fs = null;
      try
      {
        // The definition is rescanned against the model source before its output path is read.
        anExportDef.Rescan( ms );
        publicationFile = anExportDef.Header.OutputFile;
        FileInfo fi = new FileInfo( publicationFile );
        // FileInfo.Create creates the file, or truncates it if it already exists.
        fs = fi.Create();
        AlfaXmlWriter wr = new AlfaXmlWriter( fs, System.Text.Encoding.UTF8 );
        wr.Formatting = System.Xml.Formatting.Indented;
        WriteXML( wr, anExportDef );
        // The writer is flushed and the stream closed before ConvertXml2WordXml is called, so the
        // XML on disk is complete.
        wr.Flush();
      }
      finally { if (fs != null) fs.Close(); }
      ConvertXml2WordXml( anExportDef );
    }

    protected void WriteXML(AlfaXmlWriter wr, AlfaExportDef anExportDef)
    {
      wr.WriteStartElement( "AlfaXMLExport" );
      ExportFileType( wr );
      AlfaRefArray refArray = anExportDef.Header.InstancesToExport;
      // References that resolve to null are skipped, so there can be fewer AlfaInstance elements
      // than references.
      for (int i = 0; i < refArray.Count; i++) 
      {
        AlfaInstance inst = cntx.GetInstance( refArray[i] );
        if (inst != null)
        {
          wr.WriteStartElement( "AlfaInstance" );
          wr.WriteAttributeString( "ClassName", inst.Class.Name );
          wr.WriteAttributeString( "Reference", inst.Reference.ToString() );
          // Every instance gets the same four properties, split from this comma-separated list.
          AlfaStrArray propList = new AlfaStrArray( "ID,Name,ShortName,Description", ',' );
          PublishInstance( wr, inst, propList );
          PublishICTObjects( wr, inst );
          PublishBusinessSupport( wr, inst );
          PublishBusinessSupportSchedule( wr, inst );
          PublishCustomViews( wr, anExportDef, inst );
          
          wr.WriteEndElement();
        }
      }
      wr.WriteEndElement();
    }

    /// <summary>
    /// GetRequiredService throws when no factory is registered. A null result from the factory
    /// makes callers skip that section.
    /// </summary>
    AlfaPresentationExport GetPresentationExportObject( AlfaPresentationObject po )
    {
      return ms.ServiceProvider.GetRequiredService<PresentationExportObjectFactory>().GetPresentationExportObject( (IPresentationObject) po );
    }

    public void PublishICTObjects( AlfaXmlWriter wr, AlfaInstance orgInst )
    {
      // A throwaway view is built with a single control whose source is ORG_ICTObjects, anchored
      // on the organization instance.
      AlfaViewDef viewDef = new AlfaViewDef();
      AlfaView view = new AlfaView( cntx.ModelSource, viewDef, "1" );
      AlfaControlDef contr = new AlfaControlDef();
      contr.Source = "ORG_ICTObjects";
      AlfaControl control = new AlfaControl( view, contr, "1.1" );
      view.SetBaseReference( orgInst.Reference );

      AlfaPresentationDataSet dataSetPO = new AlfaPresentationDataSet( view, control );
      // Init comes first, then the data fetch. The render settings are assigned after the data is
      // loaded and before the export object is requested.
      dataSetPO.Init();
      dataSetPO.GetObjectData();
      dataSetPO.RenderSettings = renderSettings;

      AlfaPresentationExport exportObj = GetPresentationExportObject( dataSetPO );
      if (exportObj != null)
      {
        POXmlExportInfo xmlInfo = exportObj.GetXmlExportInfo();
        // An empty export text means no output for this section. Otherwise the text is encoded and
        // rendered under the caption "ICT Objects".
        if (xmlInfo.Text != "")
        {
          xmlInfo.Text = Encode( xmlInfo.Text );
          RenderPresentationObject( wr, dataSetPO, xmlInfo, "ICT Objects" );
        }
      }
      dataSetPO.Dispose();
    }


    /// <summary>
    /// Same pipeline as PublishICTObjects, with ORG_AppBusinessSupport as the source and "Business
    /// Support" as the caption.
    /// </summary>
    void PublishBusinessSupport( AlfaXmlWriter wr, AlfaInstance orgInst )
    {
      AlfaViewDef viewDef = new AlfaViewDef();
      AlfaView view = new AlfaView( cntx.ModelSource, viewDef, "1" );
      AlfaControlDef contr = new AlfaControlDef();
      contr.Source = "ORG_AppBusinessSupport";
      AlfaControl control = new AlfaControl( view, contr, "1.1" );
      view.SetBaseReference( orgInst.Reference );

      AlfaPresentationDataSet dataSetPO = new AlfaPresentationDataSet( view, control );
      dataSetPO.Init();
      dataSetPO.GetObjectData();
      dataSetPO.RenderSettings = renderSettings;

      AlfaPresentationExport exportObj = GetPresentationExportObject( dataSetPO );
      if (exportObj != null)
      {
        POXmlExportInfo xmlInfo = exportObj.GetXmlExportInfo();
        if (xmlInfo.Text != "")
        {
          xmlInfo.Text = Encode( xmlInfo.Text );
          RenderPresentationObject( wr, dataSetPO, xmlInfo, "Business Support" );
        }
      }
      dataSetPO.Dispose();

    }


    private void PublishBusinessSupportSchedule( AlfaXmlWriter wr, AlfaInstance orgInst )
    {
      // Selects BusinessSupport rows whose YObject contains the organization's reference. With no
      // rows, the whole schedule section is left out.
      AlfaSql sql = new AlfaSql( "BusinessSupport", "XObject" );
      sql.Where = "YObject Contains '"+ orgInst.Reference + "'";
      AlfaDataSet ds = cntx.GetDataSet( sql );
      if (ds.Count == 0)
        return;

      AlfaViewDef viewDef = new AlfaViewDef();
      AlfaView view = new AlfaView( cntx.ModelSource, viewDef, "1" );
      AlfaControlDef contr = new AlfaControlDef();
      contr.Source = "ITMPM_ProcOrgAppReport";
      AlfaControl control = new AlfaControl( view, contr, "1.1" );

      AlfaClass cl = cntx.ModelSource.FindClassByName( "ITMasterPlanMap" );
      // A temporary map instance with an empty ITMasterPlan is handed to every diagram through the
      // ITMap global.
      AlfaInstance mapInst = cntx.ModelSource.CreateTmpInstance( cl );
      mapInst.PutValue( "ITMasterPlan", AlfaReference.Empty );

      AlfaInstance ctxInst = CreateContextInstance( "CntxITMap" );
      DateTime sDate = DateTime.MinValue;
      DateTime eDate = DateTime.MinValue;
      // The date range comes from the user's saved context settings when a user is known. Any date
      // still at MinValue then falls back to a default.
      if (!userRef.IsEmpty)
      {
        AlfaContextInstancesManager cim = new AlfaContextInstancesManager( cntx.ModelSource );
        cim.GetSettings( ctxInst, userRef );
        sDate = cntx.GetDateTimeValue( ctxInst, "StartDate" );
        eDate = cntx.GetDateTimeValue( ctxInst, "EndDate" );
      }
      if ( sDate == DateTime.MinValue )
        sDate = new DateTime( DateTime.Today.Year, 1, 1 );
      if ( eDate == DateTime.MinValue )
        eDate = new DateTime( DateTime.Today.Year + 5, 12, 31 );

      // Quarterly steps, process orientation, level 0 on both axes and inventory only. Relevance
      // and ObjectState are cleared before the dates are written.
      ctxInst.PutValue( "BASE", orgInst.Reference );
      ctxInst.PutValue( "TimeStep", "Quarterly" );
      ctxInst.PutValue( "YClass", "Organization" );
      ctxInst.PutValue( "Orientation", "Process" );
      ctxInst.PutValue( "XLevel", "0" );
      ctxInst.PutValue( "YLevel", "0" );
      ctxInst.PutValue( "Aggregate", false );
      ctxInst.PutValue( "ShowMasterPlan", false );
      ctxInst.PutValue( "ShowInventory", true );
      ctxInst.ClearValue( "Relevance", false );
      ctxInst.ClearValue( "ObjectState", false );
      ctxInst.PutValue( "StartDate", sDate );
      ctxInst.PutValue( "EndDate", eDate );

      view.ContextInstance = ctxInst;
      view.SetBaseReference(orgInst.Reference);

      // Duplicates are removed so an object linked through several rows yields one diagram. The
      // objects are read sorted by LevelIDNum, which sets the diagram order.
      var refArray = ds.GetColumnRefArray("XObject");
      refArray.RemoveDuplications();
      AlfaDataSet dsObjs = cntx.GetDataSet( refArray, "LevelIDNum,LevelID,Name", "LevelIDNum");
      for (int i = 0; i < dsObjs.Count; i++)
      { 
        AlfaPresentationGanttDiagram ganttObj = new AlfaPresentationGanttDiagram( view, control );
        ganttObj.Init();
        // Both globals are assigned between Init and GetObjectData for every diagram.
        ganttObj.Globals["ITMap"] = mapInst.Reference;
        ganttObj.Globals["XObject"] = dsObjs[i].Reference;
        ganttObj.GetObjectData();
        ganttObj.RenderSettings = renderSettings;
        // The diagram's time axis is pinned to the same range written into the context instance.
        ganttObj.GanttDiagram.Begin = sDate;
        ganttObj.GanttDiagram.End = eDate;
        AlfaPresentationExport exportObj = GetPresentationExportObject( ganttObj );
        if (exportObj != null)
        {
          POXmlExportInfo xmlInfo = exportObj.GetXmlExportInfo();
          if (xmlInfo.Text != "")
            RenderPresentationObject( wr, ganttObj, xmlInfo, "Business Support Schedule" );
        }
        ganttObj.Dispose();
      }
    }

    private void PublishCustomViews(AlfaXmlWriter wr, AlfaExportDef anExportDef, AlfaInstance anInst)
    {
      // Instances whose class has no class definition in the export get no custom views.
      AlfaExportClassDef classDef = anExportDef.FindClassDef(anInst.Class.Name);
      if (classDef == null)
        return;
      PublishInstanceViews(anExportDef, classDef, wr, anInst);
    }
  }
}
