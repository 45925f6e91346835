/*
 * Event handlers for a presentation data set that lets a user choose the objects to put in a
 * publication and then start its creation. OnGetData resolves the publication from the context and
 * rebuilds the grid definition for the export's base class. It also loads the saved selection from
 * the context's SettingsXml string. Add and detach change that selection and write all settings
 * back as XML. Publish passes every listed row to the export definition's first method as a
 * batch-job RPC. PubSettings and PubSelection hold the per-publication selections and convert them
 * to and from XML.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass( "PresentationObjectHandler" )]
  public class PUB_Publication : AlfaExecutable
  {
    /// <summary>
    /// State shared between events: OnGetData sets pubInst, exportDef and pubSelection and parses
    /// pubSettings once. The add, detach and publish handlers read these fields later.
    /// </summary>
    AlfaInstance pubInst = null;
    AlfaExportDef exportDef = null;
    PubSettings pubSettings = null;
    PubSelection pubSelection = null;

    public PUB_Publication()
    {
    }


    [AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
    public void OnGetData( AlfaPresentationDataSet anObject )
    {
      try
      {
        // Publish starts disabled and is turned on only when the selection yields rows. Clearing
        // pubInst means a missing publication leaves nothing to publish.
        anObject.EnableButton( "Publish", false );
        pubInst = null;
        anObject.DataSet = null;
        AlfaReference pubRef = Cntx.GetRefValue( anObject.ContextReference, "Publication" );
        if (pubRef.IsEmpty)
        {
          anObject.EnableButton( "AddObjects", false );
          return;
        }
        pubInst = Cntx.GetInstance( pubRef );
        if (pubInst == null)
        {
          anObject.EnableButton( "AddObjects", false );
          return;
        }
        exportDef = new AlfaExportDef();
        exportDef.GetFromInstance( pubInst );
        InitPresentationObject( anObject );
        // Settings are parsed from SettingsXml only on the first call. Later calls reuse the
        // in-memory object, which add and detach keep in step with the stored XML.
        if (pubSettings == null)
        {
          pubSettings = new PubSettings();
          string settingsXml = Cntx.GetStrValue( anObject.ContextReference, "SettingsXml" );
          if (settingsXml != "")
            pubSettings.ReadXml( settingsXml );
        }
        // This is null when the publication has no saved selection yet; OnAddInstance creates one
        // in that case.
        pubSelection = pubSettings.GetSelection( pubRef );
        if (pubSelection != null && pubSelection.Selection.Count > 0)
        {
          AlfaDataSet ds = Cntx.GetDataSet( pubSelection.Selection, exportDef.BaseShowProps, exportDef.BaseShowProps );
          anObject.DataSet = ds;
          if (ds.Count > 0)
            anObject.EnableButton( "Publish", true );
        }
      }
      catch (Exception e)
      {
        // Failures are reported as warnings on the presentation object instead of being thrown.
        anObject.ErrorState.Set( e, AppError.Warning );
      }
    }

    [AlfaMethod( "PresentationObjectHandler", "OnAddInstance" )]
    public void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
    {
      try
      {
        if (pubSelection == null)
        {
          // The first addition for a publication creates its selection entry and registers it in
          // the settings list.
          pubSelection = new PubSelection( pubInst.Reference );
          pubSettings.Selections.Add( pubSelection );
        }
        for (int i = 0; i < anInfo.RefBlock.Count; i++)
        {
          pubSelection.Selection.Adjoin( anInfo.RefBlock[i] );
        }
        // The whole settings object is serialized and written back to SettingsXml, including other
        // publications' selections. SaveSettings is set so the change is persisted.
        string settingsXml = pubSettings.GetXmlString();
        Cntx.PutValue( anObject.ContextReference, "SettingsXml", settingsXml );
        anInfo.SaveSettings = true;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set( e, AppError.Warning );
      }
    }

    [AlfaMethod( "PresentationObjectHandler", "OnDetachInstance" )]
    public void OnDetachInstance( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo )
    {
      try
      {
        // Only the rows selected in the grid are removed from this publication's selection.
        AlfaRefArray selection = anObject.DataSet.Selection;
        for (int i = 0; i < selection.Count; i++)
          pubSelection.Selection.Remove( selection[i] );
        string settingsXml = pubSettings.GetXmlString();
        Cntx.PutValue( anObject.ContextReference, "SettingsXml", settingsXml );
        anInfo.SaveSettings = true;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set( e, AppError.Warning );
      }
    }

    [AlfaMethod( "PresentationObjectHandler", "OnExecuteAction" )]
    public void OnExecuteAction( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo )
    {
      try
      {
        if (anInfo.Name == "Publish")
        {
          if (anObject.DataSet == null)
            return;
          if (pubInst == null)
            return;
          // Every row in the data set is published, not just the selected ones.
          AlfaRefArray publSbjs = anObject.DataSet.GetRowsReferences();
          if (publSbjs.Count == 0)
            return;
          string batchJobXml = AlfaExportDef.CreateBatchJobXml( pubInst.Reference, publSbjs );
          // The RPC target is the export definition's assembly, its class and its first method.
          // The batch-job XML is passed as the call's arguments.
          if (exportDef.Methods.Count == 0)
            throw new AlfaSolutionException( SolTr.Translate( "The publication method has not been defined." ) );
          string assemblyName = exportDef.AssemblyName;
          string className = exportDef.AssemblyClass;
          string method = exportDef.Methods[0].Name;
          AlfaRPCObject bo = new AlfaRPCObject( assemblyName, className, method );
          bo.Args = batchJobXml;
          bo.Execute( Cntx.ModelSource, true );
          anInfo.NextOperation = ButtonOperation.Refresh;
          anInfo.Message = SolTr.Translate( "The publication will be created and uploaded to the database.") + "\r\n" + 
                 SolTr.Translate( "Review the results listed in the Created Publications section.");

        }
            
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set( e, AppError.Warning );
      }
    }

    /// <summary>
    /// Replaces the object's definition with a copy holding one detachable item for the export's
    /// base class. AddObjects stays disabled on every early return.
    /// </summary>
    protected void InitPresentationObject( AlfaPresentationObject anObject )
    {
      anObject.EnableButton( "AddObjects", false );
      if (exportDef == null)
        return;
      if (exportDef.BaseClass == "")
        return;
      AlfaPresentationDef newObjDef;
      AlfaPresentationDef objDef = anObject.ObjectDef;
      newObjDef = Cntx.ModelSource.ViewManager.CopyPresentationDef( objDef );
      newObjDef.Items.Clear();
      anObject.ObjectDef = newObjDef;
      AlfaClassSettings cs = Cntx.ModelSource.Solution.GetClassSettings( exportDef.BaseClass, false );
      string selector = exportDef.BaseSelector;
      string objectView = exportDef.BaseObjectView;
      if (cs != null)
      {
        // The export definition's selector and object view take priority; class settings only fill
        // in values that are empty.
        if (selector == "" && cs.Selector != "")
          selector = cs.Selector;
        if (objectView == "" && cs.ObjectView != "")
          objectView = cs.ObjectView;
      }
      AlfaPresentationItemDef pId;
      pId = new AlfaPresentationItemDef( exportDef.BaseClass );
      newObjDef.Items.Add( pId );
      pId.CanDetach = true;
      if (objectView != "")
      {
        pId.CanNavigate = true;
        pId.NavigatorView = "ObjectView:" + objectView;
      }
      // The caption reads "Add <translated class caption> to the publication...". The button is
      // enabled only when it exists.
      AlfaButton button = anObject.FindButtonByName( "AddObjects" );
      if (button != null)
      {
        button.Caption = string.Format( SolTr.Translate( "Add {0} to the publication" ), PrideRen.CommonUtil.GetClassTrCaption( Cntx, exportDef.BaseClass ) ) + "...";
        button.ClassName = exportDef.BaseClass;
        if (selector != "")
          button.ObjectSelector = selector;
        anObject.EnableButton( "AddObjects", true );
      }
    }
  }
  /// <summary>
  /// One publication's chosen objects, stored as a single element with a PubRef attribute and a
  /// comma-separated Selection attribute.
  /// </summary>
  public class PubSelection
  {
    AlfaReference pubRef = AlfaReference.Empty;
    AlfaRefArray selection = new AlfaRefArray();

    public PubSelection()
    {
    }
    public PubSelection( AlfaReference aRef )
    {
      pubRef = aRef;
    }

    public AlfaReference PubRef
    {
      get { return pubRef; }
      set { pubRef = value; }
    }
    public AlfaRefArray Selection
    {
      get { return selection; }
    }

    /// <summary>
    /// Reads the attributes, then advances past the element's end tag so the caller's read loop
    /// resumes after it. An empty element has no end tag, hence the early return.
    /// </summary>
    public void ReadXml( System.Xml.XmlReader reader )
    {
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute( i );
        switch (reader.Name)
        {
          case "PubRef":
            pubRef = new AlfaReference( reader.Value );
            break;
          case "Selection":
            selection.Set( reader.Value, ',' );
            break;
        }
      }
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;
      while (reader.Read())
      {
        if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "PubSelection")
          break;
      }
    }

    public void WriteXml( AlfaXmlWriter writer )
    {
      writer.WriteStartElement( "PubSelection" );
      writer.WriteAttributeString( "PubRef", pubRef.ToString() );
      writer.WriteAttributeString( "Selection", selection.ToCommaString() );
      writer.WriteEndElement();
    }
  }
  /// <summary>
  /// List of PubSelection entries, one per publication, stored as a single XML string.
  /// </summary>
  public class PubSettings
  {
    System.Collections.ArrayList selections = new System.Collections.ArrayList();
    
    public PubSettings()
    {
    }

    public System.Collections.ArrayList Selections
    {
      get { return selections; }
    }

    /// <summary>
    /// Linear search comparing PubRef with Equals. Returns null when no entry matches.
    /// </summary>
    public PubSelection GetSelection( AlfaReference aPubRef )
    {
      for (int i = 0; i < selections.Count; i++)
        if (((PubSelection)selections[i]).PubRef.Equals( aPubRef ))
          return (PubSelection)selections[i];
      return null;
    }

    /// <summary>
    /// Existing entries are cleared first, so the string replaces them. Each PubSelection element
    /// found anywhere becomes an entry, and a null resolver stops external resources from being
    /// fetched.
    /// </summary>
    public void ReadXml( string aStr )
    {
      selections.Clear();
      System.IO.MemoryStream ms = null;
      try
      {
        ms = new System.IO.MemoryStream();
        System.IO.StreamWriter writer = new System.IO.StreamWriter( ms );
        writer.Write( aStr );
        writer.Flush();
        ms.Position = 0;
        System.Xml.XmlTextReader xtr = new System.Xml.XmlTextReader( ms );
        xtr.XmlResolver = null;
        while (xtr.Read())
        {
          if (xtr.NodeType == System.Xml.XmlNodeType.Element && xtr.Name == "PubSelection")
          {
            PubSelection sel = new PubSelection();
            sel.ReadXml( xtr );
            selections.Add( sel );
          }
        }
      }
      finally
      {
        if (ms != null)
          ms.Close();
      }
    }

    /// <summary>
    /// Writes the XML into memory, rewinds and reads it back as UTF-8 text. Any exception yields
    /// "", which OnGetData treats as having no settings.
    /// </summary>
    public string GetXmlString()
    {
      System.IO.MemoryStream ms = new System.IO.MemoryStream( 1024 );
      try
      {
        AlfaXmlWriter xw = new AlfaXmlWriter( ms, System.Text.Encoding.UTF8 );
        WriteXml( xw );
        xw.Flush();
        ms.Position = 0;
        System.IO.StreamReader sr = new System.IO.StreamReader( ms, System.Text.Encoding.UTF8 );
        string result = sr.ReadToEnd();
        sr.Close();
        return result;
      }
      catch
      {
        if (ms != null) ms.Close();
        return "";
      }
    }

    /// <summary>
    /// The output has the shape &lt;PubSettings&gt;&lt;PubSelection PubRef="…"
    /// Selection="a,b"/&gt;…&lt;/PubSettings&gt;.
    /// </summary>
    public void WriteXml( AlfaXmlWriter writer )
    {
      writer.WriteStartElement( "PubSettings" );
      for (int i = 0; i < selections.Count; i++)
        ((PubSelection)selections[i]).WriteXml( writer );
      writer.WriteEndElement();
    }
  }
}
